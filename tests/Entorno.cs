namespace WelvaRo.Tests;

/// <summary>
/// Points LocalApplicationData at a temporary folder and puts the EnergyPlus data folder
/// (the IDD) there, as the program finds it on Windows.
/// </summary>
public static class Entorno
{
    private static readonly object Lock = new();
    private static string _carpeta;

    public static string LocalAppData => Init();

    public static string CarpetaEnergyPlus => Path.Combine(Init(), "SyraTix", "EnergyPlus");

    public static string Init()
    {
        lock (Lock)
        {
            if (_carpeta != null)
                return _carpeta;
            var carpeta = Path.Combine(Path.GetTempPath(), "welvaro-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", carpeta);
            var ep = Path.Combine(carpeta, "SyraTix", "EnergyPlus");
            Directory.CreateDirectory(ep);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "EnergyPlus", "Energy+.idd"), Path.Combine(ep, "Energy+.idd"), true);
            return _carpeta = carpeta;
        }
    }

    /// <summary>
    /// A new empty folder for one test.
    /// </summary>
    public static string NuevaCarpeta()
    {
        var carpeta = Path.Combine(Init(), "casos", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(carpeta);
        return carpeta;
    }

    /// <summary>
    /// Writes the text to a file of that name in a new folder and returns its path.
    /// </summary>
    public static string Escribir(string nombre, string texto)
    {
        var ruta = Path.Combine(NuevaCarpeta(), nombre);
        File.WriteAllText(ruta, texto);
        return ruta;
    }
}
