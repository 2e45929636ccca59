/*
 * Exercises IdfReader on small IDF texts written to disk: parsing objects, pre-comments and "!"
 * comment data, field lookup by name and by index, surface geometry, saving and rereading,
 * appending a second file, HMAC signing and schedule cleanup, plus how Idd names fields. Leer
 * writes the Proyecto text to Casa.idf and opens it, so each test that calls it starts from the
 * same five objects. LeerIdd writes the reduced IddHorarios dictionary the same way. The
 * schedule-cleanup and field-naming tests pass that Idd to IdfReader together with literal IDF
 * text instead of a path.
 */
using EpNet;
using EpNet.Helpers;
using Xunit;

namespace WelvaRo.Tests.EpNet;

public class IdfReaderTests
{
    /// <summary>
    /// Five objects: Version, Building, one Zone, one wall and one window on that wall. The first
    /// comment line is the source of DsbPath, and "! Tipo#Objeto" is read back as the data item
    /// Tipo. "! Zona principal" is expected as the Zone's pre-comment. The wall lies in the plane y
    /// = 0 and is 10 wide by 3 high. The window spans x from 2 to 4 and z from 1 to 2 on it.
    /// </summary>
    private const string Proyecto = """
        ! Source file: C:\Proyectos\Casa.dsb
        ! Tipo#Objeto
        Version,9.4;
        Building,Casa,0,Suburbs,0.04,0.4,FullExterior,25,6;

        ! Zona principal
        Zone,
          Salon,      !- Name
          0, 0, 0, 0, , 1, 2.5, 75, 30;

        BuildingSurface:Detailed,
          Muro Sur, Wall, Muro, Salon, Outdoors, , SunExposed, WindExposed, 0.5, 4,
          0, 0, 3,  0, 0, 0,  10, 0, 0,  10, 0, 3;

        FenestrationSurface:Detailed,
          Ventana Sur, Window, Vidrio, Muro Sur, , 0.5, , 1, 4,
          2, 0, 2,  2, 0, 1,  4, 0, 1,  4, 0, 2;
        """;

    /// <summary>
    /// Covers only the classes the schedule and naming tests use. Schedule:Week:Daily gives a
    /// \field only for A1, so A2 to A13 stay unnamed.
    /// </summary>
    private const string IddHorarios = """
        Version,
          A1 ; \field Version Identifier
        Schedule:Compact,
          A1 , \field Name
          A2 , \field Schedule Type Limits Name
          A3 ; \field Field 1
        Schedule:Year,
          A1 , \field Name
          A2 , \field Schedule Type Limits Name
          A3 ; \field Schedule:Week Name 1
        Schedule:Week:Daily,
          A1 , \field Name
          A2, A3, A4, A5, A6, A7, A8, A9, A10, A11, A12, A13 ; \note fields as indicated
        Schedule:Day:Hourly,
          A1 , \field Name
          A2 , \field Schedule Type Limits Name
          N1 ; \field Hour 1
        Lights,
          A1 , \field Name
          A2 , \field Zone Name
          A3 ; \field Schedule Name
        """;

    private static Idd LeerIdd()
    {
        // The file is named Energy+.idd inside a folder from Entorno.NuevaCarpeta, and Idd is
        // built from that path.
        var ruta = Path.Combine(Entorno.NuevaCarpeta(), "Energy+.idd");
        File.WriteAllText(ruta, IddHorarios);
        return new Idd(ruta);
    }

    private static IdfReader Leer(out string ruta)
    {
        ruta = Path.Combine(Entorno.NuevaCarpeta(), "Casa.idf");
        File.WriteAllText(ruta, Proyecto);
        return new IdfReader(ruta);
    }

    [Fact]
    public void LeeObjetosComentariosYDatos()
    {
        var idf = Leer(out _);

        // The count is of objects, not comment lines: Version, Building, Zone and the two
        // surfaces.
        Assert.Equal(5, idf.Count);
        Assert.Equal("Objeto", idf.ReadData("Tipo"));
        Assert.Equal(@"C:\Proyectos\Casa.dsb", idf.DsbPath);
        // Values() leaves out the name Casa, so seven fields remain.
        Assert.Equal(["0", "Suburbs", "0.04", "0.4", "FullExterior", "25", "6"], idf["Building"].Single().Values());
        Assert.Equal("! Zona principal", idf["Zone"].Single().PreComments.Single());
        var zona = idf["Zone"].Single();
        Assert.Equal("Salon", zona["Name"].Value);
        // Floor Area is the tenth Zone field, 30, and it is read as a number.
        Assert.Equal(30, zona["Floor Area"].Number);
        // Class lookup is case-sensitive, so lower-case "zone" finds nothing.
        Assert.Empty(idf["zone"]);
        // Several class names return the objects of all of them together: one zone plus one
        // window.
        Assert.Equal(2, idf["Zone", "FenestrationSurface:Detailed"].Count);
        // Counting the name as field 0, field 3 of the window is its base surface "Muro Sur".
        // Match resolves that value to the object of that name among BuildingSurface:Detailed.
        Assert.Equal("Muro Sur", idf["FenestrationSurface:Detailed"][0][3].Match("BuildingSurface:Detailed").Name);
    }

    [Fact]
    public void GeometriaDeMuroYVentana()
    {
        var idf = Leer(out _);
        var muro = idf["BuildingSurface:Detailed"].Single();
        var ventana = idf["FenestrationSurface:Detailed"].Single();

        // The 10 × 3 wall gives 30. Subtracting the 2 × 1 window leaves the net 28.
        Assert.Equal(30, muro.GetArea(), 3);
        Assert.Equal(28, muro.GetNetArea(), 3);
        // The vertices vary only in x and z at y = 0, so the surface is vertical (tilt 90) and
        // faces negative y (azimuth 180).
        Assert.Equal(180, muro.GetAzimuth(), 3);
        Assert.Equal(90, muro.GetTilt(), 3);
        Assert.Equal(2, ventana.GetArea(), 3);
        Assert.Equal(180, ventana.GetAzimuth(), 3);
        // The top 30% of the window, moved 0.005 outwards.
        Assert.Equal([(2, -0.005, 2), (2, -0.005, 1.7), (4, -0.005, 1.7), (4, -0.005, 2)],
            ventana.CreateGeometry().getTop(0.30, 0.005).Select(p => (Math.Round(p.X, 6), Math.Round(p.Y, 6), Math.Round(p.Z, 6))));
    }

    [Fact]
    public void GuardaYReleeLosMismosObjetos()
    {
        var idf = Leer(out var ruta);
        // The data item is written before saving, so rereading also shows that comment data
        // persists.
        idf.WriteData("CFI", "12.5");
        var copia = Path.Combine(Path.GetDirectoryName(ruta), "Copia.idf");
        idf.Save(copia);

        var releido = new IdfReader(copia);

        // Comparing the text of every object in sequence means nothing was added, lost or
        // reordered by Save.
        Assert.Equal(idf.Select(o => o.ToString(false)), releido.Select(o => o.ToString(false)));
        Assert.Equal("12.5", releido.ReadData("CFI"));
    }

    [Fact]
    public void CargaUnSegundoFichero()
    {
        var idf = Leer(out var ruta);
        var otro = Path.Combine(Path.GetDirectoryName(ruta), "Otro.idf");
        File.WriteAllText(otro, "Material,Yeso,Rough,0.015,0.57,1100,1000,0.6,0.6,0.9;");

        // Load appends the second file's objects to those already read: five plus one Material.
        idf.Load(otro);

        Assert.Equal(6, idf.Count);
        Assert.Equal("Yeso", idf["Material"].Single().Name);
    }

    [Fact]
    public void FirmaHmacSobreviveAGuardarYCambiaConUnaEdicion()
    {
        var idf = Leer(out var ruta);
        // The signature is taken before saving. Reading the saved file must reproduce it, while a
        // changed field value must not.
        var firma = idf.GenerateHmacSignature("SyraTix CTE", false, true);
        idf.Save(ruta);

        var releido = new IdfReader(ruta);
        Assert.Equal(firma, releido.GenerateHmacSignature("SyraTix CTE", false, true));

        releido["Zone"][0]["Floor Area"].Number = 31;
        Assert.NotEqual(firma, releido.GenerateHmacSignature("SyraTix CTE", false, true));
    }

    [Fact]
    public void LimpiarHorariosConservaLosUsados()
    {
        // The IDF is given as text rather than a path, together with the reduced Idd.
        var idf = new IdfReader("""
            Version,9.4;
            Schedule:Compact,Ocupacion,Fraction,Through: 12/31,For: AllDays,Until: 24:00,1;
            Schedule:Compact,Sobrante,Fraction,Through: 12/31,For: AllDays,Until: 24:00,0;
            Schedule:Year,Calefaccion,Temperature,Semana,1,1,12,31;
            Schedule:Week:Daily,Semana,Dia,Dia,Dia,Dia,Dia,Dia,Dia,Dia,Dia,Dia,Dia,Dia;
            Schedule:Day:Hourly,Dia,Temperature,20;
            Lights,Luces,Salon,Ocupacion;
            Lights,Radiador,Salon,Calefaccion;
            """, LeerIdd());

        // Ocupacion is used by Luces and Calefaccion by Radiador. Semana is reached through
        // Calefaccion, and Dia through Semana. Nothing refers to Sobrante.
        idf.CleanSchedules();

        // Only Sobrante is gone, and the remaining schedules keep their file order.
        Assert.Equal(["Ocupacion", "Calefaccion", "Semana", "Dia"], idf.Where(o => o.IdfClass.StartsWith("Schedule")).Select(o => o.Name));
    }

    [Fact]
    public void IddNombraLosCampos()
    {
        var idd = LeerIdd();

        // Unnamed fields are called "ExtraFields" plus the one-based field number: index 2 is A3,
        // and index 12 is A13.
        Assert.Equal("ExtraFields 3", idd.GetFieldName("Schedule:Week:Daily", 2));
        Assert.Equal("ExtraFields 13", idd.GetFieldName("Schedule:Week:Daily", 12));
        var luces = new IdfReader("Lights,Luces,Salon,Ocupacion;", idd).Single();
        // The first comment is empty, for the class line, and then there is one field name per
        // field.
        Assert.Equal(["", "Name", "Zone Name", "Schedule Name"], luces.DefaultComments().Comments);
    }
}
