/*
 * Shows descriptive statistics for the columns of a numeric sample table, and lets the user
 * inspect one column at a time as a histogram and as a normal Q-Q plot. The caller fills data,
 * constituents and units, then calls Display. Display computes a summary row per column through
 * Stat, builds the grid columns and loads the two selection boxes. Selecting a column or toggling
 * the log option reruns Plot and PlotQQ: Plot draws the histogram on a canvas and fills the
 * parameter grid, and PlotQQ builds an OxyPlot model. All three skip entries equal to the shared
 * miss value, and the summary grid's rows feed the clipboard and Excel exports.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Accord.Statistics.Visualizations;
using OxyPlot;
using OxyPlot.Wpf;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics;
using Accord;
using Accord.Math;
using OxyPlot.Axes;
using OxyPlot.Series;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using GarteTix;
using MahApps.Metro.Controls.Dialogs;
using Matrix = Accord.Math.Matrix;
using Point = System.Windows.Point;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for Statistic.xaml
    /// </summary>
    public partial class StatisticWindow : MetroWindow
    {
        /// <summary>
        /// Samples are rows and constituents are columns. Every method indexes it as data[row,
        /// constituent], so its column count must match constituents and units.
        /// </summary>
        public float[,] data = null;
        /// <summary>
        /// Names shown in the grids and the selection boxes; its length sets how many columns
        /// Display asks Stat about.
        /// </summary>
        public string[] constituents = null;
        public string[] units = null;
        /// <summary>
        /// Sentinel for a missing value: an entry within 0.00001 of it is left out of every count,
        /// statistic and plot. For example, with miss = -999 an entry of -999.000004 is skipped and
        /// -998.9 is kept.
        /// </summary>
        public double miss = 0.00;
        /// <summary>
        /// Folder that OnConstExcel writes its timestamped workbook into.
        /// </summary>
        public string pathname = "";
        /// <summary>
        /// Placed between fields in the text that OnCopyTable and OnConstExport put on the
        /// clipboard.
        /// </summary>
        public string separator = "\t";

        public StatisticWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must run once, after data, constituents and units are set. Columns are appended, not
        /// replaced, so a second call would add another full set of grid columns.
        /// </summary>
        public void Display()
        {
            List<string[]> stats = new List<string[]>(0);
            // A column whose entries are all missing gives null from Stat and gets no row, so the
            // summary grid can have fewer rows than there are constituents.
            for (int i = 0; i < constituents.Count(); i++)
            {
                string[] stat = Stat(i);
                if (stat != null)
                    stats.Add(stat); 
            }

            // Each column binds to one index of the string array Stat returns, so this order must
            // stay in step with the positions filled in Stat: 0 name, 1 units, 2 n, 3 min, 4 max,
            // 5 mean, 6 SD, 7 median, 8 MADe.
            DataGridTextColumn c1 = new DataGridTextColumn();
            var b1 = new Binding("[0]");
            c1.Binding = b1;
            c1.Header = "Constituent";
            c1.Width = 120;
            c1.IsReadOnly = true;
            myStatistic.Columns.Add(c1);

            DataGridTextColumn c1e = new DataGridTextColumn();
            var b1e = new Binding("[1]");
            c1e.Binding = b1e;
            c1e.Header = "Units";
            c1e.Width = 70;
            c1e.IsReadOnly = true;
            // Number columns use the shared right-aligned cell style so the decimals line up.
            c1e.CellStyle = newCellStyle();
            myStatistic.Columns.Add(c1e);

            DataGridTextColumn c1a = new DataGridTextColumn();
            var b1a = new Binding("[2]");
            c1a.Binding = b1a;
            c1a.Header = "n";
            c1a.Width = 70;
            c1a.IsReadOnly = true;
            c1a.CellStyle = newCellStyle();
            myStatistic.Columns.Add(c1a);

            DataGridTextColumn c2 = new DataGridTextColumn();
            var b2 = new Binding("[3]");
            c2.Binding = b2;
            c2.Header = "Min";
            c2.Width = 80;
            c2.CellStyle = newCellStyle();
            c2.IsReadOnly = true;
            myStatistic.Columns.Add(c2);


            DataGridTextColumn c3 = new DataGridTextColumn();
            var b3 = new Binding("[4]");
            c3.Binding = b3;
            c3.Header = "Max";
            c3.Width = 80;
            c3.IsReadOnly = true;
            c3.CellStyle = newCellStyle();
            myStatistic.Columns.Add(c3);


            DataGridTextColumn c4 = new DataGridTextColumn();
            var b4 = new Binding("[5]");
            c4.Binding = b4;
            c4.Header = "Mean";
            c4.Width = 80;
            c4.IsReadOnly = true;
            c4.CellStyle = newCellStyle();
            myStatistic.Columns.Add(c4);


            DataGridTextColumn c7 = new DataGridTextColumn();
            var b7 = new Binding("[6]");
            c7.Binding = b7;
            c7.Header = "SD";
            c7.Width = 80;
            c7.IsReadOnly = true;
            c7.CellStyle = newCellStyle();
            myStatistic.Columns.Add(c7);


            DataGridTextColumn c7a = new DataGridTextColumn();
            var b7a = new Binding("[7]");
            c7a.Binding = b7a;
            c7a.Header = "Median";
            c7a.Width = 80;
            c7a.IsReadOnly = true;
            c7a.CellStyle = newCellStyle();
            myStatistic.Columns.Add(c7a);


            DataGridTextColumn c7b = new DataGridTextColumn();
            var b7b = new Binding("[8]");
            c7b.Binding = b7b;
            c7b.Header = "MADe";
            c7b.Width = 80;
            c7b.IsReadOnly = true;
            c7b.CellStyle = newCellStyle();
            myStatistic.Columns.Add(c7b);




            myStatistic.CanUserAddRows = false;
            myStatistic.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            myStatistic.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            myStatistic.Padding = new Thickness(2);
            myStatistic.AutoGenerateColumns = false;
            // The source is a plain List, so later changes to it would not refresh the grid;
            // OnCopyTable reads it back by casting ItemsSource.
            myStatistic.ItemsSource = stats;



            // find new shortlist of constituents with data

            int m = 0;
            // Counts the constituents that have a non-empty name.
            for (int i = 0; i < constituents.Length; i++)
            {
                if (constituents[i] != null && constituents[i].Length > 0) m++;

            }

            string[] newConstituents = new string[m];
            // The first m names, in their original order, fill both selection boxes.
            for (int i = 0; i < m; i++)
            {
                newConstituents[i] = constituents[i];
            }
            myCB.ItemsSource = newConstituents;
            my2CB.ItemsSource = newConstituents;
            // Moving from no selection to index 0 raises SelectionChanged on each box.
            myCB.SelectedIndex = 0;
            my2CB.SelectedIndex = 0; 


            // The second grid holds the label and value pairs that Plot writes for the selected
            // constituent.
            DataGridTextColumn c = new DataGridTextColumn();
            var b = new Binding("[0]");
            c.Binding = b;
            c.Header = "Parameter";
            c.Width = 120;
            c.IsReadOnly = true;
            myData.Columns.Add(c);

            DataGridTextColumn c5 = new DataGridTextColumn();
            var b5 = new Binding("[1]");
            c5.Binding = b5;
            c5.Header = "Value";
            c5.Width = 60;
            c5.IsReadOnly = true;
            c5.CellStyle = newCellStyle();
            myData.Columns.Add(c5);

            myData.RowHeight = 20;
            myData.CanUserAddRows = false;
            myData.Padding = new Thickness(2);
        }
        /// <summary>
        /// Returns the nine display strings for one column, or null when every entry is missing. It
        /// makes two passes: the first counts usable entries so the array can be sized exactly, and
        /// the second copies them.
        /// </summary>
        public string[] Stat(int variable)
        {


            int n = 0;
            for (int i = 0; i < data.GetLength(0); i++)
            {

                if (Math.Abs(data[i, variable] - miss) > 0.00001) n++;
            }

            if (n == 0) return null;

            double[] ar = new double[n];
            n = 0;
            for (int i = 0; i < data.GetLength(0); i++)
            {

                if (Math.Abs(data[i, variable] - miss) > 0.00001)
                {
                    ar[n] = data[i, variable];
                    n++;
                }
            }


            // sd first collects the sum of squared deviations from the mean. It becomes the sample
            // standard deviation, divided by n - 1, only when the result is formatted.
            double sd = 0;
            double avg = ar.Average();
            for (int i = 0; i < ar.GetLength(0); i++)
            {
                sd += (ar[i] - avg) * (ar[i] - avg);
            }


            // ar2 is the same array as ar, not a copy, so sorting it also sorts ar. Min, max and
            // mean give the same results in either order.
            double[] ar2 = ar;
            Array.Sort(ar2);
            // Median of the sorted values: the middle element for an odd length, or the mean of
            // the two middle ones for an even length. For 1, 2, 3, 4 it is (2 + 3) / 2 = 2.5.
            double med = ar2.Length % 2 == 0 ? (ar2[ar2.Length / 2 - 1] + ar2[ar2.Length / 2]) / 2 : ar2[ar2.Length / 2];
            var arr = ar2.Select(x => Math.Abs(x - med))
                         .OrderBy(x => x)
                         .ToArray();
            // MADe is 1.483 times the median of the absolute deviations from the median. For 1, 2,
            // 3, 4, 100 the median is 3 and the deviations sort to 0, 1, 1, 2, 97. Their median is
            // 1, giving 1.483, so the outlier 100 barely moves it.
            double MADe = 1.483 * (arr.Length % 2 == 0 ? (arr[arr.Length / 2 - 1] + arr[arr.Length / 2]) / 2 : arr[arr.Length / 2]);


            // These positions match the Binding indexes set up in Display.
            string[] stat = new string[9];
            stat[0] = constituents[variable];
            stat[1] = units[variable];
            stat[2] = n.ToString();
            stat[3] = Matrix.Min(ar).ToString("0.000");
            stat[4] = Matrix.Max(ar).ToString("0.000");
            stat[5] = Math.Round(avg,3).ToString("0.000");
            stat[6] = Math.Sqrt(sd / (n - 1)).ToString("0.000");
            stat[7] = Math.Round(Measures.Median(ar),3).ToString("0.000");
            stat[8] = Math.Round(MADe,3).ToString("0.000");


            return stat;
        }
        /// <summary>
        /// Both selection boxes share this handler. The Q-Q plot and the mirroring happen only when
        /// Plot found data. Setting the other box's index raises its own SelectionChanged, which
        /// plots again and sets this box to the index it already holds. That is no change, so the
        /// exchange stops after one round.
        /// </summary>
        void OnCbObjectsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            int res = Plot(cb.SelectedIndex);
            if (res == 0)
            {
                PlotQQ(cb.SelectedIndex);
                if (cb == myCB) my2CB.SelectedIndex = cb.SelectedIndex;
                else if (cb == my2CB) myCB.SelectedIndex = cb.SelectedIndex;


            }
        }
        /// <summary>
        /// The log checkbox is shown on every tab except Statistic, where the output control is
        /// shown instead. Both are reset first, so a null selection leaves the log checkbox
        /// visible.
        /// </summary>
        private void TabControl_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            myLogarithm.Visibility = System.Windows.Visibility.Visible;
            myOutput.Visibility = System.Windows.Visibility.Hidden;

            if (TC.SelectedItem == null) return;

            if (TC.SelectedItem == Statistic)
            {
                myLogarithm.Visibility = System.Windows.Visibility.Hidden;
                myOutput.Visibility = System.Windows.Visibility.Visible;
            }
        }



        /// <summary>
        /// Draws the histogram for one column and fills the parameter grid. It returns -1 after a
        /// message when no usable entry exists, otherwise 0. With the log option on, only positive
        /// entries count, and each is replaced by its base-10 log.
        /// </summary>
        public int Plot(int variable)
        {
            int n = 0;
            myHistogram.Children.Clear();
            // The canvas takes the size of its layout column and row. Before layout has run these
            // read 0, so a fallback of 475 by 452 is used.
            myHistogram.Width = c12.ActualWidth;
            myHistogram.Height = r10.ActualHeight;
            if (c12.ActualWidth == 0) myHistogram.Width = 475;
            if (r10.ActualHeight == 0) myHistogram.Height = 452;

            // This counting pass uses the same filter as the copy pass below, so the array is
            // filled exactly.
            for (int i = 0; i < data.GetLength(0); i++)
            {

                if (Math.Abs(data[i, variable] - miss) > 0.00001)
                {
                    if (myLogarithm.IsChecked.Value && data[i, variable] > 0)
                    {
                        n++;
                    }
                    else if (!myLogarithm.IsChecked.Value) n++;
                }
            }

            if (n == 0)
            {
                DialogManager.ShowMessageAsync(this, "Information",
                           "no reference data");
                return -1;
            }



            double[] ar = new double[n];
            n = 0;
            for (int i = 0; i < data.GetLength(0); i++)
            {

                if (Math.Abs(data[i, variable] - miss) > 0.00001)

                {
                    if (myLogarithm.IsChecked.Value)
                    {
                        if (data[i, variable] > 0)
                        {
                            ar[n] = Math.Log10(data[i, variable]);
                            n++;
                        }
                    }
                    else
                    {
                        ar[n] = data[i, variable];
                        n++;
                    }
                }
            }

            // As in Stat, ar2 aliases ar, so ar is sorted in place from here on.
            double[] ar2 = ar;
            Array.Sort(ar2);
            double med = ar2.Length % 2 == 0 ? (ar2[ar2.Length / 2 - 1] + ar2[ar2.Length / 2]) / 2 : ar2[ar2.Length / 2];
            var arr = ar2.Select(x => Math.Abs(x - med))
                         .OrderBy(x => x)
                         .ToArray();
            double MADe = 1.483 * (arr.Length % 2 == 0 ? (arr[arr.Length / 2 - 1] + arr[arr.Length / 2]) / 2 : arr[arr.Length / 2]);


            // Bin count and width come from Scott's rule in Accord. Compute is skipped when all
            // values are equal, since a zero range cannot be split into bins.
            var histo = new Histogram();
            histo.AutoAdjustmentRule = BinAdjustmentRule.Scott;
            double xmin = Matrix.Min(ar);
            double xmax = Matrix.Max(ar);
            double xrange = xmax - xmin;
            if (xrange > 0) histo.Compute(ar);

            var texts = new List<string[]>(0);
            texts.Add(new string[] { "n:", n.ToString() });
            // In log mode each statistic is computed on the log10 values and printed as 10 raised
            // to that result.
            if (myLogarithm.IsChecked.Value)
            {
                texts.Add(new string[] { "Mean:", Math.Round(Math.Pow(10,ar.Average()),3).ToString("0.000") });
                texts.Add(new string[] { "Std dev: ", Math.Round(Math.Pow(10,Measures.StandardDeviation(ar)),3).ToString("0.000") });
                texts.Add(new string[] { "Skew: ", Math.Round(Math.Pow(10,Measures.Skewness(ar)),3).ToString("0.000") });
                texts.Add(new string[] { "Kurtosis: ", Math.Round(Math.Pow(10,Measures.Kurtosis(ar)),3).ToString("0.000") });
                double Q1 = 0;
                double Q3 = 0;
                // Quartiles returns the median and fills Q1 and Q3 through the out parameters.
                double Median = Measures.Quartiles(ar,out Q1, out Q3);
                texts.Add(new string[] { "Min: ", Math.Round(Math.Pow(10,Matrix.Min(ar)),3).ToString("0.000") });
                texts.Add(new string[] { "Q1: ", Math.Round(Math.Pow(10,Q1),3).ToString("0.000") });
                texts.Add(new string[] { "Median: ", Math.Round(Math.Pow(10,Median),3).ToString("0.000") });
                texts.Add(new string[] { "Q3: ", Math.Round(Math.Pow(10,Q3),3).ToString("0.000") });
                texts.Add(new string[] { "Max: ", Math.Round(Math.Pow(10,Matrix.Max(ar)),3).ToString("0.000") });
                texts.Add(new string[] { "MADe: ", Math.Round(Math.Pow(10,MADe),3).ToString("0.000") });
            }
            else
            {
                texts.Add(new string[] { "Mean: ", Math.Round(ar.Average(),3).ToString("0.000") });
                texts.Add(new string[] { "Std dev: ", Math.Round(Measures.StandardDeviation(ar),3).ToString("0.000") });
                texts.Add(new string[] { "Skew: ", Math.Round(Measures.Skewness(ar),3).ToString("0.000") });
                texts.Add(new string[] { "Kurtosis: ", Math.Round(Measures.Kurtosis(ar),3).ToString("0.000") });
                double Q1 =0;
                double Q3 = 0;
                double Median = Measures.Quartiles(ar,out Q1, out Q3);
                texts.Add(new string[] { "Min: ", Math.Round(Matrix.Min(ar),3).ToString("0.000") });
                texts.Add(new string[] { "Q1: ", Math.Round(Q1,3).ToString("0.000") });
                texts.Add(new string[] { "Median: ", Math.Round(Median,3).ToString("0.000") });
                texts.Add(new string[] { "Q3: ", Math.Round(Q3,3).ToString("0.000") });
                texts.Add(new string[] { "Max: ", Math.Round(Matrix.Max(ar),3).ToString("0.000") });
                texts.Add(new string[] { "MADe: ", Math.Round(MADe,3).ToString("0.000") });
            }
            // The grid's columns were defined in Display, so automatic generation stays off.
            myData.AutoGenerateColumns = false;
            myData.ItemsSource = texts;

            // With all values equal there is no range to divide into classes, so no bars are drawn.
            if (xrange == 0) return 0;


            // Drawing area: the baseline is at y = h - 60, the plot width is w - 100 starting at x
            // = 20, and the y axis runs from 10 down to the baseline.
            int w = (int)c12.ActualWidth;
            int h = (int)r10.ActualHeight;
            if (c12.ActualWidth == 0) w = 475;
            if (r10.ActualHeight == 0) h = 452;

            myLine(10, w - 60, h - 60, h - 60);
            myLine(10, 10, 10, h - 60);


            var bins = histo.Bins;


            // The y axis is labelled with 0 at the baseline and the largest bin count at the top.
            myText(myHistogram, 0.ToString("0"), 0, 0, h - 60, h - 60);
            myText(myHistogram, Matrix.Max(histo.Values).ToString("0"), 0, 0, 10, 10);
            myText(myHistogram, "n", -10, -10, (h - 60) / 2, (h - 60) / 2);

            if (myLogarithm.IsChecked.Value)
            {
                myText(myHistogram, Math.Round(Math.Pow(10, bins.ElementAt(0).Range.Min), 1).ToString(), 20 + (int)((bins.ElementAt(0).Range.Min - xmin) * 300 / xrange), 0, h - 50, h - 50);

            }
            else
                myText(myHistogram, Math.Round(bins.ElementAt(0).Range.Min, 1).ToString(), 20 + (int)((bins.ElementAt(0).Range.Min - xmin) * 300 / xrange), 0, h - 50, h - 50);

            for (int i = 0; i < bins.Count; i++)
            {
                // Bin edges map linearly from [xmin, xmax] onto x in [20, 20 + (w - 100)]. With w
                // = 475, an edge at xmin lands at 20 and one at xmax lands at 395.
                int left = 20 + (int)((bins.ElementAt(i).Range.Min - xmin) * (w - 100) / xrange);
                int right = 20 + (int)((bins.ElementAt(i).Range.Max - xmin) * (w - 100) / xrange);
                // A bar's height is its count over the largest count, times h - 70. With h = 452
                // the baseline is 392, and the tallest bar's top is 392 - 382 = 10, level with the
                // top of the y axis.
                int top = (int)(h - 60 - (int)(((float)bins.ElementAt(i).Value / Matrix.Max(histo.Values)) * (h - 70)));
                myLine(left, left, h - 60, top);
                if (myLogarithm.IsChecked.Value)
                {
                    // In log mode each edge label is 10 raised to the edge, so it reads in the
                    // original units.
                    myText(myHistogram, Math.Round(Math.Pow(10, bins.ElementAt(i).Range.Max), 1).ToString(), right, right, h - 50, h - 50);

                }
                else
                    myText(myHistogram, Math.Round(bins.ElementAt(i).Range.Max, 1).ToString(), right, right, h - 50, h - 50);

                myLine(right, right, h - 60, top);
                myLine(left, right, top, top);
                // The count label sits about a quarter of the bar width in from the left edge and
                // 15 pixels above the top; empty bins get no label.
                if (bins.ElementAt(i).Value > 0) myText(myHistogram, bins.ElementAt(i).Value.ToString("0"), left + (right - left) / 2 / 2, left + (right - left) / 2, top - 15, top - 15);
            }
            myText(myHistogram, "Classes", 20 + (w - 100) / 2, 20 + (w - 100) / 2, h - 35, h - 35);



            return 0;
        }
        /// <summary>
        /// Builds a normal Q-Q plot for one column on a square OxyPlot view. It returns -1 after a
        /// message when there is no usable entry, otherwise 0. Filtering and the log option follow
        /// Plot.
        /// </summary>
        public int PlotQQ(int variable)
        {
            myQqplot.Width = c22.ActualWidth;
            myQqplot.Height = r20.ActualHeight;
            if (c22.ActualWidth == 0) myQqplot.Width = 475;
            if (r20.ActualHeight == 0) myQqplot.Height = 452;

            // Both sides take the smaller dimension, so the equal x and y ranges set below come
            // out square.
            myQqplot.Height = Math.Min(myQqplot.Width, myQqplot.Height);
            myQqplot.Width = Math.Min(myQqplot.Width, myQqplot.Height);


            int n = 0;
            for (int i = 0; i < data.GetLength(0); i++)
            {

                if (Math.Abs(data[i, variable] - miss) > 0.00001)
                {
                    if (myLogarithm.IsChecked.Value && data[i, variable] > 0)
                    {
                        n++;
                    }
                    else if (!myLogarithm.IsChecked.Value) n++;
                }
            }

            if (n == 0)
            {
                DialogManager.ShowMessageAsync(this, "Information",
                           "no reference data");
                return -1;
            }
            double[] ar = new double[n];
            n = 0;
            for (int i = 0; i < data.GetLength(0); i++)
            {

                if (Math.Abs(data[i, variable] - miss) > 0.00001)

                {
                    if (myLogarithm.IsChecked.Value)
                    {
                        if (data[i, variable] > 0)
                        {
                            ar[n] = Math.Log10(data[i, variable]);
                            n++;
                        }
                    }
                    else
                    {
                        ar[n] = data[i, variable];
                        n++;
                    }
                }
            }


            // The reference values are n random draws from a standard normal distribution with
            // mean 0 and SD 1, sorted. They are redrawn on every call, so the x positions shift
            // slightly between redraws.
            var nm = new NormalDistribution();
            var qualifies = nm.Generate(n);
            Accord.Math.Vector.Sort(ar);
            Accord.Math.Vector.Sort(qualifies);

            // regression
            double avg = ar.Average();
            // Column values are standardised to mean 0 and SD 1 so they share a scale with the
            // normal draws. Pairing the i-th smallest value of each set then gives the Q-Q points.
            double sd = Measures.StandardDeviation(ar);
            for (int i = 0; i < ar.GetLength(0); i++)
                ar[i] = ar[i] - avg;
            for (int i = 0; i < ar.GetLength(0); i++)
                ar[i] = ar[i] / sd;

            // arr is the same array as ar, so this sort puts ar itself in ascending order before
            // the points are built.
            double[] arr = ar;
            int count = n;
            Array.Sort(arr);

            List<ScatterPoint> series1 = new List<ScatterPoint>();
            List<DataPoint> series2 = new List<DataPoint>();
            var myModel = new PlotModel();

            for (int i = 0; i < count; i++)
                series1.Add(new ScatterPoint(qualifies[i], ar[i], 5, 1.11, i + 1));

            // Reference line y = x from -2.7 to 2.7; points close to it mean the standardised
            // values track the normal draws.
            series2.Add(new DataPoint(2.7, 2.7));
            series2.Add(new DataPoint(-2.7, -2.7));

            var l = new LineSeries();
            l.LineStyle = LineStyle.Solid;
            var pp = new ScatterSeries { ItemsSource = series1 };
            l.ItemsSource = series2;
            myModel.Series.Add(pp);
            myModel.Series.Add(l);


            // Finds the extremes of both series, then makes the range symmetric around 0 and at
            // least -3 to 3. For extremes of -2.1 and 3.4 this gives -3.4 to 3.4. With 5% padding
            // of the 6.8 range, both axes run from -3.74 to 3.74.
            double min = 100000;
            double max = -100000;
            for (int i = 0; i < count; i++)
            {
                if (ar[i] > max) max = ar[i];
                if (qualifies[i] > max) max = qualifies[i];
                if (ar[i] < min) min = ar[i];
                if (qualifies[i] < min) min = qualifies[i];


            }
            max = Math.Max(max, -min);
            max = Math.Max(max, 3);
            min = -max;

            myModel.IsLegendVisible = false;
            // Axis 0 is the bottom axis and axis 1 the left one; the ElementAt calls below depend
            // on this insertion order.
            myModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            myModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            (myModel.Axes.ElementAt(0)).MajorGridlineStyle = LineStyle.Solid;
            (myModel.Axes.ElementAt(1)).MajorGridlineStyle = LineStyle.Solid;
            (myModel.Axes.ElementAt(0)).Maximum = max + 0.05 * (max - min);
            (myModel.Axes.ElementAt(0)).Minimum = min - 0.05 * (max - min);
            (myModel.Axes.ElementAt(1)).Maximum = max + 0.05 * (max - min);
            (myModel.Axes.ElementAt(1)).Minimum = min - 0.05 * (max - min);
            (myModel.Axes.ElementAt(0)).Title = "Normal distribution";
            (myModel.Axes.ElementAt(1)).Title = "Constituent's distribution (standardised)";

            // Assigning a new model replaces the previous plot.
            myQqplot.Model = myModel;


            return 0;
        }
        /// <summary>
        /// Reruns both plots for the current selections when the log option changes. The selection
        /// handler keeps the two boxes' indexes equal.
        /// </summary>
        private void OnCBChecked(object sender, RoutedEventArgs e)
        {
            Plot(myCB.SelectedIndex);
            PlotQQ(my2CB.SelectedIndex);
        }

        /// <summary>
        /// These overloads default the canvas to the histogram canvas, the brush to black and the
        /// thickness to 1, and all of them end in the last overload.
        /// </summary>
        private void myLine(double x1, double x2, double y1, double y2)
        {
            myLine(myHistogram, x1, x2, y1, y2, Brushes.Black,1);
        }
        private void myLine(Canvas sender, double x1, double x2, double y1, double y2)
        {
            myLine(sender, x1, x2, y1, y2, Brushes.Black,1);
        }
        private void myLine(double x1, double x2, double y1, double y2, SolidColorBrush color)
        {
            myLine(myHistogram, x1, x2, y1, y2, color,1);
        }
        private void myLine(Canvas sender, double x1, double x2, double y1, double y2, SolidColorBrush color,double thickness)
        {
            Line L = new Line();
            L.Stroke = color;
            L.X1 = x1;
            L.X2 = x2;
            L.Y1 = y1;
            L.Y2 = y2;
            L.StrokeThickness = thickness;
            // Snapping to device pixels keeps the 1-pixel lines sharp.
            L.SnapsToDevicePixels = true;
            sender.Children.Add(L);
        }
        /// <summary>
        /// Attaches (x1, y1) through CenterOnPoint.CenterPointProperty; x2 and y2 are not read.
        /// </summary>
        private void myText(Canvas sender, string text, double x1, double x2, double y1, double y2)
        {
            Label l = new Label();
            l.Content = text;
            l.SetValue(CenterOnPoint.CenterPointProperty, new Point(x1, y1));
            sender.Children.Add(l);
        }
        /// <summary>
        /// Returns a new Style on each call, right-aligning cell content; the numeric grid columns
        /// use it.
        /// </summary>
        public static Style newCellStyle()
        {
            Style st = new Style(typeof(DataGridCell));
            st.Setters.Add(new Setter { Property = HorizontalAlignmentProperty, Value = System.Windows.HorizontalAlignment.Right });
            return st;
        }

        /// <summary>
        /// Builds tab-separated text from the summary rows. It writes a fixed header line, then one
        /// line per row with each of the nine strings followed by the separator.
        /// </summary>
        private void OnCopyTable(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.Clear();

            List<string[]> data = myStatistic.ItemsSource as List<string[]>;
            string text = "Constituens"+separator+"Units"+separator+"n"+separator+"Min"+separator+ "Max"+separator+ "Mean"+separator+ "SD"+separator+ "Median"+separator+ "MADe\n";


            foreach (string[] item in data)
            {
                foreach (string s in item)
                {
                    text += s + separator;
                }
                text += "\n";
            }
       
            // Clipboard failures are caught, and the confirmation message is shown in either case.
            try
            {
                System.Windows.Clipboard.SetText(text);
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
            DialogManager.ShowMessageAsync(this, "Information",
                        "Table data copied to clipboard.");

        }

        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            Close();

        }

        /// <summary>
        /// The header comes from the grid's column headers. Fields are joined by the separator
        /// padded with a space on each side, and lines end in CRLF.
        /// </summary>
        private void OnConstExport(object sender, EventArgs e)
        {
            try
            {
                string summary = "";
                List<string[]> data = new List<string[]>();

                for (int row = 0; row < myStatistic.Columns.Count; row++)
                    summary = summary + myStatistic.Columns[row].Header + separator;
                summary += "\r\n";
                for (int row = 0; row < myStatistic.Items.Count; row++)
                    summary = summary + String.Join(" " + separator + " ", myStatistic.Items[row] as string[]) + "\r\n";
                Clipboard.SetDataObject(summary);
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
        }

        /// <summary>
        /// Writes a new workbook named Statistics_ plus the current date and time to the second, so
        /// repeated exports get different names unless they fall in the same second. An existing
        /// file with the same name is deleted first.
        /// </summary>
        private void OnConstExcel(object sender, EventArgs e)
        {
            try
            {
                DateTime now1 = DateTime.Now;

                string path = pathname + "\\Statistics_" + string.Format("{0:yyyyMMdd-HHmmss}", now1)+".xlsx";
                System.IO.FileInfo fi = new System.IO.FileInfo(path);
                if (fi.Exists) fi.Delete();
                var wb = new XLWorkbook();
                var ds = wb.Worksheets.Add("Summary");
                // Row 1 holds the headers. Grid row r goes to sheet row r + 2, because sheet cells
                // are 1-based and row 1 is taken.
                for (int col = 0; col < myStatistic.Columns.Count; col++)
                    ds.Cell(1, col+1).Value = myStatistic.Columns[col].Header.ToString();
                for (int row = 0; row < myStatistic.Items.Count; row++)
                {
                    
                    for (int col = 0; col < myStatistic.Columns.Count; col++)
                        ds.Cell(row+2, col+1).Value = (myStatistic.Items[row] as string[])[col];
                }
                // The wait box stays up while SaveAs runs and is closed afterwards.
                HourGlassMessageBox d = new HourGlassMessageBox("Saving file: "+path,"Please wait");
                wb.SaveAs(path);
                d.Close();

                // Process.Start is given the workbook's path once it is saved.
                Process.Start(path);
            }
            catch (Exception ex)
            {
                string m = ex.Message;
            }
        }
    }
}
