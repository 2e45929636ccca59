using Informes;
using Informes.Xml;
using Xunit;

namespace WelvaRo.Tests.App;

/// <summary>
/// Loading an improvement measure (.mdm): PrincipalViewModel.CargarMedida needs WPF's file dialog
/// around it, so this runs the core call it makes on a file as the certificate writes it.
/// </summary>
public class MedidasTests
{
    [Fact]
    public void CargaUnaMedidaGuardada()
    {
        var fichero = Path.Combine(Entorno.NuevaCarpeta(), "CasaMedida.mdm");
        File.WriteAllText(fichero, new Medida { Nombre = "Aislar fachada", EnergiaPrimariaNRGlobal = 45.5, LetraEmisionesGlobal = "C" }.Serialize());

        Medida medida = null;
        medida = medida.Deserialize<Medida>(File.ReadAllText(fichero));

        Assert.Equal("Aislar fachada", medida.Nombre);
        Assert.Equal(45.5, medida.EnergiaPrimariaNRGlobal);
        Assert.Equal("C", medida.LetraEmisionesGlobal);
    }
}
