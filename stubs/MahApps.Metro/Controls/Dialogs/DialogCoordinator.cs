// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Windows;
using System.Windows.Threading;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Plain WPF dialogs: System.Windows.MessageBox for messages and a small owned window for
    /// progress that holds its owner (no input) while open, shown on the dispatcher of the window registered for the context
    /// (DialogParticipation.Register). When nothing is registered for the context, the
    /// application's dispatcher and main window are used.
    /// </summary>
    public class DialogCoordinator : IDialogCoordinator
    {
        public static readonly IDialogCoordinator Instance = new DialogCoordinator();

        public Task<MessageDialogResult> ShowMessageAsync(object context, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            return GetDispatcher(context).InvokeAsync(() => ShowMessageBox(context, title, message, style)).Task;
        }

        public MessageDialogResult ShowModalMessageExternal(object context, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            var dispatcher = GetDispatcher(context);
            return dispatcher.CheckAccess()
                ? ShowMessageBox(context, title, message, style)
                : dispatcher.Invoke(() => ShowMessageBox(context, title, message, style));
        }

        public Task<ProgressDialogController> ShowProgressAsync(object context, string title, string message,
            bool isCancelable = false, MetroDialogSettings settings = null)
        {
            return GetDispatcher(context).InvokeAsync(() =>
            {
                var window = new ProgressDialogWindow(GetOwnerWindow(context), title, message, isCancelable,
                    settings ?? new MetroDialogSettings());
                var controller = new ProgressDialogController(window);
                window.Show();
                return controller;
            }).Task;
        }

        // Runs on the dispatcher thread.
        private static MessageDialogResult ShowMessageBox(object context, string title, string message, MessageDialogStyle style)
        {
            var buttons = style == MessageDialogStyle.AffirmativeAndNegative ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            var owner = GetOwnerWindow(context);
            var result = owner != null
                ? MessageBox.Show(owner, message, title, buttons)
                : MessageBox.Show(message, title, buttons);

            switch (result)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    return MessageDialogResult.Affirmative;
                case MessageBoxResult.No:
                    return MessageDialogResult.Negative;
                default:
                    return MessageDialogResult.Canceled;
            }
        }

        private static Dispatcher GetDispatcher(object context)
        {
            var element = DialogParticipation.GetElement(context);
            if (element != null)
            {
                return element.Dispatcher;
            }

            return Application.Current?.Dispatcher
                ?? throw new InvalidOperationException(
                    "No element is registered for this context with DialogParticipation.Register, and there is no WPF Application.");
        }

        // Runs on the dispatcher thread. Returns a window that has been shown, or null.
        private static Window GetOwnerWindow(object context)
        {
            var element = DialogParticipation.GetElement(context);
            var window = element as Window ?? (element != null ? Window.GetWindow(element) : null);
            window ??= Application.Current?.MainWindow;
            return window != null && PresentationSource.FromVisual(window) != null ? window : null;
        }
    }
}
