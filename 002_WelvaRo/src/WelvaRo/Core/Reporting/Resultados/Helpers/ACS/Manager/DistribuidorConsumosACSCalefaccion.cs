using Calrovia;
using OBRAVAN.Reporting.Resultados;
using EpNet.Results;
using static Informes.Xml.EnergiasRenovables;
using static Informes.Xml.InstalacionesTermicas;
using System.Collections.Generic;
using System.Linq;
using Component = OBRAVAN.Reporting.Resultados.Component;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.ACS.Manager;

/// <summary>
/// Splits combined heating and hot-water (ACS) consumption by energy vector, per ACS plant loop,
/// and writes "ConsumoACS" and "ConsumoCalefaccion" result sets back into the ESO reader.
/// </summary>
internal class DistribuidorConsumosACSCalefaccion
{
    /// <summary>
    /// los masters meters 'ACS Plant Loop Hot Water Loop' y 'Heating Plant Loop Hot Water Loop' son demasiado agregados y no permiten separar la demanda de ACS de la
    /// demanda de calefacción. Por eso hay que desagregar por componente, usando los componentes de tipo tanque como se hace en muchos otros métodos más adelante.
    /// </summary>
    internal void DistribuirConsumosACSCalefaccion(RecopiladorDatosSistemas recopilador, PlantLoops plantloops,  double demandaInsatisfecha, double consumoInsatisfecho)
    {
        EsoReader eso = recopilador.Eso;
        List<SistemaTermica> renovables = recopilador.EnergiasRenovables.Termica;
        List<TipoTanque> tiposTanque = recopilador.TiposDeTanque;
        double consumoACSTotal = 0;
        double demandaACSTotal = 0;
        // Starts as heating plus ACS consumption per vector; each loop's ACS share is subtracted
        // below, so what remains is treated as heating only.
        Dictionary<Vector, ResultSet> consumosCalefaccionYACSPorVectores = GenerarConsumoCalefaccionyAcsPorVectores(eso);
        var demandaACSmes = eso[ "Water Use Connections Plant Hot Water Energy"].GetMonthly().ToList();
        foreach (PlantLoop acsLoop in plantloops.ACSPlantLoops)
        {
            var tanqueACS = acsLoop.SupplyEquipment.FirstOrDefault(equipment => equipment.EsTanqueAcsOCalefaccion);
            if (tanqueACS != null)
            {
                // Tank lookup tries Nombre first and then NombreTanque, both ignoring case; if
                // neither matches, it throws.
                var tanqueInfo = tiposTanque.FirstOrDefault(t => string.Equals(t.Nombre, tanqueACS.Name, System.StringComparison.OrdinalIgnoreCase));
                if (tanqueInfo == null)
                {
                    tanqueInfo = tiposTanque.FirstOrDefault(t => string.Equals(t.NombreTanque, tanqueACS.Name, System.StringComparison.OrdinalIgnoreCase));
                }
                if (tanqueInfo == null)
                {
                    throw new System.Exception("No se ha encontrado el tipo de tanque " + tanqueACS.Name + " en la lista de tipos de tanque. Esto no debería suceder.");
                }
                Dictionary<Vector, ResultSet> consumoPorVectores = new();
                Dictionary<Vector, ResultSet> demandaPorVectores = new();
                List<Generador> generadoresLoop = CalcularConsumoYDemandaPorVectoresParaGeneradores(recopilador, acsLoop, consumoPorVectores, demandaPorVectores);
                // Runs after the generators so the tank's own fuel is added to the same per-vector
                // totals.
                CalcularConsumoYDemandaPorVectoresParaElTanque(tanqueInfo, consumoPorVectores, demandaPorVectores);
                ResultSet demandaACS = null;
                foreach (Component equipment in acsLoop.DemandEquipment)
                {
                    if (string.Equals(equipment.Type, "WaterUse:Connections", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // ResultSet starts null and is built up with +=; First throws if a
                        // WaterUse:Connections component has no monthly hot-water series.
                        demandaACS += demandaACSmes.First(c => string.Equals(c.Component, equipment.Name, System.StringComparison.OrdinalIgnoreCase));
                    }
                }
                var demandaTotal = demandaPorVectores.Values.Sum();
                Dictionary<Vector, ResultSet> proporcionDemandaACS = new();
                foreach (Vector vector in demandaPorVectores.Keys)
                {
                    // When total demand is zero no vector gets an entry, so no ACS consumption is
                    // split off for the loop below.
                    if (demandaTotal.Total() > 0)
                    {
                        // Splits the loop's ACS demand by each vector's share of supplied demand;
                        // e.g. vector demand 30 of 100 with ACS demand 50 gives 15.
                        var pct = demandaPorVectores[vector] / demandaTotal;
                        var valor = new ResultSet(demandaACS * pct, 1);
                        proporcionDemandaACS.Add(vector, valor);
                    }
                }
                demandaACSTotal += proporcionDemandaACS.Values.Sum().Total();
                // Consumption per unit of demand for each vector; e.g. consumption 40 over demand
                // 30 gives about 1.33, so an ACS demand of 15 becomes a consumption of 20.
                var vectores = consumoPorVectores.Where(kv => demandaPorVectores.ContainsKey(kv.Key)).ToDictionary(kv => kv.Key, kv => (kv.Value / demandaPorVectores[kv.Key]));
                Dictionary<Vector, ResultSet> consumoACSPorVectores = new();
                foreach (Vector vector in proporcionDemandaACS.Keys)
                {
                    var consumoACSporVector = proporcionDemandaACS[vector] * vectores[vector];
                    consumoACSPorVectores.Add(vector, consumoACSporVector);
                }
                var consumoACSloop = consumoACSPorVectores.Values.Sum().Total();
                foreach (Vector vector in consumoACSPorVectores.Keys)
                {
                    // The indexer throws if the vector is absent from the meter totals, so every
                    // loop vector must already appear in the Heating:/WaterSystems: meters.
                    consumosCalefaccionYACSPorVectores[vector] -= consumoACSPorVectores[vector];
                    eso.Add(consumoACSPorVectores[vector].SetReportType("ConsumoACS").SetComponent(MeterProvider.VectorToMeter(vector)));
                }
                consumoACSTotal += consumoACSloop;
                // Must run after consumoACSPorVectores is filled; vectors with no ACS consumption
                // are skipped inside.
                ActualizaRenovablesConBiomasa(Vector.BIOMASA, renovables, generadoresLoop, proporcionDemandaACS, consumoACSPorVectores);
                ActualizaRenovablesConBiomasa(Vector.BIOMASADENSIFICADA, renovables, generadoresLoop, proporcionDemandaACS, consumoACSPorVectores);
            }
        }
        // Runs before the unmet-demand addition below, so the biomass percentages are taken over
        // met ACS demand only.
        CalcularPorcentajeDemandaACSBiomasa(recopilador, demandaACSTotal, renovables);
        foreach (Vector key in consumosCalefaccionYACSPorVectores.Keys)
        {
            eso.Add(new ResultSet(consumosCalefaccionYACSPorVectores[key]) { ReportType = "ConsumoCalefaccion", Component = MeterProvider.VectorToMeter(key) });
        }
        var consumoCalefaccionTotal = consumosCalefaccionYACSPorVectores.Values.Sum().Total();
        // Unmet demand and consumption count toward the ACS totals only when unmet demand is
        // positive.
        if (demandaInsatisfecha > 0)
        {
            consumoACSTotal += consumoInsatisfecho;
            demandaACSTotal += demandaInsatisfecha;
        }
        foreach (SistemaTermica sistemaYaRecogidoEnPasosAnteriores in renovables)
        {
            if (sistemaYaRecogidoEnPasosAnteriores.Vector == Vector.BIOMASA
                || sistemaYaRecogidoEnPasosAnteriores.Vector == Vector.BIOMASADENSIFICADA)
            {
                // Biomass systems arrive with heating kWh that still include ACS, so ACS is
                // removed here before the percentages are taken.
                sistemaYaRecogidoEnPasosAnteriores.ConsumoFinalCalefaccionKWh -= sistemaYaRecogidoEnPasosAnteriores.ConsumoFinalACSKWh;
                // Percentages over building-wide totals; a zero total gives infinity or NaN under
                // double division.
                sistemaYaRecogidoEnPasosAnteriores.ConsumoFinalCalefaccion = 100 * sistemaYaRecogidoEnPasosAnteriores.ConsumoFinalCalefaccionKWh / consumoCalefaccionTotal;
                sistemaYaRecogidoEnPasosAnteriores.ConsumoFinalACS = 100 * sistemaYaRecogidoEnPasosAnteriores.ConsumoFinalACSKWh / consumoACSTotal;
                sistemaYaRecogidoEnPasosAnteriores.DemandaACS = 100 * sistemaYaRecogidoEnPasosAnteriores.DemandaACSKWh / demandaACSTotal;
            }
        }
    }
    /// <summary>
    /// Writes biomass and densified-biomass shares of total ACS demand as percentages; e.g. 200 kWh
    /// of 1000 gives 20.
    /// </summary>
    private static void CalcularPorcentajeDemandaACSBiomasa(RecopiladorDatosSistemas recopilador, double demandaACSTotal, List<SistemaTermica> renovables)
    {
        recopilador.CTE_DEMANDA_ACS_PCT_BIOMASA = 0;
        recopilador.CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA = 0;
        foreach (SistemaTermica renovable in renovables)
        {
            if (renovable.Vector == Vector.BIOMASA)
            {
                recopilador.CTE_DEMANDA_ACS_PCT_BIOMASA += renovable.DemandaACSKWh;
            }
            else if (renovable.Vector == Vector.BIOMASADENSIFICADA)
            {
                recopilador.CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA += renovable.DemandaACSKWh;
            }
        }
        // Dividing by total/100 turns kWh into a percentage; a zero total gives NaN or infinity.
        recopilador.CTE_DEMANDA_ACS_PCT_BIOMASA /= demandaACSTotal / 100;
        recopilador.CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA /= demandaACSTotal / 100;
    }

    /// <summary>
    /// Esta función se utiliza para actualizar los valores de demanda y consumo de ACS para los sistemas renovables de biomasa.
    /// Calcula la proporción de demanda y consumo de ACS para cada generador y actualiza los valores correspondientes en los sistemas renovables.
    /// </summary>
    /// <param name="vector">El vector de biomasa para el cual se actualizan los valores de demanda y consumo de ACS.</param>
    /// <param name="renovables">La lista de sistemas renovables.</param>
    /// <param name="generadoresLoop">La lista de generadores del bucle.</param>
    /// <param name="demandaACSPorVectores">Un diccionario que contiene la demanda de ACS para cada vector.</param>
    /// <param name="consumoACSPorVectores">Un diccionario que contiene el consumo de ACS para cada vector.</param>
    private static void ActualizaRenovablesConBiomasa(Vector vector, List<SistemaTermica> renovables, List<Generador> generadoresLoop, Dictionary<Vector, ResultSet> demandaACSPorVectores, Dictionary<Vector, ResultSet> consumoACSPorVectores)
    {
        // Spreads the vector's ACS demand and consumption across the renewable systems of that
        // vector, in proportion to each generator's total demand and consumption.
        if (consumoACSPorVectores.Keys.Contains(vector))
        {
            List<Generador> generadoresConVector = generadoresLoop.Where(g => g.VectorEnergetico == vector).ToList();
            var demandaGeneradores = generadoresConVector.Sum(g => g.DemandaTotal);
            var consumoGeneradores = generadoresConVector.Sum(g => g.ConsumoTotal);
            foreach (SistemaTermica renovable in renovables.Where(r => r.Vector == vector))
            {
                if (generadoresConVector.Contains(renovable.Generador))
                {
                    // A system counts only if both its generator object and its name are among the
                    // loop's generators with that vector.
                    if (generadoresConVector.Select(g => g.Nombre).Contains(renovable.Nombre))
                    {
                        renovable.DemandaACSKWh += demandaACSPorVectores[vector].Total() * renovable.Generador.DemandaTotal / demandaGeneradores;
                        renovable.ConsumoFinalACSKWh += consumoACSPorVectores[vector].Total() * renovable.Generador.ConsumoTotal / consumoGeneradores;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Combina el consumo de calefacción y el consumo de ACS para cada vector energético.
    /// </summary>
    /// <param name="eso">Objeto EsoReader que contiene los datos de consumo y demanda de ACS.</param>
    /// <returns>Diccionario que contiene el consumo de calefacción y ACS para cada vector energético.</returns>
    private static Dictionary<Vector, ResultSet> GenerarConsumoCalefaccionyAcsPorVectores(EsoReader eso)
    {
        var resultados = GenerarConsumoFinalCalefaccionPorVectores(eso);
        resultados = AnadirConsumoFinalACSPorVectores(eso, resultados);
        return resultados;
    }

    /// <summary>
    /// Anade el consumo final de ACS por vectores a los resultados existentes.
    /// </summary>
    /// <param name="eso">EsoReader: objeto que contiene los datos de consumo final y demanda final de ACS.</param>
    /// <param name="resultados">Diccionario: diccionario donde se almacenan los resultados.</param>
    /// <returns>Diccionario: diccionario actualizado con los resultados de los vectores.</returns>
    private static Dictionary<Vector, ResultSet> AnadirConsumoFinalACSPorVectores(EsoReader eso, Dictionary<Vector, ResultSet> resultados)
    {
        // Adds only the listed fuel meters, so WaterSystems: meters for other quantities are left
        // out of the totals.
        var consumoFinalACSVectores = eso["WaterSystems:*"].GetMonthly();
        if (consumoFinalACSVectores.Any())
        {
            HashSet<string> metersValidos = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
            {
                "Electricity", "NaturalGas", "FuelOilNo1", "FuelOilNo2", "Coal", "Gasoline", "Propane", "Diesel", "OtherFuel1", "OtherFuel2",
                "DistrictHeating", "DistrictCooling",
            };

            foreach (var consumo in consumoFinalACSVectores)
            {
                string meter = consumo.ReportType.Replace("WaterSystems:", "");
                if (metersValidos.Contains(meter))
                {
                    var vector = MeterProvider.GetVectorFromMeterResult(consumo.ReportType);
                    if (!resultados.ContainsKey(vector))
                    {
                        resultados.Add(vector, consumo);
                    }
                    else
                    {
                        resultados[vector] += consumo;
                    }
                }
            }
        }
        return resultados;
    }

    private static Dictionary<Vector, ResultSet> GenerarConsumoFinalCalefaccionPorVectores(EsoReader eso)
    {
        // Crear un diccionario para almacenar los vectores y los resultados asociados
        Dictionary<Vector, ResultSet> resultados = new();

        // Obtener los resultados de consumo final mensual en calefacción
        var consumoFinalCalefaccion = eso["Heating:*"].GetMonthly();

        // Calcular el consumo de los sistemas ideales
        var desequilibrioIdealLoads = eso["Zone Ideal Loads Supply Air Total Heating Energy"].GetMonthly();

        // Calcular el consumo de las redes urbanas
        var consumoMensualPlantRedUrbana = eso["District Heating Hot Water Energy"].GetMonthly();

        // Recorrer los resultados de consumo final mensual y agregar los vectores y resultados al diccionario
        foreach (var consumo in consumoFinalCalefaccion)
        {
            // District heating is left out of the Heating: meters because it is taken instead from
            // the plant district-heating series below as RED1.
            if (!consumo.ReportType.Replace("Heating:", "").Equals("DistrictHeating", System.StringComparison.OrdinalIgnoreCase))
            {
                var vector = MeterProvider.GetVectorFromMeterResult(consumo.ReportType);
                if (!resultados.ContainsKey(vector))
                {
                    resultados.Add(vector, consumo);
                }
                else
                {
                    resultados[vector] += consumo;
                }
            }
        }

        // Agregar el consumo de los sistemas ideales a los resultados
        if (desequilibrioIdealLoads.Any())
        {
            var vector = OBRAVAN.Global.Instance.VectorSuplementarioCalor;
            if (!resultados.ContainsKey(vector))
            {
                // Ideal-load heating is turned into consumption by dividing by the supplementary
                // seasonal efficiency and is charged to the supplementary heat vector.
                resultados.Add(vector, desequilibrioIdealLoads.Sum() / OBRAVAN.Global.Instance.RtoEstacionalSuplementarioCalor);
            }
            else
            {
                resultados[vector] += desequilibrioIdealLoads.Sum() / OBRAVAN.Global.Instance.RtoEstacionalSuplementarioCalor;
            }
        }

        // Agregar el consumo de redes urbanas a los resultados
        if (consumoMensualPlantRedUrbana.Any())
        {
            var vector = Vector.RED1;
            if (!resultados.ContainsKey(vector))
            {
                resultados.Add(vector, consumoMensualPlantRedUrbana.Sum());
            }
            else
            {
                resultados[vector] += consumoMensualPlantRedUrbana.Sum();
            }
        }
        return resultados;
    }

    /// <summary>
    /// The tank adds to the totals only if its monthly consumption sums to more than zero; its fuel
    /// name maps to a vector through MeterToVector.
    /// </summary>
    private static void CalcularConsumoYDemandaPorVectoresParaElTanque(TipoTanque tanque, Dictionary<Vector, ResultSet> consumoPorVectores, Dictionary<Vector, ResultSet> demandaPorVectores)
    {
        var vector = MeterProvider.MeterToVector(tanque.Fuel);
        if (tanque.ConsumoMensual.Total() > 0)
        {
            if (!consumoPorVectores.ContainsKey(vector))
            {
                consumoPorVectores.Add(vector, tanque.ConsumoMensual);
            }
            else
            {
                consumoPorVectores[vector] += tanque.ConsumoMensual;
            }
            if (!demandaPorVectores.ContainsKey(vector))
            {
                demandaPorVectores.Add(vector, tanque.DemandaMensual);
            }
            else
            {
                demandaPorVectores[vector] += tanque.DemandaMensual;
            }
        }
    }
    /// <summary>
    /// Calcula el consumo y la demanda por vectores para los generadores de un loop de ACS.
    /// </summary>
    /// <param name="recopilador">Objeto RecopiladorDatosSistemas que contiene los datos de los sistemas.</param>
    /// <param name="acsLoop">Objeto PlantLoop que representa el loop de ACS.</param>
    /// <param name="consumoPorVectores">Diccionario que almacena el consumo por vectores.</param>
    /// <param name="demandaPorVectores">Diccionario que almacena la demanda por vectores.</param>
    /// <returns>Lista de generadores que tienen consumo total mayor a cero.</returns>
    private List<Generador> CalcularConsumoYDemandaPorVectoresParaGeneradores(RecopiladorDatosSistemas recopilador, PlantLoop acsLoop, Dictionary<Vector, ResultSet> consumoPorVectores, Dictionary<Vector, ResultSet> demandaPorVectores)
    {
        // Only supply equipment whose name matches a heating generator, ignoring case, is counted.
        List<Generador> generadoresEnLoop = new();
        List<Generador> generadoresConConsumo = new();

        // Recopilar los generadores en el loop
        foreach (Component equipment in acsLoop.SupplyEquipment)
        {
            var generador = recopilador.GeneradoresDeCalefaccion.FirstOrDefault(g => string.Equals(g.Nombre, equipment.Name, System.StringComparison.OrdinalIgnoreCase));
            if (generador != null)
            {
                generadoresEnLoop.Add(generador);
            }
        }

        // Acumular el consumo y la demanda de los generadores con consumo
        foreach (Generador generador in generadoresEnLoop)
        {
            // Generators with zero total consumption add nothing and are not returned, so they get
            // no biomass share. Tanks carry no consumption of their own here: the tank step adds it.
            if (generador.ConsumoMensual != null && generador.ConsumoTotal > 0)
            {
                if (!consumoPorVectores.ContainsKey(generador.VectorEnergetico))
                {
                    consumoPorVectores.Add(generador.VectorEnergetico, generador.ConsumoMensual);
                }
                else
                {
                    consumoPorVectores[generador.VectorEnergetico] += generador.ConsumoMensual;
                }
                if (!demandaPorVectores.ContainsKey(generador.VectorEnergetico))
                {
                    demandaPorVectores.Add(generador.VectorEnergetico, generador.DemandaMensual);
                }
                else
                {
                    demandaPorVectores[generador.VectorEnergetico] += generador.DemandaMensual;
                }
                generadoresConConsumo.Add(generador);
            }
        }
        return generadoresConConsumo;
    }
}
