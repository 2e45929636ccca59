/*
 * Drives the Tagger plug-in through its IPlugin2 interface against an in-memory site with one
 * building, one block and two zones. Salon has a wall with one window. The constructor gives every
 * zone the L5Junct attributes, obtains Tagger through MEF composition, sets the environment and
 * the active building, and then runs Create and ModelLoaded before selecting building 0. Tests
 * toggle the export switch kept in the site attribute WelvaRoPluginExportCTE, run the checks
 * before IDF generation, copy thermal-bridge lengths into zone attributes, and let
 * BeforeEnergySimulation write zone, material, window and water data into an IDF file and sign it.
 */
extern alias Plugin;
using System.ComponentModel.Composition.Hosting;
using DB.Api;
using DB.Api.Exceptions;
using DB.Extensibility.Contracts;
using Plugin::DB.Extensibility.Plugins;
using EpNet;
using Xunit;

namespace WelvaRo.Tests.Plugin;

/// <summary>
/// The plug-in as DesignBuilder calls it. Tagger.Config calls WPF's MessageBox, which does not load
/// here, so the menu items are reached through what Config calls for their keys.
/// </summary>
public class TaggerTests
{
    private readonly Site _site = new();
    private readonly Building _edificio = new();
    /// <summary>
    /// IdfName ties each zone to the IDF Zone object of the same name, which the simulation test
    /// reads back.
    /// </summary>
    private readonly Zone _salon = new() { IdfName = "Salon", FloorArea = 30 };
    private readonly Zone _garaje = new() { IdfName = "Garaje", FloorArea = 20 };
    /// <summary>
    /// The window is attached to Salon's wall in the constructor. The simulation test links it to
    /// an IDF window through SSEPObjectNameInOP.
    /// </summary>
    private readonly Opening _ventana = new();
    private readonly Tagger _plugin;

    public TaggerTests()
    {
        _site.Buildings.Add(_edificio);
        var bloque = new BuildingBlock();
        _edificio.BuildingBlocks.Add(bloque);
        bloque.Zones.Add(_salon);
        bloque.Zones.Add(_garaje);
        var muro = new Surface();
        _salon.Surfaces.Add(muro);
        muro.Openings.Add(_ventana);
        // Every junction gets 0.1 and an MC value of 0 in both zones. The bridge-length test
        // relies on the 0 staying where no length is loaded, and 0.1 appears as the default in
        // PsiPuentes.
        foreach (var zona in bloque.Zones)
            foreach (var union in Uniones)
            {
                zona.AddAttribute("L5Junct" + union, "0.1");
                zona.AddAttribute("L5Junct" + union + "MC", "0");
            }

        // A TypeCatalog holding only Tagger makes it the single IPlugin2 export.
        var contenedor = new CompositionContainer(new TypeCatalog(typeof(Tagger)));
        var plugin = contenedor.GetExportedValue<IPlugin2>();
        plugin.ApiEnvironment = new DB.Api.Environment { Site = _site };
        plugin.ActiveBuilding = _edificio;
        // Create and ModelLoaded run only after ApiEnvironment and ActiveBuilding are set.
        plugin.Create();
        plugin.ModelLoaded();
        // Index 0 selects the only building added to the site.
        plugin.ApiEnvironment.CurrentIndices.BuildingIndex = 0;
        _plugin = (Tagger)plugin;
    }

    /// <summary>
    /// Junction suffixes of the L5Junct attributes. The bridge-length test expects its eight
    /// lengths in this order.
    /// </summary>
    private static readonly string[] Uniones = { "WallFlr", "RoofWall", "WallExtFlr", "WallWall", "Jamb", "Lintel", "Sill", "WallGrnd" };

    [Fact]
    public void ElMenuSigueAlInterruptorDeExportacion()
    {
        // While the model is unloaded, the bridge-length item is hidden. Loading again puts the
        // plug-in back in its normal state before the export checks.
        _plugin.ModelUnloaded();
        Assert.False(_plugin.IsMenuItemVisible("CargarLongitudPuentes"));
        _plugin.ModelLoaded();

        Assert.True(_plugin.IsMenuItemVisible("ActivarCertificacion"));
        Assert.False(_plugin.IsMenuItemVisible("DesactivarCertificacion"));
        // After loading, export is off and stored as "0" on the site.
        Assert.Equal("0", _site.GetAttribute("WelvaRoPluginExportCTE"));

        // Activating stores "1" and swaps which of the two switch items is visible. Ecotagear is
        // visible once export is on.
        _plugin.ActivarCertificacion();
        Assert.Equal("1", _site.GetAttribute("WelvaRoPluginExportCTE"));
        Assert.False(_plugin.IsMenuItemVisible("ActivarCertificacion"));
        Assert.True(_plugin.IsMenuItemVisible("DesactivarCertificacion"));
        Assert.True(_plugin.IsMenuItemVisible("Ecotagear"));
    }

    [Fact]
    public void LasComprobacionesNombranCadaAjusteFallidoEnUnaExcepcion()
    {
        // Five settings, each set to a value the checks reject.
        _edificio.AddAttribute("HVACDataLevel", "0");
        _site.AddAttribute("GroundModellingMechanism", "2-Detallado");
        _site.AddAttribute("NatVentDataLevel", "1-Calculada");
        _edificio.AddAttribute("ZoneVolumeCalculationMethod", "2-Exterior");
        _edificio.AddAttribute("ZoneFloorAreaCalculationMethod", "2-Exterior");

        // With export off, the checks are skipped and nothing is thrown.
        _plugin.BeforeEnergyIdfGeneration(); // export off: nothing checked
        _plugin.ActivarCertificacion();
        var ex = Assert.Throws<SyraTixException>(_plugin.BeforeEnergyIdfGeneration);
        // The message has one non-empty line per failed setting: five settings, five lines.
        Assert.Equal(5, ex.Message.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
        foreach (var ajuste in new[] { "HVAC Detallado", "modelado del terreno", "ventilación natural", "volumen de zonas", "área de suelos" })
            Assert.Contains(ajuste, ex.Message);

        _edificio.SetAttribute("HVACDataLevel", "1");
        _site.SetAttribute("GroundModellingMechanism", "1-Estándar");
        _site.SetAttribute("NatVentDataLevel", "0-Programada");
        _edificio.SetAttribute("ZoneVolumeCalculationMethod", "1-Interior");
        _edificio.SetAttribute("ZoneFloorAreaCalculationMethod", "1-Interior");
        // After each setting is changed to an accepted value, the checks pass without throwing.
        _plugin.BeforeEnergyIdfGeneration();
    }

    [Fact]
    public void CargaLasLongitudesDePuentesEnLaZona()
    {
        _salon.ThermalBridgingLengths = new ZoneBridgingLengths
        {
            WallInternalFloorLength = 1, WallRoofLength = 2, WallExternalFloorLength = 3, WallWallLength = 4.5,
            WallJambLength = 5, WallLintelLength = 6, WallCillLength = 7, WallGroundFloorLength = 8,
        };

        // What Config("CargarLongitudPuentes") does before its MessageBox.
        _edificio.CreateThermalBridgingSurfaceEdgeList();
        // Each Salon length lands in the MC attribute of its junction in Uniones order, so
        // WallWall gets 4.5. Garaje has no lengths and keeps the 0 set in the constructor.
        new GestorPuentes().CargarLongitudesEnRevestimientoMetalico(_edificio);

        Assert.Equal(new[] { "1", "2", "3", "4.5", "5", "6", "7", "8" }, Uniones.Select(u => _salon.GetAttribute("L5Junct" + u + "MC")));
        Assert.Equal("0", _garaje.GetAttribute("L5JunctWallWallMC"));
    }

    [Fact]
    public void AntesDeSimularEscribeLosDatosCteYFirmaElIdf()
    {
        // Template 7 supplies PerfilDeUso "Residencial" to zones through their ActivityTemplateId.
        _site.Tables["ActivityTemplates"] = new Table();
        _site.Tables["ActivityTemplates"].Records.Add(7, "Residencial");
        _site.Tables["Materials"] = new Table();
        // This VapourFactor of 100 ends up as FRVapor on the IDF's only Material, XPS_Extruido.
        _site.Tables["Materials"].Records.Add(1, "XPS")["VapourFactor"] = "100";
        _edificio.AddAttribute("ObjectTag", "RefMat=No");
        _edificio.AddAttribute("ZoneSurfaceAreaCalculationMethod", "1-Interior");
        _edificio.AddAttribute("OccupancyMethod", "2-Area");
        _edificio.AddAttribute("DetailedHVACSetpointDefinitionMethod", "1-Zona");
        // Tags are written as Name=Value pairs separated by semicolons. Est and VEEI reappear as
        // zone data, and PsiPilar 0.8 appears as the ninth value of PsiPuentes.
        _salon.AddAttribute("ObjectTag", "PsiRMLong=No;EsqEnt=25;NPilar=2;PsiPilar=0.8;Est=3;VEEI=2");
        _salon.AddAttribute("TargetIlluminance1", "300");
        _salon.AddAttribute("OccupancyFloorAreaPerPersonIsOccupied", "1");
        _salon.AddAttribute("ActivityTemplateId", "7");
        _salon.AddAttribute("DHWValue", "36000");
        // The expected LongitudPuentes for Salon is 0,0,0,30,10,0,0,0,5,22. The ground length 22
        // appears last, while WallWall's 40 is not copied as-is.
        _salon.ThermalBridgingLengths = new ZoneBridgingLengths { WallWallLength = 40, WallGroundFloorLength = 22 };
        _garaje.AddAttribute("ObjectTag", "PsiRMLong=Si");
        _garaje.AddAttribute("ActivityTemplateId", "7");
        // Garaje's ground length comes from the MC attribute rather than ThermalBridgingLengths.
        // The 18 appears as the last value of its LongitudPuentes.
        _garaje.SetAttribute("L5JunctWallGrndMC", "18");
        _ventana.AddAttribute("ObjectTag", "ClaseVent=3");
        // SSEPObjectNameInOP names the IDF window that receives ClaseVent 3.
        _ventana.AddAttribute("SSEPObjectNameInOP", "Ventana Sur");
        // An opening whose IDF object is not in this scenario is passed over.
        var muroGaraje = new Surface();
        _garaje.Surfaces.Add(muroGaraje);
        muroGaraje.Openings.Add(new Opening());
        muroGaraje.Openings[0].AddAttribute("SSEPObjectNameInOP", "Lucernario");
        var ruta = Path.Combine(Entorno.NuevaCarpeta(), "in.idf");
        // Salon comes before Garaje, which is the order the assertions index the zones by.
        File.WriteAllText(ruta, """
            Version,9.4;
            Material,XPS_Extruido,Rough,0.05,0.034,35,1400,0.9,0.7,0.7;
            Zone,Salon,0,0,0,0,1,1,2.5,75,30;
            Zone,Garaje,0,0,0,0,1,1,3,60,20;
            FenestrationSurface:Detailed,Ventana Sur,Window,Vidrio,Muro Sur,,0.5,,1,4,2,0,2,2,0,1,4,0,1,4,0,2;
            WaterUse:Equipment,Salon Water Outlet,ACS,0.0001;
            """);
        // BeforeEnergySimulation edits the file at this path, so the file is read again
        // afterwards.
        _plugin.ApiEnvironment.EnergyPlusInputIdfPath = ruta;
        _plugin.ActivarCertificacion();

        _plugin.BeforeEnergySimulation();

        var idf = new IdfReader(ruta);
        var salon = idf["Zone"][0];
        Assert.Equal("0,0,0,30,10,0,0,0,5,22", salon.ReadData("LongitudPuentes"));
        Assert.Equal("0.1,0.1,0.1,0.1,0.1,0.1,0.1,0.1,0.8,0.1", salon.ReadData("PsiPuentes"));
        Assert.Equal(new[] { "3", "180", "2", "300", "1", "Residencial" },
            new[] { "Est", "RLight", "VEEI", "Iluminancia", "Ocupada", "PerfilDeUso" }.Select(salon.ReadData));
        Assert.Equal("0,0,0,0,0,0,0,0,0,18", idf["Zone"][1].ReadData("LongitudPuentes"));
        Assert.Equal("100", idf["Material"][0].ReadData("FRVapor"));
        Assert.Equal("3", idf["FenestrationSurface:Detailed"][0].ReadData("ClaseVent"));
        Assert.Equal("0.3", idf["WaterUse:Equipment"][0].ReadData("ACS"));
        Assert.Equal("No", idf.ReadData("RefMat"));
        // The building's ZoneSurfaceAreaCalculationMethod is the only attribute set to
        // "1-Interior" in this test, and it is stored as SistemaDimensional.
        Assert.Equal("1-Interior", idf.ReadData("SistemaDimensional"));

        var hash = idf.ReadData("hash");
        // The signature must match after hash is set back to "0", so the stored value was computed
        // over the file with that value in place. The stored hash is 64 characters long.
        idf.WriteData("hash", "0", true);
        Assert.Equal(64, hash.Length);
        Assert.Equal(idf.GenerateHmacSignature("SyraTix CTE", false, true), hash);
    }
}
