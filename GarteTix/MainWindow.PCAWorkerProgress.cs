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
        private sealed partial class cs
        {
            internal void OnProgressChanged(object o, ProgressChangedEventArgs args)
            {
                // The progress value doubles as a message code: 0 and above, -11 and below -98
                // refresh the cross-validation table, other negative codes trigger UI actions. Bar
                // value and maximum are both shifted by one, e.g. groups 5 and code 2 give 3 of 6.
                acp.pb.Value = args.ProgressPercentage + 1;
                acp.pb.Maximum = groups + 1;
                if (args.ProgressPercentage == 0) acp.wait = false;
                else if (args.ProgressPercentage > 0 || args.ProgressPercentage == -11)
                {
                    // Starting a new cross-validation table discards the running-output rows
                    // gathered so far.
                    acp.llist.Clear();
                    List<String[]> klist = new List<string[]>();
                    for (var i = 0; i < factorsused; i++)
                    {
                        // Each row has groups + 3 columns: factor number, a marker column, then
                        // the Q2 values, so Q2 may have at most groups + 1 columns.
                        klist.Add(new string[groups + 3]);
                        klist[i][0] = (i + 1).ToString();
                    }
                    if (args.ProgressPercentage > 0)
                    {
                        for (var i = 0; i < factorsused; i++)
                        {
                            // While running, code n fills only the first n groups, taken from Q2
                            // columns 1 to n and placed from display column 3 on.
                            for (var j = 0; j < args.ProgressPercentage; j++) klist[i][j + 3] = Math.Round(Q2[i, j + 1], 2).ToString();
                        }
                    }
                    else
                    {
                        for (var i = 0; i < factorsused; i++)
                        {
                            // The final table (-11) copies every Q2 column, starting with column 0
                            // in display column 2.
                            for (var j = 0; j < Q2.GetLength(1); j++) klist[i][j + 2] = Math.Round(Q2[i, j], 2).ToString();
                        }
                    }
                    // The grid is unbound first so that the new list is picked up.
                    acp.myCValDataDG.ItemsSource = null;
                    acp.myCValDataDG.AutoGenerateColumns = false;
                    acp.myCValDataDG.ItemsSource = klist;
                    acp.wait = false;
                }
                else if (args.ProgressPercentage == -1)
                {
                    AutoClosingMessageBox.Show("Outliers:\n\nPass\tName\tgH\tT2\n" + outliers, "", 3000);
                    acp.wait = false;
                }
                else if (args.ProgressPercentage == -2)
                {
                    acp.myRunningOutputLeft.Visibility = Visibility.Hidden;
                    acp.myCValData.Visibility = Visibility.Hidden;
                    acp.myRunningOutputLeft.Visibility = Visibility.Visible;
                    acp.RunningOutputGrid.Visibility = Visibility.Visible;
                    // Each -2 message adds one row to llist, made by removing newlines from
                    // woutput and splitting it on tabs.
                    acp.llist.Add(acp.woutput.Replace("\n", "").Split('\t'));
                    // llist is the same instance each time and does not report changes, so it is
                    // unbound before rebinding to show the new row.
                    acp.myDGBlock.ItemsSource = null;
                    acp.myDGBlock.AutoGenerateColumns = false;
                    acp.myDGBlock.ItemsSource = acp.llist;
                    acp.wait = false;
                }
                else if (args.ProgressPercentage == -5)
                {
                    acp.OnInformation(outliers);
                    acp.wait = false;
                }
                else if (args.ProgressPercentage == -10)
                {
                    acp.wait = false;
                }
                else if (args.ProgressPercentage == -12)
                {
                    acp.ShowMessageAsync("Error", "After math pre-treatment and skipping datapoints there are too few wavelengths to perform a PCA calculation.");
                }
                else if (args.ProgressPercentage < -98)
                {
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
                    // The row index is encoded in the code, e.g. -101 marks row 0 with "***" and
                    // -103 marks row 2.
                    if (klist.Count > 0) klist[-(args.ProgressPercentage + 101)][1] = "***";
                    acp.myCValDataDG.ItemsSource = null;
                    acp.myCValDataDG.AutoGenerateColumns = false;
                    acp.myCValDataDG.ItemsSource = klist;
                }
                // Every code ends here by clearing wait, including -12 and the marking branch,
                // which do not clear it themselves.
                acp.wait = false;
            }

            internal void OnRunWorkerCompleted(object o, RunWorkerCompletedEventArgs args1)
            {
                acp.WaitGrid.Visibility = Visibility.Hidden;
                acp.myProject.IsEnabled = true;
                // A cancel request that was still pending when the worker ended counts as
                // cancelled.
                if (args1.Cancelled || bw.CancellationPending)
                {
                    acp.myRunningOutputLeft.Visibility = Visibility.Hidden;
                    acp.myCValData.Visibility = Visibility.Hidden;
                    acp.myNewPCAModelData.ItemsSource = null;
                    acp.myNewPCAModelData.Items.Clear();
                    acp.myNewPCAModelData.Items.Refresh();
                    acp.myNewPCAModelGrid.Visibility = Visibility.Hidden;
                    acp.myNewPCAModelInputGrid.Visibility = Visibility.Visible;
                    acp.myModelingLeft.Visibility = Visibility.Visible;
                    // Cancelling replaces the model list with an empty one.
                    acp.newPCAModels = new ObservableCollection<PCAModel>();
                }
                else
                {
                    acp.ClearScreen();
                    acp.myNewPCAModelGrid.Visibility = Visibility.Visible;
                    acp.myModelOutputLeft.Visibility = Visibility.Visible;
                    acp.myModelingLeft.Visibility = Visibility.Hidden;
                    acp.myNewOptionsBtn.Visibility = Visibility.Visible;
                    acp.myNewPCAModelData.Visibility = Visibility.Visible;
                    acp.myNewPCAModelData.AutoGenerateColumns = false;
                    acp.myNewPCAModelData.ItemsSource = model.factors;

                    acp.myNMPCA2Dbelown.Value = 1;
                    acp.myNMPCA2Dleftn.Value = 2;
                    // The table selection and the handler call are repeated for each selected
                    // factor, so the last selected factor stays selected.
                    for (var i = 0; i < model.factors.Count; i++)
                    {
                        if (model.factors.ElementAt(i).Selected)
                        {
                            acp.myNewPCAModelData.SelectedIndex = i;
                            acp.OnNewPCAModelMouseUp();
                        }
                    }
                    // The wide min/max starting values are replaced by the first real value.
                    acp.max = -1000000;
                    acp.min = 1000000;
                    acp.firstx = 0;
                    // From here on newPCAModels must contain at least one model.
                    acp.lastx = acp.newPCAModels.ElementAt(0).factors.Count;
                    // Row 0 holds the explained variance of each factor. Row 1 stays zero.
                    acp.tspect = new float[2, acp.newPCAModels.ElementAt(0).factors.Count];
                    for (int i = 0; i < acp.newPCAModels.ElementAt(0).factors.Count; i++)
                        acp.tspect[0, i] = (float)acp.newPCAModels.ElementAt(0).factors.ElementAt(i).ExplVariance;
                    acp.PaintOnCanvas(acp.myNMBPCAData, 1, (int)acp.lastx, 1, acp.lastx);
                    acp.myNMPCA3Dx.Value = 1;
                    acp.myNMPCA3Dy.Value = 2;
                    acp.myNMPCA3Dz.Value = 3;
                    // read the project-file that was just created
                    if (fast)
                    {
                        acp.myNewBackBtn.IsEnabled = false;
                        acp.OnProjectRead();
                        acp.TabControl_PCAs.Visibility = Visibility.Visible;
                        acp.myProjectData.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        acp.myNewBackBtn.IsEnabled = true;
                        acp.RBPCAgH.IsChecked = true;
                        acp.CBPCAColorObjects.ItemsSource = acp.spc.const_name.ToList();
                        acp.CBPCAColorObjects.SelectedIndex = 0;
                        acp.Paint2DOnCanvas(acp.myNMPCA2D, acp.newPCASamples);
                        acp.Paint2DOnCanvas(acp.myNMPCAIP, acp.newPCASamples);
                        Point3D[] p3d = new Point3D[acp.newPCAModels.ElementAt(0).Ns];
                        double[] label = new double[acp.newPCAModels.ElementAt(0).Ns];
                        int[] spos = new int[acp.newPCAModels.ElementAt(0).Ns];
                        double minx = 1000000;
                        double maxx = -1000000;
                        double miny = 1000000;
                        double maxy = -1000000;
                        double minz = 1000000;
                        double maxz = -1000000;
                        for (int i = 0; i < acp.newPCAModels.ElementAt(0).Ns; i++)
                        {
                            Point3D punt = new Point3D();
                            // Each score is divided by the square root of its factor's eigenvalue,
                            // e.g. score 4 with eigenvalue 16 gives 1. Y and Z stay 0 when the
                            // model has fewer than two or three factors.
                            punt.X = (float)(acp.newPCAModels[0].factors[0].Scores[i] / Math.Sqrt(acp.newPCAModels[0].factors[0].Eigenvalue));
                            if (acp.newPCAModels[0].factors.Count > 1)
                                punt.Y = (float)(acp.newPCAModels[0].factors[1].Scores[i] / Math.Sqrt(acp.newPCAModels[0].factors[1].Eigenvalue));
                            if (acp.newPCAModels[0].factors.Count > 2)
                                punt.Z = (float)(acp.newPCAModels[0].factors[2].Scores[i] / Math.Sqrt(acp.newPCAModels[0].factors[2].Eigenvalue));
                            if (punt.X > maxx) maxx = punt.X;
                            if (punt.X < minx) minx = punt.X;
                            if (punt.Y > maxx) maxy = punt.Y;
                            if (punt.Y < minx) miny = punt.Y;
                            if (punt.Z > maxz) maxz = punt.Z;
                            if (punt.Z < minz) minz = punt.Z;
                            p3d[i] = punt;
                            label[i] = acp.newPCAModels.ElementAt(0).samples.ElementAt(i).Lab;
                            // Samples whose H value is above the outlier threshold get a 1, so
                            // they are drawn with the red select brush.
                            if (acp.newPCASamples.ElementAt(i).Hvalue > acp.myHOutlPCA.Value) spos[i] = 1;
                        }
                        acp.canvasPCA3D.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                        acp.canvasPCA3D.SurfaceBrushSelect = new SolidColorBrush(Color.FromRgb(255, 0, 0));
                        // All three arrays are cleared before any is set, so the control never
                        // pairs the new points with the previous run's values or selection.
                        acp.canvasPCA3D.Points = null;
                        acp.canvasPCA3D.Values = null;
                        acp.canvasPCA3D.Select = null;
                        acp.canvasPCA3D.SphereSize = 0.0225 * ppsize;
                        acp.canvasPCA3D.Points = p3d;
                        acp.canvasPCA3D.Values = label;
                        acp.canvasPCA3D.Select = spos;
                        acp.canvasPCAOn3D.ShowViewCube = false;
                        acp.DataContext = new MainViewModel(scores2);
                    }
                }
            }
        }

        private sealed class SpreadsheetContext
        {
            public Parameter para;

            public MainWindow adc;

            public int eqa_nw;

            public int eqa_nw2;

            public float[,] spect;

            public string[] variables;

            public float[,] tspect;

            public object sender;

            public DoWorkEventArgs e;

            public int rf;

            public XLWorkbook workbook;

            public IXLWorksheet worksheet;

            public int NoSamples;

            public double missingValue;

            public bool detLog;

            public int mode;

            public Serie rserie;

            public float lRfactor;

            public int factors;

            public int OutlierPasses;

            public double TOutl, HOutl;
        }

        private sealed partial class cy
        {
            public int run;

            public double[][] inputsr;

            public double[][] outputsr;

            public SpreadsheetContext spreadsheet;
        }
    }
}
