#pragma warning disable 1591

using System;
using System.Linq;
using System.Windows.Controls;

namespace GarteTix {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, System.Windows.Markup.IComponentConnector {
        
        /// <summary>
        /// Rebuilds the pretreated-spectra plot of the selected model tab: MLR, PCA, PLS, LOCAL,
        /// SVM, ANN or DA. Each branch reads that tab's pretreatment controls and prepares any
        /// scatter reference vector. It then runs pretreat on a copy of spc.l_spect, twice where a
        /// second stage exists. Finally it keeps every step-th column in tspect and paints it. Each
        /// branch overwrites mscmean, tspect and nmdl's p-offsets, and may replace emsc_vector or
        /// emsc_vector2.
        /// </summary>
        private void OnTabPCAChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            // A sender that is not a TabControl does nothing here apart from the event being
            // marked handled below.
            TabControl tabControl = sender as TabControl;
            if (tabControl != null)
            {
                TabItem currentTab = tabControl.SelectedItem as TabItem;

                // Branches are chosen by the tab's XAML Name string. Renaming a tab item leaves
                // its branch unreachable without any error.
                if (currentTab != null && currentTab.Name == "myTabMLRSpectra")
                {
                    int MLRscatter = this.myMLRScatterCorrection.SelectedIndex;
                    int MLR2scatter = this.myMLR2ScatterCorrection.SelectedIndex;
                    int MLRderivkind = this.myMLRDerivativeKind.SelectedIndex;
                    int MLRderiv = (int)this.myMLRDerivative.Value;
                    int MLRgap = (int)this.myMLRGap.Value;
                    int MLRsmooth = (int)this.myMLRSmooth.Value;
                    int MLRsmooth2 = (int)this.myMLRSmooth2.Value;
                    int MLR2derivkind = this.myMLR2DerivativeKind.SelectedIndex;
                    int MLR2deriv = (int)this.myMLR2Derivative.Value;
                    int MLR2gap = (int)this.myMLR2Gap.Value;
                    int MLR2smooth = (int)this.myMLR2Smooth.Value;
                    int MLR2smooth2 = (int)this.myMLR2Smooth2.Value;
                    // The control counts the points dropped between kept ones, so 0 keeps every
                    // column and 2 keeps every third.
                    int MLRskip = (int)(this.myMLRSkip.Value + 1);

                    int npts = spc.nw1;
                    // Cleared on every refresh, so only the index-8 branches of this call leave a
                    // mean behind.
                    mscmean = null;
                    // List index 2 is handed to pretreat as 102. Other indices pass through as
                    // selected, apart from the EMSC fallback below.
                    if (MLRscatter == 2) MLRscatter = 102;
                    else if (MLRscatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (MLREMSCFileList.SelectedIndex >= 0)
                        {
                            sname = MLREMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                // The loop does not stop at a match, so with duplicate names the
                                // last matching series wins.
                                if (series.ElementAt(j).Name == MLREMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        // No selection or no match falls back to index 4 with a warning. Within
                        // this call, pretreat therefore receives 5 only together with a freshly
                        // loaded reference vector.
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            MLRscatter = 4;
                        }
                    }
                    // Mean mean spectrum
                    else if (MLRscatter == 8) // alternatively get the "mean mean spectrum" from the current spectra
                    {
                        this.mscmean = new float[spc.nw];
                        for (int j = 0; j < spc.nw; j++)
                        {
                            for (int i = 0; i < spc.ns; i++)
                            {
                                this.mscmean[j] = this.mscmean[j] + spc.l_spect[i, j];
                            }
                            this.mscmean[j] = this.mscmean[j] / spc.ns;
                        }

                        this.emsc_vector = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.emsc_vector[j] = this.emsc_vector[j] + ((spc.l_spect[i, j] - this.mscmean[j]) * (spc.l_spect[i, j] - this.mscmean[j]));
                            }
                            this.emsc_vector[j] = (float)Math.Sqrt(this.emsc_vector[j] / (spc.ns - 1));
                        }
                    }
                    // The second-stage list resolves its own series into emsc_vector2 and leaves
                    // emsc_vector to the first pass.
                    if (MLR2scatter == 2) MLR2scatter = 102;
                    else if (MLR2scatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (MLR2EMSCFileList.SelectedIndex >= 0)
                        {
                            sname = MLR2EMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == MLR2EMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector2 = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector2[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            MLR2scatter = 4;
                        }
                    }

                    float[,] xx = null;

                    int ns = spc.ns;
                    int nw = spc.nw;
                    MLRSpectraDock.Height = 0;
                    // Large sets are cut for display. When ns * nw exceeds 200000, only the first
                    // 200 spectra are drawn, and the dock gets height 40 instead of being
                    // collapsed to 0. For example, 1000 spectra of 500 points give 500000 >
                    // 200000, so 200 rows are used.
                    if (ns * nw > 200000)
                    {
                        ns = Math.Min(ns, 200);
                        MLRSpectraDock.Height = 40;
                    }
                    float[,] spect = new float[ns, nw];

                    for (int i = 0; i < ns; i++)
                    {
                        for (int j = 0; j < nw; j++)
                        {
                            // Negative values are skipped and stay 0 in spect, because Math.Pow of
                            // a negative base with a non-integer exponent returns NaN.
                            if (spc.l_spect[i, j] < 0)
                            {
                                continue;
                            }
                            // The exponent comes from myMLRSquare. A value of 1 leaves the data
                            // unchanged, and 2 squares it.
                            spect[i, j] = (float)Math.Pow(spc.l_spect[i, j], (float)myMLRSquare.Value);
                        }
                    }

                    xx = new float[ns, nw];

                    // The p-offsets are cleared before the first pass. After it they are copied
                    // from whatever nmdl.preoffset and nmdl.postoffset hold once pretreat returns.
                    // Each read must stay directly after its pretreat call, before anything else
                    // can change preoffset or postoffset.
                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    xx = pretreat(spect, ns, nw, MLRscatter, MLRderivkind, MLRderiv, MLRgap, MLRsmooth, MLRsmooth2, 0, null, emsc_vector, npts);
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;

                    // new MSC MLR
                    if (MLR2scatter > 0 || MLR2derivkind > 0)
                    {
                        // The first pass takes its mean from the raw spectra. This one takes the
                        // mean and standard deviation from the first-pass output xx, over the
                        // reduced row count ns. When the 200-row cap applies, they describe only
                        // the displayed rows.
                        if (MLR2scatter == 8)
                        {
                            this.mscmean = new float[spc.nw];
                            for (var j = 0; j < spc.nw; j++)
                            {
                                for (var i = 0; i < ns; i++)
                                {
                                    this.mscmean[j] = this.mscmean[j] + xx[i, j];
                                }
                                this.mscmean[j] = this.mscmean[j] / ns;
                            }
                            this.emsc_vector2 = new float[spc.nw];
                            for (var j = 0; j < spc.nw; j++)
                            {
                                for (var i = 0; i < ns; i++)
                                {
                                    this.emsc_vector2[j] = this.emsc_vector2[j] + ((xx[i, j] - this.mscmean[j]) * (xx[i, j] - this.mscmean[j]));
                                }
                                // With ns equal to 1 the divisor is 0, and the float division
                                // yields NaN for every column.
                                this.emsc_vector2[j] = (float)Math.Sqrt(this.emsc_vector2[j] / (ns - 1));
                            }
                        }
                        // The second pass works on the first-pass output rather than the raw
                        // spectra, and takes its reference from emsc_vector2.
                        xx = pretreat(xx, ns, nw, MLR2scatter, MLR2derivkind, MLR2deriv, MLR2gap, MLR2smooth, MLR2smooth2, 0, null, emsc_vector2, spc.nw1);
                        // These are added, not assigned, so the accumulated offsets cover both the
                        // first and the second pass.
                        nmdl.ppreoffset += nmdl.preoffset;
                        nmdl.ppostoffset += nmdl.postoffset;
                    }

                    // This counts the indices in 0..nw-1 divisible by MLRskip, which equals
                    // ceil(nw / MLRskip). For nw = 10 and step 3 the kept columns are 0, 3, 6 and
                    // 9, so m1 = 4. The largest index read, (m1 - 1) * step = 9, stays below nw.
                    int m1 = 0;
                    for (var i = 0; i < nw; i++)
                    {
                        if (i % MLRskip == 0)
                        {
                            m1++;
                        }
                    }
                    tspect = new float[ns, m1];
                    for (int i = 0; i < ns; i++)
                    {
                        var j = 0;
                        while (j < m1)
                        {
                            // Column j of tspect holds column j * MLRskip of the pretreated data.
                            // This relies on pretreat returning at least nw columns.
                            tspect[i, j] = xx[i, j * MLRskip];
                            j++;
                        }
                    }
                    // ns and m1 are the dimensions of the tspect just built. The axis range comes
                    // from spc.sw and spc.ew whatever the step.
                    PaintOnCanvas(myMLRSpectraPlot, ns, m1, (float)spc.sw, (float)spc.ew);
                    // The guard keeps each slider Width non-negative, because WPF throws on a
                    // negative Width. Each slider is 95 units narrower than the column container.
                    if (nmMLRc1.ActualWidth > 95) myMLRSlider.Width = nmMLRc1.ActualWidth - 95;
                    if (nmMLRc1.ActualWidth > 95) myMLRSlider1.Width = nmMLRc1.ActualWidth - 95;
                    if (nmMLRc1.ActualWidth > 95) myMLRSlider2.Width = nmMLRc1.ActualWidth - 95;
                }

                else if (currentTab != null && currentTab.Name == "myTabPCASpectra") // PCA
                {
                    int PCAscatter = this.myScatterCorrectionPCA.SelectedIndex;
                    int PCAderivkind = this.myDerivativeKindPCA.SelectedIndex;
                    int PCAderiv = (int)this.myDerivativePCA.Value;
                    int PCAgap = (int)this.myGapPCA.Value;
                    int PCAsmooth = (int)this.mySmoothPCA.Value;
                    int PCAsmooth2 = (int)this.mySmooth2PCA.Value;
                    int PCAskip = (int)mySkipPCA.Value + 1;

                    int npts = spc.nw1;
                    mscmean = null;

                    if (PCAscatter == 2) PCAscatter = 102;
                    else if (PCAscatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (PCAEMSCFileList.SelectedIndex >= 0)
                        {
                            sname = PCAEMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == PCAEMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            PCAscatter = 4;
                        }
                    }

                    // Mean mean spectrum
                    else if (PCAscatter == 8) // alternatively get the "mean mean spectrum" from the current spectra
                    {
                        this.mscmean = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.mscmean[j] = this.mscmean[j] + spc.l_spect[i, j];
                            }
                            this.mscmean[j] = this.mscmean[j] / spc.ns;
                        }

                        this.emsc_vector = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.emsc_vector[j] = this.emsc_vector[j] + ((spc.l_spect[i, j] - this.mscmean[j]) * (spc.l_spect[i, j] - this.mscmean[j]));
                            }
                            this.emsc_vector[j] = (float)Math.Sqrt(this.emsc_vector[j] / (spc.ns - 1));
                        }
                    }
                    float[,] sprect;

                    PCASpectraDock.Height = 0;
                    int ns = spc.ns;
                    int nw = spc.nw;
                    // This is the same 200-spectrum display cap as in the MLR tab.
                    if (ns * spc.nw > 200000)
                    {
                        ns = Math.Min(ns, 200);
                        PCASpectraDock.Height = 40;
                    }
                    float[,] spect = new float[ns, spc.nw];
                    for (int i = 0; i < ns; i++)
                    {
                        for (int j = 0; j < spc.nw; j++)
                        {
                            if (spc.l_spect[i, j] < 0)
                            {
                                continue;
                            }
                            // As in MLR, negatives stay 0, and the rest are raised to the
                            // myPCASquare exponent.
                            spect[i, j] = (float)Math.Pow(spc.l_spect[i, j], (float)myPCASquare.Value);
                        }
                    }

                    // PCA has a single pretreatment stage, so its offsets come from this one call.
                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    sprect = pretreat(spect, ns, nw, PCAscatter, PCAderivkind, PCAderiv, PCAgap, PCAsmooth, PCAsmooth2, 0, null, emsc_vector, npts);
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;
                    nw = spc.nw;

                    int m1 = 0;
                    for (var i = 0; i < nw; i++)
                    {
                        if (i % PCAskip == 0)
                        {
                            m1++;
                        }
                    }
                    tspect = new float[ns, m1];
                    for (int i = 0; i < ns; i++)
                    {
                        var j = 0;
                        while (j < m1)
                        {

                            tspect[i, j] = sprect[i, j * PCAskip];
                            j++;
                        }
                    }
                    PaintOnCanvas(myPCASpectraPlot, ns, m1, (float)spc.sw, (float)spc.ew);
                    if (nmPCAc1.ActualWidth > 95) myPCASlider.Width = nmPCAc1.ActualWidth - 95;
                    if (nmPCAc1.ActualWidth > 95) myPCASlider1.Width = nmPCAc1.ActualWidth - 95;
                    if (nmPCAc1.ActualWidth > 95) myPCASlider2.Width = nmPCAc1.ActualWidth - 95;
                }

                else if (currentTab != null && currentTab.Name == "myTabPLSSpectra") // PLS
                {
                    int PLSscatter = this.myPLSScatterCorrection.SelectedIndex;
                    int PLS2scatter = this.myPLS2ScatterCorrection.SelectedIndex;
                    // Only the PLS and DA tabs pass a signal-correction index to pretreat; the
                    // other tabs pass 0 in that position.
                    int PLSsignal = this.myPLSSignalCorrection.SelectedIndex;
                    int PLS2signal = this.myPLS2SignalCorrection.SelectedIndex;
                    int PLSderivkind = this.myPLSDerivativeKind.SelectedIndex;
                    int PLSderiv = (int)this.myPLSDerivative.Value;
                    int PLSgap = (int)this.myPLSGap.Value;
                    int PLSsmooth = (int)this.myPLSSmooth.Value;
                    int PLSsmooth2 = (int)this.myPLSSmooth2.Value;
                    int PLS2derivkind = this.myPLS2DerivativeKind.SelectedIndex;
                    int PLS2deriv = (int)this.myPLS2Derivative.Value;
                    int PLS2gap = (int)this.myPLS2Gap.Value;
                    int PLS2smooth = (int)this.myPLS2Smooth.Value;
                    int PLS2smooth2 = (int)this.myPLS2Smooth2.Value;
                    int PLSskip = (int)(myPLSSkip.Value + 1);
                    int npts = spc.nw1;
                    float ms = 1;
                    ms = (float)myPLSSquare.Value;
                    mscmean = null;

                    // IsChecked is a nullable bool, so only an explicit false neutralises the
                    // second stage; a null state keeps the second-stage settings. With scatter and
                    // derivative kind both 0, the second pretreat below is skipped. The second
                    // EMSC lookup and its warning are skipped as well.
                    if (Spectra2PretLbL.IsChecked == false)
                    {
                        PLS2scatter = 0;
                        PLS2derivkind = 0;
                        PLS2deriv = 0;
                        PLS2gap = 0;
                        PLS2smooth = 1;
                        PLS2smooth2 = 1;
                    }

                    if (PLSscatter == 2) PLSscatter = 102;
                    else if (PLSscatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (PLSEMSCFileList.SelectedIndex >= 0)
                        {
                            sname = PLSEMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == PLSEMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found or not selected: MSC instead of EMSC");
                            PLSscatter = 4;
                        }
                    }
                    // Mean mean spectrum
                    else if (PLSscatter == 8) // alternatively get the "mean mean spectrum" from the current spectra
                    {
                        this.mscmean = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.mscmean[j] = this.mscmean[j] + spc.l_spect[i, j];
                            }
                            this.mscmean[j] = this.mscmean[j] / spc.ns;
                        }

                        this.emsc_vector = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.emsc_vector[j] = this.emsc_vector[j] + ((spc.l_spect[i, j] - this.mscmean[j]) * (spc.l_spect[i, j] - this.mscmean[j]));
                            }
                            this.emsc_vector[j] = (float)Math.Sqrt(this.emsc_vector[j] / (spc.ns - 1));
                        }
                    }

                    if (PLS2scatter == 2) PLS2scatter = 102;
                    else if (PLS2scatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (PLS2EMSCFileList.SelectedIndex >= 0)
                        {
                            sname = PLS2EMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == PLS2EMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector2 = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector2[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            PLS2scatter = 4;
                        }
                    }

                    float[,] xx = null;

                    int ns = spc.ns;
                    int nw = spc.nw;
                    PLSSpectraDock.Height = 0;
                    // This is the same 200-spectrum display cap as in the MLR tab.
                    if (ns * nw > 200000)
                    {
                        ns = Math.Min(ns, 200);
                        PLSSpectraDock.Height = 40;
                    }
                    float[,] spect = new float[ns, nw];

                    for (int i = 0; i < ns; i++)
                    {
                        for (int j = 0; j < nw; j++)
                        {
                            spect[i, j] = (float)Math.Pow(spc.l_spect[i, j], ms);
                        }
                    }

                    xx = new float[ns, nw];

                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    xx = pretreat(spect, ns, nw, PLSscatter, PLSderivkind, PLSderiv, PLSgap, PLSsmooth, PLSsmooth2, PLSsignal, null, emsc_vector, npts);
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;

                    if (PLS2scatter > 0 || PLS2derivkind > 0)
                    {
                        // As in MLR, the index-8 statistics for the second stage come from the
                        // first-pass output over the reduced ns rows.
                        if (PLS2scatter == 8)
                        {
                            this.mscmean = new float[spc.nw];
                            for (var j = 0; j < spc.nw; j++)
                            {
                                for (var i = 0; i < ns; i++)
                                {
                                    this.mscmean[j] = this.mscmean[j] + xx[i, j];
                                }
                                this.mscmean[j] = this.mscmean[j] / ns;
                            }
                            this.emsc_vector2 = new float[spc.nw];
                            for (var j = 0; j < spc.nw; j++)
                            {
                                for (var i = 0; i < ns; i++)
                                {
                                    this.emsc_vector2[j] = this.emsc_vector2[j] + ((xx[i, j] - this.mscmean[j]) * (xx[i, j] - this.mscmean[j]));
                                }
                                this.emsc_vector2[j] = (float)Math.Sqrt(this.emsc_vector2[j] / (ns - 1));
                            }
                        }

                        // Array assignment shares the reference, so from here on emsc_vector and
                        // emsc_vector2 name the same array. Anything that reads emsc_vector later
                        // sees the second-pass reference vector, not the one loaded for the first
                        // pass.
                        if (PLSscatter == 5 || PLS2scatter == 8) this.emsc_vector = this.emsc_vector2;
                        xx = pretreat(xx, ns, nw, PLS2scatter, PLS2derivkind, PLS2deriv, PLS2gap, PLS2smooth, PLS2smooth2, PLS2signal, null, emsc_vector2, spc.nw1);
                        nmdl.ppreoffset += nmdl.preoffset;
                        nmdl.ppostoffset += nmdl.postoffset;
                    }

                    int m1 = 0;
                    for (var i = 0; i < nw; i++)
                    {
                        if (i % PLSskip == 0)
                        {
                            m1++;
                        }
                    }
                    tspect = new float[ns, m1];
                    for (int i = 0; i < ns; i++)
                    {
                        var j = 0;
                        while (j < m1)
                        {
                            tspect[i, j] = xx[i, j * PLSskip];
                            j++;
                        }
                    }
                    PaintOnCanvas(myPLSSpectraPlot, ns, m1, (float)spc.sw, (float)spc.ew);
                    if (nmPLSc1.ActualWidth > 95) myPLSSlider.Width = nmPLSc1.ActualWidth - 95;
                    if (nmPLSc1.ActualWidth > 95) myPLSSlider1.Width = nmPLSc1.ActualWidth - 95;
                    if (nmPLSc1.ActualWidth > 95) myPLSSlider2.Width = nmPLSc1.ActualWidth - 95;
                }

                else if (currentTab != null && currentTab.Name == "myTabLOCALSpectra") // LOCAL
                {
                    int lscatter = this.mylScatterCorrection.SelectedIndex;
                    // The remap from 4 to 6 happens once, before the remaps below. The fallback to
                    // 4, used when the EMSC series is missing, therefore reaches pretreat as 4,
                    // not 6.
                    if (lscatter == 4) lscatter = 6; // increased from 4 to 6
                    int lderivkind = this.mylDerivativeKind.SelectedIndex;
                    int lderiv = (int)this.mylDerivative.Value;
                    int lgap = (int)this.mylGap.Value;
                    int lsmooth = (int)this.mylSmooth.Value;
                    int lsmooth2 = (int)this.mylSmooth2.Value;
                    int lskip = (int)(mylSkip.Value + 1);
                    int npts = spc.nw1;
                    mscmean = null;
                    if (lscatter == 2) lscatter = 102;
                    else if (lscatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (lEMSCFileList.SelectedIndex >= 0)
                        {
                            sname = lEMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == lEMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            lscatter = 4;
                        }
                    }
                    // Mean mean spectrum
                    else if (lscatter == 8) // alternatively get the "mean mean spectrum" from the current spectra
                    {
                        this.mscmean = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.mscmean[j] = this.mscmean[j] + spc.l_spect[i, j];
                            }
                            this.mscmean[j] = this.mscmean[j] / spc.ns;
                        }

                        this.emsc_vector = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.emsc_vector[j] = this.emsc_vector[j] + ((spc.l_spect[i, j] - this.mscmean[j]) * (spc.l_spect[i, j] - this.mscmean[j]));
                            }
                            this.emsc_vector[j] = (float)Math.Sqrt(this.emsc_vector[j] / (spc.ns - 1));
                        }
                    }

                    float[,] lspect;
                    LOCALSpectraDock.Height = 0;
                    int ns = spc.ns;
                    // This is the same 200-spectrum display cap as in the MLR tab.
                    if (ns * spc.nw > 200000)
                    {
                        ns = Math.Min(ns, 200);
                        LOCALSpectraDock.Height = 40;
                    }

                    // LOCAL copies the raw values without the power transform that MLR, PCA, PLS
                    // and DA apply.
                    float[,] npect = new float[ns, spc.nw];
                    for (int i = 0; i < ns; i++)
                    {
                        for (int j = 0; j < spc.nw; j++)
                        {
                            npect[i, j] = spc.l_spect[i, j];
                        }
                    }
                    lspect = new float[ns, spc.nw];

                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    // With an active PCA or PLS model the raw spectra are shown unchanged. The
                    // offsets below are still copied from nmdl, so in that case they hold whatever
                    // preoffset and postoffset an earlier call left there.
                    if (aktivepcamodel != null || aktiveplsmodel != null)

                        lspect = npect; // do not retreat just display raw
                    else
                        lspect = pretreat(npect, ns, spc.nw, lscatter, lderivkind, lderiv, lgap, lsmooth, lsmooth2, 0, null, emsc_vector, npts);
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;

                    int m1 = 0;
                    for (var i = 0; i < spc.nw; i++)
                    {
                        if (i % lskip == 0)
                        {
                            m1++;
                        }
                    }
                    tspect = new float[ns, m1];
                    for (int i = 0; i < ns; i++)
                    {
                        var j = 0;
                        while (j < m1)
                        {
                            tspect[i, j] = lspect[i, j * lskip];
                            j++;
                        }
                    }
                    PaintOnCanvas(myLOCALSpectraPlot, ns, m1, (float)spc.sw, (float)spc.ew);
                    if (nmLOCALc1.ActualWidth > 95) myLOCALSlider.Width = nmLOCALc1.ActualWidth - 95;
                    if (nmLOCALc1.ActualWidth > 95) myLOCALSlider1.Width = nmLOCALc1.ActualWidth - 95;
                    if (nmLOCALc1.ActualWidth > 95) myLOCALSlider2.Width = nmLOCALc1.ActualWidth - 95;
                }
                else if (currentTab != null && currentTab.Name == "myTabSVMSpectra") // SVM
                {
                    int sscatter = this.mysScatterCorrection.SelectedIndex;
                    int sderivkind = this.mysDerivativeKind.SelectedIndex;
                    int sderiv = (int)this.mysDerivative.Value;
                    int sgap = (int)this.mysGap.Value;
                    int ssmooth = (int)this.mysSmooth.Value;
                    int ssmooth2 = (int)this.mysSmooth2.Value;
                    int sskip = (int)(this.mysSkip.Value + 1);
                    int npts = spc.nw1;
                    mscmean = null;
                    if (sscatter == 2) sscatter = 102;
                    else if (sscatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (sEMSCFileList.SelectedIndex >= 0)
                        {
                            sname = sEMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == sEMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            sscatter = 4;
                        }
                    }
                    // Mean mean spectrum
                    else if (sscatter == 8) // alternatively get the "mean mean spectrum" from the current spectra
                    {
                        this.mscmean = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.mscmean[j] = this.mscmean[j] + spc.l_spect[i, j];
                            }
                            this.mscmean[j] = this.mscmean[j] / spc.ns;
                        }

                        this.emsc_vector = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.emsc_vector[j] = this.emsc_vector[j] + ((spc.l_spect[i, j] - this.mscmean[j]) * (spc.l_spect[i, j] - this.mscmean[j]));
                            }
                            this.emsc_vector[j] = (float)Math.Sqrt(this.emsc_vector[j] / (spc.ns - 1));
                        }
                    }

                    float[,] msvect;
                    SVMSpectraDock.Height = 0;
                    int ns = spc.ns;
                    // This is the same 200-spectrum display cap as in the MLR tab.
                    if (ns * spc.nw > 200000)
                    {
                        ns = Math.Min(ns, 200);
                        this.SVMSpectraDock.Height = 40;
                    }
                    // SVM copies the raw values without a power transform.
                    float[,] spect = new float[ns, spc.nw];
                    for (int i = 0; i < ns; i++)
                    {
                        for (int j = 0; j < spc.nw; j++)
                        {
                            spect[i, j] = spc.l_spect[i, j];
                        }
                    }

                    msvect = new float[ns, spc.nw];

                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    // This is the LOCAL test inverted. Pretreatment runs only when neither a PCA
                    // nor a PLS model is active. Otherwise the raw copy is shown, and the offsets
                    // below take the values already in nmdl.
                    if (aktivepcamodel == null && aktiveplsmodel == null)
                        msvect = pretreat(spect, ns, spc.nw, sscatter, sderivkind, sderiv, sgap, ssmooth, ssmooth2, 0, null, emsc_vector, npts);


                    else
                        msvect = spect;
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;

                    int m1 = 0;
                    for (var i = 0; i < spc.nw; i++)
                    {
                        if (i % sskip == 0)
                        {
                            m1++;
                        }

                    }
                    tspect = new float[ns, m1];
                    for (int i = 0; i < ns; i++)
                    {
                        var j = 0;
                        while (j < m1)
                        {
                            tspect[i, j] = msvect[i, j * sskip];
                            j++;
                        }
                    }

                    PaintOnCanvas(mySVMSpectraPlot, ns, m1, (float)spc.sw, (float)spc.ew);
                    if (nmSVMc1.ActualWidth > 95) mySVMSlider.Width = nmSVMc1.ActualWidth - 95;
                    if (nmSVMc1.ActualWidth > 95) mySVMSlider1.Width = nmSVMc1.ActualWidth - 95;
                    if (nmSVMc1.ActualWidth > 95) mySVMSlider2.Width = nmSVMc1.ActualWidth - 95;
                }
                else if (currentTab != null && currentTab.Name == "myTabANNSpectra") // ANN
                {
                    int annscatter = this.myANNScatterCorrection.SelectedIndex;
                    int annderivkind = this.myANNDerivativeKind.SelectedIndex;
                    int annderiv = (int)this.myANNDerivative.Value;
                    int anngap = (int)this.myANNGap.Value;
                    int annsmooth = (int)this.myANNSmooth.Value;
                    int annsmooth2 = (int)this.myANNSmooth2.Value;
                    int annskip = (int)(myANNSkip.Value + 1);
                    int npts = spc.nw1;
                    mscmean = null;
                    if (annscatter == 2) annscatter = 102;
                    else if (annscatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (ANNEMSCFileList.SelectedIndex >= 0)
                        {
                            sname = ANNEMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == ANNEMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            annscatter = 4;
                        }
                    }
                    // Mean mean spectrum
                    else if (annscatter == 8) // alternatively get the "mean mean spectrum" from the current spectra
                    {
                        this.mscmean = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.mscmean[j] = this.mscmean[j] + spc.l_spect[i, j];
                            }
                            this.mscmean[j] = this.mscmean[j] / spc.ns;
                        }

                        this.emsc_vector = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.emsc_vector[j] = this.emsc_vector[j] + ((spc.l_spect[i, j] - this.mscmean[j]) * (spc.l_spect[i, j] - this.mscmean[j]));
                            }
                            this.emsc_vector[j] = (float)Math.Sqrt(this.emsc_vector[j] / (spc.ns - 1));
                        }
                    }


                    float[,] mpect;
                    ANNSpectraDock.Height = 0;
                    int ns = spc.ns;
                    // This is the same 200-spectrum display cap as in the MLR tab.
                    if (ns * spc.nw > 200000)
                    {
                        ns = Math.Min(ns, 200);
                        ANNSpectraDock.Height = 40;
                    }

                    // ANN copies the raw values without a power transform.
                    float[,] cpect = new float[ns, spc.nw];
                    for (int i = 0; i < ns; i++)
                    {
                        for (int j = 0; j < spc.nw; j++)
                        {
                            cpect[i, j] = spc.l_spect[i, j];
                        }
                    }

                    mpect = new float[ns, spc.nw];

                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    // As in the SVM tab, pretreat runs only when no PCA or PLS model is active;
                    // otherwise the raw copy is shown.
                    if (aktivepcamodel == null && aktiveplsmodel == null)
                        mpect = pretreat(cpect, ns, spc.nw, annscatter, annderivkind, annderiv, anngap, annsmooth, annsmooth2, 0, null, emsc_vector, npts);
                    else
                        mpect = cpect;
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;

                    int m1 = 0;
                    for (var i = 0; i < spc.nw; i++)
                    {
                        if (i % annskip == 0)
                        {
                            m1++;
                        }
                    }
                    tspect = new float[ns, m1];
                    for (int i = 0; i < ns; i++)
                    {
                        var j = 0;
                        while (j < m1)
                        {
                            tspect[i, j] = mpect[i, j * annskip];
                            j++;
                        }
                    }
                    PaintOnCanvas(myANNSpectraPlot, ns, m1, (float)spc.sw, (float)spc.ew);
                    if (nmANNc1.ActualWidth > 95) myANNSlider.Width = nmANNc1.ActualWidth - 95;
                    if (nmANNc1.ActualWidth > 95) myANNSlider1.Width = nmANNc1.ActualWidth - 95;
                    if (nmANNc1.ActualWidth > 95) myANNSlider2.Width = nmANNc1.ActualWidth - 95;
                }
                else if (currentTab != null && currentTab.Name == "myTabDASpectra") // DA
                {
                    int DAscatter = this.myDAScatterCorrection.SelectedIndex;
                    int DA2scatter = this.myDA2ScatterCorrection.SelectedIndex;
                    int DAsignalcorr = this.myDASignalCorrection.SelectedIndex;
                    int DA2signalcorr = this.myDA2SignalCorrection.SelectedIndex;
                    int DAderivkind = this.myDADerivativeKind.SelectedIndex;
                    int DAderiv = (int)this.myDADerivative.Value;
                    int DAgap = (int)this.myDAGap.Value;
                    int DAsmooth = (int)this.myDASmooth.Value;
                    int DAsmooth2 = (int)this.myDASmooth2.Value;
                    int DA2derivkind = this.myDA2DerivativeKind.SelectedIndex;
                    int DA2deriv = (int)this.myDA2Derivative.Value;
                    int DA2gap = (int)this.myDA2Gap.Value;
                    int DA2smooth = (int)this.myDA2Smooth.Value;
                    int DA2smooth2 = (int)this.myDA2Smooth2.Value;
                    int DAskip = (int)(myDASkip.Value + 1);
                    int npts = spc.nw1;
                    float ms = 1;
                    ms = (float)myDASquare.Value;
                    mscmean = null;

                    // As in the PLS branch, only an explicit false neutralises the second stage.
                    // The zeroed scatter and derivative kind keep the second pretreat from
                    // running.
                    if (DASpectra2PretLbL.IsChecked == false)
                    {
                        DA2scatter = 0;
                        DA2derivkind = 0;
                        DA2deriv = 0;
                        DA2gap = 0;
                        DA2smooth = 1;
                        DA2smooth2 = 1;
                    }
                    if (DAscatter == 2) DAscatter = 102;
                    else if (DAscatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (DAEMSCFileList.SelectedIndex >= 0)
                        {
                            sname = DAEMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == DAEMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found or not selected: MSC instead of EMSC");
                            DAscatter = 4;
                        }
                    }
                    // Mean mean spectrum
                    else if (DAscatter == 8) // alternatively get the "mean mean spectrum" from the current spectra
                    {
                        this.mscmean = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.mscmean[j] = this.mscmean[j] + spc.l_spect[i, j];
                            }
                            this.mscmean[j] = this.mscmean[j] / spc.ns;
                        }

                        this.emsc_vector = new float[spc.nw];
                        for (var j = 0; j < spc.nw; j++)
                        {
                            for (var i = 0; i < spc.ns; i++)
                            {
                                this.emsc_vector[j] = this.emsc_vector[j] + ((spc.l_spect[i, j] - this.mscmean[j]) * (spc.l_spect[i, j] - this.mscmean[j]));
                            }
                            this.emsc_vector[j] = (float)Math.Sqrt(this.emsc_vector[j] / (spc.ns - 1));
                        }
                    }

                    if (DA2scatter == 2) DA2scatter = 102;
                    else if (DA2scatter == 5)
                    {
                        // get the vector from def MSC file
                        int ipos = -1;
                        string sname = "";

                        if (DA2EMSCFileList.SelectedIndex >= 0)
                        {
                            sname = DA2EMSCFileList.SelectedItem.ToString();
                            for (int j = 0; j < series.Count; j++)
                            {
                                if (series.ElementAt(j).Name == DA2EMSCFileList.SelectedItem.ToString())
                                    ipos = j;
                            }
                        }
                        if (ipos > -1)
                        {
                            var sp0 = Serie2spc(series.ElementAt(ipos));
                            emsc_vector2 = new float[sp0.nw];
                            for (var j = 0; j < sp0.nw; j++)
                            {
                                emsc_vector2[j] = sp0.l_spect[0, j];
                            }
                        }

                        else
                        {
                            OnWarning("Sample set " + sname + " not found: MSC instead of EMSC");
                            DA2scatter = 4;
                        }
                    }

                    float[,] mldspect = null;

                    int ns = spc.ns;
                    int nw = spc.nw;
                    DASpectraDock.Height = 0;
                    // This is the same 200-spectrum display cap as in the MLR tab.
                    if (ns * nw > 200000)
                    {
                        ns = Math.Min(ns, 200);
                        DASpectraDock.Height = 40;
                    }
                    float[,] spect = new float[ns, nw];

                    for (int i = 0; i < ns; i++)
                    {
                        for (int j = 0; j < nw; j++)
                        {
                            spect[i, j] = (float)Math.Pow(spc.l_spect[i, j], ms);
                        }
                    }

                    mldspect = new float[ns, nw];

                    nmdl.ppreoffset = 0;
                    nmdl.ppostoffset = 0;
                    // npts holds spc.nw1 in the other branches; here the same value is passed
                    // directly.
                    mldspect = pretreat(spect, ns, nw, DAscatter, DAderivkind, DAderiv, DAgap, DAsmooth, DAsmooth2, DAsignalcorr, null, emsc_vector, spc.nw1);
                    nmdl.ppreoffset = nmdl.preoffset;
                    nmdl.ppostoffset = nmdl.postoffset;

                    // new deriv + scatter for DA
                    if (DA2scatter > 0 || DA2derivkind > 0)
                    {
                        // As in MLR, the index-8 statistics for the second stage come from the
                        // first-pass output over the reduced ns rows.
                        if (DA2scatter == 8)
                        {
                            this.mscmean = new float[spc.nw];
                            for (var j = 0; j < spc.nw; j++)
                            {
                                for (var i = 0; i < ns; i++)
                                {
                                    this.mscmean[j] = this.mscmean[j] + mldspect[i, j];
                                }
                                this.mscmean[j] = this.mscmean[j] / ns;
                            }
                            this.emsc_vector2 = new float[spc.nw];
                            for (var j = 0; j < spc.nw; j++)
                            {
                                for (var i = 0; i < ns; i++)
                                {
                                    this.emsc_vector2[j] = this.emsc_vector2[j] + ((mldspect[i, j] - this.mscmean[j]) * (mldspect[i, j] - this.mscmean[j]));
                                }
                                this.emsc_vector2[j] = (float)Math.Sqrt(this.emsc_vector2[j] / (ns - 1));
                            }
                        }

                        // This is the same aliasing as in the PLS branch. After this line
                        // emsc_vector and emsc_vector2 refer to one array, the second-pass vector.
                        if (DAscatter == 5 || DA2scatter == 8) this.emsc_vector = this.emsc_vector2;
                        mldspect = pretreat(mldspect, ns, nw, DA2scatter, DA2derivkind, DA2deriv, DA2gap, DA2smooth, DA2smooth2, DA2signalcorr, null, emsc_vector2, spc.nw1);
                        nmdl.ppreoffset += nmdl.preoffset;
                        nmdl.ppostoffset += nmdl.postoffset;
                    }

                    int m1 = 0;
                    for (var i = 0; i < nw; i++)
                    {
                        if (i % DAskip == 0)
                        {
                            m1++;
                        }
                    }
                    tspect = new float[ns, m1];
                    for (int i = 0; i < ns; i++)
                    {
                        var j = 0;
                        while (j < m1)
                        {
                            tspect[i, j] = mldspect[i, j * DAskip];
                            j++;
                        }
                    }
                    PaintOnCanvas(myDASpectraPlot, ns, m1, (float)spc.sw, (float)spc.ew);
                    if (nmDAc1.ActualWidth > 95) myDASlider.Width = nmDAc1.ActualWidth - 95;
                    if (nmDAc1.ActualWidth > 95) myDASlider1.Width = nmDAc1.ActualWidth - 95;
                    if (nmDAc1.ActualWidth > 95) myDASlider2.Width = nmDAc1.ActualWidth - 95;
                }
            }

            // SelectionChanged is a bubbling routed event, so marking it handled keeps it from
            // reaching handlers on ancestor elements. This runs for every sender, including ones
            // that are not a TabControl.
            if (args != null)
            {
                args.Handled = true;
            }
        }
    }
}

#pragma warning restore 1591
