/*
 * Converts between templates with named {{term}} placeholders and templates with empty {{}} slots
 * plus a separate ordered term list.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace WelvaRo.Core.Templates
{
    internal static class LiquidParser
        

    {
        /// <summary>
        /// Records each placeholder body in match order and blanks it. For example, "A {{x}} B
        /// {{y}}" writes the terms x and y and the template "A {{}} B {{}}".
        /// </summary>
        static void ProcessFile(string filePath)
        {
            string content = File.ReadAllText(filePath);
            List<string> values = new List<string>();

            MatchCollection matches = Regex.Matches(content, @"\{\{([^}]+)\}\}");
            foreach (Match match in matches)
            {
                values.Add(match.Groups[1].Value);
                // Replace blanks every copy of a repeated placeholder at once, but each match
                // still adds its own term.
                content = content.Replace(match.Value, "{{}}");
            }

            string outputFileName = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "_terminos.txt");
            string templateFileName = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "PlantillaHE.html");
            File.WriteAllLines(outputFileName, values);
            File.WriteAllText(templateFileName, content);
        }

        /// <summary>
        /// Fills each {{}} slot in order with the next non-empty line of HE_terminos, whatever
        /// templateName is. More slots than terms throws IndexOutOfRangeException, and extra terms
        /// are ignored.
        /// </summary>
        internal static string GetFilledTemplate(string templateName)
        {
            string template = File.ReadAllText( Path.Combine(OBRAVAN.Global.TemplatePath, "Plantilla" + templateName + ".html"));
            string[] terms = Properties.Resources.HE_terminos.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
    
            int termIndex = 0;

            return Regex.Replace(template, @"\{\{\}\}", _ => "{{" + terms[termIndex++] + "}}");

        }
    }
}
