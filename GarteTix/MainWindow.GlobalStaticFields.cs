using System;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls.Dialogs;
using RDotNet;
using System.Management;
using MathNet.Numerics.LinearAlgebra;
using System.Threading;
using OxyPlot;
using OxyPlot.Series;
using HelixToolkit.Wpf;


namespace GarteTix {
    public partial class MainWindow : MetroWindow {
        static string version = "0.1.2.3";      // Version

        static bool RedGreen = true;                    // Use green Buttons
        /// <summary>
        /// These normalization settings are public statics, so a change here affects every spectrum
        /// processed afterwards, not just the current project.
        /// </summary>
        public static int wnc = 1;        // normalize each spectrum (0=no) (def=3)
        public static int wnw = 1;        // normalize each spectrum (0=no) (def=3) 0 with OPUS-RU21 !
        public static int wnw2 = 1;       // normalize each spectrum (0=no) (def=3) 0 with OPUS-RU21 !
        public static int wns = 2000;     // normalization after subtraction (1=no) (def=2000)

        static string pathlog = "";     // log file path
        /// <summary>
        /// Static and public so every window and class shares one active project; assigning a new
        /// Project here swaps it for all of them at once.
        /// </summary>
        static public Project project = new Project();       // actual (active) project
        /// <summary>
        /// ObservableCollection raises change events so bound WPF lists refresh on add or remove;
        /// once bound, it should be changed only on the UI thread.
        /// </summary>
        static public ObservableCollection<Client> clients = new ObservableCollection<Client>();       // spectrometer


        
        static double Tlimit = 2.5;     // 3 limit for extreme temperature range
        static double GHlimit = 3;      // 4 for GSE     limit for reference range
        static double NHlimit = 1.2;    // 2 for mouse   limit for measurement range  1.2
        static double T2limit = 0.0;    // 2 for GSE     limit for extreme temperature range
        static double TlimitC = 3.0;    // 3 continious limit for extreme temperature range
        static double GHlimitC = 4;     // 4 for GSE continious  limit for reference range
        static double CDlimit = 1.0;    // Distance in Tg searching for TM model
        static double sig_level = 0.05; // Sig limit for RSTD anova test

        // ensure that the program is only opened once
        static System.Threading.Mutex mutex = new System.Threading.Mutex(true, "{007-LORVARENAlligator}");
    }
}
