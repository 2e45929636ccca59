using System.Collections;
using System.Globalization;
using OBRAVAN;
using WelvaRo.Core.Services;
using WelvaRo.Services;
using Xunit;

namespace WelvaRo.Tests.App;

/// <summary>
/// The settings: PropertiesInitializerService gives every key the program and the core read a
/// value of the type they read it as, and the values keep their types through the core's
/// FileService, which PersistAndRestoreService (WPF's Application.Properties) saves them with.
/// </summary>
[Collection("Global")]
public class AjustesTests
{
    [Fact]
    public void CadaClaveTieneValorYLoConservaAlGuardarse()
    {
        var ajustes = new Hashtable();
        PropertiesInitializerService.InitializeProperties(ajustes);
        var carpeta = Entorno.NuevaCarpeta();
        new FileService().Save(carpeta, "AppProperties.json", ajustes);
        var restaurados = new Hashtable(new FileService().Read<Dictionary<string, object>>(carpeta, "AppProperties.json"));
        PropertiesInitializerService.InitializeProperties(restaurados);

        Assert.Equal(ajustes.Count, restaurados.Count);
        foreach (DictionaryEntry ajuste in ajustes)
            Assert.Equal(ajuste.Value, restaurados[ajuste.Key]);

        var global = Global.Instance;
        var antes = global.AppProperties;
        try
        {
            global.AppProperties = restaurados;
            Assert.False(global.DebugMode);
            Assert.True(global.AgregarSuplementarios);
            Assert.Equal(3, global.COGEN.Split(',').Length);
            foreach (var (red, sufijo) in new[] { (global.RED1, "RED1"), (global.RED2, "RED2") })
                Assert.Equal(string.Join(",", new[] { "EPTotal", "EPNoRenovable", "EmisionesCO2" }
                    .Select(k => ((double)restaurados[k + sufijo]).ToString(CultureInfo.InvariantCulture))), red);
        }
        finally
        {
            global.AppProperties = antes;
        }
    }
}
