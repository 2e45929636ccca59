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
    public void ElCircuitoSolarQueCompartePorDepositoSeRecorreUnaVez()
    {
        // A solar loop with its collector on the demand side and the hot water tank among its
        // supply.
        var idf = Leer(
            Circuito("ACS", "WaterHeater:Mixed,Deposito,a,b", "WaterUse:Connections,Grifos,c,d") +
            Circuito("Solar", "WaterHeater:Mixed,Deposito,e,f,WaterHeater:Stratified,Acumulador Solar,g,h", "SolarCollector:FlatPlate:Water,Captador,i,j"));

        var acs = new RecopiladorACS(idf).GetACSPlantLoops().ToDictionary(l => l.Name);

        Assert.Contains("Acumulador Solar", acs["ACS"].SupplyEquipment.Select(e => e.Name));
    }
}
