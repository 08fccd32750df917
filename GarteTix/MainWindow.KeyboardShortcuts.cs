/*
 * Routes keyboard input for the main window through one KeyDown handler that branches on the
 * pressed key. Escape, Delete and Return act on whichever list or settings panel is visible.
 * Ctrl+letter shortcuts copy and paste grid rows, unlock features, save the project, open help or
 * start an update check. Arrow keys step the score axes of the visible PLS or PCA score plots and
 * redraw them. The handler reads and writes shared window fields (stopped, EXPERT, MELSATIX,
 * D_deleted, wait, infomessage, tspect, max, min, firstx, lastx), and most branches set e.Handled
 * so the key stops routing, though several return first and leave it unhandled.
 */
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.Statistics;
using Microsoft.Win32;
using RDotNet;
using MahApps.Metro; // Version="1.6.5"
using MahApps.Metro.Controls; // Version="1.6.5"
using MahApps.Metro.Controls.Dialogs; // Version="1.6.5"
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using MigraDocCore.DocumentObjectModel;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Wpf;
using ClosedXML.Excel;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using System.Management;

using MathNet.Numerics.Optimization;
using System.Speech.Synthesis;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// nS: New Serie
    /// nM: New ModelSet
    /// nSP: New Samples
    /// 
    /// ################
    /// TERMS START
    /// CAL: Calibration / Kalibration
    /// CALE: Calibrate / Kalibrieren
    /// "Model" refers to a calibration model which is saved as xml or a table in the database
    /// "Serie" refers to a table in the database which contains the reference values of the samples
    /// "ModelSet" refers to a table in the database which contains the spectra of the samples
    /// ModelSelected: the model which is highlighted in the all models list myProjectSeries
    /// newModelSelected: recently calculated model in the confirm model screen
    /// TERMS END
    /// ################
    /// </summary>

    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Keys are tested in a fixed order, and the arrow-key plot navigation sits in the final
        /// else, so it runs only when no earlier key matched. Each Ctrl shortcut tests the Control
        /// bit with a mask, so Ctrl+Shift or Ctrl+Alt with the same letter also triggers it.
        /// </summary>
        private void HandleKeyDownEvent(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape only sets the shared stopped field and does not mark the event handled, so
            // the key still reaches the focused control.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                stopped = true;
            }
            else if (e.Key == System.Windows.Input.Key.Delete)
            {
                // The first list that is visible and whose current item has the expected type
                // wins, so the order of these tests decides what Delete removes when several
                // panels are shown. myProjectSeries is the only list here used without a null
                // test.
                if ((myProjectSeries.Visibility == System.Windows.Visibility.Visible) && (myProjectSeries.CurrentItem is Serie)) //metadata
                {
                    OnSerieRemove();
                }
                else if ((this.myProjectModelSets != null) && (myProjectModelSets.Visibility == System.Windows.Visibility.Visible) && (myProjectModelSets.CurrentItem is ModelSet)) //metadata
                {
                    OnModelSetRemove();
                }
                else if ((this.myProjectModels != null) && (myProjectModels.Visibility == System.Windows.Visibility.Visible) && (myProjectModels.CurrentItem is PLSModel)) //metadata
                {
                    OnPLSModelRemove();
                }
                else if ((this.myProjectMLRs != null) && (myProjectMLRs.Visibility == System.Windows.Visibility.Visible) && (myProjectMLRs.CurrentItem is MLRModel)) //metadata
                {
                    OnMLRModelRemove();
                }
                else if ((this.myProjectLOCALs != null) && (myProjectLOCALs.Visibility == System.Windows.Visibility.Visible) && (myProjectLOCALs.CurrentItem is LOCALModel)) //metadata
                {
                    OnLOCALModelRemove();
                }
                else if ((this.myProjectSVMs != null) && (myProjectSVMs.Visibility == System.Windows.Visibility.Visible) && (myProjectSVMs.CurrentItem is SVMModel)) //metadata
                {
                    OnSVMModelRemove();
                }
                else if ((this.myProjectANNs != null) && (myProjectANNs.Visibility == System.Windows.Visibility.Visible) && (myProjectANNs.CurrentItem is ANNModel)) //metadata
                {
                    OnANNModelRemove();
                }
                else if ((this.myProjectCalcs != null) && (myProjectCalcs.Visibility == System.Windows.Visibility.Visible) && (myProjectCalcs.CurrentItem is CalcModel)) //metadata
                {
                    OnCalcModelRemove();
                }
                else if ((this.myProjectPCAs != null) && (myProjectPCAs.Visibility == System.Windows.Visibility.Visible) && (myProjectPCAs.CurrentItem is PCAModel)) //metadata
                {
                    OnPCAModelRemove();
                }
                else if ((this.myProjectDAs != null) && (myProjectDAs.Visibility == System.Windows.Visibility.Visible) && (myProjectDAs.CurrentItem is DAModel)) //metadata
                {
                    OnDAModelRemove();
                }
                else if ((this.myProjectTMs != null) && (myProjectTMs.Visibility == System.Windows.Visibility.Visible) && (myProjectTMs.CurrentItem is TModel)) //metadata
                {
                    OnTModelRemove();
                }
                else if ((this.mySampleData != null) && (this.mySampleData.Visibility == System.Windows.Visibility.Visible) && (myProjectSeries.CurrentItem is Serie)) //Metadata / Supervised.
                {
                    // This test reads the current item of myProjectSeries, not of mySampleData, so
                    // samples are removed only while a Serie is current in the series list.
                    OnSamplesRemove(0);
                }
                else if ((this.myModelData != null) && (this.myModelData.Visibility == System.Windows.Visibility.Visible) && (myModelData.CurrentItem is PLSModel))
                {
                    OnModelsDelete();
                }
                else if ((this.myNewPLSModelData != null) && (this.myNewPLSModelData.Visibility == System.Windows.Visibility.Visible) && (myNewPLSModelData.CurrentItem is PLSModel))
                {
                    OnModelsDelete();
                }
                else if ((this.mySampleData != null) && (this.mySampleData.Visibility == System.Windows.Visibility.Visible))
                {
                    // Sample data is visible but no Serie is current, so Delete is passed on
                    // unhandled and the focused control can still use it.
                    return;
                }
                // Every other Delete is marked handled, including one where no branch above
                // matched and nothing was removed.
                e.Handled = true;
                return;
            }
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                // Return is acted on only while the program settings panel is visible; otherwise
                // it falls through unhandled.
                if (this.myProgramSettings.Visibility == System.Windows.Visibility.Visible)
                {             
                    // Focus() moves keyboard focus to the license field and returns whether that
                    // worked. The license is set only on success, and the event is handled only
                    // then.
                    if (program_lic.Focus())
                    {
                        OnSetLicense2();
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (e.Key == System.Windows.Input.Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Ctrl+A is handled only for a DataGrid. A PlotView source falls through to the
                // end of the method with the event unhandled, and any other source returns at
                // once.
                if (e.Source is DataGrid)
                {

                    if ((e.Source as DataGrid).SelectionMode != DataGridSelectionMode.Single) //No select all for "Real-time measurements" PCA.
                        (e.Source as DataGrid).SelectAll();
                    // The event is marked handled even for a single-selection grid that was not
                    // selected, so the default Ctrl+A does not run there either.
                    e.Handled = true;
                    return;
                }
                else if (e.Source is PlotView)
                {
                }
                else
                    return;
            }
            else if ((e.Key == System.Windows.Input.Key.C) && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // Ctrl+C from a source that is not a DataGrid does nothing and leaves the event
                // unhandled.
                if (e.Source is DataGrid)
                {

                    try
                    {
                        System.Windows.Clipboard.SetDataObject(""); //Get rid of any data in the clipboard such as file names from windows explorer
                        // For the grid named Table the handler only shows a hint. It returns
                        // before e.Handled is set, and the clipboard has already been cleared by
                        // the line above.
                        if ((e.Source as DataGrid).Name == "Table")
                        {
                            OnInformation("Use context menu and 'save samples to new file' to export to Excel file format.");
                            return;
                        }
                        if ((e.Source as DataGrid).SelectedItems != null)
                        {
                            // The text is tab-free unless separator is a tab: fields are joined by
                            // the shared separator field, and each row, the header included, ends
                            // with a bare newline.
                            string clipboard = "";
                            bool any = false; //Anything selected?
                            // The header row is built from the visible columns only, in their
                            // Columns collection order. A null header still takes one cell (a
                            // space), so the header keeps one cell per visible column.
                            foreach (DataGridColumn column in (e.Source as DataGrid).Columns)
                            {
                                if (column.Visibility == System.Windows.Visibility.Visible)
                                {
                                    if (column.Header == null)
                                        clipboard += " " + separator;
                                    else
                                        clipboard += column.Header.ToString().Replace("\r\n", " ").Replace("\n", " ") + separator;   //replace the header description \n and \r\n
                                }
                            }
                            clipboard += "\n";
                            // Each selected item is written by type. The PCASample and ValSample
                            // branches also need a matching grid name, and the first matching test
                            // wins, so a PCASample in a grid with another name is tried against
                            // the later type tests.
                            foreach (object o in (e.Source as DataGrid).SelectedItems)
                            {
                                // Example row: Position 3, Select True, Name S3 and so on, each
                                // followed by separator, with nName last and no separator after it
                                // before the newline.
                                if (o is PCASample && (e.Source as DataGrid).Name == "myNewPLSModelList") //MPLS / SVM test scores
                                {
                                    any = true;
                                    clipboard += (o as PCASample).Position.ToString() + separator;
                                    clipboard += (o as PCASample).Select.ToString() + separator;
                                    clipboard += (o as PCASample).Name + separator;
                                    clipboard += (o as PCASample).Lab.ToString() + separator;
                                    clipboard += (o as PCASample).Pre.ToString() + separator;
                                    clipboard += (o as PCASample).Diff.ToString() + separator;
                                    clipboard += (o as PCASample).t.ToString() + separator;
                                    clipboard += (o as PCASample).Hvalue.ToString() + separator;
                                    clipboard += (o as PCASample).nHvalue.ToString() + separator;
                                    clipboard += (o as PCASample).T2.ToString() + separator;
                                    clipboard += (o as PCASample).L.ToString() + separator;
                                    clipboard += (o as PCASample).nName;//Paste "Neighbor (row, distance)":
                                    clipboard += "\n";
                                }
                                else if (o is PCASample && (e.Source as DataGrid).Name == "myNewMLRModelList") //MPLS / SVM test scores
                                {
                                    any = true;
                                    clipboard += (o as PCASample).Position.ToString() + separator;
                                    clipboard += (o as PCASample).Select.ToString() + separator;
                                    clipboard += (o as PCASample).Name + separator;
                                    clipboard += (o as PCASample).Lab.ToString() + separator;
                                    clipboard += (o as PCASample).Pre.ToString() + separator;
                                    clipboard += (o as PCASample).Diff.ToString() + separator;
                                    clipboard += (o as PCASample).t.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else if (o is PCASample && (e.Source as DataGrid).Name == "myNewPCAModelList") //PCA scores
                                {
                                    any = true;
                                    clipboard += (o as PCASample).Position.ToString() + separator;
                                    clipboard += (o as PCASample).Select.ToString() + separator;
                                    clipboard += (o as PCASample).Name + separator;
                                    clipboard += (o as PCASample).Hvalue.ToString() + separator;
                                    clipboard += (o as PCASample).nHvalue.ToString() + separator;
                                    clipboard += (o as PCASample).T2.ToString() + separator;
                                    clipboard += (o as PCASample).L.ToString() + separator;
                                    clipboard += (o as PCASample).nName; //Paste "Neighbor (row, distance)":
                                    clipboard += "\n";
                                }
                                else if (o is PCASample && (e.Source as DataGrid).Name == "myNewSVMData")
                                {
                                    //case: prediction of classification data
                                    any = true;
                                    clipboard += (o as PCASample).Position.ToString() + separator;
                                    clipboard += (o as PCASample).Select.ToString() + separator;
                                    clipboard += (o as PCASample).Name + separator;
                                    clipboard += (o as PCASample).Lab.ToString() + separator;
                                    clipboard += (o as PCASample).Pre.ToString() + separator;
                                    clipboard += (o as PCASample).Diff.ToString() + separator;
                                    clipboard += (o as PCASample).t.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else if (o is ValSample && (e.Source as DataGrid).Name == "myNewLOCALModelList") //local data (neighbor samples)
                                {
                                    any = true;
                                    clipboard += (o as ValSample).Position.ToString() + separator;
                                    clipboard += (o as PCASample).Select.ToString() + separator;
                                    clipboard += (o as PCASample).Name + separator;
                                    clipboard += (o as ValSample).Lab.ToString() + separator;
                                    clipboard += (o as ValSample).NIRS.ToString() + separator;
                                    clipboard += (o as ValSample).Diff.ToString() + separator;
                                    clipboard += (o as ValSample).t.ToString() + separator;
                                    clipboard += (o as ValSample).Sd.ToString() + separator;
                                    clipboard += (o as ValSample).nH.ToString() + separator;
                                    clipboard += (o as ValSample).T2.ToString() + separator;
                                    clipboard += (o as ValSample).L.ToString() + separator;
                                    clipboard += (o as ValSample).Neighbor; //Paste "Neighbor (row, distance)":
                                    clipboard += "\n";
                                }
                                else if (o is Sample)
                                {
                                    // Selected, Position and Name are always written. The optional
                                    // fields depend on fixed column positions 3 to 7, so the grid
                                    // must have at least eight columns; otherwise the index throws
                                    // and the catch block below logs it.
                                    any = true;
                                    clipboard += (o as Sample).Selected.ToString() + separator;
                                    clipboard += (o as Sample).Position.ToString() + separator;
                                    clipboard += (o as Sample).Name + separator;
                                    // Each optional field is written only when its column is
                                    // visible, so the data cells line up with the header row,
                                    // which also skipped hidden columns.
                                    if ((e.Source as DataGrid).Columns[3].Visibility == System.Windows.Visibility.Visible)
                                        clipboard += (o as Sample).Deleted.ToString() + separator;
                                    if ((e.Source as DataGrid).Columns[4].Visibility == System.Windows.Visibility.Visible)
                                        clipboard += (o as Sample).Datetime.ToString() + separator;
                                    if ((e.Source as DataGrid).Columns[5].Visibility == System.Windows.Visibility.Visible)
                                        clipboard += (o as Sample).Code + separator;
                                    if ((e.Source as DataGrid).Columns[6].Visibility == System.Windows.Visibility.Visible)
                                        clipboard += (o as Sample).Sn + separator;
                                    if ((e.Source as DataGrid).Columns[7].Visibility == System.Windows.Visibility.Visible)
                                        clipboard += (o as Sample).Id.Replace(separator, "_") + separator;
                                    // Column 8 stands for all lab values: when it exists and is
                                    // visible, every entry of Lab is written as its own cell.
                                    // Example: Lab with 3 values adds 3 cells.
                                    if ((e.Source as DataGrid).Columns.Count > 8 && (e.Source as DataGrid).Columns[8].Visibility == System.Windows.Visibility.Visible)
                                        for (int x = 0; x < (o as Sample).Lab.Length; x++)
                                            clipboard += (o as Sample).Lab.ElementAt(x).ToString() + separator; //Paste Label Data in columns

                                    // Separators inside Id are replaced by underscores so that an
                                    // Id cannot split into extra cells; the other text fields are
                                    // copied as they are.
                                    clipboard += "\n";
                                }
                                else if (o is Serie)
                                {
                                    // Serie rows list name, description, group, Mn, Ns and Nc;
                                    // ModelSet rows below have the same fields without Ns.
                                    any = true;
                                    clipboard += (o as Serie).Name + separator;
                                    clipboard += (o as Serie).Description + separator;
                                    clipboard += (o as Serie).Group + separator;
                                    clipboard += (o as Serie).Mn + separator;
                                    clipboard += (o as Serie).Ns.ToString() + separator;
                                    clipboard += (o as Serie).Nc.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else if (o is ModelSet)
                                {
                                    any = true;
                                    clipboard += (o as ModelSet).Name + separator;
                                    clipboard += (o as ModelSet).Description + separator;
                                    clipboard += (o as ModelSet).Group + separator;
                                    clipboard += (o as ModelSet).Mn + separator;
                                    clipboard += (o as ModelSet).Nc.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else if (o is PLSModel)
                                {
                                    // PLS, local and MLR model rows below share one layout: name,
                                    // description, group, Mn and Ns.
                                    any = true;
                                    clipboard += (o as PLSModel).Name + separator;
                                    clipboard += (o as PLSModel).Description + separator;
                                    clipboard += (o as PLSModel).Group + separator;
                                    clipboard += (o as PLSModel).Mn + separator;
                                    clipboard += (o as PLSModel).Ns.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else if (o is LOCALModel)
                                {
                                    any = true;
                                    clipboard += (o as LOCALModel).Name + separator;
                                    clipboard += (o as LOCALModel).Description + separator;
                                    clipboard += (o as LOCALModel).Group + separator;
                                    clipboard += (o as LOCALModel).Mn + separator;
                                    clipboard += (o as LOCALModel).Ns.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else if (o is MLRModel)
                                {
                                    any = true;
                                    clipboard += (o as MLRModel).Name + separator;
                                    clipboard += (o as MLRModel).Description + separator;
                                    clipboard += (o as MLRModel).Group + separator;
                                    clipboard += (o as MLRModel).Mn + separator;
                                    clipboard += (o as MLRModel).Ns.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else  if (o is MLRTerm)
                                {
                                    // MLR term rows copy Fac, B, Wl, Dp and F in that order.
                                    any = true;
                                    clipboard += (o as MLRTerm).Fac.ToString() + separator;
                                    clipboard += (o as MLRTerm).B.ToString() + separator;
                                    clipboard += (o as MLRTerm).Wl.ToString() + separator;
                                    clipboard += (o as MLRTerm).Dp.ToString() + separator;
                                    clipboard += (o as MLRTerm).F.ToString() + separator;
                                    clipboard += "\n";
                                }
                                else if (o is string[])
                                {
                                    // Plain string arrays are copied cell by cell, each cell
                                    // followed by the separator.
                                    any = true;
                                    for (int x = 0; x < (o as string[]).Length; x++)
                                        clipboard += (o as string[])[x] + separator;
                                    clipboard += "\n";
                                }
                            }
                            // The clipboard is filled only if at least one selected item matched a
                            // type above; otherwise the header text built so far is dropped.
                            if (any)
                            {
                                System.Windows.Clipboard.SetDataObject(clipboard);
                                OnInformation("Data copied to clipboard.");
                            }
                            else if ((e.Source as DataGrid).Name == "myPredictionData")
                            {
                                (e.Source as DataGrid).SelectAll();
                                // With no matching rows, the grid named myPredictionData selects
                                // all of its rows and hands saving to OnPredictionSave(0) instead
                                // of copying.
                                OnPredictionSave(0);
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Any exception while copying is written to the error log instead of being
                        // shown. The event is still marked handled below.
                        string str = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                        WriteErrorLog(str);
                    }
                    e.Handled = true;
                }
            }
            else if ((e.Key == System.Windows.Input.Key.D) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // Ctrl+D clears the selection of every series in the visible spectra plot and sets
                // D_deleted. It returns without marking the event handled, and it also returns
                // when the plot is not visible.
                if ((this.mySpectraData != null) && mySpectraData.Visibility == System.Windows.Visibility.Visible)
                {
                    for (int i = 0; i < mySpectraData.Model.Series.Count; i++)
                        (mySpectraData.Model.Series.ElementAt(i)).Unselect();
                    D_deleted = true;
                }
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.E) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // Ctrl+E turns on EXPERT and makes the ssMn and ssNc fields editable. Nothing here
                // turns expert mode off again.
                EXPERT = true;
                ssMn.IsReadOnly = false;
                ssNc.IsReadOnly = false;
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.I) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // OnInfoAsync is called without waiting for it, so the handler marks the key
                // handled and returns at once.
                OnInfoAsync();
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.F) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {                    
                // Ctrl+F and Ctrl+T below act only when MELSATIX is set, which this handler does
                // with Ctrl+P. Both keys are marked handled either way.
                if (MELSATIX) OnFindPeakPosition();
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.H) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                OnHelp(null, null);
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.R) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // Project repair needs EXPERT, set with Ctrl+E or Ctrl+P; without it Ctrl+R is
                // swallowed and does nothing.
                if (EXPERT)
                {
                    OnProjectRepair();                       
                }
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.P) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // Ctrl+P sets both EXPERT and MELSATIX and unlocks the same fields as Ctrl+E, plus
                // the TModelSpecials controls.
                EXPERT = true;
                MELSATIX = true;
                ssMn.IsReadOnly = false;
                ssNc.IsReadOnly = false;
                TModelSpecials.IsEnabled = true;
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.S) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                // Ctrl+S saves the project with the argument false and always marks the key
                // handled.
                OnProjectSave(false);
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.T) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                if (MELSATIX) OnTest(null,null);
                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.U) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                //update alligator
                WaitGrid.Visibility = System.Windows.Visibility.Visible;
                // The wait overlay is shown on the UI thread before the worker starts and is
                // hidden again in RunWorkerCompleted.
                giftext.Text = "Check for an update ...";

                // wait stays true for the whole update check and is cleared only in the completion
                // handler.
                wait = true;
                Console.Out.WriteLine("start");
                // infomessage is cleared first, so the completion handler shows only a message
                // produced during this run.
                infomessage = "";
                // The worker is created on the UI thread. DoWork runs AutoUpdateFkt(0) off that
                // thread, while RunWorkerCompleted is raised back on the UI thread, which makes
                // touching WaitGrid there possible.
                BackgroundWorker worker1 = new BackgroundWorker();
                worker1.WorkerReportsProgress = true;
                worker1.DoWork += (object o, DoWorkEventArgs args1) =>
                {
                    AutoUpdateFkt(0);
                };

                // Progress reporting is enabled, but this handler does nothing with the reports.
                worker1.ProgressChanged += (object o, ProgressChangedEventArgs args1) =>
                {

                };

                worker1.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args1) =>
                {
                    // A message of one character or less is treated as no message and is not
                    // shown.
                    if (infomessage.Length > 1)
                        OnInformation(infomessage);
                    wait = false;
                    Console.Out.WriteLine("done");
                    WaitGrid.Visibility = System.Windows.Visibility.Hidden;
                };
                // The worker starts and the handler returns at once, so the window stays
                // responsive while the check runs.
                worker1.RunWorkerAsync();

                e.Handled = true;
                return;
            }
            else if ((e.Key == System.Windows.Input.Key.V) && ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                //paste sample names, codes or descriptions from clipboard
                if (e.Source is DataGrid)
                {
                    try
                    {
                        // Pasting works only in the Samples grid with exactly one selected row.
                        // That row is the first one overwritten, and the following rows take the
                        // next lines.
                        if ((e.Source as DataGrid).Name == "Samples" && (e.Source as DataGrid).SelectedItems.Count == 1)
                        {
                            string smplnames = System.Windows.Clipboard.GetText();
                            // The trailing CR+LF is removed so that the split does not yield an
                            // empty last entry. Example: "A\r\nB\r\n" becomes "A\r\nB", and after
                            // removing \r and splitting on \n gives ["A", "B"].
                            if (smplnames.EndsWith("\r\n"))
                            smplnames = smplnames.Substring(0, smplnames.Length - 2); //delete last cr + lf
                            string[] sampleNames = smplnames.Replace("\r", "").Split('\n');
                            int firstrow = (e.Source as DataGrid).SelectedIndex;
                            // The target column is read from mySampleData's current cell, not from
                            // e.Source. The display index picks the field: 2 is Name, 5 is Code, 6
                            // is Sn (only with MELSATIX), and 7 is Id.
                            int columnn = mySampleData.CurrentCell.Column.DisplayIndex;
                            // Every pasted line needs a row from the selected one downward.
                            // Example: 10 rows, first row 8 and 3 lines need 8 + 3 = 11 rows,
                            // which is more than 10, so the error below is shown and nothing
                            // changes.
                            if ((e.Source as DataGrid).Items.Count >= firstrow + sampleNames.Length)
                            {
                                for (int count = 0; count < sampleNames.Length; count++)
                                {
                                    // Rows are taken from the grid's Items in view order, so a
                                    // sorted grid fills the rows as shown on screen.
                                    Sample s = (e.Source as DataGrid).Items.GetItemAt(firstrow + count) as Sample;
                                    if (columnn == 7)
                                        s.Id = sampleNames[count];
                                    else if (MELSATIX && columnn == 6)
                                        s.Sn = sampleNames[count];
                                    else if (columnn == 5)
                                        s.Code= sampleNames[count];
                                    else if (columnn == 2)
                                        s.Name = sampleNames[count];
                                    else
                                    {
                                        // Because the column is fixed for the whole loop, an
                                        // unsupported column fails on the first line, before any
                                        // sample is changed.
                                        OnWarning("You need to mark / click the cell in either column 'Name', 'Code' or 'Description'.");
                                        e.Handled = true;
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // No sample is changed when the paste would run past the last row.
                                OnError("Too few samples to substitute the next " + sampleNames.Length + " sample names, codes or descriptions.");
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        string str = ex1.Message + "\n\n" + ex1.StackTrace.ToString();
                        WriteErrorLog(str);
                    }
                    // Exceptions while pasting are only logged, and the key is marked handled in
                    // every DataGrid case, so the default paste never runs there.
                    e.Handled = true;
                }
            }
            else
            {
                // The 2D PLS score plot is checked before the 3D one, so the 3D branch is reached
                // only when myNMPLS2D is null.
                if (myNMPLS2D != null && myNewPLSModelGrid.Visibility == System.Windows.Visibility.Visible)
                {
                    if (e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right) //switch 2D scores with the keyboard
                    {
                        // The shared plotting range fields max, min, firstx and lastx are reset to
                        // these defaults before the points are rebuilt.
                        max = -100000f;
                        min = 100000f;
                        firstx = -3; lastx = 3; //defaults
                        // Nothing is redrawn when no model row is selected, but the arrow key is
                        // still marked handled.
                        int index1 = myNewPLSModelData.SelectedIndex;
                        if (index1 >= 0)
                        {
                            tspect = new float[newPLSModels.ElementAt(index1).Ns, 2];
                            // Left and Right step the factor on the x axis, Up and Down the factor
                            // on the y axis. Only the upward steps are capped at the model's
                            // factor count.
                            if (e.Key == System.Windows.Input.Key.Left)
                                myNMPLS2Dbelown.Value--;
                            else if (e.Key == System.Windows.Input.Key.Right)
                            {
                                // Example: with 5 factors and the x axis at 5, Right leaves it at
                                // 5.
                                if (myNMPLS2Dbelown.Value < newPLSModels.ElementAt(index1).factors.Count)
                                    myNMPLS2Dbelown.Value++;
                            }
                            else if (e.Key == System.Windows.Input.Key.Up)
                            {
                                if (myNMPLS2Dleftn.Value < newPLSModels.ElementAt(index1).factors.Count)
                                    myNMPLS2Dleftn.Value++;
                            }
                            else if (e.Key == System.Windows.Input.Key.Down)
                                myNMPLS2Dleftn.Value--;
                            for (int count = 0; count < newPLSModels.ElementAt(index1).Ns; count++)
                            {
                                // The numeric controls are 1-based, hence the -1 when picking a
                                // factor. Each score is divided by the square root of its factor's
                                // PLSSS. Example: score 4 with PLSSS 16 plots at 1.
                                tspect[count, 0] = (float)(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).Scores.ElementAt(count) / Math.Sqrt(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).PLSSS));
                                tspect[count, 1] = (float)(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).Scores.ElementAt(count) / Math.Sqrt(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).PLSSS));
                            }

                            ObservableCollection<PCASample> tx = new ObservableCollection<PCASample>(); //more efficient OC

                            // A PCASample is built for each of the Ns samples, and every point is
                            // marked selected.
                            for (int count = 0; count < newPLSModels.ElementAt(index1).Ns; count++)
                            {
                                PCASample p = new PCASample();
                                p.Position = count + 1;
                                double hvalue = 0;
                                // Hvalue is the mean over the model's first Factor factors of
                                // score squared divided by PLSSS. Example: Factor 2, scores 2 and
                                // 3, PLSSS 4 and 9 give (1 + 1) / 2 = 1.
                                for (int f = 0; f < newPLSModels.ElementAt(index1).Factor; f++)
                                    hvalue = hvalue + newPLSModels.ElementAt(index1).factors.ElementAt(f).Scores.ElementAt(count) * newPLSModels.ElementAt(index1).factors.ElementAt(f).Scores.ElementAt(count) / newPLSModels.ElementAt(index1).factors.ElementAt(f).PLSSS;
                                p.Hvalue = hvalue / newPLSModels.ElementAt(index1).Factor;
                                p.Name = newPLSModels.ElementAt(index1).samples.ElementAt(count).Name;
                                p.Lab = newPLSModels.ElementAt(index1).samples.ElementAt(count).Lab;
                                // Every point takes Labs from the first sample, while Name and Lab
                                // come from its own sample.
                                p.Labs = newPLSModels.ElementAt(index1).samples.ElementAt(0).Labs;

                                // X and Y use the same scaling as tspect above, so the plotted
                                // points match the filled array.
                                p.X = (float)(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).Scores.ElementAt(count) / Math.Sqrt(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).PLSSS));
                                p.Y = (float)(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).Scores.ElementAt(count) / Math.Sqrt(newPLSModels.ElementAt(index1).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).PLSSS));

                                p.Select = true;
                                tx.Add(p);
                            }
                            // The 2D canvas is redrawn with the new points after the axis numbers
                            // have been changed.
                            Paint2DOnCanvas(myNMPLS2D, tx);
                        }
                        e.Handled = true;
                    }
                }
                else if (canvasOn3D != null && myNewPLSModelGrid.Visibility == System.Windows.Visibility.Visible)
                {
                    // In 3D only Up and Down are handled, and they move all three axes together;
                    // Left and Right pass through unhandled.
                    if (e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down) //switch 3D scores with the keyboard
                    {
                        int index1 = myNewPLSModelData.SelectedIndex;
                        if (index1 >= 0)
                        {
                            if (e.Key == System.Windows.Input.Key.Up)
                            {
                                // Each axis is raised on its own and only while it is below the
                                // factor count, so axes already at the top stay there while the
                                // others still rise.
                                if (myNMPLS3Dx.Value < newPLSModels.ElementAt(index1).factors.Count)
                                    myNMPLS3Dx.Value++;

                                if (myNMPLS3Dy.Value < newPLSModels.ElementAt(index1).factors.Count)
                                    myNMPLS3Dy.Value++;

                                if (myNMPLS3Dz.Value < newPLSModels.ElementAt(index1).factors.Count)
                                    myNMPLS3Dz.Value++;
                            }
                            else if (e.Key == System.Windows.Input.Key.Down)
                            {
                                // Down lowers all three axes by one with no lower check in this
                                // code.
                                myNMPLS3Dx.Value--;
                                myNMPLS3Dy.Value--;
                                myNMPLS3Dz.Value--;
                            }
                        }
                        e.Handled = true;
                    }
                }
                else if (myNMPCA2D != null && myNewPCAModelGrid.Visibility == System.Windows.Visibility.Visible)
                {
                    // The PCA plot branch is reached only when neither PLS branch applied, which
                    // needs the PLS grid hidden or both PLS plots null.
                    if (e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right) //switch 2D scores with the keyboard
                    {
                        int count2 = 0;
                        int fct = 0;
                        max = -100000f;
                        min = 100000f;
                        firstx = -3; lastx = 3;
                        // The points come from the first entry of newPCAModels when it has
                        // samples; otherwise from mdl and spc. With neither, an error is shown and
                        // the method returns with the key unhandled.
                        if (newPCAModels != null && newPCAModels.Count > 0 && newPCAModels.ElementAt(0).Ns > 0) //attention it is possible that newpcamodels are selected but the model doesnt belong the current spectra
                        {
                            count2 = newPCAModels.ElementAt(0).Ns;
                            fct = newPCAModels.ElementAt(0).factors.Count;
                        }
                        else if (mdl != null && spc.ns > 0)
                        {
                            // In the fallback, the number of points is spc.ns and the upper limit
                            // for both axes is mdl.pcafactor.
                            count2 = spc.ns;
                            fct = mdl.pcafactor;
                        }
                        else
                        {
                            OnError("Error displaying PCA scores");
                            return;
                        }
                        // tspect is sized from the chosen source, one row per sample and two
                        // columns for x and y.
                        tspect = new float[count2, 2];
                        // The same axis stepping as in the PLS plot applies, capped here at fct
                        // instead of the model's factor count.
                        if (e.Key == System.Windows.Input.Key.Left)
                            myNMPCA2Dbelown.Value--;
                        else if (e.Key == System.Windows.Input.Key.Right)
                        {
                            if (myNMPCA2Dbelown.Value < fct)
                                myNMPCA2Dbelown.Value++;
                        }
                        else if (e.Key == System.Windows.Input.Key.Up)
                        {
                            if (myNMPCA2Dleftn.Value < fct)
                                myNMPCA2Dleftn.Value++;
                        }
                        else if (e.Key == System.Windows.Input.Key.Down)
                            myNMPCA2Dleftn.Value--;
                        for (int count = 0; count < count2; count++)
                        {
                            if (newPCAModels != null && newPCAModels.Count > 0 && newPCAModels.ElementAt(0).Ns > 0) //attention it is possible that newpcamodels are selected but the model doesnt belong the current spectra
                            {
                                // PCA scores are plotted as they are, without the PLSSS scaling
                                // used for PLS.
                                tspect[count, 0] = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dbelown.Value - 1).Scores.ElementAt(count));
                                tspect[count, 1] = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dleftn.Value - 1).Scores.ElementAt(count));
                            }
                            else if (mdl != null && spc.ns > 0)
                            {
                                // The fallback reads mdl.scores by [sample, factor - 1], with the
                                // factor again 1-based in the controls.
                                tspect[count, 0] = (float)(mdl.scores[count, (int)myNMPCA2Dbelown.Value - 1]);
                                tspect[count, 1] = (float)(mdl.scores[count, (int)myNMPCA2Dleftn.Value - 1]);
                            }
                        }

                        // The Hvalue sum uses the factor selected in myNewPCAModelData and reads
                        // newPCAModels[0], so it is computed only when that model supplies the
                        // points.
                        PCAFactor p1f = (PCAFactor)myNewPCAModelData.SelectedItem;
                        ObservableCollection<PCASample> tx = new ObservableCollection<PCASample>(); //more efficient OC
                        for (int count = 0; count < count2; count++)
                        {
                            PCASample p = new PCASample();
                            p.Position = count + 1;
                            p.Position = count + 1;
                            if (newPCAModels != null && newPCAModels.Count > 0 && newPCAModels.ElementAt(0).Ns > 0) //attention it is possible that newpcamodels are selected but the model doesnt belong the current spectra
                            {
                                double hvalue = 0;
                                // Example: with the selected factor count 2 and scores 1 and 3,
                                // Hvalue is (1 + 9) / 2 = 5; unlike PLS, the squares are not
                                // divided by a sum of squares.
                                for (int f = 0; f < p1f.Factor; f++)
                                    hvalue = hvalue + newPCAModels.ElementAt(0).factors.ElementAt(f).Scores.ElementAt(count) * newPCAModels.ElementAt(0).factors.ElementAt(f).Scores.ElementAt(count);
                                p.Hvalue = hvalue / p1f.Factor;
                                p.Name = newPCAModels.ElementAt(0).samples.ElementAt(count).Name;
                                p.Labs = newPCAModels.ElementAt(0).samples.ElementAt(count).Labs;
                                p.X = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dbelown.Value - 1).Scores.ElementAt(count));
                                p.Y = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dleftn.Value - 1).Scores.ElementAt(count));
                            }
                            else if (mdl != null && spc.ns > 0)
                            {
                                // Fallback points have no model samples, so they are named by
                                // their 1-based row number and get no Hvalue or Labs.
                                p.Name = (count + 1).ToString();
                                p.X = (float)(mdl.scores[count, (int)myNMPCA2Dbelown.Value - 1]);
                                p.Y = (float)(mdl.scores[count, (int)myNMPCA2Dleftn.Value - 1]);
                            }
                            p.Select = true;
                            tx.Add(p);
                        }
                        // The PCA canvas is redrawn and the arrow key marked handled; other keys
                        // in this branch fall through unhandled.
                        Paint2DOnCanvas(myNMPCA2D, tx);
                        e.Handled = true;
                    }
                }
            }

        }
    }
}
