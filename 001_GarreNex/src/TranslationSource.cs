/*
 * Feeds translated text to XAML bindings. LocExtension binds "[key]" one-way to the
 * TranslationSource singleton, whose indexer reads the matching root element of
 * LanguageManager.CurrentLangDoc. Setting CurrentCulture to a new value makes bindings re-read
 * every key. It also copies each button label from the language file's Contact elements into the
 * settings' video contacts.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;

namespace GarreNex
{
    public class TranslationSource : INotifyPropertyChanged
    {
        private static readonly TranslationSource instance = new TranslationSource();

        public static TranslationSource Instance => instance;

        /// <summary>
        /// Returns null when the root has no element named key, and throws if no language document
        /// is set.
        /// </summary>
        public string this[string key] => LanguageManager.CurrentLangDoc.Root.Element(key)?.Value;

        public event PropertyChangedEventHandler PropertyChanged;

        private System.Globalization.CultureInfo currentCulture;
        public System.Globalization.CultureInfo CurrentCulture
        {
            get => currentCulture;
            set
            {
                if (currentCulture != value)
                {
                    currentCulture = value;
                    var handler = this.PropertyChanged;

                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs(String.Empty)); // Blank means that anything in this class might have changed. This will force a refresh when new language code is clicked.
                    }

                    // CurrentLangDoc must already hold the new language's document, and the counts
                    // must match. For example, three Contact elements in the file against three
                    // SettingContacts pass, while three against four throw.
                    if (LanguageManager.CurrentLangDoc.Root.Descendants("Contact").Count() != Switcher.pageSwitcher.Settings.SettingContacts.Count())
                    {
                        throw new CustomException("<SettingContacts> length in language file (" + value.Name + ") != <Contacts> length in settings file");
                    }
                    else
                    {
                        var xContacts = LanguageManager.CurrentLangDoc.Root.Descendants("Contact");

                        foreach (var setContact in Switcher.pageSwitcher.Settings.SettingContacts)
                        {
                            // Compares the trimmed index attribute with the first cascade
                            // contact's Index, which is not trimmed, and only that first contact
                            // gets text. A Contact lacking an index or text attribute makes Value
                            // throw.
                            var elm = xContacts.FirstOrDefault(xx => xx.Attribute("index").Value.Trim() == setContact.CascadeVideoContacts.ElementAt(0).Index);
                            if (elm != null)
                            {
                                setContact.CascadeVideoContacts.ElementAt(0).TextButton = elm.Attribute("text").Value.Trim();
                            }
                            else
                            {
                                throw new CustomException("<SettingContacts> index value in language file does not match <Contacts> index value in settings file");
                            }
                        }
                    }
                }
            }
        }

    }
    public class LocExtension : Binding
    {
        public LocExtension(string name) : base("[" + name + "]")
        {
            this.Mode = BindingMode.OneWay;
            this.Source = TranslationSource.Instance;
        }
    }
}
