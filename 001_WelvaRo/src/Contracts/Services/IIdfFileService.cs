/*
 * Opens and saves, each reporting success, and creates folders.
 */
namespace WelvaRo.Contracts.Services;

public interface IIdfFileService
{
    bool Open();

    bool Save();

    void CreateFolders();
}
