/*
 * Treats micro-turbine and combustion-engine generators as combined heat and power units. Monthly
 * series for produced AC electricity, produced thermal energy and fuel energy on a higher heating
 * value basis are matched to each generator by name. Thermal efficiency is recovered heat over
 * fuel and is recorded as both seasonal and nominal. Units that recover heat become heating
 * generators with a power scaled from their electric rating. Each such unit adds its electricity
 * to the renewable electric list, and units whose vector contains BIO are also added to the
 * thermal list.
 */
using System.Collections.Generic;
using System.Linq;
using OBRAVAN.Reporting.Resultados;
using OBRAVAN.Reporting.Resultados.Components;
using EpNet;
using EpNet.Results;
using static Informes.Xml.EnergiasRenovables;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    internal static class CogeneracionHelper
    {
        internal static void Cogeneracion(RecopiladorDatosSistemas recopilador)
        {
            // The indexer collects objects of both classes in one sequence.
            var cogenerators = recopilador.Idf[
            "Generator:MicroTurbine",
            "Generator:InternalCombustionEngine"];
            if (!cogenerators.Any())
                return;
            IEnumerable<ResultSet> electricity = recopilador.Eso["Generator Produced AC Electricity Energy"].GetMonthly();
            IEnumerable<ResultSet> heat = recopilador.Eso["Generator Produced Thermal Energy"].GetMonthly();
            IEnumerable<ResultSet> demands = recopilador.Eso["Generator Fuel HHV Basis Energy"].GetMonthly();

            foreach (var cogenerator in cogenerators)
            {
                var name = cogenerator.Name;
                var recoveredHeat = heat.FirstOrDefault(x => x.Component.EqualsIgnoreCase(name));
                // The fuel and electricity series are required, and First throws if either is
                // missing. Only a missing thermal series is tolerated.
                var demand = demands.First(x => x.Component.EqualsIgnoreCase(name));
                var electric = electricity.First(x => x.Component.EqualsIgnoreCase(name));
                if (recoveredHeat is null)
                    recoveredHeat = demand * 0;
                var recovery = recoveredHeat.Total();
                var demandTotal = demand.Total();
                // For example, 400 kWh recovered from 1000 kWh of fuel gives 40. Zero fuel gives
                // 0.
                var thermalEfficiency = 100 * (demandTotal == 0 ? 0 : recovery / demandTotal);
                recopilador.RendimientosEstacionales.Add(name, thermalEfficiency);
                recopilador.RendimientosNominales.Add(name, thermalEfficiency);

                var fuel = (string)cogenerator["Fuel Type"];
                // Argument order matches BoilerHelper: fuel demand is the consumption and
                // recovered heat is the delivered output.
                recopilador.ConsumosCalor.Add(new(name, demand, recoveredHeat, fuel));

                var generador = new Informes.Xml.InstalacionesTermicas.Generador
                {
                    Nombre = name,
                    Tipo = IdfClassTranslator.Translate(cogenerator),
                    RendimientoNominal = recopilador.RendimientosNominales[name],
                    RendimientoEstacional = recopilador.RendimientosEstacionales[name],
                    VectorEnergetico = recopilador.MeterToVector(fuel),
                    ModoDeObtencion = "Usuario"
                };

                // Units without recovered heat keep their efficiencies and heat record but get no
                // generator or renewable entries.
                if (recovery > 0)
                {
                    double electricPower = cogenerator[1].Number;
                    // Field 1 is taken as the electric rating and scaled by heat per unit of
                    // electricity. A rating of 50 with 200 kWh of heat and 100 kWh of electricity
                    // gives 100.
                    generador.PotenciaNominal = electricPower * recovery / electric.Total();
                    recopilador.GeneradoresDeCalefaccion.Add(generador);

                    if (generador.VectorEnergetico.ToString().IndexOf("BIO", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (recovery > 0)
                        {
                            // Here the total fuel demand, not the recovered heat, is reported as
                            // heating consumption.
                            recopilador.EnergiasRenovables.Termica.Add(new SistemaTermica
                            {
                                Generador = generador,
                                ConsumoFinalACSKWh = 0,
                                ConsumoFinalCalefaccionKWh = demandTotal,
                                ConsumoFinalRefrigeracion = 0
                            });
                        }
                    }

                    // Every heat-recovering unit reports its whole electricity output as
                    // self-consumed, whatever its fuel.
                    recopilador.EnergiasRenovables.Electrica.Add(new SistemaElectrica
                    {
                        Nombre = generador.Nombre,
                        EnergiaGeneradaAutoconsumida = electric.Total()
                    });
                }
            }
        }
    }
}
