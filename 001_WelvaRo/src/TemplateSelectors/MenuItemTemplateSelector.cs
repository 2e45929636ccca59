/*
 * Picks the hamburger-menu item template by item type: glyph items get GlyphDataTemplate, image
 * items get ImageDataTemplate, and any other item falls back to the base selector's choice.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace WelvaRo.TemplateSelectors;

public class MenuItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate? GlyphDataTemplate { get; set; }

    public DataTemplate? ImageDataTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is HamburgerMenuGlyphItem)
        {
            return GlyphDataTemplate;
        }

        if (item is HamburgerMenuImageItem)
        {
            return ImageDataTemplate;
        }

        return base.SelectTemplate(item, container);
    }
}
