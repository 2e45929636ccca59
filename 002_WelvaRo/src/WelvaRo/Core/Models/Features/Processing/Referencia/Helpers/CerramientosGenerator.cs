/*
 * Fits the EnergyPlus IDF with reference envelope constructions, assigns one to each detailed
 * building surface according to its boundary condition, surface type and tilt, and then defines
 * the insulation layers with a thermal resistance chosen by winter climate zone. Process runs
 * AsignarCerramientos before AsignarUCerramientos. The constructions refer to "CTE Aislante ..."
 * layers that only the second step loads, so each reference construction lacks its insulation
 * material until both steps have run. If the winter zone matches none of the six zone codes, no
 * insulation material is loaded.
 */
using System;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;
using OBRAVAN;
using WelvaRo.Core.Reporting.Modelo;
using WelvaRo.Core.Reporting.Modelo.Helpers;

namespace WelvaRo.Core.Models.Features.Processing.Referencia.Helpers
{
    internal static class CerramientosGenerator
    {
        internal static void Process(IdfReader idf)
        {
            AsignarCerramientos(idf);
            AsignarUCerramientos(idf);
        }

        private static void AsignarCerramientos(IdfReader idf)
        {
            // Materiales
            idf.Load("Material,CTE Mortero de cemento,Rough,0.015,1.3,1900,1000,0.6,0.6,0.9;");
            // Each Material line lists name, roughness, thickness in metres, conductivity,
            // density, specific heat and three absorptances; for example, perforated brick is
            // 0.115 m thick with a conductivity of 0.5.
            idf.Load("Material,CTE Ladrillo perforado,Rough,0.115,0.5,900,1000,0.6,0.6,0.9;");
            idf.Load("Material,CTE Ladrillo hueco,Rough,0.04,0.4,920,1000,0.6,0.6,0.9;");
            idf.Load("Material,CTE Enlucido de yeso,Rough,0.015,0.57,1100,1000,0.6,0.6,0.9;");
            // EnergyPlus reads construction layers from the outside inwards, so the cement mortar
            // faces outdoors and the gypsum plaster faces the room.
            idf.Load("Construction, Fachada Referencia,CTE Mortero de cemento,CTE Ladrillo perforado," +
                "CTE Aislante Muros,CTE Ladrillo hueco,CTE Enlucido de yeso;");

            idf.Load("Material,CTE Plaqueta o baldosa cerámica,Rough,0.015,1,2000,800,0.6,0.6,0.9;");
            idf.Load("Material,CTE Hormigón con áridos ligeros,Rough,0.07,1.15,1600,1000,0.6,0.6,0.9;");
            idf.Load("Material,CTE Forjado cerámico,Rough,0.25,1.67,1660,1000,0.6,0.6,0.9;");
            idf.Load("Construction,Cubierta Referencia,CTE Plaqueta o baldosa cerámica,CTE Mortero de cemento,CTE Aislante Cubiertas," +
                "CTE Hormigón con áridos ligeros,CTE Forjado cerámico;");

            idf.Load("Material,CTE Solera de hormigón armado,Rough,0.2,2.5,2500,1000,0.6,0.6,0.9;");
            idf.Load("Construction,Suelo Referencia,CTE Plaqueta o baldosa cerámica,CTE Mortero de cemento," +
                "CTE Aislante Suelos,CTE Solera de hormigón armado;");

            idf.Load("Construction,Forjado Interior Referencia,CTE Forjado cerámico,CTE Mortero de cemento,CTE Plaqueta o baldosa cerámica;");
            idf.Load("Construction,Partición Interior Referencia,CTE Enlucido de yeso,CTE Ladrillo hueco,CTE Enlucido de yeso;");

            idf.Load("Material,CTE Tabicón de ladrillo hueco doble,Rough,0.07,0.44,930,1000,0.6,0.6,0.9;");
            idf.Load("Construction,Medianera Referencia,CTE Enlucido de yeso,CTE Tabicón de ladrillo hueco doble," +
                "CTE Aislante Medianeras,CTE Tabicón de ladrillo hueco doble,CTE Enlucido de yeso;");

            // Each surface is classified from field 4 (outside boundary condition), field 5
            // (boundary object), field 1 (surface type) and its tilt, and gets its construction
            // written into field 2.
            foreach (IdfObject o in idf["BuildingSurface:Detailed"])
            {
                // Corrige partición no habitable
                if (string.Equals(o[4].Value, "OtherSideConditionsModel", StringComparison.OrdinalIgnoreCase))
                {
                    // This conversion happens before the classification below, so these surfaces
                    // then take the exterior branch and receive a façade, floor or roof
                    // construction.
                    o[4].Value = "Outdoors";
                }            

                // A surface whose boundary object is its own name is treated as a slab when its
                // tilt is exactly 0 and as a party wall at any other tilt.
                if (string.Equals(o[0].Value, o[5].Value, StringComparison.OrdinalIgnoreCase)) // forjado o medianera
                {
                    if (o.GetTilt() != 0)
                        o[2].Value = "Medianera Referencia";
                    else
                        o[2].Value = "Forjado Interior Referencia";
                }
                else if (string.Equals(o[4].Value, "Surface", StringComparison.OrdinalIgnoreCase)) // forjados o particiones
                {
                    // Surfaces bounded by another surface use the same tilt rule, splitting into
                    // interior partitions and interior slabs.
                    if (o.GetTilt() != 0)
                        o[2].Value = "Partición Interior Referencia";
                    else
                        o[2].Value = "Forjado Interior Referencia";
                }
                else if (string.Equals(o[4].Value, "Outdoors", StringComparison.OrdinalIgnoreCase)) // exteriores
                {
                    // Only Wall, Floor and Roof are matched here; other outdoor surface types, and
                    // boundaries such as Ground, keep whatever construction they already had.
                    if (string.Equals(o[1].Value, "Wall", StringComparison.OrdinalIgnoreCase))
                        o[2].Value = "Fachada Referencia";
                    else if (string.Equals(o[1].Value, "Floor", StringComparison.OrdinalIgnoreCase))
                        o[2].Value = "Suelo Referencia";
                    else if (string.Equals(o[1].Value, "Roof", StringComparison.OrdinalIgnoreCase))
                        o[2].Value = "Cubierta Referencia";
                }
            }
        }

        private static void AsignarUCerramientos(IdfReader idf)
        {
            // The winter zone is lower-cased and then compared case-insensitively with the codes
            // below, so "C" and "c" both select index 3.
            string zonaclimaticaInvierno = Global.Instance.ZonaClimaticaInvierno.ToLower();
            double[] muros = [0.526, 0.526, 0.682, 0.832, 0.977, 1.216];
            double[] cubiertas = [1.593, 1.593, 1.815, 2.032, 2.224, 2.45];
            double[] suelos = [1.61, 1.61, 1.646, 1.723, 1.764, 1.870];
            double[] medianeras = [0.189, 0.189, 0.304, 0.369, 0.369, 0.369];
            // The arrays run in parallel by index; for zone "c", index 3 gives walls 0.832, roofs
            // 2.032, floors 1.723 and party walls 0.369.
            string[] zonas = ["α", "a", "b", "c", "d", "e"];

            for (int i = 0; i < zonas.Length; i++)
            {
                if (string.Equals(zonaclimaticaInvierno, zonas[i], StringComparison.OrdinalIgnoreCase))
                {
                    // In Material:NoMass the value after the roughness is the thermal resistance,
                    // so only this number changes between zones while the absorptances stay fixed.
                    idf.Load("Material:NoMass, CTE Aislante Muros,Rough," + muros[i].ToText() + ",0.6,0.6,0.9;");
                    idf.Load("Material:NoMass, CTE Aislante Cubiertas,Rough," + cubiertas[i].ToText() + ",0.6,0.6,0.9;");
                    idf.Load("Material:NoMass, CTE Aislante Suelos,Rough," + suelos[i].ToText() + ",0.6,0.6,0.9;");
                    idf.Load("Material:NoMass, CTE Aislante Medianeras,Rough," + medianeras[i].ToText() + ",0.6,0.6,0.9;");
                }
            }
        }

    }
}
