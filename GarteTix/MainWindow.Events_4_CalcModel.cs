/*
 * Handles the project view's actions on DA models and calculated models: removing, copying,
 * editing and unselecting DA models, and creating, editing, testing, copying, removing and
 * unselecting calculated models or adding them to model sets. Each handler reads the current
 * selection from its grid (myProjectDAs or myProjectCalcs) and copies it into a local collection
 * before changing the window's shared collections damodels, calcmodels, modelsets and
 * project.calcmodels. Removal is refused while a model still appears in any model set. A removed
 * DA model first has its open tabs closed, then is dropped from damodels and logged to history.
 * Many actions come as an event-signature handler that only forwards to a parameterless overload
 * holding the logic.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MahApps.Metro.Controls.Dialogs;
using Accord.IO;
using System.Windows;
using MahApps.Metro.Controls;
using System.Windows.Controls;

namespace GarteTix
{
    public partial class MainWindow:MetroWindow
    {
       // ***********************************************
        private async void OnDAModelRemove()
        {
            // The selection is copied into a separate list so the loop below works from a fixed
            // set of models even if the grid's selection changes while tabs are closed and models
            // are removed.
            ObservableCollection<DAModel> selectedModels = new ObservableCollection<DAModel>();
            // SelectedItem is null when nothing is selected, so the type test also sends an empty
            // selection to the information message.
            if (this.myProjectDAs.SelectedItem is DAModel)
            {
                foreach (DAModel data in this.myProjectDAs.SelectedItems)
                {
                    selectedModels.Add(data);
                }

                for (int i = 0; i < selectedModels.Count; i++)
				{
                    // A model counts as included when its UID matches any DA model in any model
                    // set; one match is enough to block removal, and the scan does not stop early.
                    bool flag_included = false;
                    for (int ii = 0; ii < this.modelsets.Count; ii++)
                    {
                        for (int ij = 0; ij < this.modelsets.ElementAt(ii).damodels.Count; ij++)
                        {
                            if (selectedModels.ElementAt(i).UID == this.modelsets.ElementAt(ii).damodels.ElementAt(ij).UID) flag_included = true; 
                        }
                    }
                    if (flag_included)
                    {
                        this.OnWarning("DA Model '" + selectedModels.ElementAt(i).Name + "' is included in at least one modelset.\n\n Therefore it cannot be removed from the project.");
                    }
                    else
                    {
                        // Each confirmation dialog is awaited in turn, so several selected models
                        // are asked about one after another; because the method is async void, its
                        // caller regains control at the first await.
                        var mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                        string outt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                        MessageDialogResult res = await this.ShowMessageAsync("DA model " + selectedModels.ElementAt(i).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                        if (res == MessageDialogResult.Affirmative)
                        {
                            DAModel modelToDelete = selectedModels.ElementAt(i);
                            // The tabs are walked from last to first, so closing a tab does not
                            // shift the indices of tabs still to be checked; l_daUID[ii - 1] holds
                            // the UIDs shown in the tab at index ii - 1. For example, with three
                            // tabs where only the tab at index 2 shows the model, that tab is
                            // closed and the scan goes on with index 1.
                            for (int ii = TabControl_DAs.Items.Count; ii > 0; ii--)
                            {
                                for (int ij = l_daUID[ii - 1].Length; ij > 0; ij--)
                                {
                                    if (l_daUID[ii - 1][ij - 1] == modelToDelete.UID)
                                    {
                                        // OnTabThisClose is given no sender or event arguments, so
                                        // the matching tab is made the selected one just before
                                        // the call; break then leaves only the UID loop, and the
                                        // scan goes on with the next lower tab.
                                        TabItem tab0 = (TabItem)this.TabControl_DAs.Items.GetItemAt(ii - 1);
                                        tab0.IsSelected = true;
                                        OnTabThisClose(null, null);
                                        break;
                                    }
                                }
                            }
                            // The model is dropped from the project only after every tab showing
                            // its UID has been closed.
                            this.damodels.Remove(modelToDelete);

                            // The history entry records the model's name and UID, the action text,
                            // key[0] and key[1] joined by a dot, and the operating-system user
                            // name.
                            Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed DA model " + modelToDelete.Name, this.key[0] + "." + this.key[1], Environment.UserName);
                            this.history.Add(msg);
                        }
                    }
                }
            }
            else this.OnInformation("No DA model selected.");
        }
        private void OnDAModelUnselect1(object sender, System.EventArgs e)
        {
            this.OnDAModelUnselect1();
        }
        /// <summary>
        /// Clears the DA grid selection; any exception is only written to the error log and never
        /// shown to the user.
        /// </summary>
        private void OnDAModelUnselect1()
        {
            try
            {
                this.myProjectDAs.UnselectAll();
            }
            catch (Exception e)
            {
                string outt = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(outt);
            }
        }

        private void OnDAModelEdit(object sender, System.EventArgs e)
        {
            this.OnDAModelEdit();
        }
        /// <summary>
        /// No dialog is opened; the cell in the second column (index 1) of the selected row gets
        /// keyboard focus so the value can be edited in place. GetCellContent returns null for a
        /// row that has not been generated, and the null-conditional then leaves cell null, so
        /// nothing is focused.
        /// </summary>
        private  void OnDAModelEdit()
        {
            ObservableCollection<DAModel> models = new ObservableCollection<DAModel>();
            if (this.myProjectDAs.SelectedItem is DAModel)
            {
                FrameworkElement element = this.myProjectDAs.Columns[1].GetCellContent(this.myProjectDAs.SelectedItem);
                DataGridCell cell = element?.Parent as DataGridCell;
                if (cell != null)
                {
                    cell.Focus();
                }
            }
        }

        private void OnDAModelCopy(object sender, System.EventArgs e)
        {
            this.OnDAModelCopy();
        }
        /// <summary>
        /// Every selected DA model is deep-cloned through Accord's serializer, so the copy shares
        /// no objects with the source.
        /// </summary>
        private void OnDAModelCopy()
        {
            ObservableCollection<DAModel> models = new ObservableCollection<DAModel>();
            if (this.myProjectDAs.SelectedItem is DAModel)
            {
                foreach (DAModel data in this.myProjectDAs.SelectedItems)
                {
                    models.Add(data);
                }
                for (int i = 0; i < models.Count; i++)
                {
                    this.damodels.Add(Serializer.DeepClone<DAModel>(models.ElementAt(i)));
                    // The clone is always appended last, so index Count - 1 refers to the model
                    // just added.
                    this.damodels.ElementAt(this.damodels.Count - 1).Name = this.damodels.ElementAt(this.damodels.Count - 1).Name + " (Copy)";
                    // The new UID is the current time formatted as yyyyMMdd-HHmmss-, then the
                    // already renamed name, a dash and key[1]. For example, copying "Fat" at
                    // 14:03:07 gives a UID whose time part is "140307-", followed by "Fat (Copy)-"
                    // and key[1].
                    this.damodels.ElementAt(this.damodels.Count - 1).UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + this.damodels.ElementAt(this.damodels.Count - 1).Name + "-" + this.key[1];

                }
            }
            else this.OnInformation("No DA model selected.");
        }
        // ***********************************************
        // ***********************************************
        private void OnProjectCalcsMouseUp(object sender, System.EventArgs e) { this.OnProjectCalcsMouseUp(); }
        private void OnProjectCalcsMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) 
        {
            this.OnProjectCalcsMouseUp();
        }
        private void OnProjectCalcsMouseUp()
        {
        }
        // ***********************************************
        private void OnCalcModelNew(object sender, System.EventArgs e)
        {
            // Collects the names of all MLR, PLS, local, SVM, ANN and calculated models into a
            // SortedSet, so duplicate names appear once and the list is alphabetical; they are
            // shown as read-only text boxes for reference while the formula is typed.
            NewCalculation newcalculation = new NewCalculation();
            SortedSet<string> l_names = new SortedSet<string>();
            for (int i = 0; i < this.mlrmodels.Count; i++) l_names.Add(this.mlrmodels.ElementAt(i).Name);
            for (int i = 0; i < this.plsmodels.Count; i++) l_names.Add(this.plsmodels.ElementAt(i).Name);
            for (int i = 0; i < this.localmodels.Count; i++) l_names.Add(this.localmodels.ElementAt(i).Name);
            for (int i = 0; i < this.svmmodels.Count; i++) l_names.Add(this.svmmodels.ElementAt(i).Name);
            for (int i = 0; i < this.annmodels.Count; i++) l_names.Add(this.annmodels.ElementAt(i).Name);
            for (int i = 0; i < this.calcmodels.Count; i++) l_names.Add(this.calcmodels.ElementAt(i).Name);
            for (int i = 0; i < l_names.Count; i++)
            {
                newcalculation.myList.Children.Add(new TextBox()
                {
                    Text = l_names.ElementAt(i),
                    IsReadOnly = true,
                    BorderThickness = new Thickness(0),
                    Height = 20
                }
                ); 
            }

            // checkname is set and OnStart is called before the three input fields are cleared, so
            // the fields always start empty.
            newcalculation.checkname = false;
            newcalculation.OnStart();

            newcalculation.myName.Text = "";
            newcalculation.myUnit.Text = "";
            newcalculation.myFormular.Text = "";

            try
            {
                // On confirm, the unit, name and formula text become a new CalcModel; the formula
                // is stored in Description. The model goes into project.calcmodels, which the grid
                // is rebound to below.
                if (newcalculation.ShowDialog() == true)
                {
                    CalcModel model = new CalcModel();
                    model.Unit = newcalculation.myUnit.Text;
                    model.Name = newcalculation.myName.Text; 
                    model.Description = newcalculation.myFormular.Text;
                    project.calcmodels.Add(model);
                }
                else return;
            }
            catch (Exception ex)
            {
                String ff = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(ff);
                this.OnWarning(ex.Message);
            }

            // Setting ItemsSource to null before reassigning it forces the grid to rebuild its
            // rows. Height NaN means automatic height in WPF, so the section grows to fit the now
            // visible grid.
            this.myProjectCalcs.ItemsSource = null;
            this.myProjectCalcs.ItemsSource = project.calcmodels;
            this.myProjectCalcs.Visibility = Visibility.Visible;
            this.myProjectTB5.Visibility = Visibility.Visible;
            this.myProjectData5.Height = double.NaN;
        }
        // ***********************************************
        private void OnCalcModelAdd(object sender, System.Windows.RoutedEventArgs e)
        {
            // Adds the selected calculated models to an existing model set or to a new one.
            ObservableCollection<CalcModel> models = new ObservableCollection<CalcModel>();
            if (this.myProjectCalcs.SelectedItem is CalcModel)
            {
                // get all models
                foreach (CalcModel data in this.myProjectCalcs.SelectedItems)
                {
                    models.Add(data);
                }

                List<string> l_modelsets = new List<string>();
                foreach (ModelSet data in this.modelsets)
                {
                    // A model set with a group is listed as "Name (group: Group)"; the suffix is
                    // removed again below to find the set by name.
                    if (data.Group.Length > 0) l_modelsets.Add(data.Name + " (group: " + data.Group + ")");
                    else l_modelsets.Add(data.Name);
                }

                Modelset_Selection window = new Modelset_Selection();
                window.list = l_modelsets.OrderBy(f => f).ToList();
                // The list is sorted first, and then "create a new model set" is inserted at index
                // 0, so index 0 always means a new set and any higher index names an existing one.
                window.list.Insert(0, "create a new model set");
                window.Machine.Focus();

                window.display();

                if (window.ShowDialog() == true)
                {
                    if (window.index == 0)
                    {
                        // A general Question dialog is reused: the name field, description field
                        // and a group combo box are shown, the other inputs are hidden, and rows
                        // r03 and r05 are collapsed to height zero.
                        Question create2 = new Question();
                        create2.Title = "Enter details for new model set?";
                        create2.SkipLbL.Visibility = Visibility.Visible;
                        create2.SkipLbL.Content = "Name";
                        create2.mySkip.Visibility = Visibility.Hidden;
                        create2.myName.Visibility = Visibility.Visible;
                        create2.myName.Focus();
                        create2.StartLbL.Content = "Description:";
                        create2.myStart.Visibility = Visibility.Hidden;
                        create2.myID.Visibility = Visibility.Visible;
                        create2.GroupLbL.Content = "Group:";
                        create2.GroupLbL.Visibility = Visibility.Visible;
                        create2.myGroup.Visibility = Visibility.Hidden;
                        create2.myGroups.Visibility = Visibility.Visible;
                        // The group choices are an empty entry plus every distinct trimmed group
                        // already used by a model set; the HashSet removes duplicates, and index 0
                        // preselects the empty group.
                        HashSet<string> l_avail_groups = new HashSet<string>();
                        l_avail_groups.Add("");
                        for (int i = 0; i < this.modelsets.Count; i++)
                        {
                            l_avail_groups.Add(modelsets.ElementAt(i).Group.Trim());
                        }
                        create2.myGroups.ItemsSource = l_avail_groups;
                        create2.myGroups.SelectedIndex = 0;
                        create2.r03.Height = new GridLength(0);
                        create2.r05.Height = new GridLength(0);
                        create2.c0.Width = new System.Windows.GridLength(150);
                        create2.Width = 410;
                        create2.ListLbL.Visibility = Visibility.Visible;
                        create2.ListLbL.Content = "Model sets in project:";
                        create2.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        create2.myListSC.Visibility = Visibility.Visible;
                        create2.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        create2.checkname = true;

                        create2.myList.Children.Clear();
                        // Lists the names in project.modelsets for reference, while the new set
                        // itself is added to this.modelsets below.
                        for (int i = 0; i < project.modelsets.Count; i++)
                        {
                            create2.myList.Children.Add(new TextBox()
                            {
                                Text = project.modelsets.ElementAt(i).Name,
                                BorderThickness = new Thickness(0)
                            }
                            );
                        }

                        create2.myName.Focus();

                        if (create2.ShowDialog() == true)
                        {
                            ModelSet l_ms = new ModelSet();
                            l_ms.Name = create2.myName.Text;
                            l_ms.Description = create2.myID.Text;
                            l_ms.Group = create2.myGroups.Text;
                            l_ms.Created = DateTime.Now;
                            // The new set's calcmodels collection is created if it is still null,
                            // and then every selected calculated model is added to it.
                            if (l_ms.calcmodels == null) l_ms.calcmodels = new ObservableCollection<CalcModel>();
                            for (int i = 0; i < models.Count; i++)
                            {
                                l_ms.calcmodels.Add(models.ElementAt(i));
                            }
                            this.modelsets.Add(l_ms);
                            this.myProjectModelSets.ItemsSource = this.modelsets;
                        }
                    }
                    else if (window.index > 0)
                    {
                        // The display text is turned back into a set name by cutting at the last "
                        // (group:" when it appears after the first character; for example "Milk
                        // (group: Dairy)" becomes "Milk".
                        string l_name = window.list.ElementAt(window.index);
                        if (l_name.LastIndexOf(" (group:") > 0) l_name = l_name.Substring(0, l_name.LastIndexOf(" (group:")).Trim();
                        // When several sets share the name, the last match wins; when none
                        // matches, index stays 0 and the first model set in modelsets is used.
                        int index = 0;
                        for (int i = 0; i < this.modelsets.Count; i++)
                        {
                            if (this.modelsets[i].Name == l_name) index = i;
                        }
                        for (int i = 0; i < models.Count; i++)
                        {
                            if (this.modelsets.ElementAt(index).calcmodels == null) this.modelsets.ElementAt(index).calcmodels = new ObservableCollection<CalcModel>();
                          
                            bool flag_exist = false;
                            for (int j = 0; j < this.modelsets.ElementAt(index).calcmodels.Count; j++)
                            {
                                // A model counts as already in the set only when both its formula
                                // (Description) and its name match; such a model is skipped with a
                                // warning, and the remaining selected models are still checked and
                                // added.
                                if (this.modelsets.ElementAt(index).calcmodels[j].Description == models[i].Description &&
                                    this.modelsets.ElementAt(index).calcmodels[j].Name == models[i].Name) flag_exist = true;
                            }
                            if (!flag_exist) this.modelsets.ElementAt(index).calcmodels.Add(models.ElementAt(i));
                            else this.OnWarning("Calculated model '" + models.ElementAt(i).Name + "' already part of model set '" + this.modelsets.ElementAt(index).Name +"'.\nOperation stopped.");
                        }
                        this.myProjectModelSets.ItemsSource = this.modelsets;
                    }
                }
                else this.OnInformation("No model set selected.");
            }
            else this.OnInformation("No calculated model selected.");
        }
        // ***********************************************
        private void OnCalcModelTest(object sender, System.Windows.RoutedEventArgs e)
        {
            // Checks each selected formula by swapping every known model name for 1.2 and
            // evaluating the result.
            ObservableCollection<CalcModel> models = new ObservableCollection<CalcModel>();
            if (this.myProjectCalcs.SelectedItem is CalcModel)
            {
                // get all models (used later when checking formula)
                List<string> l_models = new List<string>();
                for (int i = 0; i < this.plsmodels.Count; i++) l_models.Add(this.plsmodels.ElementAt(i).Name);
                for (int i = 0; i < this.localmodels.Count; i++) l_models.Add(this.localmodels.ElementAt(i).Name);
                for (int i = 0; i < this.mlrmodels.Count; i++) l_models.Add(this.mlrmodels.ElementAt(i).Name);
                for (int i = 0; i < this.svmmodels.Count; i++) l_models.Add(this.svmmodels.ElementAt(i).Name);
                for (int i = 0; i < this.annmodels.Count; i++) l_models.Add(this.annmodels.ElementAt(i).Name);
                for (int i = 0; i < this.calcmodels.Count; i++) l_models.Add(this.calcmodels.ElementAt(i).Name);
                foreach (CalcModel data in this.myProjectCalcs.SelectedItems)
                {
                    models.Add(data);

                    PredictionNew prediction = new PredictionNew();

                    string interpret = data.Description;
                    // The formula goes through SY_Prepare before names are replaced and through
                    // SY_PrepareIF afterwards, and this order is kept.
                    interpret = prediction.SY_Prepare(interpret);
                    // replace models by a test value
                    for (int i = 0; i < l_models.Count; i++)
                        interpret = interpret.Replace(" " + l_models[i] + " ", " 1.2 ");
                    interpret = prediction.SY_PrepareIF(interpret);
                    try
                    {
                        // The result is cast to float and rounded to three decimals for display;
                        // any exception during evaluation is logged and reported as a formula that
                        // cannot be interpreted.
                        float output = (float)prediction.SY_Execute(interpret);
                        MessageBox.Show("Calculation can be interpreted: \r\n\r\nSubstituting all constituents in the formular with 1.2 the result calculated is: " + Math.Round(output,3).ToString("#0.000"));
                    }
                    catch (Exception ex)
                    {
                        String ff = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(ff);
                        MessageBox.Show("Calculation can not be interpreted properly.");
                    }
                }
            }
        }
        // ***********************************************
        private void OnCalcModelEdit(object sender, System.EventArgs e)
        {
            if (this.myProjectCalcs.SelectedItem is CalcModel)
            {
                // Only one model may be edited at a time. The warning dialog is not awaited, so
                // the method returns while it is still open.
                if (this.myProjectCalcs.SelectedItems.Count > 1)
                {
                    this.ShowMessageAsync("Warning", "Please select only one calculated model to rename.", MessageDialogStyle.Affirmative);
                }
                else
                {
                    // This loop runs for exactly one model, since more than one is rejected above.
                    // The dialog is filled the same way as for a new calculation, but preloaded
                    // with the model's current name, unit and formula.
                    foreach (CalcModel data in this.myProjectCalcs.SelectedItems)
                    {
                        NewCalculation newcalculation = new NewCalculation();
                        SortedSet<string> l_names = new SortedSet<string>();
                        for (int i = 0; i < this.mlrmodels.Count; i++) l_names.Add(this.mlrmodels.ElementAt(i).Name);
                        for (int i = 0; i < this.plsmodels.Count; i++) l_names.Add(this.plsmodels.ElementAt(i).Name);
                        for (int i = 0; i < this.localmodels.Count; i++) l_names.Add(this.localmodels.ElementAt(i).Name);
                        for (int i = 0; i < this.svmmodels.Count; i++) l_names.Add(this.svmmodels.ElementAt(i).Name);
                        for (int i = 0; i < this.annmodels.Count; i++) l_names.Add(this.annmodels.ElementAt(i).Name);
                        for (int i = 0; i < this.calcmodels.Count; i++) l_names.Add(this.calcmodels.ElementAt(i).Name);
                        for (int i = 0; i < l_names.Count; i++)
                        {
                            newcalculation.myList.Children.Add(new TextBox()
                            {
                                Text = l_names.ElementAt(i),
                                IsReadOnly = true,
                                BorderThickness = new Thickness(0),
                                Height = 20
                            }
                            );
                        }

                        newcalculation.checkname = false;
                        newcalculation.OnStart();

                        newcalculation.myName.Text = data.Name;
                        newcalculation.myUnit.Text = data.Unit;
                        newcalculation.myFormular.Text = data.Description;

                        try
                        {
                            // On confirm, the existing model is changed in place. On cancel, only
                            // an information message is shown, and the model is left unchanged.
                            if (newcalculation.ShowDialog() == true)
                            {
                                data.Unit = newcalculation.myUnit.Text;
                                data.Name = newcalculation.myName.Text;
                                data.Description = newcalculation.myFormular.Text;
                            }
                            else
                            {
                                this.OnInformation("Renaming aborted."); 
                            }
                        }
                        catch (Exception ex)
                        {
                            String ff = ex.Message + "\n\n" + ex.StackTrace.ToString();
                            WriteErrorLog(ff);
                            this.OnWarning(ex.Message);
                        }
                    }
                    // The grid is rebound to this.calcmodels so that the edited name, unit and
                    // formula are displayed.
                    this.myProjectCalcs.ItemsSource = null;
                    this.myProjectCalcs.ItemsSource = this.calcmodels;
                }
            }
            else this.OnInformation("No calculated model selected.");
        }
        // ***********************************************
        private void OnCalcModelRemove(object sender, System.EventArgs e)
        {
            this.OnCalcModelRemove();
        }
        private async void OnCalcModelRemove()
        {
            ObservableCollection<CalcModel> selectedModels = new ObservableCollection<CalcModel>();
            if (this.myProjectCalcs.SelectedItem is CalcModel)
            {
                foreach (CalcModel data in this.myProjectCalcs.SelectedItems)
                {
                    selectedModels.Add(data);
                }

                for (int i = 0; i < selectedModels.Count; i++)
                {
                    bool flag_used = false;
                    for (int ii = 0; ii < this.modelsets.Count; ii++)
                    {
                        // The loop condition skips model sets whose calcmodels collection is null.
                        for (int ij = 0; this.modelsets.ElementAt(ii).calcmodels != null && ij < this.modelsets.ElementAt(ii).calcmodels.Count; ij++)
                        {
                            // A calculated model counts as used when any model set holds a
                            // calculated model with the same formula text (Description). Names and
                            // object identity are not compared.
                            if (selectedModels.ElementAt(i).Description == this.modelsets.ElementAt(ii).calcmodels.ElementAt(ij).Description) flag_used = true;
                        }
                    }
                    if (flag_used)
                    {
                        this.OnWarning("Model '" + selectedModels.ElementAt(i).Name + "' is used in at least one modelset.\n\n Therefore it cannot be removed from the project.");
                    }
                    else
                    {
                        var mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                        string outt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                        // As with DA models, each removal is confirmed in its own awaited dialog,
                        // one model at a time.
                        MessageDialogResult res = await this.ShowMessageAsync("Calculation " + selectedModels.ElementAt(i).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                        if (res == MessageDialogResult.Affirmative)
                        {
                            CalcModel modelToDelete = selectedModels.ElementAt(i);
                            // Only this.calcmodels is changed, and unlike DA model removal, no
                            // tabs are closed and no history entry is written.
                            this.calcmodels.Remove(modelToDelete);
                        }
                    }
                }
            }
            else this.OnInformation("No calculated model selected.");
        }
        // ***********************************************
        private void OnCalcModelUnselect(object sender, System.EventArgs e)
        {
            this.OnCalcModelUnselect();
        }
        private void OnCalcModelUnselect()
        {
            try
            {
                // Clears the calculated-model grid selection; an exception is only written to the
                // error log.
                this.myProjectCalcs.UnselectAll();
            }
            catch (Exception e)
            {
                string outt = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(outt);
            }
        }
        // ***********************************************
        private void OnCalcModelCopy(object sender, System.EventArgs e)
        {
            this.OnCalcModelCopy();
        }
        private void OnCalcModelCopy()
        {
            ObservableCollection<CalcModel> models = new ObservableCollection<CalcModel>();
            if (this.myProjectCalcs.SelectedItem is CalcModel)
            {
                foreach (CalcModel data in this.myProjectCalcs.SelectedItems)
                {
                    models.Add(data);
                }
                for (int i = 0; i < models.Count; i++)
                {
                    // Each selected calculated model is deep-cloned and appended with " (Copy)"
                    // added to its name; unlike a DA model copy, no other field is changed.
                    this.calcmodels.Add(Serializer.DeepClone<CalcModel>(models.ElementAt(i)));
                    this.calcmodels.ElementAt(this.calcmodels.Count - 1).Name = this.calcmodels.ElementAt(this.calcmodels.Count - 1).Name + " (Copy)";
                }
            }
            else this.OnInformation("No calculated model selected.");
        }
        // ***********************************************
        private void OnCalcImportProject(object sender, EventArgs e)
        {
            this.OnImportFromProject(11);
        }

    }
}
