/*
 * Shows and hides groups of rows in seven model-input forms of the main window by setting row
 * heights to 0 or to a fixed pixel height. One click handler serves every group button. It first
 * picks the form whose input grid is visible, then matches the sender against that form's buttons
 * by reference. Each button's own label is the only record of whether its group is open: "-" when
 * open and "+" when closed. A master button per form ("++" or "--") opens or closes all groups by
 * relabelling each child button and calling the handler again for it. The nullable warnings for
 * possible null dereference and assignment are switched off for the whole class body and turned
 * back on before it ends.
 */
#pragma warning disable CS8601 // Possible null reference assignment.
#pragma warning disable CS8602 // Dereference of a possibly null reference.

#define MATLAB_ACTIVATED
#define CONSOLE_CONFIGURED
#define MSS_ACTIVATED

using RDotNet;

using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Speech.Synthesis;

using System.Windows.Controls;

using PlotDLL;

using System.Windows.Controls.Primitives;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;


namespace GarteTix
{
    /// <summary>
    /// MainWindow.xaml に対する相互作用ロジック
    /// [Singleton]
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
    {

        #region "Nodes"

        /// <summary>
        /// Handles a click on any expand or collapse button. The result depends only on sender, on
        /// which input grid is visible and on the sender's current label. e is never read, which is
        /// why the master buttons can call back in with null. A label that is neither "-" nor "+"
        /// (or "++" or "--" for a master) matches no branch, so the click does nothing. Content is
        /// read through ToString, so Content must be set before a click reaches here.
        /// </summary>
        private void OnBtnPlus(object sender, RoutedEventArgs e)
        {
            // Only the first visible grid in the order PLS, PCA, MLR, LOCAL, SVM, ANN, DA is
            // served. If two grids were visible at once, a button of the later one would match
            // nothing in the earlier branch and be ignored. The nested calls made by a master
            // button re-enter this same check. Visibility has not changed in between, so they land
            // in the same branch.
            if (myNewPLSModelInputGrid.Visibility == Visibility.Visible)
            {
                // Master button of this form. It does not toggle rows itself. It drives the seven
                // group buttons PLSplus0 to PLSplus6 through the handler, so each group's rows and
                // label stay in step.
                if (sender == PLSplus)
                {
                    // Open all. Each child label is forced to "+" first so the nested call always
                    // takes its expand path, whatever state the group was in. Without the forced
                    // label, a group that was already open (label "-") would be closed instead.
                    // Example: PLSplus2 shows "-". It is set to "+", the nested call sets its rows
                    // to 30 and relabels it "-", so it ends open as before.
                    if (PLSplus.Content.ToString() == "++")
                    {
                        // Each line sets the label and at once calls the handler with that child
                        // as sender. The nested call re-runs the grid-visibility test, skips the
                        // master block and reaches the matching child branch below. That branch
                        // sets the rows and relabels the child "-". The calls run in order, so
                        // groups open from top to bottom.
                        PLSplus0.Content = "+"; OnBtnPlus(PLSplus0, null);
                        PLSplus1.Content = "+"; OnBtnPlus(PLSplus1, null);
                        PLSplus2.Content = "+"; OnBtnPlus(PLSplus2, null);
                        PLSplus3.Content = "+"; OnBtnPlus(PLSplus3, null);
                        PLSplus4.Content = "+"; OnBtnPlus(PLSplus4, null);
                        PLSplus5.Content = "+"; OnBtnPlus(PLSplus5, null);
                        PLSplus6.Content = "+"; OnBtnPlus(PLSplus6, null);
                        // The master label flips only after all children are handled, so the next
                        // click on it closes everything. The master label is not updated when
                        // children are clicked one by one. If a user opens all seven groups by
                        // hand, the master still reads "++". A click on it then reopens them, with
                        // no visible change, and only then shows "--".
                        PLSplus.Content = "--";
                    }
                    else if (PLSplus.Content.ToString() == "--")
                    {
                        // Close all, the mirror of the open-all path. Forcing each label to "-"
                        // makes every nested call take its collapse path, so groups that were
                        // already closed stay closed rather than reopening.
                        PLSplus0.Content = "-"; OnBtnPlus(PLSplus0, null);
                        PLSplus1.Content = "-"; OnBtnPlus(PLSplus1, null);
                        PLSplus2.Content = "-"; OnBtnPlus(PLSplus2, null);
                        PLSplus3.Content = "-"; OnBtnPlus(PLSplus3, null);
                        PLSplus4.Content = "-"; OnBtnPlus(PLSplus4, null);
                        PLSplus5.Content = "-"; OnBtnPlus(PLSplus5, null);
                        PLSplus6.Content = "-"; OnBtnPlus(PLSplus6, null);
                        // Back to "++" so the next click on the master opens all groups again.
                        PLSplus.Content = "++";
                    }
                }

                // This is a separate if, not an else-if of the master test, so a master click
                // falls through into this chain too. It matches no child button there and nothing
                // more happens. The nested calls from the master reach this chain with a child as
                // sender, and exactly one of the branches below handles each of them.
                if (sender == PLSplus0)
                {
                    // Label "-" means the group is open, so this click closes it. The label then
                    // becomes "+" to show that the next click will open it.
                    if (PLSplus0.Content.ToString() == "-")
                    {
                        // A height of 0 leaves the five rows nmr1 to nmr5 in the layout but gives
                        // them no space, which hides their content.
                        nmr1.Height = new GridLength(0); nmr2.Height = new GridLength(0); nmr3.Height = new GridLength(0); nmr4.Height = new GridLength(0); nmr5.Height = new GridLength(0);
                        PLSplus0.Content = "+";
                    }
                    else if (PLSplus0.Content.ToString() == "+")
                    {
                        // Open path: each row gets an absolute height of 30 device-independent
                        // pixels. The rows are restored to this fixed value, not to any height
                        // they had before being closed.
                        nmr1.Height = new GridLength(30); nmr2.Height = new GridLength(30); nmr3.Height = new GridLength(30); nmr4.Height = new GridLength(30); nmr5.Height = new GridLength(30);
                        PLSplus0.Content = "-";
                    }
                }
                else if (sender == PLSplus1)
                {
                    // Second PLS group: seven rows, nmr8 to nmr14, toggled the same way. Row
                    // numbers that fall between groups, such as nmr6, nmr7, nmr15 and nmr16, are
                    // never set in this handler. They keep whatever height they have elsewhere
                    // when groups open or close.
                    if (PLSplus1.Content.ToString() == "-")
                    { nmr8.Height = new GridLength(0); nmr9.Height = new GridLength(0); nmr10.Height = new GridLength(0); nmr11.Height = new GridLength(0); nmr12.Height = new GridLength(0); nmr13.Height = new GridLength(0); nmr14.Height = new GridLength(0); PLSplus1.Content = "+"; }
                    else if (PLSplus1.Content.ToString() == "+")
                    { nmr8.Height = new GridLength(30); nmr9.Height = new GridLength(30); nmr10.Height = new GridLength(30); nmr11.Height = new GridLength(30); nmr12.Height = new GridLength(30); nmr13.Height = new GridLength(30); nmr14.Height = new GridLength(30); PLSplus1.Content = "-"; }
                }
                else if (sender == PLSplus2)
                {
                    // Third PLS group and the largest: nineteen rows, nmr17 to nmr35. Closing
                    // hides all nineteen unconditionally, but opening shows only some of them,
                    // depending on a checkbox.
                    if (PLSplus2.Content.ToString() == "-")
                    {
                        nmr17.Height = new GridLength(0); nmr18.Height = new GridLength(0); nmr19.Height = new GridLength(0); nmr20.Height = new GridLength(0); nmr21.Height = new GridLength(0);
                        nmr22.Height = new GridLength(0); nmr23.Height = new GridLength(0); nmr24.Height = new GridLength(0); nmr25.Height = new GridLength(0);
                        nmr26.Height = new GridLength(0); nmr27.Height = new GridLength(0); nmr28.Height = new GridLength(0); nmr29.Height = new GridLength(0); nmr30.Height = new GridLength(0);
                        nmr31.Height = new GridLength(0); nmr32.Height = new GridLength(0);
                        nmr33.Height = new GridLength(0); nmr34.Height = new GridLength(0); nmr35.Height = new GridLength(0);
                        PLSplus2.Content = "+";
                    }
                    else if (PLSplus2.Content.ToString() == "+")
                    {
                        // Rows nmr17 to nmr25 always come back at 30 when the group opens.
                        nmr17.Height = new GridLength(30); nmr18.Height = new GridLength(30); nmr19.Height = new GridLength(30); nmr20.Height = new GridLength(30); nmr21.Height = new GridLength(30);
                        nmr22.Height = new GridLength(30); nmr23.Height = new GridLength(30); nmr24.Height = new GridLength(30); nmr25.Height = new GridLength(30);
                        // IsChecked is a nullable bool, so comparing with true treats unchecked
                        // (false) and indeterminate (null) alike. When it is not true, nmr26 to
                        // nmr32 are left untouched, and after a close they are still 0, so opening
                        // keeps those seven rows hidden. Example: close the group, uncheck
                        // Spectra2PretLbL, then open. Only 9 + 3 = 12 of the nineteen rows
                        // reappear.
                        if (Spectra2PretLbL.IsChecked == true)
                        {
                            nmr26.Height = new GridLength(30); nmr27.Height = new GridLength(30); nmr28.Height = new GridLength(30); nmr29.Height = new GridLength(30); nmr30.Height = new GridLength(30);
                            // nmr31 is set to 10 rather than 30, so it comes back as a thinner row
                            // than its neighbours.
                            nmr31.Height = new GridLength(10); nmr32.Height = new GridLength(30);
                        }
                        // Set after the conditional block so these three rows reappear whether or
                        // not the checkbox is ticked.
                        nmr33.Height = new GridLength(30); nmr34.Height = new GridLength(30); nmr35.Height = new GridLength(30);
                        PLSplus2.Content = "-";
                    }
                }
                else if (sender == PLSplus3)
                {
                    // Fourth PLS group: six rows, nmr38 to nmr43.
                    if (PLSplus3.Content.ToString() == "-")
                    { nmr38.Height = new GridLength(0); nmr39.Height = new GridLength(0); nmr40.Height = new GridLength(0); nmr41.Height = new GridLength(0); nmr42.Height = new GridLength(0); nmr43.Height = new GridLength(0); PLSplus3.Content = "+"; }
                    else if (PLSplus3.Content.ToString() == "+")
                    { nmr38.Height = new GridLength(30); nmr39.Height = new GridLength(30); nmr40.Height = new GridLength(30); nmr41.Height = new GridLength(30); nmr42.Height = new GridLength(30); nmr43.Height = new GridLength(30); PLSplus3.Content = "-"; }
                }
                else if (sender == PLSplus4)
                {
                    // Fifth PLS group: five rows, nmr46 to nmr50.
                    if (PLSplus4.Content.ToString() == "-")
                    { nmr46.Height = new GridLength(0); nmr47.Height = new GridLength(0); nmr48.Height = new GridLength(0); nmr49.Height = new GridLength(0); nmr50.Height = new GridLength(0); PLSplus4.Content = "+"; }
                    else if (PLSplus4.Content.ToString() == "+")
                    { nmr46.Height = new GridLength(30); nmr47.Height = new GridLength(30); nmr48.Height = new GridLength(30); nmr49.Height = new GridLength(30); nmr50.Height = new GridLength(30); PLSplus4.Content = "-"; }
                }
                else if (sender == PLSplus5)
                {
                    // Sixth PLS group: four rows, nmr54 to nmr57.
                    if (PLSplus5.Content.ToString() == "-")
                    { nmr54.Height = new GridLength(0); nmr55.Height = new GridLength(0); nmr56.Height = new GridLength(0); nmr57.Height = new GridLength(0); PLSplus5.Content = "+"; }
                    else if (PLSplus5.Content.ToString() == "+")
                    { nmr54.Height = new GridLength(30); nmr55.Height = new GridLength(30); nmr56.Height = new GridLength(30); nmr57.Height = new GridLength(30); PLSplus5.Content = "-"; }
                }
                else if (sender == PLSplus6)
                {
                    // Last PLS group holds a single row, nmr60. The master button drives it like
                    // the others, so its label must also read "-" or "+".
                    if (PLSplus6.Content.ToString() == "-")
                    { nmr60.Height = new GridLength(0); PLSplus6.Content = "+"; }
                    else if (PLSplus6.Content.ToString() == "+")
                    { nmr60.Height = new GridLength(30); PLSplus6.Content = "-"; }
                }
            }

            else if (myNewPCAModelInputGrid.Visibility == Visibility.Visible)
            {
                // PCA form: same scheme as the PLS form, but with six group buttons, PCAplus0 to
                // PCAplus5, and rows named nmpr instead of nmr. Only the master button's own click
                // reaches this block.
                if (sender == PCAplus)
                {
                    // Forcing each label to "+" before the nested call makes this an open-all
                    // rather than a toggle-all, for the same reason as in the PLS form.
                    if (PCAplus.Content.ToString() == "++")
                    {
                        PCAplus0.Content = "+"; OnBtnPlus(PCAplus0, null);
                        PCAplus1.Content = "+"; OnBtnPlus(PCAplus1, null);
                        PCAplus2.Content = "+"; OnBtnPlus(PCAplus2, null);
                        PCAplus3.Content = "+"; OnBtnPlus(PCAplus3, null);
                        PCAplus4.Content = "+"; OnBtnPlus(PCAplus4, null);
                        PCAplus5.Content = "+"; OnBtnPlus(PCAplus5, null);
                        PCAplus.Content = "--";
                    }
                    else if (PCAplus.Content.ToString() == "--")
                    {
                        // Close-all: every label is forced to "-" so each nested call collapses
                        // its group.
                        PCAplus0.Content = "-"; OnBtnPlus(PCAplus0, null);
                        PCAplus1.Content = "-"; OnBtnPlus(PCAplus1, null);
                        PCAplus2.Content = "-"; OnBtnPlus(PCAplus2, null);
                        PCAplus3.Content = "-"; OnBtnPlus(PCAplus3, null);
                        PCAplus4.Content = "-"; OnBtnPlus(PCAplus4, null);
                        PCAplus5.Content = "-"; OnBtnPlus(PCAplus5, null);
                        PCAplus.Content = "++";
                    }
                }

                // Again a plain if, so a PCAplus click passes through the chain below without
                // matching.
                if (sender == PCAplus0)
                {
                    if (PCAplus0.Content.ToString() == "-")
                    {
                        // First PCA group has just two rows, nmpr1 and nmpr2.
                        nmpr1.Height = new GridLength(0); nmpr2.Height = new GridLength(0);
                        PCAplus0.Content = "+";
                    }
                    else if (PCAplus0.Content.ToString() == "+")
                    {
                        nmpr1.Height = new GridLength(30); nmpr2.Height = new GridLength(30);
                        PCAplus0.Content = "-";
                    }
                }
                else if (sender == PCAplus1)
                {
                    // Six rows, nmpr5 to nmpr10. nmpr3 and nmpr4 lie between groups and are never
                    // changed here.
                    if (PCAplus1.Content.ToString() == "-")
                    { nmpr5.Height = new GridLength(0); nmpr6.Height = new GridLength(0); nmpr7.Height = new GridLength(0); nmpr8.Height = new GridLength(0); nmpr9.Height = new GridLength(0); nmpr10.Height = new GridLength(0); PCAplus1.Content = "+"; }
                    else if (PCAplus1.Content.ToString() == "+")
                    { nmpr5.Height = new GridLength(30); nmpr6.Height = new GridLength(30); nmpr7.Height = new GridLength(30); nmpr8.Height = new GridLength(30); nmpr9.Height = new GridLength(30); nmpr10.Height = new GridLength(30); PCAplus1.Content = "-"; }
                }
                else if (sender == PCAplus2)
                {
                    // Eight rows, nmpr14 to nmpr21, all toggled together. Unlike the PLS form, no
                    // checkbox limits which of them open.
                    if (PCAplus2.Content.ToString() == "-")
                    { nmpr14.Height = new GridLength(0); nmpr15.Height = new GridLength(0); nmpr16.Height = new GridLength(0); nmpr17.Height = new GridLength(0); nmpr18.Height = new GridLength(0); nmpr19.Height = new GridLength(0); nmpr20.Height = new GridLength(0); nmpr21.Height = new GridLength(0); PCAplus2.Content = "+"; }
                    else if (PCAplus2.Content.ToString() == "+")
                    { nmpr14.Height = new GridLength(30); nmpr15.Height = new GridLength(30); nmpr16.Height = new GridLength(30); nmpr17.Height = new GridLength(30); nmpr18.Height = new GridLength(30); nmpr19.Height = new GridLength(30); nmpr20.Height = new GridLength(30); nmpr21.Height = new GridLength(30); PCAplus2.Content = "-"; }

                }
                else if (sender == PCAplus3)
                {
                    // Six rows, nmpr24 to nmpr29.
                    if (PCAplus3.Content.ToString() == "-")
                    { nmpr24.Height = new GridLength(0); nmpr25.Height = new GridLength(0); nmpr26.Height = new GridLength(0); nmpr27.Height = new GridLength(0); nmpr28.Height = new GridLength(0); nmpr29.Height = new GridLength(0); PCAplus3.Content = "+"; }
                    else if (PCAplus3.Content.ToString() == "+")
                    { nmpr24.Height = new GridLength(30); nmpr25.Height = new GridLength(30); nmpr26.Height = new GridLength(30); nmpr27.Height = new GridLength(30); nmpr28.Height = new GridLength(30); nmpr29.Height = new GridLength(30); PCAplus3.Content = "-"; }
                }
                else if (sender == PCAplus4)
                {
                    // Three rows, nmpr32 to nmpr34.
                    if (PCAplus4.Content.ToString() == "-")
                    { nmpr32.Height = new GridLength(0); nmpr33.Height = new GridLength(0); nmpr34.Height = new GridLength(0); PCAplus4.Content = "+"; }
                    else if (PCAplus4.Content.ToString() == "+")
                    { nmpr32.Height = new GridLength(30); nmpr33.Height = new GridLength(30); nmpr34.Height = new GridLength(30); PCAplus4.Content = "-"; }
                }
                else if (sender == PCAplus5)
                {
                    // Last PCA group: nmpr37 and nmpr38.
                    if (PCAplus5.Content.ToString() == "-")
                    { nmpr37.Height = new GridLength(0); nmpr38.Height = new GridLength(0); PCAplus5.Content = "+"; }
                    else if (PCAplus5.Content.ToString() == "+")
                    { nmpr37.Height = new GridLength(30); nmpr38.Height = new GridLength(30); PCAplus5.Content = "-"; }
                }
            }

            else if (myNewMLRModelInputGrid.Visibility == Visibility.Visible)
            {
                // MLR form: six group buttons, MLRplus0 to MLRplus5, over rows named MLRnmr, with
                // the same master behaviour as the other forms.
                if (sender == MLRplus)
                {
                    // Open-all path. Child labels are forced to "+" so each nested call opens its
                    // group, and the master then reads "--".
                    if (MLRplus.Content.ToString() == "++")
                    {
                        MLRplus0.Content = "+"; OnBtnPlus(MLRplus0, null);
                        MLRplus1.Content = "+"; OnBtnPlus(MLRplus1, null);
                        MLRplus2.Content = "+"; OnBtnPlus(MLRplus2, null);
                        MLRplus3.Content = "+"; OnBtnPlus(MLRplus3, null);
                        MLRplus4.Content = "+"; OnBtnPlus(MLRplus4, null);
                        MLRplus5.Content = "+"; OnBtnPlus(MLRplus5, null);
                        MLRplus.Content = "--";
                    }
                    else if (MLRplus.Content.ToString() == "--")
                    {
                        // Close-all path. Forced "-" labels make every nested call collapse its
                        // group.
                        MLRplus0.Content = "-"; OnBtnPlus(MLRplus0, null);
                        MLRplus1.Content = "-"; OnBtnPlus(MLRplus1, null);
                        MLRplus2.Content = "-"; OnBtnPlus(MLRplus2, null);
                        MLRplus3.Content = "-"; OnBtnPlus(MLRplus3, null);
                        MLRplus4.Content = "-"; OnBtnPlus(MLRplus4, null);
                        MLRplus5.Content = "-"; OnBtnPlus(MLRplus5, null);
                        MLRplus.Content = "++";
                    }
                }

                // A plain if, not an else-if, so a master click continues here and matches
                // nothing.
                if (sender == MLRplus0)
                {
                    if (MLRplus0.Content.ToString() == "-")
                    {
                        // Five rows close here: MLRnmr1, 2, 3, 5 and 6. MLRnmr4 is not set by
                        // either path and keeps its own height.
                        MLRnmr1.Height = new GridLength(0); MLRnmr2.Height = new GridLength(0); MLRnmr3.Height = new GridLength(0);
                        MLRnmr5.Height = new GridLength(0); MLRnmr6.Height = new GridLength(0);
                        MLRplus0.Content = "+";
                    }
                    else if (MLRplus0.Content.ToString() == "+")
                    {
                        MLRnmr1.Height = new GridLength(30); MLRnmr2.Height = new GridLength(30); MLRnmr3.Height = new GridLength(30);
                        MLRnmr5.Height = new GridLength(30); MLRnmr6.Height = new GridLength(30);
                        MLRplus0.Content = "-";
                    }
                }
                else if (sender == MLRplus1)
                {
                    // Three rows, MLRnmr9 to MLRnmr11.
                    if (MLRplus1.Content.ToString() == "-")
                    { MLRnmr9.Height = new GridLength(0); MLRnmr10.Height = new GridLength(0); MLRnmr11.Height = new GridLength(0); MLRplus1.Content = "+"; }
                    else if (MLRplus1.Content.ToString() == "+")
                    { MLRnmr9.Height = new GridLength(30); MLRnmr10.Height = new GridLength(30); MLRnmr11.Height = new GridLength(30); MLRplus1.Content = "-"; }
                }
                else if (sender == MLRplus2)
                {
                    // Nineteen rows, MLRnmr14 to MLRnmr32. All of them are zeroed on close, but on
                    // open the middle run depends on MLRSpectra2PretLbL.
                    if (MLRplus2.Content.ToString() == "-")
                    {
                        MLRnmr14.Height = new GridLength(0); MLRnmr15.Height = new GridLength(0); MLRnmr16.Height = new GridLength(0); MLRnmr17.Height = new GridLength(0); MLRnmr18.Height = new GridLength(0); MLRnmr19.Height = new GridLength(0); MLRnmr20.Height = new GridLength(0);
                        MLRnmr21.Height = new GridLength(0); MLRnmr22.Height = new GridLength(0);
                        MLRnmr23.Height = new GridLength(0); MLRnmr24.Height = new GridLength(0); MLRnmr25.Height = new GridLength(0); MLRnmr26.Height = new GridLength(0); MLRnmr27.Height = new GridLength(0);
                        MLRnmr28.Height = new GridLength(0); MLRnmr29.Height = new GridLength(0);
                        MLRnmr30.Height = new GridLength(0); MLRnmr31.Height = new GridLength(0); MLRnmr32.Height = new GridLength(0);
                        MLRplus2.Content = "+";
                    }
                    else if (MLRplus2.Content.ToString() == "+")
                    {
                        // Rows MLRnmr14 to MLRnmr20 always return at 30 on open.
                        MLRnmr14.Height = new GridLength(30); MLRnmr15.Height = new GridLength(30); MLRnmr16.Height = new GridLength(30); MLRnmr17.Height = new GridLength(30); MLRnmr18.Height = new GridLength(30); MLRnmr19.Height = new GridLength(30); MLRnmr20.Height = new GridLength(30);
                        // Unlike the PLS form, the 10-pixel row here (MLRnmr21) and MLRnmr22 are
                        // set outside the checkbox test, so they always reappear.
                        MLRnmr21.Height = new GridLength(10); MLRnmr22.Height = new GridLength(30);
                        // Only a checked box (true, not false or null) opens MLRnmr23 to MLRnmr29.
                        // Otherwise those rows keep their last height, which is 0 after a close.
                        // Example: with the box unchecked, closing and then opening brings back 7
                        // + 2 + 3 = 12 of the 19 rows.
                        if (MLRSpectra2PretLbL.IsChecked == true)
                        {
                            MLRnmr23.Height = new GridLength(30); MLRnmr24.Height = new GridLength(30); MLRnmr25.Height = new GridLength(30); MLRnmr26.Height = new GridLength(30); MLRnmr27.Height = new GridLength(30);
                            // MLRnmr29 returns at 10, the second thin row in this group.
                            MLRnmr28.Height = new GridLength(30); MLRnmr29.Height = new GridLength(10);
                        }
                        // The last three rows of the group reappear regardless of the checkbox,
                        // like the first nine.
                        MLRnmr30.Height = new GridLength(30); MLRnmr31.Height = new GridLength(30); MLRnmr32.Height = new GridLength(30);
                        MLRplus2.Content = "-";
                    }
                }
                else if (sender == MLRplus3)
                {
                    // Six rows, MLRnmr35 to MLRnmr40.
                    if (MLRplus3.Content.ToString() == "-")
                    { MLRnmr35.Height = new GridLength(0); MLRnmr36.Height = new GridLength(0); MLRnmr37.Height = new GridLength(0); MLRnmr38.Height = new GridLength(0); MLRnmr39.Height = new GridLength(0); MLRnmr40.Height = new GridLength(0); MLRplus3.Content = "+"; }
                    else if (MLRplus3.Content.ToString() == "+")
                    { MLRnmr35.Height = new GridLength(30); MLRnmr36.Height = new GridLength(30); MLRnmr37.Height = new GridLength(30); MLRnmr38.Height = new GridLength(30); MLRnmr39.Height = new GridLength(30); MLRnmr40.Height = new GridLength(30); MLRplus3.Content = "-"; }
                }
                else if (sender == MLRplus4)
                {
                    // Three rows, MLRnmr43 to MLRnmr45.
                    if (MLRplus4.Content.ToString() == "-")
                    { MLRnmr43.Height = new GridLength(0); MLRnmr44.Height = new GridLength(0); MLRnmr45.Height = new GridLength(0); MLRplus4.Content = "+"; }
                    else if (MLRplus4.Content.ToString() == "+")
                    { MLRnmr43.Height = new GridLength(30); MLRnmr44.Height = new GridLength(30); MLRnmr45.Height = new GridLength(30); MLRplus4.Content = "-"; }
                }
                else if (sender == MLRplus5)
                {
                    // Four rows, MLRnmr48 to MLRnmr51.
                    if (MLRplus5.Content.ToString() == "-")
                    { MLRnmr48.Height = new GridLength(0); MLRnmr49.Height = new GridLength(0); MLRnmr50.Height = new GridLength(0); MLRnmr51.Height = new GridLength(0); MLRplus5.Content = "+"; }
                    else if (MLRplus5.Content.ToString() == "+")
                    { MLRnmr48.Height = new GridLength(30); MLRnmr49.Height = new GridLength(30); MLRnmr50.Height = new GridLength(30); MLRnmr51.Height = new GridLength(30); MLRplus5.Content = "-"; }
                }
            }

            else if (myNewLOCALModelInputGrid.Visibility == Visibility.Visible)
            {
                // LOCAL form: seven group buttons, lplus0 to lplus6, over rows named lmr, driven
                // by the master button lplus.
                if (sender == lplus)
                {
                    // Open-all: each label is forced to "+" first so each nested call opens its
                    // group, then lplus reads "--".
                    if (lplus.Content.ToString() == "++")
                    {
                        lplus0.Content = "+"; OnBtnPlus(lplus0, null);
                        lplus1.Content = "+"; OnBtnPlus(lplus1, null);
                        lplus2.Content = "+"; OnBtnPlus(lplus2, null);
                        lplus3.Content = "+"; OnBtnPlus(lplus3, null);
                        lplus4.Content = "+"; OnBtnPlus(lplus4, null);
                        lplus5.Content = "+"; OnBtnPlus(lplus5, null);
                        lplus6.Content = "+"; OnBtnPlus(lplus6, null);
                        lplus.Content = "--";
                    }
                    else if (lplus.Content.ToString() == "--")
                    {
                        // Close-all: forced "-" labels make each nested call collapse its group,
                        // and lplus returns to "++".
                        lplus0.Content = "-"; OnBtnPlus(lplus0, null);
                        lplus1.Content = "-"; OnBtnPlus(lplus1, null);
                        lplus2.Content = "-"; OnBtnPlus(lplus2, null);
                        lplus3.Content = "-"; OnBtnPlus(lplus3, null);
                        lplus4.Content = "-"; OnBtnPlus(lplus4, null);
                        lplus5.Content = "-"; OnBtnPlus(lplus5, null);
                        lplus6.Content = "-"; OnBtnPlus(lplus6, null);
                        lplus.Content = "++";
                    }
                }

                // Plain if, so a click on lplus continues into this chain without a match.
                if (sender == lplus0)
                {
                    // First LOCAL group: five rows, lmr1 to lmr5, toggled between 0 and 30.
                    if (lplus0.Content.ToString() == "-")
                    { lmr1.Height = new GridLength(0); lmr2.Height = new GridLength(0); lmr3.Height = new GridLength(0); lmr4.Height = new GridLength(0); lmr5.Height = new GridLength(0); lplus0.Content = "+"; }
                    else if (lplus0.Content.ToString() == "+")
                    { lmr1.Height = new GridLength(30); lmr2.Height = new GridLength(30); lmr3.Height = new GridLength(30); lmr4.Height = new GridLength(30); lmr5.Height = new GridLength(30); lplus0.Content = "-"; }

                }
                else if (sender == lplus1)
                {
                    // Second LOCAL group. Both paths end by flipping the label, so the branch
                    // taken on the next click is set here.
                    if (lplus1.Content.ToString() == "-")
                    { lmr8.Height = new GridLength(0); lmr9.Height = new GridLength(0); lmr10.Height = new GridLength(0); lmr11.Height = new GridLength(0); lplus1.Content = "+"; }
                    else if (lplus1.Content.ToString() == "+")
                    { lmr6.Height = new GridLength(30); lmr7.Height = new GridLength(30); lmr8.Height = new GridLength(30); lmr9.Height = new GridLength(30); lmr10.Height = new GridLength(30); lmr11.Height = new GridLength(30); lplus1.Content = "-"; }
                }
                else if (sender == lplus2)
                {
                    // Seven rows, lmr14 to lmr20.
                    if (lplus2.Content.ToString() == "-")
                    { lmr14.Height = new GridLength(0); lmr15.Height = new GridLength(0); lmr16.Height = new GridLength(0); lmr17.Height = new GridLength(0); lmr18.Height = new GridLength(0); lmr19.Height = new GridLength(0); lmr20.Height = new GridLength(0); lplus2.Content = "+"; }
                    else if (lplus2.Content.ToString() == "+")
                    { lmr14.Height = new GridLength(30); lmr15.Height = new GridLength(30); lmr16.Height = new GridLength(30); lmr17.Height = new GridLength(30); lmr18.Height = new GridLength(30); lmr19.Height = new GridLength(30); lmr20.Height = new GridLength(30); lplus2.Content = "-"; }
                }
                else if (sender == lplus3)
                {
                    // Six rows, lmr23 to lmr28.
                    if (lplus3.Content.ToString() == "-")
                    { lmr23.Height = new GridLength(0); lmr24.Height = new GridLength(0); lmr25.Height = new GridLength(0); lmr26.Height = new GridLength(0); lmr27.Height = new GridLength(0); lmr28.Height = new GridLength(0); lplus3.Content = "+"; }
                    else if (lplus3.Content.ToString() == "+")
                    { lmr23.Height = new GridLength(30); lmr24.Height = new GridLength(30); lmr25.Height = new GridLength(30); lmr26.Height = new GridLength(30); lmr27.Height = new GridLength(30); lmr28.Height = new GridLength(30); lplus3.Content = "-"; }
                }
                else if (sender == lplus4)
                {
                    // Six rows, lmr31 to lmr36.
                    if (lplus4.Content.ToString() == "-")
                    { lmr31.Height = new GridLength(0); lmr32.Height = new GridLength(0); lmr33.Height = new GridLength(0); lmr34.Height = new GridLength(0); lmr35.Height = new GridLength(0); lmr36.Height = new GridLength(0); lplus4.Content = "+"; }
                    else if (lplus4.Content.ToString() == "+")
                    { lmr31.Height = new GridLength(30); lmr32.Height = new GridLength(30); lmr33.Height = new GridLength(30); lmr34.Height = new GridLength(30); lmr35.Height = new GridLength(30); lmr36.Height = new GridLength(30); lplus4.Content = "-"; }
                }
                else if (sender == lplus5)
                {
                    // Four rows, lmr40 to lmr43.
                    if (lplus5.Content.ToString() == "-")
                    { lmr40.Height = new GridLength(0); lmr41.Height = new GridLength(0); lmr42.Height = new GridLength(0); lmr43.Height = new GridLength(0); lplus5.Content = "+"; }
                    else if (lplus5.Content.ToString() == "+")
                    { lmr40.Height = new GridLength(30); lmr41.Height = new GridLength(30); lmr42.Height = new GridLength(30); lmr43.Height = new GridLength(30); lplus5.Content = "-"; }
                }
                else if (sender == lplus6)
                {
                    // Last LOCAL group: the single row lmr46.
                    if (lplus6.Content.ToString() == "-")
                    { lmr46.Height = new GridLength(0); lplus6.Content = "+"; }
                    else if (lplus6.Content.ToString() == "+")
                    { lmr46.Height = new GridLength(30); lplus6.Content = "-"; }
                }
            }

            else if (myNewSVMModelInputGrid.Visibility == Visibility.Visible)
            {
                // SVM form: six group buttons, Splus0 to Splus5, over rows named smr, with master
                // button Splus.
                if (sender == Splus)
                {
                    // Open-all via forced "+" labels, as in the other forms, so a group that is
                    // already open stays open.
                    if (Splus.Content.ToString() == "++")
                    {
                        Splus0.Content = "+"; OnBtnPlus(Splus0, null);
                        Splus1.Content = "+"; OnBtnPlus(Splus1, null);
                        Splus2.Content = "+"; OnBtnPlus(Splus2, null);
                        Splus3.Content = "+"; OnBtnPlus(Splus3, null);
                        Splus4.Content = "+"; OnBtnPlus(Splus4, null);
                        Splus5.Content = "+"; OnBtnPlus(Splus5, null);
                        Splus.Content = "--";
                    }
                    else if (Splus.Content.ToString() == "--")
                    {
                        // Close-all via forced "-" labels, so a group that is already closed stays
                        // closed.
                        Splus0.Content = "-"; OnBtnPlus(Splus0, null);
                        Splus1.Content = "-"; OnBtnPlus(Splus1, null);
                        Splus2.Content = "-"; OnBtnPlus(Splus2, null);
                        Splus3.Content = "-"; OnBtnPlus(Splus3, null);
                        Splus4.Content = "-"; OnBtnPlus(Splus4, null);
                        Splus5.Content = "-"; OnBtnPlus(Splus5, null);
                        Splus.Content = "++";
                    }
                }

                // Plain if, so a click on Splus runs through this chain without matching any
                // group.
                if (sender == Splus0)
                {
                    // Closing zeroes all seven rows, smr1 to smr7.
                    if (Splus0.Content.ToString() == "-")
                    {
                        smr1.Height = new GridLength(0); smr2.Height = new GridLength(0); smr3.Height = new GridLength(0); smr4.Height = new GridLength(0);
                        smr5.Height = new GridLength(0); smr6.Height = new GridLength(0); smr7.Height = new GridLength(0);
                        Splus0.Content = "+";
                    }
                    else if (Splus0.Content.ToString() == "+")
                    {
                        // Opening gives smr1 to smr4 a height of 30 and sets smr5 to smr7 to 0.
                        // After any open, those three rows have no height, even if they had one
                        // before.
                        smr1.Height = new GridLength(30); smr2.Height = new GridLength(30); smr3.Height = new GridLength(30); smr4.Height = new GridLength(30);
                        smr5.Height = new GridLength(0); smr6.Height = new GridLength(0); smr7.Height = new GridLength(0);
                        Splus0.Content = "-";
                    }
                }
                else if (sender == Splus1)
                {
                    // Twelve rows, smr10 to smr21, all opened and closed together.
                    if (Splus1.Content.ToString() == "-")
                    {
                        smr10.Height = new GridLength(0); smr11.Height = new GridLength(0); smr12.Height = new GridLength(0);
                        smr13.Height = new GridLength(0); smr14.Height = new GridLength(0); smr15.Height = new GridLength(0); smr16.Height = new GridLength(0); smr17.Height = new GridLength(0);
                        smr18.Height = new GridLength(0); smr19.Height = new GridLength(0); smr20.Height = new GridLength(0);
                        smr21.Height = new GridLength(0); Splus1.Content = "+";
                    }
                    else if (Splus1.Content.ToString() == "+")
                    {
                        smr10.Height = new GridLength(30); smr11.Height = new GridLength(30); smr12.Height = new GridLength(30);
                        smr13.Height = new GridLength(30); smr14.Height = new GridLength(30); smr15.Height = new GridLength(30); smr16.Height = new GridLength(30); smr17.Height = new GridLength(30);
                        smr18.Height = new GridLength(30); smr19.Height = new GridLength(30); smr20.Height = new GridLength(30);
                        smr21.Height = new GridLength(30); Splus1.Content = "-";
                    }
                }
                else if (sender == Splus2)
                {
                    // Seven rows, smr24 to smr30.
                    if (Splus2.Content.ToString() == "-")
                    {
                        smr24.Height = new GridLength(0); smr25.Height = new GridLength(0); smr26.Height = new GridLength(0);
                        smr27.Height = new GridLength(0); smr28.Height = new GridLength(0); smr29.Height = new GridLength(0); smr30.Height = new GridLength(0);
                        Splus2.Content = "+";
                    }
                    else if (Splus2.Content.ToString() == "+")
                    {
                        smr24.Height = new GridLength(30); smr25.Height = new GridLength(30); smr26.Height = new GridLength(30);
                        smr27.Height = new GridLength(30); smr28.Height = new GridLength(30); smr29.Height = new GridLength(30); smr30.Height = new GridLength(30);
                        Splus2.Content = "-";
                    }
                }
                else if (sender == Splus3)
                {
                    // Six rows, smr33 to smr38.
                    if (Splus3.Content.ToString() == "-")
                    { smr33.Height = new GridLength(0); smr34.Height = new GridLength(0); smr35.Height = new GridLength(0); smr36.Height = new GridLength(0); smr37.Height = new GridLength(0); smr38.Height = new GridLength(0); Splus3.Content = "+"; }
                    else if (Splus3.Content.ToString() == "+")
                    { smr33.Height = new GridLength(30); smr34.Height = new GridLength(30); smr35.Height = new GridLength(30); smr36.Height = new GridLength(30); smr37.Height = new GridLength(30); smr38.Height = new GridLength(30); Splus3.Content = "-"; }
                }
                else if (sender == Splus4)
                {
                    // Three rows, smr41 to smr43.
                    if (Splus4.Content.ToString() == "-")
                    { smr41.Height = new GridLength(0); smr42.Height = new GridLength(0); smr43.Height = new GridLength(0); Splus4.Content = "+"; }
                    else if (Splus4.Content.ToString() == "+")
                    { smr41.Height = new GridLength(30); smr42.Height = new GridLength(30); smr43.Height = new GridLength(30); Splus4.Content = "-"; }
                }
                else if (sender == Splus5)
                {
                    // Four rows, smr46 to smr49.
                    if (Splus5.Content.ToString() == "-")
                    { smr46.Height = new GridLength(0); smr47.Height = new GridLength(0); smr48.Height = new GridLength(0); smr49.Height = new GridLength(0); Splus5.Content = "+"; }
                    else if (Splus5.Content.ToString() == "+")
                    { smr46.Height = new GridLength(30); smr47.Height = new GridLength(30); smr48.Height = new GridLength(30); smr49.Height = new GridLength(30); Splus5.Content = "-"; }
                }
            }

            else if (myNewANNModelInputGrid.Visibility == Visibility.Visible)
            {
                // ANN form: six group buttons, Aplus0 to Aplus5, over rows named amr, with master
                // button Aplus.
                if (sender == Aplus)
                {
                    // Open-all via forced "+" labels, after which Aplus reads "--".
                    if (Aplus.Content.ToString() == "++")
                    {
                        Aplus0.Content = "+"; OnBtnPlus(Aplus0, null);
                        Aplus1.Content = "+"; OnBtnPlus(Aplus1, null);
                        Aplus2.Content = "+"; OnBtnPlus(Aplus2, null);
                        Aplus3.Content = "+"; OnBtnPlus(Aplus3, null);
                        Aplus4.Content = "+"; OnBtnPlus(Aplus4, null);
                        Aplus5.Content = "+"; OnBtnPlus(Aplus5, null);
                        Aplus.Content = "--";
                    }
                    else if (Aplus.Content.ToString() == "--")
                    {
                        // Close-all via forced "-" labels, after which Aplus reads "++".
                        Aplus0.Content = "-"; OnBtnPlus(Aplus0, null);
                        Aplus1.Content = "-"; OnBtnPlus(Aplus1, null);
                        Aplus2.Content = "-"; OnBtnPlus(Aplus2, null);
                        Aplus3.Content = "-"; OnBtnPlus(Aplus3, null);
                        Aplus4.Content = "-"; OnBtnPlus(Aplus4, null);
                        Aplus5.Content = "-"; OnBtnPlus(Aplus5, null);
                        Aplus.Content = "++";
                    }
                }

                // Plain if, so a click on Aplus falls through without a match.
                if (sender == Aplus0)
                {
                    // Closing zeroes amr1 to amr5.
                    if (Aplus0.Content.ToString() == "-")
                    {
                        amr1.Height = new GridLength(0); amr2.Height = new GridLength(0);
                        amr3.Height = new GridLength(0); amr4.Height = new GridLength(0);
                        amr5.Height = new GridLength(0); Aplus0.Content = "+";
                    }
                    else if (Aplus0.Content.ToString() == "+")
                    {
                        // Opening shows amr1 to amr3 at 30 while amr4 and amr5 are set to 0, so
                        // only three of the five rows appear after an open.
                        amr1.Height = new GridLength(30); amr2.Height = new GridLength(30);
                        amr3.Height = new GridLength(30); amr4.Height = new GridLength(0);
                        amr5.Height = new GridLength(0); Aplus0.Content = "-";
                    }
                }
                else if (sender == Aplus1)
                {
                    // Nine rows, amr8 to amr16.
                    if (Aplus1.Content.ToString() == "-")
                    {
                        amr8.Height = new GridLength(0); amr9.Height = new GridLength(0);
                        amr10.Height = new GridLength(0); amr11.Height = new GridLength(0); amr12.Height = new GridLength(0);
                        amr13.Height = new GridLength(0); amr14.Height = new GridLength(0);
                        amr15.Height = new GridLength(0); amr16.Height = new GridLength(0); Aplus1.Content = "+";
                    }
                    else if (Aplus1.Content.ToString() == "+")
                    {
                        amr8.Height = new GridLength(30); amr9.Height = new GridLength(30);
                        amr10.Height = new GridLength(30); amr11.Height = new GridLength(30); amr12.Height = new GridLength(30);
                        amr13.Height = new GridLength(30); amr14.Height = new GridLength(30);
                        amr15.Height = new GridLength(30); amr16.Height = new GridLength(30); Aplus1.Content = "-";
                    }
                }
                else if (sender == Aplus2)
                {
                    // Seven rows, amr19 to amr25.
                    if (Aplus2.Content.ToString() == "-")
                    {
                        amr19.Height = new GridLength(0); amr20.Height = new GridLength(0);
                        amr21.Height = new GridLength(0); amr22.Height = new GridLength(0);
                        amr23.Height = new GridLength(0); amr24.Height = new GridLength(0); amr25.Height = new GridLength(0); Aplus2.Content = "+";
                    }
                    else if (Aplus2.Content.ToString() == "+")
                    {
                        amr19.Height = new GridLength(30); amr20.Height = new GridLength(30);
                        amr21.Height = new GridLength(30); amr22.Height = new GridLength(30);
                        amr23.Height = new GridLength(30); amr24.Height = new GridLength(30); amr25.Height = new GridLength(30); Aplus2.Content = "-";
                    }
                }
                else if (sender == Aplus3)
                {
                    if (Aplus3.Content.ToString() == "-") // if -> Collapse
                    {
                        // All six rows, amr28 to amr33, drop to 0 on close.
                        amr28.Height = new GridLength(0); amr29.Height = new GridLength(0); amr30.Height = new GridLength(0);
                        amr31.Height = new GridLength(0);
                        amr32.Height = new GridLength(0); amr33.Height = new GridLength(0);
                        Aplus3.Content = "+";
                    }
                    else if (Aplus3.Content.ToString() == "+") // if +
                    {
                        // No checkbox test in this group, so all six rows return on open.
                        amr28.Height = new GridLength(30); amr29.Height = new GridLength(30); amr30.Height = new GridLength(30);
                        // amr31 comes back at 10, thinner than the 30-pixel rows around it.
                        amr31.Height = new GridLength(10);
                        amr32.Height = new GridLength(30); amr33.Height = new GridLength(30);
                        Aplus3.Content = "-";
                    }
                }
                else if (sender == Aplus4)
                {
                    // Three rows, amr38 to amr40.
                    if (Aplus4.Content.ToString() == "-")
                    { amr38.Height = new GridLength(0); amr39.Height = new GridLength(0); amr40.Height = new GridLength(0); Aplus4.Content = "+"; }
                    else if (Aplus4.Content.ToString() == "+")
                    { amr38.Height = new GridLength(30); amr39.Height = new GridLength(30); amr40.Height = new GridLength(30); Aplus4.Content = "-"; }
                }
                else if (sender == Aplus5)
                {
                    // Four rows, amr43 to amr46.
                    if (Aplus5.Content.ToString() == "-")
                    { amr43.Height = new GridLength(0); amr44.Height = new GridLength(0); amr45.Height = new GridLength(0); amr46.Height = new GridLength(0); Aplus5.Content = "+"; }
                    else if (Aplus5.Content.ToString() == "+")
                    { amr43.Height = new GridLength(30); amr44.Height = new GridLength(30); amr45.Height = new GridLength(30); amr46.Height = new GridLength(30); Aplus5.Content = "-"; }
                }
            }

            else if (myNewDAModelInputGrid.Visibility == Visibility.Visible)
            {
                // DA form: six group buttons, DAplus0 to DAplus5, over rows named dmr, with master
                // button DAplus.
                if (sender == DAplus)
                {
                    // Open-all via forced "+" labels, so every nested call takes its expand path.
                    if (DAplus.Content.ToString() == "++")
                    {
                        DAplus0.Content = "+"; OnBtnPlus(DAplus0, null);
                        DAplus1.Content = "+"; OnBtnPlus(DAplus1, null);
                        DAplus2.Content = "+"; OnBtnPlus(DAplus2, null);
                        DAplus3.Content = "+"; OnBtnPlus(DAplus3, null);
                        DAplus4.Content = "+"; OnBtnPlus(DAplus4, null);
                        DAplus5.Content = "+"; OnBtnPlus(DAplus5, null);
                        DAplus.Content = "--";
                    }
                    else if (DAplus.Content.ToString() == "--")
                    {
                        // Close-all via forced "-" labels, so every nested call takes its collapse
                        // path.
                        DAplus0.Content = "-"; OnBtnPlus(DAplus0, null);
                        DAplus1.Content = "-"; OnBtnPlus(DAplus1, null);
                        DAplus2.Content = "-"; OnBtnPlus(DAplus2, null);
                        DAplus3.Content = "-"; OnBtnPlus(DAplus3, null);
                        DAplus4.Content = "-"; OnBtnPlus(DAplus4, null);
                        DAplus5.Content = "-"; OnBtnPlus(DAplus5, null);
                        DAplus.Content = "++";
                    }
                }

                // Plain if, so a DAplus click runs through the chain without effect.
                if (sender == DAplus0)
                {
                    // Five rows, dmr1 to dmr5.
                    if (DAplus0.Content.ToString() == "-")
                    {
                        dmr1.Height = new GridLength(0); dmr2.Height = new GridLength(0);
                        dmr3.Height = new GridLength(0); dmr4.Height = new GridLength(0);
                        dmr5.Height = new GridLength(0); DAplus0.Content = "+";
                    }
                    else if (DAplus0.Content.ToString() == "+")
                    {
                        dmr1.Height = new GridLength(30); dmr2.Height = new GridLength(30);
                        dmr3.Height = new GridLength(30); dmr4.Height = new GridLength(30);
                        dmr5.Height = new GridLength(30); DAplus0.Content = "-";
                    }
                }
                else if (sender == DAplus1)
                {
                    // Four rows, dmr8 to dmr11.
                    if (DAplus1.Content.ToString() == "-")
                    { dmr8.Height = new GridLength(0); dmr9.Height = new GridLength(0); dmr10.Height = new GridLength(0); dmr11.Height = new GridLength(0); DAplus1.Content = "+"; }
                    else if (DAplus1.Content.ToString() == "+")
                    { dmr8.Height = new GridLength(30); dmr9.Height = new GridLength(30); dmr10.Height = new GridLength(30); dmr11.Height = new GridLength(30); DAplus1.Content = "-"; }
                }
                else if (sender == DAplus2)
                {
                    // Nineteen rows, dmr15 to dmr33, all zeroed on close. On open, the run dmr24
                    // to dmr30 depends on DASpectra2PretLbL.
                    if (DAplus2.Content.ToString() == "-")
                    {
                        dmr15.Height = new GridLength(0); dmr16.Height = new GridLength(0); dmr17.Height = new GridLength(0); dmr18.Height = new GridLength(0); dmr19.Height = new GridLength(0);
                        dmr20.Height = new GridLength(0); dmr21.Height = new GridLength(0); dmr22.Height = new GridLength(0); dmr23.Height = new GridLength(0);
                        dmr24.Height = new GridLength(0); dmr25.Height = new GridLength(0); dmr26.Height = new GridLength(0); dmr27.Height = new GridLength(0); dmr28.Height = new GridLength(0);
                        dmr29.Height = new GridLength(0); dmr30.Height = new GridLength(0);
                        dmr31.Height = new GridLength(0); dmr32.Height = new GridLength(0); dmr33.Height = new GridLength(0);
                        DAplus2.Content = "+";
                    }
                    else if (DAplus2.Content.ToString() == "+")
                    {
                        // dmr15 to dmr23 always return at 30.
                        dmr15.Height = new GridLength(30); dmr16.Height = new GridLength(30); dmr17.Height = new GridLength(30); dmr18.Height = new GridLength(30); dmr19.Height = new GridLength(30);
                        dmr20.Height = new GridLength(30); dmr21.Height = new GridLength(30); dmr22.Height = new GridLength(30); dmr23.Height = new GridLength(30);
                        // Only a value of true opens dmr24 to dmr30. False or null leaves them at
                        // their current height, which is 0 after a close. Unlike the PLS and MLR
                        // forms, every row here opens at 30, with no 10-pixel row.
                        if (DASpectra2PretLbL.IsChecked == true)
                        {
                            dmr24.Height = new GridLength(30); dmr25.Height = new GridLength(30); dmr26.Height = new GridLength(30); dmr27.Height = new GridLength(30); dmr28.Height = new GridLength(30);
                            dmr29.Height = new GridLength(30); dmr30.Height = new GridLength(30);
                        }
                        // Set after the checkbox block so the last three rows always return. With
                        // the box unchecked, 9 + 3 = 12 of the 19 rows are visible after opening.
                        dmr31.Height = new GridLength(30); dmr32.Height = new GridLength(30); dmr33.Height = new GridLength(30);
                        DAplus2.Content = "-";
                    }
                }
                else if (sender == DAplus3)
                {
                    // Six rows, dmr36 to dmr41.
                    if (DAplus3.Content.ToString() == "-")
                    { dmr36.Height = new GridLength(0); dmr37.Height = new GridLength(0); dmr38.Height = new GridLength(0); dmr39.Height = new GridLength(0); dmr40.Height = new GridLength(0); dmr41.Height = new GridLength(0); DAplus3.Content = "+"; }
                    else if (DAplus3.Content.ToString() == "+")
                    { dmr36.Height = new GridLength(30); dmr37.Height = new GridLength(30); dmr38.Height = new GridLength(30); dmr39.Height = new GridLength(30); dmr40.Height = new GridLength(30); dmr41.Height = new GridLength(30); DAplus3.Content = "-"; }
                }
                else if (sender == DAplus4)
                {
                    // Five rows, dmr46 to dmr50.
                    if (DAplus4.Content.ToString() == "-")
                    { dmr46.Height = new GridLength(0); dmr47.Height = new GridLength(0); dmr48.Height = new GridLength(0); dmr49.Height = new GridLength(0); dmr50.Height = new GridLength(0); DAplus4.Content = "+"; }
                    else if (DAplus4.Content.ToString() == "+")
                    { dmr46.Height = new GridLength(30); dmr47.Height = new GridLength(30); dmr48.Height = new GridLength(30); dmr49.Height = new GridLength(30); dmr50.Height = new GridLength(30); DAplus4.Content = "-"; }
                }
                else if (sender == DAplus5)
                {
                    // Four rows, dmr54 to dmr57. This is the last group the method handles.
                    if (DAplus5.Content.ToString() == "-")
                    { dmr54.Height = new GridLength(0); dmr55.Height = new GridLength(0); dmr56.Height = new GridLength(0); dmr57.Height = new GridLength(0); DAplus5.Content = "+"; }
                    else if (DAplus5.Content.ToString() == "+")
                    { dmr54.Height = new GridLength(30); dmr55.Height = new GridLength(30); dmr56.Height = new GridLength(30); dmr57.Height = new GridLength(30); DAplus5.Content = "-"; }
                }
            }
        }
        #endregion

#pragma warning restore CS8602 // Dereference of a possibly null reference.
#pragma warning restore CS8601 // Possible null reference assignment.
    }
}
