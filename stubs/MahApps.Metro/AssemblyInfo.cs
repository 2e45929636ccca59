// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Windows;
using System.Windows.Markup;

// The program's XAML uses this namespace for MetroWindow, HamburgerMenu and the dialog types.
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]

// HamburgerMenu's default template lives in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
