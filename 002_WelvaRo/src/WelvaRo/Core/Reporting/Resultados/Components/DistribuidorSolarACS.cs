/*
 * Goes through each hot water plant loop and builds a SistemaACS for it. The SistemaACS records
 * whether any supply or demand component is a solar collector, and whether the loop's demand side
 * holds nothing but water use connections.
 */
using OBRAVAN.Reporting.Resultados;

namespace WelvaRo.Core.Reporting.Resultados.Components;

internal class DistribuidorSolarACS
{
    private PlantLoops _plantLoops;

    public DistribuidorSolarACS(PlantLoops plantLoops)
    {
        _plantLoops = plantLoops;
    }
    private void Generar()
    {
        foreach (var plantLoop in _plantLoops.ACSPlantLoops)
        {
            SistemaACS ACS = new SistemaACS();
            foreach (var Equipment in plantLoop.SupplyEquipment.Concat(plantLoop.DemandEquipment))
            {
                // This is a case-insensitive substring test, so any component type that contains
                // "SolarCollector:" anywhere sets the flag.
                if (Equipment.Type.IndexOf("SolarCollector:", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ACS.TieneSolar = true;
                }
            }

            // An empty demand side compares 0 with 0, so a loop with no demand equipment is also
            // marked SoloACS.
            if (plantLoop.DemandEquipment.Where(equipment =>
                    string.Equals(equipment.Type, "WaterUse:Connections", StringComparison.OrdinalIgnoreCase)).Count() ==
                plantLoop.DemandEquipment.Count())
            {
                ACS.SoloACS = true;
            }
        }
    }
}

internal class SistemaACS
{
    public bool TieneSolar { get; set; }
    public bool SoloACS { get; set; }
    public List<string> EquiposACS { get; set; }
}
