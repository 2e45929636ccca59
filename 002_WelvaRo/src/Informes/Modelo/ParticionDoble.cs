namespace Informes.Modelo
{
    /// <summary>
    /// An interior surface with its zone and the zone on the other side.
    /// </summary>
    public class ParticionDoble
    {
        public Cerramiento Cerramiento { get; set; }
        public Zona Zona { get; set; }
        public Zona ZonaAnexa { get; set; }
        public bool EsHabitable { get; set; }
        public bool EsAnexaHabitable { get; set; }
        public string ParticionAnexa { get; set; }
    }
}
