/*
 * Registers heat-pump water heaters of the pumped and wrapped condenser kinds. Energy is read from
 * the ESO under the DX coil named by each heater, giving a seasonal percentage and a consumption
 * entry. The nominal percentage comes from field 2 of the matching air-to-water coil. Results are
 * then merged into the tank list, and a fan counted fully as heating is added for each heater. A
 * heater whose tank is not in TiposDeTanque gets no tank entry, so the tank list must be filled
 * beforehand.
 */
using OBRAVAN.Reporting.Resultados;
using OBRAVAN.Reporting.Resultados.Components;
using EpNet;
using EpNet.Results;
using System.Linq;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    /// <summary>
    /// Bombas de calor de ACS (sin conectar o conectadas a caldera o redes de calefacción)
    /// </summary>
    static class WaterHeatPumpHelper
    {
        #region WaterHeatPump 

        /// <summary>
        /// Bombas de calor de ACS
        /// </summary>
        /// <param name="recopilador"></param>
        internal static void WaterHeatPump(RecopiladorDatosSistemas recopilador)
        {
            foreach (var pump in recopilador.Idf["WaterHeater:HeatPump:PumpedCondenser", "WaterHeater:HeatPump:WrappedCondenser"])
            {
                string name = pump.Name;

                // ENERGÍA CONSUMIDA BOMBA DE CALOR

                ResultSet electricidad = null;
                ResultSet calor = null;

                // The series are keyed by the DX coil name, not by the heater's own name.
                if (recopilador.Eso.TryGet(pump["DX Coil Name"].Value, "Cooling Coil Water Heating Electricity Energy", Frequencies.Monthly, out ResultSet parcial))
                    electricidad += parcial;
                if (recopilador.Eso.TryGet(pump["DX Coil Name"].Value, "Cooling Coil Total Water Heating Energy", Frequencies.Monthly, out parcial))
                    calor += parcial;

                double electricidadAnual = electricidad.Total();
                double calorAnual = calor.Total();

                // Zero electricity gives 0 instead of dividing; e.g. 5000 heat over 1600
                // electricity gives 3.125, stored as 312.5.
                double yield = electricidadAnual == 0 ? 0 : calorAnual / electricidadAnual;
                double estacional = 100.0 * yield;

                recopilador.RendimientosEstacionales.Add(name, estacional);
                recopilador.ConsumosCalor.Add(new Consumption(name, electricidad, calor));
                // First throws if no pumped or wrapped coil has the name given in the heater's DX
                // Coil Name field.
                recopilador.RendimientosNominales.Add(name, 100 * recopilador.Idf["Coil:WaterHeating:AirToWaterHeatPump:Pumped", "Coil:WaterHeating:AirToWaterHeatPump:Wrapped"]
                                                                                    .First(o => o.Name.EqualsIgnoreCase((string)pump["DX Coil Name"]))[2].Number);

                string tanqueBomba = pump["Tank Name"].Value; //Tanque
                var tank = recopilador.TiposDeTanque.FirstOrDefault(t => t.Nombre.EqualsIgnoreCase(tanqueBomba));
                if (tank != null)
                {
                    // A zero total marks a tank whose entry has no consumption yet. The pump takes
                    // it over and renames it to the pump's name, keeping the tank name in
                    // NombreTanque, so later lookups by the tank name no longer match this entry.
                    if (tank.ConsumoMensual.Total() == 0)
                    {
                        tank.ConsumoMensual = electricidad;
                        tank.DemandaMensual = calor;
                        tank.EsBombaCalor = true;
                        tank.NombreTanque = tank.Nombre;
                        tank.Nombre = pump.Name;
                        tank.Fuel = "Electricity";
                        tank.IdfClass = pump.IdfClass;
                    }
                    else
                    {
                        //el tanque ya existe
                        var tanque = new TipoTanque()
                        {
                            Nombre = pump.Name, //en caso de conexión a red, el tanque para calefacción no estará asociado a bomba
                            ConsumoMensual = electricidad,
                            DemandaMensual = calor,
                            EsBombaCalor = true,
                            DaACS = tank.DaACS,
                            DaCalefaccion = tank.DaCalefaccion,
                            Fuel = "Electricity",
                            IdfClass = pump.IdfClass
                        };
                        // Used when the tank entry already carries consumption; the new entry
                        // copies its ACS and heating flags but keeps its own energy series.
                        recopilador.TiposDeTanque.Add(tanque);
                    }
                }

                // Añadimos un ventilador de "pega"
                recopilador.Fans.Add(new RecopiladorDatosSistemas.Fan
                {
                    Nombre = (string)pump["Fan Name"],
                    Calefaccion = 100,
                    Refrigeracion = 0,
                    Ventilacion = false
                });
            }
        }

        #endregion
    }
}
