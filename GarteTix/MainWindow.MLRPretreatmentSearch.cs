/*
 * Runs a grid search over spectral pre-treatment settings for MLR calibrations. It reads the
 * checked options into a flag grid, rejects empty choices, and starts a BackgroundWorker that
 * walks nested loops over scatter, derivative, gap and smooth, and optionally over a second
 * pre-treatment. For each fully checked combination the worker hands control to the UI thread
 * twice, using the shared script_wait flag as a handshake: first to set the input controls, then
 * to build models into newMLRModels. It keeps the lowest-Sec model for each model position plus a
 * text log per position. On completion it may auto-save every model and write a spreadsheet, then
 * writes a PDF report and shows the best models in the grid.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Collections.ObjectModel;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.ComponentModel;
using System.Data.SQLite;
using System.Resources;
using HelixToolkit.Wpf;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics.Statistics;
using MigraDocCore.DocumentObjectModel;
using Accord.IO;
using Accord.Statistics.Visualizations;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics.Kernels;
using Accord.Neuro;
using Accord.Neuro.Learning;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Annotations;
using OxyPlot.Wpf;
using OxyPlot.Legends;
using Path = System.IO.Path;
using LineSeries = OxyPlot.Series.LineSeries;
using RectangleAnnotation = OxyPlot.Annotations.RectangleAnnotation;
using RDotNet;
using Microsoft.Win32;

using ClosedXML.Excel;
using IronPython.Compiler;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using IronPython.Runtime;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Returns right after queuing the worker, so every result of the search arrives later, in
        /// the RunWorkerCompleted handler at the end of this method.
        /// </summary>
        private void OnNewMLRModelSearchStart ()
        {
            // i, j, k, l mirror the outer loop indices (scatter, derivative, gap, smooth) and m,
            // n, o, p those of the second pre-treatment. They are captured by both the worker and
            // the progress handler. The handler reads them to set the controls and may raise k and
            // o, which the worker copies back into its loop counters.
            int i, j, k, l;
            i = j = k = l = 0;
            int m, n, o, p;
            m = n = o = p = 0;
            BackgroundWorker bw;
            // bestModels holds, for each model position, the model with the lowest Sec seen over
            // all combinations; allmlrModels collects every model built, but only when keeping all
            // models is switched on.
            ObservableCollection<MLRModel> bestModels;
            // output gets one text block per model position. Each block gathers one tab-separated
            // line per tested combination and is printed under that model in the report.
            string[] output;
            bool test = false;
            bool rep = false;
            ObservableCollection<MLRModel> allmlrModels;
            int maxm, maxn, maxo, maxp;
            // Multiplies every gap and smooth width; it is raised to 2 below for finely sampled
            // spectra.
            int hiresfactor = 1;


            // Row 0 holds nine scatter options; rows 1 to 3 hold five derivative, gap and smooth
            // options each. Row 4 holds switches: [4,0] second pre-treatment, [4,1] keep all
            // models, [4,2] spreadsheet output, and [4,7] and [4,8] the two alternative derivative
            // kinds.
            bool[,] flags = new bool[5, 9];
            // IsChecked is a nullable bool, so only an explicit true sets a flag; an indeterminate
            // box counts as unchecked.
            if (mss00.IsChecked == true) flags[0, 0] = true; else flags[0, 0] = false;
            if (mss01.IsChecked == true) flags[0, 1] = true; else flags[0, 1] = false;
            if (mss02.IsChecked == true) flags[0, 2] = true; else flags[0, 2] = false;
            if (mss03.IsChecked == true) flags[0, 3] = true; else flags[0, 3] = false;
            if (mss04.IsChecked == true) flags[0, 4] = true; else flags[0, 4] = false;
            if (mss05.IsChecked == true) flags[0, 5] = true; else flags[0, 5] = false;
            if (mss06.IsChecked == true) flags[0, 6] = true; else flags[0, 6] = false;
            if (mss07.IsChecked == true) flags[0, 7] = true; else flags[0, 7] = false;
            if (mss08.IsChecked == true) flags[0, 8] = true; else flags[0, 8] = false;
            if (mss10.IsChecked == true) flags[1, 0] = true; else flags[1, 0] = false;
            if (mss11.IsChecked == true) flags[1, 1] = true; else flags[1, 1] = false;
            if (mss12.IsChecked == true) flags[1, 2] = true; else flags[1, 2] = false;
            if (mss13.IsChecked == true) flags[1, 3] = true; else flags[1, 3] = false;
            if (mss14.IsChecked == true) flags[1, 4] = true; else flags[1, 4] = false;
            if (mss20.IsChecked == true) flags[2, 0] = true; else flags[2, 0] = false;
            if (mss21.IsChecked == true) flags[2, 1] = true; else flags[2, 1] = false;
            if (mss22.IsChecked == true) flags[2, 2] = true; else flags[2, 2] = false;
            if (mss23.IsChecked == true) flags[2, 3] = true; else flags[2, 3] = false;
            if (mss24.IsChecked == true) flags[2, 4] = true; else flags[2, 4] = false;
            if (mss30.IsChecked == true) flags[3, 0] = true; else flags[3, 0] = false;
            if (mss31.IsChecked == true) flags[3, 1] = true; else flags[3, 1] = false;
            if (mss32.IsChecked == true) flags[3, 2] = true; else flags[3, 2] = false;
            if (mss33.IsChecked == true) flags[3, 3] = true; else flags[3, 3] = false;
            if (mss34.IsChecked == true) flags[3, 4] = true; else flags[3, 4] = false;

            // Each of the four search dimensions needs at least one option, otherwise the loops
            // would never find a fully checked combination and the search would build nothing.
            if (flags[0, 0] == false && flags[0, 1] == false && flags[0, 2] == false && flags[0, 3] == false && flags[0, 4] == false &&
                flags[0, 5] == false && flags[0, 6] == false && flags[0, 7] == false && flags[0, 8] == false)
            {
                OnWarning("At least one option for scatter correction has to be selected.");
                return;
            }
            if (flags[1, 0] == false && flags[1, 1] == false && flags[1, 2] == false && flags[1, 3] == false && flags[1, 4] == false)
            {
                OnWarning("At least one option for derivative has to be selected.");
                return;
            }
            // Any derivative above 0 requires some gap above 0. Gap 0 alone is accepted only when
            // derivative 0 is the sole derivative, because the progress handler never builds a
            // nonzero derivative with gap 0.
            if ((flags[1, 1] == true || flags[1, 2] == true || flags[1, 3] == true || flags[1, 4] == true) && (flags[2, 1] == false && flags[2, 2] == false && flags[2, 3] == false && flags[2, 4] == false))
            {
                OnWarning("At least one option for gap has to be selected in addition to '0'.");
                return;
            }
            if (flags[3, 0] == false && flags[3, 1] == false && flags[3, 2] == false && flags[3, 3] == false && flags[3, 4] == false)
            {
                OnWarning("At least one option for smooth has to be selected.");
                return;
            }

            myModelingStartBtn.Content = "Start";
            // The second pre-treatment switch is mirrored onto MLRSpectra2PretLbL, so that control
            // matches flags[4,0] when the models are built.
            if (mss100.IsChecked == true)
            {
                flags[4, 0] = true;
                MLRSpectra2PretLbL.IsChecked = true;
            }
            else
            {
                flags[4, 0] = false;
                MLRSpectra2PretLbL.IsChecked = false;
            }

            if (mss101.IsChecked == true)
            {
                flags[4, 1] = true;
            }
            else
            {
                flags[4, 1] = false;
            }

            if (mss102.IsChecked == true)
            {
                flags[4, 2] = true;
            }
            else
            {
                flags[4, 2] = false;
            }

            // Derivative kind and secondary smooth are reset to index 1 and value 1 before the
            // optional overrides. Because of the else-if, mss18 wins when both mss18 and mss19 are
            // checked.
            myMathSelectionGrid.Visibility = Visibility.Collapsed;
            myMLRDerivativeKind.SelectedIndex = 1;
            myMLR2DerivativeKind.SelectedIndex = 1;
            myMLRSmooth2.Value = 1;
            myMLR2Smooth2.Value = 1;
            if (mss18.IsChecked == true)
            {
                myMLRDerivativeKind.SelectedIndex = 2;
                myMLR2DerivativeKind.SelectedIndex = 2;
                flags[4, 7] = true;
            }
            else if (mss19.IsChecked == true)
            {
                myMLRDerivativeKind.SelectedIndex = 3;
                myMLR2DerivativeKind.SelectedIndex = 3;
                myMLRSmooth2.Value = 3;
                myMLR2Smooth2.Value = 3;
                flags[4, 8] = true;
            }

            // A spacing below 2 units per data point doubles all widths. Example: Sw 400, Ew 2500,
            // Nw 2101 gives 2100 / 2100 = 1, so hiresfactor is 2 and gaps become 10 to 40. Nw 1051
            // gives 2100 / 1050 = 2, so the factor stays 1.
            if ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) < 2) hiresfactor = 2;
            bestModels = new ObservableCollection<MLRModel>();
            allmlrModels = new ObservableCollection<MLRModel>();
            // All counters start at zero so the progress handler never sees values left from an
            // earlier run.
            i = j = k = l = m = n = o = p = 0;
            // Nine scatter, three derivative, five gap and five smooth indices. Derivative indices
            // 3 and 4 of flag row 1 are never visited, because maxn is 3.
            maxm = 9;
            maxn = 3;
            maxo = 5;
            maxp = 5;
            test = false;
            rep = false;
            // A selected index above 0 counts as a chosen test or repeatability set. Together
            // these two flags decide which error columns are logged and reported.
            if (MLRTFileList.SelectedIndex > 0) test = true;
            if (MLRRFileList.SelectedIndex > 0) rep = true;
            // stopped is a shared field that the worker checks before each combination. Clearing
            // it here lets a new search run after an earlier stop.
            stopped = false;
            output = null;

            // The bar counts only the outer grid: 9 * 3 * 5 * 5 = 675 steps, whatever is checked
            // and whether or not a second pre-treatment is searched.
            pb.Maximum = maxm * maxn * maxo * maxp;

            // Only progress reporting is enabled. Cancelling happens inside DoWork, which sets
            // Cancel itself when it sees stopped.
            bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += (sender, args1) =>
            {
                // Nesting order is scatter, derivative, gap, smooth. The gap counter d can be
                // advanced from the UI thread through k, see the copy back after the smooth loop.
                for (int a = 0; a < maxm; a++)
                {
                    i = a;
                    for (int b = 0; b < maxn; b++)
                    {
                        j = b;
                        for (int d = 0; d < maxo; d++)
                        {
                            k = d;
                            for (int e = 0; e < maxp; e++)
                            {
                                l = e;

                                // With a second pre-treatment, each outer combination is paired
                                // with every inner one. Only pairs with all eight flags set are
                                // built, so counts multiply: 2 chosen combinations outside and 3
                                // inside give 6 builds.
                                if (flags[4, 0] == true)
                                {
                                    for (int f = 0; f < maxm; f++)
                                    {
                                        // When f reaches 6 it is bumped to 7, so scatter index 6
                                        // is never used for the second pre-treatment; the loop's
                                        // own increment then goes on with 8.
                                        if (f == 6) f++;
                                        m = f;
                                        for (int ii = 0; ii < maxn; ii++)
                                        {
                                            n = ii;
                                            for (int jj = 0; jj < maxo; jj++)
                                            {
                                                o = jj;
                                                for (int kk = 0; kk < maxp; kk++)
                                                {
                                                    p = kk;
                                                    if (flags[0, a] == true && flags[1, b] == true && flags[2, d] == true && flags[3, e] == true && flags[0, f] == true && flags[1, ii] == true && flags[2, jj] == true && flags[3, kk] == true)
                                                    {
                                                        // Before each build the worker honours a stop
                                                        // request by marking the run cancelled and leaving
                                                        // DoWork, which sends the completed handler down its
                                                        // reset path.
                                                        if (stopped == true)
                                                        {
                                                            args1.Cancel = true;
                                                            return;
                                                        }
                                                        // First handshake: script_wait is set before
                                                        // reporting, and the worker polls every 100 ms until
                                                        // the handler's negative branch clears it after
                                                        // copying the indices into the controls.
                                                        script_wait = true;
                                                        bw.ReportProgress(-1);
                                                        while (script_wait == true)
                                                        {
                                                            System.Threading.Thread.Sleep(100);
                                                        }
                                                        // Second handshake: ReportProgress(0) makes the UI
                                                        // thread call OnNewMLRModelStart. The worker then
                                                        // polls every two seconds until script_wait turns
                                                        // false again; the handler's 0 branch does not clear
                                                        // it itself.
                                                        script_wait = true;
                                                        bw.ReportProgress(0);
                                                        while (script_wait == true)
                                                        {
                                                            System.Threading.Thread.Sleep(2000);
                                                        }

                                                        // The first build fixes how many model positions
                                                        // there are and sizes output to match. Later builds
                                                        // are compared position by position, which needs
                                                        // newMLRModels in the same order and with at least
                                                        // as many entries.
                                                        if (bestModels.Count == 0)
                                                        {
                                                            output = new string[newMLRModels.Count()];
                                                            for (int t = 0; t < newMLRModels.Count(); t++)
                                                            {
                                                                bestModels.Add(newMLRModels[t]);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            for (int x = 0; x < bestModels.Count(); x++)
                                                            {
                                                                // Only a strictly lower Sec replaces the best model,
                                                                // so on a tie the earlier combination stays.
                                                                // Example: best 0.412, new 0.398, so the new model
                                                                // takes that position.
                                                                if (newMLRModels[x].Sec < bestModels[x].Sec) bestModels[x] = newMLRModels[x];
                                                            }
                                                        }
                                                        // Each logged line shows the new model's values and
                                                        // then the running best. Columns: test and
                                                        // repeatability give SEC, RMSEP and REP; test only
                                                        // gives SEC and RMSEP; repeatability only gives SEC
                                                        // and REP; neither gives SEC alone. Values are
                                                        // rounded to three decimals.
                                                        for (int s = 0; s < bestModels.Count(); s++)
                                                        {
                                                            if (test == true && rep == true)
                                                            {
                                                                // Newlines in the descriptions become " / " so that
                                                                // each combination stays on one tab-separated line,
                                                                // and the "ISI: " prefix is stripped from the
                                                                // derivative text.
                                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc.Replace("\n", " / ") + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "").Replace("\n", " / ") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rmsep, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rep, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Rmsep, 3).ToString() + "\t" + Math.Round(bestModels[s].Rep, 3).ToString() + "\n";
                                                            }
                                                            else if (test == true)
                                                            {
                                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc.Replace("\n", " / ") + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "").Replace("\n", " / ") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rmsep, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Rmsep, 3).ToString() + "\n";
                                                            }
                                                            else if (rep == true)
                                                            {
                                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc.Replace("\n", " / ") + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "").Replace("\n", " / ") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rep, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Rep, 3).ToString() + "\n";
                                                            }
                                                            else
                                                            {
                                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc.Replace("\n", " / ") + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "").Replace("\n", " / ") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\n";
                                                            }
                                                        }
                                                        // When all models are kept, every model of this
                                                        // build is added, not only the best, for the
                                                        // auto-save and the spreadsheet.
                                                        if (flags[4, 1] == true)
                                                        {
                                                            for (int s = 0; s < newMLRModels.Count(); s++)
                                                            {
                                                                allmlrModels.Add(newMLRModels[s]);
                                                            }
                                                        }
                                                    }
                                                }
                                                // The handler may have set o to 4 for derivative 0,
                                                // or raised it from 0 to 1 for other derivatives.
                                                // Copying it back makes the inner gap loop skip the
                                                // remaining gaps after derivative 0 and not repeat
                                                // gap index 1.
                                                jj = o;
                                            }
                                        }
                                    }
                                }
                                else
                                {

                                    // Single pre-treatment path: the same stop check, two
                                    // handshakes, best-model update and logging as above, gated on
                                    // the four outer flags only.
                                    if (flags[0, a] == true && flags[1, b] == true && flags[2, d] == true && flags[3, e] == true)
                                    {
                                        if (stopped == true)
                                        {
                                            args1.Cancel = true;
                                            return;
                                        }
                                        script_wait = true;
                                        bw.ReportProgress(-1);
                                        while (script_wait == true)
                                        {
                                            System.Threading.Thread.Sleep(100);
                                        }
                                        script_wait = true;
                                        bw.ReportProgress(0);
                                        while (script_wait == true)
                                        {
                                            System.Threading.Thread.Sleep(2000);
                                        }

                                        if (bestModels.Count == 0)
                                        {
                                            output = new string[newMLRModels.Count()];
                                            for (int s = 0; s < newMLRModels.Count(); s++)
                                            {
                                                bestModels.Add(newMLRModels[s]);
                                            }
                                        }
                                        else
                                        {
                                            for (int s = 0; s < bestModels.Count(); s++)
                                            {
                                                if (newMLRModels[s].Sec < bestModels[s].Sec) bestModels[s] = newMLRModels[s];
                                            }
                                        }
                                        for (int s = 0; s < bestModels.Count(); s++)
                                        {
                                            if (test == true && rep == true)
                                            {
                                                // Unlike the two-treatment path, the descriptions
                                                // keep their newlines here; only the "ISI: " prefix
                                                // is removed.
                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rmsep, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rep, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Rmsep, 3).ToString() + "\t" + Math.Round(bestModels[s].Rep, 3).ToString() + "\n";
                                            }
                                            else if (test == true)
                                            {
                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rmsep, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Rmsep, 3).ToString() + "\n";
                                            }
                                            else if (rep == true)
                                            {
                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rep, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Rep, 3).ToString() + "\n";
                                            }
                                            else
                                            {
                                                output[s] += newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc + "\t" + newMLRModels[s].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(bestModels[s].Sec, 3).ToString() + "\n";
                                            }
                                        }
                                        // As above, every model of the build is kept when
                                        // flags[4,1] is set.
                                        if (flags[4, 1] == true)
                                        {
                                            for (int s = 0; s < newMLRModels.Count(); s++)
                                            {
                                                allmlrModels.Add(newMLRModels[s]);
                                            }
                                        }
                                    }
                                }

                            }
                            // Traces: with j = 0 the handler set k to 4, so d becomes 4, then 5,
                            // and the gap loop ends after one pass with gap 0. With j = 1 and d =
                            // 0 the handler set k to 1, so the loop resumes at d = 2. If nothing
                            // was built, k still equals d.
                            d = k;
                        }
                    }
                }
            };
            // ProgressChanged runs on the UI thread, because the worker was started from it. A
            // negative value sets the controls; 0 builds the models.
            bw.ProgressChanged += (sender, args) =>
            {
                int s = args.ProgressPercentage;

                // Example: i = 2, j = 1, k = 3, l = 4 gives 2*75 + 1*25 + 3*5 + 4 + 1 = 195 of
                // 675, about 29 % on the taskbar.
                pb.Value = i * maxn * maxo * maxp + j * maxo * maxp + k * maxp + l + 1;
                this.TaskbarItemInfo.ProgressValue = (double)(i * maxn * maxo * maxp + j * maxo * maxp + k * maxp + l + 1) / (maxm * maxn * maxo * maxp);
                if (s < 0)
                {
                    // The control values come from the indices. Derivative 0 gets gap 0 and forces
                    // k to 4 to end the gap loop; a nonzero derivative met at k = 0 is moved to k
                    // = 1. The gap is then 5 * hiresfactor * k, e.g. k = 3 and factor 2 give 30.
                    myMLRScatterCorrection.SelectedIndex = i;
                    myMLRDerivative.Value = j;
                    if (j == 0)
                    {
                        myMLRGap.Value = 0;
                        k = 4;
                    }
                    else if (j > 0 && k == 0)
                    {
                        k++;
                        myMLRGap.Value = 5 * hiresfactor * k;
                    }
                    else myMLRGap.Value = 5 * hiresfactor * k;
                    // Example: l = 2 with hiresfactor 2 gives smooth 20; l = 0 gives no smoothing
                    // width.
                    myMLRSmooth.Value = 5 * hiresfactor * l;
                    // The secondary smooth is 1 with the default derivative kind, 3 with the third
                    // kind and 0 with the second kind.
                    if (flags[4, 7] == false && flags[4, 8] == false) myMLRSmooth2.Value = 1;
                    else if (flags[4, 8] == true) myMLRSmooth2.Value = 3;
                    else myMLRSmooth2.Value = 0;

                    // The second pre-treatment controls follow the same rules from m, n, o, p, and
                    // o steers the worker's inner gap loop just as k steers the outer one.
                    if (flags[4, 0] == true)
                    {
                        myMLR2ScatterCorrection.SelectedIndex = m;
                        myMLR2Derivative.Value = n;
                        if (n == 0)
                        {
                            myMLR2Gap.Value = 0;
                            o = 4;
                        }
                        else if (n > 0 && o == 0)
                        {
                            o++;
                            myMLR2Gap.Value = 5 * hiresfactor * o;
                        }
                        else myMLR2Gap.Value = 5 * hiresfactor * o;
                        myMLR2Smooth.Value = 5 * hiresfactor * p;
                        if (flags[4, 7] == false && flags[4, 8] == false) myMLR2Smooth2.Value = 1;
                        else if (flags[4, 8] == true) myMLR2Smooth2.Value = 3;
                        else myMLR2Smooth2.Value = 0;
                    }
                    // Outside expert mode the number of terms is capped at a tenth of the sample
                    // count. Example: 85 samples give 8.5, cast to 8, so a setting of 10 becomes 8
                    // and a setting of 5 stays.
                    if (EXPERT == false) myMLRFactors.Value = (int)Math.Min(aktiveserie.Ns / 10.0, (double)myMLRFactors.Value);

                    // Clearing the flag releases the worker's 100 ms wait, so it must follow every
                    // control update. The worker then immediately asks for the build that reads
                    // these controls.
                    script_wait = false;
                }
                else if (s == 0) OnNewMLRModelStart(false, true);
            };
            // Runs on the UI thread after the loops end or after a cancel. Clearing script_wait
            // leaves no pending wait for a following run.
            bw.RunWorkerCompleted += (sender, args1) =>
            {
                script_wait = false;
                // On cancel the output views are hidden, the input views shown again, and
                // newMLRModels emptied, so no partial search result stays on screen.
                if (args1.Cancelled == true)
                {
                    this.myRunningOutputLeft.Visibility = Visibility.Collapsed;
                    this.RunningOutputGrid.Visibility = Visibility.Collapsed;
                    this.myNewMLRModelData.ItemsSource = null;
                    this.myNewMLRModelData.Items.Clear();
                    this.myNewMLRModelData.Items.Refresh();
                    myNewMLRModelGrid.Visibility = Visibility.Collapsed;
                    myModelOutputLeft.Visibility = Visibility.Collapsed;
                    myNewMLRModelInputGrid.Visibility = Visibility.Visible;
                    myModelingLeft.Visibility = Visibility.Visible;
                    newMLRModels = new ObservableCollection<MLRModel>();
                }
                // The progress bar and taskbar are reset on both paths.
                this.TaskbarItemInfo.ProgressValue = 0;
                pb.Maximum = 0;
                pb.Value = 0;
                // A cancelled run stops here, with nothing saved, no spreadsheet and no report.
                if (args1.Cancelled == true) return;
                ClearScreen();
                myNewMLRModelGrid.Visibility = Visibility.Visible;
                myModelOutputLeft.Visibility = Visibility.Visible;
                myNewMLRModelData.Visibility = Visibility.Visible;
                myNewOptionsBtn.Visibility = Visibility.Visible;

                // One timestamp is shared by the group label, the keys, the file names and the
                // report date, so they all match.
                DateTime date = DateTime.Now;
                string datestring;

                // Auto-save needs flags[4,1]. The spreadsheet is nested inside this branch, so it
                // needs both flags[4,1] and flags[4,2].
                if (flags[4, 1] == true)
                {
                    // temp_key is a deep copy, so filling its slots leaves key unchanged. Slots 0
                    // and 1 take the owner names split on '.', slot 2 a timestamp, slot 3 the
                    // sample count and slot 4 the rounded mean.
                    string[] temp_key = Serializer.DeepClone(key);
                    string[] names = null;
                    // A failing decryption is swallowed and names stays null.
                    try
                    {
                        names = Encryption.SimpleDecrypt(project.Owner, auth, auth, 0).Split('.');
                    }
                    catch
                    {

                    }
                    // Models are saved when the owner decrypts or project.defaults is not empty.
                    // Otherwise nothing is added to the project and no history entry is written.
                    if (names != null || project.defaults.Count != 0)
                    {
                        // With no decrypted names, or two empty ones, both name slots are blanked.
                        if (names == null || (names[0] == "" && names[1] == ""))
                        {
                            temp_key[0] = "";
                            temp_key[1] = "";
                        }
                        else
                        {
                            temp_key[0] = names[0];
                            temp_key[1] = names[1];
                        }
                        for (int s = 0; s < allmlrModels.Count; s++)
                        {
                            // Every auto-saved model in this run gets the same group label built
                            // from the shared timestamp.
                            allmlrModels[s].Group = "Auto-save " + date.ToString("yyyy-MM-dd HH:mm");
                            // Slot 2 holds the run time moved 20 years ahead, in yyyyMMdd-HHmmss
                            // form.
                            temp_key[2] = string.Format("{0:yyyyMMdd-HHmmss}", date.AddYears(20));
                            temp_key[3] = allmlrModels.ElementAt(s).Ns.ToString() ?? "";
                            temp_key[4] = allmlrModels.ElementAt(s).Mean.ToString("#0") ?? "";
                            // key and Owner receive the same encrypted string: the five slots
                            // joined with '.'.
                            allmlrModels.ElementAt(s).key = Encryption.SimpleEncrypt(string.Join(".", temp_key), crypt, crypt, null);
                            allmlrModels.ElementAt(s).Owner = Encryption.SimpleEncrypt(string.Join(".", temp_key), crypt, crypt, null);
                            // The models are added to the project's MLR list, which the project
                            // view at 477 is made visible for.
                            mlrmodels.Add(allmlrModels[s]);
                        }
                        // One history entry covers the whole batch and names the source set.
                        Message msg = new Message("", "several", aktiveserie.Name, "created new MLR models from " + aktiveserie.Name + " (search for optimized math pre-treatment, Auto-Save)", key[0] + "." + key[1], System.Environment.UserName);
                        history.Add(msg);
                        myProjectMLRs.Visibility = Visibility.Visible;
                        myProjectTB3c.Visibility = Visibility.Visible;
                        // A NaN height lets the project grid size itself to its content.
                        myProjectData3c.Height = double.NaN;
                    }

                    if (flags[4, 2] == true)
                    {
                        // The spreadsheet is written to pathname, named after the set and the run
                        // time.
                        XLSXfilename = pathname + "\\MLR_detailed_output_" + aktiveserie.Name + "_" + date.ToString("yyyyMMdd-HHmm}") + ".xlsx";
                        FileInfo fi = new FileInfo(XLSXfilename);
                        XLWorkbook wb = new XLWorkbook();
                        IXLWorksheet ws = wb.Worksheets.Add("Summary");

                        // Layout: set names in rows 3 and 4, headers in rows 8 and 9, one model
                        // per row from row 10.
                        ws.Cell(3, 2).Value = "Database set";
                        ws.Cell(3, 4).Value = "Test set";
                        ws.Cell(4, 2).Value = aktiveserie.Name;
                        // The test set is found by name; the last matching series wins, and no
                        // match leaves the cell empty.
                        if (MLRTFileList.SelectedIndex > 0)
                        {
                            int index = -1;
                            for (int serieIndex = 0; serieIndex < series.Count; serieIndex++)
                            {
                                if (series.ElementAt(serieIndex).Name == MLRTFileList.SelectedItem.ToString()) index = serieIndex;
                            }
                            if (index > -1)
                            {
                                ws.Cell(4, 4).Value = series[index].Name;
                            }
                        }

                        // Column 7 receives SubType without a header, columns 8 and 15 to 17 stay
                        // empty, and the second pre-treatment occupies columns 18 to 23.
                        ws.Cell(9, 1).Value = "Name";
                        ws.Cell(9, 2).Value = "RMSEC";
                        ws.Cell(9, 3).Value = "R2c";
                        ws.Cell(9, 4).Value = "RMSEP";
                        ws.Cell(9, 5).Value = "R2v";
                        ws.Cell(9, 6).Value = "Terms";
                        ws.Cell(8, 9).Value = "Math pre-treatment";
                        ws.Cell(9, 9).Value = "Scatter";
                        ws.Cell(9, 10).Value = "Kind der";
                        ws.Cell(9, 11).Value = "Derivative";
                        ws.Cell(9, 12).Value = "Gap";
                        ws.Cell(9, 13).Value = "Smooth";
                        ws.Cell(9, 14).Value = "Smooth";

                        ws.Cell(8, 18).Value = "2. Math pre-treatment";
                        ws.Cell(9, 18).Value = "Scatter";
                        ws.Cell(9, 19).Value = "Kind der";
                        ws.Cell(9, 20).Value = "Derivative";
                        ws.Cell(9, 21).Value = "Gap";
                        ws.Cell(9, 22).Value = "Smooth";
                        ws.Cell(9, 23).Value = "Smooth2";

                        // Row 10 + s holds model s. Errors get three decimals and the R2 values
                        // two.
                        for (int s = 0; s < allmlrModels.Count(); s++)
                        {
                            ws.Cell(10 + s, 1).Value = allmlrModels[s].Name;
                            ws.Cell(10 + s, 2).Value = allmlrModels[s].Sec;
                            ws.Cell(10 + s, 2).Style.NumberFormat.Format = "0.000";
                            ws.Cell(10 + s, 3).Value = allmlrModels[s].R2c;
                            ws.Cell(10 + s, 3).Style.NumberFormat.Format = "0.00";
                            ws.Cell(10 + s, 4).Value = allmlrModels[s].Rmsep;
                            ws.Cell(10 + s, 4).Style.NumberFormat.Format = "0.000";
                            ws.Cell(10 + s, 5).Value = allmlrModels[s].R2v;
                            ws.Cell(10 + s, 5).Style.NumberFormat.Format = "0.00";
                            ws.Cell(10 + s, 6).Value = allmlrModels[s].Factor;
                            ws.Cell(10 + s, 7).Value = allmlrModels[s].SubType;
                            string pretreatmentName = "";
                            // The scatter code becomes a label; any code outside 1 to 8, including
                            // 0, leaves the cell empty.
                            if (allmlrModels[s].Scatter == 1) pretreatmentName = "SNV detrend";
                            else if (allmlrModels[s].Scatter == 1) pretreatmentName = "SNV detrend";
                            else if (allmlrModels[s].Scatter == 2) pretreatmentName = "SNV";
                            else if (allmlrModels[s].Scatter == 3) pretreatmentName = "detrend";
                            else if (allmlrModels[s].Scatter == 4) pretreatmentName = "MSC";
                            else if (allmlrModels[s].Scatter == 5) pretreatmentName = "EMSC";
                            else if (allmlrModels[s].Scatter == 6) pretreatmentName = "Continuum removal";
                            else if (allmlrModels[s].Scatter == 7) pretreatmentName = "Normalize";
                            else if (allmlrModels[s].Scatter == 8) pretreatmentName = "Auto-scale";
                            ws.Cell(10 + s, 9).Value = pretreatmentName;

                            pretreatmentName = "";
                            // Der[0] 1 gives "ISI" and 2 gives "SG", any other code leaves the
                            // cell empty. Der[1] to Der[4] go unformatted into columns 11 to 14.
                            if (allmlrModels[s].Der[0] == 1) pretreatmentName = "ISI";
                            else if (allmlrModels[s].Der[0] == 1) pretreatmentName = "Norris";
                            else if (allmlrModels[s].Der[0] == 2) pretreatmentName = "SG";
                            ws.Cell(10 + s, 10).Value = pretreatmentName;
                            ws.Cell(10 + s, 11).Value = allmlrModels[s].Der[1];
                            ws.Cell(10 + s, 12).Value = allmlrModels[s].Der[2];
                            ws.Cell(10 + s, 13).Value = allmlrModels[s].Der[3];
                            ws.Cell(10 + s, 14).Value = allmlrModels[s].Der[4];

                            pretreatmentName = "";
                            // Same mapping for the second pre-treatment, written to columns 18 to
                            // 23.
                            if (allmlrModels[s].Scatter2 == 1) pretreatmentName = "SNV detrend";
                            else if (allmlrModels[s].Scatter2 == 1) pretreatmentName = "SNV detrend";
                            else if (allmlrModels[s].Scatter2 == 2) pretreatmentName = "SNV";
                            else if (allmlrModels[s].Scatter2 == 3) pretreatmentName = "detrend";
                            else if (allmlrModels[s].Scatter2 == 4) pretreatmentName = "MSC";
                            else if (allmlrModels[s].Scatter2 == 5) pretreatmentName = "EMSC";
                            else if (allmlrModels[s].Scatter2 == 6) pretreatmentName = "Continuum removal";
                            else if (allmlrModels[s].Scatter2 == 7) pretreatmentName = "Normalize";
                            else if (allmlrModels[s].Scatter2 == 8) pretreatmentName = "Auto-scale";
                            ws.Cell(10 + s, 18).Value = pretreatmentName;

                            pretreatmentName = "";
                            if (allmlrModels[s].Der2[0] == 1) pretreatmentName = "ISI";
                            else if (allmlrModels[s].Der2[0] == 1) pretreatmentName = "Norris";
                            else if (allmlrModels[s].Der2[0] == 2) pretreatmentName = "SG";
                            ws.Cell(10 + s, 19).Value = pretreatmentName;
                            ws.Cell(10 + s, 20).Value = allmlrModels[s].Der2[1];
                            ws.Cell(10 + s, 21).Value = allmlrModels[s].Der2[2];
                            ws.Cell(10 + s, 22).Value = allmlrModels[s].Der2[3];
                            ws.Cell(10 + s, 23).Value = allmlrModels[s].Der2[4];

                        }
                        // The busy message stays up while the workbook is saved and closes
                        // afterwards.
                        HourGlassMessageBox box = new HourGlassMessageBox("Saving detailed output file: " + XLSXfilename, "Please wait");
                        wb.SaveAs(XLSXfilename);
                        box.Close();
                    }
                }

                // Only the best models per position become newMLRModels, so the grid and the
                // report show them. allmlrModels is used only for saving and the spreadsheet.
                newMLRModels = bestModels;
                doc = new Documentation();
                docu = doc.CreateDocument();
                doc.WriteToDocument(docu, "Calibration Development Report - MLR", 0);
                // The report opens with the calibration set's sample count and wavelength range,
                // then the test and repeatability sets when chosen.
                doc.WriteToDocument(docu, "\n\nCalibration set: \n" + aktiveserie.Name, false);
                doc.WriteToDocument(docu, "Sample set's data: ", false);
                doc.WriteToDocument(docu, "\tNo. of samples: \t" + aktiveserie.Ns.ToString(), false);
                doc.WriteToDocument(docu, "\tWavelength range: \t" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + " " + aktiveserie.xUnit + ", " + aktiveserie.Nw.ToString() + " dp", false);
                if (test == true)
                {
                    doc.WriteToDocument(docu, "Test set: \t" + (MLRTFileList.SelectedItem as string), false);
                }
                if (rep == true) doc.WriteToDocument(docu, "Repeatability set: \t" + (MLRRFileList.SelectedItem as string), false);
                doc.WriteToDocument(docu, "\n\nOptions' setting: ", false);
                datestring = "";

                doc.WriteToDocument(docu, "\tSearch for best math treatment", false);
                doc.WriteToDocument(docu, "\tDerivative:\t ISI style", false);
                doc.WriteToDocument(docu, "\tSkip, use every ith datapoint: \t" + rf.ToString(), false);

                doc.WriteToDocument(docu, "MLR: ", false);
                datestring = "";
                // The method index becomes its label; index 6 and any index above 7 leave it
                // empty.
                if (myMLRMethod.SelectedIndex == 0) datestring = "Manually";
                else if (myMLRMethod.SelectedIndex == 1) datestring = "Step-up";
                else if (myMLRMethod.SelectedIndex == 2) datestring = "Forward";
                else if (myMLRMethod.SelectedIndex == 3) datestring = "Stepwise";
                else if (myMLRMethod.SelectedIndex == 4) datestring = "Backwards";
                else if (myMLRMethod.SelectedIndex == 5) datestring = "Norris regression";
                else if (myMLRMethod.SelectedIndex == 7) datestring = "Best triplet";
                doc.WriteToDocument(docu, "\tMethod: \t" + datestring, false);
                float rfac = 0;
                // When the selected value does not parse, rfac stays 0.
                float.TryParse(myMLRRFactor.SelectedValue.ToString().Trim(), out rfac);
                float rfac2 = rfac;
                double swll = (double)myMLRswll.Value;
                double swlu = (double)myMLRswlu.Value;
                double swell = (double)myMLRswell.Value;
                double swelu = (double)myMLRswelu.Value;
                double swe2ll = (double)myMLRswe2ll.Value;
                double swe2lu = (double)myMLRswe2lu.Value;
                doc.WriteToDocument(docu, "\tmax no of terms: \t" + ((int)myMLRFactors.Value).ToString(), false);
                doc.WriteToDocument(docu, "\tmin F value: \t" + ((double)myMLRFvalue.Value).ToString(), false);
                doc.WriteToDocument(docu, "\nOutlier runs: \t" + ((int)myMLROutl.Value).ToString() + " (T limit: " + ((double)myMLRTOutl.Value).ToString() + ")", false);
                doc.WriteToDocument(docu, "\nWavelength range used: \t" + Math.Round(swll, 1).ToString() + " - " + Math.Round(swlu, 1).ToString() + " " + aktiveserie.xUnit, false);
                // An excluded range is printed only when its lower and upper bounds differ.
                if ((swell - swelu) != 0) doc.WriteToDocument(docu, "Wavelength range excluded: \t" + Math.Round(swell, 1).ToString() + " - " + Math.Round(swelu, 1).ToString() + " " + aktiveserie.xUnit, false);
                if ((swe2ll - swe2lu) != 0) doc.WriteToDocument(docu, "Wavelength range excluded: \t" + Math.Round(swe2ll, 1).ToString() + " - " + Math.Round(swe2lu, 1).ToString() + " " + aktiveserie.xUnit, false);

                // Three summary tables follow, all in newMLRModels order: UIDs, sample statistics,
                // then errors per model.
                doc.WriteToDocument(docu, "\n\nPos.\tname\t\tUID\n", false);
                for (int s = 0; s < newMLRModels.Count(); s++)
                {
                    doc.WriteToDocument(docu, (s + 1).ToString() + "\t" + newMLRModels[s].Name + "\t\t" + newMLRModels[s].UID, false);
                }

                doc.WriteToDocument(docu, "\n\nPos.\tname\tn\tMean\tmin\tmax\tSD\n", false);
                for (int s = 0; s < newMLRModels.Count(); s++)
                {
                    doc.WriteToDocument(docu, (s + 1).ToString() + "\t" + newMLRModels[s].Name + "\t" + newMLRModels[s].Ns.ToString() + "\t" + Math.Round((double)newMLRModels[s].Mean, 3).ToString() + "\t" + Math.Round((double)newMLRModels[s].Min, 3).ToString() + "\t" + Math.Round((double)newMLRModels[s].Max, 3).ToString() + "\t" + Math.Round((double)newMLRModels[s].Sd, 3).ToString(), false);
                }


                // With a test set the error table adds RMSEP and SEP columns.
                if (test == true) doc.WriteToDocument(docu, "\n\nPos.\tname\tScatter\tDerivative\tSEC\tRSQ\tRMSEP\tSEP\n", false);
                else doc.WriteToDocument(docu, "\n\nPos.\tname\tScatter\tDerivative\tSEC\tRSQ\n", false);
                for (int s = 0; s < newMLRModels.Count(); s++)
                {
                    if (test == true) doc.WriteToDocument(docu, (s + 1).ToString() + "\t" + newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc + "\t" + newMLRModels[s].Derivative + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].R2c, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Rmsep, 3).ToString() + "\t" + Math.Round(newMLRModels[s].Sep, 3).ToString(), false);
                    else doc.WriteToDocument(docu, (s + 1).ToString() + "\t" + newMLRModels[s].Name + "\t" + newMLRModels[s].ScatterDesc + "\t" + newMLRModels[s].Derivative + "\t" + Math.Round(newMLRModels[s].Sec, 3).ToString() + "\t" + Math.Round(newMLRModels[s].R2c, 3).ToString(), false);

                }
                // Each model gets a section with b0 and its coefficients. Plain terms print value,
                // data point, wavelength and F; nrterms print factor, value, numerator and
                // denominator positions and their maths.
                for (int s = 0; s < newMLRModels.Count(); s++)
                {
                    doc.WriteToDocument(docu, (s + 1).ToString() + ". " + newMLRModels[s].Name, true);
                    if (newMLRModels[s].terms.Count() > 0)
                        doc.WriteToDocument(docu, "\tB value\tDp\tWL\tF value", false);
                    else if (newMLRModels[s].nrterms.Count() > 0)
                    {
                        doc.WriteToDocument(docu, "\tFac\tB value\tDp\tWL (Nom.)", false);
                        doc.WriteToDocument(docu, "\t\t\tDp\tWL (Denom.)", false);
                        doc.WriteToDocument(docu, "\t\t\tMath\t (Nom.)", false);
                        doc.WriteToDocument(docu, "\t\t\tMath\t (Denom.)", false);
                    }
                    doc.WriteToDocument(docu, "b0\t" + newMLRModels[s].B0.ToString(), false);
                    for (int termIndex = 0; termIndex < newMLRModels[s].terms.Count(); termIndex++)
                    {
                        doc.WriteToDocument(docu, "b" + (termIndex + 1).ToString() + "\t" + newMLRModels[s].terms[termIndex].B.ToString() + "\t" + newMLRModels[s].terms[termIndex].Dp.ToString() + "\t" + newMLRModels[s].terms[termIndex].Wl.ToString() + "\t" + newMLRModels[s].terms[termIndex].F.ToString(), false);
                    }
                    for (int termIndex = 0; termIndex < newMLRModels[s].nrterms.Count(); termIndex++)
                    {
                        doc.WriteToDocument(docu, "b" + (termIndex + 1).ToString() + "\t" + newMLRModels[s].nrterms[termIndex].Fac.ToString() + "\t" + newMLRModels[s].nrterms[termIndex].B.ToString() + "\t" + newMLRModels[s].nrterms[termIndex].NomDp.ToString() + "\t" + newMLRModels[s].nrterms[termIndex].NomWl.ToString(), false);
                        doc.WriteToDocument(docu, "\t\t\t" + newMLRModels[s].nrterms[termIndex].DenomDp.ToString() + "\t" + newMLRModels[s].nrterms[termIndex].DenomWl.ToString(), false);
                        doc.WriteToDocument(docu, "\t\t\t" + newMLRModels[s].nrterms[termIndex].NomDer.ToString() + "," + newMLRModels[s].nrterms[termIndex].NomGap.ToString() + "," + newMLRModels[s].nrterms[termIndex].NomSmooth.ToString(), false);
                        doc.WriteToDocument(docu, "\t\t\t" + newMLRModels[s].nrterms[termIndex].DenomDer.ToString() + "," + newMLRModels[s].nrterms[termIndex].DenomGap.ToString() + "," + newMLRModels[s].nrterms[termIndex].DenomSmooth.ToString(), false);
                    }
                    // output[s] is appended under model s. Its header matches the columns logged
                    // during the search, as test and rep do not change during the run.
                    if (test == true && rep == true)
                        doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tRMSEP\tSD REP\tOpt. SEC\tOpt. RMSEP\tOpt. SD Rep\n" + output[s], true);
                    else if (test == true)
                        doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tRMSEP\tOpt. SEC\tOpt. RMSEP\n" + output[s], true);
                    else if (rep == true)
                        doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tSD REP\tOpt. SEC\tOpt. SD Rep\n" + output[s], true);
                    else
                        doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tOpt. SEC\n" + output[s], true);
                }

                doc.WriteToDocument(docu, "\n\nDate: " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", date), false);
                // The PDF goes to pathname, named after the set and the run time to the second.
                doc.CloseDocument(docu, pathname + "\\MLR_" + aktiveserie.Name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", date) + ".pdf");


                // Columns 13 to 15 belong to the test set and 16 to repeatability. All four are
                // shown, then collapsed when no file is selected in the matching list.
                myNewMLRModelData.AutoGenerateColumns = false;
                myNewMLRModelData.ItemsSource = newMLRModels;
                myNewMLRModelData.Columns[13].Visibility = Visibility.Visible;
                myNewMLRModelData.Columns[14].Visibility = Visibility.Visible;
                myNewMLRModelData.Columns[15].Visibility = Visibility.Visible;
                myNewMLRModelData.Columns[16].Visibility = Visibility.Visible;

                if (MLRTFileList.SelectedIndex < 0)
                {
                    myNewMLRModelData.Columns[13].Visibility = Visibility.Collapsed;
                    myNewMLRModelData.Columns[14].Visibility = Visibility.Collapsed;
                    myNewMLRModelData.Columns[15].Visibility = Visibility.Collapsed;
                }
                if (MLRRFileList.SelectedIndex < 0) myNewMLRModelData.Columns[16].Visibility = Visibility.Collapsed;

                // A stop that came after the last combination still reaches this point. The
                // results are then discarded and the view goes back.
                if (stopped == true)
                {
                    newMLRModels = new ObservableCollection<MLRModel>();
                    OnNewMLRModelBack(null, null);
                }
                else
                {
                    // Otherwise the back button is enabled and OnNewMLRModelMouseUp is called.
                    myNewBackBtn.IsEnabled = true;
                    OnNewMLRModelMouseUp();
                }
                // The MLRrowDT row details template appears only for the selected row.
                DataTemplate t = (DataTemplate)this.Resources["MLRrowDT"];
                myNewMLRModelData.RowDetailsTemplate = t;
                myNewMLRModelData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            };

            // The search runs on a pool thread from here; this method returns at once, and the
            // handlers above do the rest.
            bw.RunWorkerAsync();
        }
    }
}
