/*
 * Wraps the cloud information that configures a distributed cluster.
 */
namespace AppMsg
{
    public class DistributedClusterConfig
    {
        public CloudInfo cloudInfo;
    }
}
