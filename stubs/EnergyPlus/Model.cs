// Stands in for EnergyPlus' input processing: turns in.idf (read with EpNet) and in.epw into the
// plain data the stand-in engine uses: schedules, constructions and glazing, zones and surfaces,
// weather and sun position.
using System.Globalization;
using EpNet;
using EpNet.Helpers;

namespace EnergyPlusStub;

static class X
{
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static string S(this IdfObject o, int i) => i < o.Count ? (o.GetValue(i) ?? "").Trim() : "";
    public static double N(this IdfObject o, int i, double def = 0) =>
        double.TryParse(o.S(i), NumberStyles.Float, Inv, out var v) ? v : def;
    public static bool Is(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static bool Starts(this string a, string b) => a.StartsWith(b, StringComparison.OrdinalIgnoreCase);
    public static string F(this double v) => v.ToString("0.##########", Inv);
    public static int Doy(int m, int d) => new DateTime(2002, m, Math.Min(d, DateTime.DaysInMonth(2002, m))).DayOfYear;
}

// Schedule:Compact and Schedule:Constant, evaluated one time step at a time.
class Schedules
{
    record Until(int Min, double V);
    record For(string[] Days, List<Until> Untils);
    record Through(int Doy, List<For> Fors);

    readonly Dictionary<string, int> _ids = new(StringComparer.OrdinalIgnoreCase);
    readonly List<List<Through>> _defs = new();
    public double[] Now = Array.Empty<double>();
    public IEnumerable<string> Names => _ids.Keys;

    public Schedules(IdfReader idf)
    {
        foreach (var o in idf["Schedule:Constant"])
            Add(o.Name, new() { new(365, new() { new(new[] { "AllDays" }, new() { new(1440, o.N(2)) }) }) });
        foreach (var o in idf["Schedule:Compact"])
        {
            var th = new List<Through>();
            for (int i = 2; i < o.Count; i++)
            {
                var f = o.S(i);
                if (f.Starts("Through:")) th.Add(new(Date(f[8..]), new()));
                else if (f.Starts("For:") && th.Count > 0)
                    th[^1].Fors.Add(new(f[4..].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries), new()));
                else if (f.Starts("Until:") && th.Count > 0 && th[^1].Fors.Count > 0)
                {
                    var hm = f[6..].Trim().Split(':');
                    th[^1].Fors[^1].Untils.Add(new(int.Parse(hm[0], X.Inv) * 60 + int.Parse(hm[1], X.Inv), o.N(++i)));
                }
            }
            Add(o.Name, th);
        }
        Now = new double[_defs.Count];
    }

    void Add(string name, List<Through> def) { if (_ids.TryAdd(name, _defs.Count)) _defs.Add(def); }

    static int Date(string s)
    {
        s = s.Trim();
        if (s.Contains('/')) { var p = s.Split('/'); return X.Doy(int.Parse(p[0], X.Inv), int.Parse(p[1], X.Inv)); }
        var t = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var day = t.First(a => char.IsDigit(a[0])); var mon = t.First(a => !char.IsDigit(a[0]));
        var m = DateTime.ParseExact(mon[..3], "MMM", X.Inv).Month;
        return X.Doy(m, int.Parse(day, X.Inv));
    }

    // -1 when the schedule is not defined: it reads 1 (always on)
    public int Id(string name) => name != null && _ids.TryGetValue(name, out var i) ? i : -1;
    /// <summary>
    /// Any name without a schedule object, blank or not, reads 1 (always on). EnergyPlus instead
    /// reports a name that is given but defined nowhere as a severe error.
    /// </summary>
    public double Get(int id) => id < 0 ? 1 : Now[id];
    public double Get(string name) => Get(Id(name));

    // day of year, day of week (0 = Sunday), minute of the day at the end of the step
    public void Update(int doy, int dow, int minute)
    {
        for (int k = 0; k < _defs.Count; k++) Now[k] = Eval(_defs[k], doy, dow, minute);
    }

    static double Eval(List<Through> def, int doy, int dow, int minute)
    {
        foreach (var th in def)
        {
            if (doy > th.Doy) continue;
            foreach (var fr in th.Fors)
            {
                if (!fr.Days.Any(d => Matches(d, dow)) || fr.Untils.Count == 0) continue;
                foreach (var u in fr.Untils) if (minute <= u.Min) return u.V;
                return fr.Untils[^1].V;
            }
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Only day-of-week keywords can match here, so For lines for Holidays, design days or custom
    /// days never apply. EnergyPlus uses those on holidays and on sizing days.
    /// </summary>
    static bool Matches(string d, int dow) =>
        d.Is("AllDays") || d.Is("AllOtherDays") || (d.Is("Weekdays") && dow is >= 1 and <= 5) ||
        (d.Is("Weekends") && dow is 0 or 6) || d.Is(((DayOfWeek)dow).ToString());
}

// A construction: thermal resistance of its layers, or the glazing figures of a window.
class Cons
{
    public string Name;
    public double R, U, Shgc, Tsol, Vt, SolarAbs = 0.6;
    public bool Window;
    public int Layers;

    const double Sigma = 5.67e-8;

    public static Dictionary<string, Cons> Read(IdfReader idf)
    {
        var mats = new Dictionary<string, IdfObject>(StringComparer.OrdinalIgnoreCase);
        foreach (var o in idf.Where(o => o.IdfClass.Starts("Material") || o.IdfClass.Starts("WindowMaterial")))
            mats.TryAdd(o.Name, o);
        var all = new Dictionary<string, Cons>(StringComparer.OrdinalIgnoreCase);
        foreach (var o in idf.Where(o => o.IdfClass.Starts("Construction")))
        {
            var c = new Cons { Name = o.Name };
            var cls = o.IdfClass;
            if (cls.Is("Construction:FfactorGroundFloor"))
                c.R = o.N(2) / Math.Max(1e-6, o.N(1) * o.N(3));
            else if (cls.Is("Construction:CfactorUndergroundWall"))
                c.R = 1 / Math.Max(1e-6, o.N(1));
            else
            {
                int first = cls.Is("Construction:InternalSource") ? 6 : 1;
                var layers = Enumerable.Range(first, Math.Max(0, o.Count - first))
                    .Select(i => mats.GetValueOrDefault(o.S(i))).Where(m => m != null).ToList();
                c.Layers = layers.Count;
                var simple = layers.FirstOrDefault(m => m.IdfClass.Is("WindowMaterial:SimpleGlazingSystem"));
                if (simple != null)
                {
                    c.Window = true;
                    c.U = simple.N(1); c.Shgc = simple.N(2);
                    c.Vt = simple.N(3, c.Shgc); c.Tsol = c.Shgc;
                }
                else if (layers.Any(m => m.IdfClass.Is("WindowMaterial:Glazing")))
                    c.Glazing(layers);
                else
                {
                    // Opaque layers add only their thermal resistance and no heat capacity.
                    // EnergyPlus builds conduction transfer functions that include each layer's
                    // mass.
                    foreach (var m in layers)
                        c.R += m.IdfClass.Is("Material") ? m.N(2) / Math.Max(1e-6, m.N(3)) :
                               m.IdfClass.Is("Material:NoMass") ? m.N(2) : m.IdfClass.Is("Material:AirGap") ? m.N(1) : 0;
                    if (layers.Count > 0)
                        c.SolarAbs = layers[0].IdfClass.Is("Material") ? layers[0].N(7, 0.7) : layers[0].N(4, 0.7);
                }
            }
            all.TryAdd(c.Name, c);
        }
        return all;
    }

    /// <summary>
    /// Layered glazing at normal incidence: films 0.04 + 0.13, glass t/k, gas gaps by conduction
    /// plus long-wave radiation; SHGC = product of transmittances plus the inward-flowing part of
    /// what each pane absorbs.
    /// </summary>
    void Glazing(List<IdfObject> layers)
    {
        Window = true;
        var panes = layers.Where(m => m.IdfClass.Is("WindowMaterial:Glazing")).ToList();
        var gaps = layers.Where(m => m.IdfClass.Starts("WindowMaterial:Gas")).ToList();
        double r = 0.04, tau = 1, vt = 1;
        var absorbed = new List<(double A, double Rmid)>();
        for (int i = 0; i < panes.Count; i++)
        {
            var p = panes[i];
            double t = p.N(3, 0.003), k = p.N(13, 0.9), ts = p.N(4, 0.837), rf = p.N(5, 0.075);
            absorbed.Add((Math.Max(0, 1 - ts - rf) * tau, r + t / k / 2));
            r += t / k; tau *= ts; vt *= p.N(7, 0.898);
            if (i < gaps.Count && i + 1 < panes.Count)
            {
                var g = gaps[i];
                bool mix = g.IdfClass.Is("WindowMaterial:GasMixture");
                double s = mix ? g.N(1, 0.012) : g.N(2, 0.012);
                string gas = mix ? g.S(3) : g.S(1);
                double kg = gas.Is("Argon") ? 0.0162 : gas.Is("Krypton") ? 0.0088 : gas.Is("Xenon") ? 0.0051 : 0.0241;
                double e1 = p.N(12, 0.84), e2 = panes[i + 1].N(11, 0.84);
                // Gas conductivities are fixed, and gap radiation uses one mean temperature of 283
                // K, all at normal incidence. EnergyPlus iterates pane temperatures and gas
                // properties and varies solar properties with the angle of incidence.
                r += 1 / (kg / s + 4 * Sigma * Math.Pow(283, 3) / (1 / e1 + 1 / e2 - 1));
            }
        }
        r += 0.13;
        U = 1 / r; Tsol = tau; Vt = vt;
        Shgc = tau + absorbed.Sum(a => a.A * a.Rmid / r);
    }
}

// One heat-transfer surface (wall, roof, floor, window or door) of a zone.
class Surf
{
    public string Name, Type, ZoneName, Bc;
    public Cons C;
    public double Area, Tilt, Az, Mult = 1;
    public bool Sun, Window;
    public double Nx, Ny, Nz;
    public int SIncident, SCos, SSunlit, STrans, SGain, STsol;

    public bool Outdoor => Bc.Is("Outdoors");
    public bool Ground => Bc.Starts("Ground") || Bc.Is("Foundation");

    public static List<Surf> Read(IdfReader idf, Dictionary<string, Cons> cons, List<string> problems)
    {
        double north = idf["Building"].FirstOrDefault()?.N(1) ?? 0;
        var list = new List<Surf>();
        // class, type field (-1 = from the class), construction, zone, boundary, sun exposure
        var kinds = new (string Cls, string Type, int C, int Z, int B, int Sun)[]
        {
            ("BuildingSurface:Detailed", null, 2, 3, 4, 6), ("Wall:Detailed", "Wall", 1, 2, 3, 5),
            ("RoofCeiling:Detailed", "Roof", 1, 2, 3, 5), ("Floor:Detailed", "Floor", 1, 2, 3, 5),
        };
        foreach (var k in kinds)
            foreach (var o in idf[k.Cls])
            {
                var s = new Surf { Name = o.Name, Type = k.Type ?? o.S(1), ZoneName = o.S(k.Z), Bc = o.S(k.B), Sun = o.S(k.Sun).Is("SunExposed") };
                s.C = cons.GetValueOrDefault(o.S(k.C));
                if (s.C == null) problems.Add($"{k.Cls}=\"{o.Name}\", invalid Construction Name=\"{o.S(k.C)}\".");
                s.Shape(o.CreateGeometry(), north);
                list.Add(s);
            }
        foreach (var o in idf["Floor:GroundContact"])
        {
            var s = new Surf { Name = o.Name, Type = "Floor", ZoneName = o.S(2), Bc = "Ground", C = cons.GetValueOrDefault(o.S(1)), Area = o.N(8) * o.N(9), Tilt = 180 };
            if (s.C == null) problems.Add($"Floor:GroundContact=\"{o.Name}\", invalid Construction Name=\"{o.S(1)}\".");
            list.Add(s);
        }
        foreach (var o in idf["FenestrationSurface:Detailed"])
        {
            var host = list.FirstOrDefault(h => h.Name.Is(o.S(3)));
            if (host == null) { problems.Add($"FenestrationSurface:Detailed=\"{o.Name}\", invalid Building Surface Name=\"{o.S(3)}\"."); continue; }
            var s = new Surf
            {
                Name = o.Name, Type = o.S(1), ZoneName = host.ZoneName, Sun = host.Sun, Mult = o.N(7, 1) > 0 ? o.N(7, 1) : 1,
                Bc = o.S(4) == "" ? host.Bc : "Surface", C = cons.GetValueOrDefault(o.S(2)),
            };
            if (s.C == null) { problems.Add($"FenestrationSurface:Detailed=\"{o.Name}\", invalid Construction Name=\"{o.S(2)}\"."); continue; }
            s.Window = s.C.Window;
            s.Shape(o.CreateGeometry(), north);
            s.Area *= s.Mult;
            host.Area = Math.Max(0, host.Area - s.Area);
            list.Add(s);
        }
        return list;
    }

    void Shape(Geometry g, double north)
    {
        if (g == null || g.PointList3D.Count < 3) return;
        Area = g.Area();
        bool flat = Math.Abs(g.Normal.Z) > 0.999;
        Tilt = Type.Is("Floor") ? 180 : flat ? 0 : g.Tilt;
        Az = (g.Azimuth + north) % 360;
        double t = Tilt * Math.PI / 180, a = Az * Math.PI / 180;
        Nx = Math.Sin(a) * Math.Sin(t); Ny = Math.Cos(a) * Math.Sin(t); Nz = Math.Cos(t);
    }

    /// <summary>
    /// Films are fixed resistances chosen by surface type and boundary. EnergyPlus computes
    /// convection coefficients with its convection algorithms at each time step.
    /// </summary>
    public double Films => (Type.Is("Floor") ? 0.17 : Type.Is("Roof") || Type.Is("Ceiling") ? 0.10 : 0.13) + (Outdoor ? 0.04 : 0);
    public double U => C == null ? 0 : C.Window ? C.U : 1 / (C.R + Films);
}

/// <summary>
/// Hourly weather from in.epw (dry bulb, global / direct normal / diffuse horizontal radiation,
/// wind speed). Without in.epw: a plain synthetic year (14.5 C mean, ±8.5 C seasonal, ±5 C daily
/// swing, clear-sky radiation), the same formulas as Climas' generator.
/// </summary>
class Weather
{
    public double Lat = 40.4, Lon = -3.7, Tz = 1, Elev = 600;
    public string Place = "Synthetic";
    public double[] T = new double[8760], Ghi = new double[8760], Dni = new double[8760], Dhi = new double[8760], Wind = new double[8760];
    public double MeanT => T.Average();

    public Weather(string epw, IdfReader idf)
    {
        var loc = idf["Site:Location"].FirstOrDefault();
        if (loc != null) { Place = loc.Name; Lat = loc.N(1, Lat); Lon = loc.N(2, Lon); Tz = loc.N(3, Tz); Elev = loc.N(4, Elev); }
        if (File.Exists(epw))
        {
            foreach (var line in File.ReadLines(epw))
            {
                var f = line.Split(',');
                if (f[0].Is("LOCATION") && f.Length > 9)
                {
                    Place = f[1]; Lat = double.Parse(f[6], X.Inv); Lon = double.Parse(f[7], X.Inv);
                    Tz = double.Parse(f[8], X.Inv); Elev = double.Parse(f[9], X.Inv);
                }
                if (f.Length < 22 || !int.TryParse(f[0], out _)) continue;
                int m = int.Parse(f[1], X.Inv), d = int.Parse(f[2], X.Inv), h = int.Parse(f[3], X.Inv);
                if (m == 2 && d == 29) continue;
                int i = (X.Doy(m, d) - 1) * 24 + h - 1;
                T[i] = double.Parse(f[6], X.Inv); Ghi[i] = double.Parse(f[13], X.Inv);
                Dni[i] = double.Parse(f[14], X.Inv); Dhi[i] = double.Parse(f[15], X.Inv); Wind[i] = double.Parse(f[21], X.Inv);
            }
            return;
        }
        // Without in.epw this stub makes up a year and still runs. EnergyPlus needs a weather file
        // to simulate a run period.
        for (int i = 0; i < 8760; i++)
        {
            int doy = i / 24 + 1; double hour = i % 24 + 0.5;
            T[i] = 14.5 - 8.5 * Math.Cos(2 * Math.PI * (doy - 15) / 365.0) + 5 * Math.Cos(2 * Math.PI * (hour - 15) / 24);
            var s = Sun(doy, hour);
            (Dni[i], Dhi[i]) = ClearSky(s.Up, 0.8);
            Ghi[i] = Dni[i] * Math.Max(0, s.Up) + Dhi[i];
            Wind[i] = 3;
        }
    }

    // clear-sky direct normal and diffuse horizontal irradiance for a sun height (sine) and a clearness
    public static (double Dni, double Dhi) ClearSky(double up, double k) =>
        up <= 0 ? (0, 0) : (k * 900 * Math.Exp(-0.25 / up), 150 * Math.Pow(up, 0.8) * (1.2 - k));

    // unit vector towards the sun (x east, y north, z up) at a clock hour of a day of the year
    public (double E, double N, double Up) Sun(int doy, double hour)
    {
        // Sun position comes from declination and hour angle only, with no equation of time, so it
        // differs slightly from EnergyPlus' solar position.
        double dec = 23.45 * Math.PI / 180 * Math.Sin(2 * Math.PI * (284 + doy) / 365.0);
        double w = 15 * Math.PI / 180 * (hour + (Lon - 15 * Tz) / 15 - 12), phi = Lat * Math.PI / 180;
        return (-Math.Cos(dec) * Math.Sin(w),
                Math.Cos(phi) * Math.Sin(dec) - Math.Sin(phi) * Math.Cos(dec) * Math.Cos(w),
                Math.Sin(phi) * Math.Sin(dec) + Math.Cos(phi) * Math.Cos(dec) * Math.Cos(w));
    }
}
