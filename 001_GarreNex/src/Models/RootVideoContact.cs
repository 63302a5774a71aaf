/*
 * Reads XML contact groups: each group's index, icon path and tint colour attributes, plus its
 * sipaddress elements as VideoContact items. textButton is never read from or written to XML.
 * OpenRelay holds a webservice element with a url attribute and an OpenCommands list whose items
 * are opencommand elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace GarreNex.Models
{
    public class RootVideoContact : ObservableObject
    {
        [XmlAttribute]
        public string index { get; set; }
        [XmlAttribute]
        public string iconPath { get; set; }
        [XmlAttribute]
        public string tintColor { get; set; }
        [XmlIgnore]
        public string textButton { get; set; }
        [XmlElement("sipaddress")]
        public List<VideoContact> videoContacts { get; set; }
    }
    
    public class WebService
    {
        [XmlAttribute]
        public string url { get; set; }
    }
    
    public class OpenRelay
    {
        [XmlElement]
        public WebService webservice { get; set; }
        [XmlArray("OpenCommands"), XmlArrayItem("opencommand")]
        public List<string> OpenCommands { get; set; }
    }
}
