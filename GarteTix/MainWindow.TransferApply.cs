/*
 * Shows a preview of a transfer model applied to a series of spectra, so the user can check the
 * result before confirming it with the Finish button. OnTMApply builds the screen from the active
 * series and the active model. OnTADDClose reacts to each combo box closing and rebuilds the lists
 * and both plots. Both methods share window state: source, spc (source spectra), tspc (transformed
 * spectra), selectedtmodels and the Finish button. selectedtmodels must stay index-aligned with
 * the strings shown in TATModellist, because the combo's SelectedIndex is used to fetch the chosen
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using RDotNet;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Fills the lists and preselects the active series and active model. When the model fits
        /// the series, it transforms up to 100 spectra into tspc and plots them. If any
        /// compatibility check fails, the method returns early: Finish stays disabled and the
        /// target plot is not painted here.
        /// </summary>
        private void OnTMApply()
        {
            ClearScreen();
            myTransferApplyGrid.Visibility = Visibility.Visible;
            // Finish stays disabled until the very end of the method, so every early return leaves
            // it off.
            myTransferFinishBtn.IsEnabled = false;
            myTAModelingLeft.Visibility = Visibility.Visible;

            List<string> serienlist = new List<string>();
            for (int iSeries = 0; iSeries < series.Count; iSeries++)
            {
                serienlist.Add(series.ElementAt(iSeries).Name);
            }
            // Only the displayed copy of the names is sorted; the order of series itself is
            // untouched.
            serienlist.Sort();
            TAserie.ItemsSource = serienlist;

            // The HashSet merges repeated group names. Trimming makes "A" and "A " one entry, and
            // series without a group add nothing. "(any)" is the entry that disables group
            // filtering.
            HashSet<string> GroupList = new HashSet<string>();
            GroupList.Add("(any)");
            for (int iSeries = 0; iSeries < series.Count; iSeries++)
            {
                if (series.ElementAt(iSeries).Group != null) GroupList.Add(series.ElementAt(iSeries).Group.Trim());
            }
            TASourceGroup.ItemsSource = GroupList;
            TASourceGroup.SelectedIndex = 0;

            // selectedtmodels is rebuilt from scratch here and the display strings are built from
            // it in the same order, so combo index i always refers to selectedtmodels[i].
            selectedtmodels.Clear();

            source = null;
            if (aktiveserie != null) source = aktiveserie;

            if (source != null && source.Group != null) TASourceGroup.SelectedItem = source.Group;
            else TASourceGroup.SelectedIndex = 0;

            // A model is offered when its source number Sn equals the series' master number Mn (or
            // Sn is empty) and its point count Nw equals the series'. If the series has an empty
            // Mn, every model is offered, without the Nw check. Example, series Mn "A", Nw 700: Sn
            // "A"/700 is offered, Sn ""/700 is offered, Sn "B"/700 and Sn ""/500 are not.
            for (int iModels = 0; iModels < tmodels.Count; iModels++)
            {
                if (source != null
                    && (tmodels.ElementAt(iModels).Sn == source.Mn || tmodels.ElementAt(iModels).Sn == "")
                    && tmodels.ElementAt(iModels).Nw == source.Nw) selectedtmodels.Add(tmodels.ElementAt(iModels));
                else if (source != null && source.Mn == "") selectedtmodels.Add(tmodels.ElementAt(iModels));
            }

            List<string> tmodelmn = new List<string>();
            for (int iModel = 0; iModel < selectedtmodels.Count; iModel++)
            {
                tmodelmn.Add(selectedtmodels.ElementAt(iModel).Name + ", " + selectedtmodels.ElementAt(iModel).Group + " (Group)");
            }
            TATModellist.ItemsSource = tmodelmn;
            TATModellist.SelectedIndex = -1;
            myTransferFinishBtn.IsEnabled = false;
            TASnTLbL.Content = "Target number";

            // Without an active series, an empty Serie and one-row, 700-point spectra are created
            // so the code below has objects to read, and the series combo shows no selection.
            if (source == null)
            {
                source = new Serie();
                spc = new Spectra(1, 700);
                tspc = new Spectra(1, 700);
                TAserie.SelectedIndex = -1;
                TASourceCn.Text = "";
            }
            else
            {
                TAserie.Text = source.Name;
                TASourceCn.Text = source.samples.Count.ToString() ?? "";
                TASourceGroup.SelectedItem = source.Group;
                // spc is built from the whole series; only the first n rows are drawn below.
                spc = Serie2spc(source);
                tspc = new Spectra(1, source.Nw);
            }

            // n caps the preview at 100 spectra: Ns 40 gives 40, Ns 250 gives 100.
            int n = 0;
            if (source.Ns < 100)
            {
                n = source.Ns;
            }
            else
            {
                n = 100;
            }

            PaintOnCanvas(myTASourcePlot, spc.l_spect, n, spc.nw, spc.sw, spc.ew);
            // tspc is allocated again with n rows, replacing the allocation above, so it has
            // exactly one row per previewed sample.
            tspc = new Spectra(n, source.Nw);

            if (aktivetmodel == null)
            {
                TAtserie.Text = "";
                TAtgroups.Text = "";
                TAtdescription.Text = "";
                TASource.Text = "";
                TATarget.Text = "";
                TAType.Text = "";
            }
            else
            {
                // Selection goes by display string, so it only succeeds if the active model
                // survived the filter above; otherwise SelectedIndex stays -1.
                TATModellist.SelectedItem = aktivetmodel.Name + ", " + aktivetmodel.Group + " (Group)";

                // A model missing from the filtered list is appended to both the strings and
                // selectedtmodels, which keeps their indices aligned. ItemsSource is set to null
                // first because assigning the same List instance again would not make the combo
                // reload its items.
                if (TATModellist.SelectedIndex < 0)
                {
                    tmodelmn.Add(aktivetmodel.Name + ", " + aktivetmodel.Group + " (Group)");
                    TATModellist.ItemsSource = null;
                    TATModellist.ItemsSource = tmodelmn;
                    selectedtmodels.Add(aktivetmodel);
                    TATModellist.SelectedItem = aktivetmodel.Name + ", " + aktivetmodel.Group + " (Group)";
                }
                TASource.Text = aktivetmodel.Sn;
                TATarget.Text = aktivetmodel.Mn;
                TAType.Text = aktivetmodel.Type;

                // With a series of zero points, only the model fields are shown; no preview is
                // computed and Finish stays disabled.
                if (source.Nw == 0) return;
                TAtserie.Text = source.Name + " (std)";
                TAtgroups.Text = source.Group;
                TAtdescription.Text = source.Description + "\nstandardized with " + aktivetmodel.Name;
                // The checks run in order and the first mismatch warns and returns. First and last
                // wavelength may differ by up to 0.1. The master-number test applies only when
                // mySCDefault is checked and both the model's Sn and the series' Mn are non-empty.
                if (source.Nw != aktivetmodel.Nw)
                {
                    OnWarning("Number of datapoints in sample set and transfer model differ: " + source.Nw + " - " + aktivetmodel.Nw);
                    return;
                }
                else if (Math.Abs(source.Sw - aktivetmodel.Sw) > .1)
                {
                    OnWarning("First wavelength in sample set and transfer model differ: " + source.Sw + " - " + aktivetmodel.Sw);
                    return;
                }
                else if (Math.Abs(source.Ew - aktivetmodel.Ew) > .1)
                {
                    OnWarning("Last wavelength in sample set and transfer model differ: " + source.Ew + " - " + aktivetmodel.Ew);
                    return;
                }
                else if (source.Mn != aktivetmodel.Sn && (mySCDefault.IsChecked.GetValueOrDefault() && aktivetmodel.Sn != "") && source.Mn != "")
                {
                    OnWarning("Master number of sample set and source number of transfer model differ:" + "\n" + source.Mn + " - " + aktivetmodel.Sn);
                    return;
                }

                // PDS is indexed [point, window column], so Length / Nw is the window width and
                // wing is the reach on each side. Example: Nw 700, Length 3500 gives width 5 and
                // wing 2 (offsets -2..+2). Integer division makes width 4 give wing 1.
                int wing = 0;
                if (aktivetmodel.PDS != null) wing = (aktivetmodel.PDS.Length / source.Nw - 1) / 2;

                // Rows are read from source.samples directly, not from spc, and only samples
                // 0..n-1 are transformed.
                for (int iSample = 0; iSample < n; iSample++)
                {
                    // Each point uses one of three rules. ISI models without UID use
                    // shift-and-linear correction. PDS models whose matrix holds at least Nw
                    // elements use a windowed sum. Every other model, including ISI models with a
                    // UID, gets Sq*x² + Slope*x + Bias point by point.
                    for (int iData = 0; iData < source.Nw; iData++)
                    {
                        // This path checks ISI first, the combo-box path below PDS first; no
                        // model type is both, so both paths apply a model alike.
                        if (aktivetmodel.Type.Contains("ISI") && aktivetmodel.UID == null)
                        {
                            // Whether to use the bias-only form is decided from point 0 alone. If
                            // Sq[0] is within 1e-5 of 0 and Slope[0] within 1e-3 of 1, every point
                            // only gets Bias added, whatever Sq and Slope hold at other points.
                            if (Math.Abs(aktivetmodel.Sq[0]) < .00001 && Math.Abs(aktivetmodel.Slope[0] - 1) < .001)
                            {
                                tspc.l_spect[iSample, iData] = source.samples[iSample].Spect[iData] + (float)aktivetmodel.Bias[iData];
                            }
                            else
                            {
                                // In this case Sq[iData] is the fractional position in the source
                                // spectrum whose value moves to iData. The value there is
                                // interpolated linearly between its two neighbours, then Slope and
                                // Bias are applied. sctra is allocated per point and only index
                                // iData is used.
                                float[] sctra = new float[(int)source.Nw];
                                float shiftf;
                                int scsh;
                                string ShiftInfo = "";
                                // The position lies below iData: take values from lower indices.
                                if (aktivetmodel.Sq[iData] - iData < 0)
                                {
                                    if (aktivetmodel.Sq[iData] - iData < -1) // mit backshift
                                    {
                                        // Example: iData 10, Sq 7.3 gives scsh 2 and shiftf 0.7,
                                        // so the result is 0.7*Spect[7] + 0.3*Spect[8], i.e. the
                                        // value at 7.3.
                                        scsh = (int)(iData - aktivetmodel.Sq[iData]);
                                        shiftf = (iData - (float)aktivetmodel.Sq[iData]) - scsh;
                                    }
                                    else // ohne backshift
                                    {
                                        // A distance of at most one point needs no whole shift.
                                        // Example: iData 10, Sq 9.6 gives shiftf 0.4 and
                                        // 0.4*Spect[9] + 0.6*Spect[10]. A distance of exactly 1
                                        // gives Spect[9] alone.
                                        scsh = 0;
                                        shiftf = iData - (float)aktivetmodel.Sq[iData];
                                    }
                                    ShiftInfo = iData + " " + aktivetmodel.Sq[iData] + ", shift " + scsh + ", shiftfaktor  " + shiftf;
                                    // At the left edge the lower neighbour is clamped to point 0.
                                    // Example: iData 0, Sq -0.5 makes both terms Spect[0].
                                    if (iData - 1 - scsh < 0)
                                    {
                                        sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[0]
                                                     + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData];
                                    }
                                    else
                                    {
                                        sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[iData - 1 - scsh]
                                                     + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData - scsh];
                                    }
                                }
                                else if (aktivetmodel.Sq[iData] - iData > 0)
                                {
                                    // The position lies above iData: take values from higher
                                    // indices.
                                    if (aktivetmodel.Sq[iData] - iData > 1) // mit forwardshift
                                    {
                                        // Example: iData 10, Sq 12.25 gives scsh 2 and shiftf
                                        // 0.25, so the result is 0.25*Spect[13] + 0.75*Spect[12],
                                        // the value at 12.25.
                                        scsh = (int)(aktivetmodel.Sq[iData] - iData);
                                        shiftf = (float)aktivetmodel.Sq[iData] - scsh - iData;
                                    }
                                    else // ohne forwardshift
                                    {
                                        // Example: iData 10, Sq 10.4 gives shiftf 0.4 and
                                        // 0.4*Spect[11] + 0.6*Spect[10].
                                        scsh = 0;
                                        shiftf = (float)Math.Abs(aktivetmodel.Sq[iData] - iData);
                                    }
                                    ShiftInfo = iData + " " + aktivetmodel.Sq[iData] + ", shift " + scsh + ", shiftfaktor  " + shiftf;
                                    // At the right edge the upper neighbour is clamped to the last
                                    // point, Nw - 1.
                                    if (iData + 1 + scsh >= source.Nw)
                                    {
                                        sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[source.Nw - 1]
                                                     + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData + scsh];
                                    }
                                    else
                                    {
                                        sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[iData + 1 + scsh]
                                                     + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData + scsh];
                                    }
                                }
                                else
                                {
                                    // The position equals iData exactly, so the source value is
                                    // taken unchanged.
                                    sctra[iData] = source.samples.ElementAt(iSample).Spect[iData];
                                    ShiftInfo = iData + " " + aktivetmodel.Sq[iData];
                                }
                                // The linear correction is applied to the shifted value, not to
                                // the original point.
                                tspc.l_spect[iSample, iData] = (float)(aktivetmodel.Slope[iData] * (float)sctra[iData]) + (float)aktivetmodel.Bias[iData];
                            }
                        }
                        else if (!(aktivetmodel.Type.Contains("PDS") && aktivetmodel.PDS.Length >= source.Nw))
                            tspc.l_spect[iSample, iData] = (float)(aktivetmodel.Sq[iData] * Math.Pow(source.samples.ElementAt(iSample).Spect[iData], 2)
                                                                 + aktivetmodel.Slope[iData] * source.samples.ElementAt(iSample).Spect[iData]
                                                                 + aktivetmodel.Bias[iData]);
                        else
                        {
                            // Result = Bias + Σ PDS[iData, il+wing] * Spect[iData+il] for il from
                            // -wing to +wing. Window positions outside the spectrum are skipped,
                            // so edges use a truncated window; with wing 2 at iData 0 only offsets
                            // 0..2 contribute.
                            tspc.l_spect[iSample, iData] = (float)aktivetmodel.Bias[iData];
                            for (int il = -wing; il < wing + 1; il++)
                                if (il + iData >= 0 && il + iData < source.Nw)
                                    tspc.l_spect[iSample, iData] += (float)(aktivetmodel.PDS[iData, il + wing] * source.samples.ElementAt(iSample).Spect[il + iData]);
                        }
                    }
                }
            }
            // The target is drawn on the source's wavelength axis from spc. Finish is enabled only
            // once this preview exists.
            PaintOnCanvas(myTATargetPlot, tspc.l_spect, tspc.ns, spc.nw, spc.sw, spc.ew);
            myTransferFinishBtn.IsEnabled = true;
        }

        /// <summary>
        /// One handler serves several combo boxes and branches on which one sent the event. Any
        /// exception is caught and its base exception shown in a message box, so a failure part way
        /// can leave the screen partly updated.
        /// </summary>
        public void OnTADDClose(object sender, EventArgs e)
        {
            try
            {
                if (sender as ComboBox == TATModellist)
                {
                    // With nothing chosen in the model list, the screen is left as it is.
                    if (TATModellist.SelectedIndex < 0) return;
                    // The target plot is hidden and Finish disabled before the checks, so a failed
                    // check leaves both that way.
                    myTATargetPlot.Visibility = Visibility.Hidden;
                    TASource.Text = "";
                    TATarget.Text = "";
                    myTransferFinishBtn.IsEnabled = false;
                    TAserie.Text = source.Name;
                    TAdescription.Text = source.Description;
                    TASourceCn.Text = source.samples.Count.ToString() ?? "";
                    TASourceGroup.SelectedItem = source.Mn;

                    TAtserie.Text = "";
                    TAtdescription.Text = "";
                    TAType.Text = "";
                    // These are the same point-count and wavelength checks as in OnTMApply, but
                    // without the master-number test.
                    if (source.Nw != selectedtmodels.ElementAt(TATModellist.SelectedIndex).Nw)
                    {
                        OnWarning("Number of datapoints in sample set and transfer model differ: " + source.Nw + " - " + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Nw);
                        return;
                    }
                    else if (Math.Abs(source.Sw - selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sw) > .1)
                    {
                        OnWarning("First wavelength in sample set and transfer model differ: " + source.Sw + " - " + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sw);
                        return;
                    }
                    else if (Math.Abs(source.Ew - selectedtmodels.ElementAt(TATModellist.SelectedIndex).Ew) > .1)
                    {
                        OnWarning("Last wavelength in sample set and transfer model differ: " + source.Ew + " - " + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Ew);
                        return;
                    }
                    myTATargetPlot.Visibility = Visibility.Visible;
                    TASource.Text = selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sn;
                    TATarget.Text = selectedtmodels.ElementAt(TATModellist.SelectedIndex).Mn;
                    TAType.Text = selectedtmodels.ElementAt(TATModellist.SelectedIndex).Type;
                    // Same 100-spectrum cap as in OnTMApply.
                    int n = 0;
                    if (source.Ns < 100)
                    {
                        n = source.Ns;
                    }
                    else
                    {
                        n = 100;
                    }
                    tspc = new Spectra(n, source.Nw);
                    int wing = 0;
                    // Window reach is derived from the PDS size as in OnTMApply.
                    if (selectedtmodels.ElementAt(TATModellist.SelectedIndex).PDS != null) wing = (selectedtmodels.ElementAt(TATModellist.SelectedIndex).PDS.Length / source.Nw - 1) / 2;
                    for (int iSample = 0; iSample < n; iSample++)
                    {
                        for (int iData = 0; iData < source.Nw; iData++)
                        {
                            // Length is the total element count. A matrix of Nw rows and one
                            // column therefore passes with wing 0, which gives
                            // PDS[iData,0]*Spect[iData] + Bias per point.
                            if (selectedtmodels.ElementAt(TATModellist.SelectedIndex).Type.Contains("PDS") &&
                                selectedtmodels.ElementAt(TATModellist.SelectedIndex).PDS.Length >= source.Nw)
                            {
                                tspc.l_spect[iSample, iData] = (float)selectedtmodels.ElementAt(TATModellist.SelectedIndex).Bias[iData];
                                for (int il = -wing; il < wing + 1; il++)
                                    if (il + iData >= 0 && il + iData < source.Nw)
                                        tspc.l_spect[iSample, iData] += (float)(selectedtmodels.ElementAt(TATModellist.SelectedIndex).PDS[iData, il + wing] * source.samples.ElementAt(iSample).Spect[il + iData]);
                            }
                            else if (selectedtmodels.ElementAt(TATModellist.SelectedIndex).Type.Contains("ISI") && selectedtmodels.ElementAt(TATModellist.SelectedIndex).UID == null)
                            {
                                // Bias-only form, decided from point 0 alone as in OnTMApply.
                                if (Math.Abs(selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[0]) < .00001 && Math.Abs(selectedtmodels.ElementAt(TATModellist.SelectedIndex).Slope[0] - 1) < .001)
                                {
                                    tspc.l_spect[iSample, iData] = (float)source.samples.ElementAt(iSample).Spect[iData] + (float)selectedtmodels.ElementAt(TATModellist.SelectedIndex).Bias[iData];
                                }
                                else
                                {
                                    // Shift-and-interpolate, identical to the OnTMApply path:
                                    // Sq[iData] is the fractional source position.
                                    float[] sctra = new float[(int)source.Nw];
                                    float shiftf;
                                    int scsh;
                                    string ShiftInfo = "";
                                    if (selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] - iData < 0)
                                    {
                                        if (selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] - iData < -1) // mit backshift
                                        {
                                            scsh = (int)(iData - selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData]);
                                            shiftf = (iData - (float)selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData]) - scsh;
                                        }
                                        else // ohne backshift
                                        {
                                            scsh = 0;
                                            shiftf = iData - (float)selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData];
                                        }
                                        ShiftInfo = iData + " " + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] + ", shift " + scsh + ", shiftfaktor  " + shiftf;
                                        // The left edge is clamped to point 0.
                                        if (iData - 1 - scsh < 0)
                                        {
                                            sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[0]
                                                         + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData];
                                        }
                                        else
                                        {
                                            sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[iData - 1 - scsh]
                                                         + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData - scsh];
                                        }
                                    }
                                    else if (selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] - iData > 0)
                                    {
                                        if (selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] - iData > 1) // mit forwardshift
                                        {
                                            scsh = (int)(selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] - iData);
                                            shiftf = (float)selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] - scsh - iData;
                                        }
                                        else // ohne forwardshift
                                        {
                                            scsh = 0;
                                            shiftf = (float)Math.Abs(selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] - iData);
                                        }
                                        ShiftInfo = iData + " " + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] + ", shift " + scsh + ", shiftfaktor  " + shiftf;
                                        // The right edge is clamped to the last point.
                                        if (iData + 1 + scsh >= source.Nw)
                                        {
                                            sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[source.Nw - 1]
                                                         + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData + scsh];
                                        }
                                        else
                                        {
                                            sctra[iData] = shiftf * source.samples.ElementAt(iSample).Spect[iData + 1 + scsh]
                                                         + (1.0f - shiftf) * source.samples.ElementAt(iSample).Spect[iData + scsh];
                                        }
                                    }
                                    else
                                    {
                                        sctra[iData] = source.samples.ElementAt(iSample).Spect[iData];
                                        ShiftInfo = iData + " " + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData];
                                    }
                                    // Slope and Bias are applied to the interpolated value.
                                    tspc.l_spect[iSample, iData] = (float)(selectedtmodels.ElementAt(TATModellist.SelectedIndex).Slope[iData] * (float)sctra[iData]) + (float)selectedtmodels.ElementAt(TATModellist.SelectedIndex).Bias[iData];
                                }
                            }
                            else
                                tspc.l_spect[iSample, iData] = (float)(selectedtmodels.ElementAt(TATModellist.SelectedIndex).Sq[iData] * Math.Pow(source.samples.ElementAt(iSample).Spect[iData], 2)
                                                                     + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Slope[iData] * source.samples.ElementAt(iSample).Spect[iData]
                                                                     + selectedtmodels.ElementAt(TATModellist.SelectedIndex).Bias[iData]);
                        }
                    }
                    // Axes come from source directly here, not from spc.
                    PaintOnCanvas(myTATargetPlot, tspc.l_spect, n, source.Nw, source.Sw, source.Ew);
                    myTransferFinishBtn.IsEnabled = true;
                    TAtserie.Text = source.Name + " (std)";
                    TAserie.Text = source.Name;
                    TAType.Text = selectedtmodels.ElementAt(TATModellist.SelectedIndex).Type;
                    // The target group combo gets the same trimmed, duplicate-free group set as
                    // the source group combo. It preselects the series' group, or index 0 when the
                    // series has none.
                    HashSet<string> GroupList = new HashSet<string>();
                    GroupList.Add("(any)");
                    for (int iSeries = 0; iSeries < series.Count; iSeries++)
                    {
                        if (series.ElementAt(iSeries).Group != null) GroupList.Add(series.ElementAt(iSeries).Group.Trim());
                    }
                    TAtgroups.ItemsSource = GroupList;
                    if (source.Group != null) TAtgroups.SelectedItem = source.Group;
                    else TAtgroups.SelectedIndex = 0;
                    TAtdescription.Text = "STD from " + source.Name;
                    TASourceCn.Text = source.samples.Count.ToString() ?? "";
                    TASourceGroup.SelectedItem = source.Mn;
                }
                else if (sender as ComboBox == TAserie)
                {
                    // The series is found by exact name; with repeated names the last match wins,
                    // and no match leaves source null.
                    source = null;
                    List<string> tmodelmn = new List<string>();
                    for (int iSeries = 0; iSeries < series.Count; iSeries++)
                    {
                        if (series.ElementAt(iSeries).Name == TAserie.Text) source = series.ElementAt(iSeries);
                    }
                    // Same filter as in OnTMApply, except that a series with an empty Mn still
                    // only gets models with a matching Nw.
                    selectedtmodels.Clear();
                    for (int iModels = 0; iModels < tmodels.Count; iModels++)
                    {
                        if (source != null
                            && (tmodels.ElementAt(iModels).Sn == source.Mn || tmodels.ElementAt(iModels).Sn == "")
                            && tmodels.ElementAt(iModels).Nw == source.Nw)
                            selectedtmodels.Add(tmodels.ElementAt(iModels));
                        else if (source != null && source.Mn == "" && tmodels.ElementAt(iModels).Nw == source.Nw) selectedtmodels.Add(tmodels.ElementAt(iModels));
                    }
                    for (int iModel = 0; iModel < selectedtmodels.Count; iModel++)
                    {
                        tmodelmn.Add(selectedtmodels.ElementAt(iModel).Name + ", " + selectedtmodels.ElementAt(iModel).Group + " (Group)");
                    }
                    TATModellist.ItemsSource = tmodelmn;
                    TATModellist.SelectedIndex = -1;
                    myTransferFinishBtn.IsEnabled = false;
                    // asctra holds the rows drawn in the source plot: all spectra when fewer than
                    // 100, otherwise the first 100.
                    float[,] asctra = null;
                    int n = 0;
                    if (source != null)
                    {
                        TAserie.Text = source.Name;
                        TAdescription.Text = source.Description;
                        TASourceCn.Text = source.samples.Count.ToString() ?? "";
                        TASourceGroup.SelectedItem = source.Group;
                        spc = Serie2spc(source);
                        if (spc.ns < 100)
                        {
                            asctra = spc.l_spect;
                            n = spc.ns;
                        }
                        else
                        {
                            // Example: 250 spectra copy rows 0..99 only; fewer than 100 reuse
                            // spc's array without copying.
                            asctra = new float[100, spc.nw];
                            n = 100;
                            for (int iSamples = 0; iSamples < 100; iSamples++)
                            {
                                for (int iData = 0; iData < spc.nw; iData++)
                                {
                                    asctra[iSamples, iData] = spc.l_spect[iSamples, iData];
                                }
                            }
                        }

                        spc = Serie2spc(source);
                    }
                    else asctra = new float[1, spc.nw];
                    // The target is reset to a single empty row, and Finish stays disabled until a
                    // model is chosen.
                    tspc = new Spectra(1, spc.nw);
                    TAtserie.Text = "";
                    TAtgroups.Text = "";
                    TAtdescription.Text = "";
                    TASource.Text = "";
                    TATarget.Text = "";
                    PaintOnCanvas(myTASourcePlot, asctra, n, spc.nw, spc.sw, spc.ew);
                    PaintOnCanvas(myTATargetPlot, tspc.l_spect, tspc.ns, spc.nw, spc.sw, spc.ew);
                }
                else if (sender as ComboBox == TASourceGroup)
                {
                    // "(any)" lists every series; any other choice lists the series whose Group
                    // equals the selected string.
                    List<string> serienlist = new List<string>();
                    for (int iSeries = 0; iSeries < series.Count; iSeries++)
                    {
                        if (TASourceGroup.SelectedItem as string == "(any)") serienlist.Add(series.ElementAt(iSeries).Name);
                        else if (series.ElementAt(iSeries).Group == TASourceGroup.SelectedItem as string) serienlist.Add(series.ElementAt(iSeries).Name);

                    }
                    TAserie.ItemsSource = serienlist;
                    // Source, both spectra and aktiveserie are reset, so a series must be picked
                    // again before a model can be applied. Both plots are repainted from the reset
                    // spectra.
                    source = new Serie();
                    spc = new Spectra(1, 700);
                    tspc = new Spectra(1, 700);
                    aktiveserie = null;
                    TAserie.SelectedIndex = -1;
                    TAtserie.Text = "";
                    TAtgroups.Text = "";
                    TAtdescription.Text = "";
                    TASource.Text = "";
                    TATarget.Text = "";
                    PaintOnCanvas(myTASourcePlot, spc.l_spect, spc.ns, spc.nw, spc.sw, spc.ew);
                    PaintOnCanvas(myTATargetPlot, tspc.l_spect, tspc.ns, spc.nw, spc.sw, spc.ew);
                }
                else if (sender as ComboBox == Wserie)
                {
                    // Same name lookup as for TAserie, for the series combo of the wavelet screen;
                    // its Finish button is disabled on every change.
                    source = null;
                    for (int iSeries = 0; iSeries < series.Count; iSeries++)
                    {
                        if (series.ElementAt(iSeries).Name == Wserie.Text) source = series.ElementAt(iSeries);
                    }
                    myWaveletFinishBtn.IsEnabled = false;
                    if (source != null)
                    {
                        Wserie.Text = source.Name;
                        WSourceCn.Text = source.samples.Count.ToString() ?? "";
                        WSource.Text = source.Mn;
                        spc = Serie2spc(source);
                    }
                    // The wavelet target is reset to one row as wide as spc.
                    tspc = new Spectra(1, spc.nw);
                    spc = Serie2spc(source);
                    PaintOnCanvas(myWSourcePlot, spc.l_spect, spc.ns, spc.nw, spc.sw, spc.ew);
                    PaintOnCanvas(myWTargetPlot, tspc.l_spect, tspc.ns, spc.nw, spc.sw, spc.ew);
                }
            }
            catch (Exception ex)
            {
                // Shows the innermost exception's full text rather than letting it leave the event
                // handler.
                MessageBox.Show(ex.GetBaseException().ToString());
            }
        }
    }
}
