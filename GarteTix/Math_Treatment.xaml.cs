/*
 * Lets the user choose one spectrum pre-treatment and its settings, and returns the choice through
 * public fields. Before showing the window, the caller fills the public lists and the values max,
 * sw, ew, ns, nw, dc, xUnit, spect and EXPERT, then calls readin. readin binds the combo boxes,
 * disables options that have no data and lists script files. The click handlers (Kind_Click for
 * the group, the others for a sub-option) collapse every panel and show only the one that matches
 * the current choice. On confirm, OnClose encodes the checked option as the integer kind plus up
 * to four integers in param, or as a script path, and closes with DialogResult true; OnGuess and
 * OnNewDC help pick the offset position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.IO;

namespace GarteTix
{
    public partial class Math_Treatment : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Set by OnClose to a code that the caller maps to an operation, for example 1 for moving
        /// average, 46 for the offset option and 101 to 105 for the five script slots.
        /// </summary>
        public int kind = 0;                  //what mathematical algorythm will be selected
        /// <summary>
        /// Only the slots a branch of OnClose writes are set; slots a branch leaves alone keep
        /// whatever they held before, so the caller must read only the slots that belong to the
        /// returned kind. Fractional spinner values are stored scaled, for example times 10000 for
        /// add and multiply.
        /// </summary>
        public int[] param = new int[4];      //parameters of the selected algorythm
        /// <summary>
        /// Holds the text of the chosen script combo box, which is the full file path that readin
        /// placed in rlist.
        /// </summary>
        public string script = "";            //selected R-script to be executed
        public List<string> liste = new List<string>();                       //profile names
        public List<string> listr = new List<string>();                       //profile names of saved reference spectra
        /// <summary>
        /// Refilled by OnClose with the five script combo texts, and read by MTO2_Changed to label
        /// a slot number, so the caller may also fill it before showing the window.
        /// </summary>
        public List<string> snames = new List<string>();                      //names of selected user scripts
        public List<string> sconstituents = new List<string>();               //names of constituents
        public List<string> scategorials = new List<string>();                //names of categorical variables
        /// <summary>
        /// Full paths of the .r and .py files found by readin; all five script combo boxes share
        /// this one list.
        /// </summary>
        private List<string> rlist = new List<string>();                      //names of R-scripts

        /// <summary>
        /// Becomes the Maximum of the four slot spinners, and 0 disables them.
        /// </summary>
        public int max = 0;                   //highest selectable slot number
        /// <summary>
        /// OnNewDC turns a point index into an x value by spacing the points evenly between these
        /// two.
        /// </summary>
        public float sw = 0, ew = 0;          //initial, final wavelength, needed to establish DC  
        /// <summary>
        /// dc &gt; 0 preselects the first offset option in readin, and dc == 0 preselects the
        /// manual one.
        /// </summary>
        public int ns = 0, nw = 0, dc = 0;    //no of spectra, wavelengths and coordinate of offset  
        public string xUnit = "";             //unit of x axis, shown with the offset position
        /// <summary>
        /// Indexed as [spectrum, point], with ns rows and nw columns, and read only by OnGuess.
        /// </summary>
        public float[,] spect = null;         //array of spectra for guessing offset

        /// <summary>
        /// When true, readin enables the user-defined script group.
        /// </summary>
        public bool EXPERT = false;

        public Math_Treatment()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run after the public fields are filled and before the window is shown, because it
        /// reads them only once. It binds each combo box to its list and disables every option
        /// whose list is empty or whose max is zero.
        /// </summary>
        public void readin()
        {
            myListCB.ItemsSource = liste;
            myList2CB.ItemsSource = liste;
            myList3CB.ItemsSource = liste;
            myList4CB.ItemsSource = liste;
            myListEMSCCB.ItemsSource = liste;
            myList5CB.ItemsSource = scategorials;
            myEPOSet.ItemsSource = listr;
            myNASConst.ItemsSource = sconstituents;
            myOSCConst.ItemsSource = sconstituents;
            myList6CB.ItemsSource = sconstituents;

            // Without profiles, the add, subtract, multiply, divide and EMSC choices have nothing
            // to select from, so they are disabled.
            if (liste.Count == 0)
            {
                myListCB.IsEnabled = false;
                myList2CB.IsEnabled = false;
                myList3CB.IsEnabled = false;
                myList4CB.IsEnabled = false;
                myMTSCemsc.IsEnabled = false;
                myListEMSCCB.IsEnabled = false;
            }
            if (scategorials.Count == 0)
                myMTOcateg.IsEnabled = false;
            if (listr.Count == 0)
            {
                myMTSCepo.IsEnabled = false;
                myEPOSet.IsEnabled = false;
            }
            
            // The first constituent is selected by default so that OnClose never sends index -1
            // for NAS, OSC or correlation when constituents exist.
            if (sconstituents.Count == 0)
            {
                myMTSCnas.IsEnabled = false;
                myMTSCosc.IsEnabled = false;
                myMTOcorr.IsEnabled = false;
            }
            else
            {
                myNASConst.SelectedIndex = 0;
                myOSCConst.SelectedIndex = 0;
                myList6CB.SelectedIndex = 0;
            }

            // Spinner values are 1-based slot numbers; 0 means no slot, and MTO2_Changed then
            // shows no name.
            myMTOAdd2.Maximum = max;
            myMTOSub2.Maximum = max;
            myMTOMul2.Maximum = max;
            myMTODiv2.Maximum = max;

            if (max == 0)
            {
                myMTOAdd2.IsEnabled = false;
                myMTOSub2.IsEnabled = false;
                myMTOMul2.IsEnabled = false;
                myMTODiv2.IsEnabled = false;
            }


            if (EXPERT)
            {
                myUDMT.IsEnabled = true;
            }

            // The environment variable is expanded to a per-user script folder, which is created
            // if it is missing.
            string s = @"%UserProfile%\Alligator\Script\";
            string appPath = System.Environment.ExpandEnvironmentVariables(s);

            if (!Directory.Exists(appPath))
            {
                // If creation fails, the exception is swallowed, the folder still does not exist,
                // and the next check skips the script list, so the script combo boxes stay
                // unbound.
                try { Directory.CreateDirectory(appPath); }
                catch (Exception ex)
                {
                    string msg = ex.Message + "\n\n" + ex.StackTrace.ToString();
                }
            }

            if (Directory.Exists(appPath))
            {
                foreach (string name in Directory.GetFiles(appPath))
                {
                    // The comparison is lowercased, so ".R" and ".PY" files are listed as well;
                    // any other file is skipped.
                    if (name.ToLower().EndsWith(".r")) rlist.Add(name);
                    if (name.ToLower().EndsWith(".py")) rlist.Add(name);
                }
                myUDList1CB.ItemsSource = rlist;
                myUDList2CB.ItemsSource = rlist;
                myUDList3CB.ItemsSource = rlist;
                myUDList4CB.ItemsSource = rlist;
                myUDList5CB.ItemsSource = rlist;
            }

            // The spinner starts at the caller's offset and is capped at nw, the number of points.
            myMTODCValue.Value = dc;
            myMTODCValue.Maximum = nw;
            // A negative dc matches neither branch, so neither offset option is preselected.
            if (dc > 0)
            {
                myMTODC1.IsEnabled = true; myMTODC1a.IsEnabled = true;
                myMTODC1.IsChecked = true;
            }
            else if (dc == 0)
            {
                myMTODC1.IsEnabled = false; myMTODC1a.IsEnabled = false;
                myMTODC2.IsChecked = true;
            }
        }

        /// <summary>
        /// Walks the options in a fixed order and encodes the first match into kind, param or
        /// script, then closes with DialogResult true. The two polynomial checks return early and
        /// leave the dialog open so the user can correct the values. If no option matches, a
        /// message is shown, but the dialog still closes with DialogResult true and kind unchanged.
        /// </summary>
        private void OnClose(object sender, RoutedEventArgs e)
        {
            if (mySmooth.IsChecked == true && myMTSma.IsChecked == true)
            {
                kind = 1; param[0] = 1; param[1] = (int)myMTSmaDP.Value;
            }
            else if (mySmooth.IsChecked == true && myMTSbin.IsChecked == true)
            {
                kind = 18; param[0] = 1; param[1] = (int)myMTSbinDP.Value;
            }
            else if (myScatter.IsChecked == true)
            {
                // param[0] picks the scatter method from 1 to 9; MSC and EMSC use param[2] to
                // choose between the plain result (0) and the removed part (1).
                kind = 2;
                if (myMTSCsnvdet.IsChecked == true) param[0] = 1;
                else if (myMTSCsnv.IsChecked == true) param[0] = 2;
                else if (myMTSCdetrend.IsChecked == true) param[0] = 3;
                else if (myMTSCmsc.IsChecked == true)
                {
                    param[0] = 4;
                    if (myMSC.IsChecked == true) param[2] = 0;
                    else if (myMSCrem.IsChecked == true) param[2] = 1;
                }
                else if (myMTSCemsc.IsChecked == true)
                {
                    param[0] = 5;
                    // This is the index into liste of the chosen profile, or -1 if none is
                    // selected.
                    param[1] = (int)myListEMSCCB.SelectedIndex;
                    if (myEMSC.IsChecked == true) param[2] = 0;
                    else if (myEMSCrem.IsChecked == true) param[2] = 1;
                }
                else if (myMTSCcr.IsChecked == true) param[0] = 6;
                else if (myMTSCas.IsChecked == true) param[0] = 8;
                else if (myMTSCno.IsChecked == true) param[0] = 7;
                else if (myMTSCvsn.IsChecked == true)
                {
                    param[0] = 9;
                    if (myVSN.IsChecked == true) param[1] = 1;
                    else param[1] = 0;
                    // The tolerance is scaled by 1,000,000 and truncated, so 0.0005 is sent as 500
                    // and the caller must divide it back.
                    param[2] = (int)(myVSNTol.Value * 1000000); param[3] = (int)myVSNBst.Value;
                }
            }
            else if (mySignal.IsChecked == true)
            {
                // kind 2 is kept only if none of the three signal options is checked; otherwise it
                // is replaced by 32, 33 or 34.
                kind = 2;
                if (myMTSCepo.IsChecked == true)
                {
                    kind = 32; param[1] = (int)myEPOFac.Value; param[2] = myEPOSet.SelectedIndex;
                    if (myEPO.IsChecked == true) param[3] = 0;
                    else if (myEPOrem.IsChecked == true) param[3] = 1;
                    else if (myEPOproj.IsChecked == true) param[3] = 2;
                    // The factor is scaled by 1000, so 1.5 is sent as 1500.
                    param[0] = (int)(myEPOFactor.Value * 1000);
                }
                else if (myMTSCnas.IsChecked == true)
                {
                    kind = 33; param[1] = (int)myNASFac.Value; param[2] = myNASConst.SelectedIndex;
                    if (myNAS.IsChecked == true) param[3] = 0;
                    else if (myNASrem.IsChecked == true) param[3] = 1;
                    else if (myNASproj.IsChecked == true) param[3] = 2;
                }
                else if (myMTSCosc.IsChecked == true)
                {
                    kind = 34; param[1] = (int)myOSCFac.Value; param[2] = myOSCConst.SelectedIndex;
                    if (myOSC.IsChecked == true) param[3] = 0;
                    else if (myOSCrem.IsChecked == true) param[3] = 1;
                }
            }
            else if (myDerivative.IsChecked == true && myMTDerisi.IsChecked == true)
            {
                kind = 3; param[0] = (int)myMTDi1.Value; param[1] = (int)myMTDi2.Value;
                param[2] = (int)myMTDi3.Value; param[3] = (int)myMTDi4.Value;
            }
            else if (myDerivative.IsChecked == true && myMTDernor.IsChecked == true)
            {
                kind = 31; param[0] = (int)myMTDn1.Value; param[1] = (int)myMTDn2.Value; param[2] = (int)myMTDn3.Value;
            }
            else if (myDerivative.IsChecked == true && myMTDersg.IsChecked == true)
            {
                kind = 4; param[0] = (int)myMTDsgDG1.Value; param[1] = (int)myMTDsgDPl.Value;
                param[2] = (int)myMTDsgDPr.Value; param[3] = (int)myMTDsgDG.Value;
                // The window stays open when param[0] (from myMTDsgDG1) is greater than param[3]
                // (from myMTDsgDG).
                if (param[0] > param[3])
                {
                    MessageBox.Show("Degree of polynom must be as large or larger than the degree of derivative!");
                    return;
                }
                // The window stays open when the left plus right point counts are below param[3];
                // for example 2 + 2 points with degree 5 fails, while 3 + 2 passes.
                if (param[1] + param[2] < param[3])
                {
                    MessageBox.Show("No of data ppints used in calculation need to be larger than the degree of polynom!");
                    return;
                }
            }
            else if (mySmooth.IsChecked == true && myMTSsg.IsChecked == true)
            {
                // param[0] is 0 here, which separates this smoothing from the derivative branch
                // whose param[0] is set from a spinner.
                kind = 5; param[0] = 0; param[1] = (int)myMTSsgDPl.Value; param[2] = (int)myMTSsgDPr.Value; param[3] = (int)myMTSsgDG.Value;
                if (param[1] + param[2] < param[3])
                {
                    MessageBox.Show("No of data ppints used in calculation need to be larger than the degree of polynom!");
                    return;
                }
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpemc.IsChecked == true)
            {
                kind = 19;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeas.IsChecked == true)
            {
                kind = 20;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeno.IsChecked == true)
            {
                kind = 24;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeps.IsChecked == true)
            {
                kind = 21;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpepo.IsChecked == true)
            {
                kind = 22;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpevs.IsChecked == true)
            {
                kind = 23;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeadd.IsChecked == true)
            {
                // The value is scaled by 10000 and truncated, so 0.25 becomes 2500.
                kind = 11; param[0] = (int)(myMTOAdd.Value * 10000);
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpemul.IsChecked == true)
            {
                kind = 12; param[0] = (int)(myMTOMul.Value * 10000);
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeAddS.IsChecked == true)
            {
                // param[0] is the profile index (-1 when Spec_Click has just reset it), and
                // param[1] is the 1-based slot number, where 0 means none.
                kind = 13; param[0] = myListCB.SelectedIndex; param[1] = (int)myMTOAdd2.Value;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeSubS.IsChecked == true)
            {
                kind = 14; param[0] = myList2CB.SelectedIndex; param[1] = (int)myMTOSub2.Value;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeMulS.IsChecked == true)
            {
                // Multiply and divide by a spectrum use kind 113 and 114, not the next numbers
                // after 13 and 14.
                kind = 113; param[0] = myList3CB.SelectedIndex; param[1] = (int)myMTOMul2.Value;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeDivS.IsChecked == true)
            {
                kind = 114; param[0] = myList4CB.SelectedIndex; param[1] = (int)myMTODiv2.Value;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeAbsR.IsChecked == true)
            {
                kind = 16;
            }
            else if (mySpectroscopic.IsChecked == true && myMTSpeRAbs.IsChecked == true)
            {
                kind = 17;
            }
            else if (myOthers.IsChecked == true && myMTOmean.IsChecked == true)
            {
                kind = 41;
                // param[0] is the grouping key from 1 to 6, and falls back to 1 when no key is
                // checked; param[1] is the chosen categorical index and is sent even when another
                // key is used.
                if (myMTOall.IsChecked == true) param[0] = 1;
                else if (myMTOname.IsChecked == true) param[0] = 2;
                else if (myMTOdate.IsChecked == true) param[0] = 3;
                else if (myMTOcode.IsChecked == true) param[0] = 4;
                else if (myMTOsource.IsChecked == true) param[0] = 5;
                else if (myMTOcateg.IsChecked == true) param[0] = 6;
                else param[0] = 1;
                param[1] = myList5CB.SelectedIndex;
            }
            else if (myOthers.IsChecked == true && myMTOsd.IsChecked == true)
            {
                kind = 42;
                if (myMTOall.IsChecked == true) param[0] = 1;
                else if (myMTOname.IsChecked == true) param[0] = 2;
                else if (myMTOdate.IsChecked == true) param[0] = 3;
                else if (myMTOcode.IsChecked == true) param[0] = 4;
                else if (myMTOsource.IsChecked == true) param[0] = 5;
                else if (myMTOcateg.IsChecked == true) param[0] = 6;
                else param[0] = 1;
                param[1] = myList5CB.SelectedIndex;
            }
            else if (myOthers.IsChecked == true && myMTOmm.IsChecked == true)
            {
                kind = 43;
            }
            else if (myOthers.IsChecked == true && myMTOcorr.IsChecked == true)
            {
                kind = 44; param[0] = myList6CB.SelectedIndex;
            }
            else if (myOthers.IsChecked == true && myMTOaddNoise.IsChecked == true)
            {
                // The noise level is scaled by 1,000,000, so 0.001 becomes 1000.
                kind = 45; param[0] = (int)(myMTONoiseValue.Value * 1000000);
            }
            else if (myOthers.IsChecked == true && myMTODC1.IsChecked == true)
            {
                // The three offset choices share kind 46 and differ only in param[0]: 0, the
                // negated spinner position, or the positive spinner position.
                kind = 46;
                param[0] = 0;
            }
            else if (myOthers.IsChecked == true && myMTODC1a.IsChecked == true)
            {
                kind = 46;
                param[0] = -1 * (int)myMTODCValue.Value;
            }
            else if (myOthers.IsChecked == true && myMTODC2.IsChecked == true)
            {
                kind = 46;
                param[0] = (int)myMTODCValue.Value;
            }
            else if (myUDMT.IsChecked == true && myMTUD1.IsChecked == true)
            {
                kind = 101;
                // The combo box text is the full path stored in rlist, or an empty string if
                // nothing is chosen.
                script = myUDList1CB.Text;
            }
            else if (myUDMT.IsChecked == true && myMTUD2.IsChecked == true)
            {
                kind = 102;
                script = myUDList2CB.Text;
            }
            else if (myUDMT.IsChecked == true && myMTUD3.IsChecked == true)
            {
                kind = 103;
                script = myUDList3CB.Text;
            }
            else if (myUDMT.IsChecked == true && myMTUD4.IsChecked == true)
            {
                kind = 104;
                script = myUDList4CB.Text;
            }
            else if (myUDMT.IsChecked == true && myMTUD5.IsChecked == true)
            {
                kind = 105;
                script = myUDList5CB.Text;
            }
            else MessageBox.Show("Pre treatment transfer missing");

            // This always runs, whatever option was chosen, so snames reflects the five script
            // selections after every confirm.
            snames.Clear();
            snames.Add(myUDList1CB.Text);
            snames.Add(myUDList2CB.Text);
            snames.Add(myUDList3CB.Text);
            snames.Add(myUDList4CB.Text);
            snames.Add(myUDList5CB.Text);

            DialogResult = true;
            // base.Close is needed because Close in this class refers to a named element (it is
            // used as Close.Focus), which hides the window's Close method.
            base.Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            base.Close();
        }

        /// <summary>
        /// Collapses every group panel so that only one is visible after Kind_Click shows it.
        /// </summary>
        private void ClearAlgo()
        {
            myMTSmooth.Visibility = Visibility.Collapsed;
            myMTScatter.Visibility = Visibility.Collapsed;
            myMTDer.Visibility = Visibility.Collapsed;
            myMTSignal.Visibility = Visibility.Collapsed;
            myMTSpec.Visibility = Visibility.Collapsed;
            myMTOthers.Visibility = Visibility.Collapsed;
            myMTUD.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Collapses every parameter panel; each click handler calls this first and then shows the
        /// single panel that matches the checked option.
        /// </summary>
        private void ClearParam()
        {
            mySmMA.Visibility = Visibility.Collapsed;
            mySmSG.Visibility = Visibility.Collapsed;
            mySCMSC.Visibility = Visibility.Collapsed;
            mySCVSN.Visibility = Visibility.Collapsed;
            mySCEMSC.Visibility = Visibility.Collapsed;
            mySmBIN.Visibility = Visibility.Collapsed;
            myDerISI.Visibility = Visibility.Collapsed;
            myDerNor.Visibility = Visibility.Collapsed;
            myDerSG.Visibility = Visibility.Collapsed;
            mySCEPO.Visibility = Visibility.Collapsed;
            mySCNAS.Visibility = Visibility.Collapsed;
            mySCOSC.Visibility = Visibility.Collapsed;
            mySpecAdd.Visibility = Visibility.Collapsed;
            mySpecMul.Visibility = Visibility.Collapsed;
            mySpecAdd2.Visibility = Visibility.Collapsed;
            mySpecSub2.Visibility = Visibility.Collapsed;
            mySpecMul2.Visibility = Visibility.Collapsed;
            mySpecDiv2.Visibility = Visibility.Collapsed;
            myOtherMean.Visibility = Visibility.Collapsed;
            myOtherCorr.Visibility = Visibility.Collapsed;
            myOtherNoise.Visibility = Visibility.Collapsed;
            myOtherDC.Visibility = Visibility.Collapsed;
            myUDp1.Visibility = Visibility.Collapsed;
            myUDp2.Visibility = Visibility.Collapsed;
            myUDp3.Visibility = Visibility.Collapsed;
            myUDp4.Visibility = Visibility.Collapsed;
            myUDp5.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Resets both layers, shows the panel for the checked group and checks that group's first
        /// sub-option. Checking it in code does not show its parameter panel by itself, so the
        /// matching panel is made visible here.
        /// </summary>
        private void Kind_Click(object sender, RoutedEventArgs e)
        {
            ClearAlgo();
            ClearParam();

            if (mySmooth.IsChecked == true)
            {
                myMTSmooth.Visibility = Visibility.Visible;
                myMTSma.IsChecked = true;
                mySmMA.Visibility = Visibility.Visible;
            }
            else if (myScatter.IsChecked == true)
            {
                myMTScatter.Visibility = Visibility.Visible;
                myMTSCsnvdet.IsChecked = true;
            }
            else if (myDerivative.IsChecked == true)
            {
                myMTDer.Visibility = Visibility.Visible;
                myMTDerisi.IsChecked = true;
                myDerISI.Visibility = Visibility.Visible;
            }
            else if (mySignal.IsChecked == true)
            {
                myMTSignal.Visibility = Visibility.Visible;
                // Reference spectra are preferred; if neither list has entries, no signal option
                // is checked and no parameter panel is shown.
                if (listr.Count > 0)
                {
                    myMTSCepo.IsChecked = true;
                    mySCEPO.Visibility = Visibility.Visible;
                    myEPOSet.SelectedIndex = 0;
                }
                else if (sconstituents.Count > 0)
                {
                    myMTSCnas.IsChecked = true;
                    mySCNAS.Visibility = Visibility.Visible;
                    myNASConst.SelectedIndex = 0;
                }
            }
            else if (mySpectroscopic.IsChecked == true)
            {
                myMTSpec.Visibility = Visibility.Visible;
                myMTSpemc.IsChecked = true;
            }
            else if (myOthers.IsChecked == true)
            {
                myMTOthers.Visibility = Visibility.Visible;
                myMTOmean.IsChecked = true;
                myOtherMean.Visibility = Visibility.Visible;
                myOtherCorr.Visibility = Visibility.Collapsed;
            }
            else if (myUDMT.IsChecked == true)
            {
                myMTUD.Visibility = Visibility.Visible;
                myMTUD1.IsChecked = true;
                myUDp1.Visibility = Visibility.Visible;
            }
            // Focus is moved to the confirm element after every choice so that Enter accepts the
            // dialog.
            Close.Focus();
        }

        private void Smooth_Click(object sender, RoutedEventArgs e)
        {
            ClearParam();
            if (myMTSma.IsChecked == true) { mySmMA.Visibility = Visibility.Visible; }
            else if (myMTSsg.IsChecked == true) { mySmSG.Visibility = Visibility.Visible; }
            else if (myMTSbin.IsChecked == true) { mySmBIN.Visibility = Visibility.Visible; }
            Close.Focus();
        }

        /// <summary>
        /// Also handles EPO, NAS and OSC, so those options work whichever panel raises the click.
        /// </summary>
        private void Scatter_Click(object sender, RoutedEventArgs e)
        {
            ClearParam();
            // Selecting index 0 makes OnClose send the first profile unless the user picks
            // another.
            if (myMTSCemsc.IsChecked == true) { mySCEMSC.Visibility = Visibility.Visible; myListEMSCCB.SelectedIndex = 0; }
            else if (myMTSCmsc.IsChecked == true) { mySCMSC.Visibility = Visibility.Visible; }
            else if (myMTSCvsn.IsChecked == true) { mySCVSN.Visibility = Visibility.Visible; }
            else if (myMTSCepo.IsChecked == true) { mySCEPO.Visibility = Visibility.Visible; myEPOSet.SelectedIndex = 0; }
            else if (myMTSCnas.IsChecked == true) { mySCNAS.Visibility = Visibility.Visible; myNASConst.SelectedIndex = 0; }
            else if (myMTSCosc.IsChecked == true) { mySCOSC.Visibility = Visibility.Visible; myOSCConst.SelectedIndex = 0; }
            Close.Focus();
        }

        private void Signal_Click(object sender, RoutedEventArgs e)
        {
            ClearParam();
            if (myMTSCepo.IsChecked == true) { mySCEPO.Visibility = Visibility.Visible; myEPOSet.SelectedIndex = 0; }
            else if (myMTSCnas.IsChecked == true) { mySCNAS.Visibility = Visibility.Visible; myNASConst.SelectedIndex = 0; }
            else if (myMTSCosc.IsChecked == true) { mySCOSC.Visibility = Visibility.Visible; myOSCConst.SelectedIndex = 0; }
            Close.Focus();
        }

        private void Der_Click(object sender, RoutedEventArgs e)
        {
            ClearParam();
            if (myMTDerisi.IsChecked == true) { myDerISI.Visibility = Visibility.Visible; }
            else if (myMTDernor.IsChecked == true) { myDerNor.Visibility = Visibility.Visible; }
            else if (myMTDersg.IsChecked == true) { myDerSG.Visibility = Visibility.Visible; }
            Close.Focus();
        }

        private void Spec_Click(object sender, RoutedEventArgs e)
        {
            ClearParam();
            if (myMTSpeadd.IsChecked == true) { mySpecAdd.Visibility = Visibility.Visible; }
            else if (myMTSpemul.IsChecked == true) { mySpecMul.Visibility = Visibility.Visible; }
            else if (myMTSpeAddS.IsChecked == true) { mySpecAdd2.Visibility = Visibility.Visible; myListCB.SelectedIndex = -1; myMTOAdd2.Value = 0; }
            else if (myMTSpeSubS.IsChecked == true) { mySpecSub2.Visibility = Visibility.Visible; myList2CB.SelectedIndex = -1; myMTOSub2.Value = 0; }
            else if (myMTSpeMulS.IsChecked == true) { mySpecMul2.Visibility = Visibility.Visible; myList3CB.SelectedIndex = -1; myMTOMul2.Value = 0; }
            else if (myMTSpeDivS.IsChecked == true) { mySpecDiv2.Visibility = Visibility.Visible; myList4CB.SelectedIndex = -1; myMTODiv2.Value = 0; }
            Close.Focus();
        }

        private void Oth_Click(object sender, RoutedEventArgs e)
        {
            ClearParam();
            // Mean and standard deviation share one panel; the offset panel appears only for
            // myMTODetector, and any unmatched option collapses all four panels.
            if (myMTOmean.IsChecked == true) { myOtherMean.Visibility = Visibility.Visible; myOtherCorr.Visibility = Visibility.Collapsed; myOtherNoise.Visibility = Visibility.Collapsed; myOtherDC.Visibility = Visibility.Collapsed; }
            else if (myMTOsd.IsChecked == true) { myOtherMean.Visibility = Visibility.Visible; myOtherCorr.Visibility = Visibility.Collapsed; myOtherNoise.Visibility = Visibility.Collapsed; myOtherDC.Visibility = Visibility.Collapsed; }
            else if (myMTOcorr.IsChecked == true) { myOtherMean.Visibility = Visibility.Collapsed; myOtherCorr.Visibility = Visibility.Visible; myOtherNoise.Visibility = Visibility.Collapsed; myOtherDC.Visibility = Visibility.Collapsed; }
            else if (myMTOaddNoise.IsChecked == true) { myOtherMean.Visibility = Visibility.Collapsed; myOtherCorr.Visibility = Visibility.Collapsed; myOtherNoise.Visibility = Visibility.Visible; myOtherDC.Visibility = Visibility.Collapsed; }
            else if (myMTODetector.IsChecked == true) { myOtherMean.Visibility = Visibility.Collapsed; myOtherCorr.Visibility = Visibility.Collapsed; myOtherNoise.Visibility = Visibility.Collapsed; myOtherDC.Visibility = Visibility.Visible; }
            else { myOtherMean.Visibility = Visibility.Collapsed; myOtherCorr.Visibility = Visibility.Collapsed; myOtherNoise.Visibility = Visibility.Collapsed; myOtherDC.Visibility = Visibility.Collapsed; }
            Close.Focus();
        }

        /// <summary>
        /// Shows the name for a 1-based slot number by reading snames at value - 1. For example, a
        /// value of 3 with five names shows snames[2], while 0 or any value above the list's count
        /// clears the label. It returns early if the label element has not been created yet.
        /// </summary>
        private void MTO2_Changed(object sender, RoutedEventArgs e)
        {
            if (sender == myMTOAdd2)
            {
                if (myMTOAdd2t == null) return;
                if (myMTOAdd2.Value > 0 && snames.Count >= (int)myMTOAdd2.Value)
                    myMTOAdd2t.Text = "Name: " + snames[(int)myMTOAdd2.Value - 1];
                else myMTOAdd2t.Text = "";
            }
            else if (sender == myMTOSub2)
            {
                if (myMTOSub2t == null) return;
                if (myMTOSub2.Value > 0 && snames.Count >= (int)myMTOSub2.Value)
                    myMTOSub2t.Text = "Name: " + snames[(int)myMTOSub2.Value - 1];
                else myMTOSub2t.Text = "";
            }
            else if (sender == myMTOMul2)
            {
                if (myMTOMul2t == null) return;
                if (myMTOMul2.Value > 0 && snames.Count >= (int)myMTOMul2.Value)
                    myMTOMul2t.Text = "Name: " + snames[(int)myMTOMul2.Value - 1];
                else myMTOMul2t.Text = "";
            }
            else if (sender == myMTODiv2)
            {
                if (myMTODiv2t == null) return;
                if (myMTODiv2.Value > 0 && snames.Count >= (int)myMTODiv2.Value)
                    myMTODiv2t.Text = "Name: " + snames[(int)myMTODiv2.Value - 1];
                else myMTODiv2t.Text = "";
            }
            Close.Focus();
        }

        /// <summary>
        /// Converts a point index to an x value as sw + DCPos * (ew - sw) / (nw - 1). For example,
        /// sw = 400, ew = 2500 and nw = 1051 give a step of 2, so position 100 shows 600 and the
        /// unit. It is skipped when nw is 1 or less, where the step would divide by zero.
        /// </summary>
        private void OnNewDC(object sender, RoutedEventArgs e)
        {
            int DCPos = (int)myMTODCValue.Value;

            if (myMTODCValue2 != null && nw > 1)
            {
                if (DCPos > 0) myMTODCValue2.Text = (sw + (DCPos * (ew - sw)) / (nw - 1)).ToString() + " " + xUnit;
                else myMTODCValue2.Text = "";
            }
        }

        /// <summary>
        /// Estimates the offset point as the place where most spectra show a step that is unusually
        /// large compared with their own average change. The spinner is set only when the result is
        /// clear; any exception, such as spect being null or nw being 0 (Max on an empty array), is
        /// caught and leaves the spinner unchanged.
        /// </summary>
        private void OnGuess(object sender, RoutedEventArgs e)
        {
            try
            {
                // wp and deriv are computed but do not affect the outcome.
                double wp = (ew - sw) / (nw - 1);
                double deriv = 0;
                int[] count = new int[nw];
                int offset;

                for (int spect_no = 0; spect_no < ns; spect_no++)
                {
                    double avg = 0;
                    for (int i = 1; i < nw - 1; i++)
                    {
                        if (Math.Abs(spect[spect_no, i] - spect[spect_no, i - 1]) > deriv) deriv = Math.Abs(spect[spect_no, i] - spect[spect_no, i - 1]);
                        avg = avg + Math.Abs(spect[spect_no, i] - spect[spect_no, i - 1]);
                    }
                    // This is the mean absolute difference between neighbouring points for this
                    // spectrum. It sums over i = 1..nw-2 but divides by nw - 1.
                    avg = avg / (nw - 1);

                    for (int i = 1; i < nw - 1; i++)
                    {
                        // A point counts as a step for this spectrum when its jump to the next
                        // point is more than five times that mean.
                        if (Math.Abs(spect[spect_no, i] - spect[spect_no, i + 1]) > 5 * avg)
                        {
                            count[i]++;
                        }
                    }

                }

                offset = 0;
                // Because the comparison uses ==, the last index with the highest count wins;
                // indices 0 and nw-1 are never counted.
                for (int i = 1; i < nw - 1; i++)
                {
                    if (count[i] == count.Max()) offset = i;
                }

                Console.Out.WriteLine(count.Max());
                // The spinner is set only if the step appears in more than 90 percent of the
                // spectra; with ns = 10, a count of 10 sets the offset, while 9 gives exactly 0.9
                // and resets it to 0. With ns = 0 the ratio is NaN, so the value is 0.
                if (count.Max() / (double)ns > 0.9) myMTODCValue.Value = offset;
                else myMTODCValue.Value = 0;
            }
            catch (Exception err)
            {
                string msg = err.Message + "\n\n" + err.StackTrace.ToString();
            }

        }

        /// <summary>
        /// Shows only the parameter panel of the checked script slot from 1 to 5.
        /// </summary>
        private void UD_Click(object sender, RoutedEventArgs e)
        {
            ClearParam();
            if (myMTUD1.IsChecked == true) myUDp1.Visibility = Visibility.Visible;
            else if (myMTUD2.IsChecked == true) myUDp2.Visibility = Visibility.Visible;
            else if (myMTUD3.IsChecked == true) myUDp3.Visibility = Visibility.Visible;
            else if (myMTUD4.IsChecked == true) myUDp4.Visibility = Visibility.Visible;
            else if (myMTUD5.IsChecked == true) myUDp5.Visibility = Visibility.Visible;
            Close.Focus();
        }
    }
}
