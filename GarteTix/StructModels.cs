/*
 * Holds the stored description of a support vector machine calibration model. This covers identity
 * and statistics, spectral preprocessing settings (scatter and signal corrections, derivatives,
 * MSC/EMSC vectors, X mean and SD), the spectral range and data-point selection, and a list of
 * candidate submodels. Most fit statistics and the Accord SVM are not stored on SVMModel; they are
 * read from whichever SVMSubmodel has Selected set, so toggling Selected changes what the model
 * reports. Display properties format the range, repeat set and description, while key1 and Owner1
 * decrypt stored codes and look them up in MainWindow.clients. Both classes can be XML-serialized,
 * but the live SVM objects are left out of XML.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GarteTix
{
    /// <summary>
    /// XmlSerializer writes public read-write properties and public fields but skips read-only
    /// properties such as NumC, Cost, Gamma and the display strings; [Serializable] also allows
    /// binary serialization.
    /// </summary>
    [Serializable]
    public class SVMModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The two derivative arrays start with five integers, and the MSC, EMSC, X mean, X SD and
        /// data-point arrays are sized from MainWindow.wnw at construction; an array assigned
        /// through a property setter or by deserialization replaces them, so the stored length then
        /// follows that data.
        /// </summary>
        private int[] _der = new int[5];
        private int[] _der2 = new int[5];
        private float[] _mscmean = new float[MainWindow.wnw];
        private float[] _emscmean = new float[MainWindow.wnw];
        private double[] _xmean = new double[MainWindow.wnw];
        private double[] _xsd = new double[MainWindow.wnw];
        private byte[] _oi = new byte[MainWindow.wnw];
        /// <summary>
        /// Six boundaries are read as three (start, end) pairs of spectral segments; Range and
        /// Range1 widen a four-element array to six on read.
        /// </summary>
        private float[] _range = new float[6];

        public string UID { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Display variant of Description that appends a note when LogValue is set.
        /// </summary>
        public string Description1
        {
            get
            {
                if (this.LogValue)
                    return Description + " (log transformed y variable)";
                else
                    return Description;
            }

        }
        public DateTime Created { get; set; }
        public string Group { get; set; }
        public string Unit { get; set; }
        public bool LogValue { get; set; }
        /// <summary>
        /// Many properties carry XmlElement names, so the saved XML uses descriptive element names
        /// instead of property names.
        /// </summary>
        [XmlElement("Number_of_validation_samples")]
        public int Ns { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }
        /// <summary>
        /// This statistic and the others below with empty setters come from the submodels: the loop
        /// keeps the value of the last submodel whose Selected is true and returns -99.9 when none
        /// is selected or the list is empty. For example, if submodels 0 and 2 are both selected,
        /// submodel 2's Sec is returned.
        /// </summary>
        public float Sec
        {
            get
            {
                float sec = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        sec = submodels.ElementAt(i).Sec;
                }
                return sec;
            }
            // The empty setter lets XmlSerializer write this derived value into saved XML, but any
            // value read back is discarded and the getter recomputes it from submodels.
            set { }
        }
        public float R2c
        {
            get
            {
                float r2c = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        r2c = submodels.ElementAt(i).R2c;
                }
                return r2c;

            }
            set { }
        }
        public float Rmsecv
        {
            get
            {
                float rmsecv = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        rmsecv = submodels.ElementAt(i).Rmsecv;
                }
                return rmsecv;

            }
            set { }
        }
        public float R2
        {
            get
            {
                float r2 = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        r2 = submodels.ElementAt(i).R2;
                }
                return r2;

            }
            set { }
        }
        public float Bias
        {
            get
            {
                float bias = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        bias = submodels.ElementAt(i).Bias;
                }
                return bias;

            }
            set { }
        }
        /// <summary>
        /// Slope is stored directly, unlike Bias and the error statistics, which come from the
        /// selected submodel.
        /// </summary>
        public float Slope { get; set; }
        public float Rmsep
        {
            get
            {
                float rmse = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        rmse = submodels.ElementAt(i).Rmsep;
                }
                return rmse;

            }
            set {}
        }
        public float Sep
        {
            get
            {
                float sep = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        sep = submodels.ElementAt(i).Sep;
                }
                return sep;

            }
            set { }
        }
        public float R2v
        {
            get
            {
                float r2v = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        r2v = submodels.ElementAt(i).R2v;
                }
                return r2v;

            }
            set { }
        }
        public float Rpd { get; set; }
        public float Rer { get; set; }
        public double Bias_adjustment { get; set;
            
        }
        /// <summary>
        /// Returns the trained machine of the last selected submodel, or null if none is selected;
        /// XmlIgnore keeps it out of XML, so a model read from XML has no machine here until the
        /// submodels' svm values are set.
        /// </summary>
        [XmlIgnore]
        public Accord.MachineLearning.VectorMachines.SupportVectorMachine<Accord.Statistics.Kernels.IKernel> svm
        {
            get
            {
                Accord.MachineLearning.VectorMachines.SupportVectorMachine<Accord.Statistics.Kernels.IKernel> svm = null;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        svm = submodels.ElementAt(i).svm;
                }
                return svm;
            }
            set { }
        }
        private double slopeadj;
        public double Slope_adjustment
        {
            // A backing value of 0, which includes the default when nothing was assigned, reads as
            // 1; for example, setting 0.95 returns 0.95 and setting 0 returns 1.
            get { if (slopeadj == 0d) return 1; else return slopeadj; }
            set { slopeadj = value; } 
        }
        [XmlElement("No_of_samples_to_select")]
        public int NoSamples { get; set; }
        public int OutlierPasses { get; set; }
        public double TOutlier { get; set; }
        /// <summary>
        /// Public field, so XmlSerializer includes it; the per-submodel samples lists are excluded
        /// with XmlIgnore.
        /// </summary>
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        /// <summary>
        /// XmlElement on a collection writes each SVMSubmodel as a repeated Submodels element with
        /// no wrapping element.
        /// </summary>
        [XmlElement("Submodels")]
        public ObservableCollection<SVMSubmodel> submodels = new ObservableCollection<SVMSubmodel>();
        /// <summary>
        /// NumC, Cost and Gamma have no setter, so XmlSerializer skips them; they follow the same
        /// last-selected rule, returning -99 for NumC when nothing is selected.
        /// </summary>
        public int NumC
        {
            get
            {
                int numC = -99;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                    {
                        numC = submodels.ElementAt(i).NumC;
                    }
                }
                return numC;
            }
        }
        public float Cost
        {
            get
            {
                float cost = -99.9f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        cost = submodels.ElementAt(i).Cost;
                }
                return cost;
            }
        }
        public float Gamma {
            get
            {
                // When nothing is selected Gamma returns -99.99, unlike the -99.9 used by the
                // other float statistics.
                float gamma = -99.99f;
                for (int i = 0; i < submodels.Count; i++)
                {
                    if (submodels.ElementAt(i).Selected)
                        gamma = submodels.ElementAt(i).Gamma;
                }
                return gamma;
            }
        }
        /// <summary>
        /// Scatter, Signal and their "2." counterparts are integer codes, and each has its own
        /// jagged array of factors serialized under its own item element name.
        /// </summary>
        [XmlElement("Scatter_correction")]
        public int Scatter { get; set; }
        [XmlElement("2. Scatter_correction")]
        public int Scatter2 { get; set; }
        public string ScatterDesc { get; set; }
        [XmlArrayItem(ElementName = "ScattCorr_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection {get; set; }
        [XmlElement("Signal_correction")]
        public int Signal { get; set; }
        [XmlElement("2. Signal_correction")]
        public int Signal2 { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection { get; set; }
        [XmlArrayItem(ElementName = "ScattCorr2_Factor", Type = typeof(float[]))]
        public float[][] ScatterCorrection2 { get; set; }
        [XmlArrayItem(ElementName = "SignalCorr2_Factor", Type = typeof(float[]))]
        public float[][] SignalCorrection2 { get; set; }
        public string Database { get; set; }
        [XmlElement("Number_of_samples_in_calibration_dataset")]
        public int Nsdb { get; set; }
        /// <summary>
        /// Der and Der2 expose the backing arrays directly, so changing an element changes the
        /// model's stored settings.
        /// </summary>
        [XmlElement("Derivative_settings")]
        public int[] Der { get { return _der; } set { _der = value; } }
        [XmlElement("2.Derivative_settings")]
        public int[] Der2 { get { return _der2; } set { _der2 = value; } }
        public string Derivative { get; set; }
        public int Rf { get; set; }
        [XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get { return _mscmean; } set { _mscmean = value; } }
        [XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get { return _emscmean; } set { _emscmean = value; } }
        [XmlElement("Master_number")]
        public string Mn { get; set; }
        [XmlElement("Mean_of_X_after_math_treatment")]
        public double[] XMean { get { return _xmean; } set { _xmean = value; } }
        [XmlElement("SD_of_X_after_math_treatment")]
        public double[] XSd { get { return _xsd; } set { _xsd = value; } }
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
        /// <summary>
        /// Oi is sized like the other per-point arrays; Nw, Sw, Ew and Dc also describe the
        /// spectrum axis that Range1 and Range use for the detector split and the full-spectrum
        /// fallback.
        /// </summary>
        [XmlElement("Data_points_in_model")]
        public byte[] Oi { get { return _oi; } set { _oi = value; } }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        public string Source{ get; set; }
        public string RepeatSet { get; set; }
        /// <summary>
        /// Returns an empty string when RepeatSet is null or empty; otherwise, for example,
        /// RepeatSet "R1" with RFactor 2.5 yields "R1 (F: 2.5)".
        /// </summary>
        public string RepeatSet1
        {
            get
            {
                string rs = "";
                if (RepeatSet != null && RepeatSet.Length > 0)
                    rs = RepeatSet + " (F: " + RFactor.ToString() + ")";

                return rs;
            }
        }
        public float RFactor { get; set; }
        public string key { get; set; }
        /// <summary>
        /// Turns the encrypted key into client names: it decrypts, splits on '.', then compares
        /// with the first two '.'-separated segments of each MainWindow.clients Code.
        /// </summary>
        public string key1 {
            get
            {
                // The same fixed 32-byte array is passed as both key arguments to
                // Encryption.SimpleDecrypt.
                byte[] pw = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] dc = pw;
                string[] keytxt = null;

                // Any exception from decryption, including Split on a null result, is swallowed
                // and leaves keytxt null, so the getter answers "(unknown)".
                try {keytxt = Encryption.SimpleDecrypt(key, dc, dc, 0).Split('.'); }
                catch { }
                if (keytxt == null)
                {
                    return "(unknown)";
                }
                else
                {
                    // A ';' in the first segment means several clients: segments 0 and 1 are
                    // parallel ';' lists, and pair i is built as keyClient1[i] + "." +
                    // keyClient2[i]. For example, "A;B" and "1;2" give "A.1" and "B.2", and each
                    // pair is checked against every client.
                    if (keytxt[0].Contains(";"))
                    {
                        bool k = false;
                        string t = "";
                        string[] keyClient1 = keytxt[0].Split(';');
                        string[] keyClient2 = keytxt[1].Split(';');
                        for (int i = 0; i < keyClient1.Length; i++)
                        {
                            for (int j = 0; j < MainWindow.clients.Count; j++)
                            {
                                string[] mwClient = MainWindow.clients.ElementAt(j).Code.Split('.');
                                if (mwClient.Length > 1)
                                {
                                    if (mwClient[0] + "." + mwClient[1] == keyClient1[i] + "." + keyClient2[i])
                                    {
                                        k = true;
                                        if (MainWindow.clients[j].Name.Length > 0 )
                                            t = t + ", " + MainWindow.clients[j].Name;
                                        else
                                            t += ", (unknown)";
                                    }
                                }
                            }
                        }
                        // t carries a leading ", " before the first name, which Substring(2)
                        // strips, so ", X, Y" becomes "X, Y"; with no match, control falls through
                        // to the final empty-pair check.
                        if (k) return t.Substring(2);
                    }
                    else
                    {
                        // Single-client key: the first client whose code prefix equals segments 0
                        // and 1 decides the answer, and a blank name gives "(unknown)".
                        for (int i = 0; i < MainWindow.clients.Count; i++)
                        {
                            string[] wlClient = MainWindow.clients.ElementAt(i).Code.Split('.');
                            if (wlClient.Length > 1)
                            {
                                if (wlClient[0] + "." + wlClient[1] == keytxt[0] + "." + keytxt[1])
                                {
                                    if (MainWindow.clients.ElementAt(i).Name.Length > 0)
                                        return MainWindow.clients.ElementAt(i).Name;
                                    else
                                        return "(unknown)";
                                }
                            }
                        }
                    }
                    // Reached when no client matched; an empty first and second segment is
                    // reported as "free model", anything else as "(unknown)".
                    if (keytxt[0] == "" && keytxt[1] == "") return "free model";
                    else
                        return "(unknown)";
                }
                
            }
        }
        public string Owner { get; set; }
        /// <summary>
        /// Runs the same decryption and client lookup as key1, applied to Owner; the only
        /// difference is the label "free project" for an empty code pair.
        /// </summary>
        public string Owner1
        {
            get
            {
                byte[] pw = Enumerable.Repeat((byte)49, 32).ToArray();
                byte[] dc = pw;
                string[] keytxt = null;

                try { keytxt = Encryption.SimpleDecrypt(Owner, dc, dc, 0).Split('.'); }
                catch { }
                if (keytxt == null)
                {
                    return "(unknown)";
                }
                else
                {
                    if (keytxt[0].Contains(";"))
                    {
                        bool k = false;
                        string t = "";
                        string[] keyClient1 = keytxt[0].Split(';');
                        string[] keyClient2 = keytxt[1].Split(';');
                        for (int i = 0; i < keyClient1.Length; i++)
                        {
                            for (int j = 0; j < MainWindow.clients.Count; j++)
                            {
                                string[] mwClient = MainWindow.clients.ElementAt(j).Code.Split('.');
                                if (mwClient.Length > 1)
                                {
                                    if (mwClient[0] + "." + mwClient[1] == keyClient1[i] + "." + keyClient2[i])
                                    {
                                        k = true;
                                        if (MainWindow.clients[j].Name.Length > 0)
                                            t = t + ", " + MainWindow.clients[j].Name;
                                        else
                                            t += ", (unknown)";
                                    }
                                }
                            }
                        }
                        if (k) return t.Substring(2);
                    }
                    else
                    {
                        for (int i = 0; i < MainWindow.clients.Count; i++)
                        {
                            string[] wlClient = MainWindow.clients.ElementAt(i).Code.Split('.');
                            if (wlClient.Length > 1)
                            {
                                if (wlClient[0] + "." + wlClient[1] == keytxt[0] + "." + keytxt[1])
                                {
                                    if (MainWindow.clients.ElementAt(i).Name.Length > 0)
                                        return MainWindow.clients.ElementAt(i).Name;
                                    else
                                        return "(unknown)";
                                }
                            }
                        }
                    }
                    if (keytxt[0] == "" && keytxt[1] == "") return "free project";
                    else
                        return "(unknown)";
                }

            }
        }
        /// <summary>
        /// Fixed type tag; being read-only, it is not written to XML.
        /// </summary>
        public string Type { get { return "SVM"; } }
        public string SubType { get; set; }
        /// <summary>
        /// Human-readable spectral range where equal inner boundaries merge adjacent segments; for
        /// example, {1100,1800,1800,2500,2500,2500} gives "1100 - 2500" followed by xUnit.
        /// </summary>
        public string Range1
        {
            get
            {
                if (_range == null)
                    return "(unknown)";
                else
                {
                    // A four-element range is replaced by a six-element one that repeats its last
                    // value, so {a,b,c,d} becomes {a,b,c,d,d,d} and the third segment has zero
                    // width.
                    if (_range.Length == 4)
                    {
                        _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                    }

                    // When both gaps are closed the result is one continuous span; otherwise each
                    // open gap splits the text, giving two or three pieces.
                    if (_range[1] == _range[2] && _range[3] == _range[4])
                    {
                        // With a detector change, the span is split at data points Dc-1 and Dc,
                        // placed by linear spacing Sw + index*(Ew-Sw)/(Nw-1). For example, Sw 400,
                        // Ew 2498 and Nw 1050 give a step of 2, so Dc 550 yields 1498 and 1500.
                        if (Dc == 0)
                            return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                        else
                            return _range[0].ToString() + " - " + (Sw + (Dc - 1) * ((Ew - Sw) / (Nw - 1))).ToString() + ", " + (Sw + Dc * ((Ew - Sw) / (Nw - 1))).ToString() + " - " + _range[5].ToString() + " " + xUnit;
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
        /// The getter returns the stored boundaries only when the first and last differ by more
        /// than 0.01; otherwise, as on a newly constructed model whose six entries are zero, it
        /// returns the full spectrum {Sw,Sw,Sw,Ew,Ew,Ew}. The setter stores the array as given.
        /// </summary>
        public float[] Range
        {
            get
            {
                if (_range.Length == 4)
                {
                    _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                }
                if (Math.Abs(_range[0] - _range[5]) > 0.01) return _range;
                else return new float[] { Sw, Sw, Sw, Ew, Ew, Ew };
            }
            set
            {
                _range = value;
            }
        }
        public string Validated { get; set; }
        public string[] Variables { get; set; }
        /// <summary>
        /// Comma-joined Variables for display; for example, {"fat","protein"} gives "fat, protein".
        /// </summary>
        public string variables
        {
            get { return String.Join(", ", Variables); }
        }
        public string Alligator_version { get; set; }

        public SVMModel()
        {
        }

        /// <summary>
        /// NonSerialized on the event's backing field keeps subscribers out of binary
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when there are subscribers; none of
        /// SVMModel's own setters call it.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


    }

    /// <summary>
    /// One candidate fit with its own Cost, Gamma, NumC, NumG, SV count, calibration,
    /// cross-validation and validation statistics, and trained machine; SVMModel reads its derived
    /// statistics from whichever instance is Selected.
    /// </summary>
    [Serializable]
    public class SVMSubmodel : INotifyPropertyChanged
    {
        public int Pos { get; set; }
        public float Bias { get; set; }
        public int NumC { get; set; }
        public int NumG { get; set; }
        public float Cost { get; set; }
        public float Gamma { get; set; }
        public int SV { get; set; }
        public float Sec { get; set; }
        public float R2c { get; set; }
        public float Rmsecv { get; set; }
        public float R2 { get; set; }
        public float BiasCV { get; set; }
        public float Rmsep { get; set; }
        public float Sep { get; set; }
        public float R2v { get; set; }
        public float B0 { get; set; }
        public float Rpd { get; set; }
        public float Rer { get; set; }
        /// <summary>
        /// Excluded from XML, so only submodels built or assigned in memory carry a trained
        /// machine.
        /// </summary>
        [XmlIgnore]
        public Accord.MachineLearning.VectorMachines.SupportVectorMachine<Accord.Statistics.Kernels.IKernel> svm { get; set; }
        private bool selected = false;
        /// <summary>
        /// Selected drives every derived statistic on SVMModel; the setter raises PropertyChanged
        /// only on an actual change, so assigning the same value twice notifies once.
        /// </summary>
        public bool Selected
        {
            get
            {return selected;}
            set
            {
                if (value != this.selected)
                {
                    this.selected = value;
                    NotifyPropertyChanged("Selected");
                }
            }
        }
        /// <summary>
        /// Per-submodel samples are excluded from XML and start as an empty collection.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();

        public SVMSubmodel()
        {
        }

        /// <summary>
        /// Follows the same pattern as SVMModel: binary serialization skips the handler field, and
        /// NotifyPropertyChanged does nothing without subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


    }
}
