/*
 * Holds an ID, an engine ID, the ordering applied and a list of response facets.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVXformedSearchResp
    {
        public CVOrderingStyle appliedOrdering;
        public string engineID;
        public List<CVResponseFacet> facets;
        public string ID;
    }
}
