// Stands in for EnergyPlus as the program runs it: RunEPDLL.exe, started with no arguments in a
// run folder that holds in.idf, Energy+.idd and (optionally) in.epw. It writes eplusout.eso,
// eplustbl.csv, eplusout.eio and eplusout.err, prints "PROGRESS: n" and "MESSAGE: ..." lines
// and exits 0 (1 on an input fault, after printing a line that names the fatal error).
//
// The model (see README "Stand-ins"): a steady-state balance per zone and time step over the
// RunPeriod (default the whole year), with no thermal mass and no heat flow between zones:
//  - conduction U·A through outdoor surfaces (outdoor air, plus solar absorbed on opaque faces)
//    and ground surfaces (annual mean outdoor temperature); U from the construction layers
//    (Material t/k, Material:NoMass / AirGap R, F/C-factor constructions) plus surface films,
//    windows from WindowMaterial:SimpleGlazingSystem or glazing + gas layers;
//  - solar through windows: incident (direct normal x cos + diffuse + ground-reflected) x area x SHGC;
//  - internal gains of People, Lights, ElectricEquipment, OtherEquipment with their schedules
//    (Schedule:Compact and Schedule:Constant; an unknown schedule reads 1);
//  - infiltration and ventilation (ZoneInfiltration / ZoneVentilation:DesignFlowRate);
//  - zones with ZoneControl:Thermostat held at their setpoints: the heating / cooling load goes to
//    the zone's ZoneHVAC:IdealLoadsAirSystem, or is shared over the IDF's heating and cooling
//    equipment (boilers, coils, chillers, heat pumps, district, VRF) by capacity, with their
//    efficiencies; fans, pumps and towers run while there is a load; WaterUse:Equipment hot water
//    is heated by the water heaters.
// Meters sum the end uses they name. A requested variable the model does not compute is written
// as zeros (for every object of its class when the key is "*").
using EpNet;

namespace EnergyPlusStub;

static class Program
{
    public static string Version = "9.4.0";

    static void Say(string line) => Console.WriteLine(line);

    static int Main()
    {
        var problems = new List<string>();
        foreach (var f in new[] { "eplusout.eso", "eplustbl.csv", "eplusout.eio", "eplusout.err" }) File.Delete(f);
        try
        {
            Say("MESSAGE: Processing Data Dictionary");
            if (!File.Exists("in.idf")) return Fatal(new() { "Could not find input data file: in.idf." });
            var idd = File.Exists("Energy+.idd") ? Path.GetFullPath("Energy+.idd")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyraTix", "EnergyPlus", "Energy+.idd");
            Say("MESSAGE: Processing Input File");
            var idf = new IdfReader(Path.GetFullPath("in.idf"), new Idd(idd));
            if (idf["Version"].FirstOrDefault() is { } v && v.S(0) != "") Version = v.S(0);
            Eio.Write("eplusout.eio", Cons.Read(idf));
            if (HaltsAtStart(idf))
            {
                Say("MESSAGE: EMS program halted the run at BeginNewEnvironment; construction report written");
                File.WriteAllText("eplusout.err", $"Program Version,EnergyPlus, Version {Version}\n   ************* EMS halt at BeginNewEnvironment\n");
                return 0;
            }
            Say("MESSAGE: Initializing Simulation");
            var sim = new Simulation(idf, new Weather("in.epw", idf), problems);
            if (problems.Count > 0) return Fatal(problems);
            var eso = new Eso(sim);
            using (var w = new StreamWriter("eplusout.eso") { NewLine = "\n" }) eso.Run(w, Say);
            Say("MESSAGE: Writing tabular output file results using comma format.");
            Tables.Write("eplustbl.csv", sim);
            File.WriteAllText("eplusout.err", $"Program Version,EnergyPlus, Version {Version}\n   ************* EnergyPlus Completed Successfully.\n");
            Say("MESSAGE: EnergyPlus Run completed");
            return 0;
        }
        catch (Exception e)
        {
            problems.Add(e.GetType().Name + ": " + e.Message);
            return Fatal(problems);
        }
    }

    static int Fatal(List<string> problems)
    {
        File.WriteAllText("eplusout.err", $"Program Version,EnergyPlus, Version {Version}\n" +
            string.Concat(problems.Select(p => $"   ** Severe  ** {p}\n")) +
            "   **  Fatal  ** Errors occurred on processing input file. Preceding condition(s) cause termination.\n");
        foreach (var p in problems) Say("MESSAGE: ** Severe  ** " + p);
        Say($"MESSAGE: EnergyPlus Terminated--Fatal Error Detected. 0 Warning; {problems.Count} Severe Errors. See eplusout.err");
        return 1;
    }

    /// <summary>True when an EMS program run at BeginNewEnvironment calls @FatalHaltEp (the U/g model of UyGCalculator).</summary>
    static bool HaltsAtStart(IdfReader idf) =>
        idf["EnergyManagementSystem:ProgramCallingManager"].Where(m => m.S(1).Starts("BeginNewEnvironment"))
            .SelectMany(m => Enumerable.Range(2, Math.Max(0, m.Count - 2)).Select(m.S))
            .Any(name => idf["EnergyManagementSystem:Program"].Any(p => p.Name.Is(name) &&
                Enumerable.Range(1, Math.Max(0, p.Count - 1)).Any(i => p.S(i).Contains("@FatalHaltEp", StringComparison.OrdinalIgnoreCase))));
}
