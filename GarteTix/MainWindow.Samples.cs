/*
 * Two sample tools of the main window live here. The net RMS view reuses the shared RMS panel.
 * OnRMSNetSamples sets up that panel, rewires its buttons to the net handlers and runs
 * OnRMSNetCalculate. OnRMSNetCalculate groups the samples in RMSSamples, averages each group's
 * spectra, lists each sample's root mean square distance to its group mean in RMSdg and shows a
 * pooled value. OnReferenceAdd takes lab values from a ReferenceDataAdd dialog, adds constituents
 * to aktiveserie where needed, writes the values into each sample's Lab array on a background task
 * and rebuilds the lab columns of mySampleData. The import loop and the progress dialog's cancel
 * handler share the stopped flag.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow {
        /// <summary>
        /// Entry point of the net RMS view. It resets the screen, sets the panel to all samples,
        /// fills the myRMSDerCB choices and calculates at once, so the grid is already filled when
        /// the panel appears.
        /// </summary>
        private void OnRMSNetSamples(object sender, EventArgs e)
        {
            try {
                ClearScreen();
                // Only the all-samples mode is offered here, so the selected-samples option is
                // disabled.
                RMSall.IsChecked = true;
                RMSselected.IsEnabled = false;
                myRMSLeft.Visibility = Visibility.Visible;
                RMSOutputGrid.Visibility = Visibility.Visible;
                RMSOutputGrid.Background = Brushes.White;
                // Each entry is four comma-separated integers. OnRMSNetCalculate parses them and
                // hands them to nmdl.ISIableit. The entry at index 0 is not parsed; it means the
                // raw spectra are used.
                myRMSDerCB.ItemsSource = new List<string> { "0,0,1,1", "1,1,1,1", "1,6,6,1", "2,1,1,1", "2,6,6,1" };
                myRMSDerCB.SelectedIndex = 0;
                // The stop and calculate buttons are shared with other RMS-type views. Every known
                // handler is removed before the net one is added, so only the net handler of this
                // set stays attached, even when this method runs repeatedly. Removing a handler
                // that is not attached does nothing. Without this step one click could start
                // several calculations.
                myRMSOutputStoppBtn.Click -= OnMyRMSStopp;
                myRMSOutputStoppBtn.Click -= OnMyRMSNetStopp;
                myRMSOutputStoppBtn.Click += OnMyRMSNetStopp;
                myRMSCalculateBtn.Click -= OnRMSCalculate;
                myRMSCalculateBtn.Click -= OnDeviationCalculate;
                myRMSCalculateBtn.Click -= OnFindDuplicates;
                myRMSCalculateBtn.Click -= OnRMSNetCalculate;
                myRMSCalculateBtn.Click += OnRMSNetCalculate;
                // Columns are removed from the end so the remaining indices stay valid while the
                // collection shrinks.
                for (int i = RMSdg.Columns.Count; i > 0; i--)
                    RMSdg.Columns.RemoveAt(i - 1);
                // These are the output grid's row heights for this view; other views set their
                // own.
                RMSOGr10.Height = new GridLength(50);
                RMSOGr11.Height = new GridLength(30);
                RMSOGr12.Height = new GridLength(30);
                RMSOGr13.Height = new GridLength(30);
                RMSOGr14.Height = new GridLength(30);
                RMSRuleLbl2.Visibility = Visibility.Hidden;
                // A group size of 2 is the default block length for position grouping, which
                // applies when RMSbyname is not checked.
                RMSgroupsize.Value = 2;
                RMSMeanLbl.Content = "Mean RMS:";
                myExclWater.Visibility = Visibility.Hidden;
                myRMSBox.Visibility = Visibility.Visible;
                RMSgroupsize.Visibility = Visibility.Visible;
                myRMSDerCB.Visibility = Visibility.Visible;
                RMSMeanUnitLbl.Visibility = Visibility.Visible;
                RMSOutputGrid2.Visibility = Visibility.Visible;
                RMSOutputGrid3.Visibility = Visibility.Hidden;
                // Runs the calculation directly, without a click, so the view opens with results.
                OnRMSNetCalculate();
            }
            catch (Exception ex)
            {
                // The log gets the message and the stack trace, and the user sees both. If a step
                // above throws, the panel can be left partly set up.
                string msg = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(msg);
                OnInformation(ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// This click wrapper lets the button and OnRMSNetSamples run the same calculation.
        /// </summary>
        private void OnRMSNetCalculate(object sender, EventArgs e)
        {
            OnRMSNetCalculate();
        }
        /// <summary>
        /// Scores each sample spectrum against the mean of its group. A group is either a run of
        /// samples with equal Name after sorting, or a block of RMSgroupsize consecutive samples by
        /// Position. A group's mean is finished at its last member. The group's rows are scored
        /// when the next group begins, or after the loop for the last group.
        /// </summary>
        private void OnRMSNetCalculate()
        {
            try
            {
                for (int i = RMSdg.Columns.Count; i > 0; i--)
                    RMSdg.Columns.RemoveAt(i - 1);
                RMSdg.Columns.Add(AddDataGridTextColumn("Sample", 150, true, "[0]"));
                RMSdg.ItemsSource = null;
                // This runs only when the primary selection is a Serie. Otherwise the grid keeps
                // just the Sample column and no rows.
                if (NetSeries.SelectedItem is Serie)
                {
                    int len_wnc = 0;
                    int len_wnw = 0;
                    HashSet<string> ids = new HashSet<string>();
                    // The row count sums Ns over all selected series. The spectrum width is read
                    // from the primary selection on every pass, so every selected series is
                    // handled with that width. ids holds each selected series name once, and its
                    // order sets the result columns.
                    for (int s = 0; s < NetSeries.SelectedItems.Count; s++)
                    {
                        len_wnc += (NetSeries.SelectedItems[s] as Serie).Ns;
                        len_wnw = (NetSeries.SelectedItem as Serie).Nw;
                        ids.Add((NetSeries.SelectedItems[s] as Serie).Name);
                    }
                    // Spect has one row per sample and one column per spectral point. mittelwert
                    // holds the running sum of the current group, and target holds the finished
                    // mean of the last completed group.
                    float[,] Spect = new float[len_wnc, len_wnw];
                    float[] mittelwert = new float[len_wnw];
                    float[] target = new float[len_wnw];
                    // Sorting by name, with Position as tie-breaker, keeps samples of the same
                    // name next to each other. The name grouping below needs this because it only
                    // compares each sample with its neighbour.
                    if (RMSbyname.IsChecked == true)
                        RMSSamples = new ObservableCollection<Sample>(RMSSamples.OrderBy(i => i.Name, new CustomComparer<string>((x, y) => CompareNatural(x, y))).ThenBy(i=>i.Position));
                    else
                        RMSSamples = new ObservableCollection<Sample>(RMSSamples.OrderBy(i => i.Position));
                    // Example: "1,6,6,1" gives d1 = 1, d2 = 6, d3 = 6 and d4 = 1. These are passed
                    // with the spectrum length to nmdl.ISIableit, and its result replaces the
                    // copied row.
                    if (myRMSDerCB.SelectedIndex != 0)
                    {
                        string a = myRMSDerCB.SelectedValue.ToString();
                        string[] dvals = a.Split(',');
                        short d1, d2, d3, d4;
                        d1 = Int16.Parse(dvals[0]);
                        d2 = Int16.Parse(dvals[1]);
                        d3 = Int16.Parse(dvals[2]);
                        d4 = Int16.Parse(dvals[3]);
                        // Each sample's spectrum is copied into raws, transformed and written to
                        // row i of Spect, so row order follows the sorted RMSSamples.
                        for (int i = 0; i < RMSSamples.Count; i++)
                        {
                            float[] raws = new float[len_wnw];
                            for (int j = 0; j < len_wnw; j++)
                            {
                                raws[j] = RMSSamples.ElementAt(i).Spect.ElementAt(j);
                            }
                            raws = nmdl.ISIableit(raws, d1, d2, d3, d4, len_wnw);
                            for (int j = 0; j < len_wnw; j++)
                            {
                                Spect[i, j] = raws[j];
                            }
                        }

                    }
                    else
                    {
                        // At index 0 the spectra are copied unchanged.
                        for (int i = 0; i < RMSSamples.Count; i++)
                        {
                            for (int j = 0; j < len_wnw; j++)
                            {
                                Spect[i, j] = RMSSamples.ElementAt(i).Spect.ElementAt(j);
                            }
                        }
                    }
                    wnc = 0;
                    wnw = len_wnw;

                    int counter = 0;
                    float diff = 0;
                    // items collects one string array per group. Element 0 is the group label.
                    // Element k + 1 holds the tab-separated RMS values of the samples whose Id
                    // equals ids[k]. Differenzen keeps every single RMS value for the pooled
                    // result.
                    List<string[]> items = new List<string[]>(0);
                    string[] itm = new string[9];
                    List<double> Differenzen = new List<double>(0);
                    for (int i = RMSdg.Columns.Count; i > 0; i--)
                        RMSdg.Columns.RemoveAt(i - 1);
                    RMSdg.Columns.Add(AddDataGridTextColumn("Sample", 150, true, "[0]"));
                    // Each selected series gets one column, bound by index "[k+1]" into each items
                    // row; this matches the pos lookup below.
                    for (int i = 0; i < ids.Count; i++)
                    {
                        RMSdg.Columns.Add(AddDataGridTextColumn(ids.ElementAt(i), 100, true, "[" + (i + 1).ToString() + "]", 0));
                    }
                    int pos = 0;
                    // When a new group starts, the counter samples before j, which form the
                    // previous group, are scored against target. target was finished on the
                    // previous pass. Then the sum is reset and sample j is added.
                    for (int j=0;j< RMSSamples.Count;j++)
                    {
                        if (RMSbyname.IsChecked == true)
                        {
                            // A new name group starts at the first sample or where the name
                            // differs from the previous sample's name.
                            if (j==0 || RMSSamples.ElementAt(j).Name != (RMSSamples.ElementAt(j-1).Name))
                            {
                                if (counter != 0)
                                {
                                    itm = new string[ids.Count + 1];
                                    // The row label is the name the whole group shares.
                                    itm[0] = RMSSamples.ElementAt(j - 1).Name;
                                    pos = 0;
                                    for (int i = j - counter; i < j; i++)
                                    {
                                        diff = 0;
                                        // diff sums the squared differences over all points.
                                        // Example with two points, each off by 0.001: diff = 2e-6,
                                        // diff / 2 = 1e-6, the square root is 0.001, and times
                                        // 1,000,000 it shows as "1000" µ OD.
                                        for (int k = 0; k < len_wnw; k++)
                                        {
                                            diff += (target[k] - Spect[i, k]) * (target[k] - Spect[i, k]);
                                        }
                                        // pos is the 1-based column of the series whose Name
                                        // equals the sample's Id. The value is appended to that
                                        // cell, so in one group the samples of each series show in
                                        // their own column.
                                        for (int k = 0; k < ids.Count; k++)
                                        {
                                            if (ids.ElementAt(k) == RMSSamples[i].Id)
                                                pos = k + 1;
                                        }
                                        // The "0" format rounds to whole µ OD for display, while
                                        // Differenzen keeps the unrounded value.
                                        itm[pos] += (Math.Sqrt(diff / len_wnw) * 1000000).ToString("0") + " \t";
                                        Differenzen.Add(Math.Sqrt(diff / len_wnw) * 1000000);
                                    }
                                    items.Add(itm);
                                }
                                for (int i = 0; i < len_wnw; i++)
                                {
                                    mittelwert[i] = 0;
                                }
                                counter = 0;
                            }
                        }
                        else
                        {
                            // In position mode a new block starts at every multiple of the group
                            // size. Example with size 2 and five samples: blocks start at j = 0, 2
                            // and 4. Rows 0–1 are scored at j = 2, rows 2–3 at j = 4, and row 4
                            // after the loop.
                            if ((j % (int)RMSgroupsize.Value) == 0)
                            {
                                if (counter != 0)
                                {
                                    itm = new string[ids.Count + 1];
                                    // The label is the first and last Position of the block, e.g.
                                    // "3 - 4".
                                    itm[0] = (RMSSamples.ElementAt(j - counter).Position).ToString() + " - " + (RMSSamples.ElementAt(j - 1).Position).ToString();
                                    pos = 0;
                                    for (int i = j - counter; i < j; i++)
                                    {
                                        diff = 0;
                                        for (int k = 0; k < len_wnw; k++)
                                        {
                                            diff += (target[k] - Spect[i, k]) * (target[k] - Spect[i, k]);
                                        }
                                        for (int k = 0; k < ids.Count; k++)
                                        {
                                            if (ids.ElementAt(k) == RMSSamples[i].Id)
                                                pos = k + 1;
                                        }
                                        itm[pos] += (Math.Sqrt(diff / len_wnw) * 1000000).ToString("0") + " \t";
                                        Differenzen.Add(Math.Sqrt(diff / len_wnw) * 1000000);
                                    }
                                    // A row is added only when a sample matched a series column.
                                    if (pos>0)
                                        items.Add(itm);
                                }
                                for (int i = 0; i < len_wnw; i++)
                                {
                                    mittelwert[i] = 0;
                                }
                                counter = 0;
                            }
                        }
                        // Sample j joins its group's running sum only after the previous group has
                        // been scored, so the reset above does not lose it.
                        for (int i = 0; i < len_wnw; i++)
                        {
                            mittelwert[i] = mittelwert[i] + Spect[j, i];
                        }
                        counter++;
                        // At a group's last member the sum is turned into the mean in target. The
                        // scoring at the next group start, or after the loop, reads it.
                        if (RMSbyname.IsChecked == true)
                        {
                            if ((j + 1) == RMSSamples.Count || RMSSamples.ElementAt(j).Name != RMSSamples.ElementAt(j + 1).Name)
                            {
                                for (int i = 0; i < len_wnw; i++)
                                {
                                    target[i] = mittelwert[i] / counter;
                                }
                            }
                        }
                        else
                        {
                            // A block ends at a multiple of the group size or at the last sample,
                            // so the final block can be shorter. In the five-sample example the
                            // last block holds only sample 4, so target equals its own spectrum
                            // and its RMS is 0.
                            if ((((j + 1) % (int)RMSgroupsize.Value) == 0) || ((j + 1) == RMSSamples.Count))
                            {
                                for (int i = 0; i < len_wnw; i++)
                                {
                                    target[i] = mittelwert[i] / counter;
                                }
                            }
                        }
                    }
                    // The loop scores a group only when the next one starts, so the last group is
                    // scored here; counter is its size.
                    if (counter != 0)
                    {
                        itm = new string[ids.Count + 1];
                        if (RMSbyname.IsChecked == true)
                            itm[0] = RMSSamples.ElementAt(RMSSamples.Count - 1).Name;
                        else
                            itm[0] = (RMSSamples.ElementAt(RMSSamples.Count - counter).Position).ToString() + " - " + (RMSSamples.ElementAt(RMSSamples.Count - 1).Position).ToString();
                        pos = 0;
                        for (int i = RMSSamples.Count - counter; i < RMSSamples.Count; i++)
                        {
                            diff = 0;
                            for (int k = 0; k < len_wnw; k++)
                            {
                                diff += (target[k] - Spect[i, k]) * (target[k] - Spect[i, k]);
                            }
                            for (int k = 0; k < ids.Count; k++)
                            {
                                if (ids.ElementAt(k) == RMSSamples[i].Id)
                                    pos = k + 1;
                            }
                            itm[pos] += (Math.Sqrt(diff / len_wnw) * 1000000).ToString("0") + " \t";
                            Differenzen.Add(Math.Sqrt(diff / len_wnw) * 1000000);
                        }
                        if(pos>0)
                            items.Add(itm);
                    }
                    // The pooled value is the square root of the mean of the squared RMS values,
                    // not the mean of the RMS values. Example: 1000 and 0 square to 1,000,000 and
                    // 0, the average is 500,000, and its root is about 707. With no samples,
                    // Average throws on the empty list and the catch below logs it.
                    for (int i = 0; i < Differenzen.Count; i++)
                    {
                        Differenzen[i] = Differenzen.ElementAt(i) * Differenzen.ElementAt(i);
                    }
                    myRMSBox.Text = Math.Sqrt(Differenzen.Average()).ToString("0");
                    RMSMeanUnitLbl.Content = "µ OD";
                    RMSSampleSet.Text = "";
                    RMSSampleSetLbl.Content = "Sample sets";
                    // ItemsSource is cleared, column generation is turned off, then the new list
                    // is set. The grid then shows rows only through the index-bound columns added
                    // above.
                    RMSdg.ItemsSource = null;
                    RMSdg.AutoGenerateColumns = false;
                    RMSdg.ItemsSource = items;
                }
            }
            catch (Exception ex)
            {
                string msg = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(msg);
                // The log gets the message and stack trace, but the error display gets only the
                // stack trace.
                OnError(ex.StackTrace);
            }
        }

        /// <summary>
        /// The stop handler of the net view hides the RMS panel and brings back the net graphics
        /// panel.
        /// </summary>
        private void OnMyRMSNetStopp(object sender, RoutedEventArgs e)
        {
            myRMSLeft.Visibility = Visibility.Hidden;
            RMSOutputGrid.Visibility = Visibility.Hidden;
            myNetGraphicsLeft.Visibility = Visibility.Visible;
            myNetGraphicsGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Imports lab values from a ReferenceDataAdd dialog into aktiveserie; nothing changes
        /// unless the dialog returns true. The method is async so the warning and progress dialogs
        /// can be awaited.
        /// </summary>
        async private void OnReferenceAdd(object sender, EventArgs e)
        {
            Serie _s = aktiveserie;
            ReferenceDataAdd dlg = new ReferenceDataAdd();
            if (dlg.ShowDialog() == true)
            {
                // lsl holds the imported rows. Each row's Pos is compared with sample names, and
                // its Items are the cell strings, one per dialog column.
                ObservableCollection<LabListe> lsl = dlg.lsl;
                int countca = 0;
                // With column headers, each header is matched by name to an existing constituent,
                // and each header with no match becomes a new constituent.
                if (dlg.ColHeadersLbL.IsChecked.Value)
                {
                    for (int k = 0; k < lsl.ElementAt(0).Items.Length; k++)
                    {
                        // With row headers, column 0 holds row labels and is not a data column.
                        if (dlg.RowHeadersLbL.IsChecked.Value && k == 0)
                            continue;
                        bool found = false;
                        for (int s = 0; s < aktiveserie.constituents.Count; s++)
                        {
                            string constn = aktiveserie.constituents.ElementAt(s).Name.Trim();
                            string colhn = dlg.datagrd.Columns[k].Header.ToString().Trim();
                            // A header that starts with "Col." and contains a newline keeps only
                            // the text after the first newline. Example: "Col. 2\nProtein" becomes
                            // "Protein", which is then compared with the constituent names.
                            if (colhn.StartsWith("Col.") && colhn.Contains("\n"))
                                colhn = colhn.Substring(colhn.IndexOf("\n") + 1);
                            if (!dlg.CaseSensitive)
                            {
                                constn = constn.ToLower();
                                colhn = colhn.ToLower();
                            }
                            if (constn == colhn)
                            {
                                found = true;
                            }
                        }
                        if (!found)
                        {
                            // A new constituent gets unit "%", the next Pos index and the active
                            // state.
                            Constituent c = new Constituent();
                            string colhn = dlg.datagrd.Columns[k].Header.ToString().Trim();
                            if (colhn.StartsWith("Col.") && colhn.Contains("\n"))
                                colhn = colhn.Substring(colhn.IndexOf("\n") + 1);
                            c.Name = colhn;
                            c.Unit = "%";
                            c.Pos = aktiveserie.constituents.Count;
                            c.Active = true;
                            aktiveserie.constituents.Add(c);
                            // Each sample's Lab array grows by one zero. This keeps Lab index q in
                            // line with constituent index q, which the writes below rely on.
                            for (int i = 0; i < aktiveserie.samples.Count; i++)
                            {
                                List<float> LabList = aktiveserie.samples.ElementAt(i).Lab.ToList();
                                LabList.Add(0);
                                aktiveserie.samples.ElementAt(i).Lab = LabList.ToArray();
                            }
                            countca++;
                        }
                    }
                }
                else
                {
                    // Without column headers, values go by position into the constituents. If the
                    // serie already has constituents, the user is asked first, and any answer
                    // other than the affirmative one ends the import.
                    if (aktiveserie.Nc > 0)
                    {
                        var ans = await this.ShowMessageAsync("Warning", "This operation will delete existing constituent data in this sample set!\n\nContinue?\n\nTo avoid replacing existing consituent data add a constituent name to the imported data before the import and mark 'match constituents'.", MessageDialogStyle.AffirmativeAndNegative);
                        if (ans != MessageDialogResult.Affirmative)
                            return;
                    }
                    // Constituents are added until there is one per data column. Example: 2
                    // existing constituents and 5 columns with row headers make 4 data columns, so
                    // "Const 1" and "Const 2" are added. The numbering follows countca, not the
                    // existing count.
                    int start = 0;
                    if (dlg.RowHeadersLbL.IsChecked.Value) start++;
                    while (aktiveserie.constituents.Count < lsl.ElementAt(0).Items.Length - start)
                    {
                        Constituent c = new Constituent();
                        c.Name = "Const " + (countca + 1);
                        c.Unit = "%";
                        c.Pos = aktiveserie.constituents.Count;
                        c.Active = true;
                        aktiveserie.constituents.Add(c);
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            List<float> LabList = aktiveserie.samples.ElementAt(i).Lab.ToList();
                            LabList.Add(0);
                            aktiveserie.samples.ElementAt(i).Lab = LabList.ToArray();
                        }
                        countca++;
                    }
                }
                // The progress dialog can be cancelled. ProgressDialogControllerCanceled is
                // attached for this import and detached afterwards.
                ProgressDialogController a = await this.ShowProgressAsync("Please Wait", "Processing samples ... ", true);
                ProgressDialogController controller = a;
                controller.Maximum = aktiveserie.samples.Count;
                controller.Canceled += ProgressDialogControllerCanceled;
                // The dialog settings and header texts are read here on the UI thread, because the
                // dialog's WPF controls cannot be used from the Task.Run thread.
                bool ColHeaders = dlg.ColHeadersLbL.IsChecked.Value;
                bool RowHeaders = dlg.RowHeadersLbL.IsChecked.Value;
                bool CaseSensitive = dlg.CaseSensitive;
                bool SampleMatch = dlg.SampleMatch;
                bool LabMatch = dlg.LabMatch;
                List<string> ColHeaderNames = new List<string>();
                for (int i = 0; i < dlg.datagrd.Columns.Count; i++)
                    ColHeaderNames.Add(dlg.datagrd.Columns[i].Header.ToString());
                int count = 0;
                // The matching runs on a thread pool thread. It writes straight into the Lab
                // arrays of aktiveserie's samples, and count is incremented there.
                await Task.Run(() =>
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        int pos = -1;
                        for (int j = 0; j < lsl.Count; j++)
                        {
                            // With column headers, row 0 of lsl is the header row and matches no
                            // sample.
                            if (ColHeaders && j == 0)
                                continue;
                            string s1 = aktiveserie.samples.ElementAt(i).Name.Trim();
                            string s2 = lsl.ElementAt(j).Pos.Trim();
                            if (!CaseSensitive)
                            {
                                s1 = s1.ToLower();
                                s2 = s2.ToLower();
                            }
                            // SampleMatch pairs a sample and a row by trimmed name, case-folded
                            // unless CaseSensitive. The first matching row is used, and the break
                            // ends the row search.
                            if (SampleMatch)
                            {
                                if (s1 == s2)
                                {
                                    // For each data cell, LabMatch writes it only into the
                                    // constituent whose name equals that column's header.
                                    // Otherwise the cell goes to Lab at its column index.
                                    for (int k = 0; k < lsl.ElementAt(j).Items.Length; k++)
                                    {
                                        if (RowHeaders && k == 0)
                                            continue;

                                        for (int q = 0; q < aktiveserie.constituents.Count; q++)
                                        {
                                            string c1 = aktiveserie.constituents.ElementAt(q).Name.Trim();
                                            string c2 = ColHeaderNames[k];
                                            if (c2.StartsWith("Col.") && c2.Contains("\n"))
                                                c2 = c2.Substring(c2.IndexOf("\n") + 1);
                                            if (!CaseSensitive)
                                            {
                                                c1 = c1.ToLower();
                                                c2 = c2.ToLower();
                                            }

                                            if (LabMatch)
                                            {
                                                if (c1 == c2)
                                                {
                                                    System.Globalization.CultureInfo cul = System.Globalization.CultureInfo.InvariantCulture;
                                                    cul = System.Globalization.CultureInfo.CurrentCulture;
                                                    double _h = 0;
                                                    // Commas are replaced with dots, so "1,5" is parsed
                                                    // as 1.5 under the invariant culture. If parsing
                                                    // fails, _h is 0 here; in the positional branch it
                                                    // is set to miss.
                                                    if (!double.TryParse(lsl.ElementAt(j).Items[k].Replace(",", "."), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out _h))
                                                    {
                                                    }
                                                    aktiveserie.samples.ElementAt(i).Lab[q] = (float)_h;
                                                    count++;
                                                }

                                            }
                                            else
                                            {
                                                // Position mapping: column k goes to Lab[k - 1] with
                                                // row headers, else to Lab[k]. count rises on every
                                                // write, once per pass of the constituent loop.
                                                int l = k;
                                                if (RowHeaders) l--;
                                                System.Globalization.CultureInfo cul = System.Globalization.CultureInfo.InvariantCulture;
                                                cul = System.Globalization.CultureInfo.CurrentCulture;
                                                double _h = 0;
                                                if (!double.TryParse(lsl.ElementAt(j).Items[k].Replace(",", "."), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out _h))
                                                {
                                                }
                                                aktiveserie.samples.ElementAt(i).Lab[l] = (float)_h;
                                                count++;
                                            }
                                        }
                                    }
                                    pos = j;
                                    break;
                                }
                            }
                            else
                            {
                                // Without SampleMatch, rows are paired by order. Sample i takes
                                // row i + 1 when row 0 is a header row, otherwise row i. Example:
                                // with column headers, sample 0 reads row 1.
                                if ((((i == j - 1) && ColHeaders) || (!ColHeaders && i == j)))
                                {
                                    for (int k = 0; k < lsl.ElementAt(j).Items.Length; k++)
                                    {
                                        if (RowHeaders && k == 0)
                                            continue;

                                        for (int l = 0; l < aktiveserie.constituents.Count; l++)
                                        {
                                            string c1 = aktiveserie.constituents.ElementAt(l).Name.Trim();
                                            string c2 = ColHeaderNames[k];
                                            if (c2.StartsWith("Col.") && c2.Contains("\n"))
                                                c2 = c2.Substring(c2.IndexOf("\n") + 1);
                                            if (!CaseSensitive)
                                            {
                                                c1 = c1.ToLower();
                                                c2 = c2.ToLower();
                                            }
                                            if (LabMatch)
                                            {
                                                if (c1 == c2)
                                                {
                                                    System.Globalization.CultureInfo cul = System.Globalization.CultureInfo.InvariantCulture;
                                                    cul = System.Globalization.CultureInfo.CurrentCulture;
                                                    // In the order-paired branch, a cell that fails to
                                                    // parse is stored as miss, not 0.
                                                    double _h = miss;
                                                    if (!double.TryParse(lsl.ElementAt(j).Items[k].Replace(",", "."), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out _h))
                                                    {
                                                        _h = miss;
                                                    }
                                                    aktiveserie.samples.ElementAt(i).Lab[l] = (float)_h;
                                                    count++;
                                                }
                                            }
                                            else
                                            {
                                                int l1 = k;
                                                if (RowHeaders) l1--;
                                                System.Globalization.CultureInfo cul = System.Globalization.CultureInfo.InvariantCulture;
                                                cul = System.Globalization.CultureInfo.CurrentCulture;
                                                double _h = miss;
                                                if (!double.TryParse(lsl.ElementAt(j).Items[k].Replace(",", "."), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out _h))
                                                {
                                                    _h = miss;
                                                }
                                                aktiveserie.samples.ElementAt(i).Lab[l1] = (float)_h;
                                                count++;
                                            }

                                        }
                                    }
                                    pos = j;
                                    break;
                                }
                            }
                        }
                        if (pos > -1)
                        {
                            bool succ = false;
                            for (int si=i;si< aktiveserie.samples.Count; si++)
                            {
                                if (aktiveserie.samples[si].Name == aktiveserie.samples[i].Name)
                                    succ = true;
                            }
                            if (!succ)
                                lsl.RemoveAt(pos);
                        }
                        // The text and progress are updated every tenth sample. Example: after
                        // index 9 the message reads "Processing sample 10/N" and the progress is
                        // set to 9.
                        if ((i + 1) % 10 == 0)
                        {
                            controller.SetMessage("Processing sample " + (i+1) + "/" + aktiveserie.samples.Count);
                        }
                        if ((i + 1) % 10 == 0)
                            controller.SetProgress(i);
                        // stopped is checked after each sample. Returning ends the task early, and
                        // the values already written stay.
                        if (stopped)
                            return;
                    }
                });
                // stopped is reset here so the next long operation does not stop at once.
                stopped = false;
                await controller.CloseAsync();
                controller.Canceled -= ProgressDialogControllerCanceled;
                // A count of 0 means no cell was written, so the grid and spc are left as they
                // are.
                if (count == 0)

                    OnInformation("No lab data updated.");
                else
                {
                    // The first 8 columns of mySampleData stay. All lab columns after them are
                    // removed and rebuilt from the current constituent list, so new constituents
                    // get columns too.
                    for (int i = mySampleData.Columns.Count; i > 8; i--)
                        mySampleData.Columns.RemoveAt(i - 1);
                    for (int i = 0; i < aktiveserie.constituents.Count; i++)
                    {
                        DataGridTextColumn col = new DataGridTextColumn();
                        // Each column binds Lab[i] through a DecimalConverter and cell style,
                        // using defaults[0].DecimalsResults decimals. The header shows name and
                        // unit on two lines. New columns start hidden.
                        var binding = new System.Windows.Data.Binding("Lab[" + i.ToString() + "]");

                        binding.Converter = new DecimalConverter(defaults[0].DecimalsResults);
                        col.Binding = binding;
                        col.Header = aktiveserie.constituents.ElementAt(i).Name + "\n[" + aktiveserie.constituents.ElementAt(i).Unit + "]";
                        col.Width = 80;
                        col.CellStyle = newCellStyle("Lab[" + i.ToString() + "]", defaults[0].DecimalsResults);
                        mySampleData.Columns.Add(col);
                        col.Visibility = Visibility.Hidden;
                    }
                    mySampleData.AutoGenerateColumns = false;
                    // Setting ItemsSource again shows the changed Lab values. spc is rebuilt from
                    // aktiveserie, and OnLabSelect runs before the summary message.
                    mySampleData.ItemsSource = aktiveserie.samples;
                    spc = Serie2spc(aktiveserie);
                    OnLabSelect();
                    AutoClosingMessageBox.Show(count + " lab data updated for " + countca + " new constituents.", "", 2000);
                }
            }
        }
    }
}
