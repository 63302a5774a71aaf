/*
 * Shows an element only when the bound value is a non-empty string. Null, "" or any non-string
 * value collapse it, while " " stays visible because only null or empty is tested. ConvertBack
 * always throws.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace GarreNex.Converters
{
    public class EmptyStringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is string str)
            {
                return string.IsNullOrEmpty(str) ? Visibility.Collapsed : Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
