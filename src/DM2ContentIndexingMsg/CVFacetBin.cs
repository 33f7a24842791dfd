/*
 * One facet bin: its facet id, names, count, comparison operator and the values it covers.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVFacetBin
    {
        public CVComparisonOperator comparisonOp;
        public long count;
        public string facetID;
        public string friendlyName;
        public string name;
        public List<string> vals;
    }
}
