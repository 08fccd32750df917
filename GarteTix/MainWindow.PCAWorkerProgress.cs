/*
 * Turns the events of the PCA calibration worker into updates of the window's controls, and
 * declares the context classes the spreadsheet run shares between its steps. OnProgressChanged
 * reads the worker's progress percentage as a message code rather than only as a percentage: zero,
 * positive counts, -11, -1, -2, -5, -10, -12 and values below -98 each select a different update.
 * The results shown are read from the run's own fields (Q2, outliers, factorsused, groups) and
 * from the window. OnRunWorkerCompleted either resets the modelling screens after a cancel or
 * shows the finished model in tables, 2D plots and a 3D score plot. SpreadsheetContext bundles the
 * parameters, data arrays, workbook and worker arguments of one spreadsheet run, so that a
 * LOCALPredictionStep can reach them through its spreadsheet field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Accord.Math;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using System.Security.AccessControl;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using ClosedXML.Excel;
using MathNet.Numerics.LinearAlgebra;
using Renci.SshNet;
using HelixToolkit.Wpf;
using System.Windows.Media.Effects;
using System.Windows.Forms;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private sealed partial class PCACalibrationRun
        {
            internal void OnProgressChanged(object o, ProgressChangedEventArgs args)
            {
                // The bar's value is the code plus one and its maximum is groups plus one. With
                // groups 4 and code 2 the bar shows 3 of 5.
                window.pb.Value = args.ProgressPercentage + 1;
                window.pb.Maximum = groups + 1;
                if (args.ProgressPercentage == 0) window.wait = false;
                else if (args.ProgressPercentage > 0 || args.ProgressPercentage == -11)
                {
                    // A positive code p means p groups are done. With -11 the whole Q2 matrix is
                    // shown instead.
                    window.llist.Clear();
                    // Each row has groups + 3 cells. Cell 0 holds the factor number counted from
                    // 1; the later cells hold Q2 values rounded to two decimals.
                    List<String[]> klist = new List<string[]>();
                    for (var i = 0; i < factorsused; i++)
                    {
                        klist.Add(new string[groups + 3]);
                        klist[i][0] = (i + 1).ToString();
                    }
                    if (args.ProgressPercentage > 0)
                    {
                        for (var i = 0; i < factorsused; i++)
                        {
                            // For partial progress, columns 1..p of Q2 go into cells 3..p+2. With
                            // p = 2, Q2[i,1] and Q2[i,2] fill cells 3 and 4.
                            for (var j = 0; j < args.ProgressPercentage; j++) klist[i][j + 3] = Math.Round(Q2[i, j + 1], 2).ToString();
                        }
                    }
                    else
                    {
                        for (var i = 0; i < factorsused; i++)
                        {
                            // For the final table, Q2 column j goes into cell j+2, so Q2 column 0
                            // lands in cell 2.
                            for (var j = 0; j < Q2.GetLength(1); j++) klist[i][j + 2] = Math.Round(Q2[i, j], 2).ToString();
                        }
                    }
                    // The source is set to null first, so the grid binds to the new list instead
                    // of keeping the old one.
                    window.myCValDataDG.ItemsSource = null;
                    window.myCValDataDG.AutoGenerateColumns = false;
                    window.myCValDataDG.ItemsSource = klist;
                    window.wait = false;
                }
                else if (args.ProgressPercentage == -1)
                {
                    // Lists the outlier text built by the run and closes itself after 3000 ms.
                    AutoClosingMessageBox.Show("Outliers:\n\nPass\tName\tgH\tT2\n" + outliers, "", 3000);
                    window.wait = false;
                }
                else if (args.ProgressPercentage == -2)
                {
                    window.myRunningOutputLeft.Visibility = Visibility.Hidden;
                    window.myCValData.Visibility = Visibility.Hidden;
                    window.myRunningOutputLeft.Visibility = Visibility.Visible;
                    window.RunningOutputGrid.Visibility = Visibility.Visible;
                    // Splits the window's woutput line on tabs into one row of cells for the
                    // running-output grid.
                    window.llist.Add(window.woutput.Replace("\n", "").Split('\t'));
                    window.myDGBlock.ItemsSource = null;
                    window.myDGBlock.AutoGenerateColumns = false;
                    window.myDGBlock.ItemsSource = window.llist;
                    window.wait = false;
                }
                else if (args.ProgressPercentage == -5)
                {
                    window.OnInformation(outliers);
                    window.wait = false;
                }
                else if (args.ProgressPercentage == -10)
                {
                    window.wait = false;
                }
                else if (args.ProgressPercentage == -12)
                {
                    window.ShowMessageAsync("Error", "After math pre-treatment and skipping datapoints there are too few wavelengths to perform a PCA calculation.");
                }
                else if (args.ProgressPercentage < -98)
                {
                    // Rebuilds the final Q2 table the same way as the -11 branch.
                    List<String[]> klist = new List<string[]>();
                    for (var i = 0; i < factorsused; i++)
                    {
                        klist.Add(new string[groups + 3]);
                        klist[i][0] = (i + 1).ToString();
                    }
                    for (var i = 0; i < factorsused; i++)
                    {
                        for (var j = 0; j < Q2.GetLength(1); j++) klist[i][j + 2] = Math.Round(Q2[i, j], 2).ToString();
                    }
                    // The code carries the chosen factor row as -(code + 101). Code -101 marks row
                    // 0 and code -103 marks row 2 with "***" in cell 1.
                    if (klist.Count > 0) klist[-(args.ProgressPercentage + 101)][1] = "***";
                    window.myCValDataDG.ItemsSource = null;
                    window.myCValDataDG.AutoGenerateColumns = false;
                    window.myCValDataDG.ItemsSource = klist;
                }
                window.wait = false;
            }

            internal void OnRunWorkerCompleted(object o, RunWorkerCompletedEventArgs args1)
            {
                window.WaitGrid.Visibility = Visibility.Hidden;
                window.myProject.IsEnabled = true;
                // The run counts as cancelled when the worker reports it or a cancel is still
                // pending. In that case the new models are dropped and the input screen is shown
                // again.
                if (args1.Cancelled || bw.CancellationPending)
                {
                    window.myRunningOutputLeft.Visibility = Visibility.Hidden;
                    window.myCValData.Visibility = Visibility.Hidden;
                    window.myNewPCAModelData.ItemsSource = null;
                    window.myNewPCAModelData.Items.Clear();
                    window.myNewPCAModelData.Items.Refresh();
                    window.myNewPCAModelGrid.Visibility = Visibility.Hidden;
                    window.myNewPCAModelInputGrid.Visibility = Visibility.Visible;
                    window.myModelingLeft.Visibility = Visibility.Visible;
                    window.newPCAModels = new ObservableCollection<PCAModel>();
                }
                else
                {
                    window.ClearScreen();
                    window.myNewPCAModelGrid.Visibility = Visibility.Visible;
                    window.myModelOutputLeft.Visibility = Visibility.Visible;
                    window.myModelingLeft.Visibility = Visibility.Hidden;
                    window.myNewOptionsBtn.Visibility = Visibility.Visible;
                    window.myNewPCAModelData.Visibility = Visibility.Visible;
                    window.myNewPCAModelData.AutoGenerateColumns = false;
                    window.myNewPCAModelData.ItemsSource = model.factors;

                    window.myNMPCA2Dbelown.Value = 1;
                    window.myNMPCA2Dleftn.Value = 2;
                    // Selects each factor flagged Selected in turn and runs the mouse-up handler
                    // for it, so that handler sees every selected factor as the current row.
                    for (var i = 0; i < model.factors.Count; i++)
                    {
                        if (model.factors.ElementAt(i).Selected)
                        {
                            window.myNewPCAModelData.SelectedIndex = i;
                            window.OnNewPCAModelMouseUp();
                        }
                    }
                    // Resets the plot range before the explained-variance curve is painted. min
                    // and max start at opposite extremes so that the first values replace them.
                    window.max = -1000000;
                    window.min = 1000000;
                    window.firstx = 0;
                    // Uses the first new model and needs at least one in newPCAModels. Row 0 of
                    // tspect gets each factor's explained variance, and lastx is the factor count.
                    window.lastx = window.newPCAModels.ElementAt(0).factors.Count;
                    window.tspect = new float[2, window.newPCAModels.ElementAt(0).factors.Count];
                    for (int i = 0; i < window.newPCAModels.ElementAt(0).factors.Count; i++)
                        window.tspect[0, i] = (float)window.newPCAModels.ElementAt(0).factors.ElementAt(i).ExplVariance;
                    window.PaintOnCanvas(window.myNMBPCAData, 1, (int)window.lastx, 1, window.lastx);
                    window.myNMPCA3Dx.Value = 1;
                    window.myNMPCA3Dy.Value = 2;
                    window.myNMPCA3Dz.Value = 3;
                    // read the project-file that was just created
                    if (fast)
                    {
                        window.myNewBackBtn.IsEnabled = false;
                        window.OnProjectRead();
                        window.TabControl_PCAs.Visibility = Visibility.Visible;
                        window.myProjectData.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        window.myNewBackBtn.IsEnabled = true;
                        window.RBPCAgH.IsChecked = true;
                        window.CBPCAColorObjects.ItemsSource = window.spc.const_name.ToList();
                        window.CBPCAColorObjects.SelectedIndex = 0;
                        window.Paint2DOnCanvas(window.myNMPCA2D, window.newPCASamples);
                        window.Paint2DOnCanvas(window.myNMPCAIP, window.newPCASamples);
                        // All three arrays hold one entry per sample (Ns) of the first model.
                        Point3D[] p3d = new Point3D[window.newPCAModels.ElementAt(0).Ns];
                        double[] label = new double[window.newPCAModels.ElementAt(0).Ns];
                        int[] spos = new int[window.newPCAModels.ElementAt(0).Ns];
                        double minx = 1000000;
                        double maxx = -1000000;
                        double miny = 1000000;
                        double maxy = -1000000;
                        double minz = 1000000;
                        double maxz = -1000000;
                        for (int i = 0; i < window.newPCAModels.ElementAt(0).Ns; i++)
                        {
                            Point3D punt = new Point3D();
                            // Each score is divided by the square root of its factor's eigenvalue.
                            // A factor with eigenvalue 4 and score 2 plots at 1. Y and Z stay 0
                            // when the model has fewer than two or three factors.
                            punt.X = (float)(window.newPCAModels[0].factors[0].Scores[i] / Math.Sqrt(window.newPCAModels[0].factors[0].Eigenvalue));
                            if (window.newPCAModels[0].factors.Count > 1)
                                punt.Y = (float)(window.newPCAModels[0].factors[1].Scores[i] / Math.Sqrt(window.newPCAModels[0].factors[1].Eigenvalue));
                            if (window.newPCAModels[0].factors.Count > 2)
                                punt.Z = (float)(window.newPCAModels[0].factors[2].Scores[i] / Math.Sqrt(window.newPCAModels[0].factors[2].Eigenvalue));
                            if (punt.X > maxx) maxx = punt.X;
                            if (punt.X < minx) minx = punt.X;
                            if (punt.Y > maxx) maxy = punt.Y;
                            if (punt.Y < minx) miny = punt.Y;
                            if (punt.Z > maxz) maxz = punt.Z;
                            if (punt.Z < minz) minz = punt.Z;
                            p3d[i] = punt;
                            label[i] = window.newPCAModels.ElementAt(0).samples.ElementAt(i).Lab;
                            // Samples whose Hvalue exceeds the H-outlier slider's value are
                            // flagged 1, and the plot draws them with the red select brush.
                            if (window.newPCASamples.ElementAt(i).Hvalue > window.myHOutlPCA.Value) spos[i] = 1;
                        }
                        window.canvasPCA3D.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                        window.canvasPCA3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                        window.canvasPCA3D.Points = null;
                        window.canvasPCA3D.Values = null;
                        window.canvasPCA3D.Select = null;
                        // Sphere size scales with ppsize. A ppsize of 2 gives spheres of 0.045.
                        window.canvasPCA3D.SphereSize = 0.0225 * ppsize;
                        window.canvasPCA3D.Points = p3d;
                        window.canvasPCA3D.Values = label;
                        window.canvasPCA3D.Select = spos;
                        window.canvasPCAOn3D.ShowViewCube = false;
                        // Gives the window's bindings a new view model built from scores2.
                        window.DataContext = new MainViewModel(scores2);
                    }
                }
            }
        }

        /// <summary>
        /// Carries the settings, data arrays, workbook and worker arguments of one spreadsheet run,
        /// so the run's steps can share them through a single reference.
        /// </summary>
        private sealed class SpreadsheetContext
        {
            public Parameter para;

            public MainWindow window;

            public int eqa_nw;

            public int eqa_nw2;

            public float[,] spect;

            public string[] variables;

            public float[,] tspect;

            /// <summary>
            /// The sender and DoWorkEventArgs of the worker that runs the spreadsheet job.
            /// </summary>
            public object sender;

            public DoWorkEventArgs e;

            public int rf;

            /// <summary>
            /// ClosedXML workbook and worksheet that the run works on.
            /// </summary>
            public XLWorkbook workbook;

            public IXLWorksheet worksheet;

            public int NoSamples;

            /// <summary>
            /// Numeric value that stands for a missing cell.
            /// </summary>
            public double missingValue;

            public bool detLog;

            public int mode;

            public Serie rserie;

            public float lRfactor;

            public int factors;

            public int OutlierPasses;

            /// <summary>
            /// Limits on T2 and H for the outlier passes counted in OutlierPasses.
            /// </summary>
            public double TOutl, HOutl;
        }

        /// <summary>
        /// One LOCAL prediction step (PredictSample) of the spreadsheet run; PredictSample reads
        /// the run's settings from spreadsheet.
        /// </summary>
        private sealed partial class LOCALPredictionStep
        {
            public int constituentOffset;

            /// <summary>
            /// Jagged arrays with one inner array per row, the inputs and the outputs of the
            /// prediction step.
            /// </summary>
            public double[][] inputsr;

            public double[][] outputsr;

            public SpreadsheetContext spreadsheet;
        }
    }
}
