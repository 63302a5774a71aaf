/*
 * Builds the view for a bound view model. The view model's runtime type is looked up in
 * App.MapViewModel to get a UserControl type, which is created, given the view model as
 * DataContext and assigned to its ViewModel property. A null value yields null, and every
 * conversion creates a new control.
 */
using GarreNex.Utils;
using GarreNex.ViewModels;
using GarreNex.Views;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace GarreNex.Converters
{
    internal class ViewModelToView : IValueConverter
    {
        private static UserControl GetUserControl(object viewModel)
        {
            // If the type has no entry, uiControl stays null and Activator.CreateInstance throws
            // before any view exists.
            App.MapViewModel.TryGetValue(viewModel.GetType(), out var uiControl);
            UserControl uc;
            // These three views take a messenger token from their own view model as a constructor
            // argument. The cast throws InvalidCastException if the map pairs such a view with
            // another view model type.
            if (uiControl == typeof(Call))
                uc = (UserControl)Activator.CreateInstance(uiControl,
                    ((CallViewModel)viewModel).weakRefMessengerToken);
            else if (uiControl == typeof(Registration))
                uc = (UserControl)Activator.CreateInstance(uiControl,
                    ((RegistrationViewModel)viewModel).weakRefMessengerTokenForWebview);
            else if (uiControl == typeof(Checkout))
                uc = (UserControl)Activator.CreateInstance(uiControl,
                    ((CheckoutViewModel)viewModel).weakRefMessengerTokenForFlyout);
            else
                uc = (UserControl)Activator.CreateInstance(uiControl);

            var properties = uiControl.GetProperties();

            uc.DataContext = viewModel;
            var viewModelWasSet = false;
            // Only a public property named exactly ViewModel counts. It is set by reflection, so
            // its type must accept the view model or SetValue throws; without one the method
            // throws below.
            foreach (var propertyInfo in properties)
            {
                if (!string.Equals(propertyInfo.Name, "ViewModel")) continue;
                
                propertyInfo.SetValue(uc, viewModel);
                viewModelWasSet = true;
                break;
            }

            if (!viewModelWasSet)
                throw new GarreNexException($"No ViewModel Properties found in {uiControl}");

            return uc;
        }

        #region Implementation

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is null)
                return null;

            return GetUserControl(value);
        }

        // No need to implement converting back on a one-way binding 
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
