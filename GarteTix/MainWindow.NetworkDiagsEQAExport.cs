/*
 * Lists diagnostic records from network backup folders into grids and packages an EQA calibration
 * into a zipped export file. The folder search either handles one folder or walks every instrument
 * entry. In that mode the walk runs on a background worker that hands each entry to the UI thread
 * and then blocks until the shared wait flag is cleared. Each folder read starts a second worker
 * that loads the diagnostics database, and it clears wait when done. The export path builds a
 * config text from a dialog, adds an optional STD transfer file, copies the EQA and PCA files, and
 * zips the temp folder.
 */
using Alligator;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The value "all" walks every instrument entry and collects the results into products100.
        /// Any other value reads that one folder and shows its records directly.
        /// </summary>
        private void OnFindDiags(string folder)
        {
            // The shared wait flag paces the outer worker against the per-folder workers that
            // clear it.
            wait = true;
            if (folder == "all")
            {
                Netdg31.AutoGenerateColumns = false;
                products100 = new List<string[]>();

                this.WaitGrid.Visibility = Visibility.Visible;
                this.giftext.Text = "Reading from network server ...";

                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                List<string> instrumentEntries = new List<string>();
                // The "as" cast yields null if the list's ItemsSource is not a List<string>.
                instrumentEntries = myInstruments2.ItemsSource as List<string>;
                var clientFolder = "";
                bw.DoWork += (o, args) => {
                    // The loop stops at Count - 1, so the last entry in the instrument list is
                    // never read.
                    for (int a = 0; a < instrumentEntries.Count - 1; a++)
                    {
                        clientFolder = "";
                        for (int b = 0; b < clients.Count; b++)
                        {
                            // Entries carry the client code in parentheses. For example, Code
                            // "A.12" matches "(A12)". Either match stores the dot-stripped Code as
                            // the folder name.
                            if (instrumentEntries[a].Contains("(" + clients.ElementAt(b).Code.Replace(".", "") + ")"))
                            {
                                clientFolder = clients.ElementAt(b).Code.Replace(".", "");
                                break;
                            }
                            else if (instrumentEntries[a].Contains("(" + clients.ElementAt(b).Code1 + ")"))
                            {
                                clientFolder = clients.ElementAt(b).Code.Replace(".", "");
                                break;
                            }
                        }
                        // Reporting progress hands index a to the UI thread, then the loop sleeps
                        // until the folder read clears wait. This keeps one folder read running at
                        // a time.
                        wait = true;
                        bw.ReportProgress(a);
                        while (wait)
                            Thread.Sleep(200);
                    }
                };

                // This runs on the UI thread, so the grid update and the new worker start there.
                // An empty clientFolder means no client matched, and the raw list text is used as the
                // folder.
                bw.ProgressChanged += (o, args) => {
                    int a = args.ProgressPercentage;
                    if (clientFolder == "")
                        OnFindDiags(instrumentEntries[a], 1);
                    else
                        OnFindDiags(clientFolder, 1);
                };

                // Completion runs only after the last entry's handshake, so the wait overlay stays
                // until then.
                bw.RunWorkerCompleted += (o, args) => {
                    this.WaitGrid.Visibility = Visibility.Hidden;
                };
                bw.RunWorkerAsync();
            }
            else
                OnFindDiags(folder, 2000);
        }

        /// <summary>
        /// Count 1 means one folder within an "all" walk, which appends to products100. Any other
        /// count replaces the grid contents.
        /// </summary>
        private void OnFindDiags(string folder, int count)
        {
            List<string[]> diags;

            List<string[]> diags1 = OnNetworkRead("backup/" + folder);
            // An empty listing clears wait at once, so the outer loop moves to the next entry
            // instead of hanging.
            if (diags1.Count == 0)
            {
                wait = false;
                return;
            }

            // The first column of the last listed row becomes a subfolder. For example,
            // "backup/A12" with last row "x" reads "backup/A12/x".
            folder = folder + "/" + diags1[diags1.Count - 1][0];

            diags = new List<string[]>();

            if (count > 1)
            {
                Netdg4.ItemsSource = null;

                this.WaitGrid.Visibility = Visibility.Visible;
                this.giftext.Text = "Reading from network server ...";
            }
            wait = true;
            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += (o, args) => {

                string myExportFolder = "%UserProfile%\\Alligator\\Import\\";
                string fullPathE = Environment.ExpandEnvironmentVariables(myExportFolder);

                string tempPath = "%UserProfile%\\Alligator\\temp\\";
                tempPath = Environment.ExpandEnvironmentVariables(tempPath);

                // The Import folder is emptied first, so OpenDiagDB reads the database fetched for
                // this folder.
                string[] files = Directory.GetFiles(fullPathE);
                for (int a = 0; a < files.Length; a++)
                    File.Delete(files[a]);

                var fi = OnNetworkReadFiles("backup/" + folder, false, false, true);
                foreach (var ffi in fi)
                {
                    // Only a returned name exactly equal to "Diagnostics.sqliteDB" loads records.
                    // Otherwise diags stays empty.
                    if (ffi == "Diagnostics.sqliteDB")
                    {
                        diags = OpenDiagDB(fullPathE + ffi, count, true);
                    }
                }


                // In an "all" walk wait is cleared here, on the worker, before RunWorkerCompleted
                // appends the records.
                if (count == 1)
                    wait = false;
            };

            bw.ProgressChanged += (o, args) => {
            };

            bw.RunWorkerCompleted += (o, args) => {
                if (count == 1)
                {
                    if (args.Error != null)
                        wait = false;
                    if (diags.Count > 0)
                    {
                        for (int a = 0; a < diags.Count; a++)
                            products100.Add(diags[a]);

                    }
                    // Setting ItemsSource to null first makes the grid rebind the same, now
                    // larger, list.
                    Netdg31.ItemsSource = null;
                    Netdg31.ItemsSource = products100;
                }
                else
                {
                    wait = false;
                    this.WaitGrid.Visibility = Visibility.Hidden;
                    Netdg31.AutoGenerateColumns = false;
                    Netdg31.ItemsSource = diags;
                }
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Builds an export package from a user-chosen EQA file. A CAL file stops with a warning.
        /// </summary>
        private void OnNetworkEQA(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();
            openFileDlg.Filter = "ISI EQA Files|*.eqa|GRAMS CAL Files| *.cal";
            openFileDlg.RestoreDirectory = false;
            openFileDlg.CheckFileExists = true;

            Nullable<bool> result = openFileDlg.ShowDialog();

            if (result != true)
                return;

            string filename = openFileDlg.FileName;

            // The PCA file must sit beside the EQA file with the same name. Its path comes from
            // the lower-cased EQA path.
            if (filename.ToLower().EndsWith(".eqa") && !File.Exists(filename.ToLower().Replace(".eqa", ".pca")))
            {
                DialogManager.ShowMessageAsync(this, "Error", "A PCA file with identical filename to EQA file is required to create an EXPORT file.\n\nOperation stopped.");
                return;
            }

            if (filename.ToLower().EndsWith(".cal"))
            {
                DialogManager.ShowMessageAsync(this, "Warning", "GRAMS file support is still missing.");
                return;
            }
            PredictionOld p1 = new PredictionOld();
            if (filename.ToLower().EndsWith(".eqa"))
                p1.readEQA(filename);

            List<string> eqas = new List<string>();
            // Index 0 is always the "no transfer" choice. Matching transfer models follow, then
            // matching STD files, and the later index arithmetic relies on this order.
            eqas.Add("don't use any transfer model");

            List<TModel> transfers = new List<TModel>();
            List<string> transfern = new List<string>();
            for (int a = 0; a < tmodels.Count; a++)
            {
                if (filename.ToLower().EndsWith(".eqa"))
                {
                    // Only transfer models whose Mn equals the EQA's mn are offered.
                    if (tmodels.ElementAt(a).Mn == p1.mn)
                    {
                        eqas.Add(tmodels.ElementAt(a).Name + ": " + tmodels.ElementAt(a).Sn + " => " + tmodels.ElementAt(a).Mn);
                        transfers.Add(tmodels.ElementAt(a));
                    }
                }
            }
            try
            {
                // Scans the EQA file's own folder for STD files. Backslashes are normalized only
                // to find the last separator.
                string[] stds = Directory.GetFiles(filename.Substring(0, filename.Replace("\\", "/").LastIndexOf("/") + 1), "*.std");
                for (int a = 0; a < stds.Length; a++)
                {
                    p1.readSTD(stds[a]);
                    // Each readSTD call overwrites p1.sns and p1.mns, so the test checks the file
                    // just read.
                    if (p1.mns == p1.mn)
                    {
                        eqas.Add(stds[a].Substring(stds[a].Replace("\\", "/").LastIndexOf("/") + 1) + ": " + p1.sns + " => " + p1.mns);
                        transfern.Add(stds[a]);
                    }
                }
            }
            catch (Exception fd)
            {
                // A failed folder scan is logged, and the dialog still opens with any choices
                // gathered so far.
                string message = fd.Message + "\n\n" + fd.StackTrace.ToString();
                WriteErrorLog(message);
            }


            Question w = new Question();
            w.Title = "Enter details for product configuration";
            w.myName.Text = "";
            w.myID.Text = "";
            w.stdmodels.ItemsSource = eqas;
            w.stdmodels.SelectedIndex = 0;
            w.OnExport();
            // The default name is the file name without extension. For "C:\data\wheat.eqa",
            // Substring(8, 13 - 7 - 1) gives "wheat".
            w.myName.Text = filename.Substring(filename.LastIndexOf("\\") + 1, filename.LastIndexOf(".") - filename.LastIndexOf("\\") - 1);
            if (w.ShowDialog().GetValueOrDefault())
            {

                string myExportFolder = "%UserProfile%\\Alligator\\Export\\";
                string fullPathE = Environment.ExpandEnvironmentVariables(myExportFolder);
                if (!Directory.Exists(fullPathE))
                    Directory.CreateDirectory(fullPathE);

                myExportFolder = "%UserProfile%\\Alligator\\temp\\";
                myExportFolder = Environment.ExpandEnvironmentVariables(myExportFolder);
                // The temp folder is deleted with its contents and recreated empty, so no older
                // STD or config file is left in it.
                if (Directory.Exists(myExportFolder))
                    Directory.Delete(myExportFolder, true);

                if (!Directory.Exists(myExportFolder))
                    Directory.CreateDirectory(myExportFolder);
                // k maps the selection back to its source list. For example, with 2 models and 1
                // STD file, index 3 gives k = 2. That is not below 2, so transfern[0] is used.
                int k = w.stdmodels.SelectedIndex - 1;
                string std = "";

                string output = "";
                output = output + "Name = " + w.myName.Text + "\n";
                output = output + "ProductCode = " + w.myID.Text + "\n";
                output = output + "Created = " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\n";
                output = output + "Filename = " + openFileDlg.FileName.Substring(openFileDlg.FileName.LastIndexOf("\\") + 1) + "\n";
                output = output + "Pathname = " + openFileDlg.FileName.Substring(0, openFileDlg.FileName.LastIndexOf("\\") + 1) + "\n";

                if (k > -1)
                {
                    if (k < transfers.Count)
                    {
                        // The new STD file takes the EQA file name in lower case with ".std".
                        std = openFileDlg.FileName.Substring(openFileDlg.FileName.LastIndexOf("\\") + 1).ToLower().Replace(".eqa", ".std");

                        TModel temp = transfers.ElementAt(k);
                        Spectra newspec = new Spectra();
                        newspec.sw = temp.Sw; newspec.ew = temp.Ew; newspec.nw = temp.Nw; newspec.nw1 = temp.Dc; newspec.fileid = temp.Name; newspec.sn = temp.Sn; newspec.mn = temp.Mn;
                        // Row 0 holds the bias per point and row 1 the slope. Row 2 holds the
                        // point index.
                        newspec.std = new float[3, newspec.nw];
                        for (int a = 0; a < newspec.nw; a++)
                            newspec.std[0, a] = (float)temp.Bias[a];
                        for (int a = 0; a < newspec.nw; a++)
                            newspec.std[1, a] = (float)temp.Slope[a];
                        for (int a = 0; a < newspec.nw; a++)
                            newspec.std[2, a] = a;
                        // When Dc (nw1) is positive, row 2 restarts at 0 from nw1. For example, nw
                        // 5 and nw1 2 give 0,1,0,1,2.
                        if (newspec.nw1 > 0)
                        {
                            for (int a = 0; a < newspec.nw1; a++)
                                newspec.std[2, a] = a;
                            for (int a = newspec.nw1; a < newspec.nw; a++)
                                newspec.std[2, a] = a - newspec.nw1;
                        }
                        newspec.writeSTD(myExportFolder + std);
                    }
                    else
                    {
                        // Subtracting transfers.Count turns k into an index into the STD file
                        // list. The chosen file is copied under its own name.
                        std = transfern.ElementAt(k - transfers.Count);
                        std = std.Substring(std.Replace("\\", "/").LastIndexOf("/") + 1);
                        File.Copy(transfern.ElementAt(k - transfers.Count), myExportFolder + std);
                    }
                    output = output + "STDname = " + std + "\n";
                }
                else
                    output += "STDname =   \n";

                output = output + "CC = " + w.cc.ToString() + "\n";

                output = output + "IntSc = " + w.IntScan.IsChecked.ToString() + "\n";
                output = output + "RMS = " + w.RMS.IsChecked.ToString() + "\n";
                output = output + "Limits = " + w.myLimit.Value.ToString() + "\n";

                // ForceLC stores the selected index plus one, so the first choice is written as 1.
                output = output + "ForceLC = " + (w.ForceCup.SelectedIndex + 1).ToString() + "\n";
                output = output + "RS = " + w.myRS.Value.ToString() + "\n";
                output = output + "SS = " + w.mySS.Value.ToString() + "\n";

                output = output + "PSO = " + w.PSO.ToString() + "\n";
                output = output + "PSOText = " + w.myText.Text + "\n";
                output = output + "PSOFolder = " + w.myFolder.Text + "\n";
                output = output + "PSSN = " + w.PSSN.ToString() + "\n";
                output = output + "PSSNText = " + w.mySNText.Text + "\n";
                output = output + "PSSNInc = " + ((int)w.myPSSNInc.Value).ToString() + "\n";

                if (filename.ToLower().EndsWith(".eqa"))
                {
                    // One semicolon-separated Constituent line is written per EQA constituent.
                    // Each line is numbered from 1 and uses fixed values elsewhere.
                    for (int a = 0; a < p1.nc; a++)
                    {
                        string outcon = "Constituent = " + p1.nameeqa[a];
                        outcon = outcon + ";" + 0.0.ToString(); outcon = outcon + ";" + 1.0.ToString();
                        outcon = outcon + ";" + p1.nameeqa[a]; outcon = outcon + ";"; outcon = outcon + ";True";
                        outcon = outcon + ";" + 3.ToString();
                        outcon = outcon + ";" + (1 + a).ToString(); outcon = outcon + ";" + 0.0.ToString(); outcon = outcon + ";" + 0.0.ToString(); outcon = outcon + ";" + 0.0.ToString(); outcon = outcon + ";" + 1000.0.ToString() + "\n";
                        output = output + outcon;
                    }
                }

                // The config is written into the freshly emptied temp folder as "Model
                // <name>.config".
                StreamWriter sw = new StreamWriter(myExportFolder + "Model " + w.myName.Text + ".config");
                sw.WriteLine(output);
                sw.Close();

                // The EQA and PCA files are copied into pathtemp, whose contents are then zipped.
                // File.Copy throws if a file of that name is already there.
                File.Copy(filename, pathtemp + "/" + filename.Substring(filename.LastIndexOf("\\") + 1));
                File.Copy(filename.ToLower().Replace(".eqa", ".pca"), pathtemp + "/" + filename.ToLower().Replace(".eqa", ".pca").Substring(filename.ToLower().Replace(".eqa", ".pca").LastIndexOf("\\") + 1));

                DateTime mydt = DateTime.Now;
                // The archive name holds a second-resolution timestamp. The same mydt is reused in
                // the success message so both names match.
                ZipFile.CreateFromDirectory(pathtemp, pathexport + "Model " + w.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", mydt) + ".export");

                // Only top-level files in pathtemp are deleted after zipping. Subfolders stay.
                string[] files = Directory.GetFiles(pathtemp);
                for (int a = 0; a < files.Length; a++)
                    File.Delete(files[a]);

                DialogManager.ShowMessageAsync(this, "Information", "Export file:  'Model " + w.myName.Text + "-" + string.Format("{0:yyyyMMdd-HHmmss}", mydt) + ".export'  created successfully!");
            }
        }
    }
}
