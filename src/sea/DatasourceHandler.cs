/*
 * Creates, updates and reads search data sources, and returns errors inside the response object
 * instead of throwing them to callers. The public two-argument CreateDatasource mutates the
 * request: it fills in a missing cloud id, and for a new cloud-mode datasource it builds a
 * collection request from a fixed type mapping. The private CreateDatasource then follows one of
 * two paths. The cloud-native path hands the work to a configuration object from
 * DataSourceConfigurationFactory. The other path validates the request, resolves a core, adjusts
 * properties, writes the database row, then plays a schema, skips the engine or posts JSON to the
 * engine servlet, and finally refreshes the cache and re-reads the result through GetDataSources.
 * GetDataSources checks the user, type and edit permission, reads from the database, and adds
 * delete info, schemas, client hostname and SQL version depending on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using pelvevel.utils;
using com.pelvevel.biz.DataSource;
using com.pelvevel.biz.DataSource.util;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.indexing.datastore;
using com.pelvevel.biz.task_mgr;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebDB.sea;
using DM2WebLib;
using static DM2WebLib.HttpUtil;
using DM2WebLib.Utils;
using Newtonsoft.Json.Linq;
using SeaErrorCodes;
using Newtonsoft.Json;
using System.Collections.Specialized;
using com.pelvevel.biz.common;
using com.pelvevel.biz.DataSource.mongo;
using com.pelvevel.biz.indexing;
using com.pelvevel.biz.indexing.cvcloud;
using com.pelvevel.biz.indexing.indexoperation;
using com.pelvevel.biz.indexing.internaldc;
using com.pelvevel.biz.sea.DCubeDataContract;
using CommonMgmt = com.pelvevel.biz.indexing.indexoperation;
using com.pelvevel.biz.indexing.dc.status;

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        /// <summary>
        /// Assigned by getDataCubleClientInterface, which replaces any instance held before with a
        /// new one from the factory.
        /// </summary>
        IDataCubeClient iDatCubeClient;
        public const int PseudoClientCreationFailed = 1002;
        private const long EE_SUCCESS = 10000;
        private const long EE_FAIL_START = 10001;
        private const long EE_FAIL_END = 10999;
        private const string EE_STATUS_FIELD = "ErrorCode";

        private const string CI_STATE_FIELD = "cistate";
        private const int CI_STATE_SUCCESS = 1;
        private const int CI_STATE_FAILED = 16;
        private const int CI_STATE_ACCESS_DENIED = 18;

        /// <summary>
        /// Passes a null collection request to the full overload, so core resolution and schema
        /// play get no source or subsource types from this entry.
        /// </summary>
        public DataSourceInfo CreateDataSourceWrap(CreateDataSourceReq req, int userId, ref Error respError)
        {
            return CreateDataSourceWrap(req, null, userId, ref respError);
        }
        /// <summary>
        /// Calls the private CreateDatasource directly, so the cloud id lookup and type mapping
        /// done by the public two-argument overload are skipped. If the response is null, respError
        /// keeps its incoming value and null is returned. Otherwise the response error, possibly
        /// null, always overwrites respError, even when datasource info was also extracted.
        /// </summary>
        public DataSourceInfo CreateDataSourceWrap(CreateDataSourceReq req, CollectionInternalReq collectionInternalReq, int userId, ref Error respError)
        {
            DataSourceInfo dsInfo = null;
            GetCollectionsResp collectionResp = CreateDatasource(req, collectionInternalReq, userId);
            if (collectionResp != null)
            {
                respError = collectionResp.error;
                dsInfo = GetDataSourceInfo(collectionResp);
            }
            return dsInfo;
        }
        /// <summary>
        /// CreateCloudDatasource
        /// </summary>
        public GetCollectionsResp CreateCloudDatasource(CreateDataSourceReq req, CollectionInternalReq collectionInternalReq, int userId)
        {
            // Like CreateDataSourceWrap, this goes straight to the private overload without
            // filling in a cloud id or mapping the datasource type.
            return CreateDatasource(req, collectionInternalReq, userId);
        }

        public GetCollectionsResp CreateDatasource(CreateDataSourceReq req, int userId)
        {
            // Runs the request preparation before delegating. req is changed in place, so the
            // caller sees the filled-in cloudID after the call.
            string logMethodName = "DatasourceHandler:CreateDatasource(1)";
            CollectionInternalReq collectionInternalReq = null;
            if (req != null)
            {
                // The lookup runs only when an index server client id is positive and no cloud id
                // was given (cloudID <= 0), so an explicit cloud id always wins. If the lookup
                // returns 0 or less, cloudID keeps its original value and only a debug line
                // records the miss.
                if (req.collectionReq != null &&
                    req.collectionReq.ciserver != null &&
                    req.collectionReq.ciserver.indexServerClientId > 0 &&
                    req.collectionReq.ciserver.cloudID <= 0 //we wont populate cloud id if already specified in the req
                    )
                {
                    int cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(req.collectionReq.ciserver.indexServerClientId);
                    if (cloudId > 0)
                    {
                        LogUtil.getLogger().DebugLvl(logMethodName, 1, "Populating cloudId [{0}] for indexserverClientId [{1}]", cloudId, req.collectionReq.ciserver.indexServerClientId);
                        req.collectionReq.ciserver.cloudID = cloudId;
                    } else
                    {
                        LogUtil.getLogger().DebugLvl(logMethodName, 1, "Couldnt retrieve cloud information from indexserverClientId [{0}]", req.collectionReq.ciserver.indexServerClientId);
                    }
                }
                // datasourceId 0 marks a creation, so updates never get a collection request here.
                // IsCloudMode reads the cloud id that may have just been filled in above, so the
                // two blocks must stay in this order.
                if (req.dataSource != null &&
                    req.dataSource.datasourceId == 0 &&
                    req.collectionReq != null &&
                    req.collectionReq.ciserver != null &&
                    AnalyticsEngineImpl.IsCloudMode(req.collectionReq.ciserver.cloudID))
                {
                    //Note: We need to construct collectionRequest for cloud datasource, do this manually a tuple of (datasource type + project = Source type, datasource type + collection type = sub source type)
                    SEDSType dsType = req.dataSource.datasourceType;
                    // CLOUD_SEARCH acts as a sentinel. Any datasource type not matched by the
                    // switch keeps it and is rejected at the check below. The subsource default is
                    // overwritten for all three supported types.
                    CloudSourceType sourceType = CloudSourceType.CLOUD_SEARCH; //invalid source type for cvretrieve data sources
                    CloudSubSourceType subSourceType = CloudSubSourceType.CLOUD_RSS; //default invlaid sub source type for all data source creations

                    // Only three types map to a cloud source. DS_FILE_SYSTEM,
                    // DATA_ARCHIVES_MS365_WITH_MESSAGE and NEWS_FEEDS all use CV_CLOUD_FILES and
                    // differ only in subsource type.
                    switch (dsType)
                    {
                        case SEDSType.DS_FILE_SYSTEM:
                            sourceType = CloudSourceType.CV_CLOUD_FILES;
                            subSourceType = CloudSubSourceType.CV_MS_365;
                            break;
                        case SEDSType.DATA_ARCHIVES_MS365_WITH_MESSAGE:
                            //this is the new binary data source type, ingested via analytics engine on cv cloud
                            sourceType = CloudSourceType.CV_CLOUD_FILES;
                            subSourceType = CloudSubSourceType.CV_MS_365_BLOB;
                            break;
                        case SEDSType.NEWS_FEEDS:
                            sourceType = CloudSourceType.CV_CLOUD_FILES;
                            subSourceType = CloudSubSourceType.CV_NEWS;
                            break;
                    }
                    // Returns early with a response that holds only a DM2UNSUPPORTED_OPERATION
                    // error. For example, any other type sent to a cloud-mode engine is rejected
                    // before the private overload runs, so no database row is written.
                    if (sourceType == CloudSourceType.CLOUD_SEARCH)
                    {
                        return new GetCollectionsResp()
                        {
                            error = global::com.pelvevel.biz.common.utils.AddMsgError(
                                (int)SeaDmErrorCodes.DM2UNSUPPORTED_OPERATION,
                                string.Format("Current datasource type [{0}] not supported in cloud mode engine [{1}]",
                                    dsType, req.collectionReq.ciserver.cloudID), logMethodName)
                        };
                    }
                    // The collection request built here becomes collectionInternalReq. The private
                    // overload hands it to getCoreId and, for cloud-mode creations, uses its
                    // source and subsource types to play the default schema.
                    collectionInternalReq = IndexingUtil.GetCollectionRequest(new CollectionReq()
                    {
                        cloudId = req.collectionReq.ciserver.cloudID,
                        collectionName = req.collectionReq.collectionName,
                        dataSourceName = req.dataSource.datasourceName,
                        sourceType = sourceType,
                        subSourceType = subSourceType
                    }, null, null);
                }
            }
            // collectionInternalReq is still null when req is null, when the request is an update,
            // or when the engine is not in cloud mode.
            return CreateDatasource(req, collectionInternalReq, userId);
        }

        public void getDataCubleClientInterface(string clientType)
        {
            // The client type string decides which implementation the factory returns. The result
            // replaces the stored client.
            this.iDatCubeClient = com.pelvevel.biz.sea.DataCubeClientFactory.createAndReturnObj(clientType);
        }

        #region Create/Modify datasources
        /// <summary>
        /// CreateDatasource
        /// </summary>
        /// <param name="req">Fill datasource id with positive value for updating existing datasource</param>
        GetCollectionsResp CreateDatasource(CreateDataSourceReq req, CollectionInternalReq collectionInternalReq, int userId)
        {
            // Never throws to callers. Every exception inside the try is turned into resp.error by
            // the catch blocks at the end. The TimerLog in the using block logs how long the whole
            // operation took when it is disposed.
            GetCollectionsResp resp = new GetCollectionsResp();
            using (TimerLog tmrLog = new TimerLog(LogUtil.getLogger(), "DatasourceHandler:CreateDatasource", 1, "DataSource operation ", true))
            {
                try
                {

                    // Uses null-conditional access with default enum values, so a null req or
                    // collectionReq reaches the null check in the other branch instead of throwing
                    // here.
                    bool isCloudNative = DataSourceConfigurationUtil.IsCvCloudPermitted(
                        req?.collectionReq?.sourceType ?? default,
                        req?.collectionReq?.subsourceType ?? default);
                    if (isCloudNative)
                    {
                        LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 2,
                            "CvCloud architecture applicable for the given request");
                        int cloudId = 0;
                        int indexServerClientId = 0;
                        bool isEdit = false;
                        CollectionResp respCol = null;
                        // A positive datasourceId means edit. The cloud id is then read from the
                        // stored datasource (Item1 of the returned tuple) and indexServerClientId
                        // stays 0. A creation takes both ids from the request's ciserver.
                        if (req.dataSource.datasourceId > 0)
                        {
                            cloudId = (new dbDatasourceHandler().GetCloudId(req.dataSource.datasourceId, userId, 0)).Item1;
                            isEdit = true;
                        }
                        else
                        {
                            cloudId = req.collectionReq.ciserver.cloudID;
                            indexServerClientId = req.collectionReq.ciserver.indexServerClientId;
                        }
                        IDataSourceConfiguration objCVCloudDS = DataSourceConfigurationFactory.GetInstance(cloudId, indexServerClientId, true);
                        // An update passes the original request and user to the configuration
                        // object. A creation first converts the request into a CollectionReq.
                        if (isEdit)                 // UPDATE flow
                        {
                            respCol = objCVCloudDS.UpdateDataSource(req, userId);
                        }
                        else                        // CREATE flow
                        {
                            CollectionReq colReq = DataSourceConfigurationUtil.ConvertCreateDataSourceReqToCollectionReq(req);
                            respCol = objCVCloudDS.CreateDataSource(colReq, userId);
                        }
                        // Error handling
                        if (respCol != null)
                        {
                            // errCode is nullable. When no error object exists, null > 0 is false
                            // and nothing is copied. Only a positive code is copied, with errorMsg
                            // moved into errLogMessage.
                            int? errCode = respCol.error?.errorCode;
                            if (errCode > 0)
                            {
                                resp.error = new Error
                                {
                                    errorCode = respCol.error.errorCode,
                                    errLogMessage = respCol.error.errorMsg
                                };
                            }
                        }
                        // Collections are reloaded by the returned datasource id with summary 0,
                        // even when an error was recorded above, so the response can carry both.
                        // Any error from that reload is dropped, because only its collections are
                        // kept.
                        resp.collections = GetDataSources(userId, respCol.datasourceId, 0, 0, 0)?.collections;
                    }
                    else
                    {
                        // The checks run as an else-if chain. The first failing check sets
                        // resp.error and skips all later steps. isCore and coreId are filled by
                        // getCoreId, and isCore later decides whether DeleteOrphanCollection
                        // cleans up after a database or engine failure.
                        Error error = null;
                        int coreId = 0;
                        bool isCore = false;
                        //Validate request
                        if (req == null || req.dataSource == null)
                        {
                            resp.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)SeaDmErrorCodes.DM2EMPTY_INPUT, string.Format("Input request is empty"), "DatasourceHandler:CreateDatasource");
                        }
                        else if (userId <= 0)
                        {
                            resp.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)ErrorCode.DM2INVALID_USER,
                                string.Format("Invalid user information., userid [{0}]", userId),
                                "DatasourceHandler:CreateDatasource");
                        }
                        //Check/get core information
                        else if (!getCoreId(req, collectionInternalReq, userId, ref isCore, ref coreId, ref error))
                        {
                            resp.error = error;
                            LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 2, "Get core information returned false");
                        }
                        else if (req.dataSource.datasourceType == SEDSType.DS_NULL)
                        {
                            resp.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)SeaDmErrorCodes.DM2INVALID_DATASOURCE_TYPE, String.Format(" Input datasource type [{0}] is not valid", req.dataSource.datasourceType.ToString()), "DatasourceHandler:CreateDatasource");
                        }
                        else if (!isValidCreateRequest(req.dataSource, ref error))
                        {
                            resp.error = error;
                        }
                        else
                        {
                            dbDatasourceHandler dbDs = new dbDatasourceHandler();
                            Int32 dsId;
                            Int32 dbError = 0;
                            String dbErrorMsg = "";

                            #region add role type name to SEProperties
                            // add role type property for new datasources
                            if (req.dataSource?.datasourceId == 0 &&
                                req.dataSource?.properties?.Find(
                                    (prop) => String.Equals(prop.propertyName, "roletypename")
                                ) == null)
                            {
                                string roleTypeName = DataSourceConfigurationUtil.GetRoleTypeName(
                                    req.dataSource.datasourceType);
                                // A null role type name from the utility means nothing is added
                                // for this datasource type.
                                if (roleTypeName != null)
                                {
                                    LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 2,
                                        $"Adding roleType {roleTypeName} for data source {req.dataSource.datasourceName}");
                                    if (req.dataSource.properties == null)
                                    {
                                        req.dataSource.properties = new List<SEProperty>();
                                    }
                                    req.dataSource.properties.Add(new SEProperty()
                                    {
                                        propertyName = "roletypename",
                                        propertyNameSEA = "roletypename",
                                        propertyValue = roleTypeName
                                    });
                                }
                            }
                            #endregion
                            // These calls all mutate req.dataSource before it is written to the
                            // database. The lookup schema returned in between is kept and passed
                            // later to GetJsonObject when the engine JSON is built. The audit
                            // entry is written before the database update, so it is recorded even
                            // when that update fails.
                            processDataBlendingTemplateReq(userId, req.dataSource);
                            //Extract and delete schema from lookup temporarily till the update
                            JObject eventSchemaJson = retrieveLookupSchemaAndDelete(userId, req.dataSource);
                            //Mainly for File system datasource properties from user input may need to be massaged
                            MassageSEProperty(req.dataSource);

                            //Audit the modification
                            new DCubeAudit().UpdateDataSource(userId, req);

                            //Attribute is a new field introduced in files 2.0 to segregate file data source attributes from webconsole
                            if (req.dataSource.datasourceId == 0)
                            {
                                // The attribute is set only on creation: cloud-mode value when the
                                // request's cloud id is in cloud mode, on-premise otherwise. This
                                // line reads req.collectionReq.ciserver directly, so creations
                                // need those objects present.
                                req.dataSource.attribute = AnalyticsEngineImpl.IsCloudMode(req.collectionReq.ciserver.cloudID) ?
                                                            (int)enumFSE2_ARCH.eFSE2_ARCH_CLOUD_MODE : (int)enumFSE2_ARCH.eFSE2_ARCH_ON_PREMISE_MODE;
                            }

                            // The same database call creates or updates and returns the datasource
                            // id. A positive dbError is a failure with its own message. A
                            // non-positive id without dbError is also treated as a failure,
                            // through the else-if below.
                            dsId = dbDs.UpdateDataSource(req.dataSource, userId, coreId, ref dbError, ref dbErrorMsg);
                            if (dbError > 0)
                            {
                                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(dbError, dbErrorMsg, "DatasourceHandler:CreateDatasource");
                                // Removes a core resolved for this request so a failed database
                                // write does not leave it behind. If no core was created (isCore
                                // false), nothing is cleaned up.
                                if (isCore)//Cleanup if db operations fails
                                {
                                    LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 1, "Force cleaning up orphan entries for coreid {0}", coreId);
                                    DeleteOrphanCollection(userId, coreId);
                                }
                            }
                            else if (dsId <= 0)
                            {
                                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)ErrorCode.DM2UNABLE_TO_CREATE_DATASOURCE, string.Format(
                                    "Couldn't create/modify datasource "),
                                    "DatasourceHandler:CreateDatasource");
                            }
                            else
                            {
                                // ds is the same object as req.dataSource. Writing the new id back
                                // therefore changes the caller's request, and isCreateOperation is
                                // the only record that this call was a creation.
                                bool isCreateOperation = false;
                                bool updateSearchEngine = false;
                                SEDataSource ds = req.dataSource;
                                if (ds.datasourceId == 0)
                                {
                                    isCreateOperation = true;
                                    ds.datasourceId = dsId;
                                }
                                // The stored record is read back to confirm the write. A null
                                // result or a different id throws a CustomException, which the
                                // catch below turns into resp.error with
                                // DM2UNABLE_TO_CREATE_DATASOURCE.
                                DataSourceInfo dataSource = GetDataSourceInfo(userId, dsId, true);
                                if (dataSource == null || dataSource.dataSourceId != dsId)
                                {
                                    throw new CustomException((int)ErrorCode.DM2UNABLE_TO_CREATE_DATASOURCE, string.Format("Couldn't fetch details for create/modify datasource [{0}]", dsId));
                                }
                                //Prepare json to create/modify datasources at SEAServer
                                int connectionId = ds.connectionProperty == null ? 0 : ds.connectionProperty.connectionId;
                                // A connection id of 0, either explicit or because
                                // connectionProperty is null, means no connection is loaded. When
                                // the lookup returns several connections, only the first is used.
                                // When it returns none, connProperty stays null.
                                SEConnectionProperty connProperty = null;
                                if (connectionId > 0)
                                {
                                    GetConnectionPropertyResp connResp = this.Getconnections(userId, connectionId);
                                    if (connResp != null &&
                                        connResp.connections != null &&
                                        connResp.connections.Count > 0)
                                    {
                                        connProperty = connResp.connections[0];
                                    }
                                }
                                // The JSON is built for every path, but it is sent only in the
                                // servlet branch below.
                                JObject jsonObject = GetJsonObject(dataSource, ds, connProperty, isCreateOperation, userId, eventSchemaJson);
                                //Call SEA server to create/modify datasource
                                if (AnalyticsEngineImpl.IsCloudMode(dataSource.cloudID))
                                {
                                    // In cloud mode, only a creation that came with a collection
                                    // request plays the default schema. Updates, and creations
                                    // without one, skip the engine entirely. Every path through
                                    // this branch that does not throw still sets
                                    // updateSearchEngine.
                                    if (isCreateOperation)
                                    {
                                        if (collectionInternalReq == null)
                                        {
                                            LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 1,
                                                "Current datasource [{0}:{1}] is in cloud mode but collection source/ subsource type not supplied, so ignoring schema creation."
                                                , dataSource.dataSourceName, dataSource.dataSourceId);
                                        }
                                        else
                                        {
                                            LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 1,
                                                            "Trying to play default schema if any for datasource [{0}:{1}] with source [{2}] and subsource [{3}] "
                                                            , dataSource.dataSourceName, dataSource.dataSourceId,
                                                            collectionInternalReq.sourceType, collectionInternalReq.subSourceType);
                                            global::com.pelvevel.biz.indexing.datacontract.ErrorInfo err = new CloudSchemaManager().CreateUpdateSchema(
                                                userId, dataSource, collectionInternalReq.sourceType, collectionInternalReq.subSourceType);
                                            // A failed schema play deletes the datasource just
                                            // created and then throws. The exception handler keeps
                                            // err.errorCode as the response code. The format
                                            // string puts that code and message in placeholders
                                            // {4} and {5}, ahead of the datasource name and id.
                                            if (err != null && err.errorCode > 0)
                                            {
                                                this.DeleteDatasource(userId, dataSource.dataSourceId, 0, true);
                                                throw new CustomException(err.errorCode, String.Format("Error occurred during schema play with [{4}:{5}] for datasource [{0}:{1}] with source [{2}] and subsource [{3}] "
                                                            , dataSource.dataSourceName, dataSource.dataSourceId,
                                                            collectionInternalReq.sourceType, collectionInternalReq.subSourceType, err.errorCode, err.errorMsg));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 1,
                                            "Update not required for cloud mode datasource");
                                    }
                                    updateSearchEngine = true;
                                }
                                else if (DataSourceTypeInfo.IsDBOnlyDataSourceType(dataSource.dataSourceType.ToString()))
                                {
                                    // DB-only datasource types are complete once the database row
                                    // is written, so no servlet call is made and the refresh still
                                    // runs.
                                    LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 2,
                                        "Current datasource [{0}] is db only, not required to make any servlets calls",
                                        dataSource.dataSourceType.ToString());
                                    updateSearchEngine = true;
                                }
                                else
                                {
                                    // The servlet URL comes from the engine server for the
                                    // datasource's cloud id and client id. The request is a form
                                    // post with a MANAGEDS type and the JSON as the object
                                    // parameter.
                                    string serverURL = SEACommonUtils.getServletURL(
                                        SEACommonUtils.getSEAServer(dataSource.cloudID,
                                                    dataSource.clientId).cIServerURL);
                                    string objectStr = jsonObject.ToString();
                                    NameValueCollection urlParamsColl = new NameValueCollection {
                                        { "type", SeaConstants.RequestType.MANAGEDS.ToString() },
                                        { "object", objectStr }
                                    };
                                    HttpResp httpResp = HttpUtil.HttpPostCollection(new HttpReq { inputUrl = serverURL, urlParams = urlParamsColl, logReq = true, logResp = true });
                                    LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 2,
                                        "Response returned [{0}] for request [{1}] to uri [{2}]",
                                        SEACommonUtils.GetUnformattedPrintString(httpResp.responseString),
                                        SEACommonUtils.GetUnformattedPrintString(objectStr),
                                        SEACommonUtils.GetUnformattedPrintString(serverURL));
                                    // Failure is decided in two steps. An empty body or a
                                    // non-empty exception string gives code 10634. Otherwise, a
                                    // present error object with a positive errorCode, or a
                                    // returned datasourceId of 0, counts as a failure. Because of
                                    // short-circuiting, resultCode holds the engine's code only
                                    // when the error object is present. A positive code is then
                                    // passed to SeaErrorCodeUtil.GetErrorCode together with 10634.
                                    int resultCode = 0;
                                    try
                                    {
                                        JObject respObj = string.IsNullOrWhiteSpace(httpResp.responseString)
                                            ? null : JObject.Parse(httpResp.responseString);
                                        if (respObj == null || !string.IsNullOrWhiteSpace(httpResp.exceptionStr))
                                        {
                                            string exceptionStr = string.IsNullOrWhiteSpace(httpResp.exceptionStr)
                                                ? "Response object is null or errorResp exists" : httpResp.exceptionStr;
                                            resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(
                                                10634, exceptionStr,
                                                "DatasourceHandler:CreateDatasource");
                                        } else if ((!SEACommonUtils.IsJTokenNullOrEmpty(
                                            respObj[SeaConstants.DataSourceConsts.error.ToString()]) &&
                                            (resultCode = (int)respObj[SeaConstants.DataSourceConsts.error.ToString()]
                                                [SeaConstants.DataSourceConsts.errorCode.ToString()]) > 0)
                                            || ((int)respObj[SeaConstants.DataSourceConsts.datasourceId.ToString()]) == 0)
                                        {
                                            resultCode = SeaErrorCodeUtil.GetErrorCode(resultCode, 10634);
                                            string errorMessage = (string)respObj[SeaConstants.DataSourceConsts.error.ToString()]
                                                [SeaConstants.SchemaConsts.errorMessage.ToString()];
                                            resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(
                                                    resultCode, errorMessage,"DatasourceHandler:CreateDatasource");
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(
                                            (int)ErrorCode.DM2ERR_READ_RESPONSE_FROM_ENGINE,
                                            "Error while parsing response. Error Msg: " + e.Message,
                                            "DatasourceHandler:CreateDatasource");
                                        LogUtil.getLogger().logException("DatasourceHandler:CreateDatasource", e);
                                    }

                                    //Cleanup of entry if call to  fails
                                    if (resp != null && resp.error?.errorCode > 0)
                                    {
                                        LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 1, "Creation/Update datasource from sea server have errors, updating datasource {0} with delete status and message [{1}]", coreId, resp.error.errLogMessage);
                                        if (isCore)
                                        {
                                            LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 1, "Force cleaning up coreid {0} due to failure from creating datasource", coreId);
                                            DeleteOrphanCollection(userId, coreId);
                                        }
                                    }
                                    else
                                    {
                                        updateSearchEngine = true;
                                    }
                                }
                                // The cache entry is removed before the re-read so GetDataSources
                                // sees the values just written. The re-read replaces resp with
                                // isEdit true, so if the user lacks edit permission the response
                                // carries DM2_FORBIDDEN even though the datasource was saved.
                                // PostProcessDatasource receives that response by reference.
                                if (updateSearchEngine)
                                {
                                    RemoveDataSourceFromCache(dsId, userId);
                                    resp = GetDataSources(userId, dsId, 0, 0, 0, false, false, true);
                                    LogUtil.getLogger().DebugLvl("DatasourceHandler:CreateDatasource", 2, string.Format("Successfully created/updated datasource for user {0} with dsId {1}", userId, dsId));
                                    PostProcessDatasource(userId, dsId, dataSource.dataSourceType, isCreateOperation, ref resp);
                                }
                            }
                        }
                    }
                }
                catch (CustomException ce)
                {
                    resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(
                        ce.ErrorCode, ce.Message, "DatasourceHandler:CreateDatasource");
                }
                catch (Exception e)
                {

                    resp.error = global::com.pelvevel.biz.common.utils.AddMsgError(
                        (int)SeaDmErrorCodes.SEA_SERVER_ERROR, e.Message, "DatasourceHandler:CreateDatasource");
                    LogUtil.getLogger().logException("DatasourceHandler:CreateDatasource", e);
                }
            }
            return resp;
        }
        #endregion
        #region Retrieve DataSources
        public GetCollectionsResp GetDataSources(int userId, int datasourceId, int coreId, int type, int summary, bool retrieveOnlyIfHandlerExists = false, bool ignoreFedSearch = false, bool isEdit = false, string dsList = null)
        {
            // The checks run in order: user id, then type, then edit permission. Only the first
            // failure is reported, and the database is not queried on any failure.
            string function = "DatasourceHandler:GetDataSources";
            GetCollectionsResp resp = new GetCollectionsResp();

            // Any user id of 0 or less is rejected with DM2INSUFFCIENT_DATA.
            if (userId <= 0)
            {
                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)ErrorCode.DM2INSUFFCIENT_DATA,
                    string.Format("Input userinformation is emtpy"), function);
            }
            else if (type > 0 && !Enum.IsDefined(typeof(SEDSType), type))
            {
                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)SeaDmErrorCodes.DM2INVALID_DATASOURCE_TYPE,
                    string.Format("Input datsource type is invalid. value {0}", type), function);
            }

            // check for edit permission before returning the datasource
            else if (isEdit && !(new dmSecurity()).CheckPermissionOnEntity(userId, (int)global::com.pelvevel.opsconstants.indexing.PermissionId.MANAGE_UPLOAD_EDIT, EntityType.DATASOURCE, datasourceId))
            {
                resp.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)SeaDmErrorCodes.DM2_FORBIDDEN,
                    string.Format("Edit permission for data source is denied for the current user {0}", userId), function);
            }

            else
            {
                // The result replaces the initial response object. From here on, the steps enrich
                // whatever the database handler returned.
                resp = new dbDatasourceHandler().GetDataSources(userId, datasourceId, coreId, type, summary, 0, 0, retrieveOnlyIfHandlerExists, ignoreFedSearch,
                    dsList);

                MassageSEProperty(resp, guiSchemaToJson: true, isEdit: isEdit);

                #region Add datasource delete info
                // Delete properties are added only when summary is exactly 1, and that step is
                // timed separately.
                if (summary == 1)
                {
                    using (TimerLog retrieveStatusLog = new TimerLog(LogUtil.getLogger(), function, 2, "Fetch Datasource properties ", true, true))
                    {
                        GetDataSourceDeleteProperties(resp);
                    }
                }
                #endregion
                bool bIsCollectionInfo = resp.collections != null && resp.collections.Count > 0;
                if (((summary > 0) && resp != null) &&
                    bIsCollectionInfo)
                {
                    // Only collections with at least one datasource are used. They are grouped by
                    // key 0 when any datasource is not a file system, and key 1 when all are. That
                    // gives at most two groups, which run in parallel and pass the same resp to
                    // SetSchemaForDatasources.
                    Parallel.ForEach(resp.collections.Where(collection => collection != null && collection.datasources != null && collection.datasources.Count > 0)
                                .GroupBy(collection => collection.datasources.Exists(item => item.datasourceType != SEDSType.DS_FILE_SYSTEM) ? 0 : 1)
                                .Select(typegrp => new { type = typegrp.Key, dtype = typegrp }),
                            (dsList) =>
                            {
                                // Schemas are set only for group 0 and only when summary is not 1.
                                // For example, summary 2 loads schemas for mixed or
                                // non-file-system collections, while summary 1 loads none, because
                                // delete info was fetched instead.
                                if (!(dsList.type == 1 || summary == 1))
                                {
                                    SetSchemaForDatasources(dsList.dtype, userId, resp);
                                }
                                // currently we are not required to schema for new sources
                                if (SeaConstants.IsCloudDatasourceSearchable(dsList.dtype.FirstOrDefault().datasources[0].datasourceType)
                                    && type > 0)
                                {
                                    // Runs when a specific type was requested and the first
                                    // datasource of the group's first collection is a
                                    // cloud-searchable type. It can run in addition to the call
                                    // above, this time for the V2 schema.
                                    SetSchemaForDatasources(dsList.dtype, userId, resp, true/*IS GET V2 Datasource call*/);
                                }
                            });
                }
                // A single-datasource read enriches only the first datasource of the first
                // collection. It adds a client hostname, and for JDBC_SQL it also adds the SQL
                // version.
                if (datasourceId > 0 &
                    bIsCollectionInfo)
                {
                    if (resp.collections[0].datasources?.Count > 0)
                    {
                        AddClientNameToProperty(resp.collections[0].datasources[0]);
                        if (resp.collections[0].datasources[0].datasourceType == SEDSType.JDBC_SQL)
                        {
                            RetrieveSqlVersionForDataSource(resp);
                        }
                    }
                }

            }
            return resp;
        }

        /// <summary>
        /// For the given data sources, fills the properties
        /// -> hostname : Will retrieve client hostname from properties whose propertyName contains one of pseudoclientid, includedirectoriespath
        /// </summary>
        private void AddClientNameToProperty(SEDataSource ds)
        {
            // Every exception is logged and swallowed, so a failed hostname lookup never fails the
            // GetDataSources call that invoked it.
            string function = "DatasourceHandler:AddClientNameToProperty";
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                if (IsClientBasedDatasource(ds.datasourceType))
                {
                    // Only non-blank values of the three names are kept. If properties is null,
                    // the dictionary is null and the else branch only logs. ToDictionary throws on
                    // a repeated property name, and the catch below then handles it, so no
                    // hostname is added.
                    Dictionary<string, string> propertyDictionary = ds.properties?.Where(
                        p => (p.propertyName == "hostname"
                           || p.propertyName == "pseudoclientid"
                           || p.propertyName == "includedirectoriespath")
                           && !string.IsNullOrWhiteSpace(p.propertyValue)
                        ).ToDictionary(u => u.propertyName, u => u.propertyValue);
                    // No lookup is done when a hostname is already present or when none of the
                    // three properties has a value.
                    if (propertyDictionary?.Count > 0 && !propertyDictionary.ContainsKey("hostname"))
                    {
                        string hostname = string.Empty;
                        // For file-system datasources, only the first comma-separated include path
                        // is parsed. For "a,b", only "a" is tried. If parsing fails, the
                        // pseudoclientid branch is tried next.
                        if (ds.datasourceType == SEDSType.DS_FILE_SYSTEM
                            && propertyDictionary.ContainsKey("includedirectoriespath")
                            && WebUtilities.GetHostnameFromUNCPath(propertyDictionary["includedirectoriespath"].Split(',')[0],
                                                                   out string resHostname))
                        {
                            hostname = resHostname;
                        }
                        else if (propertyDictionary.ContainsKey("pseudoclientid"))
                        {
                            // The client id must parse as a positive integer. Values such as "0"
                            // or "abc" are logged, and the hostname stays empty.
                            if (Int32.TryParse(propertyDictionary["pseudoclientid"], out int resc) && resc > 0)
                            {
                                hostname = dmClient.GetClientHostName(resc);
                            }
                            else
                            {
                                logger.DebugLvl(function, 1, "Invalid client Id: " + propertyDictionary["pseudoclientid"] + " " +
                                    $"for datasource: {ds.datasourceName}, id: {ds.datasourceId}");
                            }
                        }
                        else
                        {
                            logger.DebugLvl(function, 2, "Not enough information to get client's name " +
                                $"for datasource: {ds.datasourceName}, id: {ds.datasourceId}");
                        }
                        logger.DebugLvl(function, 10, "Client hostname: " + hostname + " " + $"for datasource: {ds.datasourceName}, id: {ds.datasourceId}");
                        // The hostname is added only when it is non-empty. properties cannot be
                        // null here, because the dictionary was built from it.
                        if (!String.IsNullOrEmpty(hostname))
                        {
                            ds.properties.Add(new SEProperty { propertyName = "hostname", propertyValue = hostname });
                        }
                    }
                    else
                    {
                        logger.DebugLvl(function, 5, "No properties available or hostname is already available " + $"for datasource: {ds.datasourceName}, id: {ds.datasourceId}");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.logException(function, ex);
            }
        }

        /// <summary>
        /// These are the eight datasource types for which AddClientNameToProperty looks up a
        /// hostname. Any other type is left unchanged.
        /// </summary>
        private static bool IsClientBasedDatasource(SEDSType dsType) =>
            dsType == SEDSType.DS_FILE_SYSTEM
            || dsType == SEDSType.EXCHANGE_ONLINE
            || dsType == SEDSType.MS_SHAREPOINT_ONLINE
            || dsType == SEDSType.ONEDRIVE
            || dsType == SEDSType.MS_BOXNET
            || dsType == SEDSType.MS_EXCHANGE
            || dsType == SEDSType.GOOGLE_DRIVE
            || dsType == SEDSType.GMAIL;
        #endregion
    }
}
