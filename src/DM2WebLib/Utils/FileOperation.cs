using System;
using System.IO;
using System.Linq;

namespace DM2WebLib.Utils
{
    public static class FileOperation
    {
        /// <summary>
        /// The name with each character no file name may hold replaced; with trimDots, leading and
        /// trailing dots and spaces (which Windows drops) go as well.
        /// </summary>
        public static string RemoveInvalidFileNameCharacter(string name, char replacement, bool trimDots = false)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            string cleaned = new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? replacement : c).ToArray());
            return trimDots ? cleaned.Trim('.', ' ') : cleaned;
        }

        /// <summary>Deletes the file; true where it is gone afterwards.</summary>
        public static bool DeleteFile(string path)
        {
            return string.IsNullOrEmpty(path) || !File.Exists(path) || CVFile.Delete(path);
        }
    }
}
