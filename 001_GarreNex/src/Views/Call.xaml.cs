using GarreNex.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.Views
{
    public sealed partial class Call : UserControl, IViewModelUserControl<CallViewModel>
    {
        public CallViewModel ViewModel { get; set; }

        /// <summary>The token is the call's messenger channel; this view needs no message of its own.</summary>
        public Call(string weakRefMessengerToken)
        {
            InitializeComponent();
        }
    }
}
