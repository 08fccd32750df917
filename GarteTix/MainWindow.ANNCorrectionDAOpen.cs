/*
 * Handlers for neural-network (ANN) and DA models in the main window. One exports the ANN model
 * picked in the new-model grid or the model list to a timestamped Excel workbook with a "Design"
 * sheet and a "Weights" sheet. Another applies user-entered bias and slope adjustments to each
 * selected ANN model and logs each change to history. A third assigns the selected DA models to a
 * new or existing entry in modelsets. The last opens the selected DA models: it switches to a DA
 * tab that already shows one of them, or else calls CreateDATab.
 */
using Accord.MachineLearning;
using Accord.Statistics.Analysis;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region XAML Variable Declarations and Initializations

        #region XAML grid variables 
        #endregion
        #region variables used for identifying the project file start, end and dates
        // Keep track of network status

        // Keeps track of wether I need to wait for an http response.

        // Serie selected

        //Excel File
        // Stop processing

        // Narrowly defined task performance group of grids, each associated with an analyte:
        #endregion

        #region project identification and history details
        // Copy path name to project file
        #endregion
        // History of any changes
        #endregion


        // Collections for retained tabitems (data structures across tabpages)

        //ANN Model Creation:

        // Local static copy of the project instance

        private void OnANNModelExcel(object sender, EventArgs e)
        {

            try
            {
                DateTime now = DateTime.Now;
                // The name carries a yyyyMMdd-HHmmss stamp, so two exports within the same second
                // write to the same path.
                XLSXfilename = pathname + "\\ANN_Model__" + string.Format("{0:yyyyMMdd-HHmmss}", now) + ".xlsx";
                var fi = new FileInfo(XLSXfilename);
                var workbook = new XLWorkbook();
                ANNModel mod = null;
                IXLWorksheet worksheet;

                // Which view is visible decides where the model comes from: the new-model grid is
                // checked first, then the ANN tab control; with neither visible the handler does
                // nothing.
                if (myNewANNModelGrid.Visibility == Visibility.Visible)
                {
                    // The grid's selected index is used directly as a position in newANNModels, so
                    // the grid's rows are expected to follow that collection's order.
                    int ind = myNewANNModelData.SelectedIndex;
                    mod = newANNModels.ElementAt(ind);
                }

                else if (TabControl_ANNs.Visibility == Visibility.Visible)
                {
                    int ind = myANNModelList.SelectedIndex;
                    // With no row selected, mod stays null and the first mod.network access below
                    // throws, which lands in the catch block.
                    if (ind > -1)
                        mod = myANNModelList.SelectedItem as ANNModel;
                }
                else return;

                // new Worksheet, in one neat line (or two lines here due to formatting in this editor)
                
                worksheet = workbook.Worksheets.Add("Design");
                worksheet.Cell(1, 1).Value = "Neuron layers";
                // Row 2 holds one header per layer starting at column B, and the output header
                // goes one column past them. For three layers: B2 "Input layer:", C2 "Hidden layer
                // 1:", D2 "Hidden layer 2:", E2 "Output layer:".
                for (int y = 0; y < mod.network.Layers.Count(); y++)
                {
                    if (y == 0) worksheet.Cell(2, 2 + y).Value = "Input layer:";
                    else worksheet.Cell(2, 2 + y).Value = "Hidden layer " + y.ToString() + ":";
                }
                worksheet.Cell(2, 2 + mod.network.Layers.Count()).Value = "Output layer:";
                
                // Each layer's column lists as many neurons as that layer has inputs, starting at
                // row 4. For example, Layers[0].InputsCount = 5 fills B4:B8 with "Input neuron
                // 1".."Input neuron 5".
                for (int x = 0; x <mod.network.Layers.Count(); x++)
                {
                    for(int i = 0; i < mod.network.Layers[x].InputsCount; i++)
                    {
                        if (x == 0) worksheet.Cell(i + 4, 2 + x).Value = "Input neuron " + (i + 1).ToString();
                        else worksheet.Cell(i + 4, 2 + x).Value = "Neuron " + (i + 1).ToString();
                    }
                }   

                worksheet.Cell(4, 2+mod.network.Layers.Count()).Value = "Output neuron";

                // The activation row sits one row below the input list: with 5 inputs the list
                // ends at row 8, so the label goes in A10 and the function in C10.
                worksheet.Cell(mod.network.Layers[0].InputsCount + 5, 1).Value = "Activation:";
                // The activation is read only from the first neuron of the first layer, which is
                // cast to ActivationNeuron.
                worksheet.Cell(mod.network.Layers[0].InputsCount + 5, 3).Value = (mod.network.Layers[0].Neurons[0] as Accord.Neuro.ActivationNeuron).ActivationFunction.ToString();

                //Weights
                worksheet = workbook.Worksheets.Add("Weights");
                // Each layer gets its own block of columns, and index is the block's left offset.
                // Row 1 holds the layer title, row 2 the neuron headers, and rows 3 and down hold
                // one weight per input. The input labels sit in the column just left of the block.
                worksheet.Cell(1, 1).Value = "Inputs/neuron layer";
                var network = mod.network;
                var index = 0;

                for (int x = 0; x < network.Layers.Count(); x++)
                {
                    worksheet.Cell(1, 2 + index).Value = "Layer "+(x+1).ToString() +":";

                    for (int y = 0; y < network.Layers[x].Neurons.Count(); y++)
                    {
                        // Every neuron in the last layer is labelled "Output neuron:" rather than
                        // numbered.
                        if (x == network.Layers.Count() - 1) worksheet.Cell(2, 2 + y + index).Value = "Output neuron:";
                        else worksheet.Cell(2, 2 + y + index).Value = "Neuron " + (y+1).ToString() + ":";

                        for(int z=0; z < network.Layers[x].Neurons[y].Weights.Count(); z++)
                        {
                            worksheet.Cell(z + 3, 2 + y + index).Value = network.Layers[x].Neurons[y].Weights[z];
                            if (x == 0) worksheet.Cell(z + 3, 1 + index).Value = "Input neuron " + (1 + z).ToString() + ":";
                            else worksheet.Cell(z + 3, 1 + index).Value = "Neuron " + (1 + z).ToString() + ":";
                        }
                    }
                    // The offset moves past the layer's neurons plus three columns. With a
                    // 4-neuron first layer: labels in A, title at B1, neurons in B..E; the next
                    // index is 7, so that layer's labels go in H and its title at I1, leaving F
                    // and G empty.
                    index = index + network.Layers[x].Neurons.Count() + 3;
                }

                // The hourglass box is shown only around the save and closed once SaveAs returns.
                HourGlassMessageBox h = new HourGlassMessageBox("Saving file: " + XLSXfilename,"Please wait");
                // Save the data
                workbook.SaveAs(XLSXfilename);
                h.Close();
                // The saved workbook is then opened with whatever application the system
                // associates with .xlsx.
                Process.Start(XLSXfilename);
            }

            catch (Exception error)
            {
                // Failures are written to the error log with their stack trace; no dialog is shown
                // to the user.
                string mager = error.Message + "\n\n" + error.StackTrace.ToString();
                WriteErrorLog(mager);
            }
        }

        private void OnANNModelCorrection(object sender, EventArgs e)
        {
            // The selection is copied first, so the loop works on a fixed list while the dialogs
            // are open.
            ObservableCollection<ANNModel> selectedModels = new ObservableCollection<ANNModel>();
            foreach (ANNModel mod in myANNModelList.SelectedItems)
            {
                selectedModels.Add(mod);
            }
            for (int x = 0; x < selectedModels.Count; x++)

            { 
                // bias question
                BSQuestion q = new BSQuestion();
                // One dialog per selected model. It shows the current bias and slope to three
                // decimals and takes a bias change (−100000..100000, step 0.1) and a slope factor
                // (−100..100, step 0.05, preset to 1).
                q.Title = "Enter bias and slope adjustments";
                q.SkipLbL.Content = "Model:";
                q.StartLbL.Content =selectedModels[x].Name;
                q.myID2.Text =  selectedModels[x].Bias_adjustment.ToString("0.000");
                q.myStart.StringFormat = "N3";
                q.myStart.Minimum = -100000;
                q.myStart.Maximum = 100000;
                q.myStart.Interval = 0.100;
                q.myGroup2.Text = selectedModels[x].Slope_adjustment.ToString("0.000");
                q.myEnd.StringFormat = "N3";
                q.myEnd.Minimum = -100;
                q.myEnd.Maximum = 100;
                q.myEnd.Interval = 0.050;
                q.myEnd.Value = 1;
                if (q.ShowDialog() == true)
                {
                    // The bias change is added: a current 0.250 with 0.100 entered becomes 0.350.
                    // An entry of 0 leaves the model and history untouched.
                    if (q.myStart.Value != 0.0)
                    {
                        selectedModels[x].Bias_adjustment = selectedModels[x].Bias_adjustment + q.myStart.Value.Value;
                        // Any bias change clears Validated on the model.
                        selectedModels[x].Validated = "";
                        // The history entry records the model name and UID, the amount entered,
                        // the new total, key[0].key[1] and the Windows user name.
                        Message m = new Message(selectedModels[x].Name, selectedModels[x].UID, "", "bias correction for " + selectedModels[x].Name + " changed by " + q.myStart.Value.Value.ToString() + " to " + selectedModels[x].Bias_adjustment.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(m);
                    }

                    // The slope is multiplied rather than added: 1.200 with a factor of 0.5
                    // becomes 0.600. A factor of 1 means no change.
                    if (q.myEnd.Value != 1.0)
                    {
                        selectedModels[x].Slope_adjustment = selectedModels[x].Slope_adjustment * q.myEnd.Value.Value;
                        selectedModels[x].Validated = "";
                       Message m = new Message(selectedModels[x].Name, selectedModels[x].UID, "", "slope correction for " + selectedModels[x].Name + " changed by " + q.myEnd.Value.Value.ToString() + " to " + selectedModels[x].Slope_adjustment.ToString(), key[0] + "." + key[1], Environment.UserName);
                        history.Add(m);
                    }

                }

            }
        }

        void OnDAModelAdd(object sender, EventArgs e)
        {
            OnDAModelAdd();
        }
        /// <summary>
        /// It is async void so it can await the Metro dialog below; the event-handler overload
        /// calls it without waiting.
        /// </summary>
        private async void OnDAModelAdd()
        {
            ObservableCollection<DAModel> selectedModels = new ObservableCollection<DAModel>();
            // Nothing happens unless the current selection is a DAModel. Otherwise an information
            // message is shown.
            if (myProjectDAs.SelectedItem is DAModel)
            {
                foreach (DAModel mod in myProjectDAs.SelectedItems)
                {
                    selectedModels.Add(mod);
                }

                // Assign to an object model set, hopefully not the same as currently assigned (in which case why bother).
                List<string> l = new List<string>();
                // Sets with a group are listed as "Name (group: Group)" so they can be told apart;
                // the name is recovered from this text further down.
                foreach (ModelSet mod in modelsets)
                {
                    if (mod.Group.Length > 0)
                        l.Add(mod.Name + " (group: " + mod.Group + ")");
                    else l.Add(mod.Name);
                }
                Modelset_Selection s = new Modelset_Selection();
                s.list = l.OrderBy(f => f).ToList<string>();
                // The entry is inserted after sorting, so index 0 of the dialog always means
                // "create a new set", and 1 and up map to sorted existing sets.
                s.list.Insert(0, "create a new model set");
                s.Machine.Focus();
                s.display();
                if (s.ShowDialog() == true)
                {
                    if (s.index == 0)
                    {
                        Question q = new Question();
                        q.Title = "Enter details for new model set?";
                        q.SkipLbL.Visibility = Visibility.Visible;
                        q.SkipLbL.Content = "Name";
                        q.mySkip.Visibility = Visibility.Hidden;
                        q.myName.Visibility = Visibility.Visible;
                        q.myName.Focus();
                        q.StartLbL.Content = "Description:";
                        q.myStart.Visibility = Visibility.Hidden;
                        q.myID.Visibility = Visibility.Visible;
                        q.GroupLbL.Content = "Group:";
                        q.GroupLbL.Visibility = Visibility.Visible;
                        q.myGroup.Visibility = Visibility.Hidden;
                        q.myGroups.Visibility = Visibility.Visible;
                        // The group choices are the blank group plus each distinct trimmed group
                        // already used. The HashSet drops repeats.
                        HashSet<string> hs = new HashSet<string>();
                        hs.Add("");
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            hs.Add(modelsets.ElementAt(i).Group.Trim());
                        }
                        q.myGroups.ItemsSource = hs;
                        q.myGroups.SelectedIndex = 0;
                        q.r03.Height = new GridLength(0);
                        q.r05.Height = new GridLength(0);
                        q.c0.Width = new GridLength(150);
                        q.Width = 410;
                        q.ListLbL.Visibility = Visibility.Visible;
                        q.ListLbL.Content = "Model sets in project:";
                        q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        q.myListSC.Visibility = Visibility.Visible;
                        q.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        q.checkname = true;
                        q.myList.Children.Clear();
                        // This list is filled from project.modelsets and only shows the names of
                        // existing sets.
                        for (int i = 0; i < project.modelsets.Count; i++)
                        {
                            q.myList.Children.Add(new TextBox { Text = project.modelsets.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }
                        q.myName.Focus();
                        if (q.ShowDialog() == true)
                        {
                            // The new set is added to modelsets only after every selected model
                            // has been put into it.
                            var modelset = new ModelSet();

                            modelset.Name = q.myName.Text;
                            modelset.Description = q.myID.Text;
                            modelset.Group = q.myGroups.Text;
                            modelset.Created = DateTime.Now;




                            for (int i = 0; i < selectedModels.Count; i++)
                            {
                                // A prompt appears only when the set's Mn is not "different", Nc
                                // is above zero, and the model's Mn differs. Answering No returns
                                // before modelsets.Add, so the whole new set is dropped.
                                if (modelset.Mn != "different" && modelset.Nc > 0 && modelset.Mn != selectedModels.ElementAt(i).Mn)
                                {
                                    var mySettings = new MetroDialogSettings()
                                    {
                                        AffirmativeButtonText = "Yes",
                                        NegativeButtonText = "No"
                                    };
                                    var prompt = "Master numbers of model set '" + modelset.Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?";
                                    var res = await DialogManager.ShowMessageAsync(this, "Warning", prompt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                                    if (res == MessageDialogResult.Negative) return;
                                }
                                modelset.damodels.Add(selectedModels.ElementAt(i));
                            }
                            modelsets.Add(modelset);
                            myProjectModelSets.ItemsSource = modelsets;
                            myProjectModelSets.Visibility = Visibility.Visible;
                        }
                    }
                    else if (s.index > 0)
                    {
                        // The display text is turned back into a set name: "Wheat (group: Grain)"
                        // becomes "Wheat". Plain names have no marker and stay as they are.
                        string name = s.list[s.index];
                        if (name.LastIndexOf(" (group:") > 0) name = name.Substring(0, name.LastIndexOf(" (group:")).Trim();
                        int pos = 0;
                        // The last set with that name wins. If none matches, pos stays 0 and the
                        // first set in modelsets is used.
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            if (modelsets[i].Name == name) pos = i;
                        }

                        for (int i = 0; i < selectedModels.Count; i++)
                        {
                            // mlrmodels is created when null, so the Count test below can read it.
                            if (modelsets.ElementAt(pos).mlrmodels == null) modelsets.ElementAt(pos).mlrmodels = new ObservableCollection<MLRModel>();
                            // A set with no models of any kind accepts the model without the
                            // master-number check.
                            if (modelsets.ElementAt(pos).models.Count == 0 && modelsets.ElementAt(pos).localmodels.Count == 0 && modelsets.ElementAt(pos).mlrmodels.Count == 0 && modelsets.ElementAt(pos).svmmodels.Count == 0 && modelsets.ElementAt(pos).annmodels.Count == 0 && modelsets.ElementAt(pos).damodels.Count==0 && modelsets.ElementAt(pos).pcamodels.Count == 0)
                            {
                            }
                            else if (modelsets.ElementAt(pos).Mn!="different" && modelsets.ElementAt(pos).Mn != selectedModels.ElementAt(i).Mn)
                            {
                                // The prompt defaults to No. Answering No returns at once, but
                                // models already added earlier in this loop stay in the set.
                                if (MessageBox.Show("Master numbers of model set '" + modelsets.ElementAt(pos).Mn + "' \r\nand model to be added '" + selectedModels.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No) return;
                            }


                            // Duplicates are matched by UID only. Each duplicate is skipped with a
                            // warning, and the loop moves on to the next model.
                            bool found = false;
                            for (int ii = 0; ii < modelsets.ElementAt(pos).damodels.Count; ii++)
                            {
                                if (modelsets.ElementAt(pos).damodels[ii].UID == selectedModels[i].UID) found = true;
                            }
                            if (!found) modelsets.ElementAt(pos).damodels.Add(selectedModels.ElementAt(i));
                            else OnWarning("DA model '" + selectedModels.ElementAt(i).Name + "' already part of model set '" + modelsets.ElementAt(pos).Name + "'.\nOperation stopped.");
                        }

                        // ItemsSource is assigned again so the set view points at modelsets.
                        myProjectModelSets.ItemsSource = modelsets;

                    }

                }
                else OnInformation("No model set selected.");
            }
            else OnInformation("No DA model selected.");
        }

        void OnDASelect(object sender, RoutedEventArgs e)
        {
            OnDASelect();
        }
        void OnDASelect()
        {
            // The screen is cleared before the DA list and tab control are shown.
            ClearScreen();
            if (myDAModelList != null)
            {
                myDAModelList.Visibility = Visibility.Visible;
                // Before layout has measured column c0, the list gets fixed sizes (950 × 500).
                // After that it fills column c2 and row r0, minus 10 each.
                if (c0.ActualWidth == 0) myDAModelList.Width = 950;
                else myDAModelList.Width = c2.ActualWidth - 10;
                if (r0.ActualHeight == 0) myDAModelList.Height = 500;
                else myDAModelList.Height = r0.ActualHeight - 10;
            }
            TabControl_DAs.Visibility = Visibility.Visible;
            myTC_ModelsLeft.Visibility = Visibility.Visible;
        }

        #region open DA tab

        /// <summary>
        /// Both overloads route here, so the plain event and the mouse-up event behave the same
        /// way.
        /// </summary>
        void OnProjectDAsMouseUp(object sender, EventArgs e)
        {
            OnProjectDAsMouseUp();
        }

        void OnProjectDAsMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnProjectDAsMouseUp();
        }

        void OnProjectDAsMouseUp()
        {
            if (damodels.Count == 0)
            {
                OnInformation("No DA model in project.");
                return;
            }
            // It goes on if either a current item or a selected item exists. A current item with
            // nothing selected still reaches the count == 0 message below.
            if (myProjectDAs.CurrentItem == null && myProjectDAs.SelectedItem == null)
            {
                OnInformation("No DA model selected in project view.");
                return;
            }

            ObservableCollection<DAModel> selectedModels = new ObservableCollection<DAModel>();
            int count = 0;
            string name = "";
            // Each selected model is checked against every open DA tab. l_daUID[j] holds the UIDs
            // of tab j's models, in the same order as the rows of that tab's "Models_in_set" grid.
            for (int i = 0; i < myProjectDAs.SelectedItems.Count; i++)
            {
                bool different = false;
                for (int j = 0; j < TabControl_DAs.Items.Count; j++)
                {
                    // check if the selected model is one we have already displayed in its own tab.
                    for (int k = 0; k < l_daUID[j].Length; k++)
                    {
                        DataGrid myDAModelListG = null;
                        // Each tab's content is a Grid, and its model grid is found by the name
                        // "Models_in_set".
                        Grid g = (Grid)(TabControl_DAs.Items.GetItemAt(j) as TabItem).Content;
                        for (int m = 0; m < g.Children.Count; m++)
                        {
                            var c = g.Children[m] as DataGrid;
                            if (c != null && c.Name == "Models_in_set") myDAModelListG = c;
                        }

                        // A match needs the UID, Name and Created at position k to all agree.
                        // Despite its name, "different" turns true when the model is found.
                        if ((myProjectDAs.SelectedItems[i] as DAModel).UID == l_daUID[j][k] && (myProjectDAs.SelectedItems[i] as DAModel).Name == (myDAModelListG.Items[k] as DAModel).Name && (myProjectDAs.SelectedItems[i] as DAModel).Created == (myDAModelListG.Items[k] as DAModel).Created)
                        {
                            different = true;
                        }
                    }
                    if (different == true)
                    {
                        // The first selected model already on screen selects its tab and ends the
                        // handler. No new tab is made, even for other selected models not yet
                        // open.
                        TabItem ti = (TabItem)TabControl_DAs.Items.GetItemAt(j);
                        ti.IsSelected = true;
                        myTC_ModelsLeft.Visibility = Visibility.Visible;
                        OnDASelect();
                        return;
                    }
                }
                
                selectedModels.Add(myProjectDAs.SelectedItems[i] as DAModel);
                count++;
                name = name + (myProjectDAs.SelectedItems[i] as DAModel).Name + ", ";
            }
            if (count == 0)
            {
                OnInformation("No DA model selected in project view.");
                return;
            }
            // The tab title uses the first model's group. Three models give "3 DA models (Grain)".
            // One model named PLS1 gives "PLS1, (Grain)", because name keeps its trailing ", ".
            if (count > 1)
                CreateDATab(count.ToString() + " DA models (" + selectedModels.ElementAt(0).Group + ")", selectedModels);
            else
                CreateDATab(name + "(" + selectedModels.ElementAt(0).Group + ")", selectedModels);
        }
        #endregion

    }
}
