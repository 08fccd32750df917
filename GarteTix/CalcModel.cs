/*
 * Holds only the descriptive fields of a model whose Type is always "Calc", plus change
 * notification. It has no numeric data.
 */
using System;
using System.ComponentModel;

namespace GarteTix
{
    [Serializable]
    public class CalcModel : INotifyPropertyChanged
    {
        public string UID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// The empty setter lets XmlSerializer write Type, but any value read back is discarded.
        /// </summary>
        public string Type { get => "Calc"; set { } }
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propName) { if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(propName)); }
    }
}
