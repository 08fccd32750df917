/*
 * Runs one cross-validation group of a PLS calibration on a BackgroundWorker thread. Training and
 * validation rows come from getCVGroups and are mean-centred with the training means. Scaled
 * repeatability rows are optionally appended to the training set. The model is fitted with
 * Accord's SIMPLS (modes 10 and 11) or with PLShome, and the validation error for each factor
 * count is stored in column k of wresults. A factor count is then chosen, possibly lowered by a
 * stop rule. For that count, leverage and nearest-neighbour distances of the validation samples
 * are computed and written to cvsamples, cvdata and CV_list. Progress text passes through woutput:
 * the worker sets wait, reports progress and sleeps until the progress handler clears wait.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Analysis;
using Accord.Statistics.Models.Regression.Linear;
using MahApps.Metro.Controls;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// numb is the group index k. Results go into column k of wresults and into group slot k of
        /// Bs. sender must be the BackgroundWorker, because progress is reported through it.
        /// </summary>
        private void pls_cv_group(int numb, object sender, DoWorkEventArgs e)
        {
            int k = numb;
            // results refers to the same array as wresults, so each write below already updates
            // the shared matrix.
            double[,] results = wresults;
            int count2 = 0;
            int count3 = 0;
            llist = new List<string[]>();

            double[][] inputs2 = null;
            double[][] outputs2 = null;
            double[][] inputs3 = null;
            double[][] outputs3 = null;
            double[][] deflated = null;
            int[] pos2 = null;
            int[] pos3 = null;

            // training (3) and validation (2) rows of this cross validation group
            CVGroups cvg = getCVGroups(cvsamples, CVtype, eqa_nw, groups, k, para.CVcat);
            inputs2 = cvg.inputs2;
            inputs3 = cvg.inputs3;
            // Clone on a jagged array copies only the row references, so this deflated still
            // shares rows with inputs3. It is replaced by a row-by-row copy after centring.
            deflated = cvg.inputs3.Clone() as double[][];
            outputs2 = cvg.outputs2;
            outputs3 = cvg.outputs3;
            pos2 = cvg.pos2;
            pos3 = cvg.pos3;
            count2 = cvg.count2;
            count3 = cvg.count3;

            // With a single group, the validation rows also serve as the training set, so the
            // per-factor errors come from the data the model was fitted on.
            if (groups == 1)
            {
                inputs3 = inputs2.Clone() as double[][];
                deflated = inputs2.Clone() as double[][];
                outputs3 = outputs2.Clone() as double[][];
                pos3 = pos2.Clone() as int[];
                count3 = count2;
            }

            // If either set is empty, nothing is fitted and neither wresults nor the samples
            // receive values for this group.
            if (count2 > 0 && count3 > 0)
            {
                double[] spec_mean3 = null;
                double lab_mean3 = 0d;
                // The first call centres the training rows and returns their spectrum and lab
                // means. The second call centres the validation rows with those training means.
                // With one group the second call is skipped, so inputs2 takes the centred training
                // rows, which here are the validation rows.
                CVGroups centered = meanCenter(inputs3, outputs3, spec_mean3, lab_mean3, eqa_nw);
                inputs3 = centered.inputs3;
                outputs3 = centered.outputs3;
                // Each row is copied, so the in-place deflation further down leaves inputs3
                // unchanged.
                deflated = Array.ConvertAll(centered.inputs3, r => (double[])r.Clone());
                spec_mean3 = centered.spec_mean3;
                lab_mean3 = centered.lab_mean3;
                if (!(groups == 1)) centered = meanCenter(inputs2, outputs2, spec_mean3, lab_mean3, eqa_nw);
                inputs2 = centered.inputs3;
                outputs2 = centered.outputs3;

                // append the weighted repeatability series to the training set
                if (rserie != null)
                {
                    // The combined arrays hold the training rows first and the repeatability rows
                    // after them. Only the spectra of the repeatability rows are scaled, by
                    // PLSRfactor * sqrt((n3 - 11) / (nr - 1)): with 51 training rows and 11
                    // repeatability rows the factor is 2 * PLSRfactor. deflated is not extended,
                    // so training scores later cover only the original training rows.
                    double[][] inputs_r = new double[inputsr.GetLength(0) + inputs3.GetLength(0)][];
                    double[][] outputs_r = new double[inputsr.GetLength(0) + inputs3.GetLength(0)][];
                    for (int row = 0; row < inputs3.GetLength(0); row++)
                    {
                        inputs_r[row] = new double[eqa_nw];
                        outputs_r[row] = new double[1];
                        for (int w = 0; w < eqa_nw; w++)
                            inputs_r[row][w] = inputs3[row][w];
                        outputs_r[row][0] = outputs3[row][0];
                    }
                    for (int row = 0; row < inputsr.GetLength(0); row++)
                    {
                        inputs_r[row + inputs3.GetLength(0)] = new double[eqa_nw];
                        outputs_r[row + inputs3.GetLength(0)] = new double[1];
                        for (int w = 0; w < eqa_nw; w++)
                            inputs_r[row + inputs3.GetLength(0)][w] = inputsr[row][w] * PLSRfactor * Math.Sqrt((float)(inputs3.GetLength(0) - 10 - 1) / (float)(inputsr.GetLength(0) - 1));
                        outputs_r[row + inputs3.GetLength(0)][0] = outputsr[row][0];
                    }
                    inputs3 = inputs_r;
                    outputs3 = outputs_r;
                }

                double[][] predicted = null;
                int factor_opt = 0;
                string cvtext = "";
                // Accord's analysis is set up with column centring and the SIMPLS algorithm. It is
                // used only in modes 10 and 11.
                PartialLeastSquaresAnalysis pls = new PartialLeastSquaresAnalysis(AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS) { Method = AnalysisMethod.Center, Algorithm = PartialLeastSquaresAlgorithm.SIMPLS };
                // The number of latent factors cannot exceed the number of spectral columns
                // eqa_nw.
                factorsused = Math.Min(factorsused, eqa_nw);
                pls.NumberOfLatentFactors = factorsused;
                PLShome plsh0 = null;
                string message1 = "";

                // In scripted runs, header lines are sent one at a time. Each is placed in
                // woutput, wait is set, and the thread sleeps until the progress handler clears
                // wait, so lines cannot overwrite each other before they are shown.
                if (para.scripted)
                {
                    message1 = "\tScatt\tDer\tSegment\tGap\t \t\n";
                    woutput = message1;
                    wait = true;
                    (sender as BackgroundWorker).ReportProgress(0, 0);
                    while (wait) Thread.Sleep(30);

                    message1 = "Math treatment\t" + para.scatt.ToString() + "\t" + para.der0.ToString() + "\t" + para.der1.ToString() + "\t" + para.der2.ToString() + "\t \t\n";
                    woutput = message1;
                    wait = true;
                    (sender as BackgroundWorker).ReportProgress(0, 0);
                    while (wait) Thread.Sleep(30);

                    // The line for the second math treatment is added only when scatt2 or d2er is
                    // positive.
                    if (para.scatt2 > 0 || para.d2er > 0)
                    {
                        message1 = "2nd math treat.\t" + para.scatt2.ToString() + "\t" + para.d2er0.ToString() + "\t" + para.d2er1.ToString() + "\t" + para.d2er2.ToString() + "\t \t\n";
                        woutput = message1;
                        wait = true;
                        (sender as BackgroundWorker).ReportProgress(0, 0);
                        while (wait) Thread.Sleep(30);
                    }

                    message1 = "\t\t\t\t\t \t\n";
                    woutput = message1;
                    wait = true;
                    (sender as BackgroundWorker).ReportProgress(0, 0);
                    while (wait) Thread.Sleep(30);
                }

                if (mode == 10 || mode == 11)
                {
                    // The model is learned once. CreateRegression(f + 1) then gives the regression
                    // truncated to f + 1 factors, so every factor count is scored from a single
                    // fit.
                    pls.Learn(inputs3, outputs3, null);
                    for (int f = 0; f < factorsused; f++)
                    {
                        MultivariateLinearRegression regression = pls.CreateRegression(f + 1);
                        double[][] prediction = regression.Transform(inputs2);
                        double loss = new SquareLoss(outputs2).Loss(prediction);
                        double[] r2 = regression.CoefficientOfDetermination(inputs2, outputs2, null);
                        for (int w = 0; w < eqa_nw; w++)
                            Bs[k, f, w] = regression.Coefficients[w, 0];
                        // The square root of the square loss on the validation rows is this
                        // group's error for f + 1 factors, and it drives the choice of factor
                        // count below.
                        results[f, k] = Math.Sqrt(loss);

                        // Predictions are matched to samples through Position, and lab_mean3 is
                        // added back to undo the centring of the outputs.
                        for (int row = 0; row < inputs2.GetLength(0); row++)
                            for (int sample = 0; sample < cvsamples.Count; sample++)
                                if (cvsamples[sample].Position == pos2[row])
                                    CV_predictions[sample, f] = prediction[row][0] + lab_mean3;

                        int decimals = project.defaults[0].DecimalsResults;
                        // SEC is the same loss measure applied to the training rows, including any
                        // repeatability rows.
                        string sec = Math.Round(Math.Sqrt(new SquareLoss(outputs3).Loss(regression.Transform(inputs3))), decimals).ToString("N" + decimals);
                        string secv = Math.Round(Math.Sqrt(loss), decimals).ToString("N" + decimals);
                        // Messages read n/N during outlier passes and "final" once outl reaches
                        // OutlierPasses.
                        string pass = outl < OutlierPasses ? "\t" + (outl + 1) + "/" + OutlierPasses + " \t" : "\tfinal \t";
                        message1 = spc.const_name[ii] + pass + (k + 1) + "/" + groups + "\t" + (f + 1) + "\t" + count2 + " \t" + sec + "\t" + secv + " \t" + Math.Round(r2[0], 3).ToString("N3");

                        woutput = message1;
                        // With para.bvs set, the message is left in woutput but not reported, and
                        // nothing waits.
                        if (!para.bvs)
                        {
                            wait = true;
                            (sender as BackgroundWorker).ReportProgress(0, 0);
                            while (wait) Thread.Sleep(50);
                        }
                    }
                }
                else
                {
                    factorsused = Math.Min(factorsused, eqa_nw);
                    // PLShome is fitted on the training set with the factor cap and the mode.
                    // factors_choosen is then clamped to factorsused - 1 so it stays a valid
                    // factor index.
                    plsh0 = new PLShome(inputs3, outputs3, Math.Min(factorsused, eqa_nw), mode);
                    if (!(factors_choosen < factorsused)) factors_choosen = factorsused - 1;

                    // At verbosity 0 the factor counts are scored one after another on this
                    // thread. Otherwise pls_cv_factor scores them in parallel, using at most one
                    // thread fewer than the processor count and never fewer than one.
                    if (verbosity == 0)
                    {
                        for (int vv = 0; vv < factorsused; vv++)
                        {
                            double[][] prediction = plsh0.Transform(inputs2, vv);
                            double loss = new SquareLoss(outputs2).Loss(prediction);
                            double[] r2 = plsh0.CoefficientOfDetermination(inputs2, outputs2, vv);
                            for (int w = 0; w < eqa_nw; w++)
                                Bs[k, vv, w] = plsh0.bs[vv, w];
                            results[vv, k] = Math.Sqrt(loss);

                            // The inner search stops at the first row whose Position matches the
                            // sample.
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

                            int decimals = project.defaults[0].DecimalsResults;
                            string sec = Math.Round(Math.Sqrt(new SquareLoss(outputs3).Loss(plsh0.Transform(inputs3, vv))), decimals).ToString("N" + decimals);
                            string secv = Math.Round(Math.Sqrt(loss), decimals).ToString("N" + decimals);
                            if (outl < OutlierPasses)
                                message1 = spc.const_name[ii] + "\t" + (outl + 1) + "/" + OutlierPasses + " \t" + (k + 1) + "/" + groups + "\t" + (vv + 1) + "\t" + count2 + " \t" + sec + "\t" + secv + " \t" + Math.Round(r2[0], decimals).ToString("N3");
                            else
                                message1 = spc.const_name[ii] + "\tfinal \t" + (k + 1) + "/" + groups + "\t" + (vv + 1) + "\t" + count2 + " \t" + sec + "\t" + secv + " \t" + Math.Round(r2[0], 3).ToString("N3");

                            woutput = message1;
                            if (!para.bvs)
                            {
                                wait = true;
                                (sender as BackgroundWorker).ReportProgress(0, 0);
                                while (wait) Thread.Sleep(50);
                            }
                        }
                    }
                    else
                    {
                        ParallelOptions options = new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };
                        int counterturns = 0;
                        Parallel.For(0, factorsused, options, vv => pls_cv_factor(vv, k, count2, inputs2, outputs2, inputs3, outputs3, pos2, lab_mean3, plsh0, sender, ref counterturns));
                    }
                }

                // This assignment has no further effect on contents, because results and wresults
                // already refer to the same array.
                wresults = results;
                // A progress report with -1 is sent without setting wait, so the worker does not
                // pause here.
                if (verbosity < 1 && !para.bvs) (sender as BackgroundWorker).ReportProgress(-1, -1);

                // When stopped is set, para becomes the worker result and the factor choice,
                // distances and sample updates are skipped.
                if (stopped)
                {
                    e.Result = para;
                }
                else
                {
                    // The starting value 1e+06 means any error below it wins. If no error is
                    // lower, factor_opt stays at index 0.
                    double best = 1e+06;
                    int best_factor = 0;
                    for (int f = 0; f < factorsused; f++)
                    {
                        if (results[f, k] < best)
                        {
                            best = results[f, k];
                            best_factor = f;
                            factor_opt = f;
                        }
                    }

                    // stop rules: go back while the error ratio of neighbouring factors exceeds the limit
                    double[] ratio = { 0.99, 0.98, 0.95, 0.9 };
                    // Example for rule 3 (ratio 0.95): errors 0.50, 0.40 and 0.39 at indexes 0 to
                    // 2 give best_factor 2. Since 0.39 / 0.40 = 0.975 > 0.95, factor_opt becomes
                    // 1, and the loop ends because f must stay above 1. This path never chooses
                    // index 0.
                    if (para.StopRule >= 1 && para.StopRule <= 4)
                    {
                        for (int f = best_factor; f > 1; f--)
                        {
                            if (results[f, k] / results[f - 1, k] > ratio[para.StopRule - 1]) factor_opt = f - 1;
                            else break;
                        }
                    }
                    else if (para.StopRule >= 5 && para.StopRule <= 8)
                    {
                        // Rules 5 to 8 apply the same ratio test but start from the highest factor
                        // count instead of the minimum. They keep stepping down from index
                        // factorsused - 1 while each ratio exceeds the limit.
                        for (int f = factorsused; f > 1; f--)
                        {
                            if (results[f - 1, k] / results[f - 2, k] > ratio[para.StopRule - 5]) factor_opt = f - 2;
                            else break;
                        }
                    }

                    // In cvdata, row 0 holds the headers and rows 1 to factorsused hold the error
                    // per factor count. Column k + 1 belongs to this group.
                    for (int f = 0; f < factorsused; f++)
                    {
                        cvdata[0, 0] = "Factor";
                        cvdata[0, k + 1] = "Group " + (k + 1);
                        cvdata[f + 1, 0] = (f + 1).ToString();
                        cvdata[f + 1, k + 1] = results[f, k].ToString("N" + defaults[0].DecimalsResults);
                    }

                    double[][] scores2 = new double[inputs2.GetLength(0)][];
                    double[] leverage2 = new double[inputs2.GetLength(0)];
                    double[] variance2 = new double[factor_opt + 1];
                    double[][] scores3 = new double[deflated.GetLength(0)][];
                    double[] variance3 = new double[factor_opt + 1];

                    // Scores are built one factor at a time. Each row is projected on the weight
                    // vector, then the score times the loading is subtracted before the next
                    // factor. This is done for the validation rows in inputs2 (changed in place)
                    // and for the training copy in deflated.
                    if (mode == 10 || mode == 11)
                    {
                        MultivariateLinearRegression regression = pls.CreateRegression(factor_opt + 1);
                        predicted = regression.Transform(inputs2);
                        double[][] loadings = pls.Predictors.FactorMatrix;
                        for (int row = 0; row < inputs2.GetLength(0); row++)
                        {
                            scores2[row] = new double[factor_opt + 1];
                            for (int f = 0; f < factor_opt + 1; f++)
                            {
                                for (int w = 0; w < pls.NumberOfInputs; w++)
                                    scores2[row][f] = scores2[row][f] + inputs2[row][w] * pls.Weights[w][f];
                                // After this loop inputs2 holds residuals, so later code uses only
                                // its row count.
                                for (int w = 0; w < inputs2[0].GetLength(0); w++)
                                    inputs2[row][w] = inputs2[row][w] - scores2[row][f] * loadings[w][f];
                            }
                        }
                        for (int row = 0; row < deflated.GetLength(0); row++)
                        {
                            scores3[row] = new double[factor_opt + 1];
                            for (int f = 0; f < factor_opt + 1; f++)
                            {
                                for (int w = 0; w < pls.NumberOfInputs; w++)
                                    scores3[row][f] = scores3[row][f] + deflated[row][w] * pls.Weights[w][f];
                                for (int w = 0; w < inputs3[0].GetLength(0); w++)
                                    deflated[row][w] = deflated[row][w] - scores3[row][f] * loadings[w][f];
                            }
                        }
                    }
                    else
                    {
                        // PLShome supplies the prediction for the chosen factor index, and its
                        // Weights and Loadings drive the same projection and deflation.
                        predicted = plsh0.Transform(inputs2, factor_opt);
                        for (int row = 0; row < inputs2.GetLength(0); row++)
                        {
                            scores2[row] = new double[factor_opt + 1];
                            for (int f = 0; f < factor_opt + 1; f++)
                            {
                                for (int w = 0; w < inputs2[0].GetLength(0); w++)
                                    scores2[row][f] = scores2[row][f] + inputs2[row][w] * plsh0.Weights[w, f];
                                for (int w = 0; w < inputs2[0].GetLength(0); w++)
                                    inputs2[row][w] = inputs2[row][w] - scores2[row][f] * plsh0.Loadings[w, f];
                            }
                        }
                        for (int row = 0; row < deflated.GetLength(0); row++)
                        {
                            scores3[row] = new double[factor_opt + 1];
                            for (int f = 0; f < factor_opt + 1; f++)
                            {
                                for (int w = 0; w < deflated[0].GetLength(0); w++)
                                    scores3[row][f] = scores3[row][f] + deflated[row][w] * plsh0.Weights[w, f];
                                for (int w = 0; w < deflated[0].GetLength(0); w++)
                                    deflated[row][w] = deflated[row][w] - scores3[row][f] * plsh0.Loadings[w, f];
                            }
                        }
                    }

                    // This loss is computed at the chosen factor count and becomes the SECV shown
                    // for the group.
                    double secv_loss = new SquareLoss(outputs2).Loss(predicted);

                    // The variance of each factor is the mean squared score, computed separately
                    // for the validation and training scores.
                    for (int f = 0; f < factor_opt + 1; f++)
                    {
                        for (int row = 0; row < inputs2.GetLength(0); row++)
                            variance2[f] = variance2[f] + scores2[row][f] * scores2[row][f];
                        variance2[f] = variance2[f] / inputs2.GetLength(0);
                        for (int row = 0; row < deflated.GetLength(0); row++)
                            variance3[f] = variance3[f] + scores3[row][f] * scores3[row][f];
                        variance3[f] = variance3[f] / inputs3.GetLength(0);
                    }

                    // Mahalanobis distance (global H)
                    for (int row = 0; row < inputs2.GetLength(0); row++)
                    {
                        // Example with two factors: scores (1, 2) and variances (1, 4) give (1 +
                        // 1) / 2 = 1.
                        for (int f = 0; f < factor_opt + 1; f++)
                            leverage2[row] = leverage2[row] + scores2[row][f] * scores2[row][f] / variance2[f];
                        leverage2[row] = leverage2[row] / (factor_opt + 1);
                    }

                    // nearest neighbour distance (neighbourhood H)
                    double[] neighbor_dist = new double[inputs2.GetLength(0)];
                    // 10000 marks that no neighbour has been found yet. Row 0 has no earlier
                    // validation row, so its nearest neighbour can come only from the training
                    // rows.
                    string[] neighbors = new string[inputs2.GetLength(0)];
                    neighbor_dist[0] = 10000d;
                    neighbors[0] = "";
                    // Distances are computed only when DisplayOutlier modulo 4 is 2 or 3, or when
                    // RedSample is set. Otherwise rows after 0 keep a distance of 0 and no
                    // neighbour name.
                    if (defaults[0].DisplayOutlier % 4 >= 2 || para.RedSample)
                    {
                        // Each validation row is compared only with earlier validation rows,
                        // scaled by the validation variances. Each pair is therefore measured
                        // once, from the later row.
                        for (int row = 1; row < inputs2.GetLength(0); row++)
                        {
                            neighbor_dist[row] = 10000d;
                            double[] dist = new double[row];
                            for (int other = 0; other < row; other++)
                            {
                                for (int f = 0; f < factor_opt + 1; f++)
                                    dist[other] = dist[other] + (scores2[row][f] - scores2[other][f]) * (scores2[row][f] - scores2[other][f]) / variance2[f];
                                dist[other] = dist[other] / (factor_opt + 1);
                                if (dist[other] < neighbor_dist[row])
                                {
                                    neighbor_dist[row] = dist[other];
                                    for (int sample = 0; sample < cvsamples.Count; sample++)
                                        if (cvsamples[sample].Position == pos2[other]) neighbors[row] = cvsamples[sample].Name ?? "";
                                }
                            }
                        }
                        // A second pass measures against the training scores, scaled by the
                        // training variances, and replaces the stored distance and name when a
                        // training row is closer.
                        for (int row = 0; row < inputs2.GetLength(0); row++)
                        {
                            double[] dist = new double[deflated.GetLength(0)];
                            for (int other = 0; other < deflated.GetLength(0); other++)
                            {
                                // Training rows count as neighbours unless they are the
                                // validation sample itself.
                                if (pos2[row] != pos3[other])
                                {
                                    for (int f = 0; f < factor_opt + 1; f++)
                                        dist[other] = dist[other] + (scores2[row][f] - scores3[other][f]) * (scores2[row][f] - scores3[other][f]) / variance3[f];
                                    dist[other] = dist[other] / (factor_opt + 1);
                                    if (dist[other] < neighbor_dist[row])
                                    {
                                        neighbor_dist[row] = dist[other];
                                        for (int sample = 0; sample < cvsamples.Count; sample++)
                                            if (cvsamples[sample].Position == pos3[other]) neighbors[row] = cvsamples[sample].Name ?? "";
                                    }
                                }
                            }
                        }
                    }

                    // Two summary rows follow the per-factor rows: the chosen factor count
                    // (one-based) and the SECV.
                    string secv_text = Math.Sqrt(secv_loss).ToString("N" + defaults[0].DecimalsResults);
                    cvdata[factorsused + 1, 0] = "Factors: ";
                    cvdata[factorsused + 1, k + 1] = (factor_opt + 1).ToString();
                    cvdata[factorsused + 2, 0] = "SECV: ";
                    cvdata[factorsused + 2, k + 1] = secv_text ?? "";
                    cvtext = cvtext + "Factors: " + (factor_opt + 1) + "\tSECV: " + secv_text + "\n\n";

                    // Every sample whose Position matches a validation row gets the uncentred
                    // prediction, the leverage as gH, and the neighbour distance and name.
                    for (int row = 0; row < inputs2.GetLength(0); row++)
                    {
                        for (int sample = 0; sample < cvsamples.Count; sample++)
                        {
                            if (cvsamples[sample].Position == pos2[row])
                            {
                                cvtext += cvsamples[sample].Name;
                                cvsamples[sample].Pre = predicted[row][0] + lab_mean3;
                                cvsamples[sample].gH = leverage2[row];
                                cvsamples[sample].nH = neighbor_dist[row];
                                cvsamples[sample].neighbor = neighbors[row];
                            }
                        }
                    }
                    // CV_list keeps growing with each group's text, so it holds the summaries of
                    // all groups processed so far.
                    CV_list = CV_list + cvtext;
                }
            }
        }
    }
}
