/*
 * File helpers that copy a file under a new extension or rename it within its folder, checking
 * first that the source exists and raising exceptions whose messages come from the embedded
 * resource service.
 */
using System;
using System.IO;

namespace FENLARIA.Utils;
public static class FileHelpers
{
    /// <summary>
    /// Returns the path of the copy; for example docs/report.txt with "pdf" gives docs/report.pdf,
    /// and with overwrite true an existing file there is replaced.
    /// </summary>
    public static string CopyWithNewExtension(string sourcePath, string newExtension, bool overwrite = true)
    {
        // Validate input
        if (string.IsNullOrWhiteSpace(sourcePath))
            throw new ArgumentException(SL.ResourceEmbeddedSrv.Instance.GetResource("Source path cannot be null or empty."), nameof(sourcePath));
        
        if (!File.Exists(sourcePath))
            throw new FileNotFoundException(SL.ResourceEmbeddedSrv.Instance.GetResource("Source file not found."), sourcePath);

        // Add dot to extension if not present
        if (!newExtension.StartsWith("."))
            newExtension = "." + newExtension;

        // Generate new file path
        string newPath = Path.ChangeExtension(sourcePath, newExtension);

        // Copy file with new extension
        File.Copy(sourcePath, newPath, overwrite);

        return newPath;
    }
    public static void RenameFile(string oldFilePath, string newFileName)
    {
        if (!File.Exists(oldFilePath))
            throw new FileNotFoundException(SL.ResourceEmbeddedSrv.Instance.GetResource("Source file not found."), oldFilePath);

        string dirName = Path.GetDirectoryName(oldFilePath)!;
        string newFilePath = Path.Combine(dirName, newFileName);

        // A case-insensitive match of the full paths means the name is unchanged, so nothing is
        // moved.
        if (string.Equals(Path.GetFullPath(oldFilePath), Path.GetFullPath(newFilePath), StringComparison.OrdinalIgnoreCase))
            return;

        // An existing file at the target is deleted first because File.Move fails when the
        // destination exists.
        if (File.Exists(newFilePath))
            File.Delete(newFilePath); // виддаляємо старий файл під ім'ям newFileName, щоб не було помилки при перейменуванні

        File.Move(oldFilePath, newFilePath);
    }
}
