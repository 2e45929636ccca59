/*
 * Splits the facility's monthly solar-water meter between hot water (ACS) and heating for each ACS
 * plant loop. A loop needs flat-plate collectors and water-use connections to be considered. Solar
 * is credited to ACS up to the loop's demand. A loop with other demand equipment and a positive
 * yearly surplus also credits the monthly surplus to heating. Each loop's two shares are added to
 * eso under its name and taken off the facility meter. Any remainder is reported as heating under
 * "Resto Calefaccion".
 */
using OBRAVAN.Reporting.Resultados;
using EpNet.Results;
using EpNet;
using System.Collections.Generic;
using System.Linq;

namespace WelvaRo.Core.Reporting.Resultados.Helpers.ACS.Manager
{
    internal class GeneradorACSyCalefaccionSolar
        {
            public void GenerarProduccionSolar(PlantLoops plantloops, IdfReader idf, EsoReader eso)
            {
                // Recopilar los datos de produccion de equipos solares
                var colectoresPlacaPlanaAguaACS = eso["SolarWater:Facility"].GetFirstMonthly(); // ACS

                // Without the facility SolarWater meter, nothing is split and eso is left
                // unchanged.
                if(colectoresPlacaPlanaAguaACS == null)
                {
                    return;
                }

                foreach (var acsLoop in plantloops.ACSPlantLoops)
                {
                    // Recopilar los sumideros de calor del loop. Por una parte la demanda de ACS y por otra la demanda de calefaccion, pues si el suministro es excedentario se utilizará
                    // para calefacción
                    EpNet.Results.ResultSet produccionSolarLoop = null;
                    foreach (var equipment in acsLoop.SupplyEquipment)
                    {
                            if (equipment.Type.Equals("SolarCollector:FlatPlate:Water", System.StringComparison.OrdinalIgnoreCase))
                            {
                                // Sums the monthly output of every flat-plate collector on the
                                // loop's supply side; loops with none are skipped below.
                                produccionSolarLoop += eso["Solar Collector Heat Transfer Energy"].GetFirstMonthly(c => c.Equals(equipment.Name, System.StringComparison.OrdinalIgnoreCase));
                            }
                    }

                    if (produccionSolarLoop == null)
                        continue;

                    ResultSet demandaACSloop = null;
                    // Set when any demand component is not a water-use connection, meaning the
                    // loop has another load that can absorb solar surplus.
                    bool hayCarga = false;
                    foreach (var equipment in acsLoop.DemandEquipment)
                    {
                        if (equipment.Type.Equals("WaterUse:Connections", System.StringComparison.OrdinalIgnoreCase))
                        {
                            demandaACSloop += eso["Water Use Connections Plant Hot Water Energy"].GetFirstMonthly(c => c.Equals(equipment.Name, System.StringComparison.OrdinalIgnoreCase));
                        }
                        else
                        {
                            hayCarga = true;
                        }
                    }

                    if (demandaACSloop == null)
                        continue;

                    var sumideroResto = produccionSolarLoop - demandaACSloop;

                    List<double> sobranteCalefaccion = new();
                    List<double> solarACSAprovechado = new();
                    // Surplus goes to heating only if the yearly difference is positive and the
                    // loop has another load. Example: production 500 and demand 300 gives heating
                    // 200 and ACS 300; production 200 and demand 300 gives heating 0 and ACS 200.
                    if (sumideroResto.Total() > 0 & hayCarga)// generación que rebasa consumo de acs, se tiene carga de calefacción
                    {
                        for (int i = 0; i < 12; i++)
                        {
                            if (sumideroResto[i] > 0)
                            {
                                sobranteCalefaccion.Add(sumideroResto[i]);
                                // In surplus months the ACS credit is capped at that month's
                                // demand.
                                solarACSAprovechado.Add(demandaACSloop[i]);
                            }
                            else// se consume lo generado en ACS
                            {
                                sobranteCalefaccion.Add(0);// si no hipotetico sobrante
                                if (produccionSolarLoop[i] > 0)
                                {
                                    solarACSAprovechado.Add(produccionSolarLoop[i]);
                                }
                                else
                                {
                                    solarACSAprovechado.Add(0);
                                }
                            }
                        }
                    }
                    else// no hay sobrante a calefacción
                    {
                        // With no heating share, all positive production is credited to ACS, even
                        // where it exceeds demand; negative months count as 0.
                        for (int i = 0; i < 12; i++)
                        {
                            sobranteCalefaccion.Add(0);
                            if (produccionSolarLoop[i] > 0)
                            {
                                solarACSAprovechado.Add(produccionSolarLoop[i]);
                            }
                            else
                            {
                                solarACSAprovechado.Add(0);
                            }
                        }
                    }

                // The clones only carry the loop name and report type, since every month is
                // overwritten below.
                var solarcalefaccionloop = produccionSolarLoop.Clone().SetReportType("CalefaccionSolar").SetComponent(acsLoop.Name);
                // Both copies of the collector output are overwritten month by month with the
                // ACS and heating shares.
                var solarACSloop = produccionSolarLoop.Clone().SetReportType("ACSsolar").SetComponent(acsLoop.Name);
                // Assumes exactly 12 monthly values in every series and list used here.
                for (int i = 0; i < 12; i++)
                {
                    // Removes from the facility meter the solar credited to ACS and to the loop's
                    // heating, so what is left is solar not yet assigned.
                    colectoresPlacaPlanaAguaACS.DataSet[i] -= solarACSAprovechado[i] + sobranteCalefaccion[i];
                    solarcalefaccionloop[i] = sobranteCalefaccion[i];
                    solarACSloop[i] = solarACSAprovechado[i];
                }
                    eso.Add(solarcalefaccionloop);
                    eso.Add(solarACSloop);

                }
            // The remainder is reported only when some month exceeds 1; negative months are
            // written as 0.
            if (colectoresPlacaPlanaAguaACS.DataSet.Any(x => x > 1))
                {
                    var solarCalefaccion = colectoresPlacaPlanaAguaACS.Clone().SetReportType("CalefaccionSolar").SetComponent("Resto Calefaccion");
                    for (int i = 0; i < 12; i++)
                    {
                        if (colectoresPlacaPlanaAguaACS.DataSet[i] > 0)
                        {
                            solarCalefaccion[i] = colectoresPlacaPlanaAguaACS.DataSet[i];
                        }
                        else
                        {
                            solarCalefaccion[i] = 0;
                        }
                    }
                    eso.Add(solarCalefaccion);
            }
        }
    }
}
