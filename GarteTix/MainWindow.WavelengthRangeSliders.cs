/*
 * Keeps six groups of range controls in step: each group (MLR, PCA, PLS, LOCAL, SVM, ANN) has a
 * main range slider, two inner range sliders (Slider1, Slider2) and six numeric boxes that hold
 * the lower and upper bound of each slider. OnLowerValueChanged and OnUpperValueChanged copy
 * slider thumbs into the boxes. When a main slider moves, they pull any inner bound outside its
 * range back to its edge. When an inner slider moves, its thumb is first clamped to the main
 * slider's range. ValueChanged works the other way, copying a box's value into the matching slider
 * thumb. Each handler finds its control by comparing sender with every field in turn, so one
 * handler serves all groups.
 */
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Wpf;
using ClosedXML.Excel;

namespace GarteTix
{
    public partial class MainWindow
    {
        /// <summary>
        /// Handles a lower-thumb change from any of eighteen range sliders: six main sliders and
        /// twelve inner ones. The new value is read from the sender's LowerValue, not from e. Every
        /// if below is tested on each call, but only the branch whose control equals sender does
        /// anything.
        /// </summary>
        private void OnLowerValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Main slider: its lower thumb becomes the floor for both inner ranges.
            if (sender == myMLRSlider)
            {
                // Copies the main lower bound into swll, then raises any of the four inner bounds
                // (swelu, swell, swe2lu, swe2ll) that lies below it. Example: main lower moved to
                // 500 with swell 420, swelu 450, swe2ll 480 and swe2lu 600 gives 500, 500, 500 and
                // 600. A comparison with a null box value is false, so a cleared box stays null.
                myMLRswll.Value = (myMLRSlider.LowerValue); if (myMLRswll.Value > myMLRswelu.Value) myMLRswelu.Value = myMLRswll.Value;
                // The other three checks compare against swll's new value, so their order does not
                // change the result.
                if (myMLRswll.Value > myMLRswell.Value) myMLRswell.Value = myMLRswll.Value; if (myMLRswll.Value > myMLRswe2lu.Value) myMLRswe2lu.Value = myMLRswll.Value; if (myMLRswll.Value > myMLRswe2ll.Value) myMLRswe2ll.Value = myMLRswll.Value;
            }
            // Same floor rule for the PCA group's main slider and boxes.
            if (sender == myPCASlider)
            {
                myPCAswll.Value = (myPCASlider.LowerValue); if (myPCAswll.Value > myPCAswelu.Value) myPCAswelu.Value = myPCAswll.Value;
                if (myPCAswll.Value > myPCAswell.Value) myPCAswell.Value = myPCAswll.Value; if (myPCAswll.Value > myPCAswe2lu.Value) myPCAswe2lu.Value = myPCAswll.Value; if (myPCAswll.Value > myPCAswe2ll.Value) myPCAswe2ll.Value = myPCAswll.Value;
            }
            // Same floor rule for the PLS group.
            if (sender == myPLSSlider)
            {
                myPLSswll.Value = (myPLSSlider.LowerValue); if (myPLSswll.Value > myPLSswelu.Value) myPLSswelu.Value = myPLSswll.Value;
                if (myPLSswll.Value > myPLSswell.Value) myPLSswell.Value = myPLSswll.Value; if (myPLSswll.Value > myPLSswe2lu.Value) myPLSswe2lu.Value = myPLSswll.Value; if (myPLSswll.Value > myPLSswe2ll.Value) myPLSswe2ll.Value = myPLSswll.Value;
            }
            // Same floor rule for the LOCAL group.
            if (sender == myLOCALSlider)
            {
                myLOCALswll.Value = (myLOCALSlider.LowerValue); if (myLOCALswll.Value > myLOCALswelu.Value) myLOCALswelu.Value = myLOCALswll.Value;
                if (myLOCALswll.Value > myLOCALswell.Value) myLOCALswell.Value = myLOCALswll.Value; if (myLOCALswll.Value > myLOCALswe2lu.Value) myLOCALswe2lu.Value = myLOCALswll.Value; if (myLOCALswll.Value > myLOCALswe2ll.Value) myLOCALswe2ll.Value = myLOCALswll.Value;
            }
            // Same floor rule for the SVM group.
            if (sender == mySVMSlider)
            {
                mySVMswll.Value = (mySVMSlider.LowerValue); if (mySVMswll.Value > mySVMswelu.Value) mySVMswelu.Value = mySVMswll.Value;
                if (mySVMswll.Value > mySVMswell.Value) mySVMswell.Value = mySVMswll.Value; if (mySVMswll.Value > mySVMswe2lu.Value) mySVMswe2lu.Value = mySVMswll.Value; if (mySVMswll.Value > mySVMswe2ll.Value) mySVMswe2ll.Value = mySVMswll.Value;
            }
            // Same floor rule for the ANN group.
            if (sender == myANNSlider)
            {
                myANNswll.Value = (myANNSlider.LowerValue); if (myANNswll.Value > myANNswelu.Value) myANNswelu.Value = myANNswll.Value;
                if (myANNswll.Value > myANNswell.Value) myANNswell.Value = myANNswll.Value; if (myANNswll.Value > myANNswe2lu.Value) myANNswe2lu.Value = myANNswll.Value; if (myANNswll.Value > myANNswe2ll.Value) myANNswe2ll.Value = myANNswll.Value;
            }
            // Inner slider: a lower thumb dragged below the main slider's lower thumb is pushed
            // back up to it, and only then written to swell. The clamp reads the main slider's
            // LowerValue itself, not the swll box.
            if (sender == myMLRSlider1) { if (myMLRSlider1.LowerValue < myMLRSlider.LowerValue)  myMLRSlider1.LowerValue = myMLRSlider.LowerValue; myMLRswell.Value = (myMLRSlider1.LowerValue); }
            // Slider2 follows the same clamp but writes its lower thumb to swe2ll.
            if (sender == myMLRSlider2) { if (myMLRSlider2.LowerValue < myMLRSlider.LowerValue)  myMLRSlider2.LowerValue = myMLRSlider.LowerValue; myMLRswe2ll.Value = (myMLRSlider2.LowerValue); }
            // The same pair of clamps repeats for each remaining group, always against that
            // group's own main slider.
            if (sender == myPCASlider1) { if (myPCASlider1.LowerValue < myPCASlider.LowerValue)  myPCASlider1.LowerValue = myPCASlider.LowerValue; myPCAswell.Value = (myPCASlider1.LowerValue); }
            if (sender == myPCASlider2) { if (myPCASlider2.LowerValue < myPCASlider.LowerValue)  myPCASlider2.LowerValue = myPCASlider.LowerValue; myPCAswe2ll.Value = (myPCASlider2.LowerValue); }
            if (sender == myPLSSlider1) { if (myPLSSlider1.LowerValue < myPLSSlider.LowerValue)  myPLSSlider1.LowerValue = myPLSSlider.LowerValue; myPLSswell.Value = (myPLSSlider1.LowerValue); }
            if (sender == myPLSSlider2) { if (myPLSSlider2.LowerValue < myPLSSlider.LowerValue)  myPLSSlider2.LowerValue = myPLSSlider.LowerValue; myPLSswe2ll.Value = (myPLSSlider2.LowerValue); }
            if (sender == myLOCALSlider1) { if (myLOCALSlider1.LowerValue < myLOCALSlider.LowerValue)  myLOCALSlider1.LowerValue = myLOCALSlider.LowerValue; myLOCALswell.Value = (myLOCALSlider1.LowerValue); }
            if (sender == myLOCALSlider2) { if (myLOCALSlider2.LowerValue < myLOCALSlider.LowerValue)  myLOCALSlider2.LowerValue = myLOCALSlider.LowerValue; myLOCALswe2ll.Value = (myLOCALSlider2.LowerValue); }
            if (sender == mySVMSlider1) { if (mySVMSlider1.LowerValue < mySVMSlider.LowerValue)  mySVMSlider1.LowerValue = mySVMSlider.LowerValue; mySVMswell.Value = (mySVMSlider1.LowerValue); }
            if (sender == mySVMSlider2) { if (mySVMSlider2.LowerValue < mySVMSlider.LowerValue)  mySVMSlider2.LowerValue = mySVMSlider.LowerValue; mySVMswe2ll.Value = (mySVMSlider2.LowerValue); }
            if (sender == myANNSlider1) { if (myANNSlider1.LowerValue < myANNSlider.LowerValue)  myANNSlider1.LowerValue = myANNSlider.LowerValue; myANNswell.Value = (myANNSlider1.LowerValue); }
            if (sender == myANNSlider2) { if (myANNSlider2.LowerValue < myANNSlider.LowerValue)  myANNSlider2.LowerValue = myANNSlider.LowerValue; myANNswe2ll.Value = (myANNSlider2.LowerValue); }
        }

        /// <summary>
        /// Mirror of OnLowerValueChanged for upper thumbs. A main slider's upper thumb becomes a
        /// ceiling that pulls inner bounds down, and inner upper thumbs are capped at the main
        /// slider's upper thumb.
        /// </summary>
        private void OnUpperValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Main slider: its upper thumb becomes the ceiling for both inner ranges.
            if (sender == myMLRSlider)
            {
                // Copies the main upper bound into swlu, then lowers any inner bound above it.
                // Example: main upper moved to 700 with swell 650, swelu 720, swe2ll 710 and
                // swe2lu 760 gives swelu 700, swe2ll 700 and swe2lu 700, while swell stays 650. An
                // inner lower bound above the new ceiling is lowered as well, so an inner range
                // can shrink to a single point at the ceiling.
                myMLRswlu.Value = (myMLRSlider.UpperValue); if (myMLRswlu.Value < myMLRswelu.Value) myMLRswelu.Value = myMLRswlu.Value;
                // Lower inner bounds are capped too, so neither inner lower box can end up above
                // the main upper bound.
                if (myMLRswlu.Value < myMLRswell.Value) myMLRswell.Value = myMLRswlu.Value; if (myMLRswlu.Value < myMLRswe2lu.Value) myMLRswe2lu.Value = myMLRswlu.Value; if (myMLRswlu.Value < myMLRswe2ll.Value) myMLRswe2ll.Value = myMLRswlu.Value;
            }
            // Same ceiling rule for the PCA group.
            if (sender == myPCASlider)
            {
                myPCAswlu.Value = (myPCASlider.UpperValue); if (myPCAswlu.Value < myPCAswelu.Value) myPCAswelu.Value = myPCAswlu.Value;
                if (myPCAswlu.Value < myPCAswell.Value) myPCAswell.Value = myPCAswlu.Value; if (myPCAswlu.Value < myPCAswe2lu.Value) myPCAswe2lu.Value = myPCAswlu.Value; if (myPCAswlu.Value < myPCAswe2ll.Value) myPCAswe2ll.Value = myPCAswlu.Value;
            }
            // Same ceiling rule for the PLS group.
            if (sender == myPLSSlider)
            {
                myPLSswlu.Value = (myPLSSlider.UpperValue); if (myPLSswlu.Value < myPLSswelu.Value) myPLSswelu.Value = myPLSswlu.Value;
                if (myPLSswlu.Value < myPLSswell.Value) myPLSswell.Value = myPLSswlu.Value; if (myPLSswlu.Value < myPLSswe2lu.Value) myPLSswe2lu.Value = myPLSswlu.Value; if (myPLSswlu.Value < myPLSswe2ll.Value) myPLSswe2ll.Value = myPLSswlu.Value;
            }
            // Same ceiling rule for the LOCAL group.
            if (sender == myLOCALSlider)
            {
                myLOCALswlu.Value = (myLOCALSlider.UpperValue); if (myLOCALswlu.Value < myLOCALswelu.Value) myLOCALswelu.Value = myLOCALswlu.Value;
                if (myLOCALswlu.Value < myLOCALswell.Value) myLOCALswell.Value = myLOCALswlu.Value; if (myLOCALswlu.Value < myLOCALswe2lu.Value) myLOCALswe2lu.Value = myLOCALswlu.Value; if (myLOCALswlu.Value < myLOCALswe2ll.Value) myLOCALswe2ll.Value = myLOCALswlu.Value;
            }
            // Same ceiling rule for the SVM group.
            if (sender == mySVMSlider)
            {
                mySVMswlu.Value = (mySVMSlider.UpperValue); if (mySVMswlu.Value < mySVMswelu.Value) mySVMswelu.Value = mySVMswlu.Value;
                if (mySVMswlu.Value < mySVMswell.Value) mySVMswell.Value = mySVMswlu.Value; if (mySVMswlu.Value < mySVMswe2lu.Value) mySVMswe2lu.Value = mySVMswlu.Value; if (mySVMswlu.Value < mySVMswe2ll.Value) mySVMswe2ll.Value = mySVMswlu.Value;
            }
            // Same ceiling rule for the ANN group.
            if (sender == myANNSlider)
            {
                myANNswlu.Value = (myANNSlider.UpperValue); if (myANNswlu.Value < myANNswelu.Value) myANNswelu.Value = myANNswlu.Value;
                if (myANNswlu.Value < myANNswell.Value) myANNswell.Value = myANNswlu.Value; if (myANNswlu.Value < myANNswe2lu.Value) myANNswe2lu.Value = myANNswlu.Value; if (myANNswlu.Value < myANNswe2ll.Value) myANNswe2ll.Value = myANNswlu.Value;
            }
            // Inner slider: an upper thumb dragged past the main slider's upper thumb is pulled
            // back to it, and only then written to swelu.
            if (sender == myMLRSlider1) { if (myMLRSlider1.UpperValue > myMLRSlider.UpperValue)  myMLRSlider1.UpperValue = myMLRSlider.UpperValue; myMLRswelu.Value = (myMLRSlider1.UpperValue); }
            // Slider2 follows the same cap but writes its upper thumb to swe2lu.
            if (sender == myMLRSlider2) { if (myMLRSlider2.UpperValue > myMLRSlider.UpperValue)  myMLRSlider2.UpperValue = myMLRSlider.UpperValue; myMLRswe2lu.Value = (myMLRSlider2.UpperValue); }
            // The same pair of caps repeats for each remaining group.
            if (sender == myPCASlider1) { if (myPCASlider1.UpperValue > myPCASlider.UpperValue)  myPCASlider1.UpperValue = myPCASlider.UpperValue; myPCAswelu.Value = (myPCASlider1.UpperValue); }
            if (sender == myPCASlider2) { if (myPCASlider2.UpperValue > myPCASlider.UpperValue)  myPCASlider2.UpperValue = myPCASlider.UpperValue; myPCAswe2lu.Value = (myPCASlider2.UpperValue); }
            if (sender == myPLSSlider1) { if (myPLSSlider1.UpperValue > myPLSSlider.UpperValue)  myPLSSlider1.UpperValue = myPLSSlider.UpperValue; myPLSswelu.Value = (myPLSSlider1.UpperValue); }
            if (sender == myPLSSlider2) { if (myPLSSlider2.UpperValue > myPLSSlider.UpperValue)  myPLSSlider2.UpperValue = myPLSSlider.UpperValue; myPLSswe2lu.Value = (myPLSSlider2.UpperValue); }
            if (sender == myLOCALSlider1) { if (myLOCALSlider1.UpperValue > myLOCALSlider.UpperValue)  myLOCALSlider1.UpperValue = myLOCALSlider.UpperValue; myLOCALswelu.Value = (myLOCALSlider1.UpperValue); }
            if (sender == myLOCALSlider2) { if (myLOCALSlider2.UpperValue > myLOCALSlider.UpperValue)  myLOCALSlider2.UpperValue = myLOCALSlider.UpperValue; myLOCALswe2lu.Value = (myLOCALSlider2.UpperValue); }
            if (sender == mySVMSlider1) { if (mySVMSlider1.UpperValue > mySVMSlider.UpperValue)  mySVMSlider1.UpperValue = mySVMSlider.UpperValue; mySVMswelu.Value = (mySVMSlider1.UpperValue); }
            if (sender == mySVMSlider2) { if (mySVMSlider2.UpperValue > mySVMSlider.UpperValue)  mySVMSlider2.UpperValue = mySVMSlider.UpperValue; mySVMswe2lu.Value = (mySVMSlider2.UpperValue); }
            if (sender == myANNSlider1) { if (myANNSlider1.UpperValue > myANNSlider.UpperValue)  myANNSlider1.UpperValue = myANNSlider.UpperValue; myANNswelu.Value = (myANNSlider1.UpperValue); }
            if (sender == myANNSlider2) { if (myANNSlider2.UpperValue > myANNSlider.UpperValue)  myANNSlider2.UpperValue = myANNSlider.UpperValue; myANNswe2lu.Value = (myANNSlider2.UpperValue); }
        }

        /// <summary>
        /// Reverse path: copies a numeric box's value into the matching slider thumb. The box
        /// values are nullable, since they are null-checked and cast to double, so a cleared box
        /// changes nothing. Each slider field is also null-checked, so nothing is written to a
        /// slider field that is still null. This method does no clamping of its own and writes the
        /// box value as it is.
        /// </summary>
        private void ValueChanged(object sender, RoutedEventArgs e)
        {
            // The upper box is tested first. The else tests the lower box only when sender is not
            // the upper box; since sender is one control, at most one branch of the pair runs.
            if (sender == myMLRswlu && myMLRswlu.Value != null) { if (myMLRSlider != null) { myMLRSlider.UpperValue = (double)myMLRswlu.Value; } }
            else { if (sender == myMLRswll && myMLRswll.Value != null) { if (myMLRSlider != null) { myMLRSlider.LowerValue = (double)myMLRswll.Value; } } }
            // PCA main boxes drive myPCASlider's thumbs the same way.
            if (sender == myPCAswlu && myPCAswlu.Value != null) { if (myPCASlider != null) { myPCASlider.UpperValue = (double)myPCAswlu.Value; } }
            else { if (sender == myPCAswll && myPCAswll.Value != null) { if (myPCASlider != null) { myPCASlider.LowerValue = (double)myPCAswll.Value; } } }
            // PLS main boxes drive myPLSSlider.
            if (sender == myPLSswlu && myPLSswlu.Value != null) { if (myPLSSlider != null) { myPLSSlider.UpperValue = (double)myPLSswlu.Value; } }
            else { if (sender == myPLSswll && myPLSswll.Value != null) { if (myPLSSlider != null) { myPLSSlider.LowerValue = (double)myPLSswll.Value; } } }
            // LOCAL main boxes drive myLOCALSlider.
            if (sender == myLOCALswlu && myLOCALswlu.Value != null) { if (myLOCALSlider != null) { myLOCALSlider.UpperValue = (double)myLOCALswlu.Value; } }
            else { if (sender == myLOCALswll && myLOCALswll.Value != null) { if (myLOCALSlider != null) { myLOCALSlider.LowerValue = (double)myLOCALswll.Value; } } }
            // SVM main boxes drive mySVMSlider.
            if (sender == mySVMswlu && mySVMswlu.Value != null) { if (mySVMSlider != null) { mySVMSlider.UpperValue = (double)mySVMswlu.Value; } }
            else { if (sender == mySVMswll && mySVMswll.Value != null) { if (mySVMSlider != null) { mySVMSlider.LowerValue = (double)mySVMswll.Value; } } }
            // ANN main boxes drive myANNSlider.
            if (sender == myANNswlu && myANNswlu.Value != null) { if (myANNSlider != null) { myANNSlider.UpperValue = (double)myANNswlu.Value; } }
            else { if (sender == myANNswll && myANNswll.Value != null) { if (myANNSlider != null) { myANNSlider.LowerValue = (double)myANNswll.Value; } } }
            // Inner boxes: swelu and swell drive Slider1's upper and lower thumbs.
            if (sender == myMLRswelu && myMLRswelu.Value != null) { if (myMLRSlider1 != null) { myMLRSlider1.UpperValue = (double)myMLRswelu.Value; } }
            else { if (sender == myMLRswell && myMLRswell.Value != null) { if (myMLRSlider1 != null) { myMLRSlider1.LowerValue = (double)myMLRswell.Value; } } }
            // swe2lu and swe2ll drive Slider2's upper and lower thumbs.
            if (sender == myMLRswe2lu && myMLRswe2lu.Value != null) { if (myMLRSlider2 != null) { myMLRSlider2.UpperValue = (double)myMLRswe2lu.Value; } }
            else { if (sender == myMLRswe2ll && myMLRswe2ll.Value != null) { if (myMLRSlider2 != null) { myMLRSlider2.LowerValue = (double)myMLRswe2ll.Value; } } }

            // The same inner-box mapping repeats for PCA, then for PLS, LOCAL, SVM and ANN below.
            if (sender == myPCAswelu && myPCAswelu.Value != null) { if (myPCASlider1 != null) { myPCASlider1.UpperValue = (double)myPCAswelu.Value; } }
            else { if (sender == myPCAswell && myPCAswell.Value != null) { if (myPCASlider1 != null) { myPCASlider1.LowerValue = (double)myPCAswell.Value; } } }
            if (sender == myPCAswe2lu && myPCAswe2lu.Value != null) { if (myPCASlider2 != null) { myPCASlider2.UpperValue = (double)myPCAswe2lu.Value; } }
            else { if (sender == myPCAswe2ll && myPCAswe2ll.Value != null) { if (myPCASlider2 != null) { myPCASlider2.LowerValue = (double)myPCAswe2ll.Value; } } }

            if (sender == myPLSswelu && myPLSswelu.Value != null) { if (myPLSSlider1 != null) { myPLSSlider1.UpperValue = (double)myPLSswelu.Value; } }
            else { if (sender == myPLSswell && myPLSswell.Value != null) { if (myPLSSlider1 != null) { myPLSSlider1.LowerValue = (double)myPLSswell.Value; } } }
            if (sender == myPLSswe2lu && myPLSswe2lu.Value != null) { if (myPLSSlider2 != null) { myPLSSlider2.UpperValue = (double)myPLSswe2lu.Value; } }
            else { if (sender == myPLSswe2ll && myPLSswe2ll.Value != null) { if (myPLSSlider2 != null) { myPLSSlider2.LowerValue = (double)myPLSswe2ll.Value; } } }

            if (sender == myLOCALswelu && myLOCALswelu.Value != null) { if (myLOCALSlider1 != null) { myLOCALSlider1.UpperValue = (double)myLOCALswelu.Value; } }
            else { if (sender == myLOCALswell && myLOCALswell.Value != null) { if (myLOCALSlider1 != null) { myLOCALSlider1.LowerValue = (double)myLOCALswell.Value; } } }
            if (sender == myLOCALswe2lu && myLOCALswe2lu.Value != null) { if (myLOCALSlider2 != null) { myLOCALSlider2.UpperValue = (double)myLOCALswe2lu.Value; } }
            else { if (sender == myLOCALswe2ll && myLOCALswe2ll.Value != null) { if (myLOCALSlider2 != null) { myLOCALSlider2.LowerValue = (double)myLOCALswe2ll.Value; } } }

            if (sender == mySVMswelu && mySVMswelu.Value != null) { if (mySVMSlider1 != null) { mySVMSlider1.UpperValue = (double)mySVMswelu.Value; } }
            else { if (sender == mySVMswell && mySVMswell.Value != null) { if (mySVMSlider1 != null) { mySVMSlider1.LowerValue = (double)mySVMswell.Value; } } }
            if (sender == mySVMswe2lu && mySVMswe2lu.Value != null) { if (mySVMSlider2 != null) { mySVMSlider2.UpperValue = (double)mySVMswe2lu.Value; } }
            else { if (sender == mySVMswe2ll && mySVMswe2ll.Value != null) { if (mySVMSlider2 != null) { mySVMSlider2.LowerValue = (double)mySVMswe2ll.Value; } } }

            if (sender == myANNswelu && myANNswelu.Value != null) { if (myANNSlider1 != null) { myANNSlider1.UpperValue = (double)myANNswelu.Value; } }
            else { if (sender == myANNswell && myANNswell.Value != null) { if (myANNSlider1 != null) { myANNSlider1.LowerValue = (double)myANNswell.Value; } } }
            if (sender == myANNswe2lu && myANNswe2lu.Value != null) { if (myANNSlider2 != null) { myANNSlider2.UpperValue = (double)myANNswe2lu.Value; } }
            else { if (sender == myANNswe2ll && myANNswe2ll.Value != null) { if (myANNSlider2 != null) { myANNSlider2.LowerValue = (double)myANNswe2ll.Value; } } }
            // Marks the routed event as handled, so handlers further along the route that were not
            // registered for handled events do not run.
            e.Handled = true;
        }
    }
}
