/*
 * Copies each zone's thermal bridge junction lengths, as the building model computes them, into
 * zone attributes ending in MC, stored as text. Recopilador reads those attributes back and writes
 * them to the IDF instead of the live lengths when the zone's PsiRMLong tag starts with S.
 */
using DB.Api;

using EpNet;



using System.Linq;



namespace DB.Extensibility.Plugins

{
    class GestorPuentes

    {

        public void CargarLongitudesEnRevestimientoMetalico(Building ActiveBuilding)

        {

            // Flattens every block's zones.
            var zonas =

                 from bloque in ActiveBuilding.BuildingBlocks

                 from zona in bloque.Zones

                 select zona;



            foreach (var zona in zonas)

            {

                ZoneBridgingLengths puenteTermico = zona.ThermalBridgingLengths;



                zona.SetAttribute("L5JunctWallFlrMC", puenteTermico.WallInternalFloorLength.ToText());

                zona.SetAttribute("L5JunctRoofWallMC", puenteTermico.WallRoofLength.ToText());

                zona.SetAttribute("L5JunctWallExtFlrMC", puenteTermico.WallExternalFloorLength.ToText());

                // Stored whole; Recopilador later splits it by the EsqEnt percentage.
                zona.SetAttribute("L5JunctWallWallMC", puenteTermico.WallWallLength.ToText());

                zona.SetAttribute("L5JunctJambMC", puenteTermico.WallJambLength.ToText());

                zona.SetAttribute("L5JunctLintelMC", puenteTermico.WallLintelLength.ToText());

                zona.SetAttribute("L5JunctSillMC", puenteTermico.WallCillLength.ToText());

                zona.SetAttribute("L5JunctWallGrndMC", puenteTermico.WallGroundFloorLength.ToText());

            }

        }

    }

}
