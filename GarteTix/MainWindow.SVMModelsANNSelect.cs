/*
 * Handlers on MainWindow for the SVM and ANN model views. One group of handlers takes the models
 * selected in myProjectSVMs and adds them to a new or existing model set, or appends copies of
 * them to svmmodels. Another group reorders or bias/slope-corrects the models selected in
 * mySVMModelList, and each correction is written to history. The ANN handlers either bring forward
 * an existing ANN tab that already holds a selected model or build a new tab from the selection.
 * All of them work on window-level state (modelsets, svmmodels, annmodels, history, key, l_annUID)
 * and on named controls of the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Accord.IO;
using MahApps.Metro.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Collects the selected SVM models and asks for a target through Modelset_Selection, where
        /// index 0 creates a new set and any higher index names an existing set whose label may
        /// carry a group suffix.
        /// </summary>
        private void OnSVMModelAdd(object sender, RoutedEventArgs e)
        {
            ObservableCollection<SVMModel> m = new ObservableCollection<SVMModel>();
            

            // The check only tests SelectedItem, while the loop below casts every entry of
            // SelectedItems to SVMModel.
            if (myProjectSVMs.SelectedItem is SVMModel)
            { 
                foreach (SVMModel mod in myProjectSVMs.SelectedItems) { m.Add(mod); }

                List<string> list = new List<string>();
                // A non-empty group is shown as "Name (group: G)", and the branch for an existing
                // set strips this suffix again to recover the bare name.
                foreach (ModelSet ms in modelsets) { if (ms.Group.Length > 0) list.Add(ms.Name + " (group: " + ms.Group + ")"); else list.Add(ms.Name); }
                Modelset_Selection selectset = new Modelset_Selection();
                selectset.list = list.OrderBy(f => f).ToList();
                // The entry is inserted after sorting, so it stays at index 0 and the sorted set
                // labels start at index 1, which matches the index test below.
                selectset.list.Insert(0, "create a new model set");
                selectset.Machine.Focus();
                selectset.display();
                if (selectset.ShowDialog() == true)
                {
                    if (selectset.index == 0)
                    {
                        // The shared Question dialog is reshaped for this case: labels are
                        // renamed, some inputs are hidden, two rows are collapsed, and the names
                        // of the existing sets are listed for reference.
                        Question wizard = new Question();
                        wizard.Title = "Enter details for new model set?";
                        wizard.SkipLbL.Visibility = Visibility.Visible;
                        wizard.SkipLbL.Content = "Name";
                        wizard.mySkip.Visibility = Visibility.Hidden;
                        wizard.myName.Visibility = Visibility.Visible;
                        wizard.myName.Focus();
                        wizard.StartLbL.Content = "Description:";
                        wizard.myStart.Visibility = Visibility.Hidden;
                        wizard.myID.Visibility = Visibility.Visible;
                        wizard.GroupLbL.Content = "Group:";
                        wizard.GroupLbL.Visibility = Visibility.Visible;
                        wizard.myGroup.Visibility = Visibility.Hidden;
                        wizard.myGroups.Visibility = Visibility.Visible;
                        HashSet<string> groups = new HashSet<string>();
                        // The empty string is added so a new set can stay ungrouped, and the
                        // HashSet drops repeated group names taken from the trimmed Group values.
                        groups.Add("");
                        for (int i = 0; i < modelsets.Count; i++) { groups.Add(modelsets.ElementAt(i).Group.Trim()); }
                        wizard.myGroups.ItemsSource = groups;
                        wizard.myGroups.SelectedIndex = 0;
                        wizard.r03.Height = new GridLength(0);
                        wizard.r05.Height = new GridLength(0);
                        wizard.c0.Width = new GridLength(150);
                        wizard.Width = 410;
                        wizard.ListLbL.Visibility = Visibility.Visible;
                        wizard.ListLbL.Content = "Model sets in project:";
                        wizard.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        wizard.myListSC.Visibility = Visibility.Visible;
                        wizard.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        wizard.checkname = true;
                        wizard.myList.Children.Clear();
                        for (int i = 0; i < project.modelsets.Count; i++)
                        {
                            wizard.myList.Children.Add(new TextBox()
                            {
                                Text = project.modelsets.ElementAt(i).Name,
                                BorderThickness = new Thickness(0),
                            });

                        }
                        wizard.myName.Focus();
                        if (wizard.ShowDialog() == true)
                        {
                            ModelSet ms = new ModelSet();
                            ms.Name = wizard.myName.Text;
                            ms.Description = wizard.myID.Text;
                            ms.Group = wizard.myGroups.Text;
                            ms.Created = DateTime.Now;
                            // The guard covers a ModelSet whose svmmodels collection is still null
                            // after construction.
                            if (ms.svmmodels == null) ms.svmmodels = new ObservableCollection<SVMModel>();
                            for (int i = 0; i < m.Count; i++)
                            {
                                // Answering No returns before modelsets.Add runs, so the new set
                                // and any models already put into it are not stored.
                                if (ms.Mn != "different" && ms.Nc > 0 && ms.Mn != m.ElementAt(i).Mn)
                                {
                                    if (System.Windows.MessageBox.Show("Master numbers of model set '" + ms.Mn + "' \r\nand model to be added '" + m.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                                        return;

                                }
                                ms.svmmodels.Add(m.ElementAt(i));
                            }
                            modelsets.Add(ms);
                            myProjectModelSets.ItemsSource = modelsets;
                            myProjectModelSets.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    if (selectset.index > 0)
                    {
                        // This gets back the bare set name from the chosen label. For example,
                        // "Blend (group: Wheat)" becomes "Blend", and a label without the suffix
                        // stays as it is.
                        string mstmp = selectset.list[selectset.index];
                        if (mstmp.LastIndexOf(" (group:") > 0) mstmp = mstmp.Substring(0, mstmp.LastIndexOf(" (group:")).Trim();
                        // The loop sets j to the last set whose name matches, and j stays at 0 if
                        // no name matches.
                        int j = 0;
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            if (modelsets[i].Name == mstmp) j = i;
                        }
                        for (int i = 0; i < m.Count; i++)
                        {
                            if (modelsets.ElementAt(j).svmmodels == null) modelsets.ElementAt(j).svmmodels = new ObservableCollection<SVMModel>();

                            // A set with no models of any of the six kinds skips the master-number
                            // check, so the first model added never raises a mismatch prompt.
                            if (modelsets.ElementAt(j).models.Count == 0 && modelsets.ElementAt(j).localmodels.Count == 0 && modelsets.ElementAt(j).mlrmodels.Count == 0 && modelsets.ElementAt(j).svmmodels.Count == 0 && modelsets.ElementAt(j).annmodels.Count == 0 && modelsets.ElementAt(j).pcamodels.Count == 0)
                            {
                            }
                            else if (modelsets.ElementAt(j).Mn != "different" && modelsets.ElementAt(j).Mn != m.ElementAt(i).Mn)
                            {
                                // Answering No leaves the whole handler, but models added earlier
                                // in this loop stay in the set.
                                if (System.Windows.MessageBox.Show("Master numbers of model set '" + modelsets.ElementAt(j).Mn + "' \r\nand model to be added '" + m.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                                    return;

                            }
                            // Duplicates are found by UID only. A model that is already present
                            // triggers the warning, and the loop then goes on with the next
                            // selected model.
                            bool equal = false;
                            for (int k = 0; k < modelsets.ElementAt(j).svmmodels.Count; k++)
                            {
                                if (modelsets.ElementAt(j).svmmodels[k].UID == m[i].UID)
                                    equal = true;
                            }
                            if (!equal)
                                modelsets.ElementAt(j).svmmodels.Add(m.ElementAt(i));
                            else
                                OnWarning("SVM model '" + m.ElementAt(i).Name + "' already part of model set '" + modelsets.ElementAt(j).Name + "'.\nOperation stopped.");


                        }
                        myProjectModelSets.ItemsSource = modelsets;
                    }
                }
                else OnInformation("No model set selected.");

            }
            else OnInformation("No SVM model selected.");
        }

        /// <summary>
        /// Event-handler overload that forwards to the parameterless copy routine.
        /// </summary>
        private void OnSVMModelCopy(object sender, EventArgs e)
        {
            OnSVMModelCopy();
        }
        /// <summary>
        /// Appends one clone of each selected SVM model to svmmodels, each with a new name and UID,
        /// and leaves the originals unchanged.
        /// </summary>
        private void OnSVMModelCopy()
        {
            ObservableCollection<SVMModel> m = new ObservableCollection<SVMModel>();

            if (myProjectSVMs.SelectedItem is SVMModel)
            {
                foreach (SVMModel mod in myProjectSVMs.SelectedItems) { m.Add(mod); }


                for (int i = 0; i < m.Count; i++)
                {
                    // Each clone is the last element right after Add, which is why the two lines
                    // below read index Count - 1.
                    svmmodels.Add(Serializer.DeepClone(m.ElementAt(i)));
                    svmmodels.ElementAt(svmmodels.Count - 1).Name = svmmodels.ElementAt(svmmodels.Count - 1).Name + " (Copy)";
                    // The UID is built from the current time, the new name and key[1]. For
                    // "Protein", the copy gets the pattern yyyyMMdd-HHmmss-Protein (Copy)-
                    // followed by key[1].
                    svmmodels.ElementAt(svmmodels.Count - 1).UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + svmmodels.ElementAt(svmmodels.Count - 1).Name + "-" + key[1];
                }
            }
            else OnInformation("No SVM model selected.");

        }
        /// <summary>
        /// Moves each selected model up one place, taking them in selection order and finding each
        /// one in the bound collection by reference.
        /// </summary>
        private void OnSVMModelMoveUp(object sender, EventArgs e)
        {
            ObservableCollection<SVMModel> m = new ObservableCollection<SVMModel>();
            foreach (SVMModel mod in mySVMModelList.SelectedItems) { m.Add(mod); }


            for (int j = 0; j < m.Count; j++)
            {
                for (int i = 0; i < (mySVMModelList.ItemsSource as ObservableCollection<SVMModel>).Count; i++)
                    if (m[j] == (mySVMModelList.ItemsSource as ObservableCollection<SVMModel>)[i])
                    {
                        // If a selected model is already at index 0, the handler stops there, and
                        // moves already made for earlier selections are kept.
                        if (i == 0)
                        {
                            OnInformation("Model " + m[j].Name + " is already at top of the SVM models.");
                            return;
                        }
                        (mySVMModelList.ItemsSource as ObservableCollection<SVMModel>).Move(i, i - 1);
                    }
            }
        }
        /// <summary>
        /// Moves selected models down one place. Both loops run backwards so that a model moved to
        /// i + 1 is not met again and moved twice.
        /// </summary>
        private void OnSVMModelMoveDown(object sender, EventArgs e)
        {
            ObservableCollection<SVMModel> m = new ObservableCollection<SVMModel>();
            foreach (SVMModel mod in mySVMModelList.SelectedItems) { m.Add(mod); }


            for (int j = m.Count - 1; j > -1; j--)
            {
                for (int i = (mySVMModelList.ItemsSource as ObservableCollection<SVMModel>).Count - 1; i > -1; i--)
                    if (m[j] == (mySVMModelList.ItemsSource as ObservableCollection<SVMModel>)[i])
                    {
                        // If a selected model is at the last index, the handler returns, and
                        // earlier moves stay applied.
                        if (i == (mySVMModelList.ItemsSource as ObservableCollection<SVMModel>).Count - 1)
                        {
                            OnInformation("Model " + m[j].Name + " is already at the end of the SVM models.");
                            return;
                        }
                        (mySVMModelList.ItemsSource as ObservableCollection<SVMModel>).Move(i, i + 1);
                    }
            }
        }
        /// <summary>
        /// Opens one dialog for each selected model. The bias entry is added to Bias_adjustment and
        /// the slope entry multiplies Slope_adjustment, so 0 and 1 leave the model unchanged.
        /// </summary>
        private void OnSVMModelCorrection(object sender, EventArgs e)
        {
            ObservableCollection<SVMModel> m = new ObservableCollection<SVMModel>();
            foreach (SVMModel mod in mySVMModelList.SelectedItems) { m.Add(mod); }


            for (int i = 0; i < m.Count; i++)
            {
                BSQuestion input = new BSQuestion();
                input.Title = "Enter bias and slope adjustments";
                input.SkipLbL.Content = "Model:";
                input.StartLbL.Content = m[i].Name;
                // myID2 and myGroup2 show the current values, and the spin boxes myStart and myEnd
                // hold the changes to apply.
                input.myID2.Text = m[i].Bias_adjustment.ToString("0.000");
                input.myStart.StringFormat = "N3";
                input.myStart.Minimum = -100000;
                input.myStart.Maximum = 100000;
                input.myStart.Interval = 0.1;
                input.myGroup2.Text = m[i].Slope_adjustment.ToString("0.000");
                input.myEnd.StringFormat = "N3";
                input.myEnd.Minimum = -100;
                input.myEnd.Maximum = 100;
                input.myEnd.Interval = 0.05;
                // The slope box starts at 1, the value that the test below treats as no change.
                input.myEnd.Value = 1;

                if (input.ShowDialog() == true)
                {
                    if (input.myStart.Value.Value != 0)
                    {
                        // The bias is changed by addition. For example, a bias of 0.5 with an
                        // entry of 0.2 becomes 0.7. Validated is then cleared and a history entry
                        // records the change, the project key pair and the user name.
                        m[i].Bias_adjustment += input.myStart.Value.Value;
                        m[i].Validated = "";
                        Message message = new Message(m[i].Name, m[i].UID, "", "bias correction for " + m[i].Name + " changed by " + input.myStart.Value.ToString() + " to " + m[i].Bias_adjustment.ToString(), key[0] + "." + key[1], System.Environment.UserName);
                        history.Add(message);
                    }
                    if (input.myEnd.Value.Value != 1)
                    {
                        // The slope is changed by multiplication. For example, a slope of 1.2 with
                        // an entry of 0.5 becomes 0.6.
                        m[i].Slope_adjustment *= input.myEnd.Value.Value;
                        m[i].Validated = "";
                        Message message = new Message(m[i].Name, m[i].UID, "", "slope correction for " + m[i].Name + " changed by " + input.myEnd.Value.ToString() + " to " + m[i].Slope_adjustment.ToString(), key[0] + "." + key[1], System.Environment.UserName);
                        history.Add(message);
                    }
                }
            }
        }

        /// <summary>
        /// Routed-event overload that forwards to the parameterless version.
        /// </summary>
        private void OnANNSelect(object sender, RoutedEventArgs e)
        {
            OnANNSelect();
        }

        /// <summary>
        /// Clears the screen, then shows the ANN list, the ANN tabs and the left models tab
        /// control.
        /// </summary>
        private void OnANNSelect()
        {
            ClearScreen();
            if (myANNModelList != null)
            {
                myANNModelList.Visibility = Visibility.Visible;
                // When c0 has zero width, fixed sizes of 950 by 500 are used; otherwise the list
                // is sized to c2 and r0 minus a 10-pixel margin.
                if (c0.ActualWidth == 0) myANNModelList.Width = 950; else myANNModelList.Width = c2.ActualWidth - 10;
                if (r0.ActualHeight == 0) myANNModelList.Height = 500; else myANNModelList.Height = r0.ActualHeight - 10;
            }
            TabControl_ANNs.Visibility = Visibility.Visible;
            myTC_ModelsLeft.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Two overloads cover the plain and the mouse-button event signatures, and both call the
        /// same routine.
        /// </summary>
        private void OnProjectANNsMouseUp(object sender, EventArgs e)
        {
            OnProjectANNsMouseUp();
        }

        private void OnProjectANNsMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnProjectANNsMouseUp();
        }

        /// <summary>
        /// Tries to find an open tab that already lists one of the selected ANN models and selects
        /// it. If no tab matches, it builds a new tab holding all of the selected models.
        /// </summary>
        private void OnProjectANNsMouseUp()
        {
            if (annmodels.Count == 0) { OnInformation("No ANN model in project."); return; }

            // Proceeds only when SelectedItems holds at least one model, so m is not empty
            // when m.ElementAt(0) is read below.
            if (myProjectANNs.SelectedItems.Count == 0)
            {
                OnInformation("No ANN model selected in project view.");
            }
            else
            {
                ObservableCollection<ANNModel> m = new ObservableCollection<ANNModel>();
                int count = 0;
                string selected = "";
                for (int j = 0; j < myProjectANNs.SelectedItems.Count; j++)
                {
                    bool bol = false;
                    for (int k = 0; k < TabControl_ANNs.Items.Count; k++)
                    {
                        // l_annUID[k] holds the UIDs of tab k's models, and position i is compared
                        // with row i of that tab's "Models_in_set" grid. This relies on both lists
                        // having the same order.
                        for (int i = 0; i < l_annUID[k].Length; i++)
                        {
                            DataGrid modelsGrid = null;
                            Grid grid = (Grid)(TabControl_ANNs.Items.GetItemAt(k) as TabItem).Content;
                            for (int n = 0; n < grid.Children.Count; n++)
                            {
                                DataGrid dg = grid.Children[n] as DataGrid;
                                // If the tab's Grid holds more than one DataGrid with this name,
                                // the last one found is used.
                                if (dg != null && dg.Name == "Models_in_set") modelsGrid = dg;
                            }
                            // A model counts as shown only if its UID, Name and Created value all
                            // match the entry at the same position.
                            if ((myProjectANNs.SelectedItems[j] as ANNModel).UID == l_annUID[k][i]
                                && (myProjectANNs.SelectedItems[j] as ANNModel).Name == (modelsGrid.Items[i] as ANNModel).Name
                                && (myProjectANNs.SelectedItems[j] as ANNModel).Created == (modelsGrid.Items[i] as ANNModel).Created
                                )
                            {
                                bol = true;
                            }
                        }


                        if (bol == true)
                        {
                            TabItem TItem = (TabItem)TabControl_ANNs.Items.GetItemAt(k);
                            TItem.IsSelected = true;
                            myTC_ModelsLeft.Visibility = Visibility.Visible;
                            // The first match selects its tab and returns, so the rest of the
                            // selection is ignored and no new tab is created.
                            OnANNSelect(); return;
                        }
                    }
                    // count always equals m.Count, and selected gathers names each followed by ",
                    // ".
                    m.Add(myProjectANNs.SelectedItems[j] as ANNModel); count++; selected = selected + (myProjectANNs.SelectedItems[j] as ANNModel).Name + ", ";
                }

                // The title uses the first model's group. Several models give "3 ANN models (A)",
                // while a single model "Net1" gives "Net1, (A)".
                if (count > 1)
                    CreateANNTab(count.ToString() + " ANN models (" + m.ElementAt(0).Group + ")", m);
                else
                    CreateANNTab(selected + "(" + m.ElementAt(0).Group + ")", m);
            }


        }
    }
}
