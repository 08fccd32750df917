/*
 * Handles user events on the PLS model page. When samples are picked in the PLS sample list, it
 * flips their Select flags. It then draws highlight markers for them on the 3D score canvas and on
 * two OxyPlot scatter plots, the Lab/Pre plot and the Lab/Diff plot. Other handlers show or
 * collapse option rows when a second-pretreatment checkbox changes or an outlier-pass count moves
 * above zero. The last two handlers hand model validation and model creation to other methods. The
 * code shares window state between handlers: the active PLS model, the sPoints list, the RedGreen
 * colour switch, the GHlimit threshold and the ppsize marker scale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using OxyPlot;
using OxyPlot.Series;

using MahApps.Metro.Controls;
using HelixToolkit.Wpf;

namespace GarteTix
{
    public partial class MainWindow
    {

        #region 3D Scatter plot events #######################

        /// <summary>
        /// The first selected sample's Select flag sets the mode for the whole selection. If it is
        /// false, every selected sample is marked and gets an orange overlay. If it is true, every
        /// selected sample is unmarked and gets a green overlay, with samples above GHlimit drawn
        /// in the select colour. Each call adds a new 3D visual and new plot series. Nothing
        /// already on the canvas or in the models is removed.
        /// </summary>
        void OnPLSSampleListSelChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // This colour is used only in the unselect branch. It fills a plot series whose first
            // sample's Hvalue exceeds GHlimit: red when RedGreen is true, orange otherwise.
            OxyColor hvalh = OxyColors.Red;
           if(RedGreen == false) hvalh = OxyColors.Orange;

            // With no 3D canvas or an empty selection the handler does nothing. This guard also
            // means every array and point list below has at least one entry.
            if (PLScanvasOn3D != null && myPLSSampleList.SelectedItems.Count > 0)
            {
                // The arrays are sized to the selection and filled by the same index i. v3 stays
                // all zeros in the select branch and is only used by the unselect branch.
                Point3D[] v1 = new Point3D[myPLSSampleList.SelectedItems.Count];
                double[] v2 = new double[myPLSSampleList.SelectedItems.Count];
                int[] v3 = new int[myPLSSampleList.SelectedItems.Count];

                // A mixed selection is treated as one group. For example, if the first item is
                // unmarked and the second is marked, both end up marked.
                if ((myPLSSampleList.SelectedItems[0] as PCASample).Select == false)
                {

                    for (int i = 0; i < myPLSSampleList.SelectedItems.Count; i++)
                    {
                        // Position is 1-based, while the score lists are indexed from 0. A sample
                        // at Position 5 reads score index 4.
                        int spline = (myPLSSampleList.SelectedItems[i] as PCASample).Position - 1;
                        (myPLSSampleList.SelectedItems[i] as PCASample).Select = true;

                        Point3D ipnt = new Point3D();
                        // Each axis uses the factor chosen in its spin box (1-based), dividing the
                        // score by the square root of that factor's PLSSS. A score of 3 with PLSSS
                        // 9 plots at 1. The float cast rounds the coordinate to single precision
                        // before it is stored back as a double.
                        ipnt.X = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value.Value - 1).Scores.ElementAt(spline) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value.Value - 1).PLSSS));
                        // The Y and Z coordinates are only computed when the model has more than
                        // one or more than two factors. With a single factor the point lies on the
                        // X axis at Y = Z = 0.
                        if (aktiveplsmodel.factors.Count() > 1) ipnt.Y = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value.Value - 1).Scores.ElementAt(spline) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value.Value - 1).PLSSS));
                        if (aktiveplsmodel.factors.Count() > 2) ipnt.Z = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value.Value - 1).Scores.ElementAt(spline) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value.Value - 1).PLSSS));

                        v1[i] = ipnt;
                        // Every value is zero, so all spheres in this visual get the same colour
                        // from SurfaceBrush.
                        v2[i] = 0;

                    }

                    // The overlay sphere size scales with ppsize. A ppsize of 2 gives spheres of
                    // 0.045.
                    ScatterPlotVisual3D ssc = new ScatterPlotVisual3D();

                    ssc.SurfaceBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 165, 0));
                    ssc.Points = null;
                    ssc.Values = null;
                    ssc.SphereSize = 0.0225 * ppsize;

                    ssc.Points = v1;
                    ssc.Values = v2;

                    // The new visual is added on top of the canvas's existing children, so the
                    // highlight spheres sit over the points already drawn.
                    PLScanvasOn3D.Children.Add(ssc);
                    PLScanvasOn3D.ShowCameraTarget = false;

                    // The series is appended to the plot's existing model rather than to a new
                    // one, so earlier series stay visible underneath.
                    var apm = myPLSXyPlot.Model;

                    // sPoints is a window field and is replaced here. After the handler runs it
                    // holds the list last built for the Lab/Diff plot.
                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myPLSSampleList.SelectedItems.Count; i++)
                    {
                        // Each point uses Lab as x, Pre as y, a size of 4, Hvalue as its value,
                        // and a tag of the form "Position - Name", for example "5 - S12".
                        sPoints.Add(new ScatterPoint(
                            (myPLSSampleList.SelectedItems[i] as PCASample).Lab,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Pre,
                            4,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Hvalue,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myPLSSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    // This check always passes here, because the guard above ensures at least one
                    // selected sample.
                    if (sPoints.Count > 0)
                    {
                        ScatterSeries scatterSeries = new ScatterSeries();
                        scatterSeries.ItemsSource = sPoints;
                        scatterSeries.MarkerFill = OxyColors.Orange;
                        scatterSeries.MarkerSize = 10;
                        scatterSeries.Title = "";

                        apm.Series.Add(scatterSeries);

                        // The same model object is assigned back. InvalidatePlot(true) makes both
                        // the model and the view re-read the series data before redrawing.
                        myPLSXyPlot.Model = apm;

                        myPLSXyPlot.Model.InvalidatePlot(true);
                        myPLSXyPlot.InvalidatePlot(true);

                    }

                    // This repeats the overlay for the Lab/Diff plot, using Diff as the y value
                    // instead of Pre.
                    apm = myPLSXePlot.Model;

                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myPLSSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint(
                            (myPLSSampleList.SelectedItems[i] as PCASample).Lab,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Diff,
                            4,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Hvalue,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myPLSSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        ScatterSeries scatterSeries = new ScatterSeries();
                        scatterSeries.ItemsSource = sPoints;
                        scatterSeries.MarkerFill = OxyColors.Orange;
                        scatterSeries.MarkerSize = 10;
                        scatterSeries.Title = "";

                        apm.Series.Add(scatterSeries);

                        myPLSXePlot.Model = apm;

                        myPLSXePlot.Model.InvalidatePlot(true);
                        myPLSXePlot.InvalidatePlot(true);

                    }
                }
                else
                { //select -> remove
                    // In this branch the coordinates are built the same way as above. In addition,
                    // v3 flags the samples whose Hvalue is above GHlimit.
                    for (int i = 0; i < myPLSSampleList.SelectedItems.Count; i++)
                    {
                        int spline = (myPLSSampleList.SelectedItems[i] as PCASample).Position - 1;
                        (myPLSSampleList.SelectedItems[i] as PCASample).Select = false;

                        Point3D ipnt = new Point3D();
                        ipnt.X = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value.Value - 1).Scores.ElementAt(spline) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dx.Value.Value - 1).PLSSS));
                        if (aktiveplsmodel.factors.Count() > 1) ipnt.Y = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value.Value - 1).Scores.ElementAt(spline) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dy.Value.Value - 1).PLSSS));
                        if (aktiveplsmodel.factors.Count() > 2) ipnt.Z = (float)(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value.Value - 1).Scores.ElementAt(spline) / Math.Sqrt(aktiveplsmodel.factors.ElementAt((int)PLS3Dz.Value.Value - 1).PLSSS));

                        v1[i] = ipnt;
                        v2[i] = 0;

                        // Hvalue is read from the active model's sample list at the same index,
                        // not from the list item. With GHlimit 3, a sample with Hvalue 3.5 gets
                        // flag 1 and is drawn with SurfaceBrushSelect.
                        if (aktiveplsmodel.samples.ElementAt(spline).Hvalue > GHlimit) v3[i] = 1;
                    }

                    ScatterPlotVisual3D ssc = new ScatterPlotVisual3D();

                    // Unflagged spheres are green. Flagged spheres are red when RedGreen is true
                    // and yellow otherwise.
                    ssc.SurfaceBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(128, 186, 69));
                    if (RedGreen == true) ssc.SurfaceBrushSelect = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0, 0));
                    else ssc.SurfaceBrushSelect = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 0));

                    ssc.Points = null;
                    ssc.Values = null;
                    // Select is cleared together with Points and Values, and all three are then
                    // assigned from the arrays built above.
                    ssc.Select = null;
                    ssc.SphereSize = 0.0225 * ppsize;

                    ssc.Points = v1;
                    ssc.Values = v2;
                    ssc.Select = v3;

                    PLScanvasOn3D.Children.Add(ssc);
                    PLScanvasOn3D.ShowCameraTarget = false;

                    var apm = myPLSXyPlot.Model;

                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myPLSSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint(
                            (myPLSSampleList.SelectedItems[i] as PCASample).Lab,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Pre,
                            4,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Hvalue,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myPLSSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        ScatterSeries scatterSeries = new ScatterSeries();
                        scatterSeries.ItemsSource = sPoints;
                        // The first selected sample alone decides the fill for the whole series.
                        // If it is at or below GHlimit, MarkerFill is left at the series default,
                        // even when later samples exceed the limit.
                        if ((myPLSSampleList.SelectedItems[0] as PCASample).Hvalue > GHlimit) scatterSeries.MarkerFill = hvalh;
                        scatterSeries.MarkerSize = 10;
                        scatterSeries.Title = "";

                        apm.Series.Add(scatterSeries);

                        myPLSXyPlot.Model = apm;

                        myPLSXyPlot.Model.InvalidatePlot(true);
                        myPLSXyPlot.InvalidatePlot(true);

                    }

                    // This is the same unselect overlay for the Lab/Diff plot, with the same
                    // first-sample colour rule.
                    apm = myPLSXePlot.Model;

                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myPLSSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint(
                            (myPLSSampleList.SelectedItems[i] as PCASample).Lab,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Diff,
                            4,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Hvalue,
                            (myPLSSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myPLSSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        ScatterSeries scatterSeries = new ScatterSeries();
                        scatterSeries.ItemsSource = sPoints;
                        if ((myPLSSampleList.SelectedItems[0] as PCASample).Hvalue > GHlimit) scatterSeries.MarkerFill = hvalh;
                        scatterSeries.MarkerSize = 10;
                        scatterSeries.Title = "";

                        apm.Series.Add(scatterSeries);

                        myPLSXePlot.Model = apm;

                        myPLSXePlot.Model.InvalidatePlot(true);
                        myPLSXePlot.InvalidatePlot(true);

                    }

                }
            }
        }

        #endregion 3D Scatter plot events

        #region PLS Model events
        /// <summary>
        /// The sending checkbox is identified by reference. Its rows are opened to 30 units when it
        /// is checked and collapsed to 0 when it is not, for the PLS, MLR or DA page.
        /// </summary>
        private void PLS2derivativeChecked(object sender, System.Windows.RoutedEventArgs e)
        {

            if (sender == Spectra2PretLbL)
            {
                // IsChecked is a nullable bool. An indeterminate (null) state fails the comparison
                // with true and takes the collapse path.
                if ((sender as CheckBox).IsChecked == true)
                {
                    nmr26.Height = new System.Windows.GridLength(30);
                    nmr27.Height = new System.Windows.GridLength(30);
                    nmr28.Height = new System.Windows.GridLength(30);
                    nmr29.Height = new System.Windows.GridLength(30);
                    nmr30.Height = new System.Windows.GridLength(30);
                    nmr31.Height = new System.Windows.GridLength(30);
                    nmr32.Height = new System.Windows.GridLength(30);
                }
                else
                {
                    nmr26.Height = new System.Windows.GridLength(0);
                    nmr27.Height = new System.Windows.GridLength(0);
                    nmr28.Height = new System.Windows.GridLength(0);
                    nmr29.Height = new System.Windows.GridLength(0);
                    nmr30.Height = new System.Windows.GridLength(0);
                    nmr31.Height = new System.Windows.GridLength(0);
                    nmr32.Height = new System.Windows.GridLength(0);
                }
            }
            else if (sender == MLRSpectra2PretLbL)
            {
                if ((sender as CheckBox).IsChecked == true)
                {
                    MLRnmr23.Height = new System.Windows.GridLength(30);
                    MLRnmr24.Height = new System.Windows.GridLength(30);
                    MLRnmr25.Height = new System.Windows.GridLength(30);
                    MLRnmr26.Height = new System.Windows.GridLength(30);
                    MLRnmr27.Height = new System.Windows.GridLength(30);
                    MLRnmr28.Height = new System.Windows.GridLength(30);
                }
                else
                {
                    MLRnmr23.Height = new System.Windows.GridLength(0);
                    MLRnmr24.Height = new System.Windows.GridLength(0);
                    MLRnmr25.Height = new System.Windows.GridLength(0);
                    MLRnmr26.Height = new System.Windows.GridLength(0);
                    MLRnmr27.Height = new System.Windows.GridLength(0);
                    MLRnmr28.Height = new System.Windows.GridLength(0);
                }
            }
            else if (sender == DASpectra2PretLbL)
            {
                if ((sender as CheckBox).IsChecked == true)
                {
                    dmr23.Height = new System.Windows.GridLength(30);
                    dmr24.Height = new System.Windows.GridLength(30);
                    dmr25.Height = new System.Windows.GridLength(30);
                    dmr26.Height = new System.Windows.GridLength(30);
                    dmr27.Height = new System.Windows.GridLength(30);
                    dmr28.Height = new System.Windows.GridLength(30);
                    dmr29.Height = new System.Windows.GridLength(30);
                    dmr30.Height = new System.Windows.GridLength(30);
                }
                else
                {
                    dmr24.Height = new System.Windows.GridLength(0);
                    dmr25.Height = new System.Windows.GridLength(0);
                    dmr26.Height = new System.Windows.GridLength(0);
                    dmr27.Height = new System.Windows.GridLength(0);
                    dmr28.Height = new System.Windows.GridLength(0);
                    dmr29.Height = new System.Windows.GridLength(0);
                    dmr30.Height = new System.Windows.GridLength(0);
                }
            }
 
        }

        /// <summary>
        /// Each outlier-pass spin box controls its own page's outlier option rows and controls. A
        /// value above zero opens them, and zero or below closes them.
        /// </summary>
        private void OutlierPassesChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            //PLS
            if (sender == myPLSOutl)
            {
                // Value is a nullable double. A null value compares false against 0 and so hides
                // the rows.
                if ((sender as NumericUpDown).Value > 0d)
                {
                    // With passes above zero, the PLS rows open only while PLSplus4 shows "-".
                    // Otherwise they stay collapsed.
                    if (PLSplus4.Content.ToString() == "-")
                    {
                        nmr47.Height = new System.Windows.GridLength(30);
                        nmr48.Height = new System.Windows.GridLength(30);
                        nmr49.Height = new System.Windows.GridLength(30);
                        nmr50.Height = new System.Windows.GridLength(30);
                    }
                    else
                    {
                        nmr47.Height = new System.Windows.GridLength(0);
                        nmr48.Height = new System.Windows.GridLength(0);
                        nmr49.Height = new System.Windows.GridLength(0);
                        nmr50.Height = new System.Windows.GridLength(0);
                    }
                }
                else
                {
                    nmr47.Height = new System.Windows.GridLength(0);
                    nmr48.Height = new System.Windows.GridLength(0);
                    nmr49.Height = new System.Windows.GridLength(0);
                    nmr50.Height = new System.Windows.GridLength(0);
                }
            }
            else if (sender == myOutlPCA)
            {
                // The PCA spin box opens its two rows whenever its value is positive, with no
                // expander check.
                if ((sender as NumericUpDown).Value > 0d)
                {
                    nmpr22.Height = new System.Windows.GridLength(30);
                    nmpr23.Height = new System.Windows.GridLength(30);
                }
                else
                {
                    nmpr22.Height = new System.Windows.GridLength(0);
                    nmpr23.Height = new System.Windows.GridLength(0);
                }
            }
            else if (sender == myMLROutl)
            {
                if ((sender as NumericUpDown).Value > 0d)
                {
                    // Each MLR outlier control is made visible only when its reference is not
                    // null.
                    if (MLRTOutlLbL != null) MLRTOutlLbL.Visibility = Visibility.Visible;
                    if (MLRTOutlCh != null) MLRTOutlCh.Visibility = Visibility.Visible;

                    if (MLRTOutlLbL2!= null) MLRTOutlLbL2.Visibility = Visibility.Visible;
                    if (myMLRTOutl != null) myMLRTOutl.Visibility = Visibility.Visible;
                    if (MLROutlLbL != null) MLROutlLbL.Visibility = Visibility.Visible;

                    // As on the PLS page, the MLR rows open only while MLRplus4 shows "-".
                    if (MLRplus4.Content.ToString() == "-")
                    {
                        MLRnmr43.Height = new System.Windows.GridLength(30);
                        MLRnmr44.Height = new System.Windows.GridLength(30);
                        MLRnmr45.Height = new System.Windows.GridLength(30);
                    }
                    else
                    {
                        MLRnmr43.Height = new System.Windows.GridLength(0);
                        MLRnmr44.Height = new System.Windows.GridLength(0);
                        MLRnmr45.Height = new System.Windows.GridLength(0);
                    }
                }
                else
                {
                    // Hidden keeps the controls' layout space, unlike Collapsed. The space is
                    // released by the row heights set to 0 below.
                    if (MLRTOutlLbL != null) MLRTOutlLbL.Visibility = Visibility.Hidden;
                    if (MLRTOutlCh != null) MLRTOutlCh.Visibility = Visibility.Hidden;

                    if (MLRTOutlLbL2 != null) MLRTOutlLbL2.Visibility = Visibility.Hidden;
                    if (myMLRTOutl != null) myMLRTOutl.Visibility = Visibility.Hidden;
                    if (MLROutlLbL != null) MLROutlLbL.Visibility = Visibility.Hidden;


                    MLRnmr43.Height = new System.Windows.GridLength(0);
                    MLRnmr44.Height = new System.Windows.GridLength(0);
                    MLRnmr45.Height = new System.Windows.GridLength(0);
                }
            }
            //lbPLS
            else if (sender == mylOutl)
            {
                // The lbPLS spin box toggles both the T and the H outlier controls together.
                if ((sender as NumericUpDown).Value > 0d)
                {
                    if (lTOutlLbL != null) lTOutlLbL.Visibility = Visibility.Visible;
                    if (lTOutlCh != null) lTOutlCh.Visibility = Visibility.Visible;

                    if (lTOutlLbL2 != null) lTOutlLbL2.Visibility = Visibility.Visible;
                    if (mylTOutl != null) mylTOutl.Visibility = Visibility.Visible;

                    if (lHOutlLbL != null) lHOutlLbL.Visibility = Visibility.Visible;
                    if (lHOutlCh != null) lHOutlCh.Visibility = Visibility.Visible;

                    if (lHOutlLbL2 != null) lHOutlLbL2.Visibility = Visibility.Visible;
                    if (mylHOutl != null) mylHOutl.Visibility = Visibility.Visible;

                    // The lbPLS rows likewise open only while lplus4 shows "-".
                    if (lplus4.Content.ToString() == "-")
                    {
                        lmr32.Height = new System.Windows.GridLength(30);
                        lmr33.Height = new System.Windows.GridLength(30);
                        lmr34.Height = new System.Windows.GridLength(30);
                        lmr35.Height = new System.Windows.GridLength(30);
                    }
                    else
                    {
                        lmr32.Height = new System.Windows.GridLength(0);
                        lmr33.Height = new System.Windows.GridLength(0);
                        lmr34.Height = new System.Windows.GridLength(0);
                        lmr35.Height = new System.Windows.GridLength(0);
                    }
                }
                else
                {
                    if (lTOutlLbL != null) lTOutlLbL.Visibility = Visibility.Hidden;
                    if (lTOutlCh != null) lTOutlCh.Visibility = Visibility.Hidden;

                    if (lTOutlLbL2 != null) lTOutlLbL2.Visibility = Visibility.Hidden;
                    if (mylTOutl != null) mylTOutl.Visibility = Visibility.Hidden;

                    if (lHOutlLbL != null) lHOutlLbL.Visibility = Visibility.Hidden;
                    if (lHOutlCh != null) lHOutlCh.Visibility = Visibility.Hidden;

                    if (lHOutlLbL2 != null) lHOutlLbL2.Visibility = Visibility.Hidden;
                    if (mylHOutl != null) mylHOutl.Visibility = Visibility.Hidden;

                    lmr32.Height = new System.Windows.GridLength(0);
                    lmr33.Height = new System.Windows.GridLength(0);
                    lmr34.Height = new System.Windows.GridLength(0);
                    lmr35.Height = new System.Windows.GridLength(0);
                }
            }
            //DA
            else if (sender == myDAOutl)
            {
                // The DA rows open whenever the pass count is positive, with no expander check.
                if ((sender as NumericUpDown).Value > 0d)
                {
                    dmr37.Height = new System.Windows.GridLength(30);
                    dmr38.Height = new System.Windows.GridLength(30);
                    dmr39.Height = new System.Windows.GridLength(30);
                    dmr40.Height = new System.Windows.GridLength(30);
                }
                else
                {
                    dmr37.Height = new System.Windows.GridLength(0);
                    dmr38.Height = new System.Windows.GridLength(0);
                    dmr39.Height = new System.Windows.GridLength(0);
                    dmr40.Height = new System.Windows.GridLength(0);
                }
            }
        }

        /// <summary>
        /// The selected PLS models are gathered before the validation view is opened. After it
        /// opens, the first gathered model is preselected in ValPLSmodels.
        /// </summary>
        private void OnPLSModelVal(object sender, EventArgs e)
        //Validation plsModel auf PLS Seite start
        {
            ObservableCollection<PLSModel> modellist = new ObservableCollection<PLSModel>();
            
            // Models are collected only when the primary selected item is a PLSModel. Otherwise
            // the list stays empty and nothing is preselected.
            if (myProjectModels.SelectedItem is PLSModel)
            {
                // OfType skips any selected items that are not PLSModel instances in a mixed
                // selection.
                foreach (PLSModel x in myProjectModels.SelectedItems.OfType<PLSModel>()) modellist.Add(x);
            }

            // OnValidationOpen is called with null sender and null args, so it must not depend on
            // either.
            OnValidationOpen(null, null);
            // Only the first gathered model is selected, even when several were chosen.
            if (modellist.Count > 0) ValPLSmodels.SelectedItem = modellist[0];

        }
        /// <summary>
        /// This forwards to the parameterless OnPLSModelAdd overload. The sender and event args are
        /// not used.
        /// </summary>
        private void OnPLSModelAdd(object sender, EventArgs e)
        {
            OnPLSModelAdd();
        }



        #endregion PLS model events



    }
}
