/*
 * Maps meter names of the form "Use:Fuel" to Vector values and back, and returns per-vector
 * conversion factors. GetVectorFromMeterResult takes the second colon-separated segment and
 * resolves it through MeterToVector. MeterToVector walks a pair of parallel name/vector arrays,
 * and VectorToMeter scans a copy of the same pair in the other direction. FactorDePaso reads the
 * RED1 and RED2 factors from application properties on every call. It then picks a row of four
 * parallel factor tables by vector, and for electricity the starting row depends on regional
 * flags.
 */
using Calrovia;
using OBRAVAN;
using EpNet;
using System;
using System.Collections.Generic;

namespace WelvaRo.Core.Reporting.Resultados.Helpers
{
    internal static class MeterProvider
    {
        /// <summary>
        /// GetMeters hands out this same mutable list, so any change to it is seen by every later
        /// caller. Only the fuel part after the colon feeds MeterToVector: "Heating:NaturalGas"
        /// gives GASNATURAL, while "Water:Facility" finds no fuel name and falls back to
        /// ELECTRICIDAD.
        /// </summary>
        internal static readonly List<String> _meters = new List<string>()
        { "Heating:Electricity", "Cooling:Electricity", "Humidifier:Electricity", "WaterSystems:Electricity", "Heating:NaturalGas", "Cooling:NaturalGas", "WaterSystems:NaturalGas",
          "Heating:FuelOilNo1", "Cooling:FuelOilNo1", "WaterSystems:FuelOilNo1", "Heating:FuelOilNo2", "Cooling:FuelOilNo2", "WaterSystems:FuelOilNo2",
          "Heating:Coal", "Cooling:Coal", "WaterSystems:Coal", "Heating:Diesel", "Cooling:Diesel", "WaterSystems:Diesel",
          "Heating:OtherFuel1", "Cooling:OtherFuel1", "WaterSystems:OtherFuel1", "Heating:OtherFuel2", "Cooling:OtherFuel2", "WaterSystems:OtherFuel2",
          "Fans:Electricity", "Pumps:Electricity", "HeatRejection:Electricity", "Heating:DistrictHeating", "Cooling:DistrictCooling",
          "InteriorLights:Electricity",
          "SolarWater:Facility", "Water:Facility", "WaterSystems:EnergyTransfer", "WaterSystems:PlantLoopHeatingDemand", "ElectricityProduced:Facility"};

        internal static IEnumerable<String> GetMeters()
        {
            return _meters;
        }

        /// <summary>
        /// Scans two parallel arrays, so the name at position i yields the vector at position i.
        /// The comparison is CurrentCultureIgnoreCase, so "naturalgas" matches too. A null meter
        /// throws NullReferenceException at Equals.
        /// </summary>
        internal static Vector MeterToVector(string meter)
        {
            string[] strVectores = {"Electricity", "NaturalGas", "FuelOilNo1", "FuelOilNo2", "Coal", "Gasoline", "Propane", "Diesel",
                                    "OtherFuel1", "OtherFuel2", "DistrictHeating", "DistrictCooling", "EnergyTransfer"};
            // Must have at least as many entries as strVectores, because the loop is bounded by
            // the name array. FuelOilNo1 and Gasoline both give GASOLEO, and FuelOilNo2 and
            // Propane both give GLP.
            Vector[] vectores = { Vector.ELECTRICIDAD, Vector.GASNATURAL, Vector.GASOLEO, Vector.GLP, Vector.CARBON, Vector.GASOLEO, Vector.GLP, Vector.BIOCARBURANTE, Vector.BIOMASA, Vector.BIOMASADENSIFICADA, Vector.RED1, Vector.RED2, Vector.MEDIOAMBIENTE };
            for (int i = 0; i < strVectores.Length; i++)
            {
                if (meter.Equals(strVectores[i], StringComparison.CurrentCultureIgnoreCase))
                {
                    return vectores[i];
                }
            }
            // Any unlisted name, such as "Facility", lands here, so an unknown fuel cannot be told
            // apart from real electricity.
            return Calrovia.Vector.ELECTRICIDAD;
        }

        /// <summary>
        /// Reverses MeterToVector with a separate copy of the same arrays, and the first matching
        /// position wins. GASOLEO therefore always returns "FuelOilNo1" and GLP "FuelOilNo2". A
        /// round trip of "Propane" comes back as "FuelOilNo2".
        /// </summary>
        internal static string VectorToMeter(Calrovia.Vector vector)
        {
            string[] strVectores = {"Electricity", "NaturalGas", "FuelOilNo1", "FuelOilNo2", "Coal", "Gasoline", "Propane", "Diesel",
                                    "OtherFuel1", "OtherFuel2", "DistrictHeating", "DistrictCooling", "EnergyTransfer"};
            // Must match the array in MeterToVector position for position. The two copies are
            // independent, so editing one leaves the other unchanged.
            Calrovia.Vector[] vectores = { Calrovia.Vector.ELECTRICIDAD, Calrovia.Vector.GASNATURAL, Calrovia.Vector.GASOLEO, Calrovia.Vector.GLP, Calrovia.Vector.CARBON, Calrovia.Vector.GASOLEO, Calrovia.Vector.GLP, Calrovia.Vector.BIOCARBURANTE, Calrovia.Vector.BIOMASA, Calrovia.Vector.BIOMASADENSIFICADA, Calrovia.Vector.RED1, Calrovia.Vector.RED2, Calrovia.Vector.MEDIOAMBIENTE };
            for (int i = 0; i < vectores.Length; i++)
            {
                if (vector == vectores[i])
                {
                    return strVectores[i];
                }
            }
            // Reached by any vector that has no position in the array.
            return "Electricity";
        }

        /// <summary>
        /// Returns the segment at index 1 of the colon split: "Cooling:DistrictCooling" gives
        /// "DistrictCooling" and then RED2. A string without a colon has no element 1 and throws
        /// IndexOutOfRangeException. Segments after the second are ignored.
        /// </summary>
        internal static Calrovia.Vector GetVectorFromMeterResult(string result)
        {
            return MeterToVector(result.Split(':')[1]);
        }

        /// <summary>
        /// Returns the factor of kind tipoFactor for the vector's row. It returns 0 when no row
        /// matches or when tipoFactor is none of the four handled kinds.
        /// </summary>
        internal static Double FactorDePaso(Calrovia.Vector vector, TipoFactorDePaso tipoFactor)
        {
            // Position 0 holds the total, 1 the non-renewable part and 2 the emissions. All six
            // RED values are read on every call, before the vector is examined, so a failure
            // reading them surfaces even for ELECTRICIDAD.
            double[] red1 = { (double)OBRAVAN.Global.Instance.AppProperties["EPTotalRED1"], (double)OBRAVAN.Global.Instance.AppProperties["EPNoRenovableRED1"], (double)OBRAVAN.Global.Instance.AppProperties["EmisionesCO2RED1"] };
            double[] red2 = { (double)OBRAVAN.Global.Instance.AppProperties["EPTotalRED2"], (double)OBRAVAN.Global.Instance.AppProperties["EPNoRenovableRED2"], (double)OBRAVAN.Global.Instance.AppProperties["EmisionesCO2RED2"] };

            // Row keys for the four tables below, and each table has 14 entries in this order.
            // Rows 0 to 3 are all ELECTRICIDAD and are told apart only by the starting index, so a
            // search from row 0 would always stop at row 0.
            Calrovia.Vector[] vectoresBase =
                      {
                            Calrovia.Vector.ELECTRICIDAD,
                            Calrovia.Vector.ELECTRICIDAD,
                            Calrovia.Vector.ELECTRICIDAD,
                            Calrovia.Vector.ELECTRICIDAD,
                            Calrovia.Vector.GASOLEO,
                            Calrovia.Vector.GLP,
                            Calrovia.Vector.GASNATURAL,
                            Calrovia.Vector.CARBON,
                            Calrovia.Vector.BIOMASA,
                            Calrovia.Vector.BIOMASADENSIFICADA,
                            Calrovia.Vector.BIOCARBURANTE,
                            Calrovia.Vector.RED1,
                            Calrovia.Vector.RED2,
                            Calrovia.Vector.MEDIOAMBIENTE
                       };
            // The RED1 and RED2 rows derive the renewable factor as total minus non-renewable. For
            // example, a total of 1.5 and a non-renewable part of 1.2 give 0.3.
            double[] epRen =
                       {
                           0.414,
                           0.082,
                           0.070,
                           0.072,
                           0.003,
                           0.003,
                           0.005,
                           0.002,
                           1.003,
                           1.028,
                           1.028,
                           red1[0] - red1[1],
                           red2[0] - red2[1],
                           1.0
                           };
            double[] epNoRen       ={
                                      1.954,
                                      2.968,
                                      2.924,
                                      2.718,
                                      1.179,
                                      1.201,
                                      1.190,
                                      1.082,
                                      0.034,
                                      0.085,
                                      0.085,
                                      red1[1],
                                red2[1],
                                      0.0
                                    };
            double[] epTotal       ={
                                      2.368,
                                      3.049,
                                      2.994,
                                      2.790,
                                      1.182,
                                      1.204,
                                      1.195,
                                      1.084,
                                      1.037,
                                      1.113,
                                      1.113,
                                      red1[0],
                                red2[0],
                                      1.0
                                    };
            double[] factorEmisiones ={
                                      0.331,
                                      0.932,
                                      0.776,
                                      0.721,
                                      0.311,
                                      0.254,
                                      0.252,
                                      0.472,
                                      0.018,
                                      0.018,
                                      0.018,
                                      red1[2],
                                red2[2],
                                      0.0
                                    };

            // The search starts at row 0 for every vector except electricity. Each non-electric
            // vector appears once, so it is found at its own row.
            int index = 0;
            if (vector == Calrovia.Vector.ELECTRICIDAD)
            {
                // The flags are checked in the order Baleares, Canarias, Ceuta y Melilla, and the
                // first true one wins; if none is true, row 0 is used. For example, EsCanarias
                // with Ep requested returns epTotal[2] = 2.994.
                index = OBRAVAN.Global.Instance.EsBaleares ? 1 : OBRAVAN.Global.Instance.EsCanarias ? 2 : OBRAVAN.Global.Instance.EsCeutayMelilla ? 3 : 0;
            }

            // The loop returns at the first match. For example, GASNATURAL with CO2 stops at row 6
            // and returns 0.252.
            for (int i = index; i < vectoresBase.Length; i++)
            {
                if (vector == vectoresBase[i])
                {
                    // A tipoFactor outside these four cases leaves the switch without returning,
                    // so the scan goes on and the method ends at return 0.
                    switch (tipoFactor)
                    {
                        case TipoFactorDePaso.Epren:
                            {
                                return epRen[i];
                            }
                        case TipoFactorDePaso.Epnren:
                            {
                                return epNoRen[i];
                            }
                        case TipoFactorDePaso.Ep:
                            {
                                return epTotal[i];
                            }
                        case TipoFactorDePaso.CO2:
                            {
                                return factorEmisiones[i];
                            }
                    }
                }
            }
            // Reached for a vector that has no row in vectoresBase, or for an unhandled
            // tipoFactor.
            return 0;
        }
    }
}
