/*
 * Builds cross-validation folds from a list of samples and runs spectra through configurable
 * preprocessing. getCVGroups splits the samples into a held-out set (the fields ending in 2) and
 * the remaining set (the fields ending in 3) for fold k, choosing the split by lab value, year,
 * calendar day, interleaving or contiguous blocks. The pretreat overloads form a chain.
 * Double-array entries convert to float matrices. Segmented entries cut the columns into ranges
 * and pretreat each range alone before joining them. The matrix entry works out a column mean,
 * kept in the member mscmean, and hands each row to the per-spectrum entry, which applies a
 * scatter step, then a derivative step, then an optional multiplication by sc.P. meanCenter
 * subtracts column and lab means in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel.Design;
using Microsoft.Win32;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.MachineLearning;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Math;
using Accord.Math.Optimization.Losses;
using Accord.Neuro.ActivationFunctions;
using Accord.Statistics.Kernels;
using Accord;
using Alligator;
using MahApps.Metro.Controls;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using RDotNet;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using Microsoft.Scripting.Hosting;
using IronPython.Hosting;
using Microsoft.Scripting;
using OxyPlot.Annotations;
using Accord.Neuro.Networks;
using Accord.Neuro.Learning;
using Brushes = System.Windows.Media.Brushes;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using System.Runtime.InteropServices;
using static IronPython.Runtime.Profiler;
using System.Windows.Interop;
using HelixToolkit.Wpf;
using System.Runtime.CompilerServices;
using Microsoft.Win32.SafeHandles;
using Renci.SshNet;
using Accord.Math.Distances;
using AccordMath = Accord.Math;
using OxyPlot.Legends;
using System.Windows.Threading;
using ClosedXML.Excel;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Returns the fold-k split: samples in group k go to inputs2, outputs2 and pos2, and all
        /// others go to inputs3, outputs3 and pos3, with count2 and count3 giving their sizes. Each
        /// input row copies the first eqa_nw values of Inn, and each output row holds Out alone.
        /// Samples keep their list order inside both sets. For CVtype 6, 7 and 8 the groups
        /// argument is replaced by the number of distinct keys, and k must be below that number or
        /// ElementAt throws ArgumentOutOfRangeException.
        /// </summary>
        private CVGroups getCVGroups(List<CVSample> cvsamples, int CVtype, int eqa_nw, int groups, int k, int pos)
        {
            int count = cvsamples.Count;
            CVGroups cv = new CVGroups();

            // Both counts play two roles in every branch: first a tally that sizes the arrays,
            // then, after being reset to zero, the next free slot while filling; by the return
            // they hold the set sizes again.
            cv.count2 = 0;
            cv.count3 = 0;

            if (CVtype == 8)
            {
                // Distinct values of Lab[pos], cast to int, define the groups for this CVtype.
                HashSet<int> labGroups = new HashSet<int>();
                for (int i = 0; i < cvsamples.Count; i++)
                {
                    labGroups.Add((int)cvsamples[i].Lab[pos]);
                }
                groups = labGroups.Count;
                for (int i = 0; i < count; i++)
                {
                    // ElementAt(k) picks the k-th key in the set's enumeration order; the set is
                    // not changed between this pass and the fill pass, so both passes agree on
                    // which key is held out.
                    if ((int)cvsamples[i].Lab[pos] == labGroups.ElementAt(k)) cv.count2 += 1;
                    else cv.count3 += 1;
                }
                cv.inputs2 = new double[cv.count2][];
                cv.outputs2 = new double[cv.count2][];
                cv.inputs3 = new double[cv.count3][];
                cv.outputs3 = new double[cv.count3][];
                cv.pos2 = new int[cv.count2];
                cv.pos3 = new int[cv.count3];
                cv.count2 = 0;
                cv.count3 = 0;
                for (int i = 0; i < count; i++)
                {
                    if ((int)cvsamples[i].Lab[pos] == labGroups.ElementAt(k))
                    {
                        cv.inputs2[cv.count2] = new double[eqa_nw];
                        cv.outputs2[cv.count2] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs2[cv.count2][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs2[cv.count2][0] = cvsamples.ElementAt(i).Out;
                        // pos2 records the sample's own Position rather than the list index i, so
                        // held-out rows can be matched back to their samples.
                        cv.pos2[cv.count2] = cvsamples.ElementAt(i).Position;
                        cv.count2 += 1;
                    }
                    else
                    {
                        cv.inputs3[cv.count3] = new double[eqa_nw];
                        cv.outputs3[cv.count3] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs3[cv.count3][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs3[cv.count3][0] = cvsamples.ElementAt(i).Out;
                        cv.pos3[cv.count3] = cvsamples.ElementAt(i).Position;
                        cv.count3 += 1;
                    }
                }
            }
            else if (CVtype == 7)
            {
                // Samples are grouped by the calendar year of Date, so each fold holds out one
                // whole year.
                HashSet<int> time = new HashSet<int>();
                for (int i = 0; i < cvsamples.Count; i++)
                {
                    time.Add(cvsamples[i].Date.Year);
                }
                groups = time.Count;
                for (int i = 0; i < count; i++)
                {
                    if (cvsamples[i].Date.Year == time.ElementAt(k)) cv.count2 += 1;
                    else cv.count3 += 1;
                }
                cv.inputs2 = new double[cv.count2][];
                cv.outputs2 = new double[cv.count2][];
                cv.inputs3 = new double[cv.count3][];
                cv.outputs3 = new double[cv.count3][];
                cv.pos2 = new int[cv.count2];
                cv.pos3 = new int[cv.count3];
                cv.count2 = 0;
                cv.count3 = 0;
                for (int i = 0; i < count; i++)
                {
                    if (cvsamples[i].Date.Year == time.ElementAt(k))
                    {
                        cv.inputs2[cv.count2] = new double[eqa_nw];
                        cv.outputs2[cv.count2] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs2[cv.count2][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs2[cv.count2][0] = cvsamples.ElementAt(i).Out;
                        cv.pos2[cv.count2] = cvsamples.ElementAt(i).Position;
                        cv.count2 += 1;
                    }
                    else
                    {
                        cv.inputs3[cv.count3] = new double[eqa_nw];
                        cv.outputs3[cv.count3] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs3[cv.count3][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs3[cv.count3][0] = cvsamples.ElementAt(i).Out;
                        cv.pos3[cv.count3] = cvsamples.ElementAt(i).Position;
                        cv.count3 += 1;
                    }
                }
            }
            else if (CVtype == 6)
            {
                // Date.Date drops the time of day, so every sample taken on the same day shares a
                // group, and fold k holds out the k-th distinct day.
                HashSet<DateTime> time = new HashSet<DateTime>();
                for (int i = 0; i < cvsamples.Count; i++)
                {
                    time.Add(cvsamples[i].Date.Date);
                }
                groups = time.Count;
                for (int i = 0; i < count; i++)
                {
                    if (cvsamples[i].Date.Date == time.ElementAt(k)) cv.count2 += 1;
                    else cv.count3 += 1;
                }
                cv.inputs2 = new double[cv.count2][];
                cv.outputs2 = new double[cv.count2][];
                cv.inputs3 = new double[cv.count3][];
                cv.outputs3 = new double[cv.count3][];
                cv.pos2 = new int[cv.count2];
                cv.pos3 = new int[cv.count3];
                cv.count2 = 0;
                cv.count3 = 0;
                for (int i = 0; i < count; i++)
                {
                    if (cvsamples[i].Date.Date == time.ElementAt(k))
                    {
                        cv.inputs2[cv.count2] = new double[eqa_nw];
                        cv.outputs2[cv.count2] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs2[cv.count2][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs2[cv.count2][0] = cvsamples.ElementAt(i).Out;
                        cv.pos2[cv.count2] = cvsamples.ElementAt(i).Position;
                        cv.count2 += 1;
                    }
                    else
                    {
                        cv.inputs3[cv.count3] = new double[eqa_nw];
                        cv.outputs3[cv.count3] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs3[cv.count3][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs3[cv.count3][0] = cvsamples.ElementAt(i).Out;
                        cv.pos3[cv.count3] = cvsamples.ElementAt(i).Position;
                        cv.count3 += 1;
                    }
                }
            }
            else if (CVtype > 2)
            {
                // Interleaved split used for every CVtype above 2 other than 6, 7 and 8: sample i
                // joins the held-out set when i % groups == k. With 10 samples, groups 3 and k 1,
                // the held-out indices are 1, 4 and 7, so count2 is 3 and count3 is 7. A groups
                // value of zero throws DivideByZeroException.
                for (int i = 0; i < count; i++)
                {
                    if (i % groups == k) cv.count2 += 1;
                    else cv.count3 += 1;
                }
                cv.inputs2 = new double[cv.count2][];
                cv.outputs2 = new double[cv.count2][];
                cv.inputs3 = new double[cv.count3][];
                cv.outputs3 = new double[cv.count3][];
                cv.pos2 = new int[cv.count2];
                cv.pos3 = new int[cv.count3];
                cv.count2 = 0;
                cv.count3 = 0;
                for (int i = 0; i < count; i++)
                {
                    if (i % groups == k)
                    {
                        cv.inputs2[cv.count2] = new double[eqa_nw];
                        cv.outputs2[cv.count2] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs2[cv.count2][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs2[cv.count2][0] = cvsamples.ElementAt(i).Out;
                        cv.pos2[cv.count2] = cvsamples.ElementAt(i).Position;
                        cv.count2 += 1;
                    }
                    else
                    {
                        cv.inputs3[cv.count3] = new double[eqa_nw];
                        cv.outputs3[cv.count3] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs3[cv.count3][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs3[cv.count3][0] = cvsamples.ElementAt(i).Out;
                        cv.pos3[cv.count3] = cvsamples.ElementAt(i).Position;
                        cv.count3 += 1;
                    }
                }
            }
            else
            {
                // Contiguous blocks for CVtype 2 or below: each fold takes count / groups samples,
                // and the last fold also takes the count % groups leftovers. With 10 samples and
                // groups 3, folds 0 and 1 get indices 0-2 and 3-5, and fold 2 gets 4 samples. A
                // groups value of zero throws DivideByZeroException.
                cv.count2 = count / groups;
                if (k == groups - 1) //将最后不能除尽的部分放入最后半个子集
                {
                    cv.count2 = cv.count2 + count % groups;
                }
                cv.count3 = count - cv.count2;
                cv.inputs2 = new double[cv.count2][];
                cv.outputs2 = new double[cv.count2][];
                cv.inputs3 = new double[cv.count3][];
                cv.outputs3 = new double[cv.count3][];
                cv.pos2 = new int[cv.count2];
                cv.pos3 = new int[cv.count3];
                cv.count2 = 0;
                cv.count3 = 0;
                for (int i = 0; i < count; i++)
                {
                    // inputs2's length is the fold size m, so this test selects indices k*m
                    // through (k+1)*m-1. For the last fold m already includes the leftovers, so
                    // the window starts late and only catches the tail; with 10 samples and groups
                    // 3, m is 4 and this test takes only indices 8 and 9.
                    if (i > k * cv.inputs2.GetLength(0) - 1 && i < (k + 1) * cv.inputs2.GetLength(0))
                    {
                        cv.inputs2[cv.count2] = new double[eqa_nw];
                        cv.outputs2[cv.count2] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs2[cv.count2][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.pos2[cv.count2] = cvsamples.ElementAt(i).Position;
                        cv.outputs2[cv.count2][0] = cvsamples.ElementAt(i).Out;
                        cv.count2 += 1;
                    }
                    else if (k == groups - 1 && i > count - cv.inputs2.GetLength(0) - 1)
                    {
                        // This branch fills the rest of the last fold. With m = 4 and count 10 it
                        // accepts every i above 5 not taken above, adding indices 6 and 7, so fold
                        // 2 holds 6 through 9 and exactly fills its enlarged array.
                        cv.inputs2[cv.count2] = new double[eqa_nw];
                        cv.outputs2[cv.count2] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs2[cv.count2][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.pos2[cv.count2] = cvsamples.ElementAt(i).Position;
                        cv.outputs2[cv.count2][0] = cvsamples.ElementAt(i).Out;
                        cv.count2 += 1;
                    }
                    else
                    {
                        // Samples outside the held-out range go to the training side, keeping
                        // their list order.
                        cv.inputs3[cv.count3] = new double[eqa_nw];
                        cv.outputs3[cv.count3] = new double[1];
                        for (int j = 0; j < eqa_nw; j++)
                        {
                            cv.inputs3[cv.count3][j] = cvsamples.ElementAt(i).Inn[j];
                        }
                        cv.outputs3[cv.count3][0] = cvsamples.ElementAt(i).Out;
                        cv.pos3[cv.count3] = cvsamples.ElementAt(i).Position;
                        cv.count3 += 1;
                    }
                }
            }

            return cv;
        }

        /// <summary>
        /// Pretreats one spectrum whose first dc points and remaining nw - dc points are corrected
        /// as two separate spectra. Each half gets the matching slice of mmscmean and emscvector.
        /// Each half is run with signal 0, so the sc.P multiplication is applied only after the
        /// halves are joined. A dc of 0 runs the whole spectrum as a single range. Example: nw 150
        /// and dc 100 give points 0-99 and 100-149 as the two ranges.
        /// </summary>
        private float[] pretreat(float[] spectin, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mmscmean, float[] emscvector, int dc)
        {
            if (dc == 0)
            {
                return pretreat(spectin, nw, scatt, der, der0, der1, der2, der3, signal, mmscmean, emscvector);
            }
            else
            {
                // mmscmeanp gathers the slices of the caller's mean that the two segments are
                // corrected with, so writing it back into the caller's array below leaves that
                // array as it was.
                float[] spp = new float[nw], mmscmeanp = new float[nw];
                float[] mmscmeani = null, emscvectori = null;
                // Slices are made only when the caller passes the vector; otherwise each half
                // receives null for it.
                if (mmscmean != null)
                {
                    mmscmeani = new float[dc];
                    for (int i = 0; i < dc; i++)
                    {
                        mmscmeani[i] = mmscmean[i];
                    }
                }
                if (emscvector != null)
                {
                    emscvectori = new float[dc];
                    for (int i = 0; i < dc; i++)
                    {
                        emscvectori[i] = emscvector[i];
                    }
                }
                float[] spi = new float[dc];
                for (int i = 0; i < dc; i++)
                {
                    spi[i] = spectin[i];
                }
                float[] spp1 = pretreat(spi, dc, scatt, der, der0, der1, der2, der3, 0, mmscmeani, emscvectori);

                if (mmscmeani != null)
                {
                    for (int i = 0; i < dc; i++)
                    {
                        mmscmeanp[i] = mmscmeani[i];
                    }
                }
                if (mmscmean != null)
                {
                    // The second slice starts at offset dc, so element i of the slice is element i
                    // + dc of the full vector.
                    mmscmeani = new float[nw - dc];
                    for (int i = 0; i < nw - dc; i++)
                    {
                        mmscmeani[i] = mmscmean[i + dc];
                    }
                }
                if (emscvector != null)
                {
                    emscvectori = new float[nw - dc];
                    for (int i = 0; i < nw - dc; i++)
                    {
                        emscvectori[i] = emscvector[i + dc];
                    }
                }
                spi = new float[nw - dc];
                for (int i = dc; i < nw; i++)
                {
                    spi[i - dc] = spectin[i];
                }
                float[] spp2 = pretreat(spi, nw - dc, scatt, der, der0, der1, der2, der3, 0, mmscmeani, emscvectori);

                if (mmscmeani != null)
                {
                    for (int i = 0; i < nw - dc; i++)
                    {
                        mmscmeanp[i + dc] = mmscmeani[i];
                    }
                }
                // Join: the first half fills points 0 to dc-1 and the second fills dc to nw-1.
                for (int i = 0; i < dc; i++) spp[i] = spp1[i];
                for (int i = 0; i < nw - dc; i++) spp[i + dc] = spp2[i];
                // sc.P is as wide as the whole spectrum, so it applies to the joined result.
                if (signal == 1) spp = Accord.Math.Matrix.Dot(spp, sc.P);
                // Written back only when the caller passed a mean; with null, mmscmeanp is
                // dropped.
                if (mmscmean != null)
                {
                    for (int i = 0; i < nw; i++)
                    {
                        mmscmean[i] = mmscmeanp[i];
                    }
                }
                return spp;
            }
        }

        /// <summary>
        /// Pretreats a single spectrum of nw points in three fixed steps: a scatter correction
        /// picked by scatt, a derivative step picked by der, then, when signal is 1, a
        /// multiplication by sc.P. The input is first copied into spt, so spectin itself is never
        /// handed to nmdl. mscmean is read only by scatter codes 4, 5, 8 and 9, and emscvector only
        /// by 5 and 8. A scatt value with no branch, such as 0, leaves the spectrum unchanged.
        /// </summary>
        private float[] pretreat(float[] spectin, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mscmean, float[] emscvector)
        {
            float[] spt = new float[nw];
            float[] spt1 = new float[nw];
            float[] spt2 = new float[nw];
            for (int i = 0; i < nw; i++)
            {
                spt[i] = spectin[i];
            }
            if (scatt == 0) //none
            {

            }
            else if (scatt == 1) //snv-D
            {
                // Code 1 chains two calls: the snv output becomes the input of detrend.
                spt1 = nmdl.snv(spt, nw);
                spt = nmdl.detrend(spt1, nw);
            }
            else if (scatt == 2) //snv
            {
                spt1 = nmdl.snv(spt, nw);
                spt = spt1;
            }
            else if (scatt == 3) //De-trend
            {
                spt1 = nmdl.detrend(spt, nw);
                spt = spt1;
            }
            else if (scatt == 4) //MSC
            {
                spt1 = nmdl.msc(spt, mscmean, nw);
                spt = spt1;
            }
            else if (scatt == 5) //EMSC
            {
                spt1 = nmdl.emsc(spt, mscmean, emscvector, nw);
                spt = spt1;
            }
            else if (scatt == 6) //CR
            {
                spt1 = nmdl.cr(spt, nw);
                spt = spt1;
            }
            else if (scatt == 7) //norm
            {
                spt1 = nmdl.normalize(spt, nw);
                spt = spt1;
            }
            else if (scatt == 8) //autoscale
            {
                spt1 = nmdl.autoscale(spt, mscmean, emscvector, nw);
                spt = spt1;
            }
            else if (scatt == 9) //vsn
            {
                spt1 = nmdl.vsn(spt, mscmean, nw);
                spt = spt1;
            }
            else if (scatt == 102) //snv orig
            {
                spt1 = nmdl.snvorig(spt, nw);
                spt = spt1;
            }


            // The derivative step reads spt, the output of the scatter step, and writes spt1,
            // which is what gets returned. A der of 0 still goes through ISIableit, with the fixed
            // arguments 0, 0, 1, 1 in place of der0 to der3, and NRableit takes only der0 to der2.
            if (der == 0)
            {
                spt1 = nmdl.ISIableit(spt, 0, 0, 1, 1, nw);
            }
            else if (der == 1)
            {
                spt1 = nmdl.ISIableit(spt, der0, der1, der2, der3, nw);
            }
            else if (der == 2)
            {
                spt1 = nmdl.NRableit(spt, der0, der1, der2, nw);
            }
            else if (der == 3)
            {
                spt1 = nmdl.SG(spt, der0, der1, der2, der3, nw);
            }

            if (signal == 1)
            {
                // Accord's Dot of a vector with a matrix returns one value per matrix column, so
                // the returned length follows the column count of sc.P.
                spt1 = Accord.Math.Matrix.Dot(spt1, sc.P);
            }
            return spt1;
        }
        /// <summary>
        /// Double-array front end of the matrix overload that takes a list of range widths. Rows
        /// are narrowed to float, pretreated, and widened back into new double rows, so results
        /// carry float precision and this method only reads spectin. Each row must hold at least nw
        /// values.
        /// </summary>
        private double[][] pretreat(double[][] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mmscmean, float[] emscvector, int[] dc)
        {
            float[,] inn = new float[ns, nw];
            double[][] nn2 = new double[ns][];
            for (int i = 0; i < ns; i++)
            {
                nn2[i] = new double[nw];
                for (int j = 0; j < nw; j++)
                {
                    inn[i, j] = (float)spectin[i][j];
                }
            }
            inn = pretreat(inn, ns, nw, scatt, der, der0, der1, der2, der3, signal, mmscmean, emscvector, dc);
            for (int i = 0; i < ns; i++)
            {
                for (int j = 0; j < nw; j++)
                {
                    nn2[i][j] = inn[i, j];
                }
            }
            return nn2;
        }
        /// <summary>
        /// Pretreats ns spectra whose columns are cut into consecutive ranges with widths taken
        /// from dc. A null or empty dc treats all nw columns as one range: a missing mmscmean is
        /// replaced by the column mean over all ns rows, that mean is stored in the member mscmean,
        /// and the matrix goes to the per-row overload. Otherwise each range is pretreated as its
        /// own matrix with signal 0, the results are placed at the range's offset, and sc.P is
        /// applied to the joined matrix when signal is 1.
        /// </summary>
        private float[,] pretreat(float[,] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mmscmean, float[] emscvector, int[] dc)
        {
            if (dc == null || dc.Length == 0)
            {
                if (mmscmean == null)
                {
                    mmscmean = new float[nw];
                    for (int i = 0; i < nw; i++)
                    {
                        for (int j = 0; j < ns; j++)
                        {
                            // Column i is summed over all rows and then divided by ns; with ns of
                            // 0 the division gives NaN.
                            mmscmean[i] = mmscmean[i] + spectin[j, i];
                        }
                        mmscmean[i] = mmscmean[i] / ns;
                    }
                    mscmean = mmscmean;
                }
                else mscmean = mmscmean;
                return pretreat(spectin, ns, nw, scatt, der, der0, der1, der2, der3, signal, mscmean, emscvector);
            }
            else
            {
                int pos = 0;
                float[,] spp = new float[ns, nw];
                float[] mmscmeanp = new float[nw];
                float[] mmscmeani = null, emscvectori = null;
                for (int k = 0; k < dc.Length; k++)
                {
                    // pos is the running start column. With dc = {100, 50}, range 0 covers columns
                    // 0-99, and range 1 starts at 100 and covers 100-149. Widths summing past nw
                    // throw IndexOutOfRangeException, and columns past a smaller sum stay zero in
                    // spp.
                    if (k > 0) pos += dc[k - 1];
                    if (mmscmean != null)
                    {
                        mmscmeani = new float[dc[k]];
                        for (int i = pos; i < pos + dc[k]; i++)
                        {
                            mmscmeani[i - pos] = mmscmean[i];
                        }
                    }
                    if (emscvector != null)
                    {
                        emscvectori = new float[dc[k]];
                        for (int i = pos; i < pos + dc[k]; i++)
                        {
                            emscvectori[i - pos] = emscvector[i];
                        }
                    }
                    float[,] spi = new float[ns, dc[k]];
                    for (int i = pos; i < pos + dc[k]; i++)
                    {
                        for (int j = 0; j < ns; j++)
                        {
                            spi[j, i - pos] = spectin[j, i];
                        }
                    }
                    // The per-range call sets the member mscmean to the range's mean: either the
                    // given slice, or one computed from the range's own rows when no mean was
                    // given. The lines below read it back from there before the next range
                    // replaces it.
                    float[,] spp1 = pretreat(spi, ns, dc[k], scatt, der, der0, der1, der2, der3, 0, mmscmeani, emscvectori);

                    for (int i = 0; i < dc[k]; i++)
                    {
                        for (int j = 0; j < ns; j++)
                        {
                            spp[j, pos + i] = spp1[j, i];
                        }
                    }
                    for (int i = 0; i < dc[k]; i++)
                    {
                        // mmscmeanp collects the range means side by side, building a full-width
                        // mean.
                        mmscmeanp[pos + i] = mscmean[i];
                    }
                    if (mmscmeani == null) mscmean = null;
                }
                // mmscmeani stays null exactly when no mean was passed in; in that case the member
                // is left holding the full-width mean assembled from the ranges' own means.
                if (mmscmeani == null) mscmean = mmscmeanp;
                if (signal == 1) spp = Accord.Math.Matrix.Dot(spp, sc.P);
                return spp;
            }
        }
        /// <summary>
        /// Double-array front end of the two-range matrix overload; the conversion to float and
        /// back works as in the list-of-widths front end.
        /// </summary>
        private double[][] pretreat(double[][] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mmscmean, float[] emscvector, int dc)
        {
            float[,] inn = new float[ns, nw];
            double[][] nn2 = new double[ns][];
            for (int i = 0; i < ns; i++)
            {
                nn2[i] = new double[nw];
                for (int j = 0; j < nw; j++)
                {
                    inn[i, j] = (float)spectin[i][j];
                }
            }
            inn = pretreat(inn, ns, nw, scatt, der, der0, der1, der2, der3, signal, mmscmean, emscvector, dc);
            for (int i = 0; i < ns; i++)
            {
                for (int j = 0; j < nw; j++)
                {
                    nn2[i][j] = inn[i, j];
                }
            }
            return nn2;
        }
        /// <summary>
        /// Matrix counterpart of the two-range per-spectrum overload. Columns 0 to dc-1 and dc to
        /// nw-1 are pretreated as separate matrices with signal 0 and joined, and sc.P is applied
        /// afterwards when signal is 1. A dc of 0 takes the single-range path, filling in a missing
        /// mean from all ns rows and storing it in the member mscmean.
        /// </summary>
        private float[,] pretreat(float[,] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mmscmean, float[] emscvector, int dc)
        {
            if (dc == 0)
            {
                if (mmscmean == null)
                {
                    mmscmean = new float[nw];
                    for (int i = 0; i < nw; i++)
                    {
                        for (int j = 0; j < ns; j++)
                        {
                            mmscmean[i] = mmscmean[i] + spectin[j, i];
                        }
                        mmscmean[i] = mmscmean[i] / ns;
                    }
                    mscmean = mmscmean;
                }
                else mscmean = mmscmean;
                return pretreat(spectin, ns, nw, scatt, der, der0, der1, der2, der3, signal, mscmean, emscvector);
            }
            else
            {
                float[,] spp = new float[ns, nw];
                float[] mmscmeanp = new float[nw];
                float[] mmscmeani = null, emscvectori = null;
                if (mmscmean != null)
                {
                    mmscmeani = new float[dc];
                    for (int i = 0; i < dc; i++)
                    {
                        mmscmeani[i] = mmscmean[i];
                    }
                }
                if (emscvector != null)
                {
                    emscvectori = new float[dc];
                    for (int i = 0; i < dc; i++)
                    {
                        emscvectori[i] = emscvector[i];
                    }
                }
                float[,] spi = new float[ns, dc];
                for (int i = 0; i < dc; i++)
                {
                    for (int j = 0; j < ns; j++)
                    {
                        spi[j, i] = spectin[j, i];
                    }
                }
                float[,] spp1 = pretreat(spi, ns, dc, scatt, der, der0, der1, der2, der3, 0, mmscmeani, emscvectori);

                // Each per-range call leaves that range's mean in the member mscmean, so it must
                // be read back right after the call, before the second call replaces it.
                for (int i = 0; i < dc; i++)
                {
                    mmscmeanp[i] = mscmean[i];
                }
                if (mmscmean != null)
                {
                    mmscmeani = new float[nw - dc];
                    for (int i = 0; i < nw - dc; i++)
                    {
                        mmscmeani[i] = mmscmean[i + dc];
                    }
                }
                if (emscvector != null)
                {
                    emscvectori = new float[nw - dc];
                    for (int i = 0; i < nw - dc; i++)
                    {
                        emscvectori[i] = emscvector[i + dc];
                    }
                }
                spi = new float[ns, nw - dc];
                for (int i = dc; i < nw; i++)
                {
                    for (int j = 0; j < ns; j++)
                    {
                        spi[j, i - dc] = spectin[j, i];
                    }
                }
                float[,] spp2 = pretreat(spi, ns, nw - dc, scatt, der, der0, der1, der2, der3, 0, mmscmeani, emscvectori);

                // The second range's mean lands at offset dc in the full-width mean.
                for (int i = 0; i < nw - dc; i++)
                {
                    mmscmeanp[i + dc] = mscmean[i];
                }
                for (int i = 0; i < dc; i++)
                {
                    for (int j = 0; j < ns; j++)
                    {
                        spp[j, i] = spp1[j, i];
                    }
                }
                for (int i = 0; i < nw - dc; i++)
                {
                    for (int j = 0; j < ns; j++)
                    {
                        spp[j, i + dc] = spp2[j, i];
                    }
                }
                // When the caller gave no mean, the member is left with the full-width mean built
                // from both ranges' own means.
                if (mmscmeani == null) mscmean = mmscmeanp;
                if (signal == 1) spp = Accord.Math.Matrix.Dot(spp, sc.P);
                return spp;
            }
        }
        /// <summary>
        /// Double-array front end of the unsegmented matrix overload, with the same float narrowing
        /// and widening.
        /// </summary>
        private double[][] pretreat(double[][] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mmscmean, float[] emscvector)
        {
            float[,] inn = new float[ns, nw];
            double[][] nn2 = new double[ns][];
            for (int i = 0; i < ns; i++)
            {
                nn2[i] = new double[nw];
                for (int j = 0; j < nw; j++)
                {
                    inn[i, j] = (float)spectin[i][j];
                }
            }
            inn = pretreat(inn, ns, nw, scatt, der, der0, der1, der2, der3, signal, mmscmean, emscvector);
            for (int i = 0; i < ns; i++)
            {
                for (int j = 0; j < nw; j++)
                {
                    nn2[i][j] = inn[i, j];
                }
            }
            return nn2;
        }

        /// <summary>
        /// Pretreats ns spectra one row at a time through the per-spectrum overload. All rows share
        /// one mean: the caller's mmscmean or, when it is null, the column mean of these ns rows.
        /// Either way the mean is stored in the member mscmean, which the segmented overloads read
        /// back after calling here. Example: rows [1, 2] and [3, 6] give the mean [2, 4].
        /// </summary>
        private float[,] pretreat(float[,] spectin, int ns, int nw, int scatt, int der, int der0, int der1, int der2, int der3, int signal, float[] mmscmean, float[] emscvector)
        {
            float[] spt = new float[nw], spt1 = new float[nw];
            if (mmscmean == null)
            {
                mmscmean = new float[nw];
                for (int i = 0; i < nw; i++)
                {
                    for (int j = 0; j < ns; j++)
                    {
                        mmscmean[i] = mmscmean[i] + spectin[j, i];
                    }
                    mmscmean[i] = mmscmean[i] / ns;
                }
                mscmean = mmscmean;
            }
            else mscmean = mmscmean;
            float[,] spp = new float[ns, nw];
            for (int i = 0; i < ns; i++)
            {
                for (int j = 0; j < nw; j++)
                {
                    // spt is refilled for each row; the per-spectrum overload only copies from it,
                    // and each result is a new array copied into spp straight away.
                    spt[j] = spectin[i, j];
                }
                spt1 = pretreat(spt, nw, scatt, der, der0, der1, der2, der3, signal, mscmean, emscvector);
                for (int j = 0; j < nw; j++)
                {
                    spp[i, j] = spt1[j];
                }
            }
            return spp;
        }

        private List<CVSample> getNoneNullRef(float[,] spect, Spectra spc, PredictionNew nmdl, int eqa_nw, int rf, int constituent)
        {
            return new List<CVSample>();
        }

        /// <summary>
        /// Centers inputs3 and outputs3 in place and returns a CVGroups that points at the same
        /// arrays, together with the means used. A null spec_mean3 makes it compute column means
        /// over the rows and, if outputs3 is given, the mean output. Otherwise the given spec_mean3
        /// and lab_mean3 are subtracted as they are, so means taken from one set can center
        /// another. Example: rows [1, 3] and [3, 5] give the mean [2, 4] and become [-1, -1] and
        /// [1, 1].
        /// </summary>
        private CVGroups meanCenter(double[][] inputs3, double[][] outputs3, double []spec_mean3, double lab_mean3, int eqa_nw)
        {
            CVGroups cv = new CVGroups();
            if (spec_mean3 == null)
            {
                spec_mean3 = new double[eqa_nw];
                // With outputs3 null, lab_mean3 stays 0 here and no output is changed.
                lab_mean3 = 0;
                for (int i = 0; i < inputs3.GetLength(0); i++)
                {
                    for (int j = 0; j < eqa_nw; j++)
                    {
                        spec_mean3[j] = spec_mean3[j] + inputs3[i][j];
                    }
                    if (outputs3 != null) lab_mean3 += outputs3[i][0];
                }
                for (int i = 0; i < eqa_nw; i++)
                {
                    spec_mean3[i] = spec_mean3[i] / inputs3.GetLength(0);
                }
                // With no rows and no mean given, the divisions yield NaN means, and the centering
                // loop below does nothing.
                if (outputs3 != null) lab_mean3 /= inputs3.GetLength(0);
            }
            for (int i = 0; i < inputs3.GetLength(0); i++)
            {
                for (int j = 0; j < eqa_nw; j++)
                {
                    inputs3[i][j] = inputs3[i][j] - spec_mean3[j];
                }
                if (outputs3 != null) outputs3[i][0] = outputs3[i][0] - lab_mean3;
            }
            cv.inputs3 = inputs3;
            cv.outputs3 = outputs3;
            cv.spec_mean3 = spec_mean3;
            cv.lab_mean3 = lab_mean3;
            return cv;
        }
    }
}
