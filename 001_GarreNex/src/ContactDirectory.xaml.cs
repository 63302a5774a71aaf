/*
 * Runs a directory search screen that looks up people to call and starts the call through the
 * parent window. Typing, focus and the clear button each record a timestamp and start a 50 ms
 * polling timer. The search runs on the UI thread once 300 ms pass with no new key. The search
 * goes to one of three sources depending on the settings. Results from the Lync manager come back
 * through the two events subscribed in the constructor. They are filtered, sorted and written into
 * the parent's Contacts collection. A second timer returns to the main page after two minutes
 * without a keystroke.
 */
using GarreNex.Data.Database;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Lync.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Security;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Timer = System.Timers.Timer;

namespace GarreNex
{
    /// <summary>
    /// Interaction logic for ContactDirectory.xaml
    /// </summary>
    public partial class ContactDirectory : UserControl, INotifyPropertyChanged, ISwitchable
    {
        /// <summary>
        /// Bound to each contact result; runs CallFromSearchHandler with the clicked
        /// ContactWrapper.
        /// </summary>
        public RelayCommand<ContactWrapper> CallFromSearch
        {
            get; private set;
        }
        /// <summary>
        /// Bound to each Graph (Teams) result; runs CallFromGraphSearchHandler.
        /// </summary>
        public RelayCommand<GarreNex.Data.Model.GraphUser> CallFromGraphSearch
        {
            get; private set;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private ICommand searchTextBoxButtonCmd;

        /// <summary>Handle the clear button pressed in the search box.</summary>
        public ICommand SearchTextBoxButtonCmd
        {
            get
            {
                // Created on first read and cached. It acts only when the parameter is a TextBox,
                // and it clears searchTextbox itself rather than the parameter. Starting the delay
                // timer on an empty box makes searchFunction fall back to the default contact
                // list.
                return searchTextBoxButtonCmd ?? (searchTextBoxButtonCmd = new SimpleCommand
                {
                    CanExecuteDelegate = x => true,
                    ExecuteDelegate = x =>
                    {
                        if (x is TextBox)
                        {
                            searchTextbox.Text = "";
                            startSearchDelayTimer();
                            _lastKeySearchDownTime = DateTime.Now;
                        }
                    }
                });
            }
        }


        /// <summary>
        /// Polls every 50 ms. It fires the search only after 300 ms without input, which turns the
        /// 50 ms ticks into a debounce.
        /// </summary>
        private Timer timerDelaySearch;
        /// <summary>
        /// Last keystroke or focus time. The delay timer and the idle timer both compare against
        /// it. It stays DateTime.MinValue until the first key or focus, so any idle check made
        /// before then counts as long idle.
        /// </summary>
        private DateTime _lastKeySearchDownTime;
        private ParentWindow thisParent;
        private Timer timerSearchNoInput;

        public ParentWindow ThisParent
        {
            get { return thisParent; }
        }

        /// <summary>
        /// Width of a contact card. It is recomputed from the screen width when the control loads.
        /// </summary>
        private double _contactCardSize = 400;
        public double ContactCardSize
        {
            get { return _contactCardSize; }
            set { _contactCardSize = value; OnPropertyChanged("ContactCardSize"); }
        }

        //Contact card font size
        private double _contactCardFontSize = 15;
        public double ContactCardFontSize
        {
            get { return _contactCardFontSize; }
            set { _contactCardFontSize = value; OnPropertyChanged("ContactCardFontSize"); }
        }

        /// <summary>
        /// Raises PropertyChanged for the bindings. The control is its own DataContext, so the card
        /// size and font bindings rely on this.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region ISwitchable Members
        public void UtilizeState(object state)
        {
        }
        #endregion

        public ContactDirectory()
        {
            try
            {
                // The parent is read before InitializeComponent, and everything below uses it. If
                // Switcher.pageSwitcher is not set yet, the catch below reports a failure and
                // leaves the timers and commands unset.
                thisParent = Switcher.pageSwitcher;
                InitializeComponent();
                this.DataContext = this;

                manualResetIsConfirmedEvent = new ManualResetEvent(false);

                // SFB searches are asynchronous: searchFunction only starts them, and results come
                // back through these two handlers, possibly on another thread.
                thisParent._lyncManager.SearchResultContacts += search_resultContacts;
                thisParent._lyncManager.SearchResultDefaultContacts += search_resultFromDefaultContacts;

                timerDelaySearch = new Timer();
                timerDelaySearch.Elapsed += timerDelaySearch_Elapsed;
                timerDelaySearch.Interval = 50; //delay search duration
                timerDelaySearch.Enabled = false;

                CallFromSearch = new RelayCommand<ContactWrapper>(CallFromSearchHandler);

                //Graph Related
                CallFromGraphSearch = new RelayCommand<GarreNex.Data.Model.GraphUser>(CallFromGraphSearchHandler);

                _dialogCoordinator = DialogCoordinator.Instance;

                //Logout no input
                timerSearchNoInput = new System.Timers.Timer();
                timerSearchNoInput.Elapsed += timerSearchNoInput_Elapsed;
                // The idle check runs every 15 seconds (converted by SettingsManager). The
                // two-minute limit is enforced in the Elapsed handler, not by this interval.
                timerSearchNoInput.Interval = SettingsManager.ConvertSecondsToMillSeconds("15");
                timerSearchNoInput.Enabled = false;

                Loaded += ContactDirectory_Loaded;
            }
            catch (Exception ex)
            {
                string msgToShow = String.Format("Could not show contact directory properly.\r\n");
                LoggingManager.log.Error(msgToShow + "\t--- " + ex.Message);
                MessageBox.Show(msgToShow + "See log file for more information", ConfigurationManager.AppSettings["appName"], MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        void ContactDirectory_Loaded(object sender, RoutedEventArgs e)
        {
            // Despite the name, this is two thirds of the primary screen width. From it the code
            // subtracts 58 (13*4 + 2*3) and the configured scroll bar width. Example: 1920 px
            // gives 1280; minus 58 and a scroll bar of 20 gives 1202, which is above 560, so the
            // font grows to 20.
            double halfscreen = (SystemParameters.PrimaryScreenWidth / 3) * 2;
            // The scroll bar width is parsed with the invariant culture, so the configured value
            // must use a dot as the decimal separator.
            double sumResult = halfscreen - Convert.ToDouble(13 * 4 + 2 * 3) - double.Parse(ControlSource.Instance["ScrollBarWidthInLookUp"], System.Globalization.CultureInfo.InvariantCulture);
            ContactCardSize = sumResult;
            LoggingManager.log.Debug("ContactDirectory_Loaded() ContactCardSize = " + ContactCardSize);
            if (ContactCardSize > 560)
            {
                ContactCardFontSize = 20;
            }
        }

        /// <summary>
        /// Fires on a thread-pool thread every 15 seconds. When the last keystroke is more than
        /// 120000 ms (two minutes) old, it switches to the main page. The page switch is marshalled
        /// to the UI thread. The timer itself is not stopped here.
        /// </summary>
        void timerSearchNoInput_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Check for last key enter
            if ((DateTime.Now - _lastKeySearchDownTime).TotalMilliseconds > 120000)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Switcher.Switch(Pages.MainPage);
                }));
            }
        }

        /// <summary>
        /// Public pair so that page-switching code elsewhere can arm or disarm the idle check. The
        /// Enabled guard makes repeated calls harmless.
        /// </summary>
        public void stopSearchNoInputTimer()
        {
            if (timerSearchNoInput.Enabled)
            {
                timerSearchNoInput.Stop();
                timerSearchNoInput.Enabled = false;
            }
        }

        public void startSearchNoInputTimer()
        {
            if (!timerSearchNoInput.Enabled)
            {
                timerSearchNoInput.Enabled = true;
                timerSearchNoInput.Start();
            }
        }

        #region SpeechRecognition

        private readonly IDialogCoordinator _dialogCoordinator;
        private bool isSpeechUsed;
        /// <summary>
        /// Set to true whenever speech is not in use. A call from a search result goes ahead only
        /// while this is true, and the flag is cleared right before the call so one confirmation
        /// allows one call.
        /// </summary>
        private bool isConfirmedCallingContact;
        private ManualResetEvent manualResetIsConfirmedEvent;
        #endregion

        /// <summary>
        /// Resets the screen to the default list. Focus is deferred to ContextIdle priority so it
        /// lands after the control has been laid out. Any pending debounced search is dropped.
        /// </summary>
        public void initDefaultDir()
        {
            searchTextbox.Text = "";
            thisParent.getDefaultContactList();
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
            {
                searchTextbox.Focus();
            }));

            stopSearchDelayTimer();
        }

        #region Graph


        private async void CallFromGraphSearchHandler(GarreNex.Data.Model.GraphUser contact)
        {
            VideoContact vcontact = new VideoContact();
            string _sipValue = "";
            // A Graph user without a user principal name falls back to the mail value as the
            // address to call.
            if (!string.IsNullOrEmpty(contact.userPrincipalName))
            {
                _sipValue = contact.userPrincipalName;
            }
            else
            {
                _sipValue = contact.mail;
            }

            vcontact.Sipaddress = _sipValue;
            vcontact.Label = contact.displayName;

            try
            {
                // Failures from CallHandler are logged and shown in a message box instead of
                // escaping this async void handler.
                await thisParent.CallHandler(vcontact);
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error(ex.Message);
                MessageBox.Show(ex.Message + "\r\nSee log file for more information", ConfigurationManager.AppSettings["appName"], MessageBoxButton.OK, MessageBoxImage.Error);

            }

        }
        #endregion
        /// <summary>
        /// Without speech, the call goes straight through. With speech, it goes through only if
        /// isConfirmedCallingContact was set beforehand. Either way, isSpeechUsed is cleared at the
        /// end, so the speech path applies to one result only.
        /// </summary>
        private async void CallFromSearchHandler(ContactWrapper contact)
        {
            //For speech function
            if (!isSpeechUsed)
            {
                isConfirmedCallingContact = true;
            }

            if (isConfirmedCallingContact)
            {
                isConfirmedCallingContact = false;
                VideoContact vcontact = new VideoContact();
                vcontact.Sipaddress = contact.SipAddress;
                vcontact.Label = contact.DisplayName;

                try
                {
                    await thisParent.CallHandler(vcontact);
                }
                catch (Exception ex)
                {
                    LoggingManager.log.Error(ex.Message);
                    MessageBox.Show(ex.Message + "\r\nSee log file for more information", ConfigurationManager.AppSettings["appName"], MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            isSpeechUsed = false;
        }

        /// <summary>
        /// Every key release re-stamps the time. Because startSearchDelayTimer ignores an already
        /// running timer, typing keeps pushing the 300 ms window forward instead of restarting the
        /// timer.
        /// </summary>
        private void searchTextbox_KeyUp(object sender, KeyEventArgs e)
        {
            startSearchDelayTimer();
            _lastKeySearchDownTime = DateTime.Now;
        }

        /// <summary>
        /// Empty or whitespace text restores the default list. Otherwise the trimmed text is
        /// searched in the configured source: SFB returns later through the events, while Teams and
        /// Local filter cached lists right away. The method is async void, so the awaited photo
        /// fetches finish after the caller has returned.
        /// </summary>
        private async void searchFunction()
        {
            if (string.IsNullOrWhiteSpace(searchTextbox.Text))
            {
                thisParent.getDefaultContactList();
            }
            else
            {
                if (ThisParent.Settings.DirectorySourceEnum == DirectorySourceEnum.SFB)
                {
                    if (thisParent.Settings.ShowSearchFavOnly)
                    {
                        // With ShowSearchFavOnly, only the parent's default contacts are searched,
                        // and the results arrive through search_resultFromDefaultContacts.
                        // Otherwise the full directory is searched, and the results arrive through
                        // search_resultContacts.
                        thisParent._lyncManager.searchFromDefaultContacts(searchTextbox.Text.Trim(), thisParent.DefaultContacts);
                    }
                    else
                    {
                        thisParent._lyncManager.searchContacts(searchTextbox.Text.Trim());
                    }
                }
                else if (ThisParent.Settings.DirectorySourceEnum == DirectorySourceEnum.Teams)
                {
                    //For Lookup
                    if (ThisParent.Settings.IsMultipleDirectories)
                    {
                        // With multiple directories, the cached Graph list is looked up by the
                        // current company's name. That key must be present in
                        // DefaultGraphContactMultiCompanies.
                        var tempDefaultGraphContactList = ThisParent.DefaultGraphContactMultiCompanies[ThisParent.CurrentCompanyForMultipleCompaniesLookup.name];

                        ThisParent.GraphContacts = FunctionHelper.searchFromDefaultGraphContacts(searchTextbox.Text.Trim(), tempDefaultGraphContactList);

                        if (ThisParent.GraphContacts != null)
                        {
                            // Photos are fetched only for the matches, taken from the same cached
                            // list that was searched.
                            await FunctionHelper.fetchPhotoFromSearching(ThisParent.GraphContacts, tempDefaultGraphContactList);
                        }
                    }
                    else
                    {
                        ThisParent.GraphContacts = FunctionHelper.searchFromDefaultGraphContacts(searchTextbox.Text.Trim(), ThisParent.DefaultGraphContacts);
                        if (ThisParent.GraphContacts != null)
                        {
                            await FunctionHelper.fetchPhotoFromSearching(ThisParent.GraphContacts, ThisParent.DefaultGraphContacts);
                        }
                    }

                }
                else if (ThisParent.Settings.DirectorySourceEnum == DirectorySourceEnum.Local)
                {
                    ThisParent.Contacts = FunctionHelper.searchFromDefaultLocalContacts(searchTextbox.Text.Trim(), ThisParent.DefaultLocalContacts);
                }
            }
        }

        /// <summary>
        /// Enabled and Start/Stop are toggled together behind a guard. Repeated start calls
        /// therefore never reset the timer.
        /// </summary>
        private void stopSearchDelayTimer()
        {
            if (timerDelaySearch.Enabled)
            {
                timerDelaySearch.Stop();
                timerDelaySearch.Enabled = false;
            }
        }

        private void startSearchDelayTimer()
        {
            if (!timerDelaySearch.Enabled)
            {
                timerDelaySearch.Enabled = true;
                timerDelaySearch.Start();
            }
        }

        /// <summary>
        /// Marshals onto the UI thread because the Lync manager may raise this event from another
        /// thread. Only entries whose address starts with "sip:" (any case) are kept, and that
        /// prefix is stripped. The list is then sorted by DisplayName and replaced with a new
        /// collection so bindings see one change. In speech mode, the first match is called.
        /// </summary>
        private void search_resultFromDefaultContacts(IEnumerable<ContactWrapper> _searchResults)
        {
            this.Dispatcher.Invoke(() =>
            {
                thisParent.Contacts.RemoveAll(x => true);
                foreach (ContactWrapper contactWrapper in _searchResults)
                {
                    if (contactWrapper.SipAddress.ToLower().StartsWith("sip:"))
                    {
                        contactWrapper.SipAddress = contactWrapper.SipAddress.Replace("sip:", "");
                        thisParent.Contacts.Add(contactWrapper);
                    }
                }

                var contactSorting = from i in thisParent.Contacts orderby i.DisplayName select i;
                thisParent.Contacts = new ObservableCollection<ContactWrapper>(contactSorting);

                if (isSpeechUsed && thisParent.Contacts.Count > 0)
                {
                    CallFromSearchHandler(thisParent.Contacts[0]);
                }
                // flag to trigger speech result regardless no matching results
                if (isSpeechUsed)
                {
                    isSpeechUsed = false;
                }
            });
        }

        /// <summary>
        /// Same flow as search_resultFromDefaultContacts, but it starts from raw Lync contacts.
        /// Each contact is first added to the group subscription for presence, even when its
        /// address is later filtered out.
        /// </summary>
        private void search_resultContacts(SearchResults _searchResults)
        {
            this.Dispatcher.Invoke(() =>
            {
                thisParent.Contacts.RemoveAll(x => true);
                foreach (Contact contact in _searchResults.Contacts)
                {
                    //For presence notify
                    thisParent.groupContactSubscription.AddContact(contact);

                    //Change to contact wrapper
                    ContactWrapper contactWrapper = new ContactWrapper(contact);
                    if (contactWrapper.SipAddress.ToLower().StartsWith("sip:"))
                    {
                        contactWrapper.SipAddress = contactWrapper.SipAddress.Replace("sip:", "");
                        thisParent.Contacts.Add(contactWrapper);
                    }
                }

                var contactSorting = from i in thisParent.Contacts orderby i.DisplayName select i;
                thisParent.Contacts = new ObservableCollection<ContactWrapper>(contactSorting);

                if (isSpeechUsed && thisParent.Contacts.Count > 0)
                {
                    CallFromSearchHandler(thisParent.Contacts[0]);
                }

                // flag to trigger speech result regardless no matching results
                if (isSpeechUsed)
                {
                    isSpeechUsed = false;
                }
            });
        }

        /// <summary>
        /// Runs on a thread-pool thread. It acts only once more than 300 ms have passed since the
        /// last input. Example: key at t=0 ms, ticks at 50–300 ms do nothing, and the tick near 350
        /// ms stops the timer and searches. Both steps run on the UI thread because searchFunction
        /// reads searchTextbox.
        /// </summary>
        private void timerDelaySearch_Elapsed(object sender, ElapsedEventArgs e)
        {
            //Make delay 300 ms to prevent to quickly file search
            if ((DateTime.Now - _lastKeySearchDownTime).TotalMilliseconds > 300)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    stopSearchDelayTimer();
                    searchFunction();
                }));
            }
        }

        /// <summary>
        /// Focusing the box stamps the time and arms the debounce, so a search (or default reload)
        /// runs about 300 ms after focus.
        /// </summary>
        private void searchTextbox_GotFocus(object sender, RoutedEventArgs e)
        {
            _lastKeySearchDownTime = DateTime.Now;
            startSearchDelayTimer();
        }

        private void searchTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            stopSearchDelayTimer();
        }

        /// <summary>
        /// Marks touch-scroll boundary feedback as handled, which keeps the window from being
        /// dragged when panning past the end of the list.
        /// </summary>
        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Calls the currently selected company itself, using its SIP address and showing its name
        /// as the label.
        /// </summary>
        private async void MultiCompanyHeaderButton_Click(object sender, RoutedEventArgs e)
        {
            VideoContact vcontact = new VideoContact();
            vcontact.Sipaddress = thisParent.CurrentCompanyForMultipleCompaniesLookup.sipAddress;
            vcontact.Label = thisParent.CurrentCompanyForMultipleCompaniesLookup.name;
            try
            {
                await thisParent.CallHandler(vcontact);
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error(ex.Message);
                MessageBox.Show(ex.Message + "\r\nSee log file for more information", ConfigurationManager.AppSettings["appName"], MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
