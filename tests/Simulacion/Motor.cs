// Installs the EnergyPlus stand-in (stubs/EnergyPlus/install.sh) as RunEPDLL.exe in the tests' engine
// folder (LocalApplicationData/SyraTix/EnergyPlus, see Entorno) once per test run, and runs it alone in
// a run folder as Simulador does.
using System.Diagnostics;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using SharpCompress.Readers;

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

    /// <summary>
    /// Copies RunEPDLL.exe and Energy+.idd alone into a new folder, writes in.idf (and in.epw) and runs
    /// the engine there with no arguments. Returns the folder, the lines printed and the exit code.
    /// </summary>
    public static (string Carpeta, List<string> Lineas, int Codigo) Ejecutar(string idf, string epw = null)
    {
        var carpeta = Entorno.NuevaCarpeta();
        foreach (var f in new[] { "RunEPDLL.exe", "Energy+.idd" })
            File.Copy(Path.Combine(Carpeta, f), Path.Combine(carpeta, f));
        File.WriteAllText(Path.Combine(carpeta, "in.idf"), idf);
        if (epw != null)
            File.WriteAllText(Path.Combine(carpeta, "in.epw"), epw);
        var psi = new ProcessStartInfo(Path.Combine(carpeta, "RunEPDLL.exe")) { WorkingDirectory = carpeta, RedirectStandardOutput = true, UseShellExecute = false };
        using var p = Process.Start(psi);
        var lineas = p.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToList();
        p.WaitForExit();
        return (carpeta, lineas, p.ExitCode);
    }

    /// <summary>An entry of the climate archive shipped beside the program (Global.ClimaPath), read as Simulador reads it.</summary>
    public static string Clima(string entrada)
    {
        using var archivo = SevenZipArchive.Open(Path.Combine(AppContext.BaseDirectory, "Climas", "CLIMAS"));
        var lector = archivo.ExtractAllEntries();
        while (lector.MoveToNextEntry())
            if (string.Equals(lector.Entry.Key, entrada, StringComparison.OrdinalIgnoreCase))
                return new StreamReader(lector.OpenEntryStream()).ReadToEnd();
        return null;
    }
}
