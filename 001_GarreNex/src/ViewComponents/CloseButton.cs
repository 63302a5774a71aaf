/*
 * Defines a Button subclass that sets DefaultStyleKey to its own type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace GarreNex.ViewComponents
{
    public sealed class CloseButton : Button
    {
        public CloseButton()
        {
            // The control's template comes from a style keyed to CloseButton, not the base Button
            // style.
            this.DefaultStyleKey = typeof(CloseButton);
        }
    }
}
