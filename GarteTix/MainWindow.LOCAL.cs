/*
 * Builds one tab per LOCAL model set and, when the user switches tabs, points the window's shared
 * "current LOCAL view" fields at the selected tab's controls. CreateLOCALTab lays out a two-column
 * grid: the model list sits across the top row, submodel and heatmap tabs sit at lower left, and
 * the xy plot, xe plot and sample list sit at lower right. It stores each control in window fields
 * such as myLOCALModelList, myLOCALSubmodelList, myLOCALPlot2 and myLOCALNoSamples, appends the
 * set's UIDs to l_localUID and adds the tab. TabControl_LOCALs_SelChanged finds the same controls
 * again by type and by the Name strings given at creation, so those names must stay in step. It
 * then resizes the lower row and calls OnLOCALSelect, or calls OnProjectOpen if no tab is
 * selected.
 */
using Alligator;
using MahApps.Metro.Controls;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        //LOCAL
        private void CreateLOCALTab(string name, ObservableCollection<LOCALModel> localmodelss)
        {
            // The tab header is the set name, and its content is the grid a.
            TabItem it = new TabItem();
            it.Header = name;
            Grid a = new Grid();

            ColumnDefinition c1 = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();
            // Two star columns of equal weight split the tab width evenly between the left and
            // right tab controls.
            c1.Width = new GridLength(50, GridUnitType.Star);
            c2.Width = new GridLength(50, GridUnitType.Star);
            a.ColumnDefinitions.Add(c1);
            a.ColumnDefinitions.Add(c2);

            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            r1.Height = new GridLength(250);
            // The top row holds the model list at a fixed 250 pixels. The lower row takes the
            // window's ActualHeight minus 330 at creation time, for example 900 becomes 570. It is
            // named "row1" and kept in gridrow so the selection handler can find it and recompute
            // the height.
            r2.Height = new GridLength(ActualHeight - 330);
            a.RowDefinitions.Add(r1);
            a.RowDefinitions.Add(r2);
            r2.Name = "row1";
            gridrow = r2;

            //Models in this set
            DataGrid l1 = new DataGrid();
            // Freezing two columns keeps Name and Unit visible while the wide statistics columns
            // scroll horizontally.
            l1.FrozenColumnCount = 2;
            l1.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name"));
            l1.Columns.Add(AddDataGridTextColumn("Unit", 60, false, "Unit"));
            l1.Columns.Add(AddDataGridTextColumn("N", 50, true, "Ns", 0));
            // Result columns pass defaults[0].DecimalsResults as their fifth argument, while R²,
            // RPD, Slope and the count columns pass the fixed values 4, 1, 3 and 0.
            l1.Columns.Add(AddDataGridTextColumn("Mean", 50, true, "Mean", defaults[0].DecimalsResults));
            l1.Columns.Add(AddDataGridTextColumn("Min", 50, true, "Min", defaults[0].DecimalsResults));
            l1.Columns.Add(AddDataGridTextColumn("Max", 50, true, "Max", defaults[0].DecimalsResults));
            l1.Columns.Add(AddDataGridTextColumn("SD", 50, true, "Sd", defaults[0].DecimalsResults));
            l1.Columns.Add(AddDataGridTextColumn("RMSEP", 50, true, "Rmsep", defaults[0].DecimalsResults));
            l1.Columns.Add(AddDataGridTextColumn("Bias", 50, true, "Bias", defaults[0].DecimalsResults));
            l1.Columns.Add(AddDataGridTextColumn("SEP", 50, true, "Sep", defaults[0].DecimalsResults));
            l1.Columns.Add(AddDataGridTextColumn("R²", 50, true, "R2", 4, "R² for validation"));
            l1.Columns.Add(AddDataGridTextColumn("RPD", 50, true, "Rpd", 1));
            l1.Columns.Add(AddDataGridTextColumn("Slope", 50, true, "Slope", 3));
            l1.Columns.Add(AddDataGridTextColumn("No Samples", 80, true, "NoSamples", 0));
            l1.Columns.Add(AddDataGridTextColumn("First Factor", 80, true, "StartFactor", 0));
            l1.Columns.Add(AddDataGridTextColumn("Last Factor", 80, true, "StopFactor", 0));
            l1.Columns.Add(AddDataGridTextColumn("Target", 60, false, "Mn"));
            // Validated is the eighteenth column, index 17, which is the column the cell style
            // below targets.
            l1.Columns.Add(AddDataGridTextColumn("Validated", 120, true, "Validated", 1));

            // The left click handler and myLOCALModelList both refer to this grid, so the grid
            // counts as the active model list until another tab is selected.
            l1.MouseLeftButtonUp += new MouseButtonEventHandler(OnLOCALViewSelect);
            myLOCALModelList = l1;

            l1.Name = "Models_in_set";
            // Row details come from the "TemplateSelector2" resource and appear only for the
            // selected row.
            l1.RowDetailsTemplateSelector = (DataTemplateSelector)Resources["TemplateSelector2"];
            l1.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            Style sv = new Style(typeof(DataGridCell));
            // Each Validated cell gets a tooltip bound to the row's Validated value through the
            // "{0}" format.
            Binding bv = new Binding("Validated") { StringFormat = "{0}" };
            sv.Setters.Add(new Setter(ToolTipService.ToolTipProperty, bv));
            l1.Columns[17].CellStyle = sv;

            // allval stays true only if every model has a non-null, non-empty Variables array. In
            // that case the grid gets LOCALModelsCM2, otherwise LOCALModelsCM. An empty collection
            // leaves allval true.
            bool allval = true;
            for (int k = 0; k < localmodelss.Count; k++) if (localmodelss[k].Variables == null || localmodelss[k].Variables.Length == 0) allval = false;
            if (allval)
            {
                l1.ContextMenu = this.FindResource("LOCALModelsCM2") as ContextMenu;
            }
            else
            {
                l1.ContextMenu = this.FindResource("LOCALModelsCM") as ContextMenu;
            }

            l1.CanUserAddRows = false;
            // The model list spans both columns of the top row.
            Grid.SetColumn(l1, 0);
            Grid.SetColumnSpan(l1, 2);
            Grid.SetRow(l1, 0);
            a.Children.Add(l1);

            // The two tab controls fill the lower row, one in each column.
            TabControl l_GridLeft = new TabControl();
            Grid.SetColumn(l_GridLeft, 0);
            Grid.SetRow(l_GridLeft, 1);
            a.Children.Add(l_GridLeft);

            TabControl l_GridRight = new TabControl();
            Grid.SetColumn(l_GridRight, 1);
            Grid.SetRow(l_GridRight, 1);
            a.Children.Add(l_GridRight);

            // Submodels
            TabItem i1 = new TabItem();
            i1.Name = "lSubmodels";
            i1.Header = "Submodels";
            l_GridLeft.Items.Add(i1);

            // The name "LOCALSubmodellist" is matched by the selection handler when it reassigns
            // myLOCALSubmodelList.
            DataGrid l2 = new DataGrid();
            l2.Name = "LOCALSubmodellist";
            l2.FrozenColumnCount = 2;
            l2.Columns.Add(AddDataGridTextColumn("Pos", 30, true, "Pos"));
            // A read-only checkbox column shows each submodel's Selected flag.
            l2.Columns.Add(new DataGridCheckBoxColumn
            {
                Header = "Selected",
                Width = 60,
                IsReadOnly = true,
                Binding = new Binding("Selected")
            });
            l2.Columns.Add(AddDataGridTextColumn("First Factor", 50, true, "Startfactor", 0));
            l2.Columns.Add(AddDataGridTextColumn("Last Factor", 50, true, "Stopfactor", 0));
            l2.Columns.Add(AddDataGridTextColumn("No Samples", 50, true, "NoSamples", 0));
            l2.Columns.Add(AddDataGridTextColumn("RMSEP", 50, true, "Rmsep", defaults[0].DecimalsResults));
            l2.Columns.Add(AddDataGridTextColumn("bias", 50, true, "Bias", defaults[0].DecimalsResults));
            l2.Columns.Add(AddDataGridTextColumn("SEP", 50, true, "Sep", defaults[0].DecimalsResults));
            l2.Columns.Add(AddDataGridTextColumn("R²", 50, true, "R2", 4, "R² for validation"));
            l2.Columns.Add(AddDataGridTextColumn("SD", 50, true, "Sd", defaults[0].DecimalsResults));
            l2.HorizontalAlignment = HorizontalAlignment.Stretch;
            l2.VerticalAlignment = VerticalAlignment.Stretch;
            l2.CanUserAddRows = false;
            l2.AutoGenerateColumns = false;

            // ElementAt(0) needs at least one model in localmodelss. Only the first model's
            // submodels are shown here.
            l2.ItemsSource = localmodelss.ElementAt(0).submodels;
            myLOCALSubmodelList = l2;
            // A left click calls OnFactorListSelect and a right click calls OnFactorListChange on
            // the same grid.
            l2.MouseLeftButtonUp += new MouseButtonEventHandler(OnFactorListSelect);
            l2.MouseRightButtonUp += new MouseButtonEventHandler(OnFactorListChange);
            i1.Content = l2;

            // Calibration error heat map
            TabItem i2 = new TabItem();
            i2.Name = "lHeatmap";
            i2.Header = "Heatmap";
            l_GridLeft.Items.Add(i2);

            // The heatmap tab stacks an auto-height plot row above a 50 pixel row that holds the
            // sample-count selector.
            Grid g1 = new Grid();
            ColumnDefinition cx1 = new ColumnDefinition();
            cx1.Width = new GridLength(100, GridUnitType.Star);
            g1.ColumnDefinitions.Add(cx1);

            RowDefinition ry1 = new RowDefinition();
            RowDefinition ry2 = new RowDefinition();
            ry1.Height = new GridLength(100, GridUnitType.Auto);
            ry2.Height = new GridLength(50);
            g1.RowDefinitions.Add(ry1);
            g1.RowDefinitions.Add(ry2);

            i2.Content = g1;

            PlotView p1 = new PlotView();
            // The name "lcv1" is what the selection handler matches to set myLOCALPlot2.
            p1.Name = "lcv1";
            myLOCALPlot2 = p1;
            Grid.SetColumn(p1, 0);
            Grid.SetRow(p1, 0);
            g1.Children.Add(p1);

            // toplot is a shared square matrix of size M-1 by M-1, where M is mylMaxFactors.Value.
            // For example, M = 10 gives 9 by 9.
            toplot = new float[(int)mylMaxFactors.Value - 1, (int)mylMaxFactors.Value - 1];
            // noSamples becomes the NoSamples of the last Selected submodel in list order, or
            // stays 0 if none is selected. Only submodels with that count are plotted.
            int noSamples = 0;
            foreach (LOCALSubmodel submodel in localmodelss.ElementAt(0).submodels)
            {
                if (submodel.Selected)
                    noSamples = submodel.NoSamples;
            }
            // Each pair with start factor j+1 below stop factor i+1 fills toplot[i-1, M-j-1] with
            // its RMSEP. With M = 10, start 3 and stop 6 give i = 5 and j = 2, so the cell is [4,
            // 7]. Row 0 and column 0 are never written. Cells with no match stay 0, and a later
            // match overwrites an earlier one.
            for (int i = 1; i < (int)mylMaxFactors.Value; i++)
            {
                for (int j = 1; j < i; j++)
                {
                    foreach (LOCALSubmodel submodel in localmodelss.ElementAt(0).submodels)
                    {
                        if (submodel.Startfactor == j + 1 && submodel.Stopfactor == i + 1 && submodel.NoSamples == noSamples)
                            toplot[i-1, (int)mylMaxFactors.Value - j - 1] = submodel.Rmsep;
                    }
                }
            }
            // The matrix is drawn with its size M-1 and the values 2 and M as the remaining
            // arguments.
            Paint2DCorrelation(myLOCALPlot2, toplot, (int)mylMaxFactors.Value - 1, 2, (double)((int)mylMaxFactors.Value));

            StackPanel sp12 = new StackPanel();
            sp12.Name = "spi2";
            sp12.Height = 30;
            sp12.Orientation = Orientation.Horizontal;
            sp12.VerticalAlignment = VerticalAlignment.Top;
            sp12.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(sp12, 0);
            Grid.SetRow(sp12, 1);
            g1.Children.Add(sp12);

            Label lbl1 = new Label();
            lbl1.Content = "No of samples:";
            sp12.Children.Add(lbl1);

            // The distinct NoSamples values of the first model's submodels are collected, then the
            // set is rebuilt from them in ascending order for the combo box.
            HashSet<int> set1 = new HashSet<int>();
            foreach (LOCALSubmodel submodel in localmodelss.ElementAt(0).submodels)
            {
                set1.Add(submodel.NoSamples);
            }
            set1 = new HashSet<int>(set1.OrderBy(f => f));

            ComboBox cb2 = new ComboBox();
            cb2.Name = "cbi2";
            cb2.ItemsSource = set1;
            cb2.Width = 80;
            myLOCALNoSamples = cb2;
            sp12.Children.Add(cb2);
            // The combo box is preselected with the count used for the heatmap. Closing its
            // drop-down calls OnNoSamples_Changed1.
            cb2.SelectedValue = noSamples;
            cb2.DropDownClosed += new EventHandler(OnNoSamples_Changed1);

            //xy plot
            TabItem i7 = new TabItem();
            i7.Name = "xylPlot";
            i7.Header = "xy Plot";
            l_GridRight.Items.Add(i7);
            PlotView p7 = new PlotView();
            p7.Name = "lxyplot";
            i7.Content = p7;
            myLOCALxyPlot = p7;
            // Both plots receive the same PaintValOnCanvas call with tspect, and only when the
            // first model has samples.
            if (localmodelss.ElementAt(0).samples != null)
                PaintValOnCanvas(p7, tspect, localmodelss.ElementAt(0).samples);

            //xe plot
            TabItem i8 = new TabItem();
            i8.Name = "xelPlot";
            i8.Header = "xe Plot";
            l_GridRight.Items.Add(i8);
            PlotView p8 = new PlotView();
            p8.Name = "lxeplot";
            i8.Content = p8;
            myLOCALxePlot = p8;
            if (localmodelss.ElementAt(0).samples != null)
                PaintValOnCanvas(p8, tspect, localmodelss.ElementAt(0).samples);

            // List of Samples
            TabItem i9 = new TabItem();
            i9.Name = "List_LOCAL_samples";
            i9.Header = "Samples";
            l_GridRight.Items.Add(i9);

            // The name "LOCALSamplelist" is matched by the selection handler when it reassigns
            // myLOCALSampleList.
            DataGrid l9 = new DataGrid();
            l9.Name = "LOCALSamplelist";
            l9.FrozenColumnCount = 2;
            l9.Columns.Add(AddDataGridTextColumn("Pos", 30, true, "Position"));
            l9.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name", 0));
            l9.Columns.Add(AddDataGridTextColumn("Lab", 60, true, "Lab", defaults[0].DecimalsResults));
            l9.Columns.Add(AddDataGridTextColumn("Pre", 60, true, "Pre", defaults[0].DecimalsResults));
            l9.Columns.Add(AddDataGridTextColumn("Diff", 60, true, "Diff", defaults[0].DecimalsResults));
            l9.Columns.Add(AddDataGridTextColumn("t value", 60, true, "t", 1));
            l9.Columns.Add(AddDataGridTextColumn("gH", 60, true, "Hvalue", defaults[0].DecimalsOutlier));
            l9.Columns.Add(AddDataGridTextColumn("nH", 60, true, "nHvalue", defaults[0].DecimalsOutlier));

            // The sample list uses the LOCALSLCM context menu.
            l9.ContextMenu = this.FindResource("LOCALSLCM") as ContextMenu;
            l9.CanUserAddRows = false;
            l9.HorizontalAlignment = HorizontalAlignment.Stretch;
            l9.VerticalAlignment = VerticalAlignment.Stretch;
            l9.CanUserAddRows = false;
            l9.AutoGenerateColumns = false;

            l9.ItemsSource = localmodelss[0].samples;
            myLOCALSampleList = l9;
            // Columns 6 and 7 are gH and nH. Their cells are styled from the Hvalue and nHvalue
            // properties, and their headers show GHlimit and NHlimit rounded to one decimal, so
            // 3.14159 becomes "gH limit: 3.1".
            myLOCALSampleList.Columns[6].CellStyle = newCellStyleGH("Hvalue");
            myLOCALSampleList.Columns[7].CellStyle = newCellStyleNH("nHvalue");
            Style sx1 = new Style(typeof(DataGridColumnHeader));
            sx1.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + Math.Round(GHlimit, 1).ToString())); 
            myLOCALSampleList.Columns[6].HeaderStyle = sx1;
            Style sx2 = new Style(typeof(DataGridColumnHeader));
            sx2.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + Math.Round(NHlimit, 1).ToString())); 
            myLOCALSampleList.Columns[7].HeaderStyle = sx2;
            i9.Content = l9;

            a.HorizontalAlignment = HorizontalAlignment.Stretch;
            a.VerticalAlignment = VerticalAlignment.Stretch;
            it.Content = a;
            // The new tab is marked selected before it is added to TabControl_LOCALs.
            it.IsSelected = true;

            // The model list is bound last, with the first model selected.
            l1.AutoGenerateColumns = false;
            l1.ItemsSource = localmodelss;
            l1.SelectedIndex = 0;

            //Create list of all the UID so that can be accessed in the future
            string[] tempUID = new string[localmodelss.Count];
            for (int i = 0; i < localmodelss.Count; i++)
                tempUID[i] = localmodelss[i].UID;
            l_localUID.Add(tempUID);

            TabControl_LOCALs.Items.Add(it);
        }

        private void TabControl_LOCALs_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            // When no tab is selected, OnProjectOpen runs with null arguments and the fields below
            // are not touched.
            if (TabControl_LOCALs.SelectedItem == null)
            {
                OnProjectOpen(sender, null);
                return;
            }
            // The cast expects the Grid content that CreateLOCALTab builds, and it throws for any
            // other content type.
            Grid grid = (Grid)(TabControl_LOCALs.SelectedItem as TabItem).Content;
            // Direct children are scanned by type. The one DataGrid becomes the model list, and
            // each TabControl's items are searched by control type and Name.
            for (int i = 0; i < grid.Children.Count; i++)
            {
                DataGrid dg = grid.Children[i] as DataGrid;
                if (dg != null) myLOCALModelList = dg;

                TabControl tc = grid.Children[i] as TabControl;
                if (tc != null)
                {
                    for (int j = 0; j < tc.Items.Count; j++)
                    {
                        TabItem ti = tc.Items[j] as TabItem;
                        if (ti != null)
                        {
                            DataGrid dg2 = ti.Content as DataGrid;
                            if (dg2 != null)
                            {
                                if (dg2.Name == "LOCALSubmodellist")
                                    myLOCALSubmodelList = dg2;
                                else if (dg2.Name == "LOCALSamplelist")
                                    myLOCALSampleList = dg2;
                            }

                            PlotView plotView2 = ti.Content as PlotView;
                            if (plotView2 != null)
                            {
                                if (plotView2.Name == "lcv1")
                                    myLOCALPlot2 = plotView2;
                                else if (plotView2.Name == "lxyplot")
                                    myLOCALxyPlot = plotView2;
                                else if (plotView2.Name == "lxeplot")
                                    myLOCALxePlot = plotView2;
                            }
                            // The heatmap tab's content is a Grid holding the plot and a
                            // StackPanel, and the StackPanel holds the "cbi2" combo box.
                            Grid g1 = ti.Content as Grid;
                            if (g1 != null)
                            {
                                for (int k = 0; k < g1.Children.Count; k++)
                                {
                                    PlotView view1 = g1.Children[k] as PlotView;
                                    if (view1 != null)
                                    {
                                        if (view1.Name == "lcv1")
                                            myLOCALPlot2 = view1;
                                    }

                                    StackPanel view3 = g1.Children[k] as StackPanel;
                                    if (view3 != null)
                                    {
                                        for (int k1 = 0; k1 < view3.Children.Count; k1++)
                                        {
                                            ComboBox view2 = view3.Children[k1] as ComboBox;
                                            if (view2 != null)
                                            {
                                                if (view2.Name == "cbi2")
                                                    myLOCALNoSamples = view2;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The "row1" height is recomputed from the current ActualHeight because the window may
            // have been resized since the tab was built.
            for (int i = 0; i < grid.RowDefinitions.Count; i++)
            {
                if (grid.RowDefinitions.ElementAt(i).Name == "row1")
                {
                    gridrow = grid.RowDefinitions.ElementAt(i);
                    gridrow.Height = new GridLength(ActualHeight - 330);
                }
            }

            // SelectionChangedEventArgs derives from RoutedEventArgs, so it is passed to
            // OnLOCALSelect after every shared field points at this tab's controls.
            OnLOCALSelect(sender, (RoutedEventArgs)e);
        }
    }
}
