namespace WelvaRo.Helpers
{
    /// <summary>
    /// Asks the shell to look for a new version.
    /// </summary>
    public class UpdateDialogMessage
    {
    }
}
