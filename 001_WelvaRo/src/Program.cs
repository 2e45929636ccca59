/*
 * Application entry point. Velopack's startup hooks record restart and first-run flags on the
 * shared Global instance and delete plugin files before uninstall, then the App is created and
 * run.
 */
using OBRAVAN;
using WelvaRo.Core.Helpers;
using WelvaRo.Services;
using Microsoft.Extensions.Logging;
using Velopack;

namespace WelvaRo;

public static class Program
{
    [STAThread]
    public static void Main()
    {
        var global = Global.Instance;
        var logger = global.Logger;
        VelopackApp.Build().OnRestarted(_ => global.Updated = true).OnFirstRun(_ => global.FirstInstall = true).OnBeforeUninstallFastCallback(_ => InstaladorPlugin.DeleteFiles())
                    .SetLogger(new VelopackLogger(logger)).Run();

        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
