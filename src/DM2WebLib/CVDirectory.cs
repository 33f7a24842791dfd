using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DM2WebLib.Utils;

namespace DM2WebLib
{
    /// <summary>Folder operations of the web back end over System.IO.</summary>
    public static class CVDirectory
    {
        public static bool Exists(string path)
        {
            return !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static void Delete(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        /// <summary>Deletes the folder and what it holds; returns false where that fails.</summary>
        public static bool TryDelete(string path)
        {
            try
            {
                if (Exists(path))
                    Directory.Delete(path, true);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("CVDirectory", 1, "Delete of [{0}] failed: {1}", path, e.Message);
                return false;
            }
        }

        public static List<string> GetFiles(string path, string searchPattern = "*")
        {
            return Directory.GetFiles(path, searchPattern).ToList();
        }

        public static IEnumerable<string> GetAllFiles(string path, bool recursive)
        {
            return Directory.EnumerateFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public static List<string> GetDirectories(string path)
        {
            // A share path \\host\share is the folder the share stand-in reads; its folders keep the share path.
            if (path.StartsWith(@"\\"))
                return Directory.GetDirectories(UnManagedWrappers.NetworkConnection.LocalFolder(path)).Select(d => path.TrimEnd('\\') + @"\" + Path.GetFileName(d)).ToList();
            return Directory.GetDirectories(path).ToList();
        }
    }
}
