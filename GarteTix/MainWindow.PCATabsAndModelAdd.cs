/*
 * Handles the PCA tabs of the main window: finding the controls of the selected PCA tab, adding
 * PCA models to model sets, converting a PCA model into a one-component PredictionNew, marking
 * samples in the 3D score view, and copying the sample table to the clipboard.
 * TabControl_PCAs_SelChanged walks the selected tab's control tree and stores the controls it
 * finds in window fields such as myPCASampleList, PCA3Dx/PCA3Dy/PCA3Dz, PCAcanvasOn3D and the plot
 * views. OnPCASampleListSelChanged and OnPCASampleListCopy work on those fields, so they act on
 * whichever tab was last bound. OnPCAModelAdd works on the shared modelsets collection and rebinds
 * myProjectModelSets to it after a change.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Shell;
using System.Xaml;
using System.Xml.Schema;
using GarteTix;
using RDotNet;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using System.Windows.Documents;
using PdfSharpCore.Pdf;
using MahApps.Metro.Controls;
using Microsoft.Scripting.Hosting;
using IronPython.Hosting;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using OxyPlot.Wpf;
using OxyPlot;
using HelixToolkit.Wpf;
using System.Windows.Threading;
using System.Speech.Synthesis;
using Renci.SshNet;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Series;
using System.Security.AccessControl;
using System.Security.Policy;
using System.IO.Ports;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Rebinds the window's PCA control fields to the controls inside the newly selected tab,
        /// then calls OnPCASelect, which runs after every field has been reassigned. When no tab is
        /// selected, OnProjectOpen runs instead and nothing is rebound. Controls are matched by
        /// type and, for most of them, by their Name. When several controls match, the one found
        /// last in child order wins.
        /// </summary>
        private void TabControl_PCAs_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            if(TabControl_PCAs.SelectedItem == null)
            {
                OnProjectOpen(sender, null);
                return;
            }

            // The selected tab's content is cast directly, so content that is not a Grid throws
            // InvalidCastException rather than being skipped.
            Grid gd = (System.Windows.Controls.Grid)((TabItem)TabControl_PCAs.SelectedItem).Content;
            for(int i = 0; i < gd.Children.Count; i++)
            {
                DataGrid datagrid = gd.Children[i] as DataGrid;
                // Any DataGrid sitting directly in the tab's top-level grid becomes the model
                // list, whatever its name.
                if (datagrid != null) myPCAModelList = datagrid;

                Grid grid = gd.Children[i] as Grid;
                if(grid != null)
                {
                    // Only TabControls inside nested grids are searched. Each of their TabItems
                    // may hold a Grid of controls, a DataGrid or a PlotView, and each case is
                    // handled below.
                    foreach (TabControl tabcontrol in grid.Children.OfType<TabControl>())
                    {
                        for (int j1 = 0; j1 < tabcontrol.Items.Count; j1++)
                        {
                            TabItem ti = tabcontrol.Items[j1] as TabItem;
                            if(ti != null)
                            {
                                Grid grid1 = ti.Content as Grid;
                                if(grid1 != null)
                                {
                                    for (int j = 0; j < grid1.Children.Count; j++)
                                    {
                                        NumericUpDown nud = grid1.Children[j] as NumericUpDown;
                                        if (nud != null && nud.Name == "PCA3Dx") PCA3Dx = nud;
                                        else if(nud != null && nud.Name == "PCA3Dy") PCA3Dy = nud;
                                        else if(nud != null && nud.Name == "PCA3Dz") PCA3Dz = nud;

                                        TextBox tb = grid1.Children[j] as TextBox;
                                        if(tb != null && tb.Name == "PCAHitPosition") PCAHitPosition = tb;
                                        else if(tb != null && tb.Name == "PCAHitSample") PCAHitSample = tb;
                                        else if(tb != null && tb.Name == "PCAHitSampleDate") PCAHitSampleDate = tb;

                                        DataGrid dg = grid1.Children[j] as DataGrid;
                                        // Unlike the other lookups, this one takes any DataGrid in
                                        // the inner grid without checking its name, so the last
                                        // DataGrid child becomes PCAHitLab.
                                        if (dg != null) PCAHitLab = dg;

                                        HelixViewport3D hv = grid1.Children[j] as HelixViewport3D;
                                        if (hv != null && hv.Name == "PCAcanvasOn3D")
                                        {
                                            PCAcanvasOn3D = hv;

                                            // Every ScatterPlotVisual3D child is visited and the
                                            // last one is kept. OnPCASampleListSelChanged adds
                                            // ScatterPlotVisual3D layers to this same viewport, so
                                            // after samples have been marked, the most recently
                                            // added layer is the one picked here.
                                            for (int j3 = 0; j3 < hv.Children.Count; j3++)
                                            {
                                                ScatterPlotVisual3D spl3d = hv.Children[j3] as ScatterPlotVisual3D;
                                                if (spl3d != null)
                                                {
                                                    PCAcanvas3D = spl3d;
                                                }
                                            }
                                        }

                                        // A TabControl nested inside the inner grid is searched
                                        // one level deep for DataGrid tabs. These are told apart
                                        // only by the names List_of_PCA_Samples and FactorList2.
                                        TabControl tc = grid1.Children[j] as TabControl;
                                        if(tc != null)
                                        {
                                            for(int j2 = 0; j2 < tc.Items.Count; j2++)
                                            {
                                                TabItem ti1 = tc.Items[j2] as TabItem;
                                                if(ti1 != null)
                                                {
                                                    DataGrid dg1 = ti1.Content as DataGrid;
                                                    if(dg1 != null && dg1.Name == "List_of_PCA_Samples") myPCASampleList = dg1;
                                                    else if(dg1 != null && dg1.Name == "FactorList2") myPCAFactorList = dg1;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The same two sample and factor lists are also accepted when a
                                // DataGrid is the TabItem's content directly rather than inside a
                                // grid.
                                DataGrid dg11 = ti.Content as DataGrid;
                                if (dg11 != null && dg11.Name.ToString() == "List_of_PCA_Samples") myPCASampleList = dg11;
                                else if (dg11 != null && dg11.Name.ToString() == "FactorList2") myPCAFactorList = dg11;

                                OxyPlot.Wpf.PlotView plt = ti.Content as OxyPlot.Wpf.PlotView;
                                if (plt != null)
                                {
                                    if (plt.Name.ToString() == "Graph_of_PCA_Loadings") myPCALoadingsData = plt;
                                    else if (plt.Name.ToString() == "Graph_of_PCA_Scores") myPCAScores = plt;
                                }
                            }
                        }
                    }
                }
            }
            OnPCASelect();
        }

        /// <summary>
        /// Adds the PCA models selected in myProjectPCAs either to a new model set or to an
        /// existing one that the user picks. Models whose key is null are reported and left out.
        /// When none remain, the method returns without showing the set picker.
        /// </summary>
        private void OnPCAModelAdd(object sender, RoutedEventArgs e)
        {
            ObservableCollection<PCAModel> List = new ObservableCollection<PCAModel>();

            if (myProjectPCAs.SelectedItem is PCAModel)
            {
                foreach (PCAModel item in myProjectPCAs.SelectedItems)
                {
                    if (item.key != null)
                        List.Add(item);
                    else
                        OnInformation("PCA imported from ISI (" + item.Name + ") cannot be added to a model set.");
                }

                if (List.Count == 0)
                    return;

                // Builds display strings of the form Name or Name (group: G). These strings are
                // sorted before the create option is inserted, so index 0 is the create option and
                // every higher index points into the sorted names.
                List<string> ms = new List<string>();
                foreach (ModelSet item in modelsets)
                {
                    if (item.Group.Length > 0) ms.Add(item.Name + " (group: " + item.Group + ")");
                    else ms.Add(item.Name);

                }
                Modelset_Selection w1 = new Modelset_Selection();
                w1.list = ms.OrderBy(j => j).ToList();
                w1.list.Insert(0, "create a new model set");
                w1.Machine.Focus();
                w1.display();
                if (w1.ShowDialog() == true)
                {
                    // Index 0 means create a new set. The Question dialog is reused by hiding and
                    // showing its fields: the name goes in myName, the description in myID and the
                    // group in myGroups. Rows r03 and r05 are collapsed to zero height.
                    if (w1.index == 0)
                    {
                        Question w = new Question();
                        w.Title = "Enter details for new model set?";
                        w.SkipLbL.Visibility = Visibility.Visible;
                        w.SkipLbL.Content = "Name";
                        w.mySkip.Visibility = Visibility.Hidden;
                        w.myName.Visibility = Visibility.Visible;
                        w.myName.Focus();
                        w.StartLbL.Content = "Description:";
                        w.myStart.Visibility = Visibility.Hidden;
                        w.myID.Visibility = Visibility.Visible;
                        w.GroupLbL.Content = "Group:";
                        w.GroupLbL.Visibility = Visibility.Visible;
                        w.myGroup.Visibility = Visibility.Hidden;
                        w.myGroups.Visibility = Visibility.Visible;

                        // The HashSet removes duplicate group names, and the empty string stays as
                        // the first entry so that no group is the preselected choice. For example,
                        // groups "A", "A " and "" yield the choices "", "A".
                        HashSet<string> temp = new HashSet<string>();
                        temp.Add("");
                        for (int i = 0; i < modelsets.Count; i++)
                        {
                            temp.Add(modelsets.ElementAt(i).Group.Trim());
                        }
                        w.myGroups.ItemsSource = temp;
                        w.myGroups.SelectedIndex = 0;

                        w.r03.Height = new GridLength(0);
                        w.r05.Height = new GridLength(0);
                        w.c0.Width = new GridLength(150);
                        w.Width = 410;

                        w.ListLbL.Visibility = Visibility.Visible;
                        w.ListLbL.Content = "Model sets in project:";
                        w.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        w.myListSC.Visibility = Visibility.Visible;
                        w.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        w.checkname = true;
                        w.myList.Children.Clear();
                        // Lists the names of project.modelsets in the dialog so the user can see
                        // the existing set names while typing a new one.
                        for (int i = 0; i < project.modelsets.Count; i++)
                        {
                            w.myList.Children.Add(new TextBox { Text = project.modelsets.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                        }

                        w.myName.Focus();
                        if (w.ShowDialog() == true)
                        {
                            ModelSet ms1 = new ModelSet();
                            ms1.Name = w.myName.Text;
                            ms1.Description = w.myID.Text;
                            ms1.Group = w.myGroups.Text;
                            ms1.Created = DateTime.Now;
                            if (ms1.pcamodels == null) ms1.pcamodels = new ObservableCollection<PCAModel>();

                            // The master-number check runs only while the new set's Mn is not
                            // "different" and its Nc is above zero. Answering No returns before
                            // the set is added to modelsets, so nothing from this dialog is
                            // stored.
                            for (int i2 = 0; i2 < List.Count; i2++)
                            {
                                if (ms1.Mn != "different" && ms1.Nc > 0 && ms1.Mn != List.ElementAt(i2).Mn)
                                {
                                    if (System.Windows.MessageBox.Show("Master numbers of model set '" + ms1.Mn + "' \r\nand model to be added '" + List.ElementAt(i2).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == System.Windows.MessageBoxResult.No) return;
                                }
                                ms1.pcamodels.Add(List.ElementAt(i2));
                            }

                            // The set is added only after all chosen models have been placed in
                            // it. Reassigning ItemsSource then refreshes the model-set list.
                            modelsets.Add(ms1);

                            myProjectModelSets.ItemsSource = modelsets;
                        }
                    }
                    else if (w1.index > 0)
                    {
                        // Removes the group suffix to recover the set name, for example "Wheat
                        // (group: Lab A)" becomes "Wheat". The test for a result above zero also
                        // leaves a name untouched when " (group:" would start at position 0.
                        string selection = w1.list[w1.index];
                        if (selection.LastIndexOf(" (group:") > 0) selection = selection.Substring(0, selection.LastIndexOf(" (group:")).Trim();
                        // j starts at 0, so if no set name matches, the first set in modelsets is
                        // used. If two sets share a name, the last match wins.
                        int j = 0;
                        for (int j2 = 0; j2 < modelsets.Count; j2++)
                        {
                            if (modelsets[j2].Name == selection) j = j2;
                        }

                        for (int i = 0; i < List.Count; i++)
                        {
                            if (modelsets.ElementAt(j).pcamodels == null) modelsets.ElementAt(j).pcamodels = new ObservableCollection<PCAModel>();

                            // A set that holds no models of any kind accepts the model without a
                            // master-number check. Otherwise the model's Mn must equal the set's,
                            // unless the set's Mn is "different".
                            if (modelsets.ElementAt(j).models.Count == 0 && modelsets.ElementAt(j).localmodels.Count == 0 &&
                                modelsets.ElementAt(j).mlrmodels.Count == 0 && modelsets.ElementAt(j).svmmodels.Count == 0 &&
                                modelsets.ElementAt(j).annmodels.Count == 0 && modelsets.ElementAt(j).pcamodels.Count == 0) { }
                            else if (modelsets.ElementAt(j).Mn != "different" && modelsets.ElementAt(j).Mn != List.ElementAt(i).Mn)
                            {
                                // Answering No returns at once. Models already added in earlier
                                // passes of this loop stay in the set, and ItemsSource is not
                                // reassigned.
                                if (System.Windows.MessageBox.Show("Master numbers of model set '" + modelsets.ElementAt(j).Mn + "'\r\nand model to be added '" + List.ElementAt(i).Mn + "' don't match.\r\n\r\nContinue anyway?", "Question", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                                    return;
                            }
                            // Duplicates are detected by UID. A duplicate is skipped with a
                            // warning, and the loop then continues with the next selected model.
                            bool dbl = false;
                            for (int j3 = 0; j3 < modelsets.ElementAt(j).pcamodels.Count; j3++)
                            {
                                if (modelsets.ElementAt(j).pcamodels[j3].UID == List[i].UID) dbl = true;
                            }
                            if (!dbl) modelsets.ElementAt(j).pcamodels.Add(List.ElementAt(i));
                            else OnWarning("PCA model '" + List.ElementAt(i).Name + "' already part of model set '" + modelsets.ElementAt(j).Name + "'.\nOperation stopped.");
                        }
                        myProjectModelSets.ItemsSource = modelsets;
                    }
                }
                else OnInformation("No model set selected.");
            }
            else OnInformation("No PCA model selected.");
        }

        /// <summary>
        /// Packs a PCAModel into a PredictionNew with exactly one component (nc = 1). Every
        /// per-component array therefore has length 1, and the model's values go into slot 0.
        /// Weights, scores and calibration sample names are copied as float arrays nested by
        /// component where the structure needs it.
        /// </summary>
        private PredictionNew PCAModel2nmdl(PCAModel pmodel)
        {
            PredictionNew item = new PredictionNew();
            
            item.nc = 1;

            item.sw = new float[1];
            item.ew = new float[1];
            item.wi = new float[1];
            item.nw = new int[1];
            item.nw1 = new int[1];
            item.sn = new string[1];
            item.mn = new string[1];

            item.scatt = new int[item.nc];
            item.signal = new int[item.nc];
            item.scatt2 = new int[item.nc];
            item.signal2 = new int[item.nc];
            item.mscmean = new float[item.nc][];
            item.emsc_vector = new float[item.nc][];
            item.der = new int[item.nc, 5];
            item.der2 = new int[item.nc, 5];
            item.xUnit = new string[1];
            item.yUnit = new string[1];
            item.transx = new float[1];
            item.rf = new int[1];
            item.range = new float[1][];
            item.UID = new string[1];

            item.sw[0] = pmodel.Sw;
            item.ew[0] = pmodel.Ew;
            item.nw[0] = pmodel.Nw;
            item.nw1[0] = pmodel.Dc;
            item.sn[0] = pmodel.Sn;
            item.mn[0] = pmodel.Mn;
            item.rf[0] = pmodel.Rf;
            item.range[0] = pmodel.Range;
            item.transx[0] = pmodel.TransformX;

            // Zeroing is only switched on here, from the myZeroing checkbox. When the box is
            // unchecked, the field keeps whatever value PredictionNew gives it.
            if (myZeroing.IsChecked == true) item.zeroing = true;
            item.pcascatt = pmodel.Scatter;
            item.scatt[0] = pmodel.Scatter;
            item.pcader = pmodel.Der;
            item.der[0, 0] = pmodel.Der[0];
            item.der[0, 1] = pmodel.Der[1];
            item.der[0, 2] = pmodel.Der[2];
            item.der[0, 3] = pmodel.Der[3];
            item.der[0, 4] = pmodel.Der[4];

            // A null Mscmean stays null, an array of length 2 or more is passed on, and an array
            // of length 0 or 1 becomes null. The same rule applies to Emscmean. Both results are
            // replaced again further down.
            if (pmodel.Mscmean == null) item.pcamscmean = pmodel.Mscmean;
            else if (pmodel.Mscmean.Length > 1) item.pcamscmean = pmodel.Mscmean;
            else item.pcamscmean = null;
            if (pmodel.Emscmean == null) item.pcaemscmean = pmodel.Emscmean;
            else if (pmodel.Emscmean.Length > 1) item.pcaemscmean = pmodel.Emscmean;
            else item.pcaemscmean = null;

            item.xUnit[0] = pmodel.xUnit;
            item.yUnit[0] = pmodel.yUnit;

            // Scatter mode 4 needs only a mean spectrum. It comes from Mscmean when present and
            // otherwise from ScatterCorrection[0].
            if (item.scatt[0] == 4)
            {
                if (pmodel.Mscmean != null)
                {
                    item.mscmean[0] = pmodel.Mscmean;
                }
                else
                {
                    item.mscmean[0] = pmodel.ScatterCorrection[0];
                }
            }

            // Modes 5 and 8 need both a mean spectrum and a second vector. They come either from
            // Mscmean and Emscmean together, or from ScatterCorrection[0] and [1] when Mscmean is
            // null.
            if (item.scatt[0] == 5 || item.scatt[0] == 8)
            {
                if (pmodel.Mscmean != null)
                {
                    item.mscmean[0] = pmodel.Mscmean;
                    item.emsc_vector[0] = pmodel.Emscmean;
                }
                else
                {
                    item.mscmean[0] = pmodel.ScatterCorrection[0];
                    item.emsc_vector[0] = pmodel.ScatterCorrection[1];
                }
            }
            // Decides the final pcamscmean and pcaemscmean. For any mode other than 4, 5 or 8 both
            // are null. For mode 4, pcaemscmean ends up null because emsc_vector[0] is only set
            // for modes 5 and 8.
            if (pmodel.Scatter != 4 && pmodel.Scatter != 5 && pmodel.Scatter != 8)
            {
                item.pcamscmean = null;
                item.pcaemscmean = null;
            }
            else
            {
                item.pcamscmean = item.mscmean[0];
                item.pcaemscmean = item.emsc_vector[0];
            }
            item.Eigenvalues = new float[pmodel.factors.Count];
            item.weights = new float[pmodel.factors.Count][][];
            item.rmsepx = new float[pmodel.factors.Count];
            // The unit arrays are reallocated here, which discards the values written above. That
            // is why xUnit and yUnit are assigned again just before returning.
            item.xUnit = new string[item.nc];
            item.yUnit = new string[item.nc];
            item.UID[0] = pmodel.UID;

            // pcamean and pcasd are filled element by element, so PredictionNew must already
            // provide them with at least XMean.Length and XSd.Length entries.
            for (int i = 0; i < pmodel.XMean.Length; i++)
            {
                item.pcamean[i] = (float)pmodel.XMean[i];
            }
            for (int i = 0; i < pmodel.XSd.Length; i++)
            {
                item.pcasd[i] = (float)pmodel.XSd[i];
            }
            // weights is indexed as factor, then variable, then component. With one component,
            // each variable gets a one-element array, so factor 2, variable 10 is
            // weights[1][9][0].
            for (int i = 0; i < pmodel.factors.Count; i++)
            {
                item.weights[i] = new float[pmodel.factors.ElementAt(i).Weights.Length][];
                // pcafactor is set to the model's Factor whenever any factor is flagged Selected.
                // The value does not depend on which factor carries the flag.
                if (pmodel.factors.ElementAt(i).Selected) item.pcafactor = pmodel.Factor;
                item.rmsepx[i] = (float)pmodel.factors.ElementAt(i).RMSEPX;
                item.Eigenvalues[i] = (float)pmodel.factors.ElementAt(i).Eigenvalue;
                for (int i1 = 0; i1 < pmodel.factors.ElementAt(i).Weights.Length; i1++)
                {
                    item.weights[i][i1] = new float[1];
                    item.weights[i][i1][0] = (float)pmodel.factors.ElementAt(i).Weights[i1];
                }
            }
            // Turns the numeric Oi flags into characters: nonzero becomes '1' and zero becomes
            // '0'. For example, Oi {0, 3, 0} gives '0','1','0'. The array has Nw slots, so Oi may
            // not be longer than Nw.
            item.pcaoi = new char[pmodel.Nw];
            for (int i = 0; i < pmodel.Oi.Length; i++)
            {
                item.pcaoi[i] = '0';
                if (pmodel.Oi[i] != 0) item.pcaoi[i] = '1';
            }
            // Calibration names and scores are laid out as component, sample, factor. Only the
            // first Ns samples are read, so samples and each factor's Scores must hold at least Ns
            // entries.
            item.calsamples = new string[1][];
            item.calsamples[0] = new string[pmodel.Ns];
            item.cscores = new float[1][][];
            item.cscores[0] = new float[pmodel.Ns][];
            for (int s1 = 0; s1 < pmodel.Ns; s1++)
            {
                item.calsamples[0][s1] = pmodel.samples.ElementAt(s1).Name;
                item.cscores[0][s1] = new float[pmodel.factors.Count];
                for (int s2 = 0; s2 < pmodel.factors.Count; s2++)
                {
                    item.cscores[0][s1][s2] = (float)pmodel.factors.ElementAt(s2).Scores.ElementAt(s1);
                }
            }
            item.xUnit[0] = pmodel.xUnit;
            item.yUnit[0] = pmodel.yUnit;
            return item;
        }
        
        /// <summary>
        /// Adds a new sphere layer to the 3D score view for the samples selected in the PCA sample
        /// list. Whether it marks or unmarks depends only on the first selected sample's Select
        /// flag, and every selected sample is switched to match. Layers are added rather than
        /// replaced, so each change stacks another ScatterPlotVisual3D on the viewport.
        /// </summary>
        private void OnPCASampleListSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PCAcanvasOn3D != null && myPCASampleList.SelectedItems.Count > 0)
            {
                Point3D[] point = new Point3D[myPCASampleList.SelectedItems.Count];
                double[] wert = new double[myPCASampleList.SelectedItems.Count];
                int[] selection = new int[myPCASampleList.SelectedItems.Count];

                // The first selected sample is unmarked, so all selected samples are marked and
                // drawn as orange spheres. The selection array stays all zeros in this branch.
                if (!(myPCASampleList.SelectedItems[0] as PCASample).Select) // mark predicted samples in 3d-view
                {
                    for (int i = 0; i < myPCASampleList.SelectedItems.Count; i++)
                    {
                        // Position is 1-based, so 1 is subtracted to index into the factor scores.
                        int j = (myPCASampleList.SelectedItems[i] as PCASample).Position - 1;
                        (myPCASampleList.SelectedItems[i] as PCASample).Select = true;
                        Point3D m = new Point3D();
                        // Each coordinate is the sample's score on the factor chosen in PCA3Dx,
                        // PCA3Dy or PCA3Dz (1-based), divided by the square root of that factor's
                        // eigenvalue. For example, a score of 2.0 with eigenvalue 4.0 is plotted
                        // at 1.0.
                        m.X = (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value - 1).Scores.ElementAt(j) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value - 1).Eigenvalue));

                        // Y and Z are only computed when the model has more than one or more than
                        // two factors. Otherwise they stay 0, which flattens the points onto a
                        // plane or line.
                        if (aktivepcamodel.factors.Count > 1) m.Y =
                           (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value - 1).Scores.ElementAt(j) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value - 1).Eigenvalue));
                        if (aktivepcamodel.factors.Count > 2) m.Z =
                           (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value - 1).Scores.ElementAt(j) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value - 1).Eigenvalue));
                        point[i] = m;
                        wert[i] = 0;
                    }
                    ScatterPlotVisual3D item = new ScatterPlotVisual3D();
                    item.SurfaceBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 165, 0));
                    item.Points = null;
                    item.Values = null;
                    item.Select = null;
                    // Sphere size scales with ppsize, the same factor used by both branches.
                    item.SphereSize = 0.0225 * ppsize;
                    item.Points = point;
                    item.Values = wert;
                    item.Select = selection;

                    PCAcanvasOn3D.Children.Add(item);
                    PCAcanvasOn3D.ShowCameraTarget = false;
                }
                else // unmark predicted samples in 3d-view
                {
                    // Unmarking redraws the selected samples in green. Samples whose Hvalue
                    // exceeds GHlimit are flagged in selection so they are drawn with the
                    // highlight brush instead.
                    for (int i = 0; i < myPCASampleList.SelectedItems.Count; i++)
                    {
                        int j = (myPCASampleList.SelectedItems[i] as PCASample).Position - 1;
                        Point3D m = new Point3D();
                        (myPCASampleList.SelectedItems[i] as PCASample).Select = false;
                        m.X = (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value - 1).Scores.ElementAt(j) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dx.Value - 1).Eigenvalue));

                        if (aktivepcamodel.factors.Count > 1) m.Y =
                           (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value - 1).Scores.ElementAt(j) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dy.Value - 1).Eigenvalue));
                        if (aktivepcamodel.factors.Count > 2) m.Z =
                           (float)(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value - 1).Scores.ElementAt(j) / Math.Sqrt(aktivepcamodel.factors.ElementAt((int)PCA3Dz.Value - 1).Eigenvalue));
                        point[i] = m;
                        wert[i] = 0;
                        if (aktivepcamodel.samples.ElementAt(j).Hvalue > GHlimit) selection[i] = 1;
                    }
                    ScatterPlotVisual3D item = new ScatterPlotVisual3D();
                    item.SurfaceBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(128, 186, 69));
                    // The highlight colour for samples above the H limit is red when RedGreen is
                    // set and yellow otherwise.
                    if (RedGreen) item.SurfaceBrushSelect = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    else item.SurfaceBrushSelect = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 0));
                    item.Points = null;
                    item.Values = null;
                    item.Select = null;
                    item.SphereSize = 0.0225 * ppsize;
                    item.Points = point;
                    item.Values = wert;
                    item.Select = selection;

                    PCAcanvasOn3D.Children.Add(item);
                    PCAcanvasOn3D.ShowCameraTarget = false;
                }
            }
        }

        /// <summary>
        /// Copies the full sample list, not just the selected rows, to the clipboard as
        /// tab-separated text with one header line. ItemsSource must be an
        /// ObservableCollection&lt;PCASample&gt;; otherwise the cast yields null and reading Count
        /// throws.
        /// </summary>
        private void OnPCASampleListCopy(object sender, RoutedEventArgs e)
        {
            ObservableCollection<PCASample> samplelist = myPCASampleList.ItemsSource as ObservableCollection<PCASample>;

            // The clipboard is emptied first, so if building the text fails, no earlier content is
            // left there.
            Clipboard.SetDataObject("");
            string calstr = "";

            calstr += "Pos\tselected\tName\tgH\tnH\tnH neighbor\tT2\tL\tX res\n";
            for (int i = 0; i < samplelist.Count; i++)
            {
                // Each row writes position, Select (as True or False), name, gH, nH, the neighbour
                // name, T2 and L, in that order. Numbers are formatted with ToString and the
                // current culture.
                calstr += samplelist[i].Position.ToString();
                calstr += "\t" + samplelist[i].Select.ToString();
                calstr += "\t" + samplelist[i].Name;
                calstr += "\t" + samplelist[i].Hvalue.ToString();
                calstr += "\t" + samplelist[i].nHvalue.ToString();
                calstr += "\t" + samplelist[i].nName;
                calstr += "\t" + samplelist[i].T2.ToString();
                calstr += "\t" + samplelist[i].L.ToString();
                calstr += "\n";
            }
            Clipboard.SetDataObject(calstr);
            OnInformation("Data saved to clipboard");
        }
    }
}
