/*
 * Imports sample sets, usergroups, calculations or filters from another project file into the open
 * project. The user picks a file; a BackgroundWorker deserializes it, or hands an SQLite database
 * to OpenDB (offered only when kind is 0), while the wait overlay is shown. The completion handler
 * gathers names and detail rows from the first loaded project and configures a Question dialog for
 * the chosen kind. Once the dialog is confirmed, one item, every item, or the sample sets matched
 * by a wildcard are deep-cloned, checked against the window's own entries for name clashes, added
 * to the current project and logged in history. WildCardToRegular supplies the wildcard matching,
 * and three menu handlers open button context menus.
 */
using Accord;
using Accord.Collections;
using Accord.IO;
using Accord.Math;
using Accord.Math.Optimization.Losses;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Testing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {

        #region ProjectXF
        /// <summary>
        /// kind selects what is imported: 0 sample sets, 2 usergroups, 11 calculations, 12 filters.
        /// Any other value still loads the file and shows the dialog, but none of the branches
        /// collect names or import anything, so confirming does nothing.
        /// </summary>
        private void OnImportFromProject(int kind) 
        {
            string infile = "";
            // This local collection shadows the window's projects field. Inside this method
            // "projects" always means the file being imported, and "this.projects" means the
            // window's own data. Keep the two apart when editing.
            var projects = new ObservableCollection<Project>();

            var ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "Alligator Project Files|*.project;*.project.gz;*.Alligator;*.Alligator.gz|LORVAREN Scanner Spectra SQLite Database|*.sqliteDB";
            if (kind != 0) ofd.Filter = "Alligator Project Files|*.project;*.project.gz;*.Alligator;*.Alligator.gz";
            ofd.InitialDirectory = pathname;
            ofd.CheckFileExists = true;
            // Cancelling the dialog returns before the wait overlay is shown, so nothing has to be
            // undone.
            if (ofd.ShowDialog() == true)
            {
                infile = ofd.FileName;
            }
            else return;

            WaitGrid.Visibility = Visibility.Visible;
            // The same lower-cased suffix test is repeated in DoWork. Both copies must change
            // together, or the status text and the loader chosen will disagree.
            if (infile.ToLower().EndsWith("project") || infile.ToLower().EndsWith("project.gz") || infile.ToLower().EndsWith("alligator") || infile.ToLower().EndsWith("alligator.gz"))
            {
                giftext.Text = "Reading project ...";
            }
            else if (infile.ToLower().EndsWith(".mysql") || infile.ToLower().EndsWith(".sqlitedb"))
            {
                giftext.Text = "Reading project from database ...";
            }

            // The file is read on a worker thread so the window stays responsive. All dialog and
            // import work is left to RunWorkerCompleted, which BackgroundWorker raises back on the
            // UI thread that started it.
            var bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += new DoWorkEventHandler(
            delegate (object o, DoWorkEventArgs args)
            {
                if (infile.ToLower().EndsWith("project") || infile.ToLower().EndsWith("project.gz") || infile.ToLower().EndsWith("alligator") || infile.ToLower().EndsWith("alligator.gz"))
                {
                    BackgroundWorker b = o as BackgroundWorker;
                    projects = (ObservableCollection<Project>)DeSerializeObject(infile, projects);
                }
                else if (infile.ToLower().EndsWith(".mysql") || infile.ToLower().EndsWith(".sqlitedb"))
                {
                    // OpenDB is handed the same collection instance, so whatever it puts there is
                    // what the completion handler reads.
                    OpenDB(infile, projects);
                }
            });
            bw.ProgressChanged += new ProgressChangedEventHandler(
            delegate (object o, ProgressChangedEventArgs args)
            {
            });
            // args.Error is not read here. If loading throws before anything is assigned, the
            // collection is still empty, and that case ends in the "Corrupted file" warning below.
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
            delegate (object o, RunWorkerCompletedEventArgs args)
            {
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;
                // A null or empty result covers unreadable files and files this build cannot
                // deserialize. Only projects[0] is used after this point, so further projects in
                // the file are ignored.
                if (projects == null || projects.Count == 0)
                {
                    OnWarning("Corrupted file or file saved by a newer version of Alligator: " + infile);
                }
                else
                {
                    // hs0 holds the distinct trimmed names offered in the dialog's combo box. hs1
                    // holds one row per item: name, description or formula, group, and a sample
                    // count for sample sets.
                    HashSet<string> hs0 = new HashSet<string>();
                    // string[] compares by reference, so this set never merges rows. Every item,
                    // including ones with the same name, gets its own row.
                    HashSet<string[]> hs1 = new HashSet<string[]>();
                    Question qu;
                    if (kind == 0)
                    {
                        for (int i = 0; i < projects[0].series.Count; i++)
                        {
                            hs0.Add(projects[0].series[i].Name.Trim());
                            string g = "";
                            // Group may be null in loaded data. Trim then throws, the exception is
                            // logged, and g keeps "" so the row can still be built.
                            try
                            {
                                g = projects[0].series[i].Group.Trim();
                            }
                            catch (Exception ex1)
                            {
                                string exm = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                                WriteErrorLog(exm);
                            }

                            // Ns is stored as text in the fourth slot, which the dialog labels "No
                            // of samples". The other kinds leave this slot empty.
                            hs1.Add(new string[] { projects[0].series[i].Name.Trim(), projects[0].series[i].Description.Trim(), g, projects[0].series[i].Ns.ToString() });
                        }
                    }
                    else if (kind == 2)
                    {
                        for (int i = 0; i < projects[0].usergroups.Count; i++)
                        {
                            hs0.Add(projects[0].usergroups[i].Name.Trim());
                            // Usergroups have no separate description, so the name fills both the
                            // first and the second slot, and the group slot is empty.
                            hs1.Add(new string[] { projects[0].usergroups[i].Name.Trim(), projects[0].usergroups[i].Name.Trim(), "", "" });
                        }
                    }
                    else if (kind == 11)
                    {
                        for (int i = 0; i < projects[0].calcmodels.Count; i++)
                        {
                            hs0.Add(projects[0].calcmodels[i].Name.Trim());
                            string g = "";
                            try
                            {
                                g = projects[0].calcmodels[i].Group.Trim();
                            }
                            catch (Exception ex1)
                            {
                                string exm = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                                WriteErrorLog(exm);
                            }

                            hs1.Add(new string[] { projects[0].calcmodels[i].Name.Trim(), projects[0].calcmodels[i].Description.Trim(), g, "" });
                        }
                    }
                    else if (kind == 12)
                    {
                        for (int i = 0; i < projects[0].filters.Count; i++)
                        {
                            hs0.Add(projects[0].filters[i].Name.Trim());
                            string g = "";
                            try
                            {
                                g = projects[0].filters[i].Group.Trim();
                            }
                            catch (Exception ex1)
                            {
                                string exm = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                                WriteErrorLog(exm);
                            }

                            hs1.Add(new string[] { projects[0].filters[i].Name.Trim(), projects[0].filters[i].Description.Trim(), g, "" });
                        }
                    }
                    // Names are put into natural order through CompareNatural, so "set2" comes
                    // before "set10". The set is then rebuilt from that sorted sequence to serve
                    // as the combo box source.
                    hs0 = new HashSet<string>(hs0.OrderBy(x => x, new CustomComparer<string>(CompareNatural)));
                    qu = new Question();
                    qu.mySkip.Visibility = Visibility.Hidden;
                    qu.myName.Visibility = Visibility.Hidden;
                    qu.myNames.Visibility = Visibility.Visible;
                    qu.myNames.ItemsSource = hs0;
                    // OnCBSelect2 and hs1 are wired together. The handler can then look up a
                    // selected name's detail rows and fill the read-only ID, group and unit
                    // fields.
                    qu.myNames.SelectionChanged += qu.OnCBSelect2;

                    qu.hs1 = hs1;

                    qu.StartLbL.Content = "Description:";
                    qu.myStart.Visibility = Visibility.Hidden;

                    qu.myID.Visibility = Visibility.Visible;
                    qu.myID.IsReadOnly = true;

                    qu.GroupLbL.Content = "Group:";
                    qu.myGroup.Visibility = Visibility.Visible;
                    qu.myGroup.IsReadOnly = true;
                    qu.GroupLbL.Visibility = Visibility.Visible;

                    qu.CCLbL.Content = "No of samples:";
                    qu.CCLbL.Visibility = Visibility.Visible;
                    qu.myUnit.Visibility = Visibility.Visible;
                    qu.myUnit.IsReadOnly = true;

                    // These fixed row heights, column width and window width fit the layout to the
                    // fields this import shows; r05 is collapsed to zero.
                    qu.r03.Height = new GridLength(30);
                    qu.r05.Height = new GridLength(0);
                    qu.c0.Width = new GridLength(150);
                    qu.Width = 410;

                    qu.ListLbL.Visibility = Visibility.Visible;
                    qu.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                    qu.myListSC.Visibility = Visibility.Visible;
                    qu.myListSC.Margin = new Thickness(0, 10, 5, 5);

                    qu.checkname = true;
                    // myList is cleared before it is refilled below with the items the current
                    // project already has, so the user can compare both sides.
                    qu.myList.Children.Clear();
                    qu.myNames.ToolTip = null;

                    // The list below comes from the window's project field, not from the loaded
                    // file. It shows what already exists before anything is imported.
                    if (kind == 0)
                    {
                        qu.Title = "Read sample set from project";
                        qu.SkipLbL.Content = "Name of sample set:";
                        // Only sample sets get a wildcard tooltip. Wildcard text is acted on only
                        // in the kind 0 branch after the dialog closes.
                        qu.myNames.ToolTip = "To select multiple sample sets you may use wildcards: '*' or '?'.";

                        qu.ListLbL.Content = "Sample sets in project:";
                        for (int i = 0; i < project.series.Count; i++)
                        {
                            qu.myList.Children.Add(new TextBox() { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }
                    }
                    else if (kind == 2)
                    {
                        qu.Title = "Read usergroups from project";
                        qu.SkipLbL.Content = "Name of usergroup:";
                        qu.StartLbL.Content = "Formula:";

                        qu.ListLbL.Content = "Usergroups in project:";

                        // For usergroups, calculations and filters, myCC is turned into an "Import
                        // all" checkbox and the sample count field is hidden. Sample sets have no
                        // import-all option.
                        qu.myCC.Visibility = Visibility.Visible;
                        qu.myCC.Content = "Import all usergroups";
                        qu.CCLbL.Visibility = Visibility.Hidden;
                        qu.myUnit.Visibility = Visibility.Hidden;

                        for (int i = 0; i < project.usergroups.Count; i++)
                        {
                            qu.myList.Children.Add(new TextBox() { Text = project.usergroups.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }
                    }
                    else if (kind == 11)
                    {
                        qu.Title = "Read calculations from project";
                        qu.SkipLbL.Content = "Name of calculation:";
                        qu.StartLbL.Content = "Formula:";

                        qu.ListLbL.Content = "Calculations in project:";

                        qu.myCC.Visibility = Visibility.Visible;
                        qu.myCC.Content = "Import all calculations";
                        qu.CCLbL.Visibility = Visibility.Hidden;
                        qu.myUnit.Visibility = Visibility.Hidden;

                        for (int i = 0; i < project.calcmodels.Count; i++)
                        {
                            // Calculations and filters are listed as "Name: Description", so the
                            // formula is visible next to each name.
                            qu.myList.Children.Add(new TextBox() { Text = project.calcmodels.ElementAt(i).Name + ": " + project.calcmodels[i].Description, BorderThickness = new Thickness(0) });
                        }
                    }
                    else if (kind == 12)
                    {
                        qu.Title = "Read filters from project";
                        qu.SkipLbL.Content = "Name of filter:";

                        qu.ListLbL.Content = "Filters in project:";
                        qu.myCC.Visibility = Visibility.Visible;
                        qu.myCC.Content = "Import all filters";
                        qu.CCLbL.Visibility = Visibility.Hidden;
                        qu.myUnit.Visibility = Visibility.Hidden;

                        for (int i = 0; i < project.filters.Count; i++)
                        {
                            qu.myList.Children.Add(new TextBox() { Text = project.filters.ElementAt(i).Name + ": " + project.filters[i].Description, BorderThickness = new Thickness(0) });
                        }
                    }
                    // Focus goes to the name box first, so the user can type a name or wildcard
                    // pattern at once.
                    qu.myNames.Focus();
                    if (qu.ShowDialog() == true)
                    {
                        // id stays -1 when nothing matches. Each lookup loop overwrites it on
                        // every hit, so when several entries match, the last one wins.
                        int id = -1;
                        if (kind == 0)
                        {
                            for (int i = 0; i < projects[0].series.Count; i++)
                            {
                                // An empty group field matches any group. Otherwise name and group
                                // must both be exactly equal, untrimmed, to the stored values.
                                if (projects[0].series[i].Name == (qu.myNames.SelectedItem as string) && (projects[0].series[i].Group == (qu.myGroup.Text) || "" == (qu.myGroup.Text))) id = i;
                            }
                            if (id > -1)
                            {
                                // The entry is deep-cloned, so the imported copy shares no objects
                                // with the loaded file. Renaming it below cannot touch the source.
                                var serie = Serializer.DeepClone(projects[0].series[id]);

                                for (int i = 0; i < this.projects[0].series.Count; i++)
                                {
                                    if (this.projects[0].series[i].Name == (qu.myNames.SelectedItem as string))
                                    {
                                        // A short clock time in parentheses is appended to keep
                                        // names unique. For example, "Batch A" imported at 14:05
                                        // becomes "Batch A (14:05)".
                                        serie.Name = serie.Name + " (" + DateTime.Now.ToShortTimeString() + ")";
                                        OnInformation("A sample set with identical name '" + (qu.myNames.SelectedItem as string) + "' already exists in this project.\n\nSince the names need to be unique a time identifier is added to the imported sample set's name: '" + serie.Name + "'");

                                    }
                                }
                                project.series.Add(serie);
                                // Each import writes a history Message that names the source
                                // project and carries the key[0].key[1] pair and the Windows user
                                // name.
                                Message mess = new Message("", "", serie.Name, "imported a sample set " + serie.Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                history.Add(mess);
                            }
                            else
                            {
                                // Wildcards are only tried when no exact name was selected. Text
                                // without '*' or '?' that matches nothing ends in the "not found"
                                // warning.
                                if ((qu.myNames.Text.Contains("*") || qu.myNames.Text.Contains("?")))
                                {
                                    var names = new List<string>();
                                    for (int i = 0; i < projects[0].series.Count; i++)
                                    {
                                        id = -1;
                                        // The name pattern must match the whole name. The group
                                        // field is also treated as a pattern unless it is empty,
                                        // and a null group is matched as "". For example, name
                                        // "Run*" with group "A?" takes a set named "Run 3" in
                                        // group "A1".
                                        if (System.Text.RegularExpressions.Regex.IsMatch(projects[0].series[i].Name, WildCardToRegular(qu.myNames.Text)) && (System.Text.RegularExpressions.Regex.IsMatch(projects[0].series[i].Group ?? "", WildCardToRegular(qu.myGroup.Text)) || "" == (qu.myGroup.Text))) id = i;
                                        if (id > -1)
                                        {
                                            var serie = Serializer.DeepClone(projects[0].series[id]);
                                            for (int j = 0; j < this.projects[0].series.Count; j++)
                                            {
                                                if (this.projects[0].series[j].Name == serie.Name)
                                                {
                                                    serie.Name = serie.Name + " (" + DateTime.Now.ToShortTimeString() + ")";
                                                }
                                            }
                                            project.series.Add(serie);
                                            names.Add(serie.Name);
                                            Message mess = new Message("", "", serie.Name, "imported a sample set " + serie.Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                            history.Add(mess);
                                        }
                                    }
                                    // The summary changes with the count. One name is shown alone,
                                    // several are joined with commas, and zero gives "No sample
                                    // set added."
                                    if (names.Count == 1) OnInformation(names.Count.ToString() + " sample set matching '" + qu.myNames.Text + "' added:\n" + string.Join("", names));
                                    else if (names.Count > 1) OnInformation(names.Count.ToString() + " sample sets matching '" + qu.myNames.Text + "' added:\n" + string.Join(", ", names));
                                    else OnInformation("No sample set added.");
                                }
                                else
                                {
                                    OnWarning("Sample set not found in project");
                                }
                            }
                        }
                        else if (kind == 2)
                        {
                            // With "Import all" checked, every usergroup in the file is processed,
                            // and the names in the dialog fields are ignored.
                            if (qu.myCC.IsChecked == true)
                            {
                                for (int i = 0; i < projects[0].usergroups.Count; i++)
                                {
                                    var serie = Serializer.DeepClone(projects[0].usergroups[i]);
                                    // "add" is true when the item should be skipped. A usergroup
                                    // whose name already exists is skipped with a message, never
                                    // renamed.
                                    bool add = false;
                                    for (int j = 0; j < this.projects[0].usergroups.Count; j++)
                                    {
                                        if (this.projects[0].usergroups[j].Name == (projects[0].usergroups[i].Name))
                                        {
                                            OnInformation("The usergroup with identical name '" + projects[0].usergroups[i].Name + "' already exists in this project.\n\nSkipping its import.");
                                            add = true;
                                            break;
                                        }
                                    }
                                    if (!add)
                                    {
                                        project.usergroups.Add(serie);
                                        Message mess = new Message("", "", projects[0].usergroups[i].Name, "imported a usergroup " + projects[0].usergroups[i].Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                        history.Add(mess);
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < projects[0].usergroups.Count; i++)
                                {
                                    // Usergroups are matched by name only, since their group
                                    // column is always empty.
                                    if (projects[0].usergroups[i].Name == (qu.myNames.SelectedItem as string)) id = i;
                                }
                                if (id > -1)
                                {
                                    var serie = Serializer.DeepClone(projects[0].usergroups[id]);
                                    bool add = false;
                                    for (int j = 0; j < this.projects[0].usergroups.Count; j++)
                                    {
                                        if (this.projects[0].usergroups[j].Name == (qu.myNames.SelectedItem as string))
                                        {
                                            OnInformation("The usergroup with identical name '" + (qu.myNames.SelectedItem as string) + "' already exists in this project.\n\nSkipping its import.");
                                            add = true;
                                            break;
                                        }
                                    }
                                    if (!add)
                                    {
                                        project.usergroups.Add(serie);
                                        Message mess = new Message("", "", serie.Name, "imported a usergroup " + serie.Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                        history.Add(mess);
                                    }
                                }
                                else
                                {
                                    OnWarning("Usergroup not found in project");
                                }
                            }
                        }
                        else if (kind == 11)
                        {
                            // For calculations, an entry counts as a duplicate only if both the
                            // name and the trimmed formula are equal. A same-named calculation
                            // with a different formula is imported next to the existing one.
                            if (qu.myCC.IsChecked == true)
                            {
                                for (int i = 0; i < projects[0].calcmodels.Count; i++)
                                {
                                    var serie = Serializer.DeepClone(projects[0].calcmodels[i]);
                                    bool add = false;
                                    for (int j = 0; j < this.projects[0].calcmodels.Count; j++)
                                    {
                                        // Description.Trim() is called on both sides, so neither
                                        // existing nor imported calculations may have a null
                                        // Description here.
                                        if (this.projects[0].calcmodels[j].Name == (projects[0].calcmodels[i].Name) && (this.projects[0].calcmodels[j].Description.Trim() == projects[0].calcmodels[i].Description.Trim()))
                                        {
                                            OnInformation("The calculation with identical name '" + projects[0].calcmodels[i].Name + "' and identical formula '" + projects[0].calcmodels[i].Description + "' already exists in this project.\n\nSkipping its import.");
                                            add = true;
                                            break;
                                        }
                                    }
                                    if (!add)
                                    {
                                        project.calcmodels.Add(serie);
                                        Message mess = new Message("", "", projects[0].calcmodels[i].Name, "imported a calculation " + projects[0].calcmodels[i].Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                        history.Add(mess);
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < projects[0].calcmodels.Count; i++)
                                {
                                    if (projects[0].calcmodels[i].Name == (qu.myNames.SelectedItem as string) && (projects[0].calcmodels[i].Group == (qu.myGroup.Text) || "" == (qu.myGroup.Text))) id = i;
                                }
                                if (id > -1)
                                {
                                    var serie = Serializer.DeepClone(projects[0].calcmodels[id]);
                                    bool add = false;
                                    for (int j = 0; j < this.projects[0].calcmodels.Count; j++)
                                    {
                                        // The single-item duplicate test compares against the text
                                        // in myID rather than the clone's own description. It
                                        // therefore depends on the dialog having filled myID for
                                        // the chosen name.
                                        if (this.projects[0].calcmodels[j].Name == (qu.myNames.SelectedItem as string) && (this.projects[0].calcmodels[j].Description.Trim() == (qu.myID.Text.Trim())))
                                        {
                                            OnInformation("The calculation with identical name '" + (qu.myNames.SelectedItem as string) + "' and identical formula '" + (qu.myID.Text) + "' already exists in this project.\n\nSkipping its import.");
                                            add = true;
                                            break;
                                        }
                                    }
                                    if (!add)
                                    {
                                        project.calcmodels.Add(serie);
                                        Message mess = new Message("", "", serie.Name, "imported a calculation " + serie.Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                        history.Add(mess);
                                    }
                                }
                                else
                                {
                                    OnWarning("Calculation not found in project");
                                }
                            }
                        }
                        else if (kind == 12)
                        {
                            // Filters follow the calculation rules. An entry is skipped only when
                            // both the name and the trimmed description match an existing filter.
                            if (qu.myCC.IsChecked == true)
                            {
                                for (int i = 0; i < projects[0].filters.Count; i++)
                                {
                                    var serie = Serializer.DeepClone(projects[0].filters[i]);
                                    bool add = false;
                                    for (int j = 0; j < this.projects[0].filters.Count; j++)
                                    {
                                        if (this.projects[0].filters[j].Name == (projects[0].filters[i].Name) && (this.projects[0].filters[j].Description.Trim() == projects[0].filters[i].Description.Trim()))
                                        {
                                            OnInformation("A filterwith identical name '" + projects[0].filters[i].Name + "' and identical description '" + projects[0].filters[i].Description + "' already exists in this project.\n\nSkipping its import.");
                                            add = true;
                                            break;
                                        }
                                    }
                                    if (!add)
                                    {
                                        project.filters.Add(serie);
                                        // The history text here reads "imported a calculation"
                                        // even though this loop imports filters.
                                        Message mess = new Message("", "", projects[0].filters[i].Name, "imported a calculation " + projects[0].filters[i].Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                        history.Add(mess);
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < projects[0].filters.Count; i++)
                                {
                                    if (projects[0].filters[i].Name == (qu.myNames.SelectedItem as string) && (projects[0].filters[i].Group == (qu.myGroup.Text) || "" == (qu.myGroup.Text))) id = i;
                                }
                                if (id > -1)
                                {
                                    var serie = Serializer.DeepClone(projects[0].filters[id]);
                                    bool add = false;
                                    for (int j = 0; j < this.projects[0].filters.Count; j++)
                                    {
                                        if (this.projects[0].filters[j].Name == (qu.myNames.SelectedItem as string) && (this.projects[0].filters[j].Description.Trim() == (qu.myID.Text.Trim())))
                                        {
                                            OnInformation("A filter with identical name '" + (qu.myNames.SelectedItem as string) + "' and identical description '" + (qu.myID.Text) + "' already exists in this project.\n\nSkipping its import.");
                                            add = true;
                                            break;
                                        }
                                    }
                                    if (!add)
                                    {
                                        project.filters.Add(serie);
                                        Message mess = new Message("", "", serie.Name, "imported a filter " + serie.Name + " from project " + projects[0].Name, key[0] + "." + key[1], System.Environment.UserName);
                                        history.Add(mess);
                                    }
                                }
                                else
                                {
                                    OnWarning("Filter not found in project");
                                }
                            }
                        }
                    }
                }

            });
            // Starting the worker returns at once. Everything above the completion handler has
            // already run, and the import happens after loading finishes.
            bw.RunWorkerAsync();
        }


        #endregion

        #region Menu
        /// <summary>
        /// Escapes the text, then turns the escaped '?' into '.' and the escaped '*' into '.*',
        /// anchored at both ends. For example, "ab*?" escapes to "ab\*\?" and becomes "^ab.*.$",
        /// which matches "abX" or "ab123" but not "ab". An empty pattern gives "^$", which matches
        /// only empty text.
        /// </summary>
        private static string WildCardToRegular(string value)
        {
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// Each of the three handlers opens the context menu attached to its button, so a plain
        /// click shows the drop-down menu.
        /// </summary>
        private void OnPDSampleSets(object sender, RoutedEventArgs e)
        {
            mySpectra.ContextMenu.IsOpen = true;
        }
        private void OnPDModels(object sender, RoutedEventArgs e)
        {
            myModel.ContextMenu.IsOpen = true;
        }
        private void OnPDOthers(object sender, RoutedEventArgs e)
        {
            myOther.ContextMenu.IsOpen = true;
        }
        #endregion
    }
}
