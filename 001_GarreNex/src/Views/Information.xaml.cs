/*
 * Code-behind of the Information view; ViewModel holds the InformationViewModel it shows, the pair
 * listed in App.MapViewModel.
 */
using GarreNex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.Views
{
    public sealed partial class Information : UserControl, IViewModelUserControl<InformationViewModel>
    {
        public InformationViewModel ViewModel { get; set; }

        public Information()
        {
            InitializeComponent();
        }
    }
}
