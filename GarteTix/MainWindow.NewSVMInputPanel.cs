/*
 * Sets up the SVM modeling input panel for the active series (aktiveserie) and fills its option
 * lists and range sliders. OnNewSVMModel builds spc from that series, then chooses between a
 * spectral layout and a "ZeroMode" layout for series without wavelengths, and fills two
 * constituent pick lists. It applies preprocessing presets by project.Mode; for PCA or PLS score
 * series it copies the source model's settings and locks them. It then builds the calibration,
 * test, reference and EMSC lists and resets the sliders to spc's range. AddGSVM_Checked reruns it
 * and then fires OnSerieChanged for the chosen calibration entry.
 */
using Accord.MachineLearning.VectorMachines;
using Accord.MachineLearning.VectorMachines.Learning;
using Accord.Statistics.Kernels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using ClosedXML.Excel;
using Accord.Math;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Runtime;
using Microsoft.Scripting.Hosting;
using RDotNet;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        #region SVM
        /// <summary>
        /// Every later step reads spc, aktiveserie and project.Mode, so the order below matters. An
        /// early return on a missing PCA/PLS model leaves the series lists and sliders as they were
        /// from the previous call.
        /// </summary>
        private void OnNewSVMModel()
        {
            // nmdl is created only once and reused afterwards. zeroing follows the checkbox each
            // time.
            if (nmdl == null) nmdl = new PredictionNew();
            nmdl.zeroing = myZeroing.IsChecked == true;
            
            ClearScreen();

            // spc must be built here because the loops and slider ranges below read its nc,
            // const_name, nw, sw, ew and wi.
            spc = Serie2spc(aktiveserie);

            SCalfileNo.Text = aktiveserie.Ns.ToString() ?? "";
            // With the default box checked, the sample name field is prefilled from the series'
            // Mn.
            if (mySCDefault.IsChecked == true) SCalfileSN.Text = aktiveserie.Mn;
            mySRFactor.SelectedValue = 1.0;

            // These controls are reset to the spectral layout on every call, so a layout left by
            // an earlier zero-wavelength series does not carry over.
            SRFileList.IsEnabled = true;
            mySRFactor.IsEnabled = true;
            myTabSVMSpectra.IsEnabled = true;
            sConstLbL.Content = "Constituent options:";
            sSelectedLbL.Content = "Selected";
            sConst2LbL.Visibility = Visibility.Hidden;
            tbsObjects2.Visibility = Visibility.Hidden;
            cbsObjects2.Visibility = Visibility.Hidden;
            myModelingStartBtn.IsEnabled = true;

            // Nw == 0 means the series has no wavelength axis, so its columns are treated as
            // variables. project.Mode is overwritten here and keeps "ZeroMode" after this call.
            // The range becomes 1..nc-1 in steps of 1, so nc = 5 gives 1..4. Rows smr18 to smr26
            // are collapsed here and are not restored anywhere in this method.
            if (aktiveserie.Nw == 0)
            {
                project.Mode = "ZeroMode";
                SRFileList.IsEnabled = false;
                SRFileList.SelectedIndex = -1;
                mySRFactor.IsEnabled = false;
                myTabSVMSpectra.IsEnabled = false;
                sConstLbL.Content = "Variable options:";
                sSelectedLbL.Content = "Dependend:";
                sConst2LbL.Visibility = Visibility.Visible;
                tbsObjects2.Visibility = Visibility.Visible;
                cbsObjects2.Visibility = Visibility.Visible;
                spc.ew = spc.nc - 1;
                spc.wi = 1;
                spc.sw = 1;
                smr18.Height = new GridLength(0);
                smr19.Height = new GridLength(0);
                smr20.Height = new GridLength(0);
                smr21.Height = new GridLength(0);
                smr22.Height = new GridLength(0);
                smr23.Height = new GridLength(0);
                smr24.Height = new GridLength(0);
                smr25.Height = new GridLength(0);
                smr26.Height = new GridLength(0);
            }


            // Constituent option(s)
            cbItems.Clear();

            // The two pseudo-entries come first, so the entry for constituent ii sits at list
            // position ii + 2.
            cbItems.Add(new SelectableObject<String>("all", false));
            cbItems.Add(new SelectableObject<String>("none", false));

            StringBuilder activeconstituents = new StringBuilder();
            int activeconst = 0;

            // Indexing constituents by ii relies on aktiveserie.constituents having at least
            // spc.nc entries, in the same order as const_name.
            for (int ii = 0; ii < spc.nc; ii++)
            {
                if (aktiveserie.constituents.ElementAt(ii).Active)
                {
                    cbItems.Add(new SelectableObject<String>(spc.const_name[ii], true));
                    activeconstituents.AppendFormat("{0}, ", spc.const_name[ii]);
                    activeconst++;
                }
                else cbItems.Add(new SelectableObject<String>(spc.const_name[ii], false));
            }

            cbsObjects.ItemsSource = cbItems;
            cbsObjects.SelectedIndex = 1;

            // Active constituents A and C give "A, C, ", which Trim turns into "A, C," and TrimEnd
            // into "A, C".
            if (aktiveserie.constituents.Count == activeconst) tbsObjects.Text = "all";
            else if (activeconst == 0) tbsObjects.Text = "none";
            else tbsObjects.Text = activeconstituents.ToString().Trim().TrimEnd(',');
            
            // Constituent option 2
            cbItems1.Clear();

            cbItems1.Add(new SelectableObject<String>("all", false));
            cbItems1.Add(new SelectableObject<String>("none", false));

            StringBuilder passiveconstituents = new StringBuilder();
            int passiveconst = 0;

            for (int ii = 0; ii < spc.nc; ii++)
            {
                // This list offers constituents that are neither active nor categorical. Its
                // controls are shown only in the ZeroMode layout, where it is labelled as the
                // dependent choice.
                if (!aktiveserie.constituents.ElementAt(ii).Active && !aktiveserie.constituents.ElementAt(ii).Categorical)
                {
                    cbItems1.Add(new SelectableObject<String>(spc.const_name[ii], true));
                    passiveconstituents.AppendFormat("{0}, ", spc.const_name[ii]);
                    passiveconst++;
                }
                else cbItems1.Add(new SelectableObject<String>(spc.const_name[ii], false));
            }

            cbsObjects2.ItemsSource = cbItems1;
            cbsObjects2.SelectedIndex = 1;

            // The text is "all" only when no constituent is active or categorical.
            if (aktiveserie.constituents.Count == passiveconst) tbsObjects2.Text = "all";
            else if (passiveconst == 0) tbsObjects2.Text = "none";
            else tbsObjects2.Text = passiveconstituents.ToString().Trim().TrimEnd(',');
            
            myNewSVMModelInputGrid.Visibility = Visibility.Visible;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewOptionsBtn.Visibility = Visibility.Hidden;
            // Der holds kind, derivative, gap, smooth and smooth2 at indices 0 to 4.
            // OnDerKindChanged runs right after the kind is set and before the numeric values are
            // written, so those values are applied last.
            if (project.Mode == "myMode")
            {
                mysScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection;
                mysDerivativeKind.SelectedIndex = defaults.ElementAt(0).Der[0];
                OnDerKindChanged(mysDerivativeKind, null);
                mysDerivative.Value = defaults.ElementAt(0).Der[1];
                mysGap.Value = defaults.ElementAt(0).Der[2];
                mysSmooth.Value = defaults.ElementAt(0).Der[3];
                mysSmooth2.Value = defaults.ElementAt(0).Der[4];
                mysSkip.Value = defaults.ElementAt(0).Rf;
                mysMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString() ?? "";
            }
            else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
            {
                mysScatterCorrection.SelectedIndex = 1;
                mysDerivativeKind.SelectedIndex = 1;
                OnDerKindChanged(mysDerivativeKind, null);
                mysDerivative.Value = 1;
                mysGap.Value = 4;
                mysSmooth.Value = 4;
                mysSmooth2.Value = 1;
                mysSkip.Value = 3;
                mysMissingValue.Text = (0).ToString() ?? "";
            }
            else if (project.Mode == "UCalMode")
            {
                mysScatterCorrection.SelectedIndex = 1;
                mysDerivativeKind.SelectedIndex = 1;
                OnDerKindChanged(mysDerivativeKind, null);
                mysDerivative.Value = 1;
                mysGap.Value = 8;
                mysSmooth.Value = 8;
                mysSmooth2.Value = 1;
                mysSkip.Value = 3;
                mysMissingValue.Text = (0).ToString() ?? "";
            }
            else if (project.Mode == "DefaultMode")
            {
                mysScatterCorrection.SelectedIndex = 4;
                mysDerivativeKind.SelectedIndex = 3;
                OnDerKindChanged(mysDerivativeKind, null);
                mysDerivative.Value = 2;
                mysGap.Value = 7;
                mysSmooth.Value = 7;
                mysSmooth2.Value = 3;
                mysSkip.Value = 7;
                mysMissingValue.Text = (0).ToString() ?? "";
            }
            else if (project.Mode == "ZeroMode")
            {
                // ZeroMode turns off scatter correction and derivative and zeroes skip and outlier
                // values; gap and smooth keep whatever they held.
                mysScatterCorrection.SelectedIndex = 0;
                mysDerivativeKind.SelectedIndex = 0;
                OnDerKindChanged(mysDerivativeKind, null);
                mysSkip.Value = 0;
                mysOutl.Value = 0;
                mysMissingValue.Text = (0).ToString() ?? "";
            }

            // Everything is re-enabled first, because the PCA/PLS branches below may disable these
            // controls and an earlier lock must not persist.
            mysScatterCorrection.IsEnabled = true;
            mysDerivativeKind.IsEnabled = true;
            mysDerivative.IsEnabled = true;
            mysGap.IsEnabled = true;
            mysSmooth.IsEnabled = true;
            mysSmooth2.IsEnabled = true;
            mysSkip.IsEnabled = true;
            mySVMswll.IsEnabled = true;
            mySVMswlu.IsEnabled = true;
            mySVMswell.IsEnabled = true;
            mySVMswelu.IsEnabled = true;
            mySVMswe2ll.IsEnabled = true;
            mySVMswe2lu.IsEnabled = true;
            
            // Check if PCA
            aktivepcamodel = null;
            aktiveplsmodel = null;
            // Score series are recognized by their description prefix, and the model UID is the
            // text after the last space. "PCA scores from X abc1" yields "abc1". If several models
            // share that UID, the loop keeps the last one.
            if (aktiveserie.Description.StartsWith("PCA scores from "))
            {
                for (int ii = 0; ii < pcamodels.Count; ii++)
                {
                    if (pcamodels.ElementAt(ii).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1))
                    {
                        aktivepcamodel = pcamodels.ElementAt(ii);
                    }
                }

                // Without the source model the panel cannot be configured, so the method stops
                // here.
                if (aktivepcamodel == null)
                {
                    OnError("PCA model for " + aktiveserie?.ToString() + " missing.");
                    return;
                }

                // The scores were computed with the model's preprocessing, so those settings are
                // copied and locked. Skip and outlier values are zeroed.
                mysScatterCorrection.SelectedIndex = aktivepcamodel.Scatter;
                mysDerivativeKind.SelectedIndex = aktivepcamodel.Der[0];
                OnDerKindChanged(mysDerivativeKind, null);
                mysDerivative.Value = aktivepcamodel.Der[1];
                mysGap.Value = aktivepcamodel.Der[2];
                mysSmooth.Value = aktivepcamodel.Der[3];
                mysSmooth2.Value = aktivepcamodel.Der[4];
                mysSkip.Value = 0;
                mysOutl.Value = 0;
                mysMissingValue.Text = (0).ToString() ?? "";

                mysScatterCorrection.IsEnabled = false;
                mysDerivativeKind.IsEnabled = false;
                mysDerivative.IsEnabled = false;
                mysGap.IsEnabled = false;
                mysSmooth.IsEnabled = false;
                mysSmooth2.IsEnabled = false;
                mysSkip.IsEnabled = false;
                mySVMswll.IsEnabled = false;
                mySVMswlu.IsEnabled = false;
                mySVMswell.IsEnabled = false;
                mySVMswelu.IsEnabled = false;
                mySVMswe2ll.IsEnabled = false;
                mySVMswe2lu.IsEnabled = false;
            }
            
            // Check if PLS
            if (aktiveserie.Description.StartsWith("PLS scores from "))
            {
                for (int ii = 0; ii < plsmodels.Count; ii++)
                {
                    if (plsmodels.ElementAt(ii).UID == aktiveserie.Description.Substring(aktiveserie.Description.LastIndexOf(" ") + 1))
                    {
                        aktiveplsmodel = plsmodels.ElementAt(ii);
                    }
                }

                if (aktiveplsmodel == null)
                {
                    OnError("PLS model for " + aktiveserie?.ToString() + " missing.");
                    return;
                }

                mysScatterCorrection.SelectedIndex = aktiveplsmodel.Scatter;
                mysDerivativeKind.SelectedIndex = aktiveplsmodel.Der[0];
                OnDerKindChanged(mysDerivativeKind, null);
                mysDerivative.Value = aktiveplsmodel.Der[1];
                mysGap.Value = aktiveplsmodel.Der[2];
                mysSmooth.Value = aktiveplsmodel.Der[3];
                mysSmooth2.Value = aktiveplsmodel.Der[4];
                mysSkip.Value = 0;
                mysOutl.Value = 0;
                mysMissingValue.Text = (0).ToString() ?? "";

                mysScatterCorrection.IsEnabled = false;
                mysDerivativeKind.IsEnabled = false;
                mysDerivative.IsEnabled = false;
                mysGap.IsEnabled = false;
                mysSmooth.IsEnabled = false;
                mysSmooth2.IsEnabled = false;
                mysSkip.IsEnabled = false;
                mySVMswll.IsEnabled = false;
                mySVMswlu.IsEnabled = false;
                mySVMswell.IsEnabled = false;
                mySVMswelu.IsEnabled = false;
                mySVMswe2ll.IsEnabled = false;
                mySVMswe2lu.IsEnabled = false;
            }

            // sL lists every series for calibration. stL (test) and sR (reference) each start with
            // a "none" entry at index 0.
            int count = 0;
            int index = 0;
            List<String> sL = new List<string>();
            List<String> stL = new List<string>();
            List<String> sR = new List<string>();
            stL.Add("none");
            sR.Add("none");

            // index records where aktiveserie sits in sL so it can be preselected.
            for (int ii = 0; ii < series.Count; ii++)
            {
                sL.Add(series.ElementAt(ii).Name);
                if (series.ElementAt(ii) == aktiveserie)
                {
                    index = count;
                }
                count++;

                if (aktivepcamodel != null)
                {
                    // A series joins the test list when it has constituents and the same Nw as the
                    // source model. The reference list below only requires matching Nw. Without a
                    // PCA/PLS model, the active series' Nw is used instead.
                    if (mySCDefault.IsChecked == true && (series.ElementAt(ii).Mn == "" || series.ElementAt(ii).Mn == aktivepcamodel.Mn || aktivepcamodel.Mn == "") && series.ElementAt(ii).Nc > 0 && series.ElementAt(ii).Nw == aktivepcamodel.Nw) stL.Add(series.ElementAt(ii).Name);
                    else if (series.ElementAt(ii).Nc > 0 && series.ElementAt(ii).Nw == aktivepcamodel.Nw) stL.Add(series.ElementAt(ii).Name);
                    if (series.ElementAt(ii).Nw == aktivepcamodel.Nw) sR.Add(series.ElementAt(ii).Name);
                }
                else if (aktiveplsmodel != null)
                {
                    if (mySCDefault.IsChecked == true && (series.ElementAt(ii).Mn == "" || series.ElementAt(ii).Mn == aktiveplsmodel.Mn || aktiveplsmodel.Mn == "") && series.ElementAt(ii).Nc > 0 && series.ElementAt(ii).Nw == aktiveplsmodel.Nw) stL.Add(series.ElementAt(ii).Name);
                    else if (series.ElementAt(ii).Nc > 0 && series.ElementAt(ii).Nw == aktiveplsmodel.Nw) stL.Add(series.ElementAt(ii).Name);
                    if (series.ElementAt(ii).Nw == aktiveplsmodel.Nw) sR.Add(series.ElementAt(ii).Name);
                }
                else if (aktivepcamodel == null && aktiveplsmodel == null)
                {
                    if (mySCDefault.IsChecked == true && (series.ElementAt(ii).Mn == "" || series.ElementAt(ii).Mn == aktiveserie.Mn || aktiveserie.Mn == "") && series.ElementAt(ii).Nc > 0 && series.ElementAt(ii).Nw == aktiveserie.Nw) stL.Add(series.ElementAt(ii).Name);
                    else if (series.ElementAt(ii).Nc > 0 && series.ElementAt(ii).Nw == aktiveserie.Nw) stL.Add(series.ElementAt(ii).Name);
                    if (series.ElementAt(ii).Nw == aktiveserie.Nw) sR.Add(series.ElementAt(ii).Name);
                }

            }

            // Separator lines are counted too, so index stays aligned with positions in sL. With 3
            // series, the PCA separator is at 3 and the first PCA model at 4. A matching model
            // entry overrides the series position found above.
            if (SAddGLOCAL.IsChecked == true)
            {
                sL.Add("----- [PCA model scores] -----");
                count++;
                for (int ii = 0; ii < pcamodels.Count; ii++)
                {
                    sL.Add(pcamodels.ElementAt(ii).Group + " - " + pcamodels.ElementAt(ii).Name);
                    if (pcamodels.ElementAt(ii) == aktivepcamodel)
                    {
                        index = count;
                    }
                    count++;
                }
                sL.Add("----- [PLS model scores] -----");
                count++;
                for (int ii = 0; ii < plsmodels.Count; ii++)
                {
                    sL.Add(plsmodels.ElementAt(ii).Group + " - " + plsmodels.ElementAt(ii).Name);
                    if (plsmodels.ElementAt(ii) == aktiveplsmodel)
                    {
                        index = count;
                    }
                    count++;
                }
            }



            SCFileList.ItemsSource = sL;
            SCFileList.SelectedIndex = index;
            STFileList.ItemsSource = stL;
            // The test sample count is cleared when no real test series is selected, meaning index
            // 0 ("none") or -1.
            if (STFileList.SelectedIndex < 1) STestfileNo.Text = "";
            STFileList.IsEnabled = true;
            SRFileList.ItemsSource = sR;

            // EMSC reference
            var EMSCreference = new List<string>();

            // An EMSC reference must be a single-sample series with the same number of points as
            // spc. The list is filled here but stays hidden.
            for (int ii = 0; ii < series.Count(); ii++)
            {
                if (series.ElementAt(ii).Ns == 1 && series.ElementAt(ii).Nw == spc.nw) EMSCreference.Add(series.ElementAt(ii).Name);
            }

            sEMSCFileList.ItemsSource = EMSCreference;
            sEMSCFileList.IsEnabled = true;
            sEMSCFileList.Visibility = Visibility.Hidden;

            // Slider ranges are rebuilt only when the range changes, so an existing selection
            // survives when the same range is reopened. The main slider spans sw..ew, slider 1
            // collapses to sw, and slider 2 collapses to ew.
            if (mySVMSlider.Minimum != spc.sw || mySVMSlider.Maximum != spc.ew)
            {
                mySVMSlider.Minimum = spc.sw;
                mySVMSlider.Maximum = spc.ew;
                mySVMSlider.TickFrequency = spc.wi;
                mySVMswll.Interval = spc.wi;
                mySVMswlu.Interval = spc.wi;
                mySVMswll.Minimum = spc.sw;
                mySVMswll.Maximum = spc.ew;
                mySVMswlu.Minimum = spc.sw;
                mySVMswlu.Maximum = spc.ew;

                mySVMSlider.LowerValue = spc.sw;
                mySVMSlider.UpperValue = spc.ew;

                mySVMSlider1.Minimum = spc.sw;
                mySVMSlider1.Maximum = spc.ew;
                mySVMSlider1.TickFrequency = spc.wi;
                mySVMswell.Interval = spc.wi;
                mySVMswelu.Interval = spc.wi;
                mySVMswell.Minimum = spc.sw;
                mySVMswell.Maximum = spc.ew;
                mySVMswelu.Minimum = spc.sw;
                mySVMswelu.Maximum = spc.ew;
                mySVMSlider1.LowerValue = spc.sw;
                mySVMSlider1.UpperValue = spc.sw;

                mySVMSlider2.Minimum = spc.sw;
                mySVMSlider2.Maximum = spc.ew;
                mySVMswe2ll.Interval = spc.wi;
                mySVMswe2lu.Interval = spc.wi;
                mySVMswe2ll.Minimum = spc.sw;
                mySVMswe2ll.Maximum = spc.ew;
                mySVMswe2lu.Minimum = spc.sw;
                mySVMswe2lu.Maximum = spc.ew;
                mySVMSlider2.TickFrequency = spc.wi;
                mySVMSlider2.LowerValue = spc.ew;
                mySVMSlider2.UpperValue = spc.ew;
            }
        }
        #endregion

        /// <summary>
        /// The panel is rebuilt first so that OnSerieChanged, called with SCFileList as sender and
        /// no event args, sees the freshly filled lists and preselected series.
        /// </summary>
        private void AddGSVM_Checked(object sender, RoutedEventArgs e)
        {
            OnNewSVMModel();
            OnSerieChanged(SCFileList, null);
        }
    }
}
