/*
 * Holds a contact that can be read from XML, where only email, userId and isTeamsApp come from
 * attributes. The remaining properties and the two call-state fields are skipped by the
 * serializer. Abbr and Image are generated observable properties, and the property: target moves
 * XmlIgnore onto each generated property.
 */
using System.Xml.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml.Media.Imaging;

namespace GarreNex.Models
{
    public partial class VideoContact : ObservableObject
    {
        [XmlIgnore]
        public bool isCallDoneInQueue = false;
        
        [XmlIgnore]
        public bool isActiveCall = false;
        
        [XmlAttribute]
        public string email { get; set; }
        
        [property: XmlIgnore]
        [ObservableProperty]
        private string _abbr;
        
        
        [property: XmlIgnore]
        [ObservableProperty]
        private BitmapSource _image;
        
        
        [XmlAttribute] public string userId { get; set; }
        
        [XmlAttribute] public bool isTeamsApp { get; set; }
        
        [XmlIgnore]
        public string userPrincipalName { get; set; }
        
        [XmlIgnore]
        public string mail { get; set; }
        
        [XmlIgnore]
        public string displayName { get; set; }
        
        [XmlIgnore]
        public string id { get; set; }
        
        [XmlIgnore]
        public string jobTitle { get; set; }
    }
}
