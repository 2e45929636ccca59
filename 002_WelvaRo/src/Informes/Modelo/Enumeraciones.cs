/*
 * Declares two enumerations for the report model: the kind of space a surface adjoins, and the
 * category of an enclosing element. Members take implicit values from zero.
 */
namespace Informes.Modelo
{
    public enum TipoAdyacencia
    {
        Exterior,
        Terreno,
        NoHabitable,
        Interior
    }

    public enum TipoCerramiento
    {
        Fachada,
        Cubierta,
        Suelo,
        SueloTerreno,
        ParticionInteriorVertical,
        ParticionInteriorHorizontal,
        Adiabatico,
        NoEnvolvente,
        MuroTerreno,
        CubiertaEnterrada,
        Medianeria
    }
}
