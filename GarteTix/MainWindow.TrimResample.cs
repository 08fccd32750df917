/*
 * Lets the user pick a new start, end and point count for the spectra in `source`, optionally
 * converting the x unit between wavenumbers (cm-1), nm and µm. It then resamples each spectrum
 * onto that grid. OnTrimUpdate draws the original spectra with shaded bands outside the chosen
 * range and flags extrapolation. OnTrimPreview builds the new x/y data, padding past the source
 * ends with zeros, edge constants or a linear trend. It then passes each spectrum to
 * OutModel.SpLine. A preview run paints at most 20 results, while OnTrimFinish runs it over every
 * sample and writes the grid and values into `newserie` or `newtmodel` before restoring the view
 * recorded in myTrimBackBtn's caption.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Image = System.Windows.Controls.Image;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using Accord.Math;
using System.Diagnostics;
using Accord.MachineLearning;
using Accord.Statistics.Models.Regression.Linear;

using HelixToolkit.Wpf;
using System.Windows.Media.Animation;
using MigraDocCore.DocumentObjectModel;

using MigraDocCore.Rendering;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Media.TextFormatting;
using Accord;
using RDotNet;
using System.Windows.Documents.DocumentStructures;

namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region Trim

        /// <summary>
        /// Re-reads the range fields and redraws the trim view. Returns -1 after logging and
        /// reporting when start, end or count can't be parsed, otherwise 0.
        /// </summary>
        int OnTrimUpdate()
        {
            double Sw = 0.0;
            double Ew = 0.0;
            int Nw = 0;
            int Dc = 0;

            try
            {
                Sw = Double.Parse(TrimSw.Text);
                Ew = Double.Parse(TrimEw.Text);
                // Parsed as Int16, so a count above 32767 throws and lands in the outer catch.
                Nw = Int16.Parse(TrimNw.Text);
                try
                {
                    // Index of the TrimDc value on the new grid, e.g. Sw=400, Ew=2500, Nw=1051
                    // gives a step of 2, so TrimDc=1000 yields (1000-400)/2 = 300. A failure here
                    // is only logged; Dc stays 0 and the redraw continues.
                    Dc = (int)((Double.Parse(TrimDc.Text) - Sw) / ((Ew - Sw) / (Nw - 1)));
                }
                catch (Exception ex)
                {
                    string message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                    WriteErrorLog(message);
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(message);
                OnError(ex.Message + "\n\n" + ex.StackTrace);
                return -1;
            }


            // Paints up to 20 source spectra in their own x range. The y limits are read before
            // the x axis is widened to include Sw and Ew, so the shaded bands below span the full
            // plot height.
            PaintOnCanvas(myTrimPlot, spc.l_spect, Math.Min(spc.ns, 20), spc.nw, spc.sw, spc.ew);
            var model = myTrimPlot.Model;
            double Ymax = model.Axes.ElementAt(1).Maximum;
            double Ymin = model.Axes.ElementAt(1).Minimum;
            model.Axes.ElementAt(0).Maximum = Math.Max(model.Axes.ElementAt(0).Maximum, Ew);
            model.Axes.ElementAt(0).Minimum = Math.Min(model.Axes.ElementAt(0).Minimum, Sw);
            // Clears any extrapolation warning from an earlier call before the choice below sets
            // it again.
            model.Title = "Original spectra (max. 20 spectra)";
            TrimExLbl.Visibility = Visibility.Hidden;
            TrimText.Text = "";
            TrimText.Background = Brushes.White;
            myTrimFinishBtn.IsEnabled = true;
            myTrimPreviewBtn.Visibility = Visibility.Hidden;

            // Every unit conversion goes straight to the preview, because the extrapolation test
            // further down compares bounds in source units. A cm-1 source with the " nm" label is
            // treated like the nm conversion.
            if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (nm)")
            {
                OnTrimPreview(false);
            }
            else if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (µm)")
            {
                OnTrimPreview(false);
            }
            else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavenumbers")
            {
                OnTrimPreview(false);
            }
            else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavenumbers")
            {
                OnTrimPreview(false);
            }
            else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavelengths (µm)")
            {
                OnTrimPreview(false);
            }
            else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavelengths (nm)")
            {
                OnTrimPreview(false);
            }
            else if (source.xUnit == "cm-1" && TrimSwLbl2.Content.ToString() == " nm")
            {
                OnTrimPreview(false);
            }
            else if ((source.Ew > source.Sw && (Ew - source.Ew > 0.01 || source.Sw - Sw > 0.01)) ||
                     (source.Sw > source.Ew && (source.Ew - Ew > 0.01 || Sw - source.Sw > 0.01)))
            {
                TrimExLbl.Visibility = Visibility.Visible;
                TrimText.Text = "Extrapolation!";
                if (RedGreen)
                    TrimText.Background = Brushes.Red;
                else
                    TrimText.Background = Brushes.Orange;
                // Finishing is blocked and all fill options are cleared, so the user must pick how
                // to pad. TrimRBChecked re-enables the button once a choice triggers a preview.
                myTrimFinishBtn.IsEnabled = false;
                TrimZeros.IsChecked = false;
                TrimConstants.IsChecked = false;
                TrimTrend.IsChecked = false;
            }
            else
                OnTrimPreview(false);

            // The dPoints field is replaced by a fresh list for each band, so the two area series
            // never share points.
            dPoints = new List<DataPoint>();
            var area1 = new OxyPlot.Series.AreaSeries
            { 
                LineStyle = LineStyle.LongDash,
                StrokeThickness = 3, 
                Color = OxyColor.FromRgb(128, 186, 69), 
                Fill = OxyColor.FromArgb(50, 128, 186, 69)
            };

            // The first band shades the region excluded by the start bound.
            if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (nm)" || 
                (source.xUnit == "cm-1" && TrimSwLbl2.Content.ToString() == " nm"))
            {
                double Swf = Sw;
                // The entered bound is in nm while the plot is in cm-1. The reciprocal 10^7/x maps
                // one to the other in either direction, e.g. 1000 nm gives 10000 cm-1. Because it
                // reverses order, the start bound becomes the upper limit and is shaded up to the
                // axis maximum.
                Swf = 10000000 / Sw;
                dPoints.Add(new DataPoint(Swf, Ymin));
                dPoints.Add(new DataPoint(Swf, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Maximum, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Maximum, Ymin));
                area1.TrackerFormatString = "Upper limit: " + Swf.ToString();
            }
            else
            {
                // Without conversion, the band runs from the axis minimum up to Sw.
                dPoints.Add(new DataPoint(Sw, Ymin));
                dPoints.Add(new DataPoint(Sw, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Minimum, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Minimum, Ymin));
                area1.TrackerFormatString = "Lower limit: " + Sw.ToString();
            }

            area1.ItemsSource = dPoints;
            model.Series.Add(area1);
            

            // The second band mirrors the first for the end bound.
            dPoints = new List<DataPoint>();
            var area2 = new OxyPlot.Series.AreaSeries
                        { 
                            LineStyle = LineStyle.LongDash,
                            StrokeThickness = 3,
                            Color = OxyColor.FromRgb(128, 186, 69), 
                            Fill = OxyColor.FromArgb(50, 128, 186, 69)
                       };

            if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (nm)" || 
                (source.xUnit == "cm-1" && TrimSwLbl2.Content.ToString() == " nm"))
            {
                double Ewf = Ew;
                // Same reciprocal mapping, so the end bound becomes the lower limit and is shaded
                // down to the axis minimum.
                Ewf = 10000000 / Ew;
                dPoints.Add(new DataPoint(Ewf, Ymin));
                dPoints.Add(new DataPoint(Ewf, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Minimum, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Minimum, Ymin));
                area2.TrackerFormatString = "Lower limit: " + Ewf.ToString();
            }
            else
            {
                dPoints.Add(new DataPoint(Ew, Ymin));
                dPoints.Add(new DataPoint(Ew, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Maximum, Ymax));
                dPoints.Add(new DataPoint(model.Axes.ElementAt(0).Maximum, Ymin));
                area2.TrackerFormatString = "Upper limit: " + Ew.ToString();
            }

            area2.ItemsSource = dPoints;
            model.Series.Add(area2);

            // Both the model and the view are invalidated so the newly added bands are drawn.
            myTrimPlot.Model = model;
            myTrimPlot.Model.InvalidatePlot(true);
            myTrimPlot.InvalidatePlot(true);

            // Shows the new step, e.g. (2500-400)/(1051-1) = 2.
            TrimWi.Text = ((Ew - Sw) / (Nw - 1)).ToString();

            return 0;
        }

        /// <summary>
        /// Fired by the padding choice. It runs a preview with the chosen fill and re-enables
        /// finishing, which OnTrimUpdate disables on extrapolation.
        /// </summary>
        private void TrimRBChecked(object sender, RoutedEventArgs e)
        {
           
            var rb = sender as RadioButton;
                OnTrimPreview(false);
            myTrimFinishBtn.IsEnabled = true;
        }
        /// <summary>
        /// With a preview plot present, it commits the trim to a copy and returns to the
        /// originating view. Otherwise it only hides the trim sidebar.
        /// </summary>
        private void OnTrimFinish(object sender, RoutedEventArgs e)
        {
            if(myTrimedPlot != null) //generate output
            {
                // When no model is being trimmed, the result goes into a deep copy of source, so
                // OnTrimPreview(true) writes there and leaves source unchanged.
                if (newtmodel == null)
                {
                    newserie = new Serie();
                    newserie = Accord.IO.Serializer.DeepClone<Serie>(source);
                }

                // Full run over all samples. On -1 the trim view stays open so the user can
                // correct the fields.
                int rs = OnTrimPreview(true);
                if (rs < 0)
                    return;

                ClearScreen();
                // The back button's caption records whether trimming started from the sample tabs
                // ("Back") or from the project data view.
                if(myTrimBackBtn.Content.ToString() == "Back")
                {
                    myTC_SamplesLeft.Visibility = Visibility.Visible;
                    TabControl_Samples.Visibility = Visibility.Visible;
                }
                else
                {
                    myProjectData.Visibility = Visibility.Visible;
                    myProjectDataLeft.Visibility = Visibility.Visible;
                }
            }
            else // Close Trim Sidebar
            {
                myTrimLeft.Visibility = Visibility.Hidden;
                myTrimGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Preview button handler: runs the resampling on at most 20 spectra without saving
        /// anything.
        /// </summary>
        private void OnTrimPreview(object sender, RoutedEventArgs e)
        {
            OnTrimPreview(false);
        }

        /// <summary>
        /// Resamples the spectra onto the grid from the text fields. With flag false it paints a
        /// preview; with flag true it processes every sample and stores the result in newserie
        /// and/or newtmodel. Returns -1 when the fields can't be parsed, otherwise 0.
        /// </summary>
        int OnTrimPreview(bool flag)
        {
            // Sized for the source grid and refilled for each sample. The extension branches may
            // replace them with longer arrays.
            float[] oldX = new float[source.Nw];
            float[] oldY = new float[source.Nw];

            int sdw = 0;
            float sdsw= 0.0f;
            float sdew = 0.0f;
            int sddc = 0;

            try
            {
                sdw = Int16.Parse(TrimNw.Text);
                sdsw = float.Parse(TrimSw.Text);
                sdew = float.Parse(TrimEw.Text);
                try
                {
                    // Same index as Dc in OnTrimUpdate, with any value below 1 set to 0. A parse
                    // failure is swallowed and leaves 0.
                    sddc = (int)((float.Parse(TrimDc.Text) - sdsw) / ((sdew - sdsw) / (sdw - 1)));
                    if (sddc < 1)
                        sddc = 0;
                }
                catch (Exception ex)
                {
                    string message = ex.Message;
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message+"\n\n"+ex.StackTrace.ToString();
                WriteErrorLog(message);
                OnError(ex.Message+"\n\n"+ex.StackTrace);
                return -1;
            }

            // The preview is capped at 20 spectra; the final run needs every sample.
            int MaxSN = Math.Min(20, source.Ns);
            if (flag)
                MaxSN = source.Ns;

            // Puts the requested range in ascending order, matching the ascending x data fed to
            // SpLine below.
            if (sdsw > sdew)
            {
                float temp = sdsw;
                sdsw = sdew;
                sdew = temp;
            }

            // One row of sdw resampled values per processed sample.
            float[,] dY = new float[MaxSN, sdw];
            PredictionNew OutModel = new PredictionNew();

            for (int i = 0; i < MaxSN; i++)
            {
                for (int j = 0; j < source.Nw; j++)
                {
                    oldY[j] = source.samples.ElementAt(i).Spect[j];
                    // Evenly spaced source x, e.g. Sw=400, Ew=2500, Nw=1051 gives 400 + 2j.
                    oldX[j] = source.Sw + j * (source.Ew - source.Sw) / (source.Nw - 1);
                }

                // Conversion between cm-1 and nm is 10^7/x in both directions, e.g. 4000 cm-1
                // gives 2500 nm. Reciprocals reverse the order of x, which is undone further down.
                if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (nm)" ||
                    TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavenumbers" ||
                    (source.xUnit == "cm-1" && TrimSwLbl2.Content.ToString() == " nm"))
                {
                    for (int k = 0; k < source.Nw; k++)
                    {
                        oldX[k] = 10000000 / oldX[k];
                    }
                }
                else if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (µm)" ||
                         TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavenumbers" ||
                         (source.xUnit == "cm-1" && TrimSwLbl2.Content.ToString() == " µm"))
                {
                    for (int k = 0; k < source.Nw; k++)
                    {
                        // Conversion between cm-1 and µm is 10^4/x, e.g. 4000 cm-1 gives 2.5 µm.
                        oldX[k] = 10000 / oldX[k];
                    }
                }
                else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavelengths (µm)")
                {
                    for (int k = 0; k < source.Nw; k++)
                    {
                        oldX[k] = oldX[k] / 1000;
                    }
                }
                else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavelengths (nm)")
                {
                    for (int k = 0; k < source.Nw; k++)
                    {
                        oldX[k] = 1000 * oldX[k];
                    }
                }
                else if ((source.Ew > source.Sw && (source.Ew - sdew < 0.01) && (source.Sw - sdsw > 0.01)) ||
                         (source.Sw > source.Ew && ((source.Ew - sdew > 0.01) && (source.Sw - sdsw < 0.01))))
                {
                    // Counts grid steps needed to reach the bound and rounds up when the remainder
                    // exceeds 0.1. E.g. Sw=400, step 2, sdsw=395: 5/2 = 2.5 truncates to 2, the
                    // remainder of 1 adds one, so ind=3.
                    float dwx = (source.Ew - source.Sw) / (source.Nw - 1);
                    int ind = (int)((source.Sw - sdsw) / dwx);
                    if ((source.Sw - sdsw) % dwx > 0.1)
                        ind++;

                    //Extend to right
                    int ind2 = (int)((sdew - source.Ew) / dwx);
                    if ((sdew - source.Ew) % dwx > 0.1)
                        ind2++;

                    // The source points are placed at offset ind, leaving ind slots in front and
                    // ind2 after.
                    float[] extY = new float[source.Nw + ind + ind2];
                    float[] extX = new float[source.Nw + ind + ind2];
                    for (int j = 0; j < source.Nw; j++)
                    {
                        extY[j + ind] = oldY[j];
                        extX[j + ind] = oldX[j];
                    }
                    // Left x values continue the grid backwards, e.g. with ind=3: 394, 396, 398.
                    // If neither Constants nor Trend is checked, the y values stay 0, the float
                    // array default.
                    for (int j = 0; j < ind; j++)
                    {
                        extX[j] = source.Sw + (j - ind) * dwx;

                        if (TrimConstants.IsChecked == true)
                            extY[j] = oldY[0];
                        else if (TrimTrend.IsChecked == true)
                            extY[j] = oldY[0] + (j - ind) * (oldY[1] - oldY[0]);
                    }
                    // Right x values continue the source grid past its end from source.Sw.
                    for (int j = source.Nw; j < source.Nw + ind2; j++)
                    {
                        extX[j + ind] = source.Sw + j * dwx;

                        if (TrimConstants.IsChecked == true)
                            extY[j + ind] = oldY[source.Nw - 1];
                        else if (TrimTrend.IsChecked == true)
                            extY[j + ind] = oldY[source.Nw - 1] + (j - source.Nw + 1) * (oldY[source.Nw - 1] - oldY[source.Nw - 2]);
                    }

                    oldY = extY;
                    oldX = extX;
                }
                else if (source.Ew > source.Sw && (source.Ew - sdew) < 0.01)
                {
                    float dwx = (source.Ew - source.Sw) / (source.Nw - 1);

                    //Extend to right
                    int ind = (int)((sdew - source.Ew) / dwx);
                    if ((sdew - source.Ew) % dwx > 0.1)
                        ind++;

                    float[] extY = new float[source.Nw + ind];
                    float[] extX = new float[source.Nw + ind];

                    for (int j = 0; j < source.Nw; j++)
                    {
                        extY[j] = oldY[j];
                        extX[j] = oldX[j];
                    }

                    for (int j = source.Nw; j < source.Nw + ind; j++)
                    {
                        extX[j] = source.Sw + j * dwx;

                        if (TrimConstants.IsChecked == true)
                            extY[j] = oldY[source.Nw - 1];
                        else if (TrimTrend.IsChecked == true)
                            extY[j] = oldY[source.Nw - 1] + (j - source.Nw + 1) * (oldY[source.Nw - 1] - oldY[source.Nw - 2]);
                    }
                    oldY = extY;
                    oldX = extX;

                }
                else if (source.Ew > source.Sw && (source.Sw - sdsw) > 0.01)
                {
                    float dwx = (source.Ew - source.Sw) / (source.Nw - 1);

                    //Extend to left
                    int ind = (int)((source.Sw - sdsw) / dwx);
                    if ((source.Sw - sdsw) % dwx > 0.1)
                        ind++;

                    float[] extY = new float[source.Nw + ind];
                    float[] extX = new float[source.Nw + ind];
                    for (int j = ind; j < source.Nw + ind; j++)
                    {
                        extY[j] = oldY[j - ind];
                        extX[j] = oldX[j - ind];
                    }
                    for (int j = 0; j < ind; j++)
                    {
                        extX[j] = source.Sw + (j - ind) * dwx;

                        if (TrimConstants.IsChecked == true)
                            extY[j] = oldY[0];
                        else if (TrimTrend.IsChecked == true)
                            extY[j] = oldY[0] + (j - ind) * (oldY[1] - oldY[0]);
                    }
                    oldY = extY;
                    oldX = extX;
                }

                // After a reciprocal conversion, or for a descending source, x runs downward.
                // Reversing x and y together restores ascending order.
                if (oldX[0] > oldX[1])
                {
                    float[] oldYt = new float[source.Nw];
                    for (int j = 0; j < source.Nw; j++)
                    {
                        oldYt[j] = oldX[j];
                    }
                    for (int j = 0; j < source.Nw; j++)
                    {
                        oldX[j] = oldYt[source.Nw - j - 1];
                    }
                    for (int j = 0; j < source.Nw; j++)
                    {
                        oldYt[j] = oldY[j];
                    }
                    for (int j = 0; j < source.Nw; j++)
                    {
                        oldY[j] = oldYt[source.Nw - j - 1];
                    }
                }

                // Values returned for sdw points between sdsw and sdew are copied into row i.
                float[] newY = OutModel.SpLine(oldX, oldY, sdsw, sdew, sdw);
                for (int j = 0; j < sdw; j++)
                    dY[i, j] = newY[j];
            }

            if (!flag)
            {
                myTrimedPlot.Visibility = Visibility.Visible;
                // Stores the start index from TrimDc for use elsewhere through spc.
                spc.nw1 = sddc;

                // When a model is being trimmed, only its first row is drawn.
                if (newtmodel != null)
                    PaintOnCanvas(myTrimedPlot, dY, 1, sdw, sdsw, sdew);
                else
                    PaintOnCanvas(myTrimedPlot, dY, Math.Min(MaxSN, 20), sdw, sdsw, sdew);

                // The axis title follows the conversion target; any other case uses the source's
                // unit as is.
                if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (nm)" ||
                    (source.xUnit == "cm-1" && TrimSwLbl2.Content.ToString() == " nm"))
                    myTrimedPlot.Model.Axes.ElementAt(0).Title = "Wavelength in [nm]";
                else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavenumbers" ||
                         TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavenumbers")
                    myTrimedPlot.Model.Axes.ElementAt(0).Title = "Wavenumber in [cm-1]";
                else
                    myTrimedPlot.Model.Axes.ElementAt(0).Title = source.xUnit;

                myTrimedPlot.Model.Axes.ElementAt(1).Title = source.yUnit;
                myTrimedPlot.Model.Title = "Preview of modified spectra";
            }
            else
            {
                // Commits the grid, and the unit for nm or cm-1 conversions, to the copy. Other
                // targets keep the unit cloned from source.
                if (newserie != null)
                {
                    //save serie
                    newserie.Sw = sdsw;
                    newserie.Ew = sdew;
                    newserie.Nw = sdw;
                    newserie.Dc = sddc;

                    if (TrimTargetCB.SelectedValue.ToString() == " wavenumbers => wavelengths (nm)" ||
                        (source.xUnit == "cm-1" && TrimSwLbl2.Content.ToString() == " nm"))
                        newserie.xUnit = "nm";
                    else if (TrimTargetCB.SelectedValue.ToString() == " wavelengths (nm) => wavenumbers" ||
                             TrimTargetCB.SelectedValue.ToString() == " wavelengths (µm) => wavenumbers")
                        newserie.xUnit = "cm-1";

                    // newserie is a deep copy of source when made in OnTrimFinish, so it holds the
                    // same sample count.
                    for (int i = 0; i < source.Ns; i++)
                    {
                        newserie.samples.ElementAt(i).Spect = new float[sdw];
                        for (int j = 0; j < sdw; j++)
                        {
                            newserie.samples.ElementAt(i).Spect[j] = dY[i, j];
                        }
                    }
                }

                // A model's vectors are stored as the first five rows of source: bias, slope, Sq,
                // R2 and Rse. It needs at least five samples.
                if (newtmodel != null)
                {
                    //save tmodel
                    newtmodel.Sw = sdsw;
                    newtmodel.Ew = sdew;
                    newtmodel.Nw = sdw;
                    newtmodel.Dc = sddc;

                    newtmodel.Bias = new double[sdw];
                    newtmodel.Slope = new double[sdw];
                    newtmodel.Sq = new double[sdw];
                    newtmodel.R2 = new double[sdw];
                    newtmodel.Rse = new double[sdw];
                    // This overwrites the sddc set above, so a trimmed model always keeps Dc = 0.
                    newtmodel.Dc = 0;

                    newtmodel.UID = source.UID;
                    for (int i = 0; i < sdw; i++)
                    {
                        newtmodel.Bias[i] = dY[0, i];
                        newtmodel.Slope[i] = dY[1, i];
                        newtmodel.Sq[i] = dY[2, i];
                        if (newtmodel.Type.Contains("ISI"))
                            newtmodel.Sq[i] = dY[2, i] - (source.Nw - newtmodel.Nw);
                        newtmodel.R2[i] = dY[3, i];
                        newtmodel.Rse[i] = dY[4, i];
                    }
                }
            }
            return 0;
        }

        #endregion
        /// <summary>
        /// Leaves trimming without saving. It returns to the sample tabs when the caption is
        /// "Back", otherwise it reopens the project view.
        /// </summary>
        private void OnTrimBack(object sender, RoutedEventArgs e)
        {
            myTrimLeft.Visibility = Visibility.Hidden;
            myTrimGrid.Visibility = Visibility.Hidden;

            if (myTrimBackBtn.Content.ToString() == "Back")
            {
                myTC_SamplesLeft.Visibility = Visibility.Visible;
                TabControl_Samples.Visibility = Visibility.Visible;
            }
            else
                OnProjectOpen(sender, null);
        }
    }
}
