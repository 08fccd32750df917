/*
 * Drives the screen side of an MLR calibration run. OnProgressChanged gets each ReportProgress
 * call from the background worker on the UI thread: positive values are treated as percentages,
 * and zero and negative values are command codes that show results, open fields for entering
 * terms, or show messages, mostly built from window.woutput and fields of the run. The worker
 * waits on window.wait, and most codes clear it once their screen step is done. Terms the user
 * enters collect in termRows and are shown in myDGBlock through ShowRows. OnWorkerCompleted then
 * resets the screen in one of three ways: for a cancelled run, for a scripted run, or for a
 * finished one.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using MahApps.Metro;
using MahApps.Metro.Controls;
using System.Data.SQLite;
using System.Linq;
using Accord.Math;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics;
using Accord.Math.Optimization;
using Path = System.IO.Path;
using Accord.MachineLearning;
using Accord.Statistics.Visualizations;
using System.Windows.Documents;
using System.Xml.Serialization;
using MathNet.Numerics.IntegralTransforms;
using System.Windows.Shell;
using Vector = Accord.Math.Vector;
using System.IO.Compression;
using Newtonsoft.Json;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private sealed partial class MLRCalibrationRun
        {
            /// <summary>
            /// Runs on the UI thread for each ReportProgress call. Negative percentages are command
            /// codes from the worker rather than progress. Most cases end by clearing window.wait,
            /// which releases the worker waiting on that flag; cases -103, -101, -111 and -11 leave
            /// it set, and so does -113 on text that does not parse, so the worker keeps waiting
            /// until a later action clears it.
            /// </summary>
            internal void OnProgressChanged(object sender, ProgressChangedEventArgs args)
            {
                int progress = args.ProgressPercentage;
                // Every report, including a plain percentage, sets the output area to a fixed
                // 550-unit left column and gives the rest of the width to the right column.
                window.ROGc1.Width = new GridLength(550d);
                window.ROGc2.Width = new GridLength(1d, GridUnitType.Star);

                switch (progress)
                {
                    case -1000:
                        // The error text comes from window.woutput, so that text must be in place
                        // before this code is reported.
                        window.OnError(window.woutput);
                        window.wait = false;
                        break;

                    case -113:
                        // Text that does not parse marks the field salmon and leaves window.wait set.
                        // The b0 row replaces everything in termRows, so it is always the first row.
                        double parsedB0;
                        if (!double.TryParse(window.myTextBox2.Text, out parsedB0))
                        {
                            window.OnError("Data entered is meaningless.");
                            window.myTextBox2.Background = Brushes.Salmon;
                            break;
                        }
                        window.myTextBox2.Background = Brushes.White;
                        b0 = parsedB0;
                        termRows.Clear();
                        termRows.Add(new string[] { window.const_name, "b0", "", "", b0.ToString("0.000"), "" });
                        ShowRows(termRows);
                        window.myTextBox2.Text = "";
                        window.wait = false;
                        break;

                    case -111:
                        // The focus and button states for b0 entry are set here, but window.wait
                        // stays set. The worker then waits until case -113 takes a b0 value that
                        // parses.
                        window.myTextBox2.Focus();
                        window.BtnNextWl.IsEnabled = true;
                        window.BtnNextWlFinish.IsEnabled = false;
                        break;

                    case -110:
                        // Sets up b0 entry: the wavelength number fields are hidden and the text
                        // box starts at "0". Only "Add b(0) term" is enabled, so the user must
                        // enter b0 before anything else.
                        window.myTextStack.Visibility = Visibility.Visible;
                        window.myTextBox1L.Visibility = Visibility.Hidden;
                        window.myNextWL1.Visibility = Visibility.Hidden;
                        window.myTextBox1La.Visibility = Visibility.Hidden;
                        window.myTextBox2.IsReadOnly = false;
                        window.myTextBox2.Text = "0";
                        window.myTextBox2L.Content = "b(0)";
                        window.myTextBox2L.Width = window.myTextBox1L.ActualWidth;
                        window.BtnNextWl.Content = "Add b(0) term";
                        window.BtnNextWlFinish.Content = "Add and _finish";
                        window.BtnWlFinish.Content = "Finish";
                        window.BtnNextWl.IsEnabled = true;
                        window.BtnNextWlFinish.IsEnabled = false;
                        window.BtnWlFinish.IsEnabled = false;
                        window.myTextPlot.Visibility = Visibility.Hidden;
                        window.wait = false;
                        break;

                    case -104:
                        // Shows termRows again without changing it. This redraws the grid with
                        // whatever rows the term entry cases have built so far.
                        ShowRows(termRows);
                        window.wait = false;
                        break;

                    case -103:
                        // AddWavelengthTerm clears window.wait itself, and only when all fields
                        // pass its checks.
                        AddWavelengthTerm();
                        break;

                    case -102:
                        window.myTextStack.Visibility = Visibility.Visible;
                        window.wait = false;
                        break;

                    case -101:
                        // Same enabling as the end of case -100, but the focus moves to the
                        // wavelength field and window.wait is left set, so the worker waits for
                        // the user's entry.
                        window.myNextWL1.Focus();
                        window.BtnNextWl.IsEnabled = true;
                        window.BtnNextWlFinish.IsEnabled = true;
                        window.BtnWlFinish.IsEnabled = true;
                        break;

                    case -100:
                        // Starts the smoothing field at half of der2, rounded down. For example,
                        // der2 = 7 gives 3 and der2 = 6 gives 3. window.tb must already exist
                        // here, so case -99 has to come first.
                        if (der2 % 2 == 1)
                            window.tb.Value = (der2 - 1) / 2;
                        else
                            window.tb.Value = der2 / 2;
                        window.myTextStack.Visibility = Visibility.Visible;
                        window.myTextBox1L.Visibility = Visibility.Visible;
                        window.myNextWL1.Visibility = Visibility.Visible;
                        window.myTextBox1La.Visibility = Visibility.Visible;
                        window.myTextBox2.IsReadOnly = false;
                        // Sets up entry of one wavelength term: the number field starts at
                        // wavelength 1 and the b value at "1.0". All three buttons are enabled, so
                        // the user can add, add and finish, or finish.
                        window.myNextWL1.Value = 1;
                        window.myTextBox2.Text = "1.0";
                        window.myTextBox2L.Content = "b value";
                        window.myTextBox2L.Width = window.myTextBox1L.ActualWidth;
                        window.BtnNextWl.Content = "_Add and next";
                        window.BtnNextWlFinish.Content = "Add and _finish";
                        window.BtnWlFinish.Content = "Finish";
                        window.BtnNextWl.IsEnabled = true;
                        window.BtnNextWlFinish.IsEnabled = true;
                        window.BtnWlFinish.IsEnabled = true;
                        window.myTextPlot.Visibility = Visibility.Hidden;
                        window.wait = false;
                        break;

                    case -99:
                        // The smoothing panel is built only once. Later -99 reports reuse the
                        // existing window.tb, and AddWavelengthTerm reads window.tb without a null
                        // check, so this code must run first.
                        if (window.tb == null)
                            AddSmoothingPanel();
                        window.wait = false;
                        break;

                    case -98:
                        window.myTextBox2.Visibility = Visibility.Visible;
                        window.myTextBox2L.Visibility = Visibility.Visible;
                        window.wait = false;
                        break;

                    case -97:
                        // Index 2 is the place where AddSmoothingPanel inserts its panel into
                        // myTextStack1, so this removes that panel as long as no other child has
                        // been put in front of it.
                        window.myTextStack1.Children.RemoveAt(2);
                        window.wait = false;
                        break;

                    case -21:
                        // Same text as case -20, but this box closes on its own after 3000 ms and
                        // needs no click.
                        AutoClosingMessageBox.Show("Norris regression cycle: " + CycleText() + "\n\n" + window.woutput, "", 3000);
                        window.wait = false;
                        break;

                    case -20:
                        window.OnInformation("Norris regression cycle: " + CycleText() + "\n\n" + window.woutput);
                        window.wait = false;
                        break;

                    case -13:
                    case -5:
                        // Both codes show window.woutput as a table. Each line becomes a grid row,
                        // and each tab-separated field becomes a cell.
                        ShowRows(SplitOutput());
                        window.wait = false;
                        break;

                    case -12:
                        ShowNextWavelength();
                        window.wait = false;
                        break;

                    case -11:
                        // Unlike case -101, Discard, Delete and Finish are enabled only when
                        // window.no_of_terms is above zero. window.wait is left set for the user's
                        // choice.
                        window.BtnNextWl.IsEnabled = true;
                        window.BtnNextWlFinish.IsEnabled = true;
                        if (window.no_of_terms > 0)
                        {
                            window.BtnWlDiscard.IsEnabled = true;
                            window.BtnWlDelete.IsEnabled = true;
                            window.BtnWlFinish.IsEnabled = true;
                        }
                        break;

                    case -10:
                        ShowRows(SplitOutput());
                        if (window.wresults != null)
                        {
                            CopyResultsToSpectrum();
                            // The plot title gets "++++" when MLRMethod is 5 and "++" in any other
                            // case. The x range is cut by preoffset and postoffset steps of spc.wi
                            // at each end of the spectrum.
                            string title = MLRMethod == 5 ? window.const_name + "++++" : window.const_name + "++";
                            window.PaintOnCanvas(window.myTextPlot, window.tspect, 1, window.wresults.GetLength(1),
                                window.spc.sw + window.nmdl.preoffset * window.spc.wi,
                                window.spc.ew - window.nmdl.postoffset * window.spc.wi, title);
                        }
                        window.myTextPlot.Visibility = Visibility.Visible;
                        window.myTextPlot.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        // The plot takes the right column's current width less a 10-unit margin.
                        // It does not follow later changes in size.
                        window.myTextPlot.Width = window.ROGc2.ActualWidth - 10d;
                        window.wait = false;
                        break;

                    case -6:
                        // window.woutput has to hold a number here, with spaces allowed around it.
                        // double.Parse throws on any other text.
                        string position = window.woutput;
                        window.myTextStack.Visibility = Visibility.Visible;
                        window.myNextWL1.Visibility = Visibility.Visible;
                        window.myTextBox1La.Visibility = Visibility.Visible;
                        window.myNextWL1.Value = double.Parse(position.Trim());
                        window.pb.Minimum = 1d;
                        // The bar covers all wavelength numbers times window.rf, so the value set
                        // below is the raw wavelength number.
                        window.pb.Maximum = eqa_nw * window.rf;
                        // The bar value is the wavelength number, and the taskbar gets that same
                        // raw number, not a fraction.
                        window.pb.Value = (int)window.myNextWL1.Value.Value;
                        window.TaskbarItemInfo.ProgressValue = window.myNextWL1.Value.Value;
                        window.wait = false;
                        break;

                    case -2:
                        // Writes the run's reportText into window.docu. The false flag is passed
                        // through unchanged to WriteToDocument.
                        window.doc.WriteToDocument(window.docu, reportText, false);
                        window.wait = false;
                        break;

                    case -1:
                        window.myTextPlot.Visibility = Visibility.Hidden;
                        window.wait = false;
                        break;

                    case 0:
                        ShowRows(SplitOutput());
                        // Result view: a fixed 400 by 400 plot aligned left. PaintValOnCanvas gets
                        // the row count of wresults, while case -10 passes the column count to
                        // PaintOnCanvas.
                        window.myTextPlot.Margin = new Thickness(5d, 10d, 5d, 5d);
                        window.myTextPlot.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        window.myTextPlot.Height = 400d;
                        window.myTextPlot.Width = 400d;
                        if (window.wresults != null)
                        {
                            CopyResultsToSpectrum();
                            window.PaintValOnCanvas(window.myTextPlot, window.tspect, window.wresults.GetLength(0));
                        }
                        window.myTextPlot.Visibility = Visibility.Visible;
                        window.wait = false;
                        break;

                    default:
                        // Negative codes that no case handles fall through to here and do nothing.
                        // That leaves window.wait set.
                        if (progress > 0)
                        {
                            if (!scripted)
                            {
                                window.pb.Maximum = 100d;
                                // The bar shows one step ahead of the report: 49 shows as 50. The
                                // taskbar gets (progress + 1) / spc.nc, so 49 with nc = 200 gives
                                // 0.25.
                                window.pb.Value = progress + 1;
                                window.TaskbarItemInfo.ProgressValue = (args.ProgressPercentage + 1d) / window.spc.nc;
                            }
                            // In a scripted run the bars are left alone, but the worker is still
                            // released.
                            window.wait = false;
                        }
                        break;
                }
            }

            /// <summary>
            /// Checks the entered wavelength, b value and smoothing, then adds term rows to termRows.
            /// On an invalid field it marks that field salmon and returns with window.wait still set,
            /// so the worker keeps waiting for a corrected entry.
            /// </summary>
            private void AddWavelengthTerm()
            {
                // Clears salmon marks left by an earlier rejected entry before any new check runs.
                window.myNextWL1.Background = Brushes.White;
                window.myTextBox2.Background = Brushes.White;
                window.tb.Background = Brushes.White;

                // The wavelength checks run only while the plot or the wavelength field is
                // visible. In b0-style entry with both hidden, only the b value is checked.
                bool wavelengthShown = window.myTextPlot.Visibility == Visibility.Visible ||
                                       window.myNextWL1.Visibility == Visibility.Visible;

                if (wavelengthShown)
                {
                    int wavelengthNo = (int)window.myNextWL1.Value.Value;
                    // The entry must be a wavelength number from 1 to eqa_nw. For example, with
                    // eqa_nw = 700, both 0 and 701 are rejected.
                    if (wavelengthNo < 1 || wavelengthNo > eqa_nw)
                    {
                        window.OnError("Data entered is not inside the wavelength range of the choosen sample set.");
                        window.myNextWL1.Background = Brushes.Salmon;
                        return;
                    }
                }

                float value;
                // Unparseable text is always rejected. A zero is rejected only while the plot is
                // hidden.
                float.TryParse(window.myTextBox2.Text, out value);
                double parsedB;
                // && binds tighter than ||, so the zero test applies only while myTextPlot is
                // hidden. A visible plot lets a b value of 0 through.
                if (!double.TryParse(window.myTextBox2.Text, out parsedB) ||
                    window.myTextPlot.Visibility == Visibility.Hidden && value == 0f)
                {
                    window.OnError("Data entered is meaningless.");
                    window.myTextBox2.Background = Brushes.Salmon;
                    return;
                }

                if (wavelengthShown)
                {
                    int wavelengthNo = (int)window.myNextWL1.Value.Value;
                    int smoothing = (int)window.tb.Value.Value;
                    // The whole smoothing window has to fit in the range. For example, entry 2
                    // with smoothing 3 reaches point -1 and is rejected. Entry 698 with smoothing
                    // 2 and eqa_nw = 700 reaches 700 and passes.
                    if (wavelengthNo - smoothing < 1 || wavelengthNo + smoothing > eqa_nw)
                    {
                        window.OnError("Data entered incl. smoothing datapoints is not inside the wavelength range of the choosen sample set.");
                        window.myNextWL1.Background = Brushes.Salmon;
                        window.tb.Background = Brushes.Salmon;
                        return;
                    }
                }

                // With a test series present and more than five rows, the last four rows are
                // dropped before new ones are added. For example, 7 rows become 3.
                if (tserie != null && termRows.Count > 5) termRows.RemoveRange(termRows.Count - 4, 4);
                // dpn is zero-based while the field is one-based. bsn and smn keep the entry in
                // fields of the run for later use.
                dpn = (int)window.myNextWL1.Value.Value - 1;
                // The value parsed during validation above.
                bsn = parsedB;
                smn = (int)window.tb.Value.Value;
                // Converts the zero-based point to a wavelength. For example, sw = 1100 and wi = 2
                // with entry 11 give dpn 10 and 1120.
                double wavelength = dpn * window.spc.wi + window.spc.sw;

                if (der2 > 1)
                {
                    // When der2 is greater than 1, the term is one row with the full b value, and
                    // smoothing is not spread out. Row names go on from the count, so after the b0
                    // row the first term is b1.
                    termRows.Add(new string[]
                    {
                        "", "b" + termRows.Count, wavelength.ToString("0.0"), (dpn + 1).ToString(),
                        bsn.ToString("0.000"), ""
                    });
                }
                else
                {
                    // Otherwise the b value is spread evenly over 2·smn+1 neighbouring points. For
                    // example, smn = 2 and bsn = 1.0 at 1120 with wi = 2 give five rows of 0.200,
                    // at 1124 down to 1116, data points 13 down to 9.
                    for (int offset = -smn; offset <= smn; offset++)
                    {
                        double pointWavelength = wavelength - window.spc.wi * offset;
                        double coefficient = bsn / (2 * smn + 1);
                        // Recomputes the one-based data point from the wavelength. The cast
                        // truncates toward zero.
                        int dataPoint = (int)((wavelength - window.spc.wi * offset - window.spc.sw) / window.spc.wi + 1d);
                        termRows.Add(new string[]
                        {
                            "", "b" + termRows.Count, pointWavelength.ToString("0.0"), dataPoint.ToString(),
                            coefficient.ToString("0.000"), ""
                        });
                    }
                }

                ShowRows(termRows);
                window.myTextBox2.Text = "";
                // Clearing the text box makes room for the next b value. The worker is released
                // only here, after a term is accepted.
                window.wait = false;
            }

            /// <summary>
            /// Builds a row with the "Smoothing:" label, a number field from 0 to 30 stored in
            /// window.tb, and a unit label. The row is inserted at position 2 of myTextStack1,
            /// which case -97 later removes.
            /// </summary>
            private void AddSmoothingPanel()
            {
                var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                var smoothingLabel = new Label
                {
                    Content = "Smoothing:",
                    Height = 40d,
                    Width = window.myTextBox1L.ActualWidth
                };
                panel.Children.Add(smoothingLabel);

                window.tb = new NumericUpDown
                {
                    Width = 70d,
                    Height = 30d,
                    Margin = new Thickness(40d, 0d, 0d, 0d),
                    Minimum = 0d,
                    Maximum = 30d
                };
                // A smoothing above 1 in the MLR math options fixes the field to that value as
                // read-only. Otherwise the user can change it for each term.
                if (window.myMLRSmooth.Value > 1)
                {
                    window.tb.IsReadOnly = true;
                    window.tb.ToolTip = "Smoothing defined in MLR math treatment options:\r\n smooth = " + window.myMLRSmooth.Value;
                    window.tb.Value = window.myMLRSmooth.Value;
                }
                else window.tb.IsReadOnly = false;
                window.tb.GotFocus += window.SelectFullText;
                panel.Children.Add(window.tb);

                var unitLabel = new Label
                {
                    Content = "points to each side",
                    Height = 40d,
                    Width = 150d
                };
                panel.Children.Add(unitLabel);

                window.myTextStack1.Children.Insert(2, panel);
            }

            /// <summary>
            /// Shows the worker's next suggested wavelength and its R² value in the entry fields.
            /// It then draws a dark red vertical line at that wavelength, from 0 up to the R²
            /// value, on the current plot.
            /// </summary>
            private void ShowNextWavelength()
            {
                window.myTextPlot.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                window.myTextStack.Visibility = Visibility.Visible;
                window.myArrowStack.Visibility = Visibility.Visible;
                window.myNextWL1.Value = nextWL;
                window.myTextBox2.Text = System.Math.Round(nextRSQ, 3).ToString();

                PlotModel model = window.myTextPlot.Model;
                window.dPoints = new List<OxyPlot.DataPoint>();
                float start = window.aktiveserie.Sw;
                // Spacing of the active series. For example, Sw = 1100, Ew = 2498 and Nw = 700
                // give a step of 2, so entry 11 is drawn at x = 1120.
                float step = (window.aktiveserie.Ew - window.aktiveserie.Sw) / (window.aktiveserie.Nw - 1);
                double x = start + step * ((int)window.myNextWL1.Value.Value - 1);
                window.dPoints.Add(new OxyPlot.DataPoint(x, 0d));
                window.dPoints.Add(new OxyPlot.DataPoint(x, nextRSQ));

                var marker = new LineSeries
                {
                    LineStyle = LineStyle.Solid,
                    Color = OxyColor.FromRgb(128, 0, 0),
                    ItemsSource = window.dPoints
                };
                // Each call adds one more line series. Series added by earlier calls are not
                // removed here, so their marks stay on the model.
                model.Series.Add(marker);
                window.myTextPlot.Model = model;
                window.myTextPlot.Model.InvalidatePlot(true);
                window.myTextPlot.InvalidatePlot(true);
            }

            private string CycleText()
            {
                // With norrisSM each cycle takes two steps. Dividing while rounding up turns NRcycle 3
                // into cycle 2, shown as 3/max.
                int cycle = NRcycle;
                if (norrisSM)
                {
                    cycle = NRcycle / 2;
                    if (NRcycle % 2 == 1) cycle++;
                }
                // Without norrisSM, NRcycle 4 with maxNRCycles0 = 5 gives "5/5", and NRcycle 5
                // gives "final".
                if (cycle + 1 > maxNRCycles0) return "final";
                return (cycle + 1) + "/" + maxNRCycles0;
            }

            private List<string[]> SplitOutput()
            {
                var rows = new List<string[]>();
                // A trailing newline in woutput gives one last row holding a single empty cell.
                foreach (string line in window.woutput.Split('\n'))
                    rows.Add(line.Split('\t'));
                return rows;
            }

            private void ShowRows(IEnumerable rows)
            {
                // Setting the source to null first makes the grid rebind even when the same list
                // instance, such as termRows, is passed again.
                window.myDGBlock.ItemsSource = null;
                // Columns are not generated, so the grid's own column definitions decide which
                // array entries are shown.
                window.myDGBlock.AutoGenerateColumns = false;
                window.myDGBlock.ItemsSource = rows;
            }

            private void CopyResultsToSpectrum()
            {
                int rows = window.wresults.GetLength(0);
                int columns = window.wresults.GetLength(1);
                // A new float array of the same shape is made on each call. Each value is narrowed
                // from double to float, so any precision beyond float is lost.
                window.tspect = new float[rows, columns];
                for (int column = 0; column < columns; column++)
                for (int row = 0; row < rows; row++)
                    window.tspect[row, column] = (float)window.wresults[row, column];
            }

            /// <summary>
            /// Runs on the UI thread when the worker ends and takes one of three paths. A cancelled
            /// run resets the model input screen and drops the new models. A scripted run only
            /// clears window.script_wait, so a script waiting on it goes on. Any other run shows
            /// the new model list.
            /// </summary>
            internal void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
            {
                window.myProject.IsEnabled = true;
                if (args.Cancelled)
                {
                    window.myRunningOutputLeft.Visibility = Visibility.Hidden;
                    window.RunningOutputGrid.Visibility = Visibility.Hidden;
                    window.myNewMLRModelData.ItemsSource = null;
                    // The source is detached before Items.Clear, because Items can be changed
                    // directly only while no ItemsSource is bound.
                    window.myNewMLRModelData.Items.Clear();
                    window.myNewMLRModelData.Items.Refresh();
                    window.myNewMLRModelGrid.Visibility = Visibility.Hidden;
                    window.myModelOutputLeft.Visibility = Visibility.Hidden;
                    window.myNewMLRModelInputGrid.Visibility = Visibility.Visible;
                    window.myModelingLeft.Visibility = Visibility.Visible;
                    window.newMLRModels = new ObservableCollection<MLRModel>();
                    window.TaskbarItemInfo.ProgressValue = 0d;
                    window.pb.Maximum = 0d;
                    window.pb.Value = 0d;
                }
                else if (scripted)
                {
                    window.script_wait = false;
                }
                else
                {
                    window.TaskbarItemInfo.ProgressValue = 0d;
                    window.pb.Maximum = 0d;
                    window.pb.Value = 0d;
                    window.ClearScreen();
                    window.myNewMLRModelGrid.Visibility = Visibility.Visible;
                    window.myModelOutputLeft.Visibility = Visibility.Visible;
                    window.myNewMLRModelData.Visibility = Visibility.Visible;
                    window.myNewOptionsBtn.Visibility = Visibility.Visible;
                    // A stopped run gets an empty model list, and its screen is closed further
                    // down through OnNewMLRModelBack.
                    if (window.stopped)
                        window.newMLRModels = new ObservableCollection<MLRModel>();
                    window.myNewMLRModelData.AutoGenerateColumns = false;
                    window.myNewMLRModelData.ItemsSource = window.newMLRModels;

                    var columns = window.myNewMLRModelData.Columns;
                    // Columns 13 to 16 are first made visible. Then 13–15 are hidden when there is
                    // no test series, and 16 is hidden when rserie is null. This keeps the columns
                    // in step with the data of this run.
                    for (int column = 13; column <= 16; column++)
                        columns[column].Visibility = Visibility.Visible;
                    if (tserie == null)
                    {
                        columns[13].Visibility = Visibility.Hidden;
                        columns[14].Visibility = Visibility.Hidden;
                        columns[15].Visibility = Visibility.Hidden;
                    }
                    if (rserie == null) columns[16].Visibility = Visibility.Hidden;

                    if (fast)
                    {
                        // In fast mode the project is read again and the MLR tabs are shown in
                        // place of the project data. The Back button stays disabled.
                        window.myNewBackBtn.IsEnabled = false;
                        window.OnProjectRead();
                        window.TabControl_MLRs.Visibility = Visibility.Visible;
                        window.myProjectData.Visibility = Visibility.Hidden;
                    }
                    else if (window.stopped)
                    {
                        window.OnNewMLRModelBack(null, null);
                    }
                    else
                    {
                        var menu = window.FindResource("MLRMLCM") as ContextMenu;
                        var item = menu.Items[6] as MenuItem;
                        // Menu item 6 of the MLRMLCM context menu is enabled only when the grid
                        // holds at most one model.
                        item.IsEnabled = window.myNewMLRModelData.Items.Count <= 1;
                        window.myNewBackBtn.IsEnabled = true;
                        window.OnNewMLRModelMouseUp();
                    }
                }
            }
        }
    }
}
