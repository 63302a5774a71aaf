using System;
using GarreNex.Utils;
using Microsoft.UI.Xaml.Data;

namespace GarreNex.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Negates in both directions; a non-bool value, null included, throws a GarreNexException
        /// instead of falling back.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool b)
                return b ? false : true;

            throw new GarreNexException($"{value} is not boolean");
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is bool b)
                return b ? false : true;

            throw new GarreNexException($"{value} is not boolean");
        }
    }
}
