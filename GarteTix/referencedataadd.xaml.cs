/*
 * Loads a table of reference data into a dialog, either from tab-separated clipboard text (the
 * constructor and OnRead) or from a comma-separated file (OnReadCSV). Each line becomes a LabListe
 * row in lsl, and one DataGrid column is built per field, bound to Items[index]. The user can turn
 * the first row into column headers and the first column into row labels, and picks 1-based column
 * ranges with spinners that NumChanged keeps in order. CB_SelChanged switches between a spectral
 * and an 'arbitrary' layout, Init sets range limits after each reload, and OnClose or OnCancel
 * ends the dialog.
 */
using Accord;
using Accord.Collections;
using Accord.IO;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using File = System.IO.File;
using MahApps.Metro.Controls.Dialogs;
using Brushes = System.Windows.Media.Brushes;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using ListBox = System.Windows.Controls.ListBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;


namespace GarteTix
{
    public partial class ReferenceDataAdd : MetroWindow
    {
        /// <summary>
        /// Field count of the widest input line, which is also the number of grid columns built. It
        /// is static, so every instance shares it, and each load resets it to 0 before counting.
        /// </summary>
        public static int size;
        /// <summary>
        /// Flags that the check-box handlers copy from the dialog's check boxes, for the caller to
        /// read once the window has closed.
        /// </summary>
        public Boolean ColHeaders = false;
        public Boolean RowHeaders = false;
        public Boolean LabMatch = false;
        public Boolean SampleMatch = false;
        public Boolean CaseSensitive = false;
        /// <summary>
        /// Holds one LabListe per input line, and the grid binds to it. OnRead and OnReadCSV
        /// replace it with a new collection instead of clearing it, so anything holding the old
        /// instance keeps the old rows.
        /// </summary>
        public ObservableCollection<LabListe> lsl = new ObservableCollection<LabListe>();

        public ReferenceDataAdd()
        {

            InitializeComponent();
            try
            {
                // Clipboard rows are split on line feeds only. The per-line Trim removes any
                // trailing carriage return, and the outer Trim drops blank lines at the start and
                // end.
                String[] lines = Clipboard.GetText().Trim().Split('\n');
                size = 0;
                // This first pass only finds the widest row, so that a column can be created for
                // every field.
                for (int i = 0; i < lines.Length; i++)
                {
                    String[] sa = lines[i].Trim().Split('\t');
                        
                    if (sa.Length > size) size = sa.Length;
                }
                 
                if (lines[0].Trim().Split('\t').Length<size) lines[0] = "aa\t" + lines[0];
                Boolean useSel = false;

                for (int i = 0; i < lines.Length; i++)
                {
                    // Each row's Pos starts as its 1-based line number.
                    LabListe liste = new LabListe((i + 1).ToString() ?? "", lines[i].Trim().Split('\t'));
                    if (i == 0)
                    {
                        // A first row that starts with "Selected" and "Pos." switches on a mode
                        // for the rest of the loop in which the first two fields of every line are
                        // dropped.
                        if (liste.Items[0] ==  "Selected" && liste.Items[1] == "Pos.")
                        {
                            useSel = true;
                        }
                    }
                    if (useSel) liste = new LabListe((i + 1).ToString() ?? "", lines[i].Substring(lines[i].IndexOf('\t', lines[i].IndexOf('\t') + 1)).Trim().Split('\t'));
                    if (i == 0 & useSel)
                    {
                        // In that mode, header names lose any bracketed suffix, so "Name [unit]"
                        // becomes "Name". A '[' at position 0 is left alone.
                        for (int k = 0; k < size - 2; k++)
                        {
                            if (liste.Items[k].IndexOf('[') > 0) liste.Items[k] = liste.Items[k].Substring(0, liste.Items[k].IndexOf('[')).Trim();

                        }

                    }
                    
                    lsl.Add(liste);
                }

                // The two dropped fields no longer need columns.
                if (useSel) size=size-2;
                for (int i = 0; i < size; i++)
                {
                    DataGridTextColumn item = new DataGridTextColumn();

                    // Each column binds to one index of the row's Items array.
                    Binding myBinding = new Binding("Items[" + i.ToString() + "]");
                    item.Binding = myBinding;
                    item.Header = "Column " + (i+1).ToString();
                    datagrd.Columns.Add(item);
                    //you should also set the AutoGenerateColumns to false after all the columns has been added.

                    
                }
                // Columns are built by hand, so automatic generation is switched off before the
                // source is set.
                datagrd.AutoGenerateColumns = false;
                datagrd.ItemsSource = lsl;
                                for (int i = 0; i < datagrd.Columns.Count; i++)

                {
                  // Each column gets its own style because the trigger inside it binds to that
                  // column's index.
                  datagrd.Columns[i].CellStyle = newCellStyle("Items[" + i.ToString() + "]");
                }

            }

            catch (Exception ex)
            {
                String ax = ex.Message;
                // Any failure while parsing, such as an empty or oddly shaped clipboard, ends here
                // and leaves the grid in whatever state it had reached.
                DialogManager.ShowMessageAsync(this, "Error", "Cannot read data form clipboard.");



            }


        }
        /// <summary>
        /// Sets range limits from the first row's field count after a reload. SpecFirstLbl is
        /// visible only in the spectral layout set up by CB_SelChanged, so spectra get the SpecLast
        /// range and the 'arbitrary' layout gets the LabLast range. An empty lsl makes lsl[0]
        /// throw; OnRead and OnReadCSV call this inside their try blocks.
        /// </summary>
        public void Init()
        {

            if (SpecFirstLbl.Visibility == Visibility.Visible)
            {
                SpecLast.Value = lsl[0].Items.Length;
                SpecLast.Maximum = lsl[0].Items.Length;
                // These unit indices match the ones the "spectra" branch of CB_SelChanged sets.
                xType.SelectedIndex = 0;
                xUnit.SelectedIndex = 2;
                yUnit.SelectedIndex = 1;

            }
            if (SpecFirstLbl.Visibility == Visibility.Hidden)
            {
                LabLast.Value = lsl[0].Items.Length;
                LabLast.Maximum = lsl[0].Items.Length;


            }
            // Styles are reapplied here because OnRead and OnReadCSV rebuild the columns without
            // them.
            for (int i = 0; i < datagrd.Columns.Count; i++)

            {
                datagrd.Columns[i].CellStyle = newCellStyle("Items[" + i.ToString() + "]");
            }

        }
        /// <summary>
        /// Turns the first row into column headers, or back into data. corr shifts the shown column
        /// numbers when column 0 is hidden as row labels, so the first visible column is numbered
        /// 1. With corr 1, grid column 1 is titled "Col. 1" and the hidden column "Col. 0".
        /// </summary>
        public void OnColHeaders(object sender, RoutedEventArgs e)
        {
            int corr = 0;
            if (RowHeadersLbL.IsChecked.Value)
            {
                corr = 1;
            }

            if (ColHeadersLbL.IsChecked == true)
            {
                // With fewer than two rows the length check is skipped, and headers are still
                // applied.
                if (lsl.Count < 2) { }
                else if (lsl.ElementAt(0).Items.Length < datagrd.Columns.Count)
                {
                    DialogManager.ShowMessageAsync(this, "Error", "First line contains less columns than the widest line.");
                    ColHeadersLbL.IsChecked = false;
                    return;

                }
                    
                for (int i = 0; i < datagrd.Columns.Count; i++)
                {

                    DataGridColumn dgc = datagrd.Columns.ElementAt(i);
                    // Header shows the shifted column number with the first row's text under it.
                    dgc.Header ="Col. "+(i+1-corr).ToString()+"\n"+ lsl.ElementAt(0).Items[i].Trim();

                }

                // The first row stays in lsl; only its row container is collapsed to height 0, so
                // data indices do not change.
                var row = datagrd.ItemContainerGenerator.ContainerFromIndex(0)
                                  as DataGridRow;
                row.Height = 0;
                ColHeaders = true;
                // The LabMatch option is offered only while headers are on: it is enabled and
                // checked here and withdrawn in the else branch.
                LabMatchLbL.IsEnabled = true;
                LabMatchLbL.IsChecked = true;
                LabMatch = true;

            }
            else
            {
                for (int i = 0; i < datagrd.Columns.Count; i++)

                {

                    DataGridColumn dgc = datagrd.Columns.ElementAt(i);
                    dgc.Header = "Column " + (i + 1-corr).ToString();




                }

                var row = datagrd.ItemContainerGenerator.ContainerFromIndex(0)
                                      as DataGridRow;
                // Restores the first row to a visible height of 20.
                row.Height = 20;
                ColHeaders = false;

                LabMatchLbL.IsEnabled = false;
                LabMatchLbL.IsChecked = false;
                LabMatch = false;

            }
        }
        /// <summary>
        /// Uses the first column as row labels: each row's Pos takes its first field, that column
        /// is hidden, and SampleMatch becomes available. The spinners count visible columns, so
        /// their nonzero values and limits move down by one, or up by one when undone. A value of 0
        /// means unset and stays 0. OnColHeaders runs at the end to renumber the headers with the
        /// new corr.
        /// </summary>
        public void OnRowHeaders(object sender, RoutedEventArgs e)
        {

            if (RowHeadersLbL.IsChecked == true)
            {

                for (int i = 0; i < datagrd.Items.Count; i++)
                {
                    lsl.ElementAt(i).Pos = lsl.ElementAt(i).Items[0].Trim();
                }
                DataGridColumn dgc = datagrd.Columns.ElementAt(0);
                dgc.Visibility = Visibility.Hidden;
                RowHeaders = true;
                SampleMatchLbL.IsChecked = true;
                SampleMatchLbL.IsEnabled = true;
                SampleMatch = true;

                if (LabFirst.Visibility == Visibility.Visible)
                { 

                    // Firsts are lowered before lasts, so each first stays at or below its last at
                    // every step.
                    if (SampleFirst.Value > 0)
                        SampleFirst.Value--;

                    if (LabFirst.Value > 0)
                        LabFirst.Value--;

                    if (LabLast.Value > 0)
                        LabLast.Value--;

                    if (SpecFirstLbl.Visibility == Visibility.Visible)
                    {
                        if (SpecFirst.Value > 0)
                            SpecFirst.Value--;
                        if (SpecLast.Value > 0)
                            SpecLast.Value--;

                    }

                    // Maxima drop only after the values, so every value is already within its
                    // lowered limit.
                    LabLast.Maximum -= 1;
                    SpecLast.Maximum -= 1;

                }
                OnColHeaders(null, null);
            }
                
                
            else
            {
                for (int i = 0; i < datagrd.Items.Count; i++)
                {
                    // Pos goes back to the 1-based line number.
                    lsl.ElementAt(i).Pos = (i + 1).ToString() ?? "";
                }
                DataGridColumn dgc = datagrd.Columns.ElementAt(0);
                dgc.Visibility = Visibility.Visible;
                RowHeaders = false;
                SampleMatchLbL.IsChecked = false;
                SampleMatchLbL.IsEnabled = false;
                SampleMatch = false;

                if (LabFirst.Visibility == Visibility.Visible)
                {

                    // Maxima rise before the values so the incremented values fit under them.
                    // Lasts are raised before firsts so a first never passes its last.
                    LabLast.Maximum += 1;
                    SpecLast.Maximum += 1;

                    if (SpecFirstLbl.Visibility == Visibility.Visible)
                    {
                        if (SpecLast.Value > 0)
                            SpecLast.Value++;


                        if (SpecFirst.Value > 0)
                            SpecFirst.Value++;

                    }

                    if (LabLast.Value > 0)
                        LabLast.Value++;


                    if (LabFirst.Value > 0)
                        LabFirst.Value++;

                    if (SampleFirst.Value > 0)
                        SampleFirst.Value++;


                }
                OnColHeaders(null, null);
            }

                
                
            
        }
        /// <summary>
        /// These three handlers copy their check box into the matching public flag.
        /// </summary>
        public void OnConstMatch(object sender, RoutedEventArgs e)
        {
            if (LabMatchLbL.IsChecked == true) LabMatch = true;
            else LabMatch = false;
        }
        public void OnSampleMatch(object sender, RoutedEventArgs e)
        {
            if (SampleMatchLbL.IsChecked == true) SampleMatch = true;
            else SampleMatch = false;
        }

        public void OnCase(object sender, RoutedEventArgs e)
        {
            if (CaseLbL.IsChecked == true) CaseSensitive = true;
            else CaseSensitive = false;
        }


        /// <summary>
        /// Handles changes to the range spinners, told apart by control name. It keeps the order
        /// SampleFirst &lt; LabFirst ≤ LabLast &lt; SpecFirst ≤ SpecLast by moving the other
        /// spinner, treats 0 as unset, and in the spectral layout highlights the lab columns in
        /// every row. Values are 1-based over visible columns, and corr adds one when column 0
        /// holds row labels.
        /// </summary>
        async public void NumChanged(object sender, RoutedEventArgs e)
        {
            int corr = 0;
            if (RowHeadersLbL.IsChecked.Value)
            {
                corr = 1;
            }


            if ((sender as NumericUpDown).Name.Equals("SampleFirst"))
            {
                // The sample column has to lie before the lab range, so a clash moves LabFirst
                // just past it. Example: SampleFirst 3 with LabFirst 2 sets LabFirst to 4. The
                // null checks cover spinner fields that are not yet assigned.
                if (LabFirst != null && LabFirst.Value > 0 && SampleFirst.Value >= LabFirst.Value)
                {

                    LabFirst.Value = SampleFirst.Value + 1;
                    e.Handled = true;
                }



            }
            else if ((sender as NumericUpDown).Name.Equals("LabFirst"))
            {
                // The selection is rebuilt from scratch on every change.
                datagrd.SelectionUnit = DataGridSelectionUnit.Cell;
                datagrd.SelectedCells.Clear();

                if (SampleFirst.Value > 0 && LabFirst.Value <= SampleFirst.Value)

                {

                    LabFirst.Value = SampleFirst.Value + 1;

                }

                if (LabLast != null && LabFirst.Value > LabLast.Value)

                {

                    LabLast.Value = LabFirst.Value;
                    e.Handled = true;

                }

                if (LabFirst.Value > 0)
                {
                    if (SpecFirstLbl.Visibility == Visibility.Visible)
                    {

                        for (int j = 0; j < datagrd.Items.Count; j++)
                        {
                            // Maps the 1-based range onto grid indices. Example: LabFirst 2,
                            // LabLast 4 and corr 1 select columns 2 to 4, skipping the hidden
                            // label column; with corr 0 they select columns 1 to 3. The Contains
                            // test keeps cells from being added twice.
                            for (int i = (int)LabFirst.Value + corr - 1; i < (int)LabLast.Value + corr; i++)
                                if (!datagrd.SelectedCells.Contains(new DataGridCellInfo(datagrd.Items[j], datagrd.Columns[i])))
                                    datagrd.SelectedCells.Add(new DataGridCellInfo(datagrd.Items[j], datagrd.Columns[i]));
                        }
                    }
                }

            }
            else if ((sender as NumericUpDown).Name.Equals("LabLast"))
            {
                datagrd.SelectionUnit = DataGridSelectionUnit.Cell;
                datagrd.SelectedCells.Clear();

                if (LabFirst != null && LabFirst.Value > LabLast.Value)
                {

                    LabFirst.Value = LabLast.Value;
                    e.Handled = true;
                }
                // Spectral data must start after the lab range ends.
                if (SpecFirst != null && SpecFirst.Visibility == Visibility.Visible && LabLast.Value >= SpecFirst.Value)
                {

                    SpecFirst.Value = LabLast.Value + 1;
                    e.Handled = true;
                }

                // Setting a last while its first is unset starts the range at column 1.
                if (LabFirst != null && LabFirst.Value == 0 && LabLast.Value > 0)
                {
                    LabFirst.Value = 1;
                    e.Handled = true;
                }

                if (LabLast.Value > 0)

                {

                    if (SpecFirstLbl.Visibility == Visibility.Visible)
                    {

                        for (int j = 0; j < datagrd.Items.Count; j++)
                        {
                            // Uses the same 1-based to grid-index mapping as the LabFirst branch.
                            for (int i = (int)LabFirst.Value +corr - 1; i < (int)LabLast.Value + corr; i++)
                                if (!datagrd.SelectedCells.Contains(new DataGridCellInfo(datagrd.Items[j], datagrd.Columns[i])))
                                    datagrd.SelectedCells.Add(new DataGridCellInfo(datagrd.Items[j], datagrd.Columns[i]));
                        }
                    }
                }

            }
            else if ((sender as NumericUpDown).Name.Equals("SpecFirst"))
            {

                // Moves SpecLast up when needed and pulls LabLast below SpecFirst. Example:
                // SpecFirst 5 with LabLast 6 sets LabLast to 4.
                if (SpecLast != null && SpecFirst.Value > SpecLast.Value)

                    SpecLast.Value = SpecFirst.Value;

                if (LabLast != null && LabLast.Value >= SpecFirst.Value)
                {

                    LabLast.Value = SpecFirst.Value - 1;
                    e.Handled = true;
                }
            }
        }
    
        /// <summary>
        /// Reloads from the clipboard after dropping the old columns, rows and header settings.
        /// Parsing works as in the constructor, and Init then sets the new ranges and styles.
        /// </summary>
        public void OnRead(object sender, RoutedEventArgs e)
        {
            try
            {
                datagrd.ItemsSource = null;

                // Removing from the end keeps the remaining indices valid.
                for (int i = datagrd.Columns.Count; i > 0; i--)
                {
                    datagrd.Columns.RemoveAt(i - 1);
                }
                lsl = new ObservableCollection<LabListe>();
                ColHeadersLbL.IsChecked = false;
                RowHeadersLbL.IsChecked = false;
                size = 0;
               
                String[] lines = Clipboard.GetText().Trim().Split('\n');
               
                for (int i = 0; i < lines.Length; i++)
                {
                    String[] sa = lines[i].Trim().Split('\t');

                    if (sa.Length > size) size = sa.Length;
                }

                if (lines[0].Trim().Split('\t').Length < size) lines[0] = "aa\t" + lines[0];
                Boolean useSel = false;

                for (int i = 0; i < lines.Length; i++)
                {
                    LabListe liste = new LabListe((i + 1).ToString() ?? "", lines[i].Trim().Split('\t'));
                    if (i == 0)
                    {
                        if (liste.Items[0] == "Selected" && liste.Items[1] == "Pos.")
                        {
                            useSel = true;
                        }
                    }
                    if (useSel) liste = new LabListe((i + 1).ToString() ?? "", lines[i].Substring(lines[i].IndexOf('\t', lines[i].IndexOf('\t') + 1)).Trim().Split('\t'));
                    if (i == 0 & useSel)
                    {
                        for (int k = 0; k < size - 2; k++)
                        {
                            if (liste.Items[k].IndexOf('[') > 0) liste.Items[k] = liste.Items[k].Substring(0, liste.Items[k].IndexOf('[')).Trim();
                         }

                    }

                    lsl.Add(liste);
                }


                if (useSel) size -= 2;

                for (int i = 0; i < size; i++)
                {
                    DataGridTextColumn item = new DataGridTextColumn();
                    Binding myBinding = new Binding("Items[" + i.ToString() + "]");
                    item.Binding = myBinding;
                    item.Header = "Column " + (i + 1).ToString(); ;
                    datagrd.Columns.Add(item);


                }
                datagrd.AutoGenerateColumns = false;
                datagrd.ItemsSource = lsl;

                Init();
            }
                

             





            catch (Exception ex)
            {
                String ax = ex.Message;
                DialogManager.ShowMessageAsync(this, "Error", "Cannot read data properly form clipboard.");



            }
        }
        /// <summary>
        /// Loads a CSV file chosen in an open dialog. Fields are split on every comma; a short
        /// first row is not padded, and there is no "Selected"/"Pos." handling. A cancelled dialog
        /// or a missing file leaves the current table unchanged.
        /// </summary>
        public void OnReadCSV(object sender, RoutedEventArgs e)
        {
            try
            {

                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = "Comma separated values|*.csv";


                bool? result = dlg.ShowDialog();

                if (result == true)
                {
                    if (!File.Exists(dlg.FileName))
                    {
                        return;
                    }

                    datagrd.ItemsSource = null;

                    for (int i = datagrd.Columns.Count; i > 0; i--)
                    {
                        datagrd.Columns.RemoveAt(i - 1);
                    }
                    lsl = new ObservableCollection<LabListe>();
                    ColHeadersLbL.IsChecked = false;
                    RowHeadersLbL.IsChecked = false;
                    size = 0;

                    StreamReader _tr;
                   
                    var list = new List<string>();


                    _tr = new StreamReader(dlg.FileName);
                    // All lines are read into memory before parsing.
                    while (!_tr.EndOfStream)
                        list.Add(_tr.ReadLine());

                    _tr.Close();

                    String[] lines = list.ToArray();
                   
                    // A blank line counts toward size as one field but is skipped when rows are
                    // added.
                    for (int i = 0; i < lines.Length; i++)
                    {
                        String[] sa = lines[i].Trim().Split(',');

                        if (sa.Length > size) size = sa.Length;
                    }


                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (lines[i].Length > 0)
                        {
                            // Pos is the file line number, so rows after skipped blank lines keep
                            // their original numbers, leaving gaps.
                            LabListe liste = new LabListe((i + 1).ToString() ?? "", lines[i].Trim().Split(','));



                            lsl.Add(liste);
                        }
                    }


                    for (int i = 0; i < size; i++)
                    {
                        DataGridTextColumn item = new DataGridTextColumn();
                        Binding myBinding = new Binding("Items[" + i.ToString() + "]");
                        item.Binding = myBinding;
                        item.Header = "Column " + (i + 1).ToString(); ;
                        datagrd.Columns.Add(item);


                    }
                    datagrd.AutoGenerateColumns = false;
                    datagrd.ItemsSource = lsl;

                    Init();
                    // Shows only the file name. The last separator is found in a copy with
                    // backslashes turned into slashes; the copy has the same length, so the index
                    // is valid in the original. Example: "C:\data\ref.csv" gives "ref.csv".
                    LbL.Content = "Content of: " + dlg.FileName.Substring(dlg.FileName.Replace("\\", "/").LastIndexOf("/") + 1);
                }
            }


            catch (Exception ex)
            {
                String ax = ex.Message;
                DialogManager.ShowMessageAsync(this, "Error", "Cannot read data form clipboard.");



            }
        }



        /// <summary>
        /// Switches layouts. 'arbitrary' hides every spectral control and moves the spectral range
        /// and limit to the lab spinners. Any other choice shows the spectral controls, copies the
        /// lab limit and LabFirst to the spectral spinners, sets SpecLast to that limit and clears
        /// the lab range. The unit boxes then get presets chosen by item text or, for other
        /// entries, by index.
        /// </summary>
        private void CB_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (xType.SelectedItem.ToString() == "arbitrary")
            {
                LabFirstLbl.Content = "Constituent data:";
                SpecFirstLbl.Visibility = Visibility.Hidden;
                SpecTo.Visibility = Visibility.Hidden;
                SpecFirst.Visibility = Visibility.Hidden;
                SpecLast.Visibility = Visibility.Hidden;
                xUnit.Visibility = Visibility.Hidden;
                yUnit.Visibility = Visibility.Hidden;
                LabLast.Maximum = SpecLast.Maximum;
                LabFirst.Value = SpecFirst.Value;
                LabLast.Value = SpecLast.Value;


            }
            else
            {
                LabFirstLbl.Content = "Lab data:";
                SpecFirstLbl.Visibility = Visibility.Visible;
                SpecTo.Visibility = Visibility.Visible;
                SpecFirst.Visibility = Visibility.Visible;
                SpecLast.Visibility = Visibility.Visible;
                xUnit.Visibility = Visibility.Visible;
                yUnit.Visibility = Visibility.Visible;
                SpecLast.Maximum = LabLast.Maximum;
                SpecFirst.Value = LabFirst.Value;
                SpecLast.Value = LabLast.Maximum;
                // LabLast is cleared before LabFirst, so the first never exceeds the last in
                // between.
                LabLast.Value = 0;
                LabFirst.Value = 0;
            }

            if (xType.SelectedItem.ToString() == "arbitrary")
            {
                xUnit.SelectedIndex = 0;
                yUnit.SelectedIndex = 0;

            }

            else if (xType.SelectedItem.ToString() == "spectra")
            {
                xUnit.SelectedIndex = 2;
                yUnit.SelectedIndex = 1;


            }
            else if (xType.SelectedIndex == 2 || xType.SelectedIndex == 3)
            {
                xUnit.SelectedIndex = 5;
                yUnit.SelectedIndex = 0;


            }
            else if (xType.SelectedIndex == 4)
            {
                xUnit.SelectedIndex = 6;
                yUnit.SelectedIndex = 0;


            }
        }



        public void OnClose(object sender, RoutedEventArgs e)
        {
            
            
            // Setting DialogResult closes a window shown with ShowDialog and becomes its return
            // value: true here, false in OnCancel.
            DialogResult = true;
            

        }
        public void OnCancel(object sender, RoutedEventArgs e)
        {

            DialogResult = false;
        }
        /// <summary>
        /// Builds a right-aligned cell style with black text that turns red when
        /// MyNumberToBoolConverter3, given the bound value and the parameter 2.5, returns true. The
        /// path in col resolves against the cell's row item, so "Items[3]" tests that row's fourth
        /// field.
        /// </summary>
        public static Style newCellStyle(String col)
        {
            Setter s = new Setter { Property = DataGridCell.ForegroundProperty, Value = Brushes.Red };
            Binding b = new Binding(col);
            b.Converter = new MyNumberToBoolConverter3();
            b.ConverterParameter = 2.5;
            DataTrigger dt = new DataTrigger { Binding = b, Value = true, Setters = { s } };

            Style style = new Style(typeof(DataGridCell));
            style.Setters.Add(new Setter { Property = DataGridCell.HorizontalAlignmentProperty, Value = System.Windows.HorizontalAlignment.Right });
            style.Setters.Add(new Setter { Property = DataGridCell.ForegroundProperty, Value = Brushes.Black });

            style.Triggers.Add(dt);

            return style;
        }






    }





}
