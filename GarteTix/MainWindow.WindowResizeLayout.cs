/*
 * Debounces window resizing and then fits the visible panels to the new window size. Each resize
 * event saves the configuration. If no pass is pending, it starts a BackgroundWorker whose only
 * work is a 500 ms sleep, and its completion handler then sizes the grid rows, plots, lists and
 * data grids of every panel that is currently visible. The shared working field keeps more than
 * one pass from being queued, and the sizes are read only when the wait ends, so a burst of events
 * is laid out once, at the latest size. A second handler forwards model events to SaveNewModels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Series;
using MahApps.Metro.Controls;
using System.Threading;
using System.ComponentModel;
using Accord.Statistics.Distributions.Univariate;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using Microsoft.Win32;
using Accord.Statistics;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Kernels;
using Accord.Statistics.Analysis;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.MachineLearning.VectorMachines;
using Accord.Statistics.Distributions.DensityKernels;
using Accord.MachineLearning.DecisionTrees.Learning;
using Accord.MachineLearning.DecisionTrees;
using System.Management;
using System.Windows.Media.Media3D;

using Alligator;
using Accord.Neuro.Learning;
using Accord.Neuro.Networks;
using Accord.Neuro;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using RDotNet;
using MigraDocCore.DocumentObjectModel;
using HelixToolkit.Wpf;
using ClosedXML.Excel;
using System.Runtime.CompilerServices;
using System.Numerics;
using System.Windows.Threading;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Handles each resize notification. Saving runs for every event, but the layout pass is
        /// coalesced: the first event starts a timer-like worker and later events in the same
        /// window of time do nothing beyond saving.
        /// </summary>
        private void OnResize(object sender, System.EventArgs e)
        {
            // Sits outside the debounce check, so it runs once per event and may run many times
            // while the user drags a window edge.
            SaveConfig();
            // The working flag gates the debounce. It is set here on the UI thread and cleared
            // only at the end of RunWorkerCompleted, which also runs on the UI thread, so no lock
            // is needed. A step in the completion handler that threw before the last line would
            // leave working true, so the sizes a narrow window makes negative are guarded.
            if (!working)
            {
                working = true;

                // A new worker is made for each pass. Started from the UI thread, DoWork runs on a
                // pool thread while RunWorkerCompleted is posted back to the UI thread, which is
                // what lets the handler below touch controls directly.
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerReportsProgress = true;
                bw.DoWork += (object o, DoWorkEventArgs args) =>
                {
                    // The sleep is the debounce interval. Example: events at 0, 100 and 400 ms
                    // start one worker at 0 ms; the ones at 100 and 400 find working true. The
                    // pass runs near 500 ms and reads the window size at that moment, so the last
                    // drag position is used. An event at 600 ms starts a new pass.
                    Thread.Sleep(500);
                };
                bw.ProgressChanged += (object o, ProgressChangedEventArgs args) =>
                {

                };
                // Each panel is tested with its own if, not else-if, so several visible panels are
                // all sized in one pass. Several branches write gridrow.Height, and when more than
                // one is visible the last branch to run wins.
                bw.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs args) =>
                {
                    if (TabControl_Samples.Visibility == Visibility.Visible)
                    {

                    }
                    if (TabControl_ModelSets.Visibility == Visibility.Visible)
                    {
                        // The model-set view gives the shared row all but 100 px of the window
                        // height.
                        gridrow.Height = new GridLength(ActualHeight - 100);
                    }
                    if (TabControl_PLSs.Visibility == Visibility.Visible)
                    {

                        // The tab list leaves 330 px for the rest of the window. Each plot is a
                        // square whose side is the smaller of half the width left after a 150 px
                        // margin and the height less 380. Example: Width 1200 and ActualHeight 800
                        // give min(525, 420) = 420.
                        gridrow.Height = new GridLength(ActualHeight - 330);
                        if (myPLSXyPlot != null) {
                            double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                            myPLSXyPlot.Height = s;
                            myPLSXyPlot.Width = s;
                        }
                        if (myPLSXePlot != null) {
                            double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                            myPLSXePlot.Height = s;
                            myPLSXePlot.Width = s;
                        }
                        // DisplayOutlier is tested as bit flags: value % 16 >= 8 is true when the
                        // 8 bit is set, and value % 32 >= 16 when the 16 bit is set. ElementAt(0)
                        // needs defaults to hold at least one entry.
                        if (defaults.ElementAt(0).DisplayOutlier % 16 >= 8)
                        {
                            if (myPLSlePlot != null)
                            {
                                double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                                myPLSlePlot.Height = s;
                                myPLSlePlot.Width = s;
                            }
                        }
                        // This plot is sized only when both bits are set. Example: 24 passes both
                        // tests (24 % 16 = 8, 24 % 32 = 24). A value of 16 fails the first test
                        // (16 % 16 = 0), so the plot keeps its old size even though the 16 bit is
                        // set.
                        if (defaults.ElementAt(0).DisplayOutlier % 16 >= 8 && defaults.ElementAt(0).DisplayOutlier % 32 >= 16)
                        {
                            if (myPLSlXPlot != null)
                            {
                                double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                                myPLSlXPlot.Height = s;
                                myPLSlXPlot.Width = s;
                            }
                        }
                    }

                    if (TabControl_MLRs.Visibility == Visibility.Visible)
                    {

                        gridrow.Height = new GridLength(ActualHeight - 330);
                        // The same square side as in the PLS branch is computed once here and
                        // shared by both plots.
                        double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                        if (myMLRXyPlot != null) 
                        {
                            myMLRXyPlot.Height = s;
                            myMLRXyPlot.Width = s;
                        }
                        if (myMLRXePlot != null) 
                        {
                            myMLRXePlot.Height = s;
                            myMLRXePlot.Width = s;
                        }

                    }

                    if (TabControl_SVMs.Visibility == Visibility.Visible)
                    {

                        gridrow.Height = new GridLength(ActualHeight - 330);
                        double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                        if (mySVMxyPlot != null) {
                            mySVMxyPlot.Height = s;
                            mySVMxyPlot.Width = s;
                        }
                        if (mySVMxePlot != null) {
                            mySVMxePlot.Height = s;
                            mySVMxePlot.Width = s;
                        }
                    }

                    if (TabControl_ANNs.Visibility == Visibility.Visible)
                    {

                        gridrow.Height = new GridLength(ActualHeight - 330);
                        double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                        if (myANNxyPlot != null)
                        {
                            myANNxyPlot.Height = s;
                            myANNxyPlot.Width = s;
                        }
                        if (myANNxePlot != null)
                        {
                            myANNxePlot.Height = s;
                            myANNxePlot.Width = s;
                        }
                    }

                    if (TabControl_LOCALs.Visibility == Visibility.Visible)
                    {

                        gridrow.Height = new GridLength(ActualHeight - 330);
                        // The model list spans the width less a 130 px margin, separate from the
                        // square plots below.
                        myLOCALModelList.Width = this.Width - 130;
                        double s = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                        if (myLOCALxyPlot != null) 
                        {
                            myLOCALxyPlot.Height = s;
                            myLOCALxyPlot.Width = s;
                        }
                        if (myLOCALxePlot != null) 
                        {
                            myLOCALxePlot.Height = s;
                            myLOCALxePlot.Width = s;
                        }
                    }

                    if (myNewPCAModelGrid.Visibility == Visibility.Visible)
                    {

                        // The 2D view is kept square and fits within the smaller of the tab row's
                        // height and column's width. These ActualHeight and ActualWidth values
                        // come from the last completed layout pass.
                        myNMPCA2D.Width = Math.Min(TabPCAh.ActualHeight, TabPCAc.ActualWidth);
                        myNMPCA2D.Height = myNMPCA2D.Width;

                    }
                    if (myNewPLSModelGrid.Visibility == Visibility.Visible)
                    {

                        // The two source columns' widths are summed. The tab grid takes the whole
                        // sum and each of the two tab columns and tab controls takes half.
                        // Example: columns of 600 and 400 give a grid of 1000 and halves of 500.
                        TabPLSGrid.Width = PLSc0.ActualWidth + PLSc1.ActualWidth;
                        TabPLS1c.Width = new GridLength((PLSc0.ActualWidth + PLSc1.ActualWidth) / 2);
                        TabPLS2c.Width = new GridLength((PLSc0.ActualWidth + PLSc1.ActualWidth) / 2);
                        TabControlPLS1.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
                        TabControlPLS2.Width = (PLSc0.ActualWidth + PLSc1.ActualWidth) / 2;
                        if (myNMPLS2D != null)
                        {
                            // The 2D view keeps 200 px of the combined width free and stays
                            // square.
                            myNMPLS2D.Width = Math.Min(TabPLSh.ActualHeight, PLSc0.ActualWidth + PLSc1.ActualWidth - 200);
                            myNMPLS2D.Height = myNMPLS2D.Width;
                        }

                        if (myPLSPlot != null)
                        {
                            // TabPLS2c.ActualWidth may still hold the width from before the
                            // assignment above, because WPF updates ActualWidth only in the next
                            // layout pass. Each plot is a square 20 px narrower than that column,
                            // capped by the row height.
                            myPLSPlot.Width = Math.Min(TabPLS2h.ActualHeight, TabPLS2c.ActualWidth - 20);
                            myPLSPlot.Height = myPLSPlot.Width;
                        }
                        if (myPLSePlot != null)
                        {
                            myPLSePlot.Width = Math.Min(TabPLS2h.ActualHeight, TabPLS2c.ActualWidth - 20);
                            myPLSePlot.Height = myPLSePlot.Width;
                        }
                        // These are the same bit tests as in the PLS list branch, giving the same
                        // sizing rules for the two outlier plots.
                        if (defaults.ElementAt(0).DisplayOutlier % 16 >= 8)
                        {
                            if (myPLSlePlot != null)
                            {
                                myPLSlePlot.Width = Math.Min(TabPLS2h.ActualHeight, TabPLS2c.ActualWidth - 20);
                                myPLSlePlot.Height = myPLSlePlot.Width;
                            }
                        }
                        if (defaults.ElementAt(0).DisplayOutlier % 16 >= 8 && defaults.ElementAt(0).DisplayOutlier % 32 >= 16)
                        {
                            if (myPLSlXPlot != null)
                            {
                                myPLSlXPlot.Width = Math.Min(TabPLS2h.ActualHeight, TabPLS2c.ActualWidth -20);
                                myPLSlXPlot.Height = myPLSlXPlot.Width;
                            }
                        }
                        // The coefficient view is sized like the other plots in the second tab.
                        if (myNMPLSbVector != null) 
                        {
                            myNMPLSbVector.Width = Math.Min(TabPLS2h.ActualHeight, TabPLS2c.ActualWidth - 20);
                            myNMPLSbVector.Height = myNMPLSbVector.Width;
                        }
                    }
                    if (myNewMLRModelGrid.Visibility == Visibility.Visible)
                    {

                        TabMLRGrid.Width = MLRc0.ActualWidth + MLRc1.ActualWidth;
                        TabMLR1c.Width = new GridLength((MLRc0.ActualWidth + MLRc1.ActualWidth) / 2);
                        TabMLR2c.Width = new GridLength((MLRc0.ActualWidth + MLRc1.ActualWidth) / 2);
                        // This branch reads back the requested GridLength values through
                        // Height.Value and Width.Value instead of Actual sizes, so the plots
                        // follow this pass's numbers at once. Example: ActualHeight 900 gives a
                        // row of 700; with a column of 500 the side is min(700, 480) = 480.
                        TabMLR2h.Height = new GridLength(ActualHeight - 200);
                        if (myMLRPlot != null)
                        {
                            myMLRPlot.Width = Math.Min(TabMLR2h.Height.Value, TabMLR2c.Width.Value-20);
                            myMLRPlot.Height = myMLRPlot.Width;
                        }
                        if (myMLRePlot != null)
                        {
                            myMLRePlot.Width = Math.Min(TabMLR2h.Height.Value, TabMLR2c.Width.Value-20);
                            myMLRePlot.Height = myMLRePlot.Width;
                        }

                    }
                    if (myNewLOCALModelGrid.Visibility == Visibility.Visible)
                    {

                        TabLOCALGrid.Width = LOCALc0.ActualWidth + LOCALc1.ActualWidth;
                        TabLOCAL1c.Width = new GridLength((LOCALc0.ActualWidth + LOCALc1.ActualWidth) / 2);
                        TabLOCAL2c.Width = new GridLength((LOCALc0.ActualWidth + LOCALc1.ActualWidth) / 2);
                        TabLOCALh.Height = new GridLength(ActualHeight - 260);
                        // One side length is shared by the three plots. Example: 1400 × 900 gives
                        // min(600, (1400 − 470) / 2 = 465) = 465.
                        double q = Math.Min(ActualHeight - 300, (ActualWidth - 470) / 2);
                        if (myNLOCALData2 != null) {
                            myNLOCALData2.Width = q;
                            myNLOCALData2.Height = q;
                        }
                        if (myNLOCALPlot != null) {
                            myNLOCALPlot.Width = q;
                            myNLOCALPlot.Height = q;
                        }
                        if (myNLOCALePlot != null) {
                            myNLOCALePlot.Width = q;
                            myNLOCALePlot.Height = q;
                        }

                    }
                    // The seven selection lists each get a third of the width after a 150 px
                    // margin. Example: ActualWidth 1050 gives 300 each. The empty catch swallows
                    // any exception, so the lists after a failing one keep their old width and the
                    // handler goes on.
                    if (myValidationInput.Visibility == Visibility.Visible)
                    {
                        try
                        {
                            Valseries.Width = (ActualWidth - 150) / 3;
                            Valmodels.Width = (ActualWidth - 150) / 3;
                            ValPLSmodels.Width = (ActualWidth - 150) / 3;
                            ValLOCALmodels.Width = (ActualWidth - 150) / 3;
                            ValSVMmodels.Width = (ActualWidth - 150) / 3;
                            ValPCAmodels.Width = (ActualWidth - 150) / 3;
                            ValMLRmodels.Width = (ActualWidth - 150) / 3;
                        }
                        catch
                        {

                        }
                    }
                    if (myPredictionOutput.Visibility == Visibility.Visible)
                    {
                        // Called on every pass while the prediction output is shown, before the
                        // sizes below are set.
                        NummericChanged();
                        try
                        {
                            myPredictionDataSP.MaxHeight = ActualHeight - 50;
                            myPredictionDataSP.Width = ActualWidth - 130;
                            myPredictionData.Width = ActualWidth - 170;

                            myPredictionData.MaxHeight = ActualHeight - 150;
                            // This height cap is a fixed 100 px and does not follow the window
                            // size.
                            myPredictionRemark.MaxHeight = 100;
                        }
                        catch
                        {

                        }

                    }
                    if (myValidationOutput.Visibility == Visibility.Visible)
                    {

                        NummericChanged();
                        // Guarded by try/catch like the blocks above. A window narrower than
                        // 650 px gives a negative q, and the throw only skips the rest of these
                        // sizes, so working is still reset at the end of this handler.
                        try
                        {
                            // Example: 1400 × 900 gives q = min(600, 750) = 600 for the four
                            // plots, and the data grid gets the full 750.
                            double q = Math.Min(ActualHeight - 300, ActualWidth - 650);
                            myValePlot.Width = q;
                            myValePlot.Height = q;
                            myValPlotData.Width = q;
                            myValPlotData.Height = q;
                            myNewValidationData.Width = ActualWidth - 650;
                            if (myValLOCALData2 != null) {
                                myValLOCALData2.Width = q;
                                myValLOCALData2.Height = q;
                            }
                        }
                        catch
                        {

                        }
                    }

                    if (myNetGraphicsGrid.Visibility == Visibility.Visible)
                    {
                        // The network graph fills the window less 450 px of width and 80 px of
                        // height.
                        myNetGraphPlot.Width = ActualWidth - 450;
                        myNetGraphPlot.Height = ActualHeight - 80;
                    }
                    if (myNetworkingGridMonitor.Visibility == Visibility.Visible)
                    {
                        // The two monitor layouts are exclusive, and the single-grid view takes
                        // precedence. It fills the area less 350 × 200. Otherwise both grids share
                        // the height less 250, split evenly. Example: ActualHeight 850 gives each
                        // 300.
                        if (SPNetdg31.Visibility == Visibility.Visible)
                        {
                            Netdg31.Width = ActualWidth - 350;
                            Netdg31.Height = ActualHeight - 200;
                        }
                        else if (SPNetdg3.Visibility == Visibility.Visible)
                        {
                            SPNetdg3.Height = (ActualHeight - 250) / 2;
                            Netdg3.Width = ActualWidth - 350;
                            Netdg3.Height = (ActualHeight - 250) / 2;
                            SPNetdg4.Height = (ActualHeight - 250) / 2;
                            Netdg4.Width = ActualWidth - 350;
                            Netdg4.Height = (ActualHeight - 250) / 2;
                        }
                    }
                    if (myTransferGrid.Visibility == Visibility.Visible)
                    {
                        // All nine transfer plots get equal heights of a third of Height less 220.
                        // This uses the window's Height property, not ActualHeight. Example:
                        // Height 820 gives 200 each.
                        mySourcePlot.Height = (Height - 220) / 3;
                        myTargetPlot.Height = (Height - 220) / 3;
                        myBothPlot.Height = (Height - 220) / 3;
                        myDiffPlot.Height = (Height - 220) / 3;
                        myAddPlot.Height = (Height - 220) / 3;
                        myMultPlot.Height = (Height - 220) / 3;
                        myQuadPlot.Height = (Height - 220) / 3;
                        myRSQPlot.Height = (Height - 220) / 3;
                        myRSEPlot.Height = (Height - 220) / 3;
                    }

                    working = false;
                };
                // RunWorkerAsync returns at once, so the resize handler never blocks the UI thread
                // during the wait.
                bw.RunWorkerAsync();

            }

        }

        /// <summary>
        /// Does nothing beyond forwarding the event to SaveNewModels. Sender and arguments are
        /// ignored.
        /// </summary>
        private void OnModelsNew(object sender, EventArgs e)
        {
            SaveNewModels();
        }
    }
}
