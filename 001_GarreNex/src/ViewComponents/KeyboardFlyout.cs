/*
 * Plain templated control whose look comes entirely from its default style.
 */
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.ViewComponents;
public class KeyboardFlyout : Control
{
    public KeyboardFlyout()
    {
        DefaultStyleKey = typeof(KeyboardFlyout);
    }
}
