/*
 * Applies a theme by replacing two application-wide brush resources and records the choice as text
 * in the application properties. InitializeTheme reads that text back and applies it again, so it
 * should run after the settings are restored; otherwise it falls back to Default.
 */
using System.Windows;
using System.Windows.Media;
using WelvaRo.Contracts.Services;
using WelvaRo.Models;

namespace WelvaRo.Services;

/// <summary>
/// The theme is kept in the settings ("Theme") and shown through two application brushes,
/// FondoTema and TextoTema, that the shell window and the pages use.
/// </summary>
public class ThemeSelectorService : IThemeSelectorService
{
    public void InitializeTheme()
    {
        SetTheme(GetCurrentTheme());
    }

    public void SetTheme(AppTheme theme)
    {
        var resources = Application.Current.Resources;
        switch (theme)
        {
            case AppTheme.Light:
                resources["FondoTema"] = Brushes.White;
                resources["TextoTema"] = Brushes.Black;
                break;
            case AppTheme.Dark:
                resources["FondoTema"] = new SolidColorBrush(Color.FromRgb(0x25, 0x25, 0x26));
                resources["TextoTema"] = Brushes.WhiteSmoke;
                break;
            // Any value other than Light or Dark, including Default, follows the Windows system
            // colors.
            default:
                resources["FondoTema"] = SystemColors.WindowBrush;
                resources["TextoTema"] = SystemColors.WindowTextBrush;
                break;
        }

        // Stored as the enum name, so GetCurrentTheme can parse it back.
        Application.Current.Properties["Theme"] = theme.ToString();
    }

    public AppTheme GetCurrentTheme()
    {
        // A missing key, a non-string value or an unknown name all give Default.
        if (Application.Current.Properties["Theme"] is string themeName &&
            Enum.TryParse(themeName, out AppTheme theme))
        {
            return theme;
        }

        return AppTheme.Default;
    }
}
