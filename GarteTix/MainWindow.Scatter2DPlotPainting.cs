/*
 * Builds a square OxyPlot scatter chart of PCA or PLS samples inside one of several plot views. It
 * first sizes the view from its host grid, then turns each sample into a coloured, tagged point,
 * attaches a click handler for the four views that show sample details, and sets axis ranges with
 * padding. The shared field D2Kind picks which sample value sets each point's colour, and
 * CBPCAColorObjects supplies the lab column for one of those modes. The loading-type views instead
 * plot L against Diff. The finished PlotModel is assigned to the view last.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls;
using Accord.Math.Optimization;
using Accord.MachineLearning;
using Accord.Statistics.Models.Regression.PartialLeastSquares;
using Accord;
using Accord.Math;
using Accord.Statistics.Kernels;
using Accord.Statistics.Analysis;
using Microsoft.Win32;
using ClosedXML.Excel;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using RDotNet;
using OxyPlot.Wpf;
using PlotDLL;
using Renci.SshNet;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.Data.SQLite;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Pdf;
using Newtonsoft.Json.Linq;
using Accord.Neuro;
using Accord.Math.Comparers;
using HelixToolkit.Wpf;
using OxyPlot.Series;
using OxyPlot;
using OxyPlot.Axes;
using System.Speech.Synthesis;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Click handlers map the hit point index straight to samples, so points must be added one
        /// per sample, in sample order.
        /// </summary>
        private void Paint2DOnCanvas(PlotView sender, ObservableCollection<PCASample> samples)
        {
            // Index into each sample's Labs array, used only when D2Kind is 2.
            int pos = 0;
            // we need square ratio plots
            if (sender.Equals(myNMPCA2D))
            {
                // Takes the smaller of tab height and width so the plot is square. If that is
                // under 10 (for example, zero before WPF layout has run), it falls back to the tab
                // width less 10.
                sender.Width = Math.Min(TabPCAh.ActualHeight, TabPCAc.ActualWidth);
                if (sender.Width < 10)
                    sender.Width = TabPCAc.ActualWidth - 10;
                sender.Height = sender.Width;
                // D2Kind is a shared field, so resetting it here changes the colour mode for every
                // later call, not just this one.
                if (D2Kind == 2)
                {
                    pos = CBPCAColorObjects.SelectedIndex;
                    // SelectedIndex is -1 when no colour object is chosen, which would make
                    // Labs[pos] throw, so the mode drops to colouring by Hvalue.
                    if (pos < 0)
                        D2Kind = 0;
                }
            }
            else if (sender.Equals(myNMPCAIP))
            {
                // Width is the two PCA columns together less 270, and height copies it.
                sender.Width = PCAc0.ActualWidth + PCAc1.ActualWidth - 270;
                sender.Height = sender.Width;
                pos = 0;
                if (D2Kind == 2)
                {
                    pos = CBPCAColorObjects.SelectedIndex;
                    if (pos < 0)
                        D2Kind = 0;
                }
            }
            else if (sender.Equals(myNMPLS2D))
            {
                sender.Width = Math.Min(TabPLSh.ActualHeight, TabPLSc.ActualWidth);
                sender.Width = sender.Height;
            }
            else if (sender.Equals(myPLSePlot) || sender.Equals(myPLSXPlot))
            {
                // Half the combined PLS column width less 40, and the row height less 80. The
                // smaller one becomes both sides. Columns of 500 and 400 give 410, a row of 380
                // gives 300, so the plot is 300 by 300. A row of 150 gives 70, which is raised to
                // the 100 floor.
                sender.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2 - 40;
                sender.Height = PLSr1.ActualHeight - 80;
                sender.Height = Math.Min(sender.Height, sender.Width);
                sender.Width = sender.Height;
                if (sender.Height < 100)
                    sender.Height = 100;
                if (sender.Width < 100)
                    sender.Width = 100;
            }
            else if (sender.Equals(myValPLS2D))
            {
                // Same squaring as the PLS error plots, but it uses the first validation column
                // less 240. A column of 600 and a row of 500 give 360 and 420, so both sides
                // become 360.
                sender.Width = valc0.ActualWidth - 200 - 40;
                sender.Height = valr1.ActualHeight - 80;
                sender.Height = Math.Min(sender.Height, sender.Width);
                sender.Width = sender.Height;
                if (sender.Height < 100)
                    sender.Height = 100;
                if (sender.Width < 100)
                    sender.Width = 100;
            }
            else if (sender.Equals(myPrePLS2D))
            {
                // Uses half the prediction column less 40, squared against the row height less 80,
                // with the same 100 pixel floor.
                sender.Width = prec0.ActualWidth / 2 - 40;
                sender.Height = prer1.ActualHeight - 80;
                sender.Height = Math.Min(sender.Height, sender.Width);
                sender.Width = sender.Height;
                if (sender.Height < 100)
                    sender.Height = 100;
                if (sender.Width < 100)
                    sender.Width = 100;
            }
            // Both lists are replaced on each call, so sPoints always holds the points of the most
            // recent plot. dPoints is left empty here.
            sPoints = new List<ScatterPoint>();
            dPoints = new List<DataPoint>();
            PlotModel model = new PlotModel();
            for (int i = 0; i < samples.Count; i++)
            {
                // The loading-type views put L on x and Diff on y and use L as the colour value,
                // whatever D2Kind is. The other views plot X against Y and pick the colour value
                // by D2Kind. A D2Kind outside 0 to 4 and 6 adds no points at all. Each tag is the
                // sample's Position and Name joined by " - ".
                if (sender == myNMPCAIP || sender == myPLSlPlot || sender == myPLSXPlot || sender.Equals(myPLSlePlot) || sender.Equals(myPLSlXPlot))
                    sPoints.Add(new ScatterPoint(samples.ElementAt(i).L, samples.ElementAt(i).Diff, ppsize, samples.ElementAt(i).L, samples.ElementAt(i).Position + " - " + samples.ElementAt(i).Name));
                else if (D2Kind == 0)
                    sPoints.Add(new ScatterPoint(samples.ElementAt(i).X, samples.ElementAt(i).Y, ppsize, samples.ElementAt(i).Hvalue, samples.ElementAt(i).Position + " - " + samples.ElementAt(i).Name));
                else if (D2Kind == 1)
                    sPoints.Add(new ScatterPoint(samples.ElementAt(i).X, samples.ElementAt(i).Y, ppsize, samples.ElementAt(i).Lab, samples.ElementAt(i).Position + " - " + samples.ElementAt(i).Name));
                else if (D2Kind == 2)
                    sPoints.Add(new ScatterPoint(samples.ElementAt(i).X, samples.ElementAt(i).Y, ppsize, samples.ElementAt(i).Labs[pos], samples.ElementAt(i).Position + " - " + samples.ElementAt(i).Name));
                else if (D2Kind == 3)
                    sPoints.Add(new ScatterPoint(samples.ElementAt(i).X, samples.ElementAt(i).Y, ppsize, samples.ElementAt(i).Diff, samples.ElementAt(i).Position + " - " + samples.ElementAt(i).Name));
                else if (D2Kind == 4)
                    sPoints.Add(new ScatterPoint(samples.ElementAt(i).X, samples.ElementAt(i).Y, ppsize, samples.ElementAt(i).t, samples.ElementAt(i).Position + " - " + samples.ElementAt(i).Name));
                else if (D2Kind == 6)
                    sPoints.Add(new ScatterPoint(samples.ElementAt(i).X, samples.ElementAt(i).Y, ppsize, i + 1, samples.ElementAt(i).Position + " - " + samples.ElementAt(i).Name));

            }
            // In OxyPlot's scatter tracker, {2} and {4} are the x and y values and {Tag} is the
            // text stored on the point.
            ScatterSeries scatterSeries = new ScatterSeries();
            scatterSeries.ItemsSource = sPoints;
            scatterSeries.TrackerFormatString = "{Tag}\nx: {2:0.##}\ny: {4:0.##}";
            model.Series.Add(scatterSeries);
            // The four views below override this tracker text and get a MouseDown handler. The
            // handler captures this call's samples and model, so a click always refers to the data
            // passed in here.
            if (sender.Equals(myNMPCA2D))
            {
                scatterSeries.TrackerFormatString = "{x:null}";
                scatterSeries.MouseDown += (s, e) =>
                {
                    // A left click first clears every detail field, so a missed hit or a later
                    // branch never shows stale text from the previous sample.
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        myNMPCA2DHitPosition.Text = "";
                        myNMPCA2DHitSample.Text = "";
                        myNMPCA2DHitPositiona.Text = "";
                        myNMPCA2DHitVara.Text = "";
                        myNMPCA2DHitSampleId.Text = "";
                        myNMPCA2DHitSampleDate.Text = "";
                        myNMPCA2DHitLab.AutoGenerateColumns = false;
                        myNMPCA2DHitLab.ItemsSource = null;
                        var result = e.HitTestResult;
                        // In mode 0 the sample details are shown. Higher modes show only the name
                        // and the X and Y coordinates.
                        if (myNMPCA2Dmode.SelectedIndex == 0)
                        {
                            // result.Index is zero-based, so the position shown is one-based.
                            // Index 0 is shown as 1.
                            myNMPCA2DHitPosition.Text = (result.Index + 1).ToString();
                            myNMPCA2DHitSample.Text = samples.ElementAt(((int)result.Index)).Name;
                            myNMPCA2DHitSampleId.Text = samples.ElementAt(((int)result.Index)).Id;
                            myNMPCA2DHitSampleDate.Text = samples.ElementAt(((int)result.Index)).DateTime.ToString();
                            // Each row pairs a constituent name with its lab value, rounded and
                            // then formatted to DecimalsResults places. With 2 decimals, 12.3456
                            // becomes "12.35". The "N" format also adds group separators by
                            // culture.
                            List<string[]> xlist = new List<string[]>();
                            for (int i = 0; i < samples.ElementAt(((int)result.Index)).Constituents.Length; i++)
                            {
                                string[] aa = new string[2] { samples.ElementAt(((int)result.Index)).Constituents[i], Math.Round(samples.ElementAt(((int)result.Index)).Labs[i], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) };
                                // Values equal to the miss marker, within 1e-6, are left out, so
                                // the grid lists only measured constituents.
                                if (Math.Abs(samples.ElementAt(((int)result.Index)).Labs[i] - miss) > 1e-6)
                                    xlist.Add(aa);
                            }
                            myNMPCA2DHitLab.AutoGenerateColumns = false;
                            myNMPCA2DHitLab.ItemsSource = xlist;
                            myNewPCAModelList.UnselectAll();
                            // Selects the grid row with the same index as the hit point. This
                            // relies on myNewPCAModelList rows being in the same order as samples.
                            myNewPCAModelList.SelectedItems.Add(myNewPCAModelList.Items[((int)result.Index)]);
                        }
                        else if (myNMPCA2Dmode.SelectedIndex >= 1)
                        {
                            myNMPCA2DHitVara.Text = samples.ElementAt(((int)result.Index)).Name;
                            // Coordinates are rounded to three places and separated by a space, so
                            // X 1.23456 and Y -0.5 show as "1.235 -0.5".
                            myNMPCA2DHitSampleIda.Text = Math.Round(samples.ElementAt(((int)result.Index)).X, 3).ToString() + " " + Math.Round(samples.ElementAt(((int)result.Index)).Y, 3).ToString();
                        }
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {
                        // A right click in mode 0 resets the highlight state: it clears the
                        // fields, removes extra series and unselects and unmarks the samples.
                        if (myNMPCA2Dmode.SelectedIndex == 0)
                        {
                            myNMPCA2DHitPosition.Text = "";
                            myNMPCA2DHitSample.Text = "";
                            myNMPCA2DHitSampleId.Text = "";
                            myNMPCA2DHitSampleDate.Text = "";
                            myNMPCA2DHitLab.AutoGenerateColumns = false;
                            myNMPCA2DHitLab.ItemsSource = null;
                            // Removes from the end down to index 1, keeping index 0, which is the
                            // scatter series added above. With 3 series it removes index 2, then
                            // index 1. Removing from the back keeps the remaining indices valid.
                            for (int i = model.Series.Count; i > 1; i--)
                            {
                                model.Series.RemoveAt(i - 1);
                            }
                            // Both the model and the view are invalidated so the removed series
                            // disappear from the screen at once.
                            model.InvalidatePlot(true);
                            sender.InvalidatePlot(true);
                            myNewPCAModelList.UnselectAll();
                            // Clears the Select flag on every entry of newPCASamples, then rebinds
                            // the list so the grid shows the cleared flags.
                            for (int i = newPCASamples.Count; i > 0; i--)
                            {
                                newPCASamples.ElementAt(i - 1).Select = false;
                            }
                            myNewPCAModelList.AutoGenerateColumns = false;
                            myNewPCAModelList.ItemsSource = newPCASamples;
                            // Removes canvas children from the end until only the first three
                            // remain.
                            for (int i = canvasPCAOn3D.Children.Count; i > 3; i--)
                            {
                                canvasPCAOn3D.Children.RemoveAt(i - 1);
                            }
                        }
                    }
                    // Marks the event handled so OxyPlot's own mouse handling does not act on the
                    // same click.
                    e.Handled = true;
                };
            }
            else if (sender.Equals(myNMPLS2D))
            {
                scatterSeries.TrackerFormatString = "{x:null}";
                scatterSeries.MouseDown += (s, e) =>
                {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        myNMPLS2DHitPosition.Text = "";
                        myNMPLS2DHitSample.Text = "";
                        myNMPLS2DHitLab.AutoGenerateColumns = false;
                        myNMPLS2DHitLab.ItemsSource = null;
                        var result = e.HitTestResult;
                        if (myNMPLS2Dmode.SelectedIndex == 0)
                        {
                            myNMPLS2DHitPosition.Text = (result.Index + 1).ToString();
                            myNMPLS2DHitSample.Text = samples.ElementAt(((int)result.Index)).Name;
                            myNMPLS2DHitSampleId.Text = samples.ElementAt(((int)result.Index)).Id;
                            myNMPLS2DHitSampleDate.Text = samples.ElementAt(((int)result.Index)).DateTime.ToString();
                            List<string[]> xlist = new List<string[]>();
                            for (int i = 0; i < samples.ElementAt(((int)result.Index)).Constituents.Length; i++)
                            {
                                // Rows here have a third cell, set to null, next to the
                                // constituent name and the formatted lab value.
                                string[] aa = new string[3] { samples.ElementAt(((int)result.Index)).Constituents[i], Math.Round(samples.ElementAt(((int)result.Index)).Labs[i], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()), null };
                                if (Math.Abs(samples.ElementAt(((int)result.Index)).Labs[i] - miss) > 1e-6)
                                    xlist.Add(aa);
                            }
                            myNMPLS2DHitLab.AutoGenerateColumns = false;
                            myNMPLS2DHitLab.ItemsSource = xlist;
                            myNewPLSModelList.UnselectAll();
                            myNewPLSModelList.SelectedItems.Add(myNewPLSModelList.Items[((int)result.Index)]);
                        }
                        else if (myNMPLS2Dmode.SelectedIndex >= 1)
                        {
                            myNMPLS2DHitVara.Text = samples.ElementAt(((int)result.Index)).Name;
                            myNMPLS2DHitSampleIda.Text = Math.Round(samples.ElementAt(((int)result.Index)).X, 3).ToString() + " " + Math.Round(samples.ElementAt(((int)result.Index)).Y, 3).ToString();
                        }
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {
                        if (myNMPLS2Dmode.SelectedIndex == 0)
                        {
                            myNMPLS2DHitPosition.Text = "";
                            myNMPLS2DHitSample.Text = "";
                            myNMPLS2DHitSampleId.Text = "";
                            myNMPLS2DHitSampleDate.Text = "";
                            myNMPLS2DHitLab.AutoGenerateColumns = false;
                            myNMPLS2DHitLab.ItemsSource = null;
                            // Keeps only the first series, as in the PCA handler. This handler
                            // resets no Select flags and trims canvasOn3D to three children.
                            for (int i = model.Series.Count; i > 1; i--)
                            {
                                model.Series.RemoveAt(i - 1);
                            }
                            model.InvalidatePlot(true);
                            sender.InvalidatePlot(true);
                            myNewPLSModelList.UnselectAll();
                            for (int i = canvasOn3D.Children.Count; i > 3; i--)
                            {
                                canvasOn3D.Children.RemoveAt(i - 1);
                            }
                        }
                    }
                    e.Handled = true;
                };
            }
            else if (sender.Equals(myValPLS2D))
            {
                scatterSeries.TrackerFormatString = "{x:null}";
                scatterSeries.MouseDown += (s, e) =>
                {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        myVal2DHitPosition.Text = "";
                        myVal2DHitSample.Text = "";
                        myVal2DHitSampleId.Text = "";
                        myVal2DHitSampleDate.Text = "";
                        myVal2DHitLab.AutoGenerateColumns = false;
                        myVal2DHitLab.ItemsSource = null;
                        var result = e.HitTestResult;
                        // Diff 1 tags the position as calibration. Diff 4 gives a position inside
                        // the validation list, found by subtracting the samples that precede it.
                        // With 50 samples and 20 list rows the offset is 30, so index 34 is shown
                        // as "5 (val)". This assumes those samples sit at the end of samples.
                        if(samples.ElementAt(((int)result.Index)).Diff == 1)
                            myVal2DHitPosition.Text = (result.Index + 1).ToString() + " (cal)";
                        else if (samples.ElementAt(((int)result.Index)).Diff == 4)
                            myVal2DHitPosition.Text = (result.Index + 1 - (samples.Count - myValListData.Items.Count)).ToString() + " (val)";
                        else
                            myVal2DHitPosition.Text = (result.Index + 1).ToString();
                        myVal2DHitSample.Text = samples.ElementAt(((int)result.Index)).Name;
                        myVal2DHitSampleId.Text = samples.ElementAt(((int)result.Index)).Id;
                        myVal2DHitSampleDate.Text = samples.ElementAt(((int)result.Index)).DateTime.ToString();
                        List<string[]> xlist = new List<string[]>();
                        for (int i = 0; i < samples.ElementAt(((int)result.Index)).Constituents.Length; i++)
                        {
                            string[] aa = new string[3] { samples.ElementAt(((int)result.Index)).Constituents[i], Math.Round(samples.ElementAt(((int)result.Index)).Labs[i], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()), null };
                            if (Math.Abs(samples.ElementAt(((int)result.Index)).Labs[i] - miss) > 1e-6)
                                xlist.Add(aa);
                        }
                        myVal2DHitLab.AutoGenerateColumns = false;
                        myVal2DHitLab.ItemsSource = xlist;
                        myValListData.UnselectAll();
                        // With 50 samples and 20 rows, index 34 passes the test (20 > 16) and
                        // selects item 4. Index 29 fails it (20 > 21), so nothing is selected.
                        if(myValListData.Items.Count > samples.Count - result.Index)
                            myValListData.SelectedItems.Add(myValListData.Items[((int)result.Index) - (samples.Count - myValListData.Items.Count)]);
                    }
                    e.Handled = true;
                };
            }
            else if (sender.Equals(myPrePLS2D))
            {
                scatterSeries.TrackerFormatString = "{x:null}";
                scatterSeries.MouseDown += (s, e) =>
                {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        myPre2DHitPosition.Text = "";
                        myPre2DHitSample.Text = "";
                        myPre2DHitSampleId.Text = "";
                        myPre2DHitSampleDate.Text = "";
                        myPre2DHitLab.AutoGenerateColumns = false;
                        myPre2DHitLab.ItemsSource = null;
                        var result = e.HitTestResult;
                        myPre2DHitPosition.Text = (result.Index + 1).ToString();
                        // The validation offset here is also taken from myValListData's item
                        // count, so it depends on that list matching the tail of samples.
                        if (samples.ElementAt(((int)result.Index)).Diff == 1)
                            myPre2DHitPosition.Text = (result.Index + 1).ToString() + " (cal)";
                        else if (samples.ElementAt(((int)result.Index)).Diff == 4)
                            myPre2DHitPosition.Text = (result.Index + 1 - (samples.Count - myValListData.Items.Count)).ToString() + " (val)";
                        else
                            myPre2DHitPosition.Text = (result.Index + 1).ToString();
                        myPre2DHitSample.Text = samples.ElementAt(((int)result.Index)).Name;
                        myPre2DHitSampleId.Text = samples.ElementAt(((int)result.Index)).Id;
                        myPre2DHitSampleDate.Text = samples.ElementAt(((int)result.Index)).DateTime.ToString();
                        List<string[]> xlist = new List<string[]>();
                        for (int i = 0; i < samples.ElementAt(((int)result.Index)).Constituents.Length; i++)
                        {
                            // Two-cell rows, as in the PCA handler, with values at the miss marker
                            // left out.
                            string[] aa = new string[2] { samples.ElementAt(((int)result.Index)).Constituents[i], Math.Round(samples.ElementAt(((int)result.Index)).Labs[i], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) };
                            if (Math.Abs(samples.ElementAt(((int)result.Index)).Labs[i] - miss) > 1e-6)
                                xlist.Add(aa);
                        }
                        myPre2DHitLab.AutoGenerateColumns = false;
                        myPre2DHitLab.ItemsSource = xlist;
                    }
                    e.Handled = true;
                };
            }
            // Sentinel starting values: any data point beyond them leaves the range unchanged.
            // With no samples they stay as set, giving an X axis maximum of -155000 and minimum of
            // 1055000.
            double minX = 1e6, maxX = -100000, minY = 1e6, maxY = -100000, minZ = 1000, maxZ = -1000;
            // The loading-type views take the range from L and Diff, matching what was plotted on
            // their axes.
            if (sender == myNMPCAIP || sender == myPLSlPlot || sender == myPLSXPlot || sender.Equals(myPLSlePlot) || sender.Equals(myPLSlXPlot))
            {
                for (int i = 0; i < samples.Count; i++)
                {
                    if (samples.ElementAt(i).L > maxX)
                        maxX = samples.ElementAt(i).L;
                    if (samples.ElementAt(i).Diff > maxY)
                        maxY = samples.ElementAt(i).Diff;
                    if (samples.ElementAt(i).L < minX)
                        minX = samples.ElementAt(i).L;
                    if (samples.ElementAt(i).Diff < minY)
                        minY = samples.ElementAt(i).Diff;
                }
            }
            else
            {
                // The other views take the range from X and Y. L is also tracked into minZ and
                // maxZ.
                for (int i = 0; i < samples.Count; i++)
                {
                    if (samples.ElementAt(i).X > maxX)
                        maxX = samples.ElementAt(i).X;
                    if (samples.ElementAt(i).Y > maxY)
                        maxY = samples.ElementAt(i).Y;
                    if (samples.ElementAt(i).X < minX)
                        minX = samples.ElementAt(i).X;
                    if (samples.ElementAt(i).Y < minY)
                        minY = samples.ElementAt(i).Y;
                    if (samples.ElementAt(i).Y < minY)
                        minY = samples.ElementAt(i).Y;
                    if (samples.ElementAt(i).L > maxZ)
                        maxZ = samples.ElementAt(i).L;
                    if (samples.ElementAt(i).L < minZ)
                        minZ = samples.ElementAt(i).L;
                }
            }
            model.IsLegendVisible = false;
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            model.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            model.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            model.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            // Each axis is widened by 5% of its data span on both sides. X data from 2 to 12 gives
            // an axis from 1.5 to 12.5. If all values are equal the span is zero and no padding is
            // added.
            model.Axes.ElementAt(0).Maximum = maxX + Convert.ToDouble((maxX - minX) * 0.05);
            model.Axes.ElementAt(0).Minimum = minX - Convert.ToDouble((maxX - minX) * 0.05);
            model.Axes.ElementAt(1).Maximum = maxY + Convert.ToDouble((maxY - minY) * 0.05);
            model.Axes.ElementAt(1).Minimum = minY - Convert.ToDouble((maxY - minY) * 0.05);
            model.Axes.ElementAt(0).Title = "X";
            model.Axes.ElementAt(1).Title = "Y";

            // leColor is the colour for values above the colour axis range: red when RedGreen is
            // set, otherwise orange.
            OxyColor leColor = OxyColors.Red;
            if (!RedGreen)
                leColor = OxyColors.Orange;
            // These colour axes have a tiny range with fixed low and high colours, so they act as
            // a threshold. For the loading-type views, L below 1 gets the low colour and L above
            // 1.001 gets leColor. The axis itself is hidden.
            if (sender == myNMPCAIP || sender == myPLSlPlot || sender == myPLSXPlot || sender.Equals(myPLSlePlot) || sender.Equals(myPLSlXPlot))
            {
                model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Minimum = 1, Maximum = 1.001, HighColor = leColor, LowColor = OxyColor.Parse("#80ba45"), IsAxisVisible=false });
            }
            else if (D2Kind == 0)
            {
                // Hvalue is split at 3 in the same way: values below 3 get the low colour, values
                // above 3.001 get leColor.
                model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Minimum = 3, Maximum = 3.001, HighColor = leColor, LowColor = OxyColor.Parse("#80ba45"), IsAxisVisible=false });
            }
            else if (D2Kind == 1)
            {
                // Lab values are spread over a 200-step Jet palette between the axis's automatic
                // limits.
                model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(200) });
            }
            else if (D2Kind == 2)
            {
                // The lab value from the chosen Labs column uses the same 200-step Jet palette.
                model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(200) });
            }
            else if (D2Kind == 3)
            {
                // Diff uses the same threshold at 3 as the Hvalue mode.
                model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Minimum = 3, Maximum = 3.001, HighColor = leColor, LowColor = OxyColor.Parse("#80ba45"), IsAxisVisible=false });
            }
            else if (D2Kind == 4)
            {
                // t is split at 1 in the same way.
                model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Minimum = 1, Maximum = 1.001, HighColor = leColor, LowColor = OxyColor.Parse("#80ba45"), IsAxisVisible=false });
            }
            else if (D2Kind == 6)
            {
                // The sample order (1, 2, 3, and so on) is coloured along the Jet palette, so the
                // first and last samples sit at opposite ends of it.
                model.Axes.Add(new LinearColorAxis { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(200) });
            }
            // Assigned only after all series and axes are added, so the view renders the finished
            // model. Any earlier model and its click handler are replaced.
            sender.Model = model;
        }
    }
}
