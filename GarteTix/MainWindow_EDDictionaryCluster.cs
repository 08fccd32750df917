/*
 * Two handlers on the main window change the spectra plot. The first lets the user pick a second
 * series and runs both the active series and the picked one through the same chain of spectral
 * math treatments. It then either overplots both sets of curves or plots their point-by-point
 * difference on the shared OxyPlot model. The second builds a grouping dialog from fixed sample
 * details and the active series' constituents, stores the chosen list index and group setting in
 * fields, and hands off to OnColorGraph. Both rely on shared window state such as aktiveserie,
 * series, tspc, tspect and mySpectraData.
 */
using System.Collections.Generic;
using System.Windows;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Linq;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Shows a series picker, then redraws the plot as an overlay when the Begin button
        /// ("Overplot") sets w.start, or as a difference plot via the End button ("Subtract").
        /// Cancelling returns before the model is touched, and any exception is logged and reported
        /// by the catch at the end.
        /// </summary>
        private void OnMoreGraphOption(object sender, EventArgs e)
        {
            try
            {
                // Primary curves are dark red normally and olive when RedGreen is false; the
                // secondary set is always the fixed green set further down.
                OxyColor mySelectColor = OxyColor.FromRgb(128, 0, 0);
                if (!RedGreen) mySelectColor = OxyColor.FromRgb(128, 128, 0);
                
                SelectSerie w = new SelectSerie();
                w.addplot = true;
                List<string[]> r = new List<string[]>();
                for (int i = 0; i < series.Count; i++)
                {
                    // Each row holds name, sample count, Mn and point count, and the rows are
                    // sorted by the name column before the dialog shows them.
                    r.Add(new string[] { series.ElementAt(i).Name, series.ElementAt(i).Ns.ToString() ?? "", series.ElementAt(i).Mn, series.ElementAt(i).Nw.ToString() ?? "" });
                }
                w.list = r.OrderBy(f => f[0]).ToList();
                w.Title = "Choose a serie to add to plot";
                w.serie.Text = aktiveserie.Name;
                int selc = 0;
                foreach (Sample s in aktiveserie.samples)
                {
                    if (s.Selected) selc++;
                }
                w.source = aktiveserie;
                w.SourceCn.Text = aktiveserie.samples.Count.ToString();
                w.Source.Text = aktiveserie.Mn;
                w.TargetCn.Visibility = Visibility.Visible;
                w.Display();
                w.End.IsEnabled = true;
                w.Begin.Content = "Overplot";
                w.End.Content = "Subtract";
                w.SourceLbL.Content = "Primary sample set:";
                w.Serie2LbL.Content = "Sample set to add:";
                w.Width = 450;
                w.c0.Width = new GridLength(140);
                w.c1.Width = new GridLength(210);
                string change = "";
                Serie s2 = null;
                if (w.ShowDialog() == true)
                {
                    change = w.selected;
                }
                else return;
                // The lookup is by name, so if several series share the picked name the last one
                // wins; s2 and tspc both end up referring to it.
                for (int i = 0; i < series.Count; i++)
                {
                    if (series.ElementAt(i).Name == change)
                    {
                        tspc = Serie2spc(series.ElementAt(i));
                        s2 = series.ElementAt(i);
                    }
                }
                PlotModel model = mySpectraData.Model;
                // The current axis limits are saved before the x axis is widened, because the
                // overlay branch grows the y limits starting from these saved values.
                double max = model.Axes.ElementAt(1).Maximum;
                double min = model.Axes.ElementAt(1).Minimum;
                double xmax = model.Axes.ElementAt(0).Maximum;
                double xmin = model.Axes.ElementAt(0).Minimum;
                // The x axis is only ever widened to cover the second series' range, never
                // narrowed, and this happens in both modes.
                model.Axes.ElementAt(0).Maximum =  Math.Max(model.Axes.ElementAt(0).Maximum, tspc.ew);
                model.Axes.ElementAt(0).Minimum = Math.Min(model.Axes.ElementAt(0).Minimum, tspc.sw);
                // Row i holds sample i and column j holds point j; the deleted flag is stored as 1
                // or 0 so later loops can skip removed samples.
                Spectra s1 = new Spectra(aktiveserie.Ns, aktiveserie.Nw);//Spectra from the single serie
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    for (int j = 0; j < aktiveserie.Nw; j++)
                    {
                        s1.l_spect[i, j] = aktiveserie.samples.ElementAt(i).Spect.ElementAt(j);

                    }
                    if (aktiveserie.samples.ElementAt(i).Deleted) s1.l_delete[i] = 1; else s1.l_delete[i] = 0;
                    s1.l_samplename[i] = aktiveserie.samples.ElementAt(i).Name;
                }
                s1.sw = aktiveserie.Sw;
                s1.ew = aktiveserie.Ew;
                // wi is the spacing between adjacent points, e.g. sw 1100, ew 2498 and nw 700 give
                // 1398 / 699 = 2, so point j sits at 1100 + 2j.
                s1.wi = (s1.ew - s1.sw) / (s1.nw - 1);
                // The treatments run on this copy, so the values stored in tspc are not changed.
                Spectra s2raw = new Spectra(tspc.ns, tspc.nw);//Imported spectra
                for (int i = 0; i < tspc.ns; i++)
                {
                    for (int j = 0; j < tspc.nw; j++)
                    {
                        s2raw.l_spect[i, j] = tspc.l_spect[i, j];


                    }
                    s2raw.l_delete[i] = tspc.l_delete[i];
                    s2raw.l_samplename[i] = tspc.l_samplename[i];
                }
                s2raw.sw = tspc.sw;
                s2raw.ew = tspc.ew;
                s2raw.wi = (s2raw.ew - s2raw.sw) / (s2raw.nw - 1);

                // Each list item's Data is a comma list: the first field is the treatment code and
                // the rest are its parameters, so "3,5,2" runs code 3 with [5, 2]. Only the first
                // item is called with true. A non-numeric field makes short.Parse throw, which the
                // catch reports.
                nmdl.ppreoffset = 0;
                nmdl.ppostoffset = 0;
                for (int i = 0; i < mySMList.Items.Count; i++)
                {
                    SpectralMath p = mySMList.Items[i] as SpectralMath;
                    string[] data = p.Data.Split(',');
                    int[] ltreat = new int[data.Length - 1];
                    for (int j = 0; j < data.Length - 1; j++)
                    {
                        ltreat[j] = short.Parse(data[j + 1]);
                    }
                    if (i == 0) MathTreatment(short.Parse(data[0]), ltreat, true, false, false, s1, "ALL");
                    else MathTreatment(short.Parse(data[0]), ltreat, false, false, false, s1, "ALL");
                }
                // Treatment results are read from the shared tspect buffer and are copied back
                // only when at least one treatment ran; otherwise s1 keeps its raw spectra.
                if (mySMList.Items.Count > 0)
                {
                    for (int i = 0; i < s1.ns; i++)
                    {
                        for (int j = 0; j < s1.nw; j++)
                        {
                            s1.l_spect[i, j] = tspect[i, j];

                        }
                    }
                }
                // The same chain is applied to the second set. This must come after the copy into
                // s1, because it overwrites tspect.
                nmdl.ppreoffset = 0;
                nmdl.ppostoffset = 0;
                for (int i = 0; i < mySMList.Items.Count; i++)
                {
                    SpectralMath p = mySMList.Items[i] as SpectralMath;
                    string[] data = p.Data.Split(',');
                    int[] ltreat = new int[data.Length - 1];
                    for (int j = 0; j < data.Length - 1; j++)
                    {
                        ltreat[j] = short.Parse(data[j + 1]);
                    }
                    if (i == 0) MathTreatment(short.Parse(data[0]), ltreat, true, false, false, s2raw, "ALL");
                    else MathTreatment(short.Parse(data[0]), ltreat, false, false, false, s2raw, "ALL");
                }

                if (mySMList.Items.Count > 0)
                {
                    for (int i = 0; i < s2raw.ns; i++)
                    {
                        for (int j = 0; j < s2raw.nw; j++)
                        {
                            s2raw.l_spect[i, j] = tspect[i, j];

                        }
                    }
                }
                if (w.start)//overplot / union
                {

                    // The overlay is refused when the x units differ; y units are not compared in
                    // this branch.
                    if (s2.xUnit != aktiveserie.xUnit)
                    {
                        OnError("Different units on x axis: " + s2.xUnit + " and " + aktiveserie.xUnit + "\nCan't overplot meaningfully.");
                        return;
                    }

                    // min and max start from the saved y limits, so the y axis can only grow to
                    // include the second set.
                    for (int i = 0; i < s2raw.ns; i++)
                    {
                        for (int j = 0; j < s2raw.nw; j++)
                        {
                            if (min > s2raw.l_spect[i, j]) min = s2raw.l_spect[i, j];
                            if (max < s2raw.l_spect[i, j]) max = s2raw.l_spect[i, j];
                        }
                    }

                    model.Axes.ElementAt(1).Maximum = Math.Max(model.Axes.ElementAt(1).Maximum, max);
                    model.Axes.ElementAt(1).Minimum = Math.Min(model.Axes.ElementAt(1).Minimum, min);
                    model.Title = "Spectra from " + aktiveserie.Name + " and " + s2.Name;
                    // Series are removed from the end so each RemoveAt index stays valid as the
                    // list shrinks.
                    for (int i = model.Series.Count; i > 0; i--)
                    {
                        model.Series.RemoveAt(i - 1);
                    }

                    for (int i = 0; i < s1.ns; i++)
                    {

                        // Deleted samples are not drawn in the overlay. The x value of point j is
                        // sw + j * wi, as derived above.
                        if (s1.l_delete[i] == 0)
                        {
                            dPoints = new List<DataPoint>();
                            for (int j = 0; j < s1.nw; j++) dPoints.Add(new DataPoint(s1.sw + j * s1.wi, s1.l_spect[i, j]));
                            LineSeries ls1 = new LineSeries { LineStyle = LineStyle.Solid, Color = mySelectColor };
                            ls1.ItemsSource = dPoints;
                            ls1.Title = "Primary sample set: \nPos. " + (i + 1).ToString() + "\tSample: '" + s1.l_samplename[i] + "'";
                            // In OxyPlot's tracker arguments {0} is the series title, {2} the x
                            // value and {4} the y value.
                            ls1.TrackerFormatString = "{0}\nData point: {2:0.##} " + aktiveserie.xUnit + "\n" + aktiveserie.yUnit + ": {4:0.####}";
                            model.Series.Add(ls1);
                        }
                    }
                    for (int i = 0; i < s2raw.ns; i++)
                    {
                        if (s2raw.l_delete[i] == 0)
                        {
                            dPoints = new List<DataPoint>();
                            for (int j = 0; j < s2raw.nw; j++) dPoints.Add(new DataPoint(s2raw.sw + j * s2raw.wi, s2raw.l_spect[i, j]));
                            LineSeries ls1 = new LineSeries { LineStyle = LineStyle.Solid };
                            ls1.ItemsSource = dPoints;
                            ls1.Color = OxyColor.FromRgb(128, 186, 69);
                            ls1.Title = "Secondary sample set: \nPos. " + (i + 1).ToString() + "\tSample: '" + s2raw.l_samplename[i] + "'";
                            ls1.TrackerFormatString = "{0}\nData point: {2:0.##} " + s2.xUnit + "\n" + s2.yUnit + ": {4:0.####}";
                            model.Series.Add(ls1);
                        }
                    }
                    // With both sets drawn, the legend is hidden.
                    model.IsLegendVisible = false;
                }
                else//subtract
                {
                    // In subtract mode differing x units stop the method. Differing y units only
                    // show a message and continue, and in that case the point-count check below is
                    // skipped because it sits in the else branch.
                    if (s2.xUnit != aktiveserie.xUnit)
                    {
                        OnError("Different units on x axis: " + s2.xUnit + " and " + aktiveserie.xUnit + "\nCan't subtract.");
                        return;
                    }
                    if (s2.yUnit != aktiveserie.yUnit)
                    {

                        OnInformation("Different units on y axis: " + s2.yUnit + " and " + aktiveserie.yUnit + "\nCan't subtract meaningfully.");
                    }
                    else if (s1.nw != s2raw.nw)
                    {
                        // This compares the point counts nw of both sets, and the message reports
                        // tspc.nw and aktiveserie.Nw.
                        OnError("Different number of spectra in the two series: " + tspc.nw.ToString() + " and " + aktiveserie.Nw.ToString() + "\nCan't subtract meaningfully.");
                        return;
                    }



                    // The ±100000 sentinels are replaced by the first difference computed below.
                    max = -100000;
                    min = 100000;
                    // Rows and columns are paired by position: row i of s1 minus row i of s2raw
                    // for every i below s2raw.ns. The active set therefore needs at least as many
                    // samples and points as the second set, or the indexing throws into the catch.
                    for (int i = 0; i < s2raw.ns; i++)
                    {
                        for (int j = 0; j < s2raw.nw; j++)
                        {
                            if (min > s1.l_spect[i, j] - s2raw.l_spect[i, j]) min = s1.l_spect[i, j] - s2raw.l_spect[i, j];
                            if (max < s1.l_spect[i, j] - s2raw.l_spect[i, j]) max = s1.l_spect[i, j] - s2raw.l_spect[i, j];
                        }
                    }
                    // The y range is padded by 5% of the spread, but by at least 0.01. For min
                    // -0.2 and max 0.3 this gives 0.325 and -0.225; for a flat 0.1 it gives 0.11
                    // and 0.09.
                    model.Axes.ElementAt(1).Maximum = Math.Max(max + 0.05 * (max - min), 0.01 + max);
                    model.Axes.ElementAt(1).Minimum = Math.Min(min - 0.05 * (max - min), -0.01 + min);
                    model.Title = "Difference spectra from " + aktiveserie.Name + " and " + s2.Name;
                    for (int i = model.Series.Count; i > 0; i--)
                    {
                        model.Series.RemoveAt(i - 1);
                    }
                    // Every row is drawn here, including deleted ones. The x positions come from
                    // the second set's sw and wi, and the titles use the primary sample names.
                    for (int i = 0; i < s2raw.ns; i++)
                    {
                        dPoints = new List<DataPoint>();
                        for (int j = 0; j < s2raw.nw; j++) dPoints.Add(new DataPoint(s2raw.sw + j * s2raw.wi, s1.l_spect[i, j] - s2raw.l_spect[i, j]));
                        LineSeries ls1 = new LineSeries { LineStyle = LineStyle.Solid };
                        ls1.ItemsSource = dPoints;
                        ls1.Title = "Difference: \nPos. " + (i + 1).ToString() + "\tSample: '" + s1.l_samplename[i] + "'";
                        ls1.TrackerFormatString = "{0}\nData point: {2:0.##} " + aktiveserie.xUnit + "\n" + aktiveserie.yUnit + ": {4:0.####}";
                        model.Series.Add(ls1);
                    }

                    // The legend is switched on only for fewer than 21 curves. At 21 or more the
                    // flag is left as it was, so it stays hidden after an earlier overlay.
                    if (s2raw.ns < 21)
                    {
                        model.IsLegendVisible = true;
                    }
                }
                // The model is reassigned and invalidated with true so that the new ItemsSource
                // lists are read again.
                mySpectraData.Model = model;

                mySpectraData.Model.InvalidatePlot(true);
                mySpectraData.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                // The message and stack trace are written to the error log and then shown to the
                // user.
                string action = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(action);
                OnError(ex.Message + "\n\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Color plot by metadata
        /// </summary>
        private void OnColorGraphOption(object sender, EventArgs e)
        {
            // The Question dialog is reused: name, start, skip and ID fields are hidden and rows
            // r01 to r03 collapsed, so only the grouping list and the sp2 panel remain.
            Question w = new Question();
            if (!myNewBackBtn.IsEnabled) w.myName.Text = aktiveserie.Name ?? "";
            w.Title = "Select grouping";
            w.SkipLbL.Content = "Group:";
            w.SkipLbL.Visibility = Visibility.Hidden;
            w.mySkip.Visibility = Visibility.Hidden;
            w.myName.Visibility = Visibility.Hidden;
            w.myName.Focus();
            w.StartLbL.Content = "Description:";
            w.StartLbL.Visibility = Visibility.Hidden;
            w.myStart.Visibility = Visibility.Hidden;
            w.myID.Visibility = Visibility.Hidden;
            w.ListLbL.Visibility = Visibility.Visible;
            w.myListSC.Visibility = Visibility.Visible;
            w.r01.Height = new GridLength(0);
            w.r02.Height = new GridLength(0);
            w.r03.Height = new GridLength(0);
            w.ListLbL.Content = "Group by:";
            w.myList.Height = double.NaN;
            w.sp2.Visibility = Visibility.Visible;
            // Children are laid out as: index 0 a label, 1 to 6 the fixed options, 7 the
            // "Variables:" label, and 8 onwards one button per constituent. So i_ColorPlotOption 2
            // means sample name and 8 means the first constituent.
            w.myList.Children.Add(new System.Windows.Controls.Label() { Content = "Sample details:" });
            w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = "Position (default)", IsChecked = true, GroupName = "s" });
            w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = "Sample name *)", IsChecked = false, GroupName = "s" });
            w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = "Sample description *)", IsChecked = false, GroupName = "s" });
            w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = "Scan date", IsChecked = false, GroupName = "s" });
            w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = "Spectra source", IsChecked = false, GroupName = "s" });
            w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = "Product code", IsChecked = false, GroupName = "s" });
            w.myList.Children.Add(new System.Windows.Controls.Label() { Content = "Variables:" });

            // Categorical constituents get a "(categorical)" suffix in their label; all buttons
            // share group "s", so only one can be checked.
            for (int i = 0; i < aktiveserie.constituents.Count; i++)
            {
                if (aktiveserie.constituents.ElementAt(i).Categorical)
                    w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = aktiveserie.constituents.ElementAt(i).Name + " (categorical)", IsChecked = false, GroupName = "s" });
                else
                    w.myList.Children.Add(new System.Windows.Controls.RadioButton() { Content = aktiveserie.constituents.ElementAt(i).Name, IsChecked = false, GroupName = "s" });
            }
            // The stored option is a child index and is reset to 0 when it is past the end, e.g.
            // after switching to a series with fewer constituents. Zero leaves "Position" checked;
            // a positive index checks that button, which unchecks the rest of group "s".
            if (i_ColorPlotOption >= w.myList.Children.Count) i_ColorPlotOption = 0;
            if(i_ColorPlotOption>0)
            (w.myList.Children[i_ColorPlotOption] as System.Windows.Controls.RadioButton).IsChecked=true;
            // The group setting from the previous use is shown again and read back only when the
            // dialog is confirmed.
            w.nochar.Value = i_NoCharGroup;
            int i2 = -1;
            if (w.ShowDialog() == true)
            {
                // The index of the checked radio button is recorded; if none is checked, -1 is
                // stored. On cancel both stored settings stay unchanged.
                for (int i = 0; i < w.myList.Children.Count; i++)
                {
                    if (w.myList.Children[i] is System.Windows.Controls.RadioButton)
                        if ((w.myList.Children[i] as System.Windows.Controls.RadioButton).IsChecked.Value )
                        {
                            i2 = i;
                        }
                }
                i_ColorPlotOption = i2;
                i_NoCharGroup = (int)w.nochar.Value;
            }
            // OnColorGraph runs whether or not the dialog was confirmed, so the plot is redrawn
            // with the current settings either way.
            OnColorGraph();
        }
    }
}
