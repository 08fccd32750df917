using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace GarteTix
{
    /// <summary>
    /// One sample set: spectra with their reference values. Scalars are properties and the two
    /// collections are fields, because copies go through GetProperties() and GetFields().
    /// Nw points run from Sw to Ew; Dc > 0 is the point count of the first of two segments.
    /// </summary>
    [Serializable]
    public partial class Serie : INotifyPropertyChanged
    {
        public int Position { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string Type { get; set; }
        public string Mn { get; set; }
        public string Source { get; set; }
        public string UID { get; set; }
        public DateTime Created { get; set; }
        public string xUnit { get; set; }
        public string yUnit { get; set; }
        public int Nw { get; set; }
        public float Sw { get; set; }
        public float Ew { get; set; }
        public int Dc { get; set; }
        public int ppreoffset { get; set; }
        public int ppostoffset { get; set; }
        public int Ns
        {
            get
            {
                return samples.Count;
            }
        }
        public int Nc
        {
            get
            {
                return constituents.Count;
            }
        }
        /// <summary>
        /// The constituent names as one text, e.g. "protein, moisture".
        /// </summary>
        public string Constituents
        {
            get
            {
                return string.Join(", ", constituents.Select(c => c.Name));
            }
        }

        public ObservableCollection<Sample> samples = new ObservableCollection<Sample>();
        public ObservableCollection<Constituent> constituents = new ObservableCollection<Constituent>();

        public Serie()
        {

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
