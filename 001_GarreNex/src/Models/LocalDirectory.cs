/*
 * Reads a Contacts XML root whose contact elements become LocalVideoContact items, each adding
 * displayName and detail attributes. videoContacts is never read from or written to XML.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarreNex.Models
{
    [XmlRoot("Contacts")]
    public class LocalDirectory
    {
        [XmlElement("contact")]
        public List<LocalVideoContact> localVideoContacts { get; set; }
        
        [XmlIgnore]
        public List<VideoContact> videoContacts { get; set; }
        
    }

    public class LocalVideoContact : VideoContact
    {
        [XmlAttribute(AttributeName = "displayName")]
        public string localDisplayName { get; set; }

        [XmlAttribute]
        public string detail { get; set; }
    }
}
