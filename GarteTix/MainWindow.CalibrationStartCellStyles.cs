using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Set by Ctrl+P (together with EXPERT); allows the alias spellings of constituent names
        /// and the extra columns and tools that go with them.
        /// </summary>
        private bool MELSATIX = false;

        /// <summary>
        /// Builds a grid column bound to bindingPath. decimals -1 is a text column; 0 or more is a
        /// right-aligned number shown with that many decimals ("N" format, which leaves string
        /// cells as they are); -2 is a right-aligned count shown as it is. A non-empty tooltip goes
        /// on the column header; boldFormat makes the cells bold.
        /// </summary>
        private DataGridTextColumn AddDataGridTextColumn(string header, double width, bool isReadOnly, string bindingPath, int decimals = -1, string tooltip = "", bool boldFormat = false)
        {
            DataGridTextColumn col = new DataGridTextColumn();
            Binding binding = new Binding(bindingPath);
            if (decimals >= 0) binding.StringFormat = "N" + decimals;
            col.Binding = binding;
            col.Header = header;
            col.Width = width;
            col.IsReadOnly = isReadOnly;
            if (decimals != -1)
            {
                Style style = new Style(typeof(DataGridCell));
                style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right));
                col.CellStyle = style;
            }
            if (boldFormat)
            {
                Style bold = new Style(typeof(TextBlock));
                bold.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                col.ElementStyle = bold;
            }
            if (!string.IsNullOrEmpty(tooltip))
            {
                Style headerstyle = new Style(typeof(DataGridColumnHeader));
                headerstyle.Setters.Add(new Setter(ToolTipService.ToolTipProperty, tooltip));
                col.HeaderStyle = headerstyle;
            }
            return col;
        }

        /// <summary>
        /// Right-aligned cell for a reference value column; the decimals are applied by the
        /// column's own binding.
        /// </summary>
        private Style newCellStyle(string path, int decimals)
        {
            Style style = new Style(typeof(DataGridCell));
            style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right));
            return style;
        }

        /// <summary>
        /// Right-aligned cell that turns red when the bound value is above limit (in absolute
        /// value; H, nH, T2 and Cook's distance are never negative).
        /// </summary>
        private Style newCellStyle(string path, double limit)
        {
            Binding b = new Binding(path) { Converter = new LimitConverter(), ConverterParameter = limit };
            return RedWhen(b);
        }

        /// <summary>Global H cell, red above GHlimit.</summary>
        private Style newCellStyleGH(string path)
        {
            return newCellStyle(path, GHlimit);
        }

        /// <summary>Neighbourhood H cell, red above NHlimit.</summary>
        private Style newCellStyleNH(string path)
        {
            return newCellStyle(path, NHlimit);
        }

        /// <summary>Hotelling's T2 cell, red above T2limit.</summary>
        private Style newCellStyleT2(string path)
        {
            return newCellStyle(path, T2limit);
        }

        /// <summary>Residual t cell, red when |t| is above limit.</summary>
        private Style newCellStylet(string path, double limit)
        {
            return newCellStyle(path, limit);
        }

        /// <summary>
        /// ISI-style validation cell with a fixed limit (0.55 for the bias t, 1.29 for the SEP
        /// ratio), red above it.
        /// </summary>
        private Style newCellStyleISI(string path, double limit)
        {
            return newCellStyle(path, limit);
        }

        /// <summary>Cell of a t test (Validation.t_bias, t_Slope), red when the test is significant.</summary>
        private Style newCellStyletVal(string path)
        {
            return RedWhen(new Binding(path + ".Significant"));
        }

        /// <summary>Cell of a chi-square test (Validation.chi_SEP, chi_SE), red when the test is significant.</summary>
        private Style newCellStylechi(string path)
        {
            return RedWhen(new Binding(path + ".Significant"));
        }

        /// <summary>
        /// Cell of the predicted SD (Validation.SDnirs); red when it and SDref differ by more than a
        /// factor of 1.3 either way, the rule of the validation report.
        /// </summary>
        private Style newCellStylesd(string path)
        {
            MultiBinding mb = new MultiBinding { Converter = new LimitConverter(), ConverterParameter = 1.3 };
            mb.Bindings.Add(new Binding(path));
            mb.Bindings.Add(new Binding("SDref"));
            return RedWhen(mb);
        }

        private static Style RedWhen(BindingBase condition)
        {
            DataTrigger dt = new DataTrigger { Binding = condition, Value = true };
            dt.Setters.Add(new Setter(DataGridCell.ForegroundProperty, Brushes.Red));
            Style style = new Style(typeof(DataGridCell));
            style.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right));
            style.Triggers.Add(dt);
            return style;
        }

        /// <summary>
        /// One value: true when |value| > limit. Two values: true when either is more than limit
        /// times the other. Values that are not numbers give false.
        /// </summary>
        private sealed class LimitConverter : IValueConverter, IMultiValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                double v, limit = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                if (!ToDouble(value, culture, out v)) return false;
                return Math.Abs(v) > limit;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                double a, b, factor = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
                if (values.Length < 2 || !ToDouble(values[0], culture, out a) || !ToDouble(values[1], culture, out b)) return false;
                return a > factor * b || b > factor * a;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            private static bool ToDouble(object value, CultureInfo culture, out double v)
            {
                v = 0;
                if (value == null || value == DependencyProperty.UnsetValue) return false;
                if (value is string s) return double.TryParse(s, NumberStyles.Float, culture, out v);
                try { v = System.Convert.ToDouble(value, culture); }
                catch (Exception) { return false; }
                return !double.IsNaN(v);
            }
        }

        /// <summary>
        /// State of one PCA calibration run (OnNewPCAModelStart): the settings read from the
        /// window before the worker starts, and the results the worker hands to its handlers.
        /// </summary>
        private sealed partial class PCACalibrationRun
        {
            public MainWindow window;
            public BackgroundWorker bw;
            public bool fast;
            public int der, der0, der1, der2, der3, nw, rf, scatt;
            public int outlpasses, outlType, maxFactor, PCAMethod;
            public float outlH;
            public int CVg, CVtype, CVcat, CVStopRule, groups, factorsused, eqa_nw;
            public double swll, swlu, swell, swelu, swe2ll, swe2lu;
            public float[,] l_rspec;
            public Serie rserie;
            public float PCARfactor, PCASquare;
            public Accord.Statistics.Analysis.PrincipalComponentAnalysis pca;
            public PCAModel model;
            public double[][] scores2;
            public double[,] Q2;
            public string outliers;
            public DateTime dt;
        }

        /// <summary>
        /// State of one MLR calibration run (OnNewMLRModelStart in MLRAnalysis.xaml.cs), filled
        /// from the window before the worker starts.
        /// </summary>
        private sealed partial class MLRCalibrationRun
        {
            public MainWindow window;
            public BackgroundWorker bw;
            public bool scripted, fast, norrisSM, logValue, NRautomatic, MLRTOutlChChecked;
            public int der, der0, der1, der2, der3, maxNRCycles0, NRcycle;
            public int d2er, d2er0, d2er1, d2er2, d2er3, scatt, scatt2;
            public int dpn, smn, nw, outlierpasses, MLRMethod, MLRFactors, sm_limit0, gap_limit0, eqa_nw;
            public double bsn, b0, missingValue, MLRTOutl, MLRFvalue, nextWL, nextRSQ;
            public float MLRSquare, MLRRfactor, MLRDist;
            public double swll, swlu, swell, swelu, swe2ll, swe2lu;
            public float[,] spect, l_tspec, l_rspec;
            public Serie tserie, rserie;
            public string reportText;
            public MigraDocCore.DocumentObjectModel.Paragraph modelListParagraph, statisticsParagraph;
            public List<string[]> termRows;
        }

        /// <summary>
        /// Starts a LOCAL calibration run from the LOCAL input panel: reads the settings into a
        /// Parameter, pretreats the database (active set), test set and optional repeatability
        /// set alike, and runs worker3 with its three handlers.
        /// </summary>
        private void OnNewLOCALModelStart(object sender, RoutedEventArgs e)
        {
            Parameter para = default(Parameter);
            para.der = mylDerivativeKind.SelectedIndex;
            para.der0 = (int)mylDerivative.Value;
            para.der1 = (int)mylGap.Value;
            para.der2 = (int)mylSmooth.Value;
            para.der3 = (int)mylSmooth2.Value;
            if (!DerivativeSettingsValid(para)) return;
            newLOCALModels = new ObservableCollection<LOCALModel>();
            Testserie = null;
            if (lTestList.SelectedItem != null)
                foreach (Serie s in series) if (s.Name == lTestList.SelectedItem.ToString()) Testserie = s;
            if (Testserie == null)
            {
                OnWarning("No test sample set selected.");
                return;
            }
            int scatt = mylScatterCorrection.SelectedIndex;
            para.rf = (int)mylSkip.Value + 1;
            para.OutlierPasses = (int)mylOutl.Value;
            para.TOutl = (double)mylTOutl.Value;
            para.HOutl = (double)mylHOutl.Value;
            para.CDOutl = 1;
            if (mylCDOutl.SelectedIndex == 1) para.CDOutl = 0.5;
            else if (mylCDOutl.SelectedIndex == 2) para.CDOutl = 0;
            // Same bit flags as the other calibrations: gH = 1, T2 = 4, Cook = 32, t = 64.
            if (lHOutlCh.IsChecked == true) para.outlType += 1;
            if (lT2OutlCh.IsChecked == true) para.outlType += 4;
            if (lCDOutlCh.IsChecked == true) para.outlType += 32;
            if (lTOutlCh.IsChecked == true) para.outlType += 64;
            para.StopFaktor = (int)mylMaxFactors.Value;
            // worker3 averages the predictions over the factor counts staf..stof.
            staf = (int)mylFirstFactor.Value;
            stof = (int)mylMaxFactors.Value;
            para.NoSamples = (int)mylNoSamples.Value;
            para.sampleFac = (int)mylAddSSets.Value + 1;
            para.selectionrule = mylSelectionRule.SelectedIndex;
            // Index 1 of the PLS type is mPLS (mode 2), as the report of worker3 writes it.
            para.mode = mylPLStype.SelectedIndex == 1 ? 2 : 0;
            if (!double.TryParse(mylMissingValue.Text, out para.missingValue))
            {
                OnWarning("Missing value is not a valid number.");
                return;
            }
            para.swll = myLOCALswll.Value ?? myLOCALswll.Minimum;
            para.swlu = myLOCALswlu.Value ?? myLOCALswlu.Maximum;
            para.swell = myLOCALswell.Value ?? myLOCALswell.Minimum;
            para.swelu = myLOCALswelu.Value ?? myLOCALswelu.Minimum;
            para.swe2ll = myLOCALswe2ll.Value ?? myLOCALswe2ll.Minimum;
            para.swe2lu = myLOCALswe2lu.Value ?? myLOCALswe2lu.Minimum;
            para.tname = Testserie.Name;
            scatt = PretreatCalibration(ref para, scatt, mylRFactor, lEMSCFileList);
            tspc = Serie2spc(Testserie);
            para.tspect = pretreat(tspc.l_spect, tspc.ns, tspc.nw, scatt, para.der, para.der0, para.der1, para.der2, para.der3, 0, mscmean1, emsc_vector, Testserie.Dc);
            // Index 0 of the repeatability list stands for no set.
            if (lRFileList.SelectedIndex > 0)
            {
                foreach (Serie s in series) if (s.Name == lRFileList.SelectedItem.ToString()) para.rserie = s;
                if (para.rserie != null)
                {
                    Spectra rspc = Serie2spc(para.rserie);
                    para.l_rspec = pretreat(rspc.l_spect, rspc.ns, rspc.nw, scatt, para.der, para.der0, para.der1, para.der2, para.der3, 0, mscmean1, emsc_vector, para.rserie.Dc);
                }
            }
            stopped = false;
            ClearScreen();
            myRunningOutputLeft.Visibility = Visibility.Visible;
            llist = new List<string[]>();
            all = tspc.ns;
            // The progress table: one row per constituent of the test set (worker3_ProgressChanged).
            for (int i = myDGBlock.Columns.Count; i > 0; i--) myDGBlock.Columns.RemoveAt(i - 1);
            myDGBlock.Columns.Add(AddDataGridTextColumn("Constituent", 100, true, "[0]", -1));
            myDGBlock.Columns.Add(AddDataGridTextColumn("Unit", 60, true, "[1]", -1));
            myDGBlock.Columns.Add(AddDataGridTextColumn("Lab", 60, true, "[2]", -1));
            myDGBlock.Columns.Add(AddDataGridTextColumn("NIRS", 60, true, "[3]", -1));
            myDGBlock.Columns.Add(AddDataGridTextColumn("Diff", 60, true, "[4]", -1));
            BackgroundWorker worker3 = new BackgroundWorker();
            worker3.WorkerReportsProgress = true;
            worker3.WorkerSupportsCancellation = true;
            worker3.DoWork += worker3_DoWork;
            worker3.ProgressChanged += worker3_ProgressChanged;
            worker3.RunWorkerCompleted += worker3_RunWorkerCompleted;
            worker3.RunWorkerAsync(para);
        }

        /// <summary>
        /// Starts an SVM calibration run from the SVM input panel. The kernel is the one whose
        /// parameter fields the kernel buttons have enabled (Gaussian, polynomial, Laplacian,
        /// sigmoid); the grid granularity gives the power as in the DA panel.
        /// </summary>
        private void OnNewSVMModelStart(object sender, RoutedEventArgs e)
        {
            Parameter para = default(Parameter);
            para.algorithm = "SVM";
            para.der = mysDerivativeKind.SelectedIndex;
            para.der0 = (int)mysDerivative.Value;
            para.der1 = (int)mysGap.Value;
            para.der2 = (int)mysSmooth.Value;
            para.der3 = (int)mysSmooth2.Value;
            para.rf = (int)mysSkip.Value + 1;
            para.OutlierPasses = (int)mysOutl.Value;
            if (!double.TryParse(mysMissingValue.Text, out para.missingValue))
            {
                OnWarning("Missing value is not a valid number.");
                return;
            }
            para.numC = (double)mysC.Value;
            para.Csteps = (int)mysCsteps.Value;
            para.numT = (double)mysG.Value;
            para.Gsteps = (int)mysGsteps.Value;
            para.power = 2;
            if (mysGranularity.SelectedIndex == 1) para.power = 10;
            else if (mysGranularity.SelectedIndex == 2) para.power = 100;
            para.Sigma = (double)mysSigma.Value;
            para.Degree = (int)mysDegree.Value;
            para.Polynom = (double)mysPolynom.Value;
            para.LSigma = (double)mysLSigma.Value;
            para.Alpha = (double)mysAlpha.Value;
            para.B = (double)mysB.Value;
            para.kernel = mysSigma.IsEnabled ? 0 : mysDegree.IsEnabled ? 1 : mysLSigma.IsEnabled ? 2 : 3;
            para.selectby = mysSelectBy.SelectedIndex;
            para.swll = mySVMswll.Value ?? mySVMswll.Minimum;
            para.swlu = mySVMswlu.Value ?? mySVMswlu.Maximum;
            para.swell = mySVMswell.Value ?? mySVMswell.Minimum;
            para.swelu = mySVMswelu.Value ?? mySVMswelu.Minimum;
            para.swe2ll = mySVMswe2ll.Value ?? mySVMswe2ll.Minimum;
            para.swe2lu = mySVMswe2lu.Value ?? mySVMswe2lu.Minimum;
            newSVMModels = new ObservableCollection<SVMModel>();
            RunSVMANN(para, mysScatterCorrection.SelectedIndex, mySRFactor, sEMSCFileList, SRFileList, STFileList);
        }

        /// <summary>
        /// Starts an ANN calibration run from the ANN input panel: one or two hidden layers (the
        /// second when its size is above 0) and one output neuron, the activation function (0
        /// linear, 1 sigmoid, 2 identity) with its alpha, the teacher (0 back-propagation, 1
        /// Levenberg-Marquardt, 2 resilient), the learning rate, the iteration and error limits.
        /// </summary>
        private void OnNewANNModelStart(object sender, RoutedEventArgs e)
        {
            Parameter para = default(Parameter);
            para.algorithm = "ANN";
            para.der = myANNDerivativeKind.SelectedIndex;
            para.der0 = (int)myANNDerivative.Value;
            para.der1 = (int)myANNGap.Value;
            para.der2 = (int)myANNSmooth.Value;
            para.der3 = (int)myANNSmooth2.Value;
            para.rf = (int)myANNSkip.Value + 1;
            para.OutlierPasses = (int)myANNOutl.Value;
            if (!double.TryParse(myANNMissingValue.Text, out para.missingValue))
            {
                OnWarning("Missing value is not a valid number.");
                return;
            }
            para.hidden = (int)myANNHidden2.Value > 0 ? new int[] { (int)myANNHidden.Value, (int)myANNHidden2.Value, 1 } : new int[] { (int)myANNHidden.Value, 1 };
            para.max_iter = (int)myANNMaxIterations.Value;
            para.function = myANNFunction.SelectedIndex;
            para.alpha = (double)myANNAlpha.Value;
            para.annalgorithm = myANNTeacher.SelectedIndex;
            para.learningrate = (float)myANNLearningRate.Value;
            para.max_error = (double)myANNMaxError.Value;
            para.swll = myANNswll.Value ?? myANNswll.Minimum;
            para.swlu = myANNswlu.Value ?? myANNswlu.Maximum;
            para.swell = myANNswell.Value ?? myANNswell.Minimum;
            para.swelu = myANNswelu.Value ?? myANNswelu.Minimum;
            para.swe2ll = myANNswe2ll.Value ?? myANNswe2ll.Minimum;
            para.swe2lu = myANNswe2lu.Value ?? myANNswe2lu.Minimum;
            newANNModels = new ObservableCollection<ANNModel>();
            RunSVMANN(para, myANNScatterCorrection.SelectedIndex, myANNRFactor, ANNEMSCFileList, ANNRFileList, ANNTFileList);
        }

        /// <summary>
        /// Shared part of the SVM and ANN starts: derivative check, EMSC reference, pretreatment
        /// of the calibration, repeatability and test sets alike, then workerSVMANN with its
        /// three handlers.
        /// </summary>
        private void RunSVMANN(Parameter para, int scatt, ComboBox rfactorList, ComboBox emscList, ComboBox rList, ComboBox tList)
        {
            if (!DerivativeSettingsValid(para)) return;
            scatt = PretreatCalibration(ref para, scatt, rfactorList, emscList);
            // Index 0 of the repeatability and test lists stands for no set.
            if (rList.SelectedIndex > 0)
            {
                foreach (Serie s in series) if (s.Name == rList.SelectedItem.ToString()) para.rserie = s;
                if (para.rserie != null)
                {
                    Spectra rspc = Serie2spc(para.rserie);
                    para.l_rspec = pretreat(rspc.l_spect, rspc.ns, rspc.nw, scatt, para.der, para.der0, para.der1, para.der2, para.der3, 0, mscmean1, emsc_vector, para.rserie.Dc);
                }
            }
            if (tList.SelectedIndex > 0)
            {
                foreach (Serie s in series) if (s.Name == tList.SelectedItem.ToString()) para.tserie = s;
                if (para.tserie != null)
                {
                    tspc = Serie2spc(para.tserie);
                    para.tname = para.tserie.Name;
                    para.tspect = pretreat(tspc.l_spect, tspc.ns, tspc.nw, scatt, para.der, para.der0, para.der1, para.der2, para.der3, 0, mscmean1, emsc_vector, para.tserie.Dc);
                }
            }
            stopped = false;
            ClearScreen();
            myRunningOutputLeft.Visibility = Visibility.Visible;
            llist = new List<string[]>();
            // The progress table: the worker's text table, header lines included, one cell per tab.
            for (int i = myDGBlock.Columns.Count; i > 0; i--) myDGBlock.Columns.RemoveAt(i - 1);
            for (int i = 0; i < 11; i++) myDGBlock.Columns.Add(AddDataGridTextColumn("", 60, true, "[" + i + "]", -1));
            BackgroundWorker workerSVMANN = new BackgroundWorker();
            workerSVMANN.WorkerReportsProgress = true;
            workerSVMANN.WorkerSupportsCancellation = true;
            workerSVMANN.DoWork += workerSVMANN_DoWork;
            workerSVMANN.ProgressChanged += workerSVMANN_ProgressChanged;
            workerSVMANN.RunWorkerCompleted += workerSVMANN_RunWorkerCompleted;
            workerSVMANN.RunWorkerAsync(para);
        }

        /// <summary>
        /// Natural order of two strings: runs of digits compare by their number, everything else
        /// character by character, ignoring case ("S2" before "S10"). null sorts first.
        /// </summary>
        private static int CompareNatural(string x, string y)
        {
            if (x == null) return y == null ? 0 : -1;
            if (y == null) return 1;
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (si < x.Length && x[si] == '0') si++;
                    while (sj < y.Length && y[sj] == '0') sj++;
                    int ei = si, ej = sj;
                    while (ei < x.Length && char.IsDigit(x[ei])) ei++;
                    while (ej < y.Length && char.IsDigit(y[ej])) ej++;
                    // Without leading zeros the longer run is the larger number.
                    if (ei - si != ej - sj) return (ei - si).CompareTo(ej - sj);
                    int c = string.CompareOrdinal(x, si, y, sj, ei - si);
                    if (c != 0) return c;
                    // Equal numbers: fewer leading zeros first ("1" before "01").
                    if (si - i != sj - j) return (si - i).CompareTo(sj - j);
                    i = ei;
                    j = ej;
                }
                else
                {
                    int c = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }

        /// <summary>
        /// Pearson correlation coefficient of two series of the same length (spectra ranked by
        /// similarity, scores against a wavelength column or against lab values), computed by the
        /// prediction's own Correlation.
        /// </summary>
        private float Correlation(double[] matrix1, float[] matrix2)
        {
            if (nmdl == null) nmdl = new PredictionNew();
            return nmdl.Correlation(matrix1, matrix2);
        }

        private double Correlation1(double[] values1, double[] values2)
        {
            return Correlation(values1, Array.ConvertAll(values2, v => (float)v));
        }

        /// <summary>
        /// 2D correlation map: cell [i, j] is the correlation, across all samples (rows), of column
        /// i of spect1 with column j of spect2, for the first nw1 and nw2 columns.
        /// </summary>
        private float[,] Correlation(float[,] spect1, float[,] spect2, int nw1, int nw2)
        {
            int ns = spect1.GetLength(0);
            float[,] result = new float[nw1, nw2];
            float[] column2 = new float[ns];
            double[] column1 = new double[ns];
            for (int i = 0; i < nw1; i++)
            {
                for (int k = 0; k < ns; k++) column1[k] = spect1[k, i];
                for (int j = 0; j < nw2; j++)
                {
                    for (int k = 0; k < ns; k++) column2[k] = spect2[k, j];
                    result[i, j] = Correlation(column1, column2);
                }
            }
            return result;
        }

        /// <summary>
        /// The Savitzky-Golay settings (derivative kind 3) of the LOCAL, SVM and ANN starts: the
        /// polynomial degree must reach the derivative degree and the window must hold the polynomial.
        /// </summary>
        private bool DerivativeSettingsValid(Parameter para)
        {
            if (para.der != 3) return true;
            if (para.der0 > para.der3)
            {
                OnWarning("Degree of polynom must be as large or larger than the degree of derivative!");
                return false;
            }
            if (para.der1 + para.der2 < para.der3)
            {
                OnWarning("Number of data points used in calculation needs to be larger than the degree of polynom!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The R factor, the EMSC reference or auto-scale vectors and the calibration spectra (active
        /// set) of the LOCAL, SVM and ANN starts, pretreated as the prediction will pretreat them (the
        /// offsets are kept in nmdl). Returns the scatter code used, with which the other sets are
        /// pretreated.
        /// </summary>
        private int PretreatCalibration(ref Parameter para, int scatt, ComboBox rfactorList, ComboBox emscList)
        {
            float rfactor = 1f;
            if (rfactorList.SelectedValue != null) float.TryParse(rfactorList.SelectedValue.ToString().Trim(), out rfactor);
            para.PLSRfactor = rfactor;
            para.nw = spc.nw;
            para.name = aktiveserie.Name;
            mscmean = null;
            mscmean1 = null;
            if (scatt == 5) scatt = EmscReference(emscList);
            if (scatt == 8) AutoScaleVectors();
            if (scatt == 2) scatt = 102;
            para.scatt = scatt;
            if (nmdl == null) nmdl = new PredictionNew();
            nmdl.ppreoffset = 0;
            nmdl.ppostoffset = 0;
            para.spect = pretreat(spc.l_spect, spc.ns, spc.nw, scatt, para.der, para.der0, para.der1, para.der2, para.der3, 0, null, emsc_vector, spc.nw1);
            nmdl.ppreoffset = nmdl.preoffset;
            nmdl.ppostoffset = nmdl.postoffset;
            if (scatt == 4 || scatt == 5) mscmean1 = mscmean;
            return scatt;
        }

        /// <summary>
        /// EMSC takes the first spectrum of the set picked in list as its reference
        /// (emsc_vector) and keeps scatter 5; without such a set it falls back to MSC (4).
        /// </summary>
        private int EmscReference(ComboBox list)
        {
            Serie emsc = null;
            if (list.SelectedItem != null)
                foreach (Serie s in series) if (s.Name == list.SelectedItem.ToString()) emsc = s;
            if (emsc == null)
            {
                OnWarning("Sample set for EMSC not found: MSC instead of EMSC");
                return 4;
            }
            Spectra emscfile = Serie2spc(emsc);
            emsc_vector = new float[emscfile.nw];
            for (int j = 0; j < emscfile.nw; j++) emsc_vector[j] = emscfile.l_spect[0, j];
            return 5;
        }

        /// <summary>
        /// Text typed into a reference-value cell (a column bound to Lab[k]) of the sample grid
        /// must be part of a number: digits, sign and decimal separators. Other columns take any
        /// text.
        /// </summary>
        private void DataGridg_PreviewKeyDown(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var column = (sender as DataGrid)?.CurrentColumn as DataGridBoundColumn;
            var path = (column?.Binding as Binding)?.Path?.Path;
            if (path != null && path.StartsWith("Lab["))
                e.Handled = System.Text.RegularExpressions.Regex.IsMatch(e.Text, "[^0-9.,+-]");
        }
    }
}
