/*
 * Predicts each constituent of each test spectrum with a local model. The database's reference
 * samples are ranked by similarity to the test spectrum, using pretreated spectral points or PLS
 * or PCA scores. The closest ones are kept and fitted with a PLS model, or with least squares on
 * scores, with optional repeat-series rows and outlier removal passes. Results go into shared
 * jagged arrays indexed by sample, constituent and model size, and a detailed workbook is built at
 * the same time: a summary sheet, a predictions sheet and one sheet per constituent. After each
 * sample the output line is placed in woutput, progress is reported, and a cleared running flag
 * stops the loop. On completion the timing log becomes e.Result and the workbook is saved.
 */
using System.Collections.Generic;
using System;
using System.Data.SQLite;
using System.Windows;
using System.ComponentModel;
using RDotNet;
using IronPython.Runtime.Operations;

using IronPython.Hosting;
using System.Linq;
using System.Windows.Media;
using Microsoft.Scripting.Hosting;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Models.Regression.Linear;
using Accord.MachineLearning;
using Microsoft.Win32;
using System.Linq.Expressions;
using System.Speech.Synthesis;

using Accord.Statistics.Links;
using Accord.Statistics.Analysis;
using OxyPlot.Wpf;
using OxyPlot.Axes;
using ClosedXML.Excel;

namespace GarteTix
{
    public partial class PredictionNew
    {
#pragma warning disable IDE0060
        /// <summary>
        /// Background worker that predicts every constituent (k) for every test spectrum (i) in the
        /// Spectra passed as e.Argument. For each pair it ranks the database samples by similarity,
        /// keeps the best NoSamples[k], fits a local model with up to OutlierPasses[k] outlier
        /// removal passes, and stores the result in l_erg, l_H, l_nH and l_scores. Index 0 of each
        /// per-factor array holds the final value, and index n holds the result for model size n.
        /// </summary>
        public void worker41_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // running is the shared stop flag tested after every sample. Setting it to false
                // from outside ends the run after the sample in progress, and stopped is set to
                // true so the caller can tell that the run ended early.
                running = true;
                stopped = false;
                // The argument must be a Spectra. Any other object makes this cast throw, which
                // the catch at the end turns into a message box, so nothing is computed or saved.
                Spectra labspekt = (Spectra)e.Argument;

                // cSpekt receives row i of the test matrix for each sample. Every constituent
                // copies it into its own cSpekt1 before standardisation, resampling or
                // pretreatment, so one constituent's treatment does not carry into the next.
                float[] cSpekt = new float[labspekt.nw];
                float[] cSpekt0 = new float[labspekt.nw];
                float[] Dif = new float[labspekt.nw];
                float[] spec = new float[labspekt.nw];
                // Each result array is indexed [test sample][constituent][model size]. Only the
                // outer level is sized here. The inner levels are created inside the loops once nc
                // and maxFactor for the constituent are known.
                l_erg = new float[labspekt.ns][][];
                l_H = new float[labspekt.ns][][];
                l_nH = new float[labspekt.ns][][];
                l_Neighbor = new string[labspekt.ns][][];
                l_scores = new float[labspekt.ns][][];
                // dt1 is reused for every timestamp. timer collects the timing log, which is
                // printed to the console and returned as e.Result when the run completes.
                DateTime dt1 = DateTime.Now;
                string timer = "Start 2:" + string.Format("{0:mm:ss.fff}", dt1) + "\n";
                // The file name carries the start time to the second and sits in the folder held
                // by pathname. On a completed run, pathname is replaced by this full file path at
                // the end.
                string save_file = pathname + "\\" + "LOCAL_detailed_output_" + string.Format("{0:yyyyMMdd-HHmmss}", dt1) + ".xlsx";
                // Sheet positions are fixed by the order of creation: index 0 is Summary, index 1
                // is Predictions, and constituent k uses index k + 2. Later code fetches sheets by
                // position, so this order must not change.
                var workbook = new XLWorkbook();
                var worksheet = workbook.Worksheets.Add("Summary");
                worksheet = workbook.Worksheets.Add("Predictions");

                // Both are declared outside the sample loop so the chosen database and its
                // pretreated matrix can be reused. If l_db[k] is null, the database carried over
                // from an earlier constituent stays in use, so a database must have been set
                // before cdbspekt is first read.
                Spectra cdbspekt = null;
                float[,] pdbspekt = null;
                for (int i = 0; i < labspekt.ns; i++)
                {
                    // The per-sample timestamp heads this sample's section of the timing log.
                    dt1 = DateTime.Now;
                    timer += "\nProbe     " + (i + 1) + ":                " + string.Format("{0:mm:ss.fff}", dt1) + "\n";
                    // text builds the output line for this sample: position over total, a tab, the
                    // sample name, then each constituent's final prediction appended
                    // tab-separated. It is handed to woutput before progress is reported.
                    string text = "\n" + (i + 1) + "/" + labspekt.ns + "\t" + labspekt.l_samplename[i];

                    // One slot per constituent. A constituent skipped because it has no lab column
                    // still has its inner arrays allocated below, so they read as zeros.
                    l_erg[i] = new float[nc][];
                    l_H[i] = new float[nc][];
                    l_nH[i] = new float[nc][];
                    l_Neighbor[i] = new string[nc][];
                    l_scores[i] = new float[nc][];

                    // Copies row i of the two-dimensional test matrix into the one-dimensional
                    // buffer that the standardisation and resampling steps take.
                    for (int j = 0; j < labspekt.nw; j++)
                    {
                        cSpekt[j] = labspekt.l_spect[i, j];
                    }
                    // rs is the repeat series for the current constituent. rserie_sp is sized and
                    // filled only when rs is not null, and it is read only under the same
                    // condition.
                    Serie rs = null;
                    float[,] rserie_sp = null;
                    for (int k = 0; k < nc; k++)
                    {
                        // A fresh copy per constituent. The standardisation step may replace this
                        // array, the spline step overwrites its first nw[k] values, and
                        // pretreatment returns a new array.
                        float[] cSpekt1 = new float[labspekt.nw];

                        for (int l = 0; l < labspekt.nw; l++)
                        {
                            cSpekt1[l] = cSpekt[l];

                        }

                        // The result arrays are sized to the larger of the two stop factors,
                        // because both the prediction range and the validation range index into
                        // them.
                        maxFactor = Math.Max(StopFactor[k], FStopFactor[k]);

                        // These five values describe the test spectrum's grid: point count, the
                        // nw1 index, start, end and step. They start from the test set and may be
                        // replaced by standardisation and then by resampling onto the model grid.
                        // Range filters and pretreatment use whatever grid they end on.
                        int wave = labspekt.nw;
                        int dj = labspekt.nw1;
                        float ssw = labspekt.sw;
                        float sew = labspekt.ew;
                        float swi = labspekt.wi;
                        // pItype is handed to PLShome as its model type. It is 2 when subtype[k]
                        // is exactly "mPLS" and 0 for anything else.
                        int pItype = 0;
                        if (subtype[k] == "mPLS") pItype = 2;
                        dt1 = DateTime.Now;
                        timer += "Start Merkmal " + (k + 1) + ":             " + string.Format("{0:mm:ss.fff}", dt1) + " select from db only with lab data\n";
                        // On the first sample the constituent's sheet does not exist yet, so it is
                        // created and named from the constituent number and nameeqa[k]. Later
                        // samples fetch it by position. Example: with the two fixed sheets,
                        // constituent k = 1 lives at index 3.
                        if (workbook.Worksheets.Count < k + 3) worksheet = workbook.Worksheets.Add((k + 1) + " " + nameeqa[k]); else worksheet = (workbook.Worksheets).ElementAt(k + 2);
                        // Per-sample detail is written only for the first 100 samples, with five
                        // columns per sample (sample i starts at column i*5+1).
                        if (i < 100)
                        {
                            // Example: sample i = 2 uses columns 11 to 15. Labels go in the first
                            // and third columns of the block, and the matching values go in the
                            // fourth column of the same rows.
                            worksheet.Cell(1, i * 5 + 1).Value = "To predict:";
                            worksheet.Cell(1, i * 5 + 3).Value = "Ref:";
                            worksheet.Cell(2, i * 5 + 3).Value = "Pre:";
                            worksheet.Cell(3, i * 5 + 3).Value = "gH:";
                            worksheet.Cell(4, i * 5 + 3).Value = "nH:";
                            worksheet.Cell(2, i * 5 + 1).Value = labspekt.l_samplename[i];
                        }
                        // maxFactor is a shared field recomputed for each constituent. The arrays
                        // take its value at this point. A later cap (lab-value or score databases)
                        // shrinks maxFactor but not these arrays, so indices up to StopFactor or
                        // FStopFactor minus one still fit.
                        l_erg[i][k] = new float[maxFactor];
                        l_H[i][k] = new float[maxFactor];
                        l_nH[i][k] = new float[maxFactor];
                        l_Neighbor[i][k] = new string[maxFactor];
                        l_scores[i][k] = new float[maxFactor];

                        if (l_db[k] != null)
                        {
                            // cdbspekt and pdbspekt carry over between constituents and samples.
                            // After the last constituent of the previous sample, pdbspekt holds
                            // that constituent's pretreatment. It is therefore rebuilt on the
                            // first sample, when this constituent's database is not the one
                            // carried over, or when its scatter or derivative settings differ
                            // from the last constituent's.
                            if (i == 0 || cdbspekt != l_db[k] || (scatt[k] != scatt[nc - 1] || der[k, 0] != der[nc - 1, 0] || der[k, 1] != der[nc - 1, 1] || der[k, 2] != der[nc - 1, 2] || der[k, 3] != der[nc - 1, 3] || der[k, 4] != der[nc - 1, 4]))
                            {
                                cdbspekt = l_db[k];
                                // The matrix overload of pretreatment returns a treated copy of
                                // the whole database for constituent k, using cdbspekt.nw1 as its
                                // index argument. The result is what every CVSample's Inn is
                                // filled from below.
                                pdbspekt = pretreatment(cdbspekt.l_spect, cdbspekt.ns, cdbspekt.nw, k, cdbspekt.nw1);
                            }
                        }
                        // The pretreatment settings changed from the previous constituent, so the
                        // database spectra must be treated again.
                        if (k > 0 && (scatt[k] != scatt[k - 1] || der[k, 0] != der[k - 1, 0] || der[k, 1] != der[k - 1, 1] || der[k, 2] != der[k - 1, 2] || der[k, 3] != der[k - 1, 3] || der[k, 4] != der[k - 1, 4]))
                        {
                            pdbspekt = pretreatment(cdbspekt.l_spect, cdbspekt.ns, cdbspekt.nw, k, cdbspekt.nw1);
                        }
                        // Each constituent takes its own repeat series, or none.
                        rs = rserie[k];
                        if (rs != null)
                        {
                            // Sized to the repeat series' own sample and point counts. It is
                            // filled from rs.samples after the grid steps and then pretreated with
                            // the same index dj as the test spectrum.
                            rserie_sp = new float[rs.Ns, rs.Nw];
                        }
                        // A database with no spectral points is used as a table of lab values. The
                        // columns named in variables[k] become the inputs, on a unit grid (wi = 1,
                        // ew = nw).
                        if (cdbspekt.nw == 0)
                        {
                            // The conversion changes the database object in place, so it runs
                            // once. On later samples nw is no longer 0, the lab-value matrix is
                            // reused, and the rebuild conditions above pretreat that matrix.
                            cdbspekt.nw = variables[k].Length;
                            cdbspekt.l_spect = new float[cdbspekt.ns, cdbspekt.nw];
                            cdbspekt.ew = cdbspekt.nw;
                            cdbspekt.wi = 1;
                            // found[l] marks whether requested variable l was matched, and count
                            // is the next column to fill. Example: variables {"a","b"} with a
                            // database holding columns "B" and "A" puts A's lab values in column 0
                            // and B's in column 1.
                            bool[] found = new bool[cdbspekt.nw];
                            int count = 0;
                            for (int l = 0; l < variables[k].Length; l++)
                            {
                                for (int m = 0; m < cdbspekt.nc; m++)

                                {
                                    // Names are compared without regard to case. The columns are
                                    // packed in the order of variables[k], not the order in the
                                    // database.
                                    if (cdbspekt.const_name[m].ToLower() == variables[k][l].ToLower())
                                    {
                                        found[l] = true;
                                        for (int n = 0; n < cdbspekt.ns; n++)
                                        {
                                            cdbspekt.l_spect[n, count] = cdbspekt.l_lab[n, m];
                                        }
                                        count++;
                                    }
                                }
                            }
                            // found.Min() is false if any requested variable was not matched. The
                            // list of found flags is then shown, and the whole worker returns
                            // without saving the workbook or setting e.Result.
                            if (!found.Min())
                            {
                                // The message has one row per requested variable: its 1-based
                                // position, the found flag and the requested name.
                                string ans = "Pos.\tfound\tVariable\n";
                                for (int n = 0; n < variables[k].Length; n++)
                                {
                                    ans += (n + 1) + "\t" + found[n] + "\t" + variables[k][n] + "\n";
                                }
                                System.Windows.MessageBox.Show(ans);
                                return;
                            }
                            // The pretreated matrix was built before this conversion, with no
                            // columns, so it is built again from the lab values.
                            pdbspekt = pretreatment(cdbspekt.l_spect, cdbspekt.ns, cdbspekt.nw, k, cdbspekt.nw1);
                            // A model cannot use more factors than there are input variables.
                            maxFactor = Math.Min(maxFactor, cdbspekt.nw);
                        }
                        // The start of fileinfo selects the mode for the rest of this constituent:
                        // "PLS scores", "PCA scores", or spectra for anything else. The same
                        // prefix test is repeated at each branch below, so all branches agree.
                        if (cdbspekt.fileinfo.StartsWith("PLS scores") || cdbspekt.fileinfo.StartsWith("PCA scores"))
                        {
                            // Score databases likewise cap the factor count at the number of
                            // stored scores.
                            maxFactor = Math.Min(maxFactor, cdbspekt.nw);
                        }
                        // db holds one CVSample per usable reference: name, ID, the pretreated row
                        // as Inn, the lab value as Out and a running position. Its order is the
                        // database order, which X relies on below.
                        List<CVSample> db = new List<CVSample>();

                        int dp = 0;
                        // spalte becomes the lab column whose name equals nameeqa[k] exactly.
                        // Unlike the variable matching above, this comparison is case-sensitive,
                        // and if a name repeats, the last matching column wins.
                        int spalte = -1;
                        for (int col = 0; col < cdbspekt.nc; col++)
                        {
                            if (nameeqa[k] == cdbspekt.const_name[col]) spalte = col;
                        }
                        // A constituent with no lab column in the database is skipped. Its result
                        // arrays stay zero-filled.
                        if (spalte == -1) continue;
                        for (int n = 0; n < cdbspekt.ns; n++)
                        {
                            // Only positive lab values count as reference data. Zero or negative
                            // values are treated as missing. Position is 1-based in the order
                            // samples are accepted.
                            if (cdbspekt.l_lab[n, spalte] > 0d)
                            {
                                // Inn starts as the full pretreated row. It is replaced below by a
                                // decimated, masked or score vector, so the full rows are kept
                                // separately in X.
                                CVSample cal = new CVSample();
                                cal.Name = cdbspekt.l_samplename[n];
                                cal.ID = cdbspekt.l_sampleid[n];
                                cal.Inn = new double[cdbspekt.nw];
                                for (int m = 0; m < cdbspekt.nw; m++)
                                {
                                    cal.Inn[m] = pdbspekt[n, m];
                                }
                                cal.Out = (double)cdbspekt.l_lab[n, spalte];
                                dp++;
                                cal.Position = dp;
                                db.Add(cal);
                            }

                        }

                        // X keeps every accepted reference's full pretreated row, with row m
                        // belonging to db[m]. The later loops rebuild Inn and Inn2 from X after
                        // Inn has been replaced.
                        float[,] X = new float[dp, cdbspekt.nw];
                        int[] position2 = new int[wave];
                        for (int j = 0; j < wave; j++)
                        {
                            position2[j] = 0;
                        }

                        timer += " " + (k + 1) + ":                          " + string.Format("{0:mm:ss.fff}", DateTime.Now) + " std spectra\n";
                        bool dif_steps = false;
                        // When standardisation is on, the test spectrum may come back on a
                        // different grid. In that case wave, ssw, sew, swi and dj all change
                        // together.
                        if (std_flag[k])
                        {
                            // matchstdspc receives the raw spectrum with the test set's grid and
                            // the current working grid, and returns an STDans. Its spectrum and
                            // grid values replace the working ones here, so every later step sees
                            // the standardised spectrum on the returned grid.
                            STDans stdans = matchstdspc(cSpekt, labspekt.sw, labspekt.ew, labspekt.wi, labspekt.nw, k, wave, ssw, sew, swi, dj);
                            cSpekt1 = stdans.specta; wave = stdans.wave; ssw = stdans.ssw; sew = stdans.sew; swi = stdans.swi; dj = stdans.dcj;
                        }
                        else
                        {
                            // Without standardisation the working copy is reset to the raw
                            // spectrum and the grid keeps the test set's values.
                            for (int j = 0; j < wave; j++)
                            {
                                cSpekt1[j] = cSpekt[j];
                            }
                        }
                        // Copies X back from the references' Inn rows, which at this point are
                        // still the full-width pretreated rows set when db was built.
                        for (int m = 0; m < dp; m++)
                        {
                            for (int n = 0; n < cdbspekt.nw; n++)
                            {
                                X[m, n] = (float)db[m].Inn[n];
                            }
                        }
                        if (rs != null)
                        {
                            // Row m of rserie_sp is the spectrum of rs.samples[m]. This requires
                            // rs.samples to hold at least rs.Ns entries of at least rs.Nw points
                            // each.
                            for (int m = 0; m < rs.Ns; m++)
                            {
                                for (int n = 0; n < rs.Nw; n++)
                                {
                                    rserie_sp[m, n] = rs.samples[m].Spect[n];
                                }
                            }
                        }
                        if (i < 100)
                        {
                            // The neighbour list starts at row 7 below these headers, with one row
                            // per kept reference.
                            worksheet.Cell(6, i * 5 + 1).Value = "Selected samples:";
                            worksheet.Cell(6, i * 5 + 2).Value = "ID:";
                            worksheet.Cell(6, i * 5 + 3).Value = "Value:";
                            worksheet.Cell(6, i * 5 + 4).Value = "Correl:";
                        }
                        timer += " " + (k + 1) + ":                          " + string.Format("{0:mm:ss.fff}", DateTime.Now) + " math treatment spectra\n";
                        // If start, end and step all match the model grid within 0.01, no
                        // resampling is needed. Otherwise the spectrum is splined onto the model
                        // grid sw[k] + m*wi[k].
                        if (Math.Abs(sw[k] - ssw) < 0.01 && Math.Abs(sew - ew[k]) < 0.01 && Math.Abs(swi - wi[k]) < 0.01)
                        {
                        }
                        else
                        {
                            // stdwave gives the wavelength of each current point and resp its
                            // value. speiw first holds the model grid's nw[k] wavelengths and then
                            // receives the spline values at them. cSpekt1 must have room for nw[k]
                            // points.
                            float[] stdwave = new float[wave];
                            float[] resp = new float[wave];
                            float[] speiw = new float[nw[k]];
                            for (int m = 0; m < wave; m++)
                            {
                                stdwave[m] = ssw + m * swi;
                                resp[m] = cSpekt1[m];
                            }
                            for (int m = 0; m < nw[k]; m++) speiw[m] = sw[k] + m * wi[k];

                            // SpLine fits through the (stdwave, resp) pairs and returns the values
                            // at the positions in its third argument.
                            speiw = SpLine(stdwave, resp, speiw);
                            for (int m = 0; m < nw[k]; m++) cSpekt1[m] = speiw[m];
                            // dj is a point index on the old grid and is mapped to the model grid.
                            // Example: ssw = 400, swi = 2 and dj = 50 give 500. With sw[k] = 410
                            // and wi[k] = 2, this matches m = 45. A start before the model's first
                            // point maps to 0.
                            if (dj * swi + ssw < sw[k]) dj = 0;
                            else
                            {
                                // Scans the model grid for a point within 0.01 of the old start
                                // wavelength. If no point matches, dj keeps its value from the old
                                // grid.
                                for (int m = 0; m < nw[k]; m++)
                                {

                                    if (Math.Abs(dj * swi + ssw - (sw[k] + m * wi[k])) < 0.01)
                                    {

                                        dj = m;
                                        // Setting m to the loop limit ends the search at the first
                                        // match.
                                        m = nw[k];
                                    }
                                }
                            }

                            // From here on the working grid is the model grid. The range filters
                            // below compute wavelengths as ssw + m * swi, so they depend on this
                            // update.
                            wave = nw[k];
                            ssw = sw[k]; sew = ew[k]; swi = wi[k];
                        }

                        // The single-spectrum overload of pretreatment treats wave points of the
                        // test spectrum for constituent k with index dj. This puts the test
                        // spectrum on the same footing as the pretreated database rows.
                        cSpekt1 = pretreatment(cSpekt1, wave, k, dj);
                        if (rs != null)
                        {
                            // The repeat matrix is treated as cdbspekt.nw points wide. This
                            // assumes the repeat spectra are on the database grid, just as the
                            // test spectrum has been brought onto the model grid.
                            rserie_sp = pretreatment(rserie_sp, rs.Ns, cdbspekt.nw, k, dj);
                        }

                        int factors = 0;
                        // Counts every rf[k]-th point from preoffset, leaving out the last
                        // postoffset points. Example: nw = 100, preoffset = 2, postoffset = 3 and
                        // rf = 4 keep m = 2, 6, ..., 94, which is 24 points.
                        for (int m = preoffset; m < nw[k]; m++)
                        {
                            if ((m - preoffset) % rf[k] == 0 && m < (nw[k] - postoffset)) factors++;
                        }
                        int count_rfactors = 0;
                        // range[k] holds six wavelengths. A point is kept inside [range0, range5]
                        // but outside the open gaps (range1, range2) and (range3, range4). The
                        // boundaries themselves are kept. This filter must stay identical at each
                        // place it is repeated, or spekt1 and Inn2 stop lining up.
                        for (int m = preoffset; m < nw[k]; m++)
                        {
                            if ((m - preoffset) % rf[k] == 0 && m < (nw[k] - postoffset) && (ssw + m * swi) >= range[k][0] && (ssw + m * swi) <= range[k][5])
                                if ((ssw + m * swi) <= range[k][1] || (ssw + m * swi) >= range[k][2])
                                    if ((ssw + m * swi) <= range[k][3] || (ssw + m * swi) >= range[k][4]) count_rfactors++;
                        }


                        // spekt1 holds only the test spectrum's kept points, in ascending index
                        // order. It is compared point by point with each reference's Inn2, which
                        // is filled with the same filter and order.
                        float[] spekt1 = new float[count_rfactors];
                        int count_helper = 0;
                        for (int m = preoffset; m < nw[k]; m++)
                        {
                            if ((m - preoffset) % rf[k] == 0 && m < (nw[k] - postoffset) && (ssw + m * swi) >= range[k][0] && (ssw + m * swi) <= range[k][5])
                                if ((ssw + m * swi) <= range[k][1] || (ssw + m * swi) >= range[k][2])
                                    if ((ssw + m * swi) <= range[k][3] || (ssw + m * swi) >= range[k][4])
                                    {
                                        spekt1[count_helper] = cSpekt1[m];
                                        count_helper++;
                                    }
                        }

                        timer += " " + (k + 1) + ":                          " + string.Format("{0:mm:ss.fff}", DateTime.Now) + " math treatment spectra 3\n";
                        // Unlike spekt1, this keeps all decimated points, including those in
                        // excluded regions. Those regions are zeroed only in the database inputs
                        // (Inn) and the repeat series.
                        float[] cdbspekt1 = new float[factors];
                        // Point m of the decimated test spectrum is original index m * rf[k] +
                        // preoffset. Example: preoffset 2 and rf 4 take indices 2, 6, 10 and so
                        // on. The references' Inn below uses the same mapping, so positions line
                        // up for regression.
                        for (int m = 0; m < factors; m++)
                        {
                            cdbspekt1[m] = cSpekt1[m * rf[k] + preoffset];
                        }
                        // In spectra mode spec is the decimated test spectrum. In the two score
                        // modes it is replaced by the computed score vector, which then becomes
                        // the test input.
                        spec = cdbspekt1;
                        if (cdbspekt.fileinfo.StartsWith("PLS scores"))
                        {

                            // One score per weight vector, starting at zero. Example: three weight
                            // vectors give a three-score vector. The later distance loops read the
                            // first factor[k] of these, so factor[k] may not exceed
                            // weights[k].Length.
                            float[] pls1score = new float[weights[k].Length];
                            for (int j = 0; j < weights[k].Length; j++)
                            {
                                for (int m = 0; m < factors; m++)
                                {
                                    // The score is the mean-centred decimated spectrum projected
                                    // onto each weight vector, so spec must have the same length
                                    // and order as pls1mean[k].
                                    pls1score[j] += (spec[m] - pls1mean[k][m]) * weights[k][j][m];
                                }
                            }
                            // The maxFactor-long array allocated for l_scores is replaced by the
                            // score vector. The distance loops read l_scores[i][k], so they use
                            // these scores.
                            l_scores[i][k] = pls1score;
                            spec = pls1score;


                        }
                        else if (cdbspekt.fileinfo.StartsWith("PCA scores"))
                        {
                            // The score count follows Eigenvalues.Length. The means, standard
                            // deviations and eigenvalues used here are single fields, not indexed
                            // by k, while the weights come from weights[k].
                            float[] pcascore = new float[Eigenvalues.Length];
                            for (int j = 0; j < Eigenvalues.Length; j++)
                            {
                                // m and n advance together. m indexes the mean, the standard
                                // deviation and the weights, and n indexes the spectrum.
                                for (int m = 0, n = 0; n < spec.Length; n++)
                                {
                                    // A near-zero standard deviation is left unscaled so that the
                                    // division cannot blow up.
                                    if (Math.Abs(pcasd[m]) > 0.0000001)
                                        pcascore[j] += ((spec[n] - pcamean[m]) / pcasd[m]) * weights[k][j][m];
                                    else
                                        pcascore[j] += ((spec[n] - pcamean[m])) * weights[k][j][m];
                                    m += 1;
                                }
                            }
                            l_scores[i][k] = pcascore;
                            spec = pcascore;


                        }
                        for (int m = 0; m < db.Count; m++)
                        {
                            CVSample cal = db[m];
                            // In spectra mode Inn becomes factors long and is filled from X below.
                            // The score branches replace it again with the database width.
                            cal.Inn = new double[factors];
                            if (cdbspekt.fileinfo.StartsWith("PLS scores"))
                            {
                                // factors is reset to the database width. Everything later,
                                // including the regression inputs and the test vector, uses this
                                // width.
                                factors = cdbspekt.nw;
                                cal.Inn = new double[factors];
                                for (int j = 0; j < cdbspekt.nw; j++)
                                {
                                    cal.Inn[j] = (double)X[m, j];
                                }
                                // r[k][j] weights score j's squared difference. Example: two
                                // scores differing by 1 and 2 with weights 1 and 0.5 give 1 + 2 =
                                // 3, and dividing by factor[k] = 2 gives 1.5.
                                float distanceSum = 0;
                                for (int j = 0; j < factor[k]; j++)
                                {
                                    // Weighted squared score distance over the first factor[k]
                                    // scores, averaged per score. A smaller value means a closer
                                    // sample.
                                    distanceSum = distanceSum + (float)((l_scores[i][k][j] - cal.Inn[j]) * (l_scores[i][k][j] - cal.Inn[j])) * r[k][j];
                                }
                                cal.Pre = distanceSum / factor[k];


                            }
                            else if (cdbspekt.fileinfo.StartsWith("PCA scores"))
                            {
                                factors = cdbspekt.nw;
                                cal.Inn = new double[factors];
                                for (int j = 0; j < cdbspekt.nw; j++)
                                {
                                    cal.Inn[j] = (double)X[m, j];
                                }
                                float distanceSum = 0;
                                for (int j = 0; j < factor[k]; j++)
                                {
                                    // Each score difference is scaled by its eigenvalue, so
                                    // high-variance components count less.
                                    distanceSum = distanceSum + (float)((l_scores[i][k][j] - cal.Inn[j]) * (l_scores[i][k][j] - cal.Inn[j])) / Eigenvalues[j];
                                }
                                cal.Pre = distanceSum / factor[k];


                            }
                            else
                            {
                                // Inn holds every decimated point, with excluded regions set to 0,
                                // and feeds the regression. Inn2 holds only the kept points, in
                                // the same order as spekt1, and is used for ranking.
                                cal.Inn2 = new double[count_rfactors];
                                for (int n = 0; n < factors; n++)
                                {
                                    // The same mapping from decimated position to original index
                                    // as the test spectrum's cdbspekt1, so Inn and the test vector
                                    // line up.
                                    cal.Inn[n] = (double)X[m, n * rf[k] + preoffset];


                                    // This condition is the exact complement of the keep filter's
                                    // range test. Inn therefore has zeros where spekt1 has no
                                    // point. The step and postoffset conditions already hold
                                    // because n only runs over decimated positions.
                                    if ((ssw + (n * rf[k] + preoffset) * swi) < range[k][0] || (ssw + (n * rf[k] + preoffset) * swi) > range[k][5] || ((ssw + (n * rf[k] + preoffset) * swi) > range[k][1] && (ssw + (n * rf[k] + preoffset) * swi) < range[k][2]) || ((ssw + (n * rf[k] + preoffset) * swi) > range[k][3] && (ssw + (n * rf[k] + preoffset) * swi) < range[k][4]))
                                    {
                                        cal.Inn[n] = 0;
                                    }
                                }
                                // count3 fills Inn2 in the same order as spekt1. Both lengths
                                // equal count_rfactors because the filters are identical.
                                int count3 = 0;
                                for (int n = preoffset; n < nw[k]; n++)
                                {

                                    if ((n - preoffset) % rf[k] == 0 && n < (nw[k] - postoffset) && (ssw + n * swi) >= range[k][0] && (ssw + n * swi) <= range[k][5])
                                        if ((ssw + n * swi) <= range[k][1] || (ssw + n * swi) >= range[k][2])
                                            if ((ssw + n * swi) <= range[k][3] || (ssw + n * swi) >= range[k][4])
                                            {

                                                cal.Inn2[count3] = (double)X[m, n];
                                                count3++;
                                            }
                                }
                                // Rule 0 uses correlation, where higher is closer. Rule 1 uses
                                // squared distance and rule 2 variance-scaled squared distance,
                                // where lower is closer.
                                if (SelectionRule[k] == 0)
                                    cal.Pre = Correlation(db[m].Inn2, spekt1);
                                else if (SelectionRule[k] == 1)
                                {
                                    // Plain squared Euclidean distance over the kept points.
                                    // Example: differences of 1 and 2 give 5.
                                    double diff = 0;
                                    for (int n = 0; n < count_rfactors; n++)
                                    {
                                        diff += (db[m].Inn2[n] - spekt1[n]) * (db[m].Inn2[n] - spekt1[n]);
                                    }
                                    cal.Pre = diff;
                                }
                                else if (SelectionRule[k] == 2)
                                {
                                    // The per-point variance is taken over the whole database, so
                                    // it is the same for every m. Division is by the count, not
                                    // the count minus one.
                                    double[] var = new double[count_rfactors];

                                    // Example: a point whose database values are 1, 2 and 3 has
                                    // mean 2 and variance (1 + 0 + 1) / 3 ≈ 0.667. A test
                                    // difference of 1 at that point then adds 1.5 to diff.
                                    for (int n = 0; n < count_rfactors; n++)
                                    {
                                        List<double> ys = new List<double>();
                                        for (int l = 0; l < db.Count; l++)
                                        {
                                            ys.Add(db.ElementAt(l).Inn2[n]);

                                        }
                                        for (int l = 0; l < db.Count; l++)
                                        {
                                            var[n] += (db.ElementAt(l).Inn2[n] - ys.Average()) * (db.ElementAt(l).Inn2[n] - ys.Average());
                                        }
                                        var[n] = var[n] / db.Count;
                                    }
                                    double diff = 0;
                                    for (int n = 0; n < count_rfactors; n++)
                                    {
                                        // Points with zero variance are skipped rather than
                                        // divided by.
                                        if (var[n] > 0) diff += ((db[m].Inn2[n] - spekt1[n]) * (db[m].Inn2[n] - spekt1[n])) / (var[n]);
                                    }
                                    cal.Pre = diff;
                                }
                            } // End not PLS or PCA
                        }
                        timer += " " + (k + 1) + ":                          " + string.Format("{0:mm:ss.fff}", DateTime.Now) + " select spectra\n";
                        // Descending order suits correlation. The distance rules re-sort in
                        // ascending order below.
                        List<CVSample> neighbours = db.OrderByDescending(o => o.Pre).ToList();

                        if (cdbspekt.fileinfo.StartsWith("PLS scores") || cdbspekt.fileinfo.StartsWith("PCA scores"))
                        {
                            // Score-mode distances are sorted ascending, so the closest reference
                            // comes first. The earlier descending order is discarded.
                            neighbours = db.OrderBy(o => o.Pre).ToList();
                            // A reference whose distance is zero (or whose correlation is 1)
                            // matches the test spectrum and is excluded. Only the first such entry
                            // is removed.
                            if (Math.Abs(neighbours[0].Pre) < 0.000001)
                            {
                                neighbours.RemoveAt(0);
                            }
                        }
                        else
                        {
                            // A SelectionRule outside 0 to 2 does not set Pre in the ranking loop
                            // and keeps the descending order. Each branch reads neighbours[0], so
                            // at least one reference with a positive lab value is needed.
                            if (SelectionRule[k] == 0)
                            {
                                if (Math.Abs(neighbours[0].Pre - 1) < 0.000001)
                                {
                                    neighbours.RemoveAt(0);
                                }
                            }
                            else if (SelectionRule[k] == 1 || SelectionRule[k] == 2)
                            {
                                neighbours = db.OrderBy(o => o.Pre).ToList();
                                if (Math.Abs(neighbours[0].Pre) < 0.000001)
                                {
                                    neighbours.RemoveAt(0);
                                }
                            }

                        }
                        // Keeps the NoSamples[k] closest references.
                        if (neighbours.Count > NoSamples[k]) neighbours.RemoveRange(NoSamples[k], neighbours.Count - NoSamples[k]);
                        // These are sized for NoSamples[k]. If fewer neighbours remain, the last
                        // entries stay null, but each outlier pass rebuilds both arrays at the
                        // size it actually uses.
                        double[][] inputs1 = new double[NoSamples[k]][];
                        double[][] outputs1 = new double[NoSamples[k]][];
                        double[][] inputs2 = null;
                        double[][] outputs2 = null;
                        // This loop takes NoSamples[k] references, or fewer if fewer are left.
                        for (int n = 0; n < Math.Min(NoSamples[k], neighbours.Count); n++)
                        {
                            inputs1[n] = neighbours[n].Inn;
                            outputs1[n] = new double[1];
                            outputs1[n][0] = neighbours[n].Out;
                            if (i < 100)
                            {
                                // Each listed neighbour gets its name, ID, lab value to three
                                // decimals and its ranking value Pre to five decimals. The ranking
                                // value is a correlation or distance, depending on the rule.
                                worksheet.Cell(n + 7, i * 5 + 1).Value = neighbours[n].Name;
                                worksheet.Cell(n + 7, i * 5 + 2).Value = neighbours[n].ID;
                                worksheet.Cell(n + 7, i * 5 + 3).Value = Math.Round(neighbours[n].Out, 3);
                                worksheet.Cell(n + 7, i * 5 + 4).Value = Math.Round(neighbours[n].Pre, 5);
                            }
                        }
                        if (rs != null)
                        {
                            // One input row and one zero target per repeat spectrum. The
                            // decimation index and range mask match those used for Inn in spectra
                            // mode.
                            inputs2 = new double[rs.Ns][];
                            outputs2 = new double[rs.Ns][];



                            for (int m = 0; m < rs.Ns; m++)
                            {
                                inputs2[m] = new double[factors];
                                outputs2[m] = new double[1];
                                for (int n = 0; n < factors; n++)
                                {
                                    inputs2[m][n] = rserie_sp[m, n * rf[k] + preoffset];
                                    if ((ssw + (n * rf[k] + preoffset) * swi) < range[k][0] || (ssw + (n * rf[k] + preoffset) * swi) > range[k][5] || ((ssw + (n * rf[k] + preoffset) * swi) > range[k][1] && (ssw + (n * rf[k] + preoffset) * swi) < range[k][2]) || ((ssw + (n * rf[k] + preoffset) * swi) > range[k][3] && (ssw + (n * rf[k] + preoffset) * swi) < range[k][4]))
                                    {
                                        inputs2[m][n] = 0;
                                    }
                                }
                                outputs2[m][0] = 0;
                            }
                            // For each repeat-series sample name, the mean over its replicates is
                            // subtracted, so only the variation between replicates remains.
                            HashSet<string> names = new HashSet<string>();

                            // Collects the distinct sample names in the repeat series. Replicates
                            // of one sample share a name.
                            for (int m = 0; m < rs.samples.Count; m++)
                            {
                                names.Add(rs.samples[m].Name);
                            }
                            // Rows of inputs2 match rs.samples by index. Example: two replicates
                            // whose first value is 1.0 and 1.2 have mean 1.1 and become -0.1 and
                            // 0.1. Because every name comes from a sample, replicateCount is at
                            // least 1.
                            for (int m = 0; m < names.Count; m++)
                            {
                                double[] replicateMean = new double[factors];
                                int replicateCount = 0;
                                for (int k2 = 0; k2 < inputs2.GetLength(0); k2++)
                                {
                                    if (names.ElementAt(m) == rs.samples[k2].Name)
                                    {
                                        for (int n = 0; n < factors; n++)
                                        {
                                            replicateMean[n] += inputs2[k2][n];
                                        }
                                        replicateCount += 1;
                                    }
                                }
                                for (int n = 0; n < factors; n++)
                                {
                                    replicateMean[n] = replicateMean[n] / replicateCount;
                                }
                                for (int k2 = 0; k2 < inputs2.GetLength(0); k2++)
                                {
                                    if (names.ElementAt(m) == rs.samples[k2].Name)
                                    {
                                        for (int n = 0; n < factors; n++)
                                        {
                                            inputs2[k2][n] = inputs2[k2][n] - replicateMean[n];
                                        }
                                    }
                                }
                            }



                        }

                        // nl totals the outliers removed so far and shifts each pass's outlier
                        // rows below the previous ones. dp2 ends as the neighbour count used in
                        // the final pass, which is written next to "final".
                        int nl = 0;
                        int dp2 = 0;
                        // Runs OutlierPasses[k] + 1 passes at most. Example: 2 allows two passes
                        // that may remove outliers, followed by a third that only fits.
                        for (int passe = 0; passe < OutlierPasses[k] + 1; passe++)
                        {
                            timer += "outlier " + (passe + 1) + ":                   " + string.Format("{0:mm:ss.fff}", DateTime.Now) + "\n";
                            bool haveoutlier = false;
                            // Each pass uses NoSamples[k], or fewer if fewer references exist.
                            // Later passes work on the list after outliers were removed, so the
                            // count can only shrink.
                            dp2 = Math.Min(NoSamples[k], neighbours.Count);



                            // Holds the neighbour indices flagged in this pass. It is rebuilt
                            // every pass and its count goes into the pass table.
                            List<int> final_outliers = new List<int>();

                            // The test vector is the first factors values of spec. In score modes
                            // factors equals the database width, so the score vector must have at
                            // least that many entries.
                            double[][] testInput = new double[1][];
                            testInput[0] = new double[factors];

                            inputs1 = new double[dp2][];
                            outputs1 = new double[dp2][];

                            for (int j = 0; j < dp2; j++)
                            {
                                inputs1[j] = new double[factors];

                                for (int m = 0; m < factors; m++)
                                {
                                    // Inputs are rebuilt from neighbours on every pass, so
                                    // references removed as outliers in an earlier pass drop out
                                    // of both training and validation.
                                    inputs1[j][m] = (double)neighbours[j].Inn[m];
                                }
                                outputs1[j] = new double[1];
                                outputs1[j][0] = neighbours[j].Out;
                            }
                            for (int m = 0; m < factors; m++)
                            {
                                testInput[0][m] = (double)spec[m];
                            }
                            // spec_mean is a one-element row passed as the outputs argument when
                            // the test input is centred.
                            double[][] spec_mean = new double[1][];
                            spec_mean[0] = new double[1];

                            // In score modes spec_mean3 stays null and lab_mean3 stays 0, so the
                            // score predictions are stored without any mean added back.
                            double[] spec_mean3 = null;


                            double lab_mean3 = 0;
                            if (!cdbspekt.fileinfo.StartsWith("PLS scores") && !cdbspekt.fileinfo.StartsWith("PCA scores"))
                            {
                                // The neighbours are mean-centred, and lab_mean3 is added back to
                                // every prediction.
                                CVGroups cvGroups = meanCenter(inputs1, outputs1, spec_mean3, lab_mean3, factors);
                                // meanCenter returns a CVGroups with the centred neighbour rows
                                // and targets and the means it removed. The returned spectrum mean
                                // is passed again when the test input is centred.
                                inputs1 = cvGroups.inputs3;
                                outputs1 = cvGroups.outputs3;
                                spec_mean3 = cvGroups.spec_mean3;
                                lab_mean3 = cvGroups.lab_mean3;

                            }

                            // Validation covers only the selected neighbours. It is captured
                            // before the repeat rows are appended.
                            double[][] validationin = inputs1;
                            double[][] validationout = outputs1;
                            if (rs != null)
                            {
                                // The stacked set puts the neighbour rows first and the repeat
                                // rows after them, so indices below inputs1's length still refer
                                // to neighbours.
                                double[][] inputs3 = new double[rs.Ns + inputs1.GetLength(0)][];
                                double[][] outputs3 = new double[rs.Ns + inputs1.GetLength(0)][];
                                string[] source = new string[rs.Ns + inputs1.GetLength(0)];

                                for (int m = 0; m < inputs1.GetLength(0); m++)
                                {
                                    inputs3[m] = new double[factors];
                                    outputs3[m] = new double[1];
                                    for (int n = 0; n < factors; n++)
                                    {
                                        inputs3[m][n] = inputs1[m][n];
                                    }
                                    outputs3[m][0] = outputs1[m][0];
                                }
                                for (int m = 0; m < rs.Ns; m++)
                                {
                                    inputs3[m + inputs1.GetLength(0)] = new double[factors];
                                    outputs3[m + inputs1.GetLength(0)] = new double[1];
                                    for (int n = 0; n < factors; n++)
                                    {
                                        // Repeat rows are scaled by rfactor[k] * sqrt((n - 11) /
                                        // (Nr - 1)). Example: n = 40 neighbours and Nr = 11
                                        // repeats give sqrt(29/10) ≈ 1.70. With 11 or fewer
                                        // neighbours the ratio is zero or negative, and Math.Sqrt
                                        // returns NaN for a negative value.
                                        inputs3[m + inputs1.GetLength(0)][n] = inputs2[m][n] * rfactor[k] * Math.Sqrt((float)(inputs1.GetLength(0) - 10 - 1) / (float)(inputs2.GetLength(0) - 1));
                                    }
                                    // Repeat rows have a target of 0, which pulls the model toward
                                    // ignoring variation between replicates.
                                    outputs3[m + inputs1.GetLength(0)][0] = outputs2[m][0];
                                    source[m + inputs1.GetLength(0)] = "Rep";
                                }


                                inputs1 = inputs3;
                                outputs1 = outputs3;
                            }
                            // One row per model size. Column 0 holds the test prediction and
                            // column 1 the validation error. Only the score branch writes to it.
                            double[,] predict99 = new double[maxFactor, 4];

                            timer += "PLS " + (k + 1) + ":                       " + string.Format("{0:mm:ss.fff}", DateTime.Now) + "\n";

                            // SEC collects validation squared errors over the F factor range, is
                            // averaged after the branch, and its square root scales residuals in
                            // the outlier test.
                            double SEC = 0;
                            if (cdbspekt.fileinfo.StartsWith("PLS scores") || cdbspekt.fileinfo.StartsWith("PCA scores"))
                            {
                                // Accord's least squares regression with an intercept. Each fit
                                // below learns coefficients for the given score columns plus a
                                // constant.
                                OrdinaryLeastSquares ols = new OrdinaryLeastSquares() { UseIntercept = true };
                                double[] numbers = new double[outputs1.GetLength(0)];
                                for (int npn = 0; npn < outputs1.GetLength(0); npn++)
                                {
                                    numbers[npn] = outputs1[npn][0];
                                }
                                double[] numbers2 = new double[validationout.GetLength(0)];
                                for (int npn = 0; npn < validationout.GetLength(0); npn++)
                                {
                                    numbers2[npn] = validationout[npn][0];
                                }
                                // The first fit uses all scores. Inside the loop mlr and pred are
                                // replaced by the n-score models. predict22 rows are cdbspekt.nw
                                // wide, and index n stays below FStopFactor[k].
                                var mlr = ols.Learn(inputs1, numbers);
                                double[] pred = mlr.Transform(validationin);
                                double[][] predict22 = new double[validationin.GetLength(0)][];
                                for (int npn = 0; npn < validationin.GetLength(0); npn++) predict22[npn] = new double[cdbspekt.nw];
                                double squaredError0 = new SquareLoss(validationout).Loss(pred);

                                // Model n regresses on the first n scores only. Its result is
                                // stored at index n.
                                for (int n = 1; n < FStopFactor[k]; n++)
                                {
                                    double[][] trainingin3 = new double[inputs1.GetLength(0)][];
                                    for (int npn = 0; npn < inputs1.GetLength(0); npn++) trainingin3[npn] = new double[n];

                                    for (int npn = 0; npn < inputs1.GetLength(0); npn++)
                                    {
                                        for (int j = 0; j < n; j++)
                                        {
                                            trainingin3[npn][j] = inputs1[npn][j];
                                        }
                                    }

                                    // spec_mean3b is the mean of the first n scores over the
                                    // validation rows. The validation rows are the neighbours
                                    // only, without repeat rows. gH is measured from this mean.
                                    double[][] validationin3 = new double[validationin.GetLength(0)][];
                                    double[][] spec_mean3b = new double[1][];
                                    spec_mean3b[0] = new double[n];
                                    for (int npn = 0; npn < validationin.GetLength(0); npn++)
                                    {
                                        validationin3[npn] = new double[n];
                                        for (int j = 0; j < n; j++)
                                        {
                                            validationin3[npn][j] = validationin[npn][j];
                                            spec_mean3b[0][j] += validationin[npn][j];
                                        }
                                    }
                                    for (int j = 0; j < n; j++)
                                    {
                                        spec_mean3b[0][j] = spec_mean3b[0][j] / validationin.GetLength(0);

                                    }


                                    double[][] testScores = new double[1][];
                                    testScores[0] = new double[n];
                                    double lab_mean3b = outputs1[0][0];
                                    for (int j = 0; j < n; j++)
                                    {
                                        testScores[0][j] = testInput[0][j];
                                    }
                                    // Training uses all rows, including repeat rows, with their
                                    // targets in numbers. Validation uses the neighbour rows,
                                    // scored against numbers2.
                                    mlr = ols.Learn(trainingin3, numbers);
                                    pred = mlr.Transform(validationin3);
                                    for (int npn = 0; npn < validationin3.GetLength(0); npn++) predict22[npn][n] = pred[npn];
                                    double squaredError = new SquareLoss(numbers2).Loss(pred);
                                    // SEC sums the validation squared error over the F factor
                                    // range and is averaged after the loop.
                                    if (n >= FStartFactor[k] - 1 && n < FStopFactor[k]) SEC = SEC + squaredError;
                                    // nearestDistance starts at 10000, so only smaller weighted
                                    // distances replace it.
                                    double meanDistance = 0, nearestDistance = 10000;
                                    if (cdbspekt.fileinfo.StartsWith("PLS scores"))
                                    {
                                        for (int npn = 0; npn < n; npn++)
                                        {
                                            meanDistance = meanDistance + (testScores[0][npn] - spec_mean3b[0][npn]) * (testScores[0][npn] - spec_mean3b[0][npn]) * r[k][npn];
                                        }
                                        for (int npn = 0; npn < trainingin3.GetLength(0); npn++)
                                        {
                                            float neighbourDistance = 0;
                                            for (int j = 0; j < n; j++)
                                            {
                                                neighbourDistance = neighbourDistance + (float)((testScores[0][j] - trainingin3[npn][j]) * (testScores[0][j] - trainingin3[npn][j])) * r[k][j];
                                            }
                                            // nH is the weighted distance to the nearest
                                            // neighbour, while gH (meanDistance) is the distance
                                            // to the neighbour mean.
                                            if (neighbourDistance < nearestDistance) nearestDistance = neighbourDistance;

                                        }
                                    }
                                    else if (cdbspekt.fileinfo.StartsWith("PCA scores"))
                                    {
                                        for (int npn = 0; npn < n; npn++)
                                        {
                                            meanDistance = meanDistance + ((testScores[0][npn] - spec_mean3b[0][npn]) * (testScores[0][npn] - spec_mean3b[0][npn]) / Eigenvalues[npn]);
                                        }
                                        for (int npn = 0; npn < trainingin3.GetLength(0); npn++)
                                        {
                                            float neighbourDistance = 0;
                                            for (int j = 0; j < n; j++)
                                            {
                                                neighbourDistance = neighbourDistance + (float)((testScores[0][j] - trainingin3[npn][j]) * (testScores[0][j] - trainingin3[npn][j])) / Eigenvalues[j];
                                            }
                                            if (neighbourDistance < nearestDistance) nearestDistance = neighbourDistance;

                                        }
                                    }
                                    // Both distances become per-score averages. Example: a raw sum
                                    // of 6 over n = 3 scores gives 2.
                                    meanDistance = meanDistance / n;
                                    nearestDistance = nearestDistance / n;
                                    // The test scores are predicted with the n-score model. Since
                                    // lab_mean3 is 0 here, the stored result is the raw
                                    // prediction.
                                    double[] pred3 = mlr.Transform(testScores);
                                    predict99[n, 0] = pred3[0];
                                    predict99[n, 1] = squaredError;

                                    l_erg[i][k][n] = (float)(pred3[0] + lab_mean3);
                                    l_H[i][k][n] = (float)meanDistance;
                                    l_nH[i][k][n] = (float)nearestDistance;
                                }
                                SEC = SEC / (FStopFactor[k] - FStartFactor[k] + 1);
                                l_erg[i][k][0] = 0;
                                // StartFactor and StopFactor are 1-based, and index n is factor n
                                // + 1. Example: start 3 and stop 6 average indices 2 to 5, which
                                // is four values.
                                for (int n = StartFactor[k] - 1; n < StopFactor[k]; n++)
                                {
                                    l_erg[i][k][0] += l_erg[i][k][n];
                                }
                                l_erg[i][k][0] = (float)l_erg[i][k][0] / (StopFactor[k] - StartFactor[k] + 1);
                                // Unlike the prediction, gH and nH are not averaged over a range.
                                // They are taken at the single index StartFactor[k] - 1.
                                l_H[i][k][0] = (float)l_H[i][k][StartFactor[k] - 1];
                                l_nH[i][k][0] = (float)l_nH[i][k][StartFactor[k] - 1];
                                if (i < 100)
                                {
                                    worksheet.Cell(2, i * 5 + 4).Value = Math.Round((float)l_erg[i][k][0], 3);
                                    worksheet.Cell(3, i * 5 + 4).Value = Math.Round((float)l_H[i][k][StartFactor[k] - 1], 3);
                                    worksheet.Cell(4, i * 5 + 4).Value = Math.Round((float)l_nH[i][k][StartFactor[k] - 1], 3);
                                }
                                double pred5 = 0;
                                for (int n = FStartFactor[k] - 1; n < FStopFactor[k]; n++)
                                {
                                    pred5 += predict99[n, 0];
                                }

                                for (int n = 0; n < validationin.GetLength(0); n++)
                                {
                                    // Example: an F range of 2 to 4 sums predict22[n][1] to
                                    // predict22[n][3] and divides by 3.
                                    double fittedSum = 0;
                                    for (int j = FStartFactor[k] - 1; j < FStopFactor[k]; j++)
                                    {
                                        fittedSum += predict22[n][j];
                                    }
                                    // Each neighbour's Pre becomes its own fitted value, averaged
                                    // over the F range. The outlier test below uses it.
                                    neighbours.ElementAt(n).Pre = fittedSum / (FStopFactor[k] - FStartFactor[k] + 1) + lab_mean3;
                                }
                            }
                            else
                            {
                                PLShome pls1 = null;
                                double[][] predict22 = null;

                                // The model is fitted on the neighbours plus any scaled repeat
                                // rows with up to maxFactor factors. Transform with a factor count
                                // n predicts using the first n factors.
                                pls1 = new PLShome(inputs1, outputs1, maxFactor, pItype);
                                double[][] pred = pls1.Transform(validationin);

                                predict22 = new double[validationin.GetLength(0)][];
                                for (int npn = 0; npn < validationin.GetLength(0); npn++) predict22[npn] = new double[maxFactor];

                                double squaredError0 = new SquareLoss(validationout).Loss(pred);


                                meanCenter(testInput, spec_mean, spec_mean3, lab_mean3, factors);

                                // Index 0 is skipped here. It is filled with the average after the
                                // loop.
                                for (int n = 1; n < maxFactor; n++)
                                {

                                    // Each validation row gets a one-element prediction per model
                                    // size. Column 0 of each row is stored in predict22 for the
                                    // outlier averaging below.
                                    pred = pls1.Transform(validationin, n);
                                    for (int npn = 0; npn < validationin.GetLength(0); npn++) predict22[npn][n] = pred[npn][0];
                                    double squaredError = new SquareLoss(validationout).Loss(pred);
                                    if (n >= FStartFactor[k] - 1 && n < FStopFactor[k]) SEC = SEC + squaredError;
                                    double[][] pred2 = pls1.Transform(testInput, n);
                                    // lab_mean3 restores the level removed by mean-centring, so
                                    // l_erg holds values on the lab scale.
                                    l_erg[i][k][n] = (float)(pred2[0][0] + lab_mean3);
                                }
                                l_erg[i][k][0] = 0;
                                for (int n = StartFactor[k] - 1; n < StopFactor[k]; n++)
                                {
                                    l_erg[i][k][0] += l_erg[i][k][n];
                                }
                                l_erg[i][k][0] = l_erg[i][k][0] / (StopFactor[k] - StartFactor[k] + 1);
                                // The slope is applied around eqa_mean, then the bias is added.
                                // Example: 12 with mean 10 and slope 1.1 gives 12.2, and a bias of
                                // 0.3 makes 12.5.
                                l_erg[i][k][0] = l_erg[i][k][0] * slope[k] - eqa_mean[k] * (slope[k] - 1);
                                l_erg[i][k][0] = l_erg[i][k][0] + bias[k];


                                if (i < 100)
                                {
                                    worksheet.Cell(2, i * 5 + 4).Value = Math.Round((float)l_erg[i][k][0], 3);
                                }
                                // The first call returns gH and nH per model size for the test row
                                // against the training inputs. The second returns gH per size for
                                // each validation row. The outlier test uses the second, at
                                // FStartFactor[k] - 1.
                                HValues hvalues1 = getHValues(pls1, testInput, inputs1, maxFactor, FStartFactor[k]);
                                HValues hvalues2 = getHValues(pls1, validationin, maxFactor, FStartFactor[k]);
                                // Fills indices 1 to StopFactor[k] - 1. Index 0 receives the
                                // values at StartFactor[k] - 1 just below.
                                for (int n = 1; n < StopFactor[k]; n++)
                                {
                                    l_H[i][k][n] = (float)hvalues1.gHs[0][n];
                                    l_nH[i][k][n] = (float)hvalues1.nHs[0][n];
                                }
                                l_H[i][k][0] = (float)hvalues1.gHs[0][StartFactor[k] - 1];
                                if (i < 100)
                                {
                                    worksheet.Cell(3, i * 5 + 4).Value = Math.Round((float)l_H[i][k][0], 2);
                                }
                                l_nH[i][k][0] = (float)hvalues1.nHs[0][StartFactor[k] - 1];
                                // Only index 0 is set. It is the name of the first neighbour still
                                // in the list after any outlier removal so far. The score branch
                                // leaves it unset.
                                l_Neighbor[i][k][0] = neighbours[0].Name;
                                if (i < 100)
                                {
                                    worksheet.Cell(4, i * 5 + 4).Value = Math.Round((float)l_nH[i][k][0], 2);
                                }

                                SEC /= (FStopFactor[k] - FStartFactor[k] + 1);

                                for (int n = 0; n < validationin.GetLength(0); n++)
                                {
                                    double fittedSum = 0;
                                    for (int j = FStartFactor[k] - 1; j < FStopFactor[k]; j++)
                                    {
                                        fittedSum += predict22[n][j];
                                    }

                                    neighbours.ElementAt(n).Pre = fittedSum / (FStopFactor[k] - FStartFactor[k] + 1) + lab_mean3;
                                    // The stored gH is what the HOutlier test below reads. The
                                    // score branch does not set gH.
                                    neighbours.ElementAt(n).gH = hvalues2.gHs[n][FStartFactor[k] - 1];
                                }
                            }
                            // result consolidation
                            if (passe < OutlierPasses[k])
                            {

                                // Index l matches validation row l because both come from the
                                // first dp2 neighbours. Example: Out 10, Pre 9.4 and SEC 0.09 give
                                // 0.6 / 0.3 = 2, flagged when TOutlier[k] is below 2.
                                for (int l = 0; l < dp2; l++)
                                {
                                    // A neighbour is an outlier when its residual divided by
                                    // sqrt(SEC) exceeds TOutlier[k], or else when its gH exceeds
                                    // HOutlier[k]. SEC = 0 makes the ratio infinite or NaN.
                                    if ((Math.Abs(neighbours[l].Out - neighbours[l].Pre) / Math.Sqrt((double)SEC)) > TOutlier[k])
                                    {
                                        final_outliers.Add(l);
                                        haveoutlier = true;
                                    }
                                    else if (neighbours[l].gH > HOutlier[k])
                                    {
                                        final_outliers.Add(l);
                                        haveoutlier = true;
                                    }
                                }

                                final_outliers.Sort();
                                // Removing from the highest index down keeps the lower indices
                                // valid.
                                for (int l = final_outliers.Count - 1; l > -1; l--)
                                {
                                    // outlierNumber is the index plus one, and each use subtracts
                                    // one again, so it addresses the same entry.
                                    int outlierNumber = Convert.ToInt32(final_outliers[l]) + 1;


                                    if (i < 100)
                                    {
                                        // Example: NoSamples 30 in the first pass (nl = 0, passe =
                                        // 0) writes outlier l at row 47 + l under the header at
                                        // row 46. The second pass starts below, offset by the
                                        // first pass's count plus one.
                                        worksheet.Cell(l + 17 + NoSamples[k] + nl + passe, i * 5 + 1).Value = neighbours[outlierNumber - 1].Name;
                                        worksheet.Cell(l + 17 + NoSamples[k] + nl + passe, i * 5 + 2).Value = Math.Round(neighbours[outlierNumber - 1].Out, 3);
                                        worksheet.Cell(l + 17 + NoSamples[k] + nl + passe, i * 5 + 3).Value = Math.Round(neighbours[outlierNumber - 1].Out - neighbours[outlierNumber - 1].Pre, 3);
                                        worksheet.Cell(l + 17 + NoSamples[k] + nl + passe, i * 5 + 4).Value = Math.Round(neighbours[outlierNumber - 1].gH, 2);
                                    }

                                    neighbours.RemoveAt(outlierNumber - 1);

                                }
                                if (i < 100)
                                {
                                    // The header is rewritten in every pass at the same row.
                                    worksheet.Cell(16 + NoSamples[k], i * 5 + 1).Value = "Outlier samples:";
                                    worksheet.Cell(16 + NoSamples[k], i * 5 + 2).Value = "Value:";
                                    worksheet.Cell(16 + NoSamples[k], i * 5 + 3).Value = "Diff:";
                                    worksheet.Cell(16 + NoSamples[k], i * 5 + 4).Value = "gH:";
                                }

                                // nl is updated only after the rows are written, so this pass's
                                // rows use the earlier total.
                                nl += final_outliers.Count;
                            }

                            if (i < 100)
                            {
                                // The pass table sits just below the neighbour list. Example: with
                                // NoSamples 30 its header is at row 39 and pass p + 1 at row 40 +
                                // p. Each row shows the root of SEC and the outlier count.
                                worksheet.Cell(9 + NoSamples[k], i * 5 + 2).Value = "Outl Pass";
                                worksheet.Cell(9 + NoSamples[k], i * 5 + 3).Value = "SEC";
                                worksheet.Cell(9 + NoSamples[k], i * 5 + 4).Value = "no.";
                                worksheet.Cell(10 + passe + NoSamples[k], i * 5 + 2).Value = passe + 1;
                                worksheet.Cell(10 + passe + NoSamples[k], i * 5 + 3).Value = Math.Round(Math.Sqrt(SEC), 3);
                                worksheet.Cell(10 + passe + NoSamples[k], i * 5 + 4).Value = final_outliers.Count;
                            }
                            // A pass with no outliers is final, and the per-factor table is
                            // written.
                            if (!haveoutlier)
                            {
                                if (i < 100)
                                {
                                    // "final" overwrites the pass number of the last pass. The
                                    // neighbour count used goes one row lower.
                                    worksheet.Cell(10 + passe + NoSamples[k], i * 5 + 2).Value = "final";
                                    worksheet.Cell(10 + passe + NoSamples[k] + 1, i * 5 + 4).Value = dp2;
                                    // Example: with NoSamples 30 the header is at row 67 and model
                                    // index x at row 68 + x, labelled x + 1 to match the 1-based
                                    // factor numbering.
                                    worksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 2).Value = "Factor: ";
                                    worksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 3).Value = "Pred: ";
                                    worksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 4).Value = "gH: ";
                                    worksheet.Cell(17 + NoSamples[k] + 20, i * 5 + 5).Value = "nH: ";
                                    for (int x = 1; x < maxFactor; x++)
                                    {
                                        worksheet.Cell(x + 18 + NoSamples[k] + 20, i * 5 + 2).Value = x + 1;
                                        worksheet.Cell(x + 18 + NoSamples[k] + 20, i * 5 + 3).Value = Math.Round(l_erg[i][k][x], 2);
                                        worksheet.Cell(x + 18 + NoSamples[k] + 20, i * 5 + 4).Value = Math.Round(l_H[i][k][x], 2);
                                        worksheet.Cell(x + 18 + NoSamples[k] + 20, i * 5 + 5).Value = Math.Round(l_nH[i][k][x], 2);
                                    }

                                }
                                // Ends the passes early. Otherwise the last pass runs without an
                                // outlier test.
                                break;
                            }

                        } // passes 
                        // Adds this constituent's final prediction, rounded to three decimals, to
                        // the sample's output line.
                        text += "\t" + Math.Round((double)l_erg[i][k][0], 3);
                        timer += "Finished Merkmal:            " + string.Format("{0:mm:ss.fff}", DateTime.Now) + "\n";

                    }
                    timer += "Finished Probe:              " + string.Format("{0:mm:ss.fff}", DateTime.Now) + "\n";
                    // The sample's line is published through woutput before progress is reported.
                    // A null sender lets the method run without a BackgroundWorker. With a worker,
                    // ReportProgress needs progress reporting enabled on it.
                    woutput = text;
                    if (sender != null)
                        (sender as BackgroundWorker).ReportProgress(0, (object)0);
                    text = "";

                    // On cancel, the partial workbook is saved and the method returns without
                    // setting e.Result.
                    if (!running)
                    {
                        stopped = true;
                        workbook.SaveAs(save_file);
                        return;
                    }
                }
                Console.Out.WriteLine(timer);
                // The Summary sheet is filled only after every sample has finished. A cancelled
                // run saves a workbook without this sheet's contents.
                worksheet = (workbook.Worksheets).ElementAt(0);
                worksheet.Cell(3, 2).Value = "Database set";
                worksheet.Cell(4, 2).Value = "Test set";
                worksheet.Cell(3, 4).Value = "";
                worksheet.Cell(4, 4).Value = labspekt.fileid;
                worksheet.Cell(7, 2).Value = "Test set";
                worksheet.Cell(7, 8).Value = "Model";
                worksheet.Cell(7, 10).Value = "factors";
                worksheet.Cell(7, 13).Value = "Validation";
                worksheet.Cell(8, 1).Value = "Consituent";
                worksheet.Cell(8, 2).Value = "n";
                worksheet.Cell(8, 3).Value = "Mean";
                worksheet.Cell(8, 4).Value = "Min";
                worksheet.Cell(8, 5).Value = "Max";
                worksheet.Cell(8, 6).Value = "SD";
                worksheet.Cell(8, 8).Value = "# of samples";
                worksheet.Cell(8, 9).Value = "start";
                worksheet.Cell(8, 10).Value = "stop";
                worksheet.Cell(8, 11).Value = "Database";
                worksheet.Cell(8, 14).Value = "RMSEP";
                worksheet.Cell(8, 15).Value = "bias";
                worksheet.Cell(8, 16).Value = "SEP";
                worksheet.Cell(8, 17).Value = "R";
                worksheet.Cell(8, 18).Value = "slope";
                worksheet.Cell(8, 19).Value = "mean gH";
                worksheet.Cell(8, 20).Value = "mean nH";
                // One summary row per constituent, starting at row 9, with the model settings in
                // columns 8 to 10. The database id is written only when that constituent has a
                // database.
                for (int i = 0; i < nc; i++)
                {
                    worksheet.Cell(8 + i + 1, 1).Value = nameeqa[i];
                    worksheet.Cell(8 + i + 1, 8).Value = NoSamples[i];
                    worksheet.Cell(8 + i + 1, 9).Value = StartFactor[i];
                    worksheet.Cell(8 + i + 1, 10).Value = StopFactor[i];
                    if (l_db[i] != null) worksheet.Cell(8 + i + 1, 11).Value = l_db[i].fileid;
                }
                for (int l = 0; l < nc; l++)
                {
                    // Each constituent has a five-column block on the Predictions sheet, with one
                    // row per test sample from row 5. The code switches to the Summary sheet after
                    // each block to write that constituent's statistics.
                    worksheet = (workbook.Worksheets).ElementAt(1);
                    float predSum = 0;
                    // This is only a starting value for the minimum. NaN results are ignored for
                    // min and max but still enter predSum.
                    float pMin = 1.11111e+06f;
                    float pMax = 0;
                    float hSum = 0;
                    float nhSum = 0;

                    worksheet.Cell(1, l * 5 + 1).Value = nameeqa[l];
                    worksheet.Cell(4, l * 5 + 1).Value = "Sample";
                    worksheet.Cell(4, l * 5 + 2).Value = "NIRS";
                    worksheet.Cell(4, l * 5 + 3).Value = "gH";
                    worksheet.Cell(4, l * 5 + 4).Value = "nH";
                    for (int i = 0; i < labspekt.ns; i++)
                    {
                        worksheet.Cell(5 + i, l * 5 + 1).Value = labspekt.l_samplename[i];
                        worksheet.Cell(5 + i, l * 5 + 2).Value = Math.Round((float)l_erg[i][l][0], 3);
                        worksheet.Cell(5 + i, l * 5 + 3).Value = Math.Round((float)l_H[i][l][0], 2);
                        worksheet.Cell(5 + i, l * 5 + 4).Value = Math.Round((float)l_nH[i][l][0], 2);

                        // These sums feed the summary mean and the root-mean-square gH and nH over
                        // all test samples of the constituent.
                        predSum += (float)l_erg[i][l][0];
                        if (pMin > (float)l_erg[i][l][0] && !float.IsNaN((float)l_erg[i][l][0])) pMin = (float)l_erg[i][l][0];
                        if (pMax < (float)l_erg[i][l][0] && !float.IsNaN((float)l_erg[i][l][0])) pMax = (float)l_erg[i][l][0];
                        hSum += (float)l_H[i][l][0] * (float)l_H[i][l][0];
                        nhSum += (float)l_nH[i][l][0] * (float)l_nH[i][l][0];
                    }
                    worksheet = (workbook.Worksheets).ElementAt(0);
                    worksheet.Cell(8 + l + 1, 2).Value = labspekt.ns;


                    // The mean divides by all test samples, including any whose prediction is NaN.
                    worksheet.Cell(8 + l + 1, 3).Value = Math.Round(predSum / labspekt.ns, 3);
                    worksheet.Cell(8 + l + 1, 4).Value = Math.Round((float)pMin, 3);
                    worksheet.Cell(8 + l + 1, 5).Value = Math.Round((float)pMax, 3);

                    // gH and nH are summarised as root mean squares over the test samples.
                    worksheet.Cell(8 + l + 1, 19).Value = Math.Round(Math.Sqrt((double)(hSum / labspekt.ns)), 3);
                    worksheet.Cell(8 + l + 1, 20).Value = Math.Round(Math.Sqrt((double)(nhSum / labspekt.ns)), 3);
                }

                // e.Result is set only on this completed path, so a completion handler receives
                // the timing log only after a full run.
                e.Result = timer;
                workbook.SaveAs(save_file);
                // After saving, pathname holds the full path of the written workbook.
                pathname = save_file;
            }
            catch (Exception er1)
            {
                // Every exception ends up here. It is shown as a message box, and the workbook is
                // not saved on this path.
                System.Windows.MessageBox.Show(er1.ToString());
            }
        }
    }
}
