/*
 * Root of the report data, with one property per section from building identification to measures
 * and inspections. None of the sections is created here, so each must be assigned before the
 * computed totals are read. The totals add final energy across the carrier entries in
 * Consumo.Vectores. The static ToVector maps a Calrovia.Vector to the carrier name used by the
 * conversion factors and the vector entries, reading the region flags and area from
 * Global.Instance.
 */
using Calrovia;
using OBRAVAN;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class DocumentoXML
    {
        public bool Reconocido { get; set; }

        public IdentificacionEdificio IdentificacionEdificio { get; set; }

        public DatosDelCertificador DatosDelCertificador { get; set; }

        public DatosGeneralesyGeometria DatosGeneralesyGeometria { get; set; }

        public DatosEnvolventeTermica DatosEnvolventeTermica { get; set; }

        public InstalacionesTermicas InstalacionesTermicas { get; set; }

        public InstalacionesIluminacion InstalacionesIluminacion { get; set; }

        public CondicionesFuncionamientoyOcupacion CondicionesFuncionamientoyOcupacion { get; set; }

        public EnergiasRenovables EnergiasRenovables { get; set; }

        public Demanda Demanda { get; set; }

        public Consumo Consumo { get; set; }

        public EmisionesCO2 EmisionesCO2 { get; set; }

        public Calificacion Calificacion { get; set; }

        public Medidas Medidas { get; set; }

        public PruebasComprobacionesInspecciones PruebasComprobacionesInspecciones { get; set; }

        /// <summary>
        /// Carrier totals minus self-consumed renewable electricity and renewable thermal
        /// production, both in kWh over the building area as the carriers are per m2. For example,
        /// 100 − (600 + 600) / 60 = 80. The partial totals below subtract nothing. Consumo and
        /// EnergiasRenovables must be set.
        /// </summary>
        public double EnergiaFinalGlobal
        {
            get
            {
                // Division binds tighter than subtraction, so only the renewable sum is divided by
                // the area. If Global.Instance.Area is zero, the double division gives infinity,
                // or NaN when the renewable sum is also zero, and that flows into the result.
                return Consumo.Vectores.Sum(c => c.Global) - (EnergiasRenovables.Electrica.Sum(e => e.EnergiaGeneradaAutoconsumida) + EnergiasRenovables.Termica.Sum(t => t.Produccion)) / Global.Instance.Area;
            }
        }

        /// <summary>
        /// Each partial total sums one service column over all carriers. An empty carrier list
        /// gives 0.
        /// </summary>
        public double EnergiaFinalCalefaccion
        {
            get
            {
                return Consumo.Vectores.Sum(c => c.Calefaccion);
            }
        }

        public double EnergiaFinalRefrigeracion
        {
            get
            {
                return Consumo.Vectores.Sum(c => c.Refrigeracion);
            }
        }

        public double EnergiaFinalACS
        {
            get
            {
                return Consumo.Vectores.Sum(c => c.ACS);
            }
        }

        public double EnergiaFinalIluminacion
        {
            get
            {
                return Consumo.Vectores.Sum(c => c.Iluminacion);
            }
        }

        /// <summary>
        /// Electricity is resolved through the region flags, checked in the order Baleares,
        /// Canarias, Ceuta y Melilla, and the first true flag wins. Any other carrier is matched by
        /// its enum name against Vectores, ignoring case, and gets the name at the same index in
        /// VectoresXML21. For example, BIOMASADENSIFICADA gives "BiomasaPellet". Electricity with
        /// no region flag, and any carrier missing from the list, both fall through to
        /// "ElectricidadPeninsular".
        /// </summary>
        public static string ToVector(Vector vector)
        {
            // The two arrays are paired by index, so they must keep the same length and order.
            string[] Vectores = ["GASNATURAL", "GASOLEO", "GLP", "CARBON", "BIOMASADENSIFICADA", "BIOMASA", "BIOCARBURANTE"];
            string[] VectoresXML21 = ["GasNatural", "GasoleoC", "GLP", "Carbon", "BiomasaPellet", "BiomasaOtros", "Biocarburante"];

            if (vector == Vector.ELECTRICIDAD)
            {
                if (Global.Instance.EsBaleares)
                {
                    return "ElectricidadBaleares";
                }
                else if (Global.Instance.EsCanarias)
                {
                    return "ElectricidadCanarias";
                }
                else if (Global.Instance.EsCeutayMelilla)
                {
                    return "ElectricidadCeutayMelilla";
                }
            }
            else
            {
                for (int i = 0; i < Vectores.Length; i++)
                {
                    if (string.Equals(Vectores[i], vector.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return VectoresXML21[i];
                    }
                }
            }
            
            return "ElectricidadPeninsular";
        }
    }
}
