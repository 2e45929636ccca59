using System.Diagnostics;
using WelvaRo.Contracts.Services;

namespace WelvaRo.Services;

public class SystemService : ISystemService
{
    public void OpenInWebBrowser(string url)
    {
        // The shell opens the address in the default browser.
        var info = new ProcessStartInfo(url)
        {
            UseShellExecute = true
        };
        Process.Start(info);
    }
}
