/*
 * Holds the thermal installations reported for a building. Heating, cooling and ACS generators,
 * secondary heating/cooling systems, cooling towers and ventilation/pumping systems each go in
 * their own list. Powers are stored as set and divided by 1000 when read, except when they equal
 * the ValorNoAplicable marker, which passes through unchanged so the summing properties can filter
 * it out. The constructor creates every list empty, so the Count, Sum and Hay properties work on a
 * fresh instance.
 */
using System.Collections.Generic;
using System.Linq;

namespace Informes.Xml
{
    public class InstalacionesTermicas
    {
        /// <summary>
        /// Marks a value that does not apply. Getters and sums compare against it with exact
        /// equality, so only this exact value counts as not applicable.
        /// </summary>
        public static double ValorNoAplicable = 9.999999999e+07;
        public class Generador
        {
            #region "Campos Out" 
            public string Nombre { get; set; }
            public string Tipo { get; set; }
            private double potenciaNominal;
            /// <summary>
            /// Returns the stored value divided by 1000, so 25000 reads as 25. The marker comes
            /// back unchanged, so callers can still recognise it.
            /// </summary>
            public double PotenciaNominal { get { if (potenciaNominal != ValorNoAplicable) return potenciaNominal / 1000;
                                                else return potenciaNominal; } set => potenciaNominal = value; }
            public double RendimientoNominal { get; set; }
            public double RendimientoEstacional { get; set; }
            public Calrovia.Vector VectorEnergetico { get; set; }
            /// <summary>
            /// The energy vector as XML text, converted through DocumentoXML.ToVector.
            /// </summary>
            public string VectorEnergeticoXML21
            {
                get { return DocumentoXML.ToVector(VectorEnergetico); }
            }
            public string ModoDeObtencion { get; set; }
            #endregion
            /// <summary>
            /// Both totals call Total() on the monthly result sets, so ConsumoMensual and
            /// DemandaMensual must be assigned before these are read.
            /// </summary>
            public double ConsumoTotal { get { return ConsumoMensual.Total(); } }
            public double DemandaTotal { get { return DemandaMensual.Total(); } }

            #region "Campos in" 
            public EpNet.Results.ResultSet ConsumoMensual { get;set; }
            public EpNet.Results.ResultSet DemandaMensual { get; set; }
            #endregion
        }
        public class SistemaSecundario
        {
            #region "Bloque de campos"
            public string Nombre { get; set; }
            public string Tipo { get; set; }
            public string ZonaAsociada { get; set; }
            private double potenciaCalor;
            /// <summary>
            /// Follows the PotenciaNominal rule: heating and cooling powers are divided by 1000
            /// unless they hold the marker.
            /// </summary>
            public double PotenciaCalor { get { if (potenciaCalor != ValorNoAplicable) return potenciaCalor / 1000;
                                                else return potenciaCalor; } set => potenciaCalor = value; }
            private double potenciaFrio;
            public double PotenciaFrio { get { if (potenciaFrio != ValorNoAplicable) return potenciaFrio / 1000;
                                                else return potenciaFrio; } set => potenciaFrio = value; }

            public double RendimientoCalor { get; set; }
            public double RendimientoFrio { get; set; }
            public double RendimientoEstacionalCalor { get; set; }
            public double RendimientoEstacionalFrio { get; set; }
            public string EnfriamientoGratuito { get; set; }
            public string EnfriamientoEvaporativo { get; set; }
            public string RecuperacionEnergia { get; set; }
            public string TipoControl { get; set; }
            #endregion
            /// <summary>
            /// Builds a one-line summary with numbers formatted as "#0.##", which gives at most two
            /// decimals and no trailing zeros: 3.14159 prints "3.14" and 2.5 prints "2.5". A power
            /// holding the marker prints "99999999.99".
            /// </summary>
            public override string ToString()
            {
                return $"{Nombre}, de tipo {Tipo}, " +
                    $"Pc={PotenciaCalor.ToString("#0.##")}, Pf={PotenciaFrio.ToString("#0.##")}, Rtoc = {RendimientoCalor.ToString("#0.##")}, Rtof = {RendimientoFrio.ToString("#0.##")}, " +
                    $"Rtoestc = {RendimientoEstacionalCalor.ToString("#0.##")}, Rtoestf = {RendimientoEstacionalFrio.ToString("#0.##")}, " +
                    $"Recuperación: {RecuperacionEnergia}, Free-cooling: {EnfriamientoGratuito}," +
                    $"Enf.Evap: {EnfriamientoEvaporativo} y control: {TipoControl}";
                     
            }
        }
        public class Sistema
        {
            #region "Campos Out" 
            public string Nombre { get; set; }
            public string Tipo { get; set; }
            public string ServicioAsociado { get; set; }
            public double ConsumoDeEnergia { get; set; }
            #endregion
        }



        public List<Generador> GeneradoresDeCalefaccion { get; set; }
        public double GeneradoresDeCalefaccionSum
        {
            // Skips generators whose power is the marker and adds the rest in their divided form:
            // powers of 25000 and 10000 plus one marker give 25 + 10 = 35.
            get { return GeneradoresDeCalefaccion.Where(x=> x.PotenciaNominal != ValorNoAplicable).Sum( x=>x.PotenciaNominal); }
        }

        public bool HayTorres
        {
            // True when TorresyRefrigeracion has at least one entry.
            get { return TorresyRefrigeracion.Count > 0 ; }
        }
        public List<Generador> GeneradoresDeRefrigeracion { get; set; }
        public double GeneradoresDeRefrigeracionSum
        {
            // Follows the same marker filtering and divided values as the heating sum.
            get { return GeneradoresDeRefrigeracion.Where(x => x.PotenciaNominal != ValorNoAplicable).Sum( x => x.PotenciaNominal); }
        }


        public List<Generador> InstalacionesACS { get; set; }

        public double InstalacionesACSSum
        {
            get { return InstalacionesACS.Where(x => x.PotenciaNominal != ValorNoAplicable).Sum(x => x.PotenciaNominal); }
        }
        /// <summary>
        /// Returns the list count as a double.
        /// </summary>
        public double InstalacionesACSCount
        {
            get { return InstalacionesACS.Count; }
        }


        public List<SistemaSecundario> SistemasSecundariosCalefaccionRefrigeracion { get; set; }
        public bool HaySistemasSecundarios
        {
            get { return SistemasSecundariosCalefaccionRefrigeracion.Count > 0; }
   
        }


        public List<Sistema> TorresyRefrigeracion { get; set; }

        public double TorresyRefrigeracionSum
        {
            // Adds ConsumoDeEnergia as stored, with no division and no marker filtering, unlike
            // the generator sums.
            get { return TorresyRefrigeracion.Sum(x => x.ConsumoDeEnergia); }
        }

        public double TorresyRefrigeracionCount
        {
            get { return TorresyRefrigeracion.Count; }
        }

        public List<Sistema> VentilacionyBombeo { get; set; }

        public double VentilacionyBombeoSum
        {
            get { return VentilacionyBombeo.Sum(x => x.ConsumoDeEnergia); }
        }
        public double VentilacionyBombeoCount
        {
            get { return VentilacionyBombeo.Count; }
        }

        /// <summary>
        /// Every list starts empty here. Assigning null to one afterwards makes its Count and Sum
        /// properties throw.
        /// </summary>
        public InstalacionesTermicas()
        {
            GeneradoresDeCalefaccion = new List<Generador>();
            GeneradoresDeRefrigeracion = new List<Generador>();
            InstalacionesACS = new List<Generador>();
            SistemasSecundariosCalefaccionRefrigeracion = new List<SistemaSecundario>();
            TorresyRefrigeracion = new List<Sistema>();
            VentilacionyBombeo = new List<Sistema>();
        }


    }
}
