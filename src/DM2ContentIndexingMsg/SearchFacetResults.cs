/*
 * Holds facet and stats result lists of databrowseMsg FacetInfo and StatsInfo types.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchFacetResults
    {
        public List<global::databrowseMsg.FacetInfo> facetResult;
        public List<global::databrowseMsg.StatsInfo> statsResult;
    }
}
