/*
 * Builds and switches the tabs that show a set of SVM models. CreateSVMTab puts a model grid in
 * the top row of a new tab and, in the bottom row, two tab controls side by side: submodel
 * parameters and an error plot on the left, and XY and XE plots and a sample list on the right. It
 * stores these controls in window fields (mySVMModelList, mySVMSubmodelList, mySVMxyPlot,
 * mySVMxePlot, mySVMSampleList, gridrow) for other handlers to use, and appends the models' UIDs
 * to l_svmUID. TabControl_SVMs_SelChanged searches the selected tab's controls and points the same
 * fields back at them, so handlers work on whichever tab was last created or selected. The field
 * toplot is rebuilt as a scratch array for each plot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Needs at least one model in svmmodelss, and the first model needs at least one submodel,
        /// because both are read by position with ElementAt and indexing; an empty collection
        /// throws. defaults must also have an element 0, which gives the decimal count for the
        /// result columns.
        /// </summary>
        private void CreateSVMTab(string title, ObservableCollection<SVMModel> svmmodelss)
        {
            //Tab setup
            TabItem tabItem = new TabItem
            {
                Header = title
            };

            Grid myGrid = new Grid();

            ColumnDefinition gridCol0 = new ColumnDefinition();

            myGrid.ColumnDefinitions.Add(gridCol0);

            RowDefinition gridrow0 = new RowDefinition();
            RowDefinition gridrow1 = new RowDefinition();

            gridrow0.Height = new GridLength(250);
            // The lower row gets whatever the window height leaves after a fixed 330; e.g. a
            // window 900 high gives a 570 high row.
            gridrow1.Height = new GridLength(this.ActualHeight - 330);

            myGrid.RowDefinitions.Add(gridrow0);
            myGrid.RowDefinitions.Add(gridrow1);

            //name the gridrow to adjust hight in size changed
            gridrow1.Name = "row1";
            // The row is named "row1" and kept in gridrow because TabControl_SVMs_SelChanged finds
            // it by that name and resizes it with the same formula.
            gridrow = gridrow1;

            DataGrid myDataGrid = new DataGrid();
            // A DataGrid that was just created has no selection, so SelectedIndex is -1 and index
            // becomes 0: the submodel grid and plots built below start with the first model.
            var index = myDataGrid.SelectedIndex;
            if (index < 0) index = 0;
            myDataGrid.FrozenColumnCount = 2;

            myDataGrid.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name"));
            myDataGrid.Columns.Add(AddDataGridTextColumn("Unit", 60, false, "Unit"));
            myDataGrid.Columns.Add(AddDataGridTextColumn("N", 60, true, "Ns", 0));
            myDataGrid.Columns.Add(AddDataGridTextColumn("Mean", 60, true, "Mean", defaults[0].DecimalsResults));
            myDataGrid.Columns.Add(AddDataGridTextColumn("Min", 60, true, "Min", defaults[0].DecimalsResults));
            myDataGrid.Columns.Add(AddDataGridTextColumn("Max", 60, true, "Max", defaults[0].DecimalsResults));
            myDataGrid.Columns.Add(AddDataGridTextColumn("SD", 60, true, "Sd", defaults[0].DecimalsResults));
            myDataGrid.Columns.Add(AddDataGridTextColumn("SEC", 60, true, "Sec", defaults[0].DecimalsResults));
            myDataGrid.Columns.Add(AddDataGridTextColumn("R²c", 60, true, "R2c", 4, "R² for calibration"));
            myDataGrid.Columns.Add(AddDataGridTextColumn("RMSECV", 60, true, "Rmsecv", defaults[0].DecimalsResults));
            myDataGrid.Columns.Add(AddDataGridTextColumn("R²cv", 60, true, "R2", 4, "R² for cross validation"));
            myDataGrid.Columns.Add(AddDataGridTextColumn("Target", 60, false, "Mn"));
            // Validated is the thirteenth column, index 12, which the tooltip cell style below is
            // attached to; adding or removing a column before it moves that style to another
            // column.
            myDataGrid.Columns.Add(AddDataGridTextColumn("Validated", 100, true, "Validated"));

            // A left click on a model row runs OnSVMViewSelect, the same handler that is called
            // without arguments at the end of this method.
            myDataGrid.MouseLeftButtonUp += OnSVMViewSelect;

            myDataGrid.FrozenColumnCount = 2;
            // From here on handlers that use mySVMModelList work on this tab's grid, until
            // TabControl_SVMs_SelChanged reassigns it.
            mySVMModelList = myDataGrid;

            myDataGrid.Name = "Models_in_set";
            Style rowStyle = new Style(typeof(DataGridCell));
            // Each cell in the Validated column shows that row's Validated value as its tooltip.
            var tooltipb = new System.Windows.Data.Binding("Validated") { StringFormat = "{0}" };
            rowStyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, tooltipb));
            myDataGrid.Columns[12].CellStyle = rowStyle;

            // Row details come from the TemplateSelector2 resource and are shown only for the
            // selected row.
            myDataGrid.RowDetailsTemplateSelector = (DataTemplateSelector)this.Resources["TemplateSelector2"];
            myDataGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            myDataGrid.AutoGenerateColumns = false;
            myDataGrid.ItemsSource = svmmodelss;
            myDataGrid.SelectedIndex = 0;

            //Context menu is only visible if the variables for the model are calculated; new models does not have variables
            //therfore a different context menu has to been shown
            bool Test = true;
            // Test stays true only if every model has a non-empty Variables array; e.g. with three
            // models where the second has null Variables, the grid gets SVMModelsCM instead of
            // SVMModelsCM2.
            for (int i = 0; i < svmmodelss.Count; i++) if (svmmodelss[i].Variables == null || svmmodelss[i].Variables.Length == 0) Test = false;
            if (Test)
            {
                var contextmenu1 = FindResource("SVMModelsCM2") as ContextMenu;
                myDataGrid.ContextMenu = contextmenu1;
            }
            else
            {
                var contextmenu2 = FindResource("SVMModelsCM") as ContextMenu;
                myDataGrid.ContextMenu = contextmenu2;
            }

            // Turning off CanUserAddRows removes the empty placeholder row at the bottom of the
            // grid.
            myDataGrid.CanUserAddRows = false;

            //set position of the datagridview
            Grid.SetColumn(myDataGrid, 0);
            Grid.SetRow(myDataGrid, 0);
            myGrid.Children.Add(myDataGrid);
            //----------------------------------------

            //setup gird 
            Grid innerGrid = new Grid();
            ColumnDefinition innerGridCol0 = new ColumnDefinition();
            ColumnDefinition innerGridCol1 = new ColumnDefinition();

            // Both inner columns have the same star weight, so each takes half the width of the
            // lower area.
            innerGridCol0.Width = new GridLength(50, GridUnitType.Star);
            innerGridCol1.Width = new GridLength(50, GridUnitType.Star);

            innerGrid.ColumnDefinitions.Add(innerGridCol0);
            innerGrid.ColumnDefinitions.Add(innerGridCol1);

            RowDefinition innerGridrow0 = new RowDefinition();
            innerGrid.RowDefinitions.Add(innerGridrow0);

            Grid.SetColumn(innerGrid, 0);
            // The inner grid goes in the lower row, so its height follows gridrow.
            Grid.SetRow(innerGrid, 1);
            myGrid.Children.Add(innerGrid);

            TabControl svmViews = new TabControl();

            //set position of the datagridview
            Grid.SetColumn(svmViews, 0);
            // The parameter and error-plot tabs take the left half of the inner grid.
            Grid.SetRow(svmViews, 0);
            innerGrid.Children.Add(svmViews);

            TabItem svmParameterTab = new TabItem();
            svmParameterTab.Name = "SVMparameter";
            svmParameterTab.Header = "SVM parameter";

            DataGrid svmSubmodelDataGrid = new DataGrid();
            svmSubmodelDataGrid.Name = "SVMsubmodellist";
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("Pos", 60, true, "Pos", 0));
            svmSubmodelDataGrid.Columns.Add(new DataGridCheckBoxColumn { Header = "Selected", Width = 60, IsReadOnly = true, Binding = new System.Windows.Data.Binding("Selected") });
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("Cost", 70, true, "Cost", 3));
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("Gamma", 70, true, "Gamma", 2));
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("SEC", 60, true, "Sec", defaults[0].DecimalsResults));
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("R²c", 60, true, "R2c", 4, "R² for calibration"));
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("RMSECV", 60, true, "Rmsecv", defaults[0].DecimalsResults));
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("R²cv", 60, true, "R2", 4, "R² for cross validation"));
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("RMSEP", 60, true, "Rmsep", defaults[0].DecimalsResults));
            svmSubmodelDataGrid.Columns.Add(AddDataGridTextColumn("Bias", 60, true, "Bias", defaults[0].DecimalsResults));

            // Stored so handlers can reach the submodel grid of the tab that is currently shown.
            mySVMSubmodelList = svmSubmodelDataGrid;
            svmSubmodelDataGrid.CanUserAddRows = false;
            //turn off id there are not verification result
            svmSubmodelDataGrid.Columns[9].Visibility = Visibility.Visible;
            // Index 9 is the Bias column; it is hidden when the shown model's Rmsep is exactly 0,
            // e.g. Rmsep 0 hides it and Rmsep 0.12 leaves it visible.
            if (svmmodelss.ElementAt(index).Rmsep == 0) svmSubmodelDataGrid.Columns[9].Visibility = Visibility.Hidden;

            svmParameterTab.Content = svmSubmodelDataGrid;

            svmViews.Items.Add(svmParameterTab);
            svmSubmodelDataGrid.AutoGenerateColumns = false;
            // The grid lists the submodels of the model at index, which is the first model when
            // the tab is built.
            svmSubmodelDataGrid.ItemsSource = svmmodelss.ElementAt(index).submodels;

            // Left click goes to OnFactorListSelect and right click to OnFactorListChange.
            svmSubmodelDataGrid.MouseLeftButtonUp += new MouseButtonEventHandler(OnFactorListSelect);
            svmSubmodelDataGrid.MouseRightButtonUp += new MouseButtonEventHandler(OnFactorListChange);
            //--------------------------------------

            TabItem svmPlotTab = new TabItem();
            svmPlotTab.Name = "SECSECVbias";
            svmPlotTab.Header = "SEC, SECV, bias";
            svmViews.Items.Add(svmPlotTab);

            OxyPlot.Wpf.PlotView toPlotSECView = new OxyPlot.Wpf.PlotView();

            svmPlotTab.Content = toPlotSECView;

            // One row per submodel with five values: position, Sec, Rmsecv, BiasCV and Rmsep; e.g.
            // four submodels give a 4 by 5 array whose row 2 starts with 2.
            toplot = new float[svmmodelss.ElementAt(index).submodels.Count, 5];

            for (int i = 0; i < svmmodelss.ElementAt(index).submodels.Count; i++)
            {
                toplot[i, 0] = i; //Pos
                toplot[i, 1] = svmmodelss.ElementAt(index).submodels[i].Sec; //X
                toplot[i, 2] = svmmodelss.ElementAt(index).submodels[i].Rmsecv; //Y1
                toplot[i, 3] = svmmodelss.ElementAt(index).submodels[i].BiasCV; // Y2
                toplot[i, 4] = svmmodelss.ElementAt(index).submodels[i].Rmsep; // Y3
            }
            // The submodel error values are drawn once here, for the first model only.
            PaintSVMPlot(toPlotSECView, toplot);
            //---------------------------

            TabControl toPlotXYTab = new TabControl();

            //set position of the datagridview
            Grid.SetColumn(toPlotXYTab, 1);
            Grid.SetRow(toPlotXYTab, 0);
            innerGrid.Children.Add(toPlotXYTab);

            TabItem XY_svmplot = new TabItem();
            XY_svmplot.Name = "XY_svmplot";
            XY_svmplot.Header = "XY plot";
            toPlotXYTab.Items.Add(XY_svmplot);

            OxyPlot.Wpf.PlotView mySVMxyplot = new OxyPlot.Wpf.PlotView();
            XY_svmplot.Content = mySVMxyplot;

            var mysubmodelindex = svmSubmodelDataGrid.SelectedIndex;
            // If no submodel row is selected yet (-1), the plots use the first submodel.
            if (mysubmodelindex < 0) mysubmodelindex = 0;

            mySVMxyPlot = mySVMxyplot;
            // The array has Ns rows, and the loop reads samples[0] to samples[Ns-1], so samples
            // needs at least Ns entries; the three columns are Lab, Pre and CV_Pre.
            toplot = new float[svmmodelss.ElementAt(index).Ns, 3];
            // If the submodel has no samples, the XY plot is left empty and is not painted.
            if (svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples != null)
            {
                for (int i = 0; i < svmmodelss.ElementAt(index).Ns; i++)
                {
                    toplot[i, 0] = (float)svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples[i].Lab;
                    toplot[i, 1] = (float)svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples[i].Pre;
                    toplot[i, 2] = (float)svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples[i].CV_Pre;
                }
                PaintValOnCanvas(mySVMxyPlot, toplot, svmmodelss.ElementAt(index).Ns);
            }

            TabItem XE_svmplot = new TabItem();
            XE_svmplot.Name = "XE_svmplot";
            XE_svmplot.Header = "XE plot";
            toPlotXYTab.Items.Add(XE_svmplot);

            OxyPlot.Wpf.PlotView mySVMxeplot = new OxyPlot.Wpf.PlotView();
            XE_svmplot.Content = mySVMxeplot;

            mySVMxePlot = mySVMxeplot;
            // For the XE plot x is the Lab value and y is the residual Pre minus Lab; e.g. Lab
            // 10.0 and Pre 10.4 give the point (10.0, 0.4).
            toplot = new float[svmmodelss.ElementAt(index).Ns, 2];
            // As with the XY plot, no samples means nothing is painted.
            if (svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples != null)
            {
                for (int i = 0; i < svmmodelss.ElementAt(index).Ns; i++)
                {
                    toplot[i, 0] = (float)svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples[i].Lab;
                    toplot[i, 1] = (float)(svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples[i].Pre - svmmodelss.ElementAt(index).submodels[mysubmodelindex].samples[i].Lab);
                }
                PaintValOnCanvas(mySVMxePlot, toplot, svmmodelss.ElementAt(index).Ns);
            }


            //display svmmodelss in datagridview
            TabItem SampleList = new TabItem();
            SampleList.Name = "ListSVMSamples";
            SampleList.Header = "SVM samples";

            DataGrid SampleDataGrid = new DataGrid();
            SampleDataGrid.Name = "List_SVM_Samples";
            SampleList.Content = SampleDataGrid;
            // Stored so the sample-list handlers and the context menu below can reach this tab's
            // sample grid.
            mySVMSampleList = SampleDataGrid;

            //Sample List
            toPlotXYTab.Items.Add(SampleList);
            SampleDataGrid.Columns.Add(AddDataGridTextColumn("Pos", 60, true, "Position", 0));
            SampleDataGrid.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name"));
            SampleDataGrid.Columns.Add(AddDataGridTextColumn("Lab", 60, true, "Lab", defaults[0].DecimalsResults));
            SampleDataGrid.Columns.Add(AddDataGridTextColumn("Pre", 60, true, "Pre", defaults[0].DecimalsResults));
            SampleDataGrid.Columns.Add(AddDataGridTextColumn("Diff", 60, true, "Diff", defaults[0].DecimalsResults));
            SampleDataGrid.Columns.Add(AddDataGridTextColumn("t", 60, true, "t", 1));
            // Changing the selected sample runs OnSVMSampleListSelChanged.
            SampleDataGrid.SelectionChanged += OnSVMSampleListSelChanged;

            var contextmenu3 = FindResource("SVMSLCM") as ContextMenu;
            SampleDataGrid.ContextMenu = contextmenu3;

            SampleDataGrid.CanUserAddRows = false;

            //----------------------------------------

            myGrid.HorizontalAlignment = HorizontalAlignment.Left;
            myGrid.VerticalAlignment = VerticalAlignment.Top;
            tabItem.Content = myGrid;

            // The tab is marked selected before it is added, so the tab control shows it as soon
            // as it is added.
            tabItem.IsSelected = true;
            //remember the UIDs of the models shown in this tab
            var temp = new string[svmmodelss.Count];
            for (int w = 0; w < svmmodelss.Count; w++) temp[w] = svmmodelss[w].UID;

            // l_svmUID gets one UID array per created tab, appended just before the tab itself is
            // appended to TabControl_SVMs.
            l_svmUID.Add(temp);
            TabControl_SVMs.Items.Add(tabItem);
            //----------------------------------------
            OnSVMViewSelect();
            //end display datagridview
        }
        /// <summary>
        /// Points the shared window fields at the controls of the SVM tab that is now selected,
        /// resizes its lower row and then runs OnSVMSelect; when no tab is selected it calls
        /// OnProjectOpen instead.
        /// </summary>
        private void TabControl_SVMs_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabControl_SVMs.SelectedItem == null)
            {
                OnProjectOpen(sender, null);
            }
            else
            {
                // The cast expects the tab content to be the Grid that CreateSVMTab builds; other
                // content would throw here.
                Grid selectedGrid = (Grid)(TabControl_SVMs.SelectedItem as TabItem).Content;
                for (int i = 0; i < selectedGrid.Children.Count; i++)
                {
                    // The only DataGrid placed directly in the outer grid is the model list; the
                    // nested Grid holds the two tab controls with the plots and the lists.
                    DataGrid tempDataGrid = selectedGrid.Children[i] as DataGrid;
                    if (tempDataGrid != null)
                        mySVMModelList = tempDataGrid;

                    Grid tempDataGrid2 = selectedGrid.Children[i] as Grid;
                    if (tempDataGrid2 != null)
                    {
                        for (int k = 0; k < tempDataGrid2.Children.Count; k++)
                        {
                            TabControl innerplot = tempDataGrid2.Children[k] as TabControl;
                            if (innerplot != null)
                                for (int j = 0; j < innerplot.Items.Count; j++)
                                {
                                    TabItem plot = innerplot.Items[j] as TabItem;
                                    if (plot != null)
                                    {

                                        OxyPlot.Wpf.PlotView tempPlotView = plot.Content as OxyPlot.Wpf.PlotView;
                                        // Plots are recognised by the Name of their TabItem, while
                                        // the grids below are recognised by their own Name,
                                        // matching the names set in CreateSVMTab.
                                        if ((tempPlotView != null) && plot.Name == "XY_svmplot") mySVMxyPlot = tempPlotView;
                                        else if ((tempPlotView != null) && plot.Name == "XE_svmplot") mySVMxePlot = tempPlotView;
                                        DataGrid tempPlotView2 = plot.Content as DataGrid;
                                        if ((tempPlotView2 != null) && tempPlotView2.Name == "SVMsubmodellist") mySVMSubmodelList = tempPlotView2;
                                        if ((tempPlotView2 != null) && tempPlotView2.Name == "List_SVM_Samples") mySVMSampleList = tempPlotView2;


                                    }

                                }
                        }
                    }

                }

                for (int i = 0; i < selectedGrid.RowDefinitions.Count; i++)
                {
                    // The same formula as at creation is used, so a tab built while the window had
                    // another height is resized to the current height.
                    if (selectedGrid.RowDefinitions.ElementAt(i).Name == "row1")
                    {
                        gridrow = selectedGrid.RowDefinitions.ElementAt(i);
                        gridrow.Height = new GridLength(this.ActualHeight - 330);
                    }
                }

                // Runs only after the fields point at this tab's controls, so OnSVMSelect works on
                // the tab that was just selected.
                OnSVMSelect(sender, e);
            }
        }
    }
}
