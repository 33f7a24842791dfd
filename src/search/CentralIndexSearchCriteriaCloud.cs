/*
 * Routes cloud index insertions by target core. In cloud mode, NFS and version cores get a
 * composite routing key on each item before the base insert, and versioned items bound for the
 * main cloud core are written twice: first to the version core, then, with the key properties
 * stripped, to the main core. If the second write fails after the first succeeded, the
 * version-core copies are deleted by key and the exception is rethrown. The request is changed in
 * place along the way, and RepickServers switches the shared server selection to whichever core
 * comes next.
 */
namespace com.pelvevel.biz.search
{
    using AppMsg;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Pelvevel.InfoRetrieval;
    using global::com.pelvevel.biz.legacy;
    using DM2ContentIndexingMsg;
    using DM2WebLib.Utils;
    using SecondarySolr;

    public partial class CentralIndexSearchCriteriaCloud : CentralIndexSearchCriteria
    {
        public CentralIndexSearchCriteriaCloud (int apid, List<CIServer> listOfCIServer) : base (apid, listOfCIServer, false) { }
        public CentralIndexSearchCriteriaCloud() { }

        /// <summary>
        /// Outside cloud mode all work goes to the base insert.
        /// </summary>
        public override void InsertNewItems(CVCentralIndexItemReq req, bool skipNonBackupMetadata, bool logQuery = true, Dictionary<string, string> extraParams = null)
        {
            if (IsCloudMode)
            {
                InsertNewItemsInCloud(req, skipNonBackupMetadata, logQuery, extraParams);
            }
            else
            {
                base.InsertNewItems(req, skipNonBackupMetadata, logQuery, extraParams);
            }
        }

        /// <summary>
        /// A request without indexing options inserts nothing. A versioned request for the main
        /// cloud core takes the two-step path; all other combinations use the base insert.
        /// </summary>
        protected void InsertNewItemsInCloud(CVCentralIndexItemReq req, bool skipNonBackupMetadata, bool logQuery = true, Dictionary<string, string> extraParams = null)
        {
            if (req?.indexingOptions != null)
            {
                if (req.indexingOptions.coreType == IndexCoreType.CiCoreServiceCloudNfs || req.indexingOptions.coreType == IndexCoreType.CiCoreServiceCloudVersion)
                {
                    SetRoutingKey(req);
                    base.InsertNewItems(req, skipNonBackupMetadata, logQuery, extraParams);
                }
                else if (req.indexingOptions.coreType == IndexCoreType.CiCoreServiceCloud && req.indexingOptions.versionFlag == VersionFlags.VERSION)
                {
                    InsertNewItemsToLatestWithVersion(req, skipNonBackupMetadata, logQuery, extraParams);
                }
                else
                {
                    base.InsertNewItems(req, skipNonBackupMetadata, logQuery, extraParams);
                }
            }
        }

        protected void InsertNewItemsToLatestWithVersion(CVCentralIndexItemReq req, bool skipNonBackupMetadata, bool logQuery, Dictionary<string, string> extraParams = null)
        {
            var turboInsert = false;
            var versionUniqueKeys = new List<string>();
            try
            {
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteriaCloud:InsertNewItemsToLatestWithVersion", GlobalVars.LOG_LEVEL_5, "Inserting items to version first");

                // Clearing the version flag and switching to the version core makes the nested
                // InsertNewItems call take the routing-key branch of InsertNewItemsInCloud instead
                // of coming back here.
                req.indexingOptions.versionFlag = VersionFlags.NON_VERSION;
                req.indexingOptions.coreType = IndexCoreType.CiCoreServiceCloudVersion;
                RepickServers(req.indexingOptions.coreType);
                InsertNewItems(req, skipNonBackupMetadata, logQuery, extraParams);
                // From here on, a failure leaves version-core rows that must be purged.
                turboInsert = true;

                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteriaCloud:InsertNewItemsToLatestWithVersion", GlobalVars.LOG_LEVEL_5, "Inserting items to version core succeeded. Inserting into latest core now...");
                // Collects the routing keys SetRoutingKey added, so the version rows can be found
                // again, and removes them so the main-core insert does not carry them.
                req?.indexItems?.ForEach(item => {
                    var props = item?.customProperties?.nameValues;
                    if (props != null)
                    {
                        versionUniqueKeys.AddRange(props.FindAll(prop => prop.name == "CV_TURBO_GUID_KEY").Select(prop => prop.value).ToList());
                        props.RemoveAll(prop => prop.name == "CV_TURBO_GUID_KEY");
                    }
                });

                // With the flag already cleared, this nested call goes to the base insert for the
                // main cloud core.
                req.indexingOptions.coreType = IndexCoreType.CiCoreServiceCloud;
                RepickServers(req.indexingOptions.coreType);
                InsertNewItems(req, skipNonBackupMetadata, logQuery, extraParams);
                turboInsert = false;
                
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteriaCloud:InsertNewItemsToLatestWithVersion", GlobalVars.LOG_LEVEL_5, "Inserting items to latest core succeeded");
            }
            catch (Exception ex)
            {
                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteriaCloud:InsertNewItemsToLatestWithVersion", GlobalVars.LOG_LEVEL_1, "Exception in inserting new items to NFS core " + ex.Message);
                GlobalInitializer.getLogger().logException("CentralIndexSearchCriteriaCloud:InsertNewItemsToLatestWithVersion", ex);

                // Only a failure after the version insert succeeded triggers the purge; the
                // exception is rethrown either way.
                if(turboInsert)
                {
                    GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteriaCloud:InsertNewItemsToLatestWithVersion", GlobalVars.LOG_LEVEL_5, "Inserting items to version core succeeded but insert to latest failed. So deleting items from version core");
                    PurgeItemsFromVersion(versionUniqueKeys);
                }

                throw;
            }
        }

       /// <summary>
       /// Deletes version-core rows whose CV_TURBO_GUID_KEY matches any given key, in one OR query.
       /// An empty or null list deletes nothing but still logs success. Server selection is left on
       /// the version core.
       /// </summary>
       protected void PurgeItemsFromVersion(List<string> versionKeys)
        {
            if (versionKeys?.Count > 0)
            {
                RepickServers(IndexCoreType.CiCoreServiceCloudVersion);
                SubmitDeleteQuery(QueryLayer.BuildQuery("CV_TURBO_GUID_KEY", versionKeys, QueryOperator.OR), true);
            }
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteriaCloud:PurgeItemsFromVersion", GlobalVars.LOG_LEVEL_5, "Deleteing items from version core succeeded");
        }

        // Objects route by content id unless a subclass names another field for the core.
        protected virtual string GetRoutingKey(IndexCoreType coreType) => "CONTENTID";

        /// <summary>
        /// Adds CV_TURBO_GUID_KEY as the object key and version key joined by '!', e.g. guid g1 and
        /// version guid v7 give g1!v7. The object key comes from the field GetRoutingKey names
        /// (PARENT_GUID or CONTENTID, item field first, custom property second); any other field
        /// name, or a missing part, gives no key. Up to five items run in parallel, each touching
        /// only its own properties.
        /// </summary>
        protected virtual void SetRoutingKey(CVCentralIndexItemReq req) {
            var routingKeyField = GetRoutingKey(req.indexingOptions.coreType);
            GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteriaCloud:SetRoutingKey", GlobalVars.LOG_LEVEL_5, $"Setting Routing parameter as {routingKeyField} for core type:{req.indexingOptions.coreType}");
            if (req?.indexItems?.Count > 0)
            {
                Parallel.ForEach(req.indexItems, new ParallelOptions() { MaxDegreeOfParallelism = 5 }, (item) =>
                {
                    item.customProperties = item.customProperties ?? new AppMsg.NameValueMaps();
                    item.customProperties.nameValues = item.customProperties.nameValues ?? new List<AppMsg.NameValueMap>();

                    string routingKeyValue = null;
                    var objectRoutingKeyValue = routingKeyField == "PARENT_GUID" ? (!string.IsNullOrEmpty(item.parentGuid) ? item.parentGuid : DM2WebLib.CentralIndexHelper.getProp(item, "PARENT_GUID")) :
                                            routingKeyField == "CONTENTID" ? (!string.IsNullOrEmpty(item.guid) ? item.guid : DM2WebLib.CentralIndexHelper.getProp(item, "CONTENTID")) :
                                            null;
                    var versionRoutingKeyValue = !string.IsNullOrEmpty(item.versionGuid) ? item.versionGuid : DM2WebLib.CentralIndexHelper.getProp(item, "CV_TURBO_GUID");
                    if (!string.IsNullOrEmpty(objectRoutingKeyValue) && !string.IsNullOrEmpty(versionRoutingKeyValue))
                    {
                        routingKeyValue = $"{objectRoutingKeyValue}!{versionRoutingKeyValue}";
                    }

                    if (!string.IsNullOrEmpty(routingKeyValue))
                    {
                        item.customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CV_TURBO_GUID_KEY", value = routingKeyValue });
                    }
                });
            }
        }

        public override void SubmitTransaction(CVCentralIndexItemReq req)
        {
            // Only NFS-core transactions get routing keys before the base submit.
            if(req.indexingOptions.coreType == IndexCoreType.CiCoreServiceCloudNfs)
            {
                SetRoutingKey(req);
            }

            base.SubmitTransaction(req);
        }
    }
}
