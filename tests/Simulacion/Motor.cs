// Installs the EnergyPlus stand-in (stubs/EnergyPlus/install.sh) as RunEPDLL.exe in the tests' engine
// folder (LocalApplicationData/SyraTix/EnergyPlus, see Entorno) once per test run.
using System.Diagnostics;

namespace WelvaRo.Tests.Simulacion;

public static class Motor
{
    private static readonly Lazy<string> Instalado = new(Instalar, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>The engine folder, with RunEPDLL.exe and Energy+.idd installed.</summary>
    public static string Carpeta => Instalado.Value;

    public static string Raiz
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "WelvaRo.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new DirectoryNotFoundException("WelvaRo.sln");
        }
    }

    private static string Instalar()
    {
        var psi = new ProcessStartInfo("bash") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        psi.ArgumentList.Add(Path.Combine(Raiz, "stubs", "EnergyPlus", "install.sh"));
        psi.ArgumentList.Add(Entorno.LocalAppData);
        // The test host runs under MSBuild's environment; the nested publish gets a plain one.
        foreach (var clave in psi.Environment.Keys.Where(k => k.StartsWith("MSBuild", StringComparison.OrdinalIgnoreCase)).ToList())
            psi.Environment.Remove(clave);
        using var p = Process.Start(psi);
        var salida = p.StandardOutput.ReadToEndAsync();
        var errores = p.StandardError.ReadToEnd();
        p.WaitForExit();
        if (p.ExitCode != 0)
            throw new InvalidOperationException("install.sh: " + salida.Result + errores);
        return Entorno.CarpetaEnergyPlus;
    }
}
