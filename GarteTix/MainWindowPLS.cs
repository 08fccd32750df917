/*
 * Sets up the PLS model form for the active series, and can start modelling right away. It
 * converts aktiveserie into spc, then enables the controls and fills the two constituent pick
 * lists from the series' Active and Categorical flags. It applies preset pretreatment and
 * cross-validation values chosen by project.Mode, and caps the factor count by sample count. A
 * series with no Nw is switched to "ZeroMode" before the presets are chosen, so that preset branch
 * is the one applied. A series made from PCA scores copies its linked PCA model's settings into
 * the local controls. The method then fills the test, repeatability, EMSC and EPO lists with
 * series or models of matching Nw, resets the slider ranges when the scale moved, and sets the
 * outlier check boxes from bit flags in defaults[0].
 */
using Accord.Neuro;
using Accord.Statistics.Analysis;
using ClosedXML.Excel;
using Microsoft.Win32;
using MahApps.Metro.Controls.Dialogs;
using PlotDLL;
using RDotNet;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Brushes = System.Windows.Media.Brushes;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;
using Accord.Math;
using Accord.MachineLearning;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// With fast set, all controls are filled first and then OnNewPLSModelStart(true, 0) runs
        /// at the end, so a quick start uses exactly the presets chosen here. Without it, the form
        /// is left open for the user.
        /// </summary>
        private void OnNewPLSModel(bool fast)
        {

            ClearScreen();

            // The prediction object is kept across calls and only created on first use. Zeroing
            // follows the check box on every call.
            if (nmdl == null) nmdl = new PredictionNew();
            nmdl.zeroing = myZeroing.IsChecked.GetValueOrDefault();

            
            // aktuelle serie wandeln in spc:
            spc = Serie2spc(aktiveserie);
            PLSCFile.Text = aktiveserie.Name;
            CalfileNo.Text = aktiveserie.Ns.ToString();
            // When the box is unchecked, CalfileSN keeps whatever text it already had.
            if (mySCDefault.IsChecked.GetValueOrDefault()) CalfileSN.Text = aktiveserie.Mn;

            PLSRFileList.IsEnabled = true;
            myPLSRFactor.IsEnabled = true;
            // The maximum is reset to 50 before the caps further down, which take Math.Min against
            // the current maximum. Without this reset, a smaller cap from an earlier series would
            // carry over.
            myPLSFactors.Maximum = 50;
            myTabPLSSpectra.IsEnabled = true;
            myPLSversion.IsEnabled = true;
            myPLSScatterCorrection.IsEnabled = true;
            myPLSDerivativeKind.IsEnabled = true;
            myPLSDerivative.IsEnabled = true;
            myPLSGap.IsEnabled = true;
            myPLSSmooth.IsEnabled = true;
            myPLSSmooth2.IsEnabled = true;
            myPLSSignalCorrection.IsEnabled = true;
            Spectra2PretLbL.IsChecked = false;
            myPLS2ScatterCorrection.IsEnabled = true;
            myPLS2DerivativeKind.IsEnabled = true;
            myPLS2Derivative.IsEnabled = true;
            myPLS2Gap.IsEnabled = true;
            myPLS2Smooth.IsEnabled = true;
            myPLS2Smooth2.IsEnabled = true;
            myPLS2SignalCorrection.IsEnabled = true;
            myPLSSkip.IsEnabled = true;
            myPLSswll.IsEnabled = true;
            myPLSswlu.IsEnabled = true;
            myPLSswell.IsEnabled = true;
            myPLSswelu.IsEnabled = true;
            myPLSswe2ll.IsEnabled = true;
            myPLSswe2lu.IsEnabled = true;
            cbPLSObjects.IsEnabled = true;
            myPLSSearch.IsEnabled = true;
            PLSConstLbL.Content = "Constituent options:";
            ConstLbL.Content = "Selected:";
            PLSConst2LbL.Visibility = Visibility.Hidden;
            cbPLSObjects2.Visibility = Visibility.Hidden;
            tbPLSObjects2.Visibility = Visibility.Hidden;
            // Everything is enabled first, and the Nw == 0 block below then turns off what does
            // not apply. That way the state left by an earlier call does not leak into this one.
            myModelingStartBtn.IsEnabled = true;

            // some special situations for which the input has to be overhauled:
            if (aktiveserie.Nw == 0)
            {
                // for PLS modelling with the special mode: the y variable is the only parameter to model and is 2nd in line but polynomial terms must not be added.
                project.Mode = "ZeroMode";
                // This assignment is made on the project object, so "ZeroMode" is still set after
                // this call returns. No repeatability file, repeatability factor or spectra tab is
                // offered here, and a second variable list is shown next to the first.
                PLSRFileList.IsEnabled = false;
                PLSRFileList.SelectedIndex = -1;
                myPLSRFactor.IsEnabled = false;
                myTabPLSSpectra.IsEnabled = false;
                PLSConstLbL.Content = "Variable options:";
                ConstLbL.Content = "Dependend:";
                PLSConst2LbL.Visibility = Visibility.Visible;
                cbPLSObjects2.Visibility = Visibility.Visible;
                tbPLSObjects2.Visibility = Visibility.Visible;

                // assign reasonable values
                spc.sw = 1; spc.wi = 1; spc.ew = spc.nc - 1;
                // These twenty grid rows, nmr16 to nmr35, are collapsed by giving them zero
                // height.
                nmr16.Height = new GridLength(0); nmr17.Height = new GridLength(0); nmr18.Height = new GridLength(0);
                nmr19.Height = new GridLength(0); nmr20.Height = new GridLength(0); nmr21.Height = new GridLength(0);
                nmr22.Height = new GridLength(0); nmr23.Height = new GridLength(0); nmr24.Height = new GridLength(0);
                nmr25.Height = new GridLength(0); nmr26.Height = new GridLength(0); nmr27.Height = new GridLength(0);
                nmr28.Height = new GridLength(0); nmr29.Height = new GridLength(0); nmr30.Height = new GridLength(0);
                nmr31.Height = new GridLength(0); nmr32.Height = new GridLength(0); nmr33.Height = new GridLength(0);
                nmr34.Height = new GridLength(0); nmr35.Height = new GridLength(0);
            }

            // make all constituents available for modelling -> including fixed values, for curiosity!!!
            cbItems.Clear();
            // The two helper entries come first, unchecked, so constituent i sits at list index i
            // + 2.
            cbItems.Add(new SelectableObject<String>("all", false));
            cbItems.Add(new SelectableObject<String>("none", false));
            StringBuilder strb = new StringBuilder();
            int act = 0;
            for (int i = 0; i < spc.nc; i++)
            {
                // Active, non-categorical constituents are pre-checked and collected for the
                // summary text. For example, with A and B active, strb holds "A, B, "; Trim gives
                // "A, B," and TrimEnd(',') gives "A, B".
                if (aktiveserie.constituents.ElementAt(i).Active && !aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems.Add(new SelectableObject<String>(spc.const_name[i], true));
                    strb.AppendFormat("{0}, ", spc.const_name[i]);
                    act++;
                }
                else cbItems.Add(new SelectableObject<String>(spc.const_name[i], false));
            }

            cbPLSObjects.ItemsSource = cbItems;
            // Index 1 is the "none" helper entry.
            cbPLSObjects.SelectedIndex = 1;

            // The count is compared with constituents.Count rather than with the number of
            // non-categorical ones. Because categorical constituents are never counted, any
            // categorical constituent keeps the text from reading "all".
            if (aktiveserie.constituents.Count == act) tbPLSObjects.Text = "all";
            else if (act == 0) tbPLSObjects.Text = "none";
            else tbPLSObjects.Text = strb.ToString().Trim().TrimEnd(',');

            cbItems1.Clear();
            cbItems1.Add(new SelectableObject<String>("all", false));
            cbItems1.Add(new SelectableObject<String>("none", false));
            StringBuilder strb1 = new StringBuilder();
            int act1 = 0;
            for (int i = 0; i < spc.nc; i++)
            {
                // This is the complement of the first list: inactive, non-categorical constituents
                // are pre-checked here. Its controls are made visible only in the Nw == 0 case
                // above.
                if (!aktiveserie.constituents.ElementAt(i).Active && !aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems1.Add(new SelectableObject<String>(spc.const_name[i], true));
                    strb1.AppendFormat("{0}, ", spc.const_name[i]);
                    act1++;
                }
                else cbItems1.Add(new SelectableObject<String>(spc.const_name[i], false));
            }

            cbPLSObjects2.ItemsSource = cbItems1;
            cbPLSObjects2.SelectedIndex = 1;

            if (aktiveserie.constituents.Count == act1) tbPLSObjects2.Text = "all";
            else if (act1 == 0) tbPLSObjects2.Text = "none";
            else tbPLSObjects2.Text = strb1.ToString().Trim().TrimEnd(',');

            // The cross-validation category list holds "none" followed by every categorical
            // constituent. The first categorical one is preselected when there is at least one.
            myPLSCVcat.Items.Clear(); myPLSCVcat.Items.Add("none");
            for (int i = 0; i < aktiveserie.constituents.Count; i++)
            {
                if (aktiveserie.constituents[i].Categorical) myPLSCVcat.Items.Add(aktiveserie.constituents[i].Name);
            }
            if (myPLSCVcat.Items.Count > 1) myPLSCVcat.SelectedIndex = 1;
            else myPLSCVcat.SelectedIndex = 0;

            myNewPLSModelInputGrid.Visibility = Visibility.Visible;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewOptionsBtn.Visibility = Visibility.Visible;

            // The missing value starts at 0, and the mode presets below may overwrite it.
            myPLSMissingValue.Text = 0.ToString();
            
            (myPLSScatterCorrection.Items[5] as ComboBoxItem).IsEnabled = true;
            (myPLSScatterCorrection.Items[6] as ComboBoxItem).IsEnabled = true;
            (myPLSScatterCorrection.Items[7] as ComboBoxItem).IsEnabled = true;
            (myPLSScatterCorrection.Items[8] as ComboBoxItem).IsEnabled = true;
            // The scatter correction items 5 to 8, signal correction, derivative kind and the
            // second-pass box are re-enabled on every call. The ISIOnlyMode branch disables them,
            // and controls keep that state between calls.
            myPLSSignalCorrection.IsEnabled = true;
            myPLSDerivativeKind.IsEnabled = true;
            Spectra2PretLbL.IsEnabled = true;

            // default settings:
            if (project.Mode == "myMode")
            {
                // In myMode every value comes from defaults[0]. Der holds five values that feed
                // derivative kind, derivative, gap, smooth and smooth2, in that order. When Der2
                // is null, the second-pass controls other than the checkbox and scatter correction
                // keep their previous values.
                myPLStype.SelectedIndex = defaults[0].PLSmethod;
                myPLSScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection;
                myPLSDerivativeKind.SelectedIndex = defaults.ElementAt(0).Der[0];
                Spectra2PretLbL.IsChecked = defaults.ElementAt(0).apply2ndpass;
                myPLS2ScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection2;
                if (defaults.ElementAt(0).Der2 != null) myPLS2DerivativeKind.SelectedIndex = defaults.ElementAt(0).Der2[0];
                // OnDerKindChanged runs after the kind is chosen and before the derivative, gap
                // and smooth values are written. Whatever it does to those controls happens first,
                // and the preset values are applied on top.
                OnDerKindChanged(myPLSDerivativeKind, null);
                myPLSDerivative.Value = defaults.ElementAt(0).Der[1];
                myPLSGap.Value = defaults.ElementAt(0).Der[2];
                myPLSSmooth.Value = defaults.ElementAt(0).Der[3];
                myPLSSmooth2.Value = defaults.ElementAt(0).Der[4];
                if (defaults.ElementAt(0).Der2 != null) myPLS2Derivative.Value = defaults.ElementAt(0).Der2[1];
                if (defaults.ElementAt(0).Der2 != null) myPLS2Gap.Value = defaults.ElementAt(0).Der2[2];
                if (defaults.ElementAt(0).Der2 != null) myPLS2Smooth.Value = defaults.ElementAt(0).Der2[3];
                if (defaults.ElementAt(0).Der2 != null) myPLS2Smooth2.Value = defaults.ElementAt(0).Der2[4];
                myPLSSkip.Value = defaults.ElementAt(0).Rf;
                myPLSOutl.Value = defaults.ElementAt(0).OutlierPasses;
                myPLSFactors.Value = defaults.ElementAt(0).MaxFactors;
                myPLSCVtype.SelectedIndex = defaults.ElementAt(0).CVType;
                myPLSCVfactors.SelectedIndex = defaults.ElementAt(0).CVFactors;
                myPLSMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString();
                myPLSCVg.Value = defaults[0].CVGroups;
            }
            else if ((project.Mode == "ISIMode")  || (project.Mode == "ISIOnlyMode"))
            {
                // Both ISI modes share these presets. ISIOnlyMode then locks several controls
                // further down.
                myPLStype.SelectedIndex = 2;    // robust and fast (in C#)
                myPLSScatterCorrection.SelectedIndex = 1;   // SNV
                myPLSDerivativeKind.SelectedIndex = 1;  // 1."
                myPLS2ScatterCorrection.SelectedIndex = 0;   // none
                myPLS2DerivativeKind.SelectedIndex = 0;  // none
                Spectra2PretLbL.IsChecked = false;     // not 2nd pass pretreatment of spectra
                OnDerKindChanged(myPLSDerivativeKind, null);
                myPLSDerivative.Value = 1;
                myPLSGap.Value = 4;
                myPLSSmooth.Value = 4;
                myPLSSmooth2.Value = 1;
                myPLS2Derivative.Value = 0;
                myPLS2Gap.Value = 0;
                myPLS2Smooth.Value = 1;
                myPLS2Smooth2.Value = 1;
                myPLSSkip.Value = 3;
                myPLSOutl.Value = 2;
                myPLSFactors.Value = 16;   //  up to 16 factors
                myPLSCVtype.SelectedIndex = 3;   // random, venetian blind
                myPLSCVfactors.SelectedIndex = 1;    // cross-terms up to second order
                myPLSMissingValue.Text = 0.ToString();    // missing value is 0
                myPLSCVg.Value = 0;
                if (project.Mode == "ISIOnlyMode")
                {
                    // ISIOnlyMode also unchecks and disables the second pass and turns off scatter
                    // correction items 5 to 8. These stay off until the next call re-enables them
                    // near the top.
                    myPLSSignalCorrection.IsEnabled = false;
                    myPLSDerivativeKind.IsEnabled = false;
                    Spectra2PretLbL.IsChecked = false;     // not 2nd pass pretreatment of spectra
                    Spectra2PretLbL.IsEnabled = false;
                    (myPLSScatterCorrection.Items[5] as ComboBoxItem).IsEnabled = false;
                    (myPLSScatterCorrection.Items[6] as ComboBoxItem).IsEnabled = false;
                    (myPLSScatterCorrection.Items[7] as ComboBoxItem).IsEnabled = false;
                    (myPLSScatterCorrection.Items[8] as ComboBoxItem).IsEnabled = false;
                }
            }
            else if (project.Mode == "UCalMode")
            {
                // These match the ISI presets except for PLS type 0 and a gap and smooth of 8
                // instead of 4.
                myPLStype.SelectedIndex = 0;
                myPLSScatterCorrection.SelectedIndex = 1;   // SNV
                myPLSDerivativeKind.SelectedIndex = 1;  // 1."
                myPLS2ScatterCorrection.SelectedIndex = 0;   // none
                myPLS2DerivativeKind.SelectedIndex = 0;  // none
                Spectra2PretLbL.IsChecked = false;     // not 2nd pass pretreatment of spectra
                OnDerKindChanged(myPLSDerivativeKind, null);
                myPLSDerivative.Value = 1;
                myPLSGap.Value = 8;
                myPLSSmooth.Value = 8;
                myPLSSmooth2.Value = 1;
                myPLS2Derivative.Value = 0;
                myPLS2Gap.Value = 0;
                myPLS2Smooth.Value = 1;
                myPLS2Smooth2.Value = 1;
                myPLSSkip.Value = 3;
                myPLSOutl.Value = 2;
                myPLSFactors.Value = 16;   //  up to 16 factors
                myPLSCVtype.SelectedIndex = 3;   // random, venetian blind
                myPLSCVfactors.SelectedIndex = 1;    // cross-terms up to second order
                myPLSMissingValue.Text = 0.ToString();    // missing value is 0
                myPLSCVg.Value = 0;
            }
            else if (project.Mode == "DefaultMode")
            {
                // Unlike the ISI and UCal presets, this one uses skip 7, up to 24 factors and
                // cross-validation type 1.
                myPLStype.SelectedIndex = 2;    // robust and fast (in C#)
                myPLSScatterCorrection.SelectedIndex = 4;   // Savitzky-Golay
                myPLSDerivativeKind.SelectedIndex = 3;  // 2."
                myPLS2ScatterCorrection.SelectedIndex = 0;   // none
                myPLS2DerivativeKind.SelectedIndex = 0;  // none
                Spectra2PretLbL.IsChecked = false;     // not 2nd pass pretreatment of spectra
                OnDerKindChanged(myPLSDerivativeKind, null);
                myPLSDerivative.Value = 2;
                myPLSGap.Value = 7;
                myPLSSmooth.Value = 7;
                myPLSSmooth2.Value = 3;
                myPLS2Derivative.Value = 0;
                myPLS2Gap.Value = 0;
                myPLS2Smooth.Value = 1;
                myPLS2Smooth2.Value = 1;
                myPLSSkip.Value = 7;
                myPLSOutl.Value = 2;
                myPLSFactors.Value = 24;   //  up to 24 factors
                myPLSCVtype.SelectedIndex = 1;   // ord. cross, splits data into 10 subsets
                myPLSCVfactors.SelectedIndex = 2;    // cross-terms up to third order
                myPLSMissingValue.Text = 0.ToString();    // missing value is 0
                myPLSCVg.Value = 0;
            }
            else if (project.Mode == "ZeroMode")
            {
                // The first-pass derivative, gap and smooth values are not assigned in this
                // branch, so they keep their earlier values. If project.Mode matches none of the
                // branches, every preset control keeps its previous value.
                myPLStype.SelectedIndex = 0;
                myPLSScatterCorrection.SelectedIndex = 0;   // None
                myPLSDerivativeKind.SelectedIndex = 0;  // None
                Spectra2PretLbL.IsChecked = false;     // not 2nd pass pretreatment of spectra
                OnDerKindChanged(myPLSDerivativeKind, null);
                myPLS2ScatterCorrection.SelectedIndex = 0;   // none
                myPLS2DerivativeKind.SelectedIndex = 0;  // none
                myPLS2Derivative.Value = 0;
                myPLS2Gap.Value = 0;
                myPLS2Smooth.Value = 1;
                myPLS2Smooth2.Value = 1;
                myPLSSkip.Value = 0;
                myPLSOutl.Value = 0;
                myPLSFactors.Value = 24;   //  up to 24 factors
                myPLSCVtype.SelectedIndex = 0;   // none
                myPLSCVfactors.SelectedIndex = 0;    // cross-terms up to first order
                myPLSMissingValue.Text = 0.ToString();    // missing value is 0
                myPLSCVg.Value = 0;
            }

            // user definitions:
            if (!EXPERT)
            {
                // Integer division keeps the cap near one factor per ten samples plus five. For
                // example, Ns = 120 gives Min(12 + 5, 50) = 17, and the value on the next line
                // becomes Min(12, 16) = 12. With Ns = 45 the cap is 9 and the value 4. With fewer
                // than ten samples the value drops to 0.
                myPLSFactors.Maximum = Math.Min((int)aktiveserie.Ns / 10 + 5, (int)myPLSFactors.Maximum);
            }
            else myPLSFactors.Maximum = 50;
            myPLSFactors.Value = Math.Min((int)(aktiveserie.Ns / 10), (int)myPLSFactors.Value);
            if (aktiveserie.Nw == 0)
            {
                if (!EXPERT)
                {
                    // Without spectra the factor count is also capped at spc.nc - 1. For example,
                    // nc = 8 and Ns = 200 (non-expert) give a maximum of Min(25, Min(7, 50)) = 7
                    // and a value of Min(20, Min(7, 7)) = 7. In expert mode the maximum is just nc
                    // - 1.
                    myPLSFactors.Maximum = Math.Min((int)aktiveserie.Ns / 10 + 5, Math.Min(spc.nc - 1, (int)myPLSFactors.Maximum));
                }
                else myPLSFactors.Maximum = spc.nc - 1;
                myPLSFactors.Value = Math.Min((int)(aktiveserie.Ns / 10), Math.Min(spc.nc - 1, (int)myPLSFactors.Maximum));
            }

            // PCA score serie preprocessing:
            if (aktiveserie.Description.StartsWith("PCA scores from "))
            {
                // The PCA model UID is taken as the text after the last space of the description.
                // The prefix itself contains spaces, so LastIndexOf always finds one. If several
                // models share the UID, the loop keeps the last match.
                aktivepcamodel = null;
                for (int j = 0; j < pcamodels.Count; j++)
                {
                    if (pcamodels.ElementAt(j).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1))
                    {
                        aktivepcamodel = pcamodels.ElementAt(j);
                    }
                }
                // aktivepcamodel is reset before the search, so it is null here when no UID
                // matches.
                if (aktivepcamodel == null)
                {
                    // Returning here skips everything below, so the file lists, slider ranges,
                    // Square option and outlier settings are not refreshed for this series.
                    OnError("PCA model for " + aktiveserie?.ToString() + " missing.");
                    return;
                }

                // The local pretreatment and factor controls are filled from the PCA model and
                // then disabled, so they cannot be changed here. The maximum factor count is the
                // length of the model's factors list, and the first factor comes from its Factor
                // field.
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
                mylMissingValue.Text = 0.ToString();

                mylScatterCorrection.IsEnabled = false;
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

            // input fields:
            List<string> inp = new List<string>();
            // "none" stays at index 0. A series is listed when it has constituent values (Nc > 0)
            // and the same Nw as the active series, and the active series itself qualifies on the
            // same terms.
            inp.Add("none");
            for (int i = 0; i < series.Count; i++)
            {
                if (mySCDefault.IsChecked.GetValueOrDefault() && (series.ElementAt(i).Mn == "" || series.ElementAt(i).Mn == aktiveserie.Mn || aktiveserie.Mn == "") && series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveserie.Nw) inp.Add(series.ElementAt(i).Name);
                else if (series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveserie.Nw) inp.Add(series.ElementAt(i).Name);
            }
            // TestfileNo is cleared unless a real entry, index 1 or higher, is still selected
            // after the list is replaced.
            PLSTFileList.ItemsSource = inp; if (PLSTFileList.SelectedIndex < 1) TestfileNo.Text = "";
            PLSTFileList.IsEnabled = true;
            List<string> rep = new List<string>();
            rep.Add("none");
            for (int i = 0; i < series.Count; i++)
            {
                // The repeatability list needs only a matching Nw. Unlike the test list, a series
                // without constituent values is accepted.
                if (series.ElementAt(i).Nw == spc.nw) rep.Add(series.ElementAt(i).Name);
            }
            PLSRFileList.ItemsSource = rep;
            // The repeatability factor starts at 1.00 on every call.
            myPLSRFactor.SelectedValue = 1.00;
            if (PLSRFileList.SelectedIndex < 1) RfileNo.Text = "";

            // EMSC variation input fields:
            List<string> EMSCser = new List<string>();
            for (int i = 0; i < series.Count; i++)
            {
                // Only single-sample series with a matching Nw are offered for EMSC. Both passes
                // share the same list object and start hidden.
                if (series.ElementAt(i).Ns == 1 && series.ElementAt(i).Nw == spc.nw) EMSCser.Add(series.ElementAt(i).Name);
            }
            PLSEMSCFileList.ItemsSource = EMSCser;
            PLSEMSCFileList.IsEnabled = true;
            PLSEMSCFileList.Visibility = Visibility.Hidden;
            PLS2EMSCFileList.ItemsSource = EMSCser;
            PLS2EMSCFileList.IsEnabled = true;
            PLS2EMSCFileList.Visibility = Visibility.Hidden;

            // EPO variation input fields:
            List<string> EPOser = new List<string>();
            // The EPO lists are built from project.scmodels, not from series, again filtered by
            // matching Nw. Both passes share one list and start hidden along with their factor
            // controls.
            for (int i = 0; i < project.scmodels.Count; i++)
            {
                if (aktiveserie.Nw == project.scmodels[i].Nw) EPOser.Add(project.scmodels[i].Name);
            }
            PLSEPOFileList.ItemsSource = EPOser;
            PLSEPOFileList.IsEnabled = true;
            PLSEPOFileList.Visibility = Visibility.Hidden;
            myPLSEPOfactor.Visibility = Visibility.Hidden;
            PLS2EPOFileList.ItemsSource = EPOser;
            PLS2EPOFileList.IsEnabled = true;
            PLS2EPOFileList.Visibility = Visibility.Hidden;
            myPLS2EPOfactor.Visibility = Visibility.Hidden;

            // scale changed?
            if (myPLSSlider.Minimum != spc.sw || myPLSSlider.Maximum != spc.ew)
            {
                // The ranges are rebuilt only when the start or end differs from spc.sw or spc.ew.
                // A change in spc.wi alone does not trigger a rebuild, and when the scale is
                // unchanged the user's earlier slider selections are kept. The main slider then
                // spans the whole range, slider1 collapses onto sw and slider2 collapses onto ew.
                myPLSSlider.TickFrequency = spc.wi; myPLSSlider1.TickFrequency = spc.wi; myPLSSlider2.TickFrequency = spc.wi;
                myPLSswll.Interval = spc.wi; myPLSswlu.Interval = spc.wi;
                myPLSswll.Minimum = spc.sw; myPLSswll.Maximum = spc.ew;
                myPLSswlu.Minimum = spc.sw; myPLSswlu.Maximum = spc.ew;
                myPLSSlider.Minimum = spc.sw; myPLSSlider.Maximum = spc.ew;
                myPLSSlider.LowerValue = spc.sw; myPLSSlider.UpperValue = spc.ew;
                myPLSswell.Interval = spc.wi; myPLSswelu.Interval = spc.wi;
                myPLSswell.Minimum = spc.sw; myPLSswell.Maximum = spc.ew;
                myPLSswelu.Minimum = spc.sw; myPLSswelu.Maximum = spc.ew;
                myPLSSlider1.Minimum = spc.sw; myPLSSlider1.Maximum = spc.ew;
                myPLSSlider1.LowerValue = spc.sw; myPLSSlider1.UpperValue = spc.sw;
                myPLSswe2ll.Interval = spc.wi; myPLSswe2lu.Interval = spc.wi;
                myPLSswe2ll.Minimum = spc.sw; myPLSswe2ll.Maximum = spc.ew;
                myPLSswe2lu.Minimum = spc.sw; myPLSswe2lu.Maximum = spc.ew;
                myPLSSlider2.Minimum = spc.sw; myPLSSlider2.Maximum = spc.ew;
                myPLSSlider2.LowerValue = spc.ew; myPLSSlider2.UpperValue = spc.ew;
            }

            // Square available ?
            myPLSSquare.Value = 1; myPLSSquare.IsEnabled = true;
            // Square is reset to 1 and enabled, then disabled as soon as any spectral value is
            // negative. A series with no samples leaves it enabled.
            for (int i = 0; i < spc.ns; i++)
            {
                for (int j = 0; j < spc.nw; j++)
                {
                    if (spc.l_spect[i, j] < 0) myPLSSquare.IsEnabled = false;
                }
            }

            // model performance criteria:
            myPLSTOutl.Value = TlimitC; myPLSHOutl.Value = GHlimitC;
            // All four outlier boxes start checked, and each is then cleared when its bit in
            // ApplyOutlier is not set.
            myPLSCDOutl.SelectedIndex = defaults[0].CDlimitInd;
            TOutlCh.IsChecked = true; HOutlCh.IsChecked = true; T2OutlCh.IsChecked = true; CDOutlCh.IsChecked = true;
            // Bit value 2 of DisplayOutlier decides whether a warning is shown. Because of
            // else-if, at most one warning appears: the stronger one above 5 000 samples, the
            // milder one above 1 000.
            if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 5000)
            {
                OnInformation("It is strongly adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 5 000 samples.");
            }
            else if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 1000)
            {
                OnInformation("It is adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 1 000 samples.");
            }
            // Each test reads one bit: % 2 < 1 checks bit value 1, % 8 < 4 checks 4, % 64 < 32
            // checks 32 and % 128 < 64 checks 64. For example, ApplyOutlier = 37 (32 + 4 + 1)
            // keeps the H, T2 and CD boxes checked but clears T, because 37 < 64.
            if (defaults.ElementAt(0).ApplyOutlier % 2 < 1) HOutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 8 < 4) T2OutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 64 < 32) CDOutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 128 < 64) TOutlCh.IsChecked = false;

            // PLS modeling options
            if (PLSVerbosity.Items.Count == 4)
            {
                // The list is first brought back to three entries, moving the selection to 0 if
                // the extra entry was selected. The check below can then add it again without
                // duplicating it.
                if (PLSVerbosity.SelectedIndex == 3) PLSVerbosity.SelectedIndex = 0;
                PLSVerbosity.Items.RemoveAt(3);
            }
            if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 1000 && PLSVerbosity.Items.Count == 3)
            {
                // The extra entry is added when the DisplayOutlier bit is set and there are more
                // than 1 000 samples, but it is preselected only above 2 000. For example, Ns = 1
                // 500 adds it without selecting it, and Ns = 2 500 selects it.
                PLSVerbosity.Items.Add("disable neighborhood H outliers");
                if (aktiveserie.Ns > 2000) PLSVerbosity.SelectedIndex = 3;
            }
            if (program_stage.Text.Contains("Free"))
            {
                // These limits come after all presets, so they override whatever a mode or the
                // defaults set, including the factor count capped above.
                OnInformation("In the free version the settings for PLS model development are limited.\r\n- no repeatability file\r\n- no outlier passes\r\n- max 6 PLS factors\r\n- ordinary PLS models only");
                PLSRFileList.IsEnabled = false;
                myPLSOutl.Value = 0;
                myPLSOutl.IsEnabled = false;
                myPLSFactors.Value = 6;
                myPLSFactors.IsEnabled = false;
                myPLSLog.IsChecked = false;
                myPLSLog.IsEnabled = false;
                myPLStype.SelectedIndex = 0;
                myPLStype.IsEnabled = false;
            }

            // start right away ?
            if (fast)
            {
                // This runs only after every control has its value, so the quick start uses the
                // settings chosen above.
                OnNewPLSModelStart(true, 0);
            }
        }
    }
}
