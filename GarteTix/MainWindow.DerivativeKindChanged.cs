/*
 * Reconfigures groups of numeric parameter inputs and their caption labels when a derivative-kind
 * combo box changes. The sender's name picks the family: names containing "2derivative"
 * (case-insensitive) drive the PLS2, my2 and MLR2 groups, and every other name drives the MLR,
 * PLS, l, s, ANN, PCA and plain my groups. The combo's text picks one of four presets. "none"
 * disables the inputs, while "ISI", "Norris" and "Savitzky-Golay" enable them, relabel each
 * group's four slots and load default values and bounds. Both families write the captions
 * myDerivativeLbL, myGapLbL, mySmoothLbL and mySmooth2LbL, so the combo changed last decides what
 * those labels show.
 */
using System;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace GarteTix
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Handler shared by the derivative-kind combo boxes; it reads nothing from the EventArgs
        /// and depends only on the sender and the sender's current Text. Each group has four slots
        /// in a fixed order: derivative or order, gap, smooth, and second smooth. Each slot is a
        /// control with IsEnabled, Value, Minimum and Maximum plus a caption label. A preset
        /// touches those properties group by group, so the order in which groups are handled does
        /// not change the result.
        /// </summary>
        private void OnDerKindChanged(object sender, EventArgs e)
        {
            // A sender that is not a ComboBox throws InvalidCastException here, before any control
            // has been changed.
            ComboBox cmb = (ComboBox)sender;
            // The name is lower-cased before the substring test, so its casing does not matter.
            // For example, a name such as "PLS2DerivativeKind" becomes "pls2derivativekind" and
            // matches, while "DerivativeKind" has no "2derivative" and goes to the else branch.
            if ((sender as ComboBox).Name.ToLower().Contains("2derivative"))
            {
                // Text comparisons are exact and case-sensitive, so any text other than the four
                // preset strings leaves every control unchanged. "none" only disables the twelve
                // inputs of the PLS2, my2 and MLR2 groups. Their captions, values and bounds keep
                // whatever the previous preset set, and any later preset overwrites them on
                // re-enable.
                if (cmb.Text == "none")
                {

                    myPLS2Derivative.IsEnabled = false;
                    myPLS2Gap.IsEnabled = false;
                    myPLS2Smooth.IsEnabled = false;
                    myPLS2Smooth2.IsEnabled = false;
                    my2Derivative.IsEnabled = false;
                    my2Gap.IsEnabled = false;
                    my2Smooth.IsEnabled = false;
                    my2Smooth2.IsEnabled = false;
                    myMLR2Derivative.IsEnabled = false;
                    myMLR2Gap.IsEnabled = false;
                    myMLR2Smooth.IsEnabled = false;
                    myMLR2Smooth2.IsEnabled = false;


                }
                else if (cmb.Text == "ISI")
                {
                    // ISI preset for the PLS2 group: all four slots enabled and captioned
                    // Derivative, Gap, Smooth and 2. Smooth.
                    myPLS2Derivative.IsEnabled = true;
                    myPLS2Gap.IsEnabled = true;
                    myPLS2Smooth.IsEnabled = true;
                    myPLS2Smooth2.IsEnabled = true;

                    Derivative2LbL.Content = "Derivative: ";
                    Gap2LbL.Content = "Gap: ";
                    SmoothbLbL.Content = "Smooth: ";
                    Smoothb2LbL.Content = "2. Smooth: ";

                    // ISI defaults are 1, 4, 4, 1. Both smoothing slots get a floor of 1, whereas
                    // Norris and Savitzky-Golay lower the third slot's floor to 0.
                    myPLS2Derivative.Value = 1;
                    myPLS2Gap.Value = 4;
                    myPLS2Smooth.Value = 4;
                    myPLS2Smooth2.Value = 1;
                    myPLS2Smooth.Minimum = 1;
                    myPLS2Smooth2.Minimum = 1;

                    // The my2 inputs share the myDerivativeLbL family of captions with the plain
                    // my group of the other family, so these captions also sit over the plain my
                    // inputs.
                    my2Derivative.IsEnabled = true;
                    my2Gap.IsEnabled = true;
                    my2Smooth.IsEnabled = true;
                    my2Smooth2.IsEnabled = true;

                    myDerivativeLbL.Content = "Derivative: ";
                    myGapLbL.Content = "Gap: ";
                    mySmoothLbL.Content = "Smooth: ";
                    mySmooth2LbL.Content = "2. Smooth: ";

                    // The my2 group gets the same 1, 4, 4, 1 defaults and floors of 1 as PLS2.
                    my2Derivative.Value = 1;
                    my2Gap.Value = 4;
                    my2Smooth.Value = 4;
                    my2Smooth2.Value = 1;
                    my2Smooth.Minimum = 1;
                    my2Smooth2.Minimum = 1;

                    // The MLR2 group repeats the ISI preset, with its own MLR-prefixed captions.
                    myMLR2Derivative.IsEnabled = true;
                    myMLR2Gap.IsEnabled = true;
                    myMLR2Smooth.IsEnabled = true;
                    myMLR2Smooth2.IsEnabled = true;

                    MLRDerivative2LbL.Content = "Derivative: ";
                    MLRGap2LbL.Content = "Gap: ";
                    MLRSmoothbLbL.Content = "Smooth: ";
                    MLRSmoothb2LbL.Content = "2. Smooth: ";
                    // The floors of 1 are set here ahead of the values, the reverse of the PLS2
                    // and my2 blocks.
                    myMLR2Smooth.Minimum = 1;
                    myMLR2Smooth2.Minimum = 1;

                    myMLR2Derivative.Value = 1;
                    myMLR2Gap.Value = 4;
                    myMLR2Smooth.Value = 4;
                    myMLR2Smooth2.Value = 1;

                    // Sets a maximum of 40 on the PLS2 and MLR2 smoothing slots, replacing the 6
                    // that the Savitzky-Golay preset puts on the fourth slot.
                    myPLS2Smooth.Maximum = 40;
                    myPLS2Smooth2.Maximum = 40;
                    myMLR2Smooth.Maximum = 40;
                    myMLR2Smooth2.Maximum = 40;

                }
                else if (cmb.Text == "Norris")
                {
                    // Norris uses three parameters: the fourth slot is disabled and its caption
                    // blanked to a single space. The third slot is captioned Segment for PLS2 and
                    // MLR2 and Smooth for my2.
                    myPLS2Derivative.IsEnabled = true;
                    myPLS2Gap.IsEnabled = true;
                    myPLS2Smooth.IsEnabled = true;
                    myPLS2Smooth2.IsEnabled = false;

                    Derivative2LbL.Content = "Derivative: ";
                    Gap2LbL.Content = "Gap: ";
                    SmoothbLbL.Content = "Segment: ";
                    Smoothb2LbL.Content = " ";

                    // Norris defaults for PLS2 are derivative 1, gap 7, segment 1, and 0 in the
                    // disabled fourth slot.
                    myPLS2Derivative.Value = 1;
                    myPLS2Gap.Value = 7;
                    myPLS2Smooth.Value = 1;
                    myPLSSmooth2.Minimum = 0;
                    myPLS2Smooth2.Value = 0;
                    myPLS2Smooth2.Minimum = 0;

                    // The my2 group follows the same Norris pattern, with its fourth slot
                    // disabled.
                    my2Derivative.IsEnabled = true;
                    my2Gap.IsEnabled = true;
                    my2Smooth.IsEnabled = true;
                    my2Smooth2.IsEnabled = false;

                    myDerivativeLbL.Content = "Derivative: ";
                    myGapLbL.Content = "Gap: ";
                    mySmoothLbL.Content = "Smooth: ";
                    mySmooth2LbL.Content = " ";

                    // The my2 defaults are 1, 7, 1, 0, and both smoothing slots get a floor of 0.
                    my2Derivative.Value = 1;
                    my2Gap.Value = 7;
                    my2Smooth.Value = 1;
                    my2Smooth2.Value = 0;
                    my2Smooth.Minimum = 0;
                    my2Smooth2.Minimum = 0;

                    // The MLR2 group is handled like PLS2 under Norris, with Segment as the third
                    // caption.
                    myMLR2Derivative.IsEnabled = true;
                    myMLR2Gap.IsEnabled = true;
                    myMLR2Smooth.IsEnabled = true;
                    myMLR2Smooth2.IsEnabled = false;

                    MLRDerivative2LbL.Content = "Derivative: ";
                    MLRGap2LbL.Content = "Gap: ";
                    MLRSmoothbLbL.Content = "Segment: ";
                    MLRSmoothb2LbL.Content = " ";
                    myMLR2Smooth.Minimum = 0;

                    // MLR2 defaults are 1, 7, 1, and 1 in the disabled fourth slot; the third
                    // slot's floor of 0 was set just above.
                    myMLR2Derivative.Value = 1;
                    myMLR2Gap.Value = 7;
                    myMLR2Smooth.Value = 1;
                    myMLR2Smooth2.Value = 1;

                    // The PLS2 and MLR2 smoothing maxima go back to 40, matching the ISI branch.
                    myPLS2Smooth.Maximum = 40;
                    myPLS2Smooth2.Maximum = 40;
                    myMLR2Smooth.Maximum = 40;
                    myMLR2Smooth2.Maximum = 40;
                }

                else if (cmb.Text == "Savitzky-Golay")
                {
                    // Savitzky-Golay relabels the four slots as Order, No. of dp left, No. of dp
                    // right and Degree polynom, and enables all of them.
                    myPLS2Derivative.IsEnabled = true;
                    myPLS2Gap.IsEnabled = true;
                    myPLS2Smooth.IsEnabled = true;
                    myPLS2Smooth2.IsEnabled = true;

                    Derivative2LbL.Content = "Order: ";
                    Gap2LbL.Content = "No. of dp left: ";
                    SmoothbLbL.Content = "No. of dp right: ";
                    Smoothb2LbL.Content = "Degree polynom: ";

                    // PLS2 starts with order 2, 7 for both dp counts and degree 3, and the third
                    // slot's floor drops to 0.
                    myPLS2Derivative.Value = 2;
                    myPLS2Gap.Value = 7;
                    myPLS2Smooth.Value = 7;
                    myPLS2Smooth2.Value = 3;
                    myPLS2Smooth.Minimum = 0;

                    // The my2 group gets the same captions through the shared myDerivativeLbL
                    // family of labels.
                    my2Derivative.IsEnabled = true;
                    my2Gap.IsEnabled = true;
                    my2Smooth.IsEnabled = true;
                    my2Smooth2.IsEnabled = true;

                    myDerivativeLbL.Content = "Order: ";
                    myGapLbL.Content = "No. of dp left: ";
                    mySmoothLbL.Content = "No. of dp right: ";
                    mySmooth2LbL.Content = "Degree polynom: ";

                    // The my2 group starts its fourth slot at 2, while PLS2 and MLR2 start theirs
                    // at 3.
                    my2Derivative.Value = 2;
                    my2Gap.Value = 7;
                    my2Smooth.Value = 7;
                    my2Smooth2.Value = 2;
                    my2Smooth.Minimum = 0;

                    // The MLR2 group is enabled, and its third slot's floor is set to 0 before the
                    // captions and values.
                    myMLR2Derivative.IsEnabled = true;
                    myMLR2Gap.IsEnabled = true;
                    myMLR2Smooth.IsEnabled = true;
                    myMLR2Smooth2.IsEnabled = true;
                    myMLR2Smooth.Minimum = 0;

                    MLRDerivative2LbL.Content = "Order: ";
                    MLRGap2LbL.Content = "No. of dp left: ";
                    MLRSmoothbLbL.Content = "No. of dp right: ";
                    MLRSmoothb2LbL.Content = "Degree polynom: ";

                    // MLR2 defaults are 2, 7, 7, 3, the same as PLS2.
                    myMLR2Derivative.Value = 2;
                    myMLR2Gap.Value = 7;
                    myMLR2Smooth.Value = 7;
                    myMLR2Smooth2.Value = 3;

                    // The fourth slot is capped at 6 for PLS2 and MLR2, and the defaults of 3 fall
                    // inside that range. A later ISI or Norris selection on this family raises the
                    // cap back to 40.
                    myPLS2Smooth.Maximum = 40;
                    myPLS2Smooth2.Maximum = 6;
                    myMLR2Smooth.Maximum = 40;
                    myMLR2Smooth2.Maximum = 6;
                }
            }
            else
            {
                // "none" for the second family disables all 28 inputs of the seven groups MLR,
                // PLS, l, s, ANN, PCA and plain my. Only the plain my group is also reset, to
                // ISI-style captions and values.
                if (cmb.Text == "none")
                {
                    myMLRDerivative.IsEnabled = false;
                    myMLRGap.IsEnabled = false;
                    myMLRSmooth.IsEnabled = false;
                    myMLRSmooth2.IsEnabled = false;
                    myPLSDerivative.IsEnabled = false;
                    myPLSGap.IsEnabled = false;
                    myPLSSmooth.IsEnabled = false;
                    myPLSSmooth2.IsEnabled = false;
                    mylDerivative.IsEnabled = false;
                    mylGap.IsEnabled = false;
                    mylSmooth.IsEnabled = false;
                    mylSmooth2.IsEnabled = false;
                    mysDerivative.IsEnabled = false;
                    mysGap.IsEnabled = false;
                    mysSmooth.IsEnabled = false;
                    mysSmooth2.IsEnabled = false;
                    myANNDerivative.IsEnabled = false;
                    myANNGap.IsEnabled = false;
                    myANNSmooth.IsEnabled = false;
                    myANNSmooth2.IsEnabled = false;
                    myDerivativePCA.IsEnabled = false;
                    myGapPCA.IsEnabled = false;
                    mySmoothPCA.IsEnabled = false;
                    mySmooth2PCA.IsEnabled = false;
                    myDerivative.IsEnabled = false;
                    myGap.IsEnabled = false;
                    mySmooth.IsEnabled = false;
                    mySmooth2.IsEnabled = false;

                    // These captions are shared with the my2 group, so choosing none here also
                    // resets the captions shown for that group.
                    myDerivativeLbL.Content = "Derivative: ";
                    myGapLbL.Content = "Gap: ";
                    mySmoothLbL.Content = "Smooth: ";
                    mySmooth2LbL.Content = "2. Smooth: ";

                    // The plain my group goes back to 1, 4, 4, 1 with floors of 1 on both
                    // smoothing slots, even while it stays disabled.
                    myDerivative.Value = 1;
                    myGap.Value = 4;
                    mySmooth.Value = 4;
                    mySmooth2.Value = 1;
                    mySmooth.Minimum = 1;
                    mySmooth2.Minimum = 1;


                }

                else if (cmb.Text == "ISI")
                {
                    // ISI preset for the MLR group: all four slots enabled and captioned
                    // Derivative, Gap, Smooth and 2. Smooth.
                    myMLRDerivative.IsEnabled = true;
                    myMLRGap.IsEnabled = true;
                    myMLRSmooth.IsEnabled = true;
                    myMLRSmooth2.IsEnabled = true;

                    MLRDerivativeLbL.Content = "Derivative: ";
                    MLRGapLbL.Content = "Gap: ";
                    MLRSmoothLbL.Content = "Smooth: ";
                    MLRSmooth2LbL.Content = "2. Smooth: ";

                    // Defaults are 1, 4, 4, 1. Only the third slot gets a floor of 1 here, and the
                    // fourth slot's floor is left as it was.
                    myMLRDerivative.Value = 1;
                    myMLRGap.Value = 4;
                    myMLRSmooth.Value = 4;
                    myMLRSmooth2.Value = 1;
                    myMLRSmooth.Minimum = 1;


                    // Same ISI preset for the PLS group, whose captions are the unprefixed
                    // DerivativeLbL, GapLbL, SmoothLbL and Smooth2LbL.
                    myPLSDerivative.IsEnabled = true;
                    myPLSGap.IsEnabled = true;
                    myPLSSmooth.IsEnabled = true;
                    myPLSSmooth2.IsEnabled = true;

                    DerivativeLbL.Content = "Derivative: ";
                    GapLbL.Content = "Gap: ";
                    SmoothLbL.Content = "Smooth: ";
                    Smooth2LbL.Content = "2. Smooth: ";

                    myPLSDerivative.Value = 1;
                    myPLSGap.Value = 4;
                    myPLSSmooth.Value = 4;
                    myPLSSmooth2.Value = 1;
                    myPLSSmooth.Minimum = 1;

                    // Same ISI preset for the l group, with l-prefixed captions.
                    mylDerivative.IsEnabled = true;
                    mylGap.IsEnabled = true;
                    mylSmooth.IsEnabled = true;
                    mylSmooth2.IsEnabled = true;

                    lDerivativeLbL.Content = "Derivative: ";
                    lGapLbL.Content = "Gap: ";
                    lSmoothLbL.Content = "Smooth: ";
                    lSmooth2LbL.Content = "2. Smooth: ";

                    mylDerivative.Value = 1;
                    mylGap.Value = 4;
                    mylSmooth.Value = 4;
                    mylSmooth2.Value = 1;
                    mylSmooth.Minimum = 1;

                    // Same ISI preset for the s group, with s-prefixed captions.
                    mysDerivative.IsEnabled = true;
                    mysGap.IsEnabled = true;
                    mysSmooth.IsEnabled = true;
                    mysSmooth2.IsEnabled = true;

                    sDerivativeLbL.Content = "Derivative: ";
                    sGapLbL.Content = "Gap: ";
                    sSmoothLbL.Content = "Smooth: ";
                    sSmooth2LbL.Content = "2. Smooth: ";

                    mysDerivative.Value = 1;
                    mysGap.Value = 4;
                    mysSmooth.Value = 4;
                    mysSmooth2.Value = 1;
                    mysSmooth.Minimum = 1;

                    // Same ISI preset for the ANN group, with ANN-prefixed captions.
                    myANNDerivative.IsEnabled = true;
                    myANNGap.IsEnabled = true;
                    myANNSmooth.IsEnabled = true;
                    myANNSmooth2.IsEnabled = true;

                    ANNDerivativeLbL.Content = "Derivative: ";
                    ANNGapLbL.Content = "Gap: ";
                    ANNSmoothLbL.Content = "Smooth: ";
                    ANNSmooth2LbL.Content = "2. Smooth: ";

                    myANNDerivative.Value = 1;
                    myANNGap.Value = 4;
                    myANNSmooth.Value = 4;
                    myANNSmooth2.Value = 1;
                    myANNSmooth.Minimum = 1;

                    // Same ISI preset for the PCA group, whose controls and captions carry PCA as
                    // a suffix.
                    myDerivativePCA.IsEnabled = true;
                    myGapPCA.IsEnabled = true;
                    mySmoothPCA.IsEnabled = true;
                    mySmooth2PCA.IsEnabled = true;

                    DerivativePCALbL.Content = "Derivative: ";
                    GapPCALbL.Content = "Gap: ";
                    SmoothPCALbL.Content = "Smooth: ";
                    Smooth2PCALbL.Content = "2. Smooth: ";

                    myDerivativePCA.Value = 1;
                    myGapPCA.Value = 4;
                    mySmoothPCA.Value = 4;
                    mySmooth2PCA.Value = 1;
                    mySmoothPCA.Minimum = 1;

                    // The fourth-slot maximum goes back to 40 in the six model groups, replacing
                    // the 6 that Savitzky-Golay sets.
                    myPLSSmooth2.Maximum = 40;
                    myMLRSmooth2.Maximum = 40;
                    mylSmooth2.Maximum = 40;
                    mysSmooth2.Maximum = 40;
                    myANNSmooth2.Maximum = 40;
                    mySmooth2PCA.Maximum = 40;

                    // The plain my group gets the ISI preset, with floors of 1 on both smoothing
                    // slots.
                    myDerivative.IsEnabled = true;
                    myGap.IsEnabled = true;
                    mySmooth.IsEnabled = true;
                    mySmooth2.IsEnabled = true;

                    myDerivativeLbL.Content = "Derivative: ";
                    myGapLbL.Content = "Gap: ";
                    mySmoothLbL.Content = "Smooth: ";
                    mySmooth2LbL.Content = "2. Smooth: ";

                    myDerivative.Value = 1;
                    myGap.Value = 4;
                    mySmooth.Value = 4;
                    mySmooth2.Value = 1;
                    mySmooth.Minimum = 1;
                    mySmooth2.Minimum = 1;
                }
                else if (cmb.Text == "Norris")
                {
                    // Norris for the MLR group: the fourth slot is disabled and blank-captioned,
                    // and the third slot becomes Segment.
                    myMLRDerivative.IsEnabled = true;
                    myMLRGap.IsEnabled = true;
                    myMLRSmooth.IsEnabled = true;
                    myMLRSmooth2.IsEnabled = false;

                    MLRDerivativeLbL.Content = "Derivative: ";
                    MLRGapLbL.Content = "Gap: ";
                    MLRSmoothLbL.Content = "Segment: ";
                    MLRSmooth2LbL.Content = " ";

                    // Defaults are 1, 7, 1, and 1 in the disabled fourth slot, and the segment
                    // floor drops to 0 so a segment of 0 can be entered.
                    myMLRDerivative.Value = 1;
                    myMLRGap.Value = 7;
                    myMLRSmooth.Value = 1;
                    myMLRSmooth2.Value = 1;
                    myMLRSmooth.Minimum = 0;


                    // Same Norris preset for the PLS group.
                    myPLSDerivative.IsEnabled = true;
                    myPLSGap.IsEnabled = true;
                    myPLSSmooth.IsEnabled = true;
                    myPLSSmooth2.IsEnabled = false;

                    DerivativeLbL.Content = "Derivative: ";
                    GapLbL.Content = "Gap: ";
                    SmoothLbL.Content = "Segment: ";
                    Smooth2LbL.Content = " ";

                    myPLSDerivative.Value = 1;
                    myPLSGap.Value = 7;
                    myPLSSmooth.Value = 1;
                    myPLSSmooth2.Value = 1;
                    myPLSSmooth.Minimum = 0;

                    // Same Norris preset for the l group.
                    mylDerivative.IsEnabled = true;
                    mylGap.IsEnabled = true;
                    mylSmooth.IsEnabled = true;
                    mylSmooth2.IsEnabled = false;

                    lDerivativeLbL.Content = "Derivative: ";
                    lGapLbL.Content = "Gap: ";
                    lSmoothLbL.Content = "Segment: ";
                    lSmooth2LbL.Content = " ";

                    mylDerivative.Value = 1;
                    mylGap.Value = 7;
                    mylSmooth.Value = 1;
                    mylSmooth2.Value = 1;
                    mylSmooth.Minimum = 0;

                    // Same Norris preset for the s group.
                    mysDerivative.IsEnabled = true;
                    mysGap.IsEnabled = true;
                    mysSmooth.IsEnabled = true;
                    mysSmooth2.IsEnabled = false;

                    sDerivativeLbL.Content = "Derivative: ";
                    sGapLbL.Content = "Gap: ";
                    sSmoothLbL.Content = "Segment: ";
                    sSmooth2LbL.Content = " ";

                    mysDerivative.Value = 1;
                    mysGap.Value = 7;
                    mysSmooth.Value = 1;
                    mysSmooth2.Value = 1;
                    mysSmooth.Minimum = 0;

                    // Same Norris preset for the ANN group.
                    myANNDerivative.IsEnabled = true;
                    myANNGap.IsEnabled = true;
                    myANNSmooth.IsEnabled = true;
                    myANNSmooth2.IsEnabled = false;

                    ANNDerivativeLbL.Content = "Derivative: ";
                    ANNGapLbL.Content = "Gap: ";
                    ANNSmoothLbL.Content = "Segment: ";
                    ANNSmooth2LbL.Content = " ";

                    myANNDerivative.Value = 1;
                    myANNGap.Value = 7;
                    myANNSmooth.Value = 1;
                    myANNSmooth2.Value = 1;
                    myANNSmooth.Minimum = 0;

                    // Same Norris preset for the PCA group.
                    myDerivativePCA.IsEnabled = true;
                    myGapPCA.IsEnabled = true;
                    mySmoothPCA.IsEnabled = true;
                    mySmooth2PCA.IsEnabled = false;

                    DerivativePCALbL.Content = "Derivative: ";
                    GapPCALbL.Content = "Gap: ";
                    SmoothPCALbL.Content = "Segment: ";
                    Smooth2PCALbL.Content = " ";

                    myDerivativePCA.Value = 1;
                    myGapPCA.Value = 7;
                    mySmoothPCA.Value = 1;
                    mySmooth2PCA.Value = 1;
                    mySmoothPCA.Minimum = 0;

                    // The fourth-slot maximum stays at 40 under Norris, even though that slot is
                    // disabled.
                    myPLSSmooth2.Maximum = 40;
                    myMLRSmooth2.Maximum = 40;
                    mylSmooth2.Maximum = 40;
                    mysSmooth2.Maximum = 40;
                    myANNSmooth2.Maximum = 40;
                    mySmooth2PCA.Maximum = 40;

                    // The plain my group keeps the caption Smooth rather than Segment, matching
                    // how the my2 group is labelled under Norris.
                    myDerivative.IsEnabled = true;
                    myGap.IsEnabled = true;
                    mySmooth.IsEnabled = true;
                    mySmooth2.IsEnabled = false;

                    myDerivativeLbL.Content = "Derivative: ";
                    myGapLbL.Content = "Gap: ";
                    mySmoothLbL.Content = "Smooth: ";
                    mySmooth2LbL.Content = " ";

                    // Its fourth slot is set to 0 with a floor of 0, as in the my2 group, while
                    // the six model groups above hold 1 there.
                    myDerivative.Value = 1;
                    myGap.Value = 7;
                    mySmooth.Value = 1;
                    mySmooth2.Value = 0;
                    mySmooth.Minimum = 0;
                    mySmooth2.Minimum = 0;
                }

                else if (cmb.Text == "Savitzky-Golay")
                {
                    // Savitzky-Golay for the MLR group: all four slots enabled and relabelled
                    // Order, No. of dp left, No. of dp right and Degree polynom.
                    myMLRDerivative.IsEnabled = true;
                    myMLRGap.IsEnabled = true;
                    myMLRSmooth.IsEnabled = true;
                    myMLRSmooth2.IsEnabled = true;

                    MLRDerivativeLbL.Content = "Order: ";
                    MLRGapLbL.Content = "No. of dp left: ";
                    MLRSmoothLbL.Content = "No. of dp right: ";
                    MLRSmooth2LbL.Content = "Degree polynom: ";

                    // Defaults are order 2, 7 for both dp counts and degree 3, with a floor of 0
                    // on the third slot.
                    myMLRDerivative.Value = 2;
                    myMLRGap.Value = 7;
                    myMLRSmooth.Value = 7;
                    myMLRSmooth2.Value = 3;
                    myMLRSmooth.Minimum = 0;


                    // Same Savitzky-Golay preset for the PLS group.
                    myPLSDerivative.IsEnabled = true;
                    myPLSGap.IsEnabled = true;
                    myPLSSmooth.IsEnabled = true;
                    myPLSSmooth2.IsEnabled = true;

                    DerivativeLbL.Content = "Order: ";
                    GapLbL.Content = "No. of dp left: ";
                    SmoothLbL.Content = "No. of dp right: ";
                    Smooth2LbL.Content = "Degree polynom: ";

                    myPLSDerivative.Value = 2;
                    myPLSGap.Value = 7;
                    myPLSSmooth.Value = 7;
                    myPLSSmooth2.Value = 3;
                    myPLSSmooth.Minimum = 0;

                    // Same Savitzky-Golay preset for the l group.
                    mylDerivative.IsEnabled = true;
                    mylGap.IsEnabled = true;
                    mylSmooth.IsEnabled = true;
                    mylSmooth2.IsEnabled = true;

                    lDerivativeLbL.Content = "Order: ";
                    lGapLbL.Content = "No. of dp left: ";
                    lSmoothLbL.Content = "No. of dp right: ";
                    lSmooth2LbL.Content = "Degree polynom: ";

                    mylDerivative.Value = 2;
                    mylGap.Value = 7;
                    mylSmooth.Value = 7;
                    mylSmooth2.Value = 3;
                    mylSmooth.Minimum = 0;

                    // Same Savitzky-Golay preset for the s group.
                    mysDerivative.IsEnabled = true;
                    mysGap.IsEnabled = true;
                    mysSmooth.IsEnabled = true;
                    mysSmooth2.IsEnabled = true;

                    sDerivativeLbL.Content = "Order: ";
                    sGapLbL.Content = "No. of dp left: ";
                    sSmoothLbL.Content = "No. of dp right: ";
                    sSmooth2LbL.Content = "Degree polynom: ";

                    mysDerivative.Value = 2;
                    mysGap.Value = 7;
                    mysSmooth.Value = 7;
                    mysSmooth2.Value = 3;
                    mysSmooth.Minimum = 0;

                    // Same Savitzky-Golay preset for the ANN group.
                    myANNDerivative.IsEnabled = true;
                    myANNGap.IsEnabled = true;
                    myANNSmooth.IsEnabled = true;
                    myANNSmooth2.IsEnabled = true;

                    ANNDerivativeLbL.Content = "Order: ";
                    ANNGapLbL.Content = "No. of dp left: ";
                    ANNSmoothLbL.Content = "No. of dp right: ";
                    ANNSmooth2LbL.Content = "Degree polynom: ";

                    myANNDerivative.Value = 2;
                    myANNGap.Value = 7;
                    myANNSmooth.Value = 7;
                    myANNSmooth2.Value = 3;
                    myANNSmooth.Minimum = 0;

                    // Same Savitzky-Golay preset for the PCA group.
                    myDerivativePCA.IsEnabled = true;
                    myGapPCA.IsEnabled = true;
                    mySmoothPCA.IsEnabled = true;
                    mySmooth2PCA.IsEnabled = true;

                    DerivativePCALbL.Content = "Order: ";
                    GapPCALbL.Content = "No. of dp left: ";
                    SmoothPCALbL.Content = "No. of dp right: ";
                    Smooth2PCALbL.Content = "Degree polynom: ";

                    myDerivativePCA.Value = 2;
                    myGapPCA.Value = 7;
                    mySmoothPCA.Value = 7;
                    mySmooth2PCA.Value = 3;
                    mySmoothPCA.Minimum = 0;

                    // Caps the fourth (Degree polynom) slot at 6 in the six model groups, and the
                    // defaults of 3 sit within that cap. ISI or Norris on this family later sets
                    // 40 again.
                    myPLSSmooth2.Maximum = 6;
                    myMLRSmooth2.Maximum = 6;
                    mylSmooth2.Maximum = 6;
                    mysSmooth2.Maximum = 6;
                    myANNSmooth2.Maximum = 6;
                    mySmooth2PCA.Maximum = 6;

                    // The plain my group gets the Savitzky-Golay captions through the shared
                    // labels, so the my2 group's captions change to match.
                    myDerivative.IsEnabled = true;
                    myGap.IsEnabled = true;
                    mySmooth.IsEnabled = true;
                    mySmooth2.IsEnabled = true;

                    myDerivativeLbL.Content = "Order: ";
                    myGapLbL.Content = "No. of dp left: ";
                    mySmoothLbL.Content = "No. of dp right: ";
                    mySmooth2LbL.Content = "Degree polynom: ";

                    // Plain my defaults are 2, 7, 7, 3, with floors of 0 on both smoothing slots.
                    myDerivative.Value = 2;
                    myGap.Value = 7;
                    mySmooth.Value = 7;
                    mySmooth2.Value = 3;
                    mySmooth.Minimum = 0;
                    mySmooth2.Minimum = 0;
                }
            }
        }
    }
}
