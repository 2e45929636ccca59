/*
 * Saves and loads objects as JSON files in a given folder with Newtonsoft.Json, and deletes such
 * files.
 */
using System.IO;
using System.Text;
using WelvaRo.Core.Contracts.Services;
using Newtonsoft.Json;

namespace WelvaRo.Core.Services;

public class FileService : IFileService
{
    public T Read<T>(string folderPath, string fileName)
    {
        var path = Path.Combine(folderPath, fileName);
        // A missing file returns default(T), which is null for reference types, instead of
        // throwing.
        if (File.Exists(path))
        {
            var json = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<T>(json);
        }

        return default;
    }

    public void Save<T>(string folderPath, string fileName, T content)
    {
        // CreateDirectory also creates any missing parent folders. The write below overwrites an
        // existing file.
        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        var fileContent = JsonConvert.SerializeObject(content);
        File.WriteAllText(Path.Combine(folderPath, fileName), fileContent, Encoding.UTF8);
    }

    public void Delete(string folderPath, string fileName)
    {
        // A null name or a missing file makes this a silent no-op.
        if (fileName != null && File.Exists(Path.Combine(folderPath, fileName)))
        {
            File.Delete(Path.Combine(folderPath, fileName));
        }
    }
}
