/*
 * Message type with no data; its type alone is the signal.
 */
namespace WelvaRo.Helpers
{
    public class ExitMessage
    {
        public ExitMessage()
        {
        }
    }
}
