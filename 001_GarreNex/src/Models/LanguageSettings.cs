/*
 * Reads one language entry from the XML child elements file, code and label, on top of ItemSource.
 */
using System.Xml.Serialization;
using Microsoft.UI.Xaml.Data;

namespace GarreNex.Models
{
    public class LanguageSettings : ItemSource
    {
        [XmlElement]
        public string file { get; set; }
        
        [XmlElement] 
        public string code { get; set; }
        
        [XmlElement]
        public string label { get; set; }
    }
}
