#region "Import"

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.common;
using DM2ContentIndexingMsg;
using System.Web;
using DM2WebLib;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.common.cache;
using DM2WebLib.DM2Cache;
using Newtonsoft.Json.Linq;
using System.Linq;
using DM2WebLib.Utils;
using DM2WebDB.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using CollectionsResp = DM2ContentIndexingMsg.GetCollectionsResp;

#endregion "Import"

namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {

        // This method will be called only
        // a/c to requirement in other places
        private Error DeleteDatasource(int userId, 
           int datasourceId, int coreId, bool forceDelete,
           bool orphanCoreIdDelete, List<global::com.pelvevel.biz.indexing.datacontract.NameValuePair> cloudProperty = null)
        {
            // Starts with no error code set; any step below that reports a failure replaces it,
            // and the SQL delete further down runs only while it stays clean or forceDelete is
            // set.
            Error error = new Error();
            String logTag = "DatasourceHandler:DeleteDatasource";

            LogUtil.getLogger().DebugLvl(logTag, 2, "Request received for datasourceId {0}, coreId {1} by user {2} with forcedelete flag {3}", datasourceId, coreId, userId, forceDelete);
            try
            {
                // A user id of zero or less is rejected up front, so the later permission lookups
                // always run for a real user id.
                if (userId <= 0)
                {
                    error = common.utils.AddMsgError(ErrorMsg.CL_USER_NOT_EXISTS, string.Format("Input userinformation is emtpy"), logTag);
                    return error;
                }
                // Either id is enough to go on. Only when both are zero or negative is the request
                // invalid.
                if((datasourceId <= 0) && (coreId <= 0))
                {
                    error = common.utils.AddMsgError(ErrorMsg.CL_INVALID_PARAMETER, string.Format("Invalid datasource id provided"), logTag);
                    return error;
                }

                DM2WebDB.sea.dbDatasourceHandler dbDatasourceHandler = new DM2WebDB.sea.dbDatasourceHandler();

                // NOTE:- Since manage datasource is not supported with CVCloudService
                // we will all covert the req from cloudservice to CVCloud collection
                // and then call the DeleteDatasource
                if (DataSource.util.DataSourceConfigurationUtil.IsCvCloudPermitted(datasourceId))
                {

                    // Only Item1 of the returned pair is used, to pick the configuration handler
                    // for this data source.
                    Tuple<int, int> dsInfo = dbDatasourceHandler.GetCloudId(datasourceId, userId, false, coreId);

                    // This branch returns on its own and never reaches the collection or SQL
                    // delete below. The cache is cleared only when the handler reports no error
                    // code above zero.
                    global::com.pelvevel.biz.indexing.datacontract.ErrorInfo errorInfo = DataSource.DataSourceConfigurationFactory.GetInstance(dsInfo.Item1).DeleteDataSource(userId, datasourceId, coreId, forceDelete, cloudProperty);
                    if ((errorInfo != null) && (errorInfo.errorCode > 0))
                    {
                        error.errorCode = errorInfo.errorCode;
                        error.errLogMessage = errorInfo.errorMsg;
                    }
                    else
                    {
                        RemoveDataSourceFromCache(datasourceId, userId);
                    }

                    return error;
                }


                // This is only used to delete orphan collection belonging to same datasourceId. And that
                // too from UI. From delete method we are passing coreId =0 and datasourceId with some
                // value so that doesnt skip the call
                if ((coreId > 0) && (datasourceId > 0))
                {
                    // When both ids are given, the coreId wins. Zeroing datasourceId makes the
                    // later lookups, server calls and SQL delete act on the whole collection
                    // rather than on one data source in it.
                    LogUtil.getLogger().DebugLvl(logTag, 2, "Setting datasourceId {0} to 0 since we already have coreId {1}", datasourceId, coreId);
                    // From here on, datasourceId is zero in every case where coreId is positive.
                    datasourceId = 0;
                }

                // The properties are read after datasourceId may have been zeroed. They are passed
                // on unchanged to PostDeleteOperationForDS at the end.
                Dictionary<string, string> dsProps = GetDataSourceProperties(datasourceId, new List<string> { "createclient", "pseudoclientid", "subclientid", "crawltype", "candelete", "dbinstanceid" });
                string pseudoClientId = GetPropertyUtil(dsProps, "pseudoclientid");
                SECollectionInfo collectionInfo = null;

                // This orphan path skips both the candelete check and the permission lookup
                // through GetDataSources. It is taken only when coreId is set, datasourceId is now
                // zero, and the caller asked for an orphan delete.
                if ((coreId > 0) && (datasourceId <= 0 ) && orphanCoreIdDelete)
                {
                    // This is only useful when we need to delete orphan core id and
                    // no DS will be operated further
                    collectionInfo = CollectionHandler.GetCollectionInfo(coreId);
                    
                    // Lets add some safe check here to ensure that we are pulling
                    // the right collection information
                    if ((collectionInfo == null) || (collectionInfo.coreId != coreId))
                    {
                        // A missing collection, or one whose coreId does not match, leaves
                        // collectionInfo null. No server or SQL delete then happens, and the error
                        // stays empty.
                        LogUtil.getLogger().Error(logTag, "Couldn't fetch orphan collection information for coreId {0}, userid {1}", coreId, userId);
                        collectionInfo = null;
                    }
                }
                else
                {
                    // Stays true unless a client-created data source has its candelete property
                    // set to false.
                    bool goodToGoForManageDS = true;
                    // Check the CanDelete flag ONLY IF subclientid is actually available from createclient
                    // This means that data source is created by client (IOA, IOC)/scheduler in which we
                    // dont have capability to control CanDelete flag
                    if (!String.IsNullOrEmpty(pseudoClientId))
                    {
                        // If the datasource deletion attempt is from client again, avoid it just
                        // for the sake of sanity
                        Convert.ToInt32(pseudoClientId);

                        String canDeleteStr = GetPropertyUtil(dsProps, "candelete");
                        // Only a value equal to "False", ignoring case, blocks the delete. A
                        // missing, blank or any other value lets it go on.
                        if (!String.IsNullOrWhiteSpace(canDeleteStr) && 
                            StringComparer.InvariantCultureIgnoreCase.Equals(bool.FalseString, canDeleteStr))
                        {
                            // collectionInfo stays null on this path, so the whole delete is
                            // skipped and only this error is returned.
                            goodToGoForManageDS = false;
                            // NOTE: We are not throwing error here since its common behavior to attempt deleting the datasource
                            // from CMB UI, which will be futile since we internally dont allow the manage datasource. So its
                            // better to fail silently at this end
                            error = common.utils.AddMsgError(ErrorMsg.CL_SEA_CANNOT_MOD_AGENT_DS, string.Format("Data source cannot be deleted"), logTag);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(logTag, 2, "Datasource doesnt have candelete flag disabled, so we will proceed deleting the datasource");
                        }
                    }

                    // Now we know that we need to delete collection as well as datasoucre
                    // entity from db. 
                    if (goodToGoForManageDS)
                    {
                        // An empty result is read as the user lacking permission when a
                        // datasourceId was given, or as a bad coreId otherwise. Only the first
                        // collection returned is used.
                        GetCollectionsResp getCollResp = dbDatasourceHandler.GetDataSources(
                            userId, datasourceId, coreId, 0, 0, false, 0, 203, false, false);

                        if ((getCollResp != null) && (getCollResp.collections != null) && (getCollResp.collections.Count > 0))
                        {
                            collectionInfo = getCollResp.collections[0];

                            DCubeAudit dCubeAudit = new DCubeAudit();
                            // The audit entry is written before any server or database delete is
                            // tried, so it is recorded even if those steps fail later.
                            dCubeAudit.DeleteDataSource(userId, collectionInfo);
                        }
                        else
                        {
                            if (datasourceId > 0)
                            {
                                error = common.utils.AddMsgError(ErrorMsg.CL_USER_NO_PERMISSION, string.Format("Logged in user {0} doesn't have permission on datasourceId {1}",
                                    userId, datasourceId), logTag);
                            }
                            else
                            {
                                error = common.utils.AddMsgError(ErrorMsg.CL_INVALID_PARAMETER, string.Format("Couldn't fetch collection information for coreId {0}, datasourceid {1} and userid {2}",
                                    coreId, datasourceId, userId), logTag);

                            }
                        }
                    }
                }

                // Raise a request to delete the collection ONLY if we were able to fetch
                // the collection information currently
                if (collectionInfo != null)
                {
                    int msgStatus = 0;
                    string recallResponseMsg = String.Empty;
                    // The configuration flag, when true, forces the database delete even if the
                    // cloud or server delete below fails. When it is false, the caller's own flag
                    // is kept.
                    forceDelete = DM2WebLib.dmConf.GetGenericBoolVal("forceDeleteDataSourceFromDB", false) ? true : forceDelete;

                    if (common.AnalyticsEngineImpl.IsCloudMode(collectionInfo.cloudId))
                    {

                        // An unreachable cloud only sets an error. The SQL delete below can still
                        // run if forceDelete is true.
                        if (!indexing.CloudAPI.PingCheck(collectionInfo.cloudId))
                        {
                            error = common.utils.AddMsgError(10571, string.Concat("Cloud ", AnalyticsEngineImpl.GetCloudNameByCloudId(collectionInfo.cloudId), " is not reachable"), logTag);
                        }
                        else
                        {
                            string collName = CollectionHandler.GetCollectionName(collectionInfo);
                            int cloudId = collectionInfo.cloudId;
                            HttpUtil.HttpResp httpResp = indexing.CloudAPI.DeleteCollection(cloudId, collName, cloudProperty);

                            // A 404 means the collection is already gone, so it is logged and no
                            // error is set, letting the database cleanup go on.
                            if (httpResp.statusCode == System.Net.HttpStatusCode.NotFound)
                            {
                                LogUtil.getLogger().Error(logTag, "Collection {0} doesn't exists for cloudId {1} and datasourceId {2}, we will proceed deleting datasource", collName, cloudId, datasourceId);
                            }
                            else if (httpResp.statusCode == System.Net.HttpStatusCode.OK)
                            {
                                LogUtil.getLogger().Error(logTag, "Collection {0} deleted successfully", collName);
                            }
                            else
                            {
                                // Any status other than 200 or 404 counts as a failure. The
                                // exception message is used when there is one, otherwise the raw
                                // response body.
                                error = common.utils.AddMsgError(ErrorMsg.CL_CLOUD_ERROR_RESPONSE, string.Format("Delete collection returned error with StatusCode [{0}, and message [{1}]", httpResp.statusCode,
                                      httpResp.exception != null ? httpResp.exception.Message : httpResp.responseString), logTag);
                            }
                        }
                    }

                    // Avoid the call to SEA server if any ignore servercall flag is enabled
                    else if (CollectionHandler.ignoreAnyServerCall(collectionInfo.attribute))
                    {
                        // No server call is made and no error is set, so the database records are
                        // removed without touching the server.
                        LogUtil.getLogger().DebugLvl(logTag, 2, "Attribute to ignore any server call is enabled for coreId {0} ", coreId);
                    }
                    else
                    {

                        CIServer cIServer = SEACommonUtils.getSEAServer(collectionInfo.cloudId, collectionInfo.clientId);

                        // A cloudID of zero is treated the same as having no server at all.
                        if ((cIServer == null) || (cIServer.cloudID == 0))
                        {
                            error = common.utils.AddMsgError(ErrorMsg.CL_INVALID_SEA_CLOUD,
                                string.Format("Not able to fetch server for cloudID [{0}] ", cIServer != null ? cIServer.cloudID : -1), logTag);
                        }
                        else if (!SEACommonUtils.SeaPingCheck(cIServer))
                        {
                            error = common.utils.AddMsgError(10571,
                                string.Format("Not able to reach server [{0}] ", cIServer != null ? cIServer.cIServerURL : "Empty/Null"), logTag);
                        }
                        else if (!CollectionHandler.CollectionPingCheck(cIServer, CollectionHandler.GetCollectionName(collectionInfo)))
                        {
                            error = common.utils.AddMsgError(10583,
                                string.Format("Not able connect to collection [{0}] for client [{1}] ", CollectionHandler.GetCollectionName(collectionInfo), cIServer.cIServerURL), logTag);
                        }
                        else
                        {
                            string cIUrl = SEACommonUtils.getServletURL(cIServer.cIServerURL);

                            // Presently why we are given a freedom to call both datasource delete at SEA and core delete at SEA
                            // This api will be called from client and from UI for delete collection, so care should be taken to
                            // add appropriate check at client side, which we are not doing
                            LogUtil.getLogger().DebugLvl(logTag, 2, "Trying to perform delete from sea server for datasourceId {0} or coreId {1}", datasourceId, coreId);

                            // When this becomes true, only this data source is removed from the
                            // core through MANAGEDS. Otherwise the whole core is dropped.
                            bool bSkipdsFromsea = false;
                            // datasourceId is positive here only when no coreId was given, so
                            // deleting by core id alone always drops the whole core.
                            if (datasourceId > 0)
                            {
                                if (collectionInfo != null)
                                {
                                    // Now we need to figure out whether the collection mode is managed from new DC UI or from
                                    // SE deployment process. If new DC UI then mode will be df==1 attribute
                                    if (((collectionInfo.datasources != null) && (collectionInfo.datasources.Count > 1)) ||
                                        ((collectionInfo.attribute & (int)CollectionOrCoreAttribute.DF) > 0))
                                    {
                                        bSkipdsFromsea = true;
                                    }
                                }
                            }


                            if (!bSkipdsFromsea)
                            {
                                // Delete the whole core from the server
                                LogUtil.getLogger().DebugLvl(logTag, 1, "Deleting core {0} with id {1} from server {2}", CollectionHandler.GetCollectionName(collectionInfo),
                                     coreId, cIServer.cIServerURL);

                                NameValueCollection nvc = new NameValueCollection();
                                nvc.Add("type", SeaConstants.RequestType.DELETECORE.ToString());
                                nvc.Add("corename", CollectionHandler.GetCollectionName(collectionInfo));

                                string errorStr = string.Empty;
                                // errorStr is filled by reference. It is checked after the parse,
                                // so an HTTP error that still returns a valid JSON body is
                                // reported as error 10582.
                                string strResponse = DM2WebLib.HttpUtil.Get(cIUrl, nvc, ref errorStr);

                                LogUtil.getLogger().DebugLvl(logTag, 2, "Response : {0}", strResponse);


                                msgStatus = 0;
                                // Parse Response
                                try
                                {
                                    // A null or non-JSON response throws here and is reported as
                                    // error 1003 by the catch below.
                                    JObject jResp = JObject.Parse(strResponse);
                                    if ((jResp == null) || !string.IsNullOrWhiteSpace(errorStr))
                                    {
                                        String errorResp = string.IsNullOrWhiteSpace(errorStr) ? "Response object is null or errorResp exists" : errorStr;
                                        error = common.utils.AddMsgError(10582, errorResp, logTag);
                                    }
                                    else if (!SEACommonUtils.IsJTokenNullOrEmpty(jResp[SeaConstants.SchemaConsts.errorObj.ToString()]))
                                    {
                                        // A server error code above zero is mapped through
                                        // SeaErrorCodeUtil, with 10582 as the fallback. A code of
                                        // zero or less is not treated as a failure.
                                        msgStatus = (int)jResp[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorCode.ToString()];
                                        if (msgStatus > 0)
                                        {
                                            // If response has error code, carefully set the id by PInvoking
                                            // SeaErrorCodeUtil
                                            msgStatus = SeaErrorCodeUtil.GetErrorCode(msgStatus, 10582);
                                            string responseError = (string)jResp[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];
                                            error = common.utils.AddMsgError(msgStatus, responseError, logTag);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    error = common.utils.AddMsgError(1003, "Error while parsing response. Error Msg: " + e.Message, logTag);
                                    LogUtil.getLogger().logException(logTag, e);
                                }
                            }
                            else
                            {
                                // datasources[0] is safe here only because the skip path needs
                                // either more than one data source or the DF flag. With DF set and
                                // a null or empty list, this line throws and the outer catch turns
                                // it into error 1003.
                                LogUtil.getLogger().DebugLvl(logTag, 1, "Deleting datasource {0} with id {1} from server {2}", collectionInfo.datasources[0].datasourceName,
                                     datasourceId, cIServer.cIServerURL);
                                JObject jObj = new JObject();

                                jObj.Add(SeaConstants.CommonProperties.id.ToString(), datasourceId.ToString());

                                // Currenlty we are not supporting partial delete from SEA-> So it is always delete
                                jObj.Add(SeaConstants.CommonProperties.operationtype.ToString(), "DELETE");

                                // PInvoke DataSourceTypeInfo to fetch the type
                                // from the integer value
                                jObj[SeaConstants.CommonProperties.type.ToString()] =
                                         DataSourceTypeInfo.getDataSourceTypeName(collectionInfo.datasources[0].datasourceType.ToString());

                                // Add Corename
                                jObj[SeaConstants.CommonProperties.corename.ToString()] = CollectionHandler.GetCollectionName(collectionInfo);
                                string datasrcObject = jObj.ToString();

                                NameValueCollection nvc = new NameValueCollection();
                                nvc.Add("type", SeaConstants.RequestType.MANAGEDS.ToString());
                                nvc.Add("object", datasrcObject);

                                DM2WebLib.HttpUtil.HttpResp httpResp =
                                    DM2WebLib.HttpUtil.HttpPostCollection(new DM2WebLib.HttpUtil.HttpReq()
                                    {
                                        inputUrl = cIUrl,
                                        urlParams = nvc,
                                        logReq = true,
                                        logResp = true
                                    });

                                LogUtil.getLogger().DebugLvl(logTag, 2, "Response returned [{0}] for request [{1}]", httpResp.responseString, datasrcObject);


                                msgStatus = 0;
                                // Parse Response
                                try
                                {
                                    // A blank response gives null instead of throwing, so it
                                    // becomes error 10639 rather than a parse error.
                                    JObject jResp = string.IsNullOrWhiteSpace(httpResp.responseString) ? null : JObject.Parse(httpResp.responseString);
                                    if ((jResp == null) || !string.IsNullOrWhiteSpace(httpResp.exceptionStr))
                                    {
                                        String errorResp = string.IsNullOrWhiteSpace(httpResp.exceptionStr) ? "Response object is null or errorResp exists" : httpResp.exceptionStr;
                                        error = common.utils.AddMsgError(10639, errorResp, logTag);
                                    }
                                    else if (!SEACommonUtils.IsJTokenNullOrEmpty(jResp[SeaConstants.DataSourceConsts.error.ToString()]))
                                    {
                                        // The error object is read with DataSourceConsts keys, but
                                        // the message uses the SchemaConsts errorMessage key.
                                        // MANAGEDS responses nest their error differently from
                                        // DELETECORE ones.
                                        msgStatus = (int)jResp[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.DataSourceConsts.errorCode.ToString()];
                                        if (msgStatus > 0)
                                        {
                                            // If response has error code, carefully set the id by PInvoking
                                            // SeaErrorCodeUtil
                                            msgStatus = SeaErrorCodeUtil.GetErrorCode(msgStatus, 10639);
                                            string responseError = (string)jResp[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];
                                            error = common.utils.AddMsgError(msgStatus, responseError, logTag);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    error = common.utils.AddMsgError(1003, "Error while parsing response. Error Msg: " + e.Message, logTag);
                                    LogUtil.getLogger().logException(logTag, e);
                                }

                            }
                        }
                    }

                    // Proceed with SQL delete ONLY if its really OK to proceed with or we have 
                    // explictly ask to delete it due to user request for really bad scenarios.
                    if (((error == null) || (error.errorCode == 0)) || forceDelete)
                    {
                        // msgStatus is reused as the output of the database delete. Any value left
                        // over from the server response is replaced when the database call writes
                        // it back.
                        dbDatasourceHandler.DeleteDataSource(userId, datasourceId, coreId, true, ref msgStatus, ref recallResponseMsg);
                        if (msgStatus > 0)
                        {
                            // The database failure replaces any earlier server error. The cache is
                            // still cleared below either way.
                            error = common.utils.AddMsgError(msgStatus, recallResponseMsg, logTag);
                        }
                        else
                        {                            
                            // Raise the event to individual services for post deletion operation for
                            // clean up
                            error = PostDeleteOperationForDS(userId, datasourceId, dsProps, collectionInfo);                            
                        }

                        // Remove from cache
                        RemoveDataSourceFromCache(datasourceId, userId);
                    }
                }
            }
            catch (CustomException cex)
            {
                error = common.utils.AddMsgError(cex.ErrorCode, cex.Message, logTag);
            }
            catch (Exception e)
            {
                error = common.utils.AddMsgError(1003, "Error in deleting datasource processing.  Error Msg: " + e.Message, logTag);
                LogUtil.getLogger().logException(logTag, e);
            }            
            return error;
        }

        /// <summary>
        /// Users with a positive id get an entry under their own user entity. Callers with id zero
        /// or less share one system entry per data source. Both entries expire after 300 seconds.
        /// </summary>
        private global::com.pelvevel.biz.sea.DCubeDataContract.DataSourceInfoWrap GetDataSourceInfoFromCache(int datasourceId, int userId, bool ignoreCache = false)
        {
            string logTag = "DatasourceHandler:GetDataSourceInfoFromCache";
            DCubeDataContract.DataSourceInfoWrap datasourceInfoWrap = null;

            // Log status
            using (var logStatus = new TimerLog(LogUtil.getLogger(), logTag, 5,
                string.Format("Retrieve by datasourceid {0} and userid {1} ", datasourceId, userId), true))
            {
                try
                {
                    // First lets obtain from cache
                    String cacheKeyToUse = null;
                    object cacheRetrieveObj = null;

                    // Per-user keys keep one user's permission-filtered result from being served
                    // to another user.
                    if (userId > 0)
                    {
                        // Ideally we dont need to wait for user at all and this flow happens
                        // only if user doesnt exists since we will OK with ignoring cache and
                        // depend only on DB result. Just to ensure that we dont pollute too
                        // much cache per user we will do this to ensure some optimization in DB

                        cacheKeyToUse = String.Format("DATASOURCEINFO_FOR_{0}", datasourceId);
                        cacheRetrieveObj = CacheImpl.Get(cacheKeyToUse, String.Format("UserId{0}", userId));
                    }
                    else
                    {
                        cacheKeyToUse = String.Format("DATASOURCEINFO_FOR_COMMON_DS_{0}", datasourceId);
                        cacheRetrieveObj = CacheImpl.Get(cacheKeyToUse, CacheImpl.CacheEntity.REQUESTTYPE_SYS_ENTITY1);
                    }
                    // ignoreCache still reads from the cache but ignores what it finds, and the
                    // database result is not stored back.
                    if ((!ignoreCache) && (cacheRetrieveObj != null) && (cacheRetrieveObj is DCubeDataContract.DataSourceInfoWrap))
                    {
                        // Happy path ...
                        datasourceInfoWrap = cacheRetrieveObj as DCubeDataContract.DataSourceInfoWrap;
                    }
                    else
                    {
                        DM2WebDB.sea.dbDatasourceHandler dbDatasourceHandler = new DM2WebDB.sea.dbDatasourceHandler();
                        DataTable dDataSrcTable = dbDatasourceHandler.GetDataSourceInfo(datasourceId, userId);
                        if ((dDataSrcTable == null) || (dDataSrcTable.Rows == null) || (dDataSrcTable.Rows.Count == 0))
                        {
                            // When no row is found, a wrapper carrying only an error is returned
                            // and nothing is cached, so the next call goes to the database again.
                            datasourceInfoWrap = new DCubeDataContract.DataSourceInfoWrap();
                            datasourceInfoWrap.error = common.utils.AddMsgError(ErrorMsg.CL_INVALID_PARAMETER, string.Format(
                                "No rows retrieved for for input datasourceid {0} and userid {1}", datasourceId, userId), logTag);
                        }
                        else
                        {                            
                            datasourceInfoWrap = ConvertDataRowToDatsourceInfoWrap(dDataSrcTable.Rows[0]);

                            if (!ignoreCache)
                            {
                                // Only a userId of exactly zero goes to the system entity here. A
                                // negative id was looked up under the system key above but is
                                // stored under a per-user key, so for negative ids the entry is
                                // never found again.
                                if (userId == 0)
                                {
                                    // 300 seconds timer and no extend for this request pattern
                                    CacheImpl.AddWithExpiry(cacheKeyToUse, datasourceInfoWrap, CacheImpl.CacheEntity.REQUESTTYPE_SYS_ENTITY1,
                                        0, 300);
                                }
                                else
                                {
                                    CacheImpl.AddToCustomEntityWithExpiry(cacheKeyToUse, datasourceInfoWrap, String.Format("UserId{0}", userId), 0, 300);
                                }
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    datasourceInfoWrap = new DCubeDataContract.DataSourceInfoWrap();
                    datasourceInfoWrap.error = common.utils.AddMsgError(1003,
                        "Error while retrieve datasource.  Error Msg: " + e.Message, logTag);
                    LogUtil.getLogger().logException(logTag, e);
                }
            }

            return datasourceInfoWrap;
        }

        private void RemoveDataSourceFromCache(int datasourceId, int userId)
        {
            // The system entry is always removed. The per-user entry is removed only for the user
            // doing the delete, so other users' cached copies stay until they expire.
            String cacheKeyToUse = String.Format("DATASOURCEINFO_FOR_COMMON_DS_{0}", datasourceId);
            DM2WebLib.DM2Cache.CacheImpl.Remove(cacheKeyToUse, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.REQUESTTYPE_SYS_ENTITY1);

            // NOTE: See the method GetSubClientSetForSEABlendMenu for much more better explanation
            // This method is ONLY responsible for fetching query based data source based onn
            // any dsproperties change
            DM2WebLib.DM2Cache.CacheImpl.Remove("SubClientDataSources");

            if (userId > 0)
            {
                cacheKeyToUse = String.Format("DATASOURCEINFO_FOR_{0}", datasourceId);
                DM2WebLib.DM2Cache.CacheImpl.Remove(cacheKeyToUse, String.Format("UserId{0}", userId));
            }
        }

        /// <summary>
        /// Returns true once coreId is set. A given coreId wins first, then a given datasourceId,
        /// and otherwise a new collection is created. isCoreCreatedNew is true only in that last
        /// case, so a caller can tell it needs cleaning up.
        /// </summary>
        private bool getCoreId(CreateDataSourceReq req, global::com.pelvevel.biz.indexing.internaldc.CollectionInternalReq
            collectionInternalReq, int userId, 
            ref bool isCoreCreatedNew, ref int coreId, ref Error error)
        {

            var logTag = "DatasourceHandler:getCoreId";

            using (var logStatus = new TimerLog(LogUtil.getLogger(), logTag, 1,
                string.Format("Create/retrieve collection "), true))
            {

                bool act = false;

                // Cases where this method is not applicable
                // 1) CoreId itself is given (Only IOA, IOH supports)
                // 2) If neither coreId nor datasourceId is given (Not yet supported)

                isCoreCreatedNew = false;
                // error is reset to a new Error only here. On the datasourceId success path error
                // is left as the caller passed it in.
                if (req.coreId > 0)
                {
                    coreId = req.coreId;
                    error = new Error();
                    act = true;
                }
                else if (req.dataSource.datasourceId > 0)
                {
                    // The given datasourceId should ideally map to the schema type. Activate
                    // further check only if the schemaType is not available
                    DCubeDataContract.DataSourceInfoWrap dsInfo = GetDataSourceInfoWrap(userId, req.dataSource.datasourceId);
                    // An error already on the wrapper is passed through as it is. A wrapper with
                    // no error but a missing or mismatched data source becomes error 10583.
                    if ((dsInfo != null) && (dsInfo.error != null) && (dsInfo.error.errorCode > 0))
                    {
                        error = dsInfo.error;
                    }
                    else if ((dsInfo == null) || (dsInfo.datasource == null) || (dsInfo.datasource.dataSourceId != req.dataSource.datasourceId))
                    {
                        error = common.utils.AddMsgError(10583, string.Format(
                            "Core information could not be fetched for the input datasourceId {0}", req.dataSource.datasourceId), logTag);
                    }
                    else
                    {
                        coreId = dsInfo.datasource.coreId;
                        LogUtil.getLogger().DebugLvl(logTag, 2, "Fetched coreId {0} for datasourceid {1}",
                            coreId, dsInfo.datasource.dataSourceId);
                        act = true;
                    }
                }
                else
                {
                    // Earlier we defaulted schema id as 3 if its not given by cloud. Since
                    // we enabled Backup datasource now we needed to set an appropriate schematype
                    // like given below, we need to get it from datasourceSubType
                    if (String.IsNullOrWhiteSpace(req.collectionReq.schemaType))
                    {
                        // find operation is used directly here instead of using our dot net extension finder like
                        // GetParaByID in the given below statement which uses PropertyComparer since it is a generic
                        // list. In our case, it is a governed list and not a general one, which has SEProperty as
                        // objects, so cannot use that

                        SEProperty dsSubType = req.dataSource.properties?.Find(
                            prop => prop.propertyName?.Equals("datasourceSubType") ?? false);

                        string dataSourceSubType = dsSubType?.propertyValue;
                        // This writes into the caller's request, so the schema type it fills in is
                        // also seen after this method returns.
                        req.collectionReq.schemaType = getSchemaType(req.dataSource, dataSourceSubType);
                    }

                    // The extra attribute bits are ORed in, so any bits already in the request are
                    // kept.
                    req.collectionReq.attribute |= getAdditioanalCoreAttribute(req.dataSource.datasourceType);
                    // datasourceId is already empty and we need to create collection together with
                    // its datasource information. This is the case happening in new UI where both
                    // collection and datasource is created togethe.r
                    CollectionsResp coreResp = null;

                    // Only the cloud path gets collectionInternalReq. The server path creates the
                    // collection without it.
                    if (common.AnalyticsEngineImpl.IsCloudMode(req.collectionReq.ciserver.cloudID))
                    {
                        coreResp = new CollectionHandler().CreateCloudCollection(
                            req.collectionReq, collectionInternalReq, userId, req.dataSource.datasourceType);
                    }
                    else
                    {
                        coreResp = new CollectionHandler().CreateCollection(req.collectionReq, userId, req.dataSource.datasourceType);
                    }

                    if (coreResp == null)
                    {
                        error = common.utils.AddMsgError(10581, string.Format(
                            "Empty object returned, Core creation failed"), logTag);
                    }
                    else if (coreResp.error != null && coreResp.error.errorCode > 0)
                    {
                        error = coreResp.error;
                    }
                    else if ((coreResp.collections == null) || ((coreResp.collections.Count == 0)) 
                                || (coreResp.collections[0].coreId == 0))
                    {
                        error = common.utils.AddMsgError(10581, string.Format(
                            "Core creation failed"), logTag);
                    }
                    else
                    {
                        coreId = coreResp.collections[0].coreId;
                        isCoreCreatedNew = true;
                        act = true;
                    }
                }

                return act;
            }
        }

        private SEConnectionProperty PopulateConnection(DataRow row)
        {
            if (row == null)
            {
                return null;
            }

            SEConnectionProperty connectionProperty = new SEConnectionProperty();
            // Missing numeric columns become 0 rather than null.
            connectionProperty.connectionId = row.Field<int?>(dbDatasourceHandler.ESEConnectionProperty.connectionId.ToString()) ?? default(int);
            connectionProperty.connectionName = row.Field<string>(dbDatasourceHandler.ESEConnectionProperty.connectionName.ToString());
            connectionProperty.machineName = row.Field<string>(dbDatasourceHandler.ESEConnectionProperty.machineName.ToString());                        
            connectionProperty.username = row.Field<string>(dbDatasourceHandler.ESEConnectionProperty.username.ToString());

            string pwd = row.Field<string>(dbDatasourceHandler.ESEConnectionProperty.password.ToString());
            // A blank password leaves connectionProperty.password unset. Otherwise the stored
            // value is decrypted and then encoded again before it is returned.
            if(!String.IsNullOrWhiteSpace(pwd))
            {
                pwd = dmConf.GetDecryptedPassword(pwd);
                pwd = dmConf.encodePass(pwd);
                connectionProperty.password = pwd;
            }
            connectionProperty.domain = row.Field<string>(dbDatasourceHandler.ESEConnectionProperty.domain.ToString());
            connectionProperty.port = row.Field<int?>(dbDatasourceHandler.ESEConnectionProperty.port.ToString()) ?? default(int);
            connectionProperty.url = row.Field<string>(dbDatasourceHandler.ESEConnectionProperty.url.ToString());
            connectionProperty.attribute = row.Field<int?>(dbDatasourceHandler.ESEConnectionProperty.attribute.ToString()) ?? default(int);
                        
            // A missing time falls back to DateTime's default value before it is converted to Unix
            // time.
            DateTime tempTime = row.Field<DateTime?>(dbDatasourceHandler.ESEConnectionProperty.createTime.ToString()) ?? default(DateTime);
            connectionProperty.createUTCTime = DM2WebLib.Utilities.getUnixTimeFromDateTime(tempTime);

            tempTime = row.Field<DateTime?>(dbDatasourceHandler.ESEConnectionProperty.modifiedTime.ToString()) ?? default(DateTime);
            connectionProperty.modifiedUTCTime = DM2WebLib.Utilities.getUnixTimeFromDateTime(tempTime);

            return connectionProperty;
        }

        private static JToken getJsonParsedObject(string inputString)
        {
            // The fallback is the raw string held as a JToken. A null input gives an empty-string
            // token, and the StartsWith call below then throws on null and is swallowed by the
            // catch.
            var parsedObj = (JToken)(inputString ?? string.Empty);
            try
            {
                // Only text starting with "[" or "{" is parsed. If parsing fails, the plain string
                // token is returned.
                if (inputString.StartsWith("[") || inputString.StartsWith("{"))
                {
                    var jsonObj = JsonConvert.DeserializeObject(inputString);
                    parsedObj = (JToken)(jsonObj);
                }
            }
            catch (Exception ex)
            {
                // DO Nothing
            }

            return parsedObj;
        }
        
        /// <summary>
        /// Any json value that is meant to be an array should be trimmed for double quoted expresion as we are 
        /// going to serialize it as a byte array in our api code. This is very common scenario for
        /// table browse configuration, header to be given in the correct order
        /// SEA team expects values such as columns, field_datatype and headers to be given as
        /// a serialized string. Call the customized trimUpdatePropertyValue for any specific json
        /// property and value pair that is to be defaulted with certain behaviour
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        private string updateJsonSEAPropertyValue(string propertyName, string propertyValue, int userId, int dataSourceId, string collectionName, JObject schemaObj)
        {
            String logTag = "updateJsonSEAPropertyValue";
            try
            {
                if (!string.IsNullOrWhiteSpace(propertyName) && !string.IsNullOrWhiteSpace(propertyValue))
                {
                    switch (propertyName)
                    {
                        case "columns":
                        case "headers":
                        case "field_datatype":
                            // Only double quotes at the two ends are stripped. For example
                            // "\"[a,b]\"" becomes "[a,b]".
                            propertyValue = propertyValue.Trim("\"".ToCharArray());
                            break;

                        case "lookupparams":
                            // Any exception from the lookup processing is logged; a lookup not
                            // yet filtered becomes an empty array.
                            propertyValue = getLookupProcessedValue(userId, propertyValue, dataSourceId, collectionName, schemaObj);
                            break;
                        
                        case "dswebhookconfig":
                            propertyValue = getWebhookProcessedValue(userId, propertyValue);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(logTag, e);
            }

            return propertyValue;
        }

        private string getLookupProcessedValue(int userId, string propertyValue, int dataSourceId, string collectionName, JObject schemaObj)
        {
            String logTag = "getLookupProcessedValue";
            String retValue = propertyValue;
            try
            {
                // Intent here is to ensure that that we are not passing any name 
                // parameter here because its not needed and is really user provided
                // property. 

                // We need to ensure here that both blending_fields and web_min_query_fields
                // are reset with the given value
                var jArray = JArray.Parse(propertyValue);
                // An empty array is returned unchanged, and the schema is not updated.
                if (jArray.Any())
                {
                    JArray sanitizedArray = new JArray();
                    Dictionary<string, CVSchemaFieldLocal> cvSchemaFieldLocals = new Dictionary<string, CVSchemaFieldLocal>();
                    foreach (JObject doc in jArray.Children<JObject>())
                    {
                        string type = (string)(doc["type"] ?? string.Empty);
                        // A missing value is read as 0 and the entry is dropped. A value that is
                        // not a number throws, and the catch returns an empty array.
                        int value = (int)(doc["value"] ?? 0);

                        // Only entries whose type is exactly "datasource", case-sensitive, with a
                        // positive id are kept.
                        if (string.IsNullOrWhiteSpace(type) || (value <= 0) ||
                            !type.Equals("datasource"))
                        {
                            LogUtil.getLogger().DebugLvl(logTag, 2, "Invalid type or value provided. Type [{0}], sourcevalue [{1}]", type, value);
                            continue;
                        }
                                                

                        // At this place we should get the datasource microservice type and the linked fields
                        // Fetch the permission set for the selected data source
                        DCubeDataContract.DataSourceInfo selectedDsInfo = GetDataSourceInfo(userId, value);
                        // An entry is kept only if GetDataSourceInfo returns the same id for this
                        // user. Otherwise it is dropped without an error.
                        if((selectedDsInfo != null) && (selectedDsInfo.dataSourceId == value))
                        {
                            string selectFields = (string)doc["selectFields"];
                            var aliasFieldMappingObj = (JObject)(dynamic)doc["alias"];
                            selectFieldsWithSchema(userId, selectedDsInfo.dataSourceId, selectFields, aliasFieldMappingObj,
                                (JObject)(dynamic)schemaObj[value.ToString()], cvSchemaFieldLocals);
                            // type and value are removed so the stored lookup holds only the field
                            // selection and alias.
                            doc.Remove("type");
                            doc.Remove("value");
                            sanitizedArray.Add(doc);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(logTag, 2, "Current user [{0}] doesn't have permission on datasource [{1}]", userId, value);
                        }
                    }

                    // Update the returnn value
                    retValue = sanitizedArray.ToString();

                    // We should update the schema object only if the original request was from
                    // UI. Append the cv schema fields retrieved from lookup tables to current
                    // schema and update the same
                    updateDsSchemaWithBlendingFields(userId, dataSourceId, collectionName, cvSchemaFieldLocals);
                }
            }
            catch (Exception ex)
            {
                // An exception before the filtered array is taken gives an empty array; one in the
                // schema update after it keeps the filtered array.
                if (retValue == propertyValue)
                    retValue = new JArray().ToString();
                LogUtil.getLogger().logException(logTag, ex);
            }

            LogUtil.getLogger().DebugLvl(logTag, 5,"Input value [{0}] and output response [{1}])", propertyValue, retValue);
            return retValue;
        }
    }
}
