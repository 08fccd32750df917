/*
 * Loads the first entry of `projects` into the main window. If that project has no name yet, it
 * first asks for a name, description and filename. It then shows the series list and every model
 * list that has entries, and applies the project's stored defaults to the settings controls. Any
 * collection the project lacks is created and stored back on the project, so the window's fields
 * and the project share the same instances. Each grid is bound only while its ItemsSource is still
 * null, so repeated calls keep the first binding and its grouping. Last, the decrypted owner field
 * is compared with the current key to decide which export, ownership and network options are
 * enabled.
 */
using Accord.Math;
using Accord.MachineLearning;
using Accord.Statistics.Analysis;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Models.Regression.Fitting;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using PlotDLL;
using RDotNet;
using System;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Threading;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;
using TextBox = System.Windows.Controls.TextBox;
using Label = System.Windows.Controls.Label;
using RadioButton = System.Windows.Controls.RadioButton;
using Path = System.IO.Path;
using HelixToolkit.Wpf;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Reads everything through projects.ElementAt(0), so `projects` must hold at least one
        /// project. Afterwards the window fields (series, plsmodels, defaults, history and the
        /// rest) refer to that project's collections, so changes made through either side reach the
        /// same objects.
        /// </summary>
        private void OnProjectRead()
        {
            // The screen is cleared before the name check, so even a cancelled naming dialog below
            // leaves the display cleared.
            ClearScreen();

            // An empty Name marks a project that has not been named yet; only then is the user
            // asked for a name, description and filename.
            if (projects.ElementAt(0).Name == "")
            {
                // The generic Question dialog is repurposed. myName takes the project name, myID
                // the description (enlarged to 90 with row r01 to match), and myGroup the
                // filename. mySkip and myStart are hidden and row r04 is collapsed to zero height.
                var dialog = new Question();
                dialog.Title = "Enter a name, description and filename for the project";
                dialog.SkipLbL.Content = "Project name:";
                dialog.mySkip.Visibility = Visibility.Hidden;
                dialog.myName.Visibility = Visibility.Visible;
                dialog.StartLbL.Visibility = Visibility.Visible;
                dialog.StartLbL.Content = "Project description:";
                dialog.GroupLbL.Visibility = Visibility.Visible;
                dialog.GroupLbL.Content = "Project filename:";
                dialog.myID.Visibility = Visibility.Visible;
                dialog.myStart.Visibility = Visibility.Hidden;
                dialog.myGroup.Visibility = Visibility.Visible;
                dialog.Height = 300;
                dialog.myID.Height = 90;
                dialog.r01.Height = new GridLength(90);
                dialog.r04.Height = new GridLength(0);
                dialog.myName.Text = "new project's name";
                dialog.myGroup.Text = "project filename";
                // Focusing and selecting the prefilled name lets the first keystroke replace it.
                dialog.myName.Focus();
                dialog.myName.SelectAll();

                // Cancelling returns at once. The project stays unnamed and no grid is bound, so
                // the next call shows the dialog again.
                if (dialog.ShowDialog() == true)
                {
                    projects.ElementAt(0).Name = dialog.myName.Text;
                    projects.ElementAt(0).Description = dialog.myID.Text;

                    // The extension test ignores case, but the suffix that gets appended is
                    // ".Alligator". For example, "plant" becomes "plant.Alligator", while
                    // "plant.ALLIGATOR" is kept exactly as typed.
                    projectFileName = dialog.myGroup.Text;
                    if (!dialog.myGroup.Text.ToLower().EndsWith(".alligator")) projectFileName = dialog.myGroup.Text + ".Alligator";
                    project_name.Text = dialog.myName.Text;
                    project_description.Text = dialog.myID.Text;
                    project_filename.Text = projectFileName;
                }
                else { return; }

                myProject.Content = "Home";
            }

            // This sets a base layout. The series grid and its headers are visible, every model
            // grid is hidden and every section container has height 0. The blocks below reopen
            // only the lists that have entries.
            myProjectData.Visibility = Visibility.Visible;
            myProjectDataLeft.Visibility = Visibility.Visible;
            myProjectSeries.Visibility = Visibility.Visible;
            myProjectModelSets.Visibility = Visibility.Hidden;
            myProjectModels.Visibility = Visibility.Hidden;
            myProjectPCAs.Visibility = Visibility.Hidden;
            myProjectMLRs.Visibility = Visibility.Hidden;
            myProjectLOCALs.Visibility = Visibility.Hidden;
            myProjectSVMs.Visibility = Visibility.Hidden;
            myProjectANNs.Visibility = Visibility.Hidden;
            myProjectDAs.Visibility = Visibility.Hidden;
            myProjectCalcs.Visibility = Visibility.Hidden;
            myProjectTMs.Visibility = Visibility.Hidden;
            myProjectSCModels.Visibility = Visibility.Hidden;
            myProjectFilters.Visibility = Visibility.Hidden;
            myProjectTB1.Visibility = Visibility.Visible;
            myProjectTB2.Visibility = Visibility.Hidden;
            myProjectTB22.Visibility = Visibility.Visible;
            myProjectTB3.Visibility = Visibility.Hidden;
            myProjectTB3a.Visibility = Visibility.Hidden;
            myProjectTB3b.Visibility = Visibility.Hidden;
            myProjectTB3c.Visibility = Visibility.Hidden;
            myProjectTB3d.Visibility = Visibility.Hidden;
            myProjectTB4.Visibility = Visibility.Hidden;
            // A height of 0 collapses a section. Setting it to double.NaN, as done for
            // myProjectData22 here and for the other sections later, restores WPF's automatic
            // sizing.
            myProjectData2.Height = 0;
            myProjectData22.Height = Double.NaN;
            myProjectData3.Height = 0;
            myProjectData3a.Height = 0;
            myProjectData3b.Height = 0;
            myProjectData3c.Height = 0;
            myProjectData3d.Height = 0;
            myProjectData8.Height = 0;
            myProjectData4.Height = 0;
            myProjectData5.Height = 0;
            myProjectData6.Height = 0;
            myProjectData7.Height = 0;
            myProjectTB5.Visibility = Visibility.Hidden;
            myProjectTB6.Visibility = Visibility.Hidden;
            myProjectTB7.Visibility = Visibility.Hidden;
            myProjectTB8.Visibility = Visibility.Hidden;

            // Per-project view state (the colour plot option and tspect) is reset so nothing from
            // a previously shown project carries over.
            i_ColorPlotOption = 0;
            // Grouping defaults to on; only existing stored defaults can turn it off.
            bool grouping = true;

            tspect = null;

            // If the project carries a defaults list, the window adopts it. If the project has
            // none, the window's current defaults list is attached to the project instead, so both
            // always refer to one list.
            if (projects.ElementAt(0).defaults != null)
            {
                defaults = projects.ElementAt(0).defaults;

                // An empty defaults list gets one entry with starting values. DisplayOutlier and
                // ApplyOutlier of 127 set every bit tested further down, so all outlier checkboxes
                // start checked.
                if (defaults.Count == 0)
                {
                    defaults.Add(new Defaults());

                    defaults.ElementAt(0).DisplayOutlier = 127;
                    defaults.ElementAt(0).ApplyOutlier = 127;
                    defaults.ElementAt(0).Grouping = true;
                    defaults.ElementAt(0).SerialCheck = 2;
                    defaults.ElementAt(0).DecimalsResults = 3;
                    defaults.ElementAt(0).DecimalsOutlier = 1;
                    // myZeroing is checked here even though Zeroing is not set on the new entry.
                    // The separator box shows "TAB" for the tab character.
                    myZeroing.IsChecked = true;
                    defaults.ElementAt(0).Separator = "\t";
                    mySeparator.Text = "TAB";
                    // RedGreen is always kept as the inverse of ReplRedGreen: storing false means
                    // RedGreen is on.
                    defaults[0].ReplRedGreen = false; RedGreen = true;
                    defaults.ElementAt(0).GHlimit = 3.0;
                    defaults.ElementAt(0).NHlimit = 1.2;
                    defaults.ElementAt(0).GHlimitC = 4.0;
                    defaults[0].CDlimitInd = 0;
                    defaults.ElementAt(0).Sig_Level = 0.05;
                }
                else if (defaults.Count > 0)
                {
                    // With existing defaults, only Grouping and RedGreen are read at this point;
                    // every other setting is applied to its control near the end of the method.
                    grouping = defaults.ElementAt(0).Grouping;

                    RedGreen = !defaults[0].ReplRedGreen;
                }
            }
            else
                projects.ElementAt(0).defaults = defaults;

            // History follows the same adopt-or-attach rule as defaults.
            if (projects.ElementAt(0).history != null)
                history = projects.ElementAt(0).history;
            else
                projects.ElementAt(0).history = history;

            // The series grid is bound only while it has no ItemsSource. This also keeps the
            // default view from getting duplicate group and sort descriptions when the method runs
            // again.
            if (myProjectSeries.ItemsSource == null)
            {
                // `project` and `series` are assigned only inside this block; on later calls they
                // keep the values from the first binding.
                project = projects.ElementAt(0);
                series = projects.ElementAt(0).series;

                myProjectSeries.AutoGenerateColumns = false;

                if (grouping)
                {
                    // GetDefaultView returns the single shared view of the collection, so this
                    // grouping and sorting apply to every binding that uses the default view.
                    // Series rows are grouped by Group and sorted by Group, then Name.
                    var @group = CollectionViewSource.GetDefaultView(series) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectSeries.ItemsSource = group;
                }
                else
                    myProjectSeries.ItemsSource = series;
            }

            // Normalizes the unit label of every series. Null and "absorption" (in any case)
            // become "absorbance", "reflection" becomes "reflectance", and any other text is left
            // alone. For example, "Reflection" becomes "reflectance" and "transmittance" stays
            // unchanged.
            for (int k = 0; k < series.Count; k++)
            {
                if (series[k].yUnit == null)
                    series[k].yUnit = "absorbance";
                else if (series[k].yUnit.ToLower().Equals("absorption"))
                    series[k].yUnit = "absorbance";
                else if (series[k].yUnit.ToLower().Equals("reflection"))
                    series[k].yUnit = "reflectance";
            }

            // Model sets follow the pattern used by every model list below. Take the project's
            // collection, or create an empty one and attach it if it is null. Fill in missing
            // fields, then bind the grid once, either grouped or plain.
            if (myProjectModelSets.ItemsSource == null)
            {
                modelsets = projects.ElementAt(0).modelsets;

                if (modelsets == null)
                {
                    modelsets = new ObservableCollection<ModelSet>();
                    projects.ElementAt(0).modelsets = modelsets;
                }

                for (int k = 0; k < modelsets.Count; k++)
                {
                    // Each model set without an ANN model collection gets an empty one, so later
                    // code can iterate it without a null check.
                    if (modelsets[k].annmodels == null) modelsets[k].annmodels = new ObservableCollection<ANNModel>();
                    // Entries without Alligator_version receive the fixed text " < 0.12.5", so the
                    // field is non-null from here on.
                    if (modelsets[k].Alligator_version == null) modelsets[k].Alligator_version = " < 0.12.5";
                }

                var ModGroups = modelsets.GroupBy(x => x.Group);


                myProjectModelSets.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(modelsets) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    // Model lists sort by Group, then Created, then Name. Series have no Created
                    // key in their sort.
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectModelSets.ItemsSource = group;
                }
                else
                    myProjectModelSets.ItemsSource = modelsets;
            }
            else if (grouping)
            {
                // When the model-set grid is already bound and grouping is on, its view is
                // refreshed so groups and sort order reflect changes since the last call. Any
                // exception from Refresh is caught and ignored.
                if (myProjectModelSets.ItemsSource is CollectionView collectionView)
                {
                    try
                    {
                        collectionView.Refresh();
                    }
                    catch { }
                }
            }

            // The model-set grid and its header are shown only when at least one set exists.
            if (modelsets.Count > 0) { myProjectModelSets.Visibility = Visibility.Visible; myProjectTB22.Visibility = Visibility.Visible; }

            // PLS models use the same bind-once pattern. Their section is myProjectData2 with
            // header myProjectTB2.
            if (myProjectModels.ItemsSource == null)
            {
                plsmodels = projects.ElementAt(0).plsmodels;

                if (plsmodels == null)
                {
                    plsmodels = new ObservableCollection<PLSModel>();
                    projects.ElementAt(0).plsmodels = plsmodels;
                }

                for (int k = 0; k < plsmodels.Count; k++)
                {
                    if (plsmodels[k].Alligator_version == null) plsmodels[k].Alligator_version = " < 0.12.5";
                }

                var ModGroups = plsmodels.GroupBy(x => x.Group);


                myProjectModels.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(plsmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectModels.ItemsSource = group;
                }
                else
                    myProjectModels.ItemsSource = plsmodels;
            }

            // A non-empty PLS list reopens its section with automatic height. Its models get the
            // same unit normalization as the series: null or "absorption" becomes "absorbance",
            // and "reflection" becomes "reflectance".
            if (plsmodels.Count > 0)
            {
                myProjectModels.Visibility = Visibility.Visible;
                myProjectTB2.Visibility = Visibility.Visible;

                myProjectData2.Height = Double.NaN;

                for (int k = 0; k < plsmodels.Count; k++)
                {
                    if (plsmodels[k].yUnit == null)
                        plsmodels[k].yUnit = "absorbance";
                    else if (plsmodels[k].yUnit.ToLower().Equals("absorption"))
                        plsmodels[k].yUnit = "absorbance";
                    else if (plsmodels[k].yUnit.ToLower().Equals("reflection"))
                        plsmodels[k].yUnit = "reflectance";
                }
            }

            // PCA models use the same pattern. They are shown through myProjectTB3 and
            // myProjectData3, and their units are normalized when the list is non-empty.
            if (myProjectPCAs.ItemsSource == null)
            {
                pcamodels = projects.ElementAt(0).pcamodels;

                if (pcamodels == null)
                {
                    pcamodels = new ObservableCollection<PCAModel>();
                    projects.ElementAt(0).pcamodels = pcamodels;
                }

                for (int k = 0; k < pcamodels.Count; k++)
                {
                    if (pcamodels[k].Alligator_version == null) pcamodels[k].Alligator_version = " < 0.12.5";
                }

                myProjectPCAs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(pcamodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectPCAs.ItemsSource = group;
                }
                else
                    myProjectPCAs.ItemsSource = pcamodels;
            }

            if (pcamodels.Count > 0)
            {
                myProjectPCAs.Visibility = Visibility.Visible;
                myProjectTB3.Visibility = Visibility.Visible;

                myProjectData3.Height = double.NaN;

                for (int k = 0; k < pcamodels.Count; k++)
                {
                    if (pcamodels[k].yUnit == null)
                        pcamodels[k].yUnit = "absorbance";
                    else if (pcamodels[k].yUnit.ToLower().Equals("absorption"))
                        pcamodels[k].yUnit = "absorbance";
                    else if (pcamodels[k].yUnit.ToLower().Equals("reflection"))
                        pcamodels[k].yUnit = "reflectance";
                }
            }


            // LOCAL models use myProjectTB3a and myProjectData3a, with version filling and unit
            // normalization as above.
            if (myProjectLOCALs.ItemsSource == null)
            {
                localmodels = projects.ElementAt(0).localmodels;

                if (localmodels == null)
                {
                    localmodels = new ObservableCollection<LOCALModel>();
                    projects.ElementAt(0).localmodels = localmodels;
                }

                for (int k = 0; k < localmodels.Count; k++)
                {
                    if (localmodels[k].Alligator_version == null) localmodels[k].Alligator_version = " < 0.12.5";
                }

                myProjectLOCALs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(localmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectLOCALs.ItemsSource = group;
                }
                else
                    myProjectLOCALs.ItemsSource = localmodels;
            }

            if (localmodels.Count > 0)
            {
                myProjectLOCALs.Visibility = Visibility.Visible;
                myProjectTB3a.Visibility = Visibility.Visible;

                myProjectData3a.Height = double.NaN;

                for (int k = 0; k < localmodels.Count; k++)
                {
                    if (localmodels[k].yUnit == null)
                        localmodels[k].yUnit = "absorbance";
                    else if (localmodels[k].yUnit.ToLower().Equals("absorption"))
                        localmodels[k].yUnit = "absorbance";
                    else if (localmodels[k].yUnit.ToLower().Equals("reflection"))
                        localmodels[k].yUnit = "reflectance";
                }
            }


            // SVM models use myProjectTB3b and myProjectData3b, with version filling and unit
            // normalization as above.
            if (myProjectSVMs.ItemsSource == null)
            {
                svmmodels = projects.ElementAt(0).svmmodels;

                if (svmmodels == null)
                {
                    svmmodels = new ObservableCollection<SVMModel>();
                    projects.ElementAt(0).svmmodels = svmmodels;
                }

                for (int k = 0; k < svmmodels.Count; k++)
                {
                    if (svmmodels[k].Alligator_version == null) svmmodels[k].Alligator_version = " < 0.12.5";
                }

                myProjectSVMs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(svmmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectSVMs.ItemsSource = group;
                }
                else
                    myProjectSVMs.ItemsSource = svmmodels;
            }

            if (svmmodels.Count > 0)
            {
                myProjectSVMs.Visibility = Visibility.Visible;
                myProjectTB3b.Visibility = Visibility.Visible;

                myProjectData3b.Height = double.NaN;

                for (int k = 0; k < svmmodels.Count; k++)
                {
                    if (svmmodels[k].yUnit == null)
                        svmmodels[k].yUnit = "absorbance";
                    else if (svmmodels[k].yUnit.ToLower().Equals("absorption"))
                        svmmodels[k].yUnit = "absorbance";
                    else if (svmmodels[k].yUnit.ToLower().Equals("reflection"))
                        svmmodels[k].yUnit = "reflectance";
                }
            }

            // Project-level ANN models use myProjectTB3d and myProjectData3d. This collection is
            // separate from the annmodels collections held by each model set.
            if (myProjectANNs.ItemsSource == null)
            {
                annmodels = projects.ElementAt(0).annmodels;

                if (annmodels == null)
                {
                    annmodels = new ObservableCollection<ANNModel>();
                    projects.ElementAt(0).annmodels = annmodels;
                }

                for (int k = 0; k < annmodels.Count; k++)
                {
                    if (annmodels[k].Alligator_version == null) annmodels[k].Alligator_version = " < 0.12.5";
                }

                myProjectANNs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(annmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectANNs.ItemsSource = group;
                }
                else
                    myProjectANNs.ItemsSource = annmodels;
            }

            if (annmodels.Count > 0)
            {
                myProjectANNs.Visibility = Visibility.Visible;
                myProjectTB3d.Visibility = Visibility.Visible;

                myProjectData3d.Height = double.NaN;

                for (int k = 0; k < annmodels.Count; k++)
                {
                    if (annmodels[k].yUnit == null)
                        annmodels[k].yUnit = "absorbance";
                    else if (annmodels[k].yUnit.ToLower().Equals("absorption"))
                        annmodels[k].yUnit = "absorbance";
                    else if (annmodels[k].yUnit.ToLower().Equals("reflection"))
                        annmodels[k].yUnit = "reflectance";
                }
            }

            // DA models get unit normalization but no Alligator_version filling. Their section is
            // myProjectTB8 with myProjectData8.
            if (myProjectDAs.ItemsSource == null)
            {
                damodels = projects.ElementAt(0).damodels;

                if (damodels == null)
                {
                    damodels = new ObservableCollection<DAModel>();
                    projects.ElementAt(0).damodels = damodels;
                }

                myProjectDAs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(damodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectDAs.ItemsSource = group;
                }
                else
                    myProjectDAs.ItemsSource = damodels;
            }

            if (damodels.Count > 0)
            {
                myProjectDAs.Visibility = Visibility.Visible;
                myProjectTB8.Visibility = Visibility.Visible;

                myProjectData8.Height = double.NaN;

                for (int k = 0; k < damodels.Count; k++)
                {
                    if (damodels[k].yUnit == null)
                        damodels[k].yUnit = "absorbance";
                    else if (damodels[k].yUnit.ToLower().Equals("absorption"))
                        damodels[k].yUnit = "absorbance";
                    else if (damodels[k].yUnit.ToLower().Equals("reflection"))
                        damodels[k].yUnit = "reflectance";
                }
            }

            // MLR models use myProjectTB3c and myProjectData3c, with version filling and unit
            // normalization.
            if (myProjectMLRs.ItemsSource == null)
            {
                mlrmodels = projects.ElementAt(0).mlrmodels;

                if (mlrmodels == null)
                {
                    mlrmodels = new ObservableCollection<MLRModel>();
                    projects.ElementAt(0).mlrmodels = mlrmodels;
                }

                for (int k = 0; k < mlrmodels.Count; k++)
                {
                    if (mlrmodels[k].Alligator_version == null) mlrmodels[k].Alligator_version = " < 0.12.5";
                }

                myProjectMLRs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(mlrmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectMLRs.ItemsSource = group;
                }
                else
                    myProjectMLRs.ItemsSource = mlrmodels;
            }

            if (mlrmodels.Count > 0)
            {
                myProjectMLRs.Visibility = Visibility.Visible;
                myProjectTB3c.Visibility = Visibility.Visible;

                myProjectData3c.Height = double.NaN;

                for (int k = 0; k < mlrmodels.Count; k++)
                {
                    if (mlrmodels[k].yUnit == null)
                        mlrmodels[k].yUnit = "absorbance";
                    else if (mlrmodels[k].yUnit.ToLower().Equals("absorption"))
                        mlrmodels[k].yUnit = "absorbance";
                    else if (mlrmodels[k].yUnit.ToLower().Equals("reflection"))
                        mlrmodels[k].yUnit = "reflectance";
                }
            }

            // T models get version filling but no unit normalization. Their section is
            // myProjectTB4 with myProjectData4.
            if (myProjectTMs.ItemsSource == null)
            {
                tmodels = projects.ElementAt(0).tmodels;

                if (tmodels == null)
                {
                    tmodels = new ObservableCollection<TModel>();
                    projects.ElementAt(0).tmodels = tmodels;
                }

                for (int k = 0; k < tmodels.Count; k++)
                {
                    if (tmodels[k].Alligator_version == null) tmodels[k].Alligator_version = " < 0.12.5";
                }

                myProjectTMs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(tmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectTMs.ItemsSource = group;
                }
                else
                    myProjectTMs.ItemsSource = tmodels;
            }

            if (tmodels.Count > 0)
            {
                myProjectTMs.Visibility = Visibility.Visible;

                myProjectTB4.Visibility = Visibility.Visible;
                myProjectData4.Height = double.NaN;
            }

            // Calc models get neither version filling nor unit normalization. Their section is
            // myProjectTB5 with myProjectData5.
            if (myProjectCalcs.ItemsSource == null)
            {
                calcmodels = projects.ElementAt(0).calcmodels;

                if (calcmodels == null)
                {
                    calcmodels = new ObservableCollection<CalcModel>();
                    projects.ElementAt(0).calcmodels = calcmodels;
                }

                myProjectCalcs.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(calcmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectCalcs.ItemsSource = group;
                }
                else
                    myProjectCalcs.ItemsSource = calcmodels;
            }

            if (calcmodels.Count > 0)
            {
                myProjectCalcs.Visibility = Visibility.Visible;
                myProjectTB5.Visibility = Visibility.Visible;

                myProjectData5.Height = double.NaN;
            }

            // Filters are bound like the model lists and shown through myProjectTB6 and
            // myProjectData6 when there is at least one.
            if (myProjectFilters.ItemsSource == null)
            {
                filters = projects.ElementAt(0).filters;

                if (filters == null)
                {
                    filters = new ObservableCollection<Filter>();
                    projects.ElementAt(0).filters = filters;
                }

                myProjectFilters.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(filters) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectFilters.ItemsSource = group;
                }
                else
                    myProjectFilters.ItemsSource = filters;
            }

            if (filters.Count > 0)
            {
                myProjectFilters.Visibility = Visibility.Visible;
                myProjectTB6.Visibility = Visibility.Visible;

                myProjectData6.Height = double.NaN;
            }

            // SC models get version filling but no unit normalization. Their section is
            // myProjectTB7 with myProjectData7.
            if (myProjectSCModels.ItemsSource == null)
            {
                scmodels = projects.ElementAt(0).scmodels;

                if (scmodels == null)
                {
                    scmodels = new ObservableCollection<SCModel>();
                    projects.ElementAt(0).scmodels = scmodels;
                }

                for (int k = 0; k < scmodels.Count; k++)
                {
                    if (scmodels[k].Alligator_version == null) scmodels[k].Alligator_version = " < 0.12.5";
                }

                myProjectSCModels.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(scmodels) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    myProjectSCModels.ItemsSource = group;
                }
                else
                    myProjectSCModels.ItemsSource = scmodels;
            }

            if (scmodels.Count > 0)
            {
                myProjectSCModels.Visibility = Visibility.Visible;
                myProjectTB7.Visibility = Visibility.Visible;

                myProjectData7.Height = double.NaN;
            }

            // User groups are not bound to a grid here; they are only created if missing and
            // attached to the project.
            usergroups = projects.ElementAt(0).usergroups;
            if (usergroups == null)
            {
                usergroups = new ObservableCollection<UserGroup>();
                projects.ElementAt(0).usergroups = usergroups;
            }

            // Group editing buttons are enabled, but client saving is disabled and the warning is
            // shown. The owner checks further down re-enable saving and hide the warning when they
            // grant access.
            NetAddUserGroup.IsEnabled = true;
            NetChangeUserGroup.IsEnabled = true;
            NetRemoveUserGroup.IsEnabled = true;
            NetClientsSave.IsEnabled = false;
            NetWarning.Visibility = Visibility.Visible;

            // Validations are bound once like the model lists, but no section visibility depends
            // on them.
            if (Validations.ItemsSource == null)
            {

                validations = projects.ElementAt(0).validations;

                if (validations == null)
                {
                    validations = new ObservableCollection<Validation>();
                    projects.ElementAt(0).validations = validations;
                }

                Validations.AutoGenerateColumns = false;

                if (grouping)
                {
                    var @group = CollectionViewSource.GetDefaultView(validations) as CollectionView;
                    @group.GroupDescriptions.Add(new PropertyGroupDescription("Group"));

                    @group.SortDescriptions.Clear();
                    @group.SortDescriptions.Add(new SortDescription("Group", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Created", ListSortDirection.Ascending));
                    @group.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

                    Validations.ItemsSource = group;
                }
                else
                    Validations.ItemsSource = validations;
            }
            
            // Prediction needs at least one series and at least one PLS, LOCAL, SVM, ANN, MLR, DA,
            // PCA or model-set entry; T, calc, filter and SC models do not count. Validation
            // additionally needs some series with at least one constituent. This method only
            // enables these two controls and never disables them.
            if (plsmodels.Count > 0 || localmodels.Count > 0 || svmmodels.Count > 0 || annmodels.Count > 0 || mlrmodels.Count > 0 || damodels.Count > 0 || pcamodels.Count > 0 || modelsets.Count > 0)
            {
                if (series.Count > 0)
                {
                    myPrediction.IsEnabled = true;

                    for (int k = 0; k < series.Count; k++)
                    {
                        if (series.ElementAt(k).constituents.Count > 0) myValidation.IsEnabled = true;
                    }
                }
            }

            double MhP = this.ActualHeight;     // window size
            double StH = 0.0;

            int noobj = 0;

            // Sums ActualHeight of each child of myProjectDataa after the first, casting each to
            // StackPanel, and counts them in noobj. noobj is reset right after and reused for a
            // different count.
            for (int k = 1; k < this.myProjectDataa.GetChildObjects().Count(); k++)
            {
                noobj += 1;
                StH += (this.myProjectDataa.GetChildObjects().ElementAt(k) as StackPanel).ActualHeight;
            }
            
            // The per-list counts are in a fixed order that the index checks below depend on: 0
            // model sets, 1 PLS, 2 MLR, 3 LOCAL, 4 SVM, 5 ANN, 6 DA, 7 PCA, 8 T models.
            int[] nomodels = new int[] { modelsets.Count, plsmodels.Count, mlrmodels.Count, localmodels.Count, svmmodels.Count, annmodels.Count, damodels.Count, pcamodels.Count, tmodels.Count };

            noobj = 0;
            // noobj becomes the number of lists with more than five entries.
            for (int k = 0; k < nomodels.Length; k++)
                if (nomodels[k] > 5) noobj += 1;

            // The caps depend on how many lists are long. With fewer than three long lists, the
            // series area is capped at 600 and each long list at 450. With three or four, the caps
            // are 450 and 400. With five or more, no cap is set here. For example, counts
            // {0,8,0,0,0,0,0,12,0} give noobj 2, so myProjectData2 and myProjectData3 get
            // MaxHeight 450.
            if (noobj < 3)
            {
                myProjectData1.MaxHeight = 600;

                if (nomodels[0] > 5) myProjectData22.MaxHeight = 450;
                if (nomodels[1] > 5) myProjectData2.MaxHeight = 450;
                if (nomodels[2] > 5) myProjectData3c.MaxHeight = 450;
                if (nomodels[3] > 5) myProjectData3a.MaxHeight = 450;
                if (nomodels[4] > 5) myProjectData3b.MaxHeight = 450;
                if (nomodels[5] > 5) myProjectData3d.MaxHeight = 450;
                if (nomodels[6] > 5) myProjectData8.MaxHeight = 450;
                if (nomodels[7] > 5) myProjectData3.MaxHeight = 450;
                if (nomodels[8] > 5) myProjectData4.MaxHeight = 450;
            }
            else if (noobj < 5)
            {
                myProjectData1.MaxHeight = 450;

                if (nomodels[0] > 5) myProjectData22.MaxHeight = 400;
                if (nomodels[1] > 5) myProjectData2.MaxHeight = 400;
                if (nomodels[2] > 5) myProjectData3c.MaxHeight = 400;
                if (nomodels[3] > 5) myProjectData3a.MaxHeight = 400;
                if (nomodels[4] > 5) myProjectData3b.MaxHeight = 400;
                if (nomodels[5] > 5) myProjectData3d.MaxHeight = 400;
                if (nomodels[6] > 5) myProjectData8.MaxHeight = 400;
                if (nomodels[7] > 5) myProjectData3.MaxHeight = 400;
                if (nomodels[8] > 5) myProjectData4.MaxHeight = 400;
            }

            // Export, owner change and user-group import start disabled; only the owner checks
            // below can enable them.
            ExPortOption.IsEnabled = false;
            ChangeOwnerOption.IsEnabled = false;
            ImportUserGroup.IsEnabled = false;

            // em holds the decrypted owner text split on '.'. It stays null if decryption throws.
            string[] em = null;

            // A null owner is replaced with the key of the first PLS model. If there are no PLS
            // models, or that key is null, the owner is instead built from key[0] and key[1]
            // joined by '.' with three more dots appended, then encrypted with crypt.
            if (project.Owner == null)
            {
                if (plsmodels.Count > 0)
                {
                    project.Owner = plsmodels.ElementAt(0).key;

                    if (project.Owner == null)
                        project.Owner = Encryption.SimpleEncrypt(key[0] + "." + key[1] + ".." + ".", crypt, crypt, null);
                }
                else
                    project.Owner = Encryption.SimpleEncrypt(key[0] + "." + key[1] + ".." + ".", crypt, crypt, null);
            }
            else if (project.Owner.Length < 10)
            {
                // An owner shorter than ten characters is replaced by the same rule as a null
                // owner.
                if (plsmodels.Count > 0)
                {
                    project.Owner = plsmodels.ElementAt(0).key;

                    if (project.Owner == null)
                        project.Owner = Encryption.SimpleEncrypt(key[0] + "." + key[1] + ".." + ".", crypt, crypt, null);
                }
                else
                    project.Owner = Encryption.SimpleEncrypt(key[0] + "." + key[1] + ".." + ".", crypt, crypt, null);
            }

            // Decryption uses auth. Any exception is swallowed, which leaves em null; then every
            // owner-based branch fails and only SuperUser can enable the options.
            try { em = Encryption.SimpleDecrypt(project.Owner, auth, auth, 0).Split('.'); } catch { }

            // Owner1 is shown on a red background; the background changes only when one of the
            // checks below grants access.
            myProjectOwner.Text = project.Owner1;
            myProjectOwner.Background = System.Windows.Media.Brushes.Red;

            // When the first field holds a ';'-separated list, the second field is split the same
            // way and entries are paired by index. The key matches if "key[0].key[1]" equals any
            // "op[i].qp[i]". For example, em[0] "a;b" with em[1] "x;y" accepts the keys (a,x) and
            // (b,y), but not (a,y).
            if (em != null && em[0].Contains(";"))
            {
                bool found = false;
                string[] op = em[0].Split(';');
                string[] qp = em[1].Split(';');
                for (int i = 0; i < op.Length; ++i) {
                    if ((key[0] + "." + key[1]) == (op[i] + "." + qp[i])) { 
                        found = true;
                    }
                }
                if (found)
                {
                    ExPortOption.IsEnabled = true;
                    ChangeOwnerOption.IsEnabled = true;
                    ImportUserGroup.IsEnabled = true;
                    NetClientsSave.IsEnabled = true;
                    NetWarning.Visibility = Visibility.Hidden;
                    myProjectOwner.Background = FindResource("SystemColor") as SolidColorBrush;
                }
            }
            // Access is also granted when the first two fields equal key[0] and key[1] exactly, or
            // when both fields are empty. This chain runs independently of the list check above.
            if ((em != null && key[0] == em[0] && key[1] == em[1]))
            {
                ExPortOption.IsEnabled = true;
                ChangeOwnerOption.IsEnabled = true;
                ImportUserGroup.IsEnabled = true;
                NetClientsSave.IsEnabled = true;
                NetWarning.Visibility = Visibility.Hidden;
                myProjectOwner.Background = FindResource("SystemColor") as SolidColorBrush;
            }
            else if (em != null && em[0] == "" && em[1] == "")
            {
                ExPortOption.IsEnabled = true;
                ChangeOwnerOption.IsEnabled = true;
                ImportUserGroup.IsEnabled = true;
                NetClientsSave.IsEnabled = true;
                NetWarning.Visibility = Visibility.Hidden;
                myProjectOwner.Background = FindResource("SystemColor") as SolidColorBrush;
            }
            else if (SuperUser)
            {
                ExPortOption.IsEnabled = true;
                ChangeOwnerOption.IsEnabled = true;
                ImportUserGroup.IsEnabled = true;
                NetClientsSave.IsEnabled = true;
                NetWarning.Visibility = Visibility.Hidden;
                myProjectOwner.Background = System.Windows.Media.Brushes.Orange;
            }

            // The stored defaults are pushed into the settings controls. The else branch further
            // down sets fixed checkbox states when the list is empty.
            if (defaults.Count > 0)
            {
                // SerialCheck selects one of three radio buttons: 2 selects the default button, 1
                // the ISI button, and 0 the no-check button. Any other value selects none of them.
                if (defaults.ElementAt(0).SerialCheck == 2)
                    mySCDefault.IsChecked = true;
                else if (defaults.ElementAt(0).SerialCheck == 1)
                    mySCISI.IsChecked = true;
                else if (defaults.ElementAt(0).SerialCheck == 0)
                    mySCno.IsChecked = true;

                // With SerialCheck 0, column index 3 is hidden on the series grid and on eight
                // model grids, so each of these grids must define at least four columns.
                if (defaults.ElementAt(0).SerialCheck == 0)
                {
                    myProjectSeries.Columns[3].Visibility = Visibility.Hidden;

                    myProjectModelSets.Columns[3].Visibility = Visibility.Hidden;
                    myProjectModels.Columns[3].Visibility = Visibility.Hidden;
                    myProjectMLRs.Columns[3].Visibility = Visibility.Hidden;
                    myProjectLOCALs.Columns[3].Visibility = Visibility.Hidden;
                    myProjectSVMs.Columns[3].Visibility = Visibility.Hidden;
                    myProjectANNs.Columns[3].Visibility = Visibility.Hidden;
                    myProjectDAs.Columns[3].Visibility = Visibility.Hidden;
                    myProjectPCAs.Columns[3].Visibility = Visibility.Hidden;
                }

                // DisplayOutlier is read as a bit mask: 32 CD, 16 X, 8 L, 4 T2, 2 NH, 1 GH. Every
                // box starts checked and is cleared when its bit is 0. For example, 5 (binary 101)
                // keeps GH and T2 and clears NH, L, X and CD, while 127 keeps all six.
                myDisGH.IsChecked = true;
                myDisNH.IsChecked = true;
                myDisT2.IsChecked = true;
                myDisL.IsChecked = true;
                myDisX.IsChecked = true;
                myDisCD.IsChecked = true;

                if (defaults.ElementAt(0).DisplayOutlier % 64 < 32) myDisCD.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 32 < 16) myDisX.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 16 < 8) myDisL.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 8 < 4) myDisT2.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 4 < 2) myDisNH.IsChecked = false;
                if (defaults.ElementAt(0).DisplayOutlier % 2 < 1) myDisGH.IsChecked = false;

                // ApplyOutlier uses bit 64 for T, 32 for CD, 4 for T2, 2 for NH and 1 for GH; bits
                // 8 and 16 are not read here. For example, 127 checks all five boxes, and 65
                // checks only T and GH.
                myAppT.IsChecked = true;
                myAppGH.IsChecked = true;
                myAppNH.IsChecked = true;
                myAppT2.IsChecked = true;
                myAppCD.IsChecked = true;

                if (defaults.ElementAt(0).ApplyOutlier % 128 < 64) myAppT.IsChecked = false;
                if (defaults.ElementAt(0).ApplyOutlier % 64 < 32) myAppCD.IsChecked = false;
                if (defaults.ElementAt(0).ApplyOutlier % 8 < 4) myAppT2.IsChecked = false;
                if (defaults.ElementAt(0).ApplyOutlier % 4 < 2) myAppNH.IsChecked = false;
                if (defaults.ElementAt(0).ApplyOutlier % 2 < 1) myAppGH.IsChecked = false;

                // Zeroing and Grouping can only check their boxes here. A false stored value
                // leaves the box in whatever state it already had.
                if (defaults.ElementAt(0).Zeroing)
                {
                    myZeroing.IsChecked = true;
                }

                if (defaults.ElementAt(0).Grouping)
                {
                    myGrouping.IsChecked = true;
                }

                // myRedGreen is cleared first, so afterwards it mirrors ReplRedGreen exactly.
                myRedGreen.IsChecked = false;
                if (defaults.ElementAt(0).ReplRedGreen)
                {
                    myRedGreen.IsChecked = true;
                }

                myDecimalsResults.Value = defaults.ElementAt(0).DecimalsResults;
                myDecimalsOutliers.Value = defaults.ElementAt(0).DecimalsOutlier;

                myMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString();

                mySeparator.Text = defaults.ElementAt(0).Separator;
                // A tab separator is displayed as "TAB". Any other separator is shown as stored.
                if (defaults.ElementAt(0).Separator == "\t") mySeparator.Text = "TAB";

                // The limit controls show the raw stored values. The window fields below replace
                // anything under 0.001 with a fallback: Tlimit 2.5, GHlimit 3.0, NHlimit 1.2,
                // TlimitC 3.0, GHlimitC 8.0. Newly created defaults never set Tlimit or TlimitC,
                // so those read 0 and become 2.5 and 3.0.
                myGHlimit.Value = defaults.ElementAt(0).GHlimit;
                myNHlimit.Value = defaults.ElementAt(0).NHlimit;
                myCooklimit.SelectedIndex = defaults[0].CDlimitInd;

                Tlimit = defaults.ElementAt(0).Tlimit;
                GHlimit = defaults.ElementAt(0).GHlimit;
                NHlimit = defaults.ElementAt(0).NHlimit;
                if (Tlimit < 0.001) Tlimit = 2.5;
                if (GHlimit < 0.001) GHlimit = 3.0;
                if (NHlimit < 0.001) NHlimit = 1.2;

                TlimitC = defaults.ElementAt(0).TlimitC;
                GHlimitC = defaults.ElementAt(0).GHlimitC;
                if (TlimitC < 0.001) TlimitC = 3.0;
                if (GHlimitC < 0.001) GHlimitC = 8.0;

                // The significance combobox index is 1 for 0.05, 2 for 0.01, 3 for 0.001, 4 for
                // 1.00, 5 for 0.00, and 0 for any other value. The comparison is exact, so only
                // these literal values match. The validation combobox copies the same index.
                sig_level = defaults.ElementAt(0).Sig_Level;
                Sig_level.SelectedIndex = 0;
                if (sig_level == 0.05)
                    Sig_level.SelectedIndex = 1;
                if (sig_level == 0.01)
                    Sig_level.SelectedIndex = 2;
                if (sig_level == 0.001)
                    Sig_level.SelectedIndex = 3;
                if (sig_level == 1.00)
                    Sig_level.SelectedIndex = 4;
                if (sig_level == 0.00)
                    Sig_level.SelectedIndex = 5;
                Sig_level_Val.SelectedIndex = Sig_level.SelectedIndex;

                // Plot choices and the separator are copied into window fields for use outside the
                // settings controls.
                ValPlotSelected = defaults.ElementAt(0).ValPlotSelected;
                ValPlotStyle = defaults.ElementAt(0).ValPlotStyle;
                separator = defaults.ElementAt(0).Separator;

                // The prediction option handlers are called directly with null sender and
                // arguments, and UseAll is then set to match the chosen mode.
                if (defaults.ElementAt(0).PredictionAutoAddModel)
                {
                    OnPreOptAll(null, null);
                    UseAll.IsChecked = true;
                }
                else
                {
                    OnPreOptOne(null, null);
                    UseAll.IsChecked = false;
                }

                // NotCaseSensitive is stored as the inverse of ValidationCaseSensitive.
                if (defaults.ElementAt(0).ValidationCaseSensitive)
                    NotCaseSensitive = false;
                else
                    NotCaseSensitive = true;
            }
            else
            {
                // With no stored defaults, all six display boxes and four apply boxes are checked
                // (myAppT is not touched). Zeroing and the default serial check are selected, and
                // the project's Mode is set to "DefaultMode".
                myDisGH.IsChecked = true;
                myDisNH.IsChecked = true;
                myDisT2.IsChecked = true;
                myDisL.IsChecked = true;
                myDisX.IsChecked = true;
                myDisCD.IsChecked = true;

                myAppGH.IsChecked = true;
                myAppNH.IsChecked = true;
                myAppT2.IsChecked = true;
                myAppCD.IsChecked = true;

                myZeroing.IsChecked = true;

                mySCDefault.IsChecked = true;

                project.Mode = "DefaultMode";
            }
            // Settings and history become available once a project has been read, and the
            // project's name and description are copied into the header fields.
            ProjectSettings.IsEnabled = true;
            ProjectHistory.IsEnabled = true;
            myProject.Content = "Home";

            myProjectName.Text = project.Name;
            myProjectDescription.Text = project.Description;
        }
    }
}
