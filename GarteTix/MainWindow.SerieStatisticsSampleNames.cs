/*
 * Main-window event handlers that act on the active sample set `aktiveserie`. `OnStatistic` and
 * `OnConstCorrelation` copy each sample's `Lab` values into a samples × constituents float matrix
 * and pass it to a statistics or correlation window. In that matrix, deleted samples (and
 * unselected ones, if the user chose selected only) are overwritten with the missing-value marker
 * `miss`. `OnModifySampleNames`, `OnModifySampleIds` and `OnModifySampleCodes` first gather the
 * `Position` values of the samples to edit. They then read a dialog's choice and rewrite `Name`,
 * `Id` or `Code` only for samples whose `Position` is in that list. Each handler asks "all or
 * selected" only when not every relevant sample is already selected. `OnSeriePLSScores` opens the
 * prediction view and collapses most of its validation panels.
 */
using Accord.MachineLearning.Bayes;
using Accord.MachineLearning.Clustering;
using Accord.MachineLearning.DecisionTrees;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Math;
using Accord.Math.Decompositions;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Kernels;
using Accord.Statistics.Links;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression.Multinomial;
using Accord.Statistics.Visualizations;
using Alligator;
using ClosedXML.Excel;
using HelixToolkit.Wpf;
using IronPython.Hosting;
using IronPython.Modules;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.CSharp;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf.IO;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Serialization;
using RDotNet;
using PdfSharpCore.Pdf;
using OxyPlot.Wpf;
namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {

        /// <summary>
        /// Calls `OnPredictionOpen` first, so the hiding and resizing below act on the view it has
        /// just set up rather than being overridden by it.
        /// </summary>
        private void OnSeriePLSScores(object sender, System.EventArgs e)
        {
            OnPredictionOpen();

            // Points the validation series selector at the active sample set, so the prediction
            // view starts on the set being worked on.
            Valseries.SelectedItem = aktiveserie;

            // Hides every model list (PLS, PCA, local, SVM, ANN and MLR), leaving the view without
            // any model picker.
            Valmodels.Visibility = Visibility.Hidden;
            ValPCAmodels.Visibility = Visibility.Hidden;
            ValLOCALmodels.Visibility = Visibility.Hidden;
            ValSVMmodels.Visibility = Visibility.Hidden;
            ValANNmodels.Visibility = Visibility.Hidden;
            ValMLRmodels.Visibility = Visibility.Hidden;
            // Sets these rows to zero height so they take no space at all, which `Hidden` alone
            // would not do. `myProjectValData2` is not in this list, so it keeps its height.
            this.myProjectValData1.Height = 0.0;
            this.myProjectValData3.Height = 0.0;
            this.myProjectValData4.Height = 0.0;
            this.myProjectValData5.Height = 0.0;
            this.myProjectValData6.Height = 0.0;
            this.myProjectValData7.Height = 0.0;
            // Collapses the third column, then hides the validation panel, the series panel and
            // the options button; the list button is relabelled to match this reduced layout.
            vc3.Width = new GridLength(0);
            ValidationsSP1.Visibility = Visibility.Hidden;
            myValSeriesSP.Visibility = Visibility.Hidden;
            myPreOptionsBtn.Visibility = Visibility.Hidden;
            myPreListBtn.Content = "Compress";
        }

        /// <summary>
        /// Builds a masked lab-value matrix of the active sample set and opens a `StatisticWindow`
        /// on it.
        /// </summary>
        async private void OnStatistic(object sender, System.EventArgs e)
        {
            // With no constituents the matrix would have no columns, so the user is told and
            // nothing opens.
            if (aktiveserie.Nc == 0)
            {
                OnInformation("No constituent data in the sample set.");
                return;
            }

            // `all` stays false unless the user explicitly picks "All samples". `count` and
            // `selected` tally only non-deleted samples.
            bool all = false;
            int count = 0;
            int selected = 0;

            // Deleted samples are skipped here, so they count neither as present nor as selected.
            foreach (Sample sample in aktiveserie.samples)
            {
                if (!sample.Deleted)
                {
                    count++;
                    if (sample.Selected) selected++;
                }
            }


            // Asks only when some non-deleted sample is unselected. If every one is selected,
            // `all` stays false, but the masking below then hides nothing except deleted rows, so
            // the result is the same.
            if (selected < count)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "All samples",
                    NegativeButtonText = "Selected samples",
                    FirstAuxiliaryButtonText = "Cancel"
                };

                var res = await this.ShowMessageAsync("Question", "Statistics for ALL samples or for SELECTED samples only?\n\nSelected samples: " + selected.ToString() + " of " + count.ToString() + "\nDeleted samples are disregarded anyhow.",
                                                       MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
                // "Selected samples" (Negative) leaves `all` false. Cancel returns before any
                // window is created. Example: 5 samples, 1 deleted, 2 selected shows "2 of 4".
                if (res == MessageDialogResult.Affirmative) all = true;
                else if (res == MessageDialogResult.FirstAuxiliary) return;
            }

            // The window receives the same `miss` marker that the matrix is filled with, so it can
            // tell masked cells from real values.
            StatisticWindow win = new StatisticWindow();
            win.miss = this.miss;
            // Rows follow sample order and columns follow constituent order. The array is sized
            // from `Ns` and `Nc`, while the loops use the list counts, so these must agree or the
            // writes go out of range.
            float[,] spc = new float[aktiveserie.Ns, aktiveserie.Nc];
            for (int i = 0; i < aktiveserie.samples.Count; i++)
            {
                for (int c = 0; c < aktiveserie.constituents.Count; c++)
                {
                    spc[i, c] = aktiveserie.samples[i].Lab[c];
                }

                // Lab values are copied first and then overwritten for masked rows. A deleted
                // sample is always masked; an unselected one is masked only when `all` is false.
                // Example: with 3 unselected and "Selected samples" chosen, 3 rows become all
                // `miss`.
                if (aktiveserie.samples[i].Deleted)
                {
                    for (int c = 0; c < aktiveserie.constituents.Count; c++)
                    {
                        spc[i, c] = (float)miss;
                    }
                }
                else if (!aktiveserie.samples[i].Selected && !all)
                {
                    for (int c = 0; c < aktiveserie.constituents.Count; c++)
                    {
                        spc[i, c] = (float)miss;
                    }
                }

            }
            // Rows keep their place even when masked, so row i of `data` is still sample i.
            win.data = spc;
            // Names and units are built in constituent order, so entry c lines up with column c of
            // the matrix.
            List<string> liste = new List<string>();
            for (int c = 0; c < aktiveserie.constituents.Count; c++) liste.Add(aktiveserie.constituents[c].Name);
            win.constituents = liste.ToArray();
            // The window is also given the main window's `separator` and `pathname` values.
            win.separator = separator;
            liste = new List<string>();
            for (int c = 0; c < aktiveserie.constituents.Count; c++) liste.Add(aktiveserie.constituents[c].Unit);
            win.units = liste.ToArray();
            win.pathname = pathname;

            // Every input is assigned before `Show` and `Display` are called, and `Display` runs
            // after the window is shown.
            win.Show();
            win.Display();
        }

        /// <summary>
        /// Builds the same masked matrix as `OnStatistic` and opens the constituent correlation
        /// window on it.
        /// </summary>
        async private void OnConstCorrelation(object sender, System.EventArgs e)
        {
            // A correlation needs at least two constituents to pair, so with fewer the user is
            // told and nothing opens.
            if (aktiveserie.Nc < 2)
            {
                OnInformation("Less than two constituents in the sample set.");
                return;
            }

            // Same count of non-deleted and selected samples as in `OnStatistic`, feeding the same
            // all-or-selected question.
            bool all = false;
            int count = 0;
            int selected = 0;

            foreach (Sample sample in aktiveserie.samples)
            {
                if (!sample.Deleted)
                {
                    count++;
                    if (sample.Selected) selected++;
                }
            }


            if (selected < count)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "All samples",
                    NegativeButtonText = "Selected samples",
                    FirstAuxiliaryButtonText = "Cancel"
                };

                var res = await this.ShowMessageAsync("Question", "Plot for ALL samples or for SELECTED samples only?\n\nSelected samples: " + selected.ToString() + " of " + count.ToString() + "\nDeleted samples are disregarded anyhow.",
                                                       MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
                if (res == MessageDialogResult.Affirmative) all = true;
                else if (res == MessageDialogResult.FirstAuxiliary) return;
            }

            // The dialog object is created only after the user has not cancelled.
            ConstCorrelation cor_dlg = new ConstCorrelation();
            // Masking rule is identical to `OnStatistic`: deleted rows always become `miss`, and
            // unselected rows do too unless "All samples" was chosen.
            float[,] spc = new float[aktiveserie.Ns, aktiveserie.Nc];
            for (int i = 0; i < aktiveserie.samples.Count; i++)
            {
                for (int c = 0; c < aktiveserie.constituents.Count; c++)
                {
                    spc[i, c] = aktiveserie.samples[i].Lab[c];
                }

                if (aktiveserie.samples[i].Deleted)
                {
                    for (int c = 0; c < aktiveserie.constituents.Count; c++)
                    {
                        spc[i, c] = (float)miss;
                    }
                }
                else if (!aktiveserie.samples[i].Selected && !all)
                {
                    for (int c = 0; c < aktiveserie.constituents.Count; c++)
                    {
                        spc[i, c] = (float)miss;
                    }
                }

            }
            // The dialog gets the matrix and the `miss` marker together, so masked cells can be
            // recognised.
            cor_dlg.spc = spc;
            cor_dlg.miss = this.miss;
            List<string> liste = new List<string>();
            for (int c = 0; c < aktiveserie.constituents.Count; c++) liste.Add(aktiveserie.constituents[c].Name);
            cor_dlg.const_names = liste.ToArray();
            liste = new List<string>();
            // Sample names are taken for every sample, masked or not, so name i stays aligned with
            // row i of `spc`.
            for (int c = 0; c < aktiveserie.samples.Count; c++) liste.Add(aktiveserie.samples[c].Name);
            cor_dlg.sample_names = liste.ToArray();

            // Shown first, then `Display` is called once all fields are set.
            cor_dlg.Show();
            cor_dlg.Display();
        }

        /// <summary>
        /// Rewrites the `Name` of chosen samples according to the mode picked in a `SampleNames`
        /// dialog.
        /// </summary>
        async private void OnModifySampleNames(object sender, System.EventArgs e)
        {
            SampleNames sn_dlg = new SampleNames();

            // Collects the `Position` of every selected sample. Unlike the statistics handlers,
            // deleted samples are not excluded here.
            List<int> list = new List<int>();
            foreach (Sample d in aktiveserie.samples)
            {
                if (d.Selected)
                    list.Add(d.Position);
            }
            // Asks only when fewer samples are selected than the set holds. The message lists the
            // selected positions joined by ", ", which is empty if none are selected.
            if (list.Count < aktiveserie.Ns)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "All samples",
                    NegativeButtonText = "Selected samples",
                    FirstAuxiliaryButtonText = "Cancel"
                };

                var res = await this.ShowMessageAsync("Question", "Modify sample names for ALL samples or for SELECTED samples only?\n\nRange of selected samples: " + string.Join(", ", list.ToArray()),
                                                       MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
                // Only "All samples" replaces the list with every sample's `Position`. Any other
                // answer keeps the selected positions, and the method goes on to show the dialog.
                if (res == MessageDialogResult.Affirmative || res == MessageDialogResult.Negative)
                {
                    if (res == MessageDialogResult.Affirmative)
                    {
                        list = new List<int>();
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            list.Add(aktiveserie.samples.ElementAt(i).Position);
                        }
                    }
                }
            }

            // Nothing changes unless the dialog returns true. Mode 0 does nothing.
            if (sn_dlg.ShowDialog() == true)
            {
                // Every mode below walks `samples` in list order and edits a sample only if its
                // `Position` is in `list`. `Contains` scans the list, so each pass costs samples ×
                // list entries.
                if (sn_dlg.mode == 0)
                {
                }
                else if (sn_dlg.mode == 1)
                {
                    // Mode 1 replaces each occurrence of `In` with `Out`. Example: "A-01" with In
                    // "-" and Out "_" becomes "A_01". `String.Replace` throws if `In` is empty.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                            aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.Replace(sn_dlg.In, sn_dlg.Out);
                    }
                }
                else if (sn_dlg.mode == 2)
                {
                    // Mode 2 changes case: the whole name goes to upper case when `capital` is
                    // set, otherwise to lower case.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (sn_dlg.capital)
                                aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.ToUpper();
                            else
                                aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.ToLower();
                        }
                    }
                }
                else if (sn_dlg.mode == 3)
                {
                    // Mode 3 adds `In` to the name. Position 1 prefixes it, 2 appends it, and 0
                    // replaces the whole name with `In`; any other position leaves names
                    // unchanged.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            // Inserting at index `Length` appends. Example: "S5" with In "x" gives
                            // "xS5" for position 1 and "S5x" for position 2.
                            if (sn_dlg.position == 1)
                                aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.Insert(0, sn_dlg.In);
                            else if (sn_dlg.position == 2)
                                aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.Insert(aktiveserie.samples.ElementAt(i).Name.Length, sn_dlg.In);
                            else if (sn_dlg.position == 0)
                                aktiveserie.samples.ElementAt(i).Name = sn_dlg.In;
                        }
                    }
                }
                else if (sn_dlg.mode == 4)
                {
                    // Mode 4 removes `count` characters: from the front for position 1, from the
                    // end for position 2, or the whole name for position 0.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            // Trimming happens only when the name is longer than `count`, so
                            // `Substring` stays in range. Example: "Sample12" with count 3 gives
                            // "ple12" (front) or "Sampl" (end).
                            if (aktiveserie.samples.ElementAt(i).Name.Length > sn_dlg.count)
                            {
                                if (sn_dlg.position == 1)
                                    aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.Substring(sn_dlg.count);
                                else if (sn_dlg.position == 2)
                                    aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.Substring(0, aktiveserie.samples.ElementAt(i).Name.Length - sn_dlg.count);
                                else if (sn_dlg.position == 0)
                                    aktiveserie.samples.ElementAt(i).Name = "";
                            }
                            else
                            {
                                // A name no longer than `count` would lose everything, so it is
                                // set to empty whatever the position. Example: "abc" with count 3
                                // becomes "".
                                aktiveserie.samples.ElementAt(i).Name = "";
                            }
                        }
                    }
                }
                else if (sn_dlg.mode == 5)
                {
                    // Mode 5 renames the chosen samples to consecutive numbers. This first pass
                    // counts how many will be numbered, in order to size the padding.
                    int counter = 0;
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                            counter++;
                    }

                    // `step` is the digit count of the total and becomes the minimum width for the
                    // "D" format. Example: 120 samples gives step 3, producing "001" to "120".
                    int step = counter.ToString().Length;
                    // With `RB1` checked, `step` is 0, and "D0" applies no padding, producing "1",
                    // "2" and so on.
                    if (sn_dlg.RB1.IsChecked == true)
                    {
                        step = 0;
                    }

                    counter = 0;
                    // Numbers start at 1 and follow the order of `samples`, not the order of
                    // `list`.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            aktiveserie.samples.ElementAt(i).Name = (counter + 1).ToString("D" + step.ToString());
                            counter++;
                        }
                    }
                }
                else if (sn_dlg.mode == 6)
                {
                    // Mode 6 keeps each name and appends "_" plus a running number. The padding
                    // width is again the digit count of the total, unless `RB1n` is checked.
                    int counter = 0;
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                            counter++;
                    }

                    int step = counter.ToString().Length;
                    if (sn_dlg.RB1n.IsChecked == true)
                    {
                        step = 0;
                    }

                    counter = 0;
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            // Appends at the end of the name. Example: 12 chosen samples turn "X"
                            // into "X_01" for the first one and "X_12" for the last.
                            aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.Insert(aktiveserie.samples.ElementAt(i).Name.Length, "_" + (counter + 1).ToString("D" + step.ToString()));
                            counter++;
                        }
                    }
                }
                else if (sn_dlg.mode == 7)
                {
                    // Mode 7 keeps only the first `count` characters. Names already no longer than
                    // `count` are left as they are, so `Substring` never runs past the end.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (aktiveserie.samples.ElementAt(i).Name.Length > sn_dlg.count)
                            {
                                aktiveserie.samples.ElementAt(i).Name = aktiveserie.samples.ElementAt(i).Name.Substring(0, sn_dlg.count);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same scope question and mode handling as `OnModifySampleNames`, but it writes each
        /// sample's `Id`, and it adds mode 8.
        /// </summary>
        async private void OnModifySampleIds(object sender, System.EventArgs e)
        {
            // Collects selected positions exactly as for names, including deleted samples.
            List<int> list = new List<int>();
            foreach (Sample d in aktiveserie.samples)
            {
                if (d.Selected)
                    list.Add(d.Position);
            }
            // Only "All samples" widens the list. Unlike the names handler, this question is asked
            // before the dialog is created.
            if (list.Count < aktiveserie.Ns)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "All samples",
                    NegativeButtonText = "Selected samples",
                    FirstAuxiliaryButtonText = "Cancel"
                };

                var res = await this.ShowMessageAsync("Question", "Modify sample descriptions for ALL samples or for SELECTED samples only?\n\nRange of selected samples: " + string.Join(", ", list.ToArray()),
                                                       MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
                if (res == MessageDialogResult.Affirmative || res == MessageDialogResult.Negative)
                {
                    if (res == MessageDialogResult.Affirmative)
                    {
                        list = new List<int>();
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            list.Add(aktiveserie.samples.ElementAt(i).Position);
                        }
                    }
                }
            }

            // `Desc` is called on the dialog before it is shown. The mode values read afterwards
            // mean the same as for names.
            SampleNames sn_dlg = new SampleNames();
            sn_dlg.Desc();
            if (sn_dlg.ShowDialog() == true)
            {
                // Modes 1 to 7 apply the name rules to `Id`: replace, case, insert, trim,
                // renumber, append a number, and truncate. Worked examples match those in
                // `OnModifySampleNames`.
                if (sn_dlg.mode == 0)
                {
                }
                else if (sn_dlg.mode == 1)
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                            aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.Replace(sn_dlg.In, sn_dlg.Out);
                    }
                }
                else if (sn_dlg.mode == 2)
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (sn_dlg.capital)
                                aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.ToUpper();
                            else
                                aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.ToLower();
                        }
                    }
                }
                else if (sn_dlg.mode == 3)
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (sn_dlg.position == 1)
                                aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.Insert(0, sn_dlg.In);
                            else if (sn_dlg.position == 2)
                                aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.Insert(aktiveserie.samples.ElementAt(i).Id.Length, sn_dlg.In);
                            else if (sn_dlg.position == 0)
                                aktiveserie.samples.ElementAt(i).Id = sn_dlg.In;
                        }
                    }
                }
                else if (sn_dlg.mode == 4)
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (aktiveserie.samples.ElementAt(i).Id.Length > sn_dlg.count)
                            {
                                if (sn_dlg.position == 1)
                                    aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.Substring(sn_dlg.count);
                                else if (sn_dlg.position == 2)
                                    aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.Substring(0, aktiveserie.samples.ElementAt(i).Id.Length - sn_dlg.count);
                                else if (sn_dlg.position == 0)
                                    aktiveserie.samples.ElementAt(i).Id = "";
                            }
                            else
                            {
                                aktiveserie.samples.ElementAt(i).Id = "";
                            }
                        }
                    }
                }
                else if (sn_dlg.mode == 5)
                {
                    // `counter` here is a member of the window rather than a local, so both passes
                    // in modes 5 and 6 overwrite that shared value. It is left holding the number
                    // of samples renumbered.
                    counter = 0;
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                            counter++;
                    }

                    int step = counter.ToString().Length;
                    if (sn_dlg.RB1.IsChecked == true)
                    {
                        step = 0;
                    }

                    counter = 0;
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            aktiveserie.samples.ElementAt(i).Id = (counter + 1).ToString("D" + step.ToString());
                            counter++;
                        }
                    }
                }
                else if (sn_dlg.mode == 6)
                {
                    counter = 0;
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                            counter++;
                    }

                    int step = counter.ToString().Length;
                    if (sn_dlg.RB1n.IsChecked == true)
                    {
                        step = 0;
                    }

                    counter = 0;
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.Insert(aktiveserie.samples.ElementAt(i).Id.Length, "_" + (counter + 1).ToString("D" + step.ToString()));
                            counter++;
                        }
                    }
                }
                else if (sn_dlg.mode == 7)
                {
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                        {
                            if (aktiveserie.samples.ElementAt(i).Id.Length > sn_dlg.count)
                            {
                                aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Id.Substring(0, sn_dlg.count);
                            }
                        }
                    }
                }
                else if (sn_dlg.mode == 8)
                {
                    // Mode 8 copies each chosen sample's current `Name` into its `Id`.
                    for (int i = 0; i < aktiveserie.samples.Count; i++)
                    {
                        if (list.Contains(aktiveserie.samples.ElementAt(i).Position))
                            aktiveserie.samples.ElementAt(i).Id = aktiveserie.samples.ElementAt(i).Name;
                    }
                }
            }
        }

        /// <summary>
        /// Sets one product code, typed by the user, on the chosen samples.
        /// </summary>
        async private void OnModifySampleCodes(object sender, System.EventArgs e)
        {
            // Same selection step as the other edit handlers. Only "All samples" widens the list
            // to every `Position`.
            List<int> list = new List<int>();
            foreach (Sample d in aktiveserie.samples)
            {
                if (d.Selected)
                    list.Add(d.Position);
            }
            if (list.Count < aktiveserie.Ns)
            {
                MetroDialogSettings settings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "All samples",
                    NegativeButtonText = "Selected samples",
                    FirstAuxiliaryButtonText = "Cancel"
                };

                var res = await this.ShowMessageAsync("Question", "Modify product codes for ALL samples or for SELECTED samples only?\n\nRange of selected samples: " + string.Join(", ", list.ToArray()),
                                                       MessageDialogStyle.AffirmativeAndNegativeAndSingleAuxiliary, settings);
                if (res == MessageDialogResult.Affirmative || res == MessageDialogResult.Negative)
                {
                    if (res == MessageDialogResult.Affirmative)
                    {
                        list = new List<int>();
                        for (int i = 0; i < aktiveserie.samples.Count; i++)
                        {
                            list.Add(aktiveserie.samples.ElementAt(i).Position);
                        }
                    }
                }
            }

            // Reuses the general `Question` dialog as a single-field entry. `myName` becomes the
            // product code box and is cleared and focused before the dialog opens.
            Question q = new Question();
            q.SkipLbL.Content = "Product code:";
            q.mySkip.Visibility = Visibility.Hidden;
            q.myName.Visibility = Visibility.Visible;
            q.myName.Text = "";
            q.myName.Focus();
            q.StartLbL.Content = "Description:";
            q.myStart.Visibility = Visibility.Hidden;
            q.myID.Visibility = Visibility.Hidden;
            q.GroupLbL.Visibility = Visibility.Visible;
            q.myGroup.Visibility = Visibility.Visible;
            q.Title = "New product code";
            // Collapses five rows to zero height and fixes the label column and window size, so
            // only the code entry and group row take space. The list label and its scroller stay
            // hidden even though their content and margins are set.
            q.r01.Height = new GridLength(0);
            q.r02.Height = new GridLength(0);
            q.r03.Height = new GridLength(0);
            q.r04.Height = new GridLength(0);
            q.r05.Height = new GridLength(0);
            q.c0.Width = new GridLength(150);
            q.Height = 120;
            q.Width = 410;
            q.ListLbL.Visibility = Visibility.Hidden;
            q.ListLbL.Content = "Sample sets in project:";
            q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            q.myListSC.Visibility = Visibility.Hidden;
            q.myListSC.Margin = new Thickness(0, 10, 5, 5);
            // `checkname` is switched off for this use of the dialog, since the text entered is a
            // product code.
            q.checkname = false;
            // Codes are assigned only if the dialog returns true. The same text goes to every
            // chosen sample, and an empty entry is written as an empty code.
            if (q.ShowDialog() == true)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Looks up each sample by `list[i] - 1`, which relies on `Position` being
                    // 1-based and equal to the index plus one. Example: position 3 maps to
                    // `samples[2]`.
                    Sample d = aktiveserie.samples[list[i] - 1];
                    d.Code = q.myName.Text;
                }
            }
        }
    }
}
