/*
 * Requests data by a list of class names for a user GUID, site mode and ccn, with a server-refresh
 * flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class DataServiceReq
    {
        public int ccn;
        public bool ciServerRefresh;
        public List<string> className;
        public SiteMode mode;
        public string userGuid;
    }
}
