/*
 * Handles MLR models picked in the project grid (myProjectMLRs) or the model list
 * (myMLRModelList): adding them to new or existing model sets, copying, editing, removing,
 * reordering, adjusting bias and slope, and exporting their figures to the clipboard or an Excel
 * file. Most actions first copy the grid's selected items into a local collection, so that later
 * changes to the shared lists do not disturb the loop over the selection. The shared collections
 * mlrmodels, modelsets and history are changed in place. Changes to a model are logged as Message
 * entries in history, tagged with key[0]+"."+key[1] and the Windows user name.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region Methods
        /// <summary>
        /// Adds the selected MLR models to a model set picked in a Modelset_Selection dialog. Entry
        /// 0 of the dialog list is always "create a new model set", so index 0 opens a Question
        /// dialog to create a set, and any higher index names an existing set. If either dialog is
        /// cancelled, nothing is added.
        /// </summary>
        private async void OnMLRModelAdd()
        {
            // A local copy of the selection, so that later steps do not read SelectedItems while
            // the bound collections change.
            ObservableCollection<MLRModel> selectedModels = new ObservableCollection<MLRModel>();
            if (myProjectMLRs.SelectedItem is MLRModel)
            {
                foreach (MLRModel item in myProjectMLRs.SelectedItems)
                    selectedModels.Add(item);
                // Each set's dialog text is its name, with " (group: X)" appended when the group
                // is not empty. The entries are sorted alphabetically before the create entry is
                // put at index 0.
                List<string> onlyfourlist = new List<string>();
                foreach (ModelSet ms in modelsets)
                    if (ms.Group.Length > 0) onlyfourlist.Add(ms.Name + " (group: " + ms.Group + ")");
                    else onlyfourlist.Add(ms.Name);
                Modelset_Selection ms1 = new Modelset_Selection();
                ms1.list = onlyfourlist.OrderBy(f => f).ToList();
                ms1.list.Insert(0, "create a new model set");
                ms1.Machine.Focus();
                ms1.display();
                if (ms1.ShowDialog() == true)
                {
                    if (ms1.index == 0)
                    {
                        // The Question window is shared by several dialogs, so here its controls
                        // are shown, hidden and relabelled for name, description and group input.
                        // Rows r03 and r05 get zero height to hide them.
                        Question wind = new Question();
                        wind.Title = "Enter details for new model set?";
                        wind.SkipLbL.Visibility = Visibility.Visible;
                        wind.SkipLbL.Content = "Name";
                        wind.mySkip.Visibility = Visibility.Collapsed;
                        wind.myName.Visibility = Visibility.Visible;
                        wind.myName.Focus();
                        wind.StartLbL.Content = "Description:";
                        wind.myStart.Visibility = Visibility.Collapsed;
                        wind.myID.Visibility = Visibility.Visible;
                        wind.GroupLbL.Content = "Group:";
                        wind.GroupLbL.Visibility = Visibility.Visible;
                        wind.myGroup.Visibility = Visibility.Collapsed;
                        wind.myGroups.Visibility = Visibility.Visible;
                        // The group choices are an empty entry plus every trimmed group already in
                        // use. The set drops duplicates, and SelectedIndex 0 is meant to start the
                        // choice on no group.
                        HashSet<string> hs = new HashSet<string>();
                        hs.Add("");
                        for (int i = 0; i < modelsets.Count; i++)
                            hs.Add(modelsets.ElementAt(i).Group.Trim());
                        wind.myGroups.ItemsSource = hs;
                        wind.myGroups.SelectedIndex = 0;
                        wind.r03.Height = new System.Windows.GridLength(0.0);
                        wind.r05.Height = new System.Windows.GridLength(0.0);
                        wind.c0.Width = new System.Windows.GridLength(150.0);
                        wind.Width = 410;
                        wind.ListLbL.Visibility = Visibility.Visible;
                        wind.ListLbL.Content = "Model sets in project:";
                        wind.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        wind.myListSC.Visibility = Visibility.Visible;
                        wind.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        wind.checkname = true;
                        // Lists the names of the existing model sets as borderless
                        // read-only-looking text boxes, so the user can see which names are taken.
                        wind.myList.Children.Clear();
                        for (int i = 0; i < (project.modelsets.Count); i++)
                            wind.myList.Children.Add(new TextBox() { Text = project.modelsets.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        wind.myName.Focus();
                        if (wind.ShowDialog() == true)
                        {
                            ModelSet modelset = new ModelSet();
                            modelset.Name = wind.myName.Text;
                            modelset.Description = wind.myID.Text;
                            modelset.Group = wind.myGroups.Text;
                            // The new set's creation time is the local clock time when the dialog
                            // was confirmed.
                            modelset.Created = DateTime.Now;
                            for (int i = 0; i < selectedModels.Count; i++)
                            {
                                // The master-number check runs only when Nc is positive and Mn is
                                // not "different". Answering No returns before modelsets.Add, so
                                // the new set and any models already attached to it are dropped.
                                if (modelset.Mn != "different" && modelset.Nc > 0 && modelset.Mn != selectedModels.ElementAt(i).Mn)
                                {
                                    MetroDialogSettings mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                                    string outt = "Master numbers of model set '" + modelset.Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?";
                                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                                    if (res == MessageDialogResult.Negative) return;
                                }
                                modelset.mlrmodels.Add(selectedModels.ElementAt(i));
                            }
                            modelsets.Add(modelset);
                            // Reassigns ItemsSource and makes the model-set grid visible, because
                            // it may have been hidden while no set existed.
                            myProjectModelSets.ItemsSource = modelsets;
                            myProjectModelSets.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else if (ms1.index > 0)
                    {
                        // The group suffix is removed to get back the bare name. For example,
                        // "Alpha (group: QC)" becomes "Alpha". The > 0 test leaves a name that
                        // starts with " (group:" unchanged.
                        string inn = ms1.list[ms1.index];
                        if (inn.LastIndexOf(" (group:") > 0) inn = inn.Substring(0, inn.LastIndexOf(" (group:")).Trim();
                        int pos = 0;
                        // pos starts at 0 and ends at the last set whose name equals the stripped
                        // entry.
                        for (int i = 0; i < modelsets.Count; i++) if (modelsets[i].Name == inn) pos = i;
                        for (int i = 0; i < selectedModels.Count; i++)
                        {
                            // A null mlrmodels collection is replaced by an empty one before it is
                            // counted or searched below.
                            if (modelsets.ElementAt(pos).mlrmodels == null) modelsets.ElementAt(pos).mlrmodels = new ObservableCollection<MLRModel>();
                            // A set with no models of any kind accepts any master number, so no
                            // warning is shown. Otherwise a mismatch with a set whose Mn is not
                            // "different" asks the user.
                            if (modelsets.ElementAt(pos).models.Count == 0 &&
                                modelsets.ElementAt(pos).localmodels.Count == 0 &&
                                modelsets.ElementAt(pos).mlrmodels.Count == 0 &&
                                modelsets.ElementAt(pos).svmmodels.Count == 0 &&
                                modelsets.ElementAt(pos).annmodels.Count == 0 &&
                                modelsets.ElementAt(pos).pcamodels.Count == 0) // okay
                            { }
                            else if (modelsets.ElementAt(pos).Mn != "different" && modelsets.ElementAt(pos).Mn != selectedModels.ElementAt(i).Mn)
                            {
                                // The dialog defaults to No, and answering No returns at once.
                                // Models from earlier in this loop that were already added stay in
                                // the set.
                                if (MessageBox.Show("Master numbers of model set '" + modelsets.ElementAt(pos).Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No) return;
                            }
                            // Duplicates are detected by UID, not by object reference or name. A
                            // model already in the set is reported instead of being added again.
                            bool found = false;
                            for (int ii = 0; ii < modelsets.ElementAt(pos).mlrmodels.Count; ii++)
                                if (modelsets.ElementAt(pos).mlrmodels[ii].UID == selectedModels[i].UID) found = true;
                            if (found == false) modelsets.ElementAt(pos).mlrmodels.Add(selectedModels.ElementAt(i)); else OnWarning("MLR model '" + selectedModels.ElementAt(i).Name + "' already part of model set '" + modelsets.ElementAt(pos).Name + "'.\nOperation stopped.");
                        }
                        // Re-setting ItemsSource makes the grid show the changed set contents.
                        myProjectModelSets.ItemsSource = modelsets;
                    }
                }
                else OnInformation("No model set selected.");
            }
            else OnInformation("No MLR model selected.");
        }
        /// <summary>
        /// Copy selected MLR models.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnMLRModelCopy(object sender, EventArgs e)
        {
            // The event handler forwards to the parameterless overload, so the copy can also be
            // started from code.
            OnMLRModelCopy();
        }
        /// <summary>
        /// Appends one clone of each selected model to mlrmodels. Each clone is renamed with a "
        /// (Copy)" suffix and given a new UID.
        /// </summary>
        private void OnMLRModelCopy()
        {
            ObservableCollection<MLRModel> selectedModels = new ObservableCollection<MLRModel>();
            if (myProjectMLRs.SelectedItem is MLRModel)
            {
                foreach (MLRModel item in myProjectMLRs.SelectedItems)
                    selectedModels.Add(item);
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    // Each clone is made with Accord's serializer, then changed through its
                    // position as the last item of mlrmodels.
                    mlrmodels.Add(Accord.IO.Serializer.DeepClone(selectedModels.ElementAt(i)));
                    // The rename comes before the UID line, so the new UID contains the " (Copy)"
                    // name. The UID is a "yyyyMMdd-HHmmss-" timestamp, then the new name, a dash
                    // and key[1].
                    mlrmodels.ElementAt(mlrmodels.Count - 1).Name = mlrmodels.ElementAt(mlrmodels.Count - 1).Name + " (Copy)";
                    mlrmodels.ElementAt(mlrmodels.Count - 1).UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + mlrmodels.ElementAt(mlrmodels.Count - 1).Name + "-" + key[1];
                }
            }
            else OnInformation("No MLR model selected.");
        }
        /// <summary>
        /// Edits name, description, group and unit of exactly one selected MLR model in the shared
        /// Question window. With more than one model selected, only a warning is shown.
        /// </summary>
        private void OnMLRModelRename(object sender, EventArgs e)
        {
            if (myProjectMLRs.SelectedItem is MLRModel)
            {
                if (myProjectMLRs.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one MLR model to rename.");
                }
                else
                {
                    // The count check above leaves at most one item, so this loop runs once.
                    foreach (MLRModel item in myProjectMLRs.SelectedItems)
                    {
                        Question wind = new Question();
                        wind.SkipLbL.Content = "Name:";
                        wind.mySkip.Visibility = Visibility.Collapsed;
                        wind.myName.Visibility = Visibility.Visible;
                        wind.myName.Text = item.Name;
                        wind.StartLbL.Content = "Description:";
                        wind.myStart.Visibility = Visibility.Collapsed;
                        wind.myID.Visibility = Visibility.Visible;
                        wind.myID.Text = item.Description;
                        wind.GroupLbL.Visibility = Visibility.Visible;
                        wind.myGroup.Visibility = Visibility.Visible;
                        wind.myGroup.Text = item.Group;

                        // Row r03 is given 30 units of height to show the unit field, while r04
                        // and r05 are hidden. The window is sized to 410 by 210 to fit these
                        // fields.
                        wind.r03.Height = new System.Windows.GridLength(30.0);
                        wind.CCLbL.Content = "Unit:";
                        wind.CCLbL.Visibility = Visibility.Visible;
                        wind.myUnit.Visibility = Visibility.Visible;
                        wind.myUnit.Text = item.Unit;
                        wind.r04.Height = new System.Windows.GridLength(0.0);

                        wind.r05.Height = new System.Windows.GridLength(0.0);
                        wind.c0.Width = new System.Windows.GridLength(150.0);
                        wind.Width = 410;
                        wind.Height = 210;
                        wind.Title = "Rename model";
                        if (wind.ShowDialog() == true)
                        {
                            // All four fields are overwritten from the dialog, even if the user
                            // did not change them. Cancelling leaves the model unchanged.
                            item.Name = wind.myName.Text;
                            item.Description = wind.myID.Text;
                            item.Group = wind.myGroup.Text;
                            item.Unit = wind.myUnit.Text;
                        }
                        else
                        {
                            OnInformation("Renaming aborted.");
                        }
                    }
                    // Redraws the grid so the edited values are shown.
                    myProjectMLRs.Items.Refresh();
                }
            }
            else OnInformation("No MLR model selected.");
        }

        /// <summary>
        /// Model deletion.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnMLRModelRemove(object sender, EventArgs e)
        {
            OnMLRModelRemove();
        }
        /// <summary>
        /// Removes selected MLR models from mlrmodels after confirmation, closes any tab showing
        /// them and logs each removal in history. A model used by any model set stops the whole
        /// loop.
        /// </summary>
        private async void OnMLRModelRemove()
        {
            // Set when the user picks "All selected models". After that, every later model in the
            // selection is removed without another dialog.
            bool flag_all = false;
            ObservableCollection<MLRModel> selectedModels = new ObservableCollection<MLRModel>();
            if (myProjectMLRs.SelectedItem is MLRModel)
            {
                foreach (MLRModel item in myProjectMLRs.SelectedItems)
                    selectedModels.Add(item);
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    // can not delete models used in modelset
                    bool flag_used = false;
                    // A model counts as used if its UID appears in any model set's mlrmodels.
                    for (int ii = 0; ii < modelsets.Count; ii++)
                        for (int ij = 0; ij < modelsets.ElementAt(ii).mlrmodels.Count; ij++)
                            if (selectedModels.ElementAt(i).UID == modelsets.ElementAt(ii).mlrmodels.ElementAt(ij).UID) flag_used = true;
                    if (flag_used == true)
                    {
                        // The break ends the whole loop, so models later in the selection are not
                        // removed. Models removed before this point stay removed.
                        if (selectedModels.Count > 1) { OnWarning("Model '" + selectedModels.ElementAt(i).Name + "' is (or more models are) included in at least one modelset.\n\n Therefore it cannot be removed from the project."); break; }
                        else { OnWarning("Model '" + selectedModels.ElementAt(i).Name + "' is included in at least one modelset.\n\n Therefore it cannot be removed from the project."); break; }
                    }
                    if (flag_all == true)
                    {
                        MLRModel modelToDelete = selectedModels.ElementAt(i);
                        // Tabs are visited from last to first, so closing one does not shift the
                        // indices of tabs not yet visited. l_mlrUID is indexed by tab position,
                        // and each entry holds the UIDs for that tab.
                        for (int ii = TabControl_MLRs.Items.Count; ii > 0; ii--) // cycle through tabcontrol items = all loaded models (they are numbered ...)
                        {
                            for (int ij = l_mlrUID[ii - 1].Length; ij > 0; ij--) // compare model tab name with model to be deleted -> first tab = 0 
                            {
                                if (l_mlrUID[ii - 1][ij - 1] == modelToDelete.UID)
                                {
                                    // The matching tab is made the selected one before
                                    // OnTabThisClose is called with null arguments. The inner
                                    // break stops the search in this tab's UIDs after one match.
                                    TabItem tab0 = (TabItem)TabControl_MLRs.Items.GetItemAt(ii - 1);
                                    tab0.IsSelected = true;
                                    OnTabThisClose(null, null);
                                    break;
                                }
                            }
                        }
                        // The model leaves mlrmodels only after its tabs have been handled, and
                        // the history entry is written last.
                        mlrmodels.Remove(modelToDelete);
                        Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed MLR model " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                        history.Add(msg);
                    }
                    else
                    {
                        MetroDialogSettings mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                        MessageDialogStyle myStyle = MessageDialogStyle.AffirmativeAndNegative;
                        // With several models selected, the dialog adds "All selected models"
                        // (FirstAuxiliary) and "Cancel" (SecondAuxiliary). With one model, only
                        // Yes and No are offered.
                        if (selectedModels.Count > 1) { mySettings.FirstAuxiliaryButtonText = "All selected models"; mySettings.SecondAuxiliaryButtonText = "Cancel"; myStyle = MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary; }
                        string outt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";

                        MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "MLR model " + selectedModels.ElementAt(i).Name, outt, myStyle, mySettings);
                        // Yes and "All selected models" both remove the current model. No skips
                        // only this model and goes on with the next.
                        if (res == MessageDialogResult.Affirmative || res == MessageDialogResult.FirstAuxiliary)
                        {
                            MLRModel modelToDelete = selectedModels.ElementAt(i);
                            for (int ii = TabControl_MLRs.Items.Count; ii > 0; ii--) // cycle through tabcontrol items = all loaded models (they are numbered ...)
                            {
                                for (int ij = l_mlrUID[ii - 1].Length; ij > 0; ij--) // compare model tab name with model to be deleted -> first tab = 0 
                                {
                                    if (l_mlrUID[ii - 1][ij - 1] == modelToDelete.UID)
                                    {
                                        TabItem tab0 = (TabItem)TabControl_MLRs.Items.GetItemAt(ii - 1);
                                        tab0.IsSelected = true;
                                        OnTabThisClose(null, null);
                                        break;
                                    }
                                }
                            }
                            mlrmodels.Remove(modelToDelete);
                            Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed MLR model " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                            history.Add(msg);
                        }
                        // FirstAuxiliary switches the later models to the no-prompt branch.
                        // SecondAuxiliary stops the loop, and models already removed stay removed.
                        if (res == MessageDialogResult.FirstAuxiliary) { flag_all = true; }
                        else if (res == MessageDialogResult.SecondAuxiliary) return;
                    }
                }
            }
            else OnInformation("No MLR model selected.");
        }

        private void OnMLRModelUnselect1(object sender, EventArgs e)
        {
            OnMLRModelUnselect1();
        }
        /// <summary>
        /// Clears the selection in the project MLR grid. Any exception is written to the error log
        /// with its stack trace instead of being shown to the user.
        /// </summary>
        private void OnMLRModelUnselect1()
        {
            try
            {
                myProjectMLRs.UnselectAll();
            }
            catch (Exception ex)
            {
                string messageBoxText = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(messageBoxText);
            }
        }
        private void OnMLRModelEdit(object sender, EventArgs e)
        {
            OnMLRModelEdit();
        }
        /// <summary>
        /// Moves keyboard focus to the column-1 cell of the selected row. GetCellContent returns
        /// null for a row that is not realized, and the null-conditional check then does nothing.
        /// </summary>
        private void OnMLRModelEdit()
        {
            ObservableCollection<MLRModel> selectedModels = new ObservableCollection<MLRModel>();
            if (myProjectMLRs.SelectedItem is MLRModel)
            {
                var cell = myProjectMLRs.Columns[1].GetCellContent(myProjectMLRs.SelectedItem);
                var nam = cell?.Parent as DataGridCell;
                if (nam != null)
                {
                    nam.Focus();
                }
            }
        }
        /// <summary>
        /// Moves each selected model one place up in the list bound to myMLRModelList. With A, B, C
        /// and B, C selected in that order, B goes to index 0, then C goes from 2 to 1, giving B,
        /// C, A.
        /// </summary>
        private void OnMLRModelMoveUp(object sender, EventArgs e)
        {
            ObservableCollection<MLRModel> selectedModels = new ObservableCollection<MLRModel>();
            foreach (MLRModel item in myMLRModelList.SelectedItems)
                selectedModels.Add(item);
            for (int i = 0; i < selectedModels.Count; i++)
            { 
                // After Move(ii, ii-1) the item sits behind the loop index, so the same item is
                // not found and moved again in this pass.
                for (int ii = 0; ii < (myMLRModelList.ItemsSource as ObservableCollection<MLRModel>).Count; ii++) if (selectedModels[i] == (myMLRModelList.ItemsSource as ObservableCollection<MLRModel>)[ii])
                    {
                        // A selected model already at index 0 ends the whole operation. Models
                        // moved earlier in the loop keep their new places.
                        if (ii == 0) { OnInformation("Model " + selectedModels[i].Name + " is already at top of the PLS models."); return; }
                        else (myMLRModelList.ItemsSource as ObservableCollection<MLRModel>).Move(ii, ii-1);
                    }
            }
        }

        /// <summary>
        /// The mirror of move up. Both the selection and the list are walked from the end, so an
        /// item moved to ii+1 is not met again as ii decreases.
        /// </summary>
        private void OnMLRModelMoveDown(object sender, EventArgs e)
        {
            ObservableCollection<MLRModel> selectedModels = new ObservableCollection<MLRModel>();
            foreach (MLRModel item in myMLRModelList.SelectedItems)
                selectedModels.Add(item);
            for (int i = selectedModels.Count - 1; i > -1; i--)
            {
                for (int ii = (myMLRModelList.ItemsSource as ObservableCollection<MLRModel>).Count - 1; ii > -1; ii--) if (selectedModels[i] == (myMLRModelList.ItemsSource as ObservableCollection<MLRModel>)[ii])
                    {
                        // A selected model in the last position ends the operation with a message.
                        // Earlier moves are kept.
                        if (ii == (myMLRModelList.ItemsSource as ObservableCollection<MLRModel>).Count - 1)
                        { OnInformation("Model " + selectedModels[i].Name + " is already at the end of the MLR models."); return; }
                        else (myMLRModelList.ItemsSource as ObservableCollection<MLRModel>).Move(ii, ii + 1);
                    }
            }
        }

        /// <summary>
        /// Asks, for each selected model, for a bias offset and a slope factor in a BSQuestion
        /// window. The current values are shown in myID2 and myGroup2, and the entered changes are
        /// applied on top of them.
        /// </summary>
        private void OnMLRModelCorrection(object sender, EventArgs e)
        {
            ObservableCollection<MLRModel> selectedModels = new ObservableCollection<MLRModel>();
            foreach (MLRModel item in myMLRModelList.SelectedItems)
                selectedModels.Add(item);
            for (int i = 0; i < selectedModels.Count; i++)
            {
                // do the bias and slope correction for the selected mlr models
                BSQuestion wind = new BSQuestion();
                wind.Title = "Enter bias and slope adjustments";
                wind.SkipLbL.Content = "Model:";
                wind.StartLbL.Content = selectedModels[i].Name;
                wind.myID2.Text = selectedModels[i].Bias_adjustment.ToString("0.000");
                wind.myStart.StringFormat = "N3";
                // Bias steps are limited to ±100000 in steps of 0.1, and the slope factor to ±100
                // in steps of 0.05. Both are shown with three decimals.
                wind.myStart.Minimum = -100000;
                wind.myStart.Maximum = 100000;
                wind.myStart.Interval = 0.1;
                wind.myGroup2.Text = selectedModels[i].Slope_adjustment.ToString("0.000");
                wind.myEnd.StringFormat = "N3";
                wind.myEnd.Minimum = -100;
                wind.myEnd.Maximum = 100;
                wind.myEnd.Interval = 0.05;
                // A factor of 1 means no slope change, and the check below skips logging in that
                // case.
                wind.myEnd.Value = 1;
                if (wind.ShowDialog() == true)
                {
                    // The bias is added. For example, a bias of 0.2 with 0.05 entered becomes
                    // 0.25. A value of 0 leaves the bias, Validated and history untouched.
                    if (wind.myStart.Value.Value != 0)
                    {
                        selectedModels[i].Bias_adjustment += (double)wind.myStart.Value.Value;
                        selectedModels[i].Validated = "";
                        Message msg = new Message(selectedModels[i].Name, selectedModels[i].UID, "", "bias correction for " + selectedModels[i].Name + " changed by " + wind.myStart.Value.Value.ToString() + " to " + selectedModels[i].Bias_adjustment.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(msg);
                    }
                    if (wind.myEnd.Value.Value != 1)
                    {
                        // The slope is multiplied, so changes stack. For example, a slope of 1.1
                        // with 0.9 entered becomes 0.99. Each change clears Validated and adds its
                        // own history entry.
                        selectedModels[i].Slope_adjustment *= (double)wind.myEnd.Value.Value;
                        selectedModels[i].Validated = "";
                        Message msg = new Message(selectedModels[i].Name, selectedModels[i].UID, "", "slope correction for " + selectedModels[i].Name + " changed by " + wind.myEnd.Value.Value.ToString() + " to " + selectedModels[i].Slope_adjustment.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(msg);
                    }
                }

            }
        }
            
        /// <summary>
        /// Copies a separator-delimited table of every model in myMLRModelList, not just the
        /// selected ones, to the clipboard. Values are rounded to three decimals, and the Factor
        /// column is written as its ToString text.
        /// </summary>
        private void OnMLRModelOut(object sender, EventArgs e)
        {
            Clipboard.Clear();
            string sta = "";
            ObservableCollection<MLRModel> mas = (ObservableCollection<MLRModel>)myMLRModelList.ItemsSource;
            // The header has ten columns in the same order as the values written per model below.
            sta += "Name " + separator + " Unit " + separator + " n " + separator + " Mean " + separator + " Min " + separator + " Max ";
            sta += separator + " SD " + separator + " SEC " + separator + " R2_c " + separator + " Terms\n";
            for (int i = 0; i < mas.Count; i++)
                {
                sta += mas[i].Name + " " + separator + " " + mas[i].Unit + " " + separator + " " + mas[i].Ns.ToString() + " " + separator + " " + Math.Round(mas[i].Mean,3).ToString("0.000");
                sta += " " + separator + " " + Math.Round(mas[i].Min, 3).ToString("0.000") + " " + separator + " " + Math.Round(mas[i].Max, 3).ToString("0.000") + " " + separator + " " + Math.Round(mas[i].Sd, 3).ToString("0.000");
                sta += " " + separator + " " + Math.Round(mas[i].Sec, 3).ToString("0.000") + " " + separator + " " + Math.Round(mas[i].R2c, 3).ToString("0.000");
                sta += " " + separator + " " + mas[i].Factor.ToString() + "\n";
                }
            Clipboard.SetDataObject(sta);
            OnInformation("Saving model data to clipboard finished.");
        }
        /// <summary>
        /// Copies the intercept B0 and one row per term for the selected model. With no model
        /// selected, nothing is copied.
        /// </summary>
        private void OnMLRModelBOut(object sender, EventArgs e)
        {
            // Returns early with a message if nothing is selected.
            if (!(myMLRModelList.SelectedItem is MLRModel)) { OnInformation("No MLR model selected."); return; }
            Clipboard.Clear();
            MLRModel mm = myMLRModelList.SelectedItem as MLRModel;
            // The B0 row is joined without the spaces that surround the separator in the other
            // rows. Term rows are numbered from 1.
            string sta = "Ter " + separator + " b Vector " + separator + " datapoint " + separator + " Wavelength [nm] " + separator + " F" + "\nB0";
            sta += separator + mm.B0.ToString();
            for (int i = 0; i < mm.terms.Count; i++)
                sta += "\n" + (i+1).ToString() + " " + separator + " " + mm.terms[i].B.ToString() + " " + separator + " " + mm.terms[i].Dp.ToString() + " " + separator + " " + mm.terms[i].Wl.ToString() + " " + separator + " " + mm.terms[i].F.ToString();
            Clipboard.SetDataObject(sta);
            OnInformation("Saving b vector to clipboard finished.");
        }
        /// <summary>
        /// Writes the selected model's intercept and terms to a new workbook named with a
        /// yyyyMMdd-HHmmss timestamp in pathname, then starts the file with Process.Start.
        /// </summary>
        private void OnMLRModelBOutExcel(object sender, EventArgs e)
        {
            if (!(myMLRModelList.SelectedItem is MLRModel)) { OnInformation("No MLR model selected."); return; }
            DateTime zt = DateTime.Now;
            XLSXfilename = pathname + "\\MLR_Model__" + String.Format("{0:yyyyMMdd-HHmmss}", zt) + ".xlsx";
            FileInfo xf = new FileInfo(XLSXfilename);
            var workbook = new ClosedXML.Excel.XLWorkbook();
            var ws = workbook.Worksheets.Add("b vector");
            ws.Cell(1, 1).Value = "Term";
            ws.Cell(1, 2).Value = "b vector";
            ws.Cell(1, 3).Value = "data point";
            ws.Cell(1, 4).Value = "Wavelength";
            ws.Cell(1, 5).Value = "F";
            MLRModel mm = myMLRModelList.SelectedItem as MLRModel;
            string sta = "Term" + separator + "b Vector" + separator + "datapoint" + separator + "Wavelength [nm]" + separator + "F" + "\nB0";
            // Row 1 holds the headers and row 2 holds B0. Term i goes to row i+3, so the first
            // term (i=0) lands in row 3 labelled 1.
            ws.Cell(2, 1).Value = "B0";
            ws.Cell(2, 2).Value = mm.B0;
            for (int i = 0; i < mm.terms.Count; i++)
            {
                ws.Cell(i + 3, 1).Value = i + 1;
                ws.Cell(i + 3, 2).Value = mm.terms[i].B;
                ws.Cell(i + 3, 3).Value = mm.terms[i].Dp;
                ws.Cell(i + 3, 4).Value = mm.terms[i].Wl;
                ws.Cell(i + 3, 5).Value = mm.terms[i].F;
            }
            HourGlassMessageBox ht = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
            // If SaveWorkbook returns false, the method returns before the hourglass window is
            // closed and before the file is opened.
            if (!SaveWorkbook(workbook, XLSXfilename, ht)) return;
            ht.Close();
            System.Diagnostics.Process.Start(XLSXfilename);
        }

        #endregion Methods
    }
}
