/*
 * Drives the duplicate-finding and RMS views of the main window: a grid-sorting handler, two setup
 * handlers that switch the right-hand panel between the duplicate and RMS layouts, and the
 * grouping that fills RMSdg with duplicate positions. OnFindDuplicates and OnRMSSamples each show
 * the RMS panel, clear RMSdg's columns and rebind the shared Calculate and Stop buttons, then run
 * their calculation. The duplicate search copies aktiveserie.samples, sorts the copy by the chosen
 * key, groups adjacent samples with equal keys and writes rows of up to eight positions.
 * OnDuplRemove later reads those same rows back to flag samples as deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarteTix
{
    public partial class MainWindow
    {
        private void OnSortSamplesDG(object sender, System.Windows.Controls.DataGridSortingEventArgs e)
        {
            // The column index is read now because the rest of the work is queued on the
            // dispatcher and runs only after this handler has returned.
            int pos = e.Column.DisplayIndex;
            this.Dispatcher.BeginInvoke(new Action(() => {
                System.Windows.Controls.DataGrid dataGrid = sender as System.Windows.Controls.DataGrid;
                // The grid's current items are copied in their displayed order. Columns without a
                // sort rule below keep this order, though their header mark still toggles.
                System.Collections.ObjectModel.ObservableCollection<Sample> sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>();
                for (int i = 0; i < dataGrid.Items.Count; ++i)
                {
                    sortedList.Add(dataGrid.Items[i] as Sample);
                }

                string descendingMark = "▼";
                string ascendingMark = "▲";
                // Strips the sort marks from every other column so that only the clicked column
                // carries one.
                for (int j = 0; j < dataGrid.Columns.Count; ++j)
                {
                    // Clear current sort descriptions
                    if (j != pos)
                    {
                        string header = dataGrid.Columns[j].Header.ToString().Replace(" " + ascendingMark, "");
                        dataGrid.Columns[j].Header = header.Replace(" " + descendingMark, "");
                    }
                }

                // Apply new sorting descriptions.
                if (dataGrid.Columns[pos].Header.ToString().Contains(" " + ascendingMark))
                {
                    // Only columns 2, 5, 6 and 7 are re-sorted, on Name, Code, Sn and Id, with the
                    // natural string comparison.
                    if (pos == 2)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderByDescending(f => f.Name, new CustomComparer<string>((a, b) => CompareNatural(a, b))));
                    else if (pos == 5)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderByDescending(f => f.Code, new CustomComparer<string>((a, b) => CompareNatural(a, b))));
                    else if (pos == 6)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderByDescending(f => f.Sn, new CustomComparer<string>((a, b) => CompareNatural(a, b))));
                    else if (pos == 7)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderByDescending(f => f.Id, new CustomComparer<string>((a, b) => CompareNatural(a, b))));

                    // For a two-line header the mark goes in front of each line break. For example
                    // "Name ▲\r\nunit" becomes "Name ▲ ▼\r\nunit", and removing " ▲" then leaves
                    // "Name ▼\r\nunit".
                    if (dataGrid.Columns[pos].Header.ToString().Contains("\r\n"))
                    {
                        string header = dataGrid.Columns[pos].Header.ToString().Replace("\r\n", " " + descendingMark + "\r\n");
                        dataGrid.Columns[pos].Header = header.Replace(" " + ascendingMark, "");
                    }
                    else
                    {
                        // For a one-line header the old mark is removed and the new one is
                        // appended, so "Name ▲" becomes "Name ▼".
                        string header = dataGrid.Columns[pos].Header.ToString().Replace(" " + ascendingMark, "");
                        dataGrid.Columns[pos].Header = header + " " + descendingMark;
                    }
                }
                else
                {
                    // A header without " ▲" (unmarked or "▼") sorts ascending. The first click on
                    // a column therefore sorts ascending, and later clicks alternate.
                    if (pos == 2)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderBy(f => f.Name, new CustomComparer<string>((a, b) => CompareNatural(a, b))));
                    else if (pos == 5)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderBy(f => f.Code, new CustomComparer<string>((a, b) => CompareNatural(a, b))));
                    else if (pos == 6)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderBy(f => f.Sn, new CustomComparer<string>((a, b) => CompareNatural(a, b))));
                    else if (pos == 7)
                        sortedList = new System.Collections.ObjectModel.ObservableCollection<Sample>(sortedList.OrderBy(f => f.Id, new CustomComparer<string>((a, b) => CompareNatural(a, b))));

                    if (dataGrid.Columns[pos].Header.ToString().Contains("\r\n"))
                    {
                        string header = dataGrid.Columns[pos].Header.ToString().Replace("\r\n", " " + ascendingMark + "\r\n");
                        dataGrid.Columns[pos].Header = header.Replace(" " + descendingMark, "");
                    }
                    else
                    {
                        string header = dataGrid.Columns[pos].Header.ToString().Replace(" " + descendingMark, "");
                        dataGrid.Columns[pos].Header = header + " " + ascendingMark;
                    }
                }
                dataGrid.AutoGenerateColumns = false;
                // The sorted copy replaces the grid's source, so the order is held by the
                // collection itself rather than by the grid's sort descriptions.
                dataGrid.ItemsSource = sortedList;

            }), null);
        }

        private void OnFindDuplicates(object sender, System.EventArgs e)
        {
            try
            {
                // RMSselected is briefly enabled so that RMSall can be checked, then disabled,
                // which forces the duplicate search onto all samples.
                RMSselected.IsEnabled = true;
                RMSall.IsChecked = true;
                RMSselected.IsEnabled = false;

                myRMSLeft.Visibility = System.Windows.Visibility.Visible;
                myTC_SamplesLeft.Visibility = System.Windows.Visibility.Hidden;
                RMSOutputGrid.Visibility = System.Windows.Visibility.Visible;

                RMSOutputGrid.Background = System.Windows.Media.Brushes.White;

                // The derivative list is refilled and index 2 ("1,6,6,1") is selected, although
                // the combo box is hidden further down in this mode.
                myRMSDerCB.ItemsSource = new List<string> { "0,0,1,1", "1,1,1,1", "1,6,6,1", "2,1,1,1", "2,6,6,1" };
                myRMSDerCB.SelectedIndex = 2;

                // Columns are removed from last to first, so no index shifts while removing.
                for (int z = RMSdg.Columns.Count; z > 0; z--)
                    RMSdg.Columns.RemoveAt(z - 1);

                RMSOGr10.Height = new System.Windows.GridLength(50);
                RMSOGr11.Height = new System.Windows.GridLength(30);
                RMSOGr12.Height = new System.Windows.GridLength(30);
                RMSOGr13.Height = new System.Windows.GridLength(30);
                RMSOGr14.Height = new System.Windows.GridLength(30);

                // button functions
                myRMSOutputStoppBtn.Click -= OnMyRMSNetStopp;
                myRMSOutputStoppBtn.Click -= OnMyRMSStopp;
                myRMSOutputStoppBtn.Click += OnMyRMSStopp;

                myRMSCalculateBtn.Click -= OnRMSNetCalculate;
                myRMSCalculateBtn.Click -= OnDeviationCalculate;
                myRMSCalculateBtn.Click -= OnRMSCalculate;
                myRMSCalculateBtn.Click -= OnFindDuplicates;
                // Calculate now calls this same setup handler, so pressing it rebuilds the whole
                // layout and searches again.
                myRMSCalculateBtn.Click += OnFindDuplicates;

                RMSRuleLbl2.Visibility = System.Windows.Visibility.Hidden;
                RMSgroupsize.Value = 2;
                RMSMeanLbl.Content = "Duplicates at positions:";
                myExclWater.Visibility = System.Windows.Visibility.Hidden;
                myRMSBox.Visibility = System.Windows.Visibility.Hidden;
                RMSgroupsize.Visibility = System.Windows.Visibility.Hidden;
                myRMSDerCB.Visibility = System.Windows.Visibility.Hidden;
                RMSMeanUnitLbl.Visibility = System.Windows.Visibility.Hidden;
                RMSOutputGrid2.Visibility = System.Windows.Visibility.Hidden;
                // Hides the RMS-only controls and shows RMSOutputGrid3 instead of RMSOutputGrid2,
                // which is the reverse of what OnRMSSamples sets.
                RMSOutputGrid3.Visibility = System.Windows.Visibility.Visible;

                OnFindDuplicates();
            }
            catch (Exception ec)
            {
                // Errors in the setup are both logged and shown to the user.
                string errTxt = ec.Message + "\n\n" + ec.StackTrace.ToString();
                WriteErrorLog(errTxt);
                OnInformation(ec.Message + "\n\n" + ec.StackTrace);
            }
        }

        private void OnFindDuplicates()
        {
            try
            {
                System.Collections.ObjectModel.ObservableCollection<Sample> samples = new System.Collections.ObjectModel.ObservableCollection<Sample>();
                // With no active series the method returns before touching the grid.
                if (aktiveserie == null) return;
                foreach (Sample sa in aktiveserie.samples)
                {
                    samples.Add(sa);
                }

                if (samples.Count > 0)
                {
                    // The sort key must match the key compared in the grouping loop below, so that
                    // equal keys sit next to each other. If neither mode is checked, the samples
                    // keep their order in the series.
                    if (DupBySample.IsChecked == true)
                    {
                        // Name mode sorts by Name, then by Id, date and Position. Only Name
                        // decides the grouping, so the extra keys just order positions within a
                        // group.
                        if (dupsamplename.IsChecked == true)
                            samples = new System.Collections.ObjectModel.ObservableCollection<Sample>(samples.OrderBy(i => i.Name, new CustomComparer<string>((a, b) => CompareNatural(a, b)))
                                .ThenBy(i => i.Id, new CustomComparer<string>((a, b) => CompareNatural(a, b)))
                                .ThenBy(i => i.Datetime)
                                .ThenBy(i => i.Position));
                        else if (dupsampledesc.IsChecked == true)
                            samples = new System.Collections.ObjectModel.ObservableCollection<Sample>(samples.OrderBy(i => i.Id, new CustomComparer<string>((a, b) => CompareNatural(a, b)))
                                .ThenBy(i => i.Datetime)
                                .ThenBy(i => i.Position));
                        else if (dupdate.IsChecked == true)
                            samples = new System.Collections.ObjectModel.ObservableCollection<Sample>(samples.OrderBy(i => i.Datetime)
                                .ThenBy(i => i.Position));
                    }
                    else if (DupBySpectra.IsChecked == true)
                    {
                        // Spectrum mode keys on only the 11th and 21st spectral values. A spectrum
                        // with fewer than 21 values throws, and the catch below logs the error.
                        samples = new System.Collections.ObjectModel.ObservableCollection<Sample>(samples.OrderBy(i => i.Spect[10])
                                .ThenBy(i => i.Spect[20]));
                    }

                    // Shared fields wnc and wnw are refreshed from the active series here. They
                    // are not used further in this method.
                    wnc = aktiveserie.constituents.Count;
                    wnw = aktiveserie.Nw;
                    int j = 0;
                    // contents becomes the grid's source. Each string[9] is one row: index 0 holds
                    // the name and indexes 1 to 8 hold sample positions, matching the bindings
                    // "[0]" to "[8]".
                    System.Collections.Generic.List<string[]> contents = new System.Collections.Generic.List<string[]>(0);
                    string[] content = new string[9];
                    // spos collects the Position values of the current group, and j counts them.
                    System.Collections.Generic.List<int> spos = new System.Collections.Generic.List<int>(0);

                    int k;

                    // Columns are dropped only when exactly nine are present. This covers a direct
                    // call from OnCBDuplChecked, where the setup handler has not cleared them, and
                    // stops the nine columns being added twice.
                    if (RMSdg.Columns.Count == 9)
                    {
                        for (int z = 9; z > 0; z--)
                            RMSdg.Columns.RemoveAt(z - 1);
                    }
                    RMSdg.Columns.Add(AddDataGridTextColumn("Name", 200, true, "[0]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("1. Dupl.", 60, true, "[1]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("2. Dupl.", 60, true, "[2]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("3. Dupl.", 60, true, "[3]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("4. Dupl.", 60, true, "[4]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("5. Dupl.", 60, true, "[5]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("6. Dupl.", 60, true, "[6]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("7. Dupl.", 60, true, "[7]"));
                    RMSdg.Columns.Add(AddDataGridTextColumn("8. Dupl.", 60, true, "[8]"));
                    k = 0;
                    for (int i=0; i < samples.Count; i++)
                    {
                        // The first sample always opens a group.
                        if (i == 0)
                        {
                            spos.Add(samples.ElementAt(i).Position);
                        }
                        else
                        {
                            // The sample-name, description and date tests are all guarded by
                            // DupBySample, so those radio states do not split groups in
                            // spectrum mode.
                            if ((DupBySample.IsChecked == true &&
                                 dupsamplename.IsChecked == true &&
                                 samples.ElementAt(i).Name != samples.ElementAt(i - 1).Name) ||
                                (DupBySample.IsChecked == true &&
                                 dupsampledesc.IsChecked == true &&
                                 samples.ElementAt(i).Id != samples.ElementAt(i - 1).Id) ||
                                (DupBySample.IsChecked == true &&
                                 dupdate.IsChecked == true &&
                                 samples.ElementAt(i).Datetime != samples.ElementAt(i - 1).Datetime) ||
                                    (DupBySpectra.IsChecked == true &&
                                    (Math.Abs(samples.ElementAt(i).Spect[20] - samples.ElementAt(i - 1).Spect[20]) > 1e-7 ||
                                    Math.Abs(samples.ElementAt(i).Spect[10] - samples.ElementAt(i - 1).Spect[10]) > 1e-7)))
                            {
                                // Only groups of two or more samples become rows. A single sample
                                // is dropped.
                                if (j > 1)
                                {
                                    content = new string[9];
                                    // The row is named after the group's last sample, which is the
                                    // one just before the boundary.
                                    content[0] = samples.ElementAt(i - 1).Name;
                                    k = 0;
                                    for (int z = 0; z < j; z++)
                                    {
                                        k++;
                                        content[k] = spos[z].ToString();
                                        // Every eighth position fills a row, and the next
                                        // positions go to a "(cont.)" row. For example, 10
                                        // positions give one full row plus a row with 2 positions.
                                        // Exactly 8 positions leave k at 0, so no empty extra row
                                        // is added.
                                        if (k % 8 == 0)
                                        {
                                            contents.Add(content);
                                            content = new string[9];
                                            content[0] = samples.ElementAt(i - 1).Name + " (cont.)";
                                            k = 0;
                                        }
                                    }
                                    if (k > 0)
                                        contents.Add(content);
                                }
                                // The current sample starts the next group. j is set to 0 here and
                                // reaches 1 through the increment after the if.
                                j = 0;
                                spos.Clear();
                                spos.Add(samples.ElementAt(i).Position);
                            }
                            else
                            {
                                spos.Add(samples.ElementAt(i).Position);
                            }
                        }
                        j++;
                    }

                    // The last group has no boundary after it, so it is written out here in the
                    // same way, named after the final sample.
                    if (j > 1)
                    {
                        content = new string[9];
                        content[0] = samples.ElementAt(samples.Count - 1).Name;
                        k = 0;
                        for (int z = 0; z < j; z++)
                        {
                            k++;
                            content[k] = spos[z].ToString();
                            if (k % 8 == 0)
                            {
                                contents.Add(content);
                                content = new string[9];
                                content[0] = samples.ElementAt(samples.Count - 1).Name + " (cont.)";
                                k = 0;
                            }
                        }
                        if (k > 0)
                            contents.Add(content);
                    }

                    RMSSampleSet.Text = aktiveserie.Name;
                    RMSSampleSetLbl.Content = "Sample set:";
                    // The source is cleared before the new list is set, so the grid binds to the
                    // rebuilt rows.
                    RMSdg.ItemsSource = null;
                    RMSdg.AutoGenerateColumns = false;
                    RMSdg.ItemsSource = contents;
                }
                else
                {
                    // This branch is reached only when the series has no samples. A series with
                    // samples but no duplicates simply shows an empty grid.
                    OnInformation("No duplicates found");
                }
            }
            catch (Exception e)
            {
                // Errors in the search are logged but not shown to the user.
                string errTxt = e.Message + "\n\n" + e.StackTrace.ToString();
                WriteErrorLog(errTxt);
            }
        }

        private void OnCBDuplChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sample mode enables the name, description and date choices, and spectrum mode
            // disables them. The null checks cover the event firing while the window's XAML is
            // still loading, before those controls exist.
            if (sender == DupBySample)
            {
                if (dupsamplename != null)
                    dupsamplename.IsEnabled = true;
                if (dupsampledesc != null)
                    dupsampledesc.IsEnabled = true;
                if (dupdate != null)
                    dupdate.IsEnabled = true;
            }
            else if (sender == DupBySpectra)
            {
                if (dupsamplename != null)
                    dupsamplename.IsEnabled = false; 
                if (dupsampledesc != null)
                    dupsampledesc.IsEnabled = false; 
                if (dupdate != null)
                    dupdate.IsEnabled = false;
            }
            // A change of mode reruns the search straight away without the setup handler.
            OnFindDuplicates();
        }

        private void OnDuplAverage(object sender, System.EventArgs e)
        {
            OnAverageSamples(true, false, 0, 0);
        }

        private void OnDuplRemove(object sender, System.EventArgs e)
        {
            // Each sample is matched against every position in every row of RMSdg.
            foreach (Sample sa in aktiveserie.samples)
            {
                for (int i = 0; i < RMSdg.Items.Count; ++i)
                {
                    for (int j = 1; j < 9; ++j)
                    {
                        // Column 1 is skipped whenever a row's name cell is set, and every row
                        // built by OnFindDuplicates has one, "(cont.)" rows included. So the first
                        // position of each row keeps its sample. For example, the row
                        // ["A","3","7","9"] flags positions 7 and 9 but not 3.
                        if ((RMSdg.Items[i] as string[])[0] != null && j == 1)
                            continue;
                        // Positions are parsed back from the displayed strings and compared with
                        // Position. Matching samples are deselected and flagged as deleted, not
                        // removed from the list.
                        if ((RMSdg.Items[i] as string[])[j] != null && 
                            sa.Position == Int16.Parse((RMSdg.Items[i] as string[])[j]))
                        {
                            sa.Selected = false;
                            sa.Deleted = true;
                        }
                    }
                }
            }

            // Switches back from the RMS panel to the sample panel.
            myRMSLeft.Visibility = System.Windows.Visibility.Hidden;
            RMSOutputGrid.Visibility = System.Windows.Visibility.Hidden;
            myTC_SamplesLeft.Visibility = System.Windows.Visibility.Visible;
        }

        private void OnRMSSamples(object sender, System.EventArgs e)
        {
            try
            {
                RMSselected.IsEnabled = true;

                int c = 0;
                // Counts the selected samples among the first Ns of the series.
                for (int i = 0; i < aktiveserie.Ns; ++i)
                {
                    if (aktiveserie.samples[i].Selected)
                        ++c;
                }
                
                // With fewer than two samples selected, RMS is forced onto all samples and the
                // "selected" choice is disabled. Otherwise RMSselected stays enabled from the line
                // above.
                if (c < 2)
                {
                    RMSall.IsChecked = true;
                    RMSselected.IsEnabled = false;
                }
            
                myRMSLeft.Visibility = System.Windows.Visibility.Visible;

                myTC_SamplesLeft.Visibility = System.Windows.Visibility.Hidden;

                RMSOutputGrid.Visibility = System.Windows.Visibility.Visible;

                RMSOutputGrid.Background = System.Windows.Media.Brushes.White;

                myRMSDerCB.ItemsSource = new List<string> { "0,0,1,1", "1,1,1,1", "1,6,6,1", "2,1,1,1", "2,6,6,1" };
                myRMSDerCB.SelectedIndex = 2;

                for (int z = RMSdg.Columns.Count; z > 0; z--)
                    RMSdg.Columns.RemoveAt(z - 1);

                RMSOGr10.Height = new System.Windows.GridLength(50);
                RMSOGr11.Height = new System.Windows.GridLength(30);
                RMSOGr12.Height = new System.Windows.GridLength(30);
                RMSOGr13.Height = new System.Windows.GridLength(30);
                RMSOGr14.Height = new System.Windows.GridLength(30);

                // button functions
                myRMSOutputStoppBtn.Click -= OnMyRMSNetStopp;
                myRMSOutputStoppBtn.Click -= OnMyRMSStopp;
                myRMSOutputStoppBtn.Click += OnMyRMSStopp;

                myRMSCalculateBtn.Click -= OnRMSNetCalculate;
                myRMSCalculateBtn.Click -= OnDeviationCalculate;
                // The same remove-then-add pattern as in OnFindDuplicates leaves OnRMSCalculate as
                // the only Calculate handler.
                myRMSCalculateBtn.Click -= OnFindDuplicates;
                myRMSCalculateBtn.Click -= OnRMSCalculate;
                myRMSCalculateBtn.Click += OnRMSCalculate;

                RMSRuleLbl2.Visibility = System.Windows.Visibility.Hidden;
                RMSgroupsize.Value = 2;
                RMSMeanLbl.Content = "Mean RMS:";
                myExclWater.Visibility = System.Windows.Visibility.Hidden;
                // Shows the RMS-only controls and RMSOutputGrid2, and hides RMSOutputGrid3, which
                // reverses the duplicate layout.
                myRMSBox.Visibility = System.Windows.Visibility.Visible;
                RMSgroupsize.Visibility = System.Windows.Visibility.Visible;
                myRMSDerCB.Visibility = System.Windows.Visibility.Visible;
                RMSMeanUnitLbl.Visibility = System.Windows.Visibility.Visible;
                RMSOutputGrid2.Visibility = System.Windows.Visibility.Visible;
                RMSOutputGrid3.Visibility = System.Windows.Visibility.Hidden;

                OnRMSCalculate();
            }
            catch (Exception ec)
            {
                string errTxt = ec.Message + "\n\n" + ec.StackTrace.ToString();
                WriteErrorLog(errTxt);
                OnInformation(ec.Message + "\n\n" + ec.StackTrace);
            }
        }

        private void OnRMSCalculate(object sender, System.EventArgs e)
        {
            // The button handler only forwards to the parameterless calculation.
            OnRMSCalculate();
        }

    }
}
