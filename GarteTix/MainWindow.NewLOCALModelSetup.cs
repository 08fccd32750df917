/*
 * Sets up the modeling panel for a new LOCAL model built from the active series, all inside one
 * method of the main window. It converts the active series to a spectra object, switches the
 * project to ZeroMode when the series has no wavelengths, and fills the response and predictor
 * checklists from the constituents. It then loads preset parameters by project mode. When the
 * series holds PCA or PLS scores, it looks up the source model and locks the pretreatment controls
 * to that model's settings. Last, it builds the database, test, reference and EMSC series lists,
 * fits the slider ranges, and sets the outlier checkboxes from a bit mask in the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ClosedXML.Excel;
using Accord.Math;
using HelixToolkit.Wpf;
using IronPython.Hosting;
using IronPython.Runtime.Exceptions;
using Microsoft.Scripting.Hosting;
using Microsoft.Scripting;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using Newtonsoft.Json;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using RDotNet;
using System.Text.RegularExpressions;
using System.IO.Compression;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Accord.Statistics.Filters;
using PlotDLL;

namespace GarteTix
{
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Each step writes straight into window controls and shared fields. ZeroMode must be set
        /// before the mode presets are chosen, and the score model must be found before the series
        /// lists are built, because those lists filter on the model's wavelength count.
        /// </summary>
        private void OnNewLOCALModel()
        {
            ClearScreen();
            // Both prediction objects are created only when missing, so an existing one keeps its
            // state across calls.
            if (nmdl3 == null) nmdl3 = new PredictionNew();
            if (nmdl == null) nmdl = new PredictionNew();
            // Zeroing follows the checkbox each time.
            nmdl3.zeroing = myZeroing.IsChecked == true;
            // spc supplies the constituent count, names and wavelength range used by the lists and
            // sliders below.
            spc = Serie2spc(aktiveserie);
            // Integer division caps the value at a tenth of the sample count, for example 95
            // samples give a maximum of 9.
            mylTQuote.Maximum = aktiveserie.Ns / 10;
            lRFileList.IsEnabled = true;
            mylRFactor.IsEnabled = true;
            myTabLOCALSpectra.IsEnabled = true;
            lPLSConstLbL.Content = "Constituent options:";
            lConstLbL.Content = "Selected:";
            lConst2LbL.Visibility = Visibility.Hidden;
            tblObjects2.Visibility = Visibility.Hidden;
            cblObjects2.Visibility = Visibility.Hidden;
            myModelingStartBtn.IsEnabled = true;
            // correction for zero rank
            if (aktiveserie.Nw == 0)
            {
                // The mode is stored on the project, so the ZeroMode preset branch further down is
                // taken, and the mode stays changed after this method returns.
                project.Mode = "ZeroMode";
                lRFileList.IsEnabled = false;
                lRFileList.SelectedIndex = -1;
                mylRFactor.IsEnabled = false;
                myTabLOCALSpectra.IsEnabled = false;
                lPLSConstLbL.Content = "Variable options:";
                lConstLbL.Content = "Dependend:";
                lConst2LbL.Visibility = Visibility.Visible;
                tblObjects2.Visibility = Visibility.Visible;
                cblObjects2.Visibility = Visibility.Visible;
                // Zero heights collapse these grid rows, hiding their controls without changing
                // each control's visibility.
                lmr13.Height = new GridLength(0);
                lmr14.Height = new GridLength(0);
                lmr15.Height = new GridLength(0);
                lmr16.Height = new GridLength(0);
                lmr17.Height = new GridLength(0);
                lmr18.Height = new GridLength(0);
                lmr19.Height = new GridLength(0);
                lmr20.Height = new GridLength(0);
            }
            lCfileNo.Text = aktiveserie.Ns.ToString();
            lTfileNo.Text = "";
            lRfileNo.Text = "";
            if (mySCDefault.IsChecked == true) lCfileSN.Text = aktiveserie.Mn;
            lTestList.ItemsSource = null;
            lRFileList.ItemsSource = null;
            mylRFactor.SelectedValue = (double)1;
            // make spectral range list
            cbItems.Clear();
            // The first two entries are "all" and "none", so the entry for constituent i sits at
            // index i + 2.
            cbItems.Add(new SelectableObject<String>("all", false));
            cbItems.Add(new SelectableObject<String>("none", false));
            StringBuilder responseNames = new StringBuilder();
            int responseCount = 0;
            for (int i = 0; i < spc.nc; i++)
            {
                // A constituent is preselected as a response only when it is active and not
                // categorical. Categorical constituents are unchecked in both this list and the
                // predictor list.
                if (aktiveserie.constituents.ElementAt(i).Active && !aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems.Add(new SelectableObject<String>(spc.const_name[i], true));
                    responseNames.AppendFormat("{0}, ", spc.const_name[i]);
                    responseCount++;
                }
                else cbItems.Add(new SelectableObject<String>(spc.const_name[i], false));
            }
            cblObjects.ItemsSource = cbItems;
            // Index 1 is the "none" entry.
            cblObjects.SelectedIndex = 1;
            // Example: with four constituents where only A and B qualify, the builder holds "A, B,
            // ". Trim removes the trailing space and TrimEnd the comma, giving "A, B".
            if (aktiveserie.constituents.Count == responseCount) tblObjects.Text = "all";
            else if (responseCount == 0) tblObjects.Text = "none";
            else tblObjects.Text = responseNames.ToString().Trim().TrimEnd(',');
            // predictor list
            cbItems1.Clear();
            cbItems1.Add(new SelectableObject<String>("all", false));
            cbItems1.Add(new SelectableObject<String>("none", false));
            StringBuilder predictorNames = new StringBuilder();
            int predictorCount = 0;
            for (int i = 0; i < spc.nc; i++)
            {
                // Predictors are the inactive non-categorical constituents, so each
                // non-categorical constituent is checked in exactly one of the two lists.
                if (!aktiveserie.constituents.ElementAt(i).Active && !aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems1.Add(new SelectableObject<String>(spc.const_name[i], true));
                    predictorNames.AppendFormat("{0}, ", spc.const_name[i]);
                    predictorCount++;
                }
                else cbItems1.Add(new SelectableObject<String>(spc.const_name[i], false));
            }
            cblObjects2.ItemsSource = cbItems1;
            cblObjects2.SelectedIndex = 1;
            if (aktiveserie.constituents.Count == predictorCount) tblObjects2.Text = "all";
            else if (predictorCount == 0) tblObjects2.Text = "none";
            else tblObjects2.Text = predictorNames.ToString().Trim().TrimEnd(',');
            // parameters
            myNewLOCALModelInputGrid.Visibility = Visibility.Visible;
            myNewLOCALModelInput.Visibility = Visibility.Visible;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewOptionsBtn.Visibility = Visibility.Hidden;
            myNewOptionsBtn.Content = "Output";
            // This value is only a fallback. Every mode branch below sets its own maximum factor
            // count.
            mylMaxFactors.Value = 20;
            mylScatterCorrection.IsEnabled = true;
            mylDerivativeKind.IsEnabled = true;
            mylDerivative.IsEnabled = true;
            mylGap.IsEnabled = true;
            mylSmooth.IsEnabled = true;
            mylSmooth2.IsEnabled = true;
            mylSkip.IsEnabled = true;
            mylMaxFactors.IsEnabled = true;
            mylAddSSets.IsEnabled = true;
            myLOCALswll.IsEnabled = true;
            myLOCALswlu.IsEnabled = true;
            myLOCALswell.IsEnabled = true;
            myLOCALswelu.IsEnabled = true;
            myLOCALswe2ll.IsEnabled = true;
            myLOCALswe2lu.IsEnabled = true;

            // Only "myMode" reads the stored user defaults. An unknown mode matches no branch and
            // leaves the controls as they were.
            if (project.Mode == "myMode")
            {
                mylPLStype.SelectedIndex = 0;
                // A stored PLS method of 2 selects the second type. Any other value keeps the
                // first.
                if (defaults[0].PLSmethod == 2) mylPLStype.SelectedIndex = 1;
                mylScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection;
                mylDerivativeKind.SelectedIndex = defaults.ElementAt(0).Der[0];
                // In each branch the derivative kind is set and OnDerKindChanged is called before
                // the derivative, gap and smoothing values are written.
                OnDerKindChanged(mylDerivativeKind, null);
                mylDerivative.Value = defaults.ElementAt(0).Der[1];
                mylGap.Value = defaults.ElementAt(0).Der[2];
                mylSmooth.Value = defaults.ElementAt(0).Der[3];
                mylSmooth2.Value = defaults.ElementAt(0).Der[4];
                mylSkip.Value = defaults.ElementAt(0).Rf;
                mylOutl.Value = defaults.ElementAt(0).OutlierPasses;
                mylMaxFactors.Value = defaults.ElementAt(0).MaxFactors;
                mylFirstFactor.Value = defaults.ElementAt(0).SkipFactors;
                mylAddSSets.Value = 0;
                mylNoSamples.Value = defaults.ElementAt(0).NoSamples;
                mylMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString();
            }
            else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
            {
                mylPLStype.SelectedIndex = 1;
                mylScatterCorrection.SelectedIndex = 1;
                mylDerivativeKind.SelectedIndex = 1;
                OnDerKindChanged(mylDerivativeKind, null);
                mylDerivative.Value = 1;
                mylGap.Value = 4;
                mylSmooth.Value = 4;
                mylSmooth2.Value = 1;
                mylSkip.Value = 3;
                mylOutl.Value = 2;
                mylMaxFactors.Value = 20;
                mylFirstFactor.Value = 5;
                mylAddSSets.Value = 0;
                mylNoSamples.Value = 100;
                mylMissingValue.Text = (0).ToString();
            }
            else if (project.Mode == "UCalMode")
            {
                mylPLStype.SelectedIndex = 0;
                mylScatterCorrection.SelectedIndex = 1;
                mylDerivativeKind.SelectedIndex = 1;
                OnDerKindChanged(mylDerivativeKind, null);
                mylDerivative.Value = 1;
                mylGap.Value = 8;
                mylSmooth.Value = 8;
                mylSmooth2.Value = 1;
                mylSkip.Value = 3;
                mylOutl.Value = 2;
                mylMaxFactors.Value = 20;
                mylFirstFactor.Value = 5;
                mylAddSSets.Value = 0;
                mylNoSamples.Value = 100;
                mylMissingValue.Text = (0).ToString();
            }
            else if (project.Mode == "DefaultMode")
            {
                mylPLStype.SelectedIndex = 1;
                mylScatterCorrection.SelectedIndex = 4;
                mylDerivativeKind.SelectedIndex = 3;
                OnDerKindChanged(mylDerivativeKind, null);
                mylDerivative.Value = 2;
                mylGap.Value = 7;
                mylSmooth.Value = 7;
                mylSmooth2.Value = 3;
                mylSkip.Value = 7;
                mylOutl.Value = 2;
                mylMaxFactors.Value = 24;
                mylFirstFactor.Value = 12;
                mylAddSSets.Value = 2;
                mylNoSamples.Value = 60;
                mylMissingValue.Text = (0).ToString();
            }
            else if (project.Mode == "ZeroMode")
            {
                mylPLStype.SelectedIndex = 0;
                mylScatterCorrection.SelectedIndex = 0;
                mylDerivativeKind.SelectedIndex = 0;
                OnDerKindChanged(mylDerivativeKind, null);
                mylSkip.Value = 0;
                mylOutl.Value = 0;
                mylMaxFactors.Value = 20;
                mylFirstFactor.Value = 1;
                mylAddSSets.Value = 0;
                mylNoSamples.Value = 100;
                mylMissingValue.Text = (0).ToString();
            }
            // Both source models are cleared first, so a model found on an earlier call cannot
            // leak into this setup.
            aktivepcamodel = null;
            aktiveplsmodel = null;
            mylSelectionRule.IsEnabled = true;
            // check for PC model names
            if (aktiveserie.Description.StartsWith("PCA scores from "))
            {
                for (int i = 0; i < pcamodels.Count; i++)
                {
                    if (pcamodels.ElementAt(i).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1))
                    {
                        aktivepcamodel = pcamodels.ElementAt(i);
                    }
                }
                if (aktivepcamodel == null)
                {
                    // The early return leaves the series lists, sliders and outlier settings as
                    // they were on the previous call.
                    OnError("PCA model for "+aktiveserie+" missing.");
                    return;
                }
                // Pretreatment, factor counts and selection rule are copied from the source model,
                // and the controls are then disabled so the scores stay consistent with it.
                mylScatterCorrection.SelectedIndex = aktivepcamodel.Scatter;
                mylDerivativeKind.SelectedIndex = aktivepcamodel.Der[0];
                OnDerKindChanged(mylDerivativeKind, null);
                mylDerivative.Value = aktivepcamodel.Der[1];
                mylGap.Value = aktivepcamodel.Der[2];
                mylSmooth.Value = aktivepcamodel.Der[3];
                mylSmooth2.Value = aktivepcamodel.Der[4];
                mylSkip.Value = 0;
                mylMaxFactors.Value = aktivepcamodel.factors.Count;
                mylFirstFactor.Value = aktivepcamodel.Factor;
                mylAddSSets.Value = 0;
                mylMissingValue.Text = (0).ToString();
                mylSelectionRule.SelectedIndex = 2;
                mylSelectionRule.IsEnabled = false;
                mylScatterCorrection.IsEnabled = false; ;
                mylDerivativeKind.IsEnabled = false;
                mylDerivative.IsEnabled = false;
                mylGap.IsEnabled = false;
                mylSmooth.IsEnabled = false;
                mylSmooth2.IsEnabled = false;
                mylSkip.IsEnabled = false;
                mylMaxFactors.IsEnabled = false;
                myLOCALswll.IsEnabled = false;
                myLOCALswlu.IsEnabled = false;
                myLOCALswell.IsEnabled = false;
                myLOCALswelu.IsEnabled = false;
                myLOCALswe2ll.IsEnabled = false;
                myLOCALswe2lu.IsEnabled = false;
            }
            // check for PLS model names
            if (aktiveserie.Description.StartsWith("PLS scores from "))
            {
                for (int i = 0; i < plsmodels.Count; i++)
                {
                    if (plsmodels.ElementAt(i).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1))
                    {
                        aktiveplsmodel = plsmodels.ElementAt(i);
                    }
                }
                if (aktiveplsmodel == null)
                {
                    OnError("PLS model for " + aktiveserie + " missing.");
                    return;
                }
                mylScatterCorrection.SelectedIndex = aktiveplsmodel.Scatter;
                mylDerivativeKind.SelectedIndex = aktiveplsmodel.Der[0];
                OnDerKindChanged(mylDerivativeKind, null);
                mylDerivative.Value = aktiveplsmodel.Der[1];
                mylGap.Value = aktiveplsmodel.Der[2];
                mylSmooth.Value = aktiveplsmodel.Der[3];
                mylSmooth2.Value = aktiveplsmodel.Der[4];
                mylSkip.Value = 0;
                mylMaxFactors.Value = aktiveplsmodel.factors.Count;
                mylFirstFactor.Value = aktiveplsmodel.Factor;
                mylAddSSets.Value = 0;
                mylMissingValue.Text = (0).ToString();
                mylSelectionRule.SelectedIndex = 2;
                mylSelectionRule.IsEnabled = false;
                mylScatterCorrection.IsEnabled = false; ;
                mylDerivativeKind.IsEnabled = false;
                mylDerivative.IsEnabled = false;
                mylGap.IsEnabled = false;
                mylSmooth.IsEnabled = false;
                mylSmooth2.IsEnabled = false;
                mylSkip.IsEnabled = false;
                mylMaxFactors.IsEnabled = false;
                myLOCALswll.IsEnabled = false;
                myLOCALswlu.IsEnabled = false;
                myLOCALswell.IsEnabled = false;
                myLOCALswelu.IsEnabled = false;
                myLOCALswe2ll.IsEnabled = false;
                myLOCALswe2lu.IsEnabled = false;
            }
            // listPosition counts every entry added to dbListNames.
            int listPosition = 0; int activePosition = 0;
            List<string> dbListNames = new List<string>();
            List<string> testSeriesNames = new List<string>();
            // "none" takes index 0, so any selection below 1 means no reference series.
            List<string> referenceSeriesNames = new List<string>() { "none" };
            for (int i = 0; i < series.Count; i++)
            {
                dbListNames.Add(series.ElementAt(i).Name);
                if (series.ElementAt(i) == aktiveserie)
                {
                    // activePosition tracks the position of the active series in dbListNames, so lDBList opens on it.
                    activePosition = listPosition;
                }
                listPosition++;
                // scatter correction type and loc range similar for learning/test/refs
                if (aktivepcamodel != null)
                {
                    // A test series must carry constituents and have the same wavelength count as
                    // the source model, or as the active series when no model was found.
                    if ((mySCDefault.IsChecked == true)
                        && (
                            series.ElementAt(i).Mn == ""
                            || series.ElementAt(i).Mn == aktivepcamodel.Mn
                            || aktivepcamodel.Mn == ""
                            ) && series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktivepcamodel.Nw) testSeriesNames.Add(series.ElementAt(i).Name);
                    else if (series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktivepcamodel.Nw) testSeriesNames.Add(series.ElementAt(i).Name);
                    // Reference candidates only need a matching wavelength count, so series
                    // without constituents, including the active one, can appear here.
                    if (series.ElementAt(i).Nw == aktivepcamodel.Nw) referenceSeriesNames.Add(series.ElementAt(i).Name);
                }
                else if (aktiveplsmodel != null)
                {
                    if ((mySCDefault.IsChecked == true)
                        && (
                            series.ElementAt(i).Mn == ""
                            || series.ElementAt(i).Mn == aktiveplsmodel.Mn
                            || aktiveplsmodel.Mn == ""
                            ) && series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveplsmodel.Nw) testSeriesNames.Add(series.ElementAt(i).Name);
                    else if (series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveplsmodel.Nw) testSeriesNames.Add(series.ElementAt(i).Name);
                    if (series.ElementAt(i).Nw == aktiveplsmodel.Nw) referenceSeriesNames.Add(series.ElementAt(i).Name);
                }
                else if (aktivepcamodel == null && aktiveplsmodel == null)
                {
                    if ((mySCDefault.IsChecked == true)
                        && (
                            series.ElementAt(i).Mn == ""
                            || series.ElementAt(i).Mn == aktiveserie.Mn
                            || aktiveserie.Mn == ""
                            ) && series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveserie.Nw) testSeriesNames.Add(series.ElementAt(i).Name);
                    else if (series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveserie.Nw) testSeriesNames.Add(series.ElementAt(i).Name);
                    if (series.ElementAt(i).Nw == aktiveserie.Nw) referenceSeriesNames.Add(series.ElementAt(i).Name);
                }
            }
            // When enabled, the score models follow the series, each group introduced by a
            // separator line.
            if (lAddGLOCAL.IsChecked == true)
            {
                // The separator lines also advance listPosition, so activePosition stays aligned with the positions in
                // dbListNames.
                dbListNames.Add("----- [PCA model scores] -----");
                listPosition++;
                for (int i = 0; i < pcamodels.Count; i++)
                {
                    // Model entries read "Group - Name".
                    dbListNames.Add(pcamodels.ElementAt(i).Group + " - " + pcamodels.ElementAt(i).Name);
                    if (pcamodels.ElementAt(i) == aktivepcamodel)
                    {
                        activePosition = listPosition;
                    }
                    listPosition++;
                }
                dbListNames.Add("----- [PLS model scores] -----");
                listPosition++;
                for (int i = 0; i < plsmodels.Count; i++)
                {
                    dbListNames.Add(plsmodels.ElementAt(i).Group + " - " + plsmodels.ElementAt(i).Name);
                    if (plsmodels.ElementAt(i) == aktiveplsmodel)
                    {
                        activePosition = listPosition;
                    }
                    listPosition++;
                }
            }
            lDBList.ItemsSource = dbListNames;
            lDBList.SelectedIndex = activePosition;
            lTestList.ItemsSource = testSeriesNames;
            lRFileList.ItemsSource = referenceSeriesNames;
            // Replacing the items source can reset the selection. An index of -1 or 0 (the "none"
            // entry) clears the shown reference file number.
            if (lRFileList.SelectedIndex < 1) RfileNo.Text = "";
            // emsc file list
            List<string> emscSeriesNames = new List<string>();
            for (int i = 0; i < series.Count; i++)
            {
                // EMSC candidates are single-spectrum series with the same wavelength count as
                // spc.
                if (series.ElementAt(i).Ns == 1 && series.ElementAt(i).Nw == spc.nw) emscSeriesNames.Add(series.ElementAt(i).Name);
            }
            lEMSCFileList.ItemsSource = emscSeriesNames;
            lEMSCFileList.IsEnabled = true;
            // The list is enabled but stays hidden until another part of the window shows it.
            lEMSCFileList.Visibility = Visibility.Hidden;

            // setting for zero rank model
            if (spc.nw == 0)
            {
                spc.sw = 1;
                spc.ew = spc.nc - 1;
                spc.wi = 1;
                mylMaxFactors.Maximum = Math.Min(spc.nc - 1, (int)mylMaxFactors.Maximum);
                mylMaxFactors.Value = Math.Min(aktiveserie.Ns / 10, (int)mylMaxFactors.Value);
            }
            // update spectra slider
            if (myLOCALSlider.Minimum != spc.sw || myLOCALSlider.Maximum != spc.ew)
            {
                myLOCALSlider.TickFrequency = spc.wi;
                myLOCALSlider1.TickFrequency = spc.wi;
                myLOCALSlider2.TickFrequency = spc.wi;
                myLOCALswll.Interval = spc.wi;
                myLOCALswlu.Interval = spc.wi;
                myLOCALswll.Minimum = spc.sw;
                myLOCALswll.Maximum = spc.ew;
                myLOCALswlu.Minimum = spc.sw;
                myLOCALswlu.Maximum = spc.ew;
                myLOCALSlider.Minimum = spc.sw;
                myLOCALSlider.Maximum = spc.ew;
                myLOCALSlider.LowerValue = spc.sw;
                myLOCALSlider.UpperValue = spc.ew;
                myLOCALswell.Interval = spc.wi;
                myLOCALswelu.Interval = spc.wi;
                myLOCALswell.Minimum = spc.sw;
                myLOCALswell.Maximum = spc.ew;
                myLOCALswelu.Minimum = spc.sw;
                myLOCALswelu.Maximum = spc.ew;
                myLOCALSlider1.Minimum = spc.sw;
                myLOCALSlider1.Maximum = spc.ew;
                myLOCALSlider1.LowerValue = spc.sw;
                myLOCALSlider1.UpperValue = spc.sw;
                myLOCALswe2ll.Interval = spc.wi;
                myLOCALswe2lu.Interval = spc.wi;
                myLOCALswe2ll.Minimum = spc.sw;
                myLOCALswe2ll.Maximum = spc.ew;
                myLOCALswe2lu.Minimum = spc.sw;
                myLOCALswe2lu.Maximum = spc.ew;
                myLOCALSlider2.Minimum = spc.sw;
                myLOCALSlider2.Maximum = spc.ew;
                myLOCALSlider2.LowerValue = spc.ew;
                myLOCALSlider2.UpperValue = spc.ew;
            }

            // settings in mylParam                // outlier detection options
            mylTOutl.Value = TlimitC;
            mylHOutl.Value = GHlimitC;
            mylCDOutl.SelectedIndex = defaults[0].CDlimitInd;
            lTOutlCh.IsChecked = true;
            lHOutlCh.IsChecked = true;
            lT2OutlCh.IsChecked = true;
            lCDOutlCh.IsChecked = true;
            // ApplyOutlier is a bit mask read with modulo tests. %2<1 means bit value 1 (H) is
            // clear, %8<4 bit value 4 (T²), %64<32 bit value 32 (CD), and %128<64 bit value 64
            // (T). Example: 69 = 64 + 4 + 1 leaves H, T² and T checked and CD unchecked.
            if (defaults.ElementAt(0).ApplyOutlier % 2 < 1) lHOutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 8 < 4) lT2OutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 64 < 32) lCDOutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 128 < 64) lTOutlCh.IsChecked = false;
            // The T and H outlier rows are always made visible here, whatever the mode.
            lTOutlLbL.Visibility = Visibility.Visible;
            lTOutlCh.Visibility = Visibility.Visible;
            lTOutlLbL2.Visibility = Visibility.Visible;
            mylTOutl.Visibility = Visibility.Visible;
            lHOutlLbL.Visibility = Visibility.Visible;
            lHOutlCh.Visibility = Visibility.Visible;
            lHOutlLbL2.Visibility = Visibility.Visible;
            mylHOutl.Visibility = Visibility.Visible;
        }
    }
}
