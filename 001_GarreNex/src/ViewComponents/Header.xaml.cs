/*
 * Header control code-behind; ViewModel is left unset here and must be assigned by its owner.
 */
using GarreNex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.ViewComponents;

public sealed partial class Header : UserControl
{
    public Header()
    {
        InitializeComponent();
    }

    public HeaderViewModel ViewModel { get; set; }
}
