/*
 * Computes validation statistics for a set of samples against model predictions, and checks a
 * model's protection key. CalculateValidation copies each non-deleted sample's reference value and
 * prediction into the Validation object and can average repeated measurements. From these it
 * derives mean, bias, RMSEP, SEP, SE, R², RPD, both regression lines, mean leverages and
 * per-sample outlier annotations, then fills model-specific fields and chi-square tests by model
 * type. Val_Set_Remarks turns those results into a score count and remark text. checkLicense
 * splits a decrypted key into dot-separated fields and returns 0 when every check passes, or -1
 * after reporting through OnError. Class fields such as miss, flag_average, Tlimit, GHlimit,
 * NHlimit, sig_level, defaults, key and SuperUser steer these steps.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

using MahApps.Metro.Controls;

using Accord.Math;
using Accord;
using Accord.Statistics.Models.Regression.Linear;
using RDotNet;
using MathNet.Numerics.Statistics;
using Accord.Statistics.Testing;
using Accord.Statistics.Distributions.Univariate;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        #region Public Methods - validation
        /// <summary>
        /// Rebuilds the validation list first and then the plot, so the plot is drawn from the
        /// refreshed list.
        /// </summary>
        private void OnValListShow(object sender, EventArgs e)
        {
            OnValListShow();
            OnValPlotShow();
        }
        /// <summary>
        /// Passes a stop factor of 0, which makes the full overload read a single factor's
        /// prediction instead of averaging over a range of factors.
        /// </summary>
        Validation CalculateValidation(Validation val, ObservableCollection<Sample> samples, int eqa, int i, object mmdl, int factor, object model, string group)
        {
            return CalculateValidation(val, samples, eqa, i, mmdl, factor, 0, model, group);
        }
        /// <summary>
        /// A zero ActualWidth or ActualHeight means the grid has not been laid out yet, so fixed
        /// sizes of 950 by 500 are used. Otherwise the size comes from the c2 column width and the
        /// r0 row height, each less 10. The plot is painted at the list's SelectedIndex.
        /// </summary>
        private void OnValPlotSelect(object sender, RoutedEventArgs e)
        {
            if (c0.ActualWidth == 0) myValPlotData.Width = 950;
            else myValPlotData.Width = c2.ActualWidth - 10;
            if (r0.ActualHeight == 0) myValPlotData.Height = 500;
            else myValPlotData.Height = r0.ActualHeight - 10;
            foreach (Validation val in myValidationData.SelectedItems)
            {
                PaintValPlot(myValidationData.SelectedIndex);
            }
        }
        // Validation calculation
        Validation CalculateValidation(Validation val, ObservableCollection<Sample> samples, int eqa, int i, object mmdl, int factor, int stopfactor, object model, string group)
        {
            // The sums cover only the samples counted below. sumX adds reference values, sumD adds
            // prediction minus reference, sqsum adds squared residuals and sumH adds lH. sumnH is
            // filled later, in the pass that also builds x and y.
            float sumX = 0, sumD = 0, sqsum = 0, sumnH = 0, sumH = 0, Mean, bias, MeanPred;
            int n = 0;

            // a, b and k are working copies of prediction, reference and lH for each slot, sized
            // to hold every sample. The averaging pass changes them and leaves the val arrays
            // untouched.
            float[] a = new float[samples.Count], b = new float[samples.Count], k = new float[samples.Count];
            double[] x, y;
            // Only Labs is allocated here. Names, Ids, DateTimes, Lab, Pre, lH, lnH and the other
            // arrays are written by index, so they must already exist with at least as many slots
            // as there are samples to store.
            val.Labs = new float[samples.Count][];

            // check for multiple measurements in samples
            bool Mulval = false;
            // Checks every pair once. Mulval becomes true when two non-deleted samples share Name,
            // Id and the reference value at column eqa; it only gates the averaging pass below.
            for (int i1 = 0; i1 < samples.Count; i1++)
                for (int i2 = i1 + 1; i2 < samples.Count; i2++)
                {
                    if (samples[i1].Name == samples[i2].Name && samples[i1].Lab[eqa] == samples[i2].Lab[eqa] && samples[i1].Id == samples[i2].Id && !samples[i1].Deleted && !samples[i2].Deleted)
                        Mulval = true;
                }
            // Store the results
            PredictionOld pmdl = null;
            // mmdl holds one of three shapes: PredictionOld indexed [sample, eqa], PredictionNew
            // indexed [sample][eqa][factor], or float[][] indexed [sample][eqa]. At most one of
            // pmdl, pmdl2 and pmdl3 is set. If none matches, Pre keeps whatever the caller left in
            // it.
            if (mmdl is PredictionOld) pmdl = mmdl as PredictionOld;
            PredictionNew pmdl2 = null;
            if (mmdl is PredictionNew) pmdl2 = mmdl as PredictionNew;
            float[][] pmdl3 = null;
            if (mmdl is float[][]) pmdl3 = mmdl as float[][];
            // Predictions are read at sample index i1 but stored at slot n. n moves on only when a
            // sample is counted, so a sample that is stored but not counted is overwritten by the
            // next one, and counted samples sit compactly in slots 0 to n-1.
            for (int i1 = 0; i1 < samples.Count; i1++)
            {
                if (!samples[i1].Deleted)
                {
                    val.Names[n] = samples.ElementAt(i1).Name;
                    val.Ids[n] = samples.ElementAt(i1).Id;
                    val.DateTimes[n] = samples.ElementAt(i1).Datetime;
                    val.Lab[n] = (float)samples.ElementAt(i1).Lab[eqa];
                    val.Labs[n] = samples[i1].Lab;
                    if (pmdl != null)
                    {
                        // PredictionOld supplies no lnH or Neighbor, so those slots keep their
                        // earlier values.
                        val.Pre[n] = pmdl.l_erg[i1, i];
                        val.lH[n] = pmdl.l_H[i1];
                    }
                    else if (pmdl2 != null)
                    {
                        // With a stop factor, predictions are averaged over factors factor through
                        // stopfactor inclusive. For example, factor 2 and stopfactor 4 give j = 3.
                        // lH and lnH are combined as root mean squares. This branch writes at
                        // slot n, like the others.
                        if (stopfactor > 0)
                        {
                            val.Pre[n] = 0;
                            val.lH[n] = 0;
                            val.lnH[n] = 0;
                            int j = 0;
                            for (int fi = factor; fi < stopfactor + 1; fi++)
                            {
                                val.Pre[n] += nmdl3.l_erg[i1][i][fi];
                                val.lH[n] += nmdl3.l_H[i1][i][fi] * nmdl3.l_H[i1][i][fi];
                                val.lnH[n] += nmdl3.l_nH[i1][i][fi] * nmdl3.l_nH[i1][i][fi];
                                j++;
                            }
                            // If stopfactor is below factor, the loop never runs and j stays 0.
                            // The guards then skip the division, and Pre, lH and lnH stay 0.
                            if (j > 0) val.Pre[n] = val.Pre[n] / j;
                            if (j > 0) val.lH[n] = (float)Math.Sqrt(val.lH[n] / j);
                            if (j > 0) val.lnH[n] = (float)Math.Sqrt(val.lnH[n] / j);
                        }
                        else
                        {
                            // Only this single-factor branch sets Neighbor.
                            val.Pre[n] = pmdl2.l_erg[i1][i][factor];
                            val.lH[n] = pmdl2.l_H[i1][i][factor];
                            val.lnH[n] = pmdl2.l_nH[i1][i][factor];
                            val.Neighbor[n] = pmdl2.l_Neighbor[i1][i][factor];
                        }
                    }
                    else if (pmdl3 != null)
                    {
                        // A plain float[][] supplies predictions only; lH and lnH for the slot are
                        // left as they were.
                        val.Pre[n] = pmdl3[i1][i];
                    }
                    // The copies are taken before the inclusion test, so a[n], b[n] and k[n]
                    // always line up with slot n, including a slot that is later overwritten.
                    a[n] = val.Pre[n];
                    b[n] = val.Lab[n];
                    k[n] = val.lH[n];
                    // miss marks a missing reference value. The comparison uses a 0.0001 tolerance
                    // because the values are floats. A sample with a missing reference is stored
                    // but not counted.
                    if (Math.Abs(val.Lab[n] - miss) > 0.0001)
                        if (group != null)
                        {
                            // A non-null group limits the statistics to samples whose Id equals
                            // group; with null, every sample with a reference value counts.
                            if (samples[i1].Id == group)
                            {
                                sumX += val.Lab[n];
                                sumD += val.Pre[n] - val.Lab[n];
                                sqsum += (val.Lab[n] - val.Pre[n]) * (val.Lab[n] - val.Pre[n]);
                                sumH += val.lH[n];
                                n++;
                            }
                        }
                        else
                        {
                            sumX += val.Lab[n];
                            sumD += val.Pre[n] - val.Lab[n];
                            sqsum += (val.Lab[n] - val.Pre[n]) * (val.Lab[n] - val.Pre[n]);
                            sumH += val.lH[n];
                            n++;
                        }
                }
            }
            // filled keeps the number of slots written above; the averaging below recounts n.
            int filled = n;
            // Both flags must be set. The non-short-circuit & gives the same result as && here,
            // because both operands are plain bools.
            if (flag_average & Mulval)
            {
                // For each slot, adds the predictions and lH values of every later slot with the
                // same name, reference and Id, and sets the duplicates' b to 0. Only the
                // prediction is divided by the count. For example, three slots of one sample with
                // predictions 10, 11 and 12 give a[0] = 33 / 3 = 11.
                int nr = 0; // rep-measurements
                sumX = 0;
                sumD = 0;
                sqsum = 0;
                sumH = 0;
                for (int i1 = 0; i1 < n; i1++)
                {
                    nr = 1;
                    for (int j = i1 + 1; j < n; j++)
                    {
                        if (val.Names[i1] == val.Names[j] && val.Lab[i1] == val.Lab[j] && val.Ids[i1] == val.Ids[j])
                        {
                            a[i1] += val.Pre[j]; // sum up the NIRS predictions
                            k[i1] += val.lH[j]; // sum up H values
                            b[j] = 0;
                            nr++;
                        }
                    }
                    a[i1] = a[i1] / nr; // NIRS predictions are averaged
                }
                // Rebuilds all sums from the averaged a, b and k. n becomes the number of slots
                // kept, while filled still records how many slots hold data.
                nr = 0;
                for (int i1 = 0; i1 < n; i1++)
                    if (Math.Abs(b[i1] - miss) > 0.0001)
                        if (group != null)
                        {
                            if (val.Ids[i1] == group)
                            {
                                sumX += b[i1];
                                sumD += a[i1] - b[i1];
                                sqsum += (b[i1] - a[i1]) * (b[i1] - a[i1]);
                                sumH += k[i1];
                                nr++;
                            }
                        }
                        else
                        {
                            sumX += b[i1];
                            sumD += a[i1] - b[i1];
                            sqsum += (b[i1] - a[i1]) * (b[i1] - a[i1]);
                            sumH += k[i1];
                            nr++;
                        }
                n = nr;
            }
            // With n at 0, these float divisions yield NaN rather than throwing; the nn > 3 check
            // below then returns null. Example: references 10 and 12 with predictions 11 and 12
            // give sumX 22 and sumD 1, so Mean is 11, MeanPred 11.5 and bias 0.5.
            Mean = sumX / n;
            MeanPred = (sumX + sumD) / n; // same as sumNIRS/n
            bias = sumD / n;
            float sumdx2 = 0;
            float sumdy2 = 0; // in SD: variance of reference values
            float sumxy = 0;
            float sumBias = 0;
            // min2 starts at 100000 and max2 at 0, so references outside that range do not move
            // them. A set of only negative references, for example, leaves Max at 0.
            float min2 = 100000; float max2 = 0;
            // x and y are sized to the counted total n; nn tracks how many entries are actually
            // written.
            x = new double[n];
            y = new double[n];
            int nn = 0;
            // Runs over every filled slot rather than n, because averaging can lower n while the
            // slots stay in place. The group branch reads the val arrays directly, while the other
            // branch reads a and b, which hold averaged predictions after the averaging pass.
            for (int i1 = 0; i1 < filled; i1++)
            {
                if (Math.Abs(b[i1] - miss) > 0.0001)
                    if (group != null)
                    {
                        if (val.Ids[i1] == group)
                        {
                            y[nn] = val.Lab[i1];
                            x[nn] = val.Pre[i1];
                            sumdy2 += (val.Lab[i1] - Mean) * (val.Lab[i1] - Mean);
                            sumdx2 += (val.Pre[i1] - MeanPred) * (val.Pre[i1] - MeanPred);
                            // Each residual is reference minus prediction, whose mean is -bias, so
                            // adding bias centres it. The sum of squares therefore gives the
                            // residual standard deviation, SEP, below.
                            sumBias += (val.Lab[i1] - val.Pre[i1] + bias) * (val.Lab[i1] - val.Pre[i1] + bias);
                            sumxy += (val.Lab[i1] - Mean) * (val.Pre[i1] - MeanPred);
                            sumnH += val.lnH[i1];
                            if (min2 > val.Lab[i1]) min2 = val.Lab[i1];
                            if (max2 < val.Lab[i1]) max2 = val.Lab[i1];
                            nn++;
                        }
                    }
                    else
                    {
                        y[nn] = b[i1];
                        x[nn] = a[i1];
                        sumdy2 += (b[i1] - Mean) * (b[i1] - Mean);
                        sumdx2 += (a[i1] - MeanPred) * (a[i1] - MeanPred);
                        sumBias += (b[i1] - a[i1] + bias) * (b[i1] - a[i1] + bias);
                        sumxy += (b[i1] - Mean) * (a[i1] - MeanPred);
                        sumnH += val.lnH[i1];
                        if (min2 > b[i1]) min2 = b[i1];
                        if (max2 < b[i1]) max2 = b[i1];
                        nn++;
                    }
            }
            // Ns and All both record the number of samples that entered the regression.
            val.Ns = nn;
            val.All = nn;
            try
            {
                // Four or more samples are needed; otherwise the method returns null, the same
                // result as when an exception is caught, so callers must handle null.
                if (nn > 3)
                {
                    OrdinaryLeastSquares ols = new OrdinaryLeastSquares();
                    // Learn takes inputs then outputs, so this fits reference (y) on prediction
                    // (x); Slope and Intercept describe that line.
                    SimpleLinearRegression sr = ols.Learn(x, y);
                    val.Mean = Mean;
                    // Example: squared residuals summing to 2.0 over 8 samples give RMSEP =
                    // sqrt(0.25) = 0.5.
                    val.RMSEP = (float)Math.Sqrt(sqsum / nn);
                    // sumD adds prediction minus reference, so the stored bias is the mean of
                    // reference minus prediction. A bias of 0.5 above is stored as -0.5.
                    val.bias = -1*bias;
                    val.SEP = (float)Math.Sqrt(sumBias / (nn - 1));
                    // This value of SE is overwritten after the outlier pass, which recomputes it
                    // from the fitted line.
                    val.SE = (float)Math.Sqrt((sumdy2 - sumxy * sumxy / sumdx2) / (nn - 2));
                    val.R2 = sr.CoefficientOfDetermination(x, y);
                    // RPD is the reference standard deviation divided by SEP; for example SDref
                    // 2.0 and SEP 0.5 give 4.0.
                    val.RPD = Math.Sqrt(sumdy2 / (nn - 1)) / val.SEP;
                    val.Slope = sr.Slope;
                    val.Intercept = sr.Intercept;
                    // Fits the reverse line, prediction on reference, for Slope2 and Intercept2.
                    SimpleLinearRegression sr2 = ols.Learn(y, x);
                    val.Slope2 = sr2.Slope;
                    val.Intercept2 = sr2.Intercept;
                    val.H = sumH / nn;
                    val.nH = sumnH / nn;
                    val.SDref = Math.Sqrt(sumdy2 / (nn - 1));
                    val.SDnirs = Math.Sqrt(sumdx2 / (nn - 1));
                    val.Min = min2;
                    val.Max = max2;
                    // check outliers
                    float SSQ2 = 0;
                    int NN2 = 0;
                    // Recomputes SE as the residual standard error about the fitted line Lab =
                    // Intercept + Slope × Pre, with NN2 - 2 degrees of freedom.
                    for (int ii = 0; ii < n; ii++)
                    {
                        if (Math.Abs(val.Lab[ii] - miss) > 0.0001)
                            if (group != null)
                            {
                                if (val.Ids[ii] == group)
                                {
                                    SSQ2 += (val.Lab[ii] - ((float)val.Intercept + (float)val.Slope * val.Pre[ii])) * (val.Lab[ii] - ((float)val.Intercept + (float)val.Slope * val.Pre[ii]));
                                    NN2++;
                                }
                            }
                            else
                            {
                                SSQ2 += (val.Lab[ii] - ((float)val.Intercept + (float)val.Slope * val.Pre[ii])) * (val.Lab[ii] - ((float)val.Intercept + (float)val.Slope * val.Pre[ii]));
                                NN2++;
                            }
                    }
                    val.SE = Math.Sqrt(SSQ2 / (NN2 - 2));
                    // Annotations must already hold Ns entries. A slot gets "t " when its absolute
                    // residual divided by SEP exceeds Tlimit; for example, residual 1.6 with SEP
                    // 0.5 gives 3.2, which exceeds a Tlimit of 3.
                    for (int i1 = 0; i1 < val.Ns; i1++)
                    {
                        val.Annotations[i1] = "";
                        if (Math.Abs(val.Lab[i1] - miss) > 0.001)
                            if (Math.Abs(val.Pre[i1] - val.Lab[i1]) / (float)val.SEP > Tlimit) val.Annotations[i1] += "t ";
                        // DisplayOutlier is a bit set. Bit 0 enables G, bit 1 enables N and bit 2
                        // enables T2. For example, 5 enables G and T2. The T2 test follows in the
                        // PLS branch, where lT2 and T2limit are computed.
                        if (defaults.ElementAt(0).DisplayOutlier % 2 >= 1)
                            if (val.lH[i1] > GHlimit) val.Annotations[i1] += "G ";
                        if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2)
                            if (val.lnH[i1] > NHlimit) val.Annotations[i1] += "N ";
                        }
                    // Test statistic sqrt(Ns) × |bias| / SEP, with Ns passed as the second
                    // argument. Example: Ns 16, bias 0.2 and SEP 0.4 give 4 × 0.2 / 0.4 = 2.0.
                    val.t_bias = new TTest(Math.Sqrt(val.Ns) * Math.Abs(val.bias) / val.SEP, val.Ns);
                    // The statistic measures how far the slope lies from 1, scaled by the
                    // reference spread and by SE squared.
                    val.t_Slope = new TTest(((double)val.Slope - 1) * Math.Sqrt(val.SDref * val.SDref * (val.Ns - 1)) / (val.SE * val.SE), val.Ns);
                    // The branch is chosen by the runtime type of model; the prediction object
                    // chosen earlier supplies TModel.
                    if (model is PLSModel)
                    {
                        PLSModel m = model as PLSModel;
                        if (pmdl != null)
                        {
                            val.TModel = pmdl.TModel;
                        }
                        else if (pmdl2 != null)
                        {
                            val.TModel = pmdl2.TModel[i];
                            val.Factors = factor + 1;
                        }
                            val.Model = new ValModel()
                            {
                                Name = m.Name,
                                Type = "PLS",
                                Created = m.Created,
                                Group = m.Group,
                                UID = m.UID,
                                Description = "",
                                Mn = m.Mn
                            };
                            Accord.Statistics.Testing.FTest tp;
                            // The F test is built with statistic 0 only to read its critical
                            // value. T2limit is that critical value times A(N² - 1) / (N(N - A)),
                            // with A factors and N calibration samples. For A = 5 and N = 50 the
                            // multiplier is 5 × 2499 / 2250 ≈ 5.55.
                            tp = new Accord.Statistics.Testing.FTest((double)0, m.Factor, m.Ns - m.Factor);
                            val.T2limit = tp.CriticalValue * m.Factor * (m.Ns * m.Ns - 1) / (m.Ns * (m.Ns - m.Factor));
                            // RMSECV is the reference error when it is positive; otherwise SEC is
                            // used. Example: bias 0.3 against an RMSECV of 0.6 gives ISIt_bias
                            // 0.5.
                            if (m.Rmsecv > 0)  // with cross-validation: RMSECV is given, chi tests
                                {
                                val.ISIt_bias = Math.Abs(val.bias / m.Rmsecv);
                                val.ISIchi_SEP = val.SEP / m.Rmsecv;
                                // The chi-square statistic is (Ns - 1) × SEP² divided by the
                                // squared reference error. Its degrees of freedom come from the
                                // calibration set: samples less factors less 1.
                                val.chi_SEP = new ChiSquareTest((val.Ns - 1) * val.SEP * val.SEP / (m.Rmsecv * m.Rmsecv), m.Ns - m.Factor - 1);
                                val.chi_SE = new ChiSquareTest((val.Ns - 2) * val.SE * val.SE / (m.Rmsecv * m.Rmsecv), m.Ns - m.Factor - 2);
                            }
                            else
                            {
                                val.ISIt_bias = Math.Abs(val.bias / m.Sec);
                                val.ISIchi_SEP = val.SEP / m.Sec;
                                val.chi_SEP = new ChiSquareTest((val.Ns - 1) * val.SEP * val.SEP / (m.Sec * m.Sec), m.Ns - m.Factor - 1);
                                val.chi_SE = new ChiSquareTest((val.Ns - 2) * val.SE * val.SE / (m.Sec * m.Sec), m.Ns - m.Factor - 2);
                            }
                            val.Selected = m.factors.ElementAt(0).Selected;
                            val.T2 = val.nH * m.Factor / val.Ns; // mean leverage of the validation samples
                            // Must follow the t and chi tests and the statistics above, because
                            // the remarks read their results.
                            Val_Set_Remarks(val, m.Min, m.Max);
                            for (int i1 = 0; i1 < val.Ns; i1++)
                            {
                                // A slot's T2 is its lH times the model's factor count and is
                                // flagged "T2 " above T2limit when bit 2 of DisplayOutlier is set.
                                val.lT2[i1] = val.lH[i1] * m.Factor;
                                if (defaults.ElementAt(0).DisplayOutlier % 8 >= 4)
                                    if (val.lT2[i1] > val.T2limit) val.Annotations[i1] += "T2 ";
                                if (pmdl != null)
                                {
                                    // Leverage is lH × A / (N - 1) + 1 / N. For example, lH 2, A 5
                                    // and N 51 give 10 / 50 + 1 / 51 ≈ 0.22.
                                    val.lL[i1] = val.lH[i1] * m.Factor / (pmdl.eqa_ns[i] - 1) + 1 / (float)pmdl.eqa_ns[i];
                                }
                                else if (pmdl2 != null)
                                {
                                    // "E" marks a prediction outside the model's calibration range
                                    // [Min, Max].
                                    if (val.Pre[i1] > m.Max || val.Pre[i1] < m.Min) val.Annotations[i1] += "E";
                                    val.lL[i1] = pmdl2.l_H[i1][i][factor] * factor / (pmdl2.eqa_ns[i] - 1) + 1 / (float)pmdl2.eqa_ns[i];
                                }
                            }
                    }
                    else if ((model as string) != null && (model as string).ToLower().EndsWith(".cal"))
                    {
                        PLSModel m = model as PLSModel;
                        if (pmdl != null)
                        {
                            val.TModel = pmdl.TModel;
                        }
                        else if (pmdl2 != null)
                        {
                            val.TModel = pmdl2.TModel[i];
                            val.Factors = factor + 1;
                        }
                            // The model here is only a .cal file path (matched
                            // case-insensitively), so the path becomes the name, and the creation
                            // time is the moment of validation. This branch sets no remarks, ISI
                            // ratios or range marks.
                            val.Model = new ValModel()
                            {
                                Name = model as string,
                                Type = "PLS",
                                Created = DateTime.Now,
                                Group = "from file",
                                UID = "",
                                Description = "",
                                Mn = ""
                            };
                        // The file gives no reference error: the chi tests take statistic 0, as
                        // for an MLR model without SEC (the significance level is set on them below).
                        val.chi_SEP = new ChiSquareTest(0, val.Ns - 1);
                        val.chi_SE = new ChiSquareTest(0, val.Ns - 2);
                    }
                    else if (model is MLRModel)
                    {
                        MLRModel m = model as MLRModel;
                        // This branch and the SVM, ANN and LOCAL branches read TModel from pmdl2,
                        // so mmdl must be a PredictionNew. Otherwise the exception is caught
                        // below, logged, and the method returns null.
                        val.TModel = pmdl2.TModel[i];
                        val.Model = new ValModel()
                        {
                            Name = m.Name,
                            Type = "MLR",
                            Created = m.Created,
                            Group = m.Group,
                            UID = m.UID,
                            Description = m.Description,
                            Mn =m.Mn
                        };
                        // Without a positive SEC, the ISI ratios are 0 and both chi tests take
                        // statistic 0.
                        if (m.Sec > 0)
                        {
                            val.ISIt_bias = Math.Abs(val.bias / m.Sec);
                            val.ISIchi_SEP = val.SEP / m.Sec;
                            val.chi_SEP = new ChiSquareTest((val.Ns - 1) * val.SEP * val.SEP / (m.Sec * m.Sec), m.Ns - m.Factor - 1);
                            val.chi_SE = new ChiSquareTest((val.Ns - 2) * val.SE * val.SE / (m.Sec * m.Sec), m.Ns - m.Factor - 2);
                        }
                        else
                        {
                            val.ISIt_bias = 0;
                            val.ISIchi_SEP = 0;
                            val.chi_SEP = new ChiSquareTest(0, val.Ns - 1);
                            val.chi_SE = new ChiSquareTest(0, val.Ns - 2);
                        }
                        Val_Set_Remarks(val, m.Min, m.Max);
                        for (int i1 = 0; i1 < val.Ns; i1++)
                        {
                            if (val.Pre[i1] > m.Max || val.Pre[i1] < m.Min) val.Annotations[i1] += "E";
                        }
                    }
                    else if (model is SVMModel)
                    {
                        SVMModel m = model as SVMModel;
                        val.TModel = pmdl2.TModel[i];
                        val.Model = new ValModel()
                        {
                            Name = m.Name,
                            Type = "SVM",
                            Created = m.Created,
                            Group = m.Group,
                            UID = m.UID,
                            Description = m.Description,
                            Mn = m.Mn
                        };
                        if (m.Sec > 0)
                        {
                            val.ISIt_bias = Math.Abs(val.bias / m.Sec);
                            val.ISIchi_SEP = val.SEP / m.Sec;
                            // Unlike PLS and MLR, the SVM degrees of freedom subtract no factor
                            // count, only 1 or 2 from the sample count.
                            val.chi_SEP = new ChiSquareTest((val.Ns - 1) * val.SEP * val.SEP / (m.Sec * m.Sec), m.Ns - 1);
                            val.chi_SE = new ChiSquareTest((val.Ns - 2) * val.SE * val.SE / (m.Sec * m.Sec), m.Ns - 2);
                        }
                        else
                        {
                            val.ISIt_bias = 0;
                            val.ISIchi_SEP = 0;
                            val.chi_SEP = new ChiSquareTest(0, val.Ns - 1);
                            val.chi_SE = new ChiSquareTest(0, val.Ns - 1);
                        }
                        Val_Set_Remarks(val, m.Min, m.Max);
                        for (int i1 = 0; i1 < val.Ns; i1++)
                        {
                            if (val.Pre[i1] > m.Max || val.Pre[i1] < m.Min) val.Annotations[i1] += "E";
                        }
                    }
                    else if (model is ANNModel)
                    {
                        ANNModel m = model as ANNModel;
                        val.TModel = pmdl2.TModel[i];
                        val.Model = new ValModel()
                        {
                            Name = m.Name,
                            Type = "ANN",
                            Created = m.Created,
                            Group = m.Group,
                            UID = m.UID,
                            Description = m.Description,
                            Mn = m.Mn
                        };
                        // ANN models use RMSECV as the reference error; if it is not positive, the
                        // ratios and statistics are set to 0.
                        if (m.Rmsecv > 0)
                        {
                            val.ISIt_bias = Math.Abs(val.bias / m.Rmsecv);
                            val.ISIchi_SEP = val.SEP / m.Rmsecv;
                            val.chi_SEP = new ChiSquareTest((val.Ns - 1) * val.SEP * val.SEP / (m.Rmsecv * m.Rmsecv), m.Ns - 1);
                            val.chi_SE = new ChiSquareTest((val.Ns - 2) * val.SE * val.SE / (m.Rmsecv * m.Rmsecv), m.Ns - 2);
                        }
                        else
                        {
                            val.ISIt_bias = 0;
                            val.ISIchi_SEP = 0;
                            val.chi_SEP = new ChiSquareTest(0, val.Ns - 1);
                            val.chi_SE = new ChiSquareTest(0, val.Ns - 2);
                        }
                        Val_Set_Remarks(val, m.Min, m.Max);
                        for (int i1 = 0; i1 < val.Ns; i1++)
                        {
                            if (val.Pre[i1] > m.Max || val.Pre[i1] < m.Min) val.Annotations[i1] += "E";
                        }
                    }
                    else if (model is LOCALModel)
                    {
                        LOCALModel m = model as LOCALModel;
                        val.TModel = pmdl2.TModel[i];
                        val.Model = new ValModel()
                        {
                            Name = m.Name,
                            Type = "LOCAL",
                            Created = m.Created,
                            Group = m.Group,
                            UID = m.UID,
                            Description = m.Description
                        };
                        // Position is the index of the last item in newValidations.
                        val.Position = newValidations.Count - 1;
                        // LOCAL models use Rmsep as the reference error, with no check for zero.
                        val.ISIt_bias = Math.Abs(val.bias / m.Rmsep);
                        val.ISIchi_SEP = val.SEP / m.Rmsep;
                        // Both chi tests take the calibration sample count less the stop factor
                        // less 1 as their degrees of freedom.
                        val.chi_SEP = new ChiSquareTest((val.Ns - 1) * val.SEP * val.SEP / (m.Rmsep * m.Rmsep), m.NoSamples - m.StopFactor - 1);
                        val.chi_SE = new ChiSquareTest((val.Ns - 2) * val.SE * val.SE / (m.Rmsep * m.Rmsep), m.NoSamples - m.StopFactor - 1);
                        Val_Set_Remarks(val, m.Min, m.Max);
                        for (int i1 = 0; i1 < val.Ns; i1++)
                        {
                            if (val.Pre[i1] > m.Max || val.Pre[i1] < m.Min) val.Annotations[i1] += "E";
                        }
                    }
                    // Applies the configured significance level to the three tests unless the
                    // predictions came from a plain float[][].
                    if (pmdl3 == null)
                    {
                        val.t_bias.Size = sig_level;
                        val.chi_SEP.Size = sig_level;
                        val.chi_SE.Size = sig_level;
                    }
                    return val;
                }
                else return null;
            }
            catch (Exception e)
            {
                // Logs the message with the stack trace; the caller sees null, as when too few
                // samples are counted.
                string errorString = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(errorString);
                return null;
            }
        }
        /// <summary>
        /// Adds one point to scores for each check passed, up to ten, and appends a line to Remarks
        /// for each one failed. Neither scores nor Remarks is reset here, so the results add to
        /// whatever the Validation already holds.
        /// </summary>
        private void Val_Set_Remarks(Validation val, double min, double max)
        {
            if (val.R2 > 0.9) val.scores++;
            else val.Remarks += "linearity: R² < 0.9\n";
            if (!val.chi_SEP.Significant) val.scores++;
            else val.Remarks += "precision: significant SEP \n";
            if (!val.t_bias.Significant) val.scores++;
            else val.Remarks += "accuracy: significant bias\n";
            if (!val.t_Slope.Significant) val.scores++;
            else val.Remarks += "significant slope\n";
            // Passes only when the validation reference range lies inside the model's [min, max].
            if (val.Max <= max && min <= val.Min) val.scores++;
            else val.Remarks += "extrapolation of model\n";
            // Passes when the prediction and reference standard deviations differ by less than
            // 30%; for example 1.2 against 1.0 gives 0.2.
            if (Math.Abs(val.SDnirs / val.SDref - 1) < 0.3) val.scores++;
            else val.Remarks += "SD of NIRS and reference values deviate\n";
            if (val.H <= 2) val.scores++;
            else val.Remarks += "representative calibration samples: average gH values > 2.0\n";
            // The maximum is taken over the whole lH array, not only its first Ns slots.
            if (MathNet.Numerics.Statistics.Statistics.Maximum(val.lH) <= 3) val.scores++;
            else val.Remarks += "representative calibration samples: maximal gH value > 3.0\n";
            // More than 30 samples earn two points; 11 to 30 earn one point plus the under-30
            // remark; 10 or fewer earn none.
            if (val.Ns > 10)
            {
                val.scores++;
                if (val.Ns > 30) val.scores++;
                else val.Remarks += "less than 30 validation samples\n";
            }
            else val.Remarks += "less than 10 validation samples\n";
        }

        /// <summary>
        /// Decrypts mkey with auth and splits it on '.'. Fields 0 and 1 bind the model to machine
        /// keys, field 2 is the expiry time in yyyyMMdd-HHmmss, field 3 the sample count and field
        /// 4 the mean. Returns 0 when all checks pass and -1 otherwise, with a message sent through
        /// OnError.
        /// </summary>
        int checkLicense(string Name, string mkey, int Ns, float Mean)
        {
            try
            {
                string[] t = Encryption.SimpleDecrypt(mkey, auth, auth, 0).Split('.');
                if (t.Length < 5)
                {
                    OnError("Model " + Name + ": invalid protection key");
                    return -1;
                }
                // prediction protection
                if (!((t[0] == "") && (t[1] == "")) && !SuperUser)
                {
                    // Machine binding is checked only when fields 0 and 1 are not both empty and
                    // the user is not SuperUser. A ';' in field 0 means several key pairs are
                    // allowed.
                    if (t[0].Contains(";"))
                    {
                        bool gen = false;
                        // Key and password lists are paired by index and compared, joined with
                        // '.', against key[0] and key[1]. A password list shorter than the key
                        // list throws and is reported as an invalid key.
                        string[] masterKEY = t[0].Split(';');
                        string[] masterPW = t[1].Split(';');
                        for (int i = 0; i < masterKEY.Length; i++)
                        {
                            if (key[0] + "." + key[1] == masterKEY[i] + "." + masterPW[i])
                            {
                                gen = true;
                            }
                        }
                        if (!gen)
                        {
                            OnError("Model " + Name + ": not licensed for this PC, get a valid model");
                            return -1;
                        }
                    }
                    else if ((t[0] != key[0]) || (t[1] != key[1]))
                    {
                        OnError("Model " + Name + ": not licensed for this PC, get a valid model");
                        return -1;
                    }
                }
                var currentTime = DateTime.Now;
                var dateTimeAsString = "yyyyMMdd-HHmmss";
                var culture = System.Globalization.CultureInfo.InvariantCulture;
                // ParseExact with the invariant culture needs the exact yyyyMMdd-HHmmss form; any
                // other form throws and ends in the catch.
                var BestBefore = DateTime.ParseExact(t[2], dateTimeAsString, culture);
                if (BestBefore < currentTime)
                {
                    OnError("Model " + Name + ": valid until " + t[2] + "\r\ntoday: " + String.Format("{0:yyyyMMdd-HHmmss}", currentTime));
                    return -1;
                }
                // The count must equal Ns exactly; text outside the Int16 range throws and is
                // reported as an invalid key.
                if (Int16.Parse(t[3]) != Ns)
                {
                    OnError("Model " + Name + ": invalid protection key");
                    return -1;
                }
                // float.Parse uses the current culture. The key's mean may differ from the model's
                // by at most 1.1: for example, 12.0 against 13.0 passes, but against 13.2 fails.
                if (Math.Abs(float.Parse(t[4]) - Mean) > 1.1)
                {
                    OnError("Model " + Name + ": invalid protection key");
                    return -1;
                }
            }
            catch
            {
                // Any exception from decryption or parsing is reported as an invalid key.
                OnError("Model " + Name + ": invalid protection key");
                return -1;
            }
            return 0;
        }
        #endregion
    }
}
