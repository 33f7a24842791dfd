/*
 * Asks to browse the given client ids over a window from fromTime to toTime, with site mode,
 * service type, user id and a switch to skip contents.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class BrowseClientRequest
    {
        public List<int> clientIds;
        public long fromTime;
        public long toTime;
        public bool ignoreContents;
        public SiteMode mode;
        public int serviceType;
        public string userId;
    }
}
