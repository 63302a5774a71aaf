/*
 * Home-screen choice button that holds the chosen item and a text size as dependency properties
 * and, once its template is applied, sets up a theme shadow that the border casts onto the
 * background grid.
 */
using GarreNex.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Numerics;

namespace GarreNex.ViewComponents
{
    public class HomeSelectionButton : Button
    {
        public static readonly DependencyProperty SelectionItemProperty =
            DependencyProperty.Register("SelectionItem", typeof(HomeSelectionItem), typeof(HomeSelectionButton), new PropertyMetadata(null));

        public HomeSelectionItem SelectionItem
        {
            get { return (HomeSelectionItem)GetValue(SelectionItemProperty); }
            set { SetValue(SelectionItemProperty, value); }
        }

        public static readonly DependencyProperty TextFontSizeProperty =
            DependencyProperty.Register("TextFontSize", typeof(double), typeof(HomeSelectionButton), new PropertyMetadata(20.0));

        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set { SetValue(TextFontSizeProperty, value); }
        }

        public HomeSelectionButton()
        {
            DefaultStyleKey = typeof(HomeSelectionButton);
        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var shadow = GetTemplateChild("SharedShadow") as Microsoft.UI.Xaml.Media.ThemeShadow;
            var background = GetTemplateChild("BackgroundGrid") as Microsoft.UI.Xaml.Controls.Grid;
            var border = GetTemplateChild("BorderButton") as Microsoft.UI.Xaml.Controls.Border;

            // The grid becomes a receiver of the shared shadow, and lifting the border 42 units on
            // the z axis makes it cast that shadow; the offset adds to any existing translation.
            shadow.Receivers.Add(background);
            border.Translation += new Vector3(0f, 0f, 42.0f);
        }
    }
}
