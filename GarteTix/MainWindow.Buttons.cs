/*
 * Button and menu handlers that change which samples of the active serie are selected, copy
 * constituent (lab) data from another serie, and pick a spread-out subset of spectra by their
 * deviation from the mean spectrum. Some selection handlers set each sample's Selected flag
 * directly. Others pack their choice into an int array and hand it to a BackgroundWorker, whose
 * DoWork branches on the array's first element as a mode. Every handler works on the shared
 * aktiveserie, and some also rebuild the mySampleData or RMSdg grids so their columns match the
 * new data. The Question and SelectSerie dialogs are reused for different prompts by hiding
 * controls and collapsing grid rows before ShowDialog.
 */
using Accord.IO;
using Accord.Math;
using Accord.Statistics;
using Accord.Statistics.Models.Regression.Linear;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Microsoft.Win32;
using PlotDLL;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using Accord.Statistics.Kernels;
using OxyPlot;
using RDotNet;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Async so the MahApps confirmation can be awaited. The warning only appears when the
        /// active serie already has constituents, and any answer but Yes leaves everything
        /// unchanged.
        /// </summary>
        private async void OnReferenceAdd2(object sender, EventArgs e)
        {
            // This function adds refererence data to all samples of a sample serie by choosig a suitable reference input series,
            // i.e. an other serie (used as source) that contains identical samples with reference data connected to it.
            // The function first tests if there are any references inn the actual serie. If so it ask for overwrite.

            if (aktiveserie.Nc > 0)
            {
                MetroDialogSettings mySettings = new MetroDialogSettings { AffirmativeButtonText = "Yes", NegativeButtonText = "No" };
                string outt = "This operation will delete ALL existing constituent data in this sample set.\nShall the operation be continued?";
                MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", outt, MessageDialogStyle.AffirmativeAndNegative, mySettings);
                if (res != MessageDialogResult.Affirmative) return;
            }

            SelectSerie ss_dlg = new SelectSerie();
            // Each entry holds the name, sample count and constituent text of another serie that
            // has constituents. The active serie is left out so it cannot be its own source.
            List<String[]> list = new List<String[]>();

            for (int i = 0; i < series.Count; i++)
                if (series.ElementAt(i).Nc > 0 && aktiveserie != series.ElementAt(i))
                    list.Add(new string[] { series.ElementAt(i).Name, series.ElementAt(i).Ns + "", series.ElementAt(i).Constituents });

            // Sorted by name so the dialog lists series alphabetically; the chosen name in
            // ss_dlg.selected is matched back to a serie below.
            ss_dlg.list = list.OrderBy(f => f[0]).ToList();
            ss_dlg.Title = "Choose a serie to get constituent data from";
            // Hides the target, range and begin/end controls that the shared dialog uses for other
            // tasks, leaving only the source choice.
            ss_dlg.serie.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.Source.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.SourceCn.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.SourceLbL.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.SnTLbL.Content = "Constituents";
            ss_dlg.SnSLbL.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.Source.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.Target.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.Serie2LbL.Content = "Source";
            ss_dlg.End.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.Begin.Visibility = System.Windows.Visibility.Hidden;
            ss_dlg.Display();

            if (ss_dlg.ShowDialog() == true)
            {
                Serie source = null;

                // The search does not stop at the first hit, so if two series share the chosen
                // name, the last one in the collection becomes the source.
                for (int i = 0; i < series.Count; i++) if (series.ElementAt(i).Name == ss_dlg.selected) source = series.ElementAt(i);

                int counter = 0;

                if (source != null)
                {
                    // Counts matching name pairs, not distinct samples. A name that occurs twice
                    // in the source adds two, so the reported number can exceed the active serie's
                    // sample count.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                        for (int j = 0; j < source.samples.Count; j++)
                            if (aktiveserie.samples[i].Name == source.samples[j].Name) counter++;

                    if (counter > 0)
                    {
                        // Constituent definitions are replaced only once at least one name
                        // matches; with no match, the active serie keeps its old constituents and
                        // lab values.
                        aktiveserie.constituents = Serializer.DeepClone(source.constituents);

                        OnInformation("Matching sample names for " + counter + " samples found. Constituent data replaced.");
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            bool found = false;
                            // Every matching source sample is copied in turn, so with duplicate
                            // names the last match decides the Lab values. DeepClone keeps the two
                            // series from sharing one array.
                            for (int j = 0; j < source.samples.Count; j++)
                                if (aktiveserie.samples[i].Name == source.samples[j].Name)
                                {
                                    aktiveserie.samples[i].Lab = Serializer.DeepClone(source.samples[j].Lab);
                                    counter++;
                                    found = true;
                                }
                            if (!found)
                            {
                                // Samples without a match get a zero-filled array sized to the
                                // source's constituent count, so every Lab index bound below
                                // exists.
                                aktiveserie.samples[i].Lab = new float[source.Nc];
                            }
                        }
                        // The first eight columns are the fixed sample columns. Everything after
                        // them belongs to the previous constituents and is removed from the end
                        // backwards, so the indices stay valid.
                        for (int i = mySampleData.Columns.Count; i > 8; i--) mySampleData.Columns.RemoveAt(i - 1);
                        for (int i = 0; i < aktiveserie.constituents.Count; i++)
                        {
                            DataGridTextColumn col = new DataGridTextColumn();
                            // Each column binds to one Lab element, formatted with the default
                            // result decimals. For example, the third constituent binds to Lab[2].
                            col.Binding = new Binding("Lab[" + i + "]") { Converter = new DecimalConverter(defaults[0].DecimalsResults) };
                            col.Header = aktiveserie.constituents.ElementAt(i).Name + "\n[" + aktiveserie.constituents.ElementAt(i).Unit + "]";
                            col.Width = 80;

                            col.CellStyle = newCellStyle("Lab[" + i + "]", defaults[0].DecimalsResults);
                            mySampleData.Columns.Add(col);
                            // Columns start hidden; OnLabSelect, called after the grid and spc are
                            // refreshed, decides what is shown.
                            col.Visibility = System.Windows.Visibility.Hidden;
                        }
                        mySampleData.AutoGenerateColumns = false;
                        mySampleData.ItemsSource = aktiveserie.samples;
                        // spc is rebuilt from the serie after the lab data changed, so it reflects
                        // the new constituents.
                        spc = Serie2spc(aktiveserie);

                        OnLabSelect();

                    }

                    else OnInformation("No matching sample names found.\nNo constituent values replaced");
                }
            }
        }

        private void OnSerieEdit(object sender, EventArgs e)
        {
            OnSerieEdit();

        }
        /// <summary>
        /// Puts keyboard focus on the selected serie row's cell in the second column. Nothing
        /// happens when no Serie row is selected or the cell has no realized content.
        /// </summary>
        private void OnSerieEdit()
        {
            ObservableCollection<Serie> newseries = new ObservableCollection<Serie>();
            if (myProjectSeries.SelectedItem is Serie)
            {
                FrameworkElement element = myProjectSeries.Columns[1].GetCellContent(myProjectSeries.SelectedItem);
                DataGridCell cell = element?.Parent as DataGridCell;
                if (cell != null)
                {
                    cell.Focus();
                }
            }
        }


        private void OnSelectAllSamples(object sender, EventArgs e)
        {

            for (int i = 0; i < aktiveserie.samples.Count; i++)
            {
                // Deleted samples are skipped, so they keep whatever Selected state they already
                // had.
                if (!aktiveserie.samples[i].Deleted) aktiveserie.samples[i].Selected = true;
            }
        }


        private void OnSelectIthSamples(object sender, EventArgs e)
        {
            Question qu_dlg = new Question();
            qu_dlg.Title = "Enter number";
            int ith = 1;
            int start = 1;
            // Collapsing rows four and five shrinks the shared Question dialog to the two numeric
            // fields.
            qu_dlg.r04.Height = new System.Windows.GridLength(0);
            qu_dlg.r05.Height = new System.Windows.GridLength(0);
            qu_dlg.Height = 180;
            qu_dlg.SkipLbL.Content = "Every ith sample:";
            qu_dlg.StartLbL.Content = "Start at sample:";
            qu_dlg.myClose.IsDefault=true;
            // Both the step and the start position are capped at the sample count.
            qu_dlg.mySkip.Maximum = aktiveserie.Ns;
            qu_dlg.myStart.Maximum = aktiveserie.Ns;
            if ((bool)qu_dlg.ShowDialog())
            {
                ith = qu_dlg.ith;
                start = qu_dlg.start;
            }
            else return;


            pb.Maximum = aktiveserie.samples.Count;
            pb.Value = 0;
            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += workerss_DoWork;
            worker.ProgressChanged += workerss_ProgressChanged;
            worker.RunWorkerCompleted += workerss_RunWorkerCompleted;
            // Mode 0 payload: pars[1] is the 1-based start sample and pars[2] the step, both read
            // by workerss_DoWork.
            worker.RunWorkerAsync(new int[] { 0, start, ith });
        }

        private void OnSelectRangeSamples(object sender, EventArgs e)
        {
            Question qu_dlg = new Question();
            qu_dlg.Title = "Enter range of sample positions";
            string name = "";

            qu_dlg.SkipLbL.Content = "Range of samples:";
            qu_dlg.StartLbL.Content = "Start at sample:";

            qu_dlg.StartLbL.Visibility = Visibility.Hidden;
            qu_dlg.mySkip.Visibility = Visibility.Hidden;
            qu_dlg.myName.Visibility = Visibility.Visible;

            qu_dlg.myStart.Visibility = Visibility.Hidden;
            // The replace checkbox is only shown when some sample is already selected.
            bool toDel = false;
            for (int i = 0; i < aktiveserie.samples.Count; i++) if (aktiveserie.samples[i].Selected) toDel = true;
            if (toDel)
            {
                qu_dlg.myCC.Visibility = Visibility.Visible;
                qu_dlg.myCC.Content = "replace presently selected samples";
                qu_dlg.r03.Height = new System.Windows.GridLength(30);
            }
            qu_dlg.r01.Height = new System.Windows.GridLength(0);
            qu_dlg.r02.Height = new System.Windows.GridLength(10);
            qu_dlg.r04.Height = new System.Windows.GridLength(0);
            qu_dlg.r05.Height = new System.Windows.GridLength(0);
            qu_dlg.Height = 180;
            qu_dlg.AddRangeCheck();
            // rangetext keeps the last entered text, so the dialog reopens with it.
            qu_dlg.myName.Text = rangetext;
            qu_dlg.myName.Focus();
            qu_dlg.myName.SelectAll();
            qu_dlg.myClose.IsDefault = true;
            int toDel2 = 0;
            if ((bool)qu_dlg.ShowDialog())
            {
                name = qu_dlg.name;
                rangetext = name;
                // An unchecked replace box gives 1, which keeps the existing selection and adds to
                // it. A checked box gives 0, which makes the worker clear other selections first.
                // When the box is hidden, its current state still decides.
                if (qu_dlg.myCC.IsChecked == false) toDel2 = 1;
            }
            else return;
            if (name.Trim().Length == 0) return;

            pb.Maximum = aktiveserie.samples.Count;
            pb.Value = 0;
            // Spaces are removed and the text is split at commas; each part is either a single
            // position or a range with a dash. Example: "3-5, 9, -2" gives 3, 4, 5, 9, 1, 2,
            // because an empty left side means 1.
            string[] lists = name.ToString().Replace(" ", "").Split(',');
            var poss = new List<int>();
            for (int i = 0; i < lists.Length; i++)
            {
                if (lists[i].Contains("-"))
                {
                    int start = 1;
                    if (lists[i].Substring(0, lists[i].IndexOf("-")).Length == 0) start = 1;
                    else start = Int16.Parse(lists[i].Substring(0, (lists[i].IndexOf("-"))));
                    // An empty right side runs to the last sample, spc.ns, so "7-" covers 7
                    // through spc.ns.
                    int end = spc.ns;
                    if (lists[i].Substring(lists[i].IndexOf("-") + 1).Length == 0) end = spc.ns;
                    else end = Int16.Parse(lists[i].Substring(lists[i].IndexOf("-") + 1));
                    if (start > end)
                    {
                        // A reversed range like "8-4" is swapped to 4..8 rather than rejected.
                        int z = start; start = end; end = z;
                    }
                    // Values are sample Position numbers, not list indices. Duplicates from
                    // overlapping ranges are harmless, because the worker only sets Selected to
                    // true for each match.
                    for (int j = start; j < end + 1; j++) poss.Add(j);
                }
                else poss.Add(Int16.Parse(lists[i]));
            }
            var worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += workerss_DoWork;
            worker.ProgressChanged += workerss_ProgressChanged;
            worker.RunWorkerCompleted += workerss_RunWorkerCompleted;
            // Layout: pars[0] = 2 (list mode), pars[1] = keep flag, and the positions from pars[2]
            // on.
            var pars = new int[poss.Count + 2];
            pars[0] = 2;
            pars[1] = toDel2;
            for (int i = 0; i < poss.Count; i++)
            {
                pars[i + 2] = poss[i];
            }
            worker.RunWorkerAsync(pars);
        }

        private void OnSelectSamplesName(object sender, EventArgs e)
        {
            OnSelectSamplesName("", "");
        }
        /// <summary>
        /// With a name or id passed in, the dialog is never shown: the strings are written into its
        /// text boxes and used straight away. With both empty, the user is asked instead.
        /// </summary>
        private void OnSelectSamplesName(string name, string id)
        {
            Question qu_dlg = new Question();
            qu_dlg.Title = "Enter search string";
            qu_dlg.SkipLbL.Content = "Part of name:";
            qu_dlg.mySkip.Visibility = Visibility.Hidden;
            qu_dlg.myName.Visibility = Visibility.Visible;
            qu_dlg.myName.Text = name;
            qu_dlg.myName.Focus();
            qu_dlg.StartLbL.Visibility = Visibility.Visible;
            qu_dlg.myStart.Visibility = Visibility.Hidden;
            qu_dlg.myID.Visibility = Visibility.Visible;
            qu_dlg.StartLbL.Content = "Part of sample description:";
            qu_dlg.GroupLbL.Visibility = Visibility.Hidden;
            qu_dlg.myGroup.Visibility = Visibility.Hidden;
            qu_dlg.myID.Text = id;
            qu_dlg.ListLbL.Visibility = Visibility.Hidden;
            qu_dlg.myListSC.Visibility = Visibility.Hidden;
            qu_dlg.r04.Height = new System.Windows.GridLength(0);
            qu_dlg.r05.Height = new System.Windows.GridLength(0);
            qu_dlg.c0.Width = new System.Windows.GridLength(160);
            qu_dlg.Height = 180;
            qu_dlg.Width = 400;
            qu_dlg.myName.Focus();
            qu_dlg.myName.SelectAll();
            qu_dlg.myClose.IsDefault = true; ;
            if (name.Length > 0 || id.Length > 0)
            {
                // The grid's own selection is cleared first; the Selected flags are then set
                // sample by sample below.
                mySampleData.UnselectAll();
                foreach (var t in aktiveserie.samples)
                {
                    {
                        // Matching is a case-insensitive substring test on the trimmed text, first
                        // against the name, then against the description (Id); an empty field is
                        // ignored. Example: "ab" matches both "Lab12" and "ABC".
                        if (qu_dlg.myName.Text.Trim().Length > 0 && t.Name.ToLower().Contains(qu_dlg.myName.Text.Trim().ToLower()))
                        {
                            // A match that is deleted keeps its previous Selected value, while
                            // every sample that matches neither field is deselected.
                            if (!t.Deleted) t.Selected = true;
                        }
                        else if (qu_dlg.myID.Text.Trim().Length > 0 && t.Id.ToLower().Contains(qu_dlg.myID.Text.Trim().ToLower()))
                        {
                            if (!t.Deleted) t.Selected = true;
                        }
                        else t.Selected = false;
                    }
                }
            }
            else if ((bool)qu_dlg.ShowDialog())
            {
                // Same rule as above, applied to what the user typed; confirming with both fields
                // empty deselects every sample.
                foreach (Sample sample in aktiveserie.samples)
                {
                    if (qu_dlg.myName.Text.Trim().Length > 0 && sample.Name.ToLower().Contains(qu_dlg.myName.Text.Trim().ToLower()))
                    {
                        if (!sample.Deleted) sample.Selected = true;
                    }
                    else if (qu_dlg.myID.Text.Trim().Length > 0 && sample.Id.ToLower().Contains(qu_dlg.myID.Text.Trim().ToLower()))
                    {
                        if (!sample.Deleted) sample.Selected = true;
                    }
                    else sample.Selected = false;
                }
            }
            else
            { }
        }

        /// <summary>
        /// Runs on a worker thread and dispatches on pars[0]: 0 = every ith sample, 1 = position
        /// range, 2 = list of positions. pars[1] and pars[2] mean different things per mode, which
        /// is why the same element is read as both ith and end.
        /// </summary>
        private void workerss_DoWork(object sender, DoWorkEventArgs e)
        {
            int[] pars = (int[])e.Argument;

            int mode = pars[0];
            int toDel = pars[1];
            int ith = pars[2];
            int end = pars[2];
            if (mode == 0)
            {
                // Mode 0: samples before the start are cleared; from index start-1 on, every ith
                // one is selected unless deleted. Example: start 3, ith 2 selects samples 3, 5, 7,
                // … (indices 2, 4, 6). ith must be at least 1 for the modulo.
                for (int i = 0; i < toDel - 1; i++) aktiveserie.samples[i].Selected = false;
                for (int i = toDel - 1; i < aktiveserie.samples.Count; i++)
                {
                    if ((i - (toDel - 1)) % ith == 0 && !aktiveserie.samples[i].Deleted) aktiveserie.samples[i].Selected = true;
                    else aktiveserie.samples[i].Selected = false;
                }
            }
            else if (mode == 1)
            {
                for (int i = 0; i < aktiveserie.samples.Count; i++)
                {
                    // Mode 1: positions from pars[1] to pars[2] inclusive are selected. With
                    // pars[3] == 0 all others are cleared, otherwise they are left as they were,
                    // so this mode needs at least four elements.
                    if (aktiveserie.samples[i].Position >= toDel && aktiveserie.samples[i].Position <= end)
                    { aktiveserie.samples[i].Selected = true; }
                    else if (pars[3] == 0) aktiveserie.samples[i].Selected = false;
                }
            }
            else if (mode == 2)
            {
                for (int i = 0; i < aktiveserie.samples.Count; i++)
                {
                    // Mode 2: when the keep flag is 0, each sample is cleared before its Position
                    // is compared with every listed value. Unlike mode 0, this does not check
                    // Deleted.
                    if (pars[1] == 0) aktiveserie.samples[i].Selected = false;
                    for (int j = 2; j < pars.Length; j++)
                    {
                        if (aktiveserie.samples[i].Position == pars[j]) aktiveserie.samples[i].Selected = true;
                    }
                }
            }
        }

        private void workerss_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on the thread that started the worker. An exception from DoWork is reported through
        /// OnError and then rethrown wrapped, and in that case the progress bar is not reset.
        /// </summary>
        private void workerss_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                OnError(e.Error.Message);
                throw new Exception("Operation failed", e.Error);
            }
            pb.Value = 0;

        }

        //Laboratory        
        private void OnSelectLab(object sender, EventArgs e)
        {
            Question qu_dlg = new Question();
            qu_dlg.GroupLbL.Visibility = Visibility.Visible;
            qu_dlg.ListLbL.Visibility = Visibility.Visible;
            qu_dlg.myListSC.Visibility = Visibility.Visible;
            qu_dlg.GroupLbL.Content = "Mark constituents to regard in selection:";
            Grid.SetColumnSpan(qu_dlg.GroupLbL, 2);
            qu_dlg.r00.Height = new System.Windows.GridLength(0);
            qu_dlg.r01.Height = new System.Windows.GridLength(0);
            for (int i = 0; i < aktiveserie.Nc; i++)
            {
                // Adds one checkbox per constituent, all checked, in constituent order. The loop
                // below reads the box whose index matches the Lab value.
                qu_dlg.myList.Children.Add(new CheckBox() { Content = aktiveserie.constituents.ElementAt(i).Name, IsChecked = true });
            }

            if ((bool)qu_dlg.ShowDialog())
            {
                foreach (Sample sample in aktiveserie.samples)
                {
                    // All flags are cleared first, so the outcome depends only on the lab data and
                    // the ticked boxes.
                    sample.Selected = false;
                }
                foreach (Sample sample in aktiveserie.samples)
                {
                    for (int i = 0; i < sample.Lab.Length; i++)
                    {
                        // A sample is selected when any ticked constituent has a value differing
                        // from the missing-value marker miss by more than 0.0001. Deleted samples
                        // stay unselected.
                        if (Math.Abs(sample.Lab[i] - miss) > 0.0001 && (qu_dlg.myList.Children[i] as CheckBox).IsChecked.Value)
                        {
                            if (!sample.Deleted) sample.Selected = true;
                        }
                    }
                }
            }

        }

        //ModelPanel.PCA
        private void OnPCASelectSubset(object sender, EventArgs e)
        {
            SPPCASelectSubset.Visibility = Visibility.Visible;
            // Shows the subset panel before calling OnNewPCAModel with false.
            OnNewPCAModel(false);
        }

        //generate new PLS Model
        private void OnPLSSelectSubset(object sender, EventArgs e)
        {
            // Shows the subset panel before calling OnNewPLSModel with false.
            SPPLSSelectSubset.Visibility = Visibility.Visible;
            OnNewPLSModel(false);
        }
        //End ModelPanel

        //DataPanel

        private void OnSelectSubsetSpec(object sender, EventArgs e)
        {
            // Switches the panel from the sample list to the RMS output area and configures it for
            // deviation-based subset selection, then runs the calculation once with the defaults.
            myTC_SamplesLeft.Visibility = Visibility.Hidden;
            myRMSLeft.Visibility = Visibility.Visible;
            RMSOutputGrid.Visibility = Visibility.Visible;
            RMSOutputGrid.Background = System.Windows.Media.Brushes.White;
            // preprocessing defaults
            myRMSDerCB.ItemsSource = new List<string> { "0,0,1,1", "1,1,1,1", "1,6,6,1", "2,1,1,1", "2,6,6,1" };
            // Each option is four comma-separated numbers that OnDeviationCalculate reads as w1,
            // w2, gw and pf for ISIableit. Index 0, "0,0,1,1", skips the transform; index 2,
            // "1,6,6,1", is the default.
            myRMSDerCB.SelectedIndex = 2;
            RMSOGr10.Height = new System.Windows.GridLength(0);
            RMSOGr11.Height = new System.Windows.GridLength(0);
            RMSOGr12.Height = new System.Windows.GridLength(0);
            RMSOGr13.Height = new System.Windows.GridLength(0);
            RMSOGr14.Height = new System.Windows.GridLength(0);
            // Every listed handler is detached before OnDeviationCalculate is attached, because
            // the same buttons serve other tools. Removing a handler that is not attached does
            // nothing, and this keeps repeated calls from stacking handlers.
            myRMSOutputStoppBtn.Click -= OnMyRMSNetStopp;
            myRMSOutputStoppBtn.Click -= OnMyRMSStopp;
            myRMSOutputStoppBtn.Click += OnMyRMSStopp;
            myRMSCalculateBtn.Click -= OnRMSNetCalculate;
            myRMSCalculateBtn.Click -= OnRMSCalculate;
            myRMSCalculateBtn.Click -= OnFindDuplicates;
            myRMSCalculateBtn.Click -= OnDeviationCalculate;
            myRMSCalculateBtn.Click += OnDeviationCalculate;
            RMSRuleLbl2.Visibility = Visibility.Visible;
            // Default number of steps used to spread the selection in OnDeviationCalculate.
            RMSgroupsize.Value = 10;
            RMSMeanLbl.Content = "Selected samples:";
            myExclWater.Visibility = Visibility.Visible;
            myRMSBox.Visibility = Visibility.Visible;
            RMSgroupsize.Visibility = Visibility.Visible;
            myRMSDerCB.Visibility = Visibility.Visible;
            RMSMeanUnitLbl.Visibility = Visibility.Visible;
            RMSOutputGrid2.Visibility = Visibility.Visible;
            RMSOutputGrid3.Visibility = Visibility.Hidden;
            OnDeviationCalculate();
        }
        private void OnDeviationCalculate(object sender, EventArgs e)
        {
            OnDeviationCalculate();
        }
        /// <summary>
        /// Picks a subset of spectra spread evenly over their average deviation from the mean
        /// spectrum, marks it Selected, and lists all samples sorted by deviation in RMSdg. It
        /// indexes samples 0..Ns-1 and reads results[0], so it needs at least one sample.
        /// </summary>
        private void OnDeviationCalculate()
        {
            //Derivatives
            float[] mean = new float[aktiveserie.Nw];
            float[,] spect = new float[aktiveserie.Ns, aktiveserie.Nw];
            //Deviations
            List<int[]> results;

            if (myRMSDerCB.SelectedIndex != 0)
            {
                string npd = myRMSDerCB.SelectedValue.ToString();
                string[] pp = npd.Split(',');
                short w1 = Int16.Parse(pp[0]);
                short w2 = Int16.Parse(pp[1]);
                short gw = Int16.Parse(pp[2]);
                short pf = Int16.Parse(pp[3]);
                // The prediction object that provides ISIableit is created on first use and then
                // reused.
                if (nmdl == null) nmdl = new PredictionNew();

                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    float[] help = new float[aktiveserie.Nw];
                    for (int j = 0; j < aktiveserie.Nw; j++)
                    {
                        help[j] = aktiveserie.samples[i].Spect.ElementAt(j);
                    }
                    // Each spectrum is copied to an array, transformed, and written back into
                    // spect, while the mean is summed in the same pass.
                    help = nmdl.ISIableit(help, w1, w2, gw, pf, aktiveserie.Nw);
                    for (int j = 0; j < aktiveserie.Nw; j++)
                    {
                        spect[i, j] = help[j];
                        mean[j] += spect[i, j];
                    }
                }
            }
            else
            {
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    for (int j = 0; j < aktiveserie.Nw; j++)
                    {
                        spect[i, j] = aktiveserie.samples[i].Spect.ElementAt(j);
                        mean[j] += spect[i, j];
                    }
                }
            }
            // Turns the column sums into the mean spectrum.
            for (int i = 0; i < mean.Length; i++) mean[i] = mean[i] / aktiveserie.Ns;
            results = new List<int[]>();
            int count = 0;
            for (int r = 0; r < aktiveserie.Ns; r++)
            {
                // Every sample, deleted or not, starts unselected; only the kept ones are set
                // again below.
                aktiveserie.samples[r].Selected = false;
                int sum = 0;
                int count2 = 0;
                for (int i = 0; i < mean.Length; i++)
                {
                    // The wavelength of point i is Sw + (Ew - Sw)/(Nw - 1) * i. When myExclWater
                    // is ticked, points strictly inside 1420..1470 or 1900..1960 are skipped and
                    // counted in count2.
                    if (myExclWater.IsChecked == true && (aktiveserie.Sw + (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) * i > 1900 &&
                        aktiveserie.Sw + (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) * i < 1960 ||
                        aktiveserie.Sw + (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) * i > 1420 && aktiveserie.Sw + (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) * i < 1470))
                    {
                        count2++;
                    }
                    else sum += (int)((spect[r, i] - mean[i]) * 1000000f);
                }
                // Stores [sample index, mean signed deviation] over the points used. Example: Nw =
                // 700 with 50 points excluded divides by 650. If every point were excluded, the
                // divisor would be zero.
                results.Add(new int[] { count, sum / (aktiveserie.Nw - count2) });
                count++;
            }

            // best and worst start at 0, so best ends as the largest deviation if it is positive,
            // and worst as the smallest if it is negative. click is the first sample with the
            // smallest absolute deviation, i.e. closest to the mean spectrum.
            int[] best = new int[2];
            int[] worst = new int[2];
            int[] click = results[0];
            for (int i = 0; i < results.Count; i++)
            {
                if (best[1] < results[i][1]) best = results[i];
                if (worst[1] > results[i][1]) worst = results[i];
                if (Math.Abs(click[1]) > Math.Abs(results[i][1])) click = results[i];
            }
            // range is the span the steps are spread over; with range 1000 and group size 10, each
            // step is 100.
            int range = best[1] - worst[1];
            int p = 0;
            results = results.OrderByDescending(x => x[1]).ToList();
            List<string[]> results2 = new List<string[]>();
            for (int i = 0; i < results.Count; i++)
            {
                results2.Add(new string[] { results[i][0] + "", results[i][1] + "", "" });
                // results still holds the same array objects, so reference equality finds click's
                // place p in the descending list.
                if (results[i] == click) p = i;
            }
            int dist = (int)RMSgroupsize.Value.Value;
            int l = 1;
            // Walks below click towards target levels click - l*range/dist. When the next entry
            // falls below the current level, whichever of the pair is nearer the level is kept and
            // l advances; otherwise the current entry is dropped and the index stays. Example:
            // click 20 with step 100 keeps the entry nearest -80, then the one nearest -180.
            for (int i = p + 1; i < results.Count; i++)
            {
                if (i + 1 < results.Count && results[i + 1][1] < click[1] - l * range / dist)
                {
                    if (results[i + 1][1] - (click[1] - l * range / dist) < (click[1] - l * range / dist) - results[i][1])
                        results.RemoveAt(i + 1);
                    else results.RemoveAt(i);
                    l++;
                }
                else
                {
                    results.RemoveAt(i);
                    i--;
                }
            }
            l = 1;
            // The same walk runs upward towards the largest deviation, with levels click +
            // l*range/dist, keeping the nearer neighbour of each level and dropping the rest.
            for (int i = p - 1; i > 0; i--)
            {
                if (i - 1 >= 0 && results[i - 1][1] > click[1] + l * range / dist)
                {
                    if (results[i - 1][1] - (click[1] + l * range / dist) > click[1] + l * range / dist - results[i][1])
                        results.RemoveAt(i - 1);
                    else results.RemoveAt(i);
                    l++;
                    i--;
                }
                else
                {
                    results.RemoveAt(i);
                }
            }

            l = 0;
            // l is reused as the sample index and compared with the first element of each kept
            // entry.
            foreach (Sample sample in aktiveserie.samples)
            {
                foreach (int[] r in results)
                {
                    if (l == r[0])
                        sample.Selected = true;
                }
                l++;
            }
            // Marks the kept entries in the third column of the full list shown in RMSdg.
            foreach (string[] r2 in results2)
            {
                foreach (int[] r in results)
                {
                    if (r2[0] == r[0] + "") r2[2] = "selected";
                }
                l++;
            }
            // Shows how many samples were kept.
            myRMSBox.Text = results.Count + "";
            RMSMeanUnitLbl.Content = "";

            RMSSampleSet.Text = "";
            RMSSampleSetLbl.Content = "";
            RMSdg.ItemsSource = null;

            // Columns are removed from the end, then rebuilt to bind to the three array elements
            // of results2.
            for (int i = RMSdg.Columns.Count; i > 0; i--) RMSdg.Columns.RemoveAt(i - 1);
            RMSdg.Columns.Add(AddDataGridTextColumn("Name", 200, true, "[0]", -1));
            RMSdg.Columns.Add(AddDataGridTextColumn("Deviation", 100, true, "[1]", -1));
            RMSdg.Columns.Add(AddDataGridTextColumn("", 100, true, "[2]", -1));
            RMSdg.AutoGenerateColumns = false;
            RMSdg.ItemsSource = results2;
        }
        private void OnUnSelectSamples(object sender, EventArgs e)
        {
            // DG_SelectionChanged is detached while clearing, so it does not react to each change,
            // then attached again. It ends up attached even if it was not before.
            mySampleData.SelectionChanged -= DG_SelectionChanged;
            foreach (Sample sample in aktiveserie.samples)
            {
                sample.Selected = false;
            }
            mySampleData.UnselectAll();
            mySampleTableData.UnselectAll();
            mySampleData.SelectionChanged += DG_SelectionChanged;

        }
        private void OnRevSelectSamples(object sender, EventArgs e)
        {
            int count = 0;
            for (int i = 0; i < aktiveserie.Ns; i++)
            {
                if (aktiveserie.samples[i].Selected) count++;
            }
            // With nothing selected, inverting would select everything, so the user only gets a
            // message.
            if (count == 0)
            {
                OnInformation("No samples selected.");
            }
            else
            {
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    // Deleted samples are inverted too.
                    aktiveserie.samples[i].Selected = !aktiveserie.samples[i].Selected;
                }
            }
        }

        private void OnSamplesAdd(object sender, EventArgs e)
        {
            // e is passed on as RoutedEventArgs; it becomes null when e is another EventArgs type.
            OnSerieImport(sender, e as RoutedEventArgs);
        }

        private void OnAllSamplesCopyToSerie(object sender, EventArgs e)
        {
            // Both menu entries share one overload; the flag is true here and false in the handler
            // below.
            OnSamplesCopyToSerie(true);
        }
        private void OnSamplesCopyToSerie(object sender, EventArgs e)
        {
            OnSamplesCopyToSerie(false);
        }

    }

}
