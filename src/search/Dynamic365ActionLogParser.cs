/*
 * Turns D365 index items from an action log into property name/value lists for the central index
 * by overriding hooks of ActionLogFileParser. Adds go through SetAttributesForAddItem, which
 * checks IsValidItem, validates the D365 metadata, derives a routing GUID from the object type and
 * then appends identity, size, type, time, metadata and state properties to the caller's list.
 * Deletes go through SetAttributesForDelItem, which fills oldProperties with a type-specific ID
 * key plus the success state, and fills customProperties with the deleted state and deletion time.
 * The afile-info hooks are stubs that return 0 and set nothing.
 */
using System;
using System.Collections.Generic;
using DM2WebLib.DBManager;

namespace com.pelvevel.biz.search
{
    public class Dynamic365ActionLogParser : ActionLogFileParser
    {
        public Dynamic365ActionLogParser(int apid, int clientId, string filepath, string destinationPath)
            : base(apid, clientId, filepath, destinationPath, null)
        {
        }

        #region Protected Methods

        /// <summary>
        /// Reports false, so this parser does not ask the base class to process afile-info
        /// commands.
        /// </summary>
        protected override bool ProcessAfileInfoCmd
        {
            get
            {
                return false;
            }
        }

        protected override bool NoCommitOnOperationChange => false;

        /// <summary>
        /// Returns 0 without touching cvCentralIdxItem, so afile-info adds contribute no attributes
        /// here; the two update hooks below behave the same way.
        /// </summary>
        protected override long SetAttributesForAddAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return 0;
        }

        protected override long SetAttributesForUpdateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return 0;
        }

        protected override long SetAttributesForUpdateSysStateAfileInfo(IndexingMsg.IdxAfileInfo afileInfo, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            return 0;
        }

        protected override long SetAttributesForDelItem(IndexingMsg.IdxItem item, ref AppMsg.CVCentralIndexItem cvCentralIdxItem)
        {
            // Rejects a null item, a null fsItem or an empty objectGuid with error 1001, because
            // the GUID is the only key written to oldProperties.
            if (String.IsNullOrEmpty(item?.fsItem?.objectGuid))
                throw new DM2WebLib.CustomException(1001, "Invalid input for delete Item in action log: ObjectGUID is null or empty");

            var fsItem = item.fsItem;
            var oldProp = new List<AppMsg.NameValueMap>();

            string cvObjNameValue;
            // Chooses which field carries the GUID: an Instance uses D365_INSTANCE_ID, an Entity
            // uses D365_ENTITY_ID, and any other type, or missing metadata, uses CV_OBJECT_GUID.
            switch (item.metaData?.d365Data?.type)
            {
                case IdxMetadataMsg.D365ObjectType.Instance:
                    cvObjNameValue = "D365_INSTANCE_ID";
                    break;

                case IdxMetadataMsg.D365ObjectType.Entity:
                    cvObjNameValue = "D365_ENTITY_ID";
                    break;

                default:
                    cvObjNameValue = "CV_OBJECT_GUID";
                    break;
            }

            AddNameValue(ref oldProp, cvObjNameValue, fsItem.objectGuid);
            // The old-properties pair is the type-specific ID plus CISTATE at the success-edge
            // value.
            AddNameValue(ref oldProp, "CISTATE", Constants.CI_STATE_SUCCESS_EDGE);

            cvCentralIdxItem.oldProperties = new AppMsg.NameValueMaps()
            {
                nameValues = oldProp
            };

            cvCentralIdxItem.customProperties = new AppMsg.NameValueMaps();
            var nameValueList = new List<AppMsg.NameValueMap>();

            // Falls back to the current time when the metadata gives no deletion time. For
            // example, a deletedTime of 0 or a missing d365Data becomes
            // DateTimeToUnixTime(DateTime.Now).
            var deletedTime = item?.metaData?.d365Data?.deletedTime ?? 0;
            if (deletedTime <= 0)
                deletedTime = Pelvevel.Utils.Helpers.DateTimeToUnixTime(DateTime.Now);

            AddNameValue(ref nameValueList, "DATE_DELETED", deletedTime.ToString());
            AddNameValue(ref nameValueList, "CISTATE", Constants.CI_STATE_DELETED);

            cvCentralIdxItem.customProperties.nameValues = nameValueList;
            return 0;
        }

        protected override bool IsValidItem(IndexingMsg.IdxItem idxItem)
        {
            // Validity depends only on the fsItem offset check; a null idxItem passes a null
            // fsItem through.
            return IsValidAFileOffset(idxItem?.fsItem);
        }

        #endregion Protected Methods

        #region Public Methods

        public override void SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref List<AppMsg.NameValueMap> nameValueMaps, ref int datatype)
        {
            if (!IsValidItem(idxitem))
            {
                // An invalid item is logged at level 1 and the method returns without adding any
                // name/value pairs.
                IndexBatchLogger.Logger.DebugLvl("Dynamic365ActionLogParser:SetAttributesForAddItem", 1, "Item with versionGuid: [" + idxitem.fsItem.versionGuid + "] is not valid. Hence not adding the item to solr. Check previous logs for exact validation failure");
                return;
            }

            // Both a missing d365Data and a NoType object type fail with error 1001, before
            // anything is added to the list.
            if (idxitem.metaData?.d365Data == null)
                throw new DM2WebLib.CustomException(1001, "Dynamic365 metadata object is null");

            var metaData = idxitem.metaData?.d365Data;
            if (metaData?.type == IdxMetadataMsg.D365ObjectType.NoType)
                throw new DM2WebLib.CustomException(1001, $"Invalid dynamic365 type in metadata [{metaData.type}]");

            var fsItem = idxitem.fsItem;
            // Stays null for any type the switch does not list, and that null is what FormatGuid
            // receives.
            string cvObjGuidForRouting = null;

            switch (metaData.type)
            {
                case IdxMetadataMsg.D365ObjectType.Field:
                    // A Field routes by its parent GUID and an Entity by its own GUID. Both are
                    // lowercased, as is the versionGuid passed with them into FormatGuid.
                    cvObjGuidForRouting = fsItem.parentGuid.ToLower();
                    break;

                case IdxMetadataMsg.D365ObjectType.Entity:
                    cvObjGuidForRouting = fsItem.objectGuid.ToLower();
                    break;

                case IdxMetadataMsg.D365ObjectType.Instance:
                case IdxMetadataMsg.D365ObjectType.ServiceMangement:
                    // Instance and ServiceMangement items all get the same fixed routing value,
                    // built from Guid.Empty with each '-' replaced by 'x', so it does not depend
                    // on the item.
                    var empty = Guid.Empty;
                    cvObjGuidForRouting = empty.ToString().Replace('-', 'x');
                    break;
            }

            AddNameValue(ref nameValueMaps, "CONTENTID", criteria.FormatGuid(fsItem.versionGuid.ToLower(), true, cvObjGuidForRouting));
            AddNameValue(ref nameValueMaps, "CV_TURBO_GUID", fsItem.versionGuid);
            AddNameValue(ref nameValueMaps, "PARENT_GUID", fsItem.parentGuid.ToLower());
            AddNameValue(ref nameValueMaps, "CV_OBJECT_GUID", fsItem.objectGuid);

            //Size is valid only for documents.
            if ((fsItem.flags & 1u) == 0)
            {
                AddNameValue(ref nameValueMaps, "SIZEINKB", fsItem.size.ToString());
            }

            //Collections are marked with the collection data type.
            if ((fsItem.flags & 1u) != 0)
            {
                // Bit 1 of fsItem.flags marks a collection, which gets datatype 4 and no SIZEINKB.
                // For a document, datatype keeps whatever value the caller passed by ref.
                datatype = 4;
            }

            AddNameValue(ref nameValueMaps, "DATA_TYPE", datatype.ToString());

            //Only set these fields if set
            if (fsItem.modifiedtime > 0)
            {
                AddNameValue(ref nameValueMaps, "MODIFIEDTIME", fsItem.modifiedtime.ToString());
            }

            AddNameValue(ref nameValueMaps, "BACKUPTIME", fsItem.backupTime.ToString());
            SetCaltanoPropsForAddItem(idxitem, ref nameValueMaps);

            var ciStatus = 0;
            // Checks the final datatype, so a caller-supplied 4 also yields CI_STATUS 3; every
            // other datatype yields 0.
            if (datatype == 4)
            {
                ciStatus = 3;
            }

            AddNameValue(ref nameValueMaps, "CI_STATUS", ciStatus.ToString()); // initialized to idle
            var ciState = Constants.CI_STATE_SUCCESS_EDGE;

            AddNameValue(ref nameValueMaps, "D365_OBJECT_TYPE", ((int)metaData.type).ToString());
            AddNameValue(ref nameValueMaps, "D365_ID", metaData.id);
            AddNameValue(ref nameValueMaps, "D365_NAME", metaData.name);
            AddNameValue(ref nameValueMaps, "D365_DISPLAYNAME", metaData.displayName);
            AddNameValue(ref nameValueMaps, "D365_ENTITY_ID", metaData.entityId ?? (metaData.type == IdxMetadataMsg.D365ObjectType.Field ? fsItem.parentGuid : null));
            AddNameValue(ref nameValueMaps, "D365_ENTITY_NAME", metaData.entityName);
            AddNameValue(ref nameValueMaps, "D365_INSTANCE_ID", metaData.instanceId ?? (metaData.type == IdxMetadataMsg.D365ObjectType.Entity ? fsItem.parentGuid : null));
            AddNameValue(ref nameValueMaps, "D365_INSTANCE_NAME", metaData.instanceName);
            AddNameValue(ref nameValueMaps, "D365_CREATEDBY_GUID", metaData.createdByGuid);
            AddNameValue(ref nameValueMaps, "D365_CREATEDBY_NAME", metaData.createdByName);
            AddNameValue(ref nameValueMaps, "D365_MODIFIEDBY_GUID", metaData.modifiedByGuid);
            AddNameValue(ref nameValueMaps, "D365_MODIFIEDBY_NAME", metaData.modifiedByName);
            AddNameValue(ref nameValueMaps, "D365_OWNER_GUID", metaData.ownerGuid);
            AddNameValue(ref nameValueMaps, "D365_OWNER_NAME", metaData.ownerName);
            AddNameValue(ref nameValueMaps, "D365_CONTENTHASH", metaData.contenthash);
            AddNameValue(ref nameValueMaps, "D365_INTERNAL_DETAILS", metaData.internalDetails);

            // D365_FLAGS is written only when the flags' integer value is positive.
            if ((int)metaData.flags > 0)
                AddNameValue(ref nameValueMaps, "D365_FLAGS", ((int)metaData.flags).ToString());

            AddNameValue(ref nameValueMaps, "FILE_CREATEDTIME", metaData.createdTime.ToString());

            // A positive deletedTime marks the item as a recycle-bin item: CISTATE switches from
            // success-edge to deleted and DATE_DELETED is recorded.
            if (metaData?.deletedTime > 0)
            {
                IndexBatchLogger.Logger.DebugLvl("Dynamic365ActionLogParser:SetAttributesForAddItem", 3, "Setting itemState as source deleted as this document [" + idxitem.fsItem.versionGuid + "] is a recycle bin item");
                ciState = Constants.CI_STATE_DELETED;
                AddNameValue(ref nameValueMaps, "DATE_DELETED", metaData.deletedTime.ToString());
            }

            AddNameValue(ref nameValueMaps, "CISTATE", ciState);
        }

        #endregion Public Methods
    }
}
