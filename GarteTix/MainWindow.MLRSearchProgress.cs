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
        private sealed partial class bu
        {
            /// <summary>
            /// Runs on the UI thread for each ReportProgress call. Negative percentages are command
            /// codes from the worker rather than progress. Most cases end by clearing aax.wait,
            /// which releases the worker waiting on that flag; cases -103, -101, -111 and -11 leave
            /// it set, and so does -113 on text that does not parse, so the worker keeps waiting
            /// until a later action clears it.
            /// </summary>
            internal void OnProgressChanged(object sender, ProgressChangedEventArgs args)
            {
                int progress = args.ProgressPercentage;
                // Every report, command or progress, resets the output columns to a fixed
                // 550-pixel left part and a star-sized right part.
                aax.ROGc1.Width = new GridLength(550d);
                aax.ROGc2.Width = new GridLength(1d, GridUnitType.Star);

                switch (progress)
                {
                    case -1000:
                        aax.OnError(aax.woutput);
                        aax.wait = false;
                        break;

                    case -113:
                        // Text that does not parse marks the field salmon and leaves aax.wait set.
                        // The b0 row replaces everything in lllist, so it is always the first row.
                        double parsedB0;
                        if (!double.TryParse(aax.myTextBox2.Text, out parsedB0))
                        {
                            aax.OnError("Data entered is meaningless.");
                            aax.myTextBox2.Background = Brushes.Salmon;
                            break;
                        }
                        aax.myTextBox2.Background = Brushes.White;
                        b0 = parsedB0;
                        lllist.Clear();
                        lllist.Add(new string[] { aax.const_name, "b0", "", "", b0.ToString("0.000"), "" });
                        ShowRows(lllist);
                        aax.myTextBox2.Text = "";
                        aax.wait = false;
                        break;

                    case -111:
                        aax.myTextBox2.Focus();
                        aax.BtnNextWl.IsEnabled = true;
                        aax.BtnNextWlFinish.IsEnabled = false;
                        break;

                    case -110:
                        aax.myTextStack.Visibility = Visibility.Visible;
                        aax.myTextBox1L.Visibility = Visibility.Hidden;
                        aax.myNextWL1.Visibility = Visibility.Hidden;
                        aax.myTextBox1La.Visibility = Visibility.Hidden;
                        aax.myTextBox2.IsReadOnly = false;
                        aax.myTextBox2.Text = "0";
                        aax.myTextBox2L.Content = "b(0)";
                        aax.myTextBox2L.Width = aax.myTextBox1L.ActualWidth;
                        aax.BtnNextWl.Content = "Add b(0) term";
                        aax.BtnNextWlFinish.Content = "Add and _finish";
                        aax.BtnWlFinish.Content = "Finish";
                        aax.BtnNextWl.IsEnabled = true;
                        aax.BtnNextWlFinish.IsEnabled = false;
                        aax.BtnWlFinish.IsEnabled = false;
                        aax.myTextPlot.Visibility = Visibility.Hidden;
                        aax.wait = false;
                        break;

                    case -104:
                        ShowRows(lllist);
                        aax.wait = false;
                        break;

                    case -103:
                        AddWavelengthTerm();
                        break;

                    case -102:
                        aax.myTextStack.Visibility = Visibility.Visible;
                        aax.wait = false;
                        break;

                    case -101:
                        aax.myNextWL1.Focus();
                        aax.BtnNextWl.IsEnabled = true;
                        aax.BtnNextWlFinish.IsEnabled = true;
                        aax.BtnWlFinish.IsEnabled = true;
                        break;

                    case -100:
                        // Turns the point count der2 into points per side of the centre. For
                        // example, der2 = 7 gives 3 and der2 = 6 gives 3.
                        if (der2 % 2 == 1)
                            aax.tb.Value = (der2 - 1) / 2;
                        else
                            aax.tb.Value = der2 / 2;
                        aax.myTextStack.Visibility = Visibility.Visible;
                        aax.myTextBox1L.Visibility = Visibility.Visible;
                        aax.myNextWL1.Visibility = Visibility.Visible;
                        aax.myTextBox1La.Visibility = Visibility.Visible;
                        aax.myTextBox2.IsReadOnly = false;
                        aax.myNextWL1.Value = 1;
                        aax.myTextBox2.Text = "1.0";
                        aax.myTextBox2L.Content = "b value";
                        aax.myTextBox2L.Width = aax.myTextBox1L.ActualWidth;
                        aax.BtnNextWl.Content = "_Add and next";
                        aax.BtnNextWlFinish.Content = "Add and _finish";
                        aax.BtnWlFinish.Content = "Finish";
                        aax.BtnNextWl.IsEnabled = true;
                        aax.BtnNextWlFinish.IsEnabled = true;
                        aax.BtnWlFinish.IsEnabled = true;
                        aax.myTextPlot.Visibility = Visibility.Hidden;
                        aax.wait = false;
                        break;

                    case -99:
                        // The smoothing panel is built only once. Later -99 reports reuse the
                        // existing aax.tb, and AddWavelengthTerm reads aax.tb without a null
                        // check, so this code must run first.
                        if (aax.tb == null)
                            AddSmoothingPanel();
                        aax.wait = false;
                        break;

                    case -98:
                        aax.myTextBox2.Visibility = Visibility.Visible;
                        aax.myTextBox2L.Visibility = Visibility.Visible;
                        aax.wait = false;
                        break;

                    case -97:
                        // Removes the child at index 2 of myTextStack1, which is where
                        // AddSmoothingPanel inserts its panel. This only holds while the stack
                        // still has the children it had when the panel was inserted.
                        aax.myTextStack1.Children.RemoveAt(2);
                        aax.wait = false;
                        break;

                    case -21:
                        AutoClosingMessageBox.Show("Norris regression cycle: " + CycleText() + "\n\n" + aax.woutput, "", 3000);
                        aax.wait = false;
                        break;

                    case -20:
                        aax.OnInformation("Norris regression cycle: " + CycleText() + "\n\n" + aax.woutput);
                        aax.wait = false;
                        break;

                    case -13:
                    case -5:
                        ShowRows(SplitOutput());
                        aax.wait = false;
                        break;

                    case -12:
                        ShowNextWavelength();
                        aax.wait = false;
                        break;

                    case -11:
                        aax.BtnNextWl.IsEnabled = true;
                        aax.BtnNextWlFinish.IsEnabled = true;
                        if (aax.no_of_terms > 0)
                        {
                            aax.BtnWlDiscard.IsEnabled = true;
                            aax.BtnWlDelete.IsEnabled = true;
                            aax.BtnWlFinish.IsEnabled = true;
                        }
                        break;

                    case -10:
                        ShowRows(SplitOutput());
                        if (aax.wresults != null)
                        {
                            CopyResultsToSpectrum();
                            string title = MLRMethod == 5 ? aax.const_name + "++++" : aax.const_name + "++";
                            aax.PaintOnCanvas(aax.myTextPlot, aax.tspect, 1, aax.wresults.GetLength(1),
                                aax.spc.sw + aax.nmdl.preoffset * aax.spc.wi,
                                aax.spc.ew - aax.nmdl.postoffset * aax.spc.wi, title);
                        }
                        aax.myTextPlot.Visibility = Visibility.Visible;
                        aax.myTextPlot.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        aax.myTextPlot.Width = aax.ROGc2.ActualWidth - 10d;
                        aax.wait = false;
                        break;

                    case -6:
                        string position = aax.woutput;
                        aax.myTextStack.Visibility = Visibility.Visible;
                        aax.myNextWL1.Visibility = Visibility.Visible;
                        aax.myTextBox1La.Visibility = Visibility.Visible;
                        // woutput carries the current wavelength number as text in this case. A
                        // value that does not parse throws on the UI thread.
                        aax.myNextWL1.Value = double.Parse(position.Trim());
                        aax.pb.Minimum = 1d;
                        // The bar covers all wavelength numbers times aax.rf, so the value set
                        // below is the raw wavelength number.
                        aax.pb.Maximum = eqa_nw * aax.rf;
                        aax.pb.Value = (int)aax.myNextWL1.Value.Value;
                        aax.TaskbarItemInfo.ProgressValue = aax.myNextWL1.Value.Value;
                        aax.wait = false;
                        break;

                    case -2:
                        aax.doc.WriteToDocument(aax.docu, ouutt1, false);
                        aax.wait = false;
                        break;

                    case -1:
                        aax.myTextPlot.Visibility = Visibility.Hidden;
                        aax.wait = false;
                        break;

                    case 0:
                        ShowRows(SplitOutput());
                        aax.myTextPlot.Margin = new Thickness(5d, 10d, 5d, 5d);
                        aax.myTextPlot.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        aax.myTextPlot.Height = 400d;
                        aax.myTextPlot.Width = 400d;
                        if (aax.wresults != null)
                        {
                            CopyResultsToSpectrum();
                            aax.PaintValOnCanvas(aax.myTextPlot, aax.tspect, aax.wresults.GetLength(0));
                        }
                        aax.myTextPlot.Visibility = Visibility.Visible;
                        aax.wait = false;
                        break;

                    default:
                        if (progress > 0)
                        {
                            if (!scripted)
                            {
                                aax.pb.Maximum = 100d;
                                aax.pb.Value = progress + 1;
                                // Uses the raw percentage plus one over spc.nc, not a 0–100 scale.
                                // spc.nc must be nonzero, or the taskbar gets Infinity or NaN.
                                aax.TaskbarItemInfo.ProgressValue = (args.ProgressPercentage + 1d) / aax.spc.nc;
                            }
                            aax.wait = false;
                        }
                        break;
                }
            }

            /// <summary>
            /// Checks the entered wavelength, b value and smoothing, then adds term rows to lllist.
            /// On an invalid field it marks that field salmon and returns with aax.wait still set,
            /// so the worker keeps waiting for a corrected entry.
            /// </summary>
            private void AddWavelengthTerm()
            {
                aax.myNextWL1.Background = Brushes.White;
                aax.myTextBox2.Background = Brushes.White;
                aax.tb.Background = Brushes.White;

                bool wavelengthShown = aax.myTextPlot.Visibility == Visibility.Visible ||
                                       aax.myNextWL1.Visibility == Visibility.Visible;

                if (wavelengthShown)
                {
                    int wavelengthNo = (int)aax.myNextWL1.Value.Value;
                    if (wavelengthNo < 1 || wavelengthNo > eqa_nw)
                    {
                        aax.OnError("Data entered is not inside the wavelength range of the choosen sample set.");
                        aax.myNextWL1.Background = Brushes.Salmon;
                        return;
                    }
                }

                float value;
                // Unparseable text is always rejected. A zero is rejected only while the plot is
                // hidden.
                float.TryParse(aax.myTextBox2.Text, out value);
                double parsedB;
                if (!double.TryParse(aax.myTextBox2.Text, out parsedB) ||
                    aax.myTextPlot.Visibility == Visibility.Hidden && value == 0f)
                {
                    aax.OnError("Data entered is meaningless.");
                    aax.myTextBox2.Background = Brushes.Salmon;
                    return;
                }

                if (wavelengthShown)
                {
                    int wavelengthNo = (int)aax.myNextWL1.Value.Value;
                    int smoothing = (int)aax.tb.Value.Value;
                    // The smoothing window must fit inside 1..eqa_nw. For example, wavelength 3
                    // with smoothing 3 reaches point 0 and is rejected.
                    if (wavelengthNo - smoothing < 1 || wavelengthNo + smoothing > eqa_nw)
                    {
                        aax.OnError("Data entered incl. smoothing datapoints is not inside the wavelength range of the choosen sample set.");
                        aax.myNextWL1.Background = Brushes.Salmon;
                        aax.tb.Background = Brushes.Salmon;
                        return;
                    }
                }

                // When tserie is set and the list has more than five rows, the last four rows are
                // dropped before new ones are added.
                if (tserie != null && lllist.Count > 5) lllist.RemoveRange(lllist.Count - 4, 4);
                // dpn is zero-based, while the control shows a one-based number.
                dpn = (int)aax.myNextWL1.Value.Value - 1;
                // The value parsed during validation above.
                bsn = parsedB;
                smn = (int)aax.tb.Value.Value;
                double wavelength = dpn * aax.spc.wi + aax.spc.sw;

                // With der2 above 1 the smoothing is applied elsewhere, so a single row carries
                // the whole coefficient.
                if (der2 > 1)
                {
                    lllist.Add(new string[]
                    {
                        "", "b" + lllist.Count, wavelength.ToString("0.0"), (dpn + 1).ToString(),
                        bsn.ToString("0.000"), ""
                    });
                }
                else
                {
                    // Otherwise the coefficient is spread evenly over 2*smn+1 neighbouring points.
                    // For example, b = 1.5 with smn = 1 gives three rows of 0.500.
                    for (int offset = -smn; offset <= smn; offset++)
                    {
                        double pointWavelength = wavelength - aax.spc.wi * offset;
                        double coefficient = bsn / (2 * smn + 1);
                        // Recomputes the one-based point number from the wavelength, which equals
                        // dpn+1-offset. The +1 and the cast truncate, so small floating-point
                        // errors can move it down by one.
                        int dataPoint = (int)((wavelength - aax.spc.wi * offset - aax.spc.sw) / aax.spc.wi + 1d);
                        lllist.Add(new string[]
                        {
                            "", "b" + lllist.Count, pointWavelength.ToString("0.0"), dataPoint.ToString(),
                            coefficient.ToString("0.000"), ""
                        });
                    }
                }

                ShowRows(lllist);
                aax.myTextBox2.Text = "";
                aax.wait = false;
            }

            private void AddSmoothingPanel()
            {
                var panel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                var smoothingLabel = new Label
                {
                    Content = "Smoothing:",
                    Height = 40d,
                    Width = aax.myTextBox1L.ActualWidth
                };
                panel.Children.Add(smoothingLabel);

                // The limit of 0 to 30 points per side matches the panel's label.
                aax.tb = new NumericUpDown
                {
                    Width = 70d,
                    Height = 30d,
                    Margin = new Thickness(40d, 0d, 0d, 0d),
                    Minimum = 0d,
                    Maximum = 30d
                };
                // A smoothing value above 1 set in the MLR math treatment options takes priority,
                // and the field is locked.
                if (aax.myMLRSmooth.Value > 1)
                {
                    aax.tb.IsReadOnly = true;
                    aax.tb.ToolTip = "Smoothing defined in MLR math treatment options:\r\n smooth = " + aax.myMLRSmooth.Value;
                    aax.tb.Value = aax.myMLRSmooth.Value;
                }
                else aax.tb.IsReadOnly = false;
                aax.tb.GotFocus += aax.SelectFullText;
                panel.Children.Add(aax.tb);

                var unitLabel = new Label
                {
                    Content = "points to each side",
                    Height = 40d,
                    Width = 150d
                };
                panel.Children.Add(unitLabel);

                // Inserted at index 2. Case -97 removes the child at that same index.
                aax.myTextStack1.Children.Insert(2, panel);
            }

            private void ShowNextWavelength()
            {
                aax.myTextPlot.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                aax.myTextStack.Visibility = Visibility.Visible;
                aax.myArrowStack.Visibility = Visibility.Visible;
                aax.myNextWL1.Value = nextWL;
                aax.myTextBox2.Text = System.Math.Round(nextRSQ, 3).ToString();

                PlotModel model = aax.myTextPlot.Model;
                aax.dPoints = new List<OxyPlot.DataPoint>();
                float start = aax.aktiveserie.Sw;
                // Assumes evenly spaced wavelengths and Nw > 1. If Nw is 1, the float division
                // gives Infinity or NaN instead of throwing.
                float step = (aax.aktiveserie.Ew - aax.aktiveserie.Sw) / (aax.aktiveserie.Nw - 1);
                double x = start + step * ((int)aax.myNextWL1.Value.Value - 1);
                aax.dPoints.Add(new OxyPlot.DataPoint(x, 0d));
                // A vertical line from 0 up to nextRSQ at the suggested wavelength. Each call adds
                // another series to the model and never removes the earlier ones.
                aax.dPoints.Add(new OxyPlot.DataPoint(x, nextRSQ));

                var marker = new LineSeries
                {
                    LineStyle = LineStyle.Solid,
                    Color = OxyColor.FromRgb(128, 0, 0),
                    ItemsSource = aax.dPoints
                };
                model.Series.Add(marker);
                aax.myTextPlot.Model = model;
                aax.myTextPlot.Model.InvalidatePlot(true);
                aax.myTextPlot.InvalidatePlot(true);
            }

            private string CycleText()
            {
                // With dqm2 each cycle takes two steps. Dividing while rounding up turns NRcycle 3
                // into cycle 2, shown as 3/max.
                int cycle = NRcycle;
                if (dqm2)
                {
                    cycle = NRcycle / 2;
                    if (NRcycle % 2 == 1) cycle++;
                }
                // Once the cycle is past maxNRCycles0 it is shown as "final" instead of a count.
                if (cycle + 1 > maxNRCycles0) return "final";
                return (cycle + 1) + "/" + maxNRCycles0;
            }

            private List<string[]> SplitOutput()
            {
                var rows = new List<string[]>();
                // One row per line and one cell per tab. A trailing newline adds a row holding a
                // single empty cell.
                foreach (string line in aax.woutput.Split('\n'))
                    rows.Add(line.Split('\t'));
                return rows;
            }

            private void ShowRows(IEnumerable rows)
            {
                // Setting the source to null first makes the grid rebind even when the same list
                // instance, such as lllist, is passed again.
                aax.myDGBlock.ItemsSource = null;
                aax.myDGBlock.AutoGenerateColumns = false;
                aax.myDGBlock.ItemsSource = rows;
            }

            private void CopyResultsToSpectrum()
            {
                int rows = aax.wresults.GetLength(0);
                int columns = aax.wresults.GetLength(1);
                aax.tspect = new float[rows, columns];
                // Narrows from double to float, as PaintOnCanvas and PaintValOnCanvas take the
                // float array tspect.
                for (int column = 0; column < columns; column++)
                for (int row = 0; row < rows; row++)
                    aax.tspect[row, column] = (float)aax.wresults[row, column];
            }

            /// <summary>
            /// The project is re-enabled first so it is usable on every path. Cancel resets the
            /// input view, scripted runs only release the script wait, and a normal run shows the
            /// candidate models.
            /// </summary>
            internal void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
            {
                aax.myProject.IsEnabled = true;
                if (args.Cancelled)
                {
                    aax.myRunningOutputLeft.Visibility = Visibility.Hidden;
                    aax.RunningOutputGrid.Visibility = Visibility.Hidden;
                    aax.myNewMLRModelData.ItemsSource = null;
                    // Items.Clear works only after ItemsSource is null. Otherwise it throws
                    // InvalidOperationException.
                    aax.myNewMLRModelData.Items.Clear();
                    aax.myNewMLRModelData.Items.Refresh();
                    aax.myNewMLRModelGrid.Visibility = Visibility.Hidden;
                    aax.myModelOutputLeft.Visibility = Visibility.Hidden;
                    aax.myNewMLRModelInputGrid.Visibility = Visibility.Visible;
                    aax.myModelingLeft.Visibility = Visibility.Visible;
                    aax.newMLRModels = new ObservableCollection<MLRModel>();
                    aax.TaskbarItemInfo.ProgressValue = 0d;
                    aax.pb.Maximum = 0d;
                    aax.pb.Value = 0d;
                }
                else if (scripted)
                {
                    aax.script_wait = false;
                }
                else
                {
                    aax.TaskbarItemInfo.ProgressValue = 0d;
                    aax.pb.Maximum = 0d;
                    aax.pb.Value = 0d;
                    aax.ClearScreen();
                    aax.myNewMLRModelGrid.Visibility = Visibility.Visible;
                    aax.myModelOutputLeft.Visibility = Visibility.Visible;
                    aax.myNewMLRModelData.Visibility = Visibility.Visible;
                    aax.myNewOptionsBtn.Visibility = Visibility.Visible;
                    if (aax.stopped)
                        aax.newMLRModels = new ObservableCollection<MLRModel>();
                    aax.myNewMLRModelData.AutoGenerateColumns = false;
                    aax.myNewMLRModelData.ItemsSource = aax.newMLRModels;

                    var columns = aax.myNewMLRModelData.Columns;
                    // Assumes the grid defines at least 17 columns. Columns 13 to 15 depend on
                    // tserie and column 16 on rserie.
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
                        aax.myNewBackBtn.IsEnabled = false;
                        aax.OnProjectRead();
                        aax.TabControl_MLRs.Visibility = Visibility.Visible;
                        aax.myProjectData.Visibility = Visibility.Hidden;
                    }
                    else if (aax.stopped)
                    {
                        aax.OnNewMLRModelBack(null, null);
                    }
                    else
                    {
                        var menu = aax.FindResource("MLRMLCM") as ContextMenu;
                        // Assumes menu resource MLRMLCM exists and has a MenuItem at index 6,
                        // otherwise this throws NullReferenceException. It is enabled only when
                        // the grid shows one row or fewer.
                        var item = menu.Items[6] as MenuItem;
                        item.IsEnabled = aax.myNewMLRModelData.Items.Count <= 1;
                        aax.myNewBackBtn.IsEnabled = true;
                        aax.OnNewMLRModelMouseUp();
                    }
                }
            }
        }
    }
}
