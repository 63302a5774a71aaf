/*
 * Binding converter that hides an element when the bound value is true. True gives Collapsed;
 * anything else, including null or a non-boolean, gives Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
namespace GarreNex
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
             object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool && (bool)value)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        /// <summary>
        /// Only Visible maps back to false; Collapsed, Hidden or any other value gives true.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility && (Visibility)value == Visibility.Visible)
                return false;
            return true;
        }
    }
}
