/*
 * Row model for a survey question record. It holds an id, a question reference, a display order, a
 * creation date, an image and a selection flag. Only Display_Order raises PropertyChanged, so
 * bound views update for that property alone.
 */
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

        /// <summary>
        /// Public backing field for Display_Order; writing it directly skips the change
        /// notification.
        /// </summary>
        public int? _display_Order;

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

        /// <summary>
        /// Raises no notification, so a binding does not see changes made in code.
        /// </summary>
        public bool IsRecordSelected
        {
            get;
            set;
        }

        #endregion
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Public Methods
        /// <summary>
        /// When called off the UI thread, the event is posted to the application dispatcher.
        /// Otherwise it is raised at once on the calling thread.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                if (Deployment.Current.Dispatcher != null && !Deployment.Current.Dispatcher.CheckAccess())
                {
                    Deployment.Current.Dispatcher.BeginInvoke((System.Threading.ThreadStart)delegate { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); });
                }
                else
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        #endregion
    }
}
