/*
 * Runs the hot-water reporting steps in a fixed order, all sharing one recopilador. It builds
 * plant loops from its Idf, stores tank types on it, computes unmet demand and consumption, splits
 * solar output, and runs the heater, heat pump and pump steps. Tank types must be stored first,
 * because the final distribution step looks tanks up in that list and throws if one is missing.
 */
using OBRAVAN.Reporting.Resultados;
using static Informes.Xml.EnergiasRenovables;
using System.Collections.Generic;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.ACS.Manager;

internal class DWHManager
{
    private PlantLoops _plantLoops;
    private List<TipoTanque> _tiposTanque = new List<TipoTanque>();

    internal void Procesar(RecopiladorDatosSistemas recopilador)
    {
        var idf = recopilador.Idf;
        _plantLoops = new(idf);
        var generador = new GeneradorTiposDeTanque();
        recopilador.TiposDeTanque = generador.GenerarTiposDeTanque(_plantLoops);
        var generadorDemanda = new GeneradorDemandaACS();
        // Both values are held for the last step, which adds them to the hot-water totals when the
        // unmet demand is above zero.
        var (demandaInsatisfechakWh, consumoInsatisfechokWh) = generadorDemanda.CalcularDemandaACS60CYDemandaInsatisfechakWh(idf, recopilador);
        var generadorSolar = new GeneradorACSyCalefaccionSolar();
        generadorSolar.GenerarProduccionSolar(_plantLoops, recopilador.Idf, recopilador.Eso);
        HVAC.WaterHeatersHelper.WaterHeater(recopilador);
        HVAC.WaterHeatPumpHelper.WaterHeatPump(recopilador);
        var generadorbombas = new GeneradorTanquesYMedioambienteBombas();
        generadorbombas.GenerarTanquesYMedioambienteBombas(recopilador);
        var distribuidor = new DistribuidorConsumosACSCalefaccion();
        distribuidor.DistribuirConsumosACSCalefaccion(recopilador, _plantLoops, demandaInsatisfechakWh, consumoInsatisfechokWh);
    }

}
