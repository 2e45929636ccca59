/*
 * Fills a DocumentoXML from the collector's sections and the measures held in Global, then renders
 * three Scriban templates with it. The XML, HTML and footer outputs are written to the paths in
 * Global, and the PDF is then printed from the HTML. Every step writes files, so running it again
 * overwrites the previous outputs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Informes.Xml;
using Scriban;
using WelvaRo.Core.Reporting.CTE.Threads;

namespace OBRAVAN.Reporting.Resultados.XMLCollector
{
    /// <summary>
    /// The certificate: the XML from the XML template, the HTML from the HTML and footer
    /// templates, and the PDF printed from them. The templates see the certificate document as
    /// "documento" and the shared state as "global".
    /// </summary>
    internal class GeneradorInformes
    {
        /// <summary>
        /// When abrirPdf is true, the finished PDF is also opened in the default viewer. The return
        /// value reports whether both the XML and PDF files exist.
        /// </summary>
        public bool Generar(XMLCollector collector, bool abrirPdf)
        {
            var global = Global.Instance;
            // Medidas is the only section built from Global rather than taken from the collector.
            var documento = new DocumentoXML
            {
                IdentificacionEdificio = collector.IdentificacionEdificio,
                DatosDelCertificador = collector.DatosDelCertificador,
                DatosGeneralesyGeometria = collector.DatosGeneralesyGeometria,
                DatosEnvolventeTermica = collector.DatosEnvolventeTermica,
                InstalacionesTermicas = collector.InstalacionesTermicas,
                InstalacionesIluminacion = collector.InstalacionesIluminacion,
                CondicionesFuncionamientoyOcupacion = collector.CondicionesFuncionamientoyOcupacion,
                EnergiasRenovables = collector.EnergiasRenovables,
                Demanda = collector.Demanda,
                Consumo = collector.Consumo,
                EmisionesCO2 = collector.EmisionesCO2,
                Calificacion = collector.Calificacion,
                Medidas = new Medidas(global.ListaMedidas),
                PruebasComprobacionesInspecciones = collector.PruebasComprobacionesInspecciones,
            };
            var objetos = new Dictionary<string, object> { ["documento"] = documento, ["global"] = global };

            File.WriteAllText(global.XmlOutputFile, Renderizar(Global.XmlTemplate, objetos));
            File.WriteAllText(global.HtmlOutputFile, Renderizar(Global.HtmlTemplate, objetos));
            // The footer is kept as text because the PDF printer takes it directly, besides
            // writing it to its own file.
            var pie = Renderizar(Global.HtmlFooter, objetos);
            File.WriteAllText(global.HtmlOutputFooterFile, pie);

            // The HTML file must already be written here, since the printer reads it from that
            // path.
            GeneradorPdf.Imprimir(global.HtmlOutputFile, global.PdfOutputFile, pie);
            if (abrirPdf)
                Process.Start(new ProcessStartInfo(global.PdfOutputFile) { UseShellExecute = true });
            // The check covers only the XML and PDF files; the HTML and footer files are not
            // checked.
            return File.Exists(global.XmlOutputFile) && File.Exists(global.PdfOutputFile);
        }

        /// <summary>
        /// The template's path is passed to Scriban as its source name, so parse errors can point
        /// to the file.
        /// </summary>
        private static string Renderizar(string plantilla, IDictionary<string, object> objetos) =>
            GeneradorPdf.Renderizar(Template.Parse(File.ReadAllText(plantilla), plantilla), objetos);
    }
}
