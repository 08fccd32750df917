/*
 * Event handlers and small helpers for the main window. A mouse-button handler clears the
 * selection in one of two model lists. The stop handler may discard pending work and then lowers
 * the shared stop and wait flags. The color-mode handler picks a D2Kind value from whichever model
 * grid is visible and refreshes through NummericChanged or OnNewPLSModelMouseUp. Unix-time
 * conversion helpers and a serialization forwarder round out the file.
 */
using Accord.Math.Optimization;
using Accord.Statistics.Models.Regression.Linear;
using Accord.Statistics.Models.Regression.Fitting;
using Accord.Statistics.Distributions.Univariate;
using Accord.Statistics.Testing;
using HelixToolkit.Wpf;
using RDotNet;
using System;
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using System.Speech.Synthesis;
using Accord.Math;
using Accord.Math.Distances;
using Accord.Math.Comparers;
using Accord.Math.Decompositions;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Wpf;
using OxyPlot.Annotations;
using Accord.Statistics.Filters;
using Accord.Statistics.Kernels;
using Accord.MachineLearning;
using Accord.Neuro;
using Accord.Statistics.Analysis;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private void OnNewPLSModelListRMD(object sender, MouseButtonEventArgs e) {
            // An index of -1 clears the selection; marking the event handled stops it from routing
            // further.
            this.myNewPLSModelList.SelectedIndex = -1;
            e.Handled = true;
        }

        private void OnNewMLRModelListRMD(object sender, MouseButtonEventArgs e) {
            this.myNewMLRModelList.SelectedIndex = -1;
            e.Handled = true;
        }

        private void OnMyRunningStopp(object sender, RoutedEventArgs e) {
            // The discard runs only while the finish button is enabled and visible and the text
            // stack is shown.
            if (this.BtnWlFinish.IsEnabled && this.BtnWlFinish.Visibility == Visibility.Visible
                && this.myTextStack.Visibility == Visibility.Visible)
                this.OnWlDiscard(null, null);
            this.stopped = true;
            // A chained assignment that sets both wait and ans to false.
            this.wait = ans = false;
            // Each running flag is lowered only when its object exists, so a missing one is simply
            // skipped.
            if (nmdl != null)
                nmdl.running = false;
            if (nmdl3 != null)
                nmdl3.running = false;
        }

        private void OnColorModeClicked(object sender, RoutedEventArgs e)
        {
            // Only the first visible grid is handled, checked in the order PCA, PLS, spectra.
            // Within a grid the first checked radio button wins, and if none is checked nothing
            // changes.
            if (this.myNewPCAModelGrid.Visibility == Visibility.Visible) {
                if (RBPCAgH != null && RBPCAgH.IsChecked == true) {
                    D2Kind = 0; NummericChanged();
                } else if (RBPCALab != null && RBPCALab.IsChecked == true) {
                    D2Kind = 2; NummericChanged();
                } else if (RBPCAPos != null && RBPCAPos.IsChecked == true) {
                    D2Kind = 6; NummericChanged();
                }
            } else if (this.myNewPLSModelGrid.Visibility == Visibility.Visible) {
                if (RBPLSgH != null && RBPLSgH.IsChecked == true) {
                    D2Kind = 0; OnNewPLSModelMouseUp();
                } else if (RBPLSRef != null && RBPLSRef.IsChecked == true) {
                    D2Kind = 1; OnNewPLSModelMouseUp();
                } else if (RBPLSPos != null && RBPLSPos.IsChecked == true) {
                    // This choice refreshes through both OnNewPLSModelMouseUp and NummericChanged.
                    D2Kind = 6; OnNewPLSModelMouseUp(); NummericChanged();
                }
            } else if (this.mySpectraData.Visibility == Visibility.Visible) {
            }
        }
        private void OnCBColorClose(object sender, EventArgs e) { NummericChanged(); }

        private long ToUnixTimestamp(DateTime date) {
            // Subtraction ignores DateTimeKind, so the input is not converted to UTC. Floor
            // truncates toward negative infinity, so 00:00:01.7 gives 1 and 23:59:59.5 the day
            // before gives -1.
            var unixTimestamp = (long)Math.Floor((date - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
            return unixTimestamp;
        }

        public DateTime FromUnixTime(long unixTime) {
            var startTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The result has Kind Utc and whole seconds, so a round trip drops any fraction.
            return startTime.AddSeconds(unixTime);
        }

        public static void SerializeObject(string filename, object obj) {
            // Forwards to the three-argument overload with 1 as the extra argument.
            MainWindow.SerializeObject(filename, obj, 1);
        }
    }
}
