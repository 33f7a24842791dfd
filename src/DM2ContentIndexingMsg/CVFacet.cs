/*
 * A named facet with an id, friendly name, total count, value type and its bins.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVFacet
    {
        public List<CVFacetBin> bins;
        public long count;
        public string friendlyName;
        public string ID;
        public string name;
        public ValueType valType;
    }
}
