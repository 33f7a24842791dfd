namespace TMMsgMsg
{
    public class ConfigureArchivingDataSourceResponse
    {
        public GenericResp errorResp;
        public CvEntitiesMsg.ClientEntity dataSource;
        public ArchiverFileServer fileServer;
    }
}
