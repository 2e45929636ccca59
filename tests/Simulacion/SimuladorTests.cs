// Simulations as the program runs them: the models of EdificioFactory through Simulador with the
// EnergyPlus stand-in installed in the engine folder, the climate taken from Climas/CLIMAS, the results
// copied beside the project and read back; and the glazing U/g and CFI calculations.
using EpNet;
using EpNet.Results;
using OBRAVAN;
using OBRAVAN.Models;
using WelvaRo.Core.Models.Features.Helpers;
using WelvaRo.Core.Models.Features.Processing;
using WelvaRo.Tests.Core;
using Xunit;

namespace WelvaRo.Tests.Simulacion;

/// <summary>
/// Tests in the Global collection do not run in parallel with each other, because they share
/// Global.Instance and the open project.
/// </summary>
[Collection("Global")]
public class SimuladorTests
{
    /// <summary>
    /// Runs one simulation and collects what the engine reports. Motor.Carpeta is read first, so
    /// the engine folder is installed before Simulador needs it. With WaitForExit set,
    /// OnSimulationFinished is expected to have fired by the time Simular returns, which the
    /// NotNull check depends on. Messages are added under a lock because the handler may be called
    /// from other threads.
    /// </summary>
    private static (SimulatorErrorResponse Respuesta, List<string> Mensajes) Simular(IdfReader idf)
    {
        _ = Motor.Carpeta;
        SimulatorErrorResponse respuesta = null;
        var mensajes = new List<string>();
        var simulador = new Simulador(idf) { WaitForExit = true };
        simulador.OnEnergyPlusMessage += m => { lock (mensajes) mensajes.Add(m); };
        simulador.OnSimulationFinished += r => respuesta = r;
        simulador.Simular();
        Assert.NotNull(respuesta);
        return (respuesta, mensajes);
    }

    /// <summary>
    /// Simulates one model for a given type and checks its outputs. The old ESO is deleted first,
    /// so its existence afterwards shows that this run wrote it. Messages are prefixed with the
    /// type, and the ESO lands in Resultados beside the project as "Casa" plus the type.
    /// </summary>
    private static EsoReader SimularModelo(IdfReader modelo, string tipo)
    {
        var global = Global.Instance;
        File.Delete(global.EsoTipoFile(tipo));
        var (respuesta, mensajes) = Simular(modelo);

        Assert.False(respuesta.Error);
        Assert.Contains(mensajes, m => m.StartsWith(tipo + ": PROGRESS: "));
        Assert.Contains(mensajes, m => m.StartsWith(tipo + ": MESSAGE: "));
        Assert.Equal(Path.Combine(Proyectos.Carpeta, "Resultados", "Casa" + tipo + ".eso"), global.EsoTipoFile(tipo));
        Assert.True(File.Exists(global.EsoTipoFile(tipo)));
        Assert.True(File.Exists(global.CsvTipoFile(tipo)));
        // The climate of the zone came from the archive.
        Assert.StartsWith("LOCATION,D3_peninsula", File.ReadLines(Path.Combine(global.EplusFolder(tipo), "in.epw")).First());
        return new EsoReader(global.EsoTipoFile(tipo));
    }

    [Fact]
    public void SimulaLosModelosDeUnaVivienda()
    {
        Proyectos.Abrir(Proyectos.Residencial);
        Assert.False(EdificioFactory.Generar());

        // Each model runs under its own type (Residencial, Demanda and Qsol here), and each type
        // has its own ESO, CSV and engine folder.
        var objeto = SimularModelo(EdificioFactory.Objeto, "Residencial");
        Assert.True(objeto.Get("InteriorLights:Electricity", Frequencies.Monthly).Single().Total() > 0);
        var csv = new TableReader(Global.Instance.CsvTipoFile("Residencial"));
        // The CSV table "Time Setpoint Not Met" is looked up under an empty report name, and its
        // last row is Facility.
        Assert.Equal("Facility", csv.GetTable("Time Setpoint Not Met", "").Rows.Last()[0]);

        var demanda = SimularModelo(EdificioFactory.Demanda, "Demanda");
        Assert.True(demanda["Zone Ideal Loads Supply Air Sensible Heating Energy"].GetRunPeriod().Sum().First() > 0);
        Assert.True(demanda["Zone Ideal Loads Supply Air Sensible Cooling Energy"].GetRunPeriod().Sum().First() > 0);

        // July: the window's transmittance and the radiation on it and on its unshaded copy (InformesHE).
        var qsol = SimularModelo(EdificioFactory.Qsol, "Qsol");
        var radiacion = qsol.Get("Surface Outside Face Incident Solar Radiation Rate per Area", Frequencies.RunPeriod).ToDictionary(r => r.Component, r => r.First());
        Assert.True(radiacion["Salon Ventana Sur"] > 0);
        Assert.Equal(radiacion["Salon Ventana Sur"], radiacion["Salon Ventana SurRad"]);
        Assert.True(qsol.Get("Surface Window System Solar Transmittance", Frequencies.RunPeriod).Single().First() > 0);
    }

    [Fact]
    public void SimulaElTerciarioYSuReferencia()
    {
        Proyectos.Abrir(Proyectos.Terciario, "Edificio de uso terciario");
        Assert.False(EdificioFactory.Generar());

        var objeto = SimularModelo(EdificioFactory.Objeto, "Terciario");
        Assert.True(objeto.Get("InteriorLights:Electricity", Frequencies.Monthly).Single().Total() > 0);
        Assert.True(objeto.Get("Heating:DistrictHeating", Frequencies.Monthly).Single().Total() > 0);

        var referencia = SimularModelo(EdificioFactory.Referencia, "Referencia");
        Assert.True(referencia["Zone Ideal Loads Supply Air Sensible Heating Energy"].GetRunPeriod().Sum().First() > 0);
        Assert.NotEmpty(new TableReader(Global.Instance.CsvTipoFile("Referencia")).GetTable("Zone Sensible Heating", "").Rows);
    }

    [Fact]
    public void UnErrorDelMotorMarcaLaSimulacion()
    {
        // A clone is edited, so the opened project is left as it was. The run is expected to fail
        // once the Muro construction is removed.
        var idf = Proyectos.Abrir(Proyectos.Residencial).Clone();
        idf.RemoveAll(o => o.IdfClass == "Construction" && o.Name == "Muro");
        // Tipo labels the run, which determines the message prefix and ErrorSimulation.
        idf.WriteData("Tipo", "Residencial");
        // Deleting the ESO first lets the last assertion show that a failed run leaves none
        // behind.
        File.Delete(Global.Instance.EsoTipoFile("Residencial"));

        var (respuesta, mensajes) = Simular(idf);

        Assert.True(respuesta.Error);
        Assert.Equal("Residencial", respuesta.ErrorSimulation);
        Assert.Contains(mensajes, m => m.StartsWith("Residencial: ") && m.Contains("Error"));
        Assert.False(File.Exists(Global.Instance.EsoTipoFile("Residencial")));
    }

    [Fact]
    public void CalculaUyGDeLosVidrios()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        // The engine folder is installed before the calculation runs.
        _ = Motor.Carpeta;

        UyGCalculator.Calculate(idf);

        var vidrio = idf["Construction"].GetByName("Vidrio");
        Assert.Equal("2.8", vidrio.ReadData("U"));
        Assert.Equal("0.65", vidrio.ReadData("g"));
        Assert.Equal("0.8", vidrio.ReadData("VT"));
        // Only the glazing gets U, g and VT. The Muro construction's U reads as empty.
        Assert.Equal("", idf["Construction"].GetByName("Muro").ReadData("U"));
    }

    [Fact]
    public void CalculaElCfiDeLasZonasYDelProyecto()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        _ = Motor.Carpeta;

        CFICalculator.Calcular(idf);

        // People 0.61249 x 120 W x 4 and lights 4.4 W/m2 x 60 m2, 16.5 full hours a day, over 60 m2.
        var esperado = Math.Round((0.61249 * 120 * 4 + 264) * 16.5 / 24 / 60, 2);
        // The expression gives (293.9952 + 264) × 16.5 / 24 / 60 ≈ 6.39, and ToText formats it the
        // way the data is stored.
        Assert.Equal(esperado.ToText(), idf["Zone"].GetByName("Salon").ReadData("CFI"));
        // Salon's value of 6.39 is classed as Media. Garaje gets no CFI, and the project CFI
        // equals Salon's.
        Assert.Equal("Media", idf["Zone"].GetByName("Salon").ReadData("CargaInterna"));
        Assert.Equal("", idf["Zone"].GetByName("Garaje").ReadData("CFI"));
        Assert.Equal(esperado.ToText(), idf.ReadData("CFI"));
    }
}
