/*
 * Rewrites the output requests of a simulation input. Insert stores the reader in a static
 * property shared by the private steps, then runs them in a fixed order. Outside debug mode, it
 * removes every object whose class starts with Output, then adds a DXF drawing request and a fixed
 * set of tables. In debug mode, it keeps existing requests and edits or completes them. The
 * annual, monthly, meter and timestep helpers then append their requests in both modes.
 */
using WelvaRo.Core.Reporting.Resultados.Helpers.Results;
using EpNet;
using System.Linq;

namespace WelvaRo.Core.Reporting.Resultados.Helpers
{
    public static class ResultInserter
    {
        /// <summary>
        /// Because the property is static, the reader passed to the most recent Insert call is the
        /// one the private steps use.
        /// </summary>
        static IdfReader Idf { get; set; }
        public static void Insert(IdfReader idf)
        {
            Idf = idf;
            // Deletion must come first. Every request added afterwards also has a class starting
            // with Output, including OutputControl ones, and would otherwise be removed.
            DeleteResults();
            AddDXF();
            AddTables();
            AnnualHelper.Add(Idf);
            MonthlyHelper.Add(Idf);
            MeterHelper.Add(Idf);
            TimestepHelper.Add(Idf);
        }

        private static void AddDXF()
        {
            if (OBRAVAN.Global.Instance.DebugMode)
                return;
            Idf.Load("Output:Surfaces:Drawing, DXF, Triangulate3DFace;");
        }

        private static void DeleteResults()
        {
            if (OBRAVAN.Global.Instance.DebugMode)
                return;
            // The prefix match ignores case, so Output:Variable, Output:Meter and OutputControl
            // objects are all removed.
            Idf.RemoveAll(x => x.IdfClass.StartsWith("Output", System.StringComparison.OrdinalIgnoreCase));
        }

        private static void AddTables()
        {
            // Debug mode changes the objects already in the input instead of loading new copies,
            // keeping the user's other requests.
            if (OBRAVAN.Global.Instance.DebugMode)
            {
                var outputControlTable = Idf["OutputControl:Table:Style"].FirstOrDefault();
                if (outputControlTable is not null)
                {
                    // Existing values are overwritten with the same settings that the load string
                    // below would set.
                    outputControlTable[0].Value = "CommaAndHTML";
                    outputControlTable[1].Value = "JtoKWH";
                }
                else
                {
                    Idf.Load("OutputControl:Table:Style,CommaAndHTML,JtoKWH;");
                }

                var outputTableSummaryReports = Idf["Output:Table:SummaryReports"].FirstOrDefault();
                if (outputTableSummaryReports is not null)
                {
                    // AllSummary is appended only when no field already holds it, ignoring case.
                    if (!outputTableSummaryReports.Fields.Any(x => x.Value.EqualsIgnoreCase("AllSummary")))
                        outputTableSummaryReports.AddField("AllSummary");
                }
                else
                {
                    Idf.Load("Output:Table:SummaryReports,AllSummary");
                }

                var outputReportingTolerances = Idf["OutputControl:ReportingTolerances"].FirstOrDefault();
                if (outputReportingTolerances is not null)
                {
                    outputReportingTolerances[0].Number = 1;
                    outputReportingTolerances[1].Number = 1;
                }
                else
                {
                    Idf.Load("OutputControl:ReportingTolerances, 1, 1;");
                }
            }
            else
            {
                // Outside debug mode these objects were deleted above, so they are loaded fresh
                // with comma output and a narrower report list.
                Idf.Load("OutputControl:Table:Style,Comma,JtoKWH;");
                Idf.Load("Output:Table:SummaryReports,ComponentSizingSummary,OutdoorAirSummary,EquipmentSummary,LightingSummary,HVACSizingSummary,SystemSummary;");
                Idf.Load("OutputControl:ReportingTolerances, 1, 1;");
            }
        }
    }
}
