/*
 * Holds two small EnergyPlus projects as IDF text and opens one the way the program does. Abrir
 * writes the text as Casa.idf in a fresh folder, gives Global.Instance the settings, project path,
 * reader and building data, and returns that same reader. Tests then load objects into the
 * returned reader, build models from it, or call code that reads Global, so each project opened
 * replaces what earlier code saw. Several tests patch these texts with string.Replace on exact
 * fragments such as "People,4,", "Watts/Area,,4.4,", "PsiPuentes#0.1" and "! Ocupada#0\n! Est#3".
 * Replace returns the text unchanged when a fragment is missing, so editing the constants can
 * silently turn those tests into checks of the unpatched project.
 */
using System.Collections;
using EpNet;
using OBRAVAN;

namespace WelvaRo.Tests.Core;

/// <summary>
/// Small project IDFs as the plug-in exports them, and Global set up as the program does it.
/// </summary>
public static class Proyectos
{
    /// <summary>
    /// The shared head of both projects holds run settings, schedules, materials, constructions,
    /// one simple glazing and a 0.05 m frame. Its materials fix the R values the U tests recompute:
    /// brick 0.24 m at 0.85 W/mK, insulation 0.06 m at 0.035, concrete 0.25 m at 2.3, gypsum 0.015
    /// m at 0.57, and an air layer of 0.18 m²K/W. Tabique is gypsum, air, gypsum. Actividad holds
    /// 120 and Site:Location sits at 655 m, Abrir's default altitude. The ! lines are IDF comments;
    /// those just above an object carry marks such as Ocupada# and Est# that tests change. Zone
    /// volumes and areas match the drawn boxes: Salon 180 m³ over 60 m², Garaje 72 over 24, Oficina
    /// 120 over 40 and Almacen 60 over 20.
    /// </summary>
    private const string Comun = """
        ! hash#0
        ! RefMat#Si
        ! SistemaDimensional#1-Interior
        Version,9.4;
        Building,Casa,0,Suburbs,0.04,0.4,FullExterior,25,6;
        Timestep,4;
        RunPeriod,Anual,1,1,,12,31,,Sunday,No,No,No,Yes,Yes;
        GlobalGeometryRules,UpperLeftCorner,Counterclockwise,Relative;
        Site:GroundReflectance,0.2,0.2,0.2,0.2,0.2,0.2,0.2,0.2,0.2,0.2,0.2,0.2;
        Site:Location,Madrid,40.4,-3.7,1,655;
        ShadowCalculation,PolygonClipping,Periodic,20,15000;
        ScheduleTypeLimits,Any Number;
        Schedule:Compact,On,Any Number,Through: 12/31,For: AllDays,Until: 24:00,1;
        Schedule:Compact,Ocupacion,Any Number,Through: 12/31,For: AllDays,Until: 08:00,1,Until: 18:00,0.25,Until: 24:00,1;
        Schedule:Compact,Calefaccion,Any Number,Through: 12/31,For: AllDays,Until: 24:00,20;
        Schedule:Compact,Refrigeracion,Any Number,Through: 12/31,For: AllDays,Until: 24:00,25;
        Schedule:Compact,Control,Any Number,Through: 12/31,For: AllDays,Until: 24:00,4;
        Schedule:Compact,Actividad,Any Number,Through: 12/31,For: AllDays,Until: 24:00,120;
        Material,Ladrillo,Rough,0.24,0.85,1800,1000,0.9,0.7,0.7;
        Material,Aislante,Rough,0.06,0.035,30,1000,0.9,0.7,0.7;
        Material,Hormigon,Rough,0.25,2.3,2400,1000,0.9,0.7,0.7;
        Material,Yeso,Smooth,0.015,0.57,1100,1000,0.9,0.5,0.5;
        Material:NoMass,Camara,Rough,0.18,0.9,0.7,0.7;
        WindowMaterial:SimpleGlazingSystem,Doble,2.8,0.65,0.8;
        Construction,Muro,Ladrillo,Aislante,Yeso;
        Construction,Cubierta,Hormigon,Aislante,Yeso;
        Construction,Solera,Hormigon,Aislante;
        Construction,Tabique,Yeso,Camara,Yeso;
        Construction,Vidrio,Doble;
        WindowProperty:FrameAndDivider,Marco,0.05,0,0,5.8,1,0.5,0.5,0.9,,0,0,0;
        """;

    /// <summary>
    /// A house: a conditioned living room (10 x 6 x 3 m) and an unconditioned, unoccupied garage
    /// (4 x 6 x 3 m) to its east, on the ground.
    /// </summary>
    public const string Residencial = Comun + "\n" + """
        ! LongitudPuentes#10,10,10,0,12,4,4,4,0,26
        ! PsiPuentes#0.1,0.5,0.5,0.1,0.1,0.1,0.3,0.3,0,0.5
        ! Est#3
        ! Ocupada#1
        Zone,Salon,0,0,0,0,1,1,3,180,60;
        ! Ocupada#0
        ! Est#3
        Zone,Garaje,0,10,0,0,1,1,3,72,24;
        BuildingSurface:Detailed,Salon Muro Sur,Wall,Muro,Salon,Outdoors,,SunExposed,WindExposed,0.5,4,0,0,3,0,0,0,10,0,0,10,0,3;
        BuildingSurface:Detailed,Salon Muro Norte,Wall,Muro,Salon,Outdoors,,SunExposed,WindExposed,0.5,4,10,6,3,10,6,0,0,6,0,0,6,3;
        BuildingSurface:Detailed,Salon Muro Oeste,Wall,Muro,Salon,Outdoors,,SunExposed,WindExposed,0.5,4,0,6,3,0,6,0,0,0,0,0,0,3;
        BuildingSurface:Detailed,Salon Muro Garaje,Wall,Tabique,Salon,Surface,Garaje Muro Salon,NoSun,NoWind,0,4,10,0,3,10,0,0,10,6,0,10,6,3;
        BuildingSurface:Detailed,Salon Suelo,Floor,Solera,Salon,Ground,,NoSun,NoWind,0,4,0,0,0,0,6,0,10,6,0,10,0,0;
        BuildingSurface:Detailed,Salon Cubierta,Roof,Cubierta,Salon,Outdoors,,SunExposed,WindExposed,0,4,0,6,3,0,0,3,10,0,3,10,6,3;
        BuildingSurface:Detailed,Garaje Muro Salon,Wall,Tabique,Garaje,Surface,Salon Muro Garaje,NoSun,NoWind,0,4,10,6,3,10,6,0,10,0,0,10,0,3;
        BuildingSurface:Detailed,Garaje Muro Este,Wall,Muro,Garaje,Outdoors,,SunExposed,WindExposed,0.5,4,14,0,3,14,0,0,14,6,0,14,6,3;
        BuildingSurface:Detailed,Garaje Muro Sur,Wall,Muro,Garaje,Outdoors,,SunExposed,WindExposed,0.5,4,10,0,3,10,0,0,14,0,0,14,0,3;
        BuildingSurface:Detailed,Garaje Muro Norte,Wall,Muro,Garaje,Outdoors,,SunExposed,WindExposed,0.5,4,14,6,3,14,6,0,10,6,0,10,6,3;
        BuildingSurface:Detailed,Garaje Suelo,Floor,Solera,Garaje,Ground,,NoSun,NoWind,0,4,10,0,0,10,6,0,14,6,0,14,0,0;
        BuildingSurface:Detailed,Garaje Cubierta,Roof,Cubierta,Garaje,Outdoors,,SunExposed,WindExposed,0,4,10,6,3,10,0,3,14,0,3,14,6,3;
        ! ClaseVent#3
        FenestrationSurface:Detailed,Salon Ventana Sur,Window,Vidrio,Salon Muro Sur,,0.5,Marco,1,4,2,0,2.2,2,0,0.8,6,0,0.8,6,0,2.2;
        People,Salon Ocupantes,Salon,Ocupacion,People,4,,,0.3,,Actividad;
        Lights,Salon Luces,Salon,Ocupacion,Watts/Area,,4.4,,0,0.7,0.2,0,;
        ThermostatSetpoint:DualSetpoint,Consignas,Calefaccion,Refrigeracion;
        ZoneControl:Thermostat,Salon Thermostat,Salon,Control,ThermostatSetpoint:DualSetpoint,Consignas;
        ZoneHVAC:IdealLoadsAirSystem,Salon Ideal Loads,On,Salon Inlet,,,50,13,0.0156,0.0077,NoLimit,,,NoLimit,,,,,None,,None,,,None,NoEconomizer,None;
        ZoneHVAC:EquipmentList,Salon Equipment,SequentialLoad,ZoneHVAC:IdealLoadsAirSystem,Salon Ideal Loads,1,1,,;
        ZoneHVAC:EquipmentConnections,Salon,Salon Equipment,Salon Inlet,,Salon Node,Salon Return;
        """;

    /// <summary>
    /// An office: a conditioned office (8 x 5 x 3 m) with a window to the south and an occupied,
    /// unconditioned store (4 x 5 x 3 m) to its east, on the ground.
    /// </summary>
    public const string Terciario = Comun + "\n" + """
        ! LongitudPuentes#8,8,8,0,10,4,4,4,0,21
        ! PsiPuentes#0.1,0.5,0.5,0.1,0.1,0.1,0.3,0.3,0,0.5
        ! Est#3
        ! Ocupada#1
        ! RLight#480
        ! VEEI#3
        ! Iluminancia#500
        ! PerfilDeUso#Intensidad Media - 8h
        Zone,Oficina,0,0,0,0,1,1,3,120,40;
        ! LongitudPuentes#4,4,4,0,5,2,2,2,0,10
        ! PsiPuentes#0.1,0.5,0.5,0.1,0.1,0.1,0.3,0.3,0,0.5
        ! Ocupada#1
        ! Est#3
        Zone,Almacen,0,8,0,0,1,1,3,60,20;
        BuildingSurface:Detailed,Oficina Muro Sur,Wall,Muro,Oficina,Outdoors,,SunExposed,WindExposed,0.5,4,0,0,3,0,0,0,8,0,0,8,0,3;
        BuildingSurface:Detailed,Oficina Muro Norte,Wall,Muro,Oficina,Outdoors,,SunExposed,WindExposed,0.5,4,8,5,3,8,5,0,0,5,0,0,5,3;
        BuildingSurface:Detailed,Oficina Muro Oeste,Wall,Muro,Oficina,Outdoors,,SunExposed,WindExposed,0.5,4,0,5,3,0,5,0,0,0,0,0,0,3;
        BuildingSurface:Detailed,Oficina Muro Almacen,Wall,Tabique,Oficina,Surface,Almacen Muro Oficina,NoSun,NoWind,0,4,8,0,3,8,0,0,8,5,0,8,5,3;
        BuildingSurface:Detailed,Oficina Suelo,Floor,Solera,Oficina,Ground,,NoSun,NoWind,0,4,0,0,0,0,5,0,8,5,0,8,0,0;
        BuildingSurface:Detailed,Oficina Cubierta,Roof,Cubierta,Oficina,Outdoors,,SunExposed,WindExposed,0,4,0,5,3,0,0,3,8,0,3,8,5,3;
        BuildingSurface:Detailed,Almacen Muro Oficina,Wall,Tabique,Almacen,Surface,Oficina Muro Almacen,NoSun,NoWind,0,4,8,5,3,8,5,0,8,0,0,8,0,3;
        BuildingSurface:Detailed,Almacen Muro Este,Wall,Muro,Almacen,Outdoors,,SunExposed,WindExposed,0.5,4,12,0,3,12,0,0,12,5,0,12,5,3;
        BuildingSurface:Detailed,Almacen Muro Sur,Wall,Muro,Almacen,Outdoors,,SunExposed,WindExposed,0.5,4,8,0,3,8,0,0,12,0,0,12,0,3;
        BuildingSurface:Detailed,Almacen Muro Norte,Wall,Muro,Almacen,Outdoors,,SunExposed,WindExposed,0.5,4,12,5,3,12,5,0,8,5,0,8,5,3;
        BuildingSurface:Detailed,Almacen Suelo,Floor,Solera,Almacen,Ground,,NoSun,NoWind,0,4,8,0,0,8,5,0,12,5,0,12,0,0;
        BuildingSurface:Detailed,Almacen Cubierta,Roof,Cubierta,Almacen,Outdoors,,SunExposed,WindExposed,0,4,8,5,3,8,0,3,12,0,3,12,5,3;
        ! ClaseVent#3
        FenestrationSurface:Detailed,Oficina Ventana Sur,Window,Vidrio,Oficina Muro Sur,,0.5,Marco,1,4,1,0,2.2,1,0,0.8,5,0,0.8,5,0,2.2;
        People,Oficina Ocupantes,Oficina,Ocupacion,People,4,,,0.3,,Actividad;
        Lights,Oficina Luces,Oficina,Ocupacion,Watts/Area,,12,,0,0.7,0.2,0,;
        ElectricEquipment,Oficina Equipos,Oficina,Ocupacion,Watts/Area,,8,,0,0.3,0,;
        ThermostatSetpoint:DualSetpoint,Consignas,Calefaccion,Refrigeracion;
        ZoneControl:Thermostat,Oficina Thermostat,Oficina,Control,ThermostatSetpoint:DualSetpoint,Consignas;
        ZoneHVAC:IdealLoadsAirSystem,Oficina Ideal Loads,On,Oficina Inlet,,,50,13,0.0156,0.0077,NoLimit,,,NoLimit,,,,,None,,None,,,None,NoEconomizer,None;
        ZoneHVAC:EquipmentList,Oficina Equipment,SequentialLoad,ZoneHVAC:IdealLoadsAirSystem,Oficina Ideal Loads,1,1,,;
        ZoneHVAC:EquipmentConnections,Oficina,Oficina Equipment,Oficina Inlet,,Oficina Node,Oficina Return;
        """;

    /// <summary>
    /// Folder of the most recently opened project. It is a static shared by all tests, so it names
    /// the right folder only while tests that open projects do not run in parallel.
    /// </summary>
    public static string Carpeta { get; private set; }

    /// <summary>
    /// Writes the project beside a new folder and sets Global as the program does when the user
    /// opens it and fills the building data.
    /// </summary>
    public static IdfReader Abrir(string idf, string tipoEdificio = "Vivienda Unifamiliar", string provincia = "Madrid", string zona = "D3", double altitud = 655)
    {
        // Sets up the per-process data folder with its copy of Energy+.idd before any reader is
        // built; after the first call it only returns that folder.
        Entorno.Init();
        // Each call gets a new GUID-named folder, so no two opens write to the same file.
        Carpeta = Entorno.NuevaCarpeta();
        var ruta = Path.Combine(Carpeta, "Casa.idf");
        File.WriteAllText(ruta, idf);
        // These exact subfolder names are created empty beside the project.
        foreach (var sub in new[] { "Resultados", "Documentación", "Imágenes" })
            Directory.CreateDirectory(Path.Combine(Carpeta, sub));

        var global = Global.Instance;
        // ??= installs Ajustes only when no settings exist, so the first open sets them and later
        // opens keep whatever a test has changed in that table.
        global.AppProperties ??= Ajustes();
        global.ProjectIdfFile = ruta;
        // The reader is built from the file just written, and this same instance is returned
        // below, so objects a test loads into it are also seen through Global.
        global.ProjectIdf = new IdfReader(ruta);
        global.TipoEdificio = tipoEdificio;
        global.Provincia = provincia;
        // The locality takes the province's name, since none is passed separately.
        global.Localidad = provincia;
        // Nothing ties the altitude to the zone or to Site:Location, so a test that passes another
        // location passes its altitude too, as the office test does with 13.
        global.Altitud = altitud;
        global.ZonaClimatica = zona;
        return global.ProjectIdf;
    }

    /// <summary>
    /// The settings keys the code reads, with the program's defaults.
    /// </summary>
    public static Hashtable Ajustes() => new()
    {
        ["DebugMode"] = false,
        ["AgregarSuplementarios"] = true,
        ["EPTotalRED1"] = 1.0, ["EPNoRenovableRED1"] = 1.0, ["EmisionesCO2RED1"] = 0.3,
        ["EPTotalRED2"] = 1.0, ["EPNoRenovableRED2"] = 1.0, ["EmisionesCO2RED2"] = 0.3,
        ["EPTotalElectricidad"] = 2.368, ["EPNoRenovableElectricidad"] = 1.954, ["EmisionesCO2Electricidad"] = 0.331,
        ["MesCalculoCFI"] = "Enero",
        ["MesInicioSombreado"] = "Junio",
        ["MesFinSombreado"] = "Septiembre",
    };
}
