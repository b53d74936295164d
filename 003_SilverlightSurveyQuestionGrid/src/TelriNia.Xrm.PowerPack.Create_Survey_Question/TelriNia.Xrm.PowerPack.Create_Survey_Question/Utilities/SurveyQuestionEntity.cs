using System;
using System.Collections.Generic;
using System.Windows;
using TelriNia.Xrm.OrganizationService;
using System.ComponentModel;
using System.Windows.Controls;
using ImageTools;

namespace TelriNia.Xrm.PowerPack.Create_Survey_Question.Utilities
{
    public class SurveyQuestionEntity : INotifyPropertyChanged
    {
        #region Private Properties

        public int? _display_Order;
        private PropertyChangedEventHandler _propertyChanged;

        #region Properties
        public Guid Primary_Id
        {
            get;
            set;
        }

        public EntityReference Survey_Question
        {
            get;
            set;
        }

        public int? Display_Order
        {
            get
            {
                return _display_Order;
            }
            set
            {
                _display_Order = value;
                RaisePropertyChanged("Display_Order");
            }
        }

        public DateTime? CreatedOn
        {
            get;
            set;
        }

        public ExtendedImage Image
        {
            get;
            set;
        }

        public bool IsRecordSelected
        {
            get;
            set;
        }

        #endregion
        #endregion

        #region Events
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
        #endregion

        #region Public Methods
        public void RaisePropertyChanged(string propertyName)
        {
            if (_propertyChanged != null)
            {
                if (Deployment.Current.Dispatcher != null && !Deployment.Current.Dispatcher.CheckAccess())
                {
                    Deployment.Current.Dispatcher.BeginInvoke((System.Threading.ThreadStart)delegate { _propertyChanged(this, new PropertyChangedEventArgs(propertyName)); });
                }
                else
                {
                    _propertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        #endregion
    }
}
