/*
 * A folder tree node: name, full path and child nodes of the same type.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class BrowseData
    {
        public List<BrowseData> browseData;
        public string folderName;
        public string fullPath;
    }
}
