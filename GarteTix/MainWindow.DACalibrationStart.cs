/*
 * Builds discriminant-analysis models that sort calibration spectra into groups by reference
 * value, using per-group SIMCA PCA or a multiclass Gaussian SVM. OnNewDAModelStart checks the UI
 * settings, copies them into a Parameter, and pretreats the calibration spectra with a power
 * transform, up to two scatter and derivative passes, and wavelength exclusion. It prepares
 * optional repeatability and test sets the same way, then hands everything to a BackgroundWorker
 * that trains one model per checked reference variable. The worker and the UI thread share fields
 * such as woutput, wait and newDAmodel, and captured arrays such as outputsst and predicted. A
 * worker reports a progress code and sleeps until the UI handler clears wait. AutoScaleVectors
 * supplies the mean and deviation vectors for scatter code 8.
 */
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics.Kernels;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace GarteTix {
    public partial class MainWindow : MetroWindow, IComponentConnector {
        /// <summary>
        /// The auto-scale (scatter 8) vectors of the calibration set spc: mscmean1 and emsc_vector.
        /// </summary>
        private void AutoScaleVectors() {
            // Auto-scale stores a per-wavelength mean and sample standard deviation (n-1). For
            // example, the values 1, 2, 3 give mean 2 and deviation 1.
            mscmean1 = new float[spc.nw];
            // The mean per column is the sum over all spc.ns samples divided by spc.ns. With no
            // samples this is float division 0/0, so each entry becomes NaN rather than throwing.
            for (int w = 0; w < spc.nw; w++) {
                for (int s = 0; s < spc.ns; s++) {
                    mscmean1[w] += spc.l_spect[s, w];
                }
                mscmean1[w] /= spc.ns;
            }
            // emsc_vector is the same field EMSC uses for its reference spectrum. For auto-scale
            // it holds the deviations, and the model later stores it as the second
            // ScatterCorrection vector next to mscmean1.
            emsc_vector = new float[spc.nw];
            for (int w = 0; w < spc.nw; w++) {
                for (int s = 0; s < spc.ns; s++) {
                    emsc_vector[w] += (spc.l_spect[s, w] - mscmean1[w]) * (spc.l_spect[s, w] - mscmean1[w]);
                }
                // With a single sample the sum is 0 and the divisor is 0, so the deviation becomes
                // NaN instead of raising an error.
                emsc_vector[w] = (float)Math.Sqrt(emsc_vector[w] / (float)(spc.ns - 1));
            }
        }

        /// <summary>
        /// Every validation failure returns before any state is changed or the worker is created,
        /// so a rejected start leaves the screen and the previous results untouched. The fast flag
        /// only affects the completion handler. A type of 0 rebuilds the summary grid columns
        /// before the run.
        /// </summary>
        private void OnNewDAModelStart(bool fast, int type) {
            // The worker restarts timer when it begins, so the console checkpoints measure only
            // the background run and not this setup.
            Stopwatch timer = Stopwatch.StartNew();
            // verbosity stays 0 here. The sample-count guard below therefore always applies, and
            // the worker's status line shows "preparing" rather than one of the other verbosity
            // texts.
            int verbosity = 0;
            int der_sel = myDADerivativeKind.SelectedIndex;
            // The numeric controls are cast to int, so any fractional part of their values is
            // dropped before the checks and the pretreatment use them.
            int der0 = (int)myDADerivative.Value;
            int der1 = (int)myDAGap.Value;
            int der2 = (int)myDASmooth.Value;
            int der3 = (int)myDASmooth2.Value;
            // For Savitzky-Golay (index 3), the polynomial degree der3 must be at least the
            // derivative order der0, and the window der1 + der2 must be at least der3.
            if (der_sel == 3) {
                // For example, a second derivative (der0 = 2) with a first-degree polynomial (der3
                // = 1) is refused here.
                if (der0 > der3) {
                    OnWarning("Degree of polynom must be as large or larger than the degree of derivative!");
                    return;
                }
                // For example, gap 2 plus smooth 2 gives 4 points, which is fewer than degree 5,
                // so the start is refused.
                if (der1 + der2 < der3) {
                    OnWarning("Number of data points used in calculation needs to be larger than the degree of polynom!");
                    return;
                }
            }
            // The second-pass values are validated before the second pretreatment may be switched
            // off. Invalid values there block the start even when that pass will be neutralised
            // below.
            int der2_sel = myDA2DerivativeKind.SelectedIndex;
            int der20 = (int)myDA2Derivative.Value;
            int der21 = (int)myDA2Gap.Value;
            int der22 = (int)myDA2Smooth.Value;
            int der23 = (int)myDA2Smooth2.Value;
            // This applies the same two Savitzky-Golay rules to the second pretreatment. The first
            // failing rule shows its warning and stops.
            if (der2_sel == 3) {
                if (der20 > der23) {
                    OnWarning("Degree of polynom must be as large or larger than the degree of derivative!");
                    return;
                }
                if (der21 + der22 < der23) {
                    OnWarning("Number of data points used in calculation needs to be larger than the degree of polynom!");
                    return;
                }
            }
            // This only checks that at least one entry of cbDAObjects is ticked. The worker
            // decides which variables to model from cbItems.
            int cats = 0;
            foreach (SelectableObject<string> item in cbDAObjects.Items) {
                if (item.IsChecked) {
                    cats++;
                }
            }
            if (cats == 0) {
                OnWarning("No categorial variable selected.\n\nSelect at least one.");
                return;
            }
            // A fresh collection is built on every start. The completion handler binds it to the
            // model grid only after the worker has finished adding to it.
            stopped = false;
            newDAModels = new ObservableCollection<DAModel>();
            DAModel newDAmodel = null;
            // spect has the same shape as the calibration spectra. It is filled by the
            // power-transform loop, where entries for negative raw values stay at 0.
            float[,] spect = new float[spc.ns, spc.nw];
            float[,] l_rspec = null;
            float[,] l_tspec = null;
            Serie rserie = null;
            Serie tserie = null;
            // para.mode, bvs, rpls, scripted, Faktors, CVg and CVtype are read by the worker but
            // not assigned in this method. They keep whatever default(Parameter) holds for them.
            Parameter para = default(Parameter);
            para.verbosity = verbosity;
            // Selection indices are used directly as scatter codes. The report maps them as 1 SNV
            // detrend, 2 SNV, 3 detrend, 4 MSC, 5 EMSC, 6 continuum removal, 7 normalize and 8
            // auto-scale, with 0 for none.
            int scatt = myDAScatterCorrection.SelectedIndex;
            int scatt2 = myDA2ScatterCorrection.SelectedIndex;
            // A signal index above 0 asks for a signal-correction model. The lookup further down
            // may reset it to 0 when no model matches.
            int signal = myDASignalCorrection.SelectedIndex;
            int signal2 = myDA2SignalCorrection.SelectedIndex;
            // The skip value counts the points left out between kept points, so skip 0 gives rf =
            // 1 and keeps every point.
            int rf = (int)(myDASkip.Value + 1);
            // Only method index 0 selects SIMCA. Every other index leaves SVM.
            para.algorithm = "SVM";
            if (mydMethod.SelectedIndex == 0)
                para.algorithm = "SIMCA";
            para.fast = fast;
            // para.der and der0..der3 are recorded before any fallback. The derivative settings
            // themselves are never changed after this point.
            para.der = der_sel;
            para.der0 = der0;
            para.der1 = der1;
            para.der2 = der2;
            para.der3 = der3;
            // When the second pretreatment is switched off, its settings are forced to neutral
            // values: no scatter correction, no derivative, and smoothing parameters of 1.
            if (DASpectra2PretLbL.IsChecked == false) {
                scatt2 = 0;
                der2_sel = 0;
                der20 = 0;
                der21 = 0;
                der22 = 1;
                der23 = 1;
            }
            // para.scatt is written now, and the EMSC fallback below updates it again so the
            // report and the stored model show MSC when EMSC could not be set up.
            para.scatt = scatt;
            para.signal = signal;
            // The d2er fields take the already neutralised values when the second pretreatment is
            // off, so the report and the model show no second derivative.
            para.d2er = der2_sel;
            para.d2er0 = der20;
            para.d2er1 = der21;
            para.d2er2 = der22;
            para.d2er3 = der23;
            para.scatt2 = scatt2;
            para.signal2 = signal2;
            // For example, skip 2 gives rf = 3, and the worker then takes columns preoffset,
            // preoffset+3, and so on.
            para.rf = rf;
            // The pass count and the t and gH limits are only written into the report and, for the
            // pass count, into the model. This method performs no outlier elimination itself.
            para.OutlierPasses = (int)myDAOutl.Value;
            para.TOutl = (double)myDATOutl.Value;
            para.HOutl = (double)myDAHOutl.Value;
            // Cook's distance limit by selection index: 0 gives 1, 1 gives 0.5 and 2 gives 0.
            para.CDOutl = 1;
            if (myDACDOutl.SelectedIndex == 1)
                para.CDOutl = 0.5;
            else if (myDACDOutl.SelectedIndex == 2)
                para.CDOutl = 0;
            // outlType is reset before the checkboxes add their flags. For example, gH and Cook
            // together give 1 + 32 = 33.
            para.outlType = 0;
            // Outlier statistics are packed as bit flags: gH = 1, T2 = 4, Cook = 32, t = 64. The
            // report decodes them with modulo tests, for example outlType % 128 >= 64 for t.
            if (HOutlCh.IsChecked == true)
                para.outlType += 1;
            if (T2OutlCh.IsChecked == true)
                para.outlType += 4;
            if (CDOutlCh.IsChecked == true)
                para.outlType += 32;
            if (TOutlCh.IsChecked == true)
                para.outlType += 64;
            // This is only a notice, and the run continues with the passes set but no statistic
            // selected.
            if (para.OutlierPasses > 0 && TOutlCh.IsChecked == false && HOutlCh.IsChecked == false && T2OutlCh.IsChecked == false && CDOutlCh.IsChecked == false) {
                OnInformation("Outlier elimination passes selected (n = " + para.OutlierPasses + "), but no statistic to select outliers is marked:\nt value, gH value, T2 value or Cook's distance.");
            }
            // DisplayOutlier % 4 >= 2 tests the second bit of that setting. Runs with more than 10
            // 000 calibration samples are refused while it is set.
            if (verbosity < 3 && defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && spc.ns > 10000) {
                OnInformation("It is mandatory to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 10 000 samples.");
                return;
            }
            // Unlike the check above, this notice does not stop the run.
            if (myRedSample.IsChecked == true && spc.ns > 10000) {
                OnInformation("Removing redundant samples is very time consuming, when the calibration sample set has more than 10 000 samples.");
            }
            // numC is an exponent, not the complexity itself; the SVM learner raises para.power to
            // it. numT becomes the SMO Tolerance and numEpsilon its Epsilon.
            para.numC = (double)mydC.Value;
            para.Csteps = (int)mydCsteps.Value;
            para.numT = (double)mydG.Value;
            para.Gsteps = (int)mydGsteps.Value;
            // The granularity selection sets the base for the SVM complexity: index 0 gives 2,
            // index 1 gives 10 and index 2 gives 100.
            para.power = 10;
            if (mydGranularity.SelectedIndex == 0) {
                para.power = 2;
            }
            if (mydGranularity.SelectedIndex == 2) {
                para.power = 100;
            }
            para.numEpsilon = (double)mydE.Value;
            // nH appears in the report beside the redundant-sample setting.
            para.nH = (double)myDAnHOutl.Value;
            // PLSSquare is the exponent applied to every non-negative raw value of the
            // calibration, repeatability and test spectra. With 1 the values pass through
            // unchanged.
            para.PLSSquare = (float)myDASquare.Value;
            // para.nw starts as the calibration column count. A value of 0 marks non-spectral
            // data, for which the worker builds inputs from reference variables.
            para.nw = spc.nw;
            // An empty lower bound becomes the control's Minimum and an empty upper bound its
            // Maximum. An unset used range therefore spans everything the controls allow.
            para.swll = ((!myDAswll.Value.HasValue) ? myDAswll.Minimum : ((double)myDAswll.Value));
            para.swlu = ((!myDAswlu.Value.HasValue) ? myDAswlu.Maximum : ((double)myDAswlu.Value));
            // Unlike the used range, the exclusion window's lower bound also falls back to the
            // control's Minimum.
            para.swell = ((!myDAswell.Value.HasValue) ? myDAswell.Minimum : ((double)myDAswell.Value));
            // A missing upper bound of an exclusion window defaults to the control's Minimum.
            // Combined with the strict comparisons below, an unset window excludes nothing.
            para.swelu = ((!myDAswelu.Value.HasValue) ? myDAswelu.Minimum : ((double)myDAswelu.Value));
            // Both bounds of the second exclusion window fall back to Minimum. An unset window is
            // then the empty open interval between two equal values.
            para.swe2ll = ((!myDAswe2ll.Value.HasValue) ? myDAswe2ll.Minimum : ((double)myDAswe2ll.Value));
            para.swe2lu = ((!myDAswe2lu.Value.HasValue) ? myDAswe2lu.Minimum : ((double)myDAswe2lu.Value));
            // Empty text or text that is not a number in the current culture stops the start with
            // a warning before any work starts.
            if (!double.TryParse(myDAMissingValue.Text, out para.missingValue)) {
                OnWarning("Missing value is not a valid number.");
                return;
            }
            // The reference vectors are cleared so nothing from an earlier run reaches pretreat.
            // They are filled again only by the auto-scale routine or after an MSC or EMSC pass
            // below.
            mscmean = null;
            mscmean1 = null;
            mscmean2 = null;
            // EMSC takes the first spectrum of the selected sample set as its vector. If that set
            // cannot be found, the method falls back to MSC (code 4).
            if (scatt == 5) {
                // fo stays -1 when nothing is selected or no series name matches. When several
                // series share the name, the last one found wins.
                int fo = -1;
                string er = "";
                // er stays empty when nothing is selected, so the warning then names no set.
                if (DAEMSCFileList.SelectedIndex >= 0) {
                    er = DAEMSCFileList.SelectedItem.ToString();
                    for (int ie = 0; ie < series.Count; ie++) {
                        if (series.ElementAt(ie).Name == DAEMSCFileList.SelectedItem.ToString())
                            fo = ie;
                    }
                }
                if (fo > -1) {
                    // Only row 0 of the converted set is copied. emsc_vector therefore takes that
                    // set's column count.
                    Spectra emscfile = Serie2spc(series.ElementAt(fo));
                    emsc_vector = new float[emscfile.nw];
                    for (int w = 0; w < emscfile.nw; w++) {
                        emsc_vector[w] = emscfile.l_spect[0, w];
                    }
                } else {
                    OnWarning("Sample set " + er + " not found: MSC instead of EMSC");
                    // Both the local code used for pretreat and para.scatt are switched, so
                    // processing, report and stored model all agree on MSC.
                    scatt = 4;
                    para.scatt = 4;
                }
            } else if (scatt == 8) {
                // The first auto-scale vectors come from the raw spc.l_spect, before the power
                // transform. The second auto-scale further down uses the already pretreated
                // spectra.
                AutoScaleVectors();
            }
            // The signal-correction model is looked up by name in project.scmodels. If names
            // repeat, the last match wins.
            if (signal > 0) {
                int index = -1;
                string selected = "";
                if (DAEPOFileList.SelectedIndex >= 0) {
                    selected = DAEPOFileList.SelectedItem.ToString();
                    for (int m = 0; m < project.scmodels.Count; m++) {
                        if (project.scmodels[m].Name == DAEPOFileList.SelectedItem.ToString())
                            index = m;
                    }
                }
                if (index > -1) {
                    // sc keeps the chosen model for the rest of the run. Its Factor, taken from
                    // myDAEPOfactor, later scales the loadings stored in the model's
                    // SignalCorrection.
                    sc = project.scmodels[index];
                    sc.Factor = (float)myDAEPOfactor.Value;
                    // This notice lists only the first-pass scatter and derivative, because only
                    // the first pass uses the signal correction during pretreatment.
                    OnInformation("Please verify that the prior pre-treatments of the signal correction model and their sequence agree with the settings for model development here:\r\n\r\nPre-treatments in signal correction model:\r\n" + project.scmodels[index]._pretreatments + "\r\n\r\nPre-treatments selected:\r\n" + ((myDAScatterCorrection.SelectedIndex > 0) ? (myDAScatterCorrection.SelectedValue.ToString() + "\n") : "") + ((der_sel > 0) ? (myDADerivativeKind.SelectedValue.ToString() + ", " + der0 + "," + der1 + "," + der2 + "," + der3 + "\n") : ""));
                } else {
                    OnWarning("Model " + selected + " not found or not selected.");
                    // The signal is switched off in both the local value and para, so pretreat and
                    // the stored model skip signal correction together.
                    signal = 0;
                    para.signal = 0;
                }
            }
            // This mirrors the first EMSC lookup, filling emsc_vector2 from row 0 of the named
            // series or falling back to MSC for the second pass.
            if (scatt2 == 5) {
                int index = -1;
                string selected = "";
                if (DA2EMSCFileList.SelectedIndex >= 0) {
                    selected = DA2EMSCFileList.SelectedItem.ToString();
                    for (int k = 0; k < series.Count; k++) {
                        if (series.ElementAt(k).Name == DA2EMSCFileList.SelectedItem.ToString())
                            index = k;
                    }
                }
                if (index > -1) {
                    Spectra emscfile2 = Serie2spc(series.ElementAt(index));
                    emsc_vector2 = new float[emscfile2.nw];
                    for (int w = 0; w < emscfile2.nw; w++) {
                        emsc_vector2[w] = emscfile2.l_spect[0, w];
                    }
                } else {
                    OnWarning("Sample set " + selected + " not found: MSC instead of EMSC");
                    // Only the second pass falls back, and the first pass keeps its own EMSC
                    // setting.
                    scatt2 = 4;
                    para.scatt2 = 4;
                }
            }
            // The first scatter code 2 is renamed to 102 before pretreat is called. Reports and
            // descriptions treat 2 and 102 both as SNV.
            if (scatt == 2) {
                // Only the local code passed to pretreat changes. para.scatt keeps 2, which the
                // report and ScatterDesc treat as SNV as well.
                scatt = 102;
            }
            if (scatt2 == 2) {
                scatt2 = 102;
            }
            // sc2 starts as the first signal model, so it always refers to some model even when no
            // second signal correction is chosen.
            var sc2 = sc;
            // The second signal-correction choice does not enter pretreatment, because the second
            // pretreat call receives signal 0. It only decides whether SignalCorrection2 is stored
            // in the model.
            if (signal2 > 0) {
                int index = -1;
                string selected = "";
                if (DA2EPOFileList.SelectedIndex >= 0) {
                    selected = DA2EPOFileList.SelectedItem.ToString();
                    for (int m = 0; m < project.scmodels.Count; m++) {
                        if (project.scmodels[m].Name == DA2EPOFileList.SelectedItem.ToString())
                            index = m;
                    }
                }
                if (index > -1) {
                    sc2 = project.scmodels[index];
                    sc2.Factor = (float)myDA2EPOfactor.Value;
                    // This notice lists both pretreatment passes, using my2DerivativeKind for the
                    // second derivative's name.
                    OnInformation("Please verify that the prior pre-treatments of the signal correction model and their sequence agree with the settings for model development here:\r\n\r\nPre-treatments in signal correction model:\r\n" + project.scmodels[index]._pretreatments + "\r\n\r\nPre-treatments selected:\r\n" + ((myDAScatterCorrection.SelectedIndex > 0) ? (myDAScatterCorrection.SelectedValue.ToString() + "\n") : "") + ((der_sel > 0) ? (myDADerivativeKind.SelectedValue.ToString() + ", " + der0 + "," + der1 + "," + der2 + "," + der3 + "\n") : "") + ((myDA2ScatterCorrection.SelectedIndex > 0) ? (myDA2ScatterCorrection.SelectedValue.ToString() + "\n") : "") + ((der2_sel > 0) ? (my2DerivativeKind.SelectedValue.ToString() + ", " + der20 + "," + der21 + "," + der22 + "," + der23 + "\n") : ""));
                } else {
                    OnWarning("Model " + selected + " not found or not selected.");
                    signal2 = 0;
                    para.signal2 = 0;
                }
            }
            bool negative = false;
            int eqa_nw = spc.nw;
            // A single negative value anywhere sets negative, but the loop still continues so
            // every other value is transformed.
            for (int s = 0; s < spc.ns; s++) {
                for (int w = 0; w < spc.nw; w++) {
                    // Negative values are left as 0 and not raised to PLSSquare. Any negative
                    // value triggers a full redo from the raw spectra further down.
                    if ((double)spc.l_spect[s, w] < 0.0) {
                        negative = true;
                    } else {
                        // For example, a value of 0.25 with PLSSquare 0.5 becomes 0.5.
                        spect[s, w] = (float)Math.Pow(spc.l_spect[s, w], para.PLSSquare);
                    }
                }
            }
            // The offsets from the first pass are captured into ppreoffset and ppostoffset. The
            // second pass then adds its own offsets, so the totals cover both derivative windows.
            nmdl.ppreoffset = 0;
            nmdl.ppostoffset = 0;
            // The first pass applies the signal correction and passes a null reference so pretreat
            // derives its own. pretreat reports the columns lost at each end in nmdl.preoffset and
            // nmdl.postoffset, which are read straight after.
            spect = pretreat(spect, spc.ns, spc.nw, scatt, der_sel, der0, der1, der2, der3, signal, null, emsc_vector, spc.nw1);
            nmdl.ppreoffset = nmdl.preoffset;
            nmdl.ppostoffset = nmdl.postoffset;
            // After an MSC or EMSC pass, pretreat leaves the reference spectrum in mscmean. It is
            // kept here because mscmean is overwritten by the second pass.
            if (scatt == 4 || scatt == 5)
                mscmean1 = mscmean;
            // The second pass runs only for a second scatter or derivative. A second signal
            // correction alone does not trigger it.
            if (scatt2 > 0 || der2_sel > 0) {
                if (scatt2 == 8) {
                    // The second auto-scale is computed on the already pretreated spectra, not on
                    // the raw ones.
                    mscmean2 = new float[spc.nw];
                    for (int w = 0; w < spc.nw; w++) {
                        for (int s = 0; s < spc.ns; s++) {
                            mscmean2[w] += spect[s, w];
                        }
                        mscmean2[w] /= spc.ns;
                    }
                    emsc_vector2 = new float[spc.nw];
                    for (int w = 0; w < spc.nw; w++) {
                        for (int s = 0; s < spc.ns; s++) {
                            emsc_vector2[w] += (spect[s, w] - mscmean2[w]) * (spect[s, w] - mscmean2[w]);
                        }
                        emsc_vector2[w] = (float)Math.Sqrt(emsc_vector2[w] / (float)(spc.ns - 1));
                    }
                }
                // The second pass gets no signal correction and no MSC reference. Its EMSC or
                // auto-scale vector comes from emsc_vector2.
                spect = pretreat(spect, spc.ns, spc.nw, scatt2, der2_sel, der20, der21, der22, der23, 0, null, emsc_vector2, spc.nw1);
                // For example, first-pass offsets of 2 and 2 plus second-pass offsets of 3 and 3
                // give ppreoffset 5 and ppostoffset 5.
                nmdl.ppreoffset += nmdl.preoffset;
                nmdl.ppostoffset += nmdl.postoffset;
                // The second MSC or EMSC reference is captured from mscmean right after the second
                // pass, before anything else can overwrite it.
                if (scatt2 == 4 || scatt2 == 5)
                    mscmean2 = mscmean;
            }
            if (negative) {
                // The warning appears only when the power control is enabled. The redo below
                // happens in either case.
                if (myDASquare.IsEnabled)
                    OnWarning("Negative spectrum value\r\nNo transformation of x data possible.");
                nmdl.ppreoffset = 0;
                nmdl.ppostoffset = 0;
                // In the negative case, both pretreatment passes are repeated on the untransformed
                // l_spect, and the offsets are reset so they reflect only this pass.
                spect = pretreat(spc.l_spect, spc.ns, spc.nw, scatt, der_sel, der0, der1, der2, der3, signal, null, emsc_vector, spc.nw1);
                // After the redo, ppreoffset and ppostoffset hold the first pass only until the
                // optional second pass has run.
                nmdl.ppreoffset = nmdl.preoffset;
                nmdl.ppostoffset = nmdl.postoffset;
                if (scatt2 > 0 || der2_sel > 0)
                    spect = pretreat(spect, spc.ns, spc.nw, scatt2, der2_sel, der20, der21, der22, der23, 0, null, emsc_vector2, spc.nw1);
                // negative is cleared so the repeat and test checks below start from false.
                para.nw = spc.nw;
                negative = false;
            }
            for (int w = 0; w < spc.nw; w++) {
                // The wavelength of column i is sw + i*wi. Columns outside [swll, swlu] or
                // strictly inside either exclusion window are set to zero rather than removed, so
                // column indices still line up with the offsets and the skip factor.
                if ((double)(spc.sw + (float)w * spc.wi) < para.swll || (double)(spc.sw + (float)w * spc.wi) > para.swlu) {
                    for (int s = 0; s < spc.ns; s++)
                        spect[s, w] = 0f;
                } else if (((double)(spc.sw + (float)w * spc.wi) > para.swell && (double)(spc.sw + (float)w * spc.wi) < para.swelu) || ((double)(spc.sw + (float)w * spc.wi) > para.swe2ll && (double)(spc.sw + (float)w * spc.wi) < para.swe2lu)) {
                    for (int s = 0; s < spc.ns; s++)
                        spect[s, w] = 0f;
                }
            }
            eqa_nw = 0;
            // This counts the columns used in the model: the first preoffset and the last
            // postoffset points are skipped, then every rf-th column is taken. For example, with
            // nw = 100, preoffset = 2, postoffset = 2 and rf = 3, the kept columns are 2, 5, ...,
            // 95, which makes 32.
            for (int w = nmdl.preoffset; w < spc.nw; w++) {
                // This pre-check uses nmdl.preoffset and nmdl.postoffset as last set by pretreat.
                // The worker repeats the count with the summed ppreoffset and ppostoffset.
                if ((w - nmdl.preoffset) % rf == 0 && w < spc.nw - nmdl.postoffset)
                    eqa_nw++;
            }
            // A data set with no columns passes this guard, because non-spectral inputs are built
            // from reference variables inside the worker.
            if (eqa_nw < 1 && spc.nw > 0) {
                OnError("After math pre-treatment and skipping datapoints there are too few wavelength to perform a DA calculation.");
                return;
            }
            // Index 0 of the repeatability list counts as no set, so only later entries are looked
            // up.
            if (DARFileList.SelectedIndex > 0) {
                if (spc.nw == 0) {
                    OnWarning("Repeatability sample set not supported for non-spectral data sets.");
                    rserie = null;
                } else {
                    int index = -1;
                    for (int k = 0; k < series.Count; k++) {
                        if (series.ElementAt(k).Name == DARFileList.SelectedItem.ToString())
                            index = k;
                    }
                    if (index > -1) {
                        float rfactor = 0f;
                        // A factor that does not parse leaves 0 in para.PLSRfactor.
                        float.TryParse(myDARFactor.SelectedValue.ToString(), out rfactor);
                        para.PLSRfactor = rfactor;
                        rserie = series.ElementAt(index);
                        // A repeat set is used only with exactly the calibration column count,
                        // because its columns are matched position by position to the calibration
                        // ones.
                        if (spc.nw == rserie.Nw) {
                            negative = false;
                            l_rspec = new float[rserie.samples.Count, rserie.Nw];
                            for (int s = 0; s < rserie.samples.Count; s++) {
                                for (int w = 0; w < rserie.Nw; w++) {
                                    // Negative repeat values are left as 0, like the calibration
                                    // ones, but here they stop the whole start after pretreatment
                                    // rather than triggering a redo.
                                    if (rserie.samples.ElementAt(s).Spect[w] < 0f) {
                                        negative = true;
                                    } else {
                                        l_rspec[s, w] = (float)Math.Pow(rserie.samples.ElementAt(s).Spect[w], para.PLSSquare);
                                    }
                                }
                            }
                            nmdl.ppreoffset = 0;
                            nmdl.ppostoffset = 0;
                            // Repeat spectra are pretreated with the calibration MSC mean and EMSC
                            // vector, so they are corrected against the calibration reference
                            // rather than against their own mean.
                            l_rspec = pretreat(l_rspec, rserie.samples.Count, spc.nw, scatt, der_sel, der0, der1, der2, der3, signal, mscmean1, emsc_vector, rserie.Dc);
                            nmdl.ppreoffset = nmdl.preoffset;
                            nmdl.ppostoffset = nmdl.postoffset;
                            if (scatt2 > 0 || der2_sel > 0)
                                l_rspec = pretreat(l_rspec, rserie.samples.Count, spc.nw, scatt2, der2_sel, der20, der21, der22, der23, 0, mscmean2, emsc_vector2, rserie.Dc);
                            // The calibration's used range and exclusion windows are applied, so
                            // zeroed columns match the calibration spectra.
                            for (int w = 0; w < spc.nw; w++) {
                                if ((double)(spc.sw + (float)w * spc.wi) < para.swll || (double)(spc.sw + (float)w * spc.wi) > para.swlu) {
                                    for (int s = 0; s < rserie.Ns; s++)
                                        l_rspec[s, w] = 0f;
                                } else if (((double)(spc.sw + (float)w * spc.wi) > para.swell && (double)(spc.sw + (float)w * spc.wi) < para.swelu) || ((double)(spc.sw + (float)w * spc.wi) > para.swe2ll && (double)(spc.sw + (float)w * spc.wi) < para.swe2lu)) {
                                    for (int s = 0; s < rserie.Ns; s++)
                                        l_rspec[s, w] = 0f;
                                }
                            }
                            if (negative) {
                                // The error returns from the start method itself, so no worker
                                // runs and no model is built.
                                OnError("Negative spectrum value in r file.\r\nNo transformation of x data possible for this r file.");
                                return;
                            }
                        } else {
                            // A mismatch only drops the repeat set, and the run continues without
                            // it.
                            OnWarning(DARFileList.SelectedItem.ToString() + " and " + aktiveserie.Name + " don't match for number of data points.");
                            rserie = null;
                        }
                    } else {
                        OnWarning(DARFileList.SelectedItem.ToString() + " not found");
                        rserie = null;
                    }
                }
            }
            // Index 0 of the test list counts as no test set. Unlike the repeat set, there is no
            // separate rule for non-spectral data at this point.
            if (DATFileList.SelectedIndex > 0) {
                int index = -1;
                for (int k = 0; k < series.Count; k++) {
                    if (series.ElementAt(k).Name == DATFileList.SelectedItem.ToString())
                        index = k;
                }
                if (index > -1) {
                    tserie = series.ElementAt(index);
                    // A test set with a different column count is dropped with a warning, and the
                    // run goes on without it.
                    if (spc.nw == tserie.Nw) {
                        negative = false;
                        l_tspec = new float[tserie.samples.Count, tserie.Nw];
                        for (int s = 0; s < tserie.samples.Count; s++) {
                            for (int w = 0; w < tserie.Nw; w++) {
                                if (tserie.samples.ElementAt(s).Spect[w] < 0.0) {
                                    negative = true;
                                } else {
                                    l_tspec[s, w] = (float)Math.Pow(tserie.samples.ElementAt(s).Spect[w], para.PLSSquare);
                                }
                            }
                        }
                        nmdl.ppreoffset = 0;
                        nmdl.ppostoffset = 0;
                        // The test spectra receive exactly the calibration pretreatment chain,
                        // reference vectors and exclusions, so the models see them on the same
                        // scale.
                        l_tspec = pretreat(l_tspec, tserie.samples.Count, spc.nw, scatt, der_sel, der0, der1, der2, der3, signal, mscmean1, emsc_vector, tserie.Dc);
                        nmdl.ppreoffset = nmdl.preoffset;
                        nmdl.ppostoffset = nmdl.postoffset;
                        if (scatt2 > 0 || der2_sel > 0)
                            l_tspec = pretreat(l_tspec, tserie.samples.Count, spc.nw, scatt2, der2_sel, der20, der21, der22, der23, 0, mscmean2, emsc_vector2, tserie.Dc);
                        // The calibration's used range and exclusion windows are applied to the
                        // test spectra as well.
                        for (int w = 0; w < spc.nw; w++) {
                            if ((double)(spc.sw + (float)w * spc.wi) < para.swll || (double)(spc.sw + (float)w * spc.wi) > para.swlu) {
                                for (int s = 0; s < tserie.Ns; s++)
                                    l_tspec[s, w] = 0f;
                            } else if (((double)(spc.sw + (float)w * spc.wi) > para.swell && (double)(spc.sw + (float)w * spc.wi) < para.swelu) || ((double)(spc.sw + (float)w * spc.wi) > para.swe2ll && (double)(spc.sw + (float)w * spc.wi) < para.swe2lu)) {
                                for (int s = 0; s < tserie.Ns; s++)
                                    l_tspec[s, w] = 0f;
                            }
                        }
                        if (negative) {
                            // Negative test values stop the whole start after pretreatment, just
                            // like negative repeat values.
                            OnError("Negative spectrum value in test set.\r\nNo transformation of x data possible for this test set.");
                            return;
                        }
                    } else {
                        OnWarning(DATFileList.SelectedItem.ToString() + " and " + aktiveserie.Name + " don't match for number of data points.");
                        tserie = null;
                    }
                } else {
                    OnWarning(DATFileList.SelectedItem.ToString() + " not found");
                    tserie = null;
                }
            }
            // The prepared sets and spectra travel into the worker through para. The worker copies
            // them back into the captured locals before use.
            para.rserie = rserie;
            para.tserie = tserie;
            para.spect = spect;
            para.tspect = tspect;
            para.l_rspec = l_rspec;
            para.l_tspec = l_tspec;
            para.name = spc.fileid;
            // With the log option on, reference values are converted to base-10 logs before
            // grouping. For example, 100 becomes 2 and falls into group 2.
            para.logValue = myDALog.IsChecked == true;
            // The running-output panels are shown before the worker starts, so the progress
            // handlers have a visible grid to write into.
            ClearScreen();
            myRunningOutputLeft.Visibility = Visibility.Visible;
            RunningOutputGrid.Visibility = Visibility.Visible;
            myDGBlock.Visibility = Visibility.Visible;
            // Type 0 sets up a six-column summary grid. The status and outlier progress codes
            // rebuild the grid columns anyway.
            if (type == 0) {
                for (int col = myDGBlock.Columns.Count; col > 0; col--) {
                    myDGBlock.Columns.RemoveAt(col - 1);
                }
                myDGBlock.Columns.Add(AddDataGridTextColumn("Constituent", 100, isReadOnly: true, "[0]"));
                myDGBlock.Columns.Add(AddDataGridTextColumn("Factor", 100, isReadOnly: true, "[1]"));
                myDGBlock.Columns.Add(AddDataGridTextColumn("n", 100, isReadOnly: true, "[2]"));
                myDGBlock.Columns.Add(AddDataGridTextColumn("Group", 100, isReadOnly: true, "[3]"));
                myDGBlock.Columns.Add(AddDataGridTextColumn("RMSEP", 100, isReadOnly: true, "[4]"));
                myDGBlock.Columns.Add(AddDataGridTextColumn("RSQ", 100, isReadOnly: true, "[5]"));
            }
            llist = new List<string[]>();
            myDGBlock.ItemsSource = null;
            // The project panel stays disabled for the whole run and is enabled again in the
            // completion handler, including after an error.
            myProject.IsEnabled = false;
            // These arrays are captured by both the worker and the progress handler. The UI reads
            // them only while the worker waits for wait to clear.
            int[] predicted = null;
            int[] outputsst = null;
            int[] predictedsv = null;
            int[] outputssv = null;
            // DoWork runs on a pool thread. ProgressChanged and RunWorkerCompleted run on the
            // thread that started the worker, which is why all UI work happens in those two
            // handlers.
            BackgroundWorker newModel = new BackgroundWorker();
            newModel.WorkerReportsProgress = true;
            newModel.DoWork += delegate (object o, DoWorkEventArgs e)
            {
                BackgroundWorker backgroundWorker = o as BackgroundWorker;
                timer = Stopwatch.StartNew();
                string bs = "Start DA:";
                // e.Result is set before any work starts, so every early return still hands para
                // to the completion handler.
                e.Result = para;
                try {
                    // For example, a mode of 12 is reduced to 2 and reported as "next DA (mDA)
                    // regression".
                    int mode = para.mode;
                    // Modes above 2 are reduced modulo 10 when choosing the regression label for
                    // the report.
                    if (para.mode > 2)
                        mode %= 10;
                    // doc and docu are fields. The report is built section by section during the
                    // run and written to PDF only at the end.
                    doc = new Documentation();
                    docu = doc.CreateDocument();
                    doc.WriteToDocument(docu, "Calibration Development Report - DA", 0);
                    doc.WriteToDocument(docu, "\n\n");
                    doc.WriteToDocument(docu, "Calibration set: \t\t" + spc.fileid);
                    doc.WriteToDocument(docu, "\tNo. of samples: \t" + spc.ns);
                    // The x unit comes from aktiveserie, while the wavelength numbers come from
                    // spc.
                    doc.WriteToDocument(docu, "\tWavelengths: \t" + spc.sw + "-" + spc.ew + " " + aktiveserie.xUnit + ", " + spc.nw + " dp");
                    if (para.tserie != null) {
                        doc.WriteToDocument(docu, "Test set: \t\t" + para.tserie.Name + "\tn = " + para.tserie.Ns);
                    }
                    if (para.rserie != null) {
                        doc.WriteToDocument(docu, "Repeatability set: \t\t" + para.rserie.Name + "\tn = " + para.rserie.Ns);
                    }
                    doc.WriteToDocument(docu, "\n\n");
                    doc.WriteToDocument(docu, "Options settings: ");
                    string stext = "(none)";
                    // Code 102, used internally for SNV, is reported as SNV just like 2.
                    if (para.scatt == 1)
                        stext = "SNV detrend";
                    else if (para.scatt == 2 || para.scatt == 102)
                        stext = "SNV";
                    else if (para.scatt == 3)
                        stext = "detrend";
                    else if (para.scatt == 4)
                        stext = "MSC";
                    else if (para.scatt == 5)
                        stext = "EMSC";
                    else if (para.scatt == 6)
                        stext = "Continuum removal";
                    else if (para.scatt == 7)
                        stext = "Normalize";
                    else if (para.scatt == 8)
                        stext = "Auto-scale";
                    doc.WriteToDocument(docu, "\tScatter: \t" + stext);
                    stext = "(none)";
                    if (para.der == 1)
                        stext = "ISI";
                    else if (para.der == 2)
                        stext = "Norris";
                    else if (para.der == 3)
                        stext = "Savitzky-Golay";
                    doc.WriteToDocument(docu, "\tDerivative: \t" + stext + "," + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3);
                    stext = "(none)";
                    if (para.scatt2 == 1)
                        stext = "SNV detrend";
                    else if (para.scatt2 == 2 || para.scatt2 == 102)
                        stext = "SNV";
                    else if (para.scatt2 == 3)
                        stext = "detrend";
                    else if (para.scatt2 == 4)
                        stext = "MSC";
                    else if (para.scatt2 == 5)
                        stext = "EMSC";
                    else if (para.scatt2 == 6)
                        stext = "Continuum removal";
                    else if (para.scatt2 == 7)
                        stext = "Normalize";
                    else if (para.scatt2 == 8)
                        stext = "Auto-scale";
                    // Second-pass lines are added only when a second scatter or derivative is
                    // active.
                    if (para.scatt2 > 0)
                        doc.WriteToDocument(docu, "\t2. Scatter: \t" + stext);
                    stext = "(none)";
                    if (para.d2er == 1)
                        stext = "ISI";
                    else if (para.d2er == 2)
                        stext = "Norris";
                    else if (para.d2er == 3)
                        stext = "Savitzky-Golay";
                    if (para.d2er > 0)
                        doc.WriteToDocument(docu, "\t2. Derivative: \t" + stext + "," + para.d2er0 + "," + para.d2er1 + "," + para.d2er2 + "," + para.d2er3);
                    doc.WriteToDocument(docu, "\tSkip: \t" + para.rf);
                    if (mode == 0)
                        doc.WriteToDocument(docu, "DA regression");
                    else if (mode == 1)
                        doc.WriteToDocument(docu, "PCA regression");
                    else if (mode == 2)
                        doc.WriteToDocument(docu, "next DA (mDA) regression");
                    // BVS takes precedence, so rDA is reported only when BVS is off.
                    if (para.bvs)
                        doc.WriteToDocument(docu, "\tBVSDA");
                    else if (para.rpls)
                        doc.WriteToDocument(docu, "\trDA");
                    doc.WriteToDocument(docu, "\tmax no. factors: \t" + para.Faktors);
                    stext = "";
                    // CVtype 0 prints an empty text. Codes above 8 also leave the text empty.
                    if (para.CVtype == 0)
                        stext = "";
                    else if (para.CVtype == 1)
                        stext = "as given, blockwise";
                    else if (para.CVtype == 2)
                        stext = "sorted by lab value, blockwise";
                    else if (para.CVtype == 3)
                        stext = "as given, every ith";
                    else if (para.CVtype == 4)
                        stext = "sorted by lab value, every ith";
                    else if (para.CVtype == 5)
                        stext = "pseudo randomized";
                    else if (para.CVtype == 6)
                        stext = "by scan date";
                    else if (para.CVtype == 7)
                        stext = "by scan year";
                    else if (para.CVtype == 8)
                        stext = "by categorical variable";
                    doc.WriteToDocument(docu, "\tCV type: \t" + stext);
                    doc.WriteToDocument(docu, "\tCV groups: \t" + para.CVg);
                    doc.WriteToDocument(docu, "Outlier runs: \t\t" + para.OutlierPasses);
                    if (para.OutlierPasses > 0) {
                        // Each test isolates one flag. For example, outlType 37 (32 + 4 + 1)
                        // reports gH, T2 and Cook, and 37 % 128 = 37, which is below 64, so no t
                        // limit.
                        if (para.outlType % 128 >= 64)
                            doc.WriteToDocument(docu, "\tt limit: \t" + para.TOutl);
                        if (para.outlType % 2 >= 1)
                            doc.WriteToDocument(docu, "\tgH limit: \t" + para.HOutl);
                        if (para.outlType % 8 >= 4)
                            doc.WriteToDocument(docu, "\tT2 limit: ");
                        if (para.outlType % 64 >= 32)
                            doc.WriteToDocument(docu, "\tCook's limit: \t" + para.CDOutl);
                    }
                    doc.WriteToDocument(docu, "Remove redundant samples: \t" + para.RedSample + "\t(nH limit: " + para.nH + ")");
                    doc.WriteToDocument(docu, "\n");
                    doc.WriteToDocument(docu, "Wavelength range");
                    doc.WriteToDocument(docu, "\tused:\t" + para.swll + " - " + para.swlu + " " + aktiveserie.xUnit);
                    // A window is printed only when its lower bound is at least 0.1 below its
                    // upper bound. Unset windows, with both bounds equal, are omitted.
                    if (para.swell - para.swelu <= -0.1)
                        doc.WriteToDocument(docu, "\texcluded:\t" + para.swell + " - " + para.swelu + " " + aktiveserie.xUnit);
                    if (para.swe2ll - para.swe2lu <= -0.1)
                        doc.WriteToDocument(docu, "\texcluded:\t" + para.swe2ll + " - " + para.swe2lu + " " + aktiveserie.xUnit);
                    // This paragraph opens the sample listing header in the first section of the
                    // report.
                    var paragraph = docu.Sections[0].AddParagraph();
                    paragraph.AddText("\n\nPos.\tName\t\tUID\n");
                    DateTime dtnow = DateTime.Now;
                    string inputsource = para.name;
                    int Faktors = para.Faktors;
                    int OutlierPasses = para.OutlierPasses;
                    // rf, spect and the set references are reread from para. They hold the same
                    // values and references prepared on the UI thread.
                    rf = para.rf;
                    double TOut = para.TOutl;
                    double HOut = para.HOutl;
                    int CVg = para.CVg;
                    int CVtype = para.CVtype;
                    double missingValue = para.missingValue;
                    spect = para.spect;
                    tspect = para.tspect;
                    tserie = para.tserie;
                    l_tspec = para.l_tspec;
                    rserie = para.rserie;
                    l_rspec = para.l_rspec;
                    verbosity = para.verbosity;
                    int nw = para.nw;
                    float[] mean = new float[nw];
                    float[] stdv = new float[nw];
                    double[,] sVar = null;
                    int pos = 0;
                    // all is the number of reference variables. The positive progress codes use it
                    // as the progress bar maximum.
                    all = spc.nc;
                    eqa_nw = 0;
                    // For example, with nw 100, ppreoffset 5, ppostoffset 5 and rf 1, columns 5
                    // through 94 are kept, so eqa_nw is 90.
                    for (int w = nmdl.ppreoffset; w < nw; w++) {
                        if ((w - nmdl.ppreoffset) % rf == 0 && w < nw - nmdl.ppostoffset)
                            eqa_nw++;
                    }
                    // Modes of 100 and above use every column without skipping or offsets.
                    if (para.mode >= 100)
                        eqa_nw = nw;
                    // This return ends the run without writing the PDF, and the completion handler
                    // still runs with para as its result.
                    if (eqa_nw < 1 && para.nw > 0) {
                        return;
                    }
                    // Each reference variable gets its own pass. Every variable that qualifies
                    // produces one DAModel and one confusion table.
                    for (int var = 0; var < spc.nc; var++) {
                        woutput = spc.const_name[var] + "\t\t\t\t\t\t";
                        const_name = spc.const_name[var];
                        int ns = 0;
                        int valid_samples = 0;
                        // Min and Max feed only the report line for this variable.
                        float Min = 1000000f;
                        float Max = -1000000f;
                        double loss_centre = para.CDOutl;
                        for (int s = 0; s < spc.ns; s++) {
                            // A reference value counts as missing when it lies within 1E-06 of
                            // missingValue. Deleted samples are excluded as well.
                            if (Math.Abs(spc.l_lab[s, var] - missingValue) > 1E-06 && spc.l_delete[s] == 0) {
                                ns++;
                                if (spc.l_lab[s, var] > Max) {
                                    Max = spc.l_lab[s, var];
                                } else if (spc.l_lab[s, var] < Min) {
                                    Min = spc.l_lab[s, var];
                                }
                            }
                        }
                        valid_samples = ns;
                        // cbItems holds two leading entries before the variables, so variable var
                        // is at index var + 2. A variable is modeled only when it is checked and
                        // has more than 2 valid samples.
                        if (ns > 2 && cbItems.ElementAt(var + 2).IsChecked) {
                            // newsec starts a new report section for each modeled variable.
                            doc.WriteToDocument(docu, "Parameter: " + spc.const_name[var], newsec: true);
                            doc.WriteToDocument(docu, "ns\tmin\tmax\n" + ns + "\t" + Min.ToString("#.000") + "\t" + Max.ToString("#.000"));
                            woutput = spc.const_name[var] + "\tpreparing";
                            if (verbosity == 1) {
                                woutput = spc.const_name[var] + "\tCV in progress";
                            } else if (verbosity > 1) {
                                woutput = spc.const_name[var] + "\tscreen output disabled";
                            }
                            // The status grid is shown only for interactive runs. The -2 handler
                            // clears wait, although the worker does not wait on it here.
                            if (!para.bvs && !para.rpls && !para.scripted) {
                                backgroundWorker.ReportProgress(-2, -2);
                            }
                            double[][] inputs = null;
                            double[][] outputs = new double[ns][];
                            string[] sname = new string[ns];
                            List<CVSample> samples = new List<CVSample>();
                            List<CVSample> totrainsamples = new List<CVSample>();
                            string[] iV = null;
                            // For non-spectral data (nw == 0), the checked reference variables
                            // become the input columns, and the repeat set is dropped.
                            if (para.nw == 0) {
                                int iVs = 0;
                                for (int v = 0; v < cbItems1.Count; v++) {
                                    if (cbItems1.ElementAt(v).IsChecked)
                                        iVs++;
                                }
                                // spc.nw and spc.ew are overwritten with the number of checked
                                // input variables. These changed values stay in spc for the rest
                                // of the run and reach the model's Nw and Ew.
                                nw = iVs;
                                spc.nw = nw;
                                spc.ew = nw;
                                eqa_nw = nw;
                                spect = new float[spc.ns, nw];
                                iV = new string[nw];
                                int iVcs = 0;
                                for (int c = 0; c < spc.nc; c++) {
                                    if (cbItems1.ElementAt(c + 2).IsChecked) {
                                        for (int s = 0; s < spc.ns; s++) {
                                            spect[s, iVcs] = spc.l_lab[s, c];
                                        }
                                        iV[iVcs] = spc.const_name[c];
                                        iVcs++;
                                    }
                                }
                                // The repeat set is dropped for non-spectral data, so no repeat
                                // inputs are built.
                                rserie = null;
                            }
                            // Oi marks the source columns that feed the model. For example, with
                            // rf 3 and ppreoffset 2, the entries at 2, 5, 8 and so on are set to
                            // 1.
                            byte[] Oi = new byte[nw];
                            if (mode >= 100)
                                Oi = new byte[(int)((spc.ew - spc.sw) / spc.wi) + 1];
                            ns = 0;
                            for (int s = 0; s < spc.ns; s++) {
                                if (!(Math.Abs(spc.l_lab[s, var] - missingValue) > 1E-06) || spc.l_delete[s] != 0)
                                    continue;
                                // wnw and wnc record the input width and the variable count as
                                // fields for other code to read.
                                wnw = eqa_nw;
                                wnc = spc.nc;
                                CVSample cVSample = new CVSample();
                                cVSample.Name = spc.l_samplename[s];
                                cVSample.Date = spc.l_datetimes[s];
                                sname[ns] = spc.l_samplename[s];
                                for (int w = 0; w < eqa_nw; w++) {
                                    // The branches are tried in order. Under BVS, a column whose
                                    // bvs_io entry is not 0 matches no branch and keeps the value
                                    // Inn already held.
                                    if (para.bvs && bvs_io[w] == 0)
                                        cVSample.Inn[w] = spect[s, w * rf + nmdl.ppreoffset];
                                    else if (para.rpls)
                                        cVSample.Inn[w] = spect[s, w * rf + nmdl.ppreoffset] * rpls_weights[var, w];
                                    else if (para.mode >= 100)
                                        cVSample.Inn[w] = spect[s, w];
                                    else if (!para.bvs)
                                        cVSample.Inn[w] = spect[s, w * rf + nmdl.ppreoffset];
                                    Oi[w * rf + nmdl.ppreoffset] = 1;
                                }
                                double outi = 0.0;
                                // Out, which may be a log value, decides the group. outputs keeps
                                // the raw reference value.
                                if (!para.logValue)
                                    outi = spc.l_lab[s, var];
                                else
                                    outi = Math.Log(spc.l_lab[s, var], 10.0);
                                cVSample.Out = outi;
                                for (int c = 0; c < spc.nc; c++) {
                                    cVSample.Lab[c] = spc.l_lab[s, c];
                                }
                                outputs[ns] = new double[1]
                                {
                                    spc.l_lab[s, var]
                                };
                                ns++;
                                // Position is 1-based within the full calibration set, counting
                                // deleted and missing samples too.
                                cVSample.Position = s + 1;
                                samples.Add(cVSample);
                            }
                            // Without a test set these stay empty. The test accuracy block then
                            // finds nothing to count.
                            double[][] tinputs = new double[0][];
                            double[][] toutputs = new double[0][];
                            outputssv = new int[0];
                            int tns = 0;
                            string ttt = "";
                            if (tserie != null) {
                                int tv = -1;
                                for (int c = 0; c < tserie.Nc; c++) {
                                    // A case-insensitive name match is tried only when the project
                                    // settings allow it. The last matching constituent wins.
                                    if (tserie.constituents.ElementAt(c).Name == cbItems.ElementAt(var + 2).ObjectData.ToString())
                                        tv = c;
                                    else if (!defaults.ElementAt(0).ValidationCaseSensitive && tserie.constituents.ElementAt(c).Name.ToLower() == cbItems.ElementAt(var + 2).ObjectData.ToString().ToLower())
                                        tv = c;
                                }
                                // For non-spectral data, test inputs are gathered by matching
                                // variable names. If any name is missing, the run stops after
                                // listing which ones were found.
                                if (para.nw == 0) {
                                    l_tspec = new float[tserie.Ns, eqa_nw];
                                    bool[] found = new bool[eqa_nw];
                                    for (int v = 0; v < eqa_nw; v++) {
                                        for (int c = 0; c < tserie.Nc; c++) {
                                            if ((defaults.ElementAt(0).ValidationCaseSensitive && tserie.constituents[c].Name == iV[v]) || (!defaults.ElementAt(0).ValidationCaseSensitive && tserie.constituents[c].Name.ToLower() == iV[v].ToLower())) {
                                                found[v] = true;
                                                for (int s = 0; s < tserie.Ns; s++) {
                                                    l_tspec[s, v] = tserie.samples[s].Lab[c];
                                                }
                                            }
                                        }
                                    }
                                    if (!found.Min()) {
                                        woutput = "Pos.\tfound\tvariable\n";
                                        for (int v = 0; v < iV.Length; v++) {
                                            woutput = woutput + (v + 1) + "\t" + found[v] + "\t" + iV[v] + "\n";
                                        }
                                        // This is the handshake used throughout the worker. It
                                        // sets wait, reports a negative progress code, and polls
                                        // until the UI thread clears wait after showing the
                                        // message. Code -10 is followed by a return, so the run
                                        // stops for all remaining variables.
                                        wait = true;
                                        backgroundWorker.ReportProgress(-10, -10);
                                        while (wait) {
                                            Thread.Sleep(2000);
                                        }
                                        e.Result = para;
                                        return;
                                    }
                                }
                                // If no test constituent matches the variable name, tv stays -1
                                // and no test inputs are built for this variable.
                                if (tv > -1) {
                                    for (int s = 0; s < tserie.Ns; s++) {
                                        // Test samples use the same missing-value rule as
                                        // calibration samples, and test samples marked Deleted are
                                        // skipped.
                                        if (Math.Abs(tserie.samples.ElementAt(s).Lab[tv] - missingValue) > 1E-06 && !tserie.samples.ElementAt(s).Deleted) {
                                            tns++;
                                        }
                                    }
                                    tinputs = new double[tns][];
                                    toutputs = new double[tns][];
                                    outputssv = new int[tns];
                                    ttt = tserie.constituents[tv].Annotation;
                                    int tbns = 0;
                                    for (int s = 0; s < tserie.Ns; s++) {
                                        if (Math.Abs(tserie.samples.ElementAt(s).Lab[tv] - missingValue) > 1E-06 && !tserie.samples.ElementAt(s).Deleted) {
                                            tinputs[tbns] = new double[eqa_nw];
                                            toutputs[tbns] = new double[1];
                                            for (int w = 0; w < eqa_nw; w++) {
                                                // Test inputs use the same column selection, w × rf
                                                // + ppreoffset, and the same rDA weights as the
                                                // calibration inputs.
                                                if (para.rpls)
                                                    tinputs[tbns][w] = l_tspec[s, w * rf + nmdl.ppreoffset] * rpls_weights[var, w];
                                                else
                                                    tinputs[tbns][w] = l_tspec[s, w * rf + nmdl.ppreoffset];
                                            }
                                            toutputs[tbns][0] = tserie.samples.ElementAt(s).Lab[tv];
                                            // This truncated label is only provisional. Once the
                                            // calibration groups are known, outputssv is reset to
                                            // -9999 and then mapped to group indices.
                                            outputssv[tbns] = (int)tserie.samples.ElementAt(s).Lab[tv];
                                            if (para.logValue)
                                                toutputs[tbns][0] = Math.Log(toutputs[tbns][0], 10.0);
                                            tbns++;
                                        }
                                    }
                                }
                            }
                            double[][] rinputs2 = null;
                            double[][] routputs3 = null;
                            if (rserie != null) {
                                // Repeat inputs are built with the same column selection. Their
                                // outputs are all 0.
                                rinputs2 = new double[rserie.Ns][];
                                routputs3 = new double[rserie.Ns][];
                                for (int s = 0; s < rserie.Ns; s++) {
                                    rinputs2[s] = new double[eqa_nw];
                                    routputs3[s] = new double[1];
                                    for (int w = 0; w < eqa_nw; w++) {
                                        rinputs2[s][w] = l_rspec[s, w * rf + nmdl.ppreoffset];
                                    }
                                    routputs3[s][0] = 0.0;
                                }
                                // The distinct names define the repeat groups, and scans that
                                // share a name are centered together below.
                                HashSet<string> names = new HashSet<string>();
                                for (int s = 0; s < rserie.samples.Count; s++) {
                                    names.Add(rserie.samples.ElementAt(s).Name);
                                }
                                // For each distinct sample name, the mean of all its repeat scans
                                // is subtracted from each scan, leaving only the scatter between
                                // repeats. For example, two scans of 1.0 and 1.2 at one point
                                // become -0.1 and +0.1.
                                for (int k = 0; k < names.Count; k++) {
                                    double[] minx = new double[eqa_nw];
                                    int minxy = 0;
                                    for (int s = 0; s < rinputs2.GetLength(0); s++) {
                                        if (names.ElementAt(k) == rserie.samples.ElementAt(s).Name) {
                                            for (int w = 0; w < eqa_nw; w++) {
                                                minx[w] += rinputs2[s][w];
                                            }
                                            minxy++;
                                        }
                                    }
                                    for (int w = 0; w < eqa_nw; w++) {
                                        minx[w] /= minxy;
                                    }
                                    for (int s = 0; s < rinputs2.GetLength(0); s++) {
                                        if (names.ElementAt(k) == rserie.samples.ElementAt(s).Name) {
                                            for (int w = 0; w < eqa_nw; w++) {
                                                rinputs2[s][w] -= minx[w];
                                            }
                                        }
                                    }
                                }
                            }
                            // bs collects numbered timing checkpoints and is printed to the
                            // console after each stage.
                            bs = bs + "\n5 " + timer.Elapsed.TotalMilliseconds;
                            Console.Out.WriteLine(bs);
                            // Only valid samples enter inputs and outputsst, so their indices
                            // follow the order of the samples list, not the raw calibration rows.
                            inputs = new double[ns][];
                            outputsst = new int[ns];
                            HashSet<int> labs = new HashSet<int>();
                            // Labels are cut to int before grouping, so fractional reference
                            // values collapse to their integer part. For example, 2.7 and 2.2 both
                            // land in group 2.
                            for (int s = 0; s < ns; s++) {
                                labs.Add((int)samples.ElementAt(s).Out);
                            }
                            // Each entry is a pair: the integer label and its sample count.
                            List<int[]> sclasses = new List<int[]>();
                            for (int k = 0; k < labs.Count; k++) {
                                sclasses.Add(new int[2]
                                {
                                    labs.ElementAt(k),
                                    0
                                });
                            }
                            for (int s = 0; s < ns; s++) {
                                for (int k = 0; k < sclasses.Count; k++) {
                                    if ((int)samples.ElementAt(s).Out == sclasses.ElementAt(k)[0])
                                        sclasses.ElementAt(k)[1]++;
                                }
                            }
                            // Groups are sorted by ascending sample count, so group index 0 is
                            // always the smallest group. Every index in outputsst, predicted,
                            // predictedsv and the substitution text refers to a position in this
                            // sorted list, not to the raw label value. Changing the sort order
                            // changes every stored index.
                            sclasses = sclasses.OrderBy((int[] p) => p[1]).ToList();
                            // A single group stops the whole run for both algorithms, and the -10
                            // handler shows the message.
                            if (sclasses.Count < 2) {
                                if (para.algorithm == "SIMCA") {
                                    woutput = "A DA using SIMCA with only one group will be indentical to a single PCA model.\n\nUse PCA modeling instead.";
                                    wait = true;
                                    backgroundWorker.ReportProgress(-10, -10);
                                    while (wait) {
                                        Thread.Sleep(2000);
                                    }
                                    e.Result = para;
                                    return;
                                } else if (para.algorithm == "SVM") {
                                    woutput = "For DA with SVM at leat two groups are required.";
                                    wait = true;
                                    backgroundWorker.ReportProgress(-10, -10);
                                    while (wait) {
                                        Thread.Sleep(2000);
                                    }
                                    e.Result = para;
                                    return;
                                }
                            }
                            bool fewsamples = false;
                            string output2 = "Group\tcount\n";
                            for (int k = 0; k < sclasses.Count; k++) {
                                output2 += sclasses.ElementAt(k)[0] + "\t" + sclasses.ElementAt(k)[1] + "\n";
                                // The check flags any group with fewer than 10 samples. The limit
                                // applies per group, not to the total.
                                if (sclasses.ElementAt(k)[1] < 10)
                                    fewsamples = true;
                            }
                            if (fewsamples) {
                                output2 += "\nVery few samples in at least one group.\n\nTo get a reaonable separation please use more than 10, ideally more than 30 representative samples per group.";
                                woutput = output2;
                                wait = true;
                                // Code -1 only warns. The worker continues once the user has seen
                                // the message and the handler clears wait.
                                backgroundWorker.ReportProgress(-1, -1);
                                while (wait) {
                                    Thread.Sleep(3000);
                                }
                            }
                            // inputs is copied from the samples' Inn values, so it follows the
                            // BVS, rDA or plain column selection made earlier.
                            for (int s = 0; s < ns; s++) {
                                inputs[s] = new double[eqa_nw];
                                for (int w = 0; w < eqa_nw; w++) {
                                    inputs[s][w] = samples.ElementAt(s).Inn[w];
                                }
                                // This maps each sample's raw integer label to its position in the
                                // sorted sclasses list; these positions are the class labels given
                                // to SIMCA and SVM. For example, with counts {5: 40, 2: 12}, the
                                // sorted order is 2 then 5, so label 2 becomes 0 and label 5
                                // becomes 1.
                                for (int k = 0; k < sclasses.Count; k++) {
                                    if ((int)samples.ElementAt(s).Out == sclasses.ElementAt(k)[0])
                                        outputsst[s] = k;
                                }
                            }
                            string subs = "";
                            // When the constituent has an annotation, its lines become the
                            // substitution text. Otherwise a plain label-to-index list is
                            // generated.
                            if (aktiveserie.constituents[var].Annotation != null && aktiveserie.constituents[var].Annotation != "") {
                                string[] subsannots = aktiveserie.constituents[var].Annotation.Split('\n');
                                for (int g = 0; g < subsannots.Length; g++) {
                                    for (int k = 0; k < sclasses.Count; k++) {
                                        // Annotation lines are read as "name -> value". The text
                                        // after "-> " is compared with the raw group label, and a
                                        // match gets " -> index" appended. For example, "red -> 2"
                                        // becomes "red -> 2 -> 0" when label 2 sorts first. Lines
                                        // of 3 characters or fewer are skipped.
                                        if (subsannots[g].Length > 3 && subsannots[g].Substring(subsannots[g].IndexOf("->") + 3) == sclasses.ElementAt(k)[0].ToString())
                                            subsannots[g] += " -> " + k;
                                    }
                                }
                                subs = string.Join("\n", subsannots);
                            } else {
                                // For example, groups sorted as 2 then 5 give the text "2 -> 0"
                                // and "5 -> 1" on separate lines.
                                string subs2 = "";
                                for (int k = 0; k < sclasses.Count; k++) {
                                    subs2 = subs2 + sclasses.ElementAt(k)[0] + " -> " + k + "\n";
                                }
                                subs = subs2;
                            }
                            // Per group and per input column, the slots hold [min, unused, mean,
                            // unused, max]. Min and max start at ±99999.9 so the first sample
                            // replaces them.
                            double[][][] subsquare = new double[labs.Count][][];
                            // subsquare is indexed by position in labs, which is the order labels
                            // were first seen, not by the sorted group index.
                            for (int k = 0; k < labs.Count; k++) {
                                subsquare[k] = new double[eqa_nw][];
                                for (int w = 0; w < eqa_nw; w++) {
                                    subsquare[k][w] = new double[5]
                                    {
                                        99999.9,
                                        0.0,
                                        0.0,
                                        0.0,
                                        -99999.9
                                    };
                                }
                                int cc = 0;
                                for (int s = 0; s < ns; s++) {
                                    // Every label in labs comes from at least one sample, so cc is
                                    // at least 1 and the mean division is defined.
                                    if (labs.ElementAt(k) != (int)samples.ElementAt(s).Out)
                                        continue;
                                    cc++;
                                    for (int w = 0; w < eqa_nw; w++) {
                                        subsquare[k][w][2] += inputs[s][w];
                                        if (subsquare[k][w][0] > inputs[s][w])
                                            subsquare[k][w][0] = inputs[s][w];
                                        if (subsquare[k][w][4] < inputs[s][w])
                                            subsquare[k][w][4] = inputs[s][w];
                                    }
                                }
                                for (int w = 0; w < eqa_nw; w++) {
                                    subsquare[k][w][2] /= cc;
                                }
                            }
                            if (tserie != null) {
                                // Test samples start at -9999, so any test value that matches no
                                // calibration group can never count as a correct prediction.
                                for (int s = 0; s < outputssv.Length; s++) {
                                    outputssv[s] = -9999;
                                }
                                string[] subsannots2 = (aktiveserie.constituents[var].Annotation ?? "").Split('\n');
                                // When the test constituent has an annotation, subs is replaced by
                                // that annotated text, and the model's Substitution then comes
                                // from the test set.
                                if (ttt != null && ttt != "") {
                                    string[] tesannots = ttt.Split('\n');
                                    for (int g2 = 0; g2 < tesannots.Length; g2++) {
                                        for (int k = 0; k < sclasses.Count; k++) {
                                            if (tesannots[g2].Length > 3 && tesannots[g2].Substring(tesannots[g2].IndexOf("->") + 3) == sclasses.ElementAt(k)[0].ToString())
                                                tesannots[g2] = tesannots[g2] + " -> " + k;
                                            // Test labels are mapped to calibration group indices
                                            // here, or in the branch below without a test
                                            // annotation.
                                            for (int s = 0; s < outputssv.Length; s++) {
                                                // The test value is cut to int before the
                                                // comparison, so a test value of 2.7 counts as label
                                                // 2.
                                                if ((int)toutputs[s][0] == sclasses.ElementAt(k)[0])
                                                    outputssv[s] = k;
                                            }
                                        }
                                    }
                                    subs = string.Join("\n", tesannots);
                                } else {
                                    string subs3 = "";
                                    for (int k = 0; k < sclasses.Count; k++) {
                                        subs3 = subs3 + sclasses.ElementAt(k)[0] + " -> " + k + "\n";
                                        for (int s = 0; s < outputssv.Length; s++) {
                                            if ((int)toutputs[s][0] == sclasses.ElementAt(k)[0])
                                                outputssv[s] = k;
                                        }
                                    }
                                    subs = subs3;
                                }
                            }
                            bs = bs + "\n6 " + timer.Elapsed.TotalMilliseconds;
                            Console.Out.WriteLine(bs);
                            // labels_model collects the group indices present in the calibration,
                            // and the model's Max and Min are taken from it.
                            HashSet<int> labels_model = new HashSet<int>();
                            newDAmodel = new DAModel();
                            foreach (int item in outputsst) {
                                labels_model.Add(item);
                            }
                            if (para.algorithm == "SIMCA") {
                                newDAmodel.SubType = "SIMCA";
                                List<Accord.Statistics.Analysis.PrincipalComponentAnalysis> pcalist = new List<Accord.Statistics.Analysis.PrincipalComponentAnalysis>();
                                for (int k = 0; k < sclasses.Count; k++) {
                                    // The first loop counts the group's samples so inputs2 can be
                                    // allocated to its exact size before filling.
                                    int nns = 0;
                                    for (int s = 0; s < ns; s++) {
                                        if (outputsst[s] == k)
                                            nns++;
                                    }
                                    double[][] inputs2 = new double[nns][];
                                    nns = 0;
                                    for (int s = 0; s < ns; s++) {
                                        if (outputsst[s] != k)
                                            continue;
                                        inputs2[nns] = new double[eqa_nw];
                                        for (int w = 0; w < eqa_nw; w++) {
                                            inputs2[nns][w] = samples.ElementAt(s).Inn[w];
                                        }
                                        nns++;
                                    }
                                    Accord.Statistics.Analysis.PrincipalComponentAnalysis item2 = new Accord.Statistics.Analysis.PrincipalComponentAnalysis(inputs2);
                                    // Each group's PCA keeps at most 10 components and never more
                                    // than the group has samples.
                                    item2.NumberOfOutputs = Math.Min(10, nns);
                                    // Center mean-centers each column without scaling it to unit
                                    // variance.
                                    item2.Method = Accord.Statistics.Analysis.PrincipalComponentMethod.Center;
                                    item2.Learn(inputs2);
                                    pcalist.Add(item2);
                                }
                                // l_H is a field holding one distance per sample and group. After
                                // the test step below, it holds the test distances instead.
                                l_H = new float[ns][];
                                for (int s = 0; s < ns; s++) {
                                    l_H[s] = new float[sclasses.Count];
                                    for (int group = 0; group < sclasses.Count; group++) {
                                        // The score array has one entry per retained component, so
                                        // its length equals the eigenvalue count.
                                        double[] proj2 = new double[pcalist.ElementAt(group).Eigenvalues.Length];
                                        // This projects the centered sample onto each principal
                                        // component of the group's own PCA. Every group is
                                        // centered with its own means.
                                        for (int j = 0; j < proj2.Length; j++) {
                                            for (int w = 0; w < eqa_nw; w++) {
                                                proj2[j] += (inputs[s][w] - pcalist.ElementAt(group).Means[w]) * pcalist.ElementAt(group).ComponentVectors[j][w];
                                            }
                                        }
                                        double h = 0.0;
                                        // The Mahalanobis-type distance sums squared scores
                                        // divided by their eigenvalues over every component except
                                        // the last one, then averages over that count. For
                                        // example, with 4 components and scores 2, 1, 0.5 on
                                        // eigenvalues 4, 1, 0.25, h = (1 + 1 + 1) / 3 = 1.
                                        for (int j = 0; j < pcalist.ElementAt(group).Eigenvalues.Length - 1; j++) {
                                            h += proj2[j] * proj2[j] / pcalist.ElementAt(group).Eigenvalues[j];
                                        }
                                        // With a single component, the loop adds nothing and the
                                        // divisor is 0, so the distance is NaN. Comparisons with
                                        // NaN are false, so such a group wins only as the starting
                                        // index 0.
                                        l_H[s][group] = (float)(h / (double)(pcalist.ElementAt(group).Eigenvalues.Length - 1));
                                    }
                                }
                                predicted = new int[ns];
                                for (int s = 0; s < ns; s++) {
                                    int gn = 0;
                                    // Each sample goes to the group with the smallest distance. On
                                    // a tie the lower group index wins, which is the smaller group
                                    // because of the sort order.
                                    for (int group2 = 1; group2 < sclasses.Count; group2++) {
                                        if (l_H[s][group2] < l_H[s][gn])
                                            gn = group2;
                                    }
                                    predicted[s] = gn;
                                }
                                if (tserie != null) {
                                    // Test samples are scored against the same group PCAs and get
                                    // the group with the smallest distance.
                                    predictedsv = new int[tns];
                                    l_H = new float[tns][];
                                    for (int s = 0; s < tns; s++) {
                                        l_H[s] = new float[sclasses.Count];
                                        for (int group3 = 0; group3 < sclasses.Count; group3++) {
                                            double[] proj3 = new double[pcalist.ElementAt(group3).Eigenvalues.Length];
                                            for (int j = 0; j < proj3.Length; j++) {
                                                for (int w = 0; w < eqa_nw; w++) {
                                                    proj3[j] += (tinputs[s][w] - pcalist.ElementAt(group3).Means[w]) * pcalist.ElementAt(group3).ComponentVectors[j][w];
                                                }
                                            }
                                            double h2 = 0.0;
                                            for (int j = 0; j < pcalist.ElementAt(group3).Eigenvalues.Length - 1; j++) {
                                                h2 += proj3[j] * proj3[j] / pcalist.ElementAt(group3).Eigenvalues[j];
                                            }
                                            l_H[s][group3] = (float)(h2 / (double)(pcalist.ElementAt(group3).Eigenvalues.Length - 1));
                                        }
                                    }
                                    for (int s = 0; s < tns; s++) {
                                        int gn2 = 0;
                                        for (int group4 = 1; group4 < sclasses.Count; group4++) {
                                            if (l_H[s][group4] < l_H[s][gn2])
                                                gn2 = group4;
                                        }
                                        predictedsv[s] = gn2;
                                    }
                                }
                                // The model keeps one PCA per group, in the sorted group order.
                                newDAmodel.l_pca = pcalist;
                            } else {
                                newDAmodel.SubType = "SVM";
                                // The SVM complexity is power^numC. For example, power 10 and numC
                                // -2 give C = 0.01. The Gaussian kernel width is estimated from
                                // the data.
                                MulticlassSupportVectorLearning<Gaussian> teacher = new MulticlassSupportVectorLearning<Gaussian>
                                {
                                    Learner = (Accord.MachineLearning.InnerParameters<Accord.MachineLearning.VectorMachines.SupportVectorMachine<Accord.Statistics.Kernels.Gaussian>, double[]> param) => new SequentialMinimalOptimization<Gaussian>
                                    {
                                        UseKernelEstimation = true,
                                        Complexity = Math.Pow((double)para.power, para.numC),
                                        Epsilon = para.numEpsilon,
                                        Tolerance = para.numT
                                    }
                                };
                                // SVM training uses at most 4 threads.
                                teacher.ParallelOptions.MaxDegreeOfParallelism = 4;
                                bs = bs + "\n7 " + timer.Elapsed.TotalMilliseconds;
                                Console.Out.WriteLine(bs + " " + teacher.Kernel.Gamma + " " + teacher.Kernel.Sigma);
                                woutput = spc.const_name[var] + "\tcalculating";
                                if (!para.bvs && !para.rpls && !para.scripted) {
                                    backgroundWorker.ReportProgress(-2, -2);
                                }
                                // The class labels are the sorted-group indices in outputsst, so
                                // they run from 0 to the group count minus 1.
                                var svm = teacher.Learn(inputs, outputsst);
                                bs = bs + "\n8 " + timer.Elapsed.TotalMilliseconds;
                                Console.Out.WriteLine(bs);
                                // The calibration predictions come from the trained model applied
                                // to its own training samples. The accuracy shown in the table is
                                // therefore a fit to the training data, not a cross-validated
                                // result.
                                predicted = svm.Decide(inputs);
                                if (tserie != null) {
                                    // Test predictions are group indices, compared with the mapped
                                    // outputssv values in the confusion step.
                                    predictedsv = svm.Decide(tinputs);
                                    for (int s = 0; s < tinputs.Length; s++) {
                                        for (int k = 0; k < labs.Count; k++) {
                                            int tooffs = 0;
                                            for (int w = 0; w < eqa_nw; w++) {
                                                // This counts how many test values fall outside each
                                                // group's calibration min/max range. The result goes
                                                // to the console only.
                                                if (subsquare[k][w][0] > tinputs[s][w])
                                                    tooffs++;
                                                if (subsquare[k][w][4] < tinputs[s][w])
                                                    tooffs++;
                                            }
                                            Console.Out.WriteLine((s + 1) + " \t" + toutputs[s][0] + " \t" + labs.ElementAt(k) + " \t" + tooffs);
                                        }
                                        Console.Out.WriteLine();
                                    }
                                }
                                double[] decisionvalue = svm.Score(inputs);
                                double z = new Accord.Math.Optimization.Losses.ZeroOneLoss(outputsst).Loss(predicted);
                                bs = bs + "\n9 " + timer.Elapsed.TotalMilliseconds;
                                Console.Out.WriteLine(bs + " " + teacher.Kernel.Gamma + " " + teacher.Kernel.Sigma);
                                // The multiclass SVM is stored in mcs. For SIMCA, l_pca is set
                                // instead.
                                newDAmodel.mcs = svm;
                            }
                            // labs_s holds the group indices in order of first appearance in
                            // outputsst. The display names and fpredicted are built in that same
                            // order.
                            HashSet<int> labs_s = new HashSet<int>();
                            List<string> groupnamess = new List<string>();
                            for (int s = 0; s < outputsst.Length; s++) {
                                labs_s.Add(outputsst[s]);
                            }
                            // fpredicted is a set, so identical recovered labels collapse into one
                            // entry.
                            HashSet<int> fpredicted = new HashSet<int>();
                            string[] rme_substemp = subs.Split('\n');
                            for (int k = 0; k < labs_s.Count; k++) {
                                groupnamess.Add(labs_s.ElementAt(k).ToString());
                                for (int i = 0; i < rme_substemp.Length; i++) {
                                    // The group index is matched against the text after the last
                                    // "->", and the display name is the text before the first
                                    // "->". If a line holds only one arrow, the name part itself
                                    // is parsed as the original label, so it must be an integer
                                    // there. If it holds two arrows, the middle part is taken as
                                    // the original label.
                                    if (rme_substemp[i].Length > 3 && groupnamess[k] == rme_substemp[i].Substring(rme_substemp[i].LastIndexOf("->") + 3)) {
                                        groupnamess[k] = rme_substemp[i].Substring(0, rme_substemp[i].IndexOf("->"));
                                        if (rme_substemp[i].LastIndexOf("->") == rme_substemp[i].IndexOf("->"))
                                            fpredicted.Add(int.Parse(groupnamess[k]));
                                        else {
                                            Console.Out.WriteLine(rme_substemp[i]);
                                            Console.Out.WriteLine(rme_substemp[i].IndexOf("->") + " " + rme_substemp[i].LastIndexOf("->") + " " + rme_substemp[i].Substring(rme_substemp[i].IndexOf("->") + 3, rme_substemp[i].LastIndexOf("->") - rme_substemp[i].IndexOf("->") - 3));
                                            fpredicted.Add(int.Parse(rme_substemp[i].Substring(rme_substemp[i].IndexOf("->") + 3, rme_substemp[i].LastIndexOf("->") - rme_substemp[i].IndexOf("->") - 3)));
                                        }
                                        break;
                                    }
                                }
                            }
                            int pred = 0;
                            // The same missing-value and delete filter as before keeps pred in
                            // step with the predicted array.
                            for (int s = 0; s < spc.ns; s++) {
                                if (Math.Abs(spc.l_lab[s, var] - missingValue) > 1E-06 && spc.l_delete[s] == 0) {
                                    PCASample pCASample = new PCASample();
                                    pCASample.Name = spc.l_samplename[s];
                                    // Lab is the raw reference value cut to int, even when the
                                    // model was built on log values.
                                    pCASample.Lab = (int)spc.l_lab[s, var];
                                    pCASample.Pre = predicted[pred];
                                    for (int k = 0; k < labs_s.Count; k++) {
                                        if (pCASample.Pre == labs_s.ElementAt(k)) {
                                            pCASample.nName = groupnamess.ElementAt(k);
                                            // The internal class index is replaced by the original
                                            // group label that was recovered from the substitution
                                            // text. The lookup relies on labs_s and fpredicted
                                            // keeping matching insertion order.
                                            pCASample.Pre = fpredicted.ElementAt(k);
                                            break;
                                        }
                                    }
                                    newDAmodel.samples.Add(pCASample);
                                    pred++;
                                }
                            }
                            newDAmodel.Name = spc.const_name[var];
                            // Mscmean is assigned here but cleared again further down. The MSC
                            // reference reaches the model through ScatterCorrection instead.
                            newDAmodel.Mscmean = mscmean;
                            newDAmodel.Created = DateTime.Now;
                            newDAmodel.Ns = ns;
                            // All is the full calibration sample count, including samples with
                            // missing values or deletions.
                            newDAmodel.All = spc.ns;
                            newDAmodel.OutlierPasses = para.OutlierPasses;
                            newDAmodel.Cvg = para.CVg;
                            newDAmodel.CvType = para.CVtype;
                            newDAmodel.Scatter = para.scatt;
                            newDAmodel.Scatter2 = para.scatt2;
                            newDAmodel.Der = new int[5]
                            {
                                para.der,
                                para.der0,
                                para.der1,
                                para.der2,
                                para.der3
                            };
                            newDAmodel.Der2 = new int[5]
                            {
                                para.d2er,
                                para.d2er0,
                                para.d2er1,
                                para.d2er2,
                                para.d2er3
                            };
                            newDAmodel.Sw = spc.sw;
                            newDAmodel.Ew = spc.ew;
                            newDAmodel.Nw = spc.nw;
                            newDAmodel.Mn = aktiveserie.Mn;
                            newDAmodel.Eqa_nw = eqa_nw;
                            newDAmodel.Rf = para.rf;
                            // Max and Min are group indices, not raw reference values.
                            newDAmodel.Max = labels_model.Max();
                            newDAmodel.Min = labels_model.Min();
                            newDAmodel.yUnit = aktiveserie.yUnit;
                            newDAmodel.Alligator_version = version;
                            newDAmodel.Substitution = subs;
                            // The UID is the timestamp, the calibration sample count and key[1],
                            // for example 20240101-120000-250-….
                            newDAmodel.UID = string.Format("{0:yyyyMMdd-HHmmss-}", DateTime.Now) + aktiveserie.Ns + "-" + key[1];
                            // Dc takes spc.nw1, the same value passed to pretreat for the
                            // calibration spectra.
                            newDAmodel.Dc = spc.nw1;
                            // Code 9 is described as EPO. Any code without a text gives an empty
                            // description.
                            newDAmodel.ScatterDesc = ((para.scatt == 0) ? " - " : ((para.scatt == 1) ? "SNV detrend " : ((para.scatt == 2 || para.scatt == 102) ? "SNV " : ((para.scatt == 3) ? "detrend " : ((para.scatt == 4) ? "MSC " : ((para.scatt == 5) ? "EMSC " : ((para.scatt == 6) ? "Continuum removal " : ((para.scatt == 7) ? "Normalize " : ((para.scatt != 8) ? ((para.scatt == 9) ? "EPO " : "") : "Auto-scale ")))))))));
                            newDAmodel.ScatterDesc = newDAmodel.ScatterDesc + ((para.scatt2 != 0) ? "\n" : "") + ((para.scatt2 == 1) ? "SNV detrend " : ((para.scatt2 == 2 || para.scatt2 == 102) ? "SNV " : ((para.scatt2 == 3) ? "detrend " : ((para.scatt2 == 4) ? "MSC " : ((para.scatt2 == 5) ? "EMSC " : ((para.scatt2 == 6) ? "Continuum removal " : ((para.scatt2 == 7) ? "Normalize " : ((para.scatt2 != 8) ? "" : "Auto-scale "))))))));
                            // Scatter2 stores 102 when the second scatter was SNV, while Scatter
                            // keeps the raw code 2 for the first pass.
                            newDAmodel.Scatter2 = (para.scatt2 == 2) ? 102 : para.scatt2;
                            newDAmodel.Derivative = "";
                            // The Norris text lists three parameters, while ISI and SG list four.
                            if (para.der == 0) {
                                newDAmodel.Derivative = " - ";
                            } else if (para.der == 1) {
                                newDAmodel.Derivative = "ISI: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                            } else if (para.der == 2) {
                                newDAmodel.Derivative = "Norris: " + para.der0 + "," + para.der1 + "," + para.der2;
                            } else if (para.der == 3) {
                                newDAmodel.Derivative = "SG: " + para.der0 + "," + para.der1 + "," + para.der2 + "," + para.der3;
                            }
                            if (para.d2er != 0) {
                                newDAmodel.Derivative = newDAmodel.Derivative + "\n";
                                if (para.d2er == 1) {
                                    newDAmodel.Derivative = newDAmodel.Derivative + "ISI: " + para.d2er0 + "," + para.d2er1 + "," + para.d2er2 + "," + para.d2er3;
                                } else if (para.d2er == 2) {
                                    newDAmodel.Derivative = newDAmodel.Derivative + "Norris: " + para.d2er0 + "," + para.d2er1 + "," + para.d2er2;
                                } else if (para.d2er == 3) {
                                    newDAmodel.Derivative = newDAmodel.Derivative + "SG: " + para.d2er0 + "," + para.d2er1 + "," + para.d2er2 + "," + para.d2er3;
                                }
                            }
                            newDAmodel.Signal = para.signal;
                            newDAmodel.Signal2 = para.signal2;
                            // MSC stores only its mean. EMSC and auto-scale store the mean plus a
                            // second vector, being the EMSC vector or the standard deviation.
                            if (para.scatt == 4) {
                                newDAmodel.ScatterCorrection = new float[1][]
                                {
                                    mscmean1
                                };
                            } else if (para.scatt == 5 || para.scatt == 8) {
                                newDAmodel.ScatterCorrection = new float[2][]
                                {
                                    mscmean1,
                                    emsc_vector
                                };
                            }
                            // Only signal code 1 stores loadings. Other positive codes store no
                            // SignalCorrection.
                            if (para.signal == 1) {
                                // Each column of the signal correction loadings V is scaled by
                                // Factor and stored as one vector of length Nw.
                                newDAmodel.SignalCorrection = new float[sc.V.GetLength(1)][];
                                // For example, loadings V of size Nw × 3 give three stored
                                // vectors, each of length Nw.
                                for (int j = 0; j < sc.V.GetLength(1); j++) {
                                    newDAmodel.SignalCorrection[j] = new float[newDAmodel.Nw];
                                    float[] svars = new float[newDAmodel.Nw];
                                    for (int w = 0; w < newDAmodel.Nw; w++) {
                                        svars[w] = sc.V[w, j] * sc.Factor;
                                    }
                                    newDAmodel.SignalCorrection[j] = svars;
                                }
                            }
                            // The MSC and EMSC means are cleared because the reference vectors are
                            // kept in ScatterCorrection and ScatterCorrection2.
                            newDAmodel.Mscmean = null;
                            newDAmodel.Emscmean = null;
                            if (para.scatt2 == 4) {
                                newDAmodel.ScatterCorrection2 = new float[1][]
                                {
                                    mscmean2
                                };
                            } else if (para.scatt2 == 5 || para.scatt2 == 8) {
                                newDAmodel.ScatterCorrection2 = new float[2][]
                                {
                                    mscmean2,
                                    emsc_vector2
                                };
                            }
                            if (para.signal2 == 1) {
                                newDAmodel.SignalCorrection2 = new float[sc2.V.GetLength(1)][];
                                for (int j = 0; j < sc2.V.GetLength(1); j++) {
                                    newDAmodel.SignalCorrection2[j] = new float[newDAmodel.Nw];
                                    float[] svars2 = new float[newDAmodel.Nw];
                                    for (int w = 0; w < newDAmodel.Nw; w++) {
                                        svars2[w] = sc2.V[w, j] * sc2.Factor;
                                    }
                                    newDAmodel.SignalCorrection2[j] = svars2;
                                }
                            }
                            newDAmodel.Mscmean2 = null;
                            newDAmodel.Emscmean2 = null;
                            // Oi marks which original columns feed the model.
                            newDAmodel.Oi = Oi;
                            newDAmodel.Source = inputsource;
                            newDAmodel.OutlierPasses = OutlierPasses;
                            // The order is: lower used bound, first exclusion lower and upper,
                            // second exclusion lower and upper, upper used bound.
                            newDAmodel.Range = new float[6]
                            {
                                (float)para.swll,
                                (float)para.swell,
                                (float)para.swelu,
                                (float)para.swe2ll,
                                (float)para.swe2lu,
                                (float)para.swlu
                            };
                            // d3array keeps the per-group min, mean and max of each input column,
                            // indexed in labs order.
                            newDAmodel.d3array = subsquare;
                            // Models are added from the worker thread. The collection is bound to
                            // a grid only after the worker completes.
                            newDAModels.Add(newDAmodel);
                            // The worker waits here until the UI handler for progress 0 has drawn
                            // the confusion table. That handler reads outputsst, predicted,
                            // predictedsv, outputssv and newDAmodel, which the next variable's
                            // pass reassigns, so this wait must stay before the next loop
                            // iteration.
                            wait = true;
                            backgroundWorker.ReportProgress(0, 0);
                            while (wait) {
                                // A 500 ms poll means each modeled variable adds up to half a
                                // second after its table is drawn.
                                Thread.Sleep(500);
                            }
                            bs = bs + "\n10 " + timer.Elapsed.TotalMilliseconds;
                            Console.Out.WriteLine(bs);
                        }
                        woutput = "\t\t\t\t\t\t";
                        pos++;
                    }
                    // The PDF report is written only for interactive runs, not for BVS, rDA or
                    // scripted runs.
                    if (!para.bvs && !para.rpls && !para.scripted) {
                        DateTime dnow = DateTime.Now;
                        doc.WriteToDocument(docu, "\n\nDate: " + string.Format("{0:yyyy-MM-dd HH:mm:ss}", dnow));
                        // For example, a set with fileid "wheat" gives DA_wheat_ followed by the
                        // time stamp and .pdf in pathname.
                        PDFfilename = pathname + "\\DA_" + spc.fileid + "_" + string.Format("{0:yyyyMMdd-HHmmss}", dnow) + ".pdf";
                        doc.CloseDocument(docu, PDFfilename);
                    }
                } catch (Exception ex21) {
                    // The stack trace is folded into the message because the completion handler
                    // shows only e.Error.Message.
                    throw new Exception(ex21.Message + "\n\n" + ex21.StackTrace);
                }
                // The end line and the final e.Result are reached only when the try block did not
                // throw.
                Console.WriteLine("End: " + DateTime.Now.ToLongTimeString());
                e.Result = para;
            };
            // Progress codes: -10 shows an error, -2 shows the status grid, -1 shows a warning, 0
            // shows the confusion table, and positive values update the outlier grid. Every branch
            // that a waiting worker depends on clears wait.
            newModel.ProgressChanged += delegate (object o, ProgressChangedEventArgs e) {
                // The progress percentage is used as a message code rather than a percentage. Each
                // code reads the shared woutput or captured arrays that the worker prepared.
                int code = e.ProgressPercentage;
                switch (code) {
                    case -10:
                        // Clearing wait releases the worker, which then returns and ends the run.
                        OnError(woutput);
                        wait = false;
                        break;
                    case -2: {
                            myDGBlock.Visibility = Visibility.Visible;
                            for (int col = myDGBlock.Columns.Count; col > 0; col--) {
                                myDGBlock.Columns.RemoveAt(col - 1);
                            }
                            myDGBlock.Columns.Add(AddDataGridTextColumn("Constituent", 120, isReadOnly: true, "[0]"));
                            myDGBlock.Columns.Add(AddDataGridTextColumn("Action", 220, isReadOnly: true, "[1]"));
                            List<string[]> rows = new List<string[]>();
                            // Each non-empty line of woutput becomes a row, split at tabs. For
                            // example, "Protein\tpreparing" gives the cells Protein and preparing.
                            string[] lines = woutput.Split('\n');
                            for (int i = 0; i < lines.Length; i++) {
                                if (lines[i].Length > 0) {
                                    rows.Add(lines[i].Split('\t'));
                                }
                            }
                            myDGBlock.ItemsSource = null;
                            myDGBlock.AutoGenerateColumns = false;
                            myDGBlock.ItemsSource = rows;
                            wait = false;
                            break;
                        }
                    case -1:
                        // After the warning, clearing wait lets the worker continue with the
                        // current variable.
                        OnWarning(woutput);
                        wait = false;
                        break;
                    default:
                        if (code > 0) {
                            pb.Maximum = all;
                            // The code is a zero-based index, so code 3 with all = 5 shows 4 of 5
                            // and a taskbar value of 0.8.
                            pb.Value = e.ProgressPercentage + 1;
                            TaskbarItemInfo.ProgressValue = (e.ProgressPercentage + 1.0) / (double)all;
                            myDGBlock.Visibility = Visibility.Visible;
                            for (int col = myDGBlock.Columns.Count; col > 0; col--) {
                                myDGBlock.Columns.RemoveAt(col - 1);
                            }
                            // The outlier grid has seven columns bound to positions 0 through 6 of
                            // each tab-split row.
                            myDGBlock.Columns.Add(AddDataGridTextColumn("Outlier\nPass", 50, isReadOnly: true, "[0]", -2));
                            myDGBlock.Columns.Add(AddDataGridTextColumn("Name", 120, isReadOnly: true, "[1]"));
                            myDGBlock.Columns.Add(AddDataGridTextColumn("Reference\nvalue", 70, isReadOnly: true, "[2]", 1));
                            myDGBlock.Columns.Add(AddDataGridTextColumn("Predicted\nvalue", 70, isReadOnly: true, "[3]", 1));
                            myDGBlock.Columns.Add(AddDataGridTextColumn("Diff", 60, isReadOnly: true, "[4]", 1));
                            myDGBlock.Columns.Add(AddDataGridTextColumn("t value", 60, isReadOnly: true, "[5]", 1));
                            myDGBlock.Columns.Add(AddDataGridTextColumn("global H", 60, isReadOnly: true, "[6]", 1));
                            List<string[]> rows = new List<string[]>();
                            string[] lines = woutput.Split('\n');
                            for (int i = 0; i < lines.Length; i++) {
                                if (lines[i].Length > 0) {
                                    rows.Add(lines[i].Split('\t'));
                                }
                            }
                            myDGBlock.ItemsSource = null;
                            myDGBlock.AutoGenerateColumns = false;
                            myDGBlock.ItemsSource = rows;
                            wait = false;
                        } else if (code == 0) {
                            int col = DAResultsTab.Columns.Count;
                            while (col > 0) {
                                DAResultsTab.Columns.RemoveAt(col - 1);
                                col--;
                            }
                            // labels_p2 follows the order of first appearance in outputsst, the
                            // same order the worker used for labs_s.
                            HashSet<int> labels_p2 = new HashSet<int>();
                            List<string> groupnamess2 = new List<string>();
                            foreach (int item2 in outputsst) {
                                labels_p2.Add(item2);
                            }
                            string[] rme_substemp2 = newDAmodel.Substitution.Split('\n');
                            int i;
                            for (int k = 0; k < labels_p2.Count; k++) {
                                groupnamess2.Add(labels_p2.ElementAt(k).ToString());
                                for (i = 0; i < rme_substemp2.Length; i++) {
                                    // The name is the text before the first arrow. For example,
                                    // "red -> 2 -> 0" for group 0 gives "red " with a trailing
                                    // space, and the plain line "2 -> 0" gives "2 ".
                                    if (rme_substemp2[i].Length > 3 && groupnamess2[k] == rme_substemp2[i].Substring(rme_substemp2[i].LastIndexOf("->") + 3)) {
                                        groupnamess2[k] = rme_substemp2[i].Substring(0, rme_substemp2[i].IndexOf("->"));
                                    }
                                }
                            }
                            for (i = 0; i < labels_p2.Count; i++) {
                                // Bindings start at [1] because [0] holds the group name.
                                DAResultsTab.Columns.Add(AddDataGridTextColumn(groupnamess2[i], 50, isReadOnly: true, "[" + (i + 1) + "]", 0, "", boldFormat: true));
                            }
                            // The three summary columns follow the group columns, so each row
                            // holds the group count plus 4 cells.
                            DAResultsTab.Columns.Add(AddDataGridTextColumn("Good", 40, isReadOnly: true, "[" + (labels_p2.Count + 1) + "]", 0, "", boldFormat: true));
                            DAResultsTab.Columns.Add(AddDataGridTextColumn("Failed", 40, isReadOnly: true, "[" + (labels_p2.Count + 2) + "]", 0, "", boldFormat: true));
                            DAResultsTab.Columns.Add(AddDataGridTextColumn("Sensitivity", 50, isReadOnly: true, "[" + (labels_p2.Count + 3) + "]", 0, "", boldFormat: true));
                            Style style2 = new Style(typeof(DataGridCell));
                            style2.Setters.Add(new Setter
                            {
                                Property = Control.BackgroundProperty,
                                Value = (FindResource("SystemColor") as SolidColorBrush)
                            });
                            // Columns.Count - 3 is the Good column and Columns.Count - 2 is the
                            // Failed column.
                            DAResultsTab.Columns[DAResultsTab.Columns.Count - 3].CellStyle = style2;
                            Style style3 = new Style(typeof(DataGridCell));
                            style3.Setters.Add(new Setter
                            {
                                Property = Control.BackgroundProperty,
                                Value = Brushes.LightSalmon
                            });
                            DAResultsTab.Columns[DAResultsTab.Columns.Count - 2].CellStyle = style3;
                            int[][] hastable2 = new int[labels_p2.Count][];
                            List<string[]> results4 = new List<string[]>();
                            // Each row is a true group and each column a predicted group. Good is
                            // the diagonal, Failed is the row sum minus the diagonal, and
                            // Sensitivity is diagonal × 100 / row sum. For example, 18 of 20 gives
                            // 90.
                            string[] row = new string[labels_p2.Count + 1 + 3];
                            for (int k = 0; k < labels_p2.Count; k++) {
                                // Slot 0 stays 0, so summing the whole row gives the number of
                                // samples in the true group.
                                hastable2[k] = new int[labels_p2.Count + 1];
                                hastable2[k][0] = 0;
                                for (int s = 0; s < outputsst.Length; s++) {
                                    for (int j = 0; j < labels_p2.Count; j++) {
                                        // predicted and outputsst both hold group indices, and
                                        // labels_p2 contains those indices, so the cell counts
                                        // true group k against predicted group j.
                                        if (outputsst[s] == labels_p2.ElementAt(k) && predicted[s] == labels_p2.ElementAt(j)) {
                                            hastable2[k][j + 1]++;
                                        }
                                    }
                                }
                                row = new string[labels_p2.Count + 1 + 3];
                                for (int j = 0; j < labels_p2.Count; j++) {
                                    // Zero counts leave the cell empty, so only non-zero hits are
                                    // shown.
                                    if (hastable2[k][j + 1] > 0)
                                        row[j + 1] = hastable2[k][j + 1].ToString();
                                }
                                row[0] = groupnamess2[k].ToString();
                                row[labels_p2.Count + 1] = hastable2[k][k + 1].ToString();
                                row[labels_p2.Count + 2] = (Accord.Math.Matrix.Sum(hastable2[k]) - hastable2[k][k + 1]).ToString() ?? "";
                                row[labels_p2.Count + 3] = (hastable2[k][k + 1] * 100d / Accord.Math.Matrix.Sum(hastable2[k])).ToString("0") ?? "";
                                results4.Add(row);
                            }
                            row = new string[labels_p2.Count + 1 + 3];
                            // The Good row repeats the diagonal per predicted group. tsumh
                            // accumulates each column's total over all true groups.
                            row[0] = "Good";
                            int[] tsumh = new int[labels_p2.Count];
                            for (int k = 0; k < labels_p2.Count; k++) {
                                row[k + 1] = hastable2[k][k + 1].ToString();
                                for (int j = 0; j < labels_p2.Count; j++) {
                                    tsumh[k] += hastable2[j][k + 1];
                                }
                            }
                            results4.Add(row);
                            row = new string[labels_p2.Count + 1 + 3];
                            row[0] = "Failed";
                            for (int k = 0; k < labels_p2.Count; k++) {
                                // Failed per column counts samples predicted into that group that
                                // belong to another group.
                                row[k + 1] = (tsumh[k] - hastable2[k][k + 1]).ToString();
                            }
                            results4.Add(row);
                            row = new string[labels_p2.Count + 1 + 3];
                            row[0] = "Specificity";
                            for (int k = 0; k < labels_p2.Count; k++) {
                                // Specificity is diagonal × 100 / column total. It is left blank
                                // when no sample was predicted into that group.
                                row[k + 1] = (hastable2[k][k + 1] * 100d / tsumh[k]).ToString("0");
                                if (tsumh[k] == 0)
                                    row[k + 1] = "";
                            }
                            results4.Add(row);
                            DAResultsTab.AutoGenerateColumns = false;
                            DAResultsTab.ItemsSource = results4;
                            int count = 0;
                            int totalcorrect2 = 0;
                            // For example, 45 correct out of 50 gives "90.00". The "#.00" format
                            // drops the leading zero, so 0.5 percent shows as ".50".
                            for (int s = 0; s < outputsst.Length; s++) {
                                count++;
                                if (outputsst[s] == predicted[s])
                                    totalcorrect2++;
                            }
                            Console.Out.WriteLine("Trefferquote: " + totalcorrect2 + "  aus " + count + ", " + (100d * totalcorrect2 / count).ToString("#.00"));
                            DAstat.Text = (100d * totalcorrect2 / count).ToString("#.00") ?? "";
                            newDAmodel.Good = totalcorrect2;
                            newDAmodel.Failed = count - totalcorrect2;
                            // Accuracy is stored as a float percentage, while the text box shows
                            // the rounded string.
                            newDAmodel.Accuracy = 100f * totalcorrect2 / count;
                            newDAmodel.Validated = "";
                            if (tserie != null) {
                                count = 0;
                                totalcorrect2 = 0;
                                for (int s = 0; s < outputssv.Length; s++) {
                                    count++;
                                    // Unmapped test samples hold -9999, which no prediction
                                    // equals, so they always count as misses.
                                    if (outputssv[s] == predictedsv[s])
                                        totalcorrect2++;
                                }
                                // Test accuracy is shown only when there is more than one test
                                // sample.
                                if (count > 1) {
                                    Console.Out.WriteLine("Trfferquote: " + totalcorrect2 + "  aus " + count + ", " + (100d * totalcorrect2 / count).ToString("#.00"));
                                    DAstatval.Text = (100d * totalcorrect2 / count).ToString("#.00") ?? "";
                                    // For example, 17 of 20 correct in a set named T gives " T
                                    // (n=20, Acc=85)" followed by a line break.
                                    newDAmodel.Validated = " " + tserie.Name + " (n=" + count + ", Acc=" + Math.Round(100.0 * (double)totalcorrect2 / (double)count, 2) + ")\n";
                                } else
                                    DAstatval.Text = "";
                            }
                            wait = false;
                        } else {
                            // This branch covers negative codes other than -10, -2 and -1. It
                            // plots wresults through the plotting routine.
                            myTextPlot.Visibility = Visibility.Visible;
                            // wresults is transposed into tspect before plotting.
                            tspect = new float[wresults.GetLength(1), wresults.GetLength(0)];
                            for (int i = 0; i < wresults.GetLength(0); i++) {
                                for (int j = 0; j < wresults.GetLength(1); j++) {
                                    tspect[j, i] = (float)wresults[i, j];
                                }
                            }
                            PaintOnCanvas(myTextPlot, wresults.GetLength(1), wresults.GetLength(0), 1f, wresults.GetLength(0), const_name);
                        }
                        break;
                }
            };
            // Scripted, BVS, rDA and mode 100+ runs only release script_wait. Interactive runs
            // show the model list.
            newModel.RunWorkerCompleted += delegate (object o, RunWorkerCompletedEventArgs e) {
                myProject.IsEnabled = true;
                // Because the worker rethrows with the stack trace folded into the message, the
                // error box shows both. OnNewDAModelBack then returns to the previous screen.
                if (e.Error != null) {
                    OnError(e.Error.Message);
                    OnNewDAModelBack(null, null);
                } else if (para.bvs || para.rpls || para.scripted) {
                    // Scripted, BVS and rDA callers wait on script_wait, so releasing it hands
                    // control back to them.
                    script_wait = false;
                } else if (para.mode >= 100) {
                    script_wait = false;
                } else {
                    pb.Value = 0.0;
                    TaskbarItemInfo.ProgressValue = 0.0;
                    ClearScreen();
                    myNewDAModelGrid.Visibility = Visibility.Visible;
                    myModelOutputLeft.Visibility = Visibility.Visible;
                    myNewDAModelData.AutoGenerateColumns = false;
                    myNewDAModelData.ItemsSource = newDAModels;
                    // A fast run reloads the project at once and leaves the back button disabled.
                    // A normal run enables the back button.
                    if (para.fast) {
                        myNewBackBtn.IsEnabled = false;
                        OnProjectRead();
                    } else {
                        myNewBackBtn.IsEnabled = true;
                        FindResource("DAMLCM");
                    }
                }
            };
            // para is also passed as the worker argument, but DoWork reads the captured para
            // directly.
            newModel.RunWorkerAsync(para);
        }
    }
}
