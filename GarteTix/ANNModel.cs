/*
 * Holds an artificial neural network model's settings, validation statistics and preprocessing
 * vectors in a form XmlSerializer and binary serialization can save and load. The class also has
 * read-only display properties that build text from stored values. Range and Range1 widen a
 * four-value range array to six values when read. Range1 formats the range using the spectrum's
 * first point, last point and point count. key1 and Owner1 decrypt the key and Owner strings and
 * match the result against MainWindow.clients to show client names. The trained network object is
 * left out of the XML and is kept only in memory.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace GarteTix
{
    /// <summary>
    /// The XmlElement attributes below set the XML element names. Renaming one changes which
    /// element a property is read from, so files written under the old name would no longer fill
    /// that property.
    /// </summary>
    [Serializable]
    public class ANNModel : INotifyPropertyChanged
    {
        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Get-only, so XmlSerializer does not write it. When LogValue is true, Description
        /// "Protein" becomes "Protein (log transformed y variable)".
        /// </summary>
        public string Description1
        { get { if (LogValue) return Description + " (log transformed y variable)"; else return Description; } }
        public DateTime Created { get; set; }
        public string Group { get; set; }
        public string Unit { get; set; }
        public bool LogValue { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_validation_samples")]
        public int Ns { get; set; }//number of validation samples
        public float Mean { get; set; }
        public float Sd { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        public float Sec { get; set; }
        public float R2c { get; set; }
        public float Rmsecv { get; set; }
        public float R2 { get; set; }
        public float Bias { get; set; }
        public float Rpd { get; set; }
        public float Rer { get; set; }
        public float Rmsep { get; set; }
        public float Sep { get; set; }
        public float R2v { get; set; }
        /// <summary>
        /// Defaults to 0 when never set. Unlike Slope_adjustment, it has no substitute value.
        /// </summary>
        public double Bias_adjustment { get; set; }
        /// <summary>
        /// Backing field for Slope_adjustment. Its default of 0 is treated as "not set".
        /// </summary>
        double slopeadj;
        public double Slope_adjustment
        {
            // A stored 0 reads back as 1, so a model that never had a slope applies a factor of 1.
            // It also means a slope of exactly 0 cannot be read back.
            get { if (slopeadj == 0) return 1; else return slopeadj; }
            set { slopeadj = value; }
        }
        [System.Xml.Serialization.XmlElement("No_of_samples_to_select")]
        public int NoSamples { get; set; }
        public int OutlierPasses { get; set; }
        public double TOutlier { get; set; }
        [System.Xml.Serialization.XmlElement("Scatter_correction")]
        public int Scatter { get; set; }
        [System.Xml.Serialization.XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; }
        public string ScatterDesc { get; set; }
        [System.Xml.Serialization.XmlElement("Signal_correction")]
        public int Signal { get; set; }
        [System.Xml.Serialization.XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; }
        public string Database { get; set; }
        [System.Xml.Serialization.XmlElement("Number_of_samples_in_calibration_dataset")]
        public int Nsdb { get; set; }
        public string Derivative { get; set; }
        public int Rf { get; set; }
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
        [System.Xml.Serialization.XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        public string Source { get; set; }
        public double[] Minx { get; set; }
        public double[] Maxx { get; set; }
        public string RepeatSet { get; set; }
        /// <summary>
        /// Returns an empty string when RepeatSet is null or empty. Otherwise it appends RFactor,
        /// so "SetA" with RFactor 2.5 gives "SetA (F: 2.5)".
        /// </summary>
        public string RepeatSet1 {
            get
            {
                string x = "";
                if (RepeatSet != null && RepeatSet.Length > 0)
                    x = RepeatSet + " (F: " + RFactor.ToString() + ")";
                return x;
            } }
        public float RFactor { get; set; }
        public string key { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Expression-bodied and get-only, so XmlSerializer skips it and every ANNModel reports
        /// "ANN".
        /// </summary>
        public string Type => "ANN";
        public string SubType { get; set; }
        /// <summary>
        /// Treats the six range values as three start/end pairs. When the end of one pair equals
        /// the start of the next, the two pairs merge into one span. The output has one, two or
        /// three spans followed by xUnit. It returns "(unknown)" only when _range is null.
        /// </summary>
        public string Range1
        {
            get
            {
                if (_range == null)
                    return "(unknown)";
                else
                {
                    // This getter widens a four-value array to six and stores the result. It
                    // repeats the last value, so the third pair has zero width:
                    // {400,1000,1200,2500} becomes {400,1000,1200,2500,2500,2500}, which prints
                    // "400 - 1000, 1200 - 2500".
                    if (_range.Length == 4)
                    {
                        float[] r = new float[6];
                        r[0] = _range[0]; r[1] = _range[1]; r[2] = _range[2]; r[3] = _range[3]; r[4] = _range[3]; r[5] = _range[3];
                        _range = r;
                    }
                    // Both joins are closed here, so the stored range is one span. If Dc is set,
                    // the span is split at the detector change instead. The two split points are
                    // the positions of points Dc-1 and Dc on an even grid from Sw to Ew with Nw
                    // points. Example: Sw 400, Ew 2500, Nw 1051 gives a step of 2, and Dc 551
                    // gives split points 1500 and 1502.
                    if (_range[1] == _range[2] && _range[3] == _range[4])
                    {
                        if (Dc == 0)
                            return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                        else
                            return _range[0].ToString() + " - " + (Sw + (Dc - 1) * ((Ew - Sw) / (Nw - 1))).ToString() + ", " + (Sw + (Dc) * ((Ew - Sw) / (Nw - 1))).ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    }
                    else
                    if (_range[1] == _range[2])
                        return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    else
                    if (_range[3] == _range[4])
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    else
                        return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                }
            }
        }
        /// <summary>
        /// Reading this property widens a four-value array to six, in the same way as Range1. When
        /// saving, XmlSerializer writes whatever this getter returns, not necessarily the stored
        /// array.
        /// </summary>
        public float[] Range
        {
            get
            {
                if (_range.Length == 4)
                {
                    float[] r = new float[6];
                    r[0] = _range[0];
                    r[1] = _range[1];
                    r[2] = _range[2];
                    r[3] = _range[3];
                    r[4] = _range[3];
                    r[5] = _range[3];
                    _range = r;
                }
                // If the first and last values are within 0.01 of each other, a new array spanning
                // Sw to Ew is returned and the stored one is left alone. This covers the all-zero
                // default: with Sw 400 and Ew 2500 it returns {400,400,400,2500,2500,2500}.
                if (Math.Abs(_range[0] - _range[5]) > 0.01)
                    return _range;
                else
                    return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
            }
            set { _range = value; }
        }

        /// <summary>
        /// Decrypts key with Encryption.SimpleDecrypt, passing the 32-byte array as both the second
        /// and third arguments and 0 as the fourth. It then splits the text on '.', and the first
        /// two parts identify clients. Only the decrypt and split are inside the try. If they
        /// throw, PlainText stays null and the result is "(unknown)".
        /// </summary>
        public string key1
        {
            get
            {
                byte[] p = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] salt = p;
                string[] PlainText = null;
                try
                {
                    PlainText = Encryption.SimpleDecrypt(key, salt, salt, 0).Split('.');
                }
                catch { }
                if (PlainText == null)
                    return "(unknown)";
                else
                {
                    // With ';' in the first part, parts 0 and 1 are parallel lists that pair up by
                    // index. "A;B.x;y" gives the pairs "A.x" and "B.y". Every pair is checked
                    // against every client, so one client can be named more than once.
                    if (PlainText[0].Contains(";"))
                    {
                        bool FoundIt = false;
                        string x1 = "";
                        string[] cis = PlainText[0].Split(';');
                        string[] chs = PlainText[1].Split(';');
                        for (int i = 0; i < cis.Length; i++)
                        {
                            for (int j = 0; j < MainWindow.clients.Count; j++)
                            {
                                string[] ss = MainWindow.clients.ElementAt(j).Code.Split('.');
                                if (ss.Length > 1)
                                {
                                    // A client matches on the first two '.'-separated parts of its
                                    // Code, so Code "A.x.7" compares as "A.x". Codes without a '.'
                                    // are skipped.
                                    if (ss[0] + "." + ss[1] == cis[i] + "." + chs[i])
                                    {
                                        FoundIt = true;
                                        // A matching client with an empty Name still counts as
                                        // found and adds "(unknown)" to the list.
                                        if (MainWindow.clients[j].Name.Length > 0)
                                            x1 += ", " + MainWindow.clients[j].Name;
                                        else
                                            x1 += ", (unknown)";
                                    }
                                }
                            }
                        }
                        // Substring(2) removes the leading ", " added before the first name. If
                        // nothing matched, control falls through to the free-model check below.
                        if (FoundIt)
                            return x1.Substring(2);
                    }
                    else
                    {
                        for (int j = 0; j < MainWindow.clients.Count; j++)
                        {
                            string[] ss = MainWindow.clients.ElementAt(j).Code.Split('.');
                            if (ss.Length > 1)
                            {
                                // The first matching client ends the search, and any later clients
                                // with the same code are ignored.
                                if (ss[0] + "." + ss[1] == PlainText[0] + "." + PlainText[1])
                                {
                                    if (MainWindow.clients.ElementAt(j).Name.Length > 0)
                                        return MainWindow.clients.ElementAt(j).Name;
                                    else
                                        return "(unknown)";
                                }
                            }
                        }
                    }
                    // A key whose first two parts are both empty is reported as "free model". Any
                    // other key with no matching client is reported as "(unknown)".
                    if (PlainText[0] == "" && PlainText[1] == "")
                        return "free model";
                    else
                        return "(unknown)";
                }
            }
        }
        /// <summary>
        /// Works the same way as key1, but decrypts Owner instead of key. When both parts are empty
        /// it returns "free project" rather than "free model".
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] p = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] salt = p;
                string[] PlainText = null;
                try
                {
                    PlainText = Encryption.SimpleDecrypt(Owner, salt, salt, 0).Split('.');
                }
                catch { }
                if (PlainText == null)
                    return "(unknown)";
                else
                {
                    if (PlainText[0].Contains(";"))
                    {
                        bool FoundIt = false;
                        string x1 = "";
                        string[] cis = PlainText[0].Split(';');
                        string[] chs = PlainText[1].Split(';');
                        for (int i = 0; i < cis.Length; i++)
                        {
                            for (int j = 0; j < MainWindow.clients.Count; j++)
                            {
                                string[] ss = MainWindow.clients.ElementAt(j).Code.Split('.');
                                if (ss.Length > 1)
                                {
                                    if (ss[0] + "." + ss[1] == cis[i] + "." + chs[i])
                                    {
                                        FoundIt = true;
                                        if (MainWindow.clients[j].Name.Length > 0)
                                            x1 += ", " + MainWindow.clients[j].Name;
                                        else
                                            x1 += ", (unknown)";
                                    }
                                }
                            }
                        }
                        if (FoundIt)
                            return x1.Substring(2);
                    }
                    else
                    {
                        for (int j = 0; j < MainWindow.clients.Count; j++)
                        {
                            string[] ss = MainWindow.clients.ElementAt(j).Code.Split('.');
                            if (ss.Length > 1)
                            {
                                if (ss[0] + "." + ss[1] == PlainText[0] + "." + PlainText[1])
                                {
                                    if (MainWindow.clients.ElementAt(j).Name.Length > 0)
                                        return MainWindow.clients.ElementAt(j).Name;
                                    else
                                        return "(unknown)";
                                }
                            }
                        }
                    }
                    if (PlainText[0] == "" && PlainText[1] == "")
                        return "free project";
                    else
                        return "(unknown)";
                }
            }
        }
        public string Validated { get; set; }
        /// <summary>
        /// The derivative settings default to five zeros. The setters accept an array of any
        /// length.
        /// </summary>
        int[] _der = new int[5];
        [System.Xml.Serialization.XmlElement("Derivative_settings")]
        public int[] Der { get => _der;  set => _der = value; }
        int[] _der2 = new int[5];
        [System.Xml.Serialization.XmlElement("2.Derivative_settings")]
        public int[] Der2 { get => _der2; set => _der2 = value; }
        /// <summary>
        /// Sized from MainWindow.wnw when the object is created. An existing model keeps that
        /// length even if wnw changes later, unless the array is replaced.
        /// </summary>
        float[] _mscmean = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get => _mscmean;  set => _mscmean = value; }
        float[] _emscmean = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get => _emscmean; set => _emscmean = value; }
        /// <summary>
        /// Each inner float[] is written as one ScattCorr_Factor item. The other three correction
        /// arrays use their own item names in the same way.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection { get; set; }
        [System.Xml.Serialization.XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        [System.Xml.Serialization.XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        [System.Xml.Serialization.XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        double[] _xmean = new double[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean { get => _xmean; set => _xmean = value; }
        double[] _xsd = new double[MainWindow.wnw];
        byte[] _oi = new byte[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Data_points_in_model")]
        public byte[] Oi { get => _oi; set => _oi = value; }
        public string[] Variables { get; set; }
        /// <summary>
        /// Get-only, so it is not written to XML. string.Join throws ArgumentNullException when
        /// Variables is null.
        /// </summary>
        public string variables { get { return string.Join(", ",Variables); } }
        public string Alligator_version { get; set; }
        /// <summary>
        /// The field: target marks the event's backing field as non-serialized, so subscribers are
        /// not serialized with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// No setter in this class calls this method, so code that changes a property must raise
        /// the notification itself.
        /// </summary>
        public void NotifyPropertyChanged(string propName) { if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
        /// <summary>
        /// A public field, so XmlSerializer writes it as a "samples" element along with the
        /// properties.
        /// </summary>
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        /// <summary>
        /// Initialized to six zeros. Deserialization replaces it through the Range setter, and an
        /// array of four values is widened on first read.
        /// </summary>
        float[] _range = new float[6];
        /// <summary>
        /// XmlIgnore keeps the network out of XML files, so after loading from XML it is null until
        /// it is assigned again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Accord.Neuro.ActivationNetwork network { get; set; }
    }

}
