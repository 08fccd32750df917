/*
 * Turns finished prediction results into on-screen tables, and watches the prediction threads
 * while they run. worker2_RunWorkerCompleted reads the per-sample, per-model arrays in nmdl3
 * (l_erg, l_H, l_nH, l_Neighbor) and builds one string row per spectrum in spc. When names repeat
 * in preserie, it also builds a second table that averages the accepted predictions for each name.
 * worker20_DoWork polls threadlist and predlist every 100 ms and reports progress until no thread
 * is running. It then hands its argument on as the result that the completed handler receives.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using PlotDLL;
using GarteTix;
using System.Collections.Generic;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Statistics;
using System.Windows.Documents;
using System.Security.Principal;
using OxyPlot.Wpf;
using System.Security.RightsManagement;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Net.Mail;
using System.Windows.Media.Converters;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;
using static System.Reflection.BindingFlags;
using System.Security.Cryptography;
using ClosedXML.Excel;
using System.Runtime.ConstrainedExecution;
using static System.Runtime.CompilerServices.RuntimeHelpers;

namespace GarteTix
{
	// Prediction
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow
	{
		/// <summary>
		/// Function to get results from validation or prediction
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker2_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			// models is read only when there is no error; on error the handler reports the message
			// and rethrows, so nothing below runs.
			ObservableCollection<LOCALModel> models = e.Error == null ? (ObservableCollection<LOCALModel>)e.Result : null;
			pb.Value = 0;
			TaskbarItemInfo.ProgressValue = 0;
			if (e.Error != null)
			{
				OnError(e.Error.Message);
				throw new Exception("Operation failed", e.Error);
			}

			// A run counts as stopped if the worker returned "stopped" or either stop flag is set;
			// the partial output is then shown again instead of tables being built.
			if (e.Result.ToString() == "stopped" || nmdl3.stopped || stopped)
			{
				OnInformation("Calculation stopped by user");
				myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
				OnPredictionOpen();
			}
			else
			{
				if (EmailNotification.IsChecked == true)
				{
					DialogManager.ShowMessageAsync(this, "Information", "Email notification not implemented yet");
				}
				
				myPredictionData.Columns.Add(AddDataGridTextColumn("Pos.", 40, true, "[0]"));
				myPredictionData.Columns.Add(AddDataGridTextColumn("Sample", 100, true, "[1]"));

				// Each model i owns five bound cells starting at 5i+2: value, gH, nH, closest
				// sample and annotation. For example, the second model (i = 1) uses indexes [7] to
				// [11].
				for (int i = 0; i < models.Count; i++)
				{
					myPredictionData.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\n" + models.ElementAt(i).Unit, 60, true, "[" + (i * 5 + 2) + "]", 3));
					myPredictionData.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\ngH", 60, true, "[" + (i * 5 + 3) + "]", 2));
					myPredictionData.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\nnH", 60, true, "[" + (i * 5 + 4) + "]", 2));
					myPredictionData.Columns.Add(AddDataGridTextColumn("Closest sample", 100, true, "[" + (i * 5 + 5) + "]", -1));
					myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 30, true, "[" + (i * 5 + 6) + "]", -1));
				}

				rowsl = new List<string[]>();

				for (int i = 0; i < spc.ns; i++)
				{
					// The row length matches the column layout above; index 5*models.Count+1 is
					// the annotation cell of the last model.
					string[] row = new string[5 * models.Count + 2];
					row[0] = (i + 1).ToString();
					row[1] = spc.l_samplename[i];
					row[5 * models.Count + 1] = "";
					
					for (int j = 0; j < models.Count; j++)
					{
						// A sample/model pair with no result leaves its five cells unset, so the
						// grid shows them blank.
						if (nmdl3.l_erg[i] != null && nmdl3.l_erg[i][j] != null && nmdl3.l_erg[i][j][0] is object)
						{
							row[j * 5 + 2] = Math.Round(nmdl3.l_erg[i][j][0], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "";
							row[j * 5 + 3] = Math.Round(nmdl3.l_H[i][j][0], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier) + "";
							row[j * 5 + 4] = Math.Round(nmdl3.l_nH[i][j][0], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier) + "";
							row[j * 5 + 5] = nmdl3.l_Neighbor[i][j][0];

							// Annotation letters: G when gH exceeds GHlimit, N when nH exceeds
							// NHlimit; both together give "GN".
							if (nmdl3.l_H[i][j][0] > GHlimit)
								row[j * 5 + 6] += "G";

							if (nmdl3.l_nH[i][j][0] > NHlimit)
								row[j * 5 + 6] += "N";

							if (row[j * 5 + 6] == "")
								row[j * 5 + 6] = " ";
						}
					}

					rowsl.Add(row);
				}

				myTextBlock.Visibility = Visibility.Hidden;
				ClearScreen();
				myPredictionOutput.Visibility = Visibility.Visible;

				myPredictionData.AutoGenerateColumns = false;
				myPrediction2D.Visibility = Visibility.Hidden;
				myPrediction3D.Visibility = Visibility.Hidden;
				myPredictionData.ItemsSource = rowsl;

				bool av = false;
				HashSet<string> ave = new();
				foreach (Sample sample in preserie.samples)
				{
					ave.Add(sample.Name);
				}

				// The averaging table appears only if some names repeat. For example, six spectra
				// carrying three distinct names give 3 < 6.
				if (ave.Count < preserie.Ns)
					av = true;
				if (av)
				{
					myPredictionAve.Visibility = Visibility.Visible;
					myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Pos.", 40, true, "[0]"));
					myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Sample", 100, true, "[1]"));

					// Add addional columns in datagrid
					myPredictionDataAve.Sorting += new DataGridSortingEventHandler(OnSortDG);

					for (int i = 0; i < models.Count; i++)
					{
						myPredictionDataAve.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\n" + models.ElementAt(i).Unit, 60, true, "[" + (i * 4 + 2) + "]", defaults.ElementAt(0).DecimalsResults));
						myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 60, true, "[" + (i * 4 + 3) + "]", defaults.ElementAt(0).DecimalsResults));
						myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 60, true, "[" + (i * 4 + 4) + "]"));
						myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 60, true, "[" + (i * 4 + 5) + "]"));
					}

					List<object> l = new();
					List<List<double>> ll = new();
					int j = 0;
					int k = 0;
					string[] a = new string[models.Count];

					// Names are ordered with CompareNatural before rows are numbered, so Pos.
					// follows that order.
					ave = new(ave.OrderBy(f => f, new CustomComparer<string>(CompareNatural)));
					foreach (string l_samplename in ave)
					{
						string[] row = new string[4 * models.Count + 2];
						row[0] = (j + 1).ToString();
						row[1] = l_samplename;
						j++;
						k = 0;

						ll.Clear();

						for (int n = 0; n < models.Count; n++)
						{
							a[n] = "";
							List<double> ld = new List<double>();
							ll.Add(ld);
						}

						// The loop index i is used for both preserie.samples and nmdl3 results, so
						// the two must be in the same order.
						for (int i = 0; i < preserie.samples.Count; i++)
						{
							if (preserie.samples[i].Name == l_samplename)
							{
								k++;
								bool filterfailed = false;
								if (flag_filter_series == true)
									if (!ApplyFilter(preserie.samples[i].Spect, selectedfilter))
										filterfailed = true;

								// A value is averaged only if the filter passed, it lies within
								// the model's Min..Max, and gH and nH are within their limits.
								// Otherwise the first matching reason adds one letter: F for
								// filter, G for gH, N for nH, E for out of range. Each letter is
								// added at most once per name.
								for (int j2 = 0; j2 < models.Count; j2++)
									if (nmdl3.l_erg[i] == null || nmdl3.l_erg[i][j2] == null)
										continue;
									else if (!filterfailed && nmdl3.l_erg[i][j2][0] >= models.ElementAt(j2).Min && nmdl3.l_erg[i][j2][0] <= models.ElementAt(j2).Max && nmdl3.l_H[i][j2][0] <= GHlimit && nmdl3.l_nH[i][j2][0] <= NHlimit)
									{
										ll[j2].Add((double)nmdl3.l_erg[i][j2][0]);
									}
									else if (filterfailed)
									{
										if (!a[j2].Contains("F"))
											a[j2] += "F";
									}
									else if (nmdl3.l_H[i][j2][0] > GHlimit)
									{
										if (!a[j2].Contains("G"))
											a[j2] += "G";
									}
									else if (nmdl3.l_nH[i][j2][0] > NHlimit)
									{
										if (!a[j2].Contains("N"))
											a[j2] += "N";
									}
									else if (!a[j2].Contains("E"))
										a[j2] += "E";
							}
						}

						// The n column reads accepted/total; for example, three replicates with
						// one out of range give "2/3" and annotation "E".
						for (int n = 0; n < models.Count; n++)
						{
							if (ll[n].Count == 0)
							{
								// With no accepted value, the cell shows the miss value and an SD
								// of zero.
								row[n * 4 + 2] = Math.Round(miss, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "";
								row[n * 4 + 3] = Math.Round(0.0, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "";
								row[n * 4 + 4] = ll[n].Count + "/" + k;
								row[n * 4 + 5] = a[n];
							}
							else if (ll[n].Count == 1)
							{
								// A single value has no spread, so its SD is written as zero
								// rather than computed.
								row[n * 4 + 2] = Math.Round(ll[n].Average(), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "";
								row[n * 4 + 3] = Math.Round(0.0, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "";
								row[n * 4 + 4] = ll[n].Count + "/" + k;
								row[n * 4 + 5] = a[n];
							}
							else
							{
								row[n * 4 + 2] = Math.Round(ll[n].Average(), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "";
								// With two or more values, MathNet's StandardDeviation gives the
								// sample standard deviation (n−1 denominator).
								row[n * 4 + 3] = Math.Round(ll[n].StandardDeviation(), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults) + "";
								row[n * 4 + 4] = ll[n].Count + "/" + k;
								row[n * 4 + 5] = a[n];
							}
						}

						l.Add(row);
					}
					myPredictionDataAve.AutoGenerateColumns = false;
					myPredictionDataAve.ItemsSource = l;
				}
				myTC_ValidationOutputLeft.Visibility = Visibility.Visible;
				myValOptions.IsEnabled = true;
				// The enabled and disabled items are picked by position, so they depend on the
				// item order in the PredictionCM resource.
				ContextMenu myCM = FindResource("PredictionCM") as ContextMenu;
				myPredictionData.ContextMenu = myCM;
				(myCM.Items[4] as MenuItem).IsEnabled = true;
				(myCM.Items[5] as MenuItem).IsEnabled = false;
				myValFinish.IsEnabled = true;
				myValOptions.IsEnabled = true;
				myValDocument.IsEnabled = true;
				DataContext = new MainViewModel();
				
				// An ActualWidth of zero means c0 has not been laid out yet, so a fixed width is
				// used instead of the width derived from c2.
				if (c0.ActualWidth == 0)
					myPredictionData.Width = 950;
				else
					myPredictionData.Width = c2.ActualWidth - 10;

				TC_Prediction.SelectedIndex = 0;
			}
		}
		
		/// <summary>
		/// Function to run predictions in multithreading mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker20_DoWork(object sender, DoWorkEventArgs e)
		{
			// i counts progress reports and is passed as both the percentage and the user state.
			int i = 0;
			bool ready = true;

			while (ready)
			{
				PredictionNew x = null;
				if (predlist.Count > 0)
					x = predlist[predlist.Count - 1];

				// Only the newest entry in predlist is checked, and only when its output is longer
				// than two characters.
				if (x != null && x.woutput.Length > 2)
				{
					if (x.woutput.StartsWith("\n"))
					{
						// The counter grows on every poll where that output starts with a newline,
						// so repeated polls of the same output each add one.
						i++;
						(sender as System.ComponentModel.BackgroundWorker).ReportProgress(i, i);
					}
				}

				// The loop keeps going only if some thread in threadlist is not Stopped; with an
				// empty list it ends after one pass.
				ready = false;

				for (int j = 0; j < threadlist.Count; j++)
					if (threadlist[j].ThreadState != System.Threading.ThreadState.Stopped)
						ready = true;

				// The 100 ms sleep limits how often shared state is polled.
				System.Threading.Thread.Sleep(100);
			}
			// The argument is passed through unchanged and becomes e.Result in the completed
			// handler.
			e.Result = e.Argument;
		}
	}
}
