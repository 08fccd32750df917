/*
 * Predicts one test sample by local regression and stores the results in the window's shared
 * arrays. For each test constituent whose name matches a checked calibration constituent, it ranks
 * the calibration samples by similarity to the test sample and keeps the nearest NoSamples. It
 * then fits either intercept OLS models on growing numbers of leading columns (mode 0) or a
 * centered SIMPLS PLS model (mode 2), and drops neighbours whose residual or gH exceeds a limit
 * before fitting again. The neighbourhood size grows over sampleFac passes, and each pass logs to
 * a worksheet named after its size. State is shared through spreadsheet and its window: spectra,
 * factor range staf to stof, results, results2, gHs, nHs and the wait and stopped flags, which the
 * worker hands to the UI through ReportProgress and busy-waiting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Accord.Math;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Analysis;
using Accord.Statistics.Models.Regression.Linear;
using ClosedXML.Excel;
using MahApps.Metro.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private sealed partial class LOCALPredictionStep
        {
            /// <summary>
            /// Runs the prediction for one test sample, given as a zero-based index. It selects the
            /// nearest calibration spectra for each checked constituent, fits local models, removes
            /// outliers over repeated passes and writes results to the window's result arrays and the
            /// workbook.
            /// </summary>
            internal void PredictSample(int number)
            {
                int sample = number;
                // timing collects start and end stamps in minutes, seconds and milliseconds for
                // the sample and for each constituent. It is written to the console only when the
                // sample runs to the end, so every early return drops it.
                string timing = "Start Probe " + (sample + 1).ToString() + ":    " + string.Format("{0:mm:ss.fff}", DateTime.Now) + "\n";

                // A para.nw of zero selects a mode where the predictors are not spectra but the
                // lab values of the constituents checked in cbItems1. para.nw itself is never
                // changed here, so spc, tspc, spect and tspect are rebuilt on every call in this
                // mode.
                if (spreadsheet.para.nw == 0)
                {
                    int count = 0;
                    for (int n = 2; n < spreadsheet.window.cbItems1.Count; n++)
                    {
                        if (spreadsheet.window.cbItems1.ElementAt(n).IsChecked) count++;
                    }
                    // The channel count, ew and both equation widths all become the number of
                    // checked constituents. The step wi is set to 1, so the wavelength sw + w*wi
                    // used by the window filter advances by one per column.
                    spreadsheet.window.spc.nw = count;
                    spreadsheet.eqa_nw = count;
                    spreadsheet.window.spc.ew = spreadsheet.window.spc.nw;
                    spreadsheet.eqa_nw = spreadsheet.window.spc.nw;
                    spreadsheet.eqa_nw2 = spreadsheet.window.spc.nw;
                    spreadsheet.window.spc.wi = 1f;
                    // spect gets one column per checked constituent, in checkbox order. For
                    // example, with constituents 0 and 2 checked out of three, spect column 0
                    // copies l_lab column 0 and spect column 1 copies l_lab column 2.
                    spreadsheet.spect = new float[spreadsheet.window.spc.ns, count];
                    spreadsheet.variables = new string[count];

                    int column = 0;
                    for (int r = 0; r < spreadsheet.window.spc.nc; r++)
                    {
                        // The offset of 2 skips the first two checkbox entries, so constituent r
                        // maps to cbItems1[r + 2]. The count above also skips those first two
                        // entries.
                        if (spreadsheet.window.cbItems1.ElementAt(r + 2).IsChecked)
                        {
                            for (int t = 0; t < spreadsheet.window.spc.ns; t++)
                            {
                                spreadsheet.spect[t, column] = spreadsheet.window.spc.l_lab[t, r];
                            }
                            // variables is filled in the same order as the spect columns, so
                            // variables[v] names spect column v; the name matching below relies on
                            // that pairing.
                            spreadsheet.variables[column] = spreadsheet.window.spc.const_name[r];
                            column++;
                        }
                    }

                    // tspect gets the same width as spect, but its columns are filled by name
                    // rather than by position, so test constituents may appear in any order in
                    // tspc.
                    spreadsheet.window.tspc.nw = count;
                    spreadsheet.tspect = new float[spreadsheet.window.tspc.ns, count];
                    spreadsheet.window.tspc.ew = spreadsheet.window.tspc.nw;
                    spreadsheet.window.tspc.wi = 1f;

                    // found[v] records whether any test constituent carries the name of variable
                    // v; a column whose name is never found keeps its default zeros in tspect.
                    bool[] found = new bool[spreadsheet.window.tspc.nw];
                    for (int v = 0; v < spreadsheet.variables.Length; v++)
                    {
                        for (int z = 0; z < spreadsheet.window.tspc.nc; z++)
                        {
                            // Names are compared exactly or after ToLower, as the first defaults
                            // entry decides. If several test constituents share one name, the last
                            // matching column is the one left in tspect.
                            if ((spreadsheet.window.defaults.ElementAt(0).ValidationCaseSensitive && spreadsheet.window.tspc.const_name[z] == spreadsheet.variables[v])
                                || (!spreadsheet.window.defaults.ElementAt(0).ValidationCaseSensitive && spreadsheet.window.tspc.const_name[z].ToLower() == spreadsheet.variables[v].ToLower()))
                            {
                                found[v] = true;
                                for (int s = 0; s < spreadsheet.window.tspc.ns; s++)
                                {
                                    spreadsheet.tspect[s, v] = spreadsheet.window.tspc.l_lab[s, z];
                                }
                            }
                        }
                    }

                    // Matrix.Min over a bool array is false as soon as any variable is missing. In
                    // that case a table of found flags is built and progress -1000 is reported.
                    // The worker then blocks until the UI clears window.wait and returns without
                    // predicting.
                    if (!Matrix.Min<bool>(found))
                    {
                        // woutput is a tab-separated table for the UI, one line per variable with
                        // its 1-based position, its found flag and its name.
                        spreadsheet.window.woutput = "Pos.\tfound\tVariable\n";
                        for (int k = 0; k < spreadsheet.variables.Length; k++)
                        {
                            spreadsheet.window.woutput = spreadsheet.window.woutput + (k + 1).ToString() + "\t" + found[k].ToString() + "\t" + spreadsheet.variables[k] + "\n";
                        }
                        // wait is set before the progress report, so a quick reply from the UI
                        // clearing the flag cannot happen before the flag is raised and be lost.
                        spreadsheet.window.wait = true;
                        (spreadsheet.sender as BackgroundWorker).ReportProgress(-1000, -1000);
                        while (spreadsheet.window.wait)
                        {
                            // This loop polls every two seconds and has no timeout. It stays
                            // blocked until another thread sets window.wait to false.
                            Thread.Sleep(2000);
                        }
                        // Returning with para as the worker result ends this call without
                        // predicting anything for this sample.
                        spreadsheet.e.Result = spreadsheet.para;
                        return;
                    }
                }

                // window.all is set to the number of test samples on every call, whether or not
                // the sample below is processed.
                spreadsheet.window.all = spreadsheet.window.tspc.ns;
                // Samples flagged in l_delete are skipped entirely: no prediction, no log, no
                // progress report and no wait for the UI.
                if (spreadsheet.window.tspc.l_delete[sample] == 0)
                {
                    // spectrum and testInput hold the decimated test spectrum (eqa_nw values) used
                    // for fitting and prediction. spectrum2 holds the windowed spectrum used only
                    // for correlation ranking when no PCA or PLS model is active.
                    float[] spectrum = new float[spreadsheet.eqa_nw];
                    float[] spectrum2 = new float[spreadsheet.eqa_nw2];
                    double[][] testInput = new double[1][];
                    double[][] testInput2 = new double[1][];
                    double[][] testOutput = new double[1][];
                    testInput[0] = new double[spreadsheet.eqa_nw];
                    testInput2[0] = new double[spreadsheet.eqa_nw2];
                    testOutput[0] = new double[1];

                    for (int w = 0; w < spreadsheet.eqa_nw; w++)
                    {
                        // Column w of the fit spectrum is channel w*rf + preoffset. With rf 2 and
                        // preoffset 3, w = 0, 1, 2 read channels 3, 5 and 7, so (eqa_nw-1)*rf +
                        // preoffset must be a valid tspect column.
                        spectrum[w] = spreadsheet.tspect[sample, w * spreadsheet.rf + spreadsheet.window.nmdl.preoffset];
                        testInput[0][w] = spectrum[w];
                    }

                    int testCount = 0;
                    for (int w = spreadsheet.window.nmdl.preoffset; w < spreadsheet.window.spc.nw; w++)
                    {
                        var wavelength = spreadsheet.window.spc.sw + w * spreadsheet.window.spc.wi;
                        // A channel is kept when it lies on the rf grid counted from preoffset,
                        // before the last postoffset channels, and inside [swll, swlu], and when
                        // it is not strictly inside either exclusion band. For example, with sw
                        // 400, wi 2 and band swell 1400 to swelu 1500, channel 500 (1400) is kept,
                        // channel 520 (1440) is dropped and channel 550 (1500) is kept.
                        bool inWindow = (w - spreadsheet.window.nmdl.preoffset) % spreadsheet.rf == 0
                            && w < spreadsheet.window.spc.nw - spreadsheet.window.nmdl.postoffset
                            && wavelength >= spreadsheet.para.swll && wavelength <= spreadsheet.para.swlu
                            && (!(wavelength > spreadsheet.para.swell) || !(wavelength < spreadsheet.para.swelu))
                            && (!(wavelength > spreadsheet.para.swe2ll) || !(wavelength < spreadsheet.para.swe2lu));
                        if (inWindow)
                        {
                            // Kept channels are packed from index 0, so testCount ends as the
                            // number of kept channels. The candidate loop applies the same rule
                            // and packing, which keeps Inn2 aligned element by element with
                            // spectrum2 for the correlation.
                            spectrum2[testCount] = spreadsheet.tspect[sample, w];
                            testInput2[0][testCount] = spectrum2[testCount];
                            testCount++;
                        }
                    }

                    for (int c = 0; c < spreadsheet.window.tspc.nc; c++)
                    {
                        // The constituent number is shifted by constituentOffset, the same offset
                        // used for the constituent index of every result array below.
                        timing = timing + "Start Merkmal " + (c + 1 + constituentOffset).ToString() + ":  " + string.Format("{0:mm:ss.fff}", DateTime.Now) + "\n";

                        int sheetIndex = 0;
                        int sheetPosition = 0;
                        // The sheet is looked up either by the bare constituent name or by the
                        // name plus the base sample count, the name it gets after its first
                        // renaming. The last match wins; with no match sheetIndex stays 0 and the
                        // first worksheet is used.
                        foreach (IXLWorksheet sheet in spreadsheet.workbook.Worksheets)
                        {
                            if (sheet.Name == spreadsheet.window.tspc.const_name[c])
                            {
                                sheetIndex = sheetPosition;
                            }
                            else if (sheet.Name == spreadsheet.window.tspc.const_name[c] + " " + spreadsheet.para.NoSamples.ToString())
                            {
                                sheetIndex = sheetPosition;
                            }
                            sheetPosition++;
                        }
                        spreadsheet.worksheet = spreadsheet.workbook.Worksheets.ElementAt(sheetIndex);

                        for (int nl = 0; nl < spreadsheet.window.spc.nc; nl++)
                        {
                            // Only a calibration constituent with exactly the same name that is
                            // still checked in cbItems is predicted. Because a constituent is
                            // unchecked below when it has too few samples, later test samples skip
                            // it at this test.
                            if (spreadsheet.window.tspc.const_name[c] == spreadsheet.window.spc.const_name[nl] && spreadsheet.window.cbItems.ElementAt(nl + 2).IsChecked)
                            {
                                // window.const_name is set to the constituent now being predicted.
                                spreadsheet.window.const_name = spreadsheet.window.tspc.const_name[c];
                                for (int w = 0; w < spreadsheet.eqa_nw; w++)
                                {
                                    testInput[0][w] = spectrum[w];
                                }
                                // The measured reference value of the test sample is kept in
                                // testOutput; later it is written to slot 0 of the result arrays.
                                testOutput[0][0] = spreadsheet.window.tspc.l_lab[sample, c];

                                int used = 0;
                                // minValue and maxValue start at plus and minus 1e6 and gather the
                                // range of non-missing lab values. They are not reset between
                                // passes, but every pass scans the same values, so the range stays
                                // the same.
                                float minValue = 1e+06f;
                                float maxValue = -1e+06f;

                                for (int pass = 0; pass < spreadsheet.para.sampleFac; pass++)
                                {
                                    // Even passes use base × √2^pass and odd passes base × 1.5 ×
                                    // √2^(pass−1), cast down to int. A base of 50 therefore gives
                                    // 50, 75, 100, 150, 200, 300, with the neighbourhood
                                    // alternately growing by 1.5 and by 4/3.
                                    if (pass % 2 == 0)
                                        spreadsheet.NoSamples = (int)(spreadsheet.para.NoSamples * Math.Pow(Math.Sqrt(2d), pass));
                                    else
                                        spreadsheet.NoSamples = (int)(spreadsheet.para.NoSamples * 1.5 * Math.Pow(Math.Sqrt(2d), pass - 1));

                                    if (pass > 0)
                                    {
                                        // On the second pass the pass-0 sheet is renamed to carry
                                        // the base count. After that every pass writes to a sheet
                                        // named constituent plus its own NoSamples, for example
                                        // "Protein 50" and "Protein 75".
                                        if (pass == 1 && spreadsheet.worksheet.Name == spreadsheet.window.tspc.const_name[c])
                                            spreadsheet.worksheet.Name = spreadsheet.window.tspc.const_name[c] + " " + spreadsheet.para.NoSamples.ToString();

                                        bool sheetExists = false;
                                        int existingIndex = 0;
                                        int position = 0;
                                        // An existing sheet for this pass size is reused, so
                                        // successive test samples write their five-column blocks
                                        // side by side in the same sheet instead of adding
                                        // duplicate sheets.
                                        foreach (IXLWorksheet passSheet in spreadsheet.workbook.Worksheets)
                                        {
                                            if (passSheet.Name == spreadsheet.window.tspc.const_name[c] + " " + spreadsheet.NoSamples.ToString())
                                            {
                                                sheetExists = true;
                                                existingIndex = position;
                                            }
                                            position++;
                                        }
                                        if (!sheetExists)
                                            spreadsheet.worksheet = spreadsheet.workbook.Worksheets.Add(spreadsheet.window.tspc.const_name[c] + " " + spreadsheet.NoSamples.ToString());
                                        else
                                            spreadsheet.worksheet = spreadsheet.workbook.Worksheets.ElementAt(existingIndex);
                                    }

                                    used = 0;
                                    List<CVSample> samples = new List<CVSample>();
                                    for (int s = 0; s < spreadsheet.window.spc.ns; s++)
                                    {
                                        // A calibration sample is a candidate only if its lab
                                        // value for this constituent differs from missingValue by
                                        // more than 1e-6.
                                        if (Math.Abs(spreadsheet.window.spc.l_lab[s, nl] - spreadsheet.missingValue) > 1e-06)
                                        {
                                            if (spreadsheet.window.spc.l_lab[s, nl] > maxValue) maxValue = spreadsheet.window.spc.l_lab[s, nl];
                                            if (spreadsheet.window.spc.l_lab[s, nl] < minValue) minValue = spreadsheet.window.spc.l_lab[s, nl];

                                            // The static widths wnw and wnw2 are set to the two
                                            // equation widths right before each CVSample is
                                            // constructed. The Inn and Inn2 arrays are then filled
                                            // up to those widths.
                                            MainWindow.wnw = spreadsheet.eqa_nw;
                                            MainWindow.wnw2 = spreadsheet.eqa_nw2;
                                            CVSample candidate = new CVSample();
                                            candidate.Name = spreadsheet.window.spc.l_samplename[s];
                                            for (int w = 0; w < spreadsheet.eqa_nw; w++)
                                            {
                                                // Candidates use the same decimation as the test
                                                // spectrum, so Inn[w] and spectrum[w] refer to the
                                                // same channel.
                                                candidate.Inn[w] = spreadsheet.spect[s, w * spreadsheet.rf + spreadsheet.window.nmdl.preoffset];
                                            }

                                            int candidateCount = 0;
                                            // The window rule here repeats the rule applied to the
                                            // test spectrum; the two must stay identical, or Inn2
                                            // and spectrum2 would correlate mismatched channels.
                                            for (int w = spreadsheet.window.nmdl.preoffset; w < spreadsheet.window.spc.nw; w++)
                                            {
                                                var wavelength = spreadsheet.window.spc.sw + w * spreadsheet.window.spc.wi;
                                                bool inWindow = (w - spreadsheet.window.nmdl.preoffset) % spreadsheet.rf == 0
                                                    && w < spreadsheet.window.spc.nw - spreadsheet.window.nmdl.postoffset
                                                    && wavelength >= spreadsheet.para.swll && wavelength <= spreadsheet.para.swlu
                                                    && (!(wavelength > spreadsheet.para.swell) || !(wavelength < spreadsheet.para.swelu))
                                                    && (!(wavelength > spreadsheet.para.swe2ll) || !(wavelength < spreadsheet.para.swe2lu));
                                                if (inWindow)
                                                {
                                                    candidate.Inn2[candidateCount] = spreadsheet.spect[s, w];
                                                    candidateCount++;
                                                }
                                            }
                                            candidate.Out = spreadsheet.window.spc.l_lab[s, nl];
                                            // used is reset per pass, so it counts candidates
                                            // added in the current pass.
                                            used++;
                                            // Position is the 1-based row of the sample in the
                                            // calibration set.
                                            candidate.Position = s + 1;
                                            candidate.ID = spreadsheet.window.spc.l_sampleid[s];
                                            samples.Add(candidate);
                                        }
                                    }

                                    // When there are fewer usable candidates than this pass
                                    // requires, the user is told and the constituent is unchecked.
                                    // Later passes still run for this sample, and because used
                                    // stays the same while NoSamples only grows, they all end up
                                    // here too.
                                    if (used < spreadsheet.NoSamples)
                                    {
                                        AutoClosingMessageBox.Show("Constituent: " + spreadsheet.window.spc.const_name[nl] + "\r\n\r\nToo few samples in database: " + used.ToString()
                                            + "\r\nMin no of samples is set to: " + spreadsheet.NoSamples.ToString(), "", 3000);
                                        spreadsheet.window.cbItems.ElementAt(nl + 2).IsChecked = false;
                                    }
                                    else
                                    {
                                        // For the first test sample only, each pass appends a line
                                        // to the document with name, candidate count and lab
                                        // range. The format "#.000" prints 0.5 as ".500".
                                        if (sample == 0)
                                            spreadsheet.window.doc.WriteToDocument(spreadsheet.window.docu, spreadsheet.window.spc.const_name[nl] + "\t" + used.ToString() + "\t" + minValue.ToString("#.000") + "\t" + maxValue.ToString("#.000"), false);

                                        // Detailed logging covers the first 100 samples, and each
                                        // sample takes five columns starting at sample*5+1, so
                                        // sample 2 uses columns 11 to 15. Rows 1 to 5 hold the
                                        // reference, the mean prediction, gH, nH and the Max and
                                        // Min of the neighbour values.
                                        if (spreadsheet.detLog && sample < 100)
                                        {
                                            spreadsheet.worksheet.Cell(1, sample * 5 + 1).Value = "To predict:";
                                            spreadsheet.worksheet.Cell(1, sample * 5 + 3).Value = "Ref:";
                                            spreadsheet.worksheet.Cell(1, sample * 5 + 4).Value = Math.Round((double)spreadsheet.window.tspc.l_lab[sample, c], 3);
                                            spreadsheet.worksheet.Cell(2, sample * 5 + 3).Value = "Pre:";
                                            spreadsheet.worksheet.Cell(2, sample * 5 + 1).Value = spreadsheet.window.tspc.l_samplename[sample];
                                            spreadsheet.worksheet.Cell(3, sample * 5 + 3).Value = "gH:";
                                        }

                                        List<CVSample> neighbours = null;
                                        double[][] inputs, outputs;

                                        // With a PCA model active, a candidate's distance is the
                                        // mean over all eigenvalues of (test score − Inn[f])² /
                                        // eigenvalue, and smaller means nearer. For example,
                                        // eigenvalues 4 and 1 with differences 2 and 1 give (4/4 +
                                        // 1/1) / 2 = 1.
                                        if (spreadsheet.window.aktivepcamodel != null)
                                        {
                                            for (int k = 0; k < samples.Count; k++)
                                            {
                                                float distance = 0f;
                                                for (int f = 0; f < spreadsheet.window.nmdl5.Eigenvalues.Length; f++)
                                                {
                                                    distance += (float)((spreadsheet.window.nmdl5.l_scores[sample][f][0] - samples[k].Inn[f]) * (spreadsheet.window.nmdl5.l_scores[sample][f][0] - samples[k].Inn[f]) / spreadsheet.window.nmdl5.Eigenvalues[f]);
                                                }
                                                samples[k].Pre = distance / spreadsheet.window.nmdl5.Eigenvalues.Length;
                                            }
                                            neighbours = samples.OrderBy(o => o.Pre).ToList();
                                            // A distance below 1e-6 is taken as the test sample
                                            // itself being in the calibration set, so that first
                                            // entry is dropped. Further exact ties stay in the
                                            // list.
                                            if (Math.Abs(neighbours[0].Pre) < 1e-06)
                                            {
                                                neighbours.RemoveAt(0);
                                            }
                                        }
                                        else if (spreadsheet.window.aktiveplsmodel != null)
                                        {
                                            // With a PLS model active, the distance is the mean
                                            // over factor[0] columns of the squared difference
                                            // between Inn and the test sample's l_spect row,
                                            // weighted by r[0][f]. It is again sorted ascending.
                                            for (int k = 0; k < samples.Count; k++)
                                            {
                                                float distance = 0f;
                                                for (int f = 0; f < spreadsheet.window.nmdl4.factor[0]; f++)
                                                {
                                                    distance += (float)((samples[k].Inn[f] - spreadsheet.window.tspc.l_spect[sample, f]) * (samples[k].Inn[f] - spreadsheet.window.tspc.l_spect[sample, f])) * spreadsheet.window.nmdl4.r[0][f];
                                                }
                                                samples[k].Pre = distance / spreadsheet.window.nmdl4.factor[0];
                                            }
                                            neighbours = samples.OrderBy(o => o.Pre).ToList();
                                            if (Math.Abs(neighbours[0].Pre) < 1e-06)
                                            {
                                                neighbours.RemoveAt(0);
                                            }
                                        }
                                        else
                                        {
                                            // Without either model, candidates are ranked by the
                                            // correlation of Inn2 with spectrum2, highest first,
                                            // and a top correlation within 1e-6 of 1 is treated as
                                            // the test sample itself.
                                            for (int k = 0; k < samples.Count; k++)
                                            {
                                                samples[k].Pre = spreadsheet.window.Correlation(samples[k].Inn2, spectrum2);
                                            }
                                            neighbours = samples.OrderByDescending(o => o.Pre).ToList();
                                            if (Math.Abs(neighbours[0].Pre - 1d) < 1e-06)
                                            {
                                                neighbours.RemoveAt(0);
                                            }
                                        }

                                        // The ranked list is cut to the NoSamples nearest. Because
                                        // the branch above guarantees at least NoSamples
                                        // candidates, neighbours[0] always exists when NoSamples
                                        // is positive.
                                        if (neighbours.Count > spreadsheet.NoSamples)
                                            neighbours.RemoveRange(spreadsheet.NoSamples, neighbours.Count - spreadsheet.NoSamples);

                                        // The arrays take the smaller of NoSamples and the list
                                        // length, because removing the test sample itself can
                                        // leave one fewer. For example, 50 candidates with
                                        // NoSamples 50 leave 49 neighbours.
                                        inputs = new double[Math.Min(spreadsheet.NoSamples, neighbours.Count)][];
                                        outputs = new double[Math.Min(spreadsheet.NoSamples, neighbours.Count)][];
                                        for (int k = 0; k < Math.Min(spreadsheet.NoSamples, neighbours.Count); k++)
                                        {
                                            inputs[k] = neighbours[k].Inn;
                                            outputs[k] = new double[1];
                                            outputs[k][0] = neighbours[k].Out;
                                            if (spreadsheet.detLog && sample < 100)
                                            {
                                                // Neighbour rows start at row 7. Pre still holds the
                                                // ranking value here (distance or correlation); it
                                                // is overwritten with a fitted value during the
                                                // outlier passes.
                                                spreadsheet.worksheet.Cell(k + 7, sample * 5 + 1).Value = neighbours[k].Name;
                                                spreadsheet.worksheet.Cell(k + 7, sample * 5 + 2).Value = neighbours[k].ID;
                                                spreadsheet.worksheet.Cell(k + 7, sample * 5 + 3).Value = Math.Round(neighbours[k].Out, 3);
                                                spreadsheet.worksheet.Cell(k + 7, sample * 5 + 4).Value = Math.Round(neighbours[k].Pre, 5);
                                            }
                                        }

                                        if (spreadsheet.detLog && sample < 100)
                                        {
                                            spreadsheet.worksheet.Cell(4, sample * 5 + 2).Value = "Max";
                                            spreadsheet.worksheet.Cell(5, sample * 5 + 2).Value = "Min";
                                            // Matrix.Max and Matrix.Min over the jagged outputs
                                            // give the largest and smallest neighbour lab values.
                                            spreadsheet.worksheet.Cell(4, sample * 5 + 3).Value = Math.Round(Matrix.Max<double>(outputs), 3);
                                            spreadsheet.worksheet.Cell(5, sample * 5 + 3).Value = Math.Round(Matrix.Min<double>(outputs), 3);
                                            spreadsheet.worksheet.Cell(6, sample * 5 + 1).Value = "Selected samples:";
                                            spreadsheet.worksheet.Cell(6, sample * 5 + 2).Value = "ID:";
                                            spreadsheet.worksheet.Cell(6, sample * 5 + 3).Value = "Value:";
                                            // The column label depends on mode, not on which
                                            // ranking was used above.
                                            if (spreadsheet.mode == 0)
                                                spreadsheet.worksheet.Cell(6, sample * 5 + 4).Value = "nH:";
                                            else
                                                spreadsheet.worksheet.Cell(6, sample * 5 + 4).Value = "Correl:";
                                        }

                                        // removedTotal counts the outliers removed in earlier
                                        // outlier passes; it shifts the log rows so that each
                                        // pass's outliers appear below the previous ones.
                                        int removedTotal = 0;
                                        // The loop runs OutlierPasses + 1 times. Each of the first
                                        // OutlierPasses fits and then removes outliers, while the
                                        // last only fits, so removed stays false there and the
                                        // final break ends the loop at the latest on that pass
                                        // unless stopped returns first.
                                        for (int outlierPass = 0; outlierPass < spreadsheet.OutlierPasses + 1; outlierPass++)
                                        {
                                            bool removed = false;
                                            // used is recomputed from the current list, which
                                            // shrinks as outliers are removed.
                                            used = Math.Min(spreadsheet.NoSamples, neighbours.Count);
                                            List<int> outliers = new List<int>();
                                            inputs = new double[used][];
                                            outputs = new double[used][];

                                            for (int k = 0; k < used; k++)
                                            {
                                                // Each input row is a fresh copy of Inn, so later
                                                // changes to inputs, such as centering, leave the
                                                // neighbours' arrays as they were.
                                                inputs[k] = new double[spreadsheet.eqa_nw];
                                                for (int w = 0; w < spreadsheet.eqa_nw; w++)
                                                {
                                                    inputs[k][w] = neighbours[k].Inn[w];
                                                }
                                                outputs[k] = new double[1];
                                                outputs[k][0] = neighbours[k].Out;
                                            }
                                            for (int w = 0; w < spreadsheet.eqa_nw; w++)
                                            {
                                                // testInput and testOutput are restored from
                                                // spectrum and the reference value on every pass, so
                                                // any change made to them during the previous pass
                                                // does not carry over.
                                                testInput[0][w] = spectrum[w];
                                            }
                                            testOutput[0][0] = spreadsheet.window.tspc.l_lab[sample, c];

                                            double[] specMean = null;
                                            double labMean = 0d;
                                            // Mode 2 centers the neighbour data through meanCenter
                                            // and keeps the returned spectrum mean and lab mean.
                                            // labMean is added back to every prediction below; in
                                            // mode 0 it stays 0.
                                            if (spreadsheet.mode == 2)
                                            {
                                                MainWindow.CVGroups centered = spreadsheet.window.meanCenter(inputs, outputs, specMean, labMean, spreadsheet.eqa_nw);
                                                inputs = centered.inputs3;
                                                outputs = centered.outputs3;
                                                specMean = centered.spec_mean3;
                                                labMean = centered.lab_mean3;
                                            }

                                            // trainInputs and trainOutputs keep only the neighbour
                                            // rows. The losses, fitted values and outlier tests
                                            // below use them, while the models may be learned on
                                            // inputs extended with extra rows.
                                            double[][] trainInputs = inputs;
                                            double[][] trainOutputs = outputs;

                                            // When rserie is set, the rows of inputsr are appended
                                            // after the neighbours, and their outputs are taken
                                            // from outputsr unchanged. Only the appended inputs
                                            // are rescaled.
                                            if (spreadsheet.rserie != null)
                                            {
                                                double[][] extendedInputs = new double[inputsr.GetLength(0) + inputs.GetLength(0)][];
                                                double[][] extendedOutputs = new double[inputsr.GetLength(0) + inputs.GetLength(0)][];
                                                for (int k = 0; k < inputs.GetLength(0); k++)
                                                {
                                                    extendedInputs[k] = new double[spreadsheet.eqa_nw];
                                                    extendedOutputs[k] = new double[1];
                                                    for (int w = 0; w < spreadsheet.eqa_nw; w++)
                                                    {
                                                        extendedInputs[k][w] = inputs[k][w];
                                                    }
                                                    extendedOutputs[k][0] = outputs[k][0];
                                                }
                                                for (int k = 0; k < inputsr.GetLength(0); k++)
                                                {
                                                    extendedInputs[k + inputs.GetLength(0)] = new double[spreadsheet.eqa_nw];
                                                    extendedOutputs[k + inputs.GetLength(0)] = new double[1];
                                                    for (int w = 0; w < spreadsheet.eqa_nw; w++)
                                                    {
                                                        // The scale is lRfactor × √((n−11)/(m−1)), where n
                                                        // is the number of neighbour rows and m the number
                                                        // of appended rows. For n 51 and m 21 this is
                                                        // lRfactor × √2 ≈ 1.414 × lRfactor, and it gives a
                                                        // real factor only for n ≥ 11 and m ≥ 2.
                                                        extendedInputs[k + inputs.GetLength(0)][w] = inputsr[k][w] * spreadsheet.lRfactor
                                                            * Math.Sqrt((double)((float)(inputs.GetLength(0) - 10 - 1) / (float)(inputsr.GetLength(0) - 1)));
                                                    }
                                                    extendedOutputs[k + inputs.GetLength(0)][0] = outputsr[k][0];
                                                }
                                                inputs = extendedInputs;
                                                outputs = extendedOutputs;
                                            }

                                            double sumSquaredError = 0d;
                                            MainWindow.HValues hValues = default(MainWindow.HValues);

                                            // Mode 0 fits ordinary least squares with an
                                            // intercept. targets come from the possibly extended
                                            // outputs, and trainTargets from the neighbour rows
                                            // only.
                                            if (spreadsheet.mode == 0)
                                            {
                                                OrdinaryLeastSquares ols = new OrdinaryLeastSquares() { UseIntercept = true };
                                                double[] targets = new double[outputs.GetLength(0)];
                                                for (int k = 0; k < outputs.GetLength(0); k++)
                                                {
                                                    targets[k] = outputs[k][0];
                                                }
                                                double[] trainTargets = new double[trainOutputs.GetLength(0)];
                                                for (int k = 0; k < trainOutputs.GetLength(0); k++)
                                                {
                                                    trainTargets[k] = trainOutputs[k][0];
                                                }

                                                MultipleLinearRegression regression = ols.Learn(inputs, targets);
                                                double[] predicted = regression.Transform(trainInputs);
                                                // factorPredictions has one column per factor count,
                                                // but mode 0 fills only columns 1 to factors−1
                                                // because its loop starts at 1.
                                                double[][] factorPredictions = new double[trainInputs.GetLength(0)][];
                                                for (int k = 0; k < trainInputs.GetLength(0); k++)
                                                {
                                                    factorPredictions[k] = new double[spreadsheet.factors];
                                                }
                                                double loss = new SquareLoss(trainOutputs).Loss(predicted);

                                                // For each count factor from 1 to factors−1, a model
                                                // is learned on the first factor columns of inputs.
                                                // results slot factor therefore holds the prediction
                                                // made from factor leading columns.
                                                for (int factor = 1; factor < spreadsheet.factors; factor++)
                                                {
                                                    double[][] subInputs = new double[inputs.GetLength(0)][];
                                                    for (int row = 0; row < inputs.GetLength(0); row++)
                                                    {
                                                        subInputs[row] = new double[factor];
                                                        for (int f = 0; f < factor; f++)
                                                        {
                                                            subInputs[row][f] = inputs[row][f];
                                                        }
                                                    }

                                                    double[][] subTrain = new double[trainInputs.GetLength(0)][];
                                                    // trainMean is the mean of the leading columns over
                                                    // the neighbour rows only; gH below measures how far
                                                    // the test sample lies from this centre.
                                                    double[][] trainMean = new double[1][];
                                                    trainMean[0] = new double[factor];
                                                    for (int row = 0; row < trainInputs.GetLength(0); row++)
                                                    {
                                                        subTrain[row] = new double[factor];
                                                        for (int f = 0; f < factor; f++)
                                                        {
                                                            subTrain[row][f] = trainInputs[row][f];
                                                            trainMean[0][f] += trainInputs[row][f];
                                                        }
                                                    }
                                                    for (int f = 0; f < factor; f++)
                                                    {
                                                        trainMean[0][f] = trainMean[0][f] / trainInputs.GetLength(0);
                                                    }

                                                    double[][] subTest = new double[1][];
                                                    subTest[0] = new double[factor];
                                                    for (int f = 0; f < factor; f++)
                                                    {
                                                        subTest[0][f] = testInput[0][f];
                                                    }

                                                    regression = ols.Learn(subInputs, targets);
                                                    predicted = regression.Transform(subTrain);
                                                    for (int row = 0; row < subTrain.GetLength(0); row++)
                                                    {
                                                        factorPredictions[row][factor] = predicted[row];
                                                    }
                                                    loss = new SquareLoss(trainTargets).Loss(predicted);
                                                    // Losses are summed for factor counts staf−1 to
                                                    // stof−1. With staf 3 and stof 6, the counts 2, 3, 4
                                                    // and 5 give four terms, matching the divisor
                                                    // stof−staf+1 applied after the loop.
                                                    if (factor >= spreadsheet.window.staf - 1 && factor < spreadsheet.window.stof) sumSquaredError += loss;

                                                    // Without a PCA or PLS model, globalH stays 0 and
                                                    // neighbourH stays 10000, undivided; with a model,
                                                    // the 10000 start also caps neighbourH.
                                                    double globalH = 0d;
                                                    float neighbourH = 10000f;
                                                    if (spreadsheet.window.aktivepcamodel != null)
                                                    {
                                                        for (int f = 0; f < factor; f++)
                                                        {
                                                            // With a PCA model, gH is the mean over the leading
                                                            // columns of (test − train mean)² / eigenvalue. For
                                                            // example, factor 2 with differences 2 and 1 and
                                                            // eigenvalues 4 and 1 gives (1 + 1) / 2 = 1.
                                                            globalH += (subTest[0][f] - trainMean[0][f]) * (subTest[0][f] - trainMean[0][f]) / spreadsheet.window.nmdl5.Eigenvalues[f];
                                                        }
                                                        globalH /= factor;
                                                        // nH is the smallest eigenvalue-weighted squared
                                                        // distance from the test sample to any input row,
                                                        // extended rows included, divided by factor.
                                                        for (int row = 0; row < subInputs.GetLength(0); row++)
                                                        {
                                                            float distance = 0f;
                                                            for (int f = 0; f < factor; f++)
                                                            {
                                                                distance += (float)((subTest[0][f] - subInputs[row][f]) * (subTest[0][f] - subInputs[row][f])) * spreadsheet.window.nmdl5.Eigenvalues[f];
                                                            }
                                                            if (distance < neighbourH) neighbourH = distance;
                                                        }
                                                        neighbourH /= factor;
                                                    }
                                                    else if (spreadsheet.window.aktiveplsmodel != null)
                                                    {
                                                        for (int f = 0; f < factor; f++)
                                                        {
                                                            // With a PLS model, both gH and nH weight each
                                                            // squared difference by r[0][f] instead of using the
                                                            // eigenvalues.
                                                            globalH += (subTest[0][f] - trainMean[0][f]) * (subTest[0][f] - trainMean[0][f]) * spreadsheet.window.nmdl4.r[0][f];
                                                        }
                                                        globalH /= factor;
                                                        for (int row = 0; row < subInputs.GetLength(0); row++)
                                                        {
                                                            float distance = 0f;
                                                            for (int f = 0; f < factor; f++)
                                                            {
                                                                distance += (float)((subTest[0][f] - subInputs[row][f]) * (subTest[0][f] - subInputs[row][f])) * spreadsheet.window.nmdl4.r[0][f];
                                                            }
                                                            if (distance < neighbourH) neighbourH = distance;
                                                        }
                                                        neighbourH /= factor;
                                                    }

                                                    double[] testPrediction = regression.Transform(subTest);
                                                    // results is overwritten on every sample-size pass,
                                                    // so it ends with the last pass's values. results2,
                                                    // gHs and nHs keep one entry per pass.
                                                    spreadsheet.window.results[sample, c + constituentOffset, factor] = (float)(testPrediction[0] + labMean);
                                                    spreadsheet.window.results2[sample, c + constituentOffset, pass, factor] = (float)(testPrediction[0] + labMean);
                                                    spreadsheet.window.gHs[sample, c + constituentOffset, pass, factor] = (float)globalH;
                                                    spreadsheet.window.nHs[sample, c + constituentOffset, pass, factor] = (float)neighbourH;
                                                }

                                                // The summed loss becomes its mean over the factor
                                                // range. Its square root is logged as SEC and serves
                                                // as the residual scale for the outlier test.
                                                sumSquaredError /= spreadsheet.window.stof - spreadsheet.window.staf + 1;
                                                // meanPrediction averages the stored predictions
                                                // over the same factor range and is used here only
                                                // for the log.
                                                float meanPrediction = 0f;
                                                for (int f = spreadsheet.window.staf - 1; f < spreadsheet.window.stof; f++)
                                                {
                                                    meanPrediction += spreadsheet.window.results[sample, c + constituentOffset, f];
                                                }
                                                meanPrediction /= spreadsheet.window.stof - spreadsheet.window.staf + 1;

                                                if (spreadsheet.detLog && sample < 100)
                                                {
                                                    spreadsheet.worksheet.Cell(2, sample * 5 + 4).Value = Math.Round((double)meanPrediction, 3);
                                                    spreadsheet.worksheet.Cell(3, sample * 5 + 4).Value = Math.Round((double)spreadsheet.window.gHs[sample, c + constituentOffset, pass, spreadsheet.window.staf - 1], 3);
                                                    spreadsheet.worksheet.Cell(4, sample * 5 + 4).Value = Math.Round((double)spreadsheet.window.nHs[sample, c + constituentOffset, pass, spreadsheet.window.staf - 1], 3);
                                                }
                                                // Slot 0 is overwritten with the reference value, so
                                                // results[..., 0] holds the measured value and slots
                                                // 1 and up hold predictions.
                                                spreadsheet.window.results[sample, c + constituentOffset, 0] = (float)testOutput[0][0];
                                                spreadsheet.window.results2[sample, c + constituentOffset, pass, 0] = (float)testOutput[0][0];

                                                // Each neighbour's Pre becomes its mean fitted value
                                                // over the factor range. For example, staf 3 and
                                                // stof 4 average columns 2 and 3. Row order matches
                                                // because the training rows were built from the
                                                // neighbours in order.
                                                for (int row = 0; row < trainInputs.GetLength(0); row++)
                                                {
                                                    double sum = 0d;
                                                    for (int f = spreadsheet.window.staf - 1; f < spreadsheet.window.stof; f++)
                                                    {
                                                        sum += factorPredictions[row][f];
                                                    }
                                                    neighbours[row].Pre = sum / (spreadsheet.window.stof - spreadsheet.window.staf + 1) + labMean;
                                                }
                                            }
                                            else if (spreadsheet.mode == 2)
                                            {
                                                // The PLS analysis centers the data and uses SIMPLS
                                                // to extract latent factors from the possibly
                                                // extended inputs.
                                                PartialLeastSquaresAnalysis pls = new PartialLeastSquaresAnalysis(AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS)
                                                {
                                                    Algorithm = PartialLeastSquaresAlgorithm.SIMPLS
                                                };
                                                // The factor counts are clamped to the spectrum
                                                // width, because PLS cannot extract more latent
                                                // factors than there are variables. The clamp
                                                // persists in spreadsheet and window.
                                                spreadsheet.factors = Math.Min(spreadsheet.factors, spreadsheet.eqa_nw);
                                                spreadsheet.window.stof = Math.Min(spreadsheet.window.stof, spreadsheet.eqa_nw);
                                                pls.NumberOfLatentFactors = spreadsheet.factors;
                                                MultivariateLinearRegression regression = pls.Learn(inputs, outputs);

                                                double[][] factorPredictions = new double[trainInputs.GetLength(0)][];
                                                for (int k = 0; k < trainInputs.GetLength(0); k++)
                                                {
                                                    factorPredictions[k] = new double[spreadsheet.factors];
                                                }
                                                // trainH holds gH values for each neighbour row;
                                                // they become the neighbours' gH for the outlier
                                                // rule below.
                                                MainWindow.HValues trainH = spreadsheet.window.getHValues(pls, trainInputs, spreadsheet.window.stof, spreadsheet.window.staf);
                                                spreadsheet.window.meanCenter(testInput, testOutput, specMean, labMean, spreadsheet.eqa_nw);
                                                hValues = spreadsheet.window.getHValues(pls, testInput, trainInputs, spreadsheet.factors, spreadsheet.window.stof);

                                                // Slot factor holds the prediction with factor+1
                                                // latent factors, so unlike mode 0, slot 0 is a
                                                // one-factor prediction until the reference
                                                // overwrites it below.
                                                for (int factor = 0; factor < spreadsheet.factors; factor++)
                                                {
                                                    regression = pls.CreateRegression(factor + 1);
                                                    double[][] predicted = regression.Transform(trainInputs);
                                                    for (int row = 0; row < trainInputs.GetLength(0); row++)
                                                    {
                                                        factorPredictions[row][factor] = predicted[row][0];
                                                    }
                                                    double loss = new SquareLoss(trainOutputs).Loss(predicted);
                                                    if (factor >= spreadsheet.window.staf - 1 && factor < spreadsheet.window.stof) sumSquaredError += loss;

                                                    MultivariateLinearRegression testRegression = pls.CreateRegression(factor + 1);
                                                    double[][] testPrediction = testRegression.Transform(testInput);
                                                    spreadsheet.window.results[sample, c + constituentOffset, factor] = (float)(testPrediction[0][0] + labMean);
                                                    spreadsheet.window.results2[sample, c + constituentOffset, pass, factor] = (float)(testPrediction[0][0] + labMean);
                                                }

                                                float meanPrediction = 0f;
                                                for (int f = spreadsheet.window.staf - 1; f < spreadsheet.window.stof; f++)
                                                {
                                                    meanPrediction += spreadsheet.window.results[sample, c + constituentOffset, f];
                                                }
                                                meanPrediction /= spreadsheet.window.stof - spreadsheet.window.staf + 1;

                                                // testH supplies the gH and nH values stored for
                                                // every factor count of this pass.
                                                MainWindow.HValues testH = spreadsheet.window.getHValues(pls, testInput, inputs, spreadsheet.factors, spreadsheet.window.staf);
                                                if (spreadsheet.detLog && sample < 100)
                                                {
                                                    spreadsheet.worksheet.Cell(2, sample * 5 + 4).Value = Math.Round((double)meanPrediction, 3);
                                                    spreadsheet.worksheet.Cell(3, sample * 5 + 4).Value = Math.Round(testH.gHs[0][spreadsheet.window.staf - 1], 3);
                                                }
                                                for (int factor = 0; factor < spreadsheet.factors; factor++)
                                                {
                                                    spreadsheet.window.gHs[sample, c + constituentOffset, pass, factor] = (float)testH.gHs[0][factor];
                                                    spreadsheet.window.nHs[sample, c + constituentOffset, pass, factor] = (float)testH.nHs[0][factor];
                                                }
                                                // Slot 0 again receives the reference value, here
                                                // with labMean added.
                                                spreadsheet.window.results[sample, c + constituentOffset, 0] = (float)(testOutput[0][0] + labMean);
                                                spreadsheet.window.results2[sample, c + constituentOffset, pass, 0] = (float)(testOutput[0][0] + labMean);

                                                sumSquaredError /= spreadsheet.window.stof - spreadsheet.window.staf + 1;
                                                for (int row = 0; row < trainInputs.GetLength(0); row++)
                                                {
                                                    double sum = 0d;
                                                    for (int f = spreadsheet.window.staf - 1; f < spreadsheet.window.stof; f++)
                                                    {
                                                        sum += factorPredictions[row][f];
                                                    }
                                                    // Besides the fitted value, each neighbour takes its
                                                    // gH at factor index staf−1 from trainH, which the
                                                    // outlier rule compares with HOutl.
                                                    neighbours[row].Pre = sum / (spreadsheet.window.stof - spreadsheet.window.staf + 1) + labMean;
                                                    neighbours[row].gH = trainH.gHs[row][spreadsheet.window.staf - 1];
                                                }
                                            }

                                            // A stop request checked here returns at once, without
                                            // the workbook SaveAs done by the check at the end of
                                            // each constituent.
                                            if (spreadsheet.window.stopped)
                                            {
                                                spreadsheet.e.Result = spreadsheet.para;
                                                return;
                                            }

                                            // A neighbour is an outlier when |Out − Pre| / SEC
                                            // exceeds TOutl or its gH exceeds HOutl. For example,
                                            // a residual of 0.6 with a mean loss of 0.04 (SEC 0.2)
                                            // gives 3, an outlier when TOutl is 2.5.
                                            if (outlierPass < spreadsheet.OutlierPasses)
                                            {
                                                for (int k = 0; k < used; k++)
                                                {
                                                    if (Math.Abs(neighbours[k].Out - neighbours[k].Pre) / Math.Sqrt(sumSquaredError) > spreadsheet.TOutl
                                                        || neighbours[k].gH > spreadsheet.HOutl)
                                                    {
                                                        outliers.Add(k);
                                                        removed = true;
                                                    }
                                                }
                                                // Removal runs from the highest index down, so each
                                                // RemoveAt leaves the lower indices still waiting to
                                                // be removed in place.
                                                outliers.Sort();
                                                for (int k = outliers.Count - 1; k > -1; k--)
                                                {
                                                    int index = outliers[k];
                                                    if (spreadsheet.detLog && sample < 100)
                                                    {
                                                        // Outlier rows sit below the header at row
                                                        // NoSamples+16. With NoSamples 50, no earlier
                                                        // removals and outlier pass 0, the entry for k = 0
                                                        // goes to row 67.
                                                        int row = k + 17 + spreadsheet.NoSamples + removedTotal + outlierPass;
                                                        spreadsheet.worksheet.Cell(row, sample * 5 + 1).Value = neighbours[index].Name;
                                                        spreadsheet.worksheet.Cell(row, sample * 5 + 2).Value = Math.Round(neighbours[index].Out, 3);
                                                        spreadsheet.worksheet.Cell(row, sample * 5 + 3).Value = Math.Round(neighbours[index].Out - neighbours[index].Pre, 3);
                                                        spreadsheet.worksheet.Cell(row, sample * 5 + 4).Value = Math.Round(neighbours[index].gH, 2);
                                                    }
                                                    neighbours.RemoveAt(index);
                                                }
                                                if (spreadsheet.detLog && sample < 100)
                                                {
                                                    spreadsheet.worksheet.Cell(16 + spreadsheet.NoSamples, sample * 5 + 1).Value = "Outlier samples:";
                                                    spreadsheet.worksheet.Cell(16 + spreadsheet.NoSamples, sample * 5 + 2).Value = "Value:";
                                                    spreadsheet.worksheet.Cell(16 + spreadsheet.NoSamples, sample * 5 + 3).Value = "Diff:";
                                                    spreadsheet.worksheet.Cell(16 + spreadsheet.NoSamples, sample * 5 + 4).Value = "gH:";
                                                }
                                                removedTotal += outliers.Count;
                                            }

                                            // The pass table has its header at row NoSamples+9 and
                                            // one row per outlier pass, holding the pass number,
                                            // SEC and the number of outliers found. With NoSamples
                                            // 50 the header is row 59 and pass 0 is row 60.
                                            if (spreadsheet.detLog && sample < 100)
                                            {
                                                spreadsheet.worksheet.Cell(9 + spreadsheet.NoSamples, sample * 5 + 2).Value = "Outl Pass";
                                                spreadsheet.worksheet.Cell(9 + spreadsheet.NoSamples, sample * 5 + 3).Value = "SEC";
                                                spreadsheet.worksheet.Cell(9 + spreadsheet.NoSamples, sample * 5 + 4).Value = "no.";
                                                spreadsheet.worksheet.Cell(10 + outlierPass + spreadsheet.NoSamples, sample * 5 + 2).Value = outlierPass + 1;
                                                spreadsheet.worksheet.Cell(10 + outlierPass + spreadsheet.NoSamples, sample * 5 + 3).Value = Math.Round(Math.Sqrt(sumSquaredError), 3);
                                                spreadsheet.worksheet.Cell(10 + outlierPass + spreadsheet.NoSamples, sample * 5 + 4).Value = outliers.Count;
                                            }

                                            // When a pass removes nothing, that pass's fit is
                                            // final. Its pass number cell is relabelled "final",
                                            // used is written in the next row, and a per-factor
                                            // table of prediction, gH and nH for the current
                                            // sample-size pass is written.
                                            if (!removed)
                                            {
                                                if (spreadsheet.detLog && sample < 100)
                                                {
                                                    spreadsheet.worksheet.Cell(10 + outlierPass + spreadsheet.NoSamples, sample * 5 + 2).Value = "final";
                                                    spreadsheet.worksheet.Cell(10 + outlierPass + spreadsheet.NoSamples + 1, sample * 5 + 4).Value = used;
                                                    spreadsheet.worksheet.Cell(17 + spreadsheet.NoSamples + 20, sample * 5 + 2).Value = "Factor: ";
                                                    spreadsheet.worksheet.Cell(17 + spreadsheet.NoSamples + 20, sample * 5 + 3).Value = "Pred: ";
                                                    spreadsheet.worksheet.Cell(17 + spreadsheet.NoSamples + 20, sample * 5 + 4).Value = "gH: ";
                                                    spreadsheet.worksheet.Cell(17 + spreadsheet.NoSamples + 20, sample * 5 + 5).Value = "nH: ";
                                                    for (int f = 1; f < spreadsheet.factors; f++)
                                                    {
                                                        // The factor table header is at row NoSamples+37,
                                                        // and factor slot f goes to row NoSamples+38+f
                                                        // labelled f+1. With NoSamples 50, slot 1 lands in
                                                        // row 89.
                                                        spreadsheet.worksheet.Cell(f + 18 + spreadsheet.NoSamples + 20, sample * 5 + 2).Value = f + 1;
                                                        spreadsheet.worksheet.Cell(f + 18 + spreadsheet.NoSamples + 20, sample * 5 + 3).Value = Math.Round((double)spreadsheet.window.results[sample, c + constituentOffset, f], 2);
                                                        spreadsheet.worksheet.Cell(f + 18 + spreadsheet.NoSamples + 20, sample * 5 + 4).Value = Math.Round((double)spreadsheet.window.gHs[sample, c + constituentOffset, pass, f], 2);
                                                        spreadsheet.worksheet.Cell(f + 18 + spreadsheet.NoSamples + 20, sample * 5 + 5).Value = Math.Round((double)spreadsheet.window.nHs[sample, c + constituentOffset, pass, f], 2);
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                    }
                                }
                                // The end stamp is added once per predicted constituent, after all
                                // sample-size passes.
                                timing = timing + "End Merkmal       " + string.Format("{0:mm:ss.fff}", DateTime.Now) + " \n";
                            }

                            // After each calibration constituent, a stop request saves the
                            // workbook to XLSXfilename and ends the call with para as the result.
                            if (spreadsheet.window.stopped)
                            {
                                spreadsheet.e.Result = spreadsheet.para;
                                spreadsheet.workbook.SaveAs(spreadsheet.window.XLSXfilename);
                                return;
                            }
                        }
                    }

                    // After each sample the worker reports its index and waits for the UI to clear
                    // window.wait, polling every 30 ms, before starting the next sample.
                    spreadsheet.window.wait = true;
                    (spreadsheet.sender as BackgroundWorker).ReportProgress(sample, sample);
                    while (spreadsheet.window.wait)
                    {
                        Thread.Sleep(30);
                    }
                    // The collected stamps are printed only here, after the UI has released the
                    // worker from the wait above.
                    timing = timing + "End Probe         " + string.Format("{0:mm:ss.fff}", DateTime.Now) + " \n";
                    Console.Out.Write(timing);
                }
            }
        }
    }
}
