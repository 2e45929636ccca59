namespace WelvaRo.Models;

/// <summary>
/// The "AppConfig" section of appsettings.json.
/// </summary>
public class AppConfig
{
    public string ConfigurationsFolder { get; set; }

    public string AppPropertiesFileName { get; set; }

    public string PrivacyStatement { get; set; }
}
