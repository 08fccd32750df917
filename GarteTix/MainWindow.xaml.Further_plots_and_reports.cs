/*
 * Builds OxyPlot charts for the main window: two validation plots for the selected LOCAL model,
 * and a chart of error curves for the SVM view. Each method fills a shared point-list field
 * (sPoints or dPoints), binds it to a series as ItemsSource, and pads the axis limits by 5% of the
 * data span. It then assigns the model to a PlotView and makes the view square. The size is taken
 * from the current ActualHeight and ActualWidth of layout rows and columns, so these methods
 * should run after layout has been measured.
 */
using MahApps.Metro.Controls;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using ScatterSeries = OxyPlot.Series.ScatterSeries;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        private void PaintLOCALValPlot(ObservableCollection<ValSample> valSamples)
        {
            // If no submodel or model is selected, nothing is rebuilt and the plots keep their
            // previous models.
            if (myNewLOCALSubmodelData.SelectedIndex < 0) return;
            if (myNewLOCALModelData.SelectedIndex < 0) return;

            // A new list is created rather than cleared, because a series keeps referencing the
            // list it was given as ItemsSource.
            sPoints = new List<ScatterPoint>();
            PlotModel pm = new PlotModel();

            // X is the lab reference and Y the NIRS prediction. The tag "position - name" fills
            // {Tag} in the tracker, where {2} and {4} format the X and Y values.
            for (int i = 0; i < valSamples.Count; i++) sPoints.Add(new ScatterPoint(valSamples.ElementAt(i).Lab, valSamples.ElementAt(i).NIRS, ppsize, 1.11, valSamples.ElementAt(i).Position.ToString() + " - " + valSamples.ElementAt(i).Name));
            ScatterSeries scatter = new ScatterSeries { ItemsSource = sPoints, TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nNIRS: {4:0.##}" };
            pm.Series.Add(scatter);

            // One min/max is taken over both lab and NIRS values, so both axes get the same range
            // and the y = x line runs at 45°. For example, values from 2 to 12 give a span of 10
            // and axes from 1.5 to 12.5. With an empty collection the starting values stay in
            // place and the range comes out inverted.
            double min0 = 1000000, max0 = -1000000;

            for (int i = 0; i < valSamples.Count; i++)
            {
                if (valSamples.ElementAt(i).NIRS > max0) max0 = valSamples.ElementAt(i).NIRS;
                if (valSamples.ElementAt(i).Lab > max0) max0 = valSamples.ElementAt(i).Lab;
                if (valSamples.ElementAt(i).NIRS < min0) min0 = valSamples.ElementAt(i).NIRS;
                if (valSamples.ElementAt(i).Lab < min0) min0 = valSamples.ElementAt(i).Lab;
            }

            pm.IsLegendVisible = false;
            pm.Axes.Add(new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Bottom });
            pm.Axes.Add(new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Left });
            // ElementAt(0) is the bottom axis and ElementAt(1) the left one, by the order they
            // were added.
            pm.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            pm.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            pm.Axes.ElementAt(0).Maximum = max0 + 0.05 * (max0 - min0);
            pm.Axes.ElementAt(0).Minimum = min0 - 0.05 * (max0 - min0);
            pm.Axes.ElementAt(1).Maximum = max0 + 0.05 * (max0 - min0);
            pm.Axes.ElementAt(1).Minimum = min0 - 0.05 * (max0 - min0);
            pm.Axes.ElementAt(0).Title = "Ref";
            pm.Axes.ElementAt(1).Title = "NIRS";

            // A gray identity line (slope 1, intercept 0), clipped to the data range; points on it
            // have NIRS equal to lab.
            LineAnnotation l1;
            l1 = new LineAnnotation
            {
                MaximumX = max0,
                MaximumY = max0,
                MinimumX = min0,
                MinimumY = min0,
                StrokeThickness = 2,
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromRgb(200, 200, 200),
                Slope = 1,
                Intercept = 0
            };
            pm.Annotations.Add(l1);
            myNLOCALPlot.Model = pm;

            // The view is the smaller of the row height and half the two columns' total width,
            // each minus 10. For example, a 400 row with 500 and 300 columns gives min(390, 390) =
            // 390.
            myNLOCALPlot.Width = Math.Min((this.LOCALr1.ActualHeight - 10), (LOCALc0.ActualWidth + LOCALc1.ActualWidth) / 2 - 10);
            myNLOCALPlot.Height = myNLOCALPlot.Width;

            // do the same for the residuals plot

            sPoints = new List<ScatterPoint>();
            PlotModel pm2 = new PlotModel();

            // Y is the residual NIRS − Lab, so points above zero are overestimates.
            for (int i = 0; i < valSamples.Count; i++) sPoints.Add(new ScatterPoint(valSamples.ElementAt(i).Lab, valSamples.ElementAt(i).NIRS - valSamples.ElementAt(i).Lab, ppsize, 1.11, valSamples.ElementAt(i).Position.ToString() + " - " + valSamples.ElementAt(i).Name));
            ScatterSeries scatter2 = new ScatterSeries { ItemsSource = sPoints, TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nError: {4:0.##}" };
            pm2.Series.Add(scatter2);

            // X is ranged over lab values and Y over residuals separately, so this plot is not
            // equal-scaled and has no identity line.
            double min1 = 1000000, max1 = -1000000, min2 = 1000000, max2 = -1000000;

            for (int i = 0; i < valSamples.Count; i++)
            {
                if (valSamples.ElementAt(i).NIRS - valSamples.ElementAt(i).Lab > max1) max1 = valSamples.ElementAt(i).NIRS - valSamples.ElementAt(i).Lab;
                if (valSamples.ElementAt(i).Lab > max2) max2 = valSamples.ElementAt(i).Lab;
                if (valSamples.ElementAt(i).NIRS - valSamples.ElementAt(i).Lab < min1) min1 = valSamples.ElementAt(i).NIRS - valSamples.ElementAt(i).Lab;
                if (valSamples.ElementAt(i).Lab < min2) min2 = valSamples.ElementAt(i).Lab;
            }

            pm2.IsLegendVisible = false;
            pm2.Axes.Add(new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Bottom });
            pm2.Axes.Add(new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Left });
            pm2.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            pm2.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            pm2.Axes.ElementAt(0).Maximum = max2 + 0.05 * (max2 - min2);
            pm2.Axes.ElementAt(0).Minimum = min2 - 0.05 * (max2 - min2);
            pm2.Axes.ElementAt(1).Maximum = max1 + 0.05 * (max1 - min1);
            pm2.Axes.ElementAt(1).Minimum = min1 - 0.05 * (max1 - min1);
            pm2.Axes.ElementAt(0).Title = "Ref";
            pm2.Axes.ElementAt(1).Title = "Error";

            myNLOCALePlot.Model = pm2;
            // Sized the same way as the first plot so the two appear side by side at equal size.
            myNLOCALePlot.Width = Math.Min((this.LOCALr1.ActualHeight - 10), (LOCALc0.ActualWidth + LOCALc1.ActualWidth) / 2 - 10);
            myNLOCALePlot.Height = myNLOCALePlot.Width;

        }
        private void PaintSVMValPlot(int j)
        {
        }
        /// <summary>
        /// Each row of toplot holds a position index in column 0 and four error values in columns
        /// 1–4. The values are drawn as the RMSEC, RMSECV, bias and RMSEP curves, which share a
        /// single Y range.
        /// </summary>
        private void PaintSVMPlot(OxyPlot.Wpf.PlotView sender, float[,] toplot)
        {
            PlotModel pm = new PlotModel { Title = "RMSEP, RMSECV and bias" };

            List<double[]> plotDouble = new List<double[]>();
            double minY = 1000000, maxY = -1000000;

            // minY and maxY span columns 1–4 of every row, so all four curves fit the Y axis.
            for (int i = 0; i < toplot.GetLength(0); i++)
            {
                double[] d = { toplot[i, 0], toplot[i, 1], toplot[i, 2], toplot[i, 3], toplot[i, 4] };
                plotDouble.Add(d);
                if (minY > toplot[i, 1]) minY = toplot[i, 1];
                if (maxY < toplot[i, 1]) maxY = toplot[i, 1];
                if (minY > toplot[i, 2]) minY = toplot[i, 2];
                if (maxY < toplot[i, 2]) maxY = toplot[i, 2];
                if (minY > toplot[i, 3]) minY = toplot[i, 3];
                if (maxY < toplot[i, 3]) maxY = toplot[i, 3];
                if (minY > toplot[i, 4]) minY = toplot[i, 4];
                if (maxY < toplot[i, 4]) maxY = toplot[i, 4];
            }

            // Rows are sorted by column 1, descending, so that curve falls from left to right.
            // Each point's X is its rank after sorting, and the original position appears only in
            // the axis labels.
            plotDouble = plotDouble.OrderByDescending(x => x[1]).ToList();
            // When all values are positive the Y axis is extended down to include zero.
            if (minY > 0) minY = 0;
            dPoints = new List<DataPoint>();
            for (int i = 0; i < plotDouble.Count; i++) dPoints.Add(new DataPoint((double)i, plotDouble[i][1]));
            LineSeries trmsep = new LineSeries { LineStyle = OxyPlot.LineStyle.Solid, ItemsSource = dPoints, StrokeThickness = stsize, Title = "RMSEC", TrackerFormatString = "Position: {2:0} \nRMSEC: {4:0.###}" };
            trmsep.Color = OxyColor.FromRgb(255, 165, 0);
            pm.Series.Add(trmsep);

            dPoints = new List<DataPoint>();
            for (int i = 0; i < plotDouble.Count; i++) dPoints.Add(new DataPoint((double)i, plotDouble[i][2]));
            LineSeries trmsecv = new LineSeries { LineStyle = OxyPlot.LineStyle.Solid, ItemsSource = dPoints, StrokeThickness = stsize, Title = "RMSECV", TrackerFormatString = "Position: {2:0} \nRMSECV: {4:0.###}" };
            trmsecv.Color = OxyColor.FromRgb(0, 200, 0);
            pm.Series.Add(trmsecv);

            dPoints = new List<DataPoint>();
            for (int i = 0; i < plotDouble.Count; i++) dPoints.Add(new DataPoint((double)i, plotDouble[i][3]));
            LineSeries bias = new LineSeries { LineStyle = OxyPlot.LineStyle.Solid, ItemsSource = dPoints, StrokeThickness = stsize, Title = "bias", TrackerFormatString = "Position: {2:0} \nBias: {4:0.###}" };
            bias.Color = OxyColor.FromRgb(0, 250, 0);
            pm.Series.Add(bias);

            dPoints = new List<DataPoint>();
            for (int i = 0; i < plotDouble.Count; i++) dPoints.Add(new DataPoint((double)i, plotDouble[i][4])); // rmsep
            LineSeries pred = new LineSeries { LineStyle = OxyPlot.LineStyle.Solid, ItemsSource = dPoints, StrokeThickness = stsize, Title = "RMSEP", TrackerFormatString = "Position: {2:0} \nRMSEP: {4:0.###}" };
            // RedGreen chooses red or yellow for the RMSEP curve.
            if (RedGreen) pred.Color = OxyColor.FromRgb(200, 0, 0); else pred.Color = OxyColor.FromRgb(200, 200, 0);
            pm.Series.Add(pred);

            CategoryAxis ax = new CategoryAxis { Position = OxyPlot.Axes.AxisPosition.Bottom };
            // Labels are column 0 plus 1, in sorted order. For example, if the row with index 4
            // sorts first, the first tick reads "5".
            for (int i = 0; i < plotDouble.Count; i++) ax.ActualLabels.Add((plotDouble[i][0] + 1).ToString());

            pm.Axes.Add(ax);
            pm.Axes.Add(new LinearAxis { Position = OxyPlot.Axes.AxisPosition.Left });
            pm.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            pm.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            // The ±0.5 margins centre the first and last categories inside the axis.
            pm.Axes.ElementAt(0).Maximum = toplot.GetLength(0) - 0.5;
            pm.Axes.ElementAt(0).Minimum = -0.5;
            // Padding is the larger of 5% of the span and 0.01, so flat data still gets a visible
            // range. For example, minY = 0 and maxY = 0.2 gives 0.01 either way and an upper limit
            // of 0.21.
            pm.Axes.ElementAt(1).Maximum = Math.Max(maxY + 0.05 * (maxY - minY), 0.01 + maxY);
            pm.Axes.ElementAt(1).Minimum = Math.Min(minY - 0.05 * (maxY - minY), -0.01 + minY);
            pm.Axes.ElementAt(0).Title = "Position";
            pm.Axes.ElementAt(1).Title = "Error";

            pm.IsLegendVisible = true;
            pm.Legends.Add(new Legend { LegendTitle = "Legend", LegendPosition = LegendPosition.TopRight, LegendPlacement = LegendPlacement.Inside });

            // The model goes to the view passed in, while the square sizing is applied to
            // myNSVMPlot1.
            sender.Model = pm;
            myNSVMPlot1.Width = Math.Min((this.SVMr1.ActualHeight - 10), (SVMc1.ActualWidth + SVMc0.ActualWidth) / 2 - 10);
            myNSVMPlot1.Height = myNSVMPlot1.Width;

        }
    }
} // from page MainWindow
