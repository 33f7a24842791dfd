/*
 * Creates and maintains eDiscovery datasources for file-system sources and for federated search,
 * and reads inventory details back. CreateFSDatasource reuses a file-system datasource whose
 * include path matches the input (through GetFSDatasourceIdOrName); otherwise it assembles
 * properties, adds the Content Analyzer URL, creates and marks the datasource, and installs search
 * handlers with CreateFSHandlers, then starts an import when the input reports content indexing.
 * Federated datasources are found or created by name and collect the default handlers of their
 * member datasources; RemoveDatasourcesFromFederated drops one member's handlers again. Inventory
 * reads go through the inventory datasource's eDiscovery metadata to reach associated datasources,
 * crawl status and security associations. Most methods log exceptions and return a default value;
 * AddCAUrlInProperties rethrows, and GetInventoryInfo has no catch.
 */
#region Using namespaces
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Security.Cryptography;

using DM2WebLib.Utils;
using DM2WebLib.General;
using CvBizmHttp;
using DM2WebDB;
using DM2MemoryCache;

using CvEntitiesMsg;
using GetSecurityAssociationResponse = AppMsg.GetSecurityAssociationResponse;
using DMAppSchema;
using DM2ContentIndexingMsg;
using CVManagedLogger;
using CvHelper;
using System.Linq;
using System.IO;
using System.Text;

using CVExceptionMessageTracking;
using CvBizAppUtilities;
using Newtonsoft.Json;
using com.pelvevel.biz.sea;
using DCubeDataContract = com.pelvevel.biz.sea.DCubeDataContract;
using System.Web;

#endregion

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Ediscovery helper 
    /// </summary>
    public partial class EdiscoveryHelper : global::com.pelvevel.biz.http.HttpBaseModule
    {
        #region Members ...
        

        #endregion

        #region Propert members
        #endregion

        #region Operations ...

        /// <summary>
        /// GetDatasourceDetailFromDB
        /// </summary>
        /// <param name="dsList"></param>
        /// <returns></returns>
        public GetCollectionsResp GetDatasourceDetailFromDB(string dsList)
        {
            string msgName = "EdiscoveryHelper:GetDatasourceDetailFromDB";

            // The response starts with a non-null error object so the catch block can set a code
            // on it without a null check; a successful call replaces the whole object with the
            // handler's result.
            GetCollectionsResp ret = new GetCollectionsResp()
            {
                error = new Error()
            };

            try
            {
                LogUtil.getLogger().DebugLvl(msgName, 2, "calling  GetDataSources with dslist[{0}]", dsList);
                // dsList is passed through unchanged as the last argument, so its format is
                // whatever GetDataSources accepts; the literal arguments match those used in
                // GetInventoryAssociatedDatasourceStats.
                ret = new DatasourceHandler().GetDataSources(UserId, 0, 0, 0, 1, false, false, false, dsList);
            }
            catch (Exception ex)
            {
                // Every exception is reported with the same code 1001, carrying only the exception
                // message.
                ret.error.errorCode = 1001;
                ret.error.errLogMessage = ex.Message;
                LogUtil.getLogger().logException(msgName, ex);
            }
            return ret;
        }

        /// <summary>
        /// GetInventoryAssociatedDatasourceStats
        /// </summary>
        /// <param name="inventoryId"></param>
        /// <returns></returns>
        public GetCollectionsResp GetInventoryAssociatedDatasourceStats(int inventoryId)
        {
            string msgName = "EdiscoveryHelper:GetInventoryAssociatedDatasourceStats";

            // Unlike GetDatasourceDetailFromDB, the result stays null when there is no metadata,
            // no associated list, or an exception, so callers must check for null rather than an
            // error code.
            GetCollectionsResp ret = null;
            try
            {
                ediscoveryMetadata eMetadata = GetDataSourceEdiscoveryProperty(inventoryId);
                if(eMetadata != null && eMetadata.associatedDatasource != null)
                {
                    // Builds a comma-separated id list from the associated datasources, e.g. ids
                    // 12, 15 and 20 give "12,15,20".
                    StringBuilder sb = new StringBuilder();
                    foreach(EdiscoveryDatasource ds in eMetadata.associatedDatasource)
                    {
                        sb.Append(ds.datasourceId);
                        // The comma is skipped after the element that Last() returns, so the list
                        // gets no trailing separator.
                        if(eMetadata.associatedDatasource.Last() != ds)
                        {
                            sb.Append(",");
                        }
                    }
                    LogUtil.getLogger().DebugLvl(msgName, 4, "calling  GetDataSources with dslist[{0}]", sb.ToString());
                    // Same query as GetDatasourceDetailFromDB, but with the id list built from the
                    // inventory's metadata.
                    ret = new DatasourceHandler().GetDataSources(UserId, 0, 0, 0, 1, false, false, false, sb.ToString());
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(msgName, 1, "EdiscoveryDatasource not found for the inventory [{0}]", inventoryId);
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
            return ret;
        }
        
        /// <summary>
        /// Looks up the user's Content Analyzer clouds, appends a target-URL property and an
        /// enabled flag of "true" for the cloud with the given id to the caller's list, and returns
        /// that cloud's clientId. A cloudId of zero or less only logs and returns 0 with nothing
        /// added, and so does a missing analyzer list; a matching cloud with no URL throws.
        /// </summary>
        internal int AddCAUrlInProperties(int cacloudId, ref List<SEProperty> properties)
        {
            string msgName = "EdiscoveryHelper:AddCAUrlInProperties";
            // Stays 0 unless a Content Analyzer entry with the requested cloudId is found.
            int selfserviceClientId = 0;
            try
            {
                // Add the CA url in properties. 
                if (cacloudId > 0)
                {
                    DM2ContentIndexingDataContract.ContentAnalyzerDetails detail = new dmEntityExtraction().GetContentAnalyzerCloud(UserId);
                    if(detail != null && detail.contentAnalyzerList != null)
                    {
                        string caUrl = string.Empty;
                        // The loop never breaks, so if several entries share the cloudId, the last
                        // entry's clientId wins and the last non-blank URL wins; e.g. entries (7,
                        // "a") then (7, blank) give caUrl "a" with the clientId of the second
                        // entry.
                        foreach (DM2ContentIndexingDataContract.ContentAnalyzer ca in detail.contentAnalyzerList)
                        {
                            if(ca.cloudId == cacloudId)
                            {
                                selfserviceClientId = ca.clientId;
                                if (!string.IsNullOrWhiteSpace(ca.caUrl))
                                {
                                    caUrl = ca.caUrl;
                                    LogUtil.getLogger().DebugLvl(msgName, 10, "Using content Analyzer url[{0}]", ca.caUrl);
                                }
                            }
                        }
                        if (string.IsNullOrWhiteSpace(caUrl))
                        {
                            LogUtil.getLogger().DebugLvl(msgName, 1, "Content Analyzer url not found.");
                            // Thrown inside the try, so the catch below logs it and rethrows it
                            // with its prefix.
                            throw new System.Exception("Content Analyzer url not found.");
                        }
                        else
                        {
                            // Both the name and the SEA name use the same constant.
                            SEProperty tgtCAUrl = new SEProperty()
                            {
                                propertyName = PROPERTY_CA_TARGET_URL,
                                propertyNameSEA = PROPERTY_CA_TARGET_URL,
                                propertyValue = caUrl
                            };
                            properties.Add(tgtCAUrl);

                            SEProperty caEnabled = new SEProperty()
                            {
                                propertyName = PROPERTY_ISCA_ENABLED,
                                propertyNameSEA = PROPERTY_ISCA_ENABLED,
                                propertyValue = "true"
                            };
                            properties.Add(caEnabled);

                        }
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(msgName, 2, string.Format("Invalid CA cloud Id: [{0}]", cacloudId));
                }

            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
                // Every failure, including the URL-not-found case, reaches the caller as a new
                // exception whose message carries the original message after a fixed prefix.
                throw new System.Exception("Exception in AddCAUrlInProperties. " + ex.Message.ToString());
            }
            return selfserviceClientId;
        }
        /// <summary>
        /// Returns the id of an existing datasource with the same name and type whose
        /// include-directory path equals the input's path (ignoring case); otherwise returns -1.
        /// When the name is taken by a datasource with a different path, dsName is rewritten
        /// through ref to a new name. If no datasource has the name, both the name and the -1
        /// result are left as they are, so the caller creates it.
        /// </summary>
        private int GetFSDatasourceIdOrName(ref string dsName, SEDataSource ds)
        {
            string msgName = "EdiscoveryHelper:CheckFSPathExistsinDatasource";
            int datasourceId = -1;
            try
            {
                // Finds the input property whose name compares equal to PROPERTY_INCLUDE_DIR_PATH;
                // the path and its last folder come from it.
                SEProperty seprop = ds.properties.Find(x => x.propertyName.CompareTo(PROPERTY_INCLUDE_DIR_PATH) == 0);
                string lastFolder = string.Empty;
                if (seprop != null && !string.IsNullOrWhiteSpace(seprop.propertyValue))
                {
                    // Splits on the platform directory separator and keeps the last segment, e.g.
                    // "\\srv\data\finance" gives "finance"; a path ending in a separator gives an
                    // empty segment, which later leads to the GUID suffix.
                    lastFolder = seprop.propertyValue.Split(Path.DirectorySeparatorChar).Last();
                    LogUtil.getLogger().DebugLvl(msgName, 4, "last folder from path is[{0}]", lastFolder);
                }
                int retVal = -1;
                // Only the returned id is used; the value written to retVal is ignored here.
                int dsId = this.CheckIfExists(dsName, ds.datasourceType, ref retVal);
                if (dsId > 0)
                {
                    string propertyValue = new DatasourceHandler().GetDataSourceProperty(dsId, PROPERTY_INCLUDE_DIR_PATH);
                    // Case-insensitive comparison, so "D:\Data" and "d:\data" count as the same
                    // path and the existing datasource is reused.
                    if (string.Compare(propertyValue, seprop.propertyValue,true) == 0)
                    {
                        datasourceId = dsId;
                        LogUtil.getLogger().DebugLvl(msgName, 4, "Existing path [{0}], fsDatasource [{1}] contains path[{2}].Using the datasource id[{3}].", propertyValue, dsName, seprop.propertyValue, dsId);
                    }
                    else
                    {
                        // Renaming example: name "FS_Share" exists with another path and
                        // lastFolder is "finance", so the candidate becomes "FS_Share_finance"
                        // before special characters are removed.
                        if (!string.IsNullOrWhiteSpace(lastFolder))
                        {
                            dsName = dsName + "_" + lastFolder;
                        }
                        else
                        {
                            // With no usable folder name, a new GUID makes the suffix unique
                            // instead.
                            System.Guid gid = System.Guid.NewGuid();
                            dsName = dsName + "_" + gid.ToString(); 
                        }
                        // Special characters are removed after adding the suffix, so the name
                        // checked next is the name that will be used.
                        dsName = EDiscoveryUtilities.RemoveSpecialCharacter(dsName);
                        // The cleaned name is checked only once; if it is also taken, a GUID is
                        // added without another existence check.
                        dsId = this.CheckIfExists(dsName, ds.datasourceType, ref retVal);
                        if (dsId > 0)
                        {
                            System.Guid gid = System.Guid.NewGuid();
                            dsName = dsName + "_" + gid.ToString();
                            dsName = EDiscoveryUtilities.RemoveSpecialCharacter(dsName);
                        }
                        LogUtil.getLogger().DebugLvl(msgName, 4, "Using datasource name[{0}].", dsName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
            return datasourceId;
        }
        /// <summary>
        /// Builds a filter query from name/value pairs joined with AND, defaulting to CI_STATE=1
        /// and ITEM_STATE=1. It reads the datasource's default search handler, saves a copy of it
        /// named GET_ALL_DATA, then adds the filter to the default handler as an FQ append
        /// parameter and saves that too. The copy is saved before the FQ parameter is added, so the
        /// filter is attached only to the default handler's save. Failures are logged, not thrown.
        /// </summary>
        internal void CreateFSHandlers(int datasourceId, string dsName, List<DCubeDataContract.NameValuePair> appendFilterList = null)
        {
            string msgName = "EdiscoveryHelper:CreateFSHandlers";
            try
            {
                string appendQuery = string.Empty;
                // A null list means the default filter: both state fields must equal "1".
                if (appendFilterList == null)
                {
                    appendFilterList = new List<DCubeDataContract.NameValuePair>()
                            { new DCubeDataContract.NameValuePair(){ key = CI_STATE, value = "1"},
                              new DCubeDataContract.NameValuePair(){ key = ITEM_STATE, value = "1"}
                            };
                }


                EdiscoveryQueryBuilder builder = new EdiscoveryQueryBuilder();
                List<string> definedqueries = new List<string>();
                foreach (var pair in appendFilterList)
                {
                    // Each pair becomes a single-value clause; pairs whose clause comes back blank
                    // are dropped, so they add nothing to the combined query.
                    string query = builder.BuildQuery(pair.key, new List<string> { pair.value }, false);
                    if(!string.IsNullOrWhiteSpace(query))
                    {
                        definedqueries.Add(query);
                    }
                }
                // All kept clauses are combined with AND into one string that becomes the FQ
                // value.
                appendQuery = builder.BuildQuery(definedqueries, IRBooleanOperator.AND);

                LogUtil.getLogger().DebugLvl(msgName, 4, "Creating handler for datasource [{0}] , name [{1}] appendParam[{2}],", datasourceId, dsName, appendQuery);

                SearchHandler objSearchHandler = new SearchHandler();
                DCubeDataContract.SearchHandlerInfoResp handlerResp = objSearchHandler.GetDefaultHandler(UserId, datasourceId);

                if (handlerResp != null)
                {
                    // The first returned handler is taken as the datasource's default handler.
                    DCubeDataContract.SearchHandlerInfo defaulthandler = handlerResp.handlerInfos[0];
                    DCubeDataContract.SearchHandlerInfo getAllDataHandler = new DCubeDataContract.SearchHandlerInfo()
                    {
                        dataSourceId = defaulthandler.dataSourceId,
                        dataSourceName = defaulthandler.dataSourceName,
                        attribute = defaulthandler.attribute,
                        handlerInfo = defaulthandler.handlerInfo,
                        handlerName = GET_ALL_DATA,
                    };
                    DCubeDataContract.SearchHandlerInfoResp getAllDataResp = new SearchHandler().saveHandlerInfo(UserId, getAllDataHandler);
                    if (getAllDataResp != null && getAllDataResp.handlerInfos != null)
                    {
                        LogUtil.getLogger().DebugLvl(msgName, 4, "Created handler [{0}]", getAllDataResp.handlerInfos[0].handlerName);
                    }

                    // This is the same first element as defaulthandler, now given the filter and
                    // saved again under its own name.
                    DCubeDataContract.SearchHandlerInfo srhHandler = handlerResp.handlerInfos[0];
                    if (srhHandler.handlerInfo.appendParams == null)
                        srhHandler.handlerInfo.appendParams = new Dictionary<string, List<string>>();
                    // Dictionary.Add throws if an FQ entry already exists; the catch below then
                    // logs it and the filtered handler is not saved.
                    srhHandler.handlerInfo.appendParams.Add(FQ, new List<string>() { appendQuery });

                    handlerResp = objSearchHandler.saveHandlerInfo(UserId, srhHandler);

                    if (handlerResp != null && handlerResp.handlerInfos != null)
                    {
                        LogUtil.getLogger().DebugLvl(msgName, 4, "Saved handler [{0}]", handlerResp.handlerInfos[0].handlerName);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
        }

     


        /// <summary>
        /// Returns a non-null EdiscoveryDatasource in every case; a datasourceId of zero or less
        /// means nothing was reused or created. isImport is set to true only when an import
        /// succeeds and is otherwise left as the caller passed it. Because exceptions are caught
        /// here, the result may be partly filled in when a later step fails.
        /// </summary>
        public EdiscoveryDatasource CreateFSDatasource(SEDataSource ds, int inventoryDatasourceId, int cacloudId, int projectCloudId, ref bool isImport, string nameModifier =null)
        {
            string msgName = "EdiscoveryHelper:CreateFSDatasource";
            EdiscoveryDatasource newDataSource = new EdiscoveryDatasource();
            try
            {
                int dsID = -1;
                // The modifier and the given name are joined with "_" before GetNameUsingModifier,
                // e.g. "case1" and "Share" give "case1_Share"; a null modifier concatenates as
                // empty, giving "_Share".
                string dsName = GetNameUsingModifier(SEDSType.FileSystem, string.Empty, nameModifier + "_" + ds.datasourceName);
                LogUtil.getLogger().DebugLvl(msgName, 4, "Using datasource Name [{0}]", dsName);

                // May rename dsName in place, so the name stored below is the final name, not the
                // one built above.
                newDataSource.datasourceId = GetFSDatasourceIdOrName(ref dsName, ds);
                if (newDataSource.datasourceId > 0)
                {
                    LogUtil.getLogger().DebugLvl(msgName, 4, "Datasource [{0}] already exist, returning existing dsid[{1}]", dsName, newDataSource.datasourceId);
                    newDataSource.dsName = dsName;
                    newDataSource.givenName = ds.datasourceName;
                    // Only the reuse branch sets primaryKey; the create branch leaves it unset.
                    newDataSource.primaryKey = FIELD_DNS_HOSTNAME;
                    newDataSource.type = EntityType.Fileserver;
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(msgName, 2, "Creating fileserver datasource [{0}].", dsName);
                    // Get valid properties based upon destination inventory
                    List<SEProperty> properties = GetFSValidProperties(inventoryDatasourceId, ds, projectCloudId, 0, true);
                    // Add the content analyzer url
                    AddCAUrlInProperties(cacloudId, ref properties);

                    // Runs after the Content Analyzer properties are added, with both the built
                    // list and the input properties.
                    AdjustFSProperties(inventoryDatasourceId, properties, ds.properties);
                    newDataSource.datasourceId = CreateDataSource(dsName, ds.datasourceType, properties, ref dsID, ds.datasourceName);
                    newDataSource.dsName = dsName;
                    newDataSource.givenName = ds.datasourceName;
                    newDataSource.type = EntityType.Fileserver;


                    // Marking and handler setup happen only for a new datasource; a reused one
                    // keeps its existing handlers.
                    if (newDataSource.datasourceId > 0)
                    {
                        // Mark the datasource as EDD
                        ConfigEDiscoveryDatasource(newDataSource.datasourceId, SEDSType.FileSystem, false);

                        // Create handlers for FS PC
                        CreateFSHandlers(newDataSource.datasourceId, dsName);
                    }
                }
                // The import check runs for both reused and newly created datasources.
                if(newDataSource.datasourceId > 0)
                {
                    // Import the data
                    SEProperty contentIndexingStatus = ds.properties.Find(x => x.propertyName.CompareTo(FIELD_CI_STATUS) == 0);
                    if (contentIndexingStatus != null && !string.IsNullOrWhiteSpace(contentIndexingStatus.propertyValue))
                    {
                        int ci = 0;
                        // A status that is not a number parses to 0, which skips the import.
                        int.TryParse(contentIndexingStatus.propertyValue, out ci);
                        if(ci >= 1)
                        {
                            newDataSource.isContentIndexed = true;
                            SEProperty clientid = ds.properties.Find(x => x.propertyName.CompareTo(FIELD_CLIENT_ID) == 0);
                            if(clientid == null)
                            {
                                // Thrown inside the try, so the outer catch logs it and the
                                // returned object is marked content-indexed but no import runs.
                                throw new Exception("ClientId is not present in the input request.");
                            }
                            LogUtil.getLogger().DebugLvl(msgName, 4, "Content indexing is set for the client[{0}] , calling import", clientid.propertyValue);
                            int fsClient = 0;
                            // A client id that is not a number becomes 0 and is still passed to
                            // the import.
                            int.TryParse(clientid.propertyValue, out fsClient);
                            Error err = ImportDataBetweenDatasource(newDataSource.datasourceId, fsClient, ds.properties, false);
                            // An import error is only logged; the datasource is still returned and
                            // isImport stays unchanged.
                            if(err != null && err.errorCode > 0)
                            {
                                LogUtil.getLogger().DebugLvl(msgName, 1, "Failed to import data from fsClientId[{0}], Error[{1}], continuing", fsClient, err.errLogMessage);
                            }
                            else
                            {
                                isImport = true;
                                LogUtil.getLogger().DebugLvl(msgName, 2, "Successfully imported data from [{0}]", newDataSource.datasourceId);
                            }

                            
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
            return newDataSource;
        }
        

        /// <summary>
        /// Returns null when the datasource has no eDiscovery metadata or no associated list.
        /// basicInfo skips building the asset list but still fills the analytics cloud, creation
        /// time and security associations. There is no catch, so failures from the calls it makes
        /// reach the caller.
        /// </summary>
        private ApiMsg.InventoryInfo GetInventoryInfo(DCubeDataContract.DataSourceInfo dsinfo, bool basicInfo = false)
        {
            string msgName = "EdiscoveryHelper:GetInventoryInfo";
            ApiMsg.InventoryInfo inventory = null;
            List<ApiMsg.InventoryAsset> assets = new List<ApiMsg.InventoryAsset>();
            
            ediscoveryMetadata eMetadata = GetDataSourceEdiscoveryProperty(dsinfo.dataSourceId);
            if (eMetadata != null && eMetadata.associatedDatasource != null)
            {
                inventory = new ApiMsg.InventoryInfo()
                {
                    inventoryId = dsinfo.dataSourceId,
                    inventoryName = dsinfo.dataSourceName
                };
                
                if(!basicInfo)
                {
                    foreach (EdiscoveryDatasource ds in eMetadata.associatedDatasource)
                    {
                        // Check for metadata 
                        if (ds.type != EntityType.CloudStorage && ds.type != EntityType.CloudEDDatasource)
                        {
                            // Without a crawl status, the asset reports BackupJobDone with empty
                            // start and end times.
                            SEJobState state = SEJobState.BackupJobDone;
                            string endTime = string.Empty;
                            string startTime = string.Empty;
                            SEDSStatus crawlStatus = GetCrawlStatus(ds.datasourceId);
                            if (crawlStatus != null)
                            {
                                state = crawlStatus.state;
                                endTime = crawlStatus.endUTCTime.ToString();
                                startTime = crawlStatus.startUTCTime.ToString();
                            }
                            assets.Add(new ApiMsg.InventoryAsset()
                            {
                                name = ds.givenName,
                                assetId = ds.datasourceId,
                                type = ds.type,
                                status = (int)state,
                                lastActiveTime = endTime,
                                crawlStartTime = startTime,
                                propertyValues = new AppMsg.NameValueMaps()
                                {
                                    nameValues = new List<AppMsg.NameValueMap>()
                                    {
                                        new AppMsg.NameValueMap()
                                        {
                                            name = "EntityType", value=ds.type.ToString()
                                        }
                                    }
                                }
                            });
                        }
                    }
                    // Assets from the associated datasources come first; file-system assets are
                    // appended after them.
                    inventory.assets = assets;
                    // Get the file system assets
                    List<ApiMsg.InventoryAsset> fsAssets = GetInventoryFileSystemAssets(dsinfo.dataSourceId);
                    if(fsAssets != null && fsAssets.Count > 0)
                    {
                        inventory.assets.AddRange(fsAssets);
                    }
                }

                inventory.analyticsEngineCloud = new SearchCloudEntity()
                {
                    cloudId = eMetadata.cloudId,
                    cloudDisplayName = eMetadata.cloudDisplayName,
                    _type_ = EntityType.SearchCloudInGRE
                };

                // Only the first returned collection's creation time is used.
                var collection = new DatasourceHandler().GetDataSources(UserId, dsinfo.dataSourceId, dsinfo.coreId, (int)dsinfo.dataSourceType, 0, false, false, false, null);
                if(collection != null && collection.collections != null)
                {
                    inventory.createDateTime = collection.collections[0].createUTCTime.ToString();
                }
                
                // Fetch security association information 
                AppMsg.GetSecurityAssociationResponse saResp = GetSecurityAssociationResponse(EntityType.SEADataSourceInGRE, dsinfo.dataSourceId);
                // A missing or empty outer securityAssociations list is treated like a missing
                // nested list, since this method has no catch.
                if (saResp?.securityAssociations?.FirstOrDefault()?.securityAssociations != null)
                {
                    foreach (AppMsg.SecurityAssociationForEntity securityassociation in saResp.securityAssociations[0].securityAssociations?.associations)
                    {
                        if (securityassociation?.properties?.categoryPermission?.categoriesPermissionList != null)
                        {
                            List<GenericEntity> finalList = new List<GenericEntity>();
                            foreach (GenericEntity category in securityassociation?.properties?.categoryPermission?.categoriesPermissionList)
                            {
                                List<GenericEntity> lcategoryPermission = EDiscoveryGetMappingPermissionEntity(category);
                                //Adding non duplicate permission category
                                if (lcategoryPermission?.Count > 0 && (finalList.Find(x => lcategoryPermission[0].permissionId == x.permissionId) == null))
                                {
                                    finalList.Add(lcategoryPermission[0]);
                                }
                            }

                            if (securityassociation?.properties?.categoryPermission != null)
                            {
                                // The deduplicated list replaces the original inside the response
                                // object, which is then attached to the inventory.
                                securityassociation.properties.categoryPermission.categoriesPermissionList = finalList;
                            }

                        }
                    }

                    inventory.securityAssociation = saResp.securityAssociations[0].securityAssociations;
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(msgName, 1, "GetSecurityAssociationResponse is null for datasource [{0}]", dsinfo.dataSourceId);
                }
            }
            return inventory;
        }

        

        /// <summary>
        /// Returns null when the status call fails or returns no status, so callers fall back to
        /// their own defaults.
        /// </summary>
        private SEDSStatus GetCrawlStatus(int datasourceId)
        {
            string msgName = "EdiscoveryHelper:GetCrawlStatus";
            SEDSStatus status = null;
            try
            {
                SEJobResp resp = new DatasourceHandler().GetStatus(UserId, datasourceId, string.Empty);
                if(resp != null && resp.status != null)
                {
                    status = resp.status;
                }
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
            return status;
        }

        /// <summary>
        /// GetJobResponse
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        public SEJobResp GetJobResponse(int datasourceId)
        {
            // When the datasource's "importSettings" property holds JSON with fsClientId above 0,
            // status is queried from the remote import target using the stored token; otherwise
            // the local datasource status is used. The result is null if an exception occurs, e.g.
            // if the JSON does not deserialize.
            SEJobResp response = null;
            try
            {
                bool imported = false;
                string importJobStats = new DatasourceHandler().GetDataSourceProperty(datasourceId, "importSettings");
                if (!string.IsNullOrWhiteSpace(importJobStats))
                {
                    ComplianceAppImportSettings importSettings = JsonConvert.DeserializeObject<ComplianceAppImportSettings>(importJobStats);
                    if(importSettings != null && importSettings.fsClientId > 0)
                    {
                        string targetUrl = GetImportTargetUrl(datasourceId);
                        NameValueMaps reqParams = new NameValueMaps()
                        {
                            nameValues = new List<NameValueMap>()
                            {
                                new NameValueMap()
                                {
                                    // The request asks the import target for status, identified by
                                    // the token saved with the import.
                                    name="operation_type",value="status"
                                },
                                new NameValueMap()
                                {
                                    name="token",value = importSettings.token
                                }
                            }
                        };

                        DM2ProcessImportResults rmtQuery = new DM2ProcessImportResults(targetUrl, reqParams);
                        if(rmtQuery.Execute())
                        {
                            response = new SEJobResp();
                            // A remote errorCode above 0 is returned as an error; otherwise the
                            // job state and document counts come from the remote reply and the
                            // start time from the saved settings.
                            if(rmtQuery.errorCode > 0)
                            {
                                response.error = new Error()
                                {
                                    errorCode = rmtQuery.errorCode,
                                    errLogMessage = rmtQuery.errorMsg
                                };
                            }
                            else
                            {
                                response.status = new SEDSStatus()
                                {
                                    state = rmtQuery.jobState,
                                    startUTCTime = importSettings.startTime,
                                    numAdded = rmtQuery.succeededDocs,
                                    numFailed = rmtQuery.failedDocs,
                                    totalcount = rmtQuery.totalDocs
                                };
                            }
                        }
                        else
                        {
                            // Code 1003 means the remote status request itself did not run
                            // successfully.
                            response = new SEJobResp()
                            {
                                error = new Error()
                                {
                                    errorCode = 1003
                                }
                            };
                        }
                        // Set even when the remote query failed, so a failed import status is
                        // returned instead of falling back to the local status.
                        imported = true;
                    }
                }
                if(!imported)
                {
                    response = new DatasourceHandler().GetStatus(UserId, datasourceId, string.Empty);
                }
            }
            catch(Exception ex)
            {
                LogUtil.getLogger().logException("EdiscoveryHelper:GetJobResponse", ex);
            }
            return response;
        }

        /// <summary>
        /// Returns the datasource id of the federated search, or -1 when none is returned or an
        /// exception occurs.
        /// </summary>
        public int CreateFederatedDatasource(string inputName, List<SEADataSourceEntity> associatedDSIds)
        {
            string msgName = "EdiscoveryHelper:CreateFederatedDatasource";
            int retVal = -1;
            try
            {
                DCubeDataContract.FederatedSearchInfo federatedsrch = CreateFederatedDatasourceInfo(inputName, associatedDSIds);
                if (federatedsrch != null)
                {
                    retVal = federatedsrch.dataSourceId;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
            return retVal;
        }


        /// <summary>
        /// Finds or creates the federated datasource named after inputName with "_federated"
        /// appended and special characters removed, then sets its handlers. A non-empty
        /// listOfHandler replaces the handlers outright; otherwise the first default handler of
        /// each associated datasource is appended. The object is saved only when it ends up with
        /// handlers; otherwise the unsaved object is returned. Exceptions are logged and give a
        /// null result.
        /// </summary>
        public DCubeDataContract.FederatedSearchInfo CreateFederatedDatasourceInfo(string inputName, List<SEADataSourceEntity> associatedDSIds, List<DCubeDataContract.SearchHandlerInfo> listOfHandler = null, string inputDisplayName = null)
        {
            string msgName = "EdiscoveryHelper:CreateFederatedDatasource";
            DCubeDataContract.FederatedSearchInfo saveSrch = null;
            try
            {
                int retVal = 0;
                DCubeDataContract.FederatedSearchInfo federatedsrch = null;
                string fedInputName = EDiscoveryUtilities.RemoveSpecialCharacter(inputName + "_federated");
                // Without a display name, the cleaned internal name is used for display.
                string fedInputDispName = inputDisplayName == null ? fedInputName : inputDisplayName;
                int fedInputDsId = this.CheckIfExists(fedInputName, SEDSType.Federated, ref retVal);
                if (fedInputDsId <= 0)
                {
                    LogUtil.getLogger().DebugLvl(msgName, 10, "Creating federated datasource [{0}]", fedInputName);
                    fedInputDsId = this.CreateDataSource(fedInputName, SEDSType.Federated, null, ref retVal, null, fedInputDispName);
                    federatedsrch = new DCubeDataContract.FederatedSearchInfo { dataSourceId = fedInputDsId, dataSourceName = fedInputName, federateSearchName = fedInputName };
                    federatedsrch.handlerInfos = new List<DCubeDataContract.SearchHandlerInfo>();
                }
                else
                {
                    string err = string.Empty;
                    var ret = new SearchHandler().getFederatedSearchInfos(UserId, fedInputDsId, 0, ref err, false);
                    if (ret != null && ret.federatedSearchInfos != null && ret.federatedSearchInfos.Count > 0)
                    {
                        federatedsrch = ret.federatedSearchInfos[0];
                        federatedsrch.handlerInfos = federatedsrch.handlerInfos == null ? new List<DCubeDataContract.SearchHandlerInfo>() : federatedsrch.handlerInfos;
                    }
                    else
                    {
                        // The datasource exists but has no federated search info, so a fresh
                        // object is built around its id.
                        federatedsrch = new DCubeDataContract.FederatedSearchInfo { dataSourceId = fedInputDsId, dataSourceName = fedInputName, federateSearchName = fedInputName };
                        federatedsrch.handlerInfos = new List<DCubeDataContract.SearchHandlerInfo>();
                    }
                }

                if (listOfHandler != null && listOfHandler.Count > 0)
                {
                    // Handlers already on a loaded federated search are discarded, not merged.
                    federatedsrch.handlerInfos = listOfHandler;
                }
                else if (associatedDSIds != null)
                {
                    SearchHandler srhHandl = new SearchHandler();
                    // Handlers are added to whatever list the loaded federated search already
                    // holds.
                    foreach (var seadsid in associatedDSIds)
                    {
                        DCubeDataContract.SearchHandlerInfoResp handlerInfo = srhHandl.GetDefaultHandler(UserId, seadsid.seaDataSourceId);
                        LogUtil.getLogger().DebugLvl(msgName, 10, "Adding handlers of dsID [{0}]  to federated datasource [{1}]", seadsid.seaDataSourceId, fedInputName);
                        if (handlerInfo.handlerInfos != null)
                        {
                            LogUtil.getLogger().DebugLvl(msgName, 10, "Adding handlers [{0}]", handlerInfo.handlerInfos[0].handlerName);
                            federatedsrch.handlerInfos.Add(handlerInfo.handlerInfos[0]);
                        }
                    }
                }
                if (federatedsrch.handlerInfos != null && federatedsrch.handlerInfos.Count > 0)
                {
                    SearchHandler objSearchHandler = new SearchHandler();

                    saveSrch = objSearchHandler.saveFederatedInfo(UserId, federatedsrch);


                    if (saveSrch != null && saveSrch.error == null)
                    {
                        LogUtil.getLogger().DebugLvl(msgName, 10, "Updated federated federateSearchName[{0}], federateSearchId[{1}]", saveSrch.federateSearchName, saveSrch.federateSearchId);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(msgName, 1, "Error while updating  federateds[{0}].Error[{1}]", saveSrch.federateSearchName, saveSrch.error != null ? saveSrch.error.errLogMessage : string.Empty);
                    }
                }
                else
                {
                    // With no handlers nothing is saved, and the unsaved object (possibly for a
                    // just-created datasource) is returned.
                    saveSrch = federatedsrch;
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
            return saveSrch;
        }

        /// <summary>
        /// Looks up the federated datasource using the name exactly as given, without the
        /// "_federated" suffix that CreateFederatedDatasourceInfo adds. Returns true only when the
        /// updated info is saved without error; a missing datasource or missing federated info
        /// returns false.
        /// </summary>
        public bool RemoveDatasourcesFromFederated(string datasourceName, int dsidToRemove)
        {
            string msgName = "EdiscoveryHelper:RemoveDatasourcesFromFederated";
            bool success = false;
            try
            {
                //We need to find the datsource Id for name that we use
                string err = string.Empty;
                int retVal = -1;
                int dsId = this.CheckIfExists(datasourceName, SEDSType.Federated, ref retVal);
                if (dsId > 0)
                {
                    // Get the federated datasource
                    var ret = new SearchHandler().getFederatedSearchInfos(UserId, dsId, 0, ref err, false);
                    if(ret != null && ret.federatedSearchInfos != null && ret.federatedSearchInfos.Count > 0)
                    {
                        DCubeDataContract.FederatedSearchInfo federatedsrch = ret.federatedSearchInfos[0];
                        // Removes every handler belonging to that datasource; the info is saved
                        // even if none matched.
                        federatedsrch.handlerInfos.RemoveAll(x => x.dataSourceId == dsidToRemove);
                        DCubeDataContract.FederatedSearchInfo saveSrch = new SearchHandler().saveFederatedInfo(UserId, federatedsrch);
                        if (saveSrch != null && saveSrch.error == null)
                        {
                            LogUtil.getLogger().DebugLvl(msgName, 10, "Removed datasource[{0}] from federateSearchName[{1}]", dsidToRemove, saveSrch.federateSearchName);
                            success = true;
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl(msgName, 1, "Error while updating  federateds[{0}].Error[{1}]", saveSrch.federateSearchName, saveSrch.error != null ? saveSrch.error.errLogMessage : string.Empty);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                LogUtil.getLogger().logException(msgName, ex);
            }
            return success; 
        }
        #endregion Operations ...
    }

}
