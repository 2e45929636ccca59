/*
 * General data and geometry of the building. Most numeric fields are XmlIgnore. Imagen, Plano and
 * the Html path properties are read-only, which XmlSerializer skips. Only the two floor counts and
 * the two file paths are serialized. Imagen and Plano turn the referenced files into Base64 text
 * through ImageProcessor on every read and return "" when no path is set.
 */
using System.Xml.Serialization;

namespace Informes.Xml
{
    public class DatosGeneralesyGeometria
    {
        public int NumeroDePlantasBajoRasante { get; set; }

        /// <summary>
        /// Floors above ground are kept as text and default to empty, unlike the integer count
        /// below ground.
        /// </summary>
        public string NumeroDePlantasSobreRasante { get; set; } = "";

        [XmlIgnore]
        public double SuperficieHabitable { get; set; }

        [XmlIgnore]
        public double VolumenEspacioHabitable { get; set; }

        [XmlIgnore]
        public double Compacidad { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieHabitableCalefactada { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieHabitableRefrigerada { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieAcristaladaN { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieAcristaladaE { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieAcristaladaSE { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieAcristaladaS { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieAcristaladaSO { get; set; }

        [XmlIgnore]
        public double PorcentajeSuperficieAcristaladaO { get; set; }

        [XmlIgnore]
        public double DensidadFuentesInternas { get; set; }

        [XmlIgnore]
        public double VentilacionUsoResidencial { get; set; }

        [XmlIgnore]
        public double VentilacionTotal { get; set; }

        [XmlIgnore]
        public double DemandaDiariaACS { get; set; }

        [XmlIgnore]
        public string Imagen
        {
            get
            {
                // Only a path exactly equal to "" skips conversion. A null path is not equal to ""
                // and is passed on to ImageProcessor.
                if (!string.Equals(ImagenPath, "", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Nothing is cached, so the file is read again on every access to Imagen.
                    return ImageProcessor.ToBase64String(ImagenPath);
                }

                return "";
            }
        }

        [XmlIgnore]
        public string Plano
        {
            get
            {
                if (!string.Equals(PlanoPath, "", System.StringComparison.OrdinalIgnoreCase))
                {
                    return ImageProcessor.ToBase64String(PlanoPath);
                }

                return "";
            }
        }

        /// <summary>
        /// Returns the raw path unchanged, beside the Base64 form in Imagen.
        /// </summary>
        public string HtmlImagenPath
        {
            get
            {
                return ImagenPath;
            }
        }

        public string HtmlPlanoPath
        {
            get
            {
                return PlanoPath;
            }
        }

        public string ImagenPath { get; set; } = "";

        public string PlanoPath { get; set; } = "";
    }
}
