/*
 * Opens the spectral math-treatment dialog and writes the treated spectra back out in several
 * ways: into the active sample set, into a new copy of it, to a CSV file or to the clipboard. It
 * also saves the current matrix `sc` into the project and shows progress for a background run of
 * `nmdl3`. Every write path reads the treated spectra from `tspect`, where row i belongs to sample
 * i of `aktiveserie`. When `tspect` does not hold one row per sample, the steps listed in
 * `mySMList` are replayed through `MathTreatment` to rebuild it. A `BackgroundWorker` polls
 * `nmdl3.woutput` and reports each new output line to `worker2_ProgressChanged`, which shows it in
 * a grid and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using FontWeights = System.Windows.FontWeights;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

using HelixToolkit.Wpf;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using OxyPlot;

using RDotNet;

using Alligator;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Fills a `Math_Treatment` dialog with the active set's axis settings, the spectra of
        /// `spc` and several alphabetically sorted name lists. If the dialog is confirmed, the list
        /// indices it returns are turned into positions in `series` or in the constituent list, and
        /// the chosen treatment is applied through `MathTreatment`.
        /// </summary>
        private void OnMathTreatment(object sender, RoutedEventArgs e)
        {
            Math_Treatment form = new Math_Treatment();
            if (EXPERT)
                form.EXPERT = true;

            form.sw = aktiveserie.Sw;
            form.ew = aktiveserie.Ew;
            form.ns = aktiveserie.Ns;
            form.nw = aktiveserie.Nw;
            form.dc = aktiveserie.Dc;
            form.xUnit = aktiveserie.xUnit;

            form.spect = spc.l_spect;

            List<string> serienames = new List<string>();
            // Only series holding exactly one spectrum, with the same number of points as
            // `spc.nw`, are offered in `liste`.
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Ns == 1)
                {
                    if (series.ElementAt(i).Nw == spc.nw)
                        serienames.Add(series.ElementAt(i).Name);
                }
            }
            // The list is sorted, so an index the dialog returns into `liste` refers to this
            // sorted order and not to `series`. That is why the series index is looked up again by
            // name after the dialog closes.
            form.liste = serienames.OrderBy(f => f).ToList<string>();

            List<string> sampnames = new List<string>();
            for (int i = 0; i < aktiveserie.Ns; i++)
            {
                sampnames.Add(aktiveserie.samples[i].Name);
            }
            form.snames = sampnames.OrderBy(f => f).ToList<string>();

            List<string> serienames_reps = new List<string>();
            // `listr` offers series where Ns exceeds twice the number of distinct sample names.
            // The label carries " (n = Ns)", which is cut off again for kind 32.
            for (int i = 0; i < series.Count; i++)
            {
                HashSet<string> serie_repnames = new HashSet<string>();
                for (int j = 0; j < series[i].samples.Count; j++)
                {
                    serie_repnames.Add(series[i].samples.ElementAt(j).Name);
                }
                // For example, 10 spectra under 4 distinct names pass because 10 > 8, while 8
                // spectra under 4 names fail because 8 > 8 is false.
                if (series[i].Ns > 2 * serie_repnames.Count)
                    if (series[i].Nw == spc.nw)
                        serienames_reps.Add(series[i].Name + " (n = " + series[i].Ns.ToString() + ")");
            }
            form.listr = serienames_reps.OrderBy(f => f).ToList<string>();

            List<string> constituentsnames = new List<string>();
            for (int i = 0; i < aktiveserie.Nc; i++)
            {
                constituentsnames.Add(aktiveserie.constituents[i].Name);
            }
            // `constituentsnames` itself stays in constituent order; only the copy passed to the
            // form is sorted. `IndexOf` on it therefore yields the constituent position.
            form.sconstituents = constituentsnames.OrderBy(f => f).ToList<string>();

            List<string> scategorics = new List<string>();
            for (int i = 0; i < aktiveserie.Nc; i++)
            {
                if (aktiveserie.constituents[i].Categorical)
                    scategorics.Add(aktiveserie.constituents[i].Name);
            }
            form.scategorials = scategorics.OrderBy(f => f).ToList<string>();
            form.max = aktiveserie.Ns;
            form.readin();
            form.Close.Focus();

            // The five stored scripts are preselected only when the array has at least five
            // entries.
            if (project.scripts != null && project.scripts.Length > 4)
            {
                form.myUDList1CB.SelectedItem = project.scripts[0];
                form.myUDList2CB.SelectedItem = project.scripts[1];
                form.myUDList3CB.SelectedItem = project.scripts[2];
                form.myUDList4CB.SelectedItem = project.scripts[3];
                form.myUDList5CB.SelectedItem = project.scripts[4];
            }

            if (form.ShowDialog() == true)
            {
                // For these kinds, `param[0]` is an index into the sorted `liste`. It is replaced
                // by the position in `series` of the first single-spectrum series with that name.
                // If no name matches, `param[0]` keeps the list index.
                if (form.kind == 13 || form.kind == 14 || form.kind == 113 || form.kind == 114)
                {
                    if (form.param[0] > -1)
                    {
                        for (int i = 0; i < series.Count; i++)
                        {
                            if (series.ElementAt(i).Ns == 1)
                                if (form.liste[form.param[0]] == series.ElementAt(i).Name)
                                {
                                    form.param[0] = i;
                                    break;
                                }
                        }
                    }
                }
                // Kind 2 with option 5 carries its `liste` index in `param[1]` instead of
                // `param[0]`, and it is remapped the same way.
                if (form.kind == 2)
                {
                    if (form.param[0] == 5)
                    {
                        for (int i = 0; i < series.Count; i++)
                        {
                            if (series.ElementAt(i).Ns == 1)
                                if (form.liste[form.param[1]] == series.ElementAt(i).Name)
                                {
                                    form.param[1] = i;
                                    break;
                                }
                        }
                    }
                }
                // `param[2]` indexes `listr`. The " (n = …)" suffix is cut at its last " (", so
                // "Wheat (n = 12)" becomes "Wheat", and a name that itself contains " (" is kept
                // whole. The first series with that name in `series` is taken.
                if (form.kind == 32)
                {
                    for (int i = 0; i < series.Count; i++)
                    {
                        string serrr = form.listr[form.param[2]].Substring(0, form.listr[form.param[2]].LastIndexOf(" ("));
                        if (serrr == series.ElementAt(i).Name)
                        {
                            form.param[2] = i;
                            break;
                        }
                    }
                }
                // Constituent choices come back as indices into the sorted name lists and are
                // mapped back by name to the constituent's position.
                if (form.kind == 44 && form.param[0] > -1) form.param[0] = constituentsnames.IndexOf(form.sconstituents[form.param[0]]);
                if ((form.kind == 33 || form.kind == 34) && form.param[2] > -1) form.param[2] = constituentsnames.IndexOf(form.sconstituents[form.param[2]]);
                // `scategorials` holds only categorical constituents, so its index differs from
                // the constituent position. For example, with constituents [N, Type, P] and only
                // Type categorical, index 0 maps to `IndexOf("Type")` = 1.
                if ((form.kind == 41 || form.kind == 42) && form.param[0] == 6 && form.param[1] > -1) form.param[1] = constituentsnames.IndexOf(form.scategorials[form.param[1]]);
                // The indices have been remapped at this point, so `MathTreatment` receives
                // positions in `series` and in the constituent list rather than dialog list
                // positions.
                MathTreatment(form.kind, form.param, false, true, true, spc, form.script);

                project.scripts = form.snames.ToArray();

                stsp3.Visibility = Visibility.Hidden;

            }

        }

        /// <summary>
        /// Copies the treated spectra from `tspect` into the stored spectra of `aktiveserie`. When
        /// `tspect` has one row per sample, it is copied directly, either for all samples or only
        /// for the selected ones. Otherwise, in the mean/SD view only, every step in `mySMList` is
        /// replayed on the stored spectra to produce per-sample results, which are then copied.
        /// </summary>
        private async void OnSpectraReplaceSerie(object sender, EventArgs e)
        {
            int ns = 0;
            for (int i = 0; i < aktiveserie.Ns; i++)
            {
                if (aktiveserie.samples[i].Selected)
                    ns++;
            }
            // The x-offset `spc.nw1` is stored in `Dc` before either branch runs, so it is kept
            // even when no spectra are copied.
            aktiveserie.Dc = spc.nw1; // remember x-offset value also for recalculation of DAC
            // A row count equal to Ns means `tspect` holds one treated spectrum per sample, in
            // sample order.
            if (tspect.GetLength(0) == aktiveserie.Ns)
            {
                if (ns != aktiveserie.Ns)
                {
                    var mySettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "all spectra",
                        NegativeButtonText = "ony selected spectra",
                        DefaultButtonFocus = MessageDialogResult.Affirmative
                    };
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", "Shall all spectra in the sample set be modified and saved?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    // Choosing only the selected spectra overwrites just those rows. Unselected
                    // samples keep their previous spectra.
                    if (res == MessageDialogResult.Negative)
                    {
                        for (int i = 0; i < aktiveserie.Ns; i++)
                        {
                            if (aktiveserie.samples[i].Selected)
                                for (int j = 0; j < aktiveserie.Nw; j++)
                                {
                                    aktiveserie.samples.ElementAt(i).Spect[j] = tspect[i, j];
                                }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < aktiveserie.Ns; i++)
                        {
                            for (int j = 0; j < aktiveserie.Nw; j++)
                            {
                                aktiveserie.samples.ElementAt(i).Spect[j] = tspect[i, j];
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < aktiveserie.Ns; i++)
                    {
                        for (int j = 0; j < aktiveserie.Nw; j++)
                        {
                            aktiveserie.samples.ElementAt(i).Spect[j] = tspect[i, j];
                        }
                    }
                }

            }

            else
            {
                // This exact plot title marks the view where `tspect` does not hold one row per
                // sample. Under any other title with a differing row count nothing is written,
                // although the closing message is still shown.
                if (myTBPlot.Text == "mean spectrum, +- 1* SD absorbance values, plus convex hull shown")
                {
                    Spectra spc1 = new Spectra(aktiveserie.Ns, aktiveserie.Nw);

                    spc1.sw = aktiveserie.Sw;
                    spc1.ew = aktiveserie.Ew;
                    spc1.nw1 = aktiveserie.Dc;
                    // The point spacing is (Ew − Sw)/(Nw − 1). For example, Sw = 400, Ew = 2500
                    // and Nw = 1051 give 2100/1050 = 2. This needs Nw above 1.
                    spc1.wi = (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1);

                    for (int i = 0; i < aktiveserie.Ns; i++)
                    {
                        for (int j = 0; j < aktiveserie.Nw; j++)
                        {
                            spc1.l_spect[i, j] = aktiveserie.samples.ElementAt(i).Spect[j];
                        }
                    }
                    // Both `nmdl` offsets are set to zero before the first replayed step runs.
                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;

                    // Each step's `Data` is the string "kind,p1,p2,…". For example, "13,0,2" calls
                    // kind 13 with `param` [0, 2]. Only the first step passes true as the third
                    // argument. After each step, `tspect` is copied back into `spc1`, so the next
                    // step works on the previous result. `Int16.Parse` throws on a non-numeric or
                    // out-of-range entry.
                    for (int ii = 0; ii < mySMList.Items.Count; ii++)
                    {
                        SpectralMath step = mySMList.Items.GetItemAt(ii) as SpectralMath;
                        string[] data = step.Data.Split(',');
                        int[] param = new int[data.Length - 1];

                        for (int i = 0; i < data.Length - 1; i++)
                        {
                            param[i] = Int16.Parse(data[i + 1]);
                        }

                        if (ii == 0)
                            MathTreatment(Int16.Parse(data[0]), param, true, false, false, spc1, "");
                        else
                            MathTreatment(Int16.Parse(data[0]), param, false, false, false, spc1, "");

                        // Replaying kind 16 or 17 also switches the set's y-unit, to reflectance
                        // or to absorbance respectively.
                        if (Int16.Parse(data[0]) == 16)
                            aktiveserie.yUnit = "reflectance";
                        else if (Int16.Parse(data[0]) == 17)
                            aktiveserie.yUnit = "absorbance";

                        for (int i = 0; i < spc1.ns; i++)
                        {
                            for (int j = 0; j < spc1.nw; j++)
                            {
                                spc1.l_spect[i, j] = tspect[i, j];
                            }
                        }
                    }
                    // After the last step, `tspect` holds the fully treated spectra of all
                    // samples, and they replace the stored ones.
                    for (int i = 0; i < aktiveserie.Ns; i++)
                    {
                        for (int j = 0; j < aktiveserie.Nw; j++)
                        {
                            aktiveserie.samples.ElementAt(i).Spect[j] = tspect[i, j];
                        }
                    }
                }
            }
            OnInformation("Please close this tab and reload the sample set to guarantee the correct data are displayed.");
        }

        /// <summary>
        /// Deep-clones the active sample set, asks for a name, description and group, and adds the
        /// clone to `series`. It then writes treated spectra into the clone: either only the
        /// selected spectra taken from `tspect`, with unselected samples removed, or all spectra
        /// recomputed by replaying `mySMList`.
        /// </summary>
        private async void OnSpectraCopySerie(object sender, EventArgs e)
        {

            // The clone is made through serialization, so later edits to `sserie` and its samples
            // leave `aktiveserie` unchanged.
            Serie sserie = Accord.IO.Serializer.DeepClone(aktiveserie);
            sserie.Created = DateTime.Now;

            Question q = new Question();
            q.Title = "Enter sample set information";
            q.SkipLbL.Content = "Name for sample set:";
            q.mySkip.Visibility = System.Windows.Visibility.Hidden;
            q.myName.Visibility = System.Windows.Visibility.Visible;
            q.myName.Focus();
            q.StartLbL.Content = "Description:";
            q.myStart.Visibility = System.Windows.Visibility.Hidden;
            q.myID.Visibility = System.Windows.Visibility.Visible;
            q.GroupLbL.Content = "Group:";
            q.GroupLbL.Visibility = Visibility.Visible;
            q.myGroup.Visibility = System.Windows.Visibility.Hidden;
            q.myName.Text = aktiveserie.Name + " (copy)";
            q.myGroup.Text = aktiveserie.Group;
            q.myID.Text = aktiveserie.Description;
            // The default description lists every applied step as `Name(Param)` after the current
            // description, for example "raw, SNV(0), Deriv(1)".
            if (mySMList.Items.Count > 0)
            {
                for (int i = 0; i < mySMList.Items.Count; i++)
                    q.myID.Text = q.myID.Text + ", " + (mySMList.Items[i] as SpectralMath).Name + "(" + (mySMList.Items[i] as SpectralMath).Param + ")";
            }
            q.myGroups.Visibility = Visibility.Visible;

            // The empty string goes in first, then the active set's group, then every series
            // group, all trimmed. The set drops duplicates, so each group appears once.
            HashSet<string> hs = new HashSet<string>();
            hs.Add("");
            if (aktiveserie != null)
                if (aktiveserie.Group != null)
                    hs.Add(aktiveserie.Group.Trim()); // first add current group of aktive sample set
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Group != null) hs.Add(series.ElementAt(i).Group.Trim());
            }
            q.myGroups.ItemsSource = hs;
            if (aktiveserie != null && aktiveserie.Group != null)
                q.myGroups.SelectedItem = aktiveserie.Group;
            else
                q.myGroups.SelectedIndex = 0;


            q.ListLbL.Visibility = Visibility.Visible;
            q.ListLbL.Content = "Sample sets in project:";
            q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            q.myListSC.Visibility = Visibility.Visible;
            q.myListSC.Margin = new Thickness(0, 10, 5, 5);

            q.checkname = true;
            q.r03.Height = new GridLength(0.0);
            q.r04.Height = new GridLength(0.0);
            q.r05.Height = new GridLength(0.0);
            q.c0.Width = new GridLength(150);
            q.Width = 410;// each item contains text.Width + lbl.Width
            q.Height = 190;// each item contains text.Height


            // The names of the existing sample sets are shown for reference while the user picks a
            // new name.
            for (int i = 0; i < project.series.Count; i++)
            {
                q.myList.Children.Add(new TextBox { Text = project.series.ElementAt(i).Name, BorderThickness = new System.Windows.Thickness(0) });
            }

            if (q.ShowDialog() == true)
            {

                sserie.Name = q.name;
                sserie.Description = q.id;
                sserie.Group = q.myGroups.Text;
                sserie.Dc = spc.nw1; // remember also selected offset value for this x-axis unit
                // The clone joins `series` before its spectra are written. Both branches below
                // therefore change an object that is already in the list.
                series.Add(sserie);

                int ns = 0;
                for (int i = 0; i < sserie.Ns; i++)
                {
                    if (sserie.samples[i].Selected)
                        ns++;
                }

                if (ns != sserie.Ns)
                {
                    var mySettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "all spectra",
                        NegativeButtonText = "ony selected spectra",
                        DefaultButtonFocus = MessageDialogResult.Affirmative
                    };
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", "Shall only the displayed spectra be saved or shall all spectra in sample set be modified and saved?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Negative)
                    {
                        // The loop walks backwards so that `RemoveAt` does not shift samples not
                        // yet visited, and so that index i−1 still matches row i−1 of `tspect`.
                        // For example, with Ns = 3 and selection [yes, no, yes], the loop writes
                        // row 2, removes sample 1, and then writes row 0.
                        for (int i = sserie.Ns; i > 0; i--)
                        {
                            Sample s = sserie.samples[i - 1];
                            if (!s.Selected)
                                sserie.samples.RemoveAt(i - 1);
                            else
                            {
                                s.Datetime = DateTime.Now;
                                for (int j = 0; j < tspect.GetLength(1); j++)
                                {
                                    s.Spect[j] = tspect[i - 1, j];
                                }
                            }
                        }
                        // Returning here skips the replay and the "Sample set saved." message.
                        return;
                    }
                }
                // The all-spectra path rebuilds the spectra from the clone's stored data and
                // replays `mySMList`, the same way `OnSpectraReplaceSerie` does, so `tspect` ends
                // with one row per sample.
                Spectra spc1 = new Spectra(sserie.Ns, sserie.Nw);
                spc1.sw = sserie.Sw;
                spc1.ew = sserie.Ew;
                spc1.nw1 = sserie.Dc;
                spc1.wi = (sserie.Ew - sserie.Sw) / (sserie.Nw - 1);

                for (int i = 0; i < sserie.Ns; i++)
                {
                    for (int j = 0; j < sserie.Nw; j++)
                    {
                        spc1.l_spect[i, j] = sserie.samples.ElementAt(i).Spect[j];
                    }
                }
                // Both `nmdl` offsets are set to zero before the first replayed step runs.
                nmdl.ppreoffset = 0;
                nmdl.ppostoffset = 0;
                // Each `Data` string splits into a kind followed by its parameters. Only the first
                // step passes true as the third argument. `tspect` is fed back into `spc1` after
                // every step.
                for (int ii = 0; ii < mySMList.Items.Count; ii++)
                {
                    SpectralMath step = mySMList.Items.GetItemAt(ii) as SpectralMath;
                    string[] data = step.Data.Split(',');
                    int[] param = new int[data.Length - 1];

                    for (int i = 0; i < data.Length - 1; i++)
                    {
                        param[i] = Int16.Parse(data[i + 1]);
                    }

                    if (ii == 0)
                        MathTreatment(Int16.Parse(data[0]), param, true, false, false, spc1, "");
                    else
                        MathTreatment(Int16.Parse(data[0]), param, false, false, false, spc1, "");

                    if (Int16.Parse(data[0]) == 16)
                        sserie.yUnit = "reflectance";
                    else if (Int16.Parse(data[0]) == 17)
                        sserie.yUnit = "absorbance";

                    for (int i = 0; i < sserie.Ns; i++)
                    {
                        for (int j = 0; j < sserie.Nw; j++)
                        {
                            spc1.l_spect[i, j] = tspect[i, j];
                        }
                    }

                }
                // The replayed result replaces every stored spectrum of the clone. The active
                // sample set is not touched.
                for (int i = 0; i < sserie.Ns; i++)
                {
                    for (int j = 0; j < sserie.Nw; j++)
                    {
                        sserie.samples.ElementAt(i).Spect[j] = tspect[i, j];
                    }
                }
                OnInformation("Sample set saved.");

            }
            else
            {
                OnInformation("Saving sample set aborted.");
            }
        }

        /// <summary>
        /// Asks for a CSV file and writes the active set through `writeTXT`. The third argument is
        /// false when the user picks only the shown spectra and true otherwise. If the file dialog
        /// is cancelled, nothing is written.
        /// </summary>
        private async void OnSpectraCopyASCII(object sender, EventArgs e)
        {
            var fd = new Microsoft.Win32.SaveFileDialog();
            fd.Filter = "CSV Files|*.csv";
            fd.InitialDirectory = pathname;
            fd.CheckFileExists = false;
            if (fd.ShowDialog() == true)
            {

                int ns = 0;
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (aktiveserie.samples[i].Selected)
                        ns++;
                }

                Spectra outt = new Spectra(tspect.GetLength(0), tspect.GetLength(1));

                // The follow-up question is asked only when some samples are unselected. With all
                // samples selected, the all-spectra call runs directly.
                if (ns != aktiveserie.Ns)
                {
                    var mySettings = new MetroDialogSettings()
                    {
                        AffirmativeButtonText = "all spectra",
                        NegativeButtonText = "ony selected shown",
                        DefaultButtonFocus = MessageDialogResult.Affirmative
                    };
                    MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", "Shall all spectra in the sample set be modified and saved?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                    if (res == MessageDialogResult.Negative)
                    {
                        aktiveserie.writeTXT(fd.FileName, separator, false);
                        return;
                    }
                }
                aktiveserie.writeTXT(fd.FileName, separator, true);
            }

        }

        /// <summary>
        /// Builds a text table of the treated spectra and puts it on the clipboard. The header
        /// holds "Pos.", "sample" and one x-value per column, and each row holds a sample's
        /// position, name and `tspect` row. Fields are joined with `separator` and rows with "\n".
        /// </summary>
        private async void OnSpectraCopyClipboard(object sender, EventArgs e)
        {
            bool all = false;
            int ns = 0;
            for (int i = 0; i < aktiveserie.Ns; i++)
            {
                if (aktiveserie.samples[i].Selected)
                    ns++;
            }

            Spectra outt = new Spectra(tspect.GetLength(0), tspect.GetLength(1));

            // When every sample is already selected, `all` stays false, but the selection test
            // still lets every row through.
            if (ns != aktiveserie.Ns)
            {
                all = false;
                var mySettings = new MetroDialogSettings()
                {
                    AffirmativeButtonText = "all spectra",
                    NegativeButtonText = "ony selected shown",
                    DefaultButtonFocus = MessageDialogResult.Affirmative
                };
                MessageDialogResult res = await DialogManager.ShowMessageAsync(this, "Warning", "Shall all spectra in the sample set be modified and saved?", MessageDialogStyle.AffirmativeAndNegative, mySettings);
                if (res == MessageDialogResult.Affirmative)
                {
                    all = true;
                }
            }

            try
            {
                // The clipboard is emptied first. If no row is written, it stays empty and no
                // message appears.
                Clipboard.SetDataObject("");

                string oouutt = "Pos." + separator + "sample";
                bool exFlag = false;

                for (int j = 0; j < tspect.GetLength(1); j++)
                {
                    // Column j gets x = Sw + j·(Ew − Sw)/(Nw − 1). For example, with Sw = 400, Ew
                    // = 2500 and Nw = 1051, column 3 gets 406.
                    oouutt = oouutt + separator + (aktiveserie.Sw + j * (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1)).ToString();
                }
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    // Row i of `tspect` is paired with sample i, so this relies on `tspect` having
                    // one row per sample.
                    if (all || aktiveserie.samples[i].Selected)
                    {
                        oouutt += "\n" + aktiveserie.samples[i].Position.ToString() + separator;
                        oouutt += aktiveserie.samples.ElementAt(i).Name;
                        for (int j = 0; j < tspect.GetLength(1); j++)
                            oouutt = oouutt + separator + tspect[i, j].ToString();
                        exFlag = true;
                    }
                }
                if (exFlag)
                {
                    Clipboard.SetDataObject(oouutt);
                    OnInformation("Data copied to clipboard.");
                }

            }
            catch (Exception ee)
            {
                // A failure while building the text or using the clipboard is written to the error
                // log with its stack trace, and the user sees no message.
                string stri = ee.Message + "\n\n" + ee.StackTrace.ToString();
                WriteErrorLog(stri);
            }
        }

        /// <summary>
        /// Asks for a name, description and group for the current matrix `sc` and, if the dialog is
        /// confirmed, adds `sc` to `project.scmodels`. `Created` is set before the dialog opens,
        /// whether or not the save is confirmed.
        /// </summary>
        private async void OnMatrixSave(object sender, EventArgs e)
        {

            sc.Created = DateTime.Now;

            Question q = new Question();
            q.Title = "Enter information";
            q.SkipLbL.Content = "Name for matrix:";
            q.mySkip.Visibility = System.Windows.Visibility.Hidden;
            q.myName.Visibility = System.Windows.Visibility.Visible;
            q.myName.Focus();
            q.StartLbL.Content = "Description:";
            q.myStart.Visibility = System.Windows.Visibility.Hidden;
            q.myID.Visibility = System.Windows.Visibility.Visible;
            q.myID.Text = sc.Description;
            q.GroupLbL.Content = "Group:";
            q.GroupLbL.Visibility = System.Windows.Visibility.Visible;
            q.myGroup.Visibility = System.Windows.Visibility.Hidden;
            q.myName.Text = "";
            // `myGroup` is hidden. The group that is saved comes from the `myGroups` selection.
            q.myGroup.Text = aktiveserie.Group;
            q.myGroups.Visibility = Visibility.Visible;

            // The group choices are the empty string, the active set's group and the groups of the
            // saved matrices, each appearing once.
            HashSet<string> hs = new HashSet<string>();
            hs.Add("");
            if (aktiveserie != null)
                if (aktiveserie.Group != null)
                    hs.Add(aktiveserie.Group.Trim()); // first add current group of aktive sample set
            for (int i = 0; i < project.scmodels.Count; i++)
            {
                hs.Add(project.scmodels.ElementAt(i).Group.Trim());
            }
            q.myGroups.ItemsSource = hs;
            if (aktiveserie != null && aktiveserie.Group != null)
                q.myGroups.SelectedItem = aktiveserie.Group;
            else
                q.myGroups.SelectedIndex = 0;


            q.ListLbL.Visibility = Visibility.Visible;
            q.ListLbL.Content = "Matrices in project:";
            q.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            q.myListSC.Visibility = Visibility.Visible;
            q.myListSC.Margin = new Thickness(0, 10, 5, 5);

            q.checkname = true;
            q.r03.Height = new GridLength(0.0);
            q.r04.Height = new GridLength(0.0);
            q.r05.Height = new GridLength(0.0);
            q.c0.Width = new GridLength(150);
            q.Width = 410;// each item contains text.Width + lbl.Width
            q.Height = 190;// each item contains text.Height


            // The names of the existing matrices are listed for reference while the user picks a
            // new name.
            for (int i = 0; i < project.scmodels.Count; i++)
            {
                q.myList.Children.Add(new TextBox { Text = project.scmodels.ElementAt(i).Name, BorderThickness = new System.Windows.Thickness(0) });
            }

            if (q.ShowDialog() == true)
            {

                sc.Name = q.name;
                sc.Description = q.id;
                sc.Group = q.myGroups.Text;
                project.scmodels.Add(sc);
            }
            else
            {
                OnInformation("Saving matrix aborted.");
            }
        }

        /// <summary>
        /// Runs on the worker thread while `nmdl3.running` is true, checking every 300 ms. Each
        /// time `woutput` holds more than two characters and starts with a newline, the counter
        /// goes up and is reported as both the progress value and the user state. The worker's
        /// argument is passed through as its result.
        /// </summary>
        private void worker2_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            int i = 0;
            while (nmdl3.running)
            {
                Thread.Sleep(300);
                if (nmdl3.woutput.Length > 2)
                {
                    if (nmdl3.woutput.StartsWith("\n"))
                    {
                        i++;

                        (sender as System.ComponentModel.BackgroundWorker).ReportProgress(i, i);
                    }
                }
            }
            e.Result = e.Argument;
        }
        private void worker2_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // The "percentage" is really the running count of output lines. `all` is the expected
            // total, so at `all` = 200 and index 50 the taskbar shows 0.25.
            int index = e.ProgressPercentage;
            pb.Maximum = all;
            pb.Value = index;
            int i = index;
            this.TaskbarItemInfo.ProgressValue = (double)e.ProgressPercentage / all;
            myTextGrid2.Visibility = Visibility.Visible;
            string[] pars = nmdl3.woutput.Split('\t');

            // Every 30th report clears the table before adding the new row, so the grid shows only
            // the rows since the last multiple of 30. Output without a tab gives a single field
            // and is not added.
            if (index % 30 == 0)
            {
                llist.Clear();
            }
            string[] xxx = nmdl3.woutput.Replace("\n", "").Split('\t');
            if (xxx.Length != 1)
                llist.Add(xxx);
            // Setting `ItemsSource` to null and back makes the grid bind again to the current
            // contents of `llist`.
            myDGBlock.ItemsSource = null;
            myDGBlock.AutoGenerateColumns = false;
            myDGBlock.ItemsSource = llist;

            // During the first nine reports, `startdt` is reset to the current time and the header
            // and start-time boxes are added to the grid.
            if (index < 10)
            {
                startdt = DateTime.Now;
                TextBox l1 = new TextBox();
                Grid.SetColumn(l1, 0);
                Grid.SetRow(l1, 0);
                l1.Text = "Start:";
                l1.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(l1);
                TextBox l2 = new TextBox();
                Grid.SetColumn(l2, 1);
                Grid.SetRow(l2, 0);
                l2.Text = "Time per sample:";
                l2.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(l2);
                TextBox l3 = new TextBox();
                Grid.SetColumn(l3, 2);
                Grid.SetRow(l3, 0);
                l3.Text = "Estimated end time:";
                l3.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(l3);
                TextBox l4 = new TextBox();
                Grid.SetColumn(l4, 0);
                Grid.SetRow(l4, 1);
                l4.Text = startdt.ToShortTimeString();
                l4.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(l4);
            }
            // The time-per-sample and end-time boxes are refreshed on each early report and then
            // on every tenth one.
            if (index < 10 || index % 10 == 0)
            {
                if (myTextGrid2.Children.Count > 6)
                    myTextGrid2.Children.RemoveRange(6, 2);
                TextBox l2v = new TextBox();
                Grid.SetColumn(l2v, 1);
                Grid.SetRow(l2v, 1);
                // The average time is the elapsed time since `startdt` divided by (index + 1). For
                // example, 120 s at index 39 gives 3.0 s. With `all` = 200, the estimated end is
                // `startdt` plus 600 s.
                double avgt = (DateTime.Now - startdt).TotalSeconds / (index + 1);
                l2v.Text = avgt.ToString("N1") + " s";
                l2v.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(l2v);
                TextBox l3v = new TextBox();
                Grid.SetColumn(l3v, 2);
                Grid.SetRow(l3v, 1);
                l3v.Text = startdt.AddSeconds(avgt * all).ToShortTimeString();
                l3v.FontWeight = FontWeights.Bold;
                myTextGrid2.Children.Add(l3v);
            }
            
            // `woutput` is emptied after it has been shown. The worker counts again only when new
            // output arrives that starts with a newline and is longer than two characters.
            nmdl3.woutput = "";
        }
    }
}
