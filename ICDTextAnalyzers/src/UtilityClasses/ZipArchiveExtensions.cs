/*
 * Extends ZipArchive with an extraction that can overwrite existing files; when overwrite is
 * false, it defers to the framework's ExtractToDirectory.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace UtilityClasses
{
  using static System.IO.Compression.ZipFileExtensions;
  public static class ZipArchiveExtensions
  {
    public static void MyExtractToDirectory(this ZipArchive archive, string destinationDirectoryName, bool overwrite)
    {
      if (!overwrite)
      {
        archive.ExtractToDirectory(destinationDirectoryName);
        return;
      }

      string destinationFullPath = Path.GetFullPath(destinationDirectoryName);
      // The trailing separator makes the prefix check below reject sibling folders; for example,
      // destination /cache would otherwise accept /cache2/x.
      if (!destinationFullPath.EndsWith(Path.DirectorySeparatorChar))
        destinationFullPath += Path.DirectorySeparatorChar;

      foreach (ZipArchiveEntry file in archive.Entries)
      {
        string completeFileName = Path.GetFullPath(Path.Combine(destinationFullPath, file.FullName));
        // An entry such as ../x resolves outside the destination and aborts the extraction with an
        // IOException, and entries already processed stay written.
        if (!completeFileName.StartsWith(destinationFullPath, StringComparison.Ordinal))
          throw new IOException("Extracting zip entry would result in a file outside the specified destination directory: " + file.FullName);

        string directory = Path.GetDirectoryName(completeFileName);

        if (!Directory.Exists(directory))
          Directory.CreateDirectory(directory);

        // Directory entries have an empty Name, so for them only the folder is created.
        if (file.Name != "")
          file.ExtractToFile(completeFileName, true);
      }
    }
  }
}
