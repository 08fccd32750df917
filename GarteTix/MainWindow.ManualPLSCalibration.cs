/*
 * Builds a PLS calibration from the current window settings. The manual path copies the settings
 * into a para record and runs pls_results and PLS once per factor count, stopping when the
 * returned nw fails a check. It then draws the PLS graph. pls_worker runs pls_results with the
 * factor count from pls_factors and writes the model as a C source file under the project's calDLL
 * folder. refresh_PLS_factors_cb refills a combo box with the numbers 1 to the variable count.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Accord.Statistics.Analysis;
using MahApps.Metro.Controls;
using static GarteTix.MainWindow;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        private void calibrate_manually()
        {
            rundesc = "manually";

            int nw = -1;

            if (rundesc == "manually")
            {
                BackgroundWorker bw = new();

                // para holds a copy of the current settings. bvs stays false, so the
                // cross-validation code waits on every progress message it reports.
                para para = new();
                para.path = datapath;
                para.path2 = project.path;
                para.scatt = lineUsedForMathtreat;
                para.der0 = numDer0;
                para.der1 = numDer1;
                para.der2 = numDer2;
                para.scatt2 = lineUsed2ndmath;
                para.d2er0 = numDer0b;
                para.d2er1 = numDer1b;
                para.d2er2 = numDer2b;
                para.PCs = (int)numPc.Value;
                para.PCpos = -1;
                para.mode = (EN_Mode)PLS_MODE;
                para.project = project;
                para.selected = scat_selectedch.X;
                para.spf = false;
                para.bvs = false;

                bool success_pls = true;
                // The bound is inclusive and is re-read on each pass: with PCs = 3, k takes 0, 1,
                // 2 and 3, which is four passes unless a check clears success_pls.
                for (int k = 0; k <= para.PCs.Value && success_pls; k++)
                {
                    if (para.PCs == -1) para.PCs = k;
                    // pls_results is called with para.PCs, not with k, so every pass asks for the
                    // same factor count.
                    nw = pls_results((int)para.PCs);

                    string temp1 = "nw = " + nw.ToString() + "\n k_next: " + (k + 1);
                    // plot.txt is replaced on each pass, so only the values of the last pass
                    // remain on disk.
                    string path1 = project.path + "/plot.txt";
                    if (File.Exists(path1)) File.Delete(path1);
                    File.WriteAllText(path1, temp1);

                    // A positive nw smaller than the next factor count ends the run with a
                    // message. For example, nw = 2 at k = 2 gives 2 < 3, so the loop stops before
                    // PLS(2).
                    if (nw > 0 && nw < (k + 1))
                    {
                        statusReport("error, maybe no enough calibration data");
                        success_pls = false;
                        break;
                    }
                    // A negative nw ends the loop and clears the status text instead of reporting
                    // an error.
                    if (nw < 0)
                    {
                        statusReport("");
                        success_pls = false;
                        break;
                    }

                    para.nw = nw;
                    MainWindow.stop = false;
                    bw.DoWork += new DoWorkEventHandler(workerPLS_DoWork);
                    bw.WorkerReportsProgress = true;
                    bw.ProgressChanged += new ProgressChangedEventHandler(workerPLS_ProgressChanged);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerPLS_RunWorkerCompleted);
                    PLS(k);
                }
            }
            graphPLSdata();
            graph1.tabControl.SelectedIndex = 0;
        }

        private void refresh_PLS_factors_cb()
        {

            // prediction_changed receives cb_samples and its return value replaces it.
            cb_samples = v04.api.prediction_changed(project, cb_samples);

            cb_Set2Show.Items.Clear();

            for (int i = 1; i <= controller.samples.Chemometrics.Variables; i++)
                cb_Set2Show.Items.Add(i);

            cb_Set2Show.SelectedIndex = 0;
        }

        private void btnPLS_Click(object sender, RoutedEventArgs e)
        {
            pls_worker();
        }

        private void pls_worker()
        {
            // wellscalc(0) runs before the result buffers are reallocated from spek's const_count
            // and ch.
            wellscalc(0);

            analytedata = new double?[spek.const_count];
            spek.concentrationunit = "conc.";
            spek.page = "";

            fitresults = new double?[spek.ch];
            fiterrors = new double[spek.ch];
            rundesc = "dll";

            // The factor count is truncated to an integer before it is passed to pls_results and
            // used in the file name.
            int reg_reg = (int)(double?)pls_factors.Value;
            pls_results(reg_reg);

            if (project != null)
            {
                if (!Directory.Exists(project.path + @"\calDLL"))
                    if (project != null) Directory.CreateDirectory(project.path + @"\calDLL");

                // The X values of the first spectrum in spek.liste become a dense vector that
                // PLStools takes together with the pls model. For example, pname P with 5 factors
                // writes P5.c.
                var vec2 = spek.liste[0].X;
                MathNet.Numerics.LinearAlgebra.Vector<double> points = MathNet.Numerics.LinearAlgebra.Double.DenseVector.Create(vec2.Count, i => vec2[i]);
                PLStools plsx = new(pls, points);
                plsx.write(project.path + @"\calDLL\" + project.pname + reg_reg + ".c");
            }
        }
    }
}
