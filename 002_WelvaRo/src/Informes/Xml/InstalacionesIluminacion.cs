/*
 * Lighting installation: total installed power, plus per-space power, VEEI, mean illuminance and
 * how each value was obtained. The total is stored on its own rather than summed from the spaces.
 * The constructor creates the space list empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class InstalacionesIluminacion
    {
        public double PotenciaTotalInstalada { get; set; }

        public List<Espacio> Espacios { get; set; }

        public InstalacionesIluminacion()
        {
                Espacios = new List<Espacio>();
        }

        public class Espacio
        {
            public string Nombre { get; set; }

            public double PotenciaInstalada { get; set; }

            public double VEEI { get; set; }

            public double IluminanciaMedia { get; set; }

            public string ModoDeObtencion { get; set; }
        }
    }
}
