/*
 * Holds application settings that XmlSerializer reads from and writes to an XML document whose
 * root element is named root. Elements map to properties by name, and collections are wrapped in
 * named container elements such as Contacts/Contact. Properties marked XmlIgnore are never read
 * from or written to the XML, so after loading they hold only what code assigns.
 */
using System.Collections.Generic; 
using System.Xml.Serialization;
using GarreNex.Models.AzureApi;

namespace GarreNex.Models;

[XmlRoot("root")]
public class AppSettings
{

    /// <summary>
    /// Missing value-type elements, like this float, the timeout and the bools, deserialize to 0 or
    /// false.
    /// </summary>
    [XmlElement] public float settingsVersion { get; set; }
    [XmlElement] public string licenseKey { get; set; }
    [XmlElement] public LoginCredential logincredentials { get; set; }
    [XmlElement] public int CallTimeoutInSeconds { get; set; }
    /// <summary>
    /// This list has no initializer, so a missing Contacts element leaves it null rather than
    /// empty; Languages, OpenRelays and RegistrationFields behave the same way.
    /// </summary>
    [XmlArray("Contacts")] [XmlArrayItem(ElementName = "Contact")]
    public List<RootVideoContact> SettingContacts { get; set; }

    [XmlArray("Languages")] [XmlArrayItem(ElementName = "Language")]
    public List<LanguageSettings> Languages { get; set; }

    /// <summary>
    /// With no name given, the wrapper element takes the property name, OpenRelays.
    /// </summary>
    [XmlArray]
    [XmlArrayItem(ElementName = "OpenRelay")]
    public List<OpenRelay> OpenRelays { get; set; }

    [XmlElement]
    public bool ShowSearchDir { get; set; }
    [XmlElement]
    public bool ShowRegistration { get; set; }
    [XmlElement]
    public bool ShowRegistrationEnableNotification { get; set; }
    [XmlElement]
    public bool ShowRegistrationEnableCheckout { get; set; }
    [XmlElement]
    public string ShowInformation { get; set; }

    [XmlElement]
    public string DirectoryLookupConnection { get; set; }
    [XmlElement]
    public string GarreNexSearchScope { get; set; }

    [XmlElement]
    public string siteName { get; set; } 
    [XmlElement]
    public string listName { get; set; }
    [XmlElement]
    public string tenant { get; set; }
    [XmlElement]
    public string acsConnectionString { get; set; }

    /// <summary>
    /// A missing element keeps this initializer's false; a value in the XML overwrites it.
    /// </summary>
    [XmlElement]
    public bool isSharepointSelectedSitePermission { get; set; } = false;

    [XmlArray("RegistrationFields")]
    [XmlArrayItem(ElementName = "Field")]
    public List<RegistrationField> RegistrationFields { get; set; }

    [XmlElement]
    public bool printBadges { get; set; }
    [XmlElement]
    public string labelTypeForPrintBadges { get; set; }
    [XmlElement]
    public string sharepointDomain { get; set; }
    [XmlElement]
    public string locationDescription { get; set; }

    /// <summary>
    /// Excluded from XML, so after loading this holds the enum's default value until code sets it.
    /// </summary>
    [XmlIgnore]
    public DirectorySourceEnum DirectoryLookupConnectionEnum { get; set; }

    [XmlIgnore]
    public AzureAppTokenTypeEnum AzureAppTokenTypeEnum { get; set; }
    [XmlIgnore]
    public LocalDirectory CustLocalDirectory { get; set; }

    [XmlIgnore]
    public string chatsub_relaycommand_filter { get; set; }

    [XmlElement]
    public string VisitorPreReg { get; set; }
    [XmlElement]
    public string PreRegList { get; set; }

    //flag to find permission on MsTeams call creation
    [XmlElement]
    public bool IsCallNoChatPermission { get; set; } = false;

    //feature flag for PreRegister
    [XmlElement]
    public bool PreRegListWithoutRegistration { get; set; } = false;

    //feature flag for PreRegister
    [XmlIgnore]
    public PreRegisterListEnum PreRegisterListEnum { get; set; }


}
