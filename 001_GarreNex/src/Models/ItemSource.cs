/*
 * Holds an item text and an icon glyph as plain fields, so changing them raises no notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Xml.Serialization;

namespace GarreNex.Models
{
    public partial class ItemSource : ObservableObject
    {
        [XmlIgnore] public string ItemText;
        [XmlIgnore] public string FontIconGlyph;
    }
}
