/*
 * Lets the user find files ending in .Alligator whose names contain a typed pattern. It searches a
 * folder and all its subfolders on a BackgroundWorker and lists each hit with its last-access date
 * and a rounded size. myName_TextChanged forwards every text change to NewSearch_Click. A search
 * started while one is running only cancels that search and sets searchAgain, and the completion
 * handler then restarts with the current folder and pattern text. Picking a grid row stores its
 * path in file, and OnClose or OnCancel end the dialog with DialogResult true or false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.IO;

namespace GarteTix
{
    public partial class Question2 : MahApps.Metro.Controls.MetroWindow
    {
        public string folder = "";
        public string file = "";
        private bool selecting = false;
        private bool searchAgain = false;
        /// <summary>
        /// GetFiles and GetFiles2 read this field for cancellation and progress. It keeps pointing
        /// at the running worker because a new one is made only when the current one is idle.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        public Question2()
        {
            // Cancelling and disposing a worker that never started only sets flags. Each search
            // replaces it with a new instance.
            bw.WorkerSupportsCancellation = true;
            bw.CancelAsync();
            bw.Dispose();
            InitializeComponent();

            // Field initializers have already run, so folder is still empty here and the box
            // always starts at c:\.
            if (folder.Length > 3) myFolder.Text = folder; else myFolder.Text = "c:\\";
            myClose.Content = "Close";
            myClose.IsEnabled = true;
            FolderUp.IsEnabled = true;
            myFolder.IsReadOnly = false;
            myPattern.IsReadOnly = false;
        }
        private void OnClose(object sender, RoutedEventArgs e)
        {
            bw.CancelAsync();
            bw.Dispose();
            this.DialogResult = true;
            this.Close();
        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            bw.CancelAsync();
            bw.Dispose();
            this.DialogResult = false;
            this.Close();
        }

        private void myName_TextChanged(object sender, TextChangedEventArgs e)
        {
            NewSearch_Click(null, null);
        }
        private void myDG_SelChanged(object sender, RoutedEventArgs e)
        {
            string[] row = (sender as DataGrid).SelectedItem as string[];
            if (row == null) return;
            // Element 0 of the row is the full file path produced by GetFiles2.
            file = row[0];
            myClose.Content = "Open project";
        }
        private void Up_Click(object sender, RoutedEventArgs e)
        {
            bw.CancelAsync();
            bw.Dispose();

            // folder is set only by a search or by this method, so Up does nothing until a search
            // has run. A path of three characters or fewer, such as c:\, is treated as the top.
            if (folder.Length > 0) folder = myFolder.Text; else return;
            if (folder.Length < 4) return;
            string[] folders = folder.Split('\\');
            // For c:\data\proj\ the split gives c:, data, proj and an empty part; blanking proj
            // and joining yields c:\data\ followed by an extra backslash, which the Replace below
            // collapses to c:\data\. Without the trailing backslash, c:\data\proj also becomes
            // c:\data\.
            if (folder.EndsWith("\\")) folders[folders.Length - 2] = ""; else folders[folders.Length - 1] = "";
            folder = string.Join("\\", folders);
            myFolder.Text = folder.Replace("\\\\", "\\");
        }
        private void ChangeFolder_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
            {
                bw.CancelAsync();
                bw.Dispose();

                if (folder.Length > 2) folderBrowserDialog1.SelectedPath = folder; else folderBrowserDialog1.SelectedPath = "c:\\";
                System.Windows.Forms.DialogResult result = folderBrowserDialog1.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // The trailing backslash makes Up_Click take its separator-ending branch for
                    // this path.
                    myFolder.Text = folderBrowserDialog1.SelectedPath + "\\";
                }
            }
        }
        private void NewSearch_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.Directory.Exists(myFolder.Text))
            {
                myClose.Content = "Wait";
                myClose.IsEnabled = false;
                FolderUp.IsEnabled = false;
                myFolder.IsReadOnly = true;
                myPattern.IsReadOnly = true;
                myMessage.Text = "";
                bw.CancelAsync();
                // A running search is only cancelled here; its completion starts this search.
                if (bw.IsBusy) { searchAgain = true; return; }
                List<string[]> files2 = new List<string[]>();
                folder = myFolder.Text;
                string pattern = myPattern.Text;

                bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.WorkerSupportsCancellation = true;
                // Each search has its own worker, so only this search's handlers run.
                bw.DoWork += new DoWorkEventHandler(
                delegate (object o, DoWorkEventArgs args1) {
                    try
                    {
                        // For a pattern such as abc, this searches *abc*.Alligator. If GetFiles2
                        // throws anything other than UnauthorizedAccessException, the empty catch
                        // leaves files2 empty and the grid reports 0 projects.
                        files2 = GetFiles2(folder, "*" + pattern + "*.Alligator");
                    }
                    catch (Exception)
                    { }
                });
                bw.ProgressChanged += new ProgressChangedEventHandler(
                delegate (object o, ProgressChangedEventArgs args1) {
                });
                // The worker was created on the UI thread, so this handler runs there and can
                // touch the controls. A cancelled search also ends here normally, so its partial
                // list is shown before a queued search restarts.
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                delegate (object o, RunWorkerCompletedEventArgs args1) {
                    myDG.AutoGenerateColumns = false;
                    myDG.ItemsSource = null;
                    myDG.ItemsSource = files2;
                    myClose.Content = "Close";
                    myClose.IsEnabled = true;
                    FolderUp.IsEnabled = true;
                    myFolder.IsReadOnly = false;
                    myPattern.IsReadOnly = false;
                    if (files2.Count == 0) myMessage.Text = "0 projects found."; else if (files2.Count == 1) myMessage.Text = "1 project found."; else myMessage.Text = files2.Count.ToString() + " projects found.";
                    // IsVisible stops the restart once the window is no longer shown.
                    if (searchAgain && IsVisible) { searchAgain = false; NewSearch_Click(null, null); }
                });
                // The worker is idle here: a running search returned above.
                if (!bw.IsBusy) bw.RunWorkerAsync();
            }
            else
            {
                // A folder that does not exist clears the grid and the message, and no search
                // starts.
                myDG.ItemsSource = null;
                myMessage.Text = "";
            }
        }
        /// <summary>
        /// Collects matching paths from path and every subfolder by recursion, and returns the list
        /// built so far as soon as cancellation is requested.
        /// </summary>
        private List<string> GetFiles(string path, string pattern)
        {
            List<string> files = new List<string>();
            string[] directories = new string[0];
            if (bw.CancellationPending) return files;
            try
            {
                files.AddRange(System.IO.Directory.GetFiles(path, pattern, System.IO.SearchOption.TopDirectoryOnly));
                directories = System.IO.Directory.GetDirectories(path);
            }
            catch (UnauthorizedAccessException)
            { }
            foreach (var directory in directories)
            {
                try
                {
                    if (bw.CancellationPending) return files;
                    files.AddRange(GetFiles(directory, pattern));
                }
                catch (UnauthorizedAccessException)
                { }
            }
            // ReportProgress needs WorkerReportsProgress, which NewSearch_Click sets on each new
            // worker.
            bw.ReportProgress(files.Count, files.Count);
            return files;
        }
        /// <summary>
        /// Same recursive walk as GetFiles, but each hit becomes a row of path, last-access date
        /// and a size text.
        /// </summary>
        private List<string[]> GetFiles2(string path, string pattern)
        {
            List<string[]> files = new List<string[]>();
            string[] directories = new string[0];
            if (bw.CancellationPending) return files;
            try
            {
                string[] fils = System.IO.Directory.GetFiles(path, pattern, System.IO.SearchOption.TopDirectoryOnly);
                foreach (string f in fils)
                {
                    System.IO.FileInfo info = new System.IO.FileInfo(f);
                    string size;
                    // Sizes use integer division. 5,000,000 bytes becomes 4 MB, 50,000 bytes
                    // becomes 48 kB, and 2,000 bytes stays 2000 B.
                    if (info.Length > 3000000) size = (info.Length / 1048576).ToString() + " MB";
                    else if (info.Length > 3000) size = (info.Length / 1024).ToString() + " kB";
                    else size = info.Length.ToString() + " B";
                    files.Add(new string[] { f, info.LastAccessTime.ToShortDateString(), size});
                }
                directories = System.IO.Directory.GetDirectories(path);
            }
            catch (UnauthorizedAccessException)
            { }
            foreach (var directory in directories)
            {
                try
                {
                    if (bw.CancellationPending) return files;
                    files.AddRange(GetFiles2(directory, pattern));
                }
                catch (UnauthorizedAccessException)
                { }
            }
            bw.ReportProgress(files.Count, files.Count);
            return files;
        }


    }
}
