/*
 * Holds the list of facets that a search request asks for.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class FacetRequests
    {
        public List<FacetInfo> facetRequest;
    }
}
