/*
 * Adds a two-argument PaintValOnCanvas overload to the main window that forwards its plot view and
 * samples to the three-argument overload, passing the window's tspect member as the middle
 * argument.
 */
using System.Collections.ObjectModel;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Accord.MachineLearning;
using Accord.MachineLearning.Bayes;
using Accord.Statistics.Analysis;

using Microsoft.Win32;

using Newtonsoft.Json;
using Renci.SshNet;

using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

using MathNet.Numerics;

using MathNet.Numerics.LinearAlgebra;

using MathNet.Numerics.Statistics;

using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using OxyPlot.Annotations;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Numerics;
using System.Windows.Interop;
using System.Runtime.ConstrainedExecution;
using GarteTix;


namespace GarteTix
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Callers with no middle argument of their own use this form; it does no work itself, so
        /// any change to how samples are painted belongs in the other overload.
        /// </summary>
        private void PaintValOnCanvas(PlotView sender, ObservableCollection<PCASample> samples)
        {

            // tspect is read when this call runs, and sender and samples pass through here
            // unchanged and without null checks.
            PaintValOnCanvas(sender, tspect, samples);

        }

    }
}
