/*
 * Advanced options of a facet, holding the facets nested beneath it.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class FacetInfoAdvOptions
    {
        public List<FacetInfo> subFacets;
    }
}
