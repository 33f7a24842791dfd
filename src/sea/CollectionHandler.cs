/*
 * Creates, looks up and validates search-engine collections, and reports their statistics, keeping
 * a database row in step with the collection on an index server. Creation first validates the
 * request and resolves a server. It then inserts a row through dbCollectionHandler and derives the
 * actual core name from the new row id. Next it asks the server or cloud to build the core, and
 * deletes the row again if that step fails. Attribute bit flags on the request and row decide
 * whether server pings, core creation or name rewriting are skipped. Engine statistics come from a
 * producer task that queries each cloud in parallel, feeding a single consumer that folds the
 * replies into per-type counts.
 */
namespace com.pelvevel.biz.sea
{
    using global::com.pelvevel.biz.cloud;
    using global::com.pelvevel.biz.common;
    using global::com.pelvevel.biz.indexing;
    using global::com.pelvevel.biz.indexing.internaldc;
    using global::com.pelvevel.biz.indexing.role;
    using global::com.pelvevel.biz.sea.customobjects;
    using global::com.pelvevel.biz.sea.DCubeDataContract;
    using DM2ContentIndexingMsg;
    using DM2WebDB;
    using DM2WebDB.sea;
    using DM2WebLib;
    using DM2WebLib.Utils;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using static DM2WebLib.HttpUtil;

    /// <summary>
    /// Has no fields, so an instance holds no state between calls and every call builds its own
    /// dbCollectionHandler.
    /// </summary>
    public class CollectionHandler
    {



        /// <summary>
        /// API to create new core information in DB
        /// </summary>
        /// <param name="req"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public GetCollectionsResp CreateCloudCollection(CreateCollectionReq req, CollectionInternalReq collectionInternalReq, int userId, SEDSType dsType)
        {
            string function = "CollectionHandler:CreateCloudCollection";
            GetCollectionsResp retObj = new GetCollectionsResp();
            try
            {
                // The checks run in this order, and each returns at once with a single error, so a
                // null request is reported before a bad user id or name.
                if (req == null)
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_INPUT, "Input request is empty", function);
                    return retObj;
                }
                if (userId <= 0)
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_USER, "Invalid user information., userid [" + userId + "]", function);
                    return retObj;
                }
                if (string.IsNullOrWhiteSpace(req.collectionName))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_SE_REQUEST, "Input collectionName is empty", function);
                    return retObj;
                }
                // The request's own server is used as given once the user's permission on its
                // cloud passes; no server lookup is done here, unlike CreateCollection.
                if (req.ciserver == null || !CloudUtils.DoCheckCloudPermission(req.ciserver.cloudID, userId))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_CI_INFO, "Cloud information not supplied", function);
                    return retObj;
                }

                // For most types IsValidCoreName strips disallowed characters first, so this
                // rejects names that strip to nothing or, for original-name types, names that
                // contain such characters.
                if (!IsValidCoreName(req.collectionName, dsType))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_COLLECTION_NAME, "Invalid collection name, supports [A-Z a-z 0-9 _ -] only", function);
                    return retObj;
                }

                int coreID;
                int errorCode = 0;
                string errorMsg = "";
                dbCollectionHandler dbHandler = new dbCollectionHandler();
                // Writes the row and, for most types, its computed actual core name; errorCode and
                // errorMsg are filled by the database layer. A positive errorCode or a
                // non-positive id both count as failure, and nothing exists on the cloud yet, so
                // nothing needs removing.
                coreID = UpdateCoreInformation(userId, dbHandler, req, req.ciserver, dsType, ref errorCode, ref errorMsg);
                if (errorCode > 0 || coreID <= 0)
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.ERR_CREATING_COLLECTION, "Failed to insert new entry for core [" + req.collectionName + "], with error [" + errorMsg + "] ", function);
                    return retObj;
                }
                // The row is read back so the response carries the stored values, including the
                // computed name that GetCollectionName picks according to the attribute.
                SECollectionInfo collectionInfo = GetCollectionInfo(coreID);
                if (collectionInfo == null || string.IsNullOrWhiteSpace(GetCollectionName(collectionInfo)))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_COLLECTION_INFO, "Couldn't fetch collection info for coreID  [" + coreID + "]", function);
                    return retObj;
                }
                // collectionInternalReq must be non-null here; the cloud is asked to create the
                // collection under the resolved stored name, not the name the caller typed.
                collectionInternalReq.collectionName = GetCollectionName(collectionInfo);
                // errSet stays true unless the cloud call fails hard; true means the response is
                // populated with the new collection.
                bool errSet = true;
                //do call core creation on cloud
                var error = IndexingWrapper.CreateCollection(collectionInternalReq, userId);
                if (error != null && error.errorCode > 0)
                {
                    // With reuseIfCloudExists set, an already-exists reply is logged and treated
                    // as success, so the existing cloud collection is tied to the new row. Any
                    // other positive error code deletes the row just inserted, so the database
                    // does not keep a record whose cloud collection was not created.
                    if (collectionInternalReq.additionalFlags != null && collectionInternalReq.additionalFlags.reuseIfCloudExists && error.errorCode == (int) DMProductErrorCode.INFO_COLLECTION_ALREADY_EXISTS)
                    {
                        LogUtil.getLogger().DebugLvl(function, 1, "Reuse cloud flag enabled, considering collection {0} already exists error as soft", collectionInternalReq.collectionName);
                    } else { 
                        LogUtil.getLogger().DebugLvl(function, 1, "Cloud creation failed with error [{0}], message [{1}], so cleaning up core {2}", error.errorCode, error.errorMsg, coreID);
                        retObj.error = utils.AddMsgError(error.errorCode, error.errorMsg, function);
                        dbHandler.DeleteCollectionInfo(coreID);
                        errSet = false;
                    }
                }
                //populate response if no error in any step
                if (errSet)
                {
                    retObj.collections = new List<SECollectionInfo>();
                    retObj.collections.Add(collectionInfo);
                    LogUtil.getLogger().DebugLvl(function, 1, "Successfully created collection for user {0} with corename {1} id {2} on cloud {3}", collectionInfo.ownerUserId, collectionInfo.coreName, collectionInfo.coreId, collectionInfo.cloudId);
                }
            }
            catch (CustomException ce)
            {
                retObj.error = utils.AddMsgError(ce.ErrorCode, ce.Message, function);
                LogUtil.getLogger().logException(function, ce);
            }
            catch (Exception e)
            {
                retObj.error = utils.AddMsgError((int)ReturnCodes.OPERATION_FAILED, e.Message, function);
                LogUtil.getLogger().logException(function, e);
            }

            return retObj;
        }

        

        /// <summary>
        /// API to create new core information in DB
        /// </summary>
        /// <param name="req"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public GetCollectionsResp CreateCollection(CreateCollectionReq req, int userId, SEDSType dsType)
        {
            string function = "CollectionHandler:CreateCollection";
            GetCollectionsResp retObj = new GetCollectionsResp();
            try
            {
                CIServer respCIServer = null;
                if (req == null)
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_INPUT, "Input request is empty", function);
                    return retObj;
                }
                if (userId <= 0)
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_USER, "Invalid user information., userid [" + userId + "]", function);
                    return retObj;
                }
                if (string.IsNullOrWhiteSpace(req.collectionName))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_SE_REQUEST, "Input collectionName is empty", function);
                    return retObj;
                }

                if (!IsValidCoreName(req.collectionName, dsType))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_COLLECTION_NAME, "Invalid collection name, supports [A-Z a-z 0-9 _ -] only", function);
                    return retObj;
                }

                // Resolves the index server the row will be bound to. This can throw a
                // CustomException with a more specific code, which the outer catch reports instead
                // of INVALID_USER_CI_INFO.
                if (!ValidateAndFetchCIServer(req, userId, dsType, out respCIServer))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_USER_CI_INFO, "Not able to fetch server for cloudID [" + (req.ciserver != null ? req.ciserver.cloudID : -1) + "], userId [" + userId + "] and datasource type [" + dsType.ToString() + "]", function);
                    return retObj;
                }


                // The server-level ping is skipped when the attribute carries IGN_PING_CHECK;
                // otherwise an unreachable server stops the request before any row is written.
                if (!ignorePingCheck(req.attribute) && !SEACommonUtils.SeaPingCheck(respCIServer))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.CI_SERVER_NOT_REACHABLE, "Not able to reach server [" + req.ciserver.cIServerURL + "] ", function);
                    return retObj;
                }

                // When the core is not to be created, it must already answer a ping under the name
                // as typed. This applies only when IGNORE_CORE_CREATION is set and IGN_PING_CHECK
                // is clear.
                if (ignoreCoreCreation(req.attribute) && !ignorePingCheck(req.attribute) && !CollectionPingCheck(respCIServer, req.collectionName))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.COLLECTION_UNREACHABLE, "Ignore core creation enabled but collection [" + req.collectionName + "] for client [" + respCIServer.cIServerURL + "] is not reachable", function);
                    return retObj;
                }

                int coreID;
                int errorCode = 0;
                string errorMsg = "";
                dbCollectionHandler dbHandler = new dbCollectionHandler();

                // ignoreCICloudCheck reads the same IGN_PING_CHECK bit as ignorePingCheck. An
                // empty CIServer is put in place so UpdateCoreInformation, which reads clientId
                // and cloudID from it, gets zeros instead of a null reference.
                if (ignoreCICloudCheck(req.attribute) && respCIServer == null)
                {
                    respCIServer = new CIServer();
                    LogUtil.getLogger().DebugLvl(function, 2, " Empty CIServer created for collection [{0}]", req.collectionName);
                }
                coreID = UpdateCoreInformation(userId, dbHandler, req, respCIServer, dsType, ref errorCode, ref errorMsg);
                if (errorCode > 0 || coreID <= 0)
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.ERR_CREATING_COLLECTION, "Failed to insert new entry for core [" + req.collectionName + "], with error [" + errorMsg + "] ", function);
                    return retObj;
                }
                SECollectionInfo collectionInfo = GetCollectionInfo(coreID);
                if (collectionInfo == null || string.IsNullOrWhiteSpace(GetCollectionName(collectionInfo)))
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.INVALID_COLLECTION_INFO, "Couldn't fetch collection info for coreID  [" + coreID + "]", function);
                    return retObj;
                }
                // Rows flagged to skip core creation, or carrying the ping-skip bit, finish here
                // without any create call. Unless the ping-skip bit is set, the collection is
                // pinged again under the stored name, and on failure the new row is deleted so no
                // record points at a missing core.
                if (ignoreCoreCreation(collectionInfo.attribute) || ignoreCICloudCheck(collectionInfo.attribute))   //ignore core creation
                {
                    if(!ignoreCICloudCheck(collectionInfo.attribute) && !CollectionPingCheck(respCIServer, GetCollectionName(collectionInfo)))
                    {
                        retObj.error = utils.AddMsgError((int)ReturnCodes.COLLECTION_UNREACHABLE, "Ignore core creation enabled but collection [" + GetCollectionName(collectionInfo) + "] for client [" + respCIServer.cIServerURL + "] is not reachable", function);
                        dbHandler.DeleteCollectionInfo(coreID);
                        return retObj;
                    }

                    retObj.collections = new List<SECollectionInfo>();
                    retObj.collections.Add(collectionInfo);
                    LogUtil.getLogger().DebugLvl(function, 1, "Successfully created collection information details in  database for user {0} with corename {1} id {2}", collectionInfo.ownerUserId, collectionInfo.coreName, collectionInfo.coreId);
                    
                    return retObj;
                }

                // Core creation is sent as an HTTP GET to the servlet URL derived from the
                // server's base URL, and SEAHttpUtils appends the schema-specific parameters
                // before the call.
                string solrURL = SEACommonUtils.getServletURL(respCIServer.cIServerURL);
                //Now make a actual API call to SE server to create actual core
                NameValueCollection queryParams = new NameValueCollection();
                queryParams.Add("type", SeaConstants.RequestType.CREATECORE.ToString());
                // The stored name is sent, so for most types the server builds the generated DC_
                // name rather than the caller's name.
                queryParams.Add("corename", GetCollectionName(collectionInfo));
                queryParams.Add(SeaConstants.SEARequestParams.maxFieldCount.ToString(), req.maxFieldCount.ToString());

                SEAHttpUtils.AdditionalParamsForCollectionCreation(queryParams, req.schemaType);

                string errResp = string.Empty;
                
                string respStr = HttpUtil.Get(solrURL, queryParams, ref errResp);
                LogUtil.getLogger().DebugLvl(function, 2, "Response : {0}", respStr);

                // errorCode is reset because it now holds the server's own code, separate from the
                // database code checked earlier.
                errorCode = 0;
                try
                {
                    //parse the response and check for errors
                    JObject resJo = JObject.Parse(respStr);
                    if (resJo == null || !string.IsNullOrWhiteSpace(errResp))
                    {
                        string errMsg = string.IsNullOrWhiteSpace(errResp) ? "Response object is null or errorResp exists" : errResp;
                        retObj.error = utils.AddMsgError((int)ReturnCodes.ERR_CREATING_COLLECTION, errMsg, function);
                    }
                    else if (!SEACommonUtils.IsJTokenNullOrEmpty(resJo[SeaConstants.SchemaConsts.errorObj.ToString()]))
                    {
                        // A positive code inside the error object is translated by
                        // SeaErrorCodeUtil, falling back to ERR_CREATING_COLLECTION, and paired
                        // with the server's message.
                        errorCode = (int)resJo[SeaConstants.SchemaConsts.errorObj.ToString()][(SeaConstants.SchemaConsts.errorCode.ToString())];
                        if (errorCode > 0)
                        {
                            errorCode = (int)SeaErrorCodeUtil.GetErrorCode(errorCode, (int)ReturnCodes.ERR_CREATING_COLLECTION);
                            string errMsg = (string)(resJo[SeaConstants.SchemaConsts.errorObj.ToString()]).SelectToken(SeaConstants.SchemaConsts.errorMessage.ToString());
                            retObj.error = utils.AddMsgError(errorCode, errMsg, function);
                        }
                    }
                }
                catch (Exception e)
                {
                    retObj.error = utils.AddMsgError((int)ReturnCodes.OPERATION_FAILED, "Error while parsing response. Error Msg: " + e.Message, function);
                    LogUtil.getLogger().logException(function, e);
                }

                //add core information to DB, 
                if (retObj != null && retObj.error != null && retObj.error.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(function, 1, "Creation core from sea server have errors, deleting core [{0}] entry from DB", coreID);
                    dbHandler.DeleteCollectionInfo(coreID);

                }
                else
                {
                    //populate response
                    retObj.collections = new List<SECollectionInfo>();
                    retObj.collections.Add(collectionInfo);
                    LogUtil.getLogger().DebugLvl(function, 1, "Successfully created collection for user {0} with corename {1} id {2} on client {3}", collectionInfo.ownerUserId, collectionInfo.coreName, collectionInfo.coreId, collectionInfo.clientId);
                }
            }
            catch (CustomException ce)
            {
                retObj.error = utils.AddMsgError(ce.ErrorCode, ce.Message, function);
            }
            catch (Exception e)
            {
                retObj.error = utils.AddMsgError((int)ReturnCodes.OPERATION_FAILED, e.Message, function);
                LogUtil.getLogger().logException(function, e);
            }

            return retObj;
        }


        /// <summary>
        /// Lists all collections which belongs to input user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public GetCollectionsResp GetCollections(int userId)
        {
            string function = "CollectionHandler:GetCollections";
            GetCollectionsResp retObj = new GetCollectionsResp();
            if (userId <= 0)
            {
                retObj.error = utils.AddMsgError((int)ReturnCodes.EMPTY_USER_INFO, string.Format("Input userinformation is emtpy"), function);
                return retObj;
            }

            // Only userId is passed as a nonzero filter; the id, client and cloud are zero, the
            // name is empty and the name list is null.
            retObj.collections = GetCollectionInfo(0, string.Empty, null, userId, 0, 0);
            return retObj;
        }


        /// <summary>
        /// Builds per-datasource-type counts across every cloud hosting the user's datasources. A
        /// producer task queries each cloud in parallel and adds at most one EngineInfoMsg per
        /// cloud to a BlockingCollection, while one consumer task drains it into typeStatsMap. Only
        /// the consumer writes the map, the set and the list, so they need no locking, and they are
        /// read only after both tasks have been waited on.
        /// </summary>
        public SEEngineStatsInfo GetEngineStatsInfo(int cloudId, int userId, string dsTypeStr)
        {
            Dictionary<string, SETypeStatsInfo> typeStatsMap;
            HashSet<int> processedciservers;
            List<string> ciNotreachAbleList;

            string function = "CollectionHandler:GetEngineStatsInfo";
            using (new TimerLog(LogUtil.getLogger(), function, 5, string.Format("Retrieve stats info for userid {0} and dstype {1} ", userId, dsTypeStr)))
            {
                SEEngineStatsInfo engineStatsInfoResp = new SEEngineStatsInfo();
                typeStatsMap = new Dictionary<string, SETypeStatsInfo>();
                processedciservers = new HashSet<int>();
                try
                {
                    SEDSType dsType = SEDSType.SEAUTO;
                    // An empty or unknown type string falls back to SEAUTO; the reassignment
                    // matters because a failed TryParse still writes a value into dsType.
                    if (string.IsNullOrWhiteSpace(dsTypeStr) || !Enum.TryParse(dsTypeStr, out dsType))
                    {
                        dsType = SEDSType.SEAUTO;
                    }
                    // A negative cloudId is passed on as 0.
                    var resp = new DatasourceHandler().GetDataSourcesBasicInfo(userId, 0, 0, dsType, cloudId < 0 ? 0 : cloudId, false, DCubeCapability.NONE, false);
                    ciNotreachAbleList = new List<string>();
                    if (resp != null && resp.datasources != null)
                    {
                        //Filter to exclude search type ds only
                        var listGroup = resp.datasources.Where(ds => !DataSourceTypeInfo.IsDBOnlyDataSourceType(ds.dataSourceType.ToString()))
                            .GroupBy(id => id.cloudID);
                        // cloudIdDict lets the consumer find every datasource of a cloud that
                        // turns out unreachable, so each one can be counted inactive.
                        var cloudIdDict = listGroup.ToDictionary(group => group.Key, group => group.ToList());

                        if (listGroup != null && listGroup.Any())
                        {

                            // The consumer loop ends only once CompleteAdding has run and the
                            // queue is drained. That is why the finally below calls it even when
                            // ForEach throws; without it, collectionProcessTask would block
                            // forever.
                            BlockingCollection<EngineInfoMsg> outputMsg = new BlockingCollection<EngineInfoMsg>();
                            Task tProcessTask = new TaskFactory().StartNew(() =>
                            {
                                try
                                {
                                    Parallel.ForEach(listGroup, (grp) => 
                                    {
                                        try
                                        {
                                            int groupCloudId = grp.Key;

                                            // Each cloud group is split by mode. Non-cloud-mode
                                            // items are sent as one comma-separated core name
                                            // list. Cloud-mode items become a name-to-type map,
                                            // used to credit each returned collection to its type.
                                            // ToDictionary throws on a repeated core name; that
                                            // group is then only logged and adds nothing.
                                            string coreName = string.Join(",", grp.Where(item => !AnalyticsEngineImpl.IsCloudMode(item.cloudID))
                                                                                                .Select(item => item.actualCoreName).ToArray());

                                            var cloudCollections = grp.Where(item => AnalyticsEngineImpl.IsCloudMode(item.cloudID)).
                                                                                                ToDictionary(item => item.actualCoreName, item => item.dataSourceType);
                                            EngineInfoMsg msg = new EngineInfoMsg();
                                            msg.cloudId = groupCloudId;
                                            msg.corenamestr = coreName;
                                            msg.cloudCollections = cloudCollections;

                                            // doEngineStatsThread adds the message to outputMsg
                                            // itself, once per group, from the parallel workers.
                                            doEngineStatsThread(msg, outputMsg);
                                        }
                                        catch (Exception tEx)
                                        {
                                            LogUtil.getLogger().Error(function, "Exception during processing ({0}) with msg ({1})" , grp.Key, tEx.Message);
                                        }
                                    });
                                }
                                catch (Exception ex)
                                {
                                    LogUtil.getLogger().logException(function, ex);
                                }
                                finally
                                {
                                    outputMsg.CompleteAdding();
                                }
                            }
                            );
                            Task collectionProcessTask = new TaskFactory().StartNew(() =>
                            {
                                try
                                {
                                    populateTypeInfoMap(typeStatsMap, outputMsg, processedciservers, ciNotreachAbleList, cloudIdDict);
                                }
                                catch (Exception ex)
                                {
                                    LogUtil.getLogger().logException(function, ex);
                                }
                            }
                            );
                            // Both waits must finish before the shared map and list are read; the
                            // consumer cannot finish before the producer calls CompleteAdding.
                            tProcessTask.Wait();
                            collectionProcessTask.Wait();
                            if (ciNotreachAbleList.Any())
                            {
                                LogUtil.getLogger().DebugLvl(function, 2, "Some of the engines were down. [{0}] ", string.Join(",", ciNotreachAbleList.ToArray()));
                            }

                        }
                    }
                }
                catch (Exception e)
                {
                    engineStatsInfoResp.error = utils.AddMsgError((int)ReturnCodes.OPERATION_FAILED, e.Message, function);
                    LogUtil.getLogger().logException(function, e);
                }

                // typesStats is assigned only when at least one type was counted, so it is left
                // unset when nothing was gathered, whether or not error is set.
                if (typeStatsMap.Any())
                {
                    engineStatsInfoResp.typesStats = new List<SETypeStatsInfo>(typeStatsMap.Values);
                    LogUtil.getLogger().DebugLvl(function, 2, "Total number of type retrieved {0}", typeStatsMap.Count);
                }
                return engineStatsInfoResp;
            }
        }

        /// <summary>
        /// Get list of access nodes which are capable for given datasource type
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="indexServerClientId"></param>
        /// <param name="dsType"></param>
        /// <param name="dsCrawlType"></param>
        /// <returns></returns>
        public AppMsg.GenericEntityResp GetSEAccessNodes(int userId, int indexServerClientId, SEDSType dsType, DCubeCrawlType dsCrawlType)
        {
            dmCloud dmDB = new dmCloud();
            // The datasource type goes to the database as its enum name and the crawl type as its
            // integer value.
            return dmDB.GetSEAccessNodes(userId, indexServerClientId, dsType.ToString(), (int)dsCrawlType);
        }

        /// <summary>
        /// Validate all input parameters and checks whether actual core information (cloud, collection name ) exists or not
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="coreId"></param>
        /// <param name="refcollection"></param>
        /// <returns></returns>
        public static Error ValidateCoreInfo(int userId, int coreId, ref SECollectionInfo refcollection)
        {
            string function = "CollectionHandler:validateCoreInfo";

            // Returns null when every check passes; refcollection is assigned only then and
            // otherwise keeps what the caller passed in.
            Error error = null;
            if (userId <= 0)
            {
                error = utils.AddMsgError((int)ReturnCodes.EMPTY_USER_INFO, string.Format("Input userinformation is emtpy"), function);
                return error;
            }
            if (coreId <= 0)
            {
                error = utils.AddMsgError((int)ReturnCodes.EMPTY_COLLECTION_INFO, string.Format("Input coreId  is emtpy"), function);
                return error;
            }

            //Fetch address and search name based on core information
            SECollectionInfo core = GetCollectionInfo(coreId);
            // The id comparison rejects a lookup that returned some other row.
            if (core == null || core.coreId != coreId)
            {
                error = utils.AddMsgError((int)ReturnCodes.INVALID_COLLECTION_INFO, string.Format("Input core [{0}] information not found in database", coreId), function);
                return error;
            }

            // Rows with IGN_PING_CHECK skip both the server lookup and the collection ping, so
            // they pass as soon as the row exists.
            if (ignorePingCheck(core.attribute))
            {
                LogUtil.getLogger().DebugLvl(function, 2, "Ignore ping check is enabled for coreid [{0}], so no checks required ", coreId);
            }
            else
            {
                CIServer ciserver = SEACommonUtils.getSEAServer(core.cloudId, core.clientId);
                // A server with cloudID 0 is treated as not found.
                if (ciserver == null || ciserver.cloudID == 0)
                {
                    error = utils.AddMsgError((int)ReturnCodes.INVALID_USER_CI_INFO, string.Format("Not able to fetch server for cloudID [{0}] for core [{1}] ", core.cloudId, coreId), function);
                    return error;
                }

                /* Collection unreachable, searches on it would fail */
                if (!CollectionPingCheck(ciserver, GetCollectionName(core)))
                {
                    // Unlike the checks above, this does not return early; the error falls through
                    // to the end and refcollection stays unassigned.
                    error = utils.AddMsgError((int)ReturnCodes.CI_SERVER_NOT_REACHABLE, string.Format("Not able connect to collection [{0}] for client [{1}] ", GetCollectionName(core), ciserver.cIServerURL), function);
                }
            }

            //validation succeded, setup refCollection
            if (error == null || error.errorCode == 0)
            {
                refcollection = core;
            }
            return error;
        }

        /// <summary>
        /// similar to above method excepts it will not set core
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="coreId"></param>
        /// <returns></returns>
        public static Error ValidateCoreInfo(int userId, int coreId)
        {
            SECollectionInfo core = new SECollectionInfo();
            // The fetched row is discarded; this overload only reports the error.
            return ValidateCoreInfo(userId, coreId, ref core);
        }

        /// <summary>
        /// Get collection information for the input core id
        /// </summary>
        /// <param name="coreId"></param>
        /// <returns></returns>
        public static SECollectionInfo GetCollectionInfo(int coreId)
        {
            //query collection information from database
            var list = new dbCollectionHandler().GetCollections(coreId, string.Empty, null, 0, 0, 0);
            SECollectionInfo core = null;
            // Takes the first row returned for this id and yields null when none is found, so
            // callers must handle null.
            if (list?.Count > 0)
            {
                core = list[0];
            }
            return core;
        }

        /// <summary>
        /// Get collection information for the input core ids or name, client, user and cloud information
        /// </summary>
        /// <param name="coreId"></param>
        /// <param name="coreName"></param>
        /// <param name="actualCoreNames"></param>
        /// <param name="userId"></param>
        /// <param name="clientId"></param>
        /// <param name="cloudId"></param>
        /// <returns></returns>
        public static List<SECollectionInfo> GetCollectionInfo(int coreId, string coreName, List<string> actualCoreNames, int userId, int clientId, int cloudId)
        {
            //query collection information from database
            return new dbCollectionHandler().GetCollections(coreId, coreName, actualCoreNames, userId, clientId, cloudId);
        }

        public static bool CollectionPingCheck(CIServer ciserver, string coreName)
        {
            string function = "CollectionHandler:collectionPingCheck";
            // Empty inputs return false without any network call.
            if (string.IsNullOrWhiteSpace(coreName) || ciserver == null || string.IsNullOrWhiteSpace(ciserver.cIServerURL))
            {
                LogUtil.getLogger().DebugLvl(function, 1, string.Format("Invalid inputs coreName [{0}], ciserver [{1}]", coreName, (ciserver != null ? ciserver.cIServerURL : "NULL")));
                return false;
            }
            // Pings the collection through the core admin ping URL built from the server base URL
            // and the core name.
            return HttpUtil.PingCheck(SEACommonUtils.getSolrCoreAdminPingURL(ciserver.cIServerURL, coreName));
        }

        public static string GetCollectionName(SECollectionInfo info)
        {
            string collectionName = string.Empty;
            if (info != null)
            {
                // A null info yields an empty string, which the creation paths treat as a missing
                // collection.
                collectionName = GetCollectionName(info.attribute, info.coreName, info.computedCoreName);
            }
            return collectionName;
        }

        public static string GetCollectionName(DataSourceInfo info)
        {
            // Returns actualCoreName directly, without looking at any attribute bits.
            return info.actualCoreName;
        }
        // Bits of a collection request's attribute; each is the CollectionInfoAttribute bit it stores.
        public enum Attribute
        {
            IGN_COLLECTION_CREATION = (int)SeaConstants.CollectionInfoAttribute.IGNORE_CORE_CREATION,
            IGN_SYSTEM_COLL_NAME_UPDATE = (int)SeaConstants.CollectionInfoAttribute.USE_ORIGINAL_CORENAME,
            IGN_PING_CHECK = (int)SeaConstants.CollectionInfoAttribute.DB_ONLY_INFO,
            IGN_ANY_SERVER_INTERACTION = (int)SeaConstants.CollectionInfoAttribute.DUMMY_CI_INFO
        }

        /// <summary>
        /// Example: with the USE_ORIGINAL_CORENAME bit set it returns coreName as the caller typed
        /// it; with the bit clear it returns computedCoreName, such as DC_MySales1_42. Other bits
        /// in the attribute are ignored.
        /// </summary>
        public static string GetCollectionName(int attribute, string coreName, string computedCoreName)
        {
            string collectionName = string.Empty;

            if ((attribute & (int)Attribute.IGN_SYSTEM_COLL_NAME_UPDATE) > 0)
            {
                collectionName = coreName;
            }
            else
            {
                collectionName = computedCoreName;
            }
            return collectionName;
        }

        /// <summary>
        /// Each helper tests a single bit with a mask and a greater-than-zero check, so any
        /// combination of flags can sit on one attribute.
        /// </summary>
        public static bool ignoreCoreCreation(int attribute)
        {
            return (attribute & (int)Attribute.IGN_COLLECTION_CREATION) > 0;
        }
        public static bool ignorePingCheck(int attribute)
        {
            return (attribute & (int)Attribute.IGN_PING_CHECK) > 0;
        }

        /// <summary>
        /// Tests the IGN_PING_CHECK bit, so for any attribute it returns the same value as
        /// ignorePingCheck.
        /// </summary>
        public static bool ignoreCICloudCheck(int attribute)
        {
            return (attribute & (int)Attribute.IGN_PING_CHECK) > 0;
        }
        public static bool ignoreAnyServerCall(int attribute)
        {
            // Tests the bit mapped from DUMMY_CI_INFO.
            return (attribute & (int)Attribute.IGN_ANY_SERVER_INTERACTION) > 0;
        }

        public static bool UseOriginalCoreName(int attribute)
        {
            return (attribute & (int)Attribute.IGN_SYSTEM_COLL_NAME_UPDATE) > 0;
        }

        /// <summary>
        /// With USE_ORIGINAL_CORENAME set, the input comes back unchanged. Otherwise characters
        /// other than letters, digits, underscore and hyphen are removed and the row id is
        /// appended. Example: input "My Sales(1)" with id 42 gives DC_MySales1_42 for SEAUTO,
        /// DC_open_MySales1_42 for SEOPENDATASOURCE and DC_SEMONGO_MySales1_42 for SEMONGO. The id
        /// tells apart rows whose inputs strip to the same text.
        /// </summary>
        public static string GenerateActualCoreName(string inputCoreName, int collectionId, SEDSType dsType, int attribute)
        {
            string computedName = inputCoreName;
            if (!UseOriginalCoreName(attribute))
            {
                string sTypeStr = ""; // dataSourceType : output format
                switch (dsType)
                {
                    case SEDSType.SEAUTO:
                        sTypeStr = "";
                        break;
                    case SEDSType.SEOPENDATASOURCE:
                        sTypeStr = "open";
                        break;
                    default:
                        sTypeStr = dsType.ToString();
                        break;
                }
                // The underscore after the type prefix is added only when a prefix exists, so
                // SEAUTO names start with DC_ followed directly by the stripped name.
                computedName = string.Format("DC_{0}{1}{2}_{3}", sTypeStr, string.IsNullOrWhiteSpace(sTypeStr) ? "" : "_", System.Text.RegularExpressions.Regex.Replace(inputCoreName, "[^a-zA-Z_0-9_-]+", ""), collectionId);
            }
            return computedName;
        }

        #region Private Methods

        /// <summary>
        /// Common wrapper API to crete of update server information in database
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dbhandler"></param>
        /// <param name="req"></param>
        /// <param name="ciserver"></param>
        /// <param name="dsType"></param>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        private int UpdateCoreInformation(int userId, dbCollectionHandler dbhandler, CreateCollectionReq req, DM2ContentIndexingMsg.CIServer ciserver, SEDSType dsType, ref int errorCode, ref string errorMsg)
        {
            string function = "CollectionHandler:UpdateCoreInformation";
            // ciserver must be non-null, since clientId and cloudID are read from it; callers pass
            // either a resolved server or an empty one. The row is inserted under the caller's
            // name first and renamed afterwards, because the generated name needs the new id.
            int coreId = dbhandler.CreateCollection(req.collectionName, ciserver.clientId, ciserver.cloudID, userId, req.description, req.schemaType, req.attribute, dsType, ref errorCode, ref errorMsg);
            if (coreId > 0)
            {
                //cloud collections of these types keep their input name
                bool keepCloudName = AnalyticsEngineImpl.IsCloudMode(ciserver?.cloudID ?? 0) &&
                    (dsType == SEDSType.SEO3FILE || dsType == SEDSType.SEMONGO || dsType == SEDSType.SECONTACTCENTERINTERACTIONS || dsType == SEDSType.SECONTACTCENTERCOMPANYPROFILE);
                if (!keepCloudName)
                {
                    //now update actualcorename
                    string computedCoreName = GenerateActualCoreName(req.collectionName, coreId, dsType, req.attribute);
                    // The update is skipped when the generated name equals the input, which is
                    // always so when USE_ORIGINAL_CORENAME is set.
                    if (!string.IsNullOrWhiteSpace(computedCoreName) && !string.Equals(req.collectionName, computedCoreName))
                    {
                        dbhandler.UpdateActualCoreName(coreId, computedCoreName);
                        LogUtil.getLogger().DebugLvl(function, 2, "Actual collection name [{0}] have been updated for collection name [{1}], type [{2}] and collectionid [{3}] ", computedCoreName, req.collectionName, dsType.ToString(), coreId);
                    }
                }
            }
            return coreId;
        }

        /// <summary>
        /// Resolves the server the new row will use and reports whether one was found. Dummy-CI
        /// types succeed at once with the request's server, which may be null. A request without a
        /// positive cloudID or user returns false. When a cloud is given but no server resolves, it
        /// throws a CustomException whose code says why, instead of returning false.
        /// </summary>
        private bool ValidateAndFetchCIServer(CreateCollectionReq createCollReq, int userId, SEDSType dsType, out CIServer respCIServer)
        {
            string functionName = "ValidateAndFetchCIServer";

            //validate cloudID is a valid cloud which is valid one or not belongs to input user
            bool retValue = false;
            respCIServer = createCollReq.ciserver;
            CIServer reqCiServer = createCollReq.ciserver;
            if (DataSourceTypeInfo.IsDummyCIInfoDataSourceType(dsType.ToString()))
            {
                LogUtil.getLogger().DebugLvl(functionName, 5, "Current request for datasourcetype {0} with userId {1} have ignore cloud check", dsType.ToString(), userId);
                retValue = true;
            }
            else if (reqCiServer != null && reqCiServer.cloudID > 0 && userId > 0)
            {
                int cloudId = reqCiServer.cloudID;
                // useAnyValidEngine types accept any server of the cloud; other types need a
                // server that this user can use.
                bool useAnyValidEngine = DataSourceTypeInfo.UseAnyValidEngine(dsType.ToString());
                int clientId = reqCiServer.clientId;

                respCIServer = useAnyValidEngine ? SEACommonUtils.getSEAServer(cloudId) : SEACommonUtils.getSEAServerForUser(cloudId, userId);

                // reqCiServer.clientId (input from the request) can be different from getSEAServerForUser().clientId.
                // In this case, we should use reqCiServer.clientId.
                if (clientId <= 0)
                {
                    // With no client in the request, the cloud's preferred client is chosen by
                    // role: the role mapped from the request's source and subsource types, or Data
                    // Analytics when none is mapped.
                    string engineRoleName = "Data Analytics";
                    RoleCreationMap.RoleCollection roleCollection = RoleCreationMap.GetInstance().GetRoleCollection(createCollReq.sourceType, createCollReq.subsourceType);
                    if (roleCollection != null)
                    {
                        engineRoleName = RoleCreationMap.GetInstance().GetRoleTypeName(roleCollection.RoleId);
                    }
                    clientId = SEACommonUtils.getPreferredClientIDForCloudId(cloudId, engineRoleName, DM2WebLib.DM2PreferredClientSortClause.USEPREFERREDENGINE);
                }
                if(clientId > 0)
                {
                    // When a client is known and differs from the server found so far, that exact
                    // client's server replaces it.
                    if(respCIServer?.clientId != clientId)
                    {
                        respCIServer = SEACommonUtils.getSEAServer(cloudId, clientId);
                    }
                }

                // A resolved server with cloudID 0 counts as failure, as in ValidateCoreInfo.
                retValue = respCIServer != null && respCIServer.cloudID > 0;

                if (!retValue)
                {
                    var cloudValid = AnalyticsEngineImpl.IsValidCloud(cloudId);
                    var cloudName = AnalyticsEngineImpl.GetCloudNameByCloudId(cloudId);
                    // An invalid cloud, or an any-engine type with no server, reports the cloud's
                    // status when it is not SUCCESS and a generic invalid-cloud error otherwise.
                    // For user-specific types, a cloud with no Data Analytics servers gives a
                    // configuration error, and one that has them gives a permission error for this
                    // user.
                    if (useAnyValidEngine || !cloudValid)
                    {
                        var cloudStatus = AnalyticsEngineImpl.GetCloudStatus(cloudId);
                        if (cloudStatus != AppMsg.OperationStatus.SUCCESS)
                        {
                            throw new CustomException((int)ReturnCodes.INVALID_CI_INFO, string.Format("Current cloud ({0}:{1}) is in {2} state.", cloudId, cloudName, cloudStatus));
                        }
                        throw new CustomException((int)ReturnCodes.INVALID_CI_INFO, string.Format("Request cloud ({0}) information is invalid.", cloudId));
                    }
                    else if (!useAnyValidEngine)
                    {
                        var hasServerRole = cloudValid && AnalyticsEngineImpl.GetServers("Data Analytics", cloudId) != null;
                        if (!hasServerRole)
                        {
                            throw new CustomException((int)ReturnCodes.INVALID_COLLECTION_CLOUD_DA_CONFIGURATION, string.Format("Input cloud({0}:{1}) doesn't have data analytics role configured", cloudId, cloudName));
                        }

                        throw new CustomException((int)ReturnCodes.CURRENT_USER_HAS_NO_DATACONNECTOR_PERMISSION_ON_INPUT_ENGINE, string.Format("Current User ({0}) does not have Data Connector permission on input index server {1}:{2}", userId, cloudId, cloudName));
                    }
                }
            }

            return retValue;
        }

        private static bool IsValidCoreName(string coreName, SEDSType dsType)
        {
            // For types not flagged to keep their original name, disallowed characters are
            // stripped before matching, so "My Sales(1)" becomes MySales1 and passes, while "()"
            // strips to empty and fails. Original-name types are matched as typed, so a space or
            // parenthesis rejects them. The stripping matches what GenerateActualCoreName does
            // later.
            string cName = coreName;
            if (!DataSourceTypeInfo.UseOriginalCoreNameDataSourceType(dsType.ToString()))
            {
                cName = System.Text.RegularExpressions.Regex.Replace(coreName, "[^a-zA-Z_0-9_-]+", ""); // (parentheses alone not supported in corename)
            }
            string strRegex = "^[a-zA-Z_0-9_-]+$";
            if (!string.IsNullOrWhiteSpace(cName) && System.Text.RegularExpressions.Regex.IsMatch(cName, strRegex))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns true if a collection with the same name already exists for the user and client
        /// </summary>
        /// <param name="coreName"></param>
        /// <param name="userId"></param>
        /// <param name="clientId"></param>
        /// <returns></returns>
        private bool IsCoreAlreadyExists(string coreName, int userId, int clientId)
        {
            //seach if any entry is there with same name
            List<SECollectionInfo> results = GetCollectionInfo(0, coreName, null, userId, clientId, 0);
            if (results != null && results.Count > 0)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Wait till the producer task is completed
        /// Process all input data, collate , and there successful and failure count
        /// </summary>
        private void populateTypeInfoMap(
            Dictionary<string, SETypeStatsInfo> typeStatsMap,
            BlockingCollection<EngineInfoMsg> outputPipe,
            HashSet<int> processedciservers,
            List<string> ciNotreachAbleList,
            Dictionary<int, List<DataSourceInfo>> cloudIdDict)
        {
            // Runs on one task only, as the single writer of typeStatsMap, processedciservers and
            // ciNotreachAbleList.
            string function = "CollectionHandler:populateTypeInfoMap";
            try
            {
                // IsCompleted turns true only after CompleteAdding and an empty queue. Take can
                // still throw InvalidOperationException if adding completes between the check and
                // the call; that is logged, engineStats stays null and the loop checks again.
                while (!outputPipe.IsCompleted)
                {
                    EngineInfoMsg engineStats = null;
                    try
                    {
                        engineStats = outputPipe.Take();
                    }
                    catch (InvalidOperationException ioe)
                    {
                        LogUtil.getLogger().DebugLvl(function, 1, ioe.Message);
                    }

                    if (engineStats != null)
                    {
                        // An unreachable cloud sends no counts, so each datasource it hosts is
                        // counted inactive under its own type, using the list cloudIdDict holds
                        // for that cloud. The key is present because every message's cloudId comes
                        // from a group key.
                        if (engineStats.isNotReachable)
                        {
                            ciNotreachAbleList.Add(engineStats.serverURL);

                            var cloudNotAccessibleDataSource = cloudIdDict[engineStats.cloudId];
                            var groupedDataSources = cloudNotAccessibleDataSource.GroupBy(dsInfo=> dsInfo.dataSourceType);
                            foreach(var typeDatasources in groupedDataSources)
                            {
                                SETypeStatsInfo type = null;
                                SEDSType dsType = typeDatasources.Key;
                                if (!typeStatsMap.ContainsKey(dsType.ToString()))
                                {
                                    type = new SETypeStatsInfo();
                                    type.type = dsType;
                                    typeStatsMap.Add(dsType.ToString(), type);
                                }
                                else
                                {
                                    type = typeStatsMap[dsType.ToString()];
                                }

                                type.inactive += typeDatasources.Count();
                            }
                            continue;
                        }

                        var typeObjList = engineStats.typeObj;
                        if (typeObjList != null && typeObjList.Any())
                        {
                            // processedciservers records the clouds that returned at least one
                            // type entry.
                            processedciservers.Add(engineStats.cloudId);
                            foreach (var tObj in typeObjList)
                            {
                                SEDSType dsType = SEDSType.SEAUTO;
                                if (tObj.ContainsKey(SeaConstants.GetEngineStats.type.ToString()))
                                {
                                    // The type name is parsed ignoring case, so the lowercased
                                    // keys built by ComputeStatsByDSType map back to their enum.
                                    // An entry with no type, or one that parses to SEAUTO, is
                                    // skipped.
                                    Enum.TryParse(tObj[SeaConstants.GetEngineStats.type.ToString()].ToString(), true, out dsType);
                                }

                                if (dsType != SEDSType.SEAUTO)
                                {
                                    SETypeStatsInfo type = null;
                                    if (!typeStatsMap.ContainsKey(dsType.ToString()))
                                    {
                                        type = new SETypeStatsInfo();
                                        type.type = dsType;
                                        typeStatsMap.Add(dsType.ToString(), type);
                                    }
                                    else
                                    {
                                        type = typeStatsMap[dsType.ToString()];
                                    }

                                    // Counts from every cloud are summed per type, and a missing
                                    // key adds zero. Example: two clouds reporting 3 and 2 active
                                    // SEMONGO collections give active 5.
                                    type.active += tObj.ContainsKey(SeaConstants.GetEngineStats.active.ToString()) ? Convert.ToInt32(tObj[SeaConstants.GetEngineStats.active.ToString()].ToString()) : 0;
                                    type.inactive += tObj.ContainsKey(SeaConstants.GetEngineStats.inactive.ToString()) ? Convert.ToInt32(tObj[SeaConstants.GetEngineStats.inactive.ToString()].ToString()) : 0;
                                    type.totalDocs += tObj.ContainsKey(SeaConstants.GetEngineStats.totalDocs.ToString()) ? (long)tObj[SeaConstants.GetEngineStats.totalDocs.ToString()] : 0;
                                    type.totalSizeInBytes += tObj.ContainsKey(SeaConstants.GetEngineStats.totalSizeInBytes.ToString()) ? (long)tObj[SeaConstants.GetEngineStats.totalSizeInBytes.ToString()] : 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(function, e);
            }
        }
        /// <summary>
        /// Queries one cloud for per-type stats and adds the message to outputPipe. isNotReachable
        /// starts true, so a missing server is reported as unreachable. It is cleared once a server
        /// is found and set again on a non-OK HTTP status. An exception skips the Add, so that
        /// cloud is simply absent from the totals.
        /// </summary>
        private void doEngineStatsThread(EngineInfoMsg msg, BlockingCollection<EngineInfoMsg> outputPipe)
        {
            msg.isNotReachable = true;
            try
            {
                // The server is looked up by cloud id alone, without a client id.
                CIServer tCIServer = SEACommonUtils.getSEAServer(msg.cloudId);
                if (tCIServer == null)
                {
                    msg.serverURL = string.Format("Server is NULL for cloudId {0}", msg.cloudId);
                    LogUtil.getLogger().DebugLvl("CollectionHandler::doEngineStatsThread", 1, "Server URL is null for cloudId {0}", msg.cloudId);
                }
                else
                {
                    msg.serverURL = tCIServer.cIServerURL;
                    msg.isNotReachable = false;

                    string url = string.Empty;
                    string errResp = string.Empty;

                    HttpStatusCode tcode = HttpStatusCode.OK;
                    string responseString = string.Empty;
                    // A cloud-mode cloud is asked about all its collections in one GET to the
                    // alert API, and the per-collection reply is reduced to per-type entries here.
                    if (AnalyticsEngineImpl.IsCloudMode(msg.cloudId))
                    {
                        var cloudCollections = msg.cloudCollections;
                        string corenameList = string.Join(",", cloudCollections.Select(pair => pair.Key).ToArray());
                        url = SEACommonUtils.getSolrBaseURL(msg.cloudId) + string.Format("/api/alert/{0}", corenameList);
                        HttpResp resp = HttpUtil.HttpGet(new HttpUtil.HttpReq { inputUrl = url, logReq = true, logResp = false, timeOut = DatasourceHandler.GetDCubeStatusTimeOut(null)});
                        tcode = resp.statusCode;
                        responseString = resp.responseString;
                        if (tcode != HttpStatusCode.OK)
                        {
                            LogUtil.getLogger().DebugLvl("CollectionHandler::doEngineStatsThread", 2, "Url {0} returned status {1} ", url, tcode);
                            msg.serverURL = tCIServer.cIServerURL;
                            msg.isNotReachable = true;
                        }
                        else
                        {
                            JArray solrResponseObj = string.IsNullOrWhiteSpace(responseString) ? null : JArray.Parse(responseString);
                            Dictionary<string, SETypeStatsInfo> dsTypeStats = new Dictionary<string, SETypeStatsInfo>();
                            List<Dictionary<string, object>> typeObj = new List<Dictionary<string, object>>();
                            // The per-type results are reshaped into the same key/value form the
                            // engineinfo endpoint returns, so populateTypeInfoMap handles both
                            // modes with one code path.
                            ComputeStatsByDSType(solrResponseObj, cloudCollections, dsTypeStats);
                            foreach (var dataSourceTypeInfo in dsTypeStats)
                            {
                                var engineStatsDict = new Dictionary<string, object>();
                                engineStatsDict[SeaConstants.GetEngineStats.type.ToString()] = dataSourceTypeInfo.Value.type;
                                engineStatsDict[SeaConstants.GetEngineStats.totalDocs.ToString()] = dataSourceTypeInfo.Value.totalDocs;
                                engineStatsDict[SeaConstants.GetEngineStats.totalSizeInBytes.ToString()] = dataSourceTypeInfo.Value.totalSizeInBytes;
                                engineStatsDict[SeaConstants.GetEngineStats.active.ToString()] = dataSourceTypeInfo.Value.active;
                                engineStatsDict[SeaConstants.GetEngineStats.inactive.ToString()] = dataSourceTypeInfo.Value.inactive;
                                typeObj.Add(engineStatsDict);
                            }
                            
                            msg.typeObj = typeObj;
                        }
                    }
                    else
                    {
                        // A non-cloud cloud receives its comma-separated core list as a posted
                        // form field and answers with per-type entries already computed.
                        NameValueCollection nvc = new NameValueCollection { { "corename", msg.corenamestr } };
                        url = SEACommonUtils.getRestBaseURL(tCIServer.cIServerURL) + "/engineinfo";
                        HttpResp resp = HttpUtil.HttpPostCollection(new HttpUtil.HttpReq { inputUrl = url, urlParams = nvc, logReq = true,
                            logResp = false, timeOut = DatasourceHandler.GetDCubeStatusTimeOut(null)  });
                        tcode = resp.statusCode;
                        responseString = resp.responseString;
                        if (tcode != HttpStatusCode.OK)
                        {
                            LogUtil.getLogger().DebugLvl("CollectionHandler::doEngineStatsThread", 2, "Url {0} returned status {1} ", url, tcode);
                            msg.serverURL = tCIServer.cIServerURL;
                            msg.isNotReachable = true;
                        }
                        else
                        {
                            JObject solrResponseObj = string.IsNullOrWhiteSpace(responseString) ? null : JObject.Parse(responseString);
                            //parse the responseObj
                            if (solrResponseObj == null || !string.IsNullOrWhiteSpace(errResp))
                            {
                                string errMsg = string.IsNullOrWhiteSpace(msg.errorResp) ? "Response object is null or errorResp exists" : msg.errorResp;
                                LogUtil.getLogger().DebugLvl("CollectionHandler::doEngineStatsThread", 2, errMsg + " for server " + tCIServer.cIServerURL);
                            }
                            else if ((int)(solrResponseObj[SeaConstants.SEARESTRespConsts.errorCode.ToString()] ?? 0) > 0 || SEACommonUtils.IsJTokenNullOrEmpty(solrResponseObj[SeaConstants.SEARESTRespConsts.httpCode.ToString()]) || ((int)solrResponseObj[SeaConstants.SEARESTRespConsts.httpCode.ToString()] != (int)HttpStatusCode.OK))
                            {
                                string errMsg = (string)solrResponseObj[SeaConstants.SEARESTRespConsts.errorMsg.ToString()];
                                if (string.IsNullOrWhiteSpace(errMsg))
                                {
                                    errMsg = "failed to fetch stats information ";
                                }
                                LogUtil.getLogger().DebugLvl("CollectionHandler::doEngineStatsThread", 2, errMsg + " for server " + tCIServer.cIServerURL);
                            }
                            else
                            {
                                // The response array is converted to one dictionary per type
                                // entry, the shape the consumer reads.
                                JArray typeObj = (JArray)solrResponseObj[SeaConstants.SEARESTRespConsts.response.ToString()];
                                msg.typeObj = typeObj.ToObject<List<Dictionary<string, object>>>();
                            }
                        }
                    }
                }

                outputPipe.Add(msg);
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException("CollectionHandler::doEngineStatsThread", ex);
            }
        }

        /// <summary>
        /// Groups collections from the cloud reply by the type recorded for them in
        /// cloudCollections, keyed by the lowercased type name; collections missing from that map
        /// are ignored. A collection with any documents counts as active, one with none as
        /// inactive. Example: two SEMONGO collections with 10 and 0 documents and index sizes 100
        /// and 50 give key semongo with totalDocs 10, totalSizeInBytes 150, active 1 and inactive
        /// 1.
        /// </summary>
        private void ComputeStatsByDSType(JArray jArray, Dictionary<string, SEDSType> cloudCollections, 
            Dictionary<string, SETypeStatsInfo> dsTypeStats)
        {
            foreach (JObject individualCollection in jArray)
            {
                // Each reply entry is read for its name, numDocs and indexSize fields.
                string collectionname = (string)individualCollection["name"];                
                if (cloudCollections.ContainsKey(collectionname))
                {
                    SEDSType dsType = cloudCollections[collectionname];
                    string dsTypeStr = dsType.ToString().ToLower();
                    long numDocs = (long)individualCollection["numDocs"];
                    long sizeInBytes = (long)individualCollection["indexSize"];
                    
                    SETypeStatsInfo sETypeStatsInfo = null;
                    
                    if(dsTypeStats.ContainsKey(dsTypeStr))
                    {
                        sETypeStatsInfo = dsTypeStats[dsTypeStr];
                        sETypeStatsInfo.totalDocs += numDocs;
                        sETypeStatsInfo.totalSizeInBytes += sizeInBytes;
                        if(numDocs > 0)
                        {
                            sETypeStatsInfo.active+= 1;
                        }
                        else
                        {
                            sETypeStatsInfo.inactive += 1;
                        }

                    }
                    else
                    {
                        // The first collection of a type sets its totals directly rather than
                        // adding to them.
                        sETypeStatsInfo = new SETypeStatsInfo();
                        sETypeStatsInfo.totalDocs =  numDocs;
                        sETypeStatsInfo.totalSizeInBytes = sizeInBytes;
                        sETypeStatsInfo.type = dsType;
                        if(numDocs > 0)
                        {
                            sETypeStatsInfo.active = 1;
                        }
                        else
                        {
                            sETypeStatsInfo.inactive = 1;
                        }
                        
                        dsTypeStats.Add(dsTypeStr, sETypeStatsInfo);
                    }
                }
            }
        }
        #endregion
    }
}
