/*
 * Drives the paired checkbox drop-down lists that pick objects for the ANN and DA views, plus the
 * main window's info dialog, help launcher and a few small selection handlers. In each list, entry
 * 0 acts as an all switch and entry 1 as a none switch, and entries from 2 on are the real
 * objects. The handlers of a pair uncheck, in the partner list, whatever is checked in their own
 * list. A handler that was called with a real sender then calls its partner with a null sender, so
 * the partner refreshes without calling back and the exchange stops after one hop. The DA handlers
 * also copy the checks onto aktiveserie.constituents. The cbItems field is the rebound backing
 * collection for the first list of either pair, and cbItems1 is the one for the second list.
 */
using System;
using System.Net;
using System.Windows;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using Accord.IO;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Handles a check change in the second ANN list, pairing with OnCbObjectCheckBoxCheckedANN
        /// on cbANNObjects; it works like OnCbObjectCheckBoxCheckedDA2 but touches no series
        /// constituents.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedANN2(object sender, RoutedEventArgs e)
        {

            // i walks this list in step with the partner list, so both lists must hold the same
            // entries in the same order.
            int i = 0;
            StringBuilder sb = new StringBuilder();

            // Entry 0 checked means select every object from index 2 on, and uncheck both switch
            // entries so they behave like buttons.
            if (cbANNObjects2.Items.Count > 0 &&
                (cbANNObjects2.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                int ii = 0;
                foreach (SelectableObject<string> so in cbANNObjects2.Items)
                {
                    // Indices 0 and 1 are the switches and stay unchecked; every entry after them
                    // is checked.
                    if (ii > 1) so.IsChecked = true;
                    else so.IsChecked = false;
                    tempList.Add(so);
                    ii++;
                }

                tbANNObjects2.Text = "all";
                cbItems1 = tempList.DeepClone();

                // Clearing ItemsSource before assigning the clone makes the combo box drop its old
                // item containers and redraw the new check states.
                cbANNObjects2.ItemsSource = null;
                cbANNObjects2.ItemsSource = cbItems1;

                (cbANNObjects.Items[1] as SelectableObject<string>).IsChecked = true;

                // The partner's none entry is marked checked just before this call, and the
                // partner handler runs with a null sender to apply it.
                OnCbObjectCheckBoxCheckedANN(null, null);
            }
            else if (cbANNObjects2.Items.Count > 0 && ((cbANNObjects2.Items[1] as SelectableObject<string>).IsChecked))
            {
                // Entry 1 is the none switch: every entry, the switches included, is unchecked;
                // the partner list is left alone.
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> so in cbANNObjects2.Items)
                {
                    so.IsChecked = false;
                    tempList.Add(so);
                }

                tbANNObjects2.Text = "none";
                cbItems1 = tempList.DeepClone();

                cbANNObjects2.ItemsSource = null;
                cbANNObjects2.ItemsSource = cbItems1;

            }

            else if (cbANNObjects2.Items.Count > 0)
            {
                // Any other change is a hand-picked selection: collect the names checked here and
                // build the partner's list with those same indices unchecked in it.
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> cbi in cbANNObjects2.Items)
                {
                    if (i > 1)
                    {
                        if (cbi.IsChecked)
                        {
                            sb.AppendFormat("{0}, ", cbi.ObjectData);
                            (cbANNObjects.Items[i] as SelectableObject<string>).IsChecked = false;

                        }




                    }
                    // The partner's entry, not this list's, goes into tempList, so the clone below
                    // replaces the partner's items.
                    tempList.Add(cbANNObjects.Items[i] as SelectableObject<string>);
                    i++;

                }

                cbItems = tempList.DeepClone();
                cbANNObjects.ItemsSource = null;
                cbANNObjects.ItemsSource = cbItems;

                // Names are joined as "A, B, ", Trim gives "A, B," and TrimEnd(',') gives "A, B";
                // with nothing checked the text ends up empty.
                tbANNObjects2.Text = sb.ToString().Trim().TrimEnd(',');

                // Only a real UI event passes a sender, so the partner is told once and, receiving
                // null, does not call back.
                if (sender != null) OnCbObjectCheckBoxCheckedANN(null, null);
            }
        }
        /// <summary>
        /// Handles a check change in the first DA list; besides the UI, entry n (n ≥ 2) maps to
        /// aktiveserie.constituents[n-2], whose Active flag follows the check box, so checking
        /// entry 4 activates constituent 2.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedDA(object sender, RoutedEventArgs e)
        {

            int i = 0;
            StringBuilder sb = new StringBuilder();

            if (cbDAObjects.Items.Count > 0 &&
                (cbDAObjects.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                int ii = 0;
                foreach (SelectableObject<string> so in cbDAObjects.Items)
                {
                    // Entry ii maps to constituent ii-2, so there must be at least as many
                    // constituents as object entries after the two switches.
                    if (ii > 1) aktiveserie.constituents.ElementAt(ii - 2).Active = true;
                    if (ii > 1) so.IsChecked = true;
                    else so.IsChecked = false;
                    tempList.Add(so);
                    ii++;
                }

                tbDAObjects.Text = "all";
                cbItems = tempList.DeepClone();

                cbDAObjects.ItemsSource = null;
                cbDAObjects.ItemsSource = cbItems;

                (cbDAObjects2.Items[1] as SelectableObject<string>).IsChecked = true;

                // With entry 1 of cbDAObjects2 checked, OnCbObjectCheckBoxCheckedDA2 takes its
                // none branch, so all here means none in the partner list.
                OnCbObjectCheckBoxCheckedDA2(null, null);
            }
            else if (cbDAObjects.Items.Count > 0 && ((cbDAObjects.Items[1] as SelectableObject<string>).IsChecked))
            {
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                int ii = 0;
                foreach (SelectableObject<string> so in cbDAObjects.Items)
                {
                    // Clearing the list deactivates each constituent that is mapped to an entry.
                    if (ii > 1) aktiveserie.constituents.ElementAt(ii - 2).Active = false;
                    ii++;
                    so.IsChecked = false;
                    tempList.Add(so);
                }

                tbDAObjects.Text = "none";
                cbItems = tempList.DeepClone();

                cbDAObjects.ItemsSource = null;
                cbDAObjects.ItemsSource = cbItems;

            }

            else if (cbDAObjects.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> cbi in cbDAObjects.Items)
                {
                    if (i > 1)
                    {
                        if (cbi.IsChecked)
                        {
                            // Both states are written, so the Active flags end up matching this
                            // list exactly, unchecked entries included.
                            aktiveserie.constituents.ElementAt(i-2).Active = true;

                            sb.AppendFormat("{0}, ", cbi.ObjectData);
                            (cbDAObjects2.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                        else aktiveserie.constituents.ElementAt(i - 2).Active = false;

                    }
                    // As in the ANN handler, the partner's entries are collected, so cbItems1
                    // receives the partner list with this list's picks cleared.
                    tempList.Add(cbDAObjects2.Items[i] as SelectableObject<string>);
                    i++;

                }

                cbItems1 = tempList.DeepClone();
                cbDAObjects2.ItemsSource = null;
                cbDAObjects2.ItemsSource = cbItems1;

                tbDAObjects.Text = sb.ToString().Trim().TrimEnd(',');

                // Same one-hop rule as in the ANN pair.
                if (sender != null) OnCbObjectCheckBoxCheckedDA2(null, null);
            }
        }

        /// <summary>
        /// Handles the second DA list the same way; it changes only check states and texts itself
        /// and leaves the constituents' Active flags to the first list's handler, which it calls.
        /// </summary>
        private void OnCbObjectCheckBoxCheckedDA2(object sender, RoutedEventArgs e)
        {

            int i = 0;
            StringBuilder sb = new StringBuilder();

            if (cbDAObjects2.Items.Count > 0 &&
                (cbDAObjects2.Items[0] as SelectableObject<string>).IsChecked)
            {
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                int ii = 0;
                foreach (SelectableObject<string> so in cbDAObjects2.Items)
                {
                    if (ii > 1) so.IsChecked = true;
                    else so.IsChecked = false;
                    tempList.Add(so);
                    ii++;
                }

                tbDAObjects2.Text = "all";
                cbItems1 = tempList.DeepClone();

                cbDAObjects2.ItemsSource = null;
                cbDAObjects2.ItemsSource = cbItems1;

                (cbDAObjects.Items[1] as SelectableObject<string>).IsChecked = true;

                // Entry 1 of cbDAObjects was just checked, so the DA handler takes its none branch
                // and deactivates the constituents mapped to its entries.
                OnCbObjectCheckBoxCheckedDA(null, null);
            }
            else if (cbDAObjects2.Items.Count > 0 && ((cbDAObjects2.Items[1] as SelectableObject<string>).IsChecked))
            {
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> so in cbDAObjects2.Items)
                {
                    so.IsChecked = false;
                    tempList.Add(so);
                }

                tbDAObjects2.Text = "none";
                cbItems1 = tempList.DeepClone();

                cbDAObjects2.ItemsSource = null;
                cbDAObjects2.ItemsSource = cbItems1;

            }

            else if (cbDAObjects2.Items.Count > 0)
            {
                ObservableCollection<SelectableObject<string>> tempList = new ObservableCollection<SelectableObject<string>>();
                foreach (SelectableObject<string> cbi in cbDAObjects2.Items)
                {
                    if (i > 1)
                    {
                        if (cbi.IsChecked)
                        {
                            sb.AppendFormat("{0}, ", cbi.ObjectData);
                            (cbDAObjects.Items[i] as SelectableObject<string>).IsChecked = false;
                        }
                    }
                    tempList.Add(cbDAObjects.Items[i] as SelectableObject<string>);
                    i++;

                }

                cbItems = tempList.DeepClone();
                cbDAObjects.ItemsSource = null;
                cbDAObjects.ItemsSource = cbItems;

                tbDAObjects2.Text = sb.ToString().Trim().TrimEnd(',');

                // Running the DA handler here recomputes the Active flags from the first list
                // after this list's picks were cleared from it.
                if (sender != null) OnCbObjectCheckBoxCheckedDA(null, null);
            }


        }

        
        /// <summary>
        /// Clears the selection at once so the drop-down never shows a chosen row and only the
        /// check boxes carry state; the nested SelectionChanged this raises finds the selection
        /// already null.
        /// </summary>
        private void OnCbObjectsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox source = (ComboBox)sender;
            source.SelectedItem = null;
            return;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (CreateLicense != null && CreateLicense.Visibility == Visibility.Visible)
            {
            }
        }

        /// <summary>
        /// Runs NummericChanged, then puts the axis selectors back to their first values: 1 and 2
        /// for the 2D plot, and 1, 2 and 3 for the 3D plot's x, y and z.
        /// </summary>
        private void CB_2DSelChanged(object sender, SelectionChangedEventArgs e)
        {
            NummericChanged();

            

            myPrePLS2Dbelown.Value = (double)(1);
            myPrePLS2Dleftn.Value = (double)(2);

            myPre3Dx.Value = (double)(1);
            myPre3Dy.Value = (double)(2);
            myPre3Dz.Value = (double)(3);

        }

        /// <summary>
        /// The returned task is not awaited, so the handler returns as soon as the dialog starts
        /// waiting for the user.
        /// </summary>
        private void OnInfo(object sender, EventArgs e)
        {
            OnInfoAsync();
        }

        private async Task OnInfoAsync()
        {
            string email = "support@calibration.example";
            string title = "Alligator - the Calibrator, Version: " + version;

            string outt = "No help yet, please contact the our support in case of problems.\n";
            
            outt = "";
            
            outt += "Copyright Example Software Company, Example City and Example Person, Example Town\n\n";
            outt += "Support: " + email;

            // EXPERT mode is only reported here, not changed.
            if (EXPERT) outt += "\n\nYou are running in EXPERT mode.";
            
            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "Send email to support",
                NegativeButtonText = "Close",
                FirstAuxiliaryButtonText = "Check for updates"
            };

            // The await lasts until the user presses a button; the three buttons map to the three
            // MessageDialogResult values tested below.
            var res = await DialogManager.ShowMessageAsync(this, title, outt, MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mySettings);

            if (res == MessageDialogResult.Affirmative)
            {
                Process proc = new Process();
                // Starting a mailto URI through Process hands the draft, with subject and body
                // filled in, to the system's default mail handler.
                proc.StartInfo.FileName = "mailto:" + email + "?subject=Alligator, help&body=I need help with Alligator, version " + version + "\n\n";
                proc.Start();
            }
            else if (res == MessageDialogResult.Negative) return;
            else if (res == MessageDialogResult.FirstAuxiliary)
            {
                // The wait overlay and the wait flag stay set until the RunWorkerCompleted handler
                // clears them.
                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = "Check for an update ...";

                wait = true;

                Console.Out.WriteLine("start");

                // infomessage is cleared before the check so the completion handler shows only
                // what this run leaves in it.
                infomessage = "";

                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;

// What to do in the background thread
                bw.DoWork += new DoWorkEventHandler(
                    delegate (object o, DoWorkEventArgs args1)
                    {
                        // AutoUpdateFkt runs on a thread pool thread, so it cannot touch WPF
                        // elements directly.
                        AutoUpdateFkt(0);
                    });

// What to do when progress changed (update the progress bar for example)
                bw.ProgressChanged += new ProgressChangedEventHandler(
                    delegate (object o, ProgressChangedEventArgs args1)
                    {
                    });

// What to do when worker completes its task (notify the user)
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                    delegate (object o, RunWorkerCompletedEventArgs args1)
                    {
                        // RunWorkerCompleted is raised on the UI thread that started the worker,
                        // so the overlay can be hidden here; a message is shown only when it has
                        // more than one character.
                        if (infomessage.Length > 1) OnInformation(infomessage);
                        wait = false;
                        Console.Out.WriteLine("done");
                        WaitGrid.Visibility = Visibility.Hidden;
                    });

                bw.RunWorkerAsync();

            }
        }

        /// <summary>
        /// Opens the help page for whichever view is visible: it first probes the site root with a
        /// web request, then picks a subpage, and opens a local help file if the site cannot be
        /// reached.
        /// </summary>
        private void OnHelp(object sender, EventArgs e)
        {
            string helps = helppage ?? "";

            try
            {
                // An empty or malformed helppage throws here before any view check runs; the
                // UriFormatException catch below leaves helps unchanged.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(helps);
                
                // GetResponse throws a WebException for an unreachable host or an error status,
                // which skips the view lookup; the response serves only as a reachability probe
                // and is closed at once.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                response.Close();
                
                // The first visible element in this chain wins, so the model input grids take
                // precedence over the tab controls, and an empty first project with no series and
                // no defaults gets the start page; when nothing listed is visible, helps keeps the
                // root URL.
                if (myNewMLRModelInputGrid.Visibility == Visibility.Visible) helps = helppage + "/alligator-modeling-options";
                else if (myNewPLSModelInputGrid.Visibility == Visibility.Visible) helps = helppage + "/alligator-modeling-options";
                else if (myNewPCAModelInputGrid.Visibility == Visibility.Visible) helps = helppage + "/alligator-modeling-options";
                else if (myNewLOCALModelInputGrid.Visibility == Visibility.Visible) helps = helppage + "/alligator-modeling-options";
                else if (myNewSVMModelInputGrid.Visibility == Visibility.Visible) helps = helppage + "/alligator-modeling-options";
                else if (myNewANNModelInputGrid.Visibility == Visibility.Visible) helps = helppage + "/alligator-modeling-options";
                else if (myTransferGrid.Visibility == Visibility.Visible) helps = helppage ?? "";
                else if (myTransferApplyGrid.Visibility == Visibility.Visible) helps = helppage ?? "";
                else if (myTrimGrid.Visibility == Visibility.Visible) helps = helppage ?? "";
                else if (TabControl_Samples.Visibility == Visibility.Visible) helps = helppage + "/alligator-sample-set-view";
                else if (TabControl_ModelSets.Visibility == Visibility.Visible) helps = helppage + "/alligator-modelset-view";
                else if (TabControl_PLSs.Visibility == Visibility.Visible) helps = helppage + "/alligator-model-view";
                else if (TabControl_MLRs.Visibility == Visibility.Visible) helps = helppage + "/alligator-model-view";
                else if (TabControl_SVMs.Visibility == Visibility.Visible) helps = helppage + "/alligator-model-view";
                else if (TabControl_LOCALs.Visibility == Visibility.Visible) helps = helppage + "/alligator-model-view";
                else if (TabControl_ANNs.Visibility == Visibility.Visible) helps = helppage + "/alligator-model-view";
                else if (TabControl_PCAs.Visibility == Visibility.Visible) helps = helppage + "/alligator-model-view";
                else if (TabControl_TMs.Visibility == Visibility.Visible) helps = helppage + "/alligator-tmodel-view";
                else if (myValidationInput.Visibility == Visibility.Visible) helps = helppage + "/alligator-prediction-input";
                else if (myValidationOptions.Visibility == Visibility.Visible) helps = helppage + "/validation-options";
                else if (myValidationOutput.Visibility == Visibility.Visible) helps = helppage ?? "";
                else if (myProjectData.Visibility == Visibility.Visible && projects[0].series.Count == 0 && projects[0].defaults.Count == 0) helps = helppage + "/alligator-start";
                else if (myProjectData.Visibility == Visibility.Visible) helps = helppage + "/alligator-project-view";
                else if (myProjectSettings.Visibility == Visibility.Visible) helps = helppage ?? "";
                else if (myProgramSettings.Visibility == Visibility.Visible) helps = helppage ?? "";
                else if (myWaveletGrid.Visibility == Visibility.Visible) helps = helppage ?? "";
                else if (mySpectraSearch.Visibility == Visibility.Visible) helps = helppage ?? "";
            }
            catch (WebException knf)
            {
                // The failure is logged whatever its status.
                string mess = knf.Message + "\n\n" + knf.StackTrace.ToString();

                WriteErrorLog(mess);

                // ProtocolError means the server answered with an error status, and helps keeps
                // the root URL; any other status, such as no connection, switches to the local
                // copy.
                if (knf.Status == WebExceptionStatus.ProtocolError)
                {
                }
                else
                {
                    string path = "%UserProfile%\\Alligator";
                    path = Environment.ExpandEnvironmentVariables(path);
                    helps = @"file://" + path + "/help.html";
                }
            }
            catch (UriFormatException)
            {
            }

            try
            {
            // Process.Start hands the URL or file path to the shell, which opens it with the
            // default browser or handler; a failure is only logged, so the user sees nothing.
            System.Diagnostics.Process.Start(helps);
            }
            catch (Exception ex)
            {
                string message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(message);
             }

        }

    }  // class MainWindow

}   // namespace GarteTix
