/*
 * Adds selected PLS models to new or existing model sets, and renames, copies, removes, reorders
 * and exports PLS models for the main window. The handlers read the selection from the
 * myProjectModels or myModelData grids and change the shared collections plsmodels and modelsets.
 * They ask the user through the Question dialog, the Modelset_Selection list, MessageBox or
 * MahApps dialogs. Removal first checks whether any LOCAL, SVM or ANN model refers to a PLS
 * model's UID, or whether any model set lists that UID. It closes tabs that show the model and
 * writes an entry to history. Export builds a separator-delimited table of model statistics and
 * puts it on the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics.LinearAlgebra;
using Accord.IO;
using ClosedXML.Excel;
using Alligator;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Puts the PLS models selected in myProjectModels into a model set the user picks from a
        /// list, or into a new set built from the details the user enters. The method returns
        /// before any dialog if no selected model has a key or UID. A master-number mismatch that
        /// the user declines stops the whole operation.
        /// </summary>
        private void OnPLSModelAdd()
        {
            ObservableCollection<PLSModel> selectedModels = new ObservableCollection<PLSModel>();

            // Both SelectedItem and CurrentItem must be PLS models, so a selection whose anchor
            // row is some other model type is reported as "No PLS model selected".
            if (myProjectModels.SelectedItem is PLSModel && myProjectModels.CurrentItem is PLSModel) {
                foreach (PLSModel data in myProjectModels.SelectedItems.OfType<PLSModel>())
                {
                    // A model is accepted when key or UID is set. Only a model with both null is
                    // rejected, and each rejected model gets its own message.
                    if (data.key != null || data.UID != null) selectedModels.Add(data);
                    else OnInformation("From ISI imported models (" + data.Name + ") cannot be added to a model set.");
                }

                // Nothing is left to add, and the user has already been told about each rejected
                // model, so the method returns without a further message.
                if (selectedModels.Count == 0) return;

                List<String> names = new List<String>();
                // Labels carry the group when it is non-empty, e.g. a set "Wheat" in group
                // "Cereals" shows as "Wheat (group: Cereals)". This suffix is stripped again when
                // the choice is read back.
                foreach (ModelSet tempModel in modelsets)
                {
                    if (tempModel.Group.Length > 0) names.Add(tempModel.Name +  " (group: " + tempModel.Group + ")");
                    else names.Add(tempModel.Name);
                }
   
                var m_Machinelist = new Modelset_Selection();
                // Labels are sorted alphabetically and "create a new model set" is put at index 0.
                // The dialog's index therefore points into this sorted list and not into
                // modelsets.
                m_Machinelist.list = names.OrderBy(f => f).ToList();
                m_Machinelist.list.Insert(0, "create a new model set");
                m_Machinelist.Machine.Focus();
                m_Machinelist.display();

                if (m_Machinelist.ShowDialog() == true)
                {
                    // Index 0 is the inserted "create a new model set" entry. Any index above 0
                    // names an existing set.
                    if (m_Machinelist.index == 0)
                    {
                        // The general-purpose Question dialog is reconfigured here. The Name,
                        // Description and Group rows are shown with a group combo box, and the
                        // rows r03 and r05 are collapsed.
                        Question question = new Question();
                        question.Title = "Enter details for new model set?";
                        question.SkipLbL.Visibility = System.Windows.Visibility.Visible;
                        question.SkipLbL.Content = "Name:";
                        question.mySkip.Visibility = System.Windows.Visibility.Hidden;
                        question.myName.Visibility = System.Windows.Visibility.Visible;
                        question.myName.Focus();
                        
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = System.Windows.Visibility.Hidden;
                        question.myID.Visibility = System.Windows.Visibility.Visible;

                        question.GroupLbL.Content = "Group:";
                        question.GroupLbL.Visibility = System.Windows.Visibility.Visible;
                        question.myGroup.Visibility = System.Windows.Visibility.Hidden;
                        question.myGroups.Visibility = System.Windows.Visibility.Visible;
                        
                        // The HashSet removes duplicate groups. The empty string is added first so
                        // that "no group" is offered and is preselected by SelectedIndex 0.
                        HashSet<string> groups = new HashSet<string>();

                        groups.Add("");
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            // Trimming makes "A" and "A " count as one group.
                            groups.Add(modelsets.ElementAt(i).Group.Trim());
                        }
                        question.myGroups.ItemsSource = groups;
                        question.myGroups.SelectedIndex = 0;
                        
                        question.r03.Height = new GridLength(0);
                        question.r05.Height = new GridLength(0);
                        question.c0.Width = new GridLength(150);
                        question.Width = 410;

                        question.ListLbL.Visibility = System.Windows.Visibility.Visible;
                        question.ListLbL.Content = "Model sets in project:";
                        question.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        question.myListSC.Visibility = System.Windows.Visibility.Visible;
                        question.myListSC.Margin = new Thickness(0, 10, 5, 5);

                        question.checkname = true;

                        // The names of the sets already in the project are listed as
                        // read-only-looking text boxes, so the user can see them while typing a
                        // new name.
                        question.myList.Children.Clear();
                        for (int i = 0; i < project.modelsets.Count; i++)
                        {
                            question.myList.Children.Add(new TextBox { Text = project.modelsets.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }

                        question.myName.Focus();
                        
                        if (question.ShowDialog() == true)
                        {
                            // The new set is added to modelsets only after every model has passed
                            // the master-number check. If the user answers No, the return leaves
                            // the project unchanged.
                            ModelSet myModelSet = new ModelSet();
                            myModelSet.Name = question.myName.Text;
                            myModelSet.Description = question.myID.Text;
                            myModelSet.Group = question.myGroups.Text;
                            myModelSet.Created = DateTime.Now;
                            for (int i = 0; i < selectedModels.Count; i++)
                            {
                                // The prompt appears only when Mn is not "different", Nc is above
                                // zero and Mn differs from the model's Mn, all read from the set
                                // being filled.
                                if (myModelSet.Mn != "different" && myModelSet.Nc > 0 && myModelSet.Mn != selectedModels.ElementAt(i).Mn)
                                {
                                    if (MessageBox.Show("Master numbers of model set '" + myModelSet.Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return;
                                }
                                myModelSet.models.Add(selectedModels.ElementAt(i));
                            }
                            modelsets.Add(myModelSet);
                            // ItemsSource is assigned again and the set grid is made visible,
                            // which also covers a project that had no model sets before.
                            myProjectModelSets.ItemsSource = modelsets;
                            myProjectModelSets.Visibility = Visibility.Visible;
                        }
                    }
                    else if (m_Machinelist.index > 0)
                    {
                        // The "(group: …)" suffix is cut off at its last occurrence. For example,
                        // "Wheat (group: Cereals)" becomes "Wheat" and is then looked up by name.
                        string item = m_Machinelist.list[m_Machinelist.index];
                        if (item.LastIndexOf(" (group:") > 0) item = item.Substring(0, item.LastIndexOf(" (group:")).Trim();
                        // The loop keeps the last set whose name equals item. If no name matches,
                        // i1 stays 0 and the first set in modelsets is used.
                        int i1 = 0;
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            if (modelsets[i].Name == item) i1 = i;
                        }
                        for (int i = 0; i < selectedModels.Count; i++)
                        {
                            // A set with no models in any of its six lists takes any model without
                            // a master-number check.
                            if (modelsets.ElementAt(i1).models.Count == 0
                                && modelsets.ElementAt(i1).localmodels.Count == 0
                                && modelsets.ElementAt(i1).mlrmodels.Count == 0
                                && modelsets.ElementAt(i1).svmmodels.Count == 0
                                && modelsets.ElementAt(i1).annmodels.Count == 0
                                && modelsets.ElementAt(i1).pcamodels.Count == 0) { }
                            else if (modelsets.ElementAt(i1).Mn != "different" && modelsets.ElementAt(i1).Mn != selectedModels.ElementAt(i).Mn)
                            {
                                // Answering No returns at once. Models added to the existing set
                                // in earlier iterations stay in it.
                                if (MessageBox.Show("Master numbers of model set '" + modelsets.ElementAt(i1).Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return;
                            }
                            // A duplicate is detected by comparing UIDs with the models already in
                            // the set. Such a model is not added, a warning is shown, and the loop
                            // goes on to the next selected model.
                            bool ok = false;
                            for (int j = 0; j < modelsets.ElementAt(i1).models.Count; j++)
                            {
                                if (modelsets.ElementAt(i1).models[j].UID == selectedModels[i].UID) ok = true;
                            }
                            if (!ok) modelsets.ElementAt(i1).models.Add(selectedModels.ElementAt(i)); else OnWarning("PLS model '" + selectedModels.ElementAt(i).Name + "' already part of model set '" + modelsets.ElementAt(i1).Name + "'.\nOperation stopped.");
                        }
                        myProjectModelSets.ItemsSource = modelsets;
                    }
                }
                else OnInformation("No model set selected.");
            }
            else OnInformation("No PLS model selected.");
        }

        /// <summary>
        /// Creates a new model set from the given models, with a name and description taken from
        /// the name argument. Unlike OnPLSModelAdd, it offers no choice of an existing set and does
        /// not filter the models by key or UID.
        /// </summary>
        private void OnPLSModelAdd2(string name, ObservableCollection<PLSModel> selectedModels)
        {
            if (myProjectModels.SelectedItem is PLSModel)
            {
                Question question = new Question();
                question.Title = "Enter details for new model set?";
                question.SkipLbL.Visibility = System.Windows.Visibility.Visible;
                question.SkipLbL.Content = "Name";
                question.mySkip.Visibility = System.Windows.Visibility.Hidden;
                question.myName.Visibility = System.Windows.Visibility.Visible;
                // The text after the last backslash becomes the default set name, e.g.
                // "Models\Wheat" gives "Wheat". With no backslash, LastIndexOf is -1 and the whole
                // string is used.
                question.myName.Text = name.Substring(name.LastIndexOf("\\") + 1);
                question.myName.Focus();

                question.StartLbL.Content = "Description:";
                question.myStart.Visibility = System.Windows.Visibility.Hidden;
                question.myID.Visibility = System.Windows.Visibility.Visible;
                // The text before the last backslash becomes the description, e.g. "Models\Wheat"
                // gives "Models". The name must contain a backslash, because with none this
                // Substring gets length -1 and throws.
                question.myID.Text = name.Substring(0, name.LastIndexOf("\\"));

                question.GroupLbL.Content = "Group:";
                question.GroupLbL.Visibility = System.Windows.Visibility.Visible;
                question.myGroup.Visibility = System.Windows.Visibility.Hidden;
                question.myGroups.Visibility = System.Windows.Visibility.Visible;
                
                HashSet<string> groups = new HashSet<string>();

                // As in OnPLSModelAdd, an empty group is offered first and existing groups are
                // trimmed and deduplicated.
                groups.Add("");
                for (int i = 0; i < modelsets.Count; i++)
                {
                    groups.Add(modelsets.ElementAt(i).Group.Trim());
                }
                question.myGroups.ItemsSource = groups;
                question.myGroups.SelectedIndex = 0;
                
                question.r03.Height = new GridLength(0);
                question.r05.Height = new GridLength(0);
                question.c0.Width = new GridLength(150);
                question.Width = 410;

                question.ListLbL.Visibility = System.Windows.Visibility.Visible;
                question.ListLbL.Content = "Model sets in project:";
                question.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                question.myListSC.Visibility = System.Windows.Visibility.Visible;
                question.myListSC.Margin = new Thickness(0, 10, 5, 5);

                question.checkname = true;

                question.myList.Children.Clear();
                for (int i = 0; i < project.modelsets.Count; i++)
                {
                    question.myList.Children.Add(new TextBox { Text = project.modelsets.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                }

                question.myName.Focus();
                
                if (question.ShowDialog()==true)
                {
                    ModelSet myModelSet = new ModelSet();
                    myModelSet.Name = question.myName.Text;
                    myModelSet.Description = question.myID.Text;
                    myModelSet.Group = question.myGroups.Text;
                    myModelSet.Created = DateTime.Now;
                    for (int i = 0; i < selectedModels.Count; i++)
                    {
                        // Here the Mn of the new set is compared with every model and has no
                        // "different" or Nc guard, so any difference prompts the user.
                        if (myModelSet.Mn != selectedModels.ElementAt(i).Mn)
                        {
                            if (MessageBox.Show("Master numbers of model set '" + myModelSet.Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return;
                        }
                        myModelSet.models.Add(selectedModels.ElementAt(i));
                    }
                    // The set is added only after all models were accepted. Declining a mismatch
                    // returns before this line and leaves modelsets unchanged.
                    modelsets.Add(myModelSet);
                    myProjectModelSets.ItemsSource = modelsets;
                    myProjectModelSets.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Edits name, description, group and unit of one selected PLS model through the Question
        /// dialog. The values are written back only when the dialog is confirmed.
        /// </summary>
        private void OnPLSModelRename(object sender, EventArgs e)
        {
            if (myProjectModels.SelectedItem is PLSModel)
            {
                if (myProjectModels.SelectedItems.Count > 1)
                {
                    // The MahApps message is started without await, so the handler returns at once
                    // while the dialog is still open.
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one PLS model to rename.");
                    return;
                }
                // The check above leaves exactly one selected item, so this loop runs once.
                foreach (PLSModel data in myProjectModels.SelectedItems)
                {
                    Question question = new Question();
                    question.SkipLbL.Content = "Name:";
                    question.mySkip.Visibility = System.Windows.Visibility.Hidden;
                    question.myName.Visibility = System.Windows.Visibility.Visible;
                    question.myName.Text = data.Name;
                    
                    question.StartLbL.Content = "Description:";
                    question.myStart.Visibility = System.Windows.Visibility.Hidden;
                    question.myID.Visibility = System.Windows.Visibility.Visible;
                    question.myID.Text = data.Description;

                    question.GroupLbL.Visibility = System.Windows.Visibility.Visible;
                    question.myGroup.Visibility = System.Windows.Visibility.Visible;
                    question.myGroup.Text = data.Group;
                    
                    // Row r03 is given a height of 30 to show the Unit field, and rows r04 and r05
                    // are collapsed to 0.
                    question.r03.Height = new GridLength(30);
                    question.CCLbL.Content = "Unit:";
                    question.CCLbL.Visibility = System.Windows.Visibility.Visible;
                    question.myUnit.Visibility = System.Windows.Visibility.Visible;
                    question.myUnit.Text = data.Unit;

                    question.r04.Height = new GridLength(0);

                    question.r05.Height = new GridLength(0);
                    question.c0.Width = new GridLength(150);
                    question.Width = 410;
                    question.Height = 210;
                    question.Title = "Rename model";

                    if (question.ShowDialog() == true)
                    {
                        data.Name = question.myName.Text;
                        data.Description = question.myID.Text;
                        data.Group = question.myGroup.Text;
                        data.Unit = question.myUnit.Text;
                    }
                    else
                    {
                        OnInformation("Renaming aborted.");
                    }
                }
                // The grid is refreshed so the edited texts are shown in the rows.
                myProjectModels.Items.Refresh();
            }
            else OnInformation("No PLS model selected.");
        }

        private void OnPLSModelCopy(object sender, EventArgs e)
        {
            OnPLSModelCopy();
        }
        /// <summary>
        /// Appends a deep clone of each selected PLS model to plsmodels. The clone gets a new name
        /// and UID, so the original and the copy can be told apart by UID.
        /// </summary>
        private void OnPLSModelCopy()
        {
            ObservableCollection<PLSModel> selectedModels = new ObservableCollection<PLSModel>();
            if (myProjectModels.SelectedItem is PLSModel)
            {
                foreach (PLSModel data in myProjectModels.SelectedItems.OfType<PLSModel>())
                {
                    {
                        selectedModels.Add(data);
                    }
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    // DeepClone gives the copy its own object graph, so renaming it below does not
                    // touch the original model.
                    plsmodels.Add(Serializer.DeepClone<PLSModel>(selectedModels.ElementAt(i)));
                    plsmodels.ElementAt(plsmodels.Count - 1).Name = plsmodels.ElementAt(plsmodels.Count - 1).Name + " (Copy)";
                    // The UID is a "yyyyMMdd-HHmmss-" timestamp, then the copy's name with "
                    // (Copy)", then "-" and key[1]. A model "Protein" copied at 14:03:07 gets a
                    // UID that starts with the date, then "-140307-Protein (Copy)-".
                    plsmodels.ElementAt(plsmodels.Count - 1).UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + plsmodels.ElementAt(plsmodels.Count - 1).Name + "-" + key[1];
                }
            }
            else OnInformation("No PLS model selected.");
        }

        private void OnPLSModelRemove(object sender, EventArgs e)
        {
            OnPLSModelRemove();
        }
        /// <summary>
        /// Removes selected PLS models after checking, model by model, that nothing else refers to
        /// them. The user confirms each removal, or all of them at once, in a MahApps dialog. The
        /// first model that is still referenced stops the loop, and models handled before it stay
        /// removed.
        /// </summary>
        private async void OnPLSModelRemove()
        {
            // The flag is set when the user picks "All selected models". From then on the
            // remaining models are removed without asking.
            bool flag_all = false;
            ObservableCollection<PLSModel> selectedModels = new ObservableCollection<PLSModel>();
            if (myProjectModels.SelectedItem is PLSModel)
            {
                foreach (PLSModel data in myProjectModels.SelectedItems.OfType<PLSModel>())
                {
                    {
                        selectedModels.Add(data);
                    }
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    bool flag_used = false;
                    bool flag_included = false;
                    
                    // A LOCAL, SVM or ANN model refers to a PLS model by storing its UID in
                    // Database. Null Database values are skipped.
                    for (int ii = 0; ii < localmodels.Count; ii++)
                    {
                        if (localmodels.ElementAt(ii).Database != null && selectedModels.ElementAt(i).UID == localmodels.ElementAt(ii).Database) flag_used = true;
                    }
                    for (int ii = 0; ii < svmmodels.Count; ii++)
                    {
                        if (svmmodels.ElementAt(ii).Database != null && selectedModels.ElementAt(i).UID == svmmodels.ElementAt(ii).Database) flag_used = true;
                    }

                    for (int ii = 0; ii < annmodels.Count; ii++)
                    {
                        if (annmodels.ElementAt(ii).Database != null && selectedModels.ElementAt(i).UID == annmodels.ElementAt(ii).Database) flag_used = true;
                    }
                    
                    // Inclusion in a model set is checked by UID across every set's models list.
                    for (int ii = 0; ii < modelsets.Count; ii++)
                    {
                        for (int ij = 0; ij < modelsets.ElementAt(ii).models.Count; ij++)
                        {
                            if (selectedModels.ElementAt(i).UID == modelsets.ElementAt(ii).models.ElementAt(ij).UID) flag_included = true;
                        }
                    }

                    if (flag_used)
                    {
                        if (selectedModels.Count > 1)
                        {
                            OnWarning("PLS Model '" + selectedModels.ElementAt(i).Name + "' is (or more models are) used in at least one LOCAL, SVM or ANN model.\n\nTherefore it cannot be removed from the project.");
                            // The break ends the loop over all selected models, not just this one.
                            // Models after it are neither checked nor removed.
                            break;
                        }
                        else
                        {
                            OnWarning("PLS Model '" + selectedModels.ElementAt(i).Name + "' is used in at least one LOCAL, SVM or ANN model.\n\n Therefore it cannot be removed from the project.");
                            break;
                        }
                    }

                    if (flag_included)
                    {
                        if (selectedModels.Count > 1)
                        {
                            OnWarning("PLS Model '" + selectedModels.ElementAt(i).Name + "' is (or more models are) included in at least one modelset.\n\n Therefore it cannot be removed from the project.");
                            break;
                        }
                        else
                        {
                            OnWarning("PLS Model '" + selectedModels.ElementAt(i).Name + "' is included in at least one modelset.\n\n Therefore it cannot be removed from the project.");
                            break;
                        }
                    }

                    if (flag_all)
                    {
                        PLSModel modelToDelete = selectedModels.ElementAt(i);
                        // Tabs are scanned from last to first, and each tab's UID array in
                        // l_plsUID is read from its end. If a matching tab is closed, the lower
                        // indices still to be visited do not shift. The inner break only ends the
                        // scan of that tab.
                        for (int ii = TabControl_PLSs.Items.Count; ii > 0; ii--)
                        {
                            for (int ij = l_plsUID[ii - 1].Length; ij > 0; ij--)
                            {
                                if (l_plsUID[ii - 1][ij - 1] == modelToDelete.UID)
                                {
                                    // The tab is selected before OnTabThisClose is called with
                                    // null arguments, so it is the current tab when the close
                                    // runs.
                                    TabItem tab0 = (TabItem)TabControl_PLSs.Items.GetItemAt(ii - 1);
                                    tab0.IsSelected = true;
                                    OnTabThisClose(null, null);
                                    break;
                                }
                            }
                        }
                        plsmodels.Remove(modelToDelete);
                        // The history entry records name, UID, an empty field, the action text,
                        // key[0] and key[1] joined by a dot, and the Windows user name.
                        Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed PLS model " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                        history.Add(msg);
                    }
                    else
                    {
                        // One model gets Yes and No. Several models also get "All selected models"
                        // and "Cancel", shown through the double-auxiliary style.
                        MetroDialogSettings mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                        MessageDialogStyle myStyle = MessageDialogStyle.AffirmativeAndNegative;
                        if (selectedModels.Count > 1)
                        {
                            mySettings.FirstAuxiliaryButtonText = "All selected models";
                            mySettings.SecondAuxiliaryButtonText = "Cancel";
                            myStyle = MessageDialogStyle.AffirmativeAndNegativeAndDoubleAuxiliary;
                        }

                        string outt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                        // The loop waits here for each answer, so only one dialog is open at a
                        // time.
                        var result = await DialogManager.ShowMessageAsync(this, "PLS model " + selectedModels.ElementAt(i).Name, outt, myStyle, mySettings);

                        // "All selected models" removes the current model like Yes, and then sets
                        // flag_all for the rest.
                        if (result == MessageDialogResult.Affirmative || result == MessageDialogResult.FirstAuxiliary)
                        {
                            PLSModel modelToDelete = selectedModels.ElementAt(i);
                            for (int ii = TabControl_PLSs.Items.Count; ii > 0; ii--)
                            {
                                for (int ij = l_plsUID[ii - 1].Length; ij > 0; ij--)
                                {
                                    if (l_plsUID[ii - 1][ij - 1] == modelToDelete.UID)
                                    {
                                        TabItem tab0 = (TabItem)TabControl_PLSs.Items.GetItemAt(ii - 1);
                                        tab0.IsSelected = true;
                                        OnTabThisClose(null, null);
                                        break;
                                    }
                                }
                            }
                            
                            plsmodels.Remove(modelToDelete);
                            Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed PLS model " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                            history.Add(msg);
                        }
                        // No keeps the current model and moves on to the next one. Cancel ends the
                        // method and keeps all models not yet removed.
                        if (result == MessageDialogResult.FirstAuxiliary)
                        {
                            flag_all = true;
                        }
                        else if (result == MessageDialogResult.SecondAuxiliary) return;
                    }
                }
            }
            else OnInformation("No PLS model selected.");
        }

        private void OnPLSModelUnselect1(object sender, EventArgs e)
        {
            OnPLSModelUnselect1();
        }
        /// <summary>
        /// Clears the selection in myProjectModels. Any exception is caught and only written to the
        /// error log with its stack trace.
        /// </summary>
        private void OnPLSModelUnselect1()
        {
            try
            {
                myProjectModels.UnselectAll();
            }
            catch (Exception ex)
            {
                String preparedMessage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(preparedMessage);
            }
        }

        private void OnPLSModelEdit(object sender, EventArgs e)
        {
            OnPLSModelEdit();
        }
        /// <summary>
        /// Puts keyboard focus into a cell of the selected PLS model row, so the user can start
        /// editing it there.
        /// </summary>
        private void OnPLSModelEdit()
        {
            ObservableCollection<OxyPlot.Model> selectedModels = new ObservableCollection<OxyPlot.Model>();
            // This branch acts only when the selected row is a PLSModel; it focuses the cell
            // in the second column.
            if (myProjectModels.SelectedItem is PLSModel)
            {
                FrameworkElement eltContent = myProjectModels.Columns[1].GetCellContent(myProjectModels.SelectedItem);
                // GetCellContent returns the element inside the cell, and its Parent is the
                // DataGridCell. Both can be null, for example when the row has not been generated,
                // and then nothing is focused.
                DataGridCell cell = eltContent?.Parent as DataGridCell;
                if (cell != null)
                {
                    cell.Focus();
                }
            }
        }

        /// <summary>
        /// Moves each PLS model selected in myModelData one place up in the grid's
        /// ObservableCollection. Models are handled in the order of SelectedItems.
        /// </summary>
        private void OnPLSModelMoveUp(object sender, EventArgs e)
        {
            ObservableCollection<PLSModel> selectedModels = new ObservableCollection<PLSModel>();
            foreach (PLSModel data in myModelData.SelectedItems)
            {
                selectedModels.Add(data);
            }
            for (int i = 0; i < selectedModels.Count; i++)
            {
                // After a model is moved to ii-1, the scan goes on with higher indices, so it does
                // not meet the same model again in this pass.
                for (int ii = 0; ii < (myModelData.ItemsSource as ObservableCollection<PLSModel>).Count; ii++) if (selectedModels[i] == (myModelData.ItemsSource as ObservableCollection<PLSModel>)[ii])
                    {
                        // A selected model at index 0 stops the whole operation with a message.
                        // Models already moved in this call stay in their new places.
                        if (ii == 0)
                        {
                            OnInformation("Model " + selectedModels[i].Name + " is already at top of the PLS models.");
                            return;
                        }
                        (myModelData.ItemsSource as ObservableCollection<PLSModel>).Move(ii, ii - 1);
                    }
            }
        }
        /// <summary>
        /// Moves each selected PLS model one place down. Both the selection and the collection are
        /// walked from the end, so a moved model is not met again by the inner scan.
        /// </summary>
        private void OnPLSModelMoveDown(object sender, EventArgs e)
        {
            ObservableCollection<PLSModel> selectedModels = new ObservableCollection<PLSModel>();
            foreach (PLSModel data in myModelData.SelectedItems)
            {
                selectedModels.Add(data);
            }
            for (int i = selectedModels.Count - 1; i > -1; i--)
            {
                for (int ii = (myModelData.ItemsSource as ObservableCollection<PLSModel>).Count - 1; ii > -1; ii--) if (selectedModels[i] == (myModelData.ItemsSource as ObservableCollection<PLSModel>)[ii])
                    {
                        // A selected model already at the last index stops the operation. Models
                        // moved before it keep their new positions.
                        if (ii == (myModelData.ItemsSource as ObservableCollection<PLSModel>).Count - 1)
                        {
                            OnInformation("Model " + selectedModels[i].Name + " is already at the end of the PLS models.");
                            return;
                        }
                        (myModelData.ItemsSource as ObservableCollection<PLSModel>).Move(ii, ii + 1);
                    }
            }
        }

        /// <summary>
        /// Copies a table of the statistics of every PLS model in myModelData to the clipboard, not
        /// only the selected ones. The table has a header row and one row per model, each ended by
        /// a newline.
        /// </summary>
        private void OnPLSModelOut(object sender, EventArgs e)
        {
            Clipboard.Clear();

            string myString = "";
            // This local plsmodels hides the field of the same name. The rows come from the grid's
            // ItemsSource, which must be an ObservableCollection of PLSModel.
            ObservableCollection<PLSModel> plsmodels = (ObservableCollection<PLSModel>)myModelData.ItemsSource;

            // Columns are joined by the window's separator string with spaces around it. The
            // header order must match the order of values in each row below.
            myString += "Name " + separator + " Unit " + separator + " n " + separator + " Mean " + separator + " Min " + separator + " Max " + separator + " SD ";
            myString += separator + " SEC " + separator + " R2_c " + separator + " RMSECV " + separator + " R2_cv " + separator + " Factor\n";
            for (int i = 0; i < plsmodels.Count; i++)
            {
                // Numbers are rounded to 3 decimals and printed with "0.000", e.g. a Mean of
                // 12.34567 becomes "12.346" and a Min of 2 becomes "2.000".
                myString += plsmodels[i].Name + " " + separator + " " + plsmodels[i].Unit + " " + separator + " " + plsmodels[i].Ns.ToString() + " " + separator + " " + Math.Round(plsmodels[i].Mean, 3).ToString("0.000");
                myString += " " + separator + " " + Math.Round(plsmodels[i].Min, 3).ToString("0.000") + " " + separator + " " + Math.Round(plsmodels[i].Max, 3).ToString("0.000") + " " + separator + " " + Math.Round(plsmodels[i].Sd, 3).ToString("0.000");
                // Rmsecv is rounded but printed without a format string, so 0.5 appears as "0.5"
                // rather than "0.500".
                myString += " " + separator + " " + Math.Round(plsmodels[i].Sec, 3).ToString("0.000") + " " + separator + " " + Math.Round(plsmodels[i].R2c, 3).ToString("0.000") + " " + separator + " " + Math.Round(plsmodels[i].Rmsecv, 3).ToString() + " " + separator + " " + Math.Round(plsmodels[i].R2, 3).ToString("0.000");
                myString += " " + separator + " " + plsmodels[i].Factor.ToString() + "\n";
            }

            // The clipboard was cleared at the start, so only this text is left on it.
            Clipboard.SetDataObject(myString);
            OnInformation("Saving model data to clipboard finished.");
        }
    }
}
