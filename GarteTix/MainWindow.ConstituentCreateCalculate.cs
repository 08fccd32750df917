/*
 * Adds and recalculates constituents (per-sample value columns) of the active sample series, and
 * opens model-set tabs. Creating a categorical constituent turns a chosen sample attribute into
 * 1-based numbers in sorted category order. It appends one value to each sample's Lab array, adds
 * a grid column bound to it and removes the selected series tab. Calculating one evaluates a
 * formula per sample through PredictionNew, with the existing constituent values substituted in.
 * The result is either appended as a new constituent or overwrites an existing one. Tab removal
 * keeps TabControl_Samples and l_series, and TabControl_ModelSets and l_ms, aligned by changing
 * both at the same index.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Asks which samples to cover, lets the SampleNames dialog choose a name, mode, count and
        /// position, and collects the distinct category keys of the covered samples. It then
        /// appends each covered sample's category number (1 for the first sorted key) to its Lab
        /// array, and a missing value to the uncovered samples; async because it awaits the first
        /// question.
        /// </summary>
        private async void OnCreateConstituent(object sender, EventArgs e)
        {
            SampleNames categoryDialog = new SampleNames();
            // Holds sample Position values, not list indexes; every later membership test compares
            // a sample's Position against this list.
            List<int> pos_list = new List<int>();

            for (int i = 0; i < aktiveserie.samples.Count; i++)
            {
                if (aktiveserie.samples.ElementAt(i).Selected)
                    pos_list.Add(aktiveserie.samples.ElementAt(i).Position);
            }

            // The question is only asked when fewer than Ns samples are selected. Any answer other
            // than Affirmative keeps the selected positions, so with nothing selected every sample
            // later receives the missing value.
            if (pos_list.Count < aktiveserie.Ns)
            {

                var settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "All samples",
                    NegativeButtonText = "Selected samples",
                    FirstAuxiliaryButtonText = "Cancel"
                };

                // The selected positions are listed in sample order, e.g. "Range of selected
                // samples: 3, 5, 9".
                var res = await DialogManager.ShowMessageAsync(this, "Question", "Create categorical variable for ALL samples or for SELECTED samples only?" +
                    "\n\nRange of selected samples: " + String.Join(", ", pos_list.ToArray()), MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);

                if (res == MessageDialogResult.Affirmative)
                {
                    if (res == MessageDialogResult.Affirmative) //alle Proben selektiert
                    {
                        // Rebuilt from an empty list so positions already collected from the
                        // selection are not added twice.
                        pos_list = new List<int>();
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            pos_list.Add(aktiveserie.samples.ElementAt(i).Position);
                        }
                    }

                }
            }


            bool exists = false;

            // Only the first Nc constituents are checked, here and in the uniqueness test after
            // the dialog.
            for (int i = 0; i < aktiveserie.Nc; i++)
            {
                // String == is ordinal and case-sensitive, so "New_categorical" does not count as
                // a match.
                if (aktiveserie.constituents[i].Name == "new_categorical")
                {
                    exists = true; //Name für Neuen Constituenten existiert schon
                }
            }

            categoryDialog.Catego();

            // Prefills the name box; "new" is offered when "new_categorical" is taken, but the
            // uniqueness test below still rejects "new" if that name exists too.
            if (!exists)
                categoryDialog.TextOut.Text = "new_categorical";
            else
                categoryDialog.TextOut.Text = "new";

            if (categoryDialog.ShowDialog() == true)
            {

                // Mode 0 ends the action with nothing changed, even though the dialog returned
                // true.
                if (categoryDialog.mode == 0)
                    return;

                string constname = categoryDialog.TextOut.Text;
                // An emptied name box falls back to "new_categorical", which then goes through the
                // same uniqueness test.
                if (constname.Length == 0)
                    constname = "new_categorical";

                for (int i = 0; i < aktiveserie.Nc; i++)
                {
                    if (aktiveserie.constituents[i].Name == constname)
                    {
                        // The message is not awaited; the method returns at once, before any
                        // constituent or value has been added.
                        DialogManager.ShowMessageAsync(this, "Error", "Constituent with name '" + constname + "' already exists." +
                            "\n\nConstituent names need to be unique inside a sample set.", MessageDialogStyle.Affirmative);
                        return;
                    }
                }

                // A sorted set, so category numbers follow the sorted order of the categories and
                // not the order the samples come in.
                SortedSet<string> categories = new SortedSet<string>();

                // Each mode adds one key per covered sample, and the assignment loop below must
                // build the key the same way or the sample finds no category. For a name longer
                // than count, position 1 keeps the first count characters, 2 the last count, 0 the
                // whole name; e.g. "RIV-017" with count 3 gives "RIV" or "017". Any other position
                // adds no key for such a name.
                if (categoryDialog.mode == 3) //Samplename
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (pos_list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (aktiveserie.samples.ElementAt(i).Name.Length > categoryDialog.count)
                            {
                                if (categoryDialog.position == 1)
                                    categories.Add(aktiveserie.samples.ElementAt(i).Name.Substring(0, categoryDialog.count));
                                else if (categoryDialog.position == 2)
                                    categories.Add(aktiveserie.samples.ElementAt(i).Name.Substring(aktiveserie.samples.ElementAt(i).Name.Length - categoryDialog.count));
                                else if (categoryDialog.position == 0)
                                    categories.Add(aktiveserie.samples.ElementAt(i).Name);
                            }
                            else
                            {
                                // Names of count characters or fewer go in whole whatever the
                                // position, so one set can hold trimmed and untrimmed keys side by
                                // side.
                                categories.Add(aktiveserie.samples.ElementAt(i).Name);
                            }
                        }

                    }
                }
                else if (categoryDialog.mode == 4) //sampleid
                {
                    // Same trimming rules as mode 3, applied to the sample Id.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (pos_list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (aktiveserie.samples.ElementAt(i).Id.Length > categoryDialog.count)
                            {
                                if (categoryDialog.position == 1)
                                    categories.Add(aktiveserie.samples.ElementAt(i).Id.Substring(0, categoryDialog.count));
                                else if (categoryDialog.position == 2)
                                    categories.Add(aktiveserie.samples.ElementAt(i).Id.Substring(aktiveserie.samples.ElementAt(i).Id.Length - categoryDialog.count));
                                else if (categoryDialog.position == 0)
                                    categories.Add(aktiveserie.samples.ElementAt(i).Id);
                            }
                            else
                            {
                                categories.Add(aktiveserie.samples.ElementAt(i).Id);
                            }
                        }
                    }
                }
                else if (categoryDialog.mode == 5) //sample number
                {
                    // Modes 5, 6, 8 and 9 read samples[i] while testing ElementAt(i); both must
                    // address the same sample for the key to belong to the tested Position.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (pos_list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            categories.Add(aktiveserie.samples[i].Sn);
                        }
                    }
                }
                else if (categoryDialog.mode == 6) //year
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (pos_list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            // The year is stored as text, so the set orders it as a string; for
                            // four-digit years this matches numeric order.
                            categories.Add(aktiveserie.samples[i].Datetime.Year.ToString());
                        }
                    }
                }
                else if (categoryDialog.mode == 8) //day
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (pos_list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            // The yyyy-MM-dd format makes string order equal date order, so
                            // category numbers rise with the day.
                            categories.Add(aktiveserie.samples[i].Datetime.ToString("yyyy-MM-dd"));
                        }
                    }
                }
                else if (categoryDialog.mode == 9) //lab_codes
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (pos_list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            categories.Add(aktiveserie.samples[i].Code);
                        }
                    }
                }

                // Refreshes the spc snapshot from the series before the new constituent is added.
                spc = Serie2spc(aktiveserie); //Serie in Spc-Object konvertieren

                PredictionNew nmdl = new PredictionNew();

                // The set already keeps its categories sorted; this OrderBy result is not used.
                categories.OrderBy(ef => ef);

                string legend = "";
                // One line per category with its number, e.g. {"2019","2020"} gives "2019 ->
                // 1\n2020 -> 2\n"; i here matches categoryIndex in the assignment loop, so legend
                // and stored numbers agree.
                for (int i = 0; i < categories.Count; i++)
                    legend += categories.ElementAt(i) + " -> " + (i + 1) + "\n";

                // The constituent entry, carrying the legend, is added before any sample gets its
                // value; the padding test and the column binding below read Nc after this call.
                aktiveserie.constituents.Add(new Constituent(aktiveserie.Nc, constname, "", false, true, legend));

                for (int ii = 0; ii < aktiveserie.samples.Count; ii++) //for sample in samples
                {
                    // Works on a list copy of Lab; the grown array is written back once per sample
                    // at the end of the pass.
                    List<float> LabList = aktiveserie.samples.ElementAt(ii).Lab.ToList();

                    if (pos_list.Contains(aktiveserie.samples.ElementAt(ii).Position))
                    {

                        // Every category is compared with this sample's key; because set entries
                        // are distinct, at most one index matches and its number categoryIndex + 1
                        // is appended.
                        for (int categoryIndex = 0; categoryIndex < categories.Count; categoryIndex++)
                        {
                            // Keys are rebuilt exactly as in the collecting loop, including the
                            // trimming by count and position.
                            if (categoryDialog.mode == 3)
                            {
                                if (aktiveserie.samples.ElementAt(ii).Name.Length > categoryDialog.count)
                                {
                                    if (categoryDialog.position == 1 && categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Name.Substring(0, categoryDialog.count))
                                        LabList.Add(categoryIndex + 1);
                                    else if (categoryDialog.position == 2 && categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Name.Substring(aktiveserie.samples.ElementAt(ii).Name.Length - categoryDialog.count))
                                        LabList.Add(categoryIndex + 1);
                                    else if (categoryDialog.position == 0 && categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Name)
                                        LabList.Add(categoryIndex + 1);
                                }
                                else
                                {
                                    if (categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Name)
                                        LabList.Add(categoryIndex + 1);
                                }
                            }
                            else if (categoryDialog.mode == 4)
                            {
                                if (aktiveserie.samples.ElementAt(ii).Id.Length > categoryDialog.count)
                                {
                                    if (categoryDialog.position == 1 && categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Id.Substring(0, categoryDialog.count))
                                        LabList.Add(categoryIndex + 1);
                                    else if (categoryDialog.position == 2 && categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Id.Substring(aktiveserie.samples.ElementAt(ii).Id.Length - categoryDialog.count))
                                        LabList.Add(categoryIndex + 1);
                                    else if (categoryDialog.position == 0 && categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Id)
                                        LabList.Add(categoryIndex + 1);
                                }
                                else
                                {
                                    if (categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Id)
                                        LabList.Add(categoryIndex + 1);
                                }
                            }
                            else if (categoryDialog.mode == 5)
                            {
                                if (categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Sn)
                                    LabList.Add(categoryIndex + 1);
                            }
                            else if (categoryDialog.mode == 6)
                            {
                                if (categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Datetime.Year.ToString())
                                    LabList.Add(categoryIndex + 1);
                            }
                            else if (categoryDialog.mode == 8)
                            {
                                if (categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Datetime.ToString("yyyy-MM-dd"))
                                    LabList.Add(categoryIndex + 1);
                            }
                            else if (categoryDialog.mode == 9)
                            {
                                if (categories.ElementAt(categoryIndex) == aktiveserie.samples.ElementAt(ii).Code)
                                    LabList.Add(categoryIndex + 1);
                            }
                        }

                        // Pads a covered sample whose list is still shorter than Nc. Mode 2 builds
                        // no categories at all, so its covered samples take the constant 1 here;
                        // every other mode pads with miss.
                        if (LabList.Count < aktiveserie.Nc) //"new_categorical" 0 values for missing number oder text, fill up for not found strings
                        {
                            if (categoryDialog.mode == 2)
                            {
                                LabList.Add(1);
                            }
                            else
                                LabList.Add((float)miss);
                        }

                    }
                    else
                        LabList.Add((float)miss);

                    // A new array replaces the old one instead of the old one being changed in
                    // place.
                    aktiveserie.samples.ElementAt(ii).Lab = LabList.ToArray();

                }

                DataGridTextColumn col = new DataGridTextColumn();
                // The column reads Lab at index Nc + 1, evaluated after the constituent was added;
                // N0 shows category numbers without decimals.
                Binding binding = new Binding("Lab[" + (aktiveserie.Nc + 1) + "]");
                binding.StringFormat = "N0";
                binding.Converter = new DecimalConverter(defaults.ElementAt(0).DecimalsResults);

                // TwoWay with PropertyChanged writes each cell edit straight back into the
                // sample's Lab array.
                binding.Mode = BindingMode.TwoWay;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                col.Binding = binding;
                col.Header = constname + "\n[]";
                col.Width = 80;
                col.CellStyle = newCellStyle("Lab[" + (aktiveserie.Nc + 1) + "]", defaults.ElementAt(0).DecimalsResults);
                mySampleData.Columns.Add(col);
                // Columns are added by hand, so automatic column generation stays off.
                mySampleData.AutoGenerateColumns = false;

                mySampleData.ItemsSource = aktiveserie.samples;

                // Removes the selected sample tab and the l_series entry at the same index,
                // keeping the two lists parallel. The loop runs from last to first, so if several
                // tabs reported IsSelected the lowest index would be used. Afterwards the tab
                // before it is selected, or the new first tab when index 0 was removed.
                if (TabControl_Samples.Items.Count > 1)
                {
                    int position = 0;
                    for (int i = TabControl_Samples.Items.Count; i > 0; i--)
                    {
                        TabItem tab = (TabItem)TabControl_Samples.Items.GetItemAt(i - 1);
                        if (tab.IsSelected)
                        {
                            position = i - 1;
                        }
                    }

                    TabControl_Samples.Items.RemoveAt(position);
                    l_series.RemoveAt(position);

                    if (position > 0)
                        ((TabItem)TabControl_Samples.Items.GetItemAt(position - 1)).IsSelected = true;
                    else
                        ((TabItem)TabControl_Samples.Items.GetItemAt(position)).IsSelected = true;
                }
                else
                {
                    // With a single tab, index 0 is removed from both lists.
                    TabControl_Samples.Items.RemoveAt(0);
                    l_series.RemoveAt(0);
                }

                // Reselects the active series in the project view before the two refresh handlers
                // run.
                myProjectSeries.SelectedItem = aktiveserie;
                OnProjectSeriesMouseUp();
                OnLabSelect();
            }

        }

        /// <summary>
        /// Takes a formula, name and unit from the NewCalculation dialog and evaluates the formula
        /// once per sample. With myReplace unchecked, the results become a new calculated
        /// constituent with its own grid column; with it checked, they overwrite the values of the
        /// constituent with that name.
        /// </summary>
        private void OnCalculateConstituent(object sender, EventArgs e)
        {
            NewCalculation calculationDialog = new NewCalculation();

            // The sorted set shows each constituent name once, alphabetically, as read-only boxes
            // in the dialog's list.
            SortedSet<string> constituentNames = new SortedSet<string>();
            for (int i = 0; i < aktiveserie.constituents.Count; i++)
                constituentNames.Add(aktiveserie.constituents.ElementAt(i).Name);

            for (int i = 0; i < constituentNames.Count; i++)
                calculationDialog.myList.Children.Add(new TextBox()
                {
                    Text = constituentNames.ElementAt(i),
                    IsReadOnly = true,
                    BorderThickness = new Thickness(0),
                    Height = 20
                });


            calculationDialog.myReplace.Visibility = Visibility.Visible;
            calculationDialog.checkname = true;
            calculationDialog.OnStart();

            // Any exception from the dialog or the evaluation is logged with its stack trace and
            // shown as a warning. Samples handled before the failure keep their new values, and a
            // constituent already added stays in the series.
            try
            {
                if (calculationDialog.ShowDialog() == true)
                {
                    // The snapshot is taken before a new constituent is added, so the formula can
                    // only use constituents that already exist; row i of spc.l_lab is read for
                    // sample i.
                    spc = Serie2spc(aktiveserie); //Serie in Spc-Object konvertieren
                    PredictionNew nmdl = new PredictionNew();

                    if (calculationDialog.myReplace.IsChecked == false)
                    {
                        aktiveserie.constituents.Add(new Constituent(aktiveserie.Nc, calculationDialog.myName.Text, calculationDialog.myUnit.Text, true, false));
                        DataGridTextColumn col = new DataGridTextColumn();
                        Binding binding = new Binding("Lab[" + (aktiveserie.Nc + 1) + "]");
                        // Uses the configured number of result decimals, e.g. DecimalsResults 2
                        // gives the format "N2".
                        binding.StringFormat = "N" + defaults.ElementAt(0).DecimalsResults;
                        binding.Converter = new DecimalConverter(defaults[0].DecimalsResults);
                        binding.Mode = BindingMode.TwoWay;
                        binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

                        col.Binding = binding;
                        col.Header = calculationDialog.myName.Text + "\n[" + calculationDialog.myUnit.Text + "]";
                        col.Width = 80;
                        col.CellStyle = newCellStyle("Lab[" + (aktiveserie.Nc + 1) + "]", defaults[0].DecimalsResults);
                        mySampleData.Columns.Add(col);



                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            List<float> LabList = aktiveserie.samples.ElementAt(i).Lab.ToList();

                            // Prepared again for each sample because the substitution below
                            // rewrites the string.
                            string formula = nmdl.SY_Prepare(calculationDialog.myFormular.Text);

                            for (int ii = 0; ii < spc.nc; ii++)
                            {
                                // A name is replaced only where it has a space on each side, so "
                                // Ca " becomes " 12.5 " for a sample whose value is 12.5, while a
                                // longer name such as "CaO" is left untouched.
                                formula = formula.Replace(" " + spc.const_name[ii] + " ", " " + spc.l_lab[i, ii].ToString() + " ");//Einsetzen der bekannten Constituenten
                            }

                            formula = nmdl.SY_PrepareIF(formula);
                            double result = nmdl.SY_Execute(formula);

                            // NaN or infinite results are stored as miss, so the column never
                            // holds a non-finite value.
                            if (double.IsNaN(result) || double.IsInfinity(result))
                                result = miss;

                            LabList.Add((float)result);

                            aktiveserie.samples.ElementAt(i).Lab = LabList.ToArray();
                        }

                        // Refreshes the grid source and then removes the selected sample tab in
                        // the same way as after creating a categorical constituent.
                        mySampleData.AutoGenerateColumns = false;
                        mySampleData.ItemsSource = aktiveserie.samples;

                        // Same parallel removal from TabControl_Samples and l_series, followed by
                        // selecting the neighbouring tab.
                        if (TabControl_Samples.Items.Count > 1)
                        {
                            int position = 0;
                            for (int i = TabControl_Samples.Items.Count; i > 0; i--)
                            {
                                TabItem tab = (TabItem)TabControl_Samples.Items.GetItemAt(i - 1);
                                if (tab.IsSelected)
                                {
                                    position = i - 1;
                                }
                            }

                            TabControl_Samples.Items.RemoveAt(position);
                            l_series.RemoveAt(position);

                            if (position > 0)
                                ((TabItem)TabControl_Samples.Items.GetItemAt(position - 1)).IsSelected = true;
                            else
                                ((TabItem)TabControl_Samples.Items.GetItemAt(position)).IsSelected = true;
                        }
                        else
                        {
                            TabControl_Samples.Items.RemoveAt(0);
                            l_series.RemoveAt(0);
                        }

                        OnProjectSeriesMouseUp();
                        OnLabSelect();
                    }

                    else
                    {
                        // -1 marks "not found"; if several of the first Nc constituents share the
                        // name, the last one is used.
                        int position = -1;

                        for (int i = 0; i < aktiveserie.Nc; i++)
                        {
                            if (aktiveserie.constituents[i].Name == calculationDialog.myName.Text)
                                position = i;
                        }

                        if (position >= 0)
                        {
                            for (int i = 0; i < aktiveserie.samples.Count; i++)
                            {
                                List<float> LabList = aktiveserie.samples.ElementAt(i).Lab.ToList();

                                string formula = nmdl.SY_Prepare(calculationDialog.myFormular.Text);

                                for (int ii = 0; ii < spc.nc; ii++)
                                {
                                    formula = formula.Replace(" " + spc.const_name[ii] + " ", " " + spc.l_lab[i, ii].ToString() + " ");//Einsetzen der bekannten Constituenten
                                }

                                formula = nmdl.SY_PrepareIF(formula);
                                double result = nmdl.SY_Execute(formula);

                                if (double.IsNaN(result) || double.IsInfinity(result))
                                    result = miss;

                                // The new value replaces the old one at the constituent's index.
                                LabList[position] = (float)result;

                                aktiveserie.samples.ElementAt(i).Lab = LabList.ToArray();
                            }
                        }
                        else
                        {
                            // Not awaited; no sample values have been changed on this path.
                            DialogManager.ShowMessageAsync(this, "Warning", "Constituent " + calculationDialog.myName.Text + " not found.", MessageDialogStyle.Affirmative);
                        }
                    }
                }
            }

            catch (Exception e1)
            {
                WriteErrorLog(e1.Message + "\n\n" + e1.StackTrace.ToString());
                OnWarning(e1.Message);
                return;
            }
        }

        /// <summary>
        /// Both event signatures forward to the main overload without redraw, so a click rebuilds
        /// an existing tab for the set in place.
        /// </summary>
        private void OnProjectModelSetsMouseUp(object sender, EventArgs e)
        {
            OnProjectModelSetsMouseUp(false);
        }
        private void OnProjectModelSetsMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnProjectModelSetsMouseUp(false);
        }

        //redraw == force recreate Tab View Controls
        private void OnProjectModelSetsMouseUp(bool redraw)
        {
            // Returns with an information message when the project has no model sets or when
            // neither SelectedItem nor CurrentItem is set.
            if (modelsets.Count == 0) //nothing to see
            {
                OnInformation("No model sets in project.");
                return;
            }
            else if (myProjectModelSets.CurrentItem == null && myProjectModelSets.SelectedItem == null) //no selection because user might have clicked to an empty area
            {
                OnInformation("No model set marked in project view.");
                return;
            }

            ModelSet ms = myProjectModelSets.SelectedItem as ModelSet; //can be convertion problem for Mouse Up, then use current item
            if (ms == null) ms = myProjectModelSets.CurrentItem as ModelSet;

            // Tabs are matched to the set by comparing the header text with ms.Name, so two sets
            // with the same name would share one tab.
            for (int i = 0; i < TabControl_ModelSets.Items.Count; i++)
            {
                TabItem tab = (TabItem)TabControl_ModelSets.Items.GetItemAt(i);

                if (tab.Header.ToString() == ms.Name)
                {
                    if (!redraw)
                    {
                        // Without redraw, the first matching tab is rebuilt at index i and the
                        // method returns, so later matches and the context-menu step at the end
                        // are skipped.
                        TabControl_ModelSets.Items.RemoveAt(i);
                        TabControl_ModelSets.Items.Insert(i, CreateMSTab(ms));
                        // CreateMSTab appended ms to l_ms; it takes the replaced entry's place i
                        // instead, so l_ms stays aligned with the tabs for the selection handler.
                        l_ms[i] = ms;
                        l_ms.RemoveAt(l_ms.Count - 1);

                        aktivemodelset = ms;

                        tab.IsSelected = true;
                        ClearScreen();
                        myTC_ModelsLeft.Visibility = Visibility.Visible;
                        TabControl_ModelSets.Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        // With redraw every matching tab is removed with its l_ms entry, and the
                        // loop carries on; one fresh tab is then added at the end.
                        l_ms.RemoveAt(i);
                        TabControl_ModelSets.Items.RemoveAt(i);
                    }
                }
            }

            // Reached when no tab matched, in either mode, or after redraw removed the matches;
            // the new tab goes to the end of the tab list.
            TabControl_ModelSets.Items.Add(CreateMSTab(ms));

            ClearScreen();
            myTC_ModelsLeft.Visibility = Visibility.Visible;
            TabControl_ModelSets.Visibility = Visibility.Visible;

            aktivemodelset = ms;

            // Because of the as cast, a resource that is not a ContextMenu leaves the button
            // without a context menu.
            myModelsBtn.ContextMenu = FindResource("ModelsetsCM") as System.Windows.Controls.ContextMenu;
        }
	}
}
