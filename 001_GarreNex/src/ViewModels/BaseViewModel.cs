/*
 * Base view model that resolves the shared setting and language stores from the service provider
 * and exposes them as observable properties.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GarreNex.Store;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GarreNex.ViewModels
{
    public partial class BaseViewModel : ObservableObject
    {
        [ObservableProperty]
        SettingStore _settingStore;
        [ObservableProperty]
        LanguageStore _languageStore;
        public string Name { get; set; }
        public BaseViewModel(IServiceProvider serviceProvider)
        {
             // Writing the fields directly skips the generated setters, so no change notification
             // fires here; a missing registration makes GetRequiredService throw.
             _settingStore = serviceProvider.GetRequiredService<SettingStore>();
            _languageStore = serviceProvider.GetRequiredService<LanguageStore>();
        }
        /// <summary>
        /// Does nothing by default; subclasses override it to release their own resources.
        /// </summary>
        public virtual void Dispose()
        { }
    }
}
