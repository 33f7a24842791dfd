/*
 * Forms a tree of folders: each node's browseData list holds its children, and the path, size and
 * modification time are all kept as strings.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class BrowseData
    {
        public List<BrowseData> browseData;
        public string folderName;
        public string fullPath;
        public string modificationTime;
        public string path;
        public string size;
    }
}
