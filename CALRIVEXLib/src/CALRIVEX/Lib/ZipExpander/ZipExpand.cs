using System;
using System.IO;
using System.IO.Compression;

namespace CALRIVEX.Lib.ZipExpander
{
    /// <summary>
    /// Expands a zip file into a folder.
    /// </summary>
    public class ZipExpand
    {
        /// <summary>
        /// Expands every entry of zipPath into destDir (created when missing), replacing files of
        /// the same name. Returns 0 when done and -1 on any failure.
        /// </summary>
        public int ZipfileExpand(string zipPath, string destDir)
        {
            try
            {
                Directory.CreateDirectory(destDir);
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string path = Path.Combine(destDir, entry.FullName);
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(path);
                            continue;
                        }
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
