/*
 * Turns Teams action log entries into central index items. An add entry is validated by its
 * archive file offset and must carry Teams metadata with a team GUID; it is then mapped field by
 * field into name/value pairs. A delete entry keeps only the object GUID, path, data type and
 * deletion date, and afile info entries set nothing at all. ConvertGResultItems rebuilds index
 * items from search result items and feeds them through the same add mapping with validation
 * skipped, so both routes produce the same fields.
 */
using System;
using System.Collections.Generic;
using DM2ContentIndexingMsg;
using ICSharpCode.SharpZipLib.Tar;
using Pelvevel.InfoRetrieval;
using Pelvevel.Utils;
using DM2WebLib;
using DM2WebLib.CustomGen;
using DM2WebDB;
using DM2WebService;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Represents the log parser for Teams ActionLog
    /// </summary>
    public class TeamsActionLogParser: ActionLogFileParser
    {
        public TeamsActionLogParser(int apid, int clientId, string filepath, string destinationPath) :base(apid, clientId, filepath, destinationPath)
        {
        }

        protected override bool ProcessAfileInfoCmd => false;
        protected override bool NoCommitOnOperationChange => false;

        /// <summary>
        /// The three afile info handlers return 0 and leave the central index item untouched.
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
            // A delete is keyed by the object GUID, not the formatted version GUID used when
            // adding. The data type starts at 1 and becomes the folder type when the directory
            // flag bit is set.
            IndexingMsg.FSItem fsItem = item.fsItem;
            cvCentralIdxItem.guid = fsItem.objectGuid;

            int datatype = 1;
            if ((fsItem.flags & (uint)IndexingMsg.IdxFlags.IdxFlagIsDirectory) != 0)
            {
                datatype = (int)IndexingMsg.ItemType.Item_Folder;
            }
            cvCentralIdxItem.datatype = datatype;
            cvCentralIdxItem.itemPath = fsItem.path;

            cvCentralIdxItem.customProperties = new AppMsg.NameValueMaps();
            List<AppMsg.NameValueMap> nameValues = new List<AppMsg.NameValueMap>();
            // deletedTime is converted from Unix time to a Solr date string. It is the only custom
            // property a delete carries.
            AddNameValue(ref nameValues, "DATE_DELETED", Helpers.ConvertUnixTimeToSOLRDateTime((item.metaData.teamsData.deletedTime).ToString()));
            cvCentralIdxItem.customProperties.nameValues = nameValues;

            return 0;
        }

        protected override bool IsValidItem(IndexingMsg.IdxItem idxItem)
        {
            // Validity depends only on the archive file offset of the item's FSItem, and null is
            // passed when the item is null.
            return IsValidAFileOffset(idxItem?.fsItem);
        }

        protected override long SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref AppMsg.CVCentralIndexItem cvCentralIndexItem)
        {
            // Items that come from the action log are always validated.
            return SetAttributesForAddItem(idxitem, ref cvCentralIndexItem, true);
        }

        protected long SetAttributesForAddItem(IndexingMsg.IdxItem idxitem, ref AppMsg.CVCentralIndexItem cvCentralIndexItem, bool isToValidate)
        {
            // A return of -1 tells the caller the item was skipped; 0 means it was mapped.
            if (isToValidate && !IsValidItem(idxitem))
            {
                IndexBatchLogger.Logger.DebugLvl("TeamsActionLogParser:SetAttributesForAddItem", 1,
                    $"Item with versionGuid: [{idxitem.fsItem.versionGuid}] is not valid. Hence not adding the item to solr. Check previous logs for exact validation failure");
                return -1;
            }

            // Missing Teams metadata or a missing team GUID throws CustomException 1001 before
            // anything is written to the item. An unknown Teams item type below throws the same
            // code.
            if (idxitem.metaData?.teamsData == null)
            {
                throw new CustomException(1001, "Teams metadata object is null");
            }
            if (idxitem.metaData?.teamsData?.srcTeamInfo?.srcTeamGUID == null)
            {
                throw new CustomException(1001, "Teams GUID is null");
            }

            cvCentralIndexItem.customProperties = new AppMsg.NameValueMaps();
            // datatype starts as the file type and is recomputed from the flags further down.
            int datatype = (int)IndexingMsg.ItemType.Item_File;
            List<AppMsg.NameValueMap> nameValues = new List<AppMsg.NameValueMap>();

            IndexingMsg.FSItem fsItem = idxitem.fsItem;

            IdxMetadataMsg.TeamsData teamsData = idxitem.metaData?.teamsData;
            if (teamsData != null && teamsData.teamsItemType == IdxMetadataMsg.TeamsItemType.TEAMS_ITEM_TYPE_UNKNOWN)
            {
                throw new CustomException(1001, $"Invalid Teams type in metadata [{teamsData.teamsItemType}]");
            }

            // The lower-cased team GUID and the lower-cased version GUID go into FormatGuid. The
            // same formatted value becomes both the item guid and CONTENTID. The other GUID fields
            // are lower-cased as well, so they compare alike whatever casing the source used.
            string teamsGuid = idxitem.metaData.teamsData.srcTeamInfo.srcTeamGUID.ToLower();
            string itemName = null;

            cvCentralIndexItem.guid = criteria.FormatGuid(fsItem.versionGuid.ToLower(), true, teamsGuid);
            cvCentralIndexItem.itemPath = fsItem.path;

            AddNameValue(ref nameValues, "CONTENTID", criteria.FormatGuid(fsItem.versionGuid.ToLower(), true, teamsGuid));
            AddNameValue(ref nameValues, "CV_OBJECT_GUID", fsItem.objectGuid.ToLower());
            AddNameValue(ref nameValues, "PARENT_GUID", fsItem.parentGuid.ToLower());
            AddNameValue(ref nameValues, "CV_TURBO_GUID", fsItem.versionGuid.ToLower());
            AddNameValue(ref nameValues, "CI_URL", fsItem.path);
            // Size is stored only when the message marks it as set, and modified time only when it
            // is positive, so a missing value adds no field.
            if (fsItem.issizeSet)
            {
                AddNameValue(ref nameValues, "SIZEINKB", fsItem.size.ToString());
            }

            // DATA_TYPE is the folder type when the directory flag bit is set, and the file type
            // otherwise.
            if ((fsItem.flags & (uint)IndexingMsg.IdxFlags.IdxFlagIsDirectory) != 0)
            {
                datatype = (int)IndexingMsg.ItemType.Item_Folder;
            }
            else
            {
                datatype = (int)IndexingMsg.ItemType.Item_File;
            }

            AddNameValue(ref nameValues, "DATA_TYPE", datatype.ToString());
            if (fsItem.modifiedtime > 0)
            {
                AddNameValue(ref nameValues, "MODIFIEDTIME", fsItem.modifiedtime.ToString());
            }
            // DATE_ADDED reuses the backup time, so an item counts as added at the moment it was
            // backed up.
            AddNameValue(ref nameValues, "BACKUPTIME", fsItem.backupTime.ToString());
            AddNameValue(ref nameValues, "DATE_ADDED", fsItem.backupTime.ToString());
            if (teamsData?.createdTime > 0)
            {
                AddNameValue(ref nameValues, "FILE_CREATEDTIME", teamsData.createdTime.ToString());
            }

            // SetCaltanoPropsForAddItem adds its own pairs to the same list, ahead of the state
            // fields.
            SetCaltanoPropsForAddItem(idxitem, ref nameValues);

            // New items get CI_STATUS 0 and the success-edge CISTATE. That is the one state
            // CentralIndexSearchCriteriaPITVersions counts as active.
            int cistatus = 0;
            AddNameValue(ref nameValues, "CI_STATUS", cistatus.ToString());

            string cistate = Constants.CI_STATE_SUCCESS_EDGE;
            AddNameValue(ref nameValues, "CISTATE", cistate);

            // From here on, each Teams field is added only when its matching is...Set flag is
            // true, so an unset value is left out rather than sent empty. Enum values are stored
            // in their integer form.
            if (teamsData.isteamsItemTypeSet)
            {
                AddNameValue(ref nameValues, "TEAMS_ITEM_TYPE", ((int)teamsData.teamsItemType).ToString());
            }
            if (teamsData.isteamsItemIdSet)
            {
                AddNameValue(ref nameValues, "TEAMS_ITEM_ID", teamsData.teamsItemId);
            }
            if (teamsData.isteamsItemNameSet)
            {
                // itemName is kept so the extension can be derived from it under file data.
                itemName = teamsData.teamsItemName;
                AddNameValue(ref nameValues, "TEAMS_ITEM_NAME", itemName);
            }

            // team info
            if (teamsData.issrcTeamInfoSet)
            {
                if (teamsData.srcTeamInfo.issrcTeamNameSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_NAME", teamsData.srcTeamInfo.srcTeamName);
                }
                if (teamsData.srcTeamInfo.issrcTeamGUIDSet)
                {
                    // TEAMS_GUID is lower-cased like the team GUID used in the item guid.
                    AddNameValue(ref nameValues, "TEAMS_GUID", teamsData.srcTeamInfo.srcTeamGUID.ToLower());
                }
                if (teamsData.srcTeamInfo.issrcTeamSmtpAddressSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_SMTP", teamsData.srcTeamInfo.srcTeamSmtpAddress);
                }
            }

            // group data
            if (teamsData.isgroupDataSet)
            {
                if (teamsData.groupData.isteamSmtpSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_GROUP_SMTP", teamsData.groupData.teamSmtp);
                }
                if (teamsData.groupData.isteamVisibilitySet)
                {
                    AddNameValue(ref nameValues, "TEAMS_GROUP_VISIBILITY", teamsData.groupData.teamVisibility);
                }
            }

            // channel data
            if (teamsData.ischannelDataSet && teamsData.channelData.ischannelTypeSet)
            {
                AddNameValue(ref nameValues, "TEAMS_CHANNEL_TYPE", teamsData.channelData.channelType);
            }

            // tab data
            if (teamsData.istabDataSet)
            {
                if (teamsData.tabData.istabTypeSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_TAB_TYPE", teamsData.tabData.tabType);
                }
                if (teamsData.tabData.iscanvasIdSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_TAB_CANVAS_ID", teamsData.tabData.canvasId);
                }
            }

            // conversation data
            if (teamsData.isconvDataSet)
            {
                if (teamsData.convData.isconvItemTypeSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_ITEM_TYPE", ((int)teamsData.convData.convItemType).ToString());
                }
                if (teamsData.convData.isteamsConvMessageTypeSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_MESSAGE_TYPE", teamsData.convData.teamsConvMessageType);
                }
                if (teamsData.convData.isteamsConvSubjectSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_SUBJECT", teamsData.convData.teamsConvSubject);
                }
                if (teamsData.convData.isteamsConvImportanceSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_IMPORTANCE", teamsData.convData.teamsConvImportance);
                }
                if (teamsData.convData.isteamsConvSenderTypeSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_SENDER_TYPE", ((int)teamsData.convData.teamsConvSenderType).ToString());
                }
                if (teamsData.convData.isteamsConvSenderIdSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_SENDER_ID", teamsData.convData.teamsConvSenderId);
                }
                if (teamsData.convData.isteamsConvSenderNameSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_SENDER_NAME", teamsData.convData.teamsConvSenderName);
                }
                if (teamsData.convData.isteamsConvAttachmentListSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_ATTACHMENT_LIST", teamsData.convData.teamsConvAttachmentList);
                }
                if (teamsData.convData.isteamsConvAttachmentCountSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_ATTACHMENT_COUNT", ((int)teamsData.convData.teamsConvAttachmentCount).ToString());
                }
                if (teamsData.convData.isteamsConvHasRepliesSet)
                {
                    // Booleans are stored as the TRUE_STRING and FALSE_STRING constants of
                    // CentralIndexSearchCriteria.
                    AddNameValue(ref nameValues, "TEAMS_CONV_HAS_REPLIES", teamsData.convData.teamsConvHasReplies ? CentralIndexSearchCriteria.TRUE_STRING: CentralIndexSearchCriteria.FALSE_STRING);
                }
                if (teamsData.convData.isteamsConvHasHostedContentsSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_CONV_HAS_HOSTED_CONTENT", teamsData.convData.teamsConvHasHostedContents ? CentralIndexSearchCriteria.TRUE_STRING : CentralIndexSearchCriteria.FALSE_STRING);
                }
            }

            // file data
            if (teamsData.isfileDataSet)
            {
                if (teamsData.fileData.isteamsFileCreatorTypeSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_FILE_CREATOR_TYPE", ((int)teamsData.fileData.teamsFileCreatorType).ToString());
                }
                if (teamsData.fileData.isteamsFileCreatorIdSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_FILE_CREATOR_ID", teamsData.fileData.teamsFileCreatorId);
                }
                if (teamsData.fileData.isteamsFileCreatorNameSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_FILE_CREATOR_NAME", teamsData.fileData.teamsFileCreatorName);
                }
                if (teamsData.fileData.isteamsFileModifierTypeSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_FILE_MODIFIER_TYPE", ((int)teamsData.fileData.teamsFileModifierType).ToString());
                }
                if (teamsData.fileData.isteamsFileModifierIdSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_FILE_MODIFIER_ID", teamsData.fileData.teamsFileModifierId);
                }
                if (teamsData.fileData.isteamsFileModifierNameSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_FILE_MODIFIER_NAME", teamsData.fileData.teamsFileModifierName);
                }
                if (teamsData.fileData.isteamsFileMimeTypeSet)
                {
                    AddNameValue(ref nameValues, "TEAMS_FILE_MIME_TYPE", teamsData.fileData.teamsFileMimeType);
                }
                // itemName is set only when the item name flag is set; file data without a name
                // adds no EXT_NAME.
                int itemNameIndexOf = itemName?.LastIndexOf('.') ?? -1;
                // The extension is the text after the last dot of the item name. Example:
                // "plan.v2.docx" has its last dot at index 7, which gives "docx". A name ending in
                // a dot gives an empty extension, and a name with no dot adds no EXT_NAME.
                if (itemNameIndexOf != -1)
                {
                    string teamsItemExtention = itemName.Substring(itemNameIndexOf + 1);      
                    AddNameValue(ref nameValues, "EXT_NAME", teamsItemExtention);
                }
            }

            // The data type is set on the item only after all pairs are built. The list then fills
            // the NameValueMaps created earlier.
            cvCentralIndexItem.datatype = datatype;
            cvCentralIndexItem.customProperties.nameValues = nameValues;
            return 0;
        }

        public List<AppMsg.CVCentralIndexItem> ConvertGResultItems(uint commcellno, long jobid, string backupsetGuid, string appGuid, string viewId,
            string componentId, List<DM2ContentIndexingMsg.GResultItem> GResultItemsList)
        {
            // The commcell number, job id, backupset, app, view and component are stored on this
            // parser before any item is mapped, replacing any earlier values. The output has one
            // item for each input item, in the same order.
            List<AppMsg.CVCentralIndexItem> rslt = new List<AppMsg.CVCentralIndexItem>();
            this.commcellno = commcellno;
            this.jobid = jobid;
            this.backupsetGuid = backupsetGuid;
            this.appGuid = appGuid;
            this.viewId = viewId;
            this.componentId = componentId;
            foreach (DM2ContentIndexingMsg.GResultItem gritem in GResultItemsList)
            {
                AppMsg.CVCentralIndexItem item = new AppMsg.CVCentralIndexItem();
                IndexingMsg.IdxItem idxitem = new IndexingMsg.IdxItem();
                idxitem.fsItem = new IndexingMsg.FSItem();

                if (gritem.iscustomPropertiesSet)
                {
                    // Only SIZE_ON_DISK is read from the custom properties, into mediaSize; all
                    // other pairs are ignored.
                    foreach (DM2ContentIndexingMsg.NameValueMap nameValue in gritem.customProperties.nameValues)
                    {
                        if (nameValue.name == "SIZE_ON_DISK")
                        {
                            // SIZE_ON_DISK is parsed as a long, the type of mediaSize, so a value
                            // that is not a number throws.
                            idxitem.fsItem.mediaSize = long.Parse(nameValue.value);
                        }
                    }
                }
                idxitem.fsItem.versionGuid = gritem.documentId;
                idxitem.fsItem.objectGuid = gritem.cvObjectGuid;
                idxitem.fsItem.path = gritem.filePath;
                idxitem.fsItem.parentGuid = gritem.parentGuid;
                idxitem.fsItem.size = gritem.sizeKB;
                // aFileOffset fills the offset that IsValidItem checks, but validation is turned
                // off on this path.
                idxitem.fsItem.offset = gritem.aFileOffset;
                idxitem.fsItem.modifiedtime = gritem.modifiedTime;
                // Flags are rebuilt from dataType alone: 1 for a folder and 0 for anything else,
                // which the add mapping reads back through its directory flag test.
                idxitem.fsItem.flags = (uint)(gritem.dataType == (int)IndexingMsg.ItemType.Item_Folder ? 1 : 0);
                idxitem.fsItem.changetime = 0;
                idxitem.fsItem.backupTime = gritem.backupTime;
                idxitem.fsItem.afileNumber = (uint)gritem.aFileId;

                idxitem.metaData = new IdxMetadataMsg.IdxMetaData();
                idxitem.metaData.teamsData = new IdxMetadataMsg.TeamsData();
                // Teams metadata comes from the result's app-specific Teams item. If that item is
                // null, SetAttributesForAddItem throws CustomException 1001 and the whole
                // conversion stops.
                idxitem.metaData.teamsData = gritem.appSpecific.teamsItem;
                // Validation is skipped for rebuilt items and the return code is not checked, so
                // every mapped item is added to the result.
                SetAttributesForAddItem(idxitem, ref item, false);
                rslt.Add(item);
            }
            return rslt;
        }
    }
}
