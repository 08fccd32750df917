/*
 * Runs the window's ANN model commands: it clears sample selections and their plot series, exports
 * sample tables to an Excel workbook, exports model statistics to the clipboard and plots to PNG
 * files, and renames, removes, copies, reorders and groups ANN models. Most project-level commands
 * first copy myProjectANNs.SelectedItems into a local collection, so they work on a fixed snapshot
 * while dialogs are open or collections change. Models are matched by UID across annmodels, each
 * model set's annmodels list and the per-tab l_annUID arrays. That match is how removal refuses
 * models held by a model set and finds the tabs to close. Models and sets are changed in place on
 * these shared collections.
 */
using Accord.Math.Optimization.Losses;
using Accord.MachineLearning.VectorMachines;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics.Kernels;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using RDotNet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Deselect all samples and remove their series from the plots
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnANNSampleListUnselect(object sender, RoutedEventArgs e)
        {
            // The Select flag is a property of each bound PCASample, so it is reset item by item
            // in addition to clearing the list's own selection.
            myANNSampleList.UnselectAll();
            for (int i = 0; i < myANNSampleList.Items.Count; i++)
            {
                (myANNSampleList.ItemsSource as ObservableCollection<PCASample>)[i].Select = false;
            }
            // Series are walked from last to first so that RemoveAt does not shift entries still
            // to be checked. The loop stops above index 0, so the first series always stays. A
            // series that has a TrackerKey also stays, and only series with a null TrackerKey are
            // removed.
            var model = myANNxyPlot.Model;
            for (int i = model.Series.Count; i > 1; i--)
            {
                if (model.Series[i - 1].TrackerKey == null) model.Series.RemoveAt(i - 1);
            }
            // Both the plot model and the view control are invalidated so the plot redraws with
            // the changed series list.
            model.InvalidatePlot(true);
            myANNxyPlot.InvalidatePlot(true);
            // The same removal is repeated for the second plot, again keeping series 0 and every
            // series that has a TrackerKey.
            model = myANNxePlot.Model;
            for (int i = model.Series.Count; i > 1; i--)
            {
                if (model.Series[i - 1].TrackerKey == null) model.Series.RemoveAt(i - 1);
            }
            model.InvalidatePlot(true);
            myANNxePlot.InvalidatePlot(true);
        }

        /// <summary>
        /// Save details of sample based on selected MVA training set to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNSampleListExcel(object sender, RoutedEventArgs e)
        {
            DateTime currentDate = DateTime.Now;
            // The file goes into pathname with a timestamp to the second (yyyyMMdd-HHmmss), so two
            // exports within the same second produce the same file name.
            XLSXfilename = pathname + "\\ANN_Model__" + String.Format("{0:yyyyMMdd-HHmmss}", currentDate) + ".xlsx";
            FileInfo fi = new FileInfo(XLSXfilename);
            var wb = new ClosedXML.Excel.XLWorkbook();
            var workSheet = wb.Worksheets.Add("Sample list");
            // Headers are in row 1 and data starts at row 3 (i + 3), which leaves row 2 empty.
            // Columns 1 to 7 follow the header order.
            workSheet.Cell(1, 1).Value = "Position";
            workSheet.Cell(1, 2).Value = "Select";
            workSheet.Cell(1, 3).Value = "Name";
            workSheet.Cell(1, 4).Value = "Lab";
            workSheet.Cell(1, 5).Value = "Pre";
            workSheet.Cell(1, 6).Value = "Diff";
            workSheet.Cell(1, 7).Value = "t";
            ObservableCollection<PCASample> data = new ObservableCollection<PCASample>();
            // The source table depends on which view is on screen, and the new-model grid takes
            // precedence over the tab control. If neither is visible, the method returns before
            // any file is written or opened.
            if (myNewANNModelGrid.Visibility == Visibility.Visible)
            {
                data = myNewANNData.ItemsSource as ObservableCollection<PCASample>;
            }
            else if (TabControl_ANNs.Visibility == Visibility.Visible)
            {
                data = myANNSampleList.ItemsSource as ObservableCollection<PCASample>;
            }
            else return;
            for (int i = 0; i < data.Count; i++)
            {
                // Each PCASample becomes one row; the Select flag is written as a boolean cell
                // value next to the position.
                workSheet.Cell(i + 3, 1).Value = data[i].Position;
                workSheet.Cell(i + 3, 2).Value = data[i].Select;
                workSheet.Cell(i + 3, 3).Value = data[i].Name;
                workSheet.Cell(i + 3, 4).Value = data[i].Lab;
                workSheet.Cell(i + 3, 5).Value = data[i].Pre;
                workSheet.Cell(i + 3, 6).Value = data[i].Diff;
                workSheet.Cell(i + 3, 7).Value = data[i].t;
            }
            // The wait box is closed once SaveAs returns or fails. A failure while saving is
            // logged and skips opening the file.
            var fmb = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
            if (!SaveWorkbook(wb, XLSXfilename, fmb)) return;
            fmb.Close();
            // Passing a file path to Process.Start opens the saved workbook in the application
            // associated with the .xlsx extension.
            Process.Start(XLSXfilename);
        }

        /// <summary>
        /// Export list of ANN models to clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelOut(Object sender, EventArgs e)
        {
            // Any previous clipboard content is cleared, and the whole table is then built in one
            // string with the separator field between columns.
            Clipboard.Clear();
            string outt = "";
            ObservableCollection<ANNModel> data = (ObservableCollection<ANNModel>)myANNModelList.ItemsSource;
            // Headers map to properties in order: n is Ns, SD is Sd, SEC is Sec, R2_c is R2c,
            // RMSECV is Rmsecv and R2_cv is R2.
            outt += "Name " + separator + " Unit " + separator + " n " + separator + " Mean " + separator + " Min " + separator + " Max " + separator + " SD ";
            outt += separator + " SEC " + separator + " R2_c " + separator + " RMSECV " + separator + " R2_cv\n";
            for (int i = 0; i < data.Count; i++)
            {
                // Each number is rounded to three decimals and printed with exactly three. For
                // example, a Mean of 12.3456 becomes "12.346" and a Mean of 2 becomes "2.000".
                outt += data[i].Name + " " + separator + " " + data[i].Unit + " " + separator + " " + data[i].Ns.ToString() + " " + separator + " " + Math.Round(data[i].Mean, 3).ToString("0.000");
                outt += " " + separator + Math.Round(data[i].Min, 3).ToString("0.000") + " " + separator + " " + Math.Round(data[i].Max, 3).ToString("0.000") + " " + separator +" " + Math.Round(data[i].Sd, 3).ToString("0.000");
                outt += " " + separator + Math.Round(data[i].Sec, 3).ToString("0.000") + " " + separator + " " + Math.Round(data[i].R2c, 3).ToString("0.000");
                outt += " " + separator + Math.Round(data[i].Rmsecv, 3).ToString("0.000") + " " + separator + " " + Math.Round(data[i].R2, 3).ToString("0.000") + "\n";
            }
            // Each model row, like the header, ends with "\n", so the clipboard receives one line
            // per model.
            Clipboard.SetDataObject(outt);
            OnInformation("Saving model data to clipboard finished.");
        }

        /// <summary>
        /// Export plots of selected ANN model to png files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelPlotOut(Object sender, EventArgs e)
        {
            // Nothing is exported if no model is selected in myANNModelList.
            if (!(myANNModelList.SelectedItem is ANNModel))
            {
                OnInformation("No ANN model selected.");
                return;
            }
            String name = (myANNModelList.SelectedItem as ANNModel).Name;
            // Both plots are written at 800 by 800 pixels to pathname as
            // "Model-<name>-xy-<timestamp>.png" and "Model-<name>-xe-<timestamp>.png". The
            // timestamp is read separately for each file, so the two names can differ by a second.
            OxyPlot.Wpf.PngExporter pngExporter = new OxyPlot.Wpf.PngExporter { Width = 800, Height = 800  };
            OxyPlot.Wpf.ExporterExtensions.ExportToFile(pngExporter, myANNxyPlot.Model, pathname + "\\Model-" + name + "-xy-" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png" );
            OxyPlot.Wpf.ExporterExtensions.ExportToFile(pngExporter, myANNxePlot.Model, pathname + "\\Model-" + name + "-xe-" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png" );
            OnInformation("Saving model plots for constituent '" + name + "' to files finished.");
        }

        /// <summary>
        /// Validate selected ANN models
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelVal(Object sender, EventArgs e)
        {
            // Only the first model of this snapshot is used, as the preselected entry in
            // ValANNmodels.
            ObservableCollection<ANNModel> mymodel = new ObservableCollection<ANNModel>();
            if (myProjectANNs.SelectedItem is ANNModel)
            {
                foreach (ANNModel m1 in myProjectANNs.SelectedItems)
                {
                    mymodel.Add(m1);
                }
            }
            // The validation view is opened before the selection is set. If no project model was
            // selected, the view opens without a selection being set here.
            OnValidationOpen(null, null);
            if (mymodel.Count>0) ValANNmodels.SelectedItem = mymodel[0];
          }
        /// <summary>
        /// Rename selected ANN model
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelRename(Object sender, EventArgs e)
        {
            // Exactly one selected model is required. With more than one, a warning appears and
            // nothing changes; ShowMessageAsync is not awaited, so the handler returns while the
            // message is still shown.
            if (myProjectANNs.SelectedItem is ANNModel)
            {
                if (myProjectANNs.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one ANN model to rename.", MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    // This loop runs once, because only one item can be selected on this branch.
                    foreach (ANNModel m1 in myProjectANNs.SelectedItems)
                    {
                        // The generic Question dialog is reused for renaming. The skip and start
                        // inputs are hidden, and myName, myID, myGroup and myUnit carry name,
                        // description, group and unit.
                        Question dialog = new Question();
                        dialog.SkipLbL.Content = "Name:";
                        dialog.mySkip.Visibility = Visibility.Hidden;
                        dialog.myName.Visibility = Visibility.Visible;
                        dialog.myName.Text = m1.Name;
                        dialog.StartLbL.Content = "Description:";
                        dialog.myStart.Visibility = Visibility.Hidden;
                        dialog.myID.Visibility = Visibility.Visible;
                        dialog.myID.Text = m1.Description;
                        dialog.GroupLbL.Visibility = Visibility.Visible;
                        dialog.myGroup.Visibility = Visibility.Visible;
                        dialog.myGroup.Text = m1.Group;
                        // Row r03 gets 30 pixels for the unit line, while rows r04 and r05 are
                        // collapsed to zero height.
                        dialog.r03.Height = new GridLength(30);
                        dialog.CCLbL.Content = "Unit:";
                        dialog.CCLbL.Visibility = Visibility.Visible;
                        dialog.myUnit.Visibility = Visibility.Visible;
                        dialog.myUnit.Text = m1.Unit;
                        dialog.r04.Height = new GridLength(0);
                        dialog.r05.Height = new GridLength(0);
                        dialog.c0.Width = new GridLength(150);
                        dialog.Width = 410;
                        dialog.Height = 210;
                        dialog.Title = "Rename model";
                        // Values are copied back only when the dialog returns true. Cancel leaves
                        // the model unchanged and reports that renaming was aborted.
                        if (dialog.ShowDialog() == true)
                        {
                            m1.Name = dialog.myName.Text;
                            m1.Description = dialog.myID.Text;
                            m1.Group = dialog.myGroup.Text;
                            m1.Unit = dialog.myUnit.Text;
                        }
                        else
                        {
                            OnInformation("Renaming aborted.");
                        }
                    }
                    // The grid is refreshed so it reads the edited properties again.
                    myProjectANNs.Items.Refresh();
                }
            }
            else OnInformation("No ANN model selected.");
        }

        /// <summary>
        /// Remove selected ANN from project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelRemove(Object sender, EventArgs e)
        {
            // The async removal is not awaited, so this handler returns once the removal reaches
            // its first awaited dialog or finishes.
            OnANNModelRemove();
        }
        /// <summary>
        /// Remove selected ANN from project
        /// </summary>
        private async void OnANNModelRemove()
        {
            // The selection is copied before any dialog is awaited, so the set of models processed
            // stays fixed while the user answers and while models are removed.
            ObservableCollection<ANNModel> mymodel = new ObservableCollection<ANNModel>();
            if (myProjectANNs.SelectedItem is ANNModel)
            {
                foreach (ANNModel m1 in myProjectANNs.SelectedItems)
                {
                    mymodel.Add(m1);
                }
                String outt;
                for (int ind = 0; ind < mymodel.Count; ind++)
                {
                    // A model whose UID appears in any model set's annmodels list is refused with
                    // a warning and stays in the project; the scan continues over all sets even
                    // after a hit.
                    Boolean flag_used = false;
                    for (int i1 = 0; i1 < modelsets.Count; i1++)
                    {
                        for (int i2 = 0; i2 < modelsets.ElementAt(i1).annmodels.Count; i2++)
                        {
                            if ((mymodel.ElementAt(ind).UID == modelsets.ElementAt(i1).annmodels.ElementAt(i2).UID)) flag_used = true;
                        }
                    }
                    if (flag_used)
                    {
                        outt = "Model '" + mymodel.ElementAt(ind).Name + "' is used in at least one modelset.\n\n Therefore it cannot be removed from the project.";
                        OnWarning(outt);
                    }
                    else
                    {
                        // Each removable model gets its own Yes/No question, and the questions
                        // appear one after another because each is awaited.
                        var mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No"};
                        outt = "Shall the model '" + mymodel.ElementAt(ind).Name + "' be removed permanently from the project?";
                        var res = await DialogManager.ShowMessageAsync(this, "ANN model " + mymodel.ElementAt(ind).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                        if (res == MessageDialogResult.Affirmative)
                        {
                            ANNModel modelToDelete = mymodel.ElementAt(ind);
                            // check if this is any tab
                            for (int i = TabControl_ANNs.Items.Count; i > 0; i--)
                            {
                                for (int j = l_annUID[(i - 1)].Length; j > 0; j--)
                                {
                                    if (l_annUID[(i - 1)][(j - 1)] == modelToDelete.UID)
                                    {
                                        TabItem tab0 = (TabItem)TabControl_ANNs.Items.GetItemAt(i - 1); // select TabItem
                                        tab0.IsSelected = true; // move focus to its containing TabControl (which will select it)
                                        OnTabThisClose(null, null);
                                        break;
                                    }
                                }
                            }
                            // After its tabs are closed, the model leaves annmodels. A history
                            // Message records its name, its UID, the action text, key[0] + "." +
                            // key[1] and the current Windows user name.
                            annmodels.Remove(modelToDelete);
                            // history

                            Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed ANN model " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                            history.Add(msg);
                        }
                    }
                }
            }
            else OnInformation("No ANN model selected.");
        }

        /// <summary>
        /// Deselect all selected ANN models
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelUnselect(Object sender, EventArgs e)
        {
            OnANNModelUnselect();
        }
        /// <summary>
        /// Deselect all selected ANN models
        /// </summary>
        private void OnANNModelUnselect()
        {
            // Any exception from UnselectAll is written to the error log with its message and
            // stack trace instead of reaching the caller.
            try
            {
                myProjectANNs.UnselectAll();
            }
            catch (Exception r)
            {
                string message = String.Concat(r.Message, "\n\n", r.StackTrace.ToString());
                WriteErrorLog(message);
            }
        }

        /// <summary>
        /// Edit selected ANN models
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelEdit(Object sender, EventArgs e)
        {
            OnANNModelEdit();
        }
        /// <summary>
        /// Edit selected ANN models
        /// </summary>
        private void OnANNModelEdit()
        {
            ObservableCollection<ANNModel> mymodel = new ObservableCollection<ANNModel>();
            if (myProjectANNs.SelectedItem is ANNModel)
            {
                // The cell in column 1 of the selected row receives focus. GetCellContent returns
                // null for a row without a generated container, such as one scrolled out of view
                // under virtualization; then cellParent is null and nothing is focused.
                var cell = myProjectANNs.Columns[1].GetCellContent(myProjectANNs.SelectedItem);
                var cellParent = cell?.Parent as DataGridCell;
                if (cellParent != null)
                {
                    cellParent.Focus();
                }
            }
        }

        /// <summary>
        /// Add selected ANN models to a new or existing model set
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelAdd(Object sender, RoutedEventArgs e)
        {
            // Snapshot of the selected project models to add; every following step uses this list
            // rather than the live selection.
            ObservableCollection<ANNModel> mymodel = new ObservableCollection<ANNModel>();
            if (myProjectANNs.SelectedItem is ANNModel)
            {
                foreach (ANNModel m1 in myProjectANNs.SelectedItems)
                {
                    mymodel.Add(m1);
                }
                // Each set is listed as "Name (group: Group)" when it has a group, otherwise by
                // its name alone. The list is sorted before "create a new model set" is inserted
                // at index 0. That entry therefore stays first, so dialog.index 0 means a new set
                // and any higher index points into the sorted names.
                List<string> sn = new List<string>();
                foreach (ModelSet mn in modelsets)
                {
                    if (mn.Group.Length > 0) sn.Add(mn.Name + " (group: " + mn.Group + ")");
                    else sn.Add(mn.Name);
                }
                Modelset_Selection dialog = new Modelset_Selection();
                dialog.list = sn.OrderBy(f => f).ToList();
                dialog.list.Insert(0, "create a new model set");
                dialog.Machine.Focus();
                dialog.display();

                // Cancel reports that no model set was chosen. An accepted dialog with an index
                // below 0 does nothing.
                if (dialog.ShowDialog() == true)
                {
                    if (dialog.index == 0)
                    {
                        Question spawnDialog = new Question();
                        spawnDialog.Title = "Enter details for new model set?";
                        spawnDialog.SkipLbL.Visibility = Visibility.Visible;
                        spawnDialog.SkipLbL.Content = "Name";
                        spawnDialog.mySkip.Visibility = Visibility.Hidden;
                        spawnDialog.myName.Visibility = Visibility.Visible;
                        spawnDialog.myName.Focus();
                        spawnDialog.StartLbL.Content = "Description:";
                        spawnDialog.myStart.Visibility = Visibility.Hidden;
                        spawnDialog.myID.Visibility = Visibility.Visible;
                        spawnDialog.GroupLbL.Content = "Group:";
                        spawnDialog.GroupLbL.Visibility = Visibility.Visible;
                        spawnDialog.myGroup.Visibility = Visibility.Hidden;
                        spawnDialog.myGroups.Visibility = Visibility.Visible;
                        // The group choices are the empty string plus each distinct trimmed group
                        // already used by a model set; the HashSet drops duplicates such as two
                        // sets with the same group.
                        HashSet<string> groups = new HashSet<string>();
                        groups.Add("");
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            groups.Add(modelsets.ElementAt(i).Group.Trim());
                        }
                        spawnDialog.myGroups.ItemsSource = groups;
                        spawnDialog.myGroups.SelectedIndex = 0;
                        spawnDialog.r03.Height = new GridLength(0);
                        spawnDialog.r05.Height = new GridLength(0);
                        spawnDialog.c0.Width = new GridLength(150);
                        spawnDialog.Width = 410;
                        spawnDialog.ListLbL.Visibility = Visibility.Visible;
                        spawnDialog.ListLbL.Content = "Model sets in project:";
                        spawnDialog.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        spawnDialog.myListSC.Visibility = Visibility.Visible;
                        spawnDialog.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        spawnDialog.checkname = true;
                        spawnDialog.myList.Children.Clear();
                        // The names in project.modelsets are shown as borderless text boxes for
                        // reference while the new name is typed.
                        for (int i = 0; i < project.modelsets.Count; i++)
                        {
                            var item = new System.Windows.Controls.TextBox
                            {
                                Text = project.modelsets.ElementAt(i).Name,
                                BorderThickness = new Thickness(0, 0, 0, 0),
                            };
                            spawnDialog.myList.Children.Add(item);
                        }
                        spawnDialog.myName.Focus();

                        if (spawnDialog.ShowDialog() == true)
                        {
                            // The new set takes its name, description and group from the dialog,
                            // and Created is set to the current time.
                            ModelSet mn1 = new ModelSet();
                            mn1.Name = spawnDialog.myName.Text;
                            mn1.Description = spawnDialog.myID.Text;
                            mn1.Group = spawnDialog.myGroups.Text;
                            mn1.Created = System.DateTime.Now;
                            if (mn1.annmodels == null) mn1.annmodels = new ObservableCollection<ANNModel>();

                            for (int ia = 0; ia < mymodel.Count; ia++)
                            {
                                // No master-number question is asked when the set's Mn is
                                // "different" or its Nc is 0. Answering No returns from the
                                // method, and because the set is added to modelsets only after
                                // this loop, no new set is created in that case.
                                if (mn1.Mn != "different" && mn1.Nc > 0 && mn1.Mn != mymodel.ElementAt(ia).Mn)
                                {
                                    if (MessageBox.Show("Master numbers of model set '" + mn1.Mn + "' \r\nand model to be added '" + mymodel.ElementAt(ia).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No) return;
                                }
                                mn1.annmodels.Add(mymodel.ElementAt(ia));
                            }
                            // Once all models are in, the set joins modelsets and the model set
                            // grid is rebound and made visible.
                            modelsets.Add(mn1);
                            myProjectModelSets.ItemsSource = modelsets;
                            myProjectModelSets.Visibility = Visibility.Visible;
                        }
                    }
                    else if (dialog.index > 0)
                    {
                        // The group suffix is stripped to get back the set name; for example,
                        // "Wheat (group: Cereals)" gives "Wheat". A name without " (group:" is
                        // used as it is.
                        string selname = dialog.list.ElementAt(dialog.index);
                        if (selname.LastIndexOf(" (group:") > 0) selname = selname.Substring(0, selname.LastIndexOf(" (group:")).Trim();
                        // The set is found by name. With duplicate names the last match wins, and
                        // if no name matches, selindex stays 0, the first set.
                        int selindex = 0;
                        for (int j = 0; j < modelsets.Count; j++)
                        {
                            if (modelsets[j].Name == selname) selindex = j;
                        }
                        for (int addmn = 0; addmn < mymodel.Count; addmn++)
                        {
                            if (modelsets.ElementAt(selindex).annmodels == null) modelsets.ElementAt(selindex).annmodels = new ObservableCollection<ANNModel>();
                            // A set that holds no models of any type accepts any model without a
                            // master-number check. Otherwise, a master number that differs from a
                            // set whose Mn is not "different" asks for confirmation. Answering No
                            // returns, and models added earlier in this loop stay in the set.
                            if (modelsets.ElementAt(selindex).models.Count == 0 && modelsets.ElementAt(selindex).localmodels.Count == 0 && modelsets.ElementAt(selindex).mlrmodels.Count == 0 && modelsets.ElementAt(selindex).svmmodels.Count == 0 && modelsets.ElementAt(selindex).annmodels.Count == 0 && modelsets.ElementAt(selindex).pcamodels.Count == 0)
                            {
                            }
                            else if (modelsets.ElementAt(selindex).Mn != "different" && modelsets.ElementAt(selindex).Mn != mymodel.ElementAt(addmn).Mn)
                            {
                                if (MessageBox.Show("Master numbers of model set '" + modelsets.ElementAt(selindex).Mn + "' \r\nand model to be added '" + mymodel.ElementAt(addmn).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No) return;
                            }
                            // A model already in the set (same UID) is not added again. A warning
                            // is shown and the loop continues with the next selected model.
                            bool alreadyInSet = false;
                            for (int ifg = 0; ifg < modelsets.ElementAt(selindex).annmodels.Count; ifg++)
                            {
                                if (modelsets.ElementAt(selindex).annmodels[ifg].UID == mymodel[addmn].UID) alreadyInSet = true;
                            }
                            if (alreadyInSet == false) modelsets.ElementAt(selindex).annmodels.Add(mymodel.ElementAt(addmn));
                            else OnWarning("ANN model '" + mymodel.ElementAt(addmn).Name + "' already part of model set '" + modelsets.ElementAt(selindex).Name + "'.\nOperation stopped.");
                        }
                        myProjectModelSets.ItemsSource = modelsets;
                    }
                }
                else OnInformation("No model set selected.");
            }
            else OnInformation("No ANN model selected.");
        }

        /// <summary>
        /// Duplicate selected ANN models within the project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelCopy(Object sender, EventArgs e)
        {
            OnANNModelCopy();
        }
        /// <summary>
        /// Duplicate selected ANN models within the project
        /// </summary>
        private void OnANNModelCopy()
        {
            ObservableCollection<ANNModel> mymodel = new ObservableCollection<ANNModel>();
            if (myProjectANNs.SelectedItem is ANNModel)
            {
                foreach (ANNModel m1 in myProjectANNs.SelectedItems)
                {
                    mymodel.Add(m1);
                }
                for (int ia = 0; ia < mymodel.Count; ia++)
                {
                    // DeepClone gives the copy its own object graph, so later edits to the copy do
                    // not reach the original. The copy is added only to annmodels and to no model
                    // set.
                    annmodels.Add(Accord.IO.Serializer.DeepClone(mymodel.ElementAt(ia)));
                    // " (Copy)" is appended before the UID is built, so the UID includes the new
                    // name. For a model named "Protein", the UID is "yyyyMMdd-HHmmss-" + "Protein
                    // (Copy)" + "-" + key[1].
                    annmodels.ElementAt(annmodels.Count - 1).Name = annmodels.ElementAt(annmodels.Count - 1).Name + " (Copy)";
                    annmodels.ElementAt(annmodels.Count - 1).UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + annmodels.ElementAt(annmodels.Count - 1).Name + "-" + key[1];
                }
            }
            else OnInformation("No ANN model selected.");
        }

        /// <summary>
        /// Shift models up in DataGrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelMoveUp(Object sender, EventArgs e)
        {
            // This works on myANNModelList and reorders its ItemsSource collection in place. Each
            // selected model moves one place up, in the order the models appear in SelectedItems.
            ObservableCollection<ANNModel> mymodel = new ObservableCollection<ANNModel>();
            foreach (ANNModel m1 in myANNModelList.SelectedItems)
            {
                mymodel.Add(m1);
            }
            for (int i = 0; i < mymodel.Count; i++)
            {
                for (int j = 0; j < (myANNModelList.ItemsSource as ObservableCollection<ANNModel>).Count; j++)
                    if (mymodel[i] == (myANNModelList.ItemsSource as ObservableCollection<ANNModel>)[j])
                    {
                        // If a selected model is already first, the method reports it and returns;
                        // models moved before that stay moved, and later ones are not moved. For
                        // example, with items A, B, C and B then C selected, B moves to 0 and then
                        // C to 1, giving B, C, A.
                        if (j == 0)
                        {
                            OnInformation("Model " + mymodel[i].Name + " is already at top of the ANN models.");
                            return;
                        }
                        (myANNModelList.ItemsSource as ObservableCollection<ANNModel>).Move(j, j - 1);
                    }
            }
        }

        /// <summary>
        /// Shift model down in DataGrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnANNModelMoveDown(Object sender, EventArgs e)
        {
            ObservableCollection<ANNModel> mymodel = new ObservableCollection<ANNModel>();
            foreach (ANNModel m1 in myANNModelList.SelectedItems)
            {
                mymodel.Add(m1);
            }
            // Both loops run from the end, processing the selection in reverse. For example, with
            // items A, B, C and A then B selected, B moves down first to make room and A follows,
            // giving C, A, B.
            for (int i = mymodel.Count - 1; i > -1; i--)
            {
                for (int j = (myANNModelList.ItemsSource as ObservableCollection<ANNModel>).Count - 1; j > -1; j--)
                    if (mymodel[i] == (myANNModelList.ItemsSource as ObservableCollection<ANNModel>)[j])
                    {
                        // If a selected model is already last, the method reports it and returns,
                        // and models moved before that stay where they were moved.
                        if (j == (myANNModelList.ItemsSource as ObservableCollection<ANNModel>).Count - 1)
                        {
                            OnInformation("Model " + mymodel[i].Name + " is already at the end of the ANN models.");
                            return;
                        }
                        (myANNModelList.ItemsSource as ObservableCollection<ANNModel>).Move(j, j + 1);
                    }
            }
        }
    }
}
