/*
 * Manages eDiscovery inventories, which are data sources whose settings live in one JSON property
 * read by GetDataSourceEdiscoveryProperty and written by UpdateInventoryMetadata through
 * UpdateDSProperties. Listing, property merging and asset removal each read that metadata, change
 * the list of associated data sources, and write it back. Crawl starters split the associated
 * sources into provider-backed ones, which go to StartWebServerCrawl, and plain ids, which go to
 * StartCrawl. The class's UserId is shared state and is used for every handler call. Other helpers
 * create data sources, delete index documents by field, parse workflow file JSON, load client
 * properties and submit file-monitoring settings.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.sea;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2WebDB.sea;
using ApiMsg;
using Newtonsoft.Json;
using pelvevel.utils;
using Newtonsoft.Json.Linq;
using estext23;
using AppMsg;
using com.pelvevel.biz.http;
using static com.pelvevel.biz.Ediscovery.TaskManager;
using System.IO;
using System.Net;
using CvEntitiesMsg;

namespace com.pelvevel.biz.Ediscovery
{
    public partial class EdiscoveryHelper : HttpBaseModule
    {
        /// <summary>
        /// Takes one of two paths. A positive id gives a one-item list built with
        /// GetInventoryInfo(di, false). Any other id lists every data source of type code 11 and
        /// builds each with GetInventoryInfo(ds, true). The result is null when the single data
        /// source is not found, when the lookup returns nothing, or when an exception is logged. It
        /// is an empty list when the lookup succeeds but has no data sources, so callers must
        /// handle both cases.
        /// </summary>
        public List<InventoryInfo> ListInventories(int inventoryId = 0)
        {
            string methodName = "EdiscoveryHelper:ListInventories";
            List<InventoryInfo> inventoryList = null;
            try
            {
                DatasourceHandler itemhandler = new DatasourceHandler();
                if (inventoryId > 0)
                {
                    LogUtil.getLogger().DebugLvl(methodName, 10, "Getting inventoryList for inventoryid [{0}]", inventoryId);

                    // If this lookup returns null, the list is never created and the method
                    // returns null instead of an empty list.
                    DataSourceInfo di = itemhandler.GetDataSourceInfo(UserId, inventoryId);
                    if (di != null)
                    {
                        inventoryList = new List<InventoryInfo>();
                        InventoryInfo inventory = GetInventoryInfo(di, false);
                        inventoryList.Add(inventory);
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(methodName, 10, "Getting inventoryList");
                    // Fetches basic info for data sources of type code 11 for the current user;
                    // the other arguments are passed as zero, false or NONE.
                    DataSourceBasicInfo dsinfo = itemhandler.GetDataSourcesBasicInfo(UserId, 0, 0, (SEDSType)11, 0, false, DCubeCapability.NONE, false);
                    if (dsinfo != null && dsinfo.datasources != null)
                    {
                        inventoryList = new List<InventoryInfo>();
                        foreach (DataSourceInfo ds in dsinfo.datasources)
                        {
                            InventoryInfo inventory = GetInventoryInfo(ds, true);
                            if (inventory != null)
                            {
                                // Assets are cleared in the full listing, so only the
                                // single-inventory path returns them.
                                inventory.assets = null;
                                if (inventory.securityAssociation != null &&
                                    inventory.securityAssociation.associations != null)
                                {
                                    // Both flags must be true, and a missing properties object
                                    // counts as false. For example, with three associations of
                                    // which the second and third are creator entries, the list
                                    // becomes just the second one.
                                    var items = inventory.securityAssociation.associations.Where(a =>
                                        (a.properties?.isisCreatorAssociationSet ?? false) && (a.properties?.isCreatorAssociation ?? false)).ToList();
                                    // ToList never returns null. When nothing matches, the
                                    // original association list is kept unchanged.
                                    if (items != null && items.Count > 0)
                                    {
                                        inventory.securityAssociation.associations = new List<SecurityAssociationForEntity>();
                                        inventory.securityAssociation.associations.Add(items[0]);
                                    }
                                }

                                // Inventories for which GetInventoryInfo returned null are
                                // skipped, so the list can be shorter than dsinfo.datasources.
                                inventoryList.Add(inventory);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
            return inventoryList;
        }

        /// <summary>
        /// Returns UPDATE_DATASOURCE_FAILED when an exception is thrown or returnCode is above zero.
        /// A missing data source still returns 0.
        /// </summary>
        private int UpdateDSProperties(int datasourceId, List<SEProperty> properties)
        {
            string methodName = "EdiscoveryHelper:UpdateDSProperties";
            int returncode = 0;
            try
            {
                DatasourceHandler itemhandler = new DatasourceHandler();
                // The current record supplies the data source type and the core id, which the
                // update call needs alongside the new properties.
                DataSourceInfo info = itemhandler.GetDataSourceInfo(UserId, datasourceId);
                if (info != null)
                {
                    // Only id, properties and type are set, so the update carries just the given
                    // properties and no name or description.
                    SEDataSource ds = new SEDataSource()
                    {
                        datasourceId = datasourceId,
                        properties = properties,
                        datasourceType = info.dataSourceType
                    };

                    dbDatasourceHandler handler = new dbDatasourceHandler();

                    int returnCode = 0;
                    string err = "";

                    // Both returnCode and err are filled through ref. A positive code is treated
                    // as failure and err is only logged.
                    handler.UpdateDataSource(ds, UserId, info.coreId, ref returnCode, ref err);
                    if (returnCode > 0)
                    {
                        returncode = (int)EdiscoveryHandler.ERRORCODE.UPDATE_DATASOURCE_FAILED;
                        LogUtil.getLogger().DebugLvl(methodName, 1,
                            "Error while updating datasource properties, dsid[{0}], Error[{1}]", datasourceId, err);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 2,
                            "Successfully updated properties for data source[{0}]", datasourceId);
                    }
                }
            }
            catch (Exception e)
            {
                returncode = (int)EdiscoveryHandler.ERRORCODE.UPDATE_DATASOURCE_FAILED;
                LogUtil.getLogger().logException(methodName, e);
            }

            return returncode;
        }

        /// <summary>
        /// Returns the id from CheckIfExists when it is positive and makes no request. Otherwise it
        /// creates a collection and a data source on the class's cloud, node and index server, and
        /// returns the new id with coreid set through ref. When creation fails for any other
        /// reason, the exception is logged and dsID keeps the value CheckIfExists returned. The
        /// error codes 10571 and 12753 are re-thrown to the caller.
        /// </summary>
        private int CreateDataSource(string dsName, SEDSType type, List<SEProperty> properties, ref int coreid, String description = null, string displayName = null)
        {
            string methodName = "EdiscoveryHelper:CreateDataSource";
            int dsID = -1;
            Boolean fatalError = false;

            try
            {
                // CheckIfExists receives coreid by ref, so an existing data source can report its
                // core id without a create call.
                dsID = CheckIfExists(dsName, type, ref coreid);
                if (dsID <= 0)
                {
                    CreateDataSourceReq req = new CreateDataSourceReq();
                    req.collectionReq = new CreateCollectionReq();
                    req.collectionReq.ciserver = new CIServer();
                    req.collectionReq.ciserver.cloudID = cloudId;
                    req.collectionReq.ciserver.clientId = CloudNodeClientId;
                    req.collectionReq.ciserver.indexServerClientId = indexServerClientId;
                    // The collection is given the same name as the data source.
                    req.collectionReq.collectionName = dsName;

                    req.dataSource = new SEDataSource();
                    req.dataSource.datasourceName = dsName;
                    // An empty or null display name falls back to dsName.
                    req.dataSource.displayName = !string.IsNullOrEmpty(displayName) ? displayName : dsName;
                    req.dataSource.description = description;
                    req.dataSource.attribute = 0;
                    req.dataSource.datasourceType = type;
                    // A null property list is replaced by an empty one, so the request always
                    // carries a list.
                    req.dataSource.properties = (properties != null) ? properties : new List<SEProperty>();

                    DatasourceHandler handler = new DatasourceHandler();
                    GetCollectionsResp response = handler.CreateDatasource(req, UserId);

                    // A null error, or an error code of zero, is treated as success.
                    if (response.error != null && response.error.errorCode > 0)
                    {
                        string error = string.Format("Error while creating data source for Complaince App [{0}], Error[{1}]", dsName, response.error.errLogMessage);
                        LogUtil.getLogger().DebugLvl(methodName, 1, error);
                        // fatalError is set before each throw so the catch block knows to
                        // re-throw. The other branch throws only to reach the shared logging path,
                        // where the exception is swallowed.
                        if (response.error.errorCode == 10571)
                        {
                            fatalError = true;
                            throw new Exception("Error while creating data source. Selected index server is not reachable.");
                        }
                        else if (response.error.errorCode == 12753)
                        {
                            fatalError = true;
                            throw new Exception("Selected index server does not have data analytics role configured.");
                        }
                        else
                        {
                            fatalError = false;
                            throw new Exception(error);
                        }


                    }

                    // The break exits only the inner loop. Each collection stores the id and core
                    // id of its first data source, so with several collections the last one that
                    // has a data source decides the values.
                    foreach (SECollectionInfo ci in response.collections)
                    {
                        foreach (SEDataSource dsInfo in ci.datasources)
                        {
                            dsID = dsInfo.datasourceId;
                            coreid = ci.coreId;
                            LogUtil.getLogger().DebugLvl(methodName, 2, "Successfully created data source[{0}], id [{1}] for eDiscovery",
                                dsName, dsID);
                            break;
                        }
                    }


                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
                // A new Exception carrying only the message is thrown, so callers see the text but
                // not the original type or stack trace.
                if (fatalError)
                    throw new Exception(e.Message);
            }
            return dsID;
        }

        /// <summary>
        /// Reads the PROPERTY_EDISCOVERYPROPERTY string of a data source and deserializes it as
        /// JSON. Null is returned when the property is blank or missing, or when reading or parsing
        /// throws; the exception is logged. Every caller in this file treats null as "no metadata".
        /// </summary>
        public ediscoveryMetadata GetDataSourceEdiscoveryProperty(int datasourceId)
        {
            string methodName = "EdiscoveryHelper:GetDataSourceEdiscoveryProperty";
            ediscoveryMetadata edmetadata = null;
            try
            {

                DatasourceHandler dshandler = new DatasourceHandler();
                string ediscoveryprop = dshandler.GetDataSourceProperty(datasourceId, PROPERTY_EDISCOVERYPROPERTY);

                if (!String.IsNullOrWhiteSpace(ediscoveryprop))
                {
                    LogUtil.getLogger().DebugLvl(methodName, 4, "ediscoveryproperty exists for the inventoryid [{0}] , value [{1}]", datasourceId, ediscoveryprop);
                    edmetadata = JsonConvert.DeserializeObject<ediscoveryMetadata>(ediscoveryprop);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
            return edmetadata;
        }

        /// <summary>
        /// Runs Upgrade on the inventory first. It then queues each associated data source whose
        /// type code is 150, appends the caller's dsIds unchanged, and passes the combined list to
        /// StartCrawl. For example, associated type-150 ids 5 and 7 with dsIds [9] give [5, 7, 9].
        /// Any exception, including one from Upgrade, is logged and no crawl starts after it.
        /// </summary>
        public void StartInventoryCrawl(int inventoryId, List<int> dsIds = null, Boolean stopJob = false)
        {
            string methodName = "EdiscoveryHelper:StartInventoryCrawl";
            try
            {
                Upgrade(inventoryId);

                List<int> dsIdsToStartCrawl = new List<int>();

                ediscoveryMetadata edmetadata = GetDataSourceEdiscoveryProperty(inventoryId);
                if (edmetadata != null && edmetadata.associatedDatasource != null)
                {
                    foreach (EdiscoveryDatasource ds in edmetadata.associatedDatasource)
                    {
                        if ((int)ds.type == 150)
                        {
                            dsIdsToStartCrawl.Add(ds.datasourceId);
                        }

                    }
                }

                if (dsIds != null)
                {
                    dsIdsToStartCrawl.AddRange(dsIds);
                }

                StartCrawl(dsIdsToStartCrawl, stopJob);

            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
        }
        /// <summary>
        /// Unlike StartInventoryCrawl, this method skips Upgrade. It sends type-150 sources that
        /// have a registered provider type to StartWebServerCrawl and the rest to StartCrawl. The
        /// web-server crawl is started before StartCrawl.
        /// </summary>
        public void StartInventoryCrawlV2(int inventoryId, List<int> dsIds = null, Boolean stopJob = false)
        {
            string methodName = "EdiscoveryHelper:StartInventoryCrawl";
            try
            {                
                List<int> dsIdsToStartCrawl = new List<int>();
                // Capacity is set from the map size, the largest number of distinct provider types
                // that can be registered.
                List<com.pelvevel.biz.sea.BaseDataProvider> ediscoveryDataProviders = new List<com.pelvevel.biz.sea.BaseDataProvider>(EdiscoveryDataProviderMap.Count);
                ediscoveryMetadata edmetadata = GetDataSourceEdiscoveryProperty(inventoryId);
                if (edmetadata != null && edmetadata.associatedDatasource != null)
                {
                    foreach (EdiscoveryDatasource ds in edmetadata.associatedDatasource)
                    {
                        if ((int)ds.type == 150)
                        {
                            if (ds.dsDataProviderType != null && EdiscoveryDataProviderMap.ContainsKey(ds.dsDataProviderType))
                            {
                                Dictionary<string, object> pProps = new Dictionary<string, object>() { { "@callerId", UserId } };
                                // The mapped type is constructed with the data source id and a
                                // property bag carrying the caller id. Its constructor must accept
                                // these two arguments; otherwise Activator throws and the catch
                                // block aborts both crawls.
                                object o = Activator.CreateInstance(EdiscoveryDataProviderMap[ds.dsDataProviderType], ds.datasourceId, pProps);
                                ediscoveryDataProviders.Add((com.pelvevel.biz.sea.BaseDataProvider)o);
                            }
                            else
                            {
                                dsIdsToStartCrawl.Add(ds.datasourceId);
                            }                            
                            // Each type-150 id is removed from the caller's own list, so dsIds is
                            // changed in place and an id is never queued both ways.
                            if (dsIds?.Count > 0) { dsIds.Remove(ds.datasourceId); }
                        }
                    }
                }

                // Only ids that were not type-150 associations remain. For example, type-150
                // associations 5 (with a provider) and 7 (without one) plus dsIds [7, 9] give
                // providers [5] and a crawl list of [7, 9].
                if (dsIds?.Count > 0)
                {
                    dsIdsToStartCrawl.AddRange(dsIds);
                }

                if (ediscoveryDataProviders.Count > 0)
                {
                    StartWebServerCrawl(inventoryId, ediscoveryDataProviders, true);
                }
                StartCrawl(dsIdsToStartCrawl, stopJob);

            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
        }

        /// <summary>
        /// Works like StartInventoryCrawlV2 except that every associated data source is considered,
        /// whatever its type. When any provider is built, the inventory's index data is deleted
        /// before the providers are crawled again. RemoveAssets calls this after rewriting the
        /// metadata.
        /// </summary>
        public void StartCrawlV2(int inventoryId, List<int> dsIds = null, Boolean stopJob = false)
        {
            string methodName = "EdiscoveryHelper:StartCrawlV2";
            try
            {
                List<int> dsIdsToStartCrawl = new List<int>();
                List<com.pelvevel.biz.sea.BaseDataProvider> ediscoveryDataProviders = new List<com.pelvevel.biz.sea.BaseDataProvider>(EdiscoveryDataProviderMap.Count);
                ediscoveryMetadata edmetadata = GetDataSourceEdiscoveryProperty(inventoryId);
                if (edmetadata != null && edmetadata.associatedDatasource != null)
                {
                    foreach (EdiscoveryDatasource ds in edmetadata.associatedDatasource)
                    {
                        if (ds.dsDataProviderType != null && EdiscoveryDataProviderMap.ContainsKey(ds.dsDataProviderType))
                        {
                            Dictionary<string, object> pProps = new Dictionary<string, object>() { { "@callerId", UserId } };
                            object o = Activator.CreateInstance(EdiscoveryDataProviderMap[ds.dsDataProviderType], ds.datasourceId, pProps);
                            ediscoveryDataProviders.Add((com.pelvevel.biz.sea.BaseDataProvider)o);
                        }
                        else
                        {
                            dsIdsToStartCrawl.Add(ds.datasourceId);
                        }
                        // As in StartInventoryCrawlV2, this changes the caller's list in place.
                        if (dsIds?.Count > 0) { dsIds.Remove(ds.datasourceId); }
                    }
                }

                if (dsIds?.Count > 0)
                {
                    dsIdsToStartCrawl.AddRange(dsIds);
                }

                if (ediscoveryDataProviders.Count > 0)
                {
                    // The deletion runs first, so the provider crawl starts on a cleared
                    // inventory. It happens only when at least one provider is built.
                    DeleteInventoryData(inventoryId);
                    StartWebServerCrawl(inventoryId, ediscoveryDataProviders, true);
                }
                StartCrawl(dsIdsToStartCrawl, stopJob);

            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
        }

        /// <summary>
        /// Deletes the inventory's indexed documents that match the query "-recordtype:0", which in
        /// Solr query syntax means documents whose recordtype is not 0. Documents with recordtype 0
        /// are kept. A failure is only logged. Exceptions are not caught here and go to the caller.
        /// </summary>
        private void DeleteInventoryData(int inventoryId)
        {
            String methodName = "EdiscoveryHelper:DeleteInventoryData";
            Error err = new DatasourceHandler().DeleteDatasourceData(UserId, inventoryId, "-recordtype:0", false, true);
            if (err.errorCode > 0)
            {
                LogUtil.getLogger().DebugLvl(methodName, 1, "Failed to delete data from solr for inventory dsid [{0}], error[{1}]", inventoryId, err.errLogMessage);
            }
            else
            {
                LogUtil.getLogger().DebugLvl(methodName, 2, "Data for inventory [{0} cleared from solr]", inventoryId);
            }
        }

        /// <summary>
        /// Serializes the whole metadata object and stores it as the single property
        /// PROPERTY_EDISCOVERYPROPERTY, used as both property names. It returns false when the
        /// write reports an error or an exception is logged.
        /// </summary>
        public Boolean UpdateInventoryMetadata(int inventoryId, ediscoveryMetadata metadata)
        {
            Boolean ret = false;
            String methodName = "EdiscoveryHelper:UpdateInventoryMetadata";
            try
            {
                String metadataJson = JsonConvert.SerializeObject(metadata);
                List<SEProperty> propList = new List<SEProperty>(){
                   new SEProperty() {propertyName = PROPERTY_EDISCOVERYPROPERTY,
                    propertyNameSEA = PROPERTY_EDISCOVERYPROPERTY,
                    propertyValue = metadataJson
                            }};
                int ret1 = UpdateDSProperties(inventoryId, propList);

                // The result is true only when UpdateDSProperties returns NO_ERROR, so an update
                // that the handler rejects counts as failure.
                if (ret1 != (int)EdiscoveryHandler.ERRORCODE.NO_ERROR)
                {
                    LogUtil.getLogger().DebugLvl(methodName, 1, "Error while updating inventory properties inventoryId [{0}]", inventoryId);
                }
                else
                {
                    ret = true;
                }


            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
            return ret;
        }



        /***
         * Updates the inventory properties.
         * This call will not update datasource and inventory name
         */
        public int UpdateInventoryProperties(int inventoryId, ediscoveryMetadata metadata)
        {
            string methodName = "EdiscoveryHelper:UpdateInventoryProperties";
            int ret = (int)EdiscoveryHandler.ERRORCODE.NO_ERROR;
            try
            {
                if (metadata != null && metadata.associatedDatasource != null)
                {
                    ediscoveryMetadata edmetadata = GetDataSourceEdiscoveryProperty(inventoryId);
                    if (edmetadata != null)
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 10, "ediscoveryproperty exists for the inventoryid [{0}], updating", inventoryId);

                        foreach (EdiscoveryDatasource ds in edmetadata.associatedDatasource)
                        {
                            // Matching is by datasourceId only, so when an id is in both lists,
                            // the incoming entry wins.
                            if (!metadata.associatedDatasource.Exists(x => x.datasourceId == ds.datasourceId))
                            {
                                LogUtil.getLogger().DebugLvl(methodName, 20,
                                    "Adding new association dsid[{0}] to the inventoryId [{1}]",
                                    ds.datasourceId, inventoryId);
                                metadata.associatedDatasource.Add(ds);
                            }
                        }
                        // A cloud id of zero or less in the request means "keep the stored cloud",
                        // and the stored display name is copied with it.
                        if (metadata.cloudId <= 0)
                        {
                            metadata.cloudId = edmetadata.cloudId;
                            metadata.cloudDisplayName = edmetadata.cloudDisplayName;
                        }

                        // These two fields always come from the stored metadata, so callers cannot
                        // change them through this method.
                        metadata.usedByClients = edmetadata.usedByClients;
                        metadata.inventoryVersion = edmetadata.inventoryVersion;
                    }
                    // The incoming object itself has been changed by the merge, so the caller's
                    // instance now holds the merged values.
                    if (!UpdateInventoryMetadata(inventoryId, metadata))
                    {
                        ret = (int)EdiscoveryHandler.ERRORCODE.UPDATE_DATASOURCE_FAILED;
                    }
                }
            }
            catch (Exception e)
            {
                ret = (int)EdiscoveryHandler.ERRORCODE.UPDATE_DATASOURCE_FAILED;
                LogUtil.getLogger().logException(methodName, e);
            }
            return ret;

        }

        /// <summary>
        /// Builds a Solr update URL from the inventory's import target URL and posts an XML
        /// delete-by-query of the form fieldName:"value" with commit=true. The base URL is the
        /// import URL with "/rest" removed, cut just before the first occurrence of IMPORT. Errors
        /// are logged and not thrown.
        /// </summary>
        private Boolean DeleteDatasourceDetailsFromInventory(int inventoryId, string fieldName, string fieldValue)
        {
            string methodName = "EdiscoveryHelper:DeleteDatasourceDetailsFromInventory";
            Boolean ret = false;
            try
            {
                string deleteSuburl = "/update?commit=true";
                string msg = "<delete><query>{0}:{1}</query></delete>";

                string url = GetImportTargetUrl(inventoryId).Replace("/rest", "");

                if (!String.IsNullOrWhiteSpace(url))
                {
                    // If IMPORT is not found, IndexOf gives -1 and Substring throws; the catch
                    // block logs this.
                    string solrUrl = url.Substring(0, url.IndexOf(IMPORT));

                    // The value is quoted and escaped so that quotes, backslashes and XML markup
                    // in it cannot change the query or break the message.
                    msg = string.Format(msg, fieldName, EscapeDeleteQueryValue(fieldValue));

                    if (!String.IsNullOrWhiteSpace(solrUrl) && !String.IsNullOrWhiteSpace(deleteSuburl))
                    {
                        string finalUrl = HttpUtil.CombineUrl(solrUrl, deleteSuburl);

                        string err = null;
                        LogUtil.getLogger().DebugLvl(methodName, 4, "Final url to delete [{0}] , input [{1}]", finalUrl, msg);

                        // err and the response are not checked beyond logging, so a rejected
                        // delete is not reported to the caller.
                        var ret1 = HttpUtil.Post(finalUrl, msg, "application/xml", ref err, true);
                        LogUtil.getLogger().DebugLvl(methodName, 5, "Response [{0}] ", ret1);
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 4, "deletesuburl is empty, inventoryID[{0}]", inventoryId);
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(methodName, 4, "GetImportTargetUrl is empty, inventoryID[{0}]", inventoryId);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
            return ret;
        }

        /// <summary>
        /// Escapes backslashes first and quotes second, so the backslashes added before quotes are
        /// not doubled. It then wraps the value in quotes and XML-escapes the result for the query
        /// element. A null value becomes an empty quoted string. For example, a"b becomes "a\"b",
        /// which is then written as &amp;quot;a\&amp;quot;b&amp;quot;.
        /// </summary>
        private static string EscapeDeleteQueryValue(string value)
        {
            string quoted = "\"" + (value ?? String.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            return System.Security.SecurityElement.Escape(quoted);
        }

        /// <summary>
        /// Uses the type of the first asset to choose the path. With type code 136, it only deletes
        /// index documents whose CONTENT_ID matches the lower-cased asset name, and the metadata is
        /// left as it is. Otherwise, each stored association whose id is among the assets has its
        /// data source deleted and its documents removed. The rest are written back as the new
        /// association list, and the inventory is recrawled. Errors are logged and not thrown.
        /// </summary>
        public int RemoveAssets(InventoryInfo inventory)
        {
            string methodName = "EdiscoveryHelper:RemoveAssets";
            int ret = (int)EdiscoveryHandler.ERRORCODE.NO_ERROR;
            try
            {
                if (inventory.assets != null)
                {
                    // The metadata is built fresh, so any field that is not copied below, such as
                    // inventoryVersion, is written with its default value.
                    ediscoveryMetadata metadataToUpdate = new ediscoveryMetadata() { associatedDatasource = new List<EdiscoveryDatasource>() };
                    ediscoveryMetadata edmetadata = GetDataSourceEdiscoveryProperty(inventory.inventoryId);
                    if (edmetadata != null)
                    {
                        LogUtil.getLogger().DebugLvl(methodName, 4, "ediscoveryproperty exists for the inventoryid [{0}], updating", inventory.inventoryId);

                        // Only the first asset is checked, so its type decides the path for the
                        // whole list.
                        if ((int)inventory.assets[0].type == 136)
                        {
                            this.DeleteDatasourceDetailsFromInventory(inventory.inventoryId, CONTENT_ID, inventory.assets[0].name.ToLower());
                        }
                        else
                        {
                            foreach (EdiscoveryDatasource ds in edmetadata.associatedDatasource)
                            {
                                if (!inventory.assets.Exists(x => x.assetId == ds.datasourceId))
                                {
                                    LogUtil.getLogger().DebugLvl(methodName, 10, "updating asset [{0}] inventoryid [{1}]", ds.dsName, inventory.inventoryId);
                                    metadataToUpdate.associatedDatasource.Add(ds);
                                }
                                else
                                {
                                    // The data source is deleted first, and then its documents are
                                    // removed from the inventory index by source data source id.
                                    DeleteDatasource(ds.datasourceId);

                                    this.DeleteDatasourceDetailsFromInventory(inventory.inventoryId, FIELD_SOURCE_DATASOURCE_ID, ds.datasourceId.ToString());
                                    LogUtil.getLogger().DebugLvl(methodName, 4, "asset[{0}] deleted from datasource[{1}]", ds.dsName, inventory.inventoryName);
                                }
                            }
                            metadataToUpdate.cloudDisplayName = edmetadata.cloudDisplayName;
                            metadataToUpdate.cloudId = edmetadata.cloudId;
                            metadataToUpdate.usedByClients = edmetadata.usedByClients;

                            // The result is not checked, so the recrawl below still runs even if
                            // the metadata write failed.
                            UpdateInventoryMetadata(inventory.inventoryId, metadataToUpdate);

                            // No dsIds are passed, so only the associations that were kept are
                            // crawled.
                            this.StartCrawlV2(inventory.inventoryId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }
            return ret;
        }

        /// <summary>
        /// Returns 0 when the path is a UNC path as judged by CheckUncPath. A null, empty or local
        /// path keeps inputClient.
        /// </summary>
        private int GetFinalClient(int inputClient, String filePath)
        {

            if (!String.IsNullOrEmpty(filePath) && WebUtilities.CheckUncPath(filePath))
            {
                return 0;
            }
            return inputClient;
        }

        /// <summary>
        /// Looks the id up in the per-call cache first. On a miss, a numeric id has its
        /// "subclientid" property read and parsed. Only positive results are cached, so non-numeric
        /// ids, missing values and zero values are looked up again each time and return 0.
        /// </summary>
        private int GetSubClientIdFromDatasouceId(String DatasourceId, Dictionary<String, int> dsscMap)
        {
            int subClientId = 0;
            if (dsscMap.ContainsKey(DatasourceId))
            {
                subClientId = dsscMap[DatasourceId];
            }
            else
            {
                int dsId;
                if (Int32.TryParse(DatasourceId, out dsId))
                {
                    DatasourceHandler dsh = new DatasourceHandler();
                    // A missing or non-numeric property value fails TryParse and gives 0.
                    subClientId = Int32.TryParse(dsh.GetDataSourceProperty(dsId, "subclientid"), out subClientId) ? subClientId : 0;
                    if (subClientId > 0)
                    {
                        dsscMap.Add(DatasourceId, subClientId);
                    }
                }
            }
            return subClientId;
        }

        /// <summary>
        /// Parses actionRequest.files as a JSON array and maps each element to a WorkflowFile,
        /// adding its subclient id and the isBackupJob flag. Every failure is logged and replaced
        /// by a CreateTaskException with INVALID_INPUT, including an empty list, bad JSON and the
        /// FILE_METADATA_NULL exception for a missing login name or path. The specific reason is
        /// therefore found only in the log.
        /// </summary>
        public List<WorkflowFile> ParseWorkflowFileJson(Boolean isBackupJob, EDiscoveryActionReq actionRequest)
        {
            String methodName = "TaskManager:ParseFileJson";
            List<WorkflowFile> workflowFiles = null;
            try
            {
                if (String.IsNullOrEmpty(actionRequest.files))
                    throw new Exception("Empty file list");
                // JArray.Parse throws when the text is not a JSON array, and the catch block turns
                // this into INVALID_INPUT.
                var filesArr = JArray.Parse(actionRequest.files).ToList();
                if (filesArr == null || filesArr.Count == 0)
                    throw new Exception("Empty file list");

                LogUtil.getLogger().DebugLvl(methodName, 10, "Start parsing workflow file : [" + actionRequest.files + "]");
                // The cache is shared by every element, so files from the same data source read
                // the subclient property once when it is positive.
                Dictionary<String, int> dsSubClientMap = new Dictionary<string, int>();
                String tempDs = String.Empty;
                // ToList runs the lambda at this point, inside the try block, so exceptions thrown
                // for each file are caught here.
                workflowFiles = filesArr.Select(file =>
                {
                    WorkflowFile res = JsonConvert.DeserializeObject<WorkflowFile>(file.ToString());
                    res.subClientId = GetSubClientIdFromDatasouceId(res.datasourceId, dsSubClientMap);
                    res.isBackupJob = isBackupJob;
                    tempDs = res.datasourceId;

                    // Either field being empty rejects the whole request, not just that file.
                    if (string.IsNullOrEmpty(res.loginName) || string.IsNullOrEmpty(res.filePath))
                    {
                        throw new TaskManager.CreateTaskException((int)ERRORCODE.FILE_METADATA_NULL, "Metadata of file missing. File Path: [" + res.filePath + "] , loginName : [" + res.loginName + "]");
                    }
                    return res;
                }).ToList();

                if (workflowFiles == null || workflowFiles.Count == 0)
                {
                    throw new CreateTaskException((int)ERRORCODE.INVALID_INPUT, "Received invalid input/ input format");
                }
                LogUtil.getLogger().DebugLvl(methodName, 10, "Done parsing workflow file");
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
                throw new CreateTaskException((int)ERRORCODE.INVALID_INPUT, "Received invalid input/ input format");
            }
            return workflowFiles;
        }

        /// <summary>
        /// Requests detail-level client properties as XML and reads them into the response object.
        /// When detailedInfo is true and the client info is present, it runs Upgrade on the
        /// client's inventory data source when that id is positive, and strips permission id 12
        /// from each association. On an exception it sets an HTTP 500 status and returns the
        /// response, which may be partly filled.
        /// </summary>
        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId, bool detailedInfo)
        {
            GetEDiscoveryClientPropertiesResponse res = new GetEDiscoveryClientPropertiesResponse();
            try
            {
                eDiscovery ediscoverycs = new eDiscovery();
                GetEDiscoveryClientPropertiesRequest request = ediscoverycs.getEDiscoveryClientRequest(
                    ListPropertyLevels.DETAIL, LocaleId, UserId, clientId);
                string clientPropsRequest = ediscoverycs.getEDiscoveryClient(request, LocaleId, UserId);
                _logger.DebugLvl("EDiscoveryHelper:GetEDiscoveryClientProperties", 10, "Client Properties from database {0}", clientPropsRequest);
                XMLHelper.ReadXml(clientPropsRequest, res);
                if (res != null && res.eDiscoveryClientProp != null && res.eDiscoveryClientProp.Count > 0 && res.eDiscoveryClientProp[0] != null && res.eDiscoveryClientProp[0].eDiscoveryClientInfo != null)
                {
                    if (detailedInfo == true)
                    {
                        if (res.eDiscoveryClientProp[0].eDiscoveryClientInfo?.inventoryDataSource?.seaDataSourceId > 0)
                        {
                            this.Upgrade(res.eDiscoveryClientProp[0].eDiscoveryClientInfo.inventoryDataSource.seaDataSourceId);
                        }

                        /*Remove the permissions defined on treenode. This permission is not yet supported on UI*/
                        if (res?.eDiscoveryClientProp[0]?.eDiscoveryClientInfo?.securityAssociations?.associations != null)
                        {
                            List<uint> defaultFields = new List<uint>() { 12 };
                            foreach (SecurityAssociationForEntity sa in res.eDiscoveryClientProp[0].eDiscoveryClientInfo.securityAssociations.associations)
                            {
                                // Each null-conditional step skips associations that lack
                                // properties or a category permission list, so those are left
                                // untouched.
                                sa?.properties?.categoryPermission?.categoriesPermissionList?.RemoveAll(x => defaultFields.Contains(x.permissionId));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logger.logException("EDiscoveryHelper:GetEDiscoveryClientProperties", e);

                SetStatus(HttpStatusCode.InternalServerError, (int)eDiscoveryError.generic, String.Format("Unexpected error : {0} at {1}", e.Message, e.StackTrace.Replace('\n', ' ').Remove(13)));
            }
            return res;
        }
        /// <summary>
        /// Uses the detailed path, so Upgrade and the permission filtering both run.
        /// </summary>
        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties(int clientId)
        {
            return GetEDiscoveryClientProperties(clientId, true);
        }

        /// <summary>
        /// Guarantees to callers that eDiscoveryClientProp[0].eDiscoveryClientInfo is not null.
        /// When it is missing, it throws instead of returning a response that has only the error
        /// status set.
        /// </summary>
        public GetEDiscoveryClientPropertiesResponse GetEDiscoveryClientProperties_wpr(int clientId, bool fullInfo = true)
        {
            GetEDiscoveryClientPropertiesResponse response = GetEDiscoveryClientProperties(clientId, fullInfo);
            if (response != null && response.eDiscoveryClientProp != null && response.eDiscoveryClientProp.Count > 0 && response.eDiscoveryClientProp[0] != null && response.eDiscoveryClientProp[0].eDiscoveryClientInfo != null)
            {
                return response;
            }
            throw new Exception("GetEDiscoveryClientPropertiesResponse or eDiscoveryClientProp.eDiscoveryClientInfo is null for the client:" + clientId);
        }

        public void OnCreateUserRaised(object sender, UserEventArgs args)
        {
            // Forwards to SubmitCreateUser with the same sender and arguments, and does nothing
            // when there are no subscribers.
            SubmitCreateUser?.Invoke(sender, args);
        }

        /// <summary>
        /// Acts only on file-system data sources with a positive id. It selects the non-empty
        /// values of the monitoring flag and of subclientid, and submits them with the access node
        /// client id stored on the data source. A duplicate property name makes ToDictionary throw,
        /// and this is logged.
        /// </summary>
        public void HandleFileMonitorProps(SEDataSource ds)
        {
            string methodName = "EDiscoveryHelper:HandleFileMonitorPropChanged";
            var lLogger = LogUtil.getLogger();
            try
            {
                if (ds.datasourceType == SEDSType.FILE_SYSTEM && ds?.datasourceId > 0)
                {

                    if (ds.properties?.Count > 0)
                    {
                        System.Collections.Generic.Dictionary<string, string> propDictionary = ds.properties.Where(p => (p.propertyName == PROPERTY_ENABLE_MONITORING || p.propertyName == "subclientid") && !String.IsNullOrEmpty(p.propertyValue)).ToDictionary(u => u.propertyName, u => u.propertyValue);


                        // Only two keys can be selected, so a count of 2 means the monitoring flag
                        // and the subclient id are both present.
                        if (propDictionary?.Count >= (2) && propDictionary.ContainsKey(PROPERTY_ENABLE_MONITORING))
                        {
                            propDictionary.TryGetValue(PROPERTY_ENABLE_MONITORING, out string enableMonitoringValue);
                            lLogger.DebugLvl(methodName, 5, "VALUE OF ENABLE_MONITORING: [" + enableMonitoringValue + "]");

                            DatasourceHandler handler = new DatasourceHandler();
                            // The access node id is read from the stored data source properties,
                            // not from the incoming ds.
                            string accessNodeClientId = handler.GetDataSourceProperty(ds.datasourceId, PROPERTY_ACCES_NODE_CLIENT_ID);

                            submitFileMonitoringParams(ds.datasourceId, propDictionary, accessNodeClientId);
                        }
                        else
                        {
                            lLogger.DebugLvl(methodName, 5, "There is no change in enable monitoring");
                        }
                    }
                    else
                    {
                        lLogger.DebugLvl(methodName, 2, "Invalid input to trigger sending workqueue for enble monitoring property value change");
                    }
                }
                else
                {
                    lLogger.DebugLvl(methodName, 2, "Invalid input to trigger sending workqueue for enble monitoring property value change");
                }

            }
            catch (Exception e)
            {
                lLogger.logException(methodName, e);
            }
        }

        /// <summary>
        /// Builds the same kind of dictionary that HandleFileMonitorProps submits, with monitoring
        /// set to "false" and DeleteDataSource set to "true" to signal the deletion. There is no
        /// try/catch here, so exceptions from the submission reach the caller.
        /// </summary>
        public void HandleFileMonitorPropsForDSDelete(int datasourceId, string subClientId, string accessNodeId)
        {
            string methodName = "EDiscoveryHelper:HandleFileMonitorPropsForDSDelete";
            LogUtil.getLogger().DebugLvl(methodName, 2, string.Format("Propogating File Monitoring params for datasource, [{0}]", datasourceId));
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("subclientid", subClientId);
            properties.Add(PROPERTY_ENABLE_MONITORING, "false");
            properties.Add("DeleteDataSource", "true");

            submitFileMonitoringParams(datasourceId, properties, accessNodeId);
        }
    }
}
