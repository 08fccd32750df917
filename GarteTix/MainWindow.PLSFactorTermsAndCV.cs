using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Accord.Math.Optimization.Losses;
using MathNet.Numerics.LinearAlgebra;
using MahApps.Metro.Controls;

namespace GarteTix
{
    /// <summary>
    /// MainWindow members used by the calibration, subset selection and preparation views.
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Handed on to each cross-validation group of the PLS calibration (PrepareCVClass.Run),
        /// which does not need them; nothing in the program sets them.
        /// </summary>
        private object transfer, logger;

        /// <summary>
        /// Statistics of factor fa of a PLS calibration fitted with PLShome (every mode but the
        /// Accord ones), run in parallel over the factors by workerPLS_DoWork. Does what the
        /// inline Accord branch does for one factor, as far as the arguments reach: fit error,
        /// repeatability error, coefficients, scores, sample leverages and neighbour distances,
        /// correlations and the X residual; the factor goes into newPLSModel.factors in factor
        /// order. Cross-validation and test-set figures are not among the arguments and stay 0.
        /// inputs holds the X residuals left by the score deflation; inputs_orig the centred
        /// calibration spectra, outputs_orig the centred reference values.
        /// </summary>
        private void modelTerms(int factorsused, int allsamples, ParallelOptions cv, double[][] inputs_orig, double[][] outputs_orig,
            Serie verserie, double[][] inputs, double[][] scores, double[] sssum, double[][] weights, double[][] loadings,
            double[][] outputs, double[] spec_mean, double lab_mean, int fa, Spectra spc, int eqa_nw, PLShome plsh, double sd,
            List<Defaults> defaults, float max, float min, int factors_choosen, float min2, Serie rserie, double[][] inputsr,
            double PLSRfactor, PLSModel newPLSModel)
        {
            int n = inputs_orig.GetLength(0);
            int nw = plsh.NumberOfInputs;
            PLSFactor plsfac = new PLSFactor();
            plsfac.Fac = fa + 1;
            plsfac.Selected = fa == factors_choosen;

            double[][] predicted_outputs = plsh.Transform(inputs_orig, fa);
            double SEC1 = 0;
            for (int i = 0; i < n; i++)
                SEC1 += (outputs_orig[i][0] - predicted_outputs[i][0]) * (outputs_orig[i][0] - predicted_outputs[i][0]);
            SEC1 /= n;
            // SEC with n−fa−2 degrees of freedom, as in the inline branch.
            plsfac.Sec = (float)Math.Round(Math.Sqrt(SEC1 * n / (n - fa - 2)), 3);
            plsfac.R2c = (float)Math.Round(Math.Max(0, 1 - plsfac.Sec / (float)sd * plsfac.Sec / (float)sd), 3);

            double repc = 0;
            if (rserie != null)
            {
                double[][] predReps = plsh.Transform(inputsr, fa);
                for (int i = 0; i < inputsr.GetLength(0); i++) repc += predReps[i][0] * predReps[i][0];
                repc = Math.Sqrt(repc / inputsr.GetLength(0));
            }
            plsfac.Rep = (float)Math.Round(repc, 3);

            double[] wavem = new double[nw];
            double[] loadm = new double[nw];
            float[] wavoc = new float[nw];
            double predictions = 0;
            for (int j = 0; j < nw; j++)
            {
                wavem[j] = plsh.Weights[j, fa];
                loadm[j] = plsh.Loadings[j, fa];
                wavoc[j] = (float)plsh.bs[fa, j];
                predictions += spec_mean[j] * plsh.bs[fa, j];
            }
            plsfac.Weights = wavem;
            plsfac.Loadings = loadm;
            plsfac.B = wavoc;
            // The model works on centred data, so the intercept is the reference mean minus the
            // coefficients applied to the spectral means.
            plsfac.B0 = (float)(lab_mean - predictions);
            plsfac.PLSSS = sssum[fa];
            double[] sc1 = new double[n];
            for (int i = 0; i < n; i++) sc1[i] = scores[i][fa];
            plsfac.Scores = sc1;

            double HT2 = 0;
            for (int i = 0; i < n; i++)
            {
                double nH = 0;
                for (int j = 0; j < fa + 1; j++) nH += scores[i][j] * scores[i][j] / sssum[j];
                PCASample sample = new PCASample();
                PCASample modelsample = newPLSModel.samples.ElementAt(i);
                sample.Name = modelsample.Name;
                sample.Id = modelsample.Id;
                sample.DateTime = modelsample.DateTime;
                sample.Labs = modelsample.Labs;
                sample.Constituents = modelsample.Constituents;
                sample.Position = modelsample.Position;
                sample.origPosition = modelsample.origPosition;
                sample.Pre = predicted_outputs[i][0] + lab_mean;
                sample.Lab = outputs_orig[i][0] + lab_mean;
                sample.Hvalue = nH / (fa + 1);
                sample.T2 = nH;
                sample.L = nH / (n - 1) + (float)1 / n;
                // The neighbour distance is O(n²) per factor, so it is computed only when bit 2
                // of DisplayOutlier asks for it.
                if (defaults[0].DisplayOutlier % 4 >= 2)
                {
                    double min3 = 100000;
                    for (int l = 0; l < n; l++)
                    {
                        if (l == i) continue;
                        double d = 0;
                        for (int j = 0; j < fa + 1; j++) d += (scores[i][j] - scores[l][j]) * (scores[i][j] - scores[l][j]) / sssum[j];
                        d = d / (fa + 1);
                        if (d < min3) min3 = d;
                    }
                    sample.nHvalue = min3;
                    HT2 += min3;
                }
                plsfac.samples.Add(sample);
            }
            plsfac.Mean_nH = Math.Sqrt(HT2 / n);

            for (int i = 0; i < inputs[0].Length; i++)
            {
                double[] t = new double[n];
                for (int j = 0; j < n; j++) t[j] = inputs[j][i];
                plsfac.CorrelNw[i] = Correlation1(sc1, t);
            }
            for (int l = 0; l < spc.nc; l++)
            {
                List<double> sc = new List<double>();
                List<double> lab = new List<double>();
                for (int i = 0; i < n; i++)
                {
                    double[] labs = newPLSModel.samples.ElementAt(i).Labs;
                    if (labs != null && Math.Abs(labs[l] - miss) > 0.001)
                    {
                        sc.Add(sc1[i]);
                        lab.Add(labs[l]);
                    }
                }
                if (sc.Count > 1) plsfac.CorrelLab[l] = Correlation1(sc.ToArray(), lab.ToArray());
            }

            // X residual after fa+1 factors; −1 when there are not more variables than factors.
            double predictionserror = 0;
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < inputs_orig[0].Length; j++)
                {
                    double reg = 0;
                    for (int l = 0; l < fa + 1; l++) reg += scores[i][l] * loadings[l][j];
                    predictionserror += (inputs_orig[i][j] - reg) * (inputs_orig[i][j] - reg);
                }
            }
            if (inputs_orig[0].Length - (fa + 1) > 0)
                plsfac.RMSEPX = (float)Math.Sqrt(predictionserror / (n * (inputs_orig[0].Length - (fa + 1))));
            else plsfac.RMSEPX = -1;

            // The factors finish in any order; each goes in before the first one with a higher
            // number, so the list is in factor order as the caller reads it.
            lock (newPLSModel)
            {
                int pos = 0;
                while (pos < newPLSModel.factors.Count && newPLSModel.factors[pos].Fac < plsfac.Fac) pos++;
                newPLSModel.factors.Insert(pos, plsfac);
            }
        }

        /// <summary>
        /// Returns from the ANN model output view to the input view and drops the models of the
        /// last run, like the other model kinds.
        /// </summary>
        private void OnNewANNModelBack(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myNewANNModelData.ItemsSource = null;
            // Items can only be cleared once ItemsSource is null.
            myNewANNModelData.Items.Clear();
            myNewANNModelData.Items.Refresh();
            myNewANNModelGrid.Visibility = Visibility.Hidden;
            myNewANNModelInputGrid.Visibility = Visibility.Visible;
            myModelOutputLeft.Visibility = Visibility.Hidden;
            myModelingLeft.Visibility = Visibility.Visible;
            newANNModels = new ObservableCollection<ANNModel>();
        }

        /// <summary>
        /// Developer shortcut (Ctrl+T while MELSATIX is set). No code of the program says what it
        /// ran, so it does nothing.
        /// </summary>
        private void OnTest(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Kennard-Stone subset selection on the PLS model chosen in myNewPLSModelData: the two
        /// samples farthest apart in the scaled score space are taken first, then again and again
        /// the sample whose distance to the nearest taken sample is largest, until sssPLSNo2
        /// samples are taken. List, plot and the new "Selected" serie are built on completion,
        /// as for the other selection rules.
        /// </summary>
        private void OnPLSSelectSubSetRunKS(object sender, RoutedEventArgs e)
        {
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Processing request ...";
            if (myNewPLSModelData.SelectedIndex < 0)
            {
                WaitGrid.Visibility = Visibility.Hidden;
                return;
            }
            int currentRowIndex = myNewPLSModelData.SelectedIndex;
            PLSModel model = newPLSModels.ElementAt(currentRowIndex);
            string sourceSerie = "";
            string sourceGroup = "";
            if (aktiveserie != null)
            {
                sourceSerie = aktiveserie.Name;
                sourceGroup = aktiveserie.Group;
            }
            List<PCASample> liste = new List<PCASample>();
            for (int i = 0; i < model.Ns; i++)
            {
                PCASample cr = new PCASample();
                cr.Position = i + 1;
                double q = 0;
                for (int j = 0; j < model.Factor; j++)
                    q += model.factors.ElementAt(j).Scores.ElementAt(i) * model.factors.ElementAt(j).Scores.ElementAt(i) / model.factors.ElementAt(j).PLSSS;
                cr.Hvalue = q / model.Factor;
                cr.T2 = q;
                cr.Diff = model.samples.ElementAt(i).Lab - model.factors.ElementAt(model.Factor - 1).samples.ElementAt(i).Pre;
                cr.L = q / (model.Ns - 1) + 1f / model.Ns;
                cr.Name = model.samples.ElementAt(i).Name;
                cr.Lab = model.samples.ElementAt(i).Lab;
                cr.Labs = model.samples.ElementAt(i).Labs;
                cr.Constituents = model.samples.ElementAt(i).Constituents;
                cr.Id = model.samples.ElementAt(i).Id;
                cr.DateTime = model.samples.ElementAt(i).DateTime;
                cr.origPosition = model.samples.ElementAt(i).origPosition;
                cr.Select = false;
                liste.Add(cr);
            }
            ObservableCollection<PCASample> PLSSamples = new ObservableCollection<PCASample>();
            // Control values are read here on the UI thread; the worker only uses these copies.
            int wanted = (int)sssPLSNo2.Value;
            int lno = (int)myNMPLS2Dleftn.Value;
            int bno = (int)myNMPLS2Dbelown.Value;

            var worker = new BackgroundWorker();
            worker.DoWork += (o, args1) =>
            {
                int ns = liste.Count;
                double[][] dist = new double[ns][];
                for (int i = 0; i < ns; i++)
                {
                    PCASample p = liste[i];
                    p.t = 0;
                    p.X = (float)(model.factors.ElementAt(bno - 1).Scores.ElementAt(i) / Math.Sqrt(model.factors.ElementAt(bno - 1).PLSSS));
                    p.Y = (float)(model.factors.ElementAt(lno - 1).Scores.ElementAt(i) / Math.Sqrt(model.factors.ElementAt(lno - 1).PLSSS));
                    dist[i] = new double[ns];
                    for (int j = 0; j < ns; j++)
                    {
                        double q = 0;
                        for (int k = 0; k < model.Factor; k++)
                        {
                            double d = model.factors.ElementAt(k).Scores.ElementAt(i) - model.factors.ElementAt(k).Scores.ElementAt(j);
                            q += d * d / model.factors.ElementAt(k).PLSSS;
                        }
                        dist[i][j] = q / model.Factor;
                    }
                    PLSSamples.Add(p);
                }
                if (ns == 0 || wanted < 1) return;
                // the farthest pair
                int first = 0, second = 0;
                for (int i = 0; i < ns; i++)
                    for (int j = i + 1; j < ns; j++)
                        if (dist[i][j] > dist[first][second]) { first = i; second = j; }
                int taken = 0;
                foreach (int i in new[] { first, second })
                {
                    if (taken >= wanted || liste[i].Select) continue;
                    liste[i].Select = true;
                    liste[i].t = 2;
                    taken++;
                }
                while (taken < wanted && taken < ns)
                {
                    int best = -1;
                    double bestdist = -1;
                    for (int i = 0; i < ns; i++)
                    {
                        if (liste[i].Select) continue;
                        double nearest = double.MaxValue;
                        for (int j = 0; j < ns; j++)
                            if (liste[j].Select && dist[i][j] < nearest) nearest = dist[i][j];
                        if (nearest > bestdist) { bestdist = nearest; best = i; }
                    }
                    liste[best].Select = true;
                    liste[best].t = 2;
                    taken++;
                }
            };
            worker.RunWorkerCompleted += (o, args1) =>
            {
                if (args1.Error != null)
                {
                    wait = false;
                    WaitGrid.Visibility = Visibility.Hidden;
                    OnWarning("Subset selection failed: " + args1.Error.Message);
                    return;
                }
                ShowPLSSubSet(liste, PLSSamples, model.Ns, sourceSerie, sourceGroup);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Repetition counts for the uncertainty evaluation (OnSerieUncertaintyCalculation): the
        /// default, the one taken from the sample set (also used as the set's index there) and
        /// the one from the settings. Nothing in the program sets them yet.
        /// </summary>
        private int nreps, serieurlowernum, settingsurlowernum;

        /// <summary>Settings of the uncertainty evaluation; neigens is the number of eigenvectors.</summary>
        private sealed class UncertaintySettings
        {
            public int neigens;
        }

        private readonly UncertaintySettings slp = new UncertaintySettings();

        /// <summary>
        /// Fills e.Result with the uncertainty result of serie for the results window. The result
        /// type carries no values (see UncertaintyRes), so nothing is computed from the arguments.
        /// </summary>
        private void OnStdDetermination(Serie serie, int nreps, int neigens, bool simulation, double[] sizegrid, int nc, DoWorkEventArgs e)
        {
            e.Result = new LORVAREN_Res.UncertaintyRes();
        }

        /// <summary>View mode of the preparation tab that OnSerieResiduals sets (0: residuals).</summary>
        private int predictionview;

        /// <summary>
        /// The preparation tab can show a preview only for an active sample set; without one
        /// OnSerieResiduals collapses its panels.
        /// </summary>
        private bool OnPredictionView()
        {
            return aktiveserie != null;
        }

        /// <summary>
        /// Called when the preparation method (myPreMethod) is set. No code of the program shows
        /// what depends on the method, so nothing changes.
        /// </summary>
        private void OnPreMethodChanged()
        {
        }

        /// <summary>
        /// Whether the PCA of the preparation view is to be saved. Nothing reads the request.
        /// </summary>
        private void OnNoSavePCARequested(bool save)
        {
        }

        /// <summary>PCA part of the preparation view; hide() collapses it.</summary>
        private sealed class PreparationPCA
        {
            private readonly MainWindow window;

            public PreparationPCA(MainWindow window)
            {
                this.window = window;
            }

            public void hide()
            {
                window.mySummary.Visibility = Visibility.Hidden;
            }
        }

        private PreparationPCA pca => new PreparationPCA(this);

        /// <summary>Lists the project's sample sets in the series list of the view.</summary>
        private void OnPreLoadSeries()
        {
            Valseries.AutoGenerateColumns = false;
            Valseries.ItemsSource = project.series;
        }

        // ---- state of a PLS cross validation as pls_cv_group (MainWindow.PLSCVGroup.cs) reads it;
        // the same values are locals of workerPLS_DoWork, and nothing in the program sets
        // these ----

        /// <summary>Settings of the calibration run; handed back as the worker result.</summary>
        private Parameter para;
        private List<CVSample> cvsamples;
        private int CVtype, eqa_nw, groups, factorsused, factors_choosen, mode, verbosity, outl, OutlierPasses, ii;
        private Serie rserie;
        private double[][] inputsr, outputsr;
        private double PLSRfactor;
        /// <summary>[group, factor, point] coefficients of each cross-validation model.</summary>
        private double[,,] Bs;
        /// <summary>[sample, factor] cross-validation predictions in cvsamples order.</summary>
        private double[,] CV_predictions;
        private string[,] cvdata;
        private string CV_list = "";

        /// <summary>
        /// One factor of a cross-validation group, the parallel form of the per-factor loop of
        /// pls_cv_group (verbosity above 0, so without screen lines): error of the held-out
        /// samples in wresults[factor, group], coefficients in Bs and the held-out predictions in
        /// CV_predictions. counterturns counts the finished factors.
        /// </summary>
        private void pls_cv_factor(int vv, int k, int count2, double[][] inputs2, double[][] outputs2, double[][] inputs3, double[][] outputs3,
            int[] pos2, double lab_mean3, PLShome plsh0, object sender, ref int counterturns)
        {
            double[][] prediction = plsh0.Transform(inputs2, vv);
            double loss = new SquareLoss(outputs2).Loss(prediction);
            for (int w = 0; w < eqa_nw; w++)
                Bs[k, vv, w] = plsh0.bs[vv, w];
            wresults[vv, k] = Math.Sqrt(loss);
            for (int sample = 0; sample < cvsamples.Count; sample++)
            {
                for (int row = 0; row < inputs2.GetLength(0); row++)
                {
                    if (cvsamples[sample].Position == pos2[row])
                    {
                        CV_predictions[sample, vv] = prediction[row][0] + lab_mean3;
                        break;
                    }
                }
            }
            Interlocked.Increment(ref counterturns);
        }

        // ---- the PLS export run of MainWindow.ManualPLSCalibration.cs (pls_worker from the
        // btnPLS_Click menu; calibrate_manually and refresh_PLS_factors_cb are called by
        // nothing) ----

        private string rundesc, datapath;
        /// <summary>Math treatment of the manual run (scatter line, derivative settings, 2nd treatment) and PLS mode (EN_Mode).</summary>
        private int lineUsedForMathtreat, numDer0, numDer1, numDer2, lineUsed2ndmath, numDer0b, numDer1b, numDer2b, PLS_MODE;
        /// <summary>Point chosen in the scatter plot; its X is handed to the run as selected.</summary>
        private Point scat_selectedch;
        /// <summary>Stop request of the manual run.</summary>
        private static bool stop;
        /// <summary>The model of the last pls_results call.</summary>
        private PLShome pls;
        private Spek spek;
        private double?[] analytedata, fitresults;
        private double[] fiterrors;

        /// <summary>
        /// Fills spek from the active sample set, from sample first on: constituent names and
        /// count, one channel per data point and the wavelength axis of each spectrum.
        /// </summary>
        private void wellscalc(int first)
        {
            spek = new Spek();
            spek.const_name = spc.const_name;
            spek.const_count = spc.nc;
            spek.ch = spc.nw;
            Vector<double> x = Vector<double>.Build.Dense(spc.nw, j => spc.sw + j * spc.wi);
            for (int i = first; i < spc.ns; i++)
                spek.liste.Add(new Spek.Spectrum { X = x });
        }

        /// <summary>
        /// Fits pls with the given number of factors (PLS_MODE) on the active set: the first
        /// constituent, samples with a reference value that are not deleted, spectra and values
        /// centred. Returns the number of these samples, so the caller can see when there are too
        /// few for the factors (then no model is fitted); -1 without a set or samples.
        /// </summary>
        private int pls_results(int factors)
        {
            if (spc == null || spc.nc == 0 || spc.nw == 0) return -1;
            List<int> rows = new List<int>();
            for (int i = 0; i < spc.ns; i++)
                if (Math.Abs(spc.l_lab[i, 0] - miss) > 0.000001 && spc.l_delete[i] == 0) rows.Add(i);
            if (rows.Count == 0) return -1;
            if (factors < 1 || rows.Count <= factors) return rows.Count;
            double[] xmean = new double[spc.nw];
            double ymean = 0;
            foreach (int i in rows)
            {
                for (int j = 0; j < spc.nw; j++) xmean[j] += spc.l_spect[i, j];
                ymean += spc.l_lab[i, 0];
            }
            for (int j = 0; j < spc.nw; j++) xmean[j] /= rows.Count;
            ymean /= rows.Count;
            double[][] x = new double[rows.Count][];
            double[][] y = new double[rows.Count][];
            for (int r = 0; r < rows.Count; r++)
            {
                x[r] = new double[spc.nw];
                for (int j = 0; j < spc.nw; j++) x[r][j] = spc.l_spect[rows[r], j] - xmean[j];
                y[r] = new double[] { spc.l_lab[rows[r], 0] - ymean };
            }
            pls = new PLShome(x, y, Math.Min(factors, spc.nw), PLS_MODE);
            return rows.Count;
        }

        /// <summary>Shows a status text; an empty text shows nothing.</summary>
        private void statusReport(string text)
        {
            if (text.Length > 0) OnInformation(text);
        }

        /// <summary>
        /// Writes the current model (pls) with the given factor count to the calDLL folder of the
        /// project, as pls_worker does; the factor count is part of the file name.
        /// </summary>
        private void PLS(int factors)
        {
            if (pls == null || project == null) return;
            if (!System.IO.Directory.Exists(project.path + @"\calDLL")) System.IO.Directory.CreateDirectory(project.path + @"\calDLL");
            Vector<double> points = Vector<double>.Build.Dense(spc.nw, j => spc.sw + j * spc.wi);
            new PLStools(pls, points).write(project.path + @"\calDLL\" + project.pname + factors + ".c");
        }

        /// <summary>Result view of the manual run: one tab per graphPLSdata call.</summary>
        private sealed class PLSGraph
        {
            public TabControl tabControl = new TabControl();
        }

        private readonly PLSGraph graph1 = new PLSGraph();

        /// <summary>Adds a tab with the coefficients of the current model (pls) to graph1.</summary>
        private void graphPLSdata()
        {
            if (pls == null) return;
            TabItem tab = new TabItem { Header = "PLS " + (graph1.tabControl.Items.Count + 1) };
            tab.Content = new TextBlock { Text = string.Join("\n", pls.b.Select(v => v.ToString("G6"))) };
            graph1.tabControl.Items.Add(tab);
        }

        /// <summary>Names of the samples to choose from (refresh_PLS_factors_cb).</summary>
        private List<string> cb_samples;

        private sealed class PredictionApi
        {
            /// <summary>The sample names of all sets of the project.</summary>
            public List<string> prediction_changed(Project project, List<string> samples)
            {
                List<string> names = new List<string>();
                foreach (Serie serie in project.series)
                    foreach (Sample sample in serie.samples) names.Add(sample.Name);
                return names;
            }
        }

        private sealed class PredictionAccess
        {
            public PredictionApi api = new PredictionApi();
        }

        private readonly PredictionAccess v04 = new PredictionAccess();

        /// <summary>Variable count of the chemometrics data (refresh_PLS_factors_cb); nothing sets it.</summary>
        private sealed class ChemometricsData
        {
            public int Variables;
        }

        private sealed class SampleData
        {
            public ChemometricsData Chemometrics = new ChemometricsData();
        }

        private sealed class Controller
        {
            public SampleData samples = new SampleData();
        }

        private readonly Controller controller = new Controller();
    }
}
