/*
 * Saves Application.Current.Properties to a file and reads it back. The file lives in a folder
 * under LocalApplicationData, and both the folder and the file name come from the AppConfig
 * section. Restoring merges rather than replaces: a key in the file overwrites the same key in
 * Properties, and keys the file lacks keep their current values.
 */
using System.IO;
using System.Windows;
using Microsoft.Extensions.Options;
using WelvaRo.Contracts.Services;
using WelvaRo.Core.Contracts.Services;
using WelvaRo.Models;

namespace WelvaRo.Services;

/// <summary>
/// Keeps Application.Current.Properties (the settings) as JSON under LocalApplicationData, through
/// the core's file service.
/// </summary>
public class PersistAndRestoreService : IPersistAndRestoreService
{
    private readonly IFileService _fileService;
    private readonly AppConfig _appConfig;
    private readonly string _localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    public PersistAndRestoreService(IFileService fileService, IOptions<AppConfig> appConfig)
    {
        _fileService = fileService;
        _appConfig = appConfig.Value;
    }

    public void PersistData()
    {
        if (Application.Current.Properties != null)
        {
            // For example, a ConfigurationsFolder of "X" gives LocalApplicationData\X as the
            // folder.
            var folderPath = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
            var fileName = _appConfig.AppPropertiesFileName;
            _fileService.Save(folderPath, fileName, Application.Current.Properties);
        }
    }

    public void RestoreData()
    {
        var folderPath = Path.Combine(_localAppData, _appConfig.ConfigurationsFolder);
        var fileName = _appConfig.AppPropertiesFileName;
        // Reads into a string-to-object dictionary; values keep whatever form the file service
        // gives them.
        var properties = _fileService.Read<Dictionary<string, object>>(folderPath, fileName);
        // A null read, as when nothing has been returned from the file, leaves Properties
        // untouched.
        if (properties != null)
        {
            foreach (var property in properties)
            {
                Application.Current.Properties[property.Key] = property.Value;
            }
        }
    }
}
