using System.Collections.Generic;

namespace databrowseMsg
{
    public class StringParameter
    {
        public string name;
        public int count, minCount;
        public bool selected;
        public List<FacetInfo> subFacets;
    }
}
