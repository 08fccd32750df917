/*
 * Builds every chart for the PLS model selected in the model grid: per-factor error statistics,
 * explained variance, the regression vector, loadings, weights, scores, optional rPLS weights, a
 * 2D score plot, a sample list and a 3D score cloud. A BackgroundWorker fills the captured tspect
 * matrix and the shared firstx, lastx, max and min fields, then reports a progress code that names
 * the plot to draw. The ProgressChanged handler runs on the UI thread, paints from tspect with the
 * matching canvas, and clears the shared wait flag. The worker spins on that flag after each
 * report, so tspect is never rebuilt while the UI is still reading it. When all stages finish, the
 * completion handler binds the factor table, selects the model's chosen factor and hands control
 * to OnFactorListSelect.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Forms;


using Accord.Math;
using Accord.Statistics.Kernels;


using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using Microsoft.Win32;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Legends;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
  

    public partial class MainWindow : MetroWindow
    {

        #region Event handlers
        /// <summary>
        /// Runs on mouse-up in the model grid and returns at once when no row is selected
        /// (SelectedIndex is -1). All later work reads newPLSModels through the captured
        /// currentRowIndex, so the model grid and newPLSModels must share the same order.
        /// </summary>
        private void OnNewPLSModelMouseUp()
        {
            if (myNewPLSModelData.SelectedIndex < 0) return;

            int currentRowIndex = myNewPLSModelData.SelectedIndex;
            // pp, vv and sss hold one entry per sample (Ns); the worker fills them in the last
            // stage and the UI gives them to the 3D canvas on progress code 9.
            Point3D[] pp = new Point3D[newPLSModels.ElementAt(currentRowIndex).Ns];
            double[] vv = new double[newPLSModels.ElementAt(currentRowIndex).Ns];
            int[] sss = new int[newPLSModels.ElementAt(currentRowIndex).Ns];
            ObservableCollection<PCASample> PLSsamples = new ObservableCollection<PCASample>();
            // Shared by both delegates: each worker stage replaces it with a new matrix, and the
            // matching ProgressChanged branch reads it before the worker may go on.
            float[,] tspect = null;

            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Calculating graphics ...";
            // wait is raised before the worker starts, so the first spin loop blocks until the UI
            // has painted stage 1.
            wait = true;
            NMrPLSWeights.Visibility = Visibility.Hidden;
            BackgroundWorker worker = new BackgroundWorker();

            worker.WorkerReportsProgress = true;
            worker.DoWork += delegate (object o, DoWorkEventArgs args)
            {
                BackgroundWorker b = o as BackgroundWorker;
                // max starts very low and min very high, so any real value replaces them; they are
                // reset again before the stages that need fresh extremes.
                max = -1e+06f;
                min = 1e+06f;
                firstx = 1;
                lastx = newPLSModels.ElementAt(currentRowIndex).factors.Count;
                // Row 0 is RMSECV, row 1 SEC and row 2 Rep, with one column per factor; firstx = 1
                // and lastx = factor count give the x range of 1..N.
                tspect = new float[3, newPLSModels.ElementAt(currentRowIndex).factors.Count];
                for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).factors.Count; i++)
                {
                    tspect[0, i] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(i).Rmsecv;
                    tspect[1, i] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(i).Sec;
                    tspect[2, i] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(i).Rep;
                }
                // Handshake: report a stage code, then sleep in 300 ms steps until the
                // ProgressChanged handler sets wait back to false.
                b.ReportProgress(1);
                while (wait) Thread.Sleep(300);

                max = -1e+06f;
                min = 1e+06f;
                // One row of R2 values per factor for the explained-variance chart.
                tspect = new float[1, newPLSModels.ElementAt(currentRowIndex).factors.Count];
                for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).factors.Count; i++)
                {
                    tspect[0, i] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(i).R2;
                }
                wait = true;
                b.ReportProgress(2);
                while (wait) Thread.Sleep(300);

                firstx = 1;
                // The x range runs over the length of the first factor's B vector; every factor's
                // B and the bs vectors are taken to have this length.
                lastx = newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).B.Length;

                // With more than one cross-validation group, a three-row matrix is drawn: the
                // final B vector and an upper and lower band around the mean of the group vectors;
                // otherwise only B is drawn.
                if (newPLSModels.ElementAt(currentRowIndex).Cvg > 1)
                {
                    tspect = new float[3, (int)lastx];
                    for (int i = 0; i < lastx; i++)
                    {
                        // Factor is 1-based, so Factor - 1 indexes the model's chosen factor in
                        // factors.
                        tspect[0, i] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).B[i];
                    }
                    for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).Cvg; i++)
                    {
                        for (int j = 0; j < lastx; j++)
                        {
                            // Rows 1 and 2 start at zero from the new array, so they can collect
                            // the sums directly.
                            tspect[1, j] += (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).bs.ElementAt(i).B[j];
                        }
                    }
                    for (int i = 0; i < lastx; i++)
                    {
                        tspect[1, i] = tspect[1, i] / newPLSModels.ElementAt(currentRowIndex).Cvg;
                    }
                    for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).Cvg; i++)
                    {
                        for (int j = 0; j < lastx; j++)
                        {
                            // Row 2 collects the squared deviations of each group's B from the
                            // mean in row 1.
                            tspect[2, j] += ((float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).bs.ElementAt(i).B[j] - tspect[1, j]) * ((float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).bs.ElementAt(i).B[j] - tspect[1, j]);
                        }
                    }
                    for (int i = 0; i < lastx; i++)
                    {
                        // Example with Cvg = 3 and group values 1, 2, 3 at one point: mean 2,
                        // squared deviations sum to 2, so t = sqrt(2) ≈ 1.414.
                        if (newPLSModels.ElementAt(currentRowIndex).Cvg > 2) tspect[2, i] = (float)Math.Sqrt(tspect[2, i]);
                        else tspect[2, i] = (float)Math.Sqrt(tspect[2, i]) / newPLSModels.ElementAt(currentRowIndex).Cvg;
                    }
                    for (int i = 0; i < lastx; i++)
                    {
                        float t = tspect[2, i];
                        // t is saved first because row 2 is overwritten: row 1 becomes mean +
                        // 1.96·t and row 2 mean − 1.96·t; for the example above that gives about
                        // 4.77 and −0.77.
                        tspect[2, i] = tspect[1, i] - 1.96f * t;
                        tspect[1, i] = tspect[1, i] + 1.96f * t;
                    }
                }
                else
                {
                    tspect = new float[1, (int)lastx];
                    for (int cc = 0; cc < lastx; cc++)
                    {
                        tspect[0, cc] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).B[cc];
                    }
                }
                wait = true;
                // Code 31 tells the UI to draw three rows (B and both bands), code 3 a single row.
                if (newPLSModels.ElementAt(currentRowIndex).Cvg > 1)
                {
                    b.ReportProgress(31);
                }
                else
                {
                    b.ReportProgress(3);
                }
                while (wait) Thread.Sleep(300);

                firstx = 0;
                lastx = newPLSModels.ElementAt(currentRowIndex).factors.Count;

                int fc = newPLSModels.ElementAt(currentRowIndex).factors.Count;
                // nv is taken from the first factor's Loadings; the later weights stage reuses fc
                // and nv, so the Weights arrays are read with the same length.
                int nv = newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Loadings.Length;

                // One row per factor and one column per variable, so each factor's loading vector
                // is drawn as its own line.
                tspect = new float[fc, nv];
                for (int i = 0; i < fc; i++)
                {
                    for (int j = 0; j < nv; j++)
                    {
                        tspect[i, j] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(i).Loadings.ElementAt(j);
                    }
                }
                wait = true;
                b.ReportProgress(4);
                while (wait) Thread.Sleep(300);

                firstx = 0;
                lastx = newPLSModels.ElementAt(currentRowIndex).factors.Count;


                tspect = new float[fc,nv];
                for (int i = 0; i < fc; i++)
                {
                    for (int j = 0; j < nv; j++)
                    {
                        tspect[i, j] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(i).Weights.ElementAt(j);
                    }
                }
                wait = true;
                b.ReportProgress(5);
                while (wait) Thread.Sleep(300);

                firstx = 0;
                lastx = newPLSModels.ElementAt(currentRowIndex).factors.Count;
                // fc is reused here as the sample count: the score matrix has one row per sample
                // and one column per factor.
                fc = newPLSModels.ElementAt(currentRowIndex).Ns;

                tspect = new float[fc, (int)lastx];
                for (int i = 0; i < lastx; i++)
                {
                    for (int j = 0; j < fc; j++)
                    {
                        tspect[j, i] = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(i).Scores.ElementAt(j);
                    }
                }
                wait = true;
                b.ReportProgress(6);
                while (wait) Thread.Sleep(300);

                // The rPLS weight chart is built only when the model has rPLS_w; otherwise code 61
                // is never sent and that panel stays hidden, as set before the worker started.
                if (newPLSModels.ElementAt(currentRowIndex).rPLS_w != null)
                {
                    firstx = 0;
                    lastx = newPLSModels.ElementAt(currentRowIndex).Eqa_nw;



                    tspect = new float[1, (int)lastx];
                    for (int i = 0; i < lastx; i++)
                    {
                        tspect[0, i] = (float)newPLSModels.ElementAt(currentRowIndex).rPLS_w[i];
                    }
                    wait = true;
                    b.ReportProgress(61);
                    while (wait) Thread.Sleep(300);
                }


                max = -1e+06f;
                min = 1e+06f;

                // A fixed range of -3..3 is used for the scaled score plot.
                firstx = -3;
                lastx = 3;

                tspect = new float[newPLSModels.ElementAt(currentRowIndex).Ns, 2];
                for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).Ns; i++)
                {
                    // Each score is divided by the square root of its factor's PLSSS; with only
                    // one factor the second column repeats the first, so points lie on the
                    // diagonal.
                    tspect[i, 0] = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).PLSSS));
                    if(newPLSModels.ElementAt(currentRowIndex).factors.Count > 1) tspect[i, 1] = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).PLSSS));
                    else tspect[i, 1] = tspect[i, 0];
                }
                wait = true;
                b.ReportProgress(7);
                while (wait) Thread.Sleep(300);

                // Builds the sample list for the 2D view, one PCASample per model sample, with
                // positions numbered from 1.
                for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).Ns; i++)
                {
                    PCASample s = new PCASample();
                    s.Position = i + 1;
                    double H = 0;
                    for (int j = 0; j < newPLSModels.ElementAt(currentRowIndex).Factor; j++)
                    {
                        // H sums the squared score divided by PLSSS over the first Factor factors,
                        // i.e. up to the chosen factor.
                        H += newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(j).Scores.ElementAt(i) * newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(j).Scores.ElementAt(i) / newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(j).PLSSS;
                    }
                    // Example: Factor = 2 with terms 0.5 and 1.5 gives H = 2, Hvalue = 1, T2 = 2,
                    // and with Ns = 11 the leverage L = 2/10 + 1/11 ≈ 0.291.
                    s.Hvalue = H / newPLSModels.ElementAt(currentRowIndex).Factor;
                    s.T2 = H;
                    // Residual of the lab value against the prediction made with the chosen
                    // factor.
                    s.Diff = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Lab - newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).samples.ElementAt(i).Pre;
                    s.L = H / (newPLSModels.ElementAt(currentRowIndex).Ns - 1) + 1f / newPLSModels.ElementAt(currentRowIndex).Ns;
                    s.Name = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Name;
                    s.Lab = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Lab;

                    s.Labs = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Labs;
                    s.Constituents = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Constituents;
                    s.Id = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Id;
                    s.DateTime = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).DateTime;
                    // Ex is scaled by the chosen factor's RMSEPX.
                    s.Ex = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Ex / newPLSModels.ElementAt(currentRowIndex).factors[newPLSModels.ElementAt(currentRowIndex).Factor - 1].RMSEPX;

                    s.X = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).PLSSS));
                    // Same scaled scores as the stage 7 matrix; Y falls back to X when the model
                    // has a single factor.
                    if (newPLSModels.ElementAt(currentRowIndex).factors.Count > 1) s.Y = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).PLSSS));
                    else s.Y = s.X;

                    s.Select = false;
                    PLSsamples.Add(s);
                }
                wait = true;
                b.ReportProgress(8);
                while (wait) Thread.Sleep(300);

                // Fills the 3D arrays: coordinates left unset stay 0, so with one factor Y and Z
                // are 0, and with two factors Z is 0.
                for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).Ns; i++)
                {
                    Point3D point = new Point3D();
                    point.X = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).PLSSS));
                    if(newPLSModels.ElementAt(currentRowIndex).factors.Count > 1) point.Y = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).PLSSS));
                    if (newPLSModels.ElementAt(currentRowIndex).factors.Count > 2) point.Z = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(2).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(2).PLSSS));

                    pp[i] = point;
                    vv[i] = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Lab;
                    // Flags samples whose stored Hvalue exceeds GHlimit; other entries keep the
                    // array default of 0.
                    if (newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Hvalue > GHlimit)
                        sss[i] = 1;
                }
                wait = true;
                b.ReportProgress(9);
                while (wait) Thread.Sleep(300);
            };
            worker.ProgressChanged += delegate (object o, ProgressChangedEventArgs args)
            {
                // The codes are stage markers rather than percentages; 31 and 61 fall outside the
                // 0..9 range set here.
                pb.Value = args.ProgressPercentage;
                pb.Maximum = 9;

                try
                {
                    if (args.ProgressPercentage == 1)
                    {
                        // Each branch passes the row count and x range that the matching worker
                        // stage stored in lastx and firstx.
                        PaintOnCanvas(myNMBData, tspect, 3, (int)lastx, firstx, lastx);
                    }
                    else if (args.ProgressPercentage == 2)
                    {
                        PaintOnCanvas(myNMPLSexplVar, tspect, 1, (int)lastx, firstx, lastx);
                    }
                    else if (args.ProgressPercentage == 3)
                    {
                        PaintOnCanvas(myNMPLSbVector, tspect, 1, (int)lastx, 1, lastx);
                    }
                    else if (args.ProgressPercentage == 31)
                    {
                        PaintOnCanvas(myNMPLSbVector, tspect, 3, (int)lastx, 1, lastx);
                    }
                    else if (args.ProgressPercentage == 4)
                    {
                        // Loadings and weights are drawn over the range 1..variable count, taken
                        // from the first factor's arrays.
                        PaintOnCanvas(myNMPLSLoadings, tspect, newPLSModels.ElementAt(currentRowIndex).factors.Count, newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Loadings.Length, 1.0f, newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Loadings.Length);
                    }
                    else if (args.ProgressPercentage == 5)
                    {
                        PaintOnCanvas(myNMPLSWeights, tspect, newPLSModels.ElementAt(currentRowIndex).factors.Count, newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Weights.Length, 1.0f, newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Weights.Length);
                    }
                    else if (args.ProgressPercentage == 6)
                    {
                        PaintOnCanvas(myNMPLSScores, tspect, newPLSModels.ElementAt(currentRowIndex).Ns, newPLSModels.ElementAt(currentRowIndex).factors.Count, 1.0f, newPLSModels.ElementAt(currentRowIndex).factors.Count);
                    }
                    else if (args.ProgressPercentage == 61)
                    {
                        // Shows the rPLS weight panel that was hidden at the start.
                        NMrPLSWeights.Visibility = Visibility.Visible;
                        PaintOnCanvas(myNMrPLSWeights, tspect, 1, (int)newPLSModels.ElementAt(currentRowIndex).Eqa_nw, 1, newPLSModels.ElementAt(currentRowIndex).Eqa_nw);
                    }
                    else if (args.ProgressPercentage == 7)
                    {
                        PaintValOnCanvas(myNMPLS2D, tspect, newPLSModels.ElementAt(currentRowIndex).Ns);
                    }
                    else if (args.ProgressPercentage == 8)
                    {
                        // The 2D plot defaults to factor 1 below and factor 2 on the left,
                        // matching the X and Y values stored in PLSsamples.
                        myNMPLS2Dbelown.Value = 1;
                        myNMPLS2Dleftn.Value = 2;
                        Paint2DOnCanvas(myNMPLS2D, PLSsamples);
                    }
                    else if (args.ProgressPercentage == 9)
                    {
                        myNMPLS3Dx.Value = 1;
                        myNMPLS3Dy.Value = 2;
                        myNMPLS3Dz.Value = 3;
                        // Cleared before the new arrays are assigned, so each property changes
                        // from null to the new data.
                        canvas3D.Points = null;
                        canvas3D.Values = null;
                        canvas3D.Select = null;
                        // The sphere size follows the user's ppsize.
                        canvas3D.SphereSize = 0.0225 * ppsize;                   
                        canvas3D.Points = pp;
                        canvas3D.Values = vv;
                        canvas3D.Select = sss;
                        canvasOn3D.ShowViewCube = false;
                        canvas3D.SurfaceBrush = new SolidColorBrush(Color.FromRgb(128, 186, 69));
                    }
                }
                catch (Exception ex)
                {
                    OnError(ex.Message);
                }
                // Set after the try/catch so the worker resumes even when painting throws and
                // OnError has reported the message.
                wait = false;   
            };

            worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
            {
                // Restores the progress bar to its normal 0..100 range once all stages are done.
                pb.Value = 0;
                pb.Maximum = 100;
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;

                myNewPLSModelFactorData.AutoGenerateColumns = false;
                myNewPLSModelFactorData.ItemsSource = newPLSModels.ElementAt(currentRowIndex).factors;
                // The unit is added only while the header still reads exactly "SEC" or "RMSECV";
                // columns 1 and 2 must exist in the factor grid.
                if (myNewPLSModelFactorData.Columns[1].Header as string == "SEC") myNewPLSModelFactorData.Columns[1].Header = "SEC\r\n[" + newPLSModels.ElementAt(currentRowIndex).Unit + "]";
                if (myNewPLSModelFactorData.Columns[2].Header as string == "RMSECV") myNewPLSModelFactorData.Columns[2].Header = "RMSECV\r\n[" + newPLSModels.ElementAt(currentRowIndex).Unit + "]";


                (this as FrameworkElement).DataContext = new MainViewModel();

                // Selects the model's chosen factor (1-based Factor, 0-based row) before
                // OnFactorListSelect reads the selection.
                myNewPLSModelFactorData.SelectedIndex = newPLSModels.ElementAt(currentRowIndex).Factor - 1;
                myNewPLSModelFactorData.CurrentItem = myNewPLSModelFactorData.SelectedItem;

                myNMPLS2Dmode.SelectedIndex = 0;
                PLSstat.Text = "Samples \nin model: " + PLSsamples.Count.ToString();
                OnFactorListSelect();
            };
            worker.RunWorkerAsync();
        }
        #endregion
    }
}
