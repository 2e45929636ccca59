using EpNet.Results;

namespace WelvaRo.Core.Reporting.Resultados.Helpers
{
    /// <summary>
    /// A hot water or heating tank (or the heat pump that serves it): what it serves, its fuel and
    /// its monthly consumption and demand.
    /// </summary>
    public class TipoTanque
    {
        public string Nombre { get; set; }
        public string NombreTanque { get; set; }
        public string Fuel { get; set; }
        public string IdfClass { get; set; }
        public IEnumerable<string> Connections { get; set; } = new List<string>();
        public bool DaACS { get; set; }
        public bool DaCalefaccion { get; set; }
        public bool EsSolar { get; set; }
        public bool EsBombaCalor { get; set; }
        public ResultSet ConsumoMensual { get; set; }
        public ResultSet DemandaMensual { get; set; }
    }
}
