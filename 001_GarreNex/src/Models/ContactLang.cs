/*
 * Reads one Contact XML element with its index and text attributes, and adds property-change
 * support from ObservableObject.
 */
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Data;

namespace GarreNex.Models
{
    [XmlType(TypeName = "Contact")]
    public class ContactLang : ObservableObject
    {
        [XmlAttribute]
        public string index { get; set; }

        [XmlAttribute]
        public string text { get; set; }
    }
}
