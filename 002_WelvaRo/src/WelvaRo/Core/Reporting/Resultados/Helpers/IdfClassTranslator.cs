/*
 * Maps IDF object class names to Spanish equipment descriptions through one static lookup table
 * that is built when the type is first used. Both Translate overloads perform the same
 * case-sensitive lookup. One reads the class name from an IdfObject and the other takes the name
 * directly. Both return an empty string for any class that is not in the table. Several classes
 * share one description, so a result names a kind of equipment but cannot be mapped back to a
 * single class.
 */
using System.Collections.Generic;

namespace WelvaRo.Core.Reporting.Resultados.Helpers
{
    /// <summary>
    /// The table is private and only the two Translate methods read it, so its contents are fixed
    /// once the type is initialized.
    /// </summary>
    internal static class IdfClassTranslator
    {
        /// <summary>
        /// The collection initializer calls Add for each pair, so an entry whose key is already
        /// present throws during type initialization. After that, every Translate call fails with
        /// TypeInitializationException. Keys use the default ordinal, case-sensitive comparer, so
        /// "Fan:OnOff" matches but "FAN:ONOFF" does not. Different keys may share a value: the
        /// SingleSpeed, TwoSpeed, MultiSpeed and VariableSpeed DX cooling coils all give the same
        /// text.
        /// </summary>
        private static readonly Dictionary<string, string> ListaEquipos = new Dictionary<string, string>()
        {
            {"ZoneHVAC:FourPipeFanCoil", "Ventiloconvectores (Fan-coil)" },
            {"ZoneHVAC:PackagedTerminalAirConditioner", "Equipo autónomo de expansión directa solo frío" },
            {"ZoneHVAC:PackagedTerminalHeatPump", "Equipo autónomo de expansión directa bomba de calor" },
            {"ZoneHVAC:WaterToAirHeatPump", "Bomba de calor agua-aire monozona" },
            {"ZoneHVAC:TerminalUnit:VariableRefrigerantFlow", "Unidad terminal VRV" },
            {"ZoneHVAC:Baseboard:RadiantConvective:Water", "Radiador de agua" },
            {"ZoneHVAC:Baseboard:RadiantConvective:Electric", "Radiador eléctrico" },
            {"ZoneHVAC:Baseboard:Convective:Water", "Radiador de agua" },
            {"ZoneHVAC:Baseboard:Convective:Electric", "Radiador eléctrico" },
            {"ZoneHVAC:LowTemperatureRadiant:VariableFlow", "Superficie radiante hidrónica a caudal variable" },
            {"ZoneHVAC:LowTemperatureRadiant:ConstantFlow", "Superficie radiante hidrónica a caudal constante" },
            {"ZoneHVAC:LowTemperatureRadiant:Electric", "Superficie radiante eléctrica" },
            {"ZoneHVAC:HighTemperatureRadiant", "Tubo radiante infrarrojo" },
            {"AirTerminal:SingleDuct:ConstantVolume:NoReheat", "Impulsión de aire a caudal constante" },
            {"AirTerminal:SingleDuct:ConstantVolume:Reheat", "Impulsión de aire a caudal constante con recalentamiento terminal" },
            {"AirTerminal:SingleDuct:VAV:NoReheat", "Impulsión de aire a caudal variable" },
            {"AirTerminal:SingleDuct:VAV:Reheat", "Impulsión de aire a caudal variable con recalentamiento terminal" },
            {"AirTerminal:SingleDuct:ConstantVolume:CooledBeam", "Viga fría" },
            {"AirTerminal:SingleDuct:ConstantVolume:FourPipeInduction", "Inductor" },
            {"AirTerminal:SingleDuct:SeriesPIU:Reheat", "Impulsión de aire con ventilador en serie y recalentamiento" },
            {"AirTerminal:SingleDuct:ParallelPIU:Reheat", "Impulsión de aire con ventilador en paralelo y recalentamiento" },
            {"AirTerminal:SingleDuct:ConstantVolume:FourPipeBeam", "Viga caliente/fría" },
            {"Fan:ConstantVolume", "Ventilador continuo a caudal constante" },
            {"Fan:OnOff", "Ventilador a caudal constante" },
            {"Fan:ZoneExhaust", "Ventilador de extracción" },
            {"Fan:VariableVolume", "Ventilador a caudal variable" },
            {"Coil:Cooling:Water", "Batería de agua fría" },
            {"Coil:Cooling:Water:DetailedGeometry", "Batería de agua fría" },
            {"Coil:Cooling:DX:SingleSpeed", "Batería de frío de expansión directa" },
            {"Coil:Cooling:DX:TwoSpeed", "Batería de frío de expansión directa" },
            {"Coil:Cooling:DX:MultiSpeed", "Batería de frío de expansión directa" },
            {"Coil:Cooling:DX:VariableSpeed", "Batería de frío de expansión directa" },
            {"Coil:Cooling:DX:TwoStageWithHumidityControlMode", "Batería de frío de expansión directa con control de humedad" },
            {"Coil:Cooling:DX:VariableRefrigerantFlow", "Batería de frío VRV" },
            {"Coil:Cooling:DX:VariableRefrigerantFlow:FluidTemperatureControl", "Batería de frío VRV" },
            {"Coil:Cooling:WaterToAirHeatPump:EquationFit", "Bomba de calor agua-aire modo frío" },
            {"Coil:Cooling:WaterToAirHeatPump:VariableSpeedEquationFit", "Bomba de calor agua-aire modo frío" },
            {"Coil:Cooling:WaterToAirHeatPump:ParameterEstimation", "Bomba de calor agua-aire modo frío" },
            {"Coil:Heating:Water", "Batería de agua caliente" },
            {"Coil:Heating:Electric", "Batería eléctrica" },
            {"Coil:Heating:Electric:MultiStage", "Batería eléctrica" },
            {"Coil:Heating:Fuel", "Batería de gas" },
            {"Coil:Heating:Gas:MultiStage", "Batería de gas" },
            {"Coil:Heating:DX:SingleSpeed", "Batería de calor de expansión directa" },
            {"Coil:Heating:DX:MultiSpeed", "Batería de calor de expansión directa" },
            {"Coil:Heating:DX:VariableSpeed", "Batería de calor de expansión directa" },
            {"Coil:Heating:WaterToAirHeatPump:EquationFit", "Bomba de calor agua-aire modo calor" },
            {"Coil:Heating:WaterToAirHeatPump:VariableSpeedEquationFit", "Bomba de calor agua-aire modo calor" },
            {"Coil:Heating:WaterToAirHeatPump:ParameterEstimation", "Bomba de calor agua-aire modo calor" },
            {"Coil:Heating:DX:VariableRefrigerantFlow", "Batería de calor VRV" },
            {"Coil:Heating:DX:VariableRefrigerantFlow:FluidTemperatureControl", "Batería de calor VRV" },
            {"HeatExchanger:AirToAir:FlatPlate", "Recuperador de calor" },
            {"HeatExchanger:AirToAir:SensibleAndLatent", "Recuperador de energía" },
            {"AirLoopHVAC:UnitarySystem", "Sistema unitario calor/frío" },
            {"AirLoopHVAC:UnitaryHeatCool", "Sistema unitario calor/frío" },
            {"AirLoopHVAC:UnitaryHeatPump:AirToAir", "Sistema unitario bomba de calor aire-aire" },
            {"AirLoopHVAC:UnitaryHeatPump:WaterToAir", "Sistema unitario bomba de calor agua-aire" },
            {"AirConditioner:VariableRefrigerantFlow", "Sistema VRV" },
            {"Pump:VariableSpeed", "Bomba caudal variable" },
            {"Pump:ConstantSpeed", "Bomba caudal constante" },
            {"Boiler:HotWater", "Caldera" },
            {"Boiler:Steam", "Caldera de vapor" },
            {"Chiller:Electric:EIR", "Enfriadora" },
            {"Chiller:Electric:ReformulatedEIR", "Enfriadora" },
            {"Chiller:Electric", "Enfriadora" },
            {"Chiller:ConstantCOP", "Enfriadora" },
            {"Chiller:Absorption:Indirect", "Enfriadora por absorción indirecta" },
            {"Chiller:Absorption", "Enfriadora por absorción" },
            {"HeatPump:WaterToWater:EquationFit:Heating", "Bomba de calor agua-agua modo calor" },
            {"HeatPump:WaterToWater:EquationFit:Cooling", "Bomba de calor agua-agua modo frío" },
            {"HeatPump:WaterToWater:ParameterEstimation:Cooling", "Bomba de calor agua-agua modo frío" },
            {"HeatPump:WaterToWater:ParameterEstimation:Heating", "Bomba de calor agua-agua modo calor" },
            {"DistrictHeating", "District Heating" },
            {"DistrictCooling", "District Cooling" },
            {"CoolingTower:SingleSpeed", "Torre de refrigeración" },
            {"CoolingTower:TwoSpeed", "Torre de refrigeración" },
            {"CoolingTower:VariableSpeed:Merkel", "Torre de refrigeración" },
            {"CoolingTower:VariableSpeed", "Torre de refrigeración" },
            {"GroundHeatExchanger:System", "Geotermia" },
            {"WaterHeater:Mixed", "Depósito de agua" },
            {"WaterHeater:Stratified", "Depósito de agua" },
            {"WaterHeater:HeatPump:PumpedCondenser", "Bomba de calor aire-agua" },
            {"WaterHeater:HeatPump:WrappedCondenser", "Bomba de calor aire-agua" },
            {"Generator:MicroTurbine", "Microturbina" },
            {"Generator:InternalCombustionEngine", "Motor de combustión interna" },
            {"Generator:Photovoltaic", "Fotovoltaica in situ" },
            {"Generator:PVWatts", "Fotovoltaica in situ" },
        };
        /// <summary>
        /// Reads the class name from idf.IdfClass and then does the same lookup as the string
        /// overload below, so the two must stay in step. A null idf throws NullReferenceException
        /// before the lookup.
        /// </summary>
        internal static string Translate(EpNet.IdfObject idf)
        {
            // TryGetValue does a single lookup and fills nombreEquipo only on a hit. A null
            // IdfClass makes it throw ArgumentNullException instead of returning false.
            if (ListaEquipos.TryGetValue(idf.IdfClass, out var nombreEquipo))
                return nombreEquipo;
            // An unknown class gives string.Empty, not null. For example, "Zone" is not a key and
            // yields an empty string.
            return string.Empty;
        }


        /// <summary>
        /// Takes a class name directly. Both "Generator:PVWatts" and "Generator:Photovoltaic"
        /// return the same description, and a null name throws ArgumentNullException from
        /// TryGetValue.
        /// </summary>
        internal static string Translate(string idfClass)
        {
            if (ListaEquipos.TryGetValue(idfClass, out var nombreEquipo))
                return nombreEquipo;
            return string.Empty;
        }
    }
}
