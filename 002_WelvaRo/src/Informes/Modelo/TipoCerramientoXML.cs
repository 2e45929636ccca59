/*
 * Maps a TipoCerramiento to the name used in XML: MuroTerreno becomes Fachada, CubiertaEnterrada
 * becomes Cubierta, and every other value keeps its enum member name.
 */
namespace Informes.Modelo
{
    public static class TipoCerramientoXML
    {
        public static string Get(TipoCerramiento tipo)
        {
            return tipo switch
            {
                TipoCerramiento.MuroTerreno => "Fachada",
                TipoCerramiento.CubiertaEnterrada => "Cubierta",
                _ => tipo.ToString()
            };
        }
    }
}
