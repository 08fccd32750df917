/*
 * Edits a filter made of up to four gates, each a wavelength with min and max limits, with tunnel
 * checkboxes linking gates 1–2, 2–3 and 3–4. The form can be filled from a filter already in the
 * project or from a text file, and it can be saved back into the project. The constructor that
 * takes the filter collection gathers names and groups for the load picker. The caller must set
 * project before loading or saving, and key before saving. Load and save both configure a Question
 * dialog, and both loaders blank the wavelengths and reset limits to 0.0 and 10.0 before filling,
 * so gates missing from the source show defaults.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System.IO;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for FilterDialog.xaml
    /// </summary>
    public partial class FilterDialog : MetroWindow
    {
        /// <summary>
        /// Leaves inn and hs empty, so the load picker built in OnLoadFlt would have no names and
        /// no "(any)" entry.
        /// </summary>
        public FilterDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both OnLoadFlt and OnSaveFlt dereference this, so it must be assigned before either
        /// handler runs.
        /// </summary>
        public Project project = null;
        /// <summary>
        /// Starting text for the name, description and group boxes of the save dialog; what the
        /// user types there is not written back to these fields.
        /// </summary>
        public string name = "";
        /// <summary>
        /// Read only when saving, where key[0] and key[1] are joined with a dot for the history
        /// entry, so it needs at least two elements.
        /// </summary>
        public string[] key = null;
        public string description = "";
        public string group = "";
        /// <summary>
        /// One entry per filter in the collection given to the constructor, duplicates kept; it
        /// feeds the name list of the load picker.
        /// </summary>
        List<string> inn = new List<string>();

        /// <summary>
        /// Distinct group names, so filters sharing a group give one entry; "(any)" is added before
        /// them because OnLoadFlt treats selected index 0 as matching every group.
        /// </summary>
        HashSet<string> hs = new HashSet<string>();

        public FilterDialog(System.Collections.ObjectModel.ObservableCollection<Filter> filters )
        {
            InitializeComponent();
            WL.Focus();

            hs.Add("(any)");
            foreach (Filter flt in filters)
            {
                inn.Add(flt.Name);
                hs.Add(flt.Group);
            }
        }

        /// <summary>
        /// Shows Question as a picker of name and group, then copies the chosen filter's gates and
        /// x unit into the form.
        /// </summary>
        public void OnLoadFlt(object sender, RoutedEventArgs e)
        {
            Filter flt = new Filter();

            Question Question = new Question();
            Question.Title = "Select filter";
            Question.SkipLbL.Content = "Filter name:";
            Question.mySkip.Visibility = Visibility.Hidden;

            Question.myNames.Visibility = Visibility.Visible;
            Question.myNames.Focus();
            Question.myNames.ItemsSource = inn;
            Question.myNames.SelectedIndex = 0;

            Question.StartLbL.Content = "Description:";
            Question.myStart.Visibility = Visibility.Hidden;
            Question.myID.Visibility = Visibility.Visible;

            Question.GroupLbL.Content = "Group:";
            Question.myGroups.Visibility = Visibility.Visible;
            Question.GroupLbL.Visibility = Visibility.Visible;
            Question.myGroups.ItemsSource = hs;
            Question.myGroups.SelectedIndex = 0;

            Question.myCancel.Content = "Cancel";
            Question.myClose.Content = "Load";
            Question.c0.Width = new GridLength(150);
            // Zero heights collapse these two grid rows, which the load picker does not use.
            Question.r03.Height = new GridLength(0);
            Question.r05.Height = new GridLength(0);
            Question.Width = 410;
            Question.Height = 200;
            Question.myNames.SelectionChanged += Question.OnSelection1;
            Question.myGroups.SelectionChanged += Question.OnSelection2;
            Question.project = project; 

            if (Question.ShowDialog() == true)
            {
                // Every filter is tested and the last match wins; with "(any)" selected and two
                // filters named "A" in different groups, the later one in project.filters is
                // loaded.
                foreach (Filter flt2 in project.filters)
                {
                    if (Question.myGroups.SelectedIndex == 0 && flt2.Name == Question.myNames.SelectedValue.ToString()) flt = flt2;
                    else if (flt2.Name == Question.myNames.SelectedValue.ToString() && flt2.Group == Question.myGroups.SelectedValue.ToString()) flt = flt2;
                }
                // A matching filter with no gates leaves the form exactly as it was, including its
                // title.
                if (flt.gates.Count == 0) return;
                xUnit.SelectedValue = flt.xUnit;
                // Clearing first means a filter with two gates leaves gates 3 and 4 blank with
                // limits 0.0 and 10.0 instead of showing older values.
                WL.Text = "";
                Min.Text = "0.0";
                Max.Text = "10.0";
                WL2.Text = ""; Min2.Text = "0.0"; Max2.Text = "10.0";
                WL3.Text = ""; Min3.Text = "0.0"; Max3.Text = "10.0";
                WL4.Text = ""; Min4.Text = "0.0"; Max4.Text = "10.0";
                Tunnel12.IsChecked = false; Tunnel23.IsChecked = false; Tunnel34.IsChecked = false;
                WL.Text = flt.gates[0].Wl.ToString() ?? "";
                Min.Text = flt.gates[0].Min.ToString() ?? "";
                Max.Text = flt.gates[0].Max.ToString() ?? "";
               
                // Each gate's tunnel flag checks the box between it and the next gate, so gates[0]
                // drives Tunnel12.
                if (flt.gates[0].tunnel) Tunnel12.IsChecked = true;
                
                if (flt.gates.Count > 1)
                {
                    WL2.Text = flt.gates[1].Wl.ToString() ?? "";
                    Min2.Text = flt.gates[1].Min.ToString() ?? "";
                    Max2.Text = flt.gates[1].Max.ToString() ?? "";

                    if (flt.gates[1].tunnel) Tunnel23.IsChecked = true;
                    
                }

                if (flt.gates.Count > 2)
                {
                    WL3.Text = flt.gates[2].Wl.ToString() ?? "";
                    Min3.Text = flt.gates[2].Min.ToString() ?? "";
                    Max3.Text = flt.gates[2].Max.ToString() ?? "";

                    if (flt.gates[2].tunnel) Tunnel34.IsChecked = true;
                }

                // The fourth gate has no following gate, so its tunnel flag is not shown.
                if (flt.gates.Count > 3)
                {
                    WL4.Text = flt.gates[3].Wl.ToString() ?? "";
                    Min4.Text = flt.gates[3].Min.ToString() ?? "";
                    Max4.Text = flt.gates[3].Max.ToString() ?? "";
                }
                this.Title = "Filter: " + flt.Name;
            }
        }
        /// <summary>
        /// Reads a filter text file line by line with double quotes removed. Two numbering styles
        /// are accepted: "Point0=" to "Point3=" and "Point1 =" to "Point4 =", both filling gates 1
        /// to 4.
        /// </summary>
        public void OnLoadFltFile(object sender, RoutedEventArgs e)
        {
            string name = "";
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Filter Files|*.zsm|All files|*.*";
            dlg.CheckFileExists = true;

            // Display OpenFileDialog by calling ShowDialog method
            if (dlg.ShowDialog() == true)
            {
                WL.Text = ""; WL2.Text = ""; WL3.Text = ""; WL4.Text = "";
                Min.Text = "0.0"; Min2.Text = "0.0"; Min3.Text = "0.0"; Min4.Text = "0.0";
                Max.Text = "10.0"; Max2.Text = "10.0"; Max3.Text = "10.0"; Max4.Text = "10.0";

                Tunnel12.IsChecked=false; Tunnel23.IsChecked = false; Tunnel34.IsChecked = false;
                
                // Open document
                name = dlg.FileName;
                StreamReader readFile = new StreamReader(name);

                while (!readFile.EndOfStream)
                {
                    string inputLn = readFile.ReadLine().Replace("\"", "");
                    string[] lns = null;
                    if (inputLn.StartsWith("Xtype"))
                    {
                        // Spaces are removed, so "Xtype = nanometers" becomes "Xtype=nanometers",
                        // and Substring(6) drops "Xtype" plus the separator, leaving "nanometers";
                        // any other unit leaves xUnit unchanged.
                        inputLn = inputLn.Replace(" ", "").Replace("\"", "").Substring(6);
                        if (inputLn.ToLower() == "nanometers") { xUnit.SelectedValue = "nm"; }
                    }
                    else if (inputLn.StartsWith("Point0="))
                    {
                        // Fields split on ';' are wavelength, min, max and a kind; the kind in
                        // lns[3] is read only for the first three gates, which have tunnel boxes.
                        lns = inputLn.Substring(7).Split(';');
                        WL.Text = lns[0].Trim();
                        Min.Text = lns[1].Trim();
                        Max.Text = lns[2].Trim();
                        // The first gate is tunnelled if its kind contains "wall" anywhere, while
                        // gates 2 and 3 need "wall_start" or "wall_point".
                        if (lns[3].ToLower().Contains("wall")) Tunnel12.IsChecked = true;
                    }
                    else if (inputLn.StartsWith("Point1="))
                    {
                        lns = inputLn.Substring(7).Split(';');
                        WL2.Text = lns[0].Trim();
                        Min2.Text = lns[1].Trim();
                        Max2.Text = lns[2].Trim();
                        if (lns[3].ToLower().Contains("wall_start") || lns[3].ToLower().Contains("wall_point")) Tunnel23.IsChecked = true;
                    }
                    else if (inputLn.StartsWith("Point2="))
                    {
                        lns = inputLn.Substring(7).Split(';');
                        WL3.Text = lns[0].Trim();
                        Min3.Text = lns[1].Trim();
                        Max3.Text = lns[2].Trim();
                        if (lns[3].ToLower().Contains("wall_start") || lns[3].ToLower().Contains("wall_point")) Tunnel34.IsChecked = true;
                    }
                    else if (inputLn.StartsWith("Point3="))
                    {
                        lns = inputLn.Substring(7).Split(';');
                        WL4.Text = lns[0].Trim();
                        Min4.Text = lns[1].Trim();
                        Max4.Text = lns[2].Trim();
                    }
                    else if (inputLn.StartsWith("Point1 ="))
                    {
                        // "Point1 =" is eight characters, and Substring(9) also skips the
                        // following space: "Point1 = 550; 0.2; 0.8; wall_start" gives WL "550",
                        // Min "0.2", Max "0.8" and checks Tunnel12.
                        lns = inputLn.Substring(9).Split(';');
                        WL.Text = lns[0].Trim();
                        Min.Text = lns[1].Trim();
                        Max.Text = lns[2].Trim();
                        if (lns[3].ToLower().Contains("wall")) Tunnel12.IsChecked = true;
                    }
                    else if (inputLn.StartsWith("Point2 ="))
                    {
                        lns = inputLn.Substring(9).Split(';');
                        WL2.Text = lns[0].Trim();
                        Min2.Text = lns[1].Trim();
                        Max2.Text = lns[2].Trim();
                        if (lns[3].ToLower().Contains("wall_start") || lns[3].ToLower().Contains("wall_point")) Tunnel23.IsChecked = true;
                    }
                    else if (inputLn.StartsWith("Point3 ="))
                    {
                        lns = inputLn.Substring(9).Split(';');
                        WL3.Text = lns[0].Trim();
                        Min3.Text = lns[1].Trim();
                        Max3.Text = lns[2].Trim();
                        if (lns[3].ToLower().Contains("wall_start") || lns[3].ToLower().Contains("wall_point")) Tunnel34.IsChecked = true;
                    }
                    else if (inputLn.StartsWith("Point4 ="))
                    {
                        lns = inputLn.Substring(9).Split(';');
                        WL4.Text = lns[0].Trim();
                        Min4.Text = lns[1].Trim();
                        Max4.Text = lns[2].Trim();
                    }
                    else if (inputLn.StartsWith("Point")) this.ShowMessageAsync("Warning", "Filter type not fully supported yet.");
                }
                // The title keeps only the text after the last backslash of the path.
                Title = "Filter: " + name.Substring(name.LastIndexOf("\\")+1);
                readFile.Close();

            }
        }
        /// <summary>
        /// Asks for name, description and group, listing existing filter names as borderless text
        /// boxes, then builds a Filter from the form and appends it to the project.
        /// </summary>
        public void OnSaveFlt(object sender, RoutedEventArgs e)
        {
            Filter flt = new Filter();
            Question Question = new Question();
            Question.Title = "Add filter to project?";
            Question.SkipLbL.Content = "Filter name:";
            Question.mySkip.Visibility = Visibility.Hidden;

            Question.myName.Visibility = Visibility.Visible;
            Question.myName.Text = name;
            Question.myName.Focus();

            Question.StartLbL.Content = "Description:";
            Question.myStart.Visibility = Visibility.Hidden;
            Question.myID.Visibility = Visibility.Visible;
            Question.myID.Text = description;

            Question.GroupLbL.Content = "Group:";
            Question.myGroup.Visibility = Visibility.Visible;
            Question.GroupLbL.Visibility = Visibility.Visible;
            Question.myGroup.Text = group;

            Question.ListLbL.Visibility = Visibility.Visible;
            Question.myListSC.Visibility = Visibility.Visible;
            Question.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            Question.myListSC.Margin = new Thickness(0, 10, 5, 5);

            
            Question.myCancel.Content = "Don't save";
            Question.myClose.Content = "Save";
            Question.checkname = true;
            Question.c0.Width = new GridLength(150);
            Question.r03.Height = new GridLength(0);
            Question.r05.Height = new GridLength(0);
            Question.Width = 410;
            Question.ListLbL.Content = "Filters:";
            for (int i = 0; i < project.filters.Count; i++)
            {
                Question.myList.Children.Add(new System.Windows.Controls.TextBox() { Text = project.filters.ElementAt(i).Name, BorderThickness = new Thickness(0.0) });
            }
            if (Question.ShowDialog() == true)
            {
               
                flt.Name = Question.myName.Text;
                flt.Group = Question.myGroup.Text;
                flt.Description = Question.myID.Text;
                // Local time of the save.
                flt.Created = DateTime.Now;
                // Saves the combo box text, while both loaders set the unit through SelectedValue.
                flt.xUnit = xUnit.Text;
                // A gate is stored only when its wavelength box is non-empty. A blank gate is
                // skipped, so later gates move down one index, and a blank Gate 2 makes Gate 3
                // stored as gates[1]. Parsing uses the current culture, and text it cannot read
                // stops the save with a warning.
                if (!Readable(WL.Text, Min.Text, Max.Text) || !Readable(WL2.Text, Min2.Text, Max2.Text) || !Readable(WL3.Text, Min3.Text, Max3.Text) || !Readable(WL4.Text, Min4.Text, Max4.Text))
                {
                    this.ShowMessageAsync("Warning", "Gate values must be numbers.");
                    return;
                }
                if (WL.Text.Length > 0) flt.gates.Add(new Gate { Wl = Double.Parse(WL.Text), Min = Double.Parse(Min.Text), Max = Double.Parse(Max.Text), tunnel=Tunnel12.IsChecked.Value });
                if (WL2.Text.Length > 0) flt.gates.Add(new Gate { Wl = Double.Parse(WL2.Text), Min = Double.Parse(Min2.Text), Max = Double.Parse(Max2.Text), tunnel = Tunnel23.IsChecked.Value });
                if (WL3.Text.Length > 0) flt.gates.Add(new Gate { Wl = Double.Parse(WL3.Text), Min = Double.Parse(Min3.Text), Max = Double.Parse(Max3.Text), tunnel = Tunnel34.IsChecked.Value });
                if (WL4.Text.Length > 0) flt.gates.Add(new Gate { Wl = Double.Parse(WL4.Text), Min = Double.Parse(Min4.Text), Max = Double.Parse(Max4.Text), tunnel = false });
                // Added as is; a filter with the same name and group can already exist in
                // project.filters.
                project.filters.Add(flt);

                // Records the new filter in the project history under the current operating system
                // user name.
                Message message = new Message("", "", flt.Name,  "created a new filter " + flt.Name, key[0] + "." + key[1], System.Environment.UserName);
                project.history.Add(message);
            }
        }

        /// <summary>
        /// A blank wavelength passes without checking min and max, since that gate will be skipped:
        /// ("", "abc", "") is true, ("500", "0", "x") is false. TryParse uses the current culture,
        /// as the Double.Parse calls in OnSaveFlt do.
        /// </summary>
        private static bool Readable(string wl, string min, string max)
        {
            double d;
            return wl.Length == 0 || (Double.TryParse(wl, out d) && Double.TryParse(min, out d) && Double.TryParse(max, out d));
        }

        public void OnClose(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes the ShowDialog call that opened it
            // return this value.
            DialogResult = true;
        }
        public void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        /// <summary>
        /// Selects all text of the sending text box; other senders are ignored.
        /// </summary>
        private void SelectFullText(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.TextBox tb = sender as System.Windows.Controls.TextBox;
            if (tb != null) tb.SelectAll();
        }

        /// <summary>
        /// Choosing delete disables the keep and replace options, and choosing unselect enables
        /// them again; clicks from other controls change nothing.
        /// </summary>
        private void OnKind2Clicked(object sender, RoutedEventArgs e)
        {
            if (sender == delete)
            {
                keep.IsEnabled = false;
                replace.IsEnabled = false;
            }
            if (sender == unselect)
            {
                keep.IsEnabled = true;
                replace.IsEnabled = true;
            }
        }
    }
}
