/*
 * Contract for generic read, save and delete of a file given by folder path and file name.
 */
namespace WelvaRo.Core.Contracts.Services
{
    public interface IFileService
    {
        T Read<T>(string folderPath, string fileName);

        void Save<T>(string folderPath, string fileName, T content);

        void Delete(string folderPath, string fileName);
    }
}
