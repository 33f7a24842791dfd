/*
 * Wraps one client group entity held as zookerEntity.
 */
namespace AppMsg
{
    public class SolrCloudPoolInfo
    {
        public CvEntitiesMsg.ClientGroupEntity zookerEntity;
    }
}
