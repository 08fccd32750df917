/*
 * Runs a grid search over spectral pre-treatment settings for PLS calibration models and keeps,
 * for each model position, the model with the lowest error. The click handler first reads the
 * checkbox grid into a flag table and validates it. It then starts a BackgroundWorker that walks
 * every scatter, derivative, gap and smooth index, optionally crossed with a second pre-treatment
 * grid. For each allowed combination the worker hands control to the UI thread through
 * ReportProgress and blocks on the shared script_wait flag while the UI sets the controls and
 * starts a model run. When the worker finishes, the UI thread can auto-save every model and an
 * XLSX sheet, then writes a PDF report and shows the best models.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Entry point for the math pre-treatment search. It returns as soon as the worker is
        /// started, and all results arrive later through the worker's event handlers.
        /// </summary>
        private void OnNewPLSModelSearchStart()
        {
            // Flag table rows are 0 scatter (9 options), 1 derivative, 2 gap and 3 smooth (5
            // options each), and 4 run options. Row 4 uses columns 0, 1, 2, 7 and 8. The search
            // loops index rows 0 to 3 with their loop counters, so a value is tried only when its
            // checkbox was ticked.
            bool[,] flags = new bool[5, 9];
            // IsChecked is a nullable bool, so comparing it to true makes a null or indeterminate
            // state count as unticked.
            if (mss00.IsChecked == true) flags[0, 0] = true; else flags[0, 0] = false;
            if (mss01.IsChecked == true) flags[0, 1] = true; else flags[0, 1] = false;
            if (mss02.IsChecked == true) flags[0, 2] = true; else flags[0, 2] = false;
            if (mss03.IsChecked == true) flags[0, 3] = true; else flags[0, 3] = false;
            if (mss04.IsChecked == true) flags[0, 4] = true; else flags[0, 4] = false;
            if (mss05.IsChecked == true) flags[0, 5] = true; else flags[0, 5] = false;
            if (mss06.IsChecked == true) flags[0, 6] = true; else flags[0, 6] = false;
            if (mss07.IsChecked == true) flags[0, 7] = true; else flags[0, 7] = false;
            if (mss08.IsChecked == true) flags[0, 8] = true; else flags[0, 8] = false;
            // Derivative checkboxes stop at column 4, which matches derivativeSteps = 5 in the
            // loops.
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


            // The rules are checked in order and stop at the first one that fails, so the user
            // sees a single warning and no search starts.
            if (flags[0, 0] == false && flags[0, 1] == false && flags[0, 2] == false && flags[0, 3] == false && flags[0, 4] == false
                && flags[0, 5] == false && flags[0, 6] == false && flags[0, 7] == false && flags[0, 8] == false)
            {
                OnWarning("At least one option for scatter correction has to be selected.");
            }
            else if (flags[1, 0] == false && flags[1, 1] == false && flags[1, 2] == false && flags[1, 3] == false && flags[1, 4] == false)
            {
                OnWarning("At least one option for derivative has to be selected.");
            }
            else if ((flags[1, 1] == true || flags[1, 2] == true || flags[1, 3] == true || flags[1, 4] == true)
                && (flags[2, 1] == false && flags[2, 2] == false && flags[2, 3] == false && flags[2, 4] == false))
            {
                OnWarning("At least one option for gap has to be selected in addition to '0'.");
            }
            else if (flags[3, 0] == false && flags[3, 1] == false && flags[3, 2] == false && flags[3, 3] == false && flags[3, 4] == false)
            {
                OnWarning("At least one option for smooth has to be selected.");
            }
            else
            {
                // Row 4, column 0 switches on the nested second pre-treatment grid, and the
                // matching label checkbox is kept in step with it.
                if (mss100.IsChecked == true) { flags[4, 0] = true; Spectra2PretLbL.IsChecked = true; }
                else { flags[4, 0] = false; Spectra2PretLbL.IsChecked = false; }
                // Row 4, column 1 collects every model from every run into allplsModels so they
                // can be auto-saved at the end.
                if (mss101.IsChecked == true) { flags[4, 1] = true; }
                else flags[4, 1] = false;
                // Row 4, column 2 asks for the detailed XLSX file. The completion handler only
                // reaches it inside the auto-save branch, so it has no effect unless column 1 is
                // also set.
                if (mss102.IsChecked == true) { flags[4, 2] = true; }
                else flags[4, 2] = false;

                // The button label is reset and the pre-treatment selection grid is hidden while
                // the search runs.
                myModelingStartBtn.Content = "Start"; 

                myMathSelectionGrid.Visibility = Visibility.Hidden;
                // Index 1 is the default derivative kind for both pre-treatments, and Smooth2
                // starts at 1. The progress handler overwrites Smooth2 on the first report
                // according to flags [4,7] and [4,8].
                myPLSDerivativeKind.SelectedIndex = 1;
                myPLS2DerivativeKind.SelectedIndex = 1;
                myPLSSmooth2.Value = 1; 
                myPLS2Smooth2.Value = 1;
                // Derivative kind indexes 2 and 3 go to both pre-treatment combos. Flag [4,7] then
                // keeps Smooth2 at 1 and flag [4,8] at 3 for every run instead of 0.
                if (mss18.IsChecked==true) { myPLSDerivativeKind.SelectedIndex = 2; myPLS2DerivativeKind.SelectedIndex = 2; flags[4, 7] = true; }
                else if (mss19.IsChecked == true) { myPLSDerivativeKind.SelectedIndex = 3; myPLS2DerivativeKind.SelectedIndex = 3; myPLSSmooth2.Value = 3; myPLS2Smooth2.Value = 3; flags[4, 8] = true; }

                // Doubles the gap and smooth widths for finely sampled spectra. The point spacing
                // is (Ew - Sw) / (Nw - 1). For example, 400 to 2500 with 4201 points gives 2100 /
                // 4200 = 0.5, which is below 2, so the factor is 2. With 1051 points the spacing
                // is exactly 2, so the factor stays 1.
                int hiresfactor = 1;
                if (((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1)) < 2) hiresfactor = 2;

                // bestModels holds, by position, the lowest-error model seen so far for each model
                // index. allplsModels collects every model of every run when auto-save is on.
                ObservableCollection<PLSModel> bestModels = new ObservableCollection<PLSModel>();
                ObservableCollection<PLSModel> allplsModels = new ObservableCollection<PLSModel>();
                // The step counters are shared by the worker and the UI-thread progress handler.
                // The worker writes the current loop position into them. The handler reads them to
                // set the controls, and may overwrite the gap counters to change how the loops
                // advance.
                int scatterStep = 0;
                int derivativeStep = 0;
                int gapStep = 0;
                int smoothStep = 0;
                int scatterStep2 = 0;
                int derivativeStep2 = 0;
                int gapStep2 = 0;
                int smoothStep2 = 0;
                // Sizes of the four loop levels. Their product, 9 * 5 * 5 * 5 = 1125, is the
                // progress bar maximum, and the second grid reuses the same sizes.
                int scatterSteps = 9;
                int derivativeSteps = 5;
                int gapSteps = 5;
                int smoothSteps = 5;
                // A selected index of 0 in each list means no test set, no repeatability set or no
                // cross-validation.
                bool test = false;
                bool rep = false;
                bool cv = false;
                if (PLSTFileList.SelectedIndex > 0) test = true;
                if (PLSRFileList.SelectedIndex > 0) rep = true;
                if (myPLSCVtype.SelectedIndex > 0) cv = true;
                // stopped is shared with the stop control. Clearing it here keeps a stop left over
                // from an earlier search from cancelling this one at once.
                stopped = false;

                // Allocated on the first run that returns models, with one string per model, so
                // its length follows that run's model count.
                string[] output = null;

                // The bar tracks only the first grid. When the second grid is on, the bar stays on
                // one value while the whole inner grid runs.
                pb.Maximum = scatterSteps * derivativeSteps * gapSteps * smoothSteps;

                // The PLS type index is sent with every run request as 40 + mode.
                int mode = myPLStype.SelectedIndex; 

                // WPF controls may only be changed on the UI thread, so every control update
                // happens in ProgressChanged. ProgressChanged runs on the thread that started the
                // worker.
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;

                bw.DoWork += new DoWorkEventHandler(
                    delegate (object o, DoWorkEventArgs args1)
                    {
                        // loop math divs

                        for (int a = 0; a < scatterSteps; a++)
                        {
                            // The worker writes the shared counters, and ProgressChanged reads
                            // them only while the worker is blocked on script_wait. The handler
                            // therefore sees a settled position, and its changes are visible to
                            // the worker when it resumes.
                            scatterStep = a;
                            for (int b = 0; b < derivativeSteps; b++)
                            {
                                derivativeStep = b;
                                for (int d = 0; d < gapSteps; d++)
                                {
                                    gapStep = d;
                                    for (int e = 0; e < smoothSteps; e++)
                                    {
                                        smoothStep = e;

                                        // With the second pre-treatment on, every first-grid
                                        // position runs the full second grid inside it, and a run
                                        // needs all eight flags set. The first-grid flags are
                                        // tested only in the innermost condition.
                                        if (flags[4, 0])
                                        {
                                            // The inner grid has its own counters so the handler
                                            // can set the second pre-treatment controls separately
                                            // from the first.
                                            for (int f = 0; f < scatterSteps; f++)
                                            {
                                                // Skips scatter index 6 in the second pre-treatment.
                                                // f jumps to 7, so the second grid tries indexes 0
                                                // to 5, 7 and 8.
                                                if (f == 6) f++;
                                                scatterStep2 = f;
                                                for (int i = 0; i < derivativeSteps; i++)
                                                {                                                    
                                                    derivativeStep2 = i;
                                                    for (int j = 0; j < gapSteps; j++)
                                                    {
                                                        gapStep2 = j;
                                                        for (int k = 0; k < smoothSteps; k++)
                                                        {
                                                            smoothStep2 = k;

                                                            // Example: with scatter 0 and 2, derivative 1, gap 2
                                                            // and smooth 0 ticked, the first position (a=0, b=1,
                                                            // d=2, e=0) combined with the second position (f=2,
                                                            // i=1, j=2, k=0) is run. Any position with an
                                                            // unticked value is skipped silently and sends no
                                                            // progress report.
                                                            if (flags[0, a] && flags[1, b] && flags[2, d] && flags[3, e] &&
                                                                flags[0, f] && flags[1, i] && flags[2, j] && flags[3, k])
                                                            {
                                                                // Stop is checked only before a run, so a model run
                                                                // that has already started always finishes before
                                                                // the worker exits with Cancel set.
                                                                if (stopped) { args1.Cancel = true; return; }
                                                                // This is a two-phase handshake. Report -1 asks the
                                                                // UI to set the pre-treatment controls and clear
                                                                // script_wait, and report 0 then starts the model
                                                                // run. Setting script_wait before each report makes
                                                                // the worker wait until the UI has acted.
                                                                script_wait = true;
                                                                bw.ReportProgress(-1);
                                                                while (script_wait == true)
                                                                {
                                                                    System.Threading.Thread.Sleep(100);
                                                                }

                                                                // After the -1 phase releases it, the worker re-arms
                                                                // the flag and polls every two seconds. The 0 branch
                                                                // of the handler leaves the flag set, so this wait
                                                                // lasts until the flag is cleared after the model
                                                                // run.
                                                                script_wait = true;
                                                                bw.ReportProgress(0);

                                                                while (script_wait == true)
                                                                {
                                                                    System.Threading.Thread.Sleep(2000);

                                                                }

                                                                // The first run seeds bestModels with its models and
                                                                // sizes output. If that run returns no models, the
                                                                // list stays empty and the next run does the seeding
                                                                // instead.
                                                                if (bestModels.Count == 0)
                                                                {
                                                                    output = new string[newPLSModels.Count()];
                                                                    for (int g = 0; g < newPLSModels.Count(); g++)
                                                                    {
                                                                        bestModels.Add(newPLSModels[g]);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // Models are matched by index, so each run must
                                                                    // return its models in the same order and at least
                                                                    // as many as bestModels holds. In this second-grid
                                                                    // branch the lower Sec always wins, whatever the
                                                                    // cross-validation or test settings.
                                                                    for (int h = 0; h < bestModels.Count(); h++)
                                                                    {
                                                                        if (newPLSModels[h].Sec < bestModels[h].Sec) bestModels[h] = newPLSModels[h];
                                                                    }
                                                                }

                                                                // Appends one tab-separated line per model: name,
                                                                // scatter and derivative text with newlines turned
                                                                // into " / " and "ISI: " removed, then the current
                                                                // run's errors and the best so far, rounded to three
                                                                // places. The columns chosen depend on whether test
                                                                // and repeatability sets are present.
                                                                for (int h = 0; h < bestModels.Count(); h++)
                                                                {
                                                                    if (test & rep)
                                                                    {
                                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc.Replace("\n"," / ") + "\t" +
                                                                            newPLSModels[h].Derivative.Replace("ISI: ", "").Replace("\n", " / ") + "\t" +
                                                                            Math.Round(newPLSModels[h].Sec, 3) + "\t" + Math.Round(newPLSModels[h].Rmsep, 3) + "\t" + Math.Round(newPLSModels[h].Rep, 3) +
                                                                             "\t" + Math.Round(bestModels[h].Sec, 3) + "\t" + Math.Round(bestModels[h].Rmsep, 3) + "\t" +
                                                                             Math.Round(bestModels[h].Rep, 3) + "\n";
                                                                    }
                                                                    else if (test)
                                                                    {
                                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc.Replace("\n", " / ") + "\t" +
                                                                            newPLSModels[h].Derivative.Replace("ISI: ", "").Replace("\n", " / ") + "\t" +
                                                                            Math.Round(newPLSModels[h].Sec, 3) + "\t" + Math.Round(newPLSModels[h].Rmsep, 3) +
                                                                             "\t" + Math.Round(bestModels[h].Sec, 3) + "\t" + Math.Round(bestModels[h].Rmsep, 3) + "\n";
                                                                    }
                                                                    else if (rep)
                                                                    {
                                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc.Replace("\n", " / ") + "\t" +
                                                                            newPLSModels[h].Derivative.Replace("ISI: ", "").Replace("\n", " / ")  + "\t" +
                                                                            Math.Round(newPLSModels[h].Sec, 3) + "\t" + Math.Round(newPLSModels[h].Rep, 3) +
                                                                             "\t" + Math.Round(bestModels[h].Sec, 3) + "\t" + Math.Round(bestModels[h].Rep, 3) + "\n";
                                                                    }
                                                                    else
                                                                    {
                                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc.Replace("\n", " / ") + "\t" +
                                                                            newPLSModels[h].Derivative.Replace("ISI: ", "").Replace("\n", " / ") + "\t" + Math.Round(newPLSModels[h].Sec, 3) + "\t" +
                                                                            Math.Round(bestModels[h].Sec, 3) + "\n";
                                                                    }
                                                                }

                                                                // Auto-save collects every model from every run, not
                                                                // only the best ones.
                                                                if(flags[4, 1]) { for (int h = 0; h < newPLSModels.Count(); h++) allplsModels.Add(newPLSModels[h]); }

                                                            }

                                                        }

                                                        // Writing the shared counter back lets the progress
                                                        // handler change the gap loop. If it set gapStep2 to 4
                                                        // for derivative 0, the loop ends after one gap
                                                        // pass. If it bumped gap 0 to 1, gap 0 is not
                                                        // repeated.
                                                        j = gapStep2;
                                                    }

                                                }

                                            }

                                        }

                                        else if (flags[0, a] && flags[1, b] && flags[2, d] && flags[3, e])
                                        {
                                            // Same handshake as the second-grid branch, but the
                                            // run wait polls every second.
                                            if (stopped) { args1.Cancel = true; return; }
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
                                                System.Threading.Thread.Sleep(1000);

                                            }
                                            // A stop that arrives during the run returns before
                                            // the results are merged, so neither bestModels nor
                                            // output sees that run.
                                            if (stopped) { args1.Cancel = true; return; }

                                            if (bestModels.Count == 0)
                                            {
                                                output = new string[newPLSModels.Count()];
                                                for (int g = 0; g < newPLSModels.Count(); g++)
                                                {
                                                    bestModels.Add(newPLSModels[g]);
                                                }
                                            }
                                            else
                                            {
                                                // The selection criterion is RMSECV when
                                                // cross-validation is on, otherwise RMSEP when a
                                                // test set is given, otherwise SEC. Example: with cv
                                                // on, a best RMSECV of 0.412 and a new one of 0.398,
                                                // the new model replaces the best one for that index
                                                // even if its SEC is higher.
                                                for (int h = 0; h < bestModels.Count(); h++)
                                                {
                                                    if (cv)
                                                    {
                                                        if (newPLSModels[h].Rmsecv < bestModels[h].Rmsecv) bestModels[h] = newPLSModels[h];
                                                    }
                                                    else if (test)
                                                    {
                                                        if (newPLSModels[h].Rmsep < bestModels[h].Rmsep) bestModels[h] = newPLSModels[h];
                                                    }
                                                    else
                                                    {
                                                        if (newPLSModels[h].Sec < bestModels[h].Sec) bestModels[h] = newPLSModels[h];
                                                    }
                                                }
                                            }


                                            // The row layout matches the per-model report headers
                                            // written later. The first error column is RMSECV with
                                            // cv and SEC without, followed by RMSEP and
                                            // repeatability when those sets exist, then the same
                                            // values for the current best model. Unlike the
                                            // second-grid branch, newlines in the descriptions are
                                            // kept.
                                            for (int h = 0; h < bestModels.Count(); h++)
                                            {
                                                if (cv)
                                                {
                                                    if (test & rep)
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Rmsecv, 3) + "\t" + Math.Round(newPLSModels[h].Rmsep, 3) +
                                                            "\t" + Math.Round(newPLSModels[h].Rep, 3) + "\t" + Math.Round(bestModels[h].Rmsecv, 3) + "\t" + Math.Round(bestModels[h].Rmsep, 3) +
                                                             "\t" + Math.Round(bestModels[h].Rep, 3) + "\n";
                                                    }
                                                    else if (test)
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Rmsecv, 3) + "\t" + Math.Round(newPLSModels[h].Rmsep, 3) +
                                                             "\t" + Math.Round(bestModels[h].Rmsecv, 3) + "\t" + Math.Round(bestModels[h].Rmsep, 3) + "\n";
                                                    }
                                                    else if (rep)
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Rmsecv, 3) + "\t" + Math.Round(newPLSModels[h].Rep, 3) +
                                                             "\t" + Math.Round(bestModels[h].Rmsecv, 3) + "\t" + Math.Round(bestModels[h].Rep, 3) + "\n";
                                                    }
                                                    else
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Rmsecv, 3) + 
                                                             "\t" + Math.Round(bestModels[h].Rmsecv, 3) + "\n";
                                                    }
                                                }
                                                else
                                                {
                                                    if (test & rep)
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Sec, 3) + "\t" + Math.Round(newPLSModels[h].Rmsep, 3) +
                                                            "\t" + Math.Round(newPLSModels[h].Rep, 3) + "\t" + Math.Round(bestModels[h].Sec, 3) + "\t" + Math.Round(bestModels[h].Rmsep, 3) +
                                                             "\t" + Math.Round(bestModels[h].Rep, 3) + "\n";
                                                    }
                                                    else if (test)
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Sec, 3) + "\t" + Math.Round(newPLSModels[h].Rmsep, 3) +
                                                             "\t" + Math.Round(bestModels[h].Sec, 3) + "\t" + Math.Round(bestModels[h].Rmsep, 3) + "\n";
                                                    }
                                                    else if (rep)
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Sec, 3) + "\t" + Math.Round(newPLSModels[h].Rep, 3) +
                                                             "\t" + Math.Round(bestModels[h].Sec, 3) + "\t" + Math.Round(bestModels[h].Rep, 3) + "\n";
                                                    }
                                                    else
                                                    {
                                                        output[h] += newPLSModels[h].Name + "\t" + newPLSModels[h].ScatterDesc + "\t" +
                                                            newPLSModels[h].Derivative.Replace("ISI: ", "") + "\t" + Math.Round(newPLSModels[h].Sec, 3) + "\t" +
                                                            Math.Round(bestModels[h].Sec, 3) + "\n";
                                                    }
                                                }


                                            }

                                            if (flags[4, 1]) { for(int h=0;h<newPLSModels.Count();h++) allplsModels.Add(newPLSModels[h]); }

                                        }

                                    }
                                    // This is the same write-back as the second pre-treatment's
                                    // gap loop. With derivative 0 the handler sets gapStep to 4, so
                                    // only one gap pass runs. With gap 0 on a nonzero derivative
                                    // it moves on to gap 1.
                                    d = gapStep;
                                }
                            }
                        }
                    }
               );

                // Runs on the UI thread in response to the two report codes the worker sends, and
                // reads the shared step counters while the worker waits.
                bw.ProgressChanged += new ProgressChangedEventHandler(
                    delegate (object o, ProgressChangedEventArgs args)
                    {
                        // Code -1 sets the controls for the next combination and releases the
                        // worker. Code 0 starts the model run with those controls.
                        int progressCode = args.ProgressPercentage;
                        // The progress value is the mixed-radix position in the first grid, plus
                        // 1. Example: scatterStep=1, derivativeStep=2, gapStep=3, smoothStep=4 gives 125+50+15+4+1 = 195
                        // of 1125.
                        pb.Value = scatterStep * derivativeSteps * gapSteps * smoothSteps +
                            derivativeStep * gapSteps * smoothSteps + gapStep * smoothSteps + smoothStep + 1;
                        // The taskbar shows the same position as a fraction of the first grid, for
                        // example 195 / 1125, about 0.17.
                        TaskbarItemInfo.ProgressValue = (double)(scatterStep * derivativeSteps * gapSteps * smoothSteps +
                            derivativeStep * gapSteps * smoothSteps + gapStep * smoothSteps + smoothStep + 1) / (scatterSteps * derivativeSteps * gapSteps * smoothSteps);

                        if (progressCode < 0)
                        {
                            // Step counters map directly to control values: the scatter step
                            // becomes the combo box index and the derivative step becomes the
                            // derivative order.
                            myPLSScatterCorrection.SelectedIndex = scatterStep;
                            myPLSDerivative.Value = derivativeStep;
                            // Derivative 0 forces gap 0 and sets gapStep to 4, so the worker's
                            // write-back ends the gap loop after this pass. With a nonzero
                            // derivative, gap index 0 becomes 1 here (at hiresfactor 2 that is a
                            // gap of 5 * 2 * 1 = 10). The worker's next gap pass is then index 2.
                            if (derivativeStep == 0) { myPLSGap.Value = 0; gapStep = 4; }
                            else if (derivativeStep > 0 && gapStep == 0) myPLSGap.Value = 5 * hiresfactor * ++gapStep;
                            else myPLSGap.Value = 5 * hiresfactor * gapStep;

                            // Smooth width is 5 * hiresfactor * smoothStep. Index 0 means no
                            // smoothing, and index 4 gives 20, or 40 at factor 2.
                            myPLSSmooth.Value = 5 * hiresfactor * smoothStep;

                            // The second smoothing value is 3 for derivative kind 3, 1 for kind 2,
                            // and otherwise 0, matching the flags set before the search.
                            if (flags[4, 7] == false && flags[4, 8] == false) myPLSSmooth2.Value = 0; else if (flags[4, 8]) myPLSSmooth2.Value = 3; else myPLSSmooth2.Value = 1;

                            // The second pre-treatment controls use the same mapping with the
                            // inner counters. Changing gapStep2 here steers the inner gap loop the
                            // same way gapStep steers the outer one.
                            if (flags[4, 0])
                            {
                                myPLS2ScatterCorrection.SelectedIndex = scatterStep2;
                                myPLS2Derivative.Value = derivativeStep2;
                                if (derivativeStep2 == 0) { myPLS2Gap.Value = 0; gapStep2 = 4; }
                                else if (derivativeStep2 > 0 && gapStep2 == 0) myPLS2Gap.Value = 5 * hiresfactor * ++gapStep2;
                                else myPLS2Gap.Value = 5 * hiresfactor * gapStep2;

                                myPLS2Smooth.Value = 5 * hiresfactor * smoothStep2;
                                if (flags[4, 7] == false && flags[4, 8] == false) myPLS2Smooth2.Value = 0; else if (flags[4, 8]) myPLS2Smooth2.Value = 3; else myPLS2Smooth2.Value = 1;
                            }


                            // Outside expert mode, the factor count is capped at a tenth of the
                            // sample count. Example: 85 samples and 12 factors give Min(8.5, 12) =
                            // 8.5, stored as 8.
                            if (!EXPERT) myPLSFactors.Value = (int)Math.Min(aktiveserie.Ns / 10.0, (int)myPLSFactors.Value);

                            // Releases the worker from its 100 ms poll. This must come after every
                            // control is set, because the worker then reports 0 at once and the
                            // run uses these values.
                            script_wait = false;

                        }
                        else if (progressCode == 0)
                        {
                            // A fresh collection receives this run's models, and the worker reads
                            // it by index after its wait ends.
                            newPLSModels = new ObservableCollection<PLSModel>();
                            OnNewPLSModelStart(false, 40+mode);
                        }

                    }
                );

                // Runs on the UI thread once the worker has returned, either normally or after a
                // stop.
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    delegate (object o, RunWorkerCompletedEventArgs args1)
                    {
                        // Clears the flag so nothing stays blocked on it, and resets both progress
                        // displays.
                        script_wait = false;
                        pb.Value = 0;
                        TaskbarItemInfo.ProgressValue = 0;
                        // On a stop, the partial results are discarded and the input view is
                        // restored; nothing is saved or reported.
                        if (args1.Cancelled || stopped)
                        {
                            stopped = false;
                            myRunningOutputLeft.Visibility = Visibility.Hidden;
                            RunningOutputGrid.Visibility = Visibility.Hidden;

                            // reset new PLS model window after cancellation
                            myNewPLSModelData.ItemsSource = null;
                            // Drops both the binding and the items so a later search starts from
                            // an empty table.
                            myNewPLSModelData.Items.Clear();
                            myNewPLSModelData.Items.Refresh();
                            myNewPLSModelGrid.Visibility = Visibility.Hidden;
                            myModelOutputLeft.Visibility = Visibility.Hidden;
                            myNewPLSModelInputGrid.Visibility = Visibility.Visible;
                            myModelingLeft.Visibility = Visibility.Visible;
                            newPLSModels = new ObservableCollection<PLSModel>();
                            return;

                        }

                        // On the success path the main screen is cleared and the result panels are
                        // shown.
                        ClearScreen();

                        myNewPLSModelGrid.Visibility = Visibility.Visible;
                        myModelOutputLeft.Visibility = Visibility.Visible;
                        myNewPLSModelData.Visibility = Visibility.Visible;
                        myNewOptionsBtn.Visibility = Visibility.Visible;

                        DateTime now = DateTime.Now;
                        // Timestamp in yyyy-MM-dd HH:mm form, used in the auto-save group name.
                        string datum = now.Year.ToString() + "-" + now.Month.ToString("D2") + "-" + now.Day.ToString("D2") + " " + now.Hour.ToString("D2") + ":" + now.Minute.ToString("D2");
                       
                        // Auto-save gives every collected model a group name plus an encrypted key
                        // and owner, then adds it to the project model list.
                        if (flags[4, 1])
                        {
                            // Works on a deep copy so the per-model fields written below do not
                            // change the shared key array.
                            string[] ky = Accord.IO.Serializer.DeepClone<string[]>(key);
                            string[] keyq = null;
                            try
                            {
                                // A failed decryption is swallowed and leaves keyq null.
                                keyq = Encryption.SimpleDecrypt(project.Owner, auth, auth, 0).Split('.');
                            }
                            catch { }

                            // With no decrypted owner and no project defaults, no model is added
                            // to the project, but the XLSX step further down still runs.
                            if (keyq == null && project.defaults.Count == 0)
                            { }
                            else
                            {
                                // The first two key fields come from the first two dot-separated
                                // parts of the decrypted owner, or are blanked when there is no
                                // owner.
                                if (keyq == null || (keyq[0] == "" && keyq[1] == "")) { ky[0] = ""; ky[1] = ""; }
                                else { ky[0] = keyq[0]; ky[1] = keyq[1]; }

                                for (int i = 0; i < allplsModels.Count(); i++)
                                {
                                    allplsModels[i].Group = "Auto-save "+datum;
                                    // Fields 2 to 4 hold a timestamp twenty years ahead, the
                                    // sample count and the mean rounded to an integer. The fields
                                    // are joined with dots and encrypted, and the same string is
                                    // stored in both key and Owner.
                                    ky[2] = String.Format("{0:yyyyMMdd-HHmmss}", now.AddYears(20));

                                    ky[3] = allplsModels.ElementAt(i).Ns.ToString() ?? "";
                                    ky[4] = allplsModels.ElementAt(i).Mean.ToString("#0") ?? "";

                                    allplsModels.ElementAt(i).key = Encryption.SimpleEncrypt(string.Join(".", ky), crypt, crypt, null);
                                    allplsModels.ElementAt(i).Owner = Encryption.SimpleEncrypt(string.Join(".", ky), crypt, crypt, null);

                                    plsmodels.Add(allplsModels[i]);
                                }

                                // One history entry records the whole auto-save, using the first
                                // two fields of the unmodified key.
                                Message message = new Message("", "several", aktiveserie.Name, "created new PLS models from " + aktiveserie.Name + 
                                    " (search for optimized math pre-treatment, Auto-Save)", key[0] +"."+ key[1], Environment.UserName);
                                history.Add(message);

                                // Shows the project model list and lets its height follow its
                                // content by setting it to NaN.
                                myProjectModels.Visibility = Visibility.Visible;
                                myProjectTB2.Visibility = Visibility.Visible;
                                myProjectData2.Height = Double.NaN;
                            }



                            // output xlsx file
                            if (flags[4, 2])
                            {
                                // The file name combines the series name with a yyyyMMdd-HHmm
                                // stamp and is placed under pathname.
                                XLSXfilename = pathname + "\\PLS_detailed_output_" + aktiveserie.Name + "_" + now.ToString("yyyyMMdd-HHmm") + ".xlsx";

                                var workbook = new ClosedXML.Excel.XLWorkbook();

                                var worksheet = workbook.Worksheets.Add("Summary");

                                worksheet.Cell(3, 2).Value = "Calibration set";
                                worksheet.Cell(3, 4).Value = "Test set";
                                worksheet.Cell(4, 2).Value = aktiveserie.Name;
                                if (PLSTFileList.SelectedIndex > 0)
                                {
                                    // Finds the series whose name matches the selected test file.
                                    // The last match wins, and no cell is written when nothing
                                    // matches.
                                    int testSetIndex = -1;
                                    for (int i = 0; i < series.Count; i++)
                                    {
                                        if (series.ElementAt(i).Name == PLSTFileList.SelectedItem.ToString()) testSetIndex = i;
                                    }
                                    if (testSetIndex > -1)
                                    {
                                        worksheet.Cell(4, 4).Value = series[testSetIndex].Name;
                                    }
                                }

                                // Row 9 holds headers and data starts at row 10. Columns 1 to 7
                                // hold error statistics, 9 to 14 the first pre-treatment, and 18
                                // to 23 the second.
                                worksheet.Cell(9, 1).Value = "Name";
                                worksheet.Cell(9, 2).Value = "RMSEC";
                                worksheet.Cell(9, 3).Value = "R2c";
                                worksheet.Cell(9, 4).Value = "RMSECV";
                                worksheet.Cell(9, 5).Value = "RMSEP";
                                worksheet.Cell(9, 6).Value = "R2v";
                                worksheet.Cell(9, 7).Value = "Factors";

                                worksheet.Cell(8, 9).Value = "Math pre-treatment";
                                worksheet.Cell(9, 9).Value = "Scatter";
                                worksheet.Cell(9, 10).Value = "Kind der";
                                worksheet.Cell(9, 11).Value = "Derivative";
                                worksheet.Cell(9, 12).Value = "Gap";
                                worksheet.Cell(9, 13).Value = "Smooth";
                                worksheet.Cell(9, 14).Value = "Smooth";
                                worksheet.Cell(8, 18).Value = "2. Math pre-treatment";
                                worksheet.Cell(9, 18).Value = "Scatter";
                                worksheet.Cell(9, 19).Value = "Kind der";
                                worksheet.Cell(9, 20).Value = "Derivative";
                                worksheet.Cell(9, 21).Value = "Gap";
                                worksheet.Cell(9, 22).Value = "Smooth";
                                worksheet.Cell(9, 23).Value = "Smooth2";
                                // One sheet row per collected model, in the order the runs
                                // produced them.
                                for (int j = 0; j < allplsModels.Count; j++)
                                {
                                    worksheet.Cell(10 + j, 1).Value = allplsModels[j].Name;
                                    worksheet.Cell(10 + j, 2).Value = allplsModels[j].Sec;
                                    worksheet.Cell(10 + j, 2).Style.NumberFormat.Format = "0.000";
                                    worksheet.Cell(10 + j, 3).Value = allplsModels[j].R2c;
                                    worksheet.Cell(10 + j, 3).Style.NumberFormat.Format = "0.00";
                                    worksheet.Cell(10 + j, 4).Value = allplsModels[j].Rmsecv;
                                    worksheet.Cell(10 + j, 4).Style.NumberFormat.Format = "0.000";
                                    worksheet.Cell(10 + j, 5).Value = allplsModels[j].Rmsep;
                                    worksheet.Cell(10 + j, 5).Style.NumberFormat.Format = "0.000";
                                    worksheet.Cell(10 + j, 6).Value = allplsModels[j].R2v;
                                    worksheet.Cell(10 + j, 6).Style.NumberFormat.Format = "0.00";
                                    worksheet.Cell(10 + j, 7).Value = allplsModels[j].Factor;
                                    // Scatter codes map to names. Any other code, such as 0,
                                    // leaves the cell empty.
                                    string treatmentName = "";
                                    if (allplsModels[j].Scatter == 1) treatmentName = "SNV detrend";
                                    else if (allplsModels[j].Scatter == 1) treatmentName = "SNV detrend";
                                    else if (allplsModels[j].Scatter == 2) treatmentName = "SNV";
                                    else if (allplsModels[j].Scatter == 3) treatmentName = "detrend";
                                    else if (allplsModels[j].Scatter == 4) treatmentName = "MSC";
                                    else if (allplsModels[j].Scatter == 5) treatmentName = "EMSC";
                                    else if (allplsModels[j].Scatter == 6) treatmentName = "Continuum removal";
                                    else if (allplsModels[j].Scatter == 7) treatmentName = "Normalize";
                                    else if (allplsModels[j].Scatter == 8) treatmentName = "Auto-scale";
                                    worksheet.Cell(10 + j, 9).Value = treatmentName;
                                    treatmentName = "";
                                    // Der holds five values: the kind code, then derivative, gap
                                    // and two smoothing values, which go to cells 11 to 14. Kind
                                    // codes without a name leave the cell empty.
                                    if (allplsModels[j].Der[0] == 1) treatmentName = "ISI";
                                    else if (allplsModels[j].Der[0] == 1) treatmentName = "Norris";
                                    else if (allplsModels[j].Der[0] == 2) treatmentName = "SG";
                                    worksheet.Cell(10 + j, 10).Value = treatmentName;
                                    worksheet.Cell(10 + j, 11).Value = allplsModels[j].Der[1];
                                    worksheet.Cell(10 + j, 12).Value = allplsModels[j].Der[2];
                                    worksheet.Cell(10 + j, 13).Value = allplsModels[j].Der[3];
                                    worksheet.Cell(10 + j, 14).Value = allplsModels[j].Der[4];
                                    treatmentName = "";
                                    // The second pre-treatment uses the same code-to-name mapping,
                                    // with Scatter2 and Der2 in columns 18 to 23.
                                    if (allplsModels[j].Scatter2 == 1) treatmentName = "SNV detrend";
                                    else if (allplsModels[j].Scatter2 == 1) treatmentName = "SNV detrend";
                                    else if (allplsModels[j].Scatter2 == 2) treatmentName = "SNV";
                                    else if (allplsModels[j].Scatter2 == 3) treatmentName = "detrend";
                                    else if (allplsModels[j].Scatter2 == 4) treatmentName = "MSC";
                                    else if (allplsModels[j].Scatter2 == 5) treatmentName = "EMSC";
                                    else if (allplsModels[j].Scatter2 == 6) treatmentName = "Continuum removal";
                                    else if (allplsModels[j].Scatter2 == 7) treatmentName = "Normalize";
                                    else if (allplsModels[j].Scatter2 == 8) treatmentName = "Auto-scale";
                                    worksheet.Cell(10 + j, 18).Value = treatmentName;
                                    treatmentName = "";
                                    if (allplsModels[j].Der2[0] == 1) treatmentName = "ISI";
                                    else if (allplsModels[j].Der2[0] == 1) treatmentName = "Norris";
                                    else if (allplsModels[j].Der2[0] == 2) treatmentName = "SG";
                                    worksheet.Cell(10 + j, 19).Value = treatmentName;
                                    worksheet.Cell(10 + j, 20).Value = allplsModels[j].Der2[1];
                                    worksheet.Cell(10 + j, 21).Value = allplsModels[j].Der2[2];
                                    worksheet.Cell(10 + j, 22).Value = allplsModels[j].Der2[3];
                                    worksheet.Cell(10 + j, 23).Value = allplsModels[j].Der2[4];

                                    // A wait box is shown while the workbook is written and is
                                    // closed afterwards.
                                    HourGlassMessageBox hourglass = new HourGlassMessageBox("Saving detailed output file: " + XLSXfilename, "Please wait");
                                    workbook.SaveAs(XLSXfilename);
                                    hourglass.Close();

                                }
                            }
                        }

                        // From here on newPLSModels holds the best model per position, which both
                        // the report and the result grid show.
                        newPLSModels = bestModels;


                        // Protokoll
                        doc = new Documentation();
                        // The PDF report lists data sets, option settings, wavelength ranges,
                        // model lists, statistics, and the log of every tested treatment for each
                        // model.
                        docu = doc.CreateDocument();
                        doc.WriteToDocument(docu, "Calibration Development Report - PLS", 0);
                        doc.WriteToDocument(docu, "\n\n", false);
                        // The calibration set block gives the name, the sample count, and the
                        // range with its number of data points.
                        doc.WriteToDocument(docu, "Calibration set: \t" + aktiveserie.Name, false);
                        doc.WriteToDocument(docu, "\tNo. of samples: \t" + aktiveserie.Ns, false);
                        doc.WriteToDocument(docu, "\tWavelength range: \t" + aktiveserie.Sw + "-" + aktiveserie.Ew + " " + aktiveserie.xUnit + ", " + aktiveserie.Nw + " dp", false);
                        if (test)
                        {
                            doc.WriteToDocument(docu, "\tTest set: \t" + (PLSTFileList.SelectedItem as string), false);
                        }
                        if (rep) doc.WriteToDocument(docu, "\tRepeatability set: \t" + (PLSRFileList.SelectedItem as string), false);
                        doc.WriteToDocument(docu, "\n\n", false);
                        doc.WriteToDocument(docu, "Options' setting: ", false);
                        string textoutput = "";

                        doc.WriteToDocument(docu, "\tSearch for best math treatment", false);
                        doc.WriteToDocument(docu, "\tDerivative:\t ISI style", false);

                        doc.WriteToDocument(docu, "\tSkip, use every ith datapoint: \t" + rf, false);

                        doc.WriteToDocument(docu, "PLS: ", false);
                        textoutput = "";
                        doc.WriteToDocument(docu, "\tMethod: \t" + textoutput, false);
                        float scf = 0;
                        float.TryParse(myPLSRFactor.SelectedValue.ToString().Trim(), out scf);

                        // Wavelength limits are read from the controls. An excluded range is
                        // listed only when its two bounds differ.
                        double swll = (double)myPLSswll.Value;
                        double swelu = (double)myPLSswlu.Value;
                        double swell = (double)myPLSswell.Value;
                        double swelu2 = (double)myPLSswelu.Value;
                        double swe2ll = (double)myPLSswe2ll.Value;
                        double swe2lu = (double)myPLSswe2lu.Value;
                       

                        doc.WriteToDocument(docu, "\tmax no of terms: \t" + (int)myPLSFactors.Value, false);

                        doc.WriteToDocument(docu, "\n", false);
                        doc.WriteToDocument(docu, "Outlier runs: \t" + (int)myPLSOutl.Value + " (T limit: " + (double)myPLSTOutl.Value + ")", false);

                       
                        doc.WriteToDocument(docu, "Wavelength range", false);
                        doc.WriteToDocument(docu, "\tused: \t" + Math.Round(swll,1) + " - " + Math.Round(swelu,1) + " " + aktiveserie.xUnit, false);
                        if (swell - swelu2 != 0) doc.WriteToDocument(docu, "\texcluded: \t" + Math.Round(swell, 1) + " - " + Math.Round(swelu2, 1) + " " + aktiveserie.xUnit, false);
                        if (swe2ll - swe2lu != 0) doc.WriteToDocument(docu, "\texcluded: \t" + Math.Round(swe2ll, 1) + " - " + Math.Round(swe2lu, 1) + " " + aktiveserie.xUnit, false);

                        doc.WriteToDocument(docu, "\n\nPos.\tname\t\tUID\n", false);
                        // Two tables of the best models: first names with UIDs, then count, mean,
                        // min, max and SD for each model.
                        for (int i = 0; i < newPLSModels.Count(); i++)
                        {
                            doc.WriteToDocument(docu, (i+1).ToString() + "\t" + newPLSModels[i].Name + "\t\t" + newPLSModels[i].UID, false);
                        }

                        doc.WriteToDocument(docu, "\n\nPos.\tname\tn\tMean\tmin\tmax\tSD\n", false);
                        for (int i = 0; i < newPLSModels.Count(); i++)
                        {
                            doc.WriteToDocument(docu, (i+1).ToString() + "\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].Ns +
                                "\t" + Math.Round(newPLSModels[i].Mean,3) +"\t" + Math.Round(newPLSModels[i].Min,3) + "\t" + Math.Round(newPLSModels[i].Max, 3) +
                                "\t" + Math.Round(newPLSModels[i].Sd,3), false);
                        }

                        // The summary header and rows choose their columns from cv and test only;
                        // the repeatability set adds no column here.
                        if (cv && test) doc.WriteToDocument(docu, "\n\nPos.\tname\tScatter\tDerivative\tSEC\tRSQ\tSECV\tRSQ\tRMSEP\tSEP\n", false);
                        else if (test) doc.WriteToDocument(docu, "\n\nPos.\tname\tScatter\tDerivative\tSEC\tRSQ\tRMSEP\tSEP\n", false);
                        else if (cv) doc.WriteToDocument(docu, "\n\nPos.\tname\tScatter\tDerivative\tSEC\tRSQ\tSECV\tRSQ\n", false);
                        else doc.WriteToDocument(docu, "\n\nPos.\tname\tScatter\tDerivative\tSEC\tRSQ\n", false);

                        for (int i = 0; i < newPLSModels.Count(); i++)
                        {
                            if (cv && test) doc.WriteToDocument(docu, (i+1).ToString() + "\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].ScatterDesc + "\t" + newPLSModels[i].Derivative + "\t" + Math.Round(newPLSModels[i].Sec, 3) + "\t"
                                + Math.Round(newPLSModels[i].R2c, 3) + "\t" + Math.Round(newPLSModels[i].Rmsecv, 3) + "\t" + Math.Round(newPLSModels[i].R2, 3) + "\t"
                                + Math.Round(newPLSModels[i].Rmsep, 3) + "\t" + Math.Round(newPLSModels[i].Sep, 3), false);
                            else if (test) doc.WriteToDocument(docu, (i + 1).ToString() + "\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].ScatterDesc + "\t" + newPLSModels[i].Derivative + "\t" + Math.Round(newPLSModels[i].Sec, 3) + "\t"
                                + Math.Round(newPLSModels[i].R2c, 3) + "\t" + Math.Round(newPLSModels[i].Rmsep, 3) + "\t" + Math.Round(newPLSModels[i].Sep, 3), false);
                            else if(cv) doc.WriteToDocument(docu, (i + 1).ToString() + "\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].ScatterDesc + "\t" + newPLSModels[i].Derivative + "\t" + Math.Round(newPLSModels[i].Sec, 3) + "\t"
                                 + Math.Round(newPLSModels[i].R2c, 3), false);
                            else doc.WriteToDocument(docu, (i + 1).ToString() + "\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].ScatterDesc + "\t" + newPLSModels[i].Derivative + "\t" + Math.Round(newPLSModels[i].Sec, 3) + "\t"
                                 + Math.Round(newPLSModels[i].R2c, 3), false); 



                        }

                        // Each model gets its own section holding the log built during the search.
                        // The header columns follow the same cv, test and rep choices as the log
                        // lines, so the two must be changed together.
                        for (int i = 0; i < newPLSModels.Count(); i++)
                        {
                            doc.WriteToDocument(docu, (i+1).ToString() + ". " + newPLSModels[i].Name, true);
                            if (cv)
                            {
                                if (test & rep) doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSECV\tRMSEP\tSD REP\tOpt. SECV\tOpt. RMSEP\tOpt. SD Rep\n" + output[i], false);
                                else if (test) doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSECV\tRMSEP\tOpt. SECV\tOpt. RMSEP\n" + output[i], false);
                                else if (rep) doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSECV\tSD REP\tOpt. SECV\tOpt. SD Rep\n" + output[i], false);
                                else doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSECV\tOpt. SECV\n" + output[i], false);
                            }
                            else
                            {
                                if (test & rep) doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tRMSEP\tSD REP\tOpt. SEC\tOpt. RMSEP\tOpt. SD Rep\n" + output[i], false);
                                else if (test) doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tRMSEP\tOpt. SEC\tOpt. RMSEP\n" + output[i], false);
                                else if (rep) doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tSD REP\tOpt. SEC\tOpt. SD Rep\n" + output[i], false);
                                else doc.WriteToDocument(docu, "Tested math treatments:\nName\tScatter\tDerivative\tSEC\tOpt. SEC\n" + output[i], false);
                            }
                            
                        }

                        // The report closes with the time the search ended.
                        doc.WriteToDocument(docu, "\n\nDate: " + String.Format("{0:yyyy-MM-dd HH:mm:ss}", now), false);

                        // The PDF name uses a second-resolution stamp, while the XLSX name stops
                        // at minutes.
                        doc.CloseDocument(docu, pathname+"\\PLS_"+aktiveserie.Name+"_"+now.Year.ToString()+now.Month.ToString("D2") + now.Day.ToString("D2") + "-" + now.Hour.ToString("D2") + now.Minute.ToString("D2") + now.Second.ToString("D2")  + ".pdf");

                        // end Protokoll

                        myNewPLSModelGrid.Visibility = Visibility.Visible;
                        myModelOutputLeft.Visibility = Visibility.Visible;
                        myNewPLSModelData.Visibility = Visibility.Visible;
                        myNewOptionsBtn.Visibility = Visibility.Visible;



                        myNewPLSModelData.AutoGenerateColumns = false;
                        // The grid binds to bestModels through newPLSModels, using column
                        // definitions from markup.
                        myNewPLSModelData.ItemsSource = newPLSModels;

                        // All statistics columns are shown first. Test columns 9 to 11 and
                        // repeatability column 12 are then hidden when their list has no selection
                        // (index below 0).
                        myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Visible;

                        myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Visible;

                        if (PLSTFileList.SelectedIndex < 0)
                        {
                            myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Hidden;
                        }

                        if (PLSRFileList.SelectedIndex < 0)
                        {
                            myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Hidden;
                        }



                        if (stopped)
                        {
                            newPLSModels = new ObservableCollection<PLSModel>();
                            OnNewPLSModelBack(null, null);
                        }
                        else
                        {
                            myNewBackBtn.IsEnabled = true;
                            OnNewPLSModelMouseUp();
                        } // end if stop is true

                        DataTemplate plsdt = (DataTemplate)this.Resources["PLSrowDT"];

                        // Selected rows show extra details from the PLSrowDT resource template.
                        myNewPLSModelData.RowDetailsTemplate = plsdt;
                        myNewPLSModelData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;

                        

                    }


                );

                // Starts the search. The method returns at once, and the UI stays responsive while
                // the worker blocks between runs.
                bw.RunWorkerAsync();
            }

        }

    }



}
