/*
 * Picks the glyph string for a registration field's clickable type. Only Document and DirLookup
 * have glyphs. Any other enum value throws NotImplementedException naming that value, and a
 * non-enum input, null included, throws too, so the binding must only ever see these two types.
 * ConvertBack always throws.
 */
using System;
using GarreNex.Models;
using Microsoft.UI.Xaml.Data;

namespace GarreNex.Converters
{
    
    //https://docs.microsoft.com/en-us/windows/apps/design/style/segoe-ui-symbol-font
    public class ClickableTypeToGlyph : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is RegistrationFieldTypeEnum fieldType)
            {
                return fieldType switch
                {
                    RegistrationFieldTypeEnum.Document => "\uE8A5",
                    RegistrationFieldTypeEnum.DirLookup => "\uE721",
                    _ => throw new NotImplementedException($"No Glyph for {fieldType}")
                };
            }

            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
