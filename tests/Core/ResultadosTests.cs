/*
 * Feeds the results helpers small IDFs, monthly series written in eplusout.eso format and, for the
 * VRF, a sizing table. It then checks the capacities, seasonal efficiencies, hot-water shares and
 * solar split they record. Each test builds its IDF with Idf, its series with Eso and its table
 * through Entorno.Escribir, so every file sits in a new folder. Results land either in the
 * RecopiladorDatosSistemas dictionaries, which each test creates empty itself, or as added series
 * in eso.Results, which the assertions filter by report type.
 */
using System.Text;
using EpNet;
using EpNet.Results;
using OBRAVAN;
using OBRAVAN.Reporting.Resultados;
using WelvaRo.Core.Reporting.Resultados.Helpers;
using WelvaRo.Core.Reporting.Resultados.Helpers.ACS.Manager;
using WelvaRo.Core.Reporting.Resultados.Helpers.HVAC;
using Xunit;

namespace WelvaRo.Tests.Core;

/// <summary>
/// The results helpers that turn the simulation output into the certificate's systems and
/// energies: capacities from the sizing table, the hot-water and solar split, the carriers.
/// </summary>
[Collection("Global")]
public class ResultadosTests
{
    /// <summary>
    /// A hot-water loop: a tank and a solar collector feed the taps and a radiator.
    /// </summary>
    private const string LazoACS = """
        PlantLoop,ACS,Water,,Esquema,Salida,60,10,1,0,Autocalculate,Entrada,Salida,ACS Suministro,,DEntrada,DSalida,ACS Demanda;
        BranchList,ACS Suministro,Rama Deposito,Rama Captador;
        Branch,Rama Deposito,,WaterHeater:Mixed,Deposito,Entrada,E1;
        Branch,Rama Captador,,SolarCollector:FlatPlate:Water,Captador,E1,Salida;
        BranchList,ACS Demanda,Rama Grifos,Rama Radiador;
        Branch,Rama Grifos,,WaterUse:Connections,Grifos,DEntrada,D1;
        Branch,Rama Radiador,,ZoneHVAC:Baseboard:Convective:Water,Radiador,D1,DSalida;
        WaterHeater:Mixed,Deposito,0.2,Consigna,2,82,Cycle,2000,,,,Electricity,1;
        """;

    private static IdfReader Idf(string texto)
    {
        var idf = new IdfReader(false);
        idf.Load(texto);
        return idf;
    }

    /// <summary>
    /// Monthly series as EnergyPlus writes them in eplusout.eso; a null component is a meter.
    /// </summary>
    private static EsoReader Eso(params (string Componente, string Variable, double[] Meses)[] series)
    {
        var eso = new StringBuilder(EpNet.EsoReaderTests.Cabecera);
        // Series ids start at 10, above the codes 1–6 that Cabecera declares. Each declares 9
        // fields to match the monthly bracket, and a meter line omits the component and its comma.
        for (int i = 0; i < series.Length; i++)
            eso.AppendLine($"{10 + i},9,{(series[i].Componente == null ? "" : series[i].Componente + ",")}{series[i].Variable} [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]");
        eso.AppendLine("End of Data Dictionary").AppendLine("1,RUN PERIOD 1, 40.0, -3.7, 1.0, 600.0");
        for (int mes = 0; mes < 12; mes++)
        {
            // Month records use 31-day months, so the cumulative day runs 31, 62 … 372, followed
            // by the month number.
            eso.AppendLine($"4,{31 * (mes + 1)},{mes + 1}");
            // Each record holds the value, a min of 0 and a max equal to the value, with day 1
            // hour 1 minute 0 stamps. Invariant keeps the decimal point whatever the culture.
            for (int i = 0; i < series.Length; i++)
                eso.AppendLine(FormattableString.Invariant($"{10 + i},{series[i].Meses[mes]},0,1,1,0,{series[i].Meses[mes]},1,1,0"));
        }
        return new EsoReader(Entorno.Escribir("eplusout.eso", eso.AppendLine("End of Data").ToString()));
    }

    private static double[] Meses(double valor) => Enumerable.Repeat(valor, 12).ToArray();

    [Theory]
    [InlineData(false, 9000, 9500)]
    [InlineData(true, 12000, 12000)]
    public void PotenciaDeLosVRFSegunElDimensionado(bool dadaPorElUsuario, double frio, double calor)
    {
        // Autosized units have only the design-size columns.
        var columnas = "Design Size Rated Total Cooling Capacity (gross) [W],Design Size Rated Total Heating Capacity [W]";
        var valores = "9000,9500";
        if (dadaPorElUsuario)
        {
            columnas += ",User-Specified Rated Total Cooling Capacity (gross) [W],User-Specified Rated Total Heating Capacity [W]";
            valores += ",12000,12000";
        }
        // The table section has the class name, a blank line, the header row and the VRF row; both
        // rows open with empty cells.
        var tabla = Entorno.Escribir("eplustbl.csv", $"AirConditioner:VariableRefrigerantFlow\n\n,,{columnas}\n,VRF,{valores}\n");
        var eso = Eso(("VRF", "VRF Heat Pump Cooling Electricity Rate", Meses(1)), ("VRF", "VRF Heat Pump Total Cooling Rate", Meses(3)),
            ("VRF", "VRF Heat Pump Heating Electricity Rate", Meses(1)), ("VRF", "VRF Heat Pump Total Heating Rate", Meses(3.5)));
        var recopilador = new RecopiladorDatosSistemas(Idf("AirConditioner:VariableRefrigerantFlow,VRF,,Autosize,3.2,,,,,,,,,,,,,Autosize,1,3.5;"), eso, new TableReader(tabla))
        {
            Potencias = [], RendimientosNominales = [], RendimientosEstacionales = []
        };

        VRFHelper.VRF(recopilador);

        // Case false has only the design sizes, 9000 and 9500; case true expects the
        // user-specified 12000 to be used for both.
        Assert.Equal(frio, recopilador.Potencias["VRFFrío"]);
        Assert.Equal(calor, recopilador.Potencias["VRFCalor"]);
        // 300 % is the 3 : 1 ratio of cooling delivered to electricity in the series.
        Assert.Equal(300, recopilador.RendimientosEstacionales["VRFFrío"]);
    }

    [Theory]
    [InlineData(false, 0, 0)]
    [InlineData(true, 9, 80)]
    public void ReparteElConsumoDelDepositoEntreACSYCalefaccion(bool alimentaRadiador, double calorDeposito, double consumoACS)
    {
        // The tank uses 10 and delivers calorDeposito a month, 6 of it to the taps when it delivers heat.
        var idf = Idf(alimentaRadiador ? LazoACS : LazoACS.Replace("Rama Grifos,Rama Radiador", "Rama Grifos"));
        // Each month the tank uses 10 and delivers calorDeposito, and the taps take 6; the
        // WaterSystems meter repeats the 10.
        var eso = Eso(("Deposito", "Water Heater Electricity Energy", Meses(10)), ("Deposito", "Water Heater Heating Energy", Meses(calorDeposito)),
            ("Grifos", "Water Use Connections Plant Hot Water Energy", Meses(6)), (null, "WaterSystems:Electricity", Meses(10)));
        // The TableReader cast picks the constructor overload. Potencias matches keys ignoring
        // case and gives the tank 2000.
        var recopilador = new RecopiladorDatosSistemas(idf, eso, (TableReader)null)
        {
            Potencias = new(StringComparer.OrdinalIgnoreCase) { ["Deposito"] = 2000 },
            RendimientosNominales = [], RendimientosEstacionales = [], ConsumosCalor = []
        };

        new DWHManager().Procesar(recopilador);

        Assert.Equal("Deposito", Assert.Single(recopilador.InstalacionesACS).Nombre);
        // With the radiator, the taps' share is 10 · 6 / 9 ≈ 6.67 a month, 80 a year; without it
        // the expected sum is 0.
        Assert.Equal(consumoACS, eso.Results.Where(r => r.ReportType == "ConsumoACS").Sum(r => r.Total()), 6);
    }

    [Fact]
    public void ElSobranteSolarVaACalefaccionSinContarseDosVeces()
    {
        // Half the year the collector gives 150 against a hot-water demand of 100, then 80.
        var solar = Meses(150).Take(6).Concat(Meses(80).Take(6)).ToArray();
        var idf = Idf(LazoACS);
        // The collector series and the SolarWater:Facility meter carry the same months, and demand
        // is 100 every month.
        var eso = Eso(("Captador", "Solar Collector Heat Transfer Energy", solar), (null, "SolarWater:Facility", solar),
            ("Grifos", "Water Use Connections Plant Hot Water Energy", Meses(100)));

        new GeneradorACSyCalefaccionSolar().GenerarProduccionSolar(new PlantLoops(idf), idf, eso);

        var acs = eso.Results.Single(r => r.ReportType == "ACSsolar");
        // Hot water takes the smaller of solar and demand: 100 in the first six months, then all
        // of the 80.
        Assert.Equal(Meses(100).Take(6).Concat(Meses(80).Take(6)), acs);
        var calefaccion = eso.Results.Where(r => r.ReportType == "CalefaccionSolar");
        // Only the 50 above demand in each of the first six months goes to heating, 300 in all.
        Assert.Equal(6 * 50, calefaccion.Sum(r => r.Total()));
    }

    [Fact]
    public void LaEnergiaAmbienteTieneFactorDePasoTotalUno()
    {
        // This test opens no project, so it installs the settings itself when none are set.
        Global.Instance.AppProperties ??= Proyectos.Ajustes();

        Assert.Equal(1, MeterProvider.FactorDePaso(Calrovia.Vector.MEDIOAMBIENTE, TipoFactorDePaso.Ep));
        // Both factor kinds must give the same value of 1.
        Assert.Equal(MeterProvider.FactorDePaso(Calrovia.Vector.MEDIOAMBIENTE, TipoFactorDePaso.Epren), MeterProvider.FactorDePaso(Calrovia.Vector.MEDIOAMBIENTE, TipoFactorDePaso.Ep));
    }

    [Fact]
    public void NombraLaFotovoltaica()
    {
        Assert.Equal("Fotovoltaica in situ", IdfClassTranslator.Translate("Generator:Photovoltaic"));
    }
}
