/*
 * Turns the MLR or PLS preprocessing controls (scatter correction, derivative kind and setting,
 * gap, both smoothing settings) back on when that panel's search control is unchecked.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Data.SqlClient;
using Accord.Statistics;
using System.Windows.Threading;
using System.Data.SQLite;
using RDotNet;

namespace GarteTix {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow {

        #region Exe
        /// <summary>
        /// Shared by both search controls; the sender tells which panel to update, and a sender
        /// that is neither leaves every control unchanged.
        /// </summary>
        private void OnSearch_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            if (sender == myMLRSearch) {
                myMLRScatterCorrection.IsEnabled = true;
                myMLRDerivativeKind.IsEnabled = true;
                myMLRDerivative.IsEnabled = true;
                myMLRGap.IsEnabled = true;
                myMLRSmooth.IsEnabled = true;
                myMLRSmooth2.IsEnabled = true;
            } else if (sender == myPLSSearch) {
                // Same six settings as the MLR branch, on the PLS panel.
                myPLSScatterCorrection.IsEnabled = true;
                myPLSDerivativeKind.IsEnabled = true;
                myPLSDerivative.IsEnabled = true;
                myPLSGap.IsEnabled = true;
                myPLSSmooth.IsEnabled = true;
                myPLSSmooth2.IsEnabled = true;
            }
        }
        #endregion
    }
}
