/*
 * Builds per-sample outlier statistics from the first PCA model once a factor count is picked,
 * then shows them in the sample grid and on the 2D, loadings, scores and 3D plots.
 * OnNewPCAModelMouseUp computes, for the first k factors, the eigenvalue-scaled squared score
 * distance (T2), its mean per factor, a leverage value, an optional nearest-neighbour distance and
 * the Hotelling T2 limit. It then hides grid columns according to bits of DisplayOutlier.
 * OnPCAModelListSelChanged reads those samples to toggle their Select flag and overlay the picked
 * points. All of this uses only newPCAModels[0], which OnNewPCAModelBack replaces with an empty
 * collection, so a model must be rebuilt before the factor grid is used again.
 */
using System;
using System.Windows;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Windows.Controls;
using Accord.Statistics;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Math.Optimization.Losses;
using Accord.Math;
using Accord.Math.Comparers;
using Accord.MachineLearning.Clustering;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using Accord.Math.Transforms;
using Accord.Math.Decompositions;
using ClosedXML.Excel;
using System.Collections.ObjectModel;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.Fitting;
using System.Data.SQLite;
using Accord.MachineLearning;

using Accord.Statistics.Testing;
using System.Linq.Expressions;
using Renci.SshNet;

using System.Diagnostics.Eventing.Reader;
using HelixToolkit.Wpf;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using MahApps.Metro.Controls;
using Accord.MachineLearning.VectorMachines;

using Accord.Statistics.Kernels;
using IronPython.Runtime;

using MathNet.Numerics;
using Accord.Math.Differentiation;
using Accord.Statistics.Links;
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.VectorMachines.Learning;
using Ionic.Zip;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using RDotNet;

using ClosedXML.Excel;
using System.Speech.Synthesis;
using System.Windows.Forms;
using IronPython.Compiler.Ast;
using Microsoft.Scripting.Utils;
using System.Windows.Threading;
using Microsoft.Scripting.Actions.Calls;
using Microsoft.Scripting.Ast;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using OxyPlot.Series;
using Microsoft.Win32.SafeHandles;
using System.Security.Policy;
using System.Windows.Media.Animation;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {










        private void OnNewPCAModelMouseUp()
        {
            RBPLSgH.IsChecked = true;
            // Factor is the number of leading factors k used in every statistic below; Ns is the
            // sample count of the model.
            PCAFactor thispcafactor = (PCAFactor)myNewPCAModelData.SelectedItem;
            newPCASamples = new ObservableCollection<PCASample>();
            // Only CriticalValue is read, so the statistic argument 0 does not matter; df1 = k and
            // df2 = Ns - k, so k must stay below Ns to give a positive second degree of freedom.
            FTest test = new FTest(0, thispcafactor.Factor, newPCAModels.ElementAt(0).Ns - thispcafactor.Factor, TwoSampleHypothesis.FirstValueIsGreaterThanSecond);
            // The limit is F * k(Ns^2 - 1) / (Ns(Ns - k)); for k = 2 and Ns = 20 the multiplier is
            // 2 * 399 / (20 * 18) ≈ 2.217. The float numerator makes the division floating point
            // even though the denominator is integer.
            T2limit = test.CriticalValue * ((float)thispcafactor.Factor *
                (float)(newPCAModels.ElementAt(0).Ns * newPCAModels.ElementAt(0).Ns - 1)) / (newPCAModels.ElementAt(0).Ns * (newPCAModels.ElementAt(0).Ns - thispcafactor.Factor));
            for (int i = 0; i < newPCAModels.ElementAt(0).Ns; i++)
            {
                PCASample f = new PCASample();
                double suml = 0;
                // Sums score squared over eigenvalue across the first k factors; scores 2 and 1
                // with eigenvalues 4 and 1 give 4/4 + 1/1 = 2.
                for (int i1 = 0; i1 < thispcafactor.Factor; i1++)
                {
                    suml = suml + newPCAModels[0].factors[i1].Scores[i] * newPCAModels[0].factors[i1].Scores[i] / (newPCAModels[0].factors[i1].Eigenvalue);
                }
                // Position is 1-based and equals the index into the score arrays plus one;
                // OnPCAModelListSelChanged relies on this by subtracting 1.
                f.Position = i + 1;
                // Hvalue is the T2 sum averaged over k factors, so the example sum 2 with k = 2
                // gives 1.
                f.Hvalue = suml / thispcafactor.Factor;
                f.T2 = suml;
                // Leverage is T2/(Ns - 1) + 1/Ns; the example sum 2 with Ns = 20 gives 2/19 + 0.05
                // ≈ 0.155.
                f.L = suml / (newPCAModels.ElementAt(0).Ns-1)+ 1.0 / newPCAModels.ElementAt(0).Ns;
                f.Name = newPCAModels[0].samples[i].Name;
                f.Labs = newPCAModels[0].samples[i].Labs;
                f.origPosition = newPCAModels[0].samples[i].origPosition;
                f.Constituents = newPCAModels[0].samples[i].Constituents;
                // The axis spinners are capped at the model's factor count before their values are
                // used as 1-based factor indexes just below.
                myNMPCA2Dbelown.Maximum = newPCAModels[0].factors.Count;
                myNMPCA2Dleftn.Maximum = newPCAModels[0].factors.Count;
                // Plot coordinates divide the score by the square root of the eigenvalue, giving
                // unit-variance scores for the factors picked on the spinners, which may lie
                // beyond the first k.
                f.X = (float)(newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].Scores[i] /
                                                Math.Sqrt(newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].Eigenvalue));
                f.Y = (float)(newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].Scores[i] /
                                                Math.Sqrt(newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].Eigenvalue));
                // Bit 1 (value 2) of DisplayOutlier turns on the nearest-neighbour search; 6 % 4 =
                // 2 is not below 2, so a setting of 6 runs it.
                if (!(defaults.ElementAt(0).DisplayOutlier % 4 < 2)) // nearest
                {
                    // 100000 is a starting bound: if every other sample lies farther, or Ns is 1,
                    // nName stays empty and nHvalue becomes 100000/k. The double loop costs Ns *
                    // Ns * k steps.
                    double nlv = 100000;
                    string nname = "";
                    for (int i2 = 0; i2 < newPCAModels.ElementAt(0).Ns; i2++)
                    {
                        suml = 0;
                        for (int i1 = 0; i1 < thispcafactor.Factor; i1++)
                        {
                            suml = suml + (newPCAModels[0].factors[i1].Scores[i] - newPCAModels[0].factors[i1].Scores[i2]) *
                      (newPCAModels[0].factors[i1].Scores[i] - newPCAModels[0].factors[i1].Scores[i2]) / newPCAModels[0].factors[i1].Eigenvalue;
                        }
                        // The sample itself is skipped, and the strict comparison keeps the first
                        // sample found when distances tie.
                        if (i != i2 && suml < nlv)
                        {
                            nlv = suml;
                            nname = newPCAModels[0].samples[i2].Name;
                        }
                    }
                    // Scaled by k in the same way as Hvalue so both columns can be compared.
                    f.nHvalue = nlv / thispcafactor.Factor;
                    f.nName = nname;
                }
                // Select starts false; OnPCAModelListSelChanged flips it to choose between marking
                // and unmarking.
                f.Select = false;
                f.Lab = 0;
                newPCASamples.Add(f);
            }
            // Columns are addressed by fixed index, so the grid's column order must match these
            // positions.
            myNewPCAModelList.AutoGenerateColumns = false;

            System.Windows.Style styleP = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            styleP.Setters.Add(new Setter(ToolTipProperty, "Position in original sample set."));
            myNewPCAModelList.Columns[1].HeaderStyle = styleP;

            // Column 4 shows Hvalue, coloured by newCellStyle against GHlimitC, whose rounded
            // value also goes into the header tooltip.
            myNewPCAModelList.Columns[4].CellStyle = newCellStyle("Hvalue", GHlimitC);
            System.Windows.Style styleG = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            styleG.Setters.Add(new Setter(ToolTipProperty, "gH limit: " + Math.Round(GHlimitC, 1).ToString()));
            myNewPCAModelList.Columns[4].HeaderStyle = styleG;
            // Column 7 shows T2 against the F-based T2limit computed above; its tooltip repeats
            // the limit and both degrees of freedom.
            myNewPCAModelList.Columns[7].CellStyle = newCellStyle("T2", T2limit);
            System.Windows.Style styleT = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            styleT.Setters.Add(new Setter(ToolTipProperty,
                "Hotelling's T2\r\n" + "limit: " + Math.Round(T2limit,2).ToString() + "\r\n"
                + "F test: with df1: " + thispcafactor.Factor.ToString()+" and df2 " +(newPCAModels.ElementAt(0).Ns - thispcafactor.Factor).ToString() + "\r\n" 
                +  "for "+ thispcafactor.Factor.ToString() + " factors and "+ (newPCAModels.ElementAt(0).Ns).ToString() + " observations"
                ));
            myNewPCAModelList.Columns[7].HeaderStyle = styleT;
            myNewPCAModelList.ItemsSource = newPCASamples;
            // The grid now holds fresh rows, so any SelectionChanged raised here finds no selected
            // items and the handler adds no markers.
            myNewPCAModelList.UnselectAll();
            
           
            // Columns 4 to 8 are shown first and then hidden bit by bit: bit 0 column 4, bit 1
            // columns 5 and 6, bit 2 column 7, bit 3 column 8. DisplayOutlier = 5 keeps columns 4
            // and 7 and hides 5, 6 and 8.
            myNewPCAModelList.Columns[4].Visibility = Visibility.Visible;
            myNewPCAModelList.Columns[5].Visibility = Visibility.Visible;
            myNewPCAModelList.Columns[6].Visibility = Visibility.Visible;
            myNewPCAModelList.Columns[7].Visibility = Visibility.Visible;
            myNewPCAModelList.Columns[8].Visibility = Visibility.Visible;
            myNewPCAModelList.Columns[9].Visibility = Visibility.Hidden;
            if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
            {
                myNewPCAModelList.Columns[9].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
            {
                myNewPCAModelList.Columns[8].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
            {
                myNewPCAModelList.Columns[7].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
            {
                myNewPCAModelList.Columns[6].Visibility = Visibility.Hidden;
                myNewPCAModelList.Columns[5].Visibility = Visibility.Hidden;
            }
            if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
            {
                myNewPCAModelList.Columns[4].Visibility = Visibility.Hidden;
            }
            // Mode 0 is the sample-to-factors view; setting the mode selector to 0 as well lets
            // OnPCAModelListSelChanged draw its markers.
            D2Kind = 0; // sample->factors
            Paint2DOnCanvas(myNMPCA2D, newPCASamples);
            myNMPCA2Dmode.SelectedIndex = 0;
            PCAstat.Text = "Samples \nin model: " + newPCASamples.Count.ToString();

            // firstx, lastx and tspect are shared fields read by PaintOnCanvas, so they are set
            // again before each of its calls.
            firstx = 0;
            lastx = newPCAModels.ElementAt(0).factors.Count;
            int rs = newPCAModels.ElementAt(0).factors.Count;
            int cs = newPCAModels.ElementAt(0).factors.ElementAt(0).Weights.Length;
            // Loadings matrix: one row per factor, one column per weight.
            tspect = new float[rs, cs];
            for (int r = 0; r < rs; r++)
            {
                for (int c = 0; c < cs; c++)
                {
                    tspect[r, c] = (float)newPCAModels.ElementAt(0).factors.ElementAt(r).Weights.ElementAt(c);
                }
            }
            PaintOnCanvas(myNMPCALoadings, rs, cs, 1, cs);

            firstx = 0;
            lastx = newPCAModels.ElementAt(0).factors.Count;
            int rss = newPCAModels.ElementAt(0).samples.Count;
            int css = newPCAModels.ElementAt(0).factors.Count;
            // Scores matrix is transposed from the per-factor storage: one row per sample, one
            // column per factor.
            tspect = new float[rss, css];
            for (int r = 0; r < rss; r++)
            {
                for (int c = 0; c < css; c++)
                {
                    tspect[r, c] = (float)newPCAModels.ElementAt(0).factors.ElementAt(c).Scores.ElementAt(r);
                }
            }
            PaintOnCanvas(myNMPCAScores, rss, css, 1, css);
            // Queued at ApplicationIdle so the subset view updates after the grid and plots above
            // have been rebuilt.
            if (SPPCASelectSubset.Visibility == Visibility.Visible)
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(OnPCASelectSubSet));

        }

        private void OnNewPCAModelBack(object sender, RoutedEventArgs e)
        {
            // ItemsSource is detached before Items.Clear, because WPF refuses to clear Items while
            // an ItemsSource is bound.
            ClearScreen();
            myNewPCAModelData.ItemsSource = null;
            myNewPCAModelData.Items.Clear();
            myNewPCAModelData.Items.Refresh();
            myNewPCAModelGrid.Visibility = Visibility.Hidden;
            myModelOutputLeft.Visibility = Visibility.Hidden;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewPCAModelInputGrid.Visibility = Visibility.Visible;
            // Leaves no model, so every ElementAt(0) in this file would fail until a new model is
            // added.
            newPCAModels = new ObservableCollection<PCAModel>();
        }
         /// <summary>
         /// Acts only when a 2D plot exists, something is selected and the plot is in
         /// sample-to-factors mode. The Select flag of the first selected row decides the
         /// direction: unmarked rows are all marked and drawn orange, otherwise all are unmarked
         /// and redrawn with green and red 3D spheres.
         /// </summary>
         private void OnPCAModelListSelChanged(object sender, SelectionChangedEventArgs e)
        {

            OxyPlot.PlotModel canvasModel = myNMPCA2D.Model;
            // sPoints is rebuilt on every call and holds only the rows selected now.
            sPoints = new System.Collections.Generic.List<ScatterPoint>();
           
            if (canvasModel != null && myNewPCAModelList.SelectedItems.Count > 0 && myNMPCA2Dmode.SelectedIndex == 0) //sample->factors
            {
                if (!(myNewPCAModelList.SelectedItems[0] as PCASample).Select)
                {
                    for (int i = 0; i < myNewPCAModelList.SelectedItems.Count; i++)
                    {
                        // Position - 1 recovers the score index set when the rows were built.
                        int j = (myNewPCAModelList.SelectedItems[i] as PCASample).Position - 1;
                        (myNewPCAModelList.SelectedItems[i] as PCASample).Select = true;
                        // The grid is bound to newPCASamples, so this reaches the same row object
                        // as the line above.
                        newPCASamples.ElementAt((myNewPCAModelList.SelectedItems[i] as PCASample).Position - 1).Select = true;

                        // Same scaled-score coordinates as f.X and f.Y; the point carries Hvalue
                        // as its value and "Position - Name" as its tag.
                        sPoints.Add(new ScatterPoint((float)(newPCAModels.ElementAt(0).factors.ElementAt(
                            (int)myNMPCA2Dbelown.Value - 1).Scores.ElementAt(j) /
                            Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dbelown.Value - 1).Eigenvalue)),
                            (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dleftn.Value - 1).Scores.ElementAt(j) /
                            Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dleftn.Value - 1).Eigenvalue)), ppsize,
                              (myNewPCAModelList.SelectedItems[i] as PCASample).Hvalue,
                              (myNewPCAModelList.SelectedItems[i] as PCASample).Position.ToString() + " - " +
                              (myNewPCAModelList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        OxyPlot.Series.ScatterSeries sSeries = new OxyPlot.Series.ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerFill = OxyColors.Orange;
                        sSeries.MarkerSize = ppsize;
                        sSeries.Title = "";
                        // A new series is added on every selection change and none are removed
                        // here, so overlays pile up until the plot is repainted.
                        canvasModel.Series.Add(sSeries);
                        myNMPCA2D.Model = canvasModel;
                        myNMPCA2D.Model.InvalidatePlot(true);
                        myNMPCA2D.InvalidatePlot(true);
                        Point3D[] pointsSelected = new Point3D[myNewPCAModelList.SelectedItems.Count];
                        double[] valuesSelected = new double[myNewPCAModelList.SelectedItems.Count];
                        int[] selarray = new int[myNewPCAModelList.SelectedItems.Count];
                        for (int i = 0; i < myNewPCAModelList.SelectedItems.Count; i++)
                        {
                            int j = (myNewPCAModelList.SelectedItems[i] as PCASample).Position - 1;
                            System.Windows.Media.Media3D.Point3D pointSeries = new Point3D();
                            // The 3D axes come from their own spinners; Y and Z are filled only
                            // when the model has more than one or two factors, otherwise they stay
                            // 0.
                            pointSeries.X = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value - 1).Scores.ElementAt(j) /
                                   Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value - 1).Eigenvalue));
                            if (newPCAModels.ElementAt(0).factors.Count > 1)
                                pointSeries.Y = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value - 1).Scores.ElementAt(j) /
                                   Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value - 1).Eigenvalue));
                            if (newPCAModels.ElementAt(0).factors.Count > 2)
                                pointSeries.Z = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value - 1).Scores.ElementAt(j) /
                                   Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value - 1).Eigenvalue));
                            pointsSelected[i] = pointSeries;
                            valuesSelected[i] = 0;
                        }
                        ScatterPlotVisual3D ScatterPlotSelect = new ScatterPlotVisual3D();
                        ScatterPlotSelect.SurfaceBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 165, 0));
                        ScatterPlotSelect.Points = null;
                        ScatterPlotSelect.Values = null;
                        // Sphere size scales with the 2D marker size; ppsize 4 gives 0.09.
                        ScatterPlotSelect.SphereSize = 0.0225 * ppsize;
                        ScatterPlotSelect.Points = pointsSelected;
                        ScatterPlotSelect.Values = valuesSelected;
                        // A new visual is added per selection and stays until the 3D canvas is
                        // cleared.
                        canvasPCAOn3D.Children.Add(ScatterPlotSelect);
                        canvasPCAOn3D.ShowCameraTarget = false;

                    }
                }
                else
                {
                    // Unmarking branch: clears Select on the same rows and draws them again.
                    for (int i = 0; i < myNewPCAModelList.SelectedItems.Count; i++)
                    {
                        int j = (myNewPCAModelList.SelectedItems[i] as PCASample).Position - 1;
                        (myNewPCAModelList.SelectedItems[i] as PCASample).Select = false;
                        newPCASamples.ElementAt((myNewPCAModelList.SelectedItems[i] as PCASample).Position - 1).Select = false;

                        sPoints.Add(new ScatterPoint((float)(newPCAModels.ElementAt(0).factors.ElementAt(
                            (int)myNMPCA2Dbelown.Value - 1).Scores.ElementAt(j) /
                            Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dbelown.Value - 1).Eigenvalue)),
                            (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dleftn.Value - 1).Scores.ElementAt(j) /
                            Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA2Dleftn.Value - 1).Eigenvalue)), ppsize,
                              (myNewPCAModelList.SelectedItems[i] as PCASample).Hvalue,
                              (myNewPCAModelList.SelectedItems[i] as PCASample).Position.ToString() + " - " +
                              (myNewPCAModelList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        // MarkerFill is left unset, so these markers take the plot's automatic
                        // colour instead of orange.
                        OxyPlot.Series.ScatterSeries sSeries = new OxyPlot.Series.ScatterSeries();
                        sSeries.ItemsSource = sPoints;
                        sSeries.MarkerSize = ppsize;
                        sSeries.Title = "";
                        canvasModel.Series.Add(sSeries);
                        myNMPCA2D.Model = canvasModel;
                        myNMPCA2D.Model.InvalidatePlot(true);
                        myNMPCA2D.InvalidatePlot(true);
                        Point3D[] pointsSelected = new Point3D[myNewPCAModelList.SelectedItems.Count];
                        double[] valuesSelected = new double[myNewPCAModelList.SelectedItems.Count];
                        int[] selarray = new int[myNewPCAModelList.SelectedItems.Count];
                        for (int i = 0; i < myNewPCAModelList.SelectedItems.Count; i++)
                        {
                            int j = (myNewPCAModelList.SelectedItems[i] as PCASample).Position - 1;
                            System.Windows.Media.Media3D.Point3D pointSeries = new Point3D();
                            pointSeries.X = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value - 1).Scores.ElementAt(j) /
                                   Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dx.Value - 1).Eigenvalue));
                            if (newPCAModels.ElementAt(0).factors.Count > 1)
                                pointSeries.Y = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value - 1).Scores.ElementAt(j) /
                                   Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dy.Value - 1).Eigenvalue));
                            if (newPCAModels.ElementAt(0).factors.Count > 2)
                                pointSeries.Z = (float)(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value - 1).Scores.ElementAt(j) /
                                   Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt((int)myNMPCA3Dz.Value - 1).Eigenvalue));
                            pointsSelected[i] = pointSeries;
                            valuesSelected[i] = 0;
                            // Rows whose Hvalue exceeds GHlimit are flagged 1; with
                            // SurfaceBrushSelect set to red, this sets them apart from the green
                            // spheres.
                            if (newPCASamples.ElementAt(j).Hvalue > GHlimit) selarray[i] = 1;
                        }
                        ScatterPlotVisual3D ScatterPlotSelect = new ScatterPlotVisual3D();
                        ScatterPlotSelect.SurfaceBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(128, 186, 69));
                        ScatterPlotSelect.SurfaceBrushSelect = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 0,0));
                        ScatterPlotSelect.Points = null;
                        ScatterPlotSelect.Values = null; ScatterPlotSelect.Select = null;
                        ScatterPlotSelect.SphereSize = 0.0225 * ppsize;
                        ScatterPlotSelect.Points = pointsSelected;
                        ScatterPlotSelect.Values = valuesSelected;
                        ScatterPlotSelect.Select = selarray;
                        canvasPCAOn3D.Children.Add(ScatterPlotSelect);
                        canvasPCAOn3D.ShowCameraTarget = false;
                    }
                }
            }
        }

        /// <summary>
        /// The button handler forwards to the parameterless overload, which can also be queued on
        /// the Dispatcher without event arguments.
        /// </summary>
        private void OnPCASelectSubSet(object sender, RoutedEventArgs e)
        {
            OnPCASelectSubSet();
        }


    }

}
