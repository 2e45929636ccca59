using System.Collections.Generic;
using OBRAVAN;
using OBRAVAN.Reporting.Resultados.XMLCollector;
using WelvaRo.Core.Reporting.CTE.Tablas;

namespace WelvaRo.Core.Reporting.CTE
{
    /// <summary>
    /// HE0 (primary energy against its limits), HE4 (renewable share of the hot water demand) and
    /// HE5 (electricity produced on site and used by the building) of the HE report.
    /// </summary>
    internal class HE0H4H5
    {
        public HE0H4H5(XMLCollector collector)
        {
            Cepnrenlim = TablasHE0.CalculaCeplim(collector.Modelo, true);
            Ceptotallim = TablasHE0.CalculaCeplim(collector.Modelo, false);
            PorcentajeRenovableACS = collector.PorcentajeRenovableACS;
            // HE4: 70 % of the demand, 60 % below 5000 litres a day.
            PorcentajeRenovableACSlim = Global.Instance.DemandaACSa60C_ldia < 5000 ? 60 : 70;
            ElectricidadAutoconsumida = collector.Autoconsumida;
        }

        public double Cepnren { get; set; }
        public double Ceptotal { get; set; }
        public double Cepnrenlim { get; }
        public double Ceptotallim { get; }
        public bool CumpleHE0 => Cepnren <= Cepnrenlim && Ceptotal <= Ceptotallim;

        public double PorcentajeRenovableACS { get; }
        public double PorcentajeRenovableACSlim { get; }
        public bool CumpleHE4 => PorcentajeRenovableACS >= PorcentajeRenovableACSlim;

        public double ElectricidadAutoconsumida { get; }

        /// <summary>
        /// Monthly final energy of each carrier.
        /// </summary>
        public Dictionary<string, List<double>> EnergiaFinalPorServicios { get; set; }
    }
}
