/*
 * Reads a username from an XML attribute and holds no other credential data.
 */
using System.Xml.Serialization;

namespace GarreNex.Models
{
    public class LoginCredential
    {
        [XmlAttribute]
        public string username { get; set; }
    }
}
