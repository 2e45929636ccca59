// The helpers of the generated models: the CFI and glazing U/g calculations (with the EnergyPlus
// stand-in) and the thermal bridges.
using EpNet;
using Informes.Modelo;
using WelvaRo.Core.Models.Features.Helpers;
using WelvaRo.Core.Models.Features.Puentes;
using WelvaRo.Tests.Simulacion;
using Xunit;

namespace WelvaRo.Tests.Core;

/// <summary>
/// Shares the "Global" collection because Proyectos.Abrir sets Global.Instance.
/// </summary>
[Collection("Global")]
public class ModelosTests
{
    [Fact]
    public void ElCfiCuentaCadaObjetoPeopleDeLaZona()
    {
        // The living room's 4 people in two People objects, and its lights given per person.
        var idf = Proyectos.Abrir(Proyectos.Residencial
            .Replace("People,4,", "People,3,,,0.3,,Actividad;\nPeople,Salon Visitas,Salon,Ocupacion,People,1,")
            .Replace("Watts/Area,,4.4,", "Watts/Person,,,66,"));
        // Only the getter's work is wanted here; the value is discarded.
        _ = Motor.Carpeta;

        // The result is read back as text from the zone's data.
        CFICalculator.Calcular(idf);

        // 4 people at the Actividad level of 120 W, plus 66 W × 4 = 264 W of lights, give about
        // 6.39.
        var esperado = Math.Round((0.61249 * 120 * 4 + 264) * 16.5 / 24 / 60, 2);
        Assert.Equal(esperado.ToText(), idf["Zone"].GetByName("Salon").ReadData("CFI"));
    }

    [Fact]
    public void LaUDelVidrioAdmiteElGasEnMayusculas()
    {
        var idf = Proyectos.Abrir(Proyectos.Residencial + """

            WindowMaterial:Glazing,Claro,SpectralAverage,,0.006,0.775,0.071,0.071,0.881,0.08,0.08,0,0.84,0.84,1;
            WindowMaterial:Gas,Camara Aire,AIR,0.012;
            Construction,Doble Camara,Claro,Camara Aire,Claro;
            """);
        _ = Motor.Carpeta;

        // The expected U is read from the construction's data as text with three decimals.
        UyGCalculator.Calculate(idf);

        // EN 673: 0.17 + 2 x 0.006 + 1 / (2.08 + 3.722) m2K/W.
        Assert.Equal("2.822", idf["Construction"].GetByName("Doble Camara").ReadData("U"));
    }

    [Fact]
    public void LosPuentesNegativosNoSeDuplicanAlInsertarlosDeNuevo()
    {
        // The first Psi value, 0.1, becomes negative; it appears only once in the text.
        var idf = Proyectos.Abrir(Proyectos.Residencial.Replace("PsiPuentes#0.1", "PsiPuentes#-9"));
        var modelo = new ModeloEdificio(idf, false);

        PuentesTermicosManager.InsertPuentes(modelo);
        // The second insertion must not add another coefficient object.
        PuentesTermicosManager.InsertPuentes(modelo);

        Assert.Equal("SalonPuenteNegativo", Assert.Single(idf["SurfaceProperty:OtherSideCoefficients"]).Name);
    }
}
