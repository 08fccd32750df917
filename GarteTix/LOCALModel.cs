/*
 * Holds one LOCAL calibration model as a record that can be written both by binary and by XML
 * serialization: metadata, preprocessing settings, spectral range, per-point arrays, and
 * collections of LOCALSubmodel and PCASample objects. Most validation statistics and factor counts
 * are not kept on the model. Their getters scan submodels and report the values of the last entry
 * whose Selected flag is set, or -99.9 or -99 when none is set. Read-only properties build display
 * text from stored fields, and two of them decrypt the key and Owner strings and match them
 * against MainWindow.clients. Arrays sized by MainWindow.wnw take that value when each model is
 * constructed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;


namespace GarteTix
{
    /// <summary>
    /// Get-only properties such as Description1, Range1, key1, Owner1, SelectionRule1, RepeatSet1,
    /// Type and variables are skipped by XmlSerializer, so they never reach the XML file and are
    /// rebuilt on every read.
    /// </summary>
    [Serializable]
    public class LOCALModel : INotifyPropertyChanged
    {
        public string UID { get; set;}
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Appends the log-transform note only when LogValue is true, so a change to LogValue
        /// changes this text right away.
        /// </summary>
        public string Description1 { get {if (LogValue) return Description + " (log transformed y variable)"; else return Description; } }
        public DateTime Created { get; set; }
        public string Group { get; set; }
        public string Unit { get; set; }
        public bool LogValue { get; set; }

        /// <summary>
        /// XmlSerializer matches elements by these names, so renaming one means files already
        /// written with the old name no longer fill that property on load.
        /// </summary>
        [System.Xml.Serialization.XmlElement("Number_of_validation_samples")]
        public int Ns { get; set; }
        public float Mean { get; set; }
        public float Sd { get; set; }
        public float Min { get; set; }
        public float Max { get; set; }

        /// <summary>
        /// Scans every submodel and keeps overwriting the result, so when several are selected the
        /// last selected one wins. If none is selected the result is -99.9. The empty setter keeps
        /// the property read/write so XmlSerializer writes the value out; a value read back from
        /// XML is discarded and recomputed from submodels. Sep, Bias, Rpd, Slope and R2 below
        /// follow the same pattern.
        /// </summary>
        public float Rmsep { get { float submodelrmsep = -99.9f; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { submodelrmsep = submodels.ElementAt(i).Rmsep; } } return submodelrmsep; } set { } }
        public float Sep { get { float submodelsdep = -99.9f; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { submodelsdep = submodels.ElementAt(i).Sep; } } return submodelsdep; } set { } }
        public float Bias { get { float submodelbias = -99.9f; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { submodelbias = submodels.ElementAt(i).Bias; } } return submodelbias; } set { } }
        public float Rpd { get { float submodelrpd = -99.9f; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { submodelrpd = submodels.ElementAt(i).Rpd; } } return submodelrpd; } set { } }
        public float Rer { get; set; }
        public float Slope { get { float submodelslope = -99.9f; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { submodelslope = submodels.ElementAt(i).Slope; } } return submodelslope; } set { } }
        public float R2 { get { float submodelr2 = -99.9f; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { submodelr2 = submodels.ElementAt(i).R2; } } return submodelr2; } set { } }
        public double Bias_adjustment { get; set; }
        /// <summary>
        /// Backing value for Slope_adjustment, where 0 stands for "not set".
        /// </summary>
        double slopeadj = 0;
        /// <summary>
        /// A stored 0 reads back as 1, so an unset adjustment leaves slopes unscaled. For example,
        /// storing 0 gives 1 and storing 1.05 gives 1.05.
        /// </summary>
        public double Slope_adjustment { get { if (slopeadj == 0) return 1; else return slopeadj; } set { slopeadj = value; } }
        [System.Xml.Serialization.XmlElement("No_of_samples_to_select")]
        public int NoSamples { get { int n = -99; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { n = submodels.ElementAt(i).NoSamples; } } return n; } set { } }
        public int SelectionRule { get; set; }
        /// <summary>
        /// Maps rule codes 0, 1 and 2 to names; any other code gives an empty string.
        /// </summary>
        public string SelectionRule1 { get { string st = ""; if (SelectionRule == 0) st = "correlation"; else if (SelectionRule == 1) st = "RMS"; else if (SelectionRule == 2) st = "neighborhood H"; return st; } }
        public int OutlierPasses { get; set; }
        public double HOutlier { get; set; }
        public double TOutlier { get; set; }
        public double CDOutlier { get; set; }
        public string RepeatSet { get; set; }
        /// <summary>
        /// Empty when RepeatSet is null or empty. Otherwise RFactor is appended, so RepeatSet "A"
        /// with RFactor 2 gives "A (F: 2)".
        /// </summary>
        public string RepeatSet1 { get { string st = ""; if (RepeatSet != null && RepeatSet.Length > 0) st = RepeatSet + " (F: " + RFactor.ToString() + ")"; return st; }  }
        public string RepUID { get; set; }
        public float RFactor { get; set; }


        /// <summary>
        /// Six boundaries describing up to three segments: [0]-[1], [2]-[3] and [4]-[5]. Equal
        /// values at [1] and [2], or at [3] and [4], mean there is no gap between those segments.
        /// </summary>
        float[] _range = new float[6];
        /// <summary>
        /// Formats the segments, merging those with no gap between them. A four-element array is
        /// widened in place by repeating its last value, so reading this property also rewrites
        /// _range. When both gaps are closed and Dc is non-zero, the single span is split at the
        /// detector change instead.
        /// </summary>
        public string Range1 { get { if (_range == null) return "(unknown)"; else {
                    if (_range.Length == 4)
                    {
                        _range = new float[] { _range[0], _range[1], _range[2], _range[3], _range[3], _range[3] };
                    }
                    if (_range[1] == _range[2] && _range[3] == _range[4] )
                    {
                        // Point positions come from the step (Ew - Sw) / (Nw - 1). With Sw 400, Ew
                        // 2498 and Nw 1050 the step is 2, so Dc 300 gives "... - 998, 1000 - ...".
                        if (Dc == 0) return _range[0].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                        else return _range[0].ToString() + " - " + (Sw + (Dc - 1) * ((Ew - Sw) / (Nw - 1))).ToString() + ", " + (Sw + (Dc) * ((Ew - Sw) / (Nw - 1))).ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    }
                    else if (_range[1] ==  _range[2]) return _range[0].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    else if (_range[3] == _range[4]) return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                    else return _range[0].ToString() + " - " + _range[1].ToString() + ", " + _range[2].ToString() + " - " + _range[3].ToString() + ", " + _range[4].ToString() + " - " + _range[5].ToString() + " " + xUnit;
                }} 
        }
        /// <summary>
        /// A null array is replaced by one that collapses all six boundaries onto Sw..Ew, and a
        /// four-element array is widened to six and stored. If the outer span [0]-[5] is 0.01 wide
        /// or less, a fresh Sw..Ew array is returned without being stored.
        /// </summary>
        public float[] Range { get { if (_range == null) _range = new float[] { Sw, Sw, Sw, Ew, Ew, Ew}; else if (_range.Length == 4) _range = new float[] { _range[0], _range[1], _range[2], _range[3],_range[3],_range[3] };
                // The 0.01 tolerance treats a span of zero width, for example an unfilled all-zero
                // array, as having no range.
                if (Math.Abs(_range[0] - _range[5]) > 0.01) return _range;
                else return new float[] { Sw, Sw, Sw, Ew, Ew, Ew}; }set { _range = value; } }

        /// <summary>
        /// Both factor getters use the same last-selected scan, returning -99 when no submodel is
        /// selected. FStartFactor and FStopFactor below are stored values and are separate from
        /// these.
        /// </summary>
        public int StopFactor { get { int f = -99; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { f = submodels.ElementAt(i).Stopfactor; } } return f; } set { } }
        public int StartFactor { get { int f = -99; for (int i = 0; i < submodels.Count; i++) { if (submodels.ElementAt(i).Selected) { f = submodels.ElementAt(i).Startfactor; } } return f; } set { } }
        public int FStartFactor { get; set; }
        public int FStopFactor { get; set; }
        public int Rf { get; set; }
        [System.Xml.Serialization.XmlElement("Mean_nH")]
        public double Mean_nH { get; set; }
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
        public string Source { get; set; }

        [System.Xml.Serialization.XmlElement("Number_of_samples_in_calibration_dataset")]
        public int Nsdb { get; set; }
        public string Derivative { get; set; }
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
        public string key { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Decrypts key, splits it on '.', and resolves the first two parts to client names by
        /// comparing them with the first two dot-separated parts of each client Code.
        /// </summary>
        public string key1 { get
            {              
                // The same fixed 32-byte array serves as both the key and the IV.
                byte[] rgbKey = Enumerable.Repeat((byte)49, 32).ToArray();
                var rgbIV = rgbKey;
                string[] km = null;
                try
                {
                    // Any exception from decryption is swallowed, so km stays null and the getter
                    // returns "(unknown)".
                    km = Encryption.SimpleDecrypt(key, rgbKey, rgbIV, 0).Split('.');
                }
                catch { }
                if (km == null) return "(unknown)";
                // A ';' in the first part means several owners. The first and second parts are
                // split on ';' and paired by index, so ka[i] goes with kb[i].
                if (km[0].Contains(";"))
                {
                    bool b = false; string o = "";
                    string[] ka = km[0].Split(';');
                    string[] kb = km[1].Split(';');
                    for (int i = 0; i < ka.Length; i++)
                    {
                        for (int j = 0; j < MainWindow.clients.Count; j++)
                        {
                            string[] cd = MainWindow.clients.ElementAt(j).Code.Split('.');
                            if (cd.Length > 1)
                            {
                                // Every matching client is added, so one pair matching two clients
                                // adds two names. A client with an empty Name adds "(unknown)" in
                                // its place.
                                if (cd[0] + "." + cd[1] == ka[i] + "." + kb[i])
                                {
                                    b = true;
                                    if (MainWindow.clients[j].Name.Length > 0) o = o + ", " + MainWindow.clients[j].Name;
                                    else o += ", (unknown)";
                                }
                            }
                        }
                    }
                    // Removes the leading ", " from the joined names. When nothing matched,
                    // control falls through to the final checks and ends at "(unknown)", because
                    // km[0] contains ';' and cannot be empty.
                    if (b) return o.Substring(2);
                }
                else
                {
                   // Single owner: the first client whose code matches decides the result, giving
                   // its Name, or "(unknown)" when that name is empty.
                   for (int i = 0; i < MainWindow.clients.Count; i++)
                   {
                       string[] cd = MainWindow.clients.ElementAt(i).Code.Split('.');
                       if (cd.Length > 1)
                       {
                           if (cd[0] + "." + cd[1] == km[0] + "." + km[1] && MainWindow.clients.ElementAt(i).Name.Length > 0) return MainWindow.clients.ElementAt(i).Name;
                           if (cd[0] + "." + cd[1] == km[0] + "." + km[1]) return "(unknown)";
                       }
                    }
                }
                // Reached only when no client matched; both parts being empty marks an ownerless
                // model.
                if (km[0] == "" && km[1] == "") return "free model";
                return "(unknown)";
                 }}
        /// <summary>
        /// Same decryption and client matching as key1, applied to Owner, except that empty parts
        /// give "free project".
        /// </summary>
        public string Owner1
        {
            get{
                byte[] rgbKey = Enumerable.Repeat((byte)49, 32).ToArray();
                var rgbIV = rgbKey;
                string[] km = null;
                try
                {
                    km = Encryption.SimpleDecrypt(Owner, rgbKey, rgbIV, 0).Split('.');
                }catch { }
                if (km == null) return "(unknown)";
                if (km[0].Contains(";"))
                {
                    bool b = false; string o = "";
                    string[] ka = km[0].Split(';');
                    string[] kb = km[1].Split(';');
                    for (int i = 0; i < ka.Length; i++)
                    {
                        for (int j = 0; j< MainWindow.clients.Count; j++)
                        {
                            string[] cd = MainWindow.clients.ElementAt(j).Code.Split('.');
                            if (cd.Length > 1)
                            {
                                if (cd[0] + "." + cd[1] == ka[i]+"."+kb[i])
                                {
                                    b = true;
                                    if (MainWindow.clients[j].Name.Length > 0) o = o + ", " + MainWindow.clients[j].Name;
                                    else o += ", (unknown)";
                                }
                            }
                        }
                    }
                    if (b) return o.Substring(2);
                }
                else
                {
                    for (int i = 0; i < MainWindow.clients.Count; i++)
                    {
                        string[] cd = MainWindow.clients.ElementAt(i).Code.Split('.');
                        if (cd.Length > 1)
                        {
                            if (cd[0] + "." + cd[1] == km[0] + "." + km[1] && MainWindow.clients.ElementAt(i).Name.Length > 0) return MainWindow.clients.ElementAt(i).Name;
                            if (cd[0] + "." + cd[1] == km[0] + "." + km[1]) return "(unknown)";
                        }
                    }
                }
                if(km[0]=="" && km[1]=="") return "free project";
                return "(unknown)";
            }
        }
        public string Validated { get; set; }
        /// <summary>
        /// Defaults to five zeros until a loaded or assigned array replaces it.
        /// </summary>
        int[] _der = new int[5];
        [System.Xml.Serialization.XmlElement("Derivative_settings")]
        public int[] Der { get { return _der; } set { _der = value; } }
        int[] _der2 = new int[5];
        [System.Xml.Serialization.XmlElement("2.Derivative_settings")]
        public int[] Der2 { get { return _der2; } set { _der2 = value; } }
        /// <summary>
        /// Sized from MainWindow.wnw when the model is constructed, so a later change to wnw does
        /// not resize models that already exist. The same holds for Emscmean, XMean and Oi.
        /// </summary>
        float[] _mscmean = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Mean_for_MSC_calculation")]
        public float[] Mscmean { get { return _mscmean; } set { _mscmean = value; } }

        float[] _emscmean = new float[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Vector_for_EMSC_calculation")]
        public float[] Emscmean { get { return _emscmean; } set { _emscmean = value; } }

        /// <summary>
        /// Each inner array is written as its own element with the given item name inside the
        /// property's wrapper element. The other three correction arrays work the same way.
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
        public double[] XMean { get { return _xmean; } set { _xmean = value; } }
        byte[] _oi = new byte[MainWindow.wnw];
        [System.Xml.Serialization.XmlElement("Data_points_in_model")]
        public byte[] Oi { get { return _oi; } set { _oi = value; } }
        
        /// <summary>
        /// Fixed, get-only tag that marks the model kind and is never serialized.
        /// </summary>
        public string Type { get { return "LOCAL"; } }
        public string SubType { get; set; }
        public string[] Variables { get; set; }
        /// <summary>
        /// Joins the variable names with ", " for display.
        /// </summary>
        public string variables { get { return string.Join(", ", Variables); } }
        public string Alligator_version { get; set; }
        [System.Xml.Serialization.XmlElement("Submodels")]
        public ObservableCollection<LOCALSubmodel> submodels = new ObservableCollection<LOCALSubmodel>();
        [System.Xml.Serialization.XmlElement("Samples")]
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        #region NotifyPropertyChanged
        /// <summary>
        /// The field target puts NonSerialized on the event's backing field, so binary
        /// serialization does not try to store the subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }

    /// <summary>
    /// One candidate fit inside a LOCAL model, holding its own statistics, factor range, sample
    /// count and samples. LOCALModel reads the last entry marked Selected.
    /// </summary>
    [Serializable]
    public class LOCALSubmodel : INotifyPropertyChanged
    {
        public int Pos { get; set; }
        public int Startfactor { get; set; }
        public int Stopfactor { get; set; }
        public int NoSamples { get; set; }
        public float Rmsep { get; set; }
        public float Bias { get; set; }
        public float Sep { get; set; }
        public float R2 { get; set; }
        public float Rpd { get; set; }
        public float Slope { get; set; }
         public float H { get; set; }
        public float Sd { get; set; }
        bool selected = false;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so assigning the current
        /// value notifies nobody. Nothing here clears other submodels when one is selected.
        /// </summary>
        public bool Selected { get {
                return selected;
            } set { if(value!=selected){selected=value;NotifyPropertyChanged("Selected");} }}
        public ObservableCollection<PCASample> samples = new ObservableCollection<PCASample>();
        #region NotifyPropertyChanged
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
