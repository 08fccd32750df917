/*
 * Builds a PCA calibration model on a background thread from the active spectral series. Spectra
 * are pretreated and cut to the selected wavelength columns, then wrapped as CVSample records in a
 * working list. Optional reference replicates are centred per sample name and appended to every
 * training set. An outer loop cross-validates over groups to get Q2 per factor, picks a factor
 * count by a stop rule, and removes samples whose mean leverage or Hotelling T² is too high. The
 * final PCA is fitted on the remaining samples, and its scores, correlations and residual errors
 * are stored as PCAFactor entries on model, with report text going to window.docu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using ClosedXML.Excel;
using Accord.Collections;
using Accord.Statistics;
using Accord.MachineLearning;
using System.Linq;
using Accord.Math;
using Accord;
using System.Windows;
using Accord.Statistics.Analysis;
using Accord.Statistics.Testing;
using System.Management;
using OxyPlot;
using OxyPlot.Wpf;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Documents;
using System.Runtime.CompilerServices;

namespace GarteTix
{
    public partial class MainWindow
    {
        private sealed partial class PCACalibrationRun
        {
            /// <summary>
            /// Runs as the BackgroundWorker DoWork handler. It pretreats and cuts the spectra,
            /// cross-validates to pick the number of factors, drops outliers over several passes,
            /// then fits the final PCA model, stores it with its factor statistics and writes the
            /// PDF report. Each "window.wait = true; ReportProgress; sleep while window.wait" block hands
            /// control to the UI thread and blocks this worker until the progress handler clears
            /// window.wait.
            /// </summary>
            internal void OnDoWork(object o, DoWorkEventArgs args1)
            {
                BackgroundWorker bw = o as BackgroundWorker;
                // nw is the field shared with the rest of the run. It holds the spectral point
                // count of window.spc, and its value decides below whether spectra or lab
                // constituents become the variables.
                nw = window.spc.nw;
                float[] osc = new float[nw];
                float[] osc2 = new float[nw];
                // R1 has a row for every spectrum in the series, including deleted ones. Samples
                // flagged in l_delete are only dropped later, when the CVSample list is built.
                float[,] R1 = new float[window.spc.ns, nw];
                // Both prediction holders are created on first use, so the offset fields written
                // below always have an object to land in.
                if (window.nmdl5 == null) window.nmdl5 = new PredictionNew();
                if (window.nmdl == null) window.nmdl = new PredictionNew();
                // Clearing mscmean here means a value left from an earlier run is not stored with
                // this model.
                window.mscmean = null;

                bool negativeValueFound = false;
                // For scatt 8, the column mean and the sample standard deviation of every spectral
                // point are computed over all ns spectra, then handed to pretreat through mscmean1
                // and emsc_vector. Example: a column holding 1, 2 and 3 gets mean 2 and standard
                // deviation sqrt(2 / 2) = 1.
                if (scatt == 8)
                {
                    window.mscmean1 = new float[window.spc.nw];
                    for (int j = 0; j < window.spc.nw; j++)
                    {
                        for (int i = 0; i < window.spc.ns; i++)
                        {
                            window.mscmean1[j] += window.spc.l_spect[i, j];
                        }
                        window.mscmean1[j] = window.mscmean1[j] / window.spc.ns;
                    }
                    window.emsc_vector = new float[window.spc.nw];
                    for (int j = 0; j < window.spc.nw; j++)
                    {
                        for (int i = 0; i < window.spc.ns; i++)
                        {
                            window.emsc_vector[j] += (window.spc.l_spect[i, j] - window.mscmean1[j]) * (window.spc.l_spect[i, j] - window.mscmean1[j]);
                        }
                        window.emsc_vector[j] = (float)Math.Sqrt(window.emsc_vector[j] / (window.spc.ns - 1));
                    }
                }

                // Every value is raised to PCASquare. A negative value only sets negativeValueFound and leaves
                // that cell at 0, and the whole power transform is later thrown away.
                for (int i = 0; i < window.spc.ns; i++)
                {
                    for (int j = 0; j < window.spc.nw; j++)
                    {
                        if (window.spc.l_spect[i, j] < 0)
                        {
                            negativeValueFound = true;
                        }
                        else R1[i, j] = (float)Math.Pow(window.spc.l_spect[i, j], PCASquare);
                    }
                }

                // Both plain offsets are reset before pretreat, and whatever preoffset and
                // postoffset hold after the call is copied into ppreoffset and ppostoffset. The
                // column selection below starts at preoffset and stops postoffset points before
                // the end.
                window.nmdl.ppreoffset = 0;
                window.nmdl.ppostoffset = 0;
                R1 = window.pretreat(R1, window.spc.ns, window.spc.nw, scatt, der, der0, der1, der2, der3, 0, null, window.emsc_vector, window.spc.nw1);
                window.nmdl.ppreoffset = window.nmdl.preoffset;
                window.nmdl.ppostoffset = window.nmdl.postoffset;
                // For MSC and EMSC, the mean spectrum left in mscmean is also kept in mscmean1.
                if (scatt == 4 || scatt == 5) window.mscmean1 = window.mscmean;

                // On a negative value, R1 is rebuilt by pretreating the raw l_spect with the same
                // offset reset and copy as above. The selected columns and the stored offsets then
                // describe untransformed spectra.
                if (negativeValueFound)
                {
                    R1 = new float[window.spc.ns, window.spc.nw];
                    System.Windows.MessageBox.Show("Negative spectrum value.\r\nNo transformation of x data possible.");
                    window.nmdl.ppreoffset = 0;
                    window.nmdl.ppostoffset = 0;
                    R1 = window.pretreat(window.spc.l_spect, window.spc.ns, window.spc.nw, scatt, der, der0, der1, der2, der3, 0, null, window.emsc_vector, window.spc.nw1);
                    window.nmdl.ppreoffset = window.nmdl.preoffset;
                    window.nmdl.ppostoffset = window.nmdl.postoffset;
                    if (scatt == 4 || scatt == 5) window.mscmean1 = window.mscmean;
                    nw = window.spc.nw;
                    negativeValueFound = false;
                }

                float[,] R1_A = new float[window.spc.ns, eqa_nw];
                bool ooo = false;
                // Two passes over the columns use the same test. The first only counts the kept
                // points so R1_A can be sized, and the second copies them and records each kept
                // index in selIdx. A point is kept when its distance from preoffset is a multiple
                // of rf, it lies before the postoffset tail, its wavelength sw + i * wi is inside
                // swll..swlu, and it is not strictly inside either exclusion band. Example: sw =
                // 1100, wi = 2, rf = 2, preoffset 0 and range 1100..1110 keep i = 0, 2 and 4.
                eqa_nw = 0;
                for (int i = window.nmdl.preoffset; i < nw; i++)
                {
                    // An exclusion band whose lower and upper bounds are equal excludes nothing,
                    // because every wavelength is then either at most or at least that value.
                    if ((i - window.nmdl.preoffset) % rf == 0 &&
                            i < nw - window.nmdl.postoffset &&
                            window.spc.sw + (i) * window.spc.wi >= swll &&
                            window.spc.sw + (i) * window.spc.wi <= swlu &&
                            ((window.spc.sw + (i) * window.spc.wi <= swell || window.spc.sw + (i) * window.spc.wi >= swelu)) &&
                            ((window.spc.sw + (i) * window.spc.wi <= swe2ll || window.spc.sw + (i) * window.spc.wi >= swe2lu)))
                    {
                        eqa_nw++;
                    }
                }
                R1_A = new float[window.spc.ns, eqa_nw];
                eqa_nw = 0;
                List<int> selIdx = new List<int>();
                for (int i = window.nmdl.preoffset; i < nw; i++)
                {
                    if ((i - window.nmdl.preoffset) % rf == 0 &&
                            i < nw - window.nmdl.postoffset &&
                            window.spc.sw + (i) * window.spc.wi >= swll &&
                            window.spc.sw + (i) * window.spc.wi <= swlu &&
                            ((window.spc.sw + (i) * window.spc.wi <= swell || window.spc.sw + (i) * window.spc.wi >= swelu)) &&
                            ((window.spc.sw + (i) * window.spc.wi <= swe2ll || window.spc.sw + (i) * window.spc.wi >= swe2lu)))
                    {
                        // Column eqa_nw of R1_A takes column i of the pretreated matrix. R1_A
                        // columns therefore run in wavelength order, and selIdx[c] maps column c
                        // back to its spectral index.
                        for (int j = 0; j < window.spc.ns; j++) R1_A[j, eqa_nw] = R1[j, i];
                        selIdx.Add(i);
                        eqa_nw++;
                    }
                }

                // With no kept point there is nothing to model. Progress code -12 is sent, and the
                // run ends as cancelled before any model state is written.
                if (eqa_nw < 1)
                {
                    bw.ReportProgress(-12);
                    args1.Cancel = true;
                    return;
                }

                // oi has one byte per spectral point and is not written again in this method
                // before it becomes model.Oi.
                byte[] oi = new byte[nw];
                string[] sn = new string[window.spc.ns];
                // e is the working sample list. Cross-validation groups are drawn from it and
                // outliers are removed from it between passes, so after the loop it holds the
                // samples of the final model.
                List<CVSample> e = new List<CVSample>();
                string[] variableNames = null;

                // When the series has no spectral points, the lab constituents take the place of
                // the variables. Their names are kept in variableNames and stored as model.Variables at the
                // end.
                if (nw == 0)
                {
                    window.spc.nw = window.spc.nc - 1;
                    eqa_nw = window.spc.nw;
                    R1 = new float[window.spc.ns, window.spc.nw];
                    variableNames = new string[window.spc.nw];
                    int u = 0;
                    for (int j = 0; j < window.spc.nc; j++)
                    {
                        for (int i = 0; i < window.spc.ns; i++)
                        {
                            R1[i, u] = (float)window.spc.l_lab[i, j];
                        }
                        variableNames[u] = window.spc.const_name[j];
                        u++;
                    }
                }

                // k counts the kept samples and becomes nd, the number of samples before outlier
                // removal, which is stored as model.All.
                int k = 0;
                double[][] res = null;
                for (int j = 0; j < window.spc.ns; j++)
                {
                    // Only samples whose l_delete flag is 0 enter the calibration. Position keeps
                    // the one-based series index j + 1, which outlier removal and the final sample
                    // records use to find a sample again.
                    if (window.spc.l_delete[j] == 0)
                    {

                        // wnw and wnc record the column count and the constituent count; they are
                        // set again for each sample with the same values.
                        wnw = eqa_nw; wnc = window.spc.nc;
                        CVSample f = new CVSample();
                        f.Name = window.spc.l_samplename[j];
                        f.Date = window.spc.l_datetimes[j];
                        // Lab receives every constituent value of the sample, and Inn receives its
                        // selected, pretreated spectral columns.
                        for (int i = 0; i < window.spc.nc; i++)
                        {
                            f.Lab[i] = window.spc.l_lab[j, i];
                        }
                        f.Nc = window.spc.nc;
                        sn[k] = window.spc.l_samplename[j];
                        for (int i = 0; i < eqa_nw; i++)
                        {
                            bool add = false;
                            f.Inn[i] = R1_A[j, i];
                        }
                        k++;
                        f.Position = j + 1;
                        e.Add(f);
                    }
                }
                int nd = k;
                double[][] referenceResiduals = null, rres2 = null;
                // Reference spectra are taken at the same points as the calibration columns, the
                // indices kept in selIdx. Each replicate is then centred on the mean of all replicates
                // that share its name, so only the within-sample variation remains.
                if (rserie != null)
                {
                    // Each reference replicate becomes one row of eqa_nw values taken at the
                    // calibration columns, and rres2 gets a single zero per replicate.
                    referenceResiduals = new double[rserie.Ns][];
                    rres2 = new double[rserie.Ns][];
                    for (int i = 0; i < rserie.Ns; i++)
                    {
                        referenceResiduals[i] = new double[eqa_nw];
                        rres2[i] = new double[1];

                        for (int j = 0; j < eqa_nw; j++)
                        {
                            referenceResiduals[i][j] = l_rspec[i, selIdx[j]];
                        }
                        rres2[i][0] = 0;
                    }

                    // Replicate names are gathered in a set, so each distinct name is centred
                    // once, however many replicates carry it.
                    HashSet<string> replicateNames = new HashSet<string>();
                    for (int j = 0; j < rserie.samples.Count; j++)
                    {
                        replicateNames.Add(rserie.samples.ElementAt(j).Name);
                    }
                    for (int u = 0; u < replicateNames.Count; u++)
                    {
                        double[] means = new double[eqa_nw];
                        int replicateCount = 0;
                        // Example: three replicates named A with values 1, 2 and 3 at a column
                        // have mean 2 and keep -1, 0 and 1 there. The loops pair row i of
                        // referenceResiduals with rserie.samples element i, so both must list the
                        // replicates in the same order.
                        for (int i = 0; i < referenceResiduals.GetLength(0); i++)
                        {
                            if ((replicateNames.ElementAt(u) == rserie.samples.ElementAt(i).Name))
                            {
                                for (int j = 0; j < eqa_nw; j++)
                                {
                                    means[j] += referenceResiduals[i][j];
                                }
                                replicateCount++;
                            }
                        }
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            means[j] /= replicateCount;
                        }
                        for (int i = 0; i < referenceResiduals.GetLength(0); i++)
                        {
                            if ((replicateNames.ElementAt(u) == rserie.samples.ElementAt(i).Name))
                            {
                                for (int j = 0; j < eqa_nw; j++)
                                {
                                    referenceResiduals[i][j] -= means[j];
                                }
                            }
                        }
                    }
                }

                // res2 receives each group's test-set scores. chosenFactor holds the zero-based
                // factor choice that survives into the final model, and max bounds the factor
                // ceiling.
                double[][] res2 = null;
                int chosenFactor = 0;
                int max = maxFactor;
                string[,] tt = null; double[] importance = new double[30];
                // First pause: progress 0 is sent once, before any pass runs.
                window.wait = true;
                bw.ReportProgress(0);
                while (window.wait) System.Threading.Thread.Sleep(300);

                // Pass u runs cross-validation and, while u < outlpasses, also marks and removes
                // outliers. The loop ends early when a pass removes nothing. The extra last pass
                // only re-runs cross-validation on the cleaned set and, finding no outliers,
                // leaves through the same break.
                for (int u = 0; u < outlpasses + 1; u++)
                {
                    bool outlierFound = false;

                    // CVtype 2 and 4 order the samples by Out before grouping. CVtype 5 orders
                    // them by the fractional part of Inn[0] * 1000, which gives a scrambled but
                    // repeatable order: 0.12345 becomes 123.45 and sorts by 0.45.
                    if (CVtype == 2 || CVtype == 4)
                    {
                        e = e.OrderBy(p => p.Out).ToList();
                    }
                    else if (CVtype == 5)
                    {
                        e = e.OrderBy(p => (p.Inn[0] * 1000) % 1).ToList();

                    }

                    // sns is this pass's sample count and falls as outliers are removed, which can
                    // lower the factor ceiling and the automatic group count in later passes.
                    int sns = e.Count;
                    
                    

                    List<int> outlierPositions = new List<int>();
      
                    // The factor ceiling grows with sample count and never exceeds max. Example:
                    // 120 samples give min(max, 15), and 40 give min(max, 5).
                    if (sns > 1000) factorsused = Math.Min(max, 25);
                    else if (sns > 500) factorsused = Math.Min(max, 25);
                    else if (sns > 200) factorsused = Math.Min(max, 20);
                    else if (sns > 100) factorsused = Math.Min(max, 15);
                    else if (sns > 50) factorsused = Math.Min(max, 8);
                    else factorsused = Math.Min(max, 5);

                    // groups starts from the user setting CVg. CVtype 0 forces one group. CVtype
                    // 6, 7 and 8 replace the setting with the number of distinct calendar days,
                    // distinct years, or distinct integer values of constituent CVcat.
                    groups = CVg;
                    if (CVtype == 0)
                    {
                        groups = 1; CVg = 1;
                    }
                    else if (CVtype == 6)
                    {
                        // Besides counting groups, each of these grouping types caps factorsused
                        // at the size of its smallest group. Example: days holding 12, 4 and 9
                        // samples limit factorsused to 4.
                        HashSet<DateTime> UniqueValues = new HashSet<DateTime>();
                        for (int i = 0; i < e.Count; i++)
                        {
                            UniqueValues.Add(e[i].Date.Date);
                        }
                        groups = UniqueValues.Count;

                        int[] numberOfPerDate = new int[groups];
                        for (int i = 0; i < e.Count; i++)
                        {
                            for (int j = 0; j < groups; j++)
                            {
                                DateTime today = UniqueValues.ElementAt(j);
                                if (today == e[i].Date.Date)
                                {
                                    numberOfPerDate[j]++;
                                }
                            }
                        }
                        factorsused = Math.Min(factorsused, Matrix.Min(numberOfPerDate));
                    }
                    else if (CVtype == 7)
                    {
                        HashSet<int> UniqueValues = new HashSet<int>();
                        for (int i = 0; i < e.Count; i++)
                        {
                            UniqueValues.Add(e[i].Date.Year);
                        }
                        groups = UniqueValues.Count;

                        int[] numberOfPerDate = new int[groups];
                        for (int i = 0; i < e.Count; i++)
                        {
                            for (int j = 0; j < groups; j++)
                            {
                                int today = UniqueValues.ElementAt(j);
                                if (today == e[i].Date.Year)
                                {
                                    numberOfPerDate[j]++;
                                }
                            }
                        }
                        factorsused = Math.Min(factorsused, Matrix.Min(numberOfPerDate));
                    }
                    else if (CVtype == 8)
                    {
                        HashSet<int> UniqueValues = new HashSet<int>();
                        for (int i = 0; i < e.Count; i++)
                        {
                            // The category value is truncated to int, so 2.7 and 2.2 fall into the
                            // same group 2.
                            UniqueValues.Add((int)e[i].Lab[CVcat]);
                        }
                        groups = UniqueValues.Count;

                        int[] numberOfPerDate = new int[groups];
                        for (int i = 0; i < e.Count; i++)
                        {
                            for (int j = 0; j < groups; j++)
                            {
                                if (UniqueValues.ElementAt(j) == (int)e[i].Lab[CVcat])
                                {
                                    numberOfPerDate[j]++;
                                }
                            }
                        }
                        factorsused = Math.Min(factorsused, Matrix.Min(numberOfPerDate));
                    }
                    // Special group settings work as follows: 0 picks the count from the sample
                    // size, -1 means leave-one-out with one group per sample, and a count larger
                    // than the sample count is cut to it. Example: 80 samples with setting 0 give
                    // 10 groups, and 20 samples give 20 / 3 = 6.
                    if (groups != 1)
                    {
                        if (groups == 0)
                        {
                           


                            if (sns > 1000) groups = 2;
                            else if (sns > 500) groups = 3;
                            else if (sns > 200) groups = 4;
                            else if (sns > 100) groups = 6;
                            else if (sns > 50) groups = 10;
                            else if (sns > 24) groups = 12;
                            else groups = (int)(sns / 3);
                        }
                        else if (groups == -1)
                        {
                            groups = sns;
                        }
                        else if (groups > sns)
                        {
                            groups = sns;
                        }
                    }

                    window.wait = true;
                    bw.ReportProgress(0);
                    while (window.wait) System.Threading.Thread.Sleep(300);

                    int n = e.Count;
                    // tt is a label table with factor rows and one column per group. Q2 has one
                    // row per factor: column 0 holds the group average, filled after the loop, and
                    // column j + 1 holds group j.
                    tt = new string[factorsused + 3, groups + 1];
                    Q2 = new double[factorsused, groups + 1];

                    // For each group j, getCVGroups splits e into two sets: inputs3, the rows the
                    // PCA learns from, and inputs2, the rows it is scored on. pos2 and pos3 hold
                    // their Position values.
                    for (int j = 0; j < groups; j++)
                    {
                        int counter1 = 0;
                        int counter2 = 0;
                        double[][] inputs2 = null;
                        double[][] inputs3 = null;
                        int[] pos2 = null;
                        int[] pos3 = null;
                        MainWindow.CVGroups cvGroups = window.getCVGroups(e, CVtype, eqa_nw, groups, j, CVcat);
                        inputs2 = cvGroups.inputs2;
                        inputs3 = cvGroups.inputs3;
                        pos2 = cvGroups.pos2;
                        pos3 = cvGroups.pos3;
                        counter1 = cvGroups.count2;
                        counter2 = cvGroups.count3;
                        // With a single group, the training set is replaced by a copy of the test
                        // set. Q2 then measures fit on the same rows rather than prediction of
                        // unseen ones.
                        if (groups == 1)
                        {
                            inputs3 = inputs2.Clone() as double[][];
                            pos3 = pos2.Clone() as int[];
                            counter2 = counter1;
                        }
                        // The centred reference replicates are appended below the training rows,
                        // scaled by PCARfactor and by sqrt((training rows - 11) / (replicates -
                        // 1)). Example: 61 training rows and 11 replicates give sqrt(50 / 10) =
                        // 2.24. They enter only inputs3, so they shape the components but get no
                        // Q2 or leverage of their own.
                        if (rserie != null)
                        {


                            double[][] rtri = new double[referenceResiduals.GetLength(0) + inputs3.GetLength(0)][];
                            for (int q = 0; q < inputs3.GetLength(0); q++)
                            {
                                rtri[q] = new double[eqa_nw];
                                for (int w = 0; w < eqa_nw; w++)
                                {
                                    rtri[q][w] = inputs3[q][w];
                                }
                            }
                            for (int q = 0; q < referenceResiduals.GetLength(0); q++)
                            {
                                rtri[q + inputs3.GetLength(0)] = new double[eqa_nw];
                                for (int w = 0; w < eqa_nw; w++)
                                {
                                    rtri[q + inputs3.GetLength(0)][w] = (referenceResiduals[q][w]* PCARfactor) * Math.Sqrt((float)(inputs3.GetLength(0) - 10 - 1) / (float)(referenceResiduals.GetLength(0) - 1));
                                }
                            }
                                
                            inputs3 = rtri;
                            

                        }





                        // A new PCA is fitted for every group and kept in the pca field; the final
                        // model further down replaces it.
                        pca = new PrincipalComponentAnalysis(inputs3, AnalysisMethod.Center);

                        // No more components than variables can be extracted. This cap carries
                        // over to later groups, later passes and the final model.
                        factorsused = Math.Min(factorsused, eqa_nw);
                        pca.NumberOfOutputs = factorsused;
                        pca.Method = PrincipalComponentMethod.Center;
                        // PCAMethod 1 standardizes each variable. In that case, every manual
                        // projection below divides by StandardDeviations so that it stays on the
                        // same scale as the learned components.
                        if (PCAMethod == 1) pca.Method = PrincipalComponentMethod.Standardize;
                        pca.Learn(inputs3);
                        res2 = pca.Transform(inputs2);
                        // testSumOfSquares is the total centred sum of squares of the test rows and is the
                        // denominator of Q2.
                        double testSumOfSquares = 0;
                        // In standardized mode, each deviation from the training mean is divided
                        // by the training standard deviation before squaring, matching the scale
                        // of the scores.
                        for (int ch = 0; ch < inputs2.GetLength(0); ch++)
                        {
                            for (int r = 0; r < eqa_nw; r++)
                            {
                                if (PCAMethod == 1) testSumOfSquares += (inputs2[ch][r] - pca.Means[r]) / pca.StandardDeviations[r] * ((inputs2[ch][r] - pca.Means[r]) / pca.StandardDeviations[r]);
                                else testSumOfSquares += (inputs2[ch][r] - pca.Means[r]) * (inputs2[ch][r] - pca.Means[r]);
                            }
                        }
                        // Q2 is built cumulatively. ff1 is rebuilt for each factor p and holds
                        // only that factor's score times vector, while pres keeps adding its
                        // squared size. Q2[p, j + 1] is therefore the percentage of the test rows'
                        // centred sum of squares reached by the reconstructions of factors 0..p.
                        // Example: contributions of 40 and then 30 out of 100 give Q2 values of
                        // 40, then 70.
                        double[][] ff1 = new double[inputs2.GetLength(0)][];

                        double pres = 0;
                        for (int p = 0; p < factorsused; p++)
                        {
                            for (int q = 0; q < inputs2.GetLength(0); q++)
                            {
                                ff1[q] = new double[eqa_nw];
                                for (int h = 0; h < eqa_nw; h++)
                                {
                                    ff1[q][h] = ff1[q][h] + res2[q][p] * pca.ComponentVectors[p][h];
                                }
                            }
                            for (int q = 0; q < inputs2.GetLength(0); q++)
                            {
                                for (int h = 0; h < eqa_nw; h++)
                                {
                                    pres += (ff1[q][h] * ff1[q][h]);
                                }
                            }
                            
                            double cumulativeProportion = pca.Components.ElementAt(p).CumulativeProportion;
                            Q2[p, j + 1] = pres / testSumOfSquares * 100;
                        }

                        // Progress j + 1 reports that group j is finished.
                        window.wait = true;
                        bw.ReportProgress(j + 1);
                        while (window.wait) System.Threading.Thread.Sleep(300);
                        // Only the header cells of tt are written here: the corner label, the
                        // group title and the one-based factor numbers.
                        for (int m = 0; m < factorsused; m++)
                        {
                            tt[0, 0] = "Factor";
                            tt[0, j + 1] = "Group " + (j + 1);
                            tt[m + 1, 0] = "" + (m + 1);
                        }

                        // The per-group choice sel is zero-based and starts at the last factor. It
                        // moves to the first factor with the highest Q2, and ties keep the earlier
                        // factor. If no Q2 is above 0, sel stays at the last factor.
                        int sel = factorsused - 1;
                        double maxs = 0;
                        int peakFactor = 0;
                        for (int p = 0; p < factorsused; p++)
                        {
                            if (Q2[p, j + 1] > maxs)
                            {
                                maxs = Q2[p, j + 1];
                                peakFactor = p;
                                sel = p;
                            }
                        }
                        // Rules 1 to 4 step back from the peak while the previous factor keeps
                        // more than 99, 98, 95 or 90 percent of the current Q2, never going below
                        // index 1. Example with rule 3 and Q2 = 40, 70, 78, 80: 78 / 80 = 0.975
                        // moves sel to 2, then 70 / 78 = 0.897 stops, so three factors are chosen.
                        if (CVStopRule == 1)
                        {
                            for (int p = peakFactor; p > 1; p--)
                            {
                                if (Q2[p - 1, j + 1] / Q2[p, j + 1] > 0.99) sel = p - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 2)
                        {
                            for (int p = peakFactor; p > 1; p--)
                            {
                                if (Q2[p - 1, j + 1] / Q2[p, j + 1] > 0.98) sel = p - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 3)
                        {
                            for (int p = peakFactor; p > 1; p--)
                            {
                                if (Q2[p - 1, j + 1] / Q2[p, j + 1] > 0.95) sel = p - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 4)
                        {
                            for (int p = peakFactor; p > 1; p--)
                            {
                                if (Q2[p - 1, j + 1] / Q2[p, j + 1] > 0.90) sel = p - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 5)
                        {
                            // Rules 5 to 8 use the same ratios but start from the last factor
                            // instead of the peak, and can go down to index 0. With the Q2 values
                            // above and rule 7, the result is again index 2.
                            for (int p = factorsused; p > 1; p--)
                            {
                                if (Q2[p - 2, j + 1] / Q2[p - 1, j + 1] > 0.99) sel = p - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 6)
                        {
                            for (int p = factorsused; p > 1; p--)
                            {
                                if (Q2[p - 2, j + 1] / Q2[p - 1, j + 1] > 0.98) sel = p - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 7)
                        {
                            for (int p = factorsused; p > 1; p--)
                            {
                                if (Q2[p - 2, j + 1] / Q2[p - 1, j + 1] > 0.95) sel = p - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 8)
                        {
                            for (int p = factorsused; p > 1; p--)
                            {
                                if (Q2[p - 2, j + 1] / Q2[p - 1, j + 1] > 0.90) sel = p - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 9)
                        {
                            // Rule 9 ignores Q2. It compares eigenvalues with their sum divided by
                            // factorsused + 1, walking back from the last factor while the ratio
                            // is under 2. Example: eigenvalues 10, 3 and 1 give 14 / 4 = 3.5. The
                            // values 1 and 3 are under 7 but 10 is not, so sel ends at 0 and one
                            // factor is used.
                            double mean = 0;
                            for (int p = 0; p < factorsused; p++)
                            {
                                mean += pca.Eigenvalues.ElementAt(p);
                            }
                            mean /= factorsused + 1;
                            for (int p = factorsused; p > 0; p--)
                            {
                                if (pca.Eigenvalues.ElementAt(p - 1) / mean < 2) sel = p - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // In outlier passes, each test row gets a mean leverage gH from its group
                        // model. The row is projected onto the first sel + 1 components, and each
                        // squared score is divided by that component's eigenvalue before
                        // averaging. Example: scores 2 and 1 with eigenvalues 4 and 1 give (1 + 1)
                        // / 2 = 1.
                        if (u < outlpasses)
                        {
                            scores2 = new double[sel + 1][]; //factor / sample
                            for (int h = 0; h < inputs2.GetLength(0); h++)
                            {
                                // The CVSample is found by matching Position with pos2[h], and the
                                // break keeps only the first match. A sample gets its gH from the
                                // group where it is a test row.
                                for (int k6 = 0; k6 < e.Count; k6++)
                                {
                                    if (e.ElementAt(k6).Position == pos2[h])
                                    {
                                        for (int o2 = 0; o2 < sel + 1; o2++)
                                        {
                                            scores2[o2] = new double[inputs2.GetLength(0)];
                                            for (int p = 0; p < eqa_nw; p++)
                                            {
                                                if (PCAMethod == 1) scores2[o2][h] += (inputs2[h][p] - pca.Means[p]) / pca.StandardDeviations[p] * pca.ComponentVectors[o2][p];
                                                else scores2[o2][h] += (inputs2[h][p] - pca.Means[p]) * pca.ComponentVectors[o2][p];
                                            }

                                        }
                                        double hSum = 0;
                                        
                                        for (int y = 0; y < sel + 1; y++)
                                        {

                                            hSum += scores2[y][h] * scores2[y][h] / pca.Eigenvalues.ElementAt(y);
                                        }
                                        e.ElementAt(k6).gH = hSum / (sel + 1);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Column 0 of Q2 becomes the mean of the group columns. q2Report gets one line
                    // per factor with the mean Q2 and its ratio to the previous factor; Q2 values
                    // 40 and 70 give a second line of 2, 70 and 1.75.
                    string q2Report = "\r\n";
                    for (int w = 0; w < factorsused; w++)
                    {
                        for (int ss = 0; ss < groups; ss++)
                        {
                            Q2[w, 0] += Q2[w, ss + 1];
                        }
                        Q2[w, 0] = Q2[w, 0] / groups;

                        if (w > 0)
                            q2Report += w + 1 + "\t" + Math.Round(Q2[w, 0], 3) + "\t" + Math.Round(Q2[w, 0] / Q2[w - 1, 0], 2) + "\r\n";
                        else
                            q2Report += w + 1 + "\t" + Math.Round(Q2[w, 0], 3) + "\t\r\n";
                    }

                    // Progress -11 marks the end of cross-validation for this pass.
                    window.wait = true;
                    bw.ReportProgress(-11);
                    while (window.wait) System.Threading.Thread.Sleep(300);

                    // The global choice repeats the per-group stop rules on the averaged Q2. chosenFactor
                    // is zero-based, so chosenFactor + 1 factors are used.
                    double maxQ2 = 0;
                    int maxQ2pos = 0;
                    for (int w = 0; w < factorsused; w++)
                    {
                        if (Q2[w, 0] > maxQ2)
                        {
                            maxQ2 = Q2[w, 0];
                            maxQ2pos = w;
                            chosenFactor = w;
                        }
                    }
                    // Rules 1 to 8 repeat the per-group walks on Q2[w, 0]. Rule 9 is not applied
                    // here but after the final PCA, which is also why no factor count is reported
                    // for it in this pass.
                    if (CVStopRule == 1)
                        {
                            for (int w = maxQ2pos; w > 1; w--)
                            {
                                if (Q2[w - 1, 0] / Q2[w, 0] > 0.99) chosenFactor = w - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 2)
                        {
                            for (int w = maxQ2pos; w > 1; w--)
                            {
                                if (Q2[w - 1, 0] / Q2[w, 0] > 0.98) chosenFactor = w - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 3)
                        {
                            for (int w = maxQ2pos; w > 1; w--)
                            {
                                if (Q2[w - 1, 0] / Q2[w, 0] > 0.95) chosenFactor = w - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 4)
                        {
                            for (int w = maxQ2pos; w > 1; w--)
                            {
                                if (Q2[w - 1, 0] / Q2[w, 0] > 0.90) chosenFactor = w - 1;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 5)
                        {
                            for (int w = factorsused; w > 1; w--)
                            {
                                if (Q2[w - 2, 0] / Q2[w - 1, 0] > 0.99) chosenFactor = w - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 6)
                        {
                            for (int w = factorsused; w > 1; w--)
                            {
                                if (Q2[w - 2, 0] / Q2[w - 1, 0] > 0.98) chosenFactor = w - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 7)
                        {
                            for (int w = factorsused; w > 1; w--)
                            {
                                if (Q2[w - 2, 0] / Q2[w - 1, 0] > 0.95) chosenFactor = w - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else if (CVStopRule == 8)
                        {
                            for (int w = factorsused; w > 1; w--)
                            {
                                if (Q2[w - 2, 0] / Q2[w - 1, 0] > 0.90) chosenFactor = w - 2;
                                else
                                {
                                    break;
                                }
                            }
                        }
                        
                    if (CVStopRule != 9)
                    {
                        window.wait = true;
                        // Progress code -100 - (chosenFactor + 1) passes the chosen factor count to the UI.
                        // Example: chosenFactor = 3 sends -104.
                        bw.ReportProgress(-100 - chosenFactor - 1);
                        while (window.wait) System.Threading.Thread.Sleep(300);
                    }
                    q2Report += "choosen: " + (chosenFactor + 1);
                    // window.stopped is checked once per pass, after the factor choice. A stop
                    // request cancels the run before that pass removes any outlier and before the
                    // model is stored.
                    if (window.stopped)
                            {
                                args1.Cancel = true;
                                return;
                            }
                    if (u < outlpasses)
                    {
                        
                        // Hotelling T² limit for k = chosenFactor + 1 factors and n samples: F critical
                        // value * k(n² - 1) / (n(n - k)). Example: n = 50 and k = 3 give F * 3 *
                        // 2499 / (50 * 47) = F * 3.19. The test needs n > k.
                        FTest ftest = new FTest(0, chosenFactor+1, e.Count - (chosenFactor + 1));
                        T2limit = ftest.CriticalValue * ((float)(chosenFactor + 1) * (float)(e.Count * e.Count - 1)) / (e.Count * (e.Count - (chosenFactor + 1)));
                            
                        // outlType is used as bit flags. Bit 0 tests gH against outlH. Bit 1 tests
                        // gH * (chosenFactor + 1), the sample's Hotelling T², against T2limit.
                        // Example: outlType 3 applies both tests. Each hit adds a report line with
                        // pass, name, gH and T², with ** after the value that failed.
                        for (int p = 0; p < e.Count; p++)
                        {
                            if ((outlType % 2) >= 1 && e.ElementAt(p).gH > outlH)
                            {
                                outliers += (u + 1) + "/" + outlpasses + "\t" + e.ElementAt(p).Name + "\t" + Math.Round(e.ElementAt(p).gH, 2) + "**\t" + Math.Round(e.ElementAt(p).gH * (chosenFactor + 1), 2) + "\n";
                                outlierPositions.Add(e.ElementAt(p).Position);
                                outlierFound = true;
                            }
                            if ((outlType % 4) >= 2 && e.ElementAt(p).gH * (chosenFactor + 1) > T2limit)
                            {
                                    outliers += (u + 1) + "/" + outlpasses + "\t" + e.ElementAt(p).Name + "\t" + Math.Round(e.ElementAt(p).gH, 2) + "\t" + Math.Round(e.ElementAt(p).gH * (chosenFactor + 1), 2)  + "**\n";

                                outlierPositions.Add(e.ElementAt(p).Position);
                                outlierFound = true;
                            }
                        }

                        // Removal matches Position values rather than list indices. A sample that
                        // failed both tests appears twice in outlierPositions.
                        outlierPositions.Sort();
                        for (int p = outlierPositions.Count - 1; p > -1; p--)
                        {
                            for (int j = 0; j < e.Count; j++)
                            {
                                if (e.ElementAt(j).Position == outlierPositions.ElementAt(p)) e.RemoveAt(j);
                            }
                        }
                    }
                    // A pass without outliers ends the loop. Otherwise progress -1 is sent, and
                    // the next pass regroups the reduced list.
                    if (!outlierFound)
                    {
                        break;
                    }
                    else
                    {
                        window.wait = true;
                        bw.ReportProgress(-1);
                        while (window.wait) System.Threading.Thread.Sleep(300);
                    }
                }
                // The outlier table is written only when outliers holds more than five characters.
                if (outliers.Length > 5)
                    window.doc.WriteToDocument(window.docu, "Outliers:\n\nPass\tName\tgH\tT2\n" + outliers, true);

                // The final model learns from every sample left in e, with no group held out.
                double[][] finalInputs = new double[e.Count][];
                sn = new string[e.Count];
                for (int i = 0; i < e.Count; i++)
                {
                    finalInputs[i] = new double[eqa_nw];
                    for (int j = 0; j < eqa_nw; j++)
                    {
                        finalInputs[i][j] = e.ElementAt(i).Inn[j];
                    }
                }

                //Build the PCA
                pca = new PrincipalComponentAnalysis(finalInputs, AnalysisMethod.Center);

                // factorsused here is the value left by the last pass, so it already includes the
                // caps from group sizes and from eqa_nw.
                pca.NumberOfOutputs = factorsused;
                pca.Method = PrincipalComponentMethod.Center;

                if (PCAMethod == 1) pca.Method = PrincipalComponentMethod.Standardize;

                pca.Learn(finalInputs);

                // Progress 1 reports that the final PCA has been learned.
                window.wait = true;
                bw.ReportProgress(1);
                while (window.wait) System.Threading.Thread.Sleep(300);
                // Rule 9 picks chosenFactor from the final eigenvalues, using the same walk and
                // the same divisor as the per-group version.
                if (CVStopRule == 9)
                {
                    double mean = 0;
                    for (int p = 0; p < factorsused; p++)
                    {
                        mean += pca.Eigenvalues.ElementAt(p);
                    }
                    mean /= factorsused + 1;
                    for (int p = factorsused; p > 0; p--)
                    {
                        if (pca.Eigenvalues.ElementAt(p - 1) / mean < 2) chosenFactor = p - 2;
                        else
                        {
                            break;
                        }
                    }
                }

                // scores2 is rebuilt with one row per factor and one column per final sample,
                // using the same centring and optional scaling as in the passes.
                scores2 = new double[factorsused][]; //factor / sample
                for (int h = 0; h < factorsused; h++)
                {
                    scores2[h] = new double[finalInputs.GetLength(0)];
                    for (int j = 0; j < finalInputs.GetLength(0); j++)
                    {
                        for (int p = 0; p < eqa_nw; p++)
                        {
                            if (PCAMethod == 1) scores2[h][j] += (finalInputs[j][p] - pca.Means[p]) / pca.StandardDeviations[p] * pca.ComponentVectors[h][p];
                            else scores2[h][j] += (finalInputs[j][p] - pca.Means[p]) * pca.ComponentVectors[h][p];
                        }
                        scores2[h][j] = scores2[h][j];
                    }
                }

                double[] meanLeverage = new double[finalInputs.GetLength(0)];

                // The final gH uses only the selected chosenFactor + 1 factors, the same definition as in
                // the outlier passes.
                for (int h = 0; h < e.Count; h++)
                {
                    for (int h1 = 0; h1 < chosenFactor + 1; h1++)
                    {
                        meanLeverage[h] += scores2[h1][h] * scores2[h1][h] / pca.Eigenvalues.ElementAt(h1);

                    }
                    meanLeverage[h] = meanLeverage[h] / (chosenFactor + 1);
                    e.ElementAt(h).gH = meanLeverage[h];
                }

                window.woutput = "";
                // The UID is the creation timestamp followed by window.key[1].
                model.UID = String.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + window.key[1];
                model.Created = DateTime.Now;
                model.Eqa_nw = eqa_nw;
                // The model records the spectral layout of window.spc, the kept-column count, and
                // the scatter setting scatt used above.
                model.Mn = window.spc.mn;
                model.Ns = e.Count;
                model.All = nd;
                model.Nw = window.spc.nw;
                model.Sw = window.spc.sw;
                model.Ew = window.spc.ew;
                model.Dc = window.spc.nw1;
                model.Scatter = scatt;
                model.xUnit = window.aktiveserie.xUnit;
                model.yUnit = window.aktiveserie.yUnit;
                // ScatterDesc is a readable label for scatt. scatt 102 shares the SNV label with
                // 2, and values without a label leave ScatterDesc as it was.
                if (scatt == 0) model.ScatterDesc = " - ";
                else if (scatt == 1) model.ScatterDesc = "SNV detrend ";
                else if (scatt == 2 || scatt == 102) model.ScatterDesc = "SNV ";
                else if (scatt == 3) model.ScatterDesc = "detrend ";
                else if (scatt == 4) model.ScatterDesc = "MSC ";
                else if (scatt == 5) model.ScatterDesc = "EMSC ";
                else if (scatt == 6) model.ScatterDesc = "Continuum removal ";
                else if (scatt == 7) model.ScatterDesc = "Normalize ";
                else if (scatt == 8) model.ScatterDesc = "Auto-scale ";
                bool isMEAN = false;
                // MSC stores one reference vector, mscmean. EMSC and scatt 8 store two, mscmean
                // and emsc_vector, in that order.
                if (scatt == 4)
                {
                    model.ScatterCorrection = new float[1][];
                    model.ScatterCorrection[0] = window.mscmean;
                }
                else if (scatt == 5 || scatt == 8)
                {
                    model.ScatterCorrection = new float[2][];
                    model.ScatterCorrection[0] = window.mscmean;
                    model.ScatterCorrection[1] = window.emsc_vector;
                }
                model.Mscmean = null;
                model.Emscmean = null;
                // Der keeps the derivative mode and its four parameters in the order der, der0,
                // der1, der2, der3. Derivative is the matching label: for example, der 2 with 1, 4
                // and 4 gives Norris: 1,4,4.
                model.Der = new int[] { der, der0, der1, der2, der3 };
                model.Derivative = "";
                if (der == 0) model.Derivative = " - ";
                else if (der == 1) model.Derivative = "ISI: " + der0 + "," + der1 + "," + der2 + "," + der3;
                else if (der == 2) model.Derivative = "Norris: " + der0 + "," + der1 + "," + der2;
                else if (der == 3) model.Derivative = "SG: " + der0 + "," + der1 + "," + der2 + "," + der3;
                // XMean comes from the final PCA; XSd is set only when that PCA standardized.
                model.XMean = pca.Means;
                if (pca.Method == PrincipalComponentMethod.Standardize)
                    model.XSd = pca.StandardDeviations;

                // Range lists the window limits in the order lower, first exclusion lower and
                // upper, second exclusion lower and upper, then upper.
                model.Range = new float[] { (float)swll, (float)swell, (float)swelu, (float)swe2ll, (float)swe2lu, (float)swlu };
                model.Oi = oi;
                model.OutlierPasses = outlpasses;
                model.HOutlier = outlH;
                model.Cvg = CVg;
                model.CvType = CVtype;
                model.Rf = rf;

                // Constituents are copied from the active series with one-based numbers.
                for (int j = 0; j < window.aktiveserie.constituents.Count; j++)
                {
                    Constituent c = new Constituent(j + 1, window.aktiveserie.constituents.ElementAt(j).Name,
                            window.aktiveserie.constituents.ElementAt(j).Unit, window.aktiveserie.constituents.ElementAt(j).Active, window.aktiveserie.constituents.ElementAt(j).Categorical);
                    model.constituents.Add(c);
                }

                // Each PCASample gets its one-based place in the final model as Position and its
                // series place as origPosition. Id and DateTime are read from aktiveserie.samples
                // at origPosition - 1, so the series and window.spc must list samples in the same
                // order.
                for (int i = 0; i < e.Count; i++)
                {
                    PCASample f = new PCASample();
                    f.Name = e.ElementAt(i).Name;
                    f.Constituents = new string[window.aktiveserie.constituents.Count];
                    for (int j = 0; j < window.aktiveserie.constituents.Count; j++)
                    {
                        f.Constituents[j] = window.aktiveserie.constituents.ElementAt(j).Name;
                    }
                    f.Labs = e.ElementAt(i).Lab;
                    f.Position = i + 1;
                    f.origPosition = e.ElementAt(i).Position;
                    f.Id = window.aktiveserie.samples.ElementAt(e.ElementAt(i).Position - 1).Id;
                    f.DateTime = window.aktiveserie.samples.ElementAt(e.ElementAt(i).Position - 1).Datetime;

                    model.samples.Add(f);
                }
                window.doc.WriteToDocument(window.docu, "Samples in final model: " + e.Count + "\n");

                // total is the eigenvalue sum divided by factorsused + 1, the same reference used
                // by rule 9, and the normalized eigenvalues divide by it. Example: eigenvalues 10,
                // 3 and 1 give 3.5, so the first one normalizes to 2.86.
                double total = 0;
                for (int p = 0; p < factorsused; p++)
                {
                    total += pca.Eigenvalues.ElementAt(p);
                }
                total /= factorsused + 1;

                window.doc.WriteToDocument(window.docu, "Factor\tSelected\texplained Variance \tEigenvalue\tnormalized Eigenvalue");
                // Each factor gets a report row, marked with x when it is the chosen one. It is
                // followed by a pause with progress -2, then by a PCAFactor carrying its
                // statistics.
                for (int i = 0; i < factorsused; i++)
                {
                    window.woutput = "" + (i + 1) + "/" + factorsused + " \t" + Math.Round(pca.Components.ElementAt(i).CumulativeProportion * 100, 2) + "% \t" + Math.Round(pca.Eigenvalues.ElementAt(i), 2) + "\t" + Math.Round(pca.Eigenvalues.ElementAt(i) / total, 2) + "\n";
                    if (i == chosenFactor)
                    {
                        window.doc.WriteToDocument(window.docu, (i + 1) + " \tx \t" + Math.Round(pca.Components.ElementAt(i).CumulativeProportion * 100, 2) + "% \t" + Math.Round(pca.Eigenvalues.ElementAt(i), 2) + "\t" + Math.Round(pca.Eigenvalues.ElementAt(i) / total, 2));
                    }
                    else
                    {
                        window.doc.WriteToDocument(window.docu, (i + 1) + " \t \t" + Math.Round(pca.Components.ElementAt(i).CumulativeProportion * 100, 2) + "% \t" + Math.Round(pca.Eigenvalues.ElementAt(i), 2) + "\t" + Math.Round(pca.Eigenvalues.ElementAt(i) / total, 2));
                    }
                    window.wait = true;
                    bw.ReportProgress(-2);
                    while (window.wait) System.Threading.Thread.Sleep(300);

                    PCAFactor f = new PCAFactor();
                    f.Factor = i + 1;
                    f.Position = i + 1;
                    // ExplVariance is the cumulative percentage up to this factor, and Q2 is the
                    // group average from the last cross-validation pass.
                    f.ExplVariance = pca.Components.ElementAt(i).CumulativeProportion * 100;
                    f.Q2 = Q2[i, 0];
                    f.Sd = importance[i];
                    f.Eigenvalue = pca.Eigenvalues.ElementAt(i);
                    f.nEigenvalue = pca.Eigenvalues.ElementAt(i) / total;
                    f.Weights = pca.ComponentVectors[i];
                    if (i == chosenFactor) f.Selected = true;
                    f.Scores = scores2[i];

                    // CorrelNw[j] is the correlation between this factor's scores and variable j
                    // over all final samples.
                    for (int j = 0; j < finalInputs[0].Length; j++)
                    {
                        double[] variableValues = new double[finalInputs.GetLength(0)];
                        for (int h = 0; h < finalInputs.GetLength(0); h++)
                        {
                            variableValues[h] = finalInputs[h][j];
                        }
                        f.CorrelNw[j] = window.Correlation1(scores2[i], variableValues);
                    }
                    // For each constituent, the valid pairs are counted first so the pair arrays
                    // can be sized, then filled in the same sample order.
                    for (int j = 0; j < window.aktiveserie.constituents.Count(); j++)
                    {
                        int counter = 0;
                        for (int k5 = 0; k5 < finalInputs.GetLength(0); k5++)
                        {
                            // Lab values within 0.001 of window.miss count as missing and are left
                            // out. A correlation is only computed from at least two valid pairs.
                            if (Math.Abs(e[k5].Lab[j] - window.miss) > 0.001) counter++;
                        }
                        double[][] scoreLabPairs = new double[2][];
                        scoreLabPairs[0] = new double[counter];
                        scoreLabPairs[1] = new double[counter];
                        counter = 0;
                        for (int k5 = 0; k5 < finalInputs.GetLength(0); k5++)
                        {
                            if (Math.Abs(e[k5].Lab[j] - window.miss) > 0.001)
                            {
                                scoreLabPairs[0][counter] = scores2[i][k5];
                                scoreLabPairs[1][counter] = e[k5].Lab[j];
                                counter++;
                            }
                        }
                        if (counter > 1) f.CorrelLab[j] = window.Correlation1(scoreLabPairs[0], scoreLabPairs[1]);

                    }
                    f.RMSEPX = 0;
                    model.factors.Add(f);

                    // reconstructed holds each sample rebuilt from factors 0..i. In standardized
                    // mode it is multiplied back by the standard deviations so that it compares
                    // with the centred raw values.
                    double[][] reconstructed = new double[finalInputs.Length][];
                    for (int d = 0; d < finalInputs.Length; d++)
                    {
                        reconstructed[d] = new double[finalInputs[0].Length];
                        for (int j = 0; j < finalInputs[0].Length; j++)
                        {
                            reconstructed[d][j] = 0;
                        }
                        for (int j = 0; j < finalInputs[0].Length; j++)
                        {
                            for (int j2 = 0; j2 < i + 1; j2++)
                            {
                                reconstructed[d][j] += scores2[j2][d] * pca.ComponentVectors[j2][j];
                            }
                            if (PCAMethod == 1) reconstructed[d][j] *= pca.StandardDeviations[j];
                        }
                    }
                    // RMSEPX divides the total squared residual by samples * (variables -
                    // factors), and Xres[j] divides column j's squared residual by samples -
                    // factors. Example: 50 samples, 100 variables and 3 factors give divisors 4850
                    // and 47. When variables do not exceed factors, RMSEPX is -1 and Xres is left
                    // unset.
                    double rmsep = 0;
                    double[] rmsep1 = new double[finalInputs[0].Length];
                    for (int d = 0; d < finalInputs.Length; d++)
                    {
                        double rowSquaredError = 0;
                        for (int j = 0; j < finalInputs[0].Length; j++)
                        {
                            rowSquaredError += ((finalInputs[d][j] - pca.Means[j] - reconstructed[d][j]) * (finalInputs[d][j] - pca.Means[j] - reconstructed[d][j]));
                            rmsep1[j] += ((finalInputs[d][j] - pca.Means[j] - reconstructed[d][j]) * (finalInputs[d][j] - pca.Means[j] - reconstructed[d][j]));

                        }
                        rmsep += rowSquaredError;
                    }
                    if ((finalInputs[0].Length - (i + 1)) > 0)
                    {
                        model.factors.ElementAt(i).RMSEPX = Math.Sqrt(rmsep / (finalInputs.Length * (finalInputs[0].Length - (i + 1))));
                        for (int j = 0; j < finalInputs[0].Length; j++)
                        {
                            model.factors[i].Xres[j] = Math.Sqrt(rmsep1[j] / ((finalInputs.Length - (i + 1))));
                        }
                    }
                    else model.factors.ElementAt(i).RMSEPX = -1;

                }

                // Source names the active series. Variables is set only when lab constituents
                // served as the variables.
                model.Source = window.aktiveserie.Name;
                if (nw == 0)
                {
                    model.Variables = variableNames;
                }
                model.Alligator_version = "Created with Alligator version: " + version;
                // The finished model is added to newPCAModels, and its position, name and UID are
                // appended as a paragraph to the first section of the report.
                window.newPCAModels.Add(model);
                MigraDocCore.DocumentObjectModel.Paragraph par = window.docu.Sections[0].AddParagraph();
                String cc = model.Position + "\t" + model.Name +
                        " \t" + model.UID;
                par.AddText(cc);

// One timestamp dt is used for both the date line and the PDF file name,
// pathname\PCA_<series>_<yyyyMMdd-HHmmss>.pdf, which CloseDocument receives.
dt = DateTime.Now;
                window.doc.WriteToDocument(window.docu, "\n\nDate: " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", dt));
                window.PDFfilename = window.pathname + "\\PCA_" + window.aktiveserie.Name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".pdf";
                window.doc.CloseDocument(window.docu, window.PDFfilename);
            }
        }
    }
}
