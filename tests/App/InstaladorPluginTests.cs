using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using WelvaRo.Services;
using Xunit;

namespace WelvaRo.Tests.App;

/// <summary>
/// Plug-in install: the plug-in beside the program ("Plugin y Plantilla", as the program's build
/// puts it) goes to LocalApplicationData/SyraTix/User Plugins/SyraTix CTE, copied only when its
/// MD5 differs. The DesignBuilder template (.dsb) is not in the repository, so CopyFiles reports a
/// failure for it and still installs the plug-in.
/// </summary>
public class InstaladorPluginTests
{
    [Fact]
    public void CopiaElPluginCuandoCambia()
    {
        var origen = Path.Combine(AppContext.BaseDirectory, "Plugin y Plantilla", "WelvaRoPlugin.dll");
        Directory.CreateDirectory(Path.GetDirectoryName(origen));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "WelvaRoPlugin.dll"), origen, true);
        var destino = Path.Combine(Entorno.LocalAppData, "SyraTix", "User Plugins", "SyraTix CTE", "WelvaRoPlugin.dll");

        Assert.False(InstaladorPlugin.CopyFiles());
        Assert.Equal(File.ReadAllBytes(origen), File.ReadAllBytes(destino));

        // The installed folder holds every assembly the plug-in references, apart from DesignBuilder's API, MEF and the runtime.
        using (var pe = new PEReader(File.OpenRead(destino)))
        {
            var md = pe.GetMetadataReader();
            string[] anfitrion = { "DB.Api", "System", "Microsoft", "mscorlib", "netstandard", "Presentation", "WindowsBase" };
            Assert.All(md.AssemblyReferences.Select(r => md.GetString(md.GetAssemblyReference(r).Name)), n =>
                Assert.True(anfitrion.Any(n.StartsWith) || File.Exists(Path.Combine(Path.GetDirectoryName(destino), n + ".dll")), n));
        }

        // Same content: the installed file is left as it is.
        var fecha = new DateTime(2020, 1, 1);
        File.SetLastWriteTime(destino, fecha);
        InstaladorPlugin.CopyFiles();
        Assert.Equal(fecha, File.GetLastWriteTime(destino));

        // Other content: replaced.
        File.WriteAllText(destino, "antiguo");
        InstaladorPlugin.CopyFiles();
        Assert.Equal(File.ReadAllBytes(origen), File.ReadAllBytes(destino));

        InstaladorPlugin.DeleteFiles();
        Assert.False(File.Exists(destino));
    }
}
