/*
 * The three theme values that the theme selector sets and reports.
 */
namespace WelvaRo.Models;

public enum AppTheme
{
    Default,
    Light,
    Dark
}
