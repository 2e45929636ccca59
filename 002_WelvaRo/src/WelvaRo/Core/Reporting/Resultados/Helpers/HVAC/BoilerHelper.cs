/*
 * Registers each boiler in the simulation input as a heating generator. For every object whose
 * class starts with Boiler, it pairs the monthly Boiler Heating Energy series with that boiler's
 * monthly fuel energy series and stores seasonal and nominal efficiencies under the boiler name.
 * It then builds a Generador that reads those entries back. When the energy vector's text contains
 * BIO, it also adds a renewable thermal system.
 */
using System.Linq;
using OBRAVAN.Reporting.Resultados;
using EpNet;
using EpNet.Results;
using static Informes.Xml.EnergiasRenovables;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    internal class BoilerHelper
    {
        internal void Boiler(RecopiladorDatosSistemas recopilador)
        {
            var boilers = recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Boiler"));
            if (!boilers.Any())
                return;
            // Materialised once so that every boiler searches the same list of monthly
            // delivered-heat series, matched later by component name.
            var boilerDemands = recopilador.Eso["Boiler Heating Energy"].GetMonthly().ToList();
            foreach (var boiler in boilers)
            {
                var name = boiler[0].Value;
                var fuel = boiler[1].Value;
                // Field 1 is used as the fuel, so the variable name becomes, for example, Boiler
                // Electricity Energy. A boiler with no matching monthly series is skipped and
                // nothing is recorded for it.
                var boilerConsumption = recopilador.Eso["Boiler " + fuel + " Energy"].FirstMonthly(r => r.EqualsIgnoreCase(name));
                if (boilerConsumption is null)
                    continue;
                var boilerDemand = boilerDemands.FirstOrDefault(x => x.Component.EqualsIgnoreCase(name));
                // A missing delivered-heat series also skips the boiler, before any dictionary
                // entry is written.
                if (boilerDemand is null)
                    continue;
                double consumption = boilerConsumption.Total();
                double demand = boilerDemand.Total();
                // Seasonal efficiency in percent: 900 kWh delivered over 1000 kWh of fuel gives
                // 90. Zero fuel gives 0 instead of dividing by zero.
                recopilador.RendimientosEstacionales.Add(name, 
                    consumption == 0 ? 0 : 100 * demand / consumption);
                recopilador.ConsumosCalor.Add(new(name, boilerConsumption, boilerDemand, fuel));
                // Field 3 is read as a fraction and scaled to percent, so 0.92 becomes 92.
                recopilador.RendimientosNominales.Add(name, 100 * boiler[3].Number);

                // The initializer reads back the dictionary entries written just above. Potencias
                // must already hold an entry for this boiler name.
                var generador = new Informes.Xml.InstalacionesTermicas.Generador
                {
                    ConsumoMensual = boilerConsumption,
                    DemandaMensual = boilerDemand,
                    Nombre = name,
                    Tipo = IdfClassTranslator.Translate(boiler),
                    PotenciaNominal = recopilador.Potencias[name],
                    RendimientoNominal = recopilador.RendimientosNominales[name],
                    RendimientoEstacional = recopilador.RendimientosEstacionales[name],
                    VectorEnergetico = recopilador.MeterToVector(fuel),
                    ModoDeObtencion = "Usuario"
                };
                recopilador.GeneradoresDeCalefaccion.Add(generador);

                // The text match ignores case. Only boilers with nonzero fuel use count as
                // renewable, and all of their fuel consumption is assigned to space heating.
                if (generador.VectorEnergetico.ToString().IndexOf("BIO", System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (consumption != 0)
                    {
                        recopilador.EnergiasRenovables.Termica.Add(new SistemaTermica
                        {
                            Generador = generador,
                            ConsumoFinalACSKWh = 0,
                            ConsumoFinalCalefaccionKWh = consumption,
                            ConsumoFinalRefrigeracion = 0
                        });
                    }
                }
            }
        }
    }
}
