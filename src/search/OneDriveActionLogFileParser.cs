/*
 * Turns OneDrive action-log items into central index items whose properties are name/value pairs.
 * SetAttributesForAddItem first takes the mailbox GUID from the item path. If the path lacks the
 * OneDrive prefix, the path is rebuilt using the last GUID this instance saw or, when enabled, a
 * GUID cached per job and stream. Mailbox display details are kept in a static map shared by all
 * instances, and the property list is then built by the public overload. ConvertGResultItems
 * rebuilds items from search results and runs them through the same add path. Deletes only record
 * DATE_DELETED.
 */
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using CVNetworkInterface;
using DM2ContentIndexingMsg;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using IdxMetadataMsg;
using IndexingMsg;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.search
{
    public class OneDriveActionLogFileParser : ActionLogFileParser
    {
        /// <summary>
        /// Paths are expected as "\OneDrive\&lt;guid&gt;\...", so splitting "\OneDrive\g1\a.txt" on
        /// backslashes gives "", "OneDrive", "g1", "a.txt", and index 2 is the GUID.
        /// </summary>
        private const string ONEDRIVEROOTFILEPATHPREFIX = "\\OneDrive\\";
        /// <summary>
        /// The GUID from the most recent path that had the prefix; CorrectInvalidPath lends it to
        /// later items whose paths lack one.
        /// </summary>
        private string lastMailboxGUID;
        /// <summary>
        /// Static, so it is shared by every parser instance; entries are only added, and TryAdd
        /// keeps the first value stored for a key.
        /// </summary>
        private static ConcurrentDictionary<string, MailBoxInfoTuple> mbxInfoMap = new ConcurrentDictionary<string, MailBoxInfoTuple>();
        private struct MailBoxInfoTuple
        {
            public string displayName, smtpAddress;

            public MailBoxInfoTuple(string dName, string sAddr)
            {
                displayName = dName;
                smtpAddress = sAddr;
            }
        }

        private const string ENABLESTREAMMAILBOXGUIDCACHING = "OneDriveEnableStreamMailboxGUIDCaching";
        /// <summary>
        /// Filled with jobid and streamId, e.g. job 12 and stream 3 give "OneDrive_12_3", so
        /// parsers for the same job and stream share one cached GUID.
        /// </summary>
        private const string LASTMAILBOXGUIDSTREAMCACHEKEY = "OneDrive_{0}_{1}";
        private static Boolean enableStreamMailboxGUIDCaching;
        private const int LASTMAILBOXGUIDSTREAMCACHETIMEOUT = 18000;
        /// <summary>
        /// Fixed at false for this parser; the base class decides what this switch controls.
        /// </summary>
        protected override bool ProcessAfileInfoCmd 
        { 
            get 
            { 
                return false; 
            } 
        }

        public OneDriveActionLogFileParser(int apid, int clientId, string filepath, string destinationPath) : base(apid, clientId, filepath, destinationPath)
        {
        }

        /// <summary>
        /// Runs once when the type is first used, so the caching setting is read a single time and
        /// defaults to off.
        /// </summary>
        static OneDriveActionLogFileParser()
        {
            String functionTag = "OneDriveActionLogFileParser:OneDriveActionLogFileParser";
            enableStreamMailboxGUIDCaching = dmConf.GetGenericBoolVal(ENABLESTREAMMAILBOXGUIDCACHING, false);
            if (enableStreamMailboxGUIDCaching)
            {
                IndexBatchLogger.Logger.DebugLvl(functionTag, 2, "Caching of Mailbox GUID from last valid item detected using the key ~DM2WebSearchServer\\{0}", ENABLESTREAMMAILBOXGUIDCACHING);
            }
        }

        /// <summary>
        /// Returns the GUID token only when the path starts with the prefix under an exact,
        /// case-sensitive comparison. Otherwise it returns null. A found GUID also updates
        /// lastMailboxGUID and, with caching on, the shared cache, so this call has side effects
        /// even when only the return value is needed.
        /// </summary>
        private String ExtractUserMbxGUID(String path)
        {
            String functionTag = "OneDriveActionLogFileParser:ExtractUserMbxGUID";
            String output = null;
            if (!string.IsNullOrWhiteSpace(path))
            {
                String[] tokens = path.Split('\\');
                // The length check guards the index; "\OneDrive\" splits into three tokens, so
                // tokens[2] is "" and is treated below as not found.
                if (tokens.Length > 2 && path.StartsWith(ONEDRIVEROOTFILEPATHPREFIX, StringComparison.Ordinal))
                {
                    output = tokens[2];
                }
            }
            if (!String.IsNullOrEmpty(output))
            {
                IndexBatchLogger.Logger.DebugLvl(functionTag, 4, "Setting LastMailBoxGUID as [{0}]", output);
                this.lastMailboxGUID = output;
                if (enableStreamMailboxGUIDCaching)
                {
                    CacheImpl.AddWithExpiry(String.Format(LASTMAILBOXGUIDSTREAMCACHEKEY, jobid, streamId), output, CacheImpl.CacheEntity.MBX_GUID_FROM_LASTVALIDITEM, 0, LASTMAILBOXGUIDSTREAMCACHETIMEOUT);
                }
            }
            return output;
        }
        /// <summary>
        /// Prefixes the path with "\OneDrive\&lt;lastMailboxGUID&gt;". When this instance has no
        /// GUID yet, the value is taken from the cache if caching is on. If there is no GUID from
        /// either source, the method throws and the item is not converted.
        /// </summary>
        private void CorrectInvalidPath(ref String path)
        {
            String functionTag = "OneDriveActionLogFileParser:CorrectInvalidPath";
            if (String.IsNullOrEmpty(this.lastMailboxGUID))
            {
                if (OneDriveActionLogFileParser.enableStreamMailboxGUIDCaching)
                {
                    String cacheKey = String.Format(OneDriveActionLogFileParser.LASTMAILBOXGUIDSTREAMCACHEKEY, this.jobid, this.streamId);
                    String lastMailBoxGUID = (String)CacheImpl.Get(cacheKey, CacheImpl.CacheEntity.MBX_GUID_FROM_LASTVALIDITEM);
                    if (!String.IsNullOrEmpty(lastMailBoxGUID))
                    {
                        IndexBatchLogger.Logger.DebugLvl(functionTag, 2, "Auto corrected invalid File Path [{0}] in action logs with info from last mailbox guid in the stream with key [{1}] , value [{2}]", path, cacheKey, lastMailBoxGUID);
                        // Storing the cached value on the instance means later items in this
                        // parser skip the cache lookup.
                        this.lastMailboxGUID = lastMailBoxGUID;
                    }
                    else
                    {
                        IndexBatchLogger.Logger.DebugLvl(functionTag, 1, "Auto correct failed for the the invalid File Path [{0}] in action logs with caching using the key [{1}]", path, cacheKey);
                        throw new System.Exception("Invalid file path in action logs which cannot be auto corrected");
                    }
                }
                else
                {
                    IndexBatchLogger.Logger.DebugLvl(functionTag, 1, "Auto correct failed for the the invalid File Path [{0}] in action logs", path);
                    throw new System.Exception("Invalid file path in action logs which cannot be auto corrected");
                }
            }
            // ElementAt(0) requires a non-empty path. With GUID "g1", both "Docs\a.txt" and
            // "\Docs\a.txt" become "\OneDrive\g1\Docs\a.txt".
            string oneDriverPath = OneDriveActionLogFileParser.ONEDRIVEROOTFILEPATHPREFIX + this.lastMailboxGUID + (path.ElementAt(0) == '\\' ? "" : "\\") + path;
            IndexBatchLogger.Logger.DebugLvl(functionTag, 2, "Invalid File Path [{0}] in action logs and auto corrected to [{1}]", path, oneDriverPath);
            path = oneDriverPath;
        }

        /// <summary>
        /// Sets attributes for adding item
        /// </summary>
        protected override long SetAttributesForAddItem(IdxItem idxitem, ref CVCentralIndexItem cvCentralIndexItem)
        {
            // Guid and itemPath are set first; itemPath is overwritten below if the path has to be
            // corrected.
            FSItem fsItem = idxitem.fsItem;
            cvCentralIndexItem.guid = fsItem.objectGuid;
            cvCentralIndexItem.itemPath = fsItem.path;
            cvCentralIndexItem.customProperties = new NameValueMaps();

            List<NameValueMap> nameValues = new List<NameValueMap>();
            int datatype = 1;

            // This call also records the GUID, so a valid path here lets later prefix-less items
            // in the same stream be corrected.
            String mailBoxGUID = ExtractUserMbxGUID(fsItem.path);
            if (String.IsNullOrEmpty(mailBoxGUID))
            {
                String oneDrivePath = fsItem.path;
                this.CorrectInvalidPath(ref oneDrivePath);
                mailBoxGUID = this.lastMailboxGUID;
                fsItem.path = oneDrivePath;
                cvCentralIndexItem.itemPath = oneDrivePath;

                // Items that arrive without a parent are attached to the mailbox GUID as their
                // parent.
                if (String.IsNullOrEmpty(fsItem.parentGuid))
                {
                    fsItem.parentGuid = this.lastMailboxGUID;
                }
            }

            MbxInfo mbxInfoObj = idxitem?.metaData?.cloudAppsV2Data?.mbxInfo;
            MailBoxInfoTuple mbxInfo;
            // The first item carrying mailbox metadata for a GUID decides its entry. The display
            // name is "Name (smtp)", e.g. "Ann (a@x)", when a name is set, and an empty string
            // otherwise. Mailboxes seen with no metadata and no entry fall back to "NA".
            if (mbxInfoObj != null && !mbxInfoMap.ContainsKey(mailBoxGUID))
            {
                string MbxDisplayName = "";
                if (mbxInfoObj.isnameSet)
                {
                    MbxDisplayName = mbxInfoObj.name + " (" + mbxInfoObj.smtpAddress + ")";
                }
                mbxInfo = new MailBoxInfoTuple(MbxDisplayName, mbxInfoObj.smtpAddress);
                mbxInfoMap.TryAdd(mailBoxGUID, mbxInfo);
            }
            else if (mbxInfoMap.ContainsKey(mailBoxGUID))
            {
                mbxInfo = mbxInfoMap[mailBoxGUID];
            }
            else
            {
                mbxInfo = new MailBoxInfoTuple("NA", "NA");
            }

            CloudAppsV2 cloudAppV2MetaData = idxitem?.metaData?.cloudAppsV2Data;
            if (cloudAppV2MetaData != null && cloudAppV2MetaData.iscloudAppsV2nodeTypeSet)
            {
                int nodeTypeInt = (int)cloudAppV2MetaData.cloudAppsV2nodeType;
                // Only node type values above 2 produce an ObjectType property; lower values add
                // nothing.
                if (nodeTypeInt > 2)
                {
                    this.AddNameValue(ref nameValues, "ObjectType", nodeTypeInt.ToString());
                }
            }

            // Metadata is dropped only after the mailbox and node-type values were read from it,
            // so the overload below receives the item with no metadata set.
            idxitem.ismetaDataSet = false;
            idxitem.metaData = null;

            // Passing true makes the overload add CI_STATUS. OWNER and OwnerName are appended
            // after everything it adds.
            this.SetAttributesForAddItem(idxitem, ref nameValues, ref datatype, true);
            this.AddNameValue(ref nameValues, "OWNER", mailBoxGUID);
            this.AddNameValue(ref nameValues, "OwnerName", mbxInfo.displayName);
            // The overload may have changed datatype to FOLDER, so it is read back only after that
            // call.
            cvCentralIndexItem.datatype = datatype;
            cvCentralIndexItem.customProperties.nameValues = nameValues;
            return 0L;
        }

        /// <summary>
        /// Does nothing unless fsItem is set. Properties are appended in a fixed order: GUIDs, view
        /// and component ids, path-derived values, flags, sizes, times, status and finally
        /// metadata.
        /// </summary>
        public override void SetAttributesForAddItem(IdxItem idxitem, ref List<NameValueMap> nameValueMaps, ref int datatype, bool bSetStatus)
        {
            if (idxitem.isfsItemSet)
            {
                FSItem fsItem = idxitem.fsItem;
                this.SetGUIDAttributes(ref idxitem, ref nameValueMaps);
                if (!string.IsNullOrWhiteSpace(viewId))
                {
                    this.AddNameValue(ref nameValueMaps, "IdxViewId", viewId);
                }
                if (!string.IsNullOrWhiteSpace(componentId))
                {
                    this.AddNameValue(ref nameValueMaps, "IdxComponentId", componentId);
                }
                this.AddNameValue(ref nameValueMaps, "CI_URL", fsItem.path);
                string fileName = pathImpl.GetFileName(fsItem.path);
                string directoryName = pathImpl.GetDirectoryName(fsItem.path);
                // The first 10 characters hold "\OneDrive\", so searching from index 10 finds the
                // backslash after the GUID. For example, "\OneDrive\g1\Docs" becomes "\Docs", and
                // "\OneDrive\g1" or anything shorter than 11 characters becomes "\".
                if (directoryName.Length < 11 || directoryName.IndexOf('\\', 1) == -1 || directoryName.IndexOf('\\', 10) == -1)
                {
                    directoryName = "\\";
                }
                else
                {
                    directoryName = directoryName.Substring(directoryName.IndexOf('\\', 10));
                }
                this.AddNameValue(ref nameValueMaps, "FILE_FOLDER", directoryName);
                if (fileName.Any<char>())
                {
                    this.AddNameValue(ref nameValueMaps, "FILE_NAME", fileName);
                }
                this.SetAttributesFromFlags(fsItem.flags, ref nameValueMaps);

                // Flag bit 1 marks a folder, as in the delete and conversion code. For files,
                // EXT_NAME is the text after the last dot ("a.tar.gz" gives "gz") and SIZEINKB is
                // added.
                if ((fsItem.flags & 1U) == 0U)
                {
                    int num = fileName.LastIndexOf('.');
                    if (num != -1)
                    {
                        string str = fileName.Substring(num + 1);
                        this.AddNameValue(ref nameValueMaps, "EXT_NAME", str);
                    }
                    this.AddNameValue(ref nameValueMaps, "SIZEINKB", fsItem.size.ToString());
                }
                else
                {
                    //this is folder set data type to FOLDER, to support browse in UI 
                    datatype = (int)DM2CentralIndexDataCriteria.DataTypes.FOLDER;
                }

                this.AddNameValue(ref nameValueMaps, "DATA_TYPE", datatype.ToString());
                this.AddNameValue(ref nameValueMaps, "MODIFIEDTIME", fsItem.modifiedtime.ToString());
                this.AddNameValue(ref nameValueMaps, "IdxFlags", fsItem.flags.ToString());

                this.AddNameValue(ref nameValueMaps, "SIZE_ON_DISK", fsItem.mediaSize.ToString());

                this.SetCaltanoPropsForAddItem(idxitem, ref nameValueMaps);
                if (bSetStatus)
                {
                    // CI_STATUS is 3 for folders and 0 for everything else.
                    int num = 0;
                    if (datatype == (int)DM2CentralIndexDataCriteria.DataTypes.FOLDER)
                    {
                        num = 3;
                    }
                    this.AddNameValue(ref nameValueMaps, "CI_STATUS", num.ToString());
                }
                // Zero or negative change times are left out; ConvertGResultItems sets 0, so its
                // items never get FILE_CHANGE_TIME.
                if (fsItem.changetime > 0L)
                {
                    this.AddNameValue(ref nameValueMaps, "FILE_CHANGE_TIME", fsItem.changetime.ToString());
                }
                this.AddNameValue(ref nameValueMaps, "IS_VISIBLE", CentralIndexSearchCriteria.TRUE_STRING);

                this.SetAttributesFromMetadata(ref idxitem, ref nameValueMaps);
            }
        }
        
        /// <summary>
        /// Sets GUID attributes
        /// </summary>
        public override void SetGUIDAttributes(ref IdxItem idxItem, ref List<NameValueMap> nameValueMaps)
        {
            FSItem fsItem = idxItem.fsItem;
            this.AddNameValue(ref nameValueMaps, "CV_TURBO_GUID", fsItem.versionGuid);
            this.AddNameValue(ref nameValueMaps, "CV_OBJECT_GUID", fsItem.objectGuid);
            this.AddNameValue(ref nameValueMaps, "PARENT_GUID", fsItem.parentGuid);

            String mailBoxGUID = ExtractUserMbxGUID(fsItem.path);
            
            // On the SetAttributesForAddItem path, the path has already been corrected, so the
            // GUID is found here. For a path without the prefix, mailBoxGUID is null.
            string contentid = criteria.FormatGuid(fsItem.versionGuid, true, mailBoxGUID);
            this.AddNameValue(ref nameValueMaps, "CONTENTID", contentid);
        }

        protected override long SetAttributesForDelItem(IdxItem idxItem, ref CVCentralIndexItem cvCentralIdxItem)
        {
            FSItem fsItem = idxItem.fsItem;
            cvCentralIdxItem.guid = fsItem.objectGuid;
            int datatype = 1;
            // The same folder bit decides the datatype; a delete carries only its deletion time as
            // a custom property.
            if ((fsItem.flags & 1U) > 0U)
            {
                datatype = (int)DM2CentralIndexDataCriteria.DataTypes.FOLDER;
            }
            cvCentralIdxItem.datatype = datatype;
            cvCentralIdxItem.itemPath = fsItem.path;
            cvCentralIdxItem.customProperties = new NameValueMaps();
            List<NameValueMap> nameValues = new List<NameValueMap>();
            this.AddNameValue(ref nameValues, "DATE_DELETED", fsItem.backupTime.ToString());
            cvCentralIdxItem.customProperties.nameValues = nameValues;
            return 0L;
        }

        /// <summary>
        /// Each instance field is set before the loop because the add path reads them, e.g. viewId
        /// and componentId for property values. One instance handles the whole list, so
        /// lastMailboxGUID carries from one result to the next.
        /// </summary>
        public List<CVCentralIndexItem> ConvertGResultItems(uint commcellno, long jobid, string backupsetGuid, string appGuid, string viewId, string componentId, List<GResultItem> GResultItemsList)
        {
            List<CVCentralIndexItem> CVCentralIndexItems = new List<CVCentralIndexItem>();
            this.commcellno = commcellno;
            this.jobid = jobid;
            this.backupsetGuid = backupsetGuid;
            this.appGuid = appGuid;
            this.viewId = viewId;
            this.componentId = componentId;
            foreach (GResultItem gResultItem in GResultItemsList)
            {
                CVCentralIndexItem CVCentralIndexItem = new CVCentralIndexItem();
                String mailbox = gResultItem?.appSpecific?.eMail?.mailBox;
                String ownerInfo = gResultItem?.nfsCacheInfo?.ownerInfo;
                IndexingMsg.IdxItem idxItem = new IndexingMsg.IdxItem();
                idxItem.fsItem = new IndexingMsg.FSItem();

                // Flags and media size are parsed with uint.Parse and long.Parse, so a non-numeric
                // value throws and stops the whole conversion.
                foreach (DM2ContentIndexingMsg.NameValueMap nameValueMap in gResultItem.customProperties.nameValues)
                {
                    if (nameValueMap.name == "CV_OBJECT_GUID")
                    {
                        idxItem.fsItem.objectGuid = nameValueMap.value;
                    }
                    else if (nameValueMap.name == "IdxFlags")
                    {
                        idxItem.fsItem.flags = uint.Parse(nameValueMap.value);
                    }
                    else if (nameValueMap.name == "SIZE_ON_DISK")
                    {
                        idxItem.fsItem.mediaSize = long.Parse(nameValueMap.value);
                    }
                }

                // Seeds the shared map with the result's mailbox name as display name and no SMTP
                // address. Because the first entry wins, this value is kept for that owner key.
                if (ownerInfo != null && !mbxInfoMap.ContainsKey(ownerInfo))
                {
                    MailBoxInfoTuple mbxInfo = new MailBoxInfoTuple(mailbox, null);
                    mbxInfoMap.TryAdd(ownerInfo, mbxInfo);
                }

                idxItem.fsItem.path = gResultItem.filePath;
                idxItem.fsItem.parentGuid = gResultItem.parentGuid;
                idxItem.fsItem.versionGuid = gResultItem.turboGuid;
                idxItem.fsItem.size = gResultItem.sizeKB;
                idxItem.fsItem.offset = gResultItem.aFileOffset;
                idxItem.fsItem.modifiedtime = (long)gResultItem.modifiedTime;
                // The directory or regular-file mode follows the folder bit parsed from IdxFlags
                // above.
                idxItem.fsItem.mode = ((idxItem.fsItem.flags & 1U) > 0U) ? S_IFDIR : S_IFREG;
                idxItem.fsItem.changetime = 0L;
                idxItem.fsItem.backupTime = (long)gResultItem.backupTime;
                idxItem.fsItem.afileNumber = (uint)gResultItem.aFileId;

                idxItem.metaData = new IdxMetaData();
                idxItem.metaData.cloudAppsV2Data = new CloudAppsV2();
                idxItem.metaData.cloudAppsV2Data.cloudAppsV2NodeName = gResultItem.fileName;

                this.SetAttributesForAddItem(idxItem, ref CVCentralIndexItem);
                CVCentralIndexItems.Add(CVCentralIndexItem);

            }
            return CVCentralIndexItems;
        }

        protected override void SetGUIDAttributesForAFileInfo(uint afileNumber, bool isUpdateCommand, ref List<NameValueMap> nameValueMaps)
        {
            String contentId = this.GetContentIdForAfileNumber(afileNumber);
            this.AddNameValue(ref nameValueMaps, "contentid", contentId);
        }

        /// <summary>
        /// Rejects a null item, a missing fsItem and a null or empty path alike, logging each at
        /// level 1.
        /// </summary>
        protected override bool IsValidItem(IndexingMsg.IdxItem idxItem)
        {
            String functionTag = "OneDriveActionLogFileParser:IsValidItem";
            if (String.IsNullOrEmpty(idxItem?.fsItem?.path))
            {
                IndexBatchLogger.Logger.DebugLvl(functionTag, 1, "OneDrive: Skipping item with empty path");
                return false;
            }
            return true;
        }
    }
}
