using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class BrowseData
    {
        public global::databrowseMsg.BrowseAdvancedData advancedData;
        public List<BrowseData> browseData;
        public global::databrowseMsg.BrowseItemFlags flags;
        public string folderName;
        public string fullPath;
        public string modificationTime;
        public string path;
        public string size;
    }
}
