/*
 * Tests that the kiosk setting store loads valid settings and interface XML files, stores a plain
 * relay URL encrypted, and rejects files that break its rules. Each test calls Kiosk.Settings with
 * edits to the XML roots, the first for the settings file and an optional second for the interface
 * file, and gets back the loaded store. The xUnit collection keeps tests that share these files on
 * disk from running in parallel.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GarreNex.Models;
using GarreNex.Models.AzureApi;
using GarreNex.Store;
using GarreNex.Utils;
using Xunit;

namespace GarreNex.Tests
{
    [Collection("Kiosk")]
    public class SettingStoreTests
    {
        /// <summary>
        /// A plain URL whose absence from the saved file shows that encryption happened.
        /// </summary>
        const string RelayUrl = "http://relay.test/relay/1/on";

        /// <summary>
        /// Puts the plain URL on the first relay's webservice; a missing element along the path
        /// throws NullReferenceException.
        /// </summary>
        static void PlainRelay(XElement root) =>
            root.Element("OpenRelays")!.Element("OpenRelay")!.Element("webservice")!.SetAttributeValue("url", RelayUrl);

        [Fact]
        public async Task GoodFilesLoadAndAPlainRelayUrlIsStoredEncrypted()
        {
            var store = await Kiosk.Settings(PlainRelay);

            var settings = store.AppSettings;
            Assert.Equal(RelayUrl, settings.OpenRelays[0].webservice.url);
            Assert.Equal(AzureAppTokenTypeEnum.GarreNexRegFull, settings.AzureAppTokenTypeEnum);
            Assert.Equal(DirectorySourceEnum.Teams, settings.DirectoryLookupConnectionEnum);
            Assert.Equal(PreRegisterListEnum.FromTenant, settings.PreRegisterListEnum);
            Assert.Equal("open OR door", settings.chatsub_relaycommand_filter);
            Assert.Equal(RegistrationFieldTypeEnum.DirLookup, settings.RegistrationFields.Single(f => f.name == "PersonToVisit").TypeEnum);
            Assert.Equal("/images/home_register.png", store.InterfaceSettings.SelectedLayoutHomePageButtonGroup.getLayoutObject("HomePagePreRegisterButton").iconPath);

            // After loading, the store has rewritten the settings file, so the raw text shows what
            // it persisted.
            string file = File.ReadAllText(DataValues.SettingsFilePath);
            Assert.DoesNotContain(RelayUrl, file);
            Assert.Contains("url=\"" + DataValues.prefixEncryptedOutput, file);

            // A fresh store reading the rewritten file must decrypt back to the same URL, proving
            // the round trip.
            var again = new SettingStore();
            await again.init();
            Assert.Equal(RelayUrl, again.AppSettings.OpenRelays[0].webservice.url);
        }

        /// <summary>
        /// Each row names the file to edit, the edit, and a fragment the exception message must
        /// contain.
        /// </summary>
        public static TheoryData<string, Action<XElement>, string> RejectedFiles => new()
        {
            { "settings", r => r.Element("tenant")!.Value = "contoso.com", "Tenant cannot be domain type" },
            { "settings", r => r.Element("locationDescription")!.Value = "desk@lobby", "locationDescription cannot contain '@'" },
            { "settings", r => Field(r, "FirstName").Remove(), "must have one field name = FirstName" },
            { "settings", r => Field(r, "Company").SetAttributeValue("name", "Email"), "'name' value must be unique" },
            { "settings", r => Field(r, "Company").SetAttributeValue("id", "1"), "'id' value must be unique" },
            { "settings", r => Field(r, "Company").SetAttributeValue("type", "date"), "your input is date" },
            { "settings", r => Field(r, "NDA").SetAttributeValue("sourcefile", " "), "sourcefile is needed" },
            { "settings", r => Field(r, "Company").SetAttributeValue("type", "dirLookup"), "more than 1 field which has 'dirLookup'" },
            { "settings", r => r.Element("PreRegList")!.Value = "", "needs <PreRegList>" },
            { "settings", r => r.Descendants("opencommand").First().Value = "12", "Open command cannot be only numeric pattern" },
            { "interface", r => r.Element("HomePageButtonGroupLayout_default")!.Element("HomePageInfoButton")!.SetAttributeValue("color2", null), "in interface.xml is incorrect" },
        };

        /// <summary>
        /// Single throws unless exactly one Field has this name, so each row targets one existing
        /// field.
        /// </summary>
        static XElement Field(XElement root, string name) =>
            root.Element("RegistrationFields")!.Elements("Field").Single(f => (string?)f.Attribute("name") == name);

        [Theory]
        [MemberData(nameof(RejectedFiles))]
        public async Task AFileBreakingARuleIsRejectedAndNotRewritten(string file, Action<XElement> edit, string message)
        {
            // Settings edits run after PlainRelay, so the relay URL is still plain when a rule
            // fails.
            var ex = await Assert.ThrowsAsync<GarreNexException>(() =>
                file == "settings" ? Kiosk.Settings(r => { PlainRelay(r); edit(r); }) : Kiosk.Settings(PlainRelay, edit));
            Assert.Contains(message, ex.Message);
            // The rejected settings file must still hold the plain URL, showing it was not
            // rewritten.
            if (file == "settings")
                Assert.Contains(RelayUrl, File.ReadAllText(DataValues.SettingsFilePath));
        }
    }
}
