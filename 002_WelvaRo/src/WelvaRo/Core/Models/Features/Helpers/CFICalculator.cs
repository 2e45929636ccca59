/*
 * Estimates an internal-load index per zone by re-simulating every zone's people, lighting and
 * equipment loads as electric equipment in one dummy zone, over days 1 to 28 of a chosen month.
 * Calcular stores the input IDF and the Global instance in static fields that every later step
 * reads, so it must run first. Generate builds the small model, adds one OtherEquipment object and
 * a daily meter per load, copies the schedules and runs the simulation synchronously. Its finish
 * handler reads the meters from the ESO file, turns each zone's result into a value per floor
 * area, and writes that value and a load band to the project zone, plus an area-weighted total to
 * the input IDF.
 */
using OBRAVAN;
using OBRAVAN.Models;
using EpNet;
using EpNet.Results;

namespace WelvaRo.Core.Models.Features.Helpers;

public class CFICalculator
{
    private static IdfReader Idf;
    private static Global _global;
    /// <summary>
    /// Static and never reset, so each created OtherEquipment gets a distinct numeric suffix across
    /// all calls in the process, not just within one run.
    /// </summary>
    private static int Counter = 1;
    private const string _tipo = "OtrosCalculos";

    public static void Calcular(IdfReader idf)
    {
        // Generate, NumberOfPeople and the finish handler all read these statics, so Generate
        // called before any Calcular has no input IDF.
        Idf = idf;
        _global = Global.Instance;
        CalcularCFI();
    }

    /// <summary>
    /// Turns the month name stored under MesCalculoCFI into 1 to 12 by its position in the list:
    /// "Marzo" is index 2, giving 3. List.IndexOf compares case-sensitively, so a name spelt with
    /// other case or not in the list gives -1 and month 0, which goes straight into the RunPeriod.
    /// </summary>
    private static void CalcularCFI()
    {
        // Nombres de los meses en español
        var meses = new List<string>
        {
            "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio",
            "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre"
        };

        // Obtener el nombre del mes desde _global.AppProperties
        var mesString = _global.AppProperties["MesCalculoCFI"].ToString();

        // Encontrar el índice del mes y convertirlo a número de mes (1-12)
        var mesNumero = meses.IndexOf(mesString) + 1;

        // Llamar a Generate con el número de mes
        Generate(mesNumero);
    }

    public static void Generate(int mes)
    {
        // The model copies only the Version from the input and runs from day 1 to day 28 of the
        // month, so each meter yields 28 daily values, four full weeks for CalculaCFI. Every added
        // load sits in DummyZone, a single zone with one floor surface, so loads are metered
        // without the real zones' geometry.
        var result = new IdfReader("Version, " + Idf["Version"].First()[0].Value +
                                   $";Site:Location,Title,51.4,0,0,10;" +
                                   "Material, Opaque1,Rough,0.1014984,1.245296,2082.400,920,0.9000000,0.9300000,0.9300000;Construction,1000,Opaque1;" +
                                   $"SimulationControl,No,No,No,No,Yes,,;RunPeriod,Test,{mes},1,2002,{mes},28,2002,Monday,No,No,Yes,Yes,Yes,No;Timestep,1;HeatBalanceAlgorithm, ConductionTransferFunction;SurfaceConvectionAlgorithm:Inside,Tarp;" +
                                   "SurfaceConvectionAlgorithm:Outside,Tarp;Building, Building,0,Suburbs,0.5,0.5,MinimalShadowing,6;GlobalGeometryRules,UpperLeftCorner,CounterClockWise,World;Zone,DummyZone,0,0,0,0,1,1,3,1000;BuildingSurface:Detailed,Floor,Floor,1000,DummyZone,Outdoors,,NoSun,NoWind,0.5,4,0,10,0,10,10,0,10,0,0,0,0,0;");

        CreateEquivalentEquipment(result);
        // Schedules are copied because each created OtherEquipment refers to the schedule of the
        // load it stands for.
        result.AddRange(Idf.Where(x => x.IdfClass.StartsWith("Schedule", StringComparison.OrdinalIgnoreCase)));

        // WaitForExit makes Simular block until the run ends; the handler is attached before
        // Simular, so it is in place when the run finishes.
        var simulator = new Simulador(result, _tipo, false)
        {
            WaitForExit = true,
            RecogerResultados = false
        };
        simulator.OnSimulationFinished += Simulado;
        simulator.Simular();
    }

    private static void Simulado(SimulatorErrorResponse error)
    {
        // On a failed run nothing is written, so CFI values already on the zones stay as they
        // were.
        if (error.Error) return;
        LeeResultados();
    }

    private static void LeeResultados()
    {
        // Keyed by zone name, taking the zone's floor area (field 9) as the divisor for its index.
        var areas = Idf["Zone"].GetData(0, 9);

        // Each ESO series is matched to its zone by the text before ":InteriorEquipment";
        // CreateEquipment names every meter zone + ":InteriorEquipment:Electricity", so
        // "Office:InteriorEquipment:Electricity" gives zone "Office". Series without that marker
        // are skipped.
        var eso = new EsoReader(_global.EsoResultFile(_tipo));
        double areaTotal = 0, CFI = 0;
        foreach (var result in eso.Results)
        {
            var end = result.Component.IndexOf(":InteriorEquipment", StringComparison.OrdinalIgnoreCase);
            if (end == -1) continue;

            var zone = result.Component.Substring(0, end);
            var zoneSim = _global.ProjectIdf["Zone"].First(x => x.Name.EqualsIgnoreCase(zone));
            var zoneData = CalculaCFI(result);
            var area = areas[zone];
            // Example: a meter whose most common weekly mean is 8,640,000 gives 100 from
            // CalculaCFI; with 10 of floor area valor is 10, which falls in the 9 to 12 band and
            // is written as "Alta".
            var valor = Math.Round(zoneData / area, 2);
            // The building total is the sum of unrounded zone results over the sum of areas, an
            // area-weighted mean rather than the mean of the rounded zone values.
            areaTotal += area;
            CFI += zoneData;

            zoneSim.WriteData("CFI", valor.ToText());
            if (valor >= 12)
                zoneSim.WriteData("CargaInterna", "Muy Alta");
            else if (valor >= 9)
                zoneSim.WriteData("CargaInterna", "Alta");
            else if (valor >= 6)
                zoneSim.WriteData("CargaInterna", "Media");
            else
                zoneSim.WriteData("CargaInterna", "Baja");
        }

        // Written to the input IDF, while the zone values go to the zones of Global's ProjectIdf.
        Idf.WriteData("CFI", Math.Round(CFI / areaTotal, 2).ToText(), false);
    }

    /// <summary>
    /// Cuts the daily series into blocks of seven: the first six values only add, the seventh adds,
    /// stores sum / 7 and restarts. Values past the last full block are dropped. The result is the
    /// mean seen most often, by exact double equality; on a tie, or when all differ, GroupBy keeps
    /// first-seen order and OrderByDescending is stable, so the earliest week wins. No full week
    /// gives 0. Dividing by 86400, the seconds in a day, turns a daily total into a per-second
    /// rate.
    /// </summary>
    private static double CalculaCFI(ResultSet resultado)
    {
        var count = 1;
        double sum = 0;
        var weeklyAverages = new List<double>();

        foreach (double element in resultado)
        {
            if (count >= 1 && count < 7)
            {
                sum += element;
                count++;
            }
            else
            {
                sum += element;
                weeklyAverages.Add(sum / 7);
                count = 1;
                sum = 0;
            }
        }

        var mostFrequentAverage = weeklyAverages.GroupBy(n => n)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key)
            .FirstOrDefault();

        return mostFrequentAverage / 86400;
    }


    /// <summary>
    /// The occupancy of the given People object, or with none given the sum over the zone's People
    /// objects; zero when the zone has no People object.
    /// </summary>
    private static double NumberOfPeople(string zoneName, IdfObject people = null)
    {
        // The zone is looked up even on the summing path, so a name absent from Idf throws from
        // First. Example: method people/area with 0.1 in field 5 and zone field 9 of 50 gives 5;
        // area/person with 10 in field 6 gives 50 / 10 = 5.
        var zone = Idf["Zone"].First(z => string.Equals(z[0].Value, zoneName, StringComparison.OrdinalIgnoreCase));
        if (people == null)
            return Idf["People"]
                .Where(x => string.Equals(x[1].Value, zoneName, StringComparison.OrdinalIgnoreCase))
                .Sum(x => NumberOfPeople(zoneName, x));
        switch (people[3].Value.ToLower())
        {
            case var value when string.Equals(value, "people/area", StringComparison.OrdinalIgnoreCase):
            {
                var zoneArea = zone[9].Number;
                return people[5].Number * zoneArea;
            }
            case var value when string.Equals(value, "area/person", StringComparison.OrdinalIgnoreCase):
                return zone[9].Number / people[6].Number;
            default:
                return people[4].Number;
        }
    }

    /// <summary>
    /// Each Lights object of the zone becomes one load on its own schedule (field 2): field 5 times
    /// zone field 9 for watts/area, field 6 times the zone's total occupancy for watts/person,
    /// otherwise field 4 as it is.
    /// </summary>
    private static void LightPower(IdfReader idfTemplate, string zone)
    {
        var zones = Idf["Zone"];
        foreach (var light in Idf["Lights"].Where(x => string.Equals(x[1].Value, zone, StringComparison.OrdinalIgnoreCase)))
        {
            var value = light[3].Value.ToLower();
            switch (value)
            {
                case var _ when string.Equals(value, "watts/area", StringComparison.OrdinalIgnoreCase):
                    var area = zones.First(x => x[0] == zone)[9].Number;
                    CreateEquipment(idfTemplate, zone, light[5].Number * area, light[2].Value);
                    break;
                case var _ when string.Equals(value, "watts/person", StringComparison.OrdinalIgnoreCase):
                    CreateEquipment(idfTemplate, zone, light[6].Number * NumberOfPeople(zone), light[2].Value);
                    break;
                default:
                    CreateEquipment(idfTemplate, zone, light[4].Number, light[2].Value);
                    break;
            }
        }
    }

    /// <summary>
    /// Same scheme as LightPower, but OtherEquipment fields sit one further on: zone in field 2,
    /// schedule 3, method 4, values 5 to 7. Both watts/ and power/ spellings are accepted.
    /// </summary>
    private static void EquipmentPower(IdfReader idfTemplate, string zone)
    {
        var zones = Idf["Zone"];
        foreach (var equipment in Idf["OtherEquipment"]
                     .Where(x => string.Equals(x[2].Value, zone, StringComparison.OrdinalIgnoreCase)))
        {
            var value = equipment[4].Value.ToLower();
            switch (value)
            {
                case var _ when string.Equals(value, "watts/area", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(value, "power/area", StringComparison.OrdinalIgnoreCase):
                    var area = zones.First(x => x[0] == zone)[9].Number;
                    CreateEquipment(idfTemplate, zone, equipment[6].Number * area, equipment[3].Value);
                    break;
                case var _ when string.Equals(value, "watts/person", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(value, "power/person", StringComparison.OrdinalIgnoreCase):
                    CreateEquipment(idfTemplate, zone, equipment[7].Number * NumberOfPeople(zone), equipment[3].Value);
                    break;
                default:
                    CreateEquipment(idfTemplate, zone, equipment[5].Number, equipment[3].Value);
                    break;
            }
        }
    }

    private static void PeoplePower(IdfReader idfTemplate, string zone)
    {
        var zones = Idf["People"].Where(x => string.Equals(x[1].Value, zone, StringComparison.OrdinalIgnoreCase));
        foreach (var people in zones)
        {
            // Only Schedule:Compact is searched for the name in field 9, so a name held in another
            // schedule class makes First throw; field 5 of the match is the multiplier.
            var valueUnits = Idf["Schedule:Compact"].First(x => x[0] == people[9])[5].Number;
            // Each People object adds its own occupancy.
            CreateEquipment(idfTemplate, zone, 0.61249 * valueUnits * NumberOfPeople(zone, people), people[2].Value);
        }
    }

    /// <summary>
    /// Per zone, loads are added as people, equipment, then lights, which fixes the Counter
    /// suffixes; order does not change the metered sum.
    /// </summary>
    private static void CreateEquivalentEquipment(IdfReader idfTemplate)
    {
        var zones = Idf["Zone"].Select(x => x[0].Value);

        foreach (var zone in zones)
        {
            PeoplePower(idfTemplate, zone);
            EquipmentPower(idfTemplate, zone);
            LightPower(idfTemplate, zone);
        }
    }

    private static void CreateEquipment(IdfReader idf, string name, double power, string schedule)
    {
        // Every load of a zone gets the zone name as its last field, so the meter named zone +
        // ":InteriorEquipment:Electricity" totals them daily; the Output:Meter line is loaded
        // again for each load of that zone.
        var equipmentData = $"OtherEquipment,{name}{Counter},Electricity,DummyZone,{schedule},EquipmentLevel," +
                            $"{power.ToText()},,,0,0,1,0,{name};";
        var outputMeter = "Output:Meter," + name + ":InteriorEquipment:Electricity,Daily;";
        idf.Load(equipmentData);
        idf.Load(outputMeter);
        Counter++;
    }
}
