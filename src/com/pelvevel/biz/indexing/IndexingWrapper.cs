using System.Collections.Generic;
using System.Net;
using com.pelvevel.biz.DataSource;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.internaldc;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.sea;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;

namespace com.pelvevel.biz.indexing
{
    // Creates and deletes the collections of an index server cloud, with the data sources that index into them.
    public class IndexingWrapper
    {
        // Creates the collection on the cloud; null on success.
        public static ErrorInfo CreateCollection(CollectionInternalReq req, int userId)
        {
            const string functionName = "IndexingWrapper:CreateCollection";
            if (CloudAPI.CollectionExists(req.cloudId, req.collectionName))
            {
                return IndexingUtil.GetErrorObj(functionName, (int)DMProductErrorCode.INFO_COLLECTION_ALREADY_EXISTS,
                    string.Format("Collection [{0}] already exists in cloud [{1}]", req.collectionName, req.cloudId));
            }
            HttpUtil.HttpResp resp = CloudAPI.CreateCollection(req.cloudId, req.collectionName, req.collectionProperty);
            if (resp.statusCode == HttpStatusCode.OK)
            {
                return null;
            }
            return IndexingUtil.GetErrorObj(functionName, (int)WebFaultCode.UNABLE_TO_CREATE_CORE,
                string.Format("User [{0}] could not create collection [{1}] in cloud [{2}]: {3}", userId, req.collectionName, req.cloudId,
                    resp.exception != null ? resp.exception.Message : resp.responseString));
        }

        // Creates the data source of a role collection, and its collection, on the cloud of the request.
        public CollectionResp CreateIdxCollection(CollectionInternalReq req, int userId)
        {
            // A role collection of a source type no data source is made of (INFO, LOGSFILE): the collection alone, under its
            // own name, recorded on the cloud as CollectionHandler records the collections of the role data sources (a
            // collection that exists already, or is recorded on the cloud already, is kept where the request asks to reuse it),
            // so the cloud delete finds it.
            if (!IndexingUtil.IsValidSourceTypeInfo(req.sourceType, req.subSourceType))
            {
                if (req.additionalFlags != null && req.additionalFlags.reuseIfCloudExists && CollectionHandler.GetCollectionInfo(0, req.collectionName, null, 0, 0, req.cloudId).Count > 0)
                    return new CollectionResp();
                DM2ContentIndexingMsg.Error error = new CollectionHandler().CreateCloudCollection(new CreateCollectionReq { collectionName = req.collectionName, sourceType = req.sourceType, subsourceType = req.subSourceType,
                    attribute = (int)CollectionHandler.Attribute.IGN_SYSTEM_COLL_NAME_UPDATE, ciserver = new CIServer { cloudID = req.cloudId } }, req, userId, SEDSType.DsTypeNone).error;
                return new CollectionResp { error = error == null || error.errorCode <= 0 ? null : new ErrorInfo { errorCode = error.errorCode, errorMsg = error.errLogMessage } };
            }
            return DataSourceConfigurationFactory.GetInstance(req.cloudId, req.indexServerClientId).CreateDataSource(new CollectionReq
            {
                cloudId = req.cloudId,
                indexServerClientId = req.indexServerClientId,
                collectionName = req.collectionName,
                dataSourceName = req.dataSourceName,
                sourceType = req.sourceType,
                subSourceType = req.subSourceType,
                additionalCollectionProperty = req.datasourceProperty,
                reuseIfExists = req.additionalFlags?.reuseDataSourceIfExists ?? false
            }, userId);
        }

        // Deletes the data source and its collection; null when it went.
        public ErrorInfo DeleteIdxCollection(int userId, int datasourceId, List<datacontract.NameValuePair> cloudProperty, bool forceDelete, bool logFailure)
        {
            DM2ContentIndexingMsg.Error error = new DatasourceHandler().DeleteDatasource(userId, datasourceId, 0, forceDelete, cloudProperty);
            if (error == null || error.errorCode <= 0)
            {
                return null;
            }
            if (logFailure)
            {
                DM2WebLib.Utils.LogUtil.getLogger().DebugLvl("IndexingWrapper:DeleteIdxCollection", 1, "Deleting data source [{0}] failed: [{1}] {2}", datasourceId, error.errorCode, error.errLogMessage);
            }
            return new ErrorInfo { errorCode = error.errorCode, errorMsg = error.errLogMessage };
        }
    }
}
