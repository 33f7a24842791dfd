using System;

namespace DM2WebLib.Utils
{
    /// <summary>Paths of a client with its own separator ('\' for Windows clients, '/' for Unix ones).</summary>
    public class PathImpl
    {
        public PathImpl(string delimiter)
        {
            PathSeparator = string.IsNullOrEmpty(delimiter) ? "\\" : delimiter;
        }

        public string PathSeparator { get; private set; }

        /// <summary>The path with both separators turned into this client's, repeated separators kept.</summary>
        public string FormatPath(string path)
        {
            return path == null ? null : path.Replace("\\", PathSeparator).Replace("/", PathSeparator);
        }

        /// <summary>The parts joined by exactly one separator; empty parts are skipped.</summary>
        public string CombinePath(params string[] parts)
        {
            string combined = null;
            foreach (string part in parts)
            {
                if (string.IsNullOrEmpty(part))
                    continue;
                string formatted = FormatPath(part);
                combined = combined == null ? formatted
                    : combined.TrimEnd(PathSeparator.ToCharArray()) + PathSeparator + formatted.TrimStart(PathSeparator.ToCharArray());
            }
            return combined ?? string.Empty;
        }

        /// <summary>The folder part of the path, without a trailing separator; null for a path without a folder.</summary>
        public string GetDirectoryName(string path)
        {
            string formatted = FormatPath(path);
            int at = formatted == null ? -1 : formatted.TrimEnd(PathSeparator.ToCharArray()).LastIndexOf(PathSeparator, StringComparison.Ordinal);
            return at < 0 ? null : at == 0 ? PathSeparator : formatted.Substring(0, at);
        }

        public string GetFileName(string path)
        {
            string formatted = FormatPath(path);
            if (formatted == null)
                return null;
            string trimmed = formatted.TrimEnd(PathSeparator.ToCharArray());
            return trimmed.Substring(trimmed.LastIndexOf(PathSeparator, StringComparison.Ordinal) + 1);
        }
    }
}
