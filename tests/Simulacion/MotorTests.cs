// Tests of the EnergyPlus stand-in run directly (stubs/EnergyPlus): installed by its script, copied
// alone into a run folder with in.idf, its outputs read back with EpNet's EsoReader, TableReader and
// EioReader, and the climate archive read with SharpCompress as Simulador reads it.
using System.Globalization;
using EpNet;
using EpNet.Results;
using SharpCompress.Archives.SevenZip;
using WelvaRo.Tests.Core;
using Xunit;

namespace WelvaRo.Tests.Simulacion;

public class MotorTests
{
    private const string Salidas = """

        Output:Variable,*,Zone Mean Air Temperature,Hourly;
        Output:Variable,*,Zone Ideal Loads Supply Air Sensible Heating Energy,RunPeriod;
        Output:Variable,*,Site Outdoor Air Drybulb Temperature,Daily;
        Output:Variable,*,Boiler Heating Energy,RunPeriod;
        Output:Meter,InteriorLights:Electricity,Monthly;
        Output:Meter,Electricity:Facility,RunPeriod;
        """;

    private static double Calefaccion(string carpeta) =>
        new EsoReader(Path.Combine(carpeta, "eplusout.eso"))["Zone Ideal Loads Supply Air Sensible Heating Energy"].GetRunPeriod().Single().First();

    [Fact]
    public void EscribeLoQuePideElIdfYLoLeeEpNet()
    {
        var (carpeta, lineas, codigo) = Motor.Ejecutar(Proyectos.Residencial + Salidas, Motor.Clima("D3_peninsula.epw"));

        Assert.Equal(0, codigo);
        Assert.Contains(lineas, l => l.StartsWith("PROGRESS: "));
        Assert.Contains(lineas, l => l.StartsWith("MESSAGE: "));
        Assert.DoesNotContain(lineas, l => l.Contains("Error", StringComparison.OrdinalIgnoreCase));

        var eso = new EsoReader(Path.Combine(carpeta, "eplusout.eso"));
        Assert.Equal(8760, eso["Zone Mean Air Temperature"].GetHourly().Single(r => r.Component == "Salon").Count);
        Assert.Equal(365, eso.Get("Site Outdoor Air Drybulb Temperature", Frequencies.Daily).Single().Count);
        Assert.True(Calefaccion(carpeta) > 0);
        Assert.Empty(eso.Get("Boiler Heating Energy"));
        // 4.4 W/m2 over 60 m2, 16.5 equivalent full hours a day (Ocupacion), all year, in J.
        var luces = eso.Get("InteriorLights:Electricity", Frequencies.Monthly).Single();
        Assert.Equal(12, luces.Count);
        Assert.Equal(264 * 16.5 * 3600 * 365, luces.Total(), 1);
        Assert.Equal(luces.Total(), eso.Get("Electricity:Facility", Frequencies.RunPeriod).Single().First(), 1);

        var tablas = new TableReader(Path.Combine(carpeta, "eplustbl.csv"));
        Assert.Equal("Facility", tablas.GetTable("Time Setpoint Not Met", "").Rows.Last()[0]);
        Assert.True(tablas.GetTable("Zone Sensible Heating", "").GetData(0, 1)["Salon"] > 0);
        Assert.Equal("Salon", tablas.GetTable("Interior Lighting", "").Rows[0][1]);
        Assert.Equal(180, tablas.GetTable("Average Outdoor Air During Occupied Hours").GetData(0, 3)["Salon"]);

        var ventanas = new EioReader(Path.Combine(carpeta, "eplusout.eio")).GetTable("WindowConstruction", "WindowConstruction", "Shadowing");
        Assert.Equal(2.8, ventanas.GetData(0, 4)["Vidrio"]);
        Assert.Equal(0.65, ventanas.GetData(0, 5)["Vidrio"]);
        Assert.Equal(0.8, ventanas.GetData(0, 7)["Vidrio"]);
    }

    [Fact]
    public void ElMismoIdfDaLosMismosNumerosYOtroIdfOtros()
    {
        var epw = Motor.Clima("C3_peninsula.epw");
        var primero = Calefaccion(Motor.Ejecutar(Proyectos.Residencial + Salidas, epw).Carpeta);
        var segundo = Calefaccion(Motor.Ejecutar(Proyectos.Residencial + Salidas, epw).Carpeta);
        var masAislado = Calefaccion(Motor.Ejecutar((Proyectos.Residencial + Salidas).Replace("Aislante,Rough,0.06", "Aislante,Rough,0.12"), epw).Carpeta);
        var masFrio = Calefaccion(Motor.Ejecutar(Proyectos.Residencial + Salidas, Motor.Clima("E1_peninsula.epw")).Carpeta);

        Assert.Equal(primero, segundo);
        Assert.True(masAislado < primero);
        Assert.True(masFrio > primero);
    }

    [Fact]
    public void ElModeloDeUyGSeDetieneTrasEscribirLasConstrucciones()
    {
        const string idf = """
            Version,9.4;
            Output:Constructions,Constructions;
            EnergyManagementSystem:ProgramCallingManager,KillCaller,BeginNewEnvironment,Kill;
            EnergyManagementSystem:Program,Kill,Set Error=@FatalHaltEp 1;
            WindowMaterial:Glazing,Claro4,SpectralAverage,,0.004,0.82,0.07,0.07,0.89,0.08,0.08,0,0.84,0.84,1.0;
            WindowMaterial:Gas,Aire12,Air,0.012;
            Construction,Doble 4-12-4,Claro4,Aire12,Claro4;
            """;

        var (carpeta, lineas, codigo) = Motor.Ejecutar(idf);

        Assert.Equal(0, codigo);
        Assert.False(File.Exists(Path.Combine(carpeta, "eplusout.eso")));
        var fila = new EioReader(Path.Combine(carpeta, "eplusout.eio")).GetTable("WindowConstruction", "WindowConstruction", "Shadowing").Rows.Single();
        Assert.Equal("Doble 4-12-4", fila[0]);
        // Two clear panes with 12 mm of air: U about 2.8 W/m2K, SHGC and VT between single pane and zero.
        Assert.InRange(double.Parse(fila[4], CultureInfo.InvariantCulture), 2.6, 3.0);
        Assert.InRange(double.Parse(fila[5], CultureInfo.InvariantCulture), 0.6, 0.82);
        Assert.InRange(double.Parse(fila[7], CultureInfo.InvariantCulture), 0.7, 0.89);
    }

    [Fact]
    public void UnaEntradaErroneaTerminaConUnaLineaDeError()
    {
        var (carpeta, lineas, codigo) = Motor.Ejecutar(Proyectos.Residencial.Replace("Construction,Muro,", "Construction,MuroX,"));

        Assert.Equal(1, codigo);
        Assert.Contains(lineas, l => l.Contains("Error", StringComparison.OrdinalIgnoreCase));
        Assert.Contains("Muro", File.ReadAllText(Path.Combine(carpeta, "eplusout.err")));
    }

    [Fact]
    public void ElDiccionarioTieneLosCamposQueElNucleoLeePorNombre()
    {
        var idd = new Idd(Path.Combine(Motor.Raiz, "stubs", "EnergyPlus", "Energy+.idd"));

        Assert.Equal(16, idd.GetIndex("Controller:OutdoorAir", "Minimum Outdoor Air Schedule Name"));
        Assert.Equal(13, idd.GetIndex("ZoneHVAC:FourPipeFanCoil", "Supply Air Fan Name"));
        Assert.Equal(11, idd.GetIndex("ZoneHVAC:PackagedTerminalAirConditioner", "No Load Outdoor Air Flow Rate"));
        Assert.Equal(21, idd.GetIndex("WaterHeater:HeatPump:PumpedCondenser", "DX Coil Name"));
        Assert.Equal(16, idd.GetIndex("WaterHeater:HeatPump:WrappedCondenser", "Tank Name"));
        // The fuel fields AnnualHelper reads by position.
        Assert.Equal(23, idd.GetIndex("Chiller:Absorption", "Generator Heat Source Type"));
        Assert.Equal(25, idd.GetIndex("Chiller:Absorption:Indirect", "Generator Heat Source Type"));
        Assert.Equal(1, idd.GetIndex("Fan:OnOff", "Availability Schedule Name"));
        Assert.Equal(19, idd.GetIndex("Generator:InternalCombustionEngine", "Fuel Type"));
    }

    [Fact]
    public void ElArchivoDeClimasTieneTodasLasZonas()
    {
        var zonas = new[] { "α2", "α3", "α4", "A2", "A3", "A4", "B2", "B3", "B4", "C1", "C2", "C3", "C4", "D1", "D2", "D3", "E1" };
        using var archivo = SevenZipArchive.Open(Path.Combine(AppContext.BaseDirectory, "Climas", "CLIMAS"));
        var entradas = archivo.Entries.Select(e => e.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var zona in zonas)
            foreach (var region in new[] { "peninsula", "canarias" })
                foreach (var ext in new[] { "epw", "ddy" })
                    Assert.Contains($"{zona.Replace("α", "alpha")}_{region}.{ext}", entradas);

        // The .ddy entries are IDF text: a location and two design days.
        var idf = new IdfReader("Version,9.4;", new Idd(Path.Combine(Entorno.CarpetaEnergyPlus, "Energy+.idd")));
        idf.Load(Motor.Clima("alpha3_canarias.ddy"));
        Assert.Equal(28.3, idf["Site:Location"].Single()[1].Number);
        Assert.Equal(2, idf["SizingPeriod:DesignDay"].Count);
        // A year of hourly rows, milder in the alpha zone than in E1.
        double Media(string epw) => epw.Split('\n').Skip(8).Where(l => l.Length > 0).Average(l => double.Parse(l.Split(',')[6], CultureInfo.InvariantCulture));
        Assert.Equal(8768, Motor.Clima("E1_peninsula.epw").Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.True(Media(Motor.Clima("alpha3_canarias.epw")) > Media(Motor.Clima("E1_peninsula.epw")) + 5);
    }
}
