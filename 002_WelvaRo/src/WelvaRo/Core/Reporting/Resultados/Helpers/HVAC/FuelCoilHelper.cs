/*
 * Gives fuel-fired heating coils a seasonal efficiency from annual heat output over annual fuel
 * energy, and a nominal efficiency from field 3. Both are in percent and keyed by coil name.
 */
using System.Linq;
using OBRAVAN.Reporting.Resultados;
using EpNet;
using EpNet.Results;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    internal static class FuelCoilHelper
    {
        internal static void FuelCoil(RecopiladorDatosSistemas recopilador)
        {
            var heatOutputs = recopilador.Eso.Results.Where(r => r.ReportType.EqualsIgnoreCase("Heating Coil Heating Energy") && r.Frequency == Frequencies.RunPeriod);
            var coils = recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Coil:Heating:Fuel"));
            foreach (var coil in coils)
            {
                var name = coil[0].Value;
                var fuel = coil[2].Value;
                // Field 2 is used as the fuel in the variable name, matching the RunPeriod request
                // AnnualHelper builds from the same field. First throws if that series is absent.
                var fuelConsumption = recopilador.Eso.Results.First(r => r.ReportType.EqualsIgnoreCase("Heating Coil " + fuel + " Energy") && r.Frequency == Frequencies.RunPeriod && r.Component.EqualsIgnoreCase(name)).First();
                var heatOutput = heatOutputs.First(x => x.Component.EqualsIgnoreCase(name)).First();
                // For example, 850 kWh of heat from 1000 kWh of fuel gives 85. Zero fuel gives 0.
                recopilador.RendimientosEstacionales.Add(name,
                    fuelConsumption == 0 ? 0 : 100 * heatOutput / fuelConsumption);
                // Field 3 is read as a fraction, so 0.8 becomes 80.
                recopilador.RendimientosNominales.Add(name, 100 * coil[3].Number);
            }
        }
    }
}
