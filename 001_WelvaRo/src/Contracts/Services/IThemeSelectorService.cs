/*
 * Sets up the theme, changes it, and reports the current one.
 */
using WelvaRo.Models;

namespace WelvaRo.Contracts.Services;

public interface IThemeSelectorService
{
    void InitializeTheme();

    void SetTheme(AppTheme theme);

    AppTheme GetCurrentTheme();
}
