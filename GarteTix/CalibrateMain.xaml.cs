/*
 * Handles mouse clicks on the spectra plot and draws square matrices as OxyPlot heat maps. A left
 * click, allowed only while D_deleted is set, removes the nearest spectrum line and flags its
 * sample as deleted. The other methods build float[,] matrices and pass them to the five-argument
 * Paint2DCorrelation. These matrices hold either squared correlations of wavelength quotients with
 * one lab constituent, or the output of the matrix Correlation overload. Paint2DCorrelation picks
 * title, axis orientation, colour range and click handling by comparing the target PlotView with
 * known controls. PaintQuotientCorrelation(int) stores its matrix in the shared tspect field,
 * which the PlotView overloads read back, so it has to run first.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using MahApps.Metro.Controls;
using PlotView = OxyPlot.Wpf.PlotView;

namespace GarteTix
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        //////////////////////////////////////////////////////////////////////////////////////////
        // Section for user interaction with the OxyPlot diagram
        // The user can select and delete samples in the plot area of original spectra.
        // Selected samples will not be included in the PLS

        private void CheckIfLineSeriesHasBeenSelected(object sender, OxyMouseDownEventArgs e)
        {
            // A deletion click is accepted only while D_deleted is true. It is cleared below after
            // one left click, so each deletion needs it set again. Other buttons leave it set.
            if (D_deleted == true)
            {
                OxyPlot.Series.Series s;
                // Find the nearest series to the current position within 10 units.
                switch (e.ChangedButton)
                {
                    // Only the left button is handled. Any other button falls through the switch
                    // with no effect.
                    case OxyMouseButton.Left:
                        {
                            // the series found will be marked deleted, handle within Serie
                            s = mySpectraData.Model.GetSeriesFromPoint(e.Position, 10);
                            // Null means no series lay within 10 units of the click. The flag is
                            // still cleared below, so a missed click uses up the armed deletion.
                            if (s != null)
                            {
                                s.Select();
                                // The series title identifies the sample. The name is the text
                                // between the first and last apostrophe. The position is the
                                // integer that follows the first ". " and ends at the first tab. A
                                // sample is marked only when both its Position and Name match.
                                foreach (Sample sample in aktiveserie.samples)
                                {
                                    String name = s.Title.Substring(s.Title.IndexOf("'") + 1, s.Title.LastIndexOf("'") - s.Title.IndexOf("'") - 1);
                                    String pos = s.Title.Substring(s.Title.IndexOf(". ") + 2, s.Title.IndexOf("\t") - s.Title.IndexOf(".") - 2);
                                    Int32 pos2 = Int16.Parse(s.Title.Substring(s.Title.IndexOf(". ") + 2, s.Title.IndexOf("\t") - s.Title.IndexOf(".") - 2));
                                    pos2 = pos2 + 1;
                                    String name_pos = name + " " + pos;
                                    // The title is parsed again here. A title lacking an
                                    // apostrophe, ". " or a tab makes Substring or Int16.Parse
                                    // throw, and nothing in this handler catches it.
                                    if (sample.Position == Int16.Parse(s.Title.Substring(s.Title.IndexOf(". ") + 2, s.Title.IndexOf("\t") - s.Title.IndexOf(". ") - 2)) && sample.Name == s.Title.Substring(s.Title.IndexOf("'") + 1, s.Title.LastIndexOf("'") - s.Title.IndexOf("'") - 1))
                                    {
                                        sample.Deleted = true;
                                        // Position is 1-based, so position 3 writes index 2 of
                                        // spc.l_delete. That array mirrors the Deleted flag by
                                        // index.
                                        spc.l_delete[sample.Position - 1] = 1;
                                    }
                                }
                                // Removes series with the clicked title from the plot model. The
                                // sample stays flagged in the data after its line is gone.
                                for (int i = 0; i < mySpectraData.Model.Series.Count; i++)
                                {
                                    if (mySpectraData.Model.Series.ElementAt(i).Title == s.Title)
                                        mySpectraData.Model.Series.RemoveAt(i);
                                }
                            }
                            // Passing true makes OxyPlot refresh its data, so the removed line
                            // disappears.
                            mySpectraData.InvalidatePlot(true);
                            D_deleted = false;

                            break;
                        }

                }
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // PaintQuotientCorrelation

        private void PaintQuotientCorrelation(int constituent)
        {
            // Replaces newSpectralMaths with a new empty collection before the matrix is built.
            newSpectralMaths = new ObservableCollection<SpectralMath>();

            // tspect is a shared field, overwritten here with an nw×nw matrix. The PlotView
            // overloads below read it back.
            tspect = new float[spc.nw, spc.nw];

            // exct is column 'constituent' of spc.l_lab, one lab value per sample. It is the
            // dependent side of every correlation below.
            float[] exct = new float[spc.ns];   // = Constituent = Lab values for each sample npro
            for (int i = 0; i < spc.ns; i++)
            {
                exct[i] = spc.l_lab[i, constituent];
            }


            // For each wavelength pair (i, j), each sample's value at i is divided by its value at
            // j. That series is correlated with exct and the result squared. Example: three
            // samples with values (2, 4, 6) at i and (1, 2, 3) at j give the quotients (2, 2, 2).
            for (int i = 0; i < spc.nw; i++)    // wl1 projected independend for all i samles
            {
                // Create & prepare Quotient variable
                for (int j = 0; j < spc.nw; j++) // wl2 assembled as actual spectra for 1 sample
                {
                    double[] tSCP = new double[spc.ns];     // QUOTIENT VARIABLE to be used by IDM  // SCP = wl1/wl2

                    for (int k = 0; k < spc.ns; k++)
                    {
                        tSCP[k] = (spc.l_spect[k, i] / spc.l_spect[k, j]);
                    }

                    // For i == j every quotient is the same constant, so the diagonal is skipped
                    // and keeps the array default of 0.
                    if (i != j)
                        tspect[i, j] = (float)Math.Pow(Correlation(tSCP, exct), 2);
                }
            }
            Thread.Sleep(500);
            // Draws on the spectra plot, one cell per wavelength, with both axes running from
            // spc.sw to spc.ew.
            Paint2DCorrelation(mySpectraData, tspect, spc.nw, spc.sw, spc.ew);
        }


        /// <summary>
        /// Like the overload above, but the quotients come from the shared tspect field, read over
        /// spc.ns rows and spc.nw columns. The result is nw×nw and np is passed on as the drawing
        /// size, so np must not exceed nw or indexing in the drawing step fails.
        /// </summary>
        private void PaintQuotientCorrelation(PlotView sender, int np, double firstx, double lastx, int constituent)	// np = no of wl to be calculated
        {
            float[,] toplot = new float[spc.nw, spc.nw];
            float[] exct = new float[spc.ns];   // = Constituent = Lab values for each sample npro
            for (int i = 0; i < spc.ns; i++)
            {
                exct[i] = spc.l_lab[i, constituent];
            }


            for (int i = 0; i < spc.nw; i++)
            {
                for (int j = 0; j < spc.nw; j++)
                {

                    double[] SCP = new double[spc.ns];                   // independet variable 
                    for (int k = 0; k < spc.ns; k++)
                    {
                        SCP[k] = (tspect[k, i] / tspect[k, j]);
                    }
                    if (i != j)
                        toplot[i, j] = (float)Math.Pow(Correlation(SCP, exct), 2);
                }
            }
            Thread.Sleep(500);
            Paint2DCorrelation(sender, toplot, np, firstx, lastx);
        }



        /// <summary>
        /// Correlates the spectra matrix with itself, using the Correlation overload that takes two
        /// matrices and their sizes. The result is drawn on the spectra plot over the full
        /// wavelength range.
        /// </summary>
        private void Paint2DCorrelation()
        {
            newSpectralMaths = new ObservableCollection<SpectralMath>();

            float[,] toplot = Correlation(spc.l_spect, spc.l_spect, spc.nw, spc.nw);
            Thread.Sleep(500);
            Paint2DCorrelation(mySpectraData, toplot, spc.nw, spc.sw, spc.ew);
        }

        /// <summary>
        /// Correlates the shared tspect matrix with itself over np points, so tspect has to be
        /// filled before this is called.
        /// </summary>
        private void Paint2DCorrelation(PlotView sender, int np, double firstx, double lastx)	// np = no of wl to be calculated
        {
            float[,] toplot = Correlation(tspect, tspect, np, np);
            Thread.Sleep(500);
            Paint2DCorrelation(sender, toplot, np, firstx, lastx);
        }

        /// <summary>
        /// Common drawing step. np is the matrix side, and firstx and lastx place the first and
        /// last cells on the axes. sender must be myNLOCALData2, myLOCALPlot2, myValLOCALData2 or
        /// mySpectraData. Any other view leaves hms null, and setting its Background throws.
        /// </summary>
        private void Paint2DCorrelation(PlotView sender, float[,] toplot, int np, double firstx, double lastx)	// np = no of wl to be calculated
        {
            // Prepare figure
            PlotModel plotModel1 = new PlotModel();
            // The two RMSEP grids get a title. myValLOCALData2 keeps the untitled model created
            // above.
            if (sender == myNLOCALData2 || sender == myLOCALPlot2 )
            {
                plotModel1 = new PlotModel { Title = "RMSEP" };
            }
            else if (sender == mySpectraData)
            {
                // On the spectra plot the title follows the mode flags, and d2correlation takes
                // precedence over d2quotient.
                if (d2correlation == true)
                    plotModel1 = new PlotModel { Title = "2D Correlation" };
                else if (d2quotient == true)
                    plotModel1 = new PlotModel { Title = "Correlation to Wavelength' Quotient" };
                else
                    plotModel1 = new PlotModel { Title = "Projection matrix" };
            }
            double[,] ToPlot = new double[np, np];
            // The bounds start at 1E6 and -1E6. If no cell qualifies they stay there and become
            // the colour axis limits.
            double minZValue = 1E6;
            double maxZValue = -1E6;

            for (int i = 0; i < np; i++)
            {
                for (int j = 0; j < np; j++)
                {
                    ToPlot[j, i] = toplot[j, i];
                    // For the four named views the minimum covers every cell, but the maximum
                    // skips the diagonal. Example: a 3×3 matrix with 1 on the diagonal and
                    // off-diagonal values up to 0.8 gives a maximum of 0.8.
                    if ((sender == mySpectraData || sender == myNLOCALData2 || sender == myValLOCALData2 ) || sender == myLOCALPlot2)
                    {
                        if (minZValue > toplot[j, i])
                            minZValue = toplot[j, i];
                        if (maxZValue < toplot[j, i] && i != j)
                            maxZValue = toplot[j, i];
                    }
                    else
                    {
                        // Other views take the minimum over positive cells only and never update
                        // the maximum.
                        if (minZValue > toplot[j, i] && toplot[j, i] > 0.0)
                            minZValue = toplot[j, i];
                    }
                }
            }
            HeatMapSeries hms = null;

            if (sender == myNLOCALData2)
            {
                 // Y0 = lastx and Y1 = firstx reverse the rows, so data row 0 sits at y = lastx,
                 // at the top of the plot.
                 hms = new HeatMapSeries
                {
                    X0 = firstx,
                    X1 = lastx,
                    Y0 = lastx,
                    Y1 = firstx,
                    Interpolate = false,
                    RenderMethod = HeatMapRenderMethod.Bitmap,
                    Data = ToPlot
                };
                // The click is rounded to grid coordinates. x is read as the stop factor and y as
                // the start factor.
                hms.MouseDown += (s, e) =>
                {
                    try
                    {
                        // round the mouse position to nearest integer
                        int xx = (int)Math.Round((s as HeatMapSeries).InverseTransform(e.Position).X, 0);
                        int yy = (int)Math.Round((s as HeatMapSeries).InverseTransform(e.Position).Y, 0);
                        // Data is read at [xx − 2, lastx − yy], which assumes unit spacing, column
                        // 0 at x = 2 and row 0 at y = lastx. Example: with lastx = 10, a click at
                        // (5, 7) reads Data[3, 3]. A click off the grid throws an index error,
                        // which the catch reports through OnError.
                        double tdz = Math.Round((s as HeatMapSeries).Data[xx - 2, (int)lastx - yy], 3);
                        if (e.ChangedButton == OxyMouseButton.Right)
                        {
                            MessageBoxResult m = MessageBox.Show("Settings for model " + (myNewLOCALModelData.SelectedItem as LOCALModel).Name + "\n\nStartfactor: " + yy.ToString() + "\nStopfactor: " + xx.ToString() + "\nNo. of selectd samples: " + myllUpperSize.Text + "\n\nRMSEP: " + tdz.ToString(), "", MessageBoxButton.YesNo);
                            // On Yes, the selected model takes the start and stop factors, the
                            // sample count parsed from myllUpperSize.Text, and the RMSEP rounded
                            // to three decimals.
                            if (m == MessageBoxResult.Yes)
                            {
                                (myNewLOCALModelData.SelectedItem as LOCALModel).StartFactor = yy;
                                (myNewLOCALModelData.SelectedItem as LOCALModel).StopFactor = xx;
                                (myNewLOCALModelData.SelectedItem as LOCALModel).NoSamples = Int16.Parse(myllUpperSize.Text);
                                (myNewLOCALModelData.SelectedItem as LOCALModel).Rmsep = (float)tdz;

                                // Submodels that match start, stop and sample count are flagged
                                // Selected, and all others are cleared. If several match, the list
                                // selection ends on the last one.
                                for (int i = 0; i < newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.Count; i++)
                                {
                                    if (newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).Startfactor == yy &&
                                        newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).Stopfactor == xx &&
                                        newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).NoSamples == Int16.Parse(myllUpperSize.Text))
                                    {
                                        newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).Selected = true;
                                        myNewLOCALSubmodelData.SelectedIndex = i;
                                    }
                                    else newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).Selected = false;
                                }
                                // Refreshes the model view with the current myllNoSamples value
                                // once the submodel flags are updated.
                                OnNewLOCALModelMouseUp((int)myllNoSamples.Value);
                            }
                            // Marking the event handled stops OxyPlot from running its own
                            // right-button action after the dialog.
                            e.Handled = true;
                        }
                        else if (e.ChangedButton == OxyMouseButton.Left)
                        {
                            // A left click only moves the submodel list selection and changes no
                            // model. OnNewLOCALSubmodelMouseUp runs even when nothing matches. The
                            // event stays unhandled, so OxyPlot's default left-button behaviour
                            // still runs.
                            for (int i = 0; i < newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.Count; i++)
                            {
                                if (newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).Startfactor == yy &&
                                    newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).Stopfactor == xx &&
                                    newLOCALModels.ElementAt(myNewLOCALModelData.SelectedIndex).submodels.ElementAt(i).NoSamples == Int16.Parse(myllUpperSize.Text))
                                {
                                    myNewLOCALSubmodelData.SelectedIndex = i;
                                }
                            }
                            OnNewLOCALSubmodelMouseUp();
                        }

                    }
                    catch (Exception e1)
                    {
                        OnError(e1.Message);
                    }

                };
                // Axis 0 is the bottom and axis 1 the left. The titles below rely on this order.
                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

                plotModel1.Axes.ElementAt(0).Title = "Stop factor";
                plotModel1.Axes.ElementAt(1).Title = "Start factor";
                // In the tracker text, {2} is the x value, {4} the y value and {6} the cell value.
                // The "0." format prints factors without decimals.
                hms.TrackerFormatString = "Start factor: {4:0.}\nStop factor: {2:0.}\nRMSEP: {6:0.###}";
                // Keeps the plot square. The side is the smaller of the row height minus 10 and
                // the tab width minus 50.
                myNLOCALData2.Width = Math.Min(LOCALr1.ActualHeight - 10, TabLOCAL1c.ActualWidth - 50);
                myNLOCALData2.Height = myNLOCALData2.Width;
            }

            else if (sender == myLOCALPlot2)
            {
                hms = new HeatMapSeries
                {
                    X0 = firstx,
                    X1 = lastx,
                    Y0 = lastx,
                    Y1 = firstx,
                    Interpolate = false,
                    RenderMethod = HeatMapRenderMethod.Bitmap,
                    Data = ToPlot
                };
                hms.MouseDown += (s, e) =>
                {
                    try
                    {
                        // Takes the model from myLOCALModelList. With nothing selected, lm is null
                        // and its first use throws, which the catch reports.
                        LOCALModel lm = myLOCALModelList.SelectedItem as LOCALModel;
                        // round the mouse position to nearest integer
                        int xx = (int)Math.Round((s as HeatMapSeries).InverseTransform(e.Position).X, 0);
                        int yy = (int)Math.Round((s as HeatMapSeries).InverseTransform(e.Position).Y, 0);
                        // Uses the same cell mapping as the first grid: column xx − 2, row lastx −
                        // yy.
                        double tdz = Math.Round((s as HeatMapSeries).Data[xx - 2, (int)lastx - yy], 3);
                        if (e.ChangedButton == OxyMouseButton.Right)
                        {
                            MessageBoxResult m = MessageBox.Show("Settings for model " + lm.Name + "\n\nStartfactor: " + yy.ToString() + "\nStopfactor: " + xx.ToString() + "\nNo. of selectd samples: " + myLOCALNoSamples.Text + "\n\nRMSEP: " + tdz.ToString(), "", MessageBoxButton.YesNo);
                            if (m == MessageBoxResult.Yes)
                            {
                                // Writes the clicked cell into lm, with the sample count parsed
                                // from myLOCALNoSamples.Text.
                                lm.StartFactor = yy;
                                lm.StopFactor = xx;
                                lm.NoSamples = Int16.Parse(myLOCALNoSamples.Text);
                                lm.Rmsep = (float)tdz;

                                // Flags matching submodels as Selected and clears the others, as
                                // in the first grid.
                                for (int i = 0; i < lm.submodels.Count; i++)
                                {
                                    if (lm.submodels.ElementAt(i).Startfactor == yy &&
                                        lm.submodels.ElementAt(i).Stopfactor == xx &&
                                        lm.submodels.ElementAt(i).NoSamples == Int16.Parse(myLOCALNoSamples.Text))
                                    {
                                        lm.submodels.ElementAt(i).Selected = true;
                                        myLOCALSubmodelList.SelectedIndex = i;
                                    }
                                    else lm.submodels.ElementAt(i).Selected = false;
                                }
                                OnLOCALViewSelect();
                            }
                            e.Handled = true;
                        }
                        else if (e.ChangedButton == OxyMouseButton.Left)
                        {
                            // Moves the submodel list selection to the matching cell, then
                            // OnFactorListSelect runs whether or not a match was found.
                            for (int i = 0; i < lm.submodels.Count; i++)
                            {
                                if (lm.submodels.ElementAt(i).Startfactor == yy &&
                                    lm.submodels.ElementAt(i).Stopfactor == xx &&
                                    lm.submodels.ElementAt(i).NoSamples == Int16.Parse(myLOCALNoSamples.Text))
                                {
                                    myLOCALSubmodelList.SelectedIndex = i;
                                }
                            }
                            OnFactorListSelect();
                        }

                    }
                    catch (Exception e1)
                    {
                        OnError(e1.Message);
                    }

                };
                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

                plotModel1.Axes.ElementAt(0).Title = "Stop factor";
                plotModel1.Axes.ElementAt(1).Title = "Start factor";
                hms.TrackerFormatString = "Start factor: {4:0.}\nStop factor: {2:0.}\nRMSEP: {6:0.###}";
                myLOCALPlot2.Width = Math.Min(LOCALr1.ActualHeight - 10, TabLOCAL1c.ActualWidth - 50);
                myLOCALPlot2.Height = myLOCALPlot2.Width;
            }

            else if (sender == myValLOCALData2)
            {
                hms = new HeatMapSeries
                {
                    X0 = firstx,
                    X1 = lastx,
                    Y0 = lastx,
                    Y1 = firstx,
                    Interpolate = false,
                    RenderMethod = HeatMapRenderMethod.Bitmap,
                    Data = ToPlot
                };
                hms.MouseDown += (s, e) =>
                {
                    try
                    {
                        // round the mouse position to nearest integer
                        int xx = (int)Math.Round((s as HeatMapSeries).InverseTransform(e.Position).X, 0);
                        int yy = (int)Math.Round((s as HeatMapSeries).InverseTransform(e.Position).Y, 0);
                        // The cell is still looked up, so a click off the grid reaches OnError,
                        // but the value is not used. A right click is only marked handled and
                        // changes no settings.
                        double tdz = Math.Round((s as HeatMapSeries).Data[xx - 2, (int)lastx - yy], 3);
                        if (e.ChangedButton == OxyMouseButton.Right)
                        {
                            e.Handled = true;
                        }

                    }
                    catch (Exception e1)
                    {
                        OnError(e1.Message);
                    }

                };
                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

                plotModel1.Axes.ElementAt(0).Title = "Stop factor";
                plotModel1.Axes.ElementAt(1).Title = "Start factor";
                hms.TrackerFormatString = "Start factor: {4:0.}\nStop factor: {2:0.}\nRMSEP: {6:0.###}";

                // The side is the smaller of window height minus 300 and width minus 650, floored
                // at 0 because WPF rejects a negative Width. Example: a window 900 high and 1200
                // wide gives min(600, 550) = 550.
                Double maxGridEdge = Math.Max(0, Math.Min(this.ActualHeight - 300, this.ActualWidth - 650));
                    myValLOCALData2.Width = maxGridEdge;
                myValLOCALData2.Height = maxGridEdge;
            }
                else if (sender == mySpectraData)
            {
                // The spectra view keeps y in normal order, so the diagonal runs from bottom left
                // to top right. This view has no click handler.
                hms = new HeatMapSeries
                {
                    X0 = firstx,
                    X1 = lastx,
                    Y0 = firstx,
                    Y1 = lastx,
                    Interpolate = false,
                    RenderMethod = HeatMapRenderMethod.Bitmap,
                    Data = ToPlot
                };

                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom });
                plotModel1.Axes.Add(new LinearAxis { Position = AxisPosition.Left });

                plotModel1.Axes.ElementAt(0).Title = aktiveserie.xUnit;
                plotModel1.Axes.ElementAt(1).Title = aktiveserie.yUnit;
                // Both axes are limited to the same firstx..lastx range, so the square map fills
                // the plot area.
                plotModel1.Axes.ElementAt(0).Minimum = firstx;
                plotModel1.Axes.ElementAt(0).Maximum = lastx;
                plotModel1.Axes.ElementAt(1).Minimum = firstx;
                plotModel1.Axes.ElementAt(1).Maximum = lastx;

                hms.TrackerFormatString = "Data point on x axis: {2:0.##} " + aktiveserie.xUnit + "\nData point on y axis: {4:0.##} " + aktiveserie.xUnit + "\nCorrelation: {6:0.###}";

            }

            // These flags are checked for every sender, not only the spectra plot. In either mode
            // the colour scale is capped at 1. Otherwise it ends at the off-diagonal maximum found
            // above.
            if (d2correlation || d2quotient)
            {
                // Uses the Rainbow palette with 100 colour steps, bounded by the minimum found
                // above.
                LinearColorAxis lca1 = new LinearColorAxis { Palette = OxyPalettes.Rainbow(100) };
                lca1.AbsoluteMinimum = minZValue;
                lca1.AbsoluteMaximum = 1;
                lca1.StringFormat = "0.00";
                lca1.LowColor = OxyColors.White;
                lca1.Position = AxisPosition.Right;
                plotModel1.Axes.Add(lca1);
            }
            else
            {
                LinearColorAxis lca1 = new LinearColorAxis { Palette = OxyPalettes.Rainbow(100) };
                lca1.AbsoluteMinimum = minZValue;
                lca1.AbsoluteMaximum = maxZValue;
                lca1.StringFormat = "0.00";
                lca1.LowColor = OxyColors.White;
                lca1.Position = AxisPosition.Right;
                plotModel1.Axes.Add(lca1);
            }

            // Alpha 0 makes the series background fully transparent.
            hms.Background = OxyColor.FromArgb(0, 255, 255, 255);
            plotModel1.Series.Add(hms);

            // Assigning the model replaces whatever the view showed. ResetAllAxes then clears any
            // earlier zoom or pan, so the axes fit the new data.
            sender.Model = plotModel1;
            plotModel1.ResetAllAxes();
        }



        // End of Plotting area
        //////////////////////////////////////////////////////////////////////////////////////////
    }
}
