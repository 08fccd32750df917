/*
 * Builds and shows an OxyPlot chart on one of the window's many PlotView controls, using a matrix
 * of samples by points. The view passed in decides the titles, colours, tracker texts, axis ranges
 * and control size. PaintOnCanvas first scans the included rows to replace or reject infinite
 * values and find the y extremes. It then sets up a bottom x axis and a left y axis from those
 * extremes and the firstx/lastx range. Next it makes one line or scatter series per included row,
 * with evenly spaced x values. It reads shared window state such as spc, tspc, source, aktiveserie
 * and the colour and size settings, attaches hover and click handlers, writes the
 * displayxUnit/displayyUnit fields back for some views, and finally assigns the model to the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using OxyPlot.Axes;
using MahApps.Metro.Controls;
using OxyPlot.Legends;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Row i of toplot is one curve of nw values, and each row's points are spread evenly from
        /// firstx to lastx. str is a title for some views. For myTextPlot it is also a mode flag: a
        /// trailing "++++" means SEC, a trailing "++" means RSQ, other text means a factor plot,
        /// and empty means RMSEP against test-set size. The matrix is changed in place when spectra
        /// contain infinities, and errors are caught and shown in a dialog rather than thrown.
        /// </summary>
        private void PaintOnCanvas(PlotView sender, float[,] toplot, int ns, int nw, float firstx, float lastx, string str)
        {
            try
            {
                // Console timestamps in minutes:seconds.fraction form are written here, before
                // assigning the model and after it, so the time spent building and showing a plot
                // can be read off.
                Console.Out.WriteLine(DateTime.Now.ToString("mm:ss.ffff"));
                if (sender == mySpectraData)
                {
                    // The display units are only filled from the active series when they are
                    // empty. A unit already set, including one written by the comparison-plot
                    // branches further down, is kept.
                    if (displayxUnit == "") displayxUnit = aktiveserie.xUnit;
                    if (displayyUnit == "") displayyUnit = aktiveserie.yUnit;
                }
                PlotModel model = new PlotModel(); // For the actual plot with lines and points
                // The "++++" test must come before the "++" test, because any string ending in
                // "++++" also ends in "++". The Length checks let an empty str fall through to the
                // RMSEP title, and views not listed keep an untitled model.
                if (sender == myTextPlot && str.Length > 0 && str.EndsWith("++++")) model = new PlotModel { Title = "SEC plot" };
                else if (sender == myTextPlot && str.Length > 0 && str.EndsWith("++")) model = new PlotModel { Title = "RSQ plot" };
                else if (sender == myTextPlot && str.Length > 0) model = new PlotModel { Title = "Factor plot for " + str };
                else if (sender == myTextPlot) model = new PlotModel { Title = "RMSEP vs # of samples in test set" };
                else if (sender == myBData) model = new PlotModel { Title = str };
                else if (sender == myPLSLoadingsData) model = new PlotModel { Title = str };
                else if (sender == myrPLSWeights) model = new PlotModel { Title = str };
                else if (sender == myPCALoadingsData) model = new PlotModel { Title = str };
                if (sender == mySpectraData)
                {
                    // The legend is only shown for the main spectra view when the dataset holds 20
                    // samples or fewer. The count comes from spc.ns, not from the ns rows passed
                    // in, and the legend sits outside the plot area at the bottom right.
                    if (spc.ns < 21)
                    {
                        model.IsLegendVisible = true;
                        model.Legends.Add(new Legend
                        {
                            LegendTitle = "Legend",
                            LegendPosition = LegendPosition.RightBottom,
                            LegendPlacement = LegendPlacement.Outside
                        });
                    }
                    else model.IsLegendVisible = false;
                }
                else model.IsLegendVisible = false;

                // Start values for the y extremes. Each stays at its start value unless some
                // included value passes it.
                double min_y = 1000000, max_y = -1000000;
                // First pass over the rows: clamp or reject infinite values and record the y
                // extremes of the rows that will be drawn.
                for (int i = 0; i < ns; i++)
                {
                    // A row is used when there is no delete list, the list is too short to cover
                    // row i, or row i's flag is 0. A row is also used when fewer rows are passed
                    // than the dataset holds (ns < spc.ns); then the flags are not applied at all.
                    // The same test is repeated in the drawing loop, so both passes use the same
                    // rows.
                    if (spc.l_delete == null || spc.l_delete.Length < i + 1 || spc.l_delete[i] == 0 || ns < spc.ns)
                    {
                        for (int j = 0; j < nw; j++)
                        {
                            // Infinite values would make the axis range infinite, so spectra are
                            // clamped in place, which also changes the caller's array. Absorbance
                            // is clamped to ±8 and any other y unit to ±10,000,000. The float
                            // value converts to double for the Double tests and keeps its
                            // infinity.
                            if (sender == mySpectraData && aktiveserie.yUnit == "absorbance")
                            {
                                if (Double.IsNegativeInfinity(toplot[i, j])) toplot[i, j] = -8;
                                else if (Double.IsPositiveInfinity(toplot[i, j])) toplot[i, j] = 8;
                            }
                            else if (sender == mySpectraData)
                            {
                                if (Double.IsNegativeInfinity(toplot[i, j])) toplot[i, j] = -10000000;
                                else if (Double.IsPositiveInfinity(toplot[i, j])) toplot[i, j] = 10000000;
                            }
                            else
                            {
                                // Every other view refuses infinite data. The dialog names the
                                // 1-based sample position, and the method returns before any model
                                // is assigned, so the view keeps what it showed before.
                                if (Double.IsNegativeInfinity(toplot[i, j]) || Double.IsPositiveInfinity(toplot[i, j]))
                                {
                                    MessageBox.Show("Can't plot infinity values in sample at position: " + (i + 1));
                                    return;
                                }
                            }
                            // Extremes are taken after clamping, so an absorbance spectrum with
                            // infinities spans at most −8 to 8.
                            if (toplot[i, j] > max_y) max_y = toplot[i, j];
                            if (toplot[i, j] < min_y) min_y = toplot[i, j];
                        }
                    }
                }
                // The x axis is added first and the y axis second. All later code reaches them by
                // ElementAt(0) and ElementAt(1), so this order must not change.
                model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
                model.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
                model.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
                model.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
                // The x range is set in ascending order whichever end is larger. Data running from
                // 4000 down to 400 still gets Minimum 400 and Maximum 4000. With firstx equal to
                // lastx both limits get the same value.
                if (lastx > firstx)
                {
                    model.Axes.ElementAt(0).Maximum = lastx;
                    model.Axes.ElementAt(0).Minimum = firstx;
                }
                else
                {
                    model.Axes.ElementAt(0).Maximum = firstx;
                    model.Axes.ElementAt(0).Minimum = lastx;
                }
                // Comparison views can hold near-constant or all-zero data, which the general
                // padding would draw as a very narrow band, so they get special ranges.
                if (sender.Equals(myBothPlot) || sender.Equals(myDiffPlot) || sender.Equals(myAddPlot) || sender.Equals(myMultPlot) || sender.Equals(myQuadPlot))
                {
                    // Flat data near zero, with both the span and the maximum under 0.0001, gets a
                    // fixed band of ±0.00012.
                    if (Math.Abs(max_y - min_y) < 0.0001 && Math.Abs(max_y) < 0.0001)
                    {
                        model.Axes.ElementAt(1).Maximum = 0.00012;
                        model.Axes.ElementAt(1).Minimum = -0.00012;
                    }
                    else if (Math.Abs(max_y - min_y) < 0.0001)
                    {
                        // Flat data away from zero is widened by 2% on each side, with the factor
                        // chosen by sign so the band always grows outward. Example: max_y = min_y
                        // = 5 gives 4.9 to 5.1; max_y = min_y = −5 gives −5.1 to −4.9.
                        if (max_y > 0) model.Axes.ElementAt(1).Maximum = max_y * 1.02;
                        else model.Axes.ElementAt(1).Maximum = max_y * 0.98;
                        if (min_y > 0) model.Axes.ElementAt(1).Minimum = min_y * 0.98;
                        else model.Axes.ElementAt(1).Minimum = min_y * 1.02;
                    }
                    else
                    {
                        // Padding is 5% of the data span but never less than 0.01 on either side.
                        // Example: data from 0 to 1 gives −0.05 to 1.05. Data from 0 to 0.1 gives
                        // 5% = 0.005, so the 0.01 floor wins and the range is −0.01 to 0.11.
                        model.Axes.ElementAt(1).Maximum = Math.Max((max_y + ((max_y - min_y) * 0.05)), 0.01 + max_y);
                        model.Axes.ElementAt(1).Minimum = Math.Min((min_y - ((max_y - min_y) * 0.05)), min_y - 0.01);
                    }
                }
                else
                {
                    // All other views use the same 5%-or-0.01 padding, without the flat-data
                    // cases.
                    model.Axes.ElementAt(1).Maximum = Math.Max((max_y + ((max_y - min_y) * 0.05)), 0.01 + max_y);
                    model.Axes.ElementAt(1).Minimum = Math.Min((min_y - ((max_y - min_y) * 0.05)), min_y - 0.01);
                }
                // These per-view settings run after the ranges above and so override them. The
                // SECV/SEC plot starts its factor axis at 0 and its y axis at 0 or lower, and adds
                // minor gridlines.
                if (sender == myNMBData)
                {
                    model.Axes.ElementAt(0).Minimum = 0;
                    model.Axes.ElementAt(1).Minimum = Math.Min(0, min_y - ((max_y - min_y) * 0.05));
                    model.Axes.ElementAt(1).MinorGridlineStyle = LineStyle.Solid;
                }
                else if (sender == myNMPLSexplVar || sender == myPLSExpGraph)
                {
                    // Explained-variance views show their RSQ values on a fixed 0 to 1 scale.
                    model.Axes.ElementAt(0).Minimum = 0;
                    model.Axes.ElementAt(1).Minimum = 0;
                    model.Axes.ElementAt(1).Maximum = 1;
                    model.Axes.ElementAt(1).MinorGridlineStyle = LineStyle.Solid;
                }
                else if (sender == myTextPlot && !str.EndsWith("++"))
                {
                    // A myTextPlot string not ending in "++" (RMSEP and factor plots, not RSQ or
                    // SEC plots) turns the legend on.
                    model.IsLegendVisible = true;
                }
                else if (sender == myNMPCAScores || sender == myPCAScores || sender == myNMPLSScores || sender == myPLSScores)
                {
                    // Score views add 0.3 to each end of the x axis so markers at the first and
                    // last factor are not cut off at the edge. lastx is used as the top end as
                    // given.
                    model.Axes.ElementAt(0).Maximum = lastx + 0.3;
                    model.Axes.ElementAt(0).Minimum = firstx - 0.3;
                }
                // The second pass builds one series per included row. Titles and name lookups use
                // the row index i, so they keep the original position even when deleted rows are
                // skipped.
                for (int i = 0; i < ns; i++)
                {
                    if (spc.l_delete == null || spc.l_delete.Length < i + 1 || spc.l_delete[i] == 0 || ns < spc.ns)
                    {
                        // dPoints and sPoints are window fields. Each included row gets new lists,
                        // so every series keeps its own points.
                        dPoints = new List<OxyPlot.DataPoint>();
                        for (int j = 0; j < nw; j++)
                        {
                            // An undefined point is inserted before column spc.nw1, unless it is
                            // the first column. This breaks the line there instead of joining the
                            // two parts of the row with a straight segment.
                            if (j > 0 && j == spc.nw1) dPoints.Add(DataPoint.Undefined);
                            // x is spaced evenly as firstx + j·(lastx − firstx)/(nw − 1). Example:
                            // nw = 5, firstx = 400, lastx = 800 gives 400, 500, 600, 700, 800.
                            dPoints.Add(new DataPoint(firstx + (j * (lastx - firstx) / (nw - 1)), toplot[i, j]));
                        }
                        sPoints = new List<ScatterPoint>();
                        for (int j = 0; j < nw; j++)
                        {
                            // Scatter points use the same spacing, but a single column (nw = 1) is
                            // placed at firstx instead of dividing by nw − 1 = 0. ppsize is the
                            // marker size.
                            if (nw > 1) sPoints.Add(new ScatterPoint(firstx + (j * (lastx - firstx) / (nw - 1)), toplot[i, j], ppsize));
                            else sPoints.Add(new ScatterPoint(firstx + (j * (lastx - firstx)), toplot[i, j], ppsize));
                        }
                        // A line series and a scatter series are prepared for every row, but only
                        // one is added to the model, chosen by view at the end of the loop. stsize
                        // is the line width.
                        var serie = new LineSeries();
                        serie.LineStyle = LineStyle.Solid;
                        serie.StrokeThickness = stsize;

                        // Diamond markers apply to the score views, the only views that add this
                        // series.
                        var scatterSerie = new ScatterSeries { MarkerType = MarkerType.Diamond };
                        if (sender == mySpectraData)
                        {
                            // In mean/SD mode the rows have a fixed meaning: 0 mean, 1 max, 2 min,
                            // 3 mean − SD, 4 mean + SD. Rows past 4 are green with no title.
                            if (meansd)
                            {
                                if (i == 0)
                                {
                                    // RedGreen switches the mean curve between red and yellow.
                                    if (RedGreen) serie.Color = OxyColor.FromRgb(250, 0, 0);
                                    else serie.Color = OxyColor.FromRgb(250, 255, 0);
                                    serie.Title = "Mean";
                                }
                                else if (i < 3)
                                {
                                    serie.Color = OxyColor.FromRgb(125, 125, 125);
                                    if (i == 1) serie.Title = "Max";
                                    else if (i == 2) serie.Title = "Min";
                                }
                                else
                                {
                                    serie.Color = OxyColor.FromRgb(0, 250, 0);
                                    if (i == 3) serie.Title = "Mean - SD";
                                    else if (i == 4) serie.Title = "Mean + SD";
                                }
                                // In the tracker format, {0} is the series title, {2} the x value
                                // and {4} the y value. The current display units are placed around
                                // them.
                                serie.TrackerFormatString = "{0}\nData point: {2:0.##} " + displayxUnit + "\n" + displayyUnit + ": {4:0.####}";
                                // Spectra series are added to the model here, before ItemsSource
                                // is set at the end of the loop. That later step fills the same
                                // object without adding it again.
                                model.Series.Add(serie);
                            }
                            else
                            {
                                int selectedCount = 0;
                                for (int k = 0; k < aktiveserie.Ns; k++)
                                {
                                    if (aktiveserie.samples[k].Selected) selectedCount++;
                                }
                                // The title gives the 1-based position and the sample name from
                                // spc.l_samplename, which needs an entry for every row drawn.
                                serie.Title = "Pos. " + (i + 1) + "\tSample: '" + spc.l_samplename[i] + "'";
                                serie.TrackerFormatString = "{0}\nData point: {2:0.##} " + displayxUnit + "\n" + displayyUnit + ": {4:0.####}";
                                model.Series.Add(serie);

                            }
                            // A hover handler is attached to the model for each drawn row, and
                            // every copy does the same work. It converts the mouse position to
                            // data coordinates with the model's x and y axes.
                            model.MouseMove += delegate (object s, OxyMouseEventArgs e)
                            {
                                // Without a wavelength table there is nothing to show, so hovering
                                // does nothing.
                                if (wavelen == null) return;
                                var position = Axis.InverseTransform(e.Position, model.Axes.ElementAt(0), model.Axes.ElementAt(1));

                                // x is rounded to two decimals and always labelled "nm", whatever
                                // the display unit is.
                                float x = (float)Math.Round(position.X, 2);
                                string text = x + " " + "nm";
                                for (int m = 0; m < wavelen.Count; m++)
                                {
                                    // Each table entry is read as a lower bound, an upper bound
                                    // and a label. The bounds are parsed as floats on every move.
                                    // Every entry whose open range strictly contains x adds its
                                    // label on a new line; for example, x = 550 matches bounds 500
                                    // and 600.
                                    if (x > float.Parse(wavelen[m][0]) && x < float.Parse(wavelen[m][1]))
                                        text += "\n" + wavelen[m][2];
                                }
                                // The text is only shown while x lies strictly between spc.sw and
                                // spc.ew. Outside that range the info box is cleared.
                                if (x > spc.sw && x < spc.ew) WLInfo.Text = text;
                                else WLInfo.Text = "";
                            };
                        }
                        else if (sender == mySourcePlot)
                        {
                            // Source spectra are green and target spectra blue, each with its own
                            // units in the tracker.
                            serie.Title = "Pos. " + (i + 1) + "\tSample: '" + sspc.l_samplename[i] + "'";
                            serie.TrackerFormatString = "{0}\nData point: {2:0.##} " + source.xUnit + "\n" + source.yUnit + ": {4:0.####}";
                            serie.Color = OxyColor.FromRgb(0, 250, 0);
                        }
                        else if (sender == myTargetPlot)
                        {
                            serie.Title = "Pos. " + (i + 1) + "\tSample: '" + tspc.l_samplename[i] + "'";
                            serie.TrackerFormatString = "{0}\nData point: {2:0.##} " + target.xUnit + "\n" + target.yUnit + ": {4:0.####}";
                            serie.Color = OxyColor.FromRgb(0, 0, 250);
                        }
                        else if (sender == myBothPlot)
                        {
                            // The combined view has two halves: rows below ns/2 are green and the
                            // rest blue. Names for the blue half come from index i − tspc.ns/2.
                            // Example: ns = tspc.ns = 6, so row 4 is blue and named from index 1.
                            // With a single row neither branch runs, and the series gets no title
                            // and OxyPlot's automatic colour.
                            if (ns > 1 && i < ns / 2)
                            {
                                serie.Color = OxyColor.FromRgb(0, 250, 0);
                                serie.Title = "Pos. " + (i + 1) + "\tSample: '" + tspc.l_samplename[i] + "'";
                            }
                            else if (ns > 1)
                            {
                                serie.Color = OxyColor.FromRgb(0, 0, 250);
                                serie.Title = "Pos. " + (i + 1) + "\tSample: '" + tspc.l_samplename[i - tspc.ns / 2] + "'";
                            }
                            serie.TrackerFormatString = "{0}\nData point: {2:0.##} \n: {4:0.####}";
                        }
                        else if (sender == myDiffPlot)
                        {
                            // Difference curves are blue and named from tspc.l_samplename by row.
                            serie.Color = OxyColor.FromRgb(0, 0, 250);
                            serie.Title = "Pos. " + (i + 1) + "\tSample: '" + tspc.l_samplename[i] + "'";
                            serie.TrackerFormatString = "{0}\nData point: {2:0.##} \n: {4:0.####}";
                        }
                        else if (sender == myWSourcePlot)
                        {
                            // When ns equals spc.ns, each row is one sample with automatic
                            // colours. Otherwise the first ns/2 rows are green and the rest blue.
                            // Names for the rest come from index i − spc.ns, which stays in range
                            // when the rows run from spc.ns onward, as with ns = 2·spc.ns.
                            // Example: spc.ns = 4 and ns = 8 make row 5 blue and named from index
                            // 1.
                            if (ns == spc.ns) serie.Title = "Pos. " + (i + 1) + "\tSample: '" + spc.l_samplename[i] + "'";
                            else if (i < ns / 2)
                            {
                                serie.Color = OxyColor.FromRgb(0, 250, 0);
                                serie.Title = "Pos. " + (i + 1) + "\tSample: '" + spc.l_samplename[i] + "'";
                            }
                            else
                            {
                                serie.Color = OxyColor.FromRgb(0, 0, 250);
                                serie.Title = "Pos. " + (i + 1) + "\tSample: '" + spc.l_samplename[i - spc.ns] + "'";
                            }
                            serie.TrackerFormatString = "{0}\nData point: {2:0.##} \n: {4:0.####}";
                        }
                        else if (sender == myTextPlot && str.Length > 0 && str.EndsWith("++++"))
                        {
                            // The four-character "++++" flag is stripped, so the series title
                            // shows only the caller's text.
                            serie.Title = str.Substring(0, str.Length - 4);
                            serie.TrackerFormatString = "{0}\nData point: {2:0}\nSEC: {4:0.###}";
                        }
                        else if (sender == myTextPlot && str.Length > 0 && str.EndsWith("++"))
                        {
                            // The two-character "++" flag is stripped the same way.
                            serie.Title = str.Substring(0, str.Length - 2);
                            serie.TrackerFormatString = "{0}\nData point: {2:0}\nRSQ: {4:0.####}";
                        }
                        else if (sender == myTextPlot && str.Length == 0)
                        {
                            // With an empty str each row is one constituent, titled from
                            // tspc.const_name[i], and x is the sample count n.
                            serie.Title = tspc.const_name[i];
                            serie.TrackerFormatString = "{0}\nn: {2:0}\nRMSEP: {4:0.###}";
                        }
                        else if (sender == myTextPlot)
                        {
                            serie.Title = str;
                            serie.TrackerFormatString = "{0}\nn: {2:0}\nRMSEP: {4:0.###}";
                        }
                        else if (sender == myNMPLSbVector || sender == myBData)
                        {
                            // Row 0 is the B vector in green, and rows 1 and 2 are the two grey
                            // confidence-limit curves with the same title. Any further rows keep
                            // automatic styling.
                            if (i == 0)
                            {
                                serie.Title = "B vector";
                                serie.Color = OxyColor.FromRgb(0, 200, 0);
                                serie.TrackerFormatString = "{0}\nElement: {2:0}\nB value: {4:0.####}";
                            }
                            else if (i == 1)
                            {
                                serie.Title = "confidence limit";
                                serie.Color = OxyColor.FromRgb(100, 100, 100);
                                serie.StrokeThickness = stsize;
                                serie.TrackerFormatString = "{0}\nElement: {2:0}\nB value: {4:0.####}";
                            }
                            else if (i == 2)
                            {
                                serie.Title = "confidence limit";
                                serie.Color = OxyColor.FromRgb(100, 100, 100);
                                serie.StrokeThickness = stsize;
                                serie.TrackerFormatString = "{0}\nElement: {2:0}\nB value: {4:0.####}";
                            }
                        }
                        else if (sender == myNMBData)
                        {
                            if (i == 0)
                            {
                                // The rows are SECV, SEC and the SD of repeat samples. SEC is red
                                // or yellow depending on RedGreen.
                                serie.Title = "SECV";
                                serie.Color = OxyColor.FromRgb(0, 200, 0);
                                serie.TrackerFormatString = "SECV\nFactor: {2:0.#}\nRMSECV: {4:0.###}";
                            }
                            else if (i == 1)
                            {
                                serie.Title = "SEC";
                                if (RedGreen) serie.Color = OxyColor.FromRgb(200, 0, 0);
                                else serie.Color = OxyColor.FromRgb(200, 200, 0);
                                serie.TrackerFormatString = "SEC\nFactor: {2:0.#}\nRMSEC: {4:0.###}";
                            }
                            else if (i == 2)
                            {
                                serie.Title = "SD rep samples";
                                serie.Color = OxyColor.FromRgb(0, 0, 200);
                                serie.TrackerFormatString = "SD rep\nFactor: {2:0.#}\nSD: {4:0.###}";
                            }
                            // Each of these series gets a click handler that picks a model factor
                            // straight from the chart. The handler works on the rows of the factor
                            // list and on the selected PLS model.
                            serie.MouseDown += delegate (object s, OxyMouseDownEventArgs e)
                            {
                                // InverseTransform turns the click's screen position into data
                                // coordinates on this series' axes. x rounded to a whole number is
                                // the factor, so a click at 2.6 picks factor 3.
                                int factorNumber = (int)Math.Round(((s) as LineSeries)
                                      .InverseTransform(e.Position).X, 0);
                                int y = (int)Math.Round(((s) as LineSeries)
                                      .InverseTransform(e.Position).Y, 0);
                                if (e.ChangedButton == OxyMouseButton.Right)
                                {
                                    // The factor list is zero-based while factor numbers start at
                                    // 1, hence factorNumber − 1. Example: clicking near factor 3 selects row
                                    // 2.
                                    myNewPLSModelFactorData.SelectedIndex = factorNumber - 1;
                                    // CurrentItem is synced to the new selection, then
                                    // OnFactorListSelect runs as if the row had been picked in the
                                    // list.
                                    myNewPLSModelFactorData.CurrentItem = myNewPLSModelFactorData.SelectedItem;
                                    OnFactorListSelect();
                                    // A right click also asks whether to keep this factor for the
                                    // selected model. The dialog shows the model name and the
                                    // factor number.
                                    MessageBoxResult result = MessageBox.Show("Settings for model " + (myNewPLSModelData.SelectedItem as PLSModel).Name + "\n\nFactor: " + factorNumber.ToString(), "", MessageBoxButton.YesNo);
                                    // On Yes, the model's Factor is set to the clicked number.
                                    // Then every factor of the selected model is rewritten so only
                                    // index factorNumber − 1 is Selected. A click past the last
                                    // factor leaves none selected.
                                    if (result == MessageBoxResult.Yes)
                                    {
                                        (myNewPLSModelData.SelectedItem as PLSModel).Factor = factorNumber;
                                        for (int l = 0; l < newPLSModels.ElementAt(myNewPLSModelData.SelectedIndex).factors.Count; l++)
                                        {
                                            if (l == factorNumber - 1)
                                            {
                                                newPLSModels.ElementAt(myNewPLSModelData.SelectedIndex).factors.ElementAt(l).Selected = true;
                                            }
                                            else newPLSModels.ElementAt(myNewPLSModelData.SelectedIndex).factors.ElementAt(l).Selected = false;
                                        }
                                        // Setting ItemsSource to null and back makes the grid
                                        // rebuild its rows, so the changed Selected flags appear.
                                        myNewPLSModelFactorData.ItemsSource = null;
                                        if (myNewPLSModelData.SelectedIndex < 0) return;
                                        myNewPLSModelFactorData.ItemsSource = newPLSModels.ElementAt(myNewPLSModelData.SelectedIndex).factors;
                                    }
                                    // Marking the event handled stops OxyPlot's default
                                    // right-button action from also running after the dialog.
                                    e.Handled = true;
                                }
                                else if (e.ChangedButton == OxyMouseButton.Left)
                                {
                                    // A left click only selects the factor row, with no dialog and
                                    // no change to the model. The event is left unhandled, so the
                                    // plot's own left-click behaviour still runs.
                                    myNewPLSModelFactorData.SelectedIndex = factorNumber - 1;
                                    myNewPLSModelFactorData.CurrentItem = myNewPLSModelFactorData.SelectedItem;
                                    OnFactorListSelect();
                                }
                            };
                        }
                        else if (sender == myNMPLSexplVar || sender == myPLSExpGraph)
                        {
                            // Row 0 is RSQ_CV in green and row 1 is RSQ_Cal in orange; further
                            // rows keep automatic styling.
                            if (i == 0)
                            {
                                serie.Title = "RSQ_CV";
                                serie.Color = OxyColor.FromRgb(0, 200, 0);
                                serie.TrackerFormatString = "RSQ_CV\nFactor: {2:0.#}\nRSQ: {4:0.####}";
                            }
                            if (i == 1)
                            {
                                serie.Title = "RSQ_Cal";
                                serie.Color = OxyColor.FromRgb(255, 165, 0);
                                serie.TrackerFormatString = "RSQ_Cal\nFactor: {2:0.#}\nRSQ: {4:0.####}";
                            }
                        }
                        else if (sender == myPLSFactorGraph)
                        {
                            if (i == 0)
                            {
                                // Rows 0 to 2 are RMSECV, SEC and RMSEP. RMSEP uses the same
                                // red/yellow RedGreen switch as other curves.
                                serie.Title = "RMSECV";
                                serie.Color = OxyColor.FromRgb(0, 200, 0);
                                serie.TrackerFormatString = "RMSECV\nFactor: {2:0.#}\nRSQ: {4:0.####}";
                            }
                            if (i == 1)
                            {
                                serie.Title = "SEC";
                                serie.Color = OxyColor.FromRgb(255, 165, 0);
                                serie.TrackerFormatString = "SEC\nFactor: {2:0.#}\nRSQ: {4:0.####}";
                            }
                            if (i == 2)
                            {
                                serie.Title = "RMSEP";
                                if (RedGreen) serie.Color = OxyColor.FromRgb(200, 0, 0);
                                else serie.Color = OxyColor.FromRgb(200, 200, 0);
                                serie.TrackerFormatString = "RMSEP\nFactor: {2:0.#}\nRSQ: {4:0.####}";
                            }
                        }
                        else if (sender == myNMPCALoadings || sender == myPCALoadingsData || sender == myNMPLSLoadings || sender == myPLSLoadingsData || sender == myNMPLSWeights)
                        {
                            // Loading and weight views title each row by its 1-based number.
                            serie.Title = (i + 1).ToString();
                            serie.TrackerFormatString = "Factor {0}\nElement: {2:0.#}\nValue: {4:0.###}";
                        }
                        else if (sender == myNMPCAScores || sender == myPCAScores || sender == myNMPLSScores || sender == myPLSScores)
                        {
                            // Score views fill the scatter series, titled by the 1-based row
                            // number, so each row shows as markers.
                            scatterSerie.Title = (i + 1).ToString();
                            scatterSerie.TrackerFormatString = "Sample {0}\nFactor: {2:0.#}\nValue: {4:0.###}";
                        }
                        else if (sender == myNMPCA2D)
                        {
                            serie.Title = (i + 1).ToString();
                            // In the 2D score view the tracker reads x as one factor's score and y
                            // as another's.
                            serie.TrackerFormatString = "Sample {0}\nScore for factor x: {2:0.##}\nScore for factor y: {4:0.##}";
                        }
                        else if (sender == myrPLSWeights)
                        {
                            serie.Title = (i + 1).ToString();
                            serie.TrackerFormatString = "Weight: {2:0.##}\nfor datapoint: {4:0.##}";
                        }
                        else if (sender.Equals(myNMBPCAData))
                        {
                            serie.TrackerFormatString = "Factor: {2:0.#}\nRSQ: {4:0.####}";
                        }
                        else if (sender.Equals(myBData))
                        {
                            serie.TrackerFormatString = "Wavelength: {2:0.##}\nb: {4:0.####}";
                        }
                        else if (sender.Equals(myPLSSpectraPlot) || sender.Equals(myLOCALSpectraPlot) || sender.Equals(myPCASpectraPlot) || sender.Equals(mySVMSpectraPlot) || sender.Equals(myMLRSpectraPlot) || sender.Equals(myANNSpectraPlot) || sender.Equals(myDASpectraPlot))
                        {
                            // Spectra on the model tabs show only the title, position and sample
                            // name, in the tracker.
                            serie.Title = "Pos. " + (i + 1) + "\nSample: '" + spc.l_samplename[i] + "'";
                            serie.TrackerFormatString = "{0}";
                        }
                        else if (sender == myNANNPlot3a)
                        {
                            // Each row is one hidden neuron. x is the input neuron and y the
                            // weight.
                            serie.Title = (i + 1).ToString();
                            serie.TrackerFormatString = "Hidden neuron: {0}\nInput neuron: {2:0.##}\nWeight: {4:0.####}";
                        }
                        else if (sender == myNANNPlot3b)
                        {
                            serie.Title = (i + 1).ToString();
                            // This view holds weights from hidden neurons to the output neuron,
                            // with x as the hidden neuron.
                            serie.TrackerFormatString = "Output neuron\nHidden neuron: {2:0.##}\nWeight: {4:0.####}";
                        }
                        // Only score views add their scatter series; every other view attaches the
                        // row's points to the line series.
                        if (sender == myNMPCAScores || sender == myPCAScores || sender == myNMPLSScores || sender == myPLSScores)
                        {
                            scatterSerie.ItemsSource = sPoints;
                            model.Series.Add(scatterSerie);
                        }
                        else
                        {
                            serie.ItemsSource = dPoints;
                            // The main spectra view already added its series, so only the line
                            // width is set here.
                            if (sender == mySpectraData)
                            {
                                serie.StrokeThickness = stsize;
                            }
                            else model.Series.Add(serie);
                        }
                    }
                }
                // The x axis title for spectra comes from the display unit. cm-1 gives Wavenumber,
                // Hz gives Frequency, a length unit gives Wavelength, and any other unit is used
                // as the title as it is.
                if (sender == mySpectraData)
                {
                    if (displayxUnit == "cm-1") model.Axes.ElementAt(0).Title = "Wavenumber [" + displayxUnit + "]";
                    else if (displayxUnit == "Hz") model.Axes.ElementAt(0).Title = "Frequency [" + displayxUnit + "]";
                    else if (displayxUnit == "m" || displayxUnit == "cm" || displayxUnit == "mm" || displayxUnit == "µm" || displayxUnit == "nm") model.Axes.ElementAt(0).Title = "Wavelength in [" + displayxUnit + "]";
                    else model.Axes.ElementAt(0).Title = displayxUnit;
                }
                else if (sender == myNMBData || sender == myPLSFactorGraph) model.Axes.ElementAt(0).Title = "Factor";
                else if (sender == myNMPLSexplVar || sender == myPLSExpGraph) model.Axes.ElementAt(0).Title = "Factor";
                else if (sender == myNMPLSbVector || sender == myNMPLSLoadings || sender == myNMPLSWeights || sender == myNMPCALoadings) model.Axes.ElementAt(0).Title = "Element";
                else if (sender == myTextPlot && str.Length > 0 && str.EndsWith("++")) model.Axes.ElementAt(0).Title = "Wavelength";
                else if (sender == myTextPlot && str.Length > 0) model.Axes.ElementAt(0).Title = "Factor";
                else if (sender == myTextPlot) model.Axes.ElementAt(0).Title = "sample";
                else if (sender == myNMBPCAData || sender == myNMPLSScores || sender == myPLSScores || sender == myNMPCAScores) model.Axes.ElementAt(0).Title = "Factors";
                else if (sender == myBData) model.Axes.ElementAt(0).Title = "Wavelength";
                else if (sender == myPLSLoadingsData) model.Axes.ElementAt(0).Title = "Wavelength";
                else if (sender == myPCALoadingsData) model.Axes.ElementAt(0).Title = "Wavelength";
                else if (sender == myNANNPlot3a || sender == myNANNPlot3b) model.Axes.ElementAt(0).Title = "Neuron";
                else if (sender.Equals(mySourcePlot) || sender.Equals(myTargetPlot) || sender.Equals(myBothPlot) || sender.Equals(myDiffPlot) || sender.Equals(myAddPlot) || sender.Equals(myMultPlot) || sender.Equals(myQuadPlot) || sender.Equals(myRSQPlot) || sender.Equals(myRSEPlot))
                {
                    // Comparison views overwrite the shared display units with the source's units.
                    // The spectra branch only refills them when empty, so these units stay in
                    // effect for the next main spectra plot.
                    displayxUnit = source.xUnit;
                    displayyUnit = source.yUnit;
                    if (displayxUnit == "cm-1") model.Axes.ElementAt(0).Title = "Wavenumber [" + displayxUnit + "]";
                    else if (displayxUnit == "Hz") model.Axes.ElementAt(0).Title = "Frequency [" + displayxUnit + "]";
                    else if (displayxUnit == "m" || displayxUnit == "cm" || displayxUnit == "mm" || displayxUnit == "µm" || displayxUnit == "nm") model.Axes.ElementAt(0).Title = "Wavelength in [" + displayxUnit + "]";
                    else model.Axes.ElementAt(0).Title = displayxUnit;
                }
                else if (sender.Equals(myTrimPlot))
                {
                    // The trim view takes the source units too and uses the same title rules.
                    displayxUnit = source.xUnit;
                    displayyUnit = source.yUnit;
                    if (displayxUnit == "cm-1") model.Axes.ElementAt(0).Title = "Wavenumber [" + displayxUnit + "]";
                    else if (displayxUnit == "Hz") model.Axes.ElementAt(0).Title = "Frequency [" + displayxUnit + "]";
                    else if (displayxUnit == "m" || displayxUnit == "cm" || displayxUnit == "mm" || displayxUnit == "µm" || displayxUnit == "nm") model.Axes.ElementAt(0).Title = "Wavelength in [" + displayxUnit + "]";
                    else model.Axes.ElementAt(0).Title = displayxUnit;
                }

                // The y axis title is the display unit for spectra and comparison views, and a
                // fixed statistic name for the analysis views. Views not listed get no y title.
                if (sender == mySpectraData) model.Axes.ElementAt(1).Title = displayyUnit;
                else if (sender.Equals(mySourcePlot) || sender.Equals(myTargetPlot) || sender.Equals(myBothPlot) || sender.Equals(myDiffPlot) || sender.Equals(myAddPlot) || sender.Equals(myMultPlot) || sender.Equals(myQuadPlot) || sender.Equals(myRSQPlot) || sender.Equals(myRSEPlot))
                {
                    model.Axes.ElementAt(1).Title = displayyUnit;
                }
                else if (sender.Equals(myTrimPlot) || sender.Equals(myTrimedPlot))
                {
                    model.Axes.ElementAt(1).Title = displayyUnit;
                }
                else if (sender == myNMBData || sender == myPLSFactorGraph) model.Axes.ElementAt(1).Title = "SEC/RMSECV/RMSEP";
                else if (sender == myNMPLSexplVar || sender == myPLSExpGraph) model.Axes.ElementAt(1).Title = "RSQ_CV/RSQ_Cal";
                else if (sender == myNMPLSbVector) model.Axes.ElementAt(1).Title = "Value of B vector";
                else if (sender == myTextPlot && str.Length > 0 && str.EndsWith("++++")) model.Axes.ElementAt(1).Title = "SEC";
                else if (sender == myTextPlot && str.Length > 0 && str.EndsWith("++")) model.Axes.ElementAt(1).Title = "RSQ";
                else if (sender == myTextPlot && str.Length > 0) model.Axes.ElementAt(1).Title = "RMSECV";
                else if (sender == myTextPlot) model.Axes.ElementAt(1).Title = "RRMSEP";
                else if (sender == myNMBPCAData) model.Axes.ElementAt(1).Title = "RSQ";
                else if (sender == myBData) model.Axes.ElementAt(1).Title = "b";
                else if (sender == myPLSLoadingsData) model.Axes.ElementAt(1).Title = "Value";
                else if (sender == myPCALoadingsData) model.Axes.ElementAt(1).Title = "Value";
                else if (sender == myNANNPlot3a || sender == myNANNPlot3b) model.Axes.ElementAt(1).Title = "Weight";
                // The view is made visible first. Several branches below set fixed Width and
                // Height from the measured ActualWidth and ActualHeight of grid columns and rows.
                sender.Visibility = Visibility.Visible;
                if (sender == mySpectraData)
                {
                }
                else if (sender.Equals(myNMBData) || sender.Equals(myNMPLSexplVar))
                {
                    // The two PLS charts are square. Width is half of the two columns' width minus
                    // 10, height is the row height minus 80, and the smaller wins, with a floor of
                    // 100. Example: columns of 400 and 400 with a row height of 300 give 390 and
                    // 220, so the plot is 220 × 220.
                    sender.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2 - 10;
                    sender.Height = PLSr1.ActualHeight - 80;
                    sender.Height = Math.Min(sender.Height, sender.Width);
                    sender.Width = sender.Height;
                    if (sender.Height < 100) sender.Height = 100;
                    if (sender.Width < 100) sender.Width = 100;
                }
                else if (sender.Equals(myNMPLSbVector))
                {
                    // The b-vector view first splits the PLS grid into two equal tab columns. The
                    // plot then becomes a square sized by the smaller of the tab's height and its
                    // column width minus 20.
                    TabPLSGrid.Width = PLSc0.ActualWidth + PLSc1.ActualWidth;
                    TabPLS1c.Width = new GridLength((PLSc0.ActualWidth + PLSc1.ActualWidth) / 2);
                    TabPLS2c.Width = new GridLength((PLSc0.ActualWidth + PLSc1.ActualWidth) / 2);
                    TabControlPLS1.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
                    TabControlPLS2.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
                    sender.Width = Math.Min(TabPLS2h.ActualHeight, TabPLS2c.ActualWidth - 20);
                    sender.Height = sender.Width;
                }
                else if (sender.Equals(myNMPLSbVector) || sender.Equals(myBData) || sender.Equals(myNMPLSLoadings) || sender.Equals(myPLSLoadingsData) || sender.Equals(myNMPLSScores) || sender == myNMPLSWeights) { }
                else if (sender.Equals(myNMPLS2D)) { }
                else if (sender.Equals(myNMPCALoadings) || sender.Equals(myNMPCAScores)) { }
                else if (sender.Equals(myNMBPCAData)) { }
                else if (sender.Equals(myNMPCA2D)) { }
                else if (sender.Equals(myPCASpectraPlot))
                {
                    // Model-tab spectra plots fill their grid cell minus 50 in width and 150 in
                    // height. Any result under 100 is replaced by 200.
                    sender.Width = nmPCAc1.ActualWidth - 50;
                    sender.Height = nmPCAr1.ActualHeight - 150;
                    if (sender.Height < 100) sender.Height = 200;
                    if (sender.Width < 100) sender.Width = 200;
                }
                else if (sender.Equals(myPLSSpectraPlot))
                {
                    sender.Width = nmPLSc1.ActualWidth - 50;
                    sender.Height = nmPLSr1.ActualHeight - 150;
                    if (sender.Height < 100) sender.Height = 200;
                    if (sender.Width < 100) sender.Width = 200;
                }
                else if (sender.Equals(myLOCALSpectraPlot))
                {
                    sender.Width = nmLOCALc1.ActualWidth - 50;
                    sender.Height = nmLOCALr1.ActualHeight - 150;
                    if (sender.Height < 100) sender.Height = 200;
                    if (sender.Width < 100) sender.Width = 200;
                }
                else if (sender.Equals(mySVMSpectraPlot))
                {
                    sender.Width = nmSVMc1.ActualWidth - 50;
                    sender.Height = nmSVMr1.ActualHeight - 150;
                    if (sender.Height < 100) sender.Height = 200;
                    if (sender.Width < 100) sender.Width = 200;
                }
                else if (sender.Equals(myANNSpectraPlot))
                {
                    sender.Width = nmANNc1.ActualWidth - 50;
                    sender.Height = nmANNr1.ActualHeight - 150;
                    if (sender.Height < 100) sender.Height = 200;
                    if (sender.Width < 100) sender.Width = 200;
                }
                else if (sender.Equals(myDASpectraPlot))
                {
                    // This view is sized from the same grid cells as the ANN spectra plot.
                    sender.Width = nmANNc1.ActualWidth - 50;
                    sender.Height = nmANNr1.ActualHeight - 150;
                    if (sender.Height < 100) sender.Height = 200;
                    if (sender.Width < 100) sender.Width = 200;
                }
                else if (sender.Equals(myMLRSpectraPlot))
                {
                    sender.Width = nmMLRc1.ActualWidth - 50;
                    sender.Height = nmMLRr1.ActualHeight - 150;
                    if (sender.Height < 100) sender.Height = 200;
                    if (sender.Width < 100) sender.Width = 200;
                }
                else if (sender.Equals(myTextPlot)) { }
                else if (sender.Equals(myBothPlot) || sender.Equals(myDiffPlot) || sender.Equals(myAddPlot) || sender.Equals(myMultPlot) || sender.Equals(myQuadPlot) || sender.Equals(myRSQPlot) || sender.Equals(myRSEPlot))
                {
                    string name = sender.Name;
                    // Comparison plots take a third of the window height after subtracting 220; a
                    // window of 820 gives 200 each.
                    sender.Height = (this.Height - 220) / 3;
                    // The step is computed when both extremes are clearly away from zero or the
                    // axis span is wider than 0.001. Otherwise a fixed step of 0.0001 is used.
                    if ((Math.Abs(max_y) > 0.001 && Math.Abs(min_y) > 0.001) || (model.Axes.ElementAt(1).Maximum - model.Axes.ElementAt(1).Minimum) > 0.001)
                    {
                        // The major step is a fifth of the y axis range, multiplied by ten until
                        // it passes 1, rounded to a whole number, then divided back, which leaves
                        // one significant digit. Example: a range of 0.37 gives 0.074, then 0.74,
                        // then 7.4 after two multiplications; rounding gives 7, and dividing by
                        // 100 gives 0.07.
                        double majorStep = (model.Axes.ElementAt(1).Maximum - model.Axes.ElementAt(1).Minimum) / 5;
                        int reps = 0;
                        // If ten multiplications never pass 1, the step is left unrounded and
                        // divided by 10^10, which returns it to its starting value.
                        for (int k = 0; k < 10; k++)
                        {
                            majorStep *= 10;
                            reps = k + 1;
                            if (majorStep > 1)
                            {
                                majorStep = Math.Round(majorStep, 0);
                                break;
                            }
                        }
                        majorStep /= Math.Pow(10, reps);
                        // The computed step is only applied when the data themselves span more
                        // than 0.0001. Otherwise the axis keeps its automatic step.
                        if (Math.Abs(max_y - min_y) > 0.0001) model.Axes.ElementAt(1).MajorStep = majorStep;
                    }
                    else model.Axes.ElementAt(1).MajorStep = 0.0001;
                }
                Console.Out.WriteLine(DateTime.Now.ToString("mm:ss.ffff"));
                // Assigning the model replaces the view's previous model and makes it draw the new
                // one.
                sender.Model = model;
                // The series-selection handler is attached only for the main spectra view, after
                // the model is assigned.
                if (sender == mySpectraData) model.MouseDown += CheckIfLineSeriesHasBeenSelected;
                Console.Out.WriteLine(DateTime.Now.ToString("mm:ss.ffff"));
            }
            catch (OutOfMemoryException err)
            {
                string st = err.Message;
                // Running out of memory is reported with the row and column counts that were
                // requested.
                OnError("Out of Memory.\n\nToo many spectra ('" + ns + "') or datapoints ('" + nw + "') to plot.");
            }
            catch (Exception err)
            {
                // Any other exception shows its stack trace in a dialog, so nothing reaches the
                // caller.
                MessageBox.Show(err.StackTrace);
            }
        }

    }
}
