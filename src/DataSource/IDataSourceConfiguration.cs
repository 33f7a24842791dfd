/*
 * Defines a contract to create, update and delete data sources for a user id. Delete takes a force
 * flag and extra name-value properties and returns an ErrorInfo.
 */
using System.Collections.Generic;
namespace com.pelvevel.biz.DataSource
{
    using global::com.pelvevel.biz.indexing.datacontract;
    public interface IDataSourceConfiguration
    {
        CollectionResp CreateDataSource(CollectionReq createCollectionReq, int userId);
        CollectionResp UpdateDataSource(DM2ContentIndexingMsg.CreateDataSourceReq updateReq, int userId);
        ErrorInfo DeleteDataSource(int userId, int datasourceId, int coreId, bool forceDelete, List<NameValuePair> property);
    }
}
