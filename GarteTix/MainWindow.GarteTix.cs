/*
 * Fills the ANN modeling input panel from the active series, and reruns that setup when the option
 * that adds model scores changes. OnNewANNModel first turns aktiveserie into spc, because every
 * later step reads its counts, names and wavelength range. Then, step by step, it sets the
 * constituent selectors, the preprocessing defaults chosen by project.Mode or by a PCA/PLS model,
 * the calibration, test, reference and EMSC lists, the limits for hidden units and iterations, and
 * the three range sliders. The method shares state with the rest of the window through nmdl, spc,
 * project.Mode, aktivepcamodel and aktiveplsmodel. AddGANN_Checked rebuilds the panel before it
 * refreshes the selected calibration entry.
 */
using Accord.Math;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Serialization;
using System.Xml.XPath;
using MathNet.Numerics.LinearAlgebra;
using Microsoft.Scripting.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace GarteTix {
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow {

        #region Modeling tab methods

        /// <summary>
        /// Rebuilds the whole ANN input panel for aktiveserie. Later steps depend on earlier ones:
        /// the zero-wavelength check can set project.Mode, which picks the preset branch. A matched
        /// PCA/PLS model then overrides those presets and becomes the reference for the file lists.
        /// If a scores series names a model that isn't loaded, the method reports it and stops
        /// before the lists and sliders are rebuilt.
        /// </summary>
        private void OnNewANNModel() {
            // The model object is reused across calls; zeroing follows the checkbox each time.
            if(nmdl == null) nmdl = new PredictionNew();
            nmdl.zeroing = myZeroing.IsChecked == true;
            ClearScreen();
            // spc must exist before anything below, which reads nc, ns, nw, sw, ew, wi and
            // const_name from it.
            spc = Serie2spc(aktiveserie);
            
            // The sample-name box takes the series' Mn only when the default checkbox is on;
            // otherwise its current text stays.
            ANNCalfileNo.Text = aktiveserie.Ns.ToString() ?? "";
            if (mySCDefault.IsChecked == true)
                ANNCalfileSN.Text = aktiveserie.Mn;
            // Every call starts from the spectral layout: 30-high rows, the reference list and
            // spectra tab enabled, constituent labels. Without this reset, a zero-wavelength
            // series shown earlier would leave the panel collapsed.
            myANNRFactor.SelectedValue = 1d;
            myANNHidden.Maximum = 10;
            ANNRFileList.IsEnabled = true;
            myANNRFactor.IsEnabled = true;
            myTabANNSpectra.IsEnabled = true;
            ANNConstLbL.Content = "Constituent options:";
            ANNSelectedLbL.Content = "Selected:";
            ANNConst2LbL.Visibility = Visibility.Hidden;
            tbANNObjects2.Visibility = Visibility.Hidden;
            cbANNObjects2.Visibility = Visibility.Hidden;
            myModelingStartBtn.IsEnabled = true;
            amr18.Height = new GridLength(30); amr19.Height = new GridLength(30); amr20.Height = new GridLength(30);
            amr21.Height = new GridLength(30); amr22.Height = new GridLength(30); amr23.Height = new GridLength(30);
            amr24.Height = new GridLength(30); amr25.Height = new GridLength(30); amr26.Height = new GridLength(30);
            // A series with no wavelengths is modeled on its variables. The mode becomes ZeroMode,
            // so the ZeroMode preset branch below runs. spc is redefined to index constituents
            // from 1 to nc-1 in steps of 1 (nc=5 gives 1..4), and the spectral option rows
            // collapse to zero height.
            if (aktiveserie.Nw == 0) {
                project.Mode = "ZeroMode";
                ANNRFileList.IsEnabled = false;
                ANNRFileList.SelectedIndex = -1;
                myANNRFactor.IsEnabled = false;
                myTabANNSpectra.IsEnabled = false;
                ANNConstLbL.Content = "Variable options:";
                ANNSelectedLbL.Content = "Dependend:";
                ANNConst2LbL.Visibility = Visibility.Visible;
                tbANNObjects2.Visibility = Visibility.Visible;
                cbANNObjects2.Visibility = Visibility.Visible;
                spc.ew = spc.nc - 1;
                spc.wi = 1; spc.sw = 1;
                amr18.Height = new GridLength(0); amr19.Height = new GridLength(0); amr20.Height = new GridLength(0);
                amr21.Height = new GridLength(0); amr22.Height = new GridLength(0); amr23.Height = new GridLength(0);
                amr24.Height = new GridLength(0); amr25.Height = new GridLength(0); amr26.Height = new GridLength(0);
            }
            // Index 0 "all" and index 1 "none" act as commands, so constituent entries start at
            // index 2. An entry is checked when its constituent is Active.
            cbItems.Clear(); cbItems.Add(new SelectableObject<string>("all", false)); cbItems.Add(new SelectableObject<string>("none", false));
            StringBuilder sb1 = new StringBuilder(); int f14 = 0;
            for (int jf = 0; jf < spc.nc; jf++)
                if (aktiveserie.constituents.ElementAt(jf).Active) { cbItems.Add(new SelectableObject<string>(spc.const_name[jf], true)); sb1.AppendFormat("{0}, ", spc.const_name[jf]); f14++; }
                else cbItems.Add(new SelectableObject<string>(spc.const_name[jf], false));
            cbANNObjects.ItemsSource = cbItems; cbANNObjects.SelectedIndex = 1;
            // The summary reads "all" when every constituent is active and "none" when none is.
            // Otherwise it is the joined names: "A, B, " becomes "A, B," after Trim and "A, B"
            // after TrimEnd(',').
            if (aktiveserie.constituents.Count == f14) tbANNObjects.Text = "all"; else if (f14 == 0) tbANNObjects.Text = "none"; else tbANNObjects.Text = sb1.ToString().Trim().TrimEnd(',');
            // The second selector checks constituents that are neither active nor categorical,
            // with the same "all"/"none" summary rule.
            cbItems1.Clear(); cbItems1.Add(new SelectableObject<string>("all", false)); cbItems1.Add(new SelectableObject<string>("none", false));
            StringBuilder sb2 = new StringBuilder(); int f15 = 0;
            for (int ig = 0; ig < spc.nc; ig++)
                if (!aktiveserie.constituents.ElementAt(ig).Active && !(aktiveserie.constituents.ElementAt(ig).Categorical)) { cbItems1.Add(new SelectableObject<string>(spc.const_name[ig], true)); sb2.AppendFormat("{0}, ", spc.const_name[ig]); f15++; }
                else cbItems1.Add(new SelectableObject<string>(spc.const_name[ig], false));
            // Both selectors open on index 1, the "none" entry; the text box next to each shows
            // which items are checked.
            cbANNObjects2.ItemsSource = cbItems1; cbANNObjects2.SelectedIndex = 1;
            if (aktiveserie.constituents.Count == f15) tbANNObjects2.Text = "all"; else if (f15 == 0) tbANNObjects2.Text = "none"; else tbANNObjects2.Text = sb2.ToString().Trim().TrimEnd(',');

            myNewANNModelInputGrid.Visibility = Visibility.Visible;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewOptionsBtn.Visibility = Visibility.Hidden;

            // Preprocessing presets depend on the mode: myMode copies the first stored default,
            // and the other modes use fixed values. An unknown mode leaves the controls as they
            // were.
            if (project.Mode == "myMode") {
                myANNScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection;
                myANNDerivativeKind.SelectedIndex = defaults.ElementAt(0).Der[0];
                // The derivative-kind handler runs after the kind index is set and before the
                // derivative, gap and smoothing values are written, so those values are applied
                // last.
                OnDerKindChanged(myANNDerivativeKind, null);
                myANNDerivative.Value = defaults.ElementAt(0).Der[1];
                myANNGap.Value = defaults.ElementAt(0).Der[2];
                myANNSmooth.Value = defaults.ElementAt(0).Der[3];
                myANNSmooth2.Value = defaults.ElementAt(0).Der[4];
                myANNSkip.Value = defaults.ElementAt(0).Rf;
                myANNMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString() ?? "";
            }
            else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode") {
                myANNScatterCorrection.SelectedIndex = 1;
                myANNDerivativeKind.SelectedIndex = 1;
                OnDerKindChanged(myANNDerivativeKind, null);
                myANNDerivative.Value = 1;
                myANNGap.Value = 4;
                myANNSmooth.Value = 4;
                myANNSmooth2.Value = 1;
                myANNSkip.Value = 3;
                myANNMissingValue.Text = (0).ToString() ?? "";
            }
            else if (project.Mode == "UCalMode") {
                myANNScatterCorrection.SelectedIndex = 1;
                myANNDerivativeKind.SelectedIndex = 1;
                OnDerKindChanged(myANNDerivativeKind, null);
                myANNDerivative.Value = 1;
                myANNGap.Value = 8;
                myANNSmooth.Value = 8;
                myANNSmooth2.Value = 1;
                myANNSkip.Value = 3;
                myANNMissingValue.Text = (0).ToString() ?? "";
            }
            else if (project.Mode == "DefaultMode") {
                myANNScatterCorrection.SelectedIndex = 4;
                myANNDerivativeKind.SelectedIndex = 3;
                OnDerKindChanged(myANNDerivativeKind, null);
                myANNDerivative.Value = 2;
                myANNGap.Value = 7;
                myANNSmooth.Value = 7;
                myANNSmooth2.Value = 3;
                myANNSkip.Value = 7;
                myANNMissingValue.Text = (0).ToString() ?? "";
            }
            else if (project.Mode == "ZeroMode") {
                myANNScatterCorrection.SelectedIndex = 0;
                myANNDerivativeKind.SelectedIndex = 0;
                OnDerKindChanged(myANNDerivativeKind, null);
                myANNSkip.Value = 0;
                myANNOutl.Value = 0;
                myANNMissingValue.Text = (0).ToString() ?? "";
            }
            // All preprocessing and range controls are enabled here; the PCA/PLS block below can
            // disable them again.
            myANNScatterCorrection.IsEnabled = true;
            myANNDerivativeKind.IsEnabled = true;
            myANNDerivative.IsEnabled = true;
            myANNGap.IsEnabled = true;
            myANNSmooth.IsEnabled = true;
            myANNSmooth2.IsEnabled = true;
            myANNSkip.IsEnabled = true;
            myANNswll.IsEnabled = true;
            myANNswlu.IsEnabled = true;
            myANNswell.IsEnabled = true; myANNswelu.IsEnabled = true;
            myANNswe2ll.IsEnabled = true; myANNswe2lu.IsEnabled = true;

            // Both models are cleared so that only a match found in this call counts. They also
            // choose which Mn and Nw the file lists below are compared against.
            aktivepcamodel = null; aktiveplsmodel = null;
            // For an autocreated scores series, the model UID is the text after the last space of
            // Description. For example, "PCA scores from X 42" gives "42". The loop keeps the last
            // model whose UID matches.
            if (aktiveserie.Description.StartsWith("PCA scores from ")) {
                if (aktiveserie.Name.StartsWith("Autocreated ")) {
                    for (int lim = 0; lim < pcamodels.Count; lim++) {
                        if (pcamodels.ElementAt(lim).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1)) {
                            aktivepcamodel = pcamodels.ElementAt(lim);
                        }
                    }
                    // Returns with the panel half built: file lists, hidden limits and sliders
                    // keep their previous contents.
                    if (aktivepcamodel == null) { OnError("PCA model for " + aktiveserie?.ToString() + " missing."); return; }
                    // The controls take the model's stored scatter and derivative settings and are
                    // then disabled, so this series can't be given other preprocessing here.
                    myANNScatterCorrection.SelectedIndex = aktivepcamodel.Scatter;
                    myANNDerivativeKind.SelectedIndex = aktivepcamodel.Der[0];
                    OnDerKindChanged(myANNDerivativeKind, null);
                    myANNDerivative.Value = aktivepcamodel.Der[1];
                    myANNGap.Value = aktivepcamodel.Der[2];
                    myANNSmooth.Value = aktivepcamodel.Der[3];
                    myANNSmooth2.Value = aktivepcamodel.Der[4];
                    myANNScatterCorrection.IsEnabled = false;
                    myANNDerivativeKind.IsEnabled = false;
                    myANNDerivative.IsEnabled = false;
                    myANNGap.IsEnabled = false;
                    myANNSmooth.IsEnabled = false;
                    myANNSmooth2.IsEnabled = false;
                    myANNSkip.IsEnabled = false;
                    myANNswll.IsEnabled = false;
                    myANNswlu.IsEnabled = false;
                    myANNswell.IsEnabled = false; myANNswelu.IsEnabled = false;
                    myANNswe2ll.IsEnabled = false; myANNswe2lu.IsEnabled = false;
                }
                else {
                    // A scores series that wasn't autocreated gets no preprocessing: kind 0,
                    // derivative 0, gap 0, smoothing 1.
                    myANNScatterCorrection.SelectedIndex = 0;
                    myANNDerivativeKind.SelectedIndex = 0;
                    OnDerKindChanged(myANNDerivativeKind, null);
                    myANNDerivative.Value = 0;
                    myANNGap.Value = 0;
                    myANNSmooth.Value = 1;
                    myANNSmooth2.Value = 1;
                }
                myANNSkip.Value = 0;
                myANNMissingValue.Text = (0).ToString() ?? "";
            }
            // The same handling applies to PLS scores; only one of the two description prefixes
            // can match a given series.
            if (aktiveserie.Description.StartsWith("PLS scores from ")) {
                if (aktiveserie.Name.StartsWith("Autocreated ")) {
                    for (int lim = 0; lim < plsmodels.Count; lim++) {
                        if (plsmodels.ElementAt(lim).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1)) {
                            aktiveplsmodel = plsmodels.ElementAt(lim);
                        }
                    }
                    if (aktiveplsmodel == null) { OnError("PLS model for " + aktiveserie?.ToString() + " missing."); return; }
                    myANNScatterCorrection.SelectedIndex = aktiveplsmodel.Scatter;
                    myANNDerivativeKind.SelectedIndex = aktiveplsmodel.Der[0];
                    OnDerKindChanged(myANNDerivativeKind, null);
                    myANNDerivative.Value = aktiveplsmodel.Der[1];
                    myANNGap.Value = aktiveplsmodel.Der[2];
                    myANNSmooth.Value = aktiveplsmodel.Der[3];
                    myANNSmooth2.Value = aktiveplsmodel.Der[4];
                    myANNScatterCorrection.IsEnabled = false;
                    myANNDerivativeKind.IsEnabled = false;
                    myANNDerivative.IsEnabled = false;
                    myANNGap.IsEnabled = false;
                    myANNSmooth.IsEnabled = false;
                    myANNSmooth2.IsEnabled = false;
                    myANNSkip.IsEnabled = false;
                    myANNswll.IsEnabled = false;
                    myANNswlu.IsEnabled = false;
                    myANNswell.IsEnabled = false; myANNswelu.IsEnabled = false;
                    myANNswe2ll.IsEnabled = false; myANNswe2lu.IsEnabled = false;
                }
                else {
                    myANNScatterCorrection.SelectedIndex = 0;
                    myANNDerivativeKind.SelectedIndex = 0;
                    OnDerKindChanged(myANNDerivativeKind, null);
                    myANNDerivative.Value = 0;
                    myANNGap.Value = 0;
                    myANNSmooth.Value = 1;
                    myANNSmooth2.Value = 1;
                }
                myANNSkip.Value = 0;
                myANNMissingValue.Text = (0).ToString() ?? "";
            }
            // mean counts positions in the calibration list, and pos records where the active
            // series sits so it can be preselected.
            int mean = 0, pos = 0;
            List<string> als = new List<string>();
            List<string> als2 = new List<string>();
            List<string> als1 = new List<string>();
            als1.Add("none");
            als2.Add("none");
            for (int fn = 0; fn < series.Count; fn++) {
                als.Add(series.ElementAt(fn).Name);
                if (series.ElementAt(fn) == aktiveserie) { pos = mean; }
                mean++;
                if (aktivepcamodel != null) {
                    // The test list takes a series whenever it has constituents (Nc > 0) and the
                    // same Nw as the reference: the model if one matched, else the active series.
                    // The Mn test only decides which of the two branches adds it.
                    if ((mySCDefault.IsChecked == true) && ((series.ElementAt(fn).Mn == "") || (series.ElementAt(fn).Mn == aktivepcamodel.Mn) || (aktivepcamodel.Mn == "")) && (series.ElementAt(fn).Nc > 0) && (series.ElementAt(fn).Nw == aktivepcamodel.Nw))
                        als1.Add(series.ElementAt(fn).Name);
                    else if ((series.ElementAt(fn).Nc > 0) && (series.ElementAt(fn).Nw == aktivepcamodel.Nw)) als1.Add(series.ElementAt(fn).Name);
                    // The reference list needs only a matching Nw; it doesn't require
                    // constituents.
                    if (series.ElementAt(fn).Nw == aktivepcamodel.Nw) als2.Add(series.ElementAt(fn).Name);
                } else if (aktiveplsmodel != null) {
                    if ((mySCDefault.IsChecked == true) && ((series.ElementAt(fn).Mn == "") || (series.ElementAt(fn).Mn == aktiveplsmodel.Mn) || (aktiveplsmodel.Mn == "")) && (series.ElementAt(fn).Nc > 0) && (series.ElementAt(fn).Nw == aktiveplsmodel.Nw))
                        als1.Add(series.ElementAt(fn).Name);
                    else if ((series.ElementAt(fn).Nc > 0) && (series.ElementAt(fn).Nw == aktiveplsmodel.Nw)) als1.Add(series.ElementAt(fn).Name);
                    if (series.ElementAt(fn).Nw == aktiveplsmodel.Nw) als2.Add(series.ElementAt(fn).Name);
                } else if (aktivepcamodel == null && aktiveplsmodel == null) {
                    if ((mySCDefault.IsChecked == true) && ((series.ElementAt(fn).Mn == "") || (series.ElementAt(fn).Mn == aktiveserie.Mn) || (aktiveserie.Mn == "")) && (series.ElementAt(fn).Nc > 0) && (series.ElementAt(fn).Nw == aktiveserie.Nw))
                        als1.Add(series.ElementAt(fn).Name);
                    else if ((series.ElementAt(fn).Nc > 0) && (series.ElementAt(fn).Nw == aktiveserie.Nw)) als1.Add(series.ElementAt(fn).Name);
                    if (series.ElementAt(fn).Nw == aktiveserie.Nw) als2.Add(series.ElementAt(fn).Name);
                }
            }
            // Separator headers also take a position, so mean stays equal to each entry's list
            // index. With 3 series, the PCA header is at 3 and the first PCA model at 4. If the
            // matched model appears here, its position replaces the series' position in pos.
            if (ANNAddGLOCAL.IsChecked == true) {
                als.Add("----- [PCA model scores] -----");
                mean++;
                for (int fn = 0; fn < pcamodels.Count; fn++) {
                    als.Add(pcamodels.ElementAt(fn).Group + " - " + pcamodels.ElementAt(fn).Name);
                    if (pcamodels.ElementAt(fn) == aktivepcamodel) { pos = mean; }
                    mean++;
                }
                als.Add("----- [PLS model scores] -----");
                mean++;
                for (int fn = 0; fn < plsmodels.Count; fn++) {
                    als.Add(plsmodels.ElementAt(fn).Group + " - " + plsmodels.ElementAt(fn).Name);
                    if (plsmodels.ElementAt(fn) == aktiveplsmodel) { pos = mean; }
                    mean++;
                }
            }
            ANNCFileList.ItemsSource = als; ANNCFileList.SelectedIndex = pos;
            // The test sample count is cleared when nothing or the "none" entry (index 0) is
            // selected.
            ANNTFileList.ItemsSource = als1; if (ANNTFileList.SelectedIndex < 1) ANNTestfileNo.Text = ""; ANNTFileList.IsEnabled = true;
            ANNRFileList.ItemsSource = als2;
            List<string> als3 = new List<string>();
            // EMSC candidates are single-sample series with as many wavelengths as spc; the list
            // is filled but kept hidden.
            for (int e = 0; e < series.Count; e++) {
                if ((series.ElementAt(e).Ns == 1) && (series.ElementAt(e).Nw == spc.nw))
                    als3.Add(series.ElementAt(e).Name);
            }
            ANNEMSCFileList.ItemsSource = als3; ANNEMSCFileList.IsEnabled = true;
            ANNEMSCFileList.Visibility = Visibility.Hidden;
            int sp = spc.nw;
            // For an arbitrary zero-wavelength series, the inputs are the constituents minus one,
            // so sp = nc-1 replaces nw.
            if (aktiveserie.Nw == 0 && aktiveserie.Type == "arbitrary") {
                sp = spc.nc - 1;
            }
            int hdiv = Math.Max(10 * sp / ((int)myANNSkip.Value + 1), 1);
            if (!EXPERT) {
                // Hidden-layer cap scales with samples per effective input: inputs are sp divided
                // by (skip+1). Example: ns=600, sp=700, skip 6 gives 10*700/7=1000, 600/1000=0
                // plus 2, so the cap is 2; never above 10. The divisor is at least 1, also when
                // 10*sp < skip+1, e.g. sp=0.
                myANNHidden.Maximum = Math.Min(spc.ns / hdiv + 2, 10);
                myANNHidden2.Maximum = Math.Min(spc.ns / hdiv + 2, 10);
                // The default iteration count is ns times a factor that falls with size: ns=800
                // gives 800*40=32000, and ns=10000 gives 10000*20=200000.
                if (spc.ns < 500) myANNMaxIterations.Value = spc.ns * 50;
                else if (spc.ns < 1000) myANNMaxIterations.Value = spc.ns * 40;
                else if (spc.ns < 10000) myANNMaxIterations.Value = spc.ns * 30;
                else myANNMaxIterations.Value = spc.ns * 20;
            } else {
                // Expert users get a fixed cap of 10 for both layers, and the iteration count is
                // left as set.
                myANNHidden.Maximum = 10;
                myANNHidden2.Maximum = 10;
            }
            // The default number of hidden units is ns/hdiv, capped at 5; ns=600 with hdiv=1000
            // gives 0. Outside expert mode, this value never exceeds the maximum set above,
            // because that maximum is ns/hdiv+2 capped at 10.
            myANNHidden.Value = Math.Min(spc.ns / hdiv, 5);
            // The sliders are rebuilt only when their range differs from spc, so sub-ranges chosen
            // earlier survive repeated calls on a series with the same range.
            if (myANNSlider.Minimum != spc.sw || myANNSlider.Maximum != spc.ew) {
                myANNSlider.TickFrequency = spc.wi;
                myANNSlider1.TickFrequency = spc.wi;
                myANNSlider2.TickFrequency = spc.wi;
                myANNswll.Interval = spc.wi;
                myANNswlu.Interval = spc.wi;
                myANNswll.Minimum = spc.sw;
                myANNswll.Maximum = spc.ew;
                myANNswlu.Minimum = spc.sw;
                myANNswlu.Maximum = spc.ew;
                myANNSlider.Minimum = spc.sw;
                myANNSlider.Maximum = spc.ew;
                myANNSlider.LowerValue = spc.sw;
                myANNSlider.UpperValue = spc.ew;
                myANNswell.Interval = spc.wi;
                myANNswelu.Interval = spc.wi;
                myANNswell.Minimum = spc.sw;
                myANNswell.Maximum = spc.ew;
                myANNswelu.Minimum = spc.sw;
                myANNswelu.Maximum = spc.ew;
                myANNSlider1.Minimum = spc.sw;
                myANNSlider1.Maximum = spc.ew;
                myANNSlider1.LowerValue = spc.sw;
                // The main slider spans sw..ew, the second starts collapsed at sw, and the third
                // (below) starts collapsed at ew, so the two extra ranges begin empty at opposite
                // ends.
                myANNSlider1.UpperValue = spc.sw;
                myANNswe2ll.Interval = spc.wi;
                myANNswe2lu.Interval = spc.wi;
                myANNswe2ll.Minimum = spc.sw;
                myANNswe2ll.Maximum = spc.ew;
                myANNswe2lu.Minimum = spc.sw;
                myANNswe2lu.Maximum = spc.ew;
                myANNSlider2.Minimum = spc.sw;
                myANNSlider2.Maximum = spc.ew;
                myANNSlider2.LowerValue = spc.ew;
                myANNSlider2.UpperValue = spc.ew;
            }
        }

        #endregion

        #region Other events

        /// <summary>
        /// The panel is rebuilt first so that the calibration list includes or drops the model
        /// entries; OnSerieChanged then reads the updated selection in that list.
        /// </summary>
        private void AddGANN_Checked(object sender, RoutedEventArgs e) {
            OnNewANNModel(); OnSerieChanged(ANNCFileList, null);
        }

        #endregion
    }
}
