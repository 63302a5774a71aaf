/*
 * Code-behind of the popup view; ViewModel holds the PopupViewModel it shows, the pair listed in
 * App.MapViewModel.
 */
using GarreNex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.Views
{
    public sealed partial class PopupView : UserControl, IViewModelUserControl<PopupViewModel>
    {
        public PopupViewModel ViewModel { get; set; }

        public PopupView()
        {
            InitializeComponent();
        }
    }
}
