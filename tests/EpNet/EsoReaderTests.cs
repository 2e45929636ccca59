/*
 * Exercises EsoReader on small eplusout.eso texts. It covers reading series and their frequencies,
 * pattern filtering, conversion to kWh, saving added series, merging two files and processor
 * lines. Cabecera is the dictionary header that every text here and in ResultadosTests starts
 * with; Resultados and Luces add declarations and records to it. Each test writes its text to a
 * new folder through Entorno and reads it, often saving and reading again to check what reaches
 * the file. Procesar also writes an in.idf beside the eso with the zone areas and multipliers the
 * processor lines are expected to use.
 */
using System.Globalization;
using EpNet.Results;
using Xunit;

namespace WelvaRo.Tests.EpNet;

public class EsoReaderTests
{
    /// <summary>
    /// Declares report codes 1–6 as EnergyPlus does. It ends with a newline, which every text
    /// appended to it relies on so that its first line stands alone.
    /// </summary>
    internal const string Cabecera = """
        Program Version,EnergyPlus, Version 9.4.0-998c4b761e, YMD=2024.01.01 00:00
        1,5,Environment Title[],Latitude[deg],Longitude[deg],Time Zone[],Elevation[m]
        2,8,Day of Simulation[],Month[],Day of Month[],DST Indicator[1=yes 0=no],Hour[],StartMinute[],EndMinute[],DayType
        3,5,Cumulative Day of Simulation[],Month[],Day of Month[],DST Indicator[1=yes 0=no],DayType  ! When Daily Report Variables Requested
        4,2,Cumulative Days of Simulation[],Month[]  ! When Monthly Report Variables Requested
        5,1,Cumulative Days of Simulation[] ! When Run Period Report Variables Requested
        6,2,Cumulative Days of Simulation[],Year[]  ! When Annual Report Variables Requested

        """;

    private const string Resultados = Cabecera + """
        7,1,Zona1,Zone Mean Air Temperature [C] !Hourly
        8,1,Zona2,Zone Mean Air Temperature [C] !Hourly
        9,7,Zona1,Zone Air System Sensible Heating Energy [J] !Daily [Value,Min,Hour,Minute,Max,Hour,Minute]
        10,9,Electricity:Facility [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        11,11,Zona1,Zone People Occupant Count [] !RunPeriod [Value,Min,Month,Day,Hour,Minute,Max,Month,Day,Hour,Minute]
        End of Data Dictionary
        1,RUN PERIOD 1, 40.0, -3.7, 1.0, 600.0
        2,1,1,1,0,1,0.00,60.00,Tuesday
        7,20.5
        8,19.0
        2,1,1,1,0,2,0.00,60.00,Tuesday
        7,21.0
        8,19.5
        3,1, 1, 1, 0,Tuesday
        9,5400000.0,0.0, 1, 0,900000.0,18, 0
        4,31, 1
        10,7200000.0,0.0, 1, 1, 0,3600000.0,31,18, 0
        5,31
        11,2.5,0.0, 1, 1, 1, 0,4.0,12,31,14, 0
        End of Data
        """;

    /// <summary>
    /// Writes a fresh file on every call, so tests share nothing on disk.
    /// </summary>
    private static EsoReader Leer() => new EsoReader(Entorno.Escribir("eplusout.eso", Resultados));

    [Fact]
    public void LeeSeriesConSuFrecuencia()
    {
        var eso = Leer();

        var horaria = eso.First("Zona1", "Zone Mean Air Temperature", Frequencies.Hourly);
        Assert.Equal([20.5, 21.0], horaria);
        Assert.Equal(new DateTime(2002, 1, 1, 1, 0, 0), horaria.GetDate(1));
        Assert.Equal([19.0, 19.5], eso.First("Zona2", "Zone Mean Air Temperature", Frequencies.Hourly));
        Assert.Equal([5400000.0], eso.First("Zona1", "Zone Air System Sensible Heating Energy", Frequencies.Daily));
        var contador = eso.Get("Electricity:Facility").Single();
        Assert.Equal(Frequencies.Monthly, contador.Frequency);
        Assert.Equal([7200000.0], contador);
        Assert.Equal("J", contador.Units);
        var anual = eso.Get("Zone People Occupant Count").Single();
        Assert.Equal(Frequencies.Annual, anual.Frequency);
        Assert.Equal(2.5, anual.Single);
        Assert.Equal(["RUN PERIOD 1"], eso.Environments);
    }

    /// <summary>
    /// The cases show that matching ignores case, * is a wildcard, a ! pattern removes what earlier
    /// ones found, and the meter comes back with its own name as component.
    /// </summary>
    [Theory]
    [InlineData(new[] { "zone mean air temperature" }, "Zona1/Zone Mean Air Temperature|Zona2/Zone Mean Air Temperature")]
    [InlineData(new[] { "Zone*Energy" }, "Zona1/Zone Air System Sensible Heating Energy")]
    [InlineData(new[] { "Zone*", "!Zone Mean*" }, "Zona1/Zone Air System Sensible Heating Energy|Zona1/Zone People Occupant Count")]
    [InlineData(new[] { "|Electricity:Facility", "|*Occupant*" }, "Electricity:Facility/Electricity:Facility|Zona1/Zone People Occupant Count")]
    public void FiltraPorPatrones(string[] patrones, string esperado)
    {
        var eso = Leer();

        // Sorting makes the joined string independent of read order.
        var encontrados = eso[patrones].Select(r => r.Component + "/" + r.ReportType).Order();

        Assert.Equal(esperado, string.Join("|", encontrados));
    }

    [Fact]
    public void ConvierteJuliosAKwh()
    {
        var eso = Leer().ConvertToKwh();

        var contador = eso.Get("Electricity:Facility").Single();
        Assert.Equal("kWh", contador.Units);
        // 7 200 000 J / 3 600 000 = 2 kWh and 5 400 000 J gives 1.5; temperatures are left as they
        // are.
        Assert.Equal(2.0, contador.Single, 9);
        Assert.Equal(1.5, eso.Get("Zone Air System Sensible Heating Energy").Single().Single, 9);
        Assert.Equal([20.5, 21.0], eso.First("Zona1", "Zone Mean Air Temperature", Frequencies.Hourly));
    }

    [Fact]
    public void GuardaLosResultadosAnadidosYSusGrupos()
    {
        var eso = Leer();
        var temperatura = eso.First("Zona1", "Zone Mean Air Temperature", Frequencies.Hourly);
        eso.Add((temperatura * 2).SetReportType("Doble"));
        var salida = Path.Combine(Entorno.NuevaCarpeta(), "nuevos.eso");

        eso.Save(salida, true);

        Assert.Equal([41.0, 42.0], new EsoReader(salida).First("Zona1", "Doble", Frequencies.Hourly));

        // Triple goes into the group "grupo". The second save rewrites the same path, and the
        // reread must hold both added series; 61.5 and 63 are 20.5 and 21 times 3.
        eso.Add((temperatura * 3).SetReportType("Triple"), "grupo");
        eso.Save(salida, "new", "grupo");

        var releido = new EsoReader(salida);
        Assert.Equal([41.0, 42.0], releido.First("Zona1", "Doble", Frequencies.Hourly));
        Assert.Equal([61.5, 63.0], releido.First("Zona1", "Triple", Frequencies.Hourly));
    }

    [Fact]
    public void LeeDosEsoDelMismoModelo()
    {
        // Both texts describe the same model; only Zona1's first hour differs, at 30.5 in the
        // second.
        var eso = new EsoReader(Entorno.Escribir("eplusout.eso", Resultados), Entorno.Escribir("eplusout.eso", Resultados.Replace("7,20.5", "7,30.5")));
        // The second file's environment comes back as 1RUN PERIOD 1, which is how its series are
        // told apart.
        var segunda = eso.Results.Single(r => r.ResultDescriptor.Environment == "1RUN PERIOD 1" && r.Match("Zona1", "Zone Mean Air Temperature", Frequencies.Hourly));

        Assert.Equal(["RUN PERIOD 1", "1RUN PERIOD 1"], eso.Environments);
        Assert.Equal([30.5, 21.0], segunda);

        // Once SingleEnvironment is set, the saved file is expected to give the second file's
        // series as the first match.
        eso.SingleEnvironment = true;
        eso.Add(segunda);
        var salida = Path.Combine(Entorno.NuevaCarpeta(), "nuevos.eso");
        eso.Save(salida, true);

        Assert.Equal([30.5, 21.0], new EsoReader(salida).First("Zona1", "Zone Mean Air Temperature", Frequencies.Hourly));
    }

    [Fact]
    public void ElHorarioDeVeranoNoCambiaLaSerieAlPasarlaADiaria()
    {
        var horas = Enumerable.Range(1, 24);
        // Builds 24 hourly records whose DST field turns to 1 from hour 10; each value equals its
        // hour.
        var eso = new EsoReader(Entorno.Escribir("eplusout.eso", Cabecera + "7,1,Zona1,Zone Mean Air Temperature [C] !Hourly\nEnd of Data Dictionary\n1,RUN PERIOD 1, 40.0, -3.7, 1.0, 600.0\n"
            + string.Concat(horas.Select(h => $"2,1,1,1,{(h < 10 ? 0 : 1)},{h},0.00,60.00,Tuesday\n7,{h}\n")) + "End of Data\n"));
        var serie = eso.First("Zona1", "Zone Mean Air Temperature", Frequencies.Hourly);

        // After the call, this series must still hold the 24 hourly values in order.
        serie.ToFrequency(Frequencies.Daily, true, true);

        Assert.Equal(horas.Select(h => (double)h), serie);
    }

    /// <summary>
    /// Per hour, Zona1's lights A and B give 800 and then 1600 together, Zona2 gives 1000 and 2000,
    /// and Zona1's equipment 100 and 300.
    /// </summary>
    private const string Luces = Cabecera + """
        7,1,Zona1 Luces A,Lights Electricity Energy [J] !Hourly
        8,1,Zona1 Luces B,Lights Electricity Energy [J] !Hourly
        9,1,Zona2 Luces,Lights Electricity Energy [J] !Hourly
        10,1,Zona1 Equipos,Electric Equipment Electricity Energy [J] !Hourly
        End of Data Dictionary
        1,RUN PERIOD 1, 40.0, -3.7, 1.0, 600.0
        2,1,1,1,0,1,0.00,60.00,Tuesday
        7,200.5
        8,599.5
        9,1000.0
        10,100.0
        2,1,1,1,0,2,0.00,60.00,Tuesday
        7,400.0
        8,1200.0
        9,2000.0
        10,300.0
        End of Data
        """;

    /// <summary>
    /// Runs the processor lines on Luces under es-ES, saves and reads the result back.
    /// </summary>
    private static EsoReader Procesar(params string[] lineas)
    {
        var ruta = Entorno.Escribir("eplusout.eso", Luces);
        var carpeta = Path.GetDirectoryName(ruta);
        // Zona1 has 20 m²; Zona2 has 10 m² with multiplier 2, so 20 in effect.
        File.WriteAllText(Path.Combine(carpeta, "in.idf"), """
            Version,9.4;
            Zone,Zona1,0,0,0,0,,1,2.5,50,20;
            Zone,Zona2,0,0,0,0,,2,2.5,25,10;
            """);
        var cultura = CultureInfo.CurrentCulture;
        // es-ES writes a decimal comma, so the 0.5 and 2 factors are read under a culture unlike
        // their text. The finally block restores the culture even when a step throws.
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        try
        {
            var eso = new EsoReader(ruta);
            foreach (var linea in lineas)
                eso.AddProcessor(linea);
            var salida = Path.Combine(carpeta, "procesado.eso");

            eso.Save(salida);

            return new EsoReader(salida);
        }
        finally
        {
            CultureInfo.CurrentCulture = cultura;
        }
    }

    [Fact]
    public void ProcesadorSumaPorZonaPorMetroCuadrado()
    {
        // Works per zone with factor 0.5, divides by area, and names each result by putting the
        // zone in Luces *.
        var releido = Procesar("by zone,area,,,Luces por m2,Luces *,,,0.5,,W/m2,Lights Electricity Energy");

        var zona1 = releido.First("Luces Zona1", "Luces por m2", Frequencies.Hourly);
        var zona2 = releido.First("Luces Zona2", "Luces por m2", Frequencies.Hourly);
        // Zona1: 800 · 0.5 / 20 = 20 and 1600 · 0.5 / 20 = 40. Zona2: 1000 · 0.5 / 20 = 25, its
        // area doubled by the multiplier.
        Assert.Equal([20.0, 40.0], zona1);
        Assert.Equal([25.0, 50.0], zona2);
        Assert.Equal("W/m2", zona1.Units);
        // The source series stays in the file unchanged.
        Assert.Equal([200.5, 400.0], releido.First("Zona1 Luces A", "Lights Electricity Energy", Frequencies.Hourly));
    }

    /// <summary>
    /// A filtered factor 2 adds Doble, 200 and 600, and keeps the equipment series. A leading -
    /// negates. Neto B sums lights minus equipment over all series, 1800 − 100 and 3600 − 300,
    /// unaffected by Neto A before it. By zone and all at run period add the hours and double them,
    /// 2400 · 2 for Zona1 and 5400 · 2 in all, with (from Hourly) in the names. | splits one
    /// argument into several lines.
    /// </summary>
    [Theory]
    [InlineData("filtered,,,,Doble,*,,,2,,,Electric Equipment Electricity Energy", "Zona1 Equipos", "Doble", Frequencies.Hourly, 200.0, 600.0)]
    [InlineData("filtered,,,,Doble,*,,,2,,,Electric Equipment Electricity Energy", "Zona1 Equipos", "Electric Equipment Electricity Energy", Frequencies.Hourly, 100.0, 300.0)]
    [InlineData("none,,,,Menos equipos,*,,,,,,-Electric Equipment Electricity Energy", "Zona1 Equipos", "Menos equipos", Frequencies.Hourly, -100.0, -300.0)]
    [InlineData("all,,,,Neto A,Neto A,,,,,,Lights Electricity Energy,-Electric Equipment Electricity Energy|all,,,,Neto B,Neto B,,,,,,Lights Electricity Energy,-Electric Equipment Electricity Energy", "Neto B", "Neto B", Frequencies.Hourly, 1700.0, 3300.0)]
    [InlineData("by zone,,,,Luces zona,Luces *,,,2,runperiod,,Lights Electricity Energy", "Luces Zona1 (from Hourly)", "Luces zona", Frequencies.RunPeriod, 4800.0)]
    [InlineData("all,,,,Luces total,Luces total,,,2,runperiod,,Lights Electricity Energy", "Luces total (from Hourly)", "Luces total (from Hourly)", Frequencies.RunPeriod, 10800.0)]
    public void ProcesadorTransformaLasSeries(string lineas, string componente, string informe, Frequencies frecuencia, params double[] esperado)
    {
        Assert.Equal(esperado, Procesar(lineas.Split('|')).First(componente, informe, frecuencia));
    }
}
