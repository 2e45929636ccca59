/*
 * Flags choose which reports to generate; the PDF path is the combined HE file when HE0 is on,
 * otherwise the HE1 file, whatever the HE1 and HE4 flags say.
 */
using OBRAVAN;

namespace WelvaRo.Core.Reporting.CTE
{
    public class SelectorGeneracionInformes
    {
        public bool GenerarHE0 { get; set; } = true;
        public bool GenerarHE1 { get; set; } = true;
        public bool GenerarHE4 { get; set; } = true;


        public string OutputPdfFile
        {
            get
            {
                Global g = Global.Instance;
                if (this.GenerarHE0)
                {
                    return g.HEPdfOutputFile;
                }
                else
                {
                    return g.HE1PdfOutputFile;
                }
            }
        }


    }
}
