// Stands in for EnergyPlus' heat balance, ideal loads, HVAC and water systems: a steady-state zone
// balance per time step (no thermal mass, no heat flow between zones) whose loads go to ideal loads
// or are shared out over the heating / cooling equipment. Every computed quantity goes into a named
// slot ("<variable>|<key>") that the ESO writer reads; meters sum the slots of their end uses.
using EpNet;
using EpNet.Helpers;

namespace EnergyPlusStub;

class Zone
{
    public string Name, HSp, CSp, Ideal, PeakHAt = "", PeakCAt = "";
    public double Area, Volume, Mult = 1, Mech, PeakH, PeakC, Temp = 20, OccHours, OccPeople, OccInf, OccVent, UnmetH, UnmetC, UnmetHOcc, UnmetCOcc;
    public bool Controlled, Hvac;
    public List<Surf> Surfs;
    public List<Gain> Gains;
    public List<Flow> Flows;
    public int SWin, STemp, SAir, SInf;
    public int[] SIdeal;
}

class Gain { public string Cls, Name, SchName, Fuel = "Electricity", Sub = "General"; public Zone Z; public int Sch, Act = -1, Slot, ZSlot; public double Level, Lost, Latent, Sens = 1, Return; }
class Flow { public Zone Z; public int Sch; public double Q, A = 1, B, C, D; public bool Vent; }
class Prod { public IdfObject O; public string Cls, Fuel, Out; public char Role; public double Cap, Eff, Peak; public int SOut, SOut2 = -1, SIn = -1; }

class Simulation
{
    // class | role (H/C primary, h/c secondary) | capacity field | efficiency field (-2: field 7 / field 8)
    // | default efficiency | fuel (#n: field n) | output variable | input variable ({0}: fuel)
    const string Specs = """
        Boiler:HotWater|H|2|3|0.8|#1|Boiler Heating Energy|Boiler {0} Energy
        DistrictHeating|H|3|-1|1|DistrictHeating|District Heating Hot Water Energy|
        Coil:Heating:Electric|H|3|2|1|Electricity|Heating Coil Heating Energy|Heating Coil {0} Energy
        Coil:Heating:Fuel|H|4|3|0.8|#2|Heating Coil Heating Energy|Heating Coil {0} Energy
        Coil:Heating:DX:SingleSpeed|H|2|3|3|Electricity|Heating Coil Heating Energy|Heating Coil {0} Energy
        HeatPump:WaterToWater:EquationFit:Heating|H|7|-2|3|Electricity|Heat Pump Load Side Heat Transfer Energy|Heat Pump {0} Energy
        ZoneHVAC:Baseboard:Convective:Electric|H|3|6|1|Electricity|Baseboard Total Heating Energy|Baseboard {0} Energy
        AirConditioner:VariableRefrigerantFlow|H|16|18|3|Electricity|VRF Heat Pump Total Heating Rate|VRF Heat Pump Heating Electricity Rate
        Coil:Heating:Water|h|0|-1|1||Heating Coil Heating Energy|
        Coil:Heating:DX:VariableRefrigerantFlow|h|0|-1|1||Heating Coil Heating Energy|
        ZoneHVAC:Baseboard:RadiantConvective:Water|h|0|-1|1||Baseboard Total Heating Energy|
        Chiller:Electric:EIR|C|1|2|3|Electricity|Chiller Evaporator Cooling Energy|Chiller {0} Energy
        Chiller:Electric:ReformulatedEIR|C|1|2|3|Electricity|Chiller Evaporator Cooling Energy|Chiller {0} Energy
        Chiller:Electric|C|2|3|3|Electricity|Chiller Evaporator Cooling Energy|Chiller {0} Energy
        Chiller:Absorption|C|1|-1|0.7|#23|Chiller Evaporator Cooling Energy|Chiller Source {0} Energy
        Chiller:Absorption:Indirect|C|1|-1|0.7|#25|Chiller Evaporator Cooling Energy|Chiller Source {0} Energy
        DistrictCooling|C|3|-1|1|DistrictCooling|District Cooling Chilled Water Energy|
        Coil:Cooling:DX:SingleSpeed|C|2|4|3|Electricity|Cooling Coil Total Cooling Energy|Cooling Coil {0} Energy
        Coil:Cooling:DX:TwoSpeed|C|2|4|3|Electricity|Cooling Coil Total Cooling Energy|Cooling Coil {0} Energy
        HeatPump:WaterToWater:EquationFit:Cooling|C|7|-2|3|Electricity|Heat Pump Load Side Heat Transfer Energy|Heat Pump {0} Energy
        AirConditioner:VariableRefrigerantFlow|C|2|3|3|Electricity|VRF Heat Pump Total Cooling Rate|VRF Heat Pump Cooling Electricity Rate
        Coil:Cooling:Water|c|0|-1|1||Cooling Coil Total Cooling Energy|
        Coil:Cooling:Water:DetailedGeometry|c|0|-1|1||Cooling Coil Total Cooling Energy|
        Coil:Cooling:DX:VariableRefrigerantFlow|c|0|-1|1||Cooling Coil Total Cooling Energy|
        """;
    static readonly string[] IdealVars = { "Supply Air Sensible Heating", "Supply Air Total Heating", "Zone Sensible Heating", "Zone Total Heating",
        "Supply Air Sensible Cooling", "Supply Air Total Cooling", "Zone Sensible Cooling", "Zone Total Cooling" };

    public readonly IdfReader Idf;
    public readonly Schedules Sch;
    public readonly Weather W;
    public readonly List<Zone> Zones = new();
    public readonly List<Surf> Surfs;
    public readonly List<Gain> Gains = new();
    readonly List<Flow> _flows = new();
    public readonly List<Prod> Prods = new(), Heaters = new();
    readonly List<(int Kind, double P, int Sch, int Slot)> _aux = new();
    readonly List<(IdfObject O, int Flow, int Target, int Hot, int Cold, int[] S)> _wue = new();
    readonly List<(int[] Eq, int[] S)> _wuc = new();
    readonly Dictionary<string, int> _slot = new(StringComparer.OrdinalIgnoreCase);
    public readonly List<(string Fuel, string Use, string Sub, string Zone, int Slot)> Meters = new();
    public readonly Dictionary<string, string> EquipZone = new(StringComparer.OrdinalIgnoreCase);
    public double[] V;
    public double UnmetFacility;
    readonly (int Id, int Slot)[] _schSlots;
    readonly int _env, _mains = -1;
    readonly double _tg, _mainsAvg = 10, _mainsAmp;
    List<Prod>[] _roles;

    public int Slot(string v, string key) { var k = v + "|" + key; if (!_slot.TryGetValue(k, out var i)) _slot[k] = i = _slot.Count; return i; }
    public int Find(string v, string key) => _slot.TryGetValue(v + "|" + key, out var i) ? i : -1;
    public IEnumerable<string> SlotNames => _slot.Keys;

    public Simulation(IdfReader idf, Weather w, List<string> problems)
    {
        Idf = idf; W = w; Sch = new Schedules(idf); _tg = w.MeanT;
        Surfs = Surf.Read(idf, Cons.Read(idf), problems);
        foreach (var o in idf["Zone"])
        {
            var z = new Zone { Name = o.Name, Mult = o.N(6, 1) > 0 ? o.N(6, 1) : 1, Surfs = Surfs.Where(s => s.ZoneName.Is(o.Name)).ToList() };
            z.Area = o.N(9) > 0 ? o.N(9) : z.Surfs.Where(s => s.Type.Is("Floor")).Sum(s => s.Area);
            z.Volume = o.N(8) > 0 ? o.N(8) : z.Area * (o.N(7) > 0 ? o.N(7) : 3);
            try { z.Mech = o.GetOutdoorAirFlow(); } catch { }
            Zones.Add(z);
        }
        foreach (var s in Surfs.Where(s => !Zones.Any(z => z.Name.Is(s.ZoneName))))
            problems.Add($"Surface=\"{s.Name}\", invalid Zone Name=\"{s.ZoneName}\".");
        _env = Slot("Site Outdoor Air Drybulb Temperature", "Environment");
        foreach (var s in Surfs)
        {
            string p = "Surface Outside Face ", q = "Surface Window ";
            (s.SIncident, s.SCos, s.SSunlit) = (Slot(p + "Incident Solar Radiation Rate per Area", s.Name), Slot(p + "Beam Solar Incident Angle Cosine Value", s.Name), Slot(p + "Sunlit Fraction", s.Name));
            if (s.Window) (s.STrans, s.SGain, s.STsol) = (Slot(q + "Transmitted Solar Radiation Energy", s.Name), Slot(q + "Heat Gain Rate", s.Name), Slot(q + "System Solar Transmittance", s.Name));
        }
        _schSlots = Sch.Names.Select(n => (Sch.Id(n), Slot("Schedule Value", n))).ToArray();
        ReadGains(problems);
        ReadControls();
        foreach (var z in Zones)
        {
            (z.SWin, z.STemp, z.SAir, z.SInf) = (Slot("Zone Windows Total Transmitted Solar Radiation Energy", z.Name), Slot("Zone Mean Air Temperature", z.Name),
                Slot("Zone Air Temperature", z.Name), Slot("Zone Infiltration Air Change Rate", z.Name));
            z.SIdeal = z.Ideal == null ? null : IdealVars.Select(v => Slot($"Zone Ideal Loads {v} Energy", z.Ideal)).ToArray();
            z.Gains = Gains.Where(g => g.Z == z).ToList();
            z.Flows = _flows.Where(f => f.Z == z).ToList();
        }
        ReadHvac();
        var mains = idf["Site:WaterMainsTemperature"].FirstOrDefault();
        if (mains != null && mains.S(0).Is("Schedule")) _mains = Sch.Id(mains.S(1));
        if (mains != null && mains.S(0).Is("Correlation")) { _mainsAvg = mains.N(2, 10); _mainsAmp = mains.N(3) / 2; }
        ReadWater();
        V = new double[_slot.Count];
    }

    IEnumerable<Zone> ZonesOf(string name) => Idf["ZoneList"].FirstOrDefault(l => l.Name.Is(name)) is { } list
        ? Enumerable.Range(1, list.Count - 1).Select(i => Zones.FirstOrDefault(z => z.Name.Is(list.S(i)))).Where(z => z != null)
        : Zones.Where(z => z.Name.Is(name));

    void ReadGains(List<string> problems)
    {
        // class, zone, schedule, method, level (then per area, per person), fuel, latent, lost, subcategory fields
        var kinds = new (string Cls, int Z, int S, int M, int L, int Fuel, int Lat, int Lost, int Sub)[]
        {
            ("People", 1, 2, 3, 4, -1, -1, -1, -1), ("Lights", 1, 2, 3, 4, -1, -1, -1, 11),
            ("ElectricEquipment", 1, 2, 3, 4, -1, 7, 9, 10), ("OtherEquipment", 2, 3, 4, 5, 1, 8, 10, 12),
        };
        double people(Zone z) => Gains.Where(g => g.Cls == "People" && g.Z == z).Sum(g => g.Level);
        foreach (var k in kinds)
            foreach (var o in Idf[k.Cls])
            {
                var zones = ZonesOf(o.S(k.Z)).ToList();
                if (zones.Count == 0) problems.Add($"{k.Cls}=\"{o.Name}\", invalid Zone or ZoneList Name=\"{o.S(k.Z)}\".");
                foreach (var z in zones)
                {
                    var m = o.S(k.M);
                    var g = new Gain { Cls = k.Cls, Name = zones.Count > 1 ? z.Name + " " + o.Name : o.Name, Z = z, SchName = o.S(k.S), Sch = Sch.Id(o.S(k.S)) };
                    g.Level = m.EndsWith("/Area") ? o.N(k.L + 1) * z.Area : m.Is("Area/Person") ? z.Area / Math.Max(1e-6, o.N(k.L + 2))
                        : m.EndsWith("/Person") ? o.N(k.L + 2) * people(z) : o.N(k.L);
                    if (k.Fuel >= 0) g.Fuel = o.S(k.Fuel);
                    if (k.Lat >= 0) (g.Latent, g.Lost) = (o.N(k.Lat), o.N(k.Lost));
                    if (k.Sub >= 0 && o.S(k.Sub) != "") g.Sub = o.S(k.Sub);
                    // A blank sensible heat fraction reads 0.6 in this stub, whereas EnergyPlus by
                    // default calculates it from the activity level and the zone air temperature.
                    if (k.Cls == "People") (g.Act, g.Sens) = (Sch.Id(o.S(9)), o.N(8, 0.6));
                    if (k.Cls == "Lights") g.Return = o.N(7);
                    var (v, use) = k.Cls switch
                    {
                        "People" => ("People Occupant Count", null),
                        "Lights" => ("Lights Electricity Energy", "InteriorLights"),
                        "ElectricEquipment" => ("Electric Equipment Electricity Energy", "InteriorEquipment"),
                        _ => ($"Other Equipment {g.Fuel} Energy", "InteriorEquipment"),
                    };
                    (g.Slot, g.ZSlot) = (Slot(v, g.Name), Slot("Zone " + v, z.Name));
                    if (use != null && g.Fuel != "" && !g.Fuel.Is("None")) Meters.Add((g.Fuel, use, g.Sub, z.Name, g.Slot));
                    Gains.Add(g);
                }
            }
        foreach (var (cls, vent) in new[] { ("ZoneInfiltration:DesignFlowRate", false), ("ZoneVentilation:DesignFlowRate", true) })
            foreach (var o in Idf[cls])
                foreach (var z in ZonesOf(o.S(1)))
                {
                    var m = o.S(3); int c = vent ? 11 : 8;
                    double ext = z.Surfs.Where(s => s.Outdoor && (m.Is("Flow/ExteriorArea") || s.Type.Is("Wall") || s.Window)).Sum(s => s.Area);
                    var f = new Flow { Z = z, Sch = Sch.Id(o.S(2)), Vent = vent, Q = m.Is("Flow/Area") ? o.N(5) * z.Area : m.Is("AirChanges/Hour") ? o.N(7) * z.Volume / 3600
                        : m.Is("Flow/Person") ? o.N(6) * people(z) : m.Starts("Flow/Exterior") ? o.N(6) * ext : o.N(4) };
                    if (Enumerable.Range(c, 4).Any(i => o.S(i) != "")) (f.A, f.B, f.C, f.D) = (o.N(c), o.N(c + 1), o.N(c + 2), o.N(c + 3));
                    _flows.Add(f);
                }
    }

    void ReadControls()
    {
        foreach (var t in Idf["ZoneControl:Thermostat"])
            foreach (var z in ZonesOf(t.S(1)))
            {
                z.Controlled = true;
                for (int i = 3; i + 1 < t.Count; i += 2)
                {
                    var sp = Idf[t.S(i)].FirstOrDefault(o => o.Name.Is(t.S(i + 1)));
                    if (sp == null) continue;
                    bool dual = sp.IdfClass.Is("ThermostatSetpoint:DualSetpoint");
                    if (!sp.IdfClass.EndsWith("SingleCooling")) z.HSp ??= sp.S(1);
                    if (!sp.IdfClass.EndsWith("SingleHeating")) z.CSp ??= sp.S(dual ? 2 : 1);
                }
            }
        foreach (var c in Idf["ZoneHVAC:EquipmentConnections"])
        {
            var z = Zones.FirstOrDefault(x => x.Name.Is(c.S(0)));
            var list = Idf["ZoneHVAC:EquipmentList"].FirstOrDefault(l => l.Name.Is(c.S(1)));
            if (z == null || list == null) continue;
            for (int i = 2; i + 1 < list.Count; i++)
                if (Idf[list.S(i)].FirstOrDefault(o => o.Name.Is(list.S(i + 1))) is { } item)
                {
                    EquipZone[item.Name] = z.Name;
                    if (item.IdfClass.Is("ZoneHVAC:IdealLoadsAirSystem")) z.Ideal = item.Name; else z.Hvac = true;
                }
            if (z.Ideal == null) continue;
            Meters.Add(("DistrictHeating", "Heating", "General", z.Name, Slot("Zone Ideal Loads Supply Air Total Heating Energy", z.Ideal)));
            Meters.Add(("DistrictCooling", "Cooling", "General", z.Name, Slot("Zone Ideal Loads Supply Air Total Cooling Energy", z.Ideal)));
        }
    }

    void ReadHvac()
    {
        foreach (var line in Specs.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var p = line.Split('|');
            int cap = int.Parse(p[2]), effField = int.Parse(p[3]);
            double defEff = double.Parse(p[4], X.Inv);
            foreach (var o in Idf[p[0]])
            {
                var fuel = p[5].StartsWith('#') ? o.S(int.Parse(p[5][1..])) : p[5];
                double eff = effField >= 0 ? o.N(effField, defEff) : effField == -2 && o.N(8) > 0 ? o.N(7) / o.N(8) : defEff;
                var d = new Prod { O = o, Cls = p[0], Role = p[1][0], Out = p[6], Fuel = fuel, Cap = o.N(cap), Eff = eff > 0 ? eff : defEff, SOut = Slot(p[6], o.Name) };
                if (p[0].Starts("Coil:Cooling")) d.SOut2 = Slot("Cooling Coil Sensible Cooling Energy", o.Name);
                if (p[7] != "") d.SIn = Slot(string.Format(p[7], fuel.Is("HotWater") ? "Hot Water" : fuel), o.Name);
                // Equipment whose output variable is a rate, which is the case for the VRF rows of
                // Specs, gets no heating or cooling meter entry in this stub. EnergyPlus does
                // meter VRF electricity.
                if (d.Role is 'H' or 'C' && !p[6].EndsWith("Rate"))
                    Meters.Add((fuel, d.Role == 'H' ? "Heating" : "Cooling", "General", "", d.SIn >= 0 ? d.SIn : d.SOut));
                Prods.Add(d);
            }
        }
        double volume = Zones.Where(z => z.Hvac).Sum(z => z.Volume * z.Mult);
        var fans = Idf.Where(o => o.IdfClass.Starts("Fan:")).ToList();
        foreach (var f in fans)
        {
            bool sys = f.IdfClass.Is("Fan:SystemModel");
            double flow = f.N(4) > 0 ? f.N(4) : 4 * volume / 3600 / fans.Count; // autosized: 4 air changes of the zones with HVAC
            double p = sys && f.N(10) > 0 ? f.N(10) : f.N(sys ? 7 : 3, 500) * flow / (sys ? 0.6 : f.N(2, 0.6));
            _aux.Add((f.IdfClass.Is("Fan:ZoneExhaust") || f.IdfClass.Is("Fan:ConstantVolume") ? 3 : 0, p, Sch.Id(f.S(1)), Slot("Fan Electricity Energy", f.Name)));
        }
        foreach (var p in Idf.Where(o => o.IdfClass.Starts("Pump:")))
            _aux.Add((1, p.N(5) > 0 ? p.N(5) : p.N(4, 179352) * (p.N(3) > 0 ? p.N(3) : 0.001) / 0.7, -1, Slot("Pump Electricity Energy", p.Name)));
        foreach (var t in Idf.Where(o => o.IdfClass.Starts("CoolingTower:")))
            _aux.Add((2, t.N(5), -1, Slot("Cooling Tower Fan Electricity Energy", t.Name)));
        foreach (var a in _aux)
            Meters.Add(("Electricity", a.Kind == 1 ? "Pumps" : a.Kind == 2 ? "HeatRejection" : "Fans", "General", "", a.Slot));
    }

    void ReadWater()
    {
        int S(IdfObject o, int i) => o.S(i) == "" ? -2 : Sch.Id(o.S(i));
        foreach (var o in Idf["WaterUse:Equipment"])
        {
            var s = new[] { "Total Volume", "Hot Water Volume", "Mixed Water Temperature", "Target Water Temperature", "Cold Water Temperature", "Hot Water Temperature", "Heating Energy" }
                .Select(v => Slot("Water Use Equipment " + v, o.Name)).ToArray();
            _wue.Add((o, Sch.Id(o.S(3)), S(o, 4), S(o, 5), S(o, 6), s));
            Meters.Add(("Water", "WaterSystems", o.S(1) == "" ? "General" : o.S(1), "", s[0]));
        }
        foreach (var o in Idf["WaterUse:Connections"])
        {
            var eq = Enumerable.Range(10, Math.Max(0, o.Count - 10)).Select(i => _wue.FindIndex(w => w.O.Name.Is(o.S(i)))).Where(i => i >= 0).ToArray();
            var s = new[] { "Plant Hot Water Energy", "Hot Water Volume", "Total Volume", "Hot Water Temperature", "Return Water Temperature", "Cold Water Temperature" }
                .Select(v => Slot("Water Use Connections " + v, o.Name)).ToArray();
            _wuc.Add((eq, s));
            Meters.Add(("PlantLoopHeatingDemand", "WaterSystems", "General", "", s[0]));
        }
        foreach (var o in Idf["WaterHeater:Mixed", "WaterHeater:Stratified"])
        {
            int f = o.IdfClass.Is("WaterHeater:Mixed") ? 10 : 16;
            var h = new Prod { O = o, Fuel = o.S(f), Eff = o.N(f + 1, 0.8), Cap = o.N(f == 10 ? 6 : 10), SOut = Slot("Water Heater Heating Energy", o.Name),
                SOut2 = Slot("Water Heater Use Side Heat Transfer Energy", o.Name), SIn = Slot($"Water Heater {o.S(f)} Energy", o.Name) };
            Meters.Add((h.Fuel, "WaterSystems", "General", "", h.SIn));
            Meters.Add(("EnergyTransfer", "WaterSystems", "General", "", h.SOut2));
            Heaters.Add(h);
        }
    }

    /// <summary>One time step: day of year, day of week (0 = Sunday), hour 0-23, step k of n in the hour.</summary>
    public void Step(int doy, int dow, int hour, int k, int n)
    {
        Array.Clear(V);
        double dt = 3600.0 / n, h = dt / 3600, heat = 0, cool = 0;
        Sch.Update(doy, dow, hour * 60 + (k + 1) * 60 / n);
        int i = (doy - 1) * 24 + hour;
        double to = W.T[i], wind = W.Wind[i];
        var sun = W.Sun(doy, hour + (k + 0.5) / n);
        V[_env] = to;
        foreach (var (id, slot) in _schSlots) V[slot] = Sch.Get(id);
        foreach (var s in Surfs.Where(s => s.Outdoor && s.Sun))
        {
            // The sunlit fraction set below is 1 whenever this cosine is positive, so shading
            // surfaces cast no shadow in this stub, whereas EnergyPlus computes shadowing on each
            // surface.
            double cos = sun.Up > 0 ? Math.Max(0, s.Nx * sun.E + s.Ny * sun.N + s.Nz * sun.Up) : 0;
            // Sky diffuse is treated as isotropic and ground reflectance is fixed at 0.2 in this
            // stub, while EnergyPlus uses an anisotropic sky model and takes the reflectance from
            // Site:GroundReflectance, which is 0.2 when absent.
            double inc = W.Dni[i] * cos + W.Dhi[i] * (1 + s.Nz) / 2 + W.Ghi[i] * 0.2 * (1 - s.Nz) / 2;
            (V[s.SIncident], V[s.SCos], V[s.SSunlit]) = (inc, cos, cos > 0 ? 1 : 0);
            if (s.Window) (V[s.STrans], V[s.SGain], V[s.STsol]) = (inc * s.Area * s.C.Tsol * dt, inc * s.Area * s.C.Shgc, inc > 0 ? s.C.Tsol : 0);
        }
        bool unmet = false;
        foreach (var z in Zones)
        {
            double ua = 0, uat = 0, g = 0, occ = 0, inf = 0, vent = 0;
            foreach (var s in z.Surfs.Where(s => s.Outdoor || s.Ground))
            {
                double u = s.U * s.Area;
                ua += u; uat += u * (s.Ground ? _tg : s.Window ? to : to + s.C.SolarAbs * V[s.SIncident] * 0.04); // sol-air on opaque faces
                if (s.Window && s.Sun) { g += V[s.SGain]; V[z.SWin] += V[s.STrans] * z.Mult; }
            }
            foreach (var gn in z.Gains)
            {
                double lvl = gn.Level * Sch.Get(gn.Sch);
                if (gn.Cls == "People") { occ += lvl; g += lvl * (gn.Act < 0 ? 120 : Sch.Get(gn.Act)) * gn.Sens; V[gn.Slot] = lvl; V[gn.ZSlot] += lvl; continue; }
                g += lvl * (1 - gn.Lost) * (1 - gn.Latent) * (1 - gn.Return);
                V[gn.Slot] = lvl * dt * z.Mult; V[gn.ZSlot] += lvl * dt * z.Mult;
            }
            foreach (var f in z.Flows)
            {
                double q = Math.Max(0, f.Q * Sch.Get(f.Sch) * (f.A + f.B * Math.Abs(z.Temp - to) + f.C * wind + f.D * wind * wind));
                if (f.Vent) vent += q; else inf += q;
            }
            ua += 1206 * (inf + vent); uat += 1206 * (inf + vent) * to;
            double tf = ua > 0 ? (uat + g) / ua : to;
            double th = z.Controlled && z.HSp != null ? Sch.Get(z.HSp) : double.NegativeInfinity, tc = z.Controlled && z.CSp != null ? Sch.Get(z.CSp) : double.PositiveInfinity;
            double qh = tf < th ? ua * (th - tf) * z.Mult : 0, qc = tf > tc ? ua * (tf - tc) * z.Mult : 0;
            z.Temp = Math.Clamp(tf, th, Math.Max(th, tc));
            string At() => $"{new DateTime(2002, 1, 1).AddDays(doy - 1):MM/dd} {hour + 1:00}:00";
            if (qh > z.PeakH) (z.PeakH, z.PeakHAt) = (qh, At());
            if (qc > z.PeakC) (z.PeakC, z.PeakCAt) = (qc, At());
            V[z.STemp] = V[z.SAir] = z.Temp;
            V[z.SInf] = inf * 3600 / Math.Max(1e-6, z.Volume);
            if (z.SIdeal != null)
                for (int j = 0; j < 8; j++) V[z.SIdeal[j]] = (j < 4 ? qh : qc) * dt;
            else if (z.Hvac) { heat += qh; cool += qc; }
            else if (z.Controlled && (tf < th - 0.2 || tf > tc + 0.2)) // a thermostat without equipment: setpoint not met
            {
                // Zones served by ideal loads or by equipment are never counted as unmet here.
                // EnergyPlus counts unmet hours for any controlled zone whose temperature misses
                // its setpoint by more than the reporting tolerance.
                unmet = true;
                if (tf < th) { z.UnmetH += h; if (occ > 0) z.UnmetHOcc += h; }
                else { z.UnmetC += h; if (occ > 0) z.UnmetCOcc += h; }
            }
            if (occ > 0)
                (z.OccHours, z.OccPeople, z.OccInf, z.OccVent) = (z.OccHours + h, z.OccPeople + occ * h,
                    z.OccInf + inf * 3600 / Math.Max(1e-6, z.Volume) * h, z.OccVent + vent * 3600 / Math.Max(1e-6, z.Volume) * h);
        }
        if (unmet) UnmetFacility += h;
        _roles ??= "HChc".Select(r => Prods.Where(p => p.Role == r).ToList()).ToArray();
        for (int r = 0; r < 4; r++) Share(_roles[r], r % 2 == 0 ? heat : cool, dt);
        foreach (var a in _aux)
            if (Sch.Get(a.Sch) > 0 && (a.Kind == 3 || (a.Kind == 2 ? cool : heat + cool) > 0))
                V[a.Slot] = (a.Kind == 2 && a.P <= 0 ? 0.02 * cool : a.P) * dt;
        Water(doy, dt);
    }

    /// <summary>Shares a load (W) over equipment by capacity (equally when one is autosized).</summary>
    void Share(List<Prod> ps, double q, double dt)
    {
        // In this stub every unit of a role runs at once and takes a capacity-weighted part of the
        // building-wide load. EnergyPlus instead dispatches equipment through the operation
        // schemes of its loops, so some units can sit idle.
        if (ps.Count == 0 || q <= 0) return;
        bool byCap = ps.All(p => p.Cap > 0);
        double total = byCap ? ps.Sum(p => p.Cap) : ps.Count;
        foreach (var p in ps)
        {
            double o = q * (byCap ? p.Cap : 1) / total, e = p.Out.EndsWith("Rate") ? o : o * dt;
            p.Peak = Math.Max(p.Peak, o);
            V[p.SOut] += e;
            if (p.SOut2 >= 0) V[p.SOut2] += o * dt;
            if (p.SIn >= 0) V[p.SIn] += e / p.Eff;
        }
    }

    /// <summary>Hot water: each WaterUse:Equipment mixes hot (60 C default) and mains water to its target temperature.</summary>
    void Water(int doy, double dt)
    {
        // The correlation here uses the annual average outdoor temperature as the mean and half
        // the maximum monthly difference as the swing, with a fixed 30-day lag. The EnergyPlus
        // correlation adds an offset to that average and scales both the swing and the lag with
        // it.
        double mains = _mains >= 0 ? Sch.Get(_mains) : _mainsAvg - _mainsAmp * Math.Cos(2 * Math.PI * (doy - 30) / 365.0), total = 0;
        double Get(int id, double def) => id == -2 ? def : Sch.Get(id);
        foreach (var w in _wue)
        {
            double th = Get(w.Hot, 60), tc = Get(w.Cold, mains), tt = Get(w.Target, th);
            double vol = w.O.N(2) * Sch.Get(w.Flow) * dt, f = th > tc ? Math.Clamp((tt - tc) / (th - tc), 0, 1) : 1;
            double[] v = { vol, vol * f, tt, tt, tc, th, 1000 * 4186 * vol * f * (th - tc) };
            for (int j = 0; j < v.Length; j++) V[w.S[j]] = v[j];
        }
        foreach (var (eq, s) in _wuc)
        {
            double Sum(int j) => eq.Sum(i => V[_wue[i].S[j]]);
            double[] v = { Sum(6), Sum(1), Sum(0), eq.Length > 0 ? V[_wue[eq[0]].S[5]] : 60, eq.Length > 0 ? V[_wue[eq[0]].S[4]] : mains, 0 };
            v[5] = v[4];
            for (int j = 0; j < v.Length; j++) V[s[j]] = v[j];
            total += v[0];
        }
        foreach (var w in Heaters)
        {
            // The summed plant hot water energy is split equally over all water heaters, with no
            // tank losses. EnergyPlus serves each connection from the heater on its own loop and
            // models standby losses.
            double q = total / Heaters.Count;
            w.Peak = Math.Max(w.Peak, q / dt);
            (V[w.SOut], V[w.SOut2], V[w.SIn]) = (q, q, q / w.Eff);
        }
    }
}
