/*
 * Handles a WPF routed event by forwarding to the two-argument OnNewPLSModelStart overload, so the
 * event-driven start and any direct calls go through the same method.
 */
using Accord.MachineLearning;
using Accord.Statistics;
using ClosedXML.Excel;
using HelixToolkit.Wpf;
using GarteTix;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using PdfSharpCore.Pdf;
using RDotNet;
using Renci.SshNet;
using Renci.SshNet.Common;
using System.Data.SQLite;
using System.IO.Compression;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using Accord.Math;
using Accord.IO;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;
using MathNet.Numerics.Distributions;

namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Neither sender nor the event arguments are read, so no event data reaches the overload,
        /// and the result does not depend on which control raised the event.
        /// </summary>
        private void OnNewPLSModelStart(object sender, RoutedEventArgs e)
        {
            // The event path always passes false and 0; to give it different starting arguments,
            // change these values here.
            OnNewPLSModelStart(false, 0);
        }
    }
}
