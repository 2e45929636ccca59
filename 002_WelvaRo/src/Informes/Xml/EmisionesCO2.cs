/*
 * CO2 emissions of the building, global and by service, plus figures split between electric and
 * other consumption with their totals. The values are stored as set, with no derivation or checks.
 */
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class EmisionesCO2
    {
        public double Global { get; set; }

        public double Calefaccion { get; set; }

        public double Refrigeracion { get; set; }

        public double ACS { get; set; }

        public double Iluminacion { get; set; }

        public double ConsumoElectrico { get; set; }

        public double ConsumoOtros { get; set; }

        public double TotalConsumoElectrico { get; set; }

        public double TotalConsumoOtros { get; set; }
    }
}
