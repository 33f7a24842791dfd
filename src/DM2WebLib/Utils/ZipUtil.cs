using System;
using System.IO;
using System.IO.Compression;
using CvDotNetCoreStub;
using SevenZip;

namespace DM2WebLib.Utils
{
    /// <summary>Archives of exported and downloaded files, written in the zip format.</summary>
    public static class ZipUtil
    {
        /// <summary>
        /// Puts the files, each under its file name, into a new archive, or into the existing one
        /// with appendTozip; an existing archive is replaced only with overwrite.
        /// </summary>
        public static void CreateZip(string[] files, string zipPath, CvDotNetCoreStub.CompressionLevel level, CompressionMethod method,
            bool overwrite, bool appendTozip)
        {
            bool exists = File.Exists(zipPath);
            if (exists && !appendTozip)
            {
                if (!overwrite)
                    throw new IOException("Archive already exists: " + zipPath);
                File.Delete(zipPath);
                exists = false;
            }
            using (ZipArchive zip = ZipFile.Open(zipPath, exists ? ZipArchiveMode.Update : ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    string entryName = Path.GetFileName(file);
                    zip.GetEntry(entryName)?.Delete();
                    zip.CreateEntryFromFile(file, entryName, System.IO.Compression.CompressionLevel.Fastest);
                }
            }
        }

        /// <summary>Extracts the archive into the folder; false, logged, where that fails.</summary>
        public static bool ExtractTo(string archivePath, string destinationPath)
        {
            try
            {
                Directory.CreateDirectory(destinationPath);
                using (FileStream stream = File.OpenRead(archivePath))
                using (SevenZipExtractor extractor = new SevenZipExtractor(stream))
                    extractor.ExtractArchive(destinationPath);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("ZipUtil:ExtractTo", e);
                return false;
            }
        }
    }
}
