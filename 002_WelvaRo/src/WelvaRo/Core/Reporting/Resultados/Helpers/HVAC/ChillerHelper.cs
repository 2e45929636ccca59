/*
 * Computes efficiencies for chillers and registers them as cooling generators. Both methods take
 * run-period totals for evaporator cooling and for the energy driving the chiller, divide one by
 * the other, and record the ratio in percent under the chiller name. The Generador built next
 * reads those entries back. Electric chillers take their nominal value from the COP fields, while
 * absorption chillers reuse the seasonal ratio as nominal.
 */
using OBRAVAN.Reporting.Resultados;
using EpNet;
using EpNet.Results;
using System.Collections.Generic;
using System.Linq;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    internal class ChillerHelper
    {
        internal static void Chiller(RecopiladorDatosSistemas recopilador)
        {
            // The prefix match includes every class beginning with Chiller:Electric, variants
            // included.
            var chillers = recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Chiller:Electric"));
            if (!chillers.Any())
                return;
            // RunPeriod series hold a single annual value, which the First() call on a series
            // below takes as the total.
            IEnumerable<ResultSet> coolings = recopilador.Eso.Results.Where(r => r.ReportType.EqualsIgnoreCase("Chiller Evaporator Cooling Energy") && r.Frequency == Frequencies.RunPeriod);
            IEnumerable<ResultSet> consumptions = recopilador.Eso.Results.Where(r => r.ReportType.EqualsIgnoreCase("Chiller Electricity Energy") && r.Frequency == Frequencies.RunPeriod);
            foreach (var chiller in chillers)
            {
                var name = chiller[0].Value;
                // First throws when no series exists for this chiller, so both annual outputs must
                // exist for every matched chiller.
                var cooling = coolings.First(x => x.Component.EqualsIgnoreCase(name)).First();
                var consumption = consumptions.First(x => x.Component.EqualsIgnoreCase(name)).First();
                // For example, 3000 kWh of cooling over 1000 kWh of electricity gives 300. Zero
                // consumption records 0.
                recopilador.RendimientosEstacionales.Add(name,
                    100 * (consumption == 0 ? 0 : cooling / consumption));
                // Reference COP is used when its lookup is not null; otherwise Nominal COP is
                // used. A COP of 3.2 is stored as 320.
                recopilador.RendimientosNominales.Add(name, 100 * (chiller["Reference COP"] ?? chiller["Nominal COP"]).Number);
                recopilador.GeneradoresDeRefrigeracion.Add(new Informes.Xml.InstalacionesTermicas.Generador
                {
                    Nombre = name,
                    Tipo = IdfClassTranslator.Translate(chiller),
                    VectorEnergetico = recopilador.MeterToVector("Electricity"),
                    PotenciaNominal = recopilador.Potencias[name],
                    RendimientoEstacional = recopilador.RendimientosEstacionales[name],
                    RendimientoNominal = recopilador.RendimientosNominales[name],
                    ModoDeObtencion = "Usuario"
                });
            }
        }

        internal static void AbsorptionChiller(RecopiladorDatosSistemas recopilador)
        {
            // This prefix also matches Chiller:Absorption:Indirect.
            var chillers = recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Chiller:Absorption"));
            if (!chillers.Any())
                return;
            IEnumerable<ResultSet> coolings = recopilador.Eso.Results.Where(r => r.ReportType.EqualsIgnoreCase("Chiller Evaporator Cooling Energy") && r.Frequency == Frequencies.RunPeriod);

            foreach (var chiller in chillers)
            {
                var name = chiller[0].Value;
                // Any heat source other than HotWater (compared ignoring case) is treated as
                // steam. HotWater maps to the spaced form Hot Water used in the variable name.
                var heatSourceType = chiller["Generator Heat Source Type"].Value;
                var fuel = "Steam";
                if (heatSourceType.EqualsIgnoreCase("HotWater"))
                    fuel = "Hot Water";
                // The variable name is built from the chiller's source, for example Chiller Source
                // Hot Water Energy. Both First calls throw if that annual series for this chiller
                // is absent.
                var consumption = recopilador.Eso.Results.Where(r => r.ReportType.EqualsIgnoreCase("Chiller Source " + fuel + " Energy") && r.Frequency == Frequencies.RunPeriod && r.Component.EqualsIgnoreCase(name)).First().First();

                var cooling = coolings.First(x => x.Component.EqualsIgnoreCase(name)).First();
                recopilador.RendimientosEstacionales.Add(name,
                    100 * (consumption == 0 ? 0 : cooling / consumption));
                // No separate nominal field is read, so the nominal efficiency equals the seasonal
                // ratio.
                recopilador.RendimientosNominales.Add(name,
                    100 * (consumption == 0 ? 0 : cooling / consumption));
                // The vector is resolved from EnergyTransfer for both steam and hot water sources.
                recopilador.GeneradoresDeRefrigeracion.Add(new()
                {
                    Nombre = name,
                    Tipo = IdfClassTranslator.Translate(chiller),
                    VectorEnergetico = recopilador.MeterToVector("EnergyTransfer"),
                    PotenciaNominal = recopilador.Potencias[name],
                    RendimientoEstacional = recopilador.RendimientosEstacionales[name],
                    RendimientoNominal = recopilador.RendimientosNominales[name],
                    ModoDeObtencion = "Usuario"
                });
            }
        }
    }
}
