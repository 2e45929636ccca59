/*
 * Registers district heating or district cooling supplies as generators through one shared
 * routine. The flag chooses the input class, the monthly output variable and the target list. Each
 * supply is taken as lossless, so both efficiencies are 100 and the same monthly series serves as
 * consumption and demand. This helper adds the nominal power itself from a tabular report row
 * before the Generador reads it back.
 */
using System.Collections.Generic;
using System.Linq;
using OBRAVAN.Reporting.Resultados;
using OBRAVAN.Reporting.Resultados.Components;
using EpNet;
using EpNet.Results;
using static Informes.Xml.InstalacionesTermicas;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    internal static class DistrictHelper
    {
        internal static void Cooling(RecopiladorDatosSistemas recopilador) => Recopilar(recopilador);
        internal static void Heating(RecopiladorDatosSistemas recopilador) => Recopilar(recopilador, true);

        static void Recopilar(RecopiladorDatosSistemas recopilador, bool heating = false)
        {
            var idfClassIdentifier = heating ? "DistrictHeating" : "DistrictCooling";
            var reportType = heating ? "District Heating Hot Water Energy" : "District Cooling Chilled Water Energy";
            var heaters = recopilador.Idf[idfClassIdentifier];
            if (!heaters.Any())
                return;
            IEnumerable<ResultSet> results = recopilador.Eso.Results.Where(r => r.ReportType.EqualsIgnoreCase(reportType) && r.Frequency == Frequencies.Monthly);
            foreach (var heater in heaters)
            {
                var name = heater.Name;
                // Throws if no monthly series exists for this supply name.
                var result = results.First(r => r.Component.EqualsIgnoreCase(name));
                recopilador.RendimientosEstacionales.Add(name, 100);
                recopilador.RendimientosNominales.Add(name, 100);
                // The table is fetched again on every iteration. Rows are matched to the supply by
                // column 0, ignoring case, and First throws when none matches.
                var rows = recopilador.Csv.GetTable(idfClassIdentifier, "").Rows;
                var row = rows.First(r => string.Equals(r[0], name, System.StringComparison.OrdinalIgnoreCase));
                // When the row has more than two cells, the third cell holds the power; otherwise
                // the second does. For example, a two-cell row uses row[1].
                if (row.Count > 2)
                    recopilador.Potencias.Add(name, row[2].ToNumber());
                else
                    recopilador.Potencias.Add(name, row[1].ToNumber());
                // The class identifier doubles as the fuel for the heat record and as the key
                // passed to MeterToVector.
                recopilador.ConsumosCalor.Add(new(name, result, result, idfClassIdentifier));

                var generador = new Generador
                {
                    ConsumoMensual = result,
                    DemandaMensual = result,
                    Nombre = name,
                    Tipo = IdfClassTranslator.Translate(heater),
                    PotenciaNominal = recopilador.Potencias[name],
                    RendimientoNominal = recopilador.RendimientosNominales[name],
                    RendimientoEstacional = recopilador.RendimientosEstacionales[name],
                    VectorEnergetico = recopilador.MeterToVector(idfClassIdentifier),
                    ModoDeObtencion = "Usuario"
                };
                if (heating)
                    recopilador.GeneradoresDeCalefaccion.Add(generador);
                else
                    recopilador.GeneradoresDeRefrigeracion.Add(generador);
            }
        }
    }
}
