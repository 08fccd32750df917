/*
 * Two combo-box handlers for the model-building tabs of the main window. OnScattChanged is shared
 * by several scatter- and signal-correction pickers and tells them apart by comparing the sender
 * with each named combo box. It shows an EMSC reference list when "EMSC" is picked, or fills a
 * model list with scmodels entries whose Type is "EPO" or "NAS". OnSignalModelChanged handles a
 * pick in one of those model lists: it finds the chosen name in project.scmodels, stores the match
 * in the shared field sc with a factor read from a numeric box, and shows the pre-treatments for
 * the user to compare.
 */
using System;
using System.Data.OleDb;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using MathNet.Numerics.Statistics;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;
using Accord.Math.Optimization;
using System.Media;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private void OnScattChanged(object sender, EventArgs e)
        {
            // The sender must be a ComboBox; any other sender throws InvalidCastException here,
            // before any check runs.
            ComboBox cb = (ComboBox)sender;
            // The blocks below are separate ifs, not else-ifs, but only the block whose combo box
            // is the sender acts. Text is compared exactly and case-sensitively, so any other
            // text, including an empty one, takes the hiding branch.
            if (sender.Equals(myMLRScatterCorrection))
            {
                // MLR Opt.
                if (cb.Text == "EMSC")
                {
                    MLREMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden keeps the list's layout space, so the surrounding controls do not
                    // shift when it toggles.
                    MLREMSCFileList.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(myMLR2ScatterCorrection))
            {
                // MLR Opt.
                if (cb.Text == "EMSC")
                {
                    MLR2EMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    MLR2EMSCFileList.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(myScatterCorrectionPCA))
            {
                // PCA Opt.
                if (cb.Text == "EMSC")
                {
                    PCAEMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    PCAEMSCFileList.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(myPLSScatterCorrection))
            {
                // PLS Opt.
                if (cb.Text == "EMSC")
                {
                    PLSEMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    PLSEMSCFileList.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(myPLSSignalCorrection))
            {
                // PLS Opt.
                if (cb.Text == "EPO" || cb.Text == "NAS")
                {
                    PLSEPOFileList.Visibility = Visibility.Visible;
                    PLSEPOSampleSetLbL.Visibility = Visibility.Visible;
                    if (cb.Text == "EPO")
                    {
                        PLSEPOSampleSetLbL.Content = "EPO model:";
                        // A new list is built on each change. For example, entries (Type EPO, Name
                        // A), (NAS, B), (EPO, C) give the names [A, C]. An empty scmodels gives an
                        // empty list that is still shown.
                        List<string> list = new List<string>();
                        for (int i = 0; i < scmodels.Count; i++)
                        {
                            if (scmodels[i].Type == "EPO")
                                list.Add(scmodels[i].Name);
                        }
                        PLSEPOFileList.ItemsSource = list;
                    } else if (cb.Text == "NAS")
                    {
                        PLSEPOSampleSetLbL.Content = "NAS model:";
                        List<string> list = new List<string>();
                        for (int i = 0; i < scmodels.Count; i++)
                        {
                            if (scmodels[i].Type == "NAS")
                                list.Add(scmodels[i].Name);
                        }
                        PLSEPOFileList.ItemsSource = list;
                    }
                }
                else
                {
                    // This branch hides four controls, including the factor box and its label,
                    // while the EPO/NAS branch above shows only the list and its label.
                    PLSEPOFileList.Visibility = Visibility.Hidden;
                    PLSEPOSampleSetLbL.Visibility = Visibility.Hidden;
                    PLSEPOFaktorsLbL.Visibility = Visibility.Hidden;
                    myPLSEPOfactor.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(myPLS2ScatterCorrection))
            {
                // PLS Opt.
                if (cb.Text == "EMSC")
                {
                    PLS2EMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    PLS2EMSCFileList.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(myPLS2SignalCorrection))
            {
                // PLS Opt.
                if (cb.Text == "EPO" || cb.Text == "NAS")
                {
                    // Unlike the PLS block, this one fills the list before making it visible. It
                    // has no factor label to hide in its else branch.
                    if (cb.Text == "EPO")
                    {
                        PLS2EPOSampleSetLbL.Content = "EPO model:";
                        List<string> list = new List<string>();
                        for (int i = 0; i < scmodels.Count; i++)
                        {
                            if (scmodels[i].Type == "EPO")
                                list.Add(scmodels[i].Name);
                        }
                        PLS2EPOFileList.ItemsSource = list;
                    }
                    else if (cb.Text == "NAS")
                    {
                        PLS2EPOSampleSetLbL.Content = "NAS model:";
                        List<string> list = new List<string>();
                        for (int i = 0; i < scmodels.Count; i++)
                        {
                            if (scmodels[i].Type == "NAS")
                                list.Add(scmodels[i].Name);
                        }
                        PLS2EPOFileList.ItemsSource = list;
                    }
                    PLS2EPOFileList.Visibility = Visibility.Visible;
                    PLS2EPOSampleSetLbL.Visibility = Visibility.Visible;
                }
                else
                {
                    PLS2EPOFileList.Visibility = Visibility.Hidden;
                    PLS2EPOSampleSetLbL.Visibility = Visibility.Hidden;
                    myPLS2EPOfactor.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(mylScatterCorrection))
            {
                // Linear Opt.
                if (cb.Text == "EMSC")
                {
                    lEMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    lEMSCFileList.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(mysScatterCorrection))
            {
                // SVM Opt.
                if (cb.Text == "EMSC")
                {
                    sEMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    sEMSCFileList.Visibility = Visibility.Hidden;
                }
            }
            if (sender.Equals(myANNScatterCorrection))
            {
                // ANN Opt.
                if (cb.Text == "EMSC")
                {
                    ANNEMSCFileList.Visibility = Visibility.Visible;
                }
                else
                {
                    ANNEMSCFileList.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Validates a model picked in a PLS or PLS2 EPO/NAS list and makes it the current
        /// signal-correction model in sc. The lists are filled from scmodels, while this lookup
        /// searches project.scmodels.
        /// </summary>
        private void OnSignalModelChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            if (sender.Equals(PLSEPOFileList))
            {
                // An index of -1 means no match. It stays -1 when nothing is selected
                // (SelectedIndex -1), so an empty selection also ends in the warning below.
                int index = -1;
                string name = "";
                if (cb.SelectedIndex > -1)
                {
                    name = PLSEPOFileList.SelectedItem.ToString();
                    // The loop does not break, so with duplicate names the last match wins. For
                    // example, names [A, B, A] with A picked give index 2.
                    for (int i = 0; i < project.scmodels.Count; i++)
                    {
                        if (project.scmodels[i].Name == PLSEPOFileList.SelectedItem.ToString()) index = i;
                    }
                }

                if (index > -1)
                {
                    sc = project.scmodels[index];
                    // Value is a nullable double, so an empty factor box throws
                    // InvalidOperationException here. The number is narrowed to float before it is
                    // stored on sc.
                    sc.Factor = (float) myPLSEPOfactor.Value.Value;
                    string m = "Please verify that the prior pre-treatments of the signal correction model and their sequence agree with the settings for calibration development here:\r\n\r\n";
                    m = m + "Pre-treatments in signal correction model:\r\n" + project.scmodels[index]._pretreatments + "\r\n\r\nPre-treatments selected:\r\n";
                    // An index above 0 counts as a chosen pre-treatment, so item 0 is never
                    // listed. A derivative line reads kind, derivative, gap, smooth and smooth2,
                    // separated by commas.
                    if (myPLSScatterCorrection.SelectedIndex > 0) m = m + myPLSScatterCorrection.SelectedValue.ToString() + "\n";
                    if (myPLSDerivativeKind.SelectedIndex > 0) m = m + myPLSDerivativeKind.SelectedValue.ToString() + ", " + myPLSDerivative.Value.ToString() + "," + myPLSGap.Value.ToString() + "," + myPLSSmooth.Value.ToString() + "," + myPLSSmooth2.Value.ToString() + "\n";
                    // The message only informs. sc is already set whether or not the
                    // pre-treatments match.
                    OnInformation(m);
                }
                else
                {
                    OnWarning("Model " + name + " not found or not selected.");
                    // Clearing the selection leaves no unmatched name shown. sc keeps whatever
                    // model it held before.
                    cb.SelectedIndex = -1;
                }
            }            
            if (sender.Equals(PLS2EPOFileList))
            {
                int index = -1;
                string name = "";
                if (cb.SelectedIndex > -1)
                {
                    name = PLS2EPOFileList.SelectedItem.ToString();
                    for (int i = 0; i < project.scmodels.Count; i++)
                    {
                        if (project.scmodels[i].Name == PLS2EPOFileList.SelectedItem.ToString()) index = i;
                    }
                }

                if (index > -1)
                {
                    // Same flow as the PLS branch, but the factor comes from the PLS2 factor box.
                    sc = project.scmodels[index];
                    sc.Factor = (float)myPLS2EPOfactor.Value.Value;
                    string m = "Please verify that the prior pre-treatments of the signal correction model and their sequence agree with the settings for calibration development here:\r\n\r\n";
                    m = m + "Pre-treatments in signal correction model:\r\n" + project.scmodels[index]._pretreatments + "\r\n\r\nPre-treatments selected:\r\n";
                    // The message lists the PLS settings first and the PLS2 settings after them,
                    // so the user can check the whole sequence against the model's stored
                    // pre-treatments.
                    if (myPLSScatterCorrection.SelectedIndex > 0) m = m + myPLSScatterCorrection.SelectedValue.ToString() + "\n";
                    if (myPLSDerivativeKind.SelectedIndex > 0) m = m + myPLSDerivativeKind.SelectedValue.ToString() + ", " + myPLSDerivative.Value.ToString() + "," + myPLSGap.Value.ToString() + "," + myPLSSmooth.Value.ToString() + "," + myPLSSmooth2.Value.ToString() + "\n";
                    if (myPLS2ScatterCorrection.SelectedIndex > 0) m = m + myPLS2ScatterCorrection.SelectedValue.ToString() + "\n";
                    if (myPLS2DerivativeKind.SelectedIndex > 0) m = m + myPLS2DerivativeKind.SelectedValue.ToString() + ", " + myPLS2Derivative.Value.ToString() + "," + myPLS2Gap.Value.ToString() + "," + myPLS2Smooth.Value.ToString() + "," + myPLS2Smooth2.Value.ToString() + "\n";
                    OnInformation(m);
                }
                else
                {
                    OnWarning("Model " + name + " not found or not selected.");
                    cb.SelectedIndex = -1;
                }
            }
        }
    }
}
