/*
 * Reads tables from EnergyPlus text outputs. TableReader handles the tabular CSV with comma or
 * semicolon separators. EioReader handles .eio files, whose "! <Class>" lines give the column
 * headers. Csv handles plain column files written and read in the current culture. Each test
 * writes its input with Entorno.Escribir or into a folder from Entorno.NuevaCarpeta, then asks for
 * a table by name and checks headers, row counts and cell values.
 */
using System.Globalization;
using EpNet.Results;
using Xunit;

namespace WelvaRo.Tests.EpNet;

public class TablasTests
{
    [Fact]
    public void LeeTablaDelInformeIndicado()
    {
        var ruta = Entorno.Escribir("eplustbl.csv", """
            Program Version:,EnergyPlus, Version 9.4.0-998c4b761e, YMD=2024.01.01 00:00
            Tabular Output Report in Format: ,Comma

            REPORT:,Annual Building Utility Performance Summary
            FOR:,Entire Facility
            Timestamp: 2024-01-01 00:00:00

            End Uses

            ,,Electricity [kWh],Natural Gas [kWh]
            ,Heating,999.00,999.00
            ,Cooling,999.00,0.00

            REPORT:,Demand End Use Components Summary
            FOR:,Entire Facility
            Timestamp: 2024-01-01 00:00:00

            End Uses

            ,,Electricity [W],Natural Gas [W]
            ,Heating,1500.50,0.00
            ,Cooling,2200.00,0.00
            ,Interior Lighting,,0.00

            """);

        // Both reports contain an End Uses table. The second argument picks the one under Demand
        // End Use Components Summary, so the [W] values come back, not the [kWh] ones.
        var tabla = new TableReader(ruta).GetTable("End Uses", "Demand End Use Components Summary");

        // The leading empty column is dropped, and the empty header cell in front of the data
        // columns becomes "id".
        Assert.Equal(["id", "Electricity [W]", "Natural Gas [W]"], tabla.Header);
        Assert.Equal(3, tabla.Rows.Count);
        // Column 0 gives the keys and column 1 the values, so each end use maps to its electricity
        // figure.
        var datos = tabla.GetData(0, 1);
        // Lookup ignores case: "heating" finds the Heating row.
        Assert.Equal(1500.5, datos["heating"]);
        Assert.Equal(2200, datos["Cooling"]);
        // An empty cell reads as 0.
        Assert.Equal(0, datos["Interior Lighting"]);
    }

    [Fact]
    public void LeeTablaDelEio()
    {
        var ruta = Entorno.Escribir("eplusout.eio", """
            Program Version,EnergyPlus, Version 9.4.0-998c4b761e, YMD=2024.01.01 00:00
            ! <WindowConstruction>,Construction Name,Index,#Layers,Roughness,Conductance {W/m2-K},SHGC,Solar Transmittance at Normal Incidence,Visible Transmittance at Normal Incidence
             WindowConstruction,VIDRIO,1,1,VerySmooth,5.7,0.8,0.75,0.85
             WindowConstruction,DOBLE,2,3,VerySmooth,2.8,0.7,0.6,0.78
            ! <WindowMaterial:Glazing>,Material Name,Optical Data Type,Spectral Data Set Name,Thickness {m}
             WindowMaterial:Glazing,CLEAR 3MM,SpectralAverage,,0.003
            """);

        // Only lines whose first value is WindowConstruction become rows. The glazing material
        // line below has its own header and is not included.
        var tabla = new EioReader(ruta).GetTable("WindowConstruction");

        // The "! <WindowConstruction>" cell is not a column, so Construction Name comes first and
        // eight columns remain.
        Assert.Equal("Construction Name", tabla.Header[0]);
        Assert.Equal(8, tabla.Header.Count);
        Assert.Equal(2, tabla.Rows.Count);
        // A row can be found by its first value or by zero-based index, so index 1 is DOBLE.
        Assert.Equal(5.7, tabla.Get("VIDRIO", "Conductance {W/m2-K}"));
        Assert.Equal(0.78, tabla.Get(1, "Visible Transmittance at Normal Incidence"));
    }

    [Fact]
    public void LeeTablaSeparadaPorPuntoYComaIgualEnCadaLectura()
    {
        var ruta = Entorno.Escribir("eplustbl.csv", """
            REPORT:;Annual Building Utility Performance Summary
            End Uses

            ;;Electricity [kWh]
            ;Heating;999.00
            ;Cooling;120.50

            """);
        // The separator is passed explicitly because the file uses semicolons.
        var lector = new TableReader(ruta, ';');

        var tabla = lector.GetTable("End Uses");

        Assert.Equal(120.5, tabla.GetData(0, 1)["Cooling"]);
        // A second read of the same table yields a ResultTable that a HashSet holding the first
        // one contains, so equality and hash code agree across reads.
        Assert.Contains(lector.GetTable("End Uses"), new HashSet<ResultTable> { tabla });
    }

    [Fact]
    public void GuardaYLeeColumnasEnLaCulturaActual()
    {
        var ruta = Path.Combine(Entorno.NuevaCarpeta(), "columnas.csv");
        var cultura = CultureInfo.CurrentCulture;
        // es-ES uses a decimal comma, so a culture mismatch between saving and reading would show
        // up. The finally block restores the previous culture for the tests that follow.
        CultureInfo.CurrentCulture = new CultureInfo("es-ES");
        try
        {
            Csv.Save(ruta, new[] { 1.0, 2.0 }, new[] { 0.5, 1.25 });

            // GetData maps the first-column text to the second-column number: "2" gives 1.25.
            Assert.Equal(1.25, Csv.GetData(ruta, CultureInfo.CurrentCulture)["2"]);
            Assert.Equal([2.0], Csv.GetColumns(ruta, CultureInfo.CurrentCulture)["1"]);
        }
        finally
        {
            CultureInfo.CurrentCulture = cultura;
        }
    }
}
