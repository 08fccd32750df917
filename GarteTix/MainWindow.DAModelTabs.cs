/*
 * Builds and drives the DA model tabs of the main window. CreateDATab makes one tab per model set:
 * a model list on top, and below it a confusion table and a sample list, both computed from the
 * set's first model. It stores those controls in the shared fields myDAModelList, myDATable,
 * myDASampleList and gridrow, and TabControl_DAs_SelChanged points the same fields at the selected
 * tab's controls again. DAModels2nmdl copies each model's settings into a PredictionNew object,
 * one array slot per model. The rename handler edits the selected model's name, description and
 * group through a Question dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        // ---------- DA table ------------------

        /// <summary>
        /// Crate a DA table with detail.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="damodelss"></param>
        private void CreateDATab(string title, ObservableCollection<DAModel> damodelss)
        {
            TabItem tab = new TabItem();
            tab.Header = title;

            System.Windows.Controls.Grid grid = new System.Windows.Controls.Grid();

            //Set Up Grid
            ColumnDefinition gridCol1 = new ColumnDefinition();

            grid.ColumnDefinitions.Add(gridCol1);

            RowDefinition gridRow1 = new RowDefinition();
            RowDefinition gridRow2 = new RowDefinition();
            gridRow1.Height = new GridLength(250, GridUnitType.Pixel);
            // The lower row fills the window height less 330 pixels. It is named "row1" so that
            // TabControl_DAs_SelChanged can find it and resize it to the window height current at
            // that time.
            gridRow2.Height = new GridLength(ActualHeight - 330, GridUnitType.Pixel);

            grid.RowDefinitions.Add(gridRow1);
            grid.RowDefinitions.Add(gridRow2);

            gridRow2.Name = "row1";
            gridrow = gridRow2;

            // Create DAModels list for the title
            System.Windows.Controls.DataGrid damlList = new System.Windows.Controls.DataGrid();
            // The grid has no items yet, so SelectedIndex is -1 here and dSet is always 0. The
            // sample list below therefore always shows the first model of the set.
            int dSet = damlList.SelectedIndex; if (dSet < 0) dSet = 0;

            damlList.FrozenColumnCount = 2;

            // Columns bind by property name to the DAModel objects in the list. The first two stay
            // fixed while the rest scroll.
            damlList.Columns.Add(AddDataGridTextColumn("Name", 100, false, "Name", -1));
            damlList.Columns.Add(AddDataGridTextColumn("N", 60, true, "Ns", 0));
            damlList.Columns.Add(AddDataGridTextColumn("Good", 60, true, "Good", 0));
            damlList.Columns.Add(AddDataGridTextColumn("Failed", 60, true, "Failed", 0));
            damlList.Columns.Add(AddDataGridTextColumn("Ratio", 60, true, "Accuracy", 2));
            damlList.Columns.Add(AddDataGridTextColumn("Target", 60, false, "Mn", -1));
            damlList.Columns.Add(AddDataGridTextColumn("Validated", 100, true, "Validated", -1));

            damlList.MouseLeftButtonUp += OnDAViewSelect;
            damlList.FrozenColumnCount = 2;
            // Shared field; TabControl_DAs_SelChanged sets it again when the user switches to
            // another tab.
            myDAModelList = damlList;
            damlList.Name = "Models_in_set";

            // Tooltip for the validation column
            Style style = new Style(typeof(System.Windows.Controls.DataGridCell));
            // Each cell gets a tooltip bound to the row's Validated text. The style is applied
            // below only to column 6, the Validated column.
            Binding tooltipBinding = new Binding("Validated") { StringFormat = "{0}" };
            style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, tooltipBinding));

            damlList.Columns[6].CellStyle = style;

            // DA Models Details template
            damlList.RowDetailsTemplateSelector = (DataTemplateSelector)this.Resources["TemplateSelector2"];
            // The detail template comes from the window resource "TemplateSelector2" and opens
            // only under the selected row.
            damlList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;

            damlList.AutoGenerateColumns = false;
            damlList.ItemsSource = damodelss;
            damlList.SelectedIndex = 0;

            // DA List context menu
            bool valid = true;
            // The set counts as valid only when every model has a non-null, non-empty Variables
            // array. An empty set stays valid.
            for (int a = 0; a < damodelss.Count; a++) if (damodelss[a].Variables == null || damodelss[a].Variables.Length == 0) valid = false;
            // Valid sets get the "DAModelsCM2" menu, all others "DAModelsCM"; both are window
            // resources.
            if (valid)
            {
                ContextMenu myDAModelListCM2 = this.FindResource("DAModelsCM2") as ContextMenu;
                damlList.ContextMenu = myDAModelListCM2;
            }
            else
            {
                ContextMenu myDAModelListCM = this.FindResource("DAModelsCM") as ContextMenu;
                damlList.ContextMenu = myDAModelListCM;
            }
            damlList.CanUserAddRows = false;

            // Add child elements to the grid
            System.Windows.Controls.Grid.SetColumn(damlList, 0);
            System.Windows.Controls.Grid.SetRow(damlList, 0);

            grid.Children.Add(damlList);

            // Nested grid for the lower row, split into two equal star columns: the confusion
            // table tab control on the left and the sample list tab control on the right.
            System.Windows.Controls.Grid tabsDetail = new System.Windows.Controls.Grid();
            ColumnDefinition gridList = new ColumnDefinition();
            ColumnDefinition gridDetail = new ColumnDefinition();
            gridList.Width = new GridLength(50, GridUnitType.Star);
            gridDetail.Width = new GridLength(50, GridUnitType.Star);
            tabsDetail.ColumnDefinitions.Add(gridList);
            tabsDetail.ColumnDefinitions.Add(gridDetail);

            RowDefinition vUpDown = new RowDefinition();
            tabsDetail.RowDefinitions.Add(vUpDown);

            System.Windows.Controls.Grid.SetColumn(tabsDetail, 0);
            System.Windows.Controls.Grid.SetRow(tabsDetail, 1);

            grid.Children.Add(tabsDetail);



            // Second row of the grid with more details
            TabControl spectraPane = new TabControl();

            System.Windows.Controls.Grid.SetColumn(spectraPane, 0);
            System.Windows.Controls.Grid.SetRow(spectraPane, 0);
            tabsDetail.Children.Add(spectraPane);




            TabControl detailTab = new TabControl();

            System.Windows.Controls.Grid.SetColumn(detailTab, 1);
            System.Windows.Controls.Grid.SetRow(detailTab, 0);
            tabsDetail.Children.Add(detailTab);



            // Confution matrix in a Table
            TabItem tabTorder = new TabItem();
            // TabControl_DAs_SelChanged finds this tab by its Name, so the string must stay as it
            // is.
            tabTorder.Name = "DA_table";
            tabTorder.Header = "DA table";
            spectraPane.Items.Add(tabTorder);
            System.Windows.Controls.DataGrid tableOrder = new System.Windows.Controls.DataGrid();
            tabTorder.Content = tableOrder;
            myDATable = tableOrder;
            tableOrder.CanUserAddRows = false;
            tableOrder.CanUserSortColumns = false;

            tableOrder.LoadingRow += OnLoadRow;

            // Columns are removed from the end, so each RemoveAt index stays valid while the
            // collection shrinks.
            for (int i = tableOrder.Columns.Count; i > 0; i--) tableOrder.Columns.RemoveAt(i - 1);

            // Every row of this table is a string[], and the binding path "[n]" shows element n of
            // that array. Element 0 holds the row caption.
            tableOrder.Columns.Add(AddDataGridTextColumn("Actual\\Pred.", 70, true, "[0]", -1));

            // The distinct actual labels of the first model's samples become the table's classes.
            // They are used in the order the HashSet enumerates them, and every later ElementAt
            // call relies on that same order.
            HashSet<int> labels = new HashSet<int>();
            List<string> missense = new List<string>();
            // Reads Ns samples by index, so the first model must exist and have at least Ns
            // entries in samples.
            for (int b = 0; b < damodelss[0].Ns; b++)
            {
                labels.Add((int)damodelss[0].samples[b].Lab);
            }
            string[] substitutions = damodelss[0].Substitution.Split('\n');
            // Each label starts as its number in text. Substitution lines longer than 3 characters
            // are searched for a display name. The text between the first "->" plus the following
            // character and the last "->" is trimmed and compared with the label. Example: "Cat ->
            // 2 -> x" gives "2", and label 2 is then shown as "Cat ". The first match wins.
            for (int _i = 0; _i < labels.Count; _i++)
            {
                missense.Add(labels.ElementAt(_i).ToString());
                for (int _j = 0; _j < substitutions.Length; _j++)
                {
                    if (substitutions[_j].Length > 3) if (missense[_i] == substitutions[_j].Substring(substitutions[_j].IndexOf("->") + 3, substitutions[_j].LastIndexOf("->") - substitutions[_j].IndexOf("->") - 3).Trim())
                        {
                            missense[_i] = substitutions[_j].Substring(0, substitutions[_j].IndexOf("->"));
                            break;
                        }
                }
            }

            // One column per class, bound to array elements 1 to labels.Count, followed by the
            // Good, Failed and Sensitivity elements.
            for (int b = 0; b < labels.Count; b++)
                tableOrder.Columns.Add(AddDataGridTextColumn(missense.ElementAt(b), 50, true, "[" + (b + 1).ToString() + "]", 0, "", true));
            tableOrder.Columns.Add(AddDataGridTextColumn("Good", 40, true, "[" + (labels.Count + 1).ToString() + "]", 0, "", true));
            tableOrder.Columns.Add(AddDataGridTextColumn("Failed", 40, true, "[" + (labels.Count + 2).ToString() + "]", 0, "", true));
            tableOrder.Columns.Add(AddDataGridTextColumn("Sensitivity", 50, true, "[" + (labels.Count + 3).ToString() + "]", 0, "", true));

            Style myStyle = new Style(typeof(DataGridCell));
            myStyle.Setters.Add(new Setter() { Property = BackgroundProperty, Value = this.FindResource("SystemColor") as System.Windows.Media.SolidColorBrush });
            // Count-3 is the Good column, shaded with the "SystemColor" brush; Count-2 is the
            // Failed column, shaded light salmon.
            tableOrder.Columns[tableOrder.Columns.Count - 3].CellStyle = myStyle;
            Style myStyle2 = new Style(typeof(DataGridCell));
            myStyle2.Setters.Add(new Setter() { Property = BackgroundProperty, Value = System.Windows.Media.Brushes.LightSalmon });
            tableOrder.Columns[tableOrder.Columns.Count - 2].CellStyle = myStyle2;

            // misordered[a][c+1] counts samples whose actual label is class a and whose prediction
            // is class c. Element 0 stays 0, so Sum() gives the row total.
            int[][] misordered = new int[labels.Count][];
            List<string[]> l_misordered = new List<string[]>();

            // Row arrays hold the caption, one cell per class, then Good, Failed and Sensitivity.
            string[] sval = new string[labels.Count + 1 + 3];
            for (int a = 0; a < labels.Count; a++)
            {
                misordered[a] = new int[labels.Count + 1];
                misordered[a][0] = 0;
                for (int b = 0; b < damodelss[0].Ns; b++)
                {
                    for (int c = 0; c < labels.Count; c++)
                    {
                        if (damodelss[0].samples[b].Lab == labels.ElementAt(a) && damodelss[0].samples[b].Pre == labels.ElementAt(c))
                            misordered[a][c + 1]++;
                    }
                }

                // A fresh array is needed for each row, because l_misordered keeps a reference to
                // every array it is given.
                sval = new string[labels.Count + 1 + 3];
                for (int p = 0; p < labels.Count; p++)
                {
                    // Zero counts stay null, so empty cells appear blank instead of showing 0.
                    if (misordered[a][p + 1] > 0) sval[p + 1] = misordered[a][p + 1].ToString() ?? "";
                }
                sval[0] = missense.ElementAt(a);
                // Good is the diagonal count, Failed is the row total minus it, and Sensitivity is
                // the diagonal as a rounded percentage of the row total. Example: row counts 8, 2
                // give Good 8, Failed 2, Sensitivity "80".
                sval[labels.Count + 1] = misordered[a][a + 1].ToString() ?? "";
                sval[labels.Count + 2] = (misordered[a].Sum() - misordered[a][a + 1]).ToString() ?? "";
                sval[labels.Count + 3] = ((misordered[a][a + 1] * 100.0) / misordered[a].Sum()).ToString("0") ?? "";

                l_misordered.Add(sval);
            }
            // The summary rows fill only the class columns. Their Good, Failed and Sensitivity
            // cells stay null.
            sval = new string[labels.Count + 1 + 3];
            sval[0] = "Good";
            // go_sen[a] sums column a, the number of samples predicted as class a.
            int[] go_sen = new int[labels.Count];
            for (int a = 0; a < labels.Count; a++)
            {
                sval[a + 1] = misordered[a][a + 1].ToString() ?? "";
                for (int b = 0; b < labels.Count; b++)
                {
                    go_sen[a] += misordered[b][a + 1];
                }
            }

            l_misordered.Add(sval);
            sval = new string[labels.Count + 1 + 3];
            sval[0] = "Failed";
            for (int a = 0; a < labels.Count; a++)
            {
                // Failed per class is the number of samples predicted as that class minus the
                // correct ones. Example: column total 10, diagonal 8 gives 2.
                sval[a + 1] = (go_sen[a] - misordered[a][a + 1]).ToString() ?? "";
            }
            l_misordered.Add(sval);
            sval = new string[labels.Count + 1 + 3];
            sval[0] = "Specificity";
            for (int a = 0; a < labels.Count; a++)
            {
                // Diagonal as a rounded percentage of the column total. When no sample was
                // predicted as the class, the division yields NaN or infinity, and the next line
                // blanks that cell.
                sval[a + 1] = ((misordered[a][a + 1] * 100.0) / go_sen[a]).ToString("0") ?? "";
                if (go_sen[a] == 0) sval[a + 1] = "";
            }
            l_misordered.Add(sval);

            tableOrder.AutoGenerateColumns = false;
            tableOrder.ItemsSource = l_misordered;

            // A list of the DA samples in the data set
            TabItem tabAppend = new TabItem();
            // Found by this Name in TabControl_DAs_SelChanged.
            tabAppend.Name = "ListDASamples";
            tabAppend.Header = "DA samples";
            System.Windows.Controls.DataGrid tableAppend = new System.Windows.Controls.DataGrid();
            tableAppend.Name = "List_DA_Samples";
            tabAppend.Content = tableAppend;
            myDASampleList = tableAppend;
            detailTab.Items.Add(tabAppend);


            // Columns bind to PCASample properties; Pos shows the 1-based Position.
            tableAppend.Columns.Add(AddDataGridTextColumn("Pos", 60, true, "Position", 0));
            tableAppend.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name", -1));
            tableAppend.Columns.Add(AddDataGridTextColumn("Lab", 60, true, "Lab", 0));
            tableAppend.Columns.Add(AddDataGridTextColumn("Pre", 60, true, "Pre", 0));
            tableAppend.Columns.Add(AddDataGridTextColumn("Group", 100, true, "nName", 0));
            tableAppend.SelectionChanged += OnDASampleListSelChanged;
            ContextMenu myDASLCM = this.FindResource("DASLCM") as ContextMenu;
            tableAppend.ContextMenu = myDASLCM;
            tableAppend.CanUserAddRows = false;


            // Builds one row per position up to Ns of the chosen model. A position beyond the
            // samples list gets only its Position number. Every row starts with Select set to
            // false.
            ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
            for (int a = 0; a < damodelss.ElementAt(dSet).Ns; a++)
            {
                PCASample s = new PCASample();
                s.Position = a + 1;
                if (damodelss.ElementAt(dSet).samples.Count > a)
                {
                    s.Name = damodelss.ElementAt(dSet).samples.ElementAt(a).Name;
                    s.Pre = damodelss.ElementAt(dSet).samples.ElementAt(a).Pre;
                    s.Lab = damodelss.ElementAt(dSet).samples.ElementAt(a).Lab;
                    s.nName = damodelss.ElementAt(dSet).samples.ElementAt(a).nName;
                }
                s.Select = false;
                samples.Add(s);
            }
            myDASampleList.AutoGenerateColumns = false;
            myDASampleList.ItemsSource = samples;

            grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            grid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            tab.Content = grid;
            tab.IsSelected = true;
            // Adds one entry to l_daUID for each tab, holding the UIDs of that tab's models in
            // list order.
            string[] UIDs = new string[damodelss.Count];
            for (int i = 0; i < damodelss.Count; i++)
                UIDs[i] = damodelss[i].UID;
            l_daUID.Add(UIDs);
            this.TabControl_DAs.Items.Add(tab);

            OnDAViewSelect();
        }

        /// <summary>
        /// Event when a selection occurs in the DA tabs.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_DAs_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no tab selected, control passes to OnProjectOpen and the shared fields keep
            // their last values.
            if (this.TabControl_DAs.SelectedItem == null)
            {
                OnProjectOpen(sender, null);
                return;
            }

            // Assumes that each tab in TabControl_DAs was built by CreateDATab, so its Content is
            // a Grid.
            System.Windows.Controls.Grid grid = (System.Windows.Controls.Grid)((TabItem)this.TabControl_DAs.SelectedItem).Content;

            // Walks the tab's grid. The direct DataGrid child is the model list. The nested grid's
            // tab controls hold the tabs named "ListDASamples" and "DA_table", whose DataGrids
            // become the sample list and the confusion table.
            for (int a = 0; a < grid.Children.Count; a++)
            {
                System.Windows.Controls.DataGrid ch = grid.Children[a] as System.Windows.Controls.DataGrid;
                if (ch != null)
                {
                    myDAModelList = ch;
                }
                System.Windows.Controls.Grid cg = grid.Children[a] as System.Windows.Controls.Grid;
                if (cg != null)
                {
                    foreach (TabControl tc in cg.Children.OfType<TabControl>())
                    {
                        for (int n = 0; n < tc.Items.Count; n++)
                        {
                            TabItem titem = tc.Items[n] as TabItem;
                            if (titem != null)
                            {
                                System.Windows.Controls.DataGrid da_sam = titem.Content as System.Windows.Controls.DataGrid;
                                if (da_sam != null)
                                    if (titem.Name == "ListDASamples")
                                        myDASampleList = da_sam;
                                if (da_sam != null)
                                    if (titem.Name == "DA_table")
                                        myDATable = da_sam;
                            }
                        }
                    }
                }
            }

            // Sets the lower row to the current window height less 330 pixels, as CreateDATab does
            // when it builds the tab.
            for (int a = 0; a < grid.RowDefinitions.Count; a++)
            {
                if (grid.RowDefinitions.ElementAt(a).Name == "row1")
                {
                    gridrow = grid.RowDefinitions.ElementAt(a);
                    gridrow.Height = new GridLength(ActualHeight - 330, GridUnitType.Pixel);
                }
            }

            // Called after the shared fields point to the controls of the newly selected tab.
            OnDASelect(sender, e);
        }

        /// <summary>
        /// Handles a mouse click in the DA model list.
        /// </summary>
        private void OnDAViewSelect(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Forwards the click to the parameterless overload.
            OnDAViewSelect();
        }

        // DA view selection
        private void OnDAViewSelect()
        {
            
        }

        /// <summary>
        /// On selection of a sample in the list of samples.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDASampleListSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Toggles the Select flag of every selected sample. The first selected item decides
            // the direction: if it is unselected, all become selected; otherwise all become
            // unselected.
            if (this.myDASampleList.SelectedItems.Count > 0)
            {
                if (!((PCASample)this.myDASampleList.SelectedItems[0]).Select)
                {
                    for (int a = 0; a < this.myDASampleList.SelectedItems.Count; a++)
                    {
                        int sidx = ((PCASample)this.myDASampleList.SelectedItems[a]).Position - 1;
                        ((PCASample)this.myDASampleList.SelectedItems[a]).Select = true;

                    }
                }
                else
                {
                    for (int a = 0; a < this.myDASampleList.SelectedItems.Count; a++)
                    {
                        int idx = ((PCASample)this.myDASampleList.SelectedItems[a]).Position - 1;
                        ((PCASample)this.myDASampleList.SelectedItems[a]).Select = false;

                    }
                }
            }
        }

        /// <summary>
        /// Creates a new 'prediction object' from the DA models, without any pre-processing.
        /// </summary>
        /// <param name="damodels"></param>
        private PredictionNew DAModels2nmdl(ObservableCollection<DAModel> damodels)
        {
            // Takes wnw from the first model, so the collection must not be empty.
            wnw = damodels.ElementAt(0).Nw;

            PredictionNew nctm = new PredictionNew();

            // Zeroing is taken from the myZeroing check box when the object is built, not stored
            // per model.
            if (myZeroing.IsChecked.GetValueOrDefault()) nctm.zeroing = true;

            // Every per-model array below has nc slots, and slot a belongs to damodels[a].
            nctm.nc = damodels.Count;

            nctm.nw = new int[nctm.nc];
            nctm.sw = new float[nctm.nc];
            nctm.ew = new float[nctm.nc];
            nctm.nw1 = new int[nctm.nc];

            nctm.l_db = new Spectra[nctm.nc];
            nctm.mn = new string[nctm.nc];
            nctm.nameeqa = new string[nctm.nc];
            nctm.eqa_ns = new int[nctm.nc];
            nctm.eqa_nw = new int[nctm.nc];
            nctm.scatt = new int[nctm.nc];
            nctm.scatt2 = new int[nctm.nc];
            nctm.signal = new int[nctm.nc];
            nctm.signal2 = new int[nctm.nc];
            nctm.OutlierPasses = new int[nctm.nc];
            nctm.TOutlier = new double[nctm.nc];


            nctm.der = new int[nctm.nc, 5];
            nctm.der2 = new int[nctm.nc, 5];

            nctm.mscmean = new float[nctm.nc][];
            nctm.emsc_vector = new float[nctm.nc][];
            nctm.rf = new int[nctm.nc];

            nctm.eqa_mean = new float[nctm.nc];
            nctm.eqa_sec = new float[nctm.nc][];
            nctm.eqa_r2 = new float[nctm.nc][];
            nctm.eqa_secv = new float[nctm.nc][];

            nctm.d3array = new double[nctm.nc][][][];

            nctm.YMin = new float[nctm.nc];
            nctm.YMax = new float[nctm.nc];

            nctm.bias = new float[nctm.nc];
            nctm.b0 = new float[nctm.nc][];
            nctm.bs = new float[nctm.nc][][];
            nctm.weights = new float[nctm.nc][][];

            nctm.calsamples = new string[nctm.nc][];
            nctm.cscores = new float[nctm.nc][][];


            nctm.pls1mean = new float[nctm.nc][];
            nctm.r = new float[nctm.nc][];

            nctm.mcs = new Accord.MachineLearning.VectorMachines.MulticlassSupportVectorMachine<Accord.Statistics.Kernels.Gaussian>[nctm.nc];

            nctm.UID = new string[nctm.nc];
            nctm.bias = new float[nctm.nc];
            nctm.slope = new float[nctm.nc];

            nctm.Unit = new string[nctm.nc];
            nctm.xUnit = new string[nctm.nc];
            nctm.yUnit = new string[nctm.nc];
            nctm.substitution = new string[nctm.nc];
            nctm.subtype = new string[nctm.nc];

            // PCA
            nctm.l_pca = new List<Accord.Statistics.Analysis.PrincipalComponentAnalysis>[nctm.nc];

            for (int a = 0; a < damodels.Count; a++)
            {
                nctm.sw[a] = damodels.ElementAt(a).Sw;
                nctm.ew[a] = damodels.ElementAt(a).Ew;
                nctm.nw[a] = damodels.ElementAt(a).Nw;
                nctm.nw1[a] = damodels.ElementAt(a).Dc;
                nctm.mn[a] = damodels.ElementAt(a).Mn;
                nctm.rf[a] = damodels.ElementAt(a).Rf;
                nctm.mcs[a] = damodels.ElementAt(a).mcs;
                nctm.YMin[a] = damodels.ElementAt(a).Min;
                nctm.YMax[a] = damodels.ElementAt(a).Max;
                nctm.bias[a] = damodels.ElementAt(a).Bias;
                nctm.subtype[a] = damodels[a].SubType;
                nctm.substitution[a] = damodels[a].Substitution;
                nctm.d3array[a] = damodels[a].d3array;
                nctm.l_pca[a] = damodels[a].l_pca;
                nctm.scatt[a] = damodels.ElementAt(a).Scatter;
                nctm.scatt2[a] = damodels.ElementAt(a).Scatter2;
                nctm.signal[a] = damodels.ElementAt(a).Signal;
                nctm.signal2[a] = damodels.ElementAt(a).Signal2;


                // Der always supplies 5 entries. der2 is filled only when Der2 exists; otherwise
                // its row stays at zero.
                for (int b = 0; b < 5; b++)
                    nctm.der[a, b] = damodels.ElementAt(a).Der[b];
                if (damodels.ElementAt(a).Der2 != null)
                    for (int b = 0; b < 5; b++)
                        nctm.der2[a, b] = damodels.ElementAt(a).Der2[b];

                // Scatter mode 4 needs only a mean vector. Mscmean is used when present, otherwise
                // ScatterCorrection[0].
                if (nctm.scatt[a] == 4)
                {
                    if (damodels.ElementAt(a).Mscmean != null)
                    {
                        nctm.mscmean[a] = damodels.ElementAt(a).Mscmean;
                    }
                    else
                    {
                        nctm.mscmean[a] = damodels.ElementAt(a).ScatterCorrection[0];
                    }
                }

                // Modes 5 and 8 also need a second vector: either Mscmean with Emscmean, or
                // ScatterCorrection[0] with [1].
                if (nctm.scatt[a] == 5 || nctm.scatt[a] == 8)
                {
                    if (damodels.ElementAt(a).Mscmean != null)
                    {
                        nctm.mscmean[a] = damodels.ElementAt(a).Mscmean;
                        nctm.emsc_vector[a] = damodels.ElementAt(a).Emscmean;
                    }
                    else
                    {
                        nctm.mscmean[a] = damodels.ElementAt(a).ScatterCorrection[0];
                        nctm.emsc_vector[a] = damodels.ElementAt(a).ScatterCorrection[1];
                    }
                }


                // The second scatter setting always reads from ScatterCorrection2, with no Mscmean
                // fallback.
                if (nctm.scatt2[a] == 4)
                {
                    nctm.mscmean2[a] = damodels.ElementAt(a).ScatterCorrection2[0];
                }

                if (nctm.scatt2[a] == 5 || nctm.scatt2[a] == 8)
                {
                    nctm.mscmean2[a] = damodels.ElementAt(a).ScatterCorrection2[0];
                    nctm.emsc_vector2[a] = damodels.ElementAt(a).ScatterCorrection2[1];
                }



                // Signal mode 1 copies the rows of SignalCorrection one by one into V[a].
                if (nctm.signal[a] == 1)
                {
                    nctm.V[a] = new float[damodels[a].SignalCorrection.GetLength(0)][];
                    for (int b = 0; b < damodels.ElementAt(a).SignalCorrection.GetLength(0); b++)
                        nctm.V[a][b] = damodels.ElementAt(a).SignalCorrection[b];
                }

                if (nctm.signal2[a] == 1)
                {
                    nctm.V[a] = new float[damodels[a].SignalCorrection2.GetLength(0)][];
                    for (int b = 0; b < damodels.ElementAt(a).SignalCorrection2.GetLength(0); b++)
                        nctm.V[a][b] = damodels.ElementAt(a).SignalCorrection2[b];
                }

                // Needed for a couple of operations
                nctm.UID[a] = "";


                // Name, sample count, outlier passes and Eqa_nw are copied into the equation
                // fields for each model.
                nctm.nameeqa[a] = damodels.ElementAt(a).Name;
                nctm.eqa_ns[a] = damodels.ElementAt(a).Ns;
                nctm.OutlierPasses[a] = damodels.ElementAt(a).OutlierPasses;
                nctm.eqa_nw[a] = damodels.ElementAt(a).Eqa_nw;


                nctm.xUnit[a] = damodels[a].xUnit;
                nctm.yUnit[a] = damodels[a].yUnit;
            }


            return nctm;
        }


        private void OnDAModelRename(object sender, EventArgs e)
        {
            // Works only when the selected entry in the project list is a DAModel; otherwise an
            // information message is shown.
            if (this.myProjectDAs.SelectedItem is DAModel)
            {
                // Renaming needs exactly one model. With more selected, a warning dialog is shown
                // and the method returns without waiting for it to close.
                if (this.myProjectDAs.SelectedItems.Count > 1)
                {
                    MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Warning", "Please select only one DA model to rename.");
                    return;
                }

                foreach (DAModel item in this.myProjectDAs.SelectedItems)
                {
                    // The general Question dialog is reused: myName holds the name, myID the
                    // description and myGroup the group, while the skip and start inputs are
                    // hidden.
                    Question q = new Question();

                    q.SkipLbL.Content = "Name:";
                    q.mySkip.Visibility = System.Windows.Visibility.Hidden;
                    q.myName.Visibility = System.Windows.Visibility.Visible;
                    q.myName.Text = item.Name;
                    q.StartLbL.Content = "Description:";
                    q.myStart.Visibility = System.Windows.Visibility.Hidden;
                    q.myID.Visibility = System.Windows.Visibility.Visible;
                    q.myID.Text = item.Description;
                    q.GroupLbL.Visibility = System.Windows.Visibility.Visible;
                    q.myGroup.Visibility = System.Windows.Visibility.Visible;
                    q.myGroup.Text = item.Group;
                    q.Title = "Rename model";

                    // All three values change together only when the dialog returns true;
                    // cancelling leaves the model untouched.
                    if (q.ShowDialog() == true)
                    {
                        // Update based on input in the multiline
                        item.Name = q.myName.Text;
                        item.Description = q.myID.Text;
                        item.Group = q.myGroup.Text;
                    }
                    else
                    {
                        OnInformation("Renaming aborted.");
                    }
                }
                // Refresh makes the list show the new values.
                this.myProjectDAs.Items.Refresh();
            }
            else
                OnInformation("No DA model selected.");
        }

        private void OnDAModelRemove(object sender, EventArgs e)
        {
            // Forwards to the parameterless OnDAModelRemove.
            OnDAModelRemove();
        }
     
    }
}
