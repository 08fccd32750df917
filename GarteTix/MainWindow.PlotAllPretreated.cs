/*
 * Handles every "plot all" button across the modelling tabs, which all share this click handler:
 * the sending button's name picks the tab, and its controls supply the pretreatment settings. The
 * loaded spectra in spc go through pretreat once, or twice when a second stage is set. The offsets
 * found in nmdl after each pass are summed into ppreoffset and ppostoffset. Every skipF-th channel
 * of the result goes into the shared tspect field, and PaintOnCanvas draws it on that tab's plot.
 * The PLS and DA branches can first load an EMSC reference vector from a named sample set.
 */
using System.Linq;
using Newtonsoft.Json;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace GarteTix
{
   public partial class MainWindow : MetroWindow    
    {
	   /// <summary>
	   /// The method has one branch per tab. Each branch follows the same order: read settings,
	   /// clear mscmean, pretreat, decimate into tspect, paint, then resize the sliders.
	   /// PaintOnCanvas is called after tspect is rebuilt, with the new column count nws1, so the
	   /// plot and the array agree on size.
	   /// </summary>
	   private void OnPlotAll(object sender, RoutedEventArgs args) 
        {
                
            // Senders that are not Buttons, or whose Name matches none of the branches, do no
            // work, but the event is still marked handled at the end.
            if (sender is Button){

				// Branch for the MLR tab. It reads two sets of pretreatment controls: the first
				// stage from the myMLR* controls and the second stage from the myMLR2* controls.
				if ((sender as Button).Name == "MLRPlotAll") {    
                    int scatterCorrection = myMLRScatterCorrection.SelectedIndex;
					int scatterCorrection2 = myMLR2ScatterCorrection.SelectedIndex;		
					int derivativeKind = myMLRDerivativeKind.SelectedIndex;
					// Numeric control values are cast to double and then truncated toward zero, so
					// a value of 2.7 becomes 2.
					int derivative = (int)(double)myMLRDerivative.Value;
					int gap = (int)(double)myMLRGap.Value;
					int smooth = (int)(double)myMLRSmooth.Value;
					int smooth2 = (int)(double)myMLRSmooth2.Value;
					int derivative2Kind = myMLR2DerivativeKind.SelectedIndex;
					int derivative2 = (int)(double)myMLR2Derivative.Value;
					int gap2 = (int)(double)myMLR2Gap.Value;
					int smooth2b = (int)(double)myMLR2Smooth.Value;
					int smooth2b2 = (int)(double)myMLR2Smooth2.Value;
					// The skip setting is turned into a stride by adding one. A skip of 0 gives
					// skipF 1, which keeps every channel; a skip of 2 gives skipF 3, which keeps
					// channels 0, 3, 6 and so on. The stride is at least 1 as long as the skip
					// value is not negative, which the modulo and the multiply below rely on.
					int skipF=(int)((double)myMLRSkip.Value+1);
					int nw1 = spc.nw1;
                    // mscmean is cleared before pretreating, so no value from an earlier run on
                    // any tab is carried into this one.
                    mscmean = null;
					float[,] tspect1c = null;
                    bool negative = false;

			        MLRSpectraDock.Height = 0;

					int nss = spc.ns;
					int nws = spc.nw;
                    // The first pass works on a fresh copy of spc.l_spect, sized ns by nw, instead
                    // of the live array.
                    float[,] wspect = new float[nss, nws];

					for (int i1 = 0; i1 < nss; i1++)
						for (int i2 = 0; i2 < nws; i2++)
							wspect[i1, i2] = spc.l_spect[i1, i2];

                    tspect1c = new float[nss, nws];
					// The accumulated offsets are zeroed first, because the lines after each
					// pretreat pass add to them. Skipping this step would carry offsets over from
					// a previous plot.
					nmdl.ppreoffset = 0;
					nmdl.ppostoffset = 0;
					// This is the first pass, with signal correction fixed at 0 and emsc_vector as
					// currently held. This branch does not reload the EMSC reference, so it uses
					// whatever vector an earlier PLS or DA run left behind.
					tspect1c= pretreat(wspect, nss, nws, scatterCorrection, derivativeKind, derivative, gap, smooth, smooth2, 0, null, emsc_vector, nw1);
					// The offsets found in nmdl after the first pass become the starting totals.
					nmdl.ppreoffset = nmdl.preoffset ;
					nmdl.ppostoffset = nmdl.postoffset;
					// A second pass runs only when the second stage has a scatter correction or a
					// derivative kind other than index 0. Otherwise the first-pass result is
					// plotted as is.
					if (scatterCorrection2 > 0 || derivative2Kind > 0 ) {
						// The second pass takes the first pass's output as its input, so the two
						// stages compose. Its offsets are added to the totals rather than
						// replacing them.
						tspect1c = pretreat(tspect1c, nss, nws, scatterCorrection2, derivative2Kind, derivative2, gap2, smooth2b, smooth2b2, 0, null, emsc_vector2, nw1);
						nmdl.ppreoffset += nmdl.preoffset;
						nmdl.ppostoffset += nmdl.postoffset;
					}
			
					if (negative) {
                        tspect1c = new float[nss, spc.nw];
                        float[,] single_spect = new float[nss, spc.nw];
						for (int i1 = 0; i1 < nss; i1++)
							for (int i2 = 0; i2 < spc.nw; i2++)
								single_spect[i1, i2] = spc.l_spect[i1, i2];
						DialogManager.ShowMessageAsync(this, "Information",
                          "Negative spectrum value" +
                          "\r\nNo augmentation possible.");
						nmdl.ppreoffset = 0;
						nmdl.ppostoffset = 0;
						tspect1c = pretreat(single_spect, nss, spc.nw, scatterCorrection, derivativeKind, derivative, gap, smooth, smooth2, 0, null, emsc_vector, spc.nw1);
						nmdl.ppreoffset = nmdl.preoffset;
						nmdl.ppostoffset = nmdl.postoffset;
						if (scatterCorrection2 > 0 || derivative2Kind > 0 ) {
							tspect1c = pretreat(tspect1c, nss, nws, scatterCorrection2, derivative2Kind, derivative2, gap2, smooth2b, smooth2b2, 0, null, emsc_vector2, spc.nw1);
							nmdl.ppreoffset += nmdl.preoffset;
							nmdl.ppostoffset += nmdl.postoffset;
						}
						nws = spc.nw;
						negative = false;
					}

                    // nws1 counts the channel indices in 0..nws-1 that are divisible by skipF,
                    // which equals nws divided by skipF, rounded up. For example, nws 10 and skipF
                    // 3 keep indices 0, 3, 6 and 9, so nws1 is 4.
                    int nws1=0;
                    for (int i1 = 0; i1 < nws; i1++) { if (i1 % (skipF) == 0) nws1++; }
                    tspect = new float[nss, nws1];
                    // Each row copies source column i2*skipF into column i2 of tspect. The largest
                    // source index is (nws1-1)*skipF, which is always below nws, so the reads stay
                    // inside tspect1c.
                    for (int i1 = 0; i1 < nss; i1++) {int i3=0;
                    for (int i2 = 0; i2 < nws1; i2++) 
                    { tspect[i1,i3] = tspect1c[i1,i2*(skipF)]; i3++; }
                    }
                    
                    // The plot view is looked up by name and cast to OxyPlot's WPF PlotView.
                    // PaintOnCanvas receives the sample count, the reduced channel count and
                    // spc.sw and spc.ew as floats.
                    PaintOnCanvas((OxyPlot.Wpf.PlotView)this.FindName("myMLRSpectraPlot"),
                        nss,nws1,(float)spc.sw, (float)spc.ew);
                    //To prevent slider's redefinition that messes everything up
                    if (nmMLRc1.ActualWidth > 95) myMLRSlider.Width = nmMLRc1.ActualWidth - 95;
                    // Each slider is set 95 units narrower than the container's current width, so
                    // a 400-wide container gives 305-wide sliders. When the container is 95 or
                    // narrower, the sliders keep their old width instead of getting a non-positive
                    // one.
                    if (nmMLRc1.ActualWidth > 95) myMLRSlider1.Width = nmMLRc1.ActualWidth - 95;
                    if (nmMLRc1.ActualWidth > 95) myMLRSlider2.Width = nmMLRc1.ActualWidth - 95;


				} else if ((sender as Button).Name=="PCAPlotAll") {
					// Branch for the PCA tab. It has a single pretreatment stage, with no second
					// pass and no signal correction, and it uses the myXxxPCA controls.
					int scatterCorrection = myScatterCorrectionPCA.SelectedIndex;
					int derivativeKind = myDerivativeKindPCA.SelectedIndex;
					int derivative = (int)(double)myDerivativePCA.Value;
					int gap = (int)(double)myGapPCA.Value;
					int smooth = (int)(double)mySmoothPCA.Value;
					int smooth2 = (int)(double)mySmooth2PCA.Value;
                    // kappaF is the channel stride for this tab, worked out from the skip control
                    // the same way as skipF: skip value plus one.
                    int kappaF = (int)((double)mySkipPCA.Value)+1;
                    int nw1 = spc.nw1;

					mscmean = null;
                    PCASpectraDock.Height = 0;
					int nws = spc.nw;
					int nss = spc.ns;
					bool negative = false;
                    float[,] tspect1c = new float[nss, spc.nw];
					
                    float[,] wspect = new float[nss, spc.nw];
					for (int i1 = 0; i1 < nss; i1++)
						for (int i2 = 0; i2 < spc.nw; i2++)
							wspect[i1, i2] = spc.l_spect[i1, i2];

					// Same offset handling as the other tabs: zero the totals, run one pass, then
					// copy nmdl's offsets into the totals.
					nmdl.ppreoffset = 0;
					nmdl.ppostoffset = 0;
					tspect1c = pretreat(wspect, nss, nws, scatterCorrection, derivativeKind,
						derivative, gap, smooth, smooth2, 0, null, emsc_vector, nw1);
					nmdl.ppreoffset = nmdl.preoffset ;
					nmdl.ppostoffset = nmdl.postoffset;

					nws = spc.nw;
					if (negative) {
                        tspect1c = new float[spc.ns, spc.nw];
                         float[,] single_spect = new float[spc.ns, spc.nw];
						for (int i1 = 0; i1 < spc.ns; i1++)
							for (int i2 = 0; i2 < spc.nw; i2++)
								single_spect[i1, i2] = spc.l_spect[i1, i2];
                        DialogManager.ShowMessageAsync(this, "Information",
                          "Negative spectrum value" +
                          "\r\nNo augmentation possible.");
						nmdl.ppreoffset = 0;
						nmdl.ppostoffset = 0;
						tspect1c = pretreat(single_spect, spc.ns, spc.nw, scatterCorrection, derivativeKind,
							derivative, gap, smooth, smooth2, 0, null, emsc_vector, spc.nw1);
						nmdl.ppreoffset = nmdl.preoffset ;
						nmdl.ppostoffset = nmdl.postoffset;

						nws = spc.nw;
						negative = false;
					}
					//Need to copy selected channels in tspect
                    int nws1=0;
                    // The channel count here uses nws, which was reset to spc.nw just above, so it
                    // matches the width of tspect1c.
                    for (int i1 = 0; i1 < nws; i1++) { if (i1 % (kappaF) == 0) nws1++; }
                    tspect = new float[nss, nws1];
                    for (int i1 = 0; i1 < nss; i1++) {int i3=0;
                    for (int i2 = 0; i2 < nws1; i2++) 
                    { tspect[i1,i3] = tspect1c[i1,i2*(kappaF)]; i3++; }
                    }
                    // The PCA tab is painted and its three sliders are resized exactly as on the
                    // MLR tab.
                    PaintOnCanvas((OxyPlot.Wpf.PlotView)this.FindName("myPCASpectraPlot"),
                        nss,nws1,(float)spc.sw, (float)spc.ew);
                    //To prevent slider's redefinition that messes everything up
                    if (nmPCAc1.ActualWidth > 95) myPCASlider.Width = nmPCAc1.ActualWidth - 95;
                    if (nmPCAc1.ActualWidth > 95) myPCASlider1.Width = nmPCAc1.ActualWidth - 95;
                    if (nmPCAc1.ActualWidth > 95) myPCASlider2.Width = nmPCAc1.ActualWidth - 95;

				} else if ((sender as Button).Name=="PLSPlotAll") {
					// Branch for the PLS tab. It adds signal-correction indices iSC and iSC2 for
					// the two stages, and it can load EMSC reference spectra from a selected
					// sample set.
					int iS1 = myPLSScatterCorrection.SelectedIndex;
					int iS2 = myPLS2ScatterCorrection.SelectedIndex;
					int iSC = myPLSSignalCorrection.SelectedIndex;
					int iSC2 = myPLS2SignalCorrection.SelectedIndex;
					int derivativeKind = myPLSDerivativeKind.SelectedIndex;
					int derivative = (int)(double)myPLSDerivative.Value;
					int gap = (int)(double)myPLSGap.Value;
					int smooth = (int)(double)myPLSSmooth.Value;
					int smooth2 = (int)(double)myPLSSmooth2.Value;
					int derivative2Kind = myPLS2DerivativeKind.SelectedIndex;
					int derivative2 = (int)(double)myPLS2Derivative.Value;
					int gap2 = (int)(double)myPLS2Gap.Value;
					int smooth2b = (int)(double)myPLS2Smooth.Value;
					int smooth2b2 = (int)(double)myPLS2Smooth2.Value;
					int skipF=(int)((double)myPLSSkip.Value+1);

					int nw1 = spc.nw1;

					mscmean = null;
					int nws = 0;
            
					int nss = spc.ns;

					// When the second-stage checkbox is cleared, the second-stage settings are
					// overwritten: both kinds are set to 0 and both smoothings to 1. The iS2 > 0
					// || derivative2Kind > 0 test below then fails, so only one pass runs.
					if (Spectra2PretLbL.IsChecked == false) {
						iS2 = 0;
						derivative2Kind = 0;  derivative2 = 0;  gap2 = 0;  smooth2b = 1;  smooth2b2 = 1;
					}
					// Scatter-correction index 5 needs an EMSC reference vector, taken from the
					// sample set whose Name matches the item selected in PLSEMSCFileList.
					if (iS1 == 5) {
						int ifile = -1;
						string message_info = "";
						if (PLSEMSCFileList.SelectedIndex >= 0) {
							message_info = PLSEMSCFileList.SelectedItem.ToString();
							// This is a linear search with no early exit, so if several sets share
							// the selected name, the last match wins.
							for (int i1 = 0; i1 < series.Count; i1++) {
								if (series.ElementAt(i1).Name == PLSEMSCFileList.SelectedItem.ToString())
									ifile = (i1);
							}
						}
						// Only row 0 of the matched set is used as the reference. It becomes
						// emsc_vector, with the length of that set's own channel count.
						if (ifile > -1) {
							Spectra emscfile = Serie2spc(series.ElementAt(ifile));
							emsc_vector = new float[emscfile.nw];
							for (int i2 = 0; i2 < emscfile.nw; i2++)
								emsc_vector[i2] = emscfile.l_spect[0, i2];
						}
						else {
							// When nothing is selected or no name matches, a warning is shown and
							// the first stage falls back to scatter-correction index 4. When
							// nothing is selected, message_info stays empty.
							OnWarning("Sample set " + message_info + " not found: MSC instead of EMSC");
							iS1 = 4;
						}
					}
					// The same lookup is done for the second stage, using PLS2EMSCFileList. On
					// success it fills emsc_vector2; on failure it falls back to index 4 in iS2.
					if (iS2 == 5) {
						int ifile = -1;
						string message_info = "";
						if (PLS2EMSCFileList.SelectedIndex >= 0) {
							message_info = PLS2EMSCFileList.SelectedItem.ToString();
							for (int i1 = 0; i1 < series.Count; i1++) {
								if (series.ElementAt(i1).Name == PLS2EMSCFileList.SelectedItem.ToString())
									ifile = (i1);
							}
						}
						if (ifile > -1) {
							Spectra emscfile = Serie2spc(series.ElementAt(ifile));
							emsc_vector2 = new float[emscfile.nw];
							for (int i2 = 0; i2 < emscfile.nw; i2++)
								emsc_vector2[i2] = emscfile.l_spect[0, i2];
						}
						else {
							OnWarning("Sample set " + message_info + " not found: MSC instead of EMSC");
							iS2 = 4;
						}
					}

					float[,] tspect1 = null;
					bool flag_negativeb = false;
					tspect1 = new float[nss,spc.nw];
					nmdl.ppreoffset = 0;
					nmdl.ppostoffset = 0;
					// Unlike the MLR, PCA, LOCAL, SVM and ANN branches, this pass hands
					// spc.l_spect to pretreat directly rather than a copy, along with signal
					// correction iSC.
					tspect1 = pretreat(spc.l_spect, nss, spc.nw, iS1, derivativeKind,
						derivative, gap, smooth, smooth2, iSC, null, emsc_vector, spc.nw1);
					nmdl.ppreoffset = nmdl.preoffset ;
					nmdl.ppostoffset = nmdl.postoffset;
					// The second pass gets iSC2 and emsc_vector2, and adds its offsets to the
					// running totals.
					if (iS2 > 0 || derivative2Kind > 0 ) {
						tspect1 = pretreat(tspect1, nss, spc.nw, iS2, derivative2Kind,
							derivative2, gap2, smooth2b, smooth2b2, iSC2, null, emsc_vector2, spc.nw1);
						nmdl.ppreoffset += nmdl.preoffset;
						nmdl.ppostoffset += nmdl.postoffset;
					}
					nws = spc.nw;
					if (flag_negativeb) {
						tspect1 = new float[nss, spc.nw];
						DialogManager.ShowMessageAsync(this, "",
							"Negative spectrum value" +
							"\r\nNo augmentation possible.");
						nmdl.ppreoffset = 0;
						nmdl.ppostoffset = 0;
						tspect1 = pretreat(spc.l_spect, nss, spc.nw, iS1, derivativeKind,
							derivative, gap, smooth, smooth2, iSC, null, emsc_vector, spc.nw1);
						nmdl.ppreoffset = nmdl.preoffset;
						nmdl.ppostoffset = nmdl.postoffset;
						if (iS2 > 0 || derivative2Kind > 0 ) {
							tspect1 = pretreat(tspect1, nss, spc.nw, iS2, derivative2Kind,
								derivative2, gap2, smooth2b, smooth2b2, iSC2, null, emsc_vector2, spc.nw1);
							nmdl.ppreoffset += nmdl.preoffset;
							nmdl.ppostoffset += nmdl.postoffset;
						}
						nws = spc.nw;
						flag_negativeb = false;
					}
					// DXS is the number of sample rows copied into tspect; it equals spc.ns, the
					// same as nss.
					int DXS = spc.ns;
					//Need to copy selected channels in tspect
                    PLSSpectraDock.Height = 0;
                    int nws1=0;
                    for (int i1 = 0; i1 < nws; i1++) { if (i1 % (skipF) == 0) nws1++; }
                    tspect = new float[DXS, nws1];
                    for (int i1 = 0; i1 < DXS; i1++) {int i3=0;
                    for (int i2 = 0; i2 < nws1; i2++) 
                    { tspect[i1,i3] = tspect1[i1,i2*(skipF)]; i3++; }
                    }
                    // Painting and slider sizing for the PLS tab use the reduced channel count
                    // nws1 computed above.
                    PaintOnCanvas((OxyPlot.Wpf.PlotView)this.FindName("myPLSSpectraPlot"),
                        DXS,nws1,(float)spc.sw, (float)spc.ew);
                    //To prevent slider's redefinition that messes everything up
                    if (nmPLSc1.ActualWidth > 95) myPLSSlider.Width = nmPLSc1.ActualWidth - 95;
                    if (nmPLSc1.ActualWidth > 95) myPLSSlider1.Width = nmPLSc1.ActualWidth - 95;
                    if (nmPLSc1.ActualWidth > 95) myPLSSlider2.Width = nmPLSc1.ActualWidth - 95;

				} else if ((sender as Button).Name=="LOCALPlotAll") {
					int scatterCorrection = mylScatterCorrection.SelectedIndex;
					// On this tab, list index 4 is passed to pretreat as scatter-correction index
					// 6, so this list's positions do not map one to one onto pretreat's codes.
					if (scatterCorrection == 4) scatterCorrection = 6;
					int derivativeKind = mylDerivativeKind.SelectedIndex;
					int derivative = (int)(double)mylDerivative.Value;
					int gap = (int)(double)mylGap.Value;
					int smooth = (int)(double)mylSmooth.Value;
					int smooth2 = (int)(double)mylSmooth2.Value;
					int skipF=(int)((double)mylSkip.Value+1);

					int nw1 = spc.nw1;
					mscmean = null;
					LOCALSpectraDock.Height = 0;

					int nss = spc.ns;
                    float[,] wspect = new float[nss, spc.nw];
					for (int i1 = 0; i1 < nss; i1++)
						for (int i2 = 0; i2 < spc.nw; i2++)
							wspect[i1, i2] = spc.l_spect[i1, i2];
					float[,] tspect1b = new float[nss, spc.nw];
					nmdl.ppreoffset = 0;
					nmdl.ppostoffset = 0;
					tspect1b = pretreat(wspect, nss, spc.nw, scatterCorrection, derivativeKind,
						derivative, gap, smooth, smooth2, 0, null, emsc_vector, nw1);
					nmdl.ppreoffset = nmdl.preoffset;
					nmdl.ppostoffset = nmdl.postoffset;

					int nws1=0;
                    // The stride is counted over spc.nw, the width of tspect1b. tspect1b is
                    // allocated at that width here, and pretreat's return value then replaces it.
                    for (int i1 = 0; i1 < spc.nw; i1++) { if (i1 % (skipF) == 0) nws1++; }
                    tspect = new float[nss, nws1];
                    for (int i1 = 0; i1 < nss; i1++) {int i3=0;
                    for (int i2 = 0; i2 < nws1; i2++) 
                    { tspect[i1,i3] = tspect1b[i1,i2*(skipF)]; i3++; }
                    }
					PaintOnCanvas((OxyPlot.Wpf.PlotView)this.FindName("myLOCALSpectraPlot"),
						nss,nws1, (float)spc.sw, (float)spc.ew);
                    //To prevent slider's redefinition that messes everything up
                    if (nmLOCALc1.ActualWidth > 95) myLOCALSlider.Width = nmLOCALc1.ActualWidth - 95;
                    if (nmLOCALc1.ActualWidth > 95) myLOCALSlider1.Width = nmLOCALc1.ActualWidth - 95;
                    if (nmLOCALc1.ActualWidth > 95) myLOCALSlider2.Width = nmLOCALc1.ActualWidth - 95;

				} else if ((sender as Button).Name=="SVMPlotAll") {
					// Branch for the SVM tab. Like PCA it has one stage: no signal correction, no
					// EMSC lookup and no second pass.
					int scatterCorrection = mysScatterCorrection.SelectedIndex;
					int derivativeKind = mysDerivativeKind.SelectedIndex;
					int derivative = (int)(double)mysDerivative.Value;
					int gap = (int)(double)mysGap.Value;
					int smooth = (int)(double)mysSmooth.Value;
					int smooth2 = (int)(double)mysSmooth2.Value;
					int skipF=(int)((double)mysSkip.Value+1);
					int nw1 = spc.nw1;
					mscmean = null;
					SVMSpectraDock.Height = 0;

					int nss = spc.ns;
					int nws = spc.nw;
                    float[,] wspect = new float[nss, nws];

					for (int i1 = 0; i1 < nss; i1++)
						for (int i2 = 0; i2 < nws; i2++)
							wspect[i1, i2] = spc.l_spect[i1, i2];

                    float[,] tspect1c = new float[nss, nws];
					nmdl.ppreoffset = 0;
					nmdl.ppostoffset = 0;
					tspect1c = pretreat(wspect, nss, nws, scatterCorrection, derivativeKind,
						derivative, gap, smooth, smooth2, 0, null, emsc_vector, nw1);
					nmdl.ppreoffset = nmdl.preoffset ;
					nmdl.ppostoffset = nmdl.postoffset;

					// Same decimation as the other tabs. For example, nws 7 with skipF 2 keeps
					// columns 0, 2, 4 and 6, so nws1 is 4.
					int nws1=0;
                    for (int i1 = 0; i1 < nws; i1++) { if (i1 % (skipF) == 0) nws1++; }
                    tspect = new float[nss, nws1];
                    for (int i1 = 0; i1 < nss; i1++) {int i3=0;
                    for (int i2 = 0; i2 < nws1; i2++) 
                    { tspect[i1,i3] = tspect1c[i1,i2*(skipF)]; i3++; }
                    }
					PaintOnCanvas((OxyPlot.Wpf.PlotView)this.FindName("mySVMSpectraPlot"),
						nss,nws1, (float)spc.sw, (float)spc.ew);
                    //To prevent slider's redefinition that messes everything up
                    if (nmSVMc1.ActualWidth > 95) mySVMSlider.Width = nmSVMc1.ActualWidth - 95;
                    if (nmSVMc1.ActualWidth > 95) mySVMSlider1.Width = nmSVMc1.ActualWidth - 95;
                    if (nmSVMc1.ActualWidth > 95) mySVMSlider2.Width = nmSVMc1.ActualWidth - 95;

				} else if ((sender as Button).Name=="ANNPlotAll") {
					// Branch for the ANN tab. It follows the same single-stage steps as SVM, with
					// the myANN* controls and its own plot and sliders.
					int scatterCorrection = myANNScatterCorrection.SelectedIndex;
					int derivativeKind = myANNDerivativeKind.SelectedIndex;
					int derivative = (int)(double)myANNDerivative.Value;
					int gap = (int)(double)myANNGap.Value;
					int smooth = (int)(double)myANNSmooth.Value;
					int smooth2 = (int)(double)myANNSmooth2.Value;
					int skipF=(int)((double)myANNSkip.Value+1);
					int nw1 = spc.nw1;
					mscmean = null;
					ANNSpectraDock.Height = 0;

					int nss = spc.ns;
					int nws = spc.nw;
                    float[,] wspect = new float[nss, nws];

					for (int i1 = 0; i1 < nss; i1++)
						for (int i2 = 0; i2 < nws; i2++)
							wspect[i1, i2] = spc.l_spect[i1, i2];

                    float[,] tspect1c = new float[nss, nws];
					nmdl.ppreoffset = 0;
					nmdl.ppostoffset = 0;
					tspect1c = pretreat(wspect, nss, nws, scatterCorrection, derivativeKind,
						derivative, gap, smooth, smooth2, 0, null, emsc_vector, nw1);
					nmdl.ppreoffset = nmdl.preoffset ;
					nmdl.ppostoffset = nmdl.postoffset;

					int nws1=0;
                    for (int i1 = 0; i1 < nws; i1++) { if (i1 % (skipF) == 0) nws1++; }
                    tspect = new float[nss, nws1];
                    for (int i1 = 0; i1 < nss; i1++) {int i3=0;
                    for (int i2 = 0; i2 < nws1; i2++) 
                    { tspect[i1,i3] = tspect1c[i1,i2*(skipF)]; i3++; }
                    }
					PaintOnCanvas((OxyPlot.Wpf.PlotView)this.FindName("myANNSpectraPlot"),
						nss,nws1, (float)spc.sw, (float)spc.ew);
                    //To prevent slider's redefinition that messes everything up
                    if (nmANNc1.ActualWidth > 95) myANNSlider.Width = nmANNc1.ActualWidth - 95;
                    if (nmANNc1.ActualWidth > 95) myANNSlider1.Width = nmANNc1.ActualWidth - 95;
                    if (nmANNc1.ActualWidth > 95) myANNSlider2.Width = nmANNc1.ActualWidth - 95;


				} else if ((sender as Button).Name=="DAPlotAll") {
					int iS1 = myDAScatterCorrection.SelectedIndex;
					int iS2 = myDA2ScatterCorrection.SelectedIndex;
					int iSC = myDASignalCorrection.SelectedIndex;
					int iSC2 = myDA2SignalCorrection.SelectedIndex;
					int derivativeKind = myDADerivativeKind.SelectedIndex;
					int derivative = (int)(double)myDADerivative.Value;
					int gap = (int)(double)myDAGap.Value;
					int smooth = (int)(double)myDASmooth.Value;
					int smooth2 = (int)(double)myDASmooth2.Value;
					int derivative2Kind = myDA2DerivativeKind.SelectedIndex;
					int derivative2 = (int)(double)myDA2Derivative.Value;
					int gap2 = (int)(double)myDA2Gap.Value;
					int smooth2b = (int)(double)myDA2Smooth.Value;
					int smooth2b2 = (int)(double)myDA2Smooth2.Value;
					int skipF=(int)((double)myDASkip.Value+1);
					int nw1 = spc.nw1;

					mscmean = null;
					int nws = 0;
					int nss = spc.ns;

					// As on the PLS tab, clearing DASpectra2PretLbL sets the second-stage settings
					// to values that skip the second pass.
					if (DASpectra2PretLbL.IsChecked == false) {
						iS2 = 0;
						derivative2Kind = 0;   derivative2 = 0;   gap2 = 0;   smooth2b = 1;   smooth2b2 = 1;
					}
               
					// Index 5 loads emsc_vector from row 0 of the matching sample set. When
					// nothing matches, it warns and drops to index 4.
					if (iS1 == 5)
					{
                          
						int ifile = -1;
						string message_info = "";
						if (DAEMSCFileList.SelectedIndex >= 0) {
							message_info = DAEMSCFileList.SelectedItem.ToString();
							for (int i1 = 0; i1 < series.Count; i1++) {
								if (series.ElementAt(i1).Name ==DAEMSCFileList.SelectedItem.ToString())
									ifile = (i1);
							}
						}
						if (ifile > -1) {
							Spectra emscfile = Serie2spc(series.ElementAt(ifile));
							emsc_vector = new float[emscfile.nw];
							for (int i2 = 0; i2 < emscfile.nw; i2++)
								emsc_vector[i2] = emscfile.l_spect[0, i2];
						}
						else {
							OnWarning("Sample set " + message_info + " not found: MSC instead of EMSC");
							iS1 = 4;
						}
					}
					if (iS2 == 5){
						int ifile = -1;
						string message_info = "";
						if (DA2EMSCFileList.SelectedIndex >= 0) {
							message_info = DA2EMSCFileList.SelectedItem.ToString();
							for (int i1 = 0; i1 < series.Count; i1++) {
								if (series.ElementAt(i1).Name == DA2EMSCFileList.SelectedItem.ToString())
									ifile = (i1);
							}
						}
						if (ifile > -1) {
							Spectra emscfile = Serie2spc(series.ElementAt(ifile));
							emsc_vector2 = new float[emscfile.nw];
							for (int i2 = 0; i2 < emscfile.nw; i2++)
								emsc_vector2[i2] = emscfile.l_spect[0, i2];
						}
						else {
							OnWarning("Sample set " + message_info + " not found: MSC instead of EMSC");
							iS2 = 4;
						}
					}

					float[,] tspect1 = null;
					bool flag_negativeb = false;

					tspect1 = new float[nss, spc.nw];
					nmdl.ppreoffset = 0;
					nmdl.ppostoffset = 0;
					// The first pass reads spc.l_spect directly, with the DA signal-correction
					// index iSC.
					tspect1 = pretreat(spc.l_spect, nss, spc.nw, iS1, derivativeKind,
						derivative, gap, smooth, smooth2, iSC, null, emsc_vector, spc.nw1);
					nmdl.ppreoffset = nmdl.preoffset ;
					nmdl.ppostoffset = nmdl.postoffset;
					// The second pass runs only when a second-stage scatter correction or
					// derivative kind is chosen. Its offsets are added to those of the first pass.
					if (iS2 > 0 || derivative2Kind > 0 ) {
						tspect1 = pretreat(tspect1, nss, spc.nw, iS2, derivative2Kind,
							derivative2, gap2, smooth2b, smooth2b2, iSC2, null, emsc_vector2, spc.nw1);
						nmdl.ppreoffset += nmdl.preoffset;
						nmdl.ppostoffset += nmdl.postoffset;
					}
					nws = spc.nw;
					if (flag_negativeb) {
						tspect1 = new float[nss, spc.nw];
						DialogManager.ShowMessageAsync(this, "",
							"Negative spectrum value" +
							"\r\nNo augmentation possible.");
						nmdl.ppreoffset = 0;
						nmdl.ppostoffset = 0;
						tspect1 = pretreat(spc.l_spect, nss, spc.nw, iS1, derivativeKind,
							derivative, gap, smooth, smooth2, iSC, null, emsc_vector, spc.nw1);
						nmdl.ppreoffset = nmdl.preoffset;
						nmdl.ppostoffset = nmdl.postoffset;
						if (iS2 > 0 || derivative2Kind > 0 ) {
							tspect1 = pretreat(tspect1, nss, spc.nw, iS2, derivative2Kind,
								derivative2, gap2, smooth2b, smooth2b2, iSC2, null, emsc_vector2, spc.nw1);
							nmdl.ppreoffset += nmdl.preoffset;
							nmdl.ppostoffset += nmdl.postoffset;
						}
						nws = spc.nw;
						flag_negativeb = false;
					}

					int DXS = spc.ns;

                    DASpectraDock.Height = 0;
                    int nws1=0;
                    // DA decimation and painting mirror the PLS branch, with nws equal to spc.nw
                    // after pretreatment.
                    for (int i1 = 0; i1 < nws; i1++) { if (i1 % (skipF) == 0) nws1++; }
                    tspect= new float[DXS, nws1];
                    for (int i1 = 0; i1 < DXS; i1++) {int i3=0;
                    for (int i2 = 0; i2 < nws1; i2++) 
                    { tspect[i1,i3] = tspect1[i1,i2*(skipF)]; i3++; }
                    }
                    PaintOnCanvas((OxyPlot.Wpf.PlotView)this.FindName("myDASpectraPlot"),
                        DXS,nws1,(float)spc.sw, (float)spc.ew);
                    //To prevent slider's redefinition that messes everything up
                    if (nmDAc1.ActualWidth > 95) myDASlider.Width = nmDAc1.ActualWidth - 95;
                    if (nmDAc1.ActualWidth > 95) myDASlider1.Width = nmDAc1.ActualWidth - 95;
                    if (nmDAc1.ActualWidth > 95) myDASlider2.Width = nmDAc1.ActualWidth - 95;

				}
            }
            // The routed event is marked handled for every sender, so it stops propagating after
            // this handler even when no branch ran.
            args.Handled = true;
        }

   }
}
