/*
 * A single call that checks the license and returns nothing.
 */
namespace WelvaRo.Contracts.Services;

public interface ILicenseService
{
    void CheckLicense();
}
