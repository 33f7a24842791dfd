/*
 * Refinement options: engine id, request id and facets joined by one operator.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CVSearchRefinementReq
    {
        public string engineID;
        public IRBooleanOperator facetOp;
        public List<CVQueryFacet> facets;
        public string ID;
    }
}
