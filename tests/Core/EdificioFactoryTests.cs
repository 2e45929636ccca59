/*
 * Checks the EnergyPlus models that EdificioFactory derives from a test project: the certified
 * building, the demand and Qsol models and, for tertiary use, the reference model, each told apart
 * by its "Tipo" data. Most tests open a project with Proyectos.Abrir, call Generar or
 * GenerateQsol, then read the results from the factory's static properties, which is why the class
 * shares the "Global" collection. The last test checks the locality tables that Global loads.
 */
using System.Globalization;
using EpNet;
using Informes.Modelo;
using OBRAVAN;
using WelvaRo.Core.Models.Features.Processing;
using Xunit;

namespace WelvaRo.Tests.Core;

[Collection("Global")]
public class EdificioFactoryTests
{
    /// <summary>
    /// Looks up an object by class and name; index [2] on a surface is its construction name.
    /// </summary>
    private static IdfObject Objeto(IdfReader idf, string clase, string nombre) => idf[clase].GetByName(nombre);

    [Fact]
    public void GeneraLosModelosDeUnaVivienda()
    {
        Proyectos.Abrir(Proyectos.Residencial);

        // false means the models were built.
        Assert.False(EdificioFactory.Generar());

        var modelo = EdificioFactory.ObjetoModel;
        Assert.Equal(["Salon"], modelo.Zonas.Acondicionadas);
        Assert.Equal(12, modelo.Cerramientos.Count);
        Assert.Single(modelo.Huecos);
        Assert.Equal(3, modelo.Fachadas.Count);

        var objeto = EdificioFactory.Objeto;
        Assert.Equal("Residencial", objeto.ReadData("Tipo"));
        // The ground floor takes a construction with the virtual ground layers.
        Assert.Equal("Solera_Terreno", Objeto(objeto, "BuildingSurface:Detailed", "Salon Suelo")[2].Value);
        // Skip(1) drops the construction's name, leaving its layers in order, outermost first.
        Assert.Equal(["Terreno_05", "Rvirt_Solera", "Hormigon", "Aislante"], Objeto(objeto, "Construction", "Solera_Terreno").Skip(1).Select(f => f.Value));
        // The thermal bridges become a surface of the zone; the garage gets its class 3 infiltration.
        Assert.Equal("Salon", Objeto(objeto, "Wall:Detailed", "Salon_PuenteTermico")[2].Value);
        Assert.Equal(1, Objeto(objeto, "ZoneInfiltration:DesignFlowRate", "InfiltracionGaraje")[7].Number);
        // RunPeriod field 4 is the end month, so the certified model runs until December.
        Assert.Equal("12", objeto["RunPeriod"][0][4].Value);

        Assert.Equal("Demanda", EdificioFactory.Demanda.ReadData("Tipo"));
        // The demand model is given ideal loads air systems.
        Assert.NotEmpty(EdificioFactory.Demanda["ZoneHVAC:IdealLoadsAirSystem"]);
        Assert.Equal("Qsol", EdificioFactory.Qsol.ReadData("Tipo"));
        // The project itself is left as it was.
        Assert.Equal("Solera", Objeto(Global.Instance.ProjectIdf, "BuildingSurface:Detailed", "Salon Suelo")[2].Value);
    }

    [Fact]
    public void GeneraLaReferenciaDeUnTerciario()
    {
        Proyectos.Abrir(Proyectos.Terciario, "Edificio de uso terciario");

        Assert.False(EdificioFactory.Generar());

        Assert.Equal("Terciario", EdificioFactory.Objeto.ReadData("Tipo"));
        Assert.NotNull(Objeto(EdificioFactory.Objeto, "InternalMass", "Oficina_Mobiliario"));
        var referencia = EdificioFactory.Referencia;
        Assert.Equal("Referencia", referencia.ReadData("Tipo"));
        // The reference model swaps the project's constructions for reference ones on its walls
        // and roof.
        Assert.Equal("Fachada Referencia", Objeto(referencia, "BuildingSurface:Detailed", "Oficina Muro Sur")[2].Value);
        Assert.Equal("Cubierta Referencia", Objeto(referencia, "BuildingSurface:Detailed", "Oficina Cubierta")[2].Value);
        Assert.NotEmpty(referencia["ZoneHVAC:IdealLoadsAirSystem"]);
        Assert.Equal("Demanda", EdificioFactory.Demanda.ReadData("Tipo"));
        Assert.Equal("Qsol", EdificioFactory.Qsol.ReadData("Tipo"));
    }

    [Fact]
    public void SinZonasAcondicionadasNoGeneraModelos()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        idf.RemoveAll(o => o.IdfClass == "ZoneControl:Thermostat");

        // With no thermostats there are no conditioned zones, and Generar signals the failure by
        // returning true.
        Assert.True(EdificioFactory.Generar());
        Assert.Empty(EdificioFactory.ObjetoModel.Zonas.Acondicionadas);
    }

    [Fact]
    public void GeneraSoloElModeloQsolDeJulio()
    {
        Proyectos.Abrir(Proyectos.Residencial);

        EdificioFactory.GenerateQsol();

        var qsol = EdificioFactory.Qsol;
        Assert.Equal("Qsol", qsol.ReadData("Tipo"));
        // Begin month 7, day 1, no year, end month 7, day 31: Qsol runs through July only.
        Assert.Equal(["7", "1", "", "7", "31"], qsol["RunPeriod"][0].Skip(1).Take(5).Select(f => f.Value));
        Assert.Equal("PixelCounting", qsol["ShadowCalculation"][0][0].Value);
    }

    [Fact]
    public void ElModeloQsolEscribeLaZonaConPuntoDecimal()
    {
        // The decimals in the zone data only show up in the Qsol model because of this
        // replacement; under es-ES a culture-bound format would write commas.
        Proyectos.Abrir(Proyectos.Residencial.Replace("3,72,24;", "3,72.5,24.5;"));
        var cultura = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        try
        {
            EdificioFactory.GenerateQsol();
        }
        finally
        {
            // Restoring the culture in finally keeps later tests from running under es-ES, even
            // when GenerateQsol throws.
            CultureInfo.CurrentCulture = cultura;
        }

        var zona = Assert.Single(EdificioFactory.Qsol["Zone"]);
        // These values can only be read as 252.5 and 84.5 if they were written with a decimal
        // point.
        Assert.Equal(252.5, zona[8].Number);
        Assert.Equal(84.5, zona[9].Number);
        Assert.Equal("TARP", zona[10].Value);
    }

    [Fact]
    public void CargaLasLocalidadesYSusReferencias()
    {
        var global = Global.Instance;

        var madrid = global.Localidades.SelectMany(c => c.Provincias).Single(p => p.Nombre == "Madrid");
        Assert.Contains(madrid.Localidades, l => l.Nombre == "Madrid" && l.ZonaClimatica == "D3");
        // 52 provinces across all regions.
        Assert.Equal(52, global.Localidades.SelectMany(c => c.Provincias).Count());
        var d3 = global.InfoLocalidades.Single(t => t.Nombre == "D3_peninsular");
        // The D3 peninsular entry has a single-family type with a "Nuevo" reference.
        Assert.Contains(d3.Tipo, t => t.Nombre == "Unifamiliar" && t.Referencia.Any(r => r.Nombre == "Nuevo"));
    }
}
