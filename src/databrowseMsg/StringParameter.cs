/*
 * String facet bucket: name, display name, count, minimum count, selection and nested sub-facets.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class StringParameter
    {
        public string name, displayName;
        public int count, minCount;
        public bool selected;
        public List<FacetInfo> subFacets;
    }
}
