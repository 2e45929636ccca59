// Stands in for the cteepbd energy-balance tool (EN ISO 52000-1 / CTE DB-HE energy performance
// calculator); computed for real from its input. The weighted energy balance, step A:
//   per carrier and time step, energy used by EPB services is covered first by on-site renewable
//   production (INSITU), then by cogeneration, and the rest is delivered from the grid;
//   A = Σ grid × f_grid + Σ on-site used × f_insitu (+ cogeneration used × 0, its fuel being delivered).
//   Production not used by EPB services is exported (to non-EPB uses or the grid); with step A
//   factors equal to those of its own resources its contribution cancels.
//   B = A − k_exp × Σ exported × (f_export,B − f_export,A), f_export,B being the grid factor (or
//   CTE_COGEN for cogeneration).
// Each use takes the share of its carrier's delivered and on-site energy in proportion to its own
// use in the time step.
using System.Xml.Linq;
using System.Text.Json.Nodes;

namespace Cteepbd;

/// <summary>
/// The constructor does the whole calculation, so A, B, the per-use dictionaries and
/// FraccionRenovableAcs are final once it returns, and Json and Xml only render them. It reads the
/// numeric META keys and the RED1, RED2 and COGEN factor triples. It keeps only CONSUMO and
/// PRODUCCION lines of known carriers and sums them per carrier into a Vector, with EPB consumption
/// kept by use. If all kept lines have the same number of values, that number sets the time steps;
/// otherwise each line is summed to one annual value. Calcular then splits each step's use between
/// on-site, cogeneration and grid supply, weights it, and adds every use's share into APorUso and
/// UsadoPorUso in place.
/// </summary>
public sealed class Balance
{
    private sealed class Vector(string nombre, int n)
    {
        public readonly string Nombre = nombre;
        public readonly Dictionary<string, double[]> Epb = new();
        public readonly Dictionary<string, double[]> ProduccionPorUso = new();
        public readonly double[] Nepb = new double[n], InSitu = new double[n], Cogen = new double[n];
        public double[] Usado = new double[n], UsadoInSitu = new double[n], UsadoCogen = new double[n],
            DesdeRed = new double[n], ExportadoInSitu = new double[n], ExportadoCogen = new double[n];
        public readonly Dictionary<string, Ep> PorUso = new();
        public readonly Dictionary<string, double> UsadoPorUso = new();
        public Ep FactorRed, Ponderado, CreditoB;
    }

    private readonly string _lugar;
    private readonly int _n;
    private readonly double _area, _kexp, _demandaAcs, _pctBiomasa, _pctBiomasaDens;
    private readonly Ep? _red1, _red2, _cogen;
    private readonly SortedDictionary<string, Vector> _vectores = new(StringComparer.Ordinal);
    private double _renovableAcs;

    public Ep A { get; private set; }
    public Ep B { get; private set; }
    public Dictionary<string, Ep> APorUso { get; } = Program.Usos.ToDictionary(u => u, _ => new Ep());
    public Dictionary<string, double> UsadoPorUso { get; } = Program.Usos.ToDictionary(u => u, _ => 0.0);
    public double FraccionRenovableAcs { get; private set; }

    public Balance(Dictionary<string, string> meta, List<Linea> lineas, string lugar)
    {
        _lugar = lugar;
        _area = Meta(meta, "CTE_AREAREF");
        _kexp = Meta(meta, "CTE_KEXP");
        _demandaAcs = Meta(meta, "CTE_ACS_DEMANDA_ANUAL");
        _pctBiomasa = Meta(meta, "CTE_DEMANDA_ACS_PCT_BIOMASA");
        _pctBiomasaDens = Meta(meta, "CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA");
        _red1 = Factores(meta, "CTE_RED1");
        _red2 = Factores(meta, "CTE_RED2");
        _cogen = Factores(meta, "CTE_COGEN");

        var validas = lineas.Where(Aceptada).ToList();
        var longitudes = validas.Select(l => l.Valores.Length).Distinct().ToList();
        _n = longitudes.Count == 1 ? Math.Max(1, longitudes[0]) : 1;
        if (longitudes.Count > 1)
            Console.Error.WriteLine("Aviso: las líneas tienen distinto número de valores; se hace el balance anual");
        foreach (var l in validas)
            Sumar(l, _n == l.Valores.Length ? l.Valores : [l.Valores.Sum()]);
        foreach (var v in _vectores.Values)
            Calcular(v);
        A = _vectores.Values.Aggregate(new Ep(), (s, v) => s + v.Ponderado);
        B = _vectores.Values.Aggregate(A, (s, v) => s - _kexp * v.CreditoB);
        FraccionRenovableAcs = _demandaAcs > 0
            ? Math.Clamp((_renovableAcs + _demandaAcs * (_pctBiomasa + _pctBiomasaDens) / 100.0) / _demandaAcs, 0.0, 1.0)
            : 0.0;
    }

    private static double Meta(Dictionary<string, string> meta, string clave) =>
        meta.TryGetValue(clave, out var t) && t.Length > 0 ? Program.Numero(t.Split(',')[0]) : 0.0;

    /// <summary>User factors "total, nren, co2", as the program writes them.</summary>
    private static Ep? Factores(Dictionary<string, string> meta, string clave)
    {
        if (!meta.TryGetValue(clave, out var t)) return null;
        var partes = t.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // The program writes total, non-renewable and CO2 (Global.RED1, as MeterProvider reads them).
        if (partes.Length == 3) return new Ep(Program.Numero(partes[0]) - Program.Numero(partes[1]), Program.Numero(partes[1]), Program.Numero(partes[2]));
        Console.Error.WriteLine($"Aviso: {clave} debe tener tres valores (total, nren, co2): '{t}'; se ignora");
        return null;
    }

    private bool Aceptada(Linea l)
    {
        if (l.Tipo is not ("CONSUMO" or "PRODUCCION")) return false; // CONSTRUCTIVO and others are not energy
        bool conocido = l.Vector is "ELECTRICIDAD" or "RED1" or "RED2" || Program.FactoresRed.ContainsKey(l.Vector);
        if (!conocido) Console.Error.WriteLine($"Aviso: vector desconocido {l.Vector}; se ignora la línea");
        if (conocido && l.Tipo == "PRODUCCION" && l.Vector is not ("ELECTRICIDAD" or "MEDIOAMBIENTE"))
        {
            Console.Error.WriteLine($"Aviso: producción de {l.Vector} no contemplada; se ignora la línea");
            return false;
        }
        return conocido;
    }

    private void Sumar(Linea l, double[] valores)
    {
        if (!_vectores.TryGetValue(l.Vector, out var v))
            _vectores[l.Vector] = v = new Vector(l.Vector, _n) { FactorRed = FactorRed(l.Vector) };
        var uso = Array.IndexOf(Program.Usos, l.Servicio) >= 0 ? l.Servicio : "NDEF";
        double[] destino;
        if (l.Tipo == "CONSUMO")
            destino = l.Subtipo == "NEPB" ? v.Nepb : Serie(v.Epb, uso);
        else
        {
            destino = l.Subtipo == "COGENERACION" ? v.Cogen : v.InSitu;
            if (l.Vector == "MEDIOAMBIENTE") Acumular(Serie(v.ProduccionPorUso, uso), valores);
        }
        Acumular(destino, valores);
    }

    private double[] Serie(Dictionary<string, double[]> d, string clave) =>
        d.TryGetValue(clave, out var s) ? s : d[clave] = new double[_n];

    private static void Acumular(double[] destino, double[] valores)
    {
        for (int t = 0; t < destino.Length; t++) destino[t] += valores[t];
    }

    private Ep FactorRed(string vector)
    {
        Ep? f = vector switch
        {
            "ELECTRICIDAD" => Program.FactoresElectricidad[_lugar],
            "RED1" => _red1,
            "RED2" => _red2,
            _ => Program.FactoresRed[vector],
        };
        if (f == null) Console.Error.WriteLine($"Aviso: sin factores de paso para {vector} (CTE_{vector}); se toman nulos");
        return f ?? new Ep();
    }

    private void Calcular(Vector v)
    {
        // Ambient energy given only as production is used by the service it was produced for.
        if (v.Nombre == "MEDIOAMBIENTE" && v.Epb.Count == 0)
            foreach (var (uso, serie) in v.ProduccionPorUso) v.Epb[uso] = (double[])serie.Clone();
        var fInSitu = v.Nombre == "ELECTRICIDAD" || v.Nombre == "MEDIOAMBIENTE" ? Program.FactorInSitu : v.FactorRed;
        var fExportB = v.Nombre == "ELECTRICIDAD" ? v.FactorRed : fInSitu;
        foreach (var uso in Program.Usos) { v.PorUso[uso] = new Ep(); v.UsadoPorUso[uso] = 0; }
        for (int t = 0; t < _n; t++)
        {
            double usado = v.Epb.Values.Sum(s => s[t]);
            double inSitu = Math.Min(v.InSitu[t], usado);
            double cogen = Math.Min(v.Cogen[t], usado - inSitu);
            v.Usado[t] = usado;
            v.UsadoInSitu[t] = inSitu;
            v.UsadoCogen[t] = cogen;
            v.DesdeRed[t] = usado - inSitu - cogen;
            v.ExportadoInSitu[t] = v.InSitu[t] - inSitu;
            v.ExportadoCogen[t] = v.Cogen[t] - cogen;
            var ponderado = v.DesdeRed[t] * v.FactorRed + inSitu * fInSitu + cogen * Program.FactorCogeneracionUsada;
            v.Ponderado += ponderado;
            if (v.Nombre is "ELECTRICIDAD")
                v.CreditoB += v.ExportadoInSitu[t] * (fExportB - fInSitu)
                              + v.ExportadoCogen[t] * ((_cogen ?? new Ep()) - Program.FactorCogeneracionUsada);
            if (usado <= 0) continue;
            foreach (var (uso, serie) in v.Epb)
            {
                double parte = serie[t] / usado;
                v.PorUso[uso] += parte * ponderado;
                v.UsadoPorUso[uso] += serie[t];
                if (uso == "ACS")
                    _renovableAcs += v.Nombre == "MEDIOAMBIENTE" ? serie[t] : v.Nombre == "ELECTRICIDAD" ? parte * inSitu : 0.0;
            }
        }
        foreach (var uso in Program.Usos)
        {
            APorUso[uso] += v.PorUso[uso];
            UsadoPorUso[uso] += v.UsadoPorUso[uso];
        }
    }

    private double M2(double x) => _area > 0 ? x / _area : 0.0;
    private Ep M2(Ep e) => _area > 0 ? (1.0 / _area) * e : new Ep();
    private static JsonArray Arr(double[] x) => new(x.Select(d => (JsonNode)d).ToArray());

    private JsonObject PorUso<T>(Dictionary<string, T> d, Func<T, JsonNode> f)
    {
        var o = new JsonObject();
        foreach (var uso in Program.Usos) o[uso] = f(d[uso]);
        return o;
    }

    private static JsonObject Factor(string vector, string origen, string destino, string paso, Ep f, string nota) => new()
    {
        ["carrier"] = vector, ["source"] = origen, ["dest"] = destino, ["step"] = paso,
        ["ren"] = f.Ren, ["nren"] = f.Nren, ["co2"] = f.Co2, ["comment"] = nota,
    };

    private JsonArray FactoresUsados()
    {
        const string fuente = "RITE 2014/CTE DB-HE 2016";
        var lista = new JsonArray { Factor("ELECTRICIDAD", "RED", "SUMINISTRO", "A", Program.FactoresElectricidad[_lugar], $"{fuente}, {_lugar}") };
        foreach (var (vector, f) in Program.FactoresRed)
            lista.Add(Factor(vector, "RED", "SUMINISTRO", "A", f, fuente));
        if (_red1 is { } r1) lista.Add(Factor("RED1", "RED", "SUMINISTRO", "A", r1, "CTE_RED1"));
        if (_red2 is { } r2) lista.Add(Factor("RED2", "RED", "SUMINISTRO", "A", r2, "CTE_RED2"));
        lista.Add(Factor("ELECTRICIDAD", "INSITU", "SUMINISTRO", "A", Program.FactorInSitu, "producción in situ renovable"));
        lista.Add(Factor("ELECTRICIDAD", "COGENERACION", "SUMINISTRO", "A", Program.FactorCogeneracionUsada, "combustible ya contabilizado"));
        lista.Add(Factor("MEDIOAMBIENTE", "INSITU", "SUMINISTRO", "A", Program.FactorInSitu, "energía ambiente o solar captada in situ"));
        lista.Add(Factor("ELECTRICIDAD", "INSITU", "A_RED", "A", Program.FactorInSitu, "exportada, recursos usados"));
        lista.Add(Factor("ELECTRICIDAD", "INSITU", "A_RED", "B", Program.FactoresElectricidad[_lugar], "exportada, red evitada"));
        if (_cogen is { } c) lista.Add(Factor("ELECTRICIDAD", "COGENERACION", "A_RED", "B", c, "CTE_COGEN"));
        return lista;
    }

    public JsonObject Json()
    {
        var cr = new JsonObject();
        foreach (var v in _vectores.Values)
        {
            double[] producida = v.InSitu.Zip(v.Cogen, (a, b) => a + b).ToArray();
            double[] usadaEpb = v.UsadoInSitu.Zip(v.UsadoCogen, (a, b) => a + b).ToArray();
            cr[v.Nombre] = new JsonObject
            {
                ["used_EPB"] = Arr(v.Usado),
                ["used_EPB_byuse"] = PorUso(v.UsadoPorUso, x => x),
                ["used_nEPB"] = Arr(v.Nepb),
                ["produced"] = Arr(producida),
                ["produced_used_EPus"] = Arr(usadaEpb),
                ["exported"] = Arr(v.ExportadoInSitu.Zip(v.ExportadoCogen, (a, b) => a + b).ToArray()),
                ["delivered_grid"] = Arr(v.DesdeRed),
                ["we_an"] = v.Ponderado.Json(),
                ["we_an_byuse"] = PorUso(v.PorUso, e => e.Json()),
            };
        }
        double usadoTotal = UsadoPorUso.Values.Sum();
        return new JsonObject
        {
            ["generator"] = "cteepbd stand-in (EN ISO 52000-1 step A/B weighted balance)",
            ["location"] = _lugar,
            ["arearef"] = _area,
            ["kexp"] = _kexp,
            ["steps"] = _n,
            ["wfactors"] = new JsonObject { ["location"] = _lugar, ["wdata"] = FactoresUsados() },
            ["balance"] = new JsonObject
            {
                ["used_EPB"] = usadoTotal,
                ["used_EPB_byuse"] = PorUso(UsadoPorUso, x => x),
                ["A"] = A.Json(),
                ["A_byuse"] = PorUso(APorUso, e => e.Json()),
                ["B"] = B.Json(),
            },
            ["balance_m2"] = new JsonObject
            {
                ["used_EPB"] = M2(usadoTotal),
                ["used_EPB_byuse"] = PorUso(UsadoPorUso, x => M2(x)),
                ["A"] = M2(A).Json(),
                ["A_byuse"] = PorUso(APorUso, e => M2(e).Json()),
                ["B"] = M2(B).Json(),
            },
            ["balance_cr"] = cr,
            ["misc"] = new JsonObject
            {
                ["demanda_anual_acs"] = _demandaAcs,
                ["fraccion_renovable_demanda_acs_nrb"] = FraccionRenovableAcs,
            },
        };
    }

    public XDocument Xml()
    {
        static XElement E(string nombre, Ep e, params object[] mas) => new(nombre,
            new XElement("EPren", e.Ren), new XElement("EPnren", e.Nren), new XElement("EPtotal", e.Ren + e.Nren), new XElement("CO2", e.Co2), mas);
        return new XDocument(new XElement("BalanceEnergetico",
            new XComment(" cteepbd stand-in: totals in kWh and kg CO2; PorM2 divided by the reference area "),
            new XElement("Localizacion", _lugar),
            new XElement("AreaRef", _area),
            new XElement("KExp", _kexp),
            E("PasoA", A), E("PasoB", B), E("PasoAPorM2", M2(A)), E("PasoBPorM2", M2(B)),
            new XElement("PorServicio", Program.Usos.Select(u => E(u, APorUso[u], new XElement("EnergiaUsada", UsadoPorUso[u])))),
            new XElement("FraccionRenovableDemandaACS", FraccionRenovableAcs)));
    }
}
