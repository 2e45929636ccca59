// Stand-in for DesignBuilder's plug-in API, written from the plug-in's calls (003_DB/src);
// it holds what the caller (a test or the example) puts in it.

namespace DB.Api.Exceptions
{
    /// <summary>Thrown by a plug-in to stop the host's current step with a message for the user.</summary>
    public class SyraTixException : Exception
    {
        public SyraTixException(string message) : base(message)
        {
        }
    }
}
