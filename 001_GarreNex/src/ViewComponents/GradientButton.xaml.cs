/*
 * Button that only swaps in its own default style.
 */
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.ViewComponents;

public sealed class GradientButton : Button
{
    public GradientButton()
    {
        DefaultStyleKey = typeof(GradientButton);
    }
}
