using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Accord.Math;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Analysis;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Testing;
using MigraDocCore.DocumentObjectModel;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Reads every setting from the Parameter passed as e.Argument, so starting the worker with
        /// any other argument type throws at the cast below. The early returns (unmatched
        /// variables, stop request) and the end of each pass store that same Parameter in e.Result.
        /// When a PLS model is active the method replaces spc, tspc and aktiveserie with score
        /// data, so code reading those fields afterwards sees the LOCAL data.
        /// </summary>
        private void worker3_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Captured once, so the workbook file name carries the start time of the run rather
            // than the time of a later step.
            DateTime dt = DateTime.Now;

            // mode 0 selects the ordinary least squares fit on model scores and mode 2 the PLS fit
            // with mean-centring. The choice depends only on whether a PCA or PLS model is active.
            // para.mode, read into mode2 below, only picks the PLS variant handed to PLShome.
            int mode = 2;
            if (aktivepcamodel != null || aktiveplsmodel != null)
                mode = 0;
            var para = (Parameter)e.Argument;
            // Sets the length of the factor axis of the result arrays. Slot h of that axis holds
            // the prediction for factor count h, while slot 0 is overwritten with the reference
            // value once a fit is done, so at most StopFaktor - 1 predictions are kept per fit.
            var factors = para.StopFaktor;
            var NoSamples = para.NoSamples;
            var OutlierPasses = para.OutlierPasses;
            var rf = para.rf;
            var mode2 = para.mode;
            var TOutl = para.TOutl;
            var HOutl = para.HOutl;
            var CDOutl = para.CDOutl;
            var outlType = para.outlType;
            var missingValue = para.missingValue;
            var spect = para.spect;
            var tspect = para.tspect;
            var rserie = para.rserie;
            var repetitionSpectra = para.l_rspec;
            var PLSRfactor = para.PLSRfactor;
            var inputs = new float[spc.nw];
            var outputs = new float[spc.nw];
            var detaillog = para.detLog;
            int eqa_nw = 0;
            int eqa_nw2 = 0;
            int NoSamplesArray = 0;

            // Counts the points kept when taking every rf-th point from preoffset and stopping
            // before the last postoffset points. Example: nw 100, preoffset 2, postoffset 3 and rf
            // 5 keep j = 2, 7, ..., 92, so eqa_nw is 19; j = 97 fits the step but fails j < 97. A
            // model input is later read at column j * rf + preoffset for each j below eqa_nw.
            for (int j = nmdl.preoffset; j < spc.nw; j++)
            {
                if ((j - nmdl.preoffset) % rf == 0 && j < spc.nw - nmdl.postoffset)
                    eqa_nw++;
            }
            // With a PCA or PLS model the input count is the active serie's own Nw, whatever the
            // step count above gave.
            if (aktivepcamodel != null || aktiveplsmodel != null)
                eqa_nw = aktiveserie.Nw;

            // Counts the points that also lie inside the used range swll to swlu and outside both
            // exclusion ranges, with x = sw + j * wi. The exclusion tests use <= and >=, so an
            // exclusion bound itself stays in. These eqa_nw2 points feed the neighbour ranking
            // through input2 and Inn2, while the eqa_nw points feed the fit.
            for (int j = nmdl.preoffset; j < spc.nw; j++)
            {
                if ((j - nmdl.preoffset) % rf == 0 && j < spc.nw - nmdl.postoffset && spc.sw + j * spc.wi >= para.swll && spc.sw + j * spc.wi <= para.swlu && (spc.sw + j * spc.wi <= para.swell || spc.sw + j * spc.wi >= para.swelu) && (spc.sw + j * spc.wi <= para.swe2ll || spc.sw + j * spc.wi >= para.swe2lu))
                    eqa_nw2++;
            }

            string[] variables = null;

            // Starts a new report for each run; doc and docu are fields, and the model list built
            // at the end adds its paragraphs to section 0 of this same document.
            doc = new Documentation();
            docu = doc.CreateDocument();
            doc.WriteToDocument(docu, "Calibration Development Report - LOCAL", 0);
            doc.WriteToDocument(docu, "\n\n", false);
            doc.WriteToDocument(docu, "Database set: \t\t" + para.name, false);
            doc.WriteToDocument(docu, "\tNo of samples:  \t" + aktiveserie.Ns, false);
            doc.WriteToDocument(docu, "\tWavelength range: \t" + aktiveserie.Sw + "-" + aktiveserie.Ew + " " + aktiveserie.xUnit + ", " + aktiveserie.Nw + " dp", false);
            doc.WriteToDocument(docu, "Test set:\t\t" + para.tname, false);
            doc.WriteToDocument(docu, "\tNo of samples:  \t" + tspc.ns, false);
            if (rserie != null)
                doc.WriteToDocument(docu, "\tRepeatability set: \t" + rserie.Name + "\t n = " + rserie.Ns, false);
            doc.WriteToDocument(docu, "\n\n", false);
            doc.WriteToDocument(docu, "Options' setting:", false);

            var scatterText = "";
            // Scatter codes are printed as names. Code 102 shares the SNV label with code 2, and
            // any code not listed prints an empty name. The same mapping is repeated for
            // ScatterDesc on each model.
            if (para.scatt == 0)
                scatterText = "(none)";
            else if (para.scatt == 1)
                scatterText = "SNV detrend";
            else if (para.scatt == 2 || para.scatt == 102)
                scatterText = "SNV";
            else if (para.scatt == 3)
                scatterText = "detrend";
            else if (para.scatt == 4)
                scatterText = "MSC";
            else if (para.scatt == 5)
                scatterText = "EMSC";
            else if (para.scatt == 6)
                scatterText = "Continuum removal";
            else if (para.scatt == 7)
                scatterText = "Normalize";
            else if (para.scatt == 8)
                scatterText = "Auto-scale";
            doc.WriteToDocument(docu, "\tScatter:  \t" + scatterText, false);

            var derivativeText = "";
            // With no derivative only the label is printed; otherwise the label is followed by all
            // four parameters der0 to der3, and an unknown code gives an empty label in front of
            // them.
            if (para.der == 0)
            {
                derivativeText = "(none)";
                doc.WriteToDocument(docu, "\tDerivative: \t" + derivativeText, false);
            }
            else
            {
                if (para.der == 1)
                    derivativeText = "ISI";
                else if (para.der == 2)
                    derivativeText = "Norris";
                else if (para.der == 3)
                    derivativeText = "Savitzky-Golay";
                doc.WriteToDocument(docu, "\tDerivative:  \t" + derivativeText + "," + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3, false);
            }
            doc.WriteToDocument(docu, "\tSkip, use every ith datapoint:  \t" + rf, false);
            // Only PLS types 0 and 2 produce a line; any other value of para.mode leaves the PLS
            // type out of the report.
            if (mode2 == 0)
                doc.WriteToDocument(docu, "PLS type: \tPLS (NIPALS)", false);
            else if (mode2 == 2)
                doc.WriteToDocument(docu, "PLS type: \tmPLS", false);

            // maxSamples is the local set size of the last variation, w = sampleFac - 1, taken
            // from the same series as the variation loop: even w gives NoSamples * sqrt(2)^w, odd
            // w gives 1.5 * NoSamples * sqrt(2)^(w - 1). Example: NoSamples 100 and sampleFac 4
            // give w = 3, which is odd, so 100 * 1.5 * 2 = 300, and the report shows 100 - 300.
            int maxSamples = 0;
            if ((para.sampleFac - 1) % 2 == 0)
                maxSamples = (int)(para.NoSamples * Math.Pow(Math.Sqrt(2), para.sampleFac - 1));
            else
                maxSamples = (int)(para.NoSamples * 1.5 * Math.Pow(Math.Sqrt(2), para.sampleFac - 2));

            // Equal when a single variation is run, since sampleFac 1 gives 100 * sqrt(2)^0 = 100;
            // one size is then printed instead of a range.
            if (maxSamples == NoSamples)
                doc.WriteToDocument(docu, "LOCAL\tno of samples:\t" + para.NoSamples, false);
            else
                doc.WriteToDocument(docu, "LOCAL \tno of samples: \t" + para.NoSamples + " - " + maxSamples, false);
            // Selection rules 0, 1 and 2 rank database samples by correlation, sum of squared
            // differences and variance-scaled distance in the selection block further down. They
            // apply only when no PCA or PLS model is active, and other values print nothing here.
            if (para.selectionrule == 0)
                doc.WriteToDocument(docu, "\tselect by:\tcorrelation", false);
            else if (para.selectionrule == 1)
                doc.WriteToDocument(docu, "\tselect by:\tRMS", false);
            else if (para.selectionrule == 2)
                doc.WriteToDocument(docu, "\tselect by:\tneighborhood H", false);
            doc.WriteToDocument(docu, "\tStop factor:\t" + para.StopFaktor, false);

            doc.WriteToDocument(docu, "Outlier runs: \t\t" + OutlierPasses, false);
            if (OutlierPasses > 0)
            {
                // outlType is read as bit flags: 64 enables the residual (T) test, 32 the Cook's
                // distance test, 4 the T2 test and 1 the gH test, matching the checks in the
                // outlier loop. Example: outlType 65 passes % 128 >= 64 and % 2 >= 1 but neither
                // of the other two, so only the T and gH limits are listed.
                if (outlType % 128 >= 64)
                    doc.WriteToDocument(docu, "\tT limit: \t" + TOutl, false);
                if (outlType % 64 >= 32)
                    doc.WriteToDocument(docu, "\tCD limit" + CDOutl, false);
                if (outlType % 8 >= 4)
                    doc.WriteToDocument(docu, "\tT2 limit", false);
                if (outlType % 2 >= 1)
                    doc.WriteToDocument(docu, "\tgH limit\t" + HOutl, false);
            }
            doc.WriteToDocument(docu, "\n", false);
            doc.WriteToDocument(docu, "Wavelength range ", false);
            doc.WriteToDocument(docu, "\tused: \t" + para.swll + " - " + para.swlu + " " + aktiveserie.xUnit, false);
            // An exclusion range is reported only when its lower bound lies at least 0.1 below its
            // upper bound, so a range with equal bounds counts as none.
            if (para.swell - para.swelu <= -0.1)
                doc.WriteToDocument(docu, "\texcluded:\t" + para.swell + " - " + para.swelu + " " + aktiveserie.xUnit, false);
            if (para.swe2ll - para.swe2lu <= -0.1)
                doc.WriteToDocument(docu, "\texcluded:\t" + para.swe2ll + " - " + para.swe2lu + " " + aktiveserie.xUnit, false);
            doc.WriteToDocument(docu, "\n\nPos.\tName\t\tUID\n", false);
            // This call passes true where the surrounding calls pass false; the n, Min, Max lines
            // per constituent that follow this header are written while the first test sample is
            // processed.
            doc.WriteToDocument(docu, "Database set: " + para.name, true);
            doc.WriteToDocument(docu, "Constituent \tn\tMin\tMax", false);

            // These three lists collect tab-separated table rows: test-set statistics per set
            // size, every submodel, and the submodels with the lowest RMSEP. They are joined with
            // newlines into the report only after all passes.
            var paraList = new List<string>(0);
            var localvals = new List<string>(0);
            var optimalvals = new List<string>(0);
            // The detailed workbook is named after the database set and the start time, and placed
            // in pathname.
            XLSXfilename = pathname + "\\LOCAL_detailed_output_" + para.name + "_" + string.Format("{0:yyyyMMdd-HHmmss}", dt) + ".xlsx";
            var fi = new FileInfo(XLSXfilename);

            // The workbook is built even without the detailed log, because the summary sheet
            // always receives the statistics and optimal-model columns. It is saved only at the
            // end when detaillog is set, or when a stop request arrives after a constituent.
            var workbook = new ClosedXML.Excel.XLWorkbook();
            var worksheet = workbook.Worksheets.Add("Summary");

            if (detaillog)
            {
                worksheet.Cell(3, 2).Value = "Database set";
                worksheet.Cell(4, 2).Value = "Test set";
                worksheet.Cell(3, 3).Value = para.name;
                worksheet.Cell(4, 3).Value = para.tname;

                worksheet.Cell(3, 6).Value = "No of samples:";
                worksheet.Cell(4, 6).Value = "Variations:";
                worksheet.Cell(3, 7).Value = para.NoSamples;
                worksheet.Cell(4, 7).Value = para.sampleFac + 1;
                worksheet.Cell(3, 10).Value = "Startfactor: ";
                // staf and stof are the first and last factor counts of the averaging window.
                // Predictions are averaged over factor slots staf - 1 to stof - 1, so staf 3 and
                // stof 7 average the five slots 2 to 6.
                worksheet.Cell(3, 11).Value = staf;
                worksheet.Cell(4, 10).Value = "Stopfactor: ";
                worksheet.Cell(4, 11).Value = stof;

                // Row 8 headers name the columns filled later: columns 1 to 6 hold test-set
                // statistics, 8 to 10 the set size and factor window, 13 to 19 validation figures,
                // and 23 to 31 the submodel with the lowest RMSEP.
                worksheet.Cell(7, 2).Value = "Test set";
                worksheet.Cell(7, 8).Value = "Start Model";
                worksheet.Cell(7, 13).Value = "Validation";
                worksheet.Cell(7, 23).Value = "Optimal Model";
                worksheet.Cell(7, 25).Value = "factors:";
                worksheet.Cell(7, 27).Value = "Validation";

                worksheet.Cell(8, 1).Value = "Consituent";
                worksheet.Cell(8, 2).Value = "n";
                worksheet.Cell(8, 3).Value = "Mean";
                worksheet.Cell(8, 4).Value = "Min";
                worksheet.Cell(8, 5).Value = "Max";
                worksheet.Cell(8, 6).Value = "SD";
                worksheet.Cell(8, 8).Value = "no samples";
                worksheet.Cell(8, 9).Value = "start factor";
                worksheet.Cell(8, 10).Value = "stop factor";
                worksheet.Cell(8, 13).Value = "RMSEP";
                worksheet.Cell(8, 14).Value = "bias";
                worksheet.Cell(8, 15).Value = "SEP";
                worksheet.Cell(8, 16).Value = "R²";
                worksheet.Cell(8, 17).Value = "slope";
                worksheet.Cell(8, 18).Value = "mean gH";
                worksheet.Cell(8, 19).Value = "mean nH";
                worksheet.Cell(8, 23).Value = "No of samples";
                worksheet.Cell(8, 24).Value = "start";
                worksheet.Cell(8, 25).Value = "stop";
                worksheet.Cell(8, 27).Value = "RMSEP";
                worksheet.Cell(8, 28).Value = "bias";
                worksheet.Cell(8, 29).Value = "SEP";
                worksheet.Cell(8, 30).Value = "R²";
                worksheet.Cell(8, 31).Value = "slope";
            }

            // Header rows of the three report tables; each later row follows the same
            // tab-separated column order.
            paraList.Add("Constituent\tn\tMean\tMin\tMax\tSD");
            localvals.Add("Constituent\t# LOCAl samples\tstart fator\tstop factor\tRMSEP\tbias\tSEP\tslope\tRSQ\tmean gH");
            optimalvals.Add("Constituent\t# LOCAl samples\tstart fator\tstop factor\tRMSEP\tbias\tSEP\tslope\tRSQ\tmean gH");

            // Sheets are added in a fixed order (Summary, Predictions, Predictions optimal)
            // because the code below reaches them by position 0, 1 and 2. Per-constituent sheets
            // are added after them and are found by name.
            worksheet = workbook.Worksheets.Add("Predictions");
            worksheet = workbook.Worksheets.Add("Predictions optimal");

            // l_db is emptied for this run; with a PCA or PLS model, each pass adds the score
            // serie it built.
            l_db.Clear();

            // runner is the number of passes and, in self-test mode, the size of the second result
            // axis. Without a PLS model one pass is run. With one, every PLS model sharing the
            // active model's Group, Sw, Ew and Scatter gets its own pass; if none matches, runner
            // stays 0 and no pass runs.
            int runner = 1;
            var aktpls = new List<PLSModel>();
            if (aktiveplsmodel != null)
            {
                runner = 0;
                for (int i = 0; i < plsmodels.Count; i++)
                {
                    if (plsmodels.ElementAt(i).Group == aktiveplsmodel.Group &&
                        plsmodels.ElementAt(i).Sw == aktiveplsmodel.Sw && plsmodels.ElementAt(i).Ew == aktiveplsmodel.Ew &&
                        plsmodels.ElementAt(i).Scatter == aktiveplsmodel.Scatter)
                    {
                        aktpls.Add(plsmodels.ElementAt(i));
                        runner++;
                    }
                }
            }

            // With para.selbst the second axis has one slot per pass, each pass using a
            // one-constituent score serie; otherwise it has one slot per test constituent. The
            // extra axis of results2, gHs and nHs indexes the set-size variation w.
            if (para.selbst)
            {
                results = new float[tspc.ns, runner, factors];
                results2 = new float[tspc.ns, runner, para.sampleFac, factors];
                gHs = new float[tspc.ns, runner, para.sampleFac, factors];
                nHs = new float[tspc.ns, runner, para.sampleFac, factors];
            }
            else
            {
                results = new float[tspc.ns, tspc.nc, factors];
                results2 = new float[tspc.ns, tspc.nc, para.sampleFac, factors];
                gHs = new float[tspc.ns, tspc.nc, para.sampleFac, factors];
                nHs = new float[tspc.ns, tspc.nc, para.sampleFac, factors];
            }

            for (int pass = 0; pass < runner; pass++)
            {
                // factors is restored at the start of every pass because the score count and the
                // PLS branch shrink it with Math.Min, and a smaller value must not carry over into
                // the next pass.
                factors = para.StopFaktor;
                int run = pass;
                // With an active PLS model, the pass builds a serie whose spectrum for each sample
                // is its vector of PLS scores, one column per factor. Sw is therefore 1, and Ew
                // and Nw equal the factor count.
                if (aktiveplsmodel != null)
                {
                    var ser = new Serie();
                    ser.Created = DateTime.Now;
                    ser.Sw = 1;
                    ser.Ew = aktpls[run].factors.Count;
                    ser.Nw = aktpls[run].factors.Count;
                    ser.Mn = aktpls[run].Mn;
                    ser.Name = aktpls[run].Name + " (PLS scores)";
                    ser.Description = "PLS scores from " + aktpls[run].UID;
                    ser.UID = aktpls[run].UID;
                    eqa_nw = ser.Nw;

                    // The fit cannot use more factor slots than there are score columns; for
                    // example, a model with 5 factors and StopFaktor 12 gives 5.
                    factors = Math.Min(eqa_nw, factors);
                    var cinfo = new Constituent();
                    cinfo.Name = aktpls[run].Name;
                    cinfo.Unit = aktpls[run].Unit;
                    cinfo.Active = true;
                    ser.constituents.Add(cinfo);

                    // Sample i's scores are read as factors[j].Scores[i], so each factor's score
                    // list must be ordered like the model's sample list.
                    for (int i = 0; i < aktpls[run].samples.Count; i++)
                    {
                        var samp = new Sample();
                        samp.Name = aktpls[run].samples.ElementAt(i).Name;
                        samp.Id = aktpls[run].samples.ElementAt(i).Id;
                        samp.Spect = new float[aktpls[run].factors.Count];
                        for (int j = 0; j < aktpls[run].factors.Count; j++)
                            samp.Spect[j] = (float)aktpls[run].factors.ElementAt(j).Scores.ElementAt(i);
                        samp.Lab = new float[1];
                        // The single lab value is taken from the label whose constituent name
                        // equals the model name. If none matches, Lab[0] keeps the array default
                        // 0; if several match, the last one wins.
                        for (int j = 0; j < aktpls[run].samples.ElementAt(i).Labs.Length; j++)
                        {
                            if (aktpls[run].samples.ElementAt(i).Constituents[j] == aktpls[run].Name)
                                samp.Lab[0] = (float)aktpls[run].samples.ElementAt(i).Labs.ElementAt(j);
                        }
                        ser.samples.Add(samp);
                    }

                    // aktiveserie and spc are replaced by the score serie. Every later reference
                    // to spc in this pass, including nw, ns and the spectra, therefore describes
                    // scores rather than spectra.
                    aktiveserie = ser;
                    spc = Serie2spc(ser);

                    spect = spc.l_spect;
                    newPLSModels = new ObservableCollection<PLSModel>();
                    newPLSModels.Add(aktpls[run]);
                    // In self-test mode the score serie is also the test set, so each database
                    // sample is predicted from its neighbours. The selection step drops the
                    // self-match by its near-zero distance.
                    if (para.selbst)
                    {
                        Testserie = ser;
                        tspc = Serie2spc(ser);
                        tspect = tspc.l_spect;

                        nmdl4 = Models2nmdl(newPLSModels, zeroing);
                        // cscores[0] is laid out factor by sample; this copies it into l_scores
                        // laid out sample, model, factor, the same layout the other branch reads
                        // after calculate.
                        nmdl4.l_scores = new float[tspc.ns][][];
                        for (int i = 0; i < tspc.ns; i++)
                        {
                            nmdl4.l_scores[i] = new float[1][];
                            nmdl4.l_scores[i][0] = new float[nmdl4.factor[0]];
                            for (int j = 0; j < nmdl4.factor[0]; j++)
                            {
                                nmdl4.l_scores[i][0][j] = nmdl4.cscores[0][j][i];
                            }
                        }
                        // The result arrays were sized before the passes. If this score serie has
                        // more samples than their first axis, they are grown to tspc.ns rows and
                        // the existing values are copied over, so earlier passes keep their
                        // predictions.
                        if (tspc.ns > results.GetLength(0))
                        {
                            var reser = new float[tspc.ns, runner, factors];
                            var reser2 = new float[tspc.ns, runner, para.sampleFac, factors];
                            var regHs = new float[tspc.ns, runner, para.sampleFac, factors];
                            var renHs = new float[tspc.ns, runner, para.sampleFac, factors];
                            for (int i = 0; i < results.GetLength(0); i++)
                                for (int j = 0; j < results.GetLength(1); j++)
                                {
                                    for (int k = 0; k < results.GetLength(2); k++)
                                        reser[i, j, k] = results[i, j, k];
                                    for (int k = 0; k < results2.GetLength(2); k++)
                                        for (int l = 0; l < results2.GetLength(3); l++)
                                        {
                                            reser2[i, j, k, l] = results2[i, j, k, l];
                                            regHs[i, j, k, l] = gHs[i, j, k, l];
                                            renHs[i, j, k, l] = nHs[i, j, k, l];
                                        }
                                }
                            results = reser;
                            results2 = reser2;
                            gHs = regHs;
                            nHs = renHs;
                        }
                    }
                    else
                    {
                        // Outside self-test mode run is forced to 0, so results go to the slot of
                        // test constituent index j. The test set stays the chosen Testserie,
                        // projected onto this model.
                        run = 0;
                        nmdl4 = Models2nmdl(newPLSModels, zeroing);
                        // PrepareSTD and calculate run on the model before the loop below reads
                        // each test sample's scores from l_scores.
                        nmdl4.PrepareSTD(1);

                        tspc = Serie2spc(Testserie);
                        nmdl4.calculate(tspc);

                        // Test spectra are replaced by the scores. nw, sw, ew and wi are copied
                        // from spc so that test and database describe the same columns.
                        tspc.l_spect = new float[tspc.ns, spc.nw];
                        tspect = new float[tspc.ns, spc.nw];
                        for (int i = 0; i < tspc.ns; i++)
                            for (int j = 0; j < spc.nw; j++)
                            {
                                tspc.l_spect[i, j] = nmdl4.l_scores[i][0][j];
                                tspect[i, j] = nmdl4.l_scores[i][0][j];
                            }

                        tspc.nw = spc.nw;
                        tspc.sw = spc.sw;
                        tspc.ew = spc.ew;
                        tspc.wi = spc.wi;
                    }
                }

                double[][] rinputs = null;
                double[][] routputs = null;

                // The repeatability set is read at the same points as the model inputs, every
                // rf-th from preoffset, and every row gets target 0.
                if (rserie != null)
                {
                    rinputs = new double[rserie.Ns][];
                    routputs = new double[rserie.Ns][];
                    for (int i = 0; i < rserie.Ns; i++)
                    {
                        rinputs[i] = new double[eqa_nw];
                        routputs[i] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            rinputs[i][j] = repetitionSpectra[i, j * rf + nmdl.preoffset];
                        }
                        routputs[i][0] = 0;
                    }
                    double[] mean2;
                    var names = new HashSet<string>();

                    for (int j = 0; j < rserie.samples.Count; j++)
                    {
                        names.Add(rserie.samples.ElementAt(j).Name);
                    }
                    // Each repeat row is centred on the mean of all rows sharing its sample name,
                    // leaving only the within-sample deviation. Example: two repeats of one sample
                    // reading 1.0 and 1.2 at a point have mean 1.1 and become -0.1 and 0.1.
                    for (int k = 0; k < names.Count; k++)
                    {
                        mean2 = new double[eqa_nw];
                        int count = 0;
                        for (int i = 0; i < rinputs.GetLength(0); i++)
                        {
                            if (names.ElementAt(k) == rserie.samples.ElementAt(i).Name)
                            {
                                for (int j = 0; j < eqa_nw; j++)
                                {
                                    mean2[j] += rinputs[i][j];
                                }
                                count++;
                            }
                        }
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            mean2[j] /= count;
                        }

                        for (int i = 0; i < rinputs.GetLength(0); i++)
                        {
                            if (names.ElementAt(k) == rserie.samples.ElementAt(i).Name)
                            {
                                for (int j = 0; j < eqa_nw; j++)
                                {
                                    rinputs[i][j] -= mean2[j];
                                }
                            }
                        }
                    }
                }

                var validSample = true;
                Console.WriteLine(DateTime.Now.ToLongTimeString());
                // Each test sample is handled in full, for every constituent and every set size,
                // before progress is reported for it.
                for (int i = 0; i < tspc.ns; i++)
                {
                    var proc = "Start Probe " + (i + 1) + ":    " + $"{DateTime.Now:mm:ss.fff}" + "\n";

                    // para.nw of 0 switches the inputs from spectra to lab values: each
                    // constituent checked in cbItems1 becomes one input column with step 1, for
                    // database and test set alike. This block runs again for every test sample.
                    if (para.nw == 0)
                    {
                        int cc = -1;
                        for (int j = 0; j < spc.nc; j++)
                        {
                            if (cbItems.ElementAt(j + 2).IsChecked)
                            {
                                cc = j;
                            }
                        }

                        // cbItems1 entries from index 2 on correspond to constituents in order, so
                        // uf is the number of constituents chosen as inputs.
                        int uf = 0;
                        for (int j = 2; j < cbItems1.Count; j++)
                        {
                            if (cbItems1.ElementAt(j).IsChecked)
                                uf++;
                        }

                        spc.nw = uf;
                        eqa_nw = uf;
                        spc.ew = spc.nw;
                        eqa_nw = spc.nw;
                        eqa_nw2 = spc.nw;
                        spc.wi = 1;
                        spect = new float[spc.ns, uf];
                        variables = new string[uf];
                        int z = 0;
                        // Copies the chosen lab columns into spect and keeps their names in
                        // variables, which each model later stores as its variable list.
                        for (int j = 0; j < spc.nc; j++)
                        {
                            if (cbItems1.ElementAt(j + 2).IsChecked)
                            {
                                for (int i1 = 0; i1 < spc.ns; i1++)
                                {
                                    spect[i1, z] = spc.l_lab[i1, j];
                                }

                                variables[z] = spc.const_name[j];
                                z++;
                            }
                        }

                        tspc.nw = uf;
                        tspect = new float[tspc.ns, uf];
                        tspc.ew = tspc.nw;
                        tspc.wi = 1;
                        var to = new bool[tspc.nw];

                        // Each variable is looked up among the test constituents by name,
                        // case-sensitive or not as the first defaults entry sets. A match fills
                        // that test column and marks the variable as found in to.
                        for (int i1 = 0; i1 < variables.Length; i1++)
                        {
                            for (int j = 0; j < tspc.nc; j++)
                            {
                                if ((defaults.ElementAt(0).ValidationCaseSensitive && tspc.const_name[j] == variables[i1]) ||
                                    (!defaults.ElementAt(0).ValidationCaseSensitive && tspc.const_name[j].ToLower() == variables[i1].ToLower()))
                                {
                                    to[i1] = true;
                                    for (int i2 = 0; i2 < tspc.ns; i2++)
                                    {
                                        tspect[i2, i1] = tspc.l_lab[i2, j];
                                    }
                                }
                            }
                        }
                        // Matrix.Min over the bool array is false if any variable has no test
                        // counterpart. In that case a found/not-found table goes into woutput, the
                        // UI is signalled with progress -1000, and the worker sleeps in 2 s steps
                        // until the UI clears wait; it then ends without building models.
                        if (!Matrix.Min(to))
                        {
                            woutput = "Pos.\tfound\tVariable\n";
                            for (int i1 = 0; i1 < variables.Length; i1++)
                            {
                                woutput += (i1 + 1) + "\t" + to[i1] + "\t" + variables[i1] + "\n";
                            }
                            wait = true;
                            ((BackgroundWorker)sender).ReportProgress(-1000, -1000);
                            while (wait)
                            {
                                System.Threading.Thread.Sleep(2000);
                            }

                            e.Result = para;
                            return;
                        }
                    }
                    // all is the test sample count that the statistics and sheets below iterate
                    // over.
                    all = tspc.ns;

                    // A deleted test sample is skipped before any result or progress report, so
                    // its reference slot stays 0 and the later > 1e-05 checks leave it out of
                    // every statistic. The same check also drops a kept sample whose reference
                    // lies within 1e-05 of zero.
                    if (tspc.l_delete[i] == 1)
                        continue;

                    // input holds the test sample at the model points (every rf-th from preoffset)
                    // and input2 at the selection points counted by eqa_nw2. They feed the fit and
                    // the neighbour ranking respectively.
                    var input = new float[eqa_nw];
                    var input2 = new float[eqa_nw2];

                    var jaggedin = new double[1][];
                    var jaggedin2 = new double[1][];
                    var jaggedout2 = new double[1][];
                    jaggedin[0] = new double[eqa_nw];
                    jaggedin2[0] = new double[eqa_nw2];
                    jaggedout2[0] = new double[1];

                    for (int j = 0; j < eqa_nw; j++)
                    {
                        input[j] = tspect[i, j * rf + nmdl.preoffset];
                        jaggedin[0][j] = input[j];
                    }
                    // helper2 walks input2 with the same point filter that produced eqa_nw2, so it
                    // fills exactly that many points.
                    int helper2 = 0;
                    for (int j = nmdl.preoffset; j < spc.nw; j++)
                    {
                        if ((j - nmdl.preoffset) % rf == 0 && j < spc.nw - nmdl.postoffset && spc.sw + j * spc.wi >= para.swll && spc.sw + j * spc.wi <= para.swlu && (spc.sw + j * spc.wi <= para.swell || spc.sw + j * spc.wi >= para.swelu) && (spc.sw + j * spc.wi <= para.swe2ll || spc.sw + j * spc.wi >= para.swe2lu))
                        {
                            input2[helper2] = tspect[i, j];
                            jaggedin2[0][helper2] = input2[helper2];
                            helper2++;
                        }
                    }

                    // Loops over the test constituents; each is matched by name to a checked
                    // database constituent below, and its result slot is j + run.
                    for (int j = 0; j < tspc.nc; j++)
                    {
                        proc += "Start Merkmal " + (j + 1 + run) + ":  " + $"{DateTime.Now:mm:ss.fff}" + "\n";
                        var wavleSheetExist = false;
                        var wavleSheetID = 0;
                        var IDcounter = 0;
                        // Finds the constituent's detail sheet under its bare name, or under the
                        // name plus the base set size, which is the name it gets once a second
                        // variation has renamed it. If neither exists, a sheet with the bare name
                        // is added.
                        foreach (var sheet in workbook.Worksheets)
                        {
                            if (sheet.Name == tspc.const_name[j])
                            {
                                wavleSheetExist = true;
                                wavleSheetID = IDcounter;
                            }
                            else if (sheet.Name == tspc.const_name[j] + " " + para.NoSamples)
                            {
                                wavleSheetExist = true;
                                wavleSheetID = IDcounter;
                            }
                            IDcounter++;
                        }
                        if (!wavleSheetExist)
                            worksheet = workbook.Worksheets.Add(tspc.const_name[j]);
                        else
                            worksheet = workbook.Worksheets.ElementAt(wavleSheetID);

                        // Only a database constituent with the same name and a checked box is
                        // modelled; unmatched or unchecked test constituents get no results.
                        for (int k = 0; k < spc.nc; k++)
                        {
                            if (tspc.const_name[j] != spc.const_name[k] || cbItems.ElementAt(k + 2).IsChecked == false)
                                continue;

                            // const_name is a field and is left holding the constituent being
                            // worked on.
                            const_name = tspc.const_name[j];
                            for (int n = 0; n < eqa_nw; n++)
                            {
                                jaggedin[0][n] = input[n];
                            }

                            // The reference value of this test sample is the target for the test
                            // prediction loss.
                            jaggedout2[0][0] = tspc.l_lab[i, j];
                            int exc = 0;
                            // Range of the database lab values, accumulated across all set sizes
                            // for this constituent and test sample, and printed in the report
                            // line.
                            float minval = 1000000;
                            float maxval = -1000000;

                            // Each variation w uses a larger local set. With NoSamples 100, w = 0
                            // to 4 give 100, 150, 200, 300 and 400, so sizes grow by 1.5 and 4/3
                            // in turn. NoSamples is reassigned here and keeps the last size after
                            // the loop.
                            for (int w = 0; w < para.sampleFac; w++)
                            {
                                if (w % 2 == 0)
                                    NoSamples = (int)(para.NoSamples * Math.Pow((Math.Sqrt(2)), w));
                                else
                                    NoSamples = (int)(para.NoSamples * 1.5 * Math.Pow((Math.Sqrt(2)), w - 1));
                                // From the second variation on, each size writes to its own sheet
                                // named constituent plus size. When w reaches 1, the first sheet
                                // is renamed with the base size if it still has the bare name, so
                                // all variations carry a size.
                                if (w > 0)
                                {
                                    if (w == 1 && worksheet.Name == tspc.const_name[j])
                                        worksheet.Name = tspc.const_name[j] + " " + para.NoSamples;
                                    var w7 = false;
                                    var ID = 0;
                                    var IDcounter2 = 0;
                                    foreach (var sheet in workbook.Worksheets)
                                    {
                                        if (sheet.Name == tspc.const_name[j] + " " + NoSamples)
                                        {
                                            w7 = true;
                                            ID = IDcounter2;
                                        }
                                        IDcounter2++;
                                    }

                                    if (!w7)
                                        worksheet = workbook.Worksheets.Add(tspc.const_name[j] + " " + NoSamples);
                                    else
                                        worksheet = workbook.Worksheets.ElementAt(ID);
                                }

                                // Candidates are all database samples whose lab value differs from
                                // missingValue by more than 1e-06 and that are not deleted. Each
                                // is copied into a CVSample with its model points in Inn,
                                // selection points in Inn2, lab value in Out, and 1-based
                                // position.
                                exc = 0;
                                List<CVSample> samples = new List<CVSample>();

                                byte[] solution7 = new byte[spc.nw];

                                for (int xx = 0; xx < spc.ns; xx++)
                                {
                                    if (Math.Abs(spc.l_lab[xx, k] - missingValue) > 1e-06 && spc.l_delete[xx] == 0)
                                    {
                                        if (spc.l_lab[xx, k] > maxval) maxval = spc.l_lab[xx, k];
                                        if (spc.l_lab[xx, k] < minval) minval = spc.l_lab[xx, k];
                                        // wnw and wnw2 are fields set to the two input lengths
                                        // before each CVSample is constructed.
                                        wnw = eqa_nw;
                                        wnw2 = eqa_nw2;

                                        var o = new CVSample();
                                        o.Name = spc.l_samplename[xx];
                                        for (int jj = 0; jj < eqa_nw; jj++)
                                        {
                                            o.Inn[jj] = spect[xx, jj * rf + nmdl.preoffset];
                                            solution7[jj * rf + nmdl.preoffset] = 1;
                                        }
                                        int j7 = 0;
                                        for (int j8 = nmdl.preoffset; j8 < spc.nw; j8++)
                                        {
                                            if ((j8 - nmdl.preoffset) % rf == 0 && j8 < spc.nw - nmdl.postoffset && spc.sw + j8 * spc.wi >= para.swll && spc.sw + j8 * spc.wi <= para.swlu && (spc.sw + j8 * spc.wi <= para.swell || spc.sw + j8 * spc.wi >= para.swelu) && (spc.sw + j8 * spc.wi <= para.swe2ll || spc.sw + j8 * spc.wi >= para.swe2lu))
                                            {
                                                o.Inn2[j7] = spect[xx, j8];
                                                j7++;
                                            }
                                        }

                                        o.Out = spc.l_lab[xx, k];
                                        exc++;
                                        o.Position = xx + 1;
                                        o.ID = spc.l_sampleid[xx];
                                        samples.Add(o);
                                    }
                                }

                                NoSamplesArray = exc;

                                // A variation is skipped when fewer candidates exist than its set
                                // size. The constituent is also unchecked, so every later test
                                // sample skips it at the name check above, and the larger sizes
                                // still to come in this loop fail the same test.
                                if (exc < NoSamples)
                                {
                                    AutoClosingMessageBox.Show("Constituent: " + spc.const_name[k] + "\r\n\r\nToo few samples in database: " + exc + "\r\nMin no of samples is set to: " + NoSamples, "", 3000);
                                    cbItems.ElementAt(k + 2).IsChecked = false;
                                    continue;
                                }

                                // The n, Min, Max line is written only while the first test sample
                                // is processed, but once per variation, so it repeats for each set
                                // size.
                                if (i == 0) doc.WriteToDocument(docu, spc.const_name[k] + "\t" + exc + "\t" + minval.ToString("#.000") + "\t" + maxval.ToString("#.000"),
                            false);
                                // Detail sheets give each test sample a block of five columns
                                // starting at i * 5 + 1, for example column 16 for i = 3; only the
                                // first 100 test samples get one.
                                if (detaillog && i < 100)
                                {
                                    worksheet.Cell(1, i * 5 + 1).Value = "To predict:";
                                    worksheet.Cell(1, i * 5 + 3).Value = "Ref:";
                                    worksheet.Cell(1, i * 5 + 4).Value = Math.Round(tspc.l_lab[i, j], 3);
                                    worksheet.Cell(2, i * 5 + 3).Value = "Pre:";

                                    worksheet.Cell(2, i * 5 + 1).Value = tspc.l_samplename[i];

                                    worksheet.Cell(3, i * 5 + 3).Value = "gH:";
                                }

                                // Pre first holds a distance or similarity to the test sample,
                                // used only to rank candidates; after the fit the same field is
                                // overwritten with the fitted value.
                                var idss = new string[NoSamples];
                                List<CVSample> sampls9 = null;
                                // With a PCA model, the distance is the squared difference in each
                                // score divided by that component's eigenvalue, averaged over
                                // components. Example: eigenvalues 4 and 1 with differences 2 and
                                // 1 give (4/4 + 1/1) / 2 = 1.
                                if (aktivepcamodel != null)
                                {
                                    for (int h1 = 0; h1 < samples.Count; h1++)
                                    {
                                        float summe = 0;
                                        for (int f1 = 0; f1 < nmdl5.Eigenvalues.Length; f1++)
                                        {
                                            summe += (float)((nmdl5.l_scores[i][f1][0] - samples[h1].Inn[f1]) * (nmdl5.l_scores[i][f1][0] - samples[h1].Inn[f1]) / nmdl5.Eigenvalues[f1]);
                                        }
                                        samples.ElementAt(h1).Pre = summe / nmdl5.Eigenvalues.Length;
                                    }
                                    sampls9 = samples.OrderBy(o => o.Pre).ToList();
                                    // The closest candidate is dropped when its distance is below
                                    // 1e-06, which removes the test sample itself when it is also
                                    // in the database. Only that first entry is checked.
                                    if (Math.Abs(sampls9.ElementAt(0).Pre) < 1e-06)
                                        sampls9.RemoveAt(0);
                                }
                                else if (aktiveplsmodel != null)
                                {
                                    // With a PLS model, each squared score difference is
                                    // multiplied by nmdl4.r[0] at that factor, and the sum is
                                    // divided by the factor count.
                                    for (int h1 = 0; h1 < samples.Count; h1++)
                                    {
                                        float summe = 0;
                                        for (int f1 = 0; f1 < nmdl4.factor[0]; f1++)
                                        {
                                            summe += (float)((samples[h1].Inn[f1] - tspc.l_spect[i, f1]) * (samples[h1].Inn[f1] - tspc.l_spect[i, f1])) * nmdl4.r[0][f1];
                                        }
                                        samples.ElementAt(h1).Pre = summe / nmdl4.factor[0];
                                    }
                                    sampls9 = samples.OrderBy(o => o.Pre).ToList();
                                    if (Math.Abs(sampls9.ElementAt(0).Pre) < 1e-06)
                                        sampls9.RemoveAt(0);
                                }
                                else
                                {
                                    // Rule 0 uses the correlation between spectra at the selection
                                    // points. Candidates are ordered from highest, and the first
                                    // one is dropped when its correlation lies within 1e-06 of 1.
                                    if (para.selectionrule == 0)
                                    {
                                        for (int h1 = 0; h1 < samples.Count; h1++)
                                        {
                                            samples.ElementAt(h1).Pre = Correlation(samples.ElementAt(h1).Inn2, input2);
                                        }
                                        sampls9 = samples.OrderByDescending(o => o.Pre).ToList();
                                        if (Math.Abs(sampls9.ElementAt(0).Pre - 1) < 1e-06)
                                            sampls9.RemoveAt(0);
                                    }
                                    else if (para.selectionrule == 1)
                                    {
                                        // Rule 1 ranks by the plain sum of squared differences,
                                        // smallest first; for example, input2 [1, 2] and candidate
                                        // [1.5, 2] give 0.25.
                                        for (int h1 = 0; h1 < samples.Count; h1++)
                                        {
                                            double summe = 0;
                                            for (int f1 = 0; f1 < eqa_nw2; f1++)
                                            {
                                                summe += (samples.ElementAt(h1).Inn2[f1] - input2[f1]) * (samples.ElementAt(h1).Inn2[f1] - input2[f1]);
                                            }
                                            samples.ElementAt(h1).Pre = summe;
                                        }
                                        sampls9 = samples.OrderBy(o => o.Pre).ToList();
                                        if (Math.Abs(sampls9.ElementAt(0).Pre) < 1e-06)
                                            sampls9.RemoveAt(0);
                                    }
                                    else if (para.selectionrule == 2)
                                    {
                                        // Rule 2 first computes, for each selection point, the
                                        // candidates' population variance (divided by Count). It
                                        // then sums the squared differences divided by that
                                        // variance.
                                        var stdv = new double[eqa_nw2];
                                        for (int counter = 0; counter < eqa_nw2; counter++)
                                        {
                                            List<double> values = new List<double>();
                                            for (int counter2 = 0; counter2 < samples.Count; counter2++)
                                            {
                                                values.Add(samples.ElementAt(counter2).Inn2[counter]);
                                            }

                                            for (int counter2 = 0; counter2 < samples.Count; counter2++)
                                            {
                                                stdv[counter] += (samples.ElementAt(counter2).Inn2[counter] - values.Average()) * (samples.ElementAt(counter2).Inn2[counter] - values.Average());
                                            }
                                            stdv[counter] /= samples.Count;
                                        }

                                        for (int h1 = 0; h1 < samples.Count; h1++)
                                        {
                                            double summe = 0;
                                            for (int h2 = 0; h2 < eqa_nw2; h2++)
                                            {
                                                // Points where all candidates share one value have
                                                // variance 0 and are left out of the sum instead of
                                                // dividing by zero.
                                                if (stdv[h2] > 0)
                                                    summe += (samples.ElementAt(h1).Inn2[h2] - input2[h2]) * (samples.ElementAt(h1).Inn2[h2] - input2[h2]) / stdv[h2];
                                            }
                                            samples.ElementAt(h1).Pre = summe;
                                        }
                                        sampls9 = samples.OrderBy(o => o.Pre).ToList();

                                        if (Math.Abs(sampls9.ElementAt(0).Pre) < 1e-06)
                                            sampls9.RemoveAt(0);
                                    }
                                }

                                // The ranked list is cut to the set size; if fewer candidates
                                // remain, all are used and the arrays below take the smaller
                                // count.
                                if (sampls9.Count > NoSamples)
                                    sampls9.RemoveRange(NoSamples, sampls9.Count - NoSamples);

                                var inputs2 = new double[Math.Min(NoSamples, sampls9.Count)][];
                                var outputs2 = new double[Math.Min(NoSamples, sampls9.Count)][];
                                for (int h1 = 0; h1 < Math.Min(NoSamples, sampls9.Count); h1++)
                                {
                                    inputs2[h1] = sampls9.ElementAt(h1).Inn;
                                    outputs2[h1] = new double[1];
                                    outputs2[h1][0] = sampls9.ElementAt(h1).Out;
                                    idss[h1] = sampls9.ElementAt(h1).Name;

                                    // Selected samples are listed from row 7 in the test sample's
                                    // block: name, ID, lab value and ranking value.
                                    if (detaillog && i < 100)
                                    {
                                        worksheet.Cell(h1 + 7, i * 5 + 1).Value = sampls9.ElementAt(h1).Name;
                                        worksheet.Cell(h1 + 7, i * 5 + 2).Value = sampls9.ElementAt(h1).ID;
                                        worksheet.Cell(h1 + 7, i * 5 + 3).Value = Math.Round(sampls9.ElementAt(h1).Out, 3);
                                        worksheet.Cell(h1 + 7, i * 5 + 4).Value = Math.Round(sampls9.ElementAt(h1).Pre, 5);
                                    }
                                }

                                // Rows 4 and 5 show the range of lab values in the local set, and
                                // the header of column 4 names the ranking measure of the
                                // selection rule.
                                if (detaillog && i < 100)
                                {
                                    worksheet.Cell(4, i * 5 + 2).Value = "Max";
                                    worksheet.Cell(5, i * 5 + 2).Value = "Min";
                                    worksheet.Cell(4, i * 5 + 3).Value = Math.Round(Matrix.Max(outputs2), 3);
                                    worksheet.Cell(5, i * 5 + 3).Value = Math.Round(Matrix.Min(outputs2), 3);

                                    worksheet.Cell(6, i * 5 + 1).Value = "Selected samples:";
                                    worksheet.Cell(6, i * 5 + 2).Value = "ID:";
                                    worksheet.Cell(6, i * 5 + 3).Value = "Value:";

                                    if (para.selectionrule == 0)
                                        worksheet.Cell(6, i * 5 + 4).Value = "Correl:";
                                    else if (para.selectionrule == 1)
                                        worksheet.Cell(6, i * 5 + 4).Value = "RMS:";
                                    else if (para.selectionrule == 2)
                                        worksheet.Cell(6, i * 5 + 4).Value = "nH:";
                                }

                                // Fits the local set up to OutlierPasses + 1 times. Each pass
                                // before the last flags and removes outliers, then refits the
                                // smaller set. The loop ends at the first pass without outliers,
                                // which includes the last pass since no tests run there, or once
                                // fewer than stof + 1 samples remain. Removed samples are not
                                // replaced by further neighbours.
                                var otlout = "";
                                var OLcount = 0;
                                for (var y = 0; y < OutlierPasses + 1; y++)
                                {
                                    var outll = false;
                                    // exc becomes the current set size, and inputs and targets are
                                    // copied from sampls9 into new arrays. Centring in this pass
                                    // therefore works on copies, and every sample keeps its raw
                                    // Inn for the next pass.
                                    exc = Math.Min(NoSamples, sampls9.Count);

                                    var olist = new List<int>();
                                    inputs2 = new double[exc][];
                                    outputs2 = new double[exc][];
                                    for (int k1 = 0; k1 < exc; k1++)
                                    {
                                        inputs2[k1] = new double[eqa_nw];
                                        for (int k2 = 0; k2 < eqa_nw; k2++)
                                        {
                                            inputs2[k1][k2] = sampls9.ElementAt(k1).Inn[k2];
                                        }
                                        outputs2[k1] = new double[1];
                                        outputs2[k1][0] = sampls9.ElementAt(k1).Out;
                                        idss[k1] = sampls9.ElementAt(k1).Name;
                                    }

                                    // The test input and reference are restored at the start of
                                    // each pass, before this pass's centring and predictions use
                                    // them.
                                    for (int k2 = 0; k2 < eqa_nw; k2++)
                                    {
                                        jaggedin[0][k2] = input[k2];
                                    }
                                    jaggedout2[0][0] = tspc.l_lab[i, j];

                                    double[][] inputs3, outputs3, inputs8, outputs8;
                                    double[] spec_mean3 = null;
                                    var lab_mean3 = 0d;
                                    // In PLS mode the local set is mean-centred. lab_mean3 is the
                                    // centre of the targets and is added back to every prediction
                                    // below; in mode 0 it stays 0 and no centring takes place.
                                    if (mode == 2)
                                    {
                                        var centered = meanCenter(inputs2, outputs2, spec_mean3, lab_mean3, eqa_nw);
                                        inputs2 = centered.inputs3;
                                        outputs2 = centered.outputs3;
                                        spec_mean3 = centered.spec_mean3;
                                        lab_mean3 = centered.lab_mean3;
                                    }
                                    // inputs8 and outputs8 keep the local set alone for evaluating
                                    // the fit, while inputs3 and outputs3 may get repeat rows
                                    // appended for training.
                                    inputs3 = inputs2;
                                    outputs3 = outputs2;
                                    inputs8 = inputs2;
                                    outputs8 = outputs2;

                                    // Repeat rows are appended after the local samples with target
                                    // 0, scaled by PLSRfactor * sqrt((n - 11) / (r - 1)), where n
                                    // is the number of local rows and r the number of repeat rows.
                                    // Example: n 100 and r 21 give sqrt(89 / 20), about 2.11, so
                                    // with PLSRfactor 1 each deviation is scaled by 2.11.
                                    if (rserie != null)
                                    {
                                        var inputs5 = new double[rinputs.GetLength(0) + inputs3.GetLength(0)][];
                                        var outputs5 = new double[rinputs.GetLength(0) + inputs3.GetLength(0)][];
                                        string[] nam2 = new string[rinputs.GetLength(0) + inputs3.GetLength(0)];
                                        for (int k1 = 0; k1 < inputs3.GetLength(0); k1++)
                                        {
                                            inputs5[k1] = new double[eqa_nw];
                                            outputs5[k1] = new double[1];
                                            for (int k2 = 0; k2 < eqa_nw; k2++)
                                            {
                                                inputs5[k1][k2] = inputs3[k1][k2];
                                            }
                                            outputs5[k1][0] = outputs3[k1][0];
                                        }
                                        for (int k1 = 0; k1 < rinputs.GetLength(0); k1++)
                                        {
                                            inputs5[k1 + inputs3.GetLength(0)] = new double[eqa_nw];
                                            outputs5[k1 + inputs3.GetLength(0)] = new double[1];
                                            for (int k2 = 0; k2 < eqa_nw; k2++)
                                            {
                                                inputs5[k1 + inputs3.GetLength(0)][k2] = rinputs[k1][k2] * PLSRfactor * Math.Sqrt((float)(inputs3.GetLength(0) - 10 - 1) / (float)(rinputs.GetLength(0) - 1));
                                            }
                                            outputs5[k1 + inputs3.GetLength(0)][0] = routputs[k1][0];
                                            nam2[k1 + inputs3.GetLength(0)] = "Rep";
                                        }
                                        inputs3 = inputs5;
                                        outputs3 = outputs5;
                                    }

                                    // Row h holds the test prediction and the local fit loss for
                                    // factor count h.
                                    var spec_validation2 = new double[factors, 4];
                                    var spes = 0d;
                                    // Mode 0 fits ordinary least squares with intercept on the
                                    // first h score columns, one regression for each h from 1 to
                                    // factors - 1. The first all-column fit only gives rof and
                                    // spec_h their starting values.
                                    if (mode == 0)
                                    {
                                        var ols = new OrdinaryLeastSquares();
                                        ols.UseIntercept = true;

                                        // rofhelp holds the training targets, repeat rows
                                        // included, and rofhelp2 the local targets only, so each
                                        // loss is measured on real samples.
                                        var rofhelp = new double[outputs3.GetLength(0)];
                                        for (var l0 = 0; l0 < outputs3.GetLength(0); l0++)
                                        {
                                            rofhelp[l0] = outputs3[l0][0];
                                        }
                                        var rofhelp2 = new double[outputs8.GetLength(0)];
                                        for (var l0 = 0; l0 < outputs8.GetLength(0); l0++)
                                        {
                                            rofhelp2[l0] = outputs8[l0][0];
                                        }

                                        var mlr = ols.Learn(inputs3, rofhelp);

                                        double[] rof = mlr.Transform(inputs8);

                                        // predictions8[l][h] stores local sample l's fitted value
                                        // for h columns; slot 0 is not filled in this mode.
                                        var predictions8 = new double[inputs8.GetLength(0)][];
                                        for (var l0 = 0; l0 < inputs8.GetLength(0); l0++)
                                            predictions8[l0] = new double[factors];

                                        var spec_h = new SquareLoss(outputs8).Loss(rof);

                                        for (int h = 1; h < factors; h++)
                                        {
                                            var inputs6 = new double[inputs3.GetLength(0)][];
                                            for (int l0 = 0; l0 < inputs3.GetLength(0); l0++)
                                            {
                                                inputs6[l0] = new double[h];
                                                for (int l1 = 0; l1 < h; l1++)
                                                {
                                                    inputs6[l0][l1] = inputs3[l0][l1];
                                                }
                                            }

                                            // inputs7 takes the first h columns of the local set,
                                            // and jaggedin5 their column means, the centre from
                                            // which the test sample's distance h2 is measured.
                                            var inputs7 = new double[inputs8.GetLength(0)][];
                                            var jaggedin5 = new double[1][];
                                            jaggedin5[0] = new double[h];
                                            for (var l0 = 0; l0 < inputs8.GetLength(0); l0++)
                                            {
                                                inputs7[l0] = new double[h];
                                                for (int l1 = 0; l1 < h; l1++)
                                                {
                                                    inputs7[l0][l1] = inputs8[l0][l1];
                                                    jaggedin5[0][l1] += inputs8[l0][l1];
                                                }
                                            }

                                            for (var jj = 0; jj < h; jj++)
                                            {
                                                jaggedin5[0][jj] /= inputs8.GetLength(0);
                                            }

                                            // jaggedoutl holds the first h scores of the test
                                            // sample.
                                            var jaggedoutl = new double[1][];
                                            jaggedoutl[0] = new double[h];
                                            var val2 = outputs3[0][0];
                                            for (var jj = 0; jj < h; jj++)
                                            {
                                                jaggedoutl[0][jj] = jaggedin[0][jj];
                                            }

                                            mlr = ols.Learn(inputs6, rofhelp);

                                            rof = mlr.Transform(inputs7);

                                            for (var l0 = 0; l0 < inputs7.GetLength(0); l0++)
                                                predictions8[l0][h] = rof[l0];

                                            // spec_h is the loss of the h-column fit on the local
                                            // samples. Only h within the window staf - 1 to stof -
                                            // 1 adds to spes, which is later divided by the window
                                            // length.
                                            spec_h = new SquareLoss(rofhelp2).Loss(rof);

                                            if (h >= staf - 1 && h < stof)
                                                spes += spec_h;

                                            // h2 is the test sample's squared distance to the
                                            // local mean, each score divided by the eigenvalue for
                                            // a PCA model or multiplied by nmdl4.r[0] for a PLS
                                            // model, then divided by h. hv is the smallest
                                            // weighted squared distance to any training row,
                                            // starting from 10000 and also divided by h, so if
                                            // every distance exceeds 10000 the result is 10000 /
                                            // h.
                                            var h2 = 0d;
                                            var hv = (float)10000;
                                            if (aktivepcamodel != null)
                                            {
                                                for (var j2 = 0; j2 < h; j2++)
                                                {
                                                    h2 += (jaggedoutl[0][j2] - jaggedin5[0][j2]) * (jaggedoutl[0][j2] - jaggedin5[0][j2]) / nmdl5.Eigenvalues[j2];
                                                }

                                                h2 /= h;
                                                for (var j2 = 0; j2 < inputs6.GetLength(0); j2++)
                                                {
                                                    var v1 = 0f;
                                                    for (var j3 = 0; j3 < h; j3++)
                                                    {
                                                        v1 += (float)((jaggedoutl[0][j3] - inputs6[j2][j3]) * (jaggedoutl[0][j3] - inputs6[j2][j3])) * nmdl5.Eigenvalues[j3];
                                                    }

                                                    if (v1 < hv)
                                                        hv = v1;
                                                }
                                                hv /= h;
                                            }
                                            else if (aktiveplsmodel != null)
                                            {
                                                for (var j2 = 0; j2 < h; j2++)
                                                {
                                                    h2 += (jaggedoutl[0][j2] - jaggedin5[0][j2]) * (jaggedoutl[0][j2] - jaggedin5[0][j2]) * nmdl4.r[0][j2];
                                                }

                                                h2 /= h;
                                                for (var j2 = 0; j2 < inputs6.GetLength(0); j2++)
                                                {
                                                    var v1 = 0f;
                                                    for (var j3 = 0; j3 < h; j3++)
                                                    {
                                                        v1 += (float)((jaggedoutl[0][j3] - inputs6[j2][j3]) * (jaggedoutl[0][j3] - inputs6[j2][j3])) * nmdl4.r[0][j3];
                                                    }

                                                    if (v1 < hv)
                                                        hv = v1;
                                                }
                                                hv /= h;
                                            }
                                            // valp is the test prediction from the h-column
                                            // regression; loss2 compares it with the reference.
                                            var valp = mlr.Transform(jaggedoutl);
                                            var loss2 = new SquareLoss(jaggedout2).Loss(valp);
                                            spec_validation2[h, 0] = valp[0];
                                            spec_validation2[h, 1] = spec_h;
                                            // The prediction for each factor count goes to slot h
                                            // of results and of results2 for this variation, with
                                            // h2 and hv stored beside it in gHs and nHs.
                                            results[i, j + run, h] = (float)(valp[0] + lab_mean3);
                                            results2[i, j + run, w, h] = (float)(valp[0] + lab_mean3);
                                            gHs[i, j + run, w, h] = (float)h2;
                                            nHs[i, j + run, w, h] = hv;
                                        }

                                        // Averages spes over the window length; staf 3 and stof 7
                                        // give stof - staf + 1 = 5.
                                        spes /= stof - staf + 1;

                                        float mittel = 0;

                                        // mittel is the mean prediction over the window, the value
                                        // shown as Pre in the detail block.
                                        for (int hh = staf - 1; hh < stof; hh++)
                                            mittel += results[i, j + run, hh];

                                        mittel /= stof - staf + 1;

                                        if (detaillog && i < 100)
                                        {
                                            worksheet.Cell(2, i * 5 + 4).Value = Math.Round(mittel, 3);
                                            worksheet.Cell(3, i * 5 + 4).Value = Math.Round(gHs[i, j + run, w, staf - 1], 3);
                                            worksheet.Cell(4, i * 5 + 4).Value = Math.Round(nHs[i, j + run, w, staf - 1], 3);
                                        }

                                        // Slot 0 is overwritten with the reference value. Later
                                        // statistics read it as the reference and test it against
                                        // 1e-05 to tell which samples were predicted.
                                        results[i, j + run, 0] = (float)jaggedout2[0][0];
                                        results2[i, j + run, w, 0] = (float)jaggedout2[0][0];
                                        double sum = 0;
                                        for (int n = staf - 1; n < stof; n++)
                                        {
                                            sum += spec_validation2[n, 0];
                                        }

                                        // Each local sample's Pre becomes the mean of its fitted
                                        // values over the window, and the outlier tests use Out -
                                        // Pre as the residual.
                                        for (var j2 = 0; j2 < inputs8.GetLength(0); j2++)
                                        {
                                            double ssum = 0;
                                            for (var j3 = staf - 1; j3 < stof; j3++)
                                            {
                                                ssum += predictions8[j2][j3];
                                            }

                                            sampls9.ElementAt(j2).Pre = ssum / (stof - staf + 1) + lab_mean3;
                                        }
                                    }

                                    else if (mode == 2)
                                    {
                                        // Mode 2 fits with PLShome; this Accord analysis object is
                                        // passed to getHValues only if mplsr2 is null.
                                        var ols = new PartialLeastSquaresAnalysis(AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS);
                                        ols.Algorithm = PartialLeastSquaresAlgorithm.SIMPLS;

                                        // factors and stof are capped at the number of inputs.
                                        // stof is a field, so the cap stays in force for later
                                        // constituents, samples and passes, and for the final
                                        // statistics.
                                        factors = Math.Min(factors, eqa_nw);
                                        stof = Math.Min(stof, eqa_nw);
                                        ols.NumberOfLatentFactors = factors;

                                        PLShome mplsr2 = null;

                                        // The test spectrum is centred with the local means found
                                        // above; the result is kept in spec_mean, while the
                                        // Transform calls below read jaggedin.
                                        var spec_mean = meanCenter(jaggedin, jaggedout2, spec_mean3, lab_mean3, eqa_nw);

                                        var outputs9 = new double[inputs8.GetLength(0)][];
                                        for (int l0 = 0; l0 < inputs8.GetLength(0); l0++)
                                            outputs9[l0] = new double[factors];

                                        Console.WriteLine((i + 1) + "\t" + DateTime.Now.ToLongTimeString());
                                        // The PLS model is fitted once on the training rows,
                                        // repeat rows included, with para.mode choosing the PLS
                                        // variant. Transform is then called with each slot index
                                        // h.
                                        mplsr2 = new PLShome(inputs3, outputs3, Math.Min(factors, eqa_nw), mode2);
                                        factors = Math.Min(factors, eqa_nw);

                                        // For each slot h, the local set is predicted and its loss
                                        // is added to spes if h lies in the window. The test
                                        // prediction is stored with lab_mean3 added back.
                                        for (int h = 0; h < factors; h++)
                                        {
                                            var val5 = mplsr2.Transform(inputs8, h);

                                            for (var l0 = 0; l0 < inputs8.GetLength(0); l0++)
                                                outputs9[l0][h] = val5[l0][0];

                                            var loss = new SquareLoss(outputs8).Loss(val5);
                                            if (h >= staf - 1 && h < stof)
                                                spes += loss;
                                            var valp = mplsr2.Transform(jaggedin, h);
                                            spec_validation2[h, 0] = valp[0][0];
                                            spec_validation2[h, 1] = loss;
                                            results[i, j + run, h] = (float)(valp[0][0] + lab_mean3);
                                            results2[i, j + run, w, h] = (float)(valp[0][0] + lab_mean3);
                                        }

                                        // getHValues supplies distances: for the local samples,
                                        // used as each sample's gH in the outlier tests, and for
                                        // the test sample against the training rows, stored per
                                        // slot in gHs and nHs.
                                        var spec_validate = getHValues(mplsr2, inputs8, stof, staf);
                                        var spec_validate3 = getHValues(mplsr2, jaggedin, inputs8, factors, stof);
                                        float mittel = 0;
                                        for (int hh = staf - 1; hh < stof; hh++)
                                            mittel += results[i, j + run, hh];
                                        mittel /= stof - staf + 1;

                                        HValues spec_validate2;
                                        if (mplsr2 == null)
                                            spec_validate2 = getHValues(ols, jaggedin, inputs3, factors, staf);
                                        else
                                            spec_validate2 = getHValues(mplsr2, jaggedin, inputs3, factors, staf);
                                        if (detaillog && i < 100)
                                        {
                                            worksheet.Cell(2, i * 5 + 4).Value = Math.Round(mittel, 3);
                                            worksheet.Cell(3, i * 5 + 4).Value = Math.Round(spec_validate2.gHs[0][staf - 1], 3);
                                        }

                                        for (int h = 0; h < factors; h++)
                                        {
                                            gHs[i, j + run, w, h] = (float)spec_validate2.gHs[0][h];
                                            nHs[i, j + run, w, h] = (float)spec_validate2.nHs[0][h];
                                        }
                                        // Slot 0 receives the reference plus lab_mean3, the same
                                        // shift that is applied to the predictions.
                                        results[i, j + run, 0] = (float)(jaggedout2[0][0] + lab_mean3);
                                        results2[i, j + run, w, 0] = (float)(jaggedout2[0][0] + lab_mean3);

                                        double sum = 0;
                                        for (int n = staf - 1; n < stof; n++)
                                            sum += spec_validation2[n, 0];

                                        spes /= stof - staf + 1;

                                        // As in mode 0, Pre becomes the window mean; here each
                                        // local sample's gH is also set from the local distances
                                        // at slot staf - 1.
                                        for (var j2 = 0; j2 < inputs8.GetLength(0); j2++)
                                        {
                                            double ssum = 0;
                                            for (var j3 = staf - 1; j3 < stof; j3++)
                                            {
                                                ssum += outputs9[j2][j3];
                                            }

                                            sampls9.ElementAt(j2).Pre = ssum / (stof - staf + 1) + lab_mean3;
                                            sampls9.ElementAt(j2).gH = spec_validate.gHs[j2][staf - 1];
                                        }
                                    }

                                    // A stop request is checked after each fit and returns at once
                                    // without saving the workbook; the check after each
                                    // constituent saves it first.
                                    if (stopped)
                                    {
                                        e.Result = para;
                                        return;
                                    }

                                    // Outlier tests run on every pass but the last; the log line
                                    // for each flagged sample marks the failing test's column with
                                    // **.
                                    if (y < OutlierPasses)
                                    {
                                        // Only CriticalValue of this F test is read, with staf + 1
                                        // and n - (staf + 1) degrees of freedom. T2limit
                                        // multiplies it by (staf + 1)(n^2 - 1) / (n (n - staf -
                                        // 1)); with staf 3 and n 50 that factor is 4 * 2499 /
                                        // 2300, about 4.35.
                                        var D = new FTest(0, staf + 1, sampls9.Count - (staf + 1), TwoSampleHypothesis.FirstValueIsGreaterThanSecond);
                                        T2limit = D.CriticalValue * ((staf + 1) * (float)(sampls9.Count * sampls9.Count - 1)) / (sampls9.Count * (sampls9.Count - (staf + 1)));
                                        for (int z0 = 0; z0 < exc; z0++)
                                        {
                                            // cooksd is the leverage gH * (staf + 1) / (n - 1) + 1
                                            // / n. A is the squared residual divided by (staf + 1)
                                            // * sqrt(spes), then multiplied by leverage / (1 -
                                            // leverage)^2. Example: gH 1, staf 3 and n 51 give
                                            // leverage 4 / 50 + 1 / 51, about 0.0996.
                                            var cooksd = sampls9.ElementAt(z0).gH * (staf + 1) / (sampls9.Count - 1) + 1d / sampls9.Count;
                                            var A = (sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre) * (sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre) / ((staf + 1) * Math.Sqrt(spes)) * cooksd / ((1 - cooksd) * (1 - cooksd));
                                            // The tests run in a fixed order (T, gH, T2, Cook's
                                            // D), and a sample is flagged by the first one it
                                            // fails, so it is logged at most once per pass. T
                                            // compares |Out - Pre| / sqrt(spes) with TOutl.
                                            if ((outlType % 128) >= 64 && Math.Abs(sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre) / Math.Sqrt(spes) > TOutl)
                                            {
                                                otlout += (y + 1) + "/" + OutlierPasses + "\t" + sampls9.ElementAt(z0).Name + "\t" + Math.Round(sampls9.ElementAt(z0).Out, 3) + "\t" + Math.Round(sampls9.ElementAt(z0).Pre, 3) + "\t" +
                                                    Math.Round(sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre, 3) + "\t" + Math.Round((sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre) / spes, 3) + "**\t" +
                                                    Math.Round(sampls9.ElementAt(z0).gH, 2) + "\t" + Math.Round(sampls9.ElementAt(z0).gH * (staf + 1), 2) + "\t" +
                                                    Math.Round(A, 2) + "\n";
                                                olist.Add(z0);
                                                outll = true;
                                            }
                                            else if ((outlType % 2) >= 1 && sampls9.ElementAt(z0).gH > HOutl)
                                            {
                                                otlout += (y + 1) + "/" + OutlierPasses + "\t" + sampls9.ElementAt(z0).Name + "\t" + Math.Round(sampls9.ElementAt(z0).Out, 3) + "\t" + Math.Round(sampls9.ElementAt(z0).Pre, 3) + "\t" +
                                                    Math.Round(sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre, 3) + "\t" + Math.Round((sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre) / spes, 3) + "\t" +
                                                    Math.Round(sampls9.ElementAt(z0).gH, 2) + "**\t" + Math.Round(sampls9.ElementAt(z0).gH * (staf + 1), 2) + "\t" +
                                                    Math.Round(A, 2) + "\n";
                                                olist.Add(z0);
                                                outll = true;
                                            }
                                            else if ((outlType % 8) >= 4 && sampls9.ElementAt(z0).gH * (staf + 1) > T2limit)
                                            {
                                                otlout += (y + 1) + "/" + OutlierPasses + "\t" + sampls9.ElementAt(z0).Name + "\t" + Math.Round(sampls9.ElementAt(z0).Out, 3) + "\t" + Math.Round(sampls9.ElementAt(z0).Pre, 3) + "\t" +
                                                    Math.Round(sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre, 3) + "\t" + Math.Round((sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre) / spes, 3) + "\t" +
                                                    Math.Round(sampls9.ElementAt(z0).gH, 2) + "\t" + Math.Round(sampls9.ElementAt(z0).gH * (staf + 1), 2) + "**\t" +
                                                    Math.Round(A, 2) + "\n";
                                                olist.Add(z0);
                                                outll = true;
                                            }
                                            else if ((outlType % 64) >= 32 && A > CDOutl)
                                            {
                                                otlout += (y + 1) + "/" + OutlierPasses + "\t" + sampls9.ElementAt(z0).Name + "\t" + Math.Round(sampls9.ElementAt(z0).Out, 3) + "\t" + Math.Round(sampls9.ElementAt(z0).Pre, 3) + "\t" +
                                                    Math.Round(sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre, 3) + "\t" + Math.Round((sampls9.ElementAt(z0).Out - sampls9.ElementAt(z0).Pre) / spes, 3) + "\t" +
                                                    Math.Round(sampls9.ElementAt(z0).gH, 2) + "\t" + Math.Round(sampls9.ElementAt(z0).gH * (staf + 1), 2) + "\t" +
                                                    Math.Round(A, 2) + "**\n";
                                                olist.Add(z0);
                                                outll = true;
                                            }
                                        }

                                        olist.Sort();

                                        // Removal runs from the highest index down, so each
                                        // RemoveAt leaves the positions of the flagged samples
                                        // still to be removed unchanged.
                                        for (int z0 = olist.Count - 1; z0 > -1; z0--)
                                        {
                                            var zf = olist.ElementAt(z0);

                                            if (detaillog && i < 100)
                                            {
                                                var cooksd = sampls9.ElementAt(zf).gH * (staf + 1) / (sampls9.Count - 1) + 1d / sampls9.Count;
                                                var A = (sampls9.ElementAt(zf).Out - sampls9.ElementAt(zf).Pre) * (sampls9.ElementAt(zf).Out - sampls9.ElementAt(zf).Pre) / ((staf + 1) * Math.Sqrt(spes)) * cooksd / ((1 - cooksd) * (1 - cooksd));
                                                // Outliers are listed under the header at row 16 +
                                                // NoSamples. Rows are shifted by OLcount and the
                                                // pass number, so each pass's rows follow those of
                                                // the previous passes.
                                                worksheet.Cell(z0 + 17 + NoSamples + OLcount + y, i * 5 + 1).Value =
                                                    sampls9.ElementAt(zf).Name;
                                                worksheet.Cell(z0 + 17 + NoSamples + OLcount + y, i * 5 + 2).Value =
                                                    Math.Round(sampls9.ElementAt(zf).Out, 3);
                                                worksheet.Cell(z0 + 17 + NoSamples + OLcount + y, i * 5 + 3).Value =
                                                    Math.Round(sampls9.ElementAt(zf).Out - sampls9.ElementAt(zf).Pre, 3);
                                                worksheet.Cell(z0 + 17 + NoSamples + OLcount + y, i * 5 + 4).Value =
                                                    Math.Round(sampls9.ElementAt(zf).gH, 2);
                                                worksheet.Cell(z0 + 17 + NoSamples + OLcount + y, i * 5 + 5).Value =
                                                    Math.Round(A, 2);
                                            }

                                            sampls9.RemoveAt(zf);
                                        }

                                        if (detaillog && i < 100)
                                        {
                                            worksheet.Cell(16 + NoSamples, i * 5 + 1).Value = "Outlier samples:";
                                            worksheet.Cell(16 + NoSamples, i * 5 + 2).Value = "Value:";
                                            worksheet.Cell(16 + NoSamples, i * 5 + 3).Value = "Diff:";
                                            worksheet.Cell(16 + NoSamples, i * 5 + 4).Value = "gH:";
                                            worksheet.Cell(16 + NoSamples, i * 5 + 5).Value = "Cook's D:";
                                        }

                                        OLcount += olist.Count;
                                    }

                                    // Row 9 + NoSamples heads a per-pass table: pass number, SEC
                                    // as sqrt(spes), and the number of samples removed.
                                    if (detaillog && i < 100)
                                    {
                                        worksheet.Cell(9 + NoSamples, i * 5 + 2).Value = "Outl Pass";
                                        worksheet.Cell(9 + NoSamples, i * 5 + 3).Value = "SEC";
                                        worksheet.Cell(9 + NoSamples, i * 5 + 4).Value = "no.";
                                        worksheet.Cell(10 + y + NoSamples, i * 5 + 2).Value = (y + 1);
                                        worksheet.Cell(10 + y + NoSamples, i * 5 + 3).Value = Math.Round(Math.Sqrt(spes), 3);
                                        worksheet.Cell(10 + y + NoSamples, i * 5 + 4).Value = olist.Count;
                                    }

                                    // With no outlier this pass is final. The set size is written,
                                    // and from row 37 + NoSamples the prediction, gH and nH are
                                    // listed per factor slot.
                                    if (!outll)
                                    {
                                        if (detaillog && i < 100)
                                        {
                                            worksheet.Cell(10 + y + NoSamples, i * 5 + 2).Value = "final";

                                            worksheet.Cell(10 + y + NoSamples + 1, i * 5 + 4).Value = exc;

                                            worksheet.Cell(17 + NoSamples + 20, i * 5 + 2).Value = "Factor: ";
                                            worksheet.Cell(17 + NoSamples + 20, i * 5 + 3).Value = "Pred: ";
                                            worksheet.Cell(17 + NoSamples + 20, i * 5 + 4).Value = "gH: ";
                                            worksheet.Cell(17 + NoSamples + 20, i * 5 + 5).Value = "nH: ";
                                            // The table starts at slot 1, since slot 0 holds the
                                            // reference; slot y3 goes to row y3 + 38 + NoSamples.
                                            for (int y3 = 1; y3 < factors; y3++)
                                            {
                                                worksheet.Cell(y3 + 18 + NoSamples + 20, i * 5 + 2).Value =
                                                    (y3 + 1);
                                                worksheet.Cell(y3 + 18 + NoSamples + 20, i * 5 + 3).Value =
                                                    Math.Round(results[i, j + run, y3], 2);
                                                worksheet.Cell(y3 + 18 + NoSamples + 20, i * 5 + 4).Value =
                                                    Math.Round(gHs[i, j + run, w, y3], 2);
                                                worksheet.Cell(y3 + 18 + NoSamples + 20, i * 5 + 5).Value =
                                                    Math.Round(nHs[i, j + run, w, y3], 2);
                                            }
                                        }

                                        break;
                                    }

                                    // A set smaller than stof + 1 stops further passes, so no
                                    // refit uses fewer samples than the window's largest factor
                                    // count plus one.
                                    if (sampls9.Count < stof + 1)
                                        break;
                                }
                            }
                            proc += "End Merkmal       " + $"{DateTime.Now:mm:ss.fff}" + " \n";
                        }

                        // Checked after each test constituent: the workbook is saved with what has
                        // been written so far before returning.
                        if (stopped)
                        {
                            e.Result = para;
                            workbook.SaveAs(XLSXfilename);
                            return;
                        }
                    }

                    // Progress handshake: wait is set before ReportProgress, and the worker polls
                    // it every 100 ms, so the UI handler must clear wait for the run to continue.
                    wait = true;
                    ((BackgroundWorker)sender).ReportProgress(i, i);
                    while (wait)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    proc += "End Probe         " + $"{DateTime.Now:mm:ss.fff}" + " \n";

                    Console.Out.Write(proc);
                }

                Console.WriteLine(DateTime.Now.ToLongTimeString());
                // e.Result is set after each pass; model building for that pass still follows.
                e.Result = para;

                // In model mode, the score serie of this pass is kept in l_db.
                if (aktivepcamodel != null || aktiveplsmodel != null)
                    l_db.Add(aktiveserie);

                // Computes statistics per test constituent over the test samples; a sample counts
                // when its reference slot exceeds 1e-05 in magnitude.
                for (var j = 0; j < tspc.nc; j++)
                {
                    var count = 0;

                    {
                        var ols = new OrdinaryLeastSquares();
                        SimpleLinearRegression slr = null;
                        var val = new double[count];
                        var tval = new double[count];
                        double min = 1000000, max = -1000000, mean = 0, diff = 0;
                        var quadr = (float)0;
                        double gh = 0, nh = 0, sec = 0;
                        for (var i = 0; i < all; i++)
                            if (Math.Abs(results[i, j + run, 0]) > 1e-05)
                            {
                                count++;
                            }

                        var iij = 0;
                        // Writes one summary block per set size. The prediction is the window mean
                        // of results2 and the reference is slot 0; mean, bias diff, squared error
                        // quadr, and squared gH and nH at slot staf - 1 are summed.
                        for (int i1 = 0; i1 < para.sampleFac; i1++)
                        {
                            count = 0;
                            for (var i = 0; i < all; i++)
                                if (Math.Abs(results2[i, j + run, i1, 0]) > 1e-05)
                                {
                                    count++;
                                }
                            if (i1 % 2 == 0)
                                NoSamples = (int)(para.NoSamples * Math.Pow((Math.Sqrt(2)), i1));
                            else
                                NoSamples = (int)(para.NoSamples * 1.5 * Math.Pow((Math.Sqrt(2)), i1 - 1));

                            val = new double[count];
                            tval = new double[count];
                            min = 1000000; max = -1000000; mean = 0;
                            diff = 0; quadr = 0;

                            gh = 0; nh = 0;
                            count = 0;

                            for (var i = 0; i < all; i++)
                                if (Math.Abs(results2[i, j + run, i1, 0]) > 1e-05)
                                {
                                    for (var o = staf - 1; o < stof; o++)
                                    {
                                        val[count] += results2[i, j + run, i1, o];
                                    }

                                    val[count] /= stof - staf + 1;
                                    tval[count] = results2[i, j + run, i1, 0];
                                    if (results[i, j + run, 0] > max)
                                        max = results2[i, j + run, i1, 0];
                                    if (results[i, j + run, 0] < min)
                                        min = results2[i, j + run, i1, 0];
                                    mean += results2[i, j + run, i1, 0];
                                    diff += val[count] - tval[count];
                                    quadr += (float)((val[count] - tval[count]) * (val[count] - tval[count]));

                                    gh += gHs[i, j + run, i1, staf - 1] * gHs[i, j + run, i1, staf - 1];
                                    nh += nHs[i, j + run, i1, staf - 1] * nHs[i, j + run, i1, staf - 1];

                                    count++;
                                }

                            mean /= count;
                            diff /= count;

                            // sec is the standard deviation of the reference values, divided by n
                            // - 1.
                            sec = 0;
                            for (var i = 0; i < all; i++)
                                if (Math.Abs(results2[i, j + run, i1, 0]) > 1e-05)
                                {
                                    sec += (mean - results2[i, j + run, i1, 0]) * (mean - results2[i, j + run, i1, 0]);
                                }
                            sec = Math.Sqrt(sec / (count - 1));

                            // Each set size gets its own block of rows on the summary sheet,
                            // tspc.nc + 3 rows apart; with 4 test constituents, set size index 1
                            // starts at row 17 for j + run = 0.
                            iij = i1 * (tspc.nc + 3);
                            // Statistics are written only when more than two test samples were
                            // predicted.
                            if (count > 2)
                            {
                                worksheet = workbook.Worksheets.ElementAt(0);

                                worksheet.Cell(10 + j + run + iij, 1).Value = tspc.const_name[j];
                                worksheet.Cell(10 + j + run + iij, 2).Value = count;
                                worksheet.Cell(10 + j + run + iij, 3).Value = Math.Round(mean, 3);
                                worksheet.Cell(10 + j + run + iij, 4).Value = Math.Round(min, 3);
                                worksheet.Cell(10 + j + run + iij, 5).Value = Math.Round(max, 3);
                                worksheet.Cell(10 + j + run + iij, 6).Value = Math.Round(sec, 3);
                                paraList.Add(tspc.const_name[j] + "\t" + count + "\t" + Math.Round(mean, 3).ToString("0.###") + "\t" + Math.Round(min, 3).ToString("0.###") + "\t" + Math.Round(max, 3).ToString("0.###") + "\t" + Math.Round(sec, 3).ToString("0.###"));

                                worksheet.Cell(10 + j + run + iij, 8).Value = NoSamples;
                                worksheet.Cell(10 + j + run + iij, 9).Value = staf;
                                worksheet.Cell(10 + j + run + iij, 10).Value = stof;

                                // Learn(val, tval) regresses the reference on the prediction and
                                // gives R²; Learn(tval, val) regresses the prediction on the
                                // reference, and that slope is the one reported.
                                slr = ols.Learn(val, tval);
                                var val2 = slr.Slope;
                                var val3 = slr.Intercept;
                                var rsq = slr.CoefficientOfDetermination(val, tval);

                                var predicted = slr.Transform(val);
                                var squaredLoss = new SquareLoss(tval);
                                double spec_h = squaredLoss.Loss(predicted);

                                slr = ols.Learn(tval, val);
                                var val22 = slr.Slope;
                                var val33 = slr.Intercept;

                                // RMSEP is sqrt(quadr / n), bias is the mean of prediction minus
                                // reference, and SEP is sqrt(quadr / (n - 1) - bias²). Example:
                                // errors 1, -1 and 2 give quadr 6 and bias 2/3, so RMSEP is
                                // sqrt(2), about 1.414, and SEP is sqrt(3 - 0.444), about 1.599.
                                worksheet.Cell(10 + j + run + iij, 13).Value = Math.Round(Math.Sqrt(quadr / count), 3);
                                worksheet.Cell(10 + j + run + iij, 14).Value = Math.Round(diff, 3);
                                worksheet.Cell(10 + j + run + iij, 15).Value = Math.Round(Math.Sqrt(quadr / (count - 1) - diff * diff), 3);
                                worksheet.Cell(10 + j + run + iij, 16).Value = Math.Round(rsq, 2);
                                worksheet.Cell(10 + j + run + iij, 17).Value = Math.Round(val22, 2);
                                // The gH and nH columns are root mean squares, over the predicted
                                // test samples, of the values at slot staf - 1.
                                worksheet.Cell(10 + j + run + iij, 18).Value = Math.Round(Math.Sqrt(gh / count), 2);
                                worksheet.Cell(10 + j + run + iij, 19).Value = Math.Round(Math.Sqrt(nh / count), 2);
                            }
                        }
                        // The model itself is built from the first set size only (results2
                        // variation 0) for the checked database constituent of the same name; the
                        // other sizes enter only as submodels.
                        for (int i2 = 0; i2 < spc.nc; i2++)
                        {
                            if (tspc.const_name[j] != spc.const_name[i2] || cbItems.ElementAt(i2 + 2).IsChecked == false)
                                continue;
                            worksheet = workbook.Worksheets.ElementAt(0);
                            if (count > 2)
                            {
                                slr = ols.Learn(val, tval);
                                var val2 = slr.Slope;
                                var val3 = slr.Intercept;
                                var rsq = slr.CoefficientOfDetermination(val, tval);

                                var predicted = slr.Transform(val);
                                var squaredLoss = new SquareLoss(tval);
                                var spec_h = squaredLoss.Loss(predicted);

                                slr = ols.Learn(tval, val);
                                var val22 = slr.Slope;
                                var val33 = slr.Intercept;
                            }
                            count = 0;
                            // wns is a field set to the test sample count.
                            wns = all;

                            // vali1 and newPCASamples collect, per predicted test sample, the
                            // prediction, reference and difference for the validation list and the
                            // model's sample table.
                            var vali1 = new Validation();
                            newPCASamples = new ObservableCollection<PCASample>();
                            min = 1000000; max = -1000000; mean = 0; diff = 0; quadr = 0;
                            // The model's validation uses the first set size with the same window
                            // mean as the summary; results slot 0 supplies vali1.Lab.
                            for (var i = 0; i < all; i++)
                            {
                                if (Math.Abs(results2[i, j + run, 0, 0]) > 1e-05)
                                {
                                    val[count] = 0;
                                    for (int ga = staf - 1; ga < stof; ga++)
                                        val[count] += results2[i, j + run, 0, ga];

                                    val[count] /= stof - staf + 1;
                                    tval[count] = results2[i, j + run, 0, 0];
                                    if (results[i, j + run, 0] > max)
                                        max = results2[i, j + run, 0, 0];
                                    if (results[i, j + run, 0] < min)
                                        min = results2[i, j + run, 0, 0];
                                    mean += results2[i, j + run, 0, 0];
                                    diff += val[count] - tval[count];
                                    vali1.Pre[count] = (float)val[count];
                                    vali1.Lab[count] = results[i, j + run, 0];
                                    quadr += (float)((val[count] - tval[count]) * (val[count] - tval[count]));
                                    var vali3 = new PCASample();
                                    vali3.Position = i + 1;
                                    vali3.Name = tspc.l_samplename[i];
                                    vali3.Id = tspc.l_sampleid[i];
                                    vali3.Pre = val[count];
                                    vali3.Lab = results2[i, j + run, 0, 0];
                                    vali3.Diff = vali3.Pre - vali3.Lab;
                                    newPCASamples.Add(vali3);
                                    count++;
                                    vali1.All++;
                                }
                            }

                            mean /= count;
                            diff /= count;
                            if (count > 2)
                            {
                                slr = ols.Learn(val, tval);
                                var val4 = slr.Slope;
                                var val5 = slr.Intercept;
                                var rsq2 = slr.CoefficientOfDetermination(val, tval);

                                var predicted2 = slr.Transform(val);
                                var squaredLoss2 = new SquareLoss(tval);
                                var spec_h2 = squaredLoss2.Loss(predicted2);
                                slr = ols.Learn(tval, val);
                                var val44 = slr.Slope;
                                var val55 = slr.Intercept;

                                var dbm = new LOCALModel();
                                // The UID joins the creation time, the constituent name and
                                // key[1]; Position numbers models in the order they are added to
                                // newLOCALModels.
                                dbm.UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + tspc.const_name[j] + "-" + key[1];
                                dbm.Position = newLOCALModels.Count + 1;
                                dbm.Created = DateTime.Now;
                                dbm.Name = tspc.const_name[j];
                                dbm.Unit = "";
                                // The unit is copied only from a spectral database; with scores as
                                // inputs it stays empty.
                                if (aktivepcamodel == null && aktiveplsmodel == null)
                                    dbm.Unit = aktiveserie.constituents[i2].Unit;
                                dbm.SubType = "PLS";
                                if (mode2 == 2)
                                    dbm.SubType = "mPLS";
                                dbm.xUnit = aktiveserie.xUnit;
                                dbm.yUnit = aktiveserie.yUnit;
                                dbm.Ns = count;
                                dbm.Mean = (float)mean;
                                dbm.Sd = (float)sec;
                                dbm.Max = (float)max;
                                dbm.Min = (float)min;
                                dbm.Rmsep = (float)Math.Sqrt(quadr / count);
                                dbm.Bias = (float)diff;
                                if (count > 1)
                                    dbm.Sep = (float)Math.Sqrt(quadr / (count - 1) - diff * diff);
                                // RPD and RER divide the reference SD and the reference range by
                                // the root of the loss of the reference-on-prediction regression.
                                // sec still holds the SD from the last round of the set-size loop
                                // above.
                                dbm.Rpd = (float)Math.Round(sec / Math.Sqrt(spec_h2), 3);
                                dbm.Rer = (float)Math.Round((max - min) / Math.Sqrt(spec_h2), 3);
                                dbm.Slope = (float)val44;
                                dbm.R2 = (float)rsq2;
                                dbm.Eqa_nw = eqa_nw;
                                dbm.Mn = aktiveserie.Mn;
                                // For a model-based serie the wavelength settings come from the
                                // source model; Rf is its Nw over Eqa_nw in integer division, so
                                // 700 over 140 gives 5.
                                if (aktivepcamodel != null)
                                {
                                    dbm.Sw = aktivepcamodel.Sw;
                                    dbm.Ew = aktivepcamodel.Ew;
                                    dbm.Nw = aktivepcamodel.Nw;
                                    dbm.Dc = aktivepcamodel.Dc;
                                    dbm.Rf = aktivepcamodel.Nw / aktivepcamodel.Eqa_nw;
                                    dbm.Range = aktivepcamodel.Range;
                                    dbm.Database = aktivepcamodel.UID;
                                }
                                else if (aktiveplsmodel != null)
                                {
                                    dbm.Sw = aktiveplsmodel.Sw;
                                    dbm.Ew = aktiveplsmodel.Ew;
                                    dbm.Nw = aktiveplsmodel.Nw;
                                    dbm.Dc = aktiveplsmodel.Dc;
                                    dbm.Rf = aktiveplsmodel.Nw / aktiveplsmodel.Eqa_nw;
                                    dbm.Range = aktiveplsmodel.Range;
                                    dbm.Database = aktiveplsmodel.UID;
                                }
                                else
                                {
                                    dbm.Sw = aktiveserie.Sw;
                                    dbm.Ew = aktiveserie.Ew;
                                    dbm.Nw = aktiveserie.Nw;
                                    dbm.Dc = aktiveserie.Dc;
                                    dbm.Rf = para.rf;
                                    // Range stores the used range and both exclusion ranges in the
                                    // order: lower used, first exclusion, second exclusion, upper
                                    // used.
                                    dbm.Range = new[] { (float)para.swll, (float)para.swell, (float)para.swelu, (float)para.swe2ll, (float)para.swe2lu, (float)para.swlu };
                                    // A serie without a UID gets one from the current time so the
                                    // model can refer to its database; the change stays on the
                                    // shared aktiveserie.
                                    if (aktiveserie.UID == null || aktiveserie.UID.Length == 0)
                                        aktiveserie.UID = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now);
                                    dbm.Database = aktiveserie.UID;
                                }

                                dbm.NoSamples = para.NoSamples;
                                dbm.SelectionRule = para.selectionrule;
                                dbm.Source = aktiveserie.Name;
                                dbm.Nsdb = aktiveserie.Ns;
                                dbm.Mn = aktiveserie.Mn;
                                // With lab values as inputs, the model records the variable names
                                // and uses their count as Nw.
                                if (para.nw == 0)
                                {
                                    dbm.Variables = variables;
                                    dbm.Nw = variables.Length;
                                    dbm.Ew = spc.ew;
                                }
                                dbm.FStopFactor = stof;
                                dbm.FStartFactor = staf;
                                dbm.OutlierPasses = para.OutlierPasses;
                                dbm.TOutlier = para.TOutl;
                                dbm.HOutlier = para.HOutl;
                                dbm.CDOutlier = para.CDOutl;

                                // Der keeps the raw codes and Derivative a readable text whose
                                // parameters depend on the method: Norris shows three, ISI and SG
                                // show four.
                                dbm.Der = new[] { para.der, para.der0, para.der1, para.der2, para.der3 };
                                dbm.Derivative = para.der + "," + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                                if (para.der == 0)
                                    dbm.Derivative = " - ";
                                else if (para.der == 1)
                                    dbm.Derivative = "ISI: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                                else if (para.der == 2)
                                    dbm.Derivative = "Norris: " + para.der0 + "," + para.der1 + "," + para.der2;
                                else if (para.der == 3)
                                    dbm.Derivative = "SG: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;

                                dbm.Scatter = para.scatt;
                                if (para.scatt == 0)
                                    dbm.ScatterDesc = " - ";
                                else if (para.scatt == 1)
                                    dbm.ScatterDesc = "SNV detrend ";
                                else if (para.scatt == 2 || para.scatt == 102)
                                    dbm.ScatterDesc = "SNV ";
                                else if (para.scatt == 3)
                                    dbm.ScatterDesc = "detrend ";
                                else if (para.scatt == 4)
                                    dbm.ScatterDesc = "MSC ";
                                else if (para.scatt == 5)
                                    dbm.ScatterDesc = "EMSC ";
                                else if (para.scatt == 6)
                                    dbm.ScatterDesc = "Continuum removal ";
                                else if (para.scatt == 7)
                                    dbm.ScatterDesc = "Normalize ";
                                else if (para.scatt == 8)
                                    dbm.ScatterDesc = "Auto-scale ";
                                // MSC stores mscmean1, while EMSC and code 8 store mscmean1 and
                                // emsc_vector.
                                if (para.scatt == 4)
                                {
                                    dbm.ScatterCorrection = new float[1][];
                                    dbm.ScatterCorrection[0] = mscmean1;
                                }
                                else if (para.scatt == 5 || para.scatt == 8)
                                {
                                    dbm.ScatterCorrection = new float[2][];
                                    dbm.ScatterCorrection[0] = mscmean1;
                                    dbm.ScatterCorrection[1] = emsc_vector;
                                }
                                dbm.Mscmean = null;
                                dbm.Emscmean = null;
                                // The repeatability set's name, scale factor and UID are recorded;
                                // if the serie has no UID, one is created from the current time.
                                if (para.rserie != null)
                                {
                                    dbm.RepeatSet = para.rserie.Name;
                                    dbm.RFactor = para.PLSRfactor;
                                    if (para.rserie.UID == null || para.rserie.UID.Length == 0)
                                        para.rserie.UID = string.Format("{0:yyyyMMdd-HHmmss}", DateTime.Now);
                                    dbm.RepUID = para.rserie.UID;
                                }

                                dbm.samples = newPCASamples;

                                // Submodels cover every set size and every factor window: for stop
                                // i1 from 1 to StopFaktor and start i4 from 1 to i1 - 1, the
                                // prediction averages slots i4 to i1 - 1. StopFaktor 4 gives 6
                                // windows per size, and i4 2 with i1 4 averages slots 2 and 3,
                                // labelled start 3, stop 4. quadr2 tracks the lowest RMSEP.
                                var submodelCount = 0;
                                var quadr2 = (float)1000000;
                                for (var i = 0; i < para.sampleFac; i++)
                                {
                                    for (int i1 = 1; i1 < para.StopFaktor + 1; i1++)
                                    {
                                        for (int i4 = 1; i4 < i1; i4++)
                                        {
                                            count = 0;
                                            double spread = 0;
                                            float pre2 = 0f, diff2 = 0f, qu2 = 0f;
                                            var testIdx = new int[val.GetLength(0)];
                                            for (var i3 = 0; i3 < all; i3++)
                                            {
                                                if (Math.Abs(results2[i3, j + run, i, 0]) > 1e-05)
                                                {
                                                    val[count] = 0;
                                                    var terms = 0;
                                                    for (int ga = i4; ga < i1; ga++)
                                                    {
                                                        val[count] += results2[i3, j + run, i, ga];
                                                        terms++;
                                                    }
                                                    val[count] /= terms;
                                                    // h is the variance of one sample's predictions
                                                    // across the window; spread sums it over the test
                                                    // samples.
                                                    var h = 0d;
                                                    for (int ga = i4; ga < i1; ga++)
                                                        h += (results2[i3, j + run, i, ga] - val[count]) * (results2[i3, j + run, i, ga] - val[count]);
                                                    h /= terms;
                                                    tval[count] = results2[i3, j + run, i, 0];
                                                    testIdx[count] = i3;
                                                    spread += h;
                                                    pre2 += (float)val[count];
                                                    diff2 += (float)(val[count] - tval[count]);
                                                    qu2 += (float)((val[count] - tval[count]) * (val[count] - tval[count]));

                                                    count++;
                                                }
                                            }

                                            // If Learn throws, the message is discarded and slr
                                            // keeps the regression last assigned to it, which then
                                            // supplies R2 and Slope below.
                                            try
                                            {
                                                slr = ols.Learn(val, tval);
                                                var predicted3 = slr.Transform(val);
                                                var squaredLoss3 = new SquareLoss(val);
                                                var spec_h3 = squaredLoss3.Loss(predicted3);
                                            }
                                            catch (Exception a1)
                                            {
                                                var s = a1.Message;
                                            }

                                            var dbs = new LOCALSubmodel();
                                            submodelCount++;
                                            dbs.Pos = submodelCount;
                                            dbs.Startfactor = i4 + 1;
                                            dbs.Stopfactor = i1;

                                            dbs.Rmsep = (float)Math.Sqrt(qu2 / count);
                                            dbs.Bias = diff2 / count;
                                            if (count > 1)
                                            {
                                                dbs.Sep = (float)Math.Sqrt(qu2 / (count - 1) - dbs.Bias * dbs.Bias);
                                                dbs.Rpd = (float)Math.Round(dbm.Sd / dbs.Sep, 3);
                                            }
                                            if (dbs.Rmsep < quadr2)
                                                quadr2 = dbs.Rmsep;
                                            dbs.R2 = (float)slr.CoefficientOfDetermination(val, tval);
                                            dbs.Slope = (float)slr.Slope;

                                            if (i % 2 == 0)
                                                dbs.NoSamples = (int)(para.NoSamples * Math.Pow((Math.Sqrt(2)), i));
                                            else
                                                dbs.NoSamples = (int)(para.NoSamples * 1.5 * Math.Pow((Math.Sqrt(2)), i - 1));

                                            // Sd is the summed per-sample variance across the
                                            // window divided by n - 1.
                                            dbs.Sd = (float)(spread / (count - 1));

                                            // testIdx maps each position in val and tval back
                                            // to its test-sample index.
                                            for (int k2 = 0; k2 < val.GetLength(0); k2++)
                                            {
                                                // Each submodel stores, per test sample, the
                                                // prediction, reference, difference, t as difference
                                                // over SEP, and gH and nH at slot Startfactor - 1.
                                                var sam2 = new PCASample();
                                                sam2.Position = k2 + 1;
                                                sam2.Name = tspc.l_samplename[testIdx[k2]];
                                                sam2.Pre = val[k2];
                                                sam2.Lab = tval[k2];
                                                sam2.Diff = sam2.Pre - sam2.Lab;
                                                sam2.t = sam2.Diff / dbs.Sep;
                                                sam2.Hvalue = gHs[testIdx[k2], j + run, i, dbs.Startfactor - 1];
                                                sam2.nHvalue = nHs[testIdx[k2], j + run, i, dbs.Startfactor - 1];
                                                dbs.samples.Add(sam2);
                                            }

                                            dbm.submodels.Add(dbs);
                                        }
                                    }
                                }

                                // Every submodel whose RMSEP equals the lowest is marked Selected
                                // and written to the optimal columns of this constituent's summary
                                // row, beside the first size's block. With ties, the last one
                                // written stays in the sheet.
                                for (int p = 0; p < dbm.submodels.Count; p++)
                                {
                                    if (quadr2 == dbm.submodels[p].Rmsep)
                                    {
                                        dbm.submodels[p].Selected = true;
                                        worksheet.Cell(10 + j + run, 23).Value = dbm.submodels[p].NoSamples;
                                        worksheet.Cell(10 + j + run, 24).Value = dbm.submodels[p].Startfactor;
                                        worksheet.Cell(10 + j + run, 25).Value = dbm.submodels[p].Stopfactor;
                                        worksheet.Cell(10 + j + run, 27).Value = Math.Round(dbm.submodels[p].Rmsep, 3);
                                        worksheet.Cell(10 + j + run, 28).Value = Math.Round(dbm.submodels[p].Bias, 3);
                                        worksheet.Cell(10 + j + run, 29).Value = Math.Round(dbm.submodels[p].Sep, 3);
                                        worksheet.Cell(10 + j + run, 30).Value = Math.Round(dbm.submodels[p].R2, 2);
                                        worksheet.Cell(10 + j + run, 31).Value = Math.Round(dbm.submodels[p].Slope, 2);
                                        optimalvals.Add(dbm.Name + "\t" + dbm.submodels[p].NoSamples + "\t" + dbm.submodels[p].Startfactor + "\t" + dbm.submodels[p].Stopfactor + "\t" + Math.Round(dbm.submodels[p].Rmsep, 3).ToString("0.###") + "\t" + Math.Round(dbm.submodels[p].Bias, 3).ToString("0.###") + "\t" + Math.Round(dbm.submodels[p].Sep, 3).ToString("0.###") + "\t" + Math.Round(dbm.submodels[p].Slope, 3).ToString("0.##") + "\t" + Math.Round(dbm.submodels[p].R2, 3).ToString("0.##") + "\t" + Math.Round(dbm.submodels[p].H, 2).ToString("0.##"));
                                    }

                                    // Every submodel adds a line to the validation table, whether
                                    // selected or not.
                                    localvals.Add(dbm.Name + "\t" + dbm.submodels[p].NoSamples + "\t" + dbm.submodels[p].Startfactor + "\t" + dbm.submodels[p].Stopfactor + "\t" + Math.Round(dbm.submodels[p].Rmsep, 3).ToString("0.###") + "\t" + Math.Round(dbm.submodels[p].Bias, 3).ToString("0.###") + "\t" + Math.Round(dbm.submodels[p].Sep, 3).ToString("0.###") + "\t" + Math.Round(dbm.submodels[p].Slope, 3).ToString("0.##") + "\t" + Math.Round(dbm.submodels[p].R2, 3).ToString("0.##") + "\t" + Math.Round(dbm.submodels[p].H, 2).ToString("0.##"));
                                }

                                // Adds the model's position, name and UID as a line in section 0
                                // of the report.
                                var docpara2 = docu.Sections[0].AddParagraph();
                                var val6 = docpara2.AddText(dbm.Position + "\t" + dbm.Name + " \t" + dbm.UID);

                                dbm.Validated = "";
                                dbm.Alligator_version = "Created with Alligator version: " + version;

                                newLOCALModels.Add(dbm);

                                vali1.Name = tspc.const_name[j];
                                localvalidations.Add(vali1);
                            }
                        }
                    }
                }

                // The Predictions sheet gives each constituent a seven-column group at (j + run) *
                // 7 + 1, and each set size k a block starting at row k * (all + 10) + 1; with 20
                // test samples, k = 1 starts at row 31. Each predicted sample gets its reference,
                // window-mean prediction, difference, gH and nH.
                worksheet = workbook.Worksheets.ElementAt(1);
                for (var j = 0; j < tspc.nc; j++)
                {
                    var count = 0;
                    if (detaillog)
                    {
                        for (var k = 0; k < para.sampleFac; k++)
                        {
                            count = 0;
                            for (var i = 0; i < all; i++)
                            {
                                if (Math.Abs(results2[i, j + run, k, 0]) > 1e-05)
                                {
                                    count++;
                                }
                            }

                            if (k % 2 == 0)
                                NoSamples = (int)(para.NoSamples * Math.Pow((Math.Sqrt(2)), k));
                            else
                                NoSamples = (int)(para.NoSamples * 1.5 * Math.Pow((Math.Sqrt(2)), k - 1));

                            if (count > 0)
                            {
                                int iij = k * (all + 10);

                                worksheet.Cell(1 + iij, (j + run) * 7 + 1).Value = "# of samples in LOCAL: ";
                                worksheet.Cell(1 + iij, (j + run) * 7 + 4).Value = NoSamples;

                                worksheet.Cell(2 + iij, (j + run) * 7 + 1).Value = tspc.const_name[j];

                                worksheet.Cell(4 + iij, (j + run) * 7 + 1).Value = "Sample name";
                                worksheet.Cell(4 + iij, (j + run) * 7 + 2).Value = "Ref";
                                worksheet.Cell(4 + iij, (j + run) * 7 + 3).Value = "NIRS";
                                worksheet.Cell(4 + iij, (j + run) * 7 + 4).Value = "Diff";
                                worksheet.Cell(4 + iij, (j + run) * 7 + 5).Value = "gH";
                                worksheet.Cell(4 + iij, (j + run) * 7 + 6).Value = "nH";

                                for (var i = 0; i < all; i++)
                                    if (Math.Abs(results2[i, j + run, k, 0]) > 1e-05)
                                    {
                                        float sum = 0;
                                        count = 0;
                                        // This loop starts at staf - 1, as the summary does, so the
                                        // detailed prediction averages over slots staf - 1 through
                                        // stof - 1.
                                        for (int l = staf - 1; l < stof; l++)
                                        {
                                            sum += results2[i, j + run, k, l];
                                            count++;
                                        }

                                        worksheet.Cell(5 + iij, (j + run) * 7 + 1).Value = tspc.l_samplename[i];
                                        worksheet.Cell(5 + iij, (j + run) * 7 + 2).Value = Math.Round(results2[i, j + run, k, 0], 3);
                                        worksheet.Cell(5 + iij, (j + run) * 7 + 3).Value = Math.Round((sum / count), 3);
                                        worksheet.Cell(5 + iij, (j + run) * 7 + 4).Value = Math.Round((sum / count) - results2[i, j + run, k, 0], 3);
                                        worksheet.Cell(5 + iij, (j + run) * 7 + 5).Value = Math.Round(gHs[i, j + run, k, staf - 1], 3);
                                        worksheet.Cell(5 + iij, (j + run) * 7 + 6).Value = Math.Round(nHs[i, j + run, k, staf - 1], 3);

                                        // iij moves down one row for each predicted sample inside
                                        // the block.
                                        iij++;
                                    }
                            }
                        }
                    }
                }

                // Predictions optimal repeats that layout for the submodel selected in the
                // summary, reading its set size and factor window back from summary columns 23 to
                // 25.
                worksheet = workbook.Worksheets.ElementAt(2);
                for (var j = 0; j < tspc.nc; j++)
                {
                    var count = 0;

                    if (detaillog)
                    {
                        count = 0;
                        for (var i = 0; i < all; i++)
                        {
                            if (Math.Abs(results2[i, j + run, 0, 0]) > 1e-05)
                            {
                                count++;
                            }
                        }

                        if (count > 0)
                        {
                            int sel = 0;
                            // The ratio of the selected set size to the base size picks the
                            // variation index along the series 1, 1.5, 2, 3, 4, 6, 8 and so on.
                            // Example: base 100 and selected 300 give ratio 3 and index 3. A ratio
                            // matching none within 0.1 leaves index 0, and the summary cell must
                            // hold a number for this cast.
                            float ratio = (float)(int)(double)workbook.Worksheets.ElementAt(0).Cell(10 + j + run, 23).Value / (float)para.NoSamples;
                            if (Math.Abs(ratio - 1d) < 0.1)
                                sel = 0;
                            else if (Math.Abs(ratio - 1.5) < 0.1)
                                sel = 1;
                            else if (Math.Abs(ratio - 2f) < 0.1)
                                sel = 2;
                            else if (Math.Abs(ratio - 3f) < 0.1)
                                sel = 3;
                            else if (Math.Abs(ratio - 4f) < 0.1)
                                sel = 4;
                            else if (Math.Abs(ratio - 6f) < 0.1)
                                sel = 5;
                            else if (Math.Abs(ratio - 8f) < 0.1)
                                sel = 6;
                            else if (Math.Abs(ratio - 12f) < 0.1)
                                sel = 7;
                            else if (Math.Abs(ratio - 16f) < 0.1)
                                sel = 8;
                            else if (Math.Abs(ratio - 24f) < 0.1)
                                sel = 9;
                            else if (Math.Abs(ratio - 32f) < 0.1)
                                sel = 10;

                            int i = 0;

                            worksheet.Cell(1 + i, (j + run) * 7 + 1).Value = "# of samples in LOCAL: ";
                            // Set size, start factor and stop factor are copied into row 1, and
                            // the window is read back from these copies: slots start - 1 to stop -
                            // 1.
                            worksheet.Cell(1 + i, (j + run) * 7 + 4).Value = workbook.Worksheets.ElementAt(0).Cell(10 + j + run, 23).Value;
                            worksheet.Cell(1 + i, (j + run) * 7 + 5).Value = workbook.Worksheets.ElementAt(0).Cell(10 + j + run, 24).Value;
                            worksheet.Cell(1 + i, (j + run) * 7 + 6).Value = workbook.Worksheets.ElementAt(0).Cell(10 + j + run, 25).Value;

                            worksheet.Cell(2 + i, (j + run) * 7 + 1).Value = tspc.const_name[j];

                            worksheet.Cell(4 + i, (j + run) * 7 + 1).Value = "Sample name";
                            worksheet.Cell(4 + i, (j + run) * 7 + 2).Value = "Ref";
                            worksheet.Cell(4 + i, (j + run) * 7 + 3).Value = "NIRS";
                            worksheet.Cell(4 + i, (j + run) * 7 + 4).Value = "Diff";
                            worksheet.Cell(4 + i, (j + run) * 7 + 5).Value = "gH";
                            worksheet.Cell(4 + i, (j + run) * 7 + 6).Value = "nH";

                            for (var k = 0; k < all; k++)
                                if (Math.Abs(results2[k, j + run, 0, 0]) > 1e-05)
                                {
                                    float sum = 0;
                                    count = 0;
                                    // The window bounds are read from this sheet's own row 1 cells
                                    // for every sample, with the start bound also giving the gH
                                    // and nH slot.
                                    for (int l = (int)(double)worksheet.Cell(1, (j + run) * 7 + 5).Value - 1; l < (int)(double)worksheet.Cell(1, (j + run) * 7 + 6).Value; l++)
                                    {
                                        sum += results2[k, j + run, sel, l];
                                        count++;
                                    }
                                    worksheet.Cell(5 + i, (j + run) * 7 + 1).Value = tspc.l_samplename[k];
                                    worksheet.Cell(5 + i, (j + run) * 7 + 2).Value = Math.Round(results2[k, j + run, sel, 0], 3);
                                    worksheet.Cell(5 + i, (j + run) * 7 + 3).Value = Math.Round(sum / count, 3);
                                    worksheet.Cell(5 + i, (j + run) * 7 + 4).Value = Math.Round(sum / count - results2[k, j + run, sel, 0], 3);
                                    worksheet.Cell(5 + i, (j + run) * 7 + 5).Value = Math.Round(gHs[k, j + run, sel, (int)(double)worksheet.Cell(1, (j + run) * 7 + 5).Value - 1], 3);
                                    worksheet.Cell(5 + i, (j + run) * 7 + 6).Value = Math.Round(nHs[k, j + run, sel, (int)(double)worksheet.Cell(1, (j + run) * 7 + 5).Value - 1], 3);

                                    i++;
                                }
                        }
                    }
                }
            }

            // After all passes, the test statistics, every submodel and the selected submodels are
            // written to the report as tab-separated tables.
            doc.WriteToDocument(docu, "\n\nTest set: " + para.tname, false);
            doc.WriteToDocument(docu, string.Join("\n", paraList.ToArray()), false);
            doc.WriteToDocument(docu, "", false);
            doc.WriteToDocument(docu, "Validation", false);
            doc.WriteToDocument(docu, string.Join("\n", localvals.ToArray()), false);
            doc.WriteToDocument(docu, "", false);
            doc.WriteToDocument(docu, "Validation with optimal factors stettings", false);
            doc.WriteToDocument(docu, string.Join("\n", optimalvals.ToArray()), false);

            // With the detailed log, the workbook is saved while a wait box is shown; without it,
            // the workbook is not saved here.
            if (detaillog)
            {
                var w2 = new HourGlassMessageBox("Saving detailed output file: " + XLSXfilename, "Please wait");

                workbook.SaveAs(XLSXfilename);
                w2.Close();
            }
        }
    }
}
