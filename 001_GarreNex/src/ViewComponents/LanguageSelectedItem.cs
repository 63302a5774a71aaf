/*
 * Templated control that shows a language entry as text plus a glyph, both of them dependency
 * properties.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace GarreNex.ViewComponents;

public class LanguageSelectedItem : Control
{
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(LanguageSelectedItem), new PropertyMetadata(null));

    public string Text
    {
        get { return (string)GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    public static readonly DependencyProperty GlyphIconProperty =
        DependencyProperty.Register("GlyphIcon", typeof(string), typeof(LanguageSelectedItem), new PropertyMetadata("\uE774"));

    public string GlyphIcon
    {
        get { return (string)GetValue(GlyphIconProperty); }
        set { SetValue(GlyphIconProperty, value); }
    }


    public LanguageSelectedItem()
    {
        DefaultStyleKey = typeof(LanguageSelectedItem);
    }

    protected override void OnApplyTemplate()
    {
        // Runs only the base template step and looks up no template parts.
        base.OnApplyTemplate();
    }


}
