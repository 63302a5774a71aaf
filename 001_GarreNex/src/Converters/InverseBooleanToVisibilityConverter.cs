/*
 * Inverts the bool-to-visibility mapping: true collapses the element, while false, null or any
 * non-bool shows it. ConvertBack returns false for Visible, true for any other Visibility value,
 * and false for a non-Visibility input.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace GarreNex.Converters
{
    public sealed class InverseBooleanToVisibilityConverter : IValueConverter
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

            return val ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is Visibility visibility)
            {
                if (visibility == Visibility.Visible)
                    return false;

                return true;
            }

            return false;
        }
    }
}
