/*
 * Turns a list of MLR models into one PredictionNew object whose arrays run side by side, one slot
 * per model. It also reacts to selection in the MLR sample list by marking or unmarking samples
 * and drawing highlight layers on two plots, and it opens validation with a chosen MLR model
 * already selected. Index i in every PredictionNew array refers to mlrmodels[i]. The sample-list
 * handler reuses the shared sPoints field for each plot. The validation handler opens the
 * validation view before it sets the selection.
 */
using Microsoft.Scripting.Hosting;
using Microsoft.Win32;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MahApps.Metro.Controls;
using Microsoft.Scripting.Ast;
using OxyPlot.Wpf;
using System.Speech.Synthesis;
using ClosedXML.Excel;
using Accord.Math;
using GarteTix;
using RDotNet;
using DialogResult = System.Windows.Forms.DialogResult;
using OxyPlot.Annotations;
using Accord.Math.Optimization;
using MathNet.Numerics;
using System.Data.Common;
using Accord.Statistics;

namespace GarteTix
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Fills a new PredictionNew by sizing every per-model array to the model count nc and then
        /// copying each model's settings into slot i. The collection must not be empty, because the
        /// first model is read before anything else and an empty list throws there.
        /// </summary>
        private PredictionNew MLRModels2nmdl(ObservableCollection<MLRModel> mlrmodels)
        {
            // Stores the first model's point count in the shared wnw field as a side effect, so
            // each call overwrites it.
            wnw = mlrmodels.ElementAt(0).Nw;
            var prediction = new PredictionNew();
            // Only switches zeroing on; when the box is unchecked the object's own value is left
            // as it is.
            if (myZeroing.IsChecked == true)
                prediction.zeroing = true;
            prediction.nc = mlrmodels.Count;
            prediction.nw = new int[prediction.nc];
            prediction.sw = new float[prediction.nc];
            prediction.ew = new float[prediction.nc];
            prediction.nw1 = new int[prediction.nc];
            prediction.l_db = new Spectra[prediction.nc];
            prediction.mn = new string[prediction.nc];
            prediction.nameeqa = new string[prediction.nc];
            prediction.eqa_ns = new int[prediction.nc];
            prediction.eqa_nw = new int[prediction.nc];
            prediction.eqa_mean = new float[prediction.nc];
            prediction.scatt = new int[prediction.nc];
            prediction.scatt2 = new int[prediction.nc];
            prediction.signal = new int[prediction.nc];
            prediction.signal2 = new int[prediction.nc];
            // Both derivative tables have exactly five columns per model, which matches the fixed
            // five-step copy loops further down.
            prediction.der = new int[prediction.nc, 5];
            prediction.der2 = new int[prediction.nc, 5];
            prediction.mscmean = new float[prediction.nc][];
            prediction.emsc_vector = new float[prediction.nc][];
            prediction.mscmean2 = new float[prediction.nc][];
            prediction.emsc_vector2 = new float[prediction.nc][];
            prediction.rf = new int[prediction.nc];
            prediction.fact = new int[prediction.nc];
            prediction.factor = new int[prediction.nc];
            prediction.eqa_ns = new int[prediction.nc];
            prediction.nr = new bool[prediction.nc];
            prediction.b0 = new float[prediction.nc][];
            prediction.bs = new float[prediction.nc][][];
            prediction.XMean = new float[prediction.nc][];
            prediction.XSd = new float[prediction.nc][];
            prediction.dp = new int[prediction.nc][];
            prediction.dndp = new int[prediction.nc][];
            prediction.nder = new int[prediction.nc][];
            prediction.dnder = new int[prediction.nc][];
            prediction.ngap = new int[prediction.nc][];
            prediction.dngap = new int[prediction.nc][];
            prediction.nsm = new int[prediction.nc][];
            prediction.dnsm = new int[prediction.nc][];
            prediction.logValue = new bool[prediction.nc];
            prediction.transx = new float[prediction.nc];
            prediction.bias = new float[prediction.nc];
            prediction.slope = new float[prediction.nc];
            prediction.Unit = new string[prediction.nc];
            prediction.xUnit = new string[prediction.nc];
            prediction.yUnit = new string[prediction.nc];
            prediction.YMin = new float[prediction.nc];
            prediction.YMax = new float[prediction.nc];
           
            for (int i = 0; i < mlrmodels.Count; i++)
            {
                if (mlrmodels.ElementAt(i).LogValue == true)
                    prediction.logValue[i] = true;
                else
                    prediction.logValue[i] = false;
                prediction.transx[i] = mlrmodels[i].TransformX;
                // Plain terms take precedence over nrterms when sizing the per-term arrays. The
                // nder, ngap, nsm and Denom-related arrays are allocated only on the nrterms
                // branch. If a model has neither kind of term, bs[i], dp[i] and XMean[i] stay null
                // and fact[i] stays 0.
                if (mlrmodels.ElementAt(i).terms.Count > 0)
                {
                    prediction.bs[i] = new float[mlrmodels.ElementAt(i).terms.Count][];
                    prediction.dp[i] = new int[mlrmodels.ElementAt(i).terms.Count];
                    prediction.XMean[i] = new float[mlrmodels.ElementAt(i).terms.Count];
                    prediction.XSd[i] = new float[mlrmodels.ElementAt(i).terms.Count];
                    prediction.fact[i] = mlrmodels.ElementAt(i).terms.Count;
                }
                else if (mlrmodels.ElementAt(i).nrterms.Count > 0)
                {
                    prediction.bs[i] = new float[mlrmodels.ElementAt(i).nrterms.Count][];
                    prediction.dp[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.dndp[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.nder[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.dnder[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.ngap[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.dngap[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.nsm[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.dnsm[i] = new int[mlrmodels.ElementAt(i).nrterms.Count];
                    prediction.fact[i] = mlrmodels.ElementAt(i).nrterms.Count;
                }
                // Each model is given a single equation, and b0[i] is a one-element array that
                // receives the intercept further down.
                prediction.eqa_ns[i] = 1;
                prediction.b0[i] = new float[1];
                prediction.rf[i] = mlrmodels.ElementAt(i).Rf;
                prediction.sw[i] = mlrmodels.ElementAt(i).Sw;
                prediction.ew[i] = mlrmodels.ElementAt(i).Ew;
                prediction.nw[i] = mlrmodels.ElementAt(i).Nw;
                prediction.nw1[i] = mlrmodels.ElementAt(i).Dc;
                prediction.mn[i] = mlrmodels.ElementAt(i).Mn;
                // A missing model name becomes an empty string, so code that reads mn can rely on
                // it not being null.
                if (prediction.mn[i] == null)
                    prediction.mn[i] = "";
                prediction.nameeqa[i] = mlrmodels.ElementAt(i).Name;
                prediction.factor[i] = mlrmodels[i].Factor;
                prediction.eqa_nw[i] = mlrmodels.ElementAt(i).Eqa_nw;
                prediction.eqa_mean[i] = mlrmodels.ElementAt(i).Mean;
                prediction.scatt[i] = mlrmodels.ElementAt(i).Scatter;
                prediction.scatt2[i] = mlrmodels.ElementAt(i).Scatter2;
                prediction.signal[i] = mlrmodels.ElementAt(i).Signal;
                prediction.signal2[i] = mlrmodels.ElementAt(i).Signal2;
                prediction.bias[i] = (float)mlrmodels.ElementAt(i).Bias_adjustment;
                prediction.slope[i] = (float)mlrmodels.ElementAt(i).Slope_adjustment;
                prediction.Unit[i] = mlrmodels.ElementAt(i).Unit;
                prediction.xUnit[i] = mlrmodels.ElementAt(i).xUnit;
                prediction.yUnit[i] = mlrmodels.ElementAt(i).yUnit;
                prediction.YMin[i] = mlrmodels.ElementAt(i).Min;
                prediction.YMax[i] = mlrmodels.ElementAt(i).Max;
                // Der must hold at least five entries. Der2 is optional; when it is null, the
                // model's der2 row keeps the zeros of a new int array.
                for (int j = 0; j < 5; j++)
                    prediction.der[i, j] = mlrmodels.ElementAt(i).Der[j];
                if (mlrmodels.ElementAt(i).Der2 != null)
                    for (int j = 0; j < 5; j++)
                        prediction.der2[i, j] = mlrmodels.ElementAt(i).Der2[j];
                // Scatter code 4 needs only the mean spectrum. When Mscmean is null, it falls back
                // to element 0 of ScatterCorrection, which must then exist.
                if (prediction.scatt[i] == 4)
                {
                    if (mlrmodels.ElementAt(i).Mscmean != null)//Only needed for backward compatibility reasons
                    {
                        prediction.mscmean[i] = mlrmodels.ElementAt(i).Mscmean;
                    }
                    else
                    {
                        //Backward compatibility for following versions. Loading data from ScatterCorrection property
                        //This way it will update to the new version
                        prediction.mscmean[i] = mlrmodels.ElementAt(i).ScatterCorrection[0];
                    }
                }
                // Codes 5 and 8 need both the mean spectrum and the EMSC vector. Without Mscmean
                // they are taken from elements 0 and 1 of ScatterCorrection.
                if (prediction.scatt[i] == 5 || prediction.scatt[i] == 8)
                {
                    if (mlrmodels.ElementAt(i).Mscmean != null)//Only needed for backward compatibility reasons
                    {
                        prediction.mscmean[i] = mlrmodels.ElementAt(i).Mscmean;
                        prediction.emsc_vector[i] = mlrmodels.ElementAt(i).Emscmean;
                    }
                    else
                    {
                        //Backward compatibility for following versions. Loading data from ScatterCorrection property
                        //This way it will update to the new version
                        prediction.mscmean[i] = mlrmodels.ElementAt(i).ScatterCorrection[0];
                        prediction.emsc_vector[i] = mlrmodels.ElementAt(i).ScatterCorrection[1];
                    }
                }
                // Same rules as for the first scatter step, applied to the second pretreatment
                // stage through scatt2 and ScatterCorrection2.
                if (prediction.scatt2[i] == 4)
                {
                    if (mlrmodels.ElementAt(i).Mscmean2 != null)//Only needed for backward compatibility reasons
                    {
                        prediction.mscmean2[i] = mlrmodels.ElementAt(i).Mscmean2;
                    }
                    else
                    {
                        //Backward compatibility for following versions. Loading data from ScatterCorrection property
                        //This way it will update to the new version
                        prediction.mscmean2[i] = mlrmodels.ElementAt(i).ScatterCorrection2[0];
                    }
                }
                if (prediction.scatt2[i] == 5 || prediction.scatt2[i] == 8)
                {
                    if (mlrmodels.ElementAt(i).Mscmean2 != null)//Only needed for backward compatibility reasons
                    {
                        prediction.mscmean2[i] = mlrmodels.ElementAt(i).Mscmean2;
                        prediction.emsc_vector2[i] = mlrmodels.ElementAt(i).Emscmean2;
                    }
                    else
                    {
                        //Backward compatibility for following versions. Loading data from ScatterCorrection property
                        //This way it will update to the new version
                        prediction.mscmean2[i] = mlrmodels.ElementAt(i).ScatterCorrection2[0];
                        prediction.emsc_vector2[i] = mlrmodels.ElementAt(i).ScatterCorrection2[1];
                    }
                }
                // The intercept goes into the one-element b0 array created above.
                prediction.b0[i][0] = mlrmodels.ElementAt(i).B0;
                // Becomes true when any term's stored point index does not map back to its stored
                // wavelength within 0.01. When that happens, every index for this model is rebuilt
                // from wavelength in the next loop.
                var crappiness = false; // Assume the best
                // The grid spacing comes from the wavelength range and the point count. For
                // example, sw 400, ew 2498 and nw 1050 give 2098 / 1049 = 2, so point 1 sits at
                // 400 and point 51 sits at 400 + 50 * 2 = 500.
                float delta_wl = (float)(prediction.ew[i] - prediction.sw[i]) / (float)(prediction.nw[i] - 1); // Calculate the resolution.
                // Loop over each term
                for (int j = 0; j < mlrmodels.ElementAt(i).terms.Count; j++)
                {
                    // Check if the wavelength of the data point matches the reported wavelength
                    if (Math.Abs((mlrmodels.ElementAt(i).terms.ElementAt(j).Dp - 1) * (float)delta_wl + prediction.sw[i] - mlrmodels[i].terms[j].Wl) > 0.01) crappiness = true;
                }
                // Copies coefficient, mean and standard deviation for each plain term. Each
                // coefficient is wrapped in its own one-element array, as bs expects.
                for (int j = 0; j < mlrmodels.ElementAt(i).terms.Count; j++)
                {
                    prediction.nr[i] = false;
                    prediction.bs[i][j] = new float[1];
                    // The recomputed index truncates toward zero and is 1-based. With the grid
                    // above, a wavelength of 501 gives (501 - 400) / 2 = 50.5, which truncates to
                    // 50, and adding 1 gives index 51.
                    if (crappiness == true)
                        prediction.dp[i][j] = (int)((mlrmodels[i].terms[j].Wl - (float)prediction.sw[i]) / delta_wl) + 1;
                    else
                        prediction.dp[i][j] = mlrmodels.ElementAt(i).terms.ElementAt(j).Dp;
                    prediction.bs[i][j][0] = mlrmodels.ElementAt(i).terms.ElementAt(j).B;
                    prediction.XMean[i][j] = mlrmodels.ElementAt(i).terms.ElementAt(j).Mean;
                    prediction.XSd[i][j] = mlrmodels.ElementAt(i).terms.ElementAt(j).Sd;
                }
                // Copies the Nom and Denom point, derivative, gap and smoothing settings of each
                // nrterm. NomDp goes into dp, which is shared with the plain-term path. nr[i]
                // becomes true only when at least one nrterm exists; otherwise it keeps the value
                // from the plain-term loop.
                if (mlrmodels.ElementAt(i).nrterms != null)
                {
                    for (int j = 0; j < mlrmodels.ElementAt(i).nrterms.Count; j++)
                    {
                        prediction.nr[i] = true;
                        prediction.bs[i][j] = new float[1];
                        prediction.bs[i][j][0] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).B;
                        prediction.dp[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomDp;
                        prediction.nder[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomDer;
                        prediction.ngap[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomGap;
                        prediction.nsm[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).NomSmooth;
                        prediction.dndp[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomDp;
                        prediction.dnder[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomDer;
                        prediction.dngap[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomGap;
                        prediction.dnsm[i][j] = mlrmodels.ElementAt(i).nrterms.ElementAt(j).DenomSmooth;
                    }
                }
            }
            return prediction;
        }

        /// <summary>
        /// The Select flag of the first selected sample decides the mode. If that sample is
        /// unmarked, every selected sample is marked; otherwise every selected sample is unmarked.
        /// Either way, a new scatter layer is drawn for the selection on both the
        /// measured-versus-predicted plot and the measured-versus-difference plot.
        /// </summary>
        private void OnMLRSampleListSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (myMLRSampleList.SelectedItems.Count > 0)
            {
                if ((myMLRSampleList.SelectedItems[0] as PCASample).Select == false)//Mark
                {
                    for (int a = 0; a < myMLRSampleList.SelectedItems.Count; a++)
                    {
                        (myMLRSampleList.SelectedItems[a] as PCASample).Select = true;
                    }
                    // The existing plot model is reused, and the new layer is stacked on top of
                    // earlier ones. No series is removed here.
                    var plotModel1 = myMLRXyPlot.Model;
                    // A fresh list is made for each plot instead of clearing the old one. The
                    // previous series still holds its own list as ItemsSource, so clearing it
                    // would empty that earlier layer too.
                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myMLRSampleList.SelectedItems.Count; i++)
                    {
                        // Each point plots the lab value on x and the prediction on y, carries
                        // Hvalue as its value, and is tagged "position - name". For example,
                        // position 3 and name S1 give the tag "3 - S1".
                        sPoints.Add(new ScatterPoint((myMLRSampleList.SelectedItems[i] as PCASample).Lab, (myMLRSampleList.SelectedItems[i] as PCASample).Pre, size: 4, value: (myMLRSampleList.SelectedItems[i] as PCASample).Hvalue, tag: (myMLRSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myMLRSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        var scatterSeries = new ScatterSeries
                        {
                            ItemsSource = sPoints,
                            MarkerFill = OxyColors.Orange,
                            MarkerSize = 10,
                            Title = ""
                        };

                        // Reassigning the same model and invalidating both the model and the view
                        // makes the plot redraw with the added series.
                        plotModel1.Series.Add(scatterSeries);
                        myMLRXyPlot.Model = plotModel1;
                        myMLRXyPlot.Model.InvalidatePlot(true);
                        myMLRXyPlot.InvalidatePlot(true);
                    }

                    // The second plot uses the same samples, with the difference value on y
                    // instead of the prediction.
                    var plotModel2 = myMLRXePlot.Model;
                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myMLRSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((myMLRSampleList.SelectedItems[i] as PCASample).Lab, (myMLRSampleList.SelectedItems[i] as PCASample).Diff, size: 4, value: (myMLRSampleList.SelectedItems[i] as PCASample).Hvalue, tag: (myMLRSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myMLRSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        var scatterSeries = new ScatterSeries
                        {
                            ItemsSource = sPoints,
                            MarkerFill = OxyColors.Orange,
                            MarkerSize = 10,
                            Title = ""
                        };

                        plotModel2.Series.Add(scatterSeries);
                        myMLRXePlot.Model = plotModel2;
                        myMLRXePlot.Model.InvalidatePlot(true);
                        myMLRXePlot.InvalidatePlot(true);
                    }
                }
                else//Deselect
                {
                    // Unmark mode clears the Select flag on every selected sample before the plots
                    // are redrawn.
                    for (int a = 0; a < myMLRSampleList.SelectedItems.Count; a++)
                    {
                        (myMLRSampleList.SelectedItems[a] as PCASample).Select = false;
                    }

                    var plotModel1 = myMLRXyPlot.Model;
                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myMLRSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((myMLRSampleList.SelectedItems[i] as PCASample).Lab, (myMLRSampleList.SelectedItems[i] as PCASample).Pre, size: 4, value: (myMLRSampleList.SelectedItems[i] as PCASample).Hvalue, tag: (myMLRSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myMLRSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        // MarkerFill is left at the series default here. The new layer is drawn
                        // over any earlier orange layer for the same points, so the orange
                        // highlight no longer shows on top.
                        var scatterSeries = new ScatterSeries
                        {
                            ItemsSource = sPoints,
                            MarkerSize = 10,
                            Title = ""
                        };

                        plotModel1.Series.Add(scatterSeries);
                        myMLRXyPlot.Model = plotModel1;
                        myMLRXyPlot.Model.InvalidatePlot(true);
                        myMLRXyPlot.InvalidatePlot(true);
                    }

                    var plotModel2 = myMLRXePlot.Model;
                    sPoints = new List<ScatterPoint>();

                    for (int i = 0; i < myMLRSampleList.SelectedItems.Count; i++)
                    {
                        sPoints.Add(new ScatterPoint((myMLRSampleList.SelectedItems[i] as PCASample).Lab, (myMLRSampleList.SelectedItems[i] as PCASample).Diff, size: 4, value: (myMLRSampleList.SelectedItems[i] as PCASample).Hvalue, tag: (myMLRSampleList.SelectedItems[i] as PCASample).Position.ToString() + " - " + (myMLRSampleList.SelectedItems[i] as PCASample).Name));
                    }

                    if (sPoints.Count > 0)
                    {
                        // As in the first plot of this branch, the layer uses the default fill so
                        // it covers the earlier orange markers for these samples.
                        var scatterSeries = new ScatterSeries
                        {
                            ItemsSource = sPoints,
                            MarkerSize = 10,
                            Title = ""
                        };

                        plotModel2.Series.Add(scatterSeries);
                        myMLRXePlot.Model = plotModel2;
                        myMLRXePlot.Model.InvalidatePlot(true);
                        myMLRXePlot.InvalidatePlot(true);
                    }
                }
            }
        }

        /// <summary>
        /// Event-handler wrapper that ignores its arguments and calls the parameterless overload.
        /// </summary>
        private void OnMLRModelAdd(object sender, EventArgs e)
        {
            OnMLRModelAdd();
        }

        /// <summary>
        /// Collects the selected models only when the primary selection is an MLRModel, then opens
        /// the validation view no matter what was selected.
        /// </summary>
        private void OnMLRModelVal(object sender, EventArgs e)
        {
            var selecteditems = new ObservableCollection<MLRModel>();
            if (myProjectMLRs.SelectedItem is MLRModel)//Only if it is an MLR Model
            {
                // Every entry in SelectedItems is cast to MLRModel by the foreach.
                foreach (MLRModel model in myProjectMLRs.SelectedItems)
                {
                    selecteditems.Add(model);
                }
            }
            // Validation is opened before the selection is applied. Only the first collected model
            // is then selected in ValMLRmodels, even when several were selected.
            OnValidationOpen(null, null);
            if (selecteditems.Count > 0)
                ValMLRmodels.SelectedItem = selecteditems[0];
        }
    }
}
