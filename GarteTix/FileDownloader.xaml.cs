/*
 * Runs a self-update from a web directory listing: Start reads local revision notes, downloads the
 * listing at source, extracts each link into files (going one folder level down) and builds one
 * grid row per file. Start must run before the Download button, because OnDownload reads files,
 * which stays null until then. OnDownload clears the temp folder and starts a first
 * BackgroundWorker that downloads every file into %UserProfile%\Alligator\temp. When that worker
 * completes, a second worker installs each file: it runs the MSI installer, unpacks Alligator
 * zips, or copies the file over the program folder. Download progress fills the bar from 0 to 50
 * percent and installation fills the rest.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for FileDownloader.xaml
    /// </summary>
    public partial class FileDownloader : MetroWindow
    {
        #region vars
        /// <summary>
        /// Set to false when the user cancels and again when the update has finished, just before
        /// the window closes.
        /// </summary>
        public bool running = true;

        /// <summary>
        /// Base URL of the directory listing; each file URL is built as source + "/" + relative
        /// path.
        /// </summary>
        public string source;

        /// <summary>
        /// Relative paths taken from the listing; slots 0 to filecount-1 are the files to process,
        /// and later slots may be null or hold leftover link text.
        /// </summary>
        string[] files = null;
        /// <summary>
        /// Number of valid entries in files, and the number of grid rows Start creates.
        /// </summary>
        int filecount = 0;
        /// <summary>
        /// Counts download reports so each "Done" marker goes into the next row in order.
        /// </summary>
        int fileno = 0;
        #endregion
        /// <summary>
        /// Both version strings are only used in the window title, so set them before calling
        /// Start.
        /// </summary>
        public string thisverison = "";
        public string thatversion = "";
        
        /// <summary>
        /// Shows the source URL in the log box and resets the progress bar to 0 on a 0 to 100
        /// scale.
        /// </summary>
        public FileDownloader(string url)
        {
            InitializeComponent();
            tb.AppendText("Downloading files from: " + url + "\r\n");
            source = url;
            pb.Maximum = 100;
            pb.Minimum = 0;
            pb.Value = 0;
            pb.IsEnabled = true;
        }


        #region Start
        public bool Start()
        {
            this.Title = " Auto update from version " + thisverison + " to " + thatversion;
            string sp = "";
            try
            {
                // Clears the notes document first, so calling Start again shows the current notes
                // only once.
                fld1.Blocks.Clear();

                Section section = new Section();
                Paragraph paragraph = new Paragraph();

                // Release notes are read from the user's Alligator folder and shown as a single
                // run of text.
                sp = @"%UserProfile%\Alligator\Revision.txt";
                sp = Environment.ExpandEnvironmentVariables(sp);
                string revisionText = File.ReadAllText(sp);
                // Shortens triple tabs to double tabs, which narrows the indentation in the
                // displayed notes.
                revisionText = revisionText.Replace("\t\t\t", "\t\t");

                paragraph.Inlines.Add(new Run(revisionText));
                section.Blocks.Add(paragraph);
                fld1.Blocks.Add(section);
            }
            catch (Exception ex1)
            {
                // A missing or unreadable notes file only shows a message; the update still goes
                // ahead.
                MessageBox.Show(ex1.Message);
            }

            // The listing page is saved to disk and then read back as text.
            sp = @"%UserProfile%\Alligator\temp.html";
            sp = Environment.ExpandEnvironmentVariables(sp);
            using (WebClient client = new WebClient())
            {
                Uri u = new Uri(source);
                client.DownloadFile(u, sp);

            }
            
            string pageHtml = File.ReadAllText(sp);
            // Puts each anchor tag on its own line, so a line that starts with "<a " holds exactly
            // one link to parse.
            string[] pageLines = pageHtml.Replace("<a ", "\n<a ").Replace("/a>", "/a>\n").Split('\n');
            pageHtml = "";
            // The line count is an upper bound on the number of links on this page, so files
            // cannot overflow before any subfolder is added.
            files = new string[pageLines.Length];
            filecount = 0;
            for (int x = 0; x < pageLines.Length; x++)
            {
                if (pageLines[x].StartsWith("<a "))
                {
                    // Takes the text between href=" and the quote before ">". For <a
                    // href="a.dll">, href= is at 3, the start is 9, ">" is at 15, and the length
                    // is 15-3-7=5, which gives "a.dll".
                    files[filecount] = pageLines[x].Substring(pageLines[x].IndexOf("href=") + 6, pageLines[x].IndexOf(">", pageLines[x].IndexOf("href=") + 5) - pageLines[x].IndexOf("href=") - 7);
                    // Links starting with "?" or "/" are skipped without advancing filecount, so
                    // the next link overwrites their slot.
                    if (files[filecount].StartsWith("?"))
                    {
                    }
                    else if (files[filecount].StartsWith("/"))
                    {
                    }
                    else if (files[filecount].EndsWith("/"))
                    {
                        // A link ending in "/" is treated as a subfolder: its own listing is
                        // fetched and its files are added with the folder name as a prefix.
                        string subFolder = files[filecount];
                        using (WebClient client = new WebClient())
                        {
                            Uri u = new Uri(source + "/" + files[filecount]);
                            // This sub-listing goes to temp.html in the current working directory,
                            // not the Alligator folder.
                            client.DownloadFile(u, "temp.html");
                        }
                        pageHtml = File.ReadAllText("temp.html");
                        string[] subPageLines = pageHtml.Replace("<a ", "\n<a ").Replace("/a>", "/a>\n").Split('\n');

                        // Grows files by the sub-page line count so all child links fit; files2
                        // only gives each child link a scratch slot.
                        Array.Resize(ref files, files.Length + subPageLines.Length);
                        string[] files2 = new string[subPageLines.Length];
                        var filecounter = 0;

                        for (int y = 0; y < subPageLines.Length; y++)
                        {
                            if (subPageLines[y].StartsWith("<a "))
                            {
                                files2[filecounter] = subPageLines[y].Substring(subPageLines[y].IndexOf("href=") + 6, subPageLines[y].IndexOf(">", subPageLines[y].IndexOf("href=") + 5) - subPageLines[y].IndexOf("href=") - 7);
                                if (files2[filecounter].StartsWith("?"))
                                {
                                }
                                else if (files2[filecounter].StartsWith("/"))
                                {
                                }
                                else if (files2[filecounter].EndsWith("/"))
                                {
                                }
                                else
                                {
                                    // The child path (for example "sub/x.dll") takes the folder's
                                    // own slot first, so the folder name is not counted as a file.
                                    // Nested folders inside the subfolder are skipped.
                                    files[filecount] = subFolder + files2[filecounter];
                                    filecount++;
                                    filecounter++;
                                }
                            }
                        }
                    }

                    else
                        filecount++;
                }
            }

            // From here on only the first filecount entries are shown and installed.
            tb.AppendText(filecount.ToString() + " files to download\r\n");
            sp = @"%UserProfile%\Alligator\temp/";
            sp = Environment.ExpandEnvironmentVariables(sp);
            // The download target is created here so OnDownload can list and empty it later.
            if (!Directory.Exists(sp)) Directory.CreateDirectory(sp);

            //update the grid
            for (int i = 0; i < filecount; i++)
            {
                // Each file gets an 18-pixel row, placed as the last row so far.
                var row = new RowDefinition();
                row.Height = new System.Windows.GridLength(18);
                dg.RowDefinitions.Add(row);

                TextBox numberCell = new TextBox();
                numberCell.AppendText((i + 1).ToString());
                numberCell.BorderThickness = new System.Windows.Thickness(0.0);
                // Column layout: 0 is the number, 1 is the download status, 2 is the install
                // status, and 3 is the file name with %20 shown as spaces.
                Grid.SetColumn(numberCell, 0);
                Grid.SetRow(numberCell, dg.RowDefinitions.Count - 1);
                dg.Children.Add(numberCell);

                TextBox nameCell = new TextBox();
                nameCell.AppendText(files[i].Replace("%20", " "));
                nameCell.BorderThickness = new System.Windows.Thickness(0.0);
                Grid.SetColumn(nameCell, 3);
                Grid.SetRow(nameCell, dg.RowDefinitions.Count - 1);

                dg.Children.Add(nameCell);

                TextBox downloadCell = new TextBox();
                downloadCell.AppendText("");
                downloadCell.BorderThickness = new System.Windows.Thickness(0.0);
                // Status cells start pink; the progress handlers later place green "Done" boxes on
                // top of them.
                downloadCell.Background = System.Windows.Media.Brushes.LightPink;
                Grid.SetColumn(downloadCell, 1);
                Grid.SetRow(downloadCell, dg.RowDefinitions.Count - 1);
                dg.Children.Add(downloadCell);

                TextBox installCell = new TextBox();
                installCell.AppendText("");
                installCell.BorderThickness = new System.Windows.Thickness(0.0);
                installCell.Background = System.Windows.Media.Brushes.LightPink;
                Grid.SetColumn(installCell, 2);
                Grid.SetRow(installCell, dg.RowDefinitions.Count - 1);
                dg.Children.Add(installCell);


            }

            // Reaching this line means the listing was parsed; the download itself only starts
            // from the Download button.
            return true; //start succeeded
        }
        #endregion

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // The flag is cleared before closing the window.
            running = false;
            Close();
        }

        //clear the temporary download directory, then start downloading
        private void OnDownload(object sender, RoutedEventArgs e)
        { 
            // Deletes every file and subfolder left from an earlier run, so only this run's
            // downloads are installed.
            string sp = @"%UserProfile%\Alligator\temp/";
            sp = Environment.ExpandEnvironmentVariables(sp);
            string[] fs = Directory.GetFiles(sp);
            for (int i = 0; i < fs.Length; i++)
            {
                File.Delete(fs[i]);
            }

            string[] ds = Directory.GetDirectories(sp);
            for (int i = 0; i < ds.Length; i++)
            {
                Directory.Delete(ds[i], true);                
            }
            // The button is disabled so a second click cannot start another worker on the same
            // files array.
            Dl.IsEnabled = false;
            Dl.Content = "Wait";

            // Downloads run off the UI thread; progress and completion are raised back on the UI
            // thread, where the grid is updated.
            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += worker_DoWork;
            worker.ProgressChanged += worker_ProgressChanged;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.RunWorkerAsync(files.Length);
        }


        //download all the files
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string sp = @"%UserProfile%\Alligator\temp/";
            sp = Environment.ExpandEnvironmentVariables(sp);


            // Goes through the whole array, not just filecount entries, and skips null or empty
            // slots.
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] != null && files[i].Length > 0)
                {
                    using (WebClient client = new WebClient())
                    {
                        try
                        {

                            Uri u = new Uri(source + "/" + files[i]);
                            // Only the first path segment is created, which matches the single
                            // folder level Start collects.
                            if (files[i].Contains("/") && !Directory.Exists(sp + files[i].Substring(0, files[i].IndexOf("/"))))
                                Directory.CreateDirectory(sp + files[i].Substring(0, files[i].IndexOf("/")));

                            // The file is saved under its decoded name, and files[i] is decoded
                            // too, so the install phase finds the file under the same name.
                            client.DownloadFile(u, sp + files[i].Replace("%20", " "));
                            files[i] = files[i].Replace("%20", " ");
                            (sender as BackgroundWorker).ReportProgress(i, i);

                        }
                        catch (Exception)
                        {
                            // Rethrowing ends the worker, and the error reaches
                            // worker_RunWorkerCompleted as e.Error.
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// update the progress bar during the download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int f = e.ProgressPercentage;
            TextBox t = new TextBox();
            t.AppendText(" Done");
            t.BorderThickness = new System.Windows.Thickness(0.0);
            t.Background = System.Windows.Media.Brushes.White;
            t.Foreground = System.Windows.Media.Brushes.Green;
            Grid.SetColumn(t, 1);
            // Each report stands for one finished file, so the counter, not the reported index,
            // picks the row.
            Grid.SetRow(t, fileno);
            dg.Children.Add(t);
            fileno++;
            // Download covers the first half of the bar; with filecount 4, the second report gives
            // 2*100/8 = 25.
            pb.Value = (fileno) * 100 / (2 * filecount);

        }

        //when we're done downloading, send out the programme update
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After a failed download the install phase never starts and the window stays open.
            if (e.Error != null)
            {
                MessageBox.Show("Download failed: " + e.Error.Message);
                return;
            }
            WebClientDownloadCompleted();
        }

        public void WebClientDownloadCompleted()
        {
            // Resets the bar and row counter before the install phase reuses them.
            pb.Value = 0;
            fileno = 0;
            if (files != null)
            {
                var worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += worker2_DoWork;
                worker.ProgressChanged += worker2_ProgressChanged;
                worker.RunWorkerCompleted += worker2_RunWorkerCompleted;
                worker.RunWorkerAsync(files.Length);
            }
        }


        void worker2_DoWork(object sender, DoWorkEventArgs e)
        {
            string sp = @"%UserProfile%\Alligator\temp/";
            sp = Environment.ExpandEnvironmentVariables(sp);

            // Only the counted entries are installed; a file missing from temp is skipped without
            // a progress report.
            for (int i = 0; i < filecount; i++)
            {
                if (File.Exists(sp + files[i]))
                {
                    // The installer is launched through the shell, and the worker waits for it by
                    // checking every 100 ms before going on to the next file.
                    if (File.Exists(sp + files[i]) && files[i].StartsWith("Alligator Installer.msi"))
                    {
                        //install the new programme
                        (sender as BackgroundWorker).ReportProgress(-11, -11);
                        Process p = new Process();
                        p.StartInfo = new ProcessStartInfo(sp + files[i]);
                        p.StartInfo.UseShellExecute = true;
                        try
                        {
                            p.Start();
                            while (!p.HasExited)
                                Thread.Sleep(100);
                        }
                        catch (Exception ex33)
                        {
                            // If the launch fails, the exception is caught here and the loop goes
                            // on with the next file.
                            var ccs = ex33.Message;
                        }
                    }
                    else if (File.Exists(sp + files[i]) && files[i].ToLower().EndsWith("zip") && files[i].StartsWith("Alligator"))
                    {
                        //unzip the data
                        var moved = new System.Collections.Generic.List<string>();
                        try
                        {
                            // Extraction goes into the current working directory, which is treated
                            // as the program folder.
                            string zipPath = sp + files[i];
                            string extractDir = @".";
                            string[] filesInDir = Directory.GetFiles(".");
                            foreach (string filePath in filesInDir)
                            {
                                if (File.Exists(filePath + ".bak"))
                                {
                                    File.Delete(filePath + ".bak");
                                }
                                // Every file in the working folder and its direct subfolders is
                                // renamed to .bak, replacing older backups, so the extraction does
                                // not hit existing files.
                                if (!filePath.EndsWith(".bak")) 
                                { File.Move(filePath, filePath + ".bak"); moved.Add(filePath); }
                            }
                            string[] subDirs = Directory.GetDirectories(".");
                            foreach (string subDir in subDirs)
                            {
                                filesInDir = Directory.GetFiles(subDir);
                                foreach (string filePath in filesInDir)
                                {
                                    if (File.Exists(filePath + ".bak"))
                                    {
                                        File.Delete(filePath + ".bak");
                                    }
                                    if (!filePath.EndsWith(".bak"))
                                    { File.Move(filePath, filePath + ".bak"); moved.Add(filePath); }
                                }

                            }

                            // ExtractToDirectory fails if a target file already exists, which is
                            // why the renames above come first.
                            System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, extractDir);
                        }
                        catch (Exception ex3)
                        {
                            var ss1 = ex3.Message;
                            // On failure, each renamed file is restored from its .bak, and the
                            // exception is rethrown so the completion handler reports it.
                            foreach (string m in moved)
                            {
                                if (File.Exists(m)) File.Delete(m);
                                File.Move(m + ".bak", m);
                            }
                            throw;
                        }
                    }
                    else
                    {
                        // Creates the target subfolder in the program folder; script files go to
                        // the user's Alligator folder instead.
                        if (files[i].Contains("/") && !Directory.Exists(files[i].Substring(0, files[i].IndexOf("/"))) && !files[i].StartsWith("script/"))
                            Directory.CreateDirectory(files[i].Substring(0, files[i].IndexOf("/")));

                        // An existing dll or exe is renamed to .bak and copied back. This keeps a
                        // backup, and the overwrite below then replaces the copy rather than the
                        // renamed file.
                        if ((files[i].EndsWith(".dll") || files[i].EndsWith(".exe")) && File.Exists(files[i]) && File.Exists(sp + files[i]))
                        {
                            if (File.Exists(files[i] + ".bak"))
                            {
                                File.Delete(files[i] + ".bak");
                            }
                            File.Move(files[i], files[i] + ".bak");
                            File.Copy(files[i] + ".bak", files[i]);
                        }

                        // Paths under script/ are copied into the user's Alligator folder; all
                        // other files are copied relative to the working directory, overwriting.
                        if (files[i].StartsWith("script/"))
                        {
                            string fn = @"%UserProfile%\Alligator\";
                            fn = Environment.ExpandEnvironmentVariables(fn);
                            File.Copy(sp + files[i], fn + files[i], true);
                        }
                        else
                            File.Copy(sp + files[i], files[i], true);

                        // Only this branch removes the downloaded copy; MSI and zip files stay in
                        // temp until the completion handler deletes the folder.
                        File.Delete(sp + files[i]);
                    }
                    //update the progress bar
                    (sender as BackgroundWorker).ReportProgress(i, i);
                }
            }

            //clean a bit up
            for (int i = 0; i < filecount; i++)
            {
                // Removes each emptied top-level temp subfolder; the Exists check makes repeated
                // entries from the same folder harmless.
                if (files[i].Contains("/") && Directory.Exists(sp + files[i].Substring(0, files[i].IndexOf("/"))))
                    Directory.Delete(sp + files[i].Substring(0, files[i].IndexOf("/")));
            }
        }

        /// <summary>
        /// update the progress bar during the installation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void worker2_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int f = e.ProgressPercentage;
            // Negative values such as -11 only signal that the installer has started and get no
            // grid marker.
            if (f < 0)
                return;
            TextBox t = new TextBox();
            t.AppendText(" Done");
            t.BorderThickness = new System.Windows.Thickness(0.0);
            t.Background = System.Windows.Media.Brushes.White;
            t.Foreground = System.Windows.Media.Brushes.Green;
            Grid.SetColumn(t, 2);
            Grid.SetRow(t, f);
            dg.Children.Add(t);
            // Installation fills the second half; with filecount 4 and f = 3, (4+3+1)*100/8 = 100.
            pb.Value = (filecount + f + 1) * 100 / (2 * filecount);

        }

        //when the update is installed, clean up and ask for a restart
        async void worker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On failure the temp files and the window are left as they are, so the user can see
            // the error.
            if (e.Error != null)
            {
                await DialogManager.ShowMessageAsync(this, "Error", "The update could not be completed: " + e.Error.Message);
                return;
            }
            string pp = @"%UserProfile%\Alligator\temp";
            pp = Environment.ExpandEnvironmentVariables(pp);
            // Deletes the whole temp tree, including installer and zip files, and then the saved
            // listing page.
            if (Directory.Exists(pp)) Directory.Delete(pp, true);

            pp = @"%UserProfile%\Alligator\temp.html";
            pp = Environment.ExpandEnvironmentVariables(pp);
            if (File.Exists(pp)) File.Delete(pp);

            // The window closes only after the user dismisses this message.
            await DialogManager.ShowMessageAsync(this, "Information", "Please close and restart the program");
            running = false;
            Close();
        }
    }
}
