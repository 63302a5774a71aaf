/*
 * Selection button that keeps all base behaviour but looks up its own default style.
 */
using GarreNex.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Numerics;

namespace GarreNex.ViewComponents;
public sealed class HomeCaltenoSelectionButton : HomeSelectionButton
{
    public HomeCaltenoSelectionButton()
    {
        DefaultStyleKey = typeof(HomeCaltenoSelectionButton);
    }
}
