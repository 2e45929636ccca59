using System.Linq;
using OBRAVAN.Reporting.Resultados;
using EpNet;
using EpNet.Results;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    /// <summary>
    /// Seasonal efficiency is heating delivered over fuel used, both RunPeriod totals; throws if
    /// either is missing.
    /// </summary>
    internal static class FuelCoilHelper
    {
        internal static void FuelCoil(RecopiladorDatosSistemas recopilador)
        {
            var consumptions = recopilador.Eso.Results.Where(r => r.ReportType.EqualsIgnoreCase("Heating Coil Heating Energy") && r.Frequency == Frequencies.RunPeriod);
            var coils = recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Coil:Heating:Fuel"));
            foreach (var coil in coils)
            {
                var name = coil[0].Value;
                var fuel = coil[2].Value;
                var heatConsumption = recopilador.Eso.Results.First(r => r.ReportType.EqualsIgnoreCase("Heating Coil " + fuel + " Energy") && r.Frequency == Frequencies.RunPeriod && r.Component.EqualsIgnoreCase(name)).First();
                var recuperacionCaloe = consumptions.First(x => x.Component.EqualsIgnoreCase(name)).First();
                recopilador.RendimientosEstacionales.Add(name,
                    heatConsumption == 0 ? 0 : 100 * recuperacionCaloe / heatConsumption);
                // Field 3 is read as a fraction and stored as a percentage.
                recopilador.RendimientosNominales.Add(name, 100 * coil[3].Number);
            }
        }
    }
}
