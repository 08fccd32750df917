/*
 * Marks or unmarks the samples chosen in the PLS model list, highlights them across the PLS plots,
 * and sets up and starts subset selection. When the list selection changes, the first selected
 * sample's Select flag decides the direction for every selected sample. Each selected sample then
 * gets points drawn on top of the 2D score plot, the 3D score canvas and three further plots: Lab
 * against Pre, Lab against Diff, and L against Diff. The subset dialog reuses the shared Question
 * window to pick an algorithm and its limits. It copies those values into the subset panel
 * controls and calls one of three runners. OnPLSSelectSubSetRun dispatches to the same runners
 * using the panel's method index, which keeps the dialog's list order.
 */
using Accord.MachineLearning;
using Accord.Math;
using Accord.Statistics.Distributions.DensityKernels;
using HelixToolkit.Wpf;
using MahApps.Metro.Controls;
using MathNet.Numerics;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Wpf;
using PdfSharpCore.Charting;
using RDotNet;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        ///  Create plots from model
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnPLSModelListSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Everything below depends on the 2D score plot already having a model. If it has
            // none, or nothing is selected in the list, the handler changes nothing.
            OxyPlot.PlotModel PLSplotmodel = myNMPLS2D.Model;

            // The selected model index picks the entry of newPLSModels whose factor scores are
            // plotted below.
            int indexModel = myNewPLSModelData.SelectedIndex;
            int factorn = myNewPLSModelFactorData.Items.IndexOf(myNewPLSModelFactorData.CurrentItem);
            // sPoints is a shared field and is replaced with a fresh list here. It is replaced
            // again before each later plot, so each series gets only its own points.
            sPoints = new List<OxyPlot.Series.ScatterPoint>();

            if (PLSplotmodel != null && myNewPLSModelList.SelectedItems.Count > 0)
            {
                // The direction is taken from the first selected item only. If that item is
                // unmarked, all selected items become marked, even ones already marked. Otherwise
                // all selected items become unmarked.
                if (!(myNewPLSModelList.SelectedItems[0] as PCASample).Select)
                {
                    // First pass: mark each selected sample and collect its 2D score point.
                    for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                    {
                        // Position is one-based and the score lists are zero-based. For example,
                        // Position 5 reads score index 4.
                        int index = (myNewPLSModelList.SelectedItems[i] as PCASample).Position - 1;
                        (myNewPLSModelList.SelectedItems[i] as PCASample).Select = true;

                        // Each coordinate is a score divided by the square root of its factor's
                        // PLSSS. The spinners hold one-based factor numbers, so a spinner value of
                        // 2 reads factor index 1. For example, a score of 3.0 with PLSSS 9 plots
                        // at 1.0. The point's value is the sample's Hvalue and its tag reads
                        // "Position - Name", such as "5 - X".
                        sPoints.Add(new OxyPlot.Series.ScatterPoint(
                        (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).Scores.ElementAt(index) /
                            Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).PLSSS)),
                        (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).Scores.ElementAt(index) /
                            Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).PLSSS)),
                    ppsize, (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, ((myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name)));
                    }

                    if (sPoints.Count > 0)
                    {
                        // Marked samples are drawn as an extra orange series on top of the model's
                        // existing series. The series added earlier are left in place.
                        OxyPlot.Series.ScatterSeries ss = new OxyPlot.Series.ScatterSeries();
                        ss.ItemsSource = sPoints;
                        ss.MarkerFill = OxyColors.Orange;
                        ss.MarkerSize = ppsize;
                        ss.Title = "";
                        PLSplotmodel.Series.Add(ss);
                        // The model is assigned back, then both the model and the view are
                        // invalidated with data update on, so the new ItemsSource is read and
                        // redrawn.
                        myNMPLS2D.Model = PLSplotmodel;
                        myNMPLS2D.Model.InvalidatePlot(true);
                        myNMPLS2D.InvalidatePlot(true);


                        /// 3D Plot add selected Spektra
                        Point3D[] pointss3DS = new Point3D[myNewPLSModelList.SelectedItems.Count];
                        // All Values entries are set to zero below, so every marked sphere gets
                        // the same value.
                        double[] hvalss = new double[myNewPLSModelList.SelectedItems.Count];
                        int[] selss = new int[myNewPLSModelList.SelectedItems.Count];



                        // Builds one 3D point per selected sample from the factors chosen by the
                        // 3D x, y and z spinners. The same score scaling as the 2D plot is used.
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            int index = (myNewPLSModelList.SelectedItems[i] as PCASample).Position - 1;
                            Point3D pos = new Point3D();
                            pos.X = (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dx.Value - 1).Scores.ElementAt(index) /
                                Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dx.Value - 1).PLSSS));
                            // Y and Z are filled only when the model has enough factors. With a
                            // single factor, the points stay at Y = 0 and Z = 0 and lie on the X
                            // axis.
                            if (newPLSModels.ElementAt(indexModel).factors.Count > 1)
                                pos.Y = (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dy.Value - 1).Scores.ElementAt(index) /
                                    Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dy.Value - 1).PLSSS));
                            if (newPLSModels.ElementAt(indexModel).factors.Count > 2)
                                pos.Z = (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dz.Value - 1).Scores.ElementAt(index) /
                                    Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dz.Value - 1).PLSSS));

                            pointss3DS[i] = pos;
                            hvalss[i] = 0;

                        }
                        // A new orange sphere visual is added to the 3D canvas for the marked
                        // samples, alongside the visuals already there.
                        ScatterPlotVisual3D scatter3DS = new ScatterPlotVisual3D();
                        scatter3DS.SurfaceBrush = new SolidColorBrush(Color.FromRgb(255, 165, 0));
                        scatter3DS.Points = null;
                        scatter3DS.Values = null;
                        // Sphere size scales with the shared point size. For example, a ppsize of
                        // 4 gives 0.09.
                        scatter3DS.SphereSize = 0.0225 * ppsize;
                        scatter3DS.Points = pointss3DS;
                        scatter3DS.Values = hvalss;
                        canvasOn3D.Children.Add(scatter3DS);
                        canvasOn3D.ShowCameraTarget = false;

                        //PCA vs PLS plot
                        PLSplotmodel = myPLSPlot.Model;
                        // Second plot: measured Lab value on X against predicted Pre on Y for the
                        // marked samples.
                        sPoints = new List<OxyPlot.Series.ScatterPoint>();
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            // The mark is also copied to the newPCASamples entry at the same
                            // zero-based position.
                            newPCASamples.ElementAt((myNewPLSModelList.SelectedItems[i] as PCASample).Position - 1).Select = true;
                            sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewPLSModelList.SelectedItems[i] as PCASample).Lab,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Pre, ppsize,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, (myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name));
                        }

                        if (sPoints.Count > 0)
                        {
                            // The ss variable is reused for a new series. The one already added to
                            // the 2D plot stays in that model.
                            ss = new OxyPlot.Series.ScatterSeries();
                            ss.ItemsSource = sPoints;
                            ss.MarkerFill = OxyColors.Orange;
                            ss.MarkerSize = ppsize;
                            ss.Title = "";
                            PLSplotmodel.Series.Add(ss);
                            myPLSPlot.Model = PLSplotmodel;
                            myPLSPlot.Model.InvalidatePlot(true);
                            myPLSPlot.InvalidatePlot(true);
                        }

                        //PCA vs PLS plot e
                        PLSplotmodel = myPLSePlot.Model;

                        sPoints = new List<OxyPlot.Series.ScatterPoint>();
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            // Third plot: Lab on X against the Diff value on Y.
                            sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewPLSModelList.SelectedItems[i] as PCASample).Lab,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Diff, ppsize,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, (myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name));
                        }

                        if (sPoints.Count > 0)
                        {
                            ss = new OxyPlot.Series.ScatterSeries();
                            ss.ItemsSource = sPoints;
                            ss.MarkerFill = OxyColors.Orange;
                            ss.MarkerSize = ppsize;
                            ss.Title = "";
                            PLSplotmodel.Series.Add(ss);
                            myPLSePlot.Model = PLSplotmodel;
                            myPLSePlot.Model.InvalidatePlot(true);
                            myPLSePlot.InvalidatePlot(true);
                        }

                        //PCA vs PLS plot l
                        PLSplotmodel = myPLSlPlot.Model;
                        sPoints = new List<OxyPlot.Series.ScatterPoint>();
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            // Fourth plot: L on X against Diff on Y, using the same orange
                            // styling.
                            sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewPLSModelList.SelectedItems[i] as PCASample).L,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Diff, ppsize,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, (myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name));
                        }

                        if (sPoints.Count > 0)
                        {
                            ss = new OxyPlot.Series.ScatterSeries();
                            ss.ItemsSource = sPoints;
                            ss.MarkerFill = OxyColors.Orange;
                            ss.MarkerSize = ppsize;
                            ss.Title = "";
                            PLSplotmodel.Series.Add(ss);
                            myPLSlPlot.Model = PLSplotmodel;
                            myPLSlPlot.Model.InvalidatePlot(true);
                            myPLSlPlot.InvalidatePlot(true);
                        }
                    }
                }
                else
                {
                    // Unmark branch: clears Select on every selected sample. It then rebuilds the
                    // same set of plot points, drawn without the orange fill.
                    for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                    {
                        int index = (myNewPLSModelList.SelectedItems[i] as PCASample).Position - 1;
                        (myNewPLSModelList.SelectedItems[i] as PCASample).Select = false;

                        // The score scaling matches the marking branch: score divided by the
                        // square root of PLSSS, with one-based spinner factor numbers.
                        sPoints.Add(new OxyPlot.Series.ScatterPoint(
                        (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).Scores.ElementAt(index) /
                            Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dbelown.Value - 1).PLSSS)),
                        (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).Scores.ElementAt(index) /
                            Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS2Dleftn.Value - 1).PLSSS)),
                    ppsize, (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, ((myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name)));
                    }

                    if (sPoints.Count > 0)
                    {
                        // MarkerFill is left at its default, so these points are not drawn in the
                        // orange used for marked samples.
                        OxyPlot.Series.ScatterSeries ss = new OxyPlot.Series.ScatterSeries();
                        ss.ItemsSource = sPoints;
                        ss.MarkerSize = ppsize;
                        ss.Title = "";
                        PLSplotmodel.Series.Add(ss);
                        myNMPLS2D.Model = PLSplotmodel;
                        myNMPLS2D.Model.InvalidatePlot(true);
                        myNMPLS2D.InvalidatePlot(true);


                        /// 3D Plot add selected Spektra
                        Point3D[] pointss3DS = new Point3D[myNewPLSModelList.SelectedItems.Count];
                        double[] hvalss = new double[myNewPLSModelList.SelectedItems.Count];
                        int[] selss = new int[myNewPLSModelList.SelectedItems.Count];

                        // Same 3D coordinate construction as the marking branch, plus a per-sample
                        // selection flag.
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            int index = (myNewPLSModelList.SelectedItems[i] as PCASample).Position - 1;
                            Point3D pos = new Point3D();
                            pos.X = (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dx.Value - 1).Scores.ElementAt(index) /
                                Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dx.Value - 1).PLSSS));
                            if (newPLSModels.ElementAt(indexModel).factors.Count > 1)
                                pos.Y = (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dy.Value - 1).Scores.ElementAt(index) /
                                    Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dy.Value - 1).PLSSS));
                            if (newPLSModels.ElementAt(indexModel).factors.Count > 2)
                                pos.Z = (float)(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dz.Value - 1).Scores.ElementAt(index) /
                                    Math.Sqrt(newPLSModels.ElementAt(indexModel).factors.ElementAt((int)myNMPLS3Dz.Value - 1).PLSSS));

                            pointss3DS[i] = pos;
                            hvalss[i] = 0;
                            // Samples whose Hvalue in newPCASamples is above GHlimit get a 1 in
                            // the Select array. All other samples keep 0. For example, if GHlimit
                            // is 3, a sample with Hvalue 3.5 is flagged and one with 3.0 is not.
                            if (newPCASamples.ElementAt(index).Hvalue > GHlimit)
                                selss[i] = 1;
                        }
                        ScatterPlotVisual3D scatter3DS = new ScatterPlotVisual3D();
                        // Unmarked samples use a green surface brush. The select brush is red when
                        // RedGreen is set and yellow otherwise, and it is passed with the Select
                        // flags.
                        scatter3DS.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                        if (RedGreen)
                            scatter3DS.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                        else
                            scatter3DS.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 255, 0));
                        // Points, Values and Select are all nulled before the new arrays are
                        // assigned, matching the marking branch's order for Points and Values.
                        scatter3DS.Points = null;
                        scatter3DS.Values = null;
                        scatter3DS.Select = null;
                        scatter3DS.SphereSize = 0.0225 * ppsize;
                        scatter3DS.Points = pointss3DS;
                        scatter3DS.Values = hvalss;
                        scatter3DS.Select = selss;
                        canvasOn3D.Children.Add(scatter3DS);
                        canvasOn3D.ShowCameraTarget = false;

                        //PCA vs PLS plot
                        PLSplotmodel = myPLSPlot.Model;
                        sPoints = new List<OxyPlot.Series.ScatterPoint>();
                        // Lab against Pre again, now without the orange fill.
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewPLSModelList.SelectedItems[i] as PCASample).Lab,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Pre, ppsize,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, (myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name));
                        }

                        if (sPoints.Count > 0)
                        {
                            ss = new OxyPlot.Series.ScatterSeries();
                            ss.ItemsSource = sPoints;
                            ss.MarkerSize = ppsize;
                            ss.Title = "";
                            PLSplotmodel.Series.Add(ss);
                            myPLSPlot.Model = PLSplotmodel;
                            myPLSPlot.Model.InvalidatePlot(true);
                            myPLSPlot.InvalidatePlot(true);
                        }

                        //PCA vs PLS plot e
                        PLSplotmodel = myPLSePlot.Model;

                        sPoints = new List<OxyPlot.Series.ScatterPoint>();
                        // Lab against Diff for the unmarked samples.
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewPLSModelList.SelectedItems[i] as PCASample).Lab,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Diff, ppsize,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, (myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name));
                        }

                        if (sPoints.Count > 0)
                        {
                            ss = new OxyPlot.Series.ScatterSeries();
                            ss.ItemsSource = sPoints;
                            ss.MarkerSize = ppsize;
                            ss.Title = "";
                            PLSplotmodel.Series.Add(ss);
                            myPLSePlot.Model = PLSplotmodel;
                            myPLSePlot.Model.InvalidatePlot(true);
                            myPLSePlot.InvalidatePlot(true);
                        }

                        //PCA vs PLS plot l
                        PLSplotmodel = myPLSlPlot.Model;
                        sPoints = new List<OxyPlot.Series.ScatterPoint>();
                        // L against Diff for the unmarked samples, completing the same four plots
                        // as the marking branch.
                        for (int i = 0; i < myNewPLSModelList.SelectedItems.Count; i++)
                        {
                            sPoints.Add(new OxyPlot.Series.ScatterPoint((myNewPLSModelList.SelectedItems[i] as PCASample).L,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Diff, ppsize,
                                (myNewPLSModelList.SelectedItems[i] as PCASample).Hvalue, (myNewPLSModelList.SelectedItems[i] as PCASample).Position + " - " + (myNewPLSModelList.SelectedItems[i] as PCASample).Name));
                        }

                        if (sPoints.Count > 0)
                        {
                            ss = new OxyPlot.Series.ScatterSeries();
                            ss.ItemsSource = sPoints;
                            ss.MarkerSize = ppsize;
                            ss.Title = "";
                            PLSplotmodel.Series.Add(ss);
                            myPLSlPlot.Model = PLSplotmodel;
                            myPLSlPlot.Model.InvalidatePlot(true);
                            myPLSlPlot.InvalidatePlot(true);
                        }

                    }
                }

            }

        }

        /// <summary>
        /// Create Dialog for Subset Selection
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnPLSSelectSubSet(object sender, RoutedEventArgs e)
        {
            // The click handler only forwards to the parameterless overload, which can also be
            // called without event arguments.
            OnPLSSelectSubSet();
        }


        /// <summary>
        /// Configures the shared Question dialog for subset selection. If the user accepts, it
        /// copies the chosen values into the subset panel and runs the chosen algorithm at once. If
        /// the user cancels, the panel is hidden.
        /// </summary>
        private void OnPLSSelectSubSet()
        {
            Question ssDialog = new Question();
            ssDialog.Title = "Select parameter for subset selection";
            ssDialog.SkipLbL.Content = "Algorithm:";
            // The skip and name inputs are hidden, and the combo box is shown in their place for
            // choosing the algorithm.
            ssDialog.mySkip.Visibility = Visibility.Collapsed; ssDialog.myName.Visibility = Visibility.Collapsed;
            ssDialog.myNames.Visibility = Visibility.Visible;
            // The order of these names fixes the indices 0, 1 and 2 that the branches below and
            // OnPLSSelectSubSetRun test.
            ssDialog.myNames.ItemsSource = new string[] { "Shenk-Westerhaus", "Kennard-Stone", "Puchwein" };
            ssDialog.myNames.SelectedIndex = 0; ssDialog.myNames.IsEditable = false;
            ssDialog.StartLbL.Content = "Number of samples:";
            // The sample count starts at 10 and is disabled. Its maximum is the active series' Ns,
            // so the count cannot exceed that value.
            ssDialog.myStart.Value = 10; ssDialog.myStart.IsEnabled = false; ssDialog.myStart.Maximum = aktiveserie.Ns;
            ssDialog.GroupLbL.Content = "min. nH distance:";
            ssDialog.myGroup.Visibility = System.Windows.Visibility.Collapsed;
            ssDialog.GroupLbL.Visibility = System.Windows.Visibility.Visible;
            ssDialog.myEnd.Visibility = System.Windows.Visibility.Visible;
            // The panel's limit is seeded from the PCA nH outlier value before the dialog opens,
            // so it changes even if the dialog is cancelled.
            sssPLSLimit.Value = mynHOutlPCA.Value;
            ssDialog.myStart.Width = 100;
            ssDialog.myEnd.Width = 100;
            ssDialog.myStart.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            ssDialog.myEnd.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // The minimum nH distance field starts from the same PCA nH outlier value.
            ssDialog.myEnd.Value = mynHOutlPCA.Value;
            // Row heights are overridden so only the rows used here take space. The dialog height
            // is then fixed to fit.
            ssDialog.r03.Height = new GridLength(20);
            ssDialog.r04.Height = new GridLength(0);
            ssDialog.r05.Height = new GridLength(0);
            ssDialog.Height = 200;
            // Closing the algorithm drop-down runs the dialog's own mySelection_Rule_Checked
            // handler while the dialog is still open.
            ssDialog.myNames.DropDownClosed += ssDialog.mySelection_Rule_Checked;
            // ShowDialog returns true only when the dialog was accepted. Any other result hides
            // the subset panel.
            if (ssDialog.ShowDialog() == true)
            {
                SPPLSSelectSubset.Visibility = Visibility.Visible;
                // The panel's method list gets the same names and index, so OnPLSSelectSubSetRun
                // can rerun the same algorithm later.
                myPLSSelectMethod.ItemsSource = ssDialog.myNames.ItemsSource;
                myPLSSelectMethod.SelectedIndex = ssDialog.myNames.SelectedIndex;
                // Index 0 works from the nH distance limit. The count controls are disabled, and
                // the limit from myEnd is copied in before the runner is called.
                if (ssDialog.myNames.SelectedIndex == 0)
                {
                    sssPLSnH.IsChecked = true; sssPLSnH.IsEnabled = true; sssPLSLimit.IsEnabled = true;
                    sssPLSNo.IsEnabled = false; sssPLSNo2.IsEnabled = false;
                    sssPLSLimit.Value = ssDialog.myEnd.Value;
                    // The runner is invoked directly, with a null sender and null arguments.
                    OnPLSSelectSubSetRunSW(null, null);
                }
                else if (ssDialog.myNames.SelectedIndex == 1)
                {
                    // Index 1 works from a sample count instead. The nH controls are disabled, and
                    // the count from myStart is copied into sssPLSNo2.
                    sssPLSNo.IsChecked = true; sssPLSnH.IsEnabled = false; sssPLSLimit.IsEnabled = false;
                    sssPLSNo.IsEnabled = true; sssPLSNo2.IsEnabled = true;
                    sssPLSNo2.Value = ssDialog.myStart.Value;
                    OnPLSSelectSubSetRunKS(null, null);

                }
                else if (ssDialog.myNames.SelectedIndex == 2)
                {
                    // Index 2 uses the same nH-limit setup as index 0 but calls the third runner.
                    sssPLSnH.IsChecked = true; sssPLSnH.IsEnabled = true; sssPLSLimit.IsEnabled = true;
                    sssPLSNo.IsEnabled = false; sssPLSNo2.IsEnabled = false;
                    sssPLSLimit.Value = ssDialog.myEnd.Value;
                    OnPLSSelectSubSetRunPuch(null, null);

                }
            }
            else SPPLSSelectSubset.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Run selected Sampleselection-Algorithm
        /// </summary>
        /// <param name="sender">Event Sender</param>
        /// <param name="e">Event Arguments</param>
        private void OnPLSSelectSubSetRun(object sender, RoutedEventArgs e)
        {
            // Dispatches on the panel's method index, which follows the dialog's list order. An
            // index outside 0 to 2, such as -1 with nothing selected, runs nothing.
            if (myPLSSelectMethod.SelectedIndex == 0)
            {
                OnPLSSelectSubSetRunSW(null, null);
            }
            else if (myPLSSelectMethod.SelectedIndex == 1)
            {
                OnPLSSelectSubSetRunKS(null, null);
            }
            else if (myPLSSelectMethod.SelectedIndex == 2)
            {
                OnPLSSelectSubSetRunPuch(null, null);
            }
        }
    }
}
