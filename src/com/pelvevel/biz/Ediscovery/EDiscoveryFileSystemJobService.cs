using com.pelvevel.biz.sea.DCubeDataContract;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Crawl jobs of file system data sources; BrowseFSClient is answered by whoever browses the client's file system.
    /// </summary>
    internal class EDiscoveryFileSystemJobService : EDiscoveryJobService
    {
        public event BrowseFSClientEventHandler BrowseFSClient;

        public EDiscoveryFileSystemJobService(DataSourceInfo datasource, CvEntitiesMsg.UserEntity currentUser, int localeId)
            : base(datasource, currentUser, localeId)
        {
        }
    }
}
