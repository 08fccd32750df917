/*
 * Models a named filter as a collection of Gate objects and derives display values from that
 * collection. Gates counts the items, and Range summarizes their Wl values followed by the xUnit
 * suffix.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace GarteTix
{
    [Serializable]
    public class Filter : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public DateTime Created { get; set; }
        public string xUnit { get; set; }
        public int Gates
        {
            get
            {
                return gates.Count;
            }
        }
        /// <summary>
        /// Scans every gate for the smallest and largest Wl. With more than one gate it prints
        /// "min-max unit", so Wl 400 and 700 give "400-700" plus xUnit; otherwise it prints only
        /// min. With no gates, min keeps its starting value of 100000. The empty setter discards
        /// any assignment.
        /// </summary>
        public string Range
        {
            get
            {
                float min = 100000;
                float max = -100000;
                for (int i = 0; i < gates.Count; i++)
                {
                    if (gates.ElementAt(i).Wl < min) min = (float)gates.ElementAt(i).Wl;
                    if (gates.ElementAt(i).Wl > max) max = (float)gates.ElementAt(i).Wl;
                }
                if (gates.Count > 1)
                    return min.ToString() + "-" + max.ToString() + " " + xUnit;
                else
                    return min.ToString() + " " + xUnit;
            }
            set { }
        }

        public ObservableCollection<Gate> gates = new ObservableCollection<Gate>();

        public Filter()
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
