/*
 * Parses XML text into a cached list of autonomous communities, each with its provinces and their
 * localities carrying a climate zone and coordinates. Get parses only while the cache is null, so
 * the first argument wins and later ones are ignored. The argument is the XML content itself, read
 * through a StringReader, not a file path.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Informes.DataBase
{
    public class LocalidadesZonas
    {
        private List<ComunidadAutonoma> Comunidades { get; set; }


        private void Read(string file)
        {
            // The root attribute makes the serializer accept a <comunidades_autonomas> root whose
            // children are named by the XmlType of ComunidadAutonoma, so no wrapper class is
            // needed for the list.
            XmlSerializer serializer = new XmlSerializer(typeof(List<ComunidadAutonoma>), new XmlRootAttribute("comunidades_autonomas"));
            using (StringReader reader = new StringReader(file))
            {
                Comunidades = (List<ComunidadAutonoma>)serializer.Deserialize(reader);
            }
        }

        public List<ComunidadAutonoma> Get(string file)
        {
            // If Deserialize throws, the assignment in Read never happens and the cache stays
            // null, so the next call parses again.
            if (Comunidades == null)
            {
                Read(file);
            }

            return Comunidades;
        }
    }

    [XmlType("localidad")]
    public class Localidad
    {
        [XmlElement(ElementName = "nombre")]
        public string Nombre { get; set; }
        [XmlElement(ElementName = "zonaClimatica")]
        public string ZonaClimatica { get; set; }
        [XmlElement(ElementName = "latitud")]
        public double Latitud { get; set; }
        [XmlElement(ElementName = "longitud")]
        public double Longitud { get; set; }
        [XmlElement(ElementName = "altitud")]
        public double Altitud { get; set; }
    }

    [XmlType("provincia")]
    public class Provincia
    {
        [XmlElement("nombre")]
        public string Nombre { get; set; }

        [XmlArray("localidades")]
        [XmlArrayItem("localidad")]
        public List<Localidad> Localidades { get; set; }
    }

    [XmlType("comunidad_autonoma")]
    public class ComunidadAutonoma
    {
        [XmlElement(ElementName = "nombre")]
        public string Nombre { get; set; }

        [XmlArray("provincias")]
        [XmlArrayItem("provincia")]
        public List<Provincia> Provincias { get; set; }
    }

    [XmlRoot(ElementName = "comunidades_autonomas")]
    public class ComunidadesAutonomas
    {
        [XmlElement(ElementName = "comunidad_autonoma")]
        public List<ComunidadAutonoma> Comunidades { get; set; }
    }
}
