using System;
using System.Collections.Generic;
using System.Linq;
using DM2ContentIndexingMsg;

namespace DM2WebLib
{
    /// <summary>
    /// Builds a browse tree of folders from their paths. File-system paths split at '\' and '/';
    /// mail folder paths only at '\' (a mail folder name may hold '/').
    /// </summary>
    public class FolderStructure
    {
        private readonly char[] separators;
        private readonly List<BrowseData> roots = new List<BrowseData>();

        public FolderStructure(bool fileSystem)
        {
            separators = fileSystem ? new[] { '\\', '/' } : new[] { '\\' };
        }

        /// <summary>Adds the folder and its parents; under root, where given, their full paths start with it.</summary>
        public void AddFolder(string path, int count, string root)
        {
            List<BrowseData> level = roots;
            string fullPath = string.IsNullOrEmpty(root) ? string.Empty : root.TrimEnd(separators);
            foreach (string name in (path ?? string.Empty).Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                fullPath = fullPath.Length == 0 ? name : fullPath + "\\" + name;
                BrowseData node = level.FirstOrDefault(b => string.Equals(b.folderName, name, StringComparison.OrdinalIgnoreCase));
                if (node == null)
                {
                    node = new BrowseData { folderName = name, fullPath = fullPath, browseData = new List<BrowseData>() };
                    level.Add(node);
                }
                level = node.browseData;
            }
        }

        public List<BrowseData> GetBrowseData()
        {
            return roots;
        }
    }
}
