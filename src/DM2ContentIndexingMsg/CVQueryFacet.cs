/*
 * A facet to query, with its bin operator and result ordering.
 */
namespace DM2ContentIndexingMsg
{
    public class CVQueryFacet
    {
        public IRBooleanOperator binOp;
        public CVFacet facet;
        public CVOrderingStyle resultOrdering;
    }
}
