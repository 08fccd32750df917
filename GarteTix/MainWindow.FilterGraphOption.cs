/*
 * Opens the filter dialog and either applies its gates to the spectra of the active series or,
 * with no active series, saves the entered gates as a named filter in the project. The dialog
 * offers up to four gates, each a wavelength with a lower and upper limit. Neighbouring gates can
 * be linked into tunnels whose limits are interpolated between the two wavelengths. Spectra
 * outside a gate or tunnel are either unselected or marked deleted, then OnSpectraSelect(false)
 * runs and the gates and tunnels are drawn as extra series on the spectra plot. The method reads
 * and writes the shared aktiveserie, project, key and dPoints fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Series;

namespace GarteTix
{
    public partial class MainWindow
    {

        // Filter gates
        private void OnFilterGraphOption(object sender, EventArgs e)
        {
            // A menu invocation clears the shared aktiveserie field, so it always takes the
            // new-filter path further down, and the field stays null after this method returns.
            if (sender is MenuItem) aktiveserie = null;
            // The dialog receives the project's filter list, and the key and project fields are
            // handed to it just below.
            FilterDialog dia = new FilterDialog(project.filters);

            dia.key = key;
            dia.project = project;
            // The unit list is bound here, but the selection is fixed further down, so the user
            // sees the unit without being able to change it.
            dia.xUnit.ItemsSource = xUnit;
            if (aktiveserie != null)
            {
                // With an active series, the first wavelength is prefilled with the series' start
                // wavelength Sw and the unit is taken from the series.
                dia.WL.Text = aktiveserie.Sw.ToString();
                dia.xUnit.SelectedItem = aktiveserie.xUnit;
            }
            else
            {
                // In new-filter mode the first gate defaults to 1100 and the third unit entry is
                // chosen. Load, save, keep, replace, unselect and delete are hidden because they
                // only matter for an existing series.
                dia.WL.Text = "1100";
                dia.xUnit.SelectedIndex = 2;
                dia.LoadBtn.Visibility = Visibility.Hidden;
                dia.SaveBtn.Visibility = Visibility.Hidden;
                dia.keep.Visibility = Visibility.Hidden;
                dia.replace.Visibility = Visibility.Hidden;
                dia.unselect.Visibility = Visibility.Hidden;
                dia.delete.Visibility = Visibility.Hidden;
                // Collapsing rows r4 and r5 and fixing the height to 340 shrinks the window to fit
                // the hidden controls.
                dia.r4.Height = new GridLength(0);
                dia.r5.Height = new GridLength(0);
                dia.Height = 340;
            }
            // All three settings together keep the unit combo box from being opened, focused or
            // typed into.
            dia.xUnit.IsHitTestVisible = false;
            dia.xUnit.Focusable = false;
            dia.xUnit.IsEditable = false;
            // Nothing is changed unless the dialog is confirmed; cancelling leaves selections,
            // plot and project untouched.
            if (dia.ShowDialog().GetValueOrDefault())
            {
                bool select = false;
                // select is true when "replace" is checked; it controls whether all spectra are
                // reselected before the gates run.
                if (dia.replace.IsChecked.GetValueOrDefault()) select = true;
                bool delete = false;
                if (dia.delete.IsChecked.GetValueOrDefault()) delete = true;
                bool tunnel1 = false;
                // Tunnel12 links gate 1 to gate 2, Tunnel23 links gate 2 to 3, and Tunnel34 links
                // gate 3 to 4. A linked gate is used as a tunnel endpoint and not as a single
                // gate.
                if (dia.Tunnel12.IsChecked.GetValueOrDefault()) tunnel1 = true;
                bool tunnel2 = false;
                if (dia.Tunnel23.IsChecked.GetValueOrDefault()) tunnel2 = true;
                bool tunnel3 = false;
                if (dia.Tunnel34.IsChecked.GetValueOrDefault()) tunnel3 = true;
                // The initial 8 and 0 do not act as fallbacks, because TryParse writes 0 into the
                // out value whenever the text can't be parsed. An empty or invalid field therefore
                // gives 0.
                float max = 8;
                float.TryParse(dia.Max.Text.Replace(",", "."), out max);
                float min = 0;
                float.TryParse(dia.Min.Text.Replace(",", "."), out min);
                double wl = 0;
                // A wavelength of 0, which includes an empty field, means the gate is unused in
                // the single-gate passes. The tunnel passes replace 0 with a series boundary
                // instead.
                double.TryParse(dia.WL.Text.Replace(",", "."), out wl);

                float max2 = 8;
                float.TryParse(dia.Max2.Text.Replace(",", "."), out max2);
                float min2 = 0;
                float.TryParse(dia.Min2.Text.Replace(",", "."), out min2);
                double wl2 = 0;
                double.TryParse(dia.WL2.Text.Replace(",", "."), out wl2);

                float max3 = 8;
                float.TryParse(dia.Max3.Text.Replace(",", "."), out max3);
                float min3 = 0;
                float.TryParse(dia.Min3.Text.Replace(",", "."), out min3);
                double wl3 = 0;
                double.TryParse(dia.WL3.Text.Replace(",", "."), out wl3);

                float max4 = 8;
                float.TryParse(dia.Max4.Text.Replace(",", "."), out max4);
                float min4 = 0;
                float.TryParse(dia.Min4.Text.Replace(",", "."), out min4);
                double wl4 = 0;
                double.TryParse(dia.WL4.Text.Replace(",", "."), out wl4);

                if (aktiveserie != null)
                {
                    // Unless "replace" is checked, every spectrum is reselected once before the
                    // gates, so the gates together decide selection; with replace checked,
                    // earlier unselections are kept and the gates only narrow further.
                    if (select == false)
                        for (int i = 0; i < aktiveserie.Ns; i++) aktiveserie.samples[i].Selected = true;
                    // Gate 1 acts as a single gate only when it does not start tunnel 1-2.
                    if (tunnel1 == false)
                    {
                        if (wl > 0)
                        {
                            // Reversed limits only skip this gate after the warning; the remaining
                            // gates and tunnels are still processed.
                            if (min > max)
                            {
                                OnWarning("Lower limit ('" + min.ToString() + "') is higher than upper limit ('" + max.ToString() + "').");
                            }
                            else
                            {
                                // Maps the wavelength to a fractional index on an evenly spaced
                                // axis. For example, with Sw=1000, Ew=2000 and Nw=101 the step is
                                // 10, so wl=1105 gives I=10.5 and J=10.
                                double I = (wl - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                                int J = (int)I;
                                if (I < 0 || I > aktiveserie.Nw - 1)
                                {
                                    OnWarning("Wavelength position ('" + wl.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                                }
                                else if (I % 1 == 0)
                                {
                                    // The wavelength lies exactly on a sample point, so only
                                    // Spect[J] is tested. This also covers I == Nw-1, where J+1
                                    // would be past the end.
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        // The upper and lower bounds are tested separately. A
                                        // spectrum fails if its value is above max or below min,
                                        // and a value equal to a bound passes.
                                        if (aktiveserie.samples[i].Spect[J] > max)
                                        {
                                            // With "delete" checked, a failing spectrum is marked
                                            // Deleted. Otherwise only its Selected flag is
                                            // cleared, so it can be reselected later.
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                                else
                                {
                                    // Between two sample points both neighbours J and J+1 must lie
                                    // inside the limits. Using the 1105 example, points 10 and 11
                                    // (1100 and 1110) are both tested.
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        if (aktiveserie.samples[i].Spect[J] > max)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] > max)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] < min)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Gate 2 is skipped as a single gate when it ends tunnel 1-2 or starts tunnel
                    // 2-3.
                    if (tunnel1 == false && tunnel2 == false)
                    {
                        if (wl2 > 0)
                        {
                            if (min2 > max2)
                            {
                                OnWarning("Lower limit ('" + min2.ToString() + "') is higher than upper limit ('" + max2.ToString() + "').");
                            }
                            else
                            {
                                // Gate 2 uses the same index mapping and the same exact-point or
                                // two-neighbour rule as gate 1.
                                double I = (wl2 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                                int J = (int)I;
                                if (I < 0 || I > aktiveserie.Nw - 1)
                                {
                                    OnWarning("Wavelength position ('" + wl2.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                                }
                                else if (I % 1 == 0)
                                {
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        // The same bounds test as gate 1, with max2 and min2.
                                        if (aktiveserie.samples[i].Spect[J] > max2)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min2)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        // Both neighbours are tested against max2 and min2, as for
                                        // gate 1.
                                        if (aktiveserie.samples[i].Spect[J] > max2)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] > max2)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min2)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] < min2)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Gate 3 is skipped as a single gate when it ends tunnel 2-3 or starts tunnel
                    // 3-4.
                    if (tunnel2 == false && tunnel3 == false)
                    {
                        if (wl3 > 0)
                        {
                            if (min3 > max3)
                            {
                                OnWarning("Lower limit ('" + min3.ToString() + "') is higher than upper limit ('" + max3.ToString() + "').");
                            }
                            else
                            {
                                // Gate 3 uses the same index mapping as gate 1; out-of-range
                                // positions only warn.
                                double I = (wl3 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                                int J = (int)I;
                                if (I < 0 || I > aktiveserie.Nw - 1)
                                {
                                    OnWarning("Wavelength position ('" + wl3.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                                }
                                else if (I % 1 == 0)
                                {
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        // The same bounds test as gate 1, with max3 and min3.
                                        if (aktiveserie.samples[i].Spect[J] > max3)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min3)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        if (aktiveserie.samples[i].Spect[J] > max3)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] > max3)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min3)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] < min3)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Gate 4 can only be a tunnel endpoint through tunnel 3-4, so that is the only
                    // flag checked.
                    if (tunnel3 == false)
                    {
                        if (wl4 > 0)
                        {
                            if (min4 > max4)
                            {
                                OnWarning("Lower limit ('" + min4.ToString() + "') is higher than upper limit ('" + max4.ToString() + "').");
                            }
                            else
                            {
                                // Gate 4 uses the same index mapping as gate 1; out-of-range
                                // positions only warn.
                                double I = (wl4 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                                int J = (int)I;
                                if (I < 0 || I > aktiveserie.Nw - 1)
                                {
                                    OnWarning("Wavelength position ('" + wl4.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                                }
                                else if (I % 1 == 0)
                                {
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        // The same bounds test as gate 1, with max4 and min4.
                                        if (aktiveserie.samples[i].Spect[J] > max4)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min4)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                                else
                                {
                                    for (int i = 0; i < aktiveserie.Ns; i++)
                                    {
                                        if (aktiveserie.samples[i].Spect[J] > max4)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] > max4)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J] < min4)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                        if (aktiveserie.samples[i].Spect[J + 1] < min4)
                                        {
                                            if (delete == true) aktiveserie.samples[i].Deleted = true;
                                            else aktiveserie.samples[i].Selected = false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Tunnel 1-2 tests every spectrum point between the first two wavelengths
                    // against limits that change linearly from gate 1's values to gate 2's.
                    if (tunnel1 == true)
                    {
                        // An unused start wavelength becomes the series start, and unused later
                        // wavelengths become the series end. These replaced values are also used
                        // by the following tunnels and by the drawing code.
                        if (wl == 0) wl = aktiveserie.Sw;
                        if (wl2 == 0) wl2 = aktiveserie.Ew;
                        if (wl3 == 0) wl3 = aktiveserie.Ew;
                        if (wl4 == 0) wl4 = aktiveserie.Ew;
                        // Each return in the tunnel passes leaves the whole method. In that case
                        // OnSpectraSelect is not called and nothing is drawn, but any unselections
                        // or deletions already made stay in place.
                        if (wl2 < wl)
                        {
                            OnWarning("The 2. wavelength position ('" + wl2.ToString() + "') needs to be larger than the 1. ('" + wl.ToString() + "').");
                            return;
                        }
                        // Tunnel ends are truncated to whole indices, so a wavelength between two
                        // points starts or ends the tunnel at the lower point.
                        double I = (wl - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I1 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }
                        I = (wl2 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I2 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl2.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }
                        // Wavelengths 3 and 4 are only range-checked here; if either is out of
                        // range, tunnel 1-2 is not applied.
                        I = (wl3 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I3 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl3.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }
                        I = (wl4 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I4 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl4.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }
                        // Points outside I1..I2 are skipped by the index test, so only the tunnel
                        // span affects a spectrum.
                        for (int i = 0; i < aktiveserie.Ns; i++)
                        {
                            for (int j = 0; j < aktiveserie.Nw; j++)
                            {
                                if (j >= I1 && j <= I2)
                                    if (aktiveserie.samples[i].Spect[j] > max + (max2 - max) * ((j - I1) / (float)(I2 - I1)))
                                    {
                                        if (delete == true) aktiveserie.samples[i].Deleted = true;
                                        else aktiveserie.samples[i].Selected = false;
                                    }
                                // The lower edge is interpolated the same way, from min at I1 to
                                // min2 at I2.
                                if (j >= I1 && j <= I2)
                                    if (aktiveserie.samples[i].Spect[j] < min + (min2 - min) * ((j - I1) / (float)(I2 - I1)))
                                    {
                                        if (delete == true) aktiveserie.samples[i].Deleted = true;
                                        else aktiveserie.samples[i].Selected = false;
                                    }
                            }
                        }
                    }
                    // Tunnels are applied one after another on the same samples, so a spectrum
                    // passing one can still be removed by the next.
                    if (tunnel2 == true)
                    {
                        // wl2 may already have been set to Ew by tunnel 1-2. An unused wl3
                        // defaults to Ew, so the tunnel then runs to the end of the spectrum.
                        if (wl2 == 0) wl2 = aktiveserie.Ew;
                        if (wl3 == 0) wl3 = aktiveserie.Ew;
                        // The end wavelength may equal the start but must not be smaller.
                        if (wl3 < wl2)
                        {
                            OnWarning("The 3. wavelength position ('" + wl3.ToString() + "') needs to be larger than the 2. ('" + wl2.ToString() + "').");
                            return;
                        }
                        // The tunnel runs from gate 2's index to gate 3's index, truncated the
                        // same way as tunnel 1-2.
                        double I = (wl2 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I1 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl2.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }
                        I = (wl3 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I2 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl3.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }

                        for (int i = 0; i < aktiveserie.Ns; i++)
                        {
                            for (int j = 0; j < aktiveserie.Nw; j++)
                            {
                                if (j >= I1 && j <= I2)
                                    if (aktiveserie.samples[i].Spect[j] > max2 + (max3 - max2) * ((j - I1) / (float)(I2 - I1)))
                                    {
                                        if (delete == true) aktiveserie.samples[i].Deleted = true;
                                        else aktiveserie.samples[i].Selected = false;
                                    }
                                if (j >= I1 && j <= I2)
                                    if (aktiveserie.samples[i].Spect[j] < min2 + (min3 - min2) * ((j - I1) / (float)(I2 - I1)))
                                    {
                                        if (delete == true) aktiveserie.samples[i].Deleted = true;
                                        else aktiveserie.samples[i].Selected = false;
                                    }
                            }
                        }
                    }
                    if (tunnel3 == true)
                    {
                        // An unused wl3 or wl4 is replaced by the series end Ew.
                        if (wl3 == 0) wl3 = aktiveserie.Ew;
                        if (wl4 == 0) wl4 = aktiveserie.Ew;
                        if (wl4 < wl3)
                        {
                            OnWarning("The 4. wavelength position ('" + wl4.ToString() + "') needs to be larger than the 3. ('" + wl3.ToString() + "').");
                            return;
                        }
                        // The tunnel runs from gate 3's index to gate 4's index; an out-of-range
                        // end aborts the method.
                        double I = (wl3 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I1 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl3.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }
                        I = (wl4 - aktiveserie.Sw) / ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1));
                        int I2 = (int)I;
                        if (I < 0 || I > aktiveserie.Nw - 1)
                        {
                            OnWarning("Wavelength position ('" + wl4.ToString() + "') not inside spectrum ('" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + "').");
                            return;
                        }

                        for (int i = 0; i < aktiveserie.Ns; i++)
                        {
                            for (int j = 0; j < aktiveserie.Nw; j++)
                            {
                                if (j >= I1 && j <= I2)
                                    if (aktiveserie.samples[i].Spect[j] > max3 + (max4 - max3) * ((j - I1) / (float)(I2 - I1)))
                                    {
                                        if (delete == true) aktiveserie.samples[i].Deleted = true;
                                        else aktiveserie.samples[i].Selected = false;
                                    }
                                if (j >= I1 && j <= I2)
                                    if (aktiveserie.samples[i].Spect[j] < min3 + (min4 - min3) * ((j - I1) / (float)(I2 - I1)))
                                    {
                                        if (delete == true) aktiveserie.samples[i].Deleted = true;
                                        else aktiveserie.samples[i].Selected = false;
                                    }
                            }
                        }
                    }
                    // This runs only after every gate and tunnel has set its flags, and before the
                    // gates and tunnels are drawn.
                    OnSpectraSelect(false);
                    // The drawing conditions repeat the tunnel and wl > 0 conditions of the
                    // single-gate passes, but not their range or min/max checks, so a gate that
                    // only produced a warning is still drawn.
                    if (tunnel1 == false && wl > 0)
                    {
                        PlotModel model = mySpectraData.Model;
                        // A single gate is drawn as a vertical segment at its wavelength, from its
                        // lower to its upper limit. dPoints gets a new list each time, so earlier
                        // series keep their own points.
                        dPoints = new List<DataPoint> { new DataPoint(wl, min), new DataPoint(wl, max) };
                        // Gates use circle markers, a line one unit thicker than stsize, and a
                        // fixed green colour.
                        LineSeries data1 = new LineSeries { LineStyle = LineStyle.Solid, MarkerType = MarkerType.Circle, ItemsSource = dPoints, StrokeThickness = stsize + 1, Title = "Gate", Color = OxyColor.FromRgb(0, 128, 0) };
                        // Series are only added to the existing model here, never removed, so
                        // repeated filtering stacks more gate lines on the plot.
                        model.Series.Add(data1);
                        mySpectraData.Model = model;
                        // Both the model and the plot view are invalidated with data update so the
                        // new series appears at once.
                        mySpectraData.Model.InvalidatePlot(true);
                        mySpectraData.InvalidatePlot(true);
                    }
                    if (tunnel1 == false && tunnel2 == false && wl2 > 0)
                    {
                        PlotModel model = mySpectraData.Model;
                        // Gate 2 is drawn only under the same tunnel conditions that let it act as
                        // a single gate.
                        dPoints = new List<DataPoint> { new DataPoint(wl2, min2), new DataPoint(wl2, max2) };
                        LineSeries data1 = new LineSeries { LineStyle = LineStyle.Solid, MarkerType = MarkerType.Circle, ItemsSource = dPoints, StrokeThickness = stsize + 1, Title = "Gate", Color = OxyColor.FromRgb(0, 128, 0) };
                        model.Series.Add(data1);
                        mySpectraData.Model = model;
                        mySpectraData.Model.InvalidatePlot(true);
                        mySpectraData.InvalidatePlot(true);
                    }
                    if (tunnel2 == false && tunnel3 == false && wl3 > 0)
                    {
                        PlotModel model = mySpectraData.Model;
                        // Gate 3 uses the same drawing as gate 1, with its own wavelength and
                        // limits.
                        dPoints = new List<DataPoint> { new DataPoint(wl3, min3), new DataPoint(wl3, max3) };
                        LineSeries data1 = new LineSeries { LineStyle = LineStyle.Solid, MarkerType = MarkerType.Circle, ItemsSource = dPoints, StrokeThickness = stsize + 1, Title = "Gate", Color = OxyColor.FromRgb(0, 128, 0) };
                        model.Series.Add(data1);
                        mySpectraData.Model = model;
                        mySpectraData.Model.InvalidatePlot(true);
                        mySpectraData.InvalidatePlot(true);
                    }
                    if (tunnel3 == false && wl4 > 0)
                    {
                        PlotModel model = mySpectraData.Model;
                        // Gate 4 is drawn unless it is the end of tunnel 3-4.
                        dPoints = new List<DataPoint> { new DataPoint(wl4, min4), new DataPoint(wl4, max4) };
                        LineSeries data1 = new LineSeries { LineStyle = LineStyle.Solid, MarkerType = MarkerType.Circle, ItemsSource = dPoints, StrokeThickness = stsize + 1, Title = "Gate", Color = OxyColor.FromRgb(0, 128, 0) };
                        model.Series.Add(data1);
                        mySpectraData.Model = model;
                        mySpectraData.Model.InvalidatePlot(true);
                        mySpectraData.InvalidatePlot(true);
                    }
                    if (tunnel1 == true)
                    {
                        PlotModel model = mySpectraData.Model;
                        // The NaN point splits the series into two segments, the lower edge from
                        // (wl, min) to (wl2, min2) and the upper edge from (wl, max) to (wl2,
                        // max2). The wavelengths here may be the Sw or Ew defaults set in the
                        // tunnel pass.
                        dPoints = new List<DataPoint> { new DataPoint(wl, min), new DataPoint(wl2, min2), new DataPoint(double.NaN, double.NaN), new DataPoint(wl, max), new DataPoint(wl2, max2) };
                        // Unlike tunnels 2-3 and 3-4, tunnel 1-2 has no markers and uses stsize
                        // without the extra unit.
                        LineSeries data1 = new LineSeries { LineStyle = LineStyle.Solid, ItemsSource = dPoints, StrokeThickness = stsize, Title = "Tunnel" };
                        // The tunnel colour depends on the RedGreen field.
                        if (RedGreen) data1.Color = OxyColor.FromRgb(128, 0, 0);
                        else data1.Color = OxyColor.FromRgb(128, 128, 0);
                        model.Series.Add(data1);
                        mySpectraData.Model = model;
                        mySpectraData.Model.InvalidatePlot(true);
                        mySpectraData.InvalidatePlot(true);
                    }
                    if (tunnel2 == true)
                    {
                        PlotModel model = mySpectraData.Model;
                        // Tunnel 2-3 is drawn as two edges split by a NaN point, from gate 2's
                        // limits to gate 3's.
                        dPoints = new List<DataPoint> { new DataPoint(wl2, min2), new DataPoint(wl3, min3), new DataPoint(double.NaN, double.NaN), new DataPoint(wl2, max2), new DataPoint(wl3, max3) };
                        LineSeries data1 = new LineSeries { LineStyle = LineStyle.Solid, MarkerType = MarkerType.Circle, ItemsSource = dPoints, StrokeThickness = stsize + 1, Title = "Tunnel" };
                        if (RedGreen) data1.Color = OxyColor.FromRgb(128, 0, 0);
                        else data1.Color = OxyColor.FromRgb(128, 128, 0);
                        model.Series.Add(data1);
                        mySpectraData.Model = model;
                        mySpectraData.Model.InvalidatePlot(true);
                        mySpectraData.InvalidatePlot(true);
                    }
                    if (tunnel3 == true)
                    {
                        PlotModel model = mySpectraData.Model;
                        // Tunnel 3-4 is drawn the same way, from gate 3's limits to gate 4's.
                        dPoints = new List<DataPoint> { new DataPoint(wl3, min3), new DataPoint(wl4, min4), new DataPoint(double.NaN, double.NaN), new DataPoint(wl3, max3), new DataPoint(wl4, max4) };
                        LineSeries data1 = new LineSeries { LineStyle = LineStyle.Solid, MarkerType = MarkerType.Circle, ItemsSource = dPoints, StrokeThickness = stsize + 1, Title = "Tunnel" };
                        if (RedGreen) data1.Color = OxyColor.FromRgb(128, 0, 0);
                        else data1.Color = OxyColor.FromRgb(128, 128, 0);
                        model.Series.Add(data1);
                        mySpectraData.Model = model;
                        mySpectraData.Model.InvalidatePlot(true);
                        mySpectraData.InvalidatePlot(true);
                    }
                }
                else
                {
                    // Without an active series, the generic Question dialog is turned into a form
                    // that asks for a filter name, description and group.
                    Question dlg = new Question();
                    dlg.Title = "Add filter to project?";
                    dlg.SkipLbL.Content = "Filter name:";
                    // The fields mySkip and myStart are hidden, and myName, myID and myGroup are
                    // shown and cleared for the name, description and group.
                    dlg.mySkip.Visibility = Visibility.Hidden;
                    dlg.myName.Visibility = Visibility.Visible;
                    dlg.myName.Text = "";
                    dlg.myName.Focus();
                    dlg.StartLbL.Content = "Description:";
                    dlg.myStart.Visibility = Visibility.Hidden;
                    dlg.myID.Visibility = Visibility.Visible;
                    dlg.myID.Text = "";
                    dlg.GroupLbL.Content = "Group:";
                    dlg.myGroup.Visibility = Visibility.Visible;
                    dlg.GroupLbL.Visibility = Visibility.Visible;
                    dlg.myGroup.Text = "";
                    dlg.ListLbL.Visibility = Visibility.Visible;
                    dlg.myListSC.Visibility = Visibility.Visible;
                    dlg.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                    dlg.myListSC.Margin = new Thickness(0, 10, 5, 5);
                    // The dialog's two buttons are relabelled so that cancelling means "Don't
                    // save" and confirming means "Save".
                    dlg.myCancel.Content = "Don't save";
                    dlg.myClose.Content = "Save";
                    dlg.checkname = true;
                    // Column c0 and rows r03 and r05 are resized and the width is fixed so the
                    // relabelled form fits.
                    dlg.c0.Width = new GridLength(150);
                    dlg.r03.Height = new GridLength(0);
                    dlg.r05.Height = new GridLength(0);
                    dlg.Width = 410;
                    dlg.ListLbL.Content = "Filters:";
                    // Existing filter names are listed as borderless text boxes under "Filters:",
                    // in the order of project.filters.
                    for (int i = 0; i < project.filters.Count; i++)
                    {
                        dlg.myList.Children.Add(new TextBox { Text = project.filters.ElementAt(i).Name, BorderThickness = new Thickness(0) });
                    }

                    // The filter is only created when the user confirms with "Save".
                    if (dlg.ShowDialog().GetValueOrDefault())
                    {
                        // filter save
                        Filter Fil = new Filter();
                        // Name, group and description are copied unchecked from the three text
                        // fields.
                        Fil.Name = dlg.myName.Text;
                        Fil.Group = dlg.myGroup.Text;
                        Fil.Description = dlg.myID.Text;
                        // Created records the local time at saving.
                        Fil.Created = DateTime.Now;
                        // The unit is the text of the locked unit combo box, so it is always the
                        // entry chosen when the dialog opened.
                        Fil.xUnit = dia.xUnit.Text;
                        // Unlike the TryParse path above, double.Parse does not turn commas into
                        // dots and throws FormatException on unparsable text. A gate with a
                        // wavelength but an empty Min or Max field therefore stops the save.
                        if (dia.WL.Text.Length > 0) Fil.gates.Add(new Gate { Wl = double.Parse(dia.WL.Text), Min = double.Parse(dia.Min.Text), Max = double.Parse(dia.Max.Text), tunnel = dia.Tunnel12.IsChecked.Value });
                        // Empty wavelength fields are skipped instead of stored, so list positions
                        // shift. If WL2 is empty, the gate from WL3 becomes the second entry.
                        if (dia.WL2.Text.Length > 0) Fil.gates.Add(new Gate { Wl = double.Parse(dia.WL2.Text), Min = double.Parse(dia.Min2.Text), Max = double.Parse(dia.Max2.Text), tunnel = dia.Tunnel23.IsChecked.Value });
                        if (dia.WL3.Text.Length > 0) Fil.gates.Add(new Gate { Wl = double.Parse(dia.WL3.Text), Min = double.Parse(dia.Min3.Text), Max = double.Parse(dia.Max3.Text), tunnel = dia.Tunnel34.IsChecked.Value });
                        // The fourth gate is always stored with tunnel false because it has no
                        // following gate to link to.
                        if (dia.WL4.Text.Length > 0) Fil.gates.Add(new Gate { Wl = double.Parse(dia.WL4.Text), Min = double.Parse(dia.Min4.Text), Max = double.Parse(dia.Max4.Text), tunnel = false });

                        // The new filter is appended to the project's filter list, which is the
                        // same list handed to FilterDialog.
                        project.filters.Add(Fil); //Add filter to project filterlist!

                        // A history entry names the filter, joins the first two elements of key
                        // with a dot, and records the operating system user name.
                        Message msg = new Message("", "", Fil.Name, "created a new filter " + Fil.Name, key[0] + "." + key[1], Environment.UserName); //Add filter creation msg to history
                        project.history.Add(msg);
                    }
                }
            }
        }
    }
}
