/*
 * Handles the project-tree commands for LOCAL models and the opening of SVM models, all as parts
 * of the main window. Each LOCAL command first copies the rows selected in myProjectLOCALs or
 * myLOCALModelList into its own collection. It then works on the window's shared collections:
 * localmodels, modelsets, series and the history log. Renames, removals and bias or slope changes
 * go through modal dialogs. Removal and bias or slope changes add a Message to history, tagged
 * with key[0].key[1] and the Windows user name. The SVM handlers either bring an already open tab
 * holding the selected models to the front or pass them to CreateSVMTab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Accord;
using Accord.IO;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics.Kernels;
using Accord.Neuro;
using Accord.Neuro.ActivationFunctions;
using Accord.Neuro.Learning;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Windows.Controls.Primitives;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using MahApps.Metro.Controls.Dialogs;
using System.Management;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using Path = System.IO.Path;
using System.Diagnostics;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region LOCAL_models_in_project
        /// <summary>
        /// Opens the validation view with the first selected project LOCAL model preselected. The
        /// selection is copied before OnValidationOpen runs, so the chosen model is taken from that
        /// copy. If nothing is selected, the view opens without a preselection.
        /// </summary>
        private void OnLOCALModelVal(object sender, EventArgs e)
        {
            ObservableCollection<LOCALModel> models = new ObservableCollection<LOCALModel>();
            // SelectedItem is checked first because SelectedItems is read only when at least the
            // current item is a LOCALModel.
            if (myProjectLOCALs.SelectedItem is LOCALModel)
            {
                foreach (LOCALModel item in myProjectLOCALs.SelectedItems)
                {
                    models.Add(item);
                }
            }
            OnValidationOpen(null, null);

            if (models.Count > 0) ValLOCALmodels.SelectedItem = models[0];
        }

        /// <summary>
        /// Edits name, description, group and unit of one project LOCAL model through the shared
        /// Question dialog. Selecting more than one model only shows a warning, so the loop below
        /// runs once.
        /// </summary>
        private void OnLOCALModelRename(object sender, EventArgs e)
        {
            if (myProjectLOCALs.SelectedItem is LOCALModel)
            {
                if (myProjectLOCALs.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one LOCAL model to rename.");
                    return;
                }
                foreach (LOCALModel data in myProjectLOCALs.SelectedItems)
                {
                    Question dlg = new Question();
                    // The Question dialog is reused. Its Skip, Start, Group and CC rows are
                    // relabelled and swapped to text boxes. Rows r04 and r05 are collapsed to zero
                    // height, so only the four fields needed here remain visible.
                    dlg.SkipLbL.Content = "Name:";
                    dlg.mySkip.Visibility = Visibility.Hidden;
                    dlg.myName.Visibility = Visibility.Visible;
                    dlg.myName.Text = data.Name;
                    dlg.StartLbL.Content = "Description:";
                    dlg.myStart.Visibility = Visibility.Hidden;
                    dlg.myID.Visibility = Visibility.Visible;
                    dlg.myID.Text = data.Description;
                    dlg.GroupLbL.Visibility = Visibility.Visible;
                    dlg.myGroup.Visibility = Visibility.Visible;
                    dlg.myGroup.Text = data.Group;
                    dlg.r03.Height = new GridLength(30);
                    dlg.CCLbL.Content = "Unit:";
                    dlg.CCLbL.Visibility = Visibility.Visible;
                    dlg.myUnit.Visibility = Visibility.Visible;
                    dlg.myUnit.Text = data.Unit;
                    dlg.r04.Height = new GridLength(0);
                    dlg.r05.Height = new GridLength(0);                       
                    dlg.c0.Width = new GridLength(150);
                    dlg.Width = 410;
                    dlg.Height = 210;
                    dlg.Title = "Rename model";
                    // The model is changed only when the dialog returns true. Closing or
                    // cancelling leaves all four values as they were and reports that renaming was
                    // aborted.
                    Nullable<bool> dlgResult = dlg.ShowDialog();
                    if (dlgResult == true)
                    {
                        data.Name = dlg.myName.Text;
                        data.Description = dlg.myID.Text;
                        data.Group = dlg.myGroup.Text;
                        data.Unit = dlg.myUnit.Text;
                    }
                    else
                    {
                        OnInformation("Renaming aborted.");
                    }
                    
                }
                // Refreshes the grid so it redraws the rows with the edited values.
                myProjectLOCALs.Items.Refresh();
            }
            else OnInformation("No LOCAL model selected.");
        }

        /// <summary>
        /// The event handler only forwards to the parameterless overload, so the removal can also
        /// be started from code.
        /// </summary>
        private void OnLOCALModelRemove(object sender, EventArgs e)
        {
            OnLOCALModelRemove();
        }

        /// <summary>
        /// Removes each selected project LOCAL model after confirmation, unless a model set still
        /// references it. Because the method is async void and awaits a dialog for every model, the
        /// models are handled one after another. Callers get no task to wait on.
        /// </summary>
        private async void OnLOCALModelRemove()
        {
            // delete model
            ObservableCollection<LOCALModel> selectedModels = new ObservableCollection<LOCALModel>();
            if (myProjectLOCALs.SelectedItem is LOCALModel)
            {
                foreach (LOCALModel data in myProjectLOCALs.SelectedItems)
                {
                    selectedModels.Add(data);
                }
                // Works on a copied list rather than on SelectedItems, because localmodels.Remove
                // inside the loop can change the grid's selection while the loop runs.
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    // check if model is used in any model set
                    bool flag_used = false;
                    // A model counts as used when its UID matches a LOCAL model in any model set.
                    // Such a model is skipped with a warning, and the remaining selected models
                    // are still processed.
                    for (int ii = 0; ii < modelsets.Count; ii++)
                    { 
                       for (int ij = 0; ij < modelsets.ElementAt(ii).localmodels.Count; ij++)
                       {
                            if (selectedModels.ElementAt(i).UID == modelsets.ElementAt(ii).localmodels.ElementAt(ij).UID) flag_used = true;
                       }
                    }
                    if (flag_used)
                    {
                        OnWarning("Model '" + selectedModels.ElementAt(i).Name + "' is used in at least one modelset.\n\n Therefore it cannot be removed from the project.");
                        continue;
                    }
                    MetroDialogSettings mySettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No"
                    };
                    string prompt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                    // Yes/No confirmation per model. Any answer other than Affirmative leaves that
                    // model in the project.
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "LOCAL model " + selectedModels.ElementAt(i).Name, prompt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Affirmative)
                    {
                        LOCALModel modelToDelete = selectedModels.ElementAt(i);
                        // if model database is used in only this model, remove database from series too
                        string uid = modelToDelete.Database;
                        bool flag_single = true;
                        foreach (var mod in localmodels)
                        {
                            if (mod.Database == uid && mod != modelToDelete) flag_single = false;
                            if (mod.RepUID == uid && mod != modelToDelete) flag_single = false;
                        }                        
                        if (flag_single)
                        {
                            foreach (var ser in series)
                            {
                                if (ser.UID == uid) ser.UID = "";
                            }
                        }
                        // close open tabs
                        for (int ii = TabControl_LOCALs.Items.Count; ii > 0; ii--)
                        {
                            for (int ij = l_localUID[ii - 1].Length; ij > 0; ij--)
                            {
                                if (l_localUID[ii - 1][ij-1] == modelToDelete.UID)
                                {
                                    TabItem tab0 = (TabItem)TabControl_LOCALs.Items.GetItemAt(ii - 1);
                                    tab0.IsSelected = true;
                                    OnTabThisClose(null, null);
                                    // One match is enough to close a tab, so the inner scan stops
                                    // there.
                                    break;
                                }
                            }    
                        }
                        // remove model
                        localmodels.Remove(modelToDelete);

                        // enter record to project file
                        Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed LOCAL model " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                        history.Add(msg);

                        // close tabs with model spectra etc.
                        for (int ii = 0; ii < TabControl_LOCALs.Items.Count; ii++)
                        {
                            TabItem tab0 = (TabItem)TabControl_LOCALs.Items.GetItemAt(ii);
                            if (tab0.Header.ToString() == modelToDelete.Name + " in " + modelToDelete.Group)
                            {
                                tab0.IsSelected = true;
                                OnTabThisClose(null, null);
                            }
                        }
                    }
                }
            }
            else OnInformation("No LOCAL model selected.");
        }

        private void OnLOCALModelUnselect1(object sender, EventArgs e)
        {
            OnLOCALModelUnselect1();
        }

        /// <summary>
        /// Clears the LOCAL grid selection. Any exception is only written to the error log with its
        /// stack trace, so a failure here never reaches the user.
        /// </summary>
        private void OnLOCALModelUnselect1()
        {
            // unselect all lacal models
            try
            {
                myProjectLOCALs.UnselectAll();
            }
            catch (Exception erra)
            {
                string msg = erra.Message + "\n\n" + erra.StackTrace.ToString();
                WriteErrorLog(msg);
            }
        }

        private void OnLOCALModelEdit(object sender, EventArgs e)
        {
            OnLOCALModelEdit();
        }
        /// <summary>
        /// Puts keyboard focus on the second column's cell of the selected row so that it can be
        /// edited in place. GetCellContent returns null for a row that is not realized, and the
        /// null checks then make this a no-op.
        /// </summary>
        private void OnLOCALModelEdit()
        {
            // edit model
            if (myProjectLOCALs.SelectedItem is LOCALModel)
            {
                FrameworkElement cell = myProjectLOCALs.Columns[1].GetCellContent(myProjectLOCALs.SelectedItem);
                var parent = cell?.Parent as DataGridCell;
                if (parent != null)
                {
                    parent.Focus();
                }
            }
        }

        /// <summary>
        /// Adds the selected project LOCAL models either to a new model set or to an existing one,
        /// chosen in Modelset_Selection.
        /// </summary>
        private void OnLOCALModelAdd(object sender, RoutedEventArgs e)
        {
            ObservableCollection<LOCALModel> selectedModels = new ObservableCollection<LOCALModel>();
            if (myProjectLOCALs.SelectedItem is LOCALModel)
            {
                foreach (LOCALModel data in myProjectLOCALs.SelectedItems)
                {
                    selectedModels.Add(data);
                }
                
                // What's in project?
                List<string> nms;
                // Builds the display names for the chooser. A set with a group is shown as "Name
                // (group: G)", and the group suffix is removed again later to find the set.
                nms = new List<string>();
                foreach (var mds in modelsets)
                {
                    if (mds.Group.Length > 0) nms.Add(mds.Name + " (group: " + mds.Group +")");
                    else nms.Add(mds.Name);
                }

                // Add constituent to where?
                Modelset_Selection dlgg = new Modelset_Selection();
                // The list is sorted first and "create a new model set" is then inserted at the
                // front, so index 0 always means a new set and every index above 0 is an existing
                // one.
                dlgg.list = nms.OrderBy(f => f).ToList();
                dlgg.list.Insert(0, "create a new model set");
                dlgg.Machine.Focus();
                dlgg.display();
                Nullable<bool> dlgResultt = dlgg.ShowDialog();
                if (dlgResultt == true)
                {
                    if (dlgg.index == 0)
                    {
                        // fill in details of model
                        Question dlg = new Question();
                        dlg.Title = "Enter details for new model set?";
                        dlg.SkipLbL.Visibility = Visibility.Visible;
                        dlg.SkipLbL.Content = "Name";
                        dlg.mySkip.Visibility = Visibility.Hidden;
                        dlg.myName.Visibility = Visibility.Visible;
                        dlg.myName.Focus();
                        dlg.StartLbL.Content = "Description:";
                        dlg.myStart.Visibility = Visibility.Hidden;
                        dlg.myID.Visibility = Visibility.Visible;
                        dlg.GroupLbL.Content = "Group:";
                        dlg.GroupLbL.Visibility = Visibility.Visible;
                        dlg.myGroup.Visibility = Visibility.Hidden;
                        dlg.myGroups.Visibility = Visibility.Visible;
                        // Group choices are the trimmed groups of the existing model sets plus an
                        // empty entry. The HashSet removes duplicates, so two sets in group "A"
                        // give a single "A".
                        HashSet<string> mGr = new HashSet<string>();
                        mGr.Add("");
                        for (int id = 0; id < modelsets.Count; id++)
                        {
                            mGr.Add(modelsets.ElementAt(id).Group.Trim());
                        }
                        dlg.myGroups.ItemsSource = mGr;
                        dlg.myGroups.SelectedIndex = 0;
                        dlg.r03.Height = new GridLength(0);
                        dlg.r05.Height = new GridLength(0);
                        dlg.c0.Width = new GridLength(150);
                        dlg.Width = 410;
                        dlg.ListLbL.Visibility = Visibility.Visible;
                        dlg.ListLbL.Content = "Model sets in project:";
                        dlg.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        dlg.myListSC.Visibility = Visibility.Visible;
                        dlg.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        // checkname is set, and the existing set names are listed under the fields
                        // so the user can see which names are taken.
                        dlg.checkname = true;
                        dlg.myList.Children.Clear();
                        for (int id = 0; id < project.modelsets.Count; id++)
                        {
                            dlg.myList.Children.Add(new TextBox() { Text = project.modelsets.ElementAt(id).Name, BorderThickness = new Thickness(0) });
                        }
                        dlg.myName.Focus();
                        Nullable<bool> dlgResult = dlg.ShowDialog();
                        if (dlgResult == true)
                        {
                            // Create the modelset
                            ModelSet nms_mset = new ModelSet();
                            nms_mset.Name = dlg.myName.Text;
                            nms_mset.Description = dlg.myID.Text;
                            nms_mset.Group = dlg.myGroups.Text;
                            nms_mset.Created = DateTime.Now;

                            // Master numbers are compared only when the new set's Mn is not
                            // "different" and Nc is above zero. Answering No returns before
                            // modelsets.Add, so the new set is dropped completely, including any
                            // models already placed in it.
                            if (nms_mset.localmodels == null) nms_mset.localmodels = new ObservableCollection<LOCALModel>();
                            for (int id = 0; id < selectedModels.Count; id++)
                            {
                                if (nms_mset.Mn != "different" && nms_mset.Nc > 0 && nms_mset.Mn != selectedModels.ElementAt(id).Mn)
                                {
                                    if (MessageBox.Show("Master numbers of model set '" + nms_mset.Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(id).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                                        return;
                                }
                                nms_mset.localmodels.Add(selectedModels.ElementAt(id));
                            }
                            // update project
                            modelsets.Add(nms_mset);

                            // Re-binds the grid to modelsets and makes it visible, since the model
                            // set list may have been hidden while the project had none.
                            myProjectModelSets.ItemsSource = modelsets;
                            myProjectModelSets.Visibility = Visibility.Visible;
                        }

                    }
                    else if (dlgg.index > 0)
                    {
                        // Strips the " (group: …)" suffix so the entry matches ModelSet.Name. For
                        // example, "Milk (group: Dairy)" becomes "Milk". LastIndexOf > 0 leaves
                        // names without the suffix unchanged.
                        string dhits = dlgg.list[dlgg.index];
                        if (dhits.LastIndexOf(" (group:") > 0) dhits = dhits.Substring(0, dhits.LastIndexOf(" (group:")).Trim();
                        int tt = 0;
                        // tt ends at the last set whose name matches and stays 0 if none matches.
                        // With duplicate names the last one wins.
                        for (int t = 0; t < modelsets.Count; t++)
                        {
                            if (modelsets[t].Name == dhits) tt = t;
                        }
                        for (int id = 0; id < selectedModels.Count; id++)
                        {
                            if (modelsets.ElementAt(tt).localmodels == null) modelsets.ElementAt(tt).localmodels = new ObservableCollection<LOCALModel>();
                            // A set with no models of any kind accepts any master number, so the
                            // empty branch skips the check. Otherwise a mismatch with a set whose
                            // Mn is not "different" asks for confirmation, and No ends the whole
                            // method, leaving earlier additions in place.
                            if (modelsets.ElementAt(tt).models.Count == 0 && modelsets.ElementAt(tt).localmodels.Count == 0 && modelsets.ElementAt(tt).mlrmodels.Count == 0 && modelsets.ElementAt(tt).svmmodels.Count == 0 && modelsets.ElementAt(tt).annmodels.Count == 0 && modelsets.ElementAt(tt).pcamodels.Count == 0)
                            { }
                            else if (modelsets.ElementAt(tt).Mn != "different" && modelsets.ElementAt(tt).Mn != selectedModels.ElementAt(id).Mn)
                            {
                                if (MessageBox.Show("Master numbers of model set '" + modelsets.ElementAt(tt).Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(id).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                                    return;
                            }
                            // Duplicates are recognised by UID. A model already in the set is not
                            // added again, and a warning names it.
                            bool check = false;
                            for (int i = 0; i < modelsets.ElementAt(tt).localmodels.Count; i++)
                            {
                                if (modelsets.ElementAt(tt).localmodels[i].UID == selectedModels[id].UID) check = true;
                            }
                            if (!check) modelsets.ElementAt(tt).localmodels.Add(selectedModels.ElementAt(id));
                            else OnWarning("LOCAL model '" + selectedModels.ElementAt(id).Name + "' already part of model set '" + modelsets.ElementAt(tt).Name + "'.\nOperation stopped.");
                        }
                        myProjectModelSets.ItemsSource = modelsets;
                    }
                }
                else OnInformation("No model set selected.");
            }
            else OnInformation("No LOCAL model selected.");
        }

        private void OnLOCALModelCopy(object sender, EventArgs e)
        {
            OnLOCALModelCopy();
        }

        /// <summary>
        /// Appends a deep copy of each selected project LOCAL model to localmodels. The copy keeps
        /// all settings but gets a new name and UID.
        /// </summary>
        private void OnLOCALModelCopy()
        {
            ObservableCollection<LOCALModel> selectedModels = new ObservableCollection<LOCALModel>();
            if (myProjectLOCALs.SelectedItem is LOCALModel)
            {
                foreach (LOCALModel data in myProjectLOCALs.SelectedItems)
                {
                    selectedModels.Add(data);
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    localmodels.Add(selectedModels.ElementAt(i).DeepClone());
                    // The copy is always the last element, so it is renamed through Count - 1. For
                    // example, "Fat" becomes "Fat (Copy)".
                    localmodels.ElementAt(localmodels.Count - 1).Name = localmodels.ElementAt(localmodels.Count - 1).Name + " (Copy)";
                    // The new UID is the current time in yyyyMMdd-HHmmss- form, followed by the
                    // new name, a hyphen and key[1]. Copying the same model twice within one
                    // second therefore gives both copies the same UID.
                    localmodels.ElementAt(localmodels.Count - 1).UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + localmodels.ElementAt(localmodels.Count - 1).Name + "-" + key[1];
                }
            }
            else OnInformation("No LOCAL model selected.");
        }

        /// <summary>
        /// Moves each selected model in myLOCALModelList up by one place in its bound collection,
        /// in the order SelectedItems holds them. With A, B, C and B then C selected, B goes to 0
        /// (B, A, C) and then C goes to 1 (B, C, A).
        /// </summary>
        private void OnLOCALModelMoveUp(object sender, EventArgs e)
        {
            ObservableCollection<LOCALModel> selectedModels = new ObservableCollection<LOCALModel>();
            foreach (LOCALModel data in myLOCALModelList.SelectedItems)
            {
                selectedModels.Add(data);
            }
            for (int i = 0; i < selectedModels.Count; i++)
            {
                for (int ii = 0; ii < (myLOCALModelList.ItemsSource as ObservableCollection<LOCALModel>).Count; ii++)
                    if (selectedModels[i] == (myLOCALModelList.ItemsSource as ObservableCollection<LOCALModel>)[ii])
                    {
                        // If a selected model is already first, the method shows a message and
                        // stops, and later selected models are not moved. Earlier moves are not
                        // undone.
                        if (ii == 0)
                        {
                            OnInformation("Model " + selectedModels[i].Name + " is already at top of the LOCAL models.");
                            return;
                        }
                        (myLOCALModelList.ItemsSource as ObservableCollection<LOCALModel>).Move(ii, ii - 1);
                    }
            }
        }

        /// <summary>
        /// Moves the selected models down by one place. It processes both the selection and the
        /// list from the end. With A, B, C and SelectedItems holding A then B, B moves first (A, C,
        /// B) and then A (C, A, B), so neighbouring models do not swap with each other.
        /// </summary>
        private void OnLOCALModelMoveDown(object sender, EventArgs e)
        {
            ObservableCollection<LOCALModel> selectedModels = new ObservableCollection<LOCALModel>();
            foreach (LOCALModel data in myLOCALModelList.SelectedItems)
            {
                selectedModels.Add(data);
            }
            for (int i = selectedModels.Count - 1; i > -1; i--)
            {
                for (int ii = (myLOCALModelList.ItemsSource as ObservableCollection<LOCALModel>).Count - 1; ii > -1; ii--)
                    if (selectedModels[i] == (myLOCALModelList.ItemsSource as ObservableCollection<LOCALModel>)[ii])
                    {
                        // A selected model already in last place stops the method with a message.
                        // Moves already made remain.
                        if (ii == (myLOCALModelList.ItemsSource as ObservableCollection<LOCALModel>).Count - 1)
                        {
                            OnInformation("Model " + selectedModels[i].Name + " is already at the end of the LOCAL models.");
                            return;
                        }
                        (myLOCALModelList.ItemsSource as ObservableCollection<LOCALModel>).Move(ii, ii + 1);
                    }
            }
        }

        /// <summary>
        /// Copies a statistics table for every model in myLOCALModelList to the clipboard, with
        /// fields joined by the separator field so the text can be pasted into a spreadsheet. It
        /// uses the whole list, not just the selection.
        /// </summary>
        private void OnLOCALModelOut(object sender, EventArgs e)
        { 
            Clipboard.Clear();
            // Output model stats into clipboard for further processing, eg in Excel
            string output = "";
            ObservableCollection<LOCALModel> models = (ObservableCollection<LOCALModel>)myLOCALModelList.ItemsSource;
            // The header lists eleven columns, from Name and Unit through the sample count n,
            // range and SD to RMSEP, Bias, SEP and R2, in the same order as the row values below.
            output = output + "Name " + separator + " Unit " + separator + " n " + separator + " Mean " + separator + " Min " + separator + " Max " + separator + " SD ";
            output = output + separator + " RMSEP " + separator + " Bias " + separator + " SEP " + separator + " R2" + "\n";
            for (int i = 0; i < models.Count; i++)
            {
                // Each number is rounded to three decimals and printed with exactly three. For
                // example, a Mean of 12.34567 appears as "12.346" and 5 appears as "5.000".
                output = output + models[i].Name + " " + separator + " " + models[i].Unit + " " + separator + " " + models[i].Ns.ToString() + " " + separator + " " + Math.Round(models[i].Mean, 3).ToString("0.000");
                output = output + " " + separator + " " + Math.Round(models[i].Min, 3).ToString("0.000") + " " + separator + "  " + Math.Round(models[i].Max, 3).ToString("0.000") + " " + separator + " " + Math.Round(models[i].Sd, 3).ToString("0.000");
                output = output + " " + separator + " " + Math.Round(models[i].Rmsep, 3).ToString("0.000") + " " + separator + "  " + Math.Round(models[i].Bias, 3).ToString("0.000");
                output = output + " " + separator + " " + Math.Round(models[i].Sep, 3).ToString("0.000") + " " + separator + "  " + Math.Round(models[i].R2, 3).ToString("0.000") + "\n";

            }
            // Clipboard.Clear above empties the clipboard before the text is built, so the
            // clipboard holds only this table.
            Clipboard.SetDataObject(output);
            OnInformation("Saving model data to clipboard finished.");
        }

        /// <summary>
        /// Exports the selected model's xy and xe plots as 800 by 800 PNG files into the folder in
        /// pathname. The file names carry the model name and a timestamp.
        /// </summary>
        private void OnLOCALModelPlotOut(object sender, EventArgs e)
        {
            // Save plots to files
            if (!(myLOCALModelList.SelectedItem is LOCALModel))
            {
                OnInformation("No LOCAL model selected.");
                return;
            }
            string name = (myLOCALModelList.SelectedItem as LOCALModel).Name;

            // Save plot as PNG
            var png = new OxyPlot.Wpf.PngExporter { Width = 800, Height = 800};
            // Both files take the time from separate DateTime.Now calls, so the xy and xe file
            // names can differ by one second. A missing selection is reported above, so
            // SelectedItem is a LOCALModel here.
            png.ExportToFile(myLOCALxyPlot.Model, pathname + "\\Model-" + name + "-xy-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            png.ExportToFile(myLOCALxePlot.Model, pathname + "\\Model-" + name + "-xe-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");

            OnInformation("Saving model plots for constituent '" + name + "' to files finished.");
        }

        /// <summary>
        /// For each selected model, asks for a bias offset and a slope factor and applies them to
        /// the model's stored adjustments.
        /// </summary>
        private void OnLOCALModelCorrection(object sender, EventArgs e)
        {
            ObservableCollection<LOCALModel> models = new ObservableCollection<LOCALModel>();
            foreach (LOCALModel data in myLOCALModelList.SelectedItems)
            {
                models.Add(data);
            }
            for (int i = 0; i < models.Count; i++)
            {
                BSQuestion dlg = new BSQuestion();
                dlg.Title = "Enter bias and slope adjustments";
                dlg.SkipLbL.Content = "Model:";
                dlg.StartLbL.Content = models[i].Name;
                // The current adjustments are shown as text for reference. The numeric inputs hold
                // only the change to apply: myStart is the added bias in the range ±100000 with
                // step 0.1, and myEnd is the slope factor in the range ±100 with step 0.05,
                // starting at 1.
                dlg.myID2.Text = models[i].Bias_adjustment.ToString("0.000");  // add existing adjustment to box
                dlg.myStart.StringFormat = "N3";
                dlg.myStart.Minimum = -100000;
                dlg.myStart.Maximum = 100000;
                dlg.myStart.Interval = 0.1;
                dlg.myGroup2.Text = models[i].Slope_adjustment.ToString("0.000");  // add existing adjustment to box
                dlg.myEnd.StringFormat = "N3";
                dlg.myEnd.Minimum = -100;
                dlg.myEnd.Maximum = 100;
                dlg.myEnd.Interval = 0.05;
                dlg.myEnd.Value = 1;

                Nullable<bool> dlgResult = dlg.ShowDialog();
                if (dlgResult == true)
                {
                    // A bias change of 0 is ignored. Otherwise it is added, so 0.5 with an entry
                    // of 0.2 gives 0.7. Validated is cleared and the change is logged.
                    if (dlg.myStart.Value.Value != 0)
                    {
                        models[i].Bias_adjustment = models[i].Bias_adjustment + dlg.myStart.Value.Value;
                        models[i].Validated = "";
                        // enter record to project file
                        Message msg = new Message(models[i].Name, models[i].UID, "", "bias correction for " + models[i].Name + " changed by " + dlg.myStart.Value.Value.ToString() + " to " + models[i].Bias_adjustment.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(msg);
                    }
                    // A slope factor of 1 is ignored. Otherwise it multiplies the current slope,
                    // so 1.1 with an entry of 0.9 gives 0.99. Validated is cleared again and the
                    // change is logged.
                    if (dlg.myEnd.Value.Value != 1)
                    {
                        models[i].Slope_adjustment = models[i].Slope_adjustment * dlg.myEnd.Value.Value;
                        models[i].Validated = "";
                        // enter record to project file
                        Message msg = new Message(models[i].Name, models[i].UID, "", "slope correction for " + models[i].Name + " changed by " + dlg.myEnd.Value.Value.ToString() + " to " + models[i].Slope_adjustment.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(msg);
                    }
                }
            }
        }

        #endregion LOCAL_models_in_project
        #region SVM_models

        private void OnSVMSelect(object sender, RoutedEventArgs e)
        {
            OnSVMSelect();
        }

        /// <summary>
        /// Clears the screen and shows the SVM model list together with the SVM tabs. The list is
        /// sized from the layout grid when it has been measured, and otherwise falls back to 950 by
        /// 500.
        /// </summary>
        private void OnSVMSelect()
        {
            ClearScreen();
            if (mySVMModelList != null)
            {
                mySVMModelList.Visibility = Visibility.Visible;
                // While c0 reports zero width, the layout is taken as not yet measured and a fixed
                // width is used. Otherwise the list fills c2 minus a 10-pixel margin. The height
                // likewise uses r0 or 500.
                if (c0.ActualWidth == 0)
                    mySVMModelList.Width = 950;
                else
                    mySVMModelList.Width = c2.ActualWidth - 10;
                if (r0.ActualHeight == 0)
                    mySVMModelList.Height = 500;
                else
                    mySVMModelList.Height = r0.ActualHeight - 10;
            }
            TabControl_SVMs.Visibility = Visibility.Visible;
            myTC_ModelsLeft.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Two overloads accept both plain and mouse-button event signatures and lead to the same
        /// logic.
        /// </summary>
        private void OnProjectSVMsMouseUp(object sender, EventArgs e)
        {
            OnProjectSVMsMouseUp();
        }
        private void OnProjectSVMsMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnProjectSVMsMouseUp();
        }
        /// <summary>
        /// Opens the selected project SVM models in a new tab, or brings forward a tab that already
        /// shows one of them.
        /// </summary>
        private void OnProjectSVMsMouseUp()
        {
            if (svmmodels.Count == 0)
            {
                OnInformation("No SVM model in project.");
                return;
            }
            if (myProjectSVMs.SelectedItems.Count == 0)
            {
                OnInformation("No SVM model selected in project view."); // shouldn't really get here
                return;
            }
            ObservableCollection<SVMModel> models = new ObservableCollection<SVMModel>();
            int mo = 0;
            string smo = "";
            // A model counts as open when a tab's l_svmUID entry has its UID and the row at the
            // same index in that tab's "Models_in_set" grid has the same Name and Created time.
            // This assumes l_svmUID[i] and the grid rows share one order.
            for (int id = 0; id < myProjectSVMs.SelectedItems.Count; id++)
            {
                bool alreadyOpen = false;
                for (int i = 0; i < TabControl_SVMs.Items.Count; i++)
                {
                    for (int ii = 0; ii < l_svmUID[i].Length; ii++)
                    {
                        DataGrid tmod = null;
                        // find Models_in_set for that tab
                        Grid tmp0 = (Grid)((TabItem)TabControl_SVMs.Items.GetItemAt(i)).Content;
                        for (int t = 0; t < tmp0.Children.Count; t++)
                        {
                            if (tmp0.Children[t] is DataGrid && (tmp0.Children[t] as DataGrid).Name == "Models_in_set")
                                tmod = (tmp0.Children[t] as DataGrid);
                        }

                        if ((myProjectSVMs.SelectedItems[id] as SVMModel).UID == l_svmUID[i][ii] && (myProjectSVMs.SelectedItems[id] as SVMModel).Name == (tmod.Items[ii] as SVMModel).Name && (myProjectSVMs.SelectedItems[id] as SVMModel).Created == (tmod.Items[ii] as SVMModel).Created)
                        {
                            alreadyOpen = true;
                        }
                    }
                    // The first already open model found selects its tab and ends the method, so
                    // no new tab is created, even for selected models that were not yet open.
                    if (alreadyOpen)
                    {
                        TabItem tab0 = (TabItem)TabControl_SVMs.Items.GetItemAt(i);
                        tab0.IsSelected = true;
                        myTC_ModelsLeft.Visibility = Visibility.Visible;
                        OnSVMSelect();
                        return;
                    }
                }
                models.Add(myProjectSVMs.SelectedItems[id] as SVMModel);
                mo = mo + 1;
                smo = smo + (myProjectSVMs.SelectedItems[id] as SVMModel).Name + ", ";
            }

            // Tab titles use the first model's group. Two models give "2 SVM models (G)". A single
            // model named "Fat" gives "Fat, (G)", because smo keeps the trailing ", ".
            if (mo > 1)
                CreateSVMTab(mo.ToString() + " SVM models (" + models.ElementAt(0).Group + ")", models);
            else CreateSVMTab(smo + "(" + models.ElementAt(0).Group + ")", models);
        }

        #endregion SVM_models
    }
}
