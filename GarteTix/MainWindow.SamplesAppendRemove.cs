/*
 * Edits the samples of the active series (aktiveserie): merging in samples copied from another
 * series, soft-deleting and restoring them, setting a product code on them, removing them for
 * good, and starting a sample average. A merge opens a dialog to pick a series, checks that its
 * data-point count, start and end match, and checks the master number. It then aligns each copied
 * sample's lab values to the constituent list, deep-clones the samples into the active series,
 * renumbers positions, rebuilds spc, rebinds the grids and logs a history entry. Deletion takes
 * two steps: OnSamplesDelete only sets the Deleted flag, and OnSamplesRemove(1) later removes
 * every flagged sample after confirmation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Dynamic;
using System.Speech.Synthesis;
using System.Data.SQLite;

using Accord.IO;
using Accord.Math;

using MahApps.Metro.Controls;

using OxyPlot;
using OxyPlot.Series;

using Alligator;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// The fields are named in reverse of what they do. source is the active series that
        /// receives the samples, and target is the series picked in the dialog whose samples are
        /// copied. The dialog labels are swapped in the same way below.
        /// </summary>
        private async void OnSamplesAppend1(object sender, EventArgs e)
        {
            source = aktiveserie;
            SelectSerie2 ss_dlg = new SelectSerie2();
            List<string[]> list = new List<string[]>();
            string cons;
            // Only series with the same data-point count (Nw) as the active series are offered,
            // and that includes the active series itself. tgConst gets one newline-joined
            // constituent list per offered series, in the same order as list.
            for (int i=0;i<series.Count;i++)
            {
                if (series.ElementAt(i).Nw == aktiveserie.Nw)
                {
                    list.Add(new string[] { series.ElementAt(i).Name, series.ElementAt(i).Ns + "", series.ElementAt(i).Mn });
                    cons = "";
                    for (int j = 0; j < series.ElementAt(i).Nc; j++)
                    {
                        cons += series.ElementAt(i).constituents.ElementAt(j).Name + "\n";
                    }
                    ss_dlg.tgConst.Add(cons.Trim());
                }
            }
            ss_dlg.list = list;
            ss_dlg.Title = "Choose source sample set";
            ss_dlg.serie.Text = aktiveserie.Name;
            cons = "";
            for (int j = 0; j < aktiveserie.Nc; j++)
            {
                cons += aktiveserie.constituents.ElementAt(j).Name + "\n";
            }
            ss_dlg.scConst = cons.Trim();
            int count = 0;
            foreach (Sample s in aktiveserie.samples)
            {
                if (s.Selected)
                {
                    count++;
                }
            }
            ss_dlg.SourceCn.Text = "" + aktiveserie.samples.Count;
            ss_dlg.Source.Text = aktiveserie.Mn;
            ss_dlg.SourceLbL.Content = "Target";
            ss_dlg.Serie2LbL.Content = "Source";
            ss_dlg.TargetCn.Visibility = Visibility.Hidden;
            ss_dlg.Display();
            string selected = "";
            if (ss_dlg.ShowDialog() == true)
            {
                selected = ss_dlg.selected;
            } else
            {
                return;
            }
            // The picked series is found by name. If two series share a name, the last match wins.
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Name == selected) target = series.ElementAt(i);
            }
            if (target.Nw != source.Nw)
            {
                OnError("No of data points don't match: " + target.Nw + " - " + source.Nw);
                return;
            }
            if (target.Sw != source.Sw)
            {
                OnError("Start data points don't match: " + target.Sw + " - " + source.Sw);
                return;
            }
            if (target.Ew != source.Ew)
            {
                OnError("End data points don't match: " + target.Ew + " - " + source.Ew);
                return;
            }
            // The master-number check runs only when the active series has a non-empty Mn. In
            // default mode a mismatch stops the merge. In ISI mode the user is asked whether to
            // continue. If neither option is checked, the merge goes on without asking.
            if (source.Mn != "" && target.Mn != source.Mn)
            {
                if ((bool)mySCDefault.IsChecked)
                {
                    OnError("Master numbers of spectra don't match: '" + target.Mn + "' - '" + source.Mn + "'.");
                    return;
                }
                else if ((bool)mySCISI.IsChecked)
                {
                    var mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                    string outt = "Master numbers of spectra don't match: '" + target.Mn + "' - '" + source.Mn + "'.\n\nContinue anyway? ";
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Negative) return;
                }
            }
            count = 0;
            // ToList() takes a snapshot first, because the active series itself can be picked.
            // Inserting into source.samples while enumerating the same collection would throw.
            foreach (Sample s in target.samples.ToList())
            {
                List<float> LabList = s.Lab.ToList();
                // The dialog's constituent text splits into one name per line. A blank text yields
                // a single empty string, which is treated as zero constituents.
                string[] liste = ss_dlg.SourceConst.Text.Split('\n');
                int count2 = liste.Length;
                if (liste.Length == 1 && liste[0] == "")
                {
                    count2 = 0;
                    liste = new string[0] { };
                }

                // There are three cases. If the list length equals source.Nc, the lab values stay
                // as they are. If it is shorter, this sample's values are padded with zeros up to
                // source.Nc. If it is longer, the active series is widened instead.
                if (liste.Length == source.Nc)
                {
                }
                else if (liste.Length < source.Nc)
                {
                    for (int i = 0; LabList.Count < source.Nc; i++) LabList.Add(0);
                }
                else
                {
                    // Widening example: with source.Nc = 2 and four listed names, every existing
                    // sample in the active series is padded to four lab values. Then liste[2] and
                    // liste[3] are added as constituents, but only when the picked series has a
                    // constituent of that name, whose unit, active and categorical flags are
                    // copied.
                    for (int i = 0; i < source.Ns; i++)
                    {
                        LabList = source.samples.ElementAt(i).Lab.ToList();
                        for (int ii = 0; LabList.Count < liste.Length; ii++) LabList.Add(0);
                        source.samples.ElementAt(i).Lab = LabList.ToArray();
                    }
                    for (int i = source.Nc; i < count2; i++)
                    {
                        for (int ii = 0; ii < target.constituents.Count; ii++)
                        {
                            if (liste[i] == target.constituents[ii].Name)
                                source.constituents.Add(new Constituent(i, liste[i], target.constituents[ii].Unit, target.constituents[ii].Active, target.constituents[ii].Categorical));
                        }
                    }
                    // Widening the active series overwrote LabList, so it is reloaded from the
                    // current sample.
                    LabList = s.Lab.ToList();
                }
                // This pads the copied values up to the listed constituent count. For example, lab
                // [5, 7] with three names becomes [0, 5, 7] when Add is checked and [5, 7, 0]
                // otherwise.
                for (int i = 0; LabList.Count < liste.Length; i++)
                {
                    if ((bool)ss_dlg.Add.IsChecked)
                        LabList.Insert(0, 0);
                    else
                        LabList.Add(0);
                }
                // The name-matching modes discard the positional result. They build source.Nc
                // zeros and fill each slot from the picked sample's value whose constituent name
                // matches, either exactly (MatchCase) or ignoring case (Match). Unmatched slots
                // stay 0, and if several names match, the last one wins.
                if ((bool)ss_dlg.MatchCase.IsChecked || (bool)ss_dlg.Match.IsChecked)
                {
                    LabList = new List<float>(source.Nc);
                    for (int ii = 0; ii < source.Nc; ii++)
                    {
                        LabList.Add(0);
                    }
                    for (int i = 0; i < source.constituents.Count; i++)
                    {
                        for (int ii = 0; ii < target.constituents.Count; ii++)
                        {
                            if ((((bool)ss_dlg.MatchCase.IsChecked && target.constituents.ElementAt(ii).Name == source.constituents.ElementAt(i).Name)) ||
                                (((bool)ss_dlg.Match.IsChecked && target.constituents.ElementAt(ii).Name.ToLower() == source.constituents.ElementAt(i).Name.ToLower())))
                            {
                                LabList[i] = s.Lab.ElementAt(ii);
                            }
                        }
                    }
                }
                // With start set, clones are inserted at index count. Because count rises by one
                // per sample, the copied samples end up at the front in their original order.
                // Otherwise they are appended.
                if (ss_dlg.start)
                {
                    // Deep cloning means the two series do not share Sample objects, so the new
                    // lab array set next affects only the copy.
                    source.samples.Insert(count, Serializer.DeepClone(s));
                    source.samples.ElementAt(count).Lab = LabList.ToArray();
                }
                else
                {
                    source.samples.Add(Serializer.DeepClone(s));
                    source.samples.ElementAt(source.samples.Count - 1).Lab = LabList.ToArray();
                }
                // Each newly added sample is marked Selected, so the merged rows stand out as a
                // selection.
                source.samples[ss_dlg.start ? count : source.samples.Count - 1].Selected = true;
                count++;
            }
            // Positions are renumbered 1-based over the whole active series after the insertions.
            for (int i = 0; i < source.samples.Count; i++)
            {
                source.samples.ElementAt(i).Position = i + 1;
            }
            source.Position = series.Count + 1;
            // spc is rebuilt from the active series so that it reflects the merged samples before
            // the views are refreshed.
            spc = Serie2spc(aktiveserie);

            mySampleData.AutoGenerateColumns = false;
            mySampleData.ItemsSource = aktiveserie.samples;
            mySampleTableData.AutoGenerateColumns = false;
            mySampleTableData.ItemsSource = aktiveserie.samples;
            // Only the view that is currently visible is redrawn. The lab view is used when the
            // series has constituents, and the plain sample view otherwise.
            if (mySampleData.Visibility == Visibility.Visible)
            {
                if (aktiveserie.Nc > 0) OnLabSelect(); else OnSamplesSelect();
            }
            if (mySpectraData.Visibility == Visibility.Visible)
            {
                OnSpectraSelect(null, null);
            }
            if (mySampleTableData.Visibility == Visibility.Visible)
            {
                OnTableSelect();
            }
            // The history entry records the active series, the name of the series merged from,
            // key[0] and key[1] joined by a dot, and the Windows user name.
            Message msg = new Message("", "", aktiveserie.Name, "merged samples from serie " + target.Name, key[0] + "." + key[1], System.Environment.UserName);
            history.Add(msg);
        }

        /// <summary>
        /// Only flags the selected samples as Deleted and leaves them in the collection.
        /// OnSamplesRemoveDel purges them later.
        /// </summary>
        private void OnSamplesDelete(object sender, EventArgs e)
        {
            foreach (Sample sample in aktiveserie.samples)
            {
                if (sample.Selected) sample.Deleted = true;
            }
        }

        /// <summary>
        /// Restores the rows highlighted in the sample grid. It does not use the samples' Selected
        /// flag.
        /// </summary>
        private void OnSamplesUnDelete(object sender, EventArgs e)
        {
            foreach (Sample sample in mySampleData.SelectedItems)
            {
                sample.Deleted = false;
            }
        }

        /// <summary>
        /// Clears the Deleted flag on every item the sample grid holds.
        /// </summary>
        private void OnSamplesUnDeleteAll(object sender, EventArgs e)
        {
            foreach (Sample sample in mySampleData.Items)
            {
                sample.Deleted = false;
            }
        }

        /// <summary>
        /// Asks for one product code and writes it to the Code of every selected sample. The count
        /// loop only guards against an empty selection, so that case shows an information message
        /// instead of the dialog.
        /// </summary>
        private void OnSamplesGroup(object sender, EventArgs e)
        {
            int count = 0;
            for (int i = 0; i < aktiveserie.Ns; i++)
            {
                if (aktiveserie.samples[i].Selected) count++;
            }
            if (count == 0)
            {
                OnInformation("No samples selected.");
                return;
            }
            // The general Question dialog is reused here: every input except myName is hidden,
            // rows r01 to r05 are collapsed to zero height, and the window is shrunk to 120
            // pixels.
            Question dlg = new Question();
            dlg.Title = "Product code for samples";
            dlg.SkipLbL.Content = "Product code:";
            dlg.mySkip.Visibility = Visibility.Hidden;
            dlg.myName.Visibility = Visibility.Visible;
            dlg.StartLbL.Content = "Description:";
            dlg.StartLbL.Visibility = Visibility.Hidden;
            dlg.myStart.Visibility = Visibility.Hidden;
            dlg.myID.Visibility = Visibility.Hidden;
            dlg.ListLbL.Visibility = Visibility.Hidden;
            dlg.myListSC.Visibility = Visibility.Hidden;
            dlg.myName.Focus();
            dlg.r01.Height = new GridLength(0);
            dlg.r02.Height = new GridLength(0);
            dlg.r03.Height = new GridLength(0);
            dlg.r04.Height = new GridLength(0);
            dlg.r05.Height = new GridLength(0);
            dlg.Height = 120;
            if (dlg.ShowDialog() == true)
            {
                foreach (Sample sample in aktiveserie.samples)
                {
                    if (sample.Selected) sample.Code = dlg.myName.Text;
                }
            }
        }

        private void OnSamplesRemove(object sender, EventArgs e)
        {
            OnSamplesRemove(0);
        }

        private void OnSamplesRemoveDel(object sender, EventArgs e)
        {
            OnSamplesRemove(1);
        }

        /// <summary>
        /// kind 0 removes the samples marked Selected, and kind 1 removes those flagged Deleted.
        /// Any other value matches nothing and shows no message.
        /// </summary>
        private async void OnSamplesRemove(int kind)
        {
                int count = 0;
                ObservableCollection<Sample> selectedSamples = new ObservableCollection<Sample>();
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (kind == 0 && aktiveserie.samples[i].Selected) count++;
                    else if (kind == 1 && aktiveserie.samples[i].Deleted) count++;
                }
                if (count > 0)
                {
                    // Matching samples are collected first, so the removal below does not change
                    // aktiveserie.samples while it is being enumerated.
                    foreach (Sample sample in aktiveserie.samples)
                    {
                        if (kind == 0 && sample.Selected) selectedSamples.Add(sample);
                        else if (kind == 1 && sample.Deleted) selectedSamples.Add(sample);
                    }
                    string names = "";
                    for (int i = 0; i < selectedSamples.Count; i++)
                    {
                        if (i > 0) names += ", ";
                        names += selectedSamples.ElementAt(i).Name;
                    }
                    var mySettings = new MetroDialogSettings() { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                    string outt = "Shall the samples \r\n'" + names + "'\r\nbe permanently removed from the sample set?";
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "", outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Affirmative)
                    {
                        for (int i = 0; i < selectedSamples.Count; i++)
                        {
                            Sample sample = selectedSamples.ElementAt(i);
                            aktiveserie.samples.Remove(sample);
                        }
                        // Removal from the database is offered only when the project file ends in
                        // .sqlitedb, ignoring case, and it needs a second confirmation. Removal
                        // from the series does not depend on it.
                        if (projectFileName.ToLower().EndsWith(".sqlitedb"))
                        {
                            MessageDialogResult res1 = await DialogManager.ShowMessageAsync(this, "", "Shall the samples also be permanently removed from the " + projectFileName + " database?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                            if (res1 == MessageDialogResult.Affirmative)
                            {
                                RemoveFromDB(selectedSamples);
                            }
                        }
                    }
                    // Renumbering, rebuilding spc and rebinding the grids run whether or not the
                    // removal was confirmed.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        aktiveserie.samples.ElementAt(i).Position = i + 1;
                    }
                    spc = Serie2spc(aktiveserie);

                    mySampleData.AutoGenerateColumns = false;
                    mySampleData.ItemsSource = aktiveserie.samples;
                    mySampleTableData.AutoGenerateColumns = false;
                    mySampleTableData.ItemsSource = aktiveserie.samples;
                }
                else
                {
                    if (kind == 0) OnInformation("No samples selected.");
                    else if (kind == 1) OnInformation("No samples deleted.");
                }
        }

        private void OnAverageSamples(object sender, EventArgs e)
        {
            // Delegates to the four-argument overload with false, false, 0 and 2.
            OnAverageSamples(false, false, 0, 2);
        }

    }
}
