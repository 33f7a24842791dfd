/*
 * Specializes the action-log indexing parser for live data. LiveDataActionLogParser finds
 * content-indexing servers for its subclient, first through the data-source lookup and then
 * through SearchImpl if that yields null. It keeps object GUIDs unchanged and adds no GUID
 * attributes. OneDriveLiveDataActionLogParser runs the base add-item attributes first, then
 * appends node id, node name, owner address and a combined custodian string taken from cloud-app
 * metadata.
 */
using System.Collections.Generic;

using DBManaged.QueryManager;
using DataBaseUtil;
using DataBaseBase;
using core;
using Newtonsoft.Json;
using com.pelvevel.biz.common;
using CVManagedLoggerCore;


namespace com.pelvevel.biz.search
{
    public class LiveDataActionLogParser : ActionLogFileParser
    {
        /// <summary>
        /// The base gets client id 0 and a null path. The apId is also kept in subclientId, which
        /// GetCiServers uses for both lookups.
        /// </summary>
        public LiveDataActionLogParser(int apId) : base(apId, 0, null) { subclientId = apId; }

        protected override List<DM2ContentIndexingMsg.CIServer> GetCiServers()
        {
            var ciServerList = DataSourceImpl.GetDataSourceBySubClient(subclientId);
                
               // A null result from the data-source lookup falls back to the search-side CI server
               // query for the same subclient.
               if (ciServerList == null)
	       {
           	  ciServerList = SearchImpl.GetCIServer(subclientId, 0, null);
	       }
            return ciServerList;
        }

        protected override string GetUniqueGUIDForObject(string objGuid)
        {
            return objGuid;
        }

        /// <summary>
        /// The empty body means no GUID attributes are written for live-data items.
        /// </summary>
        public override void SetGUIDAttributes(ref IndexingMsg.IdxItem idxItem, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
            return;
        }
    }
    public class OneDriveLiveDataActionLogParser : LiveDataActionLogParser
    {

        public OneDriveLiveDataActionLogParser(int apId) : base(apId) { }

        public override void SetGUIDAttributes(ref IndexingMsg.IdxItem idxItem, ref List<AppMsg.NameValueMap> nameValueMaps)
        {
        }
        /// <summary>
        /// For mailbox name N and address S, CUSTODIAN becomes "N(S)". An address alone gives
        /// "(S)", a name alone gives "N", and neither adds no CUSTODIAN. APP_SPECIFIC_OWNER_NAME is
        /// added only when an address is set.
        /// </summary>
        public override void SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps, ref int datatype, bool bSetStatus)
        {
            // The base attributes are added first, so the cloud-app attributes below are appended
            // after them.
            base.SetAttributesForAddItem(idxitem, ref nameValueMaps, ref datatype, bSetStatus);
            if (idxitem.ismetaDataSet && idxitem.metaData.iscloudAppsV2DataSet)
            {
                IdxMetadataMsg.CloudAppsV2 cloudAppData = idxitem.metaData.cloudAppsV2Data;
                if (cloudAppData.iscloudAppsV2NodeIdSet)
                {
                    AddNameValue(ref nameValueMaps, "APP_SPECIFIC_NODE_ID", cloudAppData.cloudAppsV2NodeId);
                }
                if (cloudAppData.iscloudAppsV2NodeNameSet)
                {
                    AddNameValue(ref nameValueMaps, "APP_SPECIFIC_NODE_NAME", cloudAppData.cloudAppsV2NodeName);
                }
                if (cloudAppData.ismbxInfoSet) {
                    string ownerInfo = "";
                    if (cloudAppData.mbxInfo.isnameSet) {
                        ownerInfo += cloudAppData.mbxInfo.name;
                    }
                    if (cloudAppData.mbxInfo.issmtpAddressSet) {
                        ownerInfo += "(";
                        ownerInfo += cloudAppData.mbxInfo.smtpAddress;
                        ownerInfo += ")";
                        AddNameValue(ref nameValueMaps, "APP_SPECIFIC_OWNER_NAME", cloudAppData.mbxInfo.smtpAddress);
                    }
                    if (ownerInfo.Length > 0) {                    
                        AddNameValue(ref nameValueMaps, "CUSTODIAN", ownerInfo);
                    }

                }
            }
        }
    }
}
