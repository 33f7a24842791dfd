/*
 * Facet requests and statistics requests gathered in one message.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class FacetRequests
    {
        public List<FacetInfo> facetRequest;
        public List<StatsInfo> statsRequest;
    }
}
