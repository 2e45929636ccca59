// The systems the certificate reports: hot water loops and what feeds them upstream (PlantLoops,
// RecopiladorACS), the ambient energy of heat pumps (RecopiladorDatosSistemas.AddMedioambiente)
// and the hot water power total of the thermal installations.
using EpNet;
using EpNet.Results;
using Informes.Xml;
using OBRAVAN.Reporting.Resultados;
using OBRAVAN.Reporting.Sistemas;
using Xunit;

namespace WelvaRo.Tests.Certificado;

public class SistemasTests
{
    private static IdfReader Leer(string texto)
    {
        Entorno.Init();
        var idf = new IdfReader(false);
        idf.Load(texto);
        return idf;
    }

    // PlantLoop field 12 names the supply branch list and field 16 the demand one.
    private static string Circuito(string nombre, string suministro, string demanda) =>
        $"PlantLoop,{nombre},Water,,,,,,,,,,,{nombre} Suministro,,,,{nombre} Demanda;\n" +
        $"BranchList,{nombre} Suministro,{nombre} Rama Suministro;\nBranch,{nombre} Rama Suministro,,{suministro};\n" +
        $"BranchList,{nombre} Demanda,{nombre} Rama Demanda;\nBranch,{nombre} Rama Demanda,,{demanda};\n";

    [Fact]
    public void ElAguaCalienteRecogeUnaVezLoQueLaAlimentaAguasArriba()
    {
        // Taps fed through an exchanger from a boiler loop, which a solar loop preheats through a
        // second exchanger.
        var idf = Leer(
            Circuito("ACS", "HeatExchanger:FluidToFluid,Intercambiador ACS,a,b", "WaterUse:Connections,Grifos,c,d") +
            Circuito("Primario", "Boiler:HotWater,Caldera,e,f,HeatExchanger:FluidToFluid,Intercambiador Solar,g,h", "HeatExchanger:FluidToFluid,Intercambiador ACS,i,j") +
            Circuito("Solar", "SolarCollector:FlatPlate:Water,Captador,k,l", "HeatExchanger:FluidToFluid,Intercambiador Solar,m,n"));

        var acs = new PlantLoops(idf).ACSPlantLoops.Single();

        Assert.Equal(["Captador", "Caldera"], acs.SupplyEquipment.Select(c => c.Name));
    }

    [Fact]
    public void ElCircuitoSolarQueCompartePorDepositoSeRecorreUnaVez()
    {
        // A solar loop with its collector on the demand side and the hot water tank among its
        // supply; and a heating loop beside the taps.
        var idf = Leer(
            Circuito("ACS", "WaterHeater:Mixed,Deposito,a,b", "WaterUse:Connections,Grifos,c,d") +
            Circuito("Solar", "WaterHeater:Mixed,Deposito,e,f,WaterHeater:Stratified,Acumulador Solar,g,h", "SolarCollector:FlatPlate:Water,Captador,i,j") +
            Circuito("Calefaccion", "WaterHeater:Mixed,Deposito Calefaccion,k,l", "WaterUse:Connections,Grifos Aseo,m,n,Coil:Heating:Water,Bateria,o,p"));

        var acs = new RecopiladorACS(idf).GetACSPlantLoops().ToDictionary(l => l.Name);

        Assert.Contains("Acumulador Solar", acs["ACS"].SupplyEquipment.Select(e => e.Name));
        Assert.True(acs["ACS"].soloGrifos);
        Assert.False(acs["Calefaccion"].soloGrifos);
    }

    private const string Bombas = EpNet.EsoReaderTests.Cabecera + """
        7,9,BC1,Heat Pump Electricity Energy [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        8,9,BC1,Heat Pump Load Side Heat Transfer Energy [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        9,9,BC2,Heat Pump Electricity Energy [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        10,9,BC2,Heat Pump Load Side Heat Transfer Energy [J] !Monthly [Value,Min,Day,Hour,Minute,Max,Day,Hour,Minute]
        End of Data Dictionary
        1,RUN PERIOD 1, 40.0, -3.7, 1.0, 600.0
        4,31, 1
        7,100.0,0.0, 1, 1, 0,10.0,31,18, 0
        8,300.0,0.0, 1, 1, 0,30.0,31,18, 0
        9,200.0,0.0, 1, 1, 0,20.0,31,18, 0
        10,700.0,0.0, 1, 1, 0,70.0,31,18, 0
        End of Data
        """;

    [Fact]
    public void LaEnergiaAmbienteSumaLaDeCadaBombaDeCalor()
    {
        var eso = new EsoReader(Entorno.Escribir("eplusout.eso", Bombas));
        var recopilador = new RecopiladorDatosSistemas(null, eso, (TableReader)null);

        // Seasonal performance 3 and 3.5, as the heat pump helpers pass them.
        foreach (var bomba in new[] { "BC1", "BC2" })
            recopilador.AddMedioambiente(bomba, eso.First(bomba, "Heat Pump Electricity Energy", Frequencies.Monthly), eso.First(bomba, "Heat Pump Load Side Heat Transfer Energy", Frequencies.Monthly));

        Assert.True(eso.TryGet(r => r.Component == "CalefaccionMedioambiente", out var medioambiente));
        Assert.Equal(200 + 500, medioambiente.Total());
        Assert.Equal(["BC1", "BC2"], recopilador.EnergiasRenovables.Termica.Select(t => t.Nombre));
    }

    [Fact]
    public void LaPotenciaDeACSDejaFueraLaNoAplicable()
    {
        // The substitute hot water boiler carries the sentinel (GeneradorDemandaACS).
        var instalaciones = new InstalacionesTermicas { InstalacionesACS = [new() { PotenciaNominal = 12000 }, new() { PotenciaNominal = InstalacionesTermicas.ValorNoAplicable }] };

        Assert.Equal(12, instalaciones.InstalacionesACSSum);
    }
}
