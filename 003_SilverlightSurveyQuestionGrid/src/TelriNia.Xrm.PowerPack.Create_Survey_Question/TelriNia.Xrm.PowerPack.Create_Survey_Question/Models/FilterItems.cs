/*
 * Bindable filter entry with a type name, a display name and an include flag. The include flag
 * defaults to true. Only the flag raises PropertyChanged, so bindings don't see changes to the two
 * names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Models
{
    public class FilterItems : INotifyPropertyChanged
    {
        #region Private Properties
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called off the UI thread, the event is posted to the application dispatcher and the
        /// method returns before it is raised. Otherwise it is raised synchronously.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                if (System.Windows.Deployment.Current.Dispatcher != null && !System.Windows.Deployment.Current.Dispatcher.CheckAccess())
                {
                    System.Windows.Deployment.Current.Dispatcher.BeginInvoke((System.Threading.ThreadStart)delegate { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); });
                    return;
                }

                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
