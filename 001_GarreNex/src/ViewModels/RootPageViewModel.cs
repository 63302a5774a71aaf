/*
 * Coordinates the root page: it mirrors the navigation stores' current view models, shows status
 * popups through the modal navigation store, and relays directory-lookup, modal and button-enable
 * state over the strong-reference messenger. Once the license store reports success, it runs a
 * retrying setup sequence. That sequence fetches tokens and user IDs, creates the call client and
 * optionally starts the badge printer. It then starts the token workers, network watching and the
 * settings-file watcher. After setup, alert messages and network changes either show a loading
 * popup or close the modal, depending on whether the required tokens and connections are ready.
 * Dispose reverses the constructor's subscriptions and messenger registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GarreNex.AzureAPI.ACS;
using GarreNex.AzureAPI.Identity;
using GarreNex.AzureAPI.Graph;
using GarreNex.Models;
using GarreNex.Store;
using GarreNex.Services;
using GarreNex.Utils;

using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using GarreNex.Models.AzureApi;
using static GarreNex.Utils.AlertMessage;

namespace GarreNex.ViewModels
{
    internal partial class RootPageViewModel : BaseViewModel, IRecipient<AlertMessage>
    {
        private readonly NavigationStore _navigationStore;
        private readonly ModalNavigationStore _modalNavigationStore;
        private readonly LicenseStore _licenseStore;
        /// <summary>
        /// Resolved with GetRequiredService, so it holds a value after construction despite the
        /// nullable declaration.
        /// </summary>
        private readonly DelegateIdentity? _delegateIdentity;
        private readonly CloseModalNavigationService _closeModalNavigationService;
        /// <summary>
        /// Resolved with GetService, so it is null when AppIdentity is not registered; Receive and
        /// the app token worker start both handle that case.
        /// </summary>
        private readonly AppIdentity? _appIdentity;
        private DirLookUpStore? _dirLookUpStore;
        /// <summary>
        /// Assigned only after a successful license check; Receive dereferences it.
        /// </summary>
        private CallChatManager? _callChatManager;
        [ObservableProperty]
        private bool _isModalOpen;
        [ObservableProperty]
        private bool _isEnabledButtons = false;
        /// <summary>
        /// Set by the printer start-up step; when true, the workers, network subscription and
        /// settings watcher are not started.
        /// </summary>
        private bool _isPrinterInitFailed = false;
        public  BaseViewModel CurrentViewModel => _navigationStore.CurrentViewModel;
        public BaseViewModel CurrentModalViewModel => _modalNavigationStore.CurrentModalViewModel;
        public IEnumerable<VideoContact> DefaultDirContacts => _dirLookUpStore!.DefaultDirContacts;
        public IServiceProvider ServiceProvider => _serviceProvider;
        [ObservableProperty]
        private KeyboardViewModel _customKeyBoardViewModel;
        [ObservableProperty]
        private double _dirLookupFlyoutWidth = 500;
        [ObservableProperty]
        private double _dirLookupFlyoutHeight = 500;
        [ObservableProperty]
        private List<VideoContact> _shownContacts;
        private InternetAvailability _internetAvailability;
        /// <summary>
        /// While true, Receive's MQTT readiness clause also requires the directory fetch status to
        /// be ready.
        /// </summary>
        private bool _isDirLookupNeeded = false;
        private IServiceProvider _serviceProvider;
        [ObservableProperty]
        private bool _isConnectedNetwork; 
        /// <summary>
        /// Created in the constructor, but it starts watching and its events are hooked only after
        /// setup succeeds.
        /// </summary>
        private FileWatcher fwSetting; 
        public RootPageViewModel(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            CustomKeyBoardViewModel = new KeyboardViewModel(serviceProvider);
            // A strong-reference registration keeps this instance reachable until Dispose calls
            // UnregisterAll.
            StrongReferenceMessenger.Default.Register<AlertMessage>(this);
            // Writing the backing field skips the generated setter, so OnIsConnectedNetworkChanged
            // does not run here and no alert is raised during construction.
            _isConnectedNetwork = true;
            _navigationStore = serviceProvider.GetRequiredService<NavigationStore>();
            _modalNavigationStore = serviceProvider.GetRequiredService<ModalNavigationStore>();
            _licenseStore = serviceProvider.GetRequiredService<LicenseStore>();
            _delegateIdentity = serviceProvider.GetRequiredService<DelegateIdentity>();
            _closeModalNavigationService = serviceProvider.GetRequiredService<CloseModalNavigationService>();
            _internetAvailability = serviceProvider.GetRequiredService<InternetAvailability>();
            _appIdentity = serviceProvider.GetService<AppIdentity>();
            _dirLookUpStore = serviceProvider.GetRequiredService<DirLookUpStore>();
            LanguageStore.NewLanguageSelectedError += LanguageStore_NewLanguageSelectedError;
            _licenseStore.onLicenseCompleted += _licenseStore_onLicenseCompleted;
            _navigationStore.CurrentViewModelChanged += OnCurrentViewModelChanged;
            _modalNavigationStore.CurrentModalViewModelChanged += OnCurrentModalViewModelChanged;
            _navigationStore.HideDirLookupExecuted += OnHideDirLookupExecuted;
            _navigationStore.DirLookUpFlyoutOpenExecuted += OnDirLookUpFlyoutOpenExecuted;
            fwSetting = new FileWatcher(DataValues.SettingsFileName, false);
            _serviceProvider = serviceProvider;
            // Any string sent with the "callwebservice" token is passed to FnHelpers.callService;
            // Dispose removes this registration.
            StrongReferenceMessenger.Default.Register<string, string>(this, "callwebservice", (r, m) =>
            {
                FnHelpers.callService(m);
            });
        }
        /// <summary>
        /// Used by both the store's hide event and CloseDirLookup; it broadcasts true on the
        /// "dirlookup_close" token.
        /// </summary>
        private void OnHideDirLookupExecuted()
        {
            StrongReferenceMessenger.Default.Send<ValueChangedMessage<bool>,string>(new ValueChangedMessage<bool>(true), "dirlookup_close");
        }
        /// <summary>
        /// Forwards the alert view model on the "dirlookup" token so a listener can open the flyout
        /// with it.
        /// </summary>
        private void OnDirLookUpFlyoutOpenExecuted(IDirLookupAlertViewModel dirLookupAlertViewModel)
        {
            StrongReferenceMessenger.Default.Send(new DirLookUpMessage(dirLookupAlertViewModel), "dirlookup");
        }
        [RelayCommand]
        public void CloseDirLookup()
        {
            OnHideDirLookupExecuted();
        }
        /// <summary>
        /// Subscribed only after setup succeeds; assigning the property triggers
        /// OnIsConnectedNetworkChanged, which opens or closes the no-internet popup.
        /// </summary>
        private async Task InternetAvailability_onNetworkConnectionChanged(bool isConnected)
        {
            IsConnectedNetwork = isConnected;
        }
        /// <summary>
        /// Runs when the license store reports completion; a failure shows an error popup offering
        /// reload and exit, and nothing else is started.
        /// </summary>
        private async void _licenseStore_onLicenseCompleted(bool isSuccess, string obj)
        {
            if (!isSuccess)
            {
                new ModalNavigationService<PopupViewModel>(_modalNavigationStore, () => new PopupViewModel(_serviceProvider, "Error License Verification", obj, PopupViewModel.PopupIconType.Alert, showReload: true, showExit: true, "Exit")).Navigate();
            }
            else
            {
                _callChatManager = _serviceProvider.GetRequiredService<CallChatManager>();
                bool isInitSuccess = false;
                new ModalNavigationService<PopupViewModel>(_modalNavigationStore, () => new PopupViewModel(_serviceProvider, $"{DataValues.AppName} Initialising", "Preparing Data...", PopupViewModel.PopupIconType.Loading, showReload: false, showExit: false, "Close")).Navigate();
                // Has no retry limit. Any exception from the four steps replaces the popup with
                // one showing the exception text, and after 5 seconds all four steps run again
                // from the first.
                while (!isInitSuccess)
                {
                    try
                    {
                        // Reset to true on each attempt; setIsDirLookupNeeded narrows it to the
                        // settings' actual need once setup succeeds.
                        _isDirLookupNeeded = true;
                        await initDelegateToken();
                        // The app token must exist before the user-ID lookups, which read
                        // CurrentAppToken.
                        await initAppToken();
                        await fetchUserID();
                        await fetchUserID_localDir();
                        isInitSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        new ModalNavigationService<PopupViewModel>(_modalNavigationStore, () => new PopupViewModel(_serviceProvider, $"{DataValues.AppName} Initialising", ex.ToString(), PopupViewModel.PopupIconType.Alert, showReload: true, showExit: false, "Close")).Navigate();
                        await Task.Delay(TimeSpan.FromSeconds(5));
                    }
                }
                await _callChatManager.createCallClient();
                _isDirLookupNeeded = setIsDirLookupNeeded();
                // Runs only when badge printing is enabled. A false result from the host start and
                // a thrown exception both mark the printer as failed.
                if (SettingStore.AppSettings!.printBadges == true)
                {
                    try
                    {
                        await Task.Run(async () =>
                        {
                            var res = await FnHelpers.StartOrRestartDymoHostAsync(SettingStore.AppSettings!.labelTypeForPrintBadges);
                            _isPrinterInitFailed = !res;

                        });
                    }
                    catch (Exception ex)
                    {
                        LoggingManager.log.Error($"Could not init printer. {ex.ToString()}");
                        _isPrinterInitFailed = true;
                    }
                }
                // A printer failure leaves the app at an alert popup and skips everything in the
                // else branch.
                if (_isPrinterInitFailed)
                {
                    new ModalNavigationService<PopupViewModel>(_modalNavigationStore, () => new PopupViewModel(_serviceProvider, $"{DataValues.AppName} Initialising", "Printer initialization failed. Please check log file", PopupViewModel.PopupIconType.Alert, showReload: true, showExit: true, "Close")).Navigate();
                }
                else
                {

                    // Hooked only now, so network changes before setup cannot trigger Receive
                    // while _callChatManager or the tokens are unset.
                    _internetAvailability.onNetworkConnectionChanged += InternetAvailability_onNetworkConnectionChanged;
                    _appIdentity?.startAppTokenWorker(TimeSpan.FromSeconds(1), _internetAvailability);
                    _callChatManager.startTokenWorker(TimeSpan.FromSeconds(1), _internetAvailability);
                    fwSetting.CreateFileWatcher();
                    // Any settings-file change restarts the app; a rename restarts it after a
                    // further 30-second wait.
                    fwSetting.FileChanged += RestartApp;
                    fwSetting.FileRenamed += RenameFile;
                    if (_isDirLookupNeeded)
                    {
                        // Started only when the settings require directory lookup, matching the
                        // narrowed flag.
                        _dirLookUpStore!.startFetchDefaultWorker(TimeSpan.FromSeconds(1), SettingStore);
                    }
                }


            }
        }

        /// <summary>
        /// Because this is async void, the 30-second wait does not block the watcher's event.
        /// RestartApp then adds its own delay.
        /// </summary>
        private async void RenameFile()
        {
            LoggingManager.log.Info("File has been renamed. GarreNex will restart in 30 seconds.");
            await Task.Delay(30000);
            RestartApp();
        }

        private void RestartApp()
        {
            FnHelpers.RestartAppAfterDelay(2000);
        }

        /// <summary>
        /// Returns true when the search directory is shown, or when registration is shown and has
        /// at least one field of type DirLookup. For example, search hidden, registration shown,
        /// and fields of type Text and DirLookup gives true.
        /// </summary>
        private bool setIsDirLookupNeeded()
        {
            if (SettingStore.AppSettings!.ShowSearchDir)
            {
                return true;
            }
            if (SettingStore.AppSettings!.ShowRegistration)
            {
                if (SettingStore.AppSettings!.RegistrationFields.FirstOrDefault(x => x.TypeEnum == RegistrationFieldTypeEnum.DirLookup) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With IsCallNoChatPermission false, the token is updated twice, first with false and then
        /// with true; with it true, only the call with true is made.
        /// </summary>
        private async Task initDelegateToken()
        {
            if (!SettingStore.AppSettings!.IsCallNoChatPermission)
            {
                await _delegateIdentity!.updateDelegateTokenAsync(false);
            }
            await _delegateIdentity!.updateDelegateTokenAsync(true);
        }

        /// <summary>
        /// The ACSCallingOnly_OnlyACSUser token type needs no Graph token, so this returns without
        /// one.
        /// </summary>
        private async Task initAppToken()
        {
            LoggingManager.log.Info($"Initialising application token..., azure app: {SettingStore.AppSettings!.AzureAppTokenTypeEnum}");
            if (SettingStore.AppSettings!.AzureAppTokenTypeEnum == AzureAppTokenTypeEnum.ACSCallingOnly_OnlyACSUser)
            {
                return;
            }
            await _appIdentity!.getTokenForGraphAsync();
        }

        /// <summary>
        /// For every video contact of every settings contact, looks up the user ID by email. An
        /// empty result throws, which sends setup into its retry loop.
        /// </summary>
        private async Task fetchUserID()
        {
            if (!SettingStore.checkACSUserNeedAppToken(SettingStore.AppSettings!, isCheckLocalDirLookup: false))
            {
                return;
            }
            // The inner Select yields one task per contact, each contact group is awaited with
            // Task.WhenAll, and the outer WhenAll waits for all groups.
            await Task.WhenAll(SettingStore.AppSettings!.SettingContacts.AsParallel().Select(s => s.videoContacts.AsParallel().Select(async eachvid =>
            {
                eachvid.userId = await GraphApiHelper.GetUserIDAsync(_appIdentity!.CurrentAppToken!, eachvid.email);
                if (string.IsNullOrEmpty(eachvid.userId))
                {
                    throw new GarreNexException($"Could not fetch user id of {eachvid.email} in {DataValues.SettingsFileName}");
                }
            })).Select(async rootTask => await Task.WhenAll(rootTask)));

        }
        private async Task fetchUserID_localDir()
        {
            // Applies only with a local directory, search shown, registration hidden and the
            // GarreNexLookUp_OnlyACSUser token type.
            if (SettingStore.AppSettings!.ShowSearchDir && !SettingStore.AppSettings!.ShowRegistration && SettingStore.AppSettings!.DirectoryLookupConnectionEnum == DirectorySourceEnum.Local && SettingStore.AppSettings!.AzureAppTokenTypeEnum == AzureAppTokenTypeEnum.GarreNexLookUp_OnlyACSUser)
            {
                // Same lookup as fetchUserID, but over the local directory's contacts, and the
                // error names the local directory file.
                await Task.WhenAll(SettingStore.AppSettings!.CustLocalDirectory!.videoContacts.AsParallel().Select(async eachvid =>
               {
                   eachvid.userId = await GraphApiHelper.GetUserIDAsync(_appIdentity!.CurrentAppToken!, eachvid.email);
                   if (string.IsNullOrEmpty(eachvid.userId))
                   {
                       throw new GarreNexException($"Could not fetch user id of {eachvid.email} in {DataValues.LocalDirLookUpFileName}");
                   }
               }));
            }
        }
        /// <summary>
        /// Shows the language error text in an alert popup with reload offered and exit hidden.
        /// </summary>
        private void LanguageStore_NewLanguageSelectedError(string obj)
        {
            new ModalNavigationService<PopupViewModel>(_modalNavigationStore, () => new PopupViewModel(_serviceProvider, "Could not switch to this language", obj, PopupViewModel.PopupIconType.Alert, showReload: true, showExit: false, continueText: "Close")).Navigate();
        }

        private void OnCurrentViewModelChanged() => FnHelpers.invokeIfNecessary(() => OnPropertyChanged(nameof(CurrentViewModel)));
        /// <summary>
        /// Besides re-raising CurrentModalViewModel, copies the store's IsOpen into IsModalOpen,
        /// whose change is broadcast on the "modal" token.
        /// </summary>
        private void OnCurrentModalViewModelChanged() => FnHelpers.invokeIfNecessary(() =>
        {
            OnPropertyChanged(nameof(CurrentModalViewModel));
            IsModalOpen = _modalNavigationStore.IsOpen;
        });

        partial void OnIsModalOpenChanged(bool oldValue, bool newValue) => StrongReferenceMessenger.Default.Send(new ValueChangedMessage<bool>(newValue), "modal");
        /// <summary>
        /// Sent without a token, unlike the "modal" message above.
        /// </summary>
        partial void OnIsEnabledButtonsChanged(bool value) => StrongReferenceMessenger.Default.Send(new ValueChangedMessage<bool>(value));

        /// <summary>
        /// Calls Receive directly rather than through the messenger. The close request still takes
        /// effect only if the readiness check passes.
        /// </summary>
        partial void OnIsConnectedNetworkChanged(bool value)
        {
            if (value == true)
            {
                Receive(new AlertMessage(new AlertMessageCloseResult()));
            }
            else
            {
                Receive(new AlertMessage(new AlertMessageOpenResult(AlertMessageType.NoInternet, "No Internet Connection")));
            }
        }
        
        /// <summary>
        /// Computes readiness once and uses it to decide whether to close the modal. When the
        /// network is down, only NoInternet open messages show a popup, so other alerts cannot
        /// replace it. IsEnabledButtons is set to the readiness on every call.
        /// </summary>
        public void Receive(AlertMessage message)
        {
            var mCategory = message.Value;
            // True when any of three clauses holds. The first needs the network up, the app token
            // ready (or no AppIdentity), the ACS Teams token ready and IsCallNoChatPermission. The
            // second needs the chat subscription ID ready and IsCallNoChatPermission. The third
            // needs MQTT connected and, while directory lookup is needed, a ready fetch status.
            bool isReadyToClose = (IsConnectedNetwork && ((_appIdentity != null) ? isTokenReady(_appIdentity!.CurrentAppToken) : true) && isTokenReady(_callChatManager!.CurrentAcsTeamsToken) && SettingStore.AppSettings!.IsCallNoChatPermission) || (isTokenReady(_callChatManager!.CurrentChatSubscriptionID) && SettingStore.AppSettings!.IsCallNoChatPermission) || (_callChatManager!.IsMqttConnected && ((_isDirLookupNeeded) ? isTokenReady(_dirLookUpStore!.CurrentFetchingStatus) : true));
            // An exact type comparison, so a subclass of AlertMessageCloseResult takes the open
            // branch.
            if (mCategory.GetType() == typeof(AlertMessageCloseResult))
            {
                if (isReadyToClose)
                {
                    _closeModalNavigationService.Navigate();
                }
            }
            else
            {
                // Any value not exactly AlertMessageCloseResult is cast here; a value of another
                // type throws InvalidCastException.
                var openMes = (AlertMessageOpenResult)mCategory;

                if (openMes.type == AlertMessageType.NoInternet || IsConnectedNetwork == true)
                {
                    var header = DataValues.AppName;
                    // An empty message or one equal to startFetching shows the token-update text.
                    // For example, a message "timeout" shows the language's ServiceUnavailable
                    // text, a newline, then "timeout".
                    var detail = string.IsNullOrEmpty(openMes.message) || openMes.message == DataValues.startFetching ? DataValues.update_token_id_text : $"{LanguageStore.CurrentLanguageFileElements.ServiceUnavailable}\n{openMes.message}";
                    var navigateService = new ModalNavigationService<PopupViewModel>(_modalNavigationStore, () => new PopupViewModel(
                            _serviceProvider,
                            header: header,
                            detail: detail, iconType: PopupViewModel.PopupIconType.Loading, showReload: false, showExit: false, continueText: "Close"
                        ));
                    navigateService.Navigate();
                }
            }
            FnHelpers.invokeIfNecessary(() => IsEnabledButtons = isReadyToClose);
        }
        
        /// <summary>
        /// Returns false for null or empty text, text starting with errorFetching, or text exactly
        /// equal to startFetching. For example, the startFetching value alone gives false, while
        /// any other non-empty text that doesn't start with errorFetching gives true.
        /// </summary>
        private bool isTokenReady(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }
            if (token.StartsWith(DataValues.errorFetching))
            {
                return false;
            }
            if (token == DataValues.startFetching)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removing the network handler is harmless even if setup never subscribed it, because
        /// removing an unsubscribed delegate leaves the event unchanged.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _navigationStore.CurrentViewModelChanged -= OnCurrentViewModelChanged;
            _modalNavigationStore.CurrentModalViewModelChanged -= OnCurrentModalViewModelChanged;
            _navigationStore.HideDirLookupExecuted -= OnHideDirLookupExecuted;
            _navigationStore.DirLookUpFlyoutOpenExecuted -= OnDirLookUpFlyoutOpenExecuted;
            _internetAvailability.onNetworkConnectionChanged -= InternetAvailability_onNetworkConnectionChanged;
            _internetAvailability.Dispose();
            LanguageStore.NewLanguageSelectedError -= LanguageStore_NewLanguageSelectedError;
            _licenseStore.onLicenseCompleted -= _licenseStore_onLicenseCompleted;
            fwSetting.Dispose();
            // Removes both the AlertMessage registration and the "callwebservice" handler.
            StrongReferenceMessenger.Default.UnregisterAll(this);
        }
    }
}
