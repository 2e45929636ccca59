/*
 * Computes seasonal and nominal percentages for mixed and stratified water heaters and writes
 * their energy onto matching tank entries. Both loops follow the same steps and differ only in IDF
 * field indexes: the fuel type comes from field 10 or 16 and the nominal efficiency from field 11
 * or 17. The fuel type is inserted into the ESO variable name, so each heater's consumption is
 * looked up under its own fuel.
 */
using OBRAVAN.Reporting.Resultados;
using OBRAVAN.Reporting.Resultados.Components;
using EpNet;
using EpNet.Results;
using System.Linq;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    /// <summary>
    /// Tanques
    /// </summary>
    static class WaterHeatersHelper
    {
        /// <summary>
        /// Tanques
        /// </summary>
        /// <param name="recopilador"></param>
        internal static void WaterHeater(RecopiladorDatosSistemas recopilador)
        {
            foreach (var tank in recopilador.Idf["WaterHeater:Mixed"])
            {
                string name = tank.Name;

                ResultSet fuel = null;
                ResultSet heating = null;
                // The fuel text builds the variable name; e.g. Electricity gives Water Heater
                // Electricity Energy.
                string combustible = tank[10].Value;
                if (recopilador.Eso.TryGet(tank.Name, $"Water Heater {combustible} Energy", Frequencies.Monthly, out ResultSet parcial))
                    fuel += parcial;
                if (recopilador.Eso.TryGet(tank.Name, "Water Heater Heating Energy", Frequencies.Monthly, out parcial))
                    heating += parcial;
                double fuelAnual = fuel.Total();
                double heatingAnual = heating.Total();
                // Heat delivered over fuel consumed, with zero fuel giving 0; e.g. 900 over 1000
                // gives 0.9, stored as 90.
                double yield = fuelAnual == 0 ? 0 : heatingAnual / fuelAnual;
                double estacional = 100 * yield;

                recopilador.RendimientosEstacionales.Add(name, estacional);
                recopilador.ConsumosCalor.Add(new Consumption(name, fuel, heating));
                // Field 11 times 100 gives the nominal percentage; Add throws if the name already
                // has an entry.
                recopilador.RendimientosNominales.Add(name, 100 * tank[11].Number);

                // Only existing tank entries are updated, and their series are overwritten
                // unconditionally. A heater without a tank entry keeps its figures only in the
                // dictionaries and ConsumosCalor.
                var tanque = recopilador.TiposDeTanque.FirstOrDefault(t => t.Nombre.EqualsIgnoreCase(tank.Name));
                if (tanque != null)
                {
                    tanque.ConsumoMensual = fuel;
                    tanque.DemandaMensual = heating;
                    tanque.Fuel = combustible;
                    tanque.IdfClass = "WaterHeater:Mixed";
                }
            }

            // Same steps as the loop above, with fields 16 and 17 in place of 10 and 11.
            foreach (var tank in recopilador.Idf["WaterHeater:Stratified"])
            {
                string name = tank.Name;

                ResultSet fuel = null;
                ResultSet heating = null;
                string combustible = tank[16].Value;
                if (recopilador.Eso.TryGet(tank.Name, $"Water Heater {combustible} Energy", Frequencies.Monthly, out ResultSet parcial))
                    fuel += parcial;
                if (recopilador.Eso.TryGet(tank.Name, "Water Heater Heating Energy", Frequencies.Monthly, out parcial))
                    heating += parcial;
                double fuelAnual = fuel.Total();
                double heatingAnual = heating.Total();
                double yield = fuelAnual == 0 ? 0 : heatingAnual / fuelAnual;
                double estacional = 100 * yield;

                recopilador.RendimientosEstacionales.Add(name, estacional);
                recopilador.ConsumosCalor.Add(new Consumption(name, fuel, heating));
                recopilador.RendimientosNominales.Add(name, 100 * tank[17].Number);

                var tanque = recopilador.TiposDeTanque.FirstOrDefault(t => t.Nombre.EqualsIgnoreCase(tank.Name));
                if (tanque != null)
                {
                    tanque.ConsumoMensual = fuel;
                    tanque.DemandaMensual = heating;
                    tanque.Fuel = combustible;
                    tanque.IdfClass = "WaterHeater:Stratified";
                }
            }
        }

    }
}
