/*
 * Lists renewable systems: thermal ones tied to a generator, electric ones by name. It also stores
 * the global reductions in non-renewable primary energy and in emissions. The counts and sums are
 * XmlIgnore and are recomputed from the lists on every read, while the lists and the reductions
 * are serialized. The constructor creates both lists empty. DocumentoXML.EnergiaFinalGlobal reads
 * the self-consumed electricity and the thermal Produccion from here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class EnergiasRenovables
    {
        public EnergiasRenovables()
        {
            Termica = [];
            Electrica = [];
        }

        [XmlIgnore]
        public int ElectricaCount
        {
            get
            {
                return Electrica.Count;
            }
        }

        [XmlIgnore]
        public int TermicaCount
        {
            get
            {
                return Termica.Count;
            }
        }

        /// <summary>
        /// Heating and hot-water sums use the KWh fields, while the cooling sum uses
        /// ConsumoFinalRefrigeracion, which has no KWh counterpart. For example, two systems with
        /// 300 and 200 KWh of heating give 500. Empty lists give 0.
        /// </summary>
        [XmlIgnore]
        public double ConsumoFinalCalefaccionSum
        {
            get
            {
                return Termica.Sum(x => x.ConsumoFinalCalefaccionKWh);
            }
        }

        [XmlIgnore]
        public double ConsumoFinalRefrigeracionSum
        {
            get
            {
                return Termica.Sum(x => x.ConsumoFinalRefrigeracion);
            }
        }

        [XmlIgnore]
        public double ConsumoFinalACSSum
        {
            get
            {
                return Termica.Sum(x => x.ConsumoFinalACSKWh);
            }
        }

        [XmlIgnore]
        public double DemandaACSSum
        {
            get
            {
                return Termica.Sum(x => x.DemandaACSKWh);
            }
        }

        [XmlIgnore]
        public double EnergiaGeneradaAutoconsumidaSum
        {
            get
            {
                return Electrica.Sum(x => x.EnergiaGeneradaAutoconsumida);
            }
        }

        public List<SistemaTermica> Termica { get; set; }

        public List<SistemaElectrica> Electrica { get; set; }

        public double ReduccionGlobalEnergiaPrimariaNoRenovable { get; set; }

        public double ReduccionGlobalEmisionesCO2 { get; set; }

        public class SistemaTermica
        {
            /// <summary>
            /// Nombre, Vector and VectorXML21 all read through Generador, so each throws a
            /// NullReferenceException while it is unset.
            /// </summary>
            public InstalacionesTermicas.Generador Generador { get; set; }

            public string Nombre
            {
                get
                { 
                    return Generador.Nombre; 
                }
            }

            /// <summary>
            /// The KWh fields and their unsuffixed counterparts are stored separately, and nothing
            /// here converts one into the other, so callers must fill both.
            /// </summary>
            public double ConsumoFinalCalefaccionKWh { get; set; }

            public double ConsumoFinalCalefaccion { get; set; }

            public double ConsumoFinalRefrigeracion { get; set; }

            public double ConsumoFinalACSKWh { get; set; }

            public double ConsumoFinalACS { get; set; }

            public double DemandaACSKWh { get; set; }

            public double DemandaACS { get; set; }

            public Calrovia.Vector Vector
            { 
                get 
                { 
                    return Generador.VectorEnergetico; 
                } 
            }

            public string VectorXML21
            {
                get
                {
                    return DocumentoXML.ToVector(Vector);
                }
            }

            /// <summary>
            /// Not serialized, but DocumentoXML.EnergiaFinalGlobal subtracts its sum from the final
            /// energy total.
            /// </summary>
            [XmlIgnore]
            public double Produccion { get; set; }
        }

        public class SistemaElectrica
        {
            public string Nombre { get; set; }

            public double EnergiaGeneradaAutoconsumida { get; set; }

            [XmlIgnore]
            public double Produccion { get; set; }

            /// <summary>
            /// Always electricity. Being XmlIgnore, it is not written, unlike the thermal systems'
            /// VectorXML21.
            /// </summary>
            [XmlIgnore]
            public Calrovia.Vector Vector
            {
                get
                {
                    return Calrovia.Vector.ELECTRICIDAD;
                }
            }
        }
    }
}
