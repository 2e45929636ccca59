using DBCTEUI.Helpers;
using Xunit;

namespace WelvaRo.Tests.App;

/// <summary>
/// The zone the building page gives a locality: by province and 50 m altitude bands.
/// </summary>
public class ZonaClimaticaTests
{
    [Theory]
    [InlineData("Madrid", 667, "D3")]
    [InlineData("Albacete", 1100, "E1")]
    [InlineData("Albacete", 1300, "E1")]
    [InlineData("Sevilla", 50.9, "B4")]
    [InlineData("Sevilla", 251, "C4")]
    [InlineData("Cádiz", 150.9, "A3")]
    [InlineData("Cádiz", 151, "B3")]
    [InlineData("Barcelona", 450, "D2")]
    [InlineData("Barcelona", 451, "D1")]
    [InlineData("Santa Cruz de Tenerife", 5, "α3")]
    [InlineData("Santa Cruz de Tenerife", 1300, "C2")]
    public void DaLaZonaDeLaBandaDeAltitud(string provincia, double altitud, string zona)
    {
        Assert.Equal(zona, ZonaClimaticaProvider.GetZona(provincia, altitud));
    }
}
