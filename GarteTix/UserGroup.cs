/*
 * Names a user group and keeps its members as a single Clients string. It raises PropertyChanged
 * only when NotifyPropertyChanged is called, and the event is excluded from serialization.
 */
using System;
using System.ComponentModel;

namespace GarteTix
{
    [Serializable]
    public class UserGroup : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Clients { get; set; }

        public UserGroup()
        {

        }

        public UserGroup(string name, string clients)
        {
            Name = name;
            Clients = clients;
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
