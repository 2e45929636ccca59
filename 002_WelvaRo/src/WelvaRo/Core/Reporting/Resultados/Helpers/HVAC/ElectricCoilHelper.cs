/*
 * Records efficiencies for electric heating coils from the input alone, reading field 2 as a
 * fraction for both the seasonal and the nominal value. No results or generators are involved.
 */
using System.Linq;
using OBRAVAN.Reporting.Resultados;
using EpNet;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    internal class ElectricCoilHelper
    {
        internal static void ElectricCoil(RecopiladorDatosSistemas recopilador)
        {
            var coils = recopilador.Idf.Where(x => x.IdfClass.EqualsIgnoreCase("Coil:Heating:Electric"));
            foreach (var coil in coils)
            {
                var name = coil[0].Value;
                // For example, a value of 1 becomes 100.
                double efficiency = coil[2].Number;
                recopilador.RendimientosEstacionales.Add(name, 100 * efficiency);
                recopilador.RendimientosNominales.Add(name, 100 * efficiency);
            }
        }
    }
}
