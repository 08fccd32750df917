/*
 * Handles the sample-set screens of the main window: editing a set's metadata, copying a set
 * without its spectra, compressing spectra with a wavelet transform, and opening the PCA,
 * uncertainty and residual views for a set. OnSerieData fills two groups of fields from
 * aktiveserie. OnSerieChangeApply writes back only the fields whose edited value differs from the
 * value shown when the editor opened. The wavelet path runs in order: OnSerieWavelet loads a
 * source set, OnCBCompression previews each chosen level through OnWaveletCompress, and
 * OnWaveletFinish builds the new coefficient set and offers to save it. The wavelet methods share
 * the fields source, spc and tspc and read the myCompression and myWaveletType selections, so
 * source and spc must be set before compression runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.SQLite;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;
using Path = System.IO.Path;
using Window = System.Windows.Window;
using ComboBox = System.Windows.Controls.ComboBox;
using MenuItem = System.Windows.Controls.MenuItem;
using ProgressBar = System.Windows.Controls.ProgressBar;

using MahApps.Metro.Controls;

using Accord;
using Accord.IO;
using Accord.Math;
using Accord.Math.Wavelets;
using Accord.Statistics;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Kernels;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics.Filters;
using Accord.MachineLearning;
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Neuro.ActivationFunctions;

using Renci.SshNet;
using RDotNet;

using System.Net.Sockets;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Series;
using OxyPlot.Axes;


using System.Collections.Concurrent;
using System.Windows.Media.TextFormatting;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Media.Media3D;
using OxyPlot.Legends;
using System.IO.Compression;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using HelixToolkit.Wpf;
using Accord.Neuro.Networks;
using Renci.SshNet.Common;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Shows the metadata editor for aktiveserie. Every value goes into an iTB field and, where
        /// it can be edited, into a matching oTB field or combo. OnSerieChangeApply later compares
        /// each pair to find edits, so both must be filled from the same values here.
        /// </summary>
        private void OnSerieData(object sender, EventArgs e)
        {
            try
            {
                ClearScreen();
                mySerieChange.Visibility = Visibility.Visible;

                // The label and all rows are reset to their full state first, because an earlier
                // call may have collapsed them for a set whose type is at index 0.
                Lbl15b.Content = "Number of constituents:";
                SCrow6.Height = new GridLength(30);
                SCrow9.Height = new GridLength(30);
                SCrow10.Height = new GridLength(30);
                SCrow11.Height = new GridLength(30);
                SCrow12.Height = new GridLength(30);
                SCrow14.Height = new GridLength(30);
                SCrow15.Height = new GridLength(30);
                SCrow16.Height = new GridLength(30);

                iTB11.Text = aktiveserie.Name;
                iTB12.Text = aktiveserie.Description;
                iTB13.Text = aktiveserie.Group;
                iTB13a.Text = aktiveserie.Created.ToString();
                iTB15.Text = aktiveserie.Mn;
                iTB15a.Text = aktiveserie.Ns + "";
                iTB15b.Text = aktiveserie.Nc + "";
                iTB15c.Text = aktiveserie.Nw + "";

                iTB16.Text = aktiveserie.Sw + "";
                iTB17.Text = aktiveserie.Ew + "";
                // Dc is a split index into the Nw points, shown as a position on an even grid from
                // Sw to Ew. With Sw = 1000, Ew = 2000, Nw = 101 and Dc = 40 the step is 10, so
                // iTB18 shows 1400 and oTB15c shows "40 + 61".
                if (aktiveserie.Dc > 0)
                {
                    iTB18.Text = (aktiveserie.Sw + aktiveserie.Dc * (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1)) + "";
                    oTB15c.Text = aktiveserie.Dc + " + " + (aktiveserie.Nw - aktiveserie.Dc);
                }
                else
                {
                    // With no split the read-only field shows "(none)" while the editable one
                    // stays empty; OnSerieChangeApply relies on the blank box parsing to 0.
                    oTB15c.Text = "";
                    iTB18.Text = "(none)";
                }
                iTB19.Text = aktiveserie.xUnit + "";
                iTB20.Text = aktiveserie.yUnit + "";
                iTB22.Text = aktiveserie.Type + "";
                iTB23.Text = aktiveserie.Source + "";

                oTB11.Text = aktiveserie.Name;
                oTB12.Text = aktiveserie.Description;
                oTB13.Text = aktiveserie.Group;
                oTB15.Text = aktiveserie.Mn;

                oTB16.Text = aktiveserie.Sw + "";
                oTB17.Text = aktiveserie.Ew + "";
                // Uses the same conversion as iTB18, so an unedited box holds exactly the text in
                // iTB18 and is not treated as a change.
                if (aktiveserie.Dc > 0)
                {
                    oTB18.Text = (aktiveserie.Sw + aktiveserie.Dc * (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1)) + "";
                }
                else oTB18.Text = "";

                // ItemsSource is cleared before it is reassigned, so the combo rebuilds its items
                // even when the same list object is given again.
                oCB19.ItemsSource = null;
                var units = xUnit;
                oCB19.ItemsSource = units;
                oCB19.SelectedItem = aktiveserie.xUnit;
                // If the stored unit is not in the list, SelectedItem matches nothing and the
                // index is -1. Falling back to the first entry ensures OnSerieChangeApply finds a
                // SelectedValue.
                if (oCB19.SelectedIndex < 0) oCB19.SelectedIndex = 0;
                oCB20.ItemsSource = null;
                var unity = yUnit;
                oCB20.ItemsSource = unity;
                oCB20.SelectedItem = aktiveserie.yUnit;
                if (oCB20.SelectedIndex < 0) oCB20.SelectedIndex = 0;

                oCB22.ItemsSource = null;
                var valType = xType;
                oCB22.ItemsSource = valType;
                oCB22.SelectedItem = aktiveserie.Type;
                if (oCB22.SelectedIndex < 0) oCB22.SelectedIndex = 0;
                // For the type at index 0 the label reads variables instead of constituents and
                // row 6 is hidden. The remaining rows are hidden as well when the set has no
                // spectral points (Nw == 0).
                if (oCB22.SelectedIndex == 0)
                {
                    Lbl15b.Content = "Number of variables:";
                    SCrow6.Height = new GridLength(0);
                    if (aktiveserie.Nw == 0)
                    {
                        SCrow9.Height = new GridLength(0);
                        SCrow10.Height = new GridLength(0);
                        SCrow11.Height = new GridLength(0);
                        SCrow12.Height = new GridLength(0);
                        SCrow14.Height = new GridLength(0);
                        SCrow15.Height = new GridLength(0);
                        SCrow16.Height = new GridLength(0);
                    }
                }
                oCB23.ItemsSource = null;
                var testInst = Instrument;
                oCB23.ItemsSource = testInst;
                oCB23.SelectedItem = aktiveserie.Source;
                // An unknown source falls back to entry 11 rather than to the first entry.
                if (oCB23.SelectedIndex < 0) oCB23.SelectedIndex = 11;

                iCB21.IsChecked = false;
                oTB21.BorderThickness = new Thickness(0);
                oTB21.Text = "";
                // Collects every model that references this set's UID, either as its database or
                // as its representative set, one line per model in the form kind: name(group). A
                // set with a null or empty UID skips the search.
                if (aktiveserie.UID != null && aktiveserie.UID.Length > 0)
                {
                    var used = "";
                    for (var mod = 0; mod < project.localmodels.Count; mod++)
                    {
                        if (localmodels[mod].Database == aktiveserie.UID)
                            used = used + "Database LOCAL: " + localmodels[mod].Name + "(" + localmodels[mod].Group + ")\n";
                    }

                    for (var mod = 0; mod < project.localmodels.Count; mod++)
                    {
                        if (localmodels[mod].RepUID == aktiveserie.UID)
                            used = used + "Rep set LOCAL: " + localmodels[mod].Name + "(" + localmodels[mod].Group + ")\n";
                    }

                    for (var mod = 0; mod < project.svmmodels.Count; mod++)
                    {
                        if (svmmodels[mod].Database == aktiveserie.UID)
                            used = used + "Database SVM: " + svmmodels[mod].Name + "(" + svmmodels[mod].Group + ")\n";
                    }

                    for (var mod = 0; mod < project.annmodels.Count; mod++)
                    {
                        if (annmodels[mod].Database == aktiveserie.UID)
                            used = used + "Database ANN: " + annmodels[mod].Name + "(" + annmodels[mod].Group + ")\n";
                    }

                    // Only a non-empty list ticks the in-use box and draws a border around the
                    // list.
                    if (used.Length > 0)
                    {
                        iCB21.IsChecked = true;
                        oTB21.Text = used;
                        oTB21.BorderThickness = new Thickness(1);
                    }
                }
            }
            catch (Exception exp)
            {
                // The error is logged with its stack trace and also passed to OnError for display.
                var exc = exp.Message + "\n\n" + exp.StackTrace.ToString();
                WriteErrorLog(exc);
                OnError(exp.Message + "\n\n" + exp.StackTrace);
            }
        }

        /// <summary>
        /// Applies the metadata editor when the sender is the SerieChange control; any other sender
        /// closes the editor and restores the sample views. Each field is written only when its
        /// edited text differs from the text shown when the editor opened.
        /// </summary>
        private void OnSerieChangeApply(object sender, EventArgs e)
        {
            if (sender == SerieChange)
            {
                // The name is captured before any edits so the project list can be searched for it
                // after the refresh below.
                var serie = aktiveserie.Name;
                if (iTB11.Text.Trim() != oTB11.Text.Trim()) aktiveserie.Name = oTB11.Text.Trim();
                if (iTB12.Text.Trim() != oTB12.Text.Trim()) aktiveserie.Description = oTB12.Text.Trim();
                if (iTB13.Text.Trim() != oTB13.Text.Trim()) aktiveserie.Group = oTB13.Text.Trim();
                if (iTB15.Text.Trim() != oTB15.Text.Trim()) aktiveserie.Mn = oTB15.Text.Trim();
                // TryParse leaves vs at 0 when the text is not a number, and values at or below
                // 0.001 are rejected. An empty, invalid, zero or negative entry therefore never
                // replaces Sw or Ew.
                float vs = 0;
                float.TryParse(oTB16.Text.Trim(), out vs);
                if (iTB16.Text.Trim() != oTB16.Text.Trim() && vs > 0.001) aktiveserie.Sw = vs;
                vs = 0;
                float.TryParse(oTB17.Text.Trim(), out vs);
                if (iTB17.Text.Trim() != oTB17.Text.Trim() && vs > 0.001) aktiveserie.Ew = vs;
                vs = 0;
                float.TryParse(oTB18.Text.Trim(), out vs);
                // The entered position is turned back into an index using Sw and Ew as just
                // updated above, so this must run after them. With Sw = 1000, Ew = 2000, Nw = 101
                // and 1405 entered, the step is 10 and (1405 - 1000) / 10 = 40.5 truncates to Dc =
                // 40. A result of 0 or less, or of Nw or more, resets Dc to 0.
                if (iTB18.Text.Trim() != oTB18.Text.Trim() && vs > 0.001)
                {
                    var dc = (int)((vs - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1)));
                    if (dc > 0 && dc < aktiveserie.Nw) aktiveserie.Dc = dc;
                    else aktiveserie.Dc = 0;
                }
                else if (iTB18.Text.Trim() != oTB18.Text.Trim() && vs == 0)
                {
                    // A cleared box parses to 0 and removes the split. When Dc was already 0 the
                    // two fields always differ ("(none)" against ""), so this branch runs and
                    // leaves Dc at 0.
                    aktiveserie.Dc = 0;
                }
                // SelectedValue is read as a string. OnSerieData gave every combo a valid index,
                // so a value is present when the editor was opened through it.
                if (!iTB19.Text.Trim().Equals(oCB19.SelectedValue.ToString())) aktiveserie.xUnit = oCB19.SelectedValue.ToString();
                if (!iTB20.Text.Trim().Equals(oCB20.SelectedValue.ToString())) aktiveserie.yUnit = oCB20.SelectedValue.ToString();
                if (!iTB22.Text.Trim().Equals(oCB22.SelectedValue.ToString())) aktiveserie.Type = oCB22.SelectedValue.ToString();
                if (!iTB23.Text.Trim().Equals(oCB23.SelectedValue.ToString())) aktiveserie.Source = oCB23.SelectedValue.ToString();

                // The selected sample tab is closed. TabControl_Samples.Items and l_series are
                // kept parallel and lose the entry at the same index. The previous tab is then
                // selected, or, when the first tab was closed, the tab that moved into its slot.
                if (TabControl_Samples.Items.Count > 1)
                {
                    var index = TabControl_Samples.SelectedIndex;
                    TabControl_Samples.Items.RemoveAt(index);
                    l_series.RemoveAt(index);
                    if (index > 0)
                        ((TabItem)TabControl_Samples.Items.GetItemAt(index - 1)).IsSelected = true;
                    else
                        ((TabItem)TabControl_Samples.Items.GetItemAt(index)).IsSelected = true;
                }
                else
                {
                    TabControl_Samples.Items.RemoveAt(0);
                    l_series.RemoveAt(0);
                }

                try
                {
                    // Refresh redraws the project list with the changed metadata. The entry whose
                    // name equals the captured name is then selected, and OnProjectSeriesMouseUp
                    // handles that selection.
                    myProjectSeries.Items.Refresh();
                    for (var i = 0; i < myProjectSeries.Items.Count; i++)
                    {
                        if (((Serie)myProjectSeries.Items[i]).Name == serie) myProjectSeries.SelectedIndex = i;
                    }

                    OnProjectSeriesMouseUp();
                }
                catch (Exception exp)
                {
                    // Failures here are logged but not shown, and the metadata changes above are
                    // kept.
                    var exc = exp.Message + "\n\n" + exp.StackTrace.ToString();
                    WriteErrorLog(exc);
                }
            }
            else
            {
                // Leaving without applying hides the editor and brings back the sample tabs, the
                // left sample panel and, if one exists, the new-model panel.
                mySerieChange.Visibility = Visibility.Hidden;
                TabControl_Samples.Visibility = Visibility.Visible;
                myTC_SamplesLeft.Visibility = Visibility.Visible;
                if (myNewModel != null) myNewModel.Visibility = Visibility.Visible;
            }
        }

        private void OnSpectraRemove(object sender, EventArgs e)
        {
            // Creates a new sample set that keeps every sample of aktiveserie but none of its
            // spectra. Because it works on a deep clone, clearing spectra and changing metadata
            // here leaves the active set untouched.
            Serie removedspectra = (Serie)Accord.IO.Serializer.DeepClone(aktiveserie);
            foreach (Sample samp in removedspectra.samples)
            {
                // Each spectrum becomes an empty array, and all other sample data comes over from
                // the clone.
                samp.Spect = new float[] { };
            }

            Question qs = new Question();
            qs.Title = "Enter information";
            qs.SkipLbL.Content = "Name for sample set:";
            qs.mySkip.Visibility = Visibility.Hidden;
            qs.myName.Visibility = Visibility.Visible;
            qs.myName.Focus();
            qs.StartLbL.Content = "Description:";
            qs.myStart.Visibility = Visibility.Hidden;
            qs.myID.Visibility = Visibility.Visible;
            qs.myID.Text = removedspectra.Description;
            qs.GroupLbL.Content = "Group:";
            qs.GroupLbL.Visibility = Visibility.Visible;
            qs.myGroup.Visibility = Visibility.Hidden;
            qs.myGroups.Visibility = Visibility.Visible;
            // The group choices start with an empty entry, followed by the trimmed groups of the
            // active set and of every set; the HashSet drops duplicates.
            HashSet<string> list = new HashSet<string>();
            list.Add("");
            if (aktiveserie != null && aktiveserie.Group != null) list.Add(aktiveserie.Group.Trim());
            for (var i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Group != null) list.Add(series.ElementAt(i).Group.Trim());
            }

            qs.myGroups.ItemsSource = list;
            if (aktiveserie != null && aktiveserie.Group != null) qs.myGroups.SelectedItem = aktiveserie.Group;
            else qs.myGroups.SelectedIndex = 0;
            qs.myGroup.Text = aktiveserie.Group;
            // Name and description start empty, which overrides the description placed in myID
            // above.
            qs.myID.Text = "";
            qs.myName.Text = "";
            qs.r03.Height = new GridLength(0);
            qs.r05.Height = new GridLength(0);
            qs.c0.Width = new GridLength(150);
            qs.Width = 410;
            qs.ListLbL.Visibility = Visibility.Visible;
            qs.ListLbL.Content = "Samples sets in project:";
            qs.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            qs.myListSC.Visibility = Visibility.Visible;
            qs.myListSC.Margin = new Thickness(0, 10, 5, 5);
            qs.checkname = true;

            // Every set name in the project is listed in the dialog.
            for (var j = 0; j < project.series.Count; j++)
            {
                qs.myList.Children.Add(new TextBox() { Text = project.series.ElementAt(j).Name, BorderThickness = new Thickness(0) });
            }

            // Only a confirmed dialog adds the set. Its spectral metadata is reset to describe no
            // points: Nw = 0, Sw = 1, Ew = 0, no split, an empty UID, type "arbitrary" and a new
            // creation time.
            if (qs.ShowDialog() == true)
            {
                removedspectra.Name = qs.name;
                removedspectra.Description = qs.id;

                removedspectra.Group = qs.myGroups.Text;
                removedspectra.Type = "arbitrary";
                removedspectra.Source = "";
                removedspectra.Mn = "";
                removedspectra.Nw = 0;
                removedspectra.Sw = 1;
                removedspectra.Ew = 0;
                removedspectra.Created = DateTime.Now;
                removedspectra.Dc = 0;
                removedspectra.UID = "";
                // The new set becomes the active set, and OnProjectSeriesMouseUp(true) shows it.
                series.Add(removedspectra);
                aktiveserie = removedspectra;
                OnProjectSeriesMouseUp(true);

            }


        }

        /// <summary>
        /// Opens the wavelet panel with the sorted names of all sets and preloads aktiveserie as
        /// the source. Finish stays disabled until OnCBCompression has run for a nonzero level.
        /// </summary>
        private void OnSerieWavelet(object sender, EventArgs e)
        {
            ClearScreen();
            myWaveletGrid.Visibility = Visibility.Visible;
            var serie = new List<string>();
            for (var i = 0; i < series.Count; i++)
            {
                serie.Add(series.ElementAt(i).Name);
            }
            serie.Sort();
            Wserie.ItemsSource = serie;
            selectedtmodels.Clear();
            source = null;
            if (aktiveserie != null) source = aktiveserie;
            myWaveletFinishBtn.IsEnabled = false;
            // Without an active set, an empty Serie and Spectra(1, 700) objects give both plots
            // something to draw.
            if (source == null)
            {
                source = new Serie();
                spc = new Spectra(1, 700);
                tspc = new Spectra(1, 700);
                Wserie.SelectedIndex = -1;
                WSourceCn.Text = "";
                WSource.Text = "";
            }
            else
            {
                Wserie.Text = source.Name;
                WSourceCn.Text = source.samples.Count + "";
                WSource.Text = source.Mn;
                spc = Serie2spc(source);
                // The target starts as a Spectra(1, source.Nw) object sized to the source width
                // and is filled only once a compression level is chosen.
                tspc = new Spectra(1, source.Nw);
            }
            PaintOnCanvas(myWSourcePlot, spc.l_spect, spc.ns, spc.nw, spc.sw, spc.ew);
            // The target plot uses the source axis (nw, sw, ew), so the two plots line up.
            PaintOnCanvas(myWTargetPlot, tspc.l_spect, tspc.ns, spc.nw, spc.sw, spc.ew);
        }

        /// <summary>
        /// Previews the chosen compression level on every sample of the source set.
        /// OnWaveletCompress compresses and rebuilds each spectrum. The source plot then shows
        /// originals and rebuilt spectra together, the target plot shows their differences, and
        /// myWLoss shows a scaled error.
        /// </summary>
        public void OnCBCompression(object sender, EventArgs e)
        {
            try
            {
                // With no source or no samples there is nothing to compress.
                if (source == null || source.Ns == 0) return;
                // Both are rebuilt from the source on every call, so results from an earlier level
                // never carry over. tspc is a second copy whose rows are overwritten with
                // residuals below.
                spc = Serie2spc(source);
                tspc = Serie2spc(source);

                // The length is padded up to a multiple of 2^level so that every halving in
                // OnWaveletCompress divides exactly. For nw = 700 at level 3, 700 % 8 = 4 and
                // cutoff = 704. A length that already divides still gains a full 2^level (704
                // becomes 712), and level 0 gives nw + 1.
                int cutoff = spc.nw;
                cutoff += (int)Math.Pow(2, myCompression.SelectedIndex) - cutoff % (int)Math.Pow(2, myCompression.SelectedIndex);

                double[] total = new double[spc.nw];
                double[] stotal = new double[spc.nw];
                // dif holds the original rows in its first ns rows and the rebuilt spectra in the
                // next ns rows, so one plot shows both.
                float[,] dif = new float[2 * (spc.ns), (spc.nw)];
                double dev = 0;
                for (var n = 0; n < spc.ns; n++)
                {
                    double[] s = new double[spc.nw];
                    for (var f = 0; f < spc.nw; f++)
                    {
                        s[f] = spc.l_spect[n, f];
                    }
                    // s is overwritten in place with the rebuilt spectrum. Only its first nw
                    // values come back, so the padding is dropped.
                    OnWaveletCompress(s, cutoff);

                    for (var f = 0; f < spc.nw; f++)
                    {
                        // The residual is the rebuilt value minus the original, stored in tspc for
                        // the target plot.
                        tspc.l_spect[n, f] = (float)s[f] - spc.l_spect[n, f];
                        dif[n, f] = spc.l_spect[n, f];
                        dif[n + spc.ns, f] = (float)s[f];
                        stotal[f] = s[f];
                        // Squared residuals are summed with a factor of 10^12. The left operand is
                        // a float, so every multiplication is done in floating point and cannot
                        // overflow an int.
                        dev = dev + tspc.l_spect[n, f] * tspc.l_spect[n, f] * 1000 * 1000 * 1000 * 1000;
                    }
                }

                PaintOnCanvas(myWSourcePlot, dif, (spc.ns) * 2, spc.nw, spc.sw, spc.ew);
                PaintOnCanvas(myWTargetPlot, tspc.l_spect, (tspc.ns), spc.nw, spc.sw, spc.ew);
                // The loss is the root-mean-square residual times 10^6 (the square root of 10^12),
                // shown as a whole number; an RMS residual of 0.0002 shows as 200.
                myWLoss.Text = Math.Round(Math.Sqrt(dev / (spc.ns * spc.nw)), 2).ToString("0") + "";
                // Level 0 makes no coefficients (OnWaveletCompress returns null), so Finish stays off.
                myWaveletFinishBtn.IsEnabled = myCompression.SelectedIndex > 0;
            }
            catch (Exception exp)
            {
                var exc = exp.Message + "\n\n" + exp.StackTrace.ToString();
                WriteErrorLog(exc);
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Entry point for float spectra: copies the values into a new double array and compresses
        /// that copy. The caller's float array is not changed, and only the returned coefficients
        /// carry the result.
        /// </summary>
        public double[] OnWaveletCompress(float[] spec, int nw)
        {
            double[] spectrum = new double[spec.Length];
            for (int i = 0; i < spec.Length; i++)
            {
                spectrum[i] = (double)spec[i];
            }
            return OnWaveletCompress(spectrum, nw);
        }

        /// <summary>
        /// Compresses one spectrum by 1 to 6 levels of a one-level wavelet (Haar at type index 0,
        /// CDF 9/7 otherwise), with the level taken from myCompression. At each level the forward
        /// transform is applied to the previous approximation and only its first half is kept.
        /// Returns the deepest approximation, of length nw / 2^level, and overwrites specin with
        /// the spectrum rebuilt from it with every detail coefficient set to zero. Returns null at
        /// level 0.
        /// </summary>
        public double[] OnWaveletCompress(double[] specin, int nw)
        {
            double[] res = null;
            try
            {
                IWavelet Haar = null;
                if (myWaveletType.SelectedIndex == 0) Haar = new Haar(1);
                else
                {
                    Haar = new CDF97(1);
                }
                // total is padded to length nw. Points past the input repeat the input value at
                // index spc.nw - 1, which takes its width from the shared spc field rather than
                // from specin.
                double[] total = new double[nw];
                for (var f = 0; f < (specin.Length); f++)
                {
                    total[f] = specin[f];
                }
                for (var f = specin.Length; f < nw; f++)
                {
                    total[f] = specin[spc.nw - 1];
                }
                // The coefficient count shown starts at the full width and is replaced at each
                // level; OnWaveletFinish parses it as the width of the new set.
                myWaveletCoeff.Text = spc.nw + "";
                if (myCompression.SelectedIndex > 0)
                {
                    // Level 1: after the forward pass the first nw/2 values are kept as
                    // coefficients. The rebuild places them in a zeroed array of length nw and
                    // runs the backward pass.
                    Haar.Forward(total);

                    double[] spec1 = new double[nw / 2];
                    for (var f = 0; f < nw / 2; f++)
                    {
                        spec1[f] = total[f];
                    }

                    total = new double[nw];
                    for (var f = 0; f < nw / 2; f++)
                    {
                        total[f] = spec1[f];
                    }
                    Haar.Backward(total);
                    myWaveletCoeff.Text = nw / 2 + "";

                    // Each deeper level transforms the previous coefficient array again and halves
                    // it. The rebuild walks back up: the coefficients go into a zeroed array twice
                    // as long, the backward pass runs, and this repeats until the length is nw.
                    // For nw = 704 at level 3 the arrays are 352, 176 and 88 long, and 88
                    // coefficients are returned.
                    if (myCompression.SelectedIndex > 1)
                    {
                        Haar.Forward(spec1);
                        double[] spec2 = new double[nw / 4];
                        for (var f = 0; f < nw / 4; f++)
                        {
                            spec2[f] = spec1[f];
                        }

                        total = new double[nw];
                        spec1 = new double[nw / 2];
                        for (var f = 0; f < nw / 4; f++)
                        {
                            spec1[f] = spec2[f];
                        }
                        Haar.Backward(spec1);
                        for (var f = 0; f < nw / 2; f++)
                        {
                            total[f] = spec1[f];
                        }
                        Haar.Backward(total);
                        myWaveletCoeff.Text = nw / 4 + "";

                        // Level 3: spec2, which holds the level-2 coefficients, is transformed
                        // again and its first nw/8 values are kept. spec1 and spec2 are
                        // reallocated as zeroed buffers for the rebuild.
                        if (myCompression.SelectedIndex > 2)
                        {
                            Haar.Forward(spec2);
                            double[] spec3 = new double[nw / 8];
                            for (var f = 0; f < nw / 8; f++)
                            {
                                if (f < nw / 8) spec3[f] = spec2[f];
                            }

                            total = new double[nw];
                            spec1 = new double[nw / 2];
                            spec2 = new double[nw / 4];
                            for (var f = 0; f < nw / 8; f++)
                            {
                                spec2[f] = spec3[f];
                            }
                            Haar.Backward(spec2);
                            for (var f = 0; f < nw / 4; f++)
                            {
                                spec1[f] = spec2[f];
                            }
                            Haar.Backward(spec1);
                            for (var f = 0; f < nw / 2; f++)
                            {
                                total[f] = spec1[f];
                            }
                            Haar.Backward(total);
                            myWaveletCoeff.Text = nw / 8 + "";

                            // Level 4 repeats this with spec3, giving nw/16 coefficients and four
                            // backward passes.
                            if (myCompression.SelectedIndex > 3)
                            {
                                Haar.Forward(spec3);
                                double[] spec4 = new double[nw / 16];
                                for (var f = 0; f < nw / 16; f++)
                                {
                                    if (f < nw / 16) spec4[f] = spec3[f];
                                }

                                total = new double[nw];
                                spec1 = new double[nw / 2];
                                spec2 = new double[nw / 4];
                                spec3 = new double[nw / 8];
                                for (var f = 0; f < nw / 16; f++)
                                {
                                    spec3[f] = spec4[f];
                                }
                                Haar.Backward(spec3);
                                for (var f = 0; f < nw / 8; f++)
                                {
                                    spec2[f] = spec3[f];
                                }
                                Haar.Backward(spec2);
                                for (var f = 0; f < nw / 4; f++)
                                {
                                    spec1[f] = spec2[f];
                                }
                                Haar.Backward(spec1);
                                for (var f = 0; f < nw / 2; f++)
                                {
                                    total[f] = spec1[f];
                                }
                                Haar.Backward(total);
                                myWaveletCoeff.Text = nw / 16 + "";

                                // Level 5 gives nw/32 coefficients and five backward passes.
                                if (myCompression.SelectedIndex > 4)
                                {
                                    Haar.Forward(spec4);
                                    double[] spec5 = new double[nw / 32];
                                    for (var f = 0; f < nw / 32; f++)
                                    {
                                        if (f < nw / 32) spec5[f] = spec4[f];
                                    }

                                    total = new double[nw];
                                    spec1 = new double[nw / 2];
                                    spec2 = new double[nw / 4];
                                    spec3 = new double[nw / 8];
                                    spec4 = new double[nw / 16];
                                    for (var f = 0; f < nw / 32; f++)
                                    {
                                        spec4[f] = spec5[f];
                                    }
                                    Haar.Backward(spec4);
                                    for (var f = 0; f < nw / 16; f++)
                                    {
                                        spec3[f] = spec4[f];
                                    }
                                    Haar.Backward(spec3);
                                    for (var f = 0; f < nw / 8; f++)
                                    {
                                        spec2[f] = spec3[f];
                                    }
                                    Haar.Backward(spec2);
                                    for (var f = 0; f < nw / 4; f++)
                                    {
                                        spec1[f] = spec2[f];
                                    }
                                    Haar.Backward(spec1);
                                    for (var f = 0; f < nw / 2; f++)
                                    {
                                        total[f] = spec1[f];
                                    }
                                    Haar.Backward(total);
                                    myWaveletCoeff.Text = nw / 32 + "";


                                    // Level 6 is the deepest level handled here and gives nw/64
                                    // coefficients; for nw = 704 that is 11.
                                    if (myCompression.SelectedIndex > 5)
                                    {
                                        Haar.Forward(spec5);
                                        double[] spec6 = new double[nw / 64];
                                        for (var f = 0; f < nw / 64; f++)
                                        {
                                            spec6[f] = spec5[f];
                                        }

                                        total = new double[nw];
                                        spec1 = new double[nw / 2];
                                        spec2 = new double[nw / 4];
                                        spec3 = new double[nw / 8];
                                        spec4 = new double[nw / 16];
                                        spec5 = new double[nw / 32];
                                        for (var f = 0; f < nw / 64; f++)
                                        {
                                            spec5[f] = spec6[f];
                                        }
                                        Haar.Backward(spec5);
                                        for (var f = 0; f < nw / 32; f++)
                                        {
                                            spec4[f] = spec5[f];
                                        }
                                        Haar.Backward(spec4);
                                        for (var f = 0; f < nw / 16; f++)
                                        {
                                            spec3[f] = spec4[f];
                                        }
                                        Haar.Backward(spec3);
                                        for (var f = 0; f < nw / 8; f++)
                                        {
                                            spec2[f] = spec3[f];
                                        }
                                        Haar.Backward(spec2);
                                        for (var f = 0; f < nw / 4; f++)
                                        {
                                            spec1[f] = spec2[f];
                                        }
                                        Haar.Backward(spec1);
                                        for (var f = 0; f < nw / 2; f++)
                                        {
                                            total[f] = spec1[f];
                                        }
                                        Haar.Backward(total);
                                        myWaveletCoeff.Text = nw / 64 + "";
                                        // The coefficient array of the deepest level reached is
                                        // returned. The rebuild copies its values out and does not
                                        // alter it.
                                        res = spec6;
                                    }
                                    else
                                    {
                                        res = spec5;
                                    }

                                }
                                else
                                {
                                    res = spec4;
                                }
                            }
                            else
                            {
                                res = spec3;
                            }

                        }
                        else
                        {
                            res = spec2;
                        }
                    }
                    else
                    {
                        res = spec1;
                    }


                }

                // Only the first specin.Length values are copied back, which drops the padding. At
                // level 0, total is just the padded input, so specin comes back unchanged.
                for (var f = 0; f < specin.Length; f++)
                {
                    specin[f] = total[f];
                }

            }
            catch (Exception exp)
            {
                // On failure the error is logged and shown, and res is returned; it is null unless
                // the level chain had completed.
                var exc = exp.Message + "\n\n" + exp.StackTrace.ToString();
                WriteErrorLog(exc);
                MessageBox.Show(exp.Message);
                return res;
            }
            return res;
        }

        /// <summary>
        /// Builds a new sample set of wavelet coefficients from source using the current type and
        /// level, asks whether to save it, and reopens the project either way. It relies on
        /// OnCBCompression having run for the same level, because the new width is parsed from
        /// myWaveletCoeff.
        /// </summary>
        public void OnWaveletFinish(object sender, EventArgs e)
        {
            // The source width and constituent count are kept in the shared fields wnw and wnc.
            wnw = source.Nw;
            wnc = source.constituents.Count;

            Serie res = new Serie();
            res.Group = source.Group;
            res.Mn = source.Mn;
            // The x axis is the coefficient index: Sw = 1, Ew equals Nw, and there is no split.
            res.Nw = int.Parse(myWaveletCoeff.Text);
            res.Sw = 1;
            res.Ew = float.Parse(myWaveletCoeff.Text);
            res.Dc = 0;
            res.xUnit = "wavelet";
            res.yUnit = "arbitrary";
            res.Created = DateTime.Now;
            var wt = "Haar";
            if (myWaveletType.SelectedIndex == 1) wt = "Daubechies";
            // The compression factor is 2^level, so level 3 is recorded as Compression: 8.
            res.Description = "Wavelets from " + source.Name + " Type: " + wt + ", Compression: " + (((int)Math.Pow(2, myCompression.SelectedIndex))).ToString();
            // Constituents are copied with their name, unit and flags and numbered by their
            // position.
            for (var con = 0; con < source.constituents.Count; con++)
            {
                Constituent constituent = new Constituent(con, source.constituents.ElementAt(con).Name, source.constituents.ElementAt(con).Unit, source.constituents.ElementAt(con).Active, source.constituents.ElementAt(con).Categorical);
                res.constituents.Add(constituent);
            }

            res.Type = "wavelet coefficients";
            res.Source = source.Name;
            for (var n = 0; n < source.Ns; n++)
            {
                Sample sample = new Sample();
                // Sample positions are 1-based.
                sample.Position = n + 1;
                sample.Name = source.samples.ElementAt(n).Name;
                sample.Id = source.samples.ElementAt(n).Id;

                sample.Datetime = source.samples.ElementAt(n).Datetime;

                // Lab values are copied element by element into the new sample's Lab array, which
                // must already be at least as long as the source array.
                for (var l = 0; l < source.samples.ElementAt(n).Lab.Length; l++)
                {
                    sample.Lab[l] = source.samples.ElementAt(n).Lab[l];
                }

                // Uses the same padding rule as OnCBCompression, but computed from source.Nw.
                // Spect is a float array, so the float overload compresses a copy and the source
                // spectra stay unchanged.
                var cutoff = source.Nw + ((int)Math.Pow(2, myCompression.SelectedIndex) - source.Nw % (int)Math.Pow(2, myCompression.SelectedIndex));
                var spec = OnWaveletCompress(source.samples[n].Spect, cutoff);

                // Only the coefficients are stored; sample.Spect must already hold at least
                // spec.Length values.
                for (var i = 0; i < spec.Length; i++)
                {
                    sample.Spect[i] = (float)spec[i];
                }
                res.samples.Add(sample);
            }

            Question qs = new Question();
            qs.Title = "Add sample set with wavelets to project?";
            qs.SkipLbL.Content = "Name:";
            qs.mySkip.Visibility = Visibility.Hidden;
            qs.myName.Visibility = Visibility.Visible;
            // The suggested name is the source name with " (Wl)" appended, and the description
            // defaults to the one built above.
            qs.myName.Text = source.Name + " (Wl)";
            qs.myName.Focus();
            qs.StartLbL.Content = "Description:";
            qs.myStart.Visibility = Visibility.Hidden;
            qs.myID.Visibility = Visibility.Visible;
            qs.myID.Text = res.Description;
            qs.GroupLbL.Content = "Group:";
            qs.myGroup.Visibility = Visibility.Visible;
            qs.GroupLbL.Visibility = Visibility.Hidden;
            qs.myGroup.Text = res.Group;
            qs.myGroups.Visibility = Visibility.Visible;
            // Uses the same group list as OnSpectraRemove: an empty entry plus the distinct
            // trimmed groups.
            HashSet<string> list = new HashSet<string>();
            list.Add("");
            if (source.Group != null) list.Add(source.Group.Trim());
            for (var i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Group != null) list.Add(series.ElementAt(i).Group.Trim());
            }

            qs.myGroups.ItemsSource = list;

            if (source.Group != null) qs.myGroups.SelectedItem = source.Group;
            else qs.myGroups.SelectedIndex = 0;
            qs.ListLbL.Visibility = Visibility.Visible;
            qs.myListSC.Visibility = Visibility.Visible;
            qs.ListLbL.Margin = new Thickness(0, 10, 5, 5);
            qs.myListSC.Margin = new Thickness(0, 10, 5, 5);
            qs.myCancel.Content = "Don't save";
            qs.myClose.Content = "Save";
            qs.ListLbL.Content = "Sample sets in project:";
            qs.checkname = true;
            qs.c0.Width = new GridLength(150);
            qs.r03.Height = new GridLength(0);
            qs.r05.Height = new GridLength(0);
            qs.Width = 410;

            for (var j = 0; j < project.series.Count; j++)
            {
                qs.myList.Children.Add(new TextBox() { Text = project.series.ElementAt(j).Name, BorderThickness = new Thickness(0) });
            }

            // On Save, the name, group and description from the dialog replace the defaults. The
            // set is added to the first project's series, and a history entry records its creation
            // with the current user name.
            if (qs.ShowDialog() == true)
            {
                res.Name = qs.myName.Text; ;
                res.Group = qs.myGroups.Text;
                res.Description = qs.myID.Text;
                projects.ElementAt(0).series.Add(res);

                Message info = new Message(res.Name,
                    "",
                    "",
                    "created a new sample set with wavelets",
                    key[0] + "." + key[1],
                    Environment.UserName);
                history.Add(info);
            }

            // The project view is reopened whether or not the set was saved.
            OnProjectOpen(sender, null);
        }

        /// <summary>
        /// Opens the prediction view for aktiveserie with every model list, most data rows and the
        /// option controls hidden, and labels the list button Compress.
        /// </summary>
        private void OnSeriePCAScores(object sender, EventArgs e)
        {
            OnPredictionOpen();
            Valseries.SelectedItem = aktiveserie;
            Valmodels.Visibility = Visibility.Hidden;
            ValPLSmodels.Visibility = Visibility.Hidden;
            ValLOCALmodels.Visibility = Visibility.Hidden;
            ValSVMmodels.Visibility = Visibility.Hidden;
            ValANNmodels.Visibility = Visibility.Hidden;
            ValMLRmodels.Visibility = Visibility.Hidden;
            myProjectValData1.Height = 0;
            myProjectValData2.Height = 0;
            myProjectValData3.Height = 0;
            myProjectValData4.Height = 0;
            myProjectValData6.Height = 0;
            myProjectValData7.Height = 0;
            vc3.Width = new GridLength(0);
            ValidationsSP1.Visibility = Visibility.Hidden;
            myValSeriesSP.Visibility = Visibility.Hidden;
            myPreOptionsBtn.Visibility = Visibility.Hidden;
            myPreListBtn.Content = "Compress";
        }

        /// <summary>
        /// Runs the uncertainty estimate for the set selected in the project list and shows the
        /// result window. The replicate count defaults to the nreps field and is replaced by the
        /// set's or the settings' value when the matching box is checked; the settings value wins
        /// when both are checked. OnStdDetermination writes its result into e.Result, which is read
        /// back here.
        /// </summary>
        private void OnSerieUncertaintyCalculation(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            LORVAREN_Res.UncertaintyRes res = new LORVAREN_Res.UncertaintyRes();
            var index = myProjectSeries.SelectedIndex;
            var nc = 3;
            // The fixed size grid and nc = 3 are passed to OnStdDetermination unchanged.
            double[] sizegrid = new double[] { 2, 3, 5, 10, 40 };
            var nreps = this.nreps;
            if (myUrUseSeries.IsChecked == true) { nreps = serieurlowernum; }
            if (myUrUseSettings.IsChecked == true) nreps = settingsurlowernum;
            var neigens = slp.neigens;

            // The simulation flag is true only when the sender is the myUrStdEvalSimulation
            // button.
            OnStdDetermination(series.ElementAt(index), nreps, neigens, sender as Button == myUrStdEvalSimulation, sizegrid, nc, e);
            res = (LORVAREN_Res.UncertaintyRes)e.Result;

            // varying is 0 by default, 1 when myUrVarySerie is checked and 2 when ObservedEOF is
            // checked. ObservedEOF takes precedence because it is tested last.
            int varying = 0;
            if (myUrVarySerie.IsChecked == true) varying = 1;
            if (ObservedEOF.IsChecked == true) varying = 2;
            LORVAREN_Res.windows wind = new LORVAREN_Res.windows(res, varying);
            wind.ShowDialog();
        }

        /// <summary>
        /// Switches to project tab 3 with preprocessing method 3 and prepares the prediction view.
        /// OnPredictionView decides whether the preparation layout is shown; if it is not, every
        /// related panel and column is hidden and the method stops.
        /// </summary>
        private void OnSerieResiduals(object sender, RoutedEventArgs e)
        {
            TabControl_Projects.SelectedIndex = 3;
            myPreMethod.SelectedIndex = 3;
            myPreClrBtn.Visibility = Visibility.Visible;
            OnPreMethodChanged();
            OnNoSavePCARequested(false);
            predictionview = 0;
            var preview = OnPredictionView();
            if (preview)
            {
                ct_prep_only.Width = new GridLength(535);
                // The PCA column is 260 wide for display index 0 and 270 otherwise.
                if (myPreDataDisplay.SelectedIndex == 0) ct_pca.Width = new GridLength(260.0);
                else ct_pca.Width = new GridLength(270.0);
                mySummary.Visibility = Visibility.Hidden;
                TESTING.Visibility = Visibility.Visible;
                pca.hide();
                if (myPreProcessLbL != null) myPreProcessLbL.Visibility = Visibility.Visible;
                PreparationView.Visibility = Visibility.Visible;
                Tools1.Visibility = Visibility.Visible;
                myValSeriesSV.Width = 535;
                myValSeriesSP.Width = 185;
            }
            else
            {
                PredictionView.Visibility = Visibility.Hidden;
                PreparationView.Visibility = Visibility.Hidden;
                mySummary.Visibility = Visibility.Hidden;
                TESTING.Visibility = Visibility.Hidden;
                ct_pca.Width = new GridLength(0);
                ct_prep_only.Width = new GridLength(0);
                return;
            }
            // OnPreMethodChanged runs a second time once the layout is set. The list button then
            // becomes Add and the series are loaded.
            OnPreMethodChanged();
            myPreListBtn.Content = "Add";
            OnPreLoadSeries();
        }
    }
}
