/*
 * Checks ResultSet equality including its values, ResultDescriptor equality by content, and
 * resampling a quarter-hour series into hourly and daily sums.
 */
using EpNet.Results;
using Xunit;

namespace WelvaRo.Tests.EpNet;

public class ResultSetTests
{
    [Fact]
    public void ComparaSeriesYDescriptoresConElMismoId()
    {
        var serie = new ResultSet(new ResultDescriptor("Zone Mean Air Temperature", "Zona1", "C")) { 20.5, 21.0 };

        // Sharing the descriptor is not enough: a set holding one value fewer compares unequal.
        Assert.False(serie == new ResultSet(serie.ResultDescriptor) { 20.5 });
        // Two descriptors built separately with the same id and fields are equal under ==.
        Assert.True(new ResultDescriptor(7, "Zona1", "C", null) == new ResultDescriptor(7, "Zona1", "C", null));
    }

    [Fact]
    public void PasaDeCuartosDeHoraAHorasYDias()
    {
        var cuartos = new ResultSet(new ResultDescriptor("Lights Electricity Energy", "Zona1", "J") { Frequency = Frequencies.Timestep, TimeStep = 15, StartTime = new DateTime(2002, 1, 1) });
        // Two days of 96 quarter-hours each, every value 1.0.
        cuartos.DataSet.AddRange(Enumerable.Repeat(1.0, 2 * 96));

        var horas = cuartos.ToFrequency(Frequencies.Hourly);

        // Hourly index 1 is one hour after StartTime.
        Assert.Equal(new DateTime(2002, 1, 1, 1, 0, 0), horas.GetDate(1));
        // Values are summed, four per hour, so 24 hours give 96 per day.
        Assert.Equal([96.0, 96.0], horas.ToFrequency(Frequencies.Daily));
    }
}
