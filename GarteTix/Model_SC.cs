/*
 * Holds a stored model's metadata, its V matrix and an ordered list of pretreatment steps.
 * XmlElement attributes give several short-named properties descriptive names in XML. P derives an
 * Nw by Nw matrix from V and Factor, and _pretreatments flattens the steps into text.
 * SCPretreatment is the record for one step.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Xml.Serialization;

namespace GarteTix
{
    [Serializable]
    public class SCModel : INotifyPropertyChanged
    {
        public int Position { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Group { get; set; }

        public DateTime Created { get; set; }

        /// <summary>
        /// XmlSerializer writes and reads this property under the given element name instead of the
        /// property name.
        /// </summary>
        [XmlElement("Number_of_samples_in_model")]
        public int Ns { get; set; }

        [XmlElement("Target_instrument")]
        public string Mn { get; set; }

        [XmlElement("No_of_data_points_in_spectrum")]
        public int Nw { get; set; }

        [XmlElement("First_data_point")]
        public float Sw { get; set; }

        [XmlElement("Last_data_point")]
        public float Ew { get; set; }

        [XmlElement("Detector_change_at_data_point")]
        public int Dc { get; set; }

        public int Factors { get; set; }

        public string UID { get; set; }

        public string Type { get; set; }

        public float Factor { get; set; }

        public string Alligator_version { get; set; }

        public string Source { get; set; }

        public string yUnit { get; set; }

        public string xUnit { get; set; }

        public float[,] V { get { return _V; } set { _V = value; } }

        public float[,] P
        {
            get
            {
                float[,] P = new float[Nw, Nw];
                for (int i = 0; i < Nw; i++)
                {
                    P[i, i] = 1;
                }
                return Accord.Math.Elementwise.Subtract(P, Accord.Math.Matrix.DotWithTransposed(Accord.Math.Elementwise.Multiply(V, Factor), Accord.Math.Elementwise.Multiply(V, Factor)));
            }
        }

        public ObservableCollection<SCPretreatment> pretreatments = new ObservableCollection<SCPretreatment>();

        /// <summary>
        /// Produces one line per step in collection order, as "Position, Name, Data", each ending
        /// in a newline. With no steps the result is an empty string.
        /// </summary>
        public string _pretreatments
        {
            get
            {
                string _pretreatments = "";
                for (int i = 0; i < pretreatments.Count; i++)
                {
                    _pretreatments = _pretreatments + pretreatments[i].Position.ToString() + ", " + pretreatments[i].Name + ", " + pretreatments[i].Data + "\n";
                }
                return _pretreatments;
            }
        }

        /// <summary>
        /// Sized from MainWindow.wnc and MainWindow.wnw when the object is constructed. Assigning V
        /// replaces this array rather than copying values into it.
        /// </summary>
        float[,] _V = new float[MainWindow.wnc, MainWindow.wnw];

        public SCModel()
        {

        }

        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
    /// <summary>
    /// Describes one pretreatment step by its Position, Name and Data text.
    /// </summary>
    [Serializable]
    public class SCPretreatment : INotifyPropertyChanged
    {
        public int Position { get; set; }
        public string Name { get; set; }
        public string Data { get; set; }

        public SCPretreatment()
        {

        }

        public SCPretreatment(int Position, string Name, string Data)
        {
            this.Position = Position;
            this.Name = Name;
            this.Data = Data;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

    }
}
