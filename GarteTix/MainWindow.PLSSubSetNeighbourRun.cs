/*
 * Picks a spread-out subset of the selected PLS model's samples. It keeps one sample at a time and
 * drops every still-selected sample lying within a distance limit of it in score space, then
 * copies the kept samples' spectra and lab values into a new serie. OnPLSSelectSubSetRunSW builds
 * one PCASample per model sample on the UI thread and runs the distance and selection work on a
 * BackgroundWorker. On completion it hands both lists to ShowPLSSubSet. liste and PLSSamples hold
 * the same PCASample objects, so the Select flags cleared in the worker are the ones ShowPLSSubSet
 * filters on.
 */
#pragma warning disable CS1591
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Shows the wait overlay first. It is hidden again on the early return below, on worker
        /// failure, or at the end of ShowPLSSubSet.
        /// </summary>
        private void OnPLSSelectSubSetRunSW(object sender, RoutedEventArgs e)
        {
            WaitGrid.Visibility = Visibility.Visible;
            giftext.Text = "Processing request ...";
            if (myNewPLSModelData.SelectedIndex < 0)
            {
                WaitGrid.Visibility = Visibility.Hidden;
                return;
            }
            int currentRowIndex = myNewPLSModelData.SelectedIndex;
            string sourceSerie = "";
            string sourceGroup = "";
            // Without an active serie, the new serie gets empty source name and group strings.
            if (aktiveserie != null)
            {
                sourceSerie = aktiveserie.Name;
                sourceGroup = aktiveserie.Group;
            }

            // fill the List of sampels from the selected model
            List<PCASample> liste = new List<PCASample>(); // for filling with initial data
            for (int i = 0; i < newPLSModels.ElementAt(currentRowIndex).Ns; i++)
            {
                PCASample cr = new PCASample();
                cr.Position = i + 1;
                double q = 0;
                for (int j = 0; j < newPLSModels.ElementAt(currentRowIndex).Factor; j++)
                {
                    // Sums each factor's squared score scaled by that factor's PLSSS. Example with
                    // two factors, scores 1 and 2 and PLSSS 4 and 16: q = 1/4 + 4/16 = 0.5.
                    q += newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(j).Scores.ElementAt(i) * newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(j).Scores.ElementAt(i) / newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(j).PLSSS;
                }
                // Continuing the example, Hvalue = 0.5 / 2 = 0.25, while T2 keeps the unaveraged
                // 0.5.
                cr.Hvalue = q / newPLSModels.ElementAt(currentRowIndex).Factor;
                cr.T2 = q;
                // The residual uses the prediction stored on the last factor, that is, the model
                // at its full factor count.
                cr.Diff = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Lab -
                    newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(newPLSModels.ElementAt(currentRowIndex).Factor - 1).samples.ElementAt(i).Pre;
                // Leverage-style value. With q = 0.5 and Ns = 11 it gives 0.5/10 + 1/11 ≈ 0.141.
                // The 1f literal makes the second term a float division rather than integer zero.
                cr.L = q / (newPLSModels.ElementAt(currentRowIndex).Ns - 1) + 1f / (newPLSModels.ElementAt(currentRowIndex).Ns);
                cr.Name = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Name;
                cr.Lab = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Lab;
                cr.Labs = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Labs;
                cr.Constituents = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Constituents;
                cr.Id = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).Id;
                cr.DateTime = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).DateTime;
                cr.origPosition = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(i).origPosition;
                // Initial plot coordinates come from the first two factors, each score divided by
                // the square root of its PLSSS. The worker later replaces them with the chosen
                // axes.
                cr.X = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(0).PLSSS));
                cr.Y = (float)(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(1).PLSSS));
                cr.Select = false;
                liste.Add(cr);
            }
            ObservableCollection<PCASample> PLSSamples = new ObservableCollection<PCASample>();
            List<List<double>> nHL = new List<List<double>>();
            List<int> count = new List<int>();
            // The limit and axis numbers are read here because WPF controls can only be read on
            // the UI thread, not inside DoWork.
            double nhlimit = (double)sssPLSLimit.Value;
            int lno =  (int)myNMPLS2Dleftn.Value;
            int bno =  (int)myNMPLS2Dbelown.Value;

            // Create BackgroundWorker
            var worker = new BackgroundWorker
            {
                WorkerReportsProgress = true
            };
            worker.DoWork += (o, args1) =>
            {
                // distances
                for (int i = 0; i < liste.Count; i++)
                {
                    List<double> dist = new List<double>();
                    int c = 0;  // adjacent ws's for select subset
                    // p is the same object held in liste, so every change made in the worker is
                    // also seen through liste.
                    PCASample p = liste.ElementAt(i);
                    p.Position = i + 1;
                    p.t = 2;
                    // bno and lno are 1-based factor numbers for the horizontal and vertical axes.
                    // t = 2 above is the mark every sample starts with; removed samples later get
                    // 0.
                    p.X = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(bno - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(bno - 1).PLSSS);
                    p.Y = (float)newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(lno - 1).Scores.ElementAt(i) / Math.Sqrt(newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(lno - 1).PLSSS);
                    // dmin only tracks the nearest other sample's name and distance. If no other
                    // sample is closer than this start value, nName stays empty.
                    double dmin = 100000;
                    string nn = "";
                    for (int j = 0; j < newPLSModels.ElementAt(currentRowIndex).Ns; j++)    // compare with other samples
                    {
                        double q = 0;
                        for (int k = 0; k < newPLSModels.ElementAt(currentRowIndex).Factor; k++)
                            q += (newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(k).Scores.ElementAt(i) - newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(k).Scores.ElementAt(j)) * (newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(k).Scores.ElementAt(i) - newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(k).Scores.ElementAt(j)) / newPLSModels.ElementAt(currentRowIndex).factors.ElementAt(k).PLSSS;
                        // Distances are squared score differences, each scaled by that factor's
                        // PLSSS. Example: scores (1,2) and (3,2) with PLSSS 4 and 16 give q = 4/4
                        // + 0 = 1.
                        if (j != i && q < dmin)
                        {
                            dmin = q;
                            nn = newPLSModels.ElementAt(currentRowIndex).samples.ElementAt(j).Name;
                        }
                        // The distance to itself (zero) is also stored, so each row of nHL has Ns
                        // entries indexed like the samples.
                        dist.Add(q / newPLSModels.ElementAt(currentRowIndex).Factor);
                        // The count includes the sample itself whenever nhlimit is positive,
                        // because its own distance is zero.
                        if (q / newPLSModels.ElementAt(currentRowIndex).Factor < nhlimit) c++;
                    }
                    p.nHvalue = dmin / newPLSModels.ElementAt(currentRowIndex).Factor;
                    p.nName = nn;
                    p.Select = true;
                    PLSSamples.Add(p);
                    nHL.Add(dist);
                    count.Add(c);
                }

                // select appropriate sws
                int maxi = -1;
                // Count.Max throws on an empty list, so a model with no samples makes the worker
                // fail into the Error branch.
                int max = count.Max();
                bool found = false;
                // Each pass either keeps one sample or recounts neighbours, alternating. A kept
                // sample's row is set to 10000 and its count to zero, so it cannot be picked
                // again.
                while (max > 0)
                {
                    for (int i = 0; i < PLSSamples.Count; i++)
                    {
                        // Picks the first still-selected sample with the largest neighbour count.
                        // Example: counts [3,2,2,1] make sample 0 the keeper, and the samples
                        // within nhlimit of it are removed.
                        if (!found && count[i] == count.Max() && PLSSamples.ElementAt(i).Select)
                        {
                            // remove index i and his servants
                            maxi = i;
                            // Removed samples point nName at their keeper and get their count
                            // zeroed. Their distance row is set to 10000 so they no longer count
                            // neighbours in the recount.
                            for (int j = 0; j < PLSSamples.Count; j++)
                            {
                                if (i != j && nHL.ElementAt(maxi).ElementAt(j) < nhlimit && PLSSamples.ElementAt(j).Select)
                                {
                                    PLSSamples.ElementAt(j).Select = false;
                                    PLSSamples.ElementAt(j).nName = PLSSamples.ElementAt(i).Name;
                                    PLSSamples.ElementAt(j).t = 0;
                                    count[j] = 0;
                                    for (int k = 0; k < PLSSamples.Count; k++)
                                        nHL[j][k] = 10000;
                                }
                            }
                            // The keeper stays selected, but its row is blanked so it reports no
                            // neighbours from now on.
                            for (int k = 0; k < PLSSamples.Count; k++) // the individual shall be deleted from the servants lists
                                nHL[i][k] = 10000;
                            PLSSamples.ElementAt(i).nName = "";
                            count[maxi] = 0;
                            // The break leaves the for loop before the recount below. The recount
                            // therefore runs at i = 0 on the next while pass, where found is still
                            // true.
                            found = true;
                            break;

                        }

                        // The recount only counts pairs where both samples are still selected.
                        // This also covers neighbours of a removed sample that were not yet
                        // removed themselves.
                        if (found)
                        {   // recalculate the numbers of servants
                            count = new List<int>(); // recalc
                            for (int j = 0; j < PLSSamples.Count; j++)
                            {
                                int c1 = 0;
                                for (int k = 0; k < PLSSamples.Count; k++)
                                    if (nHL[j][k] < nhlimit && PLSSamples.ElementAt(j).Select && PLSSamples.ElementAt(k).Select)
                                        c1++;
                                count.Add(c1);
                            }
                            max = count.Max();
                            maxi = -1;
                            found = false;
                            break;
                        }
                    }
                    // The loop ends once no sample has a positive count. This happens when every
                    // sample is either a keeper or removed.
                    max = count.Max();
                }

            };

            worker.ProgressChanged += (o, args1) =>
            {
            };

            // BackgroundWorker raises this on the thread that started it, so it may update UI
            // controls.
            worker.RunWorkerCompleted += (o, args1) =>
            {
                // On failure the wait flag and overlay are reset here, because ShowPLSSubSet,
                // which would otherwise do it, is skipped.
                if (args1.Error != null)
                {
                    wait = false;
                    WaitGrid.Visibility = Visibility.Hidden;
                    OnWarning("Subset selection failed: " + args1.Error.Message);
                    return;
                }
                ShowPLSSubSet(liste, PLSSamples, newPLSModels.ElementAt(currentRowIndex).Ns, sourceSerie, sourceGroup);
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Completion of a PLS subset run: shows the model samples, builds the "Selected" serie
        /// from the spc rows whose sample is selected in liste, and plots them.
        /// </summary>
        private void ShowPLSSubSet(List<PCASample> liste, ObservableCollection<PCASample> PLSSamples, int modelNs, string sourceSerie, string sourceGroup)
        {
            myNewPLSModelList.UnselectAll();
            myNewPLSModelList.AutoGenerateColumns = false;
            myNewPLSModelList.ItemsSource = PLSSamples;
            // update left list with selected and create new selected serie
            liste = liste.OrderBy(p => p.origPosition).ToList();
            selected = new Serie();
            selected.Name = "Selected";
            selected.Description = "selected from " + sourceSerie;
            selected.Group = sourceGroup;
            // The new serie takes its dimensions from spc and publishes nw and nc to the static
            // MainWindow fields.
            selected.Mn = spc.mn;
            selected.Nw = spc.nw;
            selected.Sw = spc.sw;
            selected.Ew = spc.ew;
            selected.Created = DateTime.Now;
            MainWindow.wnw = spc.nw;
            MainWindow.wnc = spc.nc;
            // Constituents are copied from the active serie when there is one. Otherwise default
            // constituents are built from spc's names with a percent unit.
            for (int i = 0; i < spc.nc; i++)
            {
                if (aktiveserie != null)
                {
                    selected.constituents.Add(aktiveserie.constituents[i]);
                }
                else
                {
                    Constituent co = new Constituent(i, spc.const_name[i], "%", true, false);
                    selected.constituents.Add(co);
                }
            }
            for (int i = 0; i < spc.ns; i++)
            {
                for (int j = 0; j < modelNs; j++)
                {
                    // origPosition is compared with i + 1, so it is a 1-based row number in spc.
                    // Only samples still marked Select, the keepers, produce a row in the new
                    // serie.
                    if (liste.ElementAt(j).origPosition == i + 1 && (liste.ElementAt(j).Select))
                    {
                        Sample cr = new Sample();
                        cr.Position = selected.Ns + 1;
                        cr.Name = spc.l_samplename[i];
                        cr.Id = spc.l_sampleid[i];
                        cr.Code = spc.l_pcode[i].ToString() ?? "";
                        cr.Datetime = FromUnixTime(spc.ll_dates[i]);
                        for (int k = 0; k < spc.nc; k++)
                        {
                            // Lab values and spectra are copied from the spc arrays by row, not
                            // from the model samples.
                            cr.Lab[k] = spc.l_lab[i, k];
                        }
                        for (int l = 0; l < spc.nw; l++)
                        {
                            cr.Spect[l] = spc.l_spect[i, l];
                        }
                        selected.samples.Add(cr);
                    }
                }

            }
            D2Kind = 4;
            Paint2DOnCanvas(myNMPLS2D, PLSSamples);
            myNewPLSModelList.Focus(); // take focus
            // The model count is the full sample list, while the subset count is the sample count
            // of the new serie.
            PLSstat.Text = "Samples \nin model: " + PLSSamples.Count + "\nin subset: " + selected.Ns;
            wait = false;
            WaitGrid.Visibility = Visibility.Hidden;
        }
    }
}
