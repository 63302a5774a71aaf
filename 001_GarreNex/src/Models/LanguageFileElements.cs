/*
 * Holds one language's UI text, loaded by XmlSerializer from a file whose root element is "root".
 * The toolkit generates a public notifying property for each underscored field, so bound views
 * refresh when a text is replaced. Only the registration field list is a plain field that raises
 * no change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GarreNex.Models
{
    [XmlRoot("root")]
    public partial class LanguageFileElements : ObservableObject
    {
        /// <summary>
        /// Excluded from XML, so it is never read from the file and stays null after
        /// deserialization until a caller assigns it.
        /// </summary>
        [XmlIgnore]
        public string code;

        /// <summary>
        /// XmlSerializer handles only public members, so it reads the generated property, and
        /// element names follow the property name, such as MainScreenTitle.
        /// </summary>
        [XmlElement]
        [ObservableProperty] private string? _mainScreenTitle;

        [XmlElement]
        [ObservableProperty] private string? _visitingContactsButton;

        [XmlElement]
        [ObservableProperty] private string? _registerButton;

        [XmlElement]
        [ObservableProperty] private string? _preRegisterButton;

        [XmlElement]
        [ObservableProperty] private string? _preRegisterSearchTextLabel;

        [XmlElement]
        [ObservableProperty] private string? _preRegisterSubmitButton;

        [XmlElement]
        [ObservableProperty] private string? _checkoutButton;

        [XmlElement]
        [ObservableProperty] private string? _informationButton;

        /// <summary>
        /// Contact texts are a list rather than one string, so a screen can show a varying number
        /// of entries.
        /// </summary>
        [XmlElement]
        [ObservableProperty] private List<ContactLang>? _settingContacts;

        [XmlElement]
        [ObservableProperty] private string? _serviceUnavailable;

        /// <summary>
        /// The four call-status texts cover ringing, connected, ended and door-opening.
        /// </summary>
        [XmlElement]
        [ObservableProperty] private string? _callingStatus_Ringing;

        [XmlElement]
        [ObservableProperty] private string? _callingStatus_Connected;

        [XmlElement]
        [ObservableProperty] private string? _callingStatus_Ended;

        [XmlElement]
        [ObservableProperty] private string? _callingStatus_DoorOpening;

        [XmlElement]
        [ObservableProperty] private string? _searchLabel;

        [XmlElement]
        [ObservableProperty] private string? _searchTextboxHint;

        [XmlElement]
        [ObservableProperty] private string? _goBackHomeButton;

        [XmlElement]
        [ObservableProperty] private string? _registrationSubmitButton;

        [XmlElement]
        [ObservableProperty] private string? _registrationPersonToVisitMessage;

        [XmlElement]
        [ObservableProperty] private string? _registeredPopupMessage;

        [XmlElement]
        [ObservableProperty] private string? _registeredPopupErrorMessage;

        [XmlElement]
        [ObservableProperty] private string? _checkoutSubmitButton;

        [XmlElement]
        [ObservableProperty] private string? _checkoutHeader2;

        [XmlElement]
        [ObservableProperty] private string? _checkoutInformationLine;

        [XmlElement]
        [ObservableProperty] private string? _checkoutNoVisitor;

        [XmlElement]
        [ObservableProperty] private string? _checkoutPopupMessage;

        [XmlElement]
        [ObservableProperty] private string? _checkoutPopupErrorMessage;

        [XmlElement]
        [ObservableProperty] private string? _registrationCustomFieldDocumentPopupRadioButtonForAccept;

        [XmlElement]
        [ObservableProperty] private string? _registrationCustomFieldDocumentPopupRadioButtonForDeny;

        /// <summary>
        /// Read from a "RegistrationFields" wrapper holding one "Field" element per entry; it stays
        /// null if the file has no wrapper.
        /// </summary>
        [XmlArray("RegistrationFields")]
        [XmlArrayItem(ElementName = "Field")]
        public List<RegistrationFieldInLangFile>? RegistrationFieldsInLangFile;
    }
}
