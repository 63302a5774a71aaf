/*
 * Drives a checkout search box whose results open in a flyout, controlled by messages sent on a
 * token passed to the constructor. A true bool message opens the flyout under the search box. A
 * false one closes it and, if a result is selected, copies it into the view model and moves focus
 * to the submit button. A "dispose" string message on the same token removes both registrations.
 * ViewModel is not set here, so the owner must assign it before messages or focus events arrive.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GarreNex.Utils;
using GarreNex.ViewModels;
using Microsoft.UI.Xaml.Controls;
using System;

namespace GarreNex.Views
{
    /// <summary>
    /// Interaction logic for Checkout.xaml
    /// </summary>
    public sealed partial class Checkout : UserControl, IViewModelUserControl<CheckoutViewModel>
    {
        public CheckoutViewModel ViewModel { get; set; }
       
        public Checkout(string weakRefMessengerTokenForFlyout)
        {
            this.InitializeComponent();

            // This register is used to open and close the search flyout
            WeakReferenceMessenger.Default.Register<ValueChangedMessage<bool>, string>(this, weakRefMessengerTokenForFlyout, (r, m) =>
            {
                if (m.Value)
                {
                    FnHelpers.invokeIfNecessary(() =>
                    {
                        this.showSearchFlyout();
                    });
                }
                else
                {

                    FnHelpers.invokeIfNecessary(() =>
                    {
                        this.flyoutCheckoutList.Hide();
                        // Only a GraphItem selection is taken; with nothing selected, closing the
                        // flyout leaves the view model unchanged.
                        if (LVSearchFilter.SelectedItem is Models.AzureApi.GraphItem selectedResultItem)
                        {
                            this.ViewModel.SelectedVisitor = selectedResultItem;
                            this.ViewModel.TextInput = selectedResultItem.fields.Title;
                            this.submitButton.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
                        }
                    });
                }

            });

            // This is used to unregister the messages when the view is disposed
            WeakReferenceMessenger.Default.Register<string, string>(this, weakRefMessengerTokenForFlyout, (r, message) =>
            {
                // Other strings on this token are ignored, and case is ignored, so "Dispose" also
                // unregisters.
                if (message.Equals("dispose", StringComparison.InvariantCultureIgnoreCase))
                {
                    WeakReferenceMessenger.Default.Unregister<ValueChangedMessage<bool>, string>(this, weakRefMessengerTokenForFlyout);
                    WeakReferenceMessenger.Default.Unregister<string, string>(this, weakRefMessengerTokenForFlyout);
                }
            });
        }

        async private void TextBox_GotFocus(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Each focus gain shows the on-screen keyboard and asks the view model to set up its
            // idle task; losing focus closes the keyboard.
            OnScreenKeyboard.Instance.Show();
            ViewModel.setupIdleTask();
        }

        private void TextBox_LostFocus(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            OnScreenKeyboard.Instance.Close();
        }

        private void setSearchFlyoutWindow()
        {
            var searchTextWidth = this.tbSearch.ActualWidth;

            this.minWflyout.Value = searchTextWidth;

            // For a search box 400 wide, the flyout minimum becomes 400 and the view model width
            // 397.
            this.ViewModel.SearchTextFlyoutWidth = searchTextWidth - 3;
        }

        public void showSearchFlyout()
        {
            if (!this.flyoutCheckoutList.IsOpen)
            {
                this.flyoutCheckoutList.ShowAt(tbSearch);
                // Sizing runs after ShowAt and only when the flyout was closed, so repeated open
                // messages neither reopen nor resize it.
                this.setSearchFlyoutWindow();
            }
        }

        ~Checkout()
        {
            // Logs when the garbage collector finalizes this view.
            Utils.LoggingManager.log.Debug("~Checkout()");
        }
    }
}
