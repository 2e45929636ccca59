/*
 * Message objects that carry a dialog title and text. ActivateDialogMessage also carries a
 * completion source through which a receiver passes a bool result back to the sender.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Threading.Tasks;

namespace WelvaRo.Helpers
{


    public class ActivateDialogMessage
    {
        /// <summary>
        /// Each message gets its own source, so its Task stays incomplete until a receiver sets a
        /// result.
        /// </summary>
        public TaskCompletionSource<bool> CompletionSource { get; } = new TaskCompletionSource<bool>();
        public ActivateDialogMessage(string title, string message, bool isSync = false)
        {
            Title = title;
            Message = message;
            IsSync = isSync;
        }

        public string Title { get; }

        public string Message { get; }

        public bool IsSync { get; }
    }


    public class ActivateDialogMessageSync 
    {
        public ActivateDialogMessageSync(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }

        public string Message { get; }
    }

}
