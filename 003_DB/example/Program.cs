// Example host for the WelvaRo plug-in. It does DesignBuilder's part and no more: builds a model
// in the DB.Api stand-in (stubs/DB.Api), writes the in.idf the host would generate, loads the
// plug-in through MEF, calls it as the host does and prints what the plug-in wrote.
//
// The plug-in reads the IDF with EpNet, which needs Energy+.idd in
// <LocalApplicationData>/SyraTix/EnergyPlus/. Off Windows this program points
// LocalApplicationData (XDG_DATA_HOME) at a temporary folder and copies the stand-in IDD
// (stubs/EnergyPlus/Energy+.idd, copied beside the program) there; on Windows it copies it only
// when that folder has none.

using System.ComponentModel.Composition.Hosting;
using DB.Api;
using DB.Api.Exceptions;
using DB.Extensibility.Contracts;
using DB.Extensibility.Plugins;

var carpeta = Path.Combine(Path.GetTempPath(), "welvaro-plugin-example");
Directory.CreateDirectory(carpeta);
if (!OperatingSystem.IsWindows())
    System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", carpeta);
var carpetaEnergyPlus = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "SyraTix", "EnergyPlus");
Directory.CreateDirectory(carpetaEnergyPlus);
if (!OperatingSystem.IsWindows() || !File.Exists(Path.Combine(carpetaEnergyPlus, "Energy+.idd")))
    File.Copy(Path.Combine(AppContext.BaseDirectory, "EnergyPlus", "Energy+.idd"), Path.Combine(carpetaEnergyPlus, "Energy+.idd"), true);

// ---- The model, as DesignBuilder holds it -------------------------------------------------

var site = new Site();
site.AddAttribute("ObjectTag", "");
// Deliberately wrong for the first check: detailed ground modelling and calculated natural ventilation.
site.AddAttribute("GroundModellingMechanism", "2-Detallado");
site.AddAttribute("NatVentDataLevel", "1-Calculada");

site.Tables["ActivityTemplates"] = new Table();
site.Tables["ActivityTemplates"].Records.Add(1, "Residencial - Salón");
site.Tables["ActivityTemplates"].Records.Add(2, "Garaje");
site.Tables["Materials"] = new Table();
site.Tables["Materials"].Records.Add(10, "XPS")["VapourFactor"] = "100";
site.Tables["Materials"].Records.Add(11, "Ladrillo")["VapourFactor"] = "10";

var edificio = new Building();
site.Buildings.Add(edificio);
edificio.AddAttribute("Title", "Vivienda de ejemplo");
edificio.AddAttribute("ObjectTag", "RefMat=No");
edificio.AddAttribute("HVACDataLevel", "0");
edificio.AddAttribute("ZoneVolumeCalculationMethod", "1-Interior");
edificio.AddAttribute("ZoneFloorAreaCalculationMethod", "1-Interior");
edificio.AddAttribute("ZoneSurfaceAreaCalculationMethod", "1-Interior");
edificio.AddAttribute("OccupancyMethod", "2-Superficie por persona");
edificio.AddAttribute("DetailedHVACSetpointDefinitionMethod", "1-Zona");

var bloque = new BuildingBlock();
edificio.BuildingBlocks.Add(bloque);
bloque.AddAttribute("ObjectTag", "");

Zone NuevaZona(string nombre, double area, string objectTag, int actividad, string ocupada)
{
    var zona = new Zone { IdfName = nombre, FloorArea = area };
    bloque.Zones.Add(zona);
    zona.AddAttribute("ObjectTag", objectTag);
    // Psi values of the junctions (W/mK) and the empty metal-cladding lengths.
    foreach (var (union, psi) in new[] { ("WallFlr", "0.1"), ("RoofWall", "0.2"), ("WallExtFlr", "0.3"), ("WallWall", "0.4"),
                                         ("Jamb", "0.05"), ("Lintel", "0.06"), ("Sill", "0.07"), ("WallGrnd", "0.5") })
    {
        zona.AddAttribute("L5Junct" + union, psi);
        zona.AddAttribute("L5Junct" + union + "MC", "0");
    }
    zona.AddAttribute("TargetIlluminance1", "300");
    zona.AddAttribute("OccupancyValueIsOccupied", ocupada);
    zona.AddAttribute("OccupancyFloorAreaPerPersonIsOccupied", ocupada);
    zona.AddAttribute("OccupancyNumberOfPeopleIsOccupied", ocupada);
    zona.AddAttribute("ActivityTemplateId", actividad.ToString());
    zona.AddAttribute("DHWValue", "36000");
    return zona;
}

var salon = NuevaZona("Salon", 30, "PsiRMLong=No;EsqEnt=25;NPilar=2;PsiPilar=0.8;Est=;VEEI=3", 1, "1");
salon.ThermalBridgingLengths = new ZoneBridgingLengths
{
    WallInternalFloorLength = 22, WallRoofLength = 22, WallExternalFloorLength = 0, WallWallLength = 40,
    WallJambLength = 4, WallLintelLength = 2, WallCillLength = 2, WallGroundFloorLength = 22,
};
var garaje = NuevaZona("Garaje", 20, "PsiRMLong=Si;EsqEnt=0;NPilar=0;PsiPilar=0;Est=3;VEEI=0", 2, "0");
garaje.ThermalBridgingLengths = new ZoneBridgingLengths { WallWallLength = 10, WallGroundFloorLength = 18 };

var muro = new Surface();
salon.Surfaces.Add(muro);
muro.AddAttribute("ObjectTag", "");
var ventana = new Opening();
muro.Openings.Add(ventana);
ventana.AddAttribute("ObjectTag", "ClaseVent=3");
ventana.AddAttribute("SSEPObjectNameInOP", "Ventana Sur");
var puerta = new Opening { Type = OpeningType.DOOR };
muro.Openings.Add(puerta);
puerta.AddAttribute("ObjectTag", "");
puerta.AddAttribute("SSEPObjectNameInOP", "Puerta");

var entorno = new DB.Api.Environment { Site = site };

// ---- The IDF the host generates before the simulation --------------------------------------

var idfPath = Path.Combine(carpeta, "in.idf");
File.WriteAllText(idfPath, """
    ! Source file: C:\Proyectos\Vivienda.dsb
    Version,9.4;
    Building,Vivienda de ejemplo,0,Suburbs,0.04,0.4,FullExterior,25,6;
    Material,XPS_Extruido,Rough,0.05,0.034,35,1400,0.9,0.7,0.7;
    Material,Ladrillo_Perforado,Rough,0.115,0.35,1000,1000,0.9,0.7,0.7;
    Material,Yeso,Smooth,0.015,0.25,825,1000,0.9,0.5,0.5;
    Zone,Salon,0,0,0,0,1,1,2.5,75,30;
    Zone,Garaje,0,0,0,0,1,1,3,60,20;
    FenestrationSurface:Detailed,Ventana Sur,Window,Vidrio,Muro Sur,,0.5,,1,4,2,0,2,2,0,1,4,0,1,4,0,2;
    WaterUse:Equipment,Salon Water Outlet,ACS,0.0001;
    """);
entorno.EnergyPlusInputIdfPath = idfPath;

// ---- The host's calls -----------------------------------------------------------------------

// MEF: a TypeCatalog of the exported class (an AssemblyCatalog would reflect over the WPF types).
using var contenedor = new CompositionContainer(new TypeCatalog(typeof(Tagger)));
IPlugin2 plugin = contenedor.GetExportedValue<IPlugin2>();
plugin.ApiEnvironment = entorno;
plugin.ActiveBuilding = edificio;
plugin.Create();
Console.WriteLine("Plug-in cargado: " + plugin.GetType().FullName);

var claves = plugin.MenuLayout.Split('*', StringSplitOptions.RemoveEmptyEntries).Select(e => e.Split(',')).ToList();
void Menu(string momento)
{
    Console.WriteLine($"Menú ({momento}):");
    foreach (var e in claves)
        Console.WriteLine($"  {(plugin.IsMenuItemVisible(e[1]) ? "visible " : "oculto  ")} {e[0]}  [{e[1]}]");
}

// The host calls OnMenuItemPressed, that is Tagger.Config. Config also calls WPF's MessageBox,
// and WPF does not load here (off Windows, and this program does not take the Windows Desktop
// runtime), so Config stops before it starts: then this does what Config does for the key.
var tagger = (Tagger)plugin;
void Pulsar(string clave, Action comoConfig)
{
    try
    {
        plugin.OnMenuItemPressed(clave);
    }
    catch (FileNotFoundException ex) when (ex.FileName != null && ex.FileName.StartsWith("PresentationFramework"))
    {
        Console.WriteLine($"  ({clave}: Config usa MessageBox de WPF, que aquí no se carga; se hace lo que Config hace para esta clave)");
        comoConfig();
    }
}

Menu("antes de cargar el modelo");
plugin.ModelLoaded();
entorno.CurrentIndices.BuildingIndex = 0;
Menu("modelo cargado");
Console.WriteLine("Exportar IDF para CTE:");
Pulsar("ActivarCertificacion", tagger.ActivarCertificacion);
Menu("tras \"Exportar IDF para CTE\"");
Console.WriteLine("  WelvaRoPluginExportCTE = " + site.GetAttribute("WelvaRoPluginExportCTE"));

Console.WriteLine("Cargar Longitud Puentes:");
Pulsar("CargarLongitudPuentes", () =>
{
    edificio.CreateThermalBridgingSurfaceEdgeList();
    new GestorPuentes().CargarLongitudesEnRevestimientoMetalico(edificio);
});
foreach (var zona in bloque.Zones)
    Console.WriteLine($"  {zona.IdfName}: L5JunctWallWallMC = {zona.GetAttribute("L5JunctWallWallMC")}, L5JunctWallGrndMC = {zona.GetAttribute("L5JunctWallGrndMC")}");

Console.WriteLine("Asignar parámetro CTE: abre TagWindow (WPF), que aquí no se muestra. Los parámetros y sus valores por defecto en una zona:");
foreach (var tag in TagListReader.GetTags())
{
    tag.Reset("z");
    Console.WriteLine("  " + tag);
}

Console.WriteLine("BeforeEnergyIdfGeneration con el modelo mal configurado:");
try
{
    plugin.BeforeEnergyIdfGeneration();
}
catch (SyraTixException ex)
{
    foreach (var linea in ex.Message.Split('\n', StringSplitOptions.RemoveEmptyEntries))
        Console.WriteLine("  " + linea.Trim());
}
edificio.SetAttribute("HVACDataLevel", "1-Detallado");
site.SetAttribute("GroundModellingMechanism", "1-Estándar");
site.SetAttribute("NatVentDataLevel", "0-Programada");
plugin.BeforeEnergyIdfGeneration();
Console.WriteLine("BeforeEnergyIdfGeneration con el modelo corregido: sin errores.");

plugin.BeforeEnergySimulation();
Console.WriteLine("BeforeEnergySimulation: " + idfPath + " queda así:");
foreach (var linea in File.ReadAllLines(idfPath))
    Console.WriteLine("  " + linea);

// The program that opens this IDF checks the signature: the HMAC of the IDF with "hash#0" first.
var leido = new EpNet.IdfReader(idfPath);
var hash = leido.ReadData("hash");
leido.WriteData("hash", "0", true);
Console.WriteLine("hash reproducido: " + (hash == leido.GenerateHmacSignature("SyraTix CTE", false, true) ? "sí" : "NO"));

plugin.ModelUnloaded();
