/*
 * Builds and manages the model-set tabs of the main window. CreateMSTab puts every model of a
 * ModelSet, whatever its type, into one DataGrid inside a new TabItem, and appends the set to
 * l_ms. The selection handler later finds that grid, stores it in myModelSetData, and takes
 * aktivemodelset from l_ms at the tab control's SelectedIndex, so tab positions and l_ms entries
 * must stay aligned. The detail and add handlers work on myModelSetData and aktivemodelset, while
 * the rename, copy, remove and unselect handlers work on myProjectModelSets and the modelsets
 * collection. Grid rows are ordered by type (PLS, MLR, LOCAL, SVM, ANN, calculated, PCA, DA), and
 * OnModelsAdd computes insert positions from that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Collections.ObjectModel;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using Accord.IO;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        // a function to create a new tab item with a new grid to display the model set models
        private TabItem CreateMSTab(ModelSet modelset)
        {
            // Each type's list is copied into a fresh ObservableCollection. A null list in the set
            // yields an empty collection, so a set lacking some model types still produces a
            // complete tab. The entries refer to the set's own model objects, so setting Factor
            // below also changes the PLS models held in modelset.models.
            ObservableCollection<PLSModel> nplsmodels = new ObservableCollection<PLSModel>();
            if(modelset.models != null)
            {
                for (int i = 0; i < modelset.models.Count; i++)
                {
                    nplsmodels.Add(modelset.models.ElementAt(i));
                    // Copies the Fac of each PLS model's Selected factor entry into Factor, which
                    // the "Factors" column shows. If several entries are Selected, the last one
                    // wins: entries with Fac 3 and 5 both Selected give Factor 5. If none is
                    // Selected, Factor keeps its previous value.
                    for (int j = 0; j < modelset.models.ElementAt(i).factors.Count; j++)
                    {
                        if (modelset.models.ElementAt(i).factors.ElementAt(j).Selected)
                        {
                            // Index i in nplsmodels matches index i in modelset.models because
                            // exactly one model was added earlier in this iteration.
                            nplsmodels.ElementAt(i).Factor = modelset.models.ElementAt(i).factors.ElementAt(j).Fac;
                        }
                    }
                }
            }

            ObservableCollection<LOCALModel> nlocalmodels = new ObservableCollection<LOCALModel>();
            if(modelset.localmodels != null)
            {
                for (int i = 0; i < modelset.localmodels.Count; i++)
                {
                    nlocalmodels.Add(modelset.localmodels.ElementAt(i));
                }
            }

            ObservableCollection<MLRModel> nmlrmodels = new ObservableCollection<MLRModel>();
            if(modelset.mlrmodels != null)
            {
                for (int i = 0; i < modelset.mlrmodels.Count; i++)
                {
                    nmlrmodels.Add(modelset.mlrmodels.ElementAt(i));
                }
            }

            ObservableCollection<SVMModel> nsvmmodels = new ObservableCollection<SVMModel>();
            if(modelset.svmmodels != null)
            {
                for (int i = 0; i < modelset.svmmodels.Count; i++)
                {
                    nsvmmodels.Add(modelset.svmmodels.ElementAt(i));
                }
            }

            ObservableCollection<ANNModel> nannmodels = new ObservableCollection<ANNModel>();
            if(modelset.annmodels != null)
            {
                for (int i = 0; i < modelset.annmodels.Count; i++)
                {
                    nannmodels.Add(modelset.annmodels.ElementAt(i));
                }
            }

            ObservableCollection<CalcModel> ncalcmodels = new ObservableCollection<CalcModel>();
            if(modelset.calcmodels != null)
            {
                for (int i = 0; i < modelset.calcmodels.Count; i++)
                {
                    ncalcmodels.Add(modelset.calcmodels.ElementAt(i));
                }
            }

            ObservableCollection<PCAModel> npcamodels = new ObservableCollection<PCAModel>();
            if(modelset.pcamodels != null)
            {
                for (int i = 0; i < modelset.pcamodels.Count; i++)
                {
                    npcamodels.Add(modelset.pcamodels.ElementAt(i));
                }
            }

            ObservableCollection<DAModel> ndamodels = new ObservableCollection<DAModel>();
            if(modelset.damodels != null)
            {
                for (int i = 0; i < modelset.damodels.Count; i++)
                {
                    ndamodels.Add(modelset.damodels.ElementAt(i));
                }
            }

            // The header is the set's Name. OnModelSetRemove finds a set's tab by comparing this
            // header text with ModelSet.Name.
            TabItem tI = new TabItem();
            tI.Header = modelset.Name;
            Grid newGrid = new Grid();
            ColumnDefinition newColumnDefinition1 = new ColumnDefinition();
            newGrid.ColumnDefinitions.Add(newColumnDefinition1);
            var r0 = new RowDefinition();
            var r1 = new RowDefinition();
            // Row 0 holds the model grid and is sized to the window Height minus 100. Naming it
            // "row0" and keeping it in gridrow lets the selection handler find it again and resize
            // it to ActualHeight minus 100. Row 1 keeps the default star height for the lower
            // TabControl.
            r0.Height = new GridLength(this.Height - 100);
            r0.Name = "row0";
            gridrow = r0;
            newGrid.RowDefinitions.Add(r0);
            newGrid.RowDefinitions.Add(r1);

            DataGrid dataGrid = new DataGrid();
            // TabControl_ModelSets_SelChanged uses this name to pick the grid out of the tab's
            // children.
            dataGrid.Name = "Models_in_set";
            // The fourth argument names the bound model property: "R2" feeds the R²cv column and
            // "Mn" feeds Target. The fifth argument is -1 for the text columns, 0 for the counts,
            // and defaults[0].DecimalsResults or 4 for the numeric ones.
            dataGrid.Columns.Add(AddDataGridTextColumn("Name", 100, true, "Name", -1));
            dataGrid.Columns.Add(AddDataGridTextColumn("Unit", 60, true, "Unit", -1));
            dataGrid.Columns.Add(AddDataGridTextColumn("N", 60, true, "Ns", 0));
            dataGrid.Columns.Add(AddDataGridTextColumn("Mean", 60, true, "Mean", defaults[0].DecimalsResults));
            dataGrid.Columns.Add(AddDataGridTextColumn("Min", 60, true, "Min", defaults[0].DecimalsResults));
            dataGrid.Columns.Add(AddDataGridTextColumn("Max", 60, true, "Max", defaults[0].DecimalsResults));
            dataGrid.Columns.Add(AddDataGridTextColumn("SD", 60, true, "Sd", defaults[0].DecimalsResults));
            dataGrid.Columns.Add(AddDataGridTextColumn("SEC", 60, true, "Sec", defaults[0].DecimalsResults));
            dataGrid.Columns.Add(AddDataGridTextColumn("R²c", 60, true, "R2c", 4, "R² for calibration"));
            dataGrid.Columns.Add(AddDataGridTextColumn("RMSECV", 60, true, "Rmsecv", defaults[0].DecimalsResults));
            dataGrid.Columns.Add(AddDataGridTextColumn("R²cv", 60, true, "R2", 4, "R² for cross validation"));
            dataGrid.Columns.Add(AddDataGridTextColumn("Factors", 60, true, "Factor", 0));
            dataGrid.Columns.Add(AddDataGridTextColumn("Target", 60, true, "Mn", -1));
            dataGrid.Columns.Add(AddDataGridTextColumn("Validated", 100, true, "Validated", -1));
            // Freezing two columns keeps Name and Unit in view while the statistics scroll
            // horizontally.
            dataGrid.FrozenColumnCount = 2;
            // Row details come from the "TemplateSelector3" window resource and appear only for
            // the selected row. A double-click opens the model's own detail tab through
            // OnMSViewDetails.
            dataGrid.RowDetailsTemplateSelector = (DataTemplateSelector)Resources["TemplateSelector3"];
            dataGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            dataGrid.MouseDoubleClick += OnMSViewDetails;

            // The cell style binds each cell's tooltip to the row model's Validated value.
            // Columns[12] is the 13th column added above, "Target", so hovering a Target cell
            // shows the validation text.
            Style style = new Style(typeof(DataGridCell));
            var tt = new Binding("Validated")
            {
                StringFormat = "{0}"
            };
            style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, tt));
            dataGrid.Columns[12].CellStyle = style;

            // FindResource throws if the key is missing. The "as" cast yields null if the resource
            // is not a ContextMenu.
            ContextMenu modelsetsCM = this.FindResource("ModelsetsCM") as ContextMenu;
            dataGrid.ContextMenu = modelsetsCM;
            dataGrid.CanUserAddRows = false;
            dataGrid.AutoGenerateColumns = false;
            // The row order set here, PLS, MLR, LOCAL, SVM, ANN, calculated, PCA, then DA, is the
            // order OnModelsAdd assumes when it adds up per-type counts to find an insert index.
            foreach (PLSModel model in nplsmodels) dataGrid.Items.Add(model);
            foreach (MLRModel model in nmlrmodels) dataGrid.Items.Add(model);
            foreach (LOCALModel model in nlocalmodels) dataGrid.Items.Add(model);
            foreach (SVMModel model in nsvmmodels) dataGrid.Items.Add(model);
            foreach (ANNModel model in nannmodels) dataGrid.Items.Add(model);
            foreach (CalcModel model in ncalcmodels) dataGrid.Items.Add(model);
            foreach (PCAModel model in npcamodels) dataGrid.Items.Add(model);
            foreach (DAModel model in ndamodels) dataGrid.Items.Add(model);
            dataGrid.SelectedIndex = 0;
            Grid.SetColumn(dataGrid, 0);
            Grid.SetRow(dataGrid, 0);
            newGrid.Children.Add(dataGrid);

            TabControl tabControl = new TabControl();
            Grid.SetColumn(tabControl, 0);
            Grid.SetRow(tabControl, 1);

            TabItem tab1 = new TabItem();
            tab1.Name = "No_of_Factors";
            tab1.Header = "No of Factors";

            newGrid.Children.Add(tabControl);
            newGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            newGrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            tI.Content = newGrid;
            tI.IsSelected = true;
            // The set is appended to l_ms, which the selection handler indexes with
            // TabControl_ModelSets.SelectedIndex. The returned tab must therefore sit at the same
            // position as this l_ms entry.
            l_ms.Add(modelset);
            return tI;
        }

        // viewv modelsets and change tabs
        void TabControl_ModelSets_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no tab selected, for example after the last one has been removed, the handler
            // falls back to OnProjectOpen.
            if (TabControl_ModelSets.SelectedItem == null)
            {
                OnProjectOpen(sender, null);
            }
            else
            {
                // The tab content is cast directly to Grid, so every tab in this control must have
                // been built like CreateMSTab's tabs. Other content would make the cast throw.
                TabItem tI = TabControl_ModelSets.SelectedItem as TabItem;
                Grid newGrid = (Grid)tI.Content;
                // Finds the grid named "Models_in_set" among the tab grid's children and makes it
                // myModelSetData, the grid that the detail and add handlers read and change.
                for (int i = 0; i < newGrid.Children.Count; i++)
                {
                    DataGrid dg = newGrid.Children[i] as DataGrid;
                    if ((dg != null) && dg.Name == "Models_in_set") myModelSetData = dg;
                    Grid tabrow = newGrid.Children[i] as Grid;
                    if (tabrow != null)
                    {

                    }
                }
                // Resizes the row named "row0" to the current ActualHeight minus 100, so the model
                // grid follows the window size each time a tab is shown.
                for (int j = 0; j < newGrid.RowDefinitions.Count; j++)
                {
                    if (newGrid.RowDefinitions.ElementAt(j).Name == "row0")
                    {
                        gridrow = newGrid.RowDefinitions.ElementAt(j);
                        gridrow.Height = new GridLength(this.ActualHeight - 100);
                    }
                }

                // aktivemodelset is taken by position. This relies on l_ms and the tabs having the
                // same order, and an index past the end of l_ms throws
                // ArgumentOutOfRangeException.
                aktivemodelset = l_ms[TabControl_ModelSets.SelectedIndex];
            }
        }

        // view details on model in modelset
        private void OnMSViewDetails(object sender, MouseButtonEventArgs e)
        {
            // The double-click path opens details for every selected row without checking how many
            // are selected.
            OnMSViewDetails();
        }
        /// <summary>
        /// The menu path allows only one selected model and shows a warning otherwise.
        /// </summary>
        private void OnMSViewDetails(object sender, RoutedEventArgs e)
        {
            if(myModelSetData.SelectedItems.Count > 1)
            {
                OnWarning("Please select only one model.");
            } else OnMSViewDetails();
        }

        private void OnMSViewDetails()
        {
            // Each selected row is dispatched by its runtime type to the matching Create*Tab call,
            // with the model's Name and a one-item collection holding that model. Then myModelsBtn
            // is relabelled "Back". Rows of any type without a branch fall through and open
            // nothing.
            for (int i = 0; i < myModelSetData.SelectedItems.Count; i++)
            {
                if (myModelSetData.SelectedItems[i] is PLSModel)
                {
                    ObservableCollection<PLSModel> selmod = new ObservableCollection<PLSModel>();
                    selmod.Add((PLSModel)myModelSetData.SelectedItems[i]);
                    CreatePLSTab((myModelSetData.SelectedItems[i] as PLSModel).Name, selmod);
                    myModelsBtn.Content = "Back";
                }
                else if (myModelSetData.SelectedItems[i] is LOCALModel)
                {
                    ObservableCollection<LOCALModel> selectedModel = new ObservableCollection<LOCALModel>();
                    selectedModel.Add((LOCALModel)myModelSetData.SelectedItems[i]);
                    CreateLOCALTab((myModelSetData.SelectedItems[i] as LOCALModel).Name, selectedModel);
                    myModelsBtn.Content = "Back";
                }
                else if (myModelSetData.SelectedItems[i] is MLRModel)
                {
                    ObservableCollection<MLRModel> selectedModel = new ObservableCollection<MLRModel>();
                    selectedModel.Add((MLRModel)myModelSetData.SelectedItems[i]);
                    CreateMLRTab((myModelSetData.SelectedItems[i] as MLRModel).Name, selectedModel);
                    myModelsBtn.Content = "Back";
                }
                else if (myModelSetData.SelectedItems[i] is SVMModel)
                {
                    ObservableCollection<SVMModel> selectedModel = new ObservableCollection<SVMModel>();
                    selectedModel.Add((SVMModel)myModelSetData.SelectedItems[i]);
                    CreateSVMTab((myModelSetData.SelectedItems[i] as SVMModel).Name, selectedModel);
                    myModelsBtn.Content = "Back";
                }
                else if (myModelSetData.SelectedItems[i] is CalcModel)
                {
                    // no detail view for calculated models
                }
                else if (myModelSetData.SelectedItems[i] is PCAModel)
                {
                    ObservableCollection<PCAModel> selectedModel = new ObservableCollection<PCAModel>();
                    selectedModel.Add((PCAModel)myModelSetData.SelectedItems[i]);
                    CreatePCATab((myModelSetData.SelectedItems[i] as PCAModel).Name, selectedModel);
                    myModelsBtn.Content = "Back";
                }
                else if (myModelSetData.SelectedItems[i] is DAModel)
                {
                    ObservableCollection<DAModel> selectedModel = new ObservableCollection<DAModel>();
                    selectedModel.Add((DAModel)myModelSetData.SelectedItems[i]);
                    CreateDATab((myModelSetData.SelectedItems[i] as DAModel).Name, selectedModel);
                    myModelsBtn.Content = "Back";
                }
            }
        }

        // validate ModelSet
        private void OnModelsetVal(object sender, EventArgs e)
        {
            // Nothing happens unless the project list's selection is a ModelSet, and a null
            // selection also fails the cast. The validation view is opened first, and the set is
            // then preselected in Valmodels.
            ModelSet modelset = myProjectModelSets.SelectedItem as ModelSet;
            if(modelset != null)
            {
                OnValidationOpen(null, null);
                Valmodels.SelectedItem = modelset;
            }
        }

        // modelset manipulation
        // addmodels
        private void OnModelsAdd(object sender, EventArgs e)
        {
            // Reuses the general Question dialog. Rows r00 to r03 are collapsed, and the
            // model-type list and the second list (List2) are made visible, so the dialog only
            // asks for a type and a model.
            Question q = new Question();
            // The position in this array is the type code read back from stdmodels.SelectedIndex
            // below: 0 PLS, 1 MLR, 2 LOCAL, 3 SVM, 4 ANN, 5 calculated, 6 PCA. DA models are not
            // offered.
            string[] qs = new string[] { "PLS model", "MLR model", "LOCAL model", "SVM model", "ANN model", "calculated model", "PCA model" };
            q.stdmodels.Visibility = Visibility.Visible;
            q.stdmodels.ItemsSource = qs;
            q.r00.Height = new GridLength(0);
            q.r01.Height = new GridLength(0);
            q.r02.Height = new GridLength(0);
            q.r03.Height = new GridLength(0);
            q.r04.Height = new GridLength(50);
            q.Width = 460;
            q.r05.Height = new GridLength(210);
            q.ListLbL.Content = "Model type:";
            q.ListLbL.Visibility = Visibility.Visible;
            q.myListSC2.Visibility = Visibility.Visible;
            q.List2LbL.Visibility = Visibility.Visible;
            q.c2.Width = GridLength.Auto;
            // A set's model list of any type may be null, as CreateMSTab allows, so a missing one
            // is created before it is read or added to below.
            if (aktivemodelset.models == null) aktivemodelset.models = new ObservableCollection<PLSModel>();
            if (aktivemodelset.mlrmodels == null) aktivemodelset.mlrmodels = new ObservableCollection<MLRModel>();
            if (aktivemodelset.localmodels == null) aktivemodelset.localmodels = new ObservableCollection<LOCALModel>();
            if (aktivemodelset.svmmodels == null) aktivemodelset.svmmodels = new ObservableCollection<SVMModel>();
            if (aktivemodelset.annmodels == null) aktivemodelset.annmodels = new ObservableCollection<ANNModel>();
            if (aktivemodelset.calcmodels == null) aktivemodelset.calcmodels = new ObservableCollection<CalcModel>();
            if (aktivemodelset.pcamodels == null) aktivemodelset.pcamodels = new ObservableCollection<PCAModel>();
            // Each project model whose UID is not yet in the active set is listed in List2 as
            // "TYPE - n - Group - Name", where n is its 1-based position in the project list.
            // Models already in the set are skipped, so numbers can have gaps: with three PLS
            // models and the second already in the set, the list shows "PLS - 1" and "PLS - 3".
            for (int i = 0; i < plsmodels.Count; i++)
            {
                bool alr = false;
                for (int j = 0; j < aktivemodelset.models.Count; j++)
                {
                    if (aktivemodelset.models.ElementAt(j).UID == project.plsmodels.ElementAt(i).UID) alr = true;
                }
                if (!alr) q.List2.Add("PLS - " + (i + 1).ToString() + " - " + project.plsmodels.ElementAt(i).Group + " - " + project.plsmodels.ElementAt(i).Name);
            }
            for (int i = 0; i < mlrmodels.Count; i++)
            {
                bool alr = false;
                for (int j = 0; j < aktivemodelset.mlrmodels.Count; j++)
                {
                    if (aktivemodelset.mlrmodels[j].UID == project.mlrmodels.ElementAt(i).UID) alr = true;
                }
                if (!alr) q.List2.Add("MLR - " + (i + 1).ToString() + " - " + project.mlrmodels.ElementAt(i).Group + " - " + project.mlrmodels.ElementAt(i).Name);
            }
            for (int i = 0; i < localmodels.Count; i++)
            {
                bool alr = false;
                for (int j = 0; j < aktivemodelset.localmodels.Count; j++)
                {
                    if (aktivemodelset.localmodels[j].UID == project.localmodels.ElementAt(i).UID) alr = true;
                }
                if (!alr) q.List2.Add("LOCAL - " + (i + 1).ToString() + " - " + project.localmodels.ElementAt(i).Group + " - " + project.localmodels.ElementAt(i).Name);
            }
            for (int i = 0; i < svmmodels.Count; i++)
            {
                bool alr = false;
                for (int j = 0; j < aktivemodelset.svmmodels.Count; j++)
                {
                    if (aktivemodelset.svmmodels[j].UID == project.svmmodels.ElementAt(i).UID) alr = true;
                }
                if (!alr) q.List2.Add("SVM - " + (i + 1).ToString() + " - " + project.svmmodels.ElementAt(i).Group + " - " + project.svmmodels.ElementAt(i).Name);
            }
            for (int i = 0; i < annmodels.Count; i++)
            {
                bool alr = false;
                for (int j = 0; j < aktivemodelset.annmodels.Count; j++)
                {
                    if (aktivemodelset.annmodels[j].UID == project.annmodels.ElementAt(i).UID) alr = true;
                }
                if (!alr) q.List2.Add("ANN - " + (i + 1).ToString() + " - " + project.annmodels.ElementAt(i).Group + " - " + project.annmodels.ElementAt(i).Name);
            }
            // Calculated models are matched by their trimmed Description instead of a UID, so two
            // calculated models with the same description count as the same one.
            for (int i = 0; i < calcmodels.Count; i++)
            {
                bool alr = false;
                for (int j = 0; j < aktivemodelset.calcmodels.Count; j++)
                {
                    if (aktivemodelset.calcmodels[j].Description.Trim() == project.calcmodels.ElementAt(i).Description.Trim()) alr = true;
                }
                if (!alr) q.List2.Add("Calc - " + (i + 1).ToString() + " - " + project.calcmodels.ElementAt(i).Group + " - " + project.calcmodels.ElementAt(i).Name);
            }
            for (int i = 0; i < pcamodels.Count; i++)
            {
                bool alr = false;
                for (int j = 0; j < aktivemodelset.pcamodels.Count; j++)
                {
                    if (aktivemodelset.pcamodels[j].UID == project.pcamodels.ElementAt(i).UID) alr = true;
                }
                if (!alr) q.List2.Add("PCA - " + (i + 1).ToString() + " - " + project.pcamodels.ElementAt(i).Group + " - " + project.pcamodels.ElementAt(i).Name);
            }

            // After OK, q.start is used as a 1-based index into the window's list for the chosen
            // type; a value of 0 or less adds nothing. For example, start 3 with type 0 adds
            // plsmodels[2].
            q.AddModel();
            if (q.ShowDialog() == true)
            {
                if (q.stdmodels.SelectedIndex == 0)
                {
                    if (q.start > 0)
                    {
                        // PLS rows come first, so the new row goes at index models.Count, right
                        // after the existing PLS rows. The insert uses the count from before the
                        // Add on the next line.
                        this.myModelSetData.Items.Insert(aktivemodelset.models.Count, plsmodels[q.start - 1]);
                        aktivemodelset.models.Add(plsmodels[q.start - 1]);
                    }
                }
                if (q.stdmodels.SelectedIndex == 1)
                {
                    if (q.start > 0)
                    {
                        // MLR rows follow the PLS rows. With 2 PLS and 1 MLR model, the new MLR
                        // row is inserted at index 3, and the set's list is extended only
                        // afterwards.
                        this.myModelSetData.Items.Insert(aktivemodelset.models.Count + aktivemodelset.mlrmodels.Count, mlrmodels[q.start - 1]);
                        aktivemodelset.mlrmodels.Add(mlrmodels[q.start - 1]);
                    }
                }
                if (q.stdmodels.SelectedIndex == 2)
                {
                    if (q.start > 0)
                    {
                        // LOCAL rows follow PLS and MLR, so their insert index is the sum of the
                        // three counts taken before the Add.
                        this.myModelSetData.Items.Insert(aktivemodelset.models.Count + aktivemodelset.mlrmodels.Count + aktivemodelset.localmodels.Count, localmodels[q.start - 1]);
                        aktivemodelset.localmodels.Add(localmodels[q.start - 1]);
                    }
                }
                if (q.stdmodels.SelectedIndex == 3)
                {
                    if (q.start > 0)
                    {
                        // SVM rows follow the PLS, MLR and LOCAL rows, so their count is added to
                        // the sum.
                        this.myModelSetData.Items.Insert(aktivemodelset.models.Count + aktivemodelset.mlrmodels.Count + aktivemodelset.localmodels.Count + aktivemodelset.svmmodels.Count, svmmodels[q.start - 1]);
                        aktivemodelset.svmmodels.Add(svmmodels[q.start - 1]);
                    }
                }
                if (q.stdmodels.SelectedIndex == 4)
                {
                    if (q.start > 0)
                    {
                        // ANN rows follow the first four types, and the sum covers five counts.
                        this.myModelSetData.Items.Insert(aktivemodelset.models.Count + aktivemodelset.mlrmodels.Count + aktivemodelset.localmodels.Count + aktivemodelset.svmmodels.Count + aktivemodelset.annmodels.Count, annmodels[q.start - 1]);
                        aktivemodelset.annmodels.Add(annmodels[q.start - 1]);
                    }
                }
                if (q.stdmodels.SelectedIndex == 5)
                {
                    if (q.start > 0)
                    {
                        // Calculated rows follow the ANN rows, and the sum covers six counts.
                        this.myModelSetData.Items.Insert(aktivemodelset.models.Count + aktivemodelset.mlrmodels.Count + aktivemodelset.localmodels.Count + aktivemodelset.svmmodels.Count + aktivemodelset.annmodels.Count + aktivemodelset.calcmodels.Count, calcmodels[q.start - 1]);
                        aktivemodelset.calcmodels.Add(calcmodels[q.start - 1]);
                    }
                }
                if (q.stdmodels.SelectedIndex == 6)
                {
                    if (q.start > 0)
                    {
                        // PCA rows are appended at the end of the grid instead of at a computed
                        // index.
                        this.myModelSetData.Items.Add(pcamodels[q.start - 1]);
                        aktivemodelset.pcamodels.Add(pcamodels[q.start - 1]);
                    }
                }
            }
        }

        // rename ModelSet
        private void OnModelSetRename(object sender, EventArgs e)
        {
            // Only a ModelSet selection is handled, and several selected sets give a warning
            // instead. ShowMessageAsync is not awaited, so the handler returns while the warning
            // is still shown.
            if (myProjectModelSets.SelectedItem is ModelSet)
            {
                if (myProjectModelSets.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one modelset to rename.");
                }
                else
                {
                    // Because the count check above allows at most one selected set, this loop
                    // runs once. The Question fields are relabelled: myName holds the name, myID
                    // holds the description, and myGroup holds the group.
                    foreach (ModelSet data in myProjectModelSets.SelectedItems)
                    {
                        Question q = new Question();
                        q.SkipLbL.Content = "Name:";
                        q.mySkip.Visibility = Visibility.Hidden;
                        q.myName.Visibility = Visibility.Visible;
                        q.myName.Text = data.Name;
                        q.StartLbL.Content = "Description:";
                        q.myStart.Visibility = Visibility.Hidden;
                        q.myID.Visibility = Visibility.Visible;
                        q.myID.Text = data.Description;
                        q.GroupLbL.Visibility = Visibility.Visible;
                        q.myGroup.Visibility = Visibility.Visible;
                        q.myGroup.Text = data.Group;
                        q.r03.Height = new GridLength(0);
                        q.r04.Height = new GridLength(0);
                        q.r05.Height = new GridLength(0);
                        q.c0.Width = new GridLength(150);
                        q.Width = 410;
                        q.Height = 190;
                        q.Title = "Rename modelset";
                        // On OK, name, description and group are all overwritten from the dialog.
                        // On cancel, the set is left unchanged and a notice is shown.
                        if (q.ShowDialog() == true)
                        {
                            data.Name = q.myName.Text;
                            data.Description = q.myID.Text;
                            data.Group = q.myGroup.Text;
                        }
                        else
                        {
                            OnInformation("Renaming aborted.");
                        }
                    }
                    // Items.Refresh makes the list re-read the items, so the edited values appear.
                    myProjectModelSets.Items.Refresh();
                }
            }
            else OnInformation("No modelset selected.");
        }

        // copy modelsets
        private void OnModelSetCopy(object sender, EventArgs e)
        {
            // The selection is copied into a separate collection first, so the loop below does not
            // enumerate SelectedItems while modelsets grows.
            ObservableCollection<ModelSet> selectedModelsets = new ObservableCollection<ModelSet>();
            if (myProjectModelSets.SelectedItem is ModelSet)
            {
                foreach (ModelSet data in myProjectModelSets.SelectedItems)
                {
                    selectedModelsets.Add(data);
                }
                for (int i = 0; i < selectedModelsets.Count; i++)
                {
                    // Accord's Serializer.DeepClone produces an independent copy of the set,
                    // including its model lists. The copy's name gets a suffix, so "Set A" becomes
                    // "Set A (Copy)". No tab is opened for the copy here.
                    modelsets.Add((ModelSet)(Accord.IO.Serializer.DeepClone(selectedModelsets.ElementAt(i))));
                    modelsets.ElementAt(modelsets.Count - 1).Name = modelsets.ElementAt(modelsets.Count - 1).Name + " (Copy)";
                }
            }
            else OnInformation("No model set selected.");
        }

        // remove modelsets
        private void OnModelSetRemove(object sender, EventArgs e)
        {
            OnModelSetRemove();
        }

        /// <summary>
        /// async void lets each confirmation be awaited in turn, so sets are confirmed one dialog
        /// at a time. The caller returns as soon as the first dialog opens.
        /// </summary>
        private async void OnModelSetRemove()
        {
            // The selection is copied first because removing sets from modelsets inside the loop
            // would change SelectedItems.
            ObservableCollection<ModelSet> selectedModelsets = new ObservableCollection<ModelSet>();
            if (myProjectModelSets.SelectedItem is ModelSet)
            {
                foreach (ModelSet data in myProjectModelSets.SelectedItems)
                {
                    selectedModelsets.Add(data);
                }
                for (int i = 0; i < selectedModelsets.Count; i++)
                {
                    MetroDialogSettings mySettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No"
                    };
                    string outt = "Shall the model set '" + selectedModelsets.ElementAt(i).Name + "' be removed permanently from the project?";
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Model set " + selectedModelsets.ElementAt(i).Name, outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Affirmative)
                    {
                        ModelSet modelToDelete = selectedModelsets.ElementAt(i);
                        int position = -1;
                        // Scans the tabs from last to first for a header equal to the set's name
                        // and selects each match. If several tabs share the name, the lowest index
                        // is found last and is the one removed.
                        for (int pi = TabControl_ModelSets.Items.Count; pi > 0; pi--)
                        {
                            TabItem tab0 = (TabItem)TabControl_ModelSets.Items.GetItemAt(pi - 1);
                            if (tab0.Header.ToString() == modelToDelete.Name)
                            {
                                tab0.IsSelected = true;
                                position = pi - 1;
                            }
                        }

                        // When no tab shows the set, position stays -1, and only the project list
                        // and history are updated.
                        if (position > -1)
                        {
                            // l_ms must stay index-aligned with the tabs, because the selection
                            // handler reads l_ms[SelectedIndex]; it is shortened first because
                            // removing the selected tab selects another one and runs that handler.
                            l_ms.RemoveAt(position);
                            TabControl_ModelSets.Items.RemoveAt(position);
                        }

                        // After a removal, the tab just before the removed one is selected. If the
                        // first tab was removed and tabs remain, the new first tab is selected.
                        // For example, removing the tab at position 2 selects the tab at position
                        // 1.
                        if (position > 0) ((TabItem)TabControl_ModelSets.Items.GetItemAt(position - 1)).IsSelected = true; else if (position == 0 && TabControl_ModelSets.Items.Count > 0) ((TabItem)TabControl_ModelSets.Items.GetItemAt(position)).IsSelected = true;
       
                        // The set leaves the project collection whether or not a tab had been open
                        // for it.
                        modelsets.Remove(modelToDelete);

                        // The removal is recorded in the project history with the name built from
                        // key[0] and key[1] and the current Windows user name.
                        Message msg = new Message("", "", "", "removed model set " + modelToDelete.Name, key[0] + "." + key[1], Environment.UserName);
                        this.history.Add(msg);
                    }
                }
            }
            else OnInformation("No model set selected.");
        }

        // unselect all entries
        private void OnModelSetUnselect(object sender, EventArgs e)
        {
            OnModelSetUnselect();
        }
        private void OnModelSetUnselect()
        {
            try
            {
                // Exceptions from UnselectAll are not rethrown. Their message and stack trace are
                // passed to WriteErrorLog instead.
                myProjectModelSets.UnselectAll();
            }
            catch (Exception e)
            {
                string err = e.Message + "\n\n" +
                    e.StackTrace.ToString();
                WriteErrorLog(err);
            }
        }
    }
}
