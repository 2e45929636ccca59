/*
 * Moves project data between the project IDF and two view models, one for the building and one for
 * the certifier. The Rellenar methods read XML sections from the IDF, deserialize them and copy
 * their fields into the view models, and most results are stored back in the shared Global
 * instance. CargarDatosalIdf works the other way: it copies the chosen image and plan into the
 * project's own files and writes four sections back. Global is the state all of these share, so
 * its project IDF must be set before RellenarDatosEdificio runs.
 */
using System.Collections.ObjectModel;
using System.IO;
using WelvaRo.ViewModels;
using EpNet;
using OBRAVAN;
using Informes;
using Informes.DataBase;
using Informes.Xml;

namespace WelvaRo.Services;

public class DatosProyectoFillService : IDatosProyectoFillService
{
    private DatosEdificioViewModel _datosEdificioViewModel;
    private DatosCertificadorViewModel _datosCertificadorViewModel;

    private Global _global;

    public DatosProyectoFillService(DatosEdificioViewModel datosEdificioViewModel,
        DatosCertificadorViewModel datosCertificadorViewModel)
    {
        _global = Global.Instance;

        _datosCertificadorViewModel = datosCertificadorViewModel;
        _datosEdificioViewModel = datosEdificioViewModel;
    }

    public void RellenarDatosEdificio()
    {
        // Global's current objects are used only to call Deserialize on; each section found in the
        // IDF replaces the object with the instance that call returns.
        IdfReader idf = _global.ProjectIdf;
        IdentificacionEdificio identificacion = _global.IdentificacionEdificio;
        DatosGeneralesyGeometria datosgenerales = _global.DatosGeneralesyGeometria;
        PruebasComprobacionesInspecciones pruebas = _global.PruebasComprobacionesInspecciones;

        string xml = idf.ReadData("IdentificacionEdificio");
        // Only an empty section is skipped, and the view model then keeps its current values for
        // that part.
        if (!string.Equals(xml, "", StringComparison.OrdinalIgnoreCase))
        {
            identificacion = identificacion.Deserialize(xml);
            _global.IdentificacionEdificio = identificacion;

            // Each stored name must match an entry in its list, ignoring case; First throws
            // InvalidOperationException when there is no match.
            _datosEdificioViewModel.Comunidad = _datosEdificioViewModel.Comunidades.First(c =>
                string.Equals(c.Nombre, identificacion.ComunidadAutonoma, StringComparison.OrdinalIgnoreCase));
            _datosEdificioViewModel.Provincia = _datosEdificioViewModel.Provincias.First(c =>
                string.Equals(c.Nombre, identificacion.Provincia, StringComparison.OrdinalIgnoreCase));
            _datosEdificioViewModel.Localidad = _datosEdificioViewModel.Localidades.First(c =>
                string.Equals(c.Nombre, identificacion.Municipio, StringComparison.OrdinalIgnoreCase));
            // The stored enum value is used as a list index, so the lists must follow the enum
            // order: a value of 2 selects the third entry.
            _datosEdificioViewModel.TipoEdificioElegido =
                _datosEdificioViewModel.TipoEdificioList[(int)identificacion.TipoDeEdificio];
            _datosEdificioViewModel.AlcanceElegido =
                _datosEdificioViewModel.TipoDeAplicacionList[(int)identificacion.TipoAplicacion];
            _datosEdificioViewModel.NormativaVigente = identificacion.NormativaVigente;
            _datosEdificioViewModel.CodigoPostal = identificacion.CodigoPostal;
            _datosEdificioViewModel.AnoConstruccion = identificacion.AnoConstruccion;
            _datosEdificioViewModel.ReferenciaCatastral = identificacion.ReferenciaCatastral;
            _datosEdificioViewModel.Nombre = identificacion.NombreDelEdificio;
            _datosEdificioViewModel.Direccion = identificacion.Direccion;

            _global.IdentificacionEdificio = identificacion;
        }

        xml = idf.ReadData("DatosGeneralesyGeometria");
        if (!string.Equals(xml, "", StringComparison.OrdinalIgnoreCase))
        {
            datosgenerales = datosgenerales.Deserialize(xml);
            _datosEdificioViewModel.PlantasBajoRasante = datosgenerales.NumeroDePlantasBajoRasante;
            _datosEdificioViewModel.PlantasSobreRasante = datosgenerales.NumeroDePlantasSobreRasante;
            _datosEdificioViewModel.Imagen = datosgenerales.ImagenPath;
            _datosEdificioViewModel.Plano = datosgenerales.PlanoPath;

            _global.DatosGeneralesyGeometria = datosgenerales;
        }

        xml = idf.ReadData("PruebasComprobacionesInspecciones");
        if (!string.Equals(xml, "", StringComparison.OrdinalIgnoreCase))
        {
            pruebas = pruebas.Deserialize(xml);
            // The collection is replaced rather than refilled, so bindings see a single new
            // instance. It is the one Global now holds, so visits added or removed on the page
            // reach Global and the IDF.
            _datosEdificioViewModel.Visitas = pruebas.Visitas;

            _global.PruebasComprobacionesInspecciones = pruebas;
        }
    }

    /// <summary>
    /// Unlike RellenarDatosEdificio, this reads from the IDF passed in. The deserialized certifier
    /// data fills only the view model, and Global's DatosDelCertificador is not replaced.
    /// </summary>
    public void RellenarDatosCertificador(IdfReader idf)
    {
        DatosDelCertificador datosDelCertificador = _global.DatosDelCertificador;

        string xml = idf.ReadData("DatosDelCertificador");
        if (string.Equals(xml, "", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        datosDelCertificador = datosDelCertificador.Deserialize(xml);

        _datosCertificadorViewModel.Comunidad = _datosCertificadorViewModel.Comunidades.First(c =>
            string.Equals(c.Nombre, datosDelCertificador.ComunidadAutonoma, StringComparison.OrdinalIgnoreCase));
        _datosCertificadorViewModel.Provincia = _datosCertificadorViewModel.Provincias.First(c =>
            string.Equals(c.Nombre, datosDelCertificador.Provincia, StringComparison.OrdinalIgnoreCase));
        _datosCertificadorViewModel.Localidad = _datosCertificadorViewModel.Localidades.First(c =>
            string.Equals(c.Nombre, datosDelCertificador.Municipio, StringComparison.OrdinalIgnoreCase));
        _datosCertificadorViewModel.NombreYApellidos = datosDelCertificador.NombreYApellidos;
        _datosCertificadorViewModel.NIFEntidad = datosDelCertificador.NIFEntidad;
        _datosCertificadorViewModel.NIF = datosDelCertificador.NIF;
        _datosCertificadorViewModel.RazonSocial = datosDelCertificador.RazonSocial;
        _datosCertificadorViewModel.Domicilio = datosDelCertificador.Domicilio;
        _datosCertificadorViewModel.CodigoPostal = datosDelCertificador.CodigoPostal;
        _datosCertificadorViewModel.Email = datosDelCertificador.Email;
        _datosCertificadorViewModel.Telefono = datosDelCertificador.Telefono;
        _datosCertificadorViewModel.Titulacion = datosDelCertificador.Titulacion;
        // The date must be stored as a two-digit day, a two-digit month and a four-digit year, day
        // first and separated by slashes; any other layout throws FormatException.
        _datosCertificadorViewModel.Date = DateTime.ParseExact(datosDelCertificador.Fecha, "dd/MM/yyyy", null);
    }

    public void CargarDatosalIdf()
    {
        IdfReader idf = _global.ProjectIdf;

        // Without an open project, nothing is generated or written.
        if (idf is null) return;

        // The view models' Generar methods run before the sections below are serialized from
        // Global.
        _datosEdificioViewModel.GenerarIdentificacionEdificio();
        _datosCertificadorViewModel.GenerarDatosDelCertificador();

        // Actualización imagen
        if (!string.Equals(_datosEdificioViewModel.Imagen, "", StringComparison.OrdinalIgnoreCase) &&
            File.Exists(_datosEdificioViewModel.Imagen))
        {
            // ActualizarImagen may switch the view model to the project copy, so Global reads the
            // path only after that call.
            ActualizarImagen();
            _global.DatosGeneralesyGeometria.ImagenPath = _datosEdificioViewModel.Imagen;
        }
        else
        {
            // An empty path, or one that names a missing file, is cleared in both places, so no
            // path to a missing file is written.
            _global.DatosGeneralesyGeometria.ImagenPath = "";
            _datosEdificioViewModel.Imagen = "";
        }

        // Actualización plano
        if (!string.Equals(_datosEdificioViewModel.Plano, "", StringComparison.OrdinalIgnoreCase) &&
            File.Exists(_datosEdificioViewModel.Plano))
        {
            // Follows the same pattern as the image: copy first, then record the resulting path.
            ActualizarPlano();
            _global.DatosGeneralesyGeometria.PlanoPath = _datosEdificioViewModel.Plano;
        }
        else
        {
            _global.DatosGeneralesyGeometria.PlanoPath = "";
            _datosEdificioViewModel.Plano = "";
        }

        // All four sections are rewritten on every call, even those whose data did not change.
        idf.WriteData("IdentificacionEdificio", _global.IdentificacionEdificio.Serialize());
        idf.WriteData("DatosDelCertificador", _global.DatosDelCertificador.Serialize());
        idf.WriteData("DatosGeneralesyGeometria", _global.DatosGeneralesyGeometria.Serialize());
        idf.WriteData("PruebasComprobacionesInspecciones", _global.PruebasComprobacionesInspecciones.Serialize());
    }

    private void ActualizarImagen()
    {
        try
        {
            //Se redimensionará la imagen y se creará 
            var newpath = _datosEdificioViewModel.Imagen;
            var ext = Path.GetExtension(newpath);

            // The target keeps the source extension: a source "casa.PNG" becomes the project image
            // base path plus ".PNG".
            var path = _global.ImagenFileWithoutExt + ext;
            // Si el path ha cambiado
            if (!string.Equals(path, newpath, StringComparison.OrdinalIgnoreCase))
            {
                //... Copy files
                ImageProcessor.ImageResize(newpath, path);

                // From here on, the view model points at the project copy and not at the file the
                // user picked.
                _datosEdificioViewModel.Imagen = path;
            }
        }
        catch (Exception)
        {
            // Exceptions reach the caller unchanged, so a failed resize stops CargarDatosalIdf
            // before any section is written.
            throw;
        }
    }

    private void ActualizarPlano()
    {
        try
        {
            var newpath = _datosEdificioViewModel.Plano;
            var ext = Path.GetExtension(newpath);

            // Works like ActualizarImagen but with the plan's base path: "plano.jpg" maps to that
            // base plus ".jpg", and a path that already matches is left alone.
            var path = _global.PlanoFileWithoutExt + ext;

            // Si el path ha cambiado
            if (!string.Equals(path, newpath, StringComparison.OrdinalIgnoreCase))
            {
                //... Copy files
                ImageProcessor.ImageResize(newpath, path);
                _datosEdificioViewModel.Plano = path;
            }
        }
        catch (Exception)
        {
            throw;
        }
    }
}
