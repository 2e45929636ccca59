using System;
using System.Linq;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;

namespace WelvaRo.Core.Reporting.Modelo.Helpers
{
    /// <summary>
    /// Thermal transmittance of the opaque elements (W/m²K), from the layer resistance of their
    /// construction plus the surface resistances of DA DB-HE/1 (outside 0.04; inside 0.10 for
    /// upward heat flow, 0.17 for downward and 0.13 for horizontal).
    /// </summary>
    internal static class UCalculator
    {
        internal const double Rse = 0.04;

        /// <summary>
        /// Ground conductivity (W/mK) of the ground calculations (ISO 13370).
        /// </summary>
        internal const double LambdaTerreno = 2.0;

        internal static double Rsi(Cerramiento cerramiento)
        {
            if (cerramiento.Type.EqualsIgnoreCase("Roof") || cerramiento.Type.EqualsIgnoreCase("Ceiling"))
                return 0.10;
            if (cerramiento.Type.EqualsIgnoreCase("Floor"))
                return 0.17;
            return 0.13;
        }

        /// <summary>
        /// Element in contact with the outdoor air.
        /// </summary>
        internal static double Uexterior(Cerramiento cerramiento) => 1 / (Rsi(cerramiento) + cerramiento.Rcaras + Rse);

        /// <summary>
        /// Partition between two interior spaces: inside surface resistance on both faces.
        /// </summary>
        internal static double Ub(Cerramiento cerramiento) => 1 / (2 * Rsi(cerramiento) + cerramiento.Rcaras);

        /// <summary>
        /// Partition to an unconditioned space: U of the partition times the reduction factor
        /// b = Hue / (Hiu + Hue) of that space (ISO 13789), where Hiu is the U·A of all the
        /// partitions between other zones and the space, and Hue that of the space's own
        /// surfaces to the outdoor air or the ground.
        /// </summary>
        internal static double Unohabitable(ModeloEdificio modelo, Cerramiento cerramiento)
        {
            var zonaNoHabitable = ZonaAdyacente(modelo, cerramiento);
            var superficies = modelo.Cerramientos.Where(c => c.Zona.EqualsIgnoreCase(zonaNoHabitable)).ToList();
            // Each partition is counted on the unconditioned space's side.
            var hiu = superficies
                .Where(c => c.Contorno.EqualsIgnoreCase("Surface") && !ZonaAdyacente(modelo, c).EqualsIgnoreCase(zonaNoHabitable))
                .Sum(c => Ub(c) * c.AreaNeta);
            var hue = superficies
                .Where(c => !c.Contorno.EqualsIgnoreCase("Surface") && !c.Contorno.EqualsIgnoreCase("Adiabatic"))
                .Sum(c => Uexterior(c) * c.AreaNeta);
            var b = hiu + hue > 0 ? hue / (hiu + hue) : 1;
            return Ub(cerramiento) * b;
        }

        /// <summary>
        /// Element in contact with the ground. Walls follow ISO 13370 for a wall of the element's
        /// height below ground; floors and roofs take their plain U (ground floors get theirs from
        /// <see cref="SolerasCalulator"/>).
        /// </summary>
        internal static double Uterreno(Cerramiento cerramiento)
        {
            var profundidad = cerramiento.IdfObject.GetMaxZ() - cerramiento.IdfObject.GetMinZ();
            if (!cerramiento.Type.EqualsIgnoreCase("Wall") || profundidad <= 0)
                return Uexterior(cerramiento);

            var dw = LambdaTerreno * (Rsi(cerramiento) + cerramiento.Rcaras + Rse);
            return 2 * LambdaTerreno / (Math.PI * profundidad) * (1 + 0.5 * dw / (dw + profundidad)) * Math.Log(profundidad / dw + 1);
        }

        /// <summary>
        /// The zone on the other side of a surface: the zone of the surface it names, or the
        /// named zone itself.
        /// </summary>
        internal static string ZonaAdyacente(ModeloEdificio modelo, Cerramiento cerramiento) =>
            modelo.Cerramientos.FirstOrDefault(c => c.Nombre.EqualsIgnoreCase(cerramiento.Contorno2))?.Zona ?? cerramiento.Contorno2;
    }
}
