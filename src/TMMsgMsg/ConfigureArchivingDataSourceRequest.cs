/*
 * Archiving setup request: a data source id, indexing server and source.
 */
namespace TMMsgMsg
{
    public class ConfigureArchivingDataSourceRequest
    {
        public int flaDataSourceID;
        public CvEntitiesMsg.ClientEntity indexingServer;
        public ArchiverDataSource dataSource;
    }
}
