/*
 * Fills seasonal and nominal performance percentages for cooling and heating coils; no generators
 * are added. DX and heat-pump cooling coils, except VRF ones, use annual ESO totals and a nominal
 * value built from a class-specific IDF field times a ratio from the Equipment Summary
 * cooling-coils table. Other cooling coils get 100 for both. DX single-speed and water-to-air
 * heat-pump heating coils use monthly totals and add an environment-energy entry. Other heating
 * classes containing water get 100.
 */
using OBRAVAN.Reporting.Resultados;
using EpNet;
using EpNet.Results;
using System.Collections.Generic;
using System.Linq;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    /// <summary>
    /// Generadores para suministro de agua fría o caliente en circuito primario
    /// </summary>
    static class WaterCoilHelper
    {
        #region CoolingCoil

        /// <summary>
        /// Generadores para suministro de agua fría 
        /// </summary>
        /// <param name="recopilador"></param>
        internal static void CoolingCoil(RecopiladorDatosSistemas recopilador)
        {
            var sensibleCooling = recopilador.Eso.Results.Where(r =>
                   r.ReportType.EqualsIgnoreCase("Cooling Coil Sensible Cooling Energy")
                   && r.Frequency == Frequencies.Annual);

            var electricity = recopilador.Eso.Results.Where(r =>
                r.ReportType.EqualsIgnoreCase("Cooling Coil Electricity Energy")
                && r.Frequency == Frequencies.Annual);

            // The table is read once and its name-to-ratio dictionary is shared by every coil in
            // the loop and by RtoNomCoolingCoil.
            var csv = recopilador.Csv.GetTable("Cooling Coils", "Equipment Summary");
            // Diccionario: nombre del coil -> Coil SSH Heat Indicating Ratio
            var indicatingRatios = csv.GetData(0, 6);

            foreach (var coolingCoil in recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Coil:Cooling")))
            {
                string name = coolingCoil[0].Value;

                // VRF cooling coils pass this check but are skipped by the inner one, so they get
                // no entries here.
                if (coolingCoil.IdfClass.ContainsIgnoreCase("dx")
                || coolingCoil.IdfClass.ContainsIgnoreCase("heatpump"))
                {
                    if (!coolingCoil.IdfClass.ContainsIgnoreCase("Coil:Cooling:DX:VariableRefrigerantFlow"))
                    {
                        // First throws if a coil has no annual sensible-cooling or electricity
                        // series; the trailing First() takes the series' first value as its
                        // energy.
                        var energia = sensibleCooling.First(x => x.Component.EqualsIgnoreCase(name)).First();

                        var elec = electricity.First(x => x.Component.EqualsIgnoreCase(name)).First();

                        // Sensible energy over electricity, with zero electricity giving 0; e.g.
                        // 6000 over 2000 gives 3, stored as 300.
                        double yield = elec == 0 ? 0 : energia / elec;
                        var estacional = 100 * yield;
                        recopilador.RendimientosEstacionales.Add(name, estacional);


                        var nominal = RtoNomCoolingCoil(coolingCoil, indicatingRatios);
                        // A class not handled by RtoNomCoolingCoil returns 0, and so does any
                        // non-positive product, so the nominal falls back to the seasonal value.
                        if (nominal <= 0)
                            nominal = estacional;
                        recopilador.RendimientosNominales.Add(name, nominal);
                    }
                }
                else
                {
                    // Cooling coils outside the DX and heat-pump classes count as 100 percent for
                    // both figures.
                    recopilador.RendimientosEstacionales.Add(name, 100);
                    recopilador.RendimientosNominales.Add(name, 100);
                }
            }
        }

        /// <summary>
        /// Picks the IDF field by class and multiplies it by the ratio stored under the coil's name
        /// and by 100; indexing SSH throws if that name is missing from the table.
        /// </summary>
        private static double RtoNomCoolingCoil(IdfObject coil, Dictionary<string, double> SSH)
        {
            string idfClass = coil.IdfClass;
            if (idfClass.EqualsIgnoreCase("Coil:Cooling:DX:SingleSpeed")
             || idfClass.EqualsIgnoreCase("Coil:Cooling:DX:TwoSpeed"))
                return 100 * coil[4].Number * SSH[coil[0].Value];
            if (idfClass.EqualsIgnoreCase("Coil:Cooling:DX:TwoStageWithHumidityControlMode"))
            {
                // For this class the value comes from the CoilPerformance:DX:Cooling object named
                // in the coil's field 9; First throws if none matches.
                var coilPerformance = coil.IdfReader["CoilPerformance:DX:Cooling"].First(x => x[0].Value.EqualsIgnoreCase(coil[9].Value));
                return 100 * coilPerformance[3].Number * SSH[coil[0].Value];
            }
            if (idfClass.EqualsIgnoreCase("Coil:Cooling:WaterToAirHeatPump:EquationFit"))
                return 100 * coil[9].Number * SSH[coil[0].Value];
            return 0;
        }

        #endregion

        #region HeatingCoils

        /// <summary>
        /// Generadores para suministro de agua caliente 
        /// </summary>
        /// <param name="recopilador"></param>
        internal static void HeatingCoil(RecopiladorDatosSistemas recopilador)
        {
            var heatingEnergy = recopilador.Eso.Results.Where(r =>
                r.ReportType.EqualsIgnoreCase("Heating Coil Heating Energy")
                    && r.Frequency == Frequencies.Monthly);

            var electricity = recopilador.Eso.Results.Where(r =>
                r.ReportType.EqualsIgnoreCase("Heating Coil Electricity Energy")
                    && r.Frequency == Frequencies.Monthly);

            foreach (var heatingCoil in recopilador.Idf.Where(x => x.IdfClass.StartsWithIgnoreCase("Coil:Heating")))
            {
                string name = heatingCoil[0].Value;
                // Only these classes get computed figures; any other Coil:Heating class whose name
                // contains water gets 100, and the rest get no entries.
                if (heatingCoil.IdfClass.EqualsIgnoreCase("Coil:Heating:DX:SingleSpeed")
                 || heatingCoil.IdfClass.StartsWithIgnoreCase("Coil:Heating:WaterToAirHeatPump"))
                {
                    var energia = heatingEnergy.First(x => x.Component.EqualsIgnoreCase(name));

                    var elec = electricity.First(x => x.Component.EqualsIgnoreCase(name));
                    double electricidadAnual = elec.Total();
                    double demandaAnual = energia.Total();
                    // Para la bomba de calor de agua el consumo puede ser cero
                    var yield = electricidadAnual == 0 ? 0 : 100 * demandaAnual / electricidadAnual;
                    recopilador.RendimientosEstacionales.Add(name, yield);
                    recopilador.AddMedioambiente(name, elec, energia);
                    // En el caso de bomba de calor de agua RTOnom = RTOest
                    if (heatingCoil.IdfClass.ContainsIgnoreCase("parameter"))
                    {
                        recopilador.RendimientosNominales.Add(name, yield);
                    }
                    else
                    {
                        // Times 100 gives a percentage, e.g. a COP of 3.2 gives 320.
                        recopilador.RendimientosNominales.Add(name, 100 * heatingCoil["Gross Rated Heating COP"].Number);
                    }
                }
                else if (heatingCoil.IdfClass.ContainsIgnoreCase("water"))
                {
                    recopilador.RendimientosEstacionales.Add(name, 100);
                    recopilador.RendimientosNominales.Add(name, 100);
                }
            }
        }

        #endregion
    }
}
