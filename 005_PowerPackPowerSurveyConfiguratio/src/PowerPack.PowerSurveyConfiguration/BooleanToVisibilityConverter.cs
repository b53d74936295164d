/*
 * Binding converter that shows an element for true and collapses it for anything else, including
 * null and non-bool values.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TelriNia.Xrm.PowerPack.PowerSurveyConfiguration
{
    /// <summary>
    /// Shows an element when the bound value is true.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only Visible maps back to true; Collapsed, Hidden or a non-Visibility value gives
            // false.
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }
}
