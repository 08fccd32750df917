/*
 * Turns the background PLS worker's progress and completion events into interface updates. The
 * ProgressChanged handler reads the shared fields woutput and wresults and picks a branch by the
 * reported number: -10 is an error, -2 is a constituent/action table, a positive number is one
 * validation step with progress, 0 is a summary row, and any other value plots spectra. Each table
 * branch clears the shared wait flag once woutput has been read. The completion handler re-enables
 * the project, then sets column visibility and number formats, and ends early for scripted runs,
 * opens the project for fast runs, or prepares the model view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
	public partial class MainWindow
	{
		/// <summary>
		/// Branch order matters: -10 and -2 are tested before the sign checks, so only negative
		/// values other than these two reach the spectra plot at the end.
		/// </summary>
		private void workerPLS_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			int i = e.ProgressPercentage;

			//Different progress reports from DoWork function

			if (i == -10)
			{
				// woutput holds the error text here, and the wait flag is cleared as in the other
				// branches.
				OnError(woutput);
				wait = false;
				return;
			}

			if (i == -2) 
			{
				myDGBlock.Visibility = Visibility.Visible;
				// Columns are removed from the last index down, so each RemoveAt index stays valid
				// as the collection shrinks.
				for (var j = myDGBlock.Columns.Count; j > 0; j--) myDGBlock.Columns.RemoveAt(j - 1);

				// Each row is a string array, so the "[n]" binding path shows cell n of that row.
				myDGBlock.Columns.Add(AddDataGridTextColumn("Constituent",120, true, "[0]", -1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Action",220, true, "[1]", -1));

				var llist = new List<string[]>();
				var txt = woutput.Split('\n');
				// Empty lines are skipped, such as the one after a trailing newline. Each line is
				// split on tabs into cells, so "Ca\tKept\n" gives one row ["Ca","Kept"].
				for (var j = 0; j < txt.Length; j++) if (txt[j].Length > 0) llist.Add(txt[j].Split('\t'));

				myDGBlock.ItemsSource = null;
				myDGBlock.AutoGenerateColumns = false;
				myDGBlock.ItemsSource = llist;
				wait = false;
				return;
			}

			//Progress report of the validation steps
			if (i > 0)
			{
				pb.Maximum = all;
				// The bar runs one step ahead of the reported index. For example, with i = 3 and
				// all = 10, the bar shows 4 of 10 and the taskbar shows 0.4, inside its 0 to 1
				// range.
				pb.Value = i + 1;
				TaskbarItemInfo.ProgressValue = (e.ProgressPercentage + 1.0) / all;

				myDGBlock.Visibility = Visibility.Visible;
				for (var j = myDGBlock.Columns.Count; j > 0; j--) myDGBlock.Columns.RemoveAt(j - 1);

				// The step table has seven columns, one per tab-separated cell from [0] to [6] of
				// each woutput line.
				myDGBlock.Columns.Add(AddDataGridTextColumn("Outlier\nPass",50, true, "[0]", -2));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Name",120, true, "[1]", -1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Reference\nvalue",70, true, "[2]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Predicted\nvalue",70, true, "[3]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Diff",60, true, "[4]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("t value",60, true, "[5]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("global H",60, true, "[6]", 1));
				
				// A fresh local list is built for each step, so the grid shows only the current
				// step's rows.
				var llist = new List<string []>();
				var txt = woutput.Split('\n');
				for (var j = 0; j < txt.Length; j++) if (txt[j].Length > 0) llist.Add(txt[j].Split('\t'));
			
				myDGBlock.ItemsSource = null;
				myDGBlock.AutoGenerateColumns = false;
				myDGBlock.ItemsSource = llist;
				wait = false;
				return;
			}

			if (i == 0)
			{
				myDGBlock.Visibility = Visibility.Visible;
				for (var j = myDGBlock.Columns.Count; j > 0; j--) myDGBlock.Columns.RemoveAt(j - 1);
				
				myDGBlock.Columns.Add(AddDataGridTextColumn("Constituent",150, true, "[0]", -1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Outlier\nPass",60, true, "[1]", -2));
				myDGBlock.Columns.Add(AddDataGridTextColumn("CV Group",60, true, "[2]", -2));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Factor",50, true, "[3]", -2));
				myDGBlock.Columns.Add(AddDataGridTextColumn("Samples",50, true, "[4]", -2));
				myDGBlock.Columns.Add(AddDataGridTextColumn("SEC",60, true, "[5]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("RMSECV",60, true, "[6]", 1));
				myDGBlock.Columns.Add(AddDataGridTextColumn("RSQ",60, true, "[7]", 1));
				// Unlike the other branches, this adds to the llist field and does not reset it,
				// so summary rows pile up across reports. Newlines are stripped, so all of woutput
				// becomes a single row split on tabs.
				llist.Add(woutput.Replace("\n", "").Split('\t'));

				myDGBlock.ItemsSource = null;
				myDGBlock.AutoGenerateColumns = false;
				myDGBlock.ItemsSource = llist;
				wait = false;
				return;
			}
			
			//Progress report on the plot of the large set of spectres
			myTextPlot.Visibility = Visibility.Visible;
			// tspect is the transpose of wresults. For example, a 5×200 wresults becomes a 200×5
			// tspect, with tspect[k,j] = wresults[j,k].
			tspect = new float[wresults.GetLength(1), wresults.GetLength(0)];
			for(var j=0; j< wresults.GetLength(0); j++)
			{
				for(var k=0; k< wresults.GetLength(1); k++) tspect[k,j] = (float)wresults[j,k];
			}
			PaintOnCanvas( myTextPlot, wresults.GetLength(1), wresults.GetLength(0), 1,  wresults.GetLength(0), const_name);
		}

		private void workerPLS_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			myProject.IsEnabled = true;
			// The error is handled before e.Result is read, because BackgroundWorker throws when
			// Result is read after DoWork failed.
			if (e.Error != null)
			{
				OnError(e.Error.Message);
				OnNewPLSModelBack(null, null);
				return;
			}

			// DoWork is expected to return its Parameter object as the result; the flags below
			// come from it.
			var param = (Parameter)e.Result;

			// These run kinds only clear script_wait and leave the interface untouched.
			if (param.bvs || param.rpls || param.scripted)
			{
				script_wait = false;
				return;
			}

			//Columns for the factor data set are shown/hide based on models' characteristics
			myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Visible; //CV Group
			myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Visible; //CV Coefficient
			myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Visible; //CV t value
			myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Visible; //CV Slope
			myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Visible; //RMSEP
			myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Visible; //SEP
			myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Visible; //Bias
			myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Visible; //R-Square
			myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Visible; //Samples

			// CVtype 0 hides the cross-validation columns and the sample count.
			if (param.CVtype == 0)
			{
				myNewPLSModelFactorData.Columns[4].Visibility = Visibility.Hidden; //CV Group
				myNewPLSModelFactorData.Columns[5].Visibility = Visibility.Hidden; //CV Coefficient
				myNewPLSModelFactorData.Columns[6].Visibility = Visibility.Hidden; //CV t value
				myNewPLSModelFactorData.Columns[7].Visibility = Visibility.Hidden; //CV Slope
				myNewPLSModelFactorData.Columns[13].Visibility = Visibility.Hidden; //Samples
			}
			// With no tserie, the prediction statistics are hidden; with no rserie, R-Square is
			// hidden.
			if (param.tserie == null)
			{
				myNewPLSModelFactorData.Columns[9].Visibility = Visibility.Hidden; //RMSEP
				myNewPLSModelFactorData.Columns[10].Visibility = Visibility.Hidden; //SEP
				myNewPLSModelFactorData.Columns[11].Visibility = Visibility.Hidden; //Bias
			}
			if (param.rserie == null) myNewPLSModelFactorData.Columns[12].Visibility = Visibility.Hidden; //R-Square

			// Modes of 100 or more stop after the visibility setup and skip the bindings and view
			// changes below.
			if (param.mode >= 100)
			{
				script_wait = false;
				return;
			}

			pb.Value = 0;
			TaskbarItemInfo.ProgressValue = 0;

			ClearScreen();

			//Show or hide the interface parts 
			myNewPLSModelGrid.Visibility = Visibility.Visible;
			myModelOutputLeft.Visibility = Visibility.Visible;
			myNewPLSModelData.Visibility = Visibility.Visible;
			myNewOptionsBtn.Visibility = Visibility.Visible;

			//Generation of lists of current predictions and constituents outliers
			myNewPLSModelData.AutoGenerateColumns = false;
			// The bindings below use the "N" format with the decimal counts from the first
			// defaults entry. For example, a DecimalsResults of 3 gives "N3", so 12.3456 shows as
			// 12.346. Outlier statistics use DecimalsOutlier instead.
			myNewPLSModelData.ItemsSource = newPLSModels;
			(myNewPLSModelData.Columns[5] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Mean") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelData.Columns[6] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Min") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelData.Columns[7] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Max") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelData.Columns[8] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Sd") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };

			(myNewPLSModelFactorData.Columns[2] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Sec") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelFactorData.Columns[4] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Rmsecv") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelFactorData.Columns[8] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Mean_nH") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier };
			(myNewPLSModelFactorData.Columns[9] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Rmsep") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelFactorData.Columns[10] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Sep") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelFactorData.Columns[12] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Rep") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };

			(myNewPLSModelList.Columns[4] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Lab") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelList.Columns[5] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Pre") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelList.Columns[6] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("CV_Pre") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelList.Columns[7] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Diff") { StringFormat = "N" + defaults.ElementAt(0).DecimalsResults };
			(myNewPLSModelList.Columns[9] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Hvalue") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier };
			(myNewPLSModelList.Columns[10] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("nHvalue") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier };
			(myNewPLSModelList.Columns[12] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("T2") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier };
			(myNewPLSModelList.Columns[13] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("L") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier };
			(myNewPLSModelList.Columns[14] as DataGridTextColumn).Binding = new System.Windows.Data.Binding("Ex") { StringFormat = "N" + defaults.ElementAt(0).DecimalsOutlier };

			// The Back button is turned off before the project opens, and the rest of the view
			// setup is skipped.
			if (param.fast) //If automatic, forces project opening
			{
				myNewBackBtn.IsEnabled = false;
				OnProjectRead();
				return;
			}

			myNewBackBtn.IsEnabled = true;

			// Selecting the first model gives the detail views below a current item.
			myNewPLSModelData.SelectedIndex = 0;
			var cm = FindResource("PLSMLCM") as System.Windows.Controls.ContextMenu;
			(cm.Items[14] as System.Windows.Controls.MenuItem).IsEnabled = true;
			// Context-menu item 14 stays enabled only when the list holds at most one model.
			if (myNewPLSModelData.Items.Count > 1) (cm.Items[14] as System.Windows.Controls.MenuItem).IsEnabled = false;

			// Both tab controls share half of the combined width of the two containers, so
			// ActualWidth must already be laid out.
			TabControlPLS1.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
			TabControlPLS2.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
			RBPLSgH.IsChecked = true;

			// The PCA axis selectors reset to components 1 and 2 for 2D, and 1, 2 and 3 for 3D.
			myNMPCA2Dbelown.Value = 1;
			myNMPCA2Dleftn.Value = 2;
			myNMPCA3Dx.Value = 1;
			myNMPCA3Dy.Value = 2;
			myNMPCA3Dz.Value = 3;

			// This refreshes the views for the selection made above.
			OnNewPLSModelMouseUp();
			// The subset selection runs later at ApplicationIdle priority, after the pending
			// layout and render work from the changes above.
			if (SPPLSSelectSubset.Visibility == Visibility.Visible) Dispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.ApplicationIdle, 
				new Action(OnPLSSelectSubSet));
		}

		/// <summary>
		/// The mouse event forwards to the parameterless overload, so code can also trigger the
		/// refresh without event arguments.
		/// </summary>
		private void OnNewPLSModelMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			OnNewPLSModelMouseUp();
		}
	}
}
