/*
 * Reads, deletes and updates indexing datasources for one part of DatasourceHandler, passing
 * database work to dbDatasourceHandler and data deletion to a REST call on the datasource's
 * indexing server. The permission-checked lookup GetDataSourceInfo(userId, datasourceId,
 * permissionType, coreId, ref error) calls GetDataSourcesBasicInfo and keeps its first row.
 * JobOperation and DeleteDatasourceData both go through that lookup before acting. Property reads
 * go through GetDataSourceProperties, which GetDataSourceProperty, GetDataSourceDeleteProperties
 * and GetDatasourceInfoFromDB build on. The request-style methods check userId and datasourceId
 * first and put failures into an Error object or a response's error field rather than throwing,
 * while GetDatasourceInfoFromDB throws on failure.
 */
using com.pelvevel.biz.indexing.datacontract;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using DM2WebDB.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using IRConstants;
using com.pelvevel.biz.common;
using com.pelvevel.biz.analytice.indexing;
using System.Threading.Tasks;
using com.pelvevel.biz.serviceframework;
using VelviVio;
using System.Net;


namespace com.pelvevel.biz.sea
{
    public partial class DatasourceHandler
    {
        public DM2ContentIndexingMsg.Error DeleteDatasource(int userId, int datasourceId, int coreId, bool forceDelete)
        {
            // Passes a null cloud property list, so this is the same as the five-argument overload
            // with no cloud properties.
            return this.DeleteDatasource(userId, datasourceId, coreId, forceDelete, default(List<NameValuePair>));
        }

        public DM2ContentIndexingMsg.Error DeleteDatasource(int userId, int datasourceId, int coreId, bool forceDelete, List<NameValuePair> cloudProperty)
        {
            // Fills the fifth argument with false. DeleteOrphanCollection is the caller that
            // passes true there.
            return this.DeleteDatasource(userId, datasourceId, coreId, forceDelete, false, cloudProperty);

        }

        public DM2ContentIndexingMsg.Error DeleteOrphanCollection(int userId, int coreId)
        {
            // Calls the full overload with datasource id 0, forceDelete true, the fifth flag true
            // and no cloud properties, so only the core id identifies what is removed.
            return this.DeleteDatasource(userId, 0, coreId, true, true, null);
        }

        public DM2ContentIndexingMsg.Error DeleteCloudDataSource(int userId, int cloudId)
        {
            string functionname = "DatasourceHandler:DeleteCloudDataSource";
            // Logged at error level, so the request is recorded even when debug logging is turned
            // down.
            LogUtil.getLogger().Error(functionname, "Performing delete of entire datasource and collection information under cloudId {0} by userId {1}", cloudId, userId);
            // The database handler does the whole delete for the cloud. Its Error is logged and
            // returned unchanged.
            DM2ContentIndexingMsg.Error deleteResp = new dbDatasourceHandler().DeleteCloudDataSource(userId, cloudId);
            LogUtil.getLogger().Error(functionname, "Response returned for delete cloud {0} is {1}", cloudId, global::com.pelvevel.biz.common.utils.EncodeWrapper(deleteResp));
            return deleteResp;
        }


        /// <summary>
        /// Adds the "appname" and "candelete" properties of every datasource in the response to
        /// that datasource's properties list. It changes the objects in resp in place and returns
        /// nothing.
        /// </summary>
        private void GetDataSourceDeleteProperties(DM2ContentIndexingMsg.GetCollectionsResp resp)
        {
            // A null response or an empty collection list leaves resp as it is and makes no
            // database call.
            if (resp != null && resp.collections != null && resp.collections.Count > 0)
            {
                // The ids from every collection are gathered first, so all properties come back
                // from one GetDataSourceProperties call and not one call per datasource.
                List<int> datasourceids = new List<int>();
                foreach (DM2ContentIndexingMsg.SECollectionInfo collInfo in resp.collections)
                {
                    if (collInfo != null)
                    {
                        foreach (DM2ContentIndexingMsg.SEDataSource ds in collInfo.datasources)
                        {
                            if (ds != null)
                            {
                                datasourceids.Add(ds.datasourceId);
                            }
                        }
                    }
                }

                List<string> propertyNames = new List<string>();
                propertyNames.Add("appname");
                propertyNames.Add("candelete");
                // The result maps datasource id to a name-to-value dictionary holding the two
                // requested properties.
                Dictionary<int, Dictionary<string, string>> dataSourceIdPropDictionary = GetDataSourceProperties(0, datasourceids, null, propertyNames);

                // The collections are filled in parallel, capped at MaxParallelism threads. Each
                // SEDataSource is written by the one iteration that owns its collection, and the
                // shared dictionary is only read.
                System.Threading.Tasks.Parallel.ForEach(resp.collections, new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = MaxParallelism }, (collInfo) =>
                {
                    // Nothing is added when the database returned no properties for any
                    // datasource.
                    if (collInfo != null && dataSourceIdPropDictionary != null && dataSourceIdPropDictionary.Count > 0)
                    {
                        foreach (DM2ContentIndexingMsg.SEDataSource ds in collInfo.datasources)
                        {
                            List<DM2ContentIndexingMsg.SEProperty> propList = ds.properties;
                            Dictionary<string, string> propInfoDictionary;
                            // A datasource with no entry in the lookup keeps its existing
                            // properties untouched.
                            if (dataSourceIdPropDictionary.TryGetValue(ds.datasourceId, out propInfoDictionary))
                            {
                                foreach (KeyValuePair<string, string> nvPair in propInfoDictionary)
                                {
                                    // A datasource whose list was null gets a new list. The
                                    // existing list is appended to, not replaced, so earlier
                                    // properties stay.
                                    if (propList == null)
                                    {
                                        propList = new List<DM2ContentIndexingMsg.SEProperty>();
                                    }

                                    DM2ContentIndexingMsg.SEProperty prop = new DM2ContentIndexingMsg.SEProperty();
                                    prop.propertyName = nvPair.Key;
                                    prop.propertyValue = nvPair.Value;
                                    propList.Add(prop);
                                }
                                // Writing the list back is needed for the case where a new list
                                // was created above.
                                ds.properties = propList;
                            }
                        }
                    }
                });
            }
        }

        public DCubeDataContract.DataSourceInfoWrap GetDataSourceInfoWrap(int userId, int datasourceId)
        {
            // Returns the whole wrapper, error included, with ignoreCache false.
            return this.GetDataSourceInfoFromCache(datasourceId, userId, false);
        }

        /// <summary>
        /// This function fetches datasource information for input datasourceid for a user
        /// </summary>
        /// <param name="userId">UserId to whom datasource should be fetched for</param>
        /// <param name="datasourceId">datasource id to fetch information for</param>
        /// <returns>DataSourceInfo</returns>
        public DCubeDataContract.DataSourceInfo GetDataSourceInfo(int userId, int datasourceId, bool ignoreCache)
        {
            // Only the datasource part of the wrapper is returned, so any error from the lookup is
            // dropped here. Use the ref-error overload to see it.
            return this.GetDataSourceInfoFromCache(datasourceId: datasourceId, userId: userId, ignoreCache: ignoreCache).datasource;
        }

        public DCubeDataContract.DataSourceInfo GetDataSourceInfo(int userId, int datasourceId)
        {
            // Same as the three-argument overload with ignoreCache false.
            return this.GetDataSourceInfoFromCache(datasourceId, userId, false).datasource;
        }

        /// <summary>
        /// This function fetches datasource information for input datasourceid for a user
        /// </summary>
        /// <param name="userId">UserId to whom datasource should be fetched for</param>
        /// <param name="datasourceId">datasource id to fetch information for</param>
        /// <param name="error">Any error during transaction will be updated in it</param>
        /// <returns>DataSourceInfo</returns>
        public DCubeDataContract.DataSourceInfo GetDataSourceInfo(int userId, int datasourceId, ref DM2ContentIndexingMsg.Error error)
        {
            // Unlike the overloads above, this one copies the wrapper's error into the caller's
            // variable.
            DCubeDataContract.DataSourceInfoWrap resp = this.GetDataSourceInfoFromCache(datasourceId, userId, false);
            // error is always overwritten, even when the lookup succeeded and resp.error is null
            // or holds no code.
            error = resp.error;
            return resp.datasource;

        }

        /// <summary>
        /// This function fetches datasource information for input datasourceid for a user
        /// </summary>
        /// <param name="userId">UserId to whom datasource should be fetched for</param>
        /// <param name="datasourceId">datasource id to fetch information for</param>
        /// <param name="permissionType">access permission to verify on the datasource (VIEW, EDIT, DELETE)</param>
        /// <param name="coreId">Optional core id</param>
        /// <param name="error">Any error during transaction will be updated in it</param>
        /// <returns>DataSourceInfo</returns>
        public DCubeDataContract.DataSourceInfo GetDataSourceInfo(int userId, int datasourceId, DCubeCapability permissionType, int coreId, ref DM2ContentIndexingMsg.Error error)
        {
            // Stays null on every failure path. The caller must check error, or test for null,
            // before using the result.
            DCubeDataContract.DataSourceInfo info = null;
            string functionname = "GetDataSourceInfo";

            // A missing user is checked before the ids, so a request with both problems reports
            // UserInfoEmpty.
            if (userId <= 0)
            {
                error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.UserInfoEmpty
                  , string.Format("Input userinformation is emtpy"), functionname);
            }
            else if (datasourceId <= 0 && coreId <= 0)
            {
                error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidDatasourceIdInput
                  , string.Format("Invalid datasource id and coreId  provided"), functionname);
            }
            else
            {
                // The type is fixed to FS, cloudId is 0 and the Solr URL is not resolved. The
                // permissionType passed in goes to the database query.
                DCubeDataContract.DataSourceBasicInfo basicInfoResp = this.GetDataSourcesBasicInfo(userId, datasourceId, coreId, DM2ContentIndexingMsg.SEDSType.FS, 0, false, permissionType);

                // In the shown code GetDataSourcesBasicInfo always returns an object, so this
                // branch covers callers that return null.
                if (basicInfoResp == null)
                {
                    error = new DM2ContentIndexingMsg.Error()
                    {
                        errorCode = (int)IndexingErrorCodes.InvalidDatasourceIdInput,
                        errLogMessage = "No response received"
                    };
                }
                else if (basicInfoResp.error != null && basicInfoResp.error.errorCode > 0)
                {
                    error = basicInfoResp.error;
                }
                else if (basicInfoResp.datasources == null || basicInfoResp.datasources.Count <= 0)
                {
                    error = new DM2ContentIndexingMsg.Error()
                    {
                        errorCode = (int)IndexingErrorCodes.UserNoPermissionForDS,
                        errLogMessage = "User may not have permission on this datasource"
                    };
                }
                else
                {
                    // Only the first row is used. When coreId is given without a datasourceId, the
                    // query may return more rows, and the rest are ignored.
                    info = basicInfoResp.datasources[0];
                }
            }

            // Errors are only logged at DB1 debug level here. The caller is told through the ref
            // parameter.
            if (error != null && error.errorCode > 0)
            {
                LogUtil.getLogger().DebugLvl(functionname, EvLogLevel.DB1, "Error ([{0}],[{1}]) while retrieving for input userid [{2}] and datasourceId [{3}]"
                  , error.errorCode, error.errLogMessage, userId, datasourceId);
            }

            return info;
        }


        /// <summary>
        /// This functions returns the summary information for all the data sources associated with a user(For the data cube)
        /// </summary>
        public DCubeDataContract.DataSourceBasicInfo GetDataSourcesBasicInfo(int userId, int datasourceId = 0, int coreId = 0, DM2ContentIndexingMsg.SEDSType type = DM2ContentIndexingMsg.SEDSType.FS, 
            int cloudId = 0, bool retrieveSolrUrl = false, DCubeCapability permissionType = DCubeCapability.NONE, bool retrieveOnlyIfHandlerExists = false)
        {
            string functionName = "DatasourceHandler:GetDataSourceBasicInfo";
            // The response is returned in every case. When no rows match, datasources stays null
            // and error stays unset, and callers must treat null as empty.
            DCubeDataContract.DataSourceBasicInfo response = new DCubeDataContract.DataSourceBasicInfo();

            if (userId <= 0)
            {
                response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.UserInfoEmpty
                  , string.Format("Input userinformation is emtpy"), functionName);
            }
            else
            {
                dbDatasourceHandler dbhandler = new dbDatasourceHandler();
                // All filters go to the database query as they are. Zero ids and the NONE
                // permission are the defaults from the signature.
                System.Data.DataTable dtTable = dbhandler.GetBasicDSInfo(userId, datasourceId, coreId, (int)type, cloudId, (int)permissionType, retrieveOnlyIfHandlerExists);

                if (dtTable != null && dtTable.Rows.Count > 0)
                {
                    // Each row becomes a DataSourceInfo through ConvertDataRowToDatsourceInfo.
                    // retrieveSolrUrl is passed on and the last flag is always true.
                    response.datasources = (from row in dtTable.Rows.Cast<System.Data.DataRow>() select ConvertDataRowToDatsourceInfo(row, retrieveSolrUrl, true)).ToList();
                }
                // The count is computed with a null guard because datasources is not set when the
                // table is empty.
                LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Total rows returned [{0}] for input userId [{1}], datasourceId [{2}], coreId [{3}], type [{4}], cloudId [{5}]", response.datasources != null ? response.datasources.Count : 0, userId, datasourceId, coreId, type, cloudId);
            }

            return response;
        }


        /// <summary>
        /// This functions returns the latest history information for given datasource id
        /// </summary>
        public DM2ContentIndexingMsg.DataSourceHistoryResp GetDataSourceHistory(int userId, int datasourceId)
        {
            string functionName = "DatasourceHandler:GetDataSourceHistory";
            DM2ContentIndexingMsg.DataSourceHistoryResp response = new DM2ContentIndexingMsg.DataSourceHistoryResp();

            // Any exception, including one from the lookup or from DoGetDataSourceHistory, becomes
            // an InternalErrorCode error in the response, and nothing is thrown to the caller.
            try
            {
                if (userId <= 0)
                {
                    response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.UserInfoEmpty
                      , string.Format("Input userinformation is emtpy"), functionName);
                }
                else if (datasourceId <= 0)
                {
                    response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidDatasourceIdInput
                      , string.Format("Invalid datasource id provided"), functionName);
                }
                else
                {
                    // Uses the plain lookup without a permission filter, so any datasource the
                    // basic-info query returns for this user passes.
                    DCubeDataContract.DataSourceInfo info = GetDataSourceInfo(userId, datasourceId);
                    // The type check runs before the id check, so a database-only datasource is
                    // rejected even when its id matches.
                    if (info != null && DataSourceTypeInfo.IsDBOnlyDataSourceType(info.dataSourceType.ToString()))
                    {
                        response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.RestrictedDataSourceType
                            , string.Format("Database only datasource doesn't support scheduling. Id [{0}]", datasourceId), functionName);
                    }
                    else if (info != null && info.dataSourceId == datasourceId)
                    {
                        // The whole response object is replaced, so the error set on the earlier
                        // object is not kept.
                        response = DoGetDataSourceHistory(userId, info);
                    }
                    else
                    {
                        response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidDatasourceIdInput
                          , string.Format("Couldn't fetch Datasource information for id {0} and userid {1}", datasourceId, userId), functionName);
                    }
                }
            }
            catch (Exception ex)
            {
                response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InternalErrorCode
                  , "Error in fetching datasource history.  Error Msg: " + ex.Message, functionName);
                LogUtil.getLogger().logException(functionName, ex);
            }
            return response;
        }


        /// <summary>
        /// Follows the same checks as GetDataSourceHistory and then hands off to DoGetStatus with
        /// jobId. The default empty jobId is passed through as it is.
        /// </summary>
        public DM2ContentIndexingMsg.SEJobResp GetStatus(int userId, int datasourceId, string jobId = "")
        {
            string functionName = "DatasourceHandler:GetStatus";
            DM2ContentIndexingMsg.SEJobResp response = new DM2ContentIndexingMsg.SEJobResp();

            try
            {
                if (userId <= 0)
                {
                    response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.UserInfoEmpty
                      , string.Format("Input userinformation is emtpy"), functionName);
                }
                else if (datasourceId <= 0)
                {
                    response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidDatasourceIdInput
                      , string.Format("Invalid datasource id provided"), functionName);
                }
                else
                {
                    // The lookup has no permission filter. Database-only types are refused before
                    // the id is compared.
                    DCubeDataContract.DataSourceInfo info = GetDataSourceInfo(userId, datasourceId);
                    if (info != null && DataSourceTypeInfo.IsDBOnlyDataSourceType(info.dataSourceType.ToString()))
                    {
                        response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.RestrictedDataSourceType
                            , string.Format("Database only datasource doesn't support scheduling. Id [{0}]", datasourceId), functionName);
                    }
                    else if (info != null && info.dataSourceId == datasourceId)
                    {
                        // The result of DoGetStatus replaces the response object built above.
                        response = DoGetStatus(userId, info, jobId);
                    }
                    else
                    {
                        response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidDatasourceIdInput
                          , string.Format("Couldn't fetch Datasource information for id {0} and userid {1}", datasourceId, userId), functionName);
                    }
                }
            }
            catch (Exception ex)
            {
                response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InternalErrorCode
                  , "Error in fetching datasource status.  Error Msg: " + ex.Message, functionName);
                LogUtil.getLogger().logException(functionName, ex);
            }
            return response;
        }

        public DM2ContentIndexingMsg.SEJobResp JobOperation(int userId, int datasourceId, bool stopJob, int jobId = 0, string jobOp = null)
        {
            // Same operation with no job request parameters.
            return JobOperation(userId, datasourceId, stopJob, null, jobId, jobOp);
        }

        /// <summary>
        /// Starts a new job for the input datasource or stops if the stopJob flag is set
        /// </summary>
        public DM2ContentIndexingMsg.SEJobResp JobOperation(int userId, int datasourceId, bool stopJob, DCubeDataContract.JobRequestParams reqParams, int jobId = 0, string jobOp = null)
        {
            string functionName = "DatasourceHandler:JobOperation";
            DM2ContentIndexingMsg.SEJobResp response = new DM2ContentIndexingMsg.SEJobResp();
            // Logs the request before any checks, so rejected requests are recorded too.
            LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.INFO, "Request received to {0} job for datasourceId {1} by user {2}", stopJob ? "stop" : "start", datasourceId, userId);

            try
            {
                if (userId <= 0)
                {
                    response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.UserInfoEmpty
                      , string.Format("Input userinformation is emtpy"), functionName);
                }
                else if (datasourceId <= 0)
                {
                    response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidDatasourceIdInput
                      , string.Format("Invalid datasource id provided"), functionName);
                }
                else
                {
                    //Check if the user has edit permission on the datasource
                    DM2WebDB.dmSecurity dmsecurity = new DM2WebDB.dmSecurity();
                    // Edit rights are checked first as the PROTECT_ENTITY_PROTECT permission on a
                    // CLIENT_GROUP entity whose id is the datasource id. On failure no datasource
                    // lookup is done.
                    if (!dmsecurity.CheckPermissionOnEntity(userId, (int)PermissionID.PROTECT_ENTITY_PROTECT, CvEntitiesMsg.EntityType.CLIENT_GROUP, datasourceId))
                    {
                        response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.UserNoPermissionForDS
                          , string.Format("User doesn't have edit permission on the datasource [{0}] and userid [{1}]", datasourceId, userId), functionName);
                    }
                    else
                    {
                        // Starts as an empty Error so the ref call always has an object to
                        // overwrite. Only a positive code counts as failure.
                        DM2ContentIndexingMsg.Error basicinfoError = new DM2ContentIndexingMsg.Error();
                        // A second check through the basic-info query with EDIT permission. An
                        // empty result here becomes UserNoPermissionForDS.
                        DCubeDataContract.DataSourceInfo info = GetDataSourceInfo(userId, datasourceId, DCubeCapability.EDIT, 0
                          , ref basicinfoError);

                        if (basicinfoError != null && basicinfoError.errorCode > 0)
                        {
                            response.error = basicinfoError;
                        }
                        else
                        {
                            // The whole response from DoJobOperation is returned, including its
                            // own error field.
                            response = DoJobOperation(userId, info, stopJob, reqParams, jobId, jobOp);
                        }
                    }
                }
            }
            catch (CustomException ex)
            {
                response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)ex.ErrorCode
                  , "Error in job processing.  Error Msg: " + ex.Message, functionName);
                LogUtil.getLogger().logException(functionName, ex);
            }
            catch (Exception ex)
            {
                response.error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InternalErrorCode
                  , "Error in job processing.  Error Msg: " + ex.Message, functionName);
                LogUtil.getLogger().logException(functionName, ex);
            }
            return response;
        }

        public DM2ContentIndexingMsg.Error UpdateDSExternalProperty(int userId, int datasourceId, string propertyName, string propertyValue)
        {
            string functionName = "DatasourceHandler::UpdateDSExternalProperty";
            // This placeholder is replaced by the result of the list overload on the next
            // statement.
            var updatePropResp = new DM2ContentIndexingMsg.Error();

            // Wraps the single name and value into a one-element property list and sends it to the
            // list overload.
            updatePropResp = (UpdateDSExternalProperty(userId, datasourceId
                , new List<DM2ContentIndexingMsg.SEProperty>() { new DM2ContentIndexingMsg.SEProperty() { propertyName = propertyName, propertyValue = propertyValue } }));

            // The property value is written to the debug log together with the outcome.
            LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Updating datasourceId {0} with property name [{1}] and value [{2}] by user [{3}] resulted in response status [{4}] and message [{5}]", datasourceId, propertyName, propertyValue, userId, updatePropResp.errorCode, updatePropResp.errLogMessage);
            return updatePropResp;
        }

        /// <summary>
        /// Sets the MarkedForDeletion attribute on the datasource record. Returns an Error with no
        /// code on success, or the database or exception details on failure.
        /// </summary>
        public DM2ContentIndexingMsg.Error MarkDSForDeletion(int userId, int dsId)
        {
            string functionName = "DatasourceHandler::MarkDSForDeletion";
            var deleteDSResp = new DM2ContentIndexingMsg.Error();

            try
            {
                DM2ContentIndexingMsg.SEDataSource dataSource = new DM2ContentIndexingMsg.SEDataSource();
                DatasourceHandler dshandler = new DatasourceHandler();

                // Only the id and the attribute are set on this object, so the update carries
                // nothing else from the datasource.
                DM2ContentIndexingMsg.SEDataSource updateDS = new DM2ContentIndexingMsg.SEDataSource()
                {
                    datasourceId = dsId,
                    attribute = (int)DM2ContentIndexingMsg.DSAttribute.MarkedForDeletion
                };

                var dbhandler = new dbDatasourceHandler();
                int errCode = 0;
                string errMessage = "";
                // The core id comes from the database for this datasource and user, because the
                // update call needs it.
                int coreId = new dbDatasourceHandler().GetCoreId(dsId, userId);
                // The database call reports failure through errCode and errMessage instead of
                // throwing.
                dbhandler.UpdateDataSource(updateDS, userId, coreId, ref errCode, ref errMessage);

                // Only a positive errCode counts as failure. Zero or a negative code is logged as
                // success.
                if (errCode > 0)
                {
                    deleteDSResp.errorCode = errCode;
                    deleteDSResp.errLogMessage = errMessage;
                    LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.INFO, "Error while updating datasource properties, dsid[{0}], Error[{1}]", dsId, errMessage);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Successfully updated properties for data source[{0}]", dsId);
                }

            }
            catch (Exception ex)
            {
                deleteDSResp.errorCode = (int)IndexingErrorCodes.InternalErrorCode;
                deleteDSResp.errLogMessage = ex.Message;
                LogUtil.getLogger().logException(functionName, ex);
            }


            return deleteDSResp;
        }

        /// <summary>
        /// Writes the given properties to the datasource through the database handler and returns
        /// an Error that has a code only on failure.
        /// </summary>
        public DM2ContentIndexingMsg.Error UpdateDSExternalProperty(int userId, int datasourceId, List<DM2ContentIndexingMsg.SEProperty> properties)
        {
            string functionName = "DatasourceHandler::UpdateDSExternalProperty";
            var deleteDSResp = new DM2ContentIndexingMsg.Error();

            try
            {
                dbDatasourceHandler handler = new dbDatasourceHandler();
                string errMessage = null;
                // A datasource object holding just the id and the property list is how the
                // database method receives the properties.
                DM2ContentIndexingMsg.SEDataSource dataSource = new DM2ContentIndexingMsg.SEDataSource();
                dataSource.datasourceId = datasourceId;
                dataSource.properties = properties;

                // The database method returns the error code and fills errMessage through the ref
                // parameter.
                int errCode = handler.UpdateDSExternalProperty(dataSource, userId, ref errMessage);
                // A zero or negative code leaves the returned Error empty, which callers read as
                // success.
                if (errCode > 0)
                {
                    deleteDSResp.errorCode = errCode;
                    deleteDSResp.errLogMessage = errMessage;

                }
            }
            catch (Exception ex)
            {
                // The exception is logged and reported to the caller as an internal error.
                deleteDSResp.errorCode = (int)IndexingErrorCodes.InternalErrorCode;
                deleteDSResp.errLogMessage = ex.Message;
                LogUtil.getLogger().logException(functionName, ex);
            }
            return deleteDSResp;

        }

        /// <summary>
        /// Returns null when the property is not set or the lookup gives no dictionary, so callers
        /// that convert the value must handle null.
        /// </summary>
        public string GetDataSourceProperty(int datasourceId, string propertyName)
        {
            string propertyValue = null;
            // Asks for one property. The list is given a capacity of 1 because it holds only that
            // one name.
            Dictionary<string, string> dsPropResp = GetDataSourceProperties(datasourceId, new List<string>(1) { propertyName });
            if (dsPropResp != null && dsPropResp.ContainsKey(propertyName))
            {
                propertyValue = dsPropResp[propertyName];
            }
            return propertyValue;
        }

        public int GetDSOwnerInfo(int datasourceId, int callerUserId)
        {
            var dbhandler = new dbDatasourceHandler();
            // The value comes straight from the database. callerUserId is only written to the log.
            int dsOwnerId = dbhandler.GetDataSourceOwnerInfo(datasourceId);
            LogUtil.getLogger().DebugLvl("DatasourceHandler:GetDSOwnerInfo", EvLogLevel.INFO, "Retrieved owner id [{0}] for input datasource [{1}] and caller userId [{2}]"
                , dsOwnerId, datasourceId, callerUserId);
            return dsOwnerId;
        }

        /// <summary>
        /// Returns the name-to-value dictionary for a single datasource, or null when the database
        /// has nothing for that id.
        /// </summary>
        public Dictionary<string, string> GetDataSourceProperties(int datasourceId, List<string> propertyNames)
        {
            Dictionary<string, string> propInfoDictionary = null;
            // Only the single id and the name list are passed. The id list and the single property
            // name are null.
            Dictionary<int, Dictionary<string, string>> resp = new dbDatasourceHandler().GetDataSourceProperties(datasourceId, null, null, propertyNames);
            // The outer dictionary is keyed by datasource id. A result that lacks this id is
            // treated the same as no result.
            if (resp != null && resp.Count > 0 && resp.ContainsKey(datasourceId))
            {
                propInfoDictionary = resp[datasourceId];
            }
            return propInfoDictionary;
        }

        public Dictionary<int, Dictionary<string, string>> GetDataSourceProperties(int datasourceId, List<int> datasourceIds, string propertyName, List<string> propertyNames)
        {
            // Passes straight to the database handler. The single id, the id list, the single name
            // and the name list are all forwarded, and GetDataSourceDeleteProperties uses the id
            // list with id 0.
            return new dbDatasourceHandler().GetDataSourceProperties(datasourceId, datasourceIds, propertyName, propertyNames);
        }


        /// <summary>
        /// Deletes indexed data of a datasource on its indexing server through an HTTP DELETE.
        /// deleteQuery narrows what is deleted and the flags shape the URL. Returns an Error with a
        /// code on any failure.
        /// </summary>
        public DM2ContentIndexingMsg.Error DeleteDatasourceData(int userId, int datasourceId, string deleteQuery, bool deleteOnlyDataSourceData, bool addDataSOurceIdForMultiNodeDS = true)
        {
            string functionName = "DatasourceHandler:DeleteDatasourceData";

            var errResp = new DM2ContentIndexingMsg.Error();
            // Logs the request before any checks.
            LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Request received for deleting data from datasourceId [{0}] by user {1} with deleteOnlyDataSourceData flag {2}", datasourceId, userId, deleteOnlyDataSourceData);

            try
            {
                // errResp is passed by ref, so the lookup's outcome replaces the Error created
                // above. The EDIT permission is required.
                DCubeDataContract.DataSourceInfo info = GetDataSourceInfo(userId, datasourceId, DCubeCapability.EDIT, 0
                 , ref errResp);

                if (errResp != null && errResp.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Error occurred. {0}", errResp.errLogMessage);
                }
                else if (info == null || info.dataSourceId == 0)
                {
                    errResp = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidDatasourceIdInput
                     , string.Format("Invalid datasource information provided"), functionName);
                }
                else
                {
                    // An audit entry is written for every type except FOLDERCLOUD. It is written
                    // before the server checks, so a delete that later fails is still audited.
                    if (info.dataSourceType != DM2ContentIndexingMsg.SEDSType.FOLDERCLOUD) {
                        DCubeAudit auditObj = new DCubeAudit();
                        auditObj.DeleteData(userId, info.dataSourceName, deleteQuery);
                    }

                    // The indexing server is found from the datasource's cloud id. A missing
                    // server or one with cloudID 0 or less stops the request.
                    DM2ContentIndexingMsg.CIServer server = SEACommonUtils.getSEAServer(info.cloudID);
                    if (server == null || server.cloudID <= 0)
                    {
                        errResp = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InvalidCIServer
                          , string.Format("Not able to fetch server for cloudID [{0}] ", server != null ? server.cloudID : -1), functionName);
                    }
                    else if (!SEACommonUtils.SeaPingCheck(server))
                    {
                        errResp = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.NodeRestUnreachable
                          , string.Format("Not able to reach server [{0}] ", server != null ? server.cIServerURL : "Empty/Null"), functionName);
                    }
                    else
                    {
                        // A SharePoint entity that belongs to a multi-node datasource gets a
                        // data_source filter. For id 42: empty query gives "data_source:42", and
                        // query "a:b" gives "a:b AND data_source:42". With
                        // addDataSOurceIdForMultiNodeDS false, "a:b" stays as it is.
                        if (info.dataSourceType == DM2ContentIndexingMsg.SEDSType.SHAREPOINTENTITY && info.multinodeDSId > 0)
                        {
                            deleteQuery = string.IsNullOrWhiteSpace(deleteQuery) ? string.Format("data_source:{0}", datasourceId) : ((addDataSOurceIdForMultiNodeDS) ? string.Format("{0} AND data_source:{1}", deleteQuery, datasourceId) : deleteQuery);
                        }

                        // The query string always starts with "?". When no query is given, the URL
                        // ends in a bare "?". Otherwise it becomes "?&q=<query>". The query is
                        // URL encoded before it is inserted.
                        string queryStringFormatter = "?";
                        string deleteUrl = null;
                        bool isMultinodeDS = false;
                        if (!String.IsNullOrWhiteSpace(deleteQuery))
                        {
                            queryStringFormatter = string.Format("{0}&q={1}", queryStringFormatter, WebUtility.UrlEncode(deleteQuery));
                        }

                        // A missing property reaches Convert.ToInt32 as null and becomes 0, so the
                        // datasource counts as not multi-message. A value that is not a number
                        // throws, and the outer catch reports it as an internal error.
                        isMultinodeDS = info.dataSourceType == DM2ContentIndexingMsg.SEDSType.SHAREPOINTENTITY
                            && SeaConstants.SP_MULTI_MESSAGE_DS_SOURCE_TYPE == Convert.ToInt32(this.GetDataSourceProperty(info.dataSourceId, SEADiscoveryConstants.SP_DS_SOURCE_TYPE));
                        // Multi-node clouds and SharePoint multi-message sources delete by core
                        // name through deleteCollectionData. All other datasources delete by
                        // datasource id through deletedata.
                        if (AnalyticsEngineImpl.IsMultiNodeDataSource(info.cloudID) || isMultinodeDS)
                        {
                            // This log line calls StartsWith on actualCoreName, so a null core
                            // name throws here and ends in the outer catch.
                            LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Datasource cloudid {0}, corename {1}, dsid {2}, starts with {3}"
                                , info.cloudID, info.actualCoreName, info.dataSourceType, info.actualCoreName.StartsWith(SeaConstants.SEA_CLOUD_CORE));
                            deleteUrl = SEACommonUtils.getRestBaseURL(server.cIServerURL)
                                   + string.Format("/datasource/{0}/deleteCollectionData", info.actualCoreName);
                        }
                        else
                        {
                            deleteUrl = SEACommonUtils.getRestBaseURL(server.cIServerURL)
                                 + string.Format("/datasource/{0}/deletedata", datasourceId);
                            // The includedatasource flag is only added on the per-datasource URL.
                            // On the collection URL, deleteOnlyDataSourceData has no effect.
                            if (deleteOnlyDataSourceData)
                            {
                                queryStringFormatter = string.Format("{0}&includedatasource=true", queryStringFormatter);
                            }
                        }

                        // Example for id 42, query "a:b" and deleteOnlyDataSourceData true: base
                        // URL + "/datasource/42/deletedata?&q=a%3Ab&includedatasource=true".
                        deleteUrl = deleteUrl + queryStringFormatter;
                        string errorResp = string.Empty;
                        // errorResp is filled by reference when the HTTP call reports an error.
                        // The body comes back as a string that may be empty.
                        var response = HttpUtil.Delete(deleteUrl, ref errorResp);
                        LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Delete data with request [{0}] and Response [{1}] ", deleteUrl, response);

                        // Parsing runs in its own try block so that a body that is not JSON gets a
                        // parse-specific message and does not reach the outer catch.
                        try
                        {
                            // An empty body is turned into null here instead of being parsed, so
                            // it falls into the unable-to-fetch branch below.
                            JObject deserializedResp = string.IsNullOrWhiteSpace(response) ? (JObject)null : JObject.Parse(response);
                            int errorCode = (int)IndexingErrorCodes.CollectionDataDelete;
                            bool unableToFetchResp = false;
                            // A non-empty errorResp counts as failure even when a body came back.
                            if (deserializedResp == null || !string.IsNullOrWhiteSpace(errorResp))
                            {
                                unableToFetchResp = true;
                            }
                            else if ((errorCode = deserializedResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()] != null ? (int)deserializedResp[SeaConstants.SEARESTRespConsts.errorCode.ToString()] : 0) > 0
                                || SEACommonUtils.IsJTokenNullOrEmpty(deserializedResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) || (int)deserializedResp[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)HttpStatusCode.OK)
                            {
                                // The body's code, which may be 0 when only httpCode failed, is
                                // passed with CollectionDataDelete as the fallback to
                                // SeaErrorCodeUtil.
                                errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, (int)IndexingErrorCodes.CollectionDataDelete);
                                // The server's errorMsg is used when present, otherwise a generic
                                // message.
                                string errMsg = deserializedResp[SeaConstants.SEARESTRespConsts.errorMsg.ToString()] != null ? (string)deserializedResp[SeaConstants.SEARESTRespConsts.errorMsg.ToString()] : "Failed to delete data";
                                errResp = global::com.pelvevel.biz.common.utils.AddMsgError(errorCode, errMsg, functionName);
                            }
                            else
                            {
                                LogUtil.getLogger().DebugLvl(functionName, EvLogLevel.DB4, "Data deleted for datasource " + datasourceId);
                            }

                            // Checked after the branches above, so the transport error text, when
                            // there is one, becomes the message with the UnableToFindSolrResp
                            // code.
                            if (unableToFetchResp)
                            {
                                string errMsg = !string.IsNullOrWhiteSpace(errorResp) ? errorResp : "Response object is null or errorResp exists";
                                errResp = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.UnableToFindSolrResp, errMsg, functionName);
                            }

                        }
                        catch (Exception ex2)
                        {
                            errResp = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InternalErrorCode
                                 , "Error while parsing response. Error Msg: " + ex2.Message, functionName);
                            LogUtil.getLogger().logException(functionName, ex2);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                errResp = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.InternalErrorCode
                  , "Error in deleting data in datasource.  Error Msg: " + ex.Message, functionName);
                LogUtil.getLogger().logException(functionName, ex);

            }
            return errResp;
        }
        /// <summary>
        /// Returns an Error with CoreAlreadyExistsErrorCode when one of the user's datasources
        /// already has this name, and an Error with no code otherwise.
        /// </summary>
        public DM2ContentIndexingMsg.Error isDataSourceNameExists(int userId, string datasourceName)
        {
            DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
            bool coreavailability = false;
            // Called with only the user id, so the defaults apply: type FS, no id, core or cloud
            // filter, and permission NONE.
            DCubeDataContract.DataSourceBasicInfo resp = this.GetDataSourcesBasicInfo(userId);
            if (resp != null && resp.datasources != null && resp.datasources.Any())
            {
                foreach (DCubeDataContract.DataSourceInfo info in resp.datasources)
                {
                    // The match is exact and case-sensitive. "Docs" and "docs" count as different
                    // names.
                    if (info.dataSourceName.Equals(datasourceName))
                    {
                        coreavailability = true;
                        break;
                    }
                }
            }

            if (coreavailability)
            {
                error = global::com.pelvevel.biz.common.utils.AddMsgError((int)IndexingErrorCodes.CoreAlreadyExistsErrorCode
               , string.Format("Core already exists for corename {0}", datasourceName), "DatasourceHandler::isDataSourceNameExists");
            }

            return error;
        }

        /// <summary>
        /// Returns the id of the first datasource with this exact, case-sensitive name in the
        /// user's basic-info list, or 0 when there is none.
        /// </summary>
        public int GetDataSourceId(int userId, string datasourceName)
        {
            int datasourceId = 0;
            // Uses the same default filters as isDataSourceNameExists, so both methods see the
            // same set of datasources.
            DCubeDataContract.DataSourceBasicInfo resp = this.GetDataSourcesBasicInfo(userId);
            if (resp != null && resp.datasources != null && resp.datasources.Any())
            {
                foreach (DCubeDataContract.DataSourceInfo info in resp.datasources)
                {
                    if (info.dataSourceName.Equals(datasourceName))
                    {
                        datasourceId = info.dataSourceId;
                        break;
                    }
                }
            }

            return datasourceId;
        }

        public int GetDataSourceId(int userId, int cloudId, string coreName, DM2ContentIndexingMsg.SEDSType dsType)
        {
            // The type enum is turned into its name and then into the numeric type id that the
            // database query takes. userId is only written to the log.
            var dsId = new dbDatasourceHandler().GetDataSourceId(cloudId, coreName, DataSourceTypeInfo.GetDataSourceTypeId(dsType.ToString()));
            LogUtil.getLogger().DebugLvl("DatasourceHandler::GetDataSourceId", EvLogLevel.INFO, "Retrieve DataSourceId [{0}] for input userid {1}, cloud {2}, corename {3} and type {4}", dsId, userId, cloudId, coreName, dsType.ToString());
            return dsId;
        }

        public int GetDataSourceId(int userId, int cloudId, string coreName)
        {
            // Any type: the data source of the first collection of this name on the cloud.
            var core = CollectionHandler.GetCollectionInfo(0, coreName, null, 0, 0, cloudId)?.FirstOrDefault();
            // Returns 0 when the collection lookup gives null or an empty list. Otherwise the
            // datasource id is looked up from the first collection's core id.
            return core == null ? 0 : new dbCollectionHandler().GetDataSourceId(core.coreId);
        }


        /// <summary>
        /// Reads the include path, user name and password properties of a datasource. Unlike most
        /// methods here, it throws on failure instead of returning an Error.
        /// </summary>
        public void GetDatasourceInfoFromDB(int datasourceId, out string dir, out string username, out string password)
        {
            var funcName = "CVWebSvc:GetDatasourceInfo";
            // The out values are set to empty strings first, so they hold a value even when the
            // method throws.
            dir = username = password = string.Empty;
            EvDebugDM2Wrapper logger = LogUtil.getLogger();
            try
            {
                string includeSelectionProp = "includedirectoriespath";
                string userNameProp = "username";
                string passwordProp = "password";

                List<string> propertyNames = new List<string>() { includeSelectionProp, userNameProp, passwordProp };
                // One database call fetches all three properties. Any of them missing from the
                // result becomes an empty string below.
                Dictionary<string, string> dsInfo = GetDataSourceProperties(datasourceId, propertyNames);
                if (dsInfo != null && dsInfo.Count != 0)
                {
                    // Input(Source) Path or Target Path
                    dir = dsInfo.ContainsKey(includeSelectionProp) ? dsInfo[includeSelectionProp] : string.Empty;
                    // A key that is present keeps its stored value as it is, including a null
                    // value.
                    username = dsInfo.ContainsKey(userNameProp) ? dsInfo[userNameProp] : string.Empty;
                    password = dsInfo.ContainsKey(passwordProp) ? dsInfo[passwordProp] : string.Empty;
                }
                else
                {
                    // A null or empty property dictionary is treated as failure. The catch below
                    // turns this into the exception that is rethrown.
                    throw new Exception(String.Format("Failed to retrieve datasource information from database. DatasourceId: [{0}]. {1}", datasourceId, Environment.NewLine));
                }
            }
            catch (Exception ex)
            {
                // The new exception's message names the datasource id but not the cause. The cause
                // is only written to the DB1 log on the next line.
                var errMsg = String.Format("Failed to retrieve datasource information from database. DatasourceId: [{0}]. Error: {1}", datasourceId, Environment.NewLine);
                logger.DebugLvl(funcName, EvLogLevel.DB1, ex.Message);
                throw new Exception(errMsg);
            }
        }
    }
}
