/*
 * Drives the PCA results view of the main window. It picks a spread-out subset of samples by
 * global and neighbour H distance, flags outliers by H value or Hotelling T², inverts or clears
 * selections, copies samples, scores and weights to the clipboard as tab-separated text, and
 * restarts modelling. The handlers work on newPCAModels[0], the newPCASamples list bound to
 * myNewPCAModelList, and the spc spectra store. Selection lives in each PCASample's Select flag;
 * the outlier and reverse handlers mirror it into spc.l_delete at origPosition - 1, with 0 for
 * kept and 1 for dropped. The subset run computes on a background worker and, when done, builds
 * the selected Serie, which OnPCASaveSelected can add to the project.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Accord.MachineLearning;
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.DecisionTrees.Learning;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Math;
using Accord.Statistics;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Analysis;
using System.Windows.Forms;
using System.Speech.Synthesis;
using System.Data.OleDb;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using OxyPlot;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Chooses samples greedily: it takes the sample with the highest global H, drops every
        /// open sample within the neighbour limit of a chosen one, and repeats until none are open.
        /// Chosen samples end with t = 2 and Select true, and are then copied from spc into a new
        /// Serie.
        /// </summary>
        private void OnPCASelectSubSetRunPuch(object sender, RoutedEventArgs e)
        {
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Processing request ...";

            // Factor is the number of leading factors used in the distances. With no row selected
            // this is null, and the worker throws on its first use (when samples exist), which
            // sends control to the error branch of the completed handler.
            PCAFactor selectedFactor = (PCAFactor)myNewPCAModelData.SelectedItem;
            string sourceSerie = "";
            string sourceGroup = "";
            if (aktiveserie != null)
            {
                sourceSerie = aktiveserie.Name;
                sourceGroup = aktiveserie.Group;
            }

            // The snapshot keeps the original list so an error can restore it. The worker fills a
            // fresh collection that is bound to the grid only after it finishes.
            List<PCASample> sampleSnapshot = newPCASamples.ToList();
            newPCASamples = new ObservableCollection<PCASample>();

            List<List<double>> neighbourDistances = new List<List<double>>();

            // Control values are read here on the UI thread, because the worker delegate cannot
            // touch WPF controls. The axis values are 1-based factor numbers.
            double nhlimit = (double)sssPCALimit.Value;
            int leftAxisFactor = (int)myNMPCA2Dleftn.Value;
            int bottomAxisFactor = (int)myNMPCA2Dbelown.Value;

            BackgroundWorker bw = new BackgroundWorker();
            bw.WorkerReportsProgress = true;
            bw.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                double maxHvalue = 0;
                for (int i = 0; i < sampleSnapshot.Count; i++)
                {
                    if (sampleSnapshot.ElementAt(i).Hvalue > maxHvalue) maxHvalue = sampleSnapshot.ElementAt(i).Hvalue;
                }


                for (int i = 0; i < sampleSnapshot.Count; i++)
                {
                    List<double> distanceRow = new List<double>();

                    PCASample pCASample = sampleSnapshot.ElementAt(i);
                    pCASample.t = 0;
                    // Dividing each score by the square root of its eigenvalue gives both plot
                    // axes unit variance.
                    pCASample.X = (float)newPCAModels.ElementAt(0).factors.ElementAt(bottomAxisFactor - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt(bottomAxisFactor - 1).Eigenvalue);
                    pCASample.Y = (float)newPCAModels.ElementAt(0).factors.ElementAt(leftAxisFactor - 1).Scores.ElementAt(i) / Math.Sqrt(newPCAModels.ElementAt(0).factors.ElementAt(leftAxisFactor - 1).Eigenvalue);

                    // 100000 is a sentinel. If no other sample is closer, nName stays empty and
                    // nHvalue becomes 100000 / Factor.
                    double min_dist = 100000;
                    string nearestName = "";

                    // y runs over the model's samples while i runs over the snapshot, so both must
                    // list the samples in the same order as the Scores arrays.
                    for (int y = 0; y < newPCAModels.ElementAt(0).Ns; y++)
                    {
                        double neighbourDistance = 0;//temporärer abstand zum nachbarn
                        for (int f = 0; f < selectedFactor.Factor; f++)
                        {
                            // Squared score difference scaled by the factor's eigenvalue, summed
                            // over the first Factor factors. Example: with 2 factors, differences
                            // 1 and 0.5 and eigenvalues 4 and 0.25 give 0.25 + 1 = 1.25, stored in
                            // the row as 0.625.
                            neighbourDistance += ((newPCAModels.ElementAt(0).factors.ElementAt(f).Scores.ElementAt(i) - newPCAModels.ElementAt(0).factors.ElementAt(f).Scores.ElementAt(y)) * (newPCAModels.ElementAt(0).factors.ElementAt(f).Scores.ElementAt(i) - newPCAModels.ElementAt(0).factors.ElementAt(f).Scores.ElementAt(y))) / newPCAModels.ElementAt(0).factors.ElementAt(f).Eigenvalue;
                        }

                        // The sample itself is excluded from the nearest-neighbour search, but its
                        // distance of 0 is still added, so each row's diagonal is 0. The selection
                        // loop skips that entry with i != y.
                        if (y != i && neighbourDistance < min_dist)
                        {
                            min_dist = neighbourDistance;
                            nearestName = newPCAModels.ElementAt(0).samples.ElementAt(y).Name;
                        }

                        distanceRow.Add(neighbourDistance / selectedFactor.Factor);
                    }

                    pCASample.nHvalue = min_dist / selectedFactor.Factor;
                    pCASample.nName = nearestName;
                    pCASample.Select = true;

                    // Seeds the selection with the highest global H. The 0.001 tolerance means
                    // tied samples are all chosen together. max is decremented once for each
                    // chosen sample.
                    if (Math.Abs(pCASample.Hvalue - maxHvalue) < 0.001) //löschen
                    {
                        pCASample.Select = false;
                        pCASample.t = 2;
                        max--;
                        Console.Out.WriteLine((i + 1).ToString());
                    }

                    newPCASamples.Add(pCASample);
                    // Row i of neighbourDistances must line up with newPCASamples[i]; both are filled in this
                    // same loop and in the same order.
                    neighbourDistances.Add(distanceRow);
                }
                // Each pass removes open neighbours of chosen samples and then chooses the
                // highest-H sample still open. Example with limit 0.6: A (H 3.0) is seeded; B (H
                // 2.5, distance 0.4 to A) is dropped; C (H 1.0, distance 2.0) is chosen next;
                // nothing is open, so the subset is A and C.
                bool candidatesLeft = true;
                while (candidatesLeft)
                {
                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        for (int y = 0; y < newPCASamples.Count; y++)
                        {
                            if (i != y)
                            {
                                // t > 1 marks an already chosen sample. An open sample closer than
                                // nhlimit to one is closed with Select false and t 0, so it can
                                // never be chosen later.
                                if (neighbourDistances.ElementAt(i).ElementAt(y) < nhlimit && newPCASamples.ElementAt(i).Select && newPCASamples.ElementAt(y).t > 1)
                                {
                                    newPCASamples.ElementAt(i).Select = false;
                                    newPCASamples.ElementAt(i).t = 0;
                                }
                            }
                        }
                    }
                    // Only open samples (Select true, t still 0) compete for the next pick.
                    maxHvalue = 0;
                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        if (newPCASamples[i].Select && newPCASamples[i].t == 0 && newPCASamples[i].Hvalue > maxHvalue) maxHvalue = newPCASamples[i].Hvalue;
                    }
                    for (int i = 0; i < newPCASamples.Count; i++)
                    {
                        if (newPCASamples[i].Select && newPCASamples[i].t == 0 && Math.Abs(newPCASamples[i].Hvalue - maxHvalue) < 0.001) //löschen
                        {
                            newPCASamples[i].Select = false;
                            newPCASamples[i].t = 2;
                            max--;
                        }
                    }

                    //prüfe ob am Ende
                    candidatesLeft = false;
                    // The loop ends once no sample has Select set. Dropped and chosen samples both
                    // have Select false by now.
                    for (int y = 0; y < newPCASamples.Count; y++)
                    {
                        if (newPCASamples[y].Select) candidatesLeft = true;
                    }
                }

                //abschluss
                for (int i = 0; i < newPCASamples.Count; i++)
                {
                    // Turns Select from meaning "still open" into the final result: true exactly
                    // for samples chosen with t = 2.
                    newPCASamples[i].Select = false;
                    if (newPCASamples[i].t > 1)
                    {
                        newPCASamples[i].Select = true;
                    }
                }
            };
            // Progress is never reported, so this handler has no work.
            bw.ProgressChanged += delegate (object s, ProgressChangedEventArgs args)
            {
            };
            bw.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                // On a worker exception the original samples are restored and the wait overlay is
                // hidden, so the view returns to its state before the run.
                if (args.Error != null)
                {
                    newPCASamples = new ObservableCollection<PCASample>(sampleSnapshot);
                    wait = false;
                    WaitGrid.Visibility = Visibility.Hidden;
                    OnWarning("Subset selection failed: " + args.Error.Message);
                    return;
                }
                myNewPCAModelList.UnselectAll();
                myNewPCAModelList.AutoGenerateColumns = false;
                myNewPCAModelList.ItemsSource = newPCASamples;
                // Sorts the snapshot by 1-based original position. Its entries are the same
                // PCASample objects the worker updated, since PCASample is a reference type used
                // with 'as'.
                sampleSnapshot = sampleSnapshot.OrderBy(p => p.origPosition).ToList();

                // A fresh Serie replaces the previous subset each run, so a Serie already saved to
                // the project is not changed. Spectral parameters are copied from spc, and the
                // static wnw and wnc are set to match.
                selected = new Serie();
                selected.Name = "Selected";
                selected.Description = "selected from " + sourceSerie;
                selected.Group = sourceGroup;
                selected.Mn = spc.mn;
                selected.Nw = spc.nw;
                selected.Sw = spc.sw;
                selected.Ew = spc.ew;
                selected.Created = DateTime.Now;
                MainWindow.wnw = spc.nw;
                MainWindow.wnc = spc.nc;

                // One constituent per spc constituent, each with unit "%".
                for (int i = 0; i < spc.nc; i++)
                {
                    Constituent constituent = new Constituent(i, spc.const_name[i], "%", true, false);
                    selected.constituents.Add(constituent);
                }

                // Walks spc samples in order and, for each, finds the snapshot entry whose
                // origPosition equals i + 1. The subset therefore follows spc order, and only
                // chosen samples are copied.
                for (int i = 0; i < spc.ns; i++)
                {
                    for (int y = 0; y < newPCAModels.ElementAt(0).Ns; y++)
                    {
                        if (sampleSnapshot.ElementAt(y).origPosition == i + 1 && sampleSnapshot.ElementAt(y).Select)
                        {
                            Sample subsetSample = new Sample();

                            // Position is set from the subset's current Ns plus one, before the
                            // sample is added.
                            subsetSample.Position = selected.Ns + 1;
                            subsetSample.Name = spc.l_samplename[i];
                            subsetSample.Id = spc.l_sampleid[i];
                            subsetSample.Code = spc.l_pcode[i].ToString();
                            // spc stores dates as Unix time values, which FromUnixTime converts.
                            subsetSample.Datetime = FromUnixTime(spc.ll_dates[i]);

                            for (int q = 0; q < spc.nc; q++)
                            {
                                subsetSample.Lab[q] = spc.l_lab[i, q];
                            }
                            for (int q = 0; q < spc.nw; q++)
                            {
                                subsetSample.Spect[q] = spc.l_spect[i, q];
                            }
                            selected.samples.Add(subsetSample);
                        }
                    }
                }

                D2Kind = 4;
                Paint2DOnCanvas(myNMPCA2D, newPCASamples);
                myNewPCAModelList.Focus();
                // Reports the model size next to how many samples were copied into the subset.
                PCAstat.Text = "Samples \nin model: " + newPCASamples.Count
                + "\nin subset: " + selected.Ns;
                wait = false;
                WaitGrid.Visibility = Visibility.Hidden;
            };
            bw.RunWorkerAsync();

        }

        /// <summary>
        /// Lets the user name, describe and group the last computed subset and add it to the
        /// project's series. It warns instead when no subset exists or the subset is empty.
        /// </summary>
        private void OnPCASaveSelected(object sender, RoutedEventArgs e)
        {
            if (selected != null && selected.samples.Count > 0)
            {
                Question question = new Question();
                question.Title = "Add selected samples as serie to project?";
                question.SkipLbL.Content = "Name:";
                question.mySkip.Visibility = Visibility.Hidden;
                question.myName.Visibility = Visibility.Visible;
                question.myName.Text = selected.Name;
                question.myName.Focus();
                question.StartLbL.Content = "Description:";
                question.myStart.Visibility = Visibility.Hidden;
                question.myID.Visibility = Visibility.Visible;
                question.myID.Text = selected.Description;
                question.GroupLbL.Content = "Group:";
                question.myGroup.Visibility = Visibility.Visible;
                question.GroupLbL.Visibility = Visibility.Visible;
                question.myGroup.Text = selected.Group;
                question.ListLbL.Visibility = Visibility.Visible;
                question.myListSC.Visibility = Visibility.Visible;
                question.ListLbL.Margin = new Thickness(5, 110, 5, 5);
                question.myListSC.Margin = new Thickness(5, 110, 5, 5);
                question.myCancel.Content = "Don't save";
                question.myClose.Content = "Save";
                question.checkname = true;
                // Existing series names are listed in the dialog for reference, and checkname is
                // set on the dialog.
                for (int i = 0; i < project.series.Count; i++)
                {
                    question.myList.Children.Add(new System.Windows.Controls.TextBox() { Text = project.series.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                }
                if (question.ShowDialog() == true)
                {
                    selected.Name = question.myName.Text;
                    selected.Group = question.myGroup.Text;
                    selected.Description = question.myID.Text;
                    // The same Serie object is added. A later subset run assigns a new object to
                    // selected, so this entry stays as saved.
                    project.series.Add(selected);
                }
            }
            else
            {
                OnWarning("No subset samples selected.");
            }
        }
        /// <summary>
        /// The order matters: outliers are marked first, then every flag is inverted. The regular
        /// samples end up selected with l_delete 0, and the outliers end with l_delete 1.
        /// </summary>
        private void OnPCASelectRegular(object sender, EventArgs e)
        {
            OnPCASelectOutliers(null, null);
            OnPCAReverseSelect(null, null);
        }

        /// <summary>
        /// Marks samples above the chosen limits, setting Select true and l_delete 0 at
        /// origPosition - 1. All other samples end with Select false and l_delete 1.
        /// </summary>
        private void OnPCASelectOutliers(object sender, EventArgs e)
        {
            // Without a selected factor row there is no factor count, so nothing changes.
            if (myNewPCAModelData.SelectedIndex < 0) return;
            PCAFactor selectedFactor = (PCAFactor)myNewPCAModelData.SelectedItem;

            myNewPCAModelList.UnselectAll();

            // Every spc sample is first marked as dropped, so only outliers found below are set
            // back to 0.
            for (int i = 0; i < spc.ns; i++)
            {
                spc.l_delete[i] = 1;
            }
            for (int i = 0; i < myNewPCAModelList.Items.Count; i++)
            {
                (myNewPCAModelList.Items[i] as PCASample).Select = false;
            }

            // F critical value with Factor and Ns - Factor degrees of freedom, testing the
            // one-sided "first greater" hypothesis.
            Accord.Statistics.Testing.FTest fTest = new Accord.Statistics.Testing.FTest(0, selectedFactor.Factor, newPCAModels.ElementAt(0).Ns - selectedFactor.Factor, Accord.Statistics.Testing.TwoSampleHypothesis.FirstValueIsGreaterThanSecond);
            // Hotelling T² limit F · A(N² − 1) / (N(N − A)). Example: A = 3 and N = 50 give 3·2499
            // / (50·47) ≈ 3.19 times the F critical value.
            T2limit = fTest.CriticalValue * ((float)selectedFactor.Factor * (float)(newPCAModels.ElementAt(0).Ns * newPCAModels.ElementAt(0).Ns - 1)) / (newPCAModels.ElementAt(0).Ns * (newPCAModels.ElementAt(0).Ns - selectedFactor.Factor));

            int outlierCount = 0;
            if (T2OutlPCACh.IsChecked == false && HOutlPCACh.IsChecked == false)
            {
                DialogManager.ShowMessageAsync(this, "Warning", "No outlier statistic selected: (global H value, T2 value)");
            }
            else
            {
                for (int i = 0; i < myNewPCAModelList.Items.Count; i++)
                {
                    // A sample above both the H and the T² limit is counted twice in outlierCount.
                    if (HOutlPCACh.IsChecked == true && (myNewPCAModelList.Items[i] as PCASample).Hvalue > newPCAModels[0].HOutlier)
                    {
                        (myNewPCAModelList.Items[i] as PCASample).Select = true;
                        spc.l_delete[(myNewPCAModelList.Items[i] as PCASample).origPosition - 1] = 0;
                        outlierCount++;
                    }
                    if (T2OutlPCACh.IsChecked == true && (myNewPCAModelList.Items[i] as PCASample).T2 > T2limit)
                    {
                        (myNewPCAModelList.Items[i] as PCASample).Select = true;
                        spc.l_delete[(myNewPCAModelList.Items[i] as PCASample).origPosition - 1] = 0;
                        outlierCount++;
                    }
                }

            }

            PCAstat.Text = "Samples \nin model: " + newPCASamples.Count
                + "\noutlier: " + outlierCount;
            myNewPCAModelList.Focus();

        }

        /// <summary>
        /// Clears all selection marks and the overlays that show them. Only the first plot series
        /// and the first three canvas children are kept.
        /// </summary>
        private void OnPCAModelUnselect(object sender, RoutedEventArgs e)
        {
            PlotModel plotModel = myNMPCA2D.Model;

            // Series after the first are treated as selection overlays and removed from the end.
            while (plotModel.Series.Count > 1)
            {
                plotModel.Series.RemoveAt(plotModel.Series.Count - 1);
            }
            plotModel.InvalidatePlot(true); myNMPCA2D.InvalidatePlot(true);

            // Only the Select flags are reset here; spc.l_delete is left as it was.
            for (int i = newPCASamples.Count; i > 0; i--)
            {
                newPCASamples.ElementAt(i - 1).Select = false;
            }

            myNewPCAModelList.AutoGenerateColumns = false;
            myNewPCAModelList.ItemsSource = newPCASamples;

            myNewPCAModelList.UnselectAll();
            // The first three children of the 3D canvas stay; every later child is removed.
            while (canvasPCAOn3D.Children.Count > 3)
            {
                canvasPCAOn3D.Children.RemoveAt(canvasPCAOn3D.Children.Count - 1);
            }
            PCAstat.Text = "Samples \nin model: " + newPCASamples.Count;
        }

        /// <summary>
        /// Inverts every sample's Select flag and writes the matching l_delete value (0 for newly
        /// selected, 1 for newly cleared). Only newly selected samples are counted.
        /// </summary>
        private void OnPCAReverseSelect(object sender, RoutedEventArgs e)
        {
            PlotModel plotModel = myNMPCA2D.Model;

            while (plotModel.Series.Count > 1)
            {
                plotModel.Series.RemoveAt(plotModel.Series.Count - 1);
            }
            plotModel.InvalidatePlot(true); myNMPCA2D.InvalidatePlot(true);

            int selectedCount = 0;
            for (int i = 0; i < myNewPCAModelList.Items.Count; i++)
            {
                if ((myNewPCAModelList.Items[i] as PCASample).Select == false)
                {
                    (myNewPCAModelList.Items[i] as PCASample).Select = true;
                    spc.l_delete[(myNewPCAModelList.Items[i] as PCASample).origPosition - 1] = 0;
                    selectedCount++;
                }
                else if ((myNewPCAModelList.Items[i] as PCASample).Select == true)
                {
                    (myNewPCAModelList.Items[i] as PCASample).Select = false;
                    spc.l_delete[(myNewPCAModelList.Items[i] as PCASample).origPosition - 1] = 1;
                }

            }
            myNewPCAModelList.Focus();
            PCAstat.Text = "Samples \nin model: " + newPCASamples.Count
                + "\nselected: " + selectedCount;
        }

        /// <summary>
        /// Copies one tab-separated row per sample to the clipboard. The columns are position,
        /// selected flag, name, global H, neighbour H, nearest neighbour name, T2, L and X
        /// residual, in the order of the header.
        /// </summary>
        private void OnPCASampleList(object sender, RoutedEventArgs e)
        {
            // The clipboard is cleared first so the old content is not kept if building the text
            // fails.
            System.Windows.Clipboard.SetDataObject("");
            string daten = "";
            daten += "Pos\tselected\tName\tgH\tnH\tnH neighbor\tT2\tL\tX res\n";
            for (int i = 0; i < newPCASamples.Count; i++)
            {
                daten += newPCASamples[i].origPosition;
                daten += "\t" + newPCASamples[i].Select;
                daten += "\t" + newPCASamples[i].Name;
                daten += "\t" + newPCASamples[i].Hvalue;
                daten += "\t" + newPCASamples[i].nHvalue;
                daten += "\t" + newPCASamples[i].nName;
                daten += "\t" + newPCASamples[i].T2;
                daten += "\t" + newPCASamples[i].L;
                daten += "\t" + newPCASamples[i].Ex;
                daten += "\n";
            }
            System.Windows.Clipboard.SetDataObject(daten);
            OnInformation("Data saved to clipboard");
        }

        /// <summary>
        /// Copies a scores table: one row per model sample with its name, and one column per factor
        /// numbered from 1.
        /// </summary>
        private void OnPCAScores(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetDataObject("");
            string daten = "sample/factor";
            for (int i = 0; i < newPCAModels.ElementAt(0).factors.Count; i++)
            {
                daten += "\t" + (i + 1);
            }
            daten += "\n";
            for (int i = 0; i < newPCAModels.ElementAt(0).Ns; i++)
            {
                daten += newPCAModels.ElementAt(0).samples.ElementAt(i).Name;
                for (int c = 0; c < newPCAModels.ElementAt(0).factors.Count; c++)
                {
                    daten += "\t" + newPCAModels.ElementAt(0).factors.ElementAt(c).Scores.ElementAt(i);
                }
                daten += "\n";
            }
            System.Windows.Clipboard.SetDataObject(daten);
            OnInformation("Data saved to clipboard");
        }

        /// <summary>
        /// Copies a weights table: one row per data point numbered from 1, and one column per
        /// factor. The row count comes from the first factor's Weights length.
        /// </summary>
        private void OnPCAWeights(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetDataObject("");
            string daten = "Data point/factor";
            PCAFactor selectedFactor = (PCAFactor)myNewPCAModelData.SelectedItem;

            for (int i = 0; i < newPCAModels.ElementAt(0).factors.Count; i++)
            {
                daten += "\t" + (i + 1);
            }
            daten += "\n";
            for (int i = 0; i < newPCAModels.ElementAt(0).factors.ElementAt(0).Weights.Length; i++)
            {
                daten += (i + 1);
                for (int c = 0; c < newPCAModels.ElementAt(0).factors.Count; c++)
                {
                    daten += "\t" + newPCAModels.ElementAt(0).factors.ElementAt(c).Weights.ElementAt(i);
                }
                daten += "\n";
            }
            System.Windows.Clipboard.SetDataObject(daten);
            OnInformation("Data saved to clipboard");
        }

        /// <summary>
        /// Discards the current models and results, then shows the input panels again and starts a
        /// new PCA run through OnNewPCAModelStart.
        /// </summary>
        private void OnPCAReRun(object sender, EventArgs e)
        {
            // ItemsSource is cleared before Items.Clear, since WPF does not allow clearing Items
            // while a source is bound.
            myNewPCAModelData.ItemsSource = null;
            myNewPCAModelData.Items.Clear();
            myNewPCAModelData.Items.Refresh();

            myNewPCAModelGrid.Visibility = Visibility.Hidden;
            myModelOutputLeft.Visibility = Visibility.Hidden;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewPCAModelInputGrid.Visibility = Visibility.Visible;

            // Replaced with an empty collection and the outlier control reset to 0 before the
            // restart, so the new run begins with no previous models.
            newPCAModels = new ObservableCollection<PCAModel>();
            myOutlPCA.Value = 0;
            OnNewPCAModelStart(null, null);
        }
    }
}
