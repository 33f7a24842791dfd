using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the SearchImpl browse calls (BrowseClients, BrowseFolderData, BrowseFolders, GetFolders, GetDataForFolder).</summary>
    public class SearchBrowseRequest
    {
        public string subClient;
        public BrowseEntityType type;
        public string rootFolder;
        public string userName;
        public int siteMode;
        public List<string> languages;
        public string delegateName;
        public int start;
        public int rows;
    }
}
