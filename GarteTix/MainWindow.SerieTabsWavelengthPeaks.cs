/*
 * Event handlers and helpers for MainWindow that load a sample set into the shared `spc` working
 * object and drive the controls of the active sample tab. When the sample tab changes, the handler
 * finds that tab's controls by type and Name and stores them in fields such as myNUP1, myRB11 and
 * mySMList. It then converts the chosen Serie with Serie2spc, keeps a raw copy in tspect and
 * replays the listed spectral math steps on `spc`. The radio-button and numeric up/down handlers
 * read `spc` and those control fields, so they depend on a tab having been loaded first. The rest
 * of the file holds a console peak-position report, a rename dialog for one sample set and a copy
 * entry point.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Accord.Math;
using Accord.Math.Transforms;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Testing;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using Accord.Statistics;
using System.Windows.Media.TextFormatting;
using Renci.SshNet.Messages;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {

        /// <summary>
        /// Switches a numeric up/down between two modes: counting wavelength points (`spc.nw`) or
        /// constituents (`spc.nc`). The sender decides which box and which mode change. An empty or
        /// out-of-range value is reset to 1, so the box always holds a valid 1-based index for the
        /// new mode.
        /// </summary>
        private void OnRBPressed(object sender, RoutedEventArgs e)
        {
            // The first if/else pair handles the x box (myNUP1) and the second pair handles the y
            // box (myNUP2). They are tested separately, but a single sender can only match one
            // branch.
            if (sender == myRB11)
            {
                myNUP1.Maximum = spc.nw;
                if (!myNUP1.Value.HasValue) myNUP1.Value = 1;
                if ((int)myNUP1.Value.Value > spc.nw) myNUP1.Value = 1;
            }
            else if (sender == myRB12)
            {
                myNUP1.Maximum = spc.nc;
                if (!myNUP1.Value.HasValue) myNUP1.Value = 1;
                if ((int)myNUP1.Value.Value > spc.nc) myNUP1.Value = 1;
            }
            if (sender == myRB21)
            {
                myNUP2.Maximum = spc.nw;
                if (!myNUP2.Value.HasValue) myNUP2.Value = 1;
                if ((int)myNUP2.Value.Value > spc.nw) myNUP2.Value = 1;
            }
            else if (sender == myRB22)
            {
                myNUP2.Maximum = spc.nc;
                if (!myNUP2.Value.HasValue) myNUP2.Value = 1;
                if ((int)myNUP2.Value.Value > spc.nc) myNUP2.Value = 1;
            }
            // Both labels are refreshed with a null event argument, not just the one that changed,
            // so each text box matches its current mode. OnNUPValueChanged only looks at the
            // sender, so the null argument is harmless.
            OnNUPValueChanged(myNUP1, null);
            OnNUPValueChanged(myNUP2, null);
        }
        /// <summary>
        /// Updates the label beside whichever numeric box raised the event, then redraws the
        /// matching graph. The x/y boxes call OnColorGraph and the two net boxes call
        /// OnNetGraphScatter with an empty index array.
        /// </summary>
        private void OnNUPValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (sender == myNUP1)
            {
                if (!myNUP1.Value.HasValue)
                    return;

                // The value is a 1-based index. In wavelength mode the label is sw + (v-1)*wi, so
                // with sw=1100, wi=2 and v=3 it reads "1104 nm". In constituent mode it is
                // const_name[v-1].
                if (myRB11.IsChecked.GetValueOrDefault() && (int)myNUP1.Value.Value >= 0) myTB1.Text = (spc.sw + ((int)myNUP1.Value.Value - 1) * spc.wi) + " nm";
                else if (myRB12.IsChecked.GetValueOrDefault() && (int)myNUP1.Value.Value >= 0) myTB1.Text = spc.const_name[(int)myNUP1.Value.Value - 1];

                OnColorGraph();
            }
            else if (sender == myNUP2)
            {
                if (!myNUP2.Value.HasValue)
                    return;

                // Same label rule as the x box, applied to the y box and its radio buttons
                // rb21/rb22.
                if (myRB21.IsChecked.GetValueOrDefault() && (int)myNUP2.Value.Value >= 0) myTB2.Text = (spc.sw + ((int)myNUP2.Value.Value - 1) * spc.wi) + " nm";
                else if (myRB22.IsChecked.GetValueOrDefault() && (int)myNUP2.Value.Value >= 0) myTB2.Text = spc.const_name[(int)myNUP2.Value.Value - 1];

                OnColorGraph();
            }
            else if (sender == nupanet)
            {
                if (nupanet == null)
                    return;

                OnNetGraphScatter(0, new int[] { });
            }
            else if (sender == nupbnet)
            {
                if (nupbnet == null)
                    return;

                // nupbnet is a 1-based position in NetSeries.SelectedItems. The Serie at that
                // position gives its Name to wlnupbnet and its xUnit to wlnupanet before the
                // scatter is redrawn.
                wlnupbnet.Text = (NetSeries.SelectedItems[(int)nupbnet.Value.Value - 1] as Serie).Name;
                wlnupanet.Text = (NetSeries.SelectedItems[(int)nupbnet.Value.Value - 1] as Serie).xUnit;

                OnNetGraphScatter(0, new int[] { });
            }
        }

        /// <summary>
        /// Marks every sample selected in either sample grid as Selected, except deleted samples,
        /// which are forced to unselected. Samples that are not in the selection are left as they
        /// were.
        /// </summary>
        private void DG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The busy flag makes a nested call return at once while one pass is still running.
            // The flag is set before any Selected property is changed.
            if (dg_update_busy) return;
            dg_update_busy = true;
            // Detaching from mySampleData stops changes made inside the loop from firing this
            // handler again on that grid. The handler is reattached before the flag is cleared.
            mySampleData.SelectionChanged -= DG_SelectionChanged; // Unplug the event handler to avoid deadlock
            
            if (sender == mySampleTableData)
            {
                // Select all of series selected on samples
                foreach (Sample sample in mySampleTableData.SelectedItems)
                {
                    if (!sample.Deleted)
                        sample.Selected = true;
                    else sample.Selected = false;
                }
            }
            else if (sender == mySampleData)
            {
                // Select all of series selected on samples
                foreach (Sample sample in mySampleData.SelectedItems)
                {
                    if (!sample.Deleted)
                        sample.Selected = true;
                    else sample.Selected = false;
                }
            }
            
            mySampleData.SelectionChanged += DG_SelectionChanged;
            dg_update_busy = false;
        }

        /// <summary>
        /// Starts a new model from the sample set selected in the project list. Clearing
        /// aktivepcamodel and aktiveplsmodel means OnNewModel begins without a previous PCA or PLS
        /// model. An empty project or an empty selection only shows an information message.
        /// </summary>
        private void OnSerieCreateModel(object sender, EventArgs e)
        {
            
            if (series.Count == 0) OnInformation("No sample set in project.");
            else if (myProjectSeries.SelectedItems.Count > 0)
            {
                aktiveserie = myProjectSeries.SelectedItem as Serie;
                aktivepcamodel = null;
                aktiveplsmodel = null;

                OnNewModel(null, null);
            }
            else OnInformation("No sample set selected in project view.");
        }

        #region CREATE PROJECT ITEMS

        /// <summary>
        /// Runs when the sample tab changes. It saves the current offsets back to the Serie being
        /// left. It then rebinds the control fields to the new tab's controls and loads that tab's
        /// Serie into `spc` and tspect. Finally it replays the tab's spectral math list and sets
        /// the button visibility.
        /// </summary>
        private void TabControl_Samples_SelChanged(object sender, SelectionChangedEventArgs e)
        {
            try {
                // This has to happen before aktiveserie is reassigned further down. Otherwise the
                // pre/post offsets of the tab being left would be lost.
                aktiveserie.ppreoffset = nmdl.ppreoffset;
                aktiveserie.ppostoffset = nmdl.ppostoffset;

                // With no tab selected there is nothing to load, so control goes back to the
                // project view.
                if (TabControl_Samples.SelectedItem == null)
                {
                    OnProjectOpen(sender, null);
                    return;
                }

                // Each tab's content is assumed to be a Grid. Its direct children are matched by
                // control type and Name. Controls nested inside the named DockPanels are matched
                // one level deeper, and the radio buttons two levels deeper inside a StackPanel.
                Grid nstk = (Grid)(TabControl_Samples.SelectedItem as TabItem).Content;

                for (int gcnt = 0; gcnt < nstk.Children.Count; gcnt++)
                {
                    DataGrid dgl = nstk.Children[gcnt] as DataGrid;

                    if (dgl != null && dgl.Name == "Samples")
                        mySampleData = dgl;
                    else if (dgl != null && dgl.Name == "Table")
                        mySampleTableData = dgl;

                    OxyPlot.Wpf.PlotView pvw = nstk.Children[gcnt] as OxyPlot.Wpf.PlotView;
                    if (pvw != null) mySpectraData = pvw;

                    DockPanel std = nstk.Children[gcnt] as DockPanel;
                    StackPanel sta;
                    if (std != null)
                    {
                        if (std.Name == "stsp")
                        {
                            stsp = std;
                            for (int sspcnt = 0; sspcnt < std.Children.Count; sspcnt++)
                            {
                                Button sabtn = std.Children[sspcnt] as Button;
                                // The button is found by its visible caption, not by its Name, so
                                // changing the caption text stops it being found.
                                if (sabtn != null && sabtn.Content.ToString() == "Copy or save") myCopySaveBtn = sabtn;

                                ComboBox scbx = std.Children[sspcnt] as ComboBox;
                                if (scbx != null) myD3dListe = scbx;

                                TextBox qtbx = std.Children[sspcnt] as TextBox;
                                if (qtbx != null && qtbx.Name.ToString() == "WLInfo") WLInfo = qtbx;

                                DataGrid drlst = std.Children[sspcnt] as DataGrid;
                                // Any DataGrid inside "stsp" becomes mySMList, so if there are
                                // several, the last one wins.
                                if (drlst != null) mySMList = drlst;
                            }
                        }
                        else if (std.Name == "stsp2")
                        {
                            stsp2 = std;
                            for (int sspcnt = 0; sspcnt < std.Children.Count; sspcnt++)
                            {
                                TextBox txbx = std.Children[sspcnt] as TextBox;
                                if (txbx != null && txbx.Name.ToString() == "PlotTextBox") myTBPlot = txbx;
                                else if (txbx != null && txbx.Name.ToString() == "PlotTextBox1") myTBPlot1 = txbx;
                            }
                        }
                        else if (std.Name == "stst")
                        {
                            stst = std;
                            for (int sspcnt = 0; sspcnt < std.Children.Count; sspcnt++)
                            {
                                NumericUpDown nupdn = std.Children[sspcnt] as NumericUpDown;
                                if (nupdn != null && nupdn.Name.ToString() == "tsnenup1") myPerplexity = nupdn;
                                else if (nupdn != null && nupdn.Name.ToString() == "tsnenup2") myTheta = nupdn;
                                else if (nupdn != null && nupdn.Name.ToString() == "tsnenup3") myDataReduction = nupdn;

                                DataGrid drlst = std.Children[sspcnt] as DataGrid;
                                if (drlst != null) mySMList1 = drlst;
                            }
                        }
                        else if (std.Name == "stsp3")
                        {
                            stsp3 = std;
                            for (int sspcnt = 0; sspcnt < std.Children.Count; sspcnt++)
                            {
                                NumericUpDown nnud = std.Children[sspcnt] as NumericUpDown;
                                if (nnud != null && nnud.Name.ToString() == "xNUP") myNUP1 = nnud;
                                else if (nnud != null && nnud.Name.ToString() == "yNUP") myNUP2 = nnud;

                                StackPanel rbtnp = std.Children[sspcnt] as StackPanel;
                                if (rbtnp != null)
                                {
                                    for (int rcnt = 0; rcnt < rbtnp.Children.Count; rcnt++)
                                    {
                                        RadioButton rbtn = rbtnp.Children[rcnt] as RadioButton;
                                        if (rbtn != null && rbtn.Name.ToString() == "rb11") myRB11 = rbtn;
                                        else if (rbtn != null && rbtn.Name.ToString() == "rb12") myRB12 = rbtn;
                                        else if (rbtn != null && rbtn.Name.ToString() == "rb21") myRB21 = rbtn;
                                        else if (rbtn != null && rbtn.Name.ToString() == "rb22") myRB22 = rbtn;
                                    }
                                }

                                TextBox ntbx = std.Children[sspcnt] as TextBox;
                                if (ntbx != null && ntbx.Name.ToString() == "WLNUP1") myTB1 = ntbx;
                                else if (ntbx != null && ntbx.Name.ToString() == "WLNUP2") myTB2 = ntbx;
                            }
                        }
                    }
                    sta = nstk.Children[gcnt] as StackPanel;
                    if (sta != null)
                    {
                        if (sta.Name == "stsa")
                            stsa = sta;
                    }

                }

                // The tab index is used directly as an index into l_series, so the tab order must
                // match the list order.
                aktiveserie = l_series[TabControl_Samples.SelectedIndex];
                // The offsets are reset for the new set after the old values were saved into the
                // previous Serie above.
                nmdl.ppreoffset = 0;
                nmdl.ppostoffset = 0;

                // Spectra from Serie
                spc = Serie2spc(aktiveserie);

                // A null here (after an out-of-memory error during the conversion) returns to the
                // project view.
                if (spc == null)
                {
                    OnProjectOpen(sender, null);
                    return;
                }
                // tspect is a separate copy of the spectra taken before the math treatments below
                // change `spc`.
                tspect = new float[spc.ns, spc.nw];

                for (int sc = 0; sc < spc.ns; sc++)
                {
                    for (int sw = 0; sw < spc.nw; sw++)
                        tspect[sc, sw] = spc.l_spect[sc, sw];
                }

                nmdl.ppreoffset = 0;
                nmdl.ppostoffset = 0;

                // Each SpectralMath entry holds a comma-separated Data string. The first field is
                // the treatment code and the rest are integer parameters. For example, "3,5,2"
                // calls MathTreatment(3, [5,2], ...). Int16.Parse means every field must fit in a
                // short.
                for (int cnt = 0; cnt < mySMList.Items.Count; cnt++)
                {
                    SpectralMath spm;

                    spm = mySMList.Items[cnt] as SpectralMath;

                    string[] sarry = spm.Data.Split(',');
                    int[] arry = new int[sarry.Length - 1];

                    for (int cc = 0; cc < sarry.Length - 1; cc++)
                        arry[cc] = Int16.Parse(sarry[cc + 1]);

                    MathTreatment(Int16.Parse(sarry[0]), arry, false, false, false, this.spc, "");
                }

                mySpectraBtn.Visibility = Visibility.Visible;
                myTableBtn.Visibility = Visibility.Visible;
                myLabBtn.Content = "Lab";

                // A set with no wavelength points holds only lab data. The spectra and table
                // buttons are hidden and the lab button is relabelled "Data table".
                if (aktiveserie.Nw == 0)
                {
                    mySpectraBtn.Visibility = Visibility.Hidden;
                    myTableBtn.Visibility = Visibility.Hidden;
                    myLabBtn.Content = "Data table";
                }
                
                myApplyModel.Visibility = Visibility.Visible;
                myNewModel.Visibility = Visibility.Visible;
            }
            catch (OutOfMemoryException ex)
            {
                string error = ex.Message + "\n\n" + ex.StackTrace;
                WriteErrorLog(error);
                // The dialog task is not awaited, so the code carries on to OnProjectOpen while
                // the message is still on screen.
                DialogManager.ShowMessageAsync(this, "Error", "Out of Memory.\n\nToo many samples in the sample set.");
                spc = null;
                OnProjectOpen(sender, null);
            }
        }

        /// <summary>
        /// Copies a Serie into a new Spectra object: dimensions, wavelength range, units,
        /// constituent names and per-sample spectra, lab values, names, ids, timestamps and
        /// deletion flags. If the constructor runs out of memory it returns null; if a later step
        /// does, it returns the partly filled object.
        /// </summary>
        public Spectra Serie2spc(Serie serie)
        {
            Spectra tobj=null;
            try
            {
                tobj = new Spectra(serie.samples.Count, serie.Nw, serie.Nc);
                tobj.nc = serie.Nc;
                tobj.nw = serie.Nw;
                tobj.mn = serie.Mn;
                tobj.sw = serie.Sw;
                tobj.ew = serie.Ew;
                tobj.fileid = serie.Name;
                tobj.fileinfo = serie.Description;
                // The point spacing is the rounded range divided by the number of intervals. With
                // sw=1000, ew=2000 and nw=501 this gives wi=1000/500=2.
                tobj.wi = (float)Math.Round((tobj.ew - tobj.sw), 3) / (tobj.nw - 1);
                tobj.xUnit = serie.xUnit;
                tobj.yUnit = serie.yUnit;
                if (serie.Source != null) tobj.instr = serie.Source;

                // A positive Dc splits the spectrum into two segments at point Dc. With sw=1000,
                // ew=2000, Nw=501 and Dc=100, sw2=1000+100*1000/500=1200 and ew1=1200-2=1198.
                if (serie.Dc > 0)
                {
                    tobj.numseg = 2;
                    tobj.nw1 = serie.Dc;
                    tobj.sw2 = tobj.sw + serie.Dc * (serie.Ew - serie.Sw) / (serie.Nw - 1);
                    tobj.ew1 = tobj.sw2 - tobj.wi;
                    tobj.ew2 = tobj.ew;
                }

                for (int cnt = 0; cnt < serie.constituents.Count; cnt++)
                {
                    tobj.const_name[cnt] = serie.constituents.ElementAt(cnt).Name;
                    tobj.units[cnt] = serie.constituents.ElementAt(cnt).Unit;
                }
                for (int sc = 0; sc < serie.samples.Count; sc++)
                {
                    // When a sample's spectrum length differs from Nw, the set name and the
                    // 1-based sample number are printed. Only the overlapping points are copied,
                    // so any missing tail points keep the values the new Spectra arrays started
                    // with.
                    if (serie.Nw != serie.samples.ElementAt(sc).Spect.Length)
                        Console.Out.WriteLine("\n" + serie.Name + " " + (sc + 1));
                    for (int sw = 0; sw < Math.Min(serie.Nw, serie.samples.ElementAt(sc).Spect.Length); sw++)
                        tobj.l_spect[sc, sw] = serie.samples.ElementAt(sc).Spect[sw];
                    // Lab values are copied up to the shorter of Nc and the sample's Lab length,
                    // in the same way as the spectra.
                    for (int cc = 0; cc < Math.Min(serie.Nc, serie.samples.ElementAt(sc).Lab.Length); cc++)
                        tobj.l_lab[sc, cc] = serie.samples.ElementAt(sc).Lab[cc];

                    tobj.l_samplename[sc] = serie.samples.ElementAt(sc).Name;
                    tobj.l_sampleid[sc] = serie.samples.ElementAt(sc).Id;
                    tobj.l_datetimes[sc] = serie.samples.ElementAt(sc).Datetime;
                    if(serie.samples.ElementAt(sc).Deleted)
                        tobj.l_delete[sc] = 1;
                    else tobj.l_delete[sc] = 0;

                    // `sn` keeps the first sample's Sn only while every later sample has the same
                    // value. Once one differs it becomes the empty string, and because of how the
                    // comparison works it stays empty for the rest of the loop.
                    if (sc > 0)
                    {
                        if (serie.samples[sc].Sn != tobj.sn)
                            tobj.sn = "";
                    }
                    else tobj.sn = serie.samples[0].Sn;
                }
            }
            catch (System.OutOfMemoryException ex)
            {
                string error = ex.Message + "\n\n" + ex.StackTrace;
                WriteErrorLog(error);
                DialogManager.ShowMessageAsync(this, "Error", "Out of Memory.\n\nThere are too many samples in the sample set.");
            }
            return tobj;
        }

        #endregion

        //FindPeaks
        private void OnFindPeakPosition()
        {
            // Prints a tab-separated report to the console. For samples whose names contain "wsr"
            // it refines nine peak positions and their offsets from fixed reference values. For
            // samples whose names contain "r80" it prints level and spread statistics.
            if (aktiveserie == null) return;

            // The window spans about 10 x-units in points and is forced to be odd so it has a
            // centre point. With wi=2, nX=5; with wi=0.5, 20 becomes 21.
            int nX = (int)(10 / spc.wi);
            if (nX % 2 == 0)
                nX += 1;
            Console.Out.WriteLine("Resolution: " + spc.wi);
            Console.Out.WriteLine("Window width: " + nX);
            Console.Out.WriteLine("\t1132.9\t1261.8\t1320.2\t\t\t1534.6\t1681.4\t1757.6\t1847.3\t1935.5\t2006.3");

            for (int nSa = 0; nSa < spc.ns; nSa++)
            {
                if (spc.l_samplename[nSa].ToLower().Contains("wsr"))
                {
                    Console.Out.Write(aktiveserie.samples[nSa].Sn + "\t");
                    // The sample's whole spectrum is copied into a flat array so the windows below
                    // can index it by point number.
                    float[] fSa_whole = new float[spc.nw];

                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        fSa_whole[nI] = spc.l_spect[nSa, nI];
                    }
                    float[] fI = new float[10];
                    float fW = 1534;
                    PredictionNew spline = new PredictionNew();
                    float[] fX = new float[nX], fY = new float[nX];

                    // Each of the nine blocks repeats the same steps for a different target fW. nP
                    // becomes the last grid index whose wavelength sw+wi*nI is below fW. With
                    // sw=1100, wi=2 and fW=1133, that is index 16 at 1132.
                    fW = 1133f;
                    int nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    // The window takes the nX points centred on nP, from nP-(nX-1)/2 to
                    // nP+(nX-1)/2. The target must lie at least (nX-1)/2 points inside both ends
                    // of the spectrum, or the array index goes out of range.
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    // SpLinePeakPos gets the window's x and y values, a range of ±(nX-1)/2 steps
                    // centred on fW itself rather than on grid point nP, and nX*100 as its last
                    // argument. The result is stored as the refined position for this target.
                    fI[0] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    fW = 1263f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[1] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    fW = 1321f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[2] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    fW = 1535f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[3] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    fW = 1683f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[4] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    fW = 1759f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[5] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);
                    
                    fW = 1848f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[6] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    fW = 1936f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[7] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    fW = 2007f;
                    nP = 0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        if (fW > (spc.sw + spc.wi * nI))
                            nP = nI;
                    }
                    for (int nI = 0; nI < nX; nI++)
                    {
                        fX[nI] = spc.sw + spc.wi * (nP + (nI - (nX - 1) / 2));
                        fY[nI] = fSa_whole[nI + nP - (nX - 1) / 2];
                    }
                    fI[8] = spline.SpLinePeakPos(fX, fY, fW - ((nX - 1) / 2) * spc.wi, fW + ((nX - 1) / 2) * spc.wi, nX * 100);

                    Console.Out.Write("\t" + Math.Round(fI[0], 2) +
                        "\t" + Math.Round(fI[1], 2) + "\t" + Math.Round(fI[2], 2) +
                        "\t\t\t" + Math.Round(fI[3], 2) + "\t" + Math.Round(fI[4], 2) + "\t" +
                        Math.Round(fI[5], 2) + "\t" + Math.Round(fI[6], 2) + "\t" +
                        Math.Round(fI[7], 2) + "\t" + Math.Round(fI[8], 2));
                    // The second group of columns is each refined position minus its fixed
                    // reference value, rounded to two decimals. The same differences are then
                    // collected in A.
                    Console.Out.Write("\t" + Math.Round(fI[0] - 1132.9, 2) +
                        "\t" + Math.Round(fI[1] - 1261.8, 2) + "\t" + Math.Round(fI[2] - 1320.2, 2) +
                        "\t\t\t" + Math.Round(fI[3] - 1534.6, 2) + "\t" + Math.Round(fI[4] - 1681.4, 2) + "\t" +
                        Math.Round(fI[5] - 1757.6, 2) + "\t" + Math.Round(fI[6] - 1847.3, 2) + "\t" +
                        Math.Round(fI[7] - 1935.5, 2) + "\t" + Math.Round(fI[8] - 2006.3, 2) + "\t");
                    double[] A = { Math.Round(fI[0] - 1132.9, 2), Math.Round(fI[1] - 1261.8, 2),
                        Math.Round(fI[2] - 1320.2, 2), Math.Round(fI[3] - 1534.6, 2), Math.Round(fI[4] - 1681.4, 2),
                        Math.Round(fI[5] - 1757.6, 2), Math.Round(fI[6] - 1847.3, 2), Math.Round(fI[7] - 1935.5, 2), Math.Round(fI[8] - 2006.3, 2)};

                    var average = Enumerable.Average(A);
                    var sumOfSquaresOfDifferences = Enumerable.Select(A, val => (val - average) * (val - average)).Sum();
                    // This is the population standard deviation, dividing by the count of nine
                    // rather than by eight.
                    var sd = Math.Sqrt(sumOfSquaresOfDifferences / A.Length);

                    // The first and last differences are zeroed and the sum is divided by seven,
                    // so average2 is the mean of the seven middle differences. In sd2 the two
                    // zeroed entries still add (0-average2)² each to the sum of squares.
                    A[0] = Math.Round(0.0, 2);
                    A[1] = Math.Round(fI[1] - 1261.8, 2);
                    A[2] = Math.Round(fI[2] - 1320.2, 2);
                    A[3] = Math.Round(fI[3] - 1534.6, 2);
                    A[4] = Math.Round(fI[4] - 1681.4, 2);
                    A[5] = Math.Round(fI[5] - 1757.6, 2);
                    A[6] = Math.Round(fI[6] - 1847.3, 2);
                    A[7] = Math.Round(fI[7] - 1935.5, 2);
                    A[8] = Math.Round(0.0, 2);

                    var average2 = Enumerable.Sum(A) / (A.Length - 2);
                    var sumOfSquaresOfDifferences2 = Enumerable.Select(A, val => (val - average2) * (val - average2)).Sum();
                    var sd2 = Math.Sqrt(sumOfSquaresOfDifferences2 / (A.Length - 2));

                    Console.Out.WriteLine("\t\t\t" + Math.Round(average, 3) +
                        "\t" + Math.Round(sd, 3) + "\t" + Math.Round(average2, 3) +
                        "\t" + Math.Round(sd2, 3));

                }
                // For "r80" samples the statistics are taken against the fixed level 0.097. psdv
                // is the RMS deviation from that level. offsetv is the mean minus the level. The
                // final value is the RMS deviation after that offset has been removed, which
                // equals the population standard deviation of the spectrum.
                if (spc.l_samplename[nSa].ToLower().Contains("r80"))
                {
                    double[] fSa_whole = new double[spc.nw];
                    // a_summa first collects squared deviations from 0.097. It is reused later for
                    // deviations from the mean.
                    double a_summa = 0.0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        fSa_whole[nI] = spc.l_spect[nSa, nI];
                        a_summa = a_summa + (fSa_whole[nI] - 0.097) * (fSa_whole[nI] - 0.097);
                    }

                    var average = Enumerable.Sum(fSa_whole) / (spc.nw);
                    var offsetv = average - 0.097;
                    var psdv = Math.Sqrt(a_summa / (spc.nw));

                    a_summa = 0.0;
                    for (int nI = 0; nI < spc.nw; nI++)
                    {
                        a_summa = a_summa + (fSa_whole[nI] - offsetv - 0.097) * (fSa_whole[nI] - offsetv - 0.097);
                    }
                    a_summa = Math.Sqrt(a_summa / (spc.nw));

                    Console.Out.WriteLine(aktiveserie.samples[nSa].Sn + "\t" + Math.Round(average, 4) + "\t" + Math.Round(offsetv, 4) + "\t" + Math.Round(psdv, 4) + "\t" + Math.Round(a_summa, 4));
                }
            }

        }

        /// <summary>
        /// Opens the Question dialog to edit the name, description and group of one selected sample
        /// set, and writes the new values back only if the dialog returns true. Selecting more than
        /// one set shows a warning, and selecting none shows an information message.
        /// </summary>
        private void OnSerieRename(object sender, EventArgs e)
        {
            if (myProjectSeries.SelectedItem is Serie)
            {
                if (myProjectSeries.SelectedItems.Count > 1)
                {
                    DialogManager.ShowMessageAsync(this, "Warning", "Please select only one sample set to rename.");
                    return;
                }
                else foreach (Serie ser in myProjectSeries.SelectedItems)
                    {
                        Question query = new Question();
                        // Labels
                        query.SkipLbL.Content = "Name:";
                        // The shared Question dialog is reshaped for this use: fields not used by
                        // a rename are hidden, two rows are collapsed to zero height, and the list
                        // of sample sets in the project is shown.
                        query.mySkip.Visibility = Visibility.Hidden;
                        query.myName.Visibility = Visibility.Visible;
                        query.myName.Text = ser.Name;
                        query.StartLbL.Content = "Description:";
                        query.myStart.Visibility = Visibility.Hidden;
                        query.myID.Visibility = Visibility.Visible;
                        query.myID.Text = ser.Description;
                        query.GroupLbL.Visibility = Visibility.Visible;
                        query.myGroup.Visibility = Visibility.Visible;
                        query.myGroup.Text = ser.Group;
                        query.Title = "Rename sample set";
                        query.r03.Height = new GridLength(0);
                        query.r05.Height = new GridLength(0);
                        query.c0.Width = new GridLength(150);
                        query.Width = 410;
                        query.ListLbL.Visibility = Visibility.Visible;
                        query.ListLbL.Content = "Sample sets in project:";
                        query.ListLbL.Margin = new Thickness(0, 10, 5, 5);
                        query.myListSC.Visibility = Visibility.Visible;
                        query.myListSC.Margin = new Thickness(0, 10, 5, 5);
                        // checkname is switched on for this dialog. How it affects the entered
                        // name is decided inside Question.
                        query.checkname = true;

                        if (query.ShowDialog() == true)
                        {
                            ser.Name = query.myName.Text;
                            ser.Description = query.myID.Text;
                            ser.Group = query.myGroup.Text;
                        }
                        else
                        {
                            OnInformation("Renaming aborted.");
                        }

                        // The list is refreshed even when the rename is aborted, so the displayed
                        // names always match the Serie objects.
                        myProjectSeries.Items.Refresh();
                    }
            }
            else OnInformation("No sample set selected.");
        }

        /// <summary>
        /// Forwards the event to the parameterless OnSerieCopy overload, which does the copying.
        /// </summary>
        private void OnSerieCopy(object sender, EventArgs e)
        {
            OnSerieCopy();
        }
    }
}
