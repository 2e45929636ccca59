/*
 * Turns the tanks found in plant loops into TipoTanque entries. A loop whose name is among the hot
 * water loops contributes its first tank, with the hot water and heating flags derived from its
 * demand side, plus a solar tank if one exists. Any other loop contributes its first tank as
 * heating only. A loop with no matching tank adds nothing.
 */
using OBRAVAN.Reporting.Resultados;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.ACS.Manager;

internal class GeneradorTiposDeTanque
{
    public List<TipoTanque> GenerarTiposDeTanque(PlantLoops plantLoops)
    {
        // Loops are matched against the hot water set by name only, so any loop that shares a name
        // with a hot water loop is also processed as hot water.
        var nombresACSPlantLoops = plantLoops.ACSPlantLoops.Select(loop => loop.Name);
        var tiposDeTanque = new List<TipoTanque>();

        foreach (var loop in plantLoops.AllPlantLoops)
        {
            if (nombresACSPlantLoops.Contains(loop.Name))
            {
                ProcesarACSLoop(loop, tiposDeTanque);
            }
            else
            {
                ProcesarPlantLoopsNoACS(loop, tiposDeTanque);
            }
        }

        return tiposDeTanque;
    }
    
    private void ProcesarACSLoop(PlantLoop loop, List<TipoTanque> tiposTanque)
    {
        // Only the first matching supply-side tank is used; any further tanks in the same loop are
        // skipped.
        var tanqueAcsYCalefaccion = loop.SupplyEquipment.FirstOrDefault(x => x.EsTanqueAcsOCalefaccion);
        if (tanqueAcsYCalefaccion == null) return;

        IEnumerable<Component> conexionesDeAguasDeTanqueACS = loop.DemandEquipment.Where(equipment =>
            string.Equals(equipment.Type, "WaterUse:Connections", StringComparison.OrdinalIgnoreCase));

        var tipoDeTanque = new TipoTanque
        {
            Nombre = tanqueAcsYCalefaccion.Name,
            Connections = conexionesDeAguasDeTanqueACS.Select(c => c.Name),
            DaACS = loop.DemandEquipment.Any(),
            DaCalefaccion = (conexionesDeAguasDeTanqueACS.Count() < loop.DemandEquipment.Count())
        };

        tiposTanque.Add(tipoDeTanque);

        // The solar tank is only looked for after a main tank was found, because of the early
        // return above.
        var tanqueSolar = loop.SupplyEquipment.FirstOrDefault(t => t.EsTanqueSolar);
        if (tanqueSolar != null)
        {
            tiposTanque.Add(new TipoTanque
            {
                Nombre = tanqueSolar.Name, 
                EsSolar = true,
                DaACS = false, 
                DaCalefaccion = false, 
                EsBombaCalor = false 
            });
        }
    }

    private void ProcesarPlantLoopsNoACS(PlantLoop loop, List<TipoTanque> tiposTanque)
    {
        var tanqueCalefaccion = loop.SupplyEquipment.FirstOrDefault(equipment => equipment.EsTanqueAcsOCalefaccion);
        if (tanqueCalefaccion == null) return;

        tiposTanque.Add(new TipoTanque
        {
            Nombre = tanqueCalefaccion.Name, DaCalefaccion = true, DaACS = false
        });
    }
}
