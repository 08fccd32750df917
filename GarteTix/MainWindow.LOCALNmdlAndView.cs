using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;
using MahApps.Metro.Controls;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Annotations;


#pragma warning disable CS8600 // Converting null literal or possible null value to non-nullable type.
#pragma warning disable CS8601 // Possible null reference assignment.
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8603 // Possible null reference return.
#pragma warning disable CS8604 // Possible null reference argument.
#pragma warning disable CS8605 // Unboxing a possibly null value.
#pragma warning disable CS8606 // Possible null reference assignment to iteration variable.
#pragma warning disable CS8618 // Non-nullable variable must contain a non-null value when exiting constructor. Consider declaring it as nullable.

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Builds the prediction bundle from the local models. Every per-model array is indexed by
        /// the model's position l in the collection, and all of them have length nc.
        /// </summary>
        private PredictionNew LOCALModels2nmdl(ObservableCollection<LOCALModel> localmodels)
        {
            // Taken from the first model only, so an empty collection throws here before anything
            // is built.
            wnw = localmodels.ElementAt(0).Nw;

            PredictionNew tmp = new PredictionNew();
            if (myZeroing.IsChecked == true) tmp.zeroing = true;
            tmp.pathname = pathname;
            tmp.nc = localmodels.Count;
            tmp.nw = new int[tmp.nc];
            tmp.nw1 = new int[tmp.nc];
            tmp.sw = new float[tmp.nc];
            tmp.ew = new float[tmp.nc];
            tmp.range = new float[tmp.nc][];
            tmp.l_db = new Spectra[tmp.nc];
            tmp.weights = new float[tmp.nc][][];
            tmp.pls1mean = new float[tmp.nc][];
            tmp.rserie = new Serie[tmp.nc];
            tmp.rfactor = new float[tmp.nc];
            tmp.mn = new string[tmp.nc];
            tmp.nameeqa = new string[tmp.nc];
            tmp.eqa_ns = new int[tmp.nc];
            tmp.eqa_nw = new int[tmp.nc];
            tmp.scatt = new int[tmp.nc];
            tmp.scatt2 = new int[tmp.nc];
            tmp.signal = new int[tmp.nc];
            tmp.signal2 = new int[tmp.nc];
            tmp.NoSamples = new int[tmp.nc];
            tmp.SelectionRule = new int[tmp.nc];
            tmp.StartFactor = new int[tmp.nc];
            tmp.StopFactor = new int[tmp.nc];
            tmp.FStartFactor = new int[tmp.nc];
            tmp.FStopFactor = new int[tmp.nc];
            tmp.OutlierPasses = new int[tmp.nc];
            tmp.TOutlier = new double[tmp.nc];
            tmp.HOutlier = new double[tmp.nc];
            tmp.der = new int[tmp.nc, 5];
            tmp.der2 = new int[tmp.nc, 5];
            tmp.mscmean = new float[tmp.nc][];
            tmp.emsc_vector = new float[tmp.nc][];
            tmp.rf = new int[tmp.nc];
            tmp.eqa_mean = new float[tmp.nc];
            tmp.eqa_sec = new float[tmp.nc][];
            tmp.eqa_r2 = new float[tmp.nc][];
            tmp.eqa_secv = new float[tmp.nc][];
            tmp.b0 = new float[tmp.nc][];
            tmp.bs = new float[tmp.nc][][];
            tmp.weights = new float[tmp.nc][][];
            tmp.loadings = new float[tmp.nc][][];
            tmp.calsamples = new string[tmp.nc][];
            tmp.cscores = new float[tmp.nc][][];
            tmp.pls1mean = new float[tmp.nc][];
            tmp.r = new float[tmp.nc][];
            tmp.factor = new int[tmp.nc];
            tmp.UID = new string[tmp.nc];
            tmp.variables = new string[tmp.nc][];
            tmp.bias = new float[tmp.nc];
            tmp.slope = new float[tmp.nc];
            tmp.xUnit = new string[tmp.nc];
            tmp.yUnit = new string[tmp.nc];
            tmp.Unit = new string[tmp.nc];
            tmp.YMin = new float[tmp.nc];
            tmp.YMax = new float[tmp.nc];
            tmp.subtype = new string[tmp.nc];

            for (int l = 0; l < localmodels.Count; l++)
            {
                tmp.sw[l] = localmodels.ElementAt(l).Sw;
                tmp.ew[l] = localmodels.ElementAt(l).Ew;
                tmp.nw[l] = localmodels.ElementAt(l).Nw;
                tmp.nw1[l] = localmodels.ElementAt(l).Dc;
                tmp.mn[l] = localmodels.ElementAt(l).Mn;
                tmp.rf[l] = localmodels.ElementAt(l).Rf;
                tmp.range[l] = localmodels.ElementAt(l).Range;
                tmp.variables[l] = localmodels.ElementAt(l).Variables;
                tmp.mscmean[l] = new float[localmodels.ElementAt(l).Nw];
                tmp.emsc_vector[l] = new float[localmodels.ElementAt(l).Nw];
                tmp.bias[l] = (float)localmodels.ElementAt(l).Bias_adjustment;
                tmp.slope[l] = (float)localmodels.ElementAt(l).Slope_adjustment;
                tmp.eqa_secv[l] = new float[1];
                tmp.eqa_r2[l] = new float[1];

                tmp.YMin[l] = localmodels.ElementAt(l).Min;
                tmp.YMax[l] = localmodels.ElementAt(l).Max;

                // The Source text decides where the model's spectra come from. PLS is tested
                // before PCA, and anything else falls through to the raw series.
                if (localmodels.ElementAt(l).Source.Contains("(PLS scores)"))
                {
                    for (int p = 0; p < plsmodels.Count; p++)
                    {
                        // Models are matched by UID against the local model's Database. If several
                        // match, the last one wins. If none match, the PLS fields for this model
                        // stay null.
                        if (plsmodels.ElementAt(p).UID == localmodels.ElementAt(l).Database)
                        {
                            aktiveplsmodel = plsmodels.ElementAt(p);
                            tmp.weights[l] = new float[aktiveplsmodel.factors.Count][];
                            tmp.loadings[l] = new float[aktiveplsmodel.factors.Count][];
                            tmp.pls1mean[l] = new float[aktiveplsmodel.Eqa_nw];
                            tmp.r[l] = new float[aktiveplsmodel.factors.Count];
                            tmp.factor[l] = aktiveplsmodel.Factor;

                            // The PLS scores are repackaged as a Serie in which each factor acts
                            // as one wavelength. For example, 5 factors give Sw = 1, Ew = 5 and Nw
                            // = 5.
                            Serie newpls = new Serie();
                            newpls.Created = DateTime.Now;
                            newpls.Sw = 1;
                            newpls.Ew = aktiveplsmodel.factors.Count;
                            newpls.Nw = aktiveplsmodel.factors.Count;
                            newpls.Mn = aktiveplsmodel.Mn;
                            newpls.Name = aktiveplsmodel.Name + " (PLS scores)";
                            newpls.Description = "PLS scores from " + aktiveplsmodel.UID;
                            newpls.UID = aktiveplsmodel.UID;

                            Constituent conc = new Constituent();
                            conc.Name = aktiveplsmodel.Name;
                            conc.Unit = aktiveplsmodel.Unit;
                            conc.Active = true;
                            newpls.constituents.Add(conc);

                            for (int s = 0; s < aktiveplsmodel.samples.Count; s++)
                            {
                                Sample sample = new Sample();
                                sample.Name = aktiveplsmodel.samples.ElementAt(s).Name;
                                sample.Id = aktiveplsmodel.samples.ElementAt(s).Id;
                                sample.Spect = new float[aktiveplsmodel.factors.Count];
                                for (int s1 = 0; s1 < aktiveplsmodel.factors.Count; s1++)
                                    sample.Spect[s1] = (float)aktiveplsmodel.factors.ElementAt(s1).Scores.ElementAt(s);
                                // Holds one lab value, for the model's own constituent only. It
                                // stays 0 when no constituent name matches.
                                sample.Lab = new float[1];
                                for (int l1 = 0; l1 < aktiveplsmodel.samples.ElementAt(s).Labs.Length; l1++)
                                    if (aktiveplsmodel.samples.ElementAt(s).Constituents[l1] == aktiveplsmodel.Name)
                                        sample.Lab[0] = (float)aktiveplsmodel.samples.ElementAt(s).Labs[l1];

                                newpls.samples.Add(sample);
                            }
                            tmp.l_db[l] = Serie2spc(newpls);

                            for (int f = 0; f < aktiveplsmodel.factors.Count; f++)
                            {
                                tmp.weights[l][f] = new float[aktiveplsmodel.Eqa_nw];
                                tmp.loadings[l][f] = new float[aktiveplsmodel.Eqa_nw];
                                for (int b = 0; b < aktiveplsmodel.Eqa_nw; b++)
                                {
                                    tmp.weights[l][f][b] = (float)aktiveplsmodel.factors.ElementAt(f).Weights[b];
                                    tmp.loadings[l][f][b] = (float)aktiveplsmodel.factors.ElementAt(f).Loadings[b];
                                }
                                // Stores the reciprocal of PLSSS, so a PLSSS of 4 gives 0.25. A
                                // PLSSS of 0 gives infinity.
                                tmp.r[l][f] = (float)(1.0d / aktiveplsmodel.factors.ElementAt(f).PLSSS);
                            }

                            for (int b = 0; b < aktiveplsmodel.Eqa_nw; b++)
                            {
                                tmp.pls1mean[l][b] = (float)aktiveplsmodel.XMean[b];
                            }
                        }
                    }
                }
                else if (localmodels.ElementAt(l).Source.Contains("(PCA scores)"))
                {
                    for (int p = 0; p < pcamodels.Count; p++)
                    {
                        if (pcamodels.ElementAt(p).UID == localmodels.ElementAt(l).Database)
                        {
                            PCAModel tpm = pcamodels.ElementAt(p);
                            // For PCA sources these replace the range, wavelength count and Mn
                            // just copied from the local model.
                            tmp.sw[l] = tpm.Sw;
                            tmp.ew[l] = tpm.Ew;
                            tmp.nw[l] = tpm.Nw;
                            tmp.mn[l] = tpm.Mn;
                            tmp.factor[l] = tpm.Factor;

                            // The pca* fields are single values rather than per-model arrays, so a
                            // later PCA-sourced model overwrites them.
                            tmp.pcascatt = tpm.Scatter;
                            tmp.pcader = tpm.Der;
                            // A mean is kept only when it has more than one element. Null stays
                            // null, and length 0 or 1 becomes null.
                            if (tpm.Mscmean == null) tmp.pcamscmean = tpm.Mscmean;
                            else if (tpm.Mscmean.Length > 1) tmp.pcamscmean = tpm.Mscmean;
                            else tmp.pcamscmean = null;
                            if (tpm.Emscmean == null) tmp.pcaemscmean = tpm.Emscmean;
                            else if (tpm.Emscmean.Length > 1) tmp.pcaemscmean = tpm.Emscmean;
                            else tmp.pcaemscmean = null;

                            // The scatter means apply only to scatter types 4 and 5. For any other
                            // type they are dropped even when present.
                            if (tpm.Scatter != 4 && tpm.Scatter != 5)
                            {
                                tmp.pcamscmean = null;
                                tmp.pcaemscmean = null;
                            }

                            tmp.Eigenvalues = new float[tpm.factors.Count];
                            // This replaces the whole weights array. Its shape is
                            // [factor][wavelength][1], with one value per innermost array.
                            tmp.weights = new float[tpm.factors.Count][][];
                            tmp.rmsepx = new float[tpm.factors.Count];
                            for (int pc1 = 0; pc1 < tpm.XMean.Length; pc1++)
                            {
                                tmp.pcamean[pc1] = (float)tpm.XMean[pc1];
                            }
                            for (int pc1 = 0; pc1 < tpm.XSd.Length; pc1++)
                            {
                                tmp.pcasd[pc1] = (float)tpm.XSd[pc1];
                            }

                            for (int f = 0; f < tpm.factors.Count; f++)
                            {
                                tmp.weights[f] = new float[tpm.factors.ElementAt(f).Weights.Length][];
                                // pcafactor is set to the model's Factor if any factor is flagged
                                // Selected. It is not set to the index of that factor.
                                if (tpm.factors.ElementAt(f).Selected) tmp.pcafactor = tpm.Factor;
                                tmp.rmsepx[f] = (float)tpm.factors.ElementAt(f).RMSEPX;
                                tmp.Eigenvalues[f] = (float)tpm.factors.ElementAt(f).Eigenvalue;
                                for (int b = 0; b < tpm.factors.ElementAt(f).Weights.Length; b++)
                                {
                                    tmp.weights[f][b] = new float[1];
                                    tmp.weights[f][b][0] = (float)tpm.factors.ElementAt(f).Weights[b];
                                }
                            }
                            // Oi is turned into '0'/'1' characters, where any nonzero entry
                            // becomes '1'.
                            tmp.pcaoi = new char[tpm.Nw];
                            for (int c = 0; c < tpm.Oi.Length; c++)
                            {
                                tmp.pcaoi[c] = '0';
                                if (tpm.Oi[c] != 0)
                                    tmp.pcaoi[c] = '1';
                            }
                            tmp.calsamples[l] = new string[tpm.Ns];
                            // Calibration scores have one row per sample and one column per
                            // factor.
                            tmp.cscores[l] = new float[tpm.Ns][];
                            for (int s = 0; s < tpm.Ns; s++)
                            {
                                tmp.calsamples[l][s] = tpm.samples.ElementAt(s).Name;
                                tmp.cscores[l][s] = new float[tpm.factors.Count];
                                for (int f = 0; f < tpm.factors.Count; f++)
                                {
                                    tmp.cscores[l][s][f] = (float)tpm.factors.ElementAt(f).Scores.ElementAt(s);
                                }
                            }

                            Serie newpca = new Serie();
                            newpca.Created = DateTime.Now;
                            newpca.Sw = 1;
                            newpca.Ew = tpm.factors.Count;
                            newpca.Nw = tpm.factors.Count;
                            newpca.Mn = tpm.Mn;
                            newpca.Name = tpm.Name + " (PCA scores)";
                            newpca.Description = "PCA scores from " + tpm.UID;
                            newpca.UID = tpm.UID;

                            // Unlike the PLS path, every PCA constituent is carried over, and lab
                            // values map one to one by index.
                            for (int c = 0; c < tpm.constituents.Count; c++)
                            {
                                Constituent conc = new Constituent();
                                conc.Name = tpm.constituents[c].Name;
                                conc.Unit = tpm.constituents[c].Unit;
                                conc.Active = true;
                                newpca.constituents.Add(conc);
                            }

                            for (int s = 0; s < tpm.samples.Count; s++)
                            {
                                Sample sample = new Sample();
                                sample.Name = tpm.samples.ElementAt(s).Name;
                                sample.Id = tpm.samples.ElementAt(s).Id;
                                sample.Spect = new float[tpm.factors.Count];
                                for (int f = 0; f < tpm.factors.Count; f++)
                                    sample.Spect[f] = (float)(tpm.factors.ElementAt(f).Scores.ElementAt(s));
                                sample.Lab = new float[tpm.constituents.Count];
                                for (int l1 = 0; l1 < tpm.samples.ElementAt(s).Labs.Length; l1++)
                                    sample.Lab[l1] = (float)tpm.samples.ElementAt(s).Labs[l1];
                                newpca.samples.Add(sample);
                            }
                            tmp.l_db[l] = Serie2spc(newpca);
                        }
                    }
                }
                else
                {
                    for (int s = 0; s < series.Count; s++)
                    {
                        if (series.ElementAt(s).UID == localmodels.ElementAt(l).Database &&
                           series.ElementAt(s).Nc > 0)
                        {
                            // When a model uses the same Database as the model just before it,
                            // null is stored, so the spectra go into the bundle once. Only the
                            // immediate predecessor is compared, so models must be grouped by
                            // Database for this to work.
                            if (l > 0 &&
                                localmodels.ElementAt(l).Database == localmodels.ElementAt(l - 1).Database)
                                tmp.l_db[l] = null;
                            else
                                tmp.l_db[l] = Serie2spc(series.ElementAt(s));
                        }
                    }
                }

                for (int s = 0; s < series.Count; s++)
                {
                    if (localmodels.ElementAt(l).RepUID != null &&
                        series.ElementAt(s).UID == localmodels.ElementAt(l).RepUID)
                    {
                        // The same de-duplication is applied to repeat sets. The RFactor is still
                        // recorded for every model.
                        if (l > 0 &&
                            localmodels.ElementAt(l).RepeatSet == localmodels.ElementAt(l - 1).RepeatSet)
                            tmp.rserie[l] = null;
                        else
                            tmp.rserie[l] = series.ElementAt(s);
                        tmp.rfactor[l] = localmodels.ElementAt(l).RFactor;
                    }
                }

                tmp.nameeqa[l] = localmodels.ElementAt(l).Name;
                tmp.eqa_ns[l] = localmodels.ElementAt(l).Ns;
                tmp.eqa_mean[l] = localmodels.ElementAt(l).Mean;
                tmp.StartFactor[l] = localmodels.ElementAt(l).StartFactor;
                tmp.StopFactor[l] = localmodels.ElementAt(l).StopFactor;
                tmp.FStartFactor[l] = localmodels.ElementAt(l).FStartFactor;
                tmp.FStopFactor[l] = localmodels.ElementAt(l).FStopFactor;
                tmp.NoSamples[l] = localmodels.ElementAt(l).NoSamples;
                tmp.SelectionRule[l] = localmodels.ElementAt(l).SelectionRule;
                tmp.OutlierPasses[l] = localmodels.ElementAt(l).OutlierPasses;
                tmp.TOutlier[l] = (float)localmodels.ElementAt(l).TOutlier;
                tmp.HOutlier[l] = (float)localmodels.ElementAt(l).HOutlier;
                tmp.eqa_nw[l] = localmodels.ElementAt(l).Eqa_nw;
                tmp.scatt[l] = localmodels.ElementAt(l).Scatter;
                tmp.scatt2[l] = localmodels.ElementAt(l).Scatter2;
                tmp.signal[l] = localmodels.ElementAt(l).Signal;
                tmp.signal2[l] = localmodels.ElementAt(l).Signal2;

                tmp.Unit[l] = localmodels.ElementAt(l).Unit;
                tmp.xUnit[l] = localmodels.ElementAt(l).xUnit;
                tmp.yUnit[l] = localmodels.ElementAt(l).yUnit;

                tmp.eqa_secv[l][0] = localmodels[l].Rmsep;
                tmp.eqa_r2[l][0] = localmodels[l].R2;

                tmp.subtype[l] = localmodels[l].SubType;

                // Der must hold at least 5 entries.
                for (int p = 0; p < 5; p++)
                    tmp.der[l, p] = localmodels.ElementAt(l).Der[p];
                // When Der2 is null, der2 stays all zeros for this model.
                if (localmodels.ElementAt(l).Der2 != null)
                {
                    for (int p = 0; p < 5; p++)
                        tmp.der2[l, p] = localmodels.ElementAt(l).Der2[p];
                }

                // Scatter type 4 prefers the stored Mscmean and falls back to the first
                // ScatterCorrection vector.
                if (tmp.scatt[l] == 4) // MSC
                {
                    if (localmodels.ElementAt(l).Mscmean != null)
                    {
                        tmp.mscmean[l] = localmodels.ElementAt(l).Mscmean;
                    }
                    else
                    {
                        tmp.mscmean[l] = localmodels.ElementAt(l).ScatterCorrection[0];
                    }
                }
                // Types 5 and 8 need both a mean and an EMSC vector, taken from the same source so
                // they stay paired.
                if (tmp.scatt[l] == 5 || tmp.scatt[l] == 8)  // EMSC
                {
                    if (localmodels.ElementAt(l).Mscmean != null)
                    {
                        tmp.mscmean[l] = localmodels.ElementAt(l).Mscmean;
                        tmp.emsc_vector[l] = localmodels.ElementAt(l).Emscmean;
                    }
                    else
                    {
                        tmp.mscmean[l] = localmodels.ElementAt(l).ScatterCorrection[0];
                        tmp.emsc_vector[l] = localmodels.ElementAt(l).ScatterCorrection[1];
                    }
                }

                if (tmp.scatt2[l] == 4) // MSC
                {
                    tmp.mscmean2[l] = localmodels.ElementAt(l).ScatterCorrection2[0];
                }
                if (tmp.scatt2[l] == 5 || tmp.scatt2[l] == 8)  // EMSC
                {
                    tmp.mscmean2[l] = localmodels.ElementAt(l).ScatterCorrection2[0];
                    tmp.emsc_vector2[l] = localmodels.ElementAt(l).ScatterCorrection2[1];
                }

                if (tmp.signal[l] == 1)  // doSignal
                {
                    tmp.V[l] = new float[localmodels[l].SignalCorrection.GetLength(0)][];
                    for (int w = 0; w < localmodels.ElementAt(l).SignalCorrection.GetLength(0); w++)
                        tmp.V[l][w] = localmodels.ElementAt(l).SignalCorrection[w];
                }
                // This writes into the same V[l] as the first signal step, so when both are
                // enabled the second correction is the one kept.
                if (tmp.signal2[l] == 1)  // doSignal
                {
                    tmp.V[l] = new float[localmodels[l].SignalCorrection2.GetLength(0)][];
                    for (int w = 0; w < localmodels.ElementAt(l).SignalCorrection2.GetLength(0); w++)
                        tmp.V[l][w] = localmodels.ElementAt(l).SignalCorrection2[w];
                }
            }

            return tmp;
        }


        /// <summary>
        /// Opens the bundle's report file through Process.Start. Any failure is logged and shown as
        /// a warning, and nothing is rethrown.
        /// </summary>
        private void OnDetailLOCAL(object sender, EventArgs e)
        {
            Process p = new Process();
            p.StartInfo.FileName = nmdl3.pathname;
            try
            {
                p.Start();
            }
            catch (Exception ex)
            {
                string str = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(str);
                OnWarning("Error opening Excel file: " + nmdl3.pathname);
            }
        }

        private void OnLOCALViewSelect(object sender, MouseButtonEventArgs e)
        {
            OnLOCALViewSelect();
        }

        /// <summary>
        /// Fills the submodel list, the error map and the sample plots for the selected local
        /// model. It returns when nothing is selected.
        /// </summary>
        private void OnLOCALViewSelect()
        {
            LOCALModel fnmodel = myLOCALModelList.SelectedItem as LOCALModel;
            if (fnmodel == null) return;

            myLOCALSubmodelList.AutoGenerateColumns = false;
            myLOCALSubmodelList.ItemsSource = fnmodel.submodels;
            int maxStopFactor = 0; int sampleCount = 0;
            LOCALSubmodel selectedSubmodel = null;
            // maxStopFactor is the largest Stopfactor across the submodels. If more than one submodel is
            // Selected, the last one supplies selectedSubmodel and the sample count.
            foreach (LOCALSubmodel submodel in fnmodel.submodels)
            {
                if (submodel.Stopfactor > maxStopFactor)
                    maxStopFactor = submodel.Stopfactor;
                if (submodel.Selected)
                {
                    selectedSubmodel = submodel;
                    sampleCount = submodel.NoSamples;
                }
            }
            // The map is (maxStopFactor-1) square, so maxStopFactor = 6 gives a 5x5 grid. A maxStopFactor of 0, meaning no
            // submodels, throws here.
            toplot = new float[maxStopFactor - 1, maxStopFactor - 1];
            // The sample-count selector is synced to the selected submodel. A maxStopFactor of 0, meaning
            // no submodels, throws here.
            myLOCALNoSamples.SelectedValue = sampleCount;
            // Only col < row is filled, so every cell has Startfactor below Stopfactor and the
            // other triangle stays 0.
            for (int row = 1; row < maxStopFactor; row++)
            {
                for (int col = 1; col < row; col++)
                {
                    foreach (LOCALSubmodel submodel in fnmodel.submodels)
                    {
                        // Stop factor row+1 goes to row row-1, and start factor col+1 goes to the
                        // mirrored column maxStopFactor-col-1. For example, with maxStopFactor = 6, start 2 and stop 4
                        // land in cell [2,4].
                        if (submodel.Startfactor == col + 1 &&
                            submodel.Stopfactor == row + 1 && submodel.NoSamples == sampleCount)
                            toplot[row - 1, maxStopFactor - col - 1] = submodel.Rmsep;
                    }
                }
            }
            // Axes run from factor 2 up to maxStopFactor, matching the +1 offsets used in the lookup.
            Paint2DCorrelation(myLOCALPlot2, toplot, maxStopFactor - 1, 2, maxStopFactor);

            PaintValOnCanvas(myLOCALxyPlot, tspect, fnmodel.samples);
            PaintValOnCanvas(myLOCALxePlot, tspect, fnmodel.samples);

            myLOCALSampleList.AutoGenerateColumns = false;
            // selectedSubmodel is null when no submodel is Selected.
            myLOCALSampleList.ItemsSource = selectedSubmodel?.samples;
        }

        /// <summary>
        /// Redraws the error map for the sample count now chosen in the selector, keeping the same
        /// factor layout as OnLOCALViewSelect.
        /// </summary>
        private void OnNoSamples_Changed1(object sender, EventArgs e)
        {
            // This handler may be wired to more than one control, so it acts only for the
            // sample-count selector.
            if (sender.Equals(myLOCALNoSamples))
            {
                // Changes made while the model list is hidden are ignored.
                if (myLOCALModelList.Visibility != System.Windows.Visibility.Visible) return;

                LOCALModel fnmodel = myLOCALModelList.SelectedItem as LOCALModel;
                if (fnmodel == null) return;
                int i = myLOCALModelList.SelectedIndex;
                int maxStopFactor = 0; int sampleCount = 0;
                LOCALSubmodel selectedSubmodel = null;
                foreach (LOCALSubmodel submodel in fnmodel.submodels)
                {
                    if (submodel.Stopfactor > maxStopFactor)
                        maxStopFactor = submodel.Stopfactor;
                    if (submodel.Selected)
                    {
                        selectedSubmodel = submodel;
                    }
                }
                toplot = new float[maxStopFactor - 1, maxStopFactor - 1];
                // The count comes from the selector rather than from the selected submodel, so the
                // map can show sample counts other than the one selected. A null SelectedValue
                // throws on unboxing.
                sampleCount = (int)myLOCALNoSamples.SelectedValue;
                for (int row = 1; row < maxStopFactor; row++)
                {
                    for (int col = 1; col < row; col++)
                    {
                        foreach (LOCALSubmodel submodel in fnmodel.submodels)
                        {
                            if (submodel.Startfactor == col + 1 &&
                                submodel.Stopfactor == row + 1 && sampleCount == submodel.NoSamples)
                                toplot[row - 1, maxStopFactor - col - 1] = submodel.Rmsep;
                        }
                    }
                }
                Paint2DCorrelation(myLOCALPlot2, toplot, maxStopFactor - 1, 2, maxStopFactor);

                // Outlines the model's chosen start/stop cell, with a half-unit margin centring
                // the box on the integer factor position. The fill is fully transparent so the
                // cell colour shows through.
                RectangleAnnotation rectangle = new RectangleAnnotation
                {
                    MinimumX = fnmodel.StopFactor - 0.5,
                    MaximumX = fnmodel.StopFactor + 0.5,
                    MinimumY = fnmodel.StartFactor - 0.5,
                    MaximumY = fnmodel.StartFactor + 0.5,
                    StrokeThickness = 2,
                    Text = "",
                    Fill = OxyColor.FromArgb(0, 0, 0, 0)
                };

                // The plots use the Selected submodel's samples whatever sample count is chosen.
                // selectedSubmodel is null when none is Selected.
                if (selectedSubmodel != null)
                {
                    PaintValOnCanvas(myLOCALxyPlot, tspect, selectedSubmodel.samples);
                    PaintValOnCanvas(myLOCALxePlot, tspect, selectedSubmodel.samples);
                }

                myLOCALSampleList.AutoGenerateColumns = false;
                myLOCALSampleList.ItemsSource = selectedSubmodel?.samples;
            }
        }
    }
}
