/*
 * Picks a representative subset of samples from the first PCA model in newPCAModels and turns it
 * into a new Serie named "Selected". OnPCASelectSubSet asks for the algorithm and its parameter
 * through a Question dialog, copies the answer into the subset panel and starts the matching
 * runner. OnPCASelectSubSetRun repeats the run from that panel. Each runner keeps the current
 * sample list, computes pairwise nH distances from the first data.Factor factor scores on a
 * BackgroundWorker, and marks samples with Select and t. When the worker completes, the runner
 * binds the new list, copies the chosen rows from spc into selected and repaints the 2D score
 * plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarteTix {
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Reuses the generic Question dialog. Its name and skip fields are hidden, and it shows
        /// the algorithm list, a sample-count box capped at the active series size and a distance
        /// box seeded from mynHOutlPCA. The answer is then applied to the panel.
        /// </summary>
        private void OnPCASelectSubSet() {
            Question question = new Question {
                Title = "Select parameter for subset selection",
            };
            // The dialog's labels are repurposed, and the skip row carries the algorithm list.
            question.SkipLbL.Content = "Algorithm:";
            question.mySkip.Visibility = System.Windows.Visibility.Hidden;
            question.myName.Visibility = System.Windows.Visibility.Hidden;
            question.myNames.Visibility = System.Windows.Visibility.Visible;
            question.myNames.ItemsSource = new string[] {
                "Shenk-Westerhaus",
                "Kennard-Stone",
                "Puchwein"
            };
            question.myNames.SelectedIndex = 0;
            question.myNames.IsEditable = false;
            question.StartLbL.Content = "Number of samples:";
            question.myStart.Value = 10.0;
            // The count box starts disabled. The dialog's mySelection_Rule_Checked handler, hooked
            // below, runs whenever the algorithm list closes.
            question.myStart.IsEnabled = false;
            // Caps the requested subset size at the number of samples in aktiveserie, which must
            // be non-null at this point.
            question.myStart.Maximum = aktiveserie.Ns;
            question.GroupLbL.Content = "min. nH distance:";
            question.myGroup.Visibility = System.Windows.Visibility.Hidden;
            question.GroupLbL.Visibility = System.Windows.Visibility.Visible;
            question.myEnd.Visibility = System.Windows.Visibility.Visible;
            // The panel limit and the dialog's distance box both start from the current nH outlier
            // limit.
            this.sssPCALimit.Value = this.mynHOutlPCA.Value;
            question.myEnd.Value = this.mynHOutlPCA.Value;
            question.myStart.Width = 100.0;
            question.myEnd.Width = 100.0;
            question.myStart.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            question.myEnd.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            question.myEnd.Value = this.mynHOutlPCA.Value;
            // Rows 4 and 5 of the dialog grid collapse to zero height and the window shrinks to
            // 200, so only the used rows show.
            question.r03.Height = new System.Windows.GridLength(20);
            question.r04.Height = new System.Windows.GridLength(0);
            question.r05.Height = new System.Windows.GridLength(0);
            question.Height = 200;
            question.myNames.DropDownClosed += new System.EventHandler(question.mySelection_Rule_Checked);

            // Cancel hides the subset panel. OK shows it and copies the list and choice into
            // myPCASelectMethod so OnPCASelectSubSetRun can repeat the run later.
            if (question.ShowDialog() == true) {
                SPPCASelectSubset.Visibility = System.Windows.Visibility.Visible;

                myPCASelectMethod.ItemsSource = question.myNames.ItemsSource;
                myPCASelectMethod.SelectedIndex = question.myNames.SelectedIndex;

                // Indices 0 and 2 are threshold methods: sssPCAnH is checked, the limit box is
                // enabled and set from the dialog, and the count boxes are disabled. Index 1 is
                // count-based, does the reverse, and takes its target from the dialog's count box.
                if (question.myNames.SelectedIndex == 0) {
                    this.sssPCAnH.IsChecked = true;
                    this.sssPCAnH.IsEnabled = true;
                    this.sssPCALimit.IsEnabled = true;
                    this.sssPCANo.IsEnabled = false;
                    this.sssPCANo2.IsEnabled = false;
                    this.sssPCALimit.Value = question.myEnd.Value;

                    OnPCASelectSubSetRunSW(null, null);
                }
                else if (question.myNames.SelectedIndex == 1) {
                    this.sssPCANo.IsChecked = true;
                    this.sssPCAnH.IsEnabled = false;
                    this.sssPCALimit.IsEnabled = false;
                    this.sssPCANo.IsEnabled = true;
                    this.sssPCANo2.IsEnabled = true;
                    this.sssPCANo2.Value = question.myStart.Value;
                    OnPCASelectSubSetRunKS(null, null);
                }
                else if (question.myNames.SelectedIndex == 2) {
                    this.sssPCAnH.IsChecked = true;
                    this.sssPCAnH.IsEnabled = true;
                    this.sssPCALimit.IsEnabled = true;
                    this.sssPCANo.IsEnabled = false;
                    this.sssPCANo2.IsEnabled = false;
                    this.sssPCALimit.Value = question.myEnd.Value;
                    OnPCASelectSubSetRunPuch(null, null);
                }
            }
            else
                SPPCASelectSubset.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Re-runs the method chosen in the panel combo with whatever limit or count the panel
        /// boxes hold now. An index outside 0 to 2 does nothing.
        /// </summary>
        private void OnPCASelectSubSetRun(object sender, System.Windows.RoutedEventArgs e) {
            if (this.myPCASelectMethod.SelectedIndex == 0) {
                OnPCASelectSubSetRunSW(null, null);
            }
            else if (this.myPCASelectMethod.SelectedIndex == 1) {
                OnPCASelectSubSetRunKS(null, null);
            }
            else if (this.myPCASelectMethod.SelectedIndex == 2) {
                OnPCASelectSubSetRunPuch(null, null);
            }
        }

        /// <summary>
        /// Greedy thinning by neighbourhood. Every sample starts kept; the one with the most
        /// neighbours closer than the nH limit stays and those neighbours are dropped. This repeats
        /// until no kept sample is left unprocessed.
        /// </summary>
        private void OnPCASelectSubSetRunSW(object sender, System.Windows.RoutedEventArgs e) {
            // WaitGrid stays visible until RunWorkerCompleted hides it, on both the error and the
            // success path.
            WaitGrid.Visibility = System.Windows.Visibility.Visible;
            giftext.Text = "Processing request ...";
            PCAFactor data = (PCAFactor)this.myNewPCAModelData.SelectedItem;
            string sourceSerie = "";
            string sourceGroup = "";
            if (this.aktiveserie != null) {
                sourceSerie = this.aktiveserie.Name;
                sourceGroup = this.aktiveserie.Group;
            }
            // lastSamples keeps the current list for the error path and for subset building. The
            // fresh collection is filled on the worker and only bound to myNewPCAModelList after
            // the work finishes.
            var lastSamples = this.newPCASamples.ToList();
            this.newPCASamples = new System.Collections.ObjectModel.ObservableCollection<PCASample>();
            var nHL = new System.Collections.Generic.List<System.Collections.Generic.List<double>>();
            var count = new List<int>();
            // The limit and both axis numbers are read on the UI thread before the worker starts.
            // Each .Value.Value throws if its box is empty.
            double nhlimit = (double)this.sssPCALimit.Value.Value;
            // lno and bno are 1-based factor numbers for the plot's vertical and horizontal axes,
            // hence the - 1 when indexing factors.
            int lno = (int)(this.myNMPCA2Dleftn.Value.Value);
            int bno = (int)(this.myNMPCA2Dbelown.Value.Value);

            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(
                delegate (object o, System.ComponentModel.DoWorkEventArgs args1) {
                    for (int i = 0; i < lastSamples.Count(); i++) {
                        var scr = new List<double>();
                        var sample = lastSamples.ElementAt(i);
                        sample.t = 2;
                        // Plot coordinates are scores divided by the square root of the factor's
                        // eigenvalue. For example, a score of 3 on a factor with eigenvalue 9
                        // plots at 1.
                        sample.X = (float)(this.newPCAModels.ElementAt(0).factors.ElementAt(bno - 1).Scores.ElementAt(i) / Math.Sqrt(this.newPCAModels.ElementAt(0).factors.ElementAt(bno - 1).Eigenvalue));
                        sample.Y = (float)(this.newPCAModels.ElementAt(0).factors.ElementAt(lno - 1).Scores.ElementAt(i) / Math.Sqrt(this.newPCAModels.ElementAt(0).factors.ElementAt(lno - 1).Eigenvalue));
                        int c = 0;
                        double min = 100000;
                        string Name = "";
                        // nH between i and j sums the squared score differences over the first
                        // data.Factor factors, each divided by that factor's eigenvalue, and the
                        // total is then divided by the factor count. With 2 factors, eigenvalues 4
                        // and 1 and differences 2 and 1: (4/4 + 1/1)/2 = 1.
                        for (int j = 0; j < this.newPCAModels.ElementAt(0).Ns; j++) {
                            double nH = 0;
                            for (int k = 0; k < data.Factor; k++) {
                                nH += (this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(i) - this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(j))
                                    * (this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(i) - this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(j))
                                    / this.newPCAModels.ElementAt(0).factors.ElementAt(k).Eigenvalue;
                            }
                            // The nearest neighbour skips j == i. Because min starts at 100000, a
                            // model with one sample reports nHvalue 100000/Factor and an empty
                            // nName.
                            if (j != i && nH < min) {
                                min = nH;
                                Name = this.newPCAModels.ElementAt(0).samples.ElementAt(j).Name;
                            }
                            // scr keeps the scaled distance to every j, including 0 to itself, so
                            // c counts the sample itself whenever the limit is positive.
                            scr.Add(nH / data.Factor);
                            if (nH / data.Factor < nhlimit) c++;
                        }
                        sample.nHvalue = min / data.Factor;
                        sample.nName = Name;
                        sample.Select = true;
                        this.newPCASamples.Add(sample);
                        nHL.Add(scr);
                        count.Add(c);
                    }

                    // With a limit of zero or below every count is 0, so the loop never runs and
                    // every sample stays selected with t = 2.
                    int maxindex1 = -1;
                    int max = count.Max();
                    bool p = false;
                    while (max > 0) {
                        // search for first sample
                        for (int i = 0; i < this.newPCASamples.Count; i++) {
                            // Takes the first still-selected sample whose count equals the current
                            // maximum. Each of its neighbours within the limit is deselected, set
                            // to t = 0 and given this sample's name as nName. It also gets count 0
                            // and a distance row of 10000, so it cannot qualify again.
                            if (count[i] == count.Max()
                                && this.newPCASamples.ElementAt(i).Select) {
                                maxindex1 = i;
                                //mark others
                                for (int j = 0; j < this.newPCASamples.Count; j++) {
                                    if (i != j && nHL.ElementAt(maxindex1).ElementAt(j) < nhlimit && this.newPCASamples.ElementAt(j).Select) {
                                        this.newPCASamples.ElementAt(j).Select = false;
                                        this.newPCASamples.ElementAt(j).nName = this.newPCASamples.ElementAt(i).Name;
                                        this.newPCASamples.ElementAt(j).t = 0;
                                        count[j] = 0;

                                        for (int k = 0; k < this.newPCASamples.Count; k++)
                                            nHL[j][k] = 10000;
                                    }
                                }
                                // The kept sample's own row is blanked the same way and its count
                                // zeroed, so it is not chosen twice. It keeps Select = true and t
                                // = 2.
                                for (int k = 0; k < this.newPCASamples.Count; k++)
                                    nHL[i][k] = 10000;
                                this.newPCASamples.ElementAt(i).nName = "";
                                count[maxindex1]=0;
                                p = true;
                                // Breaking out here skips the recount below. p stays true, so the
                                // recount runs in the next pass when the scan first meets an index
                                // that is not a current maximum.
                                break;
                            }

                            // recalc statistics
                            if (p) {
                                // Recount: neighbours within the limit, counted only where both
                                // ends are still selected. Blanked rows and deselected samples
                                // come out as 0.
                                count = new List<int>();
                                for (int i1 = 0; i1 < this.newPCASamples.Count; i1++) {
                                    int c = 0;
                                    for (int j = 0; j < this.newPCASamples.Count; j++) {
                                        if (nHL[i1][j] < nhlimit && this.newPCASamples.ElementAt(i1).Select && this.newPCASamples.ElementAt(j).Select)
                                            c++;
                                    }
                                    count.Add(c);
                                }
                                maxindex1 = -1;
                                max = count.Max();
                                p = false;
                                break;
                            }
                        }
                        // While the limit is positive, each selected but unprocessed sample still
                        // counts itself. The loop therefore ends only after every survivor has
                        // been processed as a keeper.
                        max = count.Max();
                    }
                });
            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(
                delegate (object o, System.ComponentModel.ProgressChangedEventArgs args1) {
                });

            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                delegate (object o, System.ComponentModel.RunWorkerCompletedEventArgs args1) {
                    // On any exception from DoWork, the earlier sample list is restored as
                    // newPCASamples and the handler returns before selected is rebuilt.
                    if (args1.Error != null) {
                        this.newPCASamples = new System.Collections.ObjectModel.ObservableCollection<PCASample>(lastSamples);
                        this.wait = false;
                        WaitGrid.Visibility = System.Windows.Visibility.Hidden;
                        System.Windows.MessageBox.Show(args1.Error.Message);
                        return;
                    }
                    this.myNewPCAModelList.UnselectAll();
                    this.myNewPCAModelList.AutoGenerateColumns = false;
                    this.myNewPCAModelList.ItemsSource = this.newPCASamples;

                    // Sorting by origPosition lets the loop below add subset samples in the order
                    // of the source spectra.
                    lastSamples = lastSamples.OrderBy(p => p.origPosition).ToList();

                    // selected is rebuilt from scratch with the spectral range of spc. Its
                    // constituents take spc's names, each with unit "%".
                    selected = new Serie() {
                        Name = "Selected",
                        Description = "selected from " + sourceSerie,
                        Group = sourceGroup,
                        Mn = spc.mn,
                        Nw = spc.nw,
                        Sw = spc.sw,
                        Ew = spc.ew,
                        Created = DateTime.Now
                    };
                    wnw = this.spc.nw;
                    wnc = this.spc.nc;

                    for (int i = 0; i < spc.nc; i++) {
                        Constituent cons = new Constituent(i, spc.const_name[i], "%", true, false);
                        selected.constituents.Add(cons);
                    }

                    // origPosition is 1-based, hence i + 1. Each selected model sample is matched
                    // to row i of spc, and its name, id, code, date, lab values and spectrum are
                    // copied from spc rather than from the model.
                    for (int i = 0; i < spc.ns; i++) {
                        for (int j = 0; j < this.newPCAModels.ElementAt(0).Ns; j++) {
                            if (lastSamples.ElementAt(j).origPosition == i + 1 && lastSamples.ElementAt(j).Select) {
                                // Position is set from selected.Ns + 1 at the moment each sample
                                // is added.
                                Sample sample = new Sample {
                                    Position = selected.Ns + 1,
                                    Name = spc.l_samplename[i],
                                    Id = spc.l_sampleid[i],
                                    Code = spc.l_pcode[i].ToString() ?? "",
                                    Datetime = FromUnixTime(spc.ll_dates[i])
                                };
                                for (int k = 0; k < spc.nc; k++) {
                                    sample.Lab[k] = spc.l_lab[i, k];
                                }
                                for (int k = 0; k < spc.nw; k++) {
                                    sample.Spect[k] = spc.l_spect[i, k];
                                }
                                selected.samples.Add(sample);
                            }
                        }
                    }

                    // D2Kind is set to 4 before the score plot is repainted from newPCASamples
                    // with the X and Y computed in DoWork.
                    this.D2Kind = 4;
                    Paint2DOnCanvas(myNMPCA2D, this.newPCASamples);
                    this.myNewPCAModelList.Focus();
                    // The status text reports how many samples the model holds and how many went
                    // into selected.
                    this.PCAstat.Text = "Samples \nin model: " + this.newPCASamples.Count.ToString()
                    + "\nin subset: " + selected.Ns.ToString();
                    this.wait = false;
                    WaitGrid.Visibility = System.Windows.Visibility.Hidden;
                });
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Kennard-Stone selection. It starts from the farthest pair in nH distance, then
        /// repeatedly adds the unselected sample whose nearest selected sample is farthest away,
        /// until the requested count is used up.
        /// </summary>
        private void OnPCASelectSubSetRunKS(object sender, System.Windows.RoutedEventArgs e) {
            WaitGrid.Visibility = System.Windows.Visibility.Visible;
            giftext.Text = "Processing request ...";
            PCAFactor data = (PCAFactor)this.myNewPCAModelData.SelectedItem;
            string sourceSerie = "";
            string sourceGroup = "";
            if (this.aktiveserie != null) {
                sourceSerie = this.aktiveserie.Name;
                sourceGroup = this.aktiveserie.Group;
            }
            var lastSamples = this.newPCASamples.ToList();
            this.newPCASamples = new System.Collections.ObjectModel.ObservableCollection<PCASample>();
            var nHL = new System.Collections.Generic.List<System.Collections.Generic.List<double>>();
            double nhlimit = (double)this.sssPCALimit.Value.Value;
            int lno = (int)(this.myNMPCA2Dleftn.Value.Value);
            int bno = (int)(this.myNMPCA2Dbelown.Value.Value);

            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.WorkerReportsProgress = true;
            // counter is the requested subset size, read on the UI thread before the worker starts
            // and decremented as samples are chosen.
            int counter = (int)this.sssPCANo2.Value.Value;
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(
                delegate (object o, System.ComponentModel.DoWorkEventArgs args1) {
                    // Every sample starts unselected with t = 0. maxh tracks the largest
                    // off-diagonal distance, not yet divided by the factor count, while the matrix
                    // is built.
                    double maxh = 0;
                    for (int i = 0; i < lastSamples.Count(); i++) {
                        var scr = new List<double>();
                        var sample = lastSamples.ElementAt(i);
                        sample.t = 0;
                        // Plot coordinates use the same eigenvalue scaling as the other runner.
                        sample.X = (float)(this.newPCAModels.ElementAt(0).factors.ElementAt(bno - 1).Scores.ElementAt(i) / Math.Sqrt(this.newPCAModels.ElementAt(0).factors.ElementAt(bno - 1).Eigenvalue));
                        sample.Y = (float)(this.newPCAModels.ElementAt(0).factors.ElementAt(lno - 1).Scores.ElementAt(i) / Math.Sqrt(this.newPCAModels.ElementAt(0).factors.ElementAt(lno - 1).Eigenvalue));
                        // Each matrix row is also written to standard output, tab-separated,
                        // prefixed by the 1-based sample number and rounded to two decimals.
                        Console.Out.Write((i + 1).ToString() + "\t");
                        for (int j = 0; j < this.newPCAModels.ElementAt(0).Ns; j++) {
                            double nH = 0;
                            // Same nH formula as the other runner: eigenvalue-weighted squared
                            // score differences over data.Factor factors, later divided by the
                            // factor count.
                            for (int k = 0; k < data.Factor; k++) {
                                nH += (this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(i) - this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(j))
                                    * (this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(i) - this.newPCAModels.ElementAt(0).factors.ElementAt(k).Scores.ElementAt(j))
                                    / this.newPCAModels.ElementAt(0).factors.ElementAt(k).Eigenvalue;
                            }
                            if (j != i && nH > maxh) {
                                maxh = nH;
                            }
                            scr.Add(nH / data.Factor);
                            Console.Out.Write("\t" + Math.Round(nH / data.Factor, 2).ToString());
                        }
                        Console.Out.Write("\n");
                        sample.Select = false;
                        this.newPCASamples.Add(sample);
                        nHL.Add(scr);
                    }
                    // Dividing maxh by the factor count puts it on the same scale as the entries
                    // of nHL.
                    maxh /= data.Factor;
                    int maxindex1 = -1; int maxindex2 = -1;
                    for (int i = 0; i < lastSamples.Count(); i++) {
                        for (int j = 0; j < this.newPCAModels.ElementAt(0).Ns; j++) {
                            // nHL is symmetric, so the farthest pair matches at both [i][j] and
                            // [j][i] and counter drops by 2 for its two samples; a request of 10
                            // leaves 8. Other pairs within 0.0001 of the maximum are added too.
                            if (Math.Abs(nHL[i][j]-maxh)<0.0001) {
                                maxindex1 = i;
                                maxindex2 = j;
                                this.newPCASamples[i].Select = true;
                                this.newPCASamples[j].Select = true;
                                this.newPCASamples[i].t = 2;
                                this.newPCASamples[j].t = 2;
                                counter--;
                            }
                        }
                    }

                    // With a request of 2 or less this loop does not run, and the farthest pair is
                    // the whole subset.
                    while (counter > 0) {
                        int maxj = -1;
                        double maxval = 0;
                        var max = new List<double>();
                        for (int i = 0; i < this.newPCASamples.Count; i++) {
                            Console.Out.Write((i + 1).ToString() + "\t");
                            var min = new List<double>();
                            for (int j = 0; j < this.newPCASamples.Count; j++) {
                                // min collects distances only from an unselected i to the samples
                                // already selected, so min.Min() is i's distance to its nearest
                                // selected sample.
                                if (!this.newPCASamples[i].Select && this.newPCASamples[j].Select) {
                                    max.Add(nHL[i][j]);
                                    min.Add(nHL[i][j]);
                                    Console.Out.Write("\t" + Math.Round(maxval, 2).ToString());
                                }
                            }
                            // maxval starts at 0 and the comparison is strict, so the earliest i
                            // wins ties and a candidate at distance 0 is never picked.
                            if (min.Count > 0 && maxval < min.Min()) {
                                maxval = min.Min();
                                maxj = i;
                            }
                            Console.Out.Write("\n");
                        }
                        // The winner joins the subset with t = 2 and uses up one place of the
                        // request.
                        this.newPCASamples[maxj].Select = true;
                        this.newPCASamples[maxj].t = 2;
                        counter--;
                    }
                });

            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(
                delegate (object o, System.ComponentModel.ProgressChangedEventArgs args1) {
                });

            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(
                delegate (object o, System.ComponentModel.RunWorkerCompletedEventArgs args1) {
                    // On any exception from DoWork, the earlier sample list is restored and the
                    // handler returns before selected is rebuilt.
                    if (args1.Error != null) {
                        this.newPCASamples = new System.Collections.ObjectModel.ObservableCollection<PCASample>(lastSamples);
                        this.wait = false;
                        WaitGrid.Visibility = System.Windows.Visibility.Hidden;
                        System.Windows.MessageBox.Show(args1.Error.Message);
                        return;
                    }
                    this.myNewPCAModelList.UnselectAll();
                    this.myNewPCAModelList.AutoGenerateColumns = false;
                    this.myNewPCAModelList.ItemsSource = this.newPCASamples;

                    // Same subset building as the other runner: sort by origPosition, then copy
                    // each selected model sample from its spc row into a new selected Serie.
                    lastSamples = lastSamples.OrderBy(p => p.origPosition).ToList();

                    selected = new Serie() {
                        Name = "Selected",
                        Description = "selected from " + sourceSerie,
                        Group = sourceGroup,
                        Mn = spc.mn,
                        Nw = spc.nw,
                        Sw = spc.sw,
                        Ew = spc.ew,
                        Created = DateTime.Now
                    };
                    wnw = this.spc.nw;
                    wnc = this.spc.nc;

                    for (int i = 0; i < spc.nc; i++) {
                        Constituent cons = new Constituent(i, spc.const_name[i], "%", true, false);
                        selected.constituents.Add(cons);
                    }

                    for (int i = 0; i < spc.ns; i++) {
                        for (int j = 0; j < this.newPCAModels.ElementAt(0).Ns; j++) {
                            // Rows are matched through the 1-based origPosition, so only samples
                            // marked Select by the worker are copied.
                            if (lastSamples.ElementAt(j).origPosition == i + 1 && lastSamples.ElementAt(j).Select) {
                                Sample sample = new Sample {
                                    Position = selected.Ns + 1,
                                    Name = spc.l_samplename[i],
                                    Id = spc.l_sampleid[i],
                                    Code = spc.l_pcode[i].ToString() ?? "",
                                    Datetime = FromUnixTime(spc.ll_dates[i])
                                };
                                for (int k = 0; k < spc.nc; k++) {
                                    sample.Lab[k] = spc.l_lab[i, k];
                                }
                                for (int k = 0; k < spc.nw; k++) {
                                    sample.Spect[k] = spc.l_spect[i, k];
                                }
                                selected.samples.Add(sample);
                            }
                        }
                    }
                    // The plot is repainted with the chosen samples carrying t = 2 and the rest t
                    // = 0, and the status text shows model and subset sizes.
                    this.D2Kind = 4;
                    Paint2DOnCanvas(myNMPCA2D, this.newPCASamples);
                    this.myNewPCAModelList.Focus();
                    this.PCAstat.Text = "Samples \nin model: " + this.newPCASamples.Count.ToString()
                    + "\nin subset: " + selected.Ns.ToString();
                    this.wait = false;
                    WaitGrid.Visibility = System.Windows.Visibility.Hidden;
                });
            worker.RunWorkerAsync();

        }

    }

}
