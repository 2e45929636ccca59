/*
 * Picks envelope limits by the winter climate zone, read from the global singleton on every call,
 * and by the compacity given at construction. Element and opening limits come straight from
 * per-zone arrays. The global K limit interpolates between the compacity-1 and compacity-4 values
 * of a row pair chosen by use and application type.
 */
using System;
using OBRAVAN;
using Informes;
using Informes.Modelo;
using TipoDeAplicacion = Informes.IdentificacionEdificio.TipoDeAplicacion;

namespace WelvaRo.Core.Reporting.CTE.Tablas
{

    internal class Tabla311
    {
        private double compacidad;

        public Tabla311(double compacidad)
        {
            this.compacidad = compacidad;
        }

        /// <summary>
        /// Maps the winter zone to column 0–5 in the order α, A, B, C, D, E, ignoring case, and
        /// every array below uses this order; zone D gives 4, and no match returns -1.
        /// </summary>
        internal static int IndiceZona()
        {
            string zonaClimatica = Global.Instance.ZonaClimaticaInvierno;
            string[] zonas = { "α", "A", "B", "C", "D", "E" };

            for (int i = 0; i < zonas.Length; i++)
            {
                if (string.Equals(zonaClimatica, zonas[i], StringComparison.OrdinalIgnoreCase))
                    return i; // índice de la zona en la fila
            }

            return -1; // por si acaso no se encuentra la zona
        }
        /// <summary>
        /// Facades and floors share one row and roofs have their own. Any other type except
        /// adiabatic and non-envelope uses the third row, and those two get 0; a facade in zone D
        /// gets 0.41.
        /// </summary>
        public double Limite(HE1.CerramientoHE1 cerramiento)
        {
            double[] fachadaLimite = { 0.8, 0.7, 0.56, 0.49, 0.41, 0.37 };
            double[] cubiertaLimite = { 0.55, 0.5, 0.44, 0.40, 0.35, 0.33 };
            double[] muroLimite = { 0.9, 0.8, 0.75, 0.70, 0.65, 0.59 };
            int indiceZona = IndiceZona();
            if(cerramiento.Tipo == TipoCerramiento.Fachada || cerramiento.Tipo == TipoCerramiento.Suelo)
            {
                return fachadaLimite[indiceZona];
            }
            if(cerramiento.Tipo == TipoCerramiento.Cubierta)
            {
                return cubiertaLimite[indiceZona];
            }
            if (cerramiento.Tipo != TipoCerramiento.Adiabatico && cerramiento.Tipo != TipoCerramiento.NoEnvolvente)
            {
                return muroLimite[indiceZona];
            }
            return 0;




        }


        /// <summary>
        /// Doors get 5.7 in every zone; windows take the zone's value, for example 1.8 in zone D.
        /// </summary>
        public double Limite(HE1.HuecoHE1 hueco) 
        {
            double[] ventanaLimite = { 3.2, 2.7, 2.3, 2.1, 1.8, 1.8 }; 
            int indiceZona = IndiceZona();

            if(hueco.EsPuerta)
            {
                return 5.7;
            }
            return ventanaLimite[indiceZona];


        }

    
        /// <summary>
        /// Non-residential buildings use one pair of rows; residential buildings pick the
        /// new-or-extension rows or the renovation rows.
        /// </summary>
        public double Klim()
        {
            bool esResidencial = Global.Instance.EsResidencial;
            if (!esResidencial)
            {
                return this.klimNoResidencial();
            }
            return this.klimResidencial();
        }

        private double klimResidencial()
        {
            double[] nuevosCompacidad1 = { 0.67, 0.60, 0.58, 0.53, 0.48, 0.43 };
            double[] nuevosCompacidad4 = { 0.86, 0.80, 0.77, 0.72, 0.67, 0.62 };
            double[] reformaCompacidad1 = { 1.00, 0.87, 0.83, 0.73, 0.63, 0.54 };
            double[] reformaCompacidad4 = { 1.07, 0.94, 0.90, 0.81, 0.70, 0.62 };


            TipoDeAplicacion tipoDeObra = Global.Instance.TipoDeAplicacion;
            int idx = IndiceZona();

            if (tipoDeObra == TipoDeAplicacion.Nuevo || tipoDeObra == TipoDeAplicacion.Ampliacion)
            {
                return CalcularKlim(this.compacidad, nuevosCompacidad1[idx], nuevosCompacidad4[idx]);
            }
            return  CalcularKlim(this.compacidad, reformaCompacidad1[idx], reformaCompacidad4[idx]);
        }

        private double klimNoResidencial()
        {
            double[] compacidad1 = { 0.96, 0.81, 0.76, 0.65, 0.54, 0.43 };
            double[] compacidad4 = { 1.12, 0.98, 0.92, 0.82, 0.70, 0.59 };

            int idx = IndiceZona();
            return CalcularKlim(this.compacidad, compacidad1[idx], compacidad4[idx]);
        }


        /// <summary>
        /// Linear between compacity 1 and 4 and clamped outside that range: V 2.5 with 0.58 and
        /// 0.77 gives 0.58 + 1.5 × 0.19 / 3 = 0.675.
        /// </summary>
        private static double CalcularKlim(double V, double Vmin, double Vmax)
        {
            if (V <= 1) return Vmin;
            if (V >= 4) return Vmax;
            return Vmin + (V - 1) * (Vmax - Vmin) / 3;

        }
    }
}
