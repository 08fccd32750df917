/*
 * Rebuilds the per-sample outlier table and the plots for whichever model view is visible when the
 * user picks a factor, submodel or validation entry. OnFactorListSelect checks the new-PLS grid,
 * the new-PCA grid, the PLS, LOCAL, SVM and PCA tabs and the validation output in that order, and
 * handles only the first one that is visible. For score-based models it turns per-factor score
 * lists into a sample-by-factor matrix and derives T2, the averaged gH, leverage,
 * nearest-neighbour nH and, for PLS, t and Cook's distance, with the T2 limit taken from an F-test
 * critical value. The bit flags in defaults[0].DisplayOutlier decide which neighbour values are
 * computed and which grid columns and plots appear. Plot data is passed through the tspect array,
 * and in the new-PLS grid a BackgroundWorker hands four datasets to the UI thread one after
 * another.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Accord.Statistics.Testing;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Takes no arguments and reads everything from the selection state of the window's
        /// controls and from shared fields such as newPLSModels, newPCAModels, aktiveplsmodel,
        /// aktivepcamodel, defaults and the limit fields. Several branches return early when their
        /// list has no selection.
        /// </summary>
        private void OnFactorListSelect()
        {
            // The branches form one else-if chain, so if more than one container is visible, only
            // the first match in this order is refreshed.
            if (myNewPLSModelGrid.Visibility == Visibility.Visible)
            {
                // A model row must be selected, because selModel goes straight into ElementAt,
                // which throws for -1.
                int selModel = myNewPLSModelData.SelectedIndex;
                int selFactor = 0;
                // The factor index comes from CurrentItem when there is one. Otherwise it comes
                // from SelectedIndex when that is not -1. If neither is set it stays 0, the first
                // factor.
                if (myNewPLSModelFactorData.CurrentItem == null)
                {
                    if (myNewPLSModelFactorData.SelectedIndex >= 0)
                        selFactor = myNewPLSModelFactorData.SelectedIndex;
                }
                else
                    selFactor = myNewPLSModelFactorData.Items.IndexOf(myNewPLSModelFactorData.CurrentItem);
                // The shared range fields start at opposite extremes, and the x range runs from 1
                // to Eqa_nw, the number of points in each b vector; lastx also sizes the arrays
                // below through an int cast.
                max = -100000;
                min = 100000;
                firstx = 1;
                // This local tspect shadows the class field for the rest of the branch, so the
                // worker closures below capture this variable, not the field.
                float[,] tspect = null;
                lastx = newPLSModels.ElementAt(selModel).Eqa_nw;
                // With more than one cross-validation group the plot gets a band built from the
                // per-group b vectors; otherwise only the model's own b vector is drawn.
                if (newPLSModels.ElementAt(selModel).Cvg > 1)
                {
                    // Row 0 holds the b vector of the selected factor, row 1 the mean of the group
                    // vectors and row 2 their spread. Later rows 1 and 2 become the upper and
                    // lower band lines.
                    tspect = new float[3, (int)lastx];
                    for (int i = 0; i < lastx; i++)
                        tspect[0, i] = (float)newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).B[i];
                    // Row 1 starts at zero because a new float array is zero-filled, so summing
                    // the Cvg group vectors and then dividing by Cvg gives their mean.
                    for (int lv = 0; lv < newPLSModels.ElementAt(selModel).Cvg; lv++)
                        for (int i = 0; i < lastx; i++)
                            tspect[1, i] = tspect[1, i] + (float)newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).bs.ElementAt(lv).B[i];
                    for (int i = 0; i < lastx; i++)
                        tspect[1, i] = tspect[1, i] / newPLSModels.ElementAt(selModel).Cvg;
                    // Row 2 sums the squared deviation of each group vector from the mean.
                    for (int lv = 0; lv < newPLSModels.ElementAt(selModel).Cvg; lv++)
                        for (int i = 0; i < lastx; i++)
                            tspect[2, i] = tspect[2, i] + (-1 * tspect[1, i] + (float)newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).bs.ElementAt(lv).B[i]) * (-1 * tspect[1, i] + (float)newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).bs.ElementAt(lv).B[i]);
                    // With three or more groups the spread is the square root of the summed
                    // squares. With exactly two groups it is also divided by Cvg. Example for Cvg
                    // = 2 with values 1 and 3: mean 2, sum of squares 2, spread sqrt(2)/2 ≈ 0.707.
                    for (int i = 0; i < lastx; i++)
                        if (newPLSModels.ElementAt(selModel).Cvg > 2)
                            tspect[2, i] = (float)Math.Sqrt(tspect[2, i]);
                        else
                            tspect[2, i] = (float)(Math.Sqrt(tspect[2, i]) / newPLSModels.ElementAt(selModel).Cvg);
                    // The spread is saved in val first, and row 2 is written before row 1 so the
                    // lower line still uses the unshifted mean. Example: mean 2, spread 0.707
                    // gives rows 1 and 2 of 3.386 and 0.614.
                    for (int i = 0; i < lastx; i++)
                    {
                        float val = tspect[2, i];
                        tspect[2, i] = tspect[1, i] - 1.96f * val;
                        tspect[1, i] = tspect[1, i] + 1.96f * val;
                    }
                    // The three rows are drawn together on the b-vector canvas over the x range 1
                    // to lastx.
                    PaintOnCanvas(myNMPLSbVector, tspect, 3, (int)lastx, firstx, lastx);
                }
                else
                {
                    // With at most one group there is no band, only the single b vector.
                    tspect = new float[1, (int)lastx];
                    for (int i = 0; i < lastx; i++)
                        tspect[0, i] = (float)newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).B[i];
                    PaintOnCanvas(myNMPLSbVector, tspect, 1, (int)lastx, firstx, lastx);
                }

                // A fresh collection is built on each call and bound below, so rows from an
                // earlier selection are not reused.
                newPCASamples = new ObservableCollection<PCASample>();
                // scs[sample][factor] regroups the per-factor score lists into one score row per
                // sample for the distance loops below.
                double[][] scs = new double[newPLSModels.ElementAt(selModel).Ns][];
                for (int ns = 0; ns < newPLSModels.ElementAt(selModel).Ns; ns++)
                {
                    scs[ns] = new double[newPLSModels.ElementAt(selModel).factors.Count];
                    for (int fa = 0; fa < newPLSModels.ElementAt(selModel).factors.Count; fa++)
                        scs[ns][fa] = newPLSModels.ElementAt(selModel).factors.ElementAt(fa).Scores.ElementAt(ns);
                }
                // The PLSSS of each factor is the divisor that scales its squared scores in the T2
                // and neighbour sums.
                double[] eigenvalues = new double[newPLSModels.ElementAt(selModel).factors.Count];
                for (int fa = 0; fa < newPLSModels.ElementAt(selModel).factors.Count; fa++)
                    eigenvalues[fa] = newPLSModels.ElementAt(selModel).factors.ElementAt(fa).PLSSS;
                // The F test uses df1 = k, the 1-based factor count selFactor + 1, and df2 = Ns −
                // k; the statistic argument 0 does not affect CriticalValue.
                FTest t = new FTest(0, selFactor + 1, (int)newPLSModels.ElementAt(selModel).Ns - (selFactor + 1));
                // T2limit = Fcrit · k(N² − 1) / (N(N − k)). Example: k = 2, N = 20 gives Fcrit ·
                // 798/360 ≈ 2.217 · Fcrit.
                T2limit = t.CriticalValue * ((selFactor + 1) * (newPLSModels.ElementAt(selModel).Ns * newPLSModels.ElementAt(selModel).Ns - 1)) / (newPLSModels.ElementAt(selModel).Ns * (newPLSModels.ElementAt(selModel).Ns - (selFactor + 1)));
                for (int i = 0; i < newPLSModels.ElementAt(selModel).Ns; i++)
                {
                    PCASample py = new PCASample();

                    py.Position = i + 1;
                    double hv = 0;
                    // T2 sums score²/PLSSS over the first k factors. Example: scores 3 and 1 with
                    // divisors 9 and 1 give hv = 1 + 1 = 2.
                    for (int fa = 0; fa < selFactor + 1; fa++)
                    {
                        hv = hv + scs[i][fa] * scs[i][fa] / eigenvalues[fa];
                    }
                    // The nearest-neighbour search runs only when bit 1 (value 2) of
                    // DisplayOutlier is set; otherwise nHvalue and nName stay unset.
                    if ((defaults.ElementAt(0).DisplayOutlier % 4) >= 2)
                    {
                        // The start value 100000 is kept when no other sample lies closer, for
                        // example when Ns is 1, and then nName stays empty.
                        double nearHv = 100000;
                        string nearName = "";
                        for (int j = 0; j < newPLSModels.ElementAt(selModel).Ns; j++)
                        {
                            double localnH = 0;
                            for (int fa = 0; fa < selFactor + 1; fa++)
                            {
                                // This is the same score-scaled distance as T2, taken between
                                // samples i and j. The pair j == i gives 0 and is skipped by the j
                                // != i test, while a duplicate sample with identical scores gives
                                // 0 and is picked.
                                localnH = localnH + (scs[i][fa] - scs[j][fa]) * (scs[i][fa] - scs[j][fa]) / eigenvalues[fa];
                            }
                            if (j != i && localnH < nearHv)
                            {
                                nearHv = localnH;
                                nearName = newPLSModels.ElementAt(selModel).samples.ElementAt(j).Name;
                            }
                        }
                        // Like Hvalue, the neighbour distance is divided by the factor count k.
                        py.nHvalue = nearHv / (selFactor + 1);
                        py.nName = nearName;
                    }
                    py.origPosition = newPLSModels.ElementAt(selModel).samples.ElementAt(i).origPosition;
                    // Hvalue is T2 averaged per factor. With hv = 2 and k = 2 it is 1.
                    py.Hvalue = hv / (selFactor + 1);
                    py.T2 = hv;
                    // Leverage is T2/(N − 1) + 1/N. Example: hv = 2, N = 21 gives 0.1 + 0.0476 ≈
                    // 0.148.
                    py.L = hv / (newPLSModels.ElementAt(selModel).Ns - 1) + 1.0 / newPLSModels.ElementAt(selModel).Ns;
                    // The stored Ex of each sample is divided by the selected factor's RMSEPX, so
                    // the column shows it relative to that value.
                    py.Ex = newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).samples.ElementAt(i).Ex / newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).RMSEPX;
                    py.Name = newPLSModels.ElementAt(selModel).samples.ElementAt(i).Name;
                    py.Pre = newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).samples.ElementAt(i).Pre;
                    py.CV_Pre = newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).samples.ElementAt(i).CV_Pre;
                    py.Lab = newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).samples.ElementAt(i).Lab;
                    py.Constituents = newPLSModels.ElementAt(selModel).samples.ElementAt(i).Constituents;
                    py.Labs = newPLSModels.ElementAt(selModel).samples.ElementAt(i).Labs;
                    py.Diff = py.Pre - py.Lab;
                    // t is the residual Pre − Lab divided by the selected factor's Sec.
                    py.t = (py.Pre - py.Lab) / (float)newPLSModels.ElementAt(selModel).factors.ElementAt(selFactor).Sec;
                    // Cook's distance uses the model-level Factor and Sec, not the selected
                    // factor's: Diff²/(Factor·Sec) · L/(1 − L)². Example: Diff 0.5, Factor 4, Sec
                    // 0.25, L 0.2 gives 0.25 · 0.2/0.64 ≈ 0.078.
                    py.CD = py.Diff * py.Diff / (newPLSModels.ElementAt(selModel).Factor * newPLSModels.ElementAt(selModel).Sec) * py.L / ((1 - py.L) * (1 - py.L));
                    py.Select = false;
                    newPCASamples.Add(py);
                }
                myNewPLSModelList.AutoGenerateColumns = false;

                //Tooltips for Columns
                Style tooltip1 = new Style(typeof(DataGridColumnHeader));
                tooltip1.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Position in original sample set. "));
                myNewPLSModelList.Columns[1].HeaderStyle = tooltip1;

                // The t column is coloured against the value of the myPLSTOutl control, and the
                // same value, rounded to one decimal, is shown in its header tooltip.
                myNewPLSModelList.Columns[8].CellStyle = newCellStylet("t", (double)myPLSTOutl.Value);
                Style tooltip6 = new Style(typeof(DataGridColumnHeader));
                tooltip6.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "t limit: " + Math.Round((double)myPLSTOutl.Value, 1).ToString()));
                myNewPLSModelList.Columns[8].HeaderStyle = tooltip6;

                // The gH column is coloured against the value of the myPLSHOutl control rather
                // than a stored limit field.
                myNewPLSModelList.Columns[9].CellStyle = newCellStyle("Hvalue", (double)myPLSHOutl.Value);
                Style tooltip4 = new Style(typeof(DataGridColumnHeader));
                tooltip4.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + Math.Round((double)myPLSHOutl.Value, 1).ToString()));
                myNewPLSModelList.Columns[9].HeaderStyle = tooltip4;

                // Both the cell colouring and the tooltip use T2limit rounded to two decimals, so
                // they agree on the shown limit.
                myNewPLSModelList.Columns[12].CellStyle = newCellStyle("T2", Math.Round(T2limit, 2));
                Style tooltip5 = new Style(typeof(DataGridColumnHeader));
                tooltip5.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Hotelling's T2\r\n" +
                    "limit: " + Math.Round(T2limit, 2).ToString() + "\r\n" +
                    "F test: with df1: " + (selFactor + 1).ToString() + " and df2 " + (newPLSModels.ElementAt(selModel).Ns - (selFactor + 1)).ToString() + "\r\n" +
                    "for " + (selFactor + 1).ToString() + " factors and " + newPLSModels.ElementAt(selModel).Ns.ToString() + " observations"));

                // CDlimit is not computed here. It holds whatever the PLS-tab branch last set from
                // the Cook's distance dropdown.
                myNewPLSModelList.Columns[15].CellStyle = newCellStyle("CD", CDlimit);
                Style toolTipCD = new Style(typeof(DataGridColumnHeader));
                toolTipCD.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Cook's distance\r\n" +
                    "limit: " + Math.Round(CDlimit, 2).ToString()));
                myNewPLSModelList.Columns[15].HeaderStyle = toolTipCD;

                // The T2 header style is attached after the Cook's distance setup; the tooltip
                // text was already built above.
                myNewPLSModelList.Columns[12].HeaderStyle = tooltip5;

                // Binding the new collection and then clearing the selection keeps an earlier row
                // selection from carrying over.
                myNewPLSModelList.ItemsSource = newPCASamples;
                myNewPLSModelList.UnselectAll();
                // All optional columns are made visible first, so the checks below start from the
                // same state on every call, whatever an earlier call hid.
                myNewPLSModelList.Columns[6].Visibility = Visibility.Visible;
                myNewPLSModelList.Columns[9].Visibility = Visibility.Visible;
                myNewPLSModelList.Columns[10].Visibility = Visibility.Visible;
                myNewPLSModelList.Columns[11].Visibility = Visibility.Visible;
                myNewPLSModelList.Columns[12].Visibility = Visibility.Visible;
                myNewPLSModelList.Columns[13].Visibility = Visibility.Visible;
                myNewPLSModelList.Columns[14].Visibility = Visibility.Visible;
                myNewPLSModelList.Columns[15].Visibility = Visibility.Visible;

                // Column 6 holds cross-validated predictions, which do not exist when there are no
                // cross-validation groups.
                if (newPLSModels.ElementAt(selModel).Cvg == 0)
                    myNewPLSModelList.Columns[6].Visibility = Visibility.Collapsed; //no cv Pre
                
                // Each test reads one bit of DisplayOutlier. Bit 5 (32) is Cook's distance, bit 4
                // (16) excess, bit 3 (8) leverage, bit 2 (4) T2, bit 1 (2) the neighbour pair and
                // bit 0 (1) gH. Example: 13 (binary 1101) shows gH, T2 and leverage and hides the
                // rest.
                if (defaults.ElementAt(0).DisplayOutlier % 64 < 32)
                {
                    myNewPLSModelList.Columns[15].Visibility = Visibility.Collapsed; //cooks distance
                }
                
                if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
                {
                    myNewPLSModelList.Columns[14].Visibility = Visibility.Collapsed; //excess norm
                }
                
                if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
                {
                    myNewPLSModelList.Columns[13].Visibility = Visibility.Collapsed; //lev
                }
                
                if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
                {
                    myNewPLSModelList.Columns[12].Visibility = Visibility.Collapsed; //T2
                }
                
                if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
                {
                    myNewPLSModelList.Columns[11].Visibility = Visibility.Collapsed; //neighborhood
                    myNewPLSModelList.Columns[10].Visibility = Visibility.Collapsed; //nH
                }
                
                if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
                {
                    myNewPLSModelList.Columns[9].Visibility = Visibility.Collapsed; //gH
                }
                
                // wait is a handshake flag shared by the two closures. The worker sets it before
                // each report and blocks until the progress handler clears it after painting.
                bool wait = false;
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += delegate (object o, DoWorkEventArgs args)
                {
                    BackgroundWorker b = o as BackgroundWorker;
                    // Step 1 data has one row per sample: lab value and prediction.
                    tspect = new float[newPCASamples.Count, 2];
                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).Lab;
                        tspect[i, 1] = (float)newPCASamples.ElementAt(i).Pre;
                    }
                    // The flag is raised before ReportProgress, so the handler's reset to false
                    // cannot be overwritten by a later set, and the loop below cannot miss it.
                    wait = true;
                    b.ReportProgress(1);
                    // The worker polls every 300 ms, so each step waits at least that long after
                    // the paint.
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                    // Each step allocates a new array instead of overwriting the one handed to the
                    // last paint call, and then pauses briefly.
                    tspect = new float[newPCASamples.Count, 2];
                    System.Threading.Thread.Sleep(100);

                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).Lab;
                        // Step 2 data is the lab value against the residual Pre − Lab.
                        tspect[i, 1] = (float)(newPCASamples.ElementAt(i).Pre - newPCASamples.ElementAt(i).Lab);
                    }
                    wait = true;
                    b.ReportProgress(2);
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                    tspect = new float[newPCASamples.Count, 2];
                    System.Threading.Thread.Sleep(100);

                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        // Step 3 data is leverage against the residual.
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).L;
                        tspect[i, 1] = (float)(newPCASamples.ElementAt(i).Pre - newPCASamples.ElementAt(i).Lab);
                    }
                    wait = true;
                    b.ReportProgress(3);
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                    tspect = new float[newPCASamples.Count, 2];
                    System.Threading.Thread.Sleep(100);

                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        // Step 4 data is leverage against the normalised Ex.
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).L;
                        tspect[i, 1] = (float)newPCASamples.ElementAt(i).Ex;
                    }
                    wait = true;
                    b.ReportProgress(4);
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                };
                // ProgressChanged is raised through the synchronization context captured by
                // RunWorkerAsync, so when this method runs on the UI thread the painting happens
                // there. The percentage is used as a step number from 1 to 4, not as a percent.
                worker.ProgressChanged += delegate (object o, ProgressChangedEventArgs args)
                {
                    pb.Value = args.ProgressPercentage;
                    pb.Maximum = 3;
                    // Steps 1 and 2 pass the prepared tspect array. Steps 3 and 4 call the
                    // overload that receives only the sample collection.
                    if (args.ProgressPercentage == 1)
                        PaintValOnCanvas(myPLSPlot, tspect, newPCASamples);
                    else if (args.ProgressPercentage == 2)
                        PaintValOnCanvas(myPLSePlot, tspect, newPCASamples);
                    else if (args.ProgressPercentage == 3)
                        PaintValOnCanvas(myPLSlPlot, newPCASamples);
                    else if (args.ProgressPercentage == 4)
                        PaintValOnCanvas(myPLSXPlot, newPCASamples);

                    // Clearing the flag lets the worker move on to its next dataset.
                    wait = false;
                };
                // When all four steps are done, the progress bar returns to 0.
                worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
                {
                    pb.Value = 0;
                };
                // The method returns at once while the worker runs, and the plots are filled in
                // step by step afterwards.
                worker.RunWorkerAsync();
            }
            else if (myNewPCAModelGrid.Visibility == Visibility.Visible)
            {
                // The factor row is chosen as in the PLS branch: CurrentItem first, then
                // SelectedIndex, else 0.
                int selFactor = 0;
                if (myNewPCAModelData.CurrentItem == null)
                {
                    if (myNewPCAModelData.SelectedIndex >= 0)
                        selFactor = myNewPCAModelData.SelectedIndex;
                }
                else
                    selFactor = myNewPCAModelData.Items.IndexOf(myNewPCAModelData.CurrentItem);
                // SelectedItem has priority. Otherwise the row at selFactor is used, and its
                // Factor gives k, the number of components in the statistics below.
                PCAFactor myNewPCAModelListSel = (PCAFactor)(myNewPCAModelData.SelectedItem ?? myNewPCAModelData.Items[selFactor]);
                newPCASamples = new ObservableCollection<PCASample>();
                newPCASamples = new ObservableCollection<PCASample>();
                // Only the first PCA model in newPCAModels is read in this branch.
                double[][] scs = new double[newPCAModels.ElementAt(0).Ns][];
                for (int ns = 0; ns < newPCAModels.ElementAt(0).Ns; ns++)
                {
                    scs[ns] = new double[newPCAModels.ElementAt(0).factors.Count];
                    for (int fa = 0; fa < newPCAModels.ElementAt(0).factors.Count; fa++)
                        scs[ns][fa] = newPCAModels.ElementAt(0).factors.ElementAt(fa).Scores.ElementAt(ns);
                }
                // The degrees of freedom are k and Ns − k, with k the Factor of the chosen row.
                FTest t = new FTest(0, myNewPCAModelListSel.Factor, (int)newPCAModels.ElementAt(0).Ns - myNewPCAModelListSel.Factor);
                // The T2 limit formula is the same as in the PLS branch, with the factor count and
                // N² − 1 cast to float before multiplying.
                T2limit = t.CriticalValue * ((float)myNewPCAModelListSel.Factor * (float)(newPCAModels.ElementAt(0).Ns * newPCAModels.ElementAt(0).Ns - 1)) / (newPCAModels.ElementAt(0).Ns * (newPCAModels.ElementAt(0).Ns - myNewPCAModelListSel.Factor));
                for (int i = 0; i < newPCAModels.ElementAt(0).Ns; i++)
                {
                    PCASample py = new PCASample();
                    
                    double hv = 0;
                    // Here the squared scores are scaled by each factor's Eigenvalue instead of
                    // PLSSS.
                    for (int fa = 0; fa < myNewPCAModelListSel.Factor; fa++)
                    {
                        hv = hv + scs[i][fa] * scs[i][fa] / newPCAModels[0].factors[fa].Eigenvalue;
                    }
                    py.Position = i + 1;
                    py.Hvalue = hv / myNewPCAModelListSel.Factor;
                    py.T2 = hv;
                    // Leverage uses the same formula as in the PLS branch, T2/(N − 1) + 1/N.
                    py.L = hv / (newPCAModels.ElementAt(0).Ns - 1) + 1.0 / newPCAModels.ElementAt(0).Ns;
                    py.Name = newPCAModels[0].samples[i].Name;
                    py.Labs = newPCAModels[0].samples[i].Labs;
                    py.origPosition = newPCAModels[0].samples[i].origPosition;
                    py.Constituents = newPCAModels[0].samples[i].Constituents;
                    // The two numeric selectors are capped at the factor count, and their 1-based
                    // values pick the factors for the 2D coordinates below.
                    myNMPCA2Dbelown.Maximum = (float)newPCAModels[0].factors.Count;
                    myNMPCA2Dleftn.Maximum = (float)newPCAModels[0].factors.Count;
                    // X and Y are scores divided by the square root of their factor's eigenvalue.
                    // Example: score 4 with eigenvalue 16 gives 1.
                    py.X = (float)(newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].Scores[i] / Math.Sqrt(newPCAModels[0].factors[(int)myNMPCA2Dbelown.Value - 1].Eigenvalue));
                    py.Y = (float)(newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].Scores[i] / Math.Sqrt(newPCAModels[0].factors[(int)myNMPCA2Dleftn.Value - 1].Eigenvalue));
                    // Bit 1 of DisplayOutlier gates the neighbour search here too, with distances
                    // scaled by eigenvalues.
                    if ((defaults.ElementAt(0).DisplayOutlier % 4) >= 2)
                    {
                        double nearHv = 100000;
                        string nearName = "";
                        for (int j = 0; j < newPCAModels.ElementAt(0).Ns; j++)
                        {
                            double localnH = 0;
                            for (int fa = 0; fa < myNewPCAModelListSel.Factor; fa++)
                            {
                                localnH = localnH + (scs[i][fa] - scs[j][fa]) * (scs[i][fa] - scs[j][fa]) / newPCAModels[0].factors[fa].Eigenvalue;
                            }
                            if (j != i && localnH < nearHv)
                            {
                                nearHv = localnH;
                                nearName = newPCAModels[0].samples[j].Name;
                            }
                        }
                        py.nHvalue = nearHv / myNewPCAModelListSel.Factor;
                        py.nName = nearName;
                    }
                    py.Select = false;
                    // PCA samples have no reference value, so Lab is set to 0.
                    py.Lab = 0;
                    newPCASamples.Add(py);
                }
                myNewPCAModelList.AutoGenerateColumns = false;

                Style tooltip1 = new Style(typeof(DataGridColumnHeader));
                tooltip1.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Position in original sample set."));
                myNewPCAModelList.Columns[1].HeaderStyle = tooltip1; //Label head

                // The gH column here uses GHlimitC, not the control values used for the PLS grid.
                myNewPCAModelList.Columns[4].CellStyle = newCellStyle("Hvalue", GHlimitC);
                Style tooltip2 = new Style(typeof(DataGridColumnHeader));
                tooltip2.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + Math.Round(GHlimitC, 1).ToString()));
                myNewPCAModelList.Columns[4].HeaderStyle = tooltip2;

                // Unlike the PLS grid, the cell colouring gets the unrounded T2limit while the
                // tooltip shows it rounded to two decimals.
                myNewPCAModelList.Columns[7].CellStyle = newCellStyle("T2", T2limit);
                Style tooltip3 = new Style(typeof(DataGridColumnHeader));
                tooltip3.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Hotelling's T2\r\n" +
                    "limit: " + Math.Round(T2limit, 2).ToString() + "\r\n" +
                    "F test: with df1: " + myNewPCAModelListSel.Factor.ToString() + " and df2 " + (newPCAModels.ElementAt(0).Ns - myNewPCAModelListSel.Factor).ToString() + "\r\n" +
                    "for " + myNewPCAModelListSel.Factor.ToString() + " factors and " + newPCAModels.ElementAt(0).Ns.ToString() + " observations")
                    );

                myNewPCAModelList.Columns[7].HeaderStyle = tooltip3;

                myNewPCAModelList.ItemsSource = newPCASamples;
                myNewPCAModelList.UnselectAll();
                // Columns 4 to 8 are reset to visible before the bit tests. Column 9 starts
                // collapsed whatever the settings.
                myNewPCAModelList.Columns[4].Visibility = Visibility.Visible;
                myNewPCAModelList.Columns[5].Visibility = Visibility.Visible;
                myNewPCAModelList.Columns[6].Visibility = Visibility.Visible;
                myNewPCAModelList.Columns[7].Visibility = Visibility.Visible;
                myNewPCAModelList.Columns[8].Visibility = Visibility.Visible;
                myNewPCAModelList.Columns[9].Visibility = Visibility.Collapsed;
                if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
                {
                    myNewPCAModelList.Columns[9].Visibility = Visibility.Collapsed;
                }
                // Same bit layout as the PLS grid: 8 controls leverage, 4 T2, 2 the neighbour pair
                // and 1 gH.
                if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
                {
                    myNewPCAModelList.Columns[8].Visibility = Visibility.Collapsed; //lev
                }
                if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
                {
                    myNewPCAModelList.Columns[7].Visibility = Visibility.Collapsed; //T2
                }
                if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
                {
                    myNewPCAModelList.Columns[6].Visibility = Visibility.Collapsed; //neighborhood
                    myNewPCAModelList.Columns[5].Visibility = Visibility.Collapsed; //nH
                }
                if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
                {
                    myNewPCAModelList.Columns[4].Visibility = Visibility.Collapsed; //gH
                }
                
                
                
                // This branch sets up the same four-step handshake between worker and progress
                // handler as the PLS branch, but reads the shared tspect field.
                bool wait = false;
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += delegate (object o, DoWorkEventArgs args)
                {
                    BackgroundWorker b = o as BackgroundWorker;
                    tspect = new float[newPCASamples.Count, 2];
                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).Lab;
                        tspect[i, 1] = (float)newPCASamples.ElementAt(i).Pre;
                    }
                    wait = true;
                    b.ReportProgress(1);
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                    tspect = new float[newPCASamples.Count, 2];

                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).Lab;
                        tspect[i, 1] = (float)(newPCASamples.ElementAt(i).Pre - newPCASamples.ElementAt(i).Lab);
                    }
                    wait = true;
                    b.ReportProgress(2);
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                    tspect = new float[newPCASamples.Count, 2];

                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).L;
                        tspect[i, 1] = (float)(newPCASamples.ElementAt(i).Pre - newPCASamples.ElementAt(i).Lab);
                    }
                    wait = true;
                    b.ReportProgress(3);
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                    tspect = new float[newPCASamples.Count, 2];

                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        tspect[i, 0] = (float)newPCASamples.ElementAt(i).L;
                        tspect[i, 1] = (float)newPCASamples.ElementAt(i).Ex;
                    }
                    wait = true;
                    b.ReportProgress(4);
                    while (wait)
                        System.Threading.Thread.Sleep(300);
                };
                worker.ProgressChanged += delegate (object o, ProgressChangedEventArgs args)
                {
                    pb.Value = args.ProgressPercentage;
                    pb.Maximum = 3;
                    if (args.ProgressPercentage == 1)
                        PaintValOnCanvas(myPLSPlot, tspect, newPCASamples);
                    else if (args.ProgressPercentage == 2)
                        PaintValOnCanvas(myPLSePlot, tspect, newPCASamples);
                    else if (args.ProgressPercentage == 3)
                        PaintValOnCanvas(myPLSlPlot, newPCASamples);
                    else if (args.ProgressPercentage == 4)
                        PaintValOnCanvas(myPLSXPlot, newPCASamples);
                    wait = false;
                };
                worker.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs args)
                {
                    pb.Value = 0;
                };

            }
            
           
            else if (TabControl_PLSs.Visibility == Visibility.Visible)
            {
                // D2Kind is reset to 0 in each of the tab branches.
                D2Kind = 0;
                // The selected PLS model is stored in the shared aktiveplsmodel field, which the
                // rest of this branch reads.
                aktiveplsmodel = myModelData.SelectedItem as PLSModel;
                // Factor counts are 1-based. With no selection SelectedIndex is −1, currentFactor
                // becomes 0 and the method returns.
                int currentFactor = myPLSFactorList.SelectedIndex + 1;
                if (currentFactor < 1)
                    return;
                ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
                double[][] scs = new double[aktiveplsmodel.samples.Count][];  // double[ns][factors]
                for (int ns = 0; ns < aktiveplsmodel.samples.Count; ns++)
                {
                    scs[ns] = new double[aktiveplsmodel.factors.Count];
                    for (int fa = 0; fa < aktiveplsmodel.factors.Count; fa++)
                        scs[ns][fa] = aktiveplsmodel.factors.ElementAt(fa).Scores.ElementAt(ns);
                }
                for (int ns = 0; ns < aktiveplsmodel.samples.Count; ns++)
                {
                    PCASample myObject = new PCASample();
                    myObject.Position = ns + 1;
                    myObject.Name = aktiveplsmodel.samples.ElementAt(ns).Name;
                    myObject.Lab = aktiveplsmodel.samples.ElementAt(ns).Lab;
                    myObject.Ex = aktiveplsmodel.samples[ns].Ex;
                    // When the selected factor count equals the model's own Factor, the stored
                    // predictions are used. Otherwise the prediction is rebuilt from the first
                    // currentFactor components, and CV_Pre stays unset.
                    if (aktiveplsmodel.Factor == currentFactor)
                    {
                        myObject.CV_Pre = aktiveplsmodel.samples[ns].CV_Pre;
                        myObject.Pre = aktiveplsmodel.samples[ns].Pre;
                        myObject.Ex = aktiveplsmodel.samples[ns].Ex;
                    }
                    else
                    {
                        // The rebuilt prediction is Mean + Σ spec[eq]·B[eq], where spec is the
                        // spectrum reconstructed from scores and loadings. Example: Mean 10, one
                        // factor with score 2, loadings [0.5, 1] and B [1, 2] give spec [1, 2] and
                        // Pre = 10 + 1 + 4 = 15.
                        myObject.Pre = aktiveplsmodel.Mean;
                        float[] spec = new float[aktiveplsmodel.Eqa_nw];
                        for (int eq = 0; eq < aktiveplsmodel.Eqa_nw; eq++)
                        {
                            for (int fa = 0; fa < currentFactor; fa++)
                            {
                                spec[eq] = spec[eq] + (float)(aktiveplsmodel.factors[fa].Scores[ns] * aktiveplsmodel.factors[fa].Loadings[eq]);
                            }
                            myObject.Pre = myObject.Pre + spec[eq] * aktiveplsmodel.factors[currentFactor - 1].B[eq];
                        }
                    }
                    // Diff and t are set only when the prediction differs from zero by more than
                    // 0.0001; otherwise they keep their initial values, and Cook's distance below
                    // uses that Diff.
                    if (Math.Abs(myObject.Pre - 0) > 0.0001) //ttest
                    {
                        myObject.Diff = myObject.Pre - myObject.Lab;
                        myObject.t = myObject.Diff / aktiveplsmodel.factors[currentFactor - 1].Sec;
                    }
                    double hv = 0;
                    for (int fa = 0; fa < currentFactor; fa++)
                    {
                        // T2 sums score²/PLSSS over the first currentFactor factors, as in the
                        // new-PLS grid.
                        hv = hv + scs[ns][fa] * scs[ns][fa] / aktiveplsmodel.factors[fa].PLSSS;
                    }

                    if ((defaults.ElementAt(0).DisplayOutlier % 4) >= 2)
                    {
                        double nearHv = 100000;
                        string nearName = "";
                        // i runs to aktiveplsmodel.Ns while scs has samples.Count rows, so Ns must
                        // not exceed the sample count.
                        for (int i = 0; i < aktiveplsmodel.Ns; i++)
                        {
                            double localnH = 0;
                            for (int fa = 0; fa < currentFactor; fa++)
                            {
                                localnH = localnH + (scs[ns][fa] - scs[i][fa]) * (scs[ns][fa] - scs[i][fa]) / aktiveplsmodel.factors[fa].PLSSS;
                            }
                            if (i != ns && localnH < nearHv)
                            {
                                nearHv = localnH;
                                nearName = aktiveplsmodel.samples.ElementAt(i).Name;
                            }
                        }
                        myObject.nHvalue = nearHv / currentFactor;
                        myObject.nName = nearName;
                    }
                    myObject.Position = ns + 1;
                    myObject.Hvalue = hv / currentFactor;
                    // The per-factor gH is written back into the model's own sample list, so other
                    // readers of that list see the value for the factor selected last.
                    aktiveplsmodel.samples.ElementAt(ns).Hvalue = myObject.Hvalue;
                    myObject.T2 = hv;
                    // Leverage and Cook's distance use the same formulas as the new-PLS grid, with
                    // the model-level Factor and Sec in the Cook's distance.
                    myObject.L = hv / (aktiveplsmodel.Ns - 1) + 1.0 / aktiveplsmodel.Ns;
                    myObject.CD = myObject.Diff * myObject.Diff / (aktiveplsmodel.Factor * aktiveplsmodel.Sec) * myObject.L / ((1 - myObject.L) * (1 - myObject.L));
                    samples.Add(myObject);
                }
                myPLSSampleList.AutoGenerateColumns = false;
                myPLSSampleList.ItemsSource = samples;

                // The T2 limit uses df1 = currentFactor and df2 = Ns − currentFactor, with the
                // same scaling k(N² − 1)/(N(N − k)) as above.
                FTest t = new FTest(0, currentFactor, (int)aktiveplsmodel.Ns - currentFactor);
                // Next, the dropdown sets CDlimit: index 0 gives 1, index 1 gives 0.5 and index 2
                // gives 4/Ns (Ns = 40 gives 0.1). Any other index keeps the previous CDlimit,
                // which the new-PLS grid also reads.
                T2limit = t.CriticalValue * (currentFactor * (aktiveplsmodel.Ns * aktiveplsmodel.Ns - 1)) / (aktiveplsmodel.Ns * (aktiveplsmodel.Ns - currentFactor));
                //change cooks distance limit via DropDown Menu
                if (myCooklimit.SelectedIndex == 0)
                    CDlimit = 1;
                else if (myCooklimit.SelectedIndex == 1)
                    CDlimit = 0.5;
                else if (myCooklimit.SelectedIndex == 2)
                    CDlimit = (float)4 / aktiveplsmodel.Ns;
                   
                Style tooltip5 = new Style(typeof(DataGridColumnHeader));
                tooltip5.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Hotelling's T2\r\n" +
                    "limit: " + Math.Round(T2limit, 2).ToString() + "\r\n" +
                    "F test: with df1: " + currentFactor.ToString() + " and df2 " + (aktiveplsmodel.Ns - currentFactor).ToString() + "\r\n" +
                    "for " + currentFactor.ToString() + " factors and " + aktiveplsmodel.Ns.ToString() + " observations"));

                // Only the T2 header tooltip is set here; the limit is not applied to a cell style
                // in this branch.
                myPLSSampleList.Columns[9].HeaderStyle = tooltip5;


                // These assignments fill the tspect class field before each paint call, while the
                // call itself receives only the sample collection.
                tspect = new float[samples.Count, 2];
                for (int i = 0; i < samples.Count; i++)
                {
                    tspect[i, 0] = (float)samples.ElementAt(i).Lab;
                    tspect[i, 1] = (float)samples.ElementAt(i).Pre;
                }
                PaintValOnCanvas(myPLSXyPlot, samples);
                // wait here is the class field, not a worker branch's local flag. These loops
                // block the calling thread only while that field is true.
                while (wait)
                    System.Threading.Thread.Sleep(300);
                tspect = new float[samples.Count, 2];
                for (int i = 0; i < samples.Count; i++)
                {
                    tspect[i, 0] = (float)samples.ElementAt(i).Lab;
                    tspect[i, 1] = (float)(samples.ElementAt(i).Pre - samples.ElementAt(i).Lab);
                }
                PaintValOnCanvas(myPLSXePlot, samples);
                while (wait)
                    System.Threading.Thread.Sleep(300);
                tspect = new float[samples.Count, 2];
                for (int i = 0; i < samples.Count; i++)
                {
                    tspect[i, 0] = (float)samples.ElementAt(i).L;
                    tspect[i, 1] = (float)(samples.ElementAt(i).Pre - samples.ElementAt(i).Lab);
                }
                // The leverage-against-residual plot is drawn only when bit 3 (8) of
                // DisplayOutlier is set.
                if ((defaults.ElementAt(0).DisplayOutlier % 16) >= 8)
                    PaintValOnCanvas(myPLSlePlot, samples);
                while (wait)
                    System.Threading.Thread.Sleep(300);
                tspect = new float[samples.Count, 2];
                for (int i = 0; i < samples.Count; i++)
                {
                    tspect[i, 0] = (float)samples.ElementAt(i).L;
                    tspect[i, 1] = (float)samples.ElementAt(i).Ex;
                }
                // The leverage-against-excess plot needs both bit 3 (8) and bit 4 (16). Example:
                // 24 draws it, 8 does not.
                if ((defaults.ElementAt(0).DisplayOutlier % 16) >= 8 && (defaults.ElementAt(0).DisplayOutlier % 32) >= 16)
                    PaintValOnCanvas(myPLSlXPlot, samples);
                while (wait)
                    System.Threading.Thread.Sleep(300);

                // The b-vector plot below mirrors the new-PLS grid, but for the model selected on
                // this tab, and draws on myBData.
                max = -100000;
                min = 100000;
                firstx = 1;
                lastx = aktiveplsmodel.Eqa_nw;
                if (aktiveplsmodel.Cvg > 1)
                {
                    tspect = new float[3, (int)lastx];
                    for (int i = 0; i < lastx; i++)
                        tspect[0, i] = (float)aktiveplsmodel.factors.ElementAt(currentFactor - 1).B[i];
                    // Mean and spread are accumulated only when the selected factor has more than
                    // one group vector. Otherwise rows 1 and 2 stay zero, and the band lines lie
                    // on zero.
                    if (aktiveplsmodel.factors.ElementAt(currentFactor - 1).bs.Count > 1)
                    {
                        for (int lv = 0; lv < aktiveplsmodel.Cvg; lv++)
                            for (int i = 0; i < lastx; i++)
                                tspect[1, i] = tspect[1, i] + (float)aktiveplsmodel.factors.ElementAt(currentFactor - 1).bs.ElementAt(lv).B[i];
                        for (int i = 0; i < lastx; i++)
                            tspect[1, i] = tspect[1, i] / aktiveplsmodel.Cvg;
                        for (int lv = 0; lv < aktiveplsmodel.Cvg; lv++)
                            for (int i = 0; i < lastx; i++)
                                tspect[2, i] = tspect[2, i] + (-1 * tspect[1, i] + (float)aktiveplsmodel.factors.ElementAt(currentFactor - 1).bs.ElementAt(lv).B[i]) * (-1 * tspect[1, i] + (float)aktiveplsmodel.factors.ElementAt(currentFactor - 1).bs.ElementAt(lv).B[i]);
                    }
                    // The spread is scaled as before: square root for three or more groups, square
                    // root divided by Cvg for two.
                    for (int i = 0; i < lastx; i++)
                        if (aktiveplsmodel.Cvg > 2)
                            tspect[2, i] = (float)Math.Sqrt(tspect[2, i]);
                        else
                            tspect[2, i] = (float)(Math.Sqrt(tspect[2, i]) / aktiveplsmodel.Cvg);
                    for (int i = 0; i < lastx; i++)
                    {
                        float val = tspect[2, i];
                        tspect[2, i] = tspect[1, i] - 1.96f * val;
                        tspect[1, i] = tspect[1, i] + 1.96f * val;
                    }
                    PaintOnCanvas(myBData, tspect, 3, (int)lastx, firstx, lastx);
                }
                else
                {
                    tspect = new float[1, (int)lastx];
                    for (int i = 0; i < lastx; i++)
                        tspect[0, i] = (float)aktiveplsmodel.factors.ElementAt(currentFactor - 1).B[i];
                    PaintOnCanvas(myBData, tspect, 1, (int)lastx, firstx, lastx);
                }
            }
            else if (TabControl_LOCALs.Visibility == Visibility.Visible)
            {
                // For LOCAL models the selected row picks a submodel, 1-based here and used as
                // currentFactor − 1.
                D2Kind = 0;
                LOCALModel localModel = myLOCALModelList.SelectedItem as LOCALModel;
                int currentFactor = myLOCALSubmodelList.SelectedIndex + 1;
                if (currentFactor < 1)
                    return;
                // Plots and table are refreshed only when the submodel has a sample list;
                // otherwise the previous display stays.
                if (localModel.submodels.ElementAt(currentFactor - 1).samples != null)
                {
                    // Both plots receive tspect as it stands; this branch does not refill it.
                    PaintValOnCanvas(myLOCALxyPlot, tspect, localModel.submodels.ElementAt(currentFactor - 1).samples);
                    PaintValOnCanvas(myLOCALxePlot, tspect, localModel.submodels.ElementAt(currentFactor - 1).samples);
                    myLOCALSampleList.AutoGenerateColumns = false;
                    myLOCALSampleList.ItemsSource = localModel.submodels.ElementAt(currentFactor - 1).samples;
                    // The gH and nH columns use styles built for those two columns and the shared
                    // GHlimit and NHlimit, which their tooltips show rounded to one decimal.
                    myLOCALSampleList.Columns[6].CellStyle = newCellStyleGH("Hvalue");
                    myLOCALSampleList.Columns[7].CellStyle = newCellStyleNH("nHvalue");
                    Style tooltip = new Style(typeof(DataGridColumnHeader));
                    tooltip.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + Math.Round(GHlimit, 1).ToString()));
                    myLOCALSampleList.Columns[6].HeaderStyle = tooltip;
                    Style tooltip2 = new Style(typeof(DataGridColumnHeader));
                    tooltip2.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + Math.Round(NHlimit, 1).ToString()));
                    myLOCALSampleList.Columns[7].HeaderStyle = tooltip2;
                }
            }
            else if (TabControl_SVMs.Visibility == Visibility.Visible)
            {
                D2Kind = 0;
                aktivesvmmodel = mySVMModelList.SelectedItem as SVMModel;
                // The SVM submodel index is zero-based, and −1 (no selection) returns.
                int currentFactor = mySVMSubmodelList.SelectedIndex;
                if (currentFactor < 0)
                    return;
                ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
                // SVM rows carry only name, lab value, predictions and residual; no score-based
                // outlier values are derived.
                for (int ns = 0; ns < aktivesvmmodel.submodels.ElementAt(currentFactor).samples.Count; ns++)
                {
                    PCASample myObject = new PCASample();
                    myObject.Name = aktivesvmmodel.submodels.ElementAt(currentFactor).samples.ElementAt(ns).Name;
                    myObject.Lab = aktivesvmmodel.submodels.ElementAt(currentFactor).samples.ElementAt(ns).Lab;
                    myObject.Pre = aktivesvmmodel.submodels.ElementAt(currentFactor).samples.ElementAt(ns).Pre;
                    myObject.CV_Pre = aktivesvmmodel.submodels.ElementAt(currentFactor).samples.ElementAt(ns).CV_Pre;
                    myObject.Diff = myObject.Pre - myObject.Lab;
                    myObject.Position = ns + 1;
                    samples.Add(myObject);
                }
                mySVMSampleList.AutoGenerateColumns = false;
                mySVMSampleList.ItemsSource = samples;
                
                // tspect is filled with lab against prediction and then with lab against residual
                // before the two paint calls. As on the PLS tab, the calls themselves receive only
                // the samples.
                tspect = new float[samples.Count, 2];
                for (int i = 0; i < samples.Count; i++)
                {
                    tspect[i, 0] = (float)samples.ElementAt(i).Lab;
                    tspect[i, 1] = (float)samples.ElementAt(i).Pre;
                }
                PaintValOnCanvas(mySVMxyPlot, samples);
                while (wait)
                    System.Threading.Thread.Sleep(300);
                tspect = new float[samples.Count, 2];
                for (int i = 0; i < samples.Count; i++)
                {
                    tspect[i, 0] = (float)samples.ElementAt(i).Lab;
                    tspect[i, 1] = (float)(samples.ElementAt(i).Pre - samples.ElementAt(i).Lab);
                }
                PaintValOnCanvas(mySVMxePlot, samples);
            }
            else if (TabControl_PCAs.Visibility == Visibility.Visible)
            {
                D2Kind = 0;
                // The PCA tab reads the shared aktivepcamodel field, which this branch does not
                // set, and uses a 1-based factor count that returns on no selection.
                int currentFactor = myPCAFactorList.SelectedIndex + 1;
                if (currentFactor < 1)
                    return;
                ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
                double[][] scs = new double[aktivepcamodel.samples.Count][];  // double[ns][factors]
                for (int ns = 0; ns < aktivepcamodel.samples.Count; ns++)
                {
                    scs[ns] = new double[aktivepcamodel.factors.Count];
                    for (int fa = 0; fa < aktivepcamodel.factors.Count; fa++)
                        scs[ns][fa] = aktivepcamodel.factors.ElementAt(fa).Scores.ElementAt(ns);
                }
                for (int ns = 0; ns < aktivepcamodel.samples.Count; ns++)
                {
                    PCASample myObject = new PCASample();
                    myObject.Name = aktivepcamodel.samples.ElementAt(ns).Name;
                    double hv = 0;
                    for (int fa = 0; fa < currentFactor; fa++)
                    {
                        // Squared scores are scaled by eigenvalues, as in the new-PCA grid.
                        hv = hv + scs[ns][fa] * scs[ns][fa] / aktivepcamodel.factors[fa].Eigenvalue;
                    }

                    // Bit 1 of DisplayOutlier again gates the neighbour search.
                    if ((defaults.ElementAt(0).DisplayOutlier % 4) >= 2)
                    {
                        double nearHv = 100000;
                        string nearName = "";
                        for (int i = 0; i < aktivepcamodel.Ns; i++)
                        {
                            double localnH = 0;
                            for (int fa = 0; fa < currentFactor; fa++)
                            {
                                localnH = localnH + (scs[ns][fa] - scs[i][fa]) * (scs[ns][fa] - scs[i][fa]) / aktivepcamodel.factors[fa].Eigenvalue;
                            }
                            if (i != ns && localnH < nearHv)
                            {
                                nearHv = localnH;
                                nearName = aktivepcamodel.samples.ElementAt(i).Name;
                            }
                        }
                        myObject.nHvalue = nearHv / currentFactor;
                        myObject.nName = nearName;
                    }
                    myObject.Position = ns + 1;
                    myObject.Hvalue = hv / currentFactor;
                    // As on the PLS tab, the per-factor gH is written back into the model's sample
                    // list.
                    aktivepcamodel.samples.ElementAt(ns).Hvalue = myObject.Hvalue;
                    // This branch sets T2 but computes no leverage or limits.
                    myObject.T2 = hv;
                    samples.Add(myObject);
                }
                myPCASampleList.AutoGenerateColumns = false;
                myPCASampleList.ItemsSource = samples;
            }
            else if (myValidationOutput.Visibility == Visibility.Visible)
            {
                // Only the first selected validation is shown. With nothing selected the method
                // returns early.
                Validation v = myValFactorList.SelectedItems.Count > 0 ? myValFactorList.SelectedItems[0] as Validation : null;
                if (v == null)
                    return;
                ObservableCollection<ValSample> samples = new ObservableCollection<ValSample>();
                // v.All gives the row count, and each per-sample array of the validation is
                // indexed in step with it.
                for (int i = 0; i < v.All; i++)
                {
                    ValSample myObject = new ValSample();
                    myObject.Position = i + 1;
                    myObject.Name = v.Names[i];
                    myObject.Lab = v.Lab[i];
                    myObject.NIRS = v.Pre[i];
                    // A lab value of 0.0001 or less counts as missing, so Diff and t keep their
                    // initial values for that row.
                    if (v.Lab[i] > 0.0001)
                        myObject.Diff = v.Pre[i] - v.Lab[i];
                    if (v.Lab[i] > 0.0001)
                        myObject.t = myObject.Diff / (float)v.SEP;
                    myObject.H = v.lH[i];
                    myObject.nH = v.lnH[i];
                    // H is T2 per factor, so multiplying by the factor count recovers T2. Example:
                    // H 1.5 with 4 factors gives 6.
                    myObject.T2 = myObject.H * v.Factors;
                    myObject.L = v.lL[i];
                    myObject.Ex = v.lEx[i];
                    myObject.Neighbor = v.Neighbor[i];
                    myObject.Annotation = v.Annotations[i];

                    samples.Add(myObject);
                }
                // The validation's own T2limit replaces the shared field, so the cell style and
                // tooltip below use it.
                T2limit = v.T2limit;
                myValListData.AutoGenerateColumns = false;
                // Columns 2 and 4 are made visible on each call.
                myValListData.Columns[2].Visibility = Visibility.Visible;
                myValListData.Columns[4].Visibility = Visibility.Visible;

                // gH and nH use the shared GHlimit and NHlimit, and T2 uses the validation's
                // limit.
                myValListData.Columns[6].CellStyle = newCellStyle("H", GHlimit);
                myValListData.Columns[7].CellStyle = newCellStyle("nH", NHlimit);
                myValListData.Columns[9].CellStyle = newCellStyle("T2", T2limit);

                Style tooltip = new Style(typeof(DataGridColumnHeader));
                tooltip.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "gH limit: " + Math.Round(GHlimit, 1).ToString()));
                myValListData.Columns[6].HeaderStyle = tooltip;
                Style tooltip1 = new Style(typeof(DataGridColumnHeader));
                tooltip1.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "nH limit: " + Math.Round(NHlimit, 1).ToString()));
                myValListData.Columns[7].HeaderStyle = tooltip1;
                //HotellingTControl
                Style tooltip2 = new Style(typeof(DataGridColumnHeader));
                tooltip2.Setters.Add(new Setter(ToolTipService.ToolTipProperty, "Hotelling's T2\r\n" +
                    "limit: " + Math.Round(T2limit, 2).ToString()));
                myValListData.Columns[9].HeaderStyle = tooltip2;
                myValListData.ItemsSource = samples;
                // The plot is drawn from the validation object itself, with the same 0.0001 value
                // used above as the lab cutoff.
                PaintValPlot(v, 0.0001f);
            }
        }
    }
}
