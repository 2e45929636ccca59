/*
 * Opens and saves project IDF files through the standard file dialogs, keeping the current file
 * name and reader in the shared Global instance. Open points Global at the chosen file and creates
 * the project's result, documentation and image folders. Save lets the user pick a name, copies
 * the project's companion files to the names derived from it, signs the IDF and writes it there. A
 * project must be open before Save, because Save uses Global's reader directly.
 */
using System.IO;
using WelvaRo.Contracts.Services;
using EpNet;
using OBRAVAN;
using Microsoft.Win32;

namespace WelvaRo.Services;

public class IdfFileService : IIdfFileService
{
    private Global _global;
    private IdfReader _idf;

    public IdfFileService()
    {
        _global = Global.Instance;
    }

    public bool Open()
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.DefaultExt = ".idf";
        openFileDialog.Filter = "Idf files (*.idf)|*.idf|All files (*.*)|*.*";

        // ShowDialog returns null or false on cancel, and Global is then left as it was.
        if (openFileDialog.ShowDialog() == true)
        {
            _global.ProjectIdfFile = openFileDialog.FileName;

            _global.ProjectIdf = new IdfReader(_global.ProjectIdfFile);

            CreateFolders();

            return true;
        }

        return false;
    }

    public bool Save()
    {
        // The reader is taken before Rename changes the file name, and this same reader is later
        // saved under the new name.
        var idf = _global.ProjectIdf;

        var filenameonly = Path.GetFileName(_global.ProjectIdfFile);

        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.FileName = filenameonly;
        saveFileDialog.DefaultExt = ".idf";
        saveFileDialog.Filter = "Idf files (*.idf)|*.idf|All files (*.*)|*.*";

        if (saveFileDialog.ShowDialog() == true)
        {
            var newfilename = saveFileDialog.FileName;

            // Rename switches Global.ProjectIdfFile, so the Save call below writes to the new
            // path.
            Rename(newfilename);

            // The hash entry is reset to a fixed value first, so the old signature is never
            // present when the new one is generated.
            idf.WriteData("hash", "0", true);

            var hmac = idf.GenerateHmacSignature("SyraTix CTE", false, true);
            idf.WriteData("hash", hmac);

            idf.Save(_global.ProjectIdfFile, true);

            return true;
        }

        return false;
    }

    public void CreateFolders()
    {
        // CreateDirectory also builds missing parent folders and does nothing when a folder
        // already exists, so calling this again is harmless.
        try
        {
            // Crear las carpetas para los informes y los resultados si no existen
            System.IO.Directory.CreateDirectory(_global.ResultadosFolder);
            System.IO.Directory.CreateDirectory(_global.DocumentacionFolder);
            System.IO.Directory.CreateDirectory(_global.ImagenesFolder);
        }
        catch (Exception)
        {
            // Failures reach the caller unchanged.
            throw;
        }
    }

    private void Rename(string newFilename)
    {
        var oldfilename = _global.ProjectIdfFile;

        // Saving under the same name, ignoring case, copies nothing.
        if (!string.Equals(newFilename, oldfilename, StringComparison.OrdinalIgnoreCase))
        {
            // Every companion path is derived from Global's current project file name; this array
            // holds the paths for the old name.
            var filenames = new string[]
            {
                _global.EsoTipoFile("Terciario"),
                _global.EsoTipoFile("Residencial"),
                _global.EsoTipoFile("Qsol"),
                _global.EsoTipoFile("Demanda"),
                _global.EsoTipoFile("Referencia"),
                _global.CsvTipoFile("Terciario"),
                _global.CsvTipoFile("Residencial"),
                _global.CsvTipoFile("Qsol"),
                _global.CsvTipoFile("Demanda"),
                _global.CsvTipoFile("Referencia"),
                _global.EpdbTipoFile,
                _global.EpdbXmlTipoFile,
                _global.MedidaTipoFile,
                _global.ImagenFileWithoutExt + ".jpg",
                _global.ImagenFileWithoutExt + ".png",
                _global.PlanoFileWithoutExt + ".jpg",
                _global.PlanoFileWithoutExt + ".png",
                _global.XmlOutputFile,
                _global.PdfOutputFile
            };

            // Global's paths are read again after this switch, so the two arrays pair each old
            // file with its new counterpart by index; both lists must stay in the same order.
            _global.ProjectIdfFile = newFilename;

            var newfilenames = new string[]
            {
                _global.EsoTipoFile("Terciario"),
                _global.EsoTipoFile("Residencial"),
                _global.EsoTipoFile("Qsol"),
                _global.EsoTipoFile("Demanda"),
                _global.EsoTipoFile("Referencia"),
                _global.CsvTipoFile("Terciario"),
                _global.CsvTipoFile("Residencial"),
                _global.CsvTipoFile("Qsol"),
                _global.CsvTipoFile("Demanda"),
                _global.CsvTipoFile("Referencia"),
                _global.EpdbTipoFile,
                _global.EpdbXmlTipoFile,
                _global.MedidaTipoFile,
                _global.ImagenFileWithoutExt + ".jpg",
                _global.ImagenFileWithoutExt + ".png",
                _global.PlanoFileWithoutExt + ".jpg",
                _global.PlanoFileWithoutExt + ".png",
                _global.XmlOutputFile,
                _global.PdfOutputFile
            };

            // The folders for the new name must exist before files are copied into them.
            CreateFolders();

            for (int i = 0; i < filenames.Length; i++)
            {
                // Old files are copied, not moved; missing ones are skipped and existing targets
                // are overwritten.
                if (System.IO.File.Exists(filenames[i]))
                {
                    System.IO.File.Copy(filenames[i], newfilenames[i], true);
                }
            }
        }
    }
}
