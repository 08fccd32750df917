/*
 * Turns a collection of LOCAL models into one PredictionNew bundle and drives the LOCAL results
 * view. LOCALModels2nmdl fills parallel arrays indexed by model position. Each model's calibration
 * data comes from a PLS model, a PCA model or a stored series, found by UID in the plsmodels,
 * pcamodels and series fields. OnLOCALViewSelect and OnNoSamples_Changed1 build an RMSEP map over
 * start and stop factors in the shared toplot field and paint the sample plots from tspect.
 * OnDetailLOCAL launches the file named by nmdl3.pathname.
 */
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
        /// Builds the bundle in two stages. First, every per-model array is sized to the model
        /// count nc. Then one pass per model fills slot l of each array, so index l means the same
        /// model across all of them. An empty collection throws from ElementAt(0) before anything
        /// is built. The window's wnw field is set as a side effect, and so is aktiveplsmodel when
        /// a PLS-sourced model matches.
        /// </summary>
        private PredictionNew LOCALModels2nmdl(ObservableCollection<LOCALModel> localmodels)
        {
            // Only the first model's wavelength count reaches wnw, whatever the later models hold.
            wnw = localmodels.ElementAt(0).Nw;

            PredictionNew bundle = new PredictionNew();
            // Zeroing is only ever switched on here. When the box is unchecked, the flag keeps
            // whatever PredictionNew starts with.
            if (myZeroing.IsChecked == true) bundle.zeroing = true;
            bundle.pathname = pathname;
            bundle.nc = localmodels.Count;
            bundle.nw = new int[bundle.nc];
            bundle.nw1 = new int[bundle.nc];
            bundle.sw = new float[bundle.nc];
            bundle.ew = new float[bundle.nc];
            bundle.range = new float[bundle.nc][];
            bundle.l_db = new Spectra[bundle.nc];
            bundle.weights = new float[bundle.nc][][];
            bundle.pls1mean = new float[bundle.nc][];
            bundle.rserie = new Serie[bundle.nc];
            bundle.rfactor = new float[bundle.nc];
            bundle.mn = new string[bundle.nc];
            bundle.nameeqa = new string[bundle.nc];
            bundle.eqa_ns = new int[bundle.nc];
            bundle.eqa_nw = new int[bundle.nc];
            bundle.scatt = new int[bundle.nc];
            bundle.scatt2 = new int[bundle.nc];
            bundle.signal = new int[bundle.nc];
            bundle.signal2 = new int[bundle.nc];
            bundle.NoSamples = new int[bundle.nc];
            bundle.SelectionRule = new int[bundle.nc];
            bundle.StartFactor = new int[bundle.nc];
            bundle.StopFactor = new int[bundle.nc];
            bundle.FStartFactor = new int[bundle.nc];
            bundle.FStopFactor = new int[bundle.nc];
            bundle.OutlierPasses = new int[bundle.nc];
            bundle.TOutlier = new double[bundle.nc];
            bundle.HOutlier = new double[bundle.nc];
            bundle.der = new int[bundle.nc, 5];
            bundle.der2 = new int[bundle.nc, 5];
            bundle.mscmean = new float[bundle.nc][];
            bundle.emsc_vector = new float[bundle.nc][];
            bundle.rf = new int[bundle.nc];
            bundle.eqa_mean = new float[bundle.nc];
            bundle.eqa_sec = new float[bundle.nc][];
            bundle.eqa_r2 = new float[bundle.nc][];
            bundle.eqa_secv = new float[bundle.nc][];
            bundle.b0 = new float[bundle.nc][];
            bundle.bs = new float[bundle.nc][][];
            bundle.weights = new float[bundle.nc][][];
            bundle.loadings = new float[bundle.nc][][];
            bundle.calsamples = new string[bundle.nc][];
            bundle.cscores = new float[bundle.nc][][];
            bundle.pls1mean = new float[bundle.nc][];
            bundle.r = new float[bundle.nc][];
            bundle.factor = new int[bundle.nc];
            bundle.UID = new string[bundle.nc];
            bundle.variables = new string[bundle.nc][];
            bundle.bias = new float[bundle.nc];
            bundle.slope = new float[bundle.nc];
            bundle.xUnit = new string[bundle.nc];
            bundle.yUnit = new string[bundle.nc];
            bundle.Unit = new string[bundle.nc];
            bundle.YMin = new float[bundle.nc];
            bundle.YMax = new float[bundle.nc];
            bundle.subtype = new string[bundle.nc];

            // Each pass fills slot l from localmodels[l]. Later steps may overwrite values set at
            // the top of the pass, as the PCA branch does for sw, ew, nw and mn.
            for (int l = 0; l < localmodels.Count; l++)
            {
                bundle.sw[l] = localmodels.ElementAt(l).Sw;
                bundle.ew[l] = localmodels.ElementAt(l).Ew;
                bundle.nw[l] = localmodels.ElementAt(l).Nw;
                bundle.nw1[l] = localmodels.ElementAt(l).Dc;
                bundle.mn[l] = localmodels.ElementAt(l).Mn;
                bundle.rf[l] = localmodels.ElementAt(l).Rf;
                bundle.range[l] = localmodels.ElementAt(l).Range;
                bundle.variables[l] = localmodels.ElementAt(l).Variables;
                // Both scatter vectors start as zero arrays of Nw length. A model whose scatter
                // type is not MSC or EMSC therefore keeps zeros rather than null.
                bundle.mscmean[l] = new float[localmodels.ElementAt(l).Nw];
                bundle.emsc_vector[l] = new float[localmodels.ElementAt(l).Nw];
                bundle.bias[l] = (float)localmodels.ElementAt(l).Bias_adjustment;
                bundle.slope[l] = (float)localmodels.ElementAt(l).Slope_adjustment;
                // These are one-element arrays, filled later from the model's Rmsep and R2.
                bundle.eqa_secv[l] = new float[1];
                bundle.eqa_r2[l] = new float[1];

                bundle.YMin[l] = localmodels.ElementAt(l).Min;
                bundle.YMax[l] = localmodels.ElementAt(l).Max;

                // The Source text picks where the calibration database comes from: PLS scores, PCA
                // scores or a stored series. If no UID matches in the chosen source, l_db[l] stays
                // null for this model.
                if (localmodels.ElementAt(l).Source.Contains("(PLS scores)"))
                {
                    for (int p = 0; p < plsmodels.Count; p++)
                    {
                        // The scan does not stop at the first match. If several PLS models share
                        // the UID, the last one wins, and it is left in aktiveplsmodel.
                        if (plsmodels.ElementAt(p).UID == localmodels.ElementAt(l).Database)
                        {
                            aktiveplsmodel = plsmodels.ElementAt(p);
                            bundle.weights[l] = new float[aktiveplsmodel.factors.Count][];
                            bundle.loadings[l] = new float[aktiveplsmodel.factors.Count][];
                            bundle.pls1mean[l] = new float[aktiveplsmodel.Eqa_nw];
                            bundle.r[l] = new float[aktiveplsmodel.factors.Count];
                            bundle.factor[l] = aktiveplsmodel.Factor;

                            // The PLS model is repackaged as a series in which each sample's
                            // spectrum is its score vector. The x axis runs 1..factor count, so
                            // with 4 factors Sw = 1, Ew = 4 and Nw = 4.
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
                                // Each sample carries one lab value: the constituent whose name
                                // equals the PLS model's name. If none matches, it stays 0. The
                                // loop walks Labs.Length and indexes Constituents with the same
                                // counter.
                                sample.Lab = new float[1];
                                for (int l1 = 0; l1 < aktiveplsmodel.samples.ElementAt(s).Labs.Length; l1++)
                                    if (aktiveplsmodel.samples.ElementAt(s).Constituents[l1] == aktiveplsmodel.Name)
                                        sample.Lab[0] = (float)aktiveplsmodel.samples.ElementAt(s).Labs[l1];

                                newpls.samples.Add(sample);
                            }
                            bundle.l_db[l] = Serie2spc(newpls);

                            // Weights and loadings are copied as Eqa_nw-long rows, one per factor,
                            // converted from the model's values to float.
                            for (int f = 0; f < aktiveplsmodel.factors.Count; f++)
                            {
                                bundle.weights[l][f] = new float[aktiveplsmodel.Eqa_nw];
                                bundle.loadings[l][f] = new float[aktiveplsmodel.Eqa_nw];
                                for (int b = 0; b < aktiveplsmodel.Eqa_nw; b++)
                                {
                                    bundle.weights[l][f][b] = (float)aktiveplsmodel.factors.ElementAt(f).Weights[b];
                                    bundle.loadings[l][f][b] = (float)aktiveplsmodel.factors.ElementAt(f).Loadings[b];
                                }
                                // r holds the reciprocal of each factor's PLSSS. For example,
                                // PLSSS = 4 gives 0.25. A zero PLSSS becomes infinity through
                                // double division before the cast.
                                bundle.r[l][f] = (float)(1.0d / aktiveplsmodel.factors.ElementAt(f).PLSSS);
                            }

                            for (int b = 0; b < aktiveplsmodel.Eqa_nw; b++)
                            {
                                bundle.pls1mean[l][b] = (float)aktiveplsmodel.XMean[b];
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
                            PCAModel pcaModel = pcamodels.ElementAt(p);
                            // The PCA model's own wavelength range, count and Mn replace the
                            // values copied from the local model at the top of the pass.
                            bundle.sw[l] = pcaModel.Sw;
                            bundle.ew[l] = pcaModel.Ew;
                            bundle.nw[l] = pcaModel.Nw;
                            bundle.mn[l] = pcaModel.Mn;
                            bundle.factor[l] = pcaModel.Factor;

                            // These PCA fields hold a single value each, not one per model. If
                            // several models use PCA scores, the last one processed decides them.
                            bundle.pcascatt = pcaModel.Scatter;
                            bundle.pcader = pcaModel.Der;
                            if (pcaModel.Mscmean == null) bundle.pcamscmean = pcaModel.Mscmean;
                            else if (pcaModel.Mscmean.Length > 1) bundle.pcamscmean = pcaModel.Mscmean;
                            else bundle.pcamscmean = null;
                            // Here a one-element mean vector is treated as absent and becomes
                            // null.
                            if (pcaModel.Emscmean == null) bundle.pcaemscmean = pcaModel.Emscmean;
                            else if (pcaModel.Emscmean.Length > 1) bundle.pcaemscmean = pcaModel.Emscmean;
                            else bundle.pcaemscmean = null;

                            // Any scatter type other than 4 or 5 clears both PCA scatter means,
                            // even if the model held them.
                            if (pcaModel.Scatter != 4 && pcaModel.Scatter != 5)
                            {
                                bundle.pcamscmean = null;
                                bundle.pcaemscmean = null;
                            }

                            // Eigenvalues and rmsepx are likewise single arrays, one entry per PCA
                            // factor.
                            bundle.Eigenvalues = new float[pcaModel.factors.Count];
                            // This model's weights, shaped [factor][wavelength] like the PLS
                            // weights, so other models' weights are kept.
                            bundle.weights[l] = new float[pcaModel.factors.Count][];
                            bundle.rmsepx = new float[pcaModel.factors.Count];
                            for (int pc1 = 0; pc1 < pcaModel.XMean.Length; pc1++)
                            {
                                bundle.pcamean[pc1] = (float)pcaModel.XMean[pc1];
                            }
                            for (int pc1 = 0; pc1 < pcaModel.XSd.Length; pc1++)
                            {
                                bundle.pcasd[pc1] = (float)pcaModel.XSd[pc1];
                            }

                            // For each factor, the weights row takes that factor's own Weights
                            // length. The factor's RMSEPX and eigenvalue go to slot f.
                            for (int f = 0; f < pcaModel.factors.Count; f++)
                            {
                                bundle.weights[l][f] = new float[pcaModel.factors.ElementAt(f).Weights.Length];
                                // When any factor is Selected, pcafactor takes the model's Factor,
                                // not the index f. If none is Selected, pcafactor is left
                                // unchanged.
                                if (pcaModel.factors.ElementAt(f).Selected) bundle.pcafactor = pcaModel.Factor;
                                bundle.rmsepx[f] = (float)pcaModel.factors.ElementAt(f).RMSEPX;
                                bundle.Eigenvalues[f] = (float)pcaModel.factors.ElementAt(f).Eigenvalue;
                                for (int b = 0; b < pcaModel.factors.ElementAt(f).Weights.Length; b++)
                                {
                                    bundle.weights[l][f][b] = (float)pcaModel.factors.ElementAt(f).Weights[b];
                                }
                            }
                            // Each wavelength gets '1' where Oi is nonzero and '0' otherwise. The
                            // array is Nw long, but only the first Oi.Length entries are written;
                            // any further entries stay '\0'.
                            bundle.pcaoi = new char[pcaModel.Nw];
                            for (int c = 0; c < pcaModel.Oi.Length; c++)
                            {
                                bundle.pcaoi[c] = '0';
                                if (pcaModel.Oi[c] != 0)
                                    bundle.pcaoi[c] = '1';
                            }
                            // Calibration sample names and scores are stored sample by sample as
                            // [sample][factor]. Ns sets the count here, while the series below
                            // walks samples.Count.
                            bundle.calsamples[l] = new string[pcaModel.Ns];
                            bundle.cscores[l] = new float[pcaModel.Ns][];
                            for (int s = 0; s < pcaModel.Ns; s++)
                            {
                                bundle.calsamples[l][s] = pcaModel.samples.ElementAt(s).Name;
                                bundle.cscores[l][s] = new float[pcaModel.factors.Count];
                                for (int f = 0; f < pcaModel.factors.Count; f++)
                                {
                                    bundle.cscores[l][s][f] = (float)pcaModel.factors.ElementAt(f).Scores.ElementAt(s);
                                }
                            }

                            // The PCA score series is built the same way as the PLS one. Unlike
                            // the PLS case, it carries every constituent and every lab value of
                            // each sample, in their original order.
                            Serie newpca = new Serie();
                            newpca.Created = DateTime.Now;
                            newpca.Sw = 1;
                            newpca.Ew = pcaModel.factors.Count;
                            newpca.Nw = pcaModel.factors.Count;
                            newpca.Mn = pcaModel.Mn;
                            newpca.Name = pcaModel.Name + " (PCA scores)";
                            newpca.Description = "PCA scores from " + pcaModel.UID;
                            newpca.UID = pcaModel.UID;

                            for (int c = 0; c < pcaModel.constituents.Count; c++)
                            {
                                Constituent conc = new Constituent();
                                conc.Name = pcaModel.constituents[c].Name;
                                conc.Unit = pcaModel.constituents[c].Unit;
                                conc.Active = true;
                                newpca.constituents.Add(conc);
                            }

                            for (int s = 0; s < pcaModel.samples.Count; s++)
                            {
                                Sample sample = new Sample();
                                sample.Name = pcaModel.samples.ElementAt(s).Name;
                                sample.Id = pcaModel.samples.ElementAt(s).Id;
                                sample.Spect = new float[pcaModel.factors.Count];
                                for (int f = 0; f < pcaModel.factors.Count; f++)
                                    sample.Spect[f] = (float)(pcaModel.factors.ElementAt(f).Scores.ElementAt(s));
                                sample.Lab = new float[pcaModel.constituents.Count];
                                for (int l1 = 0; l1 < pcaModel.samples.ElementAt(s).Labs.Length; l1++)
                                    sample.Lab[l1] = (float)pcaModel.samples.ElementAt(s).Labs[l1];
                                newpca.samples.Add(sample);
                            }
                            bundle.l_db[l] = Serie2spc(newpca);
                        }
                    }
                }
                else
                {
                    // A stored series qualifies only if its UID matches Database and it has at
                    // least one constituent. When a model shares its database with the model just
                    // before it, it gets null, so the database is converted once per run of equal
                    // neighbours. For example, databases A, A, B, A give converted, null,
                    // converted, converted.
                    for (int s = 0; s < series.Count; s++)
                    {
                        if (series.ElementAt(s).UID == localmodels.ElementAt(l).Database &&
                           series.ElementAt(s).Nc > 0)
                        {
                            if (l > 0 &&
                                localmodels.ElementAt(l).Database == localmodels.ElementAt(l - 1).Database)
                                bundle.l_db[l] = null;
                            else
                                bundle.l_db[l] = Serie2spc(series.ElementAt(s));
                        }
                    }
                }

                // The repeat series is looked up only through RepUID. A model whose RepUID is
                // null, or matches no series, keeps a null rserie entry and an rfactor of 0.
                for (int s = 0; s < series.Count; s++)
                {
                    if (localmodels.ElementAt(l).RepUID != null &&
                        series.ElementAt(s).UID == localmodels.ElementAt(l).RepUID)
                    {
                        // A model sharing the previous model's repeat set gets the same series, so
                        // only a model without one has null. The RFactor is recorded for every model.
                        if (l > 0 &&
                            localmodels.ElementAt(l).RepeatSet == localmodels.ElementAt(l - 1).RepeatSet)
                            bundle.rserie[l] = bundle.rserie[l - 1];
                        else
                            bundle.rserie[l] = series.ElementAt(s);
                        bundle.rfactor[l] = localmodels.ElementAt(l).RFactor;
                    }
                }

                // These calibration settings are copied per model whichever source branch ran
                // above.
                bundle.nameeqa[l] = localmodels.ElementAt(l).Name;
                bundle.eqa_ns[l] = localmodels.ElementAt(l).Ns;
                bundle.eqa_mean[l] = localmodels.ElementAt(l).Mean;
                bundle.StartFactor[l] = localmodels.ElementAt(l).StartFactor;
                bundle.StopFactor[l] = localmodels.ElementAt(l).StopFactor;
                bundle.FStartFactor[l] = localmodels.ElementAt(l).FStartFactor;
                bundle.FStopFactor[l] = localmodels.ElementAt(l).FStopFactor;
                bundle.NoSamples[l] = localmodels.ElementAt(l).NoSamples;
                bundle.SelectionRule[l] = localmodels.ElementAt(l).SelectionRule;
                bundle.OutlierPasses[l] = localmodels.ElementAt(l).OutlierPasses;
                bundle.TOutlier[l] = (float)localmodels.ElementAt(l).TOutlier;
                bundle.HOutlier[l] = (float)localmodels.ElementAt(l).HOutlier;
                bundle.eqa_nw[l] = localmodels.ElementAt(l).Eqa_nw;
                bundle.scatt[l] = localmodels.ElementAt(l).Scatter;
                bundle.scatt2[l] = localmodels.ElementAt(l).Scatter2;
                bundle.signal[l] = localmodels.ElementAt(l).Signal;
                bundle.signal2[l] = localmodels.ElementAt(l).Signal2;

                bundle.Unit[l] = localmodels.ElementAt(l).Unit;
                bundle.xUnit[l] = localmodels.ElementAt(l).xUnit;
                bundle.yUnit[l] = localmodels.ElementAt(l).yUnit;

                // The single-element arrays allocated earlier now receive the model's Rmsep and
                // R2.
                bundle.eqa_secv[l][0] = localmodels[l].Rmsep;
                bundle.eqa_r2[l][0] = localmodels[l].R2;

                bundle.subtype[l] = localmodels[l].SubType;

                // Der must have at least five entries. Der2 is optional; when it is null, this
                // model's der2 row stays all zeros.
                for (int p = 0; p < 5; p++)
                    bundle.der[l, p] = localmodels.ElementAt(l).Der[p];
                if (localmodels.ElementAt(l).Der2 != null)
                {
                    for (int p = 0; p < 5; p++)
                        bundle.der2[l, p] = localmodels.ElementAt(l).Der2[p];
                }

                // The model's own Mscmean is used when present. Otherwise the first
                // ScatterCorrection vector is taken.
                if (bundle.scatt[l] == 4) // MSC
                {
                    if (localmodels.ElementAt(l).Mscmean != null)
                    {
                        bundle.mscmean[l] = localmodels.ElementAt(l).Mscmean;
                    }
                    else
                    {
                        bundle.mscmean[l] = localmodels.ElementAt(l).ScatterCorrection[0];
                    }
                }
                // Both EMSC codes need two vectors: the mean and the EMSC vector. They come either
                // from Mscmean and Emscmean, or from the first two ScatterCorrection entries.
                if (bundle.scatt[l] == 5 || bundle.scatt[l] == 8)  // EMSC
                {
                    if (localmodels.ElementAt(l).Mscmean != null)
                    {
                        bundle.mscmean[l] = localmodels.ElementAt(l).Mscmean;
                        bundle.emsc_vector[l] = localmodels.ElementAt(l).Emscmean;
                    }
                    else
                    {
                        bundle.mscmean[l] = localmodels.ElementAt(l).ScatterCorrection[0];
                        bundle.emsc_vector[l] = localmodels.ElementAt(l).ScatterCorrection[1];
                    }
                }

                if (bundle.scatt2[l] == 4) // MSC
                {
                    bundle.mscmean2[l] = localmodels.ElementAt(l).ScatterCorrection2[0];
                }
                if (bundle.scatt2[l] == 5 || bundle.scatt2[l] == 8)  // EMSC
                {
                    bundle.mscmean2[l] = localmodels.ElementAt(l).ScatterCorrection2[0];
                    bundle.emsc_vector2[l] = localmodels.ElementAt(l).ScatterCorrection2[1];
                }

                // V[l] gets one entry per SignalCorrection row. Each row array is shared with the
                // model rather than copied.
                if (bundle.signal[l] == 1)  // doSignal
                {
                    bundle.V[l] = new float[localmodels[l].SignalCorrection.GetLength(0)][];
                    for (int w = 0; w < localmodels.ElementAt(l).SignalCorrection.GetLength(0); w++)
                        bundle.V[l][w] = localmodels.ElementAt(l).SignalCorrection[w];
                }
                if (bundle.signal2[l] == 1)  // doSignal
                {
                    bundle.V[l] = new float[localmodels[l].SignalCorrection2.GetLength(0)][];
                    for (int w = 0; w < localmodels.ElementAt(l).SignalCorrection2.GetLength(0); w++)
                        bundle.V[l][w] = localmodels.ElementAt(l).SignalCorrection2[w];
                }
            }

            // The caller receives the filled bundle; the inputs are not modified, apart from the
            // window fields set along the way.
            return bundle;
        }


        /// <summary>
        /// Launches the file named by nmdl3.pathname with Process.Start. Any exception is written
        /// to the error log with its stack trace and shown as a warning naming the path.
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
                string errorMessage = ex.Message + "\n\n" + ex.StackTrace.ToString();
                WriteErrorLog(errorMessage);
                OnWarning("Error opening Excel file: " + nmdl3.pathname);
            }
        }

        /// <summary>
        /// The mouse-button handler forwards to the parameterless overload, which does all the
        /// work.
        /// </summary>
        private void OnLOCALViewSelect(object sender, MouseButtonEventArgs e)
        {
            OnLOCALViewSelect();
        }

        /// <summary>
        /// Binds the submodel grid for the selected LOCAL model. It then fills toplot with each
        /// submodel's RMSEP at its start and stop factor, for the sample count of the Selected
        /// submodel, and paints the map and both sample plots. It returns without doing anything
        /// when no model is selected.
        /// </summary>
        private void OnLOCALViewSelect()
        {
            LOCALModel localModel = myLOCALModelList.SelectedItem as LOCALModel;
            if (localModel == null) return;

            myLOCALSubmodelList.AutoGenerateColumns = false;
            myLOCALSubmodelList.ItemsSource = localModel.submodels;
            int maxStopFactor = 0; int sampleCount = 0;
            LOCALSubmodel selectedSubmodel = null;
            // maxStopFactor is the largest Stopfactor across the submodels. If more than one submodel is
            // Selected, the last one supplies selectedSubmodel and the sample count.
            foreach (LOCALSubmodel submodel in localModel.submodels)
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
            // Only cells with start factor below stop factor are filled; every other cell stays 0.
            // Each cell scans all submodels, so a later match overwrites an earlier one.
            for (int row = 1; row < maxStopFactor; row++)
            {
                for (int col = 1; col < row; col++)
                {
                    foreach (LOCALSubmodel submodel in localModel.submodels)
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

            // Both sample plots use the whole model's sample list and the tspect field, not the
            // selected submodel's samples.
            PaintValOnCanvas(myLOCALxyPlot, tspect, localModel.samples);
            PaintValOnCanvas(myLOCALxePlot, tspect, localModel.samples);

            myLOCALSampleList.AutoGenerateColumns = false;
            // selectedSubmodel is null when no submodel is Selected.
            myLOCALSampleList.ItemsSource = selectedSubmodel?.samples;
        }

        /// <summary>
        /// Rebuilds the RMSEP map for the sample count now chosen in myLOCALNoSamples. It acts only
        /// when that control raised the event, the model list is visible and a model is selected.
        /// </summary>
        private void OnNoSamples_Changed1(object sender, EventArgs e)
        {
            if (sender.Equals(myLOCALNoSamples))
            {
                if (myLOCALModelList.Visibility != System.Windows.Visibility.Visible) return;

                LOCALModel localModel = myLOCALModelList.SelectedItem as LOCALModel;
                if (localModel == null) return;
                int i = myLOCALModelList.SelectedIndex;
                int maxStopFactor = 0; int sampleCount = 0;
                LOCALSubmodel selectedSubmodel = null;
                // This loop finds the largest stop factor, as in OnLOCALViewSelect. The sample
                // count is taken from the selector below, not from the Selected submodel.
                foreach (LOCALSubmodel submodel in localModel.submodels)
                {
                    if (submodel.Stopfactor > maxStopFactor)
                        maxStopFactor = submodel.Stopfactor;
                    if (submodel.Selected)
                    {
                        selectedSubmodel = submodel;
                    }
                }
                toplot = new float[maxStopFactor - 1, maxStopFactor - 1];
                // The selected value is unboxed to int, so an empty selection throws here.
                sampleCount = (int)myLOCALNoSamples.SelectedValue;
                // Cells are placed by the same mirrored mapping as in OnLOCALViewSelect. Only
                // submodels whose NoSamples equals the chosen count are drawn.
                for (int row = 1; row < maxStopFactor; row++)
                {
                    for (int col = 1; col < row; col++)
                    {
                        foreach (LOCALSubmodel submodel in localModel.submodels)
                        {
                            if (submodel.Startfactor == col + 1 &&
                                submodel.Stopfactor == row + 1 && sampleCount == submodel.NoSamples)
                                toplot[row - 1, maxStopFactor - col - 1] = submodel.Rmsep;
                        }
                    }
                }
                // The axes run from factor 2 to maxStopFactor, so both handlers draw maps with
                // matching layouts.
                Paint2DCorrelation(myLOCALPlot2, toplot, maxStopFactor - 1, 2, maxStopFactor);

                RectangleAnnotation rectangle = new RectangleAnnotation
                {
                    MinimumX = localModel.StopFactor - 0.5,
                    MaximumX = localModel.StopFactor + 0.5,
                    MinimumY = localModel.StartFactor - 0.5,
                    MaximumY = localModel.StartFactor + 0.5,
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

                // The grid lists the Selected submodel's samples, or nothing when none is
                // Selected.
                myLOCALSampleList.AutoGenerateColumns = false;
                myLOCALSampleList.ItemsSource = selectedSubmodel?.samples;
            }
        }
    }
}
