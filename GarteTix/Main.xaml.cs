/*
 * Handles PCA and LOCAL model actions of the main window: exporting PCA sample lists, scores and
 * weights to Excel workbooks or the clipboard, renaming, copying, editing and removing PCA models,
 * turning scores into a new sample set, and showing LOCAL models in tabs. The handlers share
 * window fields such as aktivepcamodel, newPCAModels, pcamodels and the per-tab UID arrays. The
 * Excel exports choose their model by which grid or tab control is visible. Both Excel exports
 * build a workbook in memory, save it through SaveWorkbook behind a wait box, and open the file
 * only when saving succeeded. Removal first checks LOCAL, SVM and ANN models and modelsets, then
 * asks, closes the tabs that show the model, drops it and adds a history message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using PlotDLL;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Controls;
using Accord.Statistics.Kernels;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Microsoft.Win32;
using ClosedXML.Excel;
using System.Windows.Interop;
using System.Net.Mail;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using MigraDocCore.Rendering;



namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>

    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Writes the sample list of the PCA model on screen into a one-sheet workbook. The source
        /// depends on what is visible: the new-model grid uses its list and the first entry of
        /// newPCAModels for the name, the PCA tabs use myPCASampleList and aktivepcamodel, and with
        /// neither visible nothing happens.
        /// </summary>
        private void OnPCASampleListExcel(object sender, RoutedEventArgs e)
        {
            string myPCAModelName = "";
            ObservableCollection<PCASample> mysamples = new ObservableCollection<PCASample>();
            if (myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                mysamples = myNewPCAModelList.ItemsSource as ObservableCollection<PCASample>;
                myPCAModelName = newPCAModels[0].Name;
            }
            else if (TabControl_PCAs.Visibility == Visibility.Visible)
            {
                mysamples = myPCASampleList.ItemsSource as ObservableCollection<PCASample>;
                myPCAModelName = aktivepcamodel.Name;
            }
            else return;

            DateTime now = DateTime.Now;

            // The file goes into pathname, named from the model and the current time, for example
            // a model "Wheat" gives PCA_Model_Wheat_yyyyMMdd-HHmmss.xlsx with the date and time
            // filled in.
            XLSXfilename = pathname + @"\PCA_Model_" + myPCAModelName + "_" + String.Format("{0:yyyyMMdd-HHmmss}", now) + @".xlsx";
            FileInfo fi = new FileInfo(XLSXfilename);

            var wb = new XLWorkbook();
            var excel = wb.Worksheets.Add("Sample list");

            // The header is row 1 and the data starts at row 3, so row 2 stays empty. The columns
            // gH, nH and Neighbor take Hvalue, nHvalue and nName of each sample.
            excel.Cell(1, 1).Value = "Position"; excel.Cell(1, 2).Value = "Select"; excel.Cell(1, 3).Value = "Name"; 
            excel.Cell(1, 4).Value = "gH"; excel.Cell(1, 5).Value = "nH"; excel.Cell(1, 6).Value = "Neighbor";
            excel.Cell(1, 7).Value = "T2"; excel.Cell(1, 8).Value = "L"; excel.Cell(1, 9).Value = "X residual";

            for (int i = 0; i < mysamples.Count; i++)
            {
                // Sample i goes to row i + 3, so the first sample is on row 3 and the tenth on row
                // 12.
                excel.Cell(i + 3, 1).Value = mysamples[i].Position; excel.Cell(i + 3, 2).Value = mysamples[i].Select; excel.Cell(i + 3, 3).Value = mysamples[i].Name;
                excel.Cell(i + 3, 4).Value = mysamples[i].Hvalue; excel.Cell(i + 3, 5).Value = mysamples[i].nHvalue; excel.Cell(i + 3, 6).Value = mysamples[i].nName;
                excel.Cell(i + 3, 7).Value = mysamples[i].T2; excel.Cell(i + 3, 8).Value = mysamples[i].L; excel.Cell(i + 3, 9).Value = mysamples[i].Ex;
            }

            // The wait box is closed once SaveAs returns or fails. A failure while saving is
            // logged and skips opening the file.
            var window = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
            if (!SaveWorkbook(wb, XLSXfilename, window)) return;
            window.Close();

            // Starting the .xlsx path hands it to whatever program the system opens it with; this
            // line is reached only after a successful save.
            System.Diagnostics.Process.Start(XLSXfilename);
        }

        /// <summary>
        /// Saves an export workbook. A failure while saving closes the wait box, is logged and
        /// reported, and gives false, so that the caller does not open the file.
        /// </summary>
        private bool SaveWorkbook(XLWorkbook workbook, string filename, HourGlassMessageBox wait)
        {
            try
            {
                workbook.SaveAs(filename);
                return true;
            }
            catch (Exception error)
            {
                wait.Close();
                WriteErrorLog(error.Message + "\n\n" + error.StackTrace);
                OnWarning("Error saving file: " + filename);
                return false;
            }
        }

        /// <summary>
        /// Lets the user edit name, description and group of one selected PCA model. With more than
        /// one selected, only a warning is shown, so the loop below runs for exactly one model.
        /// </summary>
        private void OnPCAModelRename(object sender, EventArgs e)
        {
            if (myProjectPCAs.SelectedItem is PCAModel)
            {
                if (myProjectPCAs.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one PCA model to rename.", MessageDialogStyle.Affirmative, null);
                }
                else
                {
                    foreach (PCAModel mdl in myProjectPCAs.SelectedItems)
                    {
                        // The generic Question dialog is reused: SkipLbL labels the name box,
                        // StartLbL labels the description box in myID, and the group row is made
                        // visible. The skip and start inputs are hidden.
                        Question win = new Question();

                        win.SkipLbL.Content = "Name:";
                        win.mySkip.Visibility = Visibility.Hidden;
                        win.myName.Visibility = Visibility.Visible;
                        win.myName.Text = mdl.Name;

                        win.StartLbL.Content = "Description:";
                        win.myStart.Visibility = Visibility.Hidden;
                        win.myID.Visibility = Visibility.Visible;
                        win.myID.Text = mdl.Description;

                        win.GroupLbL.Visibility = Visibility.Visible;
                        win.myGroup.Visibility = Visibility.Visible;
                        win.myGroup.Text = mdl.Group;

                        win.Title = "Rename model";
                        // The model changes only when the dialog returns true; cancelling keeps
                        // all three old values.
                        if (win.ShowDialog() == true)
                        {
                            mdl.Name = win.myName.Text;
                            mdl.Description = win.myID.Text;
                            mdl.Group = win.myGroup.Text;
                        }
                        else
                        {
                            OnInformation("Renaming aborted.");
                        }
                    }

                    // Redraws the project list rows so that the edited values are shown.
                    myProjectPCAs.Items.Refresh();
                }
            }
            else OnInformation("No PCA model selected.");
        }

        private void OnPCAModelRemove(object sender, EventArgs e)
        {

            OnPCAModelRemove();
        }

        /// <summary>
        /// Removes the selected PCA models one by one, with a separate yes/no dialog for each.
        /// Because each dialog is awaited, the next model is checked only after the previous
        /// answer.
        /// </summary>
        private async void OnPCAModelRemove()
        {
            ObservableCollection<PCAModel> selectedModels = new ObservableCollection<PCAModel>();

            if (myProjectPCAs.SelectedItem is PCAModel)
            {
                // The selection is copied first, so that the list being walked does not change
                // when models are removed from pcamodels.
                foreach (PCAModel mdl in myProjectPCAs.SelectedItems)
                {
                    selectedModels.Add(mdl);
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {



                    bool flag_used = false;
                    bool flag_included = false;
                    // A model counts as used when its UID equals the Database value of any LOCAL,
                    // SVM or ANN model. A model counts as included when its UID appears among the
                    // pcamodels of any modelset. Either case blocks removal with a warning.
                    for (int ii = 0; ii < localmodels.Count; ii++) { if (localmodels.ElementAt(ii).Database != null) if (selectedModels.ElementAt(i).UID == localmodels.ElementAt(ii).Database) flag_used = true; }
                    for (int ii = 0; ii < svmmodels.Count; ii++)   { if (svmmodels.ElementAt(ii).Database  != null) if (selectedModels.ElementAt(i).UID == svmmodels.ElementAt(ii).Database)   flag_used = true; }
                    for (int ii = 0; ii < annmodels.Count; ii++)   { if (annmodels.ElementAt(ii).Database  != null) if (selectedModels.ElementAt(i).UID == annmodels.ElementAt(ii).Database)   flag_used = true; }
                    for (int ii = 0; ii < modelsets.Count; ii++)   { for (int ij = 0; ij < modelsets.ElementAt(ii).pcamodels.Count; ij++) { if (selectedModels.ElementAt(i).UID == modelsets.ElementAt(ii).pcamodels.ElementAt(ij).UID) flag_included = true; } }
                    if (flag_used)
                    {
                        OnWarning("PCA Model '" + selectedModels.ElementAt(i).Name + "' is used in at least one LOCAL, SVM or ANN model." + "\n\n" + " Therefore it cannot be removed from the project.");
                    }
                    else if (flag_included)
                    {
                        OnWarning("PCA Model '" + selectedModels.ElementAt(i).Name + "' is included in at least one modelset." + "\n\n" + " Therefore it cannot be removed from the project.");
                    }
                    else
                    {
                        var mySettings = new MetroDialogSettings()
                        {
                            AffirmativeButtonText = "Yes",
                            NegativeButtonText = "No"
                        };

                        string outt = "Shall the model '" + selectedModels.ElementAt(i).Name + @"' be removed permanently from the project?";

                        MessageDialogResult result = await DialogManager.ShowMessageAsync(this, "PCA model " + selectedModels.ElementAt(i).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                        if (result == MessageDialogResult.Affirmative)
                        {
                            var modelToDelete = selectedModels.ElementAt(i);

                            // Every open PCA tab whose UID array holds the model is closed. Tabs
                            // are walked from last to first, so the indices still to be visited
                            // stay valid if closing removes an item.
                            for (int ii = TabControl_PCAs.Items.Count; ii > 0; ii--)
                            {
                                for (int ij = l_pcaUID[ii - 1].Length; ij > 0; ij--)
                                {
                                    if (l_pcaUID[ii - 1][ij - 1] == modelToDelete.UID)
                                    {
                                        // The tab is selected first because OnTabThisClose is
                                        // called with null arguments and so gets no tab from its
                                        // caller. The break only leaves the UID loop of this tab;
                                        // the walk over tabs goes on.
                                        TabItem tab0 = (TabItem)TabControl_PCAs.Items.GetItemAt(ii - 1);
                                        tab0.IsSelected = true;
                                        OnTabThisClose(null, null);
                                        break;
                                    }

                                }
                            }
                            pcamodels.Remove(modelToDelete);

                            // The history entry records the name, UID, the text "removed PCA
                            // model", key[0] and key[1] joined by a dot, and the Windows user
                            // name.
                            Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed PCA model " + modelToDelete.Name, key[0] + @"." + key[1], System.Environment.UserName);
                            history.Add(msg);
                        }

                    }
                }
            }
            else OnInformation("No PCA model selected.");
        }

        private void OnPCAModelUnselect1(object sender, EventArgs e)
        {
            OnPCAModelUnselect1();

        }

        /// <summary>
        /// Clears the selection of the project PCA list. An exception is only written to the error
        /// log and is not shown to the user.
        /// </summary>
        private void OnPCAModelUnselect1()
        {
            try
            {
                myProjectPCAs.UnselectAll();
            }
            catch (Exception error)
            {
                string stackt;
                stackt = error.Message + "\n\n" + error.StackTrace.ToString();
                WriteErrorLog(stackt);
            }
        }

        private void OnPCAModelEdit(object sender, EventArgs e)
        {
            OnPCAModelEdit();
        }

        private void OnPCAModelEdit()
        {

            ObservableCollection<PCAModel> selectedModels = new ObservableCollection<PCAModel>();

            // Only acts when the selected item is a PCAModel. Focusing the cell in column 1
            // starts in-grid editing of that value.
            if (myProjectPCAs.SelectedItem is PCAModel)
            {
                // GetCellContent gives null when the row has no generated cell; the
                // null-conditional Parent lookup then leaves cell null and nothing is focused.
                FrameworkElement element = myProjectPCAs.Columns[1].GetCellContent(myProjectPCAs.SelectedItem);
                var cell = element?.Parent as DataGridCell;
                if (cell != null) {
                    cell.Focus();
                }
            }
        }

        private void OnPCAModelCopy(object sender, EventArgs e)
        {
            OnPCAModelCopy();
        }

        /// <summary>
        /// Appends a deep clone of each selected PCA model to pcamodels and then renames the new
        /// last entry. The original stays as it was.
        /// </summary>
        private void OnPCAModelCopy()
        {
            ObservableCollection<PCAModel> selectedModels = new ObservableCollection<PCAModel>();

            if (myProjectPCAs.SelectedItem is PCAModel)
            {
                foreach (PCAModel mdl in myProjectPCAs.SelectedItems)
                {
                    selectedModels.Add(mdl);
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    pcamodels.Add(Accord.IO.Serializer.DeepClone(selectedModels.ElementAt(i)));
                    // The copy gets " (Copy)" appended to its name. Its UID is then built from the
                    // current time, that new name and key[1]; for a model "Wheat" this gives
                    // yyyyMMdd-HHmmss-Wheat (Copy)- followed by key[1].
                    pcamodels.ElementAt(pcamodels.Count - 1).Name = pcamodels.ElementAt(pcamodels.Count - 1).Name + " (Copy)";
                    pcamodels.ElementAt(pcamodels.Count - 1).UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + pcamodels.ElementAt(pcamodels.Count - 1).Name + "-" + key[1];
                }

            }
            else OnInformation("No PCA model selected.");
        }

        /// <summary>
        /// Puts the weights of aktivepcamodel on the clipboard as text. Cells are split by
        /// separator and rows by newlines, so it can be pasted into a spreadsheet.
        /// </summary>
        private void OnPCAModelLoadingsOut(object sender, EventArgs e)
        {
            Clipboard.Clear();

            string myout = "Weights" + separator + "Wavelength [nm]\nFactor";
            // The header lists a wavelength only for points whose Oi flag is 1. Points are spread
            // evenly from Sw to Ew: with Sw 1000, Ew 2000 and Nw 11 the step is 100, so i = 3
            // gives 1300.
            for (int i = 0; i < aktivepcamodel.Nw; i++) if (aktivepcamodel.Oi[i] == 1) myout = myout + separator + (aktivepcamodel.Sw + i * (aktivepcamodel.Ew - aktivepcamodel.Sw) / (aktivepcamodel.Nw - 1)).ToString();
            // One row per factor, starting with its number from 1, then all of that factor's
            // weights.
            for (int i = 0; i < aktivepcamodel.factors.Count; i++)
            {
                myout = myout + "\n" + (i + 1).ToString();
                for (int j = 0; j < aktivepcamodel.factors.ElementAt(i).Weights.Length; j++)
                    myout = myout + separator + aktivepcamodel.factors.ElementAt(i).Weights.ElementAt(j).ToString();
            }

            Clipboard.SetDataObject(myout);

            OnInformation("Saving weights to clipboard finished.");
        }

        /// <summary>
        /// Copies the scores of aktivepcamodel to the clipboard. The first row numbers the factors
        /// from 1, and each further row holds one sample's name and its score on every factor.
        /// </summary>
        private void OnPCAModelScoresOut(object sender, EventArgs e)
        {
            Clipboard.Clear();

            string myout = "Scores" + separator + "Factor\nSample";
            for (int i = 0; i < aktivepcamodel.factors.Count; i++) myout = myout + separator + (i + 1).ToString();
            for (int i = 0; i < aktivepcamodel.samples.Count; i++)
            {
                myout = myout + "\n" + aktivepcamodel.samples.ElementAt(i).Name;
                for (int j = 0; j < aktivepcamodel.factors.Count; j++)
                    myout = myout + separator + aktivepcamodel.factors.ElementAt(j).Scores.ElementAt(i).ToString();
            }


            Clipboard.SetDataObject(myout);
            OnInformation("Saving scores to clipboard finished.");
        }

        /// <summary>
        /// Turns the scores of aktivepcamodel into a new sample set in which each sample's spectrum
        /// is its score vector. The x axis runs over the components: with three factors, Sw 1 and
        /// Ew = Nw = 3 give the points 1, 2 and 3.
        /// </summary>
        private void OnPCAModelScoresSave(object sender, EventArgs e)
        {
            Serie mysample = new Serie();
            mysample.Created = DateTime.Now;
            mysample.Sw = 1;
            mysample.Ew = aktivepcamodel.factors.Count;
            mysample.Nw = aktivepcamodel.factors.Count;
            mysample.Mn = aktivepcamodel.Mn;
            mysample.Name = "PCA Scores from " + aktivepcamodel.Name;
            mysample.Type = "PCA scores";
            mysample.xUnit = "component";
            mysample.yUnit = "arbitrary";
            mysample.Source = aktivepcamodel.UID;

            // Only the name, unit and active flag of each constituent are carried over into new
            // Constituent objects.
            for (int i = 0; i < aktivepcamodel.constituents.Count; i++)
            {
                Constituent c = new Constituent();
                c.Name = aktivepcamodel.constituents.ElementAt(i).Name;
                c.Unit = aktivepcamodel.constituents.ElementAt(i).Unit;
                c.Active = aktivepcamodel.constituents.ElementAt(i).Active;
                mysample.constituents.Add(c);
            }

            for (int i = 0; i < aktivepcamodel.samples.Count; i++)
            {
                Sample x = new Sample();
                x.Position = i + 1;
                x.Name = aktivepcamodel.samples.ElementAt(i).Name;
                x.Spect = new float[aktivepcamodel.factors.Count];
                // Spectrum point j of sample i is that sample's score on factor j, stored as
                // float.
                for (int j = 0; j < aktivepcamodel.factors.Count; j++) x.Spect[j] = (float)aktivepcamodel.factors.ElementAt(j).Scores.ElementAt(i);

                // The lab array length comes from the first sample, and its values come from each
                // sample's own Labs.
                x.Lab = new float[aktivepcamodel.samples.ElementAt(0).Labs.Length];
                for (int j = 0; j < aktivepcamodel.samples.ElementAt(i).Labs.Length; j++) x.Lab[j] = (float)aktivepcamodel.samples.ElementAt(i).Labs.ElementAt(j);

                mysample.samples.Add(x);
            }

            Question win = new Question();
            win.Title = "Enter information";
            win.SkipLbL.Content = "Name for sample set:";
            win.mySkip.Visibility = Visibility.Hidden;
            win.myName.Visibility = Visibility.Visible;
            win.myName.Focus();
            win.StartLbL.Content = "Description:";
            win.myStart.Visibility = Visibility.Hidden;
            win.myID.Visibility = Visibility.Visible;
            win.myID.Text = "PCA scores from " + aktivepcamodel.UID;
            win.GroupLbL.Content = "Group:";
            win.GroupLbL.Visibility = Visibility.Visible;
            win.myGroup.Visibility = Visibility.Hidden;
            win.myGroups.Visibility = Visibility.Visible;
            // The group choices are an empty entry, the model's group and the groups of all
            // series, each trimmed. The HashSet drops duplicates, so a group shared by several
            // series appears once.
            var groupsissue = new HashSet<string>();
            groupsissue.Add("");
            if (aktivepcamodel != null) if (aktivepcamodel.Group != null) groupsissue.Add(aktivepcamodel.Group.Trim());
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Group != null) groupsissue.Add(series.ElementAt(i).Group.Trim());
            }
            win.myGroups.ItemsSource = groupsissue;
            // The model's group is preselected when it exists, otherwise the first entry, which is
            // the empty string added first.
            if (aktivepcamodel != null && aktivepcamodel.Group != null) win.myGroups.SelectedItem = aktivepcamodel.Group;
            else win.myGroups.SelectedIndex = 0;
            win.myGroup.Text = aktivepcamodel.Group;
            win.myName.Text = aktivepcamodel.Name + " (PCA)";

            win.ListLbL.Visibility = Visibility.Visible;
            win.ListLbL.Content = "Sample sets in project:";
            win.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            win.myListSC.Visibility = Visibility.Visible;
            win.myListSC.Margin = new Thickness(0, 10, 5, 5);

            win.checkname = true;
            win.r03.Height = new GridLength(0);
            win.r05.Height = new GridLength(0);
            win.c0.Width = new GridLength(150);
            win.Width = 410;
            // The existing sample set names are listed as borderless text boxes so that the user
            // can see which names are already taken.
            for (int i = 0; i < project.series.Count; i++)
            {
                TextBox mytitle = new TextBox();
                mytitle.Text = project.series.ElementAt(i).Name;
                mytitle.BorderThickness = new Thickness(0);
                win.myList.Children.Add((UIElement)mytitle);
            }

            if (win.ShowDialog() == true)
            {
                mysample.Name = win.name;
                mysample.Description = win.id;
                // The group is read from myGroup.Text, which was set to the model's group before
                // the dialog opened.
                mysample.Group = win.myGroup.Text;
                series.Add(mysample);
            }
            else
            {
                OnInformation("Saving scores aborted.");
            }

            OnInformation("Saving scores to new sample set finished.");
        }

        /// <summary>
        /// Writes scores and weights of the model on screen to a two-sheet workbook. The model is
        /// chosen like the sample list export: the first new model when the new-model grid is
        /// visible, otherwise aktivepcamodel when the PCA tabs are visible.
        /// </summary>
        private void OnPCAModelExcel(object sender, EventArgs e)
        {
            PCAModel myPCAModel = null;
            if (myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                myPCAModel = newPCAModels.ElementAt(0);
            }
            else if (TabControl_PCAs.Visibility == Visibility.Visible)
            {
                myPCAModel = aktivepcamodel;
            }
            else return;

            DateTime now = DateTime.Now;

            XLSXfilename = pathname + @"\PCA_Model_" + myPCAModel.Name + "_" + String.Format("{0:yyyyMMdd-HHmmss}", now) + @".xlsx";
            FileInfo fi = new FileInfo(XLSXfilename);

            var wb = new XLWorkbook();
            var excel = wb.Worksheets.Add("Scores");

            // scores
            excel.Cell(1, 1).Value = "Sample/factor";
            for (int i = 0; i < myPCAModel.factors.Count; i++) // factors and numbering
            {
                excel.Cell(1, 2 + i).Value = i + 1;
            }
            // Rows 2 to Ns + 1 hold the samples, numbered from 1, with factor j in column j + 2
            // under the factor numbers in row 1.
            for (int i = 0; i < myPCAModel.Ns; i++) // samples and numbering
            {
                excel.Cell(i + 2, 1).Value = i + 1;
                for (int j = 0; j < myPCAModel.factors.Count; j++)
                {
                    excel.Cell(i + 2, 2 + j).Value = myPCAModel.factors[j].Scores[i];
                }
            }

            // weights
            excel = wb.Worksheets.Add("Loadings");
            excel.Cell(1, 1).Value = "Data point/factor";
            for (int i = 0; i < myPCAModel.factors.Count; i++) // factors and numbering
            {
                excel.Cell(1, 2 + i).Value = i + 1;
            }
            // The number of data point rows is taken from the Loadings length of the first factor,
            // while the cells are filled from each factor's Weights.
            for (int i = 0; i < myPCAModel.factors[0].Loadings.Length; i++) // data points and numbering
            {
                excel.Cell(i + 2, 1).Value = i + 1;
                for (int j = 0; j < myPCAModel.factors.Count; j++)
                {
                    excel.Cell(i + 2, 2 + j).Value = myPCAModel.factors[j].Weights[i];
                }
            }

            for (int i = 0; i < myPCAModel.factors.Count; i++) // factors and numbering
            {
                // The eigenvalues sit two empty rows below the last data point: with 200 data
                // points the data fills rows 2 to 201 and the eigenvalues go to row 204.
                excel.Cell(myPCAModel.factors[0].Loadings.Length + 4, 2 + i).Value = myPCAModel.factors[i].Eigenvalue;
            }

            var window = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
            if (!SaveWorkbook(wb, XLSXfilename, window)) return;
            window.Close();

            System.Diagnostics.Process.Start(XLSXfilename);
        }

        /// <summary>
        /// Starts a process on the path stored in nmdl5.pathname. Any failure is logged and shown
        /// as a warning instead of being thrown.
        /// </summary>
        private void OnDetailPCA(object sender, EventArgs e)
        {

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = nmdl5.pathname;
            try
            {
                p.Start();
            }
            catch (Exception error)
            {
                string stackt;
                stackt = error.Message + "\n\n" + error.StackTrace.ToString();
                WriteErrorLog(stackt);
                OnWarning("Error opening Excel file: " + nmdl5.pathname);
            }
        }

        private void OnLOCALSelect(object sender, RoutedEventArgs e)
        {
            OnLOCALSelect();
        }

        /// <summary>
        /// Shows the LOCAL model view after ClearScreen and sizes its two plots as equal squares.
        /// The null checks let this run before the controls exist.
        /// </summary>
        private void OnLOCALSelect()
        {
            ClearScreen();
            if (myLOCALModelList != null)
            {
                myLOCALModelList.Visibility = Visibility.Visible;
                // The side is the smaller of half the width left after 150 and the height less
                // 380: a 1350 wide, 900 high window gives min(600, 520), so 520.
                double smallwidth = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);

                if (myLOCALxyPlot != null)
                {
                    myLOCALxyPlot.Height = smallwidth;
                    myLOCALxyPlot.Width = smallwidth;
                }
                if (myLOCALxePlot != null)
                {
                    myLOCALxePlot.Height = smallwidth;
                    myLOCALxePlot.Width = smallwidth;
                }
                myLOCALModelList.Width = this.Width - 130;

            }

            TabControl_LOCALs.Visibility = Visibility.Visible;
            myTC_ModelsLeft.Visibility = Visibility.Visible;

        }

        private void OnProjectLOCALsMouseUp(object sender, EventArgs e)
        {
            OnProjectLOCALsMouseUp();
        }

        private void OnProjectLOCALsMouseUp(object sender, MouseButtonEventArgs e)
        {
            OnProjectLOCALsMouseUp();
        }

        /// <summary>
        /// Opens the marked LOCAL models. If any of them is already shown in a tab, that tab is
        /// selected instead; otherwise all marked models go into one new tab. The three overloads
        /// let mouse and other events share this code.
        /// </summary>
        private void OnProjectLOCALsMouseUp()
        {
            if (localmodels.Count == 0)
            {
                OnInformation("No LOCAL models in project.");
            }
            else if (myProjectLOCALs.SelectedItems.Count == 0)
            {
                OnInformation("No LOCAL model marked in project view.");
            }
            else
            {
                ObservableCollection<LOCALModel> selectedModels = new ObservableCollection<LOCALModel>();
                int count = 0;
                string names = "";
                for (int i = 0; i < myProjectLOCALs.SelectedItems.Count; i++)
                {
                    bool found = false;
                    for (int ii = 0; ii < TabControl_LOCALs.Items.Count; ii++)
                    {
                        // l_localUID[ii] holds the UIDs of tab ii in the same order as its
                        // "Models_in_set" grid. A tab matches only when UID, name and creation
                        // time at the same index agree with the marked model.
                        for (int ij = 0; ij < l_localUID[ii].Length; ij++)
                        {
                            DataGrid modelgrid = null;
                            Grid tabgrid = (Grid)((TabItem)TabControl_LOCALs.Items.GetItemAt(ii)).Content;
                            for (int ik = 0; ik < tabgrid.Children.Count; ik++)
                            {
                                DataGrid grid = tabgrid.Children[ik] as DataGrid;
                                if (grid != null && grid.Name == "Models_in_set") modelgrid = grid;
                            }
                            if ((myProjectLOCALs.SelectedItems[i] as LOCALModel).UID == l_localUID[ii][ij]
                                && (myProjectLOCALs.SelectedItems[i] as LOCALModel).Name == (modelgrid.Items[ij] as LOCALModel).Name
                                && (myProjectLOCALs.SelectedItems[i] as LOCALModel).Created == (modelgrid.Items[ij] as LOCALModel).Created)
                            {
                                found = true;
                            }
                        }
                        // The first matching tab is selected and the method returns, so the
                        // remaining marked models are not looked at and no new tab is made.
                        if (found)
                        {
                            TabItem tab0 = (TabItem)TabControl_LOCALs.Items.GetItemAt(ii);
                            tab0.IsSelected = true;
                            myTC_ModelsLeft.Visibility = Visibility.Visible;
                            OnLOCALSelect();
                            return;
                        }
                    }
                    selectedModels.Add(myProjectLOCALs.SelectedItems[i] as LOCALModel);
                    count++;
                    names = names + (myProjectLOCALs.SelectedItems[i] as LOCALModel).Name + " ";
                }
                // The tab title uses the first model's group: three models give "3 LOCAL models
                // (G1)", and one model "Alpha" gives "Alpha (G1)", because each name is followed
                // by a space.
                if (count > 1) CreateLOCALTab(count.ToString() + " LOCAL models (" + selectedModels.ElementAt(0).Group + ")", selectedModels);
                else CreateLOCALTab(names + "(" + selectedModels.ElementAt(0).Group + ")", selectedModels);
            }
        }

    }
}
