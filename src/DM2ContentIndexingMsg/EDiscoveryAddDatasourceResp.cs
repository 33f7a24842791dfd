/*
 * Wraps a collections response as its status.
 */
namespace DM2ContentIndexingMsg
{
    public class EDiscoveryAddDatasourceResp
    {
        public GetCollectionsResp statusResp;
    }
}
