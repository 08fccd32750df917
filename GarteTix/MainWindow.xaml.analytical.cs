/*
 * Handles one kind of background run that evaluates local models sample by sample, and the model
 * review views that follow it. worker3_ProgressChanged receives one sample index per report and
 * fills in a live table, a running-error plot and timing estimates from the shared results array.
 * When the run completes, worker3_RunWorkerCompleted closes the report to a PDF, binds
 * newLOCALModels and turns a sample-count ratio into a subset index. The int overload of
 * OnNewLOCALModelMouseUp then uses that index to build the per-sample validation list, the fit
 * statistics, the outlier limits and a factor-range heat map from results2, gHs and nHs. The two
 * mouse-up handlers recompute the same ratio-to-index mapping from the grids' current selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Microsoft.Win32; // OpenFileDialog
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Accord;
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.DecisionTrees.Learning;
using Accord.Math;
using Accord.Statistics.Filters;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Testing;
using Accord.Math.Optimization.Losses;

using System.Speech.Recognition;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Progress handler for the run. ProgressPercentage carries the zero-based sample index
        /// rather than a percentage, and the value -1000 signals an error whose text is in woutput.
        /// </summary>
        private void worker3_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int hh = e.ProgressPercentage;
            // The bar counts samples, so index hh shows as hh+1 of all; the taskbar gets the same
            // fraction, e.g. hh=49 with all=200 gives 0.25.
            pb.Maximum = all;
            pb.Value = e.ProgressPercentage + 1;
            TaskbarItemInfo.ProgressValue = ((double)(e.ProgressPercentage + 1)) / ((double)all);
            if (hh == -1000)
            {
                OnError(woutput);
                wait = false;
            }
            else
            {
                myTextGrid2.Visibility = Visibility.Visible;
                myDGBlock.Visibility = Visibility.Visible;
                // Indexes at or past tspc.ns have no sample row to show, so only the timing part
                // below runs for them.
                if (hh < tspc.ns)
                {
                    myTextBlock.Text = "Sample pos: " + (hh + 1).ToString() + "/" + all.ToString() +
                        "\nSample name: " + (tspc.l_samplename[hh]);
                    if (tspc.l_sampleid[hh] != null && tspc.l_sampleid[hh].Length > 0)
                        myTextBlock.Text += " // " + (tspc.l_sampleid[hh]);
                    myTextBlock.FontWeight = FontWeights.Bold;

                    List<string[]> str = new List<string[]>();
                    // A fresh array each report: one row per test constituent, one column per
                    // sample; cells not written below stay 0.
                    toplot = new float[tspc.nc, tspc.ns];
                    double sum = 0;
                    int fr;
                    double rmsep;
                    for (int i = 0; i < tspc.nc; i++)
                    {
                        for (int j = 0; j < spc.nc; j++)
                        {
                            // A row is added only when a test constituent name equals a database
                            // constituent name and the checkbox at position j+2 of cbItems is
                            // checked.
                            if (tspc.const_name[i] == spc.const_name[j] && cbItems.ElementAt(j + 2).IsChecked == true)
                            {
                                string rowText = "";
                                sum = 0;
                                rowText = tspc.const_name[i] + "\t";
                                rowText = rowText + Testserie.constituents.ElementAt(i).Unit + "\t";


                                // Averages predictions over the factor range staf..stof, which is
                                // one-based and inclusive; e.g. staf=3, stof=5 sums slots 2, 3 and
                                // 4 and divides by 3. Slot 0 holds the lab value.
                                for (int k = staf - 1; k < stof; k++) sum += results[hh, i, k];
                                sum = sum / (stof - staf + 1);
                                rowText = rowText + Math.Round(results[hh, i, 0], 2).ToString() + "\t";
                                rowText = rowText + Math.Round(sum, 2).ToString() + "\t";
                                // A lab value counts as present only if its magnitude is above
                                // 1e-5; otherwise the difference cell is left empty.
                                if (Math.Abs(results[hh, i, 0]) > 0.00001) rowText += Math.Round(sum - results[hh, i, 0], 2).ToString();
                                else rowText = rowText + "" ?? "";
                                str.Add(rowText.Split('\t'));

                                fr = 0;
                                rmsep = 0;
                                // Recomputes the running RMSEP over earlier samples 0..hh-1,
                                // skipping those without a lab value. The result for each h is the
                                // error accumulated up to and including that sample.
                                for (int h = 0; h < hh; h++)
                                {
                                    sum = 0;
                                    if (Math.Abs(results[h, i, 0]) > 0.00001)
                                    {
                                        for (int k = staf - 1; k < stof; k++) sum += results[h, i, k];
                                        sum = sum / (stof - staf + 1);
                                        rmsep += (sum - results[h, i, 0]) * (sum - results[h, i, 0]);
                                        fr++;
                                    }
                                    // While fr is still 0, rmsep/fr is 0.0/0 in double arithmetic,
                                    // so the plotted value is NaN until the first sample with a
                                    // lab value.
                                    toplot[i, h] = (float)(Math.Sqrt(rmsep / fr));
                                }
                            }
                        }
                    }

                    // Clearing ItemsSource before assigning the new list makes the grid rebuild
                    // its rows.
                    myDGBlock.ItemsSource = null;
                    myDGBlock.AutoGenerateColumns = false;
                    myDGBlock.ItemsSource = str;
                    // Repaints on every sample below 100, on every 20th sample below 2000, and on
                    // every 200th sample after that; e.g. hh=140 repaints, hh=150 does not,
                    // hh=2200 does.
                    if (!((hh >= 100) && ((hh >= 2000) || (hh % 20 != 0))) || hh % 200 == 0) PaintOnCanvas(myTextPlot, toplot, tspc.nc, tspc.ns, 1.0f, (float)tspc.ns, "");
                }

                // The first report records the start time and adds the three header boxes and the
                // start-time box to the grid.
                if (hh == 0)
                {
                    startdt = DateTime.Now;
                    TextBox startHeader = new TextBox();
                    Grid.SetColumn(startHeader, 0);
                    Grid.SetRow(startHeader, 0);
                    startHeader.Text = "Start:";
                    startHeader.FontWeight = FontWeights.Bold;
                    myTextGrid2.Children.Add(startHeader);

                    TextBox timePerSampleHeader = new TextBox();
                    Grid.SetColumn(timePerSampleHeader, 1);
                    Grid.SetRow(timePerSampleHeader, 0);
                    timePerSampleHeader.Text = "Time per sample:";
                    timePerSampleHeader.FontWeight = FontWeights.Bold;
                    myTextGrid2.Children.Add(timePerSampleHeader);

                    TextBox endTimeHeader = new TextBox();
                    Grid.SetColumn(endTimeHeader, 2);
                    Grid.SetRow(endTimeHeader, 0);
                    endTimeHeader.Text = "Estimated end time:";
                    endTimeHeader.FontWeight = FontWeights.Bold;
                    myTextGrid2.Children.Add(endTimeHeader);

                    TextBox startBox = new TextBox();
                    Grid.SetColumn(startBox, 0);
                    Grid.SetRow(startBox, 1);
                    startBox.Text = startdt.ToShortTimeString();
                    startBox.FontWeight = FontWeights.Bold;
                    myTextGrid2.Children.Add(startBox);
                }

                // Timing is refreshed for each of the first ten samples, then on every tenth.
                if (hh < 10 || hh % 10 == 0)
                {
                    // Removes the two children at positions 6 and 7 before a new pair is appended,
                    // so a refresh replaces the previous time-per-sample and end-time boxes
                    // instead of adding more.
                    if (myTextGrid2.Children.Count > 6) myTextGrid2.Children.RemoveRange(6, 2);
                    TextBox timePerSampleBox = new TextBox();
                    Grid.SetColumn(timePerSampleBox, 1);
                    Grid.SetRow(timePerSampleBox, 1);
                    // Average seconds per sample so far; e.g. 50 s elapsed at hh=9 gives 5.0 s,
                    // and with all=200 the estimated end is 1000 s after the start.
                    double estdt = (DateTime.Now - startdt).TotalSeconds / (hh + 1);
                    timePerSampleBox.Text = (estdt).ToString("N1") + " s";
                    timePerSampleBox.FontWeight = FontWeights.Bold;
                    myTextGrid2.Children.Add(timePerSampleBox);

                    TextBox endTimeBox = new TextBox();
                    Grid.SetColumn(endTimeBox, 2);
                    Grid.SetRow(endTimeBox, 1);
                    endTimeBox.Text = startdt.AddSeconds(estdt * all).ToShortTimeString() ?? "";
                    endTimeBox.FontWeight = FontWeights.Bold;
                    myTextGrid2.Children.Add(endTimeBox);

                }

                // wait is cleared in both branches, only after this handler has finished updating
                // the view.
                wait = false;
            }

        }

        /// <summary>
        /// Runs when the background run ends. A stop and an error both return the view to model
        /// setup, and only a normal finish writes the report and shows the results.
        /// </summary>
        private void worker3_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            myProject.IsEnabled = true;
            myNewOptionsBtn.IsEnabled = true;

            if (stopped)
            {
                OnNewLOCALModelBack(null, null);

                var aa = DialogManager.ShowMessageAsync(this, "Information", "Stop pressed");
            }
            else
            {
                if (e.Error != null)
                {
                    OnError(e.Error.Message);
                    // After the message the view goes back to the model setup, as on a stop.
                    OnNewLOCALModelBack(null, null);
                    return;
                }
                if (EmailNotification.IsChecked == true)
                {
                    var aa = DialogManager.ShowMessageAsync(this, "Information", "Email notification not implemented yet");
                }
                // The worker's result must be a Parameter; its name and NoSamples are used for the
                // PDF name and for the ratio below.
                Parameter bb = (Parameter)e.Result;

                pb.Value = 0;
                TaskbarItemInfo.ProgressValue = 0;

                myNewLOCALModelInput.Visibility = Visibility.Hidden;
                myTextBlock.Text = "";

                DateTime dtt = DateTime.Now;
                // The date is written to the report before CloseDocument saves it as
                // LOCAL_<name>_<yyyyMMdd-HHmmss>.pdf in pathname, using the same timestamp for
                // both.
                doc.WriteToDocument(docu, "\n\nDate: " + String.Format("{0:yyyy-MM-dd HH:mm:ss}", dtt), false);

                PDFfilename = pathname + "\\LOCAL_" + bb.name + "_" + String.Format("{0:yyyyMMdd-HHmmss}", dtt) + ".pdf";
                doc.CloseDocument(docu, PDFfilename);

                ClearScreen();

                myNewLOCALModelGrid.Visibility = Visibility.Visible;
                myNewLOCALModelData.Visibility = Visibility.Visible;
                myNewOptionsBtn.Visibility = Visibility.Visible;
                myModelOutputLeft.Visibility = Visibility.Visible;

                myNewLOCALModelData.AutoGenerateColumns = false;
                myNewLOCALModelData.ItemsSource = newLOCALModels;
                myNewLOCALModelData.FrozenColumnCount = 2;
                myNewLOCALModelData.SelectedIndex = 0;

                // Each tab control gets half the combined width of the two layout columns.
                TabControlLOCAL1.Width = (LOCALc0.ActualWidth + LOCALc1.ActualWidth) / 2;
                TabControlLOCAL2.Width = (LOCALc0.ActualWidth + LOCALc1.ActualWidth) / 2;

                if (newLOCALModels.Count == 0) OnWarning("No model created:\r\n" +
                    "\r\n Either:\r\n- no consituents name in the test serie matches any constituent name " +
                    "in the database serie or \r\n- no lab values present in test serie or \r\n- too few samples present in database serie to select from.");
                else
                {

                    // myllUpperSize keeps the sample count chosen before the run; the int overload
                    // later parses it back into the model's NoSamples.
                    myllUpperSize.Text = ((int)mylNoSamples.Value).ToString() ?? "";
                    int i = 0;
                    // Maps the first model's sample count, relative to the run's count, onto an
                    // index 0–10 for the ratios 1, 1.5, 2, 3, 4, 6, 8, 12, 16, 24, 32 within ±0.1.
                    // E.g. 300/100 = 3.0 gives 3, and a ratio that matches none stays 0.
                    float tmpratio = (float)newLOCALModels[0].NoSamples / (float)bb.NoSamples;
                    if (Math.Abs(tmpratio - 1) < 0.1) i = 0;
                    else if (Math.Abs(tmpratio - 1.5) < 0.1) i = 1;
                    else if (Math.Abs(tmpratio - 2.0) < 0.1) i = 2;
                    else if (Math.Abs(tmpratio - 3.0) < 0.1) i = 3;
                    else if (Math.Abs(tmpratio - 4.0) < 0.1) i = 4;
                    else if (Math.Abs(tmpratio - 6.0) < 0.1) i = 5;
                    else if (Math.Abs(tmpratio - 8.0) < 0.1) i = 6;
                    else if (Math.Abs(tmpratio - 12.0) < 0.1) i = 7;
                    else if (Math.Abs(tmpratio - 16.0) < 0.1) i = 8;
                    else if (Math.Abs(tmpratio - 24.0) < 0.1) i = 9;
                    else if (Math.Abs(tmpratio - 32.0) < 0.1) i = 10;
                    OnNewLOCALModelMouseUp(i);
                }
            }
        }

        /// <summary>
        /// Row click on the model grid. It derives the subset index from the selected model's
        /// sample count divided by the smallest submodel sample count, then reuses the int
        /// overload.
        /// </summary>
        private void OnNewLOCALModelMouseUp(object sender, MouseButtonEventArgs e)
        {
            int modelIndex = myNewLOCALModelData.SelectedIndex;
            int tmpratioi = 0;
            // Starts high so the first submodel sets the minimum; with no submodels it stays
            // 1,000,000 and the ratio comes out near 0, giving index 0.
            int minS = 1000000;

            for (int j = 0; j < newLOCALModels.ElementAt(modelIndex).submodels.Count; j++)
            {
                if (minS > newLOCALModels.ElementAt(modelIndex).submodels[j].NoSamples) minS = newLOCALModels.ElementAt(modelIndex).submodels[j].NoSamples;
            }

            // Same ratio table as on completion; e.g. 480 samples over a smallest submodel of 60
            // gives 8.0, index 6.
            float tmpratio = (float)newLOCALModels.ElementAt(modelIndex).NoSamples / (float)minS;

            if (Math.Abs(tmpratio - 1) < 0.1) tmpratioi = 0;
            else if (Math.Abs(tmpratio - 1.5) < 0.1) tmpratioi = 1;
            else if (Math.Abs(tmpratio - 2.0) < 0.1) tmpratioi = 2;
            else if (Math.Abs(tmpratio - 3.0) < 0.1) tmpratioi = 3;
            else if (Math.Abs(tmpratio - 4.0) < 0.1) tmpratioi = 4;
            else if (Math.Abs(tmpratio - 6.0) < 0.1) tmpratioi = 5;
            else if (Math.Abs(tmpratio - 8.0) < 0.1) tmpratioi = 6;
            else if (Math.Abs(tmpratio - 12.0) < 0.1) tmpratioi = 7;
            else if (Math.Abs(tmpratio - 16.0) < 0.1) tmpratioi = 8;
            else if (Math.Abs(tmpratio - 24.0) < 0.1) tmpratioi = 9;
            else if (Math.Abs(tmpratio - 32.0) < 0.1) tmpratioi = 10;

            OnNewLOCALModelMouseUp(tmpratioi);
        }

        /// <summary>
        /// Builds the validation view for the selected model, using sample_index as the third index
        /// into results2, i.e. which subset's predictions are read.
        /// </summary>
        private void OnNewLOCALModelMouseUp(int sample_index)
        {
            // Any exception in the whole routine is caught and dropped, so a failure leaves the
            // view partly updated with no message.
            try
            {
                TabControlLOCAL1.SelectedIndex = 0;

                if (myNewLOCALModelData.SelectedIndex < 0) return;
                int PredictionModelIndex = myNewLOCALModelData.SelectedIndex;
                LOCALModel tmpLOCAL = myNewLOCALModelData.SelectedItem as LOCALModel;

                int i = myNewLOCALModelData.SelectedIndex;

                // ii becomes the last test constituent whose name equals the model name, or 0 if
                // none matches; jj stays 0 throughout.
                int ii = 0;
                int jj = 0;
                for (int m = 0; m < tspc.nc; m++)
                {
                    if (newLOCALModels.ElementAt(i).Name == tspc.const_name[m]) ii = m;
                }
                // When aktiveplsmodel is set, the model's own row index is used as the constituent
                // index instead.
                if (aktiveplsmodel != null) ii = i;

                ObservableCollection<ValSample> tt = new ObservableCollection<ValSample>();
                int n = 0;
                float rmsep = 0;
                float pl = 0;
                float kurt = 0;
                double pp;
                // First pass: one ValSample per sample that has a lab value (slot 0 of subset 0
                // above 1e-5), numbered from 1 in Position.
                for (int k = 0; k < all; k++)
                {
                    if (Math.Abs(results2[k, ii + jj, 0, 0]) > 0.00001)
                    {
                        n++;
                        ValSample tp = new ValSample();
                        int m = 0;
                        double sum = 0;
                        for (int j = newLOCALModels.ElementAt(i).StartFactor - 1; j < newLOCALModels.ElementAt(i).StopFactor; j++)
                        {
                            sum = sum + results2[k, ii + jj, sample_index, j];
                            m++;
                        }
                        sum = sum / m;

                        pp = 0;
                        for (int j = newLOCALModels.ElementAt(i).StartFactor - 1; j < newLOCALModels.ElementAt(i).StopFactor; j++)
                        {
                            pp = pp + (results2[k, ii + jj, sample_index, j] - sum) * (results2[k, ii + jj, sample_index, j] - sum);
                        }
                        // Sample variance of the predictions across the factor range, with divisor
                        // m-1.
                        pp = pp / (m - 1);

                        tp.Position = n;
                        tp.Name = tspc.l_samplename[k];
                        tp.NIRS = (float)sum;
                        tp.Lab = (float)results2[k, ii + jj, 0, 0];
                        tp.Diff = tp.NIRS - tp.Lab;

                        // t uses the model's Sep as it stood before this call; Sep is only
                        // recomputed further down, so the order matters.
                        tp.t = (tp.NIRS - tp.Lab) / tmpLOCAL.Sep;

                        // Despite the names, rmsep sums lab values (becoming their mean), pl sums
                        // differences (the bias) and kurt sums squared differences.
                        rmsep = rmsep + tp.Lab;
                        pl = pl + tp.NIRS - tp.Lab;
                        kurt = kurt + (tp.NIRS - tp.Lab) * (tp.NIRS - tp.Lab);

                        tp.Sd = (float)pp;
                        // Leverage values are read from subset 0 at the start factor only,
                        // whatever sample_index is.
                        tp.H = gHs[k, ii + jj, 0, newLOCALModels.ElementAt(i).StartFactor - 1];
                        tp.nH = nHs[k, ii + jj, 0, newLOCALModels.ElementAt(i).StartFactor - 1];
                        // T2 = H × A with A the start factor. L = T2/(N-1) + 1/N; e.g. H=0.2, A=5,
                        // N=51 gives T2=1.0 and L = 0.02 + 0.0196 ≈ 0.0396.
                        tp.T2 = tp.H * newLOCALModels.ElementAt(i).StartFactor;
                        tp.L = tp.T2 / (newLOCALModels.ElementAt(i).NoSamples - 1) + 1f / newLOCALModels.ElementAt(i).NoSamples;

                        // Cook's distance from the difference, the start factor and the model's
                        // Rmsep from before this call, scaled by L/(1-L)².
                        tp.Cd = tp.Diff * tp.Diff / (newLOCALModels.ElementAt(i).StartFactor * newLOCALModels.ElementAt(i).Rmsep) *
                            tp.L / ((1 - tp.L) * (1 - tp.L));

                        tt.Add(tp);
                    }
                }

                OrdinaryLeastSquares leastSquares = new OrdinaryLeastSquares();
                SimpleLinearRegression regression = null;
                double[] Vector = new double[n], Vector2 = new double[n];

                // With n=0 these divisions give NaN or infinity instead of throwing; the arrays
                // above also have length 0.
                rmsep = rmsep / n;
                pl = pl / n;
                // pd and re start at ±1e6. They take the lab value from results2 whenever the
                // results entry for that sample passes them, and their difference is the range
                // used for Rer.
                float pd = -1e6f;
                float re = 1e6f;
                double stdl = 0;

                n = 0;
                for (int k = 0; k < all; k++)
                {
                    if (Math.Abs(results2[k, ii + jj, 0, 0]) > 0.00001)
                    {
                        // Accumulates squared deviations of lab values from their mean; this
                        // becomes the lab standard deviation stdl with divisor n-1.
                        stdl = stdl + (rmsep - results2[k, ii + jj, 0, 0]) * (rmsep - results2[k, ii + jj, 0, 0]);

                        int m = 0;
                        double sum = 0;
                        for (int j = newLOCALModels.ElementAt(i).StartFactor - 1; j < newLOCALModels.ElementAt(i).StopFactor; j++)
                        {
                            sum = sum + results2[k, ii + jj, sample_index, j];
                            m++;
                        }
                        sum = sum / m;

                        Vector[n] = sum;
                        Vector2[n] = results2[k, ii + jj, 0, 0];
                        if (results[k, ii + jj, 0] > pd) pd = results2[k, ii + jj, 0, 0];
                        if (results[k, ii + jj, 0] < re) re = results2[k, ii + jj, 0, 0];
                        n++;
                    }
                }

                stdl = Math.Sqrt(stdl / (n - 1));

                // Regresses lab values on predictions for R² and fitted outputs. The second fit,
                // predictions on lab values, supplies the stored Slope.
                regression = leastSquares.Learn(Vector, Vector2);
                double pl1 = regression.Slope;
                double pl2 = regression.Intercept;
                double pl3 = regression.CoefficientOfDetermination(Vector, Vector2);
                double[] Output = new double[Vector.Length];
                Output = regression.Transform(Vector);


                // Squared-error loss of the fitted values against the lab values; its square root
                // is the divisor for Rpd and Rer.
                SquareLoss squareLoss = new SquareLoss(Vector2);
                var rot = squareLoss.Loss(Output);
                regression = leastSquares.Learn(Vector2, Vector);
                double pl5 = regression.Slope;

                // Rmsep is sqrt(mean squared difference), and Bias is the mean difference. Sep is
                // sqrt(kurt/(n-1) − bias²), set only when n>1; e.g. kurt=8, n=5, bias=1 gives
                // sqrt(2−1)=1.
                tmpLOCAL.Rmsep = (float)Math.Sqrt(kurt / n);
                tmpLOCAL.Bias = (float)pl;
                if (n > 1) tmpLOCAL.Sep = (float)Math.Sqrt(kurt / (n - 1) - pl * pl);

                tmpLOCAL.Rpd = (float)(Math.Round(stdl / Math.Sqrt(rot), 3));
                tmpLOCAL.Rer = (float)(Math.Round((pd - re) / Math.Sqrt(rot), 3));

                tmpLOCAL.Slope = (float)pl5;
                tmpLOCAL.R2 = (float)pl3;

                // Int16.Parse throws on non-numeric text or values above 32767; the catch then
                // ends the routine here.
                tmpLOCAL.NoSamples = Int16.Parse(myllUpperSize.Text);

                myNewLOCALModelList.AutoGenerateColumns = false;
                myNewLOCALModelList.ItemsSource = tt;


                // One-sided F test with A and N−A degrees of freedom, used only for its critical
                // value.
                FTest asd = new FTest(0,
                      newLOCALModels.ElementAt(i).StartFactor,
                      newLOCALModels.ElementAt(i).NoSamples - newLOCALModels.ElementAt(i).StartFactor, TwoSampleHypothesis.FirstValueIsGreaterThanSecond);
                // Hotelling T² limit F·(A/N)·(N²−1)/(N−A); e.g. A=5, N=50 gives F·0.1·2499/45 ≈
                // 5.55·F.
                T2limit = asd.CriticalValue * ((double)newLOCALModels.ElementAt(i).StartFactor / (double)(newLOCALModels.ElementAt(i).NoSamples)) *
                    ((double)(newLOCALModels.ElementAt(i).NoSamples * newLOCALModels.ElementAt(i).NoSamples - 1) / (double)(newLOCALModels.ElementAt(i).NoSamples - newLOCALModels.ElementAt(i).StartFactor));

                // Cook's limit from the combo box: 1.0, 0.5, or 4/N (e.g. N=80 gives 0.05). Any
                // other selection keeps the previous CDlimit.
                if (mylCDOutl.SelectedIndex == 0) CDlimit = 1.0;
                else if (mylCDOutl.SelectedIndex == 1) CDlimit = 0.5;
                else if (mylCDOutl.SelectedIndex == 2) CDlimit = 4.0 / (float)newLOCALModels.ElementAt(i).NoSamples;

                // Columns 5, 7, 9 and 12 are the t, H, T2 and Cd columns; each gets a threshold
                // cell style and a header tooltip showing its limit.
                myNewLOCALModelList.Columns[5].CellStyle = newCellStylet("t", TlimitC);
                Style t1style = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
                t1style.Setters.Add(new Setter(System.Windows.Controls.ToolTipService.ToolTipProperty, "t limit: " + Math.Round(TlimitC, 1)));
                myNewLOCALModelList.Columns[5].HeaderStyle = t1style;

                myNewLOCALModelList.Columns[7].CellStyle = newCellStyle("H", GHlimitC);
                Style h1style = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
                h1style.Setters.Add(new Setter(System.Windows.Controls.ToolTipService.ToolTipProperty, "gH limit: " + GHlimitC));
                myNewLOCALModelList.Columns[7].HeaderStyle = h1style;

                myNewLOCALModelList.Columns[9].CellStyle = newCellStyle("T2", T2limit);
                Style t2style = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
                t2style.Setters.Add(new Setter(System.Windows.Controls.ToolTipService.ToolTipProperty, "T2 limit: " + T2limit));
                myNewLOCALModelList.Columns[9].HeaderStyle = t2style;

                myNewLOCALModelList.Columns[12].CellStyle = newCellStyle("Cd", CDlimit);
                Style cdstyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
                cdstyle.Setters.Add(new Setter(System.Windows.Controls.ToolTipService.ToolTipProperty, "Cook's limit: " + CDlimit));
                myNewLOCALModelList.Columns[12].HeaderStyle = cdstyle;

                // The heat map, submodel grid and plots are refreshed only when more than two
                // samples have lab values.
                if (n > 2) 
                {
                    double[] lvarx1 = new double[n];
                    double[] lvary1 = new double[n];

                    n = 0;
                    // Square map of size maxFactors−1. The slider myllNoSamples is set to the
                    // subset index being shown.
                    toplot = new float[(int)mylMaxFactors.Value - 1, (int)mylMaxFactors.Value - 1];
                    myllNoSamples.Value = (double)sample_index;
                    // Loops over every subset and every factor window [i2, i1−1], but only the
                    // window errors for subset sample_index are written to toplot.
                    for (int kk = 0; kk < (int)mylAddSSets.Value + 1; kk++)
                    {
                        for (int i1 = 1; i1 < (int)mylMaxFactors.Value; i1++)
                        {
                            for (int i2 = 1; i2 < i1; i2++)
                            {
                                n = 0;
                                double lsd2 = 0;
                                float lsd = 0;
                                float ltop = 0;
                                float ldsd = 0;

                                for (int k = 0; k < all; k++)
                                {
                                    if (Math.Abs(results2[k, ii + jj, kk, 0]) > 0.00001)
                                    {
                                        lvarx1[n] = 0;
                                        int m = 0;
                                        // Averages factor slots i2..i1−1; e.g. i1=5, i2=2 averages
                                        // slots 2, 3 and 4.
                                        for (int j = i2; j < i1; j++)
                                        {
                                            lvarx1[n] = lvarx1[n] + results2[k, ii + jj, kk, j];
                                            m++;
                                        }
                                        lvarx1[n] = lvarx1[n] / m;

                                        double imag = 0;
                                        for (int j = i2; j < i1; j++)
                                        {
                                            imag = imag + (results2[k, ii + jj, kk, j] - lvarx1[n]) * (results2[k, ii + jj, kk, j] - lvarx1[n]);
                                        }
                                        imag = imag / (m - 1);
                                        lvary1[n] = results2[k, ii + jj, kk, 0];

                                        lsd2 = lsd2 + imag;
                                        lsd = lsd + (float)lvarx1[n];
                                        ltop = ltop + (float)lvarx1[n] - (float)lvary1[n];
                                        ldsd = ldsd + (float)((lvarx1[n] - lvary1[n]) * (lvarx1[n] - lvary1[n]));
                                        n++;
                                    }
                                }

                                // RMSE of the window-averaged predictions against lab values for
                                // this subset.
                                float l2sd = (float)Math.Sqrt(ldsd / n);
                                // Stored at row i1−1 and a column mirrored as maxFactors−i2−1;
                                // e.g. with 10 max factors, i1=5 and i2=2 land in toplot[4, 7].
                                if (kk == sample_index) 
                                {
                                     toplot[i1 - 1, (int)mylMaxFactors.Value - i2 - 1] = l2sd;
                                }
                            }
                        }
                    }

                    Paint2DCorrelation(myNLOCALData2, toplot, (int)mylMaxFactors.Value - 1, 2.0, (double)(int)mylMaxFactors.Value);
                    // Outlines the cell at (StopFactor, StartFactor) with a transparent fill to
                    // mark the model's chosen factor range.
                    OxyPlot.Annotations.RectangleAnnotation a = new OxyPlot.Annotations.RectangleAnnotation()
                    {
                        MinimumX = tmpLOCAL.StopFactor - 0.5,
                        MaximumX = tmpLOCAL.StopFactor + 0.5,
                        MinimumY = tmpLOCAL.StartFactor - 0.5,
                        MaximumY = tmpLOCAL.StartFactor + 0.5,
                        StrokeThickness = 2,
                        Text = "",
                        Fill = OxyPlot.OxyColor.FromArgb(0, 0, 0, 0)
                    };
                    myNLOCALData2.Model.Annotations.Add(a);

                    myNewLOCALSubmodelData.AutoGenerateColumns = false;
                    myNewLOCALSubmodelData.ItemsSource = newLOCALModels.ElementAt(i).submodels;

                    // The model grid is re-bound to refresh its rows, and its selection is then
                    // restored from the index saved at the start.
                    myNewLOCALModelData.ItemsSource = null;
                    myNewLOCALModelData.AutoGenerateColumns = false;
                    myNewLOCALModelData.ItemsSource = newLOCALModels;
                    myNewLOCALModelData.SelectedIndex = PredictionModelIndex;

                    // If several submodels are flagged Selected, the last one ends up selected.
                    for (int bt = 0; bt < newLOCALModels.ElementAt(i).submodels.Count; bt++)
                    {
                        if (newLOCALModels.ElementAt(i).submodels[bt].Selected == true)
                        {
                            myNewLOCALSubmodelData.SelectedIndex = bt;
                        }
                    }

                    PaintLOCALValPlot(tt);

                    // Queued at ApplicationIdle so LOCALmark runs after the re-bound grids have
                    // finished layout.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(LOCALmark));
                }
                LOCALstat.Text = "Samples \nin model: " + myNewLOCALModelList.Items.Count.ToString();
            }
            catch (Exception tmpe)
            {
                // The message is captured in a local and not shown or logged.
                string tmps = tmpe.Message;
            }
        }

        /// <summary>
        /// Refreshes the submodel grid, passes its selected index to ScrollIntoView and forces a
        /// layout pass; it is queued from the int overload rather than called directly.
        /// </summary>
        private void LOCALmark()
        {
            myNewLOCALSubmodelData.Items.Refresh();
            myNewLOCALSubmodelData.ScrollIntoView(myNewLOCALSubmodelData.SelectedIndex);
            myNewLOCALSubmodelData.UpdateLayout();
        }

        /// <summary>
        /// Row click on the submodel grid. It maps the selected submodel's sample count, relative
        /// to the smallest submodel's count, onto the same 0–10 index and hands it to the
        /// parameterless overload through myllNoSamples.
        /// </summary>
        private void OnNewLOCALSubmodelMouseUp(object sender, RoutedEventArgs e)
        {
            int modelIndex = myNewLOCALModelData.SelectedIndex;
            int tmpratioi = 0;
            // The starting minimum here is 10,000, so if every submodel has more samples than
            // that, the ratio is computed against 10,000.
            int minS = 10000;

            for (int j = 0; j < newLOCALModels.ElementAt(modelIndex).submodels.Count; j++)
            {
                if (minS > newLOCALModels.ElementAt(modelIndex).submodels[j].NoSamples) minS = newLOCALModels.ElementAt(modelIndex).submodels[j].NoSamples;
            }

            // E.g. a submodel with 240 samples and a smallest one of 60 gives 4.0, index 4.
            float tmpratio = (float)newLOCALModels.ElementAt(modelIndex).submodels.ElementAt(myNewLOCALSubmodelData.SelectedIndex).NoSamples / (float)minS;
            if (Math.Abs(tmpratio - 1) < 0.1) tmpratioi = 0;
            else if (Math.Abs(tmpratio - 1.5) < 0.1) tmpratioi = 1;
            else if (Math.Abs(tmpratio - 2.0) < 0.1) tmpratioi = 2;
            else if (Math.Abs(tmpratio - 3.0) < 0.1) tmpratioi = 3;
            else if (Math.Abs(tmpratio - 4.0) < 0.1) tmpratioi = 4;
            else if (Math.Abs(tmpratio - 6.0) < 0.1) tmpratioi = 5;
            else if (Math.Abs(tmpratio - 8.0) < 0.1) tmpratioi = 6;
            else if (Math.Abs(tmpratio - 12.0) < 0.1) tmpratioi = 7;
            else if (Math.Abs(tmpratio - 16.0) < 0.1) tmpratioi = 8;
            else if (Math.Abs(tmpratio - 24.0) < 0.1) tmpratioi = 9;
            else if (Math.Abs(tmpratio - 32.0) < 0.1) tmpratioi = 10;

            // The slider value is set before the call, so the parameterless overload sees the new
            // subset index.
            myllNoSamples.Value = (double)tmpratioi;

            OnNewLOCALSubmodelMouseUp();
        }

    }
}
