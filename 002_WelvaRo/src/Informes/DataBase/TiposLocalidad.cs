/*
 * Parses XML text rooted at <Base_Datos> into a cached list of locality types. Each type carries
 * site data, climate codes and a list of named Tipo entries that hold reference values and class
 * limits. Get follows the same lazy pattern as the communities list: it parses on its first call
 * only, and later calls return the cached list whatever text they pass. The remaining classes only
 * describe the XML shape for XmlSerializer.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Informes.DataBase
{
    public class TiposLocalidad
    {
        /// <summary>
        /// Null until the first successful Get; after that it is never replaced.
        /// </summary>
        List<TipoLocalidad> _lista { get; set; }

        public TiposLocalidad()
        {
        }

        private void Read(string file)
        {
            // Each child of the root is read as a <TipoLocalidad> element, the XmlType name below;
            // XmlSerializer skips elements with other names by default.
            XmlSerializer serializer = new XmlSerializer(typeof(List<TipoLocalidad>), new XmlRootAttribute("Base_Datos"));
            using (StringReader reader = new StringReader(file))
            {
                _lista = (List<TipoLocalidad>)serializer.Deserialize(reader);
            }
        }

        public List<TipoLocalidad> Get(string file)
        {
            if (_lista == null)
            {
                Read(file);
            }

            return _lista;
        }
    }

    /// <summary>
    /// XmlRoot only applies when a Referencia is the document root; nested inside Tipo, its element
    /// name comes from the XmlElement attribute on Tipo.Referencia. Each entry carries its own
    /// nombre attribute.
    /// </summary>
    [XmlRoot(ElementName = "Referencia")]
    public class Referencia
    {
        [XmlElement(ElementName = "DemandaCalefaccion")]
        public double DemandaCalefaccion { get; set; }
        [XmlElement(ElementName = "DemandaRefrigeracion")]
        public double DemandaRefrigeracion { get; set; }
        [XmlElement(ElementName = "DemandaACS")]
        public double DemandaACS { get; set; }
        [XmlElement(ElementName = "DemandaACS_solar_minima")]
        public double DemandaACSSolarMinima { get; set; }
        [XmlElement(ElementName = "EmisionesCalefaccion")]
        public double EmisionesCalefaccion { get; set; }
        [XmlElement(ElementName = "EmisionesRefrigeracion")]
        public double EmisionesRefrigeracion { get; set; }
        [XmlElement(ElementName = "EmisionesACS")]
        public double EmisionesACS { get; set; }
        [XmlElement(ElementName = "EmisionesTotales")]
        public double EmisionesTotales { get; set; }
        [XmlElement(ElementName = "CEPcalefaccion")]
        public double CEPcalefaccion { get; set; }
        [XmlElement(ElementName = "CEPrefrigeracion")]
        public double CEPrefrigeracion { get; set; }
        [XmlElement(ElementName = "CEPACS")]
        public double CEPACS { get; set; }
        [XmlElement(ElementName = "CEPtotal")]
        public double CEPtotal { get; set; }
        [XmlAttribute(AttributeName = "nombre")]
        public string Nombre { get; set; }
    }

    [XmlRoot(ElementName = "Limites")]
    public class Limites
    {
        /// <summary>
        /// The XML element names contain hyphens, which C# identifiers cannot, so each boundary
        /// between two letter classes maps to a property without the hyphen; for example,
        /// &lt;A-B&gt; maps to AB.
        /// </summary>
        [XmlElement(ElementName = "A-B")]
        public double AB { get; set; }
        [XmlElement(ElementName = "B-C")]
        public double BC { get; set; }
        [XmlElement(ElementName = "C-D")]
        public double CD { get; set; }
        [XmlElement(ElementName = "D-E")]
        public double DE { get; set; }
        [XmlElement(ElementName = "E-F")]
        public double EF { get; set; }
        [XmlElement(ElementName = "F-G")]
        public double FG { get; set; }
        [XmlAttribute(AttributeName = "nombre")]
        public string Nombre { get; set; }
    }

    [XmlType("Tipo")]
    public class Tipo
    {
        /// <summary>
        /// XmlElement on a list, with no XmlArray, means the entries are repeated sibling elements
        /// directly inside &lt;Tipo&gt;, unlike the wrapped &lt;provincias&gt; and
        /// &lt;localidades&gt; lists of the community data.
        /// </summary>
        [XmlElement(ElementName = "Referencia")]
        public List<Referencia> Referencia { get; set; }
        [XmlElement(ElementName = "Limites")]
        public List<Limites> Limites { get; set; }
        [XmlAttribute(AttributeName = "nombre")]
        public string Nombre { get; set; }
    }


    /// <summary>
    /// Numeric fields are parsed with XML number rules, so a decimal comma or an empty numeric
    /// element makes Deserialize throw.
    /// </summary>
    [XmlType("TipoLocalidad")]
    public class TipoLocalidad
    {
        [XmlElement(ElementName = "Fichero")]
        public string Fichero { get; set; }
        [XmlElement(ElementName = "Latitud")]
        public double Latitud { get; set; }
        [XmlElement(ElementName = "Longitud")]
        public double Longitud { get; set; }
        [XmlElement(ElementName = "Altitud")]
        public double Altitud { get; set; }
        [XmlElement(ElementName = "LongitudReferencia")]
        public int LongitudReferencia { get; set; }
        [XmlElement(ElementName = "SCI")]
        public double SCI { get; set; }
        [XmlElement(ElementName = "SCV")]
        public double SCV { get; set; }
        [XmlElement(ElementName = "Peninsular")]
        public string Peninsular { get; set; }
        [XmlElement(ElementName = "ZonaClimatica")]
        public string ZonaClimatica { get; set; }
        [XmlElement(ElementName = "ZonaACS")]
        public int ZonaACS { get; set; }
        [XmlElement(ElementName = "TemperaturaMediaAnual")]
        public double TemperaturaMediaAnual { get; set; }
        /// <summary>
        /// Kept as a string, so the values it holds are not split or parsed during deserialization.
        /// </summary>
        [XmlElement(ElementName = "TemperaturaMensualACS")]
        public string TemperaturaMensualACS { get; set; }
        [XmlElement(ElementName = "ContribucionSolarMinimaPromedio")]
        public double ContribucionSolarMinimaPromedio { get; set; }
        [XmlElement(ElementName = "CodigoRegion")]
        public int CodigoRegion { get; set; }
        [XmlElement(ElementName = "CodigoCiudad")]
        public int CodigoCiudad { get; set; }
        /// <summary>
        /// Repeated &lt;Tipo&gt; elements sit directly under &lt;TipoLocalidad&gt;, each with its
        /// own nombre attribute.
        /// </summary>
        [XmlElement(ElementName = "Tipo")]
        public List<Tipo> Tipo { get; set; }
        [XmlAttribute(AttributeName = "nombre")]
        public string Nombre { get; set; }
    }
}
