/*
 * Event handlers of the main window that switch the sample tab between its views and start the
 * painting for each one. A view is chosen by showing one data control and one of the stst, stsa,
 * stsp, stsp2 and stsp3 panels, by setting the shared mode flags (tsne, xvsy, d2correlation,
 * d2quotient), and then by calling a painting routine. Spectra come from the active series through
 * Serie2spc into the shared spc object, whose l_delete mask marks which rows are drawn. A working
 * copy in tspect feeds the separate plot window, the t-SNE run and the row-count check of the xvsy
 * graph. Long jobs run on a BackgroundWorker; its DoWork and RunWorkerCompleted delegates share
 * captured locals, and the completion delegate runs back on the UI thread that started the worker.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Speech.Synthesis;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Security.Cryptography;
using System.Windows.Media;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;

using Microsoft.Win32;
using Microsoft.CSharp;

using Accord;

using System.Data.SQLite;

using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;

using Color = System.Windows.Media.Color;
using Microsoft.Scripting.Hosting;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// For series with more than 4000 samples, it builds the plot data for the separate
        /// MyPlotinDll window on a worker thread and shows that window when the worker completes.
        /// Smaller series go to the in-window plot through OnSpectraSelect(true) instead. The math
        /// steps listed in mySMList are run first, on the UI thread, so the worker only copies
        /// numbers.
        /// </summary>
        private async void OnSpectraSelectAll(object sender, RoutedEventArgs e)
        {
            int ns;

            // The size test uses the active series, but all later reads use spc, so spc must
            // already hold that series' spectra.
            if (aktiveserie.Ns > 4000)
            {
                PlotDLL.MyPlotinDll mypdll = new PlotDLL.MyPlotinDll();
                // Becomes true only after RunWorkerAsync returns. From then on the completion
                // delegate owns the plot window and disposes it, so the finally block below must
                // not.
                bool started = false;

                try
                {
                    // The x axis is evenly spaced: point i sits at sw + i * wi. For example, sw =
                    // 400 and wi = 2 give 400, 402, 404 and so on.
                    float[] dataX = new float[spc.nw];
                    for (int i = 0; i < spc.nw; i++)
                        dataX[i] = spc.sw + i * spc.wi;
                    mypdll.dataX = dataX;

                    ns = Math.Min(50000, spc.ns);
                    ns = spc.ns;
                    // One row per sample. The rows stay null until the worker fills them.
                    float[][] data = new float[ns][];

                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;

                    // The worker reads this separate copy of spc.l_spect, and t-SNE and
                    // OnxxGraphOption use tspect later as well.
                    tspect = new float[spc.ns, spc.nw];
                    for (int i = 0; i < spc.ns; i++)
                        for (int j = 0; j < spc.nw; j++)
                            tspect[i, j] = spc.l_spect[i, j];

                    // Each list item's Data is a comma-separated string: the operation code first,
                    // then integer parameters. For example, "16,3,5" calls MathTreatment with code
                    // 16 and param [3,5]. Every token must parse as a short, otherwise the
                    // exception ends the handler.
                    for (int i = 0; i < mySMList.Items.Count; i++)
                    {
                        SpectralMath step = mySMList.Items[i] as SpectralMath;
                        string[] datas = step.Data.Split(',');
                        int[] param = new int[datas.Length - 1];
                        for (int j = 0; j < datas.Length - 1; j++)
                        {
                            param[j] = (int)short.Parse(datas[j + 1]);
                        }

                        // Only the first step passes true as the third argument to MathTreatment.
                        // Every later step passes false.
                        if (i == 0)
                            MathTreatment((int)short.Parse(datas[0]), param, true, false, false, spc, "");
                        else
                            MathTreatment((int)short.Parse(datas[0]), param, false, false, false, spc, "");

                        // Codes 16 and 17 also change the y unit of the series, which labels the
                        // plot below. Any other code leaves the unit as it is.
                        if ((int)short.Parse(datas[0]) == 16)
                            aktiveserie.yUnit = "reflectance";
                        else if ((int)short.Parse(datas[0]) == 17)
                            aktiveserie.yUnit = "absorbance";
                    }

                    mypdll.displayxUnit = aktiveserie.xUnit;
                    mypdll.displayyUnit = aktiveserie.yUnit;

                    System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();

                    string mberror = "";

                    bw.WorkerReportsProgress = true;
                    // Forces a blocking, compacting collection of generation 0 before the large
                    // copy starts.
                    System.GC.Collect(0, GCCollectionMode.Default, true, true);

                    bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
                    delegate (object o, System.ComponentModel.DoWorkEventArgs args1)
                    {
                        try
                        {
                            System.Threading.Thread.Sleep(2000);
                            // Both conditions are evaluated with the non-short-circuit &. When the
                            // set has more than 20000 samples and more than 1000 points, only
                            // every second wavelength is kept. For example, nw = 1001 gives d123s
                            // = 500 + 1 = 501, with points taken at 0, 2, …, 1000.
                            if (spc.ns > 20000 & spc.nw > 1000)
                            {
                                int d123s = spc.nw / 2;
                                if (spc.nw % 2 > 0) d123s++;

                                dataX = new float[d123s];
                                // The x values keep their original positions (sw + d * wi with d
                                // even), so the thinned curve still lines up with the axis.
                                for (int d = 0; d < spc.nw; d += 2)
                                    dataX[d / 2] = spc.sw + d * spc.wi;
                                for (int d = 0; d < ns; d++)
                                {
                                    data[d] = new float[d123s];
                                    for (int des = 0; des < spc.nw; des += 2)
                                        data[d][des / 2] = tspect[d, des];
                                }
                            }
                            else
                            {
                                dataX = new float[spc.nw];
                                for (int d = 0; d < spc.nw; d++)
                                    dataX[d] = spc.sw + d * spc.wi;
                                for (int d = 0; d < ns; d++)
                                {
                                    data[d] = new float[spc.nw];
                                    for (int i = 0; i < spc.nw; i++)
                                        data[d][i] = tspect[d, i];
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and its message is put in mberror. The
                            // completion delegate reads mberror to choose the error branch.
                            string exc = ex.Message + "\n\n" + ex.StackTrace.ToString();
                            WriteErrorLog(exc);
                            mberror = ex.Message;
                        }
                    });

                    bw.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(
                    delegate (object o, System.ComponentModel.ProgressChangedEventArgs args1)
                    {
                    });

                    bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                        delegate (object o, System.ComponentModel.RunWorkerCompletedEventArgs args1)
                        {
                            // Only a message longer than one character counts as a failure. In
                            // that case the window is disposed without being shown.
                            if (mberror.Length > 1)
                            {
                                MessageBox.Show(mberror);
                                mypdll.Dispose();
                            }
                            else
                            {
                                try
                                {
                                    // The worker may have replaced dataX with the thinned axis, so
                                    // it is assigned again here.
                                    mypdll.dataX = dataX;
                                    mypdll.data = data;

                                    mypdll.l_samplename = spc.l_samplename;

                                    mypdll.Text = "Spectra of " + ns + " samples in '" + aktiveserie.Name + "'";

                                    mypdll.PlotOxy();
                                    // ShowDialog is modal, so the finally below disposes the
                                    // window only after the user closes it.
                                    mypdll.ShowDialog();

                                }
                                catch (Exception eso)
                                {
                                    string exc = eso.Message + "\n\n" + eso.StackTrace.ToString();
                                    WriteErrorLog(exc);
                                    OnError(eso.Message);
                                }
                                finally
                                {
                                    mypdll.Dispose();
                                }
                            }
                        });

                    bw.RunWorkerAsync();
                    started = true;
                }
                finally
                {
                    // This path runs only when something threw before the worker started. Once the
                    // worker has started, disposal belongs to the completion delegate.
                    if (mypdll != null && !started)
                        await mypdll.DisposeAsync();
                }
            }
            else
            {
                // PlotAll is set before the normal in-window plot is drawn with every sample
                // included.
                PlotAll = true;
                OnSpectraSelect(true);
                return;
            }
        }

        /// <summary>
        /// Adds the curves named in myTBPlot1 to the existing plot and greys out every curve
        /// already there, so the new ones stand out. The text is a comma list of 1-based positions
        /// and ranges. For example, "3-5, 8" gives 3, 4, 5 and 8, "-3" gives 1 to 3, and "5-" with
        /// spc.ns = 7 gives 5 to 7.
        /// </summary>
        private void OnSpectraSelectNext(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty box adds nothing and leaves the plot unchanged.
                if (myTBPlot1.Text.Length == 0)
                    return;

                // New spc curves are drawn dark red when RedGreen is set and olive otherwise.
                // Curves from tspc are always drawn green.
                OxyColor rg = OxyColor.FromRgb(128, 0, 0);
                if (!RedGreen)
                    rg = OxyColor.FromRgb(128, 128, 0);

                // display selection
                List<int> inds = new List<int>();
                // Spaces are removed first, so "3 - 5" parses the same as "3-5".
                string[] si = myTBPlot1.Text.Replace(" ", "").Split(',');
                for (int i = 0; i < si.Length; i++)
                {
                    if (si[i].Contains("-"))
                    {
                        int from = 1, to = 2;
                        if (si[i].Substring(0, si[i].IndexOf("-")).Length == 0)
                            from = 1;
                        else
                            from = short.Parse(si[i].Substring(0, si[i].IndexOf("-")));
                        if (si[i].Substring(si[i].IndexOf("-") + 1).Length == 0)
                            to = spc.ns;
                        else
                            to = short.Parse(si[i].Substring(si[i].IndexOf("-") + 1));
                        // A reversed range such as "5-2" is swapped and read as 2 to 5.
                        if (from > to)
                        {
                            int a = from;
                            from = to;
                            to = a;
                        }

                        for (int j = from; j < to + 1; j++)
                            inds.Add(j);
                    }
                    else
                        inds.Add(short.Parse(si[i]));
                }

                PlotModel pm = mySpectraData.Model;
                for (int i = 0; i < pm.Series.Count; i++)
                    (pm.Series[i] as LineSeries).Color = OxyColor.FromRgb(128, 128, 128);

                myTBPlot.Text = "Added sample at position ";
                foreach (int i in inds)
                {
                    // Positions are 1-based, so ind = i - 1 must stay below spc.ns. Samples with
                    // an l_delete flag set are skipped.
                    if (i - 1 < spc.ns)
                    {
                        int ind = i - 1;
                        if (spc.l_delete[ind] == 0)
                        {
                            // A fresh list is made for each curve because the series keeps this
                            // list as its ItemsSource. Reusing one list would change curves drawn
                            // earlier.
                            dPoints = new List<DataPoint>();
                            for (int j = 0; j < spc.nw; j++)
                                dPoints.Add(new DataPoint(spc.sw + j * spc.wi, spc.l_spect[ind, j]));

                            LineSeries lineSeries1 = new LineSeries
                            {
                                LineStyle = LineStyle.Solid,
                                Color = rg
                            };
                            lineSeries1.ItemsSource = dPoints;
                            lineSeries1.StrokeThickness = stsize;
                            lineSeries1.Title = "Set: \nPos. " + (ind + 1).ToString() + "\tSample: '" + spc.l_samplename[ind] + "'";
                            lineSeries1.TrackerFormatString = "{0}\nData point: {2:0.##} " + aktiveserie.xUnit + "\n" + aktiveserie.yUnit + ": {4:0.####}";

                            pm.Series.Add(lineSeries1);

                            // Only positions taken from spc are listed in the status text. Curves
                            // from tspc are added without being listed.
                            myTBPlot.Text = myTBPlot.Text + (ind + 1).ToString() + " ";
                        }
                    }

                    // The second set tspc, when present, adds a curve at the same position if it
                    // holds that many samples and the sample is not flagged.
                    if (tspc != null && i - 1 < tspc.ns)
                    {
                        int ind = i - 1;
                        if (tspc.l_delete[ind] == 0)
                        {
                            dPoints = new List<DataPoint>();
                            for (int j = 0; j < tspc.nw; j++)
                                dPoints.Add(new DataPoint(tspc.sw + j * tspc.wi, tspc.l_spect[ind, j]));

                            LineSeries lineSeries1 = new LineSeries
                            {
                                LineStyle = LineStyle.Solid,
                                Color = OxyColor.FromRgb(128, 186, 69)
                            };
                            lineSeries1.ItemsSource = dPoints;
                            lineSeries1.StrokeThickness = stsize;
                            lineSeries1.Title = "Set: \nPos. " + (ind + 1).ToString() + "\tSample: '" + tspc.l_samplename[ind] + "'";
                            lineSeries1.TrackerFormatString = "{0}\nData point: {2:0.##} " + aktiveserie.xUnit + "\n" + aktiveserie.yUnit + ": {4:0.####}";

                            pm.Series.Add(lineSeries1);
                        }
                    }
                }
                // With a single entry the box moves on by one, so repeated clicks step through the
                // samples. For example, "4" becomes "5".
                if (inds.Count == 1)
                    myTBPlot1.Text = (inds[0] + 1).ToString();

                mySpectraData.Model = pm;
                mySpectraData.Model.InvalidatePlot(true);
                mySpectraData.InvalidatePlot(true);
            }
            catch (Exception eso)
            {
                string exc = eso.Message + "\n\n" + eso.StackTrace.ToString();
                WriteErrorLog(exc);
                OnError(eso.Message + "\n\n" + eso.StackTrace);
            }
        }

        private void OnSpectraSelectClear(object sender, RoutedEventArgs e)
        {
            try
            {
                PlotModel pm = mySpectraData.Model;
                // Series are removed from the end backwards, so each RemoveAt leaves the lower
                // indices unchanged.
                for (int k = pm.Series.Count; k > 0; k--)
                    pm.Series.RemoveAt(k - 1);

                mySpectraData.Model = pm;
                mySpectraData.Model.InvalidatePlot(true);
                mySpectraData.InvalidatePlot(true);

                myTBPlot.Text = "";
            }
            catch (Exception eso)
            {
                string exc = eso.Message + "\n\n" + eso.StackTrace.ToString();
                WriteErrorLog(exc);
                OnError(eso.Message + "\n\n" + eso.StackTrace);
            }

        }

        /// <summary>
        /// Shows the in-window spectra view, resets the math step list and builds spc from the
        /// active series. The spectra are then painted and the time taken is written to the
        /// console. When only some samples are selected, the l_delete mask limits the plot to those
        /// samples, unless all is true.
        /// </summary>
        private void OnSpectraSelect(bool all)
        {
            mySampleData.Visibility = Visibility.Hidden;
            mySpectraData.Visibility = Visibility.Visible;
            if (mySm != null)
                mySm.Visibility = Visibility.Visible;

            mySampleTableData.Visibility = Visibility.Hidden;

            stsa.Visibility = Visibility.Hidden;
            stst.Visibility = Visibility.Hidden;
            stsp.Visibility = Visibility.Visible;
            stsp2.Visibility = Visibility.Visible;
            stsp3.Visibility = Visibility.Hidden;

            myCopySaveBtn.ContextMenu = FindResource("SpectraCM") as ContextMenu;
            if (aktiveserie.Nc > 0)
                myNewModel.Visibility = Visibility.Visible;

            // The list of math steps is cleared, so a fresh spectra view starts with no treatment
            // steps.
            mySMList.Items.Clear();

            displayxUnit = aktiveserie.xUnit;
            displayyUnit = aktiveserie.yUnit;

            myTBPlot1.Text = 1.ToString();

            // Counts the selected samples. The count decides the branch below and appears in the
            // timing line.
            int ns = 0;
            for (int i = 0; i < aktiveserie.Ns; i++)
            {
                if (aktiveserie.samples[i].Selected)
                    ns++;
            }

            nmdl.ppreoffset = 0;
            nmdl.ppostoffset = 0;

            // This branch runs when some, but not all, samples are selected. When none or all are
            // selected, the else branch plots whatever Serie2spc produces.
            if (ns > 0 && aktiveserie.Ns > ns)
            {
                Console.Out.WriteLine(DateTime.Now.ToLongTimeString() + "-");
                spc = Serie2spc(aktiveserie);

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    // The mask is 0 to plot and 1 to hide. A deleted sample is always hidden.
                    // Other samples are drawn when they are selected or when all is true.
                    if (aktiveserie.samples[i].Deleted)
                        spc.l_delete[i] = 1;
                    else if (aktiveserie.samples[i].Selected | all == true)
                        spc.l_delete[i] = 0;
                    else
                        spc.l_delete[i] = 1;
                }

                if (ns > 0)
                {
                    // The custom cursor file is loaded from the application start-up folder, so
                    // the file must be there or constructing the Cursor throws.
                    Mouse.OverrideCursor = new Cursor(System.Windows.Forms.Application.StartupPath + "\\Cursor1.cur");
                    System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                    stopwatch.Start();
                    Console.Out.WriteLine(DateTime.Now.ToLongTimeString() + "-");

                    PaintSpectra();

                    Console.Out.WriteLine(DateTime.Now.ToLongTimeString() + "-");
                    // The cursor reset is queued at SystemIdle priority, so it runs only after the
                    // dispatcher has finished the work queued ahead of it, including the redraw.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(MouseReset));

                    stopwatch.Stop();
                    TimeSpan elapsed = stopwatch.Elapsed;
                    string es = "";
                    // Only the minutes, seconds and milliseconds parts are printed. For example,
                    // 1.5 s gives "00:01.500 for 12 samples.", and any hours part is dropped.
                    if (all == false)
                        es = string.Format("{0:00}:{1:00}.{2:000} for {3} samples.", elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds, ns);
                    else
                        es = string.Format("{0:00}:{1:00}.{2:000} for {3} samples.", elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds, aktiveserie.Ns);
                    Console.Out.WriteLine(es);
                }
                else
                {
                    OnWarning("No samples to plot.");
                    OnSamplesSelect();
                }
            }
            else
            {
                Console.Out.WriteLine(DateTime.Now.ToLongTimeString() + "-");
                Mouse.OverrideCursor = new Cursor(System.Windows.Forms.Application.StartupPath + "\\Cursor1.cur");
                spc = Serie2spc(aktiveserie);
                System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();
                Console.Out.WriteLine(DateTime.Now.ToLongTimeString() + "-");

                myTBPlot.Text = "";

                PaintSpectra();

                Console.Out.WriteLine(DateTime.Now.ToLongTimeString() + "-");
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(MouseReset));

                stopwatch.Stop();
                TimeSpan elapsed = stopwatch.Elapsed;
                // Here ns is the selected count: 0 when nothing is selected, or Ns when every
                // sample is selected.
                string es = es = string.Format("{0:00}:{1:00}.{2:000} for {3} samples.", elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds, ns);
                Console.Out.WriteLine(es);
            }
        }

        /// <summary>
        /// Clears the cursor override set while painting. It is queued through the dispatcher
        /// rather than called directly.
        /// </summary>
        private void MouseReset()
        {
            Mouse.OverrideCursor = null;
            Console.Out.WriteLine(DateTime.Now.ToLongTimeString() + "--");
        }

        private void OnSampleOption(object sender, RoutedEventArgs e)
        {
            // The menu items are addressed by position, so these indices depend on the item order
            // in the SamplesCM resource. Items 2 and 3 need at least 50 samples, item 3 also needs
            // at least one Nc column, and item 13 is enabled only for series of type "spectra".
            ContextMenu cm = FindResource("SamplesCM") as ContextMenu;

            cm.IsOpen = true;
            (cm.Items[2] as MenuItem).IsEnabled = true;
            (cm.Items[3] as MenuItem).IsEnabled = true;

            (cm.Items[13] as MenuItem).IsEnabled = false;
            if (aktiveserie.Ns < 50)
            {
                (cm.Items[2] as MenuItem).IsEnabled = false;
                (cm.Items[3] as MenuItem).IsEnabled = false;
            }
            if (aktiveserie.Nc == 0)
            {
                (cm.Items[3] as MenuItem).IsEnabled = false;
            }
            if (aktiveserie.Type == "spectra")
            {
                (cm.Items[13] as MenuItem).IsEnabled = true;
            }
        }

        /// <summary>
        /// Switches the spectra area to the t-SNE view and starts the computation. For more than
        /// 1000 samples the user must confirm first, and choosing Cancel returns before any view
        /// state changes.
        /// </summary>
        private async void OnTSNESelect(object sender, RoutedEventArgs e)
        {
            if (aktiveserie.Ns > 1000)
            {
                MetroDialogSettings settings = new MetroDialogSettings();
                settings.AffirmativeButtonText = "Continue";
                settings.NegativeButtonText = "Cancel";
                settings.DefaultButtonFocus = MessageDialogResult.Affirmative;

                MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", "Long lasting operation. Continue?\n\nExpect 1:15 min for 2000 samples", MessageDialogStyle.AffirmativeAndNegative, settings);

                if (res == MessageDialogResult.Negative)
                {
                    return;
                }
            }

            mySampleData.Visibility = Visibility.Hidden;
            mySpectraData.Visibility = Visibility.Visible;

            if (mySm != null)
                mySm.Visibility = Visibility.Hidden;
            mySampleTableData.Visibility = Visibility.Hidden;
            mySMList1.Items.Clear();

            stsa.Visibility = Visibility.Hidden;
            stst.Visibility = Visibility.Visible;
            stsp.Visibility = Visibility.Hidden;
            stsp2.Visibility = Visibility.Hidden;
            stsp3.Visibility = Visibility.Hidden;

            // The mode flags are set so that only tsne is true.
            tsne = true;
            xvsy = false;
            d2correlation = false;
            d2quotient = false;

            // A 2×2 array of zeros is painted onto mySpectraData before the real result arrives.
            double[][] output = new double[2][];
            output[0] = new double[2];
            output[1] = new double[2];

            PaintValOnCanvas(mySpectraData, output);

            // The handler is called directly with null arguments, which it does not use.
            OnSamplesTsne1(null, null);
        }

        /// <summary>
        /// Runs Accord's t-SNE on tspect in a BackgroundWorker. The two-dimensional result goes
        /// into the shared field tsne_output, and OnColorGraph is then called on the UI thread. All
        /// three numeric boxes must hold a value, because .Value.Value throws when a nullable value
        /// is empty.
        /// </summary>
        private void OnSamplesTsne1(object sender, RoutedEventArgs e)
        {
            perplexity = myPerplexity.Value.Value;
            theta = myTheta.Value.Value;
            drreduc = (int)myDataReduction.Value.Value;

            // tspect is copied from spc only when it is still null. Otherwise the existing copy is
            // used, which may be a treated set or spc.l_spect itself.
            if (tspect == null)
            {
                tspect = new float[spc.ns, spc.nw];

                for (int i = 0; i < spc.ns; i++)
                    for (int j = 0; j < spc.nw; j++)
                        tspect[i, j] = spc.l_spect[i, j];
            }

            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();
            // The wait overlay stays visible until the completion delegate hides it, on both the
            // success and the failure path.
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Please wait ...";
            string errormsg = "";

            bw.WorkerReportsProgress = true;

            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(
            delegate (object o, System.ComponentModel.DoWorkEventArgs args1)
            {
                // A fixed seed makes repeated runs on the same input and settings give the same
                // map.
                Accord.Math.Random.Generator.Seed = 0;

                double[][] input = new double[tspect.GetLength(0)][];
                for (int i = 0; i < tspect.GetLength(0); i++)
                {
                    // Keeps every drreduc-th wavelength, so drreduc must be at least 1. For
                    // example, nw = 1000 and drreduc = 3 keep 333 columns, taken at 0, 3, …, 996.
                    input[i] = new double[tspect.GetLength(1) / drreduc];
                    for (int j = 0; j < tspect.GetLength(1) / drreduc; j++)
                    {
                        input[i][j] = tspect[i, j * drreduc];
                    }
                }

                // Create the t-SNE algorithm
                var tsne = new Accord.MachineLearning.Clustering.TSNE()
                {
                    NumberOfOutputs = 2,
                    Theta = theta,
                    Perplexity = perplexity
                };

                // Apply the algorithm to the input data producing a 2-dimensional output
                try
                {
                    // Only this call is guarded. A failure here is logged and its message is put
                    // in errormsg for the completion delegate.
                    tsne_output = tsne.Transform(input);
                }
                catch (Exception ex)
                {
                    string exc = ex.Message + "\n\n" + ex.StackTrace.ToString();
                    WriteErrorLog(exc);
                    errormsg = ex.Message;
                }
            });

            bw.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(
            delegate (object o, System.ComponentModel.ProgressChangedEventArgs args1)
            {
            });

            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
            delegate (object o, System.ComponentModel.RunWorkerCompletedEventArgs args1)
            {
                // On failure only a warning is shown and tsne_output is not drawn.
                if (errormsg.Length > 0)
                {
                    OnWarning(errormsg);
                    WaitGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    try
                    {
                        OnColorGraph();
                    }
                    catch (Exception ex)
                    {
                        string exc = ex.Message + "\n\n" + ex.StackTrace.ToString();
                        WriteErrorLog(exc);

                        OnWarning(ex.Message);
                    }

                    WaitGrid.Visibility = Visibility.Hidden;
                }
            });

            bw.RunWorkerAsync();
        }

        #region Sample Tab

        private void OnLabSelect(object sender, RoutedEventArgs e)
        {
            OnLabSelect();
        }

        /// <summary>
        /// Shows the sample grid with the stsa panel and enables item 12 of the grid's context
        /// menu. Columns 3 to 7 are hidden and one column from index 8 onward is shown for each Nc
        /// column of the series.
        /// </summary>
        private void OnLabSelect()
        {
            if (mySampleData != null)
                mySampleData.Visibility = Visibility.Hidden;
            if (stsa != null)
                stsa.Visibility = Visibility.Visible;
            if (mySampleTableData != null)
                mySampleTableData.Visibility = Visibility.Hidden;

            mySampleData.Visibility = Visibility.Visible;
            mySpectraData.Visibility = Visibility.Hidden;

            stsa.Visibility = Visibility.Visible;
            stst.Visibility = Visibility.Hidden;
            stsp.Visibility = Visibility.Hidden;
            stsp2.Visibility = Visibility.Hidden;
            stsp3.Visibility = Visibility.Hidden;

            ContextMenu cmsa = mySampleData.ContextMenu;
            (cmsa.Items[12] as MenuItem).IsEnabled = true;

            if (myNewModel != null && aktiveserie.Nc > 0)
                myNewModel.Visibility = Visibility.Visible;

            mySampleData.Columns[3].Visibility = Visibility.Hidden;
            mySampleData.Columns[4].Visibility = Visibility.Hidden;
            mySampleData.Columns[5].Visibility = Visibility.Hidden;
            mySampleData.Columns[6].Visibility = Visibility.Hidden;
            mySampleData.Columns[7].Visibility = Visibility.Hidden;
            for (int i = 0; i < aktiveserie.Nc; i++)
            {
                // The count check skips Nc columns that the grid does not have yet, instead of
                // indexing past the end.
                if (mySampleData.Columns.Count > 8 + i)
                    mySampleData.Columns[8 + i].Visibility = Visibility.Visible;
            }

            // D_deleted is reset each time the lab or table view is entered.
            D_deleted = false;
            mySampleData.Focus();
        }

        private void OnTableSelect(object sender, RoutedEventArgs e)
        {
            OnTableSelect();
        }

        /// <summary>
        /// Shows the table view. Item 12 of the sample grid's context menu is disabled here and
        /// enabled again by OnLabSelect.
        /// </summary>
        private void OnTableSelect()
        {
            if (mySampleData != null)
                mySampleData.Visibility = Visibility.Hidden;
            if (mySampleTableData != null)
                mySampleTableData.Visibility = Visibility.Hidden;

            mySampleData.Visibility = Visibility.Hidden;
            mySpectraData.Visibility = Visibility.Hidden;
            mySampleTableData.Visibility = Visibility.Visible;

            stsa.Visibility = Visibility.Visible;
            stst.Visibility = Visibility.Hidden;
            stsp.Visibility = Visibility.Hidden;
            stsp2.Visibility = Visibility.Hidden;
            stsp3.Visibility = Visibility.Hidden;

            ContextMenu cmsa = mySampleData.ContextMenu;
            (cmsa.Items[12] as MenuItem).IsEnabled = false;

            if (myNewModel != null && aktiveserie.Nc > 0)
                myNewModel.Visibility = Visibility.Visible;

            D_deleted = false;
            mySampleData.Focus();
        }

        /// <summary>
        /// Shows the spectra area in d2correlation mode, with the D2SpectraCM menu on the copy/save
        /// button, and paints through Paint2DCorrelation. The step list is cleared, and the flags
        /// are set so that d2correlation is the only one of the three that is true.
        /// </summary>
        private void On2DCorrelSelect(object sender, RoutedEventArgs e)
        {
            if (mySampleData != null)
                mySampleData.Visibility = Visibility.Hidden;
            if (mySampleTableData != null)
                mySampleTableData.Visibility = Visibility.Hidden;

            mySampleData.Visibility = Visibility.Hidden;
            mySpectraData.Visibility = Visibility.Hidden;
            mySampleTableData.Visibility = Visibility.Hidden;
            mySMList.Items.Clear();

            myCopySaveBtn.ContextMenu = FindResource("D2SpectraCM") as ContextMenu;

            stsa.Visibility = Visibility.Hidden;
            stst.Visibility = Visibility.Hidden;
            stsp.Visibility = Visibility.Visible;
            stsp2.Visibility = Visibility.Hidden;
            stsp3.Visibility = Visibility.Hidden;

            if (myNewModel != null && aktiveserie.Nc > 0)
                myNewModel.Visibility = Visibility.Visible;

            d2correlation = true;
            d2quotient = false;
            xvsy = false;
            mySpectraData.Visibility = Visibility.Visible;

            Paint2DCorrelation();
        }

        /// <summary>
        /// Same layout as the d2correlation view, but d2quotient is set instead. The chosen index
        /// of myD3dListe is passed to PaintQuotientCorrelation, and it is -1 when nothing is
        /// selected.
        /// </summary>
        private void OnQuotientCorrelSelect(object sender, RoutedEventArgs e)
        {
            if (mySampleData != null)
                mySampleData.Visibility = Visibility.Hidden;
            if (mySampleTableData != null)
                mySampleTableData.Visibility = Visibility.Hidden;

            mySampleData.Visibility = Visibility.Hidden;
            mySpectraData.Visibility = Visibility.Hidden;
            mySampleTableData.Visibility = Visibility.Hidden;
            mySMList.Items.Clear();

            myCopySaveBtn.ContextMenu = FindResource("D2SpectraCM") as ContextMenu;

            stsa.Visibility = Visibility.Hidden;
            stst.Visibility = Visibility.Hidden;
            stsp.Visibility = Visibility.Visible;
            stsp2.Visibility = Visibility.Hidden;
            stsp3.Visibility = Visibility.Hidden;

            if (myNewModel != null && aktiveserie.Nc > 0)
                myNewModel.Visibility = Visibility.Visible;

            d2correlation = false;
            d2quotient = true;
            xvsy = false;
            mySpectraData.Visibility = Visibility.Visible;

            PaintQuotientCorrelation(myD3dListe.SelectedIndex);
        }

        /// <summary>
        /// Opens the xvsy graph on the current tspect, so tspect must not be null. myRB12 and
        /// myRB22 are enabled only when there are Nc columns and tspect has exactly one row per
        /// sample of the series. After a subset plot this check disables them.
        /// </summary>
        private void OnxxGraphOption(object sender, RoutedEventArgs e)
        {
            stsp2.Visibility = Visibility.Hidden;
            stsp3.Visibility = Visibility.Visible;

            if (aktiveserie.Nc == 0 || tspect.GetLength(0) != aktiveserie.Ns)
            {
                myRB12.IsEnabled = false;
                myRB22.IsEnabled = false;
            }
            else
            {
                myRB12.IsEnabled = true;
                myRB22.IsEnabled = true;
            }

            tsne = false;
            xvsy = true;

            OnColorGraph();
        }

        /// <summary>
        /// Like OnxxGraphOption, but tspect is first pointed at spc.l_spect itself (the array
        /// reference, not a copy). The math steps are cleared, and the buttons depend only on Nc.
        /// </summary>
        private void OnxxGraphOptionAll(object sender, RoutedEventArgs e)
        {
            tspect = spc.l_spect;
            mySMList.Items.Clear();

            if (aktiveserie.Nc == 0)
            {
                myRB12.IsEnabled = false;
                myRB22.IsEnabled = false;
            }
            else
            {
                myRB12.IsEnabled = true;
                myRB22.IsEnabled = true;
            }

            tsne = false;
            xvsy = true;

            OnColorGraph();
        }

        #endregion
    }
}
