/*
 * Adds every variable refrigerant flow unit as two generators, one for cooling and one for
 * heating, keyed by the unit name with a Frío or Calor suffix. Rated capacities come from the VRF
 * sizing table in the CSV. The user-specified column is preferred when the header has it and the
 * cell is non-empty; otherwise the design-size column is used. Monthly electricity and
 * delivered-energy rates from the ESO give each mode's seasonal percentage, while IDF fields give
 * the nominal ones. Only the heating half is passed to AddMedioambiente.
 */
using OBRAVAN.Reporting.Resultados;
using static Informes.Xml.InstalacionesTermicas;
using Calrovia;
using System.Linq;
using System.Collections.Generic;
using EpNet;
using EpNet.Results;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.HVAC
{
    /// <summary>
    /// VRFs
    /// </summary>
    static class VRFHelper
    {
        /// <summary>
        /// VRFs
        /// </summary>
        /// <param name="recopilador"></param>
        internal static void VRF(RecopiladorDatosSistemas recopilador)
        {
            // An empty list ends the method before the CSV table is read.
            List<IdfObject> vrfs = recopilador.Idf["AirConditioner:VariableRefrigerantFlow"];

            if (!vrfs.Any())
                return;

            /* Capacidad nominal
             * En algunos formatos de salida, por ejemplo ISO 52016-1, no se escribe en el IDF.
             * En ese caso se toman los cálculos de dimensionado del CSV.
             */
            var vrfCsv = recopilador.Csv.GetTable("AirConditioner:VariableRefrigerantFlow");

            string userSpecifiedRatedTotalCoolingCapacity = "User-Specified Rated Total Cooling Capacity (gross) [W]";
            string userSpecifiedRatedTotalHeatingCapacity = "User-Specified Rated Total Heating Capacity [W]";
            string designSizeRatedTotalCoolingCapacity = "Design Size Rated Total Cooling Capacity (gross) [W]";
            string designSizeRatedTotalHeatingCapacity = "Design Size Rated Total Heating Capacity [W]";
            bool useUserSpecifiedHeating = false;
            bool useUserSpecifiedCooling = false;

            // The flags are set only when the user-specified column is present; otherwise the
            // design-size column is used.
            if (vrfCsv.Header.Contains(userSpecifiedRatedTotalCoolingCapacity))
                useUserSpecifiedCooling = true;
            // Checked once for the whole table, so when a column exists every unit tries it first.
            if (vrfCsv.Header.Contains(userSpecifiedRatedTotalHeatingCapacity))
                useUserSpecifiedHeating = true;



            foreach (var vrf in vrfs)
            {
                // Capacidades
                string ratedTotalCoolingCapacity = "";

                if (useUserSpecifiedCooling)
                    ratedTotalCoolingCapacity = vrfCsv.GetText(vrf.Name, userSpecifiedRatedTotalCoolingCapacity);

                // Reached both when the user-specified column is absent and when this unit's cell
                // is empty, so a blank user value also falls back to the design size.
                if (ratedTotalCoolingCapacity.EqualsIgnoreCase(""))
                    ratedTotalCoolingCapacity = vrfCsv.GetText(vrf.Name, designSizeRatedTotalCoolingCapacity);

                string ratedTotalHeatingCapacity = "";
                if (useUserSpecifiedHeating)
                    ratedTotalHeatingCapacity = vrfCsv.GetText(vrf.Name, userSpecifiedRatedTotalCoolingCapacity); // DBPartLoadValidation no puede escribir en este campo

                if (ratedTotalHeatingCapacity.EqualsIgnoreCase(""))
                    ratedTotalHeatingCapacity = vrfCsv.GetText(vrf.Name, designSizeRatedTotalHeatingCapacity);

                // The suffixes let one unit hold two entries, e.g. a unit named VRF1 gets keys
                // VRF1Calor and VRF1Frío; Add throws if the same key is already present.
                recopilador.Potencias.Add(vrf.Name + "Calor", ratedTotalHeatingCapacity.ToNumber());
                recopilador.Potencias.Add(vrf.Name + "Frío", ratedTotalCoolingCapacity.ToNumber());
                

                // RENDIMIENTOS NOMINALES
                recopilador.RendimientosNominales.Add(vrf.Name + "Calor", 100 * vrf[18].Number);
                // Together with the line above, IDF field 18 gives the heating nominal and field 3
                // the cooling nominal, each multiplied by 100 into a percentage.
                recopilador.RendimientosNominales.Add(vrf.Name + "Frío", 100 * vrf[3].Number);

                // Cálculo de los consumos y rendimientos

                // FRÏO
                ResultSet electricidad = null;
                ResultSet demanda = null;
                ResultSet parcial;
                // When a variable is not reported, TryGet fails and the series keeps its initial
                // null value instead of being accumulated through the ResultSet + operator.
                if (recopilador.Eso.TryGet(vrf.Name, "VRF Heat Pump Cooling Electricity Rate", Frequencies.Monthly, out parcial))
                    electricidad += parcial;
                if (recopilador.Eso.TryGet(vrf.Name, "VRF Heat Pump Total Cooling Rate", Frequencies.Monthly, out parcial))
                    demanda += parcial;


                double electricidadAnual = electricidad.Total();
                double demandaAnual = demanda.Total();
                // Cooling delivered over electricity, with zero electricity giving 0; e.g. 9000
                // over 3000 gives 3, stored as 300.
                double yield = electricidadAnual == 0 ? 0 : demandaAnual / electricidadAnual;
                double yield_prc = 100 * yield;

                recopilador.RendimientosEstacionales.Add(vrf.Name + "Frío", yield_prc);

                // The generator reads back the values just stored under the Frío key, so those Add
                // calls must come before it.
                recopilador.GeneradoresDeRefrigeracion.Add(new Generador
                {
                    ConsumoMensual = electricidad,
                    DemandaMensual = demanda,
                    ModoDeObtencion = "Usuario",
                    PotenciaNominal = recopilador.Potencias[vrf.Name + "Frío"],
                    RendimientoEstacional = recopilador.RendimientosEstacionales[vrf.Name + "Frío"],
                    RendimientoNominal = recopilador.RendimientosNominales[vrf.Name + "Frío"],
                    Nombre = vrf.Name + "Frío",
                    Tipo = IdfClassTranslator.Translate(vrf),
                    VectorEnergetico = Vector.ELECTRICIDAD
                });

                // CALOR
                electricidad = null;
                // Both series are reset so the heating sums start fresh instead of adding onto the
                // cooling ones.
                demanda = null;
                if (recopilador.Eso.TryGet(vrf.Name, "VRF Heat Pump Heating Electricity Rate", Frequencies.Monthly, out parcial))
                    electricidad += parcial;
                if (recopilador.Eso.TryGet(vrf.Name, "VRF Heat Pump Total Heating Rate", Frequencies.Monthly, out parcial))
                    demanda += parcial;
                electricidadAnual = electricidad.Total();
                demandaAnual = demanda.Total();
                yield = electricidadAnual == 0 ? 0 : demandaAnual / electricidadAnual;
                yield_prc = 100 * yield;

                recopilador.RendimientosEstacionales.Add(vrf.Name + "Calor", yield_prc);
                // Only the heating mode reaches AddMedioambiente, and it uses the bare unit name
                // without the suffix.
                recopilador.AddMedioambiente(vrf.Name, electricidad, demanda);

                //Se añade al índice el ConsumoMensual en Medioambiente
                recopilador.GeneradoresDeCalefaccion.Add(new Generador
                {
                    ConsumoMensual = electricidad,
                    DemandaMensual = demanda,
                    ModoDeObtencion = "Usuario",
                    PotenciaNominal = recopilador.Potencias[vrf.Name + "Calor"],
                    RendimientoEstacional = recopilador.RendimientosEstacionales[vrf.Name + "Calor"],
                    RendimientoNominal = recopilador.RendimientosNominales[vrf.Name + "Calor"],
                    Nombre = vrf.Name + "Calor",
                    Tipo = IdfClassTranslator.Translate(vrf),
                    VectorEnergetico = Vector.ELECTRICIDAD
                });
            }
        }
    }
}
