/*
 * Models thermal bridges in an EnergyPlus model as extra walls, and sets reference psi values for
 * them. For each habitable zone, InsertPuentes reads the comma-separated LongitudPuentes and
 * PsiPuentes data, multiplies the values pairwise and sums them. It then adds a rectangular wall
 * of that length and height 1, built from a fixed massless construction and stacked below the
 * building. ChangeToPuentesDeReferencia writes a psi list chosen by PsisReferencia into every zone
 * of a reference model, so InsertPuentes run on that model pairs these reference psi values with
 * each zone's own lengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EpNet;
using Informes.Modelo;

namespace WelvaRo.Core.Models.Features.Puentes
{
    internal static class PuentesTermicosManager
    {
        public static void InsertPuentes (ModeloEdificio modelo)
        {
            var Idf = modelo.Idf;
            // Recrear el material No Mass de la idf

            // eliminar material Material:NoMass
            var materialExistente = Idf["Material:NoMass"].GetByName("MaterialPuente");
            // Deleting any earlier material and construction first lets InsertPuentes run again on
            // the same model without duplicate names.
            if (materialExistente != null)
                Idf.Remove (materialExistente);

            // eliminar construccion
            var construccionExistente = Idf["Construction"].GetByName ("CerramientoPuente");
            if (construccionExistente != null)
                Idf.Remove (construccionExistente);

            // Insertar el material Material:NoMass con valores exactos
            Idf
                .Load (
                    "Material:NoMass,MaterialPuente,Rough,0.55,0.0000100,0,0;");
            Idf.Load ("Construction,CerramientoPuente,MaterialPuente;");

            // Eliminar todas las superficies exteriores
            Idf.RemoveAll (o => string.Equals (o.IdfClass, "Wall:Exterior", StringComparison.OrdinalIgnoreCase));

            // Calcular Z inferior
            double zInferior = Idf["BuildingSurface:Detailed"]
                               .Select (o => o.Last ().Number)
                               .Min();
            // Every bridge wall starts at x = 0, y = 0 and runs along x.
            int x1 = 0;
            int y1 = 0;
            // Last() is the final field of each surface, its last vertex z. The first wall sits 2
            // below the lower of that minimum and 0: a lowest z of -3 gives -5, and 1.5 gives -2.
            // Min throws if there are no BuildingSurface:Detailed objects.
            zInferior = Math.Min (zInferior, 0) - 2;

            // Para cada zona habitable calcular los puentes como superficies exteriores
            foreach (var zona in Idf["Zone"])
            {
                // Zones in the model's non-habitable list get no bridge wall.
                if (modelo.Zonas.NoHabitables.Contains (zona.Name))
                    continue;

                // Example: lengths 10,4 and psi 0.5,-0.25 give 10*0.5 + 4*-0.25 = 4. That total is
                // the wall's length and, with height 1, its area.
                double superficieTotalDePuentes = 0;
                // Lengths and psi values are paired by position: extra psi entries are ignored,
                // and a shorter psi list makes ElementAt throw.
                List<double> valorLongitud = zona.ReadData ("LongitudPuentes").Split (',')
                                                 .Select (o => o.ToNumber()).ToList();
                var valorCoeficiente = zona.ReadData ("PsiPuentes").Split (',')
                                           .Select (o => o.ToNumber());

                // Calcular la superficie total de puentes
                for (var i = 0; i < valorLongitud.Count; i++)
                    superficieTotalDePuentes += valorLongitud.ElementAt (i) * valorCoeficiente.ElementAt (i);

                // se inicializa a exterior
                var tipoOtherSide = "Outdoors";
                var nombreOtherSide = "";

                // si el total es negativo, el otherside tiene que ser de coeficiente correspondiente
                if (superficieTotalDePuentes < 0)
                {
                    // A negative total becomes a wall of the same absolute size whose other side
                    // uses coefficients, so it models a gain rather than a loss.
                    // borrar si ya existio en una iteracion anterior
                    var coeficientesExistentes = Idf["SurfaceProperty:OtherSideCoefficients"].GetByName (zona.Name + "PuenteNegativo");
                    if (coeficientesExistentes != null)
                        Idf.Remove (coeficientesExistentes);
                    Idf
                        .Load (
                            $"SurfaceProperty:OtherSideCoefficients,{zona.Name}PuenteNegativo,20,0,1,-1,0,0,2;");
                    tipoOtherSide = "OtherSideCoefficients";
                    nombreOtherSide = zona.Name + "PuenteNegativo";
                    // Flipping the sign keeps the wall coordinates positive, so a total of -3
                    // becomes a wall 3 long.
                    superficieTotalDePuentes = -superficieTotalDePuentes;
                }

                // A zero total adds no wall and leaves zInferior unchanged.
                if (superficieTotalDePuentes == 0)
                    continue;

                // borrar si ya existio en una iteracion anterior
                var paredExistente = Idf["Wall:Detailed"].GetByName (zona.Name + "_PuenteTermico");
                // Removing an earlier wall with the same name keeps reruns from duplicating it.
                if (paredExistente != null)
                    Idf.Remove (paredExistente);

                // Insertar la pared
                // NoSun y NoWind 
                Idf
                    .Load (
                        $"Wall:Detailed,{zona.Name}_PuenteTermico,CerramientoPuente,{zona.Name},{tipoOtherSide},{nombreOtherSide},NoSun,NoWind,0,4,{x1.ToText()},{y1.ToText()},{zInferior.ToText("")},{(x1 + superficieTotalDePuentes).ToText("")},{y1.ToText()},{zInferior.ToText("")},{(x1 + superficieTotalDePuentes).ToText("")},{y1.ToText()},{(zInferior + 1).ToText("")},{x1.ToText()},{y1.ToText()},{(zInferior + 1).ToText("")};");
                // Each wall spans z from zInferior to zInferior+1, so stepping down by 1 puts the
                // next zone's wall directly beneath it without overlap.
                zInferior -= 1;
            }
        }

        /// <summary>
        /// The psi values depend only on Idf and the global climate zone, so every reference zone
        /// gets the same list, and its LongitudPuentes data is left unchanged.
        /// </summary>
        public static void ChangeToPuentesDeReferencia (IdfReader Idf, IdfReader referencia)
        {
            var psis = PsisReferencia (Idf);

            // change to referencia puentes
            foreach (var zonaReferencia in referencia["Zone"])
            {
                // Values are joined with commas, the separator that InsertPuentes splits on.
                zonaReferencia.WriteData ("PsiPuentes", string.Join (',', psis.Select (p => p.ToText(""))));
            }
        }

        /// <summary>
        /// Each climate zone key maps to ten psi values, and each position pairs with the same
        /// position in a zone's LongitudPuentes.
        /// </summary>
        private static double[] PsisReferencia (IdfReader Idf)
        {
            // Obtenemos la zona climática
            var contexto = OBRAVAN.Global.Instance;
            var sistemaDimensional = Idf.ReadData ("SistemaDimensional");
            var zona = contexto.ZonaClimaticaInvierno;
            Dictionary<string, double[]> psisResidencial = new Dictionary<string,double[]>();
            // α and A hold identical values in both tables.
            psisResidencial.Add ("α",
                                 new double[]
                                 {
                                     0.8, 0, 0.2, -0.6, 0.65, 0.4, 0.4, 0.4, 0.85, -0.1
                                 });
            psisResidencial.Add ("A",
                                 new double[]
                                 {
                                     0.8, 0, 0.2, -0.6, 0.65, 0.4, 0.4, 0.4, 0.85, -0.1
                                 });
            psisResidencial.Add ("B",
                                 new double[]
                                 {
                                     0.75, 0.05, 0.25, -0.5, 0.5, 0.4, 0.4, 0.4, 0.85,
                                     -0.05
                                 });
            psisResidencial.Add ("C",
                                 new double[]
                                 {
                                     0.7, 0.1, 0.25, -0.4, 0.4, 0.4, 0.4, 0.4, 0.8,
                                     -0.05
                                 });
            psisResidencial.Add ("D",
                                 new double[]
                                 {
                                     0.65, 0.15, 0.3, -0.35, 0.35, 0.4, 0.4, 0.4, 0.75, 0
                                 });
            psisResidencial.Add ("E",
                                 new double[]
                                 {
                                     0.6, 0.15, 0.3, -0.3, 0.3, 0.4, 0.4, 0.4, 0.7, 0
                                 });
            Dictionary<string, double[]> psisOficinas = new ();
            psisOficinas.Add ("α",
                              new double[]
                              {
                                  1.05, 0.45, 0.65, 0.15, -0.1, 0.4, 0.4, 0.4, 0.85,
                                  0.35
                              });
            psisOficinas.Add ("A",
                              new double[]
                              {
                                  1.05, 0.45, 0.65, 0.15, -0.1, 0.4, 0.4, 0.4, 0.85,
                                  0.35
                              });
            psisOficinas.Add ("B",
                              new double[]
                              {
                                  0.95, 0.45, 0.65, 0.15, -0.15, 0.4, 0.4, 0.4, 0.85,
                                  0.35
                              });
            psisOficinas.Add ("C",
                              new double[]
                              {
                                  0.9, 0.45, 0.65, 0.15, -0.15, 0.4, 0.4, 0.4, 0.8,
                                  0.35
                              });
            psisOficinas.Add ("D",
                              new double[]
                              {
                                  0.8, 0.45, 0.65, 0.15, -0.15, 0.4, 0.4, 0.4, 0.75,
                                  0.35
                              });
            psisOficinas.Add ("E",
                              new double[]
                              {
                                  0.75, 0.45, 0.65, 0.15, -0.15, 0.4, 0.4, 0.4, 0.7,
                                  0.35
                              });

            // SistemaDimensional "1" selects the office table and any other value the residential
            // one; a climate zone key other than α or A–E throws KeyNotFoundException.
            if (string.Equals (sistemaDimensional, "1", StringComparison.OrdinalIgnoreCase))
                return psisOficinas[zona];

            return psisResidencial[zona];
        }
    }
}
