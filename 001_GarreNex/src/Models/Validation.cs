/*
 * Supplies attached properties that connect an element to an INotifyDataErrorInfo source. Setting
 * ValidationProvider subscribes to its ErrorsChanged event and copies GetErrors for the property
 * named by ValidationPropertyName into the Errors attached property, where XAML can show it.
 * ValidationPropertyName must be set before ValidationProvider, because it is read only when the
 * provider changes and has no change callback of its own. The handler is kept in a private
 * attached property so that replacing or clearing the provider detaches it. ErrorTemplate is only
 * stored here.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Microsoft.UI.Xaml;

namespace GarreNex.Models;

public sealed class Validation : DependencyObject
{
    public static readonly DependencyProperty ValidationProviderProperty =
        DependencyProperty.RegisterAttached("ValidationProvider", typeof(INotifyDataErrorInfo), typeof(Validation),
            new PropertyMetadata(null, OnValidationProviderChanged));

    public static readonly DependencyProperty ValidationPropertyNameProperty =
        DependencyProperty.RegisterAttached("ValidationPropertyName", typeof(string), typeof(Validation), null);

    public static readonly DependencyProperty ErrorsProperty =
        DependencyProperty.RegisterAttached("Errors", typeof(IEnumerable), typeof(Validation), null);

    public static readonly DependencyProperty ErrorTemplateProperty =
        DependencyProperty.RegisterAttached("ErrorTemplate", typeof(object), typeof(Validation), null);

    private static readonly DependencyProperty ErrorsChangedHandlerProperty =
        DependencyProperty.RegisterAttached("ErrorsChangedHandler", typeof(EventHandler<DataErrorsChangedEventArgs>),
            typeof(Validation), null);

    /// <summary>
    /// This instance wrapper over the attached value is for use on a Validation object itself
    /// rather than on other elements.
    /// </summary>
    public INotifyDataErrorInfo ValidationProvider
    {
        get { return (INotifyDataErrorInfo)GetValue(ValidationProviderProperty); }
        set { SetValue(ValidationProviderProperty, value); }
    }

    public static string GetValidationPropertyName(DependencyObject obj)
    {
        return (string)obj.GetValue(ValidationPropertyNameProperty);
    }

    public static void SetValidationPropertyName(DependencyObject obj, string value)
    {
        obj.SetValue(ValidationPropertyNameProperty, value);
    }

    public static IEnumerable GetErrors(DependencyObject obj)
    {
        return (IEnumerable)obj.GetValue(ErrorsProperty);
    }

    public static void SetErrors(DependencyObject obj, IEnumerable errors)
    {
        obj.SetValue(ErrorsProperty, errors);
    }

    public static object GetErrorTemplate(DependencyObject obj)
    {
        return obj.GetValue(ErrorTemplateProperty);
    }

    public static void SetErrorTemplate(DependencyObject obj, object value)
    {
        obj.SetValue(ErrorTemplateProperty, value);
    }

    public static INotifyDataErrorInfo GetValidationProvider(DependencyObject obj)
    {
        return (INotifyDataErrorInfo)obj.GetValue(ValidationProviderProperty);
    }

    public static void SetValidationProvider(DependencyObject obj, INotifyDataErrorInfo value)
    {
        obj.SetValue(ValidationProviderProperty, value);
    }

    /// <summary>
    /// Runs on every provider change. It detaches the old handler, clears Errors so stale messages
    /// vanish, then attaches to the new provider; a null provider stops after the clearing.
    /// </summary>
    private static void OnValidationProviderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        var oldInfo = args.OldValue as INotifyDataErrorInfo;
        if (oldInfo != null)
        {
            var oldHandler = sender.GetValue(ErrorsChangedHandlerProperty) as EventHandler<DataErrorsChangedEventArgs>;
            if (oldHandler != null)
                oldInfo.ErrorsChanged -= oldHandler;

            sender.ClearValue(ErrorsChangedHandlerProperty);
        }

        sender.SetValue(ErrorsProperty, null);

        var newInfo = args.NewValue as INotifyDataErrorInfo;
        if (newInfo != null)
        {
            var propName = GetValidationPropertyName(sender);
            // Without a property name no handler is attached and Errors stays null.
            if (string.IsNullOrEmpty(propName))
                return;

            EventHandler<DataErrorsChangedEventArgs> handler = null;
            // Holding the element only weakly keeps the provider's event from keeping it alive.
            // Once the element is collected, the next event removes the handler.
            var weakSender = new WeakReference<DependencyObject>(sender);
            handler = (s, e) =>
            {
                // Events for other properties are ignored, and so is the whole-object event with a
                // null or empty name.
                if (e.PropertyName != propName)
                    return;

                DependencyObject strongSender;
                if (weakSender.TryGetTarget(out strongSender))
                    strongSender.SetValue(ErrorsProperty, newInfo.GetErrors(propName));
                else
                    newInfo.ErrorsChanged -= handler;
            };
            sender.SetValue(ErrorsChangedHandlerProperty, handler);
            newInfo.ErrorsChanged += handler;
            // Seeds Errors with the current list so that errors raised before attaching still
            // appear.
            sender.SetValue(ErrorsProperty, newInfo.GetErrors(propName));
        }
    }
}
