/*
 * Shows the current language label in the header and replaces it whenever LanguageStore raises
 * NewLanguageSelected. Dispose unsubscribes, so the store no longer holds this view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GarreNex.Store;
using System;
using System.Diagnostics.CodeAnalysis;

namespace GarreNex.ViewModels
{
    public partial class HeaderViewModel : BaseViewModel
    {
        [ObservableProperty]
        string _languageText;

        public HeaderViewModel(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // A null CurrentLanguage leaves the text null.
            LanguageText = LanguageStore.CurrentLanguage?.label;
            LanguageStore.NewLanguageSelected += _languageStore_NewLanguageSelected;
        }

        private void _languageStore_NewLanguageSelected(string newLang)
        {
            // Takes whatever string the event passes.
            LanguageText = newLang;
        }

        public override void Dispose()
        {
            LanguageStore.NewLanguageSelected -= _languageStore_NewLanguageSelected;
            base.Dispose();
        }
    }
}
