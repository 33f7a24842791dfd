/*
 * Plain data holders for a tag history entry: user, tag GUIDs, time and operation. The display
 * subclass adds a user name, Unix time, tag name and tag objects.
 */
using System;
using System.Collections.Generic;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.tags
{
    public class TagUserHistory
    {
        public string userGuid;
        public List<string> tagGuid;
        public DateTime timeStamp;
        public string operationType;
    }
    public class TagUserHistoryDisplay : TagUserHistory
    {
        public string userName;
        public long unixTimeStamp;
        public string tagName;
        public List<DM2ContentIndexingMsg.Tag> tags;
    }
}
