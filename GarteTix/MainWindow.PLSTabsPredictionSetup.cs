/*
 * Opens, reuses and wires up the tabs that show PLS models picked in the project view, and turns a
 * set of PLS models into the structure used for prediction. A mouse-up on the project list first
 * checks whether any selected model is already shown. If one is, its existing tab is selected;
 * otherwise a new tab is built for the collected models. When the selected tab changes, the tab's
 * content grid is searched by control name, and the window-level fields are pointed at the
 * controls found. OnModelSelect then shows the model table, so later code acts on whichever tab is
 * current. Models2mdl copies per-model values into arrays indexed by model, and adds PCA data from
 * the PCA model whose name matches the first model's group.
 */
using GarteTix.Properties;
using System;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MahApps.Metro.Controls;
using OxyPlot.Wpf;
using HelixToolkit.Wpf;
using System.Windows.Forms.VisualStyles;
using PlotView = OxyPlot.Wpf.PlotView;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using StackPanel = System.Windows.Controls.StackPanel;
using TabControl = System.Windows.Controls.TabControl;
using Visibility = System.Windows.Visibility;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region Event Handling

        /// <summary>
        /// Routed-event entry point that only forwards to the parameterless overload, which the
        /// tab-handling code below also calls directly.
        /// </summary>
        private void OnModelSelect(object sender, RoutedEventArgs e)
        {
            OnModelSelect();
        }

        private void OnModelSelect()
        {
            // The visibility settings come after ClearScreen so that they are applied last,
            // whatever it resets.
            ClearScreen();

            //show data tables
            if (myModelData != null) myModelData.Visibility = Visibility.Visible;

            // Unlike the model grid above, which is only shown once a tab change has bound it, the
            // tab control and the left model panel are shown unconditionally.
            TabControl_PLSs.Visibility = Visibility.Visible;
            myTC_ModelsLeft.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Two overloads exist because the mouse-up can arrive with plain EventArgs or with
        /// MouseButtonEventArgs; both forward to the same parameterless logic.
        /// </summary>
        private void OnProjectPLSsMouseUp(object sender, EventArgs e)
        {
            OnProjectPLSsMouseUp();
        }

        private void OnProjectPLSsMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnProjectPLSsMouseUp();
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of type childItem, or
        /// null when there is none; obj itself is not tested. Example: with children [Border
        /// containing a DataGrid, DataGrid], the DataGrid inside the Border is returned, because
        /// recursion into the Border happens before the next sibling is checked.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj)
            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Two guards each show an information message and stop: no PLS models in the project, or
        /// nothing marked in the project view.
        /// </summary>
        private void OnProjectPLSsMouseUp()
        {
            if (plsmodels.Count == 0)
            {
                OnInformation("No PLS models in project.");
                return;
            }
            if (myProjectModels.SelectedItems.Count == 0)
            {
                OnInformation("No PLS model marked in project view.");
                return;
            }

            // models2graph collects the selected models that are not yet shown, num_models counts
            // them, and selected_models_names joins their names with spaces for a single-model tab
            // header.
            ObservableCollection<PLSModel> models2graph = new ObservableCollection<PLSModel>();
            int num_models = 0;
            //select structure
            string selected_models_names="";
            for (int j = 0; j < myProjectModels.SelectedItems.Count; j++)
            {
                // Selected items that are not PLSModel instances are skipped without affecting the
                // count.
                if (!(myProjectModels.SelectedItems[j] is PLSModel)) continue;
                bool add_tab = false;
                // Each existing tab is checked for the selected model. l_plsUID[i] runs parallel
                // to the tabs, and its h-th UID to the h-th row of that tab's "Models_in_set"
                // grid. A match needs the UID plus the Name and Created values of that row. The
                // lookup relies on every tab having such a grid with at least as many rows as
                // l_plsUID[i] has entries.
                for (int i = 0; i < TabControl_PLSs.Items.Count; i++)
                {
                    // This local shadows the field of the same name, so searching the tabs here
                    // leaves the field used by OnModelSelect unchanged.
                    DataGrid myModelData = null;
                    Grid myGrid = (Grid)((TabItem)TabControl_PLSs.Items[i]).Content;

                    // If more than one grid carries the name, the last one in child order is used.
                    for (int k = 0; k < myGrid.Children.Count; k++)
                    {
                        DataGrid dataGrid = myGrid.Children[k] as DataGrid;
                        if (dataGrid != null && dataGrid.Name == "Models_in_set")
                            myModelData = dataGrid;
                    }
                    for (int h = 0; h < l_plsUID[i].Length; h++)
                    {
                        if (((PLSModel)myProjectModels.SelectedItems[j]).UID == l_plsUID[i][h] &&
                            ((PLSModel)myProjectModels.SelectedItems[j]).Name == ((PLSModel)myModelData.Items[h]).Name &&
                            ((PLSModel)myProjectModels.SelectedItems[j]).Created == ((PLSModel)myModelData.Items[h]).Created)
                        {
                            add_tab = true;
                        }
                    }
                    // The first match ends the whole handler: its tab is selected and no new tab
                    // is created. Example: with A already shown and B selected too, B is never
                    // added, whether it came before A in the selection or not.
                    if (add_tab)
                    {
                        TabItem ctab = ((TabItem)TabControl_PLSs.Items.GetItemAt(i));
                        // Selecting a different tab changes the TabControl's selection, so
                        // TabControl_PLSs_SelChanged rebinds the control fields for this tab.
                        ctab.IsSelected = true;
                        myTC_ModelsLeft.Visibility = Visibility.Visible;
                        OnModelSelect();
                        return;
                    }
                }

                models2graph.Add((PLSModel)myProjectModels.SelectedItems[j]);
                num_models++;
                selected_models_names += ((PLSModel)myProjectModels.SelectedItems[j]).Name + " ";
            } 

            // The header uses the first model's Group and needs at least one collected model.
            // Example: two models in group G1 give "2 PLS models (G1)", while a single model Fat
            // gives "Fat (G1)".
            if (num_models > 1)
                CreatePLSTab(num_models + " PLS models ("+ models2graph.ElementAt(0).Group+")", models2graph);
            else CreatePLSTab(selected_models_names +"(" + models2graph.ElementAt(0).Group + ")", models2graph);
        }

        /// <summary>
        /// Rebinds window-level fields to the controls inside the newly selected tab, matching them
        /// by Name, so the rest of the window works on the current tab. With no tab selected, for
        /// example after the last one goes away, the project view is reopened instead.
        /// </summary>
        private void TabControl_PLSs_SelChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (TabControl_PLSs.SelectedItem == null)
            {
                this.OnProjectOpen(sender, null);
                return;
            }
            // Every tab's content is expected to be a Grid.
            Grid myGrid = (Grid)((TabItem)TabControl_PLSs.SelectedItem).Content;

            // Top-level children can be the model list, the b-vector list, the b-vector plot, or a
            // nested TabControl that holds further plots and grids.
            for (int i = 0; i < myGrid.Children.Count; i++)
            {
                DataGrid dataGrid = myGrid.Children[i] as DataGrid;
                if (dataGrid != null && dataGrid.Name.ToString() == "Models_in_set")
                    myModelData = dataGrid;
                else if (dataGrid != null && dataGrid.Name.ToString() == "List_of_b_vector")
                    myBDataList = dataGrid;

                PlotView myPlotView = myGrid.Children[i] as PlotView;
                if (myPlotView != null && myPlotView.Name.ToString() == "Graph_of_b_vector")
                {
                    myBData = myPlotView;
                }

                // Items of the nested tab control hold either a PlotView directly or a Grid with
                // the 3D view, hit-info boxes and a further tab control.
                TabControl tabControl = myGrid.Children[i] as TabControl;
                if (tabControl != null)
                {
                    for (int k = 0; k < tabControl.Items.Count; k++)
                    {
                        var tabItem = tabControl.Items[k] as TabItem;

                        if (tabItem != null)
                        {
                            var plotView = tabItem.Content as PlotView;
                            if (plotView != null && plotView.Name.ToString() == "Graph_of_PLS_Loadings")
                                myPLSLoadingsData = plotView;
                            else if (plotView != null && plotView.Name.ToString() == "Graph_of_PLS_Scores")
                                myPLSScores = plotView;
                            else if (plotView != null && plotView.Name.ToString() == "Graph_of_rPLS_Weights")
                                myrPLSWeights = plotView;

                            var myPlsData = tabItem.Content as Grid;
                            if (myPlsData != null)
                            {
                                for (int m = 0; m < myPlsData.Children.Count; m++)
                                {
                                    // The three NumericUpDown controls are picked by name; fields
                                    // whose control is absent from this tab keep their previous
                                    // value.
                                    var nud =  myPlsData.Children[m] as NumericUpDown;
                                    if (nud != null && nud.Name.ToString() == "PLS3Dx") PLS3Dx = nud;
                                    else if (nud != null && nud.Name.ToString() == "PLS3Dy") PLS3Dy = nud;
                                    else if (nud != null && nud.Name.ToString() == "PLS3Dz") PLS3Dz = nud;

                                    TextBox textbox = myPlsData.Children[m] as TextBox;
                                    if (textbox != null && textbox.Name.ToString() == "PLSHitPosition") PLSHitPosition = textbox;
                                    else if (textbox != null && textbox.Name.ToString() == "PLSHitSample") PLSHitSample = textbox;
                                    else if (textbox != null && textbox.Name.ToString() == "PLSHitSampleId") PLSHitSampleId = textbox;
                                    else if (textbox != null && textbox.Name.ToString() == "PLSHitSampleDate") PLSHitSampleDate = textbox;

                                    // Any DataGrid directly in this grid becomes PLSHitLab,
                                    // whatever its name; if several exist, the last one wins.
                                    dataGrid = myPlsData.Children[m] as DataGrid;
                                    if (dataGrid != null) PLSHitLab = dataGrid;

                                    HelixViewport3D helix = myPlsData.Children[m] as HelixViewport3D;
                                    if (helix != null && helix.Name.ToString() == "PLScanvasOn3D")
                                    {
                                        // The last scatter plot among the viewport's children
                                        // becomes the PLS 3D canvas.
                                        PLScanvasOn3D = helix;
                                        // If the viewport has no scatter plot, PLScanvas3D keeps
                                        // whatever it pointed to before.
                                        for (int h = 0; h < helix.Children.Count; h++)
                                        {
                                            var scatterPlot3D = helix.Children[h] as ScatterPlotVisual3D;
                                            if (scatterPlot3D != null)
                                            {
                                                PLScanvas3D = scatterPlot3D;
                                            }
                                        }
                                    }

                                    // The innermost tab control carries the sample and factor
                                    // lists plus the PLS plots.
                                    TabControl innerTabControl = myPlsData.Children[m] as TabControl;
                                    if (innerTabControl != null)
                                    {
                                        for (int n = 0; n < innerTabControl.Items.Count; n++)
                                        {
                                            var innerTabItem = innerTabControl.Items[n] as TabItem;

                                            if (innerTabItem != null)
                                            {
                                                dataGrid = innerTabItem.Content as DataGrid;

                                                if (dataGrid != null && dataGrid.Name.ToString() ==
                                                    "List_of_PLS_Samples") myPLSSampleList = dataGrid;
                                                else if (dataGrid != null && dataGrid.Name.ToString() ==
                                                    "FactorList2") myPLSFactorList = dataGrid;

                                                plotView = innerTabItem.Content as PlotView;
                                                // DisplayOutlier is tested as bit flags: % 16 >= 8
                                                // means the 8 bit is set, and % 32 >= 16 means the
                                                // 16 bit is set. Example: 24 binds both the LE and
                                                // LX plots, 8 binds only LE, and 16 binds neither
                                                // because 16 % 16 is 0. A b-vector plot found here
                                                // overrides one found at the top level.
                                                if (plotView != null && plotView.Name.ToString() ==
                                                    "PLS_XY_plot") myPLSXyPlot = plotView;
                                                else if (plotView != null && plotView.Name.ToString() ==
                                                    "PLS_XE_plot") myPLSXePlot = plotView;
                                                else if (plotView != null && plotView.Name.ToString() ==
                                                    "PLS_LE_plot" && defaults.ElementAt(0).DisplayOutlier % 16 >= 8) myPLSlePlot = plotView;
                                                else if (plotView != null && plotView.Name.ToString() ==
                                                    "PLS_LX_plot" && defaults.ElementAt(0).DisplayOutlier % 16 >= 8 && defaults.ElementAt(0).DisplayOutlier % 32 >= 16) myPLSlXPlot = plotView;
                                                else if (plotView != null && plotView.Name.ToString() ==
                                                    "Graph_of_b_vector") myBData = plotView;
                                                else if (plotView != null && plotView.Name.ToString() ==
                                                    "PLS_Factor_Graph") myPLSFactorGraph = plotView;
                                                else if (plotView != null && plotView.Name.ToString() ==
                                                    "PLS_ExpVar_Graph") myPLSExpGraph = plotView;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The height is set on every pass to whatever row gridrow holds at that moment, which
            // is the previous tab's row until "row1" is reached. It equals the window height minus
            // 330, so a 900-pixel window gives 570.
            for (int i = 0; i < myGrid.RowDefinitions.Count; i++)
            {
                if (myGrid.RowDefinitions.ElementAt(i).Name == "row1")
                    gridrow = myGrid.RowDefinitions.ElementAt(i);
                gridrow.Height = new GridLength(this.ActualHeight - 330);
            }

            // Called last so the newly bound model grid is the one made visible.
            OnModelSelect();
        }

        #endregion Event Handling


        #region Methods to handling PLS models for predictions
        /// <summary>
        /// Transforming PLS model from project to form used in prediction
        /// </summary>
        /// <param name="plsmodels">PLS model from project</param>
        /// <returns>PLS model for prediction</returns>
        private PredictionOld Models2mdl(ObservableCollection<PLSModel> plsmodels)
        {
            // zeroing is only set when the checkbox is checked; otherwise it keeps PredictionOld's
            // default.
            PredictionOld model = new PredictionOld();
            if (myZeroing.IsChecked == true) model.zeroing = true;

            // nc is the model count, and the per-model arrays are sized by it and by the first
            // model's Nw. Example: three models with Nw 700 give a 3 by 700 bs array.
            model.nc = plsmodels.Count;
            model.nw = plsmodels.ElementAt(0).Nw;
            model.sw = plsmodels.ElementAt(0).Sw;
            model.ew = plsmodels.ElementAt(0).Ew;
            model.nameeqa = new string[model.nc];
            model.eqa_ns = new int[model.nc];
            model.eqa_nw = new int[model.nc];
            model.scatt = new int[model.nc];
            model.der = new int[model.nc, 5];
            model.mscmean = new float[model.nc, model.nw];
            model.oi = new char[model.nc, model.nw];
            model.eqa_mean = new float[model.nc];
            model.eqa_sec = new float[model.nc];
            model.eqa_r2 = new float[model.nc];
            model.eqa_secv = new float[model.nc];
            model.b0 = new float[model.nc];
            model.bs = new float[model.nc, model.nw];

            // sw, ew, nw and mn are overwritten on each pass, so after the loop they hold the last
            // model's values, while the arrays keep the sizes set above.
            for (int i = 0; i < plsmodels.Count; i++)
            {
                model.sw = plsmodels.ElementAt(i).Sw;
                model.ew = plsmodels.ElementAt(i).Ew;
                model.nw = plsmodels.ElementAt(i).Nw;
                model.mn = plsmodels.ElementAt(i).Mn;
                model.nameeqa[i] = plsmodels.ElementAt(i).Name;
                model.eqa_ns[i] = plsmodels.ElementAt(i).Ns;
                model.eqa_mean[i] = plsmodels.ElementAt(i).Mean;
                model.eqa_nw[i] = plsmodels.ElementAt(i).Eqa_nw;
                model.scatt[i] = plsmodels.ElementAt(i).Scatter;

                // Only Der entries 0 to 3 are copied; the fifth column of der stays 0.
                for (int t = 0; t < 4; t++)
                    model.der[i, t] = plsmodels.ElementAt(i).Der[t];

                // mscmean is filled only for models whose Scatter is 4; the rows of other models
                // stay zero.
                if (model.scatt[i] == 4)
                    for (int j = 0; j < model.nw; j++)
                        model.mscmean[i, j] = plsmodels.ElementAt(i).Mscmean[j];

                // Each Oi entry equal to 1 becomes '1', and any other value becomes '0'.
                for (int j = 0; j < model.nw; j++)
                {
                    if (plsmodels.ElementAt(i).Oi[j] == 1)
                        model.oi[i, j] = '1';
                    else model.oi[i, j] = '0';
                }

                // Every factor overwrites the previous one's statistics and coefficients, so each
                // model ends with its last factor's values. Example: five factors leave the values
                // of factor index 4. Eqa_nw coefficients are copied from B.
                for (int f = 0; f < plsmodels.ElementAt(i).factors.Count; f++)
                {
                    model.eqa_sec[i] = plsmodels.ElementAt(i).factors.ElementAt(f).Sec;
                    model.eqa_secv[i] = plsmodels.ElementAt(i).factors.ElementAt(f).Rmsecv;
                    model.eqa_r2[i] = plsmodels.ElementAt(i).factors.ElementAt(f).R2c;
                    model.b0[i] = plsmodels.ElementAt(i).factors.ElementAt(f).B0;
                    for (int j = 0; j < model.eqa_nw[i]; j++)
                        model.bs[i, j] = plsmodels.ElementAt(i).factors.ElementAt(f).B[j];
                }
            }

            // The PCA part comes from the PCA model whose Name equals the first PLS model's Group.
            // If several match, the last one wins; if none matches, the PCA fields are left unset.
            for (int i = 0; i < pcamodels.Count; i++)
            {
                if (pcamodels.ElementAt(i).Name == plsmodels.ElementAt(0).Group)
                {
                    PCAModel pcam = pcamodels.ElementAt(i);

                    model.allpcafactors = pcam.factors.Count;

                    model.pcafactor = pcam.Factor;
                    model.nw_pca = pcam.Eqa_nw;
                    // nw_pca and pcawave both take Eqa_nw, while fullwave and nwp both take Nw.
                    model.pcawave = pcam.Eqa_nw;
                    model.fullwave = pcam.Nw;
                    model.swp = pcam.Sw;
                    model.ewp = pcam.Ew;
                    model.nwp = pcam.Nw;
                    model.pcasamples = pcam.Ns;
                    // Float division, so 120 samples with 6 factors give 20, and a Factor of 0
                    // gives infinity instead of throwing.
                    model.Hfactor = (float)pcam.Ns / (float)pcam.Factor;
                    model.pcascatt = pcam.Scatter;
                    model.derpca = pcam.Der;
                    model.pcamscmean = pcam.Mscmean;
                    model.mnp = pcam.Mn;
                    // weights is indexed by factor and then wavelength; r holds each factor's
                    // eigenvalue in row 0 and its Sd in row 1.
                    model.weights = new float[pcam.factors.Count, pcam.Eqa_nw];
                    model.pcaoi = new char[pcam.Nw];
                    model.r = new float[2, pcam.factors.Count];

                    for (int i1 = 0; i1 < pcam.factors.Count; i1++)
                    {
                        for (int j = 0; j < pcam.Eqa_nw; j++)
                        {
                            model.weights[i1, j] = (float)pcam.factors.ElementAt(i1).Weights[j];
                        }
                        model.r[0, i1] = (float)pcam.factors.ElementAt(i1).Eigenvalue;
                        model.r[1, i1] = (float)pcam.factors.ElementAt(i1).Sd;
                    }

                    for (int j = 0; j < pcam.Nw; j++)
                    {
                        if (pcam.Oi[j] == 1)
                            model.pcaoi[j] = '1';
                        else model.pcaoi[j] = '0';
                    }
                    // Set only when a matching PCA model was found and copied.
                    model.PCA = true;
                }
            }

            return model;
        }

        /// <summary>
        /// Transforming PLS model from project to form used in prediction
        /// </summary>
        /// <param name="plsmodels">PLS model from project</param>
        /// <returns>PLS model for prediction</returns>
        private PredictionNew Models2nmdl(ObservableCollection<PLSModel> plsmodels)
        {
            // The zeroing checkbox is read here and passed on as a flag, instead of being set on
            // the result as Models2mdl does.
            return Models2nmdl(plsmodels, myZeroing.IsChecked == true);
        }
        #endregion
    }
}
