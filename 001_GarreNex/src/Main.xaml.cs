/*
 * Runs a visitor checkout page. As the user types, visitors in the parent's PossibleVisits list
 * are matched by a prefix of their full name or email, and each match is listed as a clickable
 * line. Clicking a line fills the box and stores that visitor in VisitorToCheckout. The checkout
 * command then validates the entry through the view model and fires a Graph checkout in the
 * background. It returns to the main page without waiting for the checkout to finish. An idle
 * timer switches to the main page after two minutes without typing.
 */
using GarreNex.Data.Model;
using log4net;
using log4net.Config;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Resources;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Timer = System.Timers.Timer;

namespace GarreNex
{
    /// <summary>
    /// Interaction logic for Checkout.xaml
    /// </summary>
    public partial class Checkout : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private ParentWindow thisParent;
        public RelayCommand<CheckoutViewModel> CheckoutCommand
        {
            get; private set;
        }

        //Use for restart idle time
        private DateTime _lastKeyEnterInAllTextboxTime;

        public ParentWindow ThisParent
        {
            get { return thisParent; }
        }

        private CheckoutViewModel _checkoutViewModel = new CheckoutViewModel();
        public CheckoutViewModel CheckoutViewModel
        {
            get { return _checkoutViewModel; }
            set { _checkoutViewModel = value; OnPropertyChanged("CheckoutViewModel"); }
        }

        /// <summary>
        /// Visitor picked from the result list. realtimeQuery resets it to null on every focus and
        /// keystroke, so only a click made after the last keystroke is kept.
        /// </summary>
        private Fields _visitor;
        public Fields VisitorToCheckout
        {
            get { return _visitor; }
            set { _visitor = value; OnPropertyChanged("VisitorToCheckout"); }
        }

        public Checkout()
        {
            thisParent = Switcher.pageSwitcher;
            InitializeComponent();
            this.DataContext = this;

            CheckoutCommand = new RelayCommand<CheckoutViewModel>(CheckoutCommandHandler);

            timerCheckoutFormNoInput = new System.Timers.Timer();
            timerCheckoutFormNoInput.Elapsed += timerCheckoutFormNoInput_Elapsed;
            // The idle check runs every 15 seconds; the two-minute limit is applied in the Elapsed
            // handler.
            timerCheckoutFormNoInput.Interval = SettingsManager.ConvertSecondsToMillSeconds("15");
            timerCheckoutFormNoInput.Enabled = false;

            Loaded += Checkout_Loaded;
        }

        private Timer timerCheckoutFormNoInput;
        /// <summary>
        /// Fires on a thread-pool thread. The page switch is marshalled to the UI thread.
        /// </summary>
        void timerCheckoutFormNoInput_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            //Check for last key enter
            if ((DateTime.Now - _lastKeyEnterInAllTextboxTime).TotalMilliseconds > 120000)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Switcher.Switch(Pages.MainPage);
                }));
            }
        }

        public void stopCheckoutFormNoInputTimer()
        {
            if (timerCheckoutFormNoInput.Enabled)
            {
                timerCheckoutFormNoInput.Stop();
                timerCheckoutFormNoInput.Enabled = false;
            }
        }

        public void startCheckoutNoInputTimer()
        {
            if (!timerCheckoutFormNoInput.Enabled)
            {
                timerCheckoutFormNoInput.Enabled = true;
                timerCheckoutFormNoInput.Start();
            }
        }

        /// <summary>
        /// Runs the Graph checkout of VisitorToCheckout on a thread-pool thread. As an async void
        /// method, it returns to its caller at the first await.
        /// </summary>
        private async void checkoutAsync()
        {
            await Task.Run(() =>
            {
                return GraphAPIHelper.checkOutSharepointItem(VisitorToCheckout);
            });
        }

        /// <summary>
        /// A null EnterText is turned into an empty string first, so the validation sees text
        /// instead of null. The string indexer returns the validation message for EnterText; any
        /// non-empty message cancels the checkout. The try/catch only sees exceptions thrown before
        /// checkoutAsync's first await. The page switch follows right away.
        /// </summary>
        private void CheckoutCommandHandler(CheckoutViewModel obj)
        {
            if (obj.EnterText == null)
                obj.EnterText = "";

            if (obj["EnterText"] != string.Empty)
                return;

            try
            {
                checkoutAsync();
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Error at checking out guest : " + ex.ToString());
            }

            Switcher.Switch(Pages.MainPage);
        }

        /// <summary>
        /// Each time the page loads, it clears the entry and hides the result list, so a returning
        /// user starts empty.
        /// </summary>
        private void Checkout_Loaded(object sender, RoutedEventArgs e)
        {
            CheckoutViewModel.EnterText = null;
            borderStackSearch.Visibility = Visibility.Collapsed;
        }

        private void TbQuery_GotFocus(object sender, RoutedEventArgs e)
        {
            //Start for idle time
            _lastKeyEnterInAllTextboxTime = DateTime.Now;

            realtimeQuery(sender);
        }

        private void TbQuery_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void TbQuery_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            //Start for idle time
            _lastKeyEnterInAllTextboxTime = DateTime.Now;

            realtimeQuery(sender);
        }

        /// <summary>
        /// Example: the query "  Jo " becomes "jo". It matches a visitor named "John Smith", and
        /// also one whose non-empty email starts with "jo". An empty query hides the list but still
        /// adds every visitor, since every string starts with "". If nothing matched, the state
        /// stays NOTSTART and a "No results found" line is shown.
        /// </summary>
        private void realtimeQuery(object sender)
        {
            VisitorToCheckout = null;
            CheckoutViewModel.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.NOTSTART;
            var guestlist = ThisParent.PossibleVisits;
            string query = tbQuery.Text;
            query = query.Trim().ToLower();

            if (query.Length == 0)
            {
                borderStackSearch.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderStackSearch.Visibility = Visibility.Visible;
            }

            resultStack.Children.Clear();
            foreach (var visitor in guestlist)
            {
                string fullname = visitor.fields.FirstName + " " + visitor.fields.LastName;
                if ((!string.IsNullOrEmpty(visitor.fields.Email) && visitor.fields.Email.ToLower().StartsWith(query)) || fullname.ToLower().StartsWith(query))
                {
                    addItem(fullname, visitor.fields);
                    CheckoutViewModel.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.FOUND;
                }
            }

            if (CheckoutViewModel.IsValidCheckoutVisitor == CheckoutViewModel.ResultQuery.NOTSTART)
            {
                resultStack.Children.Add(new System.Windows.Controls.TextBlock() { Text = "No results found. Please make sure that you have already registered." });
            }
        }

        /// <summary>
        /// Each result line is sized from the query box height and the configured registration font
        /// size minus 5. The click handler captures this visitor's Fields. Setting tbQuery.Text
        /// here does not raise KeyUp, so the SELECTED state and the chosen visitor stay until the
        /// next keystroke or focus.
        /// </summary>
        private void addItem(string text, Fields visitor)
        {
            TextBlock block = new TextBlock();
            block.Text = text;
            block.Margin = new System.Windows.Thickness(2, 3, 2, 3);
            block.Cursor = System.Windows.Input.Cursors.Hand;
            block.Height = tbQuery.Height;
            block.FontSize = int.Parse(ControlSource.Instance["TextboxRegisFontSize"]) - 5;
            block.MouseLeftButtonUp += (sender, e) =>
            {
                CheckoutViewModel.IsValidCheckoutVisitor = CheckoutViewModel.ResultQuery.SELECTED;
                tbQuery.Text = (sender as TextBlock).Text;
                VisitorToCheckout = visitor;
                borderStackSearch.Visibility = Visibility.Collapsed;
            };
            // Hover highlight only; it has no effect on the selection.
            block.MouseEnter += (sender, e) => { (sender as TextBlock).Background = Brushes.PeachPuff; };
            block.MouseLeave += (sender, e) => { (sender as TextBlock).Background = Brushes.Transparent; };
            resultStack.Children.Add(block);
        }
    }
}
