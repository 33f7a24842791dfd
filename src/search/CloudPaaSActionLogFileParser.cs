/*
 * Turns one indexed CloudPaaS item into the name-value attributes stored for it in the index.
 * Everything else about reading the action log comes from ActionLogFileParser.
 */
namespace com.pelvevel.biz.search
{
    using global::com.pelvevel.biz.docmgr;
    using global::com.pelvevel.biz.IndexCache;
    using DM2ContentIndexingUtils;
    using System.Collections.Generic;
    using Pelvevel.InfoRetrieval;
    using DM2ContentIndexingLib;
    using DM2ContentIndexingMsg;
    using DM2WebDB;
    using DM2WebLib;
    using IndexingMsg;
    using global::com.pelvevel.biz.legacy;
    using global::com.pelvevel.biz.search;
    using global::com.pelvevel.biz.indexing;

    public class CloudPaaSActionLogFileParser : ActionLogFileParser
        {
            public CloudPaaSActionLogFileParser(int apid, int clientId, string filepath, string destinationPath)
                : base(apid, clientId, filepath, destinationPath, null)
            {
                
            }
            
            /// <summary>
            /// Writes the entity type back through datatype and appends to nameValueMaps. Eight
            /// keys are written for every item. After those, one key is added per optional field
            /// whose matching "is...Set" flag is true, so an unset field is absent rather than
            /// stored empty.
            /// </summary>
            public override void SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps, ref int datatype)
            {
                // Set first because DATA_TYPE below writes this same value as its integer string.
                datatype = (int)IndexingMsg.IdxEntityDataType.CloudPaaS;
                IndexingMsg.CloudPaaSItem cloudPaasItem = idxitem.cloudPaasItem;
                AddNameValue(ref nameValueMaps, "CV_TURBO_GUID", cloudPaasItem.versionGuid);
                // The object GUID goes through GetUniqueGUIDForObject rather than being stored
                // raw.
                AddNameValue(ref nameValueMaps,
                             "CV_OBJECT_GUID",
                             GetUniqueGUIDForObject(cloudPaasItem.objectGuid));
                // CONTENTID is built from the version GUID, the inherited viewId, the archive file
                // number and the offset. afileNumber is used here even when isafileNumberSet is
                // false, while AFILEID below is written only when that flag is set.
                string contentId = GetUniqueGuid(cloudPaasItem.versionGuid,
                                     viewId,
                                     cloudPaasItem.afileNumber,
                                     cloudPaasItem.offset, null);
                AddNameValue(ref nameValueMaps, "CONTENTID", contentId);
                AddNameValue(ref nameValueMaps, "COMMCELLNO", commcellno.ToString());
                AddNameValue(ref nameValueMaps, "JOBID", jobid.ToString());
                // APPID carries the inherited subclientId.
                AddNameValue(ref nameValueMaps, "APPID", subclientId.ToString());
                AddNameValue(ref nameValueMaps, "DATA_TYPE", datatype.ToString());
                // CISTATE is always the integer value of Uptodate.
                AddNameValue(ref nameValueMaps, "CISTATE", ((int)IndexingMsg.IdxEntryCIState.Uptodate).ToString());

                // Every optional block below follows the same rule: the key is added only when its
                // flag is set. Several keys differ from the field names: location goes to Region,
                // sizeInBytes to SIZE_ON_DISK, metadata to IdxMetaData, flags to IdxFlags and
                // afileNumber to AFILEID.
                if (cloudPaasItem.isbackupStatusSet)
                {
                    AddNameValue(ref nameValueMaps, "BackupStatus", cloudPaasItem.backupStatus.ToString());
                }
                if (cloudPaasItem.isbackupTagNameSet)
                {
                    AddNameValue(ref nameValueMaps, "BackupTag", cloudPaasItem.backupTagName);
                }
                if (cloudPaasItem.isbackupTagOCIDSet)
                {
                    AddNameValue(ref nameValueMaps, "BackupTagOCID", cloudPaasItem.backupTagOCID);
                }
                if (cloudPaasItem.isisExternalSet)
                {
                    AddNameValue(ref nameValueMaps, "IsExternal", cloudPaasItem.isExternal.ToString());
                }
                if (cloudPaasItem.iskeepForeverSet)
                {
                    AddNameValue(ref nameValueMaps, "KeepForever", cloudPaasItem.keepForever.ToString());
                }
                if (cloudPaasItem.islocalCopySet)
                {
                    AddNameValue(ref nameValueMaps, "LocalCopy", cloudPaasItem.localCopy.ToString());
                }
                if (cloudPaasItem.isserviceNameSet)
                {
                    AddNameValue(ref nameValueMaps, "ServiceName", cloudPaasItem.serviceName);
                }
                if (cloudPaasItem.isserviceOCIDSet)
                {
                    AddNameValue(ref nameValueMaps, "ServiceOCID", cloudPaasItem.serviceOCID);
                }
                if (cloudPaasItem.iscreatedBySet)
                {
                    AddNameValue(ref nameValueMaps, "CreatedBy", cloudPaasItem.createdBy);
                }
                if (cloudPaasItem.isidentityDomainSet)
                {
                    AddNameValue(ref nameValueMaps, "IdentityDomain", cloudPaasItem.identityDomain);
                }
                if (cloudPaasItem.iscompartmentNameSet)
                {
                    AddNameValue(ref nameValueMaps, "CompartmentName", cloudPaasItem.compartmentName);
                }
                if (cloudPaasItem.iscompartmentOCIDSet)
                {
                    AddNameValue(ref nameValueMaps, "CompartmentOCID", cloudPaasItem.compartmentOCID);
                }
                if (cloudPaasItem.isdbSystemNameSet)
                {
                    AddNameValue(ref nameValueMaps, "DBSystemName", cloudPaasItem.dbSystemName);
                }
                if (cloudPaasItem.isdbSystemOCIDSet)
                {
                    AddNameValue(ref nameValueMaps, "DBSystemOCID", cloudPaasItem.dbSystemOCID);
                }
                if (cloudPaasItem.isdbHomeNameSet)
                {
                    AddNameValue(ref nameValueMaps, "DBHomeName", cloudPaasItem.dbHomeName);
                }
                if (cloudPaasItem.isdbHomeOCIDSet)
                {
                    AddNameValue(ref nameValueMaps, "DBHomeOCID", cloudPaasItem.dbHomeOCID);
                }
                if (cloudPaasItem.isdbNodeNameSet)
                {
                    AddNameValue(ref nameValueMaps, "DBNodeName", cloudPaasItem.dbNodeName);
                }
                if (cloudPaasItem.isdbNodeOCIDSet)
                {
                    AddNameValue(ref nameValueMaps, "DBNodeOCID", cloudPaasItem.dbNodeOCID);
                }
                if (cloudPaasItem.islocationSet)
                {
                    AddNameValue(ref nameValueMaps, "Region", cloudPaasItem.location);
                }
                // These key names must match the names CloudPaaSIndexSearchCriteria requests as
                // result fields, or the search will not ask for them back.
                if (cloudPaasItem.issizeInBytesSet)
                {
                    AddNameValue(ref nameValueMaps, "SIZE_ON_DISK", cloudPaasItem.sizeInBytes.ToString());
                }
                if (cloudPaasItem.ismetadataSet)
                {
                    AddNameValue(ref nameValueMaps, "IdxMetaData", cloudPaasItem.metadata);
                }
                if (cloudPaasItem.isflagsSet)
                {
                    AddNameValue(ref nameValueMaps, "IdxFlags", cloudPaasItem.flags.ToString());
                }
                if (cloudPaasItem.isbackupStartTimeSet)
                {
                    AddNameValue(ref nameValueMaps, "BackupStartTime", cloudPaasItem.backupStartTime.ToString());
                }
                if (cloudPaasItem.isbackupEndTimeSet)
                {
                    AddNameValue(ref nameValueMaps, "BackupEndTime", cloudPaasItem.backupEndTime.ToString());
                }
                if (cloudPaasItem.isafileNumberSet)
                {
                    AddNameValue(ref nameValueMaps, "AFILEID", cloudPaasItem.afileNumber.ToString());
                }
            }
        }
    
}
