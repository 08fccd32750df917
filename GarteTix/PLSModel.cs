/*
 * Holds a PLS regression model as XML-serializable data: its settings, preprocessing vectors,
 * calibration samples and per-factor results, plus derived display properties. PLSModel owns a
 * list of PLSFactor entries, and each factor owns coefficient, score, weight and loading vectors
 * and a list of PLSFactorBs coefficient sets. The summary statistics on PLSModel are not stored;
 * they are read from the last factor whose Selected flag is set. Owner text is decrypted and
 * matched against the application-wide MainWindow.clients list, and the spectral range is
 * normalised to six boundaries. Most per-point arrays are sized from MainWindow.wnw when an object
 * is constructed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Serialization;
using System.Data.SQLite;
using Accord.Math;
using Alligator;

namespace GarteTix
{
    /// <summary>
    /// The model as a whole; MainWindow.project and MainWindow.clients are read by its derived
    /// properties, so those statics must be set before they are evaluated.
    /// </summary>
    [Serializable]
    public class PLSModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stored count, used by Ns only when neither samples nor the first factor's scores can
        /// give the count.
        /// </summary>
        private int _ns = 0;
        /// <summary>
        /// Backing value for Slope_adjustment, where zero reads as 1.
        /// </summary>
        private double slopeadj;
        /// <summary>
        /// Five settings per derivative step; both arrays start as zeros.
        /// </summary>
        private int[] _der = new int[5];
        private int[] _der2 = new int[5];
        /// <summary>
        /// Length comes from MainWindow.wnw at construction time; a setter or deserialization may
        /// replace the array with one of a different length.
        /// </summary>
        private float[] _mscmean = new float[MainWindow.wnw];
        private float[] _emscmean = new float[MainWindow.wnw];
        private float[] _mscmean2 = new float[MainWindow.wnw];
        private float[] _emscmean2 = new float[MainWindow.wnw];
        private double[] _xmean = new double[MainWindow.wnw];
        private byte[] _oi = new byte[MainWindow.wnw];
        private double[] _rpls_w = new double[MainWindow.wnw];
        /// <summary>
        /// Calibration samples; when non-empty their count takes precedence in Ns.
        /// </summary>
        [XmlElement("Samples")]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        /// <summary>
        /// One entry per factor count; the statistics properties below scan this list for the
        /// selected entry.
        /// </summary>
        [XmlElement("Factors_in_PLS_model")]
        public ObservableCollection<PLSFactor> factors = new ObservableCollection<PLSFactor>();
        /// <summary>
        /// Six boundaries read as three segments [0]-[1], [2]-[3], [4]-[5]; older four-element
        /// arrays are widened by Range and Range1.
        /// </summary>
        private float[] _range = new float[6];


        public PLSModel() { }

        /// <summary>
        /// Constant model type label, not settable.
        /// </summary>
        public string Type
        {
            get
            {
                return "PLS";
            }
        }
        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Description with a note added when the y variable is log transformed.
        /// </summary>
        public string Description1
        {
            get
            {
                if (LogValue) return Description + " (log transformed y variable)";
                else return Description;
            }
        }
        public string Group { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Count order: samples, then the length of the first factor's scores, then the stored
        /// value. The zero-sum test skips a freshly built factor, whose scores are a zero array of
        /// length wnw; e.g. no samples and 120 non-zero scores gives 120.
        /// </summary>
        [XmlElement("Number_of_calibration_samples")]
        public int Ns
        {
            get
            {
                if (samples != null && samples.Count > 0) return samples.Count;
                else if (factors.Count > 0 && factors.ElementAt(0).Scores != null && !(factors.ElementAt(0).Scores.Sum() == 0d)) return factors.ElementAt(0).Scores.Length;
                else return _ns;
            }
            set
            {
                _ns = value;
            }
        }
        [XmlElement("Number_of_samples_in_calibration_dataset")]
        public int All { get; set; }
        public int OutlierPasses { get; set; }
        public double HOutlier { get; set; }
        public double TOutlier { get; set; }
        public double CDOutlier { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public string Unit { get; set; }
        public bool LogValue { get; set; }
        [XmlElement("No_of_factors_to_use")]
        public int Factor { get; set; }
        [XmlElement("Mean_nH")]
        public double Mean_nH { get; set; }
        [XmlElement("No_of_CV_groups")]
        public int Cvg { get; set; }
        public int CvType { get; set; }
        public string SubType { get; set; }
        public string Alligator_version { get; set; }
        /// <summary>
        /// Zero, the default for an unset field, reads as 1.
        /// </summary>
        public float TransformX
        {
            get
            {
                if (transx == 0d) return 1f;
                else return transx;
            }
            set
            {
                transx = value;
            }
        }
        private float transx;
        [XmlElement("Scatter_correction")]
        public int Scatter { get; set; }
        [XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; }
        public string ScatterDesc { get; set; }
        [XmlElement("Signal_correction")]
        public int Signal { get; set; }
        [XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; }
        public string Derivative { get; set; }
        [XmlElement("Master_number")]
        public string Mn { get; set; }
        public string Source { get; set; }

        [XmlElement("No_of_data_points_in_model")]
        public int Eqa_nw { get; set; }
        [XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        [XmlElement("First_data_point")]
        public float Sw { get; set; }
        [XmlElement("Last_data_point")]
        public float Ew { get; set; }
        [XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public int Rf { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        public string CalSet { get; set; }
        public string RepeatSet { get; set; }
        /// <summary>
        /// Empty when RepeatSet is null or empty; e.g. "R1" with RFactor 2.5 gives "R1 (F: 2.5)".
        /// </summary>
        public string RepeatSet1
        {
            get
            {
                string repeatset = "";
                if (RepeatSet != null && RepeatSet.Length > 0) repeatset = RepeatSet + " (F: " + RFactor.ToString() + ")";
                return repeatset;
            }
        }
        public float RFactor { get; set; }
        public string key { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Decrypts key and turns the result into client names. Any exception from the decryption
        /// is swallowed, leaving tst null and the result "(unknown)". The text is split on '.', and
        /// its first two parts are compared with the first two '.' parts of each client's Code.
        /// </summary>
        public string key1
        {
            get
            {
                byte[] salt = Enumerable.Repeat((byte)49, 32).ToArray();
                string[] tst = null;
                try
                {
                    tst = Encryption.SimpleDecrypt(key, salt, salt, 0).Split('.');
                }
                catch { }
                if (tst == null) return "(unknown)";
                else
                {
                    // Several owners: the first and second parts each hold ';'-separated lists
                    // paired by index, e.g. "a;b.x;y" is tried as "a.x" and then "b.y".
                    if (tst[0].Contains(";"))
                    {
                        bool tstbol = false;
                        string ownerout = "";
                        string[] tstarray = tst[0].Split(';');
                        string[] tstarray1 = tst[1].Split(';');
                        for (int i = 0; i < tstarray.Length; i++)
                        {
                            for (int j = 0; j < MainWindow.clients.Count; j++)
                            {
                                string[] cd = MainWindow.clients.ElementAt(j).Code.Split('.');
                                if (cd.Length > 1)
                                {
                                    if (cd[0] + "." + cd[1] == tstarray[i] + "." + tstarray1[i])
                                    {
                                        tstbol = true;
                                        // Every match is appended, so a client matching more than
                                        // one pair is listed more than once.
                                        if (MainWindow.clients[j].Name.Length > 0) ownerout = ownerout + ", " + MainWindow.clients[j].Name;
                                        else ownerout = ownerout + ", (unknown)";
                                    }
                                }
                            }
                        }
                        // Substring(2) drops the leading ", "; with no match control falls through
                        // to the free/unknown check below.
                        if (tstbol) return ownerout.Substring(2);
                    }
                    else
                    {
                        // Single owner: the first client whose code matches decides the result.
                        for (int i = 0; i < MainWindow.clients.Count; i++)
                        {
                            string[] cd = MainWindow.clients.ElementAt(i).Code.Split('.');
                            if (cd.Length > 1)
                            {


                                // A named match returns the name; an unnamed match returns
                                // "(unknown)" on the next line.
                                if (cd[0] + "." + cd[1] == tst[0] + "." + tst[1] && MainWindow.clients.ElementAt(i).Name.Length > 0) return MainWindow.clients.ElementAt(i).Name;

                                if (cd[0] + "." + cd[1] == tst[0] + "." + tst[1]) return "(unknown)";
                            }
                        }
                    }
                    // Reached when no client matched; both parts empty mark a model without an
                    // owner.
                    if (tst[0] == "" && tst[1] == "") return "free model";
                    else return "(unknown)";
                }
            }
        }

        /// <summary>
        /// Same decryption and client matching as key1, applied to Owner; an empty pair reads as
        /// "free project" instead of "free model".
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] salt = Enumerable.Repeat((byte)49, 32).ToArray();
                string[] tst = null;
                try
                {
                    tst = Encryption.SimpleDecrypt(Owner, salt, salt, 0).Split('.');
                }
                catch { }
                if (tst == null) return "(unknown)";
                else
                {
                    // Multi-owner form with ';'-separated lists paired by index, as in key1.
                    if (tst[0].Contains(";"))
                    {
                        bool tstbol = false;
                        string ownerout = "";
                        string[] tstarray = tst[0].Split(';');
                        string[] tstarray1 = tst[1].Split(';');
                        for (int i = 0; i < tstarray.Length; i++)
                        {
                            for (int j = 0; j < MainWindow.clients.Count; j++)
                            {
                                string[] cd = MainWindow.clients.ElementAt(j).Code.Split('.');
                                if (cd.Length > 1)
                                {
                                    if (cd[0] + "." + cd[1] == tstarray[i] + "." + tstarray1[i])
                                    {
                                        tstbol = true;
                                        if (MainWindow.clients[j].Name.Length > 0) ownerout = ownerout + ", " + MainWindow.clients[j].Name;
                                        else ownerout = ownerout + ", (unknown)";
                                    }
                                }
                            }
                        }
                        // Drops the leading ", " of the joined names.
                        if (tstbol) return ownerout.Substring(2);
                    }
                    else
                    {
                        // Single-owner form; the first matching client decides.
                        for (int i = 0; i < MainWindow.clients.Count; i++)
                        {
                            string[] cd = MainWindow.clients.ElementAt(i).Code.Split('.');
                            if (cd.Length > 1)
                            {
                                if (cd[0] + "." + cd[1] == tst[0] + "." + tst[1] && MainWindow.clients.ElementAt(i).Name.Length > 0) return MainWindow.clients.ElementAt(i).Name;

                                if (cd[0] + "." + cd[1] == tst[0] + "." + tst[1]) return "(unknown)";
                            }
                        }
                    }
                    // No client matched; empty parts mean no owner is set.
                    if (tst[0] == "" && tst[1] == "") return "free project";
                    else return "(unknown)";
                }
            }
        }

        /// <summary>
        /// Builds the range label in xUnit. Unlike Range, it widens a four-element array in place
        /// by repeating the last value, and it does not replace a degenerate span with Sw and Ew.
        /// </summary>
        public string Range1
        {
            get
            {
                if (_range == null) return "(unknown)";
                else
                {
                    if (_range.Length == 4)
                    {
                        float[] r = { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                        _range = r;
                    }
                    // No gaps, so one segment, unless a detector change splits it. The two points
                    // around the change assume even spacing Sw + i*(Ew-Sw)/(Nw-1); e.g. Sw 400, Ew
                    // 2500, Nw 1051 gives step 2, and Dc 300 yields 998 and 1000.
                    if (_range[1] == _range[2] && _range[3] == _range[4])
                    {
                        if (Dc == 0)
                        {
                            return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                        }
                        else
                        {
                            return _range[0].ToString() + " - " + (Sw + ((Dc - 1) * ((Ew - Sw) / (Nw - 1)))).ToString() + ", " + (Sw + (Dc * ((Ew - Sw) / (Nw - 1)))).ToString() + " - " + _range[5].ToString() + " " + xUnit;
                        }
                    }
                    else if (_range[1] == _range[2])
                    {
                        return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit; ;
                    }
                    else if (_range[3] == _range[4])
                    {
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit; ;
                    }
                    else
                    {
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    }
                }
            }
        }
        /// <summary>
        /// Getter: a null array becomes the full span Sw..Ew and a four-element array is widened by
        /// repeating its last value, both stored back. A span of 0.01 or less, such as the initial
        /// all-zero array, returns a new full-span array without storing it. Otherwise the stored
        /// array itself is returned, so edits by a caller change the model.
        /// </summary>
        public float[] Range
        {
            get
            {
                if (_range == null)
                {
                    float[] rr = { Sw, Sw, Sw, Ew, Ew, Ew };
                    _range = rr;
                }
                else if (_range.Length == 4)
                {
                    float[] r = { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                    _range = r;
                }
                if (Math.Abs(_range[0] - _range[5]) > 0.01) return _range;
                else
                {
                    return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
                }
            }
            // Stored as given, with no length check; the getter deals with null and four-element
            // arrays.
            set
            {
                _range = value;

            }
        }

        [XmlElement("Derivative_settings")]
        public int[] Der { get { return _der; } set { _der = value; } }
        [XmlElement("2.Derivative_settings")]
        public int[] Der2 { get { return _der2; } set { _der2 = value; } }
        [XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get { return _mscmean; } set { _mscmean = value; } }
        [XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get { return _emscmean; } set { _emscmean = value; } }
        [XmlElement("Mean_for_2.MSC_calculation")]
        public float[] Mscmean2 { get { return _mscmean2; } set { _mscmean2 = value; } }
        [XmlElement("Vector_for_2.EMSC_calculation")]
        public float[] Emscmean2 { get { return _emscmean2; } set { _emscmean2 = value; } }
        /// <summary>
        /// Jagged arrays start null; nothing in this class allocates them.
        /// </summary>
        [XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        [XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        /// <summary>
        /// Mean of X after the math treatment, one value per data point.
        /// </summary>
        [XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean { get { return _xmean; } set { _xmean = value; } }
        [XmlElement("rPLS_Weights")]
        public double[] rPLS_w { get { return _rpls_w; } set { _rpls_w = value; } }
        /// <summary>
        /// One byte per data point, marking the points used in the model.
        /// </summary>
        [XmlElement("Data_points_in_model")]
        public byte[] Oi { get { return _oi; } set { _oi = value; } }
        public string Validated { get; set; }
        /// <summary>
        /// True when any local, SVM or ANN model in MainWindow.project uses this model's UID as its
        /// Database. Every list is scanned in full even after a match.
        /// </summary>
        public bool IsSource
        {
            get
            {
                bool src = false;
                for (int i = 0; i < MainWindow.project.localmodels.Count; i++)
                {
                    if (MainWindow.project.localmodels[i].Database == UID) src = true;
                }
                for (int i = 0; i < MainWindow.project.svmmodels.Count; i++)
                {
                    if (MainWindow.project.svmmodels[i].Database == UID) src = true;
                }
                for (int i = 0; i < MainWindow.project.annmodels.Count; i++)
                {
                    if (MainWindow.project.annmodels[i].Database == UID) src = true;
                }
                return src;
            }
        }
        public string[] Variables { get; set; }
        /// <summary>
        /// Joins Variables with ", "; string.Join throws when Variables is null, so it must be set
        /// before this is read.
        /// </summary>
        public string variables
        {
            get { return string.Join(", ", Variables); }
        }
        /// <summary>
        /// Derived from the selected factor, so it is excluded from XML and the setter discards any
        /// value. With no selected factor it returns the float sentinel -99.9f, which as a double
        /// reads about -99.9000015. If several factors are selected, the last one wins.
        /// </summary>
        [XmlIgnore]
        public double Sec
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).Sec;
                }
                return selectedValue;
            }
            set { }
        }
        /// <summary>
        /// Same selected-factor lookup as Sec, for R2c.
        /// </summary>
        [XmlIgnore]
        public double R2c
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).R2c;
                }
                return selectedValue;
            }
            set { }
        }

        /// <summary>
        /// Same selected-factor lookup, for Rmsecv.
        /// </summary>
        [XmlIgnore]
        public double Rmsecv
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).Rmsecv;
                }
                return selectedValue;
            }
            set { }
        }
        /// <summary>
        /// Same selected-factor lookup, for R2.
        /// </summary>
        [XmlIgnore]
        public double R2
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).R2;
                }
                return selectedValue;
            }
            set { }
        }
        /// <summary>
        /// Same selected-factor lookup, for Rmsep.
        /// </summary>
        [XmlIgnore]
        public double Rmsep
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).Rmsep;
                }
                return selectedValue;
            }
            set { }
        }
        /// <summary>
        /// Same selected-factor lookup, for Sep.
        /// </summary>
        [XmlIgnore]
        public double Sep
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).Sep;
                }
                return selectedValue;
            }
            set { }
        }


        /// <summary>
        /// Same selected-factor lookup, for R2v.
        /// </summary>
        [XmlIgnore]
        public double R2v
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).R2v;
                }
                return selectedValue;
            }
            set { }
        }
       

        /// <summary>
        /// Same selected-factor lookup, for Rep.
        /// </summary>
        [XmlIgnore]
        public double Rep
        {
            get
            {
                float selectedValue = -99.9f;
                for (int i = 0; i < factors.Count; i++)
                {
                    if (factors.ElementAt(i).Selected == true) selectedValue = factors.ElementAt(i).Rep;
                }
                return selectedValue;
            }
            set { }
        }

        public double Bias_adjustment { get; set; }
        /// <summary>
        /// An unset or zero slope reads as 1, so a stored zero can never be returned.
        /// </summary>
        public double Slope_adjustment
        {
            get
            {
                if (slopeadj == 0d) return 1d;
                else return slopeadj;
            }
            set
            {
                slopeadj = value;
            }
        }


        /// <summary>
        /// Keeps the subscriber list out of runtime serialization of this [Serializable] type.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged when there are subscribers; no property in this class calls it,
        /// so callers raise it by name.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
    /// <summary>
    /// Results for one factor count of the model, with the per-point vectors and the fit statistics
    /// that PLSModel exposes for the selected entry.
    /// </summary>
    [Serializable]
    public class PLSFactor : INotifyPropertyChanged
    {
        [XmlElement("No_of_factor")]
        public int Fac { get; set; }
        /// <summary>
        /// Per-data-point vectors are sized by MainWindow.wnw at construction, and CorrelLab by
        /// MainWindow.wnc.
        /// </summary>
        private float[] _b = new float[MainWindow.wnw];
        private double[] _scores = new double[MainWindow.wnw];
        private double[] _weights = new double[MainWindow.wnw];
        private double[] _loadings = new double[MainWindow.wnw];
        private double[] _correlnw = new double[MainWindow.wnw];
        private double[] _correllab = new double[MainWindow.wnc];
        /// <summary>
        /// Standard deviation of the scores in this factor.
        /// </summary>
        [XmlElement("SD_of_scores_in_factor")]
        public double PLSSS { get; set; }
        public double Mean_nH { get; set; }
        public float Sec { get; set; }
        public float R2c { get; set; }
        public float Rmsecv { get; set; }
        public float R2 { get; set; }
        public float Rmsep { get; set; }
        public float Sep { get; set; }
        public float R2v { get; set; }
        public float B0 { get; set; }
        public float Rpd { get; set; }
        public float Rer { get; set; }
        public float Rep { get; set; }

        public float RMSEPX { get; set; }
        /// <summary>
        /// Further coefficient vectors for this factor, each held in a PLSFactorBs.
        /// </summary>
        public ObservableCollection<PLSFactorBs> bs = new ObservableCollection<PLSFactorBs>();
        /// <summary>
        /// Kept out of runtime serialization of this type.
        /// </summary>
        [NonSerialized()]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();

        public float[] B { get { return _b; } set { _b = value; } }

        public double[] Scores { get { return _scores; } set { _scores = value; } }
        public double[] Weights { get { return _weights; } set { _weights = value; } }

        public double[] Loadings { get { return _loadings; } set { _loadings = value; } }
        public double[] CorrelNw { get { return _correlnw; } set { _correlnw = value; } }
        public double[] CorrelLab { get { return _correllab; } set { _correllab = value; } }

        private bool selected = false;
        /// <summary>
        /// Raises a change notification only when the value actually changes; the PLSModel
        /// statistics read the last factor with this flag set.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (value != selected)
                {
                    selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }

        public float Sdb { get; set; }

        public PLSFactor() { }

        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
    /// <summary>
    /// Holds one extra coefficient vector for a factor, sized by MainWindow.wnw at construction.
    /// </summary>
    [Serializable]
    public class PLSFactorBs : INotifyPropertyChanged
    {
        private float[] _b = new float[MainWindow.wnw];

        public float[] B { get { return _b; } set { _b = value; } }

        public PLSFactorBs() { }

        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name when there are subscribers.
        /// </summary>
        public void NotifyPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
