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
        // Velopack must run before WPF starts, because on install and uninstall hooks it runs
        // these callbacks and exits.
        VelopackApp.Build().WithRestarted(_ => global.Updated = true).WithFirstRun(_ => global.FirstInstall = true).WithBeforeUninstallFastCallback(_ => InstaladorPlugin.DeleteFiles())
                    .Run(logger);

        var app = new App();
        app.InitializeComponent();
        app.Run();
    }
}
