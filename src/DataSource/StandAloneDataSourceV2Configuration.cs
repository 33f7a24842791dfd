/*
 * Creates, configures and deletes standalone datasources on a search server. Creation validates a
 * collection request, maps its source type pair to a datasource type, and builds a
 * CreateDataSourceReq with properties and attribute bits. It then posts the datasource definition
 * as a MANAGEDS request and turns the JSON reply into an ErrorInfo. A private strategy, picked
 * once in the constructor, supplies the attributes, extra properties and pre- and post-creation
 * hooks. The cloud-style strategy stores the multinode federated id it creates in
 * PreCreationConfiguration, so GetAdditionalProperties and PostConfigureImpl must run later on the
 * same instance. Deletion reads that id back from the datasource properties, removes the multinode
 * configuration, may delete data with a query, then deletes the core.
 */
using com.pelvevel.biz.DataSource.util;
using com.pelvevel.biz.Ediscovery;
using com.pelvevel.biz.indexing.datacontract;
using com.pelvevel.biz.indexing.util;
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using static DM2WebLib.HttpUtil;
using DM2WebLib.Logger;
using DM2WebLib.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using XmlManagedMsg;

namespace com.pelvevel.biz.DataSource
{
    /// <summary>
    /// Relies on members inherited from BaseDataSourceConfiguration, such as userId, cloudId,
    /// dsHandler, dbCollHandler, datasourceType and dsCreationLookupSchemaObj, none of which are
    /// declared in this class.
    /// </summary>
    public class StandAloneDataSourceV2Configuration : BaseDataSourceConfiguration
    {
        protected CreateDataSourceReq federatedDatasourceReq;

        /// <summary>
        /// Readonly and assigned only in the constructor, so the strategy cannot change for the
        /// object's lifetime; the cloud variant keeps state between the pre-creation and
        /// post-configuration calls.
        /// </summary>
        readonly StandAloneDsConfigurationImpl _dsConfigurationImpl;
        /// <summary>
        /// A true flag selects StandAloneDSConfigurationAsCloud and a false flag selects
        /// StandAloneDSConfigurationLegacy; passing this lets the strategy reach the inherited
        /// handlers, userId and cloudId.
        /// </summary>
        public StandAloneDataSourceV2Configuration(int cloudId,bool useV2ForStandAlone) : base(cloudId)
        {
            if(useV2ForStandAlone)
            {
                _dsConfigurationImpl = new StandAloneDSConfigurationAsCloud(this);
                // The early return keeps the legacy assignment below from overwriting the cloud
                // strategy.
                return;
            }
            _dsConfigurationImpl = new StandAloneDSConfigurationLegacy(this);



        }

        protected override bool ShouldSkipCreation(indexing.datacontract.CollectionReq createCollectionReq)
        {
            // Only the source type and sub source type decide the answer; true tells the caller to
            // skip datasource creation.
            return DataSourceConfigurationUtil.ShouldSkipDSCreationForCvCloud(createCollectionReq.sourceType, createCollectionReq.subSourceType);
        }

        #region Protected Methods

        protected override GetCollectionsResp CreateCollectionAndFetchCore(CreateDataSourceReq dsReq)
        {
            // A new CollectionHandler creates the collection from the request's collection part,
            // the current userId and the request's datasource type, and its response is returned
            // unchanged.
            return new CollectionHandler().CreateCollection(dsReq.collectionReq, userId, dsReq.dataSource.datasourceType);
        }

        /// <summary>
        /// The returned ErrorInfo is a fresh empty object on success; every failure path replaces
        /// it with an object built by IndexingUtil.GetErrorObj.
        /// </summary>
        protected override ErrorInfo CreateDataSourceAtServer(DataSourceInfo dsInfo, SEDataSource ds, bool isCreateMode)
        {
            ErrorInfo err = new ErrorInfo();
            // check for attribute to avoid any SEA/CiServer call
            if (CollectionHandler.ignoreAnyServerCall(dsInfo.coreAttribute))
            {
                LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:CreateDataSourceAtServer",
                    (int)LogLevel.WFDebug, string.Format("Current datasource {0} has attribute set to db only, not required to make any servlets calls", dsInfo.dataSourceType));
                // Returning the untouched ErrorInfo makes the caller see success even though
                // nothing was sent to the server.
                return err;
            }

            // A missing connection property gives id 0, and only a positive id triggers the
            // connection lookup, so connectionProp stays null otherwise.
            int connectionId = ds.connectionProperty != null ? ds.connectionProperty.connectionId : 0;
            SEConnectionProperty connectionProp = null;
            if (connectionId > 0)
            {
                GetConnectionPropertyResp connRes = dsHandler.Getconnections(userId, connectionId);

                if (connRes != null && connRes.connections != null && connRes.connections.Count > 0)
                {
                    // Only the first returned connection is used, even if the lookup returns
                    // several.
                    connectionProp = connRes.connections[0];
                }
            }

            // The JSON payload is built from the datasource info, the datasource, the optional
            // connection (possibly null), the create-mode flag, the user and the schema lookup
            // object.
            JObject obj = dsHandler.GetJsonObject(dsInfo, ds, connectionProp, isCreateMode, userId, dsCreationLookupSchemaObj);
            // The server is chosen by the datasource's cloud id and client id, and the servlet URL
            // is derived from that server's CI server URL.
            string seaUrl = SEACommonUtils.getServletURL(SEACommonUtils.getSEAServer(dsInfo.cloudID, dsInfo.clientId).cIServerURL);
            string objectJsonStr = obj.ToString();

            // The same two-parameter shape (type MANAGEDS plus a JSON "object") is used by
            // RemoveDatasourceFromServer with a DELETE operation.
            NameValueCollection urlParams = new NameValueCollection
            {
                { SeaConstants.CommonProperties.type.ToString(), SeaConstants.RequestType.MANAGEDS.ToString() },
                { "object", objectJsonStr }
            };

            HttpResp httpResp = HttpUtil.HttpPostCollection(new HttpReq()
            {
                inputUrl = seaUrl,
                urlParams = urlParams,
                logReq = true,
                logResp = true
            });

            LogUtil.getLogger().DebugLvl(nameof(StandAloneDataSourceV2Configuration) + ":CreateDataSourceAtServer", (int)LogLevel.WFDebug,
                    "Response returned [{0}] for request [{1}] to uri [{2}]", SEACommonUtils.GetUnformattedPrintString(httpResp.responseString),
                    SEACommonUtils.GetUnformattedPrintString(objectJsonStr), SEACommonUtils.GetUnformattedPrintString(seaUrl));
            // errorCode is assigned as a side effect inside the else-if condition below, so it
            // holds the server's code only when the error token is present.
            int errorCode = 0;

            try
            {
                // A blank body becomes null instead of a parse exception, so it is reported with
                // code 10634 rather than as an unknown error.
                JObject retVal = string.IsNullOrWhiteSpace(httpResp.responseString) ? null : JObject.Parse(httpResp.responseString);
                // A transport exception string wins even when the body parsed, and its text
                // becomes the error message.
                if (retVal == null || !string.IsNullOrWhiteSpace(httpResp.exceptionStr))
                {
                    string errStr = string.IsNullOrWhiteSpace(httpResp.exceptionStr) ? "Response object is null or errorResp exists" : httpResp.exceptionStr;
                    err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":CreateDataSourceAtServer", 10634, errStr);
                }
                else if ((!SEACommonUtils.IsJTokenNullOrEmpty(retVal[SeaConstants.DataSourceConsts.error.ToString()]) && 
                        ((errorCode = (int)retVal[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.DataSourceConsts.errorCode.ToString()]) > 0)) ||
                        ((int)retVal[SeaConstants.DataSourceConsts.datasourceId.ToString()] == 0))
                {
                    // Reached when the error object carries a positive errorCode, or otherwise
                    // when the reply's datasourceId is 0; for a reply like error.errorCode 5, the
                    // value 5 and default 10634 go to GetErrorCode. In the datasourceId branch
                    // errorCode stays 0.
                    errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, 10634);
                    string seaErrorMsg = (string)retVal[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];
                    err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":CreateDataSourceAtServer", errorCode, seaErrorMsg);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(nameof(StandAloneDataSourceV2Configuration) + ":CreateDataSourceAtServer", ex);
                // Any exception while parsing or reading fields, such as a missing or non-numeric
                // token, ends here as UNKOWN_ERROR naming the datasource.
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":CreateDataSourceAtServer", (int)WebFaultCode.UNKOWN_ERROR,
                    "Unknown error occured while creating data source [" + dsInfo?.dataSourceName + "] at server");
            }

            return err;
        }

        protected override ErrorInfo DeleteCollectionFromServer(SECollectionInfo collectionInfo, List<indexing.datacontract.NameValuePair> additionalParams)
        {
            // Removes the whole core for the collection; additionalParams does not affect the
            // call.
            ErrorInfo err = new ErrorInfo();
            
            // check for attribute to avoid any SEA/CiServer call
            if (CollectionHandler.ignoreCoreCreation(collectionInfo.attribute))
            {
                // Only the ignoreCoreCreation flag is checked here, while
                // DeleteDatasourceFromServer needs both flags set before it skips the server.
                LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:DeleteCollectionFromServer",
                    (int)LogLevel.WFDebug, string.Format("Attribute to ignore any server call is enabled for coreId {0} ", collectionInfo.coreId));
                return err;
            }

            CIServer ciServer = SEACommonUtils.getSEAServer(collectionInfo.cloudId, collectionInfo.clientId);
            string collectionName = CollectionHandler.GetCollectionName(collectionInfo);
            // When the check fails, err already holds its specific fault (cloud not found, server
            // unreachable or collection ping failed) and is returned as is.
            if (IsCiServerReachableForCollection(ciServer, collectionName, ref err))
            {
                string seaUrl = SEACommonUtils.getServletURL(ciServer.cIServerURL);
                // err is replaced by the removal result, so a successful ping followed by a failed
                // delete reports the delete failure.
                err = RemoveCollectionFromServer(seaUrl, collectionName);
            }

            return err;
        }

        protected override ErrorInfo DeleteDatasourceFromServer(SECollectionInfo collectionInfo, List<indexing.datacontract.NameValuePair> additionalParams)
        {
            // Deletes either the whole core or a single datasource inside it, depending on how
            // many datasources the collection holds and on its attribute.
            ErrorInfo err = new ErrorInfo();
            
            // check for attribute to avoid any SEA/CiServer call
            if (CollectionHandler.ignoreAnyServerCall(collectionInfo.attribute) && CollectionHandler.ignoreCoreCreation(collectionInfo.attribute))
            {
                // The skip applies only when both ignoreAnyServerCall and ignoreCoreCreation hold;
                // with just one of them set, the server is still contacted.
                LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:DeleteDatasourceFromServer",
                    (int)LogLevel.WFDebug, string.Format("Attribute to ignore any server call is enabled for coreId {0} ", collectionInfo.coreId));
                return err;
            }
            CIServer ciServer = SEACommonUtils.getSEAServer(collectionInfo.cloudId, collectionInfo.clientId);
            string collectionName = CollectionHandler.GetCollectionName(collectionInfo);
            if (IsCiServerReachableForCollection(ciServer, collectionName, ref err))
            {
                string seaUrl = SEACommonUtils.getServletURL(ciServer.cIServerURL);
                //delete the core/datasource from sea
                bool shouldCollectionBeDeleted = false;
                if (collectionInfo != null)
                {
                    // More than one datasource, or the lowest attribute bit set, removes only the
                    // first listed datasource; otherwise the whole core goes. Two datasources
                    // remove only datasources[0]; one datasource with attribute 0 sends
                    // DELETECORE.
                    if ((collectionInfo.datasources != null && collectionInfo.datasources.Count > 1) || ((collectionInfo.attribute & 1) > 0))
                    {
                        shouldCollectionBeDeleted = true;
                    }
                }
                if (!shouldCollectionBeDeleted)
                {
                    err = RemoveCollectionFromServer(seaUrl, collectionName);
                }
                else
                {
                    // Only the first entry of the datasources list is removed, and its type is
                    // passed as text so RemoveDatasourceFromServer can map it to a type name.
                    err = RemoveDatasourceFromServer(seaUrl, collectionName, collectionInfo.datasources[0].datasourceId, collectionInfo.datasources[0].datasourceType.ToString());
                }
            }

            return err;
        }

        /// <summary>
        /// By default builds "data_source:&lt;id&gt;", so id 42 gives "data_source:42" with the
        /// flag left true. For a GDPR inactive datasource it builds BackupSetGUID terms and sets
        /// the flag false.
        /// </summary>
        string GetDataDeleteQuery(int datasourceId, ref bool addDataSOurceIdForMultiNodeDS)
        {
            string query = string.Format("{0}:{1}", SeaConstants.CommonProperties.data_source.ToString(), datasourceId);
            // The ref flag is set true before any lookup and switched to false only when the GUID
            // query replaces the default, so every other path keeps data_source filtering.
            addDataSOurceIdForMultiNodeDS = true;
            //For GDPR ds we need to delete all agent data across all the nodes (including federated), which needs configured safeguarded nodes
            DatasourceHandler dsCfgHelper = new DatasourceHandler();
            DataSourceInfo dsInfo = dsCfgHelper.GetDataSourceInfo(userId, datasourceId);
            // Only INACTIVE_DATA_SOURCE datasources are examined further; any other type, or an
            // unknown id returning null, keeps the default query.
            if (dsInfo != null && dsInfo.dataSourceType == DM2ContentIndexingMsg.SEDSType.INACTIVE_DATA_SOURCE)
            {
                string appNameKey = "appname";
                string crawlTypeKey = SeaConstants.DataSourceConsts.crawltype.ToString();
                string pseudoClientIdKey = "pseudoclientid";
                List<string> lstTocheck = new List<string>() { appNameKey, crawlTypeKey, pseudoClientIdKey };

                // Only the three listed keys are requested; a key absent from the result just
                // skips the GDPR path.
                var props = dsCfgHelper.GetDataSourceProperties(datasourceId, lstTocheck);

                // The appname comparison is exact and case-sensitive, while the crawltype parse
                // below ignores case.
                if (props.ContainsKey(appNameKey) && props[appNameKey] == "GDPR")
                {
                    //This is a check to make sure that any other application will not go this route until explicit enabled
                    if (props.ContainsKey(crawlTypeKey))
                    {
                        if (Enum.TryParse<DM2ContentIndexingMsg.DCubeCrawlType>(props[crawlTypeKey], true, out var crawltype))
                        {
                            if (crawltype == DM2ContentIndexingMsg.DCubeCrawlType.GDPR)
                            {
                                // The pseudo client id must parse as an int and becomes the client
                                // whose agents are browsed.
                                if (props.ContainsKey(pseudoClientIdKey) && int.TryParse(props[pseudoClientIdKey], out var clientId))
                                {
                                    UserEntity userEnt = new UserEntity();
                                    userEnt.userId = userId;
                                    EDiscoverySvc eDs = new EDiscoverySvc(userEnt, 0);

                                    DM2ContentIndexingMsg.EDiscoveryBrowseReq request = new DM2ContentIndexingMsg.EDiscoveryBrowseReq()
                                    {
                                        browseType = DM2ContentIndexingMsg.EDiscoveryBrowseType.browseagents,
                                        datasourceType = dsInfo.dataSourceType,
                                        browseItem = new DM2ContentIndexingMsg.EDiscoveryBrowseDetailInput()
                                        {
                                            clientID = clientId
                                        }
                                    };
                                    // The browse asks for the agents of that client; each nested
                                    // level is read only when its FieldSpecified flag is set, so
                                    // an incomplete response keeps the default query.
                                    DM2ContentIndexingMsg.EDiscoveryBrowseResp resp = eDs.BrowseAsset(request);
                                    if (resp.itemDetailFieldSpecified && resp.itemDetail.fsBackupFieldSpecified && resp.itemDetail.fsBackup.backupSetsFieldSpecified)
                                    {
                                        List<int> subclientIds = new List<int>();
                                        // Subclient ids are gathered from every backup set that
                                        // reports subclients.
                                        foreach (var bkpSet in resp.itemDetail.fsBackup.backupSets)
                                        {
                                            if (bkpSet.subClientsFieldSpecified)
                                            {
                                                foreach (var subclient in bkpSet.subClients)
                                                {
                                                    subclientIds.Add(subclient.subclientId);
                                                }
                                            }
                                        }

                                        // The dictionary values are the backup set GUIDs for those
                                        // subclients; several subclients in one backup set can map
                                        // to the same GUID.
                                        var backupsetGuids = new DM2WebDB.dmClient().GetBackupSetGUIDs(subclientIds);

                                        // Distinct runs before ToUpper, and each GUID becomes one
                                        // upper-cased term; GUIDs "ab" and "cd" give
                                        // "BackupSetGUID:AB OR BackupSetGUID:CD".
                                        var queryParts = from itm in backupsetGuids.Values.Distinct()
                                                         select "BackupSetGUID:" + itm.ToUpper();

                                        var guidTerms = queryParts.ToArray();
                                        // With no GUID terms the default data_source query and the
                                        // true flag are kept.
                                        if (guidTerms.Length > 0)
                                        {
                                            query = string.Join(" OR ", guidTerms);
                                            addDataSOurceIdForMultiNodeDS = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:GetDataDeleteQuery", 4, "delete query " + query);
            return query;
        }

        protected override ErrorInfo DeleteDatasourceImpl(int datasourceId, bool forceDelete, List<indexing.datacontract.NameValuePair> property)
        {
            // Runs the multinode and data deletion steps only when a multinode federated id is
            // stored, then always reaches the core deletion unless an earlier step returned an
            // error.
            ErrorInfo err = new ErrorInfo();

            // delete the data
            int federatedDSID;
            // get the federated id from DB properties
            if (!int.TryParse(dsHandler.GetDataSourceProperty(datasourceId, "multinodefederatedid"), out federatedDSID))
            {
                // A missing or non-numeric property only logs and skips the multinode and data
                // deletion steps; core deletion below still runs.
                LogUtil.getLogger().Error("StandAloneDataSourceV2Configuration:DeleteDatasourceImpl",
                    string.Format("Invalid multinode federated datasource id [{0}] retrieved for the datasource id [{1}] provided", federatedDSID, datasourceId));
            }
            else
            {
                bool moveToRecycleBin = false;
                // DeleteMultinodeConfiguration may set moveToRecycleBin through the ref argument;
                // a positive error code stops the method before any data or core is touched.
                err = DeleteMultinodeConfiguration(userId, federatedDSID, ref moveToRecycleBin);
                if (err != null && err.errorCode > 0)
                {
                    return err;
                }

                // Data is deleted with the built query only when the multinode step asked for the
                // recycle bin.
                if (moveToRecycleBin)
                {
                    bool addDataSOurceIdForMultiNodeDS = true;
                    string deleteQuery = GetDataDeleteQuery(datasourceId, ref addDataSOurceIdForMultiNodeDS);

                    //this will delete only the relevant nodes and then move the datasource to recycle bin
                    Error dataDeleteResult = dsHandler.DeleteDatasourceData(userId, datasourceId, deleteQuery, false, addDataSOurceIdForMultiNodeDS);
                    // A null result passes the null-conditional check and counts as success; a
                    // positive code is returned with the handler's log message.
                    if (dataDeleteResult?.errorCode > 0)
                    {
                        return IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":DeleteDatasourceImpl", dataDeleteResult.errorCode, dataDeleteResult.errLogMessage);
                    }
                }
            }

            // This result replaces any earlier err, so the caller sees only the core deletion
            // outcome on this path.
            err = DeleteDataSourceCoreImpl(datasourceId, forceDelete, property);

            return err;
        }

        /// <summary>
        /// Checks run in order: basic input, then the source type pair; the first failure fills err
        /// and returns false.
        /// </summary>
        protected override bool DoDataSourceCreationValidation(indexing.datacontract.CollectionReq createCollectionReq, ref ErrorInfo err)
        {
            err = new ErrorInfo();
            if (createCollectionReq == null || String.IsNullOrEmpty(createCollectionReq.collectionName) || !IndexingUtil.IsSourceTypeDefined(createCollectionReq.sourceType))
            {
                // The whole request is serialized into the message so the rejected input can be
                // seen in the error.
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":DoDataSourceCreationValidation", (int)WebFaultCode.INPUT_DATA_VALIDATION_FAILED,
                                   "Input doesn't have valid data. Request : [" + SEACommonUtils.SerializeJson(createCollectionReq) + "]");
                return false;
            }

            if (!DataSourceConfigurationUtil.IsValidSourceTypeInfoStandAlone(createCollectionReq.sourceType, createCollectionReq.subSourceType))
            {
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":DoDataSourceCreationValidation", (int)WebFaultCode.UNABLE_TO_CREATE_DATASOURCE,
                                    string.Format("Invalid source type {0}, sub source type {1} supplied", createCollectionReq.sourceType, createCollectionReq.subSourceType));
                return false;
            }

            if (string.IsNullOrWhiteSpace(createCollectionReq.dataSourceName))
            {
                // The request is changed in place: collectionName "hr" with a blank dataSourceName
                // gives dataSourceName "hr", which later creation steps use.
                createCollectionReq.dataSourceName = createCollectionReq.collectionName;
            }

            return true;
        }

        protected override ErrorInfo PostConfigureSubImpl(int datasourceId, int dsCoreId, bool isCreateMode)
        {
            // The legacy strategy returns an empty ErrorInfo; the cloud strategy copies the
            // federated core name in create mode.
            return _dsConfigurationImpl.PostConfigureImpl(datasourceId, dsCoreId, isCreateMode);
        }

        protected override ErrorInfo PreCreationConfiguration(indexing.datacontract.CollectionReq createCollectionReq, ref CreateDataSourceReq createDataSourceReq)
        {
            // Order matters: datasourceType must be resolved before property filtering and
            // GetCollectionAttribute, and the strategy's pre-step must run before
            // GetAdditionalProperties so the federated id exists.
            ErrorInfo err = new ErrorInfo();
            try
            {
                // Writes the inherited datasourceType field by ref; an unknown source type pair
                // stops creation before the strategy runs.
                if (!DataSourceConfigurationUtil.GetDSTypeForSourceTypeStandAlone(createCollectionReq.sourceType, createCollectionReq.subSourceType, ref datasourceType))
                {
                    err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":PreCreationConfiguration", (int)WebFaultCode.UNABLE_TO_CREATE_DATASOURCE,
                        string.Format("Couldn't retrieve associated datasource type for source type {0}, sub source type {1}", createCollectionReq.sourceType, createCollectionReq.subSourceType));
                    return err;
                }
                // The cloud strategy creates the multinode federated datasource here and may
                // return null, which the null check treats as success; the legacy strategy returns
                // an empty ErrorInfo.
                err = _dsConfigurationImpl.PreCreationConfiguration(createCollectionReq);
                if(err != null && err.errorCode > 0)
                {
                    return err;
                }

                // May return null for an unmapped source type pair, in which case no roletypename
                // property is added.
                DataSourceClientDistributionMap.ClientDistribution clientDistribution =
                    DataSourceClientDistributionMap.GetInstance().GetClientDistributionForDatasource(createCollectionReq.sourceType,
                    createCollectionReq.subSourceType);


                List<SEProperty> additionalProperties = new List<SEProperty>();
                // Pre-built with an empty CIServer and SEDataSource so the fields set at the end
                // can be assigned even when no XML override is supplied.
                CreateDataSourceReq additionalDSReq = new CreateDataSourceReq()
                {
                    collectionReq = new CreateCollectionReq() { ciserver = new CIServer() },
                    dataSource = new SEDataSource()
                };
                // allow for consumer to populate any property that datacontract allows in AdditionalCollectionProperty
                if (createCollectionReq.additionalCollectionProperty != null && createCollectionReq.additionalCollectionProperty.Any())
                {
                    // Find returns the first entry named exactly "CreateDatasourceReqObj"; its
                    // value is XML for a whole CreateDataSourceReq.
                    var obj = createCollectionReq.additionalCollectionProperty.Find(item => item.name.Equals("CreateDatasourceReqObj"));
                    if (obj != null)
                    {
                        // The XML fills additionalDSReq in place; the entry is then removed so it
                        // is not stored in additionalinfo, and any datasource properties it
                        // carried are appended as name/value pairs.
                        XMLDecoder.ReadXml(obj.value, additionalDSReq);
                        createCollectionReq.additionalCollectionProperty.Remove(obj);
                        if (additionalDSReq?.dataSource?.properties?.Count > 0)
                        {
                            createCollectionReq.additionalCollectionProperty.AddRange(additionalDSReq.dataSource.properties?.Select(item => new indexing.datacontract.NameValuePair() { name = item.propertyName, value = item.propertyValue }));
                        }
                    }

                    // The remaining list, including the properties just appended from the XML, is
                    // serialized as JSON into one additionalinfo property; an initially empty list
                    // adds nothing.
                    additionalProperties.Add(new SEProperty()
                    {
                        propertyName = DsProperty.additionalinfo.ToString(),
                        propertyValue = SEACommonUtils.SerializeJson(createCollectionReq.additionalCollectionProperty)
                    });
                }

                // Source and sub source type are stored as their ToString text so the server side
                // can read them back as properties.
                additionalProperties.Add(new SEProperty()
                {
                    propertyName = SeaConstants.DataSourceConsts.sourcetype.ToString(),
                    propertyValue = createCollectionReq.sourceType.ToString()
                });

                additionalProperties.Add(new SEProperty()
                {
                    propertyName = SeaConstants.DataSourceConsts.subsourcetype.ToString(),
                    propertyValue = createCollectionReq.subSourceType.ToString()
                });

                if (clientDistribution != null)
                {
                    additionalProperties.Add(new SEProperty()
                    {
                        propertyName = DsProperty.roletypename.ToString(),
                        propertyValue = clientDistribution.RoleTypeName,
                    });
                }

                // Marks the datasource with schema version "2".
                additionalProperties.Add(new SEProperty()
                {
                    propertyName = SeaConstants.DataSourceConsts.schemaversion.ToString(),
                    propertyValue = "2"
                });

                // Caller-supplied properties are filtered for the resolved datasource type; the
                // fixed properties go after them, or stand alone if filtering returns null.
                List<SEProperty> finalList = GetValidDataSourceProperties(createCollectionReq.additionalCollectionProperty, datasourceType);
                if (finalList != null)
                {
                    finalList.AddRange(additionalProperties);
                }
                else
                {
                    finalList = additionalProperties;
                }

                // Only the cloud strategy contributes a property here, the multinodefederatedid,
                // and only after its pre-step stored a positive id; the legacy strategy returns
                // null.
                List<SEProperty> additionalDSProps = _dsConfigurationImpl.GetAdditionalProperties();
                if(additionalDSProps != null && additionalDSProps.Any())
                {
                    finalList.AddRange(additionalDSProps);
                }
                // additionalDSReq becomes the returned request, so fields set by the XML override
                // survive unless a line below overwrites them.
                createDataSourceReq = additionalDSReq;
                createDataSourceReq.collectionReq.collectionName = createCollectionReq.collectionName;
                createDataSourceReq.collectionReq.sourceType = createCollectionReq.sourceType;
                createDataSourceReq.collectionReq.subsourceType = createCollectionReq.subSourceType;
                createDataSourceReq.collectionReq.ciserver.cloudID = createCollectionReq.cloudId;
                createDataSourceReq.collectionReq.attribute = _dsConfigurationImpl.GetCollectionAttribute(datasourceType);
                createDataSourceReq.dataSource.datasourceType = datasourceType;
                createDataSourceReq.dataSource.datasourceName = createCollectionReq.dataSourceName;
                createDataSourceReq.dataSource.properties = finalList;
                // The OR keeps any attribute bits from the XML override and adds the strategy's
                // bit.
                createDataSourceReq.dataSource.attribute |= _dsConfigurationImpl.GetDataSourceAttribute();
            }
            catch (CustomException ce)
            {
                // A CustomException keeps its own code and message; any other exception is logged
                // and reported as UNKOWN_ERROR.
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":PreCreationConfiguration", ce.ErrorCode, ce.Message);
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(nameof(StandAloneDataSourceV2Configuration) + ":PreCreationConfiguration", ex);
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":PreCreationConfiguration", (int)WebFaultCode.UNKOWN_ERROR,
                    "Unknown error occured performing pre creation configuration for data source [" + createCollectionReq?.dataSourceName + "]"); ;
            }
            return err;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// This method checks whether ci server is reachable
        /// </summary>
        /// <param name="ciServer"></param>
        /// <param name="collectionName"></param>
        /// <param name="err"></param>
        /// <returns>true if ci server is reachable</returns>
        private bool IsCiServerReachableForCollection(CIServer ciServer, string collectionName, ref ErrorInfo err)
        {
            // err is reset so a reachable server leaves an empty ErrorInfo; the checks stop at the
            // first failure, and a null server is reported with cloud id -1, cloudID 0 with 0.
            err = new ErrorInfo();
            bool status = false;

            if (ciServer == null || ciServer.cloudID == 0)
            {
                var cId = ciServer != null ? ciServer.cloudID : -1;
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":IsCiServerReachable", (int)WebFaultCode.CLOUD_NOT_FOUND,
                    string.Format("Not able to fetch server for cloudID [{0}]", cId));
            }
            else if (!SEACommonUtils.SeaPingCheck(ciServer))
            {
                var url = ciServer != null ? ciServer.cIServerURL : "Empty/Null";
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":IsCiServerReachable", (int)WebFaultCode.CANNOT_REACH_CISERVER,
                    "Not able to reach server [" + url + "]");
            }
            else if (!CollectionHandler.CollectionPingCheck(ciServer, collectionName))
            {
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":IsCiServerReachable", (int)WebFaultCode.COLLECTION_PING_FAILED,
                    "Not able to connect to collection [" + collectionName + "]");
            }
            else
            {
                status = true;
            }

            return status;
        }
        
        private ErrorInfo RemoveCollectionFromServer(string seaUrl, string collectionName)
        {
            // Deletes a core with a GET of type DELETECORE; failures fall back to code
            // UNABLE_TO_CREATE_CORE.
            ErrorInfo err = new ErrorInfo();
            NameValueCollection urlParams = new NameValueCollection
            {
                { SeaConstants.CommonProperties.type.ToString(), SeaConstants.RequestType.DELETECORE.ToString() },
                { SeaConstants.CommonProperties.corename.ToString(), collectionName }
            };

            string errorResp = string.Empty;
            // errorResp is filled through ref when the GET fails and is checked after parsing.
            string resp = HttpUtil.Get(seaUrl, urlParams, ref errorResp);
            int errorCode = 0;

            try
            {
                // Unlike the POST paths, the body is parsed without a blank check, so an empty or
                // non-JSON body throws into the catch and becomes UNKOWN_ERROR.
                JObject retVal = JObject.Parse(resp);
                if (retVal == null || !string.IsNullOrWhiteSpace(errorResp))
                {
                    string errStr = string.IsNullOrWhiteSpace(errorResp) ? "Response object is null or errorResp exists" : errorResp;
                    err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":RemoveCollectionFromServer", (int)WebFaultCode.UNABLE_TO_CREATE_CORE, errStr);
                }
                else
                {
                    // DELETECORE replies report faults under the errorObj key, not the error key
                    // read from MANAGEDS replies.
                    if (!SEACommonUtils.IsJTokenNullOrEmpty(retVal[SeaConstants.SchemaConsts.errorObj.ToString()]) &&
                       ((errorCode = (int)retVal[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorCode.ToString()]) > 0))
                    {
                        errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, (int)WebFaultCode.UNABLE_TO_CREATE_CORE);
                        string test = (string)retVal[SeaConstants.SchemaConsts.errorObj.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];
                        err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":RemoveCollectionFromServer", errorCode, test);
                    }
                    else
                    {
                        // Reached only when errorObj is empty or its code is not positive.
                        LogUtil.getLogger().DebugLvl("StandAloneDataSourceV2Configuration:RemoveCollectionFromServer", (int)LogLevel.WFDebug,
                                "Collection " + collectionName + " deleted successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(nameof(StandAloneDataSourceV2Configuration) + ":RemoveCollectionFromServer", ex);
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":RemoveCollectionFromServer", (int)WebFaultCode.UNKOWN_ERROR,
                    "Unknown error occured while deleting collection [" + collectionName + "] from server");
            }
            return err;
        }

        private ErrorInfo RemoveDatasourceFromServer(string seaUrl, string collectionName, int datasourceId, string dsType)
        {
            // Builds a JSON object with id, operationtype DELETE, type and corename, and posts it
            // as a MANAGEDS request. Failures default to code 10639.
            ErrorInfo err = new ErrorInfo();
            JObject deleteObj = new JObject();
            deleteObj.Add(SeaConstants.CommonProperties.id.ToString(), datasourceId.ToString());
            deleteObj.Add(SeaConstants.CommonProperties.operationtype.ToString(), "DELETE");
            // The datasource type text is mapped to the server's type name via DataSourceTypeInfo.
            deleteObj[SeaConstants.CommonProperties.type.ToString()] = DataSourceTypeInfo.getDataSourceTypeName(dsType);
            deleteObj[SeaConstants.CommonProperties.corename.ToString()] = collectionName;
            string objectJsonStr = deleteObj.ToString();

            NameValueCollection urlParams = new NameValueCollection
            {
                { SeaConstants.CommonProperties.type.ToString(), SeaConstants.RequestType.MANAGEDS.ToString() },
                { "object", objectJsonStr }
            };

            HttpResp httpResp = HttpUtil.HttpPostCollection(new HttpReq()
            {
                inputUrl = seaUrl,
                urlParams = urlParams,
                logReq = true,
                logResp = true
            });

            LogUtil.getLogger().DebugLvl(nameof(StandAloneDataSourceV2Configuration) + ":RemoveDatasourceFromServer", (int)LogLevel.WFDebug,
                    "Response returned [{0}] for request [{1}]", httpResp.responseString, objectJsonStr);
            int errorCode = 0;

            try
            {
                // A blank body becomes null and is reported with code 10639.
                JObject retVal = string.IsNullOrWhiteSpace(httpResp.responseString) ? null : JObject.Parse(httpResp.responseString);
                if (retVal == null || !string.IsNullOrWhiteSpace(httpResp.exceptionStr))
                {
                    string errStr = string.IsNullOrWhiteSpace(httpResp.exceptionStr) ? "Response object is null or errorResp exists" : httpResp.exceptionStr;
                    err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":RemoveDatasourceFromServer", 10639, errStr);
                }
                else if (!SEACommonUtils.IsJTokenNullOrEmpty(retVal[SeaConstants.DataSourceConsts.error.ToString()]) &&
                        ((errorCode = (int)retVal[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.DataSourceConsts.errorCode.ToString()]) > 0))
                {
                    // Unlike creation, there is no datasourceId check; only a positive error code
                    // in the reply counts as failure.
                    errorCode = SeaErrorCodeUtil.GetErrorCode(errorCode, 10639);
                    string seaErrorMsg = (string)retVal[SeaConstants.DataSourceConsts.error.ToString()][SeaConstants.SchemaConsts.errorMessage.ToString()];
                    err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":RemoveDatasourceFromServer", errorCode, seaErrorMsg);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(nameof(StandAloneDataSourceV2Configuration) + ":RemoveDatasourceFromServer", ex);
                // Any exception while parsing or reading the reply becomes UNKOWN_ERROR naming the
                // datasource id.
                err = IndexingUtil.GetErrorObj(nameof(StandAloneDataSourceV2Configuration) + ":RemoveDatasourceFromServer", (int)WebFaultCode.UNKOWN_ERROR,
                    string.Format("Unknown error occured while deleting data source [{0}] from server", datasourceId));
            }

            return err;
        }

        #endregion

        /// <summary>
        /// Defines the five steps that differ between the two modes; the back-reference gives each
        /// strategy access to the outer object's inherited userId, cloudId and handlers.
        /// </summary>
        private abstract class StandAloneDsConfigurationImpl
        {
            protected StandAloneDataSourceV2Configuration _standAloneDSConfigObj;

            public  abstract ErrorInfo PreCreationConfiguration(indexing.datacontract.CollectionReq createCollectionReq);
            public abstract List<SEProperty> GetAdditionalProperties();

            public abstract int GetCollectionAttribute(SEDSType dsType);

            public abstract int GetDataSourceAttribute();

            public abstract ErrorInfo PostConfigureImpl(int datasourceId, int dsCoreId, bool isCreateMode);

            protected StandAloneDsConfigurationImpl(StandAloneDataSourceV2Configuration standAloneDSConfigObj)
            {
                _standAloneDSConfigObj = standAloneDSConfigObj;
            }
        }


        /// <summary>
        /// Does nothing before or after creation, adds no properties, leaves the collection
        /// attribute at 0 and marks the datasource SUPPORTS_BACKUP_COPY.
        /// </summary>
        private sealed class StandAloneDSConfigurationLegacy : StandAloneDsConfigurationImpl
        {

            public StandAloneDSConfigurationLegacy(StandAloneDataSourceV2Configuration standAloneDSConfigObj) : base(standAloneDSConfigObj)
            {
            }

            public override List<SEProperty> GetAdditionalProperties()
            {
                return null;
            }
            public override int GetCollectionAttribute(SEDSType dsType)
            {
                return 0;
            }

            public override int GetDataSourceAttribute()
            {
                return (int)DataSourceAttributeType.SUPPORTS_BACKUP_COPY;
            }

            public override ErrorInfo PostConfigureImpl(int datasourceId, int dsCoreId, bool isCreateMode)
            {
                return new ErrorInfo();
            }

            public override ErrorInfo PreCreationConfiguration(indexing.datacontract.CollectionReq createCollectionReq)
            {
                return new ErrorInfo();
            }
        }

        /// <summary>
        /// Creates a multinode federated datasource before creation, records its id as a datasource
        /// property, and later points the new core at the federated datasource's core name.
        /// </summary>
        private sealed class StandAloneDSConfigurationAsCloud : StandAloneDsConfigurationImpl
        {
            /// <summary>
            /// Stays 0 until PreCreationConfiguration sets it; a non-positive value means no extra
            /// property is added and post-configuration does nothing.
            /// </summary>
            private int multinodeFedDSId;

            public StandAloneDSConfigurationAsCloud(StandAloneDataSourceV2Configuration standAloneDSConfigObj) : base(standAloneDSConfigObj)
            {
            }


            /// <summary>
            /// Adds one multinodefederatedid property; DeleteDatasourceImpl reads the same key back
            /// to find the multinode configuration.
            /// </summary>
            public override List<SEProperty> GetAdditionalProperties()
            {
                List<SEProperty> additionalProperties = null;
                if (multinodeFedDSId > 0)
                {
                    additionalProperties = new List<SEProperty>()
                    {
                        new SEProperty()
                        {
                            propertyName = SeaConstants.DataSourceConsts.multinodefederatedid.ToString(),
                            propertyValue = multinodeFedDSId.ToString()
                        }
                    };
                }

                return additionalProperties;
            }
            public override int GetCollectionAttribute(SEDSType dsType)
            {
                // Starts with BACKUP_WORKFLOW, RMC_PROVIDER and INDEX_WORKFLOW, and adds
                // UNIQUE_IDENTI_FIER_COL only for datasource types that keep the original core
                // name.
                int collAttribute = 0;
                collAttribute |= (int)(CollectionAttributeType.BACKUP_WORKFLOW);
                collAttribute |= (int)(CollectionAttributeType.RMC_PROVIDER);
                collAttribute |= (int)(CollectionAttributeType.INDEX_WORKFLOW);

                if (DataSourceTypeInfo.UseOriginalCoreNameDataSourceType(dsType.ToString()))
                {
                    collAttribute |= (int)(CollectionAttributeType.UNIQUE_IDENTI_FIER_COL);
                }

                return collAttribute;
            }

            public override int GetDataSourceAttribute()
            {
                // This bit is ORed onto the request's datasource attribute in
                // PreCreationConfiguration.
                return (int)(DataSourceAttributeType.SUPPORTS_MULTI_NODE_CONFIG);
            }

            public override ErrorInfo PostConfigureImpl(int datasourceId, int dsCoreId, bool isCreateMode)
            {
                // Runs only in create mode with a stored federated id; it copies the federated
                // datasource's actualCoreName onto the new core. A failed update or any exception
                // gives UNKOWN_ERROR.
                ErrorInfo err = new ErrorInfo();
                try
                {
                    if (isCreateMode && multinodeFedDSId > 0)
                    {
                        DataSourceInfo fedDsInfo = _standAloneDSConfigObj.dsHandler.GetDataSourceInfo(_standAloneDSConfigObj.userId, multinodeFedDSId);
                        // If the federated datasource can no longer be found, nothing is updated
                        // and success is returned.
                        if (fedDsInfo != null)
                        {
                            LogUtil.getLogger().Error("StandAloneDSConfigurationAsCloud:PostConfigureImpl",
                                string.Format("Updating the coreId {0} with corename {1}", dsCoreId, fedDsInfo.actualCoreName));


                            if (!_standAloneDSConfigObj.dbCollHandler.UpdateActualCoreName(dsCoreId, fedDsInfo.actualCoreName))
                            {
                                err = IndexingUtil.GetErrorObj("StandAloneDSConfigurationAsCloud:PostConfigureImpl", (int)WebFaultCode.UNKOWN_ERROR, "Failed to update the actual corename for the data source with multinode configuration");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException("StandAloneDSConfigurationAsCloud:PostConfigureImpl", ex);
                    err = IndexingUtil.GetErrorObj("StandAloneDSConfigurationAsCloud:PostConfigureImpl", (int)WebFaultCode.UNKOWN_ERROR, "Failed to update the actual corename for the data source with multinode configuration");
                }

                return err;
            }

            public override ErrorInfo PreCreationConfiguration(indexing.datacontract.CollectionReq createCollectionReq)
            {
                // err starts null and is passed by ref; if CreateMultinodeConfiguration never sets
                // it, null is returned, which the caller accepts as success.
                ErrorInfo err = null;

                //create multinode fed ds
                multinodeFedDSId = _standAloneDSConfigObj.CreateMultinodeConfiguration(_standAloneDSConfigObj.cloudId, _standAloneDSConfigObj.userId,
                  createCollectionReq.collectionName, createCollectionReq.dataSourceName, createCollectionReq.sourceType, createCollectionReq.subSourceType, createCollectionReq.numberOfShards, ref err);

                return err;
            }
        }
    }
}
