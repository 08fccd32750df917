/*
 * Serializable data classes for a spectral-model application: model records with their
 * pretreatment settings and per-sample rows, validation results, predictions, spectral math steps
 * and instrument transfer models. Each class implements INotifyPropertyChanged for WPF binding.
 * Each class carries XmlSerializer attributes that rename or hide members in the XML form. Many
 * array fields are allocated at construction from the sizes that MainWindow.wnw, wnc and wns hold
 * at that moment, so those values must be set before any instance is created. A few read-only or
 * computed properties build display text from the stored values and from MainWindow.clients.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Accord.Statistics.Analysis;

namespace GarteTix
{
    /// <summary>
    /// One row of a model's sample list; DAModel.samples holds these in an ObservableCollection so
    /// a bound grid sees rows added or removed.
    /// </summary>
    [Serializable]
    public class PCASample : INotifyPropertyChanged
    {
        /// <summary>
        /// The field target keeps the event's backing delegate out of binary serialization, so
        /// subscribed handlers are not written along with the data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The default empty name raises PropertyChanged with an empty string, which WPF binding
        /// treats as "every property changed".
        /// </summary>
        public void NotifyPropertyChanged(string propName = "") { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        private bool _select;
        /// <summary>
        /// Setting Select refreshes all bindings on the row, not just the Select column, because it
        /// passes the empty name.
        /// </summary>
        public bool Select { get { return _select; } set { _select = value; NotifyPropertyChanged(""); } }

        public int Position { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public DateTime DateTime { get; set; }
        public double Lab { get; set; }
        public double Pre { get; set; }
        public double CV_Pre { get; set; }
        public double Diff { get; set; }
        public double t { get; set; }
        public double Hvalue { get; set; }
        public double nHvalue { get; set; }
        public double T2 { get; set; }
        public double L { get; set; }
        public double Ex { get; set; }
        public double CD { get; set; }
        public string nName { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public int origPosition { get; set; }

        /// <summary>
        /// Sized from MainWindow.wnc when the row is created; a later change to wnc does not resize
        /// existing rows.
        /// </summary>
        private double[] _labs = new double[MainWindow.wnc];
        public double[] Labs { get { return _labs; } set { _labs = value; } }

        private string[] _cons = new string[MainWindow.wnc];
        public string[] Constituents { get { return _cons; } set { _cons = value; } }
    }

    /// <summary>
    /// Stored model with its spectral range, pretreatment settings, scaling vectors, chosen data
    /// points, training samples and classifier objects; the XML element names come from the
    /// attributes rather than the property names.
    /// </summary>
    [Serializable]
    public class DAModel : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Created { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// XmlElement gives the serialized element a descriptive name while code keeps using the
        /// short property name; the same holds for every renamed member below.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_model")]
        public int Ns { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_dataset")]
        public int All { get; set; }
        public int OutlierPasses { get; set; }
        public double HOutlier { get; set; }
        public int Cvg { get; set; }
        public int CvType { get; set; }
        [System.Xml.Serialization.XmlElement("Scatter_correction")]
        public int Scatter { get; set; }
        [System.Xml.Serialization.XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; }
        public string ScatterDesc { get; set; }
        [System.Xml.Serialization.XmlElement("Signal_correction")]
        public int Signal { get; set; }
        [System.Xml.Serialization.XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; }
        public string Derivative { get; set; }
        [System.Xml.Serialization.XmlElement("Derivative_settings")]
        public int[] Der { get { return _der; } set { _der = value; } }
        [System.Xml.Serialization.XmlElement("2.Derivative_settings")]
        public int[] Der2 { get { return _der2; } set { _der2 = value; } }
        [System.Xml.Serialization.XmlElement("Serial_number")]
        public string Sn { get; set; }
        [System.Xml.Serialization.XmlElement("Master_number")]
        public string Mn { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_data_points_in_model")]
        public int Eqa_nw { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        [System.Xml.Serialization.XmlElement("First_data_point")]
        public float Sw { get; set; }
        [System.Xml.Serialization.XmlElement("Last_data_point")]
        public float Ew { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public int Bias { get; set; }
        public int Good { get; set; }
        public int Failed { get; set; }
        public float Accuracy { get; set; }
        public string Substitution { get; set; }
        [System.Xml.Serialization.XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public int Rf { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }

        /// <summary>
        /// These vectors are allocated with MainWindow.wnw entries at construction; the setters
        /// replace the array reference outright, so a loaded model may carry a different length.
        /// </summary>
        private float[] _mscmean = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get { return _mscmean; } set { _mscmean = value; } }
        private float[] _emscmean = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get { return _emscmean; } set { _emscmean = value; } }
        private float[] _mscmean2 = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Mean_for_2.MSC_calculation")]
        public float[] Mscmean2 { get { return _mscmean2; } set { _mscmean2 = value; } }
        private float[] _emscmean2 = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Vector_for_2.EMSC_calculation")]
        public float[] Emscmean2 { get { return _emscmean2; } set { _emscmean2 = value; } }
        /// <summary>
        /// XmlArrayItem names each inner float array of the jagged array, so every row is written
        /// as its own ScattCorr_Factor element.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        [System.Xml.Serialization.XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        [System.Xml.Serialization.XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        [System.Xml.Serialization.XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        private int[] _der = new int[5];
        private int[] _der2 = new int[5];

        private double[] _mean = new double[MainWindow.wnw];
        private double[] _sd = new double[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean { get { return _xmean == null ? _mean : _xmean; } set { _xmean = value; } }
        [System.Xml.Serialization.XmlElement("SD_of_X_after_math_treatment")]
        public double[] XSd { get { return _xsd == null ? _sd : _xsd; } set { _xsd = value; } }
        private double[] _xmean = new double[MainWindow.wnw];
        private double[] _xsd = new double[MainWindow.wnw];
        /// <summary>
        /// One byte per data point, exposed as Oi and written to XML as Data_points_in_model.
        /// </summary>
        private byte[] _oi = new byte[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Data_points_in_model")]
        public byte[] Oi { get { return _oi; } set { _oi = value; } }

        private float transx;

        private float[] _range = new float[6];
        public double[][][] d3array { get; set; }
        
        /// <summary>
        /// Display text for up to three wavelength segments held in six boundary values: segment
        /// ends pair as (0,1), (2,3), (4,5), and segments whose inner bounds coincide are merged.
        /// It has no setter, so XmlSerializer does not write it.
        /// </summary>
        public string Range1
        {
            get
            {
                // Returns "(unknown)" only while _range is still null; reading Range first fills
                // _range from Sw and Ew, after which this getter formats those values instead.
                if (_range == null)
                {
                    return "(unknown)";
                }
                else if (_range.Length == 4)
                {
                    // Pads a four-value range to six values by repeating the last one, so
                    // {a,b,c,d} becomes {a,b,c,d,d,d}. The padded array is stored back into
                    // _range.
                    _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                }
                // Worked case: {1100,1100,1100,2500,2500,2500} has both inner pairs equal, so with
                // Dc of 0 the result is "1100 - 2500 " followed by xUnit.
                if (_range[1] == _range[2] && _range[3] == _range[4])
                {
                    // A nonzero Dc splits the single segment at the detector change, using a point
                    // spacing of (Ew-Sw)/(Nw-1). For example, Sw 400, Ew 2498, Nw 1050 give a
                    // spacing of 2; Dc 701 then yields "400 - 1800, 1802 - 2498".
                    if (Dc == 0)
                        return _range[0] + " - " + _range[5] + " " + xUnit;
                    else
                        return _range[0] + " - " + (Sw + ((Dc - 1) * ((Ew - Sw) / (Nw - 1)))) + ", " + (Sw + (Dc * ((Ew - Sw) / (Nw - 1)))) + " - " + _range[5] + " " + xUnit;
                }
                else if (_range[1] == _range[2])
                    return _range[0] + " - " + _range[3] + ", " + _range[4] + " - " + _range[5] + " " + xUnit;
                else if (_range[3] == _range[4])
                    return _range[0] + " - " + _range[1] + ", " + _range[2] + " - " + _range[5] + " " + xUnit;
                else
                    return _range[0] + " - " + _range[1] + ", " + _range[2] + " - " + _range[3] + ", " + _range[4] + " - " + _range[5] + " " + xUnit;
            }
        }

        /// <summary>
        /// Six-value range used by code and XML. A null store is filled from Sw and Ew, and a
        /// four-value store is padded as in Range1. Both changes are written back into _range.
        /// </summary>
        public float[] Range
        {
            get
            {
                if (_range == null)
                {
                    _range = new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
                }
                else if (_range.Length == 4)
                {
                    _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                }
                // A stored range whose first and last values are within 0.01 of each other counts
                // as empty, and Sw and Ew are returned instead. For example, {0,0,0,0,0,0} gives
                // {Sw,Sw,Sw,Ew,Ew,Ew}. That fresh array is not stored.
                if (Math.Abs(_range[0] - _range[5]) > 0.01)
                    return _range;
                else
                    return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
            }
            // Stores the array as given, with no length check; a length other than 4 or 6 reaches
            // the indexing in the getters unchanged.
            set { _range = value; }
        }

        public string Validated
        {
            get;
            set;
        }

        /// <summary>
        /// XmlIgnore keeps the support vector machine and the PCA list out of the XML form; they
        /// only live in memory or in binary serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Accord.MachineLearning.VectorMachines.MulticlassSupportVectorMachine<Accord.Statistics.Kernels.Gaussian> mcs;

        [System.Xml.Serialization.XmlIgnore]
        public List<PrincipalComponentAnalysis> l_pca;

        /// <summary>
        /// A public field rather than a property; XmlSerializer still writes public fields, so the
        /// sample rows go into the XML.
        /// </summary>
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        public string[] Variables { get; set; }

        /// <summary>
        /// Comma-separated list of Variables for display; string.Join throws ArgumentNullException
        /// while Variables is null.
        /// </summary>
        public string variables
        {
            get
            {
                return string.Join(", ", Variables);
            }
        }

        public string Alligator_version
        {
            get;
            set;
        }

        public string Source
        {
            get;
            set;
        }

        /// <summary>
        /// The getter always returns "DA" and the setter discards any value. Having both accessors
        /// lets XmlSerializer, which writes only read-write properties, include the value.
        /// </summary>
        public string Type { get { return "DA"; } set { } }

        public string SubType
        {
            get;
            set;
        }

        public string key
        {
            get;
            set;
        }

        public string Owner
        {
            get;
            set;
        }

        /// <summary>
        /// Turns the encrypted key string into owner names. It decrypts key, splits the result on
        /// '.', and matches the first two dot-parts against the first two dot-parts of each client
        /// Code in MainWindow.clients.
        /// </summary>
        public string key1 {
            get
            {
                // A fixed 32-byte array is passed as both key arguments of
                // Encryption.SimpleDecrypt.
                byte[] s = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] key = s;
                string[] code1 = null;
                try
                {
                    // Any exception from decryption or splitting is swallowed, leaving code1 null,
                    // and the getter then returns "(unknown)".
                    code1 = (Encryption.SimpleDecrypt(this.key, key, key, 0)).Split('.');
                }
                catch { }
                if (code1 == null)
                {
                    return "(unknown)";
                }
                else
                {
                    // A ';' in the first part means several owners. Parts 0 and 1 are each split
                    // on ';' and paired by index. For example, "A;B.X;Y" gives the pairs "A.X" and
                    // "B.Y".
                    if (code1[0].Contains(";"))
                    {
                        bool f = false;
                        string s1 = "";
                        string[] splt = code1[0].Split(';');
                        string[] splt1 = code1[1].Split(';');
                        for (int i1 = 0; i1 < splt.Length; i1++)
                        {
                            for (int k1 = 0; k1 < MainWindow.clients.Count; k1++)
                            {
                                string[] code2 = MainWindow.clients.ElementAt(k1).Code.Split('.');
                                if (code2.Length > 1)
                                {
                                    // A client matches when its first two Code parts, rejoined
                                    // with '.', equal the current pair. Every matching client is
                                    // listed, so one pair can add several names.
                                    if (code2[0] + "." + code2[1] == splt[i1] + "." + splt1[i1])
                                    {
                                        f = true;
                                        if (MainWindow.clients[k1].Name.Length > 0)
                                            s1 += ", " + MainWindow.clients[k1].Name;
                                        else
                                            s1 += ", (unknown)";
                                    }
                                }
                            }
                        }
                        // Each name was appended with a leading ", ", so Substring(2) drops the
                        // first separator. When nothing matched, control falls through to the
                        // final checks and yields "(unknown)".
                        if (f)
                            return s1.Substring(2);
                    }
                    else
                    {
                        // A single owner returns at the first client whose Code matches. It gives
                        // the client's Name, or "(unknown)" when that Name is empty.
                        for (int k1 = 0; k1 < MainWindow.clients.Count; k1++)
                        {
                            string[] code2 = MainWindow.clients.ElementAt(k1).Code.Split('.');
                            if (code2.Length > 1)
                            {
                                if (code2[0] + "." + code2[1] == code1[0] + "." + code1[1] && MainWindow.clients.ElementAt(k1).Name.Length > 0)
                                    return MainWindow.clients.ElementAt(k1).Name;
                                else
                                if (code2[0] + "." + code2[1] == code1[0] + "." + code1[1])
                                    return "(unknown)";
                            }
                        }
                    }
                    // Both parts empty yields "free model"; any other unmatched code yields
                    // "(unknown)".
                    if (code1[0] == "" && code1[1] == "")
                        return "free model";
                    else
                        return "(unknown)";
                }

            }
        }

        /// <summary>
        /// Same decryption and client matching as key1, applied to Owner instead of key. The only
        /// difference is the text for an empty code, "free project" instead of "free model".
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] s = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] key = s;
                string[] code1 = null;
                try
                {
                    code1 = (Encryption.SimpleDecrypt(Owner, key, key, 0)).Split('.');
                }
                catch { }
                if (code1 == null)
                {
                    return "(unknown)";
                }
                else
                {
                    if (code1[0].Contains(";"))
                    {
                        bool f = false;
                        string s1 = "";
                        string[] splt = code1[0].Split(';');
                        string[] splt1 = code1[1].Split(';');
                        // Each ';'-separated index pairs part 0 with part 1, exactly as in key1,
                        // and every matching client's name is collected.
                        for (int i1 = 0; i1 < splt.Length; i1++)
                        {
                            for (int k1 = 0; k1 < MainWindow.clients.Count; k1++)
                            {
                                string[] code2 = MainWindow.clients.ElementAt(k1).Code.Split('.');
                                if (code2.Length > 1)
                                {
                                    if (code2[0] + "." + code2[1] == splt[i1] + "." + splt1[i1])
                                    {
                                        f = true;
                                        if (MainWindow.clients[k1].Name.Length > 0)
                                            s1 += ", " + MainWindow.clients[k1].Name;
                                        else
                                            s1 += ", (unknown)";
                                    }
                                }
                            }
                        }
                        if (f)
                            return s1.Substring(2);
                    }
                    else
                    {
                        for (int k1 = 0; k1 < MainWindow.clients.Count; k1++)
                        {
                            string[] code2 = MainWindow.clients.ElementAt(k1).Code.Split('.');
                            if (code2.Length > 1)
                            {
                                if (code2[0] + "." + code2[1] == code1[0] + "." + code1[1] && MainWindow.clients.ElementAt(k1).Name.Length > 0)
                                    return MainWindow.clients.ElementAt(k1).Name;
                                else
                                if (code2[0] + "." + code2[1] == code1[0] + "." + code1[1])
                                    return "(unknown)";
                            }
                        }
                    }
                    // An Owner that decrypts to two empty parts is reported as "free project".
                    if (code1[0] == "" && code1[1] == "")
                        return "free project";
                    else
                        return "(unknown)";
                }
            }
        }
    }

    /// <summary>
    /// Result of running a model on a set of validation samples: summary statistics with their
    /// Accord test objects, and per-sample arrays of reference values, predictions and distance
    /// measures.
    /// </summary>
    [Serializable]
    public class Validation : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        public int Position { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_validation_samples")]
        public int Ns { get; set; }
        public double Mean { get; set; }
        public double RMSEP { get; set; }
        public double bias { get; set; }
        /// <summary>
        /// Accord TTest and ChiSquareTest objects sit beside their plain double counterparts
        /// (ISIt_bias, ISIchi_SEP) rather than replacing them.
        /// </summary>
        public Accord.Statistics.Testing.TTest t_bias { get; set; }
        public double ISIt_bias { get; set; }
        public double SEP { get; set; }
        public Accord.Statistics.Testing.ChiSquareTest chi_SEP { get; set; }
        public double ISIchi_SEP { get; set; }
        public double Slope { get; set; }
        public Accord.Statistics.Testing.TTest t_Slope { get; set; }
        public double Slope2 { get; set; }
        public double Intercept { get; set; }
        public double Intercept2 { get; set; }
        public double SE { get; set; }
        public Accord.Statistics.Testing.ChiSquareTest chi_SE{ get; set; }
        public double R2 { get; set; }
        public double RPD { get; set; }
        public double SDref { get; set; }
        public double SDnirs { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }

        /// <summary>
        /// Per-sample arrays sized from MainWindow.wns at construction; an index in one array
        /// refers to the same sample in the others, for example Lab[i], Pre[i] and Names[i].
        /// </summary>
        private float[] _lab = new float[MainWindow.wns];
        private float[][] _labs = new float[MainWindow.wns][];
        private float[] _pre = new float[MainWindow.wns];
        private float[][] _pres = new float[MainWindow.wns][];
        private float[] _lh = new float[MainWindow.wns];
        /// <summary>
        /// H and nH are single values stored beside the per-sample lH and lnH arrays and are
        /// written under renamed XML elements.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Global_H_value")]
        public float H { get; set; }
        private float[] _lnh = new float[MainWindow.wns];
        [System.Xml.Serialization.XmlElement("Neighborhood_H_value")]
        public float nH { get; set; }
        private float[] _lt2 = new float[MainWindow.wns];
        public float T2 { get; set; }
        public double T2limit { get; set; }
        private float[] _ll = new float[MainWindow.wns];
        private float[] _lex = new float[MainWindow.wns];
        private string[] _annotations = new string[MainWindow.wns];
        private string[] _names = new string[MainWindow.wns];
        private string[] _ids = new string[MainWindow.wns];
        private DateTime[] _datetimes = new DateTime[MainWindow.wns];
        public bool Selected { get; set; }
        private string[] _neigh = new string[MainWindow.wns];

        public int Factors { get; set; }
        public int Startfactor { get; set; }

        public float[] lH { get { return _lh; } set { _lh = value; } }
        public float[] lnH { get { return _lnh; } set { _lnh = value; } }
        public string[] Neighbor { get { return _neigh; } set { _neigh = value; } }
        public float[] lT2 { get { return _lt2; } set { _lt2 = value; } }
        public float[] lL { get { return _ll; } set { _ll = value; } }
        public float[] lEx { get { return _lex; } set { _lex = value; } }
        public float[] Pre { get { return _pre; } set { _pre = value; } }
        public float[][] Pres { get { return _pres; } set { _pres = value; } }
        public float[] Lab { get { return _lab; } set { _lab = value; } }
        public float[][] Labs { get { return _labs; } set { _labs = value; } }
        public string[] Names { get { return _names; } set { _names = value; } }
        public string[] Ids { get { return _ids; } set { _ids = value; } }
        public DateTime[] DateTimes { get { return _datetimes; } set { _datetimes = value; } }
        public string[] Annotations { get { return _annotations; } set { _annotations = value; } }
        public int All { get; set; }
        public string Group { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Regression line text with up to three decimals. For example, Intercept 0.12345 and Slope
        /// 1 give "Ref = 0.123 + 1 * NIRS"; a negative intercept shows as "+ -0.5". It has no
        /// setter, so XmlSerializer skips it.
        /// </summary>
        public string Formula
        {
            get
            {
                return "Ref = " + Intercept.ToString("0.###") + " + " + Slope.ToString("0.###") + " * NIRS";
            }
        }
        public int scores
        {
            get;
            set;
        }
        public string Remarks
        {
            get;
            set;
        }

        /// <summary>
        /// The field target keeps the Serie object's backing field out of binary serialization; the
        /// Serie string property below is serialized.
        /// </summary>
        [field: NonSerialized]
        public Serie SampleSet { get; set; }

        public string Serie
        {
            get;
            set;
        }

        /// <summary>
        /// Model points to a small ValModel summary and TModel to a full transfer model, so a
        /// Validation can be serialized without a DAModel.
        /// </summary>
        public ValModel Model { get; set; }

        public TModel TModel { get; set; }

    }

    /// <summary>
    /// One flattened per-sample row of a validation, holding the same measures that Validation
    /// keeps in parallel arrays.
    /// </summary>
    [Serializable]
    public class ValSample : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        public int Position { get; set; }
        public String Name { get; set; }
        public float Lab { get; set; }
        public float NIRS { get; set; }
        public float Diff { get; set; }
        public float t { get; set; }
        public float H { get; set; }
        public float Sd { get; set; }
        public float nH { get; set; }
        public float T2 { get; set; }
        public float L { get; set; }
        public float Ex { get; set; }
        public float Cd { get; set; }
        public string Neighbor { get; set; }
        public string Annotation { get; set; }
    }

    /// <summary>
    /// Identifying fields of the model a validation used (UID, name, type, Mn, creation time),
    /// stored with the validation itself.
    /// </summary>
    [Serializable]
    public class ValModel : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string Type { get; set; }
        public string Mn { get; set; }
        public DateTime Created { get; set; }
        public string Substitution { get; set; }
    }

    /// <summary>
    /// Predictions for a sample set, with per-sample arrays sized from MainWindow.wns whatever Ns
    /// is.
    /// </summary>
    [Serializable]
    public class Prediction : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        private float[] _pre = new float[MainWindow.wns];
        private float[] _lh = new float[MainWindow.wns];
        private float[] _lnh = new float[MainWindow.wns];
        private string[] _names = new string[MainWindow.wns];
        private string[] _neigh = new string[MainWindow.wns];
        private string[] _annotations = new string[MainWindow.wns];
        public string Name { get; set; }

        private bool[] _selected = new bool[MainWindow.wns];
        [System.Xml.Serialization.XmlElement("Number_of_validation_samples")]
        public int Ns { get; set; }
        public int All { get; set; }
        public float[] lH { get { return _lh; } set { _lh = value; } }
        public float[] lnH { get { return _lnh; } set { _lnh = value; } }
        public string[] Neighbor { get { return _neigh; } set { _neigh = value; } }
        public float[] Pre { get { return _pre; } set { _pre = value; } }
        public string[] Names { get { return _names; } set { _names = value; } }
        public string[] Annotations { get { return _annotations; } set { _annotations = value; } }
        public bool[] Selected { get { return _selected; } set { _selected = value; } }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object when reading
        /// XML.
        /// </summary>
        public Prediction()
        {
        }

        /// <summary>
        /// Sets only Ns and Name; the arrays keep their wns length even when ns is larger.
        /// </summary>
        public Prediction(int ns, string name)
        {
            this.Ns = ns;
            this.Name = name;
        }
    }

    /// <summary>
    /// A plain record of four values with change notification. Unlike the other classes, its event
    /// has no NonSerialized field target.
    /// </summary>
    [Serializable]
    public class SpectralMath : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        public int Sequence { get; set; }
        public string Name { get; set; }
        public string Param { get; set; }
        public string Data { get; set; }

    }

    /// <summary>
    /// Instrument transfer model between a source and a target instrument. Per-point Bias, Slope
    /// and Sq vectors and an optional PDS matrix are kept with the scan range they apply to.
    /// </summary>
    [Serializable]
    public class TModel : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName)); }

        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public DateTime Created { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_model")]
        public int Ns { get; set; }
        [System.Xml.Serialization.XmlElement("Source_instrument")]
        public string Sn { get; set; }
        [System.Xml.Serialization.XmlElement("Target_instrument")]
        public string Mn { get; set; }
        [System.Xml.Serialization.XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        [System.Xml.Serialization.XmlElement("First_data_point")]
        public float Sw { get; set; }
        [System.Xml.Serialization.XmlElement("Last_data_point")]
        public float Ew { get; set; }
        [System.Xml.Serialization.XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        public int Factors { get; set; }
        private double[] _bias = new double[MainWindow.wnw];
        public double[] Bias { get { return _bias; } set { _bias = value; } }
        private double[] _slope = new double[MainWindow.wnw];
        public double[] Slope { get { return _slope; } set { _slope = value; } }
        private double[] _sq = new double[MainWindow.wnw];
        public double[] Sq { get { return _sq; } set { _sq = value; } }
        private double[] _r2 = new double[MainWindow.wnw];
        private double[] _rse = new double[MainWindow.wnw];
        /// <summary>
        /// A rectangular matrix of wnw by wnc values. Type reads its total element count, not its
        /// row count.
        /// </summary>
        private double[,] _pds = new double[MainWindow.wnw, MainWindow.wnc];

        /// <summary>
        /// XmlSerializer cannot write multidimensional arrays, so PDS is hidden from XML and PDS2
        /// carries the same data as a jagged array.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public double[,] PDS { get { return _pds; } set { _pds = value;  } }
        /// <summary>
        /// Copies PDS row by row into a new jagged array on every read, so edits to the returned
        /// rows do not reach _pds.
        /// </summary>
        public double[][] PDS2 { get {
                if (_pds == null) return null;
                double[][] jaggedArray = new double[_pds.GetLength(0)][];

                for (int x = 0; x < _pds.GetLength(0); ++x)
                {
                    jaggedArray[x] = new double[_pds.GetLength(1)];
                    for (int y = 0; y < _pds.GetLength(1); ++y)
                    {
                        jaggedArray[x][y] = _pds[x, y];
                    }
                }
                return jaggedArray;
                }
            // A null value is ignored and leaves the current matrix in place; an empty array gives
            // a 0 by 0 matrix.
            set { 
                if (value == null) return;
                // The column count is taken from the first row alone. Shorter or null rows leave
                // zeros, and longer rows are cut off. For example, {{1,2,3},{4}} becomes a 2 by 3
                // matrix whose second row is {4,0,0}.
                int cols = value.Length > 0 && value[0] != null ? value[0].Length : 0;
                _pds = new double[value.Length, cols];
                for (int x = 0; x < value.Length; ++x)
                {
                    int y = 0;
                    while (value[x] != null && y < value[x].Length && y < cols)
                    {
                        _pds[x, y] = value[x][y];
                        y++;
                    }
                } } 
        }
        public double[] R2 { get { return _r2; } set { _r2 = value; } }
        public double[] Rse { get { return _rse; } set { _rse = value; } }
        /// <summary>
        /// Label for the transfer type, checked in order, with a null UID marking the "(ISI)"
        /// variants. The setter discards values so XmlSerializer still writes the label.
        /// </summary>
        public string Type
        {
            get {
                // PDS.Length counts every element, so a 700 by 5 matrix with Nw 700 and Factors 3
                // gives "PDS: 5 ww 3 fac".
                if (PDS != null && Factors > 0 && PDS.Length > Nw)
                    return  "PDS: " + (PDS.Length / Nw).ToString() + " ww " + Factors.ToString() + " fac";
                else if (UID == null && Ns == 1)
                    return "additive (ISI)";
                else if (Ns == 1)
                    return "additive";
                else if (UID == null && Accord.Math.Matrix.Sum(Slope) == Nw && Accord.Math.Matrix.Sum(Sq) == 0)
                    return "additive (ISI)";
                else if (Accord.Math.Matrix.Sum(Slope) == Nw && Accord.Math.Matrix.Sum(Sq) == 0)
                    return "additive";
                else if (UID == null && Accord.Math.Matrix.Sum(Sq) == 0)
                    return "multiplicative (ISI)";
                else if (Accord.Math.Matrix.Sum(Sq) == 0)
                    return "multiplicative";
                else if (UID == null)
                    return "multi sample (ISI)";
                else
                    return "quadratic";
            }
            set { }
        }

        public string Alligator_version
        {
            get;
            set;
        }

        /// <summary>
        /// UID is null when no identifier was assigned; Type uses that null to choose the "(ISI)"
        /// labels.
        /// </summary>
        public string UID
        {
            get;
            set;
        }
    }
}
