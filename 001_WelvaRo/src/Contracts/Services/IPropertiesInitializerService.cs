/*
 * A single call that fills in the program's properties.
 */
namespace WelvaRo.Contracts.Services;

public interface IPropertiesInitializerService
{
    void InitializeProperties();
}
