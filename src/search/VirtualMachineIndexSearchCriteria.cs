/*
 * Search criteria for the VM central index: it selects the VMIndexCentral query layer and names
 * VM_UUID as the routing field for cloud and Kubernetes cores. Before items are written, it gives
 * each item a CV_TURBO_GUID_KEY built from the request's routing key and the item's version guid.
 * Inserts force versionFlag to 0 before delegating to the base, while updates delegate unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Pelvevel.InfoRetrieval;
using DM2WebLib;
using DM2ContentIndexingMsg;
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.search
{
    public class VirtualMachineIndexSearchCriteria : CentralIndexSearchCriteriaCloud
    {
        protected string filteredBrowseParent;

        public VirtualMachineIndexSearchCriteria(int apid, List<CIServer> listOfCIServer)
            : base(apid, listOfCIServer)
        {
            //No need to query Qlayer for DaysToKeepOldAdded or DaysToKeepDeletedFile as this will be always backup job
            needSafetyCheckForDataAging = false;
        }

        /// <summary>
        /// Leaves needSafetyCheckForDataAging at whatever the base constructor sets, unlike the
        /// apid constructor.
        /// </summary>
        public VirtualMachineIndexSearchCriteria() : base()
        {}

        protected internal override QueryLayerType GetQueryLayerType() => QueryLayerType.VMIndexCentral;

        /// <summary>
        /// Any other core type gets a null routing key.
        /// </summary>
        protected override string GetRoutingKey(IndexCoreType coreType)
        {
            string routingKey = null;
            if (coreType == IndexCoreType.CINDEXCENTRAL_CLOUD || coreType == IndexCoreType.CINDEXCENTRAL_KUBERNETES)
            {
                routingKey = "VM_UUID";
            }

            return routingKey;
        }

        protected override void SetRoutingKey(AppMsg.CVCentralIndexItemReq req)
        {
            // There are three cases: a routing key with items tags every item; items without a key
            // throw; and a null or empty item list is only logged.
            if (!string.IsNullOrWhiteSpace(req?.indexingOptions?.routingKey) && req?.indexItems?.Count > 0)
            {
                // Up to five items are processed at once; an exception thrown for any item
                // surfaces from Parallel.ForEach wrapped in an AggregateException.
                Parallel.ForEach(req.indexItems, new ParallelOptions { MaxDegreeOfParallelism = 5 }, (item) =>
                {
                    // Creates the property containers when they are missing, so the Add below
                    // never hits a null list.
                    item.customProperties = item.customProperties ?? new NameValueMaps();
                    item.customProperties.nameValues = item.customProperties.nameValues ?? new List<AppMsg.NameValueMap>();
                    string turboKey = null;
                    string routingKey = req.indexingOptions.routingKey;
                    // Prefers the item's versionGuid and falls back to its CV_TURBO_GUID property,
                    // which the parser writes from fileTurboGuid.
                    string versionGuid = string.IsNullOrEmpty(item.versionGuid) ? CentralIndexHelper.getProp(item, "CV_TURBO_GUID") : item.versionGuid;


                    if (!string.IsNullOrEmpty(routingKey) && !string.IsNullOrEmpty(versionGuid))
                    {
                        // With routing key "u1" and version guid "g1", the key is "u1!g1".
                        turboKey = routingKey + "!" + versionGuid;
                    }

                    if (!string.IsNullOrEmpty(turboKey))
                    {
                        item.customProperties.nameValues.Add(new NameValueMap() { name = "CV_TURBO_GUID_KEY", value = turboKey });
                    }
                    else
                    {
                        // A single item with neither a versionGuid nor a CV_TURBO_GUID fails the
                        // whole request.
                        throw new Exception("Version guid is missing");
                    }
                });
            }
            else if (req?.indexItems?.Count > 0)
            {
                // If backup's Case, then raise exception, else log below info
                throw new Exception("Routing key not specified");
            }
            else 
            {
                // Reached when indexItems is null or empty, whatever the routing key.
                GlobalInitializer.getLogger().DebugLvl("VirtualMachineIndexSearchCriteria:SetRoutingKey", 10, "No items present, must be commit.");
            }
            
        }

        public override void InsertNewItems(CVCentralIndexItemReq req, bool skipNonBackupMetadata, bool logQuery = true, Dictionary<string, string> extraParams = null)
        {
            // some backups were failing with error 'The index service could not process mutually exclusive versioning flags.'
            // Irrespective of whatever version flag is sent, setting it to 0 fixes this.
            req.indexingOptions.versionFlag = 0;
            base.InsertNewItems(req, skipNonBackupMetadata, logQuery, extraParams);
        }

        public override void UpdateIndex(CVCentralIndexItemReq req, bool logQuery = true)
        {
            // Unlike InsertNewItems, this does not reset versionFlag.
            base.UpdateIndex(req, logQuery);
        }

        protected override bool IsAtomicUpdateForInsert() =>  false;
    }
}
