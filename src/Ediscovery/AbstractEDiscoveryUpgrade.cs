/*
 * Upgrades existing eDiscovery entities to a newer layout. GetUpgradeEntityType picks an
 * InventoryUpgrade or an FsDataSourceUpgrade, and the caller passes a data source id as the object
 * input to Upgrade. Each subclass's Upgrade runs _Upgrade under a static lock owned by that class
 * and turns any exception into a false result. Both subclasses first check a dmConf flag and then
 * a version string in the stored eDiscovery metadata ("5.1" for inventories, "1.0" for file system
 * data sources); a match sets the flag so later calls skip the metadata read. A file system
 * upgrade refuses to run until its inventory is at "5.1".
 */
using com.pelvevel.biz.sea;
using com.pelvevel.biz.sea.DCubeDataContract;
using DM2ContentIndexingMsg;
using static DM2WebDB.sea.dbSearchHandler;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Subclasses share the helper and the user id given at construction, and each overrides
    /// Upgrade with its own steps.
    /// </summary>
    public abstract class AbstractEDiscoveryUpgrade
    {         
        protected EdiscoveryHelper ediscoveryHelper;
        /// <summary>
        /// The handler, schema and data blending steps in both subclasses run only when this is
        /// above zero.
        /// </summary>
        protected int CurrentLoggedInUserId { get; private set; }
        public AbstractEDiscoveryUpgrade(EdiscoveryHelper helper, int currentLoggedInUserId)
        {
            this.ediscoveryHelper = helper;
            CurrentLoggedInUserId = currentLoggedInUserId;
        }

        /// <summary>
        /// The default does no work and reports success.
        /// </summary>
        public virtual bool Upgrade(object input)
        {           
            return true;
        }

        /// <summary>
        /// Returns null for any type other than INVENTORY and FS_DATASOURCE, so the caller must
        /// check the result before calling Upgrade.
        /// </summary>
        public static AbstractEDiscoveryUpgrade GetUpgradeEntityType(UpgradeEntityType type, EdiscoveryHelper helper, int userId)
        {
            switch(type)
            {
                case UpgradeEntityType.INVENTORY:
                    {
                        return new InventoryUpgrade(helper, userId);
                    }
                case UpgradeEntityType.FS_DATASOURCE:
                    {
                        return new FsDataSourceUpgrade(helper, userId);
                    }
            }

            return null;
        }
    }

    public class InventoryUpgrade : AbstractEDiscoveryUpgrade
    {
        /// <summary>
        /// Static, so every InventoryUpgrade instance waits on the same lock. FsDataSourceUpgrade
        /// has its own lock, so an inventory upgrade and a file system upgrade can run at the same
        /// time.
        /// </summary>
        private static readonly object lockObject = new object();

        public InventoryUpgrade(EdiscoveryHelper helper, int userId) : base(helper, userId) { }

        /// <summary>
        /// A null input makes input.ToString() throw before the lock is taken; the catch logs it
        /// and the method returns false.
        /// </summary>
        public override bool Upgrade(object input)
        {
            string func = "InventoryUpgrade:Upgrade";         
            bool retVal = false;
           
            try
            {
                LogUtil.getLogger().DebugLvl(func, 10, "Upgrading Inventory operation [" + input.ToString() + "].");
                lock (lockObject)
                {
                    retVal = _Upgrade(input);
                }
            }
            catch (Exception exp)
            {
                
                LogUtil.getLogger().logException(func, exp);
            }

            return retVal;
        }

        /// <summary>
        /// New Handlers addeded in this version, needs to be deleted if already exists while upgrading
        /// </summary>
        /// <returns></returns>
        private List<string> GetNewlyAddedHandlers()
        {
            // _Upgrade compares each handler already stored for the inventory against these names
            // by exact, case-sensitive string match.
            return new List<string> { "GetExchangeServers", "GetOneDriveServers" , "GetSharepointServers",
                "GetFileServers", "GetSQLServers", "GetGoogleDriveServers", "GetGmailServers", "GetExchangeServers", "GetOracleServers", "GetClientGroups", "GetCloudStorageServers" };
        }




        /// <summary>
        /// Returns true if inventory is already upgraded.
        /// </summary>
        /// <param name="datasourceId"></param>
        /// <returns></returns>
        private bool InventoryAlreadyUpdated(int datasourceId, ref ediscoveryMetadata inventoryData)
        {
            // Returns true either when dmConf already records the handler update or when the
            // stored metadata says "5.1". The ref argument is filled only on the second path, so
            // it stays null when the flag was already set.
            bool isAlreadyUpgraded = false;
            string func = "InventoryUpgrade:InventoryAlreadyUpdated";

            try
            {
                // The flag is checked first so that already upgraded inventories need no metadata
                // read.
                if (dmConf.InventoryUpdateHandlersDone(datasourceId)) 
                { 
                    isAlreadyUpgraded = true; 
                }
                else
                { 
                    inventoryData = ediscoveryHelper.GetDataSourceEdiscoveryProperty(datasourceId);
                    // If the helper returns null metadata, this access throws; the catch logs it
                    // and the method returns false, with inventoryData left null.
                    if (inventoryData.inventoryVersion == "5.1")
                    {
                        // Records the match so the next call takes the cheaper flag path.
                        dmConf.SetInventoryHandlersUpdated(datasourceId, true);
                        isAlreadyUpgraded = true;
                    }
                }

                //Inventory already upgraded
                if (isAlreadyUpgraded)
                {
                    LogUtil.getLogger().DebugLvl(func, 5, "Inventory already updated [" + datasourceId.ToString() + "].");
                }

            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(func, exp);
            }

            return isAlreadyUpgraded;
        }

        
        /// <summary>
        /// Walks the inventory's associated data sources and picks a field list for each: LDAP
        /// fields for Google identities, client or user fields by provider type. Non-identity
        /// sources get a schema update; every chosen source gets its field list and version "5.1"
        /// saved locally and at the index server. The method stops and returns false at the first
        /// failure, so sources handled before it stay updated. Last, it sends one schema for the
        /// inventory itself that combines all four field sets.
        /// </summary>
        private bool UpgradeInventorySchemaAndConfig(int inventoryDsId, ediscoveryMetadata inventoryMetaData)
        {
            DM2ContentIndexingMsg.ManageSchemaReq schemaReq = null;


            List<DM2ContentIndexingMsg.CVSchemaField> clientFields = ediscoveryHelper.GetClientFields();
            List<DM2ContentIndexingMsg.CVSchemaField> usesFields = ediscoveryHelper.GetUsersFields();
            List<DM2ContentIndexingMsg.CVSchemaField> ldapFields = ediscoveryHelper.GetLDAPFields();
            foreach (EdiscoveryDatasource e in inventoryMetaData.associatedDatasource)
            {
                // A source with no provider type that is not a Google identity gets no schema or
                // metadata change at all.
                if (e.dsDataProviderType != null || e.type == CvEntitiesMsg.EntityType.GOOGLE_IDENTITY)
                {
                    List<DM2ContentIndexingMsg.CVSchemaField> fieldlist = null;
                    // The Google identity case is tested first because such a source may have a
                    // null provider type, which the Equals calls below would dereference.
                    if(e.type == CvEntitiesMsg.EntityType.GOOGLE_IDENTITY)
                    {
                        fieldlist = ldapFields;
                    }
                    else
                    {
                        // A provider type other than clients or users is skipped.
                        if (e.dsDataProviderType.Equals("EDiscovery_Clients")) { fieldlist = clientFields; }
                        else if (e.dsDataProviderType.Equals("EDiscovery_Users")) { fieldlist = usesFields; }
                        else { continue; }
                    }

                    //Update the schema only for non-ldap datasoures as they are being directly getting indexed from the same inventory
                    if(e.type != CvEntitiesMsg.EntityType.GOOGLE_IDENTITY)
                    {
                        //Datasource source
                        schemaReq = new ManageSchemaReq { datasourceId = e.datasourceId, schema = new CVSchema { schemaFields = fieldlist, 
                            dynSchemaFields = new List<CVSchemaField>() { new CVSchemaField() { fieldName = "*_sort", type = "lowercase", multiValued = false, indexed = false, stored = false, docValues = true } } } };


                       
                        // The helper signals failure with a negative return value.
                        if (ediscoveryHelper.UpdateSchema(schemaReq) < 0) 
                        {
                            LogUtil.getLogger().DebugLvl("InventoryUpgrade:UpgradeInventorySchema", 1,
                                String.Format("Failed to update schema for data source {0}", e.datasourceId));
                            return false;
                        }
                    }

                    //Update ediscovery metadata
                    ediscoveryMetadata edm = ediscoveryHelper.GetDataSourceEdiscoveryProperty(e.datasourceId);
                    StringBuilder finalString = new StringBuilder();
                    // The field list is stored as a comma-joined string with a trailing comma,
                    // e.g. fields "a" and "b" give "a,b,".
                    fieldlist.ForEach(item => finalString.Append(item.fieldName + ","));
                    edm.fieldList = finalString.ToString();
                    // This is the same value that InventoryAlreadyUpdated checks, here written for
                    // the associated source's own id.
                    edm.inventoryVersion = "5.1"; //inventory version for 10.0-r1 release

                    if (!ediscoveryHelper.UpdateInventoryMetadata(e.datasourceId, edm))
                    {
                        LogUtil.getLogger().DebugLvl("InventoryUpgrade:UpgradeInventorySchema", 1,
                            String.Format("Failed to update ediscovery metada for data source {0}", e.datasourceId));
                        return false;
                    }


                    // Runs only after the local metadata save succeeded, so a failure here leaves
                    // the local copy already marked "5.1".
                    if (!ediscoveryHelper.updateEdiscoveryMetaDataAtSeaServer(e.datasourceId, edm))
                    {
                        LogUtil.getLogger().DebugLvl("InventoryUpgrade:UpgradeInventorySchema", 1,
                            String.Format("Failed to update ediscovery metada for data source {0} at index server with cloud id {1}", e.datasourceId, edm.cloudId));
                        return false;
                    }
                }
            }
            //Inventory
            schemaReq = new ManageSchemaReq { datasourceId = inventoryDsId, schema = new CVSchema { schemaFields = clientFields } };
            // The schema's field list is the same object that GetClientFields returned, so these
            // AddRange calls extend that list in place. The per-source loop above has already
            // finished using it.
            schemaReq.schema.schemaFields.AddRange(usesFields);
            schemaReq.schema.schemaFields.AddRange(ldapFields);
            schemaReq.schema.schemaFields.AddRange(ediscoveryHelper.GetInventoryFields());

            // The inventory gets the same dynamic "*_sort" field rule as each per-source schema.
            schemaReq.schema.dynSchemaFields = new List<CVSchemaField>() { new CVSchemaField() { fieldName = "*_sort", type = "lowercase", multiValued = false, indexed = false, stored = false, docValues = true } };
            if (ediscoveryHelper.UpdateSchema(schemaReq) < 0) {
                LogUtil.getLogger().DebugLvl("InventoryUpgrade:UpgradeInventorySchema", 1, 
                    String.Format("Failed to update schema for data source {0}", inventoryDsId));
                return false;
            }

            return true;
        }
      


        /// <summary>
        /// Steps run in this order: skip if already upgraded, load the data source, delete old
        /// copies of the new handlers, recreate them, update schemas and metadata, then set the
        /// version and the flag. With a user id of zero or less, nothing after the data source
        /// lookup runs and the result is false.
        /// </summary>
        private bool _Upgrade(object input)
        {
            List<string> newHandlers;
            string func = "InventoryUpgrade:_Upgrade";
            bool retVal = false;
            //Upgrade inventory schema for 10.0-r1+ build version 
            try
            {
                // Accepts a boxed int or a numeric string. A null input converts to 0.
                int datasourceId = Convert.ToInt32(input);
                ediscoveryMetadata existingMetadata = null;


                // Besides deciding the skip, this call loads the inventory metadata into
                // existingMetadata for the later steps.
                if (InventoryAlreadyUpdated(datasourceId, ref existingMetadata)) { return true; } //skip already upgraded inventories

                var ds = ediscoveryHelper.GetDatasourceInfo(datasourceId); //inventory ds
                // A missing data source is raised as an exception so the catch below logs it and
                // returns false.
                if(ds == null)
                {
                    throw new Exception(String.Format("Datasource doesnt exist [{0}]", datasourceId));
                }

                if(CurrentLoggedInUserId > 0)
                {
                    SearchHandlerInfoResp respFromDb = new SearchHandler().GetHandlers(CurrentLoggedInUserId, datasourceId, 0, 0, 0, 0, 0);
                    newHandlers = GetNewlyAddedHandlers();
                    if (respFromDb != null)
                    {
                        respFromDb.handlerInfos?.ForEach(existingHandler =>
                        {
                            // Find returns null when no name matches, so only handlers whose names
                            // are on the new list are deleted.
                            if(newHandlers.Find(x => x == existingHandler.handlerName) != null) //deleting handler if its already exists
                            {
                                new SearchHandler().DeleteSESearchView(CurrentLoggedInUserId, SESearchViewStatusTypes.SEVIEWTYPE_DBSTATUS_DELETED_BY_USER, existingHandler.handlerId);
                            }
                        });
                    }

                    // Runs after the deletions, so each new handler name exists once afterwards.
                    ediscoveryHelper.CreateHandlers(datasourceId, ds.dataSourceName);

                    // On failure neither the version nor the flag is set, so a later call repeats
                    // every step, including handler deletion and creation.
                    if(!UpgradeInventorySchemaAndConfig(datasourceId, existingMetadata))
                    {
                        return false;

                    }

                    // set inventory to upgraded here
                    if (existingMetadata != null)
                    {
                        // The schema step versioned only the associated sources; this marks the
                        // inventory itself so InventoryAlreadyUpdated skips it next time.
                        existingMetadata.inventoryVersion = "5.1";
                        LogUtil.getLogger().DebugLvl(func, 1, String.Format("Updating Inventory [{0}] to version {1}.", datasourceId, "5.1"));
                        if (!ediscoveryHelper.UpdateInventoryMetadata(datasourceId, existingMetadata))
                        {
                            LogUtil.getLogger().DebugLvl(func, 1, String.Format("Failed to update Inventory [{0}] metadata.", datasourceId));
                            return false;
                        }
                        // The flag is set only after the metadata save succeeds. When
                        // existingMetadata is null this whole block is skipped and the method
                        // still returns true.
                        dmConf.SetInventoryHandlersUpdated(datasourceId, true);
                    }

                    retVal = true;
                }               
            }
            catch (Exception exp)
            {                
                LogUtil.getLogger().logException(func, exp);
            }

            return retVal;
        }
    }


    public class FsDataSourceUpgrade : AbstractEDiscoveryUpgrade
    {
        /// <summary>
        /// Used only to read the "crawltype" and "lookupparams" properties of the data source being
        /// upgraded.
        /// </summary>
        private readonly DatasourceHandler dsHandler = new DatasourceHandler();
        /// <summary>
        /// Static, so every FsDataSourceUpgrade instance serializes on it, separately from the
        /// inventory lock.
        /// </summary>
        private static readonly object lockObject = new object();

        public FsDataSourceUpgrade(EdiscoveryHelper helper, int userId) : base(helper, userId)
        {            
        }

        /// <summary>
        /// Follows the same flag-then-metadata pattern as the inventory check, with version "1.0".
        /// Null metadata is read as version "0", so it counts as not upgraded rather than throwing.
        /// The ref argument is filled only when the flag is not yet set.
        /// </summary>
        private bool FSDatasourceAlreadyUpdated(int datasourceId, ref ediscoveryMetadata ediscMetaData)
        {
            bool isAlreadyUpgraded = false;

            string func = "FsDataSourceUpgrade:FSDatasourceAlreadyUpdated";
            try
            {
                if (dmConf.IsEdiscoveryDatasourceUpgraded(datasourceId)) 
                { 
                    isAlreadyUpgraded = true; 
                }
                else
                {
                    ediscMetaData = ediscoveryHelper.GetDataSourceEdiscoveryProperty(datasourceId);
                    if ((ediscMetaData?.inventoryVersion ?? "0") == "1.0")
                    {
                        dmConf.SetEdiscoveryDatasourceUpgraded(datasourceId, true);
                        isAlreadyUpgraded = true;
                    }
                }

                if (isAlreadyUpgraded)
                {
                    LogUtil.getLogger().DebugLvl(func, 1, String.Format("FS Datasource already updated [{0}].", datasourceId));
                }

            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(func, exp);
            }

            return isAlreadyUpgraded;
        }

        public override bool Upgrade(object input)
        {
            string func = "FsDataSourceUpgrade:Upgrade";          
            bool retVal = false;
            try
            {
                LogUtil.getLogger().DebugLvl(func, 1, String.Format("Upgrading File sytem datasource operation [{0}].", input));

                lock (lockObject)
                {
                    // _Upgrade catches its own exceptions, so this outer catch mainly covers the
                    // logging call.
                    retVal = _Upgrade(input);
                }
            }
            catch (Exception exp)
            {                
                LogUtil.getLogger().logException(func, exp);
            }

            return retVal;
        }

        /// <summary>
        /// Non-file data sources return true untouched. For file sources, _Upgrade finds the
        /// inventory named in the lookup parameters and requires it to be at "5.1". It then
        /// rewrites the data blending config from that inventory's lookup parameters and stores
        /// version "1.0" plus the dmConf flag. Every failure is thrown and converted to false by
        /// the catch.
        /// </summary>
        private bool _Upgrade(object input)
        {
            string func = "FsDataSourceUpgrade:_Upgrade";
            bool retVal = false;

            try
            {
                // A null input converts to 0, which reaches GetDatasourceInfo as id 0.
                int datasourceId = Convert.ToInt32(input);

                var ds = ediscoveryHelper.GetDatasourceInfo(datasourceId);
                if (ds == null)
                {
                    throw new Exception(String.Format("Datasource doesnt exist [{0}]", datasourceId));
                }

                // Types other than DSFILE report success, so a caller treats them as done without
                // any version being written.
                if (ds.dataSourceType != SEDSType.DSFILE)
                {
                    LogUtil.getLogger().DebugLvl(func, 1, String.Format("Upgrade not required for data source with type [{0}]", ds.dataSourceType));
                    return true;
                }

                ediscoveryMetadata existingMetadata = null;
                if (FSDatasourceAlreadyUpdated(datasourceId, ref existingMetadata)) { return true; } //skip already upgraded inventories

                if (CurrentLoggedInUserId > 0)
                {
                    var dsProps = dsHandler.GetDataSourceProperties(ds.dataSourceId, 
                        new List<string> { "crawltype", "lookupparams" });

                    // A missing property leaves its variable null, which the test below treats as
                    // nothing to upgrade.
                    dsProps.TryGetValue("lookupparams", out string lookupParams);
                    dsProps.TryGetValue("crawltype", out string crawlType);

                    // If lookupparams is empty or crawltype does not parse as a DCubeCrawlType
                    // name (case-insensitive), no change is made and the method returns false
                    // without an error.
                    if (!String.IsNullOrEmpty(lookupParams) && System.Enum.TryParse(crawlType, true, out DCubeCrawlType dscrawlType))
                    {                       
                        // The inventory id is the integer "value" of the first object in the
                        // lookupparams JSON array; e.g. [{"value":12}] gives 12. An array with no
                        // objects makes FirstOrDefault return null, the Value call throws, and the
                        // method returns false.
                        int inv = ((JArray)JToken.Parse(lookupParams)).Children<JObject>()
                                .FirstOrDefault().Value<int>("value");

                        // Missing inventory metadata counts as version "0", so it fails this check
                        // too.
                        if((ediscoveryHelper.GetDataSourceEdiscoveryProperty(inv)?.inventoryVersion ?? "0") != "5.1")
                        {
                            throw new Exception(String.Format("Inventory [{0}] needs to be upgraded to version [{1}]", inv, "5.1"));
                        }

                        
                        // The hierarchical lookup notation is built from the inventory id and the
                        // parsed crawl type, and is then handed to the data blending update.
                        string lookupParamsHierNotation = ediscoveryHelper.GetLookUpParams(inv, true, dscrawlType);
                        if (ediscoveryHelper.UpdateDataBlendingConfigForDS(CurrentLoggedInUserId, ds, lookupParamsHierNotation))
                        {
                            if (existingMetadata != null)
                            {
                                existingMetadata.inventoryVersion = "1.0"; //inventory version for 10.0-r1 release
                            }
                            else
                            {
                                // With no stored metadata, the saved record carries only the
                                // version field.
                                existingMetadata = new ediscoveryMetadata { inventoryVersion = "1.0" };
                            }
                            
                            LogUtil.getLogger().DebugLvl(func, 1, String.Format("Upgrading FS data source [{0}] to version {1}.", datasourceId, "1.0"));
                            if (!ediscoveryHelper.UpdateInventoryMetadata(datasourceId, existingMetadata))
                            {
                                throw new Exception(String.Format("Failed to update data source [{0}] metadata.", datasourceId));
                            }
                            // Set after the metadata save, so both markers
                            // FSDatasourceAlreadyUpdated checks now agree.
                            dmConf.SetEdiscoveryDatasourceUpgraded(datasourceId, true);
                            retVal = true;
                        }
                        else
                        {
                            throw new Exception(String.Format("Failed to upgrade data source with id [{0}]", ds.dataSourceId));
                        }
                    }
                }
                else
                {
                    // A user id of zero or less is thrown as an error here, whereas the inventory
                    // upgrade just returns false.
                    throw new Exception(String.Format("Invalid user id [{0}] provided", CurrentLoggedInUserId));
                }
               
            }
            catch (Exception exp)
            {
                LogUtil.getLogger().logException(func, exp);
            }

            return retVal;
        }
    }
}
