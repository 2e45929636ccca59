/*
 * Checks the license key stored in the application properties against the open project file and
 * records the outcome for the rest of the application.
 */
using System.Windows;
using WelvaRo.Contracts.Services;
using OBRAVAN;
using Informes;

namespace WelvaRo.Services;

public class LicenseService : ILicenseService
{
    public LicenseService()
    {
    }

    public void CheckLicense()
    {
        // "Licencia" must be set, because ToString is called on it directly.
        var licenseKey = Application.Current.Properties["Licencia"].ToString();
        var con = new Licencia();
        Global global = Global.Instance;
        ILicenseData licenseData = con.CheckLicenseKey(licenseKey, global.ProjectIdfFile);

        if (licenseData is not null && licenseData.Success)
        {
            Application.Current.Properties["Expiracion"] = licenseData.Expiration;
            global.DecryptKey = licenseData.Key;
        }
        else
        {
            // On failure, "Expiracion" holds a message instead of an expiration, and DecryptKey
            // keeps its earlier value.
            Application.Current.Properties["Expiracion"] = "Código de licencia incorrecto.";
        }
    }
}
