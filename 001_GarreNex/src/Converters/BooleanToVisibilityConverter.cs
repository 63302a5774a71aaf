/*
 * Turns a bool into Visible or Collapsed for XAML bindings, and back again. Anything that is not a
 * bool, null included, counts as false and so collapses the element. ConvertBack yields true only
 * for Visible and false for every other input.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace GarreNex.Converters
{
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            bool val;

            if (value is bool)
            {
                val = (bool)value;
            }
            else
            {
                val = false;
            }

            return val ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is Visibility)
            {
                return (Visibility)value == Visibility.Visible;
            }
            return false;
        }
    }
}
