using System.Collections.Generic;
using System.IO;
using Scriban;
using WelvaRo.Core.Templates;

namespace WelvaRo.Core.Reporting.CTE.Threads
{
    /// <summary>
    /// The HE report: the template "Plantilla&lt;name&gt;.html" filled with its terms and rendered with
    /// the objects added, each under its type name, then printed to the selector's PDF.
    /// </summary>
    internal class GeneradorInformesHE
    {
        private readonly Dictionary<string, object> _objetos = new Dictionary<string, object>();

        public void AddObject(object objeto)
        {
            _objetos[objeto.GetType().Name] = objeto;
        }

        public bool Generar(string nombre, SelectorGeneracionInformes selector)
        {
            var plantilla = Template.ParseLiquid(LiquidParser.GetFilledTemplate(nombre));
            var html = GeneradorPdf.Renderizar(plantilla, _objetos);
            var rutaHtml = Path.ChangeExtension(selector.OutputPdfFile, ".html");
            File.WriteAllText(rutaHtml, html);
            GeneradorPdf.Imprimir(rutaHtml, selector.OutputPdfFile);
            return File.Exists(selector.OutputPdfFile);
        }
    }
}
