using Informes.Modelo;
using WelvaRo.Core.Models.Features.Processing;
using WelvaRo.Core.Reporting.CTE;
using WelvaRo.Tests.Core;
using Xunit;

namespace WelvaRo.Tests.Certificado;

/// <summary>
/// The HE1 envelope check as the HE report builds it from the building model.
/// </summary>
[Collection("Global")]
public class HE1Tests
{
    [Fact]
    public void UnTechoAdiabaticoNoTieneLimiteDeTransmitancia()
    {
        // A ceiling that the plug-in marks adiabatic by pointing it at itself.
        var idf = Proyectos.Abrir(Proyectos.Residencial);
        idf.Load("BuildingSurface:Detailed,Salon Techo,Ceiling,Tabique,Salon,Surface,Salon Techo,NoSun,NoWind,0,4,0,2,3,0,0,3,2,0,3,2,2,3;");
        Assert.False(EdificioFactory.Generar());
        var he1 = new HE1(EdificioFactory.ObjetoModel);

        he1.GenerarCerramientosHuecosKLim();

        var techo = he1.ZonasHE1.SelectMany(z => z.Cerramientos).Single(c => c.Tipo == TipoCerramiento.Adiabatico);
        Assert.Equal(0, techo.Ulim);
        Assert.Contains(he1.ZonasHE1.SelectMany(z => z.Cerramientos), c => c.Tipo == TipoCerramiento.Fachada && c.Ulim == 0.41);
    }
}
