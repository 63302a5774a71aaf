/*
 * Checks that LanguageStore switches language by loading that language's file into its current
 * elements, the contact button texts and the registration field labels. A file it refuses is
 * reported through NewLanguageSelectedError and changes nothing. Each language file is an edited
 * copy of en.xml saved under ProgramData, and the settings' Languages list gains entries that
 * point at these copies.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GarreNex.Models;
using GarreNex.Store;
using GarreNex.Utils;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>
    /// In the Kiosk collection because it writes language files into the shared ProgramData folder.
    /// </summary>
    [Collection("Kiosk")]
    public class LanguageStoreTests
    {
        /// <summary>
        /// Appends after the languages already in the settings, so index 0 stays the first
        /// configured language, index 1 becomes de and index 2 becomes broken.
        /// </summary>
        static void AddLanguage(XElement root, string file, string code, string label) =>
            root.Element("Languages")!.Add(new XElement("Language",
                new XElement("file", file), new XElement("code", code), new XElement("label", label)));

        /// <summary>A copy of en.xml with new texts; a broken copy names a registration field the settings lack, after the ones it relabels.</summary>
        static void WriteLanguageFile(string file, string text, bool breakLastField = false)
        {
            // Relies on en.xml being present in ProgramData.
            var document = XDocument.Load(Path.Combine(DataValues.ProgramDataFilePath, "en.xml"));
            document.Root!.Element("RegisterButton")!.Value = text;
            document.Root.Element("SettingContacts")!.Element("Contact")!.SetAttributeValue("text", text);
            var fields = document.Root.Element("RegistrationFields")!.Elements("Field").ToList();
            fields[0].SetAttributeValue("label", text);
            // Only the last field is broken, so the earlier edits are already parsed when the file
            // is refused.
            if (breakLastField) fields[^1].SetAttributeValue("id", "99");
            document.Save(Path.Combine(DataValues.ProgramDataFilePath, file));
        }

        [Fact]
        public async Task ChangingLanguageLoadsItsFileAndABadFileIsReportedAndKeepsTheLanguage()
        {
            var settings = await Kiosk.Settings(r =>
            {
                AddLanguage(r, "de.xml", "de", "Deutsch");
                AddLanguage(r, "broken.xml", "xx", "Broken");
            });
            WriteLanguageFile("de.xml", "Anmelden");
            WriteLanguageFile("broken.xml", "Broken", breakLastField: true);
            var languages = new LanguageStore(settings);
            string? selected = null, error = null;
            languages.NewLanguageSelected += label => selected = label;
            languages.NewLanguageSelectedError += message => error = message;

            // The first configured language is expected to give the English "Register" text.
            languages.ChangeLanguage(settings.AppSettings.Languages[0]);
            Assert.Equal("Register", languages.CurrentLanguageFileElements.RegisterButton);
            languages.ChangeLanguage(settings.AppSettings.Languages[1]);
            Assert.Equal("Deutsch", selected);
            Assert.Equal("Anmelden", languages.CurrentLanguageFileElements.RegisterButton);
            Assert.Equal("Anmelden", settings.AppSettings.SettingContacts[0].textButton);
            // The first Field in the file is expected to be the FirstName field.
            Assert.Equal("Anmelden", settings.AppSettings.RegistrationFields.Single(f => f.name == "FirstName").Label);

            // A refused file leaves none of its texts behind.
            languages.ChangeLanguage(settings.AppSettings.Languages[2]);
            // The error names both the section and the file that failed.
            Assert.Contains("<RegistrationFields> id value in language file (broken.xml)", error);
            // The current language stays de, and every text it loaded stays in place.
            Assert.Equal("de", languages.CurrentLanguage.code);
            Assert.Equal("Anmelden", languages.CurrentLanguageFileElements.RegisterButton);
            Assert.Equal("Anmelden", settings.AppSettings.SettingContacts[0].textButton);
            Assert.Equal("Anmelden", settings.AppSettings.RegistrationFields.Single(f => f.name == "FirstName").Label);
        }

        [Fact]
        public async Task AMissingFirstLanguageFileThrows()
        {
            var settings = await Kiosk.Settings(r => r.Element("Languages")!.Element("Language")!.Element("file")!.Value = "missing.xml");
            // Unlike the broken later file, which is reported through an event, a missing file
            // here ends in a GarreNexException.
            var ex = Assert.Throws<GarreNexException>(() => new LanguageStore(settings).ChangeLanguage(settings.AppSettings.Languages[0]));
            Assert.StartsWith("Could not load language file.", ex.Message);
        }
    }
}
