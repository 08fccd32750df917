/*
 * Builds and manages the MLR model tabs in the main window, in three steps. A selection in the
 * project's model list either brings forward a tab that already shows those models or builds a new
 * tab. Each new tab holds a grid of models, a list of terms, lab-versus-predicted and
 * lab-versus-residual plots, and a sample list. The fields myMLRModelList, myMLRFactorList,
 * myMLRXyPlot, myMLRXePlot, myMLRSampleList and gridrow always point at the controls of the
 * current tab, so OnMLRViewSelect redraws only that tab. l_mlrUID keeps one array of model UIDs
 * per tab, in the same order as TabControl_MLRs.Items.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Collections.ObjectModel;


using OxyPlot.Wpf;
using OxyPlot.Axes;
using OxyPlot.Series;

using Accord.Math;
using Accord.Statistics;
using Accord.Math.Decompositions;

using MathNet.Numerics;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Works on whatever is selected in myProjectMLRs, not on the mouse event. If any selected
        /// model is already in an open tab, that tab is selected and the method returns. Otherwise
        /// every selected model goes into one new tab.
        /// </summary>
        private void OnProjectMLRsMouseUp()
        {
            // The first check is on the project's model list; the second requires that
            // something in the project view is selected.
            if (mlrmodels.Count == 0) OnInformation("No MLR models in project.");
            else if (myProjectMLRs.SelectedItems.Count == 0) OnInformation("No MLR model marked in project view.");
            else
            {
                ObservableCollection<MLRModel> models = new ObservableCollection<MLRModel>();

                int nrMLRs = 0;
                string lbl = "";

                // Each selected model is compared with every open tab before it is added to the
                // new collection.
                for (int i = 0; i < myProjectMLRs.SelectedItems.Count; i++)
                {
                    bool opentab = false;

                    for (int n = 0; n < TabControl_MLRs.Items.Count; n++)
                    {
                        // l_mlrUID[n] belongs to tab n, and its entries are in the same order as
                        // the rows of that tab's Models_in_set grid. The match below depends on
                        // both orders staying aligned.
                        for (int n1 = 0; n1 < l_mlrUID[n].Length; n1++)
                        {
                            DataGrid it1 = null;
                            Grid mygr = (Grid)(TabControl_MLRs.Items[n] as TabItem).Content;

                            // Searches the tab's top-level children for the model grid by name. If
                            // several had that name, the last one would win.
                            for (int n2 = 0; n2 < mygr.Children.Count; n2++)
                            {
                                DataGrid m1 = mygr.Children[n2] as DataGrid;
                                if (m1 != null && m1.Name == "Models_in_set") it1 = m1;
                            }
                            // A model counts as open only if its UID equals the stored UID at
                            // position n1 and its Name and Created match the grid row at that same
                            // position.
                            if ((myProjectMLRs.SelectedItems[i] as MLRModel).UID == l_mlrUID[n][n1] &&
                                (myProjectMLRs.SelectedItems[i] as MLRModel).Name == (it1.Items[n1] as MLRModel).Name &&
                                (myProjectMLRs.SelectedItems[i] as MLRModel).Created == (it1.Items[n1] as MLRModel).Created) { opentab = true; }
                        }
                        if (opentab)
                        {
                            TabItem ti = (TabItem)TabControl_MLRs.Items.GetItemAt(n);
                            ti.IsSelected = true;
                            myTC_ModelsLeft.Visibility = Visibility.Visible;
                            OnMLRSelect();
                            // Returning here also skips any remaining selected models, so no new
                            // tab is built in this case.
                            return;
                        }
                    }
                    //  No open tab with that MLR model
                    models.Add(myProjectMLRs.SelectedItems[i] as MLRModel);
                    // nrMLRs and lbl grow together, and models gets one entry per selected item.
                    ++nrMLRs;
                    lbl += (myProjectMLRs.SelectedItems[i] as MLRModel).Name + ", ";
                }
                // The group in the header comes from the first model only. For example, three
                // models give "3 MLR models (G)", while a single model named Fat gives "Fat, (G)",
                // trailing comma included.
                if (nrMLRs > 1) CreateMLRTab(nrMLRs.ToString() + " MLR models (" + models.ElementAt(0).Group + ")", models);
                else CreateMLRTab(lbl + "(" + models.ElementAt(0).Group + ")", models);
            }
        }
        
        /// <summary>
        /// Builds the tab for the given models and adds it. The first model decides the layout of
        /// the term list and fills the initial sample list. The method ends by registering the UIDs
        /// and refreshing the views through OnMLRViewSelect.
        /// </summary>
        private void CreateMLRTab(string name, ObservableCollection<MLRModel> mlrmodelss)
        {
            //  Add a new tab
            TabItem ti1 = new TabItem();
            ti1.Header = name;
            //  with a Grid
            Grid g2 = new Grid();
            ColumnDefinition cd = new ColumnDefinition();
            g2.ColumnDefinitions.Add(cd);
            RowDefinition rd0 = new RowDefinition();
            RowDefinition rd1 = new RowDefinition();
            rd0.Height = new GridLength(250);
            // The lower row fills what is left of the window below a fixed 250-pixel model grid
            // plus margins. For example, ActualHeight 900 gives 570.
            rd1.Height = new GridLength(ActualHeight - 330);
            g2.RowDefinitions.Add(rd0);
            g2.RowDefinitions.Add(rd1);

            rd1.Name = "row1";
            // gridrow is shared with TabControl_MLRs_SelChanged, which finds this row again by the
            // name row1 and resizes it.
            gridrow = rd1;

            //  with a datagrid for loaded data (analogous with raw data in wavelength calibration)
            DataGrid d = new DataGrid();
            // This name is what OnProjectMLRsMouseUp searches for when it checks which models a
            // tab already shows.
            d.Name = "Models_in_set";
            d.FrozenColumnCount = 2;
            d.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name", -1));
            d.Columns.Add(AddDataGridTextColumn("Unit", 60, false, "Unit", -1));
            d.Columns.Add(AddDataGridTextColumn("N", 60, true, "Ns", 0));
            d.Columns.Add(AddDataGridTextColumn("Mean", 60, true, "Mean", defaults[0].DecimalsResults));
            d.Columns.Add(AddDataGridTextColumn("Min", 60, true, "Min", defaults[0].DecimalsResults));
            d.Columns.Add(AddDataGridTextColumn("Max", 60, true, "Max", defaults[0].DecimalsResults));
            d.Columns.Add(AddDataGridTextColumn("SD", 60, true, "Sd", defaults[0].DecimalsResults));
            d.Columns.Add(AddDataGridTextColumn("SEC", 60, true, "Sec", defaults[0].DecimalsResults));
            // R² is always shown with 4 decimals, while most numeric columns follow
            // defaults[0].DecimalsResults.
            d.Columns.Add(AddDataGridTextColumn("R²", 60, true, "R2c", 4, "R² for calibration"));
            d.Columns.Add(AddDataGridTextColumn("SD rep", 60, true, "Rep", defaults[0].DecimalsResults));
            d.Columns.Add(AddDataGridTextColumn("Terms", 60, true, "Factor", 0));
            d.Columns.Add(AddDataGridTextColumn("Target", 60, false, "Mn", -1));
            d.Columns.Add(AddDataGridTextColumn("Validated", 100, true, "Validated", -1));
            d.MouseLeftButtonUp += OnMLRViewSelect;

            d.CanUserAddRows = false;
            d.FrozenColumnCount = 2;
            // TemplateSelector2 chooses the details template shown under the selected row.
            d.RowDetailsTemplateSelector = (DataTemplateSelector)Resources["TemplateSelector2"];
            d.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            // From here on, OnMLRViewSelect reads its selection from this grid, until
            // TabControl_MLRs_SelChanged re-points the field to another tab's grid.
            myMLRModelList = d;
            //  Tooltip on the target column shows the validation
            Style style = new Style(typeof(DataGridCell));
            Binding myBind = new Binding("Validated") { StringFormat = "{0}" };
            style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, myBind));
            // Index 11 is the Target column (Mn), counted in the order the columns were added
            // above. Inserting or removing a column before it would move the tooltip to another
            // column.
            d.Columns[11].CellStyle = style;

            bool six_var = true;
            // MLRModelsCM2 is used only when every model has a non-empty Variables array. One null
            // or empty array selects MLRModelsCM instead.
            for (int i = 0; i < mlrmodelss.Count; i++) if (mlrmodelss[i].Variables == null || mlrmodelss[i].Variables.Length == 0) six_var = false;
            if (six_var)
            {
                ContextMenu cm = FindResource("MLRModelsCM2") as ContextMenu;
                d.ContextMenu = cm;
            }
            else
            {
                ContextMenu cm = FindResource("MLRModelsCM") as ContextMenu;
                d.ContextMenu = cm;

            }
            d.CanUserAddRows = false;
            d.AutoGenerateColumns = false;
            d.ItemsSource = mlrmodelss;
            // A preselected row lets the OnMLRViewSelect call at the end find a selected model and
            // draw it at once.
            d.SelectedIndex = 0;

            Grid.SetColumn(d, 0);
            Grid.SetRow(d, 0);
            g2.Children.Add(d);

            //  Second row is divided into 2 columns
            Grid g1 = new Grid();
            ColumnDefinition cd01 = new ColumnDefinition();
            ColumnDefinition cd02 = new ColumnDefinition();
            cd01.Width = new GridLength(50, GridUnitType.Star);
            cd02.Width = new GridLength(50, GridUnitType.Star);
            g1.ColumnDefinitions.Add(cd01);
            g1.ColumnDefinitions.Add(cd02);

            RowDefinition rd21 = new RowDefinition();
            RowDefinition rd22 = new RowDefinition();
            g1.RowDefinitions.Add(rd21);

            Grid.SetColumn(g1, 0);
            Grid.SetRow(g1, 1);
            g2.Children.Add(g1);

            //  The right second grid: a tabcontrol with the plots and the list of samples
            TabControl tc02 = new TabControl();
            // The right-hand column holds the two plot tabs and the sample list. The terms tab
            // control goes into column 0.
            Grid.SetColumn(tc02, 1);
            Grid.SetRow(tc02, 0);
            g1.Children.Add(tc02);

            TabItem tiPlot = new TabItem();
            // The Name values given to the plots and grids are what TabControl_MLRs_SelChanged
            // matches to find these controls again. Renaming one would stop that lookup.
            tiPlot.Name = "xyPlot";
            tiPlot.Header = "xy Plot";
            OxyPlot.Wpf.PlotView m = new OxyPlot.Wpf.PlotView();
            m.Name = "MLR_XY_plot";
            Grid.SetColumn(m, 1);
            Grid.SetRow(m, 0);
            // The plot and grid fields are set to the new controls here, so the tab being built
            // becomes the active one.
            myMLRXyPlot = m;
            tiPlot.Content = m;
            tc02.Items.Add(tiPlot);

            TabItem tiXEPlot = new TabItem();
            tiXEPlot.Name = "xePlot";
            tiXEPlot.Header = "xe Plot";
            OxyPlot.Wpf.PlotView p = new OxyPlot.Wpf.PlotView();
            p.Name = "MLR_XE_plot";
            tiXEPlot.Content = p;
            myMLRXePlot = p;
            tc02.Items.Add(tiXEPlot);

            TabItem ti11 = new TabItem();
            ti11.Name = "ListMLRSamples";
            ti11.Header = "MLR samples";
            DataGrid myDG1 = new DataGrid();
            myDG1.Name = "List_MLR_Samples";
            ti11.Content = myDG1;
            myMLRSampleList = myDG1;
            tc02.Items.Add(ti11);

            //  The left second grid is a tabcontrol with the factor terms
            TabControl tc01 = new TabControl();
            Grid.SetColumn(tc01, 0);
            Grid.SetRow(tc01, 0);
            g1.Children.Add(tc01);

            TabItem ti02 = new TabItem();
            ti02.Header = "List of terms";
            tc01.Items.Add(ti02);

            DataGrid myDG101 = new DataGrid();
            myMLRFactorList = myDG101;
            myDG101.Name = "List_of_Terms";
            // A non-empty nrterms gets nominator and denominator columns. Otherwise the plain term
            // layout with data point, wavelength and F value is used.
            if (mlrmodelss.ElementAt(0).nrterms == null || mlrmodelss.ElementAt(0).nrterms.Count == 0)
            {
                myDG101.Columns.Add(AddDataGridTextColumn("Factor", 60, false, "Fac", 0));
                myDG101.Columns.Add(AddDataGridTextColumn("b", 100, true, "B", 4));
                myDG101.Columns.Add(AddDataGridTextColumn("Data point", 100, true, "Dp", 0));
                myDG101.Columns.Add(AddDataGridTextColumn("Wavelength", 100, true, "Wl", 2));
                myDG101.Columns.Add(AddDataGridTextColumn("F value", 100, true, "F", 3));
            }
            else
            {
                myDG101.Columns.Add(AddDataGridTextColumn("Factor", 60, false, "Fac", 0));
                myDG101.Columns.Add(AddDataGridTextColumn("b", 100, true, "B", 4));
                myDG101.Columns.Add(AddDataGridTextColumn("Nominator\nData point", 100, true, "NomDp", 2));
                myDG101.Columns.Add(AddDataGridTextColumn("\nWavelength", 100, true, "NomWl", 2));
                myDG101.Columns.Add(AddDataGridTextColumn("Denominator\nData point", 100, true, "DenomDp", 2));
                myDG101.Columns.Add(AddDataGridTextColumn("\nWavelength", 100, true, "DenomWl", 2));
            }
            ti02.Content = myDG101;

            myDG101.AutoGenerateColumns = false;
            if (mlrmodelss.ElementAt(0).nrterms == null || mlrmodelss.ElementAt(0).nrterms.Count == 0)
            {
                // Terms are deep-copied so that inserting the B0 row does not add it to the
                // model's own terms collection.
                ObservableCollection<MLRTerm> factors = Accord.IO.Serializer.DeepClone(mlrmodelss.ElementAt(0).terms);
                // B0 is shown as an extra first row built from factor 0, ahead of the fitted
                // terms.
                factors.Insert(0, new MLRTerm(0, mlrmodelss.ElementAt(0).B0));
                myDG101.ItemsSource = factors;
            }
            else
            {
                myDG101.ItemsSource = mlrmodelss.ElementAt(0).nrterms;
            }
            myDG101.CanUserAddRows = false;

            myDG1.Columns.Add(AddDataGridTextColumn("Pos", 60, true, "Position", 0));
            myDG1.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name", -1));
            myDG1.Columns.Add(AddDataGridTextColumn("Lab", 60, true, "Lab", defaults[0].DecimalsResults));
            myDG1.Columns.Add(AddDataGridTextColumn("Pre", 60, true, "Pre", defaults[0].DecimalsResults));
            myDG1.Columns.Add(AddDataGridTextColumn("Diff", 60, true, "Diff", defaults[0].DecimalsResults));
            myDG1.Columns.Add(AddDataGridTextColumn("t", 60, true, "t", 1));
            myDG1.SelectionChanged += OnMLRSampleListSelChanged;

            ContextMenu cmSL2 = FindResource("MLRSLCM") as ContextMenu;
            myDG1.ContextMenu = cmSL2;

            myDG1.CanUserAddRows = false;

            // Only the first model's stored samples fill this list. OnMLRViewSelect later rebuilds
            // it for whichever model is selected.
            ObservableCollection<PCASample> lPCASamples = new ObservableCollection<PCASample>();
            if (mlrmodelss.ElementAt(0).samples != null)
            {
                for (int i = 0; i < mlrmodelss.ElementAt(0).samples.Count; ++i)
                {
                    PCASample ps = new PCASample();
                    // Positions are 1-based.
                    ps.Position = i + 1;
                    ps.Name = mlrmodelss.ElementAt(0).samples.ElementAt(i).Name;
                    ps.Lab = mlrmodelss.ElementAt(0).samples.ElementAt(i).Lab;
                    ps.Pre = mlrmodelss.ElementAt(0).samples.ElementAt(i).Pre;
                    ps.Diff = mlrmodelss.ElementAt(0).samples.ElementAt(i).Diff;
                    // t is the residual in units of the model's SEC. For example, Diff 0.6 and Sec
                    // 0.3 give t = 2.0.
                    ps.t = mlrmodelss.ElementAt(0).samples.ElementAt(i).Diff / mlrmodelss.ElementAt(0).Sec;
                    ps.Select = false;
                    lPCASamples.Add(ps);
                }
            }
            myDG1.AutoGenerateColumns = false;
            myDG1.ItemsSource = lPCASamples;
            // Clears any selection, so no sample starts out selected.
            myDG1.UnselectAll();

            //  TabItem first row grid
            ti1.Content = g2;
            ti1.IsSelected = true;
            //  Now create list of models in this tab, and put at the end of l_mlrUID
            string[] ss = new string[mlrmodelss.Count];

            for (int i = 0; i < mlrmodelss.Count; i++) ss[i] = mlrmodelss[i].UID;
            // The UID array is appended just before the tab is added, so index n in l_mlrUID and
            // in TabControl_MLRs.Items refer to the same tab.
            l_mlrUID.Add(ss);
            TabControl_MLRs.Items.Add(ti1);
            OnMLRViewSelect();

        }

        //  MLR tabitems
        private void OnMLRViewSelect(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnMLRViewSelect();
        }
        /// <summary>
        /// Redraws the term list, both plots and the sample list for the model selected in
        /// myMLRModelList. The model is looked up by UID in the project list, mlrmodels. Nothing
        /// happens when there is no selection or its UID is null.
        /// </summary>
        private void OnMLRViewSelect()
        {
            // The shared term grid keeps only the columns created in CreateMLRTab.
            myMLRFactorList.AutoGenerateColumns = false;


            for (int i = 0; i < mlrmodels.Count; i++)
            {
                // Nothing is refreshed if no model is selected in myMLRModelList.
                if ((myMLRModelList.SelectedItem as MLRModel) != null && (myMLRModelList.SelectedItem as MLRModel).UID != null && mlrmodels.ElementAt(i).UID == (myMLRModelList.SelectedItem as MLRModel).UID)
                {
                    // A busy overlay with a message is shown while the plots are built, and hidden
                    // once the sample list is bound.
                    WaitGrid.Visibility = Visibility.Visible;
                    giftext.Text = "Calculating graphics ...";

                    // Same term-list rule as in CreateMLRTab: nrterms when non-empty, otherwise a
                    // copy of terms with the B0 row on top.
                    if (mlrmodels.ElementAt(i).nrterms == null || mlrmodels.ElementAt(i).nrterms.Count == 0)
                    {
                        ObservableCollection<MLRTerm> factors = Accord.IO.Serializer.DeepClone(mlrmodels.ElementAt(i).terms);
                        factors.Insert(0, new MLRTerm(0, mlrmodels.ElementAt(i).B0));
                        myMLRFactorList.ItemsSource = factors;
                    }
                    else
                    {
                        myMLRFactorList.ItemsSource = mlrmodels.ElementAt(i).nrterms;
                    }

                    //  Build the list of samples with lab and predicted values
                    ObservableCollection<PCASample> mlrs = new ObservableCollection<PCASample>();
                    if (mlrmodels.ElementAt(i).samples != null)
                    {
                        // The loop runs Ns times; samples beyond the stored list keep only
                        // default values.
                        for (int ss = 0; ss < mlrmodels.ElementAt(i).Ns; ss++)
                        {
                            PCASample p = new PCASample();
                            p.Position = ss + 1;
                            if (mlrmodels.ElementAt(i).samples.Count > ss)
                            {
                                p.Name = mlrmodels.ElementAt(i).samples.ElementAt(ss).Name;
                                p.Pre = mlrmodels.ElementAt(i).samples.ElementAt(ss).Pre;
                                p.Lab = mlrmodels.ElementAt(i).samples.ElementAt(ss).Lab;
                                // Here Diff is recomputed as Pre - Lab instead of being copied.
                                // For example, Pre 10.5, Lab 10.0 and Sec 0.25 give Diff 0.5 and t
                                // 2.0. With Sec equal to 0, the float division gives an infinite
                                // or NaN t rather than an exception.
                                p.Diff = p.Pre - p.Lab;
                                p.t = (p.Pre - p.Lab) / (float)mlrmodels.ElementAt(i).Sec;
                            }
                            p.Select = false;
                            mlrs.Add(p);
                        }
                    }

                    // tspect is a shared field: column 0 holds the lab value and column 1 the
                    // predicted value of each sample. It is passed to PaintValOnCanvas together
                    // with the sample list.
                    tspect = new float[mlrs.Count, 2];
                    for (int ss = 0; ss < mlrs.Count; ss++)
                    {
                        tspect[ss, 0] = (float)mlrs.ElementAt(ss).Lab;
                        tspect[ss, 1] = (float)mlrs.ElementAt(ss).Pre;
                    }
                    // Both plots are square and sized to fit half the width or the height left
                    // over. For example, Width 1200 and ActualHeight 900 give min(525, 520) = 520.
                    double plotsize = Math.Min((Width - 150) / 2.0, ActualHeight - 380);
                    myMLRXyPlot.Height = plotsize;
                    myMLRXyPlot.Width = plotsize;

                    PaintValOnCanvas(myMLRXyPlot, tspect, mlrs);

                    while (wait) System.Threading.Thread.Sleep(300);
                    // The loop above waits, checking the wait field every 300 ms, before tspect is
                    // replaced for the second plot. This new array holds the lab value and the
                    // residual, Pre - Lab, for the xe plot.
                    tspect = new float[mlrs.Count, 2];
                    for (int ss = 0; ss < mlrs.Count; ss++)
                    {
                        tspect[ss, 0] = (float)mlrs.ElementAt(ss).Lab;
                        tspect[ss, 1] = (float)(mlrs.ElementAt(ss).Pre - mlrs.ElementAt(ss).Lab);
                    }
                    myMLRXePlot.Height = plotsize;
                    myMLRXePlot.Width = plotsize;

                    PaintValOnCanvas(myMLRXePlot, tspect, mlrs);

                    myMLRSampleList.AutoGenerateColumns = false;
                    myMLRSampleList.ItemsSource = mlrs;

                    WaitGrid.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// When no MLR tab is selected, the project view is reopened through OnProjectOpen.
        /// Otherwise the shared control fields are re-pointed at the selected tab's controls, and
        /// OnMLRSelect is called.
        /// </summary>
        private void TabControl_MLRs_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabControl_MLRs.SelectedItem == null) OnProjectOpen(sender, null);
            else
            {
                Grid g = (Grid)(TabControl_MLRs.SelectedItem as TabItem).Content;
                for (int i = 0; i < g.Children.Count; i++)
                {
                    DataGrid m = g.Children[i] as DataGrid;
                    // The model grid is the only DataGrid placed directly in the tab's outer grid,
                    // so it becomes myMLRModelList.
                    if (m != null) myMLRModelList = m;
                    Grid g0 = g.Children[i] as Grid;
                    if (g0 != null)
                    {
                        // The nested grid holds the two tab controls. Their pages are told apart
                        // only by the Name values set in CreateMLRTab.
                        for (int n = 0; n < g0.Children.Count; n++)
                        {
                            TabControl tc = g0.Children[n] as TabControl;
                            if (tc != null)
                            {
                                for (int n1 = 0; n1 < tc.Items.Count; n1++)
                                {
                                    TabItem ti = tc.Items[n1] as TabItem;
                                    if (ti != null)
                                    {
                                        OxyPlot.Wpf.PlotView p = ti.Content as OxyPlot.Wpf.PlotView;
                                        if (p != null && p.Name.ToString() == "MLR_XY_plot") myMLRXyPlot = p;
                                        else if (p != null && p.Name.ToString() == "MLR_XE_plot") myMLRXePlot = p;
                                        DataGrid d = ti.Content as DataGrid;
                                        if (d != null && d.Name.ToString() == "List_MLR_Samples") myMLRSampleList = d;
                                        else if (d != null && d.Name.ToString() == "List_of_Terms") myMLRFactorList = d;
                                    }
                                }
                            }
                        }
                    }
                }

                for (int i2 = 0; i2 < g.RowDefinitions.Count; i2++)
                {
                    if (g.RowDefinitions.ElementAt(i2).Name == "row1")
                    {
                        gridrow = g.RowDefinitions.ElementAt(i2);
                        // The lower row is resized to the current window height, using the same
                        // ActualHeight - 330 rule as when the tab was built.
                        gridrow.Height = new GridLength(ActualHeight - 330);
                    }
                }
                OnMLRSelect(sender, e);
            }
        }
    }
}
