using System;
using System.Collections.Generic;
using System.IO;
using PuppeteerSharp;
using PuppeteerSharp.Media;
using Scriban;
using Scriban.Parsing;
using Scriban.Runtime;

namespace WelvaRo.Core.Reporting.CTE.Threads
{
    /// <summary>
    /// Renders the report templates and prints HTML to PDF with a headless browser (the one that
    /// PUPPETEER_EXECUTABLE_PATH names).
    /// </summary>
    internal static class GeneradorPdf
    {
        /// <summary>
        /// Renders a template with the given objects as its globals; members keep their .NET names.
        /// A Liquid template gets the Liquid filters (round, escape, join...).
        /// </summary>
        internal static string Renderizar(Template plantilla, IDictionary<string, object> objetos)
        {
            if (plantilla.HasErrors)
                throw new InvalidOperationException(plantilla.Messages.ToString());
            var globales = new ScriptObject();
            foreach (var objeto in objetos)
                globales[objeto.Key] = objeto.Value;
            var contexto = plantilla.LexerOptions.Lang == ScriptLang.Liquid ? new LiquidTemplateContext() : new TemplateContext();
            contexto.MemberRenamer = m => m.Name;
            contexto.LoopLimit = 0;
            contexto.PushGlobal(globales);
            return plantilla.Render(contexto);
        }

        /// <summary>
        /// Prints an HTML file to PDF, with an optional footer template on every page.
        /// </summary>
        internal static void Imprimir(string html, string pdf, string pie = null)
        {
            var opciones = new LaunchOptions
            {
                Headless = true,
                ExecutablePath = Environment.GetEnvironmentVariable("PUPPETEER_EXECUTABLE_PATH"),
            };
            using var navegador = Puppeteer.LaunchAsync(opciones).GetAwaiter().GetResult();
            using var pagina = navegador.NewPageAsync().GetAwaiter().GetResult();
            pagina.GoToAsync(new Uri(Path.GetFullPath(html)).AbsoluteUri).GetAwaiter().GetResult();
            pagina.PdfAsync(pdf, new PdfOptions
            {
                Format = PaperFormat.A4,
                PrintBackground = true,
                DisplayHeaderFooter = pie != null,
                FooterTemplate = pie ?? "",
                HeaderTemplate = pie != null ? "<span></span>" : "",
                MarginOptions = new MarginOptions { Top = "15mm", Bottom = "20mm", Left = "15mm", Right = "15mm" },
            }).GetAwaiter().GetResult();
        }
    }
}
