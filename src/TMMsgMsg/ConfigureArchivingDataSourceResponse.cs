/*
 * Archiving setup result: an error reply, the data source client and its file server.
 */
namespace TMMsgMsg
{
    public class ConfigureArchivingDataSourceResponse
    {
        public AppMsg.GenericResp errorResp;
        public CvEntitiesMsg.ClientEntity dataSource;
        public ArchiverFileServer fileServer;
    }
}
