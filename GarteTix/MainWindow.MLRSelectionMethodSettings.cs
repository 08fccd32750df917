/*
 * Event handlers for the MLR calibration screen of the main window. The two stepping handlers move
 * a wavelength index and redraw a vertical marker line over the first spectrum in myTextPlot,
 * reading the spectrum value at that wavelength. The selection handlers keep each PCASample's
 * Select flag, the spc.l_delete array and the orange overlays on myMLRPlot and myMLRePlot in step,
 * and OnMLRModelUnselect removes those overlays. The combo box and search handlers set the
 * pretreatment, factor and outlier controls for the chosen MLR algorithm, PLS version and
 * project.Mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using OxyPlot;
using OxyPlot.Series;
using ComboBox = System.Windows.Controls.ComboBox;
using LineSeries = OxyPlot.Series.LineSeries;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region widgets

        private void OnWlRight(object sender, RoutedEventArgs e)
        {
            // Any earlier salmon error highlight is cleared first, so only a failure in this call
            // leaves the field marked.
            myNextWL1.Background = System.Windows.Media.Brushes.White;
            myTextBox2.Background = System.Windows.Media.Brushes.White;
            if (tb != null) tb.Background = System.Windows.Media.Brushes.White;

            // The index moves by rf points per click, and the stepped value stays in the field
            // even when the check below rejects it.
            myNextWL1.Value = (int)myNextWL1.Value + rf;
            float number = 0;
            string error = "";

            // The range check only runs while the plot or the field is shown; when both are hidden
            // the marker is redrawn without it.
            if (myTextPlot.Visibility == Visibility.Visible ||
                myNextWL1.Visibility == Visibility.Visible)
            {
                if (myNextWL1.Value < 1 ||
                    number > spc.ew)
                    error = "Data entered is not inside the wavelength range of the choosen sample set.";
                if (error.Length > 0)
                {
                    // On error the plot is left as it was: the old marker is only removed further
                    // down.
                    OnError(error);
                    myNextWL1.Background = System.Windows.Media.Brushes.Salmon;
                    return;
                }
            }

            var plotModell = myTextPlot.Model;
            // The last series is taken to be the previous marker line, so removing it here and
            // adding the new one at the end keeps one marker on the plot. Series 0 must be a
            // LineSeries whose ItemsSource is a List<DataPoint>.
            plotModell.Series.RemoveAt(plotModell.Series.Count - 1);
            var ser = plotModell.Series[0] as LineSeries;
            var reflect = ser.ItemsSource as List<DataPoint>;
            dPoints = new List<DataPoint>();
            // The index is 1-based, so index 1 maps to spc.sw. Example: sw = 400, wi = 2 and index
            // 11 give wl = 400 + 10 * 2 = 420.
            double wl = spc.sw + ((int)myNextWL1.Value - 1) * spc.wi;
            // The marker is clamped below the end of the range by nmdl.postoffset steps; with ew =
            // 2498, wi = 2 and postoffset = 5 any wl above 2488 becomes 2488.
            if (wl > spc.ew - nmdl.postoffset * spc.wi)
                wl = spc.ew - nmdl.postoffset * spc.wi;
            double yhigh = 1;
            // Every point at or below wl overwrites the reading, so the last such point in list
            // order wins, which is the nearest one at or below wl when X ascends. If no point
            // qualifies, the text box keeps its old value and the line height stays 1.
            for (var i = 0; i < reflect.Count; i++)
                if (reflect[i].X <= wl)
                {
                    myTextBox2.Text = reflect[i].Y.ToString("0.000");
                    yhigh = reflect[i].Y;
                }

            dPoints.Add(new DataPoint(wl, 0));
            // The line runs from 0 up to the spectrum value, but never shorter than 0.5, so it
            // stays visible at low readings.
            dPoints.Add(new DataPoint(wl, Math.Max(0.5, yhigh)));
            var lS2 = new LineSeries
            {
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromRgb(128, 0, 0)
            };
            lS2.ItemsSource = dPoints;
            plotModell.Series.Add(lS2);
            myTextPlot.Model = plotModell;
            myTextPlot.Model.InvalidatePlot(true);
            myTextPlot.InvalidatePlot(true);
        }

        private void OnWlRightt(object sender, RoutedEventArgs e)
        {
            myNextWL1.Background = System.Windows.Media.Brushes.White;
            myTextBox2.Background = System.Windows.Media.Brushes.White;
            if (tb != null) tb.Background = System.Windows.Media.Brushes.White;

            // Same as OnWlRight but moves ten steps of rf per click; the range check, clamping and
            // redraw below are identical.
            myNextWL1.Value = (int)myNextWL1.Value + 10 * rf;
            float number = 0;
            string error = "";

            if (myTextPlot.Visibility == Visibility.Visible ||
                myNextWL1.Visibility == Visibility.Visible)
            {
                // Only the lower bound on the index is checked here; values beyond the end are
                // pulled back by the clamp on wl below.
                if (myNextWL1.Value < 1 ||
                    number > spc.ew)
                    error = "Data entered is not inside the wavelength range of the choosen sample set.";
                if (error.Length > 0)
                {
                    OnError(error);
                    myNextWL1.Background = System.Windows.Media.Brushes.Salmon;
                    return;
                }
            }

            var plotModell = myTextPlot.Model;
            // Removes the previous marker line, relying on it being the last series, as in
            // OnWlRight.
            plotModell.Series.RemoveAt(plotModell.Series.Count - 1);
            var ser = plotModell.Series[0] as LineSeries;
            var reflect = ser.ItemsSource as List<DataPoint>;
            dPoints = new List<DataPoint>();
            // Worked example as above: sw = 400, wi = 2 and index 21 give wl = 440.
            double wl = spc.sw + ((int)myNextWL1.Value - 1) * spc.wi;
            if (wl > spc.ew - nmdl.postoffset * spc.wi)
                wl = spc.ew - nmdl.postoffset * spc.wi;
            double yhigh = 1;
            for (var i = 0; i < reflect.Count; i++)
                if (reflect[i].X <= wl)
                {
                    myTextBox2.Text = reflect[i].Y.ToString("0.000");
                    yhigh = reflect[i].Y;
                }

            // Draws the marker from zero up to the reading, with 0.5 as the minimum height.
            dPoints.Add(new DataPoint(wl, 0));
            dPoints.Add(new DataPoint(wl, Math.Max(0.5, yhigh)));
            var lS2 = new LineSeries
            {
                LineStyle = LineStyle.Solid,
                Color = OxyColor.FromRgb(128, 0, 0)
            };
            lS2.ItemsSource = dPoints;
            plotModell.Series.Add(lS2);
            myTextPlot.Model = plotModell;
            myTextPlot.Model.InvalidatePlot(true);
            myTextPlot.InvalidatePlot(true);
        }

        #endregion

        #region Calibration selection

        private void OnMLRModelListSelChanged(object sender, SelectionChangedEventArgs e)
        {
            var plotModell = myMLRPlot.Model;
            sPoints = new List<ScatterPoint>();

            // Nothing happens until the plot has a model and at least one row is selected.
            if (plotModell != null && myNewMLRModelList.SelectedItems.Count > 0)
            {
                // The first selected row decides the direction: if it is not yet flagged, all
                // selected rows are flagged, otherwise all are unflagged, so a mixed selection is
                // toggled as a group.
                if ((myNewMLRModelList.SelectedItems[0] as PCASample).Select == false)
                {
                    for (var i = 0; i < myNewMLRModelList.SelectedItems.Count; i++)
                    {
                        (myNewMLRModelList.SelectedItems[i] as PCASample).Select = true;
                        // Each point is laboratory value against prediction, sized by ppsize,
                        // carrying Hvalue as its value and "Position - Name" as its tag for the
                        // tracker.
                        sPoints.Add(new ScatterPoint((myNewMLRModelList.SelectedItems[i] as PCASample).Lab,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Pre, ppsize, (myNewMLRModelList.SelectedItems[i] as PCASample).Hvalue,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Position.ToString() + " - " +
                            (myNewMLRModelList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        // Orange marks flagged samples. The unflag branch below sets no
                        // MarkerFill, so the series gets the plot's default colour.
                        sSeries.MarkerFill = OxyColors.Orange;
                        sSeries.MarkerSize = ppsize;
                        sSeries.Title = "";
                        // A new overlay is added on each selection change and nothing here removes
                        // older ones; OnMLRModelUnselect clears them.
                        plotModell.Series.Add(sSeries);

                        myMLRPlot.Model = plotModell;
                        myMLRPlot.Model.InvalidatePlot(true);
                        myMLRPlot.InvalidatePlot(true);
                    }


                    // The same samples are then drawn on the residual plot, with Diff instead of
                    // Pre as the y value. This model is not checked for null.
                    plotModell = myMLRePlot.Model;

                    sPoints = new List<ScatterPoint>();

                    for (var i = 0; i < myNewMLRModelList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((myNewMLRModelList.SelectedItems[i] as PCASample).Lab,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Diff, ppsize, (myNewMLRModelList.SelectedItems[i] as PCASample).Hvalue,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Position.ToString() + " - " +
                            (myNewMLRModelList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerFill = OxyColors.Orange;
                        sSeries.MarkerSize = ppsize;
                        sSeries.Title = "";
                        plotModell.Series.Add(sSeries);

                        myMLRePlot.Model = plotModell;
                        myMLRePlot.Model.InvalidatePlot(true);
                        myMLRePlot.InvalidatePlot(true);
                    }
                }
                else
                {
                    // Unflag branch: clears Select on every selected row and draws the same points
                    // without the orange fill.
                    for (var i = 0; i < myNewMLRModelList.SelectedItems.Count; i++)
                    {
                        (myNewMLRModelList.SelectedItems[i] as PCASample).Select = false;
                        sPoints.Add(new ScatterPoint((myNewMLRModelList.SelectedItems[i] as PCASample).Lab,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Pre, ppsize, (myNewMLRModelList.SelectedItems[i] as PCASample).Hvalue,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Position.ToString() + " - " +
                            (myNewMLRModelList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerSize = ppsize;
                        sSeries.Title = "";
                        plotModell.Series.Add(sSeries);

                        myMLRPlot.Model = plotModell;
                        myMLRPlot.Model.InvalidatePlot(true);
                        myMLRPlot.InvalidatePlot(true);
                    }


                    // Repeats the residual plot overlay for the unflagged rows, using Diff as the
                    // y value.
                    plotModell = myMLRePlot.Model;

                    sPoints = new List<ScatterPoint>();

                    for (var i = 0; i < myNewMLRModelList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((myNewMLRModelList.SelectedItems[i] as PCASample).Lab,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Diff, ppsize, (myNewMLRModelList.SelectedItems[i] as PCASample).Hvalue,
                            (myNewMLRModelList.SelectedItems[i] as PCASample)
                            .Position.ToString() + " - " +
                            (myNewMLRModelList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        var sSeries = new ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerSize = ppsize;
                        sSeries.Title = "";
                        plotModell.Series.Add(sSeries);

                        myMLRePlot.Model = plotModell;
                        myMLRePlot.Model.InvalidatePlot(true);
                        myMLRePlot.InvalidatePlot(true);
                    }
                }
            }
        }


        private void OnMLRModelUnselect(object sender, RoutedEventArgs e)
        {
            var plotModell = myMLRPlot.Model;

            // Walks backwards so that removing a series does not shift the ones still to be
            // checked. Series 0 is never removed, and only series without a TrackerKey go, which
            // covers the overlays added on selection change since they set none.
            for (var i = plotModell.Series.Count; i > 1; i--)
                if (plotModell.Series[i - 1].TrackerKey == null) plotModell.Series.RemoveAt(i - 1);
            plotModell.InvalidatePlot(true);
            myMLRPlot.InvalidatePlot(true);

            plotModell = myMLRePlot.Model;
            // Same removal on the residual plot.
            for (var i = plotModell.Series.Count; i > 1; i--)
                if (plotModell.Series[i - 1].TrackerKey == null) plotModell.Series.RemoveAt(i - 1);
            plotModell.InvalidatePlot(true);
            myMLRePlot.InvalidatePlot(true);


            myNewMLRModelList.UnselectAll();
            // Clears the Select flag on every sample, not only the rows that were selected in the
            // grid.
            for (var i = newPCASamples.Count; i > 0; i--)
                newPCASamples.ElementAt(i - 1).Select = false;
            myNewMLRModelList.AutoGenerateColumns = false;
            // Resets the grid's ItemsSource to newPCASamples so the cleared flags are shown.
            myNewMLRModelList.ItemsSource = newPCASamples;
            MLRstat.Text = "Samples \nin model: " + newPCASamples.Count;
        }

        private void OnMLRReRun(object sender, EventArgs e)
        {
            //set all databoxes free
            myNewMLRModelData.ItemsSource = null;
            myNewMLRModelData.Items.Clear();
            myNewMLRModelData.Items.Refresh();
            // Switches from the model output view back to the input panels for a new run.
            myNewMLRModelGrid.Visibility = Visibility.Hidden;
            myModelOutputLeft.Visibility = Visibility.Hidden;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewMLRModelInputGrid.Visibility = Visibility.Visible;

            // Earlier results are dropped and the outlier pass count is reset to 0 before the
            // model run restarts.
            newMLRModels = new ObservableCollection<MLRModel>();
            myMLROutl.Value = 0;
            OnNewMLRModelStart(false, false);
        }

        /// <summary>
        ///     select model samples, which are all SEL values below the outlier stats
        /// </summary>
        private void OnMLRSelectRegular(object sender, EventArgs e)
        {
            // Marks the outliers, then flips every flag, so the samples left selected are the ones
            // within the limit. Example: of 20 samples with 3 above the t limit, 17 end up
            // selected.
            OnMLRSelectOutliers(null, null);
            OnMLRReverseSelect(null, null);
        }

        /// <summary>
        ///     select model samples, which are all SEL values above the outlier stats
        /// </summary>
        private void OnMLRSelectOutliers(object sender, EventArgs e)
        {
            // nOut counts the samples flagged as outliers and is shown in the status text.
            var nOut = 0;
            myNewMLRModelList.UnselectAll();
            // All spc.ns entries are set to 1 first; only the outliers found below are set to 0,
            // so in l_delete 0 marks a flagged sample.
            for (var i = 0; i < spc.ns; i++) spc.l_delete[i] = 1;
            for (var i = 0; i < myNewMLRModelList.Items.Count; i++) (myNewMLRModelList.Items[i] as PCASample).Select = false;
            // Without the t statistic checked nothing is flagged; the warning is not awaited, so
            // the status line is still updated below.
            if (MLRTOutlCh.IsChecked == false)
            {
                DialogManager.ShowMessageAsync(this, "Warning", "No outlier statistic selected: t value");
            }
            else
            {
                // A sample is an outlier when the absolute value of its t exceeds the myMLRTOutl
                // limit; values equal to the limit are kept.
                for (var i = 0; i < myNewMLRModelList.Items.Count; i++)
                    if (Math.Abs((myNewMLRModelList.Items[i] as PCASample).t) > myMLRTOutl.Value)
                    {
                        (myNewMLRModelList.Items[i] as PCASample).Select = true;
                        // origPosition is 1-based, so 1 is subtracted to index l_delete.
                        spc.l_delete[(myNewMLRModelList.Items[i] as PCASample).origPosition-1] = 0;
                        nOut++;
                    }
            }
            myNewMLRModelList.Focus();
            // Status shows all listed samples and the number flagged as outliers.
            MLRstat.Text = "Samples \nin model: " + myNewMLRModelList.Items.Count + "\noutlier: " + nOut;
        }

        private void OnMLRReverseSelect(object sender, RoutedEventArgs e)
        {
            myNewMLRModelList.UnselectAll();
            var nClus = 0;
            // Flips each row's flag and writes the matching l_delete entry: newly flagged rows get
            // 0, newly cleared rows get 1. nClus counts only the newly flagged rows.
            for (var i = 0; i < myNewMLRModelList.Items.Count; i++)
                if ((myNewMLRModelList.Items[i] as PCASample).Select == false)
                {
                    (myNewMLRModelList.Items[i] as PCASample).Select = true;
                    spc.l_delete[(myNewMLRModelList.Items[i] as PCASample).origPosition-1] = 0;
                    nClus++;
                }
                else if ((myNewMLRModelList.Items[i] as PCASample).Select == true)
                {
                    (myNewMLRModelList.Items[i] as PCASample).Select = false;
                    spc.l_delete[(myNewMLRModelList.Items[i] as PCASample).origPosition-1] = 1;
                }

            // Here the sample count is taken from newPCASamples, not from the grid's Items as in
            // OnMLRSelectOutliers.
            MLRstat.Text = "Samples \nin model: " + newPCASamples.Count + "\nselected: " + nClus;
            myNewMLRModelList.Focus();
        }

        #endregion

        #region ComboBox setups

        /// <summary>
        ///     set all settings according to choosen algorithm
        /// </summary>
        private void OnCB_MLRChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast requires the sender to be a ComboBox; nothing is changed while no series is
            // active.
            var cB = (ComboBox) sender;
            if (aktiveserie == null) return;
            // Settings shared by all algorithms are restored first and the Norris-only controls
            // hidden, so a branch below only has to change what differs.
            MLRCFile.IsEnabled = true;
            MLRTFileList.IsEnabled = true;
            MLRRFileList.IsEnabled = true;
            MLRSpectra2PretLbL.IsEnabled = true;
            myMLRSearch.IsEnabled = true;
            MLRSmooth2LbL.Visibility = Visibility.Visible;
            myMLR2Smooth2.Visibility = Visibility.Visible;
            MLRSmooth2LbL.IsEnabled = true;
            myMLRSmooth2.IsEnabled = true;
            MLRNorrisCyclesLbL.Visibility = Visibility.Hidden;
            myMLRNorrisCycles.Visibility = Visibility.Hidden;
            myMLRNorrisSM.Visibility = Visibility.Hidden;
            myMLRFvalue.IsEnabled = true;
            myMLRDistValue.IsEnabled = true;
            // For index 7 the factor count is fixed at 3 and locked, and the derivative controls
            // are refreshed through OnDerKindChanged.
            if (cB.SelectedIndex == 7)
            {
                myMLRSkip.IsEnabled = true;
                myMLROutl.IsEnabled = true;
                OnDerKindChanged(myMLRDerivativeKind, null);
                myMLRFactors.Value = 3;
                myMLRFactors.IsEnabled = false;
                myMLRFvalue.IsEnabled = false;
            }
            else if (cB.SelectedIndex == 5 || cB.SelectedIndex == 6) //NORRIS OR GLOBAL NORRIS
            {
                // The Norris branches force 2nd-derivative pretreatment with no scatter
                // correction, relabel gap and smoothing as maxima with start values of 15, show
                // the Norris cycle controls and force the direct search on and lock it.
                myMLRScatterCorrection.SelectedIndex = 0;
                myMLRDerivativeKind.SelectedIndex = 2; // - 2nd derivative
                myMLRSkip.IsEnabled = false;
                MLRGapLbL.Content = "Max gap:";
                MLRSmoothLbL.Content = "Max smooth:";
                MLRSmooth2LbL.IsEnabled = false;
                myMLR2Smooth2.IsEnabled = false;
                myMLRSmooth2.IsEnabled = false;
                MLRNorrisCyclesLbL.Visibility = Visibility.Visible;
                myMLRNorrisCycles.Visibility = Visibility.Visible;
                myMLRNorrisSM.Visibility = Visibility.Visible;
                MLRSpectra2PretLbL.IsEnabled = false;
                myMLRSearch.IsChecked = true;
                myMLRSearch.IsEnabled = false;
                myMLRGap.Value = 15;
                myMLRSmooth.Value = 15;
                myMLRSmooth2.Value = 1;
                myMLRNorrisCycles.Value = 3;
                myMLRSkip.Value = 0;
                MLRRFileList.IsEnabled = false;
                // The second file list is locked and emptied here, and one factor is used.
                MLRRFileList.SelectedIndex = -1;
                MLRTFileList.IsEnabled = true;
                myMLROutl.IsEnabled = true;
                myMLRFactors.Value = 1;
                myMLRFvalue.IsEnabled = false;
            }
            else if (cB.SelectedIndex == 0)
            {
                // Index 0 uses raw spectra: the test file follows the calibration file, all
                // pretreatment is zeroed, outlier passes are disabled and the factor count is
                // fixed at 10.
                MLRTFileList.SelectedValue = MLRCFile.Text;
                myMLRScatterCorrection.SelectedIndex = 0;
                myMLRDerivativeKind.SelectedIndex = 0; //raw spectra - no 2nd deri
                myMLRSkip.IsEnabled = false;
                MLRGapLbL.Content = "Gap:";
                MLRSmoothLbL.Content = "Smooth:";
                MLRSmooth2LbL.Content = "Smooth2:";
                MLRSpectra2PretLbL.IsEnabled = false;
                myMLRDerivative.Value = 0;
                myMLRGap.Value = 0;
                myMLRSmooth.Value = 1;
                myMLRSmooth2.Value = 1;
                myMLRSkip.Value = 0;
                myMLROutl.Value = 0;
                myMLROutl.IsEnabled = false;
                MLRRFileList.IsEnabled = false;
                MLRRFileList.SelectedIndex = 0;
                myMLRFactors.Value = 10;
                myMLRFactors.IsEnabled = false;
                myMLRFvalue.IsEnabled = false;
                myMLRDistValue.IsEnabled = false;
            }
            else
            {
                // All other methods enable outliers, skip and factor settings, and start the
                // factor count at one tenth of aktiveserie.Ns.
                MLROutlierLbL.IsEnabled = true;
                myMLROutl.IsEnabled = true;
                myMLRSkip.IsEnabled = true;
                OnDerKindChanged(myMLRDerivativeKind, null);
                MLRSpectra2PretLbL.IsEnabled = true;
                myMLROutl.IsEnabled = true;
                if (aktiveserie != null) myMLRFactors.Value = aktiveserie.Ns / 10;
                myMLRFactors.IsEnabled = true;
                if (MLRRFileList != null) MLRRFileList.IsEnabled = true;
            }

            // Runs after every branch and overrides it: when aktiveserie.Nw is 0, the second file
            // list, its factor and the distance value are disabled and the distance is set to 0.
            if (aktiveserie.Nw == 0)
            {
                MLRRFileList.IsEnabled = false;
                MLRRFileList.SelectedIndex = -1;
                myMLRRFactor.IsEnabled = false;
                myMLRDistValue.IsEnabled = false;
                myMLRDistValue.Value = 0;
            }
        }

        /// <summary>
        ///     Kind of direct search - change of settings
        /// </summary>
        private void OnSearch_Checked(object sender, RoutedEventArgs e)
        {
            // This handler serves both the MLR and PLS search check boxes and tells them apart by
            // sender.
            if (sender == myMLRSearch)
            {
                // The first two methods do not allow the direct search, so the box is unchecked
                // again after the message.
                if (myMLRMethod.SelectedIndex < 2)
                {
                    OnInformation(
                        "Only applicable for automated MLR algorithms: forward, stepwise, best triplet.\nNot useful for NORRIS regression.");
                    myMLRSearch.IsChecked = false;
                }
                else if (myMLRMethod.SelectedIndex == 5 || myMLRMethod.SelectedIndex == 6)
                {
                }
                else
                // scatter correction and yoke deri is not applicable
                {
                    // With the search on, pretreatment is locked to derivative kind 1 and all its
                    // inputs are disabled.
                    myMLRScatterCorrection.IsEnabled = false;
                    myMLRDerivativeKind.SelectedIndex = 1; //2. deri Lawrence
                    OnDerKindChanged(myMLRDerivativeKind, null);
                    myMLRDerivativeKind.IsEnabled = false;
                    myMLRDerivative.IsEnabled = false;
                    myMLRGap.IsEnabled = false;
                    myMLRSmooth.IsEnabled = false;
                    myMLRSmooth2.IsEnabled = false;

                    // Skip and outlier pass start values depend on project.Mode; "myMode" reads
                    // them from the first entry of defaults, which must then exist, and any
                    // unlisted mode keeps the current values. The null checks let this run while
                    // those controls are not yet created.
                    if (project.Mode == "myMode")
                    {
                        if (myMLRSkip != null) myMLRSkip.Value = defaults.ElementAt(0).Rf;
                        if (myMLROutl != null) myMLROutl.Value = defaults.ElementAt(0).OutlierPasses;
                    }
                    else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
                    {
                        if (myMLRSkip != null) myMLRSkip.Value = 3;
                        if (myMLROutl != null) myMLROutl.Value = 2;
                    }
                    else if (project.Mode == "UCalMode")
                    {
                        if (myMLRSkip != null) myMLRSkip.Value = 3;
                        if (myMLROutl != null) myMLROutl.Value = 2;
                    }
                    else if (project.Mode == "DefaultMode")
                    {
                        if (myMLRSkip != null) myMLRSkip.Value = 7;
                        if (myMLROutl != null) myMLROutl.Value = 2;
                    }
                    else if (project.Mode == "ZeroMode")
                    {
                        if (myMLRSkip != null) myMLRSkip.Value = 0;
                        if (myMLROutl != null) myMLROutl.Value = 0;
                    }
                }
            }
            else if (sender == myPLSSearch) //direct search of values
            {
                // Any PLS version other than the first is switched back to index 0 before the
                // search settings are applied.
                if (myPLSversion.SelectedIndex > 0)
                {
                    OnInformation("Not applicable for BVS PLS, iPLS or rPLS.");
                    myPLSversion.SelectedIndex = 0;
                }

                // Unlike the MLR branch, the pretreatment lock here is applied every time,
                // including after the version was reset.
                myPLSScatterCorrection.IsEnabled = false;
                myPLSDerivativeKind.SelectedIndex = 1; //2. deri Lawrence
                OnDerKindChanged(myPLSDerivativeKind, null);
                myPLSDerivativeKind.IsEnabled = false;
                myPLSDerivative.IsEnabled = false;
                myPLSGap.IsEnabled = false;
                myPLSSmooth.IsEnabled = false;
                myPLSSmooth2.IsEnabled = false;
                // The BVS and rPLS options are hidden, as they do not apply to the version
                // selected above.
                if (myBVSWW != null) myBVSWW.Visibility = Visibility.Hidden;
                if (myBVST != null) myBVST.Visibility = Visibility.Hidden;
                if (myBVSDisableCV != null) myBVSDisableCV.Visibility = Visibility.Hidden;
                if (myBVSFixFac != null) myBVSFixFac.Visibility = Visibility.Hidden;
                if (myBVSOneTerm != null) myBVSOneTerm.Visibility = Visibility.Hidden;
                if (WWLbL != null) WWLbL.Visibility = Visibility.Hidden;
                if (WWLbLa != null) WWLbLa.Visibility = Visibility.Hidden;
                if (BVSTLbL != null) BVSTLbL.Visibility = Visibility.Hidden;
                if (rPLSIterLbL != null) rPLSIterLbL.Visibility = Visibility.Hidden;
                if (myrPLSIter != null) myrPLSIter.Visibility = Visibility.Hidden;

                // Same mode-dependent start values as in the MLR branch, written to the PLS skip
                // and outlier controls.
                if (project.Mode == "myMode")
                {
                    if (myPLSSkip != null) myPLSSkip.Value = defaults.ElementAt(0).Rf;
                    if (myPLSOutl != null) myPLSOutl.Value = defaults.ElementAt(0).OutlierPasses;
                }
                else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
                {
                    if (myPLSSkip != null) myPLSSkip.Value = 3;
                    if (myPLSOutl != null) myPLSOutl.Value = 2;
                }
                else if (project.Mode == "UCalMode")
                {
                    if (myPLSSkip != null) myPLSSkip.Value = 3;
                    if (myPLSOutl != null) myPLSOutl.Value = 2;
                }
                else if (project.Mode == "DefaultMode")
                {
                    if (myPLSSkip != null) myPLSSkip.Value = 7;
                    if (myPLSOutl != null) myPLSOutl.Value = 2;
                }
                else if (project.Mode == "ZeroMode")
                {
                    if (myPLSSkip != null) myPLSSkip.Value = 0;
                    if (myPLSOutl != null) myPLSOutl.Value = 0;
                }
            }
        }

        #endregion


    }
}
