// Stand-in for MahApps.Metro, written from the program's calls (001_WelvaRo/src),
// with plain WPF behaviour.

using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    /// <summary>
    /// Drives an open progress dialog. Every member may be called from any thread; changes are
    /// passed to the dialog's dispatcher. Cancel (button, or closing the window while cancelable)
    /// raises Canceled on the dispatcher thread; the caller closes the dialog with CloseAsync.
    /// </summary>
    public class ProgressDialogController
    {
        private readonly ProgressDialogWindow _window;
        private volatile bool _isOpen = true;

        internal ProgressDialogController(ProgressDialogWindow window)
        {
            _window = window;
            _window.CancelRequested += (sender, e) => Canceled?.Invoke(this, EventArgs.Empty);
            _window.Closed += (sender, e) => _isOpen = false;
        }

        public event EventHandler Canceled;

        public bool IsOpen => _isOpen;

        public double Minimum
        {
            get => Get(() => _window.ProgressBar.Minimum);
            set => Post(() => _window.ProgressBar.Minimum = value);
        }

        public double Maximum
        {
            get => Get(() => _window.ProgressBar.Maximum);
            set => Post(() => _window.ProgressBar.Maximum = value);
        }

        public void SetIndeterminate() => Post(() => _window.ProgressBar.IsIndeterminate = true);

        public void SetProgress(double value) => Post(() =>
        {
            _window.ProgressBar.IsIndeterminate = false;
            _window.ProgressBar.Value = value;
        });

        public void SetTitle(string title) => Post(() => _window.Title = title);

        public void SetMessage(string message) => Post(() => _window.MessageText.Text = message);

        public void SetCancelable(bool value) => Post(() => _window.SetCancelable(value));

        /// <summary>Closes the dialog; the task completes once it is closed.</summary>
        public Task CloseAsync() => _window.Dispatcher.InvokeAsync(_window.CloseFromCode).Task;

        // Setters are queued (in order) rather than waited for, so a worker thread never blocks
        // on the UI thread.
        private void Post(Action action)
        {
            if (_window.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _window.Dispatcher.BeginInvoke(action);
            }
        }

        private T Get<T>(Func<T> read)
            => _window.Dispatcher.CheckAccess() ? read() : _window.Dispatcher.Invoke(read);
    }

    /// <summary>The progress dialog: title, message, progress bar and a Cancel button.</summary>
    internal sealed class ProgressDialogWindow : Window
    {
        private readonly Button _cancelButton;
        private bool _closingFromCode;
        private bool _isClosed;

        internal ProgressDialogWindow(Window owner, string title, string message, bool isCancelable, MetroDialogSettings settings)
        {
            Title = title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Owner = owner;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            MessageText = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap };
            ProgressBar = new ProgressBar { Height = 16, Margin = new Thickness(0, 12, 0, 12) };
            _cancelButton = new Button
            {
                Content = settings.NegativeButtonText,
                MinWidth = 80,
                Padding = new Thickness(8, 2, 8, 2),
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            _cancelButton.Click += (sender, e) => CancelRequested?.Invoke(this, EventArgs.Empty);
            SetCancelable(isCancelable);

            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new ScrollViewer
            {
                Content = MessageText,
                MaxHeight = settings.MaximumBodyHeight,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            });
            panel.Children.Add(ProgressBar);
            panel.Children.Add(_cancelButton);
            Content = panel;

            // Closing the window by hand counts as Cancel when the dialog is cancelable.
            Closing += (sender, e) =>
            {
                if (!_closingFromCode && _cancelButton.IsEnabled)
                {
                    CancelRequested?.Invoke(this, EventArgs.Empty);
                }
            };
            Closed += (sender, e) => _isClosed = true;

            // As MahApps' dialog does, the dialog holds its window: the owner takes no input while it is open.
            if (owner != null)
            {
                owner.IsEnabled = false;
                Closed += (sender, e) => owner.IsEnabled = true;
            }
        }

        internal event EventHandler CancelRequested;

        internal TextBlock MessageText { get; }

        internal ProgressBar ProgressBar { get; }

        internal void SetCancelable(bool value)
        {
            _cancelButton.IsEnabled = value;
            _cancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        internal void CloseFromCode()
        {
            if (!_isClosed)
            {
                _closingFromCode = true;
                Close();
            }
        }
    }
}
