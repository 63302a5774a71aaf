/*
 * Button subclass for a back action whose label text and text brush are dependency properties, so
 * they can be set or bound in XAML.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace GarreNex.ViewComponents
{
    public sealed class GoBackButton : Button
    {
        public static readonly DependencyProperty TextColorProperty =
            DependencyProperty.Register("TextColor", typeof(Brush), typeof(GoBackButton), new PropertyMetadata(null));

        public Brush TextColor
        {
            get { return (Brush)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(GoBackButton), new PropertyMetadata("Go Back"));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public GoBackButton()
        {
            // Looks up the default style keyed by this type instead of Button's.
            DefaultStyleKey = typeof(GoBackButton);
        }
    }
}
