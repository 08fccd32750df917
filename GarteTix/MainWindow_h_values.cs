using MahApps.Metro.Controls;
using System;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Linq;
using Accord.Math;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Math.Optimization.Losses;
using Accord.Neuro.Learning;
using Accord.Neuro.Networks;
using Accord.Neuro;
using Accord.Statistics.Analysis;
using Accord.MachineLearning;
using System.Windows.Media.Media3D;
using OxyPlot;
using Microsoft.Scripting.Hosting;
using IronPython.Hosting;
using DocumentFormat.OpenXml.Drawing;
using System.Linq.Expressions;
using OxyPlot.Wpf;
using OxyPlot.Series;
using OxyPlot.Axes;
using PlotDLL;
using RDotNet;
using Accord.Math.Distances;
using Renci.SshNet;
using HelixToolkit.Wpf;
using DocumentFormat.OpenXml.Office2010.PowerPoint;
using static GarteTix.MainWindow;
using System.Windows.Threading;
using Accord.Statistics;
using System.Windows.Controls.Primitives;
using Accord.Neuro.ActivationFunctions;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {



        /// <summary>
        /// Resets the new-model screen so the next model starts from empty input. ItemsSource has
        /// to be nulled before Items.Clear, because WPF throws when Items is changed while
        /// ItemsSource is bound.
        /// </summary>
        private void OnNewPLSModelBack(object sender, RoutedEventArgs e)
        {
            ClearScreen();
            myNewPLSModelData.ItemsSource = null;
            myNewPLSModelData.Items.Clear();
            myNewPLSModelData.Items.Refresh();
            myNewPLSModelGrid.Visibility = Visibility.Hidden;
            myModelOutputLeft.Visibility = Visibility.Hidden;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewPLSModelInputGrid.Visibility = Visibility.Visible;
            // A fresh collection replaces the old one instead of being cleared, so anything still
            // holding the old list keeps its contents.
            newPLSModels = new ObservableCollection<PLSModel>();
        }

        /// <summary>
        /// Method takes training inputs from existing PLS model returns gH values
        /// All factors with discordance values gH and nH
        /// </summary>
        /// <returns></returns>
        private HValues getHValues(PartialLeastSquaresAnalysis pls, double[][] inputs, int factors, int startfactors)
        {
            HValues hValues = default(HValues);
            hValues.gH = new double[inputs.GetLength(0)];   // gH discordance value for each spectrum
            hValues.gHs = new double[inputs.GetLength(0)][]; // 2D array used for creating a gH value with different factor selections
            for (int f = 0; f < inputs.GetLength(0); f++) hValues.gHs[f] = new double[factors];

            double[][] s;
            double[] gx;
            double[] gxy;

            s = new double[inputs.GetLength(0)][];
            gx = new double[inputs.GetLength(0)];
            gxy = new double[factors];

            // Scores must be taken one factor at a time. Factor f is read from the residual left
            // after removing factors 0..f-1, so swapping the two inner loops changes every score
            // after the first.
            for (int j = 0; j < inputs.GetLength(0); j++)     //spectrum
            {
                s[j] = new double[factors];
                for (int f = 0; f < factors; f++)
                {
                    // LV calculation
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        s[j][f] += inputs[j][i] * pls.Weights[i][f];   // Extact first score vectors
                    }

                    // eliminate effect of LV on original data (Wold et al., this is what NIPALS is doing)
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        inputs[j][i] = inputs[j][i] - s[j][f] * pls.Factors.ElementAt(f).IndependentLatentVectors[i];   // "Deflation" - elimination of LV effect from x-matrix
                    }
                }

            }
            for (int f = 0; f < factors; f++)   // stdev of t scores for each factor
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    gxy[f] = gxy[f] + s[j][f] * s[j][f];     // Denominator value
                }
                // Mean squared score per factor over all spectra. It is zero when there are no
                // rows or a factor's scores are all zero, and the divisions below then give NaN or
                // Infinity.
                gxy[f] = gxy[f] / inputs.GetLength(0);
            }
            for (int j = 0; j < inputs.GetLength(0); j++)    // calculate (gH) of each spectrum
            {
                for (int f = 0; f < factors; f++)  // Add Fsec for each ftrue
                {
                    // gHs[j][f] is the running mean of squared scaled scores over factors 0..f.
                    // For example, scaled squares 2 and 4 give gHs 2 and then 3.
                    gx[j] = gx[j] + s[j][f] * s[j][f] / gxy[f];     // numerator
                    hValues.gHs[j][f] = gx[j] / (f + 1);
                }
                // gx is reused, so it must be reset before summing only the chosen factor range.
                gx[j] = 0;
                for (int f = startfactors - 1; f < factors; f++)  // Add Fsec for each ftrue
                {
                    gx[j] = gx[j] + s[j][f] * s[j][f] / gxy[f];     // numerator
                }
                // For example, startfactors 2 and factors 3 averages the terms of factors 1 and 2,
                // so the count is 2.
                gx[j] = gx[j] / (factors - startfactors + 1);
                hValues.gH[j] = gx[j];
            }
            return hValues;
        }
        /// <summary>
        /// Method takes training and testing inputs from existing PLS model returns gH and nH values
        /// All factors with discordance values gH and nH
        /// </summary>
        /// <returns></returns>
        private HValues getHValues(PartialLeastSquaresAnalysis pls, double[][] inputt, double[][] inputs, int factors, int startfactors)
        {
            HValues hValues = default(HValues);
            hValues.gH = new double[inputt.GetLength(0)]; // training gH values for all spectra
            hValues.gHs = new double[inputt.GetLength(0)][];  // all values for gH spectrum[training] factor value
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.gHs[f] = new double[factors];

            hValues.nH = new double[inputt.GetLength(0)][];  // 10 nearest neighbors (nH) of training vs testing spectra
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.nH[f] = new double[10];

            hValues.nN = new int[inputt.GetLength(0)][];  // 10 nearest neighbor (nHs) testing spectrum indices
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.nN[f] = new int[10];

            hValues.nHs = new double[inputt.GetLength(0)][];  // 10 nearest neighbors (nH) of training vs testing spectra
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.nHs[f] = new double[factors];

            double[][] s;
            double[] gx;
            double[] gxy;

            double[][] tscore;

            s = new double[inputt.GetLength(0)][];
            gx = new double[inputt.GetLength(0)];
            gxy = new double[factors];

            for (int j = 0; j < inputt.GetLength(0); j++)     //spectrum
            {
                s[j] = new double[factors];
                for (int f = 0; f < factors; f++)
                {
                    // LV calculation
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        s[j][f] += inputt[j][i] * pls.Weights[i][f];   // Extact first score vectors
                    }

                    // eliminate effect of LV on original data (Wold et al., this is what NIPALS is doing)
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        inputt[j][i] = inputt[j][i] - s[j][f] * pls.Factors.ElementAt(f).IndependentLatentVectors[i];   // "Deflation" - elimination of LV effect from x-matrix
                    }
                }

            }

            // Test spectra get their scores from the training model's weights and loadings, so
            // both score sets lie in the same factor space.
            tscore = new double[inputs.GetLength(0)][];

            for (int j = 0; j < inputs.GetLength(0); j++)     //spectrum
            {
                tscore[j] = new double[factors];
                for (int f = 0; f < factors; f++)
                {
                    // LV calculation for test data using training data
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        tscore[j][f] += inputs[j][i] * pls.Weights[i][f];   // Extact first score vectors
                    }

                    // eliminate effect of LV on test data
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        inputs[j][i] = inputs[j][i] - tscore[j][f] * pls.Factors.ElementAt(f).IndependentLatentVectors[i];   // "Deflation" - elimination of LV effect from x-matrix
                    }
                }

            }


            // The scale here comes from the test scores, not the training scores s.
            for (int f = 0; f < factors; f++)   // stdev of t scores for each factor
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    gxy[f] = gxy[f] + tscore[j][f] * tscore[j][f];     // Denominator value
                }
                gxy[f] = gxy[f] / inputs.GetLength(0);
            }
            for (int j = 0; j < inputt.GetLength(0); j++)    // calculate (gH) of each spectrum
            {
                double[] temp = new double[factors];
                double sum = 0;
                // The loop starts at 1, so gHs[j][0] and temp[0] stay zero. Each later gHs[j][f]
                // is the running sum of scaled squares from factor 1 to f, divided by f+1.
                for (int f = 1; f < factors; f++)  // Add Fsec for each ftrue
                {
                    temp[f] = temp[f] + s[j][f] * s[j][f] / gxy[f];     // numerator
                    sum = sum + temp[f];
                    hValues.gHs[j][f] = sum / (f + 1);
                }
                for (int f = startfactors - 1; f < factors; f++)  // Add Fsec for each ftrue
                {
                    // In this version gH is the root mean square of the running gHs values over
                    // the chosen range. It is not a mean of the scaled squares as in the
                    // single-set version, so the two versions are not directly comparable.
                    gx[j] = gx[j] + hValues.gHs[j][f] * hValues.gHs[j][f];
                }
                gx[j] = gx[j] / (factors - startfactors + 1);
                hValues.gH[j] = Math.Sqrt(gx[j]);
            }

            for (int j = 0; j < inputt.GetLength(0); j++)    // calculate nH of each spectrum, a search loop
            {
                // 100000 is a sentinel. If no test spectrum qualifies, that value is stored
                // unchanged as the distance.
                double nearestDistance = 100000;
                int ii = 0;
                for (int f = 1; f < factors; f++)
                {
                    nearestDistance = 100000;
                    ii = 0;
                    for (int l = 0; l < inputs.GetLength(0); l++)
                    {
                        double sum = 0;
                        // Scaled squared distance over factors 0..f-1, divided by f+1.
                        for (int m = 0; m < f; m++)
                        {
                            sum = sum + (s[j][m] - tscore[l][m]) * (s[j][m] - tscore[l][m]) / gxy[m];
                        }
                        sum /= f + 1;
                        // Distances at or below 1e-5 are skipped, so a test spectrum identical to
                        // the training spectrum is not taken as its own neighbour in the
                        // per-factor values.
                        if (sum > 0.00001)
                        {
                            if (sum < nearestDistance)
                            {
                                nearestDistance = sum;
                                ii = l;
                            }
                        }
                    }
                    hValues.nHs[j][f] = nearestDistance;
                }
                nearestDistance = 100000;
                ii = 0;
                // The distance over the chosen factor range has no near-zero skip. An identical
                // spectrum in the test set gives nH 0 with its own index.
                for (int l = 0; l < inputs.GetLength(0); l++)
                {
                    double sum = 0;
                    for (int m = startfactors - 1; m < factors; m++)
                    {
                        sum = sum + (s[j][m] - tscore[l][m]) * (s[j][m] - tscore[l][m]) / gxy[m];
                    }
                    if (sum < nearestDistance)
                    {
                        nearestDistance = sum;
                        ii = l;
                    }
                }
                hValues.nH[j][0] = nearestDistance / (factors - startfactors + 1);        // takes the factors > start position - equal to the "sum of squares" of the distance values
                // nN stores an index into the test set inputs, not into the training set.
                hValues.nN[j][0] = ii;
            }

            return hValues;
        }

        /// <summary>
        /// Same as the single-set PartialLeastSquaresAnalysis version, but it reads rectangular
        /// Weights and Loadings matrices from PLShome. The same in-place deflation and the same
        /// rules for factors and startfactors apply.
        /// </summary>
        private HValues getHValues(PLShome pls, double[][] inputs, int factors, int startfactors)
        {
            HValues hValues = default(HValues);
            hValues.gH = new double[inputs.GetLength(0)];   // gH discordance value for each spectrum
            hValues.gHs = new double[inputs.GetLength(0)][]; // 2D array used for creating a gH value with different factor selections
            for (int f = 0; f < inputs.GetLength(0); f++) hValues.gHs[f] = new double[factors];


            double[][] s;
            double[] gx;
            double[] gxy;

            s = new double[inputs.GetLength(0)][];
            gx = new double[inputs.GetLength(0)];
            gxy = new double[factors];

            for (int j = 0; j < inputs.GetLength(0); j++)     //spectrum
            {
                s[j] = new double[factors];
                for (int f = 0; f < factors; f++)
                {
                    // LV calculation
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        s[j][f] += inputs[j][i] * pls.Weights[i, f];   // Extact first score vectors
                    }

                    // eliminate effect of LV on original data (Wold et al., this is what NIPALS is doing)
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        inputs[j][i] = inputs[j][i] - s[j][f] * pls.Loadings[i, f];   // "Deflation" - elimination of LV effect from x-matrix
                    }
                }

            }
            for (int f = 0; f < factors; f++)   // stdev of t scores for each factor
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    gxy[f] = gxy[f] + s[j][f] * s[j][f];     // Denominator value
                }
                gxy[f] = gxy[f] / inputs.GetLength(0);
            }
            for (int j = 0; j < inputs.GetLength(0); j++)    // calculate (gH) of each spectrum
            {
                for (int f = 0; f < factors; f++)  // Add Fsec for each ftrue
                {
                    // gHs[j][f] is the running mean of scaled squares over factors 0..f. For
                    // example, scaled squares 2 and 4 give 2 and then 3.
                    gx[j] = gx[j] + s[j][f] * s[j][f] / gxy[f];     // numerator
                    hValues.gHs[j][f] = gx[j] / (f + 1);
                }
                // Reset so gH covers only factors startfactors-1 .. factors-1.
                gx[j] = 0;
                for (int f = startfactors - 1; f < factors; f++)  // Add Fsec for each ftrue
                {
                    gx[j] = gx[j] + s[j][f] * s[j][f] / gxy[f];     // numerator
                }
                gx[j] = gx[j] / (factors - startfactors + 1);
                hValues.gH[j] = gx[j];
            }
            return hValues;
        }
        /// <summary>
        /// Method takes training and testing inputs from existing PLS model returns gH and nH values
        /// All factors with discordance values gH and nH
        /// </summary>
        /// <returns></returns>
        private HValues getHValues(PLShome pls, double[][] inputt, double[][] inputs, int factors, int startfactors)
        {
            HValues hValues = default(HValues);
            hValues.gH = new double[inputt.GetLength(0)]; // training gH values for all spectra
            hValues.gHs = new double[inputt.GetLength(0)][];  // all values for gH spectrum[training] factor value
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.gHs[f] = new double[factors];

            hValues.nH = new double[inputt.GetLength(0)][];  // 10 nearest neighbors (nH) of training vs testing spectra
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.nH[f] = new double[10];

            hValues.nN = new int[inputt.GetLength(0)][];  // 10 nearest neighbor (nH) testing spectrum indices
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.nN[f] = new int[10];

            hValues.nHs = new double[inputt.GetLength(0)][];  // 10 nearest neighbors (nH) of training vs testing spectra
            for (int f = 0; f < inputt.GetLength(0); f++) hValues.nHs[f] = new double[factors];

            double[][] s;
            double[] gx;
            double[] gxy;

            double[][] tscore;

            s = new double[inputt.GetLength(0)][];
            gx = new double[inputt.GetLength(0)];
            gxy = new double[factors];

            for (int j = 0; j < inputt.GetLength(0); j++)     //spectrum
            {
                s[j] = new double[factors];
                for (int f = 0; f < factors; f++)
                {
                    // LV calculation
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        s[j][f] += inputt[j][i] * pls.Weights[i, f];   // Extact first score vectors
                    }

                    // eliminate effect of LV on original data (Wold et al., this is what NIPALS is doing)
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        inputt[j][i] = inputt[j][i] - s[j][f] * pls.Loadings[i, f];   // "Deflation" - elimination of LV effect from x-matrix
                    }
                }

            }

            tscore = new double[inputs.GetLength(0)][];

            for (int j = 0; j < inputs.GetLength(0); j++)     //spectrum
            {
                tscore[j] = new double[factors];
                for (int f = 0; f < factors; f++)
                {
                    // LV calculation using testing data using training model
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        tscore[j][f] += inputs[j][i] * pls.Weights[i, f];   // Extact first score vectors
                    }

                    // eliminate effect of LV on test data
                    for (int i = 0; i < pls.NumberOfInputs; i++)
                    {
                        inputs[j][i] = inputs[j][i] - tscore[j][f] * pls.Loadings[i, f];   // "Deflation" - elimination of LV effect from x-matrix
                    }
                }

            }


            // A test-derived scale is used for the training gH and for both nearest-neighbour
            // distances, so all three share one scale.
            for (int f = 0; f < factors; f++)   // stdev of t scores for each factor
            {
                for (int j = 0; j < inputs.GetLength(0); j++)
                {
                    gxy[f] = gxy[f] + tscore[j][f] * tscore[j][f];     // Denominator value
                }
                gxy[f] = gxy[f] / inputs.GetLength(0);
            }
            // creates a single best "gH" value at the end for calibration set
            for (int j = 0; j < inputt.GetLength(0); j++)    // calculate (gH) of each spectrum
            {
                double[] temp = new double[factors];
                double sum = 0;
                // gHs[j][0] stays zero because this loop starts at factor 1.
                for (int f = 1; f < factors; f++)  // Add Fsec for each ftrue
                {
                    temp[f] = temp[f] + s[j][f] * s[j][f] / gxy[f];     // numerator
                    sum = sum + temp[f];
                    hValues.gHs[j][f] = sum / (f + 1);
                }
                for (int f = startfactors - 1; f < factors; f++)  // Add Fsec for each ftrue
                {
                    gx[j] = gx[j] + hValues.gHs[j][f] * hValues.gHs[j][f];
                }
                gx[j] = gx[j] / (factors - startfactors + 1);
                // Root mean square of the running gHs values. For example, startfactors 2, factors
                // 3 and gHs 3 and 5 give sqrt((9+25)/2), about 4.12.
                hValues.gH[j] = Math.Sqrt(gx[j]);
            }

            for (int j = 0; j < inputt.GetLength(0); j++)    // calculate nH of each spectrum, a search loop
            {
                double nearestDistance = 100000;
                int ii = 0;

                // create gHs for each factor
                for (int f = 1; f < factors; f++)
                {
                    nearestDistance = 100000;
                    ii = 0;
                    for (int l = 0; l < inputs.GetLength(0); l++)
                    {
                        // perform gH for each spectrum in testing set
                        double sum = 0;
                        for (int m = 0; m < f; m++)
                        {
                            sum = sum + (s[j][m] - tscore[l][m]) * (s[j][m] - tscore[l][m]) / gxy[m];
                        }
                        sum /= f + 1;
                        // Near-zero distances are ignored so a duplicate spectrum is not picked as
                        // the neighbour. When nothing qualifies, the 100000 sentinel is kept.
                        if (sum > 0.00001)
                        {
                            if (sum < nearestDistance)
                            {
                                nearestDistance = sum;
                                ii = l;

                            }
                        }
                    }
                    hValues.nHs[j][f] = nearestDistance;
                }

                // create a nH value for calibration spectra
                // this does two things: provides a nH value for the given calib spectra
                // it creates testing median distance when testing set is kept separate from training set

                // use a single best gH value for each training set, number of factors are variable
                nearestDistance = 100000;
                ii = 0;
                for (int l = 0; l < inputs.GetLength(0); l++)
                {
                    // same sum of squares of gH_n
                    double sum = 0;
                    for (int m = startfactors - 1; m < factors; m++)
                    {
                        sum = sum + (s[j][m] - tscore[l][m]) * (s[j][m] - tscore[l][m]) / gxy[m];
                    }
                    // Strict less-than keeps the first test spectrum of any tie.
                    if (sum < nearestDistance)
                    {
                        nearestDistance = sum;
                        ii = l;           // this is the nearest neighbor spectrum
                    }
                }
                // Mean scaled squared distance over the chosen factor range. For example, terms 1
                // and 3 over 2 factors give 2.
                hValues.nH[j][0] = nearestDistance / (factors - startfactors + 1);        // takes the factors > start position - equal to the "sum of squares" of the distance values
                hValues.nN[j][0] = ii;

            }

            return hValues;
        }


    }
}
