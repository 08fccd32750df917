/*
 * Holds one reference-value column's settings as a serializable record; property setters raise no
 * event, so callers announce changes themselves through NotifyPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace GarteTix
{
    /// <summary>
    /// One reference value column of a Serie. Pos is the 0-based column in Sample.Lab.
    /// </summary>
    [Serializable]
    public class Constituent : INotifyPropertyChanged
    {
        public int Pos { get; set; }
        public string Name { get; set; }
        public string Unit { get; set; }
        public string Annotation { get; set; }
        public bool Active { get; set; }
        public bool Categorical { get; set; }

        /// <summary>
        /// Leaves every property at its default: Pos 0, strings null, both flags false.
        /// </summary>
        public Constituent()
        {

        }

        public Constituent(int pos, string name, string unit, bool active, bool categorical)
        {
            Pos = pos;
            Name = name;
            Unit = unit;
            Active = active;
            Categorical = categorical;
        }

        public Constituent(int pos, string name, string unit, bool active, bool categorical, string annotation)
            : this(pos, name, unit, active, categorical)
        {
            Annotation = annotation;
        }

        /// <summary>
        /// Keeps subscribers out of binary serialization, so only the column data is written.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscribers nothing happens; propName should name the changed property.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
