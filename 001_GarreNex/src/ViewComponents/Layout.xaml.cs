/*
 * Layout control code-behind; InitializeComponent loads the XAML, and the LayoutViewModel is
 * supplied from outside.
 */
using GarreNex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.ViewComponents;

public sealed partial class Layout : UserControl, IViewModelUserControl<LayoutViewModel>
{

    public Layout()
    {
        InitializeComponent();
    }

    public LayoutViewModel ViewModel { get; set; }
}
