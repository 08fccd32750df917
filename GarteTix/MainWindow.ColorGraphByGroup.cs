/*
 * Recolours the active plot by sample group, using either a text key of each sample or one lab
 * constituent value. OnColorGraph first collects the distinct group keys from the non-deleted
 * samples of aktiveserie. It then rebuilds the series of mySpectraData.Model in one of two ways.
 * In the scatter view (xvsy or tsne) each point becomes its own series coloured by its group. In
 * the spectra view (stsp visible) each sample's spectrum is rerun through the spectral math list
 * and drawn as a coloured line. Both views then add empty titled series as legend entries, plus a
 * rainbow colour axis when the constituent is continuous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Legends;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// i_ColorPlotOption picks the grouping key. Values 0 and 1 mean no grouping. Values 2 to 6
        /// mean Name prefix, Id prefix, date, Sn or Code. A value v of 8 or more means lab
        /// constituent v - 8, so option 9 reads Lab[1]. Value 7 collects no keys at all. In the
        /// scatter view the method needs the redraw calls to leave a ScatterSeries with an
        /// IList&lt;ScatterPoint&gt; source at Series[0].
        /// </summary>
        private void OnColorGraph()
        {
            //Finding the min and max Y value for scaling
            double maxy = -10000, miny = 10000;



            //Assigning colors to be used for plotting
            HashSet<OxyColor> colors = new HashSet<OxyColor>();
            // The first of the four base colours depends on RedGreen: red when it is set, yellow
            // otherwise. All four colours are distinct, so colors holds exactly 4 entries until
            // the spectra branch adds more.
            if (RedGreen) colors.Add(OxyColor.FromRgb(255, 0, 0));
            else colors.Add(OxyColor.FromRgb(255, 255, 0));
            colors.Add(OxyColor.FromRgb(0, 255, 0));
            colors.Add(OxyColor.FromRgb(0, 0, 255));
            colors.Add(OxyColor.FromRgb(128, 128, 128));
            // This is a 100-step rainbow, indexed 0 to 99 by the value-to-colour formulas used for
            // continuous constituents.
            OxyPalette PaletteRainbow = OxyPalettes.Rainbow(100);

            // hash collects the distinct lab values and hashstring the distinct text keys. A
            // group's position in the set's enumeration decides its colour and marker, and the
            // order of legend entries.
            HashSet<double> hash = new HashSet<double>();
            HashSet<string> hashstring = new HashSet<string>();

            int morechar = 2;
            // The initial 2 is always overwritten here. The prefix length used for Name and Id
            // grouping comes from i_NoCharGroup.
            morechar = i_NoCharGroup;
            if (i_ColorPlotOption < 7)
            {
                // Only non-deleted samples contribute keys, so groups found only among deleted
                // samples get no colour or legend entry.
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (!aktiveserie.samples.ElementAt(i).Deleted)
                    {
                        if (i_ColorPlotOption == 2)
                        {
                            // With morechar 2, the name "AB123" groups under "AB". A name shorter
                            // than the prefix, such as "A", is used whole as its own key.
                            if (aktiveserie.samples.ElementAt(i).Name.Length >= morechar)
                                hashstring.Add(aktiveserie.samples.ElementAt(i).Name.Substring(0, morechar));
                            else hashstring.Add(aktiveserie.samples.ElementAt(i).Name);
                        }
                        else if (i_ColorPlotOption == 3)
                        {
                            if (aktiveserie.samples.ElementAt(i).Id.Length >= morechar)
                                hashstring.Add(aktiveserie.samples.ElementAt(i).Id.Substring(0, morechar));
                            else hashstring.Add(aktiveserie.samples.ElementAt(i).Id);
                        }
                        else if (i_ColorPlotOption == 4) hashstring.Add(String.Format("{0:yyyy-MM-dd}", aktiveserie.samples.ElementAt(i).Datetime));
                        else if (i_ColorPlotOption == 5) hashstring.Add(aktiveserie.samples.ElementAt(i).Sn);
                        else if (i_ColorPlotOption == 6) hashstring.Add(aktiveserie.samples.ElementAt(i).Code);
                    }
                }
            }
            else if (i_ColorPlotOption > 7)
            {
                for (int i = 0; i < aktiveserie.Ns; i++)
                {
                    if (!aktiveserie.samples.ElementAt(i).Deleted)
                    {
                        // Lab is indexed by option minus 8, so every sample's Lab must have at
                        // least that many entries or ElementAt throws.
                        if (miny > aktiveserie.samples.ElementAt(i).Lab.ElementAt(i_ColorPlotOption - 8))
                            miny = aktiveserie.samples.ElementAt(i).Lab.ElementAt(i_ColorPlotOption - 8);
                        if (maxy < aktiveserie.samples.ElementAt(i).Lab.ElementAt(i_ColorPlotOption - 8))
                            maxy = aktiveserie.samples.ElementAt(i).Lab.ElementAt(i_ColorPlotOption - 8);
                        hash.Add(aktiveserie.samples.ElementAt(i).Lab.ElementAt(i_ColorPlotOption - 8));
                    }
                }
            }

            // The scatter view is used when either x-vs-y or t-SNE display is active. The spectra
            // view below runs only when neither is active and stsp is visible.
            if (xvsy || tsne)
            {
                if (xvsy)
                {
                    // Both redraw calls run before the recolouring. The code below takes the
                    // scatter points from whatever series they leave at Series[0] of the model.
                    OnxxGraph(tspect, (int)myNUP1.Value.Value, (int)myNUP2.Value.Value);
                }
                if (tsne) PaintValOnCanvas(mySpectraData, tsne_output);
                PlotModel model;
                // Options 0 and 1 only hide the legend. The points keep the colours given by the
                // redraw calls above.
                if (i_ColorPlotOption < 2) mySpectraData.Model.IsLegendVisible = false;
                else
                {
                    model = mySpectraData.Model;
                    ScatterSeries scatterSeries = model.Series[0] as ScatterSeries;
                    // The point list is captured before the series are removed, so the same
                    // ScatterPoint objects can be reused one by one below.
                    IList<ScatterPoint> spts = scatterSeries.ItemsSource as IList<ScatterPoint>;
                    // The loop removes series from the end backwards, so no index shifts while the
                    // list shrinks.
                    for (int i = model.Series.Count; i > 0; i--)
                    {
                        model.Series.RemoveAt(i - 1);
                    }
                    // Categorical constituent in the scatter view: each point gets its own series
                    // coloured by its group, followed by one titled legend entry per group.
                    if (i_ColorPlotOption > 7 && aktiveserie.constituents.ElementAt(i_ColorPlotOption - 8).Categorical)
                    {
                        // The point index li is used as the sample index, as in the continuous
                        // branch below.
                        for (int li = 0; li < spts.Count; li++)
                        {
                            sPoints = new List<ScatterPoint>();
                            sPoints.Add(spts[li]);
                            ScatterSeries newss = new ScatterSeries();
                            newss.ItemsSource = sPoints;
                            newss.MarkerType = MarkerType.Diamond;
                            newss.MarkerSize = (double)ppsize;
                            // Up to 16 groups (4 colours times 4 marker shapes) are distinguished.
                            // For example, group 6 gets colors[2] (6 % 4) and a circle (6 / 4 =
                            // 1). A sample whose value lies past the 16th group keeps the default
                            // fill and a diamond.
                            for (int i = 0; i < Math.Min(4 * colors.Count, hash.Count); i++)
                            {
                                if (aktiveserie.samples.ElementAt(li).Lab.ElementAt(i_ColorPlotOption - 8) == hash.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                            }
                            model.Series.Add(newss);
                        }
                        // These are legend-only entries. Each LineSeries has an empty point list
                        // and no line, so only its marker and title appear in the legend, matching
                        // the colour and shape used for that group above.
                        for (int li = 0; li < Math.Min(4 * colors.Count, hash.Count); li++)
                        {
                            dPoints = new List<DataPoint>();
                            LineSeries lineSeries = new LineSeries();
                            lineSeries.ItemsSource = dPoints;
                            lineSeries.LineStyle = LineStyle.None;
                            lineSeries.StrokeThickness = 0;
                            if (li / 4 == 0) lineSeries.MarkerType = MarkerType.Diamond;
                            else if (li / 4 == 1) lineSeries.MarkerType = MarkerType.Circle;
                            else if (li / 4 == 2) lineSeries.MarkerType = MarkerType.Triangle;
                            else if (li / 4 == 3) lineSeries.MarkerType = MarkerType.Cross;
                            lineSeries.MarkerSize = (double)ppsize;
                            lineSeries.MarkerFill = colors.ElementAt(li % 4);
                            // Appending "" turns the numeric lab value into its default string
                            // form for the legend title.
                            lineSeries.Title = hash.ElementAt(li) + "";
                            model.Series.Add(lineSeries);
                        }
                    }
                    else if (i_ColorPlotOption > 7)
                    {
                        for (int li = 0; li < spts.Count; li++)
                        {
                            sPoints = new List<ScatterPoint>();
                            sPoints.Add(spts[li]);
                            ScatterSeries newss = new ScatterSeries();
                            newss.ItemsSource = sPoints;
                            newss.MarkerType = MarkerType.Diamond;
                            newss.MarkerSize = (double)ppsize;
                            // Maps a lab value onto the 100-colour rainbow. Example with miny 2,
                            // maxy 12: value 7 gives 50 - 1 = 49; miny gives |0 - 1| = 1; maxy
                            // gives 99. Index 0 is never reached, and if all values are equal the
                            // range is taken as 1, so every point gets index 1. The point index li is used
                            // as a sample index, so this assumes the score points are in sample
                            // order with no deleted samples skipped.
                            newss.MarkerFill = PaletteRainbow.Colors[(int)Math.Abs((aktiveserie.samples[li].Lab[i_ColorPlotOption - 8] - miny) * 100 / (maxy > miny ? maxy - miny : 1) - 1)];

                            model.Series.Add(newss);
                        }
                    }
                    else
                    {
                        // This is the text-key branch (options 2 to 6). Options 0, 1 and 7 never
                        // reach here because option below 2 is handled above, and 7 collects no
                        // keys, so no point matches.
                        for (int li = 0; li < spts.Count; li++)
                        {
                            sPoints = new List<ScatterPoint>();
                            sPoints.Add(spts[li]);
                            ScatterSeries newss = new ScatterSeries();
                            newss.ItemsSource = sPoints;
                            newss.MarkerType = MarkerType.Diamond;
                            newss.MarkerSize = (double)ppsize;
                            // The cap is again 16 groups, coloured by i % 4 and shaped by i / 4 as
                            // in the categorical branch.
                            for (int i = 0; i < Math.Min(4 * colors.Count, hashstring.Count); i++)
                            {
                                // The prefix test handles names at least morechar long. The next
                                // test matches a shorter name against its whole-name key,
                                // mirroring how the keys were built.
                                if (i_ColorPlotOption == 2 && aktiveserie.samples.ElementAt(li).Name.Length >= morechar && aktiveserie.samples.ElementAt(li).Name.Substring(0, morechar) == hashstring.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                                else if (i_ColorPlotOption == 2 && aktiveserie.samples.ElementAt(li).Name == hashstring.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                                else if (i_ColorPlotOption == 3 && aktiveserie.samples.ElementAt(li).Id.Length >= morechar && aktiveserie.samples.ElementAt(li).Id.Substring(0, morechar) == hashstring.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                                else if (i_ColorPlotOption == 3 && aktiveserie.samples.ElementAt(li).Id == hashstring.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                                else if (i_ColorPlotOption == 4 && String.Format("{0:yyyy-MM-dd}", aktiveserie.samples.ElementAt(li).Datetime) == hashstring.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                                else if (i_ColorPlotOption == 5 && aktiveserie.samples.ElementAt(li).Sn == hashstring.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                                else if (i_ColorPlotOption == 6 && aktiveserie.samples.ElementAt(li).Code == hashstring.ElementAt(i))
                                {
                                    newss.MarkerFill = colors.ElementAt(i % 4);
                                    if (i / 4 == 0) newss.MarkerType = MarkerType.Diamond;
                                    else if (i / 4 == 1) newss.MarkerType = MarkerType.Circle;
                                    else if (i / 4 == 2) newss.MarkerType = MarkerType.Triangle;
                                    else if (i / 4 == 3) newss.MarkerType = MarkerType.Cross;
                                }
                            }
                            // OxyPlot fills {2} with the point's x value and {4} with its y value.
                            // Position and sample name are fixed into the string per series, since
                            // each series holds a single point.
                            newss.TrackerFormatString = "Pos. " + (li + 1).ToString() + "\tSample: '" + aktiveserie.samples.ElementAt(li).Name + "'" +
                                "\nData point: {2:0.##} " + aktiveserie.xUnit + "\n" + aktiveserie.yUnit + ": {4:0.####}";

                            model.Series.Add(newss);
                        }
                    }
                    // The legend entries for text groups are built here. For constituent options
                    // hashstring is empty, so this loop adds nothing.
                    for (int i = 0; i < Math.Min(4 * colors.Count, hashstring.Count); i++)
                    {
                        dPoints = new List<DataPoint>();
                        LineSeries lineSeries = new LineSeries();
                        lineSeries.ItemsSource = dPoints;
                        lineSeries.LineStyle = LineStyle.None;
                        lineSeries.StrokeThickness = 0;
                        if (i / 4 == 0) lineSeries.MarkerType = MarkerType.Diamond;
                        else if (i / 4 == 1) lineSeries.MarkerType = MarkerType.Circle;
                        else if (i / 4 == 2) lineSeries.MarkerType = MarkerType.Triangle;
                        else if (i / 4 == 3) lineSeries.MarkerType = MarkerType.Cross;
                        lineSeries.MarkerSize = (double)ppsize;
                        lineSeries.MarkerFill = colors.ElementAt(i % 4);
                        lineSeries.Title = hashstring.ElementAt(i);
                        model.Series.Add(lineSeries);
                    }
                    Legend legend = new Legend();
                    legend.LegendPosition = LegendPosition.RightBottom;
                    legend.LegendPlacement = LegendPlacement.Outside;
                    // The legend title follows the grouping option. For a constituent it is the
                    // constituent's name.
                    if (i_ColorPlotOption == 2) legend.LegendTitle = "Sample name";
                    else if (i_ColorPlotOption == 3) legend.LegendTitle = "Sample description";
                    else if (i_ColorPlotOption == 4) legend.LegendTitle = "Date";
                    else if (i_ColorPlotOption == 5) legend.LegendTitle = "Sn";
                    else if (i_ColorPlotOption == 6) legend.LegendTitle = "Code";
                    else if (i_ColorPlotOption > 7)
                    {
                        legend.LegendTitle = aktiveserie.constituents.ElementAt(i_ColorPlotOption - 8).Name;
                        // A continuous constituent gets a rainbow colour axis spanning the
                        // collected miny to maxy. This matches the palette used for the marker
                        // fills.
                        if (i_ColorPlotOption > 7 && !(aktiveserie.constituents.ElementAt(i_ColorPlotOption - 8).Categorical))
                        {
                            model.IsLegendVisible = false;
                            model.Axes.Add(new LinearColorAxis
                            {
                                Palette = OxyPalettes.Rainbow(100),
                                AbsoluteMaximum = maxy,
                                AbsoluteMinimum = miny,
                                StringFormat = "0.00",
                                LowColor = OxyColors.White,
                                Position = AxisPosition.Right
                            });
                        }
                    }
                    model.Legends.Add(legend);
                    model.IsLegendVisible = true;
                    // Only the first two axes are meant to remain at this point. Whatever sits at
                    // index 2 is removed.
                    if (model.Axes.Count > 2)
                        model.Axes.RemoveAt(2);
                    // The model is assigned back and both the model and the view are invalidated,
                    // so the control redraws with the new series.
                    mySpectraData.Model = model;
                    mySpectraData.Model.InvalidatePlot(true);
                    mySpectraData.InvalidatePlot(true);
                }
            }
            else if ((stsp.Visibility == Visibility.Visible))
            {
                // Six more colours are added for the spectra view. This gives 10 distinct colours,
                // and line groups are told apart by colour alone.
                colors.Add(OxyColor.FromRgb(255, 120, 0));
                colors.Add(OxyColor.FromRgb(0, 120, 120));
                colors.Add(OxyColor.FromRgb(120, 0, 255));
                colors.Add(OxyColor.FromRgb(255, 0, 120));
                colors.Add(OxyColor.FromRgb(120, 120, 0));
                colors.Add(OxyColor.FromRgb(0, 120, 255));
                try
                {
                    // A fresh Spectra object holds a copy of every sample's spectrum, so the math
                    // treatments below never alter aktiveserie itself.
                    Spectra spectra = new Spectra(aktiveserie.Ns, aktiveserie.Nw);
                    // The spacing between wavelength points is derived from the ends. For example,
                    // Sw 400, Ew 2500 and Nw 1051 give wi = 2100 / 1050 = 2. Nw of 1 would divide
                    // by zero.
                    spectra.wi = (aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1);
                    spectra.nw1 = aktiveserie.Dc;
                    int sel = 0;
                    for (int i = 0; i < aktiveserie.Ns; i++)
                    {
                        // This counts selected samples, whether deleted or not. It decides only
                        // whether a selection filter applies.
                        if (aktiveserie.samples[i].Selected) sel++;
                    }
                    for (int i = 0; i < aktiveserie.Ns; i++)
                    {
                        for (int j = 0; j < aktiveserie.Nw; j++)
                        {
                            spectra.l_spect[i, j] = aktiveserie.samples.ElementAt(i).Spect[j];
                        }
                        // When any sample is selected, only selected non-deleted samples are drawn
                        // (l_delete 0). Otherwise every non-deleted sample is drawn. Deleted
                        // samples are always flagged 1.
                        if (sel > 0)
                        {
                            if (aktiveserie.samples[i].Deleted) spectra.l_delete[i] = 1;
                            else if (aktiveserie.samples[i].Selected) spectra.l_delete[i] = 0;
                            else spectra.l_delete[i] = 1;
                        }
                        else
                        {
                            if (aktiveserie.samples[i].Deleted) spectra.l_delete[i] = 1;
                            else spectra.l_delete[i] = 0;
                        }
                        spectra.l_samplename[i] = aktiveserie.samples.ElementAt(i).Name;
                    }

                    spectra.sw = aktiveserie.Sw;
                    spectra.ew = aktiveserie.Ew;
                    // Both offsets are zeroed before the treatments run.
                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    SpectralMath sm;
                    string[] aStrings; int[] ints;
                    // The treatments run in list order. After each MathTreatment call the result
                    // is read back from tspect into spectra.l_spect, so the next treatment works
                    // on the previous one's output.
                    for (int j = 0; j < mySMList.Items.Count; j++)
                    {
                        sm = mySMList.Items[j] as SpectralMath;
                        // Data is a comma list: the first field is the treatment code and the rest
                        // are its integer parameters. For example, "3,5,2" gives code 3 and
                        // parameters [5, 2]. A field that is not a whole number within the short
                        // range throws, and the catch below reports it.
                        aStrings = sm.Data.Split(',');
                        ints = new int[aStrings.Length - 1];
                        for (int i = 0; i < aStrings.Length - 1; i++)
                        {
                            ints[i] = short.Parse(aStrings[i + 1]);
                        }

                        // The first treatment is called with the first flag true and each later
                        // one with false.
                        if (j == 0)
                            MathTreatment(short.Parse(aStrings[0]), ints, true, false, false, spectra, "");
                        else MathTreatment(short.Parse(aStrings[0]), ints, false, false, false, spectra, "");
                        for (int i = 0; i < spectra.ns; i++)
                        {
                            for (int k = 0; k < spectra.nw; k++)
                            {
                                spectra.l_spect[i, k] = tspect[i, k];
                            }
                        }
                    }
                    PlotModel model = mySpectraData.Model;
                    // Axes beyond the first two are removed before a new colour axis may be added
                    // below, so repeated recolouring never stacks colour axes.
                    for (int j = model.Axes.Count; j > 2; j--) model.Axes.RemoveAt(j - 1);
                    // The y range scan starts from the current axis 1 limits, so the range can
                    // only widen. For example, an axis of 0 to 1 with treated spectra spanning 0.2
                    // to 1.4 becomes 0 to 1.4.
                    double maxx = model.Axes.ElementAt(1).Maximum;
                    double minx = model.Axes.ElementAt(1).Minimum;

                    model.Title = "";
                    // The scan covers every sample, including those flagged in l_delete, so hidden
                    // spectra still widen the y range.
                    for (int i = 0; i < spectra.ns; i++)
                    {
                        for (int j = 0; j < spectra.nw; j++)
                        {
                            if (minx > spectra.l_spect[i, j]) minx = spectra.l_spect[i, j];
                            if (maxx < spectra.l_spect[i, j]) maxx = spectra.l_spect[i, j];
                        }
                    }
                    model.Axes.ElementAt(1).Maximum = Math.Max(model.Axes.ElementAt(1).Maximum, maxx);
                    model.Axes.ElementAt(1).Minimum = Math.Min(model.Axes.ElementAt(1).Minimum, minx);
                    // Axis 0 is widened to take in the full wavelength range sw to ew, again never
                    // narrowing it.
                    model.Axes.ElementAt(0).Maximum = Math.Max(model.Axes.ElementAt(0).Maximum, spectra.ew);
                    model.Axes.ElementAt(0).Minimum = Math.Min(model.Axes.ElementAt(0).Minimum, spectra.sw);
                    // All old series are removed before the new lines are added.
                    for (int i = model.Series.Count; i > 0; i--)
                    {
                        model.Series.RemoveAt(i - 1);
                    }


                    //line series
                    for (int y = 0; y < spectra.ns; y++)
                    {
                        // Only samples with l_delete 0 get a line, so deleted or unselected
                        // samples are left out.
                        if (spectra.l_delete[y] == 0)
                        {
                            dPoints = new List<DataPoint>();
                            for (int x = 0; x < spectra.nw; x++)
                            {
                                // An Undefined point is inserted before index nw1, which breaks
                                // the line there. With nw1 500, points 0 to 499 and 500 onward
                                // draw as two pieces. nw1 0 gives no break because of the x > 0
                                // test.
                                if (x > 0 && x == spectra.nw1) dPoints.Add(DataPoint.Undefined);
                                dPoints.Add(new DataPoint(spectra.sw + x * spectra.wi, spectra.l_spect[y, x]));
                            }
                            LineSeries lineSeries = new LineSeries();
                            lineSeries.LineStyle = LineStyle.Solid;
                            // Up to 10 text groups are coloured here, one colour each with no
                            // marker shapes. A sample in a later group, or in none, keeps the
                            // series' default colour.
                            for (int i = 0; i < Math.Min(colors.Count, hashstring.Count); i++)
                            {
                                if (i_ColorPlotOption == 2 && aktiveserie.samples.ElementAt(y).Name.Length >= morechar && aktiveserie.samples.ElementAt(y).Name.Substring(0, morechar) == hashstring.ElementAt(i))
                                    lineSeries.Color = colors.ElementAt(i);
                                else if (i_ColorPlotOption == 2 && aktiveserie.samples.ElementAt(y).Name == hashstring.ElementAt(i))
                                    lineSeries.Color = colors.ElementAt(i);
                                else if (i_ColorPlotOption == 3 && aktiveserie.samples.ElementAt(y).Id.Length >= morechar && aktiveserie.samples.ElementAt(y).Id.Substring(0, morechar) == hashstring.ElementAt(i))
                                    lineSeries.Color = colors.ElementAt(i);
                                else if (i_ColorPlotOption == 3 && aktiveserie.samples.ElementAt(y).Id == hashstring.ElementAt(i))
                                    lineSeries.Color = colors.ElementAt(i);
                                else if (i_ColorPlotOption == 4 && String.Format("{0:yyyy-MM-dd}", aktiveserie.samples.ElementAt(y).Datetime) == hashstring.ElementAt(i))
                                    lineSeries.Color = colors.ElementAt(i);
                                else if (i_ColorPlotOption == 5 && aktiveserie.samples.ElementAt(y).Sn == hashstring.ElementAt(i))
                                    lineSeries.Color = colors.ElementAt(i);
                                else if (i_ColorPlotOption == 6 && aktiveserie.samples.ElementAt(y).Code == hashstring.ElementAt(i))
                                    lineSeries.Color = colors.ElementAt(i);
                            }
                            if (i_ColorPlotOption > 7)
                            {
                                if (aktiveserie.constituents.ElementAt(i_ColorPlotOption - 8).Categorical)
                                {
                                    // Categorical constituents get one of up to 10 colours by the
                                    // position of the sample's value in hash.
                                    for (int i = 0; i < Math.Min(colors.Count, hash.Count); i++)
                                    {
                                        if (aktiveserie.samples.ElementAt(y).Lab.ElementAt(i_ColorPlotOption - 8) == hash.ElementAt(i))
                                            lineSeries.Color = colors.ElementAt(i);
                                    }
                                }
                                else
                                {
                                    // The rainbow mapping is the same as in the scatter view, but
                                    // here it is indexed by the sample y that the line belongs to.
                                    lineSeries.Color = PaletteRainbow.Colors[(int)Math.Abs((aktiveserie.samples.ElementAt(y).Lab.ElementAt(i_ColorPlotOption - 8) - miny) * 100 / (maxy > miny ? maxy - miny : 1) - 1)];
                                }
                            }
                            lineSeries.ItemsSource = dPoints;
                            lineSeries.StrokeThickness = (double)stsize;
                            // As in the scatter view, {2} and {4} are the hovered x and y values,
                            // and the sample position and name are fixed in the string.
                            lineSeries.TrackerFormatString = "Pos. " + (y + 1).ToString() + "\tSample: '" + aktiveserie.samples.ElementAt(y).Name + "'" +
                                "\nData point: {2:0.##} " + aktiveserie.xUnit + "\n" + aktiveserie.yUnit + ": {4:0.####}";
                            model.Series.Add(lineSeries);
                        }
                    }

                    // These are legend-only series holding one point, placed one wavelength step
                    // below sw. A single point draws no segment, so each adds just a coloured
                    // title to the legend.
                    for (int i = 0; i < Math.Min(colors.Count, hashstring.Count); i++)
                    {
                        dPoints = new List<DataPoint>();
                        dPoints.Add(new DataPoint(spectra.sw - spectra.wi, 0));
                        LineSeries lineSeries = new LineSeries();
                        lineSeries.LineStyle = LineStyle.Solid;
                        lineSeries.ItemsSource = dPoints;
                        lineSeries.StrokeThickness = (double)stsize;
                        lineSeries.Title = hashstring.ElementAt(i);
                        lineSeries.Color = colors.ElementAt(i);
                        model.Series.Add(lineSeries);
                    }
                    // Categorical constituents get legend entries for up to 10 values, titled with
                    // each value's default string form.
                    if (i_ColorPlotOption > 7 && aktiveserie.constituents.ElementAt(i_ColorPlotOption - 8).Categorical)
                    {
                        for (int i = 0; i < Math.Min(colors.Count, hash.Count); i++)
                        {
                            dPoints = new List<DataPoint>();
                            dPoints.Add(new DataPoint(spectra.sw - spectra.wi, 0));
                            LineSeries lineSeries = new LineSeries();
                            lineSeries.LineStyle = LineStyle.Solid;
                            lineSeries.ItemsSource = dPoints;
                            lineSeries.StrokeThickness = (double)stsize;
                            lineSeries.Title = hash.ElementAt(i) + "";
                            lineSeries.Color = colors.ElementAt(i);
                            model.Series.Add(lineSeries);
                        }
                    }
                    Legend legend = new Legend();
                    legend.LegendPosition = LegendPosition.RightBottom;
                    legend.LegendPlacement = LegendPlacement.Outside;
                    if (i_ColorPlotOption == 2) legend.LegendTitle = "Sample name";
                    else if (i_ColorPlotOption == 3) legend.LegendTitle = "Sample description";
                    else if (i_ColorPlotOption == 4) legend.LegendTitle = "Date";
                    else if (i_ColorPlotOption == 5) legend.LegendTitle = "Sn";
                    else if (i_ColorPlotOption == 6) legend.LegendTitle = "Code";
                    else if (i_ColorPlotOption > 7)
                    {
                        legend.LegendTitle = aktiveserie.constituents.ElementAt(i_ColorPlotOption - 8).Name;
                        // A continuous constituent gets a rainbow colour axis from miny to maxy.
                        // It is added after the extra axes were trimmed above.
                        if (i_ColorPlotOption > 7 && !(aktiveserie.constituents.ElementAt(i_ColorPlotOption - 8).Categorical))
                        {
                            model.IsLegendVisible = false;
                            model.Axes.Add(new LinearColorAxis
                            {
                                Palette = OxyPalettes.Rainbow(100),
                                AbsoluteMaximum = maxy,
                                AbsoluteMinimum = miny,
                                StringFormat = "0.00",
                                LowColor = OxyColors.White,
                                Position = AxisPosition.Right
                            });
                        }
                    }
                    model.Legends.Add(legend);
                    // The legend shows for every grouping option above 1 and is hidden for 0 and
                    // 1.
                    if (i_ColorPlotOption > 1) model.IsLegendVisible = true;
                    else model.IsLegendVisible = false;
                    mySpectraData.Model = model;
                    mySpectraData.Model.InvalidatePlot(true);
                    mySpectraData.InvalidatePlot(true);
                }
                catch (Exception e)
                {
                    // Any failure in the spectra view, such as a bad treatment string or a Lab
                    // index out of range, is written to the error log with its stack trace and
                    // shown through OnError. The plot is left as it was at the point of failure.
                    String a = e.Message + "\n\n" + e.StackTrace.ToString();
                    WriteErrorLog(a);
                    OnError(e.Message + "\n\n" + e.StackTrace);
                }
            }
        }
    }
}
