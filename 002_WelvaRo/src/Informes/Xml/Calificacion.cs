/*
 * Holds a building's energy rating for three indicators: demand, non-renewable primary energy and
 * CO2 emissions. Each indicator stores numeric values beside an Escala of six thresholds.
 * Read-only properties turn each value into a letter A–G and a position by asking the matching
 * Escala, so the thresholds must be filled before letters or positions are read. On a freshly
 * built Calificacion every nested object and scale is a fresh instance, so the property chains can
 * be read without null checks until a caller replaces one.
 */
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class Calificacion
    {
        public DemandaBase Demanda { get; set; } = new DemandaBase();

        public EnergiaPrimariaNoRenovableBase EnergiaPrimariaNoRenovable { get; set; } = new EnergiaPrimariaNoRenovableBase();

        public EmisionesCO2Base EmisionesCO2 { get; set; } = new EmisionesCO2Base();

        /// <summary>
        /// The constructor assigns new instances again, so each property ends up holding the
        /// constructor's object rather than the one from its initializer.
        /// </summary>
        public Calificacion()
        {
            Demanda = new DemandaBase();
            EnergiaPrimariaNoRenovable = new EnergiaPrimariaNoRenovableBase();
            EmisionesCO2 = new EmisionesCO2Base();
        }

        /// <summary>
        /// Six thresholds A–F define seven bands. A value below A rates "A" and a value at or above
        /// F rates "G". The thresholds must be non-decreasing for the bands to be contiguous. All
        /// default to 0, so an unfilled scale rates every value of 0 or more as "G" and only
        /// negatives as "A".
        /// </summary>
        public class Escala
        {
            public double A { get; set; }
            public double B { get; set; }
            public double C { get; set; }
            public double D { get; set; }
            public double E { get; set; }
            public double F { get; set; }

            /// <summary>
            /// Checks run from F downward and the first threshold the value reaches wins, so a
            /// value equal to a threshold falls into the worse letter. With A=10, B=20 … F=60, a
            /// value of 25 fails F, E, D and C, reaches B and returns "C". A value of exactly 20
            /// also returns "C".
            /// </summary>
            public string Letra(double valor)
            {
                if (valor >= F)
                {
                    return "G";
                }
                else if (valor >= E)
                {
                    return "F";
                }
                else if (valor >= D)
                {
                    return "E";
                }
                else if (valor >= C)
                {
                    return "D";
                }
                else if (valor >= B)
                {
                    return "C";
                }
                else if (valor >= A)
                {
                    return "B";
                }

                return "A";
            }

            /// <summary>
            /// Uses the same bands as Letra but returns a fixed number per band, rising from 0 for
            /// "A" to 115.5 for "G". With the scale in Letra's example, 25 gives 39, which matches
            /// its letter "C". Any change to the band checks must be made here and in Letra alike.
            /// </summary>
            public double Posicion(double valor)
            {
                if (valor >= F)
                {
                    return 115.5;
                }
                else if (valor >= E)
                {
                    return 96.4;
                }
                else if (valor >= D)
                {
                    return 76.8;
                }
                else if (valor >= C)
                {
                    return 57.9;
                }
                else if (valor >= B)
                {
                    return 39;
                }
                else if (valor >= A)
                {
                    return 19.3;
                }

                return 0;
            }
        }

        /// <summary>
        /// Rates heating and cooling demand only, each against its own scale. There is no global
        /// demand letter. Letters and positions are recomputed on every read and are not stored.
        /// </summary>
        public class DemandaBase
        {
            public Escala EscalaCalefaccion { get; set; } = new Escala();

            public Escala EscalaRefrigeracion { get; set; } = new Escala();

            public double Calefaccion { get; set; }

            public double Refrigeracion { get; set; }

            public string LetraCalefaccion
            {
                get
                {
                    return EscalaCalefaccion.Letra(Calefaccion);
                }
            }

            public string LetraRefrigeracion
            {
                get
                {
                    return EscalaRefrigeracion.Letra(Refrigeracion);
                }
            }

            public double PosicionCalefaccion
            {
                get
                {
                    return EscalaCalefaccion.Posicion(Calefaccion);
                }
            }

            public double PosicionRefrigeracion
            {
                get
                {
                    return EscalaRefrigeracion.Posicion(Refrigeracion);
                }
            }
        }

        /// <summary>
        /// Pairs a global value and four services with five separate scales. Only the global value
        /// has a Posicion; the services expose letters alone.
        /// </summary>
        public class EnergiaPrimariaNoRenovableBase
        {
            public Escala EscalaGlobal { get; set; } = new Escala();

            public Escala EscalaCalefaccion { get; set; } = new Escala();

            public Escala EscalaRefrigeracion { get; set; } = new Escala();

            public Escala EscalaACS { get; set; } = new Escala();

            public Escala EscalaIluminacion { get; set; } = new Escala();

            public double Global { get; set; }

            public double Calefaccion { get; set; }

            public double Refrigeracion { get; set; }

            public double ACS { get; set; }

            public double Iluminacion { get; set; }

            public string Letra
            {
                get
                {
                    return EscalaGlobal.Letra(Global);
                }
            }

            public double Posicion
            {
                get
                {
                    return EscalaGlobal.Posicion(Global);
                }
            }

            public string LetraCalefaccion
            {
                get
                {
                    return EscalaCalefaccion.Letra(Calefaccion);
                }
            }

            public string LetraRefrigeracion
            {
                get
                {
                    return EscalaRefrigeracion.Letra(Refrigeracion);
                }
            }

            public string LetraIluminacion
            {
                get
                {
                    return EscalaIluminacion.Letra(Iluminacion);
                }
            }

            public string LetraACS
            {
                get
                {
                    return EscalaACS.Letra(ACS);
                }
            }
        }

        /// <summary>
        /// Mirrors EnergiaPrimariaNoRenovableBase field for field, so the global value is the only
        /// one with a position here too.
        /// </summary>
        public class EmisionesCO2Base
        {
            public Escala EscalaGlobal { get; set; } = new Escala();

            public Escala EscalaCalefaccion { get; set; } = new Escala();

            public Escala EscalaRefrigeracion { get; set; } = new Escala();

            public Escala EscalaACS { get; set; } = new Escala();

            public Escala EscalaIluminacion { get; set; } = new Escala();

            public double Global { get; set; }

            public double Calefaccion { get; set; }

            public double Refrigeracion { get; set; }

            public double ACS { get; set; }

            public double Iluminacion { get; set; }

            public string Letra
            {
                get
                {
                    return EscalaGlobal.Letra(Global);
                }
            }

            public double Posicion
            {
                get
                {
                    return EscalaGlobal.Posicion(Global);
                }
            }

            public string LetraCalefaccion
            {
                get
                {
                    return EscalaCalefaccion.Letra(Calefaccion);
                }
            }

            public string LetraRefrigeracion
            {
                get
                {
                    return EscalaRefrigeracion.Letra(Refrigeracion);
                }
            }

            public string LetraIluminacion
            {
                get
                {
                    return EscalaIluminacion.Letra(Iluminacion);
                }
            }

            public string LetraACS
            {
                get
                {
                    return EscalaACS.Letra(ACS);
                }
            }
        }
    }
}
