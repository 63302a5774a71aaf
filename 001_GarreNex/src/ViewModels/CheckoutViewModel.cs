/*
 * Runs the visitor checkout screen. On construction it loads the visitors that can be checked out
 * from a SharePoint list through GraphApiHelper. As the user types, it filters them by email,
 * first name or last name, and sends bool messages to a flyout under a token unique to this
 * instance. Submitting checks out the selected visitor only when the text box holds exactly that
 * visitor's Title, and shows loading, success or error popups along the way. After loading, an
 * idle task goes home, and Dispose cancels both CancellableTasks.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GarreNex.AzureAPI;
using GarreNex.AzureAPI.Graph;
using GarreNex.AzureAPI.Identity;
using GarreNex.Models.AzureApi;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarreNex.ViewModels
{
    public partial class CheckoutViewModel : BaseViewModel
    {
//Properties
        public bool IsShowError => !string.IsNullOrEmpty(ErrorForm);

        /// <summary>
        /// The generated ErrorForm setter also raises a change for IsShowError, so the error line
        /// shows whenever the message is non-empty.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(IsShowError))]
        string _errorForm;

        /// <summary>
        /// SubmitCheckout and OnTextInputChanged both compare this visitor's fields.Title with
        /// TextInput; the search fills in that Title.
        /// </summary>
        public GraphItem SelectedVisitor { get; set; }

//Private Properties
        private readonly BackNavigationService _homeNavigationService;
        private readonly IServiceProvider _serviceProvider;
        private readonly AppIdentity _appIdentity;

        [ObservableProperty]
        ObservableCollection<GraphItem> _filterCheckoutVisitors;

        [ObservableProperty]
        string _textInput;

        /// <summary>
        /// Holds the full fetched list that searches filter. It is assigned only when the fetch
        /// returns at least one visitor.
        /// </summary>
        List<GraphItem> _fetchGraphCheckoutVisitors;

        private ModalNavigationService<PopupViewModel> _modalPopupNavigationService;

        private readonly CloseModalNavigationService _closeModalNavigationService;

        [ObservableProperty]
        double _searchTextFlyoutWidth;

        [ObservableProperty]
        bool _isShowLoading = true;

        [ObservableProperty]
        bool _textInputIsEnabled;

        /// <summary>
        /// Messages go out under this token, so only listeners that registered with this instance's
        /// token receive them.
        /// </summary>
        public string weakRefMessengerTokenForFlyout;

        CancellableTask IdleTask;
        CancellableTask searchTask;

//Constructors

        public CheckoutViewModel(IServiceProvider serviceProvider, BackNavigationService homeNavigationService) : base(serviceProvider)
        {
            _homeNavigationService = homeNavigationService;
            _serviceProvider = serviceProvider;
            _appIdentity = _serviceProvider.GetService<AppIdentity>();
            _filterCheckoutVisitors = new ObservableCollection<GraphItem>();
            _closeModalNavigationService = serviceProvider.GetRequiredService<CloseModalNavigationService>();
            // The token joins "CheckoutVM" with local time down to milliseconds (format
            // yyyyMMdd_HH:mm:ss.fff).
            weakRefMessengerTokenForFlyout = $"CheckoutVM{DateTime.Now.ToLocalTime().ToString("yyyyMMdd_HH:mm:ss.fff", CultureInfo.InvariantCulture)}";
            // This is async void and is not awaited, so the constructor returns before any
            // visitors arrive; IsShowLoading stays true until the fetch ends.
            fetchVisitors();
        }

        //commands

        [RelayCommand]
        public void CheckoutSelectionChanged()
        {
            // Picking a visitor sends false, paired with the true that each finished search sends.
            WeakReferenceMessenger.Default.Send<ValueChangedMessage<bool>, string>(new ValueChangedMessage<bool>(false), weakRefMessengerTokenForFlyout);
        }

        [RelayCommand]
        public void GoHome()
        {
            _homeNavigationService.Navigate();
            OnScreenKeyboard.Instance.Close();
        }

         [RelayCommand]
        public async void SubmitCheckout()
        {
            OnScreenKeyboard.Instance.Close();
			// The three guards return silently: a visitor must be selected, the text must be
			// non-blank, and the text must equal the Title exactly. For a visitor Ann Lee, Title
			// is "Ann Lee", so "ann lee" is rejected by the case-sensitive Equals.
			if (SelectedVisitor == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(TextInput) || string.IsNullOrWhiteSpace(TextInput))
            {
                return;
            }
            if (!SelectedVisitor.fields.Title.Equals(TextInput))
            {
                return;
            }
            ErrorForm = string.Empty;
            // The loading popup goes up before the Graph call is awaited and is then replaced by
            // the success or error popup.
            _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(_serviceProvider.GetRequiredService<ModalNavigationStore>(), () => new PopupViewModel(_serviceProvider, LanguageStore.CurrentLanguageFileElements.CheckoutButton, "Checking out visitor...", PopupViewModel.PopupIconType.Loading, false, false, "Close"));
            _modalPopupNavigationService.Navigate();
            if (await GraphApiHelper.CheckOutSharepointItem(_appIdentity.CurrentAppToken, SelectedVisitor.fields))
            {
                _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(_serviceProvider.GetRequiredService<ModalNavigationStore>(), () => new PopupViewModel(_serviceProvider, LanguageStore.CurrentLanguageFileElements.CheckoutButton, "Check Out Successfully", PopupViewModel.PopupIconType.Checkout, false, false, "Close"));
                _modalPopupNavigationService.Navigate();
                // The success popup stays for two seconds, then the modal is closed before
                // returning home.
                await Task.Delay(2000);
                _closeModalNavigationService.Navigate();
                GoHome();
            }
            else
            {
                _modalPopupNavigationService = new ModalNavigationService<PopupViewModel>(_serviceProvider.GetRequiredService<ModalNavigationStore>(), () => new PopupViewModel(_serviceProvider, LanguageStore.CurrentLanguageFileElements.CheckoutButton, LanguageStore.CurrentLanguageFileElements.CheckoutPopupErrorMessage, PopupViewModel.PopupIconType.Alert, showReload: true, false, "Close"));
                _modalPopupNavigationService.Navigate();
                // The error is also written to ErrorForm, so it stays on the form after the popup
                // is closed.
                ErrorForm = $"* {LanguageStore.CurrentLanguageFileElements.CheckoutPopupErrorMessage}";
            }
        }

// private methods
        async void fetchVisitors()
        {  
            IsShowLoading = true;
            List<GraphItem> visitorsCheckout = new List<GraphItem>();
            try
            {
                visitorsCheckout = await GraphApiHelper.FetchVisitorSharepointForCheckout(_appIdentity.CurrentAppToken, SettingStore.AppSettings.siteName, SettingStore.AppSettings.listName);
                LoggingManager.log.Info($"Found visitors to checkout = {visitorsCheckout.Count}");
                if (visitorsCheckout.Any())
                {
                    _fetchGraphCheckoutVisitors = visitorsCheckout;
                    TextInputIsEnabled = true; 
                }
                else
                {
                    // An earlier error message is kept; the no-visitor text fills in only an empty
                    // form error.
                    if (string.IsNullOrEmpty(ErrorForm))
                    {
                        ErrorForm = $"* {LanguageStore.CurrentLanguageFileElements.CheckoutNoVisitor}";
                    }
                    TextInputIsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // On an exception its message is shown, and TextInputIsEnabled keeps its current
                // value.
                ErrorForm = $"* {ex.Message}";
            }
            // The idle task starts whatever the fetch outcome, and the returned task is not
            // awaited.
            setupIdleTask();
            IsShowLoading = false;
        }

        public override void Dispose()
        {
            base.Dispose();
            cancelIdleTask();
            cancelSearchTask();
            // Tells the flyout registered under this token that the view model is going away.
            WeakReferenceMessenger.Default.Send<string, string>("dispose", weakRefMessengerTokenForFlyout);
        }

        void cancelIdleTask()
        {
            if (IdleTask != null)
            {
                // Setting the field to null lets a later setup or Dispose skip an already
                // cancelled task.
                IdleTask.Cancel();
                IdleTask = null;
            }
        }

        public async Task setupIdleTask()
        {
            cancelIdleTask();
            // Each call cancels any earlier idle task first, so at most one idle task is held at a
            // time.
            IdleTask = new CancellableTask(setTimerIdleCheckout, "idleCheckout");
            await IdleTask.runTaskAsync(TimeSpan.FromMinutes(2));
        }

        async Task setTimerIdleCheckout(CancellationToken token)
        {
            // Ignores the token and navigates home, which also closes the on-screen keyboard.
            GoHome();
        }

        void cancelSearchTask()
        {
            if (searchTask != null)
            {
                searchTask.Cancel();
                searchTask = null;
            }
        }

        public async Task setupSearchTask()
        {
            // Each text change cancels the pending search and starts a new one with a 200 ms span.
            cancelSearchTask();
            searchTask = new CancellableTask(searchCheckoutAsync, "searchCheckout");
            await searchTask.runTaskAsync(TimeSpan.FromMilliseconds(200));
        }

        async Task searchCheckoutAsync(CancellationToken token)
        {
            // Old results are cleared first, so blank input leaves the list empty.
            FilterCheckoutVisitors?.Clear();
           
            // Blank input yields null. Otherwise a visitor matches when any non-empty email, first
            // name or last name contains the text, ignoring case; "lee" matches LastName "Lee".
            var val = string.IsNullOrEmpty(TextInput) || string.IsNullOrWhiteSpace(TextInput)
                ? null
                : _fetchGraphCheckoutVisitors
                            .Where(x => (!string.IsNullOrEmpty(x.fields.Email) && x.fields.Email.Contains(TextInput, StringComparison.InvariantCultureIgnoreCase)) ||
                            (!string.IsNullOrEmpty(x.fields.FirstName) && x.fields.FirstName.Contains(TextInput, StringComparison.InvariantCultureIgnoreCase)) ||
                            (!string.IsNullOrEmpty(x.fields.LastName) && x.fields.LastName.Contains(TextInput, StringComparison.InvariantCultureIgnoreCase)));
            
            if (val != null)
            {
                // Each match's Title is rewritten as "FirstName LastName", the value
                // SubmitCheckout compares with TextInput.
                val.ToList().ForEach(x => { x.fields.Title = $"{x.fields.FirstName} {x.fields.LastName}"; });
            }
            
            if(val != null)
            {
                // Assigning a new collection raises a property change, so bound lists refresh.
                FilterCheckoutVisitors = new ObservableCollection<GraphItem>(val);
            }
            

            // True is sent even when nothing matched.
            WeakReferenceMessenger.Default.Send<ValueChangedMessage<bool>, string>(new ValueChangedMessage<bool>(true), weakRefMessengerTokenForFlyout);
        }

        /// <summary>
        /// The finalizer only logs.
        /// </summary>
        ~CheckoutViewModel()
        {
            LoggingManager.log.Debug("~CheckoutViewModel()");
        }

        partial void OnTextInputChanged(string? oldValue, string newValue)
        {
           // When the text becomes the selected visitor's Title, as after a pick, no new search
           // starts.
           if(newValue.Equals(SelectedVisitor?.fields.Title))
           {
                return;
            }
            setupSearchTask();
        }
    }
}
