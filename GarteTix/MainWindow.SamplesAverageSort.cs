/*
 * Builds a new sample set from the active one, either by averaging groups of its samples or by
 * putting them in a new order. OnAverageSamples gathers the selected or all samples and orders
 * them for the chosen grouping. It then makes one pass that sums lab values and spectra and emits
 * one averaged Sample per group, and names the result automatically or through a Question dialog
 * before appending it to project.series. OnSortSamples asks SortMenu for a key and direction,
 * sorts, and then either copies the order into a new set or rewrites aktiveserie.samples in place.
 * Both methods read aktiveserie, project and series, set wnc and wnw when they build a new set,
 * and turn any exception into an error-log entry plus a message showing the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix {
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow {


        /// <summary>
        /// Returns -1 when the AverageMenu dialog is cancelled, when nothing is selected and
        /// all_selected is false, or when an exception is caught, and 0 otherwise, even if the
        /// final naming dialog is cancelled. The kind values are: 0 groups consecutive equal names
        /// after a natural name sort, 1 takes fixed chunks of groupsize in the current order, 2
        /// groups equal values of one constituent after sorting by it, and 3 merges every sample
        /// into one. With remote true the arguments are used as given and no dialog appears.
        /// </summary>
        private int OnAverageSamples(bool remote, bool all_selected, int kind, int groupsize) {
            try {
                string cat = "";
                // Interactive mode only, which offers the names of the categorical constituents
                // for kind 2 and lets the dialog overwrite kind, groupsize and all_selected.
                if (!remote) {
                    List<string> cats = new List<string>();
                    for (int c = 0; c < aktiveserie.Nc; c++) {
                        if (aktiveserie.constituents[c].Categorical)
                            cats.Add(aktiveserie.constituents[c].Name);
                    }
                    AverageMenu average = new AverageMenu();
                    average.myCatCB.ItemsSource = cats;
                    // Cancelling leaves the project untouched.
                    if (!average.ShowDialog().GetValueOrDefault())
                        return -1;
                    kind = average.kind;
                    cat = (average.myCatCB.SelectedItem as string);
                    groupsize = average.groupSize;
                    // The range option switches to all samples, whatever is selected.
                    if (average.range) all_selected = true;
                }
                // cIndex ends as the index of the last constituent whose name equals cat, and
                // stays 0 when none matches, so kind 2 then groups by the first constituent.
                int cIndex = 0;
                if (kind == 2) {
                    for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                        if (cat == aktiveserie.constituents.ElementAt(ci).Name) {
                            cIndex = ci;
                        }
                    }
                }
                // If no sample is selected and all samples were not requested, the method stops
                // here before building anything.
                int selected = 0;
                for (int c = 0; c < aktiveserie.Ns; c++) {
                    if (aktiveserie.samples[c].Selected) selected++;
                }
                if (selected == 0 && !all_selected) return -1;
                // The new set copies the wavelength axis, the units and the constituent list of
                // the active set, so its Lab and Spect arrays line up with the source samples.
                Serie s = new Serie();
                s.Nw = aktiveserie.Nw;
                s.Sw = aktiveserie.Sw;
                s.Ew = aktiveserie.Ew;
                s.Dc = aktiveserie.Dc;
                s.xUnit = aktiveserie.xUnit;
                s.yUnit = aktiveserie.yUnit;
                for (int c = 0; c < aktiveserie.constituents.Count; c++) {
                    s.constituents.Add(aktiveserie.constituents.ElementAt(c));
                }
                // Running sums for the current group: avelab and count hold per-constituent lab
                // sums and the number of non-missing values, and avespect holds per-wavelength
                // spectrum sums.
                float[] avelab = new float[aktiveserie.constituents.Count];
                float[] avespect = new float[aktiveserie.Nw];
                int[] count = new int[aktiveserie.constituents.Count];
                ObservableCollection<Sample> samples = new ObservableCollection<Sample>();
                // The collected samples keep their order in the active set, and OrderBy below is
                // stable, so samples with equal keys stay in that order.
                if (all_selected) {
                    foreach (Sample sample in aktiveserie.samples) {
                        samples.Add(sample);
                    }
                }
                else {
                    foreach (Sample sample in aktiveserie.samples) {
                        if (sample.Selected) samples.Add(sample);
                    }
                }
                // Sorting makes equal names (kind 0) or equal category values (kind 2) adjacent,
                // which the boundary tests below rely on, because they compare each sample only
                // with its neighbours. Kinds 1 and 3 keep the collected order.
                if (kind == 0) {
                    samples = new ObservableCollection<Sample>(
                        samples.OrderBy(f => f.Name, new CustomComparer<string>(CompareNatural)));
                }
                else if (kind == 2) {
                    samples = new ObservableCollection<Sample>(
                        samples.OrderBy(f => f.Lab[cIndex]));
                }
                // wnc and wnw take the active set's constituent and wavelength counts before the
                // loop creates new Sample objects.
                wnc = aktiveserie.constituents.Count;
                wnw = aktiveserie.Nw;
                // position counts emitted samples, and step counts samples in the open group and
                // is the divisor for the spectrum mean.
                int position = 1;
                int step = 0;
                Sample sa = null;

                // Each iteration opens a new group if the kind's start condition holds, adds the
                // current sample to the sums, and then closes the group if the kind's end
                // condition holds, adding the averaged sample to s.
                for (int c = 0; c < samples.Count; c++) {

                    if (kind == 0) {
                        // A group starts at the first sample or where the name differs from the
                        // previous one; names A, A, B open groups at c = 0 and c = 2.
                        if (c == 0 || samples.ElementAt(c).Name != samples.ElementAt(c - 1).Name) {
                            sa = new Sample();
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                avelab[ci] = 0;
                                count[ci] = 0;
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                avespect[si] = 0;
                            }
                            step = 0;
                        }
                    }
                    else if (kind == 1) {
                        // Example with groupsize 3 and 7 samples: groups open at c = 0, 3 and 6
                        // and close at c = 2, 5 and 6, giving sizes 3, 3 and 1. With groupsize 0
                        // the modulo throws DivideByZeroException, which ends in the catch and
                        // returns -1.
                        if (c % groupsize == 0) {
                            sa = new Sample();
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                avelab[ci] = 0;
                                count[ci] = 0;
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                avespect[si] = 0;
                            }
                            step = 0;
                        }
                    }
                    else if (kind == 2) {
                        // Category values are compared as exact float equality.
                        if (c == 0 ||
                            !(samples.ElementAt(c).Lab[cIndex] == samples.ElementAt(c - 1).Lab[cIndex])) {
                            sa = new Sample();
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                avelab[ci] = 0;
                                count[ci] = 0;
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                avespect[si] = 0;
                            }
                            step = 0;
                        }
                    }
                    else if (kind == 3) {
                        // Kind 3 opens a single group for the whole list.
                        if (c == 0) {
                            sa = new Sample();
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                avelab[ci] = 0;
                                count[ci] = 0;
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                avespect[si] = 0;
                            }
                            step = 0;
                        }
                    }
                    // Provisional position; every sample of s is renumbered after the loop.
                    sa.Position = position;
                    // The group takes the name of its first sample, since later samples see a name
                    // already set.
                    if (sa.Name == null || sa.Name == "")
                        sa.Name = samples.ElementAt(c).Name;
                    // For kind 0 each sample overwrites Id, so the last sample's Id remains.
                    if (kind == 0) {
                        sa.Id = samples[c].Id;
                    }
                    else {
                        // Example with names S1, S2, S3 and Ids X1, X2, X3: Id becomes "S1", then
                        // "S1 - S2", then is cut back to "S1" and becomes "S1 - S3", so it ends as
                        // the first name plus the last differing name.
                        if (sa.Id == null || sa.Id == "")
                            sa.Id = samples.ElementAt(c).Name;
                        else {
                            if (sa.Id.Contains(" - ")) sa.Id = sa.Id.Substring(0, sa.Id.IndexOf(" - "));
                            if (sa.Id != samples.ElementAt(c).Id) sa.Id = sa.Id + " - " + samples.ElementAt(c).Name;
                        }
                    }
                    // Datetime ends as that of the last sample in the group.
                    sa.Datetime = samples.ElementAt(c).Datetime;
                    sa.Selected = true;
                    sa.Deleted = false;
                    // A differing Code clears the value and the next sample's Code is taken again;
                    // codes A, A give A, while A, B, C give "" after B and then C.
                    if (sa.Code == null || sa.Code == "") sa.Code = samples.ElementAt(c).Code;
                    else if (samples.ElementAt(c).Code != sa.Code) sa.Code = "";
                    // Sn follows the same rule as Code.
                    if (sa.Sn == null || sa.Sn == "") sa.Sn = samples.ElementAt(c).Sn;
                    else if (samples.ElementAt(c).Sn != sa.Sn) sa.Sn = "";
                    // The bound takes the smaller of the Lab length and the constituent count, so
                    // a shorter Lab array adds only its leading values.
                    for (int ci = 0; ci < Math.Min(samples.ElementAt(c).Lab.Length, aktiveserie.constituents.Count); ci++) {
                        // Missing values are neither added to the sum nor counted.
                        // Example: values 2, 4 and one missing value give 6 / 2 = 3.
                        if (samples.ElementAt(c).Lab[ci] != miss) {
                            avelab[ci] += samples.ElementAt(c).Lab[ci];
                            count[ci]++;
                        }
                    }
                    // Spectra have no missing-value test, so every sample in the group adds at
                    // every wavelength.
                    for (int si = 0; si < aktiveserie.Nw; si++) {
                        avespect[si] += samples.ElementAt(c).Spect[si];
                    }
                    step++;
                    // Closing a group: each lab mean is sum over count, or 0 when every value was
                    // missing, and each spectrum point is sum over step; values 1, 2 and 3 at one
                    // wavelength give 6 / 3 = 2.
                    if (kind == 0) {
                        if (c + 1 == samples.Count || samples.ElementAt(c).Name != samples.ElementAt(c + 1).Name) {
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                if (count[ci] == 0)
                                    sa.Lab[ci] = 0;
                                else
                                    sa.Lab[ci] = avelab[ci] / count[ci];
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                sa.Spect[si] = avespect[si] / step;
                            }
                            s.samples.Add(sa);
                            position++;
                        }
                    }
                    else if (kind == 1) {
                        // A chunk closes when it is full or at the last sample, so the last chunk
                        // may be short.
                        if ((c + 1) % groupsize == 0 || c + 1 == samples.Count) {
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                if (count[ci] == 0)
                                    sa.Lab[ci] = 0;
                                else
                                    sa.Lab[ci] = avelab[ci] / count[ci];
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                sa.Spect[si] = avespect[si] / step;
                            }
                            s.samples.Add(sa);
                            position++;
                        }
                    }
                    else if (kind == 2) {
                        // A category group closes at the last sample or where the next sample's
                        // value differs.
                        if (c + 1 == samples.Count ||
                            !(samples.ElementAt(c).Lab[cIndex] == samples.ElementAt(c + 1).Lab[cIndex])) {
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                if (count[ci] == 0)
                                    sa.Lab[ci] = 0;
                                else
                                    sa.Lab[ci] = avelab[ci] / count[ci];
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                sa.Spect[si] = avespect[si] / step;
                            }
                            s.samples.Add(sa);
                            position++;
                        }
                    }
                    else if (kind == 3) {
                        // The single group closes at the last sample.
                        if (c + 1 == samples.Count) {
                            for (int ci = 0; ci < aktiveserie.constituents.Count; ci++) {
                                if (count[ci] == 0)
                                    sa.Lab[ci] = 0;
                                else
                                    sa.Lab[ci] = avelab[ci] / count[ci];
                            }
                            for (int si = 0; si < aktiveserie.Nw; si++) {
                                sa.Spect[si] = avespect[si] / step;
                            }
                            s.samples.Add(sa);
                            position++;
                        }
                    }
                }
                // Mn, Type and Source come from the active set after the samples are built.
                s.Mn = aktiveserie.Mn;
                s.Type = aktiveserie.Type;
                s.Source = aktiveserie.Source;
                // Positions become 1 to n in emitted order.
                for (int c = 0; c < s.samples.Count; c++) {
                    s.samples.ElementAt(c).Position = c + 1;
                }
                // Automatic naming: kind 0 with groupsize 0 gives the active name plus " x", one
                // resulting sample gives the first two characters of its name plus " " and Mn, and
                // otherwise those two characters plus "v " and Mn. A first name shorter than two
                // characters makes Substring throw and the method returns -1.
                if (remote) {
                    if (remote && kind == 0 && groupsize == 0)
                        s.Name = aktiveserie.Name + " x";
                    else if (remote && s.Ns == 1)
                        s.Name = s.samples.ElementAt(0).Name.Substring(0, 2) + " " + aktiveserie.Mn;
                    else if (remote)
                        s.Name = s.samples.ElementAt(0).Name.Substring(0, 2) + "v " + aktiveserie.Mn;
                    // No dialog is shown here; the set is appended, becomes the active set, and
                    // OnProjectSeriesMouseUp(true) is called.
                    s.Description = "";
                    if (aktiveserie != null && aktiveserie.Group != null) s.Group = aktiveserie.Group.Trim();
                    s.Created = DateTime.Now;
                    project.series.Add(s);
                    aktiveserie = s;
                    OnProjectSeriesMouseUp(true);
                }
                else {
                    // The Question dialog is set up as a naming form: myName holds the name,
                    // prefilled with " (ave)" appended, myID holds the description, and myGroups
                    // offers the group. The unused fields are hidden and two rows are collapsed to
                    // zero height.
                    Question question = new Question();
                    question.Title = "Add new sample set to project?";
                    question.SkipLbL.Content = "Sample set name:";
                    question.mySkip.Visibility = Visibility.Hidden;
                    question.myName.Visibility = Visibility.Visible;
                    question.myName.Focus();
                    question.myName.Text = aktiveserie.Name + " (ave)";
                    question.StartLbL.Content = "Description:";
                    question.myStart.Visibility = Visibility.Hidden;
                    question.myID.Visibility = Visibility.Visible;
                    question.GroupLbL.Content = "Group:";
                    question.GroupLbL.Visibility = Visibility.Visible;
                    question.myGroup.Visibility = Visibility.Hidden;
                    question.myGroup.Text = aktiveserie.Group;
                    question.myGroups.Visibility = Visibility.Visible;
                    // Group choices start with the empty string, then the active group and every
                    // non-null group in series, all trimmed; the HashSet drops duplicates.
                    var hsg = new HashSet<string> { "" };
                    if (aktiveserie != null && aktiveserie.Group != null) hsg.Add(aktiveserie.Group.Trim());
                    for (int c = 0; c < series.Count; c++) {
                        if (series.ElementAt(c).Group != null) hsg.Add(series.ElementAt(c).Group.Trim());
                    }
                    question.myGroups.ItemsSource = hsg;
                    if (aktiveserie != null && aktiveserie.Group != null) question.myGroups.SelectedItem = aktiveserie.Group;
                    else question.myGroups.SelectedIndex = 0;
                    question.r03.Height = new GridLength(0);
                    question.r05.Height = new GridLength(0);
                    question.c0.Width = new GridLength(150);
                    question.Width = 410;
                    question.ListLbL.Visibility = Visibility.Visible;
                    question.ListLbL.Content = "Sample sets in project:";
                    question.ListLbL.Margin = new System.Windows.Thickness(0, 10, 5, 5);
                    question.myListSC.Visibility = Visibility.Visible;
                    question.myListSC.Margin = new System.Windows.Thickness(0, 10, 5, 5);
                    question.checkname = true;
                    // The names of the existing sets are listed for reference, with checkname set
                    // to true.
                    for (int c = 0; c < project.series.Count; c++) {
                        question.myList.Children.Add(new TextBox { Text = project.series.ElementAt(c).Name, BorderThickness = new Thickness(0) });
                    }
                    // Only on confirmation is s added and made active; cancelling discards s, yet
                    // the method still returns 0.
                    if (question.ShowDialog().GetValueOrDefault()) {
                        s.Name = question.myName.Text;
                        s.Description = question.myID.Text;
                        s.Group = question.myGroups.Text;
                        s.Created = DateTime.Now;
                        project.series.Add(s);
                        aktiveserie = s;
                        OnProjectSeriesMouseUp(true);
                    }
                }
                return 0;
            }
            catch (Exception ex) {
                // Any exception is logged with its message and stack trace, the stack trace is
                // shown to the user, and -1 is returned.
                string log = ex.Message + "\n\n" + ex.StackTrace;
                WriteErrorLog(log);
                OnInformation(ex.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Menu handler that sorts into a new set.
        /// </summary>
        private void OnSortSamples(object sender, EventArgs e) {
            OnSortSamples(false);
        }

        /// <summary>
        /// Menu handler that reorders the active set itself.
        /// </summary>
        private void OnSortSamplesInplace(object sender, EventArgs e) {
            OnSortSamples(true);
        }

        /// <summary>
        /// Builds a sorted copy or reorders aktiveserie.samples in place, depending on inplace;
        /// cancelling the dialog or having nothing to sort returns without changes.
        /// </summary>
        private void OnSortSamples(bool inplace) {
            try {
                SortMenu sort_dlg = new SortMenu();
                // The index controls are capped at the constituent and wavelength counts of the
                // active set.
                sort_dlg.labv.Maximum = aktiveserie.Nc;
                sort_dlg.spect.Maximum = aktiveserie.Nw;
                // In-place mode collapses two dialog rows and disables the selected and all
                // choices.
                if (inplace) {
                    sort_dlg.r1.Height = new GridLength(0);
                    sort_dlg.r2.Height = new GridLength(0);
                    sort_dlg.Height = 310;
                    sort_dlg.selected.IsEnabled = false;
                    sort_dlg.all.IsEnabled = false;
                }
                // Sorting by lab value is enabled only when the set has constituents.
                if (aktiveserie.Nc > 0) {
                    sort_dlg.bylab.IsEnabled = true;
                    sort_dlg.labv.IsEnabled = true;
                }
                if (!sort_dlg.ShowDialog().GetValueOrDefault()) return;
                int selected = 0;
                for (int c = 0; c < aktiveserie.Ns; c++) {
                    if (aktiveserie.samples[c].Selected) selected++;
                }
                // With nothing selected and no range requested, the method returns silently.
                if (selected == 0 && !sort_dlg.range) return;
                // s is filled only for a new set; in place it stays unused.
                Serie s = new Serie();
                if (!inplace) {
                    s.Nw = aktiveserie.Nw;
                    s.Sw = aktiveserie.Sw;
                    s.Ew = aktiveserie.Ew;
                    s.Dc = aktiveserie.Dc;
                    s.xUnit = aktiveserie.xUnit;
                    s.yUnit = aktiveserie.yUnit;
                    s.Source = aktiveserie.Source;
                    s.Type = aktiveserie.Type;
                    for (int c = 0; c < aktiveserie.constituents.Count; c++) {
                        s.constituents.Add(aktiveserie.constituents.ElementAt(c));
                    }
                }
                // Either every sample or only the selected ones, in their current order.
                ObservableCollection<Sample> samples = new ObservableCollection<Sample>();
                if (sort_dlg.range) {
                    foreach (Sample sample in aktiveserie.samples) {
                        samples.Add(sample);
                    }
                }
                else {
                    foreach (Sample sample in aktiveserie.samples) {
                        if (sample.Selected) samples.Add(sample);
                    }
                }

                // Kinds 0 to 2 sort Name, Id or Sn in natural string order, 3 sorts by Datetime, 4
                // by the lab value at sort_dlg.index and 5 by the spectrum value at that index;
                // any other kind leaves the order unchanged.
                if (sort_dlg.reverse) {
                    if (sort_dlg.kind == 0)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderByDescending(i => i.Name, new CustomComparer<string>(CompareNatural)));
                    else if (sort_dlg.kind == 1)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderByDescending(i => i.Id, new CustomComparer<string>(CompareNatural)));
                    else if (sort_dlg.kind == 2)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderByDescending(i => i.Sn, new CustomComparer<string>(CompareNatural)));
                    else if (sort_dlg.kind == 3)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderByDescending(i => i.Datetime));
                    else if (sort_dlg.kind == 4)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderByDescending(i => i.Lab.ElementAt(sort_dlg.index)));
                    else if (sort_dlg.kind == 5)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderByDescending(i => i.Spect.ElementAt(sort_dlg.index)));
                }
                else {
                    if (sort_dlg.kind == 0)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderBy(i => i.Name, new CustomComparer<string>(CompareNatural)));
                    else if (sort_dlg.kind == 1)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderBy(i => i.Id, new CustomComparer<string>(CompareNatural)));
                    else if (sort_dlg.kind == 2)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderBy(i => i.Sn, new CustomComparer<string>(CompareNatural)));
                    else if (sort_dlg.kind == 3)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderBy(i => i.Datetime));
                    else if (sort_dlg.kind == 4)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderBy(i => i.Lab.ElementAt(sort_dlg.index)));
                    else if (sort_dlg.kind == 5)
                        samples = new ObservableCollection<Sample>(
                            samples.OrderBy(i => i.Spect.ElementAt(sort_dlg.index)));
                }
                // The new set receives the same Sample objects as the active set, so renumbering
                // Position here also changes Position on those samples as seen through the active
                // set.
                if (!inplace) {
                    wnc = aktiveserie.constituents.Count;
                    wnw = aktiveserie.Nw;
                    for (int c = 0; c < samples.Count; c++) {
                        s.samples.Add(samples.ElementAt(c));
                    }
                    s.Mn = aktiveserie.Mn;
                    for (int c = 0; c < s.samples.Count; c++) {
                        s.samples.ElementAt(c).Position = c + 1;
                    }
                    // Same naming form as for averaging, except that the name starts empty and the
                    // new set is not made active afterwards.
                    Question question = new Question();
                    question.Title = "Add new sample set to project?";
                    question.SkipLbL.Content = "Sample set name:";
                    question.mySkip.Visibility = Visibility.Hidden;
                    question.myName.Visibility = Visibility.Visible;
                    question.myName.Focus();
                    question.StartLbL.Content = "Description:";
                    question.myStart.Visibility = Visibility.Hidden;
                    question.myID.Visibility = Visibility.Visible;
                    question.GroupLbL.Content = "Group:";
                    question.GroupLbL.Visibility = Visibility.Visible;
                    question.myGroup.Visibility = Visibility.Hidden;
                    question.myGroups.Visibility = Visibility.Visible;
                    var hsg = new HashSet<string> { "" };
                    if (aktiveserie != null && aktiveserie.Group != null) hsg.Add(aktiveserie.Group.Trim());
                    for (int c = 0; c < series.Count; c++) {
                        if (series.ElementAt(c).Group != null) hsg.Add(series.ElementAt(c).Group.Trim());
                    }
                    question.myGroups.ItemsSource = hsg;
                    if (aktiveserie != null && aktiveserie.Group != null) question.myGroups.SelectedItem = aktiveserie.Group;
                    else question.myGroups.SelectedIndex = 0;
                    question.ListLbL.Visibility = Visibility.Visible;
                    question.ListLbL.Content = "Sample sets in project:";
                    question.ListLbL.Margin = new System.Windows.Thickness(0, 10, 5, 5);
                    question.myListSC.Visibility = Visibility.Visible;
                    question.myListSC.Margin = new System.Windows.Thickness(0, 10, 5, 5);
                    question.checkname = true;
                    question.r03.Height = new GridLength(0);
                    question.r05.Height = new GridLength(0);
                    question.c0.Width = new GridLength(150);
                    question.Width = 410;
                    for (int c = 0; c < project.series.Count; c++) {
                        question.myList.Children.Add(new TextBox { Text = project.series.ElementAt(c).Name, BorderThickness = new Thickness(0) });
                    }
                    // On confirmation the set is appended to the project; cancelling discards it.
                    if (question.ShowDialog().GetValueOrDefault()) {
                        s.Name = question.myName.Text;
                        s.Description = question.myID.Text;
                        s.Group = question.myGroups.Text;
                        s.Created = DateTime.Now;
                        project.series.Add(s);
                    }
                }
                else {
                    // In the in-place case with only selected samples sorted, the sorted samples
                    // fill the slots of the selected ones and unselected samples keep their place.
                    List<Sample> order = new List<Sample>();
                    // next walks the sorted list; each slot in the active set that took part in
                    // the sort gets the next sorted sample. Example: A (selected), B, C
                    // (selected), sorted as C then A, gives C, B, A.
                    int next = 0;
                    foreach (Sample sample in aktiveserie.samples) {
                        if (sort_dlg.range || sample.Selected) order.Add(samples.ElementAt(next++));
                        else order.Add(sample);
                    }
                    // The active collection is cleared and refilled in the new order, with
                    // positions set to 1 to n.
                    aktiveserie.samples.Clear();
                    for (int c = 0; c < order.Count; c++) {
                        aktiveserie.samples.Add(order.ElementAt(c));
                        aktiveserie.samples.ElementAt(c).Position = c + 1;
                    }
                }
            }
            catch (Exception ex) {
                // Errors are logged and shown as in averaging, but this method has no return
                // value.
                string log = ex.Message + "\n\n" + ex.StackTrace;
                WriteErrorLog(log);
                OnInformation(ex.StackTrace);
            }
        }
    }
}
