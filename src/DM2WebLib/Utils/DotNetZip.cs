using System;
using System.IO;
using System.IO.Compression;

namespace DM2WebLib.Utils
{
    public static class DotNetZip
    {
        /// <summary>
        /// Zips the files into a new archive, each under its file name only (or its full path without
        /// the root where fileNamesOnly is false); false, logged, where that fails.
        /// </summary>
        public static bool Create(string[] files, string zipPath, CompressionLevel level, bool fileNamesOnly)
        {
            try
            {
                using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    foreach (string file in files)
                    {
                        string entryName = fileNamesOnly ? Path.GetFileName(file) : Path.GetFullPath(file).Substring(Path.GetPathRoot(Path.GetFullPath(file)).Length);
                        zip.CreateEntryFromFile(file, entryName, level);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("DotNetZip:Create", e);
                return false;
            }
        }
    }
}
