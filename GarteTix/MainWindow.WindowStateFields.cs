/*
 * Holds the main window's shared state and the constructor that prepares the application before
 * the window is shown. The fields carry the state used across the rest of the partial class:
 * current selections, model and sample collections, references to controls built at run time,
 * working folders, connection settings and the R and Python engines. The constructor runs a fixed
 * sequence. It sets the culture, starts a background greeting, enforces a single instance, builds
 * the XAML tree, reads two hardware identifiers, prepares the working folders, loads the
 * configuration, handles a file given on the command line, loads optional wavelength data and
 * starts the script engines. Failures in the hardware, temp-cleanup, greeting and engine steps are
 * logged and the constructor continues. Any other exception jumps to the final catch, and the
 * steps after the failing one do not run.
 */
namespace GarteTix
{
#region Using directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Management;
    using System.Net.Mail;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using Accord.IO;
    using Accord.MachineLearning;
    using Accord.MachineLearning.VectorMachines;
    using Accord.MachineLearning.VectorMachines.Learning;
    using Accord.Math;
    using Accord.Math.Differentiation;
    using Accord.Math.Distances;
    using Accord.Neuro;
    using Accord.Neuro.Learning;
    using Accord.Statistics;
    using Accord.Statistics.Analysis;
    using Accord.Statistics.Distributions.DensityKernels;
    using Accord.Statistics.Distributions.Univariate;
    using Accord.Statistics.Filters;
    using Accord.Statistics.Kernels;
    using Accord.Statistics.Models.Fields;
    using Accord.Statistics.Models.Fields.Functions;
    using Accord.Statistics.Models.Regression;
    using Accord.Statistics.Models.Regression.Fitting;
    using Accord.Statistics.Models.Regression.Linear;
    using Accord.Statistics.Testing;
    using Accord.Statistics.Visualizations;
    using ClosedXML.Excel;
    using HelixToolkit.Wpf;
    using IronPython.Hosting;
    using MahApps.Metro;
    using MahApps.Metro.Controls;
    using MahApps.Metro.Controls.Dialogs;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Double;
    using Microsoft.CSharp;
    using Microsoft.Scripting.Hosting;
    using Microsoft.Win32;
    using MigraDocCore.DocumentObjectModel;
    using MigraDocCore.Rendering;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using OxyPlot;
    using OxyPlot.Annotations;
    using OxyPlot.Axes;
    using OxyPlot.Legends;
    using OxyPlot.Series;
    using OxyPlot.Wpf;
    using Renci.SshNet;
    using RDotNet;

#endregion

    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
	public partial class MainWindow
    {
        /// <summary>
        /// Starting value 10. Like theta below, this field is changed only outside this file.
        /// </summary>
        private double perplexity = 10d;
        private double theta = 0.5;
        private int drreduc = 1;
        private bool dg_update_busy = false;
        private TextBox myTBPlot = null;
        private TextBox myTBPlot1 = null;
        private string rangetext = "";
        private bool xvsy = false;
        private bool tsne = false;
        /// <summary>
        /// Chart colouring option as an integer code. It starts at 0, and the meaning of each code
        /// is set where the value is read.
        /// </summary>
        private int i_ColorPlotOption = 0;
        private int i_NoCharGroup = 2;
        /// <summary>
        /// Jagged array, null until a result is stored. Code reading it must handle null.
        /// </summary>
        private double[][] tsne_output = null;
        /// <summary>
        /// Display label for the x axis, chosen by index. For example, index 2 gives "nm" and index
        /// 7 gives "cm-1". Index 0 is the generic "arbitrary" entry in this array and in the three
        /// arrays below.
        /// </summary>
        private string[] xUnit = new string[] { "arbitrary", "data point", "nm", "µm", "mm", "cm", "m", "cm-1", "Hz", "component", "wavelet" };
        private string[] yUnit = new string[] { "arbitrary", "absorbance", "log(1/R)", "reflectance", "transmittance", "counts", "intensity", "energy" };
        private string[] xType = new string[] { "arbitrary", "spectra", "PCA scores", "PLS scores", "wavelet coefficients" };
        /// <summary>
        /// Instrument names offered for selection. The last entry, "other", is the catch-all.
        /// </summary>
        private string[] Instrument = new string[] { "Phoenix 5000", "Phoenix 6000", "Phoenix 6500", "NIRSystems 5000", "NIRSystems 6500", "XDS", "DS2500", "DS3", "MPA", "SS2400", "SS2500", "SS2600", "Corona extreme", "other" };
        private bool NetGraphSTD = false;
        private string targetsn = "";
        private string errormessage = "";
        private string infomessage = "";
        private string dlpath = "";
        /// <summary>
        /// History list created empty, so it can be appended to without a null check.
        /// </summary>
        private List<Message> Nethistory = new List<Message>();
        /// <summary>
        /// ObservableCollection raises change notifications, so a grid bound to it updates when
        /// samples are added or removed.
        /// </summary>
        private ObservableCollection<Sample> RMSSamples = new ObservableCollection<Sample>();
        private List<string[]> products100 = new List<string[]>();
        /// <summary>
        /// SQLite connection, null until opened elsewhere in the class. The user, password, host
        /// and database strings below start empty.
        /// </summary>
        private SQLiteConnection connection = null;
        private string user = "";
        private string password = "";
        private string host = "";
        private string database = "";
        private string projectID = "";
        private string ausgabe = "";
        private bool vali = false;
        private bool predi = false;
        private bool network = false;
        private bool flag_all = true;
        private bool flag_average = false;
        private bool flag_filter_series = false;
        private bool flag_autoconvert = false;
        private bool std_on_the_fly = false;
        /// <summary>
        /// Three-level result array, null until computed. Its sizes are set wherever it is filled.
        /// </summary>
        private float[][][] ll_erg = null;
        private float[][] l_nH = null;
        private string[][] l_nName = null;
        private PredictionNew nmdl54 = null;
        private Filter selectedfilter = null;
        private int ValPlotSelected = 1;
        private int ValPlotStyle = 1;
        /// <summary>
        /// Worker thread list and the per-method prediction lists stay null until they are created.
        /// Code reading them must check for null.
        /// </summary>
        private List<Thread> threadlist = null;
        private List<PredictionNew> predlist = null;
        private List<PredictionNew> plspredlist = null;
        private List<PredictionNew> mlrpredlist = null;
        private List<PredictionNew> svmpredlist = null;
        private List<PredictionNew> annpredlist = null;
        private List<PredictionNew> dapredlist = null;
        private List<PredictionNew> pcapredlist = null;
        private List<string> namelist = null;
        private bool GLOCAL = false;
        private float[] mscmean = null;
        private float[] mscmean1 = null;
        private float[] mscmean2 = null;
        private string const_name = "";
        private int all = 0;
        private int staf = 0;
        private int stof = 0;
        /// <summary>
        /// Multi-dimensional result buffers, null until allocated with sizes decided where they are
        /// filled.
        /// </summary>
        private float[,,] results = null;
        private float[,,,] results2 = null;
        private float[,,,] gHs = null;
        private float[,,,] nHs = null;
        private Spectra sspc = null;
        private Serie Testserie = null;
        private Serie source = null;
        private Serie target = null;
        /// <summary>
        /// SVM over the generic IKernel interface, so any kernel type from the library can be
        /// plugged in.
        /// </summary>
        private SupportVectorMachine<IKernel> svm = null;
        private string woutput = "";
        private string wwwoutput = "";
        private double wwoutput = 0d;
        private double[,] wresults = null;
        private bool wait = false;
        private bool ans = false;
        private int no_of_terms = 0;
        private int rf = 1;
        private Documentation doc = null;
        private MigraDocCore.DocumentObjectModel.Document docu = null;
        private Serie selected = null;
        private MahApps.Metro.Controls.NumericUpDown tb = null;
        private string PDFfilename = "";
        private string XLSXfilename = "";
        private bool zeroing = false;
        /// <summary>
        /// Captured when the window object is created, because field initializers run before the
        /// constructor body.
        /// </summary>
        private DateTime startdt = DateTime.Now;
        private List<Serie> l_db = new List<Serie>();
        private List<string[]> llist = new List<string[]>();
        private bool script_wait = false;
        private int[] bvs_io = null;
        private double[,] rpls_weights = null;
        private double[,] bvs_results = null;
        /// <summary>
        /// Three slots, all 0 at start.
        /// </summary>
        private double[] bvs_results_0 = new double[3];
        private bool mlrpls = false;
        private float[,] toplot = null;
        private int counter = 0;
        private string displayxUnit = "";
        private string displayyUnit = "";
        private bool meansd = false;
        /// <summary>
        /// Mode switches, all false unless set elsewhere, for example from configuration.
        /// </summary>
        private bool DEBUG = false;
        private bool EXPERT = false;
        private bool PETER = false;
        private bool flag_Elsavex = false;
        private string message = "";
        private float[,] tspect = null;
        private SCModel sc = new SCModel();
        /// <summary>
        /// Byte buffer for key material. The constructor fills it and hands the same array
        /// reference to auth.
        /// </summary>
        private byte[] crypt = null;
        /// <summary>
        /// Fixed buffer of 700 doubles. The dummy spectrum created in the constructor also has 700
        /// points.
        /// </summary>
        private double[] jinn = new double[700];
        private float max = 0f;
        private float min = 0f;
        private int all_o = 0;
        private bool PlotAll = false;
        /// <summary>
        /// firstx and lastx start equal.
        /// </summary>
        private float firstx = 1122f;
        private float lastx = 1122f;
        private bool d2correlation = false;
        private bool d2quotient = false;
        private bool stopped = false;
        private int D2Kind = 0;
        private float[][] calcerg = null;
        private float[][] l_H = null;
        /// <summary>
        /// Grid and plot view references are null until the matching view is built. Handlers that
        /// use them must check for null.
        /// </summary>
        private DataGrid myModelSetData = null;
        private DataGrid myModelData = null;
        private DataGrid myTMData = null;
        private DataGrid mySCMData = null;
        private DataGrid myPCAData = null;
        private PlotView myBData = null;
        private DataGrid myBDataList = null;
        private PlotView myPLSFactorGraph = null;
        private PlotView myPLSExpGraph = null;
        private DataGrid myPLSFactorList = null;
        private PlotView myPLSXyPlot = null;
        private PlotView myPLSXePlot = null;
        private PlotView myPLSlePlot = null;
        private PlotView myPLSlXPlot = null;
        private DataGrid myPLSSampleList = null;
        private PlotView myPLSLoadingsData = null;
        private PlotView myPLSScores = null;
        private PlotView myrPLSWeights = null;
        private TabItem myrPLSWeightsTI = null;
        private DataGrid myPLSLoadingsList = null;
        private DataGrid myPLSScoresList = null;
        private DataGrid myPLSCVList = null;
        private DataGrid myMLRModelList = null;
        private DataGrid myMLRFactorList = null;
        private PlotView myMLRXyPlot = null;
        private PlotView myMLRXePlot = null;
        private DataGrid myMLRSampleList = null;
        private DataGrid myLOCALModelList = null;
        private DataGrid myLOCALSubmodelList = null;
        private PlotView myLOCALPlot2 = null;
        private PlotView myLOCALxyPlot = null;
        private PlotView myLOCALxePlot = null;
        private DataGrid myLOCALSampleList = null;
        private ComboBox myLOCALNoSamples = null;
        private DataGrid mySVMModelList = null;
        private DataGrid mySVMSubmodelList = null;
        private PlotView mySVMPlot2 = null;
        private PlotView mySVMxyPlot = null;
        private PlotView mySVMxePlot = null;
        private DataGrid mySVMSampleList = null;
        private DataGrid myANNModelList = null;
        private PlotView myANNPlot = null;
        private DataGrid myANNWeights = null;
        private PlotView myANNxyPlot = null;
        private PlotView myANNxePlot = null;
        private DataGrid myANNSampleList = null;
        private DataGrid myDAModelList = null;
        private DataGrid myDATable = null;
        private DataGrid myDASampleList = null;
        private DataGrid myPCASampleList = null;
        private DataGrid myPCAModelList = null;
        private DataGrid myPCAFactorList = null;
        private PlotView myPCALoadingsData = null;
        private PlotView myPCAScores = null;
        private DataGrid mySampleData = null;
        private TextBox WLInfo = null;
        /// <summary>
        /// Stays null unless a file named wave.len exists in the working directory at start-up.
        /// Otherwise the constructor fills it with one three-string entry per record.
        /// </summary>
        private List<string[]> wavelen = null;
        private DataGrid mySampleTableData = null;
        private PlotView mySpectraData = null;
        private RowDefinition gridrow = null;
        /// <summary>
        /// Working references for the currently selected series and models. All are null until the
        /// user selects something.
        /// </summary>
        private Serie aktiveserie = null;
        private Serie preserie = null;
        private Serie newserie = null;
        private TModel newtmodel = null;
        private ModelSet aktivemodelset = null;
        private PLSModel aktiveplsmodel = null;
        private SVMModel aktivesvmmodel = null;
        private PCAModel aktivepcamodel = null;
        private TModel aktivetmodel = null;
        private SCModel aktivescmodel = null;
        private DockPanel stsp = null;
        private StackPanel stsa = null;
        private DockPanel stst = null;
        private DockPanel stsp2 = null;
        private DockPanel stsp3 = null;
        /// <summary>
        /// NumericUpDown, TextBox and RadioButton fields for panels created in code. They stay null
        /// until those panels are built.
        /// </summary>
        private MahApps.Metro.Controls.NumericUpDown myNUP1 = null;
        private MahApps.Metro.Controls.NumericUpDown myNUP2 = null;
        private TextBox myTB1 = null;
        private TextBox myTB2 = null;
        private RadioButton myRB11 = null;
        private RadioButton myRB12 = null;
        private RadioButton myRB21 = null;
        private RadioButton myRB22 = null;
        private SpectralMath2 mySm = null;
        private Button myCopySaveBtn = null;
        private DataGrid mySMList = null;
        private DataGrid mySMList1 = null;
        private MahApps.Metro.Controls.NumericUpDown myPerplexity = null;
        private MahApps.Metro.Controls.NumericUpDown myTheta = null;
        private MahApps.Metro.Controls.NumericUpDown myDataReduction = null;
        private ComboBox myD3dListe = null;
        /// <summary>
        /// Helix 3-D viewport and scatter visual pairs, one for PLS and one for PCA. Each pair has
        /// three NumericUpDown fields for the axes and TextBox fields that show details of a picked
        /// point.
        /// </summary>
        private HelixViewport3D PLScanvasOn3D = null;
        private ScatterPlotVisual3D PLScanvas3D = null;
        private MahApps.Metro.Controls.NumericUpDown PLS3Dx = null;
        private MahApps.Metro.Controls.NumericUpDown PLS3Dy = null;
        private MahApps.Metro.Controls.NumericUpDown PLS3Dz = null;
        private TextBox PLSHitSample = null;
        private TextBox PLSHitSampleId = null;
        private TextBox PLSHitSampleDate = null;
        private TextBox PLSHitPosition = null;
        private DataGrid PLSHitLab = null;
        private HelixViewport3D PCAcanvasOn3D = null;
        private ScatterPlotVisual3D PCAcanvas3D = null;
        private MahApps.Metro.Controls.NumericUpDown PCA3Dx = null;
        private MahApps.Metro.Controls.NumericUpDown PCA3Dy = null;
        private MahApps.Metro.Controls.NumericUpDown PCA3Dz = null;
        private TextBox PCAHitSample = null;
        private TextBox PCAHitSampleId = null;
        private TextBox PCAHitSampleDate = null;
        private TextBox PCAHitPosition = null;
        private DataGrid PCAHitLab = null;
        private PlotView myAddData = null;
        private PlotView myMultiData = null;
        private PlotView myQuadData = null;
        private Spectra spc = null;
        private Spectra tspc = null;
        /// <summary>
        /// Prediction objects. The constructor creates nmdl early so it exists before the
        /// configuration sets its zeroing flag.
        /// </summary>
        private PredictionOld mdl = null;
        private PredictionNew nmdl = null;
        private PredictionNew nmdl2 = null;
        private PredictionNew nmdl3 = null;
        private PredictionNew nmdl4 = null;
        private PredictionNew nmdl5 = null;
        private PredictionNew nmdl6 = null;
        private PredictionNew nmdl7 = null;
        private List<ModelSet> l_ms = new List<ModelSet>();
        private List<Serie> l_series = new List<Serie>();
        /// <summary>
        /// Lists of string arrays, one per model type, created empty.
        /// </summary>
        private List<string[]> l_plsUID = new List<string[]>();
        private List<string[]> l_pcaUID = new List<string[]>();
        private List<string[]> l_mlrUID = new List<string[]>();
        private List<string[]> l_svmUID = new List<string[]>();
        private List<string[]> l_annUID = new List<string[]>();
        private List<string[]> l_localUID = new List<string[]>();
        private List<string[]> l_daUID = new List<string[]>();
        private List<string[]> rowsl = new List<string[]>();
        /// <summary>
        /// Five slots. The constructor fills only slots 0 and 1, with the two hardware identifiers.
        /// </summary>
        private string[] key = new string[5];
        private string pathname = "";
        private string pathtemp = "";
        private string pathexport = "";
        private string pathoutput = "";
        private string pathimport = "";
        private string pathscr = "";
        private string projectFileName = "";
        private string nirname = "";
        private string patheqaname = "";
        private string eqaname = "";
        /// <summary>
        /// Public value parsed from the myMissingValue text box during construction.
        /// </summary>
        public double miss = 0d;
        /// <summary>
        /// Empty array rather than null, so a length check works before any address is added.
        /// </summary>
        public string[] a_url = new string[0];
        private string url = "";
        private float[] emsc_vector = null;
        private float[] emsc_vector2 = null;
        private bool D_deleted = false;
        private bool handleSelection = true;
        /// <summary>
        /// Index fields start at -1, outside any valid zero-based index. The two counts start at
        /// 100.
        /// </summary>
        public int m_nChartModelIndex = -1;
        public int m_nSurfaceChartGridNo = 100;
        public int m_nScatterPlotDataNo = 100;
        public int m_nRectModelIndex = -1;
        /// <summary>
        /// Collections shown in the UI, each created empty. The constructor adds the initial
        /// unnamed project to projects.
        /// </summary>
        private ObservableCollection<Project> projects = new ObservableCollection<Project>();
        private List<Defaults> defaults = new List<Defaults>();
        private List<Message> history = new List<Message>();
        private ObservableCollection<Serie> series = new ObservableCollection<Serie>();
        private ObservableCollection<ModelSet> modelsets = new ObservableCollection<ModelSet>();
        private ObservableCollection<PLSModel> plsmodels = new ObservableCollection<PLSModel>();
        private ObservableCollection<PCAModel> pcamodels = new ObservableCollection<PCAModel>();
        private ObservableCollection<LOCALModel> localmodels = new ObservableCollection<LOCALModel>();
        private ObservableCollection<SVMModel> svmmodels = new ObservableCollection<SVMModel>();
        private ObservableCollection<ANNModel> annmodels = new ObservableCollection<ANNModel>();
        private ObservableCollection<DAModel> damodels = new ObservableCollection<DAModel>();
        private ObservableCollection<MLRModel> mlrmodels = new ObservableCollection<MLRModel>();
        private ObservableCollection<CalcModel> calcmodels = new ObservableCollection<CalcModel>();
        private ObservableCollection<TModel> tmodels = new ObservableCollection<TModel>();
        private ObservableCollection<Validation> validations = new ObservableCollection<Validation>();
        private ObservableCollection<Filter> filters = new ObservableCollection<Filter>();
        private ObservableCollection<SCModel> scmodels = new ObservableCollection<SCModel>();
        private ObservableCollection<UserGroup> usergroups = new ObservableCollection<UserGroup>();
        private ObservableCollection<Validation> localvalidations = new ObservableCollection<Validation>();
        private ObservableCollection<Prediction> predictions = new ObservableCollection<Prediction>();
        /// <summary>
        /// Collections of new or unsaved items, kept apart from the stored collections above.
        /// </summary>
        private ObservableCollection<LOCALModel> newLOCALModels = new ObservableCollection<LOCALModel>();
        private ObservableCollection<MLRModel> newMLRModels = new ObservableCollection<MLRModel>();
        private ObservableCollection<PLSModel> newPLSModels = new ObservableCollection<PLSModel>();
        private ObservableCollection<SVMModel> newSVMModels = new ObservableCollection<SVMModel>();
        private ObservableCollection<ANNModel> newANNModels = new ObservableCollection<ANNModel>();
        private ObservableCollection<PCAModel> newPCAModels = new ObservableCollection<PCAModel>();
        private ObservableCollection<PCASample> newPCASamples = new ObservableCollection<PCASample>();
        private ObservableCollection<DAModel> newDAModels = new ObservableCollection<DAModel>();
        private ObservableCollection<Validation> newValidations = new ObservableCollection<Validation>();
        private ObservableCollection<Validation> newvValidations = new ObservableCollection<Validation>();
        private ObservableCollection<Validation> newSubValidations = new ObservableCollection<Validation>();
        private ObservableCollection<SpectralMath> newSpectralMaths = new ObservableCollection<SpectralMath>();
        private ObservableCollection<Validation> savedValidations = new ObservableCollection<Validation>();
        private ObservableCollection<TModel> selectedtmodels = new ObservableCollection<TModel>();
        /// <summary>
        /// Starting window width and height in device-independent pixels. The constructor assigns
        /// these to Width and Height near its end.
        /// </summary>
        private bool NotCaseSensitive = false;
        private double sizew = 1280d;
        private double sizeh = 800d;
        /// <summary>
        /// Checkbox-item collections for selection lists.
        /// </summary>
        private ObservableCollection<SelectableObject<string>> cbItems = new ObservableCollection<SelectableObject<string>>();
        private ObservableCollection<SelectableObject<string>> cbItems1 = new ObservableCollection<SelectableObject<string>>();
        private bool SuperUser = false;
        private bool working = false;
        /// <summary>
        /// Script engines. Each stays null when the constructor fails to start it, so every use
        /// must check for null.
        /// </summary>
        private REngine Rengine = null;
        private ScriptEngine pyEngine = null;

        /// <summary>
        ///     Address of the online help.
        /// </summary>
        public string helppage = "http://www.helpdesk.example/alligator";

        /// <summary>
        ///     Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            // Registered first so that exceptions that escape on any thread are routed to
            // MyHandler, including ones from later constructor steps.
            AppDomain. CurrentDomain. UnhandledException += new UnhandledExceptionEventHandler(MyHandler);

            try
            {
                // The culture is fixed before any parsing. Later, float.Parse on the missing-value
                // text reads "0.5" as one half, whatever the regional settings of the machine.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

                // Runs the greeting off the UI thread, so speech synthesis does not delay the
                // window. The empty ProgressChanged and RunWorkerCompleted handlers leave nothing
                // to do after it finishes.
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += delegate (object sender, DoWorkEventArgs args1)
                {
                    try
                    {
                        // Speech and sound play only when the sound file exists under the relative
                        // Sounds folder. Without the file the worker does nothing.
                        if (File.Exists(".\\Sounds\\Alligator Crocodile Growl-SoundBible.com-723655949.wav"))
                        {
                            System.Speech.Synthesis.SpeechSynthesizer synth = new System.Speech.Synthesis.SpeechSynthesizer();
                            synth.SelectVoiceByHints(System.Speech.Synthesis.VoiceGender.Male, System.Speech.Synthesis.VoiceAge.NotSet, 0, System.Globalization.CultureInfo.CurrentCulture);
                            synth.Volume = 70;
                            synth.Rate = 0;
                            synth.Speak("a Welcome to Alligator.");
                            synth.Dispose();
                            MediaPlayer myplayer = new MediaPlayer();
                            myplayer.Open(new Uri(".\\Sounds\\Alligator Crocodile Growl-SoundBible.com-723655949.wav", UriKind.Relative));
                            myplayer.Volume = 100;
                            myplayer.Play();
                        }
                    }
                    catch (Exception f1)
                    {
                        // Errors in the greeting go only to the log. They never reach the outer
                        // catch, because they happen on the worker thread.
                        string txt = f1.Message + "\n\n" + f1.StackTrace.ToString();
                        WriteErrorLog(txt);
                    }
                };
                worker.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args1)
                {
                };
                worker.RunWorkerCompleted += delegate (object sender, RunWorkerCompletedEventArgs args1)
                {
                };
                // The worker is started before the single-instance check, so the greeting can play
                // even when this instance then closes.
                worker.RunWorkerAsync();

                bool createdNew;
                // The named mutex is requested with initial ownership. createdNew is false when
                // another process already holds a mutex with that name. Assigning it to mutex
                // keeps the handle reachable after the constructor returns.
                mutex = new Mutex(true, "MyAppName", out createdNew); // only one instance is allowed
                if (!createdNew)
                {
                    MessageBox.Show("CheckMutex", "Message");
                    // Writes the state of every process whose name contains the given text to the
                    // console, before the warning is shown.
                    Process[] p_list = Process.GetProcesses();
                    foreach (Process p in p_list)
                    {
                        if (p.ProcessName.Contains("Alligator - "))

                        { Console.Out.WriteLine(p.ProcessName + " Exited?: " + p.HasExited.ToString() + " Responding? " + p.Responding.ToString() + " Start at:  " + p.StartTime.ToShortTimeString()); }
                    }

                    MessageBox.Show("Found another running instance of LORVAREN Alligator.\r\n\r\nPlease close that instance before you continue.", "Warning");
                    // Close followed by return stops all further set-up for the duplicate
                    // instance.
                    this.Close();
                    return;
                }

                //Z Check for Update
                Assembly asm = Assembly.GetExecutingAssembly();
                // Reads version fields from the running assembly's file into txt1.
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(asm.Location);
                string txt1 = "File Version: " + fvi.FileVersion + Environment.NewLine +
                        "Company Name: " + fvi.CompanyName + Environment.NewLine +
                        "Comments: " + fvi.Comments + Environment.NewLine +
                        "Product Name: " + fvi.ProductName + Environment.NewLine +
                        "Copyright: " + fvi.LegalCopyright + Environment.NewLine +
                        "File Name: " + fvi.FileName + Environment.NewLine +
                        "Original File Name: " + fvi.OriginalFilename + Environment.NewLine +
                        "Product Version: " + fvi.ProductVersion + Environment.NewLine +
                        "Special build: " + fvi.SpecialBuild;

                // Called before InitializeComponent, so it runs before any named XAML element
                // exists.
                AutoUpdateFkt(2);

                // Creates the named XAML elements. Later reads of myZeroing, myMissingValue and
                // UpInfo depend on this call having run.
                InitializeComponent();

                // A 32-byte array with every byte set to the same value. auth receives the same
                // array reference, not a separate one.
                crypt = Enumerable.Repeat((byte)49, 32).ToArray();
                auth = crypt;
                spc = new Spectra(1, 700); // dummy only to avoid error in plot nir
                nmdl = new PredictionNew();
                spc.l_spect = new float[1, 700]; // dummy only to avoid error in plot nir
                Title += " - " + version.Substring(0, version.LastIndexOf("."));
                project.Name = "";
                // One unnamed project is added at start, so the projects collection is never empty
                // when the window appears.
                projects.Add(project);

                string t1 = string.Empty;
                try
                {
                    // Queries WMI for processor instances and keeps the processor ID of the first
                    // one. t1 stays empty when no instance is returned.
                    ManagementClass mc1 = new ManagementClass("win32_processor");
                    ManagementObjectCollection moc = mc1.GetInstances();

                    foreach (ManagementObject mo in moc)
                    {
                        if (t1 == "")
                        {
                            t1 = mo.Properties["processorID"].Value.ToString();
                            break;
                        }
                    }
                }
                catch (Exception f1)
                {
                    string txt = f1.Message + "\n\n" + f1.StackTrace.ToString();
                    WriteErrorLog(txt);

                    // Close does not leave the constructor, so the steps that follow still run
                    // after this message.
                    MessageBox.Show("Error reading hardware information.\r\n\r\nPlease restart your PC.", "Error warning");
                    this.Close();
                }

                key[0] = t1;            // ProcessorID
                // Reads the volume serial number of drive C: through WMI. If the drive is missing
                // or the property is null, the exception goes to the outer catch.
                ManagementObject d1 = new ManagementObject(@"win32_logicaldisk.deviceid=""c:""");
                d1.Get();
                string n1 = d1["VolumeSerialNumber"].ToString();

                key[1] = n1;            // DiskID HD1 (C:)
                DateTime dtt = DateTime.Now;

                string p2 = "%UserProfile%\\Alligator\\";

                // Expands %UserProfile% to the current user's profile folder. Each working folder
                // is created only if it does not exist yet.
                p2 = Environment.ExpandEnvironmentVariables(p2);
                if (!Directory.Exists(p2))
                    Directory.CreateDirectory(p2);
                p2 = "%UserProfile%\\Alligator\\Export\\";

                pathexport = Environment.ExpandEnvironmentVariables(p2);
                if (!Directory.Exists(pathexport))
                    Directory.CreateDirectory(pathexport);
                p2 = "%UserProfile%\\Alligator\\Output\\";
                pathoutput = Environment.ExpandEnvironmentVariables(p2);

                if (!Directory.Exists(pathoutput))
                    Directory.CreateDirectory(pathoutput);
                // The Import folder is created, but its path stays only in the local p2.
                p2 = "%UserProfile%\\Alligator\\Import\\";
                p2 = Environment.ExpandEnvironmentVariables(p2);

                if (!Directory.Exists(p2))
                    Directory.CreateDirectory(p2);
                p2 = "%UserProfile%\\Alligator\\Script\\";
                pathscr = Environment.ExpandEnvironmentVariables(p2);

                if (!Directory.Exists(pathscr))
                    Directory.CreateDirectory(pathscr);
                p2 = "%UserProfile%\\Alligator\\Temp\\";
                pathtemp = Environment.ExpandEnvironmentVariables(p2);
                // The temp folder is emptied at each start. Only top-level files are deleted. A
                // file that cannot be deleted, for example because it is locked, is logged and the
                // loop moves on.
                if (!Directory.Exists(pathtemp))
                    Directory.CreateDirectory(pathtemp);
                else
                {
                    string[] si = Directory.GetFiles(pathtemp, "*.*");
                    for (int i1 = 0; i1 < si.Length; i1++)
                    {
                        try
                        {
                            File.Delete(si[i1]);
                        }
                        catch (Exception f1)
                        {
                            string txt = f1.Message + "\n\n" + f1.StackTrace.ToString();
                            WriteErrorLog(txt);
                        }
                    }
                }
                p2 = "%UserProfile%\\Alligator\\Log\\";
                // Sets pathlog. It is set before any later step that could fail and log, but the
                // earlier WriteErrorLog calls in this constructor run before it is set.
                pathlog = Environment.ExpandEnvironmentVariables(p2);
                if (!Directory.Exists(pathlog))
                    Directory.CreateDirectory(pathlog);

                p2 = "%UserProfile%\\Alligator";
                p2 = Environment.ExpandEnvironmentVariables(p2);

            // Evaluated before ReadConfig, so it sees whatever value the field holds at this
            // point. Its initializer gives false. When true, the same folder tree is built under
            // Documents\Alligator, replacing the export, output, script, temp and log paths set
            // above.
            if (flag_Elsavex)
                {
                    p2 = "%UserProfile%\\Documents\\Alligator\\";

                    p2 = Environment.ExpandEnvironmentVariables(p2);
                    if (!Directory.Exists(p2))
                        Directory.CreateDirectory(p2);
                    p2 = "%UserProfile%\\Documents\\Alligator\\Export\\";

                    pathexport = Environment.ExpandEnvironmentVariables(p2);
                    if (!Directory.Exists(pathexport))
                        Directory.CreateDirectory(pathexport);
                    p2 = "%UserProfile%\\Documents\\Alligator\\Output\\";
                    pathoutput = Environment.ExpandEnvironmentVariables(p2);

                    if (!Directory.Exists(pathoutput))
                        Directory.CreateDirectory(pathoutput);
                    p2 = "%UserProfile%\\Documents\\Alligator\\Import\\";
                    p2 = Environment.ExpandEnvironmentVariables(p2);

                    if (!Directory.Exists(p2))
                        Directory.CreateDirectory(p2);
                    p2 = "%UserProfile%\\Documents\\Alligator\\Script\\";
                    pathscr = Environment.ExpandEnvironmentVariables(p2);

                    if (!Directory.Exists(pathscr))
                        Directory.CreateDirectory(pathscr);
                    p2 = "%UserProfile%\\Documents\\Alligator\\Temp\\";
                    pathtemp = Environment.ExpandEnvironmentVariables(p2);
                    if (!Directory.Exists(pathtemp))
                        Directory.CreateDirectory(pathtemp);
                    else
                    {
                        // The Documents temp folder is cleared the same way, with each failed
                        // delete logged.
                        string[] si = Directory.GetFiles(pathtemp, "*.*");
                        for (int i1 = 0; i1 < si.Length; i1++)
                        {
                            try
                            {
                                File.Delete(si[i1]);
                            }
                            catch (Exception f1)
                            {
                                string txt = f1.Message + "\n\n" + f1.StackTrace.ToString();
                                WriteErrorLog(txt);
                            }
                        }
                    }
                    p2 = "%UserProfile%\\Documents\\Alligator\\Log\\";
                    pathlog = Environment.ExpandEnvironmentVariables(p2);
                    if (!Directory.Exists(pathlog))
                        Directory.CreateDirectory(pathlog);
                    p2 = "%UserProfile%\\Documents\\Alligator";
                    p2 = Environment.ExpandEnvironmentVariables(p2);
                }

                // The configuration is read after the folders exist and after InitializeComponent.
                // The checkbox read below therefore reflects any state ReadConfig gave it.
                ReadConfig();
                if (myZeroing.IsChecked.GetValueOrDefault()) nmdl.zeroing = true;

                // A threshold below 0.01, including 0, falls back to a default. For example, a
                // GHlimit of 0.005 becomes 3 and an NHlimit of 0 becomes 1.2.
                if (GHlimit < 0.01)
                    GHlimit = 3;
                if (NHlimit < 0.01)
                    NHlimit = 1.2;

                // The parse uses the en-US culture set earlier. Text that is not a number throws,
                // and the outer catch then skips every step below.
                miss = float.Parse(myMissingValue.Text);
                var p1 = Environment.GetCommandLineArgs();
                // GetCommandLineArgs puts the program path at index 0, so a length of 2 means
                // exactly one argument was given.
                if (p1.Length == 2)
                {
                    // The extension check ignores case. For example, "run.ALLIGATOR" is opened as
                    // a project, while any other file is imported as a series and then followed by
                    // OnProjectRead.
                    if (p1[1].ToLower().EndsWith(".alligator"))
                    {
                        OnProjectOpen(p1[1]);
                    }
                    else
                    {
                        OnSerieImport(p1[1]);

                        OnProjectRead();
                    }
                } else
                {
                    // The update check runs only when the window starts without exactly one
                    // argument. A positive result makes the UpInfo element visible.
                    if (AutoUpdateFkt(-1) > 0)
                        UpInfo.Visibility = Visibility.Visible;
                }

                // Applies the size held in sizew and sizeh, 1280 by 800 unless changed before this
                // point.
                Width = sizew;
                Height = sizeh;

                // A non-empty message, left by the earlier steps, is shown as a warning after
                // set-up.
                if (message.Length > 0)
                {
                    OnWarning(message);
                }

                // dirty workaround to accept wavelength information
                if (File.Exists("wave.len"))
                {
                    // The file is read relative to the current working directory, in records of
                    // three lines. The first line of a record goes to slot 2, the second to slot 0
                    // and the third to slot 1.
                    StreamReader f1 = new StreamReader("wave.len");
                    wavelen = new List<string[]>();
                    string[] kenn = new string[3];

                    while (!f1.EndOfStream)
                    {
                        // At end of file ReadLine returns null. If the line count is not a
                        // multiple of three, the last record holds nulls in its unread slots.
                        kenn[2] = f1.ReadLine();
                        kenn[0] = f1.ReadLine();
                        kenn[1] = f1.ReadLine();
                        // The same kenn array is refilled on every pass, and each list entry is
                        // whatever DeepClone returns for it at that moment.
                        wavelen.Add(Serializer.DeepClone(kenn));
                    }
                    f1.Close();
                }

                try
                {
                    // If the R engine cannot be started, Rengine is set to null and the error is
                    // logged. Start-up continues without R.
                    Rengine = REngine.GetInstance();
                }
                catch (Exception f1)
                {
                    string txt = f1.Message + "\n\n" + f1.StackTrace.ToString();
                    Rengine = null;
                    WriteErrorLog(txt);
                }

                try
                {
                    // Creates the IronPython engine only if none exists. On failure the field is
                    // left null and start-up continues.
                    if(pyEngine==null)
                    { 
                        pyEngine = Python.CreateEngine();
                    }
                }
                catch (Exception f1)
                {
                    string txt = f1.Message + "\n\n" + f1.StackTrace.ToString();
                    WriteErrorLog(txt);
                    pyEngine = null;
                }

            }
            catch (Exception f1)
            {
                // Any exception not caught by an inner block ends set-up here. The message and
                // stack trace are shown and logged, and the window opens with whatever state was
                // reached.
                MessageBox.Show(f1.Message + "\n" + f1.StackTrace);
                MessageBox.Show(f1.Message + "\n" + f1.StackTrace);
                string txt = f1.Message + "\n\n" + f1.StackTrace.ToString();
                WriteErrorLog(txt);
            }
           }
    }
}
