using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetUserPreferenceReq
    {
        public PagingConfig pagingConfig;
        public SiteMode siteMode;
        public List<string> userGUIDs;
        public string viewName;
    }
}
