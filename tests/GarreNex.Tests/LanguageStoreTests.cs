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
    [Collection("Kiosk")]
    public class LanguageStoreTests
    {
        static void AddLanguage(XElement root, string file, string code, string label) =>
            root.Element("Languages")!.Add(new XElement("Language",
                new XElement("file", file), new XElement("code", code), new XElement("label", label)));

        static void WriteLanguageFile(string file, string registerButton, string contactText, bool dropContact = false)
        {
            var document = XDocument.Load(Path.Combine(DataValues.ProgramDataFilePath, "en.xml"));
            document.Root!.Element("RegisterButton")!.Value = registerButton;
            var contact = document.Root.Element("SettingContacts")!.Element("Contact")!;
            contact.SetAttributeValue("text", contactText);
            if (dropContact) contact.Remove();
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
            WriteLanguageFile("de.xml", "Anmelden", "Empfang anrufen");
            WriteLanguageFile("broken.xml", "Broken", "Broken", dropContact: true);
            var languages = new LanguageStore(settings);
            string? selected = null, error = null;
            languages.NewLanguageSelected += label => selected = label;
            languages.NewLanguageSelectedError += message => error = message;

            languages.ChangeLanguage(settings.AppSettings.Languages[0]);
            Assert.Equal("Register", languages.CurrentLanguageFileElements.RegisterButton);
            languages.ChangeLanguage(settings.AppSettings.Languages[1]);
            Assert.Equal("Deutsch", selected);
            Assert.Equal("Anmelden", languages.CurrentLanguageFileElements.RegisterButton);
            Assert.Equal("Empfang anrufen", settings.AppSettings.SettingContacts[0].textButton);
            Assert.Equal("First name", settings.AppSettings.RegistrationFields.Single(f => f.name == "FirstName").Label);

            languages.ChangeLanguage(settings.AppSettings.Languages[2]);
            Assert.Contains("<SettingContacts> length in language file (broken.xml)", error);
            Assert.Equal("de", languages.CurrentLanguage.code);
            Assert.Equal("Anmelden", languages.CurrentLanguageFileElements.RegisterButton);
        }

        [Fact]
        public async Task AMissingFirstLanguageFileThrows()
        {
            var settings = await Kiosk.Settings(r => r.Element("Languages")!.Element("Language")!.Element("file")!.Value = "missing.xml");
            var ex = Assert.Throws<GarreNexException>(() => new LanguageStore(settings).ChangeLanguage(settings.AppSettings.Languages[0]));
            Assert.StartsWith("Could not load language file.", ex.Message);
        }
    }
}
