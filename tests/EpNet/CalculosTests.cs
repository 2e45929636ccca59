using EpNet.Psychrometrics;
using EpNet.Statistics;
using Xunit;

namespace WelvaRo.Tests.EpNet;

public class CalculosTests
{
    [Fact]
    public void PresionDeSaturacionSobreAguaYHielo()
    {
        // ASHRAE Fundamentals 2009, tabla 3: 2.3393 kPa a 20 °C y 0.25987 kPa a -10 °C.
        Assert.Equal(2339.3, Psychro.PsatFnTemp(20), 1.0);
        Assert.Equal(259.87, Psychro.PsatFnTemp(-10), 0.1);
    }

    [Fact]
    public void CvrmseSobreLaMediaObservada()
    {
        double[] observado = [10, 20, 30];
        double[] simulado = [12, 18, 33];

        // Errores 2, -2 y 3: raíz de 17/3 dividida por la media 20, en %.
        Assert.Equal(11.9024, Stat.CVRMSE(simulado, observado), 4);
    }
}
