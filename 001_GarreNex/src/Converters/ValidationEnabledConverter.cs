/*
 * Reports true when the bound object implements INotifyDataErrorInfo and false otherwise, null
 * included, so XAML can enable validation only for sources that can supply errors. ConvertBack
 * always throws.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml.Data;

namespace GarreNex.Converters
{
    public class ValidationEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is INotifyDataErrorInfo)
                return true;

            return false;
        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
