/*
 * Installs a plugin DLL and a template file, both shipped in the application folder, into a
 * per-user plugin folder and a machine-wide templates folder. CopyFiles resets Success, copies
 * both files through TryCopyFile and CopyFileIfNewer, and returns false if a copy failed. Each
 * handled failure also sends an ActivateDialogMessage that tells the user how to copy the files by
 * hand. A copy happens only when the destination is missing or its MD5 differs from the source.
 * DeleteFiles removes the plugin but leaves the template.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using WelvaRo.Helpers;
using CommunityToolkit.Mvvm.Messaging;

namespace WelvaRo.Services;

internal static class InstaladorPlugin
{
    /// <summary>
    /// This flag is shared by all methods: CopyFiles sets it to true and each handled failure sets
    /// it to false, so it holds the outcome of the last call.
    /// </summary>
    public static bool Success { get; set; }

    public static bool CopyFiles()
    {
        Success = true;

        string templateSourceFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugin y Plantilla",
            "SyraTix CTE v7.3.dsb");
        // CommonApplicationData is shared by all users, while the LocalApplicationData used below
        // belongs to the current user only.
        string allUsersTemplatesDestinationFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SyraTix",
            "Templates", "SyraTix CTE v7.3.dsb");

        TryCopyFile(templateSourceFilePath, allUsersTemplatesDestinationFilePath);

        string pluginSourceFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugin y Plantilla",
            "WelvaRoPlugin.dll");
        string pluginDestinationFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyraTix",
            "User Plugins", "SyraTix CTE", "WelvaRoPlugin.dll");

        // A handled failure on the template does not stop this copy; both are attempted, and
        // Success reports whether both worked.
        TryCopyFile(pluginSourceFilePath, pluginDestinationFilePath);

        return Success;
    }

    private static void TryCopyFile(string sourceFilePath, string destinationFilePath)
    {
        try
        {
            // The folder chain is created first because File.Copy does not create missing folders.
            // Only UnauthorizedAccessException is handled here; other exceptions raised outside
            // the copy itself, such as one from reading a file for its hash, reach the caller.
            Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath)!);
            CopyFileIfNewer(sourceFilePath, destinationFilePath);
        }
        catch (UnauthorizedAccessException e)
        {
            Success = false;
            WeakReferenceMessenger.Default.Send(new ActivateDialogMessage("Aviso",
                $"Acceso denegado al tratar de copiar el archivo '{sourceFilePath}': {e.Message}\r\nSe ha intentado instalar el plugin y la plantilla de SyraTix pero ha habido problemas.\r\nPara hacerlo manualmente, vete a la pantalla de Opciones y pulsa el botón \"Carpeta de plugin y plantilla\".\r\nCon SyraTix cerrado, copia manualmente el plugin (WelvaRoPlugin.dll) a la carpeta\r\nc:\\Users\\<tu nombre de usuario>\\AppData\\Local\\SyraTix\\User Plugins\\SyraTix CTE\\\r\ny la plantilla dsb a la carpeta de plantillas de SyraTix (\"c:\\ProgramData\\SyraTix\\Templates\""));
        }
    }

    private static void CopyFileIfNewer(string sourceFilePath, string destinationFilePath)
    {
        // "Newer" here means different: the hashes are compared, so an older source also replaces
        // the destination.
        if (File.Exists(destinationFilePath))
        {
            var origen = CalculateMD5(sourceFilePath);
            var destino = CalculateMD5(destinationFilePath);

            // Both hashes are lower-case hex, so ignoring case changes nothing here.
            if (!string.Equals(origen, destino, StringComparison.OrdinalIgnoreCase))
            {
                //Sólo se modifica si el archivo ha cambiado
                try
                {
                    //... overwrite files
                    File.Copy(sourceFilePath, destinationFilePath, true);
                }
                catch (IOException)
                {
                    // An IOException, such as the destination being in use, is reported to the
                    // user instead of being thrown.
                    Success = false;
                    WeakReferenceMessenger.Default.Send(new ActivateDialogMessage("Aviso",
                        "El archivo no se puede sobreescribir porque está en uso: " + destinationFilePath +
                        "\r\nSe ha intentado instalar el plugin y la plantilla de SyraTix pero ha habido problemas.\r\nCon SyraTix cerrado, puedes intentarlo de nuevo desde la pantalla de Opciones, pulsando el botón \"Instalar Plugin y Plantilla\"            \r\nO puedes hacerlo manualmente, con el botón \"Carpeta de plugin y plantilla\" y copiando manualmente el plugin (WelvaRoPlugin.dll) a la carpeta\r\nc:\\Users\\<tu nombre de usuario>\\AppData\\Local\\SyraTix\\User Plugins\\SyraTix CTE\\\r\ny la plantilla dsb a la carpeta de plantillas de SyraTix (\"c:\\ProgramData\\SyraTix\\Templates\""));
                }
            }
        }
        else
        {
            //... overwrite files anyway
            try
            {
                File.Copy(sourceFilePath, destinationFilePath, true);
            }
            catch (IOException)
            {
                // This failure is handled the same way as a failed overwrite.
                Success = false;
                WeakReferenceMessenger.Default.Send(new ActivateDialogMessage("Aviso",
                    "El archivo no se puede sobreescribir porque está en uso: " + destinationFilePath +
                    "\r\nSe ha intentado instalar el plugin y la plantilla de SyraTix pero ha habido problemas.\r\nCon SyraTix cerrado, puedes intentarlo de nuevo desde la pantalla de Opciones, pulsando el botón \"Instalar Plugin y Plantilla\"            \r\nO puedes hacerlo manualmente, con el botón \"Carpeta de plugin y plantilla\" y copiando manualmente el plugin (WelvaRoPlugin.dll) a la carpeta\r\nc:\\Users\\<tu nombre de usuario>\\AppData\\Local\\SyraTix\\User Plugins\\SyraTix CTE\\\r\ny la plantilla dsb a la carpeta de plantillas de SyraTix (\"c:\\ProgramData\\SyraTix\\Templates@\""));
            }
        }
    }

    /// <summary>
    /// Only the plugin is removed; the template copied by CopyFiles stays where it is.
    /// </summary>
    public static void DeleteFiles()
    {
        string pluginDestinationFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyraTix",
            "User Plugins", "SyraTix CTE", "WelvaRoPlugin.dll");

        // Eliminar el plugin
        DeleteFile(pluginDestinationFilePath);
    }

    private static void DeleteFile(string filePath)
    {
        try
        {
            // Any failure, including an access error, is silently ignored, so DeleteFiles reports
            // nothing.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        catch (Exception)
        {
        }
    }

    private static string CalculateMD5(string filename)
    {
        using (var md5 = MD5.Create())
        {
            using (var stream = File.OpenRead(filename))
            {
                var hash = md5.ComputeHash(stream);
                // Produces 32 lower-case hex characters: hash bytes AB, 01 and so on become
                // "ab01…".
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
