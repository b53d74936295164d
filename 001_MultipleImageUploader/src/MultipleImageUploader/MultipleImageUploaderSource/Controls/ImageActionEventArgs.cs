/*
 * Carries the data for the image control's action events: the images the action applies to and
 * which action was clicked.
 */
using System.Collections.ObjectModel;
using System.Windows;
using MultipleImageUploader.TelriNia.Services.GetSetImages;

namespace MultipleImageUploader.Controls
{
    public class ActionEventArgs : RoutedEventArgs
    {
        private ObservableCollection<ImageItem> _images;
        private ClickAction _action;

        /// <summary>
        /// Images starts as an empty collection, so a handler can read it even when no images were
        /// set.
        /// </summary>
        public ActionEventArgs()
        {
            _images = new ObservableCollection<ImageItem>();
        }

        /// <summary>
        /// The setter replaces the whole collection and accepts null.
        /// </summary>
        public ObservableCollection<ImageItem> Images
        {
            get
            {
                return _images;
            }
            set
            {
                _images = value;
            }
        }

        public ClickAction Action
        {
            get
            {
                return _action;
            }
            set
            {
                _action = value;
            }
        }
    }
}
