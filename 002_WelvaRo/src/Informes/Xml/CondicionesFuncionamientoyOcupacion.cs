/*
 * Lists the building's spaces with name, area, volume, conditioning level and use profile. The
 * constructor creates the list empty, so callers can add to it without creating it first.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class CondicionesFuncionamientoyOcupacion
    {
        public List<Espacio> Espacios { get; set; }

        public CondicionesFuncionamientoyOcupacion()
        {
            Espacios = new List<Espacio>();
        }

        public class Espacio
        {
            public string Nombre { get; set; }

            public double Superficie { get; set; }

            public double Volumen { get; set; }

            public double CFI { get; set; }

            public string NivelDeAcondicionamiento { get; set; }

            public string PerfilDeUso { get; set; }
        }
    }
}
