// Stands in for EnergyPlus' output files: eplusout.eso (every Output:Variable / Output:Meter* of the
// IDF at its frequency, in the layout EpNet's EsoReader reads), eplustbl.csv (the tabular reports
// the program reads, comma style, energy in kWh) and eplusout.eio (constructions).
using EpNet;

namespace EnergyPlusStub;

class Request { public string Key, Var, Unit; public int Freq, Id, N; public bool Sum, Meter; public int[] Slots; public double Acc; }

class Eso
{
    static readonly string[] FreqNames = { "TimeStep", "Hourly", "Daily", "Monthly", "RunPeriod" };

    // variable name prefix = classes whose objects are its keys for "*" (a class ending in ':' is a prefix)
    const string Owners = """
        Zone Ideal Loads=ZoneHVAC:IdealLoadsAirSystem;Zone =Zone;Surface Window=FenestrationSurface:Detailed;
        Surface =BuildingSurface:Detailed,FenestrationSurface:Detailed,Floor:GroundContact;Cooling Coil Water Heating=Coil:WaterHeating:;
        Cooling Coil Total Water Heating=Coil:WaterHeating:;Cooling Coil=Coil:Cooling:;Heating Coil=Coil:Heating:;Boiler=Boiler:;
        Chiller=Chiller:;Heat Pump=HeatPump:;Fan =Fan:;Pump =Pump:;Cooling Tower=CoolingTower:;Water Heater=WaterHeater:Mixed,WaterHeater:Stratified;
        Water Use Connections=WaterUse:Connections;Water Use Equipment=WaterUse:Equipment;District Heating=DistrictHeating;
        District Cooling=DistrictCooling;VRF Heat Pump=AirConditioner:VariableRefrigerantFlow;Solar Collector=SolarCollector:;
        Generator=Generator:;Baseboard=ZoneHVAC:Baseboard:;Lights=Lights;Electric Equipment=ElectricEquipment;Other Equipment=OtherEquipment;People=People
        """;

    readonly Simulation _sim;
    public readonly List<Request> Requests = new();

    public Eso(Simulation sim)
    {
        _sim = sim;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var o in sim.Idf)
        {
            if (o.IdfClass.Is("Output:Variable"))
                foreach (var k in Keys(o.S(0) == "" ? "*" : o.S(0), o.S(1)))
                    Add(seen, new Request { Key = k, Var = o.S(1), Freq = Freq(o.S(2)), Slots = Slot(o.S(1), k) });
            else if (o.IdfClass.Starts("Output:Meter"))
                Add(seen, new Request { Key = o.S(0), Var = o.S(0), Freq = Freq(o.S(1)), Meter = true, Slots = MeterSlots(o.S(0)) });
        }
    }

    void Add(HashSet<string> seen, Request r)
    {
        if (!seen.Add($"{r.Key}|{r.Var}|{r.Freq}")) return;
        var v = r.Var;
        // Units are guessed from the variable or meter name, and a name that fits no rule gets an
        // empty unit. EnergyPlus takes each output's unit from its own definition.
        r.Unit = r.Meter ? (v.Starts("Water:") || v.Contains(":Water:") ? "m3" : "J") : v.EndsWith("Energy") ? "J" : v.Contains("Volume") ? "m3"
            : v.Contains("Temperature") ? "C" : v.EndsWith("per Area") ? "W/m2" : v.EndsWith("Change Rate") ? "ach" : v.EndsWith("Rate") ? "W" : "";
        r.Sum = r.Unit is "J" or "m3";
        r.Id = Requests.Count + 7;
        Requests.Add(r);
    }

    /// <summary>
    /// Annual is folded into RunPeriod here. EnergyPlus writes annual values under their own record
    /// type, 6 in the dictionary above.
    /// </summary>
    static int Freq(string f) => f.Is("Detailed") || f.Is("Timestep") ? 0 : f.Is("Daily") ? 2 : f.Is("Monthly") ? 3 :
        f.Is("RunPeriod") || f.Is("Environment") || f.Is("Annual") ? 4 : 1;

    int[] Slot(string v, string key) => _sim.Find(v, key) is var s and >= 0 ? new[] { s } : Array.Empty<int>();

    /// <summary>The given key, or for "*" every object that computes the variable and every object of its owner classes.</summary>
    IEnumerable<string> Keys(string key, string v)
    {
        if (key != "*") return new[] { key };
        var keys = _sim.SlotNames.Where(n => n.Starts(v + "|")).Select(n => n[(v.Length + 1)..]).ToList();
        if (v.Starts("Site ")) keys.Add("Environment");
        else if (v.Is("Schedule Value")) keys.AddRange(_sim.Sch.Names);
        else
        {
            var owner = Owners.Split(';').Select(e => e.Trim().Split('=')).FirstOrDefault(e => v.Starts(e[0]))?[1].Split(',') ?? Array.Empty<string>();
            keys.AddRange(_sim.Idf.Where(o => owner.Any(c => c.EndsWith(':') ? o.IdfClass.Starts(c) : o.IdfClass.Is(c))).Select(o => o.Name));
        }
        return keys.Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Meter name as [Subcategory:][EndUse:]Resource[:Facility|Building|HVAC|Plant][:Zone:Name].</summary>
    int[] MeterSlots(string name)
    {
        var parts = name.Split(':').ToList();
        string zone = null;
        int zi = parts.FindIndex(p => p.Is("Zone"));
        if (zi >= 0) (zone, parts) = (string.Join(":", parts.Skip(zi + 1)), parts.Take(zi).ToList());
        if (parts.Count == 2 && new[] { "Facility", "Building", "HVAC", "Plant" }.Any(p => p.Is(parts[1]))) parts.RemoveAt(1);
        string fuel = parts[^1], use = parts.Count > 1 ? parts[^2] : null, sub = parts.Count > 2 ? parts[^3] : null;
        return _sim.Meters.Where(m => m.Fuel.Is(fuel) && (use == null || m.Use.Is(use)) && (sub == null || m.Sub.Is(sub)) && (zone == null || m.Zone.Is(zone)))
            .Select(m => m.Slot).Distinct().ToArray();
    }

    /// <summary>Runs the run period (default the whole year) step by step, writing the ESO as periods end.</summary>
    public void Run(TextWriter w, Action<string> say)
    {
        var rp = _sim.Idf["RunPeriod"].FirstOrDefault();
        int bm = (int)(rp?.N(1, 1) ?? 1), bd = (int)(rp?.N(2, 1) ?? 1), em = (int)(rp?.N(4, 12) ?? 12), ed = (int)(rp?.N(5, 31) ?? 31);
        string env = rp == null || rp.Name == "" ? "RUN PERIOD 1" : rp.Name.ToUpperInvariant();
        int dow0 = rp != null && Enum.TryParse<DayOfWeek>(rp.S(7), true, out var dw) ? (int)dw
            : rp != null && rp.N(3) > 0 ? (int)new DateTime((int)rp.N(3), bm, 1).AddDays(bd - 1).DayOfWeek : 0;
        int n = Math.Clamp((int)(_sim.Idf["Timestep"].FirstOrDefault()?.N(0, 6) ?? 6), 1, 60), start = X.Doy(bm, bd), end = X.Doy(em, ed);
        var days = start <= end ? Enumerable.Range(start, end - start + 1).ToList() : Enumerable.Range(start, 366 - start).Concat(Enumerable.Range(1, end)).ToList();

        w.Write($"""
            Program Version,EnergyPlus, Version {Program.Version}, YMD=2002.01.01 00:00
            1,5,Environment Title[],Latitude[deg],Longitude[deg],Time Zone[],Elevation[m]
            2,8,Day of Simulation[],Month[],Day of Month[],DST Indicator[1=yes 0=no],Hour[],StartMinute[],EndMinute[],DayType
            3,5,Cumulative Day of Simulation[],Month[],Day of Month[],DST Indicator[1=yes 0=no],DayType  ! When Daily Report Variables Requested
            4,2,Cumulative Days of Simulation[],Month[]  ! When Monthly Report Variables Requested
            5,1,Cumulative Days of Simulation[] ! When Run Period Report Variables Requested
            6,1,Calendar Year of Simulation[] ! When Annual Report Variables Requested

            """);
        foreach (var r in Requests)
            w.WriteLine($"{r.Id},1,{(r.Meter ? "" : r.Key + ",")}{r.Var} [{r.Unit}] !{FreqNames[r.Freq]}");
        w.WriteLine("End of Data Dictionary");
        w.WriteLine($"1,{env},{_sim.W.Lat.F()},{_sim.W.Lon.F()},{_sim.W.Tz.F()},{_sim.W.Elev.F()}");
        var byFreq = Enumerable.Range(0, 5).Select(f => Requests.Where(r => r.Freq == f).ToArray()).ToArray();
        int records = 0, lastPct = -1;
        void Flush(int f, string head)
        {
            if (byFreq[f].Length == 0) return;
            w.WriteLine(head);
            foreach (var r in byFreq[f])
            {
                // Daily, monthly and run-period values are written as one number each. EnergyPlus
                // follows each such value with its minimum and maximum and the times they
                // occurred.
                w.WriteLine($"{r.Id},{(r.Sum || r.N == 0 ? r.Acc : r.Acc / r.N).F()}");
                (r.Acc, r.N) = (0, 0); records++;
            }
        }

        say($"MESSAGE: Starting Simulation at {bm:00}/{bd:00} for {env}");
        for (int c = 0; c < days.Count; c++)
        {
            var date = new DateTime(2002, 1, 1).AddDays(days[c] - 1);
            // The DST indicator is always 0, and the day type is only the weekday name. EnergyPlus
            // can also write Holiday and design-day types here.
            string day = $"{c + 1},{date.Month},{date.Day},0", type = ((DayOfWeek)((dow0 + c) % 7)).ToString();
            for (int h = 0; h < 24; h++)
            {
                for (int k = 0; k < n; k++)
                {
                    _sim.Step(days[c], (dow0 + c) % 7, h, k, n);
                    foreach (var r in Requests)
                    {
                        foreach (var s in r.Slots) r.Acc += _sim.V[s];
                        r.N++;
                    }
                    Flush(0, $"2,{day},{h + 1},{(k * 60.0 / n).ToString("0.00", X.Inv)},{((k + 1) * 60.0 / n).ToString("0.00", X.Inv)},{type}");
                }
                Flush(1, $"2,{day},{h + 1},0.00,60.00,{type}");
            }
            Flush(2, $"3,{day},{type}");
            if (c == days.Count - 1 || date.AddDays(1).Month != date.Month) Flush(3, $"4,{c + 1},{date.Month}");
            int pct = 100 * (c + 1) / days.Count;
            if (pct / 10 != lastPct / 10) { lastPct = pct; say($"PROGRESS: {pct}"); }
        }
        Flush(4, $"5,{days.Count}");
        w.WriteLine("End of Data");
        w.WriteLine($" Number of Records Written={records}");
    }
}

static class Tables
{
    static void Table(TextWriter w, string title, string cols, IEnumerable<IEnumerable<object>> rows)
    {
        w.Write($"{title}\n\n,,{cols}\n");
        foreach (var r in rows) w.WriteLine("," + string.Join(",", r.Select(x => x is double d ? d.ToString("0.00", X.Inv) : x)));
        w.WriteLine();
    }

    /// <summary>
    /// Every report carries the same fixed timestamp, as the program version lines carry a fixed
    /// YMD. EnergyPlus writes the time of the actual run.
    /// </summary>
    static void Report(TextWriter w, string name) => w.Write($"Report:,{name}\nFor:,Entire Facility\nTimestamp:,2002-01-01\n    00:00:00\n\n");

    public static void Write(string path, Simulation sim)
    {
        using var w = new StreamWriter(path) { NewLine = "\n" };
        w.Write($"Program Version:EnergyPlus, Version {Program.Version}, YMD=2002.01.01 00:00\nTabular Output Report in Format: ,Comma\n\n");
        w.Write($"Building:,{sim.Idf["Building"].FirstOrDefault()?.Name}\nEnvironment:,{sim.W.Place}\nWeather:,{sim.W.Place}\n\n");
        double Cap(Prod p) => p.Cap > 0 ? p.Cap : p.Peak;
        object[] Row(params object[] cells) => cells;

        Report(w, "Equipment Summary");
        Table(w, "Central Plant", "Type,Reference Capacity [W],Reference Efficiency [W/W],Rated Capacity [W],Rated Efficiency [W/W],IPLV in SI Units [W/W],IPLV in IP Units [Btu/W-h]",
            sim.Prods.Where(p => p.Cls.Starts("Boiler") || p.Cls.Starts("Chiller") || p.Cls.Starts("HeatPump:WaterToWater"))
                .Select(p => Row(p.O.Name, p.Cls, Cap(p), p.Eff, Cap(p), p.Eff, "", ""))
                .Concat(sim.Idf.Where(o => o.IdfClass.Starts("CoolingTower:")).Select(o => Row(o.Name, o.IdfClass, o.N(5), "", "", "", "", ""))));
        Table(w, "Cooling Coils", "Type,Design Coil Load [W],Nominal Total Capacity [W],Nominal Sensible Capacity [W],Nominal Latent Capacity [W],Nominal Sensible Heat Ratio,Nominal Efficiency [W/W],Nominal Coil UA Value [W/C],Nominal Coil Surface Area [m2]",
            sim.Prods.Where(p => p.Cls.Starts("Coil:Cooling")).Select(p => (shr: p.Role == 'C' ? p.O.N(3, 0.75) : 1.0, p))
                .Select(c => Row(c.p.O.Name, c.p.Cls, c.p.Peak, Cap(c.p), Cap(c.p) * c.shr, Cap(c.p) * (1 - c.shr), c.shr, c.p.Role == 'C' ? c.p.Eff : "", "", "")));
        Table(w, "Heating Coils", "Type,Design Coil Load [W],Nominal Total Capacity [W],Nominal Efficiency [W/W]",
            sim.Prods.Where(p => p.Cls.Starts("Coil:Heating")).Select(p => Row(p.O.Name, p.Cls, p.Peak, Cap(p), p.Eff)));
        Table(w, "Service Water Heating", "Type,Storage Volume [m3],Input [W],Thermal Efficiency [W/W],Recovery Efficiency [W/W],Energy Factor",
            sim.Heaters.Select(h => Row(h.O.Name, h.O.IdfClass, h.O.N(h.O.IdfClass.Is("WaterHeater:Mixed") ? 1 : 2), Cap(h), h.Eff, h.Eff, "")));

        // Design loads: the peak loads of the run (no separate sizing run).
        Report(w, "HVAC Sizing Summary");
        foreach (var heat in new[] { false, true })
            Table(w, "Zone Sensible " + (heat ? "Heating" : "Cooling"), "Calculated Design Load [W],User Design Load [W],User Design Load per Area [W/m2],Calculated Design Air Flow [m3/s],User Design Air Flow [m3/s],Design Day Name,Date/Time Of Peak {TIMESTAMP},Thermostat Setpoint Temperature at Peak Load [C],Indoor Temperature at Peak Load [C],Indoor Humidity Ratio at Peak Load [kgWater/kgDryAir],Outdoor Temperature at Peak Load [C],Outdoor Humidity Ratio at Peak Load [kgWater/kgDryAir],Minimum Outdoor Air Flow Rate [m3/s],Heat Gain Rate from DOAS [W]",
                sim.Zones.Select(z => (q: heat ? z.PeakH : z.PeakC, z)).Select(p => Row(p.z.Name, p.q, p.q, p.q / Math.Max(1e-6, p.z.Area * p.z.Mult), p.q / 12060, p.q / 12060,
                    "RUN PERIOD", heat ? p.z.PeakHAt : p.z.PeakCAt, "", "", "", "", "", p.z.Mech, 0.0)));

        Report(w, "System Summary");
        Table(w, "Time Setpoint Not Met", "During Heating [hr],During Cooling [hr],During Occupied Heating [hr],During Occupied Cooling [hr]",
            sim.Zones.Where(z => z.Controlled).Select(z => Row(z.Name, z.UnmetH, z.UnmetC, z.UnmetHOcc, z.UnmetCOcc))
                .Append(Row("Facility", sim.UnmetFacility, sim.UnmetFacility, sim.Zones.Sum(z => z.UnmetHOcc), sim.Zones.Sum(z => z.UnmetCOcc))));

        Report(w, "Lighting Summary");
        var lights = sim.Gains.Where(g => g.Cls == "Lights").ToList();
        double area = lights.Select(g => g.Z).Distinct().Sum(z => z.Area);
        Table(w, "Interior Lighting", "Zone,Lighting Power Density [W/m2],Zone Area [m2],Total Power [W],End Use Subcategory,Schedule Name,Scheduled Hours/Week [hr],Hours/Week > 1% [hr],Full Load Hours/Week [hr],Return Air Fraction,Conditioned (Y/N),Consumption [kWh]",
            lights.Select(g => Row(g.Name, g.Z.Name, g.Level / Math.Max(1e-6, g.Z.Area), g.Z.Area, g.Level, g.Sub, g.SchName, "", "", "", g.Return, g.Z.Controlled ? "Y" : "N", ""))
                .Append(Row("Interior Lighting Total", "", lights.Sum(g => g.Level) / Math.Max(1e-6, area), area, lights.Sum(g => g.Level), "", "", "", "", "", "", "", "")));

        Report(w, "Outdoor Air Summary");
        Table(w, "Average Outdoor Air During Occupied Hours", "Average Number of Occupants,Nominal Number of Occupants,Zone Volume [m3],Mechanical Ventilation [ach],Infiltration [ach],AFN Infiltration [ach],Simple Ventilation [ach]",
            sim.Zones.Select(z => (h: Math.Max(1e-9, z.OccHours), z)).Select(p => Row(p.z.Name, p.z.OccPeople / p.h, sim.Gains.Where(g => g.Cls == "People" && g.Z == p.z).Sum(g => g.Level),
                p.z.Volume, p.z.OccHours > 0 ? p.z.Mech * 3600 / Math.Max(1e-6, p.z.Volume) : 0.0, p.z.OccInf / p.h, 0.0, p.z.OccVent / p.h)));

        Report(w, "Component Sizing Summary");
        double ProdCap(IdfObject o, char role) => sim.Prods.Where(p => p.O == o && p.Role == role).Select(Cap).FirstOrDefault();
        foreach (var (cls, cols) in new[] { ("DistrictHeating", "Design Size Nominal Capacity [W]"), ("DistrictCooling", "Design Size Nominal Capacity [W]"),
            ("AirConditioner:VariableRefrigerantFlow", "Design Size Rated Total Cooling Capacity (gross) [W],Design Size Rated Total Heating Capacity [W]") })
            if (sim.Idf[cls].Count > 0)
                Table(w, cls, cols, sim.Idf[cls].Select(o => cls.StartsWith("Air") ? Row(o.Name, ProdCap(o, 'C'), ProdCap(o, 'H')) : Row(o.Name, ProdCap(o, cls[8] == 'H' ? 'H' : 'C'))));
    }
}

static class Eio
{
    public static void Write(string path, Dictionary<string, Cons> cons)
    {
        using var w = new StreamWriter(path) { NewLine = "\n" };
        string F3(double v) => v.ToString("0.000", X.Inv);
        w.WriteLine($"Program Version,EnergyPlus, Version {Program.Version}, YMD=2002.01.01 00:00");
        w.WriteLine("! <Construction CTF>,Construction Name,Index,#Layers,#CTFs,Time Step {hours},ThermalConductance {w/m2-K},OuterThermalAbsorptance,InnerThermalAbsorptance,OuterSolarAbsorptance,InnerSolarAbsorptance,Roughness");
        int i = 0;
        foreach (var c in cons.Values.Where(c => !c.Window))
            w.WriteLine($" Construction CTF,{c.Name},{++i},{c.Layers},0,0.250,{F3(1 / Math.Max(1e-6, c.R))},0.900,0.900,{F3(c.SolarAbs)},{F3(c.SolarAbs)},MediumRough");
        w.WriteLine("! <WindowConstruction>,Construction Name,Index,#Layers,Roughness,Conductance {W/m2-K},SHGC,Solar Transmittance at Normal Incidence,Visible Transmittance at Normal Incidence");
        foreach (var c in cons.Values.Where(c => c.Window))
            w.WriteLine($" WindowConstruction,{c.Name},{++i},{c.Layers},VerySmooth,{F3(c.U)},{F3(c.Shgc)},{F3(c.Tsol)},{F3(c.Vt)}");
        w.WriteLine("! <Shadowing/Sun Position Calculations Annual Simulations>, Shading Calculation Method, Shading Calculation Update Frequency Method, Shading Calculation Update Frequency {days}");
        // Shading settings are fixed text, not read from the IDF. EnergyPlus reports the method
        // and update frequency set by its ShadowCalculation object.
        w.WriteLine(" Shadowing/Sun Position Calculations Annual Simulations, None, Periodic, 20");
    }
}
