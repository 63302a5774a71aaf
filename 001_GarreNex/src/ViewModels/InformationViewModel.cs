/*
 * Backs an information page: at construction it reads the ShowInformation setting once and parses
 * it as an absolute URI for the web view. GoHome hands control to the injected back-navigation
 * service.
 */
using System;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using GarreNex.Services;
using GarreNex.Utils;

namespace GarreNex.ViewModels
{
    public partial class InformationViewModel : BaseViewModel
    {
        private readonly BackNavigationService _homeNavigationService;

        [ObservableProperty]
        private Uri _webviewUri;

        public InformationViewModel(IServiceProvider serviceProvider, BackNavigationService homeNavigationService) : base(serviceProvider)
        {
            _homeNavigationService = homeNavigationService;

            // On a relative, malformed or null setting, TryCreate returns false and leaves
            // uriResult null, so WebviewUri becomes null rather than throwing.
            Uri.TryCreate(SettingStore.AppSettings.ShowInformation, UriKind.Absolute, out var uriResult);
            WebviewUri = uriResult;
        }

        [RelayCommand]
        public void GoHome()
        {
            _homeNavigationService.Navigate();
        }

        ~InformationViewModel()
        {
            LoggingManager.log.Debug("~InformationViewModel");
        }
    }
}
