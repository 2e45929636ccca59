// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Options the program passes to the dialogs. The progress dialog uses NegativeButtonText for
    /// its Cancel button and MaximumBodyHeight for its message area; System.Windows.MessageBox
    /// cannot relabel its buttons, so message dialogs ignore the button texts.
    /// </summary>
    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";

        public string NegativeButtonText { get; set; } = "Cancel";

        public double MaximumBodyHeight { get; set; } = double.PositiveInfinity;
    }
}
