// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A menu entry: the program sets Label and TargetPageType and reads TargetPageType back.
    /// </summary>
    public class HamburgerMenuItem : DependencyObject
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(nameof(Label), typeof(string), typeof(HamburgerMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty TargetPageTypeProperty =
            DependencyProperty.Register(nameof(TargetPageType), typeof(Type), typeof(HamburgerMenuItem), new PropertyMetadata(null));

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Type TargetPageType
        {
            get => (Type)GetValue(TargetPageTypeProperty);
            set => SetValue(TargetPageTypeProperty, value);
        }

        /// <summary>Shown by a list that has no item template.</summary>
        public override string ToString() => Label ?? base.ToString();
    }

    /// <summary>A menu entry drawn with a font glyph (the program's MenuItemTemplateSelector tests for it).</summary>
    public class HamburgerMenuGlyphItem : HamburgerMenuItem
    {
        public static readonly DependencyProperty GlyphProperty =
            DependencyProperty.Register(nameof(Glyph), typeof(string), typeof(HamburgerMenuGlyphItem), new PropertyMetadata(null));

        public string Glyph
        {
            get => (string)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }
    }

    /// <summary>A menu entry drawn with an image (the program's MenuItemTemplateSelector tests for it).</summary>
    public class HamburgerMenuImageItem : HamburgerMenuItem
    {
        public static readonly DependencyProperty ThumbnailProperty =
            DependencyProperty.Register(nameof(Thumbnail), typeof(object), typeof(HamburgerMenuImageItem), new PropertyMetadata(null));

        public object Thumbnail
        {
            get => GetValue(ThumbnailProperty);
            set => SetValue(ThumbnailProperty, value);
        }
    }
}
