/*
 * Code-behind for a registration form. It sizes the form's columns and scroll area from the root
 * grid, and opens two flyouts when messages arrive: one holds a web view and one holds a search
 * list. Three handlers on the default weak-reference messenger use the token passed to the
 * constructor. A bool on that token shows or hides the web view. A bool on the "preReg_" token
 * shows the search list or, when false, copies the chosen visitor into the form. A "dispose"
 * string tears everything down. ViewModel must be assigned before sizes or messages arrive,
 * because most handlers use it without a null check.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GarreNex.Models.AzureApi;
using GarreNex.Utils;
using GarreNex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.Views
{
    public sealed partial class Registration : UserControl, IViewModelUserControl<RegistrationViewModel>
    {
        /// <summary>
        /// Assigned from outside after construction, and set to null by the "dispose" message.
        /// </summary>
        public RegistrationViewModel ViewModel { get; set; }

        public Registration(string weakRefMessengerTokenForWebview)
        {
            InitializeComponent();
            grdRoot.SizeChanged += GrdRoot_SizeChanged;
            // Clearing Source unloads the page once the flyout closes; showWebviewFlyout sets it
            // again on the next open.
            flyoutWebview.Closed += (s, e) =>
            {
                agreementWV.Source = null;
            };

            WeakReferenceMessenger.Default.Register<ValueChangedMessage<bool>, string>(this, weakRefMessengerTokenForWebview, (r, m) =>
            {
                if (m.Value)
                {
                    FnHelpers.invokeIfNecessary(() => showWebviewFlyout());
                    return;
                }
                FnHelpers.invokeIfNecessary(() => flyoutWebview.Hide());
            });

            WeakReferenceMessenger.Default.Register<ValueChangedMessage<bool>, string>(this, "preReg_" + weakRefMessengerTokenForWebview, (r, m) =>
            {
                if (m.Value)
                {
                    FnHelpers.invokeIfNecessary(() => showSearchFlyout());
                    return;
                }
                // A false value ends a search. If the list's selected item is a GraphItem, its
                // fields fill the form; the flyout is hidden either way.
                FnHelpers.invokeIfNecessary(() =>
                {
                    if (LVSearchFilter.SelectedItem is GraphItem visitor)
                    {
                        ViewModel.SelectedPreRegVisitor = visitor;
                        ViewModel.PreRegTextInput = visitor.fields.TitleCompany;
                        // FirstOrDefault gives null when a name is missing, so RegistrationFields
                        // must contain all five of these field names or the assignment throws.
                        ViewModel.RegistrationFields.FirstOrDefault(f => f.name == "FirstName").FieldValue = visitor.fields.FirstName;
                        ViewModel.RegistrationFields.FirstOrDefault(f => f.name == "LastName").FieldValue = visitor.fields.LastName;
                        ViewModel.RegistrationFields.FirstOrDefault(f => f.name == "Company").FieldValue = visitor.fields.Company;
                        ViewModel.RegistrationFields.FirstOrDefault(f => f.name == "Email").FieldValue = visitor.fields.Email;
                        ViewModel.RegistrationFields.FirstOrDefault(f => f.name == "PersonToInformAboutVisit").FieldValue = visitor.fields.PersonToInformAboutVisit;
                        submitButton.Focus(FocusState.Programmatic);
                    }
                    flyoutCheckoutList.Hide();
                });
            });

            // String messages share the web view token, and only "dispose", compared ignoring
            // case, has any effect.
            WeakReferenceMessenger.Default.Register<string, string>(this, weakRefMessengerTokenForWebview, (r, message) =>
            {
                if (message.Equals("dispose", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Removes all three registrations and the size handler. ViewModel becomes null,
                    // which the focus handlers check for.
                    WeakReferenceMessenger.Default.Unregister<ValueChangedMessage<bool>, string>(this, weakRefMessengerTokenForWebview);
                    WeakReferenceMessenger.Default.Unregister<ValueChangedMessage<bool>, string>(this, "preReg_" + weakRefMessengerTokenForWebview);
                    WeakReferenceMessenger.Default.Unregister<string, string>(this, weakRefMessengerTokenForWebview);
                    grdRoot.SizeChanged -= GrdRoot_SizeChanged;
                    ViewModel = null;
                }
            });

            agreementWV.CoreWebView2Initialized += agreementWV_CoreWebView2Initialized;
        }

        private void agreementWV_CoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
        {
            LoggingManager.log.Info("UDF=" + sender.CoreWebView2.Environment.UserDataFolder);
        }

        private void GrdRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Wider than tall gives two columns with 10-pixel side margins, otherwise one column
            // with 3-pixel margins.
            if (grdRoot.ActualWidth > grdRoot.ActualHeight)
            {
                ViewModel.MarginField = new Thickness(10, 3, 10, 3);
                // For example, a width of 1000 with StyledGrid margins of 20 each gives (1000 - 20
                // - 20 - 24 - 40) / 2 = 448 per column.
                ViewModel.ColumnWidth = (grdRoot.ActualWidth - StyledGrid.Margin.Left - StyledGrid.Margin.Right - 24 - ViewModel.MarginField.Left * 2 * 2) / 2;
                ViewModel.MaximumColumn = 2;
            }
            else
            {
                ViewModel.MarginField = new Thickness(3);
                // For example, a width of 600 with the same margins gives 600 - 40 - 24 - 6 = 530.
                ViewModel.ColumnWidth = grdRoot.ActualWidth - StyledGrid.Margin.Left - StyledGrid.Margin.Right - 24 - ViewModel.MarginField.Left * 2 * 1;
                ViewModel.MaximumColumn = 1;
            }
            ViewModel.ScrollFormHeight = getScrollFormHeight();
        }

        private double getScrollFormHeight()
        {
            // The form gets whatever height is left below the three top rows and above the submit
            // button with its margins, e.g. 800 - 50 - 60 - 40 - (40 + 10 + 10) = 590.
            return grdRoot.ActualHeight - rowGoback.ActualHeight - rowHeader.ActualHeight - rowSearch.ActualHeight
                - (submitButton.ActualHeight + submitButton.Margin.Top + submitButton.Margin.Bottom);
        }

        public void showWebviewFlyout()
        {
            // The IsOpen guard stops a repeated true message from reloading the page or showing
            // the flyout twice.
            if (!flyoutWebview.IsOpen)
            {
                agreementWV.Source = ViewModel.WebviewUri;
                flyoutWebview.ShowAt(grdRoot);
                setFlyoutWindow();
            }
        }

        private void setFlyoutWindow()
        {
            // The flyout takes the root's full height and two-thirds of its width, e.g. 1200x900
            // gives 800x900, with the view model's size 3 smaller in each direction.
            double height = grdRoot.ActualHeight;
            double width = grdRoot.ActualWidth * 2 / 3;
            minHflyout.Value = height;
            minWflyout.Value = width;
            ViewModel.WebviewFlyoutWidth = width - 3;
            ViewModel.WebviewFlyoutHeight = height - 3;
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The keyboard opens even when ViewModel is already null after dispose.
            OnScreenKeyboard.Instance.Show();
            if (ViewModel != null)
            {
                // While the on-screen keyboard is up the form gets half its usual height.
                // LostFocus gives it its full height again.
                ViewModel.ScrollFormHeight = getScrollFormHeight() / 2;
                ViewModel.setupIdleTask();
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            OnScreenKeyboard.Instance.Close();
            if (ViewModel != null)
            {
                ViewModel.ScrollFormHeight = getScrollFormHeight();
            }
        }

        private void setSearchFlyoutWindow()
        {
            // The search list takes the width of the search box it is shown at.
            double width = tbSearch.ActualWidth;
            minWLVflyout.Value = width;
            ViewModel.SearchPreRegTextFlyoutWidth = width - 3;
        }

        public void showSearchFlyout()
        {
            // Without this check a second true message would show the flyout again and reset its
            // width.
            if (!flyoutCheckoutList.IsOpen)
            {
                flyoutCheckoutList.ShowAt(tbSearch);
                setSearchFlyoutWindow();
            }
        }

        ~Registration()
        {
            // Runs only when the garbage collector finalizes the control, which the weak-reference
            // registrations do not prevent.
            LoggingManager.log.Debug("~Registration()");
        }
    }
}
