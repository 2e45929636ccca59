/*
 * Adds monthly output variable requests: first a fixed list for all components, then fuel energy
 * variables keyed to individual boilers and water heaters. These supply the monthly series that
 * BoilerHelper, DistrictHelper and CogeneracionHelper look up by component name.
 */
using EpNet;
using System.ComponentModel.Design.Serialization;
using System.Runtime.CompilerServices;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.Results
{
    internal static class MonthlyHelper
    {
        /// <summary>
        /// Each entry is requested with the asterisk key, so every component reporting one of these
        /// variables is covered.
        /// </summary>
        private static readonly string[] MonthlyResults = new[] { "Water Use Connections Plant Hot Water Energy", "Water Heater Use Side Heat Transfer Energy", "Heat Pump Load Side Heat Transfer Energy", "Heat Pump Electricity Energy", "Heating Coil Heating Energy", "Heating Coil Electricity Energy", "Boiler Heating Energy", "District Cooling Chilled Water Energy", "District Heating Hot Water Energy", "Zone Ideal Loads Supply Air Total Heating Energy", "Zone Ideal Loads Supply Air Total Cooling Energy", "Cooling Coil Electricity Energy", "Cooling Coil Water Side Heat Transfer Energy", "Water Heater Heating Energy", "Water Heater Electric Energy", "Heat Pump Electricity Energy", "Heat Pump Load Side Heat Transfer Energy", "Solar Collector Heat Transfer Energy", "Cooling Coil Water Heating Electricity Energy", "Cooling Coil Total Water Heating Energy", "VRF Heat Pump Total Cooling Rate", "VRF Heat Pump Heating Electricity Rate", "VRF Heat Pump Total Heating Rate", "VRF Heat Pump Cooling Electricity Rate", "Water Use Connections Return Water Temperature", "Water Use Connections Hot Water Temperature", "Water Use Connections Hot Water Volume", "Generator Produced AC Electricity Energy", "Generator Produced Thermal Energy", "Generator Fuel HHV Basis Energy", "Generator Produced DC Electricity Energy" };

        internal static void Add(IdfReader Idf)
        {
            foreach (var result in MonthlyResults)
            {
                Idf.Load("Output:Variable,*," + result + ",Monthly;");
            }
            // Runs after the fixed list and adds one request per object instead of a wildcard.
            AddVariableMonthly(Idf);
        }

        private static void AddVariableMonthly(IdfReader Idf)
        {
            foreach (var boiler in Idf["Boiler:HotWater"])
            {
                // Field 1 is used as the fuel. For example, a boiler on Electricity yields Boiler
                // Electricity Energy under that boiler's name, which is the series BoilerHelper
                // reads.
                Idf.Load($"Output:Variable,{boiler.Name},Boiler {boiler[1].Value} Energy,Monthly;");
            }

            foreach (var waterHeater in Idf["WaterHeater:Mixed"])
            {
                // Water heater fuel comes from field 10 for mixed tanks and field 16 for
                // stratified ones, the same indices AnnualHelper uses.
                Idf.Load($"Output:Variable,{waterHeater.Name},Water Heater {waterHeater[10].Value} Energy,Monthly;");
            }

            foreach (var waterHeater in Idf["WaterHeater:Stratified"])
            {
                Idf.Load($"Output:Variable,{waterHeater.Name},Water Heater {waterHeater[16].Value} Energy,Monthly;");
            }
        }
    }
}
