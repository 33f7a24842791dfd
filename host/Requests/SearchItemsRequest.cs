using System.Collections.Generic;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the SearchImpl item and mailbox lookups and FetchLatestBackupMetadata.</summary>
    public class SearchItemsRequest
    {
        public List<int> subclientIds;
        public string userGuid;
        public CVSearchGroup group;
        public List<string> fields;
        public int start;
        public int count;
        public int appId;
        public List<string> turboGuids;
        public int cloudId;
        public uint rowCount;
    }
}
