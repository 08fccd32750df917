/*
 * Builds and shows a new tab for the active sample set (aktiveserie). The tab is a two-column
 * grid. The left column holds three stacked button panels. The right column holds the sample list,
 * the data table and the plot, with two control strips along its lower edge. Most controls are
 * created in code, wired to MainWindow handlers and kept in window fields such as myTBPlot1,
 * myNUP1, myPerplexity or WLInfo, so they stay reachable after this method returns. The series'
 * counts Nw, Nc and Ns and its Type decide which buttons, radio options and context-menu items are
 * usable, and its constituents and wavelength range decide which data columns are generated. The
 * method also changes shared state (the nmdl offsets, the SamplesCM menu, l_series and
 * TabControl_Samples) and calls OnSamplesSelect only after everything is built and bound.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Windows.Media;
using GarteTix;
using OxyPlot.Wpf;
using RDotNet;
using System.Xml.Linq;
using System.IO.Ports;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using System.Data.Odbc;
using HelixToolkit.Wpf;
using System.Numerics;
using Newtonsoft.Json.Linq;
using Accord.Math;
using Microsoft.Scripting;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Creates the whole tab for aktiveserie in one pass: it resets the display and the
        /// toolbar, builds the layout grid, data grids, plot and button panels, and binds the grids
        /// to the series' samples. Finally it registers the series and hands over to
        /// OnSamplesSelect. aktiveserie must be set before the call, and defaults must hold at
        /// least one entry, because defaults[0].DecimalsResults is read for the constituent
        /// columns.
        /// </summary>
        private void OnProjectSeriesMouseUp(bool flag)  // fill a serie of muliple measurement
        {
            // Clears the current display first. Everything below creates fresh controls and
            // overwrites the window fields that pointed at the previous tab's controls.
            ClearScreen();
            // The tab header is the series name. The tab itself is added to TabControl_Samples
            // only near the end, once its content grid is complete.
            TabItem item = new TabItem { Header = aktiveserie.Name };
            
            // The prediction object is created only if none exists yet and is otherwise reused.
            // Its two offsets are set back to 0 on every call.
            if (nmdl == null) nmdl = new PredictionNew();
            nmdl.ppreoffset = 0;
            nmdl.ppostoffset = 0;

            // The three toolbar buttons are first put into their normal state and adjusted
            // afterwards, so a previous series that hid them does not leave them hidden.
            mySpectraBtn.Visibility = Visibility.Visible;
            myTableBtn.Visibility = Visibility.Visible;
            myLabBtn.Content = "Lab";

            //spectral and chemical values
            if (aktiveserie.Nw == 0) 
            {
                // A series with no spectral data points (Nw of 0) has only lab values. The spectra
                // and table buttons are hidden and the lab button is relabelled "Data table".
                mySpectraBtn.Visibility = Visibility.Hidden;
                myTableBtn.Visibility = Visibility.Hidden;
                myLabBtn.Content = "Data table";
            }

            // Layout grid: column 0 is a fixed 150 px strip for the button panels, and column 1
            // takes the remaining width for the grids and the plot. Row 0 is the main area and row
            // 1 is a strip for the lower control panels.
            var myGrid = new Grid();                                    // to position multiple objects within the tab
            ColumnDefinition defCol1 = new ColumnDefinition();
            ColumnDefinition defCol2 = new ColumnDefinition();
            defCol1.Width = new GridLength(150);
            myGrid.ColumnDefinitions.Add(defCol1);
            myGrid.ColumnDefinitions.Add(defCol2);
            RowDefinition defRow = new RowDefinition();
            RowDefinition defRow1 = new RowDefinition();
            defRow1.Height = new GridLength(100, GridUnitType.Auto);
            // Only this second height assignment takes effect, so the lower row is fixed at 40 px.
            defRow1.Height = new GridLength(40); 
            myGrid.RowDefinitions.Add(defRow);
            myGrid.RowDefinitions.Add(defRow1);
            myGrid.HorizontalAlignment = HorizontalAlignment.Left;
            myGrid.VerticalAlignment = VerticalAlignment.Top;

            // Sample list with eight fixed columns. The constituent columns appended near the end
            // of the method therefore start at column index 8.
            var mySamples = new DataGrid();                             // sample Grid (table of data) with sample names and deleted checkbox
            mySamples.Name = "Samples";
            mySamples.Columns.Add(new DataGridCheckBoxColumn { Header = "Selected", Binding = new System.Windows.Data.Binding( "Selected") });
            mySamples.Columns.Add(AddDataGridTextColumn("Pos.", 40, true, "Position", 0));
            mySamples.Columns.Add(AddDataGridTextColumn("Name", 120, false, "Name", -1));
            mySamples.Columns.Add(new DataGridCheckBoxColumn { Header = "Deleted", Binding = new System.Windows.Data.Binding("Deleted") });
            mySamples.Columns.Add(AddDataGridTextColumn("DateTime", 140, true, "Datetime", -1));
            mySamples.Columns.Add(AddDataGridTextColumn("Code", 60, false, "Code", -1));
            // The Source and Description columns display the sample properties Sn and Id, not
            // properties with those names.
            mySamples.Columns.Add(AddDataGridTextColumn("Source", 60, false, "Sn", -1));
            mySamples.Columns.Add(AddDataGridTextColumn("Description", 300, false, "Id", -1));
            mySamples.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            mySamples.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            mySamples.Padding = new Thickness(0,0,0,0);
            mySamples.PreviewTextInput += DataGridg_PreviewKeyDown;
            mySamples.SelectionChanged += DG_SelectionChanged;
            mySamples.CanUserAddRows = false;
            // Freezing three columns keeps Selected, Pos. and Name in view while scrolling
            // sideways through the constituent columns.
            mySamples.FrozenColumnCount = 3;    // freeze columns
            mySamples.Margin = new Thickness(5);
            // Text input, selection changes and sorting are handled only on this grid. myTable
            // below gets none of these handlers, only the same context menu.
            mySamples.Sorting += OnSortSamplesDG;
            mySamples.EnableColumnVirtualization=true;
            mySamples.EnableRowVirtualization=true;
            mySamples.MaxHeight = 4000;
            mySamples.MaxWidth = 5000;
            // SamplesCM is taken from the window resources and attached to both grids. The item
            // changes made below apply to that single menu object, whichever grid opens it.
            var scDG = this.FindResource("SamplesCM") as ContextMenu;
            mySamples.ContextMenu = scDG;

            
            // The sample list fills column 1 across both rows. myTable is placed in exactly the
            // same cell further down, so the two grids overlap there.
            Grid.SetColumn(mySamples, 1);
            Grid.SetRow(mySamples, 0);
            Grid.SetRowSpan(mySamples, 2);
            myGrid.Children.Add(mySamples);

            // Data table with four fixed columns. The constituent columns and then one column per
            // spectral point are appended near the end of the method, so spectral point k lands at
            // column index 4 + constituents.Count + k.
            var myTable = new DataGrid();                               // sample grid for samples and the table of data
            myTable.Name = "Table";
            myTable.Columns.Add(new DataGridCheckBoxColumn { Header = "Selected", Binding = new System.Windows.Data.Binding("Selected") });
            myTable.Columns.Add(AddDataGridTextColumn("Pos.", 40, true, "Position", 0));
            myTable.Columns.Add(AddDataGridTextColumn("Name", 120, false, "Name", -1));
            myTable.Columns.Add(new DataGridCheckBoxColumn { Header = "Deleted", Binding = new System.Windows.Data.Binding("Deleted") });
            myTable.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            myTable.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            myTable.Padding = new Thickness(0, 0, 0, 0);
            myTable.CanUserAddRows = false;
            myTable.FrozenColumnCount = 3;                              // freeze columns
            myTable.Margin = new Thickness(5);
            myTable.EnableColumnVirtualization = true;
            myTable.EnableRowVirtualization = true;
            myTable.MaxHeight = 4000;
            myTable.MaxWidth = 5000;
            // Only one row at a time can be selected in this grid, unlike the sample list, which
            // keeps the DataGrid default of extended selection.
            myTable.SelectionMode = DataGridSelectionMode.Single;
            myTable.ContextMenu = scDG;

            // Menu items are addressed by their position in SamplesCM (2, 3, 12, 13), so
            // reordering the entries of that resource changes which items these lines touch. Items
            // 2 and 3 are disabled for sets with fewer than 50 samples.
            if (aktiveserie.Ns < 50)
            {
                (scDG.Items[2] as MenuItem).IsEnabled = false; 
                (scDG.Items[3] as MenuItem).IsEnabled = false; // emphasis / recompose
            }
            // Item 3 is also disabled when the series has no constituents, whatever its sample
            // count.
            if (aktiveserie.Nc == 0) (scDG.Items[3] as MenuItem).IsEnabled = false; // recompose 

            (scDG.Items[13] as MenuItem).IsEnabled = false; // Spot marker
            (scDG.Items[12] as MenuItem).Header = "Constituents";
            // Item 13 has just been disabled and item 12 renamed "Constituents" on every call.
            // This branch re-enables item 13 only for Type "spectra".
            if (aktiveserie.Type == "spectra")
            {
                (scDG.Items[13] as MenuItem).IsEnabled = true; // Spot marker
            }
            // For Type "arbitrary", item 12 becomes "Variables", and each submenu entry has
            // "constituent" replaced by "variable" in its header. Replace is case-sensitive, so
            // text written "Constituent" stays unchanged.
            if (aktiveserie.Type == "arbitrary")
            {
                (scDG.Items[12] as MenuItem).Header = "Variables";
                var constituentMenu = scDG.Items[12] as MenuItem;
                for (int k= 0; k < constituentMenu.Items.Count; k++)
                {
                    // The type check skips submenu entries that are not MenuItems, such as
                    // separators, which have no Header to rename.
                    if (constituentMenu.Items[k] is MenuItem)
                        (constituentMenu.Items[k] as MenuItem).Header=(constituentMenu.Items[k] as MenuItem).Header.ToString().Replace("constituent","variable");
                }
            }
            // myTable goes into the same cell and row span as mySamples.
            Grid.SetColumn(myTable, 1);
            Grid.SetRow(myTable, 0);
            Grid.SetRowSpan(myTable, 2);
            myGrid.Children.Add(myTable);

            // OxyPlot view for the spectra. It sits in row 0 of column 1, on top of the two grids,
            // while row 1 stays free for the lower panels.
            var myPlot = new PlotView      // plot area for spectral data
            {
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
                
            };
            // Two separate copy/save menus are used: SpectraCM for the spectra panel's button and
            // SpectraCM1 for the t-SNE panel's button.
            var pcmPlot = this.FindResource("SpectraCM") as ContextMenu;
            var pcmPlot1 = this.FindResource("SpectraCM1") as ContextMenu;
            Grid.SetColumn(myPlot, 1);
            Grid.SetRow(myPlot, 0);
            myGrid.Children.Add(myPlot);

            // Three left-hand panels are created: stsa for the sample and set buttons, stsp for
            // the spectra tools and stst for the t-SNE tools. All three are later placed in column
            // 0 across both rows, so they lie on top of each other. They are kept in window
            // fields, not locals.
            stsa = new StackPanel();    //button panel
            stsa.Name = "stsa";
            // The height is taken from the window height at the moment the tab is built. A later
            // resize of the window does not update it here.
            stsa.Height = this.Height - 50;
            stsa.VerticalAlignment = VerticalAlignment.Top;

            stsp = new DockPanel();     //button panel spectra
            stsp.Name = "stsp";
            stsp.VerticalAlignment = VerticalAlignment.Stretch;

            stst = new DockPanel();     //button panel tsne
            stst.Name = "stst";
            stst.VerticalAlignment = VerticalAlignment.Stretch;

            // stsp2 and stsp3 both go into row 1 of column 1, the 40 px strip, and overlap there.
            stsp2 = new DockPanel();    // 2nd lower button panel for spectra
            stsp2.Name = "stsp2";
            stsp2.HorizontalAlignment = HorizontalAlignment.Left;

            stsp3 = new DockPanel();    // 3rd lower button panel for spectra
            stsp3.Name = "stsp3";
            stsp3.HorizontalAlignment = HorizontalAlignment.Left;

            //*** Spectral plot options

            var myPlotAllBtn = new Button
            {
                Name = "PlotAllBtn",
                Content = "Plot all samples",
                Width = 145,
                Height = 40,
                Margin = new Thickness(20, 0, 5, 0),
            };
            // This method only creates, wires and positions the controls. What each button does is
            // left to its Click handler.
            myPlotAllBtn.Click += OnSpectraSelectAll;

            // Every child of stsp2 docks Left, so the controls line up left to right in the order
            // they are added. myTBPlot, added last, receives the remaining width under the
            // DockPanel default LastChildFill.
            DockPanel.SetDock(myPlotAllBtn, Dock.Left);
            stsp2.Children.Add(myPlotAllBtn);

            var myPlotNextBtn = new Button
            {
                Name = "PlotNextBtn",
                Content = "Add spectrum",
                Width = 145,
                Height = 40,
                Margin = new Thickness(10, 0, 5, 0),
            };
            myPlotNextBtn.Click += OnSpectraSelectNext;

            DockPanel.SetDock(myPlotNextBtn, Dock.Left);
            stsp2.Children.Add(myPlotNextBtn);

            // Sample range box. Its tooltip gives the syntax: '-5,7,8-10' means samples 1 to 5,
            // sample 7, and samples 8 to 10. The default "1" names only the first sample. The box
            // is also kept in the myTBPlot1 field.
            var myTBPlot1 = new TextBox
            {
                Name = "PlotTextBox1",
                Text = "1",
                Width = 50,
                Height = 30,                
                Margin = new Thickness(10, 5, 5, 0),
                BorderThickness = new Thickness(1),
                ToolTip="e.g. '-5,7,8-10' first 5 samples, the 7. and the samples at postion 8 to 10"
            };
            this.myTBPlot1 = myTBPlot1;

            DockPanel.SetDock(myTBPlot1, Dock.Left);
            stsp2.Children.Add(myTBPlot1);

            var myClearPlotBtn = new Button
            {
                Name = "PlotClearBtn",
                Content = "Clear all",
                Width = 145,
                Height = 40,
                Margin = new Thickness(20, 0, 5, 0),
            };
            myClearPlotBtn.Click += OnSpectraSelectClear;

            DockPanel.SetDock(myClearPlotBtn, Dock.Left);
            stsp2.Children.Add(myClearPlotBtn);

            // Borderless status line. Its starting text says that not all selected samples are
            // plotted.
            var myTBPlot = new TextBox
            {
                Name = "PlotTextBox",
                Text = "Not all selected samples are plotted",
                Height = 30,
                Margin = new Thickness(10, 5, 5, 0),
                BorderThickness = new Thickness(0),
            };
            this.myTBPlot = myTBPlot;

            DockPanel.SetDock(myTBPlot, Dock.Left);
            stsp2.Children.Add(myTBPlot);

            // In stsp the buttons dock Top and stack downward in the order they are added. The
            // math list added last sits below them.
            var myRescaleBtn = new Button
            {
                Name = "RescaleBtn",
                Content = "Rescale",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0,5,5,5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            // The Rescale button here and the one in the t-SNE panel both call OnSpectraSelect1.
            myRescaleBtn.Click += OnSpectraSelect1;

            DockPanel.SetDock(myRescaleBtn, Dock.Top);
            stsp.Children.Add(myRescaleBtn);

            // The button carries SpectraCM as its ContextMenu, and its Click goes to
            // UIElement_OnMouseLeftButtonUp.
            var myCopySaveBtn = new Button
            {
                Name = "CoypSaveBtn",
                Content = "Copy or save",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
                ContextMenu = pcmPlot,
            };
            myCopySaveBtn.Click += UIElement_OnMouseLeftButtonUp;

            DockPanel.SetDock(myCopySaveBtn, Dock.Top);
            stsp.Children.Add(myCopySaveBtn);
            // Only this spectra-panel instance is kept in the myCopySaveBtn field. The t-SNE copy
            // button below stays a local.
            this.myCopySaveBtn = myCopySaveBtn;

            //****
            var myMathTreatmentBtn = new Button
            {
                Name = "MathTreatmentBtn",
                Content = "Math treatment",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            // Math treatment is wired to OnMathTreatment in both the spectra panel and the t-SNE
            // panel.
            myMathTreatmentBtn.Click += OnMathTreatment;

            DockPanel.SetDock(myMathTreatmentBtn, Dock.Top);
            stsp.Children.Add(myMathTreatmentBtn);

            // The button labelled "Add sample set" is named moreOptBtn and calls
            // OnMoreGraphOption.
            var myMoreOptBtn = new Button
            {
                Name = "moreOptBtn",
                Content = "Add sample set",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0,5,5,5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            myMoreOptBtn.Click += OnMoreGraphOption;

            DockPanel.SetDock(myMoreOptBtn, Dock.Top);
            stsp.Children.Add(myMoreOptBtn);

            var myColorOptBtn = new Button
            {
                Name = "ColorOptBtn",
                Content = "Color graph",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0,5,5,5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            myColorOptBtn.Click += OnColorGraphOption;

            DockPanel.SetDock(myColorOptBtn, Dock.Top);
            stsp.Children.Add(myColorOptBtn);

            var myFilterOptBtn = new Button
            {
                Name = "FilterOptBtn",
                Content = "Filter spectra",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            myFilterOptBtn.Click += OnFilterGraphOption;

            DockPanel.SetDock(myFilterOptBtn, Dock.Top);
            stsp.Children.Add(myFilterOptBtn);

            var my2dCorBtn = new Button
            {
                Name = "d2dBtn",
                Content = "2D Correlation",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            my2dCorBtn.Click += On2DCorrelSelect;

            DockPanel.SetDock(my2dCorBtn, Dock.Top);
            stsp.Children.Add(my2dCorBtn);

            // The combo box lists constituent names for indexes 0 to Nc - 1, which requires
            // constituents to hold at least Nc entries. Empty or null names are dropped, so a list
            // position can differ from the constituent index. Example: names {"Fat", "",
            // "Protein"} give the items {"Fat", "Protein"}, and "Protein" is at list position 1
            // but constituent index 2.
            var myQuotListe = new ComboBox();
            var cList = new string[aktiveserie.Nc];
            for (int k = 0; k < aktiveserie.Nc; k++) cList[k] = aktiveserie.constituents[k].Name;
            myQuotListe.ItemsSource = cList.Where(w => w!="" && w!=null).ToArray();   // install constituents
            
            // The Quotient Correlation button and the combo box are added only when the series has
            // constituents. The combo box is created and filled either way.
            if (aktiveserie.Nc > 0)
            {
                var myQuotBtn = new Button
                {
                    Name = "quotBtn",
                    Content = "Quotient Correlation",
                    Width = 145,
                    Height = 40,
                    Margin = new Thickness(0, 5, 5, 5),
                    VerticalAlignment = VerticalAlignment.Top,
                };
                myQuotBtn.Click += OnQuotientCorrelSelect;

                DockPanel.SetDock(myQuotBtn, Dock.Top);
                stsp.Children.Add(myQuotBtn);

                myQuotListe.Name = "quotListe";
                myQuotListe.Width = 135;
                myQuotListe.Height = 25;
                myQuotListe.Margin = new Thickness(5, 0, 10, 5);
                DockPanel.SetDock(myQuotListe, Dock.Top);
                stsp.Children.Add(myQuotListe);
                myD3dListe = myQuotListe;
                // The combo box is kept in the myD3dListe field, and its first entry is
                // preselected.
                myQuotListe.SelectedIndex = 0;
            }

            // The xx Plot button is added after the optional quotient controls, so its position in
            // the stack depends on Nc.
            var myxxOptBtn = new Button
            {
                Name = "xxOptBtn",
                Content = "xx Plot",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            myxxOptBtn.Click += OnxxGraphOption;

            DockPanel.SetDock(myxxOptBtn, Dock.Top);
            stsp.Children.Add(myxxOptBtn);
            //***
            var myWLInfo = new TextBox
            {
                Name = "WLInfo",
                Width = 145,
                Height = 90,                
                BorderThickness = new Thickness(0),
                IsReadOnly = true,
                VerticalAlignment = VerticalAlignment.Top,
            };
            // Read-only info box, 90 px high, kept in the WLInfo field. It starts empty.
            WLInfo = myWLInfo;
            DockPanel.SetDock(myWLInfo, Dock.Top);
            stsp.Children.Add(myWLInfo);
            // Math list for the spectra panel, showing Sequence, Name, Param and Data. Added last
            // to stsp, it receives the space left below the buttons. Its fixed 100 px height and
            // bottom alignment place it at the bottom of that space. Unlike the t-SNE list, it is
            // not stored in a field.
            var myMathList = new DataGrid();
            myMathList.Name = "mySMList";
            myMathList.Margin = new Thickness(0, 5, 5, 5);
            myMathList.Height = 100;
            myMathList.Width = 145;
            myMathList.HorizontalAlignment = HorizontalAlignment.Left;
            myMathList.VerticalAlignment = VerticalAlignment.Bottom;
            myMathList.Columns.Add(AddDataGridTextColumn("Pos.", 30, true, "Sequence", 0));
            myMathList.Columns.Add(AddDataGridTextColumn("Math", 70, true, "Name",-1));
            myMathList.Columns.Add(AddDataGridTextColumn("Param", 45, true, "Param", -1));
            // The Data column is requested with a width of 0, unlike the other three columns.
            myMathList.Columns.Add(AddDataGridTextColumn("Data", 0, true, "Data", -1));
            myMathList.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            myMathList.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            myMathList.CanUserAddRows = false;
            DockPanel.SetDock(myMathList, Dock.Bottom);
            stsp.Children.Add(myMathList);
            //***
            var mysmOptBtn = new Button
            {
                Name = "samplOptBtn",
                Content = "Sample options",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            // Both stsa buttons react to a left click and to releasing the right mouse button,
            // with the same handler for either.
            mysmOptBtn.Click += OnSampleOption;
            mysmOptBtn.MouseRightButtonUp += OnSampleOption;

            // stsa is a StackPanel, so its two buttons stack in the order they are added and need
            // no dock settings.
            stsa.Children.Add(mysmOptBtn);


            //***
            var myserieChangeBtn = new Button
            {
                Name = "serieChangeBtn",
                Content = "Sample set's data",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            myserieChangeBtn.Click += OnSerieData;
            myserieChangeBtn.MouseRightButtonUp += OnSerieData;

            stsa.Children.Add(myserieChangeBtn);

            //*** tsne options

            var myRescaleBtn1 = new Button
            {
                Name = "RescaleBtn",
                Content = "Rescale",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0,5,5,5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            // The t-SNE panel repeats Rescale, Copy or save (with SpectraCM1), Math treatment and
            // Color plot from the spectra panel. It adds a recalculation button and three numeric
            // parameters.
            myRescaleBtn1.Click += OnSpectraSelect1;

            DockPanel.SetDock(myRescaleBtn1, Dock.Top);
            stst.Children.Add(myRescaleBtn1);

            var myCopySaveBtn1 = new Button
            {
                Name = "CoypSaveBtn",
                Content = "Copy or save",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 5, 5, 5),
                VerticalAlignment = VerticalAlignment.Top,
                ContextMenu = pcmPlot1,
            };
            myCopySaveBtn1.Click += UIElement_OnMouseLeftButtonUp;

            DockPanel.SetDock(myCopySaveBtn1, Dock.Top);
            stst.Children.Add(myCopySaveBtn1);

            var myTSNEBtn = new Button
            {
                Name = "BtnTSNE",
                Content = "recalculate t-SNE",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0, 25, 5, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
            // The three parameter controls that follow are kept in myPerplexity, myTheta and
            // myDataReduction.
            myTSNEBtn.Click += OnSamplesTsne1;

            DockPanel.SetDock(myTSNEBtn, Dock.Top);
            stst.Children.Add(myTSNEBtn);

            var myPerplexityLbl = new Label
            {
                Content = "Perplexity:",
                Margin = new Thickness(25, 5, 5, 0),
                Width = 120,
                Height = 25,
            };
            DockPanel.SetDock(myPerplexityLbl, Dock.Top);
            stst.Children.Add(myPerplexityLbl);

            // Perplexity ranges from 1 to 100 in steps of 1, with a default of 10. The tooltip
            // relates it to an approximate cluster size.
            var perplexity = new NumericUpDown
            {
                Name = "tsnenup1",
                Value = 10.0,
                Interval = 1,
                Minimum = 1,
                Maximum = 100,
                Width = 100,
                Height = 30,
                Margin = new Thickness(25, 0, 25, 0),
                ToolTip = "Typical values: 5,10,30,50, approx. 'cluster size'"
            };
            // All three t-SNE parameters report changes through the same NummericChanged handler.
            perplexity.ValueChanged += NummericChanged;

            DockPanel.SetDock(perplexity, Dock.Top);
            stst.Children.Add(perplexity);
            myPerplexity = perplexity;

            var myThetaLbl = new Label
            {
                Content = "Theta:",
                Width = 120,
                Height = 25,
                Margin = new Thickness(25, 5, 5, 0),
            };
            DockPanel.SetDock(myThetaLbl, Dock.Top);
            stst.Children.Add(myThetaLbl);

            // Theta ranges from 0 to 1 in steps of 0.1, with a default of 0.5. Per the tooltip,
            // 1.0 favours speed and 0.0 favours precision.
            var theta = new NumericUpDown
            {
                Name = "tsnenup2",
                Value = 0.5,
                Interval = 0.1,
                Minimum = 0,
                Maximum = 1,
                Width = 100,
                Height = 30,
                Margin = new Thickness(25, 0, 25, 0),
                ToolTip = "Theta: 0.0-1.0, approximation, speed (1.0) vs. precision (0.0)",
            };
            theta.ValueChanged += NummericChanged;

            DockPanel.SetDock(theta, Dock.Top);
            stst.Children.Add(theta);
            myTheta = theta;

            var myDataRedLbl = new Label
            {
                Content = "Data reduction:",
                Margin = new Thickness(25, 5, 5, 0),
                Width = 120,
                Height = 25,
            };
            DockPanel.SetDock(myDataRedLbl, Dock.Top);
            stst.Children.Add(myDataRedLbl);

            // Data reduction ranges from 1 to 100, with a default of 10. Per the tooltip, every
            // i-th data point is used, so the default keeps one point in ten.
            var dataRed = new NumericUpDown
            {
                Name = "tsnenup3",
                Value = 10,
                Interval = 1,
                Minimum = 1,
                Maximum = 100,
                Width = 100,
                Height = 30,
                Margin = new Thickness(25, 0, 25, 0),
                ToolTip = "Every ith data point is used"
            };
            dataRed.ValueChanged += NummericChanged;

            DockPanel.SetDock(dataRed, Dock.Top);
            stst.Children.Add(dataRed);
            myDataReduction = dataRed;

            var myMathTreatmentBtn1 = new Button
            {
                Name = "MathTreatmentBtn",
                Content = "Math treatment",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0,35,5,5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            myMathTreatmentBtn1.Click += OnMathTreatment;

            DockPanel.SetDock(myMathTreatmentBtn1, Dock.Top);
            stst.Children.Add(myMathTreatmentBtn1);

            var myColorOptBtn1 = new Button
            {
                Name = "ColorOptBtn1",
                Content = "Color plot",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0,5,5,5),
                VerticalAlignment = VerticalAlignment.Top,
            };
            myColorOptBtn1.Click += OnColorGraphOption;

            DockPanel.SetDock(myColorOptBtn1, Dock.Top);
            stst.Children.Add(myColorOptBtn1);

            // Second math list, for the t-SNE panel. It has the same columns as the spectra list
            // except that Param is 40 px wide instead of 45, and it is kept in mySMList1.
            var myMathList1 = new DataGrid();
            myMathList1.Name = "mySMList1";
            myMathList1.Margin = new Thickness(0, 5, 5, 5);
            myMathList1.Height = 100;
            myMathList1.Width = 145;
            myMathList1.HorizontalAlignment = HorizontalAlignment.Left;
            myMathList1.VerticalAlignment = VerticalAlignment.Bottom;
            myMathList1.Columns.Add(AddDataGridTextColumn("Pos.", 30, true, "Sequence", 0));
            myMathList1.Columns.Add(AddDataGridTextColumn("Math", 70, true, "Name", -1));
            myMathList1.Columns.Add(AddDataGridTextColumn("Param", 40, true, "Param", -1));
            myMathList1.Columns.Add(AddDataGridTextColumn("Data", 0, true, "Data", -1));
            myMathList1.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            myMathList1.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            myMathList1.CanUserAddRows = false;
            DockPanel.SetDock(myMathList1, Dock.Bottom);
            stst.Children.Add(myMathList1);
            mySMList1 = myMathList1;
            //*** data for single x/y plot
            var xxPlotLbl = new Label
            {
                Content = "On Y axis:",
                Width = 60,
                Height = 30,
                Margin = new Thickness(50, 0, 5, 0),
            };
            // stsp3 children dock Left in this order: the Y-axis label, the Y options, the Y
            // selector and its wavelength, then the same four for the X axis, then Plot all
            // samples, which as the last child fills the rest.
            DockPanel.SetDock(xxPlotLbl, Dock.Left);
            stsp3.Children.Add(xxPlotLbl);

            // Each axis has its own radio group, sp2 for Y and sp1 for X, so the two axes are set
            // independently. All four radio buttons share OnRBPressed and start on "spectra data
            // point".
            var rbtnp1 = new RadioButton
            {
                Name = "rb21",
                Content = "spectra data point",
                IsChecked = true,
                GroupName = "sp2",
            };
            myRB21 = rbtnp1;
            rbtnp1.Checked += OnRBPressed;

            var rbtnc1 = new RadioButton
            {
                Name = "rb22",
                Content = "constituent variable",
                IsChecked = false,
                GroupName = "sp2",
            };
            myRB22 = rbtnc1;
            rbtnc1.Checked += OnRBPressed;
            // Without constituents, the constituent option for the Y axis cannot be selected.
            if (aktiveserie.Nc == 0) myRB22.IsEnabled = false;

            var optp2 = new StackPanel();
            optp2.Children.Add(rbtnp1);
            optp2.Children.Add(rbtnc1);

            DockPanel.SetDock(optp2, Dock.Left);
            stsp3.Children.Add(optp2);

            // Y selector for a data point number from 1 to Nw, kept in myNUP2. It shares
            // OnNUPValueChanged with the X selector.
            var yxNUP = new NumericUpDown
            {
                Name = "yNUP",
                Minimum = 1,
                Maximum = aktiveserie.Nw,
                Interval = 1,
                Value = 1,
                Width = 100,
                Height = 30,
                Margin = new Thickness(10, 0, 5, 0),
                BorderThickness = new Thickness(1),
            };
            myNUP2 = yxNUP;
            yxNUP.ValueChanged += OnNUPValueChanged;

            DockPanel.SetDock(yxNUP, Dock.Left);
            stsp3.Children.Add(yxNUP);

            var myTB2 = new TextBox
            {
                Name = "WLNUP2",
                Width = 100,
                Height = 30,
                BorderThickness = new Thickness(0),
                IsReadOnly = true,
            };
            this.myTB2 = myTB2;
            // Shows the wavelength of the chosen point by stepping linearly from Sw (point 1) to
            // Ew (point Nw). Example: Sw = 400, Ew = 2500 and Nw = 1051 give a step of 2100 / 1050
            // = 2, so value 1 shows "400 nm" and value 11 shows "420 nm". The nullable Value is
            // set to 1 above, so reading .Value here succeeds.
            myTB2.Text = (aktiveserie.Sw + ((int)myNUP2.Value.Value - 1) * (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1)) + " nm"; 

            DockPanel.SetDock(myTB2, Dock.Left);
            stsp3.Children.Add(myTB2);
            //****
            var xLbl = new Label
            {
                Content = "On X axis:",
                Width = 60,
                Height = 30,
                Margin = new Thickness(10, 0, 5, 0),
            };
            DockPanel.SetDock(xLbl, Dock.Left);
            stsp3.Children.Add(xLbl);

            var rbtnp = new RadioButton
            {
                Name = "rb11",
                Content = "spectra data point",
                IsChecked = true,
                GroupName = "sp1",
            };
            myRB11 = rbtnp;
            rbtnp.Checked += OnRBPressed;

            var rbtnc = new RadioButton
            {
                Name = "rb12",
                Content = "constituent variable",
                IsChecked = false,
                GroupName = "sp1",
            };
            myRB12 = rbtnc;
            rbtnc.Checked += OnRBPressed;
            // The X axis's constituent option is disabled in the same way when Nc is 0.
            if (aktiveserie.Nc == 0) myRB12.IsEnabled = false;

            var opt = new StackPanel();
            opt.Children.Add(rbtnp);
            opt.Children.Add(rbtnc);

            DockPanel.SetDock(opt, Dock.Left);
            stsp3.Children.Add(opt);

            // X selector with the same range, kept in myNUP1 and handled by the same
            // OnNUPValueChanged handler.
            var xxNUP = new NumericUpDown
            {
                Name = "xNUP",
                Minimum = 1,
                Maximum = aktiveserie.Nw,
                Interval = 1,
                Value = 1,
                Width = 100,
                Height = 30,
                Margin = new Thickness(10, 0, 5, 0),
                BorderThickness = new Thickness(1),
            };
            myNUP1 = xxNUP;
            xxNUP.ValueChanged += OnNUPValueChanged;

            DockPanel.SetDock(xxNUP, Dock.Left);
            stsp3.Children.Add(xxNUP);

            var myTB1 = new TextBox
            {
                Name = "WLNUP1",
                Width=100,
                Height=30,
                BorderThickness=new Thickness(0),
                IsReadOnly=true,
            };
            this.myTB1 = myTB1;
            // Same formula as for the Y selector. With the initial value 1, the label starts at
            // Sw.
            myTB1.Text = (aktiveserie.Sw + ((int)myNUP1.Value.Value - 1) * (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1)) + " nm";

            DockPanel.SetDock(myTB1, Dock.Left);
            stsp3.Children.Add(myTB1);
           
            var myxxOptBtn1 = new Button
            {
                Name = "samplOptBtn2",
                Content = "Plot all samples",
                Width = 145,
                Height = 40,
                Margin = new Thickness(0),
            };
            // This Plot all samples button calls OnxxGraphOptionAll, not the OnSpectraSelectAll
            // handler of the stsp2 button with the same label.
            myxxOptBtn1.Click += OnxxGraphOptionAll;

            DockPanel.SetDock(myxxOptBtn1, Dock.Left);
            stsp3.Children.Add(myxxOptBtn1);
            //*** set window elements
            Grid.SetColumn(stsa, 0);
            // The panels are attached to the grid only now, after being filled.
            Grid.SetRow(stsa, 0);
            Grid.SetRowSpan(stsa, 2);
            myGrid.Children.Add(stsa);

            Grid.SetColumn(stsp, 0);
            Grid.SetRow(stsp, 0);
            Grid.SetRowSpan(stsp, 2);
            myGrid.Children.Add(stsp);

            Grid.SetColumn(stst, 0);
            Grid.SetRow(stst, 0);
            Grid.SetRowSpan(stst, 2);
            myGrid.Children.Add(stst);

            Grid.SetColumn(stsp2, 1);
            Grid.SetRow(stsp2, 1);
            myGrid.Children.Add(stsp2);

            Grid.SetColumn(stsp3, 1);
            Grid.SetRow(stsp3, 1);
            myGrid.Children.Add(stsp3);

            // The grid becomes the tab content, and the tab is marked selected before it joins the
            // TabControl.
            item.Content = myGrid;
            item.IsSelected = true;

            // fill sample
            float o = (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1);
            // o is the spacing between adjacent data points, (Ew - Sw) / (Nw - 1), the same step
            // the selector labels use. For Sw = 400, Ew = 2500 and Nw = 1051 it is 2. Column
            // generation is switched off so the grid shows only the columns defined here.
            mySamples.AutoGenerateColumns = false;
            // The sample list is bound to the series' samples collection.
            mySamples.ItemsSource = aktiveserie.samples;

            // One constituent column per entry of constituents is appended, bound to Lab[k]
            // two-way and updated on every property change, so edits go straight into that
            // sample's Lab entry. Categorical constituents use DecimalConverter0 and a header with
            // no unit. The others use DecimalConverter with defaults[0].DecimalsResults and show
            // the unit in brackets on a second header line.
            for (int k = 0; k < aktiveserie.constituents.Count; k++)
            {
                var textColumn = new DataGridTextColumn();
                var myBinding = new System.Windows.Data.Binding("Lab[" + k.ToString() + "]");
                if (aktiveserie.constituents.ElementAt(k).Categorical) myBinding.Converter = new DecimalConverter0();
                else myBinding.Converter = new DecimalConverter(defaults[0].DecimalsResults);
                myBinding.Mode = System.Windows.Data.BindingMode.TwoWay;
                myBinding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                textColumn.Binding = myBinding; 
                if (aktiveserie.constituents.ElementAt(k).Categorical) textColumn.Header = aktiveserie.constituents.ElementAt(k).Name + "\r\n";
                else textColumn.Header = aktiveserie.constituents.ElementAt(k).Name + "\r\n[" + aktiveserie.constituents.ElementAt(k).Unit + "]";
                textColumn.Width = 80;
                textColumn.CellStyle = newCellStyle("Lab[" + k.ToString() + "]", defaults[0].DecimalsResults);
                mySamples.Columns.Add(textColumn);
                // The constituent columns are hidden when created. Constituent k stays at column
                // index 8 + k of the sample list.
                textColumn.Visibility = Visibility.Hidden;
            }
            // The data table is bound to the same samples collection as the sample list, so both
            // grids show the same sample objects.
            myTable.AutoGenerateColumns = false;
            myTable.ItemsSource = aktiveserie.samples;

            // Each constituent gets a 60 px column bound to Lab[k]. In EXPERT mode the helper's
            // flag is false, otherwise true, and all these columns use
            // defaults[0].DecimalsResults. Only non-categorical constituents get the bracketed
            // unit line in the header.
            for (int k = 0; k < aktiveserie.constituents.Count; k++) // add constituent columns
            {
                if (aktiveserie.constituents.ElementAt(k).Categorical)
                {
                    if (EXPERT) myTable.Columns.Add(AddDataGridTextColumn(aktiveserie.constituents.ElementAt(k).Name + "\r\n", 60, false, "Lab[" + k.ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    else myTable.Columns.Add(AddDataGridTextColumn(aktiveserie.constituents.ElementAt(k).Name + "\r\n", 60, true, "Lab[" + k.ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                }
                else
                {
                    if (EXPERT) myTable.Columns.Add(AddDataGridTextColumn(aktiveserie.constituents.ElementAt(k).Name + "\r\n[" + aktiveserie.constituents.ElementAt(k).Unit + "]", 60, false, "Lab[" + k.ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    else myTable.Columns.Add(AddDataGridTextColumn(aktiveserie.constituents.ElementAt(k).Name + "\r\n[" + aktiveserie.constituents.ElementAt(k).Unit + "]", 60, true, "Lab[" + k.ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                }
            }
           
            // Each spectral point gets a column bound to Spect[k], with 4 as the helper's last
            // argument and the same EXPERT rule for the flag. For Type "spectra" the header is
            // "dp" with the 1-based point number, a blank line, then the x value Sw + k·o followed
            // by xUnit. Other types show only the x value over the unit. Example: Sw = 400, o = 2
            // and xUnit "nm" give, for k = 10, "dp 11" and then "420 nm".
            for (int k = 0; k < aktiveserie.Nw; k++) // add wavenumber columns
            {
                if (EXPERT)
                {
                    // The point number in "dp" is k + 1, one higher than the zero-based Spect
                    // index it is bound to.
                    if (aktiveserie.Type=="spectra") myTable.Columns.Add(AddDataGridTextColumn("dp " + (k + 1).ToString() + "\n\n" + (aktiveserie.Sw + k * o).ToString() + " " + aktiveserie.xUnit, 60, false, "Spect[" + k.ToString() + "]", 4));
                    else myTable.Columns.Add(AddDataGridTextColumn((aktiveserie.Sw + k * o).ToString() + "\n\n" + aktiveserie.xUnit, 60, false, "Spect[" + k.ToString() + "]", 4));
                }
                else
                {
                    if (aktiveserie.Type=="spectra") myTable.Columns.Add(AddDataGridTextColumn("dp " + (k + 1).ToString() + "\n\n" + (aktiveserie.Sw + k * o).ToString() + " " + aktiveserie.xUnit, 60, true, "Spect[" + k.ToString() + "]", 4));
                    else myTable.Columns.Add(AddDataGridTextColumn((aktiveserie.Sw + k * o).ToString() + "\n\n" + aktiveserie.xUnit, 60, true, "Spect[" + k.ToString() + "]", 4));

                }
            }

            // The series is recorded in l_series and the finished tab is added to
            // TabControl_Samples.
            l_series.Add(aktiveserie);
            TabControl_Samples.Items.Add(item);
            
            // OnSamplesSelect is called last, after all controls, bindings and the new tab are in
            // place.
            OnSamplesSelect();  // fill data table and plot
        }
    }
}
