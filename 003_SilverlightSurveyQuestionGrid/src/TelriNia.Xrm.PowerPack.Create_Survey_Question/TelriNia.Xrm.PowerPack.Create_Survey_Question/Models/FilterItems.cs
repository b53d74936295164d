using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Models
{
    public class FilterItems : INotifyPropertyChanged
    {
        #region Private Properties
        private PropertyChangedEventHandler _propertyChanged;
        private bool _isIncludeInSearch = true;
        #endregion

        public string TypeName { get; set; }
        public string Name { get; set; }

        public bool IsIncludeInSearch
        {
            get
            {
                return _isIncludeInSearch;
            }
            set
            {
                _isIncludeInSearch = value;
                OnPropertyChanged("IsIncludeInSearch");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler assumedHandler = _propertyChanged;

                do
                {
                    oldHandler = assumedHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Combine(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _propertyChanged, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
            remove
            {
                PropertyChangedEventHandler oldHandler;
                PropertyChangedEventHandler assumedHandler = _propertyChanged;

                do
                {
                    oldHandler = assumedHandler;
                    PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)System.Delegate.Remove(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref _propertyChanged, newHandler, oldHandler);
                }
                while (assumedHandler != oldHandler);
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (this._propertyChanged != null)
            {
                if (System.Windows.Deployment.Current.Dispatcher != null && !System.Windows.Deployment.Current.Dispatcher.CheckAccess())
                {
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke((System.Threading.ThreadStart)delegate { this._propertyChanged(this, new PropertyChangedEventArgs(propertyName)); });
                    return;
                }

                _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
