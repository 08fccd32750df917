/*
 * Collects every PLS calibration setting from the window's controls, checks them, and launches the
 * PLS run on a background worker. The settings are read and validated first. The calibration
 * spectra are then transformed and pretreated in up to two passes, and the selected spectral range
 * is applied. The optional repeatability (r) and test sets are processed with the same
 * pretreatments and the same reference vectors, so all three matrices stay comparable. The results
 * are packed into one Parameter object that is handed to workerPLS_DoWork. Offsets, reference
 * means and the signal correction model are passed through shared window fields (nmdl, mscmean*,
 * emsc_vector*, sc), so the order of the pretreat calls matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime;
using System.Windows.Forms;
using MahApps.Metro.Controls;
using HelixToolkit.Wpf;
using OxyPlot;
using OxyPlot.Wpf;
using RDotNet;
using Newtonsoft.Json.Linq;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    /// 
    public partial class MainWindow : MetroWindow
    {
        #region FastPLS

        //
        // *****************************************
        // start pls calibration
        // *****************************************
        //

        private void OnNewPLSModelStart(bool fast, int type)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            // All UI values are read here on the UI thread, before the worker starts. The worker
            // only sees what ends up in the Parameter object.
            int verbosity = PLSVerbosity.SelectedIndex;
            int derivativeKind = myPLSDerivativeKind.SelectedIndex;
            int derCoefficient = (int)myPLSDerivative.Value;
            int gap = (int)myPLSGap.Value;
            int smoothPoints = (int)myPLSSmooth.Value;
            int polynomialDegree = (int)myPLSSmooth2.Value;

            // Derivative kind 3 has two extra constraints. The polynomial degree must be at least
            // the derivative order, and gap plus smoothing points must be at least the degree. For
            // example, derivative 2 with degree 1 is rejected, and gap 1 with smooth 1 and degree
            // 3 is rejected because 2 < 3.
            if (derivativeKind == 3)
            {
                if (derCoefficient > polynomialDegree)
                {
                    OnWarning($"Degree of polynom must be as large or larger than the degree of derivative!");
                    return;
                }

                if (gap + smoothPoints < polynomialDegree)
                {
                    OnWarning($"Number of data points used in calculation needs to be larger than the degree of polynom!");
                    return;
                }
            }

            // The same checks are repeated for the optional second pretreatment stage, which uses
            // its own set of controls.
            int d2erivativeKind = myPLS2DerivativeKind.SelectedIndex;
            int d2erCoefficient = (int)myPLS2Derivative.Value;
            int d2gap = (int)myPLS2Gap.Value;
            int d2smoothPoints = (int)myPLS2Smooth.Value;
            int d2polynomialDegree = (int)myPLS2Smooth2.Value;

            if (d2erivativeKind == 3)
            {
                if (d2erCoefficient > d2polynomialDegree)
                {
                    OnWarning($"Degree of polynom must be as large or larger than the degree of derivative!");
                    return;
                }

                if (d2gap + d2smoothPoints < d2polynomialDegree)
                {
                    OnWarning($"Number of data points used in calculation needs to be larger than the degree of polynom!");
                    return;
                }
            }

            // At least one constituent must be checked in the regressant list, otherwise nothing
            // is started.
            int constituentCounter = 0;
            for (int i = 0; i < cbPLSObjects.Items.Count; i++)
            {
                if (((SelectableObject<string>)cbPLSObjects.Items[i]).IsChecked)
                {
                    constituentCounter++;
                }
            }

            if (constituentCounter == 0)
            {
                OnWarning($"No constituent as regressant selected.\n\nSelect at least one constituent.");
                return;
            }

            // Clears the shared stop flag before a new run begins.
            stopped = false;

            // Detaches and empties the model result grid so no rows from an earlier run remain
            // visible.
            myNewPLSModelData.ItemsSource = null;
            myNewPLSModelData.Items.Clear();
            myNewPLSModelData.Items.Refresh();

            // In fast mode the model collection starts empty. Otherwise the existing newPLSModels
            // collection is left as it is.
            if (fast)
                newPLSModels = new ObservableCollection<PLSModel>();

            // Working copy of the calibration matrix, with samples as rows and wavelengths as
            // columns. In the non-optimized path it receives the power-transformed values and is
            // then replaced by each pretreat result.
            float[,] l_spect = new float[spc.ns, spc.nw];
            float[,] l_rspec = null;
            float[,] l_tspec = null;
            Serie rserie = null;
            Serie tserie = null;

            Parameter parameter = new Parameter();

            parameter.verbosity = verbosity;


            // These indices can still change below (EMSC falls back to MSC, kind 2 is remapped to
            // 102, a missing model resets the signal kind). Those later changes affect only the
            // local variables passed to pretreat, because parameter.scatt, scatt2, signal and
            // signal2 are assigned beforehand.
            int scatterCorrectionKind = myPLSScatterCorrection.SelectedIndex;
            int scatterCorrection2Kind = myPLS2ScatterCorrection.SelectedIndex;
            int signalCorrectionKind = myPLSSignalCorrection.SelectedIndex;
            int signalCorrection2Kind = myPLS2SignalCorrection.SelectedIndex;

            parameter.fast = fast;

            bool optimized = false;

            // The type value is decoded by range. 100 and above means optimized with an existing
            // model, 40 to 99 is scripted, 30 to 39 is rpls, 20 to 29 is bvs, and below 20 is none
            // of these. Flags that a higher range skips keep whatever Parameter holds by default.
            // The raw type is also stored in mode.
            if (type >= 100) optimized = true;
            else if (type >= 40)
            {
                parameter.scripted = true;
            }
            else
            {
                parameter.scripted = false;

                if (type >= 30)
                {
                    parameter.rpls = true;
                }
                else
                {
                    parameter.rpls = false;

                    if (type >= 20)
                    {
                        parameter.bvs = true;
                    }
                    else parameter.bvs = false;
                }
            }

            parameter.mode = type;
            // The first-stage derivative settings are copied in the same order as the pretreat
            // arguments: kind, coefficient, gap, smoothing points, polynomial degree.
            parameter.der = derivativeKind;
            parameter.der0 = derCoefficient;
            parameter.der1 = gap;
            parameter.der2 = smoothPoints;
            parameter.der3 = polynomialDegree;

            // If the second-stage pretreatment box is unchecked, the stage is reduced to a neutral
            // setting: no scatter correction, no derivative, one smoothing point and degree 1. The
            // later tests for "scatterCorrection2Kind > 0 || d2erivativeKind > 0" then skip the
            // second pass entirely.
            if (Spectra2PretLbL.IsChecked == false)
            {
                scatterCorrection2Kind = 0;
                d2erivativeKind = 0;
                d2erCoefficient = 0;
                d2gap = 0;
                d2smoothPoints = 1;
                d2polynomialDegree = 1;
            }

            parameter.scatt = scatterCorrectionKind;
            parameter.signal = signalCorrectionKind;
            parameter.d2er = d2erivativeKind;
            parameter.d2er0 = d2erCoefficient;
            parameter.d2er1 = d2gap;
            parameter.d2er2 = d2smoothPoints;
            parameter.d2er3 = d2polynomialDegree;
            parameter.scatt2 = scatterCorrection2Kind;
            parameter.signal2 = signalCorrection2Kind;

            // The control holds how many points to skip, so skipPoints is the step between kept
            // points. A value of 0 gives step 1 (every point), and 1 gives step 2 (every second
            // point).
            int skipPoints = (int)(myPLSSkip.Value + 1);

            parameter.rf = skipPoints;

            parameter.OutlierPasses = (int)myPLSOutl.Value;

            parameter.TOutl = (double)myPLSTOutl.Value;
            parameter.HOutl = (double)myPLSHOutl.Value;

            // The combo index maps to a Cook's distance setting: index 0 gives 1.0, index 1 gives
            // 0.5, and index 2 gives 0.0.
            parameter.CDOutl = 1.0;
            if (myPLSCDOutl.SelectedIndex == 1) parameter.CDOutl = 0.5;
            else if (myPLSCDOutl.SelectedIndex == 2) parameter.CDOutl = 0.0;

            // outlType is a bit sum of the checked statistics: gH = 1, T2 = 4, Cook's distance =
            // 32, t value = 64. For example, gH plus Cook's distance gives 33.
            parameter.outlType = 0;

            if (HOutlCh.IsChecked == true)
                parameter.outlType += 1;
            if (T2OutlCh.IsChecked == true)
                parameter.outlType += 4;
            if (CDOutlCh.IsChecked == true)
                parameter.outlType += 32;
            if (TOutlCh.IsChecked == true)
                parameter.outlType += 64;

            // This is only a notice. The run continues even though no statistic is selected for
            // the requested outlier passes.
            if (parameter.OutlierPasses > 0 && TOutlCh.IsChecked == false && HOutlCh.IsChecked == false && T2OutlCh.IsChecked == false && CDOutlCh.IsChecked == false)
            {
                OnInformation("Outlier elimination passes selected (n = " + parameter.OutlierPasses + "), but no statistic to select outliers is marked:\nt value, gH value, T2 value or Cook's distance.");
            }

            // The check is whether bit value 2 is set in DisplayOutlier (remainder mod 4 is 2 or
            // 3). Below verbosity 3 this blocks data sets with more than 10 000 samples and aborts
            // the start.
            if (verbosity < 3 && defaults.ElementAt(0).DisplayOutlier % 4 >= 2)
                if (spc.ns > 10000)
                {
                    OnInformation("It is mandatory to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 10 000 samples.");
                    return;
                }

            // A large sample set with redundant-sample removal only triggers a notice. The setting
            // is still applied on the next line.
            if ((bool)myRedSample.IsChecked && spc.ns > 10000)
            {
                OnInformation("Removing redundant samples is very time consuming, when the calibration sample set has more than 10 000 samples.");
            }

            parameter.RedSample = (bool)myRedSample.IsChecked;

            parameter.nH = (double)myPLSnHOutl.Value;

            parameter.Faktors = (int)myPLSFactors.Value;
            parameter.PrepareExpansion = false;
            if (myPLSExpansionCB.IsChecked == true) parameter.PrepareExpansion = true;

            // CVcat stays at -1 unless the selected name matches a constituent marked as
            // categorical. If several constituents match, the last one found wins.
            parameter.CVg = (int)myPLSCVg.Value;
            parameter.CVtype = myPLSCVtype.SelectedIndex;
            parameter.CVcat = -1;
            for (int i = 0; i < spc.nc; i++)
            {
                if (aktiveserie.constituents.ElementAt(i).Name == myPLSCVcat.SelectedItem.ToString())
                {
                    if (aktiveserie.constituents.ElementAt(i).Categorical == true) parameter.CVcat = i;
                }
            }
            // Only cross-validation type 8 needs a categorical variable. The other types proceed
            // with CVcat = -1.
            if (parameter.CVcat == -1 && parameter.CVtype == 8)
            {
                OnError("Can't find categorical variable for cross-vaidation.");
                return;
            }

            parameter.StopRule = myPLSCVfactors.SelectedIndex;
            parameter.PLSSquare = (float)myPLSSquare.Value;
            parameter.nw = spc.nw;
            // An empty range control falls back to a control bound. The lower and upper limits of
            // the main range use Minimum and Maximum, and the exclusion window limits use Minimum.
            if (myPLSswll.Value != null) parameter.swll = (double)myPLSswll.Value; else parameter.swll = myPLSswll.Minimum;
            if (myPLSswlu.Value != null) parameter.swlu = (double)myPLSswlu.Value; else parameter.swlu = myPLSswlu.Maximum;
            if (myPLSswell.Value != null) parameter.swell = (double)myPLSswell.Value; else parameter.swell = myPLSswell.Minimum;
            if (myPLSswelu.Value != null) parameter.swelu = (double)myPLSswelu.Value; else parameter.swelu = myPLSswelu.Minimum;

            if (myPLSswe2ll.Value != null) parameter.swe2ll = (double)myPLSswe2ll.Value; else parameter.swe2ll = myPLSswe2ll.Minimum;
            if (myPLSswe2lu.Value != null) parameter.swe2lu = (double)myPLSswe2lu.Value; else parameter.swe2lu = myPLSswe2lu.Minimum;


            // Double.TryParse follows the current culture's decimal separator. Empty or
            // non-numeric text stops the start with a warning.
            double missingValue;
            if (!Double.TryParse(myPLSMissingValue.Text, out missingValue))
            {
                OnWarning("Missing value is not a valid number.");
                return;
            }
            parameter.missingValue = missingValue;


            // The reference mean vectors are cleared so that no values from an earlier run are fed
            // to pretreat.
            mscmean = null;
            mscmean1 = null;
            mscmean2 = null;
            // For scatter kind 5, the reference vector is the first spectrum of the sample set
            // selected in the EMSC list. If that set is not found or not selected, the run
            // switches to kind 4 and shows a warning.
            if (scatterCorrectionKind == 5)
            {
                int emscSetIndex = -1;
                String ser1 = "";
                if (PLSEMSCFileList.SelectedIndex >= 0)
                {
                    ser1 = PLSEMSCFileList.SelectedItem.ToString();

                    for (int i = 0; i < series.Count; i++)
                    {
                        if (series.ElementAt(i).Name == PLSEMSCFileList.SelectedItem.ToString()) emscSetIndex = i;
                    }
                }

                if (emscSetIndex > -1)
                {
                    Spectra avespec = Serie2spc(series.ElementAt(emscSetIndex));
                    emsc_vector = new float[avespec.nw];
                    for (int i = 0; i < avespec.nw; i++)
                    {
                        emsc_vector[i] = avespec.l_spect[0, i];
                    }
                }
                else
                {
                    OnWarning("Sample set " + ser1 + " not found: MSC instead of EMSC");
                    scatterCorrectionKind = 4;
                }
            }
            else if (scatterCorrectionKind == 8) // RNV variance
            {
                mscmean1 = new float[spc.nw];

                for (int i = 0; i < spc.nw; i++)
                {
                    for (int j = 0; j < spc.ns; j++)
                    {
                        mscmean1[i] += spc.l_spect[j, i];
                    }
                    mscmean1[i] /= spc.ns;
                }

                emsc_vector = new float[spc.nw];
                for (int i = 0; i < spc.nw; i++)
                {
                    for (int j = 0; j < spc.ns; j++)
                    {
                        emsc_vector[i] += (spc.l_spect[j, i] - mscmean1[i]) * (spc.l_spect[j, i] - mscmean1[i]);
                    }
                    emsc_vector[i] = (float)Math.Sqrt(emsc_vector[i] / (spc.ns - 1));
                }
            }

            // A selected signal correction model is stored in the shared field sc and given the
            // factor from its control. A message then lists the model's recorded pretreatments
            // next to the current ones so the user can compare their order. If the model is not
            // found, signal correction is switched off for pretreat.
            if (signalCorrectionKind > 0)
            {
                int scModelIndex = -1;
                String ser2 = "";
                if (PLSEPOFileList.SelectedIndex >= 0)
                {
                    ser2 = PLSEPOFileList.SelectedItem.ToString();

                    for (int i = 0; i < project.scmodels.Count; i++)
                    {
                        if (project.scmodels[i].Name == PLSEPOFileList.SelectedItem.ToString()) scModelIndex = i;
                    }
                }

                if (scModelIndex > -1)
                {
                    sc = project.scmodels[scModelIndex];
                    sc.Factor = (float)myPLSEPOfactor.Value;

                    string message = "Please verify that the prior pre-treatments of the signal correction model and their sequence agree with the settings for calibration development here:" + "\r\n\r\n" +
                    "Pre-treatments in signal correction model:" + "\r\n" + project.scmodels[scModelIndex]._pretreatments + "\r\n\r\n" +
                    "Pre-treatments selected:" + "\r\n";

                    if (myPLSScatterCorrection.SelectedIndex > 0) message += myPLSScatterCorrection.SelectedValue.ToString() + "\n";
                    if (derivativeKind > 0) message += myPLSDerivativeKind.SelectedValue.ToString() + ", " + derCoefficient + "," + gap + "," + smoothPoints + "," + polynomialDegree + "\n";

                    OnInformation(message);
                }
                else
                {
                    OnWarning("Model " + ser2 + " not found or not selected.");
                    signalCorrectionKind = 0;
                }
            }
            // pretreatments for spectra2
            if (scatterCorrection2Kind == 5)
            {
                int emscSetIndex = -1;
                String ser1 = "";
                if (PLS2EMSCFileList.SelectedIndex >= 0)
                {
                    ser1 = PLS2EMSCFileList.SelectedItem.ToString();

                    for (int i = 0; i < series.Count; i++)
                    {
                        if (series.ElementAt(i).Name == PLS2EMSCFileList.SelectedItem.ToString()) emscSetIndex = i;
                    }
                }

                if (emscSetIndex > -1)
                {
                    Spectra avespec = Serie2spc(series.ElementAt(emscSetIndex));
                    emsc_vector2 = new float[avespec.nw];
                    for (int i = 0; i < avespec.nw; i++)
                    {
                        emsc_vector2[i] = avespec.l_spect[0, i];
                    }
                }
                else
                {
                    OnWarning("Sample set " + ser1 + " not found: MSC instead of EMSC");
                    scatterCorrection2Kind = 4;
                }
            }
            // The remap happens after the EMSC lookups and before every pretreat call, so pretreat
            // receives 102 rather than the combo index 2.
            if (scatterCorrectionKind == 2) scatterCorrectionKind = 102;
            if (scatterCorrection2Kind == 2) scatterCorrection2Kind = 102;

            // The second-stage model also writes to sc. When both stages select a model, sc ends
            // up holding the second one. The message here also lists the second-stage
            // pretreatments.
            if (signalCorrection2Kind > 0)
            {
                int scModelIndex = -1;
                String ser2 = "";
                if (PLS2EPOFileList.SelectedIndex >= 0)
                {
                    ser2 = PLS2EPOFileList.SelectedItem.ToString();

                    for (int i = 0; i < project.scmodels.Count; i++)
                    {
                        if (project.scmodels[i].Name == PLS2EPOFileList.SelectedItem.ToString()) scModelIndex = i;
                    }
                }

                if (scModelIndex > -1)
                {
                    sc = project.scmodels[scModelIndex];
                    sc.Factor = (float)myPLS2EPOfactor.Value;

                    string message = "Please verify that the prior pre-treatments of the signal correction model and their sequence agree with the settings for calibration development here:" + "\r\n\r\n" +
                        "Pre-treatments in signal correction model:" + "\r\n" + project.scmodels[scModelIndex]._pretreatments + "\r\n\r\n" +
                        "Pre-treatments selected:" + "\r\n";

                    if (myPLSScatterCorrection.SelectedIndex > 0) message += myPLSScatterCorrection.SelectedValue.ToString() + "\n";
                    if (derivativeKind > 0) message += myPLSDerivativeKind.SelectedValue.ToString() + ", " + derCoefficient + "," + gap + "," + smoothPoints + "," + polynomialDegree + "\n";
                    if (myPLS2ScatterCorrection.SelectedIndex > 0) message += myPLS2ScatterCorrection.SelectedValue.ToString() + "\n";
                    if (d2erivativeKind > 0) message += my2DerivativeKind.SelectedValue.ToString() + ", " + d2erCoefficient + "," + d2gap + "," + d2smoothPoints + "," + d2polynomialDegree + "\n";

                    OnInformation(message);
                }
                else
                {
                    OnWarning("Model " + ser2 + " not found or not selected.");
                    signalCorrection2Kind = 0;
                }
            }


            // nw1 defaults to the full width, so the optimized path passes the width check below
            // whenever nw > 0.
            bool negativespec = false;
            int nw1 = spc.nw;

            // Order of the non-optimized path: power transform, first pretreat pass, optional
            // second pass, a fallback pass if any value was negative, range masking, and finally
            // counting the usable points.
            if (optimized == false)
            {
                // pretreatments
                for (int i = 0; i < spc.ns; i++)
                {
                    // Each value is raised to PLSSquare. A negative input would make this
                    // undefined, so that cell is left at 0 and the whole matrix is redone further
                    // down.
                    for (int j = 0; j < spc.nw; j++)
                    {
                        if (spc.l_spect[i, j] < 0.0) negativespec = true;
                        else l_spect[i, j] = (float)Math.Pow(spc.l_spect[i, j], parameter.PLSSquare);
                    }
                }

                // ppreoffset and ppostoffset accumulate the edge points that each pretreat pass
                // reports in nmdl.preoffset and nmdl.postoffset. They are zeroed first, set after
                // pass one and increased after pass two.
                nmdl.ppreoffset = 0;
                nmdl.ppostoffset = 0;

                // The first pass is called with null for the mean argument. The mean it leaves in
                // mscmean is then kept as mscmean1 for MSC and EMSC (kinds 4 and 5).
                l_spect = pretreat(l_spect, spc.ns, spc.nw, scatterCorrectionKind, derivativeKind, derCoefficient, gap, smoothPoints, polynomialDegree, signalCorrectionKind, null, emsc_vector, spc.nw1);

                nmdl.ppreoffset = nmdl.preoffset;
                nmdl.ppostoffset = nmdl.postoffset;

                if (scatterCorrectionKind == 4 || scatterCorrectionKind == 5) mscmean1 = mscmean;
                if (scatterCorrection2Kind > 0 || d2erivativeKind > 0)
                {
                    // For second-stage kind 8, the mean and standard deviation are computed on the
                    // first-stage output, not on the raw spectra.
                    if (scatterCorrection2Kind == 8)
                    {
                        mscmean2 = new float[spc.nw];

                        for (int i = 0; i < spc.nw; i++)
                        {
                            for (int j = 0; j < spc.ns; j++)
                            {
                                mscmean2[i] += l_spect[j, i];
                            }
                            mscmean2[i] /= spc.ns;
                        }

                        emsc_vector2 = new float[spc.nw];
                        for (int i = 0; i < spc.nw; i++)
                        {
                            for (int j = 0; j < spc.ns; j++)
                            {
                                emsc_vector2[i] += (l_spect[j, i] - mscmean2[i]) * (l_spect[j, i] - mscmean2[i]);
                            }
                            emsc_vector2[i] = (float)Math.Sqrt(emsc_vector2[i] / (spc.ns - 1));
                        }
                    }
                    l_spect = pretreat(l_spect, spc.ns, spc.nw, scatterCorrection2Kind, d2erivativeKind, d2erCoefficient, d2gap, d2smoothPoints, d2polynomialDegree, 0, null, emsc_vector2, spc.nw1);
                    nmdl.ppreoffset += nmdl.preoffset;
                    nmdl.ppostoffset += nmdl.postoffset;
                    if (scatterCorrection2Kind == 4 || scatterCorrection2Kind == 5) mscmean2 = mscmean;
                }

                // Fallback for negative values. Both passes are rerun on the original spc.l_spect
                // without the power transform. The warning appears only when the power control is
                // enabled.
                if (negativespec)
                {
                    if (myPLSSquare.IsEnabled) OnWarning("Negative spectrum value" + "\r\n" + "No transformation of x data possible.");
                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;

                    l_spect = pretreat(spc.l_spect, spc.ns, spc.nw, scatterCorrectionKind, derivativeKind, derCoefficient, gap, smoothPoints, polynomialDegree, signalCorrectionKind, null, emsc_vector, spc.nw1);
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;

                    if (scatterCorrection2Kind > 0 || d2erivativeKind > 0) l_spect = pretreat(l_spect, spc.ns, spc.nw, scatterCorrection2Kind, d2erivativeKind, d2erCoefficient, d2gap, d2smoothPoints, d2polynomialDegree, 0, null, emsc_vector2, spc.nw1);
                    parameter.nw = spc.nw;
                    negativespec = false;
                }

                // apply selected spectral range
                for (int j = 0; j < spc.nw; j++)
                {
                    // The wavelength of column j is sw + j * wi. A column is zeroed if it lies
                    // outside the closed range [swll, swlu], or strictly inside either exclusion
                    // window. For example, with sw 400, wi 2 and swll 450, column 10 (value 420)
                    // is zeroed. Zeroed columns keep their place in the matrix.
                    if ((spc.sw + j * spc.wi < parameter.swll) || (spc.sw + j * spc.wi > parameter.swlu))
                    {
                        for (int i = 0; i < spc.ns; i++) l_spect[i, j] = 0.0f;
                    }
                    else if ((spc.sw + j * spc.wi > parameter.swell) && (spc.sw + j * spc.wi < parameter.swelu))
                    {
                        for (int i = 0; i < spc.ns; i++) l_spect[i, j] = 0.0f;
                    }
                    else if ((spc.sw + j * spc.wi > parameter.swe2ll) && (spc.sw + j * spc.wi < parameter.swe2lu))
                    {
                        for (int i = 0; i < spc.ns; i++) l_spect[i, j] = 0.0f;
                    }
                }

                // nw1 counts the kept points. It starts at preoffset, steps by skipPoints, and
                // stops before nw - postoffset. For example, nw 100, offsets 5 and 5, and step 2
                // give points 5, 7, ..., 93, so nw1 = 45.
                nw1 = 0;
                for (int j = nmdl.preoffset; j < spc.nw; j++)
                    if ((((j - nmdl.preoffset) % skipPoints) == 0) && (j < (spc.nw - nmdl.postoffset))) nw1++;
            }
            else // type >= 100, i.e. PLS with existing model
            {
                // With an existing model, the calibration matrix is used untreated, by reference.
                // The reference mean and scale vectors come from the active model, preferring the
                // Mscmean and Emscmean fields and otherwise using the ScatterCorrection arrays.
                l_spect = spc.l_spect;

                if (scatterCorrectionKind == 4 || scatterCorrectionKind == 5 || scatterCorrectionKind == 8)
                {
                    if (aktiveplsmodel.Mscmean == null) mscmean1 = aktiveplsmodel.ScatterCorrection[0];
                    else mscmean1 = aktiveplsmodel.Mscmean;
                }
                if (scatterCorrectionKind == 5 || scatterCorrectionKind == 8)
                {
                    if (aktiveplsmodel.Emscmean == null) emsc_vector = aktiveplsmodel.ScatterCorrection[1];
                    else emsc_vector = aktiveplsmodel.Emscmean;
                }
                if (scatterCorrection2Kind > 0 || d2erivativeKind > 0)
                {
                    if (scatterCorrection2Kind == 4 || scatterCorrection2Kind == 5 || scatterCorrection2Kind == 8)
                    {
                        if (aktiveplsmodel.Mscmean2 == null) mscmean2 = aktiveplsmodel.ScatterCorrection2[0];
                        else mscmean2 = aktiveplsmodel.Mscmean2;

                    }
                    if (scatterCorrection2Kind == 5 || scatterCorrection2Kind == 8)
                    {
                        if (aktiveplsmodel.Emscmean2 == null) emsc_vector2 = aktiveplsmodel.ScatterCorrection2[1];
                        else emsc_vector2 = aktiveplsmodel.Emscmean2;

                    }
                }
            }

            // This check applies only to spectral data. Sets with nw = 0 are non-spectral and are
            // allowed through with nw1 = 0.
            if (nw1 < 1 && spc.nw > 0)
            {
                OnError("After math pre-treatment and skipping datapoints there are too few wavelength to perform a PLS calculation.");
                return;
            }

            // r file pretreatments
            if (PLSRFileList.SelectedIndex > 0)
            {
                if (spc.nw == 0)
                {
                    OnWarning("Repeatability sample set not supported for non-spectral data sets.");
                    rserie = null;
                }
                else
                {
                    int rserieIndex = -1;
                    for (int i = 0; i < series.Count; i++)
                    {
                        if (series.ElementAt(i).Name == PLSRFileList.SelectedItem.ToString()) rserieIndex = i;
                    }
                    if (rserieIndex > -1)
                    {
                        float rdilutionfactor = 0.0f;
                        // If parsing fails, TryParse leaves the factor at 0 and the run goes on.
                        float.TryParse(myPLSRFactor.SelectedValue.ToString(), out rdilutionfactor);
                        parameter.PLSRfactor = rdilutionfactor;

                        rserie = series.ElementAt(rserieIndex);
                        // With the same width as the calibration, the r spectra get the same power
                        // transform and passes. They reuse the calibration's mscmean1, mscmean2
                        // and emsc vectors, so they are corrected against the calibration
                        // references rather than their own. Offsets are reset and set around the
                        // first pass.
                        if (spc.nw == rserie.Nw)
                        {
                            negativespec = false;
                            l_rspec = new float[rserie.samples.Count, rserie.Nw];
                            for (int i = 0; i < rserie.samples.Count; i++)
                            {
                                for (int j = 0; j < rserie.Nw; j++)
                                {
                                    if (rserie.samples.ElementAt(i).Spect[j] < 0.0f) negativespec = true;
                                    else l_rspec[i, j] = (float)Math.Pow(rserie.samples.ElementAt(i).Spect[j], parameter.PLSSquare);
                                }
                            }

                            nmdl.ppreoffset = 0;
                            nmdl.ppostoffset = 0;

                            l_rspec = pretreat(l_rspec, rserie.samples.Count, spc.nw, scatterCorrectionKind, derivativeKind, derCoefficient, gap, smoothPoints, polynomialDegree, signalCorrectionKind, mscmean1, emsc_vector, rserie.Dc);

                            nmdl.ppreoffset = nmdl.preoffset;
                            nmdl.ppostoffset = nmdl.postoffset;

                            if (scatterCorrection2Kind > 0 || d2erivativeKind > 0) l_rspec = pretreat(l_rspec, rserie.samples.Count, spc.nw, scatterCorrection2Kind, d2erivativeKind, d2erCoefficient, d2gap, d2smoothPoints, d2polynomialDegree, 0, mscmean2, emsc_vector2, rserie.Dc);

                            // apply selected spectral range
                            for (int j = 0; j < spc.nw; j++)
                            {
                                if ((spc.sw + j * spc.wi < parameter.swll) || (spc.sw + j * spc.wi > parameter.swlu))
                                {
                                    for (int i = 0; i < rserie.Ns; i++) l_rspec[i, j] = 0.0f;
                                }
                                else if ((spc.sw + j * spc.wi > parameter.swell) && (spc.sw + j * spc.wi < parameter.swelu))
                                {
                                    for (int i = 0; i < rserie.Ns; i++) l_rspec[i, j] = 0.0f;
                                }
                                else if ((spc.sw + j * spc.wi > parameter.swe2ll) && (spc.sw + j * spc.wi < parameter.swe2lu))
                                {
                                    for (int i = 0; i < rserie.Ns; i++) l_rspec[i, j] = 0.0f;
                                }
                            }

                            // Unlike the calibration set, a negative value in the r set has no
                            // fallback and aborts the start after processing.
                            if (negativespec)
                            {
                                OnError("Negative spectrum value in r file." + "\r\n" + "No transformation of x data possible for this r file.");
                                return;
                            }
                        }
                        else if (optimized == true)
                        {
                            l_rspec = new float[rserie.samples.Count, rserie.Nw];
                            for (int i = 0; i < rserie.samples.Count; i++)
                            {
                                for (int j = 0; j < rserie.Nw; j++)
                                    l_rspec[i, j] = rserie.samples.ElementAt(i).Spect[j];
                            }

                            nmdl.ppreoffset = 0;
                            nmdl.ppostoffset = 0;

                            l_rspec = pretreat(l_rspec, rserie.samples.Count, rserie.Nw, scatterCorrectionKind, derivativeKind, derCoefficient, gap, smoothPoints, polynomialDegree, signalCorrectionKind, mscmean1, emsc_vector, rserie.Dc);

                            if (scatterCorrection2Kind > 0 || d2erivativeKind > 0) l_rspec = pretreat(l_rspec, rserie.samples.Count, rserie.Nw, scatterCorrection2Kind, d2erivativeKind, d2erCoefficient, d2gap, d2smoothPoints, d2polynomialDegree, 0, mscmean2, emsc_vector2, rserie.Dc);

                            // apply selected spectral range
                            for (int j = 0; j < rserie.Nw; j++)
                            {
                                if ((spc.sw + j * spc.wi < parameter.swll) || (spc.sw + j * spc.wi > parameter.swlu))
                                {
                                    for (int i = 0; i < rserie.Ns; i++) l_rspec[i, j] = 0.0f;
                                }
                                else if ((spc.sw + j * spc.wi > parameter.swell) && (spc.sw + j * spc.wi < parameter.swelu))
                                {
                                    for (int i = 0; i < rserie.Ns; i++) l_rspec[i, j] = 0.0f;
                                }
                                else if ((spc.sw + j * spc.wi > parameter.swe2ll) && (spc.sw + j * spc.wi < parameter.swe2lu))
                                {
                                    for (int i = 0; i < rserie.Ns; i++) l_rspec[i, j] = 0.0f;
                                }
                            }
                            if (negativespec)
                            {
                                OnError("Negative spectrum value in r file." + "\r\n" + "No augmentation with this r file possible.");
                                return;
                            }
                        }
                        else
                        {
                            // Otherwise the r set is dropped with a warning and the run continues
                            // without it.
                            OnWarning(PLSRFileList.SelectedItem.ToString() + " and " + aktiveserie.Name + " don't match for number of data points.");
                            rserie = null;
                        }
                    }
                    else
                    {
                        OnWarning(PLSRFileList.SelectedItem.ToString() + " not found");
                        rserie = null;
                    }
                }
            }
            else rserie = null;

            // The test set follows the same lookup and processing as the r set. Here only the main
            // range and the first exclusion window are applied when masking columns.
            if (PLSTFileList.SelectedIndex > 0)
            {
                int tserieIndex = -1;
                for (int i = 0; i < series.Count; i++)
                {
                    if (series.ElementAt(i).Name == PLSTFileList.SelectedItem.ToString()) tserieIndex = i;
                }
                if (tserieIndex > -1)
                {
                    tserie = series.ElementAt(tserieIndex);

                    if (spc.nw == tserie.Nw)
                    {
                        negativespec = false;
                        l_tspec = new float[tserie.samples.Count, tserie.Nw];
                        for (int i = 0; i < tserie.samples.Count; i++)
                        {
                            for (int j = 0; j < tserie.Nw; j++)
                            {
                                if (tserie.samples.ElementAt(i).Spect[j] < 0.0) negativespec = true;
                                else l_tspec[i, j] = (float)Math.Pow(tserie.samples.ElementAt(i).Spect[j], parameter.PLSSquare);
                            }
                        }

                        nmdl.ppreoffset = 0;
                        nmdl.ppostoffset = 0;

                        l_tspec = pretreat(l_tspec, tserie.samples.Count, spc.nw, scatterCorrectionKind, derivativeKind, derCoefficient, gap, smoothPoints, polynomialDegree, signalCorrectionKind, mscmean1, emsc_vector, tserie.Dc);

                        nmdl.ppreoffset = nmdl.preoffset;
                        nmdl.ppostoffset = nmdl.postoffset;

                        if (scatterCorrection2Kind > 0 || d2erivativeKind > 0) l_tspec = pretreat(l_tspec, tserie.samples.Count, spc.nw, scatterCorrection2Kind, d2erivativeKind, d2erCoefficient, d2gap, d2smoothPoints, d2polynomialDegree, 0, mscmean2, emsc_vector2, tserie.Dc);
                        for (int j = 0; j < spc.nw; j++)
                        {
                            if ((spc.sw + j * spc.wi < parameter.swll) || (spc.sw + j * spc.wi > parameter.swlu))
                            {
                                for (int i = 0; i < tserie.Ns; i++) l_tspec[i, j] = 0.0f;
                            }
                            else if ((spc.sw + j * spc.wi > parameter.swell) && (spc.sw + j * spc.wi < parameter.swelu))
                            {
                                for (int i = 0; i < tserie.Ns; i++) l_tspec[i, j] = 0.0f;
                            }
                        }
                        // A negative test-set value in the matching-width case aborts the start
                        // after pretreatment.
                        if (negativespec)
                        {
                            OnError("Negative spectrum value in test set." + "\r\n" + "No transformation of x data possible for this test set.");
                            return;
                        }
                    }
                    else if (optimized == true)
                    {
                        l_tspec = new float[tserie.samples.Count, tserie.Nw];
                        for (int i = 0; i < tserie.samples.Count; i++)
                        {
                            for (int j = 0; j < tserie.Nw; j++)
                                l_tspec[i, j] = tserie.samples.ElementAt(i).Spect[j];
                        }

                        nmdl.ppreoffset = 0;
                        nmdl.ppostoffset = 0;

                        l_tspec = pretreat(l_tspec, tserie.samples.Count, tserie.Nw, scatterCorrectionKind, derivativeKind, derCoefficient, gap, smoothPoints, polynomialDegree, signalCorrectionKind, mscmean1, emsc_vector, tserie.Dc);

                        if (scatterCorrection2Kind > 0 || d2erivativeKind > 0) l_tspec = pretreat(l_tspec, tserie.samples.Count, tserie.Nw, scatterCorrection2Kind, d2erivativeKind, d2erCoefficient, d2gap, d2smoothPoints, d2polynomialDegree, 0, mscmean2, emsc_vector2, tserie.Dc);
                        for (int j = 0; j < tserie.Nw; j++)
                        {
                            if ((spc.sw + j * spc.wi < parameter.swll) || (spc.sw + j * spc.wi > parameter.swlu))
                            {
                                for (int i = 0; i < tserie.Ns; i++) l_tspec[i, j] = 0.0f;
                            }
                            else if ((spc.sw + j * spc.wi > parameter.swell) && (spc.sw + j * spc.wi < parameter.swelu))
                            {
                                for (int i = 0; i < tserie.Ns; i++) l_tspec[i, j] = 0.0f;
                            }
                        }
                        if (negativespec)
                        {
                            OnError("Negative spectrum value in r file." + "\r\n" + "No augmentation with this test file possible.");
                            return;
                        }
                    }
                    else
                    {
                        OnWarning(PLSTFileList.SelectedItem.ToString() + " and " + aktiveserie.Name + " don't match for number of data points.");
                        tserie = null;
                    }
                }
                else
                {
                    OnWarning(PLSTFileList.SelectedItem.ToString() + " not found");
                    tserie = null;
                }
            }
            else tserie = null;

            // Everything the worker needs is stored on parameter. A null rserie or tserie means
            // that set is not used.
            parameter.rserie = rserie;
            parameter.tserie = tserie;
            parameter.spect = l_spect;
            parameter.tspect = tspect;
            parameter.l_rspec = l_rspec;
            parameter.l_tspec = l_tspec;
            parameter.name = spc.fileid;
            parameter.logValue = (bool)myPLSLog.IsChecked;

            // The screen is cleared and the running-output panels are shown before the worker
            // starts, so its progress has somewhere to appear.
            ClearScreen();

            myRunningOutputLeft.Visibility = Visibility.Visible;
            RunningOutputGrid.Visibility = Visibility.Visible;
            myDGBlock.Visibility = Visibility.Visible;

            // Only type 0 rebuilds the block grid. Columns are removed from the end, and six text
            // columns are added that bind to indices 0 to 5 of each row's string array.
            if (type == 0)
            {
                // remove old columns

                for (int i = myDGBlock.Columns.Count; i > 0; i--) myDGBlock.Columns.RemoveAt(i - 1);

                // add new columns

                myDGBlock.Columns.Add(AddDataGridTextColumn("Constituent", 100, true, "[0]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("Factor", 100, true, "[1]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("n", 100, true, "[2]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("Group", 100, true, "[3]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("RMSEP", 100, true, "[4]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("RSQ", 100, true, "[5]", -1));
            }

            // A fresh row list is created for the run, and the project controls are disabled while
            // it runs.
            llist = new List<string[]>();
            myDGBlock.ItemsSource = null;
            myProject.IsEnabled = false;

            // The PLS work runs off the UI thread. Parameter is handed to workerPLS_DoWork as the
            // argument, progress goes to workerPLS_ProgressChanged, and completion goes to
            // workerPLS_RunWorkerCompleted. This method returns as soon as the worker is queued.
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler(workerPLS_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(workerPLS_ProgressChanged);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerPLS_RunWorkerCompleted);
            worker.RunWorkerAsync(parameter);
        }

        #endregion
    }
}
