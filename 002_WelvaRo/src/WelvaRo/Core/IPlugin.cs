namespace WelvaRo.Core
{
    /// <summary>
    /// Marks a class that enables a part of the program.
    /// </summary>
    public interface IPlugin
    {
    }
}
