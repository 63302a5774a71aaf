/*
 * Builds the home screen's menu of buttons from app and interface settings, keeps their captions
 * matched to the current language, and sends each button press to a navigation service or to a
 * call started through CallChatManager. The constructor works in a fixed order: it subscribes to
 * language changes, decides whether an intro video is shown, fills HomeSelectionItems, and only
 * then writes captions onto the items it created. Contact buttons are always added after the fixed
 * buttons, and assignLangToButton depends on that order when it maps contact texts onto the end of
 * the collection. Bool messages switch the menu buttons on or off, and Dispose removes both
 * subscriptions.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GarreNex.AzureAPI;
using GarreNex.AzureAPI.ACS;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Windows.Media.Core;
using Windows.System;
using Windows.UI;
using GarreNex.Models;
using GarreNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WinRT;
using System.IO;

namespace GarreNex.ViewModels
{
    public partial class HomeViewModel : BaseViewModel, IRecipient<ValueChangedMessage<bool>>, IDirLookupAlertViewModel
    {

        /// <summary>
        /// Each ObservableProperty field produces a public property that raises change
        /// notifications for bindings. The grid values start at zero or null.
        /// </summary>
        [ObservableProperty]
        private int _grdMainLayoutRowDefCount = 0;

        [ObservableProperty]
        private int _grdMainLayoutColDefCount = 0;

        [ObservableProperty]
        private string? _grdMainLayoutStarRows;

        [ObservableProperty]
        private string? _grdMainLayoutStarCols;

        [ObservableProperty]
        private int _grdMainLayoutScrollSectionRowIndex = 0;

        [ObservableProperty]
        private int _grdMainLayoutScrollSectionColIndex = 0;

        [ObservableProperty]
        private double _grdPanelMenuWidth = 0;

        [ObservableProperty]
        private bool _isDefaultMenuLayout;

        /// <summary>
        /// Set by setMediaIntro, so it is true only when the configured intro video file exists.
        /// </summary>
        [ObservableProperty]
        private bool _isMediaIntroVideo;

        [ObservableProperty]
        private double _mediaIntroWidth = 0;

        [ObservableProperty]
        private double _mediaIntroHeight = 0;

        /// <summary>
        /// Set only by Receive, from the bool carried in the incoming message.
        /// </summary>
        [ObservableProperty]
        private bool _isMenuButtonEnabled;

        /// <summary>
        /// The order is significant: fixed buttons come first and contact buttons last.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<HomeSelectionItem> _homeSelectionItems;

        /// <summary>
        /// Each of these stays null when its setting does not create the button, which is why
        /// assignLangToButton checks each one before use.
        /// </summary>
        public MenuHomeSelectionItem registerItem;
        public MenuHomeSelectionItem checkoutItem;
        public MenuHomeSelectionItem infoItem;
        public MenuHomeSelectionItem lookupItem;
        public MenuHomeSelectionItem preRegisterItem;

        public RelayCommand<VideoContact> SelectContactCommand { get; set; }
        public RelayCommand<string> OnSearchTypingCommand { get; set; }

        private INavigationService _checkoutNavigationService;
        private INavigationService _informationNavigationService;
        private DirLookUpNavigationService _dirLookUpNavigationService;
        private LayoutParamNavigationService<CallViewModel> _callNavigationService;
        private LayoutParamNavigationService<RegistrationViewModel> _registrationNavigationService;
        private IServiceProvider _serviceProvider;
        private CallChatManager _callChatManager;

        public HomeViewModel(IServiceProvider serviceProvider,
            INavigationService callNavigationService,
            DirLookUpNavigationService dirLookUpNavigationService,
            INavigationService registrationNavigationService,
            INavigationService checkoutNavigationService,
            INavigationService informationNavigationService) : base(serviceProvider)
        {

            // These casts return the layout-aware services. The registration service is later
            // navigated with a bool that selects pre-registration.
            _callNavigationService = callNavigationService as LayoutParamNavigationService<CallViewModel>;
            _dirLookUpNavigationService = dirLookUpNavigationService;
            _registrationNavigationService = registrationNavigationService as LayoutParamNavigationService<RegistrationViewModel>;
            _serviceProvider = serviceProvider;
            _checkoutNavigationService = checkoutNavigationService;
            _informationNavigationService = informationNavigationService;

            // The event is static, so the store keeps a reference to this instance until Dispose
            // removes the handler.
            LanguageStore.NewLanguageSelected += _languageStore_NewLanguageSelected;

            setMediaIntro();
            createSelectionMenu();
            // The first language was chosen before home existed, so its texts are set here once.
            assignLangToButton();
            
            // Registers through IRecipient for ValueChangedMessage<bool>. The strong-reference
            // messenger keeps this object alive until UnregisterAll runs in Dispose.
            StrongReferenceMessenger.Default.Register(this);
        }

        private void assignLangToButton()
        {
            if (registerItem != null)
            {
                registerItem.TextButton = LanguageStore.CurrentLanguageFileElements.RegisterButton;
            }
            if (checkoutItem != null)
            {
                checkoutItem.TextButton = LanguageStore.CurrentLanguageFileElements.CheckoutButton;
            }
            if (infoItem != null)
            {
                infoItem.TextButton = LanguageStore.CurrentLanguageFileElements.InformationButton;
            }
            if (lookupItem != null)
            {
                lookupItem.TextButton = LanguageStore.CurrentLanguageFileElements.VisitingContactsButton;
            }
            if (preRegisterItem != null)
            {
                preRegisterItem.TextButton = LanguageStore.CurrentLanguageFileElements.PreRegisterButton;
            }

            // Example: three fixed buttons and two setting contacts give Count 5 and contactIndex
            // 3. The loop then sets items 3 and 4 from the language file's SettingContacts entries
            // 0 and 1.
            int contactIndex = HomeSelectionItems.Count - SettingStore.AppSettings.SettingContacts.Count;

            for (int i = contactIndex; i < HomeSelectionItems.Count; i++)
            {
                HomeSelectionItems[i].TextButton = LanguageStore.CurrentLanguageFileElements.SettingContacts[i - contactIndex].text;
            }

        }

        private void _languageStore_NewLanguageSelected(string obj)
        {
            assignLangToButton();
        }

        private void createSelectionMenu()
        {
            HomeSelectionItems = new ObservableCollection<HomeSelectionItem>();

            // This compares exact types, so a subclass of HomePageButtonDefaultGroup does not
            // count as the default layout, and IsDefaultMenuLayout keeps its false default.
            if (SettingStore.InterfaceSettings.SelectedLayoutHomePageButtonGroup.GetType() == typeof(HomePageButtonDefaultGroup))
            {
                IsDefaultMenuLayout = true;
            }

            if (SettingStore.AppSettings.ShowRegistration)
            {
                // Register appears when pre-registration is False, or when it is FromTenant and
                // PreRegListWithoutRegistration is false. FromTenant with that flag true shows
                // only the pre-register button. Any other enum value shows neither register nor
                // checkout.
                if ((SettingStore.AppSettings.PreRegisterListEnum == PreRegisterListEnum.False) ||
                    (SettingStore.AppSettings.PreRegisterListEnum == PreRegisterListEnum.FromTenant && SettingStore.AppSettings.PreRegListWithoutRegistration == false))
                {
                    registerItem = new MenuHomeSelectionItem();
                    registerItem.ButtonLayout = SettingStore.InterfaceSettings.SelectedLayoutHomePageButtonGroup.getLayoutObject("HomePageRegisterButton");
                    registerItem.Command = new RelayCommand(RegisterClick);
                    HomeSelectionItems.Add(registerItem);

                    // Checkout can only appear together with the register button, never on its
                    // own.
                    if (SettingStore.AppSettings.ShowRegistrationEnableCheckout)
                    {
                        checkoutItem = new MenuHomeSelectionItem();
                        checkoutItem.ButtonLayout = SettingStore.InterfaceSettings.SelectedLayoutHomePageButtonGroup.getLayoutObject("HomePageCheckoutButton");
                        checkoutItem.Command = new RelayCommand(CheckoutClick);
                        HomeSelectionItems.Add(checkoutItem);
                    }
                }

                // When ShowRegistration is false, pre-register is not offered even if FromTenant
                // is set.
                if (SettingStore.AppSettings.PreRegisterListEnum == PreRegisterListEnum.FromTenant)
                {
                    preRegisterItem = new MenuHomeSelectionItem();
                    preRegisterItem.ButtonLayout = SettingStore.InterfaceSettings.SelectedLayoutHomePageButtonGroup.getLayoutObject("HomePagePreRegisterButton");
                    preRegisterItem.Command = new RelayCommand(PreRegisterClick);
                    HomeSelectionItems.Add(preRegisterItem);
                }
            }


            if (InfoButtonVisibility() == Visibility.Visible)
            {
                infoItem = new MenuHomeSelectionItem();
                infoItem.ButtonLayout = SettingStore.InterfaceSettings.SelectedLayoutHomePageButtonGroup.getLayoutObject("HomePageInfoButton");
                infoItem.Command = new RelayCommand(InfoClick);
                HomeSelectionItems.Add(infoItem);
            }

            if (SettingStore.AppSettings.ShowSearchDir)
            {
                lookupItem = new MenuHomeSelectionItem();
                lookupItem.ButtonLayout = SettingStore.InterfaceSettings.SelectedLayoutHomePageButtonGroup.getLayoutObject("HomePageLookupButton");
                lookupItem.Command = new RelayCommand(LookUpClick);
                HomeSelectionItems.Add(lookupItem);

                // SelectContactCommand is created only here, so it stays null when directory
                // search is turned off.
                SelectContactCommand = new(DirLookupSelectionChanged);
            }

            // The reception layout is looked up once. Each contact then gets its own Clone, so
            // icon or tint changes are made on that copy.
            var dirButton = SettingStore.InterfaceSettings.SelectedLayoutHomePageButtonGroup.getLayoutObject("HomePageReceptionButton");
            foreach (var contact in SettingStore.AppSettings.SettingContacts)
            {
                var homeSelectionItem = new MenuHomeSelectionItem<RootVideoContact>();
                homeSelectionItem.ButtonLayout = (HomePageButtonLayout)dirButton.Clone();
                if (!string.IsNullOrEmpty(contact.iconPath))
                {
                    homeSelectionItem.ButtonLayout.iconPath = contact.iconPath;
                }

                // A tint is only applied when the group is not the default layout. The copied
                // layout is then treated as a HomePageButtonCaltenoLayout.
                if (!string.IsNullOrEmpty(contact.tintColor) && !IsDefaultMenuLayout)
                {
                    HomePageButtonCaltenoLayout buttonLayout = homeSelectionItem.ButtonLayout as HomePageButtonCaltenoLayout;
                    buttonLayout.tintColor = contact.tintColor;
                }
                homeSelectionItem.Command = new RelayCommand<RootVideoContact>(ReceptionClick);

                // The contact is stored as the item's parameter, and ReceptionClick receives a
                // RootVideoContact.
                homeSelectionItem.Parameter = contact;

                HomeSelectionItems.Add(homeSelectionItem);
            }
        }

        [RelayCommand]
        public async void ReceptionClick(RootVideoContact receptionItemContact)
        {
            // The manager is resolved from the provider on every click and stored in the field.
            _callChatManager = _serviceProvider.GetRequiredService<CallChatManager>();
            // Video contacts are tried in list order, and the first one whose call was done in
            // queue stops the loop. Example: with contacts A, B, C, if A's call is not done in
            // queue, B is tried next, and C is never reached when B's is.
            foreach (var contact in receptionItemContact.videoContacts)
            {
                await _callChatManager.startCallEntry(_callNavigationService, contact, receptionItemContact.textButton);
                if (_callChatManager.ActiveContact.isCallDoneInQueue)
                    break;
            }
        }

        [RelayCommand]
        public async void RegisterClick()
        {
            // false selects ordinary registration, and PreRegisterClick passes true for
            // pre-registration.
            _registrationNavigationService.Navigate(false);
        }

        [RelayCommand]
        public async void PreRegisterClick()
        {
            _registrationNavigationService.Navigate(true);
        }

        [RelayCommand]
        public async void CheckoutClick()
        {
            _checkoutNavigationService.Navigate();
        }


        [RelayCommand]
        public void InfoClick()
        {
            _informationNavigationService.Navigate();
        }

        [RelayCommand]
        public void LookUpClick()
        {
            // Passes this view model, which implements IDirLookupAlertViewModel, to the lookup
            // navigation.
            _dirLookUpNavigationService.Navigate(this);
        }

        [RelayCommand]
        public async void DirLookupSelectionChanged(VideoContact contact)
        {
            // The lookup is hidden before the call starts. The contact's displayName serves as the
            // text that ReceptionClick takes from the button.
            _dirLookUpNavigationService.Hide();
            _callChatManager = _serviceProvider.GetRequiredService<CallChatManager>();
            await _callChatManager.startCallEntry(_callNavigationService, contact, contact.displayName);
        }

        public void setMediaIntro()
        {
            // Both checks must pass: an empty path or a path to a missing file leaves the intro
            // video off.
            if (!string.IsNullOrEmpty(SettingStore.InterfaceSettings.HomePageVideoIntro))
            {
                if (File.Exists(SettingStore.InterfaceSettings.HomePageVideoIntro))
                {
                    IsMediaIntroVideo = true;
                    return;
                }
            }

            IsMediaIntroVideo = false;
        }

        public MediaSource MediaUriSource(string mediaUriString)
        {
            // A null string is replaced with an empty one before the Uri is built.
            return MediaSource.CreateFromUri(new Uri(mediaUriString ?? ""));
        }

        public Visibility InfoButtonVisibility()
        {
            // ShowInformation is a string setting. Null or empty hides the button, and so does the
            // text "null" in any case, for example "NULL". Any other value shows it.
            if (string.IsNullOrEmpty(SettingStore.AppSettings.ShowInformation))
                return Visibility.Collapsed;
            else if (!SettingStore.AppSettings.ShowInformation.ToLower().Equals("null"))
                return Visibility.Visible;
            else
                return Visibility.Collapsed;
        }

        /// <summary>
        /// Unsubscribing from the static language event and the messenger releases the two
        /// references that would otherwise keep this view model alive.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            LanguageStore.NewLanguageSelected -= _languageStore_NewLanguageSelected;
            StrongReferenceMessenger.Default.UnregisterAll(this);
        }

        public void Receive(ValueChangedMessage<bool> message)
        {
            // The messenger delivers on the sender's thread, so the property change goes through
            // FnHelpers.invokeIfNecessary instead of being set directly.
            FnHelpers.invokeIfNecessary(() =>
            {
                IsMenuButtonEnabled = message.Value;
            });
        }
    }
}
