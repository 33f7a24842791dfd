/*
 * Implements IDataCubeClient for file-server archiving data sources. It turns a data source's
 * stored properties into archiving requests and schedule patterns, hands them to whatever is
 * subscribed to StaticEventUtilities.DcubeEventHandler, and reads the outcome back from the event
 * args. updateClient either creates a pseudoclient (mapCreateClientAttributes, then
 * createPseudoClient, then writing the returned client and subclient ids back as data source
 * properties) or edits one (mapArchivingProperties, then updateArchivingProperties). Both mapping
 * paths share mapDataSourceProperties and setFolderPaths. The "subclientid" and "pseudoclientid"
 * properties written in create mode are what edit mapping and createSchedule later read, so edits
 * and schedules depend on an earlier create having stored them.
 */
using com.pelvevel.biz.common;
using com.pelvevel.biz.Ediscovery;
using com.pelvevel.biz.sea.DCubeDataContract;
using CommonMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using XmlManagedMsg;
using AppMsg;
using GenericResp = AppMsg.GenericResp;
using static CvEntitiesMsg.ClientEntity;
using TMMsgMsg;

namespace com.pelvevel.biz.sea
{
    /// <summary>
    /// Has no fields; each call builds its own DatasourceHandler, requests and responses, so calls
    /// share state only through data source properties read and written via DatasourceHandler and
    /// through the static event handler.
    /// </summary>
    class FSArchiverClient : IDataCubeClient
    {
        /// <summary>
        /// Only the first collection and that collection's first data source are used. When the
        /// collection list is null or empty, seDatasourceInfo stays null and cloudId stays 0. The
        /// returned GetCollectionsResp carries only its error member, and an errorCode of 0 means
        /// success.
        /// </summary>
        public GetCollectionsResp updateClient(GetCollectionsResp collectionInformation, bool createMode)
        {
            string functionName = "FSArchiverClient:updateClient";
            GetCollectionsResp getCollResp = new GetCollectionsResp();

            using (TimerLog tLog = new TimerLog(LogUtil.getLogger(), functionName, 1, "Client update call ", true))
            {
                SEDataSource seDatasourceInfo = null;
                int cloudId = 0;
                List<SECollectionInfo> lstSeCollectionInfo = collectionInformation.collections;
                // This one Error object is filled by whichever branch runs and is attached at the
                // end in every case. A message-only problem, such as missing subclient info,
                // therefore reaches the caller with errorCode unchanged.
                DM2ContentIndexingMsg.Error error = new DM2ContentIndexingMsg.Error();
                if (lstSeCollectionInfo != null && lstSeCollectionInfo.Count > 0)
                {
                    SECollectionInfo seCollectionInfo = lstSeCollectionInfo.First();
                    cloudId = seCollectionInfo.cloudId;
                    seDatasourceInfo = seCollectionInfo.datasources.First();
                    LogUtil.getLogger().DebugLvl(functionName, 5, "Creating PseudoClient for Datasource Id : {0} and DataSource Name: {1}", seDatasourceInfo.datasourceId, seDatasourceInfo.datasourceName);
                }
                if (createMode)
                {
                    DatasourceHandler handler = new DatasourceHandler();
                    // The handler is passed in so the mapping can read the stored include path,
                    // and the same handler is reused below to write the returned ids.
                    ConfigureArchivingDataSourceRequest archivingDataSourceRequest = mapCreateClientAttributes(seDatasourceInfo, cloudId, handler);
                    ConfigureArchivingDataSourceResponse archivingDataSourceResponse = createPseudoClient(archivingDataSourceRequest);
                    if (archivingDataSourceResponse != null)
                    {
                        // Any positive code from the create call is copied into the response. Only
                        // 1002 returns early; for any other code the id write-back below is still
                        // attempted.
                        if (archivingDataSourceResponse.errorResp != null && archivingDataSourceResponse.errorResp.errorCode > 0)
                        {
                            error.errorCode = archivingDataSourceResponse.errorResp.errorCode;
                            error.errLogMessage = archivingDataSourceResponse.errorResp.errorMessage;
                            getCollResp.error = error;
                            if (archivingDataSourceResponse.errorResp.errorCode == 1002)
                                return getCollResp;
                        }
                        //Update datasource property for pseudoclient
                        try
                        {
                            // Storing pseudoclientid lets later mapDataSourceProperties calls pick
                            // up this client through its "pseudoclientid" case, so edit requests
                            // target it. Any exception in this block is reduced to a message, and
                            // errorCode keeps its earlier value.
                            handler.UpdateDSExternalProperty(seDatasourceInfo.userId, seDatasourceInfo.datasourceId, "pseudoclientid", archivingDataSourceResponse.dataSource.clientId.ToString());
                            LogUtil.getLogger().DebugLvl(functionName, 5, "Successfully created PseudoClient {0} for Datasource Id : {1} and DataSource Name: {2}", archivingDataSourceResponse.dataSource.clientId, seDatasourceInfo.datasourceId, seDatasourceInfo.datasourceName);
                            if (archivingDataSourceResponse.fileServer != null && archivingDataSourceResponse.fileServer.subclientInfo != null)
                            {
                                // The stored subclientid is read back by mapArchivingProperties
                                // for edit requests and by createSchedule for the online-crawl
                                // association check.
                                handler.UpdateDSExternalProperty(seDatasourceInfo.userId, seDatasourceInfo.datasourceId, "subclientid", archivingDataSourceResponse.fileServer.subclientInfo.subclientId.ToString());
                                LogUtil.getLogger().DebugLvl(functionName, 5, "Subclient info updated with SubntClient {0} for Datasource Id : {1} and DataSource Name: {2}", archivingDataSourceResponse.fileServer.subclientInfo.subclientId, seDatasourceInfo.datasourceId, seDatasourceInfo.datasourceName);
                            }
                            else
                            {
                                // Only the log message is set here. With no earlier error code the
                                // caller still sees errorCode 0 and treats the call as a success.
                                error.errLogMessage = "Failed to update Subclient info as subclient info was null";
                                LogUtil.getLogger().DebugLvl(functionName, 5, "Failed to update Subclient info as subclient info was null");
                            }
                        }
                        catch (Exception ex)
                        {
                            error.errLogMessage = "Error updating data source property for pseudoclient";
                            LogUtil.getLogger().DebugLvl(functionName, 1, "Error updating data source property for pseudoclient", ex.Message);
                        }

                    }
                }
                else
                {
                    // Edit mode sends the full set of mapped properties again rather than only the
                    // changed ones.
                    SetArchivingPropertiesRequest updateArchivingPropRequest = mapArchivingProperties(seDatasourceInfo, cloudId);
                    SetArchivingPropertiesResponse updateArchivingPropResponse = updateArchivingProperties(updateArchivingPropRequest);
                    // Success requires a response whose errorResp code is exactly 0.
                    // updateArchivingProperties always returns a response with errorResp set, even
                    // after an exception.
                    if (updateArchivingPropResponse != null && updateArchivingPropResponse.errorResp.errorCode == 0)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 5, "Successfully updated archiving properties");
                    }
                    else
                    {
                        error.errorCode = updateArchivingPropResponse.errorResp.errorCode;
                        error.errLogMessage = "Error updating archiving properties";
                        LogUtil.getLogger().DebugLvl(functionName, 1, "Error updating archiving properties");
                    }
                }
                getCollResp.error = error;
            }
            return getCollResp;
        }

        /// <summary>
        /// Mapping the data source attributes to the archiving data source request.
        /// </summary>
        /// <param name="seDataSourceInfo"></param>
        /// <param name="cloudId"></param>
        /// <param name="dsHandler"></param>
        /// <returns></returns>
        private ConfigureArchivingDataSourceRequest mapCreateClientAttributes(SEDataSource seDataSourceInfo, int cloudId, DatasourceHandler dsHandler)
        {
            // If an exception is thrown before the request object is created, the method returns
            // null. If it is thrown afterwards, it returns the partly filled request; in both
            // cases the error is only logged.
            string functionName = "FSArchiverClient:mapCreateClientAttributes";
            ConfigureArchivingDataSourceRequest archivingDataSourceRequest = null;
            try
            {

                // The first server returned for this cloud supplies the indexing server, through
                // its indexServerClientId.
                List<CIServer> lstCIServers = AnalyticsEngineImpl.GetServers(cloudId);
                CIServer ciServer = null;
                if (lstCIServers != null && lstCIServers.Count > 0)
                {
                    ciServer = lstCIServers.First();
                }
                archivingDataSourceRequest = new ConfigureArchivingDataSourceRequest();
                //Set flaDataSourceID
                archivingDataSourceRequest.flaDataSourceID = seDataSourceInfo.datasourceId;

                //set indexingserver client id
                ClientEntity indexingClientEntity = new ClientEntity();
                indexingClientEntity.clientId = ciServer.indexServerClientId;

                archivingDataSourceRequest.indexingServer = indexingClientEntity;

                // If the properties already carry a pseudoclientid with a non-zero id, that client
                // is kept and the whole new-client block below is skipped.
                ArchiverDataSource dataSourceProperties = mapDataSourceProperties(seDataSourceInfo);
                dataSourceProperties.description = seDataSourceInfo.description;
                if (dataSourceProperties.client == null || dataSourceProperties.client.clientId == 0)
                {
                    ClientEntity clientEntity = new ClientEntity();
                    clientEntity.displayName = seDataSourceInfo.datasourceName;
                    // The client name is made unique per data source by appending its id, e.g.
                    // name "Share" and id 42 give "Share_42". The display name defaults to the
                    // data source name unless a non-empty "clientdisplayname" property overrides
                    // it.
                    clientEntity.clientName = seDataSourceInfo.datasourceName + "_" + seDataSourceInfo.datasourceId;
                    List<SEProperty> lstSeProperties = seDataSourceInfo.properties;
                    var clientnoPseudo = lstSeProperties?.Find(item => item.propertyName == "clientdisplayname");
                    if (clientnoPseudo != null && !string.IsNullOrEmpty(clientnoPseudo.propertyValue))
                    {
                        clientEntity.displayName = clientnoPseudo.propertyValue.ToString();
                    }
                    var nodeProperty = lstSeProperties.Find(item => item.propertyName == "hostname");
                    if (nodeProperty != null)
                    {
                        clientEntity.hostName = nodeProperty.propertyValue.ToString();
                    }
                    var OSType = lstSeProperties.Find(item => item.propertyName == "ostype");

                    if (OSType != null)
                    {
                        var strOSType = OSType.propertyValue.ToString();
                        // Matching is by case-insensitive substring of the "ostype" property. A
                        // value containing neither marker leaves osType as mapDataSourceProperties
                        // left it.
                        if (strOSType.IndexOf("OnTap", StringComparison.OrdinalIgnoreCase) >= 0 || strOSType.IndexOf("NetApp", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            dataSourceProperties.osType = AppMsg.OSType.NETAPP;
                        }
                    }
                    // Access-node reuse is off unless the ReuseAccessNode setting is true; false
                    // is the default when the setting is absent.
                    var reuseAccessNode = DM2WebDB.dmSetting.GetSettingBoolValue("ReuseAccessNode", false);
                    if (reuseAccessNode)
                    {
                        string includeDirPath = dsHandler.GetDataSourceProperty(seDataSourceInfo.datasourceId, "includedirectoriespath");
                        // The literal is two backslashes, the UNC prefix. A local include path
                        // such as "D:\data" lets the access node's client id be reused as the new
                        // client's id, while "\\server\share" leaves clientId at 0.
                        string requiredIncludeDirPath = "\\\\";
                        if (!string.IsNullOrEmpty(includeDirPath) && !includeDirPath.StartsWith(requiredIncludeDirPath) && dataSourceProperties.accessNode != null)
                        {
                            clientEntity.clientId = dataSourceProperties.accessNode.clientId;
                        }
                    }
                    dataSourceProperties.client = clientEntity;
                }
                // Create and edit requests both set ACLInfo to the same NTFS SACL constant.
                dataSourceProperties.ACLInfo = CollectInfo.CT_FILE_NTFS_SACL;
                archivingDataSourceRequest.dataSource = dataSourceProperties;
                LogUtil.getLogger().DebugLvl(functionName, 5, "ConfigureArchivingDataSourceRequest created successfully");
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Error creating ConfigureArchivingDataSourceRequest", ex.Message);
            }
            return archivingDataSourceRequest;
        }

        private SetArchivingPropertiesRequest mapArchivingProperties(SEDataSource seDataSourceInfo, int cloudId)
        {
            // The request is created before the try block, so a failure returns a non-null request
            // that lacks archivingDataSource, because that member is assigned last.
            string functionName = "FSArchiverClient:mapArchivingProperties";

            SetArchivingPropertiesRequest archivingPropertiesRequest = new SetArchivingPropertiesRequest();
            try
            {
                ArchiverDataSource dataSourceProperties = mapDataSourceProperties(seDataSourceInfo);
                dataSourceProperties.description = seDataSourceInfo.description;
                dataSourceProperties.ACLInfo = CollectInfo.CT_FILE_NTFS_SACL;
                DatasourceHandler dsHandler = new DatasourceHandler();
                // The subclient id comes from the property stored in create mode. A non-numeric
                // value makes Convert.ToInt32 throw, and the catch then returns the request
                // without a data source.
                string subclientProperty = dsHandler.GetDataSourceProperty(seDataSourceInfo.datasourceId, "subclientid");
                if (!string.IsNullOrEmpty(subclientProperty))
                {
                    GenericEntity genericEntity = new GenericEntity();
                    genericEntity.subclientId = Convert.ToInt32(subclientProperty);
                    // This replaces the subclientInfo built by mapDataSourceProperties, so the
                    // backupsetName set there is not sent in edit requests that have a subclient
                    // id.
                    dataSourceProperties.subclientInfo = genericEntity;
                    LogUtil.getLogger().DebugLvl(functionName, 5, "Subclient id set in edit request");
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 5, "Subclient id NOT set in edit requestas property was not found in db");
                }
                archivingPropertiesRequest.archivingDataSource = dataSourceProperties;
                LogUtil.getLogger().DebugLvl(functionName, 5, "ConfigureArchivingPropertiesRequest created successfully");
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Error creating ConfigureArchivingPropertiesRequest", ex.Message);
            }
            return archivingPropertiesRequest;
        }

        private ArchiverDataSource mapDataSourceProperties(SEDataSource seDataSourceInfo)
        {
            // Expects a non-null properties list and walks it once. Property names not listed in
            // the switch are ignored. For repeated names the last occurrence wins, including for
            // pseudoclientid, where each occurrence builds a fresh client entity.
            ArchiverDataSource dataSourceProperties = new ArchiverDataSource();
            List<SEProperty> lstSeProperties = seDataSourceInfo.properties;
            string userName = null;
            string password = null;
            string includePaths = null;
            string excludeFilters = null;
            string key = null;
            DCubeCrawlType crawlType = 0;
            // Hostname is looked up before the loop so it reaches the pseudoclient entity whether
            // it appears before or after "pseudoclientid" in the list.
            var nodeProperty = lstSeProperties.Find(item => item.propertyName == "hostname");
            foreach (var item in lstSeProperties)
            {
                key = item.propertyName;
                switch (key)
                {
                    case "pseudoclientid":
                        ClientEntity clientEntity = new ClientEntity();
                        clientEntity.clientId = Convert.ToInt32(item.propertyValue);
                        DM2WebDB.dmClient client = new DM2WebDB.dmClient();
                        // The client name is resolved from dmClient by id, not taken from the data
                        // source, so it reflects the registered client.
                        clientEntity.clientName = client.GetClientName(clientEntity.clientId);
                        if (nodeProperty != null)
                        {
                            clientEntity.hostName = nodeProperty.propertyValue;
                        }
                        dataSourceProperties.client = clientEntity;
                        break;
                    case "accessnodeclientid":
                        ClientEntity accessNodeEntity = new ClientEntity();
                        accessNodeEntity.clientId = Convert.ToInt32(item.propertyValue);
                        dataSourceProperties.accessNode = accessNodeEntity;
                        break;
                    case "includedirectoriespath":
                        includePaths = item.propertyValue;
                        break;
                    case "excludefilters":
                        excludeFilters = item.propertyValue;
                        break;
                    case "includefilters":
                        string includeFilters = item.propertyValue;
                        break;
                    case "username":
                        userName = item.propertyValue;
                        break;
                    case "password":
                        password = item.propertyValue;
                        break;
                    case "crawltype":
                        // On a parse failure Enum.TryParse sets crawlType to the enum's zero
                        // value, so a bad later "crawltype" entry overrides a good earlier one.
                        Enum.TryParse(item.propertyValue, out crawlType);
                        break;
                }
            }
            // Include paths and exclude filters each become separate content entries; see
            // setFolderPaths.
            var subClientContents = setFolderPaths(includePaths, excludeFilters);
            dataSourceProperties.folderPaths = subClientContents;
            var impersonateUser = new UserPassword();
            impersonateUser.userName = userName;
            // The password is sent as UTF-8 bytes. A missing or empty password leaves that field
            // unset, while userName is assigned even when it is null.
            if (!string.IsNullOrEmpty(password))
            {
                impersonateUser.password = Encoding.UTF8.GetBytes(password);
            }
            dataSourceProperties.impersonateUser = impersonateUser;

            var subClientInfo = new GenericEntity();

            // The backup set name joins name and id without a separator, e.g. "Share" and 42 give
            // "Share42". For ONLINE_CRAWL the name is left unset.
            if (crawlType != DCubeCrawlType.ONLINE_CRAWL)
                subClientInfo.backupsetName = $"{seDataSourceInfo.datasourceName}{seDataSourceInfo.datasourceId}";
            dataSourceProperties.subclientInfo = subClientInfo;
            return dataSourceProperties;
        }


        /// <summary>
        ///  Set Folder paths for subclient.
        /// </summary>
        /// <param name="includeDirPath"></param>
        /// <param name="excludeFilters"></param>
        /// <returns></returns>
        private List<SubClientContents> setFolderPaths(string includeDirPath, string excludeFilters)
        {
            // Each comma-separated piece becomes its own entry: path-only entries for includes,
            // then excludePath-only entries for excludes. For example, "C:\a,C:\b" and "*.tmp"
            // give three entries. Pieces are not trimmed, so a space after a comma stays in the
            // path, and ",," yields an entry with an empty path. Null or empty inputs add nothing,
            // and the returned list is never null.
            List<SubClientContents> subClientContents = new List<SubClientContents>();
            if (!string.IsNullOrEmpty(includeDirPath))
            {
                List<string> lstString = includeDirPath.Split(',').ToList();
                foreach (string strPath in lstString)
                {
                    SubClientContents subClient = new SubClientContents();
                    subClient.path = strPath;
                    subClientContents.Add(subClient);
                }

            }
            if (!string.IsNullOrEmpty(excludeFilters))
            {
                List<string> lstString = excludeFilters.Split(',').ToList();
                foreach (string strPath in lstString)
                {
                    SubClientContents subClient = new SubClientContents();
                    subClient.excludePath = strPath;
                    subClientContents.Add(subClient);
                }
            }
            return subClientContents;
        }

        /// <summary>
        ///  Create Pseudo client for DCube
        /// </summary>
        /// <param name="archivingDataSourceRequest"></param>
        /// <returns></returns>
        private ConfigureArchivingDataSourceResponse createPseudoClient(ConfigureArchivingDataSourceRequest archivingDataSourceRequest)
        {
            // The request travels inside ConfigureNewDataSourceEventArgs, and the subscribed
            // handler fills in Response, IsSuccessful and ErrorMsg. With no subscriber, the
            // null-conditional Invoke does nothing and the outcome depends only on the args'
            // initial values.
            string functionName = "FSArchiverClient:createPseudoClient";
            ConfigureArchivingDataSourceResponse archivingDataSourceResponse = new ConfigureArchivingDataSourceResponse();
            LogUtil.getLogger().DebugLvl(functionName, 2, "Invoking create pseudo client");
            using (TimerLog tLog = new TimerLog(LogUtil.getLogger(), functionName, 1, "Pseudoclient creation", true))
            {
                try
                {
                    ConfigureNewDataSourceEventArgs eventArgs = new ConfigureNewDataSourceEventArgs(EventType.ConfigureNewDataSource, 0, archivingDataSourceRequest);
                    StaticEventUtilities.DcubeEventHandler?.Invoke(this, eventArgs);

                    archivingDataSourceResponse = eventArgs.Response;
                    // When the handler reports failure, any Response it set is discarded and
                    // replaced by error 10648, carrying the handler's message or a fixed fallback
                    // text.
                    if (!eventArgs.IsSuccessful)
                        archivingDataSourceResponse = new ConfigureArchivingDataSourceResponse() { errorResp = new GenericResp() { errorCode = 10648, errorMessage = (!string.IsNullOrEmpty(eventArgs.ErrorMsg)) ? eventArgs.ErrorMsg : "Failed to create pseudoclient" } };

                    // A null Response with IsSuccessful true throws on this check, and the catch
                    // below turns that into error 1003.
                    if (archivingDataSourceResponse.errorResp != null && archivingDataSourceResponse.errorResp.errorCode > 0)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 1, "Error while creating client with error info [{0}:{1}]", archivingDataSourceResponse.errorResp.errorCode, archivingDataSourceResponse.errorResp.errorMessage);
                    }
                    else if (archivingDataSourceResponse?.dataSource != null)
                    {
                        LogUtil.getLogger().DebugLvl(functionName, 2, "Pseudo client created with client id {0}",
                                        archivingDataSourceResponse.dataSource.clientId);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.getLogger().logException(functionName, ex);
                    // The catch keeps any existing response and errorResp and overwrites only the
                    // code and message, so the caller always receives a non-null response with a
                    // positive code.
                    archivingDataSourceResponse = archivingDataSourceResponse ?? new ConfigureArchivingDataSourceResponse();
                    archivingDataSourceResponse.errorResp = archivingDataSourceResponse.errorResp ?? new GenericResp();
                    archivingDataSourceResponse.errorResp.errorCode = 1003;
                    archivingDataSourceResponse.errorResp.errorMessage = ex.Message;
                }
            }
            // Request and response are both logged through XMLEncoder.encodeForLogging after the
            // timer scope has closed, so this logging is not included in the timed section.
            LogUtil.getLogger().DebugLvl(functionName, 1, "Response returned [{0}] for request [{1}]", XMLEncoder.encodeForLogging(archivingDataSourceResponse), XMLEncoder.encodeForLogging(archivingDataSourceRequest));
            return archivingDataSourceResponse;
        }

        private SetArchivingPropertiesResponse updateArchivingProperties(SetArchivingPropertiesRequest archivingPropertiesRequest)
        {
            string functionName = "FSArchiverClient:updateArchivingProperties";
            LogUtil.getLogger().DebugLvl(functionName, 2, "SetArchivingProperties");
            SetArchivingPropertiesResponse archivingPropertiesResponse = new SetArchivingPropertiesResponse();
            archivingPropertiesResponse.errorResp = new GenericResp();
            try
            {
                SetArchivingPropertiesEventArgs eventArgs = new SetArchivingPropertiesEventArgs(EventType.SetArchivingProperties, 0, archivingPropertiesRequest);
                StaticEventUtilities.DcubeEventHandler?.Invoke(this, eventArgs);

                archivingPropertiesResponse = eventArgs.Response;
                // A failure reported by the handler replaces any returned response with error
                // 10633, using the handler's message when it has one.
                if (!eventArgs.IsSuccessful)
                    archivingPropertiesResponse = new SetArchivingPropertiesResponse() { errorResp = new GenericResp() { errorCode = 10633, errorMessage = (!string.IsNullOrEmpty(eventArgs.ErrorMsg)) ? eventArgs.ErrorMsg : "Failed to create pseudoclient" } };

                if (archivingPropertiesResponse.errorResp != null && archivingPropertiesResponse.errorResp.errorCode > 0)
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1, "Error while updating properties client with error info [{0}:{1}]", archivingPropertiesResponse.errorResp.errorCode, archivingPropertiesResponse.errorResp.errorMessage);
                }
                else if (archivingPropertiesRequest.archivingDataSource != null && archivingPropertiesRequest.archivingDataSource.client != null)
                {
                    LogUtil.getLogger().DebugLvl(functionName, 2, "Archiving properties updated successfully for client id {0}",
                                   archivingPropertiesRequest.archivingDataSource.client.clientId);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 2, "Failed to update property");
                }

            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(functionName, ex);
                archivingPropertiesResponse.errorResp.errorCode = 1003;
                archivingPropertiesResponse.errorResp.errorMessage = ex.Message;
            }
            LogUtil.getLogger().DebugLvl(functionName, 2, "Response returned [{0}] for request [{1}]", XMLEncoder.encodeForLogging(archivingPropertiesResponse), XMLEncoder.encodeForLogging(archivingPropertiesRequest));
            return archivingPropertiesResponse;
        }

        public bool createSchedule(DataSourceInfo info, SESchedule schedule, string pseudoClientId)
        {
            // Returns true when the schedule call yields no positive error code, which includes a
            // null response. Any exception, including the invalid-association CustomException, is
            // logged and returns false.
            string functionName = "FSArchiverClient : mapSchedulrAttributes";
            bool status = false;
            try
            {
                var dsHandler = new DatasourceHandler();
                var dsProperties = dsHandler.GetDataSourceProperties(info.dataSourceId, new List<string>() {
                        "subclientid",
                        "crawltype"
                    });

                //Crawl Type
                var isOnlineCrawl = ((dsProperties?.ContainsKey("crawltype") == true && Enum.TryParse(dsProperties["crawltype"], out DCubeCrawlType crawlType) ? (int)crawlType : (int)DCubeCrawlType.FULL_CRAWL) == (int)DCubeCrawlType.ONLINE_CRAWL);
                //Pseudoclient Id
                var pClientId = int.TryParse(pseudoClientId, out var clientId) && clientId > 0 ? clientId : 0;
                //Subclient Id
                var subclientId = dsProperties?.ContainsKey("subclientid") == true && int.TryParse(dsProperties["subclientid"], out var sid) && sid > 0 ? sid : 0;

                //Check for valid association pseudoClient - subclient
                if (isOnlineCrawl && pClientId > 0 && subclientId > 0)
                {
                    if (!DatasourceJobUtility.CheckOnlineCrawlValidAssociation(subclientId, pClientId))
                    {
                        throw new CustomException(11501, $"Invalid association for online crawl. DatasourceId: [{info.dataSourceId}], ClientId: [{pClientId}], SubclientId: [{subclientId}]");
                    }
                }

                ClientEntity client = new ClientEntity();
                client.clientId = pClientId;
                // The client name uses the same "<name>_<id>" form as pseudoclient creation, e.g.
                // "Share_42".
                client.clientName = info.dataSourceName + "_" + info.dataSourceId;

                // Unlike create mode, this asks for servers without a cloud id and takes the first
                // one's index-server client id.
                List<CIServer> lstCIServers = AnalyticsEngineImpl.GetServers();
                CIServer ciServer = null;
                if (lstCIServers != null && lstCIServers.Count > 0)
                {
                    ciServer = lstCIServers.First();
                }
                int nMAClientId = ciServer.indexServerClientId;
                Pattern jobSchedule = createSchedulePattern(schedule);

                jobSchedule.flags = 1;
                bool runNow = false;
                // The schedule is never triggered immediately here; isActive is passed on and
                // inverted in the private overload.
                GenericResp status1 = createSchedule(client, nMAClientId, jobSchedule, runNow, schedule.isActive);
                if (status1 != null && status1.errorCode > 0)
                {
                    status = false;
                }
                else
                {
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl(functionName, 1, "Error while mapping schedule attributes !");
                LogUtil.getLogger().logException(functionName, ex);
            }
            return status;
        }

        private GenericResp createSchedule(ClientEntity dsClient, int nMAClientId, Pattern jobSchedule, bool runJobNow, bool isActive)
        {
            string functionName = "FSArchiverClient : createSchedule";
            // isActive is passed negated, so an inactive schedule sends true in that slot. The
            // final false distinguishes this call from deleteSchedule, which raises the same event
            // with true. A reported failure without a message falls through to eventArgs.Status,
            // which may itself be null.
            GenericResp status = new GenericResp();
            try
            {
                ConfigureAnalyticsScheduleEventArgs eventArgs = new ConfigureAnalyticsScheduleEventArgs(EventType.ConfigureAnalyticsSchedule, 0, dsClient, nMAClientId, jobSchedule, !isActive, runJobNow, false);
                StaticEventUtilities.DcubeEventHandler?.Invoke(this, eventArgs);

                if (!eventArgs.IsSuccessful && !string.IsNullOrEmpty(eventArgs.ErrorMsg))
                    status = new GenericResp() { errorCode = 10638, errorMessage = eventArgs.ErrorMsg };
                else
                    status = eventArgs.Status;
            }
            catch (Exception ex)
            {

                LogUtil.getLogger().DebugLvl(functionName, 1,
                            "Error while creating schedule for pseudo client {0}", dsClient.clientId);
                LogUtil.getLogger().logException(functionName, ex);
                // The catch writes 1003 into the initially created response, since the exception
                // can only come from the event construction or invocation, before any
                // reassignment.
                status.errorCode = 1003;
                status.errorMessage = ex.Message;
            }
            return status;
        }

        public Pattern createSchedulePattern(SESchedule seSchedule)
        {
            // The start date is today's midnight from DateTime.Today. The time of day is placed on
            // 1970-01-01 so its converted unix value carries only the hour and minute. Repeat
            // units not handled below, or an exception (which is only logged), leave a default or
            // partly filled Pattern.
            Pattern pattern = new Pattern();
            try
            {
                var currentDateTime = DateTime.Today;
                var intCurrentDateTime = currentDateTime.getUnixTimeFromDateTime();

                var selectedDateTime = new DateTime(1970, 1, 1, seSchedule.hour, seSchedule.minutes, 0);

                var intSelectedDateTime = selectedDateTime.getUnixTimeFromDateTime();
                switch (seSchedule.repeatUnits)
                {
                    case SEScheduleRepeatUnits.MINUTELY:
                        pattern.freq_type = FreqType.DAILY;
                        pattern.active_start_date = (uint)intCurrentDateTime;
                        var minStartTime = new DateTime(1970, 1, 1, 0, 0, 0);
                        pattern.active_start_time = minStartTime.getUnixTimeFromDateTime();
                        var minEndTime = new DateTime(1970, 1, 1, 23, 59, 0);
                        pattern.active_end_time = Pelvevel.Utils.Helpers.DateTimeToUnixTime(minEndTime);
                        // The minutes field is reused as the interval in seconds and the hour is
                        // ignored; e.g. minutes 15 gives 900 seconds, repeating from 00:00 to
                        // 23:59 each day. Minutes 0 gives an interval of 0.
                        pattern.freq_subday_interval = (uint)(seSchedule.minutes * 60);
                        pattern.freq_interval = 1;
                        pattern.freq_recurrence_factor = 1;

                        break;
                    case SEScheduleRepeatUnits.HOURLY:
                        pattern.freq_type = FreqType.DAILY;
                        pattern.active_start_date = (uint)intCurrentDateTime;
                        pattern.active_start_time = intSelectedDateTime;
                        var hourlyEndTime = new DateTime(1970, 1, 1, 23, 59, 0);
                        pattern.active_end_time = Pelvevel.Utils.Helpers.DateTimeToUnixTime(hourlyEndTime);
                        // Hourly schedules start at the chosen time and repeat every 3600 seconds
                        // until 23:59.
                        pattern.freq_subday_interval = 3600;
                        pattern.freq_interval = 1;
                        pattern.freq_recurrence_factor = 1;
                        break;
                    case SEScheduleRepeatUnits.DAILY:
                        pattern.freq_type = FreqType.DAILY;
                        pattern.active_start_date = (uint)intCurrentDateTime;
                        pattern.active_start_time = intSelectedDateTime;
                        // Daily schedules run once a day at the chosen time, with no sub-day
                        // interval or end time.
                        pattern.freq_interval = 1;
                        pattern.freq_recurrence_factor = 1;
                        break;
                    case SEScheduleRepeatUnits.WEEKLY:

                        pattern.freq_type = FreqType.WEEKLY;
                        pattern.active_start_date = (uint)intCurrentDateTime;
                        pattern.active_start_time = intSelectedDateTime;
                        pattern.freq_recurrence_factor = 1;
                        pattern.daysToRun = ConvertToDaysToRun(seSchedule.day);
                        // The day flags are packed into a bitmask with Sunday as bit 0 and
                        // Saturday as bit 6, copied into an int. For example, WEDNESDAY sets bit
                        // 3, giving freq_interval 8.
                        BitArray b = new BitArray(new[] { pattern.daysToRun.Sunday, pattern.daysToRun.Monday, pattern.daysToRun.Tuesday, pattern.daysToRun.Wednesday, pattern.daysToRun.Thursday, pattern.daysToRun.Friday, pattern.daysToRun.Saturday });
                        int[] array = new int[1];
                        b.CopyTo(array, 0);
                        pattern.freq_interval = (uint)array[0];
                        break;
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("CreateSchedulePattern", 1,
                            "Error while creating schedule pattern.", e.Message);
            }
            return pattern;
        }

        /// <summary>
        ///  Convert SCheduleday based on frequecy
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        private DaysToRun ConvertToDaysToRun(SEScheduleDay day)
        {
            // Sets exactly one day flag. A day value outside these cases leaves all flags false,
            // which makes the weekly bitmask 0.
            DaysToRun daysToRun = new DaysToRun();

            switch (day)
            {
                case SEScheduleDay.SUNDAY:
                    daysToRun.Sunday = true;
                    break;
                case SEScheduleDay.MONDAY:
                    daysToRun.Monday = true;
                    break;
                case SEScheduleDay.TUESDAY:
                    daysToRun.Tuesday = true;
                    break;
                case SEScheduleDay.WEDNESDAY:
                    daysToRun.Wednesday = true;
                    break;
                case SEScheduleDay.THURSDAY:
                    daysToRun.Thursday = true;
                    break;
                case SEScheduleDay.FRIDAY:
                    daysToRun.Friday = true;
                    break;
                case SEScheduleDay.SATURDAY:
                    daysToRun.Saturday = true;
                    break;
            }
            return daysToRun;
        }

        public bool resetSubclientToCoreAssociation(string subclientId)
        {
            // The event is raised only for a positive integer id. The result is the handler's
            // IsSuccessful; an invalid id or an exception gives false.
            string functionName = "FSArchiverClient : resetSubclientToCoreAssociation";
            bool status = false;
            try
            {
                if (int.TryParse(subclientId, out var sId) && sId > 0)
                {
                    ResetSubclientToCoreAssociationEventArgs eventArgs = new ResetSubclientToCoreAssociationEventArgs(EventType.ResetSubclientToCoreAssociation, 0, sId);
                    StaticEventUtilities.DcubeEventHandler?.Invoke(this, eventArgs);

                    status = eventArgs.IsSuccessful;
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(functionName, 1,
                        $"Invalid subclient id: [{subclientId}] ");
                }
            }
            catch (Exception ex)
            {

                LogUtil.getLogger().DebugLvl(functionName, 1,
                            "Error while executing  ResetSubclientToCoreAssociation  for {0}", subclientId);
                LogUtil.getLogger().logException(functionName, ex);
            }
            return status;
        }



        public bool deleteSchedule(string pseudoClientId)
        {
            // Deletion reuses the ConfigureAnalyticsSchedule event with a null pattern,
            // index-server id 0 and the final flag true. It returns true only when the resulting
            // status is non-null with errorCode 0. A null id converts to client id 0, and a
            // non-numeric id throws inside the try and returns false.
            bool status = false;
            GenericResp deleteScheduleResp = new GenericResp();
            try
            {
                LogUtil.getLogger().DebugLvl("FSArchiverClient:deleteSchedule", 2, "Deleting schedule for " + pseudoClientId);

                ClientEntity client = new ClientEntity();
                client.clientId = System.Convert.ToInt32(pseudoClientId);
                ConfigureAnalyticsScheduleEventArgs eventArgs = new ConfigureAnalyticsScheduleEventArgs(EventType.ConfigureAnalyticsSchedule, 0, client, 0, null, false, false, true);
                StaticEventUtilities.DcubeEventHandler?.Invoke(this, eventArgs);

                if (!eventArgs.IsSuccessful && !string.IsNullOrEmpty(eventArgs.ErrorMsg))
                    deleteScheduleResp = new GenericResp() { errorCode = 10638, errorMessage = eventArgs.ErrorMsg };
                else
                    deleteScheduleResp = eventArgs.Status;

                if (deleteScheduleResp?.errorCode == 0)
                {
                    status = true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().DebugLvl("FSArchiverClient:deleteSchedule", 1, "Error while deleting the schedule for pseudoclient " + pseudoClientId);
                LogUtil.getLogger().logException("FSArchiverClient:deleteSchedule", ex);

            }
            return status;
        }
    }
}
