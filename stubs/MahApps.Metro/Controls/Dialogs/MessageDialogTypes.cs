// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>Which buttons a message dialog offers.</summary>
    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative,
    }

    /// <summary>How a message dialog was closed.</summary>
    public enum MessageDialogResult
    {
        Canceled,
        Negative,
        Affirmative,
    }
}
