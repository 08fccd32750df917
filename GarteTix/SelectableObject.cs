/*
 * Pairs a data item, fixed when the object is created, with a check flag that can be bound.
 * IsChecked raises PropertyChanged only when its value really changes. The event field is not
 * serialized, so handlers do not go into a serialized copy.
 */
using System;
using System.ComponentModel;

namespace GarteTix
{
    /// <summary>
    /// A list entry with a check box. XAML binds IsChecked and ObjectData.
    /// </summary>
    [Serializable]
    public class SelectableObject<T> : INotifyPropertyChanged
    {
        private bool _isChecked;
        private T _objectData;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (value != _isChecked)
                {
                    _isChecked = value;
                    NotifyPropertyChanged("IsChecked");
                }
            }
        }

        public T ObjectData
        {
            get { return _objectData; }
        }

        /// <summary>
        /// Setting the field directly means no change event fires for the initial check state.
        /// </summary>
        public SelectableObject(T data, bool isChecked)
        {
            _objectData = data;
            _isChecked = isChecked;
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
