using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using GarreNex.Store;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>Tests that use the kiosk's data folder run one at a time.</summary>
    [CollectionDefinition("Kiosk", DisableParallelization = true)]
    public class KioskCollection { }

    /// <summary>Lays the sample files of FilesToInstall into the kiosk's data folder, as an installation does.</summary>
    public static class Kiosk
    {
        public static void Install(Action<XElement>? settings = null, Action<XElement>? interfaceSettings = null)
        {
            Directory.CreateDirectory(DataValues.ProgramDataFilePath);
            foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, DataValues.debugFileToCopyFolder)))
                File.Copy(file, Path.Combine(DataValues.ProgramDataFilePath, Path.GetFileName(file)), true);
            if (settings != null) Edit(DataValues.SettingsFilePath, settings);
            if (interfaceSettings != null) Edit(DataValues.InterfaceFilePath, interfaceSettings);
        }

        public static void Edit(string path, Action<XElement> edit)
        {
            var document = XDocument.Load(path);
            edit(document.Root!);
            document.Save(path);
        }

        public static async Task<SettingStore> Settings(Action<XElement>? settings = null, Action<XElement>? interfaceSettings = null)
        {
            Install(settings, interfaceSettings);
            var store = new SettingStore();
            await store.init();
            return store;
        }

        /// <summary>The app's own container, with the settings' first language selected as the app does at start.</summary>
        public static async Task<ServiceProvider> Services(Action<XElement>? settings = null, Action<XElement>? interfaceSettings = null)
        {
            var store = await Settings(settings, interfaceSettings);
            var services = App.ConfigureServices(null!, store);
            services.GetRequiredService<LanguageStore>().ChangeLanguage(store.AppSettings.Languages[0]);
            return services;
        }
    }
}
