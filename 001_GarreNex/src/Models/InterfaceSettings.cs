/*
 * Maps an XML document whose root element is named root onto interface values: fonts, colours,
 * media paths, home-page sizes and directory paging. Both button-group styles are read in full.
 * SelectedLayoutHomePageButtonGroup is excluded from XML and holds whichever group code assigns
 * through the shared IButtonLayoutService interface. OSKKeyboard carries on-screen keyboard window
 * values as attribute strings.
 */
using System.Xml.Serialization;

namespace GarreNex.Models
{
    [XmlRoot("root")]
    public class InterfaceSettings
    {
        [XmlElement] public string FontFamily { get; set; }
        /// <summary>
        /// Nullable annotations mark these media and colour entries as optional; missing elements
        /// deserialize to null.
        /// </summary>
        [XmlElement] public string? HomePageVideoIntro { get; set; }
        [XmlElement] public string? HomePageImageIntro { get; set; }
        [XmlElement] public string? BackgroundColor { get; set; }
        [XmlElement] public string? BackgroundImage { get; set; }
        [XmlElement] public string CompanyLogo { get; set; }
        /// <summary>
        /// Numeric elements missing from the XML deserialize to 0.
        /// </summary>
        [XmlElement] public double HomePageVideoIntroResolutionWidth { get; set; }
        [XmlElement] public double HomePageVideoIntroResolutionHeight { get; set; }
        [XmlElement] public float HomePageTitleFontSize { get; set; }
        [XmlElement] public string HomePageTitleFontColor { get; set; }
        [XmlElement] public float HomePageButtonFontSize { get; set; }
        [XmlElement] public float HomePageButtonHeight { get; set; }
        [XmlElement] public string HomePageButtonGroupLayoutName { get; set; }
        [XmlElement] public string RingtoneAudio { get; set; }
        [XmlElement] public int DirectoryLookupContactsPerPage { get; set; }
        [XmlElement] public int RegistrationTextboxWidth { get; set; }
        [XmlElement] public string? BadgeLogo { get; set; }
        [XmlElement] public HomePageButtonDefaultGroup HomePageButtonGroupLayout_default { get; set; }
        [XmlElement] public HomePageButtonCaltenoGroup HomePageButtonGroupLayout_calteno { get; set; }
        [XmlElement] public OSKKeyboard OSKKeyboard { get; set; }
        /// <summary>
        /// Typed as the interface so that either group can be stored here; because it is XmlIgnore,
        /// it is null after loading until code assigns it.
        /// </summary>
        [XmlIgnore] public IButtonLayoutService SelectedLayoutHomePageButtonGroup { get; set; }



    }

    /// <summary>
    /// Custom FIX - UWP OSK crashes in MSIX context, so sad..
    /// </summary>
    public class OSKKeyboard
    {
        /// <summary>
        /// The keyboard keeps its width/height and window position in the registry.
        /// It must be overwritten before each OSK opening. 
        /// </summary>
        [XmlAttribute] public string RegistryPath { get; set; }
        /// <summary>
        /// Kept as strings, so no numeric parsing happens during deserialization.
        /// </summary>
        [XmlAttribute] public string WindowTop { get; set; }
        [XmlAttribute] public string WindowLeft { get; set; }
        [XmlAttribute] public string WindowHeight { get; set; }
        [XmlAttribute] public string WindowWidth { get; set; }
    }

}
