/*
 * Groups a CIServer list, a search parameter string and the SearchAndUpdateFields to apply.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchAndUpdateReq
    {
        public List<CIServer> ciServers;
        public string searchParams;
        public SearchAndUpdateFields updateFields;
    }
}
