/*
 * Handles the window's actions on SVM models and on the sample list behind the SVM plots. Choosing
 * samples toggles their Select flags and adds overlay ScatterSeries to two plot models:
 * mySVMxyPlot shows Lab against Pre, and mySVMxePlot shows Lab against Diff. Unselecting strips
 * those overlays again. The other handlers do the following: export the sample list to a
 * spreadsheet, copy model statistics to the clipboard as text split by separator, save both plots
 * as PNG files under pathname, and rename, validate, remove, unselect or focus models in the
 * myProjectSVMs grid. Removal first checks the modelsets for use, then closes tabs whose l_svmUID
 * entry holds the model's UID, and records a Message in history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.ComponentModel;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using HelixToolkit.Wpf;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Data;
using System.Data.SQLite;
using System.Dynamic;
using Renci.SshNet;
using Newtonsoft.Json.Linq;
using Accord.Math;
using Accord.Statistics.Models.Regression.Linear;
using System.Diagnostics.Eventing.Reader;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Column separator for the clipboard text built in OnSVMModelOut. A tab lets the pasted
        /// lines split into columns.
        /// </summary>
        public string separator = "\t";


        /// <summary>
        /// Each call appends new overlay series to both plots, and they pile up until
        /// OnSVMSampleListUnselect removes them. Example: selecting samples 3 and 5 while sample 3
        /// is unmarked sets both flags to true and adds one orange series with two points to each
        /// plot.
        /// </summary>
        private void OnSVMSampleListSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mySVMSampleList.SelectedItems.Count > 0)
            {
                // The first selected item's flag decides the branch for the whole selection, so in
                // a mixed selection every item follows the first one.
                if (!(mySVMSampleList.SelectedItems[0] as PCASample).Select)
                {
                    for (int j = 0; j < mySVMSampleList.SelectedItems.Count; j++)
                    {
                        int id = (mySVMSampleList.SelectedItems[j] as PCASample).Position - 1;
                        (mySVMSampleList.SelectedItems[j] as PCASample).Select = true;
                    }

                    var model = mySVMxyPlot.Model;

                    // sPoints is reassigned, not cleared, because the series added below keeps
                    // this list as its ItemsSource. Clearing it would empty the xy overlay when
                    // the xe list is built.
                    sPoints = new List<ScatterPoint>();
                    for (int i = 0; i < mySVMSampleList.SelectedItems.Count; i++)
                    {
                        // The arguments are x = Lab, y = Pre, size 4, value Hvalue, and a tag such
                        // as "7 - name" built from Position and Name.
                        sPoints.Add(new ScatterPoint((mySVMSampleList.SelectedItems[i] as PCASample).Lab,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Pre, 4,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Hvalue, (mySVMSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (mySVMSampleList.SelectedItems[i] as PCASample).Name));
                    }
                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerFill = OxyColors.Orange;
                        sSeries.MarkerSize = 10;
                        // An empty title keeps the overlay out of the legend. TrackerKey is left
                        // null, which is how OnSVMSampleListUnselect recognises overlays.
                        sSeries.Title = "";
                        model.Series.Add(sSeries);
                        mySVMxyPlot.Model = model;
                        // Invalidating with true makes OxyPlot re-read ItemsSource, so the new
                        // points are drawn.
                        mySVMxyPlot.Model.InvalidatePlot(true);
                        mySVMxyPlot.InvalidatePlot(true);
                    }

                    // This repeats the same overlay for the error plot, using Diff instead of Pre
                    // as the y value.
                    model = mySVMxePlot.Model;

                    sPoints = new List<ScatterPoint>();
                    for (int i = 0; i < mySVMSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((mySVMSampleList.SelectedItems[i] as PCASample).Lab,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Diff, 4,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Hvalue, (mySVMSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (mySVMSampleList.SelectedItems[i] as PCASample).Name));
                    }
                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerFill = OxyColors.Orange;
                        sSeries.MarkerSize = 10;
                        sSeries.Title = "";
                        model.Series.Add(sSeries);
                        mySVMxePlot.Model = model;
                        mySVMxePlot.Model.InvalidatePlot(true);
                        mySVMxePlot.InvalidatePlot(true);
                    }
                }
                else
                {
                    // The clearing branch resets the flags and adds another overlay with the
                    // default marker fill. It does not remove the earlier orange series.
                    for (int j = 0; j < mySVMSampleList.SelectedItems.Count; j++)
                    {
                        int id = (mySVMSampleList.SelectedItems[j] as PCASample).Position - 1;
                        (mySVMSampleList.SelectedItems[j] as PCASample).Select = false;
                    }

                    var model = mySVMxyPlot.Model;

                    sPoints = new List<ScatterPoint>();
                    for (int i = 0; i < mySVMSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((mySVMSampleList.SelectedItems[i] as PCASample).Lab,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Pre, 4,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Hvalue, (mySVMSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (mySVMSampleList.SelectedItems[i] as PCASample).Name));
                    }
                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerSize = 10;
                        sSeries.Title = "";
                        model.Series.Add(sSeries);
                        mySVMxyPlot.Model = model;
                        mySVMxyPlot.Model.InvalidatePlot(true);
                        mySVMxyPlot.InvalidatePlot(true);
                    }

                    model = mySVMxePlot.Model;

                    sPoints = new List<ScatterPoint>();
                    for (int i = 0; i < mySVMSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((mySVMSampleList.SelectedItems[i] as PCASample).Lab,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Diff, 4,
                            (mySVMSampleList.SelectedItems[i] as PCASample).Hvalue, (mySVMSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (mySVMSampleList.SelectedItems[i] as PCASample).Name));
                    }
                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerSize = 10;
                        sSeries.Title = "";
                        model.Series.Add(sSeries);
                        mySVMxePlot.Model = model;
                        mySVMxePlot.Model.InvalidatePlot(true);
                        mySVMxePlot.InvalidatePlot(true);
                    }
                }
            }
        }

        /// <summary>
        /// The Select flags are reset through ItemsSource, which must be an
        /// ObservableCollection&lt;PCASample&gt; with as many entries as Items.
        /// </summary>
        private void OnSVMSampleListUnselect(object sender, RoutedEventArgs e)
        {
            mySVMSampleList.UnselectAll();
            for (int j = 0; j < mySVMSampleList.Items.Count; j++)
            {
                (mySVMSampleList.ItemsSource as ObservableCollection<PCASample>)[j].Select = false;
            }

            var model = mySVMxyPlot.Model;

            // The loop walks backward from the last series down to index 1, so series 0 is always
            // kept and each removal does not shift indexes still to be visited. Only series with a
            // null TrackerKey are removed. Example: [base, keyed, overlay, overlay] gives i = 4
            // and i = 3 removing both overlays, while i = 2 keeps the keyed series.
            for (int i = model.Series.Count; i > 1; i--)
            {
                if (model.Series[i - 1].TrackerKey == null) model.Series.RemoveAt(i - 1);
            }
            model.InvalidatePlot(true);
            mySVMxyPlot.InvalidatePlot(true);

            model = mySVMxePlot.Model;

            for (int i = model.Series.Count; i > 1; i--)
            {
                if (model.Series[i - 1].TrackerKey == null) model.Series.RemoveAt(i - 1);
            }
            model.InvalidatePlot(true);
            mySVMxePlot.InvalidatePlot(true);
        }


        /// <summary>
        /// The file goes to pathname under a name stamped with the current time in yyyyMMdd-HHmmss
        /// form. It is opened after a successful save.
        /// </summary>
        private void OnSVMSampleListExcel(object sender, RoutedEventArgs e)
        {
            DateTime dt = DateTime.Now;
            XLSXfilename = pathname + "\\SVM_Model__" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".xlsx";
            FileInfo fileInfo = new FileInfo(XLSXfilename);

            var wbook = new ClosedXML.Excel.XLWorkbook();

            var ws = wbook.Worksheets.Add("Sample list");

            // Headers go on row 1. Data starts on row 3, which leaves row 2 empty.
            ws.Cell(1, 1).Value = "Position";
            ws.Cell(1, 2).Value = "Select";
            ws.Cell(1, 3).Value = "Name";
            ws.Cell(1, 4).Value = "Lab";
            ws.Cell(1, 5).Value = "Pre";
            ws.Cell(1, 6).Value = "Diff";
            ws.Cell(1, 7).Value = "t";

            ObservableCollection<PCASample> p = new ObservableCollection<PCASample>();
            // The new-model grid takes priority when it is visible. If neither view is visible,
            // the method returns and the unsaved workbook is dropped.
            if (myNewSVMModelGrid.Visibility == Visibility.Visible)
            {
                p = myNewSVMData.ItemsSource as ObservableCollection<PCASample>;
            }
            else if (TabControl_SVMs.Visibility == Visibility.Visible)
            {
                p = mySVMSampleList.ItemsSource as ObservableCollection<PCASample>;
            }
            else return;
            // Sample i goes to row i + 3, so the first sample lands on row 3.
            for (int i = 0; i < p.Count(); i++)
            {
                ws.Cell(i + 3, 1).Value = p[i].Position;
                ws.Cell(i + 3, 2).Value = p[i].Select;
                ws.Cell(i + 3, 3).Value = p[i].Name;
                ws.Cell(i + 3, 4).Value = p[i].Lab;
                ws.Cell(i + 3, 5).Value = p[i].Pre;
                ws.Cell(i + 3, 6).Value = p[i].Diff;
                ws.Cell(i + 3, 7).Value = p[i].t;
            }
            HourGlassMessageBox hg = new HourGlassMessageBox("Saving file: " + XLSXfilename, "Please wait");
            // When SaveWorkbook returns false, the method ends before hg.Close and before the file
            // is opened.
            if (!SaveWorkbook(wbook, XLSXfilename, hg)) return;
            hg.Close();
            // Starting a process with the file path opens the workbook in the application
            // associated with .xlsx.
            System.Diagnostics.Process.Start(XLSXfilename);
        }


        /// <summary>
        /// The clipboard is replaced with a header line of 11 columns plus one line per model in
        /// mySVMModelList. Each cell has spaces on both sides of the separator.
        /// </summary>
        private void OnSVMModelOut(object sender, EventArgs e)
        {
            Clipboard.Clear();
            string tvalR = "";

            ObservableCollection<SVMModel> m = (ObservableCollection<SVMModel>)mySVMModelList.ItemsSource;

            tvalR = tvalR + "Name " + separator + " Unit " + separator + " n " + separator + " Mean " + separator
                + " Min " + separator + " Max " + separator + " SD ";
            tvalR = tvalR
                + separator + " SEC " + separator + " R2_c " + separator + " RMSECV " + separator + " R2_cv\n"; //11
            for (int n = 0; n < m.Count; n++)
            {
                // Ns is written unrounded. Every other statistic is rounded to 3 decimals and
                // shown with exactly three digits, for example 1.23456 becomes "1.235" and 2.5
                // becomes "2.500".
                tvalR = tvalR + m[n].Name + " " + separator + " " + m[n].Unit + " " + separator + " " + m[n].Ns.ToString() + " " + separator + " " + Math.Round(m[n].Mean, 3).ToString("0.000");
                tvalR = tvalR
                    + " " + separator + " " + Math.Round(m[n].Min, 3).ToString("0.000") + " " + separator + " " + Math.Round(m[n].Max, 3).ToString("0.000") + " " + separator + " " + Math.Round(m[n].Sd, 3).ToString("0.000");
                tvalR = tvalR
                    + " " + separator + " " + Math.Round(m[n].Sec, 3).ToString("0.000") + " " + separator + " " + Math.Round(m[n].R2c, 3).ToString("0.000");
                tvalR = tvalR
                    + " " + separator + " " + Math.Round(m[n].Rmsecv, 3).ToString("0.000") + " " + separator + " " + Math.Round(m[n].R2, 3).ToString("0.000") + "\n"; //11
            }
            Clipboard.SetDataObject(tvalR);
            OnInformation("Saving model data to clipboard finished.");
        }

        private void OnSVMModelPlotOut(object sender, EventArgs e)
        {
            // Needs a model selected in mySVMModelList; a missing selection is reported.
            if (!(mySVMModelList.SelectedItem is SVMModel))
            {
                OnInformation("No SVM model selected.");
                return;
            }
            string model_name = (mySVMModelList.SelectedItem as SVMModel).Name;
            // Both plots are rendered at 800 × 800 pixels. The model name goes straight into the
            // file names, which follow the pattern Model-name-xy-stamp.png and
            // Model-name-xe-stamp.png.
            var exporter = new OxyPlot.Wpf.PngExporter { Width = 800, Height = 800 };
            exporter.ExportToFile(mySVMxyPlot.Model, pathname + "\\Model-" + model_name + "-xy-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".png");
            exporter.ExportToFile(mySVMxePlot.Model, pathname + "\\Model-" + model_name + "-xe-" + DateTime.Now.ToString("yyyyMMdd-hHHmmss") + ".png");
            OnInformation("Saving model plots for constituent '" + model_name + "' to files finished.");
        }

        /// <summary>
        /// Opens the validation view and preselects the first model chosen in myProjectSVMs. Any
        /// further selected models are collected but not used.
        /// </summary>
        private void OnSVMModelVal(object sender, EventArgs e)
        {
            ObservableCollection<SVMModel> myNewModels = new ObservableCollection <SVMModel>();
            if (myProjectSVMs.SelectedItem is SVMModel)
            {
                foreach (SVMModel m in myProjectSVMs.SelectedItems)
                {
                    myNewModels.Add(m);
                }
            }
            // The validation view is opened before ValSVMmodels gets its selection. The selection
            // is set only when at least one model was chosen.
            OnValidationOpen(null, null);
            if (myNewModels.Count > 0)
                ValSVMmodels.SelectedItem = myNewModels[0];
        }

        /// <summary>
        /// Renaming works on exactly one selected model. The Question dialog is reused with
        /// relabelled fields for name, description, group and unit.
        /// </summary>
        private void OnSVMModelRename(object sender, EventArgs e)
        {
            if (myProjectSVMs.SelectedItem is SVMModel)
            {
                if (myProjectSVMs.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one SVM model to rename.");
                }
                else
                {
                    foreach (SVMModel m in myProjectSVMs.SelectedItems)
                    {
                        Question question = new Question();
                        question.SkipLbL.Content = "Name:";
                        question.mySkip.Visibility = Visibility.Hidden;
                        question.myName.Visibility = Visibility.Visible;
                        question.myName.Text = m.Name;
                        question.StartLbL.Content = "Description:";
                        question.myStart.Visibility = Visibility.Hidden;
                        question.myID.Visibility = Visibility.Visible;
                        question.myID.Text = m.Description;
                        question.GroupLbL.Visibility = Visibility.Visible;
                        question.myGroup.Visibility = Visibility.Visible;
                        question.myGroup.Text = m.Group;
                        // Row r03 is given 30 px for the unit field. Rows r04 and r05 are
                        // collapsed to zero height so their controls take no space.
                        question.r03.Height = new GridLength(30);
                        question.CCLbL.Content = "Unit:";
                        question.CCLbL.Visibility = Visibility.Visible;
                        question.myUnit.Visibility = Visibility.Visible;
                        question.myUnit.Text = m.Unit;
                        question.r04.Height = new GridLength(0);
                        question.r05.Height = new GridLength(0);
                        question.c0.Width = new GridLength(150);
                        question.Width = 410;
                        question.Height = 210;
                        question.Title = "Rename model";
                        // All four values are copied back only when the dialog returns true.
                        // Cancelling leaves the model unchanged.
                        if (question.ShowDialog() == true)
                        {
                            m.Name = question.myName.Text;
                            m.Description = question.myID.Text;
                            m.Group = question.myGroup.Text;
                            m.Unit = question.myUnit.Text;
                        }
                        else
                        {
                            OnInformation("Renaming aborted.");
                        }
                    }
                    // The grid is refreshed so the edited values are redrawn.
                    myProjectSVMs.Items.Refresh();
                }
            }
            else OnInformation("No SVM model selected.");
        }

        private void OnSVMModelRemove(object sender, EventArgs e)
        {
            OnSVMModelRemove();
        }

        /// <summary>
        /// The selection is first copied into selectedModels, so the loop works on a fixed list
        /// while dialogs are awaited and models are removed. Each model is handled on its own: it
        /// is either blocked with a warning or confirmed through a Yes/No dialog.
        /// </summary>
        private async void OnSVMModelRemove()
        {
            ObservableCollection<SVMModel> selectedModels = new ObservableCollection<SVMModel>();
            if (myProjectSVMs.SelectedItem is SVMModel)
            {
                foreach (SVMModel m in myProjectSVMs.SelectedItems)
                {
                    selectedModels.Add(m);
                }
                for (int i = 0; i < selectedModels.Count; i++)
                {
                    bool flag_used = false;
                    // A model counts as used when its UID matches an entry in any modelset's
                    // svmmodels. A used model is never removed.
                    for (int ii = 0; ii < modelsets.Count; ii++)
                    {
                        for (int ij = 0; ij < modelsets.ElementAt(ii).svmmodels.Count; ij++)
                        {
                            if (selectedModels.ElementAt(i).UID == modelsets.ElementAt(ii).svmmodels.ElementAt(ij).UID)
                                flag_used = true;
                        }
                    }
                    if (flag_used)
                    {
                        OnWarning("Model '" + selectedModels.ElementAt(i).Name + "' is used in at least one modelset.\n\n"
                            + " Therefore it cannot be removed from the project.");
                    }
                    else
                    {
                        var mySettings = new MetroDialogSettings()
                        {
                            AffirmativeButtonText = "Yes",
                            NegativeButtonText = "No"
                        };
                        string prompt = "Shall the model '" + selectedModels.ElementAt(i).Name + "' be removed permanently from the project?";
                        // The awaited dialog shows one confirmation per model, in the order the
                        // models were selected.
                        var res = await DialogManager.ShowMessageAsync(this, "SVM model " + selectedModels.ElementAt(i).Name, prompt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                        if (res == MessageDialogResult.Affirmative)
                        {
                            SVMModel modelToDelete = selectedModels.ElementAt(i);
                            // Tabs are scanned from last to first, so closing one does not shift
                            // the indexes still to be checked. l_svmUID[ii - 1] holds the UIDs for
                            // tab ii - 1, and a matching tab is selected before OnTabThisClose is
                            // called. The break only leaves the inner loop after one tab is
                            // closed, so the scan goes on with the earlier tabs.
                            for (int ii = TabControl_SVMs.Items.Count; ii > 0; ii--)
                            {
                                for (int ij = l_svmUID[ii - 1].Length; ij > 0; ij--)
                                {
                                    if (l_svmUID[ii - 1][ij - 1] == modelToDelete.UID)
                                    {
                                        TabItem tab0 = (TabItem)TabControl_SVMs.Items.GetItemAt(ii - 1);
                                        tab0.IsSelected = true;
                                        OnTabThisClose(null, null);
                                        break;
                                    }
                                }
                            }
                            // The model leaves svmmodels only after its tabs are closed. The
                            // history entry records its name and UID together with the user name.
                            svmmodels.Remove(modelToDelete);
                            Message msg = new Message(modelToDelete.Name, modelToDelete.UID, "", "removed SVM model " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                            history.Add(msg);
                        }
                    }
                }
            }
            else OnInformation("No SVM model selected.");
        }

        private void OnSVMModelUnselect(object sender, EventArgs e)
        {
            OnSVMModelUnselect();
        }

        /// <summary>
        /// Any exception from clearing the selection is written to the error log with its message
        /// and stack trace instead of being passed on.
        /// </summary>
        private void OnSVMModelUnselect()
        {
            try
            {
                myProjectSVMs.UnselectAll();
            }
            catch (Exception ex)
            {
                string errR = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(errR);
            }
        }

        private void OnSVMModelEdit(object sender, EventArgs e)
        {
            OnSVMModelEdit();
        }

        /// <summary>
        /// Column 1 of the selected row is looked up, and its cell gets focus.
        /// </summary>
        private void OnSVMModelEdit()
        {
            ObservableCollection<SVMModel> myNewModels = new ObservableCollection<SVMModel>();
            if (myProjectSVMs.SelectedItem is SVMModel)
            {
                FrameworkElement c = myProjectSVMs.Columns[1].GetCellContent(myProjectSVMs.SelectedItem);
                // GetCellContent returns null when the row has no generated container, so the
                // parent is reached through ?. and focus is given only when a DataGridCell is
                // found.
                DataGridCell d = c?.Parent as DataGridCell;
                if (d != null)
                {
                    d.Focus();
                }
            }
        }
    }
}
