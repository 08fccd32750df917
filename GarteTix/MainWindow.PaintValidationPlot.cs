/*
 * Redraws two validation charts from one Validation result: a residual chart of error (Pre minus
 * Lab) against the reference value in myValePlot, and a predicted-versus-reference chart in
 * myValPlotData. Samples whose Lab value lies within 0.0001 of miss are skipped in every pass.
 * Bits of ValPlotSelected switch optional overlay lines on each chart, ValPlotStyle decides which
 * axis holds the reference on the second chart, and RedGreen picks the overlay colour. The shared
 * sPoints and dPoints fields get a new list for each series, so earlier series keep the lists they
 * were given.
 */
using Accord.Math;
using MathNet.Numerics.LinearAlgebra;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using System;
using System.Linq;

namespace GarteTix
{
    public partial class MainWindow
    {
        private void PaintValPlot(Validation data, float miss)
        {
            //redraws valplot
            sPoints = new System.Collections.Generic.List<ScatterPoint>();
            // Each chart gets its own newly built PlotModel. Assigning it to the view near the end
            // replaces the chart shown before.
            var myValePlotModel = new PlotModel();

            // Pre and Names are read at the same index as Lab, so both must be at least as long as
            // Lab. The same miss test appears in every loop, so all series and bounds use the same
            // set of samples.
            for (int i = 0; i < data.Lab.Length; i++)
                if (Math.Abs(data.Lab[i] - miss) > 0.0001)
                    sPoints.Add(new ScatterPoint(data.Lab[i], data.Pre[i] - data.Lab[i], ppsize, 1.11, data.Names[i]));

            var scatterSeries = new ScatterSeries { ItemsSource = sPoints };
            // In an OxyPlot scatter tracker, {2} is the X value and {4} is the Y value. Here Ref
            // shows the reference and Error shows the residual, and {Tag} is the sample name
            // passed as the point's tag.
            scatterSeries.TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nError: {4:0.##}";
            myValePlotModel.Series.Add(scatterSeries);

            // The starting values are out of range on purpose, so the first kept sample replaces
            // them. eMin and pMin climb toward the largest error and reference, while eMax and
            // pMax fall toward the smallest. If no sample is kept, they stay at ±1e6.
            double eMax = 1e6, eMin = -1e6, pMax = 1e6, pMin = -1e6;
            for (int i = 0; i < data.Lab.Length; i++)
                if (Math.Abs(data.Lab[i] - miss) > 0.0001)
                {
                    if ((data.Pre[i] - data.Lab[i]) > eMin) eMin = data.Pre[i] - data.Lab[i];
                    if ((data.Lab[i]) > pMin) pMin = data.Lab[i];

                    if ((data.Pre[i] - data.Lab[i]) < eMax) eMax = data.Pre[i] - data.Lab[i];
                    if ((data.Lab[i]) < pMax) pMax = data.Lab[i];
                }
            // Makes the error range symmetric about zero by taking the larger magnitude. Example:
            // errors from -3 to 5 give eMin 5 and eMax -3. Since 5 > 3, eMax becomes -5, so the
            // axis spans -5..5 before padding.
            if (eMin > -eMax) eMax = -eMin; else eMin = -eMax;

            dPoints = new System.Collections.Generic.List<DataPoint>();
            // The zero line runs across the whole reference range, from the largest reference
            // value (pMin) to the smallest (pMax).
            dPoints.Add(new DataPoint(pMin, 0));
            dPoints.Add(new DataPoint(pMax, 0));

            var lineSeries = new LineSeries();
            lineSeries.Title = "0 error line";
            lineSeries.ItemsSource = dPoints;
            lineSeries.Color = OxyColor.FromRgb(100, 100, 100);
            lineSeries.StrokeThickness = 1;
            lineSeries.LineStyle = LineStyle.Solid;
            myValePlotModel.Series.Add(lineSeries);

            // ValPlotSelected works as a set of bits: x % 16 >= 8 tests the bit worth 8, and % 4
            // >= 2 tests the bit worth 2. Example: 10 turns on the bits worth 8 and 2. That draws
            // this RMSEP band and the bias line, but not the regression line or the SEP band.
            if (ValPlotSelected % 16 >= 8)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                dPoints.Add(new DataPoint(pMin, 2 * data.RMSEP));
                dPoints.Add(new DataPoint(pMax, 2 * data.RMSEP));
                // An undefined point breaks the line. This lets one series draw the upper and
                // lower limits as two separate segments, with no stroke joining them.
                dPoints.Add(DataPoint.Undefined);
                dPoints.Add(new DataPoint(pMin, -2 * data.RMSEP));
                dPoints.Add(new DataPoint(pMax, -2 * data.RMSEP));

                var lineSeries3 = new LineSeries();
                lineSeries3.Title = "confidence limit";
                lineSeries3.ItemsSource = dPoints;
                lineSeries3.Color = OxyColor.FromRgb(100, 100, 100);
                lineSeries3.StrokeThickness = 1;
                lineSeries3.LineStyle = LineStyle.Solid;
                myValePlotModel.Series.Add(lineSeries3);
            }

            // The bit worth 2 adds a horizontal line at the bias value across the reference range.
            if (ValPlotSelected % 4 >= 2)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                dPoints.Add(new DataPoint(pMin, data.bias));
                dPoints.Add(new DataPoint(pMax, data.bias));

                var lineSeries4 = new LineSeries();
                lineSeries4.Title = "bias level";
                lineSeries4.ItemsSource = dPoints;
                // RedGreen switches the highlight lines between red and yellow. The gray reference
                // lines stay the same either way.
                if (RedGreen) lineSeries4.Color = OxyColor.FromRgb(200, 0, 0);
                else lineSeries4.Color = OxyColor.FromRgb(200, 200, 0);
                lineSeries4.StrokeThickness = 2;
                lineSeries4.LineStyle = LineStyle.Dash;
                myValePlotModel.Series.Add(lineSeries4);
            }

            // The bit worth 16 adds limits at bias plus and minus twice SEP. Like the RMSEP band,
            // they are split into two segments.
            if (ValPlotSelected % 32 >= 16)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                dPoints.Add(new DataPoint(pMin, data.bias + 2 * data.SEP));
                dPoints.Add(new DataPoint(pMax, data.bias + 2 * data.SEP));
                dPoints.Add(DataPoint.Undefined);
                dPoints.Add(new DataPoint(pMin, data.bias - 2 * data.SEP));
                dPoints.Add(new DataPoint(pMax, data.bias - 2 * data.SEP));

                var lineSeries5 = new LineSeries();
                lineSeries5.Title = "confidence limit";
                lineSeries5.ItemsSource = dPoints;
                if (RedGreen) lineSeries5.Color = OxyColor.FromRgb(200, 0, 0);
                else lineSeries5.Color = OxyColor.FromRgb(200, 200, 0);
                lineSeries5.StrokeThickness = 1;
                lineSeries5.LineStyle = LineStyle.Dash;
                myValePlotModel.Series.Add(lineSeries5);
            }

            // The bit worth 4 adds this line. Its two end heights are the symmetric error extremes
            // divided by Slope minus Intercept, placed at the largest and smallest reference
            // values.
            if (ValPlotSelected % 8 >= 4)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                double ppmin = (eMin / data.Slope) - data.Intercept;
                double ppmax = (eMax / data.Slope) - data.Intercept;
                dPoints.Add(new DataPoint(pMin, ppmin));
                dPoints.Add(new DataPoint(pMax, ppmax));

                var lineSeries6 = new LineSeries();
                lineSeries6.Title = "regression line";
                lineSeries6.ItemsSource = dPoints;
                if (RedGreen) lineSeries6.Color = OxyColor.FromRgb(200, 0, 0);
                else lineSeries6.Color = OxyColor.FromRgb(200, 200, 0);
                lineSeries6.StrokeThickness = 2;
                lineSeries6.LineStyle = LineStyle.Dot;
                myValePlotModel.Series.Add(lineSeries6);
            }

            myValePlotModel.IsLegendVisible = true;
            myValePlotModel.Legends.Add(new Legend { LegendPosition = LegendPosition.BottomRight });

            // Axes are read back by position. Because of this insertion order, index 0 is the
            // bottom axis and index 1 is the left axis.
            myValePlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            myValePlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            myValePlotModel.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            myValePlotModel.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;

            // Pads each axis by 5% of its span. For example, 0..20 becomes -1..21.
            // pMin and eMin hold the largest values (see the search at the start of this method),
            // pMax and eMax the smallest.
            myValePlotModel.Axes.ElementAt(0).Maximum = pMin + 0.05 * (pMin - pMax);
            myValePlotModel.Axes.ElementAt(0).Minimum = pMax - 0.05 * (pMin - pMax);
            myValePlotModel.Axes.ElementAt(1).Maximum = eMin + 0.05 * (eMin - eMax);
            myValePlotModel.Axes.ElementAt(1).Minimum = eMax - 0.05 * (eMin - eMax);
            myValePlotModel.Axes.ElementAt(0).Title = "Ref";
            myValePlotModel.Axes.ElementAt(1).Title = "Error";

            myValePlot.Model = myValePlotModel;
            myValePlot.Visibility = System.Windows.Visibility.Visible;
            // Both charts are drawn as squares. The side is the smaller of window height minus 300
            // and width minus 650, and never below 0. Example: a 900 by 1200 window gives min(600,
            // 550) = 550.
            double dim = Math.Max(0, Math.Min(ActualHeight - 300, ActualWidth - 650));
            myValePlot.Width = dim;
            myValePlot.Height = dim;

            // These local copies adjust the statistics for the swapped-axis style. With
            // ValPlotStyle 1, bias and intercept change sign and the slope is inverted, while data
            // itself stays unchanged. Only the second chart's bias and regression lines read these
            // copies.
            double bias = data.bias;
            double intercept = data.Intercept;
            double slope = data.Slope;
            if (ValPlotStyle == 1)
            {
                bias = -bias;
                intercept = -intercept;
                slope = 1 / slope;
            }

            //redraws valplot
            sPoints = new System.Collections.Generic.List<ScatterPoint>();

            // This starts the second chart. sPoints got a new list just above instead of being
            // cleared, because the residual chart's scatter series still uses the previous list as
            // its ItemsSource. The same holds for each dPoints reassignment.
            var myValPlotModel = new PlotModel();

            // One range is taken over both Pre and Lab values, so both axes get the same limits
            // and the 45° line runs from corner to corner. Example: Lab 2..9 and Pre 1..10 give
            // 1..10.
            double pMinimum = 1e6, pMaximum = -1e6;
            for (int i = 0; i < data.Lab.Length; i++)
                if (Math.Abs(data.Lab[i] - miss) > 0.0001)
                {
                    if (data.Pre[i] > pMaximum) pMaximum = data.Pre[i];
                    if ((data.Lab[i]) > pMaximum) pMaximum = (data.Lab[i]);

                    if (data.Pre[i] < pMinimum) pMinimum = data.Pre[i];
                    if ((data.Lab[i]) < pMinimum) pMinimum = (data.Lab[i]);
                }

            dPoints = new System.Collections.Generic.List<DataPoint>();
            dPoints.Add(new DataPoint(pMaximum, pMaximum));
            dPoints.Add(new DataPoint(pMinimum, pMinimum));

            var lineSeries2 = new LineSeries();
            lineSeries2.Title = "45° line";
            lineSeries2.ItemsSource = dPoints;
            lineSeries2.Color = OxyColor.FromRgb(100, 100, 100);
            lineSeries2.StrokeThickness = 1;
            lineSeries2.LineStyle = LineStyle.Solid;
            myValPlotModel.Series.Add(lineSeries2);

            if (ValPlotSelected % 16 >= 8)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                // The bit worth 8 adds the 45° line shifted up and down by twice RMSEP, drawn as
                // two segments.
                dPoints.Add(new DataPoint(pMaximum, pMaximum + 2 * data.RMSEP));
                dPoints.Add(new DataPoint(pMinimum, pMinimum + 2 * data.RMSEP));
                dPoints.Add(DataPoint.Undefined);
                dPoints.Add(new DataPoint(pMaximum, pMaximum - 2 * data.RMSEP));
                dPoints.Add(new DataPoint(pMinimum, pMinimum - 2 * data.RMSEP));

                var lineSeries4 = new LineSeries();
                lineSeries4.Title = "confidence range";
                lineSeries4.ItemsSource = dPoints;
                lineSeries4.Color = OxyColor.FromRgb(100, 100, 100);
                lineSeries4.StrokeThickness = 1;
                lineSeries4.LineStyle = LineStyle.Solid;
                myValPlotModel.Series.Add(lineSeries4);
            }

            if (ValPlotSelected % 4 >= 2)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                // In both branches, the endpoints lie on the line y = x − bias, using the local,
                // style-adjusted bias. The sign of data.bias only decides which end is pushed past
                // the range. Example: bias 2 and range 0..10 give (12, 10) and (0, -2).
                if (data.bias > 0) dPoints.Add(new DataPoint(pMaximum + bias, pMaximum));
                else dPoints.Add(new DataPoint(pMaximum, pMaximum - bias));
                if (data.bias > 0) dPoints.Add(new DataPoint(pMinimum, pMinimum - bias));
                else dPoints.Add(new DataPoint(pMinimum + bias, pMinimum));


                var lineSeries5 = new LineSeries();
                lineSeries5.Title = "bias adjusted 45° line";
                lineSeries5.ItemsSource = dPoints;
                if (RedGreen) lineSeries5.Color = OxyColor.FromRgb(200, 0, 0);
                else lineSeries5.Color = OxyColor.FromRgb(200, 200, 0);
                lineSeries5.StrokeThickness = 2;
                lineSeries5.LineStyle = LineStyle.Dash;
                myValPlotModel.Series.Add(lineSeries5);
            }

            if (ValPlotSelected % 32 >= 16)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                // The bit worth 16 takes the same bias-adjusted line and moves it up and down by
                // twice SEP. It uses the same endpoint choice as the line above, with a gap
                // between the two segments.
                if (data.bias > 0) dPoints.Add(new DataPoint(pMaximum + bias, pMaximum + 2 * data.SEP));
                else dPoints.Add(new DataPoint(pMaximum, (pMaximum - bias) + 2 * data.SEP));
                if (data.bias > 0) dPoints.Add(new DataPoint(pMinimum, (pMinimum - bias) + 2 * data.SEP));
                else dPoints.Add(new DataPoint(pMinimum + bias, pMinimum + 2 * data.SEP));
                dPoints.Add(DataPoint.Undefined);
                if (data.bias > 0) dPoints.Add(new DataPoint(pMaximum + bias, pMaximum - 2 * data.SEP));
                else dPoints.Add(new DataPoint(pMaximum, (pMaximum - bias) - 2 * data.SEP));
                if (data.bias > 0) dPoints.Add(new DataPoint(pMinimum, (pMinimum - bias) - 2 * data.SEP));
                else dPoints.Add(new DataPoint(pMinimum + bias, pMinimum - 2 * data.SEP));

                var lineSeries6 = new LineSeries();
                lineSeries6.Title = "confidence range";
                lineSeries6.ItemsSource = dPoints;
                if (RedGreen) lineSeries6.Color = OxyColor.FromRgb(200, 0, 0);
                else lineSeries6.Color = OxyColor.FromRgb(200, 200, 0);
                lineSeries6.StrokeThickness = 1;
                lineSeries6.LineStyle = LineStyle.Dash;
                myValPlotModel.Series.Add(lineSeries6);
            }

            if (ValPlotSelected % 8 >= 4)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                // Plots y = x / slope − intercept at both ends of the shared range, using the
                // style-adjusted slope and intercept. Example: slope 1.25, intercept 0.5 and range
                // 0..10 give (10, 7.5) and (0, -0.5).
                double ppmin = (pMaximum / slope) - intercept;
                double ppmax = (pMinimum / slope) - intercept;
                dPoints.Add(new DataPoint(pMaximum, ppmin));
                dPoints.Add(new DataPoint(pMinimum, ppmax));


                var lineSeries8 = new LineSeries();
                lineSeries8.Title = "regression line";
                lineSeries8.ItemsSource = dPoints;
                if (RedGreen) lineSeries8.Color = OxyColor.FromRgb(200, 0, 0);
                else lineSeries8.Color = OxyColor.FromRgb(200, 200, 0);
                lineSeries8.StrokeThickness = 2;
                lineSeries8.LineStyle = LineStyle.Dot;
                myValPlotModel.Series.Add(lineSeries8);
            }

            // The bit worth 32 is used only on this chart. It draws the regression line from above
            // shifted up and down by twice SE.
            if (ValPlotSelected % 64 >= 32)
            {
                dPoints = new System.Collections.Generic.List<DataPoint>();
                double ppmin = (pMaximum / slope) - intercept;
                double ppmax = (pMinimum / slope) - intercept;
                dPoints.Add(new DataPoint(pMaximum, ppmin + 2 * data.SE));
                dPoints.Add(new DataPoint(pMinimum, ppmax + 2 * data.SE));
                dPoints.Add(DataPoint.Undefined);
                dPoints.Add(new DataPoint(pMaximum, ppmin - 2 * data.SE));
                dPoints.Add(new DataPoint(pMinimum, ppmax - 2 * data.SE));

                var lineSeries10 = new LineSeries();
                lineSeries10.Title = "confidence limit";
                lineSeries10.ItemsSource = dPoints;
                if (RedGreen) lineSeries10.Color = OxyColor.FromRgb(200, 0, 0);
                else lineSeries10.Color = OxyColor.FromRgb(200, 200, 0);
                lineSeries10.StrokeThickness = 1;
                lineSeries10.LineStyle = LineStyle.Dot;
                myValPlotModel.Series.Add(lineSeries10);
            }

            // The scatter series is added after the lines, so it is rendered on top of them.
            // ValPlotStyle 0 puts the reference on X and the prediction on Y, and style 1 swaps
            // them. Any other style value adds no points, but the lines are still drawn.
            for (int bno = 0; bno < data.Lab.Length; bno++) if (Math.Abs(data.Lab[bno] - miss) > 0.0001)
                {
                    if (ValPlotStyle == 0)
                        sPoints.Add(new ScatterPoint(data.Lab[bno], data.Pre[bno], ppsize, 1.11, data.Names[bno]));
                    else if (ValPlotStyle == 1)
                        sPoints.Add(new ScatterPoint(data.Pre[bno], data.Lab[bno], ppsize, 1.11, data.Names[bno]));
                }

            var scatterSeries1 = new ScatterSeries { ItemsSource = sPoints };
            // The tracker labels follow the axis swap. With style 1, the reference is the Y value
            // {4} and the prediction is the X value {2}.
            if (ValPlotStyle == 0) scatterSeries1.TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nNIRS: {4:0.##}";
            else if (ValPlotStyle == 1) scatterSeries1.TrackerFormatString = "Sample: {Tag}\nRef: {4:0.##}\nNIRS: {2:0.##}";
            myValPlotModel.Series.Add(scatterSeries1);

            myValPlotModel.IsLegendVisible = true;
            myValPlotModel.Legends.Add(new Legend { LegendPosition = LegendPosition.BottomRight });

            myValPlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            myValPlotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            myValPlotModel.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            myValPlotModel.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            // Both axes use the shared range, padded on each side by 5% of its span. Together with
            // the square control, this keeps the 45° line on a true diagonal. Example: 1..10
            // becomes 0.55..10.45.
            myValPlotModel.Axes.ElementAt(0).Maximum = pMaximum + 0.05 * (pMaximum - pMinimum);
            myValPlotModel.Axes.ElementAt(0).Minimum = pMinimum - 0.05 * (pMaximum - pMinimum);
            myValPlotModel.Axes.ElementAt(1).Maximum = pMaximum + 0.05 * (pMaximum - pMinimum);
            myValPlotModel.Axes.ElementAt(1).Minimum = pMinimum - 0.05 * (pMaximum - pMinimum);
            if (ValPlotStyle == 0)
            {
                myValPlotModel.Axes.ElementAt(0).Title = "Ref";
                myValPlotModel.Axes.ElementAt(1).Title = "NIRS";
            }
            else if (ValPlotStyle == 1)
            {
                myValPlotModel.Axes.ElementAt(0).Title = "NIRS";
                myValPlotModel.Axes.ElementAt(1).Title = "Ref";
            }

            // The chart goes into its own control, myValPlotData, which is sized to the same
            // square as the residual chart.
            myValPlotData.Model = myValPlotModel;
            myValPlotData.Visibility = System.Windows.Visibility.Visible;
            double dim2 = Math.Max(0, Math.Min(ActualHeight - 300, ActualWidth - 650));
            myValPlotData.Width = dim2;
            myValPlotData.Height = dim2;
        }
    }
}
