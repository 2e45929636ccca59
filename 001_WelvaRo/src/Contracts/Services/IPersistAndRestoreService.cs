/*
 * Two calls: restore saved data, and persist current data.
 */
namespace WelvaRo.Contracts.Services;

public interface IPersistAndRestoreService
{
    void RestoreData();

    void PersistData();
}
