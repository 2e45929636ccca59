/*
 * Reads every PlantLoop in the IDF into supply-side and demand-side component lists, leaving out
 * pipes and pumps, then derives the domestic hot water loops from them. A loop counts as domestic
 * hot water when its demand side holds a WaterUse:Connections object; its supply list is then
 * widened by walking to other loops that feed its supply components, and solar collectors tied to
 * its tanks are added. The constructor runs the two steps in that order, since the second reads
 * AllPlantLoops and sets tank flags on Component objects shared with it.
 */
using EpNet;

namespace OBRAVAN.Reporting.Resultados
{
    public class PlantLoops
    {
        /// <summary>
        /// Every plant loop with its pipe- and pump-free component lists, in IDF order.
        /// </summary>
        public List<PlantLoop> AllPlantLoops;

        /// <summary>
        /// Only loops serving WaterUse:Connections, with supply lists extended by upstream
        /// equipment.
        /// </summary>
        public List<PlantLoop> ACSPlantLoops;

        public PlantLoops(IdfReader Idf)
        {
            GeneratePlantLoopComponents(Idf);
            GenerateACSLoops();
        }

        private void GeneratePlantLoopComponents(IdfReader Idf)
        {
            List<IdfObject> Loops = Idf["PlantLoop"];
            AllPlantLoops = new List<PlantLoop>();

            foreach (var loop in Loops)
            {
                var model = new PlantLoop();
                model.Name = loop.Name;

                //BUild the components of each loop.

                foreach (var x in loop[12].Match("BranchList").Skip(1))
                {
                    // Field 12 of the loop names the supply-side BranchList; Skip(1) drops the
                    // list's own name, and each remaining value is resolved to its Branch object.
                    var branch = x.Match("Branch");

                    for (int i = 2; i < branch.Count; i += 4)
                    {
                        string type = branch[i].Value;

                        // Pipes and pumps are dropped so only equipment that heats, cools or
                        // stores water remains.
                        if (type.ContainsIgnoreCase("Pipe") || type.StartsWithIgnoreCase("Pump:")) continue;

                        Component component = new Component();

                        component.Name = branch[i + 1].Value;
                        component.Type = type;

                        model.SupplyEquipment.Add(component);
                    }
                }

                // Field 16 names the demand-side BranchList, read the same way as the supply side.
                foreach (var x in loop[16].Match("BranchList").Skip(1))
                {
                    var branch = x.Match("Branch");

                    for (int i = 2; i < branch.Count; i += 4)
                    {
                        string type = branch[i].Value;

                        if (type.ContainsIgnoreCase("Pipe") || type.StartsWithIgnoreCase("Pump:")) continue;

                        Component component = new Component();

                        component.Name = branch[i + 1].Value;
                        component.Type = type;

                        model.DemandEquipment.Add(component);
                    }
                }

                //We add the tanks of heat pump water heaters as supply equipment.

                List<Component> tanquesBombaCalor = new List<Component>();
                foreach (var component in model.SupplyEquipment)
                {
                    if (component.Type.StartsWith("WaterHeater:HeatPump:", StringComparison.OrdinalIgnoreCase))
                    {
                        // First throws if no pumped- or wrapped-condenser heat pump water heater
                        // has this name.
                        var wh = Idf[new string[] { "WaterHeater:HeatPump:PumpedCondenser", "WaterHeater:HeatPump:WrappedCondenser" }].First(o => string.Equals(o.Name, component.Name, StringComparison.OrdinalIgnoreCase));
                        // The tank is marked as a hot water or heating tank from the start.
                        tanquesBombaCalor.Add(new Component { Name = wh["Tank Name"].Value, Type = wh["Tank Object Type"], EsTanqueAcsOCalefaccion = true });
                    }
                }
                // Tanks are gathered in a separate list and added afterwards, because adding to
                // SupplyEquipment inside its own foreach would throw InvalidOperationException.
                model.SupplyEquipment.AddRange(tanquesBombaCalor);

                AllPlantLoops.Add(model);

            }
        }

        private void GenerateACSLoops()
        {
            // Matching is on the component type, so one WaterUse:Connections anywhere on the
            // demand side is enough.
            var loops = AllPlantLoops.Where(x => x.DemandEquipment.Select(y => y.Type).ContainsIgnoreCase("WaterUse:Connections"));

            ACSPlantLoops = new List<PlantLoop>();

            foreach (var loop in loops)
            {
                PlantLoop acsLoop = new PlantLoop { Name = loop.Name };

                // The demand list is shared by reference with the loop in AllPlantLoops, not
                // copied.
                acsLoop.DemandEquipment = loop.DemandEquipment;

                foreach (Component equipment in loop.SupplyEquipment)
                {
                    if (equipment.Type.EqualsIgnoreCase("WaterHeater:Mixed") || equipment.Type.EqualsIgnoreCase("WaterHeater:Stratified"))
                    {
                        // The flag is set on the same Component instance held in AllPlantLoops, so
                        // that loop's entry changes too.
                        equipment.EsTanqueAcsOCalefaccion = true;
                    }

                    acsLoop.SupplyEquipment.Add(equipment);
                }

                // Runs before the removal below, because the heat exchangers and tempering valves
                // are what link this loop to the loops that feed it.
                AguasArriba(acsLoop.SupplyEquipment, loop);

                // For example, if this loop's supply has a HeatExchanger:FluidToFluid named HX and
                // a boiler loop lists HX on its demand side, the boiler loop's supply equipment
                // has already been added and HX itself is now dropped.
                acsLoop.SupplyEquipment.RemoveAll(r => r.Type.EqualsIgnoreCase("HeatExchanger:FluidToFluid") || r.Type.EqualsIgnoreCase("TemperingValve"));

                ACSPlantLoops.Add(acsLoop);
            }
        }

        /// <summary>
        /// Adds to supplyEquipment every component upstream of loop's supply side, recursing
        /// through chains of loops, and pulls in flat-plate solar collectors from loops that share
        /// a supply component.
        /// </summary>
        private void AguasArriba(List<Component> supplyEquipment, PlantLoop loop)
        {
            // Iterates the source loop's own list, not supplyEquipment, so components added here
            // do not lengthen this loop.
            for (int i = 0; i < loop.SupplyEquipment.Count; i++)
            {
                Component component = loop.SupplyEquipment[i];

                foreach (PlantLoop otherLoop in AllPlantLoops)
                {

                    // The component is demand equipment of otherLoop, so otherLoop's supply equipment
                    // feeds it.
                    if (otherLoop.DemandEquipment.Select(x => x.Name).ContainsIgnoreCase(component.Name))
                    {
                        // Recursing first means equipment further upstream is added before
                        // otherLoop's own supply equipment.
                        AguasArriba(supplyEquipment, otherLoop);
                        foreach (Component otherComponent in otherLoop.SupplyEquipment)
                        {
                            supplyEquipment.Add(otherComponent);
                        }
                        // A component found on otherLoop's demand side is not also checked against
                        // its supply side.
                        continue;
                    }

                    if (otherLoop.SupplyEquipment.Select(x => x.Name).ContainsIgnoreCase(component.Name))
                    {
                        foreach (Component otherComponent in otherLoop.DemandEquipment)
                        {
                            // Only solar collectors on otherLoop's demand side are added; its
                            // other demand equipment is ignored.
                            if (otherComponent.Type.IndexOf("SolarCollector:FlatPlate:Water", StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                supplyEquipment.Add(otherComponent);

                                // Items on otherLoop's supply side become solar tanks rather than
                                // plain heating tanks.
                                foreach (Component item in supplyEquipment)
                                {
                                    // Each collected item that also sits on otherLoop's supply
                                    // side is flagged as a solar tank, replacing any hot water
                                    // tank flag set earlier.
                                    if (otherLoop.SupplyEquipment.Select(o => o.Name).Contains(item.Name))
                                    {
                                        item.EsTanqueAcsOCalefaccion = false;
                                        item.EsTanqueSolar = true;
                                    }
                                }
                            }
                        }
                    }

                }
            }


        }



    }
}
