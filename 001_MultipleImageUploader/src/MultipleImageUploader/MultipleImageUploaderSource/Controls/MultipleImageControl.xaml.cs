/*
 * A user control that lists images in lstImages and turns its three buttons into events for the
 * host. Add lets the user pick image files, shrinks each to fit the size bounds, and passes them
 * as Base64 ImageItems. Delete passes the selected items, and Select raises OnOtherActionClick
 * when something is selected. The control never edits the bound collection itself; a handler does
 * that through ImagesSource. State enables or disables all three buttons, while IsInSelectMode
 * only shows or hides Select.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MultipleImageUploader.TelriNia.Services.GetSetImages;

namespace MultipleImageUploader.Controls
{
    /// <summary>
    /// Shows a list of images and raises the Add, Delete and Select actions on them.
    /// </summary>
    public partial class MultipleImageControl : UserControl
    {
        /// <summary>
        /// Width and height bounds given to ImageResizer for every added file.
        /// </summary>
        private const int MaxImageWidth = 1024;
        private const int MaxImageHeight = 768;

        private bool _isInSelectMode;
        private MultipleImageUploaderStates _state = MultipleImageUploaderStates.Normal;

        public delegate void OnActionClickDelegate(object sender, ActionEventArgs e);

        public event OnActionClickDelegate OnAddClick;
        public event OnActionClickDelegate OnDeleteClick;
        public event OnActionClickDelegate OnOtherActionClick;

        public MultipleImageControl()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Returns null until a collection is set; the cast expects the same collection type that
        /// the setter takes.
        /// </summary>
        public ObservableCollection<ImageItem> ImagesSource
        {
            get { return (ObservableCollection<ImageItem>)lstImages.ItemsSource; }
            set { lstImages.ItemsSource = value; }
        }

        /// <summary>
        /// Returns the ListBox's own SelectedItems, so it follows the selection as it changes.
        /// </summary>
        public IList SelectedImages
        {
            get { return lstImages.SelectedItems; }
        }

        /// <summary>
        /// Shows the Select button.
        /// </summary>
        public bool IsInSelectMode
        {
            get { return _isInSelectMode; }
            set
            {
                _isInSelectMode = value;
                // Collapsed takes the button out of the layout instead of leaving an empty gap.
                btnSelect.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The buttons are enabled only in the Normal state.
        /// </summary>
        public MultipleImageUploaderStates State
        {
            get { return _state; }
            set
            {
                _state = value;
                // Every state other than Normal disables all three buttons; setting Normal enables
                // them again.
                bool isNormal = value == MultipleImageUploaderStates.Normal;
                btnAdd.IsEnabled = isNormal;
                btnDelete.IsEnabled = isNormal;
                btnSelect.IsEnabled = isNormal;
            }
        }

        #endregion

        #region Button Events

        /// <summary>
        /// Resizes each chosen image file and raises OnAddClick with the new images.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Images (*.jpg;*.jpeg;*.png;*.bmp)|*.jpg;*.jpeg;*.png;*.bmp";
            dialog.Multiselect = true;
            // A cancelled dialog raises no event.
            if (dialog.ShowDialog() != true)
                return;

            ActionEventArgs args = new ActionEventArgs();
            args.Action = ClickAction.Add;
            // Files are handled one at a time, and each stream is disposed once its image has been
            // encoded.
            foreach (FileInfo file in dialog.Files)
            {
                using (FileStream stream = file.OpenRead())
                {
                    // The extension without its dot, such as ".png" becoming "png", is the format
                    // argument passed to the resizer.
                    ImageResizer.ImageResizer resizer = new ImageResizer.ImageResizer(stream, MaxImageWidth, MaxImageHeight, file.Extension.TrimStart('.'));
                    args.Images.Add(new ImageItem
                    {
                        Name = file.Name,
                        Image = Convert.ToBase64String(resizer.GetNewImageStream().ToArray()),
                        Type = ImageType.Full
                    });
                }
            }

            // When no handler is attached, the resized images are dropped.
            if (OnAddClick != null)
                OnAddClick(this, args);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            ActionEventArgs args = new ActionEventArgs();
            args.Action = ClickAction.Delete;
            // An empty selection still raises OnDeleteClick, with an empty Images list.
            foreach (ImageItem item in lstImages.SelectedItems)
                args.Images.Add(item);

            if (OnDeleteClick != null)
                OnDeleteClick(this, args);
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Delete, Select raises nothing when there is no selection; its args carry no
            // images, and the selection stays readable through SelectedImages.
            if (lstImages.SelectedItems.Count == 0)
                return;

            ActionEventArgs args = new ActionEventArgs();
            args.Action = ClickAction.Select;

            if (OnOtherActionClick != null)
                OnOtherActionClick(this, args);
        }

        #endregion
    }
}
