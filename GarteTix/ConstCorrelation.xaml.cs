/*
 * Shows how the constituents of a sample-by-constituent matrix correlate, as a heatmap of pairwise
 * Pearson coefficients and as a scatter plot of any two chosen constituents across samples. A
 * caller fills spc, const_names, sample_names and miss, then calls Display, which correlates every
 * column and draws both plots. A checklist dropdown, with "all" and "none" entries ahead of the
 * constituents, picks a subset. Its handlers build a reduced matrix, recompute and repaint,
 * keeping constnames, nc and toplot in step so the colour-scale checkbox can repaint without
 * recomputing.
 */
using Accord.IO;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix {
    /// <summary>
    /// Lógica de interacción para ConstCorrelation.xaml
    /// </summary>
    public partial class ConstCorrelation : MetroWindow {

        public float[,] data = null;
        /// <summary>
        /// Holds the matrix last built by Correlation, which returns this same array, so toplot and
        /// result refer to one object.
        /// </summary>
        float[,] result = null;
        /// <summary>
        /// Rows are samples, indexed like sample_names; columns are constituents, indexed like
        /// const_names.
        /// </summary>
        public float[,] spc = null;

        /// <summary>
        /// Entries 0 and 1 are the "all" and "none" commands, so constituent k sits at index k+2,
        /// an offset the handlers below rely on.
        /// </summary>
        ObservableCollection<SelectableObject<string>> cbItems = new ObservableCollection<SelectableObject<string>>();
        public string[] const_names = null;
        /// <summary>
        /// Names of the constituents now in the heatmap, in const_names order; the heatmap axes
        /// take their labels from it, so it must hold at least nc names.
        /// </summary>
        string[] constnames = null;
        public string[] sample_names = null;

        /// <summary>
        /// Size and matrix of the heatmap on screen, kept so CB_Checked can repaint it as it is.
        /// </summary>
        int nc = 0;
        float[,] toplot = null;

        /// <summary>
        /// Marker for a missing value: Correlation leaves out any row where either column is within
        /// 0.00001 of it.
        /// </summary>
        public double miss = 0;

        public ConstCorrelation() {
            InitializeComponent();
        }

        /// <summary>
        /// Starts with every constituent checked and plotted; the scatter defaults to the first
        /// constituent on x and the second on y, or the first on both when only one exists.
        /// </summary>
        public void Display() {
            cbItems.Clear();
            cbItems.Add(new SelectableObject<string>("all"    , false));
            cbItems.Add(new SelectableObject<string>("none"   , false));
            StringBuilder sb = new StringBuilder();
            int cfreq = 0;
            for (int i = 0; i < const_names.Count(); i++) {
                cbItems.Add(new SelectableObject<string>(const_names[i], true));
                sb.AppendFormat("{0}, ", const_names[i]);
                cfreq++;
            }
            cbObjects.ItemsSource = cbItems;
            // Setting the index raises SelectionChanged; that handler fills constnames from the
            // checked entries, but returns early with fewer than two, so constnames is set below
            // before the heatmap uses it for its axis labels.
            cbObjects.SelectedIndex = 1;
            tbObjects.Text = "all";

            List<string> tmp = new List<string>();
            for (int i = 0; i < const_names.Count(); i++) {
                tmp.Add(const_names[i]);
            }

            // With the full set, spc is correlated directly and nc covers all its columns.
            constnames = const_names.ToArray();
            nc = const_names.Count();
            toplot = Correlation(spc, nc);
            Paint2DCorrelation(myMap, toplot, nc, 1, nc);

            myY.ItemsSource = tmp;

            if (const_names.Count() > 1) myY.SelectedIndex = 1;
            else myY.SelectedIndex = 0;

            myX.ItemsSource = tmp;
            // myX gets its selection last; OnCbObjectsSelectionChanged draws nothing until both
            // myX and myY have one.
            if (const_names.Count() > 0) myX.SelectedIndex = 0;
        }

        /// <summary>
        /// Places each sample at its values for the constituents picked in myX and myY; the picked
        /// indices address spc columns directly because both lists hold const_names in column
        /// order.
        /// </summary>
        private void OnCbObjectsSelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (myY.SelectedIndex > -1 && myX.SelectedIndex > -1) {
                ObservableCollection<PCASample> valSamples = new ObservableCollection<PCASample>();
                for (int i = 0; i < sample_names.Count(); i++) {
                    var valsample = new PCASample();
                    valsample.Name = sample_names[i];
                    valsample.X = spc[i, myX.SelectedIndex];
                    valsample.Y = spc[i, myY.SelectedIndex];
                    valSamples.Add(valsample);
                }
                PaintXYPlot(myXY, valSamples);
            }
        }

        private void OnOk(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// Returns a len×len matrix of Pearson coefficients between the first len columns of
        /// matrix, each pair using only the rows where both values are present.
        /// </summary>
        float[,] Correlation(float[,] matrix, int len) {

            result = new float[len, len];
            float[] amean = new float[matrix.GetLength(0)];
            float[] bmean = new float[matrix.GetLength(0)];

            // A timestamp before the run and one after each row i serve as a progress log on the
            // console.
            System.Console.Out.WriteLine(DateTime.Now.ToLongTimeString());
            for (int i = 0; i < len; i++) {
                // j starts at i, so only the upper triangle is computed and then mirrored; the
                // diagonal comes out as 1 for any column with spread.
                for (int j = i; j < len; j++) {
                    List<float> alist = new List<float>();
                    List<float> blist = new List<float>();
                    float sum = 0, sumsq = 0, sumb = 0, sumsqb = 0, sumxb = 0;
                    float asd, bsd, cov;

                    for (int k = 0; k < matrix.GetLength(0); k++) {
                        if (Math.Abs(matrix[k, i] - miss) > 0.00001 && Math.Abs(matrix[k, j] - miss) > 0.00001) {
                            alist.Add(matrix[k, i]);
                            blist.Add(matrix[k, j]);
                        }
                    }

                    foreach (var a in alist.Zip(blist, (x1, y1) => new { x = x1, y = y1 })) {
                        float x = a.x, y = a.y;
                        sum += x;
                        sumsq += x * x;
                        sumb += y;
                        sumsqb += y * y;
                        sumxb += x * y;
                    }
                    // Population formulas: sd = sqrt(E[x²] − E[x]²) and cov = E[xy] − E[x]E[y].
                    // For the pairs (1,2),(2,4),(3,6): asd = sqrt(14/3 − 4) ≈ 0.816, bsd =
                    // sqrt(56/3 − 16) ≈ 1.633, cov = 28/3 − 8 ≈ 1.333, giving r = 1.
                    asd = (float)Math.Sqrt((sumsq/alist.Count) - (sum*sum/alist.Count/alist.Count));
                    bsd = (float)Math.Sqrt((sumsqb/alist.Count) - (sumb*sumb/alist.Count/alist.Count));
                    cov = (sumxb/alist.Count) - (sum*sumb/alist.Count/alist.Count);

                    // A pair with no shared present rows, or a column with no spread, divides by
                    // zero in float and leaves NaN or infinity in the cell.
                    result[i, j] = cov / asd / bsd;
                    result[j, i] = cov / asd / bsd;
                }
                System.Console.Out.WriteLine((i+1) + "\t" + DateTime.Now.ToLongTimeString());
            }

            return result;
        }

        void Paint2DCorrelation(OxyPlot.Wpf.PlotView sender, float[,] toplot, int np, double firstx, double lastx) {
            PlotModel myPlot = new PlotModel();
            double[,] data = new double[np, np];
            // Seeds for the smallest and largest coefficient, which the stretched colour scale
            // uses; any value in [-1, 1] replaces them.
            double mn = 1000000, mx = -1000000;

            for (int i = 0; i < np; i++) {
                for (int j = 0; j < np; j++) {
                    data[j, i] = toplot[j, i];
                    if (mn > toplot[j, i]) mn = toplot[j, i];
                    if (mx < toplot[j, i]) mx = toplot[j, i];
                }
            }

            HeatMapSeries heatmap;
            // Cells span 0 to np−1, so cell i is centred on category i of both axes.
            heatmap = new HeatMapSeries {
                X0 = 0,
                X1 = np - 1,
                Y0 = 0,
                Y1 = np - 1,
                Interpolate = false,
                RenderMethod = HeatMapRenderMethod.Bitmap,
                Data = data
            };

            CategoryAxis cataxis1 = new CategoryAxis();
            cataxis1.Position = AxisPosition.Left;
            cataxis1.Key = "Constituent";
            CategoryAxis cataxis2 = new CategoryAxis();
            cataxis2.Position = AxisPosition.Bottom;
            cataxis2.Key = "Constituent";
            cataxis2.Angle = -90;
            for (int i = 0; i < np; i++) cataxis1.ActualLabels.Add(constnames[i]);
            for (int i = 0; i < np; i++) cataxis2.ActualLabels.Add(constnames[i]);
            myPlot.Axes.Add(cataxis1);
            myPlot.Axes.Add(cataxis2);

            // When checked, colours map to the full range −1 to 1 and stay comparable across
            // subsets; otherwise they stretch between the observed minimum and maximum.
            if (cb11.IsChecked == true) {
                myPlot.Axes.Add(new LinearColorAxis {
                    Palette = OxyPalettes.Rainbow(100),
                    AbsoluteMinimum = -1.0,
                    Minimum = -1,
                    Maximum = 1,
                    StringFormat = "0.00",
                    Position = AxisPosition.Right
                });
            }
            else {
                myPlot.Axes.Add(new LinearColorAxis {
                    Palette = OxyPalettes.Rainbow(100),
                    AbsoluteMinimum = mn,
                    Maximum = mx,
                    Minimum = mn,
                    StringFormat = "0.00",
                    Position = AxisPosition.Right
                });
            }

            heatmap.Background = OxyColor.FromArgb(0, 255, 255, 255);
            myPlot.Series.Add(heatmap);
            sender.Model = myPlot;

            // Recomputes the axis ranges for the model just assigned.
            myPlot.ResetAllAxes();
        }

        /// <summary>
        /// Points with X or Y within 0.00001 of zero are left out, independently of miss. Each
        /// point is tagged with "Position - Name" for the tracker.
        /// </summary>
        void PaintXYPlot(OxyPlot.Wpf.PlotView sender, ObservableCollection<PCASample> valSamples) {
            IList<ScatterPoint> scatterPoints = new List<ScatterPoint>();
            PlotModel myPlot = new PlotModel();

            for (int i = 0; i < valSamples.Count; i++) {
                if (Math.Abs(valSamples.ElementAt(i).Y - 0) > 0.00001 && Math.Abs(valSamples.ElementAt(i).X - 0) > 0.00001)
                    scatterPoints.Add(new ScatterPoint(valSamples.ElementAt(i).X, valSamples.ElementAt(i).Y, 3, 1.11, valSamples.ElementAt(i).Position.ToString() + " - " + valSamples.ElementAt(i).Name));
            }

            ScatterSeries scatter1 = new ScatterSeries {
                TrackerFormatString = "Sample: {Tag}\nRX: {2:0.##}\nY: {4:0.##}",
                ItemsSource = scatterPoints
            };

            myPlot.Series.Add(scatter1);
            myPlot.IsLegendVisible = false;
            myPlot.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
            myPlot.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

            // ElementAt(0) and (1) are the bottom and left axes, in the order they were added.
            myPlot.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            myPlot.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;

            sender.Model = myPlot;
        }

        /// <summary>
        /// Repaints the stored matrix to apply the colour-scale choice; correlations are not
        /// recomputed.
        /// </summary>
        private void CB_Checked(object sender, RoutedEventArgs e) {
            Paint2DCorrelation(myMap, toplot, nc, 1, nc);
        }

        /// <summary>
        /// Recomputes and repaints the heatmap for the checked constituents. Any exception is
        /// caught, leaving the previous heatmap and nc in place.
        /// </summary>
        private void OnCbObjectsSelectionChanged2(object sender, SelectionChangedEventArgs e) {
            try { 
                ComboBox cb = (ComboBox)sender;
                // Clearing the selection keeps the dropdown working as a checklist; this can raise
                // SelectionChanged again, and that pass repeats the same work.
                cb.SelectedItem = null;

                int nfreqs = cbItems.Count;
                int newfreqs = 0;
                int ci = 0;

                foreach (var x in cbObjects.Items) {
                    // ci > 1 skips the "all" and "none" entries.
                    if ( ci > 1 && (x as SelectableObject<string>).IsChecked) newfreqs++;
                    ci++;
                }

                // With fewer than two checked, a message is shown and the heatmap keeps its last
                // subset.
                if (newfreqs < 2) {
                    DialogManager.ShowMessageAsync(this, "Information", "At least two constituents are required for a meaningful heatmap.", MessageDialogStyle.Affirmative);
                    return;
                }
                
                constnames = new string[newfreqs];
                int j = 0;
                ci = 0;
                foreach (var x in cbObjects.Items) {
                    if (ci > 1 && (x as SelectableObject<string>).IsChecked) {
                        // ci−2 turns the list index back into the const_names index.
                        constnames[j] = const_names[ci-2];
                        j++;
                    }
                    ci++;
                }

                float[,] data = new float[sample_names.Count(), newfreqs];
                j=0;
                // Walks const_names in order and copies each matching spc column; this pairs up
                // only because constnames was filled in that same order.
                for (int i=0; i < const_names.Count(); i++) {
                    if (constnames[j] == const_names[i]) {
                        for (int k=0; k<sample_names.Count();k++) data[k,j] = spc[k,i];
                        j++;
                        // Stops once every chosen column is copied, so j never indexes past
                        // constnames.
                        if (j >= newfreqs) break;
                    }
                }
                toplot = Correlation(data, newfreqs);
                Paint2DCorrelation(myMap, toplot, newfreqs, 1, newfreqs);

                // Set after painting so that CB_Checked repaints this subset.
                nc = newfreqs;
            }
            catch (Exception ex) {
                string s = ex.Message;
            }
        }

        /// <summary>
        /// "all" checks every constituent and "none" unchecks everything; in both cases the two
        /// command entries end unchecked. Otherwise the summary text is refreshed. None of these
        /// branches recomputes the heatmap.
        /// </summary>
        private void OnCbObjectCheckBoxChecked(object sender, RoutedEventArgs e) {
            int tmp = 0;
            StringBuilder sb = new StringBuilder();
            if (cbObjects.Items.Count > 0 && (cbObjects.Items[0] as SelectableObject<string>).IsChecked) {
                ObservableCollection<SelectableObject<string>> cbItems = new ObservableCollection<SelectableObject<string>>();
                int i = 0;
                foreach (var x in cbObjects.Items) {
                    if (i > 1) (x as SelectableObject<string>).IsChecked = true;
                    else (x as SelectableObject<string>).IsChecked = false;
                    cbItems.Add(x as SelectableObject<string>);
                    i++;
                }
                tbObjects.Text = "all";
                this.cbItems = Serializer.DeepClone(cbItems);
                // Setting ItemsSource to null before rebinding makes the ComboBox reload the list
                // from Serializer.DeepClone.
                cbObjects.ItemsSource = null;
                cbObjects.ItemsSource = this.cbItems;

            }
            else if (cbObjects.Items.Count > 0 && (cbObjects.Items[1] as SelectableObject<string>).IsChecked) {
                ObservableCollection<SelectableObject<string>> cbItems = new ObservableCollection<SelectableObject<string>>();
                foreach (var x in cbObjects.Items) {
                    (x as SelectableObject<string>).IsChecked = false;
                    cbItems.Add(x as SelectableObject<string>);
                }
                tbObjects.Text = "none";
                this.cbItems = Serializer.DeepClone(cbItems);
                cbObjects.ItemsSource = null;
                cbObjects.ItemsSource = this.cbItems;
            }
            else if (cbObjects.Items.Count > 0) {
                ObservableCollection<SelectableObject<string>> cbItems = new ObservableCollection<SelectableObject<string>>();
                foreach (var x in cbObjects.Items) {
                    if (tmp > 1) {
                        if ((x as SelectableObject<string>).IsChecked) {
                            sb.AppendFormat("{0}, ", (x as SelectableObject<string>).ObjectData);
                        }
                    }
                    tmp++;
                }
                // For instance "Na, K, " trims to "Na, K," and then to "Na, K".
                tbObjects.Text = sb.ToString().Trim().TrimEnd(',');
            }
        }
    }

}
