/*
 * Reads plant loops from an EnergyPlus input model and picks out the domestic hot-water loops
 * together with the equipment that feeds them. The constructor builds one PlantLoop per PlantLoop
 * object, listing supply-side and demand-side components from their branch lists, without pipes
 * and pumps. GetACSPlantLoops then keeps the loops that serve WaterUse:Connections. For each one,
 * it replaces the supply list with the loop's own equipment plus the supply equipment of every
 * loop found upstream by recursive search, minus heat exchangers and tempering valves.
 */
using EpNet;
using EpNet.Results;


namespace OBRAVAN.Reporting.Sistemas
{
    /// <summary>
    /// Works only on the IdfReader given to the constructor, which fills PlantLoops once; every
    /// later query shares that list.
    /// </summary>
    public class RecopiladorACS
    {
        public IdfReader Idf { get; set; }

        /// <summary>
        /// Key = [Branch] field [Component Name];
        /// Value = [PlantLoop] Name
        /// </summary>
        public Dictionary<string, string> CircuitoDeGrifos { get; set; } = new();

        public Dictionary<string, string> CircuitoDeTanques { get; set; } = new();

        /// <summary>
        /// One entry per PlantLoop object, in the reader's order; GetACSPlantLoops and AguasArriba
        /// both read it, and GetACSPlantLoops overwrites the supply lists of the entries it
        /// returns.
        /// </summary>
        public List<PlantLoop> PlantLoops { get; set;} = new();

        public RecopiladorACS(IdfReader idf)
        {
            this.Idf = idf;
            this.GeneratePlantLoops();
        }

        private void ObtenerCircuitoDeGrifo()
        {
            foreach (var branch in Idf["Branch"].Where(x => x[2].Value.EqualsIgnoreCase("WaterUse:Connections")))
            {
                string Key = branch[3].Value;
                var BranchList = Idf["BranchList"].First(x => x.ContainsValue(branch.Name));
                var Value = Idf["PlantLoop"].First(x => x.ContainsValue(BranchList.Name)).Name;
                CircuitoDeGrifos.Add(Key, Value);
            }
        }

        private void ObtenerCircuitoDeTanque()
        {
            foreach (var branch in Idf["Branch"].Where(x => x[2].Value.IndexOf("WaterHeater:", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                string Key = branch[3].Value;
                var BranchList = Idf["BranchList"].First(x => x.ContainsValue(branch.Name));
                var Value = Idf["PlantLoop"].First(x => x.ContainsValue(BranchList.Name)).Name;
                CircuitoDeTanques.Add(Key, Value);
            }
        }

        private void GeneratePlantLoops()
        {
            List<IdfObject> Loops = Idf["PlantLoop"];
            PlantLoops = new();
            foreach (var Loop in Loops)
            {
                PlantLoop plantLoop = new();
                plantLoop.Name = Loop.Name;
                // Field 12 holds the supply-side branch list and field 16 the demand-side one; the
                // first matched entry of each list is skipped and each remaining entry is resolved
                // to its Branch object.
                foreach (var branch in Loop[12].Match("BranchList").Skip(1))
                {
                    var b = branch.Match("Branch");
                    // Branch fields after the first two come in groups of four, so a component
                    // type sits at 2, 6, 10 and so on, with its name right after it; a Branch with
                    // only two fields adds nothing.
                    for (int i = 2; i < b.Count; i += 4)
                    {
                        string tipo = b[i].Value;
                        // Any type containing Pipe anywhere, or starting with Pump:, is dropped,
                        // so neither lands in the equipment lists.
                        if (tipo.ContainsIgnoreCase("Pipe") || tipo.StartsWithIgnoreCase("Pump:")) continue;
                        plantLoop.SupplyEquipment.Add(new() { Name = b[i + 1].Value, Type = tipo });
                    }
                }
                foreach (var branch in Loop[16].Match("BranchList").Skip(1))
                {
                    var b = branch.Match("Branch");
                    for (int i = 2; i < b.Count; i += 4)
                    {
                        string tipo = b[i].Value;
                        if (tipo.ContainsIgnoreCase("Pipe") || tipo.StartsWithIgnoreCase("Pump:")) continue;
                        plantLoop.DemandEquipment.Add(new() { Name = b[i + 1].Value, Type = tipo });
                    }
                }
                PlantLoops.Add(plantLoop);
            }
        }

        public IEnumerable<PlantLoop> GetACSPlantLoops()
        {
            if (PlantLoops == null) GeneratePlantLoops();
            // The query is lazy: the loop below runs it once and the caller runs it again on
            // enumeration, which yields the same loops because only supply lists change.
            var x = PlantLoops.Where(x => x.DemandEquipment.Select(y => y.Type).ContainsIgnoreCase("WaterUse:Connections"));
            foreach (var loop in x)
            {
                // A fresh list lets AguasArriba append to it while it walks the loop's original
                // supply list, which stays unchanged during the walk.
                List<Equipment> supplyEquipment = new();
                foreach (var supply in loop.SupplyEquipment)
                {
                    supplyEquipment.Add(new() { Name = supply.Name , Type = supply.Type});
                }
                AguasArriba(supplyEquipment, loop);
                // Example: a loop supplied by a WaterHeater:Mixed and a
                // HeatExchanger:FluidToFluid, whose exchanger sits on the demand side of a boiler
                // loop, collects heater, exchanger, boiler; this step leaves heater and boiler.
                supplyEquipment.RemoveAll(result => result.Type.EqualsIgnoreCase("HeatExchanger:FluidToFluid") || result.Type.EqualsIgnoreCase("TemperingValve"));
                loop.SupplyEquipment = supplyEquipment;
            }
            return x;
        }
        

        /// <summary>
        /// Appends to supplyEquipment the supply equipment of each loop upstream of loop, then
        /// recurses into that loop, so equipment several loops away is collected too; nothing
        /// removes duplicates.
        /// </summary>
        private void AguasArriba(List<Equipment> supplyEquipment, PlantLoop loop)
        {
            
            for (int i = 0; i < loop.SupplyEquipment.Count; i++)
            {
                var supply = loop.SupplyEquipment[i];
                // A loop is upstream when it serves one of this loop's supply components on its
                // demand side, or when it is another loop that has a solar collector on its demand
                // side and lists the component among its own supply. Nothing guards against loops
                // that reach each other in a cycle.
                foreach (var recirc in PlantLoops.Where(x => x.DemandEquipment.Select(a => a.Name).ContainsIgnoreCase(supply.Name) || x != loop && x.DemandEquipment.Any(b => b.Type.StartsWithIgnoreCase("SolarCollector:")) && x.SupplyEquipment.Select(c => c.Name).ContainsIgnoreCase(supply.Name)))
                {
                    foreach (var recircEquipment in recirc.SupplyEquipment)
                    {
                        supplyEquipment.Add(new() { Name = recircEquipment.Name , Type = recircEquipment.Type});
                    }
                    AguasArriba(supplyEquipment, recirc);
                }
            }
        }
    }

    


    public class PlantLoop
    {
        public string Name { get; set; }
        public List<Equipment> SupplyEquipment { get; set; } = new();
        public List<Equipment> DemandEquipment { get; set; } = new();
        public ResultSet? DemandaGrifo { get; set; }
        /// <summary>
        /// Throws if the supply list holds no WaterHeater:Mixed or WaterHeater:Stratified, because
        /// First finds no match.
        /// </summary>
        public Equipment GetTanque => SupplyEquipment.First(x => x.Type.EqualsIgnoreCase("WaterHeater:Mixed") || x.Type.EqualsIgnoreCase("WaterHeater:Stratified"));
        public bool soloTanque => SupplyEquipment.Count == 1;
        /// <summary>
        /// Also true when there is no demand equipment at all, since All on an empty list is true.
        /// </summary>
        public bool soloGrifos => DemandEquipment.All(x => x.Type.EqualsIgnoreCase("WaterUse:Connections"));
    }

    public class Equipment
    {
        public string Name { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Defaults to Electricity; nothing here changes it.
        /// </summary>
        public string Fuel { get; set; } = "Electricity";
        public string? DXCoilName { get; set; }
        public string? WaterHeaterName { get; set; }
    }
}
