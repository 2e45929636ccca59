/*
 * Builds an AirLoop summary for every AirLoopHVAC object in the IDF as soon as it is constructed.
 * For each loop it follows the loop's BranchList to its Branch objects, collects each component's
 * type and name, and attaches the zones reported by GetAirloopZones. It then scans those
 * components: outdoor-air systems are followed into their controller and equipment lists to set
 * the economizer, recovery and evaporative flags, and fans are recorded by name.
 */
using EpNet;
using EpNet.Helpers;

namespace OBRAVAN.Reporting.Resultados
{
    public class AirLoops
    {
        /// <summary>
        /// Filled once by the constructor, in the same order as the AirLoopHVAC objects in the IDF.
        /// </summary>
        public List<AirLoop> List;

        public AirLoops(IdfReader Idf)
        {
            GenerateAirloopComponents(Idf);
        }
        private void GenerateAirloopComponents(IdfReader Idf)
        {
            List<IdfObject> Loops = Idf["AirLoopHVAC"];
            List = new List<AirLoop>();

            Dictionary<string, List<string>> airloopZones = Idf.GetAirloopZones();
            
            foreach (var loop in Loops)
            {
                // Field 4 of the loop names its BranchList; Skip(1) drops the list's own name so
                // only branch names remain. First throws if no BranchList has that name.
                List<string> branches = Idf["BranchList"].First(x => string.Equals(x[0].Value, loop[4].Value, StringComparison.OrdinalIgnoreCase)).Fields.Select(f => f.Value).Skip(1).ToList();
                var ramas = Idf["Branch"].Where(x => branches.ContainsIgnoreCase(x[0].Value));

                AirLoop model = new AirLoop
                {
                    Name = loop.Name,
                };

                foreach (var rama in ramas)
                {
                    // A Branch holds repeating groups of four fields starting at index 2, with the
                    // component type first and its name second, so a branch with two components
                    // yields the pairs at 2/3 and 6/7.
                    for (int i = 2; i < rama.Count; i += 4)
                    {
                        Component component = new Component();

                        component.Type = rama[i].Value;
                        component.Name = rama[i + 1].Value;
                        model.Components.Add(component);
                    }
                }

                // The indexer throws KeyNotFoundException if GetAirloopZones returned no entry for
                // this loop's name.
                model.Zones = airloopZones[model.Name];

                foreach (var element in model.Components)
                {
                    if (string.Equals(element.Type, "AirLoopHVAC:OutdoorAirSystem", StringComparison.OrdinalIgnoreCase))
                    {
                        model.HasOutdoor = true;

                        // Field 1 of the outdoor-air system names its controller list and field 2
                        // names its equipment list.
                        var outdoor = Idf["AirLoopHVAC:OutdoorAirSystem"].Find(element.Name);
                        
                        string controllerList = outdoor[1].Value;
                        IdfObject? controladores = Idf["AirLoopHVAC:ControllerList"].Find(controllerList);

                        if (controladores != null)
                        {
                            // Controller lists hold type/name pairs from index 1, so types sit at
                            // odd indices and names follow them.
                            for (int i = 1; i < controladores.Count; i += 2)
                            {
                                // Any outdoor-air controller whose field 7 is not "NoEconomizer"
                                // marks the loop as having an economizer; once set, the flag is
                                // never cleared.
                                if (controladores[i] == "Controller:OutdoorAir" && !Idf["Controller:OutdoorAir"].Find(controladores[i + 1]!)[7].Value.EqualsIgnoreCase("NoEconomizer"))
                                {
                                    model.Economizer = true;
                                }
                            }
                        }

                        string equipmentListName = outdoor[2].Value;

                        IdfObject? equipmentList = Idf["AirLoopHVAC:OutdoorAirSystem:EquipmentList"].Find(equipmentListName);

                        if (equipmentList != null)
                        {
                            // Equipment lists also hold type/name pairs from index 1; the match is
                            // a case-insensitive substring test on the type, so every heat
                            // exchanger or evaporative cooler variant counts.
                            for (int i = 1; i < equipmentList.Count; i += 2)
                            {
                                if (equipmentList[i].ContainsIgnoreCase("HeatExchanger"))
                                {
                                    model.Recovery = true;
                                }

                                if (equipmentList[i].ContainsIgnoreCase("EvaporativeCooler"))
                                {
                                    model.Evaporative = true;
                                }
                            }
                        }
                    }


                    // Any component whose type begins with "Fan:" is listed, so fans on several
                    // branches all appear, in branch order.
                    if (element.Type.StartsWith("Fan:", StringComparison.OrdinalIgnoreCase))
                    {
                        model.Fans.Add(element.Name);
                    }

                }

                List.Add(model);
            }
        }
    }

}
