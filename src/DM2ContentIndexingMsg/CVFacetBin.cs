using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVFacetBin
    {
        public CVComparisonOperator comparisonOp;
        public string count;
        public string facetID;
        public string friendlyName;
        public string name;
        public string vals;
    }
}
