/*
 * Filters by lists of preference names and view ids, with a custom flag.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class GetAdminPrefFilterReq
    {
        public bool isCustom;
        public List<string> prefsList;
        public List<string> viewIdList;
    }
}
