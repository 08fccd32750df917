using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace GarteTix
{
    /// <summary>
    /// A class with all info about one MLR calibration model
    /// </summary>
    [Serializable]
    public class MLRModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// NonSerialized keeps event subscribers out of binary serialization of this [Serializable]
        /// model, so listeners are not saved with it.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when someone has subscribed. None of the properties in this
        /// class call it, so callers must raise it themselves after a change.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }


        public string UID { get; set; }
        /// <summary>
        /// Gets the model set position
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Gets the name of the calibration
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Gets the description of the calibration
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Display text: the description, with a suffix when the model was calibrated on
        /// log-transformed y values.
        /// </summary>
        public string Description1 { get { if (LogValue) return Description + " (log transformed y variable)"; else return Description; } }

        /// <summary>
        /// Gets the group (e.g. crop type) of the calibration
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// Gets the date of calibration
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// gets the number of samples that were used in model calibration. In cross calibration model set every model must have same number.
        /// </summary>
        [XmlElement("Number_of_calibration_samples")]
        public int Ns { get; set; }
        /// <summary>
        /// gets the number of samples in calibration dataset. Can be more than number of samples used in calibration.
        /// </summary>
        [XmlElement("Number_of_samples_in_calibration_dataset")]
        public int All { get; set; }
        public int OutlierPasses { get; set; }
        public double TOutlier { get; set; }
        /// <summary>
        /// Gets the mean reference value
        /// </summary>
        public float Mean { get; set; }
        /// <summary>
        /// Gets the sd of reference values
        /// </summary>
        public float Sd { get; set; }
        /// <summary>
        /// Gets the minimum reference value
        /// </summary>
        public float Min { get; set; }
        /// <summary>
        /// Gets the maximum reference value
        /// </summary>
        public float Max { get; set; }
        /// <summary>
        /// Gets the unit of the calibration values.
        /// </summary>
        public string Unit { get; set; }
        /// <summary>
        /// gets if the calibration is performed to log transformed reference values
        /// </summary>
        public bool LogValue { get; set; }
        /// <summary>
        /// gets the number of terms in MLR calibration
        /// </summary>
        [XmlElement("No_of_factors_to_use")]
        public int Factor { get; set; }
        /// <summary>
        /// gets the number of cross validation groups
        /// </summary>
        [XmlElement("No_of_CV_groups")]
        public int Cvg { get; set; }
        private float transx;
        /// <summary>
        /// gets the multip factor used in wl transform
        /// </summary>
        public float TransformX { get { if (transx == 0) return 1; else return transx; } set { transx = value; } }

        /// <summary>
        /// gets the scatter correction method
        /// </summary>
        [XmlElement("Scatter_correction")]
        public int Scatter { get; set; }
        [XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; }
        /// <summary>
        /// gets the description of the manual scatter correction
        /// </summary>
        public string ScatterDesc { get; set; }
        /// <summary>
        /// gets the signal correction method
        /// </summary>
        [XmlElement("Signal_correction")]
        public int Signal { get; set; }
        [XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; }
        /// <summary>
        /// gets the derivative treatment
        /// </summary>
        public string Derivative { get; set; }
        /// <summary>
        /// gets the master number assigned for the model.
        /// </summary>
        [XmlElement("Master_number")]
        public string Mn { get; set; }
        /// <summary>
        /// gets the source of the calibration.
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// gets the number of data points in the model
        /// </summary>
        [XmlElement("No_of_data_points_in_model")]
        public int Eqa_nw { get; set; }
        /// <summary>
        /// gets the number of data points in raw data
        /// </summary>
        [XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }
        /// <summary>
        /// gets the spectra interval
        /// </summary>
        public int Rf { get; set; }
        /// <summary>
        /// Default length is 5. The setter replaces the array, so after deserialization the length
        /// is whatever the XML held.
        /// </summary>
        private int[] _der = new int[5];
        /// <summary>
        /// gets the derivative treatment of spectra
        /// </summary>
        [XmlElement("Derivative_settings")]
        public int[] Der { get { return _der; } set { _der = value; } }
        private int[] _der2 = new int[5];
        [XmlElement("2.Derivative_settings")]
        public int[] Der2 { get { return _der2; } set { _der2 = value; } }
        /// <summary>
        /// gets the first data point in the spectra
        /// </summary>
        [XmlElement("First_data_point")]
        public float Sw { get; set; }
        /// <summary>
        /// gets the last data point in the spectra
        /// </summary>
        [XmlElement("Last_data_point")]
        public float Ew { get; set; }
        /// <summary>
        /// gets the data point in which detector was changed in NIRSystems spectra
        /// </summary>
        [XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        /// <summary>
        /// The mean and vector arrays default to MainWindow.wnw entries. This is read when the
        /// object is constructed, so it must already have its final value then. Assigning through
        /// the setter replaces the array at any length.
        /// </summary>
        private float[] _mscmean = new float[MainWindow.wnw];
        /// <summary>
        /// gets the spectra that was used in MSC correction
        /// </summary>
        [XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get { return _mscmean; } set { _mscmean = value; } }
        private float[] _emscmean = new float[MainWindow.wnw];
        /// <summary>
        /// gets the spectra that was used in EMSC correction
        /// </summary>
        [XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get { return _emscmean; } set { _emscmean = value; } }
        private float[] _mscmean2 = new float[MainWindow.wnw];
        [XmlElement("Mean_for_2.MSC_calculation")]
        public float[] Mscmean2 { get { return _mscmean2; } set { _mscmean2 = value; } }
        private float[] _emscmean2 = new float[MainWindow.wnw];
        [XmlElement("Vector_for_2.EMSC_calculation")]
        public float[] Emscmean2 { get { return _emscmean2; } set { _emscmean2 = value; } }
        /// <summary>
        /// gets the ALS scatter correction factors for every sample
        /// </summary>
        [XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        /// <summary>
        /// gets the ALS signal correction factors for every sample
        /// </summary>
        [XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        /// <summary>
        /// gets the ALS scatter correction factors for every sample
        /// </summary>
        [XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        /// <summary>
        /// gets the ALS signal correction factors for every sample
        /// </summary>
        [XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        /// <summary>
        /// gets the samples that were used in calibration
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<PCASample> samples = new System.Collections.ObjectModel.ObservableCollection<PCASample>();
        public string RepeatSet { get; set; }
        /// <summary>
        /// Empty string when no repeat set is given. Otherwise, e.g. RepeatSet "R1" with RFactor
        /// 0.5 gives "R1 (F: 0.5)".
        /// </summary>
        public string RepeatSet1 { get { string temp = ""; if (RepeatSet != null && RepeatSet.Length > 0) temp = RepeatSet + " (F: " + RFactor.ToString() + ")"; return temp; } }
        public float RFactor { get; set; }
        private double[] _xmean = new double[MainWindow.wnw];
        [XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean { get { return _xmean; } set { _xmean = value; } }
        /// <summary>
        /// Defaults to MainWindow.wnw entries, like the mean arrays above.
        /// </summary>
        private byte[] _oi = new byte[MainWindow.wnw];
        [XmlElement("Data_points_in_model")]
        public byte[] Oi { get { return _oi; } set { _oi = value; } }
        /// <summary>
        /// gets the terms in MLR model
        /// </summary>
        [XmlElement("Terms_in_MLR_model")]
        public System.Collections.ObjectModel.ObservableCollection<MLRTerm> terms = new System.Collections.ObjectModel.ObservableCollection<MLRTerm>();
        /// <summary>
        /// gets the terms in NR model
        /// </summary>
        [XmlElement("Terms_in_NR_model")]
        public System.Collections.ObjectModel.ObservableCollection<NRTerm> nrterms = new System.Collections.ObjectModel.ObservableCollection<NRTerm>();
        public string Validated { get; set; }
        /// <summary>
        /// gets the intercept of regression
        /// </summary>
        public float B0 { get; set; }

        /// <summary>
        /// Holds encrypted text. It is only interpreted through key1.
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// Six bounds shared by Range and Range1. Older data may hold only four; both readers widen
        /// that to six by repeating the fourth value.
        /// </summary>
        private float[] _range = new float[6];
        public string Owner { get; set; }
        /// <summary>
        /// Decrypts key, splits it on '.', and maps the first two parts to client names from
        /// MainWindow.clients. Any failure while decrypting or splitting is swallowed and yields
        /// "(unknown)".
        /// </summary>
        public string key1
        {
            get
            {
                byte[] pwd_bytes = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] temp = pwd_bytes;
                string dd = "";
                string[] ss = null;
                try
                {
                    dd = Encryption.SimpleDecrypt(key, temp, temp, 0);
                    ss = dd.Split(new char[] { '.' });
                }
                catch
                { }
                if (ss == null)
                    return "(unknown)";
                else
                {
                    // A ';' in the first part means several codes. The i-th entry of the first
                    // part pairs with the i-th entry of the second part.
                    if (ss[0].Contains(";"))
                    {
                        bool found = false;
                        string client = "";
                        string[] f00s = ss[0].Split(new char[] { ';' });
                        string[] f00s1 = ss[1].Split(new char[] { ';' });
                        for (int jk = 0; jk < f00s.Length; jk++)
                        {
                            for (int je = 0; je < MainWindow.clients.Count; je++)
                            {
                                string[] dgs = MainWindow.clients.ElementAt(je).Code.Split(new char[] { '.' });
                                if (dgs.Length > 1)
                                {
                                    // A client matches when the first two '.'-separated parts of
                                    // its Code equal the pair. Every matching client is collected,
                                    // not only the first.
                                    if (dgs[0] + "." + dgs[1] == f00s[jk] + "." + f00s1[jk])
                                    {
                                        found = true;
                                        // Clients with an empty Name are listed as "(unknown)" so
                                        // the position of the match is still visible.
                                        if (MainWindow.clients[je].Name.Length > 0) client = client + ", " + MainWindow.clients[je].Name; else client += ", (unknown)";
                                    }
                                }
                            }
                        }
                        // Drops the leading ", ". For example, ", A, B" becomes "A, B". If nothing
                        // matched, this falls through to the final check below.
                        if (found) return client.Substring(2);
                    }
                    else
                    {
                        for (int jk = 0; jk < MainWindow.clients.Count; jk++)
                        {
                            string[] dgs = MainWindow.clients.ElementAt(jk).Code.Split(new char[] { '.' });
                            if (dgs.Length > 1)
                            {
                                // Single code: the first matching client wins. Its name is
                                // returned, or "(unknown)" when the name is empty.
                                if (dgs[0] + "." + dgs[1] == ss[0] + "." + ss[1] && MainWindow.clients.ElementAt(jk).Name.Length > 0) return MainWindow.clients.ElementAt(jk).Name;
                                if (dgs[0] + "." + dgs[1] == ss[0] + "." + ss[1]) return "(unknown)";
                            }
                        }
                    }
                    // No client matched. Two empty parts mark a model with no owner code.
                    if (ss[0] == "" && ss[1] == "") return "free model"; else return "(unknown)";
                }
            }
        }
        /// <summary>
        /// Same decoding and client lookup as key1, applied to Owner. The only difference is that
        /// the unowned case reads "free project".
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] pwd_bytes = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] temp = pwd_bytes;
                string dd = "";
                string[] ss = null;
                try
                {
                    dd = Encryption.SimpleDecrypt(Owner, temp, temp, 0);
                    ss = dd.Split(new char[] { '.' });
                }
                catch
                {
                }
                if (ss == null)
                    return "(unknown)";
                else
                {
                    if (ss[0].Contains(";"))
                    {
                        bool found = false;
                        string client = "";
                        string[] f00s = ss[0].Split(new char[] { ';' });
                        string[] f00s1 = ss[1].Split(new char[] { ';' });
                        for (int jk = 0; jk < f00s.Length; jk++)
                        {
                            for (int je = 0; je < MainWindow.clients.Count; je++)
                            {
                                string[] dgs = MainWindow.clients.ElementAt(je).Code.Split(new char[] { '.' });
                                if (dgs.Length > 1)
                                {
                                    if (dgs[0] + "." + dgs[1] == f00s[jk] + "." + f00s1[jk])
                                    {
                                        found = true;
                                        if (MainWindow.clients[je].Name.Length > 0) client = client + ", " + MainWindow.clients[je].Name; else client += ", (unknown)";
                                    }
                                }
                            }
                        }
                        if (found) return client.Substring(2);
                    }
                    else
                    {
                        for (int jk = 0; jk < MainWindow.clients.Count; jk++)
                        {
                            string[] dgs = MainWindow.clients.ElementAt(jk).Code.Split(new char[] { '.' });
                            if (dgs.Length > 1)
                            {
                                if (dgs[0] + "." + dgs[1] == ss[0] + "." + ss[1] && MainWindow.clients.ElementAt(jk).Name.Length > 0) return MainWindow.clients.ElementAt(jk).Name;
                                if (dgs[0] + "." + dgs[1] == ss[0] + "." + ss[1]) return "(unknown)";
                            }
                        }
                    }
                    if (ss[0] == "" && ss[1] == "") return "free project"; else return "(unknown)";
                }
            }
        }

        public string Range1
        {
            get
            {
                if (_range == null)
                    return "(unknown)";
                else
                {
                    // Widens a legacy four-value range in place: the fourth value is repeated into
                    // slots 4 and 5.
                    if (_range.Length == 4)
                        _range = new float[6] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                    // Equal neighbouring bounds mean that gap is empty, so the pair is not
                    // printed. With both gaps empty, the text is one span, split only at the
                    // detector change.
                    if (_range[1] == _range[2] && _range[3] == _range[4])
                    {
                        // The detector change is turned into x units with a step of (Ew - Sw) /
                        // (Nw - 1). For example, Sw 1100, Ew 2498, Nw 700 gives step 2. With Dc 5
                        // the text shows "... - 1108, 1110 - ...". Nw must be above 1.
                        if (Dc == 0) return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit; else return _range[0].ToString() + " - " + (Sw + (Dc - 1) * ((Ew - Sw) / (Nw - 1))).ToString() + ", " + (Sw + (Dc) * ((Ew - Sw) / (Nw - 1))).ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    }
                    else if (_range[1] == _range[2])
                        return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    else if (_range[3] == _range[4])
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    else
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                }
            }
        }
        /// <summary>
        /// Always returns six values. A missing range becomes the full Sw..Ew span, and a
        /// four-value range is widened as in Range1.
        /// </summary>
        public float[] Range
        {
            get
            {
                if (_range == null)
                {
                    _range = new float[6] { Sw, Sw, Sw, Ew, Ew, Ew };
                }
                else if (_range.Length == 4)
                    _range = new float[6] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                // A range whose first and last bounds lie within 0.01 of each other is treated as
                // unset. The full span is returned instead, without overwriting _range.
                if (Math.Abs(_range[0] - _range[5]) > 0.01)
                    return _range;
                else
                    return new float[6] { Sw, Sw, Sw, Ew, Ew, Ew };
            }
            set { _range = value; }
        }
        public double Sec { get; set; }
        private double slopeadj;
        public double R2c { get; set; }
        public double Rmsep { get; set; }
        public double Sep { get; set; }
        public double R2v { get; set; }
        public double Rep { get; set; }
        public double Bias_adjustment {get; set; }
        /// <summary>
        /// A stored 0 is read as 1, so an unset slope adjustment leaves predictions unscaled.
        /// </summary>
        public double Slope_adjustment {
            get { if (slopeadj == 0) return 1; else return slopeadj; }
            set { slopeadj = value; } 
        }
        public string Type
        {
            get
            {
                return "MLR";
            }
        }
        public string SubType { get; set; }
        public string[] Variables { get; set; }
        /// <summary>
        /// Variables must be set before this is read, because string.Join throws on a null array.
        /// </summary>
        public string variables { get { return string.Join(", ", Variables); } }

        public string Alligator_version { get; set; }
    }

    /// <summary>
    /// /// Class to save one multiple linear regression term to prediction model
    /// </summary>
    [Serializable]
    public class MLRTerm : System.ComponentModel.INotifyPropertyChanged
    {


        // This is the public event that client apps need to subscribe to
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }


        public float B { get; set; }
        public float Wl { get; set; }
        public float F { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public int Dp { get; set; }
        [XmlElement("No_of_factor")]
        public int Fac { get; set; }

        public MLRTerm() { }
        /// <summary>
        /// Sets only the factor number and coefficient. The other fields keep their defaults until
        /// assigned.
        /// </summary>
        public MLRTerm(int Fac, float B)
        {
            this.B = B;
            this.Fac = Fac;
        }


    }

        /// <summary>
        /// /// Class to save one nearest regression term to prediction model
        /// </summary>
        [Serializable]
    public class NRTerm : System.ComponentModel.INotifyPropertyChanged
    {
        // This is the public event that client apps need to subscribe to
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        public float B { get; set; }
        public float NomWl { get; set; }
        public int NomDp { get; set; }
        public int NomDer { get; set; }
        public int NomGap { get; set; }
        public int NomSmooth { get; set; }
        public float NomMean { get; set; }
        public float DenomWl { get; set; }
        public int DenomDp { get; set; }
        public int DenomDer { get; set; }
        public int DenomGap { get; set; }
        public int DenomSmooth { get; set; }
        public float DenomMean { get; set; }
        [XmlElement("No_of_factor")]
        public int Fac { get; set; }

        /// <summary>
        /// Parameterless constructor, as XmlSerializer needs one to rebuild terms from XML.
        /// </summary>
        public NRTerm() { }

    }



}
