/*
 * Keeps the active language and its parsed language file, and loads and checks a new file whenever
 * the current language changes. Setting CurrentLanguage, directly or through ChangeLanguage, runs
 * the generated change hook, which calls reloadLangDoc. On success the file's texts are copied
 * into the shared settings objects held by SettingStore, and NewLanguageSelected fires with the
 * language label. On failure the previous language is kept and NewLanguageSelectedError reports
 * the message; on the very first load there is no previous language, so the error is thrown
 * instead.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GarreNex.Models;
using GarreNex.Utils;
using System.IO;
using System;
using System.Linq;

namespace GarreNex.Store
{
    public partial class LanguageStore : ObservableObject
    {
        /// <summary>
        /// Set through the generated CurrentLanguage property so that OnCurrentLanguageChanged runs
        /// on every change.
        /// </summary>
        [ObservableProperty]
        private LanguageSettings _currentLanguage;

        /// <summary>
        /// Replaced only after a file passes every check in reloadLangDoc, so it always matches the
        /// last accepted language.
        /// </summary>
        [ObservableProperty]
        private LanguageFileElements _currentLanguageFileElements;

        public event Action<string>? NewLanguageSelected;
        public event Action<string>? NewLanguageSelectedError;

        private readonly SettingStore _settingStore;

        public LanguageStore(SettingStore settingStore)
        {
            this._settingStore = settingStore;
        }

        [RelayCommand]
        public void ChangeLanguage(LanguageSettings value)
        {
            CurrentLanguage = value;
        }

        /// <summary>
        /// The generated setter calls this after the backing field already holds newValue, so a
        /// failed load has to undo that assignment here.
        /// </summary>
        partial void OnCurrentLanguageChanged(LanguageSettings oldValue, LanguageSettings newValue)
        {
            if (reloadLangDoc(newValue, out string error))
            {
                NewLanguageSelected?.Invoke(newValue.label);
                return;
            }

            if (oldValue is not null)
            {
                NewLanguageSelectedError?.Invoke(error);
                // Writing the backing field rather than the property restores the old language
                // without re-entering this hook and reloading the old file.
                _currentLanguage = oldValue;
                return;
            }

            throw new GarreNexException(error);
        }

        /// <summary>
        /// Validates the file against the current settings and stops at the first mismatch,
        /// returning false with a message; the settings objects and CurrentLanguageFileElements are
        /// changed only after every check passes.
        /// </summary>
        private bool reloadLangDoc(LanguageSettings value,out string error)
        {
            error = string.Empty;
            string filename = Path.Combine(DataValues.ProgramDataFilePath, value.file);

            // Any read failure returns from the catch, so newDoc is never null past this block.
            LanguageFileElements newDoc=null;
            try
            {
                newDoc = XMLManagement<LanguageFileElements>.ReadFromXML(filename);
            }
            catch (Exception ex)
            {
                error = "Could not load language file. " + ex.Message;
                return false;
            }

            // The counts must match before the index loop runs. For example, settings indexes
            // 1,2,3 and file indexes 1,2,2 pass this check, but index 3 is not found below and the
            // file is rejected.
            if (newDoc.SettingContacts.Count() != _settingStore.AppSettings.SettingContacts.Count())
            {
                error = "<SettingContacts> length in language file (" + value.file + ") != <Contacts> length in settings file";
                return false;
            }

            var newContacts = newDoc.SettingContacts;
            foreach (var item in _settingStore.AppSettings.SettingContacts)
            {
                // Only the file's index is trimmed; the settings index is compared exactly as
                // stored, so a settings value with spaces never matches.
                var newContact = newContacts.FirstOrDefault(xx => xx.index.Trim() == item.index);
                if (newContact is null)
                {
                    error = "<SettingContacts> index value in language file does not match <Contacts> index value in settings file";
                    return false;
                }
            }

            // Registration fields are checked and copied only when registration is shown, so files
            // without <RegistrationFields> are accepted otherwise.
            if (_settingStore.AppSettings.ShowRegistration)
            {
                if (newDoc.RegistrationFieldsInLangFile == null || newDoc.RegistrationFieldsInLangFile.Count == 0)
                {
                    error = "<RegistrationFields> in " + value.file + " does not exist";
                    return false;
                }

                if (newDoc.RegistrationFieldsInLangFile.Count != _settingStore.AppSettings.RegistrationFields.Count)
                {
                    error = "<RegistrationFields> length in language file (" + value.file + ") != <RegistrationFields> length in settings file";
                    return false;
                }

                foreach (var item in _settingStore.AppSettings.RegistrationFields)
                {
                    var newField = newDoc.RegistrationFieldsInLangFile.FirstOrDefault(xx => xx.id.Trim() == item.id);
                    if (newField is null)
                    {
                        error = "<RegistrationFields> id value in language file (" + value.file + ") does not match <RegistrationFields> id value in settings file";
                        return false;
                    }
                }
               
            }

            // Texts are written only once the whole file is accepted.
            foreach (var item in _settingStore.AppSettings.SettingContacts)
                item.textButton = newContacts.First(xx => xx.index.Trim() == item.index).text;
            // Each First call below cannot fail, because the same id was found during validation
            // under the same flag.
            if (_settingStore.AppSettings.ShowRegistration)
                foreach (var item in _settingStore.AppSettings.RegistrationFields)
                    item.Label = newDoc.RegistrationFieldsInLangFile.First(xx => xx.id.Trim() == item.id).label;

            // The code comes from the selected LanguageSettings entry and overwrites whatever the
            // file holds.
            newDoc.code = value.code;
            // Assigned last, so listeners reacting to the change already see the updated button
            // texts and labels.
            CurrentLanguageFileElements = newDoc;
            return true;
            
        }
    }
}
