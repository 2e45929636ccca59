// Epdb.csv, the balance input that GeneradorSalidaEPDB writes for cteepbd, and the summaries it
// sums, from the monthly series of a small ESO read as XMLCollector.Generar reads it (in kWh).
using EpNet;
using EpNet.Results;
using OBRAVAN;
using OBRAVAN.Reporting.Resultados;
using WelvaRo.Tests.Core;
using Xunit;

namespace WelvaRo.Tests.Certificado;

[Collection("Global")]
public class SalidaEpdbTests
{
    // One month: fans 4000 kWh, 1000 kWh of on-site electricity, 500 kWh from a solar collector.
    private const string Eso = EpNet.EsoReaderTests.Cabecera + """
        7,9,Fans:Electricity [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        8,9,ElectricityProduced:Facility [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        9,9,Colector,Solar Collector Heat Transfer Energy [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        End of Data Dictionary
        1,RUN PERIOD 1, 40.4, -3.7, 1.0, 655.0
        4,31, 1
        7,14400000000.0,0.0, 1, 1, 0,0.0,31,18, 0
        8,3600000000.0,0.0, 1, 1, 0,0.0,31,18, 0
        9,1800000000.0,0.0, 1, 1, 0,0.0,31,18, 0
        End of Data
        """;

    /// <summary>A 100 m² dwelling in Madrid.</summary>
    private static GeneradorSalidaEPDB Generar()
    {
        Proyectos.Abrir(Proyectos.Residencial);
        Global.Instance.Area = 100;
        var ruta = Path.Combine(Proyectos.Carpeta, "Resultados", "Casa.eso");
        File.WriteAllText(ruta, Eso);
        var eso = new EsoReader(ruta).ConvertToKwh();
        // The collector's heat as GeneradorACSyCalefaccionSolar books it for hot water.
        eso.Add(eso.Get("Solar Collector Heat Transfer Energy").Single().Clone().SetReportType("ACSsolar").SetComponent("Circuito ACS"));
        var generador = new GeneradorSalidaEPDB(new RecopiladorDatosSistemas(null, eso, (TableReader)null));
        generador.Generar();
        return generador;
    }

    [Fact]
    public void LaSolarTermicaDeACSSeAnotaEnACS()
    {
        Generar();
        Assert.Contains(File.ReadLines(Global.Instance.EpdbTipoFile), l => l.StartsWith("MEDIOAMBIENTE, PRODUCCION, INSITU, ACS, 500"));
    }

    [Fact]
    public void LaProduccionElectricaRestaSusEmisiones()
    {
        // (40 - 10) kWh/m² of electricity at 0.331 kg CO2/kWh.
        Assert.Equal(30 * 0.331, Generar().EmisionesCO2.Global, 6);
    }
}
