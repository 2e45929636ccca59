/*
 * Builds ModeloEdificio from the Residencial project, sometimes with IDF objects loaded over it,
 * and checks its zone lists, envelope classes and U values. It then runs EdificioFactory.Generar
 * to check the reference glazing and the infiltration rates. Each test first calls
 * Proyectos.Abrir, which writes a fresh project and points the shared Global.Instance at it.
 * Generar takes no argument and works from that state. The "Global" xUnit collection keeps these
 * tests from running in parallel with other classes that touch Global.
 */
using EpNet;
using Informes;
using Informes.Modelo;
using OBRAVAN;
using WelvaRo.Core.Models.Features.Processing;
using Xunit;

namespace WelvaRo.Tests.Core;

/// <summary>
/// The rules the building models rest on: habitable and conditioned zones, the classification of
/// the envelope, U of ground floors and of partitions to unconditioned spaces, the reference
/// glazing and the infiltration.
/// </summary>
[Collection("Global")]
public class ModeloEdificioTests
{
    /// <summary>
    /// Single throws when no surface or several surfaces bear the name, so a renamed or duplicated
    /// surface fails here.
    /// </summary>
    private static Cerramiento Cerramiento(ModeloEdificio modelo, string nombre) => modelo.Cerramientos.Single(c => c.Nombre == nombre);

    [Fact]
    public void ZonasHabitablesYAcondicionadas()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        // Adds two zones of 10 m² (the last Zone field) with no occupancy mark, and a heating-only
        // thermostat for Estudio alone.
        idf.Load("""
            Zone,Dormitorio,0,0,0,0,1,1,3,30,10;
            Zone,Estudio,0,0,0,0,1,1,3,30,10;
            ThermostatSetpoint:SingleHeating,Solo Calor,Calefaccion;
            ZoneControl:Thermostat,Estudio Thermostat,Estudio,Control,ThermostatSetpoint:SingleHeating,Solo Calor;
            """);

        var zonas = new ModeloEdificio(idf, true).Zonas;

        // Occupied unless marked "Ocupada#0"; conditioned with a thermostat.
        Assert.Equal(["Garaje"], zonas.NoHabitables);
        Assert.Equal(["Salon", "Dormitorio", "Estudio"], zonas.Habitables);
        Assert.Equal(["Salon", "Estudio"], zonas.Acondicionadas);
        Assert.Equal(["Dormitorio"], zonas.NoAcondicionadas);
        var estudio = zonas.Single(z => z.Nombre == "Estudio");
        Assert.True(estudio.DaCalefaccion);
        Assert.False(estudio.DaRefrigeracion);
        // Salon's 60 m² plus 10 + 10 from the added zones; the garage's 24 m² is not habitable.
        Assert.Equal(80, zonas.AreaHabitable);
    }

    [Fact]
    public void ClasificaLaEnvolvente()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        // Adds a wall whose other side is itself, an adiabatic ceiling, a 0.5 m wide frame and, on
        // the north wall, a 1 x 2 m opening set in that frame.
        idf.Load("""
            BuildingSurface:Detailed,Salon Medianera,Wall,Muro,Salon,Surface,Salon Medianera,NoSun,NoWind,0,4,0,6,3,0,6,0,0,0,0,0,0,3;
            BuildingSurface:Detailed,Salon Techo,Ceiling,Tabique,Salon,Adiabatic,,NoSun,NoWind,0,4,0,2,3,0,0,3,2,0,3,2,2,3;
            WindowProperty:FrameAndDivider,Marco Ancho,0.5,0,0,5.8,1,0.5,0.5,0.9,,0,0,0;
            FenestrationSurface:Detailed,Salon Puerta,Window,Vidrio,Salon Muro Norte,,0.5,Marco Ancho,1,4,5,6,2,5,6,0,4,6,0,4,6,2;
            """);

        var modelo = new ModeloEdificio(idf, true);

        Assert.Equal(TipoCerramiento.Fachada, Cerramiento(modelo, "Salon Muro Sur").Tipo);
        Assert.Equal(TipoCerramiento.Cubierta, Cerramiento(modelo, "Salon Cubierta").Tipo);
        Assert.Equal(TipoCerramiento.SueloTerreno, Cerramiento(modelo, "Salon Suelo").Tipo);
        Assert.Equal(TipoCerramiento.Medianeria, Cerramiento(modelo, "Salon Medianera").Tipo);
        Assert.Equal(TipoCerramiento.Adiabatico, Cerramiento(modelo, "Salon Techo").Tipo);
        Assert.Equal(TipoCerramiento.ParticionInteriorVertical, Cerramiento(modelo, "Salon Muro Garaje").Tipo);
        Assert.Equal(TipoAdyacencia.NoHabitable, Cerramiento(modelo, "Salon Muro Garaje").Adyacencia);
        // Everything in the unoccupied garage stays out of the envelope.
        Assert.Equal(TipoCerramiento.NoEnvolvente, Cerramiento(modelo, "Garaje Muro Este").Tipo);
        Assert.DoesNotContain(modelo.EnvolventeOpaca, c => c.Zona == "Garaje");
        // An opening less than half glazed is a door.
        Assert.True(modelo.Huecos.Single(h => h.Nombre == "Salon Puerta").EsPuerta);
        // A 0.5 m frame grows the door's 1 x 2 m pane to 2 x 3 m, so a third of it is glass. The
        // south window's 4 x 1.4 m pane in a 0.05 m frame is about 91 % glass.
        Assert.True(modelo.Huecos.Single(h => h.Nombre == "Salon Ventana Sur").EsHueco);
    }

    [Fact]
    public void TransmitanciaDeSolerasYParticionesANoHabitables()
    {
        var modelo = new ModeloEdificio(Proyectos.Abrir(Proyectos.Residencial), true);

        // Slab on ground (ISO 13370): B' = 60 m² / (0.5 · 26 m) of walls along the floor.
        double rSolera = 0.25 / 2.3 + 0.06 / 0.035, b = 60 / (0.5 * 26), dt = 0.3 + 2 * (0.17 + rSolera + 0.04);
        // The 26 m are the room's 32 m perimeter less the 6 m shared with the garage. With λ = 2
        // W/mK, rSolera ≈ 1.823, B' ≈ 4.615 and dt ≈ 4.366 m. Because dt is below B', this is the
        // ISO 13370 case of the formula, giving U ≈ 0.310 W/m²K.
        var uSolera = 2 * 2 / (Math.PI * b + dt) * Math.Log(Math.PI * b / dt + 1);
        Assert.Equal(uSolera, Cerramiento(modelo, "Salon Suelo").Transmitancia, 6);

        // Partition to the garage: its U times b = Hue / (Hiu + Hue) of the garage.
        double rMuro = 0.24 / 0.85 + 0.06 / 0.035 + 0.015 / 0.57, rCubierta = 0.25 / 2.3 + 0.06 / 0.035 + 0.015 / 0.57;
        var uTabique = 1 / (2 * 0.13 + 2 * 0.015 / 0.57 + 0.18);
        // The garage's outdoor walls are 18 + 12 + 12 = 42 m², and its floor and roof 24 m² each.
        // Here the floor is taken at its layer U, not the ground formula, so Hue ≈ 43.0 W/K.
        var hue = 42 / (0.13 + rMuro + 0.04) + 24 / (0.17 + rSolera + 0.04) + 24 / (0.10 + rCubierta + 0.04);
        // The partition is 6 x 3 = 18 m² at U ≈ 2.03, so Hiu ≈ 36.5 W/K, b ≈ 0.54 and the expected
        // U ≈ 1.10 W/m²K.
        var hiu = 18 * uTabique;
        Assert.Equal(uTabique * hue / (hiu + hue), Cerramiento(modelo, "Salon Muro Garaje").Transmitancia, 6);
        Assert.Equal(1 / (0.13 + rMuro + 0.04), Cerramiento(modelo, "Salon Muro Sur").Transmitancia, 6);
    }

    [Fact]
    public void AcristalamientoDeReferenciaSegunLaZona()
    {
        Proyectos.Abrir(Proyectos.Terciario, "Edificio de uso terciario", "Palmas, Las", "α3", 13);

        EdificioFactory.Generar();

        var referencia = EdificioFactory.Referencia;
        // Index 2 of the window is its construction and index 1 of the glazing is its U. The
        // project's own glazing, Doble, has 2.8.
        Assert.Equal("Ventana Referencia", referencia["FenestrationSurface:Detailed"].Single()[2].Value);
        Assert.Equal(3.2, referencia["WindowMaterial:SimpleGlazingSystem"].GetByName("Vidrio Referencia")[1].Number);
        // The building itself keeps its glazing.
        Assert.Equal("Vidrio", EdificioFactory.Objeto["FenestrationSurface:Detailed"].Single()[2].Value);
    }

    [Fact]
    public void InfiltracionSegunEstanqueidadYAntiguedad()
    {
        // Sets the application type after Abrir, then reads field 7 of
        // ZoneInfiltration:DesignFlowRate, its air changes per hour.
        double Infiltracion(string idf, IdentificacionEdificio.TipoDeAplicacion aplicacion, string zona)
        {
            Proyectos.Abrir(idf);
            Global.Instance.TipoDeAplicacion = aplicacion;
            EdificioFactory.Generar();
            return EdificioFactory.Objeto["ZoneInfiltration:DesignFlowRate"].GetByName("Infiltracion" + zona)[7].Number;
        }

        var nuevo = Infiltracion(Proyectos.Residencial, IdentificacionEdificio.TipoDeAplicacion.Nuevo, "Salon");
        var existente = Infiltracion(Proyectos.Residencial, IdentificacionEdificio.TipoDeAplicacion.ReformaCambioDeUso, "Salon");
        Assert.True(existente > nuevo);

        // An unoccupied zone takes the air changes of its airtightness class.
        Assert.Equal(1, Infiltracion(Proyectos.Residencial, IdentificacionEdificio.TipoDeAplicacion.Nuevo, "Garaje"));
        // Only the garage carries its marks in this order, so Salon's Est#3 stays as it is.
        var estanco = Proyectos.Residencial.Replace("! Ocupada#0\n! Est#3", "! Ocupada#0\n! Est#1");
        Assert.Equal(0, Infiltracion(estanco, IdentificacionEdificio.TipoDeAplicacion.Nuevo, "Garaje"));
        // Leaves the shared Global at Nuevo for the tests that follow.
        Global.Instance.TipoDeAplicacion = IdentificacionEdificio.TipoDeAplicacion.Nuevo;
    }
}
