/*
 * Handles saving the project from the Project menu. OnProjectSave picks a route from the current
 * file name: short or .mysql names go to Save As, .sqlitedb names go to DBSave, and anything else
 * refreshes the first project menu entry's tooltip, saves the config, checks that the target
 * folder is writable and serializes projects to projectFileName. Save As asks for a different file
 * name, serializes there in the background and switches the window to that file. The wait field
 * and the WaitGrid overlay are set while a save is pending and cleared once serialization ends.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;

using Microsoft.Win32;

namespace GarteTix
{
    /// <summary>
    /// LORVAREN Calibrate analyzer program
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region Project Menu
        /// <summary>
        ///  SAVE OR UPDATE NEW PROJECT FILE
        /// </summary>

        private void OnProjectSave(object sender, RoutedEventArgs e)
        {
            OnProjectSave();
        }

        private void OnProjectSave()
        {
            // Without an argument the save runs on a background worker; passing true makes it run
            // on the calling thread instead.
            OnProjectSave(false);
        }

        private void OnProjectSave(bool flag)
        {
            // Names shorter than five characters, such as an empty name, are taken as having no
            // project file yet and are routed to Save As.
            if (projectFileName.Length < 5)
            {
                OnProjectSaveAs();
                return;
            }
            else if (projectFileName.ToLower().EndsWith(".mysql"))
            {
                // A .mysql project name is not written as a file here; the user picks a file
                // through Save As instead.
                OnProjectSaveAs();
                return;
            }
            else if (projectFileName.ToLower().EndsWith(".sqlitedb"))
            {
                // SQLite project files are written by DBSave rather than by serialization.
                DBSave();
                return;
            }
            else
            {
                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = "Saving project ...";

                // The tooltip is refreshed only when the first top-level menu under OPMenu has
                // more than two entries, and its first entry is treated as the current project
                // item.
                MenuItem proj = OPMenu.Items[0] as MenuItem;
                if (proj.Items.Count > 2)
                {
                    MenuItem myproj = proj.Items[0] as MenuItem;
                    ToolTip toolTip = new ToolTip();
                    string projstr = "";
                    // A single '*' marks a line break and '**' an empty line, because the string
                    // is split on '*' below; for example "P**3 sample sets*" becomes P, a blank
                    // line, 3 sample sets and a trailing empty line.
                    projstr += project.Name + "**";
                    if (project.series.Count > 0)
                        projstr += project.series.Count.ToString() + " sample sets*";
                    if (project.modelsets.Count > 0)
                        projstr += project.modelsets.Count.ToString() + " model sets*";
                    if (project.plsmodels.Count > 0)
                        projstr += project.plsmodels.Count.ToString() + " PLS models*";
                    if (project.mlrmodels.Count > 0)
                        projstr += project.mlrmodels.Count.ToString() + " MLR models*";
                    if (project.localmodels.Count > 0)
                        projstr += project.localmodels.Count.ToString() + " LOCAL models*";
                    if (project.svmmodels.Count > 0)
                        projstr += project.svmmodels.Count.ToString() + " SVM models*";
                    if (project.annmodels.Count > 0)
                        projstr += project.annmodels.Count.ToString() + " ANN models*";
                    if (project.pcamodels.Count > 0)
                        projstr += project.pcamodels.Count.ToString() + " PCA models*";
                    if (project.tmodels.Count > 0)
                        projstr += project.tmodels.Count.ToString() + " transfer models*";
                    projstr += "*Created: " + project.Created.ToShortDateString();
                    projstr += "*Last access: " + DateTime.Now.ToShortDateString();
                    projstr += "**Project owner: " + project.Owner1;
                    toolTip.Content
                        = string.Join(Environment.NewLine, projstr.Split(new[] { '*' }));
                    toolTip.Foreground = Brushes.White;
                    toolTip.Background = FindResource("SystemColor") as SolidColorBrush;
                    try
                    {
                        // If the icon cannot be loaded, the catch places the tooltip on the menu
                        // item itself instead of on the icon image.
                        Image image0 = new Image();
                        image0.Source = new BitmapImage(new Uri("favicon.ico", UriKind.Relative));
                        image0.ToolTip = toolTip;
                        myproj.Icon = image0;
                    }
                    catch(Exception mess)
                    {
                        string mess1 = mess.Message;
                        myproj.ToolTip = toolTip;
                    }
                }

                SaveConfig();

                // The folder is the part up to and including the last separator; backslashes are
                // swapped only to find that index, so "C:\a\b.Alligator" gives "C:\a\".
                if (!CheckFolderPermissions(
                        projectFileName.Substring(0, projectFileName.Replace("\\", "/").LastIndexOf('/') + 1)))
                {
                    // The dialog opens on the same folder and file name so the user can choose a
                    // writable location.
                    var dialog = new SaveFileDialog()
                    {
                        Filter = "Alligator Project|*.Alligator",
                        InitialDirectory = projectFileName.Substring(0, projectFileName.Replace("\\", "/").LastIndexOf('/') + 1),
                        CheckFileExists = false,
                        FileName = projectFileName.Substring(projectFileName.LastIndexOf("\\") + 1)
                    };
                    if (dialog.ShowDialog() == true)
                    {
                        // A chosen folder that is also not writable aborts the save; if the dialog
                        // is cancelled, execution falls through and serializes to the original
                        // name.
                        if (CheckFolderPermissions(
                                dialog.FileName.Substring(0, dialog.FileName.Replace("\\", "/").LastIndexOf('/') + 1)))
                        {
                            projectFileName = dialog.FileName;
                        }
                        else return;
                        
                    }
                }

                BackgroundWorker calculateWorker = new BackgroundWorker();
                // wait stays true until serialization finishes, in the completion handler or at
                // the end of the synchronous branch.
                wait = true;
                Console.Out.WriteLine("Saving");

                if (!flag)
                {
                    calculateWorker.DoWork += (object o, DoWorkEventArgs args) =>
                    {

                        // These pauses surround serialization on the worker thread, so a save
                        // takes at least one second.
                        Thread.Sleep(500);
                        SerializeObject(
                            projectFileName,
                            projects
                        );
                        Thread.Sleep(500);

                    };
                    calculateWorker.ProgressChanged += (object o, ProgressChangedEventArgs args) =>
                    {
                    };
                    // The BackgroundWorker raises this handler after DoWork returns, and it hides
                    // the overlay and clears wait.
                    calculateWorker.RunWorkerCompleted
                        += (object o, RunWorkerCompletedEventArgs args) =>
                        {
                            Console.Out.WriteLine("Saved 1");

                            WaitGrid.Visibility = Visibility.Hidden;
                            wait = false;
                        };
                    calculateWorker.RunWorkerAsync();
                }
                else
                {
                    // This branch blocks the calling thread for the two pauses plus the
                    // serialization time before hiding the overlay.
                    Thread.Sleep(500);
                    SerializeObject(
                        projectFileName,
                        projects
                    );
                    Thread.Sleep(500);

                    wait = false;

                    Console.Out.WriteLine("Saved 2");
                    WaitGrid.Visibility = Visibility.Hidden;
                }
            }
        }

        private async void OnProjectSaveAs(object sender, RoutedEventArgs e)
        {
            // The previous name is kept so that a Negative answer can restore it.
            string orig = projectFileName;
            bool flag = OnProjectSaveAs();
            var mySettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "New project file",
                NegativeButtonText = "Old project file",
            };
            // OnProjectSaveAs also returns true when SaveNewModels returns false, so the question
            // can appear without a new file having been chosen.
            if(flag)
            {
                var res = await this.ShowMessageAsync(
                    "Question",
                    "Continue to work in the new project file?\n" +
                    projectFileName,
                    MessageDialogStyle.AffirmativeAndNegative,
                    mySettings
                );
                // Only projectFileName is restored; the title, pathname and text field keep the
                // values set by Save As, and the new file stays written.
                if (res == MessageDialogResult.Negative)
                {
                    projectFileName = orig;
                }
            }
        }

        private bool OnProjectSaveAs()
        {
            // When SaveNewModels returns false the dialog is skipped and true is returned.
            if (SaveNewModels())
            {
                SaveFileDialog openFileDialog = new SaveFileDialog();
                openFileDialog.Filter = "Alligator Project|*.Alligator";
                openFileDialog.InitialDirectory = pathname;
                openFileDialog.CheckFileExists = false;
                openFileDialog.FileName
                    = projectFileName.Substring(projectFileName.LastIndexOf("\\") + 1);
                
                if (openFileDialog.ShowDialog() == true)
                {
                    // The same name is rejected, so Save As always targets a different file than
                    // the current project.
                    if(openFileDialog.FileName != projectFileName)
                    {
                        WaitGrid.Visibility = Visibility.Visible;
                        giftext.Text
                            = "Saving project to " + openFileDialog.FileName
                            + " ...";

                        var calculateWorker = new BackgroundWorker();
                        calculateWorker.WorkerReportsProgress = true;
                        calculateWorker.DoWork += (object o, DoWorkEventArgs args) =>
                        {
                            var worker2 = o as BackgroundWorker;
                            // The worker serializes to the dialog's file name captured by the
                            // closure, not to projectFileName.
                            SerializeObject(
                                openFileDialog.FileName,
                                projects
                            );
                        };
                        calculateWorker.ProgressChanged += (object o, ProgressChangedEventArgs args) =>
                        {
                        };
                        calculateWorker.RunWorkerCompleted
                            += (object o, RunWorkerCompletedEventArgs args) =>
                            {
                                wait = false;
                                WaitGrid.Visibility = Visibility.Hidden;
                            };
                        // RunWorkerAsync returns at once, so the fields below are updated while
                        // serialization may still be running.
                        calculateWorker.RunWorkerAsync();
                        projectFileName = openFileDialog.FileName;
                        // pathname is the folder without a trailing separator, so
                        // "C:\a\b.Alligator" gives "C:\a", unlike the folder form passed to
                        // CheckFolderPermissions.
                        pathname = openFileDialog.FileName.Substring(0, openFileDialog.FileName.Replace("\\", "/").LastIndexOf("/"));
                        this.Title = "Alligator - the Calibrator --- "
                            + projectFileName;
                        myProjectFileName.Text = projectFileName;
                        myProject.Content = "Home";
                        SaveConfig();
                        return true;
                    }
                    else
                    {
                        OnWarning("Filename has do be different from the present project's filename: " + projectFileName);
                        return false;
                    }
                }
                else return false;
            }
            else return true;
        }

        /// <summary>
        /// Probes write access by creating a randomly named file with a one-byte buffer;
        /// DeleteOnClose removes it when the using block disposes it, and any exception is logged
        /// and yields false.
        /// </summary>
        public static bool CheckFolderPermissions(string directoryPath)
        {
            try
            {
                string filePath = Path.Combine(directoryPath, Path.GetRandomFileName());
                using (File.Create(filePath, 1,
                    FileOptions.DeleteOnClose)) { };
            }
            catch (Exception e)
            {
                string mistakemessage = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(mistakemessage);
                return false;
            }
            return true;
        }

        private void OnProjectExport(object sender, RoutedEventArgs e)
        {
            // The export and change-owner menu items share OnProjectExport and differ only in the
            // number passed, 0 here and 1 below.
            OnProjectExport(0);
        }

        private void OnChangeOwner(object sender, RoutedEventArgs e)
        {
            OnProjectExport(1);
        }
        #endregion
    }
}
