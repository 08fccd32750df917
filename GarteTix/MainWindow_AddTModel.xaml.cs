/*
 * Builds a transfer model that maps spectra measured on a source instrument onto a target
 * instrument, shows its fit, and lets the user discard it, swap the instruments, save it to the
 * project or apply a stored one. OnPDSTransfer fits one partial least squares regression per
 * target wavelength into the shared newtmodel field. It then paints coefficient, overlay, residual
 * and error plots and enables Back, Finish and Save. OnNewTransferBack clears newtmodel and
 * redraws the raw comparison. OnNewTransferSave copies the dialog's name, group and description
 * into newtmodel, appends it to project.tmodels and to history, then clears the field. OnTMApply
 * reads the current list selections and hands off to the parameterless OnTMApply.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using OxyPlot;
using Accord;
using System.Speech.Synthesis;
using OxyPlot.Series;
namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Reads the window width and factor count from the sliders, so those controls and the
        /// source and target series must be set before this runs; any exception ends up in OnError
        /// with its message and source.
        /// </summary>
        private void OnPDSTransfer()
        {
            try
            {
                // A window of width 5 gives n = 2, so each target wavelength j is predicted from
                // source points j-2 to j+2, which is wnc = 5 predictors.
                int n = (int)((myPDSww.Value - 1) / 2); // PDS half window size
                int tnf = (int)myPDSf.Value; // number of terms
                wnw = target.Nw;
                wnc = 2 * n + 1;
                newtmodel = new TModel();
                newtmodel.Name = source.Mn + " to " + target.Mn;
                newtmodel.Group = source.Mn;
                newtmodel.Created = DateTime.Now;
                newtmodel.Sn = source.Mn;
                newtmodel.Mn = target.Mn;
                newtmodel.Ns = source.Ns;
                newtmodel.Nw = target.Nw;
                newtmodel.Sw = target.Sw;
                newtmodel.Ew = target.Ew;
                newtmodel.Dc = source.Dc;
                newtmodel.Alligator_version = "Created with Alligator version: " + version;
                // The UID joins a second-resolution timestamp with the source and target names;
                // OnNewTransferSave builds it again at save time.
                newtmodel.UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) 
                                + source.Mn + "-" + target.Mn;
                newtmodel.Factors = tnf;
                newtmodel.Description = "Transfer model using series " + source.Name + " (S) and " + target.Name + " (T)";
                // Offset into each source spectrum where the target's first wavelength falls; it
                // stays 0 unless the range check below passes.
                int wnst = 0;
                TModelInfo.Text = "";
                // Clipping is applied only when the target has fewer points, lies inside the
                // source range and has the same step. Example: source 1000 to 2000 with 501 points
                // and target 1100 to 1900 with 401 points both step by 2, so wnst = 100 / 2 = 50.
                if (target.Nw < source.Nw && target.Sw >= source.Sw && target.Ew <= source.Ew
                 && (target.Ew - target.Sw) / (target.Nw - 1) == (source.Ew - source.Sw) / (source.Nw - 1))
                {
                    wnst = (int)((target.Sw - source.Sw) / ((source.Ew - source.Sw) / (source.Nw - 1)));
                    TModelInfo.Text = "Source spectra clipped to match target instrument's range";
                    // Dc is shifted by the same offset and floored at zero, so with wnst = 50 a
                    // source Dc of 60 becomes 10 and a Dc of 30 becomes 0.
                    if (source.Dc > wnst) newtmodel.Dc = source.Dc - wnst;
                    else newtmodel.Dc = 0;
                }
                // Each row is one paired sample: row i of predictors comes from source sample i
                // and responses[i] from target sample i, so both series are read in the same
                // sample order.
                double[][] predictors = new double[source.Ns][];
                double[][] responses = new double[source.Ns][];

                for (int k = 0; k < target.Ns; k++) // find it once, not in loop
                {
                    responses[k] = new double[1];
                }
                for (int j = 0; j < target.Nw; j++) // for each canal, build model
                {
                    Console.Out.WriteLine((j + 1).ToString());
                    for (int i = 0; i < source.Ns; i++) // for each transfer sample, ...
                    {
                        // A fresh row is allocated for every wavelength; window slots falling
                        // before index 0 or past the last target wavelength keep the zero that new
                        // arrays start with.
                        predictors[i] = new double[2 * n + 1];
                        for (int k = -n; k < n + 1; k++) // build the matrix with the transfer samples
                        {
                            if (k + j >= 0 && k + j < target.Nw)
                                predictors[i][k + n] = source.samples.ElementAt(i).Spect[k + j + wnst];                           
                        }
                        responses[i][0] = target.samples.ElementAt(i).Spect[j];
                    }
                    // Centering removes the column means before fitting, and SIMPLS extracts tnf
                    // latent factors from the window predictors against the single target value.
                    Accord.Statistics.Analysis.PartialLeastSquaresAnalysis pls = new Accord.Statistics.Analysis.PartialLeastSquaresAnalysis(
                    Accord.Statistics.Analysis.AnalysisMethod.Center,
                    Accord.Statistics.Analysis.PartialLeastSquaresAlgorithm.SIMPLS) 
                    { 
                        Algorithm =  Accord.Statistics.Analysis.PartialLeastSquaresAlgorithm.SIMPLS
                    };  
                    pls.NumberOfLatentFactors = tnf;
                    var s = pls.Learn(predictors, responses);
                    // Regressions with 0 up to tnf factors are created in turn and each pass
                    // overwrites the same slots, so the values kept for wavelength j come from the
                    // last pass, which uses all tnf factors.
                    for (int f = -1; f < tnf; f++) // for intersect and all terms
                    {
                        var m = pls.CreateRegression(f + 1);
                        var c = m.CoefficientOfDetermination(predictors, responses);
                        var o = m.Intercepts;
                        var w = m.Coefficients;
                        // With a window of one point and one factor the model is a plain line per
                        // wavelength, so the single coefficient is stored as a slope and the
                        // multiplicative plot is shown next to the additive one.
                        if (n == 0 && tnf == 1)
                        {
                            newtmodel.Bias[j] = o[0];
                            newtmodel.Slope[j] = w[0, 0];
                            newtmodel.Sq[j] = 0;
                            newtmodel.R2[j] = c[0];
                            addLbL.Visibility = Visibility.Visible;
                            myAddPlot.Visibility = Visibility.Visible;
                            mulLbL.Visibility = Visibility.Visible;
                            myMultPlot.Visibility = Visibility.Visible;
                            quadLbL.Visibility = Visibility.Hidden;
                            myQuadPlot.Visibility = Visibility.Hidden;
                        }
                        else if (tnf == 1)
                        {
                            // For a wider window the coefficients go into row j of the PDS matrix,
                            // with column n + k holding the weight for source offset k.
                            newtmodel.Bias[j] = o[0];
                            for (int k = -n; k < n + 1; k++)
                                newtmodel.PDS[j, n + k] = w[k + n, 0];
                            newtmodel.Sq[j] = 0;
                            newtmodel.R2[j] = c[0];
                            addLbL.Visibility = Visibility.Visible;
                            myAddPlot.Visibility = Visibility.Visible;
                            mulLbL.Visibility = Visibility.Hidden;
                            myMultPlot.Visibility = Visibility.Hidden;
                            quadLbL.Visibility = Visibility.Hidden;
                            myQuadPlot.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            newtmodel.Bias[j] = o[0];
                            for (int k = -n; k < n + 1; k++)
                                newtmodel.PDS[j, n + k] = w[k + n, 0];
                            newtmodel.Sq[j] = 0;
                            newtmodel.R2[j] = c[0];
                            addLbL.Visibility = Visibility.Visible;
                            myAddPlot.Visibility = Visibility.Visible;
                            mulLbL.Visibility = Visibility.Hidden;
                            myMultPlot.Visibility = Visibility.Hidden;
                            quadLbL.Visibility = Visibility.Hidden;
                            myQuadPlot.Visibility = Visibility.Hidden;
                        }
                    }
                }
                // The single-point model is drawn as bias and slope curves, then as measured
                // target spectra over predicted ones (Sq * x² + Slope * x + Bias), then as their
                // difference.
                if (n == 0 && tnf == 1)
                {
                    // The Spectra buffers are sized with source.Nw, while only the first target.Nw
                    // columns are filled and painted.
                    tspc = new Spectra(1, source.Nw);
                    for (int j = 0; j < target.Nw; j++)
                    {
                        tspc.l_spect[0, j] = (float)newtmodel.Bias[j];
                    }

                    if (myAddPlot.Visibility == Visibility.Visible)
                        PaintOnCanvas(myAddPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                    tspc = new Spectra(1, source.Nw);
                    for (int j = 0; j < target.Nw; j++)
                    {
                        tspc.l_spect[0, j] = (float)newtmodel.Slope[j];
                    }
                    if (myMultPlot.Visibility == Visibility.Visible)
                        PaintOnCanvas(myMultPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);

                    // The first Ns rows hold measured target spectra and the next Ns rows hold the
                    // spectra predicted from the source, so both sets appear on one plot.
                    tspc = new Spectra(2 * target.Ns, target.Nw);
                    for (int j = 0; j < target.Nw; j++)
                    {
                        for (int i = 0; i < target.Ns; i++)
                        {
                            tspc.l_spect[i, j] = (float)target.samples.ElementAt(i).Spect[j];
                        }
                    }
                    for (int j = 0; j < target.Nw; j++)
                    {
                        for (int i = 0; i < target.Ns; i++)
                        {
                            tspc.l_spect[target.Ns + i, j] = (float)(newtmodel.Sq[j] * source.samples.ElementAt(i).Spect[j + wnst]
                                * source.samples.ElementAt(i).Spect[j + wnst]
                                + newtmodel.Slope[j] * source.samples.ElementAt(i).Spect[j + wnst]
                                + newtmodel.Bias[j]);
                        }
                    }
                    PaintOnCanvas(myBothPlot, tspc.l_spect, 2 * target.Ns, target.Nw, target.Sw, target.Ew);

                    tspc = new Spectra(target.Ns, target.Nw);
                    for (int j = 0; j < target.Nw; j++)
                    {
                        for (int i = 0; i < target.Ns; i++)
                        {
                            tspc.l_spect[i, j] = (float)(target.samples.ElementAt(i).Spect[j]
                                - newtmodel.Sq[j] * source.samples.ElementAt(i).Spect[j + wnst]
                                * source.samples.ElementAt(i).Spect[j + wnst]
                                - newtmodel.Slope[j] * source.samples.ElementAt(i).Spect[j + wnst]
                                - newtmodel.Bias[j]);
                        }
                    }
                    PaintOnCanvas(myDiffPlot, tspc.l_spect, target.Ns, target.Nw, target.Sw, target.Ew);
                }
                else
                {
                    // For the windowed model the prediction at wavelength i is Bias[i] plus the
                    // PDS weights times the source values around i + wnst, skipping window
                    // positions outside the target range as in the fit.
                    tspc = new Spectra(1, source.Nw);
                    for (int j = 0; j < target.Nw; j++)
                    {
                        tspc.l_spect[0, j] = (float)newtmodel.Bias[j];
                    }
                    if (myAddPlot.Visibility == Visibility.Visible)
                        PaintOnCanvas(myAddPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);

                    tspc = new Spectra(2 * target.Ns, target.Nw);
                    for (int j = 0; j < target.Ns; j++) //prepare plot: target first...
                    {
                        for (int i = 0; i < target.Nw; i++)
                        {
                            tspc.l_spect[j, i] = (float)target.samples.ElementAt(j).Spect[i];
                        }
                    }
                    for (int j = 0; j < target.Ns; j++)
                    {
                        for (int i = 0; i < target.Nw; i++)
                        {
                            tspc.l_spect[target.Ns + j, i] = (float)newtmodel.Bias[i];
                            for (int k = -n; k < n + 1; k++)
                            {
                                if (k + i >= 0 && k + i < target.Nw)
                                    tspc.l_spect[target.Ns + j, i] +=
                                        (float)(newtmodel.PDS[i, k + n]
                                        * source.samples.ElementAt(j).Spect[k + i + wnst]);
                            }
                        }
                    }
                    PaintOnCanvas(myBothPlot, tspc.l_spect, 2 * target.Ns, target.Nw, target.Sw, target.Ew);

                    // Residuals are measured target minus predicted, one row per sample, and this
                    // matrix is reused for the error figures below.
                    tspc = new Spectra(target.Ns, target.Nw);
                    for (int j = 0; j < target.Ns; j++)
                    {
                        for (int i = 0; i < target.Nw; i++)
                        {
                            tspc.l_spect[j, i] = (float)(target.samples.ElementAt(j).Spect[i] - newtmodel.Bias[i]);
                            for (int k = -n; k < n + 1; k++)
                            {
                                if (k + i >= 0 && k + i < target.Nw)
                                    tspc.l_spect[j, i] -= (float)(newtmodel.PDS[i, k + n] * source.samples.ElementAt(j).Spect[k + i + wnst]);
                            }
                        }
                    }
                    PaintOnCanvas(myDiffPlot, tspc.l_spect, target.Ns, target.Nw, target.Sw, target.Ew);
                    // RMSE and MAD_T
                    float rmse = (float)Math.Sqrt(Accord.Math.Matrix.Sum(Accord.Math.Elementwise.Pow(tspc.l_spect, 2))
                        / (target.Nw * target.Ns));
                    // Summing along dimension 1 gives one total per sample row, so rs[i] is that
                    // sample's mean residual across wavelengths.
                    float[] rs = Accord.Math.Elementwise.Divide(Accord.Math.Matrix.Sum(tspc.l_spect, 1), target.Nw);
                    for (int i = 0; i < tspc.l_spect.GetLength(0); i++)
                    {
                        // Each sample's own mean offset is subtracted, so madt measures only the
                        // residual left after removing a constant shift per spectrum.
                        Accord.Math.Matrix.SetRow(tspc.l_spect, i, Accord.Math.Elementwise.Subtract(
                            Accord.Math.Matrix.GetRow(tspc.l_spect, i), rs[i]));
                    }
                    float madt = (float)Math.Sqrt(Accord.Math.Matrix.Sum(Accord.Math.Elementwise.Pow(tspc.l_spect, 2))
                        / (target.Nw * target.Ns));
                    // Summing along dimension 0 gives one value per wavelength, so the plot below
                    // shows the root mean square of the offset-free residuals at each wavelength.
                    rs = Accord.Math.Elementwise.Divide(Accord.Math.Matrix.Sum(Accord.Math.Elementwise.Pow(tspc.l_spect, 2), 0), target.Ns);
                    tspc = new Spectra(1, source.Nw);
                    for (int i = 0; i < target.Nw; i++)
                    {
                        // The per-wavelength error is multiplied by 1,000,000 before painting, so
                        // the plotted values are in millionths of the spectral unit.
                        tspc.l_spect[0, i] = (float)Math.Sqrt(rs[i]) * 1000000;
                    }
                    PaintOnCanvas(myRSEPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                    tspc = new Spectra(1, source.Nw);
                    for (int i = 0; i < target.Nw; i++)
                    {
                        // The R² values stored during fitting are plotted per wavelength, showing
                        // where the transfer fits well.
                        tspc.l_spect[0, i] = (float)newtmodel.R2[i];
                    }

                    PaintOnCanvas(myRSQPlot, tspc.l_spect, 1, target.Nw, target.Sw, target.Ew);
                }
                // The wizard buttons are enabled only after a model and its plots exist; the
                // handlers below turn them off again.
                myNewTransferBackBtn.IsEnabled = true;
                myNewTransferFinishBtn.IsEnabled = true;
                myNewTransferSaveBtn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                OnError(ex.Message + ex.Source.ToString());
            }
        
    }
        /// <summary>
        /// Swaps the selected source and target by name and reruns the drop-down close handler for
        /// each list, so both series are reloaded in their new roles.
        /// </summary>
        private void OnReverseOrder(object sender, RoutedEventArgs e)
        {
            string s = Sourcelist.SelectedItem as string;
            string t = Targetlist.SelectedItem as string;
            Sourcelist.SelectedItem = t;
            OnTargetDropDownClose(Sourcelist, null);
            Targetlist.SelectedItem = s;
            OnTargetDropDownClose(Targetlist, null);
            // Any model already built belongs to the old direction, so Back, Finish and Save are
            // turned off until a new one is computed.
            myNewTransferBackBtn.IsEnabled = false;
            myNewTransferFinishBtn.IsEnabled = false;
            myNewTransferSaveBtn.IsEnabled = false;

        }
        /// <summary>
        /// Discards the model being built and returns to the setup screen, with the PDS window and
        /// factor controls hidden again.
        /// </summary>
        private void OnNewTransferBack(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myTCModelingLeft.Visibility = Visibility.Visible;
            c0.Width = new GridLength(150);
            myTransferGrid.Visibility = Visibility.Visible;
            myNewTransferFinishBtn.IsEnabled = false;
            myNewTransferSaveBtn.IsEnabled = false;
            PDSww.Visibility = Visibility.Hidden;
            myPDSww.Visibility = Visibility.Hidden;
            PDSf.Visibility = Visibility.Hidden;
            myPDSf.Visibility = Visibility.Hidden;
            AddTM.IsChecked = true;
            newtmodel = null;
            // With no target loaded, or one that has no wavelengths, there is nothing to draw, so
            // the method stops after resetting the screen.
            if (target == null) return;
            if (target.Nw == 0) return;
            // Raw spectra are compared only when both series hold the same number of samples,
            // because sample i of the target is paired with sample i of the source.
            if (target.Ns == source.Ns)
            {
                tspc = new Spectra(2 * target.Ns, target.Nw);
                for (int j = 0; j < target.Nw; j++) //prepare plot: target first...
                {
                    for (int i = 0; i < target.Ns; i++)
                    {
                        tspc.l_spect[i, j] = (float)target.samples.ElementAt(i).Spect[j];
                    }
                }
                for (int j = 0; j < target.Nw; j++) //then source
                {
                    for (int i = 0; i < target.Ns; i++)
                    {
                        // The raw source values are drawn at the same indices as the target, with
                        // no wnst offset, so this view shows the untransformed mismatch.
                        tspc.l_spect[target.Ns + i, j] = (float)source.samples.ElementAt(i).Spect[j];
                    }
                }
                PaintOnCanvas(myBothPlot, tspc.l_spect, 2 * target.Ns, target.Nw, target.Sw, target.Ew);

                tspc = new Spectra(target.Ns, target.Nw);
                for (int j = 0; j < target.Nw; j++)
                {
                    for (int i = 0; i < target.Ns; i++)
                    {
                        tspc.l_spect[i, j] = (float)(target.samples.ElementAt(i).Spect[j] - source.samples.ElementAt(i).Spect[j]);
                    }
                }
                PaintOnCanvas(myDiffPlot, tspc.l_spect, target.Ns, target.Nw, target.Sw, target.Ew);
                // when reseting things, make sure that multiple transfer options are visible
                if (myMultiTransfer.Visibility == Visibility.Visible)
                {
                    OnMultiTransfer(null, null);
                }
                else if (mySingleTransfer.Visibility == Visibility.Visible)
                {
                    OnSingleTransfer(null, null);
                }
            }
        }
        /// <summary>
        /// Saving is possible only while a model built by OnPDSTransfer is pending; otherwise the
        /// user just gets a warning.
        /// </summary>
        private void OnNewTransferSave(object sender, RoutedEventArgs e)
        {
            if (newtmodel == null)
            {
                OnWarning("No transfer model created");
                return;
            }
            // The shared Question dialog is set up as a name, description and group form, with
            // unused rows collapsed to zero height.
            Question d = new Question
            {
                Title = "Add new transfer model to project?"
            };
            d.SkipLbL.Content = "Name:";
            d.mySkip.Visibility = Visibility.Hidden;
            d.myName.Visibility = Visibility.Visible;
            d.myName.Text = newtmodel.Name;
            d.myName.Focus();            
            d.StartLbL.Content = "Description:";
            d.myStart.Visibility = Visibility.Hidden;
            d.myID.Visibility = Visibility.Visible;
            d.myID.Text = newtmodel.Description;
            d.GroupLbL.Content = "Group:";
            d.myGroup.Visibility = Visibility.Visible;
            d.GroupLbL.Visibility =  Visibility.Visible;
            d.myGroup.Text = newtmodel.Group;
            d.ListLbL.Visibility = Visibility.Visible;
            d.myListSC.Visibility = Visibility.Visible;
            d.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            d.myListSC.Margin = new Thickness(0, 10, 5, 5);
            d.ListLbL.Content = "Transfer models:";
            d.myCancel.Content = "Don't save";
            d.myClose.Content = "Save";
            // With checkname set the dialog gets to check the chosen name, and the list filled
            // below shows the names of transfer models already in the project.
            d.checkname = true;
            d.c0.Width =  new GridLength(150);
            d.r03.Height = new GridLength(0);
            d.r05.Height = new GridLength(0);
            d.Width = 410;
            // List populating
            for(int i = 0; i < project.tmodels.Count; i++)
            {
                d.myList.Children.Add(new TextBox() { Text = project.tmodels.ElementAt(i).Name, BorderThickness = new Thickness(0) });
            }

            // Only a confirmed dialog stores the model; the edited name, group and description
            // replace the defaults set when the model was built.
            if (d.ShowDialog() == true)
            {
                newtmodel.Name = d.myName.Text;
                newtmodel.Group = d.myGroup.Text;
                newtmodel.Description = d.myID.Text;
                newtmodel.Alligator_version = "Created with Alligator version: " + version;
                // The UID is rebuilt with the save time, so it can differ from the one set when
                // the model was fitted.
                newtmodel.UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + newtmodel.Sn + "-" + newtmodel.Mn;
                project.tmodels.Add(newtmodel);
                // The history entry records the model name, UID, source, target and type, and tags
                // it with the joined key parts and the current Windows user name.
                Message msg = new Message(newtmodel.Name, newtmodel.UID, "", "created a transfer model for " + newtmodel.Sn + " with target " + newtmodel.Mn + " of type " + newtmodel.Type, key[0] + "." + key[1], Environment.UserName);
                history.Add(msg);
                myProjectTMs.Visibility = Visibility.Visible;
                myProjectTB4.Visibility = Visibility.Visible;
                // NaN height lets the project panel size itself to its content now that a transfer
                // model list is shown.
                myProjectData4.Height = double.NaN;
                newtmodel = null;
            }
            // The transfer screen is restored and Save disabled whether or not the model was
            // stored; a stored model is cleared, so leaving the screen does not add it twice.
            myTCModelingLeft.Visibility = Visibility.Visible;
            c0.Width = new GridLength(150);
            myTransferGrid.Visibility = Visibility.Visible;
            myNewTransferFinishBtn.IsEnabled = false;
            myNewTransferSaveBtn.IsEnabled = false;
        }

        /// <summary>
        /// Needs at least one series and one transfer model in the project; otherwise it only shows
        /// a message.
        /// </summary>
        private void OnTMApply(object sender, RoutedEventArgs e)
        {
           if(project.series.Count < 1  || project.tmodels.Count < 1)
            {
                OnInformation("This feature requires at least one sample set and one transfer model in the project.");
                return;
            }

            // Both selections are reset to null first, so a list with nothing selected leaves the
            // overload working with a null series or model rather than an earlier choice.
            aktiveserie = null;
            if (myProjectSeries.SelectedItems.Count > 0) aktiveserie = myProjectSeries.SelectedItem as Serie;
            aktivetmodel = null;
            if (myProjectTMs.SelectedItems.Count > 0) aktivetmodel = myProjectTMs.SelectedItem as TModel;
            OnTMApply();
        }
    }
}
