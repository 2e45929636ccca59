using System;
using System.Collections.Generic;
using System.Linq;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;

namespace WelvaRo.Core.Reporting.Modelo.Helpers
{
    /// <summary>
    /// U of the floors on the ground (ISO 13370, slab on ground), from the characteristic
    /// dimension B' = A / (0.5 P) of all the habitable ground floors: A their area and P the
    /// length of the exterior and ground walls of their zones along the floor.
    /// </summary>
    internal class SolerasCalulator
    {
        /// <summary>
        /// Thickness of the walls at the floor edge (m).
        /// </summary>
        private const double EspesorMuro = 0.3;

        private readonly double _dimensionCaracteristica;

        public SolerasCalulator(List<Cerramiento> cerramientos, IdfReader idf)
        {
            var soleras = cerramientos.Where(c => c.Habitable && c.Type.EqualsIgnoreCase("Floor") &&
                (c.Contorno.EqualsIgnoreCase("Ground") || c.Contorno.EqualsIgnoreCase("GroundFCfactorMethod"))).ToList();
            var area = soleras.Sum(s => s.Area);
            var perimetro = soleras.Sum(s => cerramientos
                .Where(m => m.Type.EqualsIgnoreCase("Wall") && m.Zona.EqualsIgnoreCase(s.Zona) &&
                    (m.Contorno.EqualsIgnoreCase("Outdoors") || m.Contorno.StartsWithIgnoreCase("Ground")))
                .Sum(m => m.IdfObject.GetPerimeterAt(s.IdfObject.GetMinZ())));
            _dimensionCaracteristica = perimetro > 0 ? area / (0.5 * perimetro) : double.PositiveInfinity;
        }

        public double GetUsolera(Cerramiento solera)
        {
            var lambda = UCalculator.LambdaTerreno;
            var b = _dimensionCaracteristica;
            var dt = EspesorMuro + lambda * (UCalculator.Rsi(solera) + solera.Rcaras + UCalculator.Rse);
            if (double.IsPositiveInfinity(b))
                return 0;
            return dt < b
                ? 2 * lambda / (Math.PI * b + dt) * Math.Log(Math.PI * b / dt + 1)
                : lambda / (0.457 * b + dt);
        }
    }
}
