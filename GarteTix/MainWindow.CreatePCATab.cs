/*
 * Builds one PCA results tab and adds it to TabControl_PCAs. The tab has a model grid on top, and
 * below it two tab controls: factor list, loadings plot, scores plot and 3D score scatter on the
 * left, and a per-sample outlier table on the right. Every model in the collection fills the top
 * grid and adds its UID, but only the first model feeds the plots, the per-sample statistics, the
 * 3D view and the factor list. Per-sample gH, T2, leverage and an optional nearest-neighbour
 * distance come from factor scores and eigenvalues, and a Hotelling T2 limit comes from an F test.
 * Window fields such as tspect, firstx, lastx, T2limit and the control references are overwritten
 * along the way, so the order of the steps matters.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using Accord.Statistics.Testing;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using HelixToolkit.Wpf;
using Color = System.Windows.Media.Color;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Being async void, this returns to its caller at the first await, so while the warning
        /// dialog is open the caller has already moved on and the tab does not exist yet. Nothing
        /// here checks the input: the collection must be non-empty, model 0 needs at least one
        /// factor, and its samples and each factor's Scores must hold at least Ns entries.
        /// </summary>
        private async void CreatePCATab(string name, ObservableCollection<PCAModel> pcamodelss)
        {
            // Bit 1 of DisplayOutlier (value % 4 >= 2) turns on the nearest-neighbour search
            // below, which compares every sample with every other one. Any model above 10 000
            // samples with that bit set stops the method through OnInformation before any control
            // is created.
            for (int i = 0; i < pcamodelss.Count; i++)
            {
                if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && pcamodelss[i].samples.Count > 10000)
                {
                    OnInformation("It is mandatory to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 10 000 samples.");
                    return;
                }
            }
            // This second pass only marks the 5 000 to 10 000 range. Building continues once the
            // warning dialog is dismissed.
            bool ffound = false;
            for (int i = 0; i < pcamodelss.Count; i++)
            {
                if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && pcamodelss[i].samples.Count > 5000)
                {
                    ffound = true;
                }
            }

            if (ffound)
                await this.ShowMessageAsync("Warning", "It is strongly adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 5 000 samples.");

            // Outer layout: row 0 is a fixed 250 px strip for the model grid, and row 1 takes the
            // remaining height for the g1 grid holding the two lower tab controls.
            TabItem tab = new TabItem();
            tab.Header = name;
            Grid g = new Grid();
            ColumnDefinition col0 = new ColumnDefinition();
            g.ColumnDefinitions.Add(col0);
            RowDefinition row0 = new RowDefinition();
            RowDefinition row1 = new RowDefinition();
            row0.Height = new GridLength(250);
            g.RowDefinitions.Add(row0);
            g.RowDefinitions.Add(row1);
            DataGrid dg = new DataGrid();
            dg.FrozenColumnCount = 2;
            dg.Name = "Models_in_set";
            // The window field now refers to this tab's model grid, replacing whatever grid an
            // earlier call stored there.
            myPCAModelList = dg;
            dg.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name", -1));
            dg.Columns.Add(AddDataGridTextColumn("N", 60, true, "Ns", 0));
            dg.Columns.Add(AddDataGridTextColumn("Factors", 60, true, "Factor", 0));
            dg.Columns.Add(AddDataGridTextColumn("Target", 60, false, "Mn", -1));
            dg.Columns.Add(AddDataGridTextColumn("Validated", 100, true, "Validated", -1));
            dg.FrozenColumnCount = 2;
            // Row details appear only for the selected model, using the template chosen by the
            // TemplateSelector2 resource.
            dg.RowDetailsTemplateSelector = (DataTemplateSelector)Resources["TemplateSelector2"];
            dg.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;

            // The cell tooltip on the Validated column repeats the bound value, so text cut off by
            // the 100 px column can still be read.
            Style stylecell = new Style(typeof(DataGridCell));
            Binding descriptionbinding = new Binding("Validated"){ StringFormat = "{0}" };
            stylecell.Setters.Add(new Setter(ToolTipService.ToolTipProperty, descriptionbinding));
            dg.Columns[4].CellStyle = stylecell;

            // flag stays true only when every model has a non-null, non-empty Variables array. A
            // single model without variables switches the grid to the PCAModelsCM menu instead of
            // PCAModelsCM2.
            bool flag = true;
            for (int i = 0; i < pcamodelss.Count; i++)
            {
                if (pcamodelss[i].Variables == null || pcamodelss[i].Variables.Length == 0)
                    flag = false;
            }
            if (flag)
            {
                ContextMenu cm = FindResource("PCAModelsCM2") as ContextMenu;
                dg.ContextMenu = cm;
            }
            else
            {
                ContextMenu cm = FindResource("PCAModelsCM") as ContextMenu;
                dg.ContextMenu = cm;
            }

            dg.CanUserAddRows = false;
            Grid.SetColumn(dg, 0);
            Grid.SetRow(dg, 0);
            g.Children.Add(dg);

            // The lower area splits into two equal star columns: tab3 (factors, loadings, scores,
            // 3D) sits in column 0 and tab21 (sample table) in column 1.
            Grid g1 = new Grid();
            ColumnDefinition col01 = new ColumnDefinition();
            ColumnDefinition col02 = new ColumnDefinition();
            col01.Width = new GridLength(50, GridUnitType.Star);
            col02.Width = new GridLength(50, GridUnitType.Star);
            g1.ColumnDefinitions.Add(col01);
            g1.ColumnDefinitions.Add(col02);
            RowDefinition row01 = new RowDefinition();
            RowDefinition row11 = new RowDefinition();
            g1.RowDefinitions.Add(row01);
            Grid.SetColumn(g1, 0);
            Grid.SetRow(g1, 1);
            g.Children.Add(g1);

            TabControl tab21 = new TabControl();
            Grid.SetColumn(tab21, 1);
            Grid.SetRow(tab21, 0);
            g1.Children.Add(tab21);

            TabItem tabi21 = new TabItem();
            tabi21.Name = "PCASamples";
            tabi21.Header = "PCA Samples";
            tab21.Items.Add(tabi21);
            DataGrid dg2 = new DataGrid();
            dg2.Name = "List_of_PCA_Samples";
            myPCASampleList = dg2;
            // Column order is 0 Pos, 1 Name, 2 gH, 3 nH, 4 Neighbor, 5 T2, 6 L, 7 X res. The cell
            // styles, header tooltips and visibility switches below address the columns by these
            // indexes.
            dg2.Columns.Add(AddDataGridTextColumn("Pos", 40, true, "Position", 0));
            dg2.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name", -1));
            dg2.Columns.Add(AddDataGridTextColumn("gH", 60, true, "Hvalue", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("nH", 60, true, "nHvalue", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("Neighbor", 100, true, "nName", -1));
            dg2.Columns.Add(AddDataGridTextColumn("T2", 60, true, "T2", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("L", 60, true, "L", defaults[0].DecimalsOutlier));
            dg2.Columns.Add(AddDataGridTextColumn("X res", 60, true, "Ex", defaults[0].DecimalsOutlier));

            dg2.SelectionChanged += new SelectionChangedEventHandler(OnPCASampleListSelChanged);
            dg2.CanUserAddRows = false;
            // The F test uses df1 = Factor and df2 = Ns − Factor from model 0 only, so Ns must
            // exceed Factor. Only its critical value is read.
            FTest ftest = new FTest(0, pcamodelss.ElementAt(0).Factor, pcamodelss.ElementAt(0).Ns - pcamodelss.ElementAt(0).Factor, TwoSampleHypothesis.FirstValueIsGreaterThanSecond);
            // Hotelling limit = Fcrit · p(n²−1) / (n(n−p)), with p factors and n samples. Example:
            // p = 2, n = 11 and a critical value of 4.26 give 4.26 · 2 · 120 / (11 · 9) ≈ 10.3.
            // The leading double keeps the whole expression in floating point.
            T2limit = ftest.CriticalValue * (pcamodelss.ElementAt(0).Factor * (pcamodelss.ElementAt(0).Ns * pcamodelss.ElementAt(0).Ns - 1)) / (pcamodelss.ElementAt(0).Ns * (pcamodelss.ElementAt(0).Ns - pcamodelss.ElementAt(0).Factor));
            dg2.AutoGenerateColumns = false;
            // T2limit is assigned just above, before the T2 cell style and header tooltip are
            // built. GHlimit and NHlimit are taken from the window fields as they currently stand.
            dg2.Columns[2].CellStyle = newCellStyleGH("Hvalue");
            dg2.Columns[3].CellStyle = newCellStyleNH("nHvalue");
            dg2.Columns[5].CellStyle = newCellStyleT2("T2");
            Style style0 = new Style(typeof(DataGridColumnHeader));
            style0.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + Math.Round(GHlimit, 1)));
            dg2.Columns[2].HeaderStyle = style0;
            Style style2 = new Style(typeof(DataGridColumnHeader));
            style2.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + Math.Round(NHlimit, 1)));
            dg2.Columns[3].HeaderStyle = style2;
            Style style1 = new Style(typeof(DataGridColumnHeader));
            // The header tooltip shows the limit rounded to two decimals, together with the
            // degrees of freedom and the counts it was derived from.
            style1.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Hotelling's T2\r\nlimit: " + Math.Round(T2limit, 2) 
                + "\r\nF test: with df1: " + pcamodelss.ElementAt(0).Factor + " and df2 " + (pcamodelss.ElementAt(0).Ns - pcamodelss.ElementAt(0).Factor) + "\r\nfor " 
                + pcamodelss.ElementAt(0).Factor + " factors and " + pcamodelss.ElementAt(0).Ns + " observations"));
            dg2.Columns[5].HeaderStyle = style1;

            ContextMenu cm1 = FindResource("PCASLCM") as ContextMenu;
            dg2.ContextMenu = cm1;

            tabi21.Content = dg2;

            TabControl tab3 = new TabControl();
            Grid.SetColumn(tab3, 0);
            Grid.SetRow(tab3, 0);
            g1.Children.Add(tab3);

            TabItem tabi2 = new TabItem();
            tabi2.Name = "FactorList";
            tabi2.Header = "Factor List";
            tab3.Items.Add(tabi2);

            TabItem tab2 = new TabItem();
            tab2.Name = "Loadings";
            tab2.Header = "Loadings";
            OxyPlot.Wpf.PlotView cv2 = new OxyPlot.Wpf.PlotView();
            cv2.Name = "Graph_of_PCA_Loadings";
            myPCALoadingsData = cv2;
            tab2.Content = cv2;
            tab3.Items.Add(tab2);

            TabItem tab5 = new TabItem();
            tab5.Name = "Scores";
            tab5.Header = "Scores";
            OxyPlot.Wpf.PlotView cv5 = new OxyPlot.Wpf.PlotView();
            cv5.Name = "Graph_of_PCA_Scores";
            myPCAScores = cv5;
            tab5.Content = cv5;
            tab3.Items.Add(tab5);

            // For the loadings plot, tspect becomes a factors × variables matrix filled from each
            // factor's Weights. Its width is taken from factor 0's Loadings length, and
            // firstx/lastx span factors 1 to factorCount.
            firstx = 1;
            lastx = pcamodelss.ElementAt(0).factors.Count;
            int factorCount = pcamodelss.ElementAt(0).factors.Count;
            int loadingLength = pcamodelss.ElementAt(0).factors.ElementAt(0).Loadings.Length;
            tspect = new float[factorCount, loadingLength];
            for (int ii = 0; ii < factorCount; ii++)
            {
                for (int j = 0; j < loadingLength; j++)
                {
                    tspect[ii, j] = (float)(pcamodelss.ElementAt(0).factors.ElementAt(ii).Weights.ElementAt(j));
                }
            }

            // tspect, firstx and lastx are set up immediately before this call and are overwritten
            // right after it for the scores plot.
            PaintOnCanvas(myPCALoadingsData, (int)lastx, loadingLength, 1, loadingLength);

            firstx = 1;
            lastx = pcamodelss.ElementAt(0).factors.Count;
            int sampleCount = pcamodelss.ElementAt(0).Ns;
            // The scores matrix has one row per sample and one column per factor, so tspect[j, ii]
            // is the score of sample j on factor ii.
            tspect = new float[sampleCount, pcamodelss.ElementAt(0).factors.Count];
            double[] GH = new double[sampleCount];

            ObservableCollection<PCASample> pcasamples = new ObservableCollection<PCASample>();

            for (int j = 0; j < sampleCount; j++)
            {
                // GH[j] sums score² / eigenvalue over only the first Factor factors, although
                // every factor's score is copied into tspect. Example: Factor = 2, scores 3 and 1,
                // and eigenvalues 9 and 1 give 9/9 + 1/1 = 2.
                GH[j] = 0.0;
                for (int ii = 0; ii < pcamodelss[0].factors.Count; ii++)
                {
                    tspect[j, ii] = (float)pcamodelss[0].factors[ii].Scores[j];
                    if (ii < pcamodelss[0].Factor)
                        GH[j] += tspect[j, ii] * tspect[j, ii] / pcamodelss[0].factors[ii].Eigenvalue;
                }
            }

            // This second pass turns GH into the table rows and, when the neighbourhood bit is
            // set, adds each sample's nearest neighbour.
            for (int j = 0; j < sampleCount; j++)
            {
                PCASample sample = new PCASample();
                // For sample j, every sample i is compared by squared score differences over the
                // model's Factor factors, each divided by that factor's eigenvalue, and the
                // smallest distance and its sample name are kept. The i != j test skips the sample
                // itself, whose distance is 0. With a single sample the start values 100000 and
                // the empty name remain.
                if(defaults.ElementAt(0).DisplayOutlier % 4 >= 2)
                {
                    double nH = 100000;
                    string nName = "";
                    for (int i = 0; i < pcamodelss.ElementAt(0).Ns; i++)
                    {
                        double sss = 0;
                        for (int k = 0; k < pcamodelss.ElementAt(0).Factor; k++)
                        {
                            sss += (tspect[j, k] - tspect[i, k]) * (tspect[j, k] - tspect[i, k]) / pcamodelss.ElementAt(0).factors.ElementAt(k).Eigenvalue;
                        }
                        if (i != j && sss < nH)
                        {
                            nH = sss;
                            nName = pcamodelss.ElementAt(0).samples.ElementAt(i).Name;
                        }
                    }
                    // Dividing by the factor count puts nH on the same per-factor scale as gH.
                    sample.nHvalue = nH / pcamodelss.ElementAt(0).Factor;
                    sample.nName = nName;
                }
                sample.Position = j + 1;
                sample.Select = false;
                sample.Name = pcamodelss.ElementAt(0).samples.ElementAt(j).Name;
                // Continuing the example above, GH = 2 with Factor = 2 gives gH = 1 and T2 = 2.
                // With Ns = 11, L = 2/10 + 1/11 ≈ 0.29.
                sample.Hvalue = GH[j] / pcamodelss.ElementAt(0).Factor;
                // The value is written back into the model's sample so that the 3D selection
                // below, which compares these values with GHlimit, uses the values from this run.
                pcamodelss.ElementAt(0).samples.ElementAt(j).Hvalue = sample.Hvalue;
                sample.T2 = GH[j];
                sample.L = GH[j] / (pcamodelss.ElementAt(0).Ns - 1) + 1.0 / (pcamodelss.ElementAt(0).Ns);
                pcasamples.Add(sample);
            }

            // This draws the scores matrix as sampleCount rows by lastx columns, lastx being the
            // factor count.
            PaintOnCanvas(myPCAScores, sampleCount, (int)lastx, 1, lastx);

            dg2.ItemsSource = pcasamples;

            // Columns 2 to 6 start visible, and each is hidden below when its DisplayOutlier bit
            // is clear: 1 gH, 2 nH and Neighbor, 4 T2, 8 L. Example: 5 (binary 101) keeps gH and
            // T2 and hides nH, Neighbor and L.
            dg2.Columns[2].Visibility = Visibility.Visible;
            dg2.Columns[3].Visibility = Visibility.Visible;
            dg2.Columns[4].Visibility = Visibility.Visible;
            dg2.Columns[5].Visibility = Visibility.Visible;
            dg2.Columns[6].Visibility = Visibility.Visible;
            dg2.Columns[7].Visibility = Visibility.Hidden;

            if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
            {
                dg2.Columns[7].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
            {
                dg2.Columns[6].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
            {
                dg2.Columns[5].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
            {
                dg2.Columns[4].Visibility = Visibility.Hidden;
                dg2.Columns[3].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
            {
                dg2.Columns[2].Visibility = Visibility.Hidden;
            }

            // The 3D tab is added to the left tab control after the loadings and scores tabs.
            TabItem tabi4 = new TabItem();
            tabi4.Name = "Plot3D";
            tabi4.Header = "3D";
            tab3.Items.Add(tabi4);

            // The 3D tab uses 80 px for labels, 120 px for the axis pickers and hit fields, and
            // the remaining star column for the viewport. Its single row is 500 px high, and the
            // controls in it are stacked by their top margins.
            Grid g4 = new Grid();
            ColumnDefinition col40 = new ColumnDefinition();
            ColumnDefinition col41 = new ColumnDefinition();
            ColumnDefinition col42 = new ColumnDefinition();
            col40.Width = new GridLength(80); // external grid for PCAview
            col41.Width = new GridLength(120); // external grid for PCAview
            g4.ColumnDefinitions.Add(col40);
            g4.ColumnDefinitions.Add(col41);
            g4.ColumnDefinitions.Add(col42);
            RowDefinition row40 = new RowDefinition();
            row40.Height = new GridLength(500);
            g4.RowDefinitions.Add(row40);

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

            // The axis pickers start at factors 1, 2 and 3 with a minimum of 1. All three share
            // the NummericChanged and HandleKeyDownEvent handlers.
            MahApps.Metro.Controls.NumericUpDown nud2 = new MahApps.Metro.Controls.NumericUpDown();
            nud2.Name = "PCA3Dx";
            PCA3Dx = nud2;
            nud2.Value = 1;
            nud2.Minimum = 1;
            nud2.Height = 25;
            nud2.ValueChanged += NummericChanged;
            nud2.PreviewKeyDown += new KeyEventHandler(HandleKeyDownEvent);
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
            nud3.Name = "PCA3Dy";
            PCA3Dy = nud3;
            nud3.Value = 2;
            nud3.Minimum = 1;
            nud3.Height = 25;
            nud3.ValueChanged += NummericChanged;
            nud3.PreviewKeyDown += new KeyEventHandler(HandleKeyDownEvent);
            nud3.Margin = new Thickness(30, 105, 0, 0);
            nud3.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(nud3, 1);
            Grid.SetRow(nud3, 0);
            g4.Children.Add(nud3);

            Label lbl4 = new Label();
            lbl4.Content = "Z:";
            lbl4.Margin = new Thickness(0, 130, 0, 0);
            Grid.SetColumn(lbl4, 0);
            Grid.SetRow(lbl4, 0);
            g4.Children.Add(lbl4);

            MahApps.Metro.Controls.NumericUpDown nud4 = new MahApps.Metro.Controls.NumericUpDown();
            nud4.Name = "PCA3Dz";
            PCA3Dz = nud4;
            nud4.Value = 3;
            nud4.Minimum = 1;
            nud4.Height = 25;
            nud4.ValueChanged += NummericChanged;
            nud4.PreviewKeyDown += new KeyEventHandler(HandleKeyDownEvent);
            nud4.Margin = new Thickness(30, 130, 0, 0);
            nud4.VerticalAlignment = VerticalAlignment.Top;
            Grid.SetColumn(nud4, 1);
            Grid.SetRow(nud4, 0);
            g4.Children.Add(nud4);

            Label lbl5 = new Label();
            lbl5.Content = "Sample:";
            lbl5.Margin = new Thickness(0, 225, 0, 0);
            Grid.SetColumn(lbl5, 0);
            Grid.SetRow(lbl5, 0);
            g4.Children.Add(lbl5);

            Label lbl6 = new Label();
            lbl6.Content = "Pos:";
            lbl6.Margin = new Thickness(0, 250, 0, 0);
            Grid.SetColumn(lbl6, 0);
            Grid.SetRow(lbl6, 0);
            g4.Children.Add(lbl6);

            // The read-only, borderless boxes for position, name, id and date are now referenced
            // by the PCAHitPosition, PCAHitSample, PCAHitSampleId and PCAHitSampleDate fields.
            TextBox tb1 = new TextBox();
            tb1.Name = "PCAHitPosition";
            PCAHitPosition = tb1;
            tb1.IsReadOnly = true;
            tb1.Margin = new Thickness(0, 250, 0, 0);
            tb1.Height = 30;
            tb1.VerticalAlignment = VerticalAlignment.Top;
            tb1.BorderThickness = new Thickness(0);
            Grid.SetColumn(tb1, 1);
            Grid.SetRow(tb1, 0);
            g4.Children.Add(tb1);

            Label lbl7 = new Label();
            lbl7.Content = "Name:";
            lbl7.Margin = new Thickness(0, 275, 0, 0);
            Grid.SetColumn(lbl7, 0);
            Grid.SetRow(lbl7, 0);
            g4.Children.Add(lbl7);

            TextBox tb2 = new TextBox();
            tb2.Name = "PCAHitSample";
            PCAHitSample = tb2;
            tb2.IsReadOnly = true;
            tb2.Margin = new Thickness(0, 275, 0, 0);
            tb2.VerticalAlignment = VerticalAlignment.Top;
            tb2.Height = 30;
            tb2.BorderThickness = new Thickness(0);
            Grid.SetColumn(tb2, 1);
            Grid.SetRow(tb2, 0);
            g4.Children.Add(tb2);

            TextBox tb3 = new TextBox();
            tb3.Name = "PCAHitSampleId";
            PCAHitSampleId = tb3;
            tb3.IsReadOnly = true;
            tb3.Margin = new Thickness(0, 300, 0, 0);
            tb3.VerticalAlignment = VerticalAlignment.Top;
            tb3.Height = 30;
            tb3.BorderThickness = new Thickness(0);
            Grid.SetColumn(tb3, 1);
            Grid.SetRow(tb3, 0);
            g4.Children.Add(tb3);

            TextBox tb4 = new TextBox();
            tb4.Name = "PCAHitSampleDate";
            PCAHitSampleDate = tb4;
            tb4.IsReadOnly = true;
            tb4.Margin = new Thickness(0, 325, 0, 0);
            tb4.VerticalAlignment = VerticalAlignment.Top;
            tb4.Height = 30;
            tb4.BorderThickness = new Thickness(0);
            Grid.SetColumn(tb4, 1);
            Grid.SetRow(tb4, 0);
            g4.Children.Add(tb4);

            // The bindings "[0]", "[1]" and "[2]" are WPF indexer paths, so each row item must be
            // indexable, with constituent, value and unit at positions 0 to 2.
            DataGrid dg3 = new DataGrid();
            dg3.Name = "PCA_Sample";
            PCAHitLab = dg3;
            dg3.Columns.Add(AddDataGridTextColumn("Constituent", 100, true, "[0]", -1));
            dg3.Columns.Add(AddDataGridTextColumn("Value", 40, true, "[1]", 0));
            dg3.Columns.Add(AddDataGridTextColumn("Unit", 40, true, "[2]", -1));
            dg3.Margin = new Thickness(0, 360, 0, 0);
            dg3.Width = 200;
            Grid.SetColumn(dg3, 0);
            Grid.SetColumnSpan(dg3, 2);
            Grid.SetRow(dg3, 0);
            g4.Children.Add(dg3);

            // The camera looks along (5, 10, −10) with Z as up. ZoomExtentsWhenLoaded fits the
            // view to the points once the viewport loads, and clicks go to On3DLMD.
            HelixViewport3D cv3D = new HelixViewport3D();
            cv3D.Name = "PCAcanvasOn3D";
            cv3D.HorizontalAlignment = HorizontalAlignment.Stretch;
            cv3D.VerticalAlignment = VerticalAlignment.Stretch;
            cv3D.Camera.LookDirection = new System.Windows.Media.Media3D.Vector3D(5, 10, -10);
            cv3D.Camera.UpDirection = new System.Windows.Media.Media3D.Vector3D(0, 0, 1);
            cv3D.Height = 500;
            cv3D.ZoomExtentsWhenLoaded = true;
            cv3D.ShowCoordinateSystem = true;
            cv3D.MouseLeftButtonDown += On3DLMD;
            PCAcanvasOn3D = cv3D;
            PCAcanvasOn3D.Children.Add(new SunLight());

            ScatterPlotVisual3D cvs3D = new ScatterPlotVisual3D();
            cv3D.Children.Add(new DefaultLights());
            cv3D.Children.Add(cvs3D);
            PCAcanvas3D = cvs3D;

            // Each point takes the first three factors' scores, each divided by the square root of
            // its eigenvalue. Example: score 6 with eigenvalue 9 is plotted at 2. With fewer than
            // three factors the missing Y or Z stays 0.
            System.Windows.Media.Media3D.Point3D[] pp = new System.Windows.Media.Media3D.Point3D[pcamodelss.ElementAt(0).Ns];
            double Xmin = 1e+06, Xmax = -1e+06;
            double Ymin = 1e+06, Ymax = -1e+06;
            double Zmin = 1e+06, Zmax = -1e+06;
            double[] vv = new double[pcamodelss.ElementAt(0).Ns];
            int[] ss = new int[pcamodelss.ElementAt(0).Ns];

            for (int i = 0; i < pcamodelss.ElementAt(0).Ns; i++)
            {
                Point3D sample = new Point3D();
                sample.X = (float)(pcamodelss.ElementAt(0).factors.ElementAt(0).Scores.ElementAt(i) / Math.Sqrt(pcamodelss.ElementAt(0).factors.ElementAt(0).Eigenvalue));
                if(pcamodelss.ElementAt(0).factors.Count > 1)
                    sample.Y = (float)(pcamodelss.ElementAt(0).factors.ElementAt(1).Scores.ElementAt(i) / Math.Sqrt(pcamodelss.ElementAt(0).factors.ElementAt(1).Eigenvalue));
                if(pcamodelss.ElementAt(0).factors.Count > 2)
                    sample.Z = (float)(pcamodelss.ElementAt(0).factors.ElementAt(2).Scores.ElementAt(i) / Math.Sqrt(pcamodelss.ElementAt(0).factors.ElementAt(2).Eigenvalue));
                if (sample.X > Xmax)
                    Xmax = sample.X;
                if (sample.X < Xmin)
                    Xmin = sample.X;
                if (sample.Y > Xmax)
                    Ymax = sample.Y;
                if (sample.Y < Xmin)
                    Ymin = sample.Y;
                if (sample.Z > Zmax)
                    Zmax = sample.Z;
                if (sample.Z < Zmin)
                    Zmin = sample.Z;
                pp[i] = sample;

                // vv holds each sample's Lab value for the scatter. ss marks with 1 each sample
                // whose gH, written back above, exceeds GHlimit, and leaves 0 for the rest.
                vv[i] = pcamodelss.ElementAt(0).samples.ElementAt(i).Lab;
                if (pcamodelss.ElementAt(0).samples.ElementAt(i).Hvalue > GHlimit)
                    ss[i] = 1;
            }

            // Unmarked samples use the green surface brush. Marked ones are red when RedGreen is
            // set and yellow otherwise.
            PCAcanvas3D.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
            if (RedGreen)
                PCAcanvas3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            else
                PCAcanvas3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 255, 0));
            PCAcanvas3D.Points = null;
            PCAcanvas3D.Values = null;
            PCAcanvas3D.Select = null;
            // The sphere size scales linearly with the ppsize field.
            PCAcanvas3D.SphereSize = 0.0225 * ppsize;

            // Points, values and the selection array are assigned together, after the brushes and
            // size, and all three arrays have Ns entries.
            PCAcanvas3D.Points = pp;
            PCAcanvas3D.Values = vv;
            PCAcanvas3D.Select = ss;
            PCAcanvasOn3D.ShowViewCube = false;
            Grid.SetColumn(PCAcanvasOn3D, 2);
            Grid.SetRow(PCAcanvasOn3D, 0);
            g4.Children.Add(PCAcanvasOn3D);

            tabi4.Content = g4;

            // The factor list shows model 0's factors. Left button release goes to
            // OnFactorListSelect and right button release to OnFactorListChange.
            DataGrid dg1 = new DataGrid();
            dg1.Name = "FactorList2";
            myPCAFactorList = dg1;
            dg1.Columns.Add(AddDataGridTextColumn("Factor", 60, false, "Factor", 0));
            // The Selected column is a checkbox bound to each factor's Selected property.
            dg1.Columns.Add(new DataGridCheckBoxColumn { Header = "Selected", Binding = new Binding("Selected") });
            dg1.Columns.Add(AddDataGridTextColumn("RSQ", 100, true, "ExplVariance", 4));
            dg1.Columns.Add(AddDataGridTextColumn("Eigenvalue", 100, true, "Eigenvalue", 4));
            dg1.Columns.Add(AddDataGridTextColumn("normalized\nEigenvalue", 100, true, "nEigenvalue", 2));

            dg1.MouseLeftButtonUp += new MouseButtonEventHandler(OnFactorListSelect);
            dg1.MouseRightButtonUp += new MouseButtonEventHandler(OnFactorListChange);
            dg1.CanUserAddRows = false;

            Grid.SetColumn(dg1, 0);
            Grid.SetRow(dg1, 0);
            tabi2.Content = dg1;
            // With column generation off, only the columns defined above appear. Selecting index 0
            // makes the model grid match the model 0 data shown in the lower panels.
            dg.AutoGenerateColumns = false;
            dg.ItemsSource = pcamodelss;
            dg.SelectedIndex = 0;

            dg1.AutoGenerateColumns = false;
            dg1.ItemsSource = pcamodelss.ElementAt(0).factors;

            tab.Content = g;
            tab.IsSelected = true;
            // One array holding the UIDs of all models, in collection order, is appended to
            // l_pcaUID just before the tab itself is added.
            string[] UIDs = new string[pcamodelss.Count];
            for (int i = 0; i < pcamodelss.Count; i++)
                UIDs[i] = pcamodelss[i].UID;
            l_pcaUID.Add(UIDs);
            TabControl_PCAs.Items.Add(tab);
        }
    }
}
