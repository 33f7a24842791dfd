/*
 * Facet of a request or reply: name, kind, count, offset, string, date and range buckets, and
 * advanced options with sub-facets.
 */
using System.Collections.Generic;

namespace databrowseMsg
{
    public class FacetInfo
    {
        public string name;
        public FacetIdentity identity;
        public int count, offset;
        public List<StringParameter> stringParameter;
        public List<DateParameter> dateParameter;
        public List<RangeParameter> rangeParameter;
        public FacetInfoAdvOptions advOptions;
    }
}
