/*
 * Pairs a collections response with an integer total count.
 */
namespace DM2ContentIndexingMsg
{
    public class GDPRDatasourceStatsResp
    {
        public GetCollectionsResp statusResp;
        public int totalCount;
    }
}
