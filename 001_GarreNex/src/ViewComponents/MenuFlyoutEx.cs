/*
 * Menu flyout filled from a bindable ItemsSource: each time that property changes, the old items
 * are cleared and one menu item is built per element, showing its ItemText and invoking the shared
 * Command with the element itself as parameter. Command is read only while the items are built, so
 * it must be set before ItemsSource for the items to get it.
 */
using GarreNex.Models;
using GarreNex.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;

namespace GarreNex.ViewComponents;

public class MenuFlyoutEx : MenuFlyout
{
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(nameof(ItemsSource),
            typeof(IEnumerable),
            typeof(MenuFlyoutEx),
            new PropertyMetadata(null, OnItemsSourcePropertyChanged));

    public IEnumerable ItemsSource
    {
        get { return (IEnumerable)GetValue(ItemsSourceProperty); }
        set { SetValue(ItemsSourceProperty, value); }
    }

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command),
            typeof(ICommand),
            typeof(MenuFlyoutEx),
            new PropertyMetadata(null));

    public ICommand Command
    {
        get { return (ICommand)GetValue(CommandProperty); }
        set { SetValue(CommandProperty, value); }
    }

    private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // A null or non-enumerable new value returns early and leaves the previous items in place.
        if (d is not MenuFlyoutEx menuFlyout || e.NewValue is not IEnumerable items)
            return;

        menuFlyout.Items.Clear();
        try
        {
            foreach (var item in items)
            {
                // Every element must be an ItemSource. Any other type becomes null and fails
                // below, surfacing as GarreNexException.
                var newItem = item as ItemSource;
                var menuFlyoutItem = new MenuFlyoutItem
                {
                    Text = newItem.ItemText,
                    Command = menuFlyout.Command,
                    CommandParameter = newItem
                };
                menuFlyout.Items.Add(menuFlyoutItem);
            }
        }
        catch
        {
            throw new GarreNexException("Could not add item to menu flyout.");
        }
    }
}
