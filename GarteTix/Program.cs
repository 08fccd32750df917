/*
 * Handles three window actions: building a new calibration model, applying an existing model, and
 * showing transfer models in tabs. OnNewModel first checks the project owner against the current
 * key. It then sets up a KindOfModel dialog from the program stage, the active sample set and the
 * active models, and hands the chosen kind to a builder. OnApplyModel reuses the same dialog,
 * enables only the kinds that already have models, shows the matching prediction panel and calls
 * OnPredictionOpen. OnProjectTMsMouseUp builds a tab of grid and plots for each selected transfer
 * model, and OnTMSelect sizes and shows that area. The handlers share the fields aktiveserie, spc,
 * aktivetmodel and tspc.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using RDotNet;

using System.Linq;
using System.Speech.Synthesis;
using Renci.SshNet;
using OxyPlot.Annotations;

using System.Windows.Input;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>


    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Async event handler that can also be called directly with a null sender, which limits
        /// the offered kinds when a PCA or PLS model is active. The ownership check runs outside
        /// the try block below, so only the dialog and builder steps are covered by OnError.
        /// </summary>
        private async void OnNewModel(object sender, RoutedEventArgs e)
        {
            string[] keyn = null;
            try
            {
                // The owner string is decrypted with auth and split at '.', so that its first two
                // parts can be compared with key[0] and key[1].
                keyn = Encryption.SimpleDecrypt(project.Owner, auth, auth, 0).Split(new char[] { '.' });
            }
            catch { }
            // The ownership notice is considered only when the key differs, program_date is
            // disabled, and Owner1 does not contain "free".
            if ((key[0] != keyn[0] || key[1] != keyn[1]) && program_date.IsEnabled==false && project.Owner1.Contains("free")==false)
            {
                // A ';' in the first part marks a list of owners: entry j of blau0 pairs with
                // entry j of blau1. For example, keyn[0] = "a;b" and keyn[1] = "x;y" give the
                // pairs "a.x" and "b.y", and a key of "b" and "y" matches at j = 1.
                if (keyn[0].Contains(";"))
                {
                    bool found = false;
                    string[] blau0 = keyn[0].Split(new char[] { ';' });
                    string[] blau1 = keyn[1].Split(new char[] { ';' });
                    // Every pair is checked and found only ever becomes true, so one match
                    // anywhere is enough to suppress the notice.
                    for (int j=0; j<blau0.Length; j++)
                    {
                        if (key[0] + "." + key[1] == blau0[j] + "." + blau1[j])
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        // The message is informational only. Once it is closed, model creation
                        // goes ahead as usual.
                        await this.ShowMessageAsync("Information", "You are not the owner of the project. Any newly created model will be owned by the project's owner only: " + project.Owner1 + "\r\n\r\nYou will also not be able to use the model for prediction.");
                    }
                }
                else
                {
                    // Single-owner case: any key mismatch shows the same notice, and creation
                    // still continues.
                    await this.ShowMessageAsync("Information", "You are not the owner of the project. Any newly created model will be owned by the project's owner only: " + project.Owner1 + "\r\n\r\nYou will also not be able to use the model for prediction.");
                }
            }

            try
            {
                // The options button is reset to "Select" each time a new model is started.
                myNewOptionsBtn.Content = "Select";

                // MS is hidden because model sets cannot be chosen when creating a model; they
                // only appear in OnApplyModel.
                KindOfModel kom = new KindOfModel();
                kom.MS.Visibility = Visibility.Hidden;
                kom.helppage = helppage;
                // Stages 0 and 1 disable the same set, leaving MLR, MLRfast, PLS and PLSfast.
                // Stage 2 also leaves PCA, PCAfast and DA. Stage 3 only removes TM. Any other
                // index leaves every kind enabled.
                if (program_stage.SelectedIndex == 0)
                {
                    kom.PCAfast.IsEnabled = false;
                    kom.PCA.IsEnabled = false;
                    kom.LOCAL.IsEnabled = false;
                    kom.SVM.IsEnabled = false;
                    kom.ANN.IsEnabled = false;
                    kom.TM.IsEnabled = false;
                    kom.DA.IsEnabled = false;
                }
                else if (program_stage.SelectedIndex == 1)
                {
                    kom.PCAfast.IsEnabled = false;
                    kom.PCA.IsEnabled = false;
                    kom.LOCAL.IsEnabled = false;
                    kom.SVM.IsEnabled = false;
                    kom.ANN.IsEnabled = false;
                    kom.TM.IsEnabled = false;
                    kom.DA.IsEnabled = false;
                }
                else if (program_stage.SelectedIndex == 2)
                {
                    kom.LOCAL.IsEnabled = false;
                    kom.SVM.IsEnabled = false;
                    kom.ANN.IsEnabled = false;
                    kom.TM.IsEnabled = false;
                }
                else if (program_stage.SelectedIndex == 3)
                {
                    kom.TM.IsEnabled = false;
                }
                // When aktiveserie.Nc is below 1, every kind except PCA, PCAfast and TM is
                // disabled. Combined with stage 0 or 1, this leaves no selectable kind.
                if (aktiveserie.Nc < 1)
                {
                    kom.MLR.IsEnabled = false;
                    kom.MLRfast.IsEnabled = false;
                    kom.PLS.IsEnabled = false;
                    kom.PLSfast.IsEnabled = false;
                    kom.LOCAL.IsEnabled = false;
                    kom.SVM.IsEnabled = false;
                    kom.ANN.IsEnabled = false;
                    kom.DA.IsEnabled = false;
                }
                // ns counts only samples not marked Deleted. The sample-size checks after the
                // dialog use this count, not aktiveserie.Ns.
                int ns = 0;
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (aktiveserie.samples[i].Deleted == false) ns++;
                }
                // A direct call with an active PCA or PLS model leaves only LOCAL, SVM, ANN and
                // DA, minus anything the stage or Nc checks already disabled.
                if (sender == null && (aktivepcamodel != null || aktiveplsmodel != null))
                {
                    kom.MLR.IsEnabled = false;
                    kom.MLRfast.IsEnabled = false;
                    kom.PLS.IsEnabled = false;
                    kom.PLSfast.IsEnabled = false;
                    kom.PCAfast.IsEnabled = false;
                    kom.PCA.IsEnabled = false;
                    kom.TM.IsEnabled = false;
                }
                // spc is rebuilt from the active series before any builder runs, so every builder
                // sees the current, non-stale spectra.
                if (kom.ShowDialog() == true)
                {
                    spc = Serie2spc(aktiveserie);
                    SPPCASelectSubset.Visibility = Visibility.Hidden;
                    // TM is built without the sample-count checks. The dispatch chain below still
                    // runs but matches no branch for "TM".
                    if (kom.kind == "TM") OnNewTMModel();
                    else if (ns < 2)
                    {
                        DialogManager.ShowMessageAsync(this, "Error", "Too few samples in the sample set '" + aktiveserie.Name + "' to build a calibration model.");
                        return;
                    }
                    else if (ns < 10 && !EXPERT)
                    {
                        DialogManager.ShowMessageAsync(this, "Error", "Too few samples in the sample set '" + aktiveserie.Name + "' to build a meaningful calibration model.");
                        return;
                    }
                    else if (ns < 30)
                    {
                        DialogManager.ShowMessageAsync(this, "Warning", "Very few samples in the sample set '" + aktiveserie.Name + "' to build a meaningful calibration model.");
                    }
                    // The "fast" variants pass true to the same builder as their full
                    // counterparts. A kind that matches no branch does nothing.
                    if (kom.kind == "PCA") OnNewPCAModel(false);
                    else if (kom.kind == "PCAfast") OnNewPCAModel(true);
                    else if (kom.kind == "PLS") OnNewPLSModel(false);
                    else if (kom.kind == "PLSfast") OnNewPLSModel(true);
                    else if (kom.kind == "LOCAL") OnNewLOCALModel();
                    else if (kom.kind == "SVM") OnNewSVMModel();
                    else if (kom.kind == "MLR") OnNewMLRModel(false);
                    else if (kom.kind == "MLRfast") OnNewMLRModel(true);
                    else if (kom.kind == "DA") OnNewDAModel(false);
                    else if (kom.kind == "ANN") OnNewANNModel();
                }
            }
            catch (Exception ee)
            {
                // Exceptions from dialog setup or from the synchronous part of a builder are shown
                // through OnError rather than passed up to WPF.
                OnError(ee.Message);
            }
        }

        /// <summary>
        /// Reuses the model-kind dialog in a compact, single-column form for choosing which kind of
        /// existing model to apply to the active series.
        /// </summary>
        private void OnApplyModel(object sender, RoutedEventArgs e)
        {
            KindOfModel kom = new KindOfModel();
            kom.helppage = helppage;
            // Zero width for stl plus a narrower window and Cancel button give the compact layout.
            // RegularTrack gets a prompt suited to applying rather than creating.
            kom.stl.Width = 0;
            kom.Width = 280;
            kom.Cancel.Width = 250;
            kom.RegularTrack.Content = "Choose a model type";
            // All listed kinds are disabled first, then each is re-enabled only when its
            // collection holds at least one model, so an empty collection can never be chosen.
            kom.MS.IsEnabled = false;
            kom.MLR.IsEnabled = false;
            kom.PCA.IsEnabled = false;
            kom.PLS.IsEnabled = false;
            kom.LOCAL.IsEnabled = false;
            kom.SVM.IsEnabled = false;
            kom.ANN.IsEnabled = false;
            kom.TM.IsEnabled = false;
            kom.DA.IsEnabled = false;
            // MS is made visible here, unlike in OnNewModel, because existing model sets can be
            // applied.
            kom.MS.Visibility = Visibility.Visible;
            if (modelsets.Count > 0) kom.MS.IsEnabled = true;
            if (mlrmodels.Count> 0) kom.MLR.IsEnabled = true;
            if (pcamodels.Count > 0) kom.PCA.IsEnabled = true;
            if (plsmodels.Count > 0) kom.PLS.IsEnabled = true;
            if (localmodels.Count > 0) kom.LOCAL.IsEnabled = true;
            if (svmmodels.Count > 0) kom.SVM.IsEnabled = true;
            if (annmodels.Count > 0) kom.ANN.IsEnabled = true;
            if (damodels.Count > 0) kom.DA.IsEnabled = true;
            if (tmodels.Count > 0) kom.TM.IsEnabled = true;
            if (kom.ShowDialog() == true)
            {
                // spc is refreshed from the active series before the prediction view opens, just
                // as before building a model.
                spc = Serie2spc(aktiveserie);
                // Each branch shows exactly one myProjectValData panel and gives it Height NaN,
                // which lets WPF size it automatically. All others get height 0. The mapping is
                // MS→1, PLS→2, LOCAL→3, SVM→4, PCA→5, MLR→6, ANN→7, DA→9, and panel 8 is not
                // touched.
                if (kom.kind == "MS")
                {
                    myProjectValData1.Visibility = Visibility.Visible;
                    myProjectValData2.Visibility = Visibility.Hidden;
                    myProjectValData3.Visibility = Visibility.Hidden;
                    myProjectValData4.Visibility = Visibility.Hidden;
                    myProjectValData5.Visibility = Visibility.Hidden;
                    myProjectValData6.Visibility = Visibility.Hidden;
                    myProjectValData7.Visibility = Visibility.Hidden;
                    myProjectValData9.Visibility = Visibility.Hidden;
                    myProjectValData1.Height = double.NaN;
                    myProjectValData2.Height = 0;
                    myProjectValData3.Height = 0;
                    myProjectValData4.Height = 0;
                    myProjectValData5.Height = 0;
                    myProjectValData6.Height = 0;
                    myProjectValData7.Height = 0;
                    myProjectValData9.Height = 0;
                    // OnPredictionOpen is called only after the panel switch is complete.
                    OnPredictionOpen();
                }
                else if (kom.kind == "PCA")
                {
                    myProjectValData1.Visibility = Visibility.Hidden;
                    myProjectValData2.Visibility = Visibility.Hidden;
                    myProjectValData3.Visibility = Visibility.Hidden;
                    myProjectValData4.Visibility = Visibility.Hidden;
                    myProjectValData5.Visibility = Visibility.Visible;
                    myProjectValData6.Visibility = Visibility.Hidden;
                    myProjectValData7.Visibility = Visibility.Hidden;
                    myProjectValData9.Visibility = Visibility.Hidden;
                    myProjectValData1.Height = 0;
                    myProjectValData2.Height = 0;
                    myProjectValData3.Height = 0;
                    myProjectValData4.Height = 0;
                    myProjectValData5.Height = double.NaN;
                    myProjectValData6.Height = 0;
                    myProjectValData7.Height = 0;
                    myProjectValData9.Height = 0;
                    OnPredictionOpen();
                }
                else if (kom.kind == "TM")OnTMApply();
                else if (kom.kind == "PLS")
                {
                    myProjectValData1.Visibility = Visibility.Hidden;
                    myProjectValData2.Visibility = Visibility.Visible;
                    myProjectValData3.Visibility = Visibility.Hidden;
                    myProjectValData4.Visibility = Visibility.Hidden;
                    myProjectValData5.Visibility = Visibility.Hidden;
                    myProjectValData6.Visibility = Visibility.Hidden;
                    myProjectValData7.Visibility = Visibility.Hidden;
                    myProjectValData9.Visibility = Visibility.Hidden;
                    myProjectValData1.Height = 0;
                    myProjectValData2.Height = double.NaN;
                    myProjectValData3.Height = 0;
                    myProjectValData4.Height = 0;
                    myProjectValData5.Height = 0;
                    myProjectValData6.Height = 0;
                    myProjectValData7.Height = 0;
                    myProjectValData9.Height = 0;
                    OnPredictionOpen();
                }
                else if (kom.kind == "LOCAL")
                {
                    myProjectValData1.Visibility = Visibility.Hidden;
                    myProjectValData2.Visibility = Visibility.Hidden;
                    myProjectValData3.Visibility = Visibility.Visible;
                    myProjectValData4.Visibility = Visibility.Hidden;
                    myProjectValData5.Visibility = Visibility.Hidden;
                    myProjectValData6.Visibility = Visibility.Hidden;
                    myProjectValData7.Visibility = Visibility.Hidden;
                    myProjectValData9.Visibility = Visibility.Hidden;
                    myProjectValData1.Height = 0;
                    myProjectValData2.Height = 0;
                    myProjectValData3.Height = double.NaN;
                    myProjectValData4.Height = 0;
                    myProjectValData5.Height = 0;
                    myProjectValData6.Height = 0;
                    myProjectValData7.Height = 0;
                    myProjectValData9.Height = 0;
                    OnPredictionOpen();
                }
                else if (kom.kind == "SVM")
                {
                    myProjectValData1.Visibility = Visibility.Hidden;
                    myProjectValData2.Visibility = Visibility.Hidden;
                    myProjectValData3.Visibility = Visibility.Hidden;
                    myProjectValData4.Visibility = Visibility.Visible;
                    myProjectValData5.Visibility = Visibility.Hidden;
                    myProjectValData6.Visibility = Visibility.Hidden;
                    myProjectValData7.Visibility = Visibility.Hidden;
                    myProjectValData9.Visibility = Visibility.Hidden;
                    myProjectValData1.Height = 0;
                    myProjectValData2.Height = 0;
                    myProjectValData3.Height = 0;
                    myProjectValData4.Height = double.NaN;
                    myProjectValData5.Height = 0;
                    myProjectValData6.Height = 0;
                    myProjectValData7.Height = 0;
                    myProjectValData9.Height = 0;
                    OnPredictionOpen();
                }
                else if (kom.kind == "MLR")
                {
                    myProjectValData1.Visibility = Visibility.Hidden;
                    myProjectValData2.Visibility = Visibility.Hidden;
                    myProjectValData3.Visibility = Visibility.Hidden;
                    myProjectValData4.Visibility = Visibility.Hidden;
                    myProjectValData5.Visibility = Visibility.Hidden;
                    myProjectValData6.Visibility = Visibility.Visible;
                    myProjectValData7.Visibility = Visibility.Hidden;
                    myProjectValData9.Visibility = Visibility.Hidden;
                    myProjectValData1.Height = 0;
                    myProjectValData2.Height = 0;
                    myProjectValData3.Height = 0;
                    myProjectValData4.Height = 0;
                    myProjectValData5.Height = 0;
                    myProjectValData6.Height = double.NaN;
                    myProjectValData7.Height = 0;
                    myProjectValData9.Height = 0;
                    OnPredictionOpen();
                }
                else if (kom.kind == "ANN")
                {
                    myProjectValData1.Visibility = Visibility.Hidden;
                    myProjectValData2.Visibility = Visibility.Hidden;
                    myProjectValData3.Visibility = Visibility.Hidden;
                    myProjectValData4.Visibility = Visibility.Hidden;
                    myProjectValData5.Visibility = Visibility.Hidden;
                    myProjectValData6.Visibility = Visibility.Hidden;
                    myProjectValData7.Visibility = Visibility.Visible;
                    myProjectValData9.Visibility = Visibility.Hidden;
                    myProjectValData1.Height = 0;
                    myProjectValData2.Height = 0;
                    myProjectValData3.Height = 0;
                    myProjectValData4.Height = 0;
                    myProjectValData5.Height = 0;
                    myProjectValData6.Height = 0;
                    myProjectValData7.Height = double.NaN;
                    myProjectValData9.Height = 0;
                    OnPredictionOpen();
                }
                else if (kom.kind == "DA")
                {
                    myProjectValData1.Visibility = Visibility.Hidden;
                    myProjectValData2.Visibility = Visibility.Hidden;
                    myProjectValData3.Visibility = Visibility.Hidden;
                    myProjectValData4.Visibility = Visibility.Hidden;
                    myProjectValData5.Visibility = Visibility.Hidden;
                    myProjectValData6.Visibility = Visibility.Hidden;
                    myProjectValData7.Visibility = Visibility.Hidden;
                    myProjectValData9.Visibility = Visibility.Visible;
                    myProjectValData1.Height = 0;
                    myProjectValData2.Height = 0;
                    myProjectValData3.Height = 0;
                    myProjectValData4.Height = 0;
                    myProjectValData5.Height = 0;
                    myProjectValData6.Height = 0;
                    myProjectValData7.Height = 0;
                    myProjectValData9.Height = double.NaN;
                    OnPredictionOpen();
                }
            }
        }
        /// <summary>
        /// Clears the screen and then shows the transfer-model area. Tabs must already exist in
        /// TabControl_TMs before this is called.
        /// </summary>
        private void OnTMSelect()
        {
            ClearScreen();
            if (myTMData != null)
            {
                myTMData.Visibility = Visibility.Visible;
                // When c0 has not been laid out yet (ActualWidth 0), fixed sizes of 950 by 500 are
                // used. Otherwise the area takes the width of c2 and the height of r0, each minus
                // a 10-pixel margin.
                if (c0.ActualWidth == 0) myTMData.Width = 950; else myTMData.Width = c2.ActualWidth - 10;
                if (r0.ActualHeight == 0) myTMData.Height = 500; else myTMData.Height = r0.ActualHeight - 10;
            }
            myTC_ModelsLeft.Visibility = Visibility.Visible;
            TabControl_TMs.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Overload for handlers with plain EventArgs. It forwards to the parameterless version,
        /// just as the mouse-button overload below does.
        /// </summary>
        private void OnProjectTMsMouseUp(object sender, EventArgs e)
        {
            OnProjectTMsMouseUp();
        }
        private void OnProjectTMsMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnProjectTMsMouseUp();
        }
        /// <summary>
        /// Opens or re-selects a tab for each transfer model selected in myProjectTMs. An empty
        /// project or an empty selection only shows an information message.
        /// </summary>
        private void OnProjectTMsMouseUp()
        {
            if (tmodels.Count == 0)
            {
                OnInformation("No Transfer model in project.");
            }
            else if (myProjectTMs.SelectedItems.Count == 0)
            {
                OnInformation("No Transfer model selected in project view.");
            }
            else
            {
                // aktivetmodel is overwritten for each selected item, so after the loop it holds
                // the last model handled.
                for (int c = 0; c < myProjectTMs.SelectedItems.Count; c++)
                {
                    aktivetmodel = myProjectTMs.SelectedItems[c] as TModel;
                    // A selected item that is not a TModel ends the whole method, and any items
                    // after it are not processed.
                    if (aktivetmodel == null) return;
                    // Tabs are matched by header text, so an existing tab with the model's name is
                    // re-selected instead of built again. The return also skips any further
                    // selected models.
                    for (int c1 = 0; c1 < TabControl_TMs.Items.Count; c1++)
                    {
                        TabItem tabItem = (TabItem)TabControl_TMs.Items.GetItemAt(c1);
                        if (tabItem.Header.ToString() == aktivetmodel.Name)
                        {
                            tabItem.IsSelected = true;
                            myTC_ModelsLeft.Visibility = Visibility.Visible;
                            OnTMSelect();
                            return;
                        }
                    }
                    // New tab layout: three 350-pixel columns, with a 100-pixel row for the data
                    // grid and two 300-pixel rows for the five plots.
                    TabItem ti = new TabItem();
                    ti.Header = aktivetmodel.Name;
                    Grid grid = new Grid();
                    ColumnDefinition gridCol1 = new ColumnDefinition();
                    ColumnDefinition gridCol2 = new ColumnDefinition();
                    ColumnDefinition gridCol3 = new ColumnDefinition();
                    gridCol1.Width = new GridLength(350);
                    gridCol2.Width = new GridLength(350);
                    gridCol3.Width = new GridLength(350);
                    grid.ColumnDefinitions.Add(gridCol1);
                    grid.ColumnDefinitions.Add(gridCol2);
                    grid.ColumnDefinitions.Add(gridCol3);
                    RowDefinition gridRow1 = new RowDefinition();
                    RowDefinition gridRow2 = new RowDefinition();
                    RowDefinition gridRow3 = new RowDefinition();
                    gridRow1.Height = new GridLength(100);
                    gridRow2.Height = new GridLength(300);
                    gridRow3.Height = new GridLength(300);
                    grid.RowDefinitions.Add(gridRow1);
                    grid.RowDefinitions.Add(gridRow2);
                    grid.RowDefinitions.Add(gridRow3);
                    DataGrid dataGrid = new DataGrid();
                    // The first two columns (Name and Ns) stay frozen while the remaining columns
                    // scroll horizontally.
                    dataGrid.FrozenColumnCount = 2;
                    dataGrid.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name", -1));
                    dataGrid.Columns.Add(AddDataGridTextColumn("Ns", 60, true, "Ns", 0));
                    dataGrid.Columns.Add(AddDataGridTextColumn("Source", 70, false, "Sn", 0));
                    dataGrid.Columns.Add(AddDataGridTextColumn("Target", 70, false, "Mn", 0));
                    dataGrid.Columns.Add(AddDataGridTextColumn("No dp", 60, true, "Nw", 0));
                    dataGrid.Columns.Add(AddDataGridTextColumn("First dp", 60, true, "Sw", 1));
                    dataGrid.Columns.Add(AddDataGridTextColumn("Last dp", 60, true, "Ew", 1));
                    dataGrid.Columns.Add(AddDataGridTextColumn("Description", 400, false, "Description", -1));
                    dataGrid.Columns.Add(AddDataGridTextColumn("Type", 100, true, "Type", -1));
                    // The context menu comes from the window resources under the key "TModelsCM".
                    // FindResource throws if that key cannot be found.
                    ContextMenu gcm = FindResource("TModelsCM") as ContextMenu;
                    dataGrid.ContextMenu = gcm;
                    dataGrid.CanUserAddRows = false;
                    Grid.SetColumn(dataGrid, 0);
                    // The grid sits in row 0 and spans all three columns.
                    Grid.SetColumnSpan(dataGrid, 3);
                    Grid.SetRow(dataGrid, 0);
                    grid.Children.Add(dataGrid);
                    // Each plot cell stacks a top-aligned label and a 250-pixel, bottom-aligned
                    // PlotView in the same 300-pixel cell, leaving room above the plot for the
                    // label.
                    Label l_al = new Label();
                    l_al.Content = "Additive part";
                    l_al.VerticalAlignment = VerticalAlignment.Top;
                    l_al.HorizontalAlignment = HorizontalAlignment.Center;
                    Grid.SetColumn(l_al, 0);
                    Grid.SetRow(l_al, 1);
                    grid.Children.Add(l_al);
                    PlotView pv_al = new PlotView();
                    pv_al.Name = "Add";
                    pv_al.VerticalAlignment = VerticalAlignment.Bottom;
                    pv_al.Height = 250;
                    Grid.SetColumn(pv_al, 0);
                    Grid.SetRow(pv_al, 1);
                    grid.Children.Add(pv_al);
                    Label l_ml = new Label();
                    l_ml.Content = "Multiplicative part";
                    l_ml.VerticalAlignment = VerticalAlignment.Top;
                    l_ml.HorizontalAlignment = HorizontalAlignment.Center;
                    Grid.SetColumn(l_ml, 1);
                    Grid.SetRow(l_ml, 1);
                    grid.Children.Add(l_ml);
                    PlotView pv_ml = new PlotView();
                    pv_ml.Name = "Multi";
                    pv_ml.VerticalAlignment = VerticalAlignment.Bottom;
                    pv_ml.Height = 250;
                    Grid.SetColumn(pv_ml, 1);
                    Grid.SetRow(pv_ml, 1);
                    grid.Children.Add(pv_ml);
                    Label l_qa = new Label();
                    l_qa.Content = "Quadratic part";
                    l_qa.VerticalAlignment = VerticalAlignment.Top;
                    l_qa.HorizontalAlignment = HorizontalAlignment.Center;
                    Grid.SetColumn(l_qa, 2);
                    Grid.SetRow(l_qa, 1);
                    grid.Children.Add(l_qa);
                    PlotView pv_qa = new PlotView();
                    pv_qa.Name = "Quad";
                    pv_qa.VerticalAlignment = VerticalAlignment.Bottom;
                    pv_qa.Height = 250;
                    Grid.SetColumn(pv_qa, 2);
                    Grid.SetRow(pv_qa, 1);
                    grid.Children.Add(pv_qa);
                    Label l_r2 = new Label();
                    l_r2.Content = "Coefficients of determination";
                    l_r2.VerticalAlignment = VerticalAlignment.Top;
                    l_r2.HorizontalAlignment = HorizontalAlignment.Center;
                    Grid.SetColumn(l_r2, 0);
                    Grid.SetRow(l_r2, 2);
                    grid.Children.Add(l_r2);
                    PlotView pv_r2 = new PlotView();
                    pv_r2.Name = "R2";
                    pv_r2.VerticalAlignment = VerticalAlignment.Bottom;
                    pv_r2.Height = 250;
                    Grid.SetColumn(pv_r2, 0);
                    Grid.SetRow(pv_r2, 2);
                    grid.Children.Add(pv_r2);
                    Label l_se = new Label();
                    l_se.Content = "RMSE (µ OD)";
                    l_se.VerticalAlignment = VerticalAlignment.Top;
                    l_se.HorizontalAlignment = HorizontalAlignment.Center;
                    Grid.SetColumn(l_se, 1);
                    Grid.SetRow(l_se, 2);
                    grid.Children.Add(l_se);
                    PlotView pv_se = new PlotView();
                    pv_se.Name = "RSE";
                    pv_se.VerticalAlignment = VerticalAlignment.Bottom;
                    pv_se.Height = 250;
                    Grid.SetColumn(pv_se, 1);
                    Grid.SetRow(pv_se, 2);
                    grid.Children.Add(pv_se);
                    // A one-item collection lets the data grid show the model's own properties as
                    // a single row.
                    ObservableCollection<TModel> tm = new ObservableCollection<TModel>();
                    tm.Add(aktivetmodel);
                    // tspc is replaced for each plot with a 1×Nw spectrum. Row 0 holds the
                    // per-point values cast to float, and PaintOnCanvas draws them over the range
                    // Sw to Ew.
                    tspc = new Spectra(1, aktivetmodel.Nw);
                    for (int g = 0; g < aktivetmodel.Nw; g++) tspc.l_spect[0, g] = (float)aktivetmodel.Bias[g];
                    PaintOnCanvas(pv_al, tspc.l_spect, 1, aktivetmodel.Nw, aktivetmodel.Sw, aktivetmodel.Ew);
                    tspc = new Spectra(1, aktivetmodel.Nw);
                    for (int g = 0; g < aktivetmodel.Nw; g++) tspc.l_spect[0, g] = (float)aktivetmodel.Slope[g];
                    // The multiplicative plot is hidden when the slopes sum to exactly Nw. For
                    // example, Nw = 3 with slopes 1, 1, 1 sums to 3, so both the plot and its
                    // label are hidden.
                    if (aktivetmodel.Slope.Sum() != aktivetmodel.Nw) PaintOnCanvas(pv_ml, tspc.l_spect, 1, aktivetmodel.Nw, aktivetmodel.Sw, aktivetmodel.Ew);
                    else
                    {
                        l_ml.Visibility = Visibility.Hidden;
                        pv_ml.Visibility = Visibility.Hidden;
                    }
                    tspc = new Spectra(1, aktivetmodel.Nw);
                    for (int g = 0; g < aktivetmodel.Nw; g++) tspc.l_spect[0, g] = (float)aktivetmodel.Sq[g];
                    // The quadratic plot is shown only when the Sq values sum to something other
                    // than zero. An all-zero Sq hides the plot and its label.
                    if (aktivetmodel.Sq.Sum() != 0) PaintOnCanvas(pv_qa, tspc.l_spect, 1, aktivetmodel.Nw, aktivetmodel.Sw, aktivetmodel.Ew);
                    else
                    {
                        l_qa.Visibility = Visibility.Hidden;
                        pv_qa.Visibility = Visibility.Hidden;
                    }
                    tspc = new Spectra(1, aktivetmodel.Nw);
                    // R² and RMSE plots need more than one sample. With Ns = 1, both plots and
                    // their labels are hidden. The same tspc buffer is refilled with Rse after R²
                    // has been painted.
                    if (aktivetmodel.Ns > 1)
                    {
                        for (int g = 0; g < aktivetmodel.Nw; g++) tspc.l_spect[0, g] = (float)aktivetmodel.R2[g];
                        PaintOnCanvas(pv_r2, tspc.l_spect, 1, aktivetmodel.Nw, aktivetmodel.Sw, aktivetmodel.Ew);
                        for (int g = 0; g < aktivetmodel.Nw; g++) tspc.l_spect[0, g] = (float)aktivetmodel.Rse[g];
                        PaintOnCanvas(pv_se, tspc.l_spect, 1, aktivetmodel.Nw, aktivetmodel.Sw, aktivetmodel.Ew);
                    }
                    else
                    {
                        l_r2.Visibility = Visibility.Hidden;
                        pv_r2.Visibility = Visibility.Hidden;
                        l_se.Visibility = Visibility.Hidden;
                        pv_se.Visibility = Visibility.Hidden;
                    }
                    // Automatic columns are turned off so that only the nine columns defined above
                    // appear.
                    dataGrid.AutoGenerateColumns = false;
                    dataGrid.ItemsSource = tm;
                    ti.Content = grid;
                    // The tab is marked selected before it is added, so each new tab becomes the
                    // current one in TabControl_TMs.
                    ti.IsSelected = true;
                    TabControl_TMs.Items.Add(ti);
                    // Only the first selected model triggers OnTMSelect. Later new tabs are added
                    // to the already visible area without clearing the screen again.
                    if (c == 0) OnTMSelect();
                }
            }
        }
    }
}
