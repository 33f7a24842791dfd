/*
 * Asks for named preferences of listed users in a view, with paging, showDefault beside
 * showDefaultFieldSpecified, and a SiteMode taken from the message namespace rather than this one.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class GetUserPreferenceReq
    {
        public PagingConfig pagingConfig;
        public List<string> prefNames;
        public bool showDefault;
        public bool showDefaultFieldSpecified;
        public global::DM2ContentIndexingMsg.SiteMode siteMode;
        public List<string> userGUIDs;
        public string viewName;
    }
}
