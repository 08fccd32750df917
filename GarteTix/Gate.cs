/*
 * Holds one gate's Wl, Min and Max values and a tunnel flag. Filter keeps these objects in its
 * gates collection and reads Wl to build its Range text.
 */
using System;
using System.ComponentModel;

namespace GarteTix
{
    [Serializable]
    public class Gate : INotifyPropertyChanged
    {
        public double Wl { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public bool tunnel { get; set; }
        public Gate()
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
