/*
 * Pairs a registration field id with a label, both read as attributes from a language XML file.
 */
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GarreNex.Models
{
    public class RegistrationFieldInLangFile : ObservableObject
    {
        [XmlAttribute]
        public string id { get; set; }

        [XmlAttribute]
        public string label { get; set; }
    }
}
