/*
 * Turns a collection of SVM models into one PredictionNew object with parallel per-model arrays,
 * and fills the SVM view when a model is picked. SVMModels2nmdl sizes every array by the model
 * count and copies the common fields. It then branches on the tag in each model's Source:
 * PLS-score models get a Serie rebuilt from the PLS scores, PCA-score models copy PCA
 * preprocessing into shared fields, and the rest copy scatter, signal and derivative settings.
 * OnSVMViewSelect finds the selected model by UID, builds sample rows from one submodel and draws
 * a lab-versus-predicted plot and a residual plot. Both methods share the fields wnw,
 * aktiveplsmodel, tspect and wait.
 */
#pragma warning disable CS8621

using System;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Speech;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using ClosedXML.Excel;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Renci.SshNet;
using PlotDLL;
using OxyPlot.Wpf;
using HelixToolkit.Wpf;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf.Content;
using PdfSharpCore.Pdf.Content.Objects;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Math;
using Accord.MachineLearning.VectorMachines;
using Accord.Statistics.Kernels;
using Accord.Math.Optimization.Losses;
using System.Collections.Concurrent;
using Newtonsoft.Json;

namespace GarteTix {
    public partial class MainWindow : MetroWindow {

        #region SVM

        private PredictionNew SVMModels2nmdl(ObservableCollection<SVMModel> svmmodels) {
            // ElementAt(0) throws on an empty collection, so callers must pass at least one model.
            // wnw takes the first model's Nw even when later models differ.
            wnw = svmmodels.ElementAt(0).Nw;
            PredictionNew nmd = new PredictionNew();
            // IsChecked is a nullable bool, so an indeterminate or null state counts as unchecked
            // and zeroing keeps its default.
            if (myZeroing.IsChecked == true) {
                nmd.zeroing = true;
            }
            // Every per-model array below is indexed by the model's position i in svmmodels, so
            // all of them must stay the same length.
            nmd.nc = svmmodels.Count;
            nmd.nw = new int[nmd.nc];
            nmd.nw1 = new int[nmd.nc];
            nmd.sw = new float[nmd.nc];
            nmd.ew = new float[nmd.nc];
            nmd.l_db = new Spectra[nmd.nc];
            nmd.mn = new string[nmd.nc];
            nmd.nameeqa = new string[nmd.nc];
            nmd.eqa_ns = new int[nmd.nc];
            nmd.eqa_nw = new int[nmd.nc];
            nmd.scatt = new int[nmd.nc];
            nmd.scatt2 = new int[nmd.nc];
            nmd.signal = new int[nmd.nc];
            nmd.signal2 = new int[nmd.nc];
            nmd.OutlierPasses = new int[nmd.nc];
            nmd.TOutlier = new double[nmd.nc];
            // Rectangular arrays with five derivative settings per model. Only the plain-spectra
            // branch fills them, so PLS and PCA rows stay all zero.
            nmd.der = new int[nmd.nc, 5];
            nmd.der2 = new int[nmd.nc, 5];
            nmd.YMean = new float[nmd.nc];
            nmd.XMean = new float[nmd.nc][];
            nmd.XSd = new float[nmd.nc][];
            nmd.mscmean = new float[nmd.nc][];
            nmd.emsc_vector = new float[nmd.nc][];
            nmd.rf = new int[nmd.nc];
            nmd.eqa_mean = new float[nmd.nc];
            nmd.eqa_sec = new float[nmd.nc][];
            nmd.eqa_r2 = new float[nmd.nc][];
            nmd.eqa_secv = new float[nmd.nc][];
            nmd.b0 = new float[nmd.nc][];
            nmd.bs = new float[nmd.nc][][];
            nmd.weights = new float[nmd.nc][][];
            nmd.calsamples = new string[nmd.nc][];
            nmd.cscores = new float[nmd.nc][][];
            nmd.pls1mean = new float[nmd.nc][];
            nmd.r = new float[nmd.nc][];
            nmd.svm = new SupportVectorMachine<IKernel>[nmd.nc];
            nmd.UID = new string[nmd.nc];
            nmd.bias = new float[nmd.nc];
            nmd.slope = new float[nmd.nc];
            nmd.Unit = new string[nmd.nc];
            nmd.xUnit = new string[nmd.nc];
            nmd.yUnit = new string[nmd.nc];
            nmd.YMin = new float[nmd.nc];
            nmd.YMax = new float[nmd.nc];
            // The common fields are copied for every model first. The PCA branch below then
            // overwrites sw, ew, nw and mn with the PCA model's values.
            for (int i = 0; i < svmmodels.Count; i++) {
                nmd.sw[i] = svmmodels.ElementAt(i).Sw;
                nmd.ew[i] = svmmodels.ElementAt(i).Ew;
                nmd.nw[i] = svmmodels.ElementAt(i).Nw;
                nmd.nw1[i] = svmmodels.ElementAt(i).Dc;
                nmd.mn[i] = svmmodels.ElementAt(i).Mn;
                nmd.rf[i] = svmmodels.ElementAt(i).Rf;
                nmd.svm[i] = svmmodels.ElementAt(i).svm;
                nmd.eqa_nw[i] = svmmodels.ElementAt(i).Eqa_nw;
                // Mean is stored twice, as YMean and again as eqa_mean a few lines down.
                nmd.YMean[i] = svmmodels.ElementAt(i).Mean;
                nmd.nameeqa[i] = svmmodels.ElementAt(i).Name;
                nmd.eqa_ns[i] = svmmodels.ElementAt(i).Ns;
                nmd.eqa_mean[i] = svmmodels.ElementAt(i).Mean;
                nmd.OutlierPasses[i] = svmmodels.ElementAt(i).OutlierPasses;
                // TOutlier goes through a float cast before landing in a double array, so it keeps
                // only float precision.
                nmd.TOutlier[i] = (float)svmmodels.ElementAt(i).TOutlier;
                nmd.bias[i] = (float)svmmodels.ElementAt(i).Bias_adjustment;
                nmd.slope[i] = (float)svmmodels.ElementAt(i).Slope_adjustment;
                nmd.Unit[i] = svmmodels[i].Unit;
                nmd.xUnit[i] = svmmodels[i].xUnit;
                nmd.yUnit[i] = svmmodels[i].yUnit;
                nmd.YMin[i] = svmmodels.ElementAt(i).Min;
                nmd.YMax[i] = svmmodels.ElementAt(i).Max;

                // Models trained on PLS scores get their PLS model rebuilt here. The tag is looked
                // for in Source, and the PLS model is matched by its UID being equal to
                // Database.
                if (svmmodels.ElementAt(i).Source.Contains("(PLS scores)")) {
                    // Every PLS model is scanned and nothing stops the loop after a match. If two
                    // share the UID, the last one wins, and the field aktiveplsmodel stays set to
                    // it after this method returns.
                    for (int k = 0; k < plsmodels.Count; k++) {
                        if (plsmodels.ElementAt(k).UID == svmmodels.ElementAt(i).Database) {
                            aktiveplsmodel = plsmodels.ElementAt(k);
                            nmd.weights[i] = new float[aktiveplsmodel.factors.Count][];
                            nmd.loadings[i] = new float[aktiveplsmodel.factors.Count][];
                            nmd.pls1mean[i] = new float[aktiveplsmodel.Eqa_nw];
                            nmd.r[i] = new float[aktiveplsmodel.factors.Count];
                            nmd.factor[i] = aktiveplsmodel.Factor;
                            // The scores become a pseudo-spectrum with one point per PLS factor.
                            // With 3 factors, Sw is 1, Ew is 3, Nw is 3, and each sample's Spect
                            // holds its 3 factor scores.
                            Serie serie = new Serie();
                            serie.Created = DateTime.Now;
                            serie.Sw = (float)1;
                            serie.Ew = (float)aktiveplsmodel.factors.Count;
                            serie.Nw = aktiveplsmodel.factors.Count;
                            serie.Mn = aktiveplsmodel.Mn;
                            serie.Name = aktiveplsmodel.Name + " (PLS scores)";
                            serie.Description = "PLS scores from " + aktiveplsmodel.UID;
                            serie.UID = aktiveplsmodel.UID;
                            Constituent constituent = new Constituent();
                            constituent.Name = aktiveplsmodel.Name;
                            constituent.Unit = aktiveplsmodel.Unit;
                            constituent.Active = true;
                            serie.constituents.Add(constituent);
                            for (int j = 0; j < aktiveplsmodel.samples.Count; j++) {
                                Sample sample = new Sample();
                                sample.Name = aktiveplsmodel.samples.ElementAt(j).Name;
                                sample.Id = aktiveplsmodel.samples.ElementAt(j).Id;
                                sample.Spect = new float[aktiveplsmodel.factors.Count];
                                for (int n = 0; n < aktiveplsmodel.factors.Count; n++) {
                                    sample.Spect[n] = (float)aktiveplsmodel.factors.ElementAt(n).Scores.ElementAt(j);
                                }
                                // One lab value per sample, taken from the constituent whose name
                                // equals the model name. If no constituent matches, it stays 0,
                                // and if several match, the last one counts.
                                sample.Lab = new float[1];
                                for (int p = 0; p < aktiveplsmodel.samples.ElementAt(j).Labs.Length; p++) {
                                    if (aktiveplsmodel.samples.ElementAt(j).Constituents[p] == aktiveplsmodel.Name) {
                                        sample.Lab[0] = (float)aktiveplsmodel.samples.ElementAt(j).Labs.ElementAt(p);
                                    }
                                }
                                serie.samples.Add(sample);
                            }
                            // Serie2spc converts the rebuilt series, and the result becomes model
                            // i's calibration spectra.
                            nmd.l_db[i] = Serie2spc(serie);
                            for (int n = 0; n < aktiveplsmodel.factors.Count; n++) {
                                nmd.weights[i][n] = new float[aktiveplsmodel.Eqa_nw];
                                nmd.loadings[i][n] = new float[aktiveplsmodel.Eqa_nw];
                                for (int j = 0; j < aktiveplsmodel.Eqa_nw; j++) {
                                    nmd.weights[i][n][j] = (float)aktiveplsmodel.factors.ElementAt(n).Weights[j];
                                    nmd.loadings[i][n][j] = (float)aktiveplsmodel.factors.ElementAt(n).Loadings[j];
                                }
                                // r holds the reciprocal of each factor's PLSSS. A PLSSS of 0
                                // gives infinity in double arithmetic, which the cast keeps as
                                // float infinity.
                                nmd.r[i][n] = (float)(1 / aktiveplsmodel.factors.ElementAt(n).PLSSS);
                            }
                            for (int j = 0; j < aktiveplsmodel.Eqa_nw; j++) {
                                nmd.pls1mean[i][j] = (float)aktiveplsmodel.XMean[j];
                            }
                        }
                    }
                }
                else if (svmmodels.ElementAt(i).Source.Contains("(PCA scores)")) {
                    // Unlike the other branches, most values here go into fields without a model
                    // index, such as pcascatt, pcader, weights and pcaoi. With several PCA-based
                    // models, the last matching one decides them.
                    for (int k = 0; k < pcamodels.Count; k++) {
                        if (pcamodels.ElementAt(k).UID == svmmodels.ElementAt(i).Database) {
                            PCAModel cal = pcamodels.ElementAt(k);
                            nmd.sw[i] = cal.Sw;
                            nmd.ew[i] = cal.Ew;
                            nmd.nw[i] = cal.Nw;
                            nmd.mn[i] = cal.Mn;
                            nmd.pcascatt = cal.Scatter;
                            nmd.pcader = cal.Der;
                            // The MSC mean is kept when it is null or longer than one element. A
                            // length of 0 or 1 is treated as absent and becomes null.
                            if (cal.Mscmean == null) {
                                nmd.pcamscmean = cal.Mscmean;
                            }
                            else if (cal.Mscmean.Length > 1) {
                                nmd.pcamscmean = cal.Mscmean;
                            }
                            else {
                                nmd.pcamscmean = null;
                            }
                            if (cal.Emscmean == null) {
                                nmd.pcaemscmean = cal.Emscmean;
                            }
                            else if (cal.Emscmean.Length > 1) {
                                nmd.pcaemscmean = cal.Emscmean;
                            }
                            else {
                                nmd.pcaemscmean = null;
                            }
                            // Both mean vectors are dropped unless the scatter mode is 4 or 5. The
                            // non-short-circuit & gives the same result as && on these bools.
                            if (cal.Scatter != 4 & cal.Scatter != 5) {
                                nmd.pcamscmean = null;
                                nmd.pcaemscmean = null;
                            }
                            nmd.Eigenvalues = new float[cal.factors.Count];
                            // Here weights is replaced by an array indexed by factor rather than
                            // by model. Each weight is wrapped in a one-element array, so its
                            // shape is [factor][point][1].
                            nmd.weights = new float[cal.factors.Count][][];
                            nmd.rmsepx = new float[cal.factors.Count];
                            for (int j = 0; j < cal.XMean.Length; j++) {
                                nmd.pcamean[j] = (float)cal.XMean[j];
                            }
                            for (int j = 0; j < cal.XSd.Length; j++) {
                                nmd.pcasd[j] = (float)cal.XSd[j];
                            }
                            for (int n = 0; n < cal.factors.Count; n++) {
                                nmd.weights[n] = new float[cal.factors.ElementAt(n).Weights.Length][];
                                // pcafactor gets the model's Factor whenever any factor is flagged
                                // Selected. The value does not depend on which factor n matched.
                                if (cal.factors.ElementAt(n).Selected) {
                                    nmd.pcafactor = cal.Factor;
                                }
                                nmd.rmsepx[n] = (float)cal.factors.ElementAt(n).RMSEPX;
                                nmd.Eigenvalues[n] = (float)cal.factors.ElementAt(n).Eigenvalue;
                                for (int j = 0; j < cal.factors.ElementAt(n).Weights.Length; j++) {
                                    nmd.weights[n][j] = new float[1];
                                    nmd.weights[n][j][0] = (float)cal.factors.ElementAt(n).Weights[j];
                                }
                            }
                            // Builds one '0' or '1' flag per point from Oi. For example, Oi {0, 3,
                            // 0} gives '0', '1', '0'. Entries beyond Oi.Length up to Nw keep the
                            // default char.
                            nmd.pcaoi = new char[cal.Nw];
                            for (int j = 0; j < cal.Oi.Length; j++) {
                                nmd.pcaoi[j] = '0';
                                if (cal.Oi[j] != 0) {
                                    nmd.pcaoi[j] = '1';
                                }
                            }
                            // Stores each calibration sample's name and its score on every factor.
                            // cscores[i][j][n] is sample j's score on factor n.
                            nmd.calsamples[i] = new string[cal.Ns];
                            nmd.cscores[i] = new float[cal.Ns][];
                            for (int j = 0; j < cal.Ns; j++) {
                                nmd.calsamples[i][j] = cal.samples.ElementAt(j).Name;
                                nmd.cscores[i][j] = new float[cal.factors.Count];
                                for (int n = 0; n < cal.factors.Count; n++) {
                                    nmd.cscores[i][j][n] = (float)cal.factors.ElementAt(n).Scores.ElementAt(j);
                                }
                            }
                            // Only this branch gives UID a prefixed value. The plain branch sets
                            // an empty string, and the PLS branch leaves UID[i] null.
                            nmd.UID[i] = "PCA scores from " + cal.UID;
                        }
                    }
                }
                else {
                    // Plain-spectra models carry their own preprocessing: two scatter stages, two
                    // signal stages and two derivative setting blocks.
                    nmd.scatt[i] = svmmodels.ElementAt(i).Scatter;
                    nmd.scatt2[i] = svmmodels.ElementAt(i).Scatter2;
                    nmd.signal[i] = svmmodels.ElementAt(i).Signal;
                    nmd.signal2[i] = svmmodels.ElementAt(i).Signal2;
                    for (int j = 0; j < 5; j++) nmd.der[i, j] = svmmodels.ElementAt(i).Der[j];
                    // The second derivative block is optional. When Der2 is null, the der2 row
                    // stays all zeros.
                    if (svmmodels.ElementAt(i).Der2 != null) {
                        for (int j = 0; j < 5; j++) nmd.der2[i, j] = svmmodels.ElementAt(i).Der2[j];
                    }
                    // Scatter mode 4 needs one reference vector. Mscmean is preferred, and
                    // ScatterCorrection[0] is the fallback.
                    if (nmd.scatt[i] == 4) {
                        if (svmmodels.ElementAt(i).Mscmean != null) {
                            nmd.mscmean[i] = svmmodels.ElementAt(i).Mscmean;
                        }
                        else {
                            nmd.mscmean[i] = svmmodels.ElementAt(i).ScatterCorrection[0];
                        }
                    }
                    // Modes 5 and 8 need a second vector as well, taken from Emscmean or from
                    // ScatterCorrection[1], in the same order of preference.
                    if (nmd.scatt[i] == 5 || nmd.scatt[i] == 8) {
                        if (svmmodels.ElementAt(i).Mscmean != null) {
                            nmd.mscmean[i] = svmmodels.ElementAt(i).Mscmean;
                            nmd.emsc_vector[i] = svmmodels.ElementAt(i).Emscmean;
                        }
                        else {
                            nmd.mscmean[i] = svmmodels.ElementAt(i).ScatterCorrection[0];
                            nmd.emsc_vector[i] = svmmodels.ElementAt(i).ScatterCorrection[1];
                        }
                    }
                    // The second scatter stage has no Mscmean fallback and always reads
                    // ScatterCorrection2.
                    if (nmd.scatt2[i] == 4) {
                        nmd.mscmean2[i] = svmmodels.ElementAt(i).ScatterCorrection2[0];
                    }
                    if (nmd.scatt2[i] == 5 | nmd.scatt2[i] == 8) {
                        nmd.mscmean2[i] = svmmodels.ElementAt(i).ScatterCorrection2[0];
                        nmd.emsc_vector2[i] = svmmodels.ElementAt(i).ScatterCorrection2[1];
                    }
                    if (nmd.signal[i] == 1) {
                        nmd.V[i] = new float[svmmodels[i].SignalCorrection.GetLength(0)][];
                        for (int j = 0; j < svmmodels.ElementAt(i).SignalCorrection.GetLength(0); j++)
                            nmd.V[i][j] = svmmodels.ElementAt(i).SignalCorrection[j];
                    }
                    // If both signal stages are 1, this block overwrites V[i], so V[i] ends up
                    // holding the second stage's vectors.
                    if (nmd.signal2[i] == 1) {
                        nmd.V[i] = new float[svmmodels[i].SignalCorrection2.GetLength(0)][];
                        for (int j = 0; j < svmmodels.ElementAt(i).SignalCorrection2.GetLength(0); j++)
                            nmd.V[i][j] = svmmodels.ElementAt(i).SignalCorrection2[j];
                    }
                    // Arrays are sized by eqa_nw and stay all zero when the model has no XMean.
                    // XSd is read under the XMean null check alone.
                    nmd.XMean[i] = new float[nmd.eqa_nw[i]];
                    nmd.XSd[i] = new float[nmd.eqa_nw[i]];
                    if (svmmodels.ElementAt(i).XMean != null) {
                        for (int j = 0; j < nmd.eqa_nw[i]; j++) {
                            nmd.XMean[i][j] = (float)svmmodels.ElementAt(i).XMean[j];
                            nmd.XSd[i][j] = (float)svmmodels.ElementAt(i).XSd[j];
                        }
                    }
                    nmd.UID[i] = "";
                }
            }
            return nmd;
        }
        
        /// <summary>
        /// The mouse handler passes straight through to the parameterless overload, which other
        /// code can call directly.
        /// </summary>
        private void OnSVMViewSelect(object sender, MouseButtonEventArgs e) {
            OnSVMViewSelect();
        }

        /// <summary>
        /// Rebuilds the whole SVM detail view for the model in mySVMModelList whose UID matches the
        /// selected item's UID.
        /// </summary>
        private void OnSVMViewSelect() {
            mySVMSubmodelList.AutoGenerateColumns = false;
            for (int i = 0; i < svmmodels.Count; i++) {
                // The selection checks run on every pass. With no selection, or a selection whose
                // UID is null, nothing in the view changes.
                if ((mySVMModelList.SelectedItem as SVMModel) != null && ((mySVMModelList.SelectedItem as SVMModel).UID != null) && (svmmodels.ElementAt(i).UID == (mySVMModelList.SelectedItem as SVMModel).UID)) {
                    WaitGrid.Visibility = Visibility.Visible;
                    giftext.Text = "Calculating graphics ...";
                    this.mySVMSubmodelList.ItemsSource = this.svmmodels.ElementAt(i).submodels;
                    // The default submodel is the last one flagged Selected, or index 0 if none is
                    // flagged. A row selected in the submodel grid overrides it.
                    int j2 = 0;
                    for (int i2 = 0; i2 < this.svmmodels.ElementAt(i).submodels.Count; i2++) {
                        if (this.svmmodels.ElementAt(i).submodels[i2].Selected) j2 = i2;
                    }
                    // SelectedIndex is -1 when no submodel row is selected, so the flag-based
                    // choice from above stays in place.
                    if (this.mySVMSubmodelList.SelectedIndex > -1) j2 = this.mySVMSubmodelList.SelectedIndex;
                    ObservableCollection<PCASample> pcasamples = new ObservableCollection<PCASample>();
                    if (this.svmmodels.ElementAt(i).samples != null) {
                        // Each model sample gets one row, and Position is 1-based. Predictions
                        // come from the chosen submodel, indexed by the same j as the model's
                        // samples.
                        for (int j = 0; j < this.svmmodels.ElementAt(i).Ns; j++) {
                            PCASample pcasample = new PCASample();
                            pcasample.Position = j + 1;
                            // Name and prediction fields are filled only when the sample list
                            // is long enough. Other rows keep their default values.
                            if (this.svmmodels.ElementAt(i).samples.Count > j) {
                                pcasample.Name = this.svmmodels.ElementAt(i).samples.ElementAt(j).Name;
                                pcasample.Pre = this.svmmodels.ElementAt(i).submodels[j2].samples.ElementAt(j).Pre;
                                pcasample.CV_Pre = this.svmmodels.ElementAt(i).submodels[j2].samples.ElementAt(j).CV_Pre;
                                pcasample.Lab = this.svmmodels.ElementAt(i).submodels[j2].samples.ElementAt(j).Lab;
                                pcasample.Diff = pcasample.Pre - pcasample.Lab;
                                // t is the residual scaled by the submodel's Sec. For example, Pre
                                // 10.4, Lab 10.0 and Sec 0.2 give a Diff of 0.4 and a t of 2.0.
                                pcasample.t = (pcasample.Pre - pcasample.Lab) / (float)(this.svmmodels.ElementAt(i).submodels[j2].Sec);
                            }
                            pcasample.Select = false;
                            pcasamples.Add(pcasample);
                        }
                    }
                    // The shared tspect field holds the points for the first plot, one row per
                    // sample with the columns Lab, Pre and CV_Pre.
                    this.tspect = new float[pcasamples.Count, 3];
                    int k = 0;
                    while (k < pcasamples.Count) {
                        this.tspect[k, 0] = (float)pcasamples.ElementAt(k).Lab;
                        this.tspect[k, 1] = (float)pcasamples.ElementAt(k).Pre;
                        this.tspect[k, 2] = (float)pcasamples.ElementAt(k).CV_Pre;
                        k++;
                    }

                    double size;
                    // Both plots are square with the same side. For example, Width 1350 and
                    // ActualHeight 900 give min(600, 520), so the side is 520.
                    size = Math.Min((this.Width - 150) / 2, this.ActualHeight - 380);
                    this.mySVMxyPlot.Height = size;
                    this.mySVMxyPlot.Width = size;
                    this.PaintValOnCanvas(this.mySVMxyPlot, this.tspect, pcasamples);

                    // The second plot is not drawn until the shared wait flag is false. Meanwhile
                    // the current thread sleeps in 300 ms steps.
                    while (wait) {
                        System.Threading.Thread.Sleep(300);
                    }

                    // tspect is reused with two columns for the residual plot: Lab against Pre
                    // minus Lab.
                    this.tspect = new float[pcasamples.Count, 2];
                    int l = 0;
                    while (l < pcasamples.Count) {
                        this.tspect[l, 0] = (float)pcasamples.ElementAt(l).Lab;
                        this.tspect[l, 1] = (float)(pcasamples.ElementAt(l).Pre -
                        pcasamples.ElementAt(l).Lab);
                        l++;
                    }
                    this.mySVMxePlot.Height = size;
                    this.mySVMxePlot.Width = size;
                    this.PaintValOnCanvas(this.mySVMxePlot, this.tspect, pcasamples);
                    this.mySVMSampleList.AutoGenerateColumns = false;
                    this.mySVMSampleList.ItemsSource = pcasamples;
                    // The wait overlay is hidden only after both plots and the sample grid are
                    // filled.
                    WaitGrid.Visibility = Visibility.Hidden;
                }
            }
        }
    #endregion
    }
}
