using System;
using System.Linq;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;
using OBRAVAN;

namespace WelvaRo.Core.Models.Features.Processing.Referencia.Helpers
{
    /// <summary>
    /// Glazing of the reference building: every window and skylight takes a simple glazing system
    /// with the U limit for openings of the winter climate zone (CTE DB-HE1 table 3.1.1.a) and the
    /// g of a plain double glazing.
    /// </summary>
    public static class Acristalamiento
    {
        private static readonly string[] Zonas = ["α", "a", "b", "c", "d", "e"];
        private static readonly double[] Transmitancias = [3.2, 2.7, 2.3, 2.1, 1.8, 1.8];
        private const double FactorSolar = 0.61;

        public static void Process(ModeloEdificio modelo)
        {
            var indice = Array.FindIndex(Zonas, z => z.EqualsIgnoreCase(Global.Instance.ZonaClimaticaInvierno));
            var idf = modelo.Idf;
            idf.Load("WindowMaterial:SimpleGlazingSystem,Vidrio Referencia," + Transmitancias[indice].ToText() + "," + FactorSolar.ToText() + ";");
            idf.Load("Construction,Ventana Referencia,Vidrio Referencia;");
            foreach (var hueco in modelo.Huecos.Where(h => h.EsHueco || h.EsLucernario))
            {
                hueco.IdfObject[2].Value = "Ventana Referencia";
            }
        }

        /// <summary>
        /// An opening whose glass covers less than half of it counts as a door.
        /// </summary>
        public static bool EsPuertaConSuperficieAcristaladaMenor50pc(IdfObject hueco) =>
            hueco.GetNetGlassArea(true) < 0.5 * hueco.GetArea(true);
    }
}
