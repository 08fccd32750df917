/*
 * Copies the settings form into the stored defaults and project, cycles row-details display on the
 * data grids, and runs the shutdown sequence when the window closes. OnSaveSettings writes every
 * control value into the first Defaults entry, also updates the window fields sig_level, RedGreen
 * and separator, and calls OnProjectSave last. On closing, the user is asked whether to save when
 * the project holds any series or model, and the network history is written to a CSV file. Unless
 * closing is cancelled, a background worker then waits one second, prints the process threads to
 * the console and ends the process with exit code 0.
 */
using Accord.Statistics.Models.Regression;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.ComponentModel;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Menu & Config

        /// <summary>
        /// Every setting goes into entry 0 of defaults, and other entries are left as they are. A
        /// control whose Value is null makes its .Value throw, and settings written before that
        /// point stay changed.
        /// </summary>
        private void OnSaveSettings(object sender, RoutedEventArgs e)
        {
            // The missing-value text is read first, so that empty text or text that is not a
            // number in the current culture stops the save with a warning before any setting
            // has changed.
            if (!float.TryParse(myMissingValue.Text, out float missingValue))
            {
                OnWarning("Missing value is not a valid number.");
                return;
            }
            // An empty list gets a new Defaults so that index 0 exists for all the writes below.
            if (defaults.Count == 0) defaults.Add(new Defaults());
            // IsChecked is a nullable bool, so comparing with true treats an unchecked or
            // indeterminate box as false.
            if (my2ndPass.IsChecked == true) defaults.ElementAt(0).apply2ndpass = true; else defaults.ElementAt(0).apply2ndpass = false;
            defaults[0].PLSmethod = myPLSmethod.SelectedIndex;
            defaults[0].MLRmethod = myMLRmethod.SelectedIndex;
            defaults.ElementAt(0).ScatterCorrection = myScatterCorrection.SelectedIndex;
            defaults.ElementAt(0).ScatterCorrection2 = my2ScatterCorrection.SelectedIndex;
            // Der holds five slots in a fixed order: derivative kind index, derivative, gap,
            // smooth and smooth2. Der2 uses the same layout for the second pass. The int casts
            // drop any fractional part.
            defaults.ElementAt(0).Der[0] = myDerivativeKind.SelectedIndex;
            defaults.ElementAt(0).Der[1] = (int)myDerivative.Value.Value;
            defaults.ElementAt(0).Der[2] = (int)myGap.Value.Value;
            defaults.ElementAt(0).Der[3] = (int)mySmooth.Value.Value;
            defaults.ElementAt(0).Der[4] = (int)mySmooth2.Value.Value;
            defaults.ElementAt(0).Der2[0] = my2DerivativeKind.SelectedIndex;
            defaults.ElementAt(0).Der2[1] = (int)my2Derivative.Value.Value;
            defaults.ElementAt(0).Der2[2] = (int)my2Gap.Value.Value;
            defaults.ElementAt(0).Der2[3] = (int)my2Smooth.Value.Value;
            defaults.ElementAt(0).Der2[4] = (int)my2Smooth2.Value.Value;
            defaults.ElementAt(0).Rf = (int)mySkip.Value.Value;
            defaults.ElementAt(0).MaxFactors = (int)myFactors.Value.Value;
            defaults.ElementAt(0).SkipFactors = (int)mySkipFactors.Value.Value;
            defaults.ElementAt(0).NoSamples = (int)myNoSamples.Value.Value;
            // Name is always set to this fixed text, whatever the form shows.
            defaults.ElementAt(0).Name = "myMode";
            defaults.ElementAt(0).OutlierPasses = (int)myOutlierPasses.Value.Value;

            defaults.ElementAt(0).CVType = myCVtype.SelectedIndex;
            defaults.ElementAt(0).CVFactors = myCVfactors.SelectedIndex;
            defaults.ElementAt(0).CVGroups = (int)myCVgroups.Value.Value;

            defaults.ElementAt(0).Tlimit = (double)myTlimit.Value.Value;
            defaults.ElementAt(0).GHlimit = (double)myGHlimit.Value.Value;
            defaults.ElementAt(0).NHlimit = (double)myNHlimit.Value.Value;
            defaults.ElementAt(0).TlimitC = (double)myTlimitC.Value.Value;
            defaults.ElementAt(0).GHlimitC = (double)myGHlimitC.Value.Value;
            
            defaults[0].CDlimitInd = myCooklimit.SelectedIndex;

            // Indices 0 to 5 map to 0.1, 0.05, 0.01, 0.001, 1.00 and 0.00. Any other index, such
            // as -1 when nothing is selected, leaves sig_level at its previous value, and that
            // value is then stored.
            if (Sig_level.SelectedIndex == 0) sig_level = 0.1;
            else if (Sig_level.SelectedIndex == 1) sig_level = 0.05;
            else if (Sig_level.SelectedIndex == 2) sig_level = 0.01;
            else if (Sig_level.SelectedIndex == 3) sig_level = 0.001;
            else if (Sig_level.SelectedIndex == 4) sig_level = 1.00;
            else if (Sig_level.SelectedIndex == 5) sig_level = 0.00;
            defaults[0].Sig_Level = sig_level;

            // Each checked box adds its own bit. For example, GH and T2 checked give 1 + 4 = 5,
            // and all six boxes give 63.
            int DisplayOutlier = 0;
            if (myDisGH.IsChecked == true) DisplayOutlier = DisplayOutlier + 1;
            if (myDisNH.IsChecked == true) DisplayOutlier = DisplayOutlier + 2;
            if (myDisT2.IsChecked == true) DisplayOutlier = DisplayOutlier + 4;
            if (myDisL.IsChecked == true) DisplayOutlier = DisplayOutlier + 8;
            if (myDisX.IsChecked == true) DisplayOutlier = DisplayOutlier + 16;
            if (myDisCD.IsChecked == true) DisplayOutlier = DisplayOutlier + 32;
            defaults.ElementAt(0).DisplayOutlier = DisplayOutlier;

            // GH, NH, T2 and CD use the same bits here as in DisplayOutlier, bits 8 and 16 are
            // never set, and T adds 64. For example, NH and CD give 2 + 32 = 34.
            int ApplyOutlier = 0;
            if (myAppGH.IsChecked == true) ApplyOutlier = ApplyOutlier + 1;
            if (myAppNH.IsChecked == true) ApplyOutlier = ApplyOutlier + 2;
            if (myAppT2.IsChecked == true) ApplyOutlier = ApplyOutlier + 4;
            if (myAppCD.IsChecked == true) ApplyOutlier = ApplyOutlier + 32;
            if (myAppT.IsChecked == true) ApplyOutlier = ApplyOutlier + 64;
            defaults.ElementAt(0).ApplyOutlier = ApplyOutlier;


            // The first checked option wins, giving 2, 1 or 0. If none is checked, SerialCheck
            // keeps its earlier value.
            if (mySCDefault.IsChecked == true) defaults.ElementAt(0).SerialCheck = 2;
            else if (mySCISI.IsChecked == true) defaults.ElementAt(0).SerialCheck = 1;
            else if (mySCno.IsChecked == true) defaults.ElementAt(0).SerialCheck = 0;


            defaults.ElementAt(0).DecimalsResults = (int)myDecimalsResults.Value.Value;
            defaults.ElementAt(0).DecimalsOutlier = (int)myDecimalsOutliers.Value.Value;

            if (myZeroing.IsChecked == true) defaults.ElementAt(0).Zeroing = true;
            else defaults.ElementAt(0).Zeroing = false;
            if (myGrouping.IsChecked == true) defaults.ElementAt(0).Grouping = true;
            else defaults.ElementAt(0).Grouping = false;
            // The stored ReplRedGreen and the window field RedGreen always end up as opposites.
            if (myRedGreen.IsChecked == true) { defaults.ElementAt(0).ReplRedGreen = true; RedGreen = false; }
            else { defaults.ElementAt(0).ReplRedGreen = false; RedGreen = true; }
            
            defaults.ElementAt(0).MissingValue = missingValue;
            // Empty text, the two characters \t, or the word tab (any case) become a real tab
            // character. The tab is written back into the text box. Any other text, such as ";",
            // is used exactly as typed.
            if (mySeparator.Text.Length == 0) mySeparator.Text = "\t";
            else if (mySeparator.Text.ToLower() == @"\t") mySeparator.Text = "\t";
            else if (mySeparator.Text.ToLower() == @"tab") mySeparator.Text = "\t";
            defaults.ElementAt(0).Separator = mySeparator.Text;
            // The window field is updated as well, so the new separator takes effect without
            // reloading the defaults.
            separator = mySeparator.Text;
            // OnPreOptAll or OnPreOptOne is called directly with null sender and arguments,
            // matching whichever auto-add choice is saved.
            if (myAutoAdd.IsChecked == true)
            {
                defaults.ElementAt(0).PredictionAutoAddModel = true;
                OnPreOptAll(null, null);

            }
            else { defaults.ElementAt(0).PredictionAutoAddModel = false; OnPreOptOne(null, null); }
            if (myCaseSensitive.IsChecked == true)
            {
                defaults.ElementAt(0).ValidationCaseSensitive = true;
            }
            else { defaults.ElementAt(0).ValidationCaseSensitive = false; }
            #region Serial tags removed if notchecked removed...
            // Remove Serial Number Fields Here if not used :)
            myProjectSeries.Columns[3].Visibility = Visibility.Visible;
            myProjectModelSets.Columns[3].Visibility = Visibility.Visible;
            myProjectModels.Columns[3].Visibility = Visibility.Visible;
            myProjectMLRs.Columns[3].Visibility = Visibility.Visible;
            myProjectLOCALs.Columns[3].Visibility = Visibility.Visible;
            myProjectSVMs.Columns[3].Visibility = Visibility.Visible;
            myProjectANNs.Columns[3].Visibility = Visibility.Visible;
            myProjectDAs.Columns[3].Visibility = Visibility.Visible;
            myProjectPCAs.Columns[3].Visibility = Visibility.Visible;
            // Column 3 of each grid was made visible just above, so this block only hides it when
            // SerialCheck is 0. A later save with any other choice shows the columns again.
            if (defaults.ElementAt(0).SerialCheck == 0)
            {
                myProjectSeries.Columns[3].Visibility = Visibility.Collapsed;
                myProjectModelSets.Columns[3].Visibility = Visibility.Collapsed;
                myProjectModels.Columns[3].Visibility = Visibility.Collapsed;
                myProjectMLRs.Columns[3].Visibility = Visibility.Collapsed;
                myProjectLOCALs.Columns[3].Visibility = Visibility.Collapsed;
                myProjectSVMs.Columns[3].Visibility = Visibility.Collapsed;
                myProjectANNs.Columns[3].Visibility = Visibility.Collapsed;
                myProjectDAs.Columns[3].Visibility = Visibility.Collapsed;
                myProjectPCAs.Columns[3].Visibility = Visibility.Collapsed;
            }
            #endregion
            // The name and description are taken from the form before OnProjectSave, which runs
            // after every setting above has been stored.
            project.Name = myProjectName.Text;
            project.Description = myProjectDescription.Text;
        
            OnProjectSave();
        }

        
        #endregion

        /// <summary>
        /// Each grid below that is not null and is visible cycles on its own: Collapsed, then
        /// VisibleWhenSelected, then Visible, then back to Collapsed. Grids start from their own
        /// current modes, so one click can leave them in different modes. Null or hidden grids are
        /// skipped.
        /// </summary>
        private void OnDetailsShow(object sender, RoutedEventArgs e)
        {
            if (myNewValidationData != null && myNewValidationData.Visibility == Visibility.Visible)
            {
                // A grid in VisibleWhenSelected moves to Visible. Any mode other than the first
                // two checked falls to the last branch and becomes Collapsed.
                if (myNewValidationData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myNewValidationData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myNewValidationData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myNewValidationData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myNewValidationData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (myValidationData != null && myValidationData.Visibility == Visibility.Visible)
            {
                if (myValidationData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myValidationData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myValidationData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myValidationData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myValidationData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (myModelData != null && myModelData.Visibility == Visibility.Visible)
            {
                if (myModelData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myModelData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myModelData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myModelData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myModelData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (myModelSetData != null && myModelSetData.Visibility == Visibility.Visible)
            {
                if (myModelSetData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myModelSetData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myModelSetData.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myModelSetData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myModelSetData.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (myPCAModelList != null && myPCAModelList.Visibility == Visibility.Visible)
            {
                if (myPCAModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myPCAModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myPCAModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myPCAModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myPCAModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (myLOCALModelList != null && myLOCALModelList.Visibility == Visibility.Visible)
            {
                if (myLOCALModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myLOCALModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myLOCALModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myLOCALModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myLOCALModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (mySVMModelList != null && mySVMModelList.Visibility == Visibility.Visible)
            {
                if (mySVMModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) mySVMModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (mySVMModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) mySVMModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else mySVMModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (myANNModelList != null && myANNModelList.Visibility == Visibility.Visible)
            {
                if (myANNModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myANNModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myANNModelList.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myANNModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myANNModelList.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
            if (myProjectSeries != null && myProjectSeries.Visibility == Visibility.Visible)
            {
                if (myProjectSeries.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Collapsed) myProjectSeries.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
                else if (myProjectSeries.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.VisibleWhenSelected) myProjectSeries.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Visible;
                else myProjectSeries.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            }
        }


        /// <summary>
        /// Close raises the window's Closing event, and the handler there can still cancel it.
        /// </summary>
        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// A project with no series and no models of any listed kind saves only the configuration,
        /// with no question.
        /// </summary>
        private void myWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if ((project.series.Count == 0 && project.plsmodels.Count == 0 && project.mlrmodels.Count == 0 && project.svmmodels.Count == 0 && project.annmodels.Count == 0 && project.pcamodels.Count == 0 && project.damodels.Count == 0 && project.localmodels.Count == 0))
            {
                SaveConfig();
            }
            else
            {
                // Yes is the default button. Cancel keeps the window open and returns before the
                // history file and the worker, so nothing is written. Yes saves the project. No
                // saves only the configuration.
                MessageBoxResult result = MessageBox.Show("Save project before closing Alligator?", "Closing program", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (result == MessageBoxResult.Cancel)
                {
                    e.Cancel = true;
                    return;
                }
                else
                    if (result == MessageBoxResult.Yes)
                {
                    this.OnProjectSave(true);
                    // Closing is allowed to go on after the project save.
                    e.Cancel = false;
                }
                else SaveConfig();
            }
            
            // Asynchronous background start to get all active threads to shutdown as well
            BackgroundWorker worker = new BackgroundWorker();
            // From here on, the code runs only when closing was not cancelled, whichever save path
            // was taken.
            worker.WorkerReportsProgress = true;

            //this code is executed when the background thread starts
            worker.DoWork += delegate (object o, DoWorkEventArgs args1)
            {
                BackgroundWorker b = o as BackgroundWorker;

                // After a one second pause, one line per process thread is written to console
                // output in the form "id - start time - state". Threads in the Wait state also get
                // "- reason" with their wait reason.
                System.Threading.Thread.Sleep(1000);
                // Check if any threads are still active :)
                System.Diagnostics.ProcessThreadCollection ct = System.Diagnostics.Process.GetCurrentProcess().Threads;
                foreach (System.Diagnostics.ProcessThread pt in ct)
                {
                    if (pt.ThreadState == System.Diagnostics.ThreadState.Wait)
                        Console.Out.WriteLine(pt.Id.ToString() + " - " + pt.StartTime.ToLongTimeString() + " - " + pt.ThreadState.ToString() + "- " + pt.WaitReason.ToString());
                    else
                        Console.Out.WriteLine(pt.Id.ToString() + " - " + pt.StartTime.ToLongTimeString() + " - " + pt.ThreadState.ToString());
                }
            };

            worker.ProgressChanged += delegate (object o, ProgressChangedEventArgs args1)
            {
            };

            //this code is executed when the background operation is complete
            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args1)
            {
                // This runs after DoWork has finished, so at least one second after closing. It
                // ends the whole process regardless of any threads still running.
                System.Environment.Exit(0);
            };

            // The history is written synchronously before the worker starts, so the file is closed
            // before Exit runs. With an empty history, no file is touched.
            if (Nethistory.Count > 0)
            {

                // The Log folder is created first because StreamWriter does not create missing
                // directories. %UserProfile% is expanded to the current user's profile path.
                String fileStr = "%UserProfile%\\Alligator\\Log";
                fileStr = Environment.ExpandEnvironmentVariables(fileStr);
                if (!Directory.Exists(fileStr)) Directory.CreateDirectory(fileStr);
                fileStr = "%UserProfile%\\Alligator\\Log\\NETHistory.csv";
                fileStr = Environment.ExpandEnvironmentVariables(fileStr);
                // This StreamWriter constructor overwrites an existing file, so each shutdown
                // replaces the previous history rather than appending to it.
                StreamWriter file = new StreamWriter(fileStr);

                // The header has five columns. Under Instrument and Client, each row writes the
                // entry's Serie and ModelUID.
                file.WriteLine("Date,Model,Instrument,Client,Action");
                for (int k = 0; k < Nethistory.Count; k++)
                {
                    // The date is written as four-digit year, month and day, a dash, then hours,
                    // minutes and seconds in 24-hour form. Values are written as they are, with no
                    // quoting, so a comma inside a value adds an extra column.
                    file.WriteLine(String.Format("{0:yyyyMMdd-HHmmss}",Nethistory[k].Date) + "," + Nethistory[k].Model + "," + Nethistory[k].Serie + "," + Nethistory[k].ModelUID + "," + Nethistory[k].Action);
                }
                file.Close();
            }

            // Asynchronous background start to get all active threads to shutdown as well - end
            worker.RunWorkerAsync();
        }
    }

}
