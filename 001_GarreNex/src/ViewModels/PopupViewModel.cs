/*
 * Holds the text, icon and button state for a modal popup, all set in the constructor. The Close
 * command goes to one of two navigation services taken from the service provider. It uses the
 * modal-closing one normally and the app-exit one when the popup was built with showExit true. The
 * icon type picks an image path for Checkout and Alert. Any other value, Loading included, leaves
 * IconSource unset and raises IsShowLoading instead.
 */
using System;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using GarreNex.Services;

namespace GarreNex.ViewModels
{
    public partial class PopupViewModel : BaseViewModel
    {

        [ObservableProperty]
        private string _iconSource;

        [ObservableProperty]
        private string _header;

        [ObservableProperty]
        private string _detail;

        [ObservableProperty]
        private string _closeButtonText;

        /// <summary>
        /// These are plain fields rather than observable properties, so changing them after
        /// construction raises no change notification.
        /// </summary>
        public bool IsShowLoading;
        public bool IsShowCloseButton;

        private bool _isCloseKillApp;

        private CloseModalNavigationService _closeModalNavigationService;
        private ExitAppNavigationService _exitAppNavigationService;

        [RelayCommand]
        public void Close()
        {
            if (!_isCloseKillApp)
            {
                _closeModalNavigationService.Navigate();
            }
            else
            {
                _exitAppNavigationService.Navigate();
            }
        }

        public enum PopupIconType
        {
            Checkout,
            Alert,
            Loading
        }

        public PopupViewModel(IServiceProvider serviceProvider, string header, string detail, PopupIconType iconType, bool showReload = false, bool showExit = false, string continueText = "Close") : base(serviceProvider)
        {
            Header = header;
            Detail = detail;
            CloseButtonText = continueText;

            // GetRequiredService throws if either service is unregistered, so construction fails
            // before any command can run.
            _closeModalNavigationService = serviceProvider.GetRequiredService<CloseModalNavigationService>();
            _exitAppNavigationService = serviceProvider.GetRequiredService<ExitAppNavigationService>();

            _isCloseKillApp = showExit;

            switch (iconType)
            {
                case PopupIconType.Checkout:
                    IconSource = "/images/popup_checkout.png";
                    break;
                case PopupIconType.Alert:
                    IconSource = "/images/popup_alert.png";
                    break;
                default:
                    IsShowLoading = true;
                    break;
            }
            // This flag follows showReload and is independent of showExit, so an exit popup keeps
            // IsShowCloseButton false unless showReload is also passed.
            IsShowCloseButton = showReload;  
        }
    }
}
