/*
 * Describes the thermal envelope as three lists: opaque elements with their layers, openings, and
 * thermal bridges. None of the lists is created here, so each stays null until assigned. Opaque
 * element and opening names are stored as given but read back through AjustarCadena, which wraps
 * long names onto two lines. Thermal bridge names are returned unchanged.
 */
using System;
using System.Collections.Generic;
using Calrovia;
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class DatosEnvolventeTermica
    {
        public List<Elemento> CerramientosOpacos { get; set; }

        public List<Hueco> HuecosyLucernarios { get; set; }

        public List<Puente> PuentesTermicos { get; set; }

        /// <summary>
        /// Names of up to 33 characters come back unchanged. Otherwise the method finds the last
        /// '_' at or before index 33 and replaces it with a line break. Without an underscore it
        /// cuts hard at 33. For a 40-character name with '_' at index 20, the result is characters
        /// 0–19, "\n", then characters 21 onward, with the underscore dropped. An underscore
        /// exactly at index 33 is kept at the start of the second line. Only one break is inserted,
        /// so the second line may still be longer than 33. A null name throws here.
        /// </summary>
        private static string AjustarCadena(string cadena)
        {
            if (cadena.Length <= 33)
            {
                return cadena;
            }

            int p = cadena.LastIndexOf('_', 33);

            if (p == -1)
            {
                p = 33;
            }

            return cadena.Substring(0, p) + "\n" +  cadena.Substring(p == 33 ? p : p + 1);
        }

        public class Elemento
        {
            /// <summary>
            /// Raw name as set. XmlSerializer reads the public Nombre, so the wrapped form is what
            /// gets written.
            /// </summary>
            private string nombre;

            public string Nombre
            {
                get
                {
                    return AjustarCadena(nombre);
                }
                    
                set
                {
                    nombre = value;
                }
            }

            public string Tipo { get; set; }

            public double Superficie { get; set; }

            public double Transmitancia { get; set; }

            public string ModoDeObtencion { get; set; }

            public List<Capa> Capas { get; set; }

            public class Capa
            {
                public string Material { get; set; }

                public double Espesor { get; set; }

                public double ConductividadTermica { get; set; }

                public double Densidad { get; set; }

                public double FactorResistenciaVapor { get; set; }

                public double CalorEspecifico { get; set; }
            }
        }

        public class Hueco
        {
            private string nombre;

            public string Nombre
            {
                get
                {
                    return AjustarCadena(nombre);
                }

                set
                {
                    nombre = value;
                }
            }

            public string Tipo { get; set; }

            public double Superficie { get; set; }

            public double Transmitancia { get; set; }

            public double FactorSolar { get; set; }

            public string ModoDeObtencionTransmitancia { get; set; }

            public string ModoDeObtencionFactorSolar { get; set; }
        }

        public class Puente
        {
            public string Nombre { get; set; }

            public string Tipo { get; set; }

            public double Longitud { get; set; }

            public double Transmitancia { get; set; }

            public string ModoDeObtencion { get; set; }
        }
    }
}
