// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Base class of the program's windows (ShellWindow, AcsCalculator). A plain WPF window.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
