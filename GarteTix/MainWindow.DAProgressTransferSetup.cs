/*
 * Handles the discriminant-analysis worker's callbacks and prepares the screen for building a
 * transfer model between two spectra series. The DA progress handler treats the reported value as
 * a message code. Depending on the code, it fills a result grid from the tab-separated text in
 * woutput, or it plots wresults. Each branch then clears the shared wait flag so the waiting side
 * can go on. Transfer setup fills the source and target dropdowns and starts a background worker
 * that reports steps one by one, sleeping until the UI thread has painted each plot and cleared
 * wait. Closing a dropdown checks that both series share an x-scale and a sample count, draws
 * overlay and difference plots, and enables the transfer methods according to the sample count.
 */
#define AllocConsole	//console for debug

using Accord.MachineLearning;
using Accord.Math;
using Accord.Neuro.Networks;
using Accord.Statistics;
using Accord.Statistics.Distributions.Fitting;
using Accord.Statistics.Distributions.Univariate;
using Ionic.Zip;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using Accord.MachineLearning.VectorMachines;

namespace GarteTix {
	/// <summary>
	/// This is the main window
	/// </summary>
	public partial class MainWindow : MetroWindow {

		/// <summary>
		/// Color the mean rows
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnLoadRow(object sender, DataGridRowEventArgs e) {
			// Each check uses one grid's own item count, so only the third-last row gets the
			// SystemColor brush and the second-last gets LightSalmon. For example, with 10 items,
			// index 7 is recoloured, index 8 turns salmon, and the last row keeps its background.
			DataGridRow dgr = e.Row;
			if (dgr.GetIndex() == DAResultsTab.Items.Count - 3) {// mean line in local model
				dgr.Background = FindResource("SystemColor") as SolidColorBrush;
			}
			if (dgr.GetIndex() == DAResultsTab.Items.Count - 2) {// mean line in local model
				dgr.Background = Brushes.LightSalmon;
			}
			if (dgr.GetIndex() == myValDAResults.Items.Count - 3) {// mean line in global model
				dgr.Background = FindResource("SystemColor") as SolidColorBrush;
			}
			if (dgr.GetIndex() == myValDAResults.Items.Count - 2) {// mean line in global model
				dgr.Background = Brushes.LightSalmon;
			}
			// myDATable can be null, so its two checks are guarded. The other two grids are used
			// without a null check.
			if (myDATable != null) {
				if (dgr.GetIndex() == myDATable.Items.Count - 3) {// mean line in dat
					dgr.Background = FindResource("SystemColor") as SolidColorBrush;
				}
				if (dgr.GetIndex() == myDATable.Items.Count - 2) {// mean line in dat
					dgr.Background = Brushes.LightSalmon;
				}
			}
		}

		/// <summary>
		/// Background work for the DA (empty)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void workerDA_DoWork(object sender, DoWorkEventArgs e) {
		}

		/// <summary>
		/// Report outliers assecing to the algorithm
		///    1) ILS: full answer before writing to excel
		///    2) MCD: simple answer after leasrning to learn and some mor features
		/// From LDA evaluation to test
		///    1) global answer after learning
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void workerDA_ProgressChanged(object sender, ProgressChangedEventArgs e) {
			// ProgressPercentage is used as a code, not a percentage: -10 is an error, -2 is the
			// full ILS table, a positive value is a pass index with the short table, 0 is only an
			// acknowledgement, and any other negative value plots wresults.
			int catchID = e.ProgressPercentage;

			if (catchID == -10) {// Error
				// Every branch ends with wait = false, which releases the side that is waiting for
				// the UI thread to finish handling this report.
				OnError(woutput);
				wait = false;
			}
			else if (catchID == -2) {// ILS full
				myDGBlock.Visibility = Visibility.Visible;
                // Columns are removed from the last to the first, so each RemoveAt index is still
                // valid after the earlier removals.
                for (var i = myDGBlock.Columns.Count; i > 0; i--) myDGBlock.Columns.RemoveAt(i - 1);

				// The binding paths "[0]" and "[1]" index into each row's string array, so cell k
				// shows field k of a tab-separated line.
				myDGBlock.Columns.Add(AddDataGridTextColumn("Constituent", 120, true, "[0]", -1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Action", 220, true, "[1]", -1));
				List<string[]> l = new List<string[]>();
				// woutput is split into lines on '\n', empty lines are skipped, and each line is
				// split on tabs into one row. For example, "A\tkeep\n" gives a single row
				// {"A","keep"}.
				string[] x = woutput.Split('\n');
				for (int j = 0; j < x.Length; j++) {
					if (x[j].Length > 0)
						l.Add(x[j].Split('\t'));
				}
				// The previous list is detached before the new one is bound. AutoGenerateColumns
				// stays off, so only the columns added above are shown.
				myDGBlock.ItemsSource = null;
				myDGBlock.AutoGenerateColumns = false;
				myDGBlock.ItemsSource = l;
				wait = false;
			}
			else if (catchID > 0) {//ILS short
				// The bar runs from 0 to all, and the pass index is shifted by one. For example,
				// all = 20 and catchID = 4 give a bar value of 5 and a taskbar fraction of 5/20 =
				// 0.25.
				pb.Maximum = all;
				pb.Value = catchID + 1;
				TaskbarItemInfo.ProgressValue = (e.ProgressPercentage + 1d) / all;

				myDGBlock.Visibility = Visibility.Visible;
                for (var i = myDGBlock.Columns.Count; i > 0; i--) myDGBlock.Columns.RemoveAt(i - 1);

				// The short table has seven columns, bound to fields [0] to [6] of each
				// tab-separated line.
				myDGBlock.Columns.Add(AddDataGridTextColumn("Outlier\nPass", 50, true, "[0]", -2));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Name", 120, true, "[1]", -1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Reference\nvalue", 70, true, "[2]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Predicted\nvalue", 70, true, "[3]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Diff", 60, true, "[4]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("t value", 60, true, "[5]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("global H", 60, true, "[6]", 1));
				List<string[]> l = new List<string[]>();
				string[] x = woutput.Split('\n');
				for (int j = 0; j < x.Length; j++) {
					if (x[j].Length > 0)
						l.Add(x[j].Split('\t'));
				}
				myDGBlock.ItemsSource = null;
				myDGBlock.AutoGenerateColumns = false;
				myDGBlock.ItemsSource = l;
				wait = false;
			}
			else if (catchID == 0) {
				// Zero carries no data; it only lets the waiting side continue.
				wait = false;
			}
			else {
				// Plot data set before outlier elimination
				myTextPlot.Visibility = Visibility.Visible;
				// tspect is a transposed float copy of wresults: wresults[i, j] goes to tspect[j,
				// i]. A 3 × 100 result therefore becomes a 100 × 3 array.
				tspect = new float[wresults.GetLength(1), wresults.GetLength(0)];
				for (int i = 0; i < wresults.GetLength(0); i++) {
					for (int j = 0; j < wresults.GetLength(1); j++) {
						tspect[j, i] = (float)wresults[i, j];
					}
				}
				// The worker is released once the plot has been drawn.
				PaintOnCanvas(myTextPlot, wresults.GetLength(1), wresults.GetLength(0), 1f, wresults.GetLength(0), const_name);
				wait = false;
			} // catchID!=0
		}

		/// <summary>
		/// DA worker finished
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void workerDA_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

			// The project panel is re-enabled whatever the outcome.
			myProject.IsEnabled = true;

			// A worker exception is shown, and the screen returns to the DA model input through
			// the same handler the Back button uses.
			if (e.Error != null) {
				OnError(e.Error.Message);
				OnNewDAModelBack(null, null);
			}
			else {
				// The worker's Result is expected to be the Parameter it was started with. Its
				// flags decide how much screen update follows.
				Parameter p = (Parameter)e.Result;
				// No report for scripted events
				if ((p.bvs || p.rpls) || p.scripted) {// button_value_selection or Reject_p_lambda_s
					script_wait = false;
				}
				else {
					// A mode of 100 or above also only releases the script, and it returns before
					// the progress bar is reset.
					if (p.mode >= 100) {
						script_wait = false;
						return;
					}

					// The progress display is reset and the model output area is shown on a
					// cleared screen.
					pb.Value = 0;
					TaskbarItemInfo.ProgressValue = 0;
					ClearScreen();
					myNewDAModelGrid.Visibility = Visibility.Visible;
					myModelOutputLeft.Visibility = Visibility.Visible;
					// A normal run lets the user go back. A fast run disables Back and calls
					// OnProjectRead instead.
					if (!p.fast) {
						myNewBackBtn.IsEnabled = true;
						ContextMenu cm = FindResource("DAMLCM") as ContextMenu;
					}
					else {
						myNewBackBtn.IsEnabled = false;
						OnProjectRead();
					}
				}
			} // no error
		}

		/// <summary>
		/// Back to the input of a new DA model
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnNewDAModelBack(object sender, RoutedEventArgs e) {
			// The screen returns to the model input grid. newDAModels is replaced by an empty
			// collection, so models from the previous run are no longer listed.
			ClearScreen();
			myModelOutputLeft.Visibility = Visibility.Hidden;
			myModelingLeft.Visibility = Visibility.Visible;
			myNewDAModelInputGrid.Visibility = Visibility.Visible;
			newDAModels = new ObservableCollection<DAModel>();
		}

		/// <summary>
		/// Enable/disable ECV options
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSVMNo_Changed(object sender, SelectionChangedEventArgs e) {
			// Only the method combo box is handled. SVM collapses rows dmr9 to dmr11 to zero
			// height, SIMCA shows them at 30, and any other method leaves them unchanged.
			// Appending "" turns a null selection into an empty string.
			if (sender == mydMethod) {
				string selMethod = mydMethod.SelectedItem + "";
				if (selMethod == "SVM") {
					dmr9.Height = new GridLength(0);
					dmr10.Height = new GridLength(0);
					dmr11.Height = new GridLength(0);
				}
				else if (selMethod == "SIMCA") {
					dmr9.Height = new GridLength(30);
					dmr10.Height = new GridLength(30);
					dmr11.Height = new GridLength(30);
				}
			}
		}

		/// <summary>
		/// Create a transfer model out of two existing spectra sets
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private async void OnNewTMModel(object sender, RoutedEventArgs e) {
			// A transfer needs a source series and a target series, so fewer than two series in
			// the project stops here.
			if (project.series.Count < 2) {
				OnInformation("This feature requires at least two sample sets in the project.");
				return;
			}

			// The series selected in the project list becomes the source candidate. Above 10000
			// spectra, the user must confirm, because all of them get plotted.
			aktiveserie = null;
			if (myProjectSeries.SelectedItems.Count > 0)
				aktiveserie = myProjectSeries.SelectedItem as Serie;
			if (aktiveserie != null && aktiveserie.Ns > 10000) {
				MessageDialogResult ans = await DialogManager.ShowMessageAsync(this, "Question", "Shall this file " + aktiveserie.Name + " with " + aktiveserie.Ns + " spectra be used to create a transfer model?\n\nPlotting that many spectra might crash the program.", MessageDialogStyle.AffirmativeAndNegative);
				if (ans == MessageDialogResult.Negative)
					return;
			}
			// Any confirmation has already been given, so the parameterless overload does the
			// setup.
			OnNewTMModel();
		}

		/// <summary>
		/// Create a tranfer model from a serie.
		/// null = new file
		/// not null = serie
		/// </summary>
		private void OnNewTMModel() {
			// The transfer panel is reset: texts are emptied, newtmodel is dropped, and Finish and
			// Save stay disabled until a model exists.
			ClearScreen();
			myTCModelingLeft.Visibility = Visibility.Visible;
			c0.Width = new GridLength(150);

			myTransferGrid.Visibility = Visibility.Visible;
			myNewTransferBackBtn.IsEnabled = true;
			myNewTransferFinishBtn.IsEnabled = false;
			myNewTransferSaveBtn.IsEnabled = false;
			TASnTLbL.Content = "Serial number";
			SourceCn.Text = "";
			Source.Text = "";
			TargetCn.Text = "";
			Target.Text = "";
			newtmodel = null;
			// With a preselected series, both dropdowns list only series with the same number of
			// points (Nw) as the source, sorted by name. The source is preselected and no target
			// is chosen.
			if (aktiveserie != null) {
				source = aktiveserie;

				List<string> nl = new List<string>();
				for (int i = 0; i < series.Count; i++) {
					if (series.ElementAt(i).Nw == aktiveserie.Nw)
						nl.Add(series.ElementAt(i).Name);
				}
				nl.Sort();
				Targetlist.ItemsSource = nl;
				Sourcelist.ItemsSource = nl;
				Sourcelist.SelectedItem = source.Name;
				Targetlist.SelectedIndex = -1;
				SourceCn.Text = source.samples.Count + "";
				Source.Text = source.Mn;

				target = new Serie();
				sspc = new Spectra(source.Ns, source.Nw);
				tspc = new Spectra(source.Ns, source.Nw);
				// sspc is filled sample by sample, row j being the spectrum of source sample j.
				for (int j = 0; j < source.Ns; j++) {
					for (int i = 0; i < source.Nw; i++) {
						sspc.l_spect[j, i] = source.samples.ElementAt(j).Spect[i];
					}
				}

				// Show the spectra
				// Using background worker to enable drawing of partly...
				BackgroundWorker bw = new BackgroundWorker();
				bw.WorkerReportsProgress = true;
				bw.DoWork += delegate (object o, DoWorkEventArgs args1) {
					BackgroundWorker b = o as BackgroundWorker;
					wait = true;
					b.ReportProgress(1);
					while (wait) { System.Threading.Thread.Sleep(100); }

					// After step 1 has painted the filled sspc, sspc and tspc are replaced by new
					// Spectra of the same size. Steps 2 to 4 therefore paint tspc as the
					// constructor creates it, not data from any series.
					sspc = new Spectra(source.Ns, source.Nw);
					tspc = new Spectra(source.Ns, source.Nw);
					wait = true;
					b.ReportProgress(2);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(3);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(4);
					while (wait) { System.Threading.Thread.Sleep(100); }

					// tspc is shrunk to one row to match the row count of 1 passed for the RSQ and
					// RSE plots.
					tspc = new Spectra(1, source.Nw);
					wait = true;
					b.ReportProgress(5);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(6);
					while (wait) { System.Threading.Thread.Sleep(100); }
				};
				bw.ProgressChanged += delegate (object o, ProgressChangedEventArgs args) {

					int value = args.ProgressPercentage;
					if (value == 1) {
						PaintOnCanvas(mySourcePlot, sspc.l_spect, source.Ns, source.Nw, source.Sw, source.Ew);
					}
					else if (value == 2) {
						PaintOnCanvas(myTargetPlot, tspc.l_spect, source.Ns, source.Nw, source.Sw, source.Ew);
					}
					else if (value == 3) {
						PaintOnCanvas(myBothPlot, tspc.l_spect, source.Ns, source.Nw, source.Sw, source.Ew);
					}
					else if (value == 4) {
						PaintOnCanvas(myDiffPlot, tspc.l_spect, source.Ns, source.Nw, source.Sw, source.Ew);
					}
					else if (value == 5) {
						PaintOnCanvas(myRSQPlot, tspc.l_spect, 1, source.Nw, source.Sw, source.Ew);
					}
					else if (value == 6) {
						PaintOnCanvas(myRSEPlot, tspc.l_spect, 1, source.Nw, source.Sw, source.Ew);
					}
					wait = false;
				};
				bw.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args1) {

				};
				bw.RunWorkerAsync();
			}
			else { // no serie
				// Without a preselected series, every series is offered, nothing is selected, and
				// placeholder 1 × 700 spectra are drawn on a fixed axis from 1100 to 2498. Only
				// steps 1 to 4 paint here; steps 5 and 6 only clear wait.
				List<string> nl = new List<string>();
				for (int i = 0; i < series.Count; i++) {
					nl.Add(series.ElementAt(i).Name);
				}
				nl.Sort();
				Targetlist.ItemsSource = nl;
				Sourcelist.ItemsSource = nl;
				Sourcelist.SelectedIndex = -1;
				Targetlist.SelectedIndex = -1;
				sspc = new Spectra(1, 700);
				tspc = new Spectra(1, 700);
				source = new Serie();
				target = new Serie();

				// Show the spectra
				// Using background worker to enable drawing of partly...
				BackgroundWorker bw = new BackgroundWorker();
				bw.WorkerReportsProgress = true;
				bw.DoWork += delegate (object o, DoWorkEventArgs args1) {
					BackgroundWorker b = o as BackgroundWorker;
					wait = true;
					b.ReportProgress(1);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(2);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(3);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(4);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(5);
					while (wait) { System.Threading.Thread.Sleep(100); }

					wait = true;
					b.ReportProgress(6);
					while (wait) { System.Threading.Thread.Sleep(100); }
				};
				bw.ProgressChanged += delegate (object o, ProgressChangedEventArgs args) {

					int value = args.ProgressPercentage;
					if (value == 1) {
						PaintOnCanvas(mySourcePlot, sspc.l_spect, 1, 700, 1100, 2498);
					}
					else if (value == 2) {
						PaintOnCanvas(myTargetPlot, tspc.l_spect, 1, 700, 1100, 2498);
					}
					else if (value == 3) {
						PaintOnCanvas(myBothPlot, tspc.l_spect, 1, 700, 1100, 2498);
					}
					else if (value == 4) {
						PaintOnCanvas(myDiffPlot, tspc.l_spect, 1, 700, 1100, 2498);
					}
					wait = false;
				};
				bw.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args1) {

				};
				bw.RunWorkerAsync();
			}
			// The transfer methods stay disabled until the dropdown handler has accepted a source
			// and target pair.
			AddTM.IsEnabled = false;
			SlopeTM.IsEnabled = false;
			QuadTM.IsEnabled = false;
			PDSTM.IsEnabled = false;
		}

		/// <summary>
		/// Target dropdown - Source dropdown
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public async void OnTargetDropDownClose(object sender, EventArgs e) {
			// All method buttons are disabled first, so they are enabled again only if every check
			// below passes.
			AddTM.IsEnabled = false;
			SlopeTM.IsEnabled = false;
			QuadTM.IsEnabled = false;
			PDSTM.IsEnabled = false;

			// The chosen name is looked up in series. If several series share that name, the last
			// match wins.
			if ((sender as ComboBox) == Targetlist) {//target
				if (Targetlist.SelectedItem == null)
					return;

				for (int i = 0; i < series.Count; i++) {
					if (series.ElementAt(i).Name == Targetlist.SelectedItem.ToString()) {
						target = series.ElementAt(i);
						Target.Text = series.ElementAt(i).Mn;
						TargetCn.Text = series.ElementAt(i).Ns + "";
					}
				}
				tspc = Serie2spc(target);
				PaintOnCanvas(myTargetPlot, tspc.l_spect, target.Ns, target.Nw, target.Sw, target.Ew);
			}
			else if ((sender as ComboBox) == Sourcelist) {
				// Choosing a new source drops any model that was already built, and with it Finish.
				newtmodel = null;
				myNewTransferFinishBtn.IsEnabled = false;
				if (Sourcelist.SelectedItem == null)
					return;

				for (int i = 0; i < series.Count; i++) {
					if (series.ElementAt(i).Name == Sourcelist.SelectedItem.ToString()) {
						source = series.ElementAt(i);
						Source.Text = series.ElementAt(i).Mn;
						SourceCn.Text = series.ElementAt(i).Ns + "";
					}
				}
				sspc = Serie2spc(source);
				PaintOnCanvas(mySourcePlot, sspc.l_spect, source.Ns, source.Nw, source.Sw, source.Ew);

				// After a new source is chosen, the target list is rebuilt with every series that
				// has no more points than the source. This allows a target whose x-range is a
				// subset of the source's.
				List<string> l = new List<string>();
				for (int i = 0; i < series.Count; i++) {
					if (series.ElementAt(i).Nw <= source.Nw)//Copy to other channels
						l.Add(series.ElementAt(i).Name);
				}
				l.Sort();
				Targetlist.ItemsSource = l;
			}
			// The handler stops while no usable target exists. This covers the empty Serie created
			// by OnNewTMModel, which has no Name and Nw = 0.
			if (target == null)
				return;
			if (target.Name == null)
				return;
			if (target.Nw == 0)
				return;

			mySingleTransfer.Visibility = Visibility.Visible;
			myMultiTransfer.Visibility = Visibility.Visible;
			ReverseOrder.IsEnabled = true;

			// A target with fewer points is accepted if it lies inside the source range with the
			// same step. For example, a source of 1100 to 2498 with 700 points has step 1398/699 =
			// 2, and a target of 1200 to 2400 with 601 points has step 1200/600 = 2.
			if (target.Nw < source.Nw && target.Sw >= source.Sw && target.Ew <= source.Ew && ((((target.Ew - target.Sw) / (target.Nw - 1)) == ((source.Ew - source.Sw) / (source.Nw - 1))))) {
				// Both x-scales are different, but the smaller one fits exactly into the larger one.
				// allowed
			}
			else {
				// Outside the subset case, point count, start and end must all match. Each failure
				// hides both panels, disables the methods and falls back to AddTM checked.
				if (target.Nw != source.Nw) {
					OnError("Number of data points don't match: " + target.Nw + " - " + source.Nw);
					mySingleTransfer.Visibility = Visibility.Hidden;
					myMultiTransfer.Visibility = Visibility.Hidden;
					AddTM.IsEnabled = false;
					SlopeTM.IsEnabled = false;
					QuadTM.IsEnabled = false;
					PDSTM.IsEnabled = false;
					AddTM.IsChecked = true;
					return;
				}
				if (target.Sw != source.Sw) {
					OnError("Start data points don't match: " + target.Sw + " - " + source.Sw);
					mySingleTransfer.Visibility = Visibility.Hidden;
					myMultiTransfer.Visibility = Visibility.Hidden;
					AddTM.IsEnabled = false;
					SlopeTM.IsEnabled = false;
					QuadTM.IsEnabled = false;
					PDSTM.IsEnabled = false;
					AddTM.IsChecked = true;
					return;
				}
				if (target.Ew != source.Ew) {
					OnError("End data points don't match: " + target.Ew + " - " + source.Ew);
					mySingleTransfer.Visibility = Visibility.Hidden;
					myMultiTransfer.Visibility = Visibility.Hidden;
					AddTM.IsEnabled = false;
					SlopeTM.IsEnabled = false;
					QuadTM.IsEnabled = false;
					PDSTM.IsEnabled = false;
					AddTM.IsChecked = true;
					return;
				}
			}
			// Sample counts must be equal, because samples are paired by position. Fewer target
			// samples give a warning and more give an error, and both stop here.
			if (target.Ns < source.Ns) {
				OnWarning("Number of samples don't match: \r\nsource/host: " + source.Ns + " \r\ntarget/master: " + target.Ns + "\r\n\r\nThe need to be indentical..");
				mySingleTransfer.Visibility = Visibility.Hidden;
				myMultiTransfer.Visibility = Visibility.Hidden;
				AddTM.IsEnabled = false;
				SlopeTM.IsEnabled = false;
				QuadTM.IsEnabled = false;
				PDSTM.IsEnabled = false;
				AddTM.IsChecked = true;
				return;
			}
			if (target.Ns > source.Ns) {
				OnError("Number of samples from source/host (" + source.Ns + ") and number of samples from target/master (" + target.Ns + ") need to be identical.");
				mySingleTransfer.Visibility = Visibility.Hidden;
				myMultiTransfer.Visibility = Visibility.Hidden;
				AddTM.IsEnabled = false;
				SlopeTM.IsEnabled = false;
				QuadTM.IsEnabled = false;
				PDSTM.IsEnabled = false;
				AddTM.IsChecked = true;
				return;
			}

			// Methods are enabled by sample count. One pair offers only the single transfer. Two
			// pairs enable add and slope. Three or four pairs also enable quadratic. Five or more
			// also enable PDS. AddTM is checked as the default each time.
			if (target.Ns == 1) {
				mySingleTransfer.Visibility = Visibility.Visible;
				myMultiTransfer.Visibility = Visibility.Hidden;
				AddTM.IsEnabled = false;
				SlopeTM.IsEnabled = false;
				QuadTM.IsEnabled = false;
				PDSTM.IsEnabled = false;
				AddTM.IsChecked = true;
			}
			else if (target.Ns == 2) {
				mySingleTransfer.Visibility = Visibility.Hidden;
				myMultiTransfer.Visibility = Visibility.Visible;
				AddTM.IsEnabled = true;
				SlopeTM.IsEnabled = true;
				QuadTM.IsEnabled = false;
				PDSTM.IsEnabled = false;
				AddTM.IsChecked = true;
			}
			else if (target.Ns > 2 && target.Ns < 5) {
				mySingleTransfer.Visibility = Visibility.Hidden;
				myMultiTransfer.Visibility = Visibility.Visible;
				AddTM.IsEnabled = true;
				SlopeTM.IsEnabled = true;
				QuadTM.IsEnabled = true;
				PDSTM.IsEnabled = false;
				AddTM.IsChecked = true;
			}
			else if (target.Ns > 4) {
				mySingleTransfer.Visibility = Visibility.Hidden;
				myMultiTransfer.Visibility = Visibility.Visible;
				AddTM.IsEnabled = true;
				SlopeTM.IsEnabled = true;
				QuadTM.IsEnabled = true;
				PDSTM.IsEnabled = true;
				AddTM.IsChecked = true;
			}
			// Sample names are compared pair by pair at the same index. Any mismatch asks the
			// user, and No resets the panel as if a check had failed.
			if (myMultiTransfer.Visibility == Visibility.Visible) {
				bool naswn = false;
				for (int i = 0; i < source.Ns; i++) {
					if (source.samples.ElementAt(i).Name != target.samples.ElementAt(i).Name)
						naswn = true;
				}
				if (naswn) {
					MetroDialogSettings mySettings = new MetroDialogSettings() {
						AffirmativeButtonText = "Yes",
						NegativeButtonText = "No"
					};
					MessageDialogResult res = await this.ShowMessageAsync("Warning", "Sample names don't match!\r\n\r\nDo you want to continue?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
					if (res == MessageDialogResult.Negative) {
						mySingleTransfer.Visibility = Visibility.Hidden;
						myMultiTransfer.Visibility = Visibility.Hidden;
						AddTM.IsEnabled = false;
						SlopeTM.IsEnabled = false;
						QuadTM.IsEnabled = false;
						PDSTM.IsEnabled = false;
						AddTM.IsChecked = true;
						return;
					}
				}
			}
			else if (mySingleTransfer.Visibility == Visibility.Visible) {
				// With a single pair, only the first names are compared, and both names appear in
				// the question.
				if (source.samples.ElementAt(0).Name != target.samples.ElementAt(0).Name) {
					MetroDialogSettings mySettings = new MetroDialogSettings() {
						AffirmativeButtonText = "Yes",
						NegativeButtonText = "No"
					};

					MessageDialogResult res = await this.ShowMessageAsync("Warning", "Sample names don't match: \r\nsource/host: " + source.samples.ElementAt(0).Name + " \r\ntarget/master: " + target.samples.ElementAt(0).Name + "\r\n\r\nDo you want to continue?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
					if (res == MessageDialogResult.Negative) {
						mySingleTransfer.Visibility = Visibility.Hidden;
						myMultiTransfer.Visibility = Visibility.Hidden;
						AddTM.IsEnabled = false;
						SlopeTM.IsEnabled = false;
						QuadTM.IsEnabled = false;
						PDSTM.IsEnabled = false;
						AddTM.IsChecked = true;
						return;
					}
				}
			}
			// The overlay holds 2 × Ns rows: target spectra in rows 0 to Ns−1 and source spectra
			// in rows Ns to 2Ns−1.
			tspc = new Spectra(2 * target.Ns, target.Nw);
			// off is the source index where the target's first point lies. For example, a source
			// from 1100 to 2498 with 700 points and a target starting at 1200 give off = round(100
			// × 699 / 1398) = 50. Equal starts give 0.
			int off = 0;
			if (target.Sw != source.Sw)
				off = (int)Math.Round(Convert.ToDouble(target.Sw - source.Sw) * (source.Nw - 1) / Convert.ToDouble(source.Ew - source.Sw));
			for (int i = 0; i < target.Nw; i++) {
				for (int j = 0; j < target.Ns; j++) {
					tspc.l_spect[j, i] = target.samples.ElementAt(j).Spect[i];
				}
			}
			for (int i = 0; i < target.Nw; i++) {
				for (int j = 0; j < target.Ns; j++) {
					// Only target.Nw points of the source are copied. In the subset case they are
					// taken from the matching position of the source spectrum.
					tspc.l_spect[target.Ns + j, i] = source.samples.ElementAt(j).Spect[i + off];
				}
			}
			PaintOnCanvas(myBothPlot, tspc.l_spect, 2 * target.Ns, target.Nw, target.Sw, target.Ew);

			// The difference plot shows target minus source for each pair at the same wavelength,
			// using the same offset into the source.
			tspc = new Spectra(target.Ns, target.Nw);
			for (int i = 0; i < target.Nw; i++) {
				for (int j = 0; j < target.Ns; j++) {
					tspc.l_spect[j, i] = (float)(target.samples.ElementAt(j).Spect[i] - source.samples.ElementAt(j).Spect[i + off]);
				}
			}
			PaintOnCanvas(myDiffPlot, tspc.l_spect, target.Ns, target.Nw, target.Sw, target.Ew);

			// Result plots from any earlier model are hidden until a transfer is computed.
			addLbL.Visibility = Visibility.Hidden;
			myAddPlot.Visibility = Visibility.Hidden;
			mulLbL.Visibility = Visibility.Hidden;
			myMultPlot.Visibility = Visibility.Hidden;
			quadLbL.Visibility = Visibility.Hidden;
			myQuadPlot.Visibility = Visibility.Hidden;
			myRSQPlot.Visibility = Visibility.Hidden;
			myRSEPlot.Visibility = Visibility.Hidden;
			// A multi-sample pair shows the fourth tab of TransTab and runs OnMultiTransfer. A
			// single pair hides that tab and runs OnSingleTransfer. Both are called without sender
			// or event arguments.
			if (myMultiTransfer.Visibility == Visibility.Visible) {
				(TransTab.Items[3] as TabItem).Visibility = Visibility.Visible;
				OnMultiTransfer(null, null);
			}
			else if (mySingleTransfer.Visibility == Visibility.Visible) {
				(TransTab.Items[3] as TabItem).Visibility = Visibility.Hidden;
				OnSingleTransfer(null, null);
			}
		}
	}
}
