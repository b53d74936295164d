/*
 * Turns a Base64 string from a binding into a BitmapImage for display, returning null instead of
 * throwing when the value is missing or cannot be decoded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace MultipleImageUploader.Converters
{
    public class BinaryToImageConverter : System.Windows.Data.IValueConverter
    {
        public BinaryToImageConverter()
            : base()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // A non-string value becomes null through the as cast; FromBase64String then
                    // throws, and the catch turns that into null as well.
                    var imageStream = System.Convert.FromBase64String(value as string);
                    System.IO.Stream iStream = new System.IO.MemoryStream(imageStream);
                    var image = new System.Windows.Media.Imaging.BitmapImage();
                    image.SetSource(iStream);

                    return image;
                }
                catch (Exception)
                {
                    // Any failure, whether bad Base64 or image data that BitmapImage cannot read,
                    // shows no image rather than crashing the binding.
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        // No need to implement converting back on a one-way binding
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the value unchanged rather than throwing.
            return value;
        }
    }
}
