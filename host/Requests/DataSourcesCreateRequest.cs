using com.pelvevel.biz.indexing.internaldc;
using DM2ContentIndexingMsg;

namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the data-source creations that take a collection request (CreateCloudDatasource) or answer an error by reference (CreateDataSourceWrap).</summary>
    public class DataSourcesCreateRequest
    {
        public CreateDataSourceReq req;
        public CollectionInternalReq collectionInternalReq;
        public Error respError;
    }
}
