/*
 * Gathers preference names, user GUIDs, a SiteMode, a view name and two bools, plus a PagingConfig
 * for limit, offset and sort.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetUserPreferenceReq
    {
        public PagingConfig pagingConfig;
        public List<string> prefNames;
        public bool showDefault;
        public bool showDefaultFieldSpecified;
        public SiteMode siteMode;
        public List<string> userGUIDs;
        public string viewName;
    }
}
