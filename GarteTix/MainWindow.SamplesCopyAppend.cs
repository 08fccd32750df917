/*
 * Copies or appends lab samples between two sample series of the main window. OnSamplesCopy pushes
 * deep-cloned samples from the active series into a target chosen in a SelectSerie2 dialog, while
 * OnSamplesAppend pulls all samples of a chosen source series into the active series. Both set the
 * shared source and target fields and run the same checks: the target's data-point range must lie
 * inside the source's, and master-number mismatches are rejected or confirmed according to the
 * mySCDefault and mySCISI toggles. When the grids differ but share a step width, spectra are
 * trimmed by an index offset, and lab values are padded or remapped to the target's constituents.
 * Samples are then placed at the front or the end and positions renumbered; the append path also
 * adds grid columns, refreshes visible views and logs a history entry.
 */
namespace GarteTix {
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Linq;
    
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow {
        #region Methods

        /// <summary>
        ///     Function to copy samples.
        /// </summary>
        /// <param name="all">
        ///     The all.
        /// </param>
        async void OnSamplesCopy(bool all) {
            // When all is false only samples flagged Selected are taken; when true every sample of
            // the active series is. The chosen samples are deep-cloned into a scratch Serie, so
            // later edits to their lab arrays and spectra do not reach the active series.
            var sserie = new Serie();

            if (!all) {
                // Selected samples are counted first, so an empty selection stops before any
                // dialog is shown.
                int count1 = 0;

                for (int i = 0; i < aktiveserie.Ns; i++) {
                    if (aktiveserie.samples[i].Selected) {
                        count1++;
                    }
                }

                if (count1 == 0) {
                    OnInformation("No samples selected.");

                    return;
                }

                // Each selected sample is cloned through Accord's serializer, giving an
                // independent copy rather than a shared reference.
                foreach (Sample data in aktiveserie.samples) {
                    if (data.Selected) sserie.samples.Add(Accord.IO.Serializer.DeepClone(data));
                }
            }
            else {
                foreach (Sample data in aktiveserie.samples) {
                    sserie.samples.Add(Accord.IO.Serializer.DeepClone(data));
                }
            }

            // source is a field shared with OnSamplesAppend; here the active series is the source
            // and the dialog picks the target.
            source = aktiveserie;
            var ss_dlg = new SelectSerie2();
            var list = new List<string[]>();
            string cons = "";

            // For every series the dialog gets a row of name, sample count and master number, plus
            // a matching tgConst entry with that series' constituent names joined by newlines, so
            // row i and tgConst[i] describe the same series.
            for (int i = 0; i < series.Count; i++) {
                list.Add(new string[] { series.ElementAt(i).Name, series.ElementAt(i).Ns.ToString() ?? "", series.ElementAt(i).Mn });
                cons = "";

                for (int j = 0; j < series.ElementAt(i).Nc; j++) {
                    cons += series.ElementAt(i).constituents.ElementAt(j).Name + "\n";
                }

                ss_dlg.tgConst.Add(cons.Trim());
            }

            ss_dlg.list = list;

            ss_dlg.Title = "Choose target sample set";
            ss_dlg.serie.Text = aktiveserie.Name;
            cons = "";

            for (int j = 0; j < aktiveserie.Nc; j++) {
                cons += aktiveserie.constituents.ElementAt(j).Name + "\n";
            }

            // scConst holds the active series' constituent names, newline-separated and trimmed so
            // no trailing newline remains.
            ss_dlg.scConst = cons.Trim();

            int count = 0;

            foreach (Sample data in aktiveserie.samples) {
                if (data.Selected) count++;
            }

            // Shows selected over total, e.g. 3 selected out of 20 samples gives 3/20.
            ss_dlg.SourceCn.Text = count + "/" + aktiveserie.samples.Count;
            ss_dlg.Source.Text = aktiveserie.Mn;
            ss_dlg.Serie2LbL.Content = "Target";
            ss_dlg.TargetCn.Visibility = System.Windows.Visibility.Hidden;
            // left2right tells the dialog the transfer runs from the active series to the chosen
            // one; OnSamplesAppend sets it false.
            ss_dlg.left2right = true;
            ss_dlg.Display();
            string selected = "";

            // Cancelling the dialog returns before any series is touched.
            if (ss_dlg.ShowDialog().GetValueOrDefault()) {
                selected = ss_dlg.selected;
            }
            else return;

            // Looks up the chosen series by name; if several share the name, the last one wins.
            for (int i = 0; i < series.Count; i++) {
                if (series.ElementAt(i).Name == selected)
                    target = series.ElementAt(i);
            }

            // The target's range must lie inside the source's: a start point below the source
            // start, or an end point beyond the source end, cannot be filled by trimming, so the
            // merge stops.
            if (target.Sw < source.Sw) {
                OnError("Target serie start data point (" + target.Sw.ToString() + ") is smaller than the start data point in the serie to add (" + source.Sw.ToString() + ").\n\nCan't merge series.");

                return;
            }

            if (target.Ew > source.Ew) {
                OnError("Target end data point (" + target.Ew.ToString() + ") is larger than the end data point in the serie to add (" + source.Ew.ToString() + ").\n\nCan't merge series.");

                return;
            }

            // Mismatch handling depends on the main window's toggles: mySCDefault rejects it,
            // mySCISI asks the user, and with neither checked the copy goes on without asking.
            if (target.Mn != source.Mn) {
                if (mySCDefault.IsChecked.GetValueOrDefault()) {
                    OnError("Master numbers of spectra don't match: '" + target.Mn + "' - '" + source.Mn + "'.");

                    return;
                }

                if (mySCISI.IsChecked.GetValueOrDefault()) {
                    var mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No"
                    };
                    string outt = "Master numbers of spectra don't match: '" + target.Mn + "' - '" + source.Mn + "'.\n\nContinue anyway? ";

                    MahApps.Metro.Controls.Dialogs.MessageDialogResult res =
                        await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Warning", outt, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);

                    if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative) return;
                }
            }

            // isw and iew count the source points to skip at the start and at the end; they stay 0
            // when both grids already match.
            int isw = 0;
            int iew = 0;

            // Given the range checks above, this fires when the target is a strict sub-range of
            // the source or has a different point count.
            if (target.Sw > source.Sw || target.Nw != source.Nw || target.Ew < source.Ew) {
                var mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No"
                };
                string outt = "Data points in the two series don't match:\n" + "No of data points: " + target.Nw + " - " + source.Nw + "\nFirst data point: " + target.Sw + " - " +
                    source.Sw + "\nLast data point: " + target.Ew + " - " + source.Ew;

                outt += "\n\nShall the serie to add be interpolated/trimmed?";

                MahApps.Metro.Controls.Dialogs.MessageDialogResult res =
                    await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Warning", outt, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);

                if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative) return;

                // Step width per data point for each grid; trimming is done only when both steps
                // are equal, so target points coincide with a subset of source points.
                double twi = (target.Ew - target.Sw) / (target.Nw - 1);
                double swi = (source.Ew - source.Sw) / (source.Nw - 1);

                if (twi == swi) {
                    // Example: source 1100 to 2500 with 701 points and target 1200 to 2400 with
                    // 601 points both step 2, giving isw = 50 and iew = 50.
                    isw = (int)((target.Sw - source.Sw) / swi);
                    iew = (int)((source.Ew - target.Ew) / swi);
                }
                else {
                    OnInformation("Not implemented yet for spectra with deviating data point resolutions.");
                    return;
                }
            }

            // count now tracks how many samples have been placed and doubles as the insertion
            // index when placing at the start.
            count = 0;

            foreach (Sample data in sserie.samples) {
                var LabList = data.Lab.ToList();
                // liste is the constituent list from the dialog's SourceConst box, one name per
                // line; an empty box splits into a single empty string, which is turned into an
                // empty list here.
                string[] liste = ss_dlg.SourceConst.Text.Split('\n');
                int count2 = liste.Length;

                if (liste.Length == 1 && liste[0] == "") {
                    count2 = 0;
                    liste = new string[0];
                }

                // When the dialog lists more constituents than the target has, each existing
                // target sample's lab array is zero-padded to that length and constituents are
                // added for extra names matching a source constituent, copying unit, active and
                // categorical flags.
                if (liste.Length > target.Nc) {
                    for (int ii = 0; ii < target.Ns; ii++) {
                        LabList = target.samples.ElementAt(ii).Lab.ToList();

                        for (int i = 0; LabList.Count < liste.Length; i++) LabList.Add(0);

                        target.samples.ElementAt(ii).Lab = LabList.ToArray();
                    }

                    for (int i = target.Nc; i < count2; i++) {
                        for (int ii = 0; ii < source.constituents.Count; ii++) {
                            // The new constituent takes index i, its position in the dialog list;
                            // a name with no source match adds nothing.
                            if (liste[i] == source.constituents[ii].Name) target.constituents.Add(new Constituent(i, liste[i], source.constituents[ii].Unit, source.constituents[ii].Active, source.constituents[ii].Categorical));
                        }
                    }

                    // LabList was reused for the target samples above, so it is reset to the
                    // current sample's lab values.
                    LabList = data.Lab.ToList();
                }

                // Pads the lab values with zeros up to the target constituent count, at the front
                // when Add is checked and at the end otherwise; lab [5, 7] into a 4-constituent
                // target gives [0, 0, 5, 7] or [5, 7, 0, 0].
                for (int i = 0; LabList.Count < target.Nc; i++) {
                    if (ss_dlg.Add.IsChecked.GetValueOrDefault()) LabList.Insert(0, 0);
                    else LabList.Add(0);
                }

                // With name matching on, the padded list is replaced by zeros and each source
                // value is put at every target constituent with the same name, compared exactly
                // under MatchCase or via ToLower under Match; unmatched target constituents keep 0
                // and unmatched source values are dropped.
                if (ss_dlg.MatchCase.IsChecked.GetValueOrDefault() || ss_dlg.Match.IsChecked.GetValueOrDefault()) {
                    LabList = new List<float>(target.Nc);

                    for (int ii = 0; ii < target.Nc; ii++) {
                        LabList.Add(0);
                    }

                    for (int i = 0; i < source.constituents.Count; i++) {
                        for (int ii = 0; ii < target.constituents.Count; ii++) {
                            if (ss_dlg.MatchCase.IsChecked.GetValueOrDefault() && target.constituents.ElementAt(ii).Name == source.constituents.ElementAt(i).Name ||
                                ss_dlg.Match.IsChecked.GetValueOrDefault() && target.constituents.ElementAt(ii).Name.ToLower() == source.constituents.ElementAt(i).Name.ToLower()) {
                                LabList[ii] = data.Lab.ElementAt(i);
                            }
                        }
                    }
                }

                // A fresh clone of the scratch sample enters the target, leaving the scratch copy
                // unchanged.
                var isample = Accord.IO.Serializer.DeepClone(data);

                // Trims the spectrum to the target grid by copying target.Nw points from offset
                // isw; with isw = 50 and 601 target points, source indices 50 to 650 become 0 to
                // 600. iew only decides whether trimming happens.
                if (isw > 0 || iew > 0) {
                    var ispect = Accord.IO.Serializer.DeepClone(isample.Spect);
                    var ospect = new float[target.Nw];

                    for (int ss = isw; ss < target.Nw + isw; ss++) ospect[ss - isw] = ispect[ss];
                    isample.Spect = ospect;
                }

                // With the dialog's start flag, each sample lands at index count after the ones
                // placed before it, so they keep their order at the front; otherwise they are
                // appended. The lab array is set after placement, replacing the cloned one.
                if (ss_dlg.start) {
                    target.samples.Insert(count, isample);
                    target.samples.ElementAt(count).Lab = LabList.ToArray();
                }
                else {
                    target.samples.Add(isample);
                    target.samples.ElementAt(target.samples.Count - 1).Lab = LabList.ToArray();
                }

                count++;
            }

            // Renumbers all target samples with 1-based positions so inserted samples and shifted
            // existing ones stay consecutive.
            for (int i = 0; i < target.samples.Count; i++) {
                target.samples.ElementAt(i).Position = i + 1;
            }

            target.Position = series.Count + 1;
        }

        /// <summary>
        ///     Function to append samples.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        async void OnSamplesAppend(object sender, EventArgs e) {
            // Mirror of OnSamplesCopy: the active series is the target and the dialog picks the
            // source, whose samples are all taken regardless of selection. Checks, trimming and
            // lab remapping follow the same rules; afterwards the active series' grid columns and
            // visible views are refreshed and the merge is logged in history.
            var sserie = new Serie();
            // The shared target field is fixed to the active series before the dialog, so only
            // source is left to choose.
            target = aktiveserie;
            var ss_dlg = new SelectSerie2();
            var list = new List<string[]>();
            string cons = "";

            // Same row and tgConst layout as in OnSamplesCopy, indexed in step with series.
            for (int i = 0; i < series.Count; i++) {
                list.Add(new string[] { series.ElementAt(i).Name, series.ElementAt(i).Ns.ToString() ?? "", series.ElementAt(i).Mn });
                cons = "";

                for (int j = 0; j < series.ElementAt(i).Nc; j++) {
                    cons += series.ElementAt(i).constituents.ElementAt(j).Name + "\n";
                }

                ss_dlg.tgConst.Add(cons.Trim());
            }

            ss_dlg.list = list;

            ss_dlg.Title = "Choose source sample set";
            ss_dlg.serie.Text = aktiveserie.Name;
            // cons keeps the active series' constituent names from before the merge; it is reused
            // near the end to find which grid columns are new.
            cons = "";

            for (int j = 0; j < aktiveserie.Nc; j++) {
                cons += aktiveserie.constituents.ElementAt(j).Name + "\n";
            }

            ss_dlg.scConst = cons.Trim();

            int count = 0;

            foreach (Sample data in aktiveserie.samples) {
                if (data.Selected) count++;
            }

            // The count shows selected samples of the active series, though the append takes every
            // source sample.
            ss_dlg.SourceCn.Text = count + "/" + aktiveserie.samples.Count;
            ss_dlg.Source.Text = aktiveserie.Mn;
            // Labels are swapped and left2right is false so the dialog presents the active series
            // as the target.
            ss_dlg.SourceLbL.Content = "Target";
            ss_dlg.Serie2LbL.Content = "Source";
            ss_dlg.TargetCn.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.left2right = false;
            ss_dlg.Display();
            string selected = "";

            if (ss_dlg.ShowDialog().GetValueOrDefault()) {
                selected = ss_dlg.selected;
            }
            else return;

            // Finds the source by name, the last match winning.
            for (int i = 0; i < series.Count; i++) {
                if (series.ElementAt(i).Name == selected)
                    source = series.ElementAt(i);
            }

            // Same range rule as in OnSamplesCopy: the active series' data points must lie within
            // the chosen source's range.
            if (target.Sw < source.Sw) {
                OnError("Target serie start data point (" + target.Sw.ToString() + ") is smaller than the start data point in the serie to add (" + source.Sw.ToString() + ").\n\nCan't merge series.");

                return;
            }

            if (target.Ew > source.Ew) {
                OnError("Target end data point (" + target.Ew.ToString() + ") is larger than the end data point in the serie to add (" + source.Ew.ToString() + ").\n\nCan't merge series.");

                return;
            }

            if (target.Mn != source.Mn) {
                if (mySCDefault.IsChecked.GetValueOrDefault()) {
                    OnError("Master numbers of spectra don't match: '" + target.Mn + "' - '" + source.Mn + "'.");

                    return;
                }

                if (mySCISI.IsChecked.GetValueOrDefault()) {
                    var mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                        AffirmativeButtonText = "Yes",
                        NegativeButtonText = "No"
                    };
                    string outt = "Master numbers of spectra don't match: '" + target.Mn + "' - '" + source.Mn + "'.\n\nContinue anyway? ";

                    MahApps.Metro.Controls.Dialogs.MessageDialogResult res =
                        await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Warning", outt, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);

                    if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative) return;
                }
            }

            // Skip offsets are derived as in OnSamplesCopy, in source points at each end.
            int isw = 0;
            int iew = 0;

            if (target.Sw > source.Sw || target.Nw != source.Nw || target.Ew < source.Ew) {
                var mySettings = new MahApps.Metro.Controls.Dialogs.MetroDialogSettings {
                    AffirmativeButtonText = "Yes",
                    NegativeButtonText = "No"
                };
                string outt = "Data points in the two series don't match:\n" + "No of data points: " + target.Nw + " - " + source.Nw + "\nFirst data point: " + target.Sw + " - " +
                    source.Sw + "\nLast data point: " + target.Ew + " - " + source.Ew;

                outt += "\n\nShall the serie to add be interpolated/trimmed?";

                MahApps.Metro.Controls.Dialogs.MessageDialogResult res =
                    await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(this, "Warning", outt, MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative, mySettings);

                if (res == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Negative) return;

                double twi = (target.Ew - target.Sw) / (target.Nw - 1);
                double swi = (source.Ew - source.Sw) / (source.Nw - 1);

                if (twi == swi) {
                    isw = (int)((target.Sw - source.Sw) / swi);
                    iew = (int)((source.Ew - target.Ew) / swi);
                }
                else {
                    OnInformation("Not implemented yet for spectra with deviating data point resolutions.");
                    return;
                }
            }

            count = 0;

            // Walks a snapshot of the source samples, so inserting into target.samples does not
            // change the sequence being enumerated when the chosen source is the active series
            // itself.
            foreach (Sample data in source.samples.ToList()) {
                var LabList = data.Lab.ToList();
                // Here the arranged constituent list comes from the dialog's TargetConst box.
                string[] liste = ss_dlg.TargetConst.Text.Split('\n');
                int count2 = liste.Length;

                if (liste.Length == 1 && liste[0] == "") {
                    count2 = 0;
                    liste = new string[0];
                }

                // Extra names extend the active series' constituents and zero-pad its existing
                // samples' lab arrays, as in OnSamplesCopy.
                if (liste.Length > target.Nc) {
                    for (int ii = 0; ii < target.Ns; ii++) {
                        LabList = target.samples.ElementAt(ii).Lab.ToList();

                        for (int i = 0; LabList.Count < liste.Length; i++) LabList.Add(0);

                        target.samples.ElementAt(ii).Lab = LabList.ToArray();
                    }

                    for (int i = target.Nc; i < count2; i++) {
                        for (int ii = 0; ii < source.constituents.Count; ii++) {
                            if (liste[i] == source.constituents[ii].Name) target.constituents.Add(new Constituent(i, liste[i], source.constituents[ii].Unit, source.constituents[ii].Active, source.constituents[ii].Categorical));
                        }
                    }

                    LabList = data.Lab.ToList();
                }

                // Zero-pads to the target constituent count, at the front when Add is checked.
                for (int i = 0; LabList.Count < target.Nc; i++) {
                    if (ss_dlg.Add.IsChecked.GetValueOrDefault()) LabList.Insert(0, 0);
                    else LabList.Add(0);
                }

                // Name matching rebuilds the lab values by constituent name, exactly or ignoring
                // case.
                if (ss_dlg.MatchCase.IsChecked.GetValueOrDefault() || ss_dlg.Match.IsChecked.GetValueOrDefault()) {
                    LabList = new List<float>(target.Nc);

                    for (int ii = 0; ii < target.Nc; ii++) {
                        LabList.Add(0);
                    }

                    for (int i = 0; i < source.constituents.Count; i++) {
                        for (int ii = 0; ii < target.constituents.Count; ii++) {
                            if (ss_dlg.MatchCase.IsChecked.GetValueOrDefault() && target.constituents.ElementAt(ii).Name == source.constituents.ElementAt(i).Name ||
                                ss_dlg.Match.IsChecked.GetValueOrDefault() && target.constituents.ElementAt(ii).Name.ToLower() == source.constituents.ElementAt(i).Name.ToLower()) {
                                LabList[ii] = data.Lab.ElementAt(i);
                            }
                        }
                    }
                }

                var isample = Accord.IO.Serializer.DeepClone(data);

                // Trims each spectrum to target.Nw points starting at isw.
                if (isw > 0 || iew > 0) {
                    var ispect = Accord.IO.Serializer.DeepClone(isample.Spect);
                    var ospect = new float[target.Nw];

                    for (int ss = isw; ss < target.Nw + isw; ss++) ospect[ss - isw] = ispect[ss];
                    isample.Spect = ospect;
                }

                // Samples go to the front in order or to the end, then get their remapped lab
                // values.
                if (ss_dlg.start) {
                    target.samples.Insert(count, isample);
                    target.samples.ElementAt(count).Lab = LabList.ToArray();
                }
                else {
                    target.samples.Add(isample);
                    target.samples.ElementAt(target.samples.Count - 1).Lab = LabList.ToArray();
                }

                count++;
            }

            // Renumbers the active series' samples 1-based after the insertions.
            for (int i = 0; i < target.samples.Count; i++) {
                target.samples.ElementAt(i).Position = i + 1;
            }

            target.Position = series.Count + 1;

            // spc is recomputed by Serie2spc from the active series after the merge.
            spc = Serie2spc(aktiveserie);

            // ist is the constituent count before the merge, taken from the names captured in
            // cons; two names give 2. An empty cons still splits into one empty string, so it is
            // corrected to 0.
            int ist = cons.Trim().Split('\n').Length;

            if (cons == "") {
                ist--;
            }

            // Adds a column only for constituents at index ist or above, which are the ones
            // appended during this merge.
            for (int i = ist; i < aktiveserie.Nc; i++) {
                var col = new System.Windows.Controls.DataGridTextColumn();

                // Each column binds two-way to the sample's Lab element at index i, formatted by a
                // DecimalConverter with the default result decimals and written back as the cell
                // changes.
                var binding = new System.Windows.Data.Binding("Lab[" + i + "]");
                binding.StringFormat = "N0";
                binding.Converter = new DecimalConverter(defaults[0].DecimalsResults);
                binding.Mode = System.Windows.Data.BindingMode.TwoWay;
                binding.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;
                col.Binding = binding;

                // The header shows the constituent name with its unit in brackets on a second
                // line.
                col.Header = aktiveserie.constituents[i].Name + "\n[" + aktiveserie.constituents[i].Unit + "]";
                col.Width = 80;
                col.CellStyle = newCellStyle("Lab[" + i + "]", defaults[0].DecimalsResults);

                mySampleData.Columns.Add(col);
            }

            // Both sample grids are pointed at the active series' samples, which now hold the
            // merged rows.
            mySampleData.AutoGenerateColumns = false;
            mySampleData.ItemsSource = aktiveserie.samples;

            mySampleTableData.AutoGenerateColumns = false;
            mySampleTableData.ItemsSource = aktiveserie.samples;

            // Refreshes whichever views are visible: the lab view when the series has
            // constituents, else the sample view, plus the spectra and table views.
            if (mySampleData.Visibility == System.Windows.Visibility.Visible) {
                if (aktiveserie.Nc > 0) OnLabSelect();
                else OnSamplesSelect();
            }

            if (mySpectraData.Visibility == System.Windows.Visibility.Visible) {
                OnSpectraSelect(null, null);
            }

            if (mySampleTableData.Visibility == System.Windows.Visibility.Visible) {
                OnTableSelect();
            }

            // Records the merge in history with the active series name, the source series name, a
            // key built from key[0] and key[1], and the current OS user.
            var msg = new Message("", "", aktiveserie.Name, "merged samples from serie " + source.Name, key[0] + "." + key[1], Environment.UserName);
            history.Add(msg);
        }
        #endregion
    }
}
