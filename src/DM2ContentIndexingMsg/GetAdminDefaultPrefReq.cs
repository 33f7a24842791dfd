/*
 * Requests preference names for a site mode, with a custom flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetAdminDefaultPrefReq
    {
        public bool isCustom;
        public List<string> prefNames;
        public SiteMode siteMode;
    }
}
