using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVQueryFacet
    {
        public IRBooleanOperator binOp;
        public CVFacet facet;
        public CVOrderingStyle resultOrdering;
    }
}
