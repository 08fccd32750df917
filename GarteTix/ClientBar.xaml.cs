/*
 * Holds a client's name, code and SN together with a Memships array of flags. Change notification
 * happens only when NotifyPropertyChanged is called explicitly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    public class Client2 : INotifyPropertyChanged
    {
        public string Name { get; set; }

        public string Code { get; set; }

        public string SN { get; set; }

        /// <summary>
        /// Starts as an empty array so Memships is not null before anything is assigned. The
        /// four-argument constructor stores the caller's array reference itself, not a copy.
        /// </summary>
        bool[] memships = new bool[0];
        public bool[] Memships { get { return memships; } set { memships = value; } }

        public Client2()
        {

        }
        public Client2(string name, string mcode, string sn, bool[] memships)
        {
            this.Name = name;
            this.Code = mcode;
            this.SN = sn;
            this.Memships = memships;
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
