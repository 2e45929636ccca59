/*
 * Adds run-period output variable requests for all components, so the HVAC helpers can read annual
 * totals. Fuel-dependent variable names are built from the fuel field of each matching input
 * object, with one request per distinct value. A fixed list of fuel-independent variables follows.
 * The reader is kept in a static field shared by the private methods.
 */
using System;
using System.Collections.Generic;
using EpNet;
using System.Linq;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.Results
{
    internal static class AnnualHelper
    {
        private static readonly string[] AnnualResults = { "Boiler Heating Energy", "Chiller Evaporator Cooling Energy", "Chiller Electricity Energy", "Chiller Evaporator Cooling Energy", "Heat Pump Load Side Heat Transfer Energy", "Heat Pump Electricity Energy", "Cooling Coil Sensible Cooling Energy", "Cooling Coil Electricity Energy", "Heating Coil Heating Energy", "Heating Coil Electricity Energy", "Fan Electricity Energy", "Pump Electricity Energy", "Cooling Tower Fan Electricity Energy", "Cooling Coil Water Heating Electricity Energy", "Cooling Coil Total Water Heating Energy", "Water Heater Heating Energy", "Zone Ideal Loads Supply Air Sensible Cooling Energy", "Zone Ideal Loads Supply Air Sensible Heating Energy"
        };

        /// <summary>
        /// Assigned at the start of Add, so the private methods use the reader passed most
        /// recently.
        /// </summary>
        private static IdfReader Idf;
        internal static void Add(IdfReader idf)
        {
            Idf = idf;

            // Each call names the class, a name pattern using the word fuel as a placeholder, and
            // the field index that holds the fuel.
            AddAnnualFuel("Coil:Heating:Fuel", "Heating Coil fuel Energy", 2);
            AddAnnualFuel("Boiler:HotWater", "Boiler fuel Energy", 1);
            AddAnnualFuel("Chiller:Absorption", "Chiller Source fuel Energy", 23);
            AddAnnualFuel("Chiller:Absorption:Indirect", "Chiller Source fuel Energy", 25);
            AddAnnualFuel("WaterHeater:Mixed", "Water Heater fuel Energy", 10);
            AddAnnualFuel("WaterHeater:Stratified", "Water Heater fuel Energy", 16);

            foreach (var result in AnnualResults)
            {
                AddAnnual(result);
            }
        }

        private static void AddAnnualFuel(string idfClass, string result, int field)
        {
            List<string> fuelTypes = new List<string>();
            // Objects are matched by exact class name, ignoring case, so Chiller:Absorption does
            // not pick up the Indirect class.
            foreach (var idfObject in Idf.Where(x => x.IdfClass.EqualsIgnoreCase(idfClass)))
            {
                fuelTypes.Add(idfObject[field].Value);
            }
            // Distinct uses the default case-sensitive comparison, so two objects on the same fuel
            // produce a single request.
            foreach (var fuel in fuelTypes.Distinct())
            {
                // HotWater is rewritten with a space, so Chiller Source fuel Energy becomes
                // Chiller Source Hot Water Energy. Any other value is inserted as written.
                if (fuel.EqualsIgnoreCase("HotWater"))
                    AddAnnual(result.Replace("fuel", "Hot Water"));
                else
                    AddAnnual(result.Replace("fuel", fuel));
            }
        }

        private static void AddAnnual(string result)
        {
            // The asterisk key requests the variable for all components.
            Idf.Load("Output:Variable,*," + result + ",RunPeriod;");
        }

    }
}
