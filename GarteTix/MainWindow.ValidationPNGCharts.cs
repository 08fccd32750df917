/*
 * Builds OxyPlot charts for validation results and spectra and saves each as a PNG file. PaintXY
 * plots reference against NIRS values as scatter points, one series per distinct group when groups
 * are given, adds a diagonal identity line and shows the chart in the given PlotView before
 * exporting it. PaintSPC draws one line per non-deleted spectrum, colouring spectra that share a
 * sample id alike, and only exports the image. Both methods share the static size settings and the
 * same five-colour palette.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Renci.SshNet;
using System.Data.SQLite;
using System.Numerics;
using System.Linq;
using Microsoft.Win32;
using System.Management;
using Newtonsoft.Json;
using RDotNet;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using Accord.Neuro;
using Accord.Neuro.ActivationFunctions;
using Accord.Neuro.Learning;
using Accord.Neuro.Networks;
using MathNet.Numerics;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Series;
using OxyPlot.Axes;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// ppsize is the marker size of every scatter point in PaintXY; stsize is the stroke
        /// thickness of every spectrum line in PaintSPC.
        /// </summary>
        private static int ppsize = 2, stsize = 1;
        /// <summary>
        /// refData and nirsData are paired by index, and nirsData (and groupData when it is not
        /// null) must be at least as long as refData.
        /// </summary>
        private void PaintXY(PlotView sender, string eqaname, string output, List<float> refData, List<float> nirsData, List<string> groupData)
        {
            var plotModel = new PlotModel { Title = "Validation " + eqaname };

            plotModel.DefaultColors = new List<OxyColor>() { OxyColors.Green, OxyColors.Red, OxyColors.Blue, OxyColors.Orange, OxyColors.Brown };

            HashSet<string> hs = new HashSet<string>();
            // Group labels are trimmed, so labels that differ only in surrounding whitespace share
            // one series.
            if (groupData != null) for (int i = 0; i < groupData.Count; i++) hs.Add(groupData[i].Trim());
            if (hs.Count > 0)
            {
                // Each distinct group becomes its own series. Series pick colours from the five
                // default colours in turn, and the marker type changes every five groups, so
                // groups 0 to 24 get distinct colour and marker pairs; group 7, for example, gets
                // the second colour with squares.
                for (int i = 0; i < hs.Count; i++)
                {
                    var sPoints = new List<ScatterPoint>();
                    // Points whose reference value is within 0.0001 of miss are left out of the
                    // plot.
                    for (int n = 0; n < refData.Count; n++)
                        if (Math.Abs(refData.ElementAt(n) - miss) > 0.0001 && groupData[n].Trim() == hs.ElementAt(i))
                            sPoints.Add(new ScatterPoint(refData.ElementAt(n), nirsData.ElementAt(n), ppsize, 1.11, "name"));
                    var sc = new ScatterSeries();
                    // From group 25 on no marker type is set here, so the series default applies.
                    if (i < 5) sc.MarkerType = MarkerType.Diamond;
                    else if (i < 10) sc.MarkerType = MarkerType.Square;
                    else if (i < 15) sc.MarkerType = MarkerType.Triangle;
                    else if (i < 20) sc.MarkerType = MarkerType.Circle;
                    else if (i < 25) sc.MarkerType = MarkerType.Cross;
                    sc.ItemsSource = sPoints;
                    sc.TrackerFormatString = "Sample: {0}\nRef: {2:0.##}\nNIRS: {4:0.##}";
                    plotModel.Series.Add(sc);
                }
            }
            else
            {
                // Without any group labels all points go into one series with the default marker.
                var sPoints = new List<ScatterPoint>();
                for (int n = 0; n < refData.Count; n++)
                    if (Math.Abs(refData.ElementAt(n) - miss) > 0.0001)
                        sPoints.Add(new ScatterPoint(refData.ElementAt(n), nirsData.ElementAt(n), ppsize, 1.11, "name"));
                var sc = new ScatterSeries();
                sc.ItemsSource = sPoints;
                sc.TrackerFormatString = "Sample: {0}\nRef: {2:0.##}\nNIRS: {4:0.##}";
                plotModel.Series.Add(sc);
            }

            // The bounds start at opposite extremes so the first value replaces them. Only the
            // minimum skips values within 0.0001 of miss. On empty refData they stay at 1000000
            // and -1000000.
            double min = 1000000, max = -1000000;
            for (int i = 0; i < refData.Count; i++)
            {
                if (nirsData.ElementAt(i) > max) max = nirsData.ElementAt(i);
                if (refData.ElementAt(i) > max) max = refData.ElementAt(i);
                if (Math.Abs(nirsData.ElementAt(i) - miss) > 0.0001 && nirsData.ElementAt(i) < min) min = nirsData.ElementAt(i);
                if (Math.Abs(refData.ElementAt(i) - miss) > 0.0001 && refData.ElementAt(i) < min) min = refData.ElementAt(i);
            }
            // A line from (min, min) to (max, max) marks where the NIRS value equals the
            // reference.
            var dPoints = new List<DataPoint>();
            dPoints.Add(new DataPoint(min, min));
            dPoints.Add(new DataPoint(max, max));
            var l = new LineSeries();
            l.ItemsSource = dPoints;
            l.LineStyle = LineStyle.Solid;
            l.Color = OxyColors.Brown;
            plotModel.Series.Add(l);
            plotModel.IsLegendVisible = false;
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

            plotModel.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            plotModel.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;

            // Both axes get the same range padded by 5% on each side, keeping the identity line
            // diagonal; with min 10 and max 30 both axes run from 9 to 31.
            plotModel.Axes.ElementAt(0).Maximum = max + 0.05 * (max - min);
            plotModel.Axes.ElementAt(0).Minimum = min - 0.05 * (max - min);
            plotModel.Axes.ElementAt(1).Maximum = max + 0.05 * (max - min);
            plotModel.Axes.ElementAt(1).Minimum = min - 0.05 * (max - min);
            plotModel.Axes.ElementAt(0).Title = "Ref";
            plotModel.Axes.ElementAt(1).Title = "NIRS";

            // The chart is shown in the view before export, so it stays on screen after the file
            // is written.
            sender.Model = plotModel;
            sender.Visibility = Visibility.Visible;

            // The square 800 by 800 image keeps the equal axis scales.
            var pngExporter = new PngExporter { Width = 800, Height = 800 };
            pngExporter.ExportToFile(plotModel, output + "-" + ausgabe + ".png");
        }

        private void PaintSPC(Spectra spc, string output, string xtitle, string ytitle)
        {
            var plotModel = new PlotModel { Title = "Spektren / Spectra" };

            plotModel.DefaultColors = new List<OxyColor>() { OxyColors.Green, OxyColors.Red, OxyColors.Blue, OxyColors.Orange, OxyColors.Brown };

            HashSet<string> hs = new HashSet<string>();
            // Rows flagged 1 in l_delete are left out of the colour set, so their ids take no
            // palette slot.
            for (int i = 0; i < spc.l_sampleid.Length; i++) if (spc.l_delete[i] != 1) hs.Add(spc.l_sampleid[i].Trim());
            for (int i = 0; i < spc.ns; i++)
            {
                // Only rows with l_delete equal to 0 are drawn.
                if (spc.l_delete[i] == 0)
                {
                    var dPoints = new List<DataPoint>();
                    for (int j = 0; j < spc.nw; j++)
                    {
                        // The undefined point at index nw1 splits the series, so no line joins the
                        // two sides of that break.
                        if (j > 0 && j == spc.nw1) dPoints.Add(DataPoint.Undefined);
                        // Wavelengths are spread evenly from sw to ew; with sw 1000, ew 2000 and
                        // nw 101 the step is 10, so j = 5 lands at 1050.
                        dPoints.Add(new DataPoint(spc.sw + j * (spc.ew - spc.sw) / (spc.nw - 1), spc.l_spect[i, j]));
                    }
                    var l = new LineSeries();
                    l.LineStyle = LineStyle.Solid;
                    l.StrokeThickness = stsize;
                    // A spectrum takes the colour of its sample id's position in the set modulo 5,
                    // so all spectra of one sample share a colour.
                    for (int j = 0; j < hs.Count; j++)
                        if (hs.ElementAt(j) == spc.l_sampleid[i])
                        {
                            l.Color = plotModel.DefaultColors.ElementAt(j % 5);
                            l.MarkerSize = 1;
                        }
                    l.ItemsSource = dPoints;
                    plotModel.Series.Add(l);
                }
            }
            // Only drawn rows count toward the y bounds.
            double min = 1000000, max = -1000000;
            for (int i = 0; i < spc.ns; i++)
            {
                if (spc.l_delete[i] == 0)
                {
                    for (int j = 0; j < spc.nw; j++)
                    {
                        if (spc.l_spect[i, j] > max) max = spc.l_spect[i, j];
                        if (spc.l_spect[i, j] < min) min = spc.l_spect[i, j];
                    }
                }
            }
            plotModel.IsLegendVisible = false;
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            plotModel.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            plotModel.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;

            plotModel.Axes.ElementAt(0).Maximum = spc.ew;
            plotModel.Axes.ElementAt(0).Minimum = spc.sw;
            // The y padding is 5% of the range but at least 0.01, so flat spectra still get a
            // visible range; values all at 0.5 give an axis from 0.49 to 0.51.
            plotModel.Axes.ElementAt(1).Maximum = Math.Max(max + 0.05 * (max - min), 0.01 + max);
            plotModel.Axes.ElementAt(1).Minimum = Math.Min(min - 0.05 * (max - min), -0.01 + min);
            plotModel.Axes.ElementAt(0).Title = xtitle;
            plotModel.Axes.ElementAt(1).Title = ytitle;

            // The wide 3000 by 1500 image is only written to file; no view is updated.
            var pngExporter = new PngExporter { Width = 3000, Height = 1500 };
            pngExporter.ExportToFile(plotModel, output + "-spectra.png");
        }

    }
}
