// Stands in for the cteepbd energy-balance tool (EN ISO 52000-1 / CTE DB-HE energy performance
// calculator), which is not available here. Written from its caller (GeneradorSalidaEPDB writes the
// input with Calrovia.Writer; JsonProcessor reads the output); the balance is computed for real from
// the input file with the standard's step A weighting of delivered energy.
//
//   cteepbd -c <components.csv> -l PENINSULA|CANARIAS|BALEARES|CEUTAMELILLA [--xml <out.xml>] [--json <out.json>]
//
// Input: "#META KEY: value" lines, then "VECTOR, TIPO, SUBTIPO, SERVICIO, v1, ..., vn # comment" lines
// (kWh per time step, whole building). Output values are building totals (kWh, kg CO2) except under
// "balance_m2" (divided by CTE_AREAREF).
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

namespace Cteepbd;

/// <summary>A weighting factor or a weighted quantity: renewable and non-renewable primary energy, CO2.</summary>
public readonly record struct Ep(double Ren, double Nren, double Co2)
{
    public static Ep operator +(Ep a, Ep b) => new(a.Ren + b.Ren, a.Nren + b.Nren, a.Co2 + b.Co2);
    public static Ep operator -(Ep a, Ep b) => new(a.Ren - b.Ren, a.Nren - b.Nren, a.Co2 - b.Co2);
    public static Ep operator *(double k, Ep a) => new(k * a.Ren, k * a.Nren, k * a.Co2);
    public JsonObject Json() => new() { ["ren"] = Ren, ["nren"] = Nren, ["tot"] = Ren + Nren, ["co2"] = Co2 };
}

/// <summary>One component line of the input.</summary>
public sealed record Linea(string Vector, string Tipo, string Subtipo, string Servicio, double[] Valores);

public static class Program
{
    public static readonly string[] Usos = ["CAL", "REF", "ILU", "ACS", "HU", "DHU", "VEN", "BAC", "NDEF"];

    // Weighting factors from delivered (final) energy to primary energy, renewable / non-renewable
    // (kWh_EP per kWh), and CO2 emissions (kg per kWh). Source: "Factores de emisión de CO2 y
    // coeficientes de paso a energía primaria de diferentes fuentes de energía final consumidas en el
    // sector de edificios en España", documento reconocido del RITE (IDAE / Ministerio de Fomento,
    // 2014, in force for CTE DB-HE from 2016). BIOCARBURANTE takes the densified-biomass values;
    // MEDIOAMBIENTE (ambient / solar heat) is wholly renewable. RED1, RED2 and cogeneration come from
    // the user values in the input's META lines.
    public static readonly Dictionary<string, Ep> FactoresRed = new()
    {
        ["GASNATURAL"] = new(0.005, 1.190, 0.252),
        ["GASOLEO"] = new(0.003, 1.179, 0.311),
        ["GLP"] = new(0.003, 1.201, 0.254),
        ["CARBON"] = new(0.002, 1.082, 0.472),
        ["BIOMASA"] = new(1.003, 0.034, 0.018),
        ["BIOMASADENSIFICADA"] = new(1.028, 0.085, 0.018),
        ["BIOCARBURANTE"] = new(1.028, 0.085, 0.018),
        ["MEDIOAMBIENTE"] = new(1.0, 0.0, 0.0),
    };

    /// <summary>Grid electricity by location (same source).</summary>
    public static readonly Dictionary<string, Ep> FactoresElectricidad = new()
    {
        ["PENINSULA"] = new(0.414, 1.954, 0.331),
        ["BALEARES"] = new(0.082, 2.968, 0.932),
        ["CANARIAS"] = new(0.070, 2.924, 0.776),
        ["CEUTAMELILLA"] = new(0.072, 2.718, 0.721),
    };

    /// <summary>Energy produced on site from renewable sources (PV, ambient heat) and used: all renewable.</summary>
    public static readonly Ep FactorInSitu = new(1.0, 0.0, 0.0);

    /// <summary>
    /// Electricity from on-site cogeneration used by the building: its fuel is already counted as
    /// delivered energy, so it carries no further weight in step A.
    /// </summary>
    public static readonly Ep FactorCogeneracionUsada = new(0.0, 0.0, 0.0);

    public static int Main(string[] args)
    {
        string csv = null, xml = null, json = null, lugar = "PENINSULA";
        for (int i = 0; i < args.Length; i++)
        {
            string Siguiente() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"falta el valor de {args[i]}");
            try
            {
                switch (args[i])
                {
                    case "-c": csv = Siguiente(); break;
                    case "-l": lugar = Siguiente().ToUpperInvariant(); break;
                    case "--xml": xml = Siguiente(); break;
                    case "--json": json = Siguiente(); break;
                    default: Console.Error.WriteLine($"Aviso: argumento ignorado: {args[i]}"); break;
                }
            }
            catch (ArgumentException e) { return Falla(e.Message); }
        }
        if (csv == null) return Falla("uso: cteepbd -c <componentes.csv> -l <localización> [--xml <salida.xml>] [--json <salida.json>]");
        if (!FactoresElectricidad.ContainsKey(lugar))
        {
            Console.Error.WriteLine($"Aviso: localización desconocida {lugar}; se usa PENINSULA");
            lugar = "PENINSULA";
        }
        try
        {
            var (meta, lineas) = Leer(File.ReadAllLines(csv));
            var balance = new Balance(meta, lineas, lugar);
            if (json != null)
                File.WriteAllText(json, balance.Json().ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
            if (xml != null)
                balance.Xml().Save(xml);
            return 0;
        }
        catch (Exception e)
        {
            return Falla(e.Message);
        }
    }

    private static int Falla(string mensaje)
    {
        Console.Error.WriteLine("Error: " + mensaje);
        return 1;
    }

    public static double Numero(string texto)
    {
        var v = double.Parse(texto.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        return double.IsFinite(v) ? v : 0.0;
    }

    /// <summary>Reads META values (key → text) and component lines; comments after '#' are dropped.</summary>
    public static (Dictionary<string, string>, List<Linea>) Leer(IEnumerable<string> texto)
    {
        var meta = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var lineas = new List<Linea>();
        int n = 0;
        foreach (var bruta in texto)
        {
            var linea = bruta.Trim();
            if (linea.StartsWith("#META", StringComparison.OrdinalIgnoreCase))
            {
                var resto = linea[5..];
                int dp = resto.IndexOf(':');
                if (dp > 0) meta[resto[..dp].Trim()] = resto[(dp + 1)..].Trim();
                continue;
            }
            int almohadilla = linea.IndexOf('#');
            if (almohadilla >= 0) linea = linea[..almohadilla];
            if (linea.Trim().Length == 0) continue;
            n++;
            var campos = linea.Split(',').Select(c => c.Trim()).ToArray();
            if (campos.Length < 4) throw new FormatException($"línea de componente {n} incompleta: {bruta}");
            var valores = campos.Skip(4).Where(c => c.Length > 0).Select(Numero).ToArray();
            lineas.Add(new Linea(campos[0].ToUpperInvariant(), campos[1].ToUpperInvariant(),
                campos[2].ToUpperInvariant(), campos[3].ToUpperInvariant(), valores));
        }
        return (meta, lineas);
    }
}
