/*
 * Prepares the PCA calibration screen for the active sample set and starts the model run on a
 * background worker. OnNewPCAModel clears the screen, converts aktiveserie into the shared spc
 * spectra, and fills the preprocessing, factor, cross-validation and wavelength controls from
 * project.Mode or from defaults[0]. It can chain straight into the run when called with fast.
 * OnNewPCAModelStart reads those controls back and checks the Savitzky-Golay settings. It then
 * writes the report header into doc/docu, resolves the EMSC reference into emsc_vector, rebuilds
 * the result grids and copies every setting into a PCACalibrationRun driven by a BackgroundWorker.
 * OnNewPCAModel has to run first, because the start path reads spc.nw and the slider limits it
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// With fast set, the mode presets below are applied and the run starts immediately through
        /// OnNewPCAModelStart(true), skipping manual editing of the inputs.
        /// </summary>
        private void OnNewPCAModel(bool fast)
        {
            ClearScreen();
            // Both prediction models are created only when missing, so an existing instance and
            // its state are kept across repeated calls.
            if (nmdl5 == null) nmdl5 = new PredictionNew();
            if (nmdl == null) nmdl = new PredictionNew();
            // IsChecked is a nullable bool, so an indeterminate checkbox counts as unchecked here.
            nmdl5.zeroing = myZeroing.IsChecked==true;
            myNewPCAModelInputGrid.Visibility = Visibility.Visible;
            myModelingLeft.Visibility = Visibility.Visible;
            // Reset to 50 first; the expert check further down narrows it again for non-expert
            // users.
            mymaxFactorPCA.Maximum = 50;
            // spc is the shared working copy that the slider setup below and OnNewPCAModelStart
            // read from.
            spc = Serie2spc(aktiveserie);
            myTabPCASpectra.IsEnabled = true;
            myModelingStartBtn.IsEnabled = true;
            // A set with no spectral data points forces ZeroMode on the shared project setting,
            // disables the spectra tab and collapses the grid rows nmpr11 to nmpr19 to zero
            // height.
            if (aktiveserie.Nw == 0)
            {
                project.Mode = "ZeroMode";
                myTabPCASpectra.IsEnabled = false;
                nmpr11.Height= new GridLength(0);
                nmpr12.Height= new GridLength(0);
                nmpr13.Height= new GridLength(0);
                nmpr14.Height= new GridLength(0);
                nmpr15.Height= new GridLength(0);
                nmpr16.Height= new GridLength(0);
                nmpr17.Height= new GridLength(0);
                nmpr18.Height= new GridLength(0);
                nmpr19.Height= new GridLength(0);

            }
            PCACFile.Text = aktiveserie.Name;
            PCACalfileNo.Text = aktiveserie.Ns.ToString();
            PCACalfileSN.Text = aktiveserie.Mn;
            // DisplayOutlier % 4 >= 2 tests the value-2 bit, e.g. 6 gives 2 (on) and 5 gives 1
            // (off). Above 5 000 samples the advice is stronger, and above 10 000
            // OnNewPCAModelStart refuses to run.
            if (defaults[0].DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 5000)
                OnInformation("It is strongly adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 5 000 samples.");
            else    if (defaults[0].DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 1000)
                OnInformation("It is adviced to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 1 000 samples.");

            // The category list always starts with "none" at index 0, followed by each categorical
            // constituent in order; the first categorical one is preselected when any exists.
            myPCACVcat.Items.Clear();
            myPCACVcat.Items.Add("none");
            for (int i = 0; i < aktiveserie.constituents.Count; i++) if (aktiveserie.constituents[i].Categorical) myPCACVcat.Items.Add(aktiveserie.constituents[i].Name);
            if (myPCACVcat.Items.Count > 1) myPCACVcat.SelectedIndex = 1; else myPCACVcat.SelectedIndex = 0;
            // "myMode" takes every setting from defaults[0]; the other known modes apply fixed
            // presets, and any other mode string leaves the controls as they were.
            if (project.Mode == "myMode")
            {
                myScatterCorrectionPCA.SelectedIndex = defaults[0].ScatterCorrection;
                myDerivativeKindPCA.SelectedIndex = defaults[0].Der[0];
                // OnDerKindChanged is invoked with null event args after the kind is set and
                // before the derivative values are written, so those values land after whatever
                // that handler does to the derivative controls.
                OnDerKindChanged(myDerivativeKindPCA, null);
                myDerivativePCA.Value = defaults[0].Der[1];
                myGapPCA.Value = defaults[0].Der[2];
                mySmoothPCA.Value = defaults[0].Der[3];
                mySmooth2PCA.Value = defaults[0].Der[4];
                mySkipPCA.Value = defaults[0].Rf;
                myOutlPCA.Value = defaults[0].OutlierPasses;
                // Integer division, e.g. 237 samples gives 23 factors; the clamp after the mode
                // block applies the same limit again.
                mymaxFactorPCA.Value = aktiveserie.Ns / 10;
                myPCACVtype.SelectedIndex = defaults[0].CVType;
                myPCACVfactors.SelectedIndex = defaults[0].CVFactors;
                myPCACVg.Value = defaults[0].CVGroups;
            }
            else if (project.Mode == "ISIMode" || project.Mode == "ISIOnlyMode")
            {
                myScatterCorrectionPCA.SelectedIndex = 1; // SNV detrend
                myDerivativeKindPCA.SelectedIndex = 1;
                OnDerKindChanged(myDerivativeKindPCA, null);
                myDerivativePCA.Value = 1;
                myGapPCA.Value = 4;
                mySmoothPCA.Value = 4;
                mySmooth2PCA.Value = 1;
                mySkipPCA.Value = 3;
                myOutlPCA.Value = 0;
                mymaxFactorPCA.Value = 16;
                myPCACVtype.SelectedIndex = 0;
                myPCACVfactors.SelectedIndex = 0;
                myPCACVg.Value = 0;
            }
            else if (project.Mode == "UCalMode")
            {
                myScatterCorrectionPCA.SelectedIndex = 1; // SNV detrend
                myDerivativeKindPCA.SelectedIndex = 1;
                OnDerKindChanged(myDerivativeKindPCA, null);
                myDerivativePCA.Value = 1;
                myGapPCA.Value = 8;
                mySmoothPCA.Value = 8;
                mySmooth2PCA.Value = 1;
                mySkipPCA.Value = 3;
                myOutlPCA.Value = 0;
                mymaxFactorPCA.Value = 16;
                myPCACVtype.SelectedIndex = 0;
                myPCACVfactors.SelectedIndex = 0;
                myPCACVg.Value = 0;
            }
            else if (project.Mode == "DefaultMode")
            {
                myScatterCorrectionPCA.SelectedIndex = 4; // MSC
                myDerivativeKindPCA.SelectedIndex = 3;
                OnDerKindChanged(myDerivativeKindPCA, null);
                myDerivativePCA.Value = 2;
                myGapPCA.Value = 7;
                mySmoothPCA.Value = 7;
                mySmooth2PCA.Value = 3;
                mySkipPCA.Value = 7;
                myOutlPCA.Value = 2;
                mymaxFactorPCA.Value = 24;
                myPCACVtype.SelectedIndex = 1;
                myPCACVfactors.SelectedIndex = 9;
                myPCACVg.Value = 0;
            }
            else if (project.Mode == "ZeroMode")
            {
                // ZeroMode sets no derivative order, gap or smoothing values, so those controls
                // keep their previous values.
                myScatterCorrectionPCA.SelectedIndex = 0; // none
                myDerivativeKindPCA.SelectedIndex = 0;
                OnDerKindChanged(myDerivativeKindPCA, null);
                mySkipPCA.Value = 0;
                myOutlPCA.Value = 0;
                mymaxFactorPCA.Value = 24;
                myPCACVtype.SelectedIndex = 0;
                myPCACVfactors.SelectedIndex = 0;
                myPCACVg.Value =0;
            }
            // For non-experts the maximum is the sample count / 10 plus 5, capped at 50. Example:
            // 120 samples gives min(17, 50) = 17.
            if (!EXPERT)
                {
                mymaxFactorPCA.Maximum = Math.Min(aktiveserie.Ns / 10+5,(int)mymaxFactorPCA.Maximum);
            }
            else mymaxFactorPCA.Maximum = 50;
            // The value is clamped to samples / 10 even for experts; with 120 samples a preset of
            // 16 becomes 12. Fewer than 10 samples yields 0, which OnNewPCAModelStart raises to 1.
            mymaxFactorPCA.Value = Math.Min(aktiveserie.Ns / 10, (int)mymaxFactorPCA.Value);

            // EMSC reference candidates are the sets holding exactly one spectrum with the same
            // number of data points as spc. The list is filled and enabled here but left hidden.
            List<string> names = new List<string>();
            for (int i = 0; i < series.Count; i++)
            {
                if (series[i].Ns == 1 && series[i].Nw == spc.nw) names.Add(series[i].Name);
            }
            PCAEMSCFileList.ItemsSource = names;
            PCAEMSCFileList.IsEnabled = true;
            PCAEMSCFileList.Visibility = Visibility.Hidden;

            // Without spectra the constituent values themselves become the variables: l_lab is
            // used as the spectrum, with a range of 1 to nc in steps of 1. Example: 6 constituents
            // and a factor value of 24 give a maximum of 6.
            if (spc.nw == 0)
            {
                spc.l_spect = spc.l_lab;
                spc.nw = spc.nc;
                spc.sw = 1;
                spc.ew = spc.nw;
                spc.wi = 1;
                mymaxFactorPCA.Maximum = Math.Min(spc.nw, (int)mymaxFactorPCA.Value);
                mymaxFactorPCA.Value = Math.Min(aktiveserie.Ns / 10, (int)mymaxFactorPCA.Value);
            }
            // Slider limits are rebuilt only when the range differs from spc, so a user's range
            // selection survives reopening with the same wavelength range.
            if (myPCASlider.Minimum != spc.sw || myPCASlider.Maximum != spc.ew)
            {
                myPCASlider.TickFrequency = spc.wi;
                myPCASlider1.TickFrequency = spc.wi;
                myPCASlider2.TickFrequency = spc.wi;
                myPCAswll.Interval = spc.wi;
                myPCAswlu.Interval = spc.wi;
                myPCAswll.Minimum = spc.sw;
                myPCAswll.Maximum = spc.ew;
                myPCAswlu.Minimum = spc.sw;
                myPCAswlu.Maximum = spc.ew;
                myPCASlider.Minimum = spc.sw;
                myPCASlider.Maximum = spc.ew;
                // The main slider covers the full range, while slider 1 collapses to sw and slider
                // 2 to ew. Both exclusion ranges therefore start empty, and the report's exclusion
                // lines stay off.
                myPCASlider.LowerValue = spc.sw;
                myPCASlider.UpperValue = spc.ew;
                myPCAswell.Interval = spc.wi;
                myPCAswelu.Interval = spc.wi;
                myPCAswell.Minimum = spc.sw;
                myPCAswell.Maximum = spc.ew;
                myPCAswelu.Minimum = spc.sw;
                myPCAswelu.Maximum = spc.ew;
                myPCASlider1.Minimum = spc.sw;
                myPCASlider1.Maximum = spc.ew;
                myPCASlider1.LowerValue = spc.sw;
                myPCASlider1.UpperValue = spc.sw;
                myPCAswe2ll.Interval = spc.wi;
                myPCAswe2lu.Interval = spc.wi;
                myPCAswe2ll.Minimum = spc.sw;
                myPCAswe2ll.Maximum = spc.ew;
                myPCAswe2lu.Minimum = spc.sw;
                myPCAswe2lu.Maximum = spc.ew;
                myPCASlider2.Minimum = spc.sw;
                myPCASlider2.Maximum = spc.ew;
                myPCASlider2.LowerValue = spc.ew;
                myPCASlider2.UpperValue = spc.ew;
            }
            selected = null;
            // The gH limit spinner is preset from GHlimitC.
            myHOutlPCA.Value = GHlimitC;
            HOutlPCACh.IsChecked = true;
            T2OutlPCACh.IsChecked = true;
            // ApplyOutlier is read as bits: bit 0 enables the gH check and bit 2 the T2 check.
            // Example: 5 enables both (5 % 2 = 1, 5 % 8 = 5), while 4 enables only T2.
            if (defaults[0].ApplyOutlier % 2 < 1) HOutlPCACh.IsChecked = false;
            if (defaults[0].ApplyOutlier % 8 < 4) T2OutlPCACh.IsChecked = false;
            if (fast) OnNewPCAModelStart(true);
        }

        /// <summary>
        /// Button handler; it starts the run with fast set to false.
        /// </summary>
        private void OnNewPCAModelStart(object sender, RoutedEventArgs e)
        {
            OnNewPCAModelStart(false);
        }

        /// <summary>
        /// Validates the inputs, documents the settings and launches the calibration run; every
        /// value is read from the controls on the UI thread before the worker starts.
        /// </summary>
        private void OnNewPCAModelStart(bool fast)
        {
            int der = myDerivativeKindPCA.SelectedIndex;
            int der0 = (int)myDerivativePCA.Value;
            int der1 = (int)myGapPCA.Value;
            int der2 = (int)mySmoothPCA.Value;
            int der3 = (int)mySmooth2PCA.Value;
            int nw = spc.nw;
            int rf = 0;
            // Index 3 is Savitzky-Golay, per the report text below. The run is refused when the
            // derivative order exceeds the polynomial degree, or when gap plus smoothing points
            // fall below that degree. Example: 7 + 7 >= 3 passes.
            if (der == 3)
            {
                if (der0 > der3)
                {
                    OnWarning("Degree of polynom must be as large or larger than the degree of derivative!");
                    return;
                }
                if (der1 + der2 < der3)
                {
                    OnWarning("Number of data points used in calculation needs to be larger than the degree of polynom!");
                    return;
                }
            }
            // rf is the skip value plus one, so skip 0 gives 1; rf is also what the report prints
            // as "Skip".
            rf = (int)mySkipPCA.Value + 1;
            int scatt = myScatterCorrectionPCA.SelectedIndex;
            int outlpasses = (int)myOutlPCA.Value;

            // outlType is a bit mask, with 1 for gH, 2 for T2 and 3 for both; 0 writes no outlier
            // line to the report.
            int outlType = 0;
            if (HOutlPCACh.IsChecked == true) outlType = 1;
            if (T2OutlPCACh.IsChecked == true) outlType = outlType + 2;
            float outlH = (float)myHOutlPCA.Value;
            // This only informs the user; the run continues with the passes but no selection
            // statistic.
            if (outlpasses > 0 && HOutlPCACh.IsChecked == false && T2OutlPCACh.IsChecked == false) OnInformation("Outlier elimination passes selected (n = " + outlpasses.ToString() + "), but no statistic to select outliers is marked:\ngH value or T2 value.");
            // Above 10 000 samples with neighborhood outliers displayed, the message is shown and
            // nothing else happens, because the whole run lives in the else branch.
            if (defaults[0].DisplayOutlier % 4 >= 2 && aktiveserie.Ns > 10000) OnInformation("It is mandatory to disable 'display neighborhood outliers' in the project settings, when the calibration sample set has more than 10 000 samples.");
            else
            {
                int maxFactor = (int)mymaxFactorPCA.Value;
                // Non-experts are capped at samples / 10 again, and the floor of 1 keeps at least
                // one factor for tiny sets.
                if (!EXPERT) maxFactor = Math.Min(aktiveserie.Ns / 10, (int)mymaxFactorPCA.Value);
                if (maxFactor < 1) maxFactor = 1;
                int PCAMethod = myPCAmethod.SelectedIndex;
                Accord.Statistics.Analysis.PrincipalComponentAnalysis pca = null;
                PCAModel model = new PCAModel();
                double[][] scores2 = null;
                int eqa_nw = 0;
                string outliers = "";
                int CVg = (int)myPCACVg.Value;
                int CVtype = myPCACVtype.SelectedIndex;
                int CVcat = -1;
                // CVcat becomes the index of the categorical constituent named in the combo box;
                // "none" normally matches nothing and leaves -1. If names repeat, the last match
                // wins.
                for (int i = 0; i < spc.nc; i++) if (aktiveserie.constituents[i].Name == myPCACVcat.SelectedItem.ToString() && aktiveserie.constituents[i].Categorical) CVcat = i;
                // CV type 8 groups by the levels of a categorical constituent, so it cannot run
                // without one.
                if (CVcat == -1 && CVtype == 8) // CV by consti level (categorical constituent)
                    {
                    OnError("Can't find categorical variable for cross-vaidation.");
                    return;
                    }
                double[,] Q2 = null;
                int CVStopRule = myPCACVfactors.SelectedIndex;
                int groups = 0;
                int factorsused = 0;
                // The shared stopped flag is cleared before the new run is launched.
                stopped = false;
                // Empty spinners fall back to their limits. The upper bounds of both exclusion
                // ranges fall back to Minimum, giving a zero-width range that the report does not
                // list.
                double swll = myPCAswll.Value ?? myPCAswll.Minimum;
                double swlu = myPCAswlu.Value ?? myPCAswlu.Maximum;
                double swell  = myPCAswell.Value ?? myPCAswell.Minimum;
                double swelu =myPCAswelu.Value??myPCAswelu.Minimum;
                double swe2ll = myPCAswe2ll.Value ?? myPCAswe2ll.Minimum;
                double swe2lu = myPCAswe2lu.Value ?? myPCAswe2lu.Minimum;
                float[,] l_rspec = null;
                Serie rserie = null;
                float PCARfactor =0;
                float PCASquare = (float)myPCASquare.Value;
                WaitGrid.Visibility = Visibility.Visible;
                giftext.Text = "\n";
                // A fresh report document is started for each run, replacing any earlier one held
                // in doc/docu.
                doc = new Documentation();
                docu = doc.CreateDocument();
                doc.WriteToDocument(docu, "Calibration Development Report - PCA", 0);
                doc.WriteToDocument(docu, "\n\n", false);
                doc.WriteToDocument(docu, "Calibration set: \t\t" + aktiveserie.Name, false);
                doc.WriteToDocument(docu, "\tNo. of samples: \t" + aktiveserie.Ns.ToString(), false);
                doc.WriteToDocument(docu, "\tWavelength range: \t" + aktiveserie.Sw.ToString() + "-" + aktiveserie.Ew.ToString() + " " + aktiveserie.xUnit + ", " + aktiveserie.Nw.ToString() + " dp", false);
                doc.WriteToDocument(docu, "\n\n", false);
                doc.WriteToDocument(docu, "Options setting: ", false);
                string str = "(none)";
                // Both 2 and 102 are reported as SNV; 102 is the code that plain SNV is switched
                // to further down.
                if (scatt == 1) str = "SNV detrend"; else if (scatt == 2||scatt==102) str = "SNV"; else if (scatt == 3) str = "detrend"; else if (scatt == 4) str = "MSC"; else if (scatt == 5) str = "EMSC"; else if (scatt == 6) str = "Continuum removal"; else if (scatt == 7) str = "Normalize"; else if (scatt == 8) str = "Auto-scale";
                doc.WriteToDocument(docu, "\tScatter:\t" + str, false);
                str = "";
                if (der == 1) str = "ISI"; else if (der == 2) str = "Norris"; else if (der == 3) str = "Savitzky-Golay";
                doc.WriteToDocument(docu, "\tDerivative: \t" + str + "," + der0.ToString() + "," + der1.ToString() + "," + der2.ToString() + "," + der3.ToString(), false);
                str = "(none)";
                doc.WriteToDocument(docu, "\tSkip: \t" + rf.ToString(), false);
                doc.WriteToDocument(docu, "\tPCA method: \t" + myPCAmethod.SelectedValue.ToString(), false);
                doc.WriteToDocument(docu, "\tCV groups: \t" + CVg.ToString(), false);
                doc.WriteToDocument(docu, "\tCV grouping type: \t" + myPCACVtype.SelectedValue.ToString(), false);
                doc.WriteToDocument(docu, "\tCV stop rule: \t" + myPCACVfactors.SelectedValue.ToString(), false);
                if (outlType == 3) doc.WriteToDocument(docu, "\tOutlier runs: \t" + outlpasses.ToString() + " (gH limit: " + outlH.ToString() + ", T2 limit)", false);
                else if (outlType == 2) doc.WriteToDocument(docu, "\tOutlier runs: \t" + outlpasses.ToString() + " (T2 limit )", false);
                else if (outlType == 1) doc.WriteToDocument(docu, "\tOutlier runs: \t" + outlpasses.ToString() + " (gH limit: " + outlH.ToString() + ")", false);

                doc.WriteToDocument(docu, "Wavelength range:", false);
                doc.WriteToDocument(docu, "\tused: \t" + swll.ToString() + " - " + swlu.ToString() + " " + aktiveserie.xUnit, false);
                // An exclusion range is reported only when its lower limit lies more than 0.1
                // below its upper limit.
                if (swell - swelu < -0.1) doc.WriteToDocument(docu, "\texcluded: \t" + swell.ToString() + " - " + swelu.ToString() + " " + aktiveserie.xUnit + "\n", false);
                if (swe2ll - swe2lu < -0.1) doc.WriteToDocument(docu, "\texcluded: \t" + swe2ll.ToString() + " - " + swe2lu.ToString() + " " + aktiveserie.xUnit + "\n", false);
                doc.WriteToDocument(docu, "\n\nPos.\tName\t\tUID\n", false);
                // The start time is handed to the run along with the other settings.
                DateTime dt = DateTime.Now;
                // For EMSC, the reference is the first spectrum of the chosen single-spectrum set,
                // copied into the shared emsc_vector. With no selection or no matching name, the
                // run falls back to MSC (4) after a warning.
                if (scatt == 5) // EMSC reference vector
                    {
                    int emscSetIndex = -1;
                    string emscSetName = "";
                    if (PCAEMSCFileList.SelectedIndex >= 0)
                    {
                        emscSetName = PCAEMSCFileList.SelectedItem.ToString();
                        for (int i = 0; i < series.Count; i++) if (series[i].Name == PCAEMSCFileList.SelectedItem.ToString()) emscSetIndex = i;
                    }
                    if (emscSetIndex > -1)
                    {
                        Spectra emscReference = Serie2spc(series[emscSetIndex]);
                        emsc_vector = new float[emscReference.nw];
                        for (int i = 0; i < emscReference.nw; i++)
                        {
                            emsc_vector[i] = emscReference.l_spect[0, i];
                        }
                    }
                    else
                    {
                        OnWarning("Sample set: " + emscSetName + " not found: MSC instead of EMSC.");
                        scatt = 4;
                    }
                }
                // Plain SNV is passed to the run as 102; the report lines above were already
                // written with the original index.
                if (scatt == 2) scatt = 102;

                ClearScreen();
                myRunningOutputLeft.Visibility = Visibility.Visible;
                myCValData.Visibility = Visibility.Visible;
                myNewPCAModelData.ItemsSource = null;
                myNewPCAModelData.Items.Clear();
                myNewPCAModelData.Items.Refresh();
                // New result collections are created for each run: newPCAModels here and llist
                // just before the worker starts.
                newPCAModels = new ObservableCollection<PCAModel>();
                sssPCALimit.Value = mynHOutlPCA.Value;
                myDGBlock.Visibility = Visibility.Visible;
                // Columns are removed from the end down to 0 so the indices stay valid while
                // deleting. Each new column is bound to an array index, [0] to [3] for the
                // eigenvalue table.
                for (int i = myDGBlock.Columns.Count; i > 0; i--) myDGBlock.Columns.RemoveAt(i - 1);
                myDGBlock.Columns.Add(AddDataGridTextColumn("PCA factor", 100, true, "[0]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("explained\nvariance", 100, true, "[1]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("Eigenvalue", 100, true, "[2]", -1));
                myDGBlock.Columns.Add(AddDataGridTextColumn("normalized\nEigenvalue", 100, true, "[3]", -1));

                myDGBlock.ItemsSource = null;
                for (int i = myCValDataDG.Columns.Count; i > 0; i--) myCValDataDG.Columns.RemoveAt(i - 1);
                myCValDataDG.Columns.Add(AddDataGridTextColumn("PCA Factor", 60, true, "[0]", -1));
                myCValDataDG.Columns.Add(AddDataGridTextColumn("selected", 60, true, "[1]", -1));
                myCValDataDG.Columns.Add(AddDataGridTextColumn("Mean", 50, true, "[2]", -1));
                // One column is added per CV group, bound from index 3 upward; e.g. 5 groups give
                // columns bound to [3] through [7].
                for (int i = 0; i < CVg; i++) myCValDataDG.Columns.Add(AddDataGridTextColumn("CV " + (i+1).ToString(), 50, true, "[" + (i + 3).ToString() + "]", -1));
                myProject.IsEnabled = true;
 
                BackgroundWorker bw = new BackgroundWorker();
                bw.WorkerSupportsCancellation = true;
                bw.WorkerReportsProgress = true;
                // Every local setting is copied into the run object, which owns the worker's
                // DoWork, ProgressChanged and RunWorkerCompleted handlers.
                PCACalibrationRun run = new PCACalibrationRun { window = this, bw = bw, fast = fast, der = der, der0 = der0, der1 = der1, der2 = der2, der3 = der3, nw = nw, rf = rf, scatt = scatt, outlpasses = outlpasses, outlType = outlType, outlH = outlH, maxFactor = maxFactor, PCAMethod = PCAMethod, pca = pca, model = model, scores2 = scores2, eqa_nw = eqa_nw, outliers = outliers, CVg = CVg, CVtype = CVtype, CVcat = CVcat, Q2 = Q2, CVStopRule = CVStopRule, groups = groups, factorsused = factorsused, swll = swll, swlu = swlu, swell = swell, swelu = swelu, swe2ll = swe2ll, swe2lu = swe2lu, l_rspec = l_rspec, rserie = rserie, PCARfactor = PCARfactor, PCASquare = PCASquare, dt = dt };
                bw.DoWork += run.OnDoWork;
                // llist is replaced before RunWorkerAsync, so the worker's handlers see the new,
                // empty list.
                llist = new List<string[]>();
                bw.ProgressChanged += run.OnProgressChanged;
                bw.RunWorkerCompleted += run.OnRunWorkerCompleted;
                // Started from the UI thread, BackgroundWorker raises progress and completion
                // events back on that thread, so those handlers can touch controls.
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Mouse-up handler; it forwards to the parameterless overload and ignores the event
        /// arguments.
        /// </summary>
        private void OnNewPCAModelMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OnNewPCAModelMouseUp();
        }
    }
}
