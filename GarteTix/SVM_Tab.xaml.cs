/*
 * Renders a grid of cross-validation errors over cost and gamma steps as an OxyPlot heat map and
 * wires its clicks back to the SVM model list. PaintHeatmap copies the float grid into the series
 * data, finds the positive value range for the color scale, replaces the view's model and then
 * sizes myNSVMPlot2 as a square fitted to the surrounding layout. Clicking a cell maps it back to
 * integer cost and gamma steps, selects the matching submodel row in myNewSVMSubmodelData and
 * calls PlotSVMPlotSubmodel. A right click confirmed with Yes also rewrites the submodels'
 * Selected flags. PaintValPlot forwards an index into validations to its two-argument overload.
 */
using MahApps.Metro.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Draws an SVM cross-validation error grid into the given plot view. toplot is indexed
        /// [cost step, gamma step] and must be at least nx by ny. Only myNSVMPlot2 gets a series
        /// built; for any other view heatMap stays null and setting its tracker format throws.
        /// </summary>
        private void PaintHeatmap(OxyPlot.Wpf.PlotView sender, float[,] toplot, int nx, int firstx, int ny, int firsty, int granu)
        {
            OxyPlot.PlotModel myNSVMPlotModel = new OxyPlot.PlotModel();

            // Only myNSVMPlot2 gets a titled model; other views keep the untitled default.
            if (sender == myNSVMPlot2)
            {
                myNSVMPlotModel = new OxyPlot.PlotModel { Title = "SECV for Gamma - left - \nand Cost - bottom -" };
            }

            // This is the first axis added, so it sits at index 0 in Axes, which the ElementAt
            // calls below count on.
            myNSVMPlotModel.Axes.Add(new OxyPlot.Axes.LinearColorAxis {
                Palette = OxyPlot.OxyPalettes.Rainbow(100) //optional                    
            });

            double[,] heatData = new double[nx, ny];

            // The first positive cell replaces both seeds; if no cell is positive they keep these
            // values and become the color axis bounds.
            double minPositive = 1000000;
            double maxPositive = -1000000;

            for (int j = 0; j < nx; j++)
            {
                for (int k = 0; k < ny; k++)
                {
                    heatData[j, k] = toplot[j, k];
                    // Only strictly positive values count toward the range, so cells 0, 0.2 and
                    // 0.5 give minPositive 0.2 and maxPositive 0.5.
                    if (minPositive > toplot[j, k]) if (toplot[j, k] > 0) minPositive = toplot[j, k];
                    if (maxPositive < toplot[j, k]) if (toplot[j, k] > 0) maxPositive = toplot[j, k];

                }
            }

            OxyPlot.Series.HeatMapSeries heatMap = null;
            if (sender == myNSVMPlot2)
            {
                // Cells sit on integer coordinates, x from firstx to firstx+nx-1 and y from 1 to
                // ny, so firstx 2 and nx 5 put columns at 2..6; the click handler compares these
                // integers with submodel NumC and Gamma.
                heatMap = new OxyPlot.Series.HeatMapSeries { X0 = firstx, X1 = firstx+(nx - 1), Y0 = 1, Y1 = 1+(ny - 1), Interpolate = false, RenderMethod = OxyPlot.Series.HeatMapRenderMethod.Bitmap, Data = heatData };
                OxyPlot.Axes.CategoryAxis bottomAxis = new OxyPlot.Axes.CategoryAxis();
                bottomAxis.Position = OxyPlot.Axes.AxisPosition.Bottom;

                for (int j = 0; j < nx; j++) bottomAxis.ActualLabels.Add((Math.Pow(10, j - firstx)).ToString("e2"));

                myNSVMPlotModel.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = OxyPlot.Axes.AxisPosition.Bottom });
                // Index 1 is this bottom axis because the color axis took index 0.
                myNSVMPlotModel.Axes.ElementAt(1).Title = "Cost (" + granu.ToString() + "^)";

                OxyPlot.Axes.CategoryAxis leftAxis = new OxyPlot.Axes.CategoryAxis();
                leftAxis.Position = OxyPlot.Axes.AxisPosition.Left;


                for (int j = 0; j < ny; j++) leftAxis.ActualLabels.Add((firsty * Math.Pow(10, -j)).ToString("e1"));


                myNSVMPlotModel.Axes.Add(new OxyPlot.Axes.LinearAxis { Position = OxyPlot.Axes.AxisPosition.Left });
                // Index 2 is the left axis added on the line above.
                myNSVMPlotModel.Axes.ElementAt(2).Title = "Gamma (" + firsty.ToString() + " / " + granu.ToString() + "^)";

                heatMap.MouseDown += (s, e) =>
                {
                    // Converts the clicked screen point to data coordinates and rounds to the
                    // nearest cell, so 3.6 becomes 4.
                    int myx = (int)Math.Round(((s as OxyPlot.Series.HeatMapSeries).InverseTransform(e.Position)).X, 0);
                    int myy = (int)Math.Round(((s as OxyPlot.Series.HeatMapSeries).InverseTransform(e.Position)).Y, 0);

                    if (e.ChangedButton == OxyPlot.OxyMouseButton.Right)
                    {
                        MessageBoxResult answer = System.Windows.MessageBox.Show("Settings for model " + (myNewSVMModelData.SelectedItem as SVMModel).Name + "\n\nGamma: " + myy.ToString() + "\nCost: " + myx.ToString() + "\n\nSECV ", "", MessageBoxButton.YesNo);

                        if (answer == MessageBoxResult.Yes)
                        {
                            // Each submodel whose Gamma and NumC both match gets Selected true and
                            // becomes the grid's selected row; every other submodel is cleared.
                            for (int j = 0; j < newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.Count; j++)
                            {
                                if (newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.ElementAt(j).Gamma == myy)
                                    if (newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.ElementAt(j).NumC == myx)
                                    {
                                        newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.ElementAt(j).Selected = true;

                                        myNewSVMSubmodelData.SelectedIndex = j;
                                   }
                                    else newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.ElementAt(j).Selected = false;
                                else newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.ElementAt(j).Selected = false;
                            }

                        }

                        // Runs whether or not the dialog was confirmed, so answering No still
                        // redraws for the clicked cell.
                        PlotSVMPlotSubmodel(myx, myy);
                        e.Handled = true;


                    }

                    if (e.ChangedButton == OxyPlot.OxyMouseButton.Left)
                    {
                        // A left click only moves the grid selection to a matching submodel and
                        // leaves the Selected flags untouched.
                        for (int j = 0; j < newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.Count; j++)
                        {
                            if (newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.ElementAt(j).Gamma == myy)
                                if (newSVMModels.ElementAt(myNewSVMModelData.SelectedIndex).submodels.ElementAt(j).NumC == myx)
                                {
                                    myNewSVMSubmodelData.SelectedIndex = j;

                                }                           
                          
                        }

                        PlotSVMPlotSubmodel(myx, myy);
                        e.Handled = true;


                    }


                };

            }


            // Placeholders 2, 4 and 6 are the heat map's x, y and cell value; x and y are printed
            // without decimals as exponents of granu.
            heatMap.TrackerFormatString = "Cost " + granu.ToString() + "^{2:0.}\nGamma: " + firsty.ToString() + "/" + granu.ToString() + "^{4:0.}\nSECV: {6:0.###}";
            heatMap.Background = OxyPlot.OxyColor.FromRgb(0, 0, 0);

            myNSVMPlotModel.Series.Add(heatMap);
            // A second color axis on the right, whose absolute bounds come from the positive range
            // found above, with white as its LowColor.
            myNSVMPlotModel.Axes.Add(new OxyPlot.Axes.LinearColorAxis
            {
                Palette = OxyPlot.OxyPalettes.Rainbow(100), //optional
                AbsoluteMaximum = maxPositive,
                AbsoluteMinimum = minPositive,
                StringFormat = "0.00",
                LowColor = OxyPlot.OxyColors.White,
                Position = OxyPlot.Axes.AxisPosition.Right
            }
            );
            // Assigning the new model discards any earlier series and axes on this view.
            sender.Model = myNSVMPlotModel;

            // Sizes myNSVMPlot2, whichever view was passed, as a square: the smaller of the row
            // height and half the two columns' combined width, each less 10, so a row of 400 with
            // columns of 300 and 500 gives 390.
            myNSVMPlot2.Width = Math.Min(SVMr1.ActualHeight - 10, ((SVMc1.ActualWidth+ SVMc0.ActualWidth)/2)-10);
            myNSVMPlot2.Height = myNSVMPlot2.Width;
        }

        /// <summary>
        /// Looks up the validation at position j and passes it on with a fixed second argument of
        /// 0.0001f.
        /// </summary>
        private void PaintValPlot(int j)
        {
            PaintValPlot(validations.ElementAt(j),0.0001f);
        }
    }
}
