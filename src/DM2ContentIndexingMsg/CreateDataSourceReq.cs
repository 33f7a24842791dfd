/*
 * Combines a collection request, a core id and one data source.
 */
namespace DM2ContentIndexingMsg
{
    public class CreateDataSourceReq
    {
        public CreateCollectionReq collectionReq;
        public int coreId;
        public SEDataSource dataSource;
    }
}
