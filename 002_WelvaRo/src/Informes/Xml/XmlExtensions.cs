using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Informes.Xml
{
    /// <summary>
    /// XML text of the certificate sections and measures, on one line so that it can be kept as a
    /// "! key#value" line of the project IDF.
    /// </summary>
    public static class XmlExtensions
    {
        public static string Serialize<T>(this T objeto)
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = false, NewLineHandling = NewLineHandling.None };
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            using var texto = new StringWriter();
            using (var writer = XmlWriter.Create(texto, settings))
                new XmlSerializer(typeof(T)).Serialize(writer, objeto, namespaces);
            return texto.ToString();
        }

        /// <summary>
        /// A new object read from the XML text; the instance it is called on only gives the type.
        /// </summary>
        public static T Deserialize<T>(this T objeto, string xml)
        {
            using var reader = new StringReader(xml);
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
