/*
 * Creates, opens and reopens projects for the main window. A new project takes two steps:
 * OnNewProject offers to save the current work, clears the screen and shows the settings panel,
 * and OnNewProject2 then builds a fresh Project from that panel's fields, saves it and reads it
 * back. Opening funnels into OnProjectOpen(string), which is reached from the open handler, the
 * recent-files submenu and the search dialog. That method keeps the recent list under the first
 * item of OPMenu with the newest entry on top and unbinds the lists. It then either deserializes a
 * project file on a background worker or loads a database through OpenDB. The fields projects,
 * project, projectFileName and pathname carry state between these steps, and OnProjectRead rebinds
 * the lists once projects holds the loaded data.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;

using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;

using Microsoft.Win32;

using System.Collections.ObjectModel;
using System.IO;
using System.Management;



using System.Security.Cryptography;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using RDotNet;
using System.Speech.Synthesis;
using Microsoft.Scripting;
using Microsoft.Scripting.Ast;
using Microsoft.Scripting.Actions;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting.Runtime;
using Microsoft.Scripting.Utils;
using IronPython;
using IronPython.Modules;
using IronPython.Hosting;
using IronPython.Compiler.Ast;
using IronPython.Runtime;
using IronPython.Runtime.Types;

using System.IO;
using System.IO.Compression;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using ClosedXML;
using Microsoft.Scripting.Runtime;
using Renci.SshNet;
using RDotNet;
using Accord.Math;
using Accord.Math.Decompositions;
using Accord.Statistics;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics.Analysis;
using Ionic.Zip;
using MathNet.Numerics.Statistics.Mcmc;
using Microsoft.Win32;
using System.Windows.Shell;
using Brushes = System.Windows.Media.Brushes;
using WPF = System.Windows;
using IronPython.Runtime.Operations;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Kernels;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using System.Windows.Threading;

namespace GarteTix
{
    /// <summary>
    /// Default metro window
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// First step of creating a project. It only prepares the screen; OnNewProject2 later reads
        /// back the project_name text filled in here.
        /// </summary>
        private async void OnNewProject(object sender, RoutedEventArgs e)
        {

            // Every tab control that still holds tabs is made visible before OnTabAllClose closes
            // all open tabs.
            if (TabControl_Samples.Items.Count > 0)
                TabControl_Samples.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_ModelSets.Items.Count > 0)
                TabControl_ModelSets.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_PLSs.Items.Count > 0)
                TabControl_PLSs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_LOCALs.Items.Count > 0)
                TabControl_LOCALs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_SVMs.Items.Count > 0)
                TabControl_SVMs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_ANNs.Items.Count > 0)
                TabControl_ANNs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_MLRs.Items.Count > 0)
                TabControl_MLRs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_DAs.Items.Count > 0)
                TabControl_DAs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_PCAs.Items.Count > 0)
                TabControl_PCAs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_TMs.Items.Count > 0)
                TabControl_TMs.Visibility = System.Windows.Visibility.Visible;

            OnTabAllClose();

            // A project counts as having work to save only when it has at least one series, so an
            // empty project is replaced without asking.
            if (project.series.Count > 0)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No"
                };

                // Awaiting the dialog holds the rest of the method until the user answers.
                // Choosing No discards the current project.
                var res = await DialogManager.ShowMessageAsync(this, "Before opening new project", "Save current project?", MessageDialogStyle.AffirmativeAndNegative, settings);

                if (res == MessageDialogResult.Affirmative)
                {
                    OnProjectSave();
                }
            }
            ClearScreen();
            myNewProjectSettings.Visibility = Visibility.Visible;
            // The default name is an eight-digit year-month-day stamp followed by "_project name".
            // Selecting it all lets the user overwrite it by typing.
            project_name.Text = DateTime.Now.ToString("yyyyMMdd") + "_project name";
            project_name.Focus();
            project_name.SelectAll();
        }

        /// <summary>
        /// Second step: replaces the whole project list with one new Project built from the
        /// settings panel, saves it to a file ending in .Alligator and reads it back.
        /// </summary>
        private void OnNewProject2(object sender, RoutedEventArgs e)
        {
            // Removing from the end empties the collection in place, so the same
            // ObservableCollection instance stays in projects.
            for (int i = projects.Count; i > 0; i--)
                projects.RemoveAt(i - 1);
            // This local variable hides the project field, so the new object reaches the rest of
            // the window only through the projects collection.
            Project project = new Project();
            project.Name = project_name.Text;
            project.Description = project_description.Text;
            project.Created = DateTime.Now;

            projects.Add(project);

            // Every list is unbound before saving and reading, so none of them keeps showing the
            // previous project's items.
            myProjectSeries.ItemsSource = null;
            myProjectModelSets.ItemsSource = null;
            myProjectModels.ItemsSource = null;
            myProjectPCAs.ItemsSource = null;
            myProjectLOCALs.ItemsSource = null;
            myProjectSVMs.ItemsSource = null;
            myProjectANNs.ItemsSource = null;
            myProjectDAs.ItemsSource = null;
            myProjectMLRs.ItemsSource = null;
            myProjectTMs.ItemsSource = null;
            myProjectCalcs.ItemsSource = null;
            myProjectFilters.ItemsSource = null;
            myProjectSCModels.ItemsSource = null;
            Validations.ItemsSource = null;

            // The extension check ignores case. "run1.alligator" is kept as typed, while "run1"
            // becomes "run1.Alligator".
            projectFileName = project_filename.Text;
            if (!project_filename.Text.ToLower().EndsWith(".alligator"))
                projectFileName = project_filename.Text + ".Alligator";

            myProject.Content = "Home";

            // A checked freeproject box stores an Encryption.SimpleEncrypt result, made with
            // crypt, in the project's Owner.
            if (freeproject.IsChecked == true)
            {
                project.Owner = Encryption.SimpleEncrypt(String.Join(".", new string[5]), crypt, crypt, null);
            }
            // An empty name makes the Question dialog serve as a name, description and filename
            // form. Its labels are renamed and its rows are hidden or resized so that only those
            // three inputs show.
            if (projects.ElementAt(0).Name == "")
            {
                var project_details = new Question();
                project_details.Title = "Enter a name, description and filename for the project";
                project_details.SkipLbL.Content = "Project name:";
                project_details.mySkip.Visibility = Visibility.Hidden;
                project_details.myName.Visibility = Visibility.Visible;
                project_details.myName.Text = "new project's name";

                project_details.StartLbL.Visibility = Visibility.Visible;
                project_details.StartLbL.Content = "Project description:";
                project_details.GroupLbL.Visibility = Visibility.Visible;
                project_details.GroupLbL.Content = "Project filename:";
                project_details.myID.Visibility = Visibility.Visible;
                project_details.myStart.Visibility = Visibility.Hidden;
                project_details.myGroup.Visibility = Visibility.Visible;
                project_details.myGroup.Text = "project filename";
                project_details.Height = 300;
                project_details.myID.Height = 90;
                project_details.r01.Height = new GridLength(90);
                project_details.r04.Height = new GridLength(0);
                project_details.myName.Focus();
                project_details.myName.SelectAll();

                // On OK, the dialog's values go into the project and also back into the panel
                // fields, using the same .Alligator extension rule. On cancel, the method returns
                // before saving, and projects keeps the unnamed project.
                if (project_details.ShowDialog() == true)
                {
                    projects.ElementAt(0).Name = project_details.myName.Text;
                    projects.ElementAt(0).Description = project_details.myID.Text;
                    projectFileName = project_details.myGroup.Text;
                    if (!project_details.myGroup.Text.ToLower().EndsWith(".alligator"))
                        projectFileName = project_details.myGroup.Text + ".Alligator";
                    project_name.Text = project_details.myName.Text;
                    project_description.Text = project_details.myID.Text;
                    project_filename.Text = projectFileName;
                }
                else
                    return;
                myProject.Content = "Home";
            }
            // Save As writes the new project to projectFileName, and OnProjectRead then loads it
            // into the lists.
            OnProjectSaveAs();
            OnProjectRead();
        }

        /// <summary>
        /// Handles the recent-files submenu. Each header holds a file path with every underscore
        /// doubled, because WPF treats a single underscore in a header as an access-key marker. The
        /// doubling is undone here before the path is used.
        /// </summary>
        private async void OnProjectOpenRecent(object sender, RoutedEventArgs e)
        {
            if (!File.Exists((sender as MenuItem).Header.ToString().Replace("__", "_")))
            {
                // The "Clear list" entry is not a file, so it fails the File.Exists check and is
                // handled inside this branch.
                if ((sender as MenuItem).Header.ToString() == "Clear list")
                {
                    MenuItem newExistMenuItem = (MenuItem)OPMenu.Items[0];
                    // The loop removes indices from Count-3 down to 0, leaving only the last two
                    // items. For example, with 5 items i runs 3, 2, 1 and removes indices 2, 1, 0.
                    // Removing from the top index down keeps the lower indices valid.
                    for (int i = newExistMenuItem.Items.Count - 2; i > 0; i--)
                        newExistMenuItem.Items.RemoveAt(i - 1);
                    return;
                }
                // The warning is not awaited, so the method returns while the dialog is still
                // shown.
                DialogManager.ShowMessageAsync(this, "Warning", "Project file " + (sender as MenuItem).Header.ToString().Replace("__", "_") + " does not exist anymore.");
                return;
            }

            // Gives the same save prompt as for a new project. Either answer then opens the chosen
            // file, and Yes saves first.
            if (project.series.Count > 0)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No"
                };

                var res = await DialogManager.ShowMessageAsync(this, "Before opening new project", "Save current project?", MessageDialogStyle.AffirmativeAndNegative, settings);

                if (res == MessageDialogResult.Affirmative)
                {
                    OnProjectSave();
                    OnProjectOpen((sender as MenuItem).Header.ToString().Replace("__", "_"));
                }
                else
                {
                    OnProjectOpen((sender as MenuItem).Header.ToString().Replace("__", "_"));
                }
            }
            else
            {
                OnProjectOpen((sender as MenuItem).Header.ToString().Replace("__", "_"));
            }
        }
        /// <summary>
        /// Open handler shared by buttons, menu items and a tab control. The sender's type and the
        /// current project's contents decide whether a file is picked or the current project is
        /// only reread.
        /// </summary>
        private void OnProjectOpen(object sender, RoutedEventArgs e)
        {
            var myOpen = false;
            // A TabControl sender with series loaded matches this empty branch, so myOpen stays
            // false and the current project is reread.
            if (project.series.Count > 0 && sender is TabControl)
            {
            }
            else if (project.series.Count > 0 && (sender as Button == null))
            {
                // Any sender that is not a Button, when series are loaded, gets a blocking
                // MessageBox. A file is then opened whatever the answer.
                MessageBoxResult result = MessageBox.Show("Save current project ?", "Before opening new project", MessageBoxButton.YesNo);

                if (result == MessageBoxResult.Yes)
                    OnProjectSave();
                myOpen = true;
            }
            else if (project.series.Count == 0 && project.plsmodels.Count == 0 && project.defaults.Count == 0 && sender is Button)
            {
                // A Button opens a file only when series, PLS models and defaults are all empty.
                myOpen = true;
            }
            else if (project.series.Count == 0 && sender is MenuItem)
            {
                myOpen = true;
            }

            // Cases not matched above, such as a Button pressed while series are loaded, fall
            // through to OnProjectRead instead of the file dialog.
            if (myOpen)
            {
                OnProjectOpen("");
            }
            else
                OnProjectRead();
        }

        /// <summary>
        /// Opens infile, or asks for a file when infile is empty. It then updates the recent-files
        /// menu and loads the data according to the file's extension.
        /// </summary>
        private void OnProjectOpen(string infile)
        {
            if (infile.Length == 0)
            {
                OpenFileDialog ofd = new OpenFileDialog();
                // The filter accepts project files, gzipped or not, and SQLite databases. The
                // dialog starts in pathname, which is the folder of the last project loaded from a
                // file.
                ofd.Filter = "Alligator Project Files|*.project;*.project.gz;*.Alligator;*.Alligator.gz|LORVAREN Scanner Spectra SQLite Database|*.sqliteDB";
                ofd.InitialDirectory = pathname;
                ofd.CheckFileExists = true;
                if (ofd.ShowDialog() == true)
                {
                    infile = ofd.FileName;
                    // The last two items of the recent submenu are not file entries, so the scan
                    // stops at Count - 2. The comparison ignores case.
                    var found = false; for (int i = 0; i < (OPMenu.Items[0] as MenuItem).Items.Count - 2; i++)
                    {
                        MenuItem TheRecent = (MenuItem)(OPMenu.Items[0] as MenuItem).Items[i];
                        if (infile.ToLower() == TheRecent.Header.ToString().Replace("__", "_").ToLower())
                            found = true;
                    }
                    // A newly picked file goes to the top with its underscores doubled so they
                    // show literally. A file already in the list keeps its position.
                    if (!found)
                    {
                        MenuItem newExistMenuItem = (MenuItem)OPMenu.Items[0];
                        MenuItem newMenuItem = new MenuItem();
                        newMenuItem.Header = infile.Replace("_", "__");
                        // Each entry is wired to OnProjectOpenRecent, so clicking it reopens that
                        // path through this same method.
                        newMenuItem.Click += new RoutedEventHandler(OnProjectOpenRecent);
                        newExistMenuItem.Items.Insert(0, newMenuItem);
                    }
                }
                else
                {
                    // Cancelling the dialog leaves the loaded project untouched and shows the
                    // project data panels.
                    ClearScreen();
                    myProjectDataLeft.Visibility = Visibility.Visible;
                    myProjectData.Visibility = Visibility.Visible;
                    return;
                }
            }
            else
            {
                // For a path passed in, the index of the last matching entry is kept so that entry
                // can be moved to the top.
                var found = -1;
                for (int i = 0; i < (OPMenu.Items[0] as MenuItem).Items.Count - 2; i++)
                {
                    MenuItem TheRecent = (MenuItem)(OPMenu.Items[0] as MenuItem).Items[i];
                    if (infile.ToLower() == TheRecent.Header.ToString().Replace("__", "_").ToLower())
                        found = i;
                }
                // An entry at index 0 is already on top and is left alone. An entry at index 3,
                // for example, is removed and a fresh item with the same path is inserted at 0.
                if (found > 0 && found != 0)
                {
                    MenuItem newExistMenuItem = (MenuItem)OPMenu.Items[0];
                    newExistMenuItem.Items.RemoveAt(found);

                    MenuItem newMenuItem = new MenuItem();
                    newMenuItem.Header = infile.Replace("_", "__");
                    newMenuItem.Click += new RoutedEventHandler(OnProjectOpenRecent);
                    newExistMenuItem.Items.Insert(0, newMenuItem);
                }
            }

            if (TabControl_Samples.Items.Count > 0)
                TabControl_Samples.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_ModelSets.Items.Count > 0)
                TabControl_ModelSets.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_PLSs.Items.Count > 0)
                TabControl_PLSs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_LOCALs.Items.Count > 0)
                TabControl_LOCALs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_SVMs.Items.Count > 0)
                TabControl_SVMs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_ANNs.Items.Count > 0)
                TabControl_ANNs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_MLRs.Items.Count > 0)
                TabControl_MLRs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_PCAs.Items.Count > 0)
                TabControl_PCAs.Visibility = System.Windows.Visibility.Visible;
            if (TabControl_TMs.Items.Count > 0)
                TabControl_TMs.Visibility = System.Windows.Visibility.Visible;


            // All open tabs are closed and the lists are unbound before loading, so no view keeps
            // pointing at the old project's objects.
            OnTabAllClose();

            myProjectModelSets.ItemsSource = null;
            myProjectSeries.ItemsSource = null;
            myProjectModels.ItemsSource = null;
            myProjectMLRs.ItemsSource = null;
            myProjectPCAs.ItemsSource = null;
            myProjectLOCALs.ItemsSource = null;
            myProjectSVMs.ItemsSource = null;
            myProjectANNs.ItemsSource = null;
            myProjectDAs.ItemsSource = null;
            myProjectTMs.ItemsSource = null;
            myProjectCalcs.ItemsSource = null;
            Validations.ItemsSource = null;

            // EndsWith is checked without a leading dot, so any name ending in "project" or
            // "alligator", with or without ".gz", takes the deserialization path.
            if (infile.ToLower().EndsWith("project") || infile.ToLower().EndsWith("project.gz") || infile.ToLower().EndsWith("alligator") || infile.ToLower().EndsWith("alligator.gz"))
            {
                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = "Reading project ...";
                // Deserializing runs on a BackgroundWorker so the UI thread stays free to show
                // WaitGrid. The completion handler runs back on the UI thread and finishes the
                // load there.
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += delegate (object o, DoWorkEventArgs args)
                {
                    BackgroundWorker b = o as BackgroundWorker;
                    // DeSerializeObject replaces the projects field itself. The completion handler
                    // treats a null result as a failed read.
                    projects = (ObservableCollection<Project>)DeSerializeObject(infile, projects);
                    projectFileName = infile;
                };
                worker.ProgressChanged += delegate (object o, ProgressChangedEventArgs args)
                {
                };
                worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
                {
                    // A failed read only warns the user, resets the wait flag and hides WaitGrid.
                    // The lists stay unbound.
                    if (projects == null)
                    {
                        OnWarning("Corrupted file or file saved by a newer version of Alligator: " + infile);
                        wait = false;
                        WaitGrid.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // The folder part of the path is remembered for the next open dialog:
                        // everything before the last backslash, so a path of the form
                        // folder\name.Alligator gives folder.
                        pathname = infile.Substring(0, infile.LastIndexOf("\\"));
                        myProjectSeries.ItemsSource = null;
                        myProjectModelSets.ItemsSource = null;
                        myProjectModels.ItemsSource = null;
                        myProjectMLRs.ItemsSource = null;
                        myProjectPCAs.ItemsSource = null;
                        myProjectSVMs.ItemsSource = null;
                        myProjectANNs.ItemsSource = null;
                        myProjectDAs.ItemsSource = null;
                        myProjectLOCALs.ItemsSource = null;
                        myProjectCalcs.ItemsSource = null;
                        myProjectTMs.ItemsSource = null;
                        myProjectFilters.ItemsSource = null;
                        myProjectSCModels.ItemsSource = null;
                        Validations.ItemsSource = null;
                        // The lists are unbound before OnProjectRead so it binds them to the newly
                        // loaded projects. Selections are cleared afterwards so no stale item
                        // stays selected.
                        OnProjectRead();
                        myProjectSeries.UnselectAll();
                        myProjectModelSets.UnselectAll();
                        myProjectModels.UnselectAll();
                        myProjectMLRs.UnselectAll();
                        myProjectPCAs.UnselectAll();
                        myProjectSVMs.UnselectAll();
                        myProjectANNs.UnselectAll();
                        myProjectDAs.UnselectAll();
                        myProjectLOCALs.UnselectAll();
                        myProjectTMs.UnselectAll();
                        myProjectCalcs.UnselectAll();
                        Validations.UnselectAll();
                        // The window title and the file-name box both show the loaded file's full
                        // path.
                        Title = "Alligator - the Calibrator --- " + projectFileName;
                        myProjectFileName.Text = projectFileName;
                    }
                };
                worker.RunWorkerAsync();
            }
            else if (infile.ToLower().EndsWith(".mysql") || infile.ToLower().EndsWith(".sqlitedb"))
            {
                // The old list is emptied and then replaced by a new collection. project and
                // series are also reset before OpenDB fills projects from the database.
                for (int i = projects.Count; i > 0; i--)
                    projects.RemoveAt(i - 1);

                projects = new ObservableCollection<Project>();
                project = new Project();
                series = new ObservableCollection<Serie>();

                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = "Reading project from database ...";
                // OpenDB is called directly rather than on a worker, so WaitGrid is shown and
                // hidden around that single call.
                OpenDB(infile, projects);
                WaitGrid.Visibility = Visibility.Hidden;

                myProjectSeries.ItemsSource = null;
                myProjectModels.ItemsSource = null;
                myProjectPCAs.ItemsSource = null;
                myProjectLOCALs.ItemsSource = null;
                myProjectSVMs.ItemsSource = null;
                myProjectANNs.ItemsSource = null;
                myProjectDAs.ItemsSource = null;
                myProjectMLRs.ItemsSource = null;
                myProjectCalcs.ItemsSource = null;
                myProjectTMs.ItemsSource = null;
                myProjectFilters.ItemsSource = null;
                myProjectSCModels.ItemsSource = null;
                Validations.ItemsSource = null;

                // If the database yields no projects, the title is reset and reading is skipped.
                // Otherwise the database path becomes the current file name.
                if (projects.Count == 0)
                {
                    Title = "Alligator - the Calibrator";
                }
                else
                {
                    OnProjectRead();
                    myProjectSeries.UnselectAll();
                    myProjectModelSets.UnselectAll();
                    myProjectModels.UnselectAll();
                    myProjectMLRs.UnselectAll();
                    myProjectPCAs.UnselectAll();
                    myProjectSVMs.UnselectAll();
                    myProjectANNs.UnselectAll();
                    myProjectDAs.UnselectAll();
                    myProjectLOCALs.UnselectAll();
                    myProjectTMs.UnselectAll();
                    myProjectCalcs.UnselectAll();
                    Validations.UnselectAll();

                    Title = "Alligator - the Calibrator --- " + infile;
                    myProjectFileName.Text = infile;
                    projectFileName = infile;
                    myProject.Content = "Home";
                }
            }
        }

        /// <summary>
        /// Question2 starts in the last used folder. Its chosen file goes through the same open
        /// path, including the recent-files update. An empty file name makes OnProjectOpen show the
        /// file dialog instead.
        /// </summary>
        private void OnProjectSearch(object sender, RoutedEventArgs e)
        {
            var project_search = new Question2();
            project_search.folder = pathname;

            if (project_search.ShowDialog() == true)
            {
                OnProjectOpen(project_search.file);
            }
        }
    }
}
