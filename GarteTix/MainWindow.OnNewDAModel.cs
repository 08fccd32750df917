/*
 * Prepares the model-building form for the active series and can start a build straight away. It
 * converts aktiveserie into spc, which every later slider, list and check reads, so that
 * conversion comes first. Next it fills the two constituent pickers and applies preprocessing
 * defaults chosen by project.Mode. If the series holds PCA scores, it copies and locks that PCA
 * model's settings. It then rebuilds the lists of compatible series, sets the wavelength sliders,
 * sets the outlier checks from bit flags and applies free-version limits. Controls are enabled in
 * bulk first and disabled selectively later, so the order of these steps matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Series;
using Accord.Statistics;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Fills and configures the form from aktiveserie and the project defaults; when fast is
        /// true it then calls OnNewDAModelStart(true, 0). If the series names a PCA model that
        /// cannot be found, it reports an error and returns before the series lists, sliders and
        /// outlier checks are set, and nothing is started.
        /// </summary>
        void OnNewDAModel(bool fast)
        {
            ClearScreen();

            // nmdl is created once and kept across calls; only its zeroing flag is refreshed here,
            // from the checkbox.
            if (nmdl == null) nmdl = new PredictionNew();
            nmdl.zeroing = (bool)myZeroing.IsChecked;

            // Everything below that reads spc (nc, nw, ns, sw, ew, wi, l_spect) depends on this
            // conversion of the current aktiveserie.
            spc = Serie2spc(aktiveserie);

            DACFile.Text = aktiveserie.Name;
            DACalfileNo.Text = aktiveserie.Ns.ToString() ?? "";

            // The name field is overwritten with Mn only when mySCDefault is checked; otherwise it
            // keeps whatever text it already had.
            if ((bool)mySCDefault.IsChecked) DACalfileSN.Text = aktiveserie.Mn;
            // Every preprocessing and range control is switched on here, because the ZeroMode,
            // ISIOnlyMode, PCA-scores and free-version blocks below only switch subsets off and
            // never switch anything back on.
            DARFileList.IsEnabled = true;
            myTabDASpectra.IsEnabled = true;
            myDAScatterCorrection.IsEnabled = true;
            myDADerivativeKind.IsEnabled = true;
            myDADerivative.IsEnabled = true;
            myDAGap.IsEnabled = true;
            myDASmooth.IsEnabled = true;
            myDASmooth2.IsEnabled = true;
            myDASignalCorrection.IsEnabled = true;
            // The second preprocessing pass starts unchecked; only the myMode branch can check it
            // again, from defaults.
            DASpectra2PretLbL.IsChecked = false;
            myDA2ScatterCorrection.IsEnabled = true;
            myDA2DerivativeKind.IsEnabled = true;
            myDA2Derivative.IsEnabled = true;
            myDA2Gap.IsEnabled = true;
            myDA2Smooth.IsEnabled = true;
            myDA2Smooth2.IsEnabled = true;
            myDA2SignalCorrection.IsEnabled = true;
            myDASkip.IsEnabled = true;
            myDAswll.IsEnabled = true;
            myDAswlu.IsEnabled = true;
            myDAswell.IsEnabled = true;
            myDAswelu.IsEnabled = true;
            myDAswe2ll.IsEnabled = true;
            myDAswe2lu.IsEnabled = true;
            cbDAObjects.IsEnabled = true;
            myDASearch.IsEnabled = true;

            // Labels and the second picker are reset to their constituent form on every call,
            // since the Nw == 0 block changes them and nothing else restores them.
            DAConstLbL.Content = "Constituent options:";
            ConstLbL.Content = "Selected:";
            DAConst2LbL.Visibility = Visibility.Hidden;
            tbDAObjects2.Visibility = Visibility.Hidden;
            cbDAObjects2.Visibility = Visibility.Hidden;

            myModelingStartBtn.IsEnabled = true;


            // A series with Nw == 0 forces project.Mode to "ZeroMode" on the shared project
            // object, so the mode branch further down always takes the ZeroMode path for it.
            if (aktiveserie.Nw == 0)
            {
                project.Mode = "ZeroMode";
                DARFileList.IsEnabled = false;
                DARFileList.SelectedIndex = -1;
                myDARFactor.IsEnabled = false;
                myTabDASpectra.IsEnabled = false;

                DAConstLbL.Content = "Variable options:";
                ConstLbL.Content = "Dependend:";
                DAConst2LbL.Visibility = Visibility.Visible;
                tbDAObjects2.Visibility = Visibility.Visible;
                cbDAObjects2.Visibility = Visibility.Visible;

                // The range is rewritten in constituent steps: with nc = 5 the sliders later span
                // 1 to 4 with step 1.
                spc.sw = 1;
                spc.wi = 1;
                spc.ew = spc.nc-1;

                // Rows dmr16 to dmr35 are collapsed to zero height here and are not given a height
                // again anywhere in this method.
                dmr16.Height = new GridLength(0);
                dmr17.Height = new GridLength(0);
                dmr18.Height = new GridLength(0);
                dmr19.Height = new GridLength(0);
                dmr20.Height = new GridLength(0);
                dmr21.Height = new GridLength(0);
                dmr22.Height = new GridLength(0);
                dmr23.Height = new GridLength(0);
                dmr24.Height = new GridLength(0);
                dmr25.Height = new GridLength(0);
                dmr26.Height = new GridLength(0);
                dmr27.Height = new GridLength(0);
                dmr28.Height = new GridLength(0);
                dmr29.Height = new GridLength(0);
                dmr30.Height = new GridLength(0);
                dmr31.Height = new GridLength(0);
                dmr32.Height = new GridLength(0);
                dmr33.Height = new GridLength(0);
                dmr34.Height = new GridLength(0);
                dmr35.Height = new GridLength(0);
            }

            // The first two entries are the fixed "all" and "none", so constituent i lands at
            // index i + 2; a constituent is pre-checked only if it is both Active and Categorical,
            // and ia counts those.
            cbItems.Clear();
            cbItems.Add(new SelectableObject<string>("all", false));
            cbItems.Add(new SelectableObject<string>("none", false));
            StringBuilder all = new StringBuilder();
            int ia = 0;
            // The loop runs to spc.nc but reads aktiveserie.constituents by position, so it needs
            // at least nc constituents in the same order as const_name.
            for (int i = 0; i < spc.nc; i++)
            {
                if (aktiveserie.constituents.ElementAt(i).Active && aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems.Add(new SelectableObject<string>(spc.const_name[i], true)); all.AppendFormat("{0}, ", spc.const_name[i]); ia += 1;
                }
                else
                {
                    cbItems.Add(new SelectableObject<string>(spc.const_name[i], false));
                }
            }
            cbDAObjects.ItemsSource = cbItems;
            // Index 1 selects the "none" entry.
            cbDAObjects.SelectedIndex = 1;
            // The summary is "all" when every constituent was counted and "none" when ia is 0.
            // Otherwise the names are joined: A and B give "A, B, ", which Trim turns into "A, B,"
            // and TrimEnd turns into "A, B".
            if (aktiveserie.constituents.Count == ia) tbDAObjects.Text = "all";
            else if (ia == 0) tbDAObjects.Text = "none";
            else tbDAObjects.Text = all.ToString().Trim().TrimEnd(',');


            // The second picker uses the opposite rule: it pre-checks constituents that are
            // neither Active nor Categorical, and it is visible only after the Nw == 0 block has
            // shown it.
            cbItems1.Clear();
            cbItems1.Add(new SelectableObject<string>("all", false));
            cbItems1.Add(new SelectableObject<string>("none", false));
            StringBuilder all1 = new StringBuilder();
            int ia1 = 0;
            for (int i = 0; i < spc.nc; i++)
            {
                if (!aktiveserie.constituents.ElementAt(i).Active && !aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems1.Add(new SelectableObject<string>(spc.const_name[i], true)); all1.AppendFormat("{0}, ", spc.const_name[i]); ia1 += 1;
                }
                else
                {
                    cbItems1.Add(new SelectableObject<string>(spc.const_name[i], false));
                }
            }
            cbDAObjects2.ItemsSource = cbItems1;
            cbDAObjects2.SelectedIndex = 1;
            if (aktiveserie.constituents.Count == ia1) tbDAObjects2.Text = "all";
            else if (ia1 == 0) tbDAObjects2.Text = "none";
            else tbDAObjects2.Text = all1.ToString().Trim().TrimEnd(',');


            myNewDAModelInputGrid.Visibility = Visibility.Visible;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewOptionsBtn.Visibility = Visibility.Visible;

            ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(5)).IsEnabled = true;
            ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(6)).IsEnabled = true;
            ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(7)).IsEnabled = true;
            ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(8)).IsEnabled = true;
            // Scatter-correction items 5 to 8, re-enabled just above, and these two controls are
            // switched back on at every call, because the ISIOnlyMode branch switches them off and
            // nothing else restores them.
            myDASignalCorrection.IsEnabled = true;

            myDADerivativeKind.IsEnabled = true;

            DASpectra2PretLbL.IsEnabled = true;

            // Only these five mode strings set preprocessing values; any other project.Mode leaves
            // the controls as they were from the previous use of the form.
            if (project.Mode == "myMode")
            {           
                myDAScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection;
                // Der holds the kind at index 0 and the four numeric settings at indices 1 to 4;
                // when Der2 is null, the second-pass kind and values are left unchanged.
                myDADerivativeKind.SelectedIndex = defaults.ElementAt(0).Der[0];
                DASpectra2PretLbL.IsChecked = defaults.ElementAt(0).apply2ndpass;
                myDA2ScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection2;
                if (defaults.ElementAt(0).Der2 != null) myDA2DerivativeKind.SelectedIndex = defaults.ElementAt(0).Der2[0];

                // In every branch OnDerKindChanged runs after the kind index is set and before the
                // numeric values are written, with a null event argument.
                OnDerKindChanged(myDADerivativeKind, null);

                myDADerivative.Value = defaults.ElementAt(0).Der[1];
                myDAGap.Value = defaults.ElementAt(0).Der[2];
                myDASmooth.Value = defaults.ElementAt(0).Der[3];
                myDASmooth2.Value = defaults.ElementAt(0).Der[4];
                if (defaults.ElementAt(0).Der2 != null) myDA2Derivative.Value = defaults.ElementAt(0).Der2[1];
                if (defaults.ElementAt(0).Der2 != null) myDA2Gap.Value = defaults.ElementAt(0).Der2[2];
                if (defaults.ElementAt(0).Der2 != null) myDA2Smooth.Value = defaults.ElementAt(0).Der2[3];
                if (defaults.ElementAt(0).Der2 != null) myDA2Smooth2.Value = defaults.ElementAt(0).Der2[4];

                myDASkip.Value = defaults.ElementAt(0).Rf;
                myDAOutl.Value = defaults.ElementAt(0).OutlierPasses;
                // The stored MissingValue is shown as text in the field.
                myDAMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString() ?? "";
            }
            else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
            {
                // ISIMode and ISIOnlyMode share these fixed values (derivative 1, gap 4, smooth
                // 4); UCalMode differs only in using gap 8 and smooth 8.
                myDAScatterCorrection.SelectedIndex = 1;
                myDADerivativeKind.SelectedIndex = 1;

                myDA2ScatterCorrection.SelectedIndex = 0;
                myDA2DerivativeKind.SelectedIndex = 0;

                DASpectra2PretLbL.IsChecked = false;

                OnDerKindChanged(myDADerivativeKind, null);

                myDADerivative.Value = 1;
                myDAGap.Value = 4;
                myDASmooth.Value = 4;
                myDASmooth2.Value = 1;

                myDA2Derivative.Value = 0;
                myDA2Gap.Value = 0;
                myDA2Smooth.Value = 1;
                myDA2Smooth2.Value = 1;

                myDASkip.Value = 3;
                myDAOutl.Value = 2;
                myDAMissingValue.Text = "0";

                // ISIOnlyMode also locks signal correction, the derivative kind and the second
                // pass, and disables scatter-correction items 5 to 8.
                if (project.Mode == "ISIOnlyMode")
                {
                    myDASignalCorrection.IsEnabled = false;
                    myDADerivativeKind.IsEnabled = false;

                    DASpectra2PretLbL.IsChecked = false;
                    DASpectra2PretLbL.IsEnabled = false;

                    ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(5)).IsEnabled = false;
                    ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(6)).IsEnabled = false;
                    ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(7)).IsEnabled = false;
                    ((ComboBoxItem)myDAScatterCorrection.Items.GetItemAt(8)).IsEnabled = false;
                }
            }
            else if (project.Mode == "UCalMode")
            {
                myDAScatterCorrection.SelectedIndex = 1;
                myDADerivativeKind.SelectedIndex = 1;

                myDA2ScatterCorrection.SelectedIndex = 0;
                myDA2DerivativeKind.SelectedIndex = 0;

                DASpectra2PretLbL.IsChecked = false;

                OnDerKindChanged(myDADerivativeKind, null);

                myDADerivative.Value = 1;
                myDAGap.Value = 8;
                myDASmooth.Value = 8;
                myDASmooth2.Value = 1;

                myDA2Derivative.Value = 0;
                myDA2Gap.Value = 0;
                myDA2Smooth.Value = 1;
                myDA2Smooth2.Value = 1;

                myDASkip.Value = 3;
                myDAOutl.Value = 2;
                myDAMissingValue.Text = "0";
            }
            else if (project.Mode == "DefaultMode")
            {
                // DefaultMode uses scatter correction 4, derivative kind 3, derivative 2, gap and
                // smooth 7, and a skip of 7.
                myDAScatterCorrection.SelectedIndex = 4;
                myDADerivativeKind.SelectedIndex = 3;

                myDA2ScatterCorrection.SelectedIndex = 0;
                myDA2DerivativeKind.SelectedIndex = 0;

                DASpectra2PretLbL.IsChecked = false;

                OnDerKindChanged(myDADerivativeKind, null);

                myDADerivative.Value = 2;
                myDAGap.Value = 7;
                myDASmooth.Value = 7;
                myDASmooth2.Value = 3;

                myDA2Derivative.Value = 0;
                myDA2Gap.Value = 0;
                myDA2Smooth.Value = 1;
                myDA2Smooth2.Value = 1;

                myDASkip.Value = 7;
                myDAOutl.Value = 2;
                myDAMissingValue.Text = "0";
            }
            else if (project.Mode == "ZeroMode")
            {
                // ZeroMode sets no first-pass derivative values; only the kinds and the
                // second-pass values are reset.
                myDAScatterCorrection.SelectedIndex = 0;
                myDADerivativeKind.SelectedIndex = 0;

                DASpectra2PretLbL.IsChecked = false;

                OnDerKindChanged(myDADerivativeKind, null);

                myDA2ScatterCorrection.SelectedIndex = 0;
                myDA2DerivativeKind.SelectedIndex = 0;
                myDA2Derivative.Value = 0;
                myDA2Gap.Value = 0;
                myDA2Smooth.Value = 1;
                myDA2Smooth2.Value = 1;

                myDASkip.Value = 0;
                myDAOutl.Value = 0;
                myDAMissingValue.Text = "0";
            }            
         
            // Outlier passes end up at 0 whatever the mode branch chose; only this line and the
            // free-version block write the value after the branches.
            myDAOutl.Value = 0;

            // For a PCA-scores series, the UID is the text after the last space in Description, so
            // "PCA scores from X u42" gives "u42". The loop does not stop at a match, so the last
            // model with that UID wins.
            if (aktiveserie.Description.StartsWith("PCA scores from "))
            {
                aktivepcamodel = null;
                for (int i = 0; i < pcamodels.Count; i++)
                {
                    if (pcamodels.ElementAt(i).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1))
                    {
                        aktivepcamodel = pcamodels.ElementAt(i);
                    }
                }

                // aktivepcamodel is cleared before the search, so this error fires whenever no UID
                // matches.
                if (aktivepcamodel == null) { OnError("PCA model for " + aktiveserie?.ToString() + " missing."); return; }

                // The preprocessing is copied from the matched PCA model and the copied controls,
                // together with the six range fields, are disabled, so these settings cannot be
                // changed in this form.
                myDAScatterCorrection.SelectedIndex = aktivepcamodel.Scatter;
                myDADerivativeKind.SelectedIndex = aktivepcamodel.Der[0];
                OnDerKindChanged(myDADerivativeKind, null);
                myDADerivative.Value = aktivepcamodel.Der[1];
                myDAGap.Value = aktivepcamodel.Der[2];
                myDASmooth.Value = aktivepcamodel.Der[3];
                myDASmooth2.Value = aktivepcamodel.Der[4];
                myDASkip.Value = 0;

                myDAScatterCorrection.IsEnabled = false;
                myDADerivativeKind.IsEnabled = false;
                myDADerivative.IsEnabled = false;
                myDAGap.IsEnabled = false;
                myDASmooth.IsEnabled = false;
                myDASmooth2.IsEnabled = false;
                myDASkip.IsEnabled = false;

                myDAswll.IsEnabled = false;
                myDAswlu.IsEnabled = false;
                myDAswell.IsEnabled = false;
                myDAswelu.IsEnabled = false;
                myDAswe2ll.IsEnabled = false;
                myDAswe2lu.IsEnabled = false;
            }

            // The list starts with "none" at index 0. Both conditions below also require Nc > 0
            // and an equal Nw, and the second needs nothing more, so every such series is listed
            // whether or not mySCDefault is checked.
            List<string> serieList = new List<string>();
            serieList.Add("none");
            for (int i = 0; i < series.Count; i++)
            {
                if ((bool)mySCDefault.IsChecked &&
                (series.ElementAt(i).Mn == "" || series.ElementAt(i).Mn == aktiveserie.Mn || aktiveserie.Mn == "") &&
                series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveserie.Nw) serieList.Add(series.ElementAt(i).Name);
                else if (series.ElementAt(i).Nc > 0 && series.ElementAt(i).Nw == aktiveserie.Nw) serieList.Add(series.ElementAt(i).Name);
            }
            DATFileList.ItemsSource = serieList;
            // An index below 1 means nothing or "none" is selected, and the count field is then
            // cleared.
            if (DATFileList.SelectedIndex < 1) TestfileNo.Text = "";

            DATFileList.IsEnabled = true;

            // This list compares against spc.nw rather than aktiveserie.Nw, so in ZeroMode it
            // follows whatever nw Serie2spc produced.
            serieList = new List<string>();
            serieList.Add("none");
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Nw == spc.nw) serieList.Add(series.ElementAt(i).Name);
            }
            DARFileList.ItemsSource = serieList;
            myDARFactor.SelectedValue = 1.0;
            if (DARFileList.SelectedIndex < 1) RfileNo.Text = "";


            // Only series with Ns == 1 and a matching nw are offered; the same list object backs
            // both pass lists, which start hidden.
            List<string> smList = new List<string>();
            for (int i = 0; i < series.Count; i++)
            {
                if (series.ElementAt(i).Ns == 1 && series.ElementAt(i).Nw == spc.nw)
                    smList.Add(series.ElementAt(i).Name);
            }
            DAEMSCFileList.ItemsSource = smList;
            DAEMSCFileList.IsEnabled = true;
            DAEMSCFileList.Visibility = Visibility.Hidden;

            DA2EMSCFileList.ItemsSource = smList;
            DA2EMSCFileList.IsEnabled = true;
            DA2EMSCFileList.Visibility = Visibility.Hidden;

            // Models from project.scmodels with a matching Nw are shared by both pass lists, and
            // these lists and their factor fields start hidden.
            List<string> pmList = new List<string>();
            for (int i = 0; i < project.scmodels.Count; i++)
            {
                if (aktiveserie.Nw == project.scmodels[i].Nw) pmList.Add(project.scmodels[i].Name);
            }
            DAEPOFileList.ItemsSource = pmList;
            DAEPOFileList.IsEnabled = true;
            DAEPOFileList.Visibility = Visibility.Hidden;
            myDAEPOfactor.Visibility = Visibility.Hidden;

            DA2EPOFileList.ItemsSource = pmList;
            DA2EPOFileList.IsEnabled = true;
            DA2EPOFileList.Visibility = Visibility.Hidden;
            myDA2EPOfactor.Visibility = Visibility.Hidden;

            // Ranges are reset only when the slider bounds differ from spc. This keeps a range the
            // user chose on the same range. With sw 1100, ew 2500 and wi 2, the main slider spans
            // 1100 to 2500, slider1 sits at 1100 to 1100, and slider2 sits at 2500 to 2500.
            if (myDASlider.Minimum != spc.sw || myDASlider.Maximum != spc.ew)
            {
                myDASlider.TickFrequency = spc.wi;
                myDASlider1.TickFrequency = spc.wi;
                myDASlider2.TickFrequency = spc.wi;
                myDAswll.Interval = spc.wi;
                myDAswlu.Interval = spc.wi;
                myDAswll.Minimum = spc.sw;
                myDAswll.Maximum = spc.ew;
                myDAswlu.Minimum = spc.sw;
                myDAswlu.Maximum = spc.ew;
                myDASlider.Minimum = spc.sw;
                myDASlider.Maximum = spc.ew;
                myDASlider.LowerValue = spc.sw;
                myDASlider.UpperValue = spc.ew;

                myDAswell.Interval = spc.wi;
                myDAswelu.Interval = spc.wi;
                myDAswell.Minimum = spc.sw;
                myDAswell.Maximum = spc.ew;
                myDAswelu.Minimum = spc.sw;
                myDAswelu.Maximum = spc.ew;
                myDASlider1.Minimum = spc.sw;
                myDASlider1.Maximum = spc.ew;
                myDASlider1.LowerValue = spc.sw;
                myDASlider1.UpperValue = spc.sw;

                myDAswe2ll.Interval = spc.wi;
                myDAswe2lu.Interval = spc.wi;
                myDAswe2ll.Minimum = spc.sw;
                myDAswe2ll.Maximum = spc.ew;
                myDAswe2lu.Minimum = spc.sw;
                myDAswe2lu.Maximum = spc.ew;
                myDASlider2.Minimum = spc.sw;
                myDASlider2.Maximum = spc.ew;
                myDASlider2.LowerValue = spc.ew;
                myDASlider2.UpperValue = spc.ew;
            }

            // The square option stays enabled only if no entry of l_spect over ns by nw is
            // negative; one negative value turns it off.
            myDASquare.Value = 1;
            myDASquare.IsEnabled = true;
            for (int i = 0; i < spc.ns; i++)
            {
                for (int j = 0; j < spc.nw; j++)
                {
                    if (spc.l_spect[i, j] < 0) myDASquare.IsEnabled = false;
                }
            }

            myDATOutl.Value = TlimitC;
            myDAHOutl.Value = GHlimitC;
            // The index into the CD limit choices comes from defaults[0], which the code reads
            // both by indexer and by ElementAt(0).
            myDACDOutl.SelectedIndex = defaults[0].CDlimitInd;

            // All four checks start on and are then cleared by bits of ApplyOutlier.
            TOutlCh.IsChecked = true;
            HOutlCh.IsChecked = true;
            T2OutlCh.IsChecked = true;
            CDOutlCh.IsChecked = true;

            // DisplayOutlier % 4 >= 2 tests bit 1: for 6, 6 % 4 = 2, so it is set. More than 5000
            // samples gives the stronger notice; otherwise more than 1000 gives the milder one.
            if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 5000)
            {
                OnInformation("It is strongly adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 5 000 samples.");
            }
            else if (defaults.ElementAt(0).DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 1000)
            {
                OnInformation("It is adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 1 000 samples.");
            }


            // Each test reads one bit: 1 for H, 4 for T2, 32 for CD, 64 for T. For ApplyOutlier
            // 37: 37 % 2 = 1 keeps H, 37 % 8 = 5 keeps T2, 37 % 64 = 37 keeps CD, and 37 % 128 =
            // 37 < 64 clears T.
            if (defaults.ElementAt(0).ApplyOutlier % 2 < 1) HOutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 8 < 4) T2OutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 64 < 32) CDOutlCh.IsChecked = false;
            if (defaults.ElementAt(0).ApplyOutlier % 128 < 64) TOutlCh.IsChecked = false;

            // The free limits depend only on the stage label containing "Free"; they run last, so
            // they override anything set above for the repeatability list, the outlier passes and
            // the log option.
            if (program_stage.Text.Contains("Free"))
            {
                OnInformation("In the free version the settings for DA model development are limited.\r\n" +
                    "- no repeatability file\r\n- no outlier passes\r\n- max 6 DA factors\r\n- ordinary DA models only");

                DARFileList.IsEnabled = false;
                myDAOutl.Value = 0;
                myDAOutl.IsEnabled = false;
                myDALog.IsChecked = false;
                myDALog.IsEnabled = false;
            }

            // Starting only after everything above means the build reads a fully populated form.
            if (fast)
            {
                OnNewDAModelStart(true, 0);
            }
        }

        /// <summary>
        /// The button handler starts the build with false and 0, unlike the fast path, which passes
        /// true.
        /// </summary>
        private void OnNewDAModelStart(object sender, RoutedEventArgs e)
        {
            OnNewDAModelStart(false, 0);
        }

    }
}
