/*
 * Wraps System.IO calls so that copy, move and delete report success as a bool, while reads,
 * writes, metadata, path helpers and hashing pass straight through. CopyFile, MoveFile and Delete
 * run inside Try, which turns any exception into one debug log line and false. TryDelete checks
 * existence before Delete, and DeleteFileList calls TryDelete for each path. The pass-through
 * methods do not catch, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    /// <summary>
    /// File operations of the web back end over System.IO. The bool-returning operations log a
    /// failure and return false instead of throwing.
    /// </summary>
    public static class CVFile
    {
        private const string Source = "CVFile";

        public static bool Exists(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static bool CopyFile(string source, string destination, bool overwrite = false, bool createDestinationFolder = false)
        {
            return Try("CopyFile", source, () =>
            {
                // GetFullPath comes first because a bare name such as out.txt has an empty folder
                // part, which CreateDirectory rejects; a failure here also ends as false.
                if (createDestinationFolder)
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destination)));
                File.Copy(source, destination, overwrite);
            });
        }

        public static bool MoveFile(string source, string destination, bool overwrite = false)
        {
            return Try("MoveFile", source, () => File.Move(source, destination, overwrite));
        }

        /// <summary>Deletes the file; a missing file counts as deleted.</summary>
        public static bool Delete(string path)
        {
            return Try("Delete", path, () => File.Delete(path));
        }

        public static bool TryDelete(string path)
        {
            // Exists goes first, so a missing, null or empty path returns false here, whereas
            // Delete alone returns true for a missing file.
            return Exists(path) && Delete(path);
        }

        public static void DeleteFileList(IEnumerable<string> paths)
        {
            // Results are dropped; TryDelete catches its own failures, so one bad path does not
            // stop the rest.
            foreach (string path in paths)
                TryDelete(path);
        }

        /// <summary>
        /// Catches every Exception type, so argument errors on a bad path also become false; only
        /// e.Message is logged.
        /// </summary>
        private static bool Try(string operation, string path, System.Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl(Source, 1, "{0} of [{1}] failed: {2}", operation, path, e.Message);
                return false;
            }
        }

        public static long GetFileLength(string path)
        {
            return new FileInfo(path).Length;
        }

        public static DateTime GetLastWriteTimeUtc(string path)
        {
            // For a missing file this returns a fixed earliest time instead of throwing, so check
            // Exists where that matters.
            return File.GetLastWriteTimeUtc(path);
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public static byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        public static void WriteAllText(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share = FileShare.None)
        {
            // The caller owns the stream and must dispose it; with the default FileShare.None,
            // other opens of the file fail until then.
            return new FileStream(path, mode, access, share);
        }

        /// <summary>The absolute path; with createParent, its folder is created where missing.</summary>
        public static string GetFullPath(string path, bool createParent)
        {
            string fullPath = Path.GetFullPath(path);
            if (createParent)
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            return fullPath;
        }

        /// <summary>
        /// The folder of the path; with recursive, the nearest ancestor folder that exists. The result
        /// ends with a separator only where addDirSeparatorAtEnd asks for it.
        /// </summary>
        public static string GetParentDirectory(string path, bool recursive = false, bool addDirSeparatorAtEnd = false)
        {
            // On Windows, the trim makes C:\a\b\ yield C:\a; without it GetDirectoryName would
            // return C:\a\b.
            string parent = Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // Climbs one level per pass: for C:\a\b\c.txt with only C:\a present, it returns C:\a;
            // at a root GetDirectoryName gives null and the loop stops.
            while (recursive && !string.IsNullOrEmpty(parent) && !Directory.Exists(parent))
                parent = Path.GetDirectoryName(parent);
            if (string.IsNullOrEmpty(parent))
                return parent;
            // A root keeps its separator, so C:\a gives C:\, trimmed to C:; addDirSeparatorAtEnd
            // puts it back.
            parent = parent.TrimEnd(Path.DirectorySeparatorChar);
            return addDirSeparatorAtEnd ? parent + Path.DirectorySeparatorChar : parent;
        }

        /// <summary>The parts of the path; null where mustExist and the file is missing.</summary>
        public static CVFileInfo GetFileInfo(string path, bool mustExist, bool withLength)
        {
            if (string.IsNullOrEmpty(path) || (mustExist && !File.Exists(path)))
                return null;
            // Directory comes from the full path, so a relative a.txt reports the current folder;
            // Length 0 can mean withLength was false.
            return new CVFileInfo
            {
                Directory = Path.GetDirectoryName(Path.GetFullPath(path)),
                FileName = Path.GetFileName(path),
                Extension = Path.GetExtension(path),
                Length = withLength ? new FileInfo(path).Length : 0
            };
        }

        public static string GetMD5Hash(string path)
        {
            // Hashes from a stream; the 16-byte digest becomes 32 hex characters, lowered because
            // ToHexString writes uppercase.
            using (FileStream stream = File.OpenRead(path))
            using (MD5 md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(stream)).ToLowerInvariant();
        }

        public static bool IsReparsePointAttributeSet(string path)
        {
            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }
    }
}
