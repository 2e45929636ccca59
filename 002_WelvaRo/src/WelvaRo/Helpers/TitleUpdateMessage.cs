/*
 * Message carrying a title string that stays settable after construction.
 */
namespace WelvaRo.Helpers
{
    public class TitleUpdateMessage
    {
        public TitleUpdateMessage(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

    }
}
