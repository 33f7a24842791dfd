using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SearchFacetResults
    {
        public List<global::DM2ContentIndexingDataContract.FacetInfo> facetResult;
        public List<global::databrowseMsg.StatsInfo> statsResult;
    }
}
