/*
 * Shows the selected PLS model in the main window. It fills the factor table, draws per-factor
 * error and R² curves, computes outlier statistics for each sample for the sample table, and then
 * draws the remaining plots in stages. Curve data reaches PaintOnCanvas through the shared tspect,
 * firstx and lastx fields, so each array must be filled just before its paint call. The staged
 * plots are built on a BackgroundWorker thread: it fills tspect, reports a stage code, then polls
 * a wait flag until the UI-thread handler has painted and cleared it. A model with a null UID gets
 * only a one-row factor table and its coefficient curve.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using Accord.MachineLearning;
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.DecisionTrees.Learning;
using Accord.Statistics.Kernels;
using Accord.Statistics.Distributions.Univariate;
using MathNet.Numerics;
using MahApps.Metro.Controls;
using ClosedXML.Excel;
using Newtonsoft.Json;
using IronPython.Compiler;
using IronPython.Runtime;

namespace GarteTix
{
	public partial class MainWindow : MetroWindow, System.Windows.Markup.IComponentConnector
	{
		private void OnPLSViewSelect()
		{
			this.myPLSFactorList.AutoGenerateColumns = false;
			this.D2Kind = 0;
			this.aktiveplsmodel = (this.myModelData.SelectedItem as PLSModel);
			// A selection that is not a PLSModel casts to null, so the method returns after
			// resetting only column generation and D2Kind.
			if (this.aktiveplsmodel == null) return;
			if (this.aktiveplsmodel.UID != null)
			{
				this.WaitGrid.Visibility = Visibility.Visible;
				this.giftext.Text = "Calculating graphics ...";
				List<string[]> factorRows = new List<string[]>(0);
				for (int i = 0; i < this.aktiveplsmodel.factors.Count; i++)
				{
					// Array positions match myPLSFactorList columns: 0 is the 1-based factor
					// number, 1 is "True" for a selected factor and null otherwise, 4 Rmsecv, 5
					// R2, 8 Rmsep, 10 Rep, 11 Sdb. Error values use "N" plus DecimalsResults, so
					// with 3 decimals 1234.5678 shows as 1,234.568; Mean_nH uses DecimalsOutlier
					// instead.
					string[] factorRow = new string[]
					{
						(i + 1).ToString() ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Selected ? (true.ToString() ?? "") : null,
						this.aktiveplsmodel.factors.ElementAt(i).Sec.ToString("N" + this.defaults[0].DecimalsResults.ToString()) ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).R2c.ToString("0.0000") ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Rmsecv.ToString("N" + this.defaults[0].DecimalsResults.ToString()) ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).R2.ToString("0.0000") ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Rpd.ToString("0.0") ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Rer.ToString("0.0") ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Rmsep.ToString("N" + this.defaults[0].DecimalsResults.ToString()) ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Mean_nH.ToString("N" + this.defaults[0].DecimalsOutlier.ToString()) ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Rep.ToString("N" + this.defaults[0].DecimalsResults.ToString()) ?? "",
						this.aktiveplsmodel.factors.ElementAt(i).Sdb.ToString("0.00") ?? ""
					};
					factorRows.Add(factorRow);
				}
				{
					this.myPLSFactorList.ItemsSource = factorRows as IEnumerable;
					// The optional columns are made visible first because the same grid serves
					// every selection; otherwise a column hidden for an earlier model would stay
					// hidden. Then a missing RepeatSet hides Rep, Cvg 0 hides Rmsecv, R2 and Sdb,
					// and an Rmsep of exactly 0.0 hides Rmsep.
					this.myPLSFactorList.Columns[4].Visibility = Visibility.Visible;
					this.myPLSFactorList.Columns[5].Visibility = Visibility.Visible;
					this.myPLSFactorList.Columns[8].Visibility = Visibility.Visible;
					this.myPLSFactorList.Columns[10].Visibility = Visibility.Visible;
					this.myPLSFactorList.Columns[11].Visibility = Visibility.Visible;
					if ((this.aktiveplsmodel.RepeatSet == null) || (this.aktiveplsmodel.RepeatSet == "")) this.myPLSFactorList.Columns[10].Visibility = Visibility.Hidden;
					if (this.aktiveplsmodel.Cvg == 0)
					{
						this.myPLSFactorList.Columns[4].Visibility = Visibility.Hidden;
						this.myPLSFactorList.Columns[5].Visibility = Visibility.Hidden;
						this.myPLSFactorList.Columns[11].Visibility = Visibility.Hidden;
					}
					if (this.aktiveplsmodel.Rmsep == 0.0) this.myPLSFactorList.Columns[8].Visibility = Visibility.Hidden;
					// Here tspect is laid out [series, factor]: rows Rmsecv, Sec and Rmsep, one
					// point per factor over x from 1 to the factor count.
					this.firstx = 1f;
					this.lastx = (float)this.aktiveplsmodel.factors.Count;
					this.tspect = new float[3, this.aktiveplsmodel.factors.Count];
					for (int i = 0; i < this.aktiveplsmodel.factors.Count; i++)
					{
						this.tspect[0, i] = this.aktiveplsmodel.factors.ElementAt(i).Rmsecv;
						this.tspect[1, i] = this.aktiveplsmodel.factors.ElementAt(i).Sec;
						this.tspect[2, i] = this.aktiveplsmodel.factors.ElementAt(i).Rmsep;
					}
					this.PaintOnCanvas(this.myPLSFactorGraph, 3, (int)this.lastx, this.firstx, this.lastx);
					this.firstx = 1f;
					this.lastx = (float)this.aktiveplsmodel.factors.Count;
					this.tspect = new float[2, this.aktiveplsmodel.factors.Count];
					for (int i = 0; i < this.aktiveplsmodel.factors.Count; i++)
					{
						this.tspect[0, i] = this.aktiveplsmodel.factors.ElementAt(i).R2;
						this.tspect[1, i] = this.aktiveplsmodel.factors.ElementAt(i).R2c;
					}
					this.PaintOnCanvas(this.myPLSExpGraph, 2, (int)this.lastx, this.firstx, this.lastx);
					// newPCASamples is rebuilt on every call and becomes both the sample grid's
					// ItemsSource and the data source for the value plots drawn later.
					this.newPCASamples = new ObservableCollection<PCASample>();
					// The score matrix is copied as [sample][factor]. Factors with null Scores
					// leave zeros in their column and so add nothing to the distances below.
					double[][] factorScores = new double[this.aktiveplsmodel.Ns][];
					int j;
					for (int i = 0; i < this.aktiveplsmodel.Ns; i++)
					{
						factorScores[i] = new double[this.aktiveplsmodel.factors.Count];
						for (j = 0; j < this.aktiveplsmodel.factors.Count; j++)
						{
							if (this.aktiveplsmodel.factors[j].Scores != null) factorScores[i][j] = this.aktiveplsmodel.factors[j].Scores[i];
						}
					}
					// PLSSS scales each factor's squared scores. A zero PLSSS skips that factor in
					// both T2 and the neighbour distance, which avoids dividing by zero.
					double[] factorSumsOfSquares = new double[this.aktiveplsmodel.factors.Count];
					for (j = 0; j < this.aktiveplsmodel.factors.Count; j++)
					{
						factorSumsOfSquares[j] = this.aktiveplsmodel.factors[j].PLSSS;
					}
					for (int i = 0; i < this.aktiveplsmodel.Ns; i++)
					{
						this.newPCASamples.Add(new PCASample());
						double hotellingT2 = 0.0;
						// Only the first Factor factors count. Example: scores 3 and -1 with PLSSS
						// 9 and 4 give T2 = 9/9 + 1/4 = 1.25.
						for (j = 0; j < this.aktiveplsmodel.Factor; j++)
						{
							if (factorSumsOfSquares[j] != 0.0) hotellingT2 += factorScores[i][j] * factorScores[i][j] / factorSumsOfSquares[j];
						}
						// Bit 1 of DisplayOutlier (value 2) enables the nearest-neighbour search,
						// which takes Ns times Ns times Factor steps.
						if (this.defaults.ElementAt(0).DisplayOutlier % 4 >= 2)
						{
							// Starts at 100000 and keeps that value when no other sample is
							// nearer, as with Ns 1, so nH then reads 100000 / Factor. The zero
							// distance to the sample itself is excluded by the l != i test.
							double nearestDistance = 100000.0;
							string nName = "";
							int k;
							for (int l = 0; l < this.aktiveplsmodel.Ns; l++)
							{
								double distance = 0.0;
								for (k = 0; k < this.aktiveplsmodel.Factor; k++)
								{
									if (factorSumsOfSquares[k] != 0.0) distance += (factorScores[i][k] - factorScores[l][k]) * (factorScores[i][k] - factorScores[l][k]) / factorSumsOfSquares[k];
								}
								if (l != i && distance < nearestDistance)
								{
									nearestDistance = distance;
									// The name is taken only when samples has an entry at l;
									// otherwise nName keeps the last name found.
									if (this.aktiveplsmodel.samples != null && this.aktiveplsmodel.samples.Count > l) nName = this.aktiveplsmodel.samples.ElementAt(l).Name;
								}
							}
							// nH is the scaled squared distance to the nearest other sample
							// averaged over Factor, on the same scale as gH below.
							this.newPCASamples[i].nHvalue = nearestDistance / this.aktiveplsmodel.Factor;
							this.newPCASamples[i].nName = nName;
						}
						this.newPCASamples[i].Position = i + 1;
						// Prediction fields are copied only when samples reaches this index.
						if (this.aktiveplsmodel.samples != null && this.aktiveplsmodel.samples.Count > i)
						{
							this.newPCASamples[i].Name = this.aktiveplsmodel.samples.ElementAt(i).Name;
							this.newPCASamples[i].Pre = this.aktiveplsmodel.samples[i].Pre;
							this.newPCASamples[i].Lab = this.aktiveplsmodel.samples.ElementAt(i).Lab;
							this.newPCASamples[i].Diff = this.newPCASamples[i].Pre - this.newPCASamples[i].Lab;
							// The residual is divided by Sec of the selected factor, index Factor
							// - 1, and Ex by that factor's RMSEPX, so Factor must be at least 1.
							this.newPCASamples[i].t = (this.newPCASamples[i].Pre - this.newPCASamples[i].Lab) / this.aktiveplsmodel.factors.ElementAt(this.aktiveplsmodel.Factor - 1).Sec;
							this.newPCASamples[i].Ex = this.aktiveplsmodel.samples[i].Ex / this.aktiveplsmodel.factors[this.aktiveplsmodel.Factor - 1].RMSEPX;
							this.newPCASamples[i].CV_Pre = this.aktiveplsmodel.samples[i].CV_Pre;
						}
						// gH is T2 averaged over Factor: T2 1.25 with two factors gives 0.625.
						this.newPCASamples[i].Hvalue = hotellingT2 / (double)this.aktiveplsmodel.Factor;
						this.newPCASamples[i].T2 = hotellingT2;
						// Leverage from T2: with Ns 21 and T2 4 it is 4/20 + 1/21 ≈ 0.248.
						this.newPCASamples[i].L = hotellingT2 / (double)(this.aktiveplsmodel.Ns - 1) + 1.0 / (double)this.aktiveplsmodel.Ns;
						// Cook's distance: Diff² / (Factor × Sec) × L / (1 − L)². With Diff 0.5,
						// Factor 3, Sec 0.2 and L 0.248 it is 0.417 × 0.438 ≈ 0.18. As L
						// approaches 1 the value grows without bound.
						this.newPCASamples[i].CD = this.newPCASamples[i].Diff * this.newPCASamples[i].Diff / (double)(this.aktiveplsmodel.Factor * this.aktiveplsmodel.Sec) * this.newPCASamples[i].L / ((1.0 - this.newPCASamples[i].L) * (1.0 - this.newPCASamples[i].L));
						this.newPCASamples[i].Select = false;
					}
					// Only the critical value is used, and it depends on the degrees of freedom
					// (Factor and Ns − Factor) and the test's significance level, not on the 0.0
					// statistic. The limit scales it by Factor(Ns² − 1) / (Ns(Ns − Factor)); for
					// Factor 3 and Ns 20 that is 1197 / 340 ≈ 3.52. Ns must exceed Factor.
					Accord.Statistics.Testing.FTest ftest = new Accord.Statistics.Testing.FTest(0.0, this.aktiveplsmodel.Factor, (double)(this.aktiveplsmodel.Ns - this.aktiveplsmodel.Factor), Accord.Statistics.Testing.TwoSampleHypothesis.FirstValueIsGreaterThanSecond);
					T2limit = ftest.CriticalValue * (double)(this.aktiveplsmodel.Factor * (this.aktiveplsmodel.Ns * this.aktiveplsmodel.Ns - 1)) / (double)(this.aktiveplsmodel.Ns * (this.aktiveplsmodel.Ns - this.aktiveplsmodel.Factor));
					// Cook's limit from the combo box is 1.0, 0.5 or 4 / Ns (0.1 for Ns 40). Any
					// other index keeps the CDlimit left from before.
					switch (this.myCooklimit.SelectedIndex)
					{
						case 0:
							CDlimit = 1.0;
							break;
						case 1:
							CDlimit = 0.5;
							break;
						case 2:
							CDlimit = 4.0 / (double)this.aktiveplsmodel.Ns;
							break;
					}
					// Cell styles are rebuilt with the current limits. GHlimit and NHlimit are
					// fields set outside this method, while T2limit and CDlimit were computed just
					// above.
					this.myPLSSampleList.Columns[6].CellStyle = this.newCellStyleGH("Hvalue");
					this.myPLSSampleList.Columns[7].CellStyle = this.newCellStyleNH("nHvalue");
					this.myPLSSampleList.Columns[9].CellStyle = this.newCellStyleT2("T2");
					this.myPLSSampleList.Columns[12].CellStyle = this.newCellStyle("CD", CDlimit);
					// Each header gets its own Style with a tooltip naming the limit its column is
					// judged against.
					Style style = new Style(typeof(DataGridColumnHeader));
					style.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + Math.Round(GHlimit, 1)));
					this.myPLSSampleList.Columns[6].HeaderStyle = style;
					Style style2 = new Style(typeof(DataGridColumnHeader));
					style2.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + Math.Round(NHlimit, 1)));
					this.myPLSSampleList.Columns[7].HeaderStyle = style2;
					Style style3 = new Style(typeof(DataGridColumnHeader));
					style3.Setters.Add(new Setter(ToolTipService.ToolTipProperty, string.Concat(new string[]
					{
						"Hotelling's T2\r\nlimit: ",
						Math.Round(T2limit, 2).ToString(),
						"\r\nF test: with df1: ",
						this.aktiveplsmodel.Factor.ToString(),
						" and df2 ",
						(this.aktiveplsmodel.Ns - this.aktiveplsmodel.Factor).ToString(),
						"\r\nfor ",
						this.aktiveplsmodel.Factor.ToString(),
						" factors and ",
						this.aktiveplsmodel.Ns.ToString(),
						" observations"
					})));
					this.myPLSSampleList.Columns[9].HeaderStyle = style3;
					Style style4 = new Style(typeof(DataGridColumnHeader));
					style4.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Cook's distance\r\nlimit: " + Math.Round(CDlimit, 2).ToString()));
					this.myPLSSampleList.Columns[12].HeaderStyle = style4;
					this.myPLSSampleList.AutoGenerateColumns = false;
					this.myPLSSampleList.ItemsSource = this.newPCASamples;
					this.myPLSSampleList.UnselectAll();
					
					// DisplayOutlier works as bit flags, and each clear bit hides sample columns:
					// bit 0 hides 6, bit 1 hides 7 and 8, bit 2 hides 9, bit 3 hides 10, bit 4
					// hides 11, bit 5 hides 12. Example: 5 (binary 000101) keeps 6 and 9 and hides
					// the others.
					if (this.defaults.ElementAt(0).DisplayOutlier % 64 < 32)
					{
						this.myPLSSampleList.Columns[12].Visibility = Visibility.Hidden;
					}
					if (this.defaults.ElementAt(0).DisplayOutlier % 32 < 16)
					{
						this.myPLSSampleList.Columns[11].Visibility = Visibility.Hidden;
					}
					if (this.defaults.ElementAt(0).DisplayOutlier % 16 < 8)
					{
						this.myPLSSampleList.Columns[10].Visibility = Visibility.Hidden;
					}
					if (this.defaults.ElementAt(0).DisplayOutlier % 8 < 4)
					{
						this.myPLSSampleList.Columns[9].Visibility = Visibility.Hidden;
					}
					if (this.defaults.ElementAt(0).DisplayOutlier % 4 < 2)
					{
						this.myPLSSampleList.Columns[8].Visibility = Visibility.Hidden;
						this.myPLSSampleList.Columns[7].Visibility = Visibility.Hidden;
					}
					if (this.defaults.ElementAt(0).DisplayOutlier % 2 < 1)
					{
						this.myPLSSampleList.Columns[6].Visibility = Visibility.Hidden;
					}
					// The worker and UI thread hand data over stage by stage. DoWork fills tspect
					// or the 3D arrays, reports a stage code and polls wait every 300 ms;
					// ProgressChanged draws that stage and clears wait. The captured locals
					// Points3D, Values3D, Select3D and loadingLength are shared the same way.
					BackgroundWorker backgroundWorker = new BackgroundWorker();
					Point3D[] Points3D = new Point3D[this.aktiveplsmodel.Ns];
					double[] Values3D = new double[this.aktiveplsmodel.Ns];
					int[] Select3D = new int[this.aktiveplsmodel.Ns];
					int loadingLength = 0;
					backgroundWorker.WorkerReportsProgress = true;
					this.pb.Value = 0.0;
					// Stage codes double as progress values; 7, 21, 22 and 31 exceed Maximum 6,
					// and WPF's RangeBase clamps Value to the maximum.
					this.pb.Maximum = 6.0;
					// Set before the worker starts, so its first poll blocks until stage 1 has
					// been painted.
					this.wait = true;
					backgroundWorker.DoWork += delegate (object o, DoWorkEventArgs args)
					{
						BackgroundWorker backgroundWorker2 = o as BackgroundWorker;
						// Stage 1 holds measured against predicted values, laid out [sample, 2].
						this.tspect = new float[this.newPCASamples.Count, 2];
						for (int k = 0; k < this.newPCASamples.Count; k++)
						{
							this.tspect[k, 0] = (float)this.newPCASamples.ElementAt(k).Lab;
							this.tspect[k, 1] = (float)this.newPCASamples.ElementAt(k).Pre;
						}
						backgroundWorker2.ReportProgress(1);
						while (this.wait) Thread.Sleep(300);
						// Stage 2 replaces the prediction with the residual Pre - Lab.
						this.tspect = new float[this.newPCASamples.Count, 2];
						for (int k = 0; k < this.newPCASamples.Count; k++)
						{
							this.tspect[k, 0] = (float)this.newPCASamples.ElementAt(k).Lab;
							this.tspect[k, 1] = (float)(this.newPCASamples.ElementAt(k).Pre - this.newPCASamples.ElementAt(k).Lab);
						}
						// wait is set before each report, never after; otherwise the UI thread
						// could clear it first, and the worker would then set it and poll forever.
						this.wait = true;
						backgroundWorker2.ReportProgress(2);
						while (this.wait) Thread.Sleep(300);
						// Stages 21 and 22 carry no new data. The handler draws them from
						// newPCASamples only when DisplayOutlier bit 3 (and for 22 also bit 4) is
						// set, but it clears wait either way, so a skipped stage never stalls the
						// worker.
						this.wait = true;
						backgroundWorker2.ReportProgress(21);
						while (this.wait) Thread.Sleep(300);
						this.wait = true;
						backgroundWorker2.ReportProgress(22);
						while (this.wait) Thread.Sleep(300);
						// Coefficient curve of the selected factor, index Factor - 1, over as many
						// points as factor 0's B array holds.
						this.firstx = 1f;
						this.lastx = (float)this.aktiveplsmodel.factors.ElementAt(0).B.Length;
						// Rows 1 and 2 collect the mean and spread of the per-group coefficient
						// vectors in bs. The loops read bs entries 0 to Cvg - 1, so bs needs at
						// least Cvg entries once it has more than one; with one or no entry, rows
						// 1 and 2 stay zero.
						if (this.aktiveplsmodel.Cvg > 1)
						{
							this.tspect = new float[3, (int)this.lastx];
							for (int k = 0; k < (int)this.lastx; k++)
							{
								this.tspect[0, k] = (float)this.aktiveplsmodel.factors.ElementAt(this.aktiveplsmodel.Factor - 1).B[k];
							}
							if (this.aktiveplsmodel.factors.ElementAt(this.aktiveplsmodel.Factor - 1).bs.Count > 1)
							{
								for (int l = 0; l < this.aktiveplsmodel.Cvg; l++)
								{
									for (int k = 0; k < (int)this.lastx; k++)
									{
										this.tspect[1, k] += (float)this.aktiveplsmodel.factors.ElementAt(this.aktiveplsmodel.Factor - 1).bs.ElementAt(l).B[k];
									}
								}
								for (int k = 0; k < (int)this.lastx; k++)
								{
									this.tspect[1, k] /= (float)this.aktiveplsmodel.Cvg;
								}
								// Row 2 accumulates the squared deviations of each group from the
								// row 1 mean.
								for (int l = 0; l < this.aktiveplsmodel.Cvg; l++)
								{
									for (int k = 0; k < (int)this.lastx; k++)
									{
										this.tspect[2, k] += (-1f * this.tspect[1, k] + (float)this.aktiveplsmodel.factors.ElementAt(this.aktiveplsmodel.Factor - 1).bs.ElementAt(l).B[k]) * (-1f * this.tspect[1, k] + (float)this.aktiveplsmodel.factors.ElementAt(this.aktiveplsmodel.Factor - 1).bs.ElementAt(l).B[k]);
									}
								}
							}
							// The root of the summed squares is divided by Cvg only when Cvg is 2.
							// Example: group values 1, 2, 3 and 2 at one point give mean 2,
							// squares sum 2 and spread 1.414, so the band below runs from −0.77 to
							// 4.77.
							for (int k = 0; k < (int)this.lastx; k++)
							{
								if (this.aktiveplsmodel.Cvg <= 2)
								{
									this.tspect[2, k] = (float)(Math.Sqrt((double)this.tspect[2, k]) / (double)this.aktiveplsmodel.Cvg);
								}
								else
								{
									this.tspect[2, k] = (float)Math.Sqrt((double)this.tspect[2, k]);
								}
							}
							// Turns mean and spread into a ±1.96 band. Row 1 becomes the upper
							// bound and row 2 the lower. The spread is saved first because row 2 is
							// overwritten first.
							for (int k = 0; k < (int)this.lastx; k++)
							{
								float spread = this.tspect[2, k];
								this.tspect[2, k] = this.tspect[1, k] - 1.96f * spread;
								this.tspect[1, k] += 1.96f * spread;
							}
						}
						else
						{
							// Only the selected factor's coefficient row is drawn.
							this.tspect = new float[1, (int)this.lastx];
							for (int k = 0; k < (int)this.lastx; k++)
							{
								this.tspect[0, k] = (float)this.aktiveplsmodel.factors.ElementAt(this.aktiveplsmodel.Factor - 1).B[k];
							}
						}
						this.wait = true;
						// Code 31 draws three rows (coefficients plus upper and lower band), while
						// code 3 draws the single row.
						if (this.aktiveplsmodel.Cvg > 1)
						{
							backgroundWorker2.ReportProgress(31);
						}
						else
						{
							backgroundWorker2.ReportProgress(3);
						}
						while (this.wait) Thread.Sleep(300);
						// Loadings stage: one row per factor, each as long as factor 0's Loadings.
						// lastx holds the factor count, which the handler passes as the number of
						// series.
						this.firstx = 1f;
						this.lastx = (float)this.aktiveplsmodel.factors.Count;
						int factorCount = this.aktiveplsmodel.factors.Count;
						loadingLength = this.aktiveplsmodel.factors.ElementAt(0).Loadings.Length;
						this.tspect = new float[factorCount, loadingLength];
						for (int f = 0; f < factorCount; f++)
						{
							for (int k = 0; k < loadingLength; k++)
							{
								this.tspect[f, k] = (float)this.aktiveplsmodel.factors.ElementAt(f).Loadings.ElementAt(k);
							}
						}
						this.wait = true;
						backgroundWorker2.ReportProgress(4);
						while (this.wait) Thread.Sleep(300);
						this.firstx = 1f;
						this.lastx = (float)this.aktiveplsmodel.factors.Count;
						// Scores laid out [sample, factor], drawn as one series per sample across
						// the factors; factors with null Scores stay at zero.
						int ns = this.aktiveplsmodel.Ns;
						this.tspect = new float[ns, this.aktiveplsmodel.factors.Count];
						for (int f = 0; f < this.aktiveplsmodel.factors.Count; f++)
						{
							for (int k = 0; k < ns; k++)
							{
								if (this.aktiveplsmodel.factors.ElementAt(f).Scores != null) this.tspect[k, f] = (float)this.aktiveplsmodel.factors.ElementAt(f).Scores.ElementAt(k);
							}
						}
						this.wait = true;
						backgroundWorker2.ReportProgress(5);
						while (this.wait) Thread.Sleep(300);
						// rPLS_w over Eqa_nw points, left at zero when rPLS_w is null. Code 7 is
						// reported before code 6, so 6 is the last stage.
						this.firstx = 1f;
						this.lastx = (float)this.aktiveplsmodel.Eqa_nw;
						this.tspect = new float[1, this.aktiveplsmodel.Eqa_nw];
						for (int k = 0; k < this.aktiveplsmodel.Eqa_nw; k++)
						{
							if (this.aktiveplsmodel.rPLS_w != null) this.tspect[0, k] = (float)this.aktiveplsmodel.rPLS_w[k];
						}
						this.wait = true;
						backgroundWorker2.ReportProgress(7);
						while (this.wait) Thread.Sleep(300);
						ObservableCollection<PCASample> observableCollection = new ObservableCollection<PCASample>();
						double minX = 1000000.0;
						double maxX = -1000000.0;
						double minY = 1000000.0;
						double maxY = -1000000.0;
						double minZ = 1000000.0;
						double maxZ = -1000000.0;
						// Factors 0, 1 and 2 give X, Y and Z, each score divided by the root of
						// its PLSSS. A missing factor, null scores or a zero PLSSS leaves that
						// coordinate at 0.
						for (int m = 0; m < this.aktiveplsmodel.Ns; m++)
						{
							Point3D point3D = default(Point3D);
							if (this.aktiveplsmodel.factors[0].Scores != null && this.aktiveplsmodel.factors[0].PLSSS != 0.0) point3D.X = (float)(this.aktiveplsmodel.factors[0].Scores[m] / Math.Sqrt(this.aktiveplsmodel.factors[0].PLSSS));
							if (this.aktiveplsmodel.factors.Count > 1 && this.aktiveplsmodel.factors[1].Scores != null && this.aktiveplsmodel.factors[1].PLSSS != 0.0) point3D.Y = (float)(this.aktiveplsmodel.factors[1].Scores[m] / Math.Sqrt(this.aktiveplsmodel.factors[1].PLSSS));
							if (this.aktiveplsmodel.factors.Count > 2 && this.aktiveplsmodel.factors[2].Scores != null && this.aktiveplsmodel.factors[2].PLSSS != 0.0) point3D.Z = (float)(this.aktiveplsmodel.factors[2].Scores[m] / Math.Sqrt(this.aktiveplsmodel.factors[2].PLSSS));
							if (point3D.X > maxX) maxX = point3D.X;
							if (point3D.X < minX) minX = point3D.X;
							if (point3D.Y > maxX) maxY = point3D.Y;
							if (point3D.Y < minX) minY = point3D.Y;
							if (point3D.Z > maxZ) maxZ = point3D.Z;
							if (point3D.Z < minZ) minZ = point3D.Z;
							Points3D[m] = point3D;
							// Each point carries its Lab value and is flagged 1 when the model
							// sample's Hvalue exceeds GHlimit; points past the end of samples keep
							// value 0 and flag 0.
							if (this.aktiveplsmodel.samples != null && this.aktiveplsmodel.samples.Count > m)
							{
								Values3D[m] = this.aktiveplsmodel.samples.ElementAt(m).Lab;
								if (this.aktiveplsmodel.samples.ElementAt(m).Hvalue > GHlimit) Select3D[m] = 1;
							}
						}
						this.wait = true;
						backgroundWorker2.ReportProgress(6);
						while (this.wait) Thread.Sleep(300);
					};
					backgroundWorker.ProgressChanged += delegate (object o, ProgressChangedEventArgs args)
					{
						this.pb.Value = (double)args.ProgressPercentage;
						this.pb.Maximum = 6.0;
						if (args.ProgressPercentage == 1)
						{
							// The value plots are square. Example: Width 1200 and ActualHeight 900
							// give min(1050 / 2, 520) = 520.
							double plotSide = Math.Min((base.Width - 150.0) / 2.0, base.ActualHeight - 380.0);
							this.myPLSXyPlot.Height = plotSide;
							this.myPLSXyPlot.Width = plotSide;
							this.PaintValOnCanvas(this.myPLSXyPlot, this.newPCASamples);
						}
						else
						{
							if (args.ProgressPercentage == 2)
							{
								double plotSide = Math.Min((base.Width - 150.0) / 2.0, base.ActualHeight - 380.0);
								this.myPLSXePlot.Height = plotSide;
								this.myPLSXePlot.Width = plotSide;
								this.PaintValOnCanvas(this.myPLSXePlot, this.newPCASamples);
							}
							else
							{
								if (this.defaults.ElementAt(0).DisplayOutlier % 16 >= 8 && args.ProgressPercentage == 21)
								{
									double plotSide = Math.Min((base.Width - 150.0) / 2.0, base.ActualHeight - 380.0);
									this.myPLSlePlot.Height = plotSide;
									this.myPLSlePlot.Width = plotSide;
									this.PaintValOnCanvas(this.myPLSlePlot, this.newPCASamples);
								}
								else
								{
									if (this.defaults.ElementAt(0).DisplayOutlier % 16 >= 8 && this.defaults.ElementAt(0).DisplayOutlier % 32 >= 16 && args.ProgressPercentage == 22)
									{
										double plotSide = Math.Min((base.Width - 150.0) / 2.0, base.ActualHeight - 380.0);
										this.myPLSlXPlot.Height = plotSide;
										this.myPLSlXPlot.Width = plotSide;
										this.PaintValOnCanvas(this.myPLSlXPlot, this.newPCASamples);
									}
									else
									{
										if (args.ProgressPercentage == 3)
										{
											this.PaintOnCanvas(this.myBData, 1, (int)this.lastx, 1f, this.lastx);
										}
										else
										{
											if (args.ProgressPercentage == 31)
											{
												this.PaintOnCanvas(this.myBData, 3, (int)this.lastx, 1f, this.lastx);
											}
											else
											{
												if (args.ProgressPercentage == 4)
												{
													// lastx series, one per factor, of loadingLength
													// points each, over x from 1 to loadingLength.
													this.PaintOnCanvas(this.myPLSLoadingsData, (int)this.lastx, loadingLength, 1f, (float)loadingLength);
												}
												else
												{
													if (args.ProgressPercentage == 5)
													{
														this.PaintOnCanvas(this.myPLSScores, this.newPCASamples.Count, (int)this.lastx, 1f, this.lastx);
													}
													else
													{
														if (args.ProgressPercentage == 7)
														{
															this.PaintOnCanvas(this.myrPLSWeights, 1, (int)this.lastx, 1f, this.lastx);
															// The weights tab and canvas show only when rPLS_w
															// exists and sums to a nonzero value.
															if (this.aktiveplsmodel.rPLS_w == null || this.aktiveplsmodel.rPLS_w.Sum() == 0.0)
															{
																this.myrPLSWeightsTI.Visibility = Visibility.Hidden;
																this.myrPLSWeights.Visibility = Visibility.Hidden;
															}
															else
															{
																this.myrPLSWeightsTI.Visibility = Visibility.Visible;
																this.myrPLSWeights.Visibility = Visibility.Visible;
															}
														}
														else
														{
															if (args.ProgressPercentage == 6)
															{
																// The three arrays are cleared before the new ones
																// are set; all of them have Ns entries in matching
																// order. SphereSize follows ppsize.
																this.PLScanvas3D.Points = null;
																this.PLScanvas3D.Values = null;
																this.PLScanvas3D.Select = null;
																this.PLScanvas3D.SphereSize = 0.0225 * ppsize;
																this.PLScanvas3D.Points = Points3D;
																this.PLScanvas3D.Values = Values3D;
																this.PLScanvas3D.Select = Select3D;
																this.PLScanvasOn3D.ShowViewCube = false;
																this.PLScanvas3D.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
						// Cleared after every code, including codes that draw nothing, which
						// releases the worker's polling loop.
						this.wait = false;
					};
					// Once DoWork returns, the progress bar goes back to a 0 to 100 range and the
					// wait overlay is hidden.
					backgroundWorker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
					{
						this.pb.Value = 0.0;
						this.pb.Maximum = 100.0;
						this.WaitGrid.Visibility = Visibility.Hidden;
					};
					// RunWorkerAsync returns at once, so this method ends while the staged plots
					// are still being drawn behind the visible WaitGrid.
					backgroundWorker.RunWorkerAsync(0);
				}
			}
			else
			{
				// Only factor 0 is shown: one table row with its Fac number and fit values, plus
				// its B coefficients over Eqa_nw points, so B needs at least Eqa_nw entries.
				if (this.aktiveplsmodel.UID == null)
				{
					List<string[]> factorRows = new List<string[]>(0);
					string[] factorRow = new string[]
					{
						(this.myModelData.SelectedItem as PLSModel).factors.ElementAt(0).Fac.ToString() ?? "",
						true.ToString() ?? "",
						(this.myModelData.SelectedItem as PLSModel).factors.ElementAt(0).Sec.ToString("N" + this.defaults[0].DecimalsResults.ToString()) ?? "",
						(this.myModelData.SelectedItem as PLSModel).factors.ElementAt(0).R2c.ToString("0.0000") ?? "",
						(this.myModelData.SelectedItem as PLSModel).factors.ElementAt(0).Rmsecv.ToString("N" + this.defaults[0].DecimalsResults.ToString()) ?? "",
						(this.myModelData.SelectedItem as PLSModel).factors.ElementAt(0).R2.ToString("0.0000") ?? "",
						""
					};
					factorRows.Add(factorRow);
					this.myPLSFactorList.ItemsSource = factorRows;
					this.firstx = 1f;
					this.lastx = (float)(this.myModelData.SelectedItem as PLSModel).Eqa_nw;
					this.tspect = new float[1, (this.myModelData.SelectedItem as PLSModel).Eqa_nw];
					for (int i = 0; i < (this.myModelData.SelectedItem as PLSModel).Eqa_nw; i++)
					{
						this.tspect[0, i] = (float)(this.myModelData.SelectedItem as PLSModel).factors.ElementAt(0).B[i];
					}
					this.PaintOnCanvas(this.myBData, 1, (int)this.lastx, 1f, this.lastx);
				}
			}
		}
	}
}
