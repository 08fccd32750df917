using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GarteTix
{
    /// <summary>
    /// One cross-validation group of a PLS calibration (MainWindow.PLSModelWorker.cs runs Run once
    /// per group, in parallel). Group gg of the samples in their current order is held out as a
    /// contiguous block (the last group also takes the remainder), a PLS model (PLShome with the
    /// given mode) is fitted on the other samples after mean-centring, and the held-out samples are
    /// predicted. With groups == 1 the model is fitted and tested on the same samples.
    ///
    /// Written for the caller, each group into its own slice:
    /// - results[f, gg]: RMSE of the held-out samples with f+1 factors
    /// - CV_predictions[i, f]: prediction of held-out sample cvsamples[i] with f+1 factors
    /// - Bs[gg, f, w]: regression coefficients with f+1 factors
    /// - for each held-out sample, at the factor count with the smallest RMSE of the group:
    ///   Pre (prediction), gH (mean squared score distance to the calibration centre in units of
    ///   the calibration score variances), nH (the same distance to the nearest other sample:
    ///   earlier held-out samples and calibration samples with a higher Position, so that of two
    ///   near-identical samples only one gets the small value) and neighbor (that sample's name).
    /// When stopped is set, the run ends after the per-factor results.
    /// The other arguments are passed along by the caller and not needed for a group.
    /// </summary>
    public class PrepareCVClass
    {
        public PrepareCVClass()
        {
        }

        public void Run(int factorsused, int groups, int allsamples, List<CVSample> cvsamples, object main,
            int eqa_nw, int mode, int verbosity, object verserie, Stopwatch stopWatch,
            object transfer, List<Defaults> defaults, object logger, int gg,
            double[,] results, double[,] CV_predictions, bool stopped, double[,,] Bs,
            int nc, int nw, int wns)
        {
            int count = cvsamples.Count;
            int size = count / groups;
            int first = gg * size;
            int last = gg == groups - 1 ? count : first + size;
            List<int> test = new List<int>();
            List<int> train = new List<int>();
            for (int i = 0; i < count; i++)
            {
                if (i >= first && i < last) test.Add(i);
                else train.Add(i);
            }
            if (groups == 1) train = test;
            if (test.Count == 0 || train.Count == 0) return;

            // centring with the means of the calibration samples
            double[] specMean = new double[eqa_nw];
            double labMean = 0;
            foreach (int i in train)
            {
                for (int w = 0; w < eqa_nw; w++) specMean[w] += cvsamples[i].Inn[w];
                labMean += cvsamples[i].Out;
            }
            for (int w = 0; w < eqa_nw; w++) specMean[w] /= train.Count;
            labMean /= train.Count;
            double[][] inputs3 = Centre(cvsamples, train, specMean, eqa_nw);
            double[][] inputs2 = Centre(cvsamples, test, specMean, eqa_nw);
            double[][] outputs3 = new double[train.Count][];
            for (int r = 0; r < train.Count; r++) outputs3[r] = new double[] { cvsamples[train[r]].Out - labMean };

            int factors = Math.Min(factorsused, eqa_nw);
            PLShome pls = new PLShome(inputs3, outputs3, factors, mode);
            int best = 0;
            for (int f = 0; f < factors; f++)
            {
                double[][] prediction = pls.Transform(inputs2, f);
                double sse = 0;
                for (int r = 0; r < test.Count; r++)
                {
                    double pre = prediction[r][0] + labMean;
                    CV_predictions[test[r], f] = pre;
                    sse += (cvsamples[test[r]].Out - pre) * (cvsamples[test[r]].Out - pre);
                }
                results[f, gg] = Math.Sqrt(sse / test.Count);
                for (int w = 0; w < eqa_nw; w++) Bs[gg, f, w] = pls.bs[f, w];
                if (results[f, gg] < results[best, gg]) best = f;
            }
            if (stopped) return;

            // scores of the chosen factor count, by deflation of the centred spectra
            double[][] scores2 = Scores(pls, inputs2, best + 1, eqa_nw);
            double[][] scores3 = Scores(pls, inputs3, best + 1, eqa_nw);
            double[] variance = new double[best + 1];
            for (int f = 0; f <= best; f++)
            {
                for (int r = 0; r < train.Count; r++) variance[f] += scores3[r][f] * scores3[r][f];
                variance[f] /= train.Count;
            }

            double[][] predicted = pls.Transform(inputs2, best);
            for (int r = 0; r < test.Count; r++)
            {
                double gH = 0;
                for (int f = 0; f <= best; f++) gH += scores2[r][f] * scores2[r][f] / variance[f];
                double nH = 10000;
                string neighbor = "";
                for (int o = 0; o < r; o++)
                {
                    double d = Distance(scores2[r], scores2[o], variance);
                    if (d < nH) { nH = d; neighbor = cvsamples[test[o]].Name ?? ""; }
                }
                for (int o = 0; o < train.Count; o++)
                {
                    if (cvsamples[train[o]].Position <= cvsamples[test[r]].Position) continue;
                    double d = Distance(scores2[r], scores3[o], variance);
                    if (d < nH) { nH = d; neighbor = cvsamples[train[o]].Name ?? ""; }
                }
                CVSample sample = cvsamples[test[r]];
                sample.Pre = predicted[r][0] + labMean;
                sample.gH = gH / (best + 1);
                sample.nH = nH;
                sample.neighbor = neighbor;
            }
        }

        private static double[][] Centre(List<CVSample> cvsamples, List<int> rows, double[] specMean, int eqa_nw)
        {
            double[][] centred = new double[rows.Count][];
            for (int r = 0; r < rows.Count; r++)
            {
                centred[r] = new double[eqa_nw];
                for (int w = 0; w < eqa_nw; w++) centred[r][w] = cvsamples[rows[r]].Inn[w] - specMean[w];
            }
            return centred;
        }

        private static double[][] Scores(PLShome pls, double[][] inputs, int factors, int eqa_nw)
        {
            double[][] scores = new double[inputs.Length][];
            for (int r = 0; r < inputs.Length; r++)
            {
                double[] residual = (double[])inputs[r].Clone();
                scores[r] = new double[factors];
                for (int f = 0; f < factors; f++)
                {
                    for (int w = 0; w < eqa_nw; w++) scores[r][f] += residual[w] * pls.Weights[w, f];
                    for (int w = 0; w < eqa_nw; w++) residual[w] -= scores[r][f] * pls.Loadings[w, f];
                }
            }
            return scores;
        }

        private static double Distance(double[] a, double[] b, double[] variance)
        {
            double d = 0;
            for (int f = 0; f < variance.Length; f++) d += (a[f] - b[f]) * (a[f] - b[f]) / variance[f];
            return d / variance.Length;
        }
    }
}
