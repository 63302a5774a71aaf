/*
 * Holds the application's settings as plain objects: AppSettings carries the top-level flags,
 * strings and lists, and the classes below it describe companies, language files,
 * registration-form field rules and the video contacts behind each call button. Only the three
 * list properties of AppSettings and the TextButton, ActiveCall and IsPickedUpCall properties of
 * VideoContact raise PropertyChanged. Every other member is a plain auto-property or field, so
 * changing it notifies nothing. VideoContact marks its runtime call-state members so Json.NET
 * leaves them out when serializing.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml.Linq;

namespace GarreNex
{
    /// <summary>
    /// Only Companies, SettingContacts and LanguageSettings notify, and only when the whole list is
    /// assigned. Adding or removing items in a List&lt;T&gt; raises nothing, so bound views see
    /// item changes only after the list property is set again.
    /// </summary>
    public class AppSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name. The list setters call it on every
        /// assignment, even when the same list is assigned again.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private List<CompanyContact> _companies;
        public List<CompanyContact> Companies
        {
            get => _companies;
            set
            {
                _companies = value;
                OnPropertyChanged("Companies");
            }
        }

        private List<ButtonVideoContactWrapper> _settingContacts;

        public List<ButtonVideoContactWrapper> SettingContacts
        {
            get => _settingContacts;
            set
            {
                _settingContacts = value;
                OnPropertyChanged("SettingContacts");
            }
        }

        private List<LanguageSettings> _languageSettings;
        public List<LanguageSettings> LanguageSettings
        {
            get => _languageSettings;
            set
            {
                _languageSettings = value;
                OnPropertyChanged("LanguageSettings");
            }
        }

        public bool MultipleCompany { get; set; }
        public bool AllowVoiceRecognition { get; set; }
        public bool ShowSearchDir { get; set; }
        public string WelcomeBanner { get; set; }

        public string Username { get; set; }
        public string Password { get; set; }

        public string WindowsUsername { get; set; }
        public string MainPageVideoIntro { get; set; }
        public int CallTimeoutInMilliSeconds { get; set; }
        public List<OpenRelay> OpenRelays { get; set; }

        public bool BlinkButton { get; set; }
        public bool ShowSearchFavOnly { get; set; }

        public bool ShowRegistration { get; set; }

        public bool ShowContactCardDisplayNameOnly { get; set; }
        public bool IsDirectoryLookupConnectionFromSfB { get; set; }
        public bool IsDirectoryLookupConnectionFromLocal { get; set; }
        public bool IsDirectoryLookupConnectionFromTeams { get; set; }

        public DirectorySourceEnum DirectorySourceEnum { get; set; }
        public string siteName { get; set; }
        public string listName { get; set; }
        public string tenant { get; set; }
        public Boolean isSharepointSelectedSitePermission { get; set; }

        public string GarreNexSearchScope { get; set; }

        public string ShowRegistrationLogo { get; set; }

        public RegisterFieldsDisplay DisplayFields { get; set; }
        public RegisterFieldsRequired RequiredFields { get; set; }

        public bool IsMultipleDirectories { get; set; }
        public bool ShowGarreNexVideo { get; set; }
        public bool ShowRegistrationEnableNotification { get; set; }
        public bool ShowRegistrationEnableCheckout { get; set; }

        public bool printBadges { get; set; }
        public string labelTypeForPrintBadges { get; set; }
        public string sharepointDomain { get; set; }

    }

    /// <summary>
    /// Holds a WPF Visibility value for each registration field, so each one can bind straight to a
    /// control's Visibility without a converter.
    /// </summary>
    public class RegisterFieldsDisplay
    {
        public Visibility FirstName { get; set; }
        public Visibility LastName { get; set; }
        public Visibility Email { get; set; }
        public Visibility CompanyName { get; set; }
        public Visibility LicensePlate { get; set; }
        public Visibility PersonToVisit { get; set; }
    }

    /// <summary>
    /// Holds a required flag for each registration field, with member names that mirror
    /// RegisterFieldsDisplay one to one.
    /// </summary>
    public class RegisterFieldsRequired
    {
        public bool FirstName { get; set; }
        public bool LastName { get; set; }
        public bool Email { get; set; }
        public bool CompanyName { get; set; }
        public bool LicensePlate { get; set; }
        public bool PersonToVisit { get; set; }
    }

    /// <summary>
    /// Its properties are auto-properties that never raise PropertyChanged, so calling
    /// OnPropertyChanged directly is the only way this type raises the event.
    /// </summary>
    public class CompanyContact : INotifyPropertyChanged
    {
        public string name { get; set; }
        public string logo { get; set; }
        public string AzureADGroup { get; set; }
        public string sipAddress { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Describes one language entry. LanguageManager.GetCultureInfoObject matches a requested code
    /// against code to pick doc as the current translation document, and LanguageManager.Flags
    /// resolves flag as an icon path.
    /// </summary>
    public class LanguageSettings : INotifyPropertyChanged
    {
        public string file { get; set; }
        public string code { get; set; }
        public string flag { get; set; }
        public XDocument doc { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Groups the video contacts behind one button. TranslationSource writes button text only into
    /// the first element, so each list needs at least one entry.
    /// </summary>
    public class ButtonVideoContactWrapper
    {
        public List<VideoContact> CascadeVideoContacts { get; set; }
    }


    /// <summary>
    /// Holds the call state of one contact, and only TextButton, ActiveCall and IsPickedUpCall
    /// notify. IsLastIndexInCascadeList and IsHungupFromHelloDoor are plain fields and raise
    /// nothing when changed.
    /// </summary>
    public class VideoContact : INotifyPropertyChanged
    {
        private bool _activeCall;
        public string _textButton;
        private bool _isPickedUpCall = false;

        public string Sipaddress { get; set; }
        public string Label { get; set; }
        public string Index { get; set; }
        public bool IsLastIndexInCascadeList = true;
        public string TextButton
        {
            get => _textButton;

            set
            {
                _textButton = value;
                OnPropertyChanged("TextButton");
            }
        }

        public bool ActiveCall
        {
            get => _activeCall;

            set
            {
                _activeCall = value;
                OnPropertyChanged("ActiveCall");
            }
        }

        public bool IsPickedUpCall
        {
            get => _isPickedUpCall;

            set
            {
                _isPickedUpCall = value;
                OnPropertyChanged("IsPickedUpCall");
            }
        }
        public bool IsHungupFromHelloDoor = false;
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Json.NET calls ShouldSerialize{Member} methods by name and skips the member when they
        /// return false, so these three pieces of call state stay out of serialized settings.
        /// EditorBrowsable hides the methods from IntelliSense.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeIsPickedUpCall() { return false; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeIsLastIndexInCascadeList() { return false; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShouldSerializeIsHungupFromHelloDoor() { return false; }
    }
}
