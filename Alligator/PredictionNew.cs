/*
 * For each spectrum in the worker's argument and each constituent model, this code predicts a
 * value by local regression. It takes library samples that have a lab value for that constituent
 * and brings the query spectrum onto the model's wavelength axis. It applies the model's
 * pretreatment to the query, library and optional standard spectra, ranks library samples by
 * similarity to the query, and fits PLS on the closest ones over one or more outlier-removal
 * passes. Predictions, H values and nearest neighbours go into the shared arrays l_erg, l_H, l_nH
 * and l_Neighbor, while woutput receives one progress line per sample. An Excel workbook can log
 * the details, with one sheet per constituent.
 */
using Accord.Statistics;
using Accord.Neuro;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Accord;
using Accord.Math;
using Accord.Math.Optimization;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.DensityKernels;
using System.Diagnostics;
using System.Management;
using System.ComponentModel;
using System.Drawing.Imaging;
using OfficeOpenXml.Style;
using OfficeOpenXml;

namespace Alligator
{
    public partial class PredictionNew
    {
   

        /// <summary>
        /// BackgroundWorker handler that expects a Spectra as its argument. It sets running to
        /// true, and clearing running from outside stops the work after the current sample. On
        /// normal completion e.Result holds the timing log; an early stop or an exception leaves
        /// e.Result unset.
        /// </summary>
        private void worker41_DoWork(object sender, DoWorkEventArgs e)
        {
            // Every exception, including the math-treatment mismatch thrown below, is caught and
            // written to the console, so the caller sees no failure apart from the missing result.
            try
            {
                running = true;
                Spectra l = (Spectra)e.Argument;
                float[] spectral = new float[l.nw];
				float[] spectra = new float[l.nw];
                float[] spectrab = new float[l.nw];
                // ablspecta is reset here but only filled with the reduced query spectrum when
                // debug is on.
                ablspecta = new float[l.nw];
                // These jagged result arrays are indexed [sample][constituent][factor]. Element 0
                // of the factor level is later overwritten with the final averaged and adjusted
                // prediction.
                l_erg = new float[l.ns][][];
                l_H = new float[l.ns][][];
                l_nH = new float[l.ns][][];
                l_Neighbor = new string[l.ns][][];
                DateTime zeit = DateTime.Now;
                string temps = "Start 0: " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
                // With detailed output on and no log directory set, the workbook goes to the
                // expanded %TEMP% folder.
                if (b_DetailedLOCALOutput && logdir == "")
                {
                    logdir = "%TEMP%";
                }
                // The package is always created, but it is saved only when b_DetailedLOCALOutput
                // is set. The timestamp in the file name keeps separate runs from overwriting each
                // other.
                ExcelPackage pk = new ExcelPackage(new FileInfo(Environment.ExpandEnvironmentVariables(logdir) + @"\LOCAL_detailed_output_" + string.Format("{0:yyyyMMdd-HHmmss-fff}", zeit) + ".xlsx"));
                var ws = pk.Workbook.Worksheets.Add("Summary");
                if (debug) Console.Out.WriteLine("calculate LOCAL: ");
                for (int i4 = 0; i4 < l.ns; i4++) 
                {
                    if (debug) Console.Out.WriteLine("calculate LOCAL sample " + (i4+1));
                    zeit = DateTime.Now;
                    temps += "Start Probe " + (i4 + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nread spectra from db\n";
                    // content collects the tab-separated predictions for this sample, one per
                    // constituent that has a matching library column.
                    string content = "\n" + (i4 + 1) + "/" + l.ns + "\t";
                    l_erg[i4] = new float[nc][];
                    l_H[i4] = new float[nc][];
                    l_nH[i4] = new float[nc][];
                    l_Neighbor[i4] = new string[nc][];
                    for (int j4 = 0; j4 < l.nw; j4++)
                    {
						spectra[j4] = l.l_spect[i4, j4];
                    }
					// db and xdb persist across the constituent loop of one sample. If l_db[k1] is
					// null, the library chosen for the previous constituent is reused.
					Spectra db = null;
					Serie xdb = null;
					float[,] xvalsdb = null;
					for (int k1 = 0; k1 < nc; k1++) 
                    {
                        if (debug) Console.Out.WriteLine("calculate LOCAL nc " + (k1 + 1) + " " + nameeqa[k1]);
                        zeit = DateTime.Now;
                        int vgl=0;
                        // vgl is 2 for the "nPLS" subtype and 0 otherwise; it is passed unchanged
                        // to PLShome.
                        if (subtype[k1] == "nPLS") vgl = 2;
                        temps += "Start Merkmal " + (k1 + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nonly spectra with lab data from db\n";
                        // The sheet for constituent k1 sits after "Summary". It is created while
                        // the first sample is processed and reused for later samples, each of
                        // which writes into its own five-column block starting at column i4*5+1.
                        if (pk.Workbook.Worksheets.Count < k1 + 2) { ws = pk.Workbook.Worksheets.Add((k1 + 1) + " " + nameeqa[k1]); }
                        else { ws = pk.Workbook.Worksheets[k1 + 2]; }
                        ws.Cells[1, i4 * 5 + 1].Value = "To predict:";
                        ws.Cells[1, i4 * 5 + 3].Value = "Ref:";
                        ws.Cells[2, i4 * 5 + 3].Value = "Pre:";
                        ws.Cells[3, i4 * 5 + 3].Value = "gH:";
                        ws.Cells[4, i4 * 5 + 3].Value = "nH:";
                        ws.Cells[2, i4 * 5 + 1].Value = l.samplename;
                        float[] specta = new float[l.nw];
                        // specta is a per-constituent copy, so standard matching, resampling and
                        // pretreatment never alter the original query values held in spectra.
                        for (int y = 0; y < l.nw; y++) { specta[y] = spectra[y]; }
                        erg = new float[FStopFactor[k1]];
                        l_erg[i4][k1] = new float[FStopFactor[k1]];
                        l_H[i4][k1] = new float[FStopFactor[k1]];
                        l_nH[i4][k1] = new float[FStopFactor[k1]];
                        l_Neighbor[i4][k1] = new string[FStopFactor[k1]];
                        float sw = l.sw;
                        float ew = l.ew;
                        float wi = l.wi;
                        int nw = l.nw;
                        // dcj starts from the model's nw1 entry and may be replaced by standard
                        // matching or resampling before it reaches pretreat.
                        int dcj = nw1[k1];
                        if (debug) Console.Out.WriteLine("spc:   " +  nw + "\t" + sw + "\t" + ew + "\t" + wis + "\t" + dcj + "\t" + preskip + "\t" + postskip);
                        if (debug) Console.Out.WriteLine("model: " + this.nw[k1]+ "\t" + this.sw[k1] + "\t" + this.ew[k1] + "\t" + this.wi[k1] + "\t" + dcj + "\t" + preskip + "\t" + postskip);
                        if (debug && this.std_flag[k1]) Console.Out.WriteLine("STD:   " + nws + "\t" + sws + "\t" + ews + "\t" + wis + "\t" + preskip_STD + "\t" + postskip_STD);
                        if (debug) Console.Out.WriteLine("specta:   " + specta[0] + " " + specta[1] + " " + specta[2] + " " + specta[3] + " " + specta[4] + " " + specta[5] + " ");
                        // When the model uses a standard, matchstdspc supplies a replacement
                        // spectrum together with its axis: point count, start, end, interval and
                        // dcj.
                        if (this.std_flag[k1])
                        {
                            STDans stdans = matchstdspc(spectra, l.sw, l.ew, l.wi, l.nw, k1, nw, sw, ew, wi, dcj);
                            specta = stdans.specta;
                            nw = stdans.wave;
                            sw = stdans.ssw;
                            ew = stdans.sew;
                            wi = stdans.swi;
                            dcj = stdans.dcj;
                        }
                        // If the start, end or interval differs from the model's by 0.01 or more,
                        // SpLine resamples onto the model axis. For example, a start of 1100.00
                        // against a model start of 1100.02 passes, while 1100.05 triggers
                        // resampling.
                        if ((Math.Abs(this.sw[k1] - sw) >= 0.01 || Math.Abs(ew - this.ew[k1]) >= 0.01 || Math.Abs(wi - this.wi[k1]) >= 0.01))
                        {
                            STDans stdans = SpLine(specta, sw, wi, nw, this.sw[k1], this.wi[k1], this.nw[k1], dcj);
                            specta = stdans.specta;
                            dcj = stdans.dcj;
                            nw = this.nw[k1];
                            sw = this.sw[k1];
                            ew = this.ew[k1];
                            wi = this.wi[k1];
                        }
                        if (debug) Console.Out.WriteLine("spc:   " + nw + "\t" + sw + "\t" + ew + "\t" + wi + "\t" + dcj + "\t" + preskip + "\t" + postskip);
                        if (debug) Console.Out.WriteLine("Model: " + this.nw[k1] + "\t" + this.sw[k1] + "\t" + this.ew[k1] + "\t" + this.wi[k1] + "\t" + dcj + "\t" + preskip + "\t" + postskip);
                        if (debug) Console.Out.WriteLine("1  2");

                        if (l_db[k1] != null) { db = l_db[k1]; }
						bool pretreated = false;
						bool derred = false;
                        if (debug) Console.Out.WriteLine(db.fileid + " " + db.fileinfo);
                        // A "pretreated+reduced:" library holds spectra that are already
                        // pretreated and decimated. Substring(20) skips the 19-character prefix
                        // and one more character before comparing with Derivative-rf.
                        if (db.fileinfo.StartsWith("pretreated+reduced:"))
                        {
                            pretreated = true;
                            derred = true;
                            if (db.fileinfo.Substring(20) != Derivative[k1] + "-" + rf[k1]) throw new Exception("Math treatment of pretreated DB '" + db.fileid + "' is: " + db.fileinfo.Substring(20) + "\r\n\r\n" +
                                          "It does not fit to model settings: " + Derivative[k1] + "-" + rf[k1] + "\n\n");
                        }
                        else if (db.fileinfo.StartsWith("pretreated:"))
                        {
                            // A "pretreated:" library holds spectra that are pretreated but not
                            // decimated. Its tag after the prefix must equal the five der settings
                            // joined by commas.
                            pretreated = true;
                            derred = false;
                            if (db.fileinfo.Substring(12) != der[k1, 0] + "," + der[k1, 1] + "," + der[k1, 2] + "," + der[k1, 3] + "," + der[k1, 4]) throw new Exception("Math treatment of pretreated DB '" + db.fileid + "' is: " + db.fileinfo.Substring(12) + "\r\n\r\n" +
                                          "It does not fit to model settings: " + der[k1, 0] + "," + der[k1, 1] + "," + der[k1, 2] + "," + der[k1, 3] + "," + der[k1, 4] + "n\n");
                        }
                        if (rserie[k1] != null)
                        {
                            xdb = rserie[k1];
							xvalsdb = new float[xdb.Ns, xdb.Nw];
                        }
                        if (debug) Console.Out.WriteLine("1");
                        List<CVSample> samples = new List<CVSample>();
                        int ns = 0;
						int i33 = -1;
						// i33 is the library column whose constituent name equals this model's
						// name; with duplicate names the last match wins. If no name matches,
						// nothing is predicted for this constituent and content gets no value.
						for (int z44 = 0; z44 < db.nc; z44++)
						{
							if (nameeqa[k1] == db.const_name[z44]) { i33 = z44; }
						}
						if (i33 != -1)
						{
							for (int ip4 = 0; ip4 < db.ns; ip4++)
							{
								// Only library samples with a lab value above zero become
								// candidates; zero or negative values are treated as missing.
								// Position records the 1-based order in which candidates were
								// added.
								if (db.l_lab[ip4, i33] > 0)
								{
									CVSample samp = new CVSample();
									samp.Name = db.l_samplename[ip4];
									samp.ID = db.l_sampleid[ip4];
									samp.Inn = new double[db.nw];
									for (int ir4 = 0; ir4 < db.nw; ir4++)
									{
										samp.Inn[ir4] = db.l_spect[ip4, ir4];
									}
									samp.Out = db.l_lab[ip4, i33];
									ns++;
									samp.Position = ns;
									samples.Add(samp);
								}
							}
							// inputs is a float copy of the candidate spectra, later overwritten
							// in place with their pretreated versions.
							float[,] inputs = new float[ns, db.nw];
							for (int w4 = 0; w4 < ns; w4++) { for (int j7 = 0; j7 < db.nw; j7++) { inputs[w4, j7] = (float)samples.ElementAt(w4).Inn[j7]; } }
							if (xdb != null) { for (int x5 = 0; x5 < xdb.Ns; x5++) { for (int j7 = 0; j7 < xdb.Nw; j7++) { xvalsdb[x5, j7] = xdb.samples[x5].Spect[j7]; } } }
							if (debug) Console.Out.WriteLine("1");
							ws.Cells[4, i4 * 5 + 2].Value = "Max";
							ws.Cells[5, i4 * 5 + 2].Value = "Min";
							ws.Cells[6, i4 * 5 + 1].Value = "Selected samples:";
							ws.Cells[6, i4 * 5 + 2].Value = "ID:";
							ws.Cells[6, i4 * 5 + 3].Value = "Value:";
							ws.Cells[6, i4 * 5 + 4].Value = "Correl:";
							//execute model spectra
							temps += " " + (k1 + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nmath treatment spectra\n";
							if (debug) Console.Out.WriteLine("specta:   " + specta[0] + " " + specta[1] + " " + specta[2] + " " + specta[3] + " " + specta[4] + " " + specta[5] + " ");
							if (debug) Console.Out.WriteLine("pretreat:   " + scatt[k1] + " " + der[k1, 0] + " " + der[k1, 1] + " " + der[k1, 2] + " " + der[k1, 3] + " " + der[k1, 4] + " " + signal[k1] + " " + mscmean[k1] + " " + emscmean[k1] + " " + dcj + " ");
							// The query is pretreated with the same settings as the library rows,
							// so both are comparable point for point.
							spectrab = pretreat(specta, 1, nw, scatt[k1], der[k1, 0], der[k1, 1], der[k1, 2], der[k1, 3], der[k1, 4], signal[k1], mscmean[k1], emscmean[k1], dcj);
							if (debug) Console.Out.WriteLine("2");
							//execute samples
							if (pretreated == false)
							{
								for (int w4 = 0; w4 < ns; w4++)
								{
									for (int j7 = 0; j7 < db.nw; j7++) { specta[j7] = (float)inputs[w4, j7]; }
									spectral = pretreat(specta, 1, db.nw, scatt[k1], der[k1, 0], der[k1, 1], der[k1, 2], der[k1, 3], der[k1, 4], signal[k1], mscmean[k1], emscmean[k1], dcj);
									// Only the first nw points (the model's count) are written
									// back into each row of width db.nw.
									for (int j7 = 0; j7 < nw; j7++) { inputs[w4, j7] = spectral[j7]; }
								}
							}
							//execute stds
							if (xdb != null) 
                            { 
                                for (int x5 = 0; x5 < xdb.Ns; x5++) 
                                { 
                                    for (int j7 = 0; j7 < xdb.Nw; j7++) 
                                    { specta[j7] = (float)xvalsdb[x5, j7]; } 
                                    spectral = pretreat(specta, 1, xdb.Nw, scatt[k1], der[k1, 0], der[k1, 1], der[k1, 2], der[k1, 3], der[k1, 4], signal[k1], mscmean[k1], emscmean[k1], dcj);
                                    // Standard spectra get the same pretreatment as library rows,
                                    // so their later demeaned differences are on the same scale.
                                    for (int j7 = 0; j7 < nw; j7++) { xvalsdb[x5, j7] = spectral[j7]; }
                                } 
                            }

                            // ccount is the number of points kept by decimation with step rf[k1],
                            // starting at preoffset and ending before nw-postoffset. For example,
                            // nw=100, rf=2, preoffset=1 and postoffset=0 keep j=1,3,...,99, which
                            // gives 50 points. j starts at preoffset here, like the loops
                            // below.
                            int ccount = 0;
							// The same decimation test appears in every loop below. A point j is
							// kept when (j-preoffset) is a multiple of rf[k1] and j is less than
							// nw-postoffset.
							for (int j = preoffset; j < this.nw[k1]; j++)
							{
								if ((j - preoffset) % rf[k1] == 0 && j < this.nw[k1] - postoffset)
									ccount++;
							}
							int ccount2 = 0;
							for (int j = preoffset; j < this.nw[k1]; j++)
							{
								// ccount2 also requires the wavelength sw+j*wi to lie within
								// [range0, range5] and outside the open gaps (range1, range2) and
								// (range3, range4). For example, with ranges
								// 1100,1300,1400,1800,1900,2500, a point at 1350 is dropped and
								// one at 1400 is kept.
								if ((j - preoffset) % rf[k1] == 0 && j < this.nw[k1] - postoffset && sw + j * wi >= range[k1][0] && sw + j * wi <= range[k1][5])
								{
									if(sw + j * wi <= range[k1][1] || sw + j * wi >= range[k1][2])
									{
										if (sw + j * wi <= range[k1][3] || sw + j * wi >= range[k1][4])
										{
											ccount2++;
										}
									}
								}
							}
							if (debug) Console.Out.WriteLine("ablspect:   " + spectrab[0] + " " + spectrab[1] + " " + spectrab[2] + " " + spectrab[3] + " " + spectrab[4] + " " + spectrab[5] + " ");
							if (debug) { for (int j = 0; j < 10; j++) { Console.Out.Write((j+1) + "\t"); } }
							float[] spectra2 = new float[ccount];
							for (int j = 0; j < ccount; j++)
							{
								// spectra2 is the decimated query, whose index j maps to
								// full-resolution point j*rf+preoffset. It becomes the query row
								// x1 fed to PLS.
								spectra2[j] = spectrab[j * rf[k1] + preoffset];
							}
							if (debug) Console.Out.WriteLine("specta:   " + specta[0] + " " + specta[1] + " " + specta[2] + " " + specta[3] + " " + specta[4] + " " + specta[5] + " ");
							if (debug) Console.Out.WriteLine("1");
							// spectra3 keeps only decimated points inside the wavelength ranges
							// and is used solely to score similarity against library rows.
							float[] spectra3 = new float[ccount2];
							int zz = 0;
							for (int j = preoffset; j < this.nw[k1]; j++)
							{
								if ((j - preoffset) % rf[k1] == 0 && j < this.nw[k1] - postoffset && sw + j * wi >= range[k1][0] && sw + j * wi <= range[k1][5])
								{
									if (sw + j * wi <= range[k1][1] || sw + j * wi >= range[k1][2])
									{
										if (sw + j * wi <= range[k1][3] || sw + j * wi >= range[k1][4])
										{
											spectra3[zz] = spectrab[j];
											zz++;
										}
									}
								}
							}
							if (debug) Console.Out.WriteLine("spectab:   " + spectra3[0] + " " + spectra3[1] + " " + spectra3[2] + " " + spectra3[3] + " " + spectra3[4] + " " + spectra3[5] + " ");
							spectrab = spectra2;
							if (debug) ablspecta = spectra2;

							if (debug) Console.Out.WriteLine("1 " + derred + " " + pretreated);
							if (debug) Console.Out.WriteLine("2 ccount " + ccount + " " + ccount2);
							if (debug) Console.Out.WriteLine("3 nw " + this.nw[k1] + " " + db.nw);
							for (int jjj = 0; jjj < samples.Count; jjj++)
							{
								CVSample hh = samples.ElementAt(jjj);
								// Inn has fixed width ccount for PLS. Points outside the
								// wavelength ranges are set to zero rather than removed, so every
								// row lines up with the query's decimated positions.
								hh.Inn = new double[ccount];
								hh.Inn2 = new double[ccount2];
								if (derred == false)
								{
									for (int u = 0; u < ccount; u++)
									{
										hh.Inn[u] = inputs[jjj, u * rf[k1] + preoffset];
										if (sw + (u * rf[k1] + preoffset) * wi < range[k1][0] || sw + (u * rf[k1] + preoffset) * wi > range[k1][5]
											|| (sw + (u * rf[k1] + preoffset) * wi > range[k1][1] && sw + (u * rf[k1] + preoffset) * wi < range[k1][2])
											|| (sw + (u * rf[k1] + preoffset) * wi > range[k1][3] && sw + (u * rf[k1] + preoffset) * wi < range[k1][4]))
										{
											hh.Inn[u] = 0;
										}
									}
								}
								else
								{
									// For a reduced library, rows are already decimated, so index
									// u reads inputs directly; the range test still uses
									// full-resolution wavelengths.
									for (int u = 0; u < ccount; u++)
									{
										hh.Inn[u] = inputs[jjj, u];
										if (sw + (u * rf[k1] + preoffset) * wi < range[k1][0] || sw + (u * rf[k1] + preoffset) * wi > range[k1][5]
											|| (sw + (u * rf[k1] + preoffset) * wi > range[k1][1] && sw + (u * rf[k1] + preoffset) * wi < range[k1][2])
											|| (sw + (u * rf[k1] + preoffset) * wi > range[k1][3] && sw + (u * rf[k1] + preoffset) * wi < range[k1][4]))
										{
											hh.Inn[u] = 0;
										}
									}
								}
								// counter ends equal to ccount2 for every row, because Inn2 uses
								// the same selection as spectra3. That equality lets rule 1
								// compare both arrays index by index.
								int counter = 0;
								if (derred == false)
								{
									for (int j = preoffset; j < this.nw[k1]; j++)
									{
										if ((j - preoffset) % rf[k1] == 0 && j < this.nw[k1] - postoffset && sw + j * wi >= range[k1][0] && sw + j * wi <= range[k1][5])
										{
											if (sw + j * wi <= range[k1][1] || sw + j * wi >= range[k1][2])
											{
												if (sw + j * wi <= range[k1][3] || sw + j * wi >= range[k1][4])
												{
													hh.Inn2[counter] = inputs[jjj, j];
													counter++;
												}
											}
										}
									}
								}
								else
								{
									// Here the index j runs over the ccount points of a reduced
									// row, and the range tests map j to its full-resolution
									// wavelength.
									for (int j = 0; j < ccount; j++)
									{
										if (sw + (j * rf[k1] + preoffset) * wi >= range[k1][0] && sw + (j * rf[k1] + preoffset) * wi <= range[k1][5])
										{
											if (sw + (j * rf[k1] + preoffset) * wi <= range[k1][1] || sw + (j * rf[k1] + preoffset) * wi >= range[k1][2])
											{
												if (sw + (j * rf[k1] + preoffset) * wi <= range[k1][3] || sw + (j * rf[k1] + preoffset) * wi >= range[k1][4])
												{
													hh.Inn2[counter] = inputs[jjj, j];
													counter++;
												}
											}
										}
									}
								}
								// Rule 0 scores by correlation with the query, where higher is
								// closer; rule 1 scores by summed squared difference, where lower
								// is closer. Any other rule value leaves Pre at its default.
								if (SelectionRule[k1] == 0) { samples[jjj].Pre = Alligator.PredictionNew.Correlation(samples[jjj].Inn2, spectra3); }
								else if (SelectionRule[k1] == 1)
								{
									double rd = 0;
									for (int ii3 = 0; ii3 < counter; ++ii3)
									{
										rd += (samples[jjj].Inn2[ii3] - spectra3[ii3]) * (samples[jjj].Inn2[ii3] - spectra3[ii3]);

									}
									samples[jjj].Pre = (double)rd;
								}

							}
							//select
							temps += " " + (k1 + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\nselect spectra\n";
							if (debug) Console.Out.WriteLine("2 " + SelectionRule[k1]);
							// The list is sorted by score, best first. If the best candidate
							// matches the query exactly (correlation within 1e-6 of 1, or distance
							// within 1e-6 of 0), only that first candidate is dropped.
							List<CVSample> train_samples = samples.OrderByDescending(o => o.Pre).ToList();
							if (SelectionRule[k1] == 0)
							{
								if (Math.Abs(train_samples[0].Pre - 1.0) < 0.000001) train_samples.RemoveAt(0);
							}
							else if (SelectionRule[k1] == 1)
							{
								train_samples = samples.OrderBy(o => o.Pre).ToList();
								if (Math.Abs(train_samples[0].Pre) < 0.000001) train_samples.RemoveAt(0);
							}
							// Keeps only the NoSamples[k1] best candidates. The loop that follows
							// indexes up to NoSamples[k1] or the number of candidates left,
							// whichever is smaller.
							if (train_samples.Count > NoSamples[k1]) train_samples.RemoveRange(NoSamples[k1], train_samples.Count - NoSamples[k1]);
							if (debug) Console.Out.WriteLine("spectab:   " + spectra3[0] + " " + spectra3[1] + " " + spectra3[2] + " " + spectra3[3] + " " + spectra3[4] + " " + spectra3[5] + " ");
							if (debug) Console.Out.WriteLine("selected:   " + samples.Count + " " + train_samples.Count + " ");
							if (debug) Console.Out.WriteLine("selected:   " + train_samples[0].Name + " " + train_samples[1].Name);
							// These rows fill the "Selected samples" table from sheet row 7,
							// showing name, ID, lab value rounded to 3 places and score rounded to
							// 5. The arrays built here are replaced inside the outlier loop.
							double[][] inputs2 = new double[NoSamples[k1]][];
							double[][] outputs = new double[NoSamples[k1]][];
							double[][] valsdb = null;
							double[][] outdb = null;
							for (int x = 0; x < Math.Min(NoSamples[k1], train_samples.Count); x++)
							{
								inputs2[x] = train_samples.ElementAt(x).Inn;
								outputs[x] = new double[1]; outputs[x][0] = train_samples.ElementAt(x).Out;
								ws.Cells[x + 7, i4 * 5 + 1].Value = train_samples.ElementAt(x).Name;
								ws.Cells[x + 7, i4 * 5 + 2].Value = train_samples.ElementAt(x).ID;
								ws.Cells[x + 7, i4 * 5 + 3].Value = Math.Round(train_samples.ElementAt(x).Out,3);
								ws.Cells[x + 7, i4 * 5 + 4].Value = Math.Round(train_samples.ElementAt(x).Pre,5);						
							}
							//std
							if (xdb != null) 
							{ 
								// Each standard row is decimated and zeroed outside the ranges
								// like the library rows. Its target is always 0.
								valsdb = new double[xdb.Ns][]; 
								outdb = new double[xdb.Ns][]; 
								for (int x = 0; x < xdb.Ns; x++) 
								{ 
									valsdb[x] = new double[ccount];
									outdb[x] = new double[1]; 
									for (int j = 0; j < ccount; j++) 
									{ 
										valsdb[x][j] = xvalsdb[x, j * rf[k1] + preoffset]; 
										if (sw + (j * rf[k1] + preoffset) * wi < range[k1][0] || sw + (j * rf[k1] + preoffset) * wi > range[k1][5]
											|| (sw + (j * rf[k1] + preoffset) * wi > range[k1][1] && sw + (j * rf[k1] + preoffset) * wi < range[k1][2])
											|| (sw + (j * rf[k1] + preoffset) * wi > range[k1][3] && sw + (j * rf[k1] + preoffset) * wi < range[k1][4]))
										{
											valsdb[x][j] = 0;
										}
									} 
									outdb[x][0] = 0;
								} 
								//demean std
								HashSet<string> samp = new HashSet<string>();
								// Standards are grouped by name, and the group mean is subtracted
								// from every row, leaving only the differences within each group.
								// For example, two rows named A with values 1 and 3 at one point
								// become -1 and 1.
								for (int x = 0; x < xdb.samples.Count; x++)
								{
									samp.Add(xdb.samples[x].Name);
								}
								for (int x = 0; x < samp.Count; x++)
								{
									double[] xi = new double[ccount]; 
									int cnt = 0;
									for (int z = 0; z < valsdb.GetLength(0); z++)
									{
										if (samp.ElementAt(x) == xdb.samples[z].Name)
										{
											for (int y = 0; y < ccount; y++)
											{
												xi[y] = xi[y] + valsdb[z][y];
											}
											cnt++;
										}
									}
									// Each distinct name comes from xdb.samples, so cnt is at
									// least 1 when the two lists match.
									for (int y = 0; y < ccount; y++) { xi[y] = xi[y] / cnt; }
									for (int z = 0; z < valsdb.GetLength(0); z++)
									{
										if (samp.ElementAt(x) == xdb.samples[z].Name)
										{
											for (int y = 0; y < ccount; y++)
											{
												valsdb[z][y] = valsdb[z][y] - xi[y];
											}
										}
									}
								}
                            }
                            // eeeee counts all outliers removed so far and shifts each pass's
                            // outlier list below the rows already written.
                            int eeeee = 0;
							if (debug) Console.Out.WriteLine("2");
							// Up to OutlierPasses+1 passes are made. Outliers are removed only on
							// passes before the last, and the loop ends early once a pass removes
							// nothing.
							for (int outs = 0; outs < (OutlierPasses[k1] + 1); outs++)
							{
								if (debug) Console.Out.WriteLine("3");
								temps += "outlier " + (outs + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
								bool weiter = false;
								// Each pass uses NoSamples, or fewer if fewer candidates exist.
								// Later passes use what is left after removals, so ns shrinks.
								ns = Math.Min(NoSamples[k1], train_samples.Count);
								List<int> dele = new List<int>();
								double[][] x1 = new double[1][];
								x1[0] = new double[ccount];
								inputs2 = new double[ns][];
								outputs = new double[ns][];
								for (int z = 0; z < ns; z++)
								{
									inputs2[z] = new double[ccount];
									for (int x = 0; x < ccount; x++) { inputs2[z][x] = (double)train_samples.ElementAt(z).Inn[x]; }
									outputs[z] = new double[1];
									outputs[z][0] = train_samples.ElementAt(z).Out;
								}
								for (int x = 0; x < ccount; x++) { x1[0][x] = spectrab[x]; }
								double[][] x3 = { new double[1] };
								double[] spec_mean3 = null;
								double lab_mean3 = 0;
								// meanCenter returns the centred spectra and targets plus the
								// spectral and lab means. lab_mean3 is added back to every
								// prediction below.
								CVGroups hhh = meanCenter(inputs2, outputs, spec_mean3, lab_mean3, ccount);
								inputs2 = hhh.inputs3;
								outputs = hhh.outputs3;
								spec_mean3 = hhh.spec_mean3;
								lab_mean3 = hhh.lab_mean3;
								// inputs5 and outputs5 keep only the centred calibration rows.
								// Fitted values, the error and H values use these rows, while the
								// scaled standard rows are only included in the fit.
								double[][] inputs5 = inputs2;
								double[][] outputs5 = outputs;
								if (xdb != null)
								{
									double[][] inp = new double[xdb.Ns + inputs2.GetLength(0)][];
									double[][] outp = new double[xdb.Ns + inputs2.GetLength(0)][];
									for (int ii3 = 0; ii3 < inputs2.GetLength(0); ii3++)
									{
										inp[ii3] = new double[ccount];
										outp[ii3] = new double[1];
										for (int jj3 = 0; jj3 < ccount; jj3++) { inp[ii3][jj3] = inputs2[ii3][jj3]; }
										outp[ii3][0] = outputs[ii3][0];
									}
									for (int ii3 = 0; ii3 < xdb.Ns; ii3++)
									{
										inp[ii3 + inputs2.GetLength(0)] = new double[ccount];
										outp[ii3 + inputs2.GetLength(0)] = new double[1];
										// Standard rows are appended with target 0 and scaled by
										// rfactor and by the square root of (calibration rows -
										// 11) over (standard rows - 1).
										for (int jj3 = 0; jj3 < ccount; jj3++) { inp[ii3 + inputs2.GetLength(0)][jj3] = valsdb[ii3][jj3] * rfactor[k1] * Math.Sqrt((double)(inputs2.GetLength(0) - 10 - 1) / (valsdb.GetLength(0) - 1)); }
										outp[ii3 + inputs2.GetLength(0)][0] = outdb[ii3][0];
									}
									inputs2 = inp;
									outputs = outp;
								}
								temps += "PLS " + (k1 + 1) + ": " + string.Format("{0:mm:ss.ff}", DateTime.Now) + "\n";
								PartialLeastSquaresAnalysis pLSnipals = new PartialLeastSquaresAnalysis(AnalysisMethod.Center, PartialLeastSquaresAlgorithm.SIMPLS);
								// The algorithm in effect for this analysis object is NIPALS,
								// which overrides the constructor argument.
								PartialLeastSquaresAlgorithm algo = PartialLeastSquaresAlgorithm.NIPALS;
								pLSnipals.Algorithm = algo;
								pLSnipals.NumberOfLatentFactors = FStopFactor[k1];
								PLShome pln = null;
								double[][] outs2 = new double[inputs5.GetLength(0)][];
								for (int z = 0; z < inputs5.GetLength(0); z++) { outs2[z] = new double[FStopFactor[k1]]; }
								HValues hvaluesopt = new HValues();
								HValues hvaluespre = new HValues();
								meanCenter(x1, x3, spec_mean3, lab_mean3, ccount);
								double rmsecv = 0;
								// PLShome is built with FStopFactor latent factors. Transform(x,
								// sob) gives predictions using the model with index sob.
								pln = new PLShome(inputs2, outputs, FStopFactor[k1], vgl);
								for (int sob = 0; sob < FStopFactor[k1]; sob++)
								{
									double[][] outsz = pln.Transform(inputs5, sob);
									for (int dd = 0; dd < inputs5.GetLength(0); dd++) { outs2[dd][sob] = outsz[dd][0]; }
									double meansquarederror = new SquareLoss(outputs5).Loss(outsz);
									// rmsecv sums the loss over factor indices FStartFactor-1 to
									// FStopFactor-1 and is divided by their count after the loop.
									if (sob >= FStartFactor[k1] - 1 && sob < FStopFactor[k1]) { rmsecv += meansquarederror; }
									double[][] outsz2 = pln.Transform(x1, sob);
									// l_erg[.][.][sob] stores the query prediction with index sob,
									// shifted back by the lab mean.
									l_erg[i4][k1][sob] = (float)(outsz2[0][0] + lab_mean3);
								}
								hvaluesopt = getHValues(pln, x1, inputs5,FStopFactor[k1],FStartFactor[k1]);
								hvaluespre = getHValues(pln, inputs5, FStopFactor[k1], FStartFactor[k1]);
								double pred = 0;
								// The final prediction is the mean over factor indices
								// StartFactor-1 to StopFactor-1. For example, Start 3 and Stop 5
								// average entries 2, 3 and 4.
								for (int rr = StartFactor[k1] - 1; rr < StopFactor[k1]; rr++) { pred += l_erg[i4][k1][rr]; }
								l_erg[i4][k1][0] = (float)(pred / (StopFactor[k1] - StartFactor[k1] + 1));

								// This applies y*slope - mean*(slope-1), which equals mean +
								// slope*(y-mean). For example, y=12, mean=10 and slope=1.1 give
								// 12.2, and then the bias is added.
								l_erg[i4][k1][0] = l_erg[i4][k1][0] * slope[k1] - eqa_mean[k1] * (slope[k1] - 1);
								l_erg[i4][k1][0] = l_erg[i4][k1][0] + bias[k1];

								ws.Cells[2, i4 * 5 + 4].Value = Math.Round(l_erg[i4][k1][0], 3);
								// The reported gH and nH are taken at the StartFactor index. The
								// neighbour is the first remaining candidate, which is the
								// best-ranked one until removals change the order.
								l_H[i4][k1][0] = (float)(hvaluesopt.gHs[0][StartFactor[k1] - 1]);
								ws.Cells[3, i4 * 5 + 4].Value = Math.Round(l_H[i4][k1][0], 2);
								l_nH[i4][k1][0] = (float)(hvaluesopt.nHs[0][StartFactor[k1] - 1]);
								l_Neighbor[i4][k1][0] = train_samples.ElementAt(0).Name;
								ws.Cells[4, i4 * 5 + 4].Value = Math.Round(l_nH[i4][k1][0], 2);

								rmsecv = rmsecv / (FStopFactor[k1] - FStartFactor[k1] + 1);
								for (int rr = 0; rr < inputs5.GetLength(0); rr++)
								{
									pred = 0;
									for (int ss = FStartFactor[k1] - 1; ss < FStopFactor[k1]; ss++) { pred += outs2[rr][ss]; }
									// Pre now holds the calibration sample's fitted value (the
									// averaged factors plus the lab mean), replacing its
									// similarity score. The outlier tests below use it.
									train_samples.ElementAt(rr).Pre = pred / (FStopFactor[k1] - FStartFactor[k1] + 1) + (double)lab_mean3;
									train_samples.ElementAt(rr).gH = hvaluespre.gHs[rr][FStartFactor[k1] - 1];

								}
								if (outs < (OutlierPasses[k1]))
								{
									for (int z = 0; z < ns; z++)
									{
										// A sample is flagged when its residual divided by
										// sqrt(rmsecv) exceeds TOutlier. For example, a residual
										// of 0.7 with rmsecv 0.04 gives 3.5, which exceeds 3.
										// Otherwise it is flagged when its gH exceeds HOutlier.
										if (Math.Abs(train_samples.ElementAt(z).Out - train_samples.ElementAt(z).Pre) / Math.Sqrt(rmsecv) > TOutlier[k1])
										{
											dele.Add(z);
											weiter = true;
										}
										else if (train_samples.ElementAt(z).gH > HOutlier[k1])
										{
											dele.Add(z);
											weiter = true;
										}
									}
									dele.Sort();
									// Removal runs from the highest index down, so indices still
									// waiting in dele stay valid. With dele {2,5}, sample 5 is
									// removed before sample 2.
									for (int z = dele.Count - 1; z > -1; z--)
									{
										ws.Cells[z + 17 + NoSamples[k1] + eeeee + outs, i4 * 5 + 1].Value = train_samples.ElementAt(dele.ElementAt(z) + 1 - 1).Name;
										ws.Cells[z + 17 + NoSamples[k1] + eeeee + outs, i4 * 5 + 2].Value = Math.Round(train_samples.ElementAt(dele.ElementAt(z) + 1 - 1).Out, 3);
										ws.Cells[z + 17 + NoSamples[k1] + eeeee + outs, i4 * 5 + 3].Value = Math.Round(train_samples.ElementAt(dele.ElementAt(z) + 1 - 1).Out - train_samples.ElementAt(dele.ElementAt(z) + 1 - 1).Pre, 3);
										ws.Cells[z + 17 + NoSamples[k1] + eeeee + outs, i4 * 5 + 4].Value = Math.Round(train_samples.ElementAt(dele.ElementAt(z) + 1 - 1).gH, 2);

										train_samples.RemoveAt(dele.ElementAt(z) + 1 - 1);
										ws.Cells[16 + NoSamples[k1], i4 * 5 + 1].Value = "Outlier samples:";
										ws.Cells[16 + NoSamples[k1], i4 * 5 + 2].Value = "Value:";
										ws.Cells[16 + NoSamples[k1], i4 * 5 + 3].Value = "Diff:";
										ws.Cells[16 + NoSamples[k1], i4 * 5 + 4].Value = "gH:";
									}
									eeeee += dele.Count;
								}
								// The pass table starts at row 9+NoSamples and has one row per
								// pass, giving the pass number, the square root of rmsecv and the
								// number of samples removed.
								ws.Cells[9 + NoSamples[k1], i4 * 5 + 2].Value = "Outl Pass";
								ws.Cells[9 + NoSamples[k1], i4 * 5 + 3].Value = "SEC";
								ws.Cells[9 + NoSamples[k1], i4 * 5 + 4].Value = "no.";
								ws.Cells[10 + outs + NoSamples[k1], i4 * 5 + 2].Value = outs + 1;
								ws.Cells[10 + outs + NoSamples[k1], i4 * 5 + 3].Value = Math.Round(Math.Sqrt(rmsecv), 3);
								ws.Cells[10 + outs + NoSamples[k1], i4 * 5 + 4].Value = dele.Count;
								// A pass with no removal, including the last allowed pass, is
								// labelled "final". Its sample count goes one row below, followed
								// by a per-factor table for factors 2 to StopFactor, because entry
								// 0 now holds the adjusted result.
								if (!weiter)
								{
									ws.Cells[10 + outs + NoSamples[k1], i4 * 5 + 2].Value = "final";
									ws.Cells[10 + outs + NoSamples[k1] + 1, i4 * 5 + 4].Value = ns;
									ws.Cells[17 + NoSamples[k1] + 20, i4 * 5 + 2].Value = "Factor: ";
									ws.Cells[17 + NoSamples[k1] + 20, i4 * 5 + 3].Value = "Pred: ";
									ws.Cells[17 + NoSamples[k1] + 20, i4 * 5 + 4].Value = "gH: ";
									ws.Cells[17 + NoSamples[k1] + 20, i4 * 5 + 5].Value = "nH: ";
									for (int t = 1; t < StopFactor[k1]; t++)
									{
										ws.Cells[t + 18 + NoSamples[k1] + 20, i4 * 5 + 2].Value = t + 1;
										ws.Cells[t + 18 + NoSamples[k1] + 20, i4 * 5 + 3].Value = Math.Round(l_erg[i4][k1][t], 2);
										ws.Cells[t + 18 + NoSamples[k1] + 20, i4 * 5 + 4].Value = Math.Round(hvaluesopt.gHs[0][t], 2);
										ws.Cells[t + 18 + NoSamples[k1] + 20, i4 * 5 + 5].Value = Math.Round(hvaluesopt.nHs[0][t], 2);
									}
									break;
								}
							}
							content = content + "\t" + Math.Round(l_erg[i4][k1][0], 3);
						}
                    }
                    // Each finished sample is published through woutput and a progress report; the
                    // handler of the progress event reads woutput.
                    woutput = content;
                    ((BackgroundWorker)sender).ReportProgress(0,0);
                    content = "";

                    // running is checked only between samples. An early stop still saves the
                    // workbook when detailed output is on, but returns without setting e.Result.
                    if (!running)
                    {
                        if (b_DetailedLOCALOutput)
                        {
                            pk.Save();
                        }
                        return;
                    }
                }
                // The timing log in temps is returned as the result only after every sample has
                // been processed.
                e.Result = temps;
                if(b_DetailedLOCALOutput)
                {
                    pk.Save();
                }
            }
            catch (System.Exception exc)
            {
                Console.Out.WriteLine(exc.ToString() + "\n" + exc.Message + "\n" + exc.StackTrace);
            }
        }
    }
}
