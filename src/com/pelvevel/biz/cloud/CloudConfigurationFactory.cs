using System.Linq;
using com.pelvevel.biz.common;

namespace com.pelvevel.biz.cloud
{
    // Chooses the configuration class of a cloud: a pool, a high-availability cluster, a legacy analytics server, or else an index server.
    public class CloudConfigurationFactory
    {
        public static ICloudConfiguration GetInstance(AppMsg.CloudInfo cloudInfo)
        {
            switch (cloudInfo.type)
            {
                case AppMsg.CloudServerType.CV_SERVERTYPE_ANALYTICS_INDEX_POOL:
                    return new SolrCloudConfiguration(cloudInfo.type);
                case AppMsg.CloudServerType.CV_SERVERTYPE_HAC_CLUSTER:
                    return new HACClusterConfiguration(cloudInfo.type);
                case AppMsg.CloudServerType.EXTERNAL:
                    return new ExternalCloudConfiguration(cloudInfo.type);
                default:
                    return new IndexServerCloudConfiguration(cloudInfo.type);
            }
        }

        // The roles of an existing cloud: a pool's (which takes none), any other cloud's as an index server's.
        public static ICloudConfiguration GetInstance(AppMsg.RoleOperation roleOperation)
        {
            return GetInstance(new AppMsg.CloudInfo
            {
                type = AnalyticsEngineImpl.GetServers(roleOperation.cloudId)?.Any(s => s.serverType == AppMsg.CloudServerType.e_SolrServerTypePoolManagedByFramework) == true ?
                    AppMsg.CloudServerType.CV_SERVERTYPE_ANALYTICS_INDEX_POOL : AppMsg.CloudServerType.CV_SERVERTYPE_ANALYTICS_INDEX_SERVER
            });
        }
    }
}
