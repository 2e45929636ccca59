/*
 * Registers every water-to-water heat pump in the IDF as a heating or cooling generator in the
 * shared collector. For each unit it finds the monthly load-side heat and electricity series in
 * the ESO results by component name. It turns their annual totals into a seasonal percentage and
 * stores that with a nominal percentage, a consumption entry and a Generador. Heating units also
 * feed AddMedioambiente. The nominal power is read from recopilador.Potencias, so that dictionary
 * must already hold each unit's name.
 */
using OBRAVAN.Reporting.Resultados;
using OBRAVAN.Reporting.Resultados.Components;
using EpNet;
using EpNet.Results;
using static Informes.Xml.InstalacionesTermicas;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    /// <summary>
    /// Bombas de calor de agua a agua
    /// </summary>
    static class HeatPumpHelper
    {
        /// <summary>
        /// Bombas de calor de agua a agua
        /// </summary>
        /// <param name="recopilador"></param>
        internal static void HeatPump(RecopiladorDatosSistemas recopilador)
        {
            // Matches every class with this prefix, so heating and cooling variants both pass
            // here; the branch at the end of the loop splits them.
            var heatPump = recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("HeatPump:WaterToWater:"));

            if (!heatPump.Any())
                return;

            IEnumerable<ResultSet> result = recopilador.Eso.Results.Where(r =>
                r.ReportType.EqualsIgnoreCase("Heat Pump Load Side Heat Transfer Energy")
                && r.Frequency == Frequencies.Monthly);

            var electricity = recopilador.Eso.Results.Where(r =>
                r.ReportType.EqualsIgnoreCase("Heat Pump Electricity Energy")
                && r.Frequency == Frequencies.Monthly);

            foreach (var monoblocHP in heatPump)
            {
                var name = monoblocHP[0].Value; //Name
                // First throws if the ESO has no monthly series for this name, so each heat pump
                // needs both output variables reported monthly.
                var calor = result.First(x => x.Component.EqualsIgnoreCase(name));
                var electricidad = electricity.First(x => x.Component.EqualsIgnoreCase(name));
                double calorAnual = calor.Total();
                double electricidadAnual = electricidad.Total();
                // Zero electricity gives 0 instead of dividing; e.g. 12000 heat over 4000
                // electricity gives 3, stored as 300.
                double yield = electricidadAnual == 0 ? 0 : calorAnual / electricidadAnual;
                var estacional = 100 * yield;

                recopilador.RendimientosEstacionales.Add(name, estacional);
                // Field 7 over field 8, times 100, gives the nominal percentage; Dictionary.Add
                // throws if the name already has an entry.
                recopilador.RendimientosNominales.Add(name, 100 * monoblocHP[7].Number / monoblocHP[8].Number);

                recopilador.ConsumosCalor.Add(new Consumption(name, electricidad, calor));

                // Generador de calefacción/refrigeración
                Generador genElec = new Generador();
                genElec.ConsumoMensual = electricidad;
                genElec.DemandaMensual = calor;
                genElec.Nombre = name;
                genElec.Tipo = IdfClassTranslator.Translate(monoblocHP);
                genElec.RendimientoNominal = recopilador.RendimientosNominales[name];
                genElec.RendimientoEstacional = recopilador.RendimientosEstacionales[name];
                genElec.VectorEnergetico = recopilador.MeterToVector("Electricity");
                genElec.ModoDeObtencion = "Usuario";


                // Classes whose name contains Heating go to heating generators and environment
                // energy; every other matched class is treated as cooling.
                if (monoblocHP.IdfClass.IndexOf("Heating", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    genElec.PotenciaNominal = recopilador.Potencias[name];
                    recopilador.GeneradoresDeCalefaccion.Add(genElec);
                    recopilador.AddMedioambiente(name, electricidad, calor);
                }
                else
                {
                    genElec.PotenciaNominal = recopilador.Potencias[name];
                    recopilador.GeneradoresDeRefrigeracion.Add(genElec);
                }
            }
        }

    }
}
