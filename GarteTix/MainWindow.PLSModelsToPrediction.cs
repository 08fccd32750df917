/*
 * Converts a collection of PLS calibration models into one PredictionNew object whose fields are
 * parallel arrays, where index cc refers to the model at position cc in the collection.
 * Models2nmdl first sizes every per-model array to the collection's count. It then walks the
 * models in order and copies each one's metadata. A model with Eqa_nw above zero also gets its
 * preprocessing codes, scatter and signal correction vectors, calibration sample names and
 * per-factor regression data. Any other model gets only the metadata, its Description as a formula
 * and a factor count of one.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using MathNet.Numerics;
using OxyPlot;
using Brushes = System.Windows.Media.Brushes;
using PlotDLL;
using Accord.Math;
using RDotNet;
using System.Dynamic;
using MathNet.Numerics.LinearAlgebra;
using MahApps.Metro.Controls;
using System.Security.Cryptography;
using Window = System.Windows.Window;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Media.TextFormatting;
using System.Data.SqlTypes;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Windows.Media.Media3D;
using Alligator;
using System.Management;
using System.ComponentModel.Design;
using MathNet.Numerics.Random;
using MathNet.Numerics.LinearAlgebra.Double.Solvers;
using System.ComponentModel.Design.Serialization;
using Renci.SshNet;
using PdfSharpCore.Drawing;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {


        /// <summary>
        /// Builds the PredictionNew for the given models. Jagged slots whose branch does not apply
        /// to a model stay null, and numeric slots stay zero. Later code reading nmdl must check a
        /// model's eqa_nw and scatter codes before touching the jagged arrays at its index.
        /// </summary>
        PredictionNew Models2nmdl(ObservableCollection<PLSModel> plsmodels, bool zeroing)
        {
            PredictionNew nmdl = new PredictionNew();
            // Only a true argument is written here; when zeroing is false the field keeps the
            // value PredictionNew's constructor gives it.
            if (zeroing)
                nmdl.zeroing = true;
            // An empty collection yields zero-length arrays, and the loop below never runs.
            nmdl.nc = plsmodels.Count;
            nmdl.UID = new string[nmdl.nc];
            nmdl.nw = new int[nmdl.nc];
            nmdl.sw = new float[nmdl.nc];
            nmdl.ew = new float[nmdl.nc];
            // Outer arrays are sized per model here, while inner lengths depend on each model's
            // wavelength and factor counts and are filled in the loop.
            nmdl.range = new float[nmdl.nc][];
            nmdl.nw1 = new int[nmdl.nc];
            nmdl.mn = new string[nmdl.nc];
            nmdl.nameeqa = new string[nmdl.nc];
            nmdl.eqaformular = new string[nmdl.nc];
            nmdl.eqa_ns = new int[nmdl.nc];
            nmdl.eqa_nw = new int[nmdl.nc];
            nmdl.scatt = new int[nmdl.nc];
            nmdl.scatt2 = new int[nmdl.nc];
            nmdl.signal = new int[nmdl.nc];
            nmdl.signal2 = new int[nmdl.nc];
            nmdl.fact = new int[nmdl.nc];
            nmdl.factor = new int[nmdl.nc];
            // der and der2 are rectangular with five slots per model, matching the five Der
            // entries copied below.
            nmdl.der = new int[nmdl.nc, 5];
            nmdl.der2 = new int[nmdl.nc, 5];
            nmdl.mscmean = new float[nmdl.nc][];
            nmdl.emsc_vector = new float[nmdl.nc][];
            nmdl.V = new float[nmdl.nc][][];
            nmdl.mscmean2 = new float[nmdl.nc][];
            nmdl.emsc_vector2 = new float[nmdl.nc][];
            nmdl.oi = new char[nmdl.nc][];
            nmdl.eqa_mean = new float[nmdl.nc];
            nmdl.eqa_sec = new float[nmdl.nc][];
            nmdl.eqa_r2 = new float[nmdl.nc][];
            nmdl.eqa_secv = new float[nmdl.nc][];
            nmdl.cvg = new int[nmdl.nc];
            nmdl.b0 = new float[nmdl.nc][];
            nmdl.bs = new float[nmdl.nc][][];
            nmdl.bss = new float[nmdl.nc][][][];
            nmdl.weights = new float[nmdl.nc][][];
            nmdl.loadings = new float[nmdl.nc][][];
            nmdl.calsamples = new string[nmdl.nc][];
            nmdl.cscores = new float[nmdl.nc][][];
            nmdl.pls1mean = new float[nmdl.nc][];
            nmdl.r = new float[nmdl.nc][];
            nmdl.rplsw = new float[nmdl.nc][];
            nmdl.logValue = new bool[nmdl.nc];
            nmdl.transx = new float[nmdl.nc];
            nmdl.bias = new float[nmdl.nc];
            nmdl.slope = new float[nmdl.nc];
            nmdl.Unit = new string[nmdl.nc];
            nmdl.xUnit = new string[nmdl.nc];
            nmdl.yUnit = new string[nmdl.nc];
            nmdl.YMin = new float[nmdl.nc];
            nmdl.YMax = new float[nmdl.nc];
            nmdl.Alligator_version = new string[nmdl.nc];

            // Each iteration fills index cc of every array from the model at the same position, so
            // array order mirrors collection order.
            for (int cc = 0; cc < plsmodels.Count; cc++)
            {
                if (plsmodels.ElementAt(cc).LogValue)
                    nmdl.logValue[cc] = true;
                else
                    nmdl.logValue[cc] = false;
                nmdl.transx[cc] = plsmodels[cc].TransformX;
                nmdl.nameeqa[cc] = plsmodels.ElementAt(cc).Name;
                nmdl.eqa_nw[cc] = plsmodels.ElementAt(cc).Eqa_nw;
                nmdl.mn[cc] = plsmodels.ElementAt(cc).Mn;
                nmdl.UID[cc] = plsmodels.ElementAt(cc).UID;
                nmdl.bias[cc] = (float)plsmodels.ElementAt(cc).Bias_adjustment;
                nmdl.slope[cc] = (float)plsmodels.ElementAt(cc).Slope_adjustment;
                nmdl.Unit[cc] = plsmodels.ElementAt(cc).Unit;
                nmdl.xUnit[cc] = plsmodels.ElementAt(cc).xUnit;
                nmdl.yUnit[cc] = plsmodels.ElementAt(cc).yUnit;
                nmdl.YMin[cc] = plsmodels.ElementAt(cc).Min;
                nmdl.YMax[cc] = plsmodels.ElementAt(cc).Max;
                nmdl.Alligator_version[cc] = plsmodels.ElementAt(cc).Alligator_version;
                // Models with Eqa_nw above zero carry a full regression, and only they get
                // per-factor arrays, preprocessing settings and correction vectors.
                if (nmdl.eqa_nw[cc] > 0)
                {

                    // These outer arrays get one slot per factor, and each slot is filled in the
                    // factor loop further down.
                    nmdl.bs[cc] = new float[plsmodels.ElementAt(cc).factors.Count][];
                    nmdl.bss[cc] = new float[plsmodels.ElementAt(cc).factors.Count][][];
                    nmdl.weights[cc] = new float[plsmodels.ElementAt(cc).factors.Count][];
                    nmdl.loadings[cc] = new float[plsmodels.ElementAt(cc).factors.Count][];
                    // calsamples[cc] stays null when the model has no sample list.
                    if (plsmodels.ElementAt(cc).samples != null)
                        nmdl.calsamples[cc] = new string[plsmodels.ElementAt(cc).samples.Count];
                    if (plsmodels.ElementAt(cc).factors.Count > 1)
                        nmdl.cscores[cc] = new float[plsmodels.ElementAt(cc).factors.Count][];
                    nmdl.eqa_sec[cc] = new float[plsmodels.ElementAt(cc).factors.Count];
                    nmdl.eqa_secv[cc] = new float[plsmodels.ElementAt(cc).factors.Count];
                    nmdl.eqa_r2[cc] = new float[plsmodels.ElementAt(cc).factors.Count];
                    nmdl.b0[cc] = new float[plsmodels.ElementAt(cc).factors.Count];
                    nmdl.r[cc] = new float[plsmodels.ElementAt(cc).factors.Count];
                    // pls1mean and rplsw hold one value per wavelength used by the equation
                    // (Eqa_nw), while oi is sized by the model's full Nw.
                    nmdl.pls1mean[cc] = new float[plsmodels.ElementAt(cc).Eqa_nw];
                    nmdl.rplsw[cc] = new float[plsmodels.ElementAt(cc).Eqa_nw];
                    nmdl.oi[cc] = new char[plsmodels.ElementAt(cc).Nw];
                    nmdl.sw[cc] = plsmodels.ElementAt(cc).Sw;
                    nmdl.ew[cc] = plsmodels.ElementAt(cc).Ew;
                    nmdl.nw[cc] = plsmodels.ElementAt(cc).Nw;
                    // nw1 takes the model's Dc value, not Nw.
                    nmdl.nw1[cc] = plsmodels.ElementAt(cc).Dc;
                    nmdl.cvg[cc] = plsmodels.ElementAt(cc).Cvg;
                    nmdl.range[cc] = plsmodels[cc].Range;
                    nmdl.cscores[cc] = new float[plsmodels.ElementAt(cc).factors.Count][];
                    nmdl.nameeqa[cc] = plsmodels.ElementAt(cc).Name;
                    nmdl.eqa_ns[cc] = plsmodels.ElementAt(cc).Ns;
                    nmdl.eqa_mean[cc] = plsmodels.ElementAt(cc).Mean;
                    nmdl.factor[cc] = plsmodels.ElementAt(cc).Factor;
                    nmdl.scatt[cc] = plsmodels.ElementAt(cc).Scatter;
                    nmdl.scatt2[cc] = plsmodels.ElementAt(cc).Scatter2;
                    nmdl.signal[cc] = plsmodels.ElementAt(cc).Signal;
                    nmdl.signal2[cc] = plsmodels.ElementAt(cc).Signal2;
                    nmdl.fact[cc] = plsmodels.ElementAt(cc).factors.Count;

                    // Der must hold at least five entries, since exactly five are copied.
                    for (int n = 0; n < 5; n++)
                        nmdl.der[cc, n] = plsmodels.ElementAt(cc).Der[n];
                    // Der2 is optional; when it is null the model's der2 row keeps its default
                    // zeros.
                    if (plsmodels.ElementAt(cc).Der2 != null)
                        for (int n = 0; n < 5; n++)
                            nmdl.der2[cc, n] = plsmodels.ElementAt(cc).Der2[n];

                    // Scatter code 4 needs only a mean spectrum. Mscmean is preferred, and when it
                    // is null the first ScatterCorrection vector takes its place.
                    if (nmdl.scatt[cc] == 4)
                    {
                        if (plsmodels.ElementAt(cc).Mscmean != null)
                        {
                            nmdl.mscmean[cc] = plsmodels.ElementAt(cc).Mscmean;
                        }
                        else
                        {
                            nmdl.mscmean[cc] = plsmodels.ElementAt(cc).ScatterCorrection[0];
                        }

                    }
                    // Codes 5 and 8 need both a mean spectrum and an EMSC vector. The null check
                    // looks only at Mscmean, so a model with Mscmean set takes Emscmean as-is.
                    // Otherwise both vectors come from ScatterCorrection entries 0 and 1.
                    if (nmdl.scatt[cc] == 5 || nmdl.scatt[cc] == 8)
                    {
                        if (plsmodels.ElementAt(cc).Mscmean != null)
                        {
                            nmdl.mscmean[cc] = plsmodels.ElementAt(cc).Mscmean;
                            nmdl.emsc_vector[cc] = plsmodels.ElementAt(cc).Emscmean;
                        }
                        else
                        {
                            nmdl.mscmean[cc] = plsmodels.ElementAt(cc).ScatterCorrection[0];
                            nmdl.emsc_vector[cc] = plsmodels.ElementAt(cc).ScatterCorrection[1];
                        }
                    }
                    // Same selection as above for the second preprocessing stage, using Scatter2,
                    // Mscmean2, Emscmean2 and ScatterCorrection2.
                    if (nmdl.scatt2[cc] == 4)
                    {
                        if (plsmodels.ElementAt(cc).Mscmean2 != null)
                        {
                            nmdl.mscmean2[cc] = plsmodels.ElementAt(cc).Mscmean2;
                        }
                        else
                        {
                            nmdl.mscmean2[cc] = plsmodels.ElementAt(cc).ScatterCorrection2[0];
                        }
                    }
                    // The second stage repeats the code 5/8 rule: Mscmean2 decides whether
                    // Emscmean2 or ScatterCorrection2[1] supplies the EMSC vector.
                    if (nmdl.scatt2[cc] == 5 || nmdl.scatt2[cc] == 8)
                    {
                        if (plsmodels.ElementAt(cc).Mscmean2 != null)
                        {
                            nmdl.mscmean2[cc] = plsmodels.ElementAt(cc).Mscmean2;
                            nmdl.emsc_vector2[cc] = plsmodels.ElementAt(cc).Emscmean2;
                        }
                        else
                        {
                            nmdl.mscmean2[cc] = plsmodels.ElementAt(cc).ScatterCorrection2[0];
                            nmdl.emsc_vector2[cc] = plsmodels.ElementAt(cc).ScatterCorrection2[1];
                        }
                    }
                    // Signal code 1 copies each row of SignalCorrection into V[cc]; the row count
                    // comes from GetLength(0).
                    if (nmdl.signal[cc] == 1)
                    {
                        nmdl.V[cc] = new float[plsmodels[cc].SignalCorrection.GetLength(0)][];
                        for (int b = 0; b < plsmodels.ElementAt(cc).SignalCorrection.GetLength(0); b++)
                            nmdl.V[cc][b] = plsmodels.ElementAt(cc).SignalCorrection[b];
                    }
                    if (nmdl.signal2[cc] == 1)
                    {
                        nmdl.V[cc] = new float[plsmodels[cc].SignalCorrection2.GetLength(0)][];
                        for (int b = 0; b < plsmodels.ElementAt(cc).SignalCorrection2.GetLength(0); b++)
                            nmdl.V[cc][b] = plsmodels.ElementAt(cc).SignalCorrection2[b];
                    }
                    // Oi is turned into a character mask over all Nw points: a value of 1 becomes
                    // '1' and anything else '0'. For example, Oi {1,0,2} gives {'1','0','0'}.
                    for (int oici = 0; oici < nmdl.nw[cc]; oici++)
                    {
                        if (plsmodels.ElementAt(cc).Oi[oici] == 1)
                            nmdl.oi[cc][oici] = '1';
                        else
                            nmdl.oi[cc][oici] = '0';
                    }
                    // Sample names are copied in list order, so calsamples[cc][i] matches the i-th
                    // calibration sample.
                    if (plsmodels.ElementAt(cc).samples != null)
                    {
                        for (int i = 0; i < plsmodels.ElementAt(cc).samples.Count; i++)
                        {
                            nmdl.calsamples[cc][i] = plsmodels.ElementAt(cc).samples.ElementAt(i).Name;
                        }
                    }
                    // Real rPLS weights are used only when present and summing above zero. A null
                    // array or a non-positive sum falls back to uniform weights.
                    if (plsmodels.ElementAt(cc).rPLS_w != null && plsmodels.ElementAt(cc).rPLS_w.Sum() > 0)
                    {
                        for (int i = 0; i < nmdl.eqa_nw[cc]; i++)
                        {
                            nmdl.rplsw[cc][i] = (float)plsmodels.ElementAt(cc).rPLS_w[i];
                        }
                    }
                    else
                    {
                        // Uniform fallback: for Eqa_nw of 3 this gives {1, 1, 1}, so the weights
                        // leave the spectrum unscaled.
                        for (int i = 0; i < nmdl.eqa_nw[cc]; i++)
                        {
                            nmdl.rplsw[cc][i] = 1;
                        }
                    }
                    // One pass per PLS factor fills its coefficients, cross-validation coefficient
                    // sets, weights, loadings, scores and fit statistics.
                    for (int f = 0; f < plsmodels.ElementAt(cc).factors.Count; f++)
                    {
                        nmdl.bs[cc][f] = new float[plsmodels.ElementAt(cc).Eqa_nw];
                        // One slot per cross-validation group (Cvg). Slots are filled only by the
                        // inner loop below.
                        nmdl.bss[cc][f] = new float[plsmodels.ElementAt(cc).Cvg][];
                        nmdl.weights[cc][f] = new float[plsmodels.ElementAt(cc).Eqa_nw];
                        nmdl.loadings[cc][f] = new float[plsmodels.ElementAt(cc).Eqa_nw];


                        // Score arrays for every factor are sized by the first factor's Scores
                        // length, so each factor's Scores must be at least that long. A model with
                        // one factor, or without scores, gets a single zero placeholder instead.
                        if (plsmodels.ElementAt(cc).factors.Count > 1 && plsmodels.ElementAt(cc).factors[0].Scores != null)
                            nmdl.cscores[cc][f] = new float[plsmodels.ElementAt(cc).factors[0].Scores.Length];
                        else
                            nmdl.cscores[cc][f] = new float[1];

                        nmdl.eqa_sec[cc][f] = plsmodels.ElementAt(cc).factors.ElementAt(f).Sec;
                        nmdl.eqa_secv[cc][f] = plsmodels.ElementAt(cc).factors.ElementAt(f).Rmsecv;
                        nmdl.eqa_r2[cc][f] = plsmodels.ElementAt(cc).factors.ElementAt(f).R2;
                        nmdl.b0[cc][f] = plsmodels.ElementAt(cc).factors.ElementAt(f).B0;
                        // Cross-validation coefficients are taken only when Cvg exceeds 1 and the
                        // factor has an entry for group h. For example, Cvg 5 with bs.Count 3
                        // fills slots 0 to 2 and leaves 3 and 4 null, and Cvg 1 leaves its single
                        // slot null.
                        for (int h = 0; h < plsmodels.ElementAt(cc).Cvg; h++)
                        {
                            if (plsmodels.ElementAt(cc).Cvg > 1 && plsmodels.ElementAt(cc).factors.ElementAt(f).bs.Count > h)
                                nmdl.bss[cc][f][h] = plsmodels.ElementAt(cc).factors.ElementAt(f).bs.ElementAt(h).B;
                        }
                        // Replaces the array allocated above with the factor's own B, so its
                        // length is B's length rather than Eqa_nw.
                        nmdl.bs[cc][f] = plsmodels.ElementAt(cc).factors.ElementAt(f).B;

                        // Weights, Loadings and XMean must each have at least Eqa_nw entries.
                        // pls1mean does not depend on f and receives the same XMean values on each
                        // factor pass.
                        for (int i = 0; i < nmdl.eqa_nw[cc]; i++)
                        {
                            nmdl.weights[cc][f][i] = (float)plsmodels.ElementAt(cc).factors.ElementAt(f).Weights[i];
                            nmdl.loadings[cc][f][i] = (float)plsmodels.ElementAt(cc).factors.ElementAt(f).Loadings[i];
                            nmdl.pls1mean[cc][i] = (float)plsmodels.ElementAt(cc).XMean[i];
                        }
                        // Scores are copied only under the same condition that sized cscores with
                        // full length, so the single-element placeholder is never indexed past 0.
                        if (plsmodels.ElementAt(cc).factors.Count > 1 && plsmodels.ElementAt(cc).factors[0].Scores != null)
                        {
                            for (int i = 0; i < plsmodels.ElementAt(cc).factors[0].Scores.Length; i++)
                            {
                                nmdl.cscores[cc][f][i] = (float)plsmodels.ElementAt(cc).factors.ElementAt(f).Scores[i];
                            }
                        }
                        // r stores the reciprocal of the factor's PLSSS, so a PLSSS of 4 gives
                        // 0.25.
                        nmdl.r[cc][f] = (float)(1 / plsmodels.ElementAt(cc).factors.ElementAt(f).PLSSS);
                    }
                }
                else
                {
                    // Models without equation wavelengths are formula-based: the Description text
                    // becomes the formula, and fact and factor are both set to 1. Their jagged
                    // regression arrays stay null.
                    nmdl.eqaformular[cc] = plsmodels.ElementAt(cc).Description;
                    nmdl.fact[cc] = 1;
                    nmdl.factor[cc] = 1;
                }

            }
            // The returned object holds entries for every input model, in input order.
            return nmdl;
        }
    }
}
