/*
 * Drives the trim panel's combo boxes: picking a group fills the source list, picking a source
 * loads its spectra, and picking a target fills the range fields and redraws the plot. One handler
 * serves three combo boxes and tells them apart by comparing the sender with TrimTargetCB,
 * TrimSource and TrimSourceGroup. The source branch sets the shared fields source and spc, which
 * the target branch then reads, so a source must be chosen before a target. The target list is
 * built from the ranges of the other series in series. A target parsed from one of those ranges
 * ends by calling OnTrimUpdate.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Scripting.Hosting;
using System.Windows.Markup;
using Microsoft.Scripting;
using IronPython.Runtime;
using OxyPlot;

namespace GarteTix
{   
    public partial class MainWindow
    {
        /// <summary>
        /// Each branch first clears or locks the panel controls, then fills them for the new
        /// choice. Any exception is caught at the end, logged and shown, so a bad selection leaves
        /// the panel partly reset instead of ending the program.
        /// </summary>
        public void OnTrimCBClose(object sender, EventArgs e)
        {
            try
            {
                // The "as" cast gives null for a sender that is not a ComboBox, which then matches
                // none of the branches, so nothing happens.
                if (sender as System.Windows.Controls.ComboBox == TrimTargetCB)     // Changed in TrimTargetCB
                {
                    // A null selection happens when ItemsSource is replaced or SelectedIndex is
                    // set to -1. In that case the handler returns before any field is cleared.
                    if (TrimTargetCB.SelectedItem == null)
                        return;
                    // Puts the panel into a neutral state: all range boxes read-only and empty,
                    // unit labels blank, and preview, update and result plot hidden. Each option
                    // below then turns on only what it needs.
                    myTrimUpdateBtn.Visibility = System.Windows.Visibility.Hidden;
                    TrimSw.IsReadOnly = true;
                    TrimEw.IsReadOnly = true;
                    TrimNw.IsReadOnly = true;
                    TrimWi.IsReadOnly = true;
                    TrimDc.IsReadOnly = true;
                    TrimSw.Text = "";
                    TrimEw.Text = "";
                    TrimNw.Text = "";
                    TrimWi.Text = "";
                    TrimDc.Text = "";
                    TrimSwLbl2.Content = "";
                    TrimEwLbl2.Content = "";
                    TrimWiLbl2.Content = "";
                    TrimDcLbl2.Content = "";
                    TrimExLbl.Visibility = System.Windows.Visibility.Hidden;
                    TrimText.Text = "";
                    myTrimPreviewBtn.Visibility = System.Windows.Visibility.Hidden;
                    myTrimFinishBtn.IsEnabled = false;
                    myTrimedPlot.Visibility = System.Windows.Visibility.Hidden;
                    // These option strings begin with a space and must match, character for
                    // character, the entries added to the list when a source is chosen. A mismatch
                    // sends the choice into the final else branch, which tries to parse it as a
                    // numeric range.
                    if (TrimTargetCB.SelectedValue.ToString() == " no trim")
                    {
                        TrimSw.Text = "";
                        TrimEw.Text = "";
                        TrimNw.Text = "";
                        TrimWi.Text = "";
                        TrimDc.Text = "";
                        TrimSwLbl2.Content = "";
                        TrimEwLbl2.Content = "";
                        TrimWiLbl2.Content = "";
                        TrimDcLbl2.Content = "";
                        myTrimFinishBtn.IsEnabled = false;
                        // Redraws the source data held in spc, drawing at most 20 spectra, and
                        // labels the axes with the source series' own units.
                        PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else if (TrimTargetCB.SelectedValue.ToString() == " set manually")
                    {
                        // Manual mode unlocks start, end, point count and the second-range start.
                        // TrimWi stays read-only because it is a derived step.
                        myTrimUpdateBtn.Visibility = System.Windows.Visibility.Visible;
                        TrimSw.IsReadOnly = false;
                        TrimEw.IsReadOnly = false;
                        TrimNw.IsReadOnly = false;
                        TrimDc.IsReadOnly = false;
                        // If tspc is null, the fields are seeded from the untrimmed source.
                        // Otherwise they show the last trim result held in tspc, and that result
                        // is plotted.
                        if (tspc == null)
                        {
                            TrimSw.Text = source.Sw.ToString();
                            TrimEw.Text = source.Ew.ToString();
                            TrimNw.Text = source.Nw.ToString();
                            // The step width is taken from spc.wi, which the source branch
                            // computed as (Ew - Sw) / (Nw - 1).
                            TrimWi.Text = spc.wi.ToString();
                            TrimSwLbl2.Content = source.xUnit;
                            TrimEwLbl2.Content = source.xUnit;
                            TrimWiLbl2.Content = source.xUnit;
                            // A positive nw1 marks a split range. The second range starts at point
                            // index nw1.
                            if (spc.nw1 > 0)
                            {
                                // k is the spacing between adjacent points. For example, sw=400,
                                // ew=700 and nw=301 give k=1, so nw1=150 puts the second range's
                                // start at 550.
                                float k = (spc.ew - spc.sw) / (spc.nw - 1);
                                TrimDc.Text = (spc.sw + spc.nw1 * k).ToString();
                                TrimDcLbl2.Content = source.xUnit;
                            }
                            else
                            {
                                // The dash marks "no second range". The final parsing branch
                                // writes the same marker when a range has no " / ".
                                TrimDc.Text = "-";
                            }
                            PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        }
                        else
                        {
                            // These fields show tspc's values, but the unit labels keep whatever
                            // was there, because they were blanked at the top of this branch.
                            TrimSw.Text = tspc.sw.ToString();
                            TrimEw.Text = tspc.ew.ToString();
                            TrimNw.Text = tspc.nw.ToString();
                            TrimWi.Text = tspc.wi.ToString();
                            if (tspc.nw1 > 0)
                            {
                                float k = (tspc.ew - tspc.sw) / (tspc.nw - 1);
                                TrimDc.Text = (tspc.sw + tspc.nw1 * k).ToString();
                            }
                            else
                            {
                                TrimDc.Text = "-";
                            }
                            PaintOnCanvas(myTrimPlot, tspc.l_spect, Math.Min(tspc.ns, 20), tspc.nw, tspc.sw, tspc.ew);
                        }
                        // The axis titles use the source units even when tspc is drawn, because a
                        // manual trim keeps the x unit.
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (nm)")
                    {
                        // Each conversion branch prefills the fields in the target unit. The plot
                        // still shows spc in the source unit.
                        myTrimUpdateBtn.Visibility = System.Windows.Visibility.Visible;
                        TrimSw.IsReadOnly = false;
                        TrimEw.IsReadOnly = false;
                        TrimNw.IsReadOnly = false;
                        TrimDc.IsReadOnly = false;
                        // 10^7 divided by a wavenumber in cm-1 gives a wavelength in nm. For
                        // example, 4000 cm-1 becomes 2500 nm and 10000 cm-1 becomes 1000 nm.
                        TrimSw.Text = (10000000f / source.Sw).ToString();
                        TrimEw.Text = (10000000f / source.Ew).ToString();
                        TrimNw.Text = source.Nw.ToString();
                        // A reciprocal axis is not evenly spaced, so this is the average step over
                        // the range. With Sw=4000, Ew=10000 and Nw=3 it gives (1000 - 2500) / 2 =
                        // -750. The sign is negative because the conversion reverses the order.
                        TrimWi.Text = ((10000000f / source.Ew - 10000000f / source.Sw) / (source.Nw - 1)).ToString();
                        TrimSwLbl2.Content = "nm";
                        TrimEwLbl2.Content = "nm";
                        TrimWiLbl2.Content = "nm";
                        // The split point is still computed and labelled in the source unit, not
                        // in the target unit shown in the other boxes.
                        if (spc.nw1 > 0)
                        {
                            float k = (spc.ew - spc.sw) / (spc.nw - 1);
                            TrimDc.Text = (spc.sw + spc.nw1 * k).ToString();
                            TrimDcLbl2.Content = source.xUnit;
                        }
                        else
                        {
                            TrimDc.Text = "-";
                        }
                        PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (µm)")
                    {
                        // The same scheme with 10^4, which turns a value in cm-1 into µm.
                        myTrimUpdateBtn.Visibility = System.Windows.Visibility.Visible;
                        TrimSw.IsReadOnly = false;
                        TrimEw.IsReadOnly = false;
                        TrimNw.IsReadOnly = false;
                        TrimDc.IsReadOnly = false;
                        TrimSw.Text = (10000f / source.Sw).ToString();
                        TrimEw.Text = (10000f / source.Ew).ToString();
                        TrimNw.Text = source.Nw.ToString();
                        // The average µm step, which is negative when the conversion reverses the
                        // order.
                        TrimWi.Text = ((10000f / source.Ew - 10000f / source.Sw) / (source.Nw - 1)).ToString();
                        TrimSwLbl2.Content = "µm";
                        TrimEwLbl2.Content = "µm";
                        TrimWiLbl2.Content = "µm";
                        if (spc.nw1 > 0)
                        {
                            float k = (spc.ew - spc.sw) / (spc.nw - 1);
                            TrimDc.Text = (spc.sw + spc.nw1 * k).ToString();
                            TrimDcLbl2.Content = source.xUnit;
                        }
                        else
                        {
                            TrimDc.Text = "-";
                        }
                        PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavenumbers")
                    {
                        // The reciprocal works in both directions, so 10^7 / nm gives cm-1 with
                        // the same formula as the forward conversion.
                        myTrimUpdateBtn.Visibility = System.Windows.Visibility.Visible;
                        TrimSw.IsReadOnly = false;
                        TrimEw.IsReadOnly = false;
                        TrimNw.IsReadOnly = false;
                        TrimDc.IsReadOnly = false;
                        // For example, 400 nm becomes 25000 cm-1 and 800 nm becomes 12500 cm-1.
                        TrimSw.Text = (10000000f / source.Sw).ToString();
                        TrimEw.Text = (10000000f / source.Ew).ToString();
                        TrimNw.Text = source.Nw.ToString();
                        TrimWi.Text = ((10000000f / source.Ew - 10000000f / source.Sw) / (source.Nw - 1)).ToString();
                        TrimSwLbl2.Content = "cm-1";
                        TrimEwLbl2.Content = "cm-1";
                        TrimWiLbl2.Content = "cm-1";
                        if (spc.nw1 > 0)
                        {
                            float k = (spc.ew - spc.sw) / (spc.nw - 1);
                            TrimDc.Text = (spc.sw + spc.nw1 * k).ToString();
                            TrimDcLbl2.Content = source.xUnit;
                        }
                        else
                        {
                            TrimDc.Text = "-";
                        }
                        PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavenumbers")
                    {
                        // The reciprocal with 10^4 turns µm into cm-1. For example, 2.5 µm becomes
                        // 4000 cm-1.
                        myTrimUpdateBtn.Visibility = System.Windows.Visibility.Visible;
                        TrimSw.IsReadOnly = false;
                        TrimEw.IsReadOnly = false;
                        TrimNw.IsReadOnly = false;
                        TrimDc.IsReadOnly = false;
                        TrimSw.Text = (10000f / source.Sw).ToString();
                        TrimEw.Text = (10000f / source.Ew).ToString();
                        TrimNw.Text = source.Nw.ToString();
                        TrimWi.Text = ((10000f / source.Ew - 10000f / source.Sw) / (source.Nw - 1)).ToString();
                        TrimSwLbl2.Content = "cm-1";
                        TrimEwLbl2.Content = "cm-1";
                        TrimWiLbl2.Content = "cm-1";
                        if (spc.nw1 > 0)
                        {
                            float k = (spc.ew - spc.sw) / (spc.nw - 1);
                            TrimDc.Text = (spc.sw + spc.nw1 * k).ToString();
                            TrimDcLbl2.Content = source.xUnit;
                        }
                        else
                        {
                            TrimDc.Text = "-";
                        }
                        PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavelengths (µm)")
                    {
                        // nm to µm is a linear scaling, so unlike the reciprocal cases, the step
                        // stays evenly spaced.
                        myTrimUpdateBtn.Visibility = System.Windows.Visibility.Visible;
                        TrimSw.IsReadOnly = false;
                        TrimEw.IsReadOnly = false;
                        TrimNw.IsReadOnly = false;
                        TrimDc.IsReadOnly = false;
                        // For example, 400 nm becomes 0.4 µm.
                        TrimSw.Text = (source.Sw / 1000f).ToString();
                        TrimEw.Text = (source.Ew / 1000f).ToString();
                        TrimNw.Text = source.Nw.ToString();
                        TrimWi.Text = ((source.Ew / 1000f - source.Sw / 1000f) / (source.Nw - 1)).ToString();
                        TrimSwLbl2.Content = "µm";
                        TrimEwLbl2.Content = "µm";
                        TrimWiLbl2.Content = "µm";
                        if (spc.nw1 > 0)
                        {
                            float k = (spc.ew - spc.sw) / (spc.nw - 1);
                            TrimDc.Text = (spc.sw + spc.nw1 * k).ToString();
                            TrimDcLbl2.Content = source.xUnit;
                        }
                        else
                        {
                            TrimDc.Text = "-";
                        }
                        PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavelengths (nm)")
                    {
                        // µm to nm multiplies by 1000. For example, 0.4 µm becomes 400 nm.
                        myTrimUpdateBtn.Visibility = System.Windows.Visibility.Visible;
                        TrimSw.IsReadOnly = false;
                        TrimEw.IsReadOnly = false;
                        TrimNw.IsReadOnly = false;
                        TrimDc.IsReadOnly = false;
                        TrimSw.Text = (1000f * source.Sw).ToString();
                        TrimEw.Text = (1000f * source.Ew).ToString();
                        TrimNw.Text = source.Nw.ToString();
                        TrimWi.Text = ((1000f * source.Ew - 1000f * source.Sw) / (source.Nw - 1)).ToString();
                        TrimSwLbl2.Content = "nm";
                        TrimEwLbl2.Content = "nm";
                        TrimWiLbl2.Content = "nm";
                        if (spc.nw1 > 0)
                        {
                            float k = (spc.ew - spc.sw) / (spc.nw - 1);
                            TrimDc.Text = (spc.sw + spc.nw1 * k).ToString();
                            TrimDcLbl2.Content = source.xUnit;
                        }
                        else
                        {
                            TrimDc.Text = "-";
                        }
                        PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
                        myTrimPlot.Model.Axes.ElementAt(0).Title = source.xUnit;
                        myTrimPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                    }
                    else
                    {
                        // Any other entry is one of the range strings built in the TrimSource
                        // branch, in the form "Sw-Ew unit, Nw dp" or "Sw-a / b-Ew unit, Nw dp".
                        // Those pieces are parsed back out here.
                        string arg = TrimTargetCB.SelectedValue.ToString();
                        // The text before the first dash is the start value. "400-700 nm, 301 dp"
                        // gives "400".
                        string startValue = arg.Substring(0, arg.IndexOf('-'));
                        // This takes from just after the dash to the comma. On "400-700 nm, 301
                        // dp" that gives "700 nm,".
                        string endValue = arg.Substring(arg.IndexOf('-') + 1, arg.IndexOf(',') - arg.IndexOf('-'));
                        // Cutting at the first space leaves the bare number "700".
                        endValue = endValue.Substring(0, endValue.IndexOf(" "));
                        // This takes the text between ", " and " dp". On the example, the comma is
                        // at 10 and "dp" at 16, so Substring(12, 3) gives "301".
                        string pointCount = arg.Substring(arg.IndexOf(',') + 2, arg.IndexOf("dp") - arg.IndexOf(',') - 3);
                        // Without " / " the second-range start stays at the dash marker, matching
                        // what the fixed options show for an unsplit range.
                        string secondStart = "-";
                        if (arg.Contains(" / "))
                        {
                            // For "400-549 / 550-700 nm, 301 dp" this gives "550-700 nm, 301 dp".
                            // The end value is then parsed again from this part, replacing "549",
                            // which the first parse produced.
                            secondStart = arg.Substring(arg.LastIndexOf("/ ") + 2);
                            endValue = secondStart.Substring(secondStart.LastIndexOf("-") + 1, secondStart.IndexOf(',') - secondStart.IndexOf('-'));
                            endValue = endValue.Substring(0, endValue.IndexOf(" "));
                            // This keeps "550", the start of the second range, which goes into
                            // TrimDc.
                            secondStart = secondStart.Substring(0, secondStart.IndexOf("-"));
                        }
                        // The text from the last dash onward holds the end value and the unit. The
                        // unit is cut from its first space to the comma, so "-700 nm, 301 dp"
                        // gives " nm" with a leading space.
                        string unit = arg.Substring(arg.LastIndexOf("-"));
                        unit = unit.Substring(unit.IndexOf(' '), unit.IndexOf(',') - unit.IndexOf(' '));
                        TrimSw.Text = startValue;
                        TrimSwLbl2.Content = unit;
                        TrimEw.Text = endValue;
                        TrimEwLbl2.Content = unit;
                        TrimWiLbl2.Content = unit;
                        TrimNw.Text = pointCount;
                        TrimDc.Text = secondStart;
                        // secondStart is always at least "-", so this check always passes.
                        if (secondStart.Length > 0)
                        {
                            TrimDcLbl2.Content = unit;
                        }
                        // Finishing stays disabled until the update run triggered next has
                        // produced a result.
                        myTrimFinishBtn.IsEnabled = false;
                        // The parameterless OnTrimUpdate works on the text just written into the
                        // fields, so those fields must be filled first.
                        OnTrimUpdate();
                    }
                }
                else if (sender as System.Windows.Controls.ComboBox == TrimSource)   // Changed in TrimSource
                {
                    // Choosing a new source drops any shown result and locks the fields, so a
                    // target has to be picked again.
                    if (TrimSource.SelectedItem == null)
                        return;
                    TrimSw.IsReadOnly = true;
                    TrimEw.IsReadOnly = true;
                    TrimNw.IsReadOnly = true;
                    TrimWi.IsReadOnly = true;
                    TrimSw.Text = "";
                    TrimEw.Text = "";
                    TrimNw.Text = "";
                    TrimWi.Text = "";
                    myTrimUpdateBtn.Visibility = System.Windows.Visibility.Hidden;
                    TrimExLbl.Visibility = System.Windows.Visibility.Hidden;
                    TrimText.Text = "";
                    myTrimPreviewBtn.Visibility = System.Windows.Visibility.Hidden;
                    myTrimFinishBtn.IsEnabled = false;
                    myTrimedPlot.Visibility = System.Windows.Visibility.Hidden;
                    // Picks the series whose name matches the selected text. If names repeat, the
                    // last match wins. If none matches, source keeps its earlier value.
                    for (int i = 0; i < series.Count; i++) // To find x, y data of selected Spectra Series
                    {
                        if (series.ElementAt(i).Name == (TrimSource.SelectedItem).ToString())
                        {
                            source = series.ElementAt(i);
                        }
                    }
                    // The two fixed options always come first. A unit conversion is offered only
                    // for a source in cm-1 or nm.
                    List<string> list = new List<string>();
                    list.Add(" no trim");
                    list.Add(" set manually");
                    if(source.xUnit=="cm-1")
                        list.Add(" wavenumbers => wavelengths (nm)");
                    if (source.xUnit == "nm")
                        list.Add(" wavelengths (nm) => wavenumbers");
                    for (int i = 0; i < series.Count; i++) // Loading from the list of available ranges/x-units/data-points
                    {
                        // A series is offered as a target only if it shares the source's x unit
                        // and differs from it in start, end or point count. Floats count as equal
                        // within 0.001.
                        if ((Math.Abs(series.ElementAt(i).Sw - (float)source.Sw) > 0.001 ||
                             Math.Abs(series.ElementAt(i).Ew - (float)source.Ew) > 0.001 ||
                             series.ElementAt(i).Nw != source.Nw) && source.xUnit==series[i].xUnit)
                        {
                            bool b = false;
                            // This skips a series when any earlier series in the list has the same
                            // start, end and point count, so each range appears once.
                            for (int j = 0; j < i; j++)
                            {
                                if (Math.Abs(series.ElementAt(j).Sw - (float)series.ElementAt(i).Sw) < 0.001 &&
                                    Math.Abs(series.ElementAt(j).Ew - (float)series.ElementAt(i).Ew) < 0.001 &&
                                    series.ElementAt(j).Nw == series.ElementAt(i).Nw)
                                {
                                    b = true;
                                }
                            }
                            if (!b)
                            {
                                // The step of the candidate series, used to show where its split
                                // ranges meet.
                                float k = (series.ElementAt(i).Ew - series.ElementAt(i).Sw) / (series.ElementAt(i).Nw - 1);
                                // A positive Dc splits the range at point Dc. The first part ends
                                // one step before that point and the second starts at it, and this
                                // text is parsed back in the final target branch.
                                if (series.ElementAt(i).Dc > 0)
                                    list.Add(series.ElementAt(i).Sw.ToString() + "-" +
                                        (series.ElementAt(i).Sw + (series.ElementAt(i).Dc - 1) * k).ToString() + " / " +
                                        (series.ElementAt(i).Sw + series.ElementAt(i).Dc * k).ToString() + "-" +
                                        series.ElementAt(i).Ew.ToString() + " " + source.xUnit + ", " +
                                        series.ElementAt(i).Nw.ToString() + " dp");
                                else
                                    list.Add(series.ElementAt(i).Sw.ToString() + "-" +
                                        series.ElementAt(i).Ew.ToString() + " " + series.ElementAt(i).xUnit + ", " +
                                        series.ElementAt(i).Nw.ToString() + " dp");
                            }
                        }
                    }
                    // Sorting makes the order depend on the strings themselves, not on the order
                    // of series.
                    list.Sort();
                    TrimTargetCB.ItemsSource = list;
                    // Resets the target to the first item. Point index 0 is what TrimSourceGroup
                    // also selects after a group change.
                    TrimTargetCB.SelectedIndex = 0;
                    myTrimFinishBtn.IsEnabled = false;
                    // Only the first 20 spectra at most are copied for the preview, and all Nw
                    // points of each are copied.
                    spc = new Spectra(Math.Min(source.Ns, 20), source.Nw);
                    for (int i = 0; i < Math.Min(source.Ns, 20); i++)
                    {
                        for (int j = 0; j < source.Nw; j++)
                        {
                            // This copies point by point from the sample's Spect sequence into the
                            // preview matrix, row i and column j.
                            spc.l_spect[i, j] = source.samples.ElementAt(i).Spect.ElementAt(j);
                        }
                    }
                    // These fields hold the working copy that the target branches read: spectrum
                    // count, start, end, step and split index.
                    spc.ns = Math.Min(source.Ns, 20);
                    spc.sw = source.Sw;
                    spc.ew = source.Ew;
                    // The step between points. With Sw=400, Ew=700 and Nw=301 it is 1.
                    spc.wi = (source.Ew - source.Sw) / (source.Nw - 1);
                    spc.nw1 = source.Dc;
                    // The summary label uses the same text format as the target list. It is
                    // replaced below when the source has a split point.
                    TrimSourceText.Content = source.Sw.ToString() + "-"
                                     + source.Ew.ToString() + " " + source.xUnit + ", " + source.Nw.ToString() + " dp";
                    // Using the example above with Dc=150, the label reads "400-549 / 550-700 nm,
                    // 301 dp".
                    float k1 = (source.Ew - (float)source.Sw) / (source.Nw - 1);
                    if (source.Dc > 0)
                        TrimSourceText.Content = source.Sw.ToString() + "-"
                                        + (source.Sw + (source.Dc - 1) * k1).ToString() + " / "
                                        + (source.Sw + (source.Dc) * k1).ToString() +"-"+ 
                                        source.Ew.ToString() + " " + source.xUnit + ", " + source.Nw.ToString() +" dp";
                    // Draws the preview, which shows at most 20 spectra, as the plot title states.
                    PaintOnCanvas(myTrimPlot, spc.l_spect, spc.ns, spc.nw, spc.sw, spc.ew);
                    myTrimPlot.Model.Title = "Original spectra (max. 20 spectra)";
                    myTrimedPlot.Visibility = System.Windows.Visibility.Hidden;
                }
                else if (sender as System.Windows.Controls.ComboBox == TrimSourceGroup) // Changed in TrimSourceGroup
                {
                    // Changing the group rebuilds the source list and clears everything that
                    // depended on the old source.
                    if (TrimSourceGroup.SelectedItem == null)
                        return;
                    List<string> list = new List<string>();
                    for (int i = 0; i < series.Count; i++)
                    {
                        // "(any)" lists every series. Otherwise a series is listed only when its
                        // Group equals the selected text.
                        if (TrimSourceGroup.SelectedItem as string == "(any)")
                            list.Add(series.ElementAt(i).Name);
                        else if (series.ElementAt(i).Group == TrimSourceGroup.SelectedItem as string)
                            list.Add(series.ElementAt(i).Name);
                    }
                    list.Sort();
                    TrimSource.ItemsSource = list;
                    // SelectedIndex -1 leaves no source chosen, so the user has to pick a source
                    // from the new list.
                    TrimSource.SelectedIndex = -1;
                    TrimTargetCB.SelectedIndex = 0;
                    myTrimUpdateBtn.Visibility = System.Windows.Visibility.Hidden;
                    TrimExLbl.Visibility = System.Windows.Visibility.Hidden;
                    TrimText.Text = "";
                    myTrimPreviewBtn.Visibility = System.Windows.Visibility.Hidden;
                    myTrimFinishBtn.IsEnabled = false;
                    myTrimedPlot.Visibility = System.Windows.Visibility.Hidden;
                    TrimSw.IsReadOnly = true;
                    TrimEw.IsReadOnly = true;
                    TrimNw.IsReadOnly = true;
                    TrimWi.IsReadOnly = true;
                    TrimSw.Text = "";
                    TrimEw.Text = "";
                    TrimNw.Text = "";
                    TrimWi.Text = "";
                    TrimSourceText.Content = "";
                    // spc is replaced by a new Spectra with one row of 700 points. The plot then
                    // shows that object instead of the previous source's data.
                    spc=new Spectra(1,700);
                    PaintOnCanvas(myTrimPlot, spc.l_spect, spc.ns, spc.nw, spc.sw, spc.ew);
                    // The axis titles are fixed here to "nm" and "absorbance" because no source
                    // unit is available yet.
                    myTrimPlot.Model.Axes.ElementAt(0).Title = "nm";
                    myTrimPlot.Model.Axes.ElementAt(1).Title = "absorbance";
                    myTrimPlot.Model.Title = "Original spectra (max. 20 spectra)";
                }
            }
            catch (System.Exception except)
            {
                // The log gets the message and stack trace. The dialog shows the innermost
                // exception, which may differ from the one caught.
                string s = except.Message + "\n\n" + except.StackTrace.ToString();
                WriteErrorLog(s);
                System.Windows.MessageBox.Show(except.GetBaseException().ToString());
            }
        }
        /// <summary>
        /// The button handler ignores its arguments and runs the same parameterless update that the
        /// range-parsing branch calls.
        /// </summary>
        private void OnTrimUpdate(object sender, System.Windows.RoutedEventArgs e)
        {
            OnTrimUpdate();
        }
    }
}
