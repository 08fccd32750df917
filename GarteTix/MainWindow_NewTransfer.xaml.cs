/*
 * Builds a transfer model that maps spectra from a source series onto a target series, fills its
 * per-index arrays, and draws the model and its fit on the window's plot canvases. Each build
 * handler first creates a fresh TModel from the shared source and target fields, then works out an
 * offset (flatw) that lines up a wider source range with the target's, fills Bias, Slope and, in
 * the multi-sample path, Sq, R2 and Rse, and finally plots overlays and residuals. Results stay in
 * the shared newtmodel and tspc fields, and the Back, Finish and Save buttons are enabled only
 * when a build runs to its end. The PDS handlers show their controls and hand off to a
 * parameterless OnPDSTransfer overload.
 */
using System;
using System.Linq;
using System.Windows;
using Accord.Math;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Builds a bias-only model from the first source and first target sample: Bias[i] is
        /// target minus source at each index, and Slope is fixed at 1. It has no try/catch, so an
        /// index or sample lookup that fails propagates out of the event handler.
        /// </summary>
        private void OnSingleTransfer(object sender, RoutedEventArgs e)
        {
            // wnw and newtmodel are shared fields; each run replaces the previous model
            // completely.
            wnw = target.Nw;
            newtmodel = new TModel
            {
                Name = source.Mn + " to " + target.Mn,
                Group = source.Mn,
                Created = DateTime.Now,
                Sn = source.Mn,
                Mn = target.Mn,
                Ns = source.Ns,
                Nw = target.Nw,
                Sw = target.Sw,
                Ew = target.Ew,
                Dc = source.Dc,
                Alligator_version = "Created with Alligator version: " + version,
                UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + source.Mn + "-" + target.Mn,
                Description = "Transfer model using series " + source.Name + " (S) and " + target.Name + " (T)"
            };

            int flatw = 0;
            TModelInfo.Text = "";
            // Clipping applies only when the target has fewer points, lies inside the source's
            // Sw..Ew span, and both share the same (Ew - Sw)/(Nw - 1) spacing. In every other case
            // flatw stays 0 and source index i is read directly against target index i.
            if (target.Nw < source.Nw && target.Sw >= source.Sw && target.Ew <= source.Ew && (target.Ew - target.Sw) / (target.Nw - 1) == (source.Ew - source.Sw) / (source.Nw - 1))
            {
                // flatw counts how many source steps the target's start lies past the source's
                // start. Example: source Sw 1000, Ew 2000, Nw 501 gives a step of 2; with target
                // Sw 1100, flatw = 100 / 2 = 50, so target index 0 reads source index 50.
                flatw = (int)((target.Sw - source.Sw) / ((source.Ew - source.Sw) / (source.Nw - 1)));
                TModelInfo.Text = "Source spectra clipped to match target instrument's range";
                // Dc is moved by the same offset so it keeps pointing at the same source position
                // after clipping, and it is clamped at 0 if it would fall before the clipped
                // start.
                if (source.Dc > flatw) newtmodel.Dc = source.Dc - flatw; else newtmodel.Dc = 0;
            }
            // Both branches compute the same model. A multi-sample source only adds the warning,
            // because this path always uses sample 0.
            if (source.Ns == 1)
            {
                for (int i = 0; i < target.Nw; i++)
                {
                    newtmodel.Bias[i] = target.samples.ElementAt(0).Spect[i] - source.samples.ElementAt(0).Spect[i + flatw];
                    newtmodel.Slope[i] = 1.0;
                }
            }
            else
            {
                OnWarning("More than one sample:\n- using first sample for calculation of transfer model\n- using rest to apply model\n(if no of samples for source and target are identical)");
                for (int i = 0; i < target.Nw; i++)
                {
                    newtmodel.Bias[i] = target.samples.ElementAt(0).Spect[i] - source.samples.ElementAt(0).Spect[i + flatw];
                    newtmodel.Slope[i] = 1.0;
                }
            }
            // Draws the bias curve as a single spectrum row on the additive plot.
            tspc = new Spectra(1, target.Nw);
            for (int i2 = 0; i2 < target.Nw; i2++)
            {
                tspc.l_spect[0, i2] = (float)newtmodel.Bias[i2];
            }
            PaintOnCanvas(myAddPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);

            // With equal sample counts, sample i of the source is paired with sample i of the
            // target, and every pair is drawn. Otherwise only the first pair is shown.
            if (target.Ns == source.Ns)
            {
                // Rows 0..Ns-1 hold the target samples and rows Ns..2Ns-1 hold the bias-corrected
                // source samples, so both sets share one overlay.
                tspc = new Spectra(2 * source.Ns, source.Nw);
                for (int i = 0; i < source.Ns; i++)
                {
                    for (int j = 0; j < target.Nw; j++)
                    {
                        tspc.l_spect[i, j] = (float)target.samples.ElementAt(i).Spect[j];
                    }
                    tspc.l_samplename[i] = "Target: " + target.samples.ElementAt(i).Name;
                }
                for (int i = 0; i < source.Ns; i++)
                {
                    for (int j = 0; j < target.Nw; j++)
                    {
                        // A corrected source value is its offset-aligned reading plus the bias,
                        // the same transform a saved additive model would apply.
                        tspc.l_spect[source.Ns + i, j] = (float)(source.samples.ElementAt(i).Spect[j + flatw] + newtmodel.Bias[j]);
                    }
                    tspc.l_samplename[source.Ns + i] = "Source: " + source.samples.ElementAt(i).Name;
                }
                PaintOnCanvas(myBothPlot, tspc.l_spect, 2 * source.Ns, target.Nw, target.Sw, target.Ew);
                tspc = new Spectra(source.Ns, source.Nw);
                for (int i = 0; i < source.Ns; i++)
                {
                    for (int j = 0; j < target.Nw; j++)
                    {
                        // Each residual is target minus corrected source. For sample 0 this is 0
                        // at every index by construction, so only the remaining samples show how
                        // well the model carries over.
                        tspc.l_spect[i, j] = (float)(target.samples.ElementAt(i).Spect[j] - (source.samples.ElementAt(i).Spect[j + flatw] + newtmodel.Bias[j]));
                    }
                    tspc.l_samplename[i] = "Diff: " + source.samples.ElementAt(i).Name + " and " + target.samples.ElementAt(i).Name;
                }
                PaintOnCanvas(myDiffPlot, tspc.l_spect, source.Ns, target.Nw, target.Sw, target.Ew);
            }
            else
            {
                tspc = new Spectra(2, source.Nw);
                for (int i = 0; i < target.Nw; i++)
                {
                    tspc.l_spect[0, i] = (float)target.samples.ElementAt(0).Spect[i];
                }
                tspc.l_samplename[0] = "Target";
                for (int i = 0; i < target.Nw; i++)
                {
                    tspc.l_spect[1, i] = (float)(source.samples.ElementAt(0).Spect[i + flatw] + newtmodel.Bias[i]);
                }
                tspc.l_samplename[1] = "Source";
                PaintOnCanvas(myBothPlot, tspc.l_spect, 2, target.Nw, target.Sw, target.Ew);
                tspc = new Spectra(1, target.Nw);
                for (int i = 0; i < target.Nw; i++)
                {
                    tspc.l_spect[0, i] = (float)(target.samples.ElementAt(0).Spect[i] - (source.samples.ElementAt(0).Spect[i + flatw] + newtmodel.Bias[i]));
                }
                tspc.l_samplename[0] = "Diff";
                PaintOnCanvas(myDiffPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
            }
            // Only the additive plot applies to this model, so the slope, quadratic, R2 and RSE
            // views are hidden.
            addLbL.Visibility = Visibility.Visible;
            myAddPlot.Visibility = Visibility.Visible;
            mulLbL.Visibility = Visibility.Hidden;
            myMultPlot.Visibility = Visibility.Hidden;
            quadLbL.Visibility = Visibility.Hidden;
            myQuadPlot.Visibility = Visibility.Hidden;
            myRSQPlot.Visibility = Visibility.Hidden;
            myRSEPlot.Visibility = Visibility.Hidden;
            myNewTransferBackBtn.IsEnabled = true;
            myNewTransferFinishBtn.IsEnabled = true;
            myNewTransferSaveBtn.IsEnabled = true;
        }
        /// <summary>
        /// Fits one model per index across all sample pairs, using the additive, slope or quadratic
        /// form chosen by the AddTM, SlopeTM and QuadTM radio buttons, and records R2 and a
        /// residual spread (Rse). Any exception in the build is caught and shown through OnWarning;
        /// the Back, Finish and Save buttons are then left as they were.
        /// </summary>
        private void OnMultiTransfer(object sender, RoutedEventArgs e)
        {
            // The PDS controls may not exist yet, hence the null checks. They are hidden because
            // this path does not use them.
            if (PDSww != null) PDSww.Visibility = Visibility.Hidden;
            if (myPDSww != null) myPDSww.Visibility = Visibility.Hidden;
            if (PDSf != null) PDSf.Visibility = Visibility.Hidden;
            if (myPDSf != null) myPDSf.Visibility = Visibility.Hidden;
            if (TransTab.SelectedIndex == 0) TransTab.SelectedIndex = 1;
            try
            {
                wnw = target.Nw;
                newtmodel = new TModel
                {
                    Name = source.Mn + " to " + target.Mn,
                    Group = source.Mn,
                    Created = DateTime.Now,
                    Sn = source.Mn,
                    Mn = target.Mn,
                    Ns = source.Ns,
                    Nw = target.Nw,
                    Sw = target.Sw,
                    Ew = target.Ew,
                    Alligator_version = "Created with Alligator version: " + version,
                    Dc = source.Dc,
                    UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + source.Mn + "-" + target.Mn,
                    Description = "Transfer model using series " + source.Name + " (S) and " + target.Name + " (T)"
                };
                int flatw = 0;
                TModelInfo.Text = "";
                // Same range alignment and Dc adjustment as the single-sample path.
                if (target.Nw < source.Nw && target.Sw >= source.Sw && target.Ew <= source.Ew && (target.Ew - target.Sw) / (target.Nw - 1) == (source.Ew - source.Sw) / (source.Nw - 1))
                {
                    flatw = (int)((target.Sw - source.Sw) / ((source.Ew - source.Sw) / (source.Nw - 1)));
                    TModelInfo.Text = "Source spectra clipped to match target instrument's range";
                    if (source.Dc > flatw) newtmodel.Dc = source.Dc - flatw; else newtmodel.Dc = 0;

                }

                // Each index is fitted on its own: x holds the aligned source values of every
                // sample at that index, y the target values, and pxy the pairs (x, x²) used by the
                // quadratic fit.
                for (int i = 0; i < target.Nw; i++)
                {
                    double[] x = new double[source.Ns];
                    double[] y = new double[source.Ns];
                    double[][] pxy = new double[source.Ns][];
                    for (int j = 0; j < source.Ns; j++)
                    {
                        pxy[j] = new double[2];
                        // Bias accumulates the sum of target-minus-source differences over all
                        // samples. The additive branch divides it by Ns to get the mean, while the
                        // slope and quadratic branches overwrite it with the fitted intercept.
                        newtmodel.Bias[i] = newtmodel.Bias[i] + (target.samples.ElementAt(j).Spect[i] - source.samples.ElementAt(j).Spect[i + flatw]);
                        x[j] = source.samples.ElementAt(j).Spect[i + flatw];
                        y[j] = target.samples.ElementAt(j).Spect[i];
                        pxy[j][0] = source.samples.ElementAt(j).Spect[i + flatw];
                        pxy[j][1] = source.samples.ElementAt(j).Spect[i + flatw] * source.samples.ElementAt(j).Spect[i + flatw];
                    }

                    if (AddTM.IsChecked.GetValueOrDefault())
                    {
                        var ols = new Accord.Statistics.Models.Regression.Linear.OrdinaryLeastSquares();
                        // Example: differences 0.2, 0.4 and 0.3 over Ns = 3 give Bias 0.3. The
                        // bias is this mean and not the OLS intercept; the OLS fit below only
                        // supplies R2.
                        newtmodel.Bias[i] = newtmodel.Bias[i] / source.Ns;
                        newtmodel.Slope[i] = 1.0;
                        newtmodel.Sq[i] = 0.0;
                        try
                        {
                            Accord.Statistics.Models.Regression.Linear.SimpleLinearRegression result = ols.Learn(x, y);
                            // If the fit throws, for example when all x values are equal, R2 is
                            // set to 0 and the mean bias is kept.
                            newtmodel.R2[i] = result.CoefficientOfDetermination(x, y);
                        }
                        catch (Exception ex)
                        {
                            string m = ex.Message;
                            newtmodel.R2[i] = 0;
                        }
                        addLbL.Visibility = Visibility.Visible;
                        myAddPlot.Visibility = Visibility.Visible;
                        mulLbL.Visibility = Visibility.Hidden;
                        myMultPlot.Visibility = Visibility.Hidden;
                        quadLbL.Visibility = Visibility.Hidden;
                        myQuadPlot.Visibility = Visibility.Hidden;
                    }
                    else if (SlopeTM.IsChecked.GetValueOrDefault())
                    {
                        var ols = new Accord.Statistics.Models.Regression.Linear.OrdinaryLeastSquares();
                        try
                        {
                            // Least squares of target on source gives target ≈ Intercept +
                            // Slope·source at this index.
                            Accord.Statistics.Models.Regression.Linear.SimpleLinearRegression result = ols.Learn(x, y);
                            newtmodel.Bias[i] = result.Intercept;
                            newtmodel.Slope[i] = result.Slope;
                            newtmodel.Sq[i] = 0.0;
                            newtmodel.R2[i] = result.CoefficientOfDetermination(x, y);
                        }
                        catch (Exception ex)
                        {
                            String m = ex.Message;
                            // A failed fit falls back to the identity mapping (bias 0, slope 1),
                            // so later plots and the saved model stay defined.
                            newtmodel.Bias[i] = 0.0;
                            newtmodel.Slope[i] = 1.0;
                            newtmodel.Sq[i] = 0.0;
                            newtmodel.R2[i] = 0.0;
                        }
                        addLbL.Visibility = Visibility.Visible;
                        myAddPlot.Visibility = Visibility.Visible;
                        mulLbL.Visibility = Visibility.Visible;
                        myMultPlot.Visibility = Visibility.Visible;
                        quadLbL.Visibility = Visibility.Hidden;
                        myQuadPlot.Visibility = Visibility.Hidden;
                    }
                    else if (QuadTM.IsChecked.GetValueOrDefault())
                    {
                        var ols = new Accord.Statistics.Models.Regression.Linear.OrdinaryLeastSquares();
                        try
                        {
                            // The two regressors x and x² give target ≈ Intercept +
                            // Coefficients[0]·x + Coefficients[1]·x², stored as Bias, Slope and
                            // Sq.
                            Accord.Statistics.Models.Regression.Linear.MultipleLinearRegression result = ols.Learn(pxy, y);
                            newtmodel.Bias[i] = result.Intercept;
                            newtmodel.Slope[i] = result.Coefficients[0];
                            newtmodel.Sq[i] = result.Coefficients[1];
                            newtmodel.R2[i] = result.CoefficientOfDetermination(pxy, y);
                        }
                        catch (Exception ex)
                        {
                            String m = ex.Message;
                            newtmodel.Bias[i] = 0.0;
                            newtmodel.Slope[i] = 1.0;
                            newtmodel.Sq[i] = 0.0;
                            newtmodel.R2[i] = 0.0;
                        }
                        // These visibility settings run once per index, but each run sets the same
                        // values. The checks on Visibility further down depend on them.
                        addLbL.Visibility = Visibility.Visible;
                        myAddPlot.Visibility = Visibility.Visible;
                        mulLbL.Visibility = Visibility.Visible;
                        myMultPlot.Visibility = Visibility.Visible;
                        quadLbL.Visibility = Visibility.Visible;
                        myQuadPlot.Visibility = Visibility.Visible;
                    }
                }
                myRSQPlot.Visibility = Visibility.Visible;
                myRSEPlot.Visibility = Visibility.Visible;
                tspc = new Spectra(1, target.Nw);
                for (int i2 = 0; i2 < target.Nw; i2++)
                {
                    tspc.l_spect[0, i2] = (float)newtmodel.Bias[i2];
                }
                // A curve is drawn only on canvases that the chosen model type made visible.
                if (myAddPlot.Visibility == Visibility.Visible) PaintOnCanvas(myAddPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                tspc = new Spectra(1, source.Nw);
                for (int i2 = 0; i2 < target.Nw; i2++)
                {
                    tspc.l_spect[0, i2] = (float)newtmodel.Slope[i2];
                }
                if (myMultPlot.Visibility == Visibility.Visible) PaintOnCanvas(myMultPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                tspc = new Spectra(1, source.Nw);
                for (int i2 = 0; i2 < target.Nw; i2++)
                {
                    tspc.l_spect[0, i2] = (float)newtmodel.Sq[i2];
                }
                if (myQuadPlot.Visibility == Visibility.Visible) PaintOnCanvas(myQuadPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                // Rows 0..Ns-1 hold target samples and rows Ns..2Ns-1 hold transformed source
                // samples. The loop uses target.Ns to index the source samples too, so the source
                // must have at least as many.
                tspc = new Spectra(2 * target.Ns, target.Nw);
                for (int i = 0; i < target.Nw; i++)
                {
                    for (int j = 0; j < target.Ns; j++)
                    {
                        tspc.l_spect[j, i] = (float)target.samples.ElementAt(j).Spect[i];
                    }
                }
                for (int i = 0; i < target.Nw; i++)
                {
                    for (int j = 0; j < target.Ns; j++)
                    {
                        // One formula covers all three model types, because the additive and slope
                        // fits set Sq to 0 and the additive fit sets Slope to 1. Example: Sq 0.1,
                        // Slope 0.9, Bias 0.2 and source value 2 give 0.4 + 1.8 + 0.2 = 2.4.
                        tspc.l_spect[target.Ns + j, i] = (float)(newtmodel.Sq[i] * source.samples.ElementAt(j).Spect[i + flatw] * source.samples.ElementAt(j).Spect[i + flatw] + newtmodel.Slope[i] * source.samples.ElementAt(j).Spect[i + flatw] + newtmodel.Bias[i]);
                    }
                }
                PaintOnCanvas(myBothPlot, tspc.l_spect, 2 * target.Ns, target.Nw, target.Sw, target.Ew);
                tspc = new Spectra(target.Ns, target.Nw);
                for (int i = 0; i < target.Nw; i++)
                {
                    for (int j = 0; j < target.Ns; j++)
                    {
                        // The residual is target minus predicted source. The rows of this matrix
                        // are reused below for the Rse statistic.
                        tspc.l_spect[j, i] = (float)(target.samples.ElementAt(j).Spect[i] - (newtmodel.Sq[i] * source.samples.ElementAt(j).Spect[i + flatw] * source.samples.ElementAt(j).Spect[i + flatw] + newtmodel.Slope[i] * source.samples.ElementAt(j).Spect[i + flatw] + newtmodel.Bias[i]));
                    }
                }
                PaintOnCanvas(myDiffPlot, tspc.l_spect, target.Ns, target.Nw, target.Sw, target.Ew);
                float getrmsvalue = (float)Math.Sqrt(Matrix.Sum(Elementwise.Pow(tspc.l_spect, 2)) / (target.Nw * target.Ns));
                // Summing along dimension 1 gives one total per sample row; dividing by Nw turns
                // it into that sample's mean residual over all indices.
                var mean = Elementwise.Divide(Matrix.Sum(tspc.l_spect, 1), target.Nw);
                for (int i = 0; i < tspc.l_spect.GetLength(0); i++)
                {
                    // Each sample's residual row is centered on its own mean, so a constant offset
                    // in one sample does not add to the spread at each index.
                    Matrix.SetRow<float>(tspc.l_spect, i, Elementwise.Subtract(Matrix.GetRow<float>(tspc.l_spect, i), mean[i]));
                }
                getrmsvalue = (float)Math.Sqrt(Matrix.Sum(Elementwise.Pow(tspc.l_spect, 2)) / (target.Nw * target.Ns));
                // Summing the squared centered residuals along dimension 0 gives one value per
                // index; dividing by Ns gives the mean square across samples.
                var rmse = Elementwise.Divide(Matrix.Sum(Elementwise.Pow(tspc.l_spect, 2), 0), target.Ns);
                tspc = new Spectra(1, source.Nw);
                for (int i = 0; i < target.Nw; i++)
                {
                    tspc.l_spect[0, i] = (float)Math.Sqrt(rmse[i]) * 1e6f;
                    // Rse is the square root of that mean square, scaled by 1e6. The plotted curve
                    // uses the same scale.
                    newtmodel.Rse[i] = Math.Sqrt(rmse[i]) * 1e6;
                }
                PaintOnCanvas(myRSEPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                tspc = new Spectra(1, target.Nw);
                for (int i2 = 0; i2 < target.Nw; i2++)
                {
                    tspc.l_spect[0, i2] = (float)newtmodel.R2[i2];
                }
                PaintOnCanvas(myRSQPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                myNewTransferBackBtn.IsEnabled = true;
                myNewTransferFinishBtn.IsEnabled = true;
                myNewTransferSaveBtn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                string m = ex.Message;
                // Only the exception message reaches the user; a partly built newtmodel stays in
                // the field.
                OnWarning(m);
            }
        }

        /// <summary>
        /// Shows the PDS controls, switches to the second tab and runs the parameterless PDS build.
        /// </summary>
        private void OnPDSTransfer(object sender, RoutedEventArgs e)
        {
            PDSww.Visibility = Visibility.Visible;
            myPDSww.Visibility = Visibility.Visible;
            PDSf.Visibility = Visibility.Visible;
            myPDSf.Visibility = Visibility.Visible;
            TransTab.SelectedIndex = 1;
            OnPDSTransfer();
        }
        private void OnPDSTransfer2(object sender, RoutedEventArgs e)
        {
            // Returns early when the PDS control is still null or the project has no series;
            // otherwise the PDS build is rerun.
            if (myPDSf == null) return;
            if (project.series.Count == 0) return;
            OnPDSTransfer();
        }
    }
}
