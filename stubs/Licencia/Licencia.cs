// Stand-in for the licence client that asks the licence server (not to be had here) about a key.
// It always refuses: no key, setting, date or project passes it, so the program's licence check
// (WelvaRo.Services.LicenseService) stays in force.

namespace Informes
{
    /// <summary>
    /// The server's answer to a key.
    /// </summary>
    public interface ILicenseData
    {
        bool Success { get; }

        DateTime Expiration { get; }

        string Key { get; }
    }

    public class Licencia
    {
        /// <summary>
        /// Always a refusal: Success is false and there is no key.
        /// </summary>
        public ILicenseData CheckLicenseKey(string key, string idfFile) => new Rechazo();

        private sealed class Rechazo : ILicenseData
        {
            public bool Success => false;

            public DateTime Expiration => default;

            public string Key => null;
        }
    }
}
