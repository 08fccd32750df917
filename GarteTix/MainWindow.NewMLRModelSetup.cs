/*
 * Sets up the MLR model input screen for the active series, then starts model building either
 * directly or through a pretreatment-selection grid. OnNewMLRModel converts the active series into
 * spc and fills the constituent, test, reference and single-spectrum lists. It enables or disables
 * options from the lab and spectral values, loads pretreatment defaults for the current project
 * mode, lets the chosen method override them, and applies the free-version limits last.
 * OnNewMLRModelStart resets newMLRModels and then hands off to the two-argument
 * OnNewMLRModelStart, refuses the search option for unsuitable methods, or shows the selection
 * grid whose gap and smooth choices depend on the spectral spacing. The order of blocks in
 * OnNewMLRModel matters, because later blocks overwrite values written by earlier ones.
 */
using Accord;
using Accord.MachineLearning;
using Accord.Math;
using Accord.Math.Decompositions;
using Accord.Math.Optimization;
using Accord.Neuro;
using Accord.Neuro.Learning;
using Accord.Statistics;
using Accord.Statistics.Analysis;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Filters;
using Accord.Statistics.Kernels;
using Accord.Statistics.Models.Regression;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Testing;
using Accord.Statistics.Visualizations;
using ClosedXML.Excel;
using HelixToolkit.Wpf;
using Microsoft.Scripting.Hosting;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using PdfSharpCore;
using RDotNet;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Diagnostics.Contracts;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Speech.Synthesis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.XPath;
using WF = System.Windows.Forms;


namespace GarteTix
{
    public partial class MainWindow
    {
        #region Methods

        /// <summary>
        /// Shared by mss101 and mss102. Checking mss102 also checks mss101, and unchecking mss101
        /// also unchecks mss102, so mss102 can be on only while mss101 is on. The method returns
        /// early while mss101 is null.
        /// </summary>
        private void OnSSOutputChecked(object sender, RoutedEventArgs e)
        {
            CheckBox rb = sender as CheckBox;
            if (mss101 is null) return;
            if ((rb.Name == "mss102") && mss102.IsChecked == true)
            {
                mss101.IsChecked = true;
            }
            else if ((rb.Name == "mss101") && mss101.IsChecked == false)
            {
                mss102.IsChecked = false;
            }

        }

        /// <summary>
        /// Builds the input screen. With fast true, it then starts model building at once with the
        /// values set here, before the user can edit them.
        /// </summary>
        private void OnNewMLRModel(bool fast)
        {
            ClearScreen();
            // An existing nmdl is kept; zeroing follows the checkbox each time.
            if (nmdl == null) nmdl = new PredictionNew();
            nmdl.zeroing = myZeroing.IsChecked == true;
            // The window only grows to at least 1320 by 800; a window that is already larger is
            // left as is.
            Width = Math.Max(Width, 1320);
            Height = Math.Max(Height, 800);

            // spc is rebuilt from aktiveserie on every call. Everything below reads it: counts nc,
            // ns and nw, the l_lab and l_spect arrays, and the sw, wi and ew range.
            spc = Serie2spc(aktiveserie);
            // These controls are re-enabled on every call, so a previous ZeroMode setup does not
            // leave them disabled for a series with spectra.
            MLRRFileList.IsEnabled = true;
            myMLRRFactor.IsEnabled = true;
            myMLRDistValue.IsEnabled = true;
            myTabMLRSpectra.IsEnabled = true;
            myMLRConstLbL.Content = "Constituent options:";
            MLRConstLbL.Content = "Selected:";
            MLRConst2LbL.Visibility = Visibility.Hidden;
            tbMLRObjects2.Visibility = Visibility.Hidden;
            cbMLRObjects2.Visibility = Visibility.Hidden;
            myModelingStartBtn.IsEnabled = true;
            MLRnmr13.Height = new GridLength(30);
            // A series with no wavelengths is handled as table data. The mode is forced to
            // ZeroMode, spectral options are disabled, the labels switch to dependent-variable
            // wording, and the second variable list is shown.
            if (aktiveserie.Nw == 0)
            {
                project.Mode = "ZeroMode";
                MLRRFileList.IsEnabled = false;
                MLRRFileList.SelectedIndex = -1;
                myMLRRFactor.IsEnabled = false;
                myMLRDistValue.IsEnabled = false;
                myMLRDistValue.Value = 0;
                myTabMLRSpectra.IsEnabled = false;
                myMLRConstLbL.Content = "Variable options:";
                MLRConstLbL.Content = "Dependend:";
                MLRConst2LbL.Visibility = Visibility.Visible;
                tbMLRObjects2.Visibility = Visibility.Visible;
                cbMLRObjects2.Visibility = Visibility.Visible;
                // The range fields are reused over constituent positions: start 1, step 1, end
                // nc-1. For example, nc = 6 gives a range of 1 to 5 for the sliders set further
                // down.
                spc.sw = 1;
                spc.wi = 1;
                spc.ew = spc.nc - 1;
                // A zero height collapses each of these grid rows, which hides their options.
                MLRnmr13.Height = new GridLength(0); ;
                
                MLRnmr14.Height = new GridLength(0); ;
                MLRnmr15.Height = new GridLength(0); ;
                MLRnmr16.Height = new GridLength(0);
                MLRnmr17.Height = new GridLength(0);
                MLRnmr18.Height = new GridLength(0);
                MLRnmr19.Height = new GridLength(0);
                MLRnmr20.Height = new GridLength(0);
                MLRnmr21.Height = new GridLength(0); ;
                MLRnmr22.Height = new GridLength(0); ;
                MLRnmr23.Height = new GridLength(0);

            }
            MLRCFile.Text = aktiveserie.Name;
            MLRCalfileNo.Text = aktiveserie.Ns.ToString();
            // MLRCalfileSN takes aktiveserie.Mn only when mySCDefault is checked; otherwise its
            // previous text stays.
            if (mySCDefault.IsChecked == true) MLRCalfileSN.Text = aktiveserie.Mn;
            myMLRRFactor.SelectedValue = 1.0;
            myMLRFactors.Maximum = 50;
            // The first list holds "all" and "none" at positions 0 and 1, then one entry per
            // constituent in spc order. An entry is preselected when its constituent is active and
            // not categorical.
            cbItems.Clear();
            cbItems.Add(new SelectableObject<string>("all", false));
            cbItems.Add(new SelectableObject<string>("none", false));
            StringBuilder sb = new StringBuilder();
            int j = 0;
            for (int i = 0; i < spc.nc; i++)
            {
                if (aktiveserie.constituents.ElementAt(i).Active && !aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems.Add(new SelectableObject<string>(spc.const_name[i], true));
                    sb.AppendFormat("{0}, ", spc.const_name[i]);
                    j += 1;
                }
                else
                    cbItems.Add(new SelectableObject<string>(spc.const_name[i], false));
            }

            cbMLRObjects.ItemsSource = cbItems;
            cbMLRObjects.SelectedIndex = 1;
            // The text reads "all" only when the selected count equals constituents.Count, so any
            // inactive or categorical constituent produces a name list instead. Example: selecting
            // A and B builds "A, B, ", Trim makes "A, B," and TrimEnd makes "A, B".
            if (aktiveserie.constituents.Count == j) tbMLRObjects.Text = "all";
            else if (j == 0) tbMLRObjects.Text = "none";
            else tbMLRObjects.Text = sb.ToString().Trim().TrimEnd(',');

            // The second list mirrors the first but preselects inactive, non-categorical
            // constituents. In this method it is made visible only for a series without
            // wavelengths.
            cbItems1.Clear();
            cbItems1.Add(new SelectableObject<string>("all", false));
            cbItems1.Add(new SelectableObject<string>("none", false));
            StringBuilder sc = new StringBuilder();
            int j1 = 0;
            for (int i = 0; i < spc.nc; i++)
            {
                if (!aktiveserie.constituents.ElementAt(i).Active && !aktiveserie.constituents.ElementAt(i).Categorical)
                {
                    cbItems1.Add(new SelectableObject<string>(spc.const_name[i], true));
                    sc.AppendFormat("{0}, ", spc.const_name[i]);
                    j1++;
                }
                else
                    cbItems1.Add(new SelectableObject<string>(spc.const_name[i], false));
            }

            cbMLRObjects2.ItemsSource = cbItems1;
            cbMLRObjects2.SelectedIndex = 1;
            if (aktiveserie.constituents.Count == j1) tbMLRObjects2.Text = "all";
            else if (j1 == 0) tbMLRObjects2.Text = "none";
            else tbMLRObjects2.Text = sc.ToString().Trim().TrimEnd(',');


            // The log option is offered only if every lab value that is not the missing-value
            // marker is above zero. Values within 0.0001 of the marker are skipped. The marker
            // text is parsed with the current culture and read before the mode defaults below
            // overwrite it, so the value left from the previous screen is the one that applies.
            // Text that is not a number is read as 0.
            bool log = true;
            double.TryParse(myMLRMissingValue.Text, out double missingMarker);
            for (int k = 0; k < spc.ns; k++)
            {
                for (int o = 0; o < spc.nc; o++)
                {
                    if (Math.Abs(spc.l_lab[k, o] - missingMarker) > 0.0001 && spc.l_lab[k, o] <= 0)
                        log = false;
                }
            }
            myMLRLog.IsEnabled = log;
            if (!log) myMLRLog.ToolTip = "Negative lab values present.";
            else myMLRLog.ToolTip = "";
            // The square option is reset to 1 and enabled, then disabled as soon as any single
            // spectral value in spc is below zero.
            myMLRSquare.Value = 1;
            myMLRSquare.IsEnabled = true;
            for (int k = 0; k < spc.ns; k++)
            {
                for (int o = 0; o < spc.nw; o++)
                {
                    if (spc.l_spect[k, o] < 0) myMLRSquare.IsEnabled = false;
                }
            }
            myNewMLRModelInputGrid.Visibility = Visibility.Visible;
            myModelingLeft.Visibility = Visibility.Visible;
            myNewOptionsBtn.Visibility = Visibility.Visible;

            // Mode defaults: each branch writes the method, scatter correction, both derivative
            // settings, skip and outlier passes. "myMode" reads them from defaults[0]; the other
            // modes use fixed sets. UCalMode leaves the factor count unchanged. OnDerKindChanged
            // is called after the derivative kind is set and before the derivative values are
            // written.
            if (project.Mode == "myMode")
            {
                myMLRMethod.SelectedIndex = defaults[0].MLRmethod;
                myMLRScatterCorrection.SelectedIndex = defaults.ElementAt(0).ScatterCorrection;
                MLRSpectra2PretLbL.IsChecked = defaults.ElementAt(0).apply2ndpass;
                myMLRDerivativeKind.SelectedIndex = defaults.ElementAt(0).Der[0];
                // Der2 may be null, and then the second-derivative controls keep their values. Der
                // and Der2 map indices 0 to 4 onto kind, derivative, gap, smooth and smooth2.
                if (defaults.ElementAt(0).Der2 != null) myMLR2DerivativeKind.SelectedIndex = defaults.ElementAt(0).Der2[0];
                OnDerKindChanged(myPLSDerivativeKind, null);
                myMLRDerivative.Value = (double)defaults.ElementAt(0).Der[1];
                myMLRGap.Value = (double)defaults.ElementAt(0).Der[2];
                myMLRSmooth.Value = (double)defaults.ElementAt(0).Der[3];
                myMLRSmooth2.Value = (double)defaults.ElementAt(0).Der[4];
                if (defaults.ElementAt(0).Der2 != null) myMLR2Derivative.Value = (double)defaults.ElementAt(0).Der2[1];
                if (defaults.ElementAt(0).Der2 != null) myMLR2Gap.Value = (double)defaults.ElementAt(0).Der2[2];
                if (defaults.ElementAt(0).Der2 != null) myMLR2Smooth.Value = (double)defaults.ElementAt(0).Der2[3];
                if (defaults.ElementAt(0).Der2 != null) myMLR2Smooth2.Value = (double)defaults.ElementAt(0).Der2[4];
                myMLRSkip.Value = defaults.ElementAt(0).Rf;
                myMLROutl.Value = defaults.ElementAt(0).OutlierPasses;
                myMLRFactors.Value = defaults.ElementAt(0).MaxFactors;
                myMLRMissingValue.Text = defaults.ElementAt(0).MissingValue.ToString();
            }
            else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
            {
                myMLRMethod.SelectedIndex = 3;
                myMLRScatterCorrection.SelectedIndex = 1;
                MLRSpectra2PretLbL.IsChecked = false;
                myMLRDerivativeKind.SelectedIndex = 1;
                myMLR2DerivativeKind.SelectedIndex = 0;
                OnDerKindChanged(myMLRDerivativeKind, null);
                myMLRDerivative.Value = 1;
                myMLRGap.Value = 4;
                myMLRSmooth.Value = 4;
                myMLRSmooth2.Value = 1;
                myMLR2Derivative.Value = 0;
                myMLR2Gap.Value = 0;
                myMLR2Smooth.Value = 1;
                myMLR2Smooth2.Value = 1;
                myMLRSkip.Value = 3;
                myMLROutl.Value = 2;
                // The factor default is a tenth of the sample count, capped at 16. With integer
                // division, Ns 250 gives 25, which is capped to 16; Ns 90 gives 9.
                myMLRFactors.Value = Math.Min(aktiveserie.Ns / 10, 16);
                myMLRMissingValue.Text = 0.0.ToString();
            }
            else if (project.Mode == "UCalMode")
            {
                myMLRMethod.SelectedIndex = 2;
                myMLRScatterCorrection.SelectedIndex = 1;
                MLRSpectra2PretLbL.IsChecked = false;
                myMLRDerivativeKind.SelectedIndex = 1;
                myMLR2DerivativeKind.SelectedIndex = 0;
                OnDerKindChanged(myMLRDerivativeKind, null);
                myMLRDerivative.Value = 1;
                myMLRGap.Value = 8;
                myMLRSmooth.Value = 8;
                myMLRSmooth2.Value = 1;
                myMLR2Derivative.Value = 0;
                myMLR2Gap.Value = 0;
                myMLR2Smooth.Value = 1;
                myMLR2Smooth2.Value = 1;
                myMLRSkip.Value = 3;
                myMLROutl.Value = 2;
                myMLRMissingValue.Text = 0.0.ToString();
            }
            else if (project.Mode == "DefaultMode")
            {
                myMLRMethod.SelectedIndex = 3;
                myMLRScatterCorrection.SelectedIndex = 4;
                MLRSpectra2PretLbL.IsChecked = false;
                myMLR2DerivativeKind.SelectedIndex = 0;
                myMLRDerivativeKind.SelectedIndex = 3;
                OnDerKindChanged(myMLRDerivativeKind, null);
                myMLRDerivative.Value = 2;
                myMLRGap.Value = 7;
                myMLRSmooth.Value = 7;
                myMLRSmooth2.Value = 3;
                myMLR2Derivative.Value = 0;
                myMLR2Gap.Value = 0;
                myMLR2Smooth.Value = 1;
                myMLR2Smooth2.Value = 1;
                myMLRSkip.Value = 7;
                myMLROutl.Value = 2;
                // The cap here is 24; for example, Ns 300 gives 30, which becomes 24.
                myMLRFactors.Value = Math.Min(aktiveserie.Ns / 10, 24);
                myMLRMissingValue.Text = 0.0.ToString();
            }
            else if (project.Mode == "ZeroMode")
            {
                // ZeroMode uses no pretreatment (derivative 0, gap 0, smooth 1), no skip, no
                // outlier passes, and 24 factors before the clamp below.
                myMLRMethod.SelectedIndex = 2;
                myMLRScatterCorrection.SelectedIndex = 0;
                myMLRDerivativeKind.SelectedIndex = 0;
                MLRSpectra2PretLbL.IsChecked = false;

                myMLR2DerivativeKind.SelectedIndex = 0;
                OnDerKindChanged(myMLRDerivativeKind, null);
                myMLRDerivative.Value = 0;
                myMLRGap.Value = 0;
                myMLRSmooth.Value = 1;
                myMLRSmooth2.Value = 1;
                myMLR2Derivative.Value = 0;
                myMLR2Gap.Value = 0;
                myMLR2Smooth.Value = 1;
                myMLR2Smooth2.Value = 1;
                myMLRSkip.Value = 0;
                myMLROutl.Value = 0;
                myMLRFactors.Value = 24;
                myMLRMissingValue.Text = 0.0.ToString();
            }
            // Users without EXPERT get a factor ceiling of Ns/10 + 5, further limited by Nw when
            // spectra exist and by the maximum of 50 set earlier. Example: Ns 120 and Nw 700 give
            // min(17, 700, 50) = 17. EXPERT users keep 50.
            if (!EXPERT)
            {
                if (aktiveserie.Nw > 0)
                    myMLRFactors.Maximum = Math.Min(aktiveserie.Ns / 10 + 5, Math.Min(aktiveserie.Nw, (int)myMLRFactors.Maximum));
                else
                    myMLRFactors.Maximum = Math.Min(aktiveserie.Ns / 10 + 5, (int)myMLRFactors.Maximum);
            }
            else myMLRFactors.Maximum = 50;
            // The default factor count is then clamped to Ns/10 and, when spectra exist, to Nw.
            // For example, Ns 120 with a value of 16 gives 12; fewer than 10 samples gives 0.
            if (aktiveserie.Nw > 0)
                myMLRFactors.Value = Math.Min(aktiveserie.Ns / 10, Math.Min(aktiveserie.Nw, (int)myMLRFactors.Value));
            else
                myMLRFactors.Value = Math.Min(aktiveserie.Ns / 10, (int)myMLRFactors.Value);
            
            // The test-file list starts with "none", then adds each series that has constituents
            // and the same spectral point count as spc, once.
            List<string> tfl = new List<string>();
            tfl.Add("none");
            for (int k = 0; k < series.Count; k++)
            {
                if (mySCDefault.IsChecked == true &&
                    (series.ElementAt(k).Mn == "" || series.ElementAt(k).Mn == aktiveserie.Mn || aktiveserie.Mn == "") &&
                    series.ElementAt(k).Nc > 0 && series.ElementAt(k).Nw == spc.nw)
                    tfl.Add(series.ElementAt(k).Name);
                else if (series.ElementAt(k).Nc > 0 && series.ElementAt(k).Nw == spc.nw)
                    tfl.Add(series.ElementAt(k).Name);
            }
            MLRTFileList.ItemsSource = tfl;
            // An index below 1 means either nothing or "none" is selected, so the sample-count
            // text is cleared.
            if (MLRTFileList.SelectedIndex < 1) MLRTfileNo.Text = "";
            MLRTFileList.IsEnabled = true;

            // The reference list needs only a matching point count; the series does not need
            // constituents.
            List<string> tfl1 = new List<string>();
            tfl1.Add("none");
            for (int k = 0; k < series.Count; k++)
            {
                if (series.ElementAt(k).Nw == spc.nw) tfl1.Add(series.ElementAt(k).Name);
            }
            MLRRFileList.ItemsSource = tfl1;
            if (MLRRFileList.SelectedIndex < 1) MLRRfileNo.Text = "";
            // MLREMSCFileList gets the single-spectrum series with a matching point count. The
            // list is enabled but stays hidden here.
            List<string> tfl2 = new List<string>(); ;
            for (int k = 0; k < series.Count; k++)
            {
                if (series.ElementAt(k).Ns == 1 && series.ElementAt(k).Nw == spc.nw) tfl2.Add(series.ElementAt(k).Name);
            }
            MLREMSCFileList.ItemsSource = tfl2;
            MLREMSCFileList.IsEnabled = true;
            MLREMSCFileList.Visibility = Visibility.Hidden;
            // Method overrides run after the mode defaults, so they take precedence. Index 7 fixes
            // the factor count at 3, keeps pretreatment editable, and clears the reference
            // selection.
            if (myMLRMethod.SelectedIndex == 7)
            {
                myMLRScatterCorrection.IsEnabled = true;
                myMLR2DerivativeKind.IsEnabled = true;
                myMLRDerivativeKind.IsEnabled = true;
                myMLRSmooth2.IsEnabled = true;
                myMLRSkip.IsEnabled = true;
                MLRRFileList.IsEnabled = true;
                MLRRFileList.SelectedIndex = -1;
                myMLROutl.IsEnabled = true;
                myMLRFactors.Value = 3;
                myMLRFactors.IsEnabled = false;
            }
            else if (myMLRMethod.SelectedIndex == 5 || myMLRMethod.SelectedIndex == 6)
            {
                myMLR2DerivativeKind.SelectedIndex = 0;
                myMLRDerivativeKind.SelectedIndex = 2;
                myMLR2DerivativeKind.IsEnabled = false;
                myMLRDerivativeKind.IsEnabled = false;
                myMLRSmooth2.IsEnabled = false;
                myMLRSkip.IsEnabled = false;
                MLRGapLbL.Content = "Max gap:";
                MLRSmoothLbL.Content = "Max smooth:";
                myMLRGap.Value = 15;
                myMLRSmooth.Value = 15;
                myMLRSmooth2.Value = 1;
                myMLRSkip.Value = 0;
                myMLR2Derivative.Value = 0;
                myMLR2Gap.Value = 1;
                myMLR2Smooth.Value = 1;
                myMLR2Smooth2.Value = 0;
                MLRRFileList.IsEnabled = false;
                MLRRFileList.SelectedIndex = -1;
                MLRRfileNo.Text = "";
                myMLROutl.IsEnabled = true;
                myMLRFactors.Value = 1;
                myMLRFactors.IsEnabled = false;
            }
            else if (myMLRMethod.SelectedIndex == 0)
            {
                myMLRScatterCorrection.SelectedIndex = 0;
                myMLRScatterCorrection.IsEnabled = true;
                myMLRDerivativeKind.SelectedIndex = 0;
                myMLRDerivativeKind.IsEnabled = true;
                myMLRSmooth2.IsEnabled = true;
                myMLRSkip.IsEnabled = false;
                MLRGapLbL.Content = "Gap:";
                MLRSmoothLbL.Content = "Smooth:";
                myMLRDerivative.Value = 0;
                myMLRGap.Value = 0;
                myMLRSmooth.Value = 1;
                myMLRSmooth2.Value = 1;
                myMLR2Derivative.Value = 0;
                myMLR2Gap.Value = 0;
                myMLR2Smooth.Value = 1;
                myMLR2Smooth2.Value = 1;
                myMLRSkip.Value = 0;
                myMLROutl.Value = 0;
                myMLROutl.IsEnabled = false;
                MLRRFileList.IsEnabled = false;
                MLRRFileList.SelectedIndex = -1;
                MLRRfileNo.Text = "";
                myMLRFactors.Value = 5;
                myMLRFactors.IsEnabled = false;
            }
            else
            {
                myMLROutl.IsEnabled = true;
            }
            // Slider ranges are rebuilt only when spc's start or end differs from the main
            // slider's range, so a selection on an unchanged range survives between calls. The
            // main slider spans the full range, myMLRSlider1 starts collapsed at sw, and
            // myMLRSlider2 starts collapsed at ew.
            if (myMLRSlider.Minimum != spc.sw || myMLRSlider.Maximum != spc.ew)
            {
                myMLRSlider.TickFrequency = spc.wi;
                myMLRSlider1.TickFrequency = spc.wi;
                myMLRSlider2.TickFrequency = spc.wi;
                myMLRswll.Interval = spc.wi;
                myMLRswlu.Interval = spc.wi;
                myMLRswll.Minimum = spc.sw;
                myMLRswll.Maximum = spc.ew;
                myMLRswlu.Minimum = spc.sw;
                myMLRswlu.Maximum = spc.ew;
                myMLRSlider.Minimum = spc.sw;
                myMLRSlider.Maximum = spc.ew;
                myMLRSlider.LowerValue = spc.sw;
                myMLRSlider.UpperValue = spc.ew;
                myMLRswell.Interval = spc.wi;
                myMLRswelu.Interval = spc.wi;
                myMLRswell.Minimum = spc.sw;
                myMLRswell.Maximum = spc.ew;
                myMLRswelu.Minimum = spc.sw;
                myMLRswelu.Maximum = spc.ew;
                myMLRSlider1.Minimum = spc.sw;
                myMLRSlider1.Maximum = spc.ew;
                myMLRSlider1.LowerValue = spc.sw;
                myMLRSlider1.UpperValue = spc.sw;
                myMLRswe2ll.Interval = spc.wi;
                myMLRswe2lu.Interval = spc.wi;
                myMLRswe2ll.Minimum = spc.sw;
                myMLRswe2ll.Maximum = spc.ew;
                myMLRswe2lu.Minimum = spc.sw;
                myMLRswe2lu.Maximum = spc.ew;
                myMLRSlider2.Minimum = spc.sw;
                myMLRSlider2.Maximum = spc.ew;
                myMLRSlider2.LowerValue = spc.ew;
                myMLRSlider2.UpperValue = spc.ew;
            }
            myMLRTOutl.Value = TlimitC;
            // The checkbox stays checked only when bit 6 (value 64) of ApplyOutlier is set: % 128
            // keeps the low seven bits, and a result below 64 means that bit is clear. Example:
            // 200 % 128 = 72 stays checked, while 130 % 128 = 2 is unchecked.
            MLRTOutlCh.IsChecked = true;
            if (defaults.ElementAt(0).ApplyOutlier % 128 < 64) MLRTOutlCh.IsChecked = false;
            // The free version is detected by "Free" in program_stage. This block runs last, so
            // its limits override both the mode and the method values.
            if (program_stage.Text.Contains("Free"))
            {
                OnInformation("In the free version the settings for MLR model development are limited.\r\n- no outlier passes\r\n- max 3 MLR terms");
                MLRRFileList.IsEnabled = false;
                myMLROutl.Value = 0;
                myMLROutl.IsEnabled = false;
                myMLRFactors.Value = 3;
                myMLRFactors.IsEnabled = false;
                myMLRLog.IsChecked = false;
                myMLRLog.IsEnabled = false;
            }
            // With fast, this hands over to the two-argument start with true and false, using the
            // values just set.
            if (fast)
            {
                OnNewMLRModelStart(true,false);
            }
        }

        /// <summary>
        /// Disables item 6 of the MLRMLCM context menu and replaces newMLRModels with an empty
        /// collection before any branch runs. Earlier results are therefore dropped even when only
        /// a message is shown.
        /// </summary>
        private void OnNewMLRModelStart()
        {
            ContextMenu cm = this.FindResource("MLRMLCM") as ContextMenu;
            (cm.Items[6] as MenuItem).IsEnabled = false;
            newMLRModels = new ObservableCollection<MLRModel>();
            // Without search, or for methods 5 and 6, models are built straight away.
            if (myMLRSearch.IsChecked == false || (myMLRMethod.SelectedIndex == 5 || myMLRMethod.SelectedIndex == 6))
            {
                OnNewMLRModelStart(false,false);
            }
            else if (!(myMLRMethod.SelectedIndex >= 2 && myMLRMethod.SelectedIndex != 5) || myMLRMethod.SelectedIndex == 6)
            {
                OnInformation("Only applicable for automated MLR algorithms: forward, stepwise, best triplet.\nNot useful for NORRIS regression.");
                myMLRSearch.IsChecked = false;
            }
            else
            {
                // Otherwise the input grid is swapped for myMathSelectionGrid, mlrpls is set to
                // false, and the start button's caption becomes "Back".
                myNewMLRModelInputGrid.Visibility = Visibility.Hidden;
                myMathSelectionGrid.Visibility = Visibility.Visible;
                // The average spacing between spectral points sets the gap and smooth choices;
                // below 2 units, the point counts double from the 5-to-20 set to the 10-to-40 set.
                // Example: Sw 1100, Ew 2500 and Nw 1401 give 1400 / 1400 = 1, which selects the
                // 10-to-40 set.
                if ((aktiveserie.Ew - aktiveserie.Sw) / (aktiveserie.Nw - 1) < 2)
                {
                    mss21.Content = 10;
                    mss22.Content = 20;
                    mss23.Content = 30;
                    mss24.Content = 40;
                    mss31.Content = 10;
                    mss32.Content = 20;
                    mss33.Content = 30;
                    mss34.Content = 40;
                    mss42.Content = "SNV detrend 1,10,10,1";
                    mss43.Content = "SNV 2,20,20,1";
                    mss44.Content = "detrend 3,30,30,1";
                    mss45.Content = "MSC 4,40,40,1";
                }
                else
                {
                    mss21.Content = 5;
                    mss22.Content = 10;
                    mss23.Content = 15;
                    mss24.Content = 20;
                    mss31.Content = 5;
                    mss32.Content = 10;
                    mss33.Content = 15;
                    mss34.Content = 20;
                    mss42.Content = "SNV detrend 1,5,5,1";
                    mss43.Content = "SNV 2,10,10,1";
                    mss44.Content = "detrend 3,15,15,1";
                    mss45.Content = "MSC 4,20,20,1"; 
                }
                mlrpls = false;
                myModelingStartBtn.Content = "Back";
            }
        }
        #endregion Methods
    }
}
