/*
 * Fits multiple linear regression models for the MLR term-selection screen and runs the controls
 * of that screen. MLR fits an ordinary least squares model with an intercept and returns its
 * squared-error loss, or the penalty 1000000 when a column is all zeros or a coefficient falls
 * below the F threshold. The wavelength and term buttons do not return a result to a caller; they
 * share state through fields. Each one writes wwoutput and ans, disables the step buttons and then
 * clears wait. The arrow buttons move myNextWL1 and redraw a vertical marker, which is kept as the
 * last series of myTextPlot. Selecting a model row fills the factor grid and the sample list, then
 * draws a predicted-versus-lab plot and a residual plot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro.Controls;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Math.Optimization.Losses;
using OxyPlot;
using OxyPlot.Series;

namespace GarteTix {

    public partial class MainWindow : MetroWindow {
        /// <summary>
        /// Scores one candidate set of columns: lower is better, and 1000000 means rejected. The
        /// penalty is returned either before fitting, when a column has no nonzero value, or after
        /// fitting, when any coefficient's squared t-ratio (its partial F value) is below MLRF.
        /// Otherwise the result is the squared-error loss between output and the fitted
        /// predictions. inputs is row-major (inputs[sample][column]), and inputs[0] sets the column
        /// count, so an empty inputs array throws before any check.
        /// </summary>
        private double MLR(double[][] inputs, double[] output, double MLRF, string inn) {
            OrdinaryLeastSquares ols = new OrdinaryLeastSquares() {
                UseIntercept = true
            };
            // Sums the squares of each column down all samples; a column that is zero in every
            // sample makes the least squares system singular.
            for (int i = 0; i < inputs[0].Length; i++) {
                double sumsumms = 0;
                for (int j = 0; j < inputs.Length; j++) {
                    sumsumms += inputs[j][i] * inputs[j][i];
                }
                // The negated comparison also catches a NaN sum, so a column holding NaN is
                // rejected here rather than reaching Learn.
                if (!(sumsumms > 0)) return 1000000;
            }
            Accord.Statistics.Models.Regression.Linear.MultipleLinearRegression mlr = ols.Learn(inputs, output);
            // Get a vector of the regression coefficients
            double[] weights = mlr.Weights;
            // Compute the predicted values for the model inputs
            double[] y = mlr.Transform(inputs);
            // Now we will compute the model error using a loss function
            double error = new SquareLoss(output).Loss(y);

            // Must come after ols.Learn, because the information matrix belongs to the fit just
            // made. The residual standard error of that fit is scaled through it to give one
            // standard error per coefficient.
            var sw = mlr.GetStandardErrors(mlr.GetStandardError(inputs, output), ols.GetInformationMatrix());
            for (int i = 0; i < weights.GetLength(0); i++) {
                // Squared t-ratio against the F threshold. For example, weight 0.4 with standard
                // error 0.2 gives t = 2 and F = 4, so with MLRF = 4.5 the whole model is marked
                // rejected. A single weak coefficient is enough.
                if ((weights[i] / sw[i]) * (weights[i] / sw[i]) < MLRF) {
                    error = 1000000;
                }
            }
            return error;
        }
        /// <summary>
        /// Updates the wavelength label for the 1-based datapoint in myNextWL1 by linear
        /// interpolation across the active series. With Sw 400, Ew 2500 and Nw 1051 the step is 2
        /// nm, so datapoint 11 shows 420 nm. A value outside 1..spc.nw returns and leaves the label
        /// as it was.
        /// </summary>
        private void OnDPValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) {
            var a = "";
            if (myTextPlot.Visibility == System.Windows.Visibility.Visible || myNextWL1.Visibility == System.Windows.Visibility.Visible) if (myNextWL1.Value != null) {
                    if ((int)myNextWL1.Value < 1 || (int)myNextWL1.Value > spc.nw) a = "Data entered is not inside the wavelength range of the choosen sample set.";
                    if (a.Length > 0) {
                        return;
                    }
                    myTextBox1La.Content = (aktiveserie.Sw + (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) * ((int)myNextWL1.Value - 1)).ToString() + " nm";
                }

        }

        private void OnMLRapply(object sender, RoutedEventArgs e) {
            OnMLRapply();
        }
        private void OnMLRapply() {
            OnInformation("Missing");
        }
        /// <summary>
        /// Returns from the results view to the input view. ItemsSource is set to null before
        /// Items.Clear, because WPF throws when Items is changed while an ItemsSource is bound.
        /// </summary>
        private void OnNewMLRModelBack(object sender, RoutedEventArgs e) {
            ClearScreen();
            myNewMLRModelData.ItemsSource = null;
            myNewMLRModelData.Items.Clear();
            myNewMLRModelData.Items.Refresh();
            myNewMLRModelGrid.Visibility = Visibility.Hidden;
            myModelOutputLeft.Visibility = Visibility.Hidden;
            myNewMLRModelInputGrid.Visibility = Visibility.Visible;
            // Replacing the collection drops every model of the last run, so a later row selection
            // indexes into whatever the next run adds.
            myModelingLeft.Visibility = Visibility.Visible; newMLRModels = new ObservableCollection<MLRModel>();
        }
        private void OnNewMLRModelMouseUp(object sender, MouseButtonEventArgs e) {
            OnNewMLRModelMouseUp();
        }
        /// <summary>
        /// Shows the selected model in three places: its terms in the factor grid, its samples in
        /// the sample list, and two plots. Returns at once when no row is selected.
        /// </summary>
        private void OnNewMLRModelMouseUp() {
            if (myNewMLRModelData.SelectedIndex < 0) return;
            myNewMLRModelFactorData.AutoGenerateColumns = false;
            // Every branch removes columns from index 4 down to 0, so each removal leaves the
            // lower indexes valid. This needs exactly five or more columns to be present, and each
            // branch adds five back, so the next selection finds five again.
            if (newMLRModels.ElementAt(myNewMLRModelData.SelectedIndex).terms.Count > 0) {
                myNewMLRModelFactorData.Columns.RemoveAt(4);
                myNewMLRModelFactorData.Columns.RemoveAt(3);
                myNewMLRModelFactorData.Columns.RemoveAt(2);
                myNewMLRModelFactorData.Columns.RemoveAt(1);
                myNewMLRModelFactorData.Columns.RemoveAt(0);
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Term", 50, true, "Fac", 0));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("B", 60, true, "B", 3));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Wavelength", 60, true, "Wl", 1));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Datapoint", 60, true, "Dp", 0));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("F Value", 60, true, "F", 1));
                myNewMLRModelFactorData.ItemsSource = newMLRModels.ElementAt(myNewMLRModelData.SelectedIndex).terms;
            } else if (newMLRModels.ElementAt(myNewMLRModelData.SelectedIndex).nrterms.Count > 0) {
                var l = new List<string[]>(0);
                for (int i = 0; i < newMLRModels.ElementAt(myNewMLRModelData.SelectedIndex).nrterms.Count; i++) {
                    string[] sl = new string[5];
                    sl[0] = "1";
                    sl[1] = Math.Round((double)newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].B, 3).ToString() ?? "";
                    sl[2] = Math.Round((double)newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].NomWl, 1).ToString() ?? "";
                    sl[3] = newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].NomDp.ToString() ?? "";
                    sl[4] = "Numerator";
                    l.Add(sl);
                    sl = new string[5];
                    sl[0] = "";
                    sl[1] = "";
                    sl[2] = "";
                    sl[3] = "";
                    sl[4] = "Gap: " + newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].NomGap.ToString();
                    l.Add(sl);
                    sl = new string[5];
                    sl[0] = "";
                    sl[1] = "";
                    sl[2] = "";
                    sl[3] = "";
                    sl[4] = "Smooth: " + newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].NomSmooth.ToString();
                    l.Add(sl);
                    sl = new string[5];
                    sl[0] = "";
                    sl[1] = "";
                    sl[2] = Math.Round((double)newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].DenomWl, 1).ToString() ?? "";
                    sl[3] = newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].DenomDp.ToString() ?? "";
                    sl[4] = "Denominator";
                    l.Add(sl);
                    sl = new string[5];
                    sl[0] = "";
                    sl[1] = "";
                    sl[2] = "";
                    sl[3] = "";
                    sl[4] = "Gap: " + newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].DenomGap.ToString();
                    l.Add(sl);
                    sl = new string[5];
                    sl[0] = "";
                    sl[1] = "";
                    sl[2] = "";
                    sl[3] = "";
                    sl[4] = "Smooth: " + newMLRModels[myNewMLRModelData.SelectedIndex].nrterms[i].DenomSmooth.ToString();
                    l.Add(sl);
                }
                myNewMLRModelFactorData.Columns.RemoveAt(4);
                myNewMLRModelFactorData.Columns.RemoveAt(3);
                myNewMLRModelFactorData.Columns.RemoveAt(2);
                myNewMLRModelFactorData.Columns.RemoveAt(1);
                myNewMLRModelFactorData.Columns.RemoveAt(0);
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Term", 50, true, "[0]", 0));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("B", 60, true, "[1]", 3));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Wavelength", 60, true, "[2]", 1));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Datapoint", 60, true, "[3]", 0));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Details", 100, true, "[4]", 0));
                myNewMLRModelFactorData.ItemsSource = l;
            } else {
                myNewMLRModelFactorData.Columns.RemoveAt(4);
                myNewMLRModelFactorData.Columns.RemoveAt(3);
                myNewMLRModelFactorData.Columns.RemoveAt(2);
                myNewMLRModelFactorData.Columns.RemoveAt(1);
                myNewMLRModelFactorData.Columns.RemoveAt(0);
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Term", 50, true, "Fac", 0));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("B", 60, true, "B", 3));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Wavelength", 60, true, "Wl", 1));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("Datapoint", 60, true, "Dp", 0));
                myNewMLRModelFactorData.Columns.Add(AddDataGridTextColumn("F Value", 60, true, "F", 1));
                myNewMLRModelFactorData.ItemsSource = null;
            }
            if (myNewMLRModelFactorData.Columns[1].Header as string == "SEC") myNewMLRModelFactorData.Columns[1].Header = "SEC\r\n[" + newPLSModels.ElementAt(myNewMLRModelData.SelectedIndex).Unit + "]";
            // Copies the first Ns samples into PCASample rows for the list; Ns must not exceed the
            // length of samples.
            newPCASamples = new ObservableCollection<PCASample>();
            for (int i = 0; i < newMLRModels.ElementAt(myNewMLRModelData.SelectedIndex).Ns; i++) {
                var pCASample = new PCASample();
                pCASample.Position = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].origPosition;
                pCASample.Name = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].Name;
                pCASample.Labs = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].Labs;
                pCASample.Pre = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].Pre;
                pCASample.Lab = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].Lab;
                pCASample.t = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].t;
                pCASample.Diff = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].Diff;
                pCASample.Hvalue = newMLRModels[myNewMLRModelData.SelectedIndex].samples[i].Hvalue;
                newPCASamples.Add(pCASample);
            }
            myNewMLRModelList.AutoGenerateColumns = false;
            // Color tresholds for t and gH
            myNewMLRModelList.Columns[6].CellStyle = newCellStylet(@"t", TlimitC);
            // sets the tootlip for the column header
            Style StyleToolT = new Style(typeof(DataGridColumnHeader));
            // The t limit in the tooltip is rounded to one decimal, while the gH limit below is
            // shown unrounded.
            StyleToolT.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "t limit: " + Math.Round(TlimitC, 1).ToString()));
            myNewMLRModelList.Columns[6].HeaderStyle = StyleToolT;

            myNewMLRModelList.Columns[7].CellStyle = newCellStyle("Hvalue", GHlimitC);
            // sets the tootlip for the column header
            Style StyleToolG = new Style(typeof(DataGridColumnHeader));
            StyleToolG.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + GHlimitC.ToString()));
            myNewMLRModelList.Columns[7].HeaderStyle = StyleToolG;
            myNewMLRModelList.ItemsSource = newPCASamples;
            // making x/y plot 
            tspect = new float[newPCASamples.Count, 2];
            for (int i = 0; i < newPCASamples.Count; i++) {
                tspect[i, 0] = (float)newPCASamples.ElementAt(i).Lab;
                tspect[i, 1] = (float)newPCASamples.ElementAt(i).Pre;
            }
            PaintValOnCanvas(myMLRPlot, tspect, newPCASamples);
            // A new array is allocated rather than overwriting the one just handed to the first
            // plot.
            tspect = new float[newPCASamples.Count, 2];
            for (int i = 0; i < newPCASamples.Count; i++) {
                tspect[i, 0] = (float)newPCASamples.ElementAt(i).Lab;
                tspect[i, 1] = (float)(newPCASamples.ElementAt(i).Pre - newPCASamples.ElementAt(i).Lab);
            }
            PaintValOnCanvas(myMLRePlot, tspect, newPCASamples);
            MLRstat.Text = "Samples \nin model: " + newPCASamples.Count.ToString();
        }
        private void OnNewMLRModelFactorMouseUp(object sender, MouseButtonEventArgs e) {
            OnFactorListSelect();
        }
        /// <summary>
        /// Accepts the current datapoint as the next term. The datapoint must lie in 1..spc.nw, and
        /// the B text must be nonzero whenever the plot is hidden and the label is not "b(0)". On
        /// success it stores the datapoint zero-based in wwoutput when tb is null (datapoint 25
        /// gives 24) and sets ans to true. wait is cleared last, after the other fields already
        /// hold the result.
        /// </summary>
        private void OnNextWl(object sender, RoutedEventArgs e) {
            myNextWL1.Background = Brushes.White;
            myTextBox2.Background = Brushes.White;
            if (tb != null) tb.Background = Brushes.White;
            int nw;
            // When Value is null, the text is empty and TryParse leaves nw at 0.
            string s1 = ""; int.TryParse(myNextWL1.Value.ToString() ?? "", out nw);
            if (myTextPlot.Visibility == Visibility.Visible || myNextWL1.Visibility == Visibility.Visible) {
                // The upper bound here is nw > spc.nw, the same as in OnDPValueChanged.
                if ((int)myNextWL1.Value < 1 || nw > spc.nw) s1 = "Data entered is not inside the wavelength range of the choosen sample set.";
                if (s1.Length > 0) {
                    OnError(s1);
                    myNextWL1.Background = Brushes.Salmon;
                    return;
                }
            }
            // Unparsable text leaves B at 0, so it is rejected the same way as an explicit zero.
            float B; float.TryParse(myTextBox2.Text, out B);
            if (myTextPlot.Visibility == Visibility.Hidden && myTextBox2L.Content.ToString() != "b(0)") {
                if (B == 0) s1 = "Data entered is meaningless.";
                if (s1.Length > 0) {
                    OnError(s1);
                    myTextBox2.Background = Brushes.Salmon;
                    return;
                }

            }
            if (tb == null) {
                wwoutput = (double)myNextWL1.Value - 1;
            }
            BtnNextWl.IsEnabled = false;
            BtnNextWlFinish.IsEnabled = false;
            BtnWlFinish.IsEnabled = false;
            ans = true;
            wait = false;
        }
        /// <summary>
        /// Declines the step: wwoutput still gets the zero-based datapoint, but ans is false. No B
        /// check is made.
        /// </summary>
        private void OnNextWlAbort(object sender, RoutedEventArgs e) {
            myNextWL1.Background = Brushes.White;
            myTextBox2.Background = Brushes.White;
            if (tb != null) tb.Background = Brushes.White;
            float nw = 0;
            string s1 = "";
            if (myTextPlot.Visibility == Visibility.Visible || myNextWL1.Visibility == Visibility.Visible) {
                if ((int)myNextWL1.Value < 1 || nw > spc.nw) s1 = "Data entered is not inside the wavelength range of the choosen sample set.";
                if (s1.Length > 0) {
                    OnError(s1);
                    myNextWL1.Background = Brushes.Salmon;
                    return;
                }
            }

            wwoutput = (double)myNextWL1.Value - 1;
            BtnNextWl.IsEnabled = false;
            BtnNextWlFinish.IsEnabled = false;
            BtnWlFinish.IsEnabled = false;
            ans = false;
            wait = false;
        }
        /// <summary>
        /// Asks for a term number in 1..no_of_terms+1. Zero-height rows r01 to r05 and the hidden
        /// start controls leave only that one input. The action and the term travel together in
        /// wwoutput as a negative multiple of 100; for example, term 3 gives −300.
        /// </summary>
        private void OnWlReplace(object sender, RoutedEventArgs e) {
            Question w1 = new Question();
            w1.Title = "Which term to replace?";
            w1.Height = 120;
            w1.Width = 280;
            w1.r01.Height = new GridLength(0);
            w1.r02.Height = new GridLength(0);
            w1.r03.Height = new GridLength(0);
            w1.r04.Height = new GridLength(0);
            w1.r05.Height = new GridLength(0);
            w1.SkipLbL.Content = "Term:";
            w1.mySkip.Minimum = 1;
            w1.mySkip.Maximum = no_of_terms + 1;
            w1.StartLbL.Visibility = Visibility.Hidden;
            w1.myStart.Visibility = Visibility.Hidden;
            if (w1.ShowDialog() == true) {
                BtnNextWl.IsEnabled = false;
                BtnNextWlFinish.IsEnabled = false;
                BtnWlFinish.IsEnabled = false;
                BtnWlDiscard.IsEnabled = false;
                BtnWlDelete.IsEnabled = false;
                // The cast truncates any fractional value in the spinner before it is scaled.
                wwoutput = (int)w1.mySkip.Value * -100;
                wait = false;
            }
        }
        /// <summary>
        /// Same dialog as OnWlReplace, but it encodes deletion with a factor of 10000, so term 3
        /// gives −30000. The two scales keep deletion apart from replacement, and apart from 0,
        /// which OnWlDiscard uses.
        /// </summary>
        private void OnWlDelete(object sender, RoutedEventArgs e) {
            Question w1 = new Question();
            w1.Title = "Which term to delete?";
            w1.Height = 120;
            w1.Width = 280;
            w1.r01.Height = new GridLength(0);
            w1.r02.Height = new GridLength(0);
            w1.r03.Height = new GridLength(0);
            w1.r04.Height = new GridLength(0);
            w1.r05.Height = new GridLength(0);
            w1.SkipLbL.Content = "Term:";
            w1.mySkip.Minimum = 1;
            w1.mySkip.Maximum = no_of_terms + 1;
            w1.StartLbL.Visibility = Visibility.Hidden;
            w1.myStart.Visibility = Visibility.Hidden;
            if (w1.ShowDialog() == true) {
                BtnNextWl.IsEnabled = false;
                BtnNextWlFinish.IsEnabled = false;
                BtnWlFinish.IsEnabled = false;
                BtnWlDiscard.IsEnabled = false;
                BtnWlDelete.IsEnabled = false;
                wwoutput = (int)w1.mySkip.Value * -10000;
                wait = false;
            }
        }
        /// <summary>
        /// Discards the pending term: wwoutput is 0, ans is false and no_of_terms drops by one. The
        /// discard and delete buttons are disabled along with the step buttons.
        /// </summary>
        private void OnWlDiscard(object sender, RoutedEventArgs e) {
            myNextWL1.Background = Brushes.White;
            myTextBox2.Background = Brushes.White;
            if (tb != null) tb.Background = Brushes.White;
            wwoutput = 0;
            BtnNextWl.IsEnabled = false;
            BtnNextWlFinish.IsEnabled = false;
            BtnWlFinish.IsEnabled = false;
            BtnWlDiscard.IsEnabled = false;
            BtnWlDelete.IsEnabled = false;
            no_of_terms--;
            ans = false;
            wait = false;
        }
        /// <summary>
        /// Moves the marker ten steps of rf datapoints to the left; with rf = 2, datapoint 101
        /// becomes 81. It then redraws the marker.
        /// </summary>
        private void OnWlLeftt(object sender, RoutedEventArgs e) {
            myNextWL1.Background = Brushes.White;
            myTextBox2.Background = Brushes.White;
            if (tb != null) tb.Background = Brushes.White;
            myNextWL1.Value = (int)myNextWL1.Value - 10 * rf;
            float nw = 0;
            string s1 = "";
            if (myTextPlot.Visibility == Visibility.Visible || myNextWL1.Visibility == Visibility.Visible) {
                if (myNextWL1.Value < 1 || nw > spc.ew) s1 = "Data entered is not inside the wavelength range of the choosen sample set.";
                if (s1.Length > 0) {
                    OnError(s1);
                    myNextWL1.Background = Brushes.Salmon;
                    return;
                }
            }
            var dp = myTextPlot.Model;
            // The last series is taken to be the marker from the previous draw. Removing it before
            // adding the new one keeps exactly one marker on the plot.
            dp.Series.RemoveAt(dp.Series.Count - 1);
            var x1 = dp.Series[0] as LineSeries; var itemsSource = x1.ItemsSource as List<DataPoint>;
            dPoints = new List<DataPoint>();
            // Converts the datapoint to an x position and clamps it so it never falls left of
            // preoffset datapoints. With sw 400, wi 2 and datapoint 81, x = 400 + 80·2 = 560 nm.
            var x = spc.sw + ((int)myNextWL1.Value - 1) * spc.wi; if (x < spc.sw + nmdl.preoffset * spc.wi) x = spc.sw + nmdl.preoffset * spc.wi;
            double y = 1;

            // Needs an exact double match on X. Without a match, the B text is left unchanged and
            // y stays 1.
            for (int i = 0; i < itemsSource.Count; i++) {
                if (itemsSource[i].X == x) {
                    myTextBox2.Text = itemsSource[i].Y.ToString("0.000") ?? "";
                    y = itemsSource[i].Y;
                }
            }
            dPoints.Add(new OxyPlot.DataPoint(x, 0));
            // The marker is drawn at least 0.5 tall, so it stays visible when the spectrum value
            // is small or negative.
            dPoints.Add(new OxyPlot.DataPoint(x, Math.Max(0.5, y)));
            var lineSerie = new OxyPlot.Series.LineSeries {
                LineStyle = OxyPlot.LineStyle.Solid,
                Color = OxyPlot.OxyColor.FromRgb(128, 0, 0),
                ItemsSource = dPoints
            };
            dp.Series.Add(lineSerie);
            myTextPlot.Model = dp;
            myTextPlot.Model.InvalidatePlot(true);
            myTextPlot.InvalidatePlot(true);
        }
        /// <summary>
        /// Moves the marker one step of rf datapoints to the left and redraws it. The arrow logic
        /// is the same as OnWlLeftt apart from the step size and the value lookup.
        /// </summary>
        private void OnWlLeft(object sender, RoutedEventArgs e) {
            myNextWL1.Background = Brushes.White;
            myTextBox2.Background = Brushes.White;
            if (tb != null) tb.Background = Brushes.White;
            myNextWL1.Value = myNextWL1.Value - rf;
            float nw = 0;
            string s1 = "";
            if (myTextPlot.Visibility == Visibility.Visible || myNextWL1.Visibility == Visibility.Visible) {
                if ((int)myNextWL1.Value < 1 || nw > spc.ew) s1 = "Data entered is not inside the wavelength range of the choosen sample set.";
                if (s1.Length > 0) {
                    OnError(s1);
                    myNextWL1.Background = Brushes.Salmon;
                    return;
                }
            }
            var dp = myTextPlot.Model;
            dp.Series.RemoveAt(dp.Series.Count - 1);
            var x1 = dp.Series[0] as LineSeries; var itemsSource = x1.ItemsSource as List<DataPoint>;
            dPoints = new List<DataPoint>();
            var x = spc.sw + ((int)myNextWL1.Value - 1) * spc.wi; if (x < spc.sw + nmdl.preoffset * spc.wi) x = spc.sw + nmdl.preoffset * spc.wi;
            double y = 1;
            for (int i = 0; i < itemsSource.Count; i++) {
                // Takes the Y of the last point in list order whose X is at or below x, so a value
                // is found even without an exact match.
                if (itemsSource[i].X <= x) {
                    myTextBox2.Text = itemsSource[i].Y.ToString("0.000") ?? "";
                    y = itemsSource[i].Y;
                }
            }
            dPoints.Add(new OxyPlot.DataPoint(x, 0));
            dPoints.Add(new OxyPlot.DataPoint(x, Math.Max(0.5, y)));
            var lineSerie = new OxyPlot.Series.LineSeries {
                LineStyle = OxyPlot.LineStyle.Solid,
                Color = OxyPlot.OxyColor.FromRgb(128, 0, 0),
                ItemsSource = dPoints
            };
            dp.Series.Add(lineSerie);
            myTextPlot.Model = dp;
            myTextPlot.Model.InvalidatePlot(true);
            myTextPlot.InvalidatePlot(true);
        }
        /// <summary>
        /// Restores the marker to the term recorded in woutput, read as tab-separated lines. The
        /// sixth line from the end supplies the wavelength (field 2) and the datapoint (field 3).
        /// The second line from the end supplies the B text (field 5). woutput must have at least
        /// six lines with those fields, and double.Parse throws a FormatException on text that does
        /// not parse.
        /// </summary>
        private void OnWlOrig(object sender, RoutedEventArgs e) {
            myNextWL1.Background = Brushes.White;
            myTextBox2.Background = Brushes.White;
            if (tb != null) tb.Background = Brushes.White;
            var dp = myTextPlot.Model;
            dp.Series.RemoveAt(dp.Series.Count - 1);
            var a = woutput.Split('\n');
            // If woutput ends with a newline, Split leaves an empty last element, so index
            // Length-2 is its last text line.
            var p = a[a.Length - 2].Split('\t');
            var n = a[a.Length - 6].Split('\t');
            myTextBox2.Text = p[5].Trim();
            myNextWL1.Value = double.Parse(n[3].Trim());
            dPoints = new List<DataPoint>();
            dPoints.Add(new OxyPlot.DataPoint(double.Parse(n[2].Trim()), 0));
            // Unlike the arrow handlers, the marker height here is the recorded B value itself,
            // with no 0.5 minimum.
            dPoints.Add(new OxyPlot.DataPoint(double.Parse(n[2].Trim()), double.Parse(p[5].Trim())));
            var lineSerie = new OxyPlot.Series.LineSeries {
                LineStyle = OxyPlot.LineStyle.Solid,
                Color = OxyPlot.OxyColor.FromRgb(128, 0, 0),
                ItemsSource = dPoints
            };
            dp.Series.Add(lineSerie);
            myTextPlot.Model = dp;
            myTextPlot.Model.InvalidatePlot(true);
            myTextPlot.InvalidatePlot(true);
        }
    }
}
