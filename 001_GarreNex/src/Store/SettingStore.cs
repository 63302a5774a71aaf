/*
 * Loads the application settings and interface settings from their XML files, derives enum and
 * flag values from raw strings, and enforces configuration rules by throwing GarreNexException.
 * init reads both files in parallel and publishes them through AppSettings and InterfaceSettings,
 * which stay null until it finishes. readSettings decrypts relay web service urls, chooses the
 * Azure app token type, builds the chat relay command filter and validates registration fields;
 * when any url was stored in plain text, it has rewriteSettingsFile save an encrypted copy.
 * readInterfaceSettings normalises the intro video path, selects a home-page button layout and
 * prepares the on-screen keyboard.
 */
using GarreNex.ViewModels;
using GarreNex.Models;
using GarreNex.Models.AzureApi;
using GarreNex.Utils;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.Store
{
    public class SettingStore
    {
        /// <summary>
        /// The same value is passed to both Crypto.EncryptStringAES and Crypto.DecryptStringAES for
        /// relay urls, so files written with it must be read back with it.
        /// </summary>
        string settingsSecret = "SETTINGS_ENCRYPTION_KEY_PLACEHOLDER";
        private AppSettings _appSettings;
        public AppSettings AppSettings => _appSettings;

        private InterfaceSettings _interfaceSettings;
        public InterfaceSettings InterfaceSettings => _interfaceSettings;


        /// <summary>
        /// Runs both readers on the thread pool and awaits them together. If either throws, the
        /// await rethrows and neither property is assigned, because the assignments come after
        /// WhenAll; awaiting the finished tasks afterwards only retrieves their results.
        /// </summary>
        public async Task init()
        {
            var readSettingsTask = Task.Run(readSettings);
            var readInterfaceSettingsTask = Task.Run(readInterfaceSettings);
            await Task.WhenAll(readSettingsTask, readInterfaceSettingsTask);
            _appSettings = await readSettingsTask;
            _interfaceSettings = await readInterfaceSettingsTask;
        }

        /// <summary>
        /// Chooses the token type by priority: registration wins over directory search, which wins
        /// over the contacts-only check. Example: with ShowRegistration false, ShowSearchDir true
        /// and a local source, the local directory is loaded and the ACS-user lookup type is chosen
        /// only if some contact lacks a userId; otherwise the type is None.
        /// </summary>
        private void setAppTokenType(AppSettings settings)
        {
            if (settings.ShowRegistration)
            {
                if (settings.isSharepointSelectedSitePermission)
                {
                    settings.AzureAppTokenTypeEnum = AzureAppTokenTypeEnum.GarreNexRegLimitCollection;
                }
                else
                {
                    settings.AzureAppTokenTypeEnum = AzureAppTokenTypeEnum.GarreNexRegFull;
                }
            }
            else if (settings.ShowSearchDir)
            {
                if (settings.DirectoryLookupConnectionEnum == DirectorySourceEnum.Local)
                {
                    // The local directory is loaded here, and only on this branch, because the
                    // check below reads CustLocalDirectory when isCheckLocalDirLookup is true.
                    settings.CustLocalDirectory = readLocalDir();
                    bool isNeedAppToken = checkACSUserNeedAppToken(settings, isCheckLocalDirLookup: true);
                    if (isNeedAppToken)
                    {
                        settings.AzureAppTokenTypeEnum = AzureAppTokenTypeEnum.GarreNexLookUp_OnlyACSUser;
                    }
                    else
                    {
                        settings.AzureAppTokenTypeEnum = AzureAppTokenTypeEnum.None;
                    }
                }
                else
                {
                    settings.AzureAppTokenTypeEnum = AzureAppTokenTypeEnum.GarreNexLookUp_ACSUser_Directory;
                }
            }
            else
            {
                bool isNeedAppToken = checkACSUserNeedAppToken(settings, isCheckLocalDirLookup: false);
                if (isNeedAppToken)
                {
                    settings.AzureAppTokenTypeEnum = AzureAppTokenTypeEnum.GarreNexLookUp_OnlyACSUser;
                }
                else
                {
                    settings.AzureAppTokenTypeEnum = AzureAppTokenTypeEnum.None;
                }
            }
        }
        /// <summary>
        /// Returns true when any contact in any SettingContacts group has a null or empty userId.
        /// Local directory contacts are examined only when isCheckLocalDirLookup is true, which
        /// needs CustLocalDirectory loaded. Example: groups whose contacts all have ids, plus one
        /// local contact without an id, give false unless the flag is set.
        /// </summary>
        public bool checkACSUserNeedAppToken(AppSettings settings, bool isCheckLocalDirLookup)
        {
            RootVideoContact? rootContact = settings.SettingContacts.FirstOrDefault(root => root.videoContacts.FirstOrDefault(contact => string.IsNullOrEmpty(contact.userId)) != null);
            if (rootContact != null) return true;
            if (!isCheckLocalDirLookup) return false;

            VideoContact? localCont = settings.CustLocalDirectory.videoContacts.FirstOrDefault(ct => string.IsNullOrEmpty(ct.userId));
            if (localCont != null) return true;
            return false;
        }

        /// <summary>
        /// Re-reads the file from disk instead of saving the in-memory object, whose urls are
        /// already decrypted and whose other fields have been rewritten, so only url encryption
        /// changes what is stored. Urls that already carry the encrypted prefix are left alone.
        /// </summary>
        private void rewriteSettingsFile()
        {
            AppSettings appSettings = XMLManagement<AppSettings>.ReadFromXML(DataValues.SettingsFilePath);
            foreach (OpenRelay openrelay in appSettings.OpenRelays)
            {
                if (!openrelay.webservice.url.StartsWith(DataValues.prefixEncryptedOutput))
                {
                    openrelay.webservice.url = Crypto.EncryptStringAES(openrelay.webservice.url, settingsSecret, DataValues.prefixEncryptedOutput);
                }
            }
            try
            {
                // Delete then save. If that fails, only a read-only file is handled: it is made
                // writable and written again. Any other failure is wrapped in GarreNexException.
                File.Delete(DataValues.SettingsFilePath);
                XMLManagement<AppSettings>.SaveToXML(DataValues.SettingsFilePath, appSettings);
            }
            catch (Exception ex)
            {
                FileAttributes attrs = File.GetAttributes(DataValues.SettingsFilePath);
                if ((attrs & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attrs = attrs & ~FileAttributes.ReadOnly;
                    File.SetAttributes(DataValues.SettingsFilePath, attrs);
                    File.Delete(DataValues.SettingsFilePath);
                    XMLManagement<AppSettings>.SaveToXML(DataValues.SettingsFilePath, appSettings);
                    // The read-only flag is put back after writing, so the file keeps its original
                    // attribute.
                    File.SetAttributes(DataValues.SettingsFilePath, attrs | FileAttributes.ReadOnly);
                }
                else
                {
                    throw new GarreNexException("Could not save new encrypted setting file", ex);
                }
            }
        }
        /// <summary>
        /// Copies localDisplayName into displayName and detail into jobTitle for every local
        /// contact, in parallel since each step touches only its own item. It then exposes them as
        /// a VideoContact list and clears localVideoContacts, so later code reads only
        /// videoContacts.
        /// </summary>
        private LocalDirectory readLocalDir()
        {
            LocalDirectory dir = XMLManagement<LocalDirectory>.ReadFromXML(DataValues.LocalDirLookUpFilePath);
            dir.localVideoContacts.AsParallel().ForAll(eachvid =>
            {
                eachvid.displayName = eachvid.localDisplayName;
                eachvid.jobTitle = eachvid.detail;
            });

            dir.videoContacts = dir.localVideoContacts.ToList<VideoContact>();
            dir.localVideoContacts = null;
            return dir;
        }
        /// <summary>
        /// Every rule violation throws GarreNexException. A file holding plain relay urls is
        /// rewritten in encrypted form only after all checks pass.
        /// </summary>
        private AppSettings readSettings()
        {
            AppSettings appSettings = XMLManagement<AppSettings>.ReadFromXML(DataValues.SettingsFilePath);
            bool isNeedRewriteFile = false;

            // The match is exact and case-sensitive: only "teams" selects Teams, and any other
            // value, including null or "Teams", falls back to Local. This must run before
            // setAppTokenType, which reads the enum.
            if (string.Equals(appSettings.DirectoryLookupConnection, "teams"))
            {
                appSettings.DirectoryLookupConnectionEnum = DirectorySourceEnum.Teams;
            }
            else
            {
                appSettings.DirectoryLookupConnectionEnum = DirectorySourceEnum.Local;
            }

            if (!string.IsNullOrEmpty(appSettings.tenant) && FnHelpers.isStringDomain(appSettings.tenant))
            {
                throw new GarreNexException("Tenant cannot be domain type");
            }

            // Encrypted urls are decrypted in memory; a plain url is kept as is and only sets
            // isNeedRewriteFile.
            foreach (OpenRelay openrelay in appSettings.OpenRelays)
            {

                if (openrelay.webservice.url.StartsWith(DataValues.prefixEncryptedOutput))
                {
                    openrelay.webservice.url = Crypto.DecryptStringAES(openrelay.webservice.url, settingsSecret, DataValues.prefixEncryptedOutput);
                }
                else
                {
                    isNeedRewriteFile = true;
                }
            }

            appSettings.Languages.ForEach(language =>
            {
                language.ItemText = language.label;
            });

            appSettings.acsConnectionString = string.IsNullOrEmpty(appSettings.acsConnectionString) ? "1" : appSettings.acsConnectionString.Replace("endpoint=https://", "");
            appSettings.ShowRegistrationEnableCheckout = appSettings.ShowRegistration && appSettings.ShowRegistrationEnableCheckout;

            setAppTokenType(appSettings);

            // Building the filter also validates open commands, so an all-digit command aborts
            // loading here.
            appSettings.chatsub_relaycommand_filter = setChatsubFilter(appSettings);
            if (appSettings.locationDescription.Contains("@"))
            {
                throw new GarreNexException("locationDescription cannot contain '@'");
            }
            if (appSettings.ShowRegistration)
            {
                string fnameField = DataValues.fnameRegisField;
                string lnameField = DataValues.lnameRegisField;
                string emailField = DataValues.emailRegisField;
                if (appSettings.RegistrationFields == null || appSettings.RegistrationFields.Count == 0)
                {
                    throw new GarreNexException("ShowRegistration is True, <RegistrationFields> is Needed!");
                }
                if (appSettings.RegistrationFields.FirstOrDefault(x => string.IsNullOrEmpty(x.id) || string.IsNullOrEmpty(x.name) || string.IsNullOrEmpty(x.type)) != null)
                {
                    throw new GarreNexException("id,name,type must be filled in <RegistrationFields>");
                }
                // Duplicates are found by comparing distinct counts: three fields with two sharing
                // a name give two distinct names against a count of three, and loading throws.
                if (appSettings.RegistrationFields.DistinctBy(x => x.name).Count() != appSettings.RegistrationFields.Count)
                {
                    throw new GarreNexException("'name' value must be unique in <RegistrationFields>");
                }
                if (appSettings.RegistrationFields.DistinctBy(x => x.id).Count() != appSettings.RegistrationFields.Count)
                {
                    throw new GarreNexException("'id' value must be unique in <RegistrationFields>");
                }

                // Each of the first-name, last-name and e-mail field names from DataValues must be
                // present; uniqueness was already enforced above.
                if (appSettings.RegistrationFields.Find(x => (x.name == fnameField)) == null)
                {
                    throw new GarreNexException("<RegistrationFields> must have one field name = " + fnameField);
                }

                if (appSettings.RegistrationFields.Find(x => (x.name == lnameField)) == null)
                {
                    throw new GarreNexException("<RegistrationFields> must have one field name = " + lnameField);
                }

                if (appSettings.RegistrationFields.Find(x => (x.name == emailField)) == null)
                {
                    throw new GarreNexException("<RegistrationFields> must have one field name = " + emailField);
                }


                foreach (RegistrationField regField in appSettings.RegistrationFields)
                {
                    // The emptiness check above guarantees that type is not null, which the
                    // dictionary lookup needs. An unrecognised type yields the enum's default
                    // value, and the field is rejected when the result is None.
                    RegistrationFieldTypeEnum regType = DataValues.RegistrationFieldPairValue.GetValueOrDefault(regField.type);
                    if (regType == RegistrationFieldTypeEnum.None)
                    {
                        throw new GarreNexException("type in <RegistrationFields> must be [" + String.Join(", ", DataValues.RegistrationFieldPairValue.Keys) + "] your input is " + regField.type);
                    }
                    if (regType == RegistrationFieldTypeEnum.Document)
                    {
                        if (string.IsNullOrEmpty(regField.sourcefile) || string.IsNullOrWhiteSpace(regField.sourcefile))
                        {
                            throw new GarreNexException("sourcefile is needed in <RegistrationFields> for field type = " + regField.type);
                        }
                    }
                    regField.TypeEnum = regType;

                    // Document and DirLookup fields are clicked rather than typed into, so their
                    // textbox is disabled; only Document fields show the radio buttons.
                    regField.IsFieldClickableType = regType == RegistrationFieldTypeEnum.Document ||
                                                    regType == RegistrationFieldTypeEnum.DirLookup;
                    regField.IsShowRadioButtonField = regType == RegistrationFieldTypeEnum.Document;
                    regField.IsFieldTextboxEnabled = !regField.IsFieldClickableType;

                }

                // Counted after the loop because TypeEnum is only set inside it; at most one
                // DirLookup field is allowed.
                if (appSettings.RegistrationFields.Count(f => f.TypeEnum == RegistrationFieldTypeEnum.DirLookup) > 1)
                {
                    throw new GarreNexException("There is more than 1 field which has 'dirLookup' type in <RegistrationFields>");
                }

                // The value is compared case-insensitively: "FromQR" and "fromqr" both select
                // FromQR, while any other or empty value turns pre-registration off.
                if (!string.IsNullOrEmpty(appSettings.VisitorPreReg))
                {
                    if (appSettings.VisitorPreReg.ToLower() == "fromtenant")
                    {
                        appSettings.PreRegisterListEnum = PreRegisterListEnum.FromTenant;
                    } 
                    else if (appSettings.VisitorPreReg.ToLower() == "fromqr")
                    {
                        appSettings.PreRegisterListEnum = PreRegisterListEnum.FromQR;
                    } 
                    else
                    {
                        appSettings.PreRegisterListEnum = PreRegisterListEnum.False;
                    }
                } 
                else
                {
                    appSettings.PreRegisterListEnum = PreRegisterListEnum.False;
                }
                if(appSettings.PreRegisterListEnum!= PreRegisterListEnum.False && !appSettings.ShowRegistration)
                {
                    throw new GarreNexException("Pre-Registration Feature needs <ShowRegistration> true");
                }
                // An enabled pre-registration mode needs a PreRegList value naming its list.
                if (appSettings.PreRegisterListEnum != PreRegisterListEnum.False && string.IsNullOrEmpty(appSettings.PreRegList))
                {
                    throw new GarreNexException("Pre-Registration Feature needs <PreRegList> SharePointListName value");
                }
            }

            if (isNeedRewriteFile)
            {
                rewriteSettingsFile();
            }
            return appSettings;
        }

        /// <summary>
        /// Picks the home-page button layout: "calteno" (any case), otherwise the default layout.
        /// </summary>
        private InterfaceSettings readInterfaceSettings()
        {
            InterfaceSettings interfaceSettings = XMLManagement<InterfaceSettings>.ReadFromXML(DataValues.InterfaceFilePath);

            // Removes a single leading slash or backslash, so "/intro.mp4" becomes "intro.mp4"
            // while "//intro.mp4" keeps one slash.
            if (interfaceSettings.HomePageVideoIntro.StartsWith("/") || interfaceSettings.HomePageVideoIntro.StartsWith("\\"))
            {
                interfaceSettings.HomePageVideoIntro = interfaceSettings.HomePageVideoIntro.Remove(0, 1);
            }
            if (interfaceSettings.HomePageButtonGroupLayoutName.ToLower() == "calteno")
            {
                interfaceSettings.HomePageButtonGroupLayout_calteno.isAnyElementHasNullOrEmpty();
                interfaceSettings.SelectedLayoutHomePageButtonGroup = interfaceSettings.HomePageButtonGroupLayout_calteno;
            }else
            {
                // For the default layout, each button without an icon path gets a bundled image;
                // register and pre-register share the same image.
                HomePageButtonDefaultGroup deflt = interfaceSettings.HomePageButtonGroupLayout_default;
                if (string.IsNullOrEmpty(deflt.HomePageRegisterButton.iconPath))
                {
                    assignHomePageDefaultIcon(@"/images/home_register.png", deflt.HomePageRegisterButton);
                }
                if (string.IsNullOrEmpty(deflt.HomePageCheckoutButton.iconPath))
                {
                    assignHomePageDefaultIcon(@"/images/home_checkout.png", deflt.HomePageCheckoutButton);
                }
                if (string.IsNullOrEmpty(deflt.HomePageInfoButton.iconPath))
                {
                    assignHomePageDefaultIcon(@"/images/home_info.png", deflt.HomePageInfoButton);
                }
                if (string.IsNullOrEmpty(deflt.HomePageLookupButton.iconPath))
                {
                    assignHomePageDefaultIcon(@"/images/home_dirlookup.png", deflt.HomePageLookupButton);
                }
                if (string.IsNullOrEmpty(deflt.HomePageReceptionButton.iconPath))
                {
                    assignHomePageDefaultIcon(@"/images/home_reception.png", deflt.HomePageReceptionButton);
                }
                if (string.IsNullOrEmpty(deflt.HomePagePreRegisterButton.iconPath))
                {
                    assignHomePageDefaultIcon(@"/images/home_register.png", deflt.HomePagePreRegisterButton);
                }

                deflt.isAnyElementHasNullOrEmpty();
                interfaceSettings.SelectedLayoutHomePageButtonGroup = deflt;
            }

            // readInterfaceSettings runs through Task.Run in init, so this keyboard setup happens
            // on a thread-pool thread.
            OnScreenKeyboard.Instance.initDefaultKeyboardOffset(interfaceSettings.OSKKeyboard);

            return interfaceSettings;
        }
        /// <summary>
        /// Assigns only when the button object exists; a null button is left untouched.
        /// </summary>
        private void assignHomePageDefaultIcon(string iconPath, HomePageButtonDefaultLayout hp)
        {
            if(hp!= null)
            {
                hp.iconPath = iconPath;
            }
        }

        /// <summary>
        /// Collects the distinct non-numeric words of every relay open command, in first-seen
        /// order, and joins them with " OR ". Example: the commands "open 12" and "door open 3"
        /// give "open" and then "door", so the result is "open OR door". With no usable words the
        /// result is empty.
        /// </summary>
        private string setChatsubFilter(AppSettings appSettings)
        {
            List<string> realCommand = new();
            for (int i = 0; i < appSettings.OpenRelays.Count; i++)
            {
                OpenRelay openRelay = appSettings.OpenRelays[i];
                for (int j = 0; j < openRelay.OpenCommands.Count; j++)
                {
                    string command = openRelay.OpenCommands[j].Trim();
                    if (!string.IsNullOrEmpty(command))
                    {
                        // Only a command made purely of digits is rejected; "12 34" passes this
                        // check because of the space, then contributes no words.
                        if (command.All(c => c >= '0' && c <= '9'))
                        {
                            throw new GarreNexException("Open command cannot be only numeric pattern");
                        }
                        //trim command minus number to see if another pattern(non numeric) exist
                        string cmdMinusNum = System.Text.RegularExpressions.Regex.Replace(command, @"[\d]", "").Trim();
                        // A null separator splits on whitespace. Removing digits can leave double
                        // spaces, as in "a 1 b" becoming "a  b", and the empty pieces this
                        // produces are skipped below.
                        string[] splitCmds = cmdMinusNum.Split((char[])null);
                        foreach (string s in splitCmds)
                        {
                            if (!string.IsNullOrEmpty(s))
                            {
                                if (!realCommand.Contains(s))
                                {
                                    realCommand.Add(s);
                                }
                            }
                        }
                    }
                }
            }
            return string.Join(" OR ", realCommand);
        }
    }
}
