/*
 * Drives a visitor registration form in one of two modes, chosen when the object is built. In the
 * regular mode, the fields come from app settings and are posted through GraphApiHelper to the
 * configured site and list. In the pre-registration mode, there are five fixed fields; typed text
 * filters visitors fetched from the pre-registration list, and submitting starts a call to the
 * person to inform. The constructor builds the fields, sets localized texts and starts the Graph
 * fetch, which enables input and then starts a two-minute idle timer that returns home. Views are
 * signalled through WeakReferenceMessenger on a per-instance token, and Dispose unhooks the
 * language event, cancels both timers and sends a dispose notice on that token.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GarreNex.AzureAPI.ACS;
using GarreNex.AzureAPI.Graph;
using GarreNex.AzureAPI.Identity;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarreNex.AzureAPI;
using GarreNex.Models;
using GarreNex.Models.AzureApi;
using Windows.UI;

namespace GarreNex.ViewModels
{
    public partial class RegistrationViewModel : BaseViewModel, IDirLookupAlertViewModel
    {

        private BackNavigationService _homeNavigationService;
        private readonly DirLookUpNavigationService _dirLookUpNavigationService;

        /// <summary>
        /// Setting this also raises change notification for IsShowError, so a view bound to the
        /// error banner shows it once the text is non-empty and hides it when the text is set to
        /// empty.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsShowError))]
        private string _errorForm;

        /// <summary>
        /// Starts true so the form shows a loading state from construction until
        /// fetchGraphStaticIDs finishes, whether that fetch succeeds or fails.
        /// </summary>
        [ObservableProperty]
        private bool _isShowLoading = true;

        /// <summary>
        /// Stays false until the Graph fetch succeeds. It is set back to false whenever a fetch or
        /// a pre-registration submit fails, or while a pre-registration submit is running.
        /// </summary>
        [ObservableProperty]
        private bool _textInputIsEnabled;

        [ObservableProperty]
        private string _headerText;

        [ObservableProperty]
        private string _submitButtonText;

        [ObservableProperty]
        private Uri _webviewUri;

        /// <summary>
        /// Per-instance messenger channel. The plain token carries document-flyout open and close
        /// signals, the same token prefixed with "preReg_" carries the pre-registration suggestion
        /// signals, and Dispose sends the string "dispose" on the plain token.
        /// </summary>
        public string weakRefMessengerTokenForWebview;


        [ObservableProperty]
        private double _webviewFlyoutWidth = 500;

        [ObservableProperty]
        private double _webviewFlyoutHeight = 500;

        [ObservableProperty]
        private double _scrollFormHeight;

        [ObservableProperty]
        private Thickness _marginField;

        [ObservableProperty]
        private double _columnWidth;

        [ObservableProperty]
        private int _maximumColumn;

        /// <summary>
        /// Contact chosen in the directory lookup. It is cleared by resetFieldValue, and a regular
        /// submit notifies this contact only when it is non-null.
        /// </summary>
        private VideoContact _personToVisitContact;


        private readonly IServiceProvider _serviceProvider;
        private readonly AppIdentity _appIdentity;
        private ModalNavigationService<PopupViewModel> _modalPopupNavigationService;
        private readonly CloseModalNavigationService _closeModalNavigationService;

        [ObservableProperty]
        private List<RegistrationField> _registrationFields;

        /// <summary>
        /// Full pre-registered visitor list, filled only by a non-empty fetch in pre-registration
        /// mode. searchPreRegListAsync filters this list into FilterGraphPreRegVisitors.
        /// </summary>
        private List<GraphItem> _fetchGraphPreRegVisitors;

        [ObservableProperty]
        private ObservableCollection<GraphItem> _filterGraphPreRegVisitors;
        [ObservableProperty]
        private bool _isPreRegistered;

        [ObservableProperty]
        private string _preRegTextInput;

        [ObservableProperty]
        private double _searchPreRegTextFlyoutWidth;

        /// <summary>
        /// Resolved only in pre-registration mode. It is read only from submitPreRegVisitor, which
        /// is reached only when IsPreRegistered is true.
        /// </summary>
        private readonly CallChatManager _callChatManager;
        private LayoutParamNavigationService<CallViewModel> _callNavigationService;

        /// <summary>
        /// Holds the pending search, so each keystroke can cancel the previous one before
        /// scheduling the next.
        /// </summary>
        private CancellableTask searchTask;

        public RegistrationViewModel(IServiceProvider serviceProvider,
            BackNavigationService homeNavigationService,
            DirLookUpNavigationService dirLookUpNavigationService,
            INavigationService callNavigationService,
            object isPreRegistered) : base(serviceProvider)
        {
            _homeNavigationService = homeNavigationService;
            _dirLookUpNavigationService = dirLookUpNavigationService;
            _serviceProvider = serviceProvider;

            // Both commands are also generated from the [RelayCommand] methods below. These
            // hand-made properties are the ones with the names SelectContactCommand and
            // OnSearchTypingCommand.
            SelectContactCommand = new RelayCommand<VideoContact>(PersonToVisitSelectionChanged);
            OnSearchTypingCommand = new RelayCommand<string>(OnTypingDirLookup);


            _closeModalNavigationService = serviceProvider.GetRequiredService<CloseModalNavigationService>();

            // A timestamp to the millisecond, in invariant format, keeps the tokens of instances
            // created at different moments apart. Each instance's messages then reach only the
            // receivers registered for that instance's token.
            weakRefMessengerTokenForWebview = "RegisVM" + DateTime.Now.ToLocalTime()
                .ToString("yyyyMMdd_HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);

            _appIdentity = serviceProvider.GetService<AppIdentity>();
            // The mode arrives as an object and is unboxed here. Any argument that is not a boxed
            // bool throws during construction.
            IsPreRegistered = (bool)isPreRegistered;

            if (IsPreRegistered)
            {
                // The pre-registration form is fixed: five required fields, all with their
                // textboxes disabled, so the visitor does not type into them directly.
                RegistrationFields = new List<RegistrationField>();

                var firstNameField = new RegistrationField()
                {
                    name = "FirstName",
                    Label = "FirstName",
                    TypeEnum = RegistrationFieldTypeEnum.Textbox,
                    required = true,
                    FieldValue = null,
                    IsFieldTextboxEnabled = false
                };
                var lastNameField = new RegistrationField()
                {
                    name = "LastName",
                    Label = "LastName",
                    TypeEnum = RegistrationFieldTypeEnum.Textbox,
                    required = true,
                    FieldValue = null,
                    IsFieldTextboxEnabled = false
                };
                var companyField = new RegistrationField()
                {
                    name = "Company",
                    Label = "Company",
                    TypeEnum = RegistrationFieldTypeEnum.Textbox,
                    required = true,
                    FieldValue = null,
                    IsFieldTextboxEnabled = false
                };
                var emailField = new RegistrationField()
                {
                    name = "Email",
                    Label = "Email",
                    TypeEnum = RegistrationFieldTypeEnum.Email,
                    required = true,
                    FieldValue = null,
                    IsFieldTextboxEnabled = false
                };
                var personToInformField = new RegistrationField()
                {
                    name = "PersonToInformAboutVisit",
                    Label = "Person To Inform",
                    TypeEnum = RegistrationFieldTypeEnum.Textbox,
                    required = true,
                    FieldValue = null,
                    IsFieldTextboxEnabled = false
                };

                RegistrationFields.Add(firstNameField);
                RegistrationFields.Add(lastNameField);
                RegistrationFields.Add(companyField);
                RegistrationFields.Add(emailField);
                RegistrationFields.Add(personToInformField);

                // The `as` cast leaves this null when the injected service is not a
                // LayoutParamNavigationService<CallViewModel>. That value is later passed to
                // startCallEntry as is.
                _callNavigationService = callNavigationService as LayoutParamNavigationService<CallViewModel>;

                _callChatManager = _serviceProvider.GetRequiredService<CallChatManager>();
            }
            else
            {
                // The list is new, but the RegistrationField objects are the same instances held
                // in the settings. So resetFieldValue below clears values on the shared setting
                // objects too.
                RegistrationFields = new List<RegistrationField>(SettingStore.AppSettings.RegistrationFields);
            }

            // Clears every field value, every NDA flag and the chosen contact, so nothing left on
            // the field objects from an earlier form is shown.
            resetFieldValue();

            HeaderText = IsPreRegistered
                ? LanguageStore.CurrentLanguageFileElements.PreRegisterButton
                : LanguageStore.CurrentLanguageFileElements.RegisterButton;

            SubmitButtonText = IsPreRegistered
                ? LanguageStore.CurrentLanguageFileElements.PreRegisterSubmitButton
                : LanguageStore.CurrentLanguageFileElements.RegistrationSubmitButton;


            // LanguageStore raises this as a static event, which keeps this instance reachable
            // until Dispose unsubscribes.
            LanguageStore.NewLanguageSelected += _languageStore_NewLanguageSelected;

            // Not awaited, because a constructor cannot await. Construction returns while the
            // fetch and the loading state continue in the background.
            fetchGraphStaticIDs();
        }

        partial void OnPreRegTextInputChanged(string value)
        {
            // Every change to the search text restarts the search. The returned task is not
            // awaited, so typing is never blocked by it.
            setupSearchTask(value);
        }

        private void cancelSearchTask()
        {
            if (searchTask != null)
            {
                searchTask.Cancel();
                searchTask = null;
            }
        }
        /// <summary>
        /// The previous search is cancelled before the new one is created, so only the latest
        /// text's task is kept. The new task is scheduled with a 200 ms TimeSpan and the text as
        /// its parameter.
        /// </summary>
        public async Task setupSearchTask(string value)
        {
            cancelSearchTask();
            searchTask = new CancellableTask(searchPreRegListAsync, $"searchPreRegListAsync");
            await searchTask.runTaskAsyncWithParam(TimeSpan.FromMilliseconds(200), value);
        }

        private async Task searchPreRegListAsync(CancellationToken token, params object[] args)
        {
            // The current suggestions are cleared first. If the new text is blank or matches
            // nothing, the list stays empty and no open signal is sent.
            FilterGraphPreRegVisitors?.Clear();
            // A missing argument, or one that is not a string, is treated as empty text, which
            // yields no results.
            var textInput = args.Length > 0 && args[0] is string text ? text : string.Empty;

            IEnumerable<GraphItem> searchRes;
            if (string.IsNullOrEmpty(textInput) || string.IsNullOrWhiteSpace(textInput))
            {
                searchRes = null;
            }
            else
            {
                // A visitor matches when any non-empty email, first name, last name or company
                // contains the text, ignoring case. For example, the text "an" matches a visitor
                // whose first name contains "An".
                searchRes = _fetchGraphPreRegVisitors.Where(x =>
                    (!string.IsNullOrEmpty(x.fields.Email)
                     && x.fields.Email.Contains(textInput, StringComparison.InvariantCultureIgnoreCase))
                    || (!string.IsNullOrEmpty(x.fields.FirstName)
                        && x.fields.FirstName.Contains(textInput, StringComparison.InvariantCultureIgnoreCase))
                    || (!string.IsNullOrEmpty(x.fields.LastName)
                        && x.fields.LastName.Contains(textInput, StringComparison.InvariantCultureIgnoreCase))
                    || (!string.IsNullOrEmpty(x.fields.Company)
                        && x.fields.Company.Contains(textInput, StringComparison.InvariantCultureIgnoreCase)));

                if (searchRes.Any())
                {
                    // Builds the display line for each match. For example, first name X, last name
                    // Y and company Z give "X Y, Company: Z".
                    searchRes.ToList().ForEach(x => x.fields.TitleCompany =
                        $"{x.fields.FirstName} {x.fields.LastName}, Company: {x.fields.Company}");
                }
            }

            
            if (searchRes != null && searchRes.Any())
            {
                // A new collection is assigned rather than refilled, so the bound view gets a
                // property change. Then true is sent on the "preReg_" channel.
                FilterGraphPreRegVisitors =
                    new ObservableCollection<GraphItem>(searchRes);
                WeakReferenceMessenger.Default
                    .Send(new ValueChangedMessage<bool>(true), "preReg_" + weakRefMessengerTokenForWebview);
            }
        }

        private void _languageStore_NewLanguageSelected(string obj)
        {
            // Recomputes the same two texts as the constructor, so a language switch updates the
            // header and submit button in the current mode.
            HeaderText = IsPreRegistered
                ? LanguageStore.CurrentLanguageFileElements.PreRegisterButton
                : LanguageStore.CurrentLanguageFileElements.RegisterButton;

            SubmitButtonText = IsPreRegistered
                ? LanguageStore.CurrentLanguageFileElements.PreRegisterSubmitButton
                : LanguageStore.CurrentLanguageFileElements.RegistrationSubmitButton;
        }


        [RelayCommand]
        public void PreRegPopupSelectionChanged()
        {
            // Sends false on the "preReg_" channel, the counterpart of the true that
            // searchPreRegListAsync sends when it has matches.
            WeakReferenceMessenger.Default
                .Send(new ValueChangedMessage<bool>(false), "preReg_" + weakRefMessengerTokenForWebview);
        }

        public bool IsShowError => !string.IsNullOrEmpty(ErrorForm);

        public RelayCommand<VideoContact> SelectContactCommand { get; set; }

        public RelayCommand<string> OnSearchTypingCommand { get; set; }

        public GraphItem SelectedPreRegVisitor { get; set; }


        /// <summary>
        /// Runs once, from the constructor. It loads the site and list identifiers, then in
        /// pre-registration mode also loads the visitors, and finally starts the idle timer and
        /// clears the loading flag.
        /// </summary>
        private async Task fetchGraphStaticIDs()
        {
            IsShowLoading = true;
            try
            {
                // The pre-registration arguments depend on PreRegisterListEnum. When it is False,
                // the flag is false, the list is null and the last flag is false. Otherwise the
                // flag is true, PreRegList is passed, and the last flag follows
                // PreRegListWithoutRegistration.
                await Task.Run(() =>
                    GraphApiHelper.GetGraphStaticID(_appIdentity.CurrentAppToken, SettingStore.AppSettings.siteName,
                        SettingStore.AppSettings.listName,
                        SettingStore.AppSettings.PreRegisterListEnum != PreRegisterListEnum.False,

                        SettingStore.AppSettings.PreRegisterListEnum == PreRegisterListEnum.False
                            ? null
                            : SettingStore.AppSettings.PreRegList,
                        SettingStore.AppSettings.PreRegisterListEnum != PreRegisterListEnum.False &&
                        SettingStore.AppSettings.PreRegListWithoutRegistration
                    ));

                if (IsPreRegistered)
                {
                    var graphItems = new List<GraphItem>();
                    try
                    {
                        // Has its own try block, so a failure here shows its message without being
                        // confused with a failure of the static ID call above.
                        graphItems = await GraphApiHelper.GetPreRegisteredData(_appIdentity.CurrentAppToken,
                            SettingStore.AppSettings.siteName, SettingStore.AppSettings.PreRegList);

                        // A null or empty result counts as "no visitors". Input then stays
                        // disabled, so searchPreRegListAsync is not driven by typing.
                        if (graphItems != null && graphItems.Count > 0)
                        {
                            _fetchGraphPreRegVisitors = graphItems;
                            TextInputIsEnabled = true;
                        }
                        else
                        {
                            ErrorForm =
                                "* There are no pre-registered visitors with appointments scheduled from 24 hours ago until now.";
                            TextInputIsEnabled = false;
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorForm = "* " + e.Message;
                        TextInputIsEnabled = false;
                    }
                }
                else
                {
                    TextInputIsEnabled = true;
                }
            }
            catch (Exception e)
            {
                // A failure of the static ID call skips the pre-registration fetch entirely. In
                // both modes, it shows the exception message and disables input.
                ErrorForm = "* " + e.Message;
                TextInputIsEnabled = false;
            }

            // The idle timer starts after the fetch, whether it succeeded or not. It is not
            // awaited, so the loading flag is cleared without waiting for the two minutes.
            setupIdleTask();
            IsShowLoading = false;
        }

        private void resetFieldValue()
        {
            // Two passes over the same list: one clears each value to null, the other unchecks
            // each NDA.
            RegistrationFields.ForEach(x => x.FieldValue = null);
            RegistrationFields.ForEach(x => x.IsNDAAccepted = false);
            _personToVisitContact = null;
        }

        private CancellableTask IdleTask;

        private void cancelIdleTask()
        {
            if (IdleTask != null)
            {
                IdleTask.Cancel();
                IdleTask = null;
            }
        }

        /// <summary>
        /// Restarts the idle timer. Any pending timer is cancelled first, then a new one is
        /// scheduled for two minutes, which leads to setTimerIdleRegistration and so to GoHome.
        /// Within this class it is restarted after the Graph fetch and on each directory-lookup
        /// keystroke.
        /// </summary>
        public async Task setupIdleTask()
        {
            cancelIdleTask();
            IdleTask = new CancellableTask(setTimerIdleRegistration, $"idleRegistration");
            await IdleTask.runTaskAsync(TimeSpan.FromMinutes(2));
        }

        private async Task setTimerIdleRegistration(CancellationToken token)
        {
            GoHome();
        }

        [RelayCommand]
        public void ClickField(RegistrationField field)
        {
            // A Document field opens its source in the flyout. If sourcefile is not an absolute
            // URI, TryCreate leaves the result null, and WebviewUri is set to null before the open
            // signal is sent.
            if (field.TypeEnum == RegistrationFieldTypeEnum.Document)
            {
                Uri.TryCreate(field.sourcefile, UriKind.Absolute, out var uriResult);
                WebviewUri = uriResult;
                WeakReferenceMessenger.Default.Send(new ValueChangedMessage<bool>(true), weakRefMessengerTokenForWebview);
            }
            else if (field.TypeEnum == RegistrationFieldTypeEnum.DirLookup)
            {
                // Passes this view model so the lookup can call back into it. Field types other
                // than Document and DirLookup do nothing when clicked.
                _dirLookUpNavigationService.Navigate(this);
            }
        }

        [RelayCommand]
        public async void PersonToVisitSelectionChanged(VideoContact contact)
        {
            // The lookup is hidden first, so it closes even when the form has no DirLookup field
            // to receive the choice.
            _dirLookUpNavigationService.Hide();

            // Only the first DirLookup field receives the choice. Without one, the contact is not
            // stored, and a regular submit then sends no notification.
            var personToVisitDirLookup = RegistrationFields.FirstOrDefault(x => x.TypeEnum == RegistrationFieldTypeEnum.DirLookup);


            if (personToVisitDirLookup != null)
            {
                // The field shows the contact's display name, while the whole contact is kept for
                // the message sent on submit.
                personToVisitDirLookup.FieldValue = contact.displayName;
                _personToVisitContact = contact;
            }
        }

        [RelayCommand]
        public async void OnTypingDirLookup(string searchText)
        {
            await setupIdleTask();
        }

        /// <summary>
        /// Looks up the Graph user ID from the person-to-inform email. If no ID is found, it shows
        /// an alert and re-enables input. Otherwise it optionally prints a badge and starts a call
        /// to that user.
        /// </summary>
        private async Task submitPreRegVisitor(string emailToInform, string fname, string lname)
        {
            // Input is disabled for the whole submit. Only the failure branch turns it back on, so
            // after a successful start of the call it stays off.
            TextInputIsEnabled = false;
            var idPersonToInform = await GraphApiHelper.GetUserIDAsync(_appIdentity.CurrentAppToken, emailToInform);

            if (string.IsNullOrEmpty(idPersonToInform))
            {
                // The same message is shown in the popup and, with a "* " prefix, in the form's
                // error banner.
                var err = "Could not fetch user id of PersonToInForm " + emailToInform;

                _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                    _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                    () => new PopupViewModel(_serviceProvider,
                        LanguageStore.CurrentLanguageFileElements.PreRegisterButton, err, PopupViewModel.PopupIconType.Alert, true, false, "Close"));
                _modalPopupNavigationService.Navigate();

                ErrorForm = "* " + err;

                TextInputIsEnabled = true;
            }
            else
            {
                // Built from the looked-up ID. The email is used as the display name, and
                // isTeamsApp is false.
                var vidContact = new VideoContact()
                {
                    userId = idPersonToInform,
                    email = emailToInform,
                    displayName = emailToInform,
                    isTeamsApp = false
                };

                if (SettingStore.AppSettings.printBadges)
                {
                    _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                        _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                        () => new PopupViewModel(_serviceProvider,
                            LanguageStore.CurrentLanguageFileElements.RegisterButton,
                            "Printing Name Badge...",
                            PopupViewModel.PopupIconType.Loading, false, false, "Close"));
                    _modalPopupNavigationService.Navigate();

                    // Badge printing happens between two popups. The result only changes the
                    // wording of the second popup, which stays up for three seconds before the
                    // modal is closed.
                    var printResult = await printBadge(fname, lname);

                    var finalMsg = printResult ? "Name Badge Printed." : "Could not print name badge.";

                    _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                        _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                        () => new PopupViewModel(_serviceProvider,
                            LanguageStore.CurrentLanguageFileElements.RegisterButton,
                            $"{finalMsg} Calling {emailToInform} to inform about your visit...",
                            PopupViewModel.PopupIconType.Checkout, false, false, "Close"));
                    _modalPopupNavigationService.Navigate();

                    await Task.Delay(3000);
                    _closeModalNavigationService.Navigate();
                }


                // The call starts whether or not a badge was printed, and also when badge printing
                // is switched off.
                await _callChatManager.startCallEntry(_callNavigationService, vidContact, emailToInform);
            }
        }

        [RelayCommand]
        public async void SubmitRegister()
        {
            var form = RegistrationFields;

            // Every non-document field that is null or whitespace is set to the empty string, so a
            // field never touched is no longer null when HasErrors is read below.
            form.Where(x => 
                    x.TypeEnum != RegistrationFieldTypeEnum.Document
                    && (string.IsNullOrEmpty(x.FieldValue) || string.IsNullOrWhiteSpace(x.FieldValue)))
                .ToList().ForEach(x => x.FieldValue = "");


            // Field errors and unaccepted NDAs end the submit without a popup. The form itself is
            // left to show the state.
            var hasErrors = form.FirstOrDefault(x => x.TypeEnum != RegistrationFieldTypeEnum.Document && x.HasErrors) != null;

            if (hasErrors)
            {
                return;
            }

            // Each Document field must have its NDA accepted. AcceptedChecked and
            // NotAcceptedChecked set the flag checked here.
            var hasNotAcceptNDAErrors = form.FirstOrDefault(x => x.TypeEnum == RegistrationFieldTypeEnum.Document && !x.IsNDAAccepted) != null;

            if (hasNotAcceptNDAErrors)
            {
                return;
            }

            // A previous error is cleared once the form passes both checks, before any network
            // call.
            ErrorForm = string.Empty;

            if (IsPreRegistered)
            {
                // Pre-registration reads its three values by the fixed field names set in the
                // constructor.
                var emailToInform = form.FirstOrDefault(f => f.name == "PersonToInformAboutVisit").FieldValue;
                var fname = form.FirstOrDefault(f => f.name == "FirstName").FieldValue;
                var lname = form.FirstOrDefault(f => f.name == "LastName").FieldValue;

                await submitPreRegVisitor(emailToInform, fname, lname);
            }
            else
            {
                _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                    _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                    () => new PopupViewModel(_serviceProvider,
                        LanguageStore.CurrentLanguageFileElements.RegisterButton,
                        "Registering visitor...",
                        PopupViewModel.PopupIconType.Loading, false, false, "Close"));
                _modalPopupNavigationService.Navigate();

                // Posts the whole field list to the configured site and list. A false result shows
                // the localized alert and puts the same text in the error banner. The form stays
                // on screen.
                var resultPostList = await GraphApiHelper.RegisterSharepointList(_appIdentity.CurrentAppToken, form,
                    SettingStore.AppSettings.siteName, SettingStore.AppSettings.listName, false);

                if (resultPostList)
                {
                    var printResult = true;
                    // The regular form looks up its name fields by the keys in DataValues, since
                    // its fields come from settings rather than the fixed pre-registration names.
                    var fname = form.Find(x => x.name == DataValues.fnameRegisField).FieldValue;
                    var lname = form.Find(x => x.name == DataValues.lnameRegisField).FieldValue;


                    // A message is sent only when a contact was chosen and notifications are
                    // enabled. The {visitorName} placeholder becomes the first and last name
                    // joined by a space.
                    if (_personToVisitContact != null && SettingStore.AppSettings.ShowRegistrationEnableNotification)
                    {
                        _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                            _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                            () => new PopupViewModel(_serviceProvider,
                                LanguageStore.CurrentLanguageFileElements.RegisterButton,
                                LanguageStore.CurrentLanguageFileElements.RegisteredPopupMessage,
                                PopupViewModel.PopupIconType.Loading, false, false, "Close"));
                        _modalPopupNavigationService.Navigate();


                        var messageToSend = LanguageStore.CurrentLanguageFileElements.RegistrationPersonToVisitMessage
                            .Replace("{visitorName}", fname + " " + lname);

                        var sender = _serviceProvider.GetRequiredService<CallChatManager>();
                        await sender.sendMessageAsync(_personToVisitContact.userId, messageToSend);
                    }

                    if (SettingStore.AppSettings.printBadges)
                    {
                        _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                            _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                            () => new PopupViewModel(_serviceProvider,
                                LanguageStore.CurrentLanguageFileElements.RegisterButton,
                                "Printing Name Badge...",
                                PopupViewModel.PopupIconType.Loading, false, false, "Close"));
                        _modalPopupNavigationService.Navigate();


                        printResult = await printBadge(fname, lname);
                    }

                    // The badge result only adds a note to the success popup. Registration has
                    // already succeeded at this point.
                    var finalMsg = printResult ? string.Empty : "But could not print name badge.";

                    _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                        _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                        () => new PopupViewModel(_serviceProvider,
                            LanguageStore.CurrentLanguageFileElements.RegisterButton,
                            "Registered Successfully." + finalMsg,
                            PopupViewModel.PopupIconType.Checkout, false, false, "Close"));
                    _modalPopupNavigationService.Navigate();


                    // The success popup stays for five seconds, then the modal is closed and the
                    // app returns home.
                    await Task.Delay(5000);
                    _closeModalNavigationService.Navigate();

                    GoHome();
                }
                else
                {
                    _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(
                        _serviceProvider.GetRequiredService<ModalNavigationStore>(),
                        () => new PopupViewModel(_serviceProvider,
                            LanguageStore.CurrentLanguageFileElements.RegisterButton,
                            LanguageStore.CurrentLanguageFileElements.RegisteredPopupErrorMessage,
                            PopupViewModel.PopupIconType.Alert, true, false, "Close"));
                    _modalPopupNavigationService.Navigate();

                    ErrorForm = "* " + LanguageStore.CurrentLanguageFileElements.RegisteredPopupErrorMessage;
                }
            }
        }

        /// <summary>
        /// Returns true only when the printer host check passes and the reply, lower-cased, equals
        /// "ok". A failed check, another reply or any exception gives false, and an exception is
        /// logged.
        /// </summary>
        private async Task<bool> printBadge(string fname, string lname)
        {
            var printResult = true;

            try
            {
                // Runs on the thread pool. The local printResult is captured by the lambda, so the
                // value set inside is the one returned after the await.
                await Task.Run(async () =>
                {
                    if (await FnHelpers.EnsurePrinterHostAliveAsync(SettingStore.AppSettings.labelTypeForPrintBadges))
                    {
                        // Sends a pipe-separated command. For example, first name X, last name Y
                        // and domain "abc" give "print|Name : X|Surname : Y|ABC - Visitor
                        // Registration|" followed by the badge logo setting.
                        var result = await FnHelpers.SendDymoCommandAsync(
                            $"print|Name : {fname}|Surname : {lname}|{SettingStore.AppSettings.sharepointDomain.ToUpper()} - Visitor Registration|{SettingStore.InterfaceSettings.BadgeLogo}");
                        printResult = result.ToLower() == "ok";
                    }
                    else
                    {
                        printResult = false;
                    }
                });
            }
            catch (Exception e)
            {
                LoggingManager.log.Error($"Could not print badge: {e}");
                printResult = false;
            }

            return printResult;
        }

        /// <summary>
        /// Used by the back command, by the idle timer and after a successful regular registration.
        /// It hides the directory lookup, navigates back and closes the on-screen keyboard.
        /// </summary>
        [RelayCommand]
        public void GoHome()
        {
            _dirLookUpNavigationService.Hide();
            _homeNavigationService.Navigate();
            OnScreenKeyboard.Instance.Close();
        }

        [RelayCommand]
        public void CloseFlyoutDocument()
        {
            // Sends false on the plain token, the counterpart of the true sent by ClickField for a
            // Document field.
            WeakReferenceMessenger.Default.Send(new ValueChangedMessage<bool>(false), weakRefMessengerTokenForWebview);
        }

        /// <summary>
        /// The static language event is unhooked here, so the store no longer holds this instance.
        /// Both pending tasks are cancelled, so neither a search nor a GoHome runs after disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            LanguageStore.NewLanguageSelected -= _languageStore_NewLanguageSelected;
            cancelSearchTask();
            cancelIdleTask();

            // A string, rather than a ValueChangedMessage<bool>, is sent on the same token, so
            // receivers of that message type on this channel are told about disposal.
            WeakReferenceMessenger.Default.Send("dispose", weakRefMessengerTokenForWebview);
        }


        [RelayCommand]
        public void AcceptedChecked(RegistrationField field)
        {
            // Marks this Document field's NDA as accepted, which SubmitRegister requires for every
            // Document field.
            field.IsNDAAccepted = true;
        }

        [RelayCommand]
        public void NotAcceptedChecked(RegistrationField field)
        {
            field.IsNDAAccepted = false;
        }

        /// <summary>
        /// Writes a debug log when the instance is finalized, noting whether it was in
        /// pre-registration mode.
        /// </summary>
        ~RegistrationViewModel()
        {
            if (IsPreRegistered)
            {
                LoggingManager.log.Debug($"~RegistrationViewModel() - PreReg Visitor");
            }
            else
            {
                LoggingManager.log.Debug($"~RegistrationViewModel()");
            }
        }
    }
}
