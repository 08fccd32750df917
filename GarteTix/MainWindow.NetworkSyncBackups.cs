/*
 * Handles sending model export files to client folders on the network and browsing the backup
 * folders that instruments have uploaded. OnAddModelGroup takes export files and a user group,
 * unpacks each export into the temp folder, checks its scanning range against the instrument
 * settings and calls OnUploadModels once for every client code in the group. OnNetSync creates a
 * folder at the update location for each client that is not yet in the instrument list, then calls
 * OnNetworkDist. OnNetworkAnalyse and OnNetworkDiag list the backup folders on a background worker
 * and switch the panel layout, and OnReLoad uses whichever panel is visible to pick OnLoadModels
 * or OnLoadDiags. OnFindBackups, OnNetworkListResults and OnNetworkDLSpectra work from the last
 * listed backup subfolder and share the SQLite files in the local Import folder, so the results
 * and spectra actions depend on the selection and files left by the earlier steps.
 */
using Accord.Neuro;
using Accord.Statistics.Models.Regression.Linear;
using HelixToolkit.Wpf;
using IronPython.Runtime;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Scripting.Hosting;
using Microsoft.Win32;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using RDotNet;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Asks for one or more export files and a user group. Each file is checked and uploaded
        /// separately, so a failure or cancel affects only that file.
        /// </summary>
        private void OnAddModelGroup(object sender, RoutedEventArgs e)
        {
            // The dialog opens in the export folder, requires the files to exist and allows
            // several files to be chosen.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "Alligator Product Export Files|*.export";
            dlg.RestoreDirectory = false;
            dlg.InitialDirectory = pathexport;
            dlg.CheckFileExists = true;
            dlg.Multiselect = true;

            if (dlg.ShowDialog() == true)
            {
                // Reuses the generic Question dialog and hides every input except the myNames
                // combo box, so only a group can be chosen.
                Question ask = new Question();
                ask.Title = "Select a group";
                ask.SkipLbL.Content = "Group";
                ask.mySkip.Visibility = Visibility.Hidden;
                ask.myName.Visibility = Visibility.Hidden;
                ask.myNames.Visibility = Visibility.Visible;

                ask.StartLbL.Content = "Machine Code";
                ask.StartLbL.Visibility = Visibility.Hidden;
                ask.myStart.Visibility = Visibility.Hidden;
                ask.myID.Visibility = Visibility.Hidden;
                ask.GroupLbL.Content = "Instrument sn";
                ask.GroupLbL.Visibility = Visibility.Hidden;
                ask.myGroup.Visibility = Visibility.Hidden;

                // The choices are the names of all user groups. With no groups the method returns
                // silently before the dialog opens.
                List<string> clist = new List<string>();
                for (int i = 0; i < usergroups.Count; i++)
                {
                    clist.Add(usergroups[i].Name);
                }
                if (clist.Count == 0) return;
                ask.myNames.ItemsSource = clist;

                String group = "";

                if (ask.ShowDialog() == true)
                {
                    // A missing selection or a name shorter than three characters is rejected. For
                    // example, "AB" produces the "No group selected." error and nothing is
                    // uploaded.
                    if (ask.myNames.SelectedValue == null || ask.myNames.SelectedValue.ToString().Length < 3)
                    {
                        OnError("No group selected.");
                        return;
                    }
                    else group = ask.myNames.SelectedValue.ToString();
                }
                else return;

                // If two groups share a name, the last one in usergroups wins. Clients is a
                // ';'-separated list of codes, so "A.1;B.2;" yields "A.1", "B.2" and an empty
                // entry, which the upload loop skips.
                UserGroup ug = null;
                string[] group_clients = null;
                for (int i = 0; i < usergroups.Count; i++)
                {
                    if (group == usergroups[i].Name)
                    {
                        ug = usergroups[i];
                        group_clients = usergroups[i].Clients.Split(';');
                    }
                }

                //READ EXPORT FILES
                foreach (string filename in dlg.FileNames)
                {
                    // expectrum holds the first wavelength, the last wavelength and the resolution
                    // required by the export. cancel is reset for each file.
                    bool cancel = false;
                    float[] expectrum = new float[3];
                    try
                    {
                        // The temp folder is emptied before each export is unpacked so that files
                        // from the previous export are not scanned again. A file that cannot be
                        // deleted is logged and reported, but the loop goes on.
                        string[] files;
                        files = Directory.GetFiles(pathtemp);
                        for (int i = 0; i < files.Length; i++)
                        {
                            try
                            {
                                File.Delete(files[i]);
                            }
                            catch (Exception e2)
                            {
                                string cont = e2.Message + "\n\n" + e2.StackTrace.ToString();
                                WriteErrorLog(cont);
                                MessageBox.Show("File '" + files[i] + "'cannot be deleted. Please close the program that opened the file.");
                            }
                        }

                        // ExtractToDirectory throws if an entry's file already exists. A file left
                        // over from the failed deletion above therefore sends this export to the
                        // catch block and skips it.
                        System.IO.Compression.ZipFile.ExtractToDirectory(filename, pathtemp);

                        files = Directory.GetFiles(pathtemp);
                        foreach (string file in files)
                        {
                            // Only .config files are scanned, and only their "Scanning range ="
                            // line is used.
                            if (file.ToLower().EndsWith(".config"))
                            {
                                string[] token = null;
                                StreamReader inputm = new StreamReader(file);
                                while (!inputm.EndOfStream)
                                {
                                    string lm = inputm.ReadLine();
                                    if (lm.StartsWith("Scanning range ="))
                                    {
                                        // Example: "Scanning range = 900-1700, 2" splits into
                                        // "Scanning", "range", "=", "900", "1700", "", "2". The
                                        // comma followed by a space leaves an empty token, so the
                                        // resolution is at index 6. A failed parse leaves 0.
                                        token = lm.Split(new char[] { '-', ' ', ',' });
                                        float.TryParse(token[3], out expectrum[0]);
                                        float.TryParse(token[4], out expectrum[1]);
                                        float.TryParse(token[6], out expectrum[2]);
                                        float[] envspectrum = new float[3];

                                        // With no instrument data entered the range check is
                                        // skipped and the export is uploaded unchecked.
                                        if (myInstrumentData.Text.Length > 0)
                                        {
                                            // The instrument text is expected in the same form.
                                            // "900-1700, 2" gives "900", "1700", "", "2", so the
                                            // resolution is at index 3.
                                            string[] spl = myInstrumentData.Text.Split(new char[] { '-', ' ', ',' });
                                            float.TryParse(spl[0], out envspectrum[0]);
                                            float.TryParse(spl[1], out envspectrum[1]);
                                            float.TryParse(spl[3], out envspectrum[2]);
                                            // If either range end lies 2 nm or more from the
                                            // instrument's values, only a warning is shown. The
                                            // upload is not stopped by this check.
                                            if (Math.Abs(expectrum[0] - envspectrum[0]) >= 2 || Math.Abs(expectrum[1] - envspectrum[1]) >= 2)
                                            {
                                                OnWarning("Scanning range of instrument '" + myInstrumentSN.Text + "': \n\t" + myInstrumentData.Text + " (instrument's setting)\n\ndoes not allow for predicitons with models in export file \n'" + filename + "': \n\t" + lm.Substring(lm.IndexOf("=") + 2) + " nm (required).\n\nPlease change the instrument's scan settings (first, last wavelength, data resolution) locally.");
                                            }
                                            // This branch fires when the export range lies inside
                                            // the instrument range but needs a finer resolution.
                                            // Example: export 950-1650 at 2 against instrument
                                            // 900-1700 at 4 only warns about resolution, and the
                                            // upload continues.
                                            if (expectrum[0] >= envspectrum[0] && expectrum[1] <= envspectrum[1] && expectrum[2] < envspectrum[2])
                                            {
                                                OnWarning("Scanning range of instrument '" + myInstrumentSN.Text + "': \n\t" + myInstrumentData.Text + " (instrument's setting)\n\ndoes not allow for predicitons with models in export file \n'" + filename + "': \n\t" + lm.Substring(lm.IndexOf("=") + 2) + " nm (required).\n\nPlease change the instrument's scan settings (data resolution) locally.");
                                            }
                                            else if ((expectrum[0] < envspectrum[0] || expectrum[1] > envspectrum[1]) || expectrum[2] < envspectrum[2])
                                            {
                                                OnWarning("Scanning range of instrument '" + myInstrumentSN.Text + "': \n\t" + myInstrumentData.Text + " (instrument's setting)\n\ndoes not allow for predicitons with models in export file \n'" + filename + "': \n\t" + lm.Substring(lm.IndexOf("=") + 2) + " nm (required).\n\nUpload canceled.");
                                                cancel = true;
                                            }
                                        }
                                    }
                                }
                                // The reader is closed after the whole file has been read, so
                                // every "Scanning range" line in the file is checked and any one
                                // of them can set cancel.
                                inputm.Close();
                            }
                        }

                    }
                    catch (Exception exc)
                    {
                        string cont = exc.Message + "\n\n" + exc.StackTrace.ToString();
                        WriteErrorLog(cont);
                        OnError("Cannot read file: '" + filename + "'\nAnother program is accessing the file.");
                        continue;
                    }
                    if (cancel) continue;


                    // Uploads to every non-empty client code in the group. The display name comes
                    // from the last client whose Code matches, or stays empty if none does.
                    for (int ug1 = 0; ug1 < group_clients.Length; ug1++)
                    {
                        if (group_clients[ug1] == "") continue;
                        string client = "";
                        for (int i = 0; i < clients.Count; i++)
                        {
                            if (clients[i].Code == group_clients[ug1])
                                client = clients[i].Name;
                        }
                        // The dots are removed from the code to form the folder name. For example,
                        // "12.34" becomes "1234".
                        OnUploadModels(group_clients[ug1].Replace(".", ""), filename, client);
                    }
                }
            }
        }

        private void OnDeleteModelGroup(object sender, RoutedEventArgs e)
        {

        }

    /// <summary>
    /// For each client whose Code1 does not appear in any entry of the instrument list, creates
    /// that client's folder at the configured update location. It then refreshes the distribution
    /// view.
    /// </summary>
    private void OnNetSync(object sender, RoutedEventArgs e)
        {
            List<string> l = new List<string>();
            // The instrument list's ItemsSource must be a List<string>, and entries are matched by
            // substring.
            l = myInstruments.ItemsSource as List<string>;

            //Network accounts
            for (int i = 0; i < clients.Count; i++)
            {
                bool contains = false;
                for (int j = 0; j < l.Count; j++)
                {
                    if (l.ElementAt(j).Contains(clients.ElementAt(i).Code1))
                        contains = true;
                }

                if (!contains)
                {
                    // a_url holds the location in slot 0 and the credentials in slots 1 and 2. An
                    // empty location stops the whole method before OnNetworkDist runs.
                    string url = a_url[0];
                    if (url.Length == 0) { DialogManager.ShowMessageAsync(this, "Error", "URL location to browse server site for update models is empty."); return; }
                    string user = a_url[1];
                    string pass = a_url[2];
                    string cert = a_url[3];
                    string cert1 = a_url[4];
                    string root = @"C:\Users\jdoe\Documents\Export";
                    Uri urls = null;
                    if (url.Length == 0) { OnError("URL location to browse for updated models is empty."); return; }
                    // A plain path that exists locally is turned into a file URI. A path that does
                    // not exist reports an error and returns from the whole method, so later
                    // clients and the final refresh are skipped.
                    if (url.Length > 0 && !url.StartsWith("http://") && !url.StartsWith("https://") && !url.StartsWith("ftp://") && !url.StartsWith("sftp://") && !url.StartsWith("file://"))
                    {
                        if (Directory.Exists(url) || File.Exists(url)) root = "file://" + url;
                        else { OnError("URL location: '" + url + "' does not exist."); return; }
                    }
                    else root = url;
                    // The location box shows the root before the trailing separator is added.
                    myUrlb.Text = root;

                    // The trailing separator lets the client folder name be appended directly.
                    // "models" plus "1234" becomes "models/1234", not "models1234".
                    if (!root.EndsWith("/") && !root.EndsWith("\\")) root += "/";

                    try
                    {
                        urls = new Uri(root);
                        // For http and https the folder is not created; only the folder that is
                        // needed is reported. An sftp location passes the scheme check above but
                        // matches no branch here, so nothing is created for it.
                        if (urls.AbsoluteUri.StartsWith("http:"))
                        {
                            OnError("For http:// access mode the folder " + clients.ElementAt(i).Code1 + " needs to be created manually on the server " + urls.AbsolutePath);
                        }
                        else if (urls.AbsoluteUri.StartsWith("https:"))
                        {
                            OnError("For https:// access mode the folder " + clients.ElementAt(i).Code1 + " needs to be created manually on the server " + urls.AbsolutePath);
                        }
                        else if (urls.AbsoluteUri.StartsWith("file:"))
                        {
                            // For file URIs, LocalPath gives the local folder path to which the
                            // dotless code is appended.
                            Directory.CreateDirectory(urls.LocalPath + clients.ElementAt(i).Code.Replace(".", ""));
                        }
                        else if (urls.AbsoluteUri.StartsWith("ftp:"))
                        {
                            // Sends an FTP MakeDirectory request with the stored user name and
                            // password. FtpWebRequest throws on an FTP error status, and that
                            // exception is handled by the catch below.
                            string url1 = root + clients.ElementAt(i).Code.Replace(".", "");

                            FtpWebRequest requestDir = WebRequest.Create(url1) as FtpWebRequest;
                            requestDir.Method = WebRequestMethods.Ftp.MakeDirectory;
                            requestDir.Credentials = new NetworkCredential(user, pass);
                            FtpWebResponse response = requestDir.GetResponse() as FtpWebResponse;
                        }
                    }
                    catch (Exception e2)
                    {
                        string cont = e2.Message + "\n\n" + e2.StackTrace.ToString();
                        WriteErrorLog(cont);
                        OnError("Synchronization of update location and clients failed.");
                    }
                }
            }
            // Runs after the loop whether or not any folder creation failed, except when one of
            // the early returns above was taken.
            OnNetworkDist(null, null);
        }

        /// <summary>
        /// The button handler delegates to the parameterless overload, which OnLoadModels also
        /// calls when nothing is selected.
        /// </summary>
        private void OnNetworkAnalyse(object sender, RoutedEventArgs e)
        {
            OnNetworkAnalyse();
        }

        /// <summary>
        /// Lists the top-level backup folders on a worker thread, then shows the model and results
        /// panels and hides the diagnostics panel. The wait overlay stays up until the worker
        /// completes.
        /// </summary>
        private void OnNetworkAnalyse()
        {
            ClearScreen();
            myNetworkingGridMonitor.Visibility = Visibility.Visible;
            myProjectDataLeft.Visibility = Visibility.Visible;
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Reading NET Service network ...";

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            // liste is filled on the worker thread but assigned to the control only in
            // RunWorkerCompleted, which runs on the UI thread because the worker is started from
            // it.
            List<string> liste = new List<string>();
            worker.DoWork += (o, args1) =>
            {
                // The two console timestamps bracket the network read so its duration can be seen.
                Console.WriteLine(System.DateTime.Now.ToLongTimeString());
                List<string[]> files = OnNetworkRead("backup");
                foreach (string[] r in files)
                {
                    // Only the first column of each listed row, the folder name, is kept.
                    liste.Add(r[0]);
                }
            };

            worker.ProgressChanged += (o, args1) =>
            {
            };

            worker.RunWorkerCompleted += (o, args1) =>
            {
                myInstruments2.ItemsSource = liste;

                myUrlb.Text = dlpath;
                myUrlb2.Text = dlpath;


                // The layout for browsing models shows the model grid at 300, its button row at 70
                // and the results grid at 300, and collapses the diagnostics panel to height 0.
                SPNetdg3.Visibility = Visibility.Visible;
                SPNetdg3.Height = 300;
                SPNetdg3a.Visibility = Visibility.Visible;
                SPNetdg3a.Height = 70;
                SPNetdg31.Visibility = Visibility.Hidden;
                SPNetdg31.Height = 0;
                SPNetdg4.Visibility = Visibility.Visible;
                SPNetdg4.Height = 300;

                Console.WriteLine(System.DateTime.Now.ToLongTimeString());
                WaitGrid.Visibility = Visibility.Hidden;
                // The shared message fields are shown after the read, and an error takes
                // precedence over information.
                if (errormessage.Length > 0) OnError(errormessage);
                else if (infomessage.Length > 0) OnInformation(infomessage);
            };

            worker.RunWorkerAsync(); ;
        }

        /// <summary>
        /// Turns the selected backup entry into a folder name. An entry containing "(code without
        /// dots)" or "(Code1)" maps to the dotless Code of the first matching client. For example,
        /// "Lab (1234)" with Code "12.34" gives "1234". Any other entry is used as the folder name
        /// as it stands.
        /// </summary>
        private void OnLoadModels()
        {
            if (myInstruments2.SelectedValue != null)
            {
                for (int i = 0; i < clients.Count; i++)
                {
                    if (myInstruments2.SelectedValue.ToString().Contains("(" + clients.ElementAt(i).Code.Replace(".", "") + ")"))
                    {
                        OnFindBackups(clients.ElementAt(i).Code.Replace(".", ""));
                        return;
                    }

                    if (myInstruments2.SelectedValue.ToString().Contains("(" + clients.ElementAt(i).Code1 + ")"))
                    {
                        OnFindBackups(clients.ElementAt(i).Code.Replace(".", ""));
                        return;
                    }
                }
                OnFindBackups(myInstruments2.SelectedValue.ToString());
            }
            else OnNetworkAnalyse();
        }

        /// <summary>
        /// Lists the instrument's backup folder and uses the last listed entry as the subfolder to
        /// read. If the folder has no entries, nothing happens and no message is shown.
        /// </summary>
        private void OnFindBackups(String folder)
        {
            List<string[]> files = OnNetworkRead("backup/" + folder);
            // inst keeps the bare folder name for the message, because folder is extended below.
            string inst = folder;

            if (files.Count > 0)
            {
                folder += "/" + files[files.Count - 1][0];

                // The results grid is cleared so that results from a previously selected
                // instrument do not stay visible.
                Netdg4.ItemsSource = null;
                List<string[]> products = new List<string[]>();
                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = "Reading project from database ...";

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += (o, args) =>
                {
                    //EMPTY IMPORT DIR
                    String path = @"%UserProfile%\Alligator\Import\";
                    string pathim = Environment.ExpandEnvironmentVariables(path);
                    String pathtemp = @"%UserProfile%\Alligator\temp\";
                    pathtemp = Environment.ExpandEnvironmentVariables(pathtemp);
                    // Removing every file in Import ensures that only databases fetched from this
                    // backup are read. A file that cannot be deleted is logged and left in place.
                    string[] files1 = Directory.GetFiles(pathim);
                    for (int i = 0; i < files1.Length; i++)
                    {
                        try
                        {
                            File.Delete(files1[i]);
                        }
                        catch (Exception e2)
                        {
                            string cont = e2.Message + "\n\n" + e2.StackTrace.ToString();
                            WriteErrorLog(cont);
                            MessageBox.Show("File '" + files1[i] + "'cannot be deleted. Please close the program that opened the file.");
                        }
                    }
                    // When more than one file is returned, only Results.sqliteDB is read. When
                    // exactly one is returned, it is read only if it is Models.sqliteDB. Either
                    // database is opened from the Import folder under the returned name.
                    List<string> backupFiles = OnNetworkReadFiles("backup/" + folder, false, true, false);
                    if (backupFiles.Count > 1)
                    {
                        foreach (string r in backupFiles)
                        {
                            if (r == "Results.sqliteDB")
                            {
                                products = ReadResultsDB(pathim + r);
                            }
                        }
                    }
                    else if (backupFiles.Count > 0)
                    {
                        if (backupFiles[0] == "Models.sqliteDB")
                        {
                            products = ReadModelsDB(pathim + backupFiles[0]);
                        }
                    }
                };

                worker.ProgressChanged += (o, args) =>
                {
                };

                worker.RunWorkerCompleted += (o, args) =>
                {
                    // The completion handler runs on the UI thread, so the grid columns are
                    // rebuilt there.
                    wait = false;
                    WaitGrid.Visibility = Visibility.Hidden;
                    // Columns are removed from the end so the indices of the remaining columns
                    // stay valid.
                    for (int i = Netdg3.Columns.Count; i > 0; i--) Netdg3.Columns.RemoveAt(i - 1);

                    // Each column binds by index into the string[] rows returned by the database
                    // reader, in the order name, code, group, model file, creation date, result
                    // count and last result.
                    Netdg3.Columns.Add(AddDataGridTextColumn("Name", 120, true, "[0]", -1));
                    Netdg3.Columns.Add(AddDataGridTextColumn("Code", 60, true, "[1]", -1));
                    Netdg3.Columns.Add(AddDataGridTextColumn("Group", 80, true, "[2]", -1));
                    Netdg3.Columns.Add(AddDataGridTextColumn("Model file", 180, true, "[3]", -1));
                    Netdg3.Columns.Add(AddDataGridTextColumn("Created", 80, true, "[4]", -1));
                    Netdg3.Columns.Add(AddDataGridTextColumn("Results", 50, true, "[5]", 0));
                    Netdg3.Columns.Add(AddDataGridTextColumn("Last Result", 130, true, "[6]", -1));
                    Netdg3.AutoGenerateColumns = false;
                    Netdg3.ItemsSource = products;
                    if (products.Count == 0) OnInformation("For instrument '" + inst + "' no results were saved to the backup server.");
                };

                worker.RunWorkerAsync(); ;
            }
        }

        private void OnNetworkListResults(object sender, RoutedEventArgs e)
        {
            // Requires a selected model row. Reads up to the chosen number of results for that
            // model's code from the Results.sqliteDB already in the Import folder.
            if (Netdg3.SelectedIndex < 0) return;
            List<string[]> results = new List<string[]>();

            String path = @"%UserProfile%\Alligator\Import\";
            string pathim = Environment.ExpandEnvironmentVariables(path);
            String pathtemp = @"%UserProfile%\Alligator\temp\";
            pathtemp = Environment.ExpandEnvironmentVariables(pathtemp);


            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Reading results from server ...";

            // The code and the count are read from controls before the worker starts, because WPF
            // controls cannot be accessed from the worker thread.
            String code = (Netdg3.SelectedItem as string[])[1];
            int number = (int)myNetDLNumber.Value.Value;


            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (o, args) =>
            {
                // If no Results.sqliteDB has been fetched, results stays empty and the grid gets
                // its fixed columns but no rows.
                if (File.Exists(pathim + "Results.sqliteDB"))
                    results = ListResultsDB(pathim + "Results.sqliteDB", code, number);
            };

            worker.ProgressChanged += (o, args) =>
            {
            };

            worker.RunWorkerCompleted += (o, args) =>
            {
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;

                Netdg4.AutoGenerateColumns = false;
                // The grid width follows the window width, leaving 280 units for the left-hand
                // panel.
                Netdg4.Width = this.Width - 280;
                Netdg4.ItemsSource = null;
                for (int i = Netdg4.Columns.Count; i > 0; i--) Netdg4.Columns.RemoveAt(i - 1);

                Netdg4.Columns.Add(AddDataGridTextColumn("Name", 120, true, "[0]", -1));
                Netdg4.Columns.Add(AddDataGridTextColumn("Description", 120, true, "[1]", -1));
                Netdg4.Columns.Add(AddDataGridTextColumn("Model file", 180, true, "[2]", -1));
                Netdg4.Columns.Add(AddDataGridTextColumn("Date", 130, true, "[3]", -1));
                Netdg4.FrozenColumnCount = 1;
                // The first row is a header. Columns from index 4 on are named after its entries;
                // a header of six entries, for example, adds two columns bound to [4] and [5]. The
                // header row is removed before the rows are bound.
                if (results.Count > 0)
                {
                    for (int i = 4; i < results[0].Length; i++) Netdg4.Columns.Add(AddDataGridTextColumn(results[0][i], 80, true, "["+i+"]", 0));
                    results.Remove(results[0]);
                    Netdg4.ItemsSource = results;
                }

            };

            worker.RunWorkerAsync(); ;
        }
        /// <summary>
        /// Imports the spectra of the selected model from the instrument's last listed backup
        /// subfolder into the current project, asking the user for a name, description and group.
        /// </summary>
        private void OnNetworkDLSpectra(object sender, RoutedEventArgs e)
        {
            if (Netdg3.SelectedIndex < 0) { OnInformation("First select a model."); return; }
            ObservableCollection<Project> projects = new ObservableCollection<Project>();

            if (myInstruments2.SelectedValue == null) return;
            String it = myInstruments2.SelectedValue.ToString();
            string folder = "";

            // Uses the same folder mapping as OnLoadModels: the first client whose dotless Code or
            // Code1 appears in brackets wins, and otherwise the entry text is used.
            bool cont = false;
            for (int i = 0; i < clients.Count; i++)
            {
                if (it.Contains("(" + clients.ElementAt(i).Code.Replace(".", "") + ")"))
                {
                    folder = clients.ElementAt(i).Code.Replace(".", "");
                    cont = true;
                    break;
                }
                if (it.ToString().Contains("(" + clients.ElementAt(i).Code1 + ")"))
                {
                    folder = clients.ElementAt(i).Code.Replace(".", "");
                    cont = true;
                    break;
                }
            }

            if (!cont) folder = it;

            List<string[]> files = OnNetworkRead("backup/" + folder);
            // Stops with a message when the instrument folder has no backup entries.
            if (files.Count == 0) { OnInformation("No spectra found for the selected product."); return; }
            folder += "/" + files[files.Count - 1][0];

            // The selected row is captured on the UI thread because the worker reads its code and
            // the completion handler reads its name.
            string[] selmodel = (Netdg3.SelectedItem as string[]);

            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Reading spectra from server ...";

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += (o, args) =>
            {
                String path = @"%UserProfile%\Alligator\Import\";
                string pathim = Environment.ExpandEnvironmentVariables(path);

                // A Spectra.sqliteDB already in Import is reused without contacting the server.
                // Otherwise the backup files are fetched and the database is opened only if one of
                // them is named Spectra.sqliteDB.
                if (File.Exists(pathim + "Spectra.sqliteDB"))
                {
                    OpenDB(pathim + "Spectra.sqliteDB", projects, selmodel[1]);
                }
                else
                {
                    List<string> backupFiles = OnNetworkReadFiles("backup/" + folder, true, false, false);
                    foreach (string r in backupFiles)
                    {
                        if (r == "Spectra.sqliteDB")
                        {
                            OpenDB(pathim + "Spectra.sqliteDB", projects, selmodel[1]);
                        }
                    }
                }
            };

            worker.ProgressChanged += (o, args) =>
            {
            };

            worker.RunWorkerCompleted += (o, args) =>
            {
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;

                bool succ = false;
                // Only the first project loaded from the database is searched. A series matches
                // when its name without "PC " equals the model code, so both "PC 17" and "17"
                // match code 17.
                for (int i = 0; projects.Count > 0 && i < projects[0].series.Count; i++)
                {
                    Serie set = projects[0].series[i];
                    if (set.Name.Replace("PC ", "") == selmodel[1])
                    {
                        // The matched series takes the model's name, which becomes the default in
                        // the dialog.
                        set.Name = selmodel[0];

                        Question ask = new Question();
                        ask.Title = "Enter information";
                        ask.SkipLbL.Content = "Name for sample set:";
                        ask.mySkip.Visibility = Visibility.Hidden;
                        ask.myName.Visibility = Visibility.Visible;
                        ask.myName.Text = set.Name;
                        ask.myName.Focus();
                        ask.StartLbL.Content = "Description:";
                        ask.myStart.Visibility = Visibility.Hidden;
                        ask.myID.Visibility = Visibility.Visible;
                        ask.myID.Text = set.Description;
                        ask.GroupLbL.Content = "Group:";
                        ask.myGroup.Visibility = Visibility.Hidden;
                        ask.GroupLbL.Visibility = Visibility.Visible;
                        ask.myGroup.Text = set.Group;
                        ask.myGroups.Visibility = Visibility.Visible;

                        // The group choices are an empty entry plus each distinct trimmed group of
                        // the window's series. The HashSet drops duplicates, and index 0
                        // preselects the empty entry.
                        HashSet<string> clist = new HashSet<string>();
                        clist.Add("");
                        for (int j = 0; j < series.Count; j++)
                        {
                            if (series.ElementAt(j).Group != null) clist.Add(series.ElementAt(j).Group.Trim());
                        }
                        ask.myGroups.ItemsSource = clist;
                        ask.myGroups.SelectedIndex = 0;

                        ask.ListLbL.Visibility = Visibility.Visible;
                        ask.ListLbL.Content = "Sample sets in project:";
                        ask.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        ask.myListSC.Visibility = Visibility.Visible;
                        ask.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        // Collapses rows r03 and r05 and widens the dialog so the list of existing
                        // sample set names fits beside the inputs.
                        ask.r03.Height = new GridLength(0);
                        ask.r05.Height = new GridLength(0);
                        ask.c0.Width = new GridLength(150);
                        ask.Width = 410;
                        ask.checkname = true;
                        // The names of the sample sets already in the project are listed in the
                        // dialog next to the name field.
                        for (int j = 0; j < project.series.Count; j++)
                        {
                            ask.myList.Children.Add(new TextBox()
                            {
                                Text = project.series.ElementAt(j).Name,
                                BorderThickness = new Thickness(0)
                            });
                        }
                        // If the dialog is cancelled, the set keeps its default name, description
                        // and group. It is added to the project in either case.
                        if (ask.ShowDialog() == true)
                        {
                            set.Name = ask.name;
                            set.Description = ask.id;
                            set.Group = ask.myGroups.Text;
                        }
                        project.series.Add(set);

                        // Each imported set is recorded in the history.
                        Message m1 = new Message("", "", set.Name, "imported a sample set " + set.Name + " from SqliteDB database ", key[0] + "." + key[1], Environment.UserName);
                        history.Add(m1);
                        succ = true;
                    }
                }
                // The project is read again only if at least one series matched. Otherwise the
                // user is told that no spectra were found.
                if (succ) OnProjectRead();
                else OnInformation ("No spectra found for the selected product.");
            };

            worker.RunWorkerAsync(); ;
        }

        /// <summary>
        /// Works like OnNetworkAnalyse but adds an "all" entry to the list and shows only the
        /// diagnostics panel, sized to the window height minus 200.
        /// </summary>
        private void OnNetworkDiag(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myNetworkingGridMonitor.Visibility = Visibility.Visible;
            myProjectDataLeft.Visibility = Visibility.Visible;
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Reading NET Service network ...";

            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            List<string> liste = new List<string>();
            worker.DoWork += (o, args1) =>
            {
                Console.WriteLine(System.DateTime.Now.ToLongTimeString());
                List<string[]> files = OnNetworkRead("backup");
                foreach (string[] r in files)
                {
                    liste.Add(r[0]);
                }
                liste.Add("all");
            };

            worker.ProgressChanged += (o, args1) =>
            {
            };

            worker.RunWorkerCompleted += (o, args1) =>
            {
                myInstruments2.ItemsSource = liste;

                SPNetdg3.Visibility = Visibility.Hidden;
                SPNetdg3.Height = 0;
                SPNetdg3a.Visibility = Visibility.Hidden;
                SPNetdg3a.Height = 0;
                SPNetdg31.Visibility = Visibility.Visible;
                SPNetdg31.Height = this.ActualHeight - 200;
                SPNetdg4.Visibility = Visibility.Hidden;
                SPNetdg4.Height = 0;

                myUrlb.Text = dlpath;
                myUrlb2.Text = dlpath;

                Console.WriteLine(System.DateTime.Now.ToLongTimeString());
                WaitGrid.Visibility = Visibility.Hidden;
                if (errormessage.Length > 0) OnError(errormessage);
                else if (infomessage.Length > 0) OnInformation(infomessage);
            };

            worker.RunWorkerAsync(); ;
        }

        /// <summary>
        /// Reloads whichever view is visible, the model grid or the diagnostics panel. If neither
        /// is visible, nothing happens.
        /// </summary>
        private void OnReLoad(object sender, RoutedEventArgs e)
        {
            if (SPNetdg3.Visibility == Visibility.Visible) OnLoadModels();
            else if (SPNetdg31.Visibility == Visibility.Visible) OnLoadDiags();
        }

        /// <summary>
        /// Maps the selection to a folder exactly as OnLoadModels does. An entry such as "all" that
        /// matches no client is passed on as it stands. With nothing selected, nothing happens.
        /// </summary>
        private void OnLoadDiags()
        {
            if (myInstruments2.SelectedValue != null)
            {
                for (int i = 0; i < clients.Count; i++)
                {
                    if (myInstruments2.SelectedValue.ToString().Contains("(" + clients.ElementAt(i).Code.Replace(".", "") + ")"))
                    {
                        OnFindDiags(clients.ElementAt(i).Code.Replace(".", ""));
                        return;
                    }

                    if (myInstruments2.SelectedValue.ToString().Contains("(" + clients.ElementAt(i).Code1 + ")"))
                    {
                        OnFindDiags(clients.ElementAt(i).Code.Replace(".", ""));
                        return;
                    }
                }
                OnFindDiags(myInstruments2.SelectedValue.ToString());
            }
        }
    }
}
