/*
 * Copies files between folders, skipping any copy whose destination is already at least as recent
 * as its source.
 */
using System;
using System.IO;

namespace WelvaRo.Helpers
{
    internal static class FileManipulation
    {
        /// <summary>
        /// Returns false when the source folder or any listed file is missing, and true otherwise.
        /// Files copied before a missing one stay copied.
        /// </summary>
        internal static bool CopyFiles(string sourceFolder, string destinationFolder, params string[] files)
        {
            if (!Directory.Exists(sourceFolder))
            {
                Console.WriteLine("Source folder does not exist.");
                return false;
            }
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            // With no names given, every file directly inside sourceFolder is copied, but
            // subfolders are not.
            if (files.Length == 0)
            {
                files = Directory.GetFiles(sourceFolder);
            }
            else
            {
                // Rewrites the params array in place, so an array passed by the caller holds full
                // paths afterwards.
                for (int i = 0; i < files.Length; i++)
                {
                    files[i] = Path.Combine(sourceFolder, files[i]);
                }
            }
               
            
            foreach (string filePath in files)
            {
                if (!File.Exists(filePath))
                    return false;

                string fileName = Path.GetFileName(filePath);
                string destinationPath = Path.Combine(destinationFolder, fileName);

                if (File.Exists(destinationPath))
                {
                    DateTime modificationTimeSource = File.GetLastWriteTime(filePath);
                    DateTime modificationTimeDestiny = File.GetLastWriteTime(destinationPath);

                    // With equal timestamps the destination is left untouched.
                    if (modificationTimeSource > modificationTimeDestiny)
                    {
                        File.Copy(filePath, destinationPath, true);
                    }
                }
                else
                {
                    File.Copy(filePath, destinationPath);
                }
            }
            return true;
        }
    }
}
