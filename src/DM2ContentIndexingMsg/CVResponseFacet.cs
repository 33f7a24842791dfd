/*
 * A returned facet with the ordering applied and a double score.
 */
namespace DM2ContentIndexingMsg
{
    public class CVResponseFacet
    {
        public CVOrderingStyle appliedOrdering;
        public CVFacet facet;
        public double score;
    }
}
