using System;
using System.ComponentModel;

namespace GarteTix
{
    /// <summary>
    /// One sample of a Serie: its spectrum and its reference values (one per constituent).
    /// A new Sample already holds Spect and Lab sized from MainWindow.wnw and MainWindow.wnc,
    /// because the readers set those two counts first and then fill Spect[j] and Lab[j] directly.
    /// </summary>
    [Serializable]
    public class Sample : INotifyPropertyChanged
    {
        public int Position { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public string Sn { get; set; }
        public string Code { get; set; }
        public DateTime Datetime { get; set; }
        public float[] Spect { get; set; }
        public float[] Lab { get; set; }

        bool selected = false;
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

        bool deleted = false;
        public bool Deleted
        {
            get
            {
                return deleted;
            }
            set
            {
                if (value != deleted)
                {
                    deleted = value;
                    NotifyPropertyChanged("Deleted");
                }
            }
        }

        public Sample()
        {
            Spect = new float[MainWindow.wnw];
            Lab = new float[MainWindow.wnc];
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
