/*
 * The shell window: its navigation frame, and calls that show and close it.
 */
using System.Windows.Controls;

namespace WelvaRo.Contracts.Views;

public interface IShellWindow
{
    Frame GetNavigationFrame();

    void ShowWindow();

    void CloseWindow();
}
