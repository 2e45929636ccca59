// Tests of the stand-in for the cteepbd energy-balance tool (stubs/cteepbd, computed for real from its
// input): the input is written with the core's Calrovia.Writer, the installed Cteepbd/cteepbd.exe is
// started with the core's Simulator.RunConsoleProcess and the command line of GeneradorSalidaEPDB,
// and the JSON is read at the paths JsonProcessor reads.
using Calrovia;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WelvaRo.Tests.Cteepbd;

public class CteepbdTests
{
    private static double[] Meses(params double[] valores) => valores.Length == 12 ? valores : Enumerable.Repeat(valores[0], 12).ToArray();

    private static JObject Ejecutar(string lugar, Action<Writer> componentes, double area = 100, double demandaAcs = 0)
    {
        var writer = new Writer();
        writer.Meta.CTE_AREAREF(area);
        writer.Meta.CTE_KEXP(0);
        writer.Meta.CTE_RED1("1.3, 1.3, 0.3");
        writer.Meta.CTE_RED2("1.3, 1.3, 0.3");
        writer.Meta.CTE_COGEN("2.5, 2.5, 0.3");
        writer.Meta.CTE_ACS_DEMANDA_ANUAL(demandaAcs);
        writer.Meta.CTE_DEMANDA_ACS_PCT_BIOMASA(0);
        writer.Meta.CTE_DEMANDA_ACS_PCT_BIOMASADENSIFICADA(0);
        componentes(writer);

        var carpeta = Entorno.NuevaCarpeta();
        var csv = Path.Combine(carpeta, "casoEpdb.csv");
        var xml = Path.Combine(carpeta, "casoEpdb.xml");
        var json = Path.Combine(carpeta, "casoEpdb.json");
        File.WriteAllText(csv, writer.ToString());
        // Where Global.CteEpbdPath points.
        var exe = Path.Combine(AppContext.BaseDirectory, "Cteepbd", "cteepbd.exe");
        new OBRAVAN.Models.Simulator().RunConsoleProcess(exe, true, $"-c \"{csv}\" -l {lugar} --xml \"{xml}\" --json \"{json}\"");

        Assert.True(File.Exists(xml));
        return JObject.Parse(File.ReadAllText(json));
    }

    private static void Igual(double esperado, JToken valor) => Assert.Equal(esperado, (double)valor, 6);

    [Fact]
    public void PonderaLaEnergiaSuministradaConLosFactoresDePasoDeLaLocalizacion()
    {
        // A gas boiler for heating (100 kWh a month) and lighting (50 kWh a month).
        void Componentes(Writer w)
        {
            w.Componente.Add(Vector.GASNATURAL, Tipo.CONSUMO, Subtipo.EPB, Servicio.CAL, Meses(100), "Calefacción");
            w.Componente.Add(Vector.ELECTRICIDAD, Tipo.CONSUMO, Subtipo.EPB, Servicio.ILU, Meses(50), "Iluminación interior");
        }

        var j = Ejecutar("PENINSULA", Componentes);

        Igual(1200, j["balance"]["used_EPB_byuse"]["CAL"]);
        Igual(600, j["balance"]["used_EPB_byuse"]["ILU"]);
        Igual(1200 * 1.190 + 600 * 1.954, j["balance"]["A"]["nren"]);
        Igual(1200 * 0.005 + 600 * 0.414, j["balance"]["A"]["ren"]);
        Igual(1200 * 0.252 + 600 * 0.331, j["balance"]["A"]["co2"]);
        Igual(1200 * 1.190, j["balance"]["A_byuse"]["CAL"]["nren"]);
        Igual(600 * 0.331, j["balance"]["A_byuse"]["ILU"]["co2"]);
        Igual(600 * 0.331, j["balance_cr"]["ELECTRICIDAD"]["we_an"]["co2"]);
        Igual(0, j["misc"]["fraccion_renovable_demanda_acs_nrb"]);
        var usos = ((JObject)j["balance"]["used_EPB_byuse"]).Properties().Select(p => p.Name);
        Assert.Subset(new HashSet<string> { "CAL", "REF", "ILU", "ACS", "HU", "DHU", "VEN", "BAC", "NDEF" }, usos.ToHashSet());
        var red = j["wfactors"]["wdata"].Single(f => (string)f["carrier"] == "ELECTRICIDAD" && (string)f["source"] == "RED" && (string)f["dest"] == "SUMINISTRO");
        Igual(1.954, red["nren"]);

        // Same building in the Canaries: only the electricity factors change.
        var canarias = Ejecutar("CANARIAS", Componentes);
        Igual(1200 * 1.190 + 600 * 2.924, canarias["balance"]["A"]["nren"]);
        Igual(600 * 0.776, canarias["balance_cr"]["ELECTRICIDAD"]["we_an"]["co2"]);
    }

    [Fact]
    public void LaProduccionInSituCubreElConsumoEpbMesAMes()
    {
        // Lighting 100 kWh and ACS 50 kWh a month; PV gives 75 kWh a month in the first half of the
        // year and 300 in the second. Each month the PV covers the EPB use first; the rest of the
        // year's surplus (6 × 150) is exported and does not offset the winter grid electricity.
        var pv = Enumerable.Repeat(75.0, 6).Concat(Enumerable.Repeat(300.0, 6)).ToArray();
        var j = Ejecutar("PENINSULA", w =>
        {
            w.Componente.Add(Vector.ELECTRICIDAD, Tipo.CONSUMO, Subtipo.EPB, Servicio.ILU, Meses(100), "Iluminación interior");
            w.Componente.Add(Vector.ELECTRICIDAD, Tipo.CONSUMO, Subtipo.EPB, Servicio.ACS, Meses(50), "Agua caliente sanitaria");
            w.Componente.Add(Vector.ELECTRICIDAD, Tipo.PRODUCCION, Subtipo.INSITU, Servicio.NDEF, pv, "Producción renovable");
        }, demandaAcs: 1000);

        double autoconsumo = 6 * 75 + 6 * 150, red = 6 * 75;
        Igual(autoconsumo, ((JArray)j["balance_cr"]["ELECTRICIDAD"]["produced_used_EPus"]).Sum(x => (double)x));
        Igual(red * 1.954, j["balance"]["A"]["nren"]);
        Igual(red * 0.414 + autoconsumo, j["balance"]["A"]["ren"]);
        Igual(red * 0.331, j["balance_cr"]["ELECTRICIDAD"]["we_an"]["co2"]);
        // Each use takes its share: ACS is a third of the electricity every month.
        Igual(red * 1.954 / 3, j["balance"]["A_byuse"]["ACS"]["nren"]);
        Igual(1200, j["balance"]["used_EPB_byuse"]["ILU"]);
        // Renewable share of the ACS demand: the PV electricity used for ACS.
        Igual(autoconsumo / 3 / 1000, j["misc"]["fraccion_renovable_demanda_acs_nrb"]);
    }
}
