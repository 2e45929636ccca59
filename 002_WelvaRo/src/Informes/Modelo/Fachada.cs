/*
 * Groups walls of one orientation with their total and glazed area, and derives the glazing
 * percentage and the distinct transmittances of those walls.
 */
using System.Collections.Generic;
using System.Linq;

namespace Informes.Modelo
{
    public class Fachada
    {
        public OrientacionCTE Orientacion { get; set; }

        public double Area { get; set; }

        public double AreaAcristalada { get; set; }

        /// <summary>
        /// The ratio is rounded to two decimals before scaling, so 12.3 / 50 = 0.246 becomes 0.25
        /// and then 25. An Area of zero yields infinity or NaN.
        /// </summary>
        public double PorcentajeAcristalamiento { get { return 100.0 * System.Math.Round(AreaAcristalada / Area,2); } }

        public List<Cerramiento> Muros { get; set; }

        public List<double> U { get { return Muros.Select(m => m.Transmitancia).Distinct().ToList(); } }
    }
}
