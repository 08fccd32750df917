/*
 * Repairs string fields across a project's series and model lists, and checks for and installs
 * program updates. The repair dialog either normalizes units and strips null characters, or fills
 * in empty unit descriptions, and then reloads the view through OnProjectRead. An update check
 * starts in an event handler that shows a wait overlay and runs AutoUpdateFkt(0) on a
 * BackgroundWorker. The dispatcher reads the local manifest for the running version and update
 * URL, fetches the remote manifest and compares versions. If the remote version is newer, it hands
 * off to an external updater or a download window. The fields url, version, infomessage and wait
 * carry state between these steps.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {

        /// <summary>
        /// Asks the user which repair to run and applies it in place to the series and model lists
        /// of the loaded project. Both repair branches end with OnProjectRead so the view shows the
        /// changed strings. The Negative button leaves the project untouched.
        /// </summary>
        private async Task OnProjectRepair()
        {
            // The text describes the affirmative button's repairs first and the auxiliary button's
            // fill-in second, matching the button labels set below.
            string outt = "Shall the project be repaired for known issues?\n";

            outt += "- harmonize description of y units to lower case\n";
            outt += "- remove '\\0' from group names, serial numbers, ...\n";
            outt += "\n";

            outt += "Add 'nm' and 'absorbance', if description of x or y unit is empty?\n";
            // Three buttons map to the three results checked below: Affirmative runs the repair,
            // FirstAuxiliary adds missing unit descriptions, and Negative closes without change.
            var mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings() { AffirmativeButtonText = "Repair project", NegativeButtonText = "Close", FirstAuxiliaryButtonText = "Add missing descriptions" };
            MahApps.Metro.Controls.Dialogs.MessageDialogResult res = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(
              this, "Question", outt, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, mySettings);
            if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
            {
                // Records the repair in the project history before any field changes, with the
                // current Windows user name as the author.
                history.Add(new Message("", "", "all", "repaired project", key[0] + "." + key[1], Environment.UserName));
                // Series get null guards on every field they touch, so a null yUnit, Group, Mn or
                // sample Sn becomes an empty string instead of throwing. Example: a yUnit of "
                // Absorbance " becomes "absorbance", and a group name "A\0\0" becomes "A".
                for (int i = 0; i < project.series.Count; i++)
                {
                    if (project.series[i].yUnit == null) project.series[i].yUnit = "";
                    project.series[i].yUnit = project.series[i].yUnit.ToLower().Trim();
                    if (project.series[i].Group == null) project.series[i].Group = "";
                    project.series[i].Group = project.series[i].Group.Replace("\0", "");
                    if (project.series[i].Mn == null) project.series[i].Mn = "";
                    project.series[i].Mn = project.series[i].Mn.Replace("\0", "");
                    // Serial numbers belong to each sample, so they are cleaned in a nested loop
                    // over the series' samples.
                    for (int ii = 0; ii < project.series[i].samples.Count; ii++)
                    {
                        if (project.series[i].samples[ii].Sn == null) project.series[i].samples[ii].Sn = "";
                        project.series[i].samples[ii].Sn = project.series[i].samples[ii].Sn.Replace("\0", "");
                    }
                }
                // The model lists repeat the series treatment of yUnit, Group and Mn, so units
                // compare equal between series and models after the repair.
                for (int i = 0; i < project.plsmodels.Count; i++)
                {
                    if (project.plsmodels[i].yUnit == null) project.plsmodels[i].yUnit = "";
                    project.plsmodels[i].yUnit = project.plsmodels[i].yUnit.ToLower().Trim();
                    project.plsmodels[i].Group = project.plsmodels[i].Group.Replace("\0", "");
                    project.plsmodels[i].Mn = project.plsmodels[i].Mn.Replace("\0", "");
                }
                for (int i = 0; i < project.mlrmodels.Count; i++)
                {
                    if (project.mlrmodels[i].yUnit == null) project.mlrmodels[i].yUnit = "";
                    project.mlrmodels[i].yUnit = project.mlrmodels[i].yUnit.ToLower().Trim();
                    project.mlrmodels[i].Group = project.mlrmodels[i].Group.Replace("\0", "");
                    project.mlrmodels[i].Mn = project.mlrmodels[i].Mn.Replace("\0", "");
                }
                for (int i = 0; i < project.localmodels.Count; i++)
                {
                    if (project.localmodels[i].yUnit == null) project.localmodels[i].yUnit = "";
                    project.localmodels[i].yUnit = project.localmodels[i].yUnit.ToLower().Trim();
                    project.localmodels[i].Group = project.localmodels[i].Group.Replace("\0", "");
                    project.localmodels[i].Mn = project.localmodels[i].Mn.Replace("\0", "");
                }
                for (int i = 0; i < project.svmmodels.Count; i++)
                {
                    if (project.svmmodels[i].yUnit == null) project.svmmodels[i].yUnit = "";
                    project.svmmodels[i].yUnit = project.svmmodels[i].yUnit.ToLower().Trim();
                    project.svmmodels[i].Group = project.svmmodels[i].Group.Replace("\0", "");
                    project.svmmodels[i].Mn = project.svmmodels[i].Mn.Replace("\0", "");
                }
                for (int i = 0; i < project.annmodels.Count; i++)
                {
                    if (project.annmodels[i].yUnit == null) project.annmodels[i].yUnit = "";
                    project.annmodels[i].yUnit = project.annmodels[i].yUnit.ToLower().Trim();
                    project.annmodels[i].Group = project.annmodels[i].Group.Replace("\0", "");
                    project.annmodels[i].Mn = project.annmodels[i].Mn.Replace("\0", "");
                }
                for (int i = 0; i < project.pcamodels.Count; i++)
                {
                    if (project.pcamodels[i].yUnit == null) project.pcamodels[i].yUnit = "";
                    project.pcamodels[i].yUnit = project.pcamodels[i].yUnit.ToLower().Trim();
                    project.pcamodels[i].Group = project.pcamodels[i].Group.Replace("\0", "");
                    project.pcamodels[i].Mn = project.pcamodels[i].Mn.Replace("\0", "");
                }
                // For tmodels and scmodels only the y unit is harmonized; their group and serial
                // fields are left as they are.
                for (int i = 0; i < project.tmodels.Count; i++)
                {
                    if (project.tmodels[i].yUnit == null) project.tmodels[i].yUnit = "";
                    project.tmodels[i].yUnit = project.tmodels[i].yUnit.ToLower().Trim();
                }
                for (int i = 0; i < project.scmodels.Count; i++)
                {
                    if (project.scmodels[i].yUnit == null) project.scmodels[i].yUnit = "";
                    project.scmodels[i].yUnit = project.scmodels[i].yUnit.ToLower().Trim();                    
                }
                // Reloads the project view so lists and labels show the repaired strings.
                OnProjectRead();
            }

            else if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative)
            {
                //nothing
            }
            else if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.FirstAuxiliary)
            {
                // Logged with its own text so the history shows which of the two actions was
                // applied.
                history.Add(new Message("", "", "all", "added 'nm' and 'absorbance' if empty", key[0] + "." + key[1], Environment.UserName));
                // Only empty or null units are filled, so an existing x unit such as "cm-1" is
                // kept. Unlike the repair branch, nothing is lower-cased or trimmed here, so a
                // unit of " " counts as present.
                for (int i = 0; i < project.series.Count; i++)
                {
                    if (project.series[i].xUnit == "" || project.series[i].xUnit == null) project.series[i].xUnit = "nm";
                    if (project.series[i].yUnit == "" || project.series[i].yUnit == null) project.series[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.plsmodels.Count; i++)
                {
                    if (project.plsmodels[i].xUnit == "" || project.plsmodels[i].xUnit == null) project.plsmodels[i].xUnit = "nm";
                    if (project.plsmodels[i].yUnit == "" || project.plsmodels[i].yUnit == null) project.plsmodels[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.mlrmodels.Count; i++)
                {
                    if (project.mlrmodels[i].xUnit == "" || project.mlrmodels[i].xUnit == null) project.mlrmodels[i].xUnit = "nm";
                    if (project.mlrmodels[i].yUnit == "" || project.mlrmodels[i].yUnit == null) project.mlrmodels[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.localmodels.Count; i++)
                {
                    if (project.localmodels[i].xUnit == "" || project.localmodels[i].xUnit == null) project.localmodels[i].xUnit = "nm";
                    if (project.localmodels[i].yUnit == "" || project.localmodels[i].yUnit == null) project.localmodels[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.svmmodels.Count; i++)
                {
                    if (project.svmmodels[i].xUnit == "" || project.svmmodels[i].xUnit == null) project.svmmodels[i].xUnit = "nm";
                    if (project.svmmodels[i].yUnit == "" || project.svmmodels[i].yUnit == null) project.svmmodels[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.annmodels.Count; i++)
                {
                    if (project.annmodels[i].xUnit == "" || project.annmodels[i].xUnit == null) project.annmodels[i].xUnit = "nm";
                    if (project.annmodels[i].yUnit == "" || project.annmodels[i].yUnit == null) project.annmodels[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.pcamodels.Count; i++)
                {
                    if (project.pcamodels[i].xUnit == "" || project.pcamodels[i].xUnit == null) project.pcamodels[i].xUnit = "nm";
                    if (project.pcamodels[i].yUnit == "" || project.pcamodels[i].yUnit == null) project.pcamodels[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.tmodels.Count; i++)
                {
                    if (project.tmodels[i].xUnit == "" || project.tmodels[i].xUnit == null) project.tmodels[i].xUnit = "nm";
                    if (project.tmodels[i].yUnit == "" || project.tmodels[i].yUnit == null) project.tmodels[i].yUnit = "absorbance";
                }
                for (int i = 0; i < project.scmodels.Count; i++)
                {
                    if (project.scmodels[i].xUnit == "" || project.scmodels[i].xUnit == null) project.scmodels[i].xUnit = "nm";
                    if (project.scmodels[i].yUnit == "" || project.scmodels[i].yUnit == null) project.scmodels[i].yUnit = "absorbance";                    
                }
                // Filters are given only an x unit here, so they receive "nm" and no y unit.
                for (int i = 0; i < project.filters.Count; i++)
                {
                    if (project.filters[i].xUnit == "" || project.filters[i].xUnit == null) project.filters[i].xUnit = "nm";                   
                }

                OnProjectRead();
            }
        }
        /// <summary>
        /// Starts an interactive update check from a routed UI event. It shows the wait overlay,
        /// clears infomessage and runs AutoUpdateFkt(0) on a BackgroundWorker, so network access
        /// does not block the UI thread. On completion it shows any collected message and hides the
        /// overlay again.
        /// </summary>
        private void AutoUpdateFkt(object sender, RoutedEventArgs e)
        {
            this.WaitGrid.Visibility = System.Windows.Visibility.Visible;
            giftext.Text = "Check for an update ...";
            wait = true;
            Console.Out.WriteLine("start");
            // Cleared before each run so a message from an earlier check is not shown again; the
            // worker fills it only when no newer version exists.
            infomessage = "";
            var backgroundWorker1 = new BackgroundWorker();
            // set to true to notify you can update progress
            backgroundWorker1.WorkerReportsProgress = true;
            // when you start async operation
            backgroundWorker1.DoWork += delegate (object o, DoWorkEventArgs args1)
            {
                // Runs on a thread-pool thread. Mode 0 means interactive, so the check may show
                // messages and start the updater, which is why the callees marshal window work
                // through Dispatcher.Invoke.
                AutoUpdateFkt(0);
            };
            // do something to report progress
            backgroundWorker1.ProgressChanged += delegate (object o, ProgressChangedEventArgs args1)
            {
            };
            // do something when you complete
            backgroundWorker1.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args1)
            {
                // RunWorkerCompleted is raised on the thread that started the worker, here the UI
                // thread, so the overlay and message can be touched directly. The length test
                // skips the message when infomessage stayed empty.
                if (infomessage.Length > 1) OnInformation(infomessage);
                wait = false;
                Console.Out.WriteLine("done");
                this.WaitGrid.Visibility = System.Windows.Visibility.Hidden;
            };

            // Start the async operation and wait
            backgroundWorker1.RunWorkerAsync();
        }
        /// <summary>
        /// Same sequence as the routed-event overload, with a plain EventArgs signature so it can
        /// be attached to events that use EventHandler.
        /// </summary>
        private void AutoUpdateFkt(object sender, EventArgs e)
        {
            this.WaitGrid.Visibility = System.Windows.Visibility.Visible;
            giftext.Text = "Check for an update ...";
            wait = true;
            Console.Out.WriteLine("start");
            infomessage = "";
            var backgroundWorker1 = new BackgroundWorker();
            // set to true to notify you can update progress
            backgroundWorker1.WorkerReportsProgress = true;
            // when you start async operation
            backgroundWorker1.DoWork += delegate (object o, DoWorkEventArgs args1)
            {
                AutoUpdateFkt(0);
            };
            // do something to report progress
            backgroundWorker1.ProgressChanged += delegate (object o, ProgressChangedEventArgs args1)
            {
            };
            // do something when you complete
            backgroundWorker1.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args1)
            {
                if (infomessage.Length > 1) OnInformation(infomessage);
                wait = false;
                Console.Out.WriteLine("done");
                this.WaitGrid.Visibility = System.Windows.Visibility.Hidden;
            };

            // Start the async operation and wait
            backgroundWorker1.RunWorkerAsync();
        }
   
        /// <summary>
        /// Routes a check to the expert or user variant by the EXPERT flag and turns a result of -1
        /// into infomessage for the completion handler. Modes: 0 checks and installs interactively,
        /// 1 only checks, 2 reads the program's own version into the version field, and -1 runs
        /// mode 1 without setting a message. Return values pass through unchanged: 1 for a newer
        /// version, -1 for up to date, and 0 or -2 for failure or mode 2.
        /// </summary>
        private int AutoUpdateFkt(int o)
        {
            int returns = 0;
            if (o == -1)
            {
                if (EXPERT) returns = AutoUpdateExpertFkt(1);
                else returns = AutoUpdateUserFkt(1);
            }
            else if (EXPERT)
            {
                returns = AutoUpdateExpertFkt(o);
                if (returns == -1 & EXPERT) infomessage = "No updates available. Your version " + version.Substring(0, version.LastIndexOf(".")) + " (Build: " + version + ") is the latest version.\nYou are running in EXPERT mode.";
            }
            else
            {
                returns = AutoUpdateUserFkt(o);
                if (returns == -1) infomessage = "No updates available. Your version " + version.Substring(0, version.LastIndexOf(".")) + " (Build: " + version + ") is the latest version.";
            }
            return returns;
        }
        
        #region AutoUpdateFkt
        /// <summary>
        /// User-mode check. It reads the running version and update URL from the local manifest,
        /// reads the remote manifest's version and compares only the first three dotted parts. In
        /// mode 0 it installs the newer version. A difference only in the fourth part is ignored,
        /// so users are offered only releases that change one of the first three parts.
        /// </summary>
        private int AutoUpdateUserFkt(int o)
        {
            string thisverison = "";
            string thatversion = "";
            // The local manifest is looked up at the executable's path with ".exe" replaced by
            // ".application". This read is outside the try block, so a missing or malformed file
            // throws to the caller.
            XmlTextReader reader = new XmlTextReader(Process.GetCurrentProcess().MainModule.FileName.Replace(".exe", ".application"));
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element: // The node is an element.

                        // Each assemblyIdentity element overwrites thisverison, so the value kept
                        // is the one from the last such element in the document.
                        if (reader.Name == "assemblyIdentity")
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "version")
                                {
                                    thisverison = reader.Value;
                                }
                            }
                        // The codebase attribute is stored in the shared url field. It is the
                        // address of the remote manifest and later the base for the Revision.txt
                        // and installer paths.
                        if (reader.Name == "deploymentProvider")
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "codebase")
                                {
                                    url = reader.Value;
                                }
                            }
                        break;
                    case System.Xml.XmlNodeType.EndElement: break;
                }
            }
            reader.Close();
            // Mode 2 stops here after publishing the local version, so no network access happens.
            if (o == 2)
            {
                version = thisverison;
                return 0;
            }
            try
            {
                reader = new XmlTextReader(url);
                if (reader == null)
                {
                    if (o == 0) OnInformation("Can't access update folder!\r\nThe internet connection to " + url + " seems broken.");
                    return -2;
                }
                // Any document type declaration in the remote manifest is skipped rather than
                // processed.
                reader.DtdProcessing = DtdProcessing.Ignore;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element: // The node is an element.

                            if (reader.Name == "assemblyIdentity")
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "version")
                                    {
                                        thatversion = reader.Value;
                                    }
                                }
                            break;
                    }
                }
                reader.Close();

                String[] parts = thisverison.Split(new Char[] { '.' });
                String[] tparts = thatversion.Split(new Char[] { '.' });
                bool issmaller = false;
                for (int i = 0; i < 3; i++)
                {
                    if (Int16.Parse(parts[i]) != Int16.Parse(tparts[i]))
                    {
                        issmaller = Int16.Parse(parts[i]) < Int16.Parse(tparts[i]);
                        break;
                    }
                }
                // In mode 1 the method returns 1 right away; only mode 0 downloads and installs.
                if (issmaller == true)
                {
                    if (o == 0)
                    {
                        // Revision.txt is saved to the user profile's Alligator folder before the
                        // installer starts. Example: a codebase ending in /app/x.application
                        // becomes .../app/Revision.txt.
                        using (var client = new WebClient())
                        {
                            string rev = "%UserProfile%\\Alligator\\Revision.txt";
                            rev = Environment.ExpandEnvironmentVariables(rev);
                            url = url.Substring(0, url.LastIndexOf("/")) + "/Revision.txt";
                            client.DownloadFile(new Uri(url), rev);
                        }
                        // Only digits and dots may pass into the URL and command line built from
                        // thatversion; anything else throws into the catch below.
                        if (!IsVersionNumber(thatversion)) throw new FormatException("Invalid version in update manifest: " + thatversion);
                        thatversion = thatversion.Substring(0, thatversion.LastIndexOf(".")) + ".0";
                        // url ends in /Revision.txt at this point, so cutting after the last slash
                        // gives the update folder again before the per-version subfolder is
                        // appended.
                        url = url.Substring(0, url.LastIndexOf("/")) + "/Application files/Alligator - the Calibrator_" + thatversion.Replace('.', '_') + "/Alligator - the Calibrator.exe";
                        // If the Tools folder has no updater, a FileDownloader window is created
                        // and shown modally on the UI thread through Dispatcher.Invoke, because
                        // this method runs on the worker thread. The worker blocks until the
                        // window closes.
                        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Tools\Updater.exe"))
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                FileDownloader w = new FileDownloader(url.Substring(0, url.LastIndexOf("/")));
                                w.running = true;
                                w.thisverison = thisverison;
                                w.thatversion = thatversion;
                                w.Start();
                                w.ShowDialog();
                            }));
                        }
                        else
                        {
                            try
                            {
                                // The updater receives the quoted version folder URL, the quoted
                                // application directory, and the current and new versions; the
                                // worker waits for it to exit. Launch errors are logged and shown
                                // but do not reach the outer catch, so the method still returns 1.
                                Process p = new Process();
                                p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"Tools\updater.exe";
                                p.StartInfo.Arguments = "\"" + url.Substring(0, url.LastIndexOf("/")) + "\" \"" + AppDomain.CurrentDomain.BaseDirectory + " \" " + thisverison + " " + thatversion;
                                p.Start();
                                p.WaitForExit();
                            }
                            catch (Exception ex)
                            {
                                var massage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(massage);
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                        }
                        // Hides the update notice through the dispatcher because this code runs
                        // off the UI thread.
                        Dispatcher.Invoke(new Action(() => UpInfo.Visibility = System.Windows.Visibility.Hidden));
                    }
                    return 1;
                }
                else return -1;
            }
            catch (Exception ex)
            {
                // Any failure after the local manifest was read, including network and version
                // parse errors, is logged. Only mode 0 also tells the user, and the method then
                // returns 0.
                var massage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(massage);
                if (o == 0) OnInformation("Can't access update folder " + url + "\r\n" + ex.Message + "\n\nPlease try again later.\n\nIf the error persists, please check your internet connection.");
            }
            return 0;

        }
        private int AutoUpdateExpertFkt(int o)
        {
            string thisverison = "";
            string thatversion = "";
            XmlTextReader reader = new XmlTextReader(Process.GetCurrentProcess().MainModule.FileName.Replace(".exe", ".application"));
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element: // The node is an element.

                        if (reader.Name == "assemblyIdentity")
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "version")
                                {
                                    thisverison = reader.Value;
                                }
                            }
                        if (reader.Name == "deploymentProvider")
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "codebase")
                                {
                                    url = reader.Value;
                                }
                            }
                        break;
                    case System.Xml.XmlNodeType.EndElement: break;
                }
            }
            reader.Close();
            if (o == 2)
            {
                version = thisverison;
                return 0;
            }
            try
            {
                reader = new XmlTextReader(url);
                if (reader == null)
                {
                    if (o == 0) OnInformation("Can't access update folder!\r\nThe internet connection to " + url + " seems broken.");
                    return -2;
                }
                reader.DtdProcessing = DtdProcessing.Ignore;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element: // The node is an element.

                            if (reader.Name == "assemblyIdentity")
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "version")
                                    {
                                        thatversion = reader.Value;
                                    }
                                }
                            break;
                    }
                }
                reader.Close();

                String[] parts = thisverison.Split(new Char[] { '.' });
                String[] tparts = thatversion.Split(new Char[] { '.' });
                bool issmaller = false;
                // Same first-difference rule as the user check, applied to four parts; a version
                // with fewer than four parts throws and ends in the catch.
                for (int i = 0; i < 4; i++)
                {
                    if (Int16.Parse(parts[i]) != Int16.Parse(tparts[i]))
                    {
                        issmaller = Int16.Parse(parts[i]) < Int16.Parse(tparts[i]);
                        break;
                    }
                }
                if (issmaller == true)
                {
                    if (o == 0)
                    {
                        using (var client = new WebClient())
                        {
                            // Here url is switched to Revision.txt before the local path is built;
                            // the order does not matter because only url is reused below.
                            url = url.Substring(0, url.LastIndexOf("/")) + "/Revision.txt";
                            string rev = "%UserProfile%\\Alligator\\Revision.txt";
                            rev = Environment.ExpandEnvironmentVariables(rev);
                            client.DownloadFile(new Uri(url), rev);
                        }
                        if (!IsVersionNumber(thatversion)) throw new FormatException("Invalid version in update manifest: " + thatversion);
                        // Unlike the user check, the full four-part remote version names the
                        // folder, for example 1_4_3_12.
                        url = url.Substring(0, url.LastIndexOf("/")) + "/Application files/Alligator - the Calibrator_" + thatversion.Replace('.', '_') + "/Alligator - the Calibrator.exe";
                        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Tools\Updater.exe"))
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                FileDownloader w = new FileDownloader(url.Substring(0, url.LastIndexOf("/")));
                                w.running = true;
                                w.thisverison = thisverison;
                                w.thatversion = thatversion;
                                w.Start();
                                w.ShowDialog();
                            }));
                        }
                        else
                        {
                            try
                            {
                                Process p = new Process();
                                p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"Tools\updater.exe";
                                p.StartInfo.Arguments = "\"" + url.Substring(0, url.LastIndexOf("/")) + "\" \"" + AppDomain.CurrentDomain.BaseDirectory + " \" " + thisverison + " " + thatversion;
                                p.Start();
                                p.WaitForExit();
                            }
                            catch (Exception ex)
                            {
                                var massage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(massage);
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                        }
                        // Marshalled to the UI thread for the same reason as in the user check.
                        Dispatcher.Invoke(new Action(() => UpInfo.Visibility = System.Windows.Visibility.Hidden));
                    }
                    return 1;
                }
                else return -1;
            }
            catch (Exception ex)
            {
                var massage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(massage);
                if (o == 0) OnInformation("Can't access update folder " + url + "\r\n" + ex.Message + "\n\nPlease try again later.\n\nIf the error persists, please check your internet connection.");
            }
            return 0;

        }
        /// <summary>
        /// Expert check variant that differs from AutoUpdateExpertFkt in its version comparison
        /// loop and in the arguments given to the external updater.
        /// </summary>
        private int AutoUpdateExpertFkt0(int o)
        {
            string thisverison = "";
            string thatversion = "";
            XmlTextReader reader = new XmlTextReader(Process.GetCurrentProcess().MainModule.FileName.Replace(".exe", ".application"));
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element: // The node is an element.

                        if (reader.Name == "assemblyIdentity")
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "version")
                                {
                                    thisverison = reader.Value;
                                }
                            }
                        if (reader.Name == "deploymentProvider")
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.Name == "codebase")
                                {
                                    url = reader.Value;
                                }
                            }
                        break;
                    case System.Xml.XmlNodeType.EndElement: break;
                }
            }
            reader.Close();
            if (o == 2)
            {
                version = thisverison;
                return 0;
            }
            try
            {
                reader = new XmlTextReader(url);
                if (reader == null)
                {
                    if (o == 0) OnInformation("Can't access update folder!\r\nThe internet connection to " + url + " seems broken.");
                    return -2;
                }
                reader.DtdProcessing = DtdProcessing.Ignore;
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case System.Xml.XmlNodeType.Element: // The node is an element.

                            if (reader.Name == "assemblyIdentity")
                                while (reader.MoveToNextAttribute())
                                {
                                    if (reader.Name == "version")
                                    {
                                        thatversion = reader.Value;
                                    }
                                }
                            break;
                    }
                }
                reader.Close();

                String[] parts = thisverison.Split(new Char[] { '.' });
                String[] tparts = thatversion.Split(new Char[] { '.' });
                bool issmaller = false;
                for (int i = 0; i < 4; i++)
                {
                    if (Int16.Parse(parts[i]) < Int16.Parse(tparts[i]))
                        issmaller = true;
                }
                if (issmaller == true)
                {
                    if (o == 0)
                    {
                        using (var client = new WebClient())
                        {
                            url = url.Substring(0, url.LastIndexOf("/")) + "/Revision.txt";
                            string rev = "%UserProfile%\\Alligator\\Revision.txt";
                            rev = Environment.ExpandEnvironmentVariables(rev);
                            client.DownloadFile(new Uri(url), rev);
                        }
                        if (!IsVersionNumber(thatversion)) throw new FormatException("Invalid version in update manifest: " + thatversion);
                        url = url.Substring(0, url.LastIndexOf("/")) + "/Application files/Alligator - the Calibrator_" + thatversion.Replace('.', '_') + "/Alligator - the Calibrator.exe";
                        if (!File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"Tools\Updater.exe"))
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                FileDownloader w = new FileDownloader(url.Substring(0, url.LastIndexOf("/")));
                                w.running = true;
                                w.thisverison = thisverison;
                                w.thatversion = thatversion;
                                w.Start();
                                w.ShowDialog();
                            }));
                        }
                        else
                        {
                            try
                            {
                                Process p = new Process();
                                p.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + @"Tools\updater.exe";
                                // The updater gets only the two quoted paths here, without the
                                // current and new version numbers.
                                p.StartInfo.Arguments = "\"" + url.Substring(0, url.LastIndexOf("/")) + "\" \"" + AppDomain.CurrentDomain.BaseDirectory + " \"";
                                p.Start();
                                p.WaitForExit();
                            }
                            catch (Exception ex)
                            {
                                var massage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                                WriteErrorLog(massage);
                                System.Windows.MessageBox.Show(ex.Message);
                            }
                        }
                        UpInfo.Visibility = System.Windows.Visibility.Hidden;
                    }
                    return 1;
                }
                else return -1;
            }
            catch (Exception ex)
            {
                var massage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(massage);
                if (o == 0) OnInformation("Can't access update folder " + url + "\r\n" + ex.Message + "\n\nPlease try again later.\n\nIf the error persists, please check your internet connection.");
            }
            return 0;

        }
        /// <summary>
        /// True when every character is a digit or a dot. It keeps the remote version from adding
        /// other characters to the installer URL and the updater command line.
        /// </summary>
        private static bool IsVersionNumber(string value)
        {
            return value.All(c => (c >= '0' && c <= '9') || c == '.');
        }
        #endregion
    }
}
