/*
 * Builds OxyPlot models for WPF PlotView controls and assigns each model to the control it draws.
 * Three kinds of plot are made: scatter plots of paired values, one scatter series per column
 * plotted against the row means or a chosen column, and line plots of spectra. The double[][]
 * overload copies its data into a float matrix and forwards it, and the two-argument-plus-count
 * overload forwards the field tspect. In every method, the PlotView passed as sender decides the
 * control's size, the titles, the tracker text and how the axis ranges are computed. The methods
 * share state through fields: sPoints and dPoints are replaced on every call, and ppsize, stsize,
 * RedGreen, xvsy, spc and aktiveserie are read. PaintNetGraphOnCanvas adds to a model that already
 * exists, so repeated calls draw on top of earlier ones, and the counter field picks a new color
 * for each call.
 */
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.DecisionTrees.Learning;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Math;
using Accord.Math.Optimization.Losses;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics.Kernels;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Solvers;
using MathNet.Numerics.Statistics;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using Newtonsoft.Json;
using OxyPlot;
using LineStyle = OxyPlot.LineStyle;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;
using RDotNet;
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Speech.Synthesis;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Color = System.Drawing.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using DataTable = System.Data.DataTable;
using Ellipse = System.Windows.Shapes.Ellipse;
using File = System.IO.File;
using Label = System.Windows.Controls.Label;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using LineSeries = OxyPlot.Series.LineSeries;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using PointAnnotation = OxyPlot.Annotations.PointAnnotation;
using Rectangle = System.Windows.Shapes.Rectangle;
using ScatterPoint = OxyPlot.Series.ScatterPoint;
using ScatterSeries = OxyPlot.Series.ScatterSeries;
using Thickness = System.Windows.Thickness;
using Timer = System.Timers.Timer;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Plots the results on a canvas (2D)
        /// </summary>
        /// <param name="sender">Sender usually the 'return' button</param>
        /// <param name="ns">Number of spectra to plot</param>
        private void PaintValOnCanvas(PlotView sender, int ns)
        {
            // The call has three arguments, so it resolves to the float[,] overload; ns must not
            // exceed the number of rows in the field tspect.
            PaintValOnCanvas(sender, tspect, ns);
        }

        /// <summary>
        /// Plots the results on a canvas (2D)
        /// </summary>
        /// <param name="sender">Sender usually the 'return' button</param>
        /// <param name="tspect">Data to plot (typically results from cross validation)</param>
        private void PaintValOnCanvas(PlotView sender, double[][] tspect)
        {
            // The column count is taken from the first row, so tspect needs at least one row, and
            // no later row may be longer than the first.
            var matrix = new float[tspect.Length, tspect[0].Length];
            for (var rowIndex = 0; rowIndex < tspect.Length; ++rowIndex)
            {
                for (var columnIndex = 0; columnIndex < tspect[rowIndex].Length; ++columnIndex)
                    matrix[rowIndex, columnIndex] = (float)tspect[rowIndex][columnIndex];
            }
            // Every row is plotted, so ns equals the row count.
            PaintValOnCanvas(sender, matrix, tspect.Length);
        }

        /// <summary>
        /// Plots the results on a canvas (2D)
        /// </summary>
        /// <param name="sender">Sender usually the 'return' button</param>
        /// <param name="tspect">Data to plot (x,y, )</param>
        /// <param name="ns">Number of spectra to plot</param>
        private void PaintValOnCanvas(PlotView sender, float[,] tspect, int ns)
        {
            var model1 = new PlotModel();
            if (sender.Equals(myNMPLS2D))
            {
                // The PLS 2D plot is made square, using the smaller of half the combined column
                // widths less 10 and the row height less 80, with a floor of 100. For example,
                // column widths of 600 and 400 give a width of 490, and a row height of 380 gives
                // a height of 300, so both become 300.
                sender.Width = PLSc0.ActualWidth / 2.0 + PLSc1.ActualWidth / 2.0 - 10.0;
                sender.Height = PLSr1.ActualHeight - 80.0;
                sender.Height = Math.Min(sender.Height, sender.Width);
                sender.Width = sender.Height;
                if (sender.Height < 100.0) sender.Height = 100.0;
                if (sender.Width < 100.0) sender.Width = 100.0;
            }
            else if (sender.Equals(myNMPCA2D))
            {
            }
            else if (sender.Equals(mySpectraData) && xvsy)
            {
                // GetValueOrDefault treats an unset radio button as unchecked. If no pair of
                // buttons matches, the title stays empty.
                if (myRB11.IsChecked.GetValueOrDefault() && myRB21.IsChecked.GetValueOrDefault())
                    model1.Title = "Absorbance vs. absorbance";
                else if (myRB12.IsChecked.GetValueOrDefault() && myRB21.IsChecked.GetValueOrDefault())
                    model1.Title = "Constituent vs. absorbance";
                else if (myRB11.IsChecked.GetValueOrDefault() && myRB22.IsChecked.GetValueOrDefault())
                    model1.Title = "Absorbance vs. constituent";
                else if (myRB12.IsChecked.GetValueOrDefault() && myRB22.IsChecked.GetValueOrDefault())
                    model1.Title = "Constituent vs. constituent";
            }
            // Only columns 0 and 1 are used, as X and Y. Each point's value and tag hold its
            // 1-based row position, which the tracker strings show through {Tag}.
            sPoints = new List<ScatterPoint>();
            for (var index = 0; index < ns; ++index) sPoints.Add(new ScatterPoint(tspect[index, 0], tspect[index, 1],
                ppsize, index + 1, (object)(index + 1)));
            var scatterSeries = new ScatterSeries { ItemsSource = sPoints };
            // In OxyPlot tracker strings, {2} is the point's X and {4} is its Y. The branches
            // below replace this default for particular plots.
            scatterSeries.TrackerFormatString = "{0}\nxx: {2:0.##}\nyy: {4:0.##}";
            if (sender.Equals(myPLSPlot))
            {
                scatterSeries.TrackerFormatString = "{Tag}\nRef: {2:0.##}\nNIRS: {4:0.##}";
            }
            else if (sender.Equals(mySpectraData) && xvsy)
            {
                scatterSeries.TrackerFormatString = "Pos. {Tag}\nX: {2:0.####}\nY: {4:0.####}";
            }
            else if (sender.Equals(mySpectraData) && !xvsy)
            {

                scatterSeries.TrackerFormatString = "Pos. {Tag}\nX: {2:0.####}\nY: {4:0.####}";
            }
            else if (sender.Equals(myNMPCA2D))
            {
                scatterSeries.TrackerFormatString = "Sample {Tag}\nScore for factor x: {2:0.##}\nScore for factor y: {4:0.##}";
            }
            else if (sender.Equals(myTextPlot))
            {
                scatterSeries.TrackerFormatString = "Sample at position: {Tag}";
            }
            model1.Series.Add(scatterSeries);
            // The ranges start from the sentinels +/-1,000,000. A value only replaces a sentinel
            // when it lies beyond it, so for example if every value is above 1,000,000, the
            // minimum stays at 1,000,000.
            var miniY = 1000000.0;
            var maxiY = -1000000.0;
            var miniX = 1000000.0;
            var maxiX = -1000000.0;
            // By default the Y range covers both columns together, and the X range keeps its
            // sentinels unless one of the branches below sets it.
            for (var index = 0; index < ns; ++index)
            {
                if (tspect[index, 0] > maxiY) maxiY = tspect[index, 0];
                if (tspect[index, 1] > maxiY) maxiY = tspect[index, 1];
                if (tspect[index, 0] < miniY) miniY = tspect[index, 0];
                if (tspect[index, 1] < miniY) miniY = tspect[index, 1];
            }
            // For PCA scores and for the spectra plot when xvsy is off, X spans column 0 only,
            // while Y still spans both columns.
            if (sender.Equals(myNMPCA2D) || (sender.Equals(mySpectraData) && !xvsy))
            {
                for (var index = 0; index < ns; ++index)
                {
                    if (tspect[index, 0] > maxiX) maxiX = tspect[index, 0];
                    if (tspect[index, 0] < miniX) miniX = tspect[index, 0];
                }
            }
            else if (sender.Equals(mySVMxePlot) || sender.Equals(myANNxePlot) || (sender.Equals(mySpectraData) && xvsy))
            {
                // For error plots and for the spectra plot in x-vs-y mode, all four limits are
                // reset, so each axis spans only its own column.
                miniY = 1000000.0;
                maxiX = -1000000.0;
                miniX = 1000000.0;
                maxiY = -1000000.0;
                for (var index = 0; index < ns; ++index)
                {
                    if (tspect[index, 0] > maxiX) maxiX = tspect[index, 0];
                    if (tspect[index, 1] > maxiY) maxiY = tspect[index, 1];
                    if (tspect[index, 0] < miniX) miniX = tspect[index, 0];
                    if (tspect[index, 1] < miniY) miniY = tspect[index, 1];
                }
            }
            if (sender.Equals(mySpectraData) && xvsy && myRB11.IsChecked.GetValueOrDefault() && myRB21.IsChecked.GetValueOrDefault())
            {
                // This step only lowers the Y minimum and raises the X maximum. For example, X
                // from 0.2 to 0.8 and Y from 0.3 to 0.9 become Y from 0.2 to 0.9 and X from 0.2 to
                // 0.9.
                if (miniX < miniY) miniY = miniX;
                if (maxiY > maxiX) maxiX = maxiY;
            }
            if (sender.Equals(myTextPlot) || sender.Equals(myPLSPlot) || sender.Equals(mySVMxyPlot) || sender.Equals(myANNxyPlot) || sender.Equals(myNMPLS2D))
            {
                // The text, reference-vs-prediction and PLS score plots copy the Y range onto X,
                // which keeps both axes on the same scale.
                miniX = miniY;
                maxiX = maxiY;

            }
            model1.IsLegendVisible = false;
            model1.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            model1.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            // The color axis is added third, so ElementAt(0) and ElementAt(1) below still refer to
            // the bottom and left axes.
            if (sender.Equals(mySpectraData))
                model1.Axes.Add(new OxyPlot.Axes.LinearColorAxis { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(200) });
            model1.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            model1.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            // Each axis is padded by 5% of its span on both sides. For example, data from 2 to 12
            // gives an axis from 1.5 to 12.5. When all values are equal the span is 0, so no
            // padding is added.
            model1.Axes.ElementAt(0).Maximum = maxiX + 0.05 * (maxiX - miniX);
            model1.Axes.ElementAt(0).Minimum = miniX - 0.05 * (maxiX - miniX);
            model1.Axes.ElementAt(1).Maximum = maxiY + 0.05 * (maxiY - miniY);
            model1.Axes.ElementAt(1).Minimum = miniY - 0.05 * (maxiY - miniY);
            model1.Axes.ElementAt(0).Title = "X";
            model1.Axes.ElementAt(1).Title = "Y";
            // Later checks overwrite earlier ones, so each plot ends up with the titles of the
            // last branch that matches it, or X and Y if none matches.
            if (sender.Equals(myPLSPlot))
            {
                model1.Axes.ElementAt(0).Title = "Ref";
                model1.Axes.ElementAt(1).Title = "Lab";
            }
            // The single | evaluates every comparison, but the result is the same as with ||.
            if (sender.Equals(mySVMxyPlot) | sender.Equals(myTextPlot) | sender.Equals(myANNxyPlot))
            {
                model1.Axes.ElementAt(0).Title = "Ref";
                model1.Axes.ElementAt(1).Title = "NIRS";
            }
            if (sender.Equals(mySVMxePlot) || sender.Equals(myANNxePlot))
            {
                model1.Axes.ElementAt(0).Title = "Ref";
                model1.Axes.ElementAt(1).Title = "error";
            }
            // The model is replaced whole, so nothing from an earlier plot on this control is
            // kept.
            sender.Model = model1;
            sender.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Plots the spectra on a canvas (2D)
        /// </summary>
        /// <param name="sender">Sender usually the '' button</param>
        /// <param name="tspect">Data to plot as a vector</param>
        /// <param name="ns">Number of spectra to plot</param>
        /// <param name="nl">Number of lines</param>
        /// <param name="names">Name of observations</param>
        /// <param name="pos">observation position</param>
        private void PaintNetOnCanvas(PlotView sender, float[,] tspect, int ns, int nl, string[] names, int pos)
        {
            if (sender.Equals(myPrePlot))
            {
                // The preprocessing plot is made square at the smaller of the two tab sizes, with
                // a floor of 500.
                sender.Width = TabPrePLSw2.ActualWidth - 0;
                sender.Height = TabPrePLSh2.ActualHeight - 0;
                sender.Height = Math.Min(sender.Height, sender.Width);
                sender.Width = sender.Height;
                if (sender.Height < 500.0) sender.Height = 500.0;
                if (sender.Width < 500.0) sender.Width = 500.0;
            }


            // Series take these five colors in turn. When RedGreen is false, yellow replaces red.
            var model1 = new PlotModel
            {
                DefaultColors =
                    new List<OxyColor>
                    { OxyColors.Green,OxyColors.Red,OxyColors.Blue,OxyColors.Orange,OxyColors.Brown }
            };
            if (!RedGreen)
                model1.DefaultColors =
                    new List<OxyColor>
                    { OxyColors.Green,  OxyColors.Yellow, OxyColors.Blue, OxyColors.Orange, OxyColors.Brown };
            // rowMeans holds each row's mean over the nl columns. For example, a row with 2, 4 and 9
            // gives 5. Columns beyond nl are ignored.
            var rowMeans = new float[ns];
            for (var sampleIndex = 0; sampleIndex < ns; ++sampleIndex)
            {
                for (var columnIndex = 0; columnIndex < nl; ++columnIndex)
                {
                    rowMeans[sampleIndex] = rowMeans[sampleIndex] + tspect[sampleIndex, columnIndex];
                }
            }
            for (var index = 0; index < ns; ++index)
            {
                // When nl is 0, every sum is 0 and 0f/0f gives NaN means.
                rowMeans[index] = rowMeans[index] / (float)nl;

            }
            // A negative pos selects the row-mean mode, which is marked internally by pos == nl. A
            // pos from 0 to nl-1 makes column pos the X axis for every series.
            if (pos < 0)
                pos = nl;
            for (var index = 0; index < nl; ++index)
            {
                // One series is made per column. In column mode this includes column pos plotted
                // against itself, which falls on the line y = x.
                var plotLine = new ScatterSeries();
                {
                    sPoints = new List<ScatterPoint>();
                    if (pos == nl)
                    {
                        // Each point's value is 1.11, and its tag is the 1-based sample position
                        // used by {Tag} in the tracker.
                        for (var sampleIndex = 0; sampleIndex < ns; ++sampleIndex)
                            sPoints.Add(new ScatterPoint(rowMeans[sampleIndex], tspect[sampleIndex, index],
                                 ppsize, 1.11, sampleIndex + 1));
                        // names must hold at least nl entries, because it is indexed by column
                        // here and by pos in column mode.
                        plotLine.Title = "Serie '" + names[index] + "'";
                        plotLine.TrackerFormatString = "{0}\nSample at position: {Tag}\naverage: {2:0.##}\n" + names[index] + ": {4:0.##}";
                    }
                    else
                    {
                        for (var sampleIndex = 0; sampleIndex < ns; ++sampleIndex)
                            sPoints.Add(new ScatterPoint(tspect[sampleIndex, pos], tspect[sampleIndex, index],
                                ppsize, 1.11, sampleIndex + 1));
                        plotLine.Title = "'" + names[index] + "' vs. '" + names[pos] + "'";
                        plotLine.TrackerFormatString = "{0}\nSample at position: {Tag}\n" + names[pos] + ": {2:0.##}\n" + names[index] + ": {4:0.##}";
                    }

                    // With five colors, each block of five series gets one marker shape, so the
                    // first 25 series each have a different color and shape pair. Series from
                    // index 25 on keep the default marker.
                    if (index < 5)
                        plotLine.MarkerType = MarkerType.Diamond;
                    else if (index < 10)
                        plotLine.MarkerType = MarkerType.Square;
                    else if (index < 15)
                        plotLine.MarkerType = MarkerType.Triangle;
                    else if (index < 20)
                        plotLine.MarkerType = MarkerType.Circle;
                    else if (index < 25)
                        plotLine.MarkerType = MarkerType.Cross;

                    plotLine.ItemsSource = sPoints;
                }
                model1.Series.Add(plotLine);
            }
            var miny = 1000000.0;
            var maxy = -1000000.0;
            var minx = 1000000.0;
            var maxx = -1000000.0;
            // The range covers every value in the first nl columns. Each row mean lies between
            // that row's own extremes, so this range covers the X values in mean mode as well.
            for (var columnIndex = 0; columnIndex < nl; ++columnIndex)
            {
                for (var sampleIndex = 0; sampleIndex < ns; ++sampleIndex)
                {
                    if (tspect[sampleIndex, columnIndex] > maxy) maxy = tspect[sampleIndex, columnIndex];
                    if (tspect[sampleIndex, columnIndex] < miny) miny = tspect[sampleIndex, columnIndex];
                }
            }
            // A legend is shown only when there is more than one series.
            if (nl > 1)
            {
                model1.IsLegendVisible = true;
                model1.Legends.Add(new OxyPlot.Legends.Legend
                {
                    LegendTitle = "Legend",
                    LegendPosition = LegendPosition.RightBottom,
                    LegendPlacement = LegendPlacement.Inside
                });
            }
            else
                model1.IsLegendVisible = false;
            model1.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            model1.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            model1.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            model1.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            // The X axis takes the same padded range as Y, so both axes share one scale.
            model1.Axes.ElementAt(0).Maximum = maxy + 0.05 * (maxy - miny);
            model1.Axes.ElementAt(0).Minimum = miny - 0.05 * (maxy - miny);
            if (sender.Equals(myNMPCA2D))
            {
                model1.Axes.ElementAt(0).Maximum = maxx + 0.05 * (maxx - minx);
                model1.Axes.ElementAt(0).Minimum = minx - 0.05 * (maxx - minx);
            }
            model1.Axes.ElementAt(1).Maximum = maxy + 0.05 * (maxy - miny);
            model1.Axes.ElementAt(1).Minimum = miny - 0.05 * (maxy - miny);
            model1.Axes.ElementAt(0).Title = " ";
            model1.Axes.ElementAt(1).Title = " ";
            sender.Model = model1;
        }

        /// <summary>
        /// Plots the spectra on a canvas (2D)
        /// </summary>
        /// <param name="sender">Sender usually the 'plot sp' button</param>
        /// <param name="toplot">Data to plot as a matrix</param>
        /// <param name="ns">Number of spectra to plot</param>
        /// <param name="nw">Number of x-values</param>
        /// <param name="firstx">First x-axis value</param>
        /// <param name="lastx">Last x-axis value</param>
        /// <param name="dc">Used for a diff. col. highlighting plots (if 0 then noting is plotted)</param>
        private void PaintNetGraphOnCanvas(PlotView sender, float[,] toplot, int ns, int nw, float firstx, float lastx, int dc, string str)
        {
            // Any exception in building the plot is caught and its stack trace is shown in a
            // message box, so nothing is thrown to the caller.
            try
            {
                double miny = 1000000; double maxy = -1000000;
                double minx = 1000000; double maxx = -1000000;
                PlotModel model1;
                // With no model yet, a new one is made with its two axes and counter restarts at
                // 0. Otherwise the existing model is reused, counter moves to the next color, and
                // the current axis limits become the starting range, so the range can only grow.
                if (sender.Model == null)
                {
                    model1 = new PlotModel();
                    model1.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
                    model1.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
                    counter = 0;
                }
                else
                {
                    counter = counter + 1;
                    model1 = sender.Model;
                    // The Y limits read back already include the 2% margin added below, so each
                    // call on the same model widens them again. For example, an axis maximum of
                    // 10.2 becomes 10.404 if the new data stays below it.
                    maxy = model1.Axes.ElementAt(1).Maximum;
                    miny = model1.Axes.ElementAt(1).Minimum;
                    maxx = model1.Axes.ElementAt(0).Maximum;
                    minx = model1.Axes.ElementAt(0).Minimum;
                }
                model1.DefaultColors =
                    new List<OxyColor>
                    { OxyColors.Green,OxyColors.Red,OxyColors.Blue,OxyColors.Orange,OxyColors.Brown };
                if (!RedGreen) model1.DefaultColors =
                      new List<OxyColor>
                      { OxyColors.Green,  OxyColors.Yellow, OxyColors.Blue, OxyColors.Orange, OxyColors.Brown };
                for (var spectrumIndex = 0; spectrumIndex < ns; ++spectrumIndex)
                {
                    // A spectrum is skipped when spc.l_delete marks it with a nonzero value. A
                    // null or shorter array counts as not deleted.
                    if (spc.l_delete == null ||
                        spc.l_delete.Length < spectrumIndex + 1 || spc.l_delete[spectrumIndex] == 0)
                    {
                        dPoints = new List<DataPoint>();
                        for (var pointIndex = 0; pointIndex < nw; ++pointIndex)
                        {
                            // An undefined point placed before index dc breaks the line there. For
                            // example, with dc = 40, no segment is drawn between points 39 and 40,
                            // and dc = 0 adds no gap.
                            if (pointIndex > 0 && pointIndex == dc) dPoints.Add(DataPoint.Undefined);
                            // X values are evenly spaced from firstx to lastx. For example, 1000,
                            // 2500 and nw = 4 give 1000, 1500, 2000 and 2500. An nw of 1 divides
                            // by zero and gives NaN.
                            dPoints.Add(new DataPoint(
                                firstx + pointIndex * (lastx - firstx) / (nw - 1), toplot[spectrumIndex, pointIndex]));
                        }
                        var lineSeries = new LineSeries { LineStyle = LineStyle.Solid };
                        lineSeries.StrokeThickness = stsize;
                        // Every spectrum in one call gets the same color, chosen by counter, so
                        // each call appears as one colored group.
                        lineSeries.Color = model1.DefaultColors.ElementAt(counter % 5);
                        // Only the series for spectrum 0 gets a title, so the legend shows one
                        // entry per call. If spectrum 0 is deleted, that call has no legend entry.
                        if (spectrumIndex == 0)
                            lineSeries.Title = "Serie: '" + spc.fileid + "'";
                        // spc.l_samplename must have an entry for every plotted index.
                        lineSeries.TrackerFormatString = spc.fileid + "\n" + spc.l_samplename[spectrumIndex] + "\nData point: {2:0.##} " + aktiveserie.xUnit + "\n" + aktiveserie.yUnit + ": {4:0.####}";
                        lineSeries.ItemsSource = dPoints;
                        if (spc.l_delete == null || spc.l_delete.Length < spectrumIndex + 1 || spc.l_delete[spectrumIndex] == 0)
                            model1.Series.Add(lineSeries);
                    }
                }
                model1.IsLegendVisible = true;
                // A new legend is added on every call, including when an existing model is reused.
                model1.Legends.Add(new OxyPlot.Legends.Legend
                {
                    LegendTitle = "Legend",
                    LegendPosition = LegendPosition.BottomRight,
                    LegendPlacement = LegendPlacement.Outside,
                    LegendMaxHeight = 100,
                });
                // The Y range includes deleted spectra as well, because this loop does not check
                // l_delete.
                for (var spectrumIndex = 0; spectrumIndex < ns; ++spectrumIndex)
                {
                    for (var pointIndex = 0; pointIndex < nw; ++pointIndex)
                    {
                        if (toplot[spectrumIndex, pointIndex] > maxy) maxy = toplot[spectrumIndex, pointIndex];
                        if (toplot[spectrumIndex, pointIndex] < miny) miny = toplot[spectrumIndex, pointIndex];
                    }
                }
                model1.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
                model1.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
                // The X axis is only ever widened to cover the data, whichever end is larger. A
                // descending pair such as 2500 to 1000 takes the else branch.
                if (lastx > firstx)
                {
                    if (maxx < lastx) model1.Axes.ElementAt(0).Maximum = lastx;
                    if (minx > firstx) model1.Axes.ElementAt(0).Minimum = firstx;
                }
                else
                {
                    if (maxx < firstx) model1.Axes.ElementAt(0).Maximum = firstx;
                    if (minx > lastx) model1.Axes.ElementAt(0).Minimum = lastx;
                }
                // The factor is chosen by sign so the 2% margin always moves outward. For example,
                // a maximum of -5 gives -4.9, and a minimum of -5 gives -5.1. A limit of exactly 0
                // gets no margin.
                if (maxy > 0.0)
                    model1.Axes.ElementAt(1).Maximum = 1.02 * maxy;
                else
                    model1.Axes.ElementAt(1).Maximum = 0.98 * maxy;
                if (miny > 0.0)
                    model1.Axes.ElementAt(1).Minimum = 0.98 * miny;
                else
                    model1.Axes.ElementAt(1).Minimum = 1.02 * miny;
                model1.Axes.ElementAt(0).Title = aktiveserie.xUnit;
                model1.Axes.ElementAt(1).Title = aktiveserie.yUnit;
                sender.Model = model1;
                if (sender == mySpectraData)
                    model1.MouseDown += CheckIfLineSeriesHasBeenSelected;
                // Passing true makes OxyPlot read the series data again, so the new points are
                // drawn.
                sender.Model.InvalidatePlot(true);
                sender.InvalidatePlot(true);
                sender.Visibility = Visibility.Visible;
                // The plot is sized from the window, 450 narrower and 80 shorter.
                sender.Width = ActualWidth - 450;
                sender.Height = ActualHeight - 80;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace);
            }

        }
    }
}
