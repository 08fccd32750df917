/*
 * Builds OxyPlot scatter charts that set reference values (Lab) against model predictions,
 * prediction errors, leverage or X residuals, and puts the finished PlotModel on the PlotView
 * passed in. The view passed in chooses everything: the layout sizing, which sample fields go on
 * each axis, the tracker text, the axis titles and ranges, any guide lines, and which list control
 * a click selects. Each sample becomes a point tagged "position - name", and its colour value
 * comes from Lab, Position or Hvalue depending on the D2Kind field. Some views first get a grey
 * series of cross-validated predictions (CV_Pre). The main series is then drawn on top and its
 * points are also kept in the shared sPoints field.
 */
using Accord.Math;
using Accord.Statistics.Analysis;
using Alligator;
using ClosedXML.Excel;
using GarteTix;
using MahApps.Metro.Controls;
using MathNet.Numerics.LinearAlgebra.Double;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OxyPlot;
using LineStyle = OxyPlot.LineStyle;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Linq;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Redraws one result plot for the given samples by comparing sender with each plot field
        /// in turn to choose every branch below. A view that matches none of them still gets a
        /// plain chart of Lab on x against Pre on y, titled X and Y, with no grey series and no
        /// click handling.
        /// </summary>
        private void PaintValOnCanvas(PlotView sender, float[,] tspect, ObservableCollection<PCASample> samples)
        {
            // This first chain only resizes the layout for the PLS, MLR, SVM and ANN views; views
            // that land in an empty branch or in none keep their current size.
            if (sender.Equals(myPLSPlot) || sender.Equals(myPLSePlot) || sender.Equals(myPLSlPlot) || sender == myPLSXPlot)
            {
                // The two PLS tab columns split the combined width of PLSc0 and PLSc1 equally, and
                // the plot becomes a square whose side is the smaller of the row height and the
                // second column's width less 20. For example, a column 500 wide and a row 450 high
                // give min(450, 480) = 450, so a 450 by 450 plot.
                TabPLSGrid.Width = PLSc0.ActualWidth + PLSc1.ActualWidth;
                TabPLS1c.Width = new GridLength((PLSc0.ActualWidth + PLSc1.ActualWidth) / 2.0);
                TabPLS2c.Width = new GridLength((PLSc0.ActualWidth + PLSc1.ActualWidth) / 2.0);
                TabControlPLS1.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2.0;
                TabControlPLS2.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2.0;
                sender.Width = Math.Min(TabPLS2h.ActualHeight, TabPLS2c.ActualWidth - 20.0);
                sender.Height = sender.Width;
            }
            else if (sender.Equals(myPLSXyPlot) || sender.Equals(myPLSXePlot) || sender.Equals(myPLSlPlot) || sender == myPLSXPlot)
            {
            }
            else if (sender.Equals(myMLRPlot) || sender.Equals(myMLRePlot))
            {
                // The row TabMLR2h is set to the window height less 200, and the plot is squared
                // from the GridLength values just assigned rather than from ActualWidth. A 900
                // high window and a 500 wide column give min(700, 480), so a 480 by 480 plot.
                TabMLRGrid.Width = MLRc0.ActualWidth + MLRc1.ActualWidth;
                TabMLR1c.Width = new GridLength((MLRc0.ActualWidth + MLRc1.ActualWidth) / 2.0);
                TabMLR2c.Width = new GridLength((MLRc0.ActualWidth + MLRc1.ActualWidth) / 2.0);
                TabMLR2h.Height = new GridLength(ActualHeight - 200.0);
                sender.Width = Math.Min(TabMLR2h.Height.Value, TabMLR2c.Width.Value - 20.0);
                sender.Height = sender.Width;
            }
            else if (sender.Equals(myMLRXyPlot) || sender.Equals(myMLRXePlot))
            {
            }
            else if (sender.Equals(myNSVMPlot3) || sender.Equals(myNSVMePlot3))
            {
                // Takes half of both SVM columns less 10 and the row height less 80, then sets
                // both sides to the smaller so the plot stays square. Columns of 400 and 400 with
                // a 300 high row give 390 and 220, so a 220 by 220 plot.
                sender.Width = (SVMc0.ActualWidth + SVMc1.ActualWidth) / 2.0 - 10;
                sender.Height = SVMr1.ActualHeight - 80;
                sender.Height = Math.Min(sender.Height, sender.Width);
                sender.Width = sender.Height;
            }
            else if (sender.Equals(myNANNPlot3) || sender.Equals(myNANNePlot3))
            {
                // Same squaring rule as the SVM views, using the ANN columns and row.
                sender.Width = (ANNc0.ActualWidth + ANNc1.ActualWidth) / 2.0 - 10;
                sender.Height = ANNr1.ActualHeight - 80;
                sender.Height = Math.Min(sender.Height, sender.Width);
                sender.Width = sender.Height;
            }
            else if (sender.Equals(myANNxyPlot) || sender.Equals(myANNxePlot))
            {
            }

            // sPoints is a field, so this new list drops the points of the previous call and keeps
            // this chart's main points after the method returns.
            sPoints = new List<ScatterPoint>();
            var model1 = new PlotModel();
            // Only the views listed here get the grey series of cross-validated predictions, which
            // is built before and drawn beneath the main points.
            if (sender.Equals(myPLSPlot) || sender.Equals(myPLSePlot) || sender.Equals(myPLSXyPlot) || sender.Equals(myPLSXePlot) || sender.Equals(mySVMxyPlot) || sender.Equals(mySVMxePlot) || sender.Equals(myANNxyPlot) || sender.Equals(myANNxePlot) || sender.Equals(myNSVMPlot3) || sender.Equals(myNANNPlot3) || sender.Equals(myNSVMePlot3) || sender.Equals(myNANNePlot3))
            {
                List<ScatterPoint> kPoints = new List<ScatterPoint>();
                // On error views the grey point's y is the cross-validation error CV_Pre minus
                // Lab; CV_Pre 12.3 with Lab 12.0 gives 0.3. On the other views y is CV_Pre itself.
                if (sender.Equals(myPLSePlot) || sender.Equals(myNSVMePlot3) || sender.Equals(myNANNePlot3) || sender.Equals(myPLSXePlot) || sender.Equals(mySVMxePlot) || sender.Equals(myMLRXePlot) || sender.Equals(myMLRePlot) || sender.Equals(myLOCALxePlot) || sender.Equals(myANNxePlot))
                {
                    for (int k = 0; k < samples.Count; k++)
                    {
                        // Both branches share the same test, so a sample enters the grey series
                        // exactly when |CV_Pre| exceeds 0.00001, whatever D2Kind is, and a CV_Pre
                        // of zero counts as no cross-validated prediction. D2Kind only picks the
                        // colour value: Lab when it is 1, Hvalue otherwise.
                        if (D2Kind == 1 && Math.Abs(samples.ElementAt(k).CV_Pre) > 0.00001)
                        {
                            // ScatterPoint takes x, y, marker size ppsize, the value read by the
                            // colour axis, and the tag that the tracker shows.
                            kPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).CV_Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Lab,
                                samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name));
                        }
                        else if (Math.Abs(samples.ElementAt(k).CV_Pre) > 0.00001)
                        {
                            kPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).CV_Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Hvalue,
                                samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name));
                        }
                    }
                }
                else
                {
                    for (int k = 0; k < samples.Count; k++)
                    {
                        if (D2Kind == 1 && Math.Abs(samples.ElementAt(k).CV_Pre) > 0.00001)
                        {
                            kPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).CV_Pre, ppsize, samples.ElementAt(k).Lab,
                                samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name));
                        }
                        else if (Math.Abs(samples.ElementAt(k).CV_Pre) > 0.00001)
                        {
                            kPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).CV_Pre, ppsize, samples.ElementAt(k).Hvalue,
                                samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name));
                        }
                    }
                }
                ScatterSeries s0 = new ScatterSeries();
                s0.ItemsSource = kPoints;
                // Uses the same filter as the loops above, so the i-th grey point belongs to
                // sample kIndex[i]. CV_Pre values of 0, 2.1, 0 and 3.4 give kIndex [1, 3], and
                // grey point 1 stands for sample 3.
                List<int> kIndex = Enumerable.Range(0, samples.Count).Where(i => Math.Abs(samples.ElementAt(i).CV_Pre) > 0.00001).ToList();
                s0.MarkerFill = OxyColor.FromRgb(128, 128, 128);
                // In these formats {Tag} is the point's tag and {2} and {4} are its x and y,
                // rounded to at most two decimals. The generic text stays only for views that none
                // of the branches below name.
                s0.TrackerFormatString = "{Tag}\nx: {2:0.##}\ny: {4:0.##}";
                if (sender.Equals(myPLSPlot) || sender.Equals(myNSVMPlot3) || sender.Equals(myNANNPlot3) || sender.Equals(myMLRPlot) || sender.Equals(myMLRXyPlot) || sender.Equals(myLOCALxyPlot) || sender.Equals(mySVMxyPlot) || sender.Equals(myANNxyPlot))
                {
                    s0.TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nNIRS: {4:0.##}";
                }
                else if (sender.Equals(myPLSePlot) || sender.Equals(myNSVMePlot3) || sender.Equals(myNANNePlot3) || sender.Equals(myMLRePlot) || sender.Equals(myMLRXePlot) || sender.Equals(myLOCALxePlot) || sender.Equals(mySVMxePlot) || sender.Equals(myANNxePlot))
                {
                    s0.TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nError: {4:0.##}";
                }
                else if (sender.Equals(myNMPCA2D) || sender.Equals(myNMPLS2D))
                {
                    s0.TrackerFormatString = "Sample {Tag}\nScore for factor x: {2:0.##}\nScore for factor y: {4:0.##}";
                }
                else if (sender.Equals(myPLSlPlot) || sender.Equals(myPLSlePlot))
                {
                    s0.TrackerFormatString = "Sample {Tag}\nLeverage: {2:0.##}\nError: {4:0.##}";
                }
                else if (sender.Equals(myPLSXPlot) || sender.Equals(myPLSlXPlot))
                {
                    s0.TrackerFormatString = "Sample {Tag}\nLeverage: {2:0.##}\nX residual: {4:0.##}";
                }

                // A left click on a grey point selects the item of its sample in the PLS model
                // list; kIndex maps the index of the hit point to that sample index. e.Handled is
                // set for every button so OxyPlot does not also pan or zoom on the click.
                if (sender.Equals(myPLSPlot) || sender.Equals(myPLSePlot) || sender.Equals(myPLSlPlot) || sender.Equals(myPLSXPlot) || sender.Equals(myPLSlePlot) || sender.Equals(myPLSlXPlot))
                {
                    s0.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                        if (e.ChangedButton == OxyMouseButton.Left)
                        {
                            var item = e.HitTestResult;
                            myNewPLSModelList.UnselectAll();
                            // Items is indexed by sample position, so the PLS model list has to
                            // hold one item per sample in the order of samples for the right row
                            // to be picked.
                            myNewPLSModelList.SelectedItems.Add(myNewPLSModelList.Items[kIndex[(int)item.Index]]);
                            myNewPLSModelList.ScrollIntoView(myNewPLSModelList.Items[kIndex[(int)item.Index]]);
                        }
                        else if (e.ChangedButton == OxyMouseButton.Right)
                        {
                        }
                        e.Handled = true;
                    };
                }

                // For the PLS sample plots, the hit index is mapped through kIndex to its sample
                // index, which selects that row in the PLS sample list and scrolls it into view.
                if (sender.Equals(myPLSXyPlot) || sender.Equals(myPLSXePlot))
                {
                    s0.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                        if (e.ChangedButton == OxyMouseButton.Left)
                        {
                            var item = e.HitTestResult;
                            myPLSSampleList.UnselectAll();
                            // Same lookup through kIndex as above, but against the PLS sample
                            // list, which likewise has to follow the order of samples.
                            myPLSSampleList.SelectedItems.Add(myPLSSampleList.Items[kIndex[(int)item.Index]]);
                            myPLSSampleList.ScrollIntoView(myPLSSampleList.Items[kIndex[(int)item.Index]]);
                        }
                        else if (e.ChangedButton == OxyMouseButton.Right)
                        {

                        }
                        e.Handled = true;
                    };
                }

                // The key picks the tracker template that the PlotView defines under the name
                // "orig"; the main series uses the same key.
                s0.TrackerKey = "orig";
                // Added before the main series, so the grey points are rendered first and lie
                // beneath it.
                model1.Series.Add(s0);
            }


            // The main series holds every sample with no CV_Pre filter, so a point's index equals
            // its sample index and the click handlers below use it directly. Error views plot Lab
            // against Pre minus Lab.
            if (sender.Equals(myPLSePlot) || sender.Equals(myNSVMePlot3) || sender.Equals(myNANNePlot3) || sender.Equals(myPLSXePlot) || sender.Equals(myMLRXePlot) || sender.Equals(myMLRePlot) || sender.Equals(myLOCALxePlot) || sender.Equals(mySVMxePlot) || sender.Equals(myANNxePlot))
            {
                for (int k = 0; k < samples.Count; k++)
                {
                    // D2Kind picks the colour value: 1 uses Lab, 6 uses Position, and any other
                    // value uses Hvalue, which D2Kind 0 later splits into two colours at 3.
                    if (D2Kind == 1) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Lab,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else if (D2Kind == 6) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Position,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else { sPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Hvalue,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                }
            }
            else if (sender.Equals(myPLSlPlot) || sender.Equals(myPLSlePlot))
            {
                // Leverage views put L on x and the prediction error on y; L 0.2 with Pre 5.5 and
                // Lab 5.0 gives the point (0.2, 0.5).
                for (int k = 0; k < samples.Count; k++)
                {
                    if (D2Kind == 1) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).L, samples.ElementAt(k).Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Lab,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else if (D2Kind == 6) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).L, samples.ElementAt(k).Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Position,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else { sPoints.Add(new ScatterPoint(samples.ElementAt(k).L, samples.ElementAt(k).Pre - samples.ElementAt(k).Lab, ppsize, samples.ElementAt(k).Hvalue,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                }
            }
            else if (sender.Equals(myPLSXPlot) || sender.Equals(myPLSlXPlot))
            {
                // X-residual views put L on x and Ex on y, with no Lab or Pre involved.
                for (int k = 0; k < samples.Count; k++)
                {
                    if (D2Kind == 1) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).L, samples.ElementAt(k).Ex, ppsize, samples.ElementAt(k).Lab,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else if (D2Kind == 6) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).L, samples.ElementAt(k).Ex, ppsize, samples.ElementAt(k).Position,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else { sPoints.Add(new ScatterPoint(samples.ElementAt(k).L, samples.ElementAt(k).Ex, ppsize, samples.ElementAt(k).Hvalue,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                }
            }
            else
            {
                // Every other view, including those matched nowhere above, plots Pre against Lab,
                // so a perfect prediction lies on the 1:1 line that the Ref/NIRS views draw later.
                for (int k = 0; k < samples.Count; k++)
                {
                    if (D2Kind == 1) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).Pre, ppsize, samples.ElementAt(k).Lab,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else if (D2Kind == 6) { sPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).Pre, ppsize, samples.ElementAt(k).Position,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                    else { sPoints.Add(new ScatterPoint(samples.ElementAt(k).Lab, samples.ElementAt(k).Pre, ppsize, samples.ElementAt(k).Hvalue,
                        samples.ElementAt(k).Position.ToString() + " - " + samples.ElementAt(k).Name)); }
                }
            }

            var s1 = new ScatterSeries();
            s1.ItemsSource = sPoints;
            s1.TrackerFormatString = "{Tag}\nx: {2:0.##}\ny: {4:0.##}";
            // Same table of tracker texts as for the grey series, so both series read alike on a
            // given view.
            if (sender.Equals(myPLSPlot) || sender.Equals(myNSVMPlot3) || sender.Equals(myNANNPlot3) || sender.Equals(myMLRPlot) || sender.Equals(myMLRXyPlot) || sender.Equals(myLOCALxyPlot) || sender.Equals(mySVMxyPlot) || sender.Equals(myANNxyPlot))
            {
                s1.TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nNIRS: {4:0.##}";
            }
            else if (sender.Equals(myPLSePlot) || sender.Equals(myNSVMePlot3) || sender.Equals(myNANNePlot3) || sender.Equals(myMLRePlot) || sender.Equals(myMLRXePlot) || sender.Equals(myLOCALxePlot) || sender.Equals(mySVMxePlot) || sender.Equals(myANNxePlot))
            {
                s1.TrackerFormatString = "Sample: {Tag}\nRef: {2:0.##}\nError: {4:0.##}";
            }
            else if (sender.Equals(myNMPCA2D) || sender.Equals(myNMPLS2D))
            {
                s1.TrackerFormatString = "Sample {Tag}\nScore for factor x: {2:0.##}\nScore for factor y: {4:0.##}";
            }
            else if (sender.Equals(myPLSlPlot) || sender.Equals(myPLSlePlot))
            {
                s1.TrackerFormatString = "Sample {Tag}\nLeverage: {2:0.##}\nError: {4:0.##}";
            }
            else if (sender.Equals(myPLSXPlot) || sender.Equals(myPLSlXPlot))
            {
                s1.TrackerFormatString = "Sample {Tag}\nLeverage: {2:0.##}\nX residual: {4:0.##}";
            }

            // A left click selects and scrolls to the MLR model list item at the clicked point's
            // index, which assumes that list has one item per sample in sample order. Marking the
            // event handled keeps OxyPlot from also panning or zooming.
            if (sender.Equals(myMLRPlot) || sender.Equals(myMLRePlot))
            {
                s1.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        var item = e.HitTestResult;
                        myNewMLRModelList.UnselectAll();
                        myNewMLRModelList.SelectedItems.Add(myNewMLRModelList.Items[(int)item.Index]);
                        myNewMLRModelList.ScrollIntoView(myNewMLRModelList.Items[(int)item.Index]);
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {
                    }
                    e.Handled = true;
                };
            }

            // On these PLS views both series select in myNewPLSModelList, the grey one through
            // kIndex and this one by its own index, because here every sample has a point.
            if (sender.Equals(myPLSPlot) || sender.Equals(myPLSePlot) || sender.Equals(myPLSlPlot) || sender.Equals(myPLSXPlot))
            {
                s1.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        var item = e.HitTestResult;
                        myNewPLSModelList.UnselectAll();
                        myNewPLSModelList.SelectedItems.Add(myNewPLSModelList.Items[(int)item.Index]);
                        myNewPLSModelList.ScrollIntoView(myNewPLSModelList.Items[(int)item.Index]);
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {
                    }
                    e.Handled = true;
                };
            }

            // MLR sample plots select the row with the clicked point's index in the MLR sample
            // list.
            if (sender.Equals(myMLRXyPlot) || sender.Equals(myMLRXePlot))
            {
                s1.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        var item = e.HitTestResult;
                        myMLRSampleList.UnselectAll();
                        myMLRSampleList.SelectedItems.Add(myMLRSampleList.Items[(int)item.Index]);
                        myMLRSampleList.ScrollIntoView(myMLRSampleList.Items[(int)item.Index]);
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {

                    }
                    e.Handled = true;
                };
            }

            // SVM sample plots select in the SVM sample list by the same index rule.
            if (sender.Equals(mySVMxyPlot) || sender.Equals(mySVMxePlot))
            {
                s1.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        var item = e.HitTestResult;
                        mySVMSampleList.UnselectAll();
                        mySVMSampleList.SelectedItems.Add(mySVMSampleList.Items[(int)item.Index]);
                        mySVMSampleList.ScrollIntoView(mySVMSampleList.Items[(int)item.Index]);
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {

                    }
                    e.Handled = true;
                };
            }

            // ANN sample plots select in the ANN sample list by the same index rule.
            if (sender.Equals(myANNxyPlot) || sender.Equals(myANNxePlot))
            {
                s1.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        var item = e.HitTestResult;
                        myANNSampleList.UnselectAll();
                        myANNSampleList.SelectedItems.Add(myANNSampleList.Items[(int)item.Index]);
                        myANNSampleList.ScrollIntoView(myANNSampleList.Items[(int)item.Index]);
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {

                    }
                    e.Handled = true;
                };
            }


            // PLS sample, leverage and X-residual plots select in the PLS sample list directly by
            // point index, unlike the grey series handler, which goes through kIndex.
            if (sender.Equals(myPLSXyPlot) || sender.Equals(myPLSXePlot) || sender.Equals(myPLSlePlot) || sender.Equals(myPLSlXPlot))
            {
                s1.MouseDown += delegate (object s, OxyMouseDownEventArgs e) {
                    if (e.ChangedButton == OxyMouseButton.Left)
                    {
                        var item = e.HitTestResult;
                        myPLSSampleList.UnselectAll();
                        myPLSSampleList.SelectedItems.Add(myPLSSampleList.Items[(int)item.Index]);
                        myPLSSampleList.ScrollIntoView(myPLSSampleList.Items[(int)item.Index]);
                    }
                    else if (e.ChangedButton == OxyMouseButton.Right)
                    {

                    }
                    e.Handled = true;
                };
            }

            s1.TrackerKey = "orig";
            model1.Series.Add(s1);
            // Both axes first get one shared range over all Lab and Pre values, padded by 5% of
            // the span on each side. Lab from 10 to 20 and Pre from 9 to 21 give min 9 and max 21,
            // a span of 12, and an axis from 8.4 to 21.6. CV_Pre is not included, so grey points
            // can fall outside the visible range.
            double min = 1000000, max = -1000000;
            for (int k = 0; k < samples.Count; k++)
            {
                if (samples.ElementAt(k).Lab > max) max = samples.ElementAt(k).Lab;
                if (samples.ElementAt(k).Pre > max) max = samples.ElementAt(k).Pre;
                if (samples.ElementAt(k).Lab < min) min = samples.ElementAt(k).Lab;
                if (samples.ElementAt(k).Pre < min) min = samples.ElementAt(k).Pre;
            }
            model1.IsLegendVisible = false;
            model1.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom });
            model1.Axes.Add(new LinearAxis() { Position = AxisPosition.Left });
            // Index 0 is the bottom axis and index 1 the left one, by the order in which they were
            // added. The colour axis is added last, which keeps these indexes valid.
            model1.Axes.ElementAt(0).MajorGridlineStyle = LineStyle.Solid;
            model1.Axes.ElementAt(1).MajorGridlineStyle = LineStyle.Solid;
            model1.Axes.ElementAt(0).Maximum = max + 0.05 * (max - min);
            model1.Axes.ElementAt(0).Minimum = min - 0.05 * (max - min);
            model1.Axes.ElementAt(1).Maximum = max + 0.05 * (max - min);
            model1.Axes.ElementAt(1).Minimum = min - 0.05 * (max - min);

            // Error views replace the y range with the range of Pre minus Lab, padded in the same
            // way, so small errors are not squeezed into the reference range. The leverage view
            // myPLSlPlot is also in this list.
            if (sender.Equals(myPLSePlot) || sender.Equals(myPLSlPlot) || sender.Equals(myPLSXePlot) || sender.Equals(myNSVMePlot3) || sender.Equals(myNANNePlot3) || sender.Equals(myMLRePlot) || sender.Equals(myMLRXePlot) || sender.Equals(myPLSlePlot) || sender.Equals(myLOCALxePlot) || sender.Equals(mySVMxePlot) || sender.Equals(myANNxePlot))
            {
                min = 1000000; max = -100000;
                for (int k = 0; k < samples.Count; k++)
                {
                    if ((samples.ElementAt(k).Pre - samples.ElementAt(k).Lab) > max) max = samples.ElementAt(k).Pre - samples.ElementAt(k).Lab;
                    if ((samples.ElementAt(k).Pre - samples.ElementAt(k).Lab) < min) min = samples.ElementAt(k).Pre - samples.ElementAt(k).Lab;
                }
                model1.Axes.ElementAt(1).Maximum = max + 0.05 * (max - min);
                model1.Axes.ElementAt(1).Minimum = min - 0.05 * (max - min);
            }

            // X-residual views take the y range from Ex instead.
            if (sender.Equals(myPLSXPlot) || sender.Equals(myPLSlXPlot))
            {
                min = 1000000; max = -100000;
                for (int k = 0; k < samples.Count; k++)
                {
                    if (samples.ElementAt(k).Ex > max) max = samples.ElementAt(k).Ex;
                    if (samples.ElementAt(k).Ex < min) min = samples.ElementAt(k).Ex;
                }
                model1.Axes.ElementAt(1).Maximum = max + 0.05 * (max - min);
                model1.Axes.ElementAt(1).Minimum = min - 0.05 * (max - min);
            }

            // Leverage and X-residual views take the x range from L. After these steps, min and
            // max hold whichever range was computed last.
            if (sender.Equals(myPLSlPlot) || sender.Equals(myPLSXPlot) || sender.Equals(myPLSlePlot) || sender.Equals(myPLSlXPlot))
            {
                min = 1000000; max = -100000;
                for (int k = 0; k < samples.Count; k++)
                {
                    if (samples.ElementAt(k).L > max) max = samples.ElementAt(k).L;
                    if (samples.ElementAt(k).L < min) min = samples.ElementAt(k).L;
                }
                model1.Axes.ElementAt(0).Maximum = max + 0.05 * (max - min);
                model1.Axes.ElementAt(0).Minimum = min - 0.05 * (max - min);
            }

            // These default titles remain only for views in none of the groups below, for example
            // myNMPCA2D.
            model1.Axes.ElementAt(0).Title = "X";
            model1.Axes.ElementAt(1).Title = "Y";
            if (sender.Equals(myPLSPlot) || sender.Equals(myPLSXyPlot) || sender.Equals(myNSVMPlot3) || sender.Equals(myNANNPlot3) || sender.Equals(myMLRPlot) || sender.Equals(myMLRXyPlot) || sender.Equals(myLOCALxyPlot) || sender.Equals(mySVMxyPlot) || sender.Equals(myANNxyPlot))
            {
                model1.Axes.ElementAt(0).Title = "Ref";
                model1.Axes.ElementAt(1).Title = "NIRS";
                // The grey 1:1 line marks where the prediction equals the reference. It is limited
                // to min and max, which for these views are still the unpadded Lab and Pre
                // extremes, so it stops short of the 5% margin.
                var la = new LineAnnotation() { MaximumX = max, MaximumY = max, MinimumX = min, MinimumY = min, StrokeThickness = 2, LineStyle = LineStyle.Solid, Color = OxyColor.FromRgb(200, 200, 200), Slope = 1, Intercept = 0 };
                model1.Annotations.Add(la);
            }
            else if (sender.Equals(myPLSePlot) || sender.Equals(myPLSXePlot) || sender.Equals(myNSVMePlot3) || sender.Equals(myNANNePlot3) || sender.Equals(myMLRePlot) || sender.Equals(myMLRXePlot) || sender.Equals(myLOCALxePlot) || sender.Equals(mySVMxePlot) || sender.Equals(myANNxePlot))
            {
                model1.Axes.ElementAt(0).Title = "Ref";
                model1.Axes.ElementAt(1).Title = "Error";
            }
            else if (sender.Equals(myPLSlPlot) || sender.Equals(myPLSlePlot))
            {
                model1.Axes.ElementAt(0).Title = "Leverage";
                model1.Axes.ElementAt(1).Title = "Error";
                // Dashed curves y = ±sqrt(CDlimit·(1−x)²·Factor·Sec/x) are drawn on the error axis
                // over leverage x and fall to 0 at x = 1. With CDlimit 1, Factor 5 and Sec 0.2, x
                // = 0.5 gives sqrt(0.5) ≈ 0.71. Sampling starts at 0.001 because x = 0 would
                // divide by zero, and the curves appear only when the selected item of
                // myNewPLSModelData is a PLSModel.
                if (sender.Equals(myPLSlPlot) && myNewPLSModelData.SelectedItem is PLSModel)
                {
                    var ls = new FunctionSeries(x => Math.Sqrt(CDlimit * (1 - x) * (1 - x) * (myNewPLSModelData.SelectedItem as PLSModel).Factor * (myNewPLSModelData.SelectedItem as PLSModel).Sec / x), 0.001, 1, 0.01);
                    ls.Color = OxyColor.FromRgb(0, 0, 0);
                    ls.LineStyle = LineStyle.Dash;
                    model1.Series.Add(ls);
                    ls = new FunctionSeries(x => -1 * Math.Sqrt(CDlimit * (1 - x) * (1 - x) * (myNewPLSModelData.SelectedItem as PLSModel).Factor * (myNewPLSModelData.SelectedItem as PLSModel).Sec / x), 0.001, 1, 0.01);
                    ls.Color = OxyColor.FromRgb(0, 0, 0);
                    ls.LineStyle = LineStyle.Dash;
                    model1.Series.Add(ls);

                }
                else if (sender.Equals(myPLSlePlot))
                {
                    // myPLSlePlot reads Factor and Sec from the aktiveplsmodel field instead of
                    // from the list selection.
                    var ls = new FunctionSeries(x => Math.Sqrt(CDlimit * (1 - x) * (1 - x) * aktiveplsmodel.Factor * aktiveplsmodel.Sec / x), 0.001, 1, 0.01);
                    ls.Color = OxyColor.FromRgb(0, 0, 0);
                    ls.LineStyle = LineStyle.Dash;
                    model1.Series.Add(ls);
                    ls = new FunctionSeries(x => -1 * Math.Sqrt(CDlimit * (1 - x) * (1 - x) * aktiveplsmodel.Factor * aktiveplsmodel.Sec / x), 0.001, 1, 0.01);
                    ls.Color = OxyColor.FromRgb(0, 0, 0);
                    ls.LineStyle = LineStyle.Dash;
                    model1.Series.Add(ls);
                }
            }
            else if (sender.Equals(myPLSXPlot) || sender.Equals(myPLSlXPlot))
            {
                model1.Axes.ElementAt(0).Title = "Leverage";
                model1.Axes.ElementAt(1).Title = "X residual";
            }


            // This colour is used for values above the colour axis range: red, or orange when
            // RedGreen is false.
            var color = OxyColors.Red;

            if (!RedGreen) color = OxyColors.Orange;

            // With D2Kind 0 the hidden colour axis spans only 3 to 3.001, so it works as a
            // threshold. In OxyPlot, values below Minimum take LowColor and values above Maximum
            // take HighColor, so Hvalue 2.4 is drawn green and Hvalue 4.1 red or orange.
            if (D2Kind == 0)
            {
                model1.Axes.Add(new LinearColorAxis() { Position = AxisPosition.Right, Minimum = 3, Maximum = 3.001, HighColor = color, LowColor = OxyColor.Parse("#80ba45"), IsAxisVisible = false });
            }
            else if (D2Kind == 1)
            {
                // For D2Kind 1, 2 and 6, a visible 200-step Jet scale covers the range of the
                // colour values (Lab, Hvalue or Position, as set in the point loops). Any other
                // D2Kind adds no colour axis at all.
                model1.Axes.Add(new LinearColorAxis() { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(200) });
            }
            else if (D2Kind == 2)
            {
                model1.Axes.Add(new LinearColorAxis() { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(200) });
            }
            else if (D2Kind == 6)
            {
                model1.Axes.Add(new LinearColorAxis() { Position = AxisPosition.Right, Palette = OxyPalettes.Jet(200) });
            }
            ((PlotView)sender).Model = model1;
        }
    }
}
