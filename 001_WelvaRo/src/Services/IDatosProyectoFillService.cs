using EpNet;

namespace WelvaRo.Services;

/// <summary>
/// Moves the building and certifier data between the project IDF, Global and the two data pages.
/// </summary>
public interface IDatosProyectoFillService
{
    void RellenarDatosEdificio();

    void RellenarDatosCertificador(IdfReader idf);

    void CargarDatosalIdf();
}
