using System.Collections;
using System.Windows;
using WelvaRo.Contracts.Services;

namespace WelvaRo.Services;

/// <summary>
/// Writes a default for every settings key that the program and the core read, where the
/// restored settings lack it or hold another type than the one it is read as.
/// </summary>
public class PropertiesInitializerService : IPropertiesInitializerService
{
    public void InitializeProperties()
    {
        InitializeProperties(Application.Current.Properties);
    }

    public static void InitializeProperties(IDictionary properties)
    {
        Inicializa(properties, "Licencia", "");
        Inicializa(properties, "Expiracion", "");
        Inicializa(properties, "DebugMode", false);
        Inicializa(properties, "AgregarSuplementarios", true);
        // Month names as in SettingsViewModel.Meses.
        Inicializa(properties, "MesCalculoCFI", "Enero");
        Inicializa(properties, "MesInicioSombreado", "Junio");
        Inicializa(properties, "MesFinSombreado", "Septiembre");
        // Conversion factors of the district networks (RED1, RED2) and of electricity.
        Inicializa(properties, "EPTotalRED1", 1.0);
        Inicializa(properties, "EPNoRenovableRED1", 1.0);
        Inicializa(properties, "EmisionesCO2RED1", 0.3);
        Inicializa(properties, "EPTotalRED2", 1.0);
        Inicializa(properties, "EPNoRenovableRED2", 1.0);
        Inicializa(properties, "EmisionesCO2RED2", 0.3);
        Inicializa(properties, "EPTotalElectricidad", 2.368);
        Inicializa(properties, "EPNoRenovableElectricidad", 1.954);
        Inicializa(properties, "EmisionesCO2Electricidad", 0.331);
    }

    private static void Inicializa<T>(IDictionary properties, string clave, T valor)
    {
        if (properties[clave] is not T)
        {
            properties[clave] = valor;
        }
    }
}
