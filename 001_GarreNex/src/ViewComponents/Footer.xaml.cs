/*
 * Footer control code-behind that only loads its XAML.
 */
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.ViewComponents;
public sealed partial class Footer : UserControl
{
    public Footer()
    {
        InitializeComponent();
    }
}
