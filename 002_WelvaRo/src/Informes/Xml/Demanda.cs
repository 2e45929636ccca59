/*
 * Holds global, heating, cooling and hot-water demand for both the building under study and the
 * reference building. The constructor creates both, so neither starts null.
 */
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class Demanda
    {
        public Demandas EdificioObjeto { get; set; }

        public Demandas EdificioDeReferencia { get; set; } 

        public Demanda()
        {
            EdificioDeReferencia = new Demandas();
            EdificioObjeto = new Demandas();
        }

        public class Demandas
        {
            public double Global { get; set; }

            public double Calefaccion { get; set; }

            public double Refrigeracion { get; set; }

            public double ACS { get; set; }
        }
    }
}
