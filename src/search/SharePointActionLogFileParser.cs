/*
 * Converts SharePoint index items into name-value attribute lists and central index records.
 * SetAttributesFromMetadata maps each set SharePoint metadata field to a named attribute, then
 * adds the XML-encoded metadata and backup-time stamps. SetGUIDAttributes needs a sharding GUID to
 * build CONTENTID and throws without one. ConvertGResultItems first stores commcell, job,
 * backupset, app, view and component values in fields of the parser instance. It then rebuilds
 * each search result into an IdxItem with FormIdxItemFromGResult and fills a central item through
 * SetAttributesForAddItem. Because those fields are shared, each call overwrites the values left
 * by the one before.
 */
using AppMsg;
using App_IdxItemAttributesExtraProps;
using CVManagedLoggerCore;
using core;
using DBManaged.metadata.operation;
using DBManaged.QueryManager;
using DBManaged;
using DataBaseBase;
using DataBaseUtil;
using DM2ContentIndexingMsg;
using IdxMetadataMsg;
using IndexingMsg;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using BKServices;
using CommonUtilityDataManagedUS;
using NameValueMap = AppMsg.NameValueMap;

namespace com.pelvevel.biz.search
{
    public class SharePointActionLogFileParser : ActionLogFileParser
    {

        /// <summary>
        /// Returns false, which turns off afile-info command processing in the base parser for
        /// SharePoint.
        /// </summary>
        protected override bool ProcessAfileInfoCmd
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true, so the base parser indexes directory sizes for SharePoint items.
        /// </summary>
        protected override bool ShouldIndexDirectorySize
        {
            get
            {
                return true;
            }
        }

        public SharePointActionLogFileParser(int apid, int clientId, string filepath, string destinationPath)
            : base(apid, clientId, filepath, destinationPath)
        {
        }

        /// <summary>
        /// Returns false, so a change of operation is not exempt from a commit.
        /// </summary>
        protected override bool NoCommitOnOperationChange
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The CI state is always the success-edge constant. METADATA is added only when metaData
        /// is non-null. CISTATE, BACKUPTIME, DATE_ADDED and DATE_DELETED are always added, and
        /// fsItem is read without a null check.
        /// </summary>
        public override void SetAttributesFromMetadata(ref IdxItem idxitem, ref List<NameValueMap> nameValueMaps)
        {
            string fileindexStatus = Constants.CI_STATE_SUCCESS_EDGE;
            string metadataxmlStr;
            long backupTime;

            // Without metadata, only the state and time attributes at the end of the method are
            // written.
            if (idxitem.metaData != null)
            {
                IdxMetaData idxmetaData = idxitem.metaData;

                if (idxmetaData.issharePointIdxMetaDataSet)
                {
                    SharePointIdxMetaData sharepointIdxMetaData = idxmetaData.sharePointIdxMetaData;

                    if (sharepointIdxMetaData.isobjectTypeSet)
                    {
                        // objectType is written with its ToString form rather than as a raw value.
                        AddNameValue(ref nameValueMaps, "ObjectType", sharepointIdxMetaData.objectType.ToString());
                    }

                    if (sharepointIdxMetaData.isversionSet)
                    {
                        AddNameValue(ref nameValueMaps, "Version", sharepointIdxMetaData.version);
                    }

                    if (sharepointIdxMetaData.isownerSet)
                    {
                        AddNameValue(ref nameValueMaps, "OWNER", sharepointIdxMetaData.owner);
                    }

                    if (sharepointIdxMetaData.istitleSet)
                    {
                        AddNameValue(ref nameValueMaps, "SPTitle", sharepointIdxMetaData.title);
                    }

                    if (sharepointIdxMetaData.ischangeTokenSet)
                    {
                        AddNameValue(ref nameValueMaps, "ChangeToken", sharepointIdxMetaData.changeToken);
                    }

                    if (sharepointIdxMetaData.isACLInfoSet)
                    {
                        // ACLInfo is stored as its ToString text.
                        AddNameValue(ref nameValueMaps, "ACLInfo", sharepointIdxMetaData.ACLInfo.ToString());
                    }

                    if (sharepointIdxMetaData.isdirPathSet)
                    {
                        AddNameValue(ref nameValueMaps, "DirPath", sharepointIdxMetaData.dirPath);
                    }

                    if (sharepointIdxMetaData.isspDescriptionSet)
                    {
                        AddNameValue(ref nameValueMaps, "Description", sharepointIdxMetaData.spDescription);
                    }

                    if (sharepointIdxMetaData.isspLocationSet)
                    {
                        AddNameValue(ref nameValueMaps, "GEO_LOCATION", sharepointIdxMetaData.spLocation);
                    }


                    if (sharepointIdxMetaData.isspUserNameSet)
                    {
                        AddNameValue(ref nameValueMaps, "UserName", sharepointIdxMetaData.spUserName);
                    }

                    if (sharepointIdxMetaData.isspServerSet)
                    {
                        AddNameValue(ref nameValueMaps, "Server", sharepointIdxMetaData.spServer);
                    }

                    if (sharepointIdxMetaData.isspTypeNameSet)
                    {
                        AddNameValue(ref nameValueMaps, "TypeName", sharepointIdxMetaData.spTypeName);
                    }

                    if (sharepointIdxMetaData.isspWebApplicationIdSet)
                    {
                        AddNameValue(ref nameValueMaps, "WebApplicationID", sharepointIdxMetaData.spWebApplicationId);
                    }

                    if (sharepointIdxMetaData.isspNameSet)
                    {
                        AddNameValue(ref nameValueMaps, "SiteDBName", sharepointIdxMetaData.spName);
                    }

                    if (sharepointIdxMetaData.isdisplayNameSet)
                    {
                        // displayName is exposed under FILE_NAME, not under a SharePoint-specific
                        // name.
                        AddNameValue(ref nameValueMaps, "FILE_NAME", sharepointIdxMetaData.displayName);
                    }

                    if (sharepointIdxMetaData.isisLatestVersionSet)
                    {
                        // The boolean becomes "True" or "False" through ToString.
                        AddNameValue(ref nameValueMaps, "IsLatestVersion", sharepointIdxMetaData.isLatestVersion.ToString());
                    }

                    // When using the new metadata representation, SPWebGUID is same as old metadata GUID shardingGuid is same as SPWebGUID
                    if (sharepointIdxMetaData.isshardingGuidSet)
                    {
                        AddNameValue(ref nameValueMaps, "SPWebGUID", sharepointIdxMetaData.shardingGuid);
                    }

                    // When using the new metadata representation, SPSiteCollectionGUID is the same as old metadata GUID siteCollectionGuid is same as SPSiteCollectionGUID
                    if (sharepointIdxMetaData.issiteCollectionGuidSet)
                    {
                        AddNameValue(ref nameValueMaps, "SPSiteCollectionGUID", sharepointIdxMetaData.siteCollectionGuid);
                    }

                    // Add the objectUrl directly from metadata
                    if (sharepointIdxMetaData.isobjectUrlSet)
                    {
                        AddNameValue(ref nameValueMaps, "SPObjectURL", sharepointIdxMetaData.objectUrl);
                    }

                }
                // The whole metadata object is encoded, even when it has no SharePoint part.
                // FormIdxItemFromGResult decodes this METADATA value back into an IdxMetaData.
                metadataxmlStr = XmlManagedMsg.XMLEncoder.encode(idxitem.metaData);
                AddNameValue(ref nameValueMaps, "METADATA", metadataxmlStr);
            }

            backupTime = idxitem.fsItem.backupTime;
            // DATE_ADDED repeats the backup time. DATE_DELETED is empty for added items, while
            // SetAttributesForDelItem sets it to the backup time.
            AddNameValue(ref nameValueMaps, "CISTATE", fileindexStatus.ToString());
            AddNameValue(ref nameValueMaps, "BACKUPTIME", backupTime.ToString());
            AddNameValue(ref nameValueMaps, "DATE_ADDED", backupTime.ToString());
            AddNameValue(ref nameValueMaps, "DATE_DELETED", "");
        }
        /* Function used by offline parser to add GUID attribute to GUID index. For SharePoint we need shardingGuid in the content_id. 
        * It will be used by index server to find content index file location.
        */
        public override void SetGUIDAttributes(ref IdxItem idxItem, ref List<NameValueMap> nameValueMaps)
        {
            // The three GUID attributes are added before the sharding check, so they are already
            // in the list if the exception is thrown.
            FSItem fsitem = idxItem.fsItem;

            AddNameValue(ref nameValueMaps, "CV_TURBO_GUID", fsitem.versionGuid);
            AddNameValue(ref nameValueMaps, "CV_OBJECT_GUID", fsitem.objectGuid);
            AddNameValue(ref nameValueMaps, "PARENT_GUID", fsitem.parentGuid);

            string shardingGuid = idxItem?.metaData?.sharePointIdxMetaData?.shardingGuid;
            // A null or whitespace-only sharding GUID, or any missing link in the metaData chain,
            // leads to the exception.
            if (!string.IsNullOrWhiteSpace(shardingGuid))
            {
                //contentid attribute is added
                string contentid = criteria.FormatGuid(fsitem.versionGuid, true, shardingGuid);
                // CONTENTID combines the version GUID with the sharding GUID through
                // criteria.FormatGuid.
                AddNameValue(ref nameValueMaps, "CONTENTID", contentid);
            }
            else
            {
                throw new Exception($"Routing key missing for version {fsitem.versionGuid}");
            }
        }

        protected override string GetUniqueGUIDForObject(string objGuid) { return objGuid; }


        /// <summary>
        /// isUpdateCommand is not used here. The content id comes only from the afile number and is
        /// stored under the lowercase key "contentid".
        /// </summary>
        protected override void SetGUIDAttributesForAFileInfo(uint afileNumber, bool isUpdateCommand, ref List<NameValueMap> nameValueMaps)
        {
            string afileContentID = GetContentIdForAfileNumber(afileNumber);
            AddNameValue(ref nameValueMaps, "contentid", afileContentID);
        }
        protected override bool IsValidItem(IdxItem idxItem)
        {
            var fsItem = idxItem.fsItem;
            // Validity rests only on the afile offset check of the item's fsItem.
            return IsValidAFileOffset(fsItem);
        }

        /// <summary>
        /// A delete record carries only the object GUID and a DATE_DELETED attribute set to the
        /// backup time. Any earlier customProperties are replaced, and the method always returns 0.
        /// </summary>
        protected override long SetAttributesForDelItem(IdxItem idxItem, ref CVCentralIndexItem cvCentralIdxItem)
        {
            var fsItem = idxItem.fsItem;
            cvCentralIdxItem.guid = fsItem.objectGuid;

            cvCentralIdxItem.customProperties = new AppMsg.NameValueMaps();
            var nameValueMaps = new List<NameValueMap>();

            AddNameValue(ref nameValueMaps, "DATE_DELETED", fsItem.backupTime.ToString());

            cvCentralIdxItem.customProperties.nameValues = nameValueMaps;

            return 0;
        }

        /// <summary>
        /// Sets guid, parent GUID and path from fsItem, then lets the base method fill the rest and
        /// return its result.
        /// </summary>
        protected override long SetAttributesForAddItem(IdxItem idxitem, ref CVCentralIndexItem cvCentralIndexItem)
        {
            cvCentralIndexItem.guid = idxitem?.fsItem?.objectGuid;
            // adding the parent GUID information
            cvCentralIndexItem.parentGuid = idxitem?.fsItem?.parentGuid;
            cvCentralIndexItem.itemPath = idxitem?.fsItem.path;
            return base.SetAttributesForAddItem(idxitem, ref cvCentralIndexItem);
        }
        /// <summary>
        /// metaData starts empty and is replaced when a METADATA property is present. SPObjectURL
        /// is applied only after the loop, so the order of properties does not matter. Unknown
        /// names are ignored, and for a repeated name the last value wins.
        /// </summary>
        public void FormIdxItemFromGResult(GResultItem item, ref IdxItem idxItem)
        {
            idxItem.fsItem = new FSItem();
            idxItem.metaData = new IdxMetaData();
            string objectURL = "";

            foreach (DM2ContentIndexingMsg.NameValueMap map in item.customProperties.nameValues)
            {

                switch (map.name)
                {
                    case "METADATA":
                        idxItem.metaData = (IdxMetaData)XmlManagedMsg.XMLDecoder.Unserialize(map.value, idxItem.metaData);
                        break;
                    case "SPObjectURL":
                        objectURL = map.value;
                        break;
                    case "CV_OBJECT_GUID":
                        idxItem.fsItem.objectGuid = map.value;
                        break;
                    case "IdxFlags":
                        // uint.Parse and long.Parse throw on text that is not numeric, which
                        // aborts the conversion of this item.
                        idxItem.fsItem.flags = uint.Parse(map.value);
                        break;
                    case "SIZE_ON_DISK":
                        idxItem.fsItem.mediaSize = long.Parse(map.value);
                        break;

                }
            }
            // the update metadata is not set into the qindex today, so metadata does not contain objectUrl. Let us update it.

            if (!string.IsNullOrEmpty(objectURL) && (idxItem?.metaData?.sharePointIdxMetaData != null))
            {
                // This applies only when the decoded metadata has a SharePoint part. Setting the
                // flag makes SetAttributesFromMetadata emit SPObjectURL later.
                idxItem.metaData.sharePointIdxMetaData.objectUrl = objectURL;
                idxItem.metaData.sharePointIdxMetaData.isobjectUrlSet = true;
            }

            idxItem.fsItem.path = item.filePath;
            idxItem.fsItem.parentGuid = item.parentGuid;
            idxItem.fsItem.versionGuid = item.turboGuid;
            idxItem.fsItem.size = item.sizeKB;  // This is the uncompressed size
            idxItem.fsItem.offset = item.aFileOffset;
            idxItem.fsItem.modifiedtime = item.modifiedTime;
            // No change time comes with a search result, so it is set to 0.
            idxItem.fsItem.changetime = 0;
            idxItem.fsItem.backupTime = item.backupTime;
            // aFileId is cast to uint without a range check.
            idxItem.fsItem.afileNumber = (uint)item.aFileId;
            // The directory bit comes from IdxFlags. With no IdxFlags property, flags stay 0 and
            // the item is a regular file. With ITEM2_DIR set, it becomes a directory.
            idxItem.fsItem.mode = (idxItem.fsItem.flags & (uint)CommonUtil.CVQIDXItem.ITEM2_DIR) > 0 ? FileType.S_IFDIR : FileType.S_IFREG;
        }

        /// <summary>
        /// Returns one central item for each input result, in the same order. An empty input list
        /// gives an empty result.
        /// </summary>
        public List<CVCentralIndexItem> ConvertGResultItems(uint commcellNumber, long jobID, string backupsetGUID, string appGUID, string viewID, string componentID, List<GResultItem> GResultItemsList)
        {
            List<CVCentralIndexItem> cvCentralIndexItemsList = new List<CVCentralIndexItem>();
            //Setting server variables to be used in SetAttributesForAddItem function.  Ignoring return code as we would return the actual list of items and 
            //     let the caller decide if it wants to use the list or not based on the return code.
            commcellno = commcellNumber;
            jobid = jobID;
            backupsetGuid = backupsetGUID;
            appGuid = appGUID;
            viewId = viewID;
            componentId = componentID;


            foreach (GResultItem item in GResultItemsList)
            {
                CVCentralIndexItem cvCentralIndexItem = new CVCentralIndexItem();
                IdxItem idxItem = new IdxItem();
                // Each result gets a new IdxItem and central item, so no values carry over between
                // results.
                FormIdxItemFromGResult(item, ref idxItem);

                // This calls the SharePoint override above, which sets guid, parent GUID and path
                // before the base fills the remaining attributes.
                SetAttributesForAddItem(idxItem, ref cvCentralIndexItem);
                cvCentralIndexItemsList.Add(cvCentralIndexItem);



            }

            return cvCentralIndexItemsList;
        }
    }

}
