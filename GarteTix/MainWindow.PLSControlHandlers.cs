/*
 * Builds a WPF tab that shows one set of PLS models and appends it to TabControl_PLSs. It first
 * checks the sample counts against the neighborhood-outlier display setting. It may stop there or
 * warn, and otherwise builds the layout. The upper row holds a grid of the models. The lower row
 * holds a nested TabControl with the factor views, loadings, scores, rPLS weights and a 3D scatter
 * view. Each control created is stored in a MainWindow field, so after every call those fields
 * refer to the controls of the newest tab. Last, it records the model UIDs and calls OnModelSelect
 * and OnPLSViewSelect with everything in place.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot.Wpf;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Being async void, the method hands control back to its caller at the awaited warning
        /// dialog, so a caller cannot wait for the tab to exist. Exceptions thrown after that await
        /// are raised on the dispatcher, not to the caller.
        /// </summary>
        private async void CreatePLSTab(string name, ObservableCollection<PLSModel> plsmodelss)
        {
            Style tabstyle;
            tabstyle = FindResource("TabStyle") as Style;
            // DisplayOutlier is tested as a bit set: "% 4 >= 2" is true when the value-2 bit is
            // on, for example 6 % 4 = 2 (on) and 5 % 4 = 1 (off). If any model has more than 10
            // 000 samples with that bit on, the method returns before creating anything, so no tab
            // is added and every shared field keeps its previous control.
            for (int i = 0; i < plsmodelss.Count; i++)
                if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && plsmodelss[i].samples.Count > 10000)
                {
                    OnInformation("It is mandatory to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 10 000 samples.");
                    return;
                }
            // A second pass finds whether any model exceeds 5 000 samples with the same bit on.
            // The warning is shown once, however many models match, and only when no model
            // exceeded 10 000.
            bool ffound = false;
            for (int i = 0; i < plsmodelss.Count; i++)
                if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && plsmodelss[i].samples.Count > 5000)
                {
                    ffound = true;
                }
            // The warning is awaited, so the build resumes only after the user closes the dialog.
            if (ffound)
                await DialogManager.ShowMessageAsync(this, "Warning", "It is strongly adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 5 000 samples.");

            TabItem tab = new TabItem();
            tab.Header = name;
            Grid g = new Grid();
            ColumnDefinition col0 = new ColumnDefinition();
            g.ColumnDefinitions.Add(col0);
            RowDefinition row0 = new RowDefinition();
            RowDefinition row1 = new RowDefinition();
            row0.Height = new GridLength(250);
            // The lower row gets a fixed pixel height taken from the window height at the moment
            // the tab is built, minus 330. It does not follow later resizing unless something
            // changes it through the gridrow field set below.
            row1.Height = new GridLength(ActualHeight - 330);
            g.RowDefinitions.Add(row0);
            g.RowDefinitions.Add(row1);
            row1.Name = "row1";
            // gridrow is shared window state and is overwritten by each new tab, so it always
            // refers to the lower row of the most recently built PLS tab.
            gridrow = row1;

            DataGrid dg = new DataGrid();
            dg.Name = "Models_in_set";
            dg.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name"));
            dg.Columns.Add(AddDataGridTextColumn("Unit", 60, false, "Unit"));
            // Each text column binds to the PLSModel property named in its fourth argument. The
            // numeric argument after it is passed with the decimal settings from defaults[0] for
            // the result columns.
            dg.Columns.Add(AddDataGridTextColumn("N", 60, true, "Ns", 0));
            dg.Columns.Add(AddDataGridTextColumn("Mean", 60, true, "Mean", defaults[0].DecimalsResults));
            dg.Columns.Add(AddDataGridTextColumn("Min", 60, true, "Min", defaults[0].DecimalsResults));
            dg.Columns.Add(AddDataGridTextColumn("Max", 60, true, "Max", defaults[0].DecimalsResults));
            dg.Columns.Add(AddDataGridTextColumn("SD", 60, true, "Sd", defaults[0].DecimalsResults));
            dg.Columns.Add(AddDataGridTextColumn("SEC", 60, true, "Sec", defaults[0].DecimalsResults));
            dg.Columns.Add(AddDataGridTextColumn("R²c", 60, true, "R2c", 4, "R² for calibration"));
            dg.Columns.Add(AddDataGridTextColumn("RMSECV", 60, true, "Rmsecv", defaults[0].DecimalsResults));
            dg.Columns.Add(AddDataGridTextColumn("R²cv", 60, true, "R2", 4, "R² for cross validation"));
            dg.Columns.Add(AddDataGridTextColumn("Factors", 60, true, "Factor", 0));
            dg.Columns.Add(AddDataGridTextColumn("ave. nH", 60, true, "Mean_nH", defaults[0].DecimalsOutlier));
            dg.Columns.Add(AddDataGridTextColumn("Target", 60, false, "Mn"));
            dg.Columns.Add(AddDataGridTextColumn("Validated", 100, true, "Validated"));
            // A plain left-click release on the model grid runs OnPLSViewSelect. The method also
            // calls that handler directly at the end so the first view is filled without a click.
            dg.MouseLeftButtonUp += OnPLSViewSelect;
            dg.FrozenColumnCount = 2;
            // Row details come from the TemplateSelector2 resource and open only for the selected
            // row.
            dg.RowDetailsTemplateSelector = (DataTemplateSelector)this.Resources["TemplateSelector2"];
            dg.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            // myModelData now refers to this grid; the earlier tab's grid is no longer reachable
            // through the field.
            myModelData = dg;
            // The cell style gives every cell it is applied to a tooltip showing the model's
            // Validated value, formatted with "{0}".
            Style stylecell = new Style(typeof(DataGridCell));
            Binding descriptionbinding = new Binding("Validated");
            descriptionbinding.StringFormat = "{0}";
            stylecell.Setters.Add(new Setter(ToolTipService.ToolTipProperty, descriptionbinding));
            // Index 14 is the Validated column only because it is the fifteenth column added
            // above. Inserting or removing a column before it moves this tooltip style to a
            // different column.
            dg.Columns[14].CellStyle = stylecell;
            // flag stays true only when every model has a non-null, non-empty Variables array. A
            // single model without variables switches the grid to the ModelsCM menu. An empty
            // model collection leaves flag true and picks ModelsCM2.
            bool flag = true;
            for (int i = 0; i < plsmodelss.Count; i++)
              if (plsmodelss[i].Variables == null || plsmodelss[i].Variables.Length == 0) flag = false;
            if (flag)
            {
                dg.ContextMenu = FindResource("ModelsCM2") as ContextMenu;
            }
            else
            {
                dg.ContextMenu = FindResource("ModelsCM") as ContextMenu;
            }
            dg.CanUserAddRows = false;
            dg.AutoGenerateColumns = false;
            // Columns were defined by hand above, so AutoGenerateColumns is turned off before the
            // models are bound as the item source.
            dg.ItemsSource = plsmodelss;
            dg.SelectedIndex = 0;
            Grid.SetColumn(dg, 0);
            Grid.SetRow(dg, 0);
            g.Children.Add(dg);

            // tab1 fills the lower row of the outer grid and holds the No of Factors, Loadings,
            // Scores, rPLS Weights and 3D tabs, in that order.
            TabControl tab1 = new TabControl();
            Grid.SetColumn(tab1, 0);
            Grid.SetRow(tab1, 1);
            TabItem tabi1 = new TabItem();
            tabi1.Name = "No_of_Factors";
            tabi1.Header = "No of Factors";

            // g1 splits the No of Factors tab into two equal star columns: tab2 on the left with
            // the factor list and factor plots, and tab3 on the right with the residual plots and
            // sample list.
            Grid g1 = new Grid();
            ColumnDefinition col10 = new ColumnDefinition();
            ColumnDefinition col11 = new ColumnDefinition();
            col10.Width = new GridLength(50, GridUnitType.Star);
            col11.Width = new GridLength(50, GridUnitType.Star);
            g1.ColumnDefinitions.Add(col10);
            g1.ColumnDefinitions.Add(col11);
            RowDefinition row10 = new RowDefinition();
            row10.Height = new GridLength(100, GridUnitType.Star);
            g1.RowDefinitions.Add(row10);

            TabControl tab2 = new TabControl();
            Grid.SetColumn(tab2, 0);
            Grid.SetRow(tab2, 0);
            g1.Children.Add(tab2);
            TabItem tabii3 = new TabItem();
            tabii3.Name = "FactorList";
            tabii3.Header = "Factor list";
            DataGrid dg11 = new DataGrid();
            dg11.Name = "FactorList2";
            myPLSFactorList = dg11;
            // The factor list handles left and right button releases separately, with
            // OnFactorListSelect and OnFactorListChange.
            dg11.MouseLeftButtonUp += OnFactorListSelect;
            dg11.MouseRightButtonUp += OnFactorListChange;
            // Every column binds to an indexer path from [0] to [11], so each row item must be
            // indexable with at least twelve positions. Position [1] is shown as a check box under
            // "Selected".
            dg11.Columns.Add(AddDataGridTextColumn("Factor", 50, true, "[0]", 0));
            dg11.Columns.Add(new DataGridCheckBoxColumn
            {
                Header = "Selected",
                Binding = new Binding("[1]"),
            });
            dg11.Columns.Add(AddDataGridTextColumn("SEC", 50, true, "[2]", defaults[0].DecimalsResults));
            dg11.Columns.Add(AddDataGridTextColumn("R²c", 50, true, "[3]", 4, "R² for calibration"));
            dg11.Columns.Add(AddDataGridTextColumn("RMSECV", 50, true, "[4]", defaults[0].DecimalsResults));
            dg11.Columns.Add(AddDataGridTextColumn("R²cv", 50, true, "[5]", 4, "R² for cross validation"));
            dg11.Columns.Add(AddDataGridTextColumn("RPD", 50, true, "[6]", 1));
            dg11.Columns.Add(AddDataGridTextColumn("RER", 50, true, "[7]", 1));
            dg11.Columns.Add(AddDataGridTextColumn("RMSEP", 50, true, "[8]", defaults[0].DecimalsResults));
            dg11.Columns.Add(AddDataGridTextColumn("nH", 50, true, "[9]", defaults[0].DecimalsOutlier));
            dg11.Columns.Add(AddDataGridTextColumn("Rep", 50, true, "[10]", defaults[0].DecimalsResults));
            dg11.Columns.Add(AddDataGridTextColumn("SD b", 50, true, "[11]", defaults[0].DecimalsResults));
            dg11.CanUserAddRows = false;
            tabii3.Content = dg11;
            tab2.Items.Add(tabii3);
            TabItem tabii1 = new TabItem();
            tabii1.Name = "FactorPlot";
            tabii1.Header = "Factor plot";
            PlotView cv11 = new PlotView();
            cv11.Name = "PLS_Factor_Graph";
            myPLSFactorGraph = cv11;
            tabii1.Content = cv11;
            tab2.Items.Add(tabii1);
            TabItem tabii2 = new TabItem();
            tabii2.Name = "ExplVar";
            tabii2.Header = "Explained variance";
            PlotView cv12 = new PlotView();
            cv12.Name = "PLS_ExpVar_Graph";
            myPLSExpGraph = cv12;
            tabii2.Content = cv12;
            tab2.Items.Add(tabii2);

            // Tab order in tab3 is xy, xe, then the optional le and lX plots, then b Vector and
            // PLS Samples, which are appended further down.
            TabControl tab3 = new TabControl();
            Grid.SetColumn(tab3, 1);
            Grid.SetRow(tab3, 0);
            g1.Children.Add(tab3);
            TabItem tabiii1 = new TabItem();
            tabiii1.Name = "xyPlot";
            tabiii1.Header = "xy Plot";
            PlotView cv21 = new PlotView();
            cv21.Name = "PLS_XY_plot";
            tabiii1.Content = cv21;
            myPLSXyPlot = cv21;
            tab3.Items.Add(tabiii1);
            TabItem tabiii2 = new TabItem();
            tabiii2.Name = "xePlot";
            tabiii2.Header = "xe Plot";
            PlotView cv22 = new PlotView();
            cv22.Name = "PLS_XE_plot";
            tabiii2.Content = cv22;
            myPLSXePlot = cv22;
            tab3.Items.Add(tabiii2);
            TabItem tabiii3 = new TabItem();
            tabiii3.Name = "lePlot";
            tabiii3.Header = "le Plot";
            PlotView cv23 = new PlotView();
            cv23.Name = "PLS_LE_plot";
            tabiii3.Content = cv23;
            myPLSlePlot = cv23;
            // The le plot tab is added only when the value-8 bit of DisplayOutlier is set, for
            // example 9 % 16 = 9 (added) and 4 % 16 = 4 (not added). Its PlotView is still created
            // and stored in myPLSlePlot either way.
            if (defaults.ElementAt(0).DisplayOutlier % 16 >= 8) tab3.Items.Add(tabiii3);
            TabItem tabiii4 = new TabItem();
            tabiii4.Name = "lxPlot";
            tabiii4.Header = "lX Plot";
            PlotView cv24 = new PlotView();
            cv24.Name = "PLS_LX_plot";
            tabiii4.Content = cv24;
            myPLSlXPlot = cv24;
            // The lX tab needs both the value-8 and value-16 bits. For example, 24 gives 24 % 16 =
            // 8 and 24 % 32 = 24, so it is added. 16 gives 16 % 16 = 0, so it is not, even though
            // the 16 bit is on.
            if (defaults.ElementAt(0).DisplayOutlier % 16 >= 8 && defaults.ElementAt(0).DisplayOutlier % 32 >= 16) tab3.Items.Add(tabiii4);

            // The factor tab is added to tab1 only after g1 holds both inner tab controls, so it
            // appears first in tab1.
            tabi1.Content = g1;
            tab1.Items.Add(tabi1);

            TabItem tabi2 = new TabItem();
            tabi2.Name = "b_Vector";
            tabi2.Header = "b Vector";
            PlotView cv1 = new PlotView();
            cv1.Name = "Graph_of_b_vector";
            myBData = cv1;
            tabi2.Content = cv1;
            // The b vector tab goes into tab3, the right pane of the factor tab, not into tab1,
            // even though it uses the tabi numbering of the outer tabs.
            tab3.Items.Add(tabi2);

            TabItem tabi2a = new TabItem();
            tabi2a.Name = "PLS_samples";
            tabi2a.Header = "PLS Samples";
            // The PLS sample grid gets columns and handlers here, but no item source; this method
            // leaves it unfilled.
            DataGrid dg2 = new DataGrid();
            dg2.Name = "List_of_PLS_Samples";
            myPLSSampleList = dg2;
            tabi2a.Content = dg2;
            tab3.Items.Add(tabi2a);
            dg2.Columns.Add(AddDataGridTextColumn("Pos", 40, true, "Position", 0));
            dg2.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name"));
            dg2.Columns.Add(AddDataGridTextColumn("Lab", 60, true, "Lab", defaults[0].DecimalsResults));
            dg2.Columns.Add(AddDataGridTextColumn("Pre", 60, true, "Pre", defaults[0].DecimalsResults));
            dg2.Columns.Add(AddDataGridTextColumn("Diff", 60, true, "Diff", defaults[0].DecimalsResults));
            dg2.Columns.Add(AddDataGridTextColumn("t value", 60, true, "t", 1));
            dg2.Columns.Add(AddDataGridTextColumn("gH", 60, true, "Hvalue", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("nH", 60, true, "nHvalue", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("Neighbor", 100, true, "nName"));
            dg2.Columns.Add(AddDataGridTextColumn("T2", 60, true, "T2", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("L", 60, true, "L", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("X res", 60, true, "Ex", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("Cook's D", 60, true, "CD", defaults[0].DecimalsOutlier));
            // This grid reacts to SelectionChanged, so keyboard selection triggers the handler as
            // well as mouse clicks.
            dg2.SelectionChanged += OnPLSSampleListSelChanged;
            dg2.ContextMenu = FindResource("PLSSLCM") as ContextMenu;
            dg2.CanUserAddRows = false;

            TabItem tabi3 = new TabItem();
            tabi3.Name = "Loadings";
            tabi3.Header = "Loadings";
            PlotView cv2 = new PlotView();
            cv2.Name = "Graph_of_PLS_Loadings";
            myPLSLoadingsData = cv2;
            tabi3.Content = cv2;
            tab1.Items.Add(tabi3);

            TabItem tabi5 = new TabItem();
            tabi5.Name = "Scores";
            tabi5.Header = "Scores";
            PlotView cv5 = new PlotView();
            cv5.Name = "Graph_of_PLS_Scores";
            myPLSScores = cv5;
            cv5.HorizontalAlignment = HorizontalAlignment.Stretch;
            cv5.VerticalAlignment = VerticalAlignment.Stretch;
            tabi5.Content = cv5;
            tab1.Items.Add(tabi5);

            TabItem tabi6 = new TabItem();
            tabi6.Name = "rPLSWeights";
            tabi6.Header = "rPLS Weights";
            myrPLSWeightsTI = tabi6;
            PlotView cv6 = new PlotView();
            cv6.Name = "Graph_of_rPLS_Weights";
            myrPLSWeights = cv6;
            cv6.HorizontalAlignment = HorizontalAlignment.Stretch;
            cv6.VerticalAlignment = VerticalAlignment.Stretch;
            tabi6.Content = cv6;
            tab1.Items.Add(tabi6);

            TabItem tabi4 = new TabItem();
            tabi4.Name = "Plot3D";
            tabi4.Header = "3D";
            // The 3D tab uses fixed sizes: two narrow columns of 80 and 120 pixels for the
            // controls and a 500-pixel column for the viewport, in one 500-pixel row.
            Grid g4 = new Grid();
            ColumnDefinition col40 = new ColumnDefinition();
            ColumnDefinition col41 = new ColumnDefinition();
            ColumnDefinition col42 = new ColumnDefinition();
            col40.Width = new GridLength(80);
            col41.Width = new GridLength(120);
            col42.Width = new GridLength(500);
            g4.ColumnDefinitions.Add(col40);
            g4.ColumnDefinitions.Add(col41);
            g4.ColumnDefinitions.Add(col42);
            RowDefinition row40 = new RowDefinition();
            row40.Height = new GridLength(500);
            g4.RowDefinitions.Add(row40);

            // All labels and inputs share the single row and are stacked by their top margins (50,
            // 80, 105, 130, 225 and so on). Moving one control vertically means changing its
            // margin, not a row index.
            Label lbl1 = new Label();
            lbl1.Content = "Factors on axis:";
            lbl1.Margin = new Thickness(0, 50, 0, 0);
            Grid.SetColumn(lbl1, 0);
            Grid.SetColumnSpan(lbl1, 2);
            Grid.SetRow(lbl1, 0);
            g4.Children.Add(lbl1);
            Label lbl2 = new Label();
            lbl2.Content = "X:";
            lbl2.Margin = new Thickness(0, 80, 0, 0);
            Grid.SetColumn(lbl2, 0);
            Grid.SetRow(lbl2, 0);
            g4.Children.Add(lbl2);
            // The three axis selectors start at factors 1, 2 and 3 with a minimum of 1 and no
            // maximum set here. They share the same two handlers, so those handlers must tell the
            // axes apart from the sender.
            MahApps.Metro.Controls.NumericUpDown nud2 = new MahApps.Metro.Controls.NumericUpDown();
            nud2.Name = "PLS3Dx";
            nud2.Value = 1;
            nud2.Minimum = 1;
            nud2.Height = 25;
            nud2.ValueChanged += NummericChanged;
            nud2.PreviewKeyDown += HandleKeyDownEvent;
            nud2.Margin = new Thickness(30, 80, 0, 0);
            nud2.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(nud2, 1);
            Grid.SetRow(nud2, 0);
            g4.Children.Add(nud2);
            Label lbl3 = new Label();
            lbl3.Content = "Y:";
            lbl3.Margin = new Thickness(0, 105, 0, 0);
            Grid.SetColumn(lbl3, 0);
            Grid.SetRow(lbl3, 0);
            g4.Children.Add(lbl3);
            MahApps.Metro.Controls.NumericUpDown nud3 = new MahApps.Metro.Controls.NumericUpDown();
            nud3.Name = "PLS3Dy";
            nud3.Value = 2;
            nud3.Minimum = 1;
            nud3.Height = 25;
            nud3.ValueChanged += NummericChanged;
            nud3.PreviewKeyDown += HandleKeyDownEvent;
            nud3.Margin = new Thickness(30, 105, 0, 0);
            nud3.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(nud3, 1);
            Grid.SetRow(nud3, 0);
            g4.Children.Add(nud3);
            Label lbl4= new Label();
            lbl4.Content = "Z:";
            lbl4.Margin = new Thickness(0, 130, 0, 0);
            Grid.SetColumn(lbl4, 0);
            Grid.SetRow(lbl4, 0);
            g4.Children.Add(lbl4);
            MahApps.Metro.Controls.NumericUpDown nud4 = new MahApps.Metro.Controls.NumericUpDown();
            nud4.Name = "PLS3Dz";
            nud4.Value = 3;
            nud4.Minimum = 1;
            nud4.Height = 25;
            nud4.ValueChanged += NummericChanged;
            nud4.PreviewKeyDown += HandleKeyDownEvent;
            nud4.Margin = new Thickness(30, 130, 0, 0);
            nud4.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(nud4, 1);
            Grid.SetRow(nud4, 0);
            g4.Children.Add(nud4);
            Label lbl5 = new Label();
            lbl5.Content = "Sample hit:";
            lbl5.Margin = new Thickness(0, 225, 0, 0);
            Grid.SetColumn(lbl5, 0);
            Grid.SetRow(lbl5, 0);
            g4.Children.Add(lbl5);
            // The read-only, borderless text boxes at margins 250 to 325 display details of the
            // sample hit in the 3D view. Each sits in column 1 beside the labels in column 0 at
            // the same top margin.
            TextBox tb1 = new TextBox();
            tb1.Name = "PLSHitPosition";
            tb1.Margin = new Thickness(0, 250, 0, 0);
            tb1.Height = 30;
            tb1.VerticalAlignment = VerticalAlignment.Top;
            tb1.IsReadOnly = true;
            tb1.BorderThickness= new Thickness(0);
            Grid.SetColumn(tb1, 1);
            Grid.SetRow(tb1, 0);
            g4.Children.Add(tb1);
            Label lbl6 = new Label();
            lbl6.Content = "Pos.:";
            lbl6.Margin = new Thickness(0, 250, 0, 0);
            Grid.SetColumn(lbl6, 0);
            Grid.SetRow(lbl6, 0);
            g4.Children.Add(lbl6);
            Label lbl7 = new Label();
            lbl7.Content = "Name:";
            lbl7.Margin = new Thickness(0, 275, 0, 0);
            Grid.SetColumn(lbl7, 0);
            Grid.SetRow(lbl7, 0);
            g4.Children.Add(lbl7);
            TextBox tb2 = new TextBox();
            tb2.Name = "PLSHitSample";
            tb2.Margin = new Thickness(0, 275, 0, 0);
            tb2.VerticalAlignment = VerticalAlignment.Top;
            tb2.Height = 30;
            tb2.IsReadOnly = true;
            tb2.BorderThickness = new Thickness(0);
            Grid.SetColumn(tb2, 1);
            Grid.SetRow(tb2, 0);
            g4.Children.Add(tb2);
            TextBox tb3 = new TextBox();
            tb3.Name = "PLSHitSampleId";
            tb3.Margin = new Thickness(0, 300, 0, 0);
            tb3.VerticalAlignment = VerticalAlignment.Top;
            tb3.Height = 30;
            tb3.IsReadOnly = true;
            tb3.BorderThickness= new Thickness(0);
            Grid.SetColumn(tb3, 1);
            Grid.SetRow(tb3, 0);
            g4.Children.Add(tb3);
            TextBox tb4 = new TextBox();
            tb4.Name = "PLSHitSampleDate";
            tb4.Margin = new Thickness(0, 325, 0, 0);
            tb4.VerticalAlignment = VerticalAlignment.Top;
            tb4.Height = 30;
            tb4.IsReadOnly = true;
            tb4.BorderThickness= new Thickness(0);
            Grid.SetColumn(tb4, 1);
            Grid.SetRow(tb4, 0);
            g4.Children.Add(tb4);
            // PLSHitLab refers to this small grid of constituent, value and unit rows. Its columns
            // use the same indexer paths as the factor list.
            DataGrid dg5 = new DataGrid();
            dg5.Name = "PLS_Sample";
            PLSHitLab = dg5;
            dg5.Columns.Add(AddDataGridTextColumn("Constituent", 100, true, "[0]"));
            dg5.Columns.Add(AddDataGridTextColumn("Value", 40, true, "[1]", 0));
            dg5.Columns.Add(AddDataGridTextColumn("Unit", 40, true, "[2]"));
            dg5.VerticalAlignment = VerticalAlignment.Top;
            dg5.Margin= new Thickness(0, 360, 0, 0);
            dg5.Width = 200;
            Grid.SetColumn(dg5, 0);
            Grid.SetColumnSpan(dg5, 2);
            Grid.SetRow(dg5, 0);
            g4.Children.Add(dg5);

            // The camera looks along (5, 10, -10) with Z as up, so the view starts from above and
            // at an angle. ZoomExtentsWhenLoaded fits the contents once the viewport is loaded.
            HelixToolkit.Wpf.HelixViewport3D cv3D = new HelixToolkit.Wpf.HelixViewport3D();
            cv3D.Name = "PLScanvasOn3D";
            cv3D.Height = 500;
            cv3D.Width = 500;
            cv3D.Camera.LookDirection = new Vector3D(5, 10, -10);
            cv3D.Camera.UpDirection = new Vector3D(0, 0, 1);
            cv3D.Height = 500;
            cv3D.ZoomExtentsWhenLoaded = true;
            cv3D.ShowCoordinateSystem = true;
            // A left button press on the viewport runs On3DLMD.
            cv3D.MouseLeftButtonDown += On3DLMD;
            PLScanvasOn3D = cv3D;
            // The viewport gets a sun light, then default lights, then the scatter visual.
            // PLScanvas3D refers to that scatter visual, and PLScanvasOn3D refers to the viewport
            // holding it.
            PLScanvasOn3D.Children.Add(new HelixToolkit.Wpf.SunLight());
            ScatterPlotVisual3D cvs3D = new ScatterPlotVisual3D();
            cv3D.Children.Add(new HelixToolkit.Wpf.DefaultLights());
            cv3D.Children.Add(cvs3D);
            PLScanvas3D = cvs3D;

            // The viewport goes into the 500-pixel third column, to the right of the axis controls
            // and hit details.
            Grid.SetColumn(PLScanvasOn3D, 2);
            Grid.SetRow(PLScanvasOn3D, 0);
            g4.Children.Add(PLScanvasOn3D);

            tabi4.Content = g4;
            tab1.Items.Add(tabi4);

            // The lower TabControl joins the outer grid only after all its tabs exist. The grid is
            // aligned to the top left so the fixed row heights are not stretched.
            g.Children.Add(tab1);
            g.HorizontalAlignment = HorizontalAlignment.Left;
            g.VerticalAlignment = VerticalAlignment.Top;
            tab.Content = g;
            // The tab is marked selected before it is added, so it becomes the active tab of
            // TabControl_PLSs once inserted.
            tab.IsSelected = true;

            // nmdl is shared window state and is replaced by the conversion of this model set,
            // dropping whatever the previous tab had set.
            nmdl = Models2nmdl(plsmodelss);
            // One UID per model, kept in the same order as the models in the grid. Both this array
            // and the tab are appended at the end of their lists, so their positions match only
            // while l_plsUID and TabControl_PLSs change in step.
            string[] UIDs = new string[plsmodelss.Count];
            for (int i = 0; i < plsmodelss.Count; i++) UIDs[i] = plsmodelss[i].UID;
            l_plsUID.Add(UIDs);

            TabControl_PLSs.Items.Add(tab);
            // Both handlers are called last, after the tab is in the tab control and every shared
            // field refers to this tab's controls. The model grid already has its first row
            // selected by then.
            OnModelSelect();
            OnPLSViewSelect();
        }
    }
}
