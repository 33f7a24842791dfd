/*
 * Stores one status line per export token in a text file inside a per-token folder under the
 * restore folder's DataCubeExport directory, and also creates and deletes those folders. The
 * single shared instance maps each token to its folder with GetTokenDirectory, which rejects
 * tokens that resolve outside the export directory. Reads and writes first poll every two seconds
 * until the status file can be opened exclusively. Once the path is resolved, failures while
 * reading or writing are logged rather than thrown, so a failed read returns null.
 */
using System;
using System.IO;
using System.Threading;
using DM2Lib;
using DM2WebLib;
using DM2WebLib.clientmgr;
using DM2WebLib.Utils;

namespace com.pelvevel.biz.sea.ExportHandler
{
    class ExportStatusHandler
    {
        public static string EntityName = "DatacubeExport";
        /// <summary>
        /// The constructor is private, so the export path is computed once, when this instance is
        /// created.
        /// </summary>
        public static readonly ExportStatusHandler _instance = new ExportStatusHandler();
        private string exportParentPath;
        private ExportStatusHandler()
        {
            string restoreFolderPath = dmConf.getRestoreFolderPath();
            exportParentPath = Path.Combine(restoreFolderPath, "DataCubeExport");
        }
        private string GetTokenDirectory(string token)
        {
            string dir = Path.Combine(exportParentPath, token);
            // The trailing separator forces a whole-folder match: with base
            // "C:\r\DataCubeExport\", the token "..\DataCubeExport2" resolves to
            // "C:\r\DataCubeExport2" and is rejected. A token that resolves to the export folder
            // itself also fails the check, because that path lacks the final separator.
            string basePath = Path.GetFullPath(exportParentPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(dir).StartsWith(basePath, StringComparison.Ordinal))
            {
                throw new ArgumentException("Token does not name a folder inside the export folder.", nameof(token));
            }
            return dir;
        }
        public void deleteFile(string token)
        {
            // This is a recursive delete, so the status file and any exported files go with the
            // folder.
            Directory.Delete(GetTokenDirectory(token), true);
        }
        public string getDownloadPath(string token)
        {
            Directory.CreateDirectory(GetTokenDirectory(token));
            // The returned path ends in a directory separator so callers can append a file name directly.
            return Path.Combine(exportParentPath, token + Path.DirectorySeparatorChar);
        }

        private bool IsFileLocked(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return false;
            }
        
            var file = new FileInfo(fileName);
            FileStream stream = null;
        
            try
            {
                // The open succeeds only when no other handle has the file open, and any exception
                // here counts as locked.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (Exception)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        
            //file is not locked
            return false;
        }
        public string readFileToCache(string token)
        {
            String methodName = "ExportStatusHandler:readFileToCache";
            string status = null;
            string dir = GetTokenDirectory(token);
            StreamReader sr = null;
            try
            {
                string filePath = Path.Combine(dir, "DCExportStatus.txt");
                // There is no upper limit on the wait, and a missing file counts as unlocked.
                while (IsFileLocked(filePath))
                {
                    Thread.Sleep(2000);
                }

                if (File.Exists(filePath))
                {
                    sr = new StreamReader(Path.Combine(dir, "DCExportStatus.txt"));
                    // Only the first line is returned, matching the single line that writeToFile
                    // writes.
                    status = sr.ReadLine();
                }
                
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }

            return status;
           
        }
        public void writeToFile(string token, string status)
        {
            String dirPath = GetTokenDirectory(token);
            Directory.CreateDirectory(dirPath);
            String methodName = "ExportStatusHandler:writeToFile";
            try
            {
                string filepath = Path.Combine(dirPath, "DCExportStatus.txt");
                while (IsFileLocked(filepath))
                {
                    Thread.Sleep(2000);
                }

                // Opening with a path truncates the file, so only the latest status is kept.
                StreamWriter sw = new StreamWriter(filepath);
                sw.WriteLine(status);
                sw.Close();
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
        }

        /// <summary>
        /// Unlike getDownloadPath, this path has no trailing separator.
        /// </summary>
        public string GetExportParentPath()
        {
            return exportParentPath;
        }

    }
}
