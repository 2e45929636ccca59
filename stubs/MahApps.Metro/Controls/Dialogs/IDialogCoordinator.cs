// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Shows dialogs for a view model (the context), over the window registered for that context
    /// with DialogParticipation.Register.
    /// </summary>
    public interface IDialogCoordinator
    {
        Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);

        MessageDialogResult ShowModalMessageExternal(object context, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null);

        Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null);
    }
}
