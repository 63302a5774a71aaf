/*
 * Keeps the current language state and the list of flag icons. GetCultureInfoObject stores the
 * requested code and its translation document in the public static fields that TranslationSource
 * reads, and caches one CultureInfo per code. Flags builds, once, the list of language codes whose
 * flag image exists on disk.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace GarreNex
{


    public static class LanguageManager
    {
        private static Dictionary<string, CultureInfo> _cdict = new Dictionary<string, CultureInfo>();

        public static CultureInfo GetCultureInfoObject(string LanguageCode)
        {
            // Both fields are set before any CultureInfo is built, so they change even when the
            // constructor throws on an unknown code. With no LanguageSettings entry for the code,
            // CurrentLangDoc becomes null.
            CurrentCultureCode = LanguageCode;
            CurrentLangDoc = Switcher.pageSwitcher.Settings.LanguageSettings.FirstOrDefault(x => x.code == LanguageCode)?.doc;
            if (_cdict.TryGetValue(LanguageCode, out var cInfo))
            {
                return cInfo;
            }
            else
            {
                cInfo = new CultureInfo(LanguageCode);
                _cdict.Add(LanguageCode, cInfo);
                return cInfo;
            }
        }

        private static List<Flag> _flags;
        public static List<Flag> Flags
        {
            get
            {
                // Flags is built on first access and never rebuilt, so later changes to
                // LanguageSettings do not show up in it.
                if (_flags == null)
                {
                    _flags = new List<Flag>();

                    for (var i = 0; i < Switcher.pageSwitcher.Settings.LanguageSettings.Count; i++)
                    {
                        var path = Switcher.pageSwitcher.Settings.LanguageSettings[i].flag;
                        if(path is null)
                        {
                            continue;
                        }
                        // Dropping a leading slash or backslash makes Path.GetFullPath resolve the
                        // path against the current directory, so "/flags/en.png" becomes
                        // flags/en.png under it. Entries with no flag or a missing file get no
                        // Flag.
                        if (path.StartsWith("\\") || path.StartsWith("/"))
                        {
                            path = path.Substring(1);
                        }
                        path = Path.GetFullPath(path);
                        if (File.Exists(path))
                        {
                            _flags.Add(new Flag(path, Switcher.pageSwitcher.Settings.LanguageSettings[i].code));
                        }
                    }
                }

                return _flags;
            }
        }

        public static string CurrentCultureCode = "";
        public static XDocument CurrentLangDoc = null;
    }

    public class Flag
    {
        public string IconPath { get; set; }
        public string FlagName { get; set; }

        public Flag(string FlagIconPath, string FlagName)
        {
            this.IconPath = FlagIconPath;
            this.FlagName = FlagName;
        }

    }
}
