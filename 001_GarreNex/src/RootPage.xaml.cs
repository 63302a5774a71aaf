/*
 * Shows a modal dialog and a directory-lookup flyout in response to messages sent on the default
 * StrongReferenceMessenger under the tokens "modal", "dirlookup" and "dirlookup_close". The view
 * model is taken from DataContext in applyOnLoadedAction, which must run before a lookup request
 * arrives, because showing and closing the flyout both dereference it. Closing the flyout clears
 * the shown contacts, search text and delegates. Dispose disposes the view model and removes every
 * handler registration.
 */
using System;
using System.Collections.Generic;
using WinRT;
using GarreNex.Models;
using GarreNex.Store;
using GarreNex.Utils;
using GarreNex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using GarreNex.Views;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Data;
using GarreNex.ViewComponents;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.UI.Popups;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.UI.Dispatching;
using Windows.System;
using Microsoft.Extensions.DependencyInjection;
namespace GarreNex;

public sealed partial class RootPage : Page, IDisposable
{
    /// <summary>
    /// Null until applyOnLoadedAction runs, and null again after Dispose.
    /// </summary>
    private RootPageViewModel ViewModel { get; set; }

    public RootPage()
    {
        this.InitializeComponent();

        // register for modal popup
        StrongReferenceMessenger.Default.Register<ValueChangedMessage<bool>, string>(this, "modal", async (r, isOpen) =>
        {
            if (isOpen.Value)
            {
                try
                {
                    // Any exception from ShowAsync, such as one raised when another dialog is
                    // already open, is discarded, so the request simply has no effect.
                    await modalDialog.ShowAsync();
                }
                catch {}
            }
            else
            {
                modalDialog.Hide();
            }
        });
        // handle directory lookup request
        StrongReferenceMessenger.Default.Register<DirLookUpMessage, string>(this, "dirlookup", (r, handler) =>
        {
            FnHelpers.invokeIfNecessary(() =>
            {
                showDirLookupFlyout(handler.Value);
            });
        });
        
        StrongReferenceMessenger.Default.Register<ValueChangedMessage<bool>, string>(this, "dirlookup_close", (r, handler) =>
        {
            FnHelpers.invokeIfNecessary(() =>
            {
                this.flyoutDirLookup.Hide();
            });
        });
        // Runs after both a "dirlookup_close" message and a user dismissal, so the cleanup covers
        // either path.
        this.flyoutDirLookup.Closed += FlyoutDirLookup_Closed;
    }
    private void FlyoutDirLookup_Closed(object sender, object e)
    {
        ViewModel.ShownContacts = null; // manage memory better by dereferencing unused object
        this.dirLookupControl.SearchText = null;
        this.dirLookupControl.ContactSelectionChanged = null;
        this.dirLookupControl.OnTyping = null;
        OnScreenKeyboard.Instance.Close();
    }

    public void applyOnLoadedAction()
    {
        this.ViewModel = (RootPageViewModel)DataContext;
    }


    /// <summary>
    /// Pop-up that allows the user to lookup a directory number and call.
    /// </summary>
    public void showDirLookupFlyout(IDirLookupAlertViewModel dirLookupAlertData)
    {
        // While the flyout is open, a repeated request is ignored, so the current search and
        // contact list are not reset.
        if(!this.flyoutDirLookup.IsOpen)
        {
            // A new list is built from the defaults so later changes to ShownContacts leave
            // DefaultDirContacts untouched.
            this.ViewModel.ShownContacts = new List<VideoContact>(this.ViewModel.DefaultDirContacts);
            this.dirLookupControl.SearchText = string.Empty;
            this.flyoutDirLookup.ShowAt(this.grdRootPage);

            /// <remarks> sets the flyout selection delegate </remarks> 
            this.dirLookupControl.ContactSelectionChanged = dirLookupAlertData.SelectContactCommand;
            /// <remarks> set on typing delegate </remarks> 
            this.dirLookupControl.OnTyping = dirLookupAlertData.OnSearchTypingCommand;

            setDirLookupWindow();
        }
    }

    /// <summary>
    /// Set dir lookup window to full height and 2/3 width of the current grid
    /// </summary>
    private void setDirLookupWindow()
    {
        var actualEntryHeight = this.grdRootPage.ActualHeight;
        // For example, a 1200 by 900 grid gives a width of 800 and a height of 900, so the flyout
        // gets 797 by 897.
        var actualEntryWidth = this.grdRootPage.ActualWidth * 2 / 3;

        this.minHflyout.Value = actualEntryHeight;
        this.minWflyout.Value = actualEntryWidth;

        ViewModel.DirLookupFlyoutWidth = actualEntryWidth - 3;
        ViewModel.DirLookupFlyoutHeight = actualEntryHeight - 3;
    }

    public void Dispose()
    {
        if (ViewModel != null)
        {
            ViewModel.Dispose();
            ViewModel = null;
        }
        // After this call, no further messages reach this page.
        StrongReferenceMessenger.Default.UnregisterAll(this);
    }
}
