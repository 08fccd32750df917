/*
 * Builds the prediction result grids for the active model set from prediction arrays already held
 * in fields. It first lists the model names by type and, when the set has calc models, packs each
 * sample's predictions into calcerg and passes them to nmdl.calculateCalc. It then makes one
 * PCASample row per sample. For each main model and each PCA model it reruns a nearest-neighbour
 * search among samples over the gH or nH limit, lowers nH where a closer flagged sample exists,
 * and greedily groups flagged samples around heads. Next it writes one string row per sample into
 * myPredictionData, laid out in fixed per-type blocks that the column bindings must match, and
 * adds an averaged grid when sample names repeat. Finally it hides outlier columns according to
 * DefaultsDisplayOutlier bits and fills the 2D and 3D combo boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Kernels;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics;
using Accord.Math;
using Accord.Math.Decompositions;
using Accord.Math.Optimization.Losses;
using Accord.Statistics.Analysis;
using Accord.Math.Comparers;
using MahApps.Metro.Controls.Dialogs;
using HelixToolkit.Wpf;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.IntegralTransforms;
using RDotNet;

using System.Diagnostics.Eventing.Reader;
using Microsoft.Win32;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting;
using IronPython;
using IronPython.Hosting;
using System.Data.SQLite;
using System.Timers;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace GarteTix
{
    /// <summary>
    /// Logica di interazione per MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        

        /// <summary>
        /// All input comes from fields: aktivemodelset, spc, the nmdl result objects, l_H, l_nH,
        /// l_nName, calcerg, the limits and defaults. The method appends columns to both grids and
        /// also writes lowered nH values and neighbour names back into nmdl, l_nH and l_nName. The
        /// arrays must therefore hold results for every model of the set and for spc.ns samples
        /// before it is called.
        /// </summary>
        private void OnPredictionModelsetsShowResults()
        {
            var models = aktivemodelset.models;
            var localmodels = aktivemodelset.localmodels;
            var mlrmodels = aktivemodelset.mlrmodels;
            var svmmodels = aktivemodelset.svmmodels;
            var annmodels = aktivemodelset.annmodels;
            var calcmodels = aktivemodelset.calcmodels;
            var pcamodels = aktivemodelset.pcamodels;
            var damodels = aktivemodelset.damodels;
            // A set without an ANN collection would leave annmodels null. Replacing it with an
            // empty collection makes every annmodels.Count below 0, so the ANN block takes no
            // width and the later offsets still line up.
            if (annmodels == null) annmodels = new ObservableCollection<ANNModel>(); //needed for older models

            // l_cons gathers names for calculateCalc in group order: main, local, MLR, SVM, ANN,
            // DA, then calc. l_consgroup gathers only main and PCA model names and becomes the
            // item list of the 2D and 3D combo boxes at the end.
            List<String> l_cons = new List<String>();
            List<String> l_consgroup = new List<String>();
            // Console timing trace only; it has no effect on the results.
            System.Console.Out.WriteLine("b  " + DateTime.Now.ToLongTimeString());

            // Main model names go into both lists. This puts them first in l_consgroup, so combo
            // box indices 0 to models.Count-1 are main models.
            for (int j = 0; j < models.Count; j++)
            {
                l_cons.Add(models.ElementAt(j).Name);
                l_consgroup.Add(models.ElementAt(j).Name);
            }
            for (int j = 0; j < localmodels.Count; j++)
            {
                l_cons.Add(localmodels.ElementAt(j).Name);
            }
            for (int j = 0; j < mlrmodels.Count; j++)
            {
                l_cons.Add(mlrmodels.ElementAt(j).Name);
            }
            for (int j = 0; j < svmmodels.Count; j++)
            {
                l_cons.Add(svmmodels.ElementAt(j).Name);
            }
            for (int j = 0; j < annmodels.Count; j++)
            {
                l_cons.Add(annmodels.ElementAt(j).Name);
            }
            for (int j = 0; j < damodels.Count; j++)
            {
                l_cons.Add(damodels.ElementAt(j).Name);
            }

            // PCA names go only into l_consgroup, after the main models. For example, 2 main and 1
            // PCA model give the combo items [M1, M2, P1].
            for (int j = 0; j < pcamodels.Count; j++)
            {
                l_consgroup.Add(pcamodels.ElementAt(j).Name);
            }

            // Calc values are prepared only when calc models exist. Each calcerg row holds the
            // predictions at group offsets, followed by room for the calc slots. For example, with
            // 2 main, 1 local, 1 MLR, 0 SVM, 0 ANN and 1 calc, the row has length 5: main at 0–1,
            // local at 2, MLR at 3, calc at 4.
            if (calcmodels.Count > 0)
            {
                // Count handed to calculateCalc together with the name and description lists. It
                // is the sum of the main, local, MLR, SVM and calc model counts.
                int ncons = models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + calcmodels.Count;

                List<String> l_annotations = new List<String>();
                // Calc names are appended after all other l_cons entries. Their descriptions go
                // into l_annotations in the same order, so index j in l_annotations matches the
                // j-th calc name.
                for (int j = 0; j < calcmodels.Count; j++)
                {
                    l_cons.Add(calcmodels.ElementAt(j).Name);
                    l_annotations.Add(calcmodels.ElementAt(j).Description);
                }
                // calcerg is indexed by sample, so it must already have at least spc.ns rows. Each
                // row is replaced by a fresh float array, so no earlier values carry over.
                for (int i = 0; i < spc.ns; i++)
                {
                    calcerg[i] = new float[models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count];
                    for (int j = 0; j < models.Count; j++)
                    {
                        // The selected factor is the last factor whose Selected flag is set, or 0
                        // when none is set. For example, Selected flags [false, true, true] give
                        // index 2.
                        int selectedFactor = 0;
                        for (int k = 0; k < models.ElementAt(j).factors.Count; k++)
                        {
                            if (models.ElementAt(j).factors.ElementAt(k).Selected) selectedFactor = k;
                        }

                        // nmdl.l_erg is read as [sample][model][factor]. Main models contribute
                        // the prediction at the selected factor.
                        calcerg[i][j] = nmdl.l_erg[i][j][selectedFactor];
                    }
                    for (int j = 0; j < localmodels.Count; j++)
                    {
                        // Local, SVM and ANN results store a single prediction at index 0. MLR
                        // results are indexed by Factor-1, because Factor counts from 1: Factor 3
                        // reads index 2.
                        calcerg[i][j + models.Count] = nmdl3.l_erg[i][j][0];
                    }
                    for (int j = 0; j < mlrmodels.Count; j++)
                    {
                        calcerg[i][j + models.Count + localmodels.Count] = nmdl2.l_erg[i][j][mlrmodels[j].Factor - 1];
                    }
                    for (int j = 0; j < svmmodels.Count; j++)
                    {
                        calcerg[i][j + models.Count + localmodels.Count + mlrmodels.Count] = nmdl4.l_erg[i][j][0];
                    }
                    for (int j = 0; j < annmodels.Count; j++)
                    {
                        calcerg[i][j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count] = nmdl6.l_erg[i][j][0];
                    }
                }
                // Called once after every sample row is filled. The calc columns shown later read
                // calcerg at the slots after the ANN block, and this method never writes those
                // slots, so whatever is there comes from this call.
                nmdl.calculateCalc(l_cons, l_annotations, spc.ns, ncons, calcerg);
            }

            //Now build list with predictions
            ObservableCollection<PCASample[]> l_predsample = new ObservableCollection<PCASample[]>();
            // l_tempsamples keeps the first-pass rows, holding each sample's raw H, nH and
            // neighbour per model. The neighbour search below reads these rows as its input.
            List<PCASample[]> l_tempsamples = new List<PCASample[]>();

            for (int i = 0; i < spc.ns; i++)
            {
                // The row width covers every group except calc, in the order main, local, MLR,
                // SVM, ANN, PCA, DA. Only main, local and PCA cells get values. The others receive
                // empty objects so that later indexing never meets a null cell.
                PCASample[] sampleRow = new PCASample[models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count + damodels.Count];
                for (int j = 0; j < models.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                    // Position is 1-based, matching the Pos. column written into the grid rows.
                    sampleRow[j].Position = i + 1;
                    sampleRow[j].Name = spc.l_samplename[i];
                    // Main-model cells read H, nH and neighbour at nmdl.factor[j]-1. This index
                    // comes from the 1-based nmdl.factor, not from the Selected flags used for the
                    // grid values.
                    sampleRow[j].Hvalue = nmdl.l_H[i][j][nmdl.factor[j] - 1];
                    sampleRow[j].nHvalue = nmdl.l_nH[i][j][nmdl.factor[j] - 1];
                    sampleRow[j].nName = nmdl.l_Neighbor[i][j][nmdl.factor[j] - 1];
                }
                for (int j = models.Count; j < models.Count + localmodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                    sampleRow[j].Position = i + 1;
                    sampleRow[j].Name = spc.l_samplename[i];
                    // j - models.Count turns the row column back into a local model index. For
                    // example, with 2 main models, column 2 reads local model 0.
                    sampleRow[j].Hvalue = nmdl3.l_H[i][j - models.Count][0];
                    sampleRow[j].nHvalue = nmdl3.l_nH[i][j - models.Count][0];
                }
                // MLR, SVM and ANN cells carry no H or neighbour data, so they are left as empty
                // placeholders.
                for (int j = models.Count + localmodels.Count; j < models.Count + localmodels.Count + mlrmodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                for (int j = models.Count + localmodels.Count + mlrmodels.Count; j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                for (int j = models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count; j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                for (int j = models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count;
                    j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();

                    sampleRow[j].Position = i + 1;
                    sampleRow[j].Name = spc.l_samplename[i];
                    // PCA values come from l_H, l_nH and l_nName indexed [sample][pcaModel].
                    // Subtracting the earlier group sizes gives the PCA index. For example, with 2
                    // main and 1 local model and no MLR, SVM or ANN models, column 3 reads PCA
                    // model 0.
                    sampleRow[j].Hvalue = l_H[i][j - models.Count - localmodels.Count - mlrmodels.Count - svmmodels.Count - annmodels.Count];
                    sampleRow[j].nHvalue = l_nH[i][j - models.Count - localmodels.Count - mlrmodels.Count - svmmodels.Count - annmodels.Count];
                    sampleRow[j].nName = l_nName[i][j - models.Count - localmodels.Count - mlrmodels.Count - svmmodels.Count - annmodels.Count];
                }
                for (int j = models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count;
                    j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count + damodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                l_predsample.Add(sampleRow);
            }
            // ToList copies only the array references. The PCASample objects in l_tempsamples are
            // therefore the same ones the neighbour passes modify and then place into the new
            // rows.
            l_tempsamples = l_predsample.ToList();

            // A fresh set of rows receives the processed samples. Main and PCA columns are
            // overwritten after each model's neighbour pass; all other cells stay newly created
            // objects.
            l_predsample = new ObservableCollection<PCASample[]>();
            for (int i = 0; i < spc.ns; i++)
            {
                PCASample[] sampleRow = new PCASample[models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count + damodels.Count];
                for (int j = 0; j < models.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                for (int j = models.Count; j < models.Count + localmodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                for (int j = models.Count + localmodels.Count; j < models.Count + localmodels.Count + mlrmodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                for (int j = models.Count + localmodels.Count + mlrmodels.Count; j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                // A single loop covers both the ANN range and the PCA range of the row.
                for (int j = models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count; j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                for (int j = models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count;
                    j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + pcamodels.Count + damodels.Count; j++)
                {
                    sampleRow[j] = new PCASample();
                }
                l_predsample.Add(sampleRow);
            }

            // One pass per main model i. It builds a distance matrix among flagged samples, lowers
            // nH to the nearest flagged neighbour, groups close flagged samples, and stores the
            // resulting samples in column i.
            for (int i = 0; i < models.Count; i++)
            {
                System.Console.Out.WriteLine("c " + (i + 1) + " " + DateTime.Now.ToLongTimeString());
                       // newPCASamples is a field that is rebuilt for each model. Index j of this
                       // list must equal sample index j, because the grouping loop and the copy
                       // back both rely on that match.
                       newPCASamples = new ObservableCollection<PCASample>(); //clean up some garbage

                // Row j of l_dM is full length only when sample j is flagged; otherwise it stays
                // empty. Every later read checks Select first, and the && short-circuit keeps
                // empty rows from being indexed.
                List<List<double>> l_dM = new List<List<double>>();
                List<int> closeCounts = new List<int>();

                for (int j = 0; j < l_tempsamples.Count; j++)
                {
                    List<double> distanceRow = new List<double>();
                    // sample is the same object held in l_tempsamples, so the changes made to
                    // Select, nHvalue and nName below are visible there as well.
                    PCASample sample = l_tempsamples.ElementAt(j)[i]; //schnelle Probe, dann aussortieren
                    // min starts at 100000 and minname at an empty string. If every other sample
                    // is skipped, they stay that way, and nH is then lowered only when it exceeds
                    // 100000 divided by the model's Factor.
                    double min = (double)100000;
                    string minname = "";
                    int closeCount = 0;
                    sample.Select = false;
                    // Only samples over the nH or gH limit take part in the neighbour search. The
                    // rest keep Select false and an empty distance row, so closeCounts[j] stays 0 and the
                    // clustering step below never picks them.
                    if (sample.nHvalue > NHlimit || sample.Hvalue > GHlimit)
                    {
                        for (int k = 0; k < l_tempsamples.Count; k++)
                        {
                            // The diagonal gets 0 so that the row stays aligned with sample index
                            // k. Self-distance is not counted as close because of the continue.
                            if (j == k)
                            {
                                distanceRow.Add((double)0);
                                continue;
                            }
                            // Samples under both limits get a 0 placeholder and add nothing to
                            // closeCount. Because they never get Select set, the Select checks in
                            // the grouping loop keep these zeros from counting as close.
                            if (l_tempsamples.ElementAt(k)[i].nHvalue < NHlimit && l_tempsamples.ElementAt(k)[i].Hvalue < GHlimit) //skip already selected ones
                            {
                                distanceRow.Add((double)0);
                                continue;
                            }

                            double value = (double)0;
                            // value sums the squared differences of the first nmdl.factor[i]
                            // scores, each weighted by nmdl.r[i][m]. For example, scores (1,2) and
                            // (0,4) with weights (0.5,0.25) give 1·0.5 + 4·0.25 = 1.5.
                            for (int m = 0; m < nmdl.factor[i]; m++)
                            {
                                value += (nmdl.l_scores[j][i][m] - nmdl.l_scores[k][i][m]) * (nmdl.l_scores[j][i][m] - nmdl.l_scores[k][i][m]) * (double)nmdl.r[i][m];
                            }

                            // min and minname track the raw value and name of the nearest flagged
                            // sample. These feed the nH update after the k loop.
                            if (k != j && value < min)
                            {
                                min = value;
                                minname = l_tempsamples.ElementAt(k)[i].Name;
                            }

                            // Distances are stored divided by the model's Factor, on the same
                            // scale that NHlimit is compared against. For example, a value of 1.5
                            // with Factor 3 is stored as 0.5, and counts as close when NHlimit is
                            // above 0.5.
                            distanceRow.Add(value / models.ElementAt(i).Factor);
                            if (value / models.ElementAt(i).Factor < NHlimit) closeCount++;
                        }
                        // When the nearest flagged sample gives a smaller nH than the stored one,
                        // nH is lowered. The new value and that sample's name, marked " (*)", are
                        // written back into nmdl at the factor index. The main grid later reads
                        // these arrays at the selected-factor index.
                        if (sample.nHvalue > min / models.ElementAt(i).Factor)
                        {
                            sample.nHvalue = min / models.ElementAt(i).Factor;
                            nmdl.l_nH[j][i][nmdl.factor[i] - 1] = (float)sample.nHvalue;
                            nmdl.l_Neighbor[j][i][nmdl.factor[i] - 1] = minname + " (*)";
                        }
                        // Select = true makes the sample a candidate for the grouping below. Only
                        // samples over a limit reach this line.
                        sample.Select = true;
                    }
                    newPCASamples.Add(sample);
                    l_dM.Add(distanceRow);
                    // closeCounts[j] counts how many other flagged samples lie within NHlimit of j. The
                    // loop below uses this count to build groups, starting from the sample with
                    // the most close neighbours.
                    closeCounts.Add(closeCount);
                }
                // nrClose and the printed maximum are diagnostics only. closeCounts.Max() here and
                // below needs at least one sample, because Max on an empty list throws.
                int nrClose = 0;
                for (int j = 0; j < closeCounts.Count; j++) if (closeCounts[j] > 0) nrClose++;
                System.Console.Out.WriteLine("1  max " + closeCounts.Max() + " count " + nrClose + " " + DateTime.Now.ToLongTimeString());

                // jselect holds the current group head. headChosen tells the next iteration of the
                // for loop to recount closeCounts.
                int jselect = -1;
                int lmax;
                bool headChosen = false;

                // Greedy grouping: pick a flagged sample with the largest neighbour count,
                // unselect every selected sample within NHlimit of it and point their nName at it,
                // then recount. It stops when no selected sample has a close selected neighbour.
                // Each pass sets at least one closeCounts entry to 0 and rows to 10000, so the loop ends.
                lmax = closeCounts.Max();
                while (lmax > 0)
                {
                    System.Console.Out.Write("\nmax " + lmax + " - ");
                    for (int j = 0; j < l_tempsamples.Count; j++)
                    {

                        // The head is the first index, in sample order, whose count equals the
                        // current maximum and that is still selected. For example, counts
                        // [0,3,3,1] make sample 1 the head. Max() is evaluated again for every j.
                        if (closeCounts[j] == closeCounts.Max() && newPCASamples.ElementAt(j).Select)
                        {
                            System.Console.Out.Write((j + 1) + ": ");
                            jselect = j;
                            for (int k = 0; k < newPCASamples.Count; k++)
                            {
                                // Members are other selected samples within NHlimit of the head.
                                // Each member loses Select, points its nName at the head, gets t
                                // reset to 0 and closeCounts 0, and has its row filled with 10000
                                // so it can no longer count as close.
                                if (j != k && l_dM[jselect].ElementAt(k) < NHlimit && newPCASamples.ElementAt(k).Select)
                                {
                                    System.Console.Out.Write((k + 1) + " ");
                                    newPCASamples.ElementAt(k).Select = false;
                                    newPCASamples.ElementAt(k).nName = newPCASamples.ElementAt(j).Name + " (*)";
                                    newPCASamples.ElementAt(k).t = (double)0;
                                    closeCounts[k] = 0;
                                    for (int l = 0; l < newPCASamples.Count; l++) l_dM[k][l] = (double)10000;
                                }
                            }
                            // The head's row is filled with 10000, its nName becomes "none", and
                            // its nH is read back from nmdl.l_nH. That value may be the lowered
                            // one written above. The head keeps Select true, which later shows as
                            // the X annotation.
                            for (int l = 0; l < newPCASamples.Count; l++) l_dM[j][l] = (double)10000;
                            newPCASamples.ElementAt(j).nName = "none";
                            newPCASamples.ElementAt(j).nHvalue = nmdl.l_nH[j][i][nmdl.factor[i] - 1];
                            closeCounts[jselect] = 0;
                            headChosen = true;
                            break;
                        }
                        // Reached on the iteration after a head was chosen. The break in the head
                        // branch leaves the for loop first, so this recount runs only when the
                        // loop continues to a later j. Otherwise the while test reuses closeCounts with
                        // the head and its members set to 0.
                        if (headChosen)
                        {
                            {
                                // The recount considers only pairs of samples that are both still
                                // selected and within NHlimit. Heads and members already handled
                                // have rows of 10000, so they add nothing.
                                System.Console.Out.Write(" break ");
                                closeCounts = new List<int>();
                                for (int k = 0; k < newPCASamples.Count; k++)
                                {
                                    int closeCount = 0;
                                    for (int l = 0; l < newPCASamples.Count; l++)
                                    {
                                        if (l != k && newPCASamples.ElementAt(k).Select && newPCASamples.ElementAt(l).Select && l_dM[k].ElementAt(l) < NHlimit) closeCount++;
                                    }
                                    closeCounts.Add(closeCount);
                                }
                                lmax = closeCounts.Max();
                                jselect = -1;
                                headChosen = false;
                                break;
                            }
                            
                        }
                    }
                    // lmax is recomputed after every pass. The while loop ends once no selected
                    // sample has a close selected neighbour.
                    lmax = closeCounts.Max();
                }
                System.Console.Out.WriteLine("\n2  " + DateTime.Now.ToLongTimeString());
                // The processed samples fill column i of the new rows. The X annotation in the
                // grid reads Select from these rows.
                for (int j = 0; j < l_tempsamples.Count; j++)
                {
                    l_predsample.ElementAt(j)[i] = newPCASamples.ElementAt(j);
                }
                System.Console.Out.WriteLine("3  " + DateTime.Now.ToLongTimeString());


            }//i
            // PCA models get the same search and grouping, with these differences: the column
            // offset starts after the ANN block; distances use nmdl54 scores; and results are
            // written back to l_nH and l_nName instead of nmdl.
            for (int i = 0; i < pcamodels.Count; i++)
            {
                System.Console.Out.WriteLine("c " + (i + 1) + " " + DateTime.Now.ToLongTimeString());

                newPCASamples = new ObservableCollection<PCASample>(); //clean up some garbage

                List<List<double>> l_dM = new List<List<double>>();
                List<int> closeCounts = new List<int>();

                for (int j = 0; j < l_tempsamples.Count; j++)
                {
                    List<double> distanceRow = new List<double>();
                    // i plus the sizes of the main, local, MLR, SVM and ANN groups gives PCA model
                    // i's column in the sample rows.
                    PCASample sample = l_tempsamples.ElementAt(j)[i + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count];
                    double min = (double)100000;
                    string minname = "";
                    int closeCount = 0;
                    sample.Select = false;
                    if (sample.nHvalue > NHlimit || sample.Hvalue > GHlimit)
                    {
                        for (int k = 0; k < l_tempsamples.Count; k++)
                        {
                            if (j == k)
                            {
                                distanceRow.Add((double)0);
                                continue;
                            }
                            if (l_tempsamples.ElementAt(k)[i + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count].nHvalue < NHlimit && l_tempsamples.ElementAt(k)[i + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count].Hvalue < GHlimit) //skip already selected ones
                            {
                                distanceRow.Add((double)0);
                                continue;
                            }

                            double value = (double)0;
                            // Each squared score difference is divided by that factor's
                            // Eigenvalue, summed over pcamodels[i].Factor components. For example,
                            // differences (2,1) with eigenvalues (4,0.5) give 4/4 + 1/0.5 = 3;
                            // with Factor 2 the stored distance is 1.5.
                            for (int m = 0; m < pcamodels.ElementAt(i).Factor; m++)
                            {
                                value += (nmdl54.l_scores[j][i][m] - nmdl54.l_scores[k][i][m]) * (nmdl54.l_scores[j][i][m] - nmdl54.l_scores[k][i][m]) /
                                    pcamodels.ElementAt(i).factors.ElementAt(m).Eigenvalue;
                            }

                            if (k != j && value < min)
                            {
                                min = value;
                                minname = l_tempsamples.ElementAt(k)[i + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count].Name;
                            }
                            distanceRow.Add(value / pcamodels.ElementAt(i).Factor);
                            if (value / pcamodels.ElementAt(i).Factor < NHlimit) closeCount++;
                        }
                        if (sample.nHvalue > min / pcamodels.ElementAt(i).Factor)
                        {
                            sample.nHvalue = min / pcamodels.ElementAt(i).Factor;
                            // Unlike the main-model pass, this sets the sample's nName directly as
                            // well as storing it in l_nName. The PCA grid cells read l_nName.
                            sample.nName = minname + " (*)";
                            l_nH[j][i] = (float)sample.nHvalue;
                            l_nName[j][i] = sample.nName;
                        }
                        sample.Select = true;
                    }
                    newPCASamples.Add(sample);
                    l_dM.Add(distanceRow);
                    closeCounts.Add(closeCount);
                }
                System.Console.Out.WriteLine("1 " + DateTime.Now.ToLongTimeString());
                // The grouping state resets for each PCA model. The loop below follows the same
                // head selection and recount rules as the main-model pass.
                int jselect = -1;
                int lmax;
                bool headChosen = false;

                lmax = closeCounts.Max();
                while (lmax > 0)
                {
                    for (int j = 0; j < l_tempsamples.Count; j++)
                    {

                        // The first selected sample, in sample order, with the maximum close count
                        // becomes the head.
                        if (closeCounts[j] == closeCounts.Max() && newPCASamples.ElementAt(j).Select)
                        {
                            jselect = j;
                            for (int k = 0; k < newPCASamples.Count; k++)
                            {
                                if (j != k && l_dM[jselect].ElementAt(k) < NHlimit && newPCASamples.ElementAt(k).Select)
                                {
                                    newPCASamples.ElementAt(k).Select = false;
                                    newPCASamples.ElementAt(k).nName = newPCASamples.ElementAt(j).Name + " (*)";
                                    newPCASamples.ElementAt(k).t = (double)0;
                                    closeCounts[k] = 0;
                                    for (int l = 0; l < newPCASamples.Count; l++) l_dM[k][l] = (double)10000;
                                }
                            }
                            for (int l = 0; l < newPCASamples.Count; l++) l_dM[j][l] = (double)10000;
                            newPCASamples.ElementAt(j).nName = "none";
                            // The head's nH is read back from l_nH. That array already holds any
                            // lowered value written during the search for this model.
                            newPCASamples.ElementAt(j).nHvalue = l_nH[j][i];

                            closeCounts[jselect] = 0;
                            headChosen = true;
                            break;
                        }
                        // Runs on the iteration after a head was picked. It recounts the close
                        // pairs among the samples that are still selected, then leaves the for
                        // loop.
                        if (headChosen)
                        {
                            closeCounts = new List<int>();
                            for (int k = 0; k < newPCASamples.Count; k++)
                            {
                                int closeCount = 0;
                                for (int l = 0; l < newPCASamples.Count; l++)
                                {
                                    if (l != k && newPCASamples.ElementAt(k).Select && newPCASamples.ElementAt(l).Select && l_dM[k].ElementAt(l) < NHlimit) closeCount++;
                                }
                                closeCounts.Add(closeCount);
                            }
                            lmax = closeCounts.Max();
                            jselect = -1;
                            headChosen = false;
                            break;
                        }
                    }
                    // lmax is taken again so that the while loop stops once no selected pair lies
                    // within NHlimit.
                    lmax = closeCounts.Max();
                }
                System.Console.Out.WriteLine("2 " + DateTime.Now.ToLongTimeString());
                for (int j = 0; j < l_tempsamples.Count; j++)
                {
                    // The processed PCA samples go into the PCA block of the new rows. The grid's
                    // X annotation for PCA models reads from this block.
                    l_predsample.ElementAt(j)[i + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count] = newPCASamples.ElementAt(j);
                }
                System.Console.Out.WriteLine("3 " + DateTime.Now.ToLongTimeString());
            }

            //Preparation complete

            //Data grid first screen
            myPredictionData.Columns.Add(AddDataGridTextColumn("Pos.", 40, true, "[0]", -1));
            // Every column binds to an index of the string[] row built below. The binding numbers
            // here and the line[] indices must stay in step whenever a block changes width.
            myPredictionData.Columns.Add(AddDataGridTextColumn("Sample", 100, true, "[1]", -1));
            myPredictionData.Sorting += OnSortDG;

            // Each main model takes 5 cells: value, gH, nH, neighbour and annotations, at i*5+2
            // through i*5+6. For example, model i=1 binds [7] to [11].
            for (int i = 0; i < models.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\n" + models.ElementAt(i).Unit, 60, true,
                    "[" + (i * 5 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                myPredictionData.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\ngH", 59, true,
                    "[" + (i * 5 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                myPredictionData.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\nnH", 59, true,
                    "[" + (i * 5 + 4).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Neighbor", 99, true,
                    "[" + (i * 5 + 5).ToString() + "]", -1));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                    "[" + (i * 5 + 6).ToString() + "]", -1));
            }
            // Local models use the same 5-cell layout, starting after the 5*models.Count main
            // cells.
            for (int i = 0; i < localmodels.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn(localmodels.ElementAt(i).Name + "\r\n" + localmodels.ElementAt(i).Unit, 60, true,
                    "[" + (models.Count * 5 + i * 5 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                myPredictionData.Columns.Add(AddDataGridTextColumn(localmodels.ElementAt(i).Name + "\r\ngH", 59, true,
                    "[" + (models.Count * 5 + i * 5 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                myPredictionData.Columns.Add(AddDataGridTextColumn(localmodels.ElementAt(i).Name + "\r\nnH", 59, true,
                    "[" + (models.Count * 5 + i * 5 + 4).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Closest sample", 99, true,
                    "[" + (models.Count * 5 + i * 5 + 5).ToString() + "]", -1));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                    "[" + (models.Count * 5 + i * 5 + 6).ToString() + "]", -1));
            }
            // MLR models take 2 cells each, a value and annotations. For example, with 2 main and
            // 1 local model, MLR 0 binds [17] and [18].
            for (int i = 0; i < mlrmodels.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn(mlrmodels.ElementAt(i).Name + "\r\n" + mlrmodels.ElementAt(i).Unit, 60, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 2 + i * 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 3 + i * 2).ToString() + "]", -1));
            }
            // SVM cells follow the MLR block, 2 per model.
            for (int i = 0; i < svmmodels.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn(svmmodels.ElementAt(i).Name + "\r\n" + svmmodels.ElementAt(i).Unit, 60, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + mlrmodels.Count * 2 + 2 + i * 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + mlrmodels.Count * 2 + 3 + i * 2).ToString() + "]", -1));
            }
            // ANN cells follow the SVM block, 2 per model.
            for (int i = 0; i < annmodels.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn(annmodels.ElementAt(i).Name + "\r\n" + annmodels.ElementAt(i).Unit, 60, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + mlrmodels.Count * 2 + svmmodels.Count * 2 + 2 + i * 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + mlrmodels.Count * 2 + svmmodels.Count * 2 + 3 + i * 2).ToString() + "]", -1));
            }
            // Each calc model takes a single value cell with no annotation column.
            for (int i = 0; i < calcmodels.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn(calcmodels.ElementAt(i).Name + "\r\n" + calcmodels.ElementAt(i).Unit, 60, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 2 + mlrmodels.Count * 2 + svmmodels.Count * 2 + annmodels.Count * 2 + i).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
            }
            // Each PCA model takes 4 cells: gH, nH, neighbour and annotations, placed after the
            // calc block.
            for (int i = 0; i < pcamodels.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn("gH\r\n" + pcamodels.ElementAt(i).Name, 59, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 2 + i * 4 + mlrmodels.Count * 2 + svmmodels.Count * 2 + annmodels.Count * 2 + calcmodels.Count).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                myPredictionData.Columns.Add(AddDataGridTextColumn("nH\r\n" + pcamodels.ElementAt(i).Name, 59, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 3 + i * 4 + mlrmodels.Count * 2 + svmmodels.Count * 2 + annmodels.Count * 2 + calcmodels.Count).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Neighbor", 99, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 4 + i * 4 + mlrmodels.Count * 2 + svmmodels.Count * 2 + annmodels.Count * 2 + calcmodels.Count).ToString() + "]", -1));
                myPredictionData.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 5 + i * 4 + mlrmodels.Count * 2 + svmmodels.Count * 2 + annmodels.Count * 2 + calcmodels.Count).ToString() + "]", -1));
            }
            // Each DA model takes one group cell at the very end of the row.
            for (int i = 0; i < damodels.Count; i++)
            {
                myPredictionData.Columns.Add(AddDataGridTextColumn("Group\r\n" + damodels.ElementAt(i).Name, 59, true,
                    "[" + (models.Count * 5 + localmodels.Count * 5 + 2 + i + mlrmodels.Count * 2 + svmmodels.Count * 2 + annmodels.Count * 2 + calcmodels.Count + pcamodels.Count * 4).ToString() + "]", -1));
            }

            var items = new List<object>();
            for (int i = 0; i < spc.ns; i++)
            {
                // The row length is the sum of all block widths plus the Pos. and Sample cells. It
                // must match the highest column binding index plus one.
                string[] line = new string[5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count + 4 * pcamodels.Count + damodels.Count + 2];
                line[0] = (i + 1).ToString() ?? "";
                line[1] = spc.l_samplename[i];
                for (int j = 0; j < models.Count; j++)
                {
                    // The factor is chosen by the same last-Selected rule used in the calc block,
                    // so the grid shows the value, gH and nH for the selected factor.
                    int selectedFactor = 0;
                    for (int k = 0; k < models.ElementAt(j).factors.Count; k++)
                    {
                        if (models.ElementAt(j).factors.ElementAt(k).Selected) selectedFactor = k;
                    }
                    line[j * 5 + 2] = Math.Round((double)nmdl.l_erg[i][j][selectedFactor], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                    line[j * 5 + 3] = Math.Round((double)nmdl.l_H[i][j][selectedFactor], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                    line[j * 5 + 4] = Math.Round((double)nmdl.l_nH[i][j][selectedFactor], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                    line[j * 5 + 5] = nmdl.l_Neighbor[i][j][selectedFactor] ?? "";
                    line[j * 5 + 6] = "";
                    // Annotation letters are added in this order: E when the value lies outside
                    // Min..Max, G when gH exceeds GHlimit, N when nH exceeds NHlimit, X when the
                    // grouped sample is still selected, and F when the series filter rejects the
                    // spectrum. For example, a value of 12 with Max 10 and a high gH gives "EG".
                    if ((double)nmdl.l_erg[i][j][selectedFactor] > models.ElementAt(j).Max) line[j * 5 + 6] += "E";
                    else if ((double)nmdl.l_erg[i][j][selectedFactor] < models.ElementAt(j).Min) line[j * 5 + 6] += "E";
                    if (nmdl.l_H[i][j][selectedFactor] > GHlimit) line[j * 5 + 6] += "G";
                    if (nmdl.l_nH[i][j][selectedFactor] > NHlimit) line[j * 5 + 6] += "N";
                    // This reads the sample that the grouping left in column j, so only group
                    // heads and flagged samples without close neighbours get X.
                    if (l_predsample[i][j].Select)
                        line[j * 5 + 6] += "X";
                    // The filter check runs only when flag_filter_series is set. It tests
                    // preserie.samples[i].Spect against selectedfilter, and repeats for each model
                    // on the sample.
                    if (flag_filter_series && !ApplyFilter(preserie.samples[i].Spect, selectedfilter)) line[j * 5 + 6] += "F";
                    // An annotation cell with no letters is set to a single space.
                    if (line[j * 5 + 6] == "") line[j * 5 + 6] = " ";
                }
                for (int j = 0; j < localmodels.Count; j++)
                {
                    // Local cells are filled only when a result exists for this sample and model.
                    // Otherwise all five cells stay null and show empty.
                    if (nmdl3.l_erg[i] != null && nmdl3.l_erg[i][j] != null && nmdl3.l_erg[i][j][0] != null)
                    {
                        line[j * 5 + 2 + 5 * models.Count] = Math.Round((double)nmdl3.l_erg[i][j][0], defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                        line[j * 5 + 3 + 5 * models.Count] = Math.Round((double)nmdl3.l_H[i][j][0], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                        line[j * 5 + 4 + 5 * models.Count] = Math.Round((double)nmdl3.l_nH[i][j][0], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                        // The neighbour name is copied as is, so a null name stays null in the
                        // row.
                        line[j * 5 + 5 + 5 * models.Count] = nmdl3.l_Neighbor[i][j][0];
                        line[j * 5 + 6 + 5 * models.Count] = "";
                        if ((double)nmdl3.l_erg[i][j][0] > localmodels.ElementAt(j).Max) line[j * 5 + 6 + 5 * models.Count] += "E";
                        else if ((double)nmdl3.l_erg[i][j][0] < localmodels.ElementAt(j).Min) line[j * 5 + 6 + 5 * models.Count] += "E";
                        if (nmdl3.l_H[i][j][0] > GHlimit) line[j * 5 + 6 + 5 * models.Count] += "G";
                        if (nmdl3.l_nH[i][j][0] > NHlimit) line[j * 5 + 6 + 5 * models.Count] += "N";
                        if (flag_filter_series && !ApplyFilter(preserie.samples[i].Spect, selectedfilter)) line[j * 5 + 6 + 5 * models.Count] += "F";
                        if (line[j * 5 + 6 + 5 * models.Count] == "") line[j * 5 + 6 + 5 * models.Count] = " ";
                    }
                }
                for (int j = 0; j < mlrmodels.Count; j++)
                {
                    // The MLR value is read at Factor-1, the same index used when filling calcerg.
                    // MLR columns check only range and the filter.
                    line[j * 2 + 2 + 5 * models.Count + 5 * localmodels.Count] = Math.Round((double)nmdl2.l_erg[i][j][mlrmodels.ElementAt(j).Factor - 1], defaults.ElementAt(0).DecimalsResults)
                        .ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                    line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count] = "";
                    if ((double)nmdl2.l_erg[i][j][mlrmodels.ElementAt(j).Factor - 1] > mlrmodels.ElementAt(j).Max) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count] += "E";
                    else if ((double)nmdl2.l_erg[i][j][mlrmodels.ElementAt(j).Factor - 1] < mlrmodels.ElementAt(j).Min) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count] += "E";
                    if (flag_filter_series && !ApplyFilter(preserie.samples[i].Spect, selectedfilter)) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count] += "F";
                    if (line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count] == "") line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count] = " ";
                }
                for (int j = 0; j < svmmodels.Count; j++)
                {
                    // SVM cells use the single stored prediction at index 0, with range and filter
                    // checks only.
                    line[j * 2 + 2 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count] = Math.Round((double)nmdl4.l_erg[i][j][0], defaults.ElementAt(0).DecimalsResults)
                        .ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                    line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count] = "";
                    if ((double)nmdl4.l_erg[i][j][0] > svmmodels.ElementAt(j).Max) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count] += "E";
                    else if ((double)nmdl4.l_erg[i][j][0] < svmmodels.ElementAt(j).Min) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count] += "E";
                    if (flag_filter_series && !ApplyFilter(preserie.samples[i].Spect, selectedfilter)) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count] += "F";
                    if (line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count] == "") line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count] = " ";
                }
                for (int j = 0; j < annmodels.Count; j++)
                {
                    // ANN cells follow the same pattern, with offsets past the SVM block.
                    line[j * 2 + 2 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count]
                        = Math.Round((double)nmdl6.l_erg[i][j][0], defaults.ElementAt(0).DecimalsResults)
                        .ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                    line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count] = "";
                    if ((double)nmdl6.l_erg[i][j][0] > annmodels.ElementAt(j).Max) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count] += "E";
                    else if ((double)nmdl6.l_erg[i][j][0] < annmodels.ElementAt(j).Min) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count] += "E";
                    if (flag_filter_series && !ApplyFilter(preserie.samples[i].Spect, selectedfilter)) line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count] += "F";
                    if (line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count] == "") line[j * 2 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count] = " ";
                }
                for (int j = 0; j < calcmodels.Count; j++)
                {
                    // Calc values are read from calcerg at the slots after the ANN block, as left
                    // by calculateCalc.
                    line[j + 2 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count]
                        = Math.Round((double)calcerg[i][j + models.Count + mlrmodels.Count + svmmodels.Count + localmodels.Count + annmodels.Count], defaults.ElementAt(0).DecimalsResults)
                        .ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                }
                for (int j = 0; j < pcamodels.Count; j++)
                {
                    // PCA cells come from l_H, l_nH and l_nName, which include any nH lowered
                    // during the PCA neighbour pass.
                    line[j * 4 + 2 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] = Math.Round((double)l_H[i][j], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                    line[j * 4 + 3 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] = Math.Round((double)l_nH[i][j], defaults.ElementAt(0).DecimalsOutlier).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                    line[j * 4 + 4 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] = l_nName[i][j] ?? "";
                    line[j * 4 + 5 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] = "";
                    if (l_H[i][j] > GHlimit) line[j * 4 + 5 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] += "G";
                    if (l_nH[i][j] > NHlimit) line[j * 4 + 5 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] += "N";
                    // X depends on the PCA sample left selected by the grouping, found at its
                    // offset in the sample rows.
                    if (l_predsample[i][j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count].Select)
                        line[j * 4 + 5 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] += "X";
                    if (flag_filter_series && !ApplyFilter(preserie.samples[i].Spect, selectedfilter)) line[j * 4 + 5 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] += "F";
                    if (line[j * 4 + 5 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] == "")
                        line[j * 4 + 5 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count] = " ";
                }
                for (int j = 0; j < damodels.Count; j++)
                {
                    // The DA cell shows nmdl7.l_Neighbor at index 0 for this sample and DA model.
                    line[j + 2 + 5 * models.Count + 5 * localmodels.Count + 2 * mlrmodels.Count + 2 * svmmodels.Count + 2 * annmodels.Count + calcmodels.Count + 4 * pcamodels.Count] =
                        nmdl7.l_Neighbor[i][j][0];
                }


                items.Add(line);
            }

            //Datagrid Outlier

            myPredictionOutput.Visibility = Visibility.Visible;
            // With automatic columns off, only the columns added above appear, each reading its
            // bound index of the string row.
            myPredictionData.AutoGenerateColumns = false;

            myPredictionData.ItemsSource = items;

            //Data grid second screen

            bool multisample = false;
            // The averaged grid is built only when at least one sample name repeats. For example,
            // names A, A, B give 2 unique names for 3 samples.
            var uniqueNames = new HashSet<string>();
            for (int i = 0; i < spc.ns; i++)
            {
                uniqueNames.Add(spc.l_samplename[i]);
            }
            if (uniqueNames.Count < spc.ns) multisample = true;
            if (multisample)
            {
                myPredictionAve.Visibility = Visibility.Visible;
                // Averaged grid: 4 cells per model (mean, SD, n as used/total, annotations), in
                // the same group order. DA columns take one cell each, after the PCA block.
                myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Pos.", 40, true, "[0]", -1));
                // The averaged grid binds its columns to string-row indices too. Pos. and Sample
                // are [0] and [1] here as well.
                myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Sample", 100, true, "[1]", -1));
                myPredictionDataAve.Sorting += OnSortDG;

                // The group index times 4 gives the start of each model's cells. For example, with
                // 2 main models, local model 0 binds [10] to [13].
                for (int i = 0; i < models.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(models.ElementAt(i).Name + "\r\n" + models.ElementAt(i).Unit, 60, true,
                        "[" + (i * 4 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 39, true,
                        "[" + (i * 4 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 39, true,
                        "[" + (i * 4 + 4).ToString() + "]", -1));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                        "[" + (i * 4 + 5).ToString() + "]", -1));
                }
                for (int i = 0; i < localmodels.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(localmodels.ElementAt(i).Name + "\r\n" + localmodels.ElementAt(i).Unit, 60, true,
                        "[" + ((models.Count + i) * 4 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 39, true,
                        "[" + ((models.Count + i) * 4 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 39, true,
                        "[" + ((models.Count + i) * 4 + 4).ToString() + "]", -1));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                        "[" + ((models.Count + i) * 4 + 5).ToString() + "]", -1));
                }
                for (int i = 0; i < mlrmodels.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(mlrmodels.ElementAt(i).Name + "\r\n" + mlrmodels.ElementAt(i).Unit, 60, true,
                        "[" + ((models.Count + localmodels.Count + i) * 4 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 39, true,
                        "[" + ((models.Count + localmodels.Count + i) * 4 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 39, true,
                        "[" + ((models.Count + localmodels.Count + i) * 4 + 4).ToString() + "]", -1));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                        "[" + ((models.Count + localmodels.Count + i) * 4 + 5).ToString() + "]", -1));
                }
                for (int i = 0; i < svmmodels.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(svmmodels.ElementAt(i).Name + "\r\n" + svmmodels.ElementAt(i).Unit, 60, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + i) * 4 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + i) * 4 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + i) * 4 + 4).ToString() + "]", -1));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + i) * 4 + 5).ToString() + "]", -1));
                }
                for (int i = 0; i < annmodels.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(annmodels.ElementAt(i).Name + "\r\n" + annmodels.ElementAt(i).Unit, 60, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + i) * 4 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + i) * 4 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + i) * 4 + 4).ToString() + "]", -1));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + i) * 4 + 5).ToString() + "]", -1));
                }
                for (int i = 0; i < calcmodels.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(calcmodels.ElementAt(i).Name + "\r\n" + calcmodels.ElementAt(i).Unit, 60, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + i) * 4 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + i) * 4 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsResults));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + i) * 4 + 4).ToString() + "]", -1));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + i) * 4 + 5).ToString() + "]", -1));
                }
                // PCA models show the combined gH under the model name, then SD, n and
                // annotations. They are formatted with the outlier decimals.
                for (int i = 0; i < pcamodels.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(pcamodels.ElementAt(i).Name,
                        39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + i) * 4 + 2).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("SD", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + i) * 4 + 3).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("n", 39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + i) * 4 + 4).ToString() + "]", -1));
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn("Annotations", 49, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + i) * 4 + 5).ToString() + "]", -1));
                }
                // DA columns come after all 4-cell blocks, one cell per model.
                for (int i = 0; i < damodels.Count; i++)
                {
                    myPredictionDataAve.Columns.Add(AddDataGridTextColumn(damodels.ElementAt(i).Name,
                        39, true,
                        "[" + ((models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + pcamodels.Count) * 4 + i + 2).ToString() + "]", defaults.ElementAt(0).DecimalsOutlier));
                }

                var averagedItems = new List<object>();
                // nsam numbers the averaged rows from 1 in the order the names are walked. ncnt
                // counts the replicates of the current name.
                int nsam = 0;
                int ncnt = 0;
                // header_ave gathers annotation letters per non-DA model. It is cleared for each
                // name.
                string[] header_ave = new string[models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + pcamodels.Count];

                // The unique names are sorted with CompareNatural through CustomComparer. The
                // foreach below walks this set and makes one averaged row per name.
                uniqueNames = new HashSet<string>(uniqueNames.OrderBy(f => f, new CustomComparer<string>(CompareNatural)));

                foreach (string n in uniqueNames)
                {
                    // DA models have one cell each at the end of this row.
                    string[] line = new string[4 * (models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + pcamodels.Count) + damodels.Count + 2];
                    line[0] = (nsam + 1).ToString() ?? "";
                    line[1] = n;
                    nsam++;
                    ncnt = 0;
                    // l_val holds one list per non-DA model. Each list gathers the replicate
                    // values that pass the checks.
                    List<List<double>> l_val = new List<List<double>>();

                    for (int j = 0; j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + pcamodels.Count; j++)
                    {
                        header_ave[j] = "";
                        l_val.Add(new List<double>());
                    }
                    // Every sample whose name matches n adds to ncnt, whether or not its values
                    // are accepted.
                    for (int i = 0; i < spc.ns; i++)
                    {
                        if (spc.l_samplename[i] == n)
                        {
                            ncnt++;
                            // The filter is evaluated once per sample and applied to every model
                            // on that sample.
                            bool failsFilter = false;
                            if (flag_filter_series && !ApplyFilter(preserie.samples[i].Spect, selectedfilter)) failsFilter = true;

                            for (int j = 0; j < models.Count; j++)
                            {
                                int selectedFactor = 0;
                                for (int k = 0; k < models.ElementAt(j).factors.Count; k++)
                                {
                                    if (models.ElementAt(j).factors.ElementAt(k).Selected) selectedFactor = k;
                                }
                                // A main-model value counts only if it passes the filter, lies
                                // within Min..Max, and has gH and nH within their limits.
                                // Otherwise the first matching reason among F, G, N and E adds its
                                // letter once. For example, a sample over both the G and N limits
                                // adds only G.
                                if (!failsFilter && nmdl.l_erg[i][j][selectedFactor] >= models.ElementAt(j).Min && nmdl.l_erg[i][j][selectedFactor] <= models.ElementAt(j).Max && nmdl.l_H[i][j][selectedFactor] <= GHlimit && nmdl.l_nH[i][j][selectedFactor] <= NHlimit)
                                {
                                    l_val[j].Add((double)nmdl.l_erg[i][j][selectedFactor]);
                                }
                                else
                                {
                                    if (failsFilter && !header_ave[j].Contains("F")) header_ave[j] += "F";
                                    else if (nmdl.l_H[i][j][selectedFactor] > GHlimit && !header_ave[j].Contains("G")) header_ave[j] += "G";
                                    else if (nmdl.l_nH[i][j][selectedFactor] > NHlimit && !header_ave[j].Contains("N")) header_ave[j] += "N";
                                    else if (!header_ave[j].Contains("E")) header_ave[j] += "E";
                                }
                            }
                            for (int j = 0; j < localmodels.Count; j++)
                            {
                                // Local, MLR, SVM and ANN values are checked only against the
                                // filter and Min..Max, so their rejection letters are F or E.
                                if (!failsFilter && nmdl3.l_erg[i][j][0] >= localmodels.ElementAt(j).Min && nmdl3.l_erg[i][j][0] <= localmodels.ElementAt(j).Max)
                                {
                                    l_val[j + models.Count].Add((double)nmdl3.l_erg[i][j][0]);
                                }
                                else
                                {
                                    if (failsFilter && !header_ave[j + models.Count].Contains("F")) header_ave[j + models.Count] += "F";
                                    else if (!header_ave[j + models.Count].Contains("E")) header_ave[j + models.Count] += "E";
                                }
                            }
                            for (int j = 0; j < mlrmodels.Count; j++)
                            {
                                if (!failsFilter && nmdl2.l_erg[i][j][mlrmodels.ElementAt(j).Factor - 1] >= mlrmodels.ElementAt(j).Min && nmdl2.l_erg[i][j][mlrmodels.ElementAt(j).Factor - 1] <= mlrmodels.ElementAt(j).Max)
                                {
                                    l_val[j + models.Count + localmodels.Count].Add((double)nmdl2.l_erg[i][j][mlrmodels.ElementAt(j).Factor - 1]);
                                }
                                else
                                {
                                    if (failsFilter && !header_ave[j + models.Count + localmodels.Count].Contains("F")) header_ave[j + models.Count + localmodels.Count] += "F";
                                    else if (!header_ave[j + models.Count + localmodels.Count].Contains("E")) header_ave[j + models.Count + localmodels.Count] += "E";
                                }
                            }
                            for (int j = 0; j < svmmodels.Count; j++)
                            {
                                if (!failsFilter && nmdl4.l_erg[i][j][0] >= svmmodels.ElementAt(j).Min && nmdl4.l_erg[i][j][0] <= svmmodels.ElementAt(j).Max)
                                {
                                    l_val[j + models.Count + localmodels.Count + mlrmodels.Count].Add((double)nmdl4.l_erg[i][j][0]);
                                }
                                else
                                {
                                    if (failsFilter && !header_ave[j + models.Count + localmodels.Count + mlrmodels.Count].Contains("F")) header_ave[j + models.Count + localmodels.Count + mlrmodels.Count] += "F";
                                    else if (!header_ave[j + models.Count + localmodels.Count + mlrmodels.Count].Contains("E")) header_ave[j + models.Count + localmodels.Count + mlrmodels.Count] += "E";
                                }
                            }
                            for (int j = 0; j < annmodels.Count; j++)
                            {
                                if (!failsFilter && nmdl6.l_erg[i][j][0] >= annmodels.ElementAt(j).Min && nmdl6.l_erg[i][j][0] <= annmodels.ElementAt(j).Max)
                                {
                                    l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count].Add((double)nmdl6.l_erg[i][j][0]);
                                }
                                else
                                {
                                    if (failsFilter && !header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count].Contains("F")) header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count] += "F";
                                    else if (!header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count].Contains("E")) header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count] += "E";
                                }
                            }
                            for (int j = 0; j < calcmodels.Count; j++)
                            {
                                // Calc values are rejected only by the filter.
                                if (!failsFilter)
                                {
                                    l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count].Add((double)calcerg[i][j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count]);
                                }
                                else
                                {
                                    if (failsFilter && !header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count].Contains("F")) header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count] += "F";
                                }
                            }
                            for (int j = 0; j < pcamodels.Count; j++)
                            {
                                if (!failsFilter)
                                {
                                    // The squared gH is stored so that the mean computed later is
                                    // a root mean square. For example, gH values 3 and 4 give
                                    // squares 9 and 16, a mean of 12.5, and a shown value of about
                                    // 3.54.
                                    l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Add((double)(l_H[i][j] * l_H[i][j]));
                                }
                                else
                                {
                                    if (!header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Contains("F")) header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count] += "F";
                                }
                            }

                        }
                    }
                    // With no accepted values the mean shows miss and SD 0; with one, the value
                    // and SD 0; with more, the mean and MathNet's sample SD. n shows accepted over
                    // total, for example "3/4".
                    for (int j = 0; j < models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count; j++)
                    {
                        if (l_val[j].Count == 0)
                        {
                            line[j * 4 + 2] = Math.Round(miss, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                            line[j * 4 + 3] = Math.Round((double)0, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                            line[j * 4 + 4] = l_val[j].Count.ToString() + "/" + ncnt.ToString();
                            line[j * 4 + 5] = header_ave[j];
                        }
                        else if (l_val[j].Count == 1)
                        {
                            line[j * 4 + 2] = Math.Round((double)l_val[j].Average(), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                            line[j * 4 + 3] = Math.Round((double)0, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                            line[j * 4 + 4] = l_val[j].Count.ToString() + "/" + ncnt.ToString();
                            line[j * 4 + 5] = header_ave[j];
                        }
                        else
                        {
                            line[j * 4 + 2] = Math.Round((double)l_val[j].Average(), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                            line[j * 4 + 3] = Math.Round((double)MathNet.Numerics.Statistics.Statistics.StandardDeviation(l_val[j]), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsResults.ToString()) ?? "";
                            line[j * 4 + 4] = l_val[j].Count.ToString() + "/" + ncnt.ToString();
                            line[j * 4 + 5] = header_ave[j];
                        }
                    }
                    // PCA summaries use the same three cases. The shown value is the square root
                    // of the mean of squared gH, while SD is computed on the squared values.
                    for (int j = 0; j < pcamodels.Count; j++)
                    {
                        if (l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Count == 0)
                        {
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 2] = Math.Round(miss, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 3] = Math.Round((double)0, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 4] =
                                l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Count.ToString() + "/" + ncnt.ToString();
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 5] = header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count];
                        }
                        else if (l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Count == 1)
                        {
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 2] =
                                Math.Round(Math.Sqrt((double)l_val[j + models.Count + localmodels.Count +
                                mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Average()), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 3] =
                                Math.Round((double)0, defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 4] =
                                l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Count.ToString() + "/" + ncnt.ToString();
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 5] =
                                header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count];
                        }
                        else
                        {
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 2] =
                                Math.Round(Math.Sqrt((double)l_val[j + models.Count + localmodels.Count + 
                                mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Average()), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 3] =
                                Math.Round((double)MathNet.Numerics.Statistics.Statistics.StandardDeviation(l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count]), defaults.ElementAt(0).DecimalsResults).ToString("N" + defaults.ElementAt(0).DecimalsOutlier.ToString()) ?? "";
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 4] =
                                l_val[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count].Count.ToString() + "/" + ncnt.ToString();
                            line[(j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count) * 4 + 5] = 
                                header_ave[j + models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count];
                        }
                    }
                    // The distinct DA group labels of all replicates with this name are joined
                    // with ", " in first-seen order. For example, labels A, B, A give "A, B".
                    for (int j = 0; j < damodels.Count; j++)
                    {
                        List<string> groups = new List<string>();
                        for (int i = 0; i < spc.ns; i++)
                        {
                            if (spc.l_samplename[i] == n && !groups.Contains(nmdl7.l_Neighbor[i][j][0])) groups.Add(nmdl7.l_Neighbor[i][j][0]);
                        }
                        line[4 * (models.Count + localmodels.Count + mlrmodels.Count + svmmodels.Count + annmodels.Count + calcmodels.Count + pcamodels.Count) + 2 + j] = string.Join(", ", groups);
                    }
                    averagedItems.Add(line);

                }
                myPredictionDataAve.AutoGenerateColumns = false;
                // The averaged rows bind to the columns added above by index.
                myPredictionDataAve.ItemsSource = averagedItems;
            }
            // DisplayOutlier is read as bits. A clear 16-bit hides columns whose header contains X
            // res; the checks below use 8 for L, 4 for T2, 2 for nH, Neighbor and Closest, and 1
            // for gH. For example, a value of 5 keeps T2 and gH visible and hides the rest. Only
            // myPredictionData is affected, from column 2 on.
            if (defaults.ElementAt(0).DisplayOutlier % 32 < 16)
            {
                for (int j = 2; j < myPredictionData.Columns.Count; j++)
                {
                    if (myPredictionData.Columns.ElementAt(j).Header.ToString().Contains("\r\nX res")) { myPredictionData.Columns[j].Visibility = Visibility.Collapsed; }
                }
            }
            if (defaults.ElementAt(0).DisplayOutlier % 16 < 8)
            {
                for (int j = 2; j < myPredictionData.Columns.Count; j++)
                {
                    if (myPredictionData.Columns.ElementAt(j).Header.ToString().Contains("\r\nL")) { myPredictionData.Columns[j].Visibility = Visibility.Collapsed; }
                }
            }
            if (defaults.ElementAt(0).DisplayOutlier % 8 < 4)
            {
                for (int j = 2; j < myPredictionData.Columns.Count; j++)
                {
                    if (myPredictionData.Columns.ElementAt(j).Header.ToString().Contains("\r\nT2")) { myPredictionData.Columns[j].Visibility = Visibility.Collapsed; }
                }
            }
            if (defaults.ElementAt(0).DisplayOutlier % 4 < 2)
            {
                for (int j = 2; j < myPredictionData.Columns.Count; j++)
                {
                    if (myPredictionData.Columns.ElementAt(j).Header.ToString().Contains("\r\nnH")) { myPredictionData.Columns[j].Visibility = Visibility.Collapsed; }
                    // Neighbour and closest-sample columns are hidden together with nH, because
                    // they belong to the same nH display setting.
                    if (myPredictionData.Columns.ElementAt(j).Header.ToString().Contains("Neighbor")) { myPredictionData.Columns[j].Visibility = Visibility.Collapsed; }
                    if (myPredictionData.Columns.ElementAt(j).Header.ToString().Contains("Closest")) { myPredictionData.Columns[j].Visibility = Visibility.Collapsed; }
                }
            }
            if (defaults.ElementAt(0).DisplayOutlier % 2 < 1)
            {
                for (int j = 2; j < myPredictionData.Columns.Count; j++)
                {
                    if (myPredictionData.Columns.ElementAt(j).Header.ToString().Contains("\r\ngH")) { myPredictionData.Columns[j].Visibility = Visibility.Collapsed; }
                }
            }
            // Both combo boxes share the same list of main-then-PCA names, and each starts on the
            // first entry.
            CB_Pre2DConstitutent.ItemsSource = l_consgroup;
            CB_Pre2DConstitutent.SelectedIndex = 0;
            CB_Pre3DConstitutent.ItemsSource = l_consgroup;
            CB_Pre3DConstitutent.SelectedIndex = 0;
        }
    }
}
