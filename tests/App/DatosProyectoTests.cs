/*
 * Each test opens a project with Proyectos.Abrir and builds fresh pages with Paginas, which first
 * replaces Global's data objects so that only what the service reads can fill them. The first test
 * fills both pages, writes them with CargarDatosalIdf, then saves and reopens the IDF before
 * checking the pages and Global. The second test writes another project's certifier block into a
 * separate file and reads it with RellenarDatosCertificador. Dispose puts back the saved Global
 * values after each test.
 */
using EpNet;
using Informes;
using Informes.Xml;
using OBRAVAN;
using WelvaRo.Services;
using WelvaRo.Tests.Core;
using WelvaRo.ViewModels;
using Xunit;

namespace WelvaRo.Tests.App;

/// <summary>
/// The building and certifier pages' data: written by DatosProyectoFillService into Global and the
/// project IDF, and read back when the project is opened again or another project's certifier
/// data is imported. The view models and the service run without WPF.
/// </summary>
[Collection("Global")]
public class DatosProyectoTests : IDisposable
{
    // The pages write into Global; the other tests get it back as it was.
    private readonly Global _g = Global.Instance;
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test saves and restores the
    /// values it found.
    /// </summary>
    private readonly (IdentificacionEdificio, DatosGeneralesyGeometria, DatosDelCertificador, PruebasComprobacionesInspecciones, IdentificacionEdificio.TipoDeAplicacion) _antes =
        (Global.Instance.IdentificacionEdificio, Global.Instance.DatosGeneralesyGeometria, Global.Instance.DatosDelCertificador,
         Global.Instance.PruebasComprobacionesInspecciones, Global.Instance.TipoDeAplicacion);

    public void Dispose() =>
        (_g.IdentificacionEdificio, _g.DatosGeneralesyGeometria, _g.DatosDelCertificador, _g.PruebasComprobacionesInspecciones, _g.TipoDeAplicacion) = _antes;

    /// <summary>
    /// Global's data objects are reset before the view models are created, and the service is bound
    /// to exactly these two view models.
    /// </summary>
    private static (DatosEdificioViewModel, DatosCertificadorViewModel, DatosProyectoFillService) Paginas()
    {
        var global = Global.Instance;
        global.IdentificacionEdificio = new();
        global.DatosGeneralesyGeometria = new();
        global.DatosDelCertificador = new();
        global.PruebasComprobacionesInspecciones = new();
        var edificio = new DatosEdificioViewModel();
        var certificador = new DatosCertificadorViewModel();
        return (edificio, certificador, new DatosProyectoFillService(edificio, certificador));
    }

    [Fact]
    public void LasPaginasVanAlIdfYVuelvenAlAbrirlo()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        var (edificio, certificador, servicio) = Paginas();
        edificio.Nombre = "Casa del Puerto";
        edificio.Comunidad = edificio.Comunidades.First(c => c.Nombre == "Canarias");
        edificio.Provincia = edificio.Provincias.First(p => p.Nombre == "Santa Cruz de Tenerife");
        edificio.Localidad = edificio.Localidades.First();
        edificio.TipoEdificioElegido = "Bloque de viviendas completo";
        edificio.AlcanceElegido = "Ampliación";
        edificio.PlantasBajoRasante = 1;
        edificio.CurrentVisita.Datos = "Termografía";
        edificio.AddVisitaCommand.Execute(null);
        certificador.NIF = "12345678Z";
        certificador.Date = new DateTime(2024, 3, 5);
        servicio.CargarDatosalIdf();
        // The reopened reader below reads the file, so the data written by CargarDatosalIdf must
        // be saved to it first.
        idf.Save(Global.Instance.ProjectIdfFile);

        // Opened again, as AbrirAsync does.
        Global.Instance.ProjectIdf = idf = new IdfReader(Global.Instance.ProjectIdfFile);
        (edificio, certificador, servicio) = Paginas();
        servicio.RellenarDatosEdificio();
        servicio.RellenarDatosCertificador(idf);

        Assert.Equal("Casa del Puerto", edificio.Nombre);
        Assert.Equal("Santa Cruz de Tenerife", edificio.Provincia.Nombre);
        // ZonaClimatica is not set anywhere in this test, so this checks a value the code derives
        // from the chosen location.
        Assert.Equal("α3", Global.Instance.ZonaClimatica);
        Assert.Equal("Bloque de viviendas completo", Global.Instance.TipoEdificio);
        // The page's text "Ampliación" is turned into the enum value Ampliacion.
        Assert.Equal(IdentificacionEdificio.TipoDeAplicacion.Ampliacion, Global.Instance.TipoDeAplicacion);
        Assert.Equal(1, edificio.PlantasBajoRasante);
        Assert.Equal("12345678Z", certificador.NIF);
        Assert.Equal(new DateTime(2024, 3, 5), certificador.Date);

        // A visit added after opening reaches the IDF as well.
        edificio.CurrentVisita.Datos = "Prueba de estanqueidad";
        edificio.AddVisitaCommand.Execute(null);
        servicio.CargarDatosalIdf();
        // This reads from idf, which is also Global.Instance.ProjectIdf, without saving again.
        var pruebas = new PruebasComprobacionesInspecciones().Deserialize(idf.ReadData("PruebasComprobacionesInspecciones"));
        // Both visits are expected in order: the one read back from the file, then the one added
        // after reopening.
        Assert.Equal(["Termografía", "Prueba de estanqueidad"], pruebas.Visitas.Select(v => v.Datos));
    }

    [Fact]
    public void ImportaElCertificadorDeOtroProyecto()
    {
        Proyectos.Abrir(Proyectos.Residencial);
        var otro = Path.Combine(Entorno.NuevaCarpeta(), "Otro.idf");
        var datos = new DatosDelCertificador
        {
            NombreYApellidos = "Ana Gil", NIF = "12345678Z", ComunidadAutonoma = "Madrid, Comunidad de",
            Provincia = "Madrid", Municipio = "Madrid", Fecha = "05/03/2024",
        };
        // The serialized certifier data goes on a leading "! DatosDelCertificador#" line, followed
        // by the text of a different project.
        File.WriteAllText(otro, "! DatosDelCertificador#" + datos.Serialize() + "\n" + Proyectos.Terciario);
        var (_, certificador, servicio) = Paginas();

        servicio.RellenarDatosCertificador(new IdfReader(otro));

        Assert.Equal("Ana Gil", certificador.NombreYApellidos);
        Assert.Equal("Madrid", certificador.Localidad.Nombre);
        Assert.Equal(new DateTime(2024, 3, 5), certificador.Date);
        // Importing fills the page but writes nothing into the open project's IDF.
        Assert.Equal("", Global.Instance.ProjectIdf.ReadData("DatosDelCertificador"));
    }
}
