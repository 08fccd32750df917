/*
 * Builds the statistics for one PLS factor count and appends them as a PLSFactor to
 * NewPLSModel.factors. Coefficients and predictions come either from a fresh Accord SIMPLS fit
 * (mode 10) or from the precomputed plsh model. Both paths lead into the same code for
 * calibration, cross-validation and test-series errors, leverages, nearest-neighbour distances,
 * correlations and X residuals. Each call also writes its row of the shared cvdata table and
 * passes a tab-separated summary line to the window through the background worker. With a test
 * series and no cross-validation, the factor with the lowest RMSEP is selected. Calls for
 * different factors share the validation arrays, factors_choosen and the factor list, and each
 * waits until all lower factors are in the list before adding its own.
 */
using System;
using System.Linq;
using System.Threading;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Analysis;

namespace GarteTix;

public partial class MainWindow
{
    /// <summary>
    /// Pairs the value outl with the calibration pass it belongs to.
    /// </summary>
    private sealed class PLSOutlierPass
    {
        public int outl;
        public PLSCalibrationPass calibrationPass;
    }
    
    private sealed partial class PLSCalibrationPass
    {
        // Set once the mode 10 validation arrays have been centred in place.
        private bool validationCentred;

        /// <summary>
        /// factor is zero-based, so the model uses factor + 1 components. scores, loadings,
        /// weights, sssum and, when CVtype is not 0, CV_predictions and result[factor, 0] must
        /// already hold values for this factor; the method reads them and never fills them.
        /// </summary>
        internal void AddFactorStatistics(int factor)
        {
            // A stop requested before any work ends the call without adding a factor.
            if (samples.constituent.settings.worker.window.stopped)
            {
                samples.constituent.settings.worker.e.Result = samples.constituent.settings.worker.para;
                return;
            }
            var plsfactor = new PLSFactor();
            var coefficients = (double[,])null;
            var r2Cal = new double[1];
            var calPredictions = (double[][])null;
            var refPredictions = (double[][])null;
            var valPredictions = (double[][])null;
            // r2Val stays 0 and the validation fields stay unset when there is no test series.
            var r2Val = 0.0;
            var yMean = 0.0;
            // Mode 10 refits a SIMPLS model on every call instead of reading plsh.
            if (10 == samples.constituent.settings.mode)
            {
                var partialLeastSquaresAnalysis = new PartialLeastSquaresAnalysis(AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS)
                {
                    Algorithm = PartialLeastSquaresAlgorithm.SIMPLS
                };
                // The latent factor count is capped by eqa_nw, e.g. factorsused 12 with eqa_nw 8
                // gives 8 factors.
                partialLeastSquaresAnalysis.NumberOfLatentFactors = Math.Min(factorsused, samples.constituent.settings.eqa_nw);
                partialLeastSquaresAnalysis.Learn(inputs, outputs, null);
                // The regression uses only the first factor + 1 latent factors of the fitted
                // analysis.
                var multipleLinearRegression = partialLeastSquaresAnalysis.CreateRegression(factor + 1);
                coefficients = multipleLinearRegression.Coefficients;
                // The analysis centres its outputs, so their mean is kept for the intercept B0
                // computed further down.
                yMean = partialLeastSquaresAnalysis.Dependents.Means[0];
                r2Cal = multipleLinearRegression.CoefficientOfDetermination(inputs_orig, outputs_orig);
                calPredictions = multipleLinearRegression.Transform(inputs_orig);
                if (samples.constituent.settings.rserie != null)
                {
                    // Only the root mean square of these predictions is used, as Rep.
                    refPredictions = multipleLinearRegression.Transform(inputsr);
                }
                if (samples.constituent.settings.tserie != null && vCount > 0)
                {
                    // The validation arrays are centred in place once, by whichever factor gets
                    // here first. Factors may run at the same time, so the lock keeps the others
                    // from reading the arrays before they are centred or shifting them twice.
                    lock (inputsv)
                    {
                        if (!validationCentred)
                        {
                            for (var k = 0; k < inputsv.GetLength(0); k++)
                            {
                                for (var l = 0; l < inputsv[k].GetLength(0); l++)
                                {
                                    // Removing spec_mean and lab_mean puts the validation data on
                                    // the same centred scale as inputs_orig and outputs_orig. The
                                    // predictions and errors below then need no lab_mean.
                                    inputsv[k][l] -= spec_mean[l];
                                }
                                outputsv[k][0] -= lab_mean;
                            }
                            validationCentred = true;
                        }
                    }
                    valPredictions = multipleLinearRegression.Transform(inputsv);
                    r2Val = multipleLinearRegression.CoefficientOfDetermination(inputsv, outputsv)[0];
                }
            }
            else
            {
                // plsh contributes no dependent mean, so B0 rests on the offset and lab_mean
                // alone.
                yMean = 0.0;
                r2Cal = plsh.CoefficientOfDetermination(inputs_orig, outputs_orig, factor);
                calPredictions = plsh.Transform(inputs_orig, factor);
                // PLSSS is set only on this path.
                plsfactor.PLSSS = sssum[factor];
                // Row factor of plsh.bs is copied into a one-column matrix shaped like the Accord
                // coefficients, so the rest of the method treats both paths alike.
                coefficients = new double[samples.constituent.settings.eqa_nw, 1];
                for (var m = 0; m < samples.constituent.settings.eqa_nw; m++)
                {
                    coefficients[m, 0] = plsh.bs[factor, m];
                }
                if (samples.constituent.settings.rserie != null)
                {
                    refPredictions = plsh.Transform(inputsr, factor);
                }
                if (samples.constituent.settings.tserie != null && vCount > 0)
                {
                    valPredictions = plsh.Transform(inputsv, factor);
                    r2Val = plsh.CoefficientOfDetermination(inputsv, outputsv, factor)[0];
                }
            }
            plsfactor.Selected = false;
            plsfactor.Fac = factor + 1;
            var rep = 0.0;
            if (samples.constituent.settings.rserie != null)
            {
                for (var n = 0; n < inputsr.GetLength(0); n++)
                {
                    // This sums the predictions themselves, not prediction errors. For example,
                    // predictions 1 and -1 give sqrt((1 + 1) / 2) = 1.
                    rep += refPredictions[n][0] * refPredictions[n][0];
                }
                rep = Math.Sqrt(rep / inputsr.GetLength(0));
            }
            if (samples.constituent.settings.tserie != null && vCount > 0)
            {
                var bias = 0.0;
                for (var v = 0; v < inputsv.GetLength(0); v++)
                {
                    // bias is the mean of lab minus predicted value over the test series.
                    bias += outputsv[v][0] - valPredictions[v][0];
                }
                // Accord's SquareLoss of the predictions against the lab values is used here as
                // the mean squared error.
                var msep = new SquareLoss(outputsv).Loss(valPredictions);
                bias /= vCount;
                plsfactor.R2v = (float)r2Val;
                plsfactor.Rmsep = (float)Math.Sqrt(msep);
                if (vCount > 1)
                {
                    // SEP removes the squared bias from MSEP and rescales by n / (n − 1). For
                    // example, msep 0.05, bias 0.1 and n 5 give sqrt(0.04 · 5 / 4) ≈ 0.224. With a
                    // single validation sample, Sep stays unset.
                    plsfactor.Sep = (float)Math.Sqrt((msep - bias * bias) * vCount / (vCount - 1));
                }
            }
            // With a test series and no cross-validation, selection is left to the RMSEP
            // comparison at the end.
            if (factor == factors_choosen && (samples.constituent.settings.CVtype != 0 || samples.constituent.settings.tserie == null))
            {
                plsfactor.Selected = true;
            }
            var msec = new SquareLoss(outputs_orig).Loss(calPredictions);
            var residuals = new double[outputs_orig.GetLength(0)];
            for (var r = 0; r < outputs_orig.GetLength(0); r++)
            {
                // residuals is filled but not read further on.
                residuals[r] = outputs_orig[r][0] - calPredictions[r][0];
            }
            var offset = 0.0;
            for (var w = 0; w < samples.constituent.settings.eqa_nw; w++)
            {
                // offset is the mean spectrum times the coefficients, used to move the intercept
                // back to uncentred spectra.
                offset += spec_mean[w] * coefficients[w, 0];
            }
            var factorWeights = weights[factor];
            plsfactor.Fac = factor + 1;
            // SEC scales MSEC by n / (n − factor − 2), one degree of freedom per component plus
            // the intercept. For example, n 50 and factor 2 use 50 / 45. The sample count must
            // exceed factor + 2 for a finite value.
            plsfactor.Sec = (float)Math.Sqrt(msec * inputs_orig.GetLength(0) / (inputs_orig.GetLength(0) - factor - 2));
            plsfactor.Rep = (float)rep;
            // R2c = max(0, 1 − (SEC / sd)²). For example, SEC 0.5 and sd 2 give 1 − 0.0625 =
            // 0.9375.
            plsfactor.R2c = (float)Math.Max(0.0, 1.0 - plsfactor.Sec / (float)sd * plsfactor.Sec / (float)sd);
            if (samples.constituent.settings.CVtype != 0)
            {
                var cvSquareSum = 0.0;
                for (var s = 0; s < inputs_orig.GetLength(0); s++)
                {
                    // outputs_orig is centred, so lab_mean is added back to compare it with the
                    // uncentred cross-validation predictions.
                    cvSquareSum += (outputs_orig[s][0] + lab_mean - samples.constituent.settings.CV_predictions[s, factor]) * (outputs_orig[s][0] + lab_mean - samples.constituent.settings.CV_predictions[s, factor]);
                }
                result[factor, 1] = Math.Sqrt(msec * inputs_orig.GetLength(0) / (inputs_orig.GetLength(0) - factor - 2));
                result[factor, 2] = r2Cal[0];
                plsfactor.Rmsecv = (float)Math.Sqrt(cvSquareSum / inputs_orig.GetLength(0));
                // RPD, RER and R2 all divide by result[factor, 0], which this method reads but
                // does not write. For example, sd 2 with 0.4 there gives RPD 5, and a lab range of
                // 10 gives RER 25.
                plsfactor.Rpd = (float)(sd / result[factor, 0]);
                plsfactor.Rer = (float)((samples.max - samples.min) / result[factor, 0]);
                plsfactor.R2 = (float)Math.Max(0.0, 1.0 - result[factor, 0] / (float)sd * result[factor, 0] / (float)sd);
            }
            plsfactor.Weights = factorWeights;
            plsfactor.Loadings = loadings[factor];
            plsfactor.Weights = weights[factor];
            var factorScores = new double[inputs_orig.GetLength(0)];
            for (var s = 0; s < inputs_orig.GetLength(0); s++)
            {
                // Column factor of scores holds this factor's score for each sample.
                factorScores[s] = scores[s][factor];
            }
            plsfactor.Scores = factorScores;
            var bCoefficients = new float[samples.constituent.settings.eqa_nw];
            for (var w = 0; w < samples.constituent.settings.eqa_nw; w++)
            {
                bCoefficients[w] = (float)coefficients[w, 0];
            }
            plsfactor.B = bCoefficients;
            // The intercept turns the centred model into one for raw spectra. For example, yMean
            // 0, offset 3 and lab_mean 10 give B0 = 7.
            plsfactor.B0 = (float)(yMean - offset + lab_mean);
            // With several groups, each group's coefficient vector from Bs is stored. Sdb is the
            // root mean square deviation of those coefficients from their per-column means, taken
            // over eqa_nw × groups values and rounded to 3 decimals.
            if (groups > 1)
            {
                for (var g = 0; g < groups; g++)
                {
                    var plsfactorBs = new PLSFactorBs();
                    for (var w = 0; w < samples.constituent.settings.eqa_nw; w++)
                    {
                        plsfactorBs.B[w] = (float)Bs[g, factor, w];
                    }
                    plsfactor.bs.Add(plsfactorBs);
                }
                var meanB = new float[samples.constituent.settings.eqa_nw];
                for (var g = 0; g < groups; g++)
                {
                    for (var w = 0; w < samples.constituent.settings.eqa_nw; w++)
                    {
                        meanB[w] += (float)Bs[g, factor, w];
                    }
                }
                for (var w = 0; w < samples.constituent.settings.eqa_nw; w++)
                {
                    meanB[w] /= groups;
                }
                var sdb = 0f;
                for (var g = 0; g < groups; g++)
                {
                    for (var w = 0; w < samples.constituent.settings.eqa_nw; w++)
                    {
                        sdb += ((float)Bs[g, factor, w] - meanB[w]) * ((float)Bs[g, factor, w] - meanB[w]);
                    }
                }
                sdb = (float)Math.Sqrt(sdb / (samples.constituent.settings.eqa_nw * groups));
                plsfactor.Sdb = (float)Math.Round(sdb, 3);
            }
            var nhSum = 0.0;
            var hSum = 0.0;
            for (var s = 0; s < inputs_orig.GetLength(0); s++)
            {
                var h = 0.0;
                for (var f = 0; f < factor + 1; f++)
                {
                    // h sums the squared scores over the first factor + 1 components, each divided
                    // by that component's sssum. T2 stores this sum, and Hvalue stores it per
                    // component.
                    h += scores[s][f] * scores[s][f] / sssum[f];
                }
                var pcasample = new PCASample
                {
                    Name = NewPLSModel.samples.ElementAt(s).Name,
                    Id = NewPLSModel.samples.ElementAt(s).Id,
                    DateTime = NewPLSModel.samples.ElementAt(s).DateTime,
                    Labs = NewPLSModel.samples.ElementAt(s).Labs,
                    Constituents = NewPLSModel.samples.ElementAt(s).Constituents,
                    Position = NewPLSModel.samples.ElementAt(s).Position,
                    origPosition = NewPLSModel.samples.ElementAt(s).origPosition
                };
                if (samples.constituent.settings.CVtype != 0)
                {
                    pcasample.CV_Pre = samples.constituent.settings.CV_predictions[s, factor];
                }
                pcasample.Pre = calPredictions[s][0] + lab_mean;
                pcasample.Lab = outputs_orig[s][0] + lab_mean;
                pcasample.Hvalue = h / (factor + 1);
                pcasample.T2 = h;
                // L = h / (n − 1) + 1 / n. For example, h 2 and n 21 give 0.1 + 0.048 ≈ 0.148.
                pcasample.L = h / (inputs_orig.GetLength(0) - 1) + 1f / inputs_orig.GetLength(0);
                hSum += h / (factor + 1);
                // Neighbour distances are computed only at verbosity below 3 when DisplayOutlier %
                // 4 is at least 2. For example, 6 gives 2 and is computed, while 5 gives 1 and is
                // skipped. When skipped, nHvalue stays unset and Mean_nH comes out 0.
                if (samples.constituent.settings.verbosity < 3 && samples.constituent.settings.worker.window.defaults.ElementAt(0).DisplayOutlier % 4 >= 2)
                {
                    // 100000 acts as the starting bound. The sample's own distance of 0 is skipped
                    // by the o != s test, and every call costs n² × (factor + 1) steps.
                    var minDistance = 100000.0;
                    for (var o = 0; o < inputs_orig.GetLength(0); o++)
                    {
                        h = 0.0;
                        for (var f = 0; f < factor + 1; f++)
                        {
                            h += (scores[s][f] - scores[o][f]) * (scores[s][f] - scores[o][f]) / sssum[f];
                        }
                        h /= factor + 1;
                        if (o != s && h < minDistance)
                        {
                            minDistance = h;
                        }
                    }
                    pcasample.nHvalue = minDistance;
                    nhSum += minDistance;
                }
                plsfactor.samples.Add(pcasample);
            }
            hSum = Math.Sqrt(hSum / inputs_orig.GetLength(0));
            // Mean_nH is the root mean square of the nearest-neighbour distances.
            plsfactor.Mean_nH = Math.Sqrt(nhSum / inputs_orig.GetLength(0));
            // Each column of the centred inputs is correlated with this factor's scores using the
            // window's Correlation1.
            for (var w = 0; w < inputs[0].Length; w++)
            {
                var column = new double[inputs_orig.GetLength(0)];
                for (var s = 0; s < inputs_orig.GetLength(0); s++)
                {
                    column[s] = inputs[s][w];
                }
                plsfactor.CorrelNw[w] = samples.constituent.settings.worker.window.Correlation1(factorScores, column);
            }
            // For each constituent, scores are paired with lab values, skipping values within
            // 0.001 of window.miss. This indexes factorScores by cvsamples position, so cvsamples
            // must be in the same order as the rows of inputs_orig.
            for (var c = 0; c < samples.constituent.settings.worker.window.spc.nc; c++)
            {
                var count = 0;
                for (var s = 0; s < cvsamples.Count; s++)
                {
                    if (Math.Abs(cvsamples[s].Lab[c] - samples.constituent.settings.worker.window.miss) > 0.001)
                    {
                        count++;
                    }
                }
                var labPairs = new double[2][];
                labPairs[0] = new double[count];
                labPairs[1] = new double[count];
                count = 0;
                for (var s = 0; s < cvsamples.Count; s++)
                {
                    if (Math.Abs(cvsamples[s].Lab[c] - samples.constituent.settings.worker.window.miss) > 0.001)
                    {
                        labPairs[0][count] = factorScores[s];
                        labPairs[1][count] = cvsamples[s].Lab[c];
                        count++;
                    }
                }
                // With fewer than two pairs, CorrelLab[c] is left as it was.
                if (count > 1)
                {
                    plsfactor.CorrelLab[c] = samples.constituent.settings.worker.window.Correlation1(labPairs[0], labPairs[1]);
                }
            }
            // cvdata rows are offset by one, so factor 0 fills row 1. Columns 0 to 7 hold the
            // factor count, the selection mark, SEC, RMSECV, R2, Mean_nH, RMSEP and R2v.
            cvdata[factor + 1, 0] = (factor + 1).ToString() ?? "";
            cvdata[factor + 1, 2] = plsfactor.Sec.ToString("N" + samples.constituent.settings.worker.window.defaults[0].DecimalsResults) ?? "";
            cvdata[factor + 1, 3] = plsfactor.Rmsecv.ToString("N" + samples.constituent.settings.worker.window.defaults[0].DecimalsResults) ?? "";
            cvdata[factor + 1, 4] = plsfactor.R2.ToString("N4") ?? "";
            cvdata[factor + 1, 5] = plsfactor.Mean_nH.ToString("0.##") ?? "";
            if (samples.constituent.settings.tserie != null && vCount > 0)
            {
                cvdata[factor + 1, 6] = plsfactor.Rmsep.ToString("N" + samples.constituent.settings.worker.window.defaults[0].DecimalsResults) ?? "";
                cvdata[factor + 1, 7] = plsfactor.R2v.ToString("N4") ?? "";
            }
            // The mark reflects factors_choosen as it stands now; the RMSEP selection further down
            // does not write to cvdata.
            if (factors_choosen == factor)
            {
                cvdata[factor + 1, 1] = "x";
            }
            // Each spectrum is rebuilt from the first factor + 1 scores and loadings, and its
            // squared residual is stored as Ex.
            var reconstructed = new double[inputs_orig.Length][];
            var residualSum = 0.0;
            for (var s = 0; s < inputs_orig.Length; s++)
            {
                reconstructed[s] = new double[inputs_orig[0].Length];
                for (var w = 0; w < inputs_orig[0].Length; w++)
                {
                    reconstructed[s][w] = 0.0;
                }
                for (var w = 0; w < inputs_orig[0].Length; w++)
                {
                    for (var f = 0; f < factor + 1; f++)
                    {
                        reconstructed[s][w] += scores[s][f] * loadings[f][w];
                    }
                }
                var sampleResidual = 0.0;
                for (var w = 0; w < inputs_orig[0].Length; w++)
                {
                    sampleResidual += (inputs_orig[s][w] - reconstructed[s][w]) * (inputs_orig[s][w] - reconstructed[s][w]);
                }
                plsfactor.samples[s].Ex = sampleResidual;
                residualSum += sampleResidual;
            }
            // RMSEPX divides by n × (columns − factor − 1). For example, 100 columns and factor 4
            // use n × 95. When no degrees of freedom remain, RMSEPX is set to −1.
            if (inputs_orig[0].Length - (factor + 1) > 0)
            {
                plsfactor.RMSEPX = (float)Math.Sqrt(residualSum / (inputs_orig.Length * (inputs_orig[0].Length - (factor + 1))));
            }
            else
            {
                plsfactor.RMSEPX = -1f;
            }
            // The tab-separated summary shows SEC and RMSEP with R2v when there is a test series,
            // SEC and R2c when there is no cross-validation, and otherwise SEC, RMSECV and R2.
            var summaryLine = "";
            if (samples.constituent.settings.tserie != null && vCount > 0)
            {
                summaryLine = summaryLine + samples.constituent.settings.worker.window.spc.const_name[samples.constituent.ii] + "\tfinal \tfinal \t" + (factor + 1) + "\t" + samples.allsamples + " \t" + Math.Round(plsfactor.Sec, MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults) + " \t" + Math.Round(plsfactor.Rmsep, MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults) + " \t" + Math.Round(plsfactor.R2v, 3).ToString("N3");
            }
            else if (samples.constituent.settings.CVtype == 0)
            {
                summaryLine = summaryLine + samples.constituent.settings.worker.window.spc.const_name[samples.constituent.ii] + "\tfinal \tfinal \t" + (factor + 1) + "\t" + samples.allsamples + " \t" + Math.Round(plsfactor.Sec, MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults) + "\t \t" + Math.Round(plsfactor.R2c, 3).ToString("N3");
            }
            else
            {
                summaryLine = summaryLine + samples.constituent.settings.worker.window.spc.const_name[samples.constituent.ii] + "\tfinal \tfinal \t" + (factor + 1) + "\t" + samples.allsamples + "\t" + Math.Round(plsfactor.Sec, MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults) + " \t" + Math.Round(plsfactor.Rmsecv, MainWindow.project.defaults[0].DecimalsResults).ToString("N" + MainWindow.project.defaults[0].DecimalsResults) + " \t" + Math.Round(plsfactor.R2, 3).ToString("N3");
            }
            // This blocks until every earlier factor has been added, so the list stays in factor
            // order and the RMSEP comparison below sees all earlier factors. A stopped run adds no
            // more factors, so this factor then returns like the stop check above.
            if (factor != 0)
            {
                while (NewPLSModel.factors.Count < factor)
                {
                    if (samples.constituent.settings.worker.window.stopped)
                    {
                        samples.constituent.settings.worker.e.Result = samples.constituent.settings.worker.para;
                        return;
                    }
                    Thread.Sleep(100);
                }
            }
            // Because this comes after the wait loop, summary lines reach the window in factor
            // order.
            samples.constituent.settings.worker.window.woutput = summaryLine;
            if (samples.constituent.settings.verbosity < 2)
            {
                // At verbosity below 2, the method reports progress and polls every 30 ms until
                // window.wait is cleared elsewhere, since this method never clears it.
                samples.constituent.settings.worker.window.wait = true;
                ((System.ComponentModel.BackgroundWorker)samples.constituent.settings.worker.sender).ReportProgress(0, 0);
                while (samples.constituent.settings.worker.window.wait)
                {
                    Thread.Sleep(30);
                }
            }
            // Factor 0 is selected at first. A later factor takes the selection when its RMSEP is
            // not above any earlier one, so ties go to the higher factor. For example, RMSEPs 0.5,
            // 0.4 and 0.4 select the third.
            if (samples.constituent.settings.tserie != null && vCount > 0 && samples.constituent.settings.CVtype == 0)
            {
                if (factor == 0)
                {
                    plsfactor.Selected = true;
                    factors_choosen = 0;
                }
                else
                {
                    var lowest = true;
                    for (var f = 0; f < NewPLSModel.factors.Count; f++)
                    {
                        if (plsfactor.Rmsep > NewPLSModel.factors[f].Rmsep)
                        {
                            lowest = false;
                        }
                    }
                    if (lowest)
                    {
                        plsfactor.Selected = true;
                        for (var f = 0; f < NewPLSModel.factors.Count; f++)
                        {
                            NewPLSModel.factors[f].Selected = false;
                        }
                        factors_choosen = plsfactor.Fac - 1;
                        NewPLSModel.Factor = factors_choosen + 1;
                    }
                }
            }
            // Adding last releases the next factor's wait. For example, factor 3 proceeds once
            // factors 0 to 2 are in the list.
            NewPLSModel.factors.Add(plsfactor);
        }
    }
}
