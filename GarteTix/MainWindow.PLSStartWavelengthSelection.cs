/*
 * Starts a new PLS modelling run and, by the selected version, builds a plain model, shows a
 * pre-treatment search grid, runs a backward elimination of wavelength windows (BVSPLS) or runs an
 * iterative reweighting (rPLS). Both search variants drive repeated model builds from a
 * BackgroundWorker: the worker sets script_wait, raises a progress code and polls every 100 to 200
 * ms until UI-thread code clears the flag, so each build is requested on the UI thread while the
 * worker only decides what to build next. Worker and UI share newPLSModels, bvs_io, bvs_results,
 * bvs_results_0, rpls_weights, script_wait and stopped. A completion handler writes a PDF report
 * and shows the kept models.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.ComponentModel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using RDotNet;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Microsoft.Win32;
using Accord;
using Accord.Math;
using Accord.Math.Decompositions;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Kernels;
using Accord.Neuro.Learning;
using Accord.MachineLearning;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Newtonsoft.Json;
using System.Windows.Threading;
using Accord.Neuro.Networks;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Entry point for a new PLS run. Every call first empties the result collection, hides the
        /// running text stack and disables entry 12 of the PLSMLCM context menu; only the BVSPLS
        /// branch enables that entry again. mode is the selected PLS type index and is passed on to
        /// every build request, either unchanged or offset by 20 (BVSPLS) or 30 (rPLS).
        /// </summary>
        private void OnNewPLSModelStart()
        {
            newPLSModels = new ObservableCollection<PLSModel>();
            myTextStack.Visibility = Visibility.Hidden;

            ContextMenu c = FindResource("PLSMLCM") as ContextMenu;

            (c.Items[12] as MenuItem).IsEnabled = false;

            var mode = myPLStype.SelectedIndex;

            // Version index 0 is the plain model. With the search box checked it swaps the input
            // grid for the pre-treatment selection grid instead, and nothing is built on this
            // path.
            if (myPLSversion.SelectedIndex == 0)
            {
                if (myPLSSearch.IsChecked == false)
                    OnNewPLSModelStart(false, mode);
                else
                {
                    myNewPLSModelInputGrid.Visibility = Visibility.Hidden;

                    myMathSelectionGrid.Visibility = Visibility.Visible;
                    // The average spacing between data points picks the preset labels: below 2
                    // x-units per point the presets are 10 to 40, otherwise 5 to 20. For example
                    // Sw 1000, Ew 2500 and Nw 1501 give 1500 / 1500 = 1 per point, so the larger
                    // set is used.
                    if ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) < 2)
                    {
                        mss21.Content = 10; mss22.Content = 20; mss23.Content = 30; mss24.Content = 40;
                        mss31.Content = 10; mss32.Content = 20; mss33.Content = 30; mss34.Content = 40;
                        mss42.Content = "SNV detrend 1,10,10,1"; mss43.Content = "SNV 2,20,20,1"; mss44.Content = "detrend 3,30,30,1"; mss45.Content = "MSC 4,40,40,1";
                    }
                    else
                    {
                        mss21.Content = 5; mss22.Content = 10; mss23.Content = 15; mss24.Content = 20;
                        mss31.Content = 5; mss32.Content = 10; mss33.Content = 15; mss34.Content = 20;
                        mss42.Content = "SNV detrend 1,5,5,1"; mss43.Content = "SNV 2,10,10,1"; mss44.Content = "detrend 3,15,15,1"; mss45.Content = "MSC 4,20,20,1";
                    }
                    // Sets the shared mlrpls flag and relabels the start button as Back while the
                    // selection grid is open.
                    mlrpls = true;
                    myModelingStartBtn.Content = "Back";
                }
            }
            else if (myPLSversion.SelectedIndex == 1)
            {
                // The spectra tab is selected and its change handler is run by hand with a null
                // event argument. The options tab is selected again afterwards.
                myTabPLSTC.SelectedItem = myTabPLSSpectra;
                OnTabPCAChanged(myTabPLSTC, null);

                myTabPLSTC.SelectedItem = myTabPLSOptions;

                (c.Items[12] as MenuItem).IsEnabled = true;

                // Reuses the running-output labels for BVSPLS: the first pair shows the window
                // counter, starting as "full model". The second pair shows the lowest criterion
                // seen so far, and the text block shows the elimination log.
                myTextBox1L.Visibility = Visibility.Visible;
                myTextBox1L.Content = "Run:";
                myNextWL1.Width = 0;
                myNextWL1.Margin = new Thickness(0);
                myNextWL1.Visibility = Visibility.Hidden;
                myTextBox1La.Visibility = Visibility.Visible;
                myTextBox1La.Width = 70;
                myTextBox1La.Content = "full model";
                myTextBox2L.Visibility = Visibility.Visible;
                myTextBox2L.Content = "Min error:";
                myTextBox2.Visibility = Visibility.Visible;
                myTextStack.Visibility = Visibility.Visible;
                myTextBlock2Lbl.Visibility = Visibility.Visible;
                myTextBlock2.Visibility = Visibility.Visible;

                PLSModel best = null;

                // eqa_nw counts the data points that enter a model: every rf-th point from
                // preoffset up to but excluding nw - postoffset. For example nw 10, preoffset 1,
                // postoffset 1 and rf 2 keep indices 1, 3, 5 and 7, so eqa_nw is 4. Every mask
                // index below refers to this thinned list, not to raw spectrum points.
                int eqa_nw = 0;

                // rf is the skip value plus one, so a skip of 1 keeps every second point.
                int rf = (int)myPLSSkip.Value + 1;
                for (int i = nmdl.preoffset; i < spc.nw; i++)
                    if ((i - nmdl.preoffset) % rf == 0 && i < spc.nw - nmdl.postoffset) eqa_nw++;

                // With no point left there is nothing to model or eliminate, so the run stops
                // before any worker is created.
                if (eqa_nw < 1)
                {
                    OnError("After math pre-treatment and skipping datapoints there are too few wavelength to perform a PLS calculation.");
                    return;
                }

                // ww is the window width in thinned points. segments rounds eqa_nw / ww up, so a
                // shorter last window covers the remainder. For example eqa_nw 23 and ww 5 give 4
                // full windows plus one of 3 points, so segments is 5.
                int ww = short.Parse(myBVSWW.SelectedValue.ToString());
                int segments = eqa_nw / ww;
                if (eqa_nw % ww > 0) segments++;
                // bvs_io is the mask handed to each build, and bvs_io_2 is the running set of
                // eliminated points; in both, a 1 marks a point left out. bvs_results has one row
                // per window plus row 0, which holds the three criteria of the current best model;
                // the column is chosen by parameter.
                bvs_io = new int[eqa_nw];
                int[] bvs_io_2 = new int[eqa_nw];
                bvs_results = new double[eqa_nw + 1, 3];

                wwwoutput = "";
                // parameter is the selected criterion index plus one and is used as the column of
                // bvs_results. With no test-set entry selected at all, it falls back to column 1.
                int parameter = myBVST.SelectedIndex + 1;
                if (PLSTFileList.SelectedIndex == -1) parameter = 1;

                // The check boxes are read here on the UI thread, so the worker closure only uses
                // these local copies.
                bool fix = false; if (myBVSFixFac.IsChecked == true) fix = true;

                bool cvstop = false; if (myBVSDisableCV.IsChecked == true) cvstop = true;

                bool oneTerm = false; if (myBVSOneTerm.IsChecked == true) oneTerm = true;

                int cv = myPLSCVtype.SelectedIndex;
                int fac = (int)myPLSFactors.Value;

                // Each criterion needs its own data source. RMSECV needs cross validation, where
                // index 0 means off, and RMSEP needs a test set beyond entry 0. Either mismatch
                // stops with a warning before the worker is created.
                if (cv == 0 && myBVST.SelectedValue.ToString() == "RMSECV")
                {
                    OnWarning("Selection criterion RMSECV for BVSPLS requires cross vallidation to be turned on.");
                    return;
                }

                if (PLSTFileList.SelectedIndex < 1 && myBVST.SelectedValue.ToString() == "RMSEP")
                {
                    OnWarning("Selection criterion RMSEP for BVSPLS requires a test set to be used.");
                    return;
                }

                // Only one constituent may be selected. cbItems holds two entries ahead of the
                // constituents, so constituent i is item i + 2, and the second checked item found
                // stops the run.
                bool test = false;
                for (int i = 0; i < spc.nc; i++)
                    if (cbItems.ElementAt(i + 2).IsChecked == true)
                    {
                        if (cbItems.ElementAt(i + 2).IsChecked == true && test == true)
                        {
                            OnWarning("Only one consitutent at a time may be used with BVSPLS.\r\nUnselect additional consitutents, before you proceed.");
                            return;
                        }
                        test = true;
                    }

                // Range limits are read for the worker. Points outside swll..swlu are
                // pre-eliminated, and so are points strictly inside swell..swelu or
                // swe2ll..swe2lu.
                var swll = (double)myPLSswll.Value;
                var swlu = (double)myPLSswlu.Value;
                var swell = (double)myPLSswell.Value;
                var swelu = (double)myPLSswelu.Value;
                var swe2ll = (double)myPLSswe2ll.Value;
                var swe2lu = (double)myPLSswe2lu.Value;
                // stopped is cleared here and checked by the worker after the full-region build
                // and before each window build.
                stopped = false;
                BackgroundWorker bw = new BackgroundWorker();

                bw.WorkerReportsProgress = true;

                string reportText = "";

                // Worker body. Its first handshake requests the full-region model:
                // ReportProgress(0) makes the UI thread call OnNewPLSModelStart(false, 20 + mode).
                // Once script_wait is cleared, the worker copies bvs_results_0 into row 0 as the
                // baseline.
                bw.DoWork += (o, args1) =>
                {
                    script_wait = true;
                    bw.ReportProgress(0);
                    // The wait loop only ends when UI-thread code clears script_wait; the code 0
                    // handler does not clear it itself, and the loop does not look at stopped.
                    while (script_wait) { System.Threading.Thread.Sleep(200); }

                    bvs_results[0, 0] = bvs_results_0[0];
                    bvs_results[0, 1] = bvs_results_0[1];
                    bvs_results[0, 2] = bvs_results_0[2];

                    // A stop during the full-region build cancels before any elimination, and the
                    // completion handler then restores the input screen.
                    if (stopped) 
                    {
                        args1.Cancel = true; return;
                    }
                    else
                    {
                        // The log starts with the full-region criterion rounded to three decimals.
                        reportText += "Model on full region:\t\t" + Math.Round(bvs_results[0, parameter], 3) + "\n";
                        // best starts as the full-region model, which is what the run returns if
                        // no window ever improves the criterion. factor ends as the last selected
                        // factor count of that model, or 1 if none is selected.
                        best = newPLSModels[0];

                        int factor = 1;
                        for (int i = 0; i < best.factors.Count; i++)
                            if (best.factors.ElementAt(i).Selected) factor = best.factors.ElementAt(i).Fac;

                        // With fixed factors the worker sends -1000 * factor, and the UI handler
                        // sets the factor control from it, so later builds use the full model's
                        // factor count.
                        if (fix)
                        {
                            script_wait = true;
                            bw.ReportProgress(-1000 * factor);
                            while (script_wait) { System.Threading.Thread.Sleep(200); }
                        }

                        // -999 turns cross validation off for the following builds. cv keeps the
                        // original index so the completion handler can restore it.
                        if (cvstop)
                        {
                            script_wait = true;
                            bw.ReportProgress(-999);
                            while (script_wait) { System.Threading.Thread.Sleep(200); }
                        }


                        // Pre-eliminates points by wavelength. Point i of the thinned list sits at
                        // raw index i * rf + preoffset, so its x value is sw + (i * rf +
                        // preoffset) * wi. For example sw 1100, wi 2, rf 2, preoffset 1 and i 3
                        // give 1100 + 7 * 2 = 1114. The first test keeps only swll..swlu
                        // inclusive, and the other two drop open intervals.
                        for (int i = 0; i < eqa_nw; i++)
                        {
                            if (spc.sw + ((i) * rf + nmdl.preoffset) * spc.wi < swll || spc.sw + ((i) * rf + nmdl.preoffset) * spc.wi > swlu)
                            {
                                bvs_io_2[i] = 1;
                            }
                            else if (spc.sw + ((i) * rf + nmdl.preoffset) * spc.wi > swell && spc.sw + ((i) * rf + nmdl.preoffset) * spc.wi < swelu)
                            {
                                bvs_io_2[i] = 1;
                            }
                            else if (spc.sw + ((i) * rf + nmdl.preoffset) * spc.wi > swe2ll && spc.sw + ((i) * rf + nmdl.preoffset) * spc.wi < swe2lu)
                            {
                                bvs_io_2[i] = 1;
                            }
                        }

                        // Each sweep builds one model per window still in use, picks the best
                        // window, eliminates it and repeats until no window lowers the criterion.
                        // newPLSModels is renewed per sweep so that its index k matches window k.
                        int sweeps = 0;
                        bool xyz = true;
                        while (xyz)
                        {
                            newPLSModels = new ObservableCollection<PLSModel>();
                            wwwoutput = "";
                            sweeps++;
                            // stopped is checked before each window, so a stop takes effect
                            // between builds.
                            for (int k = 0; k < segments; k++)
                            {
                                if (stopped)
                                {
                                    args1.Cancel = true; return;
                                }
                                // Only the first point of window k is checked. If it is already
                                // eliminated, whether by an earlier sweep or by the wavelength
                                // ranges, the whole window is skipped this sweep.
                                if (bvs_io_2[k * ww] == 0)
                                {
                                    // The test mask removes window k on top of every point already
                                    // eliminated, and the last window is clipped at eqa_nw.
                                    bvs_io = new int[eqa_nw];
                                    for (int i = 0; i < ww; i++) if (i + ww * k < eqa_nw) bvs_io[i + ww * k] = 1;
                                    for (int i = 0; i < eqa_nw; i++) if (bvs_io_2[i] == 1) bvs_io[i] = 1;

                                    script_wait = true;
                                    // -1 with k+1 as user state reports window progress as
                                    // "k+1/segments". This is a separate handshake from the model
                                    // build that follows.
                                    bw.ReportProgress(-1, k + 1);
                                    // The worker waits here until the counter update has been
                                    // shown.
                                    while (script_wait) { System.Threading.Thread.Sleep(100); }
                                    // Second handshake: a build with the mask just prepared. After
                                    // the wait, the worker copies bvs_results_0 into row k + 1.
                                    script_wait = true;
                                    bw.ReportProgress(0);
                                    while (script_wait) { System.Threading.Thread.Sleep(200); }

                                    bvs_results[k + 1, 0] = bvs_results_0[0];
                                    bvs_results[k + 1, 1] = bvs_results_0[1];
                                    bvs_results[k + 1, 2] = bvs_results_0[2];
                                }
                                else
                                {
                                    // A skipped window still adds a null entry so newPLSModels
                                    // stays aligned with the window index. Its row gets 1e8 so it
                                    // can never be chosen. That value also makes its relative
                                    // reduction negative, so it is never removed as a neighbour.
                                    newPLSModels.Add(null);
                                    bvs_results[k + 1, 0] = 100000000;
                                    bvs_results[k + 1, 1] = 100000000;
                                    bvs_results[k + 1, 2] = 100000000;
                                }

                            }

                            // ind becomes the window whose removal lowers the criterion by more
                            // than 1e-5, both against row 0 and against the current candidate. If
                            // ind stays -1, the sweep loop ends.
                            int ind = -1;
                            for (int k = 0; k < segments; k++)
                            {
                                // Because ind starts at -1, row ind + 1 is row 0 at first, and
                                // each later hit must beat the current candidate, so ind ends on
                                // the lowest row. With row 0 at 0.50 and windows at 0.48, 0.45 and
                                // 0.49, ind becomes 0, then 1; 0.49 beats neither, so window 1 is
                                // chosen.
                                if (bvs_results[0, parameter] - bvs_results[k + 1, parameter] > 0.00001 && bvs_results[ind + 1, parameter] - bvs_results[k + 1, parameter] > 0.00001)
                                    ind = k;
                            }

                            // Normal mode eliminates the chosen window and logs the sweep, the x
                            // unit, the window's start (and end) x value, the old and new
                            // criterion, and the reduction 100 * (1 - new / old). Going from 0.50
                            // to 0.45 gives 10 %.
                            if (ind >= 0 && !oneTerm)
                            {
                                if (ww == 1) reportText += sweeps.ToString() + "\tEliminate " + aktiveserie.xUnit + "\t " + (spc.sw + ind * rf * spc.wi).ToString() + "\t" + (Math.Round(bvs_results[0, parameter], 3)).ToString() + "\t" + (Math.Round(bvs_results[ind + 1, parameter], 3)).ToString() + "\t" + (Math.Round(100 * (1 - bvs_results[ind + 1, parameter] / bvs_results[0, parameter]), 2)).ToString() + "\n";
                                else reportText += sweeps.ToString() + "\tEliminate  " + aktiveserie.xUnit + "\t " + (spc.sw + ind * ww * rf * spc.wi).ToString() + " - " + (spc.sw + ((ind + 1) * ww - 1) * rf * spc.wi).ToString() + "\t" + (Math.Round(bvs_results[0, parameter], 3)).ToString() + " \t" + (Math.Round(bvs_results[ind + 1, parameter], 3)).ToString() + "\t" + Math.Round(100 * (1 - bvs_results[ind + 1, parameter] / bvs_results[0, parameter]), 2).ToString() + "\n";
                                // Marks the chosen window as eliminated, clipping the last window
                                // at the mask length.
                                for (int k = 0; k < ww; k++) if (k + ww * ind < bvs_io_2.Length) { bvs_io_2[k + ww * ind] = 1; }
                                // The windows directly next to the chosen one are eliminated in
                                // the same sweep if each, on its own, cut the criterion by more
                                // than 0.5 % against row 0. Row 0 still holds the old baseline
                                // here, which is why the baseline update comes after this loop.
                                // For ind 0, the left neighbour never matches because k starts at
                                // 0.
                                for (int k = 0; k < segments; k++)
                                {
                                    if ((k == ind - 1 || k == ind + 1) && 100 * (1 - bvs_results[k + 1, parameter] / bvs_results[0, parameter]) > 0.5)
                                    {
                                        if (ww == 1) reportText += sweeps.ToString() + "\tEliminate " + aktiveserie.xUnit + "\t " + (spc.sw + k * rf * spc.wi).ToString() + "\t" + (Math.Round(bvs_results[0, parameter], 3)).ToString() + "\t" + (Math.Round(bvs_results[k + 1, parameter], 3)).ToString() + "\t" + Math.Round(100 * (1 - bvs_results[k + 1, parameter] / bvs_results[0, parameter]), 2).ToString() + "\n"; 
                                        else reportText += sweeps.ToString() + "\tEliminate " + aktiveserie.xUnit + "\t " + (spc.sw + k * ww * rf * spc.wi).ToString() + " - " + (spc.sw + ((k + 1) * ww - 1) * rf * spc.wi).ToString() + "\t" + (Math.Round(bvs_results[0, parameter], 3)).ToString() + " \t" + (Math.Round(bvs_results[k + 1, parameter], 3)).ToString() + "\t" + Math.Round(100 * (1 - bvs_results[k + 1, parameter] / bvs_results[0, parameter]), 2).ToString() + "\n";
                                        for (int i = 0; i < ww; i++) if (i + ww * k < bvs_io_2.Length) { bvs_io_2[i + ww * k] = 1; }
                                    }
                                }

                                // The chosen window's criteria become the new baseline. The
                                // combined effect of the neighbours is only measured in the next
                                // sweep, against this row.
                                bvs_results[0, 0] = bvs_results[ind + 1, 0];
                                bvs_results[0, 1] = bvs_results[ind + 1, 1];
                                bvs_results[0, 2] = bvs_results[ind + 1, 2];
                                // This depends on newPLSModels holding exactly one entry per
                                // window for this sweep.
                                best = newPLSModels[ind];

                            }
                            else if (ind >= 0)
                            {
                                // oneTerm mode eliminates only the chosen window per sweep, with
                                // the same log line and baseline update.
                                if (ww == 1) reportText += sweeps.ToString() + "\tEliminate " + aktiveserie.xUnit + "\t " + (spc.sw + ind * rf * spc.wi).ToString() + "\t" + (Math.Round(bvs_results[0, parameter], 3)).ToString() + "\t" + (Math.Round(bvs_results[ind + 1, parameter], 3)).ToString() + "\t" + (Math.Round(100 * (1 - bvs_results[ind + 1, parameter] / bvs_results[0, parameter]), 2)).ToString() + "\n";
                                else reportText += sweeps.ToString() + "\tEliminate " + aktiveserie.xUnit + "\t " + (spc.sw + ind * ww * rf * spc.wi).ToString() + " - " + (spc.sw + ((ind + 1) * ww - 1) * rf * spc.wi).ToString() + "\t" + (Math.Round(bvs_results[0, parameter], 3)).ToString() + " \t" + (Math.Round(bvs_results[ind + 1, parameter], 3)).ToString() + "\t" + Math.Round(100 * (1 - bvs_results[ind + 1, parameter] / bvs_results[0, parameter]), 2).ToString() + "\n";
                                for (int i = 0; i < ww; i++) if (i + ww * ind < bvs_io_2.Length) { bvs_io_2[i + ww * ind] = 1; }

                                bvs_results[0, 0] = bvs_results[ind + 1, 0];
                                bvs_results[0, 1] = bvs_results[ind + 1, 1];
                                bvs_results[0, 2] = bvs_results[ind + 1, 2];
                                best = newPLSModels[ind];
                            }
                            else xyz = false;
                        }

                        // After the last sweep, the final exclusion mask is published in bvs_io,
                        // and newPLSModels holds only the best model for the result grid.
                        bvs_io = new int[eqa_nw];
                        for (int i = 0; i < eqa_nw; i++) if (bvs_io_2[i] == 1) bvs_io[i] = 1;

                        newPLSModels = new ObservableCollection<PLSModel>();
                        newPLSModels.Add(best);
                    }
                };
                // Runs on the UI thread for each ReportProgress call and first refreshes the log
                // text block. The code is decoded by range: below -1000 a factor count, -999 cross
                // validation off, other negatives a window counter, 0 a search build, positive a
                // plain build. Every branch except the two build requests clears script_wait.
                bw.ProgressChanged += (o, args) =>
                {
                    int mm = args.ProgressPercentage;
                    myTextBlock2.Text = reportText;
                    if (mm < -1000)
                    {
                        if (!EXPERT)
                            myPLSFactors.Value = (int)Math.Min((double)aktiveserie.Ns / 10, mm / -1000);
                        script_wait = false;
                    }
                    else if (mm == -999)
                    {
                        myPLSCVtype.SelectedIndex = 0; //Cross Validation off
                        script_wait = false;
                    }
                    else if (mm < 0)
                    {
                        // UserState carries k + 1; without it, the negated code is shown. min2
                        // scans every row for the smallest criterion above 0.001, starting from
                        // 10000. bvs_results.Length / 3 is the row count because each row has
                        // three columns.
                        myTextBox1La.Content = ((args.UserState ?? mm * -1).ToString() + "/" + segments.ToString());
                        double min2 = 10000;
                        for (int i = 0; i < bvs_results.Length / 3; i++) if (bvs_results[i, parameter] > 0.001 && bvs_results[i, parameter] < min2) min2 = bvs_results[i, parameter];
                        myTextBox2.Text = Math.Round(min2, 3) + "";
                        // The factor cap is applied again before each window build.
                        if (!EXPERT)
                            myPLSFactors.Value = (int)Math.Min((double)aktiveserie.Ns / 10, (double)myPLSFactors.Value);
                        script_wait = false;
                    }
                    else if (mm == 0)
                        OnNewPLSModelStart(false, 20 + mode);
                    else
                        OnNewPLSModelStart(false, mode);
                };
                // Completion handler on the UI thread. script_wait is cleared first so no wait
                // loop stays blocked. After a cancel it hides the running output, clears the model
                // grid and shows the input screen again.
                bw.RunWorkerCompleted += (o, args1) =>
                {
                    script_wait = false;
                    if (args1.Cancelled)
                    {
                        myRunningOutputLeft.Visibility = Visibility.Hidden;
                        RunningOutputGrid.Visibility = Visibility.Hidden;
                        myNewPLSModelData.ItemsSource = null;
                        myNewPLSModelData.Items.Clear();
                        myNewPLSModelData.Items.Refresh();
                        myNewPLSModelGrid.Visibility = Visibility.Hidden;
                        myModelOutputLeft.Visibility = Visibility.Hidden;
                        myNewPLSModelInputGrid.Visibility = Visibility.Visible;
                        myModelingLeft.Visibility = Visibility.Visible;
                        newPLSModels = new ObservableCollection<PLSModel>();
                    }
                    else
                    {
                        // On success the progress displays are reset, and the cross validation and
                        // factor settings the worker may have changed are restored from cv and
                        // fac.
                        pb.Value = 0;
                        TaskbarItemInfo.ProgressValue = 0;

                        myPLSCVtype.SelectedIndex = cv; //Cross Validation
                        myPLSFactors.Value = fac;

                        DateTime dt = DateTime.Now;

                        // Writes the BVSPLS report page: the settings, the elimination log under a
                        // header chosen by criterion, the first spectrum with the exclusion mask,
                        // and the date. The document is then closed as a time-stamped PDF under
                        // pathname.
                        doc.WriteToDocument(docu, "", true);
                        doc.WriteToDocument(docu, "BVSPLS settings:", 0);
                        doc.WriteToDocument(docu, "\nCriterion: " + myBVST.SelectedValue.ToString() + "\n", false);
                        if (PLSTFileList.SelectedIndex > 0) doc.WriteToDocument(docu, "Test set: " + PLSTFileList.SelectedValue.ToString() + "\n", false);
                        doc.WriteToDocument(docu, "Window widths: " + ww.ToString() + " data point(s)\n", false);
                        doc.WriteToDocument(docu, "\nBVSPLS eliminated regions:\n", false);

                        if (myBVST.SelectedValue.ToString() == "RMSECV")
                            reportText = "\tEliminated\t\tSECV\t\treduction\nPass\tdp\twl\twas\tis\t(%)\n" + reportText;
                        else if (myBVST.SelectedValue.ToString() == "RMSEP")
                            reportText = "\tEliminated\t\tRMSEP\t\treduction\nPass\tdp\twl\twas\tis\t(%)\n" + reportText;
                        else
                            reportText = "\tEliminated\t\terror\t\treduction\nPass\tdp\twl\twas\tis\t(%)\n" + reportText;

                        // The Replace calls relabel the full-region line and strip the word forms
                        // listed from the log before it is written.
                        doc.WriteToDocument(docu, reportText.Replace("Model on full region:\t\t", "\tfull region\t\t").Replace("Eliminate datapoints ", "").Replace("Eliminate datapoint ", ""), false);

                        // The first row of l_spect is copied into a 1 x nw float array and passed
                        // on with bvs_io_2 and rf.
                        float[,] fff = new float[1, spc.nw];
                        int i = 0;
                        while (i < spc.nw)
                        {
                            fff[0, i] = spc.l_spect[0, i];
                            i++;
                        }
                        doc.WriteToDocument(docu, fff, spc.sw, spc.ew, spc.nw, bvs_io_2, rf);


                        doc.WriteToDocument(docu, "\n\nDate: " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", dt) + "", false);
                        doc.CloseDocument(docu, pathname + "\\PLS_" + aktiveserie.Name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".pdf");

                        // Shows the result screen bound to newPLSModels. All listed factor-table
                        // columns are made visible first. Columns 4 to 7 and 13 are then hidden
                        // when cv was off, 9 to 11 unless the criterion is RMSEP, and 12 without a
                        // PLSRFileList selection.
                        ClearScreen();
                        myNewPLSModelGrid.Visibility = Visibility.Visible;
                        myModelOutputLeft.Visibility = Visibility.Visible;
                        myNewPLSModelData.Visibility = Visibility.Visible;

                        myNewOptionsBtn.Visibility = Visibility.Visible;
                        myNewPLSModelData.AutoGenerateColumns = false;
                        myNewPLSModelData.ItemsSource = newPLSModels;
                        myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Visible;

                        if (cv == 0)
                        {
                            myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Hidden;
                        }

                        if (myBVST.SelectedValue.ToString() != "RMSEP")
                        {
                            myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Hidden;
                        }

                        if (PLSRFileList.SelectedIndex < 1)
                        {
                            myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Hidden;
                        }

                        myNewBackBtn.IsEnabled = true;
                        myNewPLSModelData.SelectedIndex = 0;
                        // Both tab controls get half the combined width of PLSc0 and PLSc1.
                        TabControlPLS1.Width = PLSc0.ActualWidth + PLSc1.ActualWidth - 0.5 * (PLSc0.ActualWidth + PLSc1.ActualWidth);
                        TabControlPLS2.Width = PLSc0.ActualWidth + PLSc1.ActualWidth - 0.5 * (PLSc0.ActualWidth + PLSc1.ActualWidth);

                        RBPLSgH.IsChecked = true; //general PLS model
                        myNMPCA2Dbelown.Value = 1; //First PC on x-axis
                        myNMPCA2Dleftn.Value = 2;  //Second PC on y-axis
                        myNMPCA3Dx.Value = 1; //First PC on x-axis
                        myNMPCA3Dy.Value = 2; //Second PC on y-axis
                        myNMPCA3Dz.Value = 3;//Third PC on z-axis
                        OnNewPLSModelMouseUp();
                    }
                };

                // Starts the worker. This method then returns at once, and the rest of the run
                // happens in the handlers above.
                bw.RunWorkerAsync();

            }
            else if (myPLSversion.SelectedIndex == 2)
            {
                // Version index 2 is rPLS. Each constituent's model is rebuilt maxruns times with
                // point weights taken from the previous model's regression vector. A new model is
                // kept only when it lowers the chosen criterion.
                myTabPLSTC.SelectedItem = myTabPLSSpectra;
                OnTabPCAChanged(myTabPLSTC, null);

                myTabPLSTC.SelectedItem = myTabPLSOptions;

                // The counter label shows the current run as run/maxruns. The min-error and log
                // fields stay hidden for rPLS.
                myTextBox1L.Visibility = Visibility.Visible;
                myTextBox1L.Content = "Iteration:";
                myNextWL1.Width = 0;
                myNextWL1.Margin = new Thickness(0);
                myNextWL1.Visibility = Visibility.Hidden;
                myTextBox1La.Visibility = Visibility.Visible;
                myTextBox1La.Width = 70;
                myTextBox1La.Content = "start model";
                myTextBox2L.Visibility = Visibility.Hidden;
                myTextBox2L.Content = "Min error:";
                myTextBox2.Visibility = Visibility.Hidden;
                myTextStack.Visibility = Visibility.Visible;
                myTextBlock2Lbl.Visibility = Visibility.Hidden;
                myTextBlock2.Visibility = Visibility.Hidden;

                bool fix = false; if (myBVSFixFac.IsChecked == true) fix = true;

                bool cvstop = false; if (myBVSDisableCV.IsChecked == true) cvstop = true;

                int cv = myPLSCVtype.SelectedIndex;
                int fac = (int)myPLSFactors.Value;

                // Below, parameter 1 compares Rmsecv and parameter 2 compares Rmsep; any other
                // value never replaces a start model.
                int parameter = myBVST.SelectedIndex + 1;
                int maxruns = (int)myrPLSIter.Value;
                if (cv == 0 && myBVST.SelectedValue.ToString() == "RMSECV")
                {
                    OnWarning("Selection criterion RMSECV for rPLS requires cross vallidation to be turned on.");
                    return;
                }

                if (PLSTFileList.SelectedIndex < 1 && myBVST.SelectedValue.ToString() == "RMSEP")
                {
                    OnWarning("Selection criterion RMSEP for rPLS requires a test set to be used.");
                    return;
                }

                // nnewPLSModels keeps the best model found per constituent across runs, while
                // every build refills newPLSModels.
                ObservableCollection<PLSModel> nnewPLSModels;
                nnewPLSModels = new ObservableCollection<PLSModel>();

                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;

                int rf = (int)(myPLSSkip.Value + 1);

                // eqa_nw is counted the same way as for BVSPLS and sets the second dimension of
                // the weights.
                int eqa_nw = 0;
                for (int i = nmdl.preoffset; i < spc.nw; i++)
                    if ((i - nmdl.preoffset) % rf == 0 && i < spc.nw - nmdl.postoffset) eqa_nw++;
                
                stopped = false;

                // One weight per constituent and thinned point, all starting at 1, so the start
                // models are recorded with weight 1 everywhere.
                rpls_weights = new double[aktiveserie.Nc, eqa_nw];
                for (int i = 0; i < aktiveserie.Nc; i++)
                    for (int j = 0; j < eqa_nw; j++)
                        rpls_weights[i, j] = 1;

                string reportText = "";

                bw.DoWork += (o, args1) =>
                {
                    // Worker body. The first build, code 0 with mode 30 + mode, gives the start
                    // models; a stop during it cancels the run.
                    newPLSModels = new ObservableCollection<PLSModel>();

                    script_wait = true;
                    bw.ReportProgress(0);
                    while (script_wait) { System.Threading.Thread.Sleep(200); }

                    if (stopped) 
                    {
                        args1.Cancel = true; return;
                    }
                    else
                    {
                        #region initial weights
                        // Start models are copied to nnewPLSModels together with the current
                        // weights and logged as "start" lines with SEC, RMSECV and RMSEP.
                        for (int i = 0; i < newPLSModels.Count; i++)
                        {
                            nnewPLSModels.Add(newPLSModels[i]);

                            for (int j = 0; j < newPLSModels[i].Eqa_nw; j++)
                            {
                                nnewPLSModels[i].rPLS_w[j] = rpls_weights[i, j];
                            }

                            reportText += "start\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].Sec.ToString("0.000") + "\t" + newPLSModels[i].Rmsecv.ToString("0.000") + "\t" + newPLSModels[i].Rmsep.ToString("0.000") + "\t\n";
                        }

                        // The weight of point k for constituent i is |B[k] - mean(B)| divided by
                        // the population standard deviation of B, using the factor at index Factor
                        // - 1. For B = 1, 2, 3: mean 2, deviation about 0.816, weights about 1.22,
                        // 0, 1.22. If all coefficients are equal, the deviation is 0 and each
                        // weight is NaN (0/0 in double).
                        double[] r_m = new double[aktiveserie.Nc];
                        double[] r_sd = new double[aktiveserie.Nc];

                        for (int i = 0; i < aktiveserie.Nc; i++)
                        {
                            if (i < newPLSModels.Count)
                            {
                                for (int k = 0; k < newPLSModels[i].Eqa_nw; k++)
                                {
                                    r_m[i] += (double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k];
                                }
                                r_m[i] = r_m[i] / newPLSModels[i].Eqa_nw;

                                for (int k = 0; k < newPLSModels[i].Eqa_nw; k++)
                                {
                                    r_sd[i] += ((double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k] - r_m[i]) * ((double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k] - r_m[i]);

                                }
                                r_sd[i] = Math.Sqrt(r_sd[i] / newPLSModels[i].Eqa_nw);

                                for (int k = 0; k < newPLSModels[i].Eqa_nw; k++)
                                {
                                    rpls_weights[i, k] = Math.Abs((double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k] - r_m[i]) / r_sd[i];
                                }

                            }
                        }

                        #endregion

                        #region rpls loop
                        // factor is the last selected factor of the first constituent's start
                        // model, or 1 if none is selected. With fix set, the -1000 * factor code
                        // pins it for all later builds.
                        int factor = 1;
                        if (newPLSModels.Count > 0)
                        {
                            for (int i = 0; i < newPLSModels[0].factors.Count; i++)
                            {
                                if (newPLSModels[0].factors.ElementAt(i).Selected) factor = newPLSModels[0].factors.ElementAt(i).Fac;
                            }
                        }

                        if (fix)
                        {
                            script_wait = true;
                            bw.ReportProgress(-1000 * factor);
                            while (script_wait) { System.Threading.Thread.Sleep(200); }
                        }

                        // -999 turns cross validation off for the runs. cv keeps the original
                        // index for restoring.
                        if (cvstop)
                        {
                            script_wait = true;
                            bw.ReportProgress(-999);
                            while (script_wait) { System.Threading.Thread.Sleep(200); }
                        }


                        // Each run reports its number, requests a build and then compares models
                        // per constituent. The loop ends after the run where run equals maxruns;
                        // with maxruns 3, builds follow for runs 1, 2 and 3.
                        int run = 1;
                        bool xyz = true;
                        while (xyz)
                        {
                            newPLSModels = new ObservableCollection<PLSModel>();

                            // Counter handshake: code -1 with run as the user state.
                            script_wait = true;
                            bw.ReportProgress(-1, run);
                            while (script_wait) { System.Threading.Thread.Sleep(200); }
                            script_wait = true;
                            bw.ReportProgress(0);
                            while (script_wait) { System.Threading.Thread.Sleep(200); }

                            if (stopped) 
                            {
                                args1.Cancel = true; return;
                            }

                            for (int i = 0; i < newPLSModels.Count; i++)
                            {
                                // A new model replaces the kept one only when it is strictly
                                // better on the chosen criterion. rpls_weights still holds this
                                // run's weights at this point, so the kept model records the
                                // weights it was built with.
                                if (parameter == 1 && nnewPLSModels[i].Rmsecv > newPLSModels[i].Rmsecv)
                                {
                                    nnewPLSModels.RemoveAt(i);
                                    nnewPLSModels.Insert(i, newPLSModels[i]);
                                    for (int j = 0; j < newPLSModels[i].Eqa_nw; j++)
                                    {
                                        nnewPLSModels[i].rPLS_w[j] = rpls_weights[i, j];
                                    }

                                    reportText += run.ToString() + "\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].Sec.ToString("0.000") + "\t" + newPLSModels[i].Rmsecv.ToString("0.000") + "\t" + newPLSModels[i].Rmsep.ToString("0.000") + "\t\n";
                                }
                                else if (parameter == 2 && nnewPLSModels[i].Rmsep > newPLSModels[i].Rmsep)
                                {
                                    nnewPLSModels.RemoveAt(i);
                                    nnewPLSModels.Insert(i, newPLSModels[i]);
                                    for (int j = 0; j < newPLSModels[i].Eqa_nw; j++)
                                    {
                                        nnewPLSModels[i].rPLS_w[j] = rpls_weights[i, j];
                                    }

                                    reportText += run.ToString() + "\t" + newPLSModels[i].Name + "\t" + newPLSModels[i].Sec.ToString("0.000") + "\t" + newPLSModels[i].Rmsecv.ToString("0.000") + "\t" + newPLSModels[i].Rmsep.ToString("0.000") + "\t\n";
                                }
                            }

                            // Weights for the next run always come from this run's models, whether
                            // or not those models were kept.
                            r_m = new double[aktiveserie.Nc];
                            r_sd = new double[aktiveserie.Nc];

                            for (int i = 0; i < aktiveserie.Nc; i++)
                            {
                                if (i < newPLSModels.Count)
                                {
                                    for (int k = 0; k < newPLSModels[i].Eqa_nw; k++)
                                    {
                                        r_m[i] += (double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k];
                                    }
                                    r_m[i] = r_m[i] / newPLSModels[i].Eqa_nw;

                                    for (int k = 0; k < newPLSModels[i].Eqa_nw; k++)
                                    {
                                        r_sd[i] += ((double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k] - r_m[i]) * ((double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k] - r_m[i]);

                                    }
                                    r_sd[i] = Math.Sqrt(r_sd[i] / newPLSModels[i].Eqa_nw);

                                    for (int k = 0; k < newPLSModels[i].Eqa_nw; k++)
                                    {

                                        rpls_weights[i, k] = Math.Abs((double)newPLSModels[i].factors[newPLSModels[i].Factor - 1].B[k] - r_m[i]) / r_sd[i];
                                    }

                                }
                            }

                            if (run == maxruns) xyz = false;
                            run += 1;
                        }
                        #endregion

                        // The kept models become the result collection shown by the completion
                        // handler.
                        newPLSModels = new ObservableCollection<PLSModel>();
                        for (int i = 0; i < nnewPLSModels.Count; i++) newPLSModels.Add(nnewPLSModels[i]);


                    }
                };
                // Uses the same progress codes as BVSPLS but without the log text; positive codes
                // are ignored here.
                bw.ProgressChanged += (o, args) =>
                {
                    int mm = args.ProgressPercentage;
                    if (mm < -1000)
                    {
                        if (!EXPERT)
                            myPLSFactors.Value = (int)Math.Min((double)aktiveserie.Ns / 10, mm / -1000);
                        script_wait = false;
                    }
                    else if (mm == -999)
                    {
                        myPLSCVtype.SelectedIndex = 0; //Cross Validation off
                        script_wait = false;
                    }
                    else if (mm < 0)
                    {
                        myTextBox1La.Content = ((args.UserState ?? mm * -1).ToString() + "/" + maxruns.ToString());

                        script_wait = false;
                    }
                    else if (mm == 0)
                        OnNewPLSModelStart(false, 30 + mode);
                };
                // On cancel, the input screen returns and the cross validation and factor settings
                // are restored.
                bw.RunWorkerCompleted += (o, args1) =>
                {
                    script_wait = false;
                    if (args1.Cancelled)
                    {
                        myRunningOutputLeft.Visibility = Visibility.Hidden;
                        RunningOutputGrid.Visibility = Visibility.Hidden;
                        myNewPLSModelData.ItemsSource = null;
                        myNewPLSModelData.Items.Clear();
                        myNewPLSModelData.Items.Refresh();
                        myNewPLSModelGrid.Visibility = Visibility.Hidden;
                        myModelOutputLeft.Visibility = Visibility.Hidden;
                        myNewPLSModelInputGrid.Visibility = Visibility.Visible;
                        myModelingLeft.Visibility = Visibility.Visible;
                        newPLSModels = new ObservableCollection<PLSModel>();

                        myPLSCVtype.SelectedIndex = cv; //Cross Validation
                        myPLSFactors.Value = fac;
                    }
                    else
                    {
                        pb.Value = 0;
                        TaskbarItemInfo.ProgressValue = 0;

                        DateTime dt = DateTime.Now;

                        // Report page for rPLS: settings, the per-run log of kept models and the
                        // date, closed as a time-stamped PDF under pathname.
                        doc.WriteToDocument(docu, "", true);
                        doc.WriteToDocument(docu, "rPLS settings:", 0);
                        doc.WriteToDocument(docu, "\nCriterion: \t" + myBVST.SelectedValue.ToString() + "\n", false);
                        if (PLSTFileList.SelectedIndex > 0) doc.WriteToDocument(docu, "Test set: \t" + PLSTFileList.SelectedValue.ToString() + "\n", false);
                        doc.WriteToDocument(docu, "Iterations: \t" + maxruns.ToString() + "\n", false);
                        doc.WriteToDocument(docu, "\nrPLS steps:\n\n", false);

                        reportText = "Pass\tConstituent\tSEC\tRMSECV\tSEP\t\n" + reportText;
                        doc.WriteToDocument(docu, reportText, false);

                        doc.WriteToDocument(docu, "\n\nDate: " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", dt) + "", false);
                        doc.CloseDocument(docu, pathname + "\\PLS_" + aktiveserie.Name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".pdf");

                        ClearScreen();
                        myNewPLSModelGrid.Visibility = Visibility.Visible;
                        myModelOutputLeft.Visibility = Visibility.Visible;
                        myNewPLSModelData.Visibility = Visibility.Visible;

                        myNewOptionsBtn.Visibility = Visibility.Visible;
                        myNewPLSModelData.AutoGenerateColumns = false;
                        myNewPLSModelData.ItemsSource = newPLSModels;
                        myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Visible;
                        myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Visible;

                        // This reads the control's current index, which is still 0 if the -999
                        // code turned cross validation off. cv is restored only after this column
                        // setup.
                        if (myPLSCVtype.SelectedIndex == 0)
                        {
                            myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Hidden;
                        }

                        if (myBVST.SelectedValue.ToString() != "RMSEP")
                        {
                            myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Hidden;
                            myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Hidden;
                        }

                        if (PLSRFileList.SelectedIndex < 1)
                        {
                            myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Hidden;
                        }

                        myNewBackBtn.IsEnabled = true;
                        myNewPLSModelData.SelectedIndex = 0;
                        TabControlPLS1.Width = PLSc0.ActualWidth + PLSc1.ActualWidth - 0.5 * (PLSc0.ActualWidth + PLSc1.ActualWidth);
                        TabControlPLS2.Width = PLSc0.ActualWidth + PLSc1.ActualWidth - 0.5 * (PLSc0.ActualWidth + PLSc1.ActualWidth);

                        // Restores the settings the worker may have changed through the -999 and
                        // factor codes.
                        myPLSCVtype.SelectedIndex = cv; //Cross Validation
                        myPLSFactors.Value = fac;

                        RBPLSgH.IsChecked = true; //general PLS model
                        myNMPCA2Dbelown.Value = 1; //First PC on x-axis
                        myNMPCA2Dleftn.Value = 2;  //Second PC on y-axis
                        myNMPCA3Dx.Value = 1; //First PC on x-axis
                        myNMPCA3Dy.Value = 2; //Second PC on y-axis
                        myNMPCA3Dz.Value = 3;//Third PC on z-axis
                        OnNewPLSModelMouseUp();
                    }
                };
                bw.RunWorkerAsync();
            }

        }
    }
}
