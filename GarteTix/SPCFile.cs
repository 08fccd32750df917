/*
 * Holds the header values and list state of one spectrum file so it can be shown and selected in a
 * bound list. The auto-properties do not raise PropertyChanged themselves, so a change reaches
 * bound views only when NotifyPropertyChanged is called with the property's name.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace GarteTix
{
    public class SPCFile : INotifyPropertyChanged
    {


        public int Position { get; set; }
        public string Name { get; set; }
        public int dp { get; set; }
        public int ns { get; set; }
        public float sw { get; set; }
        public float ew1 { get; set; }
        public float sw2 { get; set; }
        public float ew { get; set; }
        public int nw1 { get; set; }
        public string remark { get; set; }
        public int numseg { get; set; }
        public int xtype { get; set; }
        public int ytype { get; set; }
        public string xunit { get; set; }
        public string yunit { get; set; }
        public string error { get; set; } //not in the file, created when file is loaded to list
        public bool selected { get; set; } //not in the file, created when file is loaded to list
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. With no subscribers, the call
        /// does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        

    }
}
