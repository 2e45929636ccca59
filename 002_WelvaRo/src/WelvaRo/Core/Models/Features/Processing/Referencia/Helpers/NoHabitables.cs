/*
 * Removes non-habitable zones and everything attached to them from both the building model and its
 * IDF. Eliminar stores the model and its IDF in static fields that the other methods read, so it
 * must run first, and two calls cannot overlap. Partitions are handled first: non-habitable ones
 * are removed outright, while habitable ones adjoining a non-habitable zone are turned to face
 * outdoors. Zone-level objects are then dropped, ground contact becomes outdoors, and surfaces of
 * non-habitable zones are deleted. Finally, openings whose parent is any surface recorded as
 * removed are deleted.
 */
using System;
using System.Collections.Generic;
using EpNet;
using EpNet.Helpers;
using Informes.Modelo;
using WelvaRo.Core.Reporting.Modelo.Helpers;
using WelvaRo.Core.Reporting.Modelo;

namespace WelvaRo.Core.Models.Features.Processing.Referencia.Helpers
{
    internal static class NoHabitables
    {
        /// <summary>
        /// Shared state set by Eliminar and read by the private methods.
        /// </summary>
        private static ModeloEdificio Modelo;
        private static IdfReader Idf;

        internal static void Eliminar(ModeloEdificio modelo)
        {
            Modelo = modelo;
            Idf = modelo.Idf;
            EliminarNoHabitables();
        }

        /// <summary>
        /// Elimina las zonas no habitables con sus superficies y huecos.
        /// </summary>
        private static void EliminarNoHabitables()
        {
            // Elimina zonas no habitables y reorienta al exterior
            HashSet<string> ZonasNoHabitables = Modelo.Zonas.NoHabitables;
            List<ParticionDoble> particionesDobles = Modelo.ListaParticiones;
            HashSet<string> eliminadas = [];
            DeepRemover<Cerramiento> cerramientoRemover = new(Idf);
            // particionesDobles is the same list object as Modelo.ListaParticiones, so iterating
            // backwards keeps removals inside the loop from skipping entries.
            for (int i = particionesDobles.Count - 1; i >= 0; i--)
            {
                ParticionDoble pd = particionesDobles[i];
                if (!pd.EsHabitable || !pd.EsAnexaHabitable)
                {
                    if (!pd.EsHabitable)
                    {
                        Modelo.ListaParticiones.Remove(pd);
                        cerramientoRemover.DeepRemove(Modelo.Cerramientos, pd.Cerramiento);
                        eliminadas.Add(pd.Cerramiento.Nombre);
                    }
                    else if (pd.EsHabitable)
                    {
                        // A habitable partition facing a non-habitable zone becomes an exterior
                        // surface, and its boundary object is cleared so it no longer names a
                        // surface that is being removed.
                        pd.Cerramiento.IdfObject[4].Value = "Outdoors";
                        pd.Cerramiento.IdfObject[5].Value = "";
                    }
                }
            }
            EliminarObjetosDeZona();

            foreach (IdfObject o in Idf["BuildingSurface:Detailed"])
            {
                // Superficies en contacto con el terreno pasan a exterior
                if (string.Equals(o[4].Value, "Ground", StringComparison.OrdinalIgnoreCase))
                {
                    // Every surface with a Ground boundary is turned to Outdoors.
                    o[4].Value = "Outdoors";
                }
            }

            // Elimina base datos de EnergyPlus Superficies de zona no habitable
            List<IdfObject> surfs = [.. Idf["BuildingSurface:Detailed"]];
            // The removal works on a copy of the surface collection so the IDF can be changed
            // while looping. Field 3 is the surface's zone, and removed names go into eliminadas
            // for the opening cleanup.
            for (int i = surfs.Count - 1; i >= 0; i--)
            {
                if (ZonasNoHabitables.Contains(surfs[i][3].Value))
                {
                    Idf.Remove(surfs[i]);
                    eliminadas.Add(surfs[i][0].Value);
                }
            }


            // Huecos en superficies eliminadas
            var HuecoRemover = new DeepRemover<Hueco>(Idf);
            // eliminadas holds names from both the partition pass and the surface pass, so
            // openings on either kind of removed surface are dropped.
            HuecoRemover.DeepRemoveAll(Modelo.Huecos, x => eliminadas.Contains(x.Parent));
        }

        private static void EliminarObjetosDeZona()
        {
            HashSet<string> noHabitables = Modelo.Zonas.NoHabitables;
            // Elimina zonas no habitables de zona
            Modelo.Zonas.RemoveAll(x => x.EsNoHabitable);
            Idf.RemoveAll(x => string.Equals(x.IdfClass, "Zone", StringComparison.OrdinalIgnoreCase) && noHabitables.Contains(x[0].Value));
            // These classes carry their zone name in field 1.
            Idf.RemoveAll(x => 
                (string.Equals(x.IdfClass, "People", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(x.IdfClass, "Lights", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(x.IdfClass, "ZoneVentilation:DesignFlowRate", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(x.IdfClass, "ZoneInfiltration:DesignFlowRate", StringComparison.OrdinalIgnoreCase)) && 
                noHabitables.Contains(x[1].Value));
            // OtherEquipment is matched on field 2, because in EnergyPlus this class has a fuel
            // type field before its zone name.
            Idf.RemoveAll(x => string.Equals(x.IdfClass, "OtherEquipment", StringComparison.OrdinalIgnoreCase) && noHabitables.Contains(x[2].Value));
        }
    }
}
