/*
 * Searches one MLR model per constituent ticked in the window's check list, on a background
 * worker. For each constituent the samples with a usable reference value are collected, and one of
 * several term searches picks spectral data points (or one Norris ratio). The chosen terms are
 * refitted in outlier passes, turned into an MLRModel with calibration, test set and repeatability
 * statistics, and appended to the window's model list and the report. The worker and the UI share
 * window fields (wait, stopped, woutput, wresults, no_of_terms, wwoutput, ans), and every exchange
 * follows one handshake: set wait, call ReportProgress with a code, then poll until the handler or
 * a button clears wait.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace GarteTix
{
    public partial class MainWindow
    {
        private sealed partial class MLRCalibrationRun
        {
            /// <summary>
            /// The MLR model search (DoWork of bw, started by OnNewMLRModelStart). For each
            /// constituent ticked in cbItems one model is searched on the pretreated calibration
            /// spectra (spect) with the method chosen in MLRMethod:
            /// 0 manually (the user types each data point, its b value and smoothing, then b(0));
            /// 1 step-up (each step shows the RSQ of every candidate point and waits for the
            /// user's choice; fast and scripted runs take the suggestion);
            /// 2 forward, 3 stepwise, 4 backwards (automatic, ruled by the minimum F value);
            /// 5 Norris regression (one derivative ratio term, improved in cycles);
            /// 7 best triplet (for every first point the best second and third).
            /// Terms are data points of the full spectrum between the pretreatment offsets, every
            /// rf-th one. Each model goes into window.newMLRModels with its statistics, test set and
            /// repeatability figures and is written to the report; outlier passes drop samples
            /// with |t| above MLRTOutl and refit the terms.
            /// The worker talks to the UI only through ReportProgress codes that
            /// OnProgressChanged handles; it sets window.wait before each report and waits until the
            /// handler (or, for -11, -101 and -111, the user's button) clears it.
            /// </summary>
            internal void OnDoWork(object sender, DoWorkEventArgs e)
            {
                BackgroundWorker worker = (BackgroundWorker)sender;
                Spectra spc = window.spc;
                // The offsets mark how many points at each end of the pretreated spectrum are left
                // out; candidates and the RSQ plot cover only the points between them.
                int pre = window.nmdl.preoffset;
                int post = window.nmdl.postoffset;
                int rf = window.rf;
                // Number of points between the offsets, clamped at zero when the offsets cover the
                // whole spectrum. Example: nw = 700, pre = 10, post = 20 gives 670 points.
                int points = Math.Max(0, spc.nw - pre - post);
                List<int> candidates = new List<int>();
                // Candidates are absolute indices into the full spectrum, taking every rf-th point
                // from pre onwards. Example: pre = 10, rf = 2 gives 10, 12, 14 and so on; Scan
                // maps them back into the plot array with j − pre.
                for (int j = pre; j < spc.nw - post; j++)
                    if ((j - pre) % rf == 0) candidates.Add(j);

                int done = 0;
                // Setting window.stopped ends the search after the current constituent's step; the
                // inner searches also check it.
                for (int ii = 0; ii < spc.nc && !window.stopped; ii++)
                {
                    // The check box of constituent ii sits at position ii + 2; a constituent
                    // without a box, or with an unticked one, is skipped.
                    if (window.cbItems.Count <= ii + 2 || !window.cbItems[ii + 2].IsChecked) continue;
                    window.const_name = spc.const_name[ii];

                    // calibration samples: reference value present and sample not deleted
                    List<int> rows = new List<int>();
                    for (int i = 0; i < spc.ns; i++)
                    {
                        // Missing reference values are matched with a 1e-6 tolerance. With
                        // logValue only positive values qualify, because Y takes their log10.
                        if (Math.Abs(spc.l_lab[i, ii] - missingValue) > 0.000001 && spc.l_delete[i] == 0
                            && (!logValue || spc.l_lab[i, ii] > 0))
                            rows.Add(i);
                    }
                    // With fewer than 3 samples even a one-term fit has no residual degree of
                    // freedom, since LeastSquares needs n ≥ k + 2. The message goes out with code
                    // -1000 and the constituent is skipped.
                    if (rows.Count < 3)
                    {
                        window.woutput = spc.const_name[ii] + ": not enough samples with reference values.";
                        Report(worker, -1000);
                        continue;
                    }

                    // Code -5 puts woutput into the output table; here it is the constituent's
                    // header line before the term lines that ShowTerms sends.
                    window.woutput = spc.const_name[ii] + "\t\t\t\t\t";
                    Report(worker, -5);

                    List<int> terms = new List<int>();
                    double[] manualB = null;
                    NRTerm nrterm = null;
                    // Method 0 returns the user's b values and Norris returns its one ratio term;
                    // all other methods fill the terms list in place. When nothing is found, terms
                    // stays empty and the constituent is skipped below.
                    if (MLRMethod == 0) manualB = SearchManually(worker, spc, terms);
                    else if (MLRMethod == 5) nrterm = SearchNorris(worker, spc, ii, rows);
                    else if (MLRMethod == 7) SearchTriplet(worker, spc, ii, rows, candidates, terms);
                    else SearchTerms(worker, spc, ii, rows, candidates, points, terms);

                    // A stop leaves the constituent loop at once, so no partial model is built.
                    if (window.stopped) break;
                    if (terms.Count == 0 && nrterm == null) continue;

                    // outlier passes: samples with |t| above the limit are dropped and the same
                    // terms are fitted again
                    Fit fit = null;
                    // Pass 0 is the plain fit; each further pass refits on the samples the
                    // previous pass kept, and the fit from the last pass is the one the model
                    // uses.
                    for (int pass = 0; ; pass++)
                    {
                        fit = Model(spc, ii, rows, terms, manualB, nrterm);
                        // No outlier pass runs when the passes are used up, the option is off, the
                        // b values are the user's own (nothing would be refitted), the fit failed,
                        // or SEC is not positive; the negated comparison also catches a NaN SEC.
                        if (pass >= outlierpasses || !MLRTOutlChChecked || manualB != null || fit == null || !(fit.sec > 0)) break;
                        List<int> kept = new List<int>();
                        // fit.pred[r] and fit.y[r] belong to rows[r]. Example: SEC 0.5 and limit
                        // 2.5, a residual of 1.3 gives |t| = 2.6, so that sample is dropped.
                        for (int r = 0; r < rows.Count; r++)
                            if (Math.Abs(fit.pred[r] - fit.y[r]) / fit.sec <= MLRTOutl) kept.Add(rows[r]);
                        // The passes end when nothing was dropped, or when too few samples would
                        // remain for the terms plus 3. Example: 2 terms need at least 5 kept
                        // samples; for a Norris term, whose terms list is empty, at least 3.
                        if (kept.Count == rows.Count || kept.Count < terms.Count + 3) break;
                        // The reduced row list is also what NewModel and the statistics below use.
                        rows = kept;
                    }
                    // Null comes from collinear terms or from too few samples for the number of
                    // terms.
                    if (fit == null)
                    {
                        window.woutput = spc.const_name[ii] + ": the terms found give no model.";
                        Report(worker, -1000);
                        continue;
                    }

                    // NewModel takes the model's Position from the count of newMLRModels, so it
                    // has to run before the model is added.
                    MLRModel model = NewModel(spc, ii, rows, terms, fit, manualB, nrterm);
                    window.newMLRModels.Add(model);

                    // the model's terms and statistics in the output table, then lab vs. predicted
                    window.woutput = TermLines(model) + "\n" + spc.const_name[ii] + "\tSEC\t" + Math.Round(model.Sec, 3) + "\tR2\t" + Math.Round(model.R2c, 3) + "\tn = " + model.Ns;
                    window.wresults = new double[model.samples.Count, 2];
                    for (int r = 0; r < model.samples.Count; r++)
                    {
                        window.wresults[r, 0] = model.samples[r].Lab;
                        window.wresults[r, 1] = model.samples[r].Pre;
                    }
                    Report(worker, 0);

                    // The report text drops the leading model name and tab from each term line,
                    // since the name already heads the block; code -2 hands it to the report.
                    reportText = "Parameter: " + model.Name + "\n" + TermLines(model).Replace(model.Name + "\t", "") +
                        "\nb0\t" + model.B0 + "\nn\tSEC\tR2\tRMSEP\tSEP\tR2v\n" + ModelLine(model);
                    Report(worker, -2);
                    modelListParagraph.AddText(model.Position + "\t" + model.Name + " \t" + model.UID + "\n");
                    statisticsParagraph.AddText(model.Position + "\t" + ModelLine(model) + "\n");
                    // The history entry records the new model with the window's key parts and the
                    // current Windows user name.
                    window.history.Add(new Message(model.Name, model.UID, model.Source, "created a new MLR model from serie " + model.Source,
                        window.key[0] + "." + window.key[1], Environment.UserName));
                    done++;
                    // A positive code passes the running count of models built; scripted runs skip
                    // it.
                    if (!scripted) Report(worker, done);
                }

                // The PDF report is closed only for non-scripted runs that were not stopped and
                // built at least one model.
                if (!scripted && !window.stopped && done > 0)
                {
                    window.doc.WriteToDocument(window.docu, "\n\nDate: " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now), false);
                    // The file name joins the window's path, the spectra file id and a timestamp,
                    // so runs do not overwrite each other.
                    window.PDFfilename = window.pathname + "\\MLR_" + spc.fileid + "_" + string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now) + ".pdf";
                    window.doc.CloseDocument(window.docu, window.PDFfilename);
                }
            }

            /// <summary>Hands a code to OnProgressChanged and waits until window.wait is cleared.</summary>
            private void Report(BackgroundWorker worker, int code)
            {
                // wait is set before ReportProgress; set afterwards, the handler could clear it
                // first and the worker would then poll forever.
                window.wait = true;
                worker.ReportProgress(code, code);
                while (window.wait && !window.stopped) Thread.Sleep(30);
            }

            /// <summary>
            /// True only when neither fast nor scripted; only then do searches stop for user input.
            /// </summary>
            private bool Interactive => !fast && !scripted;

            /// <summary>Result of a least squares fit y = a + Σ b·x (x the term columns).</summary>
            private sealed class Fit
            {
                /// <summary>
                /// a is the intercept, sec the standard error of calibration with n − k − 1 degrees
                /// of freedom, r2 the coefficient of determination; b, F, mean and sd follow the
                /// order of the term columns, while pred and y follow the rows.
                /// </summary>
                public double a, sec, r2;
                public double[] b, F, pred, y, mean, sd;
            }

            /// <summary>
            /// Least squares fit with intercept; null when the terms are collinear or leave no
            /// degree of freedom. F holds the partial F value of each term.
            /// </summary>
            private static Fit LeastSquares(double[][] x, double[] y)
            {
                // x is given by column: x[t] holds term t's value for each of the n samples.
                int n = y.Length;
                int k = x.Length;
                // At least one residual degree of freedom is needed. Example: 2 terms need at
                // least 4 samples.
                if (n - k - 1 < 1) return null;
                Fit fit = new Fit { y = y, mean = new double[k], sd = new double[k], b = new double[k], F = new double[k], pred = new double[n] };
                double ymean = y.Average();
                // Mean and sample standard deviation (n − 1) of each term column; NewModel stores
                // them with the terms and uses them for the leverage.
                for (int t = 0; t < k; t++)
                {
                    fit.mean[t] = x[t].Average();
                    double ss = 0;
                    for (int i = 0; i < n; i++) ss += (x[t][i] - fit.mean[t]) * (x[t][i] - fit.mean[t]);
                    fit.sd[t] = Math.Sqrt(ss / (n - 1));
                }
                // Builds the centred cross-product matrix X'X and vector X'y. Centring takes the
                // intercept out of the system, so only k equations are solved and a is derived
                // afterwards.
                double[,] inv = new double[k, k];
                double[] xty = new double[k];
                for (int s = 0; s < k; s++)
                {
                    for (int i = 0; i < n; i++) xty[s] += (x[s][i] - fit.mean[s]) * (y[i] - ymean);
                    for (int t = 0; t < k; t++)
                    {
                        double v = 0;
                        for (int i = 0; i < n; i++) v += (x[s][i] - fit.mean[s]) * (x[t][i] - fit.mean[t]);
                        inv[s, t] = v;
                    }
                }
                // After inversion inv holds (X'X)⁻¹, which gives both the coefficients and the
                // diagonal used for the F values.
                if (!Invert(inv, k)) return null;
                for (int s = 0; s < k; s++)
                    for (int t = 0; t < k; t++) fit.b[s] += inv[s, t] * xty[t];
                fit.a = ymean;
                // The intercept makes the fit pass through the means: a = ȳ − Σ b·x̄.
                for (int t = 0; t < k; t++) fit.a -= fit.b[t] * fit.mean[t];
                double sse = 0, sst = 0;
                for (int i = 0; i < n; i++)
                {
                    fit.pred[i] = fit.a;
                    for (int t = 0; t < k; t++) fit.pred[i] += fit.b[t] * x[t][i];
                    sse += (y[i] - fit.pred[i]) * (y[i] - fit.pred[i]);
                    sst += (y[i] - ymean) * (y[i] - ymean);
                }
                double s2 = sse / (n - k - 1);
                fit.sec = Math.Sqrt(s2);
                // An r2 of 0 is given when all reference values are equal, since the total sum of
                // squares is then zero.
                fit.r2 = sst > 0 ? 1 - sse / sst : 0;
                for (int t = 0; t < k; t++)
                    fit.F[t] = s2 > 0 ? fit.b[t] * fit.b[t] / (s2 * inv[t, t]) : double.MaxValue;
                return fit;
            }

            /// <summary>Gauss-Jordan inversion in place; false for a singular matrix.</summary>
            private static bool Invert(double[,] m, int k)
            {
                // r starts as the identity and goes through the same row operations as m; when m
                // has become the identity, r holds the inverse.
                double[,] r = new double[k, k];
                for (int i = 0; i < k; i++) r[i, i] = 1;
                for (int c = 0; c < k; c++)
                {
                    int p = c;
                    // Partial pivoting: the row from c downwards with the largest magnitude in
                    // column c becomes the pivot row.
                    for (int i = c + 1; i < k; i++) if (Math.Abs(m[i, c]) > Math.Abs(m[p, c])) p = i;
                    // A pivot below 1e-12, scaled by the diagonal value before the swap, counts as
                    // singular. m is then left half reduced, and LeastSquares discards it by
                    // returning null.
                    if (Math.Abs(m[p, c]) < 1e-12 * (1 + Math.Abs(m[c, c]))) return false;
                    for (int j = 0; j < k; j++)
                    {
                        // Rows c and p are swapped in both matrices so they stay in step.
                        double t = m[c, j]; m[c, j] = m[p, j]; m[p, j] = t;
                        t = r[c, j]; r[c, j] = r[p, j]; r[p, j] = t;
                    }
                    double d = m[c, c];
                    // Scales the pivot row so that m[c,c] becomes 1.
                    for (int j = 0; j < k; j++) { m[c, j] /= d; r[c, j] /= d; }
                    // Clears column c in every other row, above and below, which is what makes
                    // this Gauss-Jordan rather than plain elimination.
                    for (int i = 0; i < k; i++)
                    {
                        if (i == c) continue;
                        double f = m[i, c];
                        if (f == 0) continue;
                        for (int j = 0; j < k; j++) { m[i, j] -= f * m[c, j]; r[i, j] -= f * r[c, j]; }
                    }
                }
                // The inverse is copied back into m, because callers read the result from the
                // array they passed in.
                for (int i = 0; i < k; i++) for (int j = 0; j < k; j++) m[i, j] = r[i, j];
                return true;
            }

            /// <summary>Reference values of the rows (log10 with logValue).</summary>
            private double[] Y(Spectra spc, int ii, List<int> rows)
            {
                // The rows are sample indices into spc; logValue is only set together with the row
                // filter that keeps positive values.
                double[] y = new double[rows.Count];
                for (int r = 0; r < rows.Count; r++)
                    y[r] = logValue ? Math.Log10(spc.l_lab[rows[r], ii]) : spc.l_lab[rows[r], ii];
                return y;
            }

            /// <summary>
            /// One term column: the pretreated value of point (an absolute spectrum index) for each
            /// row, in the order of rows.
            /// </summary>
            private double[] Column(List<int> rows, int point)
            {
                double[] c = new double[rows.Count];
                for (int r = 0; r < rows.Count; r++) c[r] = spect[rows[r], point];
                return c;
            }

            /// <summary>
            /// The b and F values of the fit come back in the order of terms.
            /// </summary>
            private Fit FitTerms(List<int> rows, double[] y, List<int> terms)
            {
                double[][] x = new double[terms.Count][];
                for (int t = 0; t < terms.Count; t++) x[t] = Column(rows, terms[t]);
                return LeastSquares(x, y);
            }

            /// <summary>
            /// RSQ of the model with the current terms plus each candidate point; 0 for points
            /// already in the model or giving no fit. The array covers every point between the
            /// offsets, as the RSQ plot shows them.
            /// </summary>
            private double[] Scan(List<int> rows, double[] y, List<int> candidates, List<int> terms, int points, out int best)
            {
                // rsq is indexed by j − pre; points skipped by rf keep 0, like points already in
                // the model or without a fit.
                int pre = window.nmdl.preoffset;
                double[] rsq = new double[points];
                best = -1;
                foreach (int j in candidates)
                {
                    if (window.stopped) break;
                    if (terms.Contains(j)) continue;
                    List<int> trial = new List<int>(terms) { j };
                    Fit fit = FitTerms(rows, y, trial);
                    if (fit == null) continue;
                    // Negative RSQ values are clamped to 0 so the plot starts at zero.
                    rsq[j - pre] = Math.Max(0, fit.r2);
                    // best compares the clamped values, and on a tie the earlier point stays; it
                    // remains −1 when no candidate gives a fit.
                    if (best < 0 || rsq[j - pre] > rsq[best - pre]) best = j;
                }
                return rsq;
            }

            /// <summary>Methods 1 to 4: step-up, forward, stepwise and backwards.</summary>
            private void SearchTerms(BackgroundWorker worker, Spectra spc, int ii, List<int> rows, List<int> candidates, int points, List<int> terms)
            {
                double[] y = Y(spc, ii, rows);
                // Backwards (method 4) uses no interactive steps and returns after its own search.
                if (MLRMethod == 4)
                {
                    // backwards: start with the points best on their own, then drop the weakest
                    // term while one is below the minimum F value
                    List<int> single = candidates.OrderByDescending(j =>
                    {
                        Fit f = FitTerms(rows, y, new List<int> { j });
                        return f == null ? 0 : f.r2;
                    }).ToList();
                    // Points are added in that order up to MLRFactors terms, and a point whose
                    // addition makes the fit fail (collinear, or too few samples) is taken out
                    // again.
                    foreach (int j in single)
                    {
                        if (terms.Count >= MLRFactors) break;
                        terms.Add(j);
                        if (FitTerms(rows, y, terms) == null) terms.Remove(j);
                    }
                    // Removal stops with one term left, when no fit is possible, or once the
                    // weakest F reaches MLRFvalue.
                    while (terms.Count > 1 && !window.stopped)
                    {
                        Fit fit = FitTerms(rows, y, terms);
                        if (fit == null) break;
                        int weakest = Array.IndexOf(fit.F, fit.F.Min());
                        if (fit.F[weakest] >= MLRFvalue) break;
                        terms.RemoveAt(weakest);
                    }
                    ShowTerms(worker, spc, rows, y, terms);
                    return;
                }

                // Code -98 starts the interactive step display.
                if (Interactive) Report(worker, -98);
                int steps = 0;
                // Step-up deletions and stepwise removals can shrink the term list again, so steps
                // caps the loop. Example: MLRFactors = 5 allows at most 24 scans.
                while (terms.Count < MLRFactors && !window.stopped && steps++ < 4 * MLRFactors + 4)
                {
                    int best;
                    double[] rsq = Scan(rows, y, candidates, terms, points, out best);
                    // No candidate gives a fit, so the search ends with the terms found so far.
                    if (best < 0) break;
                    ShowTerms(worker, spc, rows, y, terms);
                    // The RSQ curve goes to the plot as a single row with code -10; codes -12 and
                    // nextWL (1-based) and nextRSQ offer the best point as the suggestion.
                    window.wresults = new double[1, points];
                    for (int j = 0; j < points; j++) window.wresults[0, j] = rsq[j];
                    Report(worker, -10);
                    nextWL = best + 1;
                    nextRSQ = rsq[best - window.nmdl.preoffset];
                    Report(worker, -12);

                    // In interactive step-up the user's choice replaces the F test; fast and
                    // scripted step-up fall through to the automatic path.
                    if (MLRMethod == 1 && Interactive)
                    {
                        // the user adds the shown point (or another), adds and finishes,
                        // discards, deletes or replaces a term
                        window.no_of_terms = terms.Count;
                        // no_of_terms carries the current count to the handler; a lower count on
                        // return means the user discarded the model.
                        window.wait = true;
                        worker.ReportProgress(-11, -11);
                        while (window.wait && !window.stopped) Thread.Sleep(30);
                        if (window.stopped) break;
                        if (window.no_of_terms < terms.Count) break; // discarded
                        // wwoutput holds a 0-based point number or a negative code.
                        int choice = (int)Math.Round(window.wwoutput);
                        // When tb is set and ans is true, the point is read from the myNextWL1
                        // control on the UI thread through the Dispatcher; that control is 1-based
                        // and falls back to 1 when empty.
                        if (window.tb != null && window.ans) choice = (int)window.Dispatcher.Invoke(() => window.myNextWL1.Value ?? 1) - 1;
                        // A code of −10000 or lower names a term position. Example: −20000 gives
                        // −(−20000)/10000 − 1 = 1, the second term. The term is removed and the
                        // scan repeats.
                        if (choice <= -10000)
                        {
                            int t = -choice / 10000 - 1;
                            if (t >= 0 && t < terms.Count) terms.RemoveAt(t);
                            continue;
                        }
                        if (choice < 0)
                        {
                            // Other negative codes name a term position in hundreds. Example: −300
                            // gives index 2, the third term. It is removed and the scan repeats.
                            int t = -choice / 100 - 1;
                            if (t >= 0 && t < terms.Count) terms.RemoveAt(t);
                            continue;
                        }
                        // Only a point inside the spectrum and not yet in the model is added; any
                        // other choice leaves the terms unchanged.
                        if (choice >= 0 && choice < spc.nw && !terms.Contains(choice)) terms.Add(choice);
                        // With ans false the user chose to finish, so the point just added is the
                        // last.
                        if (!window.ans) break;
                        continue;
                    }

                    // automatic: the best point goes in while its F value passes
                    List<int> trial = new List<int>(terms) { best };
                    Fit fit = FitTerms(rows, y, trial);
                    // The F value of the new point is the last entry, because the point was
                    // appended last; below MLRFvalue the search stops without it.
                    if (fit == null || fit.F[fit.F.Length - 1] < MLRFvalue) break;
                    terms.Add(best);
                    if (MLRMethod == 3)
                    {
                        // stepwise: terms that lost their significance leave again
                        while (terms.Count > 1)
                        {
                            Fit f = FitTerms(rows, y, terms);
                            if (f == null) break;
                            int weakest = Array.IndexOf(f.F, f.F.Min());
                            // The point just added is never removed in the same step, so a new
                            // term cannot leave straight away and start a loop between adding and
                            // removing.
                            if (f.F[weakest] >= MLRFvalue || terms[weakest] == best) break;
                            terms.RemoveAt(weakest);
                        }
                    }
                }
                // no_of_terms tells the handler how many terms the search ended with.
                window.no_of_terms = terms.Count;
                ShowTerms(worker, spc, rows, y, terms);
            }

            /// <summary>
            /// Method 7: for every candidate first point the best second point, then the best
            /// third; the triple with the highest RSQ wins.
            /// </summary>
            private void SearchTriplet(BackgroundWorker worker, Spectra spc, int ii, List<int> rows, List<int> candidates, List<int> terms)
            {
                double[] y = Y(spc, ii, rows);
                // The set size is 1 to 3. Example: MLRFactors = 5 gives 3, and 0 gives 1.
                int k = Math.Min(3, Math.Max(1, MLRFactors));
                double bestr2 = -1;
                List<int> best = null;
                int step = 0;
                foreach (int first in candidates)
                {
                    if (window.stopped) break;
                    // Every tenth first point, code -6 shows progress with the 1-based point
                    // number; scripted runs skip it.
                    if (!scripted && step++ % 10 == 0)
                    {
                        window.woutput = (first + 1).ToString();
                        Report(worker, -6);
                    }
                    List<int> set = new List<int> { first };
                    // Greedy completion: each next point is the candidate that gives the highest
                    // RSQ together with the points already in the set. Each first point therefore
                    // costs about (k − 1) times the number of candidates in fits.
                    while (set.Count < k)
                    {
                        int next = -1;
                        double r2 = -1;
                        foreach (int j in candidates)
                        {
                            if (set.Contains(j)) continue;
                            Fit f = FitTerms(rows, y, new List<int>(set) { j });
                            if (f != null && f.r2 > r2) { r2 = f.r2; next = j; }
                        }
                        if (next < 0) break;
                        set.Add(next);
                    }
                    Fit fit = FitTerms(rows, y, set);
                    // Only sets that reached full size count; on equal RSQ the earlier first point
                    // keeps the win.
                    if (fit != null && set.Count == k && fit.r2 > bestr2) { bestr2 = fit.r2; best = set; }
                }
                if (best != null) terms.AddRange(best);
                window.no_of_terms = terms.Count;
                ShowTerms(worker, spc, rows, y, terms);
            }

            /// <summary>The current terms with b and F values in the output table.</summary>
            private void ShowTerms(BackgroundWorker worker, Spectra spc, List<int> rows, double[] y, List<int> terms)
            {
                // Without terms no fit is tried, and the table gets an empty text.
                string text = "";
                Fit fit = terms.Count > 0 ? FitTerms(rows, y, terms) : null;
                for (int t = 0; t < terms.Count; t++)
                {
                    // One line per term: constituent, b index, wavelength sw + point·wi, 1-based
                    // point number, b and F; b and F stay blank when the terms give no fit.
                    text += window.const_name + "\tb" + (t + 1) + "\t" + (spc.sw + terms[t] * spc.wi).ToString("0.0") + "\t" + (terms[t] + 1) + "\t" +
                        (fit == null ? "" : fit.b[t].ToString("0.000")) + "\t" + (fit == null ? "" : fit.F[t].ToString("0.0")) + "\n";
                }
                window.woutput = text.TrimEnd('\n');
                Report(worker, -5);
            }

            /// <summary>
            /// Method 0: the user enters each term (data point, b value, smoothing) and b(0). A
            /// term with smoothing s is spread over the 2s+1 neighbouring points, as the table
            /// shows it. Returns the b values of the terms; the points go into terms.
            /// </summary>
            private double[] SearchManually(BackgroundWorker worker, Spectra spc, List<int> terms)
            {
                // Manual entry needs the user, so fast and scripted runs return null; the terms
                // stay empty and the constituent is skipped.
                if (!Interactive) return null;
                List<double> bs = new List<double>();
                termRows.Clear();
                // Codes -99 and -100 prepare the display for entering terms before the first entry
                // is asked for.
                Report(worker, -99);
                Report(worker, -100);
                while (!window.stopped)
                {
                    // As in step-up, a lower no_of_terms after the -101 wait means the user
                    // discarded the entry.
                    window.no_of_terms = bs.Count;
                    window.wait = true;
                    worker.ReportProgress(-101, -101);
                    while (window.wait && !window.stopped) Thread.Sleep(30);
                    if (window.stopped) return null;
                    if (window.no_of_terms < bs.Count) break; // discarded
                    int count = termRows.Count;
                    // AddWavelengthTerm leaves wait set on an invalid entry; the next button
                    // press then checks the corrected entry again
                    while (termRows.Count == count && !window.stopped) Report(worker, -103);
                    // With der2 above 1 the entry stays a single term at dpn with the full b value
                    // bsn.
                    if (der2 > 1)
                    {
                        terms.Add(dpn);
                        bs.Add(bsn);
                    }
                    else
                    {
                        // Otherwise the b value is shared evenly over the points dpn − smn to dpn
                        // + smn. Example: smn = 2 and bsn = 1.0 give five terms with b = 0.2 each;
                        // smn = 0 gives one term with the full value.
                        for (int offset = -smn; offset <= smn; offset++)
                        {
                            terms.Add(dpn - offset);
                            bs.Add(bsn / (2 * smn + 1));
                        }
                    }
                    if (!window.ans) break;
                }
                // Code -97 ends term entry; with no terms, or after a stop, nothing is modelled.
                Report(worker, -97);
                if (terms.Count == 0 || window.stopped) return null;
                // Codes -110 and -111 ask for b(0) and wait for the user's button, and -113 closes
                // that step; Model then reads b0.
                Report(worker, -110);
                window.wait = true;
                worker.ReportProgress(-111, -111);
                while (window.wait && !window.stopped) Thread.Sleep(30);
                if (window.stopped) return null;
                Report(worker, -113);
                window.no_of_terms = terms.Count;
                // The b values line up with terms, one entry per point added.
                return bs.ToArray();
            }

            /// <summary>
            /// Method 5: one term b·N(λ1)/D(λ2), N and D the derivative spectra of the raw
            /// spectra (derivative order der0, gap and smoothing der1/der2, or the best ones up to
            /// the limits with automatic Norris). Each cycle first searches the numerator point,
            /// then the denominator point, showing the SEC of every candidate; the user may take
            /// another point or stop. With norrisSM both searches count as cycles of their own.
            /// </summary>
            private NRTerm SearchNorris(BackgroundWorker worker, Spectra spc, int ii, List<int> rows)
            {
                double[] y = Y(spc, ii, rows);
                int nw = spc.nw;
                // The ratio starts at point 0 for both parts, with the derivative order der0 and
                // gap and smoothing of at least 1.
                NRTerm term = new NRTerm { Fac = 1, NomDer = der0, DenomDer = der0, NomGap = Math.Max(1, der1), DenomGap = Math.Max(1, der1), NomSmooth = Math.Max(1, der2), DenomSmooth = Math.Max(1, der2), NomDp = 0, DenomDp = 0 };
                // Derivative spectra are cached per gap and smoothing pair, so each pair is
                // computed only once within this search, however many cycles and parts read it.
                Dictionary<string, float[,]> cache = new Dictionary<string, float[,]>();
                Func<int, int, float[,]> derivative = (gap, smooth) =>
                {
                    string key = gap + "," + smooth;
                    float[,] d;
                    if (!cache.TryGetValue(key, out d))
                    {
                        d = Derivative(spc, spect, gap, smooth);
                        cache[key] = d;
                    }
                    return d;
                };
                List<int[]> settings = new List<int[]>();
                // Automatic Norris tries every gap and smoothing pair up to the limits. Example:
                // limits 3 and 2 give 6 pairs. Otherwise only the fixed pair is searched.
                if (NRautomatic)
                {
                    for (int g = 1; g <= Math.Max(1, gap_limit0); g++)
                        for (int s = 1; s <= Math.Max(1, sm_limit0); s++) settings.Add(new[] { g, s });
                }
                else settings.Add(new[] { term.NomGap, term.NomSmooth });

                NRcycle = 0;
                bool finished = false, finishing = false, denominator = false;
                // At least one cycle runs; finishing ends the cycles after the current one, and
                // finished ends them at once.
                for (int cycle = 0; cycle < Math.Max(1, maxNRCycles0) && !finished && !finishing && !window.stopped; cycle++)
                {
                    for (int part = 0; part < 2 && !finished && !window.stopped; part++)
                    {
                        bool numerator = part == 0;
                        double[] sec = new double[nw];
                        double bestsec = double.MaxValue;
                        int bestpoint = -1, bestgap = 0, bestsmooth = 0;
                        // Every point of the full spectrum is tried, not only the points between
                        // the offsets, and for each pair of settings.
                        foreach (int[] gs in settings)
                        {
                            float[,] d = derivative(gs[0], gs[1]);
                            // The other half of the ratio keeps its current settings and point
                            // while this half is searched.
                            float[,] other = numerator ? derivative(term.DenomGap, term.DenomSmooth) : derivative(term.NomGap, term.NomSmooth);
                            for (int j = 0; j < nw; j++)
                            {
                                double[] ratio = new double[rows.Count];
                                bool valid = true;
                                for (int r = 0; r < rows.Count && valid; r++)
                                {
                                    // before the first denominator search the numerator stands alone
                                    double num = numerator ? d[rows[r], j] : other[rows[r], term.NomDp];
                                    double den = numerator ? (term.DenomDp > 0 || cycle > 0 ? other[rows[r], term.DenomDp] : 1) : d[rows[r], j];
                                    // A near-zero denominator in any sample rules out the whole
                                    // point.
                                    if (Math.Abs(den) < 1e-12) valid = false;
                                    else ratio[r] = num / den;
                                }
                                if (!valid) continue;
                                Fit fit = LeastSquares(new[] { ratio }, y);
                                if (fit == null) continue;
                                // sec[j] keeps the lowest SEC of point j over all settings, with 0
                                // meaning not yet set.
                                if (sec[j] == 0 || fit.sec < sec[j]) sec[j] = fit.sec;
                                if (fit.sec < bestsec) { bestsec = fit.sec; bestpoint = j; bestgap = gs[0]; bestsmooth = gs[1]; }
                            }
                        }
                        // When no point gives a valid fit, the search ends with what it has.
                        if (bestpoint < 0) { finished = true; break; }

                        int pre = window.nmdl.preoffset;
                        int points = Math.Max(0, nw - pre - window.nmdl.postoffset);
                        window.wresults = new double[1, points];
                        // The plot shows only the points between the offsets, shifted by pre,
                        // while nextWL below is a 1-based full-spectrum point.
                        for (int j = 0; j < points; j++) window.wresults[0, j] = sec[j + pre];
                        Report(worker, -10);
                        nextWL = bestpoint + 1;
                        nextRSQ = bestsec;
                        Report(worker, -12);
                        int chosen = bestpoint;
                        if (Interactive && !NRautomatic)
                        {
                            // no_of_terms = 1 lets the handler signal a discard by lowering it to
                            // 0.
                            window.no_of_terms = 1;
                            window.wait = true;
                            worker.ReportProgress(-11, -11);
                            while (window.wait && !window.stopped) Thread.Sleep(30);
                            if (window.stopped) return null;
                            if (window.no_of_terms < 1) { finished = true; break; } // discarded
                            int choice = (int)Math.Round(window.wwoutput);
                            // A choice outside the spectrum keeps the best point.
                            if (choice >= 0 && choice < nw) chosen = choice;
                            // after finishing, the current cycle still chooses its denominator
                            if (!window.ans) finishing = true;
                        }
                        // The chosen point fills the half just searched; automatic mode also
                        // adopts the winning gap and smoothing.
                        if (numerator)
                        {
                            term.NomDp = chosen;
                            if (NRautomatic) { term.NomGap = bestgap; term.NomSmooth = bestsmooth; }
                        }
                        else
                        {
                            term.DenomDp = chosen;
                            denominator = true;
                            if (NRautomatic) { term.DenomGap = bestgap; term.DenomSmooth = bestsmooth; }
                        }
                        // NRcycle counts full cycles, or each half on its own when norrisSM is
                        // set.
                        if (norrisSM || part == 1) NRcycle++;
                        if (!scripted && (norrisSM || part == 1))
                        {
                            // The summary shows both points 1-based and the SEC of the half just
                            // searched; code -21 is used for automatic runs, -20 otherwise.
                            window.woutput = "Numerator: " + (term.NomDp + 1) + " (gap " + term.NomGap + ", smooth " + term.NomSmooth + ")\nDenominator: " +
                                (term.DenomDp + 1) + " (gap " + term.DenomGap + ", smooth " + term.DenomSmooth + ")\nSEC: " + Math.Round(bestsec, 4);
                            Report(worker, NRautomatic ? -21 : -20);
                        }
                    }
                }
                // Without a chosen denominator, for example after a discard during the first
                // numerator search, no term is returned.
                if (window.stopped || !denominator) return null;
                // Points become 1-based here, so NorrisRatio subtracts 1 again; the wavelengths
                // are sw + (Dp − 1)·wi.
                term.NomDp += 1;
                term.DenomDp += 1;
                term.NomWl = spc.sw + (term.NomDp - 1) * spc.wi;
                term.DenomWl = spc.sw + (term.DenomDp - 1) * spc.wi;
                return term;
            }

            /// <summary>
            /// Predictions of the rows with the terms found: a least squares fit of the points
            /// (or of the Norris ratio), or the user's own b values with b(0).
            /// </summary>
            private Fit Model(Spectra spc, int ii, List<int> rows, List<int> terms, double[] manualB, NRTerm nrterm)
            {
                double[] y = Y(spc, ii, rows);
                if (nrterm != null)
                {
                    // The ratio is computed for all rows of the spectra and then picked out for
                    // the calibration rows; any NaN (zero denominator) means no model.
                    double[] all = NorrisRatio(spc, nrterm, spect);
                    double[] ratio = rows.Select(i => all[i]).ToArray();
                    return ratio.Any(double.IsNaN) ? null : LeastSquares(new[] { ratio }, y);
                }
                if (manualB == null) return FitTerms(rows, y, terms);

                int n = rows.Count;
                int k = terms.Count;
                // With the user's b values nothing is fitted: the intercept is b0 and the F values
                // stay 0.
                Fit fit = new Fit { y = y, a = b0, b = manualB, F = new double[k], pred = new double[n], mean = new double[k], sd = new double[k] };
                double sse = 0, sst = 0, ymean = y.Average();
                for (int t = 0; t < k; t++)
                {
                    double[] c = Column(rows, terms[t]);
                    fit.mean[t] = c.Average();
                    // Term means and standard deviations are still computed, because NewModel
                    // stores them and derives B0 and the leverage from them.
                    fit.sd[t] = Math.Sqrt(c.Sum(v => (v - fit.mean[t]) * (v - fit.mean[t])) / Math.Max(1, n - 1));
                }
                for (int r = 0; r < n; r++)
                {
                    fit.pred[r] = b0;
                    // Predictions use the raw point values with b0 as intercept, as entered by the
                    // user.
                    for (int t = 0; t < k; t++) fit.pred[r] += manualB[t] * spect[rows[r], terms[t]];
                    sse += (y[r] - fit.pred[r]) * (y[r] - fit.pred[r]);
                    sst += (y[r] - ymean) * (y[r] - ymean);
                }
                // Degrees of freedom are clamped at 1 so that a small sample set does not divide
                // by zero or a negative number.
                fit.sec = Math.Sqrt(sse / Math.Max(1, n - k - 1));
                fit.r2 = sst > 0 ? 1 - sse / sst : 0;
                return fit;
            }

            /// <summary>
            /// Derivative spectra of the raw spectra as the Norris prediction computes them. The
            /// offsets pretreat leaves in nmdl are put back, since Norris works without offsets.
            /// </summary>
            private float[,] Derivative(Spectra spc, float[,] spectra, int gap, int smooth)
            {
                int preoffset = window.nmdl.preoffset, postoffset = window.nmdl.postoffset;
                // pretreat works on a copy, so spect keeps its own values; the offsets are passed
                // as 0 because the ratio uses the full spectrum.
                float[,] d = window.pretreat((float[,])spectra.Clone(), spectra.GetLength(0), spc.nw, scatt, der, der0, gap, smooth, 0, 0, null, null, spc.nw1);
                // pretreat can change the offsets in nmdl; restoring them keeps the candidate
                // range, the plots and the next constituent on the calibration offsets.
                window.nmdl.preoffset = preoffset;
                window.nmdl.postoffset = postoffset;
                return d;
            }

            /// <summary>N(λ1)/D(λ2) of every row of the spectra; NaN where the denominator is 0.</summary>
            private double[] NorrisRatio(Spectra spc, NRTerm term, float[,] spectra)
            {
                // Unlike SearchNorris, the derivative spectra are computed anew on each call, for
                // the spectra passed in.
                float[,] num = Derivative(spc, spectra, term.NomGap, term.NomSmooth);
                float[,] den = Derivative(spc, spectra, term.DenomGap, term.DenomSmooth);
                double[] ratio = new double[spectra.GetLength(0)];
                for (int r = 0; r < ratio.Length; r++)
                {
                    // Dp is 1-based, hence the − 1.
                    double d = den[r, term.DenomDp - 1];
                    ratio[r] = Math.Abs(d) < 1e-12 ? double.NaN : num[r, term.NomDp - 1] / d;
                }
                return ratio;
            }

            /// <summary>
            /// The model as the prediction reads it: y = B0 + Σ B·(x[Dp−1] − Mean) for terms, or
            /// B0 + B·N/D for the Norris term; with statistics of the calibration, test and
            /// repeatability sets and one PCASample per calibration sample.
            /// </summary>
            private MLRModel NewModel(Spectra spc, int ii, List<int> rows, List<int> terms, Fit fit, double[] manualB, NRTerm nrterm)
            {
                Serie serie = window.aktiveserie;
                MLRModel model = new MLRModel();
                // The UID joins a timestamp, the constituent name and key[1].
                model.UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + spc.const_name[ii] + "-" + window.key[1];
                model.Position = window.newMLRModels.Count + 1;
                model.Name = spc.const_name[ii];
                model.Unit = serie.constituents.ElementAt(ii).Unit;
                model.xUnit = serie.xUnit;
                model.yUnit = serie.yUnit;
                model.Source = serie.Name;
                model.Mn = spc.mn;
                model.Created = DateTime.Now;
                model.Ns = rows.Count;
                // All counts every sample with a reference value that is not deleted, ignoring the
                // log filter and the outlier passes, whereas Ns counts only the rows used.
                int all = 0;
                for (int i = 0; i < spc.ns; i++)
                    if (Math.Abs(spc.l_lab[i, ii] - missingValue) > 0.000001 && spc.l_delete[i] == 0) all++;
                model.All = all;
                model.OutlierPasses = outlierpasses;
                model.TOutlier = MLRTOutl;
                model.LogValue = logValue;
                model.TransformX = MLRSquare;
                model.Scatter = scatt;
                model.Scatter2 = scatt2;
                model.ScatterDesc = ScatterText(scatt) + (scatt2 != 0 ? "\n" + ScatterText(scatt2) : "");
                model.Der = new int[] { der, der0, der1, der2, der3 };
                model.Der2 = new int[] { d2er, d2er0, d2er1, d2er2, d2er3 };
                model.Derivative = DerivativeText(der, der0, der1, der2, der3) + (d2er != 0 ? "\n" + DerivativeText(d2er, d2er0, d2er1, d2er2, d2er3) : "");
                // Scatter codes 4 and 5 or 8 keep their correction vectors with the model; other
                // codes store none.
                if (scatt == 4) model.ScatterCorrection = new float[][] { window.mscmean1 };
                else if (scatt == 5 || scatt == 8) model.ScatterCorrection = new float[][] { window.mscmean1, window.emsc_vector };
                if (scatt2 == 4) model.ScatterCorrection2 = new float[][] { window.mscmean2 };
                else if (scatt2 == 5 || scatt2 == 8) model.ScatterCorrection2 = new float[][] { window.mscmean2, window.emsc_vector2 };
                model.Mscmean = null;
                model.Emscmean = null;
                model.Mscmean2 = null;
                model.Emscmean2 = null;
                model.Eqa_nw = eqa_nw;
                model.Nw = spc.nw;
                model.Rf = window.rf;
                model.Sw = spc.sw;
                model.Ew = spc.ew;
                model.Dc = spc.nw1;
                model.Range = new float[6] { (float)swll, (float)swell, (float)swelu, (float)swe2ll, (float)swe2lu, (float)swlu };
                if (rserie != null)
                {
                    model.RepeatSet = rserie.Name;
                    model.RFactor = MLRRfactor;
                }
                // The names follow MLRMethod's index; index 6 has no method and gives an empty
                // SubType.
                string[] methods = { "Manually", "Step-up", "Forward", "Stepwise", "Backwards", "Norris regression", "", "Best triplet" };
                model.SubType = MLRMethod < methods.Length ? methods[MLRMethod] : "";
                model.Validated = "";
                model.Alligator_version = "Created with Alligator version: " + MainWindow.version;

                // y is on the fitted scale (log10 with logValue), so Mean, Sd, Min and Max are on
                // that scale too.
                double[] y = fit.y;
                model.Mean = (float)y.Average();
                model.Sd = (float)Math.Sqrt(y.Sum(v => (v - y.Average()) * (v - y.Average())) / Math.Max(1, y.Length - 1));
                model.Min = (float)y.Min();
                model.Max = (float)y.Max();
                model.Sec = fit.sec;
                model.R2c = fit.r2;

                if (nrterm != null)
                {
                    // The Norris model keeps its slope in the ratio term and the intercept in B0.
                    nrterm.B = (float)fit.b[0];
                    model.nrterms.Add(nrterm);
                    model.B0 = (float)fit.a;
                    model.Factor = 1;
                }
                else
                {
                    // Prediction uses B0 + Σ B·(x − Mean), so B0 = a + Σ b·mean keeps it equal to
                    // a + Σ b·x. Example: a = 1, b = 2, mean = 0.5 gives B0 = 2; x = 0.7 then
                    // predicts 2 + 2·0.2 = 2.4 = 1 + 2·0.7. For a least squares fit B0 equals the
                    // mean of y.
                    double b0m = fit.a;
                    for (int t = 0; t < terms.Count; t++)
                    {
                        MLRTerm term = new MLRTerm(t + 1, (float)fit.b[t]);
                        // Points and factors are stored 1-based; the wavelength comes from the
                        // 0-based point.
                        term.Dp = terms[t] + 1;
                        term.Wl = spc.sw + terms[t] * spc.wi;
                        term.F = (float)fit.F[t];
                        term.Mean = (float)fit.mean[t];
                        term.Sd = (float)fit.sd[t];
                        model.terms.Add(term);
                        b0m += fit.b[t] * fit.mean[t];
                    }
                    model.B0 = (float)b0m;
                    model.Factor = terms.Count;
                }

                // calibration samples
                for (int r = 0; r < rows.Count; r++)
                {
                    int i = rows[r];
                    PCASample sample = new PCASample();
                    sample.Name = spc.l_samplename[i];
                    sample.Id = spc.l_sampleid[i];
                    sample.Position = r + 1;
                    // Position is the place among the calibration rows, origPosition the 1-based
                    // row in the spectra.
                    sample.origPosition = i + 1;
                    sample.DateTime = window.FromUnixTime(spc.ll_dates[i]);
                    sample.Labs = new double[spc.nc];
                    for (int c = 0; c < spc.nc; c++) sample.Labs[c] = spc.l_lab[i, c];
                    sample.Constituents = spc.const_name;
                    sample.Lab = y[r];
                    sample.Pre = fit.pred[r];
                    sample.Diff = sample.Lab - sample.Pre;
                    // t is the residual in units of SEC, the same measure the outlier passes use.
                    sample.t = fit.sec > 0 ? sample.Diff / fit.sec : 0;
                    // The leverage is the mean squared standardised distance from the term means.
                    // Example: two terms at 1 and 2 standard deviations give (1 + 4)/2 = 2.5.
                    // Norris models get 0.
                    double h = 0;
                    for (int t = 0; t < terms.Count && nrterm == null; t++)
                        if (fit.sd[t] > 0) h += (spect[i, terms[t]] - fit.mean[t]) * (spect[i, terms[t]] - fit.mean[t]) / (fit.sd[t] * fit.sd[t]);
                    sample.Hvalue = terms.Count > 0 ? h / terms.Count : 0;
                    model.samples.Add(sample);
                }

                // test set
                if (tserie != null && l_tspec != null)
                {
                    double[] tratio = nrterm != null ? NorrisRatio(spc, nrterm, l_tspec) : null;
                    List<double> lab = new List<double>();
                    List<double> pre = new List<double>();
                    for (int s = 0; s < tserie.samples.Count; s++)
                    {
                        double v = tserie.samples[s].Lab[ii];
                        if (Math.Abs(v - missingValue) <= 0.000001 || (logValue && v <= 0)) continue;
                        // Predict reads the test spectra at the same point indices as spect, so
                        // their columns have to line up.
                        double p = Predict(model, l_tspec, s, terms, tratio);
                        if (double.IsNaN(p)) continue;
                        lab.Add(logValue ? Math.Log10(v) : v);
                        pre.Add(p);
                    }
                    int m = lab.Count;
                    if (m > 0)
                    {
                        double sse = 0, bias = 0, sst = 0, mean = lab.Average();
                        for (int s = 0; s < m; s++)
                        {
                            sse += (lab[s] - pre[s]) * (lab[s] - pre[s]);
                            bias += lab[s] - pre[s];
                            sst += (lab[s] - mean) * (lab[s] - mean);
                        }
                        bias /= m;
                        model.Rmsep = Math.Sqrt(sse / m);
                        // SEP removes the mean bias from the error. Example: m = 4, SSE = 0.5 and
                        // bias 0.1 give √((0.5 − 0.04)/3) ≈ 0.392. It needs at least two samples,
                        // while RMSEP and R2v need one.
                        if (m > 1) model.Sep = Math.Sqrt((sse - m * bias * bias) / (m - 1));
                        model.R2v = sst > 0 ? 1 - sse / sst : 0;
                    }
                }

                // repeatability: spread of the predictions around the mean of each sample name
                if (rserie != null && l_rspec != null)
                {
                    double[] rratio = nrterm != null ? NorrisRatio(spc, nrterm, l_rspec) : null;
                    Dictionary<string, List<double>> groups = new Dictionary<string, List<double>>();
                    for (int s = 0; s < rserie.samples.Count; s++)
                    {
                        double p = Predict(model, l_rspec, s, terms, rratio);
                        if (double.IsNaN(p)) continue;
                        // Predictions are grouped by sample name, and a null name forms a group of
                        // its own under the empty name.
                        string name = rserie.samples[s].Name ?? "";
                        if (!groups.ContainsKey(name)) groups[name] = new List<double>();
                        groups[name].Add(p);
                    }
                    double ss = 0;
                    int count = 0;
                    foreach (List<double> g in groups.Values)
                    {
                        double mean = g.Average();
                        ss += g.Sum(v => (v - mean) * (v - mean));
                        count += g.Count;
                    }
                    // Pooled standard deviation within the groups, with one degree of freedom lost
                    // per group. Example: two names with 3 predictions each give 4 degrees of
                    // freedom; with one prediction per name Rep is left unset.
                    if (count - groups.Count > 0) model.Rep = Math.Sqrt(ss / (count - groups.Count));
                }
                return model;
            }

            /// <summary>Prediction of row s of the spectra (ratio: the Norris ratios of all rows; NaN on a zero denominator).</summary>
            private static double Predict(MLRModel model, float[,] spectra, int s, List<int> terms, double[] ratio)
            {
                // For a Norris model, ratio holds the ratios of all rows of the same spectra, so s
                // indexes it directly.
                if (ratio != null) return model.B0 + model.nrterms[0].B * ratio[s];
                double p = model.B0;
                for (int t = 0; t < terms.Count; t++)
                    p += model.terms[t].B * (spectra[s, terms[t]] - model.terms[t].Mean);
                return p;
            }

            /// <summary>
            /// One line per term, then one per Norris term with numerator and denominator as a / b;
            /// Norris lines end in a tab where the F column would be.
            /// </summary>
            private static string TermLines(MLRModel model)
            {
                string text = "";
                foreach (MLRTerm t in model.terms)
                    text += model.Name + "\tb" + t.Fac + "\t" + t.Wl.ToString("0.0") + "\t" + t.Dp + "\t" + t.B.ToString("0.000") + "\t" + t.F.ToString("0.0") + "\n";
                foreach (NRTerm t in model.nrterms)
                    text += model.Name + "\tb" + t.Fac + "\t" + t.NomWl.ToString("0.0") + " / " + t.DenomWl.ToString("0.0") + "\t" + t.NomDp + " / " + t.DenomDp + "\t" + t.B.ToString("0.000") + "\t\n";
                return text.TrimEnd('\n');
            }

            /// <summary>
            /// Columns n, SEC, R2, RMSEP, SEP and R2v, in the order of the report header, each
            /// rounded to 3 places.
            /// </summary>
            private static string ModelLine(MLRModel model)
            {
                return model.Ns + "\t" + Math.Round(model.Sec, 3) + "\t" + Math.Round(model.R2c, 3) + "\t" + Math.Round(model.Rmsep, 3) + "\t" + Math.Round(model.Sep, 3) + "\t" + Math.Round(model.R2v, 3);
            }

            private static string ScatterText(int scatter)
            {
                switch (scatter)
                {
                    case 1: return "SNV detrend ";
                    case 2:
                    // Code 102 gives the same text as code 2; unknown codes give " - ".
                    case 102: return "SNV ";
                    case 3: return "detrend ";
                    case 4: return "MSC ";
                    case 5: return "EMSC ";
                    case 6: return "Continuum removal ";
                    case 7: return "Normalize ";
                    case 8: return "Auto-scale ";
                    default: return " - ";
                }
            }

            private static string DerivativeText(int kind, int a, int b, int c, int d)
            {
                // ISI and SG descriptions show four settings, Norris shows three; any other kind
                // gives " - ".
                if (kind == 1) return "ISI: " + a + "," + b + "," + c + "," + d;
                if (kind == 2) return "Norris: " + a + "," + b + "," + c;
                if (kind == 3) return "SG: " + a + "," + b + "," + c + "," + d;
                return " - ";
            }
        }
    }
}
