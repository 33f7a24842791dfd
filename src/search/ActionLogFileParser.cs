/*
 * Reads a binary action log file and turns its indexing commands into batched requests for a
 * central index. Process skips a fixed-size prefix and decodes a length-prefixed LogHeader whose
 * stream info fills the job, commcell, backupset and view fields. It then decodes each later
 * record until a LogFooter or the end of the file. For each command in a command list, the add,
 * delete, path-modify and afile-info builders fill a CVCentralIndexItem with name/value
 * properties, and Process groups these items into requests passed to AddRequest. The builders read
 * the header fields, so they only give meaningful values once Process has read the header, and
 * hard-link resolution needs each primary link to appear earlier in the same file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using AppMsg;
using NameValueMap = AppMsg.NameValueMap;
using NameValueMaps = AppMsg.NameValueMaps;
using CvEntitiesMsg;
using CvEnums;
using com.pelvevel.biz.common;
using com.pelvevel.biz.task;
using com.pelvevel.biz.webservices.schedulemgmt;
using DM2WebDB;
using CVManagedLogger;
using System.Security.Cryptography;
using DM2ContentIndexingMsg;
using ICSharpCode.SharpZipLib.Tar;
using IdxMetadataMsg;
using IndexingMsg;
using XmlManagedMsg;
using System.Security.Cryptography.X509Certificates;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Subclasses steer the output through the virtual hooks (GetCiServers, ProcessAfileInfoCmd,
    /// ShouldIndexDirectorySize, NoCommitOnOperationChange, IsValidItem and the attribute
    /// builders). One instance parses one file, and its hard-link table carries state from item to
    /// item within that file.
    /// </summary>
    public class ActionLogFileParser : InMemoryCollectFileParser
    {
        /// <summary>
        /// commcellId through componentId keep their defaults until Process decodes the log header.
        /// commcellId is passed to the valid-offset lookup, and commcellno is written as COMMCELLNO
        /// and CommcellNumber.
        /// </summary>
        protected uint commcellId = 0;
        protected uint commcellno= 0;
        protected Int64 jobid = 0;
        /// <summary>
        /// jobtype holds the header's bkpType. The IDX_JOB_LIVE_CRAWL bit in it switches GUID
        /// handling to raw object GUIDs and adds the data source properties.
        /// </summary>
        protected Int64 jobtype = 0;
        protected Int64 jobflags = 0;
        /// <summary>
        /// backupsetGuid salts every hashed object GUID and afile content id, so two backupsets
        /// with the same object GUID still get distinct index keys.
        /// </summary>
        protected string backupsetGuid;
        protected string streamId;
        /// <summary>
        /// viewId comes from the header's database info. "[System State]" is rewritten to
        /// "SystemState", which marks afile info items as system state, and viewId is also part of
        /// every per-afile CONTENTID hash.
        /// </summary>
        protected string viewId;
        protected string componentId;
        protected string appGuid;
        /// <summary>
        /// idxAppType selects the cloud instance type, the data source type and the VM properties.
        /// It also decides whether APPTYPE is looked up from the subclient.
        /// </summary>
        protected int idxAppType;
        /// <summary>
        /// Built once in the constructor from the CI servers; every FormatGuid call that turns a
        /// hash or raw GUID into a stored id goes through it.
        /// </summary>
        protected CentralIndexSearchCriteria criteria;
        /// <summary>
        /// May be null. When set, it can carry a routing key, turn on the afile offset check, or
        /// reduce add commands to afile info fields only.
        /// </summary>
        private IndexingOptions indexingOptions;
        /// <summary>
        /// Looked up once per parser. When true, GUIDs are sent raw, CONTENTID becomes
        /// object!version_subclient, and CM_STATUS is added.
        /// </summary>
        protected bool isCMSubclient;
        /// <summary>
        /// The first entry's dataSourceId is written for live-crawl items, so those jobs need at
        /// least one server in the list.
        /// </summary>
        protected List<CIServer> ciservers;
        /// <summary>
        /// Only loaded in Process for the EVMANDROIDAPPAGENT app type, and only read for that type
        /// when building add-item properties.
        /// </summary>
        private VMDetails vmDetails;
        private CommonMsg.VSVendor vsVendor;
        private const int IDX_JOB_LIVE_CRAWL = 4096;
        // The queue of parsed requests holds a batch of index items and some to spare.
        private int IDX_REQUEST_SIZE => IndexBatchSize;
        /// <summary>
        /// When false, afile info commands still build their request, but Process drops it instead
        /// of passing it to AddRequest.
        /// </summary>
        protected virtual bool ProcessAfileInfoCmd => true;
        /// <summary>
        /// Called from the constructor, so an override runs before the derived class's own
        /// constructor body and can't rely on fields that body sets.
        /// </summary>
        protected virtual List<CIServer> GetCiServers()
        {
            return SearchImpl.GetCIServer(subclientId, 0, null);
        }
        /// <summary>
        /// With the default false, items with the FileFlagMask bit set get no SIZEINKB property.
        /// </summary>
        protected virtual bool ShouldIndexDirectorySize => false;
        protected SearchImpl impl = new SearchImpl();

        /// <summary>
        /// Maps each hard-link primary's version GUID to its afile offset and, for symbolic links,
        /// its link text. Later secondary links copy these values, so the table lives for the whole
        /// file.
        /// </summary>
        private Dictionary<string, Tuple<Int64, string>> linkedVersionGUidToOffset = new Dictionary<string, Tuple<Int64,string>>();

        protected uint S_IFDIR = 16384u;
        protected uint S_IFREG = 32768u;

        /// <summary>
        /// Base and local fields are both assigned here. The CI server list is fetched before
        /// criteria is created because criteria is built from it, and the case-manager check is a
        /// separate client lookup made once per parser.
        /// </summary>
        public ActionLogFileParser(int apid, int clientId, string filepath, 
        string destinationPath, IndexingOptions indexingOptions = null) : base(apid, clientId,  filepath, destinationPath)
        {
            this.subclientId = apid;
            this.filePath = filepath;
            this.destinationPath = destinationPath;
            this.clientId = clientId;
            this.indexingOptions = indexingOptions;
            this.ciservers = this.GetCiServers();
            this.criteria =  CentralIndexSearchCriteria.Create(apid, this.ciservers);

            dmClient obj = new dmClient();
            this.isCMSubclient = obj.IsCaseMgrSubclient(apid);
        }

        /// <summary>
        /// Same as the main constructor, with no destination path and no indexing options.
        /// </summary>
        public ActionLogFileParser(int apid, int clientId, string filepath) : this(apid, clientId, filepath, null) { }

        /// <summary>
        /// Adds a single-value entry only when the name has visible characters and the value isn't
        /// null. An empty string value is still added, so callers that want to skip empty text test
        /// its length first.
        /// </summary>
        protected void AddNameValue(ref List<NameValueMap> nameValueMaps, string name, string value)
        {
            if (!string.IsNullOrWhiteSpace(name) && value != null)
            {
                NameValueMap map = new NameValueMap();
                map.name = name;
                map.value = value;
                nameValueMaps.Add(map);
            }
        }

        /// <summary>
        /// List form: the entry is skipped for a blank name or for a null or empty list, so no
        /// property is stored with zero values.
        /// </summary>
        protected void AddNameValue(ref List<NameValueMap> nameValueMaps, string name, List<string> values)
        {
            if (!string.IsNullOrWhiteSpace(name) && (values?.Count > 0))
            {
                NameValueMap map = new NameValueMap();
                map.name = name;
                map.values = values;
                nameValueMaps.Add(map);
            }
        }
       
        /// <summary>
        /// Split always returns at least one element for a non-null string, so any non-null value
        /// goes to the list form. For example, "a;b" becomes [a, b] and "" becomes a one-item list
        /// holding an empty string. Only a null value reaches the else branch, where AddNameValue
        /// adds nothing.
        /// </summary>
        protected void AddMultiValueField(ref List<NameValueMap> nameValues, string name, string value)
        {
            string[] values = value?.Split(";");
            if (values?.Count() > 0)
            {
                this.AddNameValue(ref nameValues, name, values.ToList());
            }
            else
            {
                AddNameValue(ref nameValues, name, value);
            }
        }
        /// <summary>
        /// Parses entries of the form letter&lt;user|...&gt;, where the letter before '&lt;' is A
        /// for read-allowed or D for deny; other letters are skipped. A '?' letter, or a missing
        /// '|' or '&gt;' after the '&lt;', throws. For "A&lt;u1|x&gt;D&lt;u2|y&gt;", FILE_READACLS
        /// gets u1 and FILE_DENYACLS gets u2. Each list is added only when it holds a user.
        /// </summary>
        private void AddSecurityInfo(ref List<NameValueMap> nameValueMaps, String securityinfo)
        {
            NameValueMap readAccessControl = new NameValueMap();
            readAccessControl.name = "FILE_READACLS";
            readAccessControl.values = new List<String>();
            NameValueMap denyAccessControl = new NameValueMap();
            denyAccessControl.name = "FILE_DENYACLS";
            denyAccessControl.values = new List<String>();
            // Now trim it and set it.
            for (int i = securityinfo.IndexOf('<'); i >= 1; i = securityinfo.IndexOf('<', i + 1))
            {
                // The scan goes on only while each '<' found is at index 1 or later, because the
                // character before it picks the list; a '<' at index 0 or no further '<' ends it.
                // The user name runs from just after '<' up to the first '|' after it. The '>' is
                // searched for only to check that the entry is closed.
                int ei = securityinfo.IndexOf('|', i + 1);
                int ei2 = securityinfo.IndexOf('>', ei + 1);
                if (ei == -1 || ei2 == -1)
                {
                    throw new Exception("Error parsing security info");
                }
                string user = securityinfo.Substring((i + 1), (ei - (i + 1)));
                if (securityinfo[i - 1] == 'A')
                {
                    readAccessControl.values.Add(user);
                }
                else if (securityinfo[i - 1] == 'D')
                {
                    denyAccessControl.values.Add(user);
                }
                else if (securityinfo[i - 1] == '?')
                {
                    throw new Exception("Error parsing security info");
                }
            }
            if (readAccessControl.values.Count() > 0)
            {
                nameValueMaps.Add(readAccessControl);
            }
            if (denyAccessControl.values.Count() > 0)
            {
                nameValueMaps.Add(denyAccessControl);
            }
        }

        /// <summary>
        /// The object GUID and backupsetGuid are joined with no separator before hashing, giving a
        /// 32-character lowercase hex string.
        /// </summary>
        protected virtual string GetUniqueGUIDForObject(string objGuid)
        {
            // For file System Objects, we create the unique Object Guids with 
            // Object Guid + backupsetGuid  ( as disk libs from diffrent 
            // clients can have objects with same guid, this  makes the
            // object Guids unique across all the libs within a commcell
            string inputGuid = objGuid + this.backupsetGuid;
            string result = GetMD5Hash(inputGuid);
            return result;
        }

        /// <summary>
        /// Hashes the ASCII bytes of the input with MD5 and returns the 16 bytes as 32 lowercase
        /// hex digits. Encoding.ASCII turns any non-ASCII character into '?', so strings differing
        /// only in such characters hash alike.
        /// </summary>
        protected string GetMD5Hash(string input)
        {
            string generatedGuid = string.Empty;
            using (MD5 md5Hash = MD5.Create())
            {
                byte[] data = Encoding.ASCII.GetBytes(input);
                byte[] hashVal = md5Hash.ComputeHash(data);

                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < hashVal.Length; i++)
                {
                    sBuilder.Append(hashVal[i].ToString("X2"));
                }

                generatedGuid = sBuilder.ToString().ToLower();
            }
            return generatedGuid;
        }

        // This huristically adds routing
        protected string GetUniqueGuid(string turboGuid, string viewId, UInt32 afId, Int64 afof, string routingKey = null)
        {
            // The four parts are comma-joined before hashing. For example, version GUID v1, view
            // V, afile 3 and offset 1024 give "v1,V,3,1024", so the same version GUID at another
            // afile or offset yields another id. The hash then goes through criteria.FormatGuid
            // with the optional routing key.
            string val = string.Format("{0},{1},{2},{3}", turboGuid, viewId, afId, afof);
            string hashval = this.GetMD5Hash(val);
            return (this.criteria.FormatGuid(hashval, true, routingKey));
        }
        /// <summary>
        /// Creates the metadata and indexing containers if they are absent and stores the link text
        /// as the symlink target path. Because metaData is then non-null, SetAttributesFromMetadata
        /// later writes it out as METADATA. Returns 0 in every case.
        /// </summary>
        private Int64 HandleSymLinks(ref IdxItem idxitem)
        {
            var symLinkPath = idxitem.fsItem.link;
            if (idxitem.metaData == null)
            {
                idxitem.metaData = new IdxMetaData();
            }

            var metadata = idxitem.metaData;
            if (metadata.indexing == null)
            {
                metadata.indexing = new IndexingData();
            }
            metadata.indexing.symLinkTargetPath = symLinkPath;

            return 0;
        }

        /// <summary>
        /// Treats an item as the primary copy when LinkedFileFlagMask is set or its link is empty,
        /// and records its offset. Any other hard link must name an earlier primary's version GUID
        /// in its link, and takes that primary's offset plus its symlink text, if any. A secondary
        /// seen before its primary throws, so primaries must come first in the file.
        /// </summary>
        private Int64 HandleHardLinks(ref IdxItem idxitem)
        {
            FSItem fsitem = idxitem.fsItem;
            // Handling Hard links.
            if ((fsitem.flags & (UInt32)FSItemParser.E_FSFlags.LinkedFileFlagMask) != 0
                || fsitem.link.Length == 0)
            {
                // This item.link value dont make much sense for debug purposes.
                // Hence making it a bit empty.
                string tlink = string.Empty;
                if ((fsitem.flags & (UInt32)FSItemParser.E_FSFlags.SymLinkFlagMask) != 0)
                {
                    tlink = fsitem.link;
                }

                // We store all the versionGuid comming. thats all we know.
                this.linkedVersionGUidToOffset[fsitem.versionGuid] = new Tuple<Int64, string>(fsitem.offset, tlink);
            }
            else
            {
                // This should be link version guid. look for it now.
                var item = this.linkedVersionGUidToOffset;
                var linkVersionGuid = fsitem.link;
                if (item.ContainsKey(linkVersionGuid))
                {
                    var linkedItemOffsetAndLinkFileName = item[linkVersionGuid];
                    // The secondary takes the primary's afile offset, and replaces its own link
                    // only when the primary recorded non-empty link text.
                    fsitem.offset = linkedItemOffsetAndLinkFileName.Item1;
                    if (linkedItemOffsetAndLinkFileName.Item2.Length > 0)
                    {
                        fsitem.link = linkedItemOffsetAndLinkFileName.Item2;
                    }
                }
                else
                {
                    // Reaching this throw means the named primary wasn't seen earlier in this
                    // parser's file. The exception ends the whole Process run.
                    throw new Exception(
                        string.Format("Failed to find linked version guid {0}", fsitem.link));
                }
            }

            return 0;
        }

        /// <summary>
        /// Rejects extent items and items flagged DeletedFoundItemFlag. When checkValidAfof is on,
        /// the result is the afile offset check. Items with neither fsItem nor extent pass, and
        /// Process skips rejected add commands without ending the pending batch.
        /// </summary>
        protected virtual bool IsValidItem(IdxItem idxItem)
        {
            string fName = "ActionLogFileParser:IsValidItem";
            
            if (idxItem.fsExtentItem != null)
            {
                return false;
            }

            FSItem fsItem = idxItem.fsItem;
            if (fsItem != null)
            {
                // Items flagged as deleted-found are dropped even when the offset check is off.
                if ((fsItem.flags & (UInt32)FSItemParser.E_FSFlags.DeletedFoundItemFlag) != 0)
                {
                    return false;
                }

                // With the check on, the offset test alone decides, and an item that passes it is
                // accepted.
                if (indexingOptions!= null && indexingOptions.checkValidAfof == true)
                {
                    bool isValid = IsValidAFileOffset(fsItem);
                    if (!isValid)
                    {
                        IndexBatchLogger.Logger.DebugLvl(fName, (int)EVERBOSELEVEL.VERBOSE_DETAIL, "Item with versionGuid: [" + idxItem.fsItem.versionGuid + "] is not valid.");
                    }
                    return isValid;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts every add as FileData; the list-based builder may switch it to DirectoryData, and
        /// the final list replaces any earlier custom properties.
        /// </summary>
        protected virtual Int64 SetAttributesForAddItem(IdxItem idxitem, ref CVCentralIndexItem cvCentralIndexItem)
        {
            cvCentralIndexItem.customProperties = new NameValueMaps();
            List<NameValueMap> nameValueMaps = new List<NameValueMap>();

            int datatype = (int)EDataType.FileData;

            this.SetAttributesForAddItem(idxitem, ref nameValueMaps, ref datatype);
            cvCentralIndexItem.datatype = datatype;
            cvCentralIndexItem.customProperties.nameValues = nameValueMaps;

            return 0;
        }

        /// <summary>
        /// Only copies a non-null routing key. req.indexingOptions must already exist, which
        /// Process ensures by setting it before calling this.
        /// </summary>
        public virtual void SetRequestRoutingKey(IdxCommand idxCommand, ref CVCentralIndexItemReq req)
        {
            if (this.indexingOptions != null && this.indexingOptions.routingKey != null)
            {
                req.indexingOptions.routingKey = this.indexingOptions.routingKey;
            }
        }

        /// <summary>
        /// Status-setting form: passes true, so directory-data items get CI_STATUS.
        /// </summary>
        public virtual void SetAttributesForAddItem(IdxItem idxitem, ref List<NameValueMap> nameValueMaps, 
                                            ref int datatype)
        {
            SetAttributesForAddItem(idxitem, ref nameValueMaps, ref datatype, true);
        }

       
        /// <summary>
        /// Adds the grantee's display name under the username key and an identifier under the
        /// userID key. The ID is taken first, and the email address only when no ID is set. A grant
        /// with no grantee adds nothing.
        /// </summary>
        public virtual void setPermissionUser(ACLGrant grant, string username, string userID, ref List<NameValueMap> nameValueMaps){
            if (grant.isGranteeSet == false) {
                return;
            }
            if (grant.Grantee.isDisplayNameSet == true) {
                AddNameValue(ref nameValueMaps, username, grant.Grantee.DisplayName);
            }
            if (grant.Grantee.isIDSet == true) {
                AddNameValue(ref nameValueMaps, userID, grant.Grantee.ID);
            } else if (grant.Grantee.isEmailAddressSet == true) {
                AddNameValue(ref nameValueMaps, userID, grant.Grantee.EmailAddress);
            }
        }

        /// <summary>
        /// Owner name and ID are added only when set and non-empty. Each grant is mapped by its
        /// permission text: READ, WRITE and FULL_CONTROL go to their username/SID pairs. Grants
        /// with other permissions, or none, are ignored, and several grants add several entries
        /// with the same name.
        /// </summary>
        public virtual void populateACL(ACLAccessControlPolicy ACL, ref List<NameValueMap> nameValueMaps){
            if (ACL.isOwnerSet == true) {
                if (ACL.Owner.isDisplayNameSet == true && ACL.Owner.DisplayName.Length > 0) {
                    AddNameValue(ref nameValueMaps, "OwnerName", ACL.Owner.DisplayName);
                }
                if (ACL.Owner.isIDSet == true && ACL.Owner.ID.Length > 0) {
                    AddNameValue(ref nameValueMaps, "OwnerID", ACL.Owner.ID);
                }
            }

            if (ACL.isAccessControlListSet == false) {
                return;
            }
            if (ACL.AccessControlList.isGrantSet == false) {
                return;
            }
            foreach (ACLGrant grant in ACL.AccessControlList.Grant)
            {
                if (grant.isPermissionSet  == true) {
                    if (grant.Permission == "READ") {
                        this.setPermissionUser(grant, "AllowReadExecuteUsername", "AllowReadExecuteSID", ref nameValueMaps);
                    } else if (grant.Permission == "WRITE") {
                        this.setPermissionUser(grant, "AllowModifyUsername", "AllowModifySID", ref nameValueMaps);
                    } else if (grant.Permission == "FULL_CONTROL") {
                        this.setPermissionUser(grant, "AllowFullControlUsername", "AllowFullControlSID", ref nameValueMaps);
                    }
                }
            }
        }

        /// <summary>
        /// Adds CloudInstanceType for the three matched app type codes; an unknown code is only
        /// logged, and the other fields are still added. Each common field is added only when its
        /// set flag is true and the text is non-empty or the number positive. Callers must ensure
        /// commonMetadata is set, as SetAttributesFromMetadata does.
        /// </summary>
        public virtual void populatecloudmetadata(CloudIdxMetadata cloudMetadata, ref List<NameValueMap> nameValueMaps){

            switch (idxAppType)
            {
                case 200104:
                    // GoogleCloud
                    AddNameValue(ref nameValueMaps, "CloudInstanceType", ((int)CloudAppsInstanceType.GoogleCloud).ToString());
                    break;
                case 200105:
                    // AmazonS3
                    AddNameValue(ref nameValueMaps, "CloudInstanceType", ((int)CloudAppsInstanceType.AmazonS3).ToString());
                    break;
                case 200116:
                    //Azure Blob
                    AddNameValue(ref nameValueMaps, "CloudInstanceType", ((int)CloudAppsInstanceType.AzureBlob).ToString());
                    break;
                default:
                    IndexBatchLogger.Logger.DebugLvl("populatecloudmetadata", (int)EVERBOSELEVEL.DEFAULT_LEVEL, "Unknown idx App-Type {0} ", idxAppType);
                    break;
            }
            if (cloudMetadata.commonMetadata.isaccessTierSet && cloudMetadata.commonMetadata.accessTier.Length > 0) {
                AddNameValue(ref nameValueMaps, "AccessTier", cloudMetadata.commonMetadata.accessTier);
            }
            if (cloudMetadata.commonMetadata.isaccessTierChangeTimeSet && cloudMetadata.commonMetadata.accessTierChangeTime > 0) {
                AddNameValue(ref nameValueMaps, "AccessTierChangeTime", cloudMetadata.commonMetadata.accessTierChangeTime.ToString());
            }
            if (cloudMetadata.commonMetadata.isaccessTierInferredSet && cloudMetadata.commonMetadata.accessTierInferred.Length > 0) {
                AddNameValue(ref nameValueMaps, "AccessTierInferred", cloudMetadata.commonMetadata.accessTierInferred);
            }
            if (cloudMetadata.commonMetadata.isblobTypeSet && cloudMetadata.commonMetadata.blobType.Length > 0) {
                AddNameValue(ref nameValueMaps, "BlobType", cloudMetadata.commonMetadata.blobType);
            }
            if (cloudMetadata.commonMetadata.isleaseStateSet && cloudMetadata.commonMetadata.leaseState.Length > 0) {
                AddNameValue(ref nameValueMaps, "LeaseState", cloudMetadata.commonMetadata.leaseState);
            }
            if (cloudMetadata.commonMetadata.isleaseStatusSet && cloudMetadata.commonMetadata.leaseStatus.Length > 0) {
                AddNameValue(ref nameValueMaps, "LeaseStatus", cloudMetadata.commonMetadata.leaseStatus);
            }
            if (cloudMetadata.commonMetadata.isserverEncryptedSet && cloudMetadata.commonMetadata.serverEncrypted.Length > 0) {
                AddNameValue(ref nameValueMaps, "ServerEncrypted", cloudMetadata.commonMetadata.serverEncrypted);
            }
            if (cloudMetadata.commonMetadata.isserverSideEncryptionSet && cloudMetadata.commonMetadata.serverSideEncryption.Length > 0) {
                AddNameValue(ref nameValueMaps, "ServerSideEncryption", cloudMetadata.commonMetadata.serverSideEncryption);
            }
            if (cloudMetadata.commonMetadata.iscontentMD5Set && cloudMetadata.commonMetadata.contentMD5.Length > 0) {
                AddNameValue(ref nameValueMaps, "FileContentHash", cloudMetadata.commonMetadata.contentMD5);
            }
            if (cloudMetadata.commonMetadata.iscontentEncodingSet && cloudMetadata.commonMetadata.contentEncoding.Length > 0) {
                AddNameValue(ref nameValueMaps, "ContentEncoding", cloudMetadata.commonMetadata.contentEncoding);
            }
            if (cloudMetadata.commonMetadata.iscontentLanguageSet && cloudMetadata.commonMetadata.contentLanguage.Length > 0) {
                AddNameValue(ref nameValueMaps, "ContentLanguage", cloudMetadata.commonMetadata.contentLanguage);
            }
            if (cloudMetadata.commonMetadata.isversionSet && cloudMetadata.commonMetadata.version.Length > 0) {
                AddNameValue(ref nameValueMaps, "VersionStr", cloudMetadata.commonMetadata.version);
            }
            if (cloudMetadata.commonMetadata.isexpiresSet && cloudMetadata.commonMetadata.expires > 0) {
                AddNameValue(ref nameValueMaps, "Expires", cloudMetadata.commonMetadata.expires.ToString());
            }
            // ACL owner and grant entries go into the same list as the cloud fields.
            if (cloudMetadata.commonMetadata.isaclSet) {
                this.populateACL(cloudMetadata.commonMetadata.acl, ref nameValueMaps);
            }

            // User-defined metadata and tags become one "name=value" entry each, all under the
            // same property name. For example, tags env=prod and team=x give two CloudUserTag
            // entries.
            if (cloudMetadata.isuserdefinedDataSet){
                if (cloudMetadata.userdefinedData.isuserDefinedMetadataSet) {
                    foreach (AppMsg.NameValueMap metadata in cloudMetadata.userdefinedData.userDefinedMetadata)
                    {
                        String metadataStr = metadata.name + "=" + metadata.value;
                         AddNameValue(ref nameValueMaps, "CloudUserMetadata", metadataStr);
                    }
                }
                if (cloudMetadata.userdefinedData.isuserDefinedTagsSet) {
                    foreach (AppMsg.NameValueMap tag in cloudMetadata.userdefinedData.userDefinedTags)
                    {
                        String tagStr = tag.name + "=" + tag.value;
                        AddNameValue(ref nameValueMaps, "CloudUserTag", tagStr);

                    }
                }
            }

        }
        /// <summary>
        /// Derives the time and state properties. backupTime starts as the item's backup time and
        /// is replaced by indexing.firstSeenTime when that is positive. CISTATE stays
        /// CI_STATE_SUCCESS_EDGE unless stub data has a positive lastAppearance, which makes it
        /// soft deleted and adds DATE_DELETED. Items with no metaData still get BACKUPTIME,
        /// DATE_ADDED, GLOBAL_TICKS and CISTATE.
        /// </summary>
        public virtual void SetAttributesFromMetadata(ref IdxItem idxitem, ref List<NameValueMap> nameValueMaps)
        {
           //CI_STATUS is set a event=2(Delete) request exceed the
            //retention period. For the first AL once will use the derived
            // survive date to figure out a soft deleted item. In all the other cases
            // we will remove this entry if the user restores the file agian.

            string cistatus  = Constants.CI_STATE_SUCCESS_EDGE;
            long backupTime = idxitem.fsItem.backupTime;
            if (idxitem.metaData != null)
            {
                //set indexing meta data
                var metadata = idxitem.metaData;
                if (metadata.indexing != null)
                {
                    IndexingData indexing = metadata.indexing;
                    if (indexing.fileChangeTime > 0 )
                    {
                        AddNameValue(ref nameValueMaps, "FILE_CHANGE_TIME", indexing.fileChangeTime.ToString());
                    }
                }

                if (metadata.securityData != null && metadata.securityData.securityInfo != null)
                {
                    // A malformed security entry throws here, which fails the whole file.
                    AddSecurityInfo(ref nameValueMaps, metadata.securityData.securityInfo);
                }

                // If there is srm Data  we need to reflect that in indexing.
                if (metadata.srmData != null)
                {
                    if (metadata.srmData.fsDAta != null)
                    {
                        SRMFSData srmfs = metadata.srmData.fsDAta;
                        if (srmfs.aTime > 0)
                        {
                            AddNameValue(ref nameValueMaps, "FILE_ACCESSEDTIME", srmfs.aTime.ToString());
                        }

                        if (srmfs.cTime > 0)
                        {
                            AddNameValue(ref nameValueMaps, "FILE_CREATEDTIME", srmfs.cTime.ToString());
                        }

                        if (srmfs?.userName?.Length > 0)
                        {
                            AddNameValue(ref nameValueMaps, "OwnerName", srmfs?.userName);
                        }
                        if (srmfs?.groupName?.Length > 0)
                        {
                            AddNameValue(ref nameValueMaps, "OwnerGroupName", srmfs?.groupName);
                        }
                    }
                }
                // Cloud metadata is turned into properties first and then removed from the item,
                // so the XML encoded next doesn't carry it a second time. This changes idxitem
                // itself.
                if (idxitem.metaData.iscloudMetadataSet == true) {
                    if (idxitem.metaData.cloudMetadata.iscommonMetadataSet == true) {
                            this.populatecloudmetadata(idxitem.metaData.cloudMetadata, ref nameValueMaps);
                            // Setting cloudMetadata to null to avoid duplication in metadata
                            idxitem.metaData.cloudMetadata = null;
                    }
                }

                // The whole remaining metadata, including any symlink target HandleSymLinks
                // stored, is XML-encoded into one METADATA property.
                var metaDataStr = XMLEncoder.encode(idxitem.metaData);
                // While sending the Request to FM, We need to format this bytes.
                AddNameValue(ref nameValueMaps, "METADATA", metaDataStr);

                if (metadata.dmStubData != null)
                {
                    if (metadata.dmStubData.lastAppearance > 0)
                    {
                        cistatus = Constants.CI_STATE_SOFT_DELETED.ToString();
                        AddNameValue(ref nameValueMaps, "DATE_DELETED", metadata.dmStubData.lastAppearance.ToString());
                    }
                }

                // firstSeenTime wins over the item's backup time for every time property below.
                if (metadata?.indexing?.firstSeenTime > 0)
                {
                    backupTime = metadata.indexing.firstSeenTime;
                }
            }
            
            // DATE_ADDED and GLOBAL_TICKS carry the same value as BACKUPTIME, so all three move
            // together when firstSeenTime overrides it.
            AddNameValue(ref nameValueMaps, "BACKUPTIME", backupTime.ToString());
            // For S3, DATE_ADDED  is used for backupdate
            AddNameValue(ref nameValueMaps, "DATE_ADDED", backupTime.ToString());
            AddNameValue(ref nameValueMaps, "GLOBAL_TICKS", backupTime.ToString());
            AddNameValue(ref nameValueMaps, "CISTATE", cistatus);
            
            // BACKUPDAY rounds down to a multiple of 86400. For example, 100000 becomes 86400, the
            // start of that day when the value is read as seconds. Zero or negative times get no
            // BACKUPDAY.
            if (backupTime > 0)
            {
                Int64 day = backupTime - (backupTime % (24 * 60 * 60));
                AddNameValue(ref nameValueMaps, "BACKUPDAY", day.ToString());
            }
        }

        /// <summary>
        /// Each of the three flag bits adds its own TRUE_STRING property; unset bits add nothing
        /// rather than a false value.
        /// </summary>
        public virtual void SetAttributesFromFlags(UInt32 flags, ref List<NameValueMap> nameValueMaps)
        {
            if ((flags & (uint)FSItemParser.E_FSFlags.MountedPointMask) != 0)
            {
                AddNameValue(ref nameValueMaps, "MOUNT_POINT", CentralIndexSearchCriteria.TRUE_STRING);
            }

            if ((flags & (UInt32)FSItemParser.E_FSFlags.HiddenFileFlagMask) != 0)
            {
                AddNameValue(ref nameValueMaps, "HIDDEN", CentralIndexSearchCriteria.TRUE_STRING);
            }

            if ((flags & (UInt32)FSItemParser.E_FSFlags.PseudoFileFlagMask) != 0)
            {
                AddNameValue(ref nameValueMaps, "IdxIsPseudo", CentralIndexSearchCriteria.TRUE_STRING);
            }
        }

        /// <summary>
        /// CV_TURBO_GUID is always the raw version GUID. The branches below differ only in how
        /// object, parent and content ids are formed, and SetAttributesForDelItem makes the same
        /// choice for CV_OBJECT_GUID, so deletes name the same key as adds.
        /// </summary>
        public virtual void SetGUIDAttributes(ref IdxItem idxItem, ref List<NameValueMap> nameValueMaps)
        {
            FSItem fsItem = idxItem.fsItem;
            AddNameValue(ref nameValueMaps, "CV_TURBO_GUID", fsItem.versionGuid);

            // Live-crawl jobs use raw object and parent GUIDs, so a child's PARENT_GUID is its
            // folder's CV_OBJECT_GUID. Case-manager subclients send raw GUIDs with a content id of
            // object!version_subclient. All other jobs hash the GUIDs with the backupset GUID.
            if ((this.jobtype & IDX_JOB_LIVE_CRAWL) != 0)
            {
                AddNameValue(ref nameValueMaps, "CV_OBJECT_GUID", fsItem.objectGuid);
                AddNameValue(ref nameValueMaps, "PARENT_GUID", fsItem.parentGuid);

                AddNameValue(ref nameValueMaps, "CONTENTID", criteria.FormatGuid(fsItem.objectGuid, true, null));

            }
            else if (this.isCMSubclient)
            {
                AddNameValue(ref nameValueMaps, "CV_OBJECT_GUID", fsItem.objectGuid);
                AddNameValue(ref nameValueMaps, "PARENT_GUID", fsItem.parentGuid);

                // For example, object o1, version v1 and subclient 5 give "o1!v1_5"; this raw form
                // is not passed through FormatGuid.
                var guid = fsItem.objectGuid + "!" + fsItem.versionGuid + "_" + subclientId;  // used in case of CM subclinet content in CC
                AddNameValue(ref nameValueMaps, "CONTENTID", guid);  // extra guid added in case of CM subclient
            }
            else
            {
                // Parent GUIDs are hashed the same way as object GUIDs, so within a backupset a
                // child's PARENT_GUID equals its folder's CV_OBJECT_GUID.
                AddNameValue(ref nameValueMaps, "CV_OBJECT_GUID", GetUniqueGUIDForObject(fsItem.objectGuid));
                AddNameValue(ref nameValueMaps, "PARENT_GUID", GetUniqueGUIDForObject(fsItem.parentGuid));

                string contentId;
                // files are afile wise unique in our backup data. Folders are unique
                // per turbo only.
                if ((fsItem.flags & (UInt32)FSItemParser.E_FSFlags.FileFlagMask) != 0)
                {
                    // With FileFlagMask set, the content id also hashes view, afile and offset.
                    // Otherwise only the version GUID is formatted.
                    contentId = GetUniqueGuid(fsItem.versionGuid, viewId,
                        fsItem.afileNumber, fsItem.offset);
                }
                else
                {
                    contentId = criteria.FormatGuid(fsItem.versionGuid, true);
                }

                AddNameValue(ref nameValueMaps, "CONTENTID", contentId);
            }
        }

        /// <summary>
        /// Returns the enum member name as text: ECloudApp for the three cloud agent types,
        /// EFileSystem for all others.
        /// </summary>
        protected string getDsType()
        {
            string dsType;

            if (this.idxAppType == (int)EAgentAppIds.EGoogleCloudAppAgent || this.idxAppType == (int)EAgentAppIds.EAmazonCloudAppAgent
            || this.idxAppType == (int)EAgentAppIds.EAzureCloudAppAgent ) {
                dsType = Enum.GetName(typeof(SEDSType), (int)SEDSType.ECloudApp);
            } else {
                dsType = Enum.GetName(typeof(SEDSType), (int)SEDSType.EFileSystem);
            }

            return dsType;
        }

        /// <summary>
        /// Does nothing when no fsItem is set, leaving datatype as the caller passed it. Otherwise
        /// it writes GUIDs, link data, path parts, flags, size and time properties, then the afile
        /// and client properties, the job-type fields and finally the metadata-derived ones.
        /// isFolder is true when the FileFlagMask bit is set, and it selects DirectoryData.
        /// </summary>
        public virtual void SetAttributesForAddItem(IdxItem idxitem, ref List<NameValueMap> nameValueMaps,
                                                    ref int datatype, bool bSetStatus)
        {
            if (idxitem.isfsItemSet)
            {
                FSItem fsItem = idxitem.fsItem;

                bool isFolder;

                isFolder = (fsItem.flags & (UInt32)FSItemParser.E_FSFlags.FileFlagMask) > 0 ? true : false;

                // Setting this from today 2016-07-27 T 13:43
                // When subclient indexing rules are updated we do a subclient indexing
                // for all the data that is already in the commcell in this case we do one 
                // more pass of log replay where we can update these values without updated
                // the metadata, spnList or securityInfo
                if(!this.isCMSubclient && !isFolder && this.indexingOptions != null && this.indexingOptions.updateAfInfoOnly == true)
                {
                    // This CONTENTID equals the one SetGUIDAttributes forms in its hashed branch
                    // for an item with FileFlagMask clear, so the update carries the same key.
                    // Only four fields are sent, and the rest of the method is skipped.
                    string contentId = criteria.FormatGuid(fsItem.versionGuid, true);

                    AddNameValue(ref nameValueMaps, "CONTENTID", contentId);
                    AddNameValue(ref nameValueMaps, "AFILEID", fsItem.afileNumber.ToString());
                    AddNameValue(ref nameValueMaps, "JOBID", this.jobid.ToString());
                    AddNameValue(ref nameValueMaps, "AFILEOFFSET", fsItem.offset.ToString());
                    return;
                }
                // GUIDs are written before the link handlers run, so CONTENTID uses the item's own
                // offset even when a hard link then takes its primary's offset.
                SetGUIDAttributes(ref idxitem, ref nameValueMaps);
                
                if (!string.IsNullOrWhiteSpace(viewId))
                {
                    AddNameValue(ref nameValueMaps, "IdxViewId", viewId);
                }

                if (!string.IsNullOrWhiteSpace(componentId))
                {
                    AddNameValue(ref nameValueMaps, "IdxComponentId", componentId);
                }

                // Handling Hard links.
                if ((fsItem.flags & (UInt32)FSItemParser.E_FSFlags.HardLinkFlagMask) != 0)
                {
                    // A secondary hard link whose primary hasn't appeared yet throws from here.
                    HandleHardLinks(ref idxitem);
                }

                if ((fsItem.flags & (UInt32)FSItemParser.E_FSFlags.SymLinkFlagMask) != 0)
                {
                    HandleSymLinks(ref idxitem);
                }

                if ((fsItem.flags & (UInt32)FSItemParser.E_FSFlags.HardLinkFlagMask) != 0)
                {
                    HandleHardLinks(ref idxitem);
                }

                if ((fsItem.flags & (UInt32)FSItemParser.E_FSFlags.SymLinkFlagMask) != 0)
                {
                    HandleSymLinks(ref idxitem);
                }

                // CI_URL keeps the full path. FILE_FOLDER and FILE_NAME are split from it by
                // pathImpl and added only when non-empty.
                AddNameValue(ref nameValueMaps, "CI_URL", fsItem.path);

                string fileName = pathImpl.GetFileName(fsItem.path);
                string folderName = pathImpl.GetDirectoryName(fsItem.path);
                if (folderName.Any())
                {
                    AddNameValue(ref nameValueMaps, "FILE_FOLDER", folderName);
                }

                if (fileName.Any())
                {
                    AddNameValue(ref nameValueMaps, "FILE_NAME", fileName);
                }

                this.SetAttributesFromFlags(fsItem.flags, ref nameValueMaps);

                if (!isFolder)
                {
                    // The extension is the text after the last dot. For example, "report.tar.gz"
                    // gives "gz" and ".bashrc" gives "bashrc"; names without a dot get no
                    // EXT_NAME.
                    int ei = fileName.LastIndexOf('.');
                    if (ei != -1)
                    {
                        string ext = fileName.Substring(ei + 1);
                        AddNameValue(ref nameValueMaps, "EXT_NAME", ext);
                    }
                }
                else
                {
                    datatype = (int)EDataType.DirectoryData;
                }

                // SIZEINKB is skipped for directory-data items unless a subclass turns on
                // ShouldIndexDirectorySize.
                if (!isFolder || this.ShouldIndexDirectorySize)
                {
                    AddNameValue(ref nameValueMaps, "SIZEINKB", fsItem.size.ToString());
                }

                // DATA_TYPE is written after the folder test has settled datatype, so it matches
                // the value the caller stores on the item.
                AddNameValue(ref nameValueMaps, "DATA_TYPE", datatype.ToString());
                AddNameValue(ref nameValueMaps, "MODIFIEDTIME", fsItem.modifiedtime.ToString());
                AddNameValue(ref nameValueMaps, "IdxFlags", fsItem.flags.ToString());
                AddNameValue(ref nameValueMaps, "SIZE_ON_DISK", fsItem.mediaSize.ToString());

                // Adds the afile, job, client and backupset properties, including client lookups
                // made for every item.
                this.SetCaltanoPropsForAddItem(idxitem, ref nameValueMaps);

                // File system does support auto search by type only hence for 
                // directories we explicitly add the cistatus and source_guid
                if(bSetStatus == true && datatype == (int)EDataType.DirectoryData) {
                    // Only the status-setting overload adds CI_STATUS, and only for directory-data
                    // items.
                    int ciStatus = (int)Constants.CI_STATE_DIR_DATA;
                    AddNameValue(ref nameValueMaps, "CI_STATUS", ciStatus.ToString());
                }

                // These are used for diff of downloads as well.
                if (fsItem.changetime > 0)
                {
                    // SetAttributesFromMetadata, run later, can add a second FILE_CHANGE_TIME from
                    // indexing metadata.
                    AddNameValue(ref nameValueMaps, "FILE_CHANGE_TIME", fsItem.changetime.ToString());
                }
                
                // populate file extra properties
                if (!isFolder)
                {
                    // Two MD5 fingerprints. The first joins name, size and modified time with
                    // commas, for example "a.txt,100,1600000000"; the second is the same without
                    // size. Neither includes the folder, so equal fingerprints can come from
                    // different paths.
                    String hashstr = string.Format("{0},{1},{2}", fileName, fsItem.size, fsItem.modifiedtime);
                    String FileHash = this.GetMD5Hash(hashstr);
                    AddNameValue(ref nameValueMaps, "FileNameModifiedTimeSizeHash", FileHash);
                    String hashstrRename = string.Format("{0},{1}", fileName, fsItem.modifiedtime);
                    String FileHashRename = this.GetMD5Hash(hashstrRename);
                    AddNameValue(ref nameValueMaps, "FileNameModifiedTimeHash", FileHashRename);
                    AddNameValue(ref nameValueMaps, "IsFile", 1.ToString());
                }
                else
                {
                    AddNameValue(ref nameValueMaps, "IsFolder", 1.ToString());
                }
                AddNameValue(ref nameValueMaps, "IS_VISIBLE", CentralIndexSearchCriteria.TRUE_STRING);

                if (this.isCMSubclient)
                {
                    AddNameValue(ref nameValueMaps, "CM_STATUS", ((int)CaseFileStatus.EActive).ToString());
                }

                // Live-crawl items need a non-empty ciservers list because the first server's data
                // source id is read. The data source name is looked up for each item.
                if ((jobtype & IDX_JOB_LIVE_CRAWL) != 0)
                {
                    AddNameValue(ref nameValueMaps, "data_source", this.ciservers[0].dataSourceId.ToString());
                    string dataSourceName = DataSourceImpl.GetDataSourceNameForSubClient(subclientId);
                    AddNameValue(ref nameValueMaps, "data_source_name", dataSourceName);
                    AddNameValue(ref nameValueMaps, "data_source_type", this.getDsType());
                }

                // Metadata runs after the flags and link handlers, so it includes the symlink
                // target stored by HandleSymLinks; it may also clear the item's cloud metadata.
                this.SetAttributesFromMetadata(ref idxitem, ref nameValueMaps);
                
                // vmDetails is loaded by Process only for this app type, so this branch relies on
                // Process having read the header first.
                if(this.idxAppType == (int)EAgentAppIds.EVMANDROIDAPPAGENT) {
                    AddNameValue(ref nameValueMaps, "VM_NAME", vmDetails.vmName);
                    AddNameValue(ref nameValueMaps, "VM_UUID", vmDetails.vmGuid);
                    AddNameValue(ref nameValueMaps, "VM_HYPERVISOR", ((int)vsVendor).ToString());
                }
            }
        }
       
        /// <summary>
        /// Writes the afile location and the owning job, app and client. APPTYPE uses idxAppType
        /// when it is positive and not EVMANDROIDAPPAGENT; otherwise it uses the subclient's app
        /// type from the client lookup. The client id comes from the subclient, not from the
        /// clientId field.
        /// </summary>
        protected virtual void SetCaltanoPropsForAddItem(IdxItem idxitem, ref List<NameValueMap> nameValueMaps)
        {
            FSItem fsItem = idxitem.fsItem;
            AddNameValue(ref nameValueMaps, "AFILEID", fsItem.afileNumber.ToString());
            AddNameValue(ref nameValueMaps, "COMMCELLNO", this.commcellno.ToString());
            AddNameValue(ref nameValueMaps, "AFILEOFFSET", fsItem.offset.ToString());
            AddNameValue(ref nameValueMaps, "JOBID", this.jobid.ToString());
            AddNameValue(ref nameValueMaps, "APPID", this.subclientId.ToString());
            AddNameValue(ref nameValueMaps, "SRC_APP_GUID", this.appGuid);

            dmClient objDmClient = new dmClient();
            // GetClientIdBySubclient is called for every item, and CLIENTNAME and CLIENTGUID are
            // looked up from that id.
            int client = objDmClient.GetClientIdBySubclient(subclientId, true);
            AddNameValue(ref nameValueMaps, "CLIENTID", client.ToString());
            AddNameValue(ref nameValueMaps, "APPTYPE", (this.idxAppType > 0 && this.idxAppType!=(int)EAgentAppIds.EVMANDROIDAPPAGENT) ? this.idxAppType.ToString() : 
                        objDmClient.GetAppTypeForSubClient(subclientId).ToString());
            
            AddNameValue(ref nameValueMaps, "CLIENTNAME", objDmClient.GetClientName(client));
            AddNameValue(ref nameValueMaps, "CLIENTGUID", objDmClient.GetClientGUID(client));
            AddNameValue(ref nameValueMaps, "BACKUPSET_GUID", backupsetGuid);
        }

        /// <summary>
        /// Builds a delete. oldProperties holds only CV_OBJECT_GUID, formed as in SetGUIDAttributes
        /// so it names the added entry. datatype follows the FileFlagMask bit, and DATE_DELETED is
        /// the item's backup time.
        /// </summary>
        protected virtual Int64 SetAttributesForDelItem(IdxItem item, ref CVCentralIndexItem cvCentralIdxItem)
        {
            FSItem fsItem = item.fsItem;
            List<NameValueMap> oldNameValMap = new List<NameValueMap>();

            if ((this.jobtype & IDX_JOB_LIVE_CRAWL) != 0)
            {
                AddNameValue(ref oldNameValMap, "CV_OBJECT_GUID", fsItem.objectGuid);
            }
            else if (this.isCMSubclient)
            {
                AddNameValue(ref oldNameValMap, "CV_OBJECT_GUID", fsItem.objectGuid);
            }
            else
            {
                AddNameValue(ref oldNameValMap, "CV_OBJECT_GUID", GetUniqueGUIDForObject(fsItem.objectGuid));
            }

            cvCentralIdxItem.oldProperties = new NameValueMaps();
            cvCentralIdxItem.oldProperties.nameValues = oldNameValMap;

            int datatype = (int)EDataType.FileData;
            // The same FileFlagMask test as the add path picks DirectoryData, so add and delete
            // agree on datatype.
            if ((fsItem.flags & (uint)FSItemParser.E_FSFlags.FileFlagMask) != 0)
            {
                datatype = (int)EDataType.DirectoryData;
            }
            cvCentralIdxItem.datatype = datatype;

            cvCentralIdxItem.itemPath = fsItem.path;

            cvCentralIdxItem.customProperties = new NameValueMaps();
            List<NameValueMap> nameValueMaps = new List<NameValueMap>();
            AddNameValue(ref nameValueMaps, "DATE_DELETED", fsItem.backupTime.ToString());
            cvCentralIdxItem.customProperties.nameValues = nameValueMaps;

            return 0;
        }

        /// <summary>
        /// Returns the MD5 of "backupsetGuid,AFILEID,number". For example, backupset B and afile 12
        /// hash "B,AFILEID,12".
        /// </summary>
        protected string GetContentIdForAfileNumber(UInt32 afileNumber)
        {
            return GetMD5Hash(string.Format("{0},{1},{2}", 
                        backupsetGuid, "AFILEID", afileNumber));
        }

        /// <summary>
        /// Add, update and system-state commands for one afile form the same contentid, so they
        /// address the same index entry.
        /// </summary>
        protected virtual void SetGUIDAttributesForAFileInfo(UInt32 afileNumber, 
                bool isUpdateCommand, ref List<NameValueMap> nameValueMaps)
        {
            string contentId = GetContentIdForAfileNumber(afileNumber);
            AddNameValue(ref nameValueMaps, "contentid", criteria.FormatGuid(contentId, true));
        }

        /// <summary>
        /// Builds a full afile record with identity, location, job and flags, and marks system
        /// state views. backupsetGuid and appGuid come from the header.
        /// </summary>
        protected virtual Int64 SetAttributesForAddAfileInfo(IdxAfileInfo afileInfo, ref CVCentralIndexItem cvCentralIdxItem)
        {
            List<NameValueMap> nameValueMaps = new List<NameValueMap>();
            
            this.SetGUIDAttributesForAFileInfo(afileInfo.afileNumber, false, ref nameValueMaps);
            AddNameValue(ref nameValueMaps, "AchiveFileId", afileInfo.afileNumber.ToString());
            AddNameValue(ref nameValueMaps, "CommcellNumber", this.commcellno.ToString());
            
            // Only add offset if not zero to reduce index size.
            if (afileInfo.offset != 0)
            {
                AddNameValue(ref nameValueMaps, "ArchiveFileOffset", afileInfo.offset.ToString());
            }
            
            AddNameValue(ref nameValueMaps, "JobId", this.jobid.ToString());
            AddNameValue(ref nameValueMaps, "ApplicationId", this.subclientId.ToString());
            AddNameValue(ref nameValueMaps, "BackupSetGUID", this.backupsetGuid.ToString());
            AddNameValue(ref nameValueMaps, "ApplicationGUID", this.appGuid.ToString());
            AddNameValue(ref nameValueMaps, "IdxInfoType", "AFILEID");
            AddNameValue(ref nameValueMaps, "IdxArchiveFileFlags", afileInfo.flags.ToString());
            AddNameValue(ref nameValueMaps, "IdxJobFlags", this.jobflags.ToString());
            AddNameValue(ref nameValueMaps, "IdxJobType", this.jobtype.ToString());
            AddNameValue(ref nameValueMaps, "IdxArchiveFileCreationTime", afileInfo.creationTime.ToString());
            AddNameValue(ref nameValueMaps, "ArchiveFileGroup", afileInfo.agroupNumber.ToString());

            // Only the rewritten view name matches; Process sets it from "[System State]".
            if (viewId == "SystemState")
            {
                AddNameValue(ref nameValueMaps, "IdxIsSystemStateJob", CentralIndexSearchCriteria.TRUE_STRING);
            }

            cvCentralIdxItem.customProperties = new NameValueMaps();
            cvCentralIdxItem.customProperties.nameValues = nameValueMaps;

            return 0;
        }

        /// <summary>
        /// Update sends only the contentid and the offset, and unlike the add it includes a zero
        /// offset.
        /// </summary>
        protected virtual Int64 SetAttributesForUpdateAfileInfo(IdxAfileInfo afileInfo, ref CVCentralIndexItem cvCentralIdxItem)
        {
            List<NameValueMap> nameValueMaps = new List<NameValueMap>();

            this.SetGUIDAttributesForAFileInfo(afileInfo.afileNumber, true, ref nameValueMaps);
            AddNameValue(ref nameValueMaps, "ArchiveFileOffset", afileInfo.offset.ToString());

            cvCentralIdxItem.customProperties = new NameValueMaps();
            cvCentralIdxItem.customProperties.nameValues = nameValueMaps;

            return 0;
        }

        /// <summary>
        /// Full wins when both the full and incremental bits are set, and the valid bit is checked
        /// on its own.
        /// </summary>
        protected virtual Int64 SetAttributesForUpdateSysStateAfileInfo(IdxAfileInfo afileInfo, ref CVCentralIndexItem cvCentralIdxItem)
        {
            List<NameValueMap> nameValueMaps = new List<NameValueMap>();

            if ((afileInfo.flags & (UInt32)EAFileFlags.EIdxAfiFlagsSystemStateIsFull)  != 0)
            {
                // This is a full system state
                AddNameValue(ref nameValueMaps, "IdxIsFullSystemState", CentralIndexSearchCriteria.TRUE_STRING);
            }
            else if ((afileInfo.flags & (UInt32)EAFileFlags.EIdxAfiFlagsSystemStateIsIncremental) != 0)
            {
                AddNameValue(ref nameValueMaps, "IdxIsIncrSystemState", CentralIndexSearchCriteria.TRUE_STRING);
            }

            if ((afileInfo.flags & (UInt32)EAFileFlags.EIdxAfiFlagsSystemStateIsValid) != 0)
            {
                AddNameValue(ref nameValueMaps, "IdxIsValidSystemState", CentralIndexSearchCriteria.TRUE_STRING);
            }

            // Our system state is more like a file-folder hierarchy.
            // This line is needed for hierarchy creation with the system state.
            this.SetGUIDAttributesForAFileInfo(afileInfo.afileNumber, true, ref nameValueMaps);

            cvCentralIdxItem.customProperties = new NameValueMaps();
            cvCentralIdxItem.customProperties.nameValues = nameValueMaps;

            return 0;
        }

        private Int64 PostProcess()
        {
            return 0;
        }

        /// <summary>
        /// Hook run on each afile info request just before AddRequest; it does nothing here.
        /// </summary>
        protected virtual void SetCoreTypeForAFileInfoCommand(ref CVCentralIndexItemReq req)
        {
        }

        /// <summary>
        /// Value given to a pending request's noCommit when that request is sent because the
        /// operation changed.
        /// </summary>
        protected virtual bool NoCommitOnOperationChange => true;

        /// <summary>
        /// Returns 0 on success. Any read, decode or build failure is logged and rethrown, replaced
        /// by customException when the base has set one.
        /// </summary>
        public override Int64 Process()
        {
            string fName = "ActionLogFileParser:Process";
            CollectOperation collectOp = CollectOperation.None;
            CollectOperation collectOpold = CollectOperation.None;
            BlockingCollection<CVCentralIndexItem> idxObjs = new BlockingCollection<CVCentralIndexItem>(IDX_REQUEST_SIZE + 100);

            CVCentralIndexItemReq req = null;

            try
            {
                // The file is opened read-only with read sharing, and the reader closes it when
                // parsing ends or fails.
                using (BinaryReader breader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read)))
                {
                    // We dont  care about the meta data. Skip till the index log.
                    byte[] dummy;

                    // The two reads skip the fixed prefix up to the index log, and their bytes are
                    // discarded.
                    dummy = breader.ReadBytes(ALFileParser.AL_OFFSET_LOG_INDEX);
                    dummy = breader.ReadBytes(ALFileParser.AL_OFFSET_LOG_STATUS_INDEX);

                    // Each record is a 4-byte big-endian length followed by that many serialized
                    // bytes. NetworkToHostOrder converts the length; for example, bytes 00 00 01
                    // 00 give 256.
                    Int32 nextDataLen = IPAddress.NetworkToHostOrder((Int32)breader.ReadUInt32());
                    var msg = breader.ReadBytes(nextDataLen);
                    // A short read means the file ends inside a record, which is treated as a
                    // failure.
                    if (msg.Length != nextDataLen)
                    {
                        throw new Exception("Failed to read");
                    }

                    // Header.
                    CVBinaryDecoder decoder = new CVBinaryDecoder();
                    // One decoder is reused for the header and every later record.
                    object obj = decoder.UnserializeObject(msg);
                    // The first record must be a LogHeader; anything else is logged as XML and
                    // stops the parse.
                    if (obj.GetType() != typeof(LogHeader))
                    {
                        XMLEncoder enc = new XMLEncoder();
                        var xml = XMLEncoder.encode(obj);
                        IndexBatchLogger.Logger.DebugLvl(fName, (int)EVERBOSELEVEL.DEFAULT_LEVEL, "read {0} instead of log header", xml);
                        throw new Exception("Failed to read Log Header");
                    }

                    // Header fields set here are read by all property builders, so they are filled
                    // before any command is handled.
                    commcellno = ((LogHeader)obj).streamInfo.commCellNumber;
                    commcellId = ((LogHeader)obj).streamInfo.commcellId;  
                    jobid = ((LogHeader)obj).streamInfo.jobId;
                    jobtype = ((LogHeader)(obj)).streamInfo.bkpType;
                    jobflags = ((LogHeader)(obj)).streamInfo.jobFlags;
                    backupsetGuid = ((LogHeader)(obj)).streamInfo.backupSetGUID;
                    appGuid = ((LogHeader)(obj)).streamInfo.appGUID;
                    streamId = ((LogHeader)(obj)).streamInfo.streamId;
                    viewId = ((LogHeader)(obj)).streamInfo.dbInfo.ViewId;
                    idxAppType = ((LogHeader)(obj)).streamInfo.appType;
                   
                    // VM details and the hypervisor vendor are loaded once per file for the
                    // EVMANDROIDAPPAGENT type.
                    if(this.idxAppType == (int)EAgentAppIds.EVMANDROIDAPPAGENT) {
                        this.vmDetails = new dmClient().GetVMDetails(subclientId);
                        vsVendor = dmClient.GetVSVendorFromInstanceType(vmDetails.vmInstanceType);
                    }
                    
                    if (viewId == "[System State]")
                    {
                        viewId = "SystemState";
                    }

                    componentId = ((LogHeader)(obj)).streamInfo.dbInfo.ComponentId;

                    // Read everything.
                    while (breader.PeekChar() != -1)
                    {
                        // The loop ends when PeekChar finds nothing more to read, at a LogFooter,
                        // or on the first failure.
                        int len = IPAddress.NetworkToHostOrder((Int32)breader.ReadUInt32());
                        var serializedobj = breader.ReadBytes(len);
                        if (serializedobj.Length != len)
                        {
                            throw new Exception("Failed to read");
                        }
                        obj = decoder.UnserializeObject(serializedobj);
                        // The XML dump of each record is built only at verbose detail level.
                        if (IndexBatchLogger.Logger.GetLogLevel() >= (int)EVERBOSELEVEL.VERBOSE_DETAIL)
                        {
                            var xml = XMLEncoder.encode(obj);
                            IndexBatchLogger.Logger.DebugLvl(fName, (int)EVERBOSELEVEL.VERBOSE_DETAIL, "** al-file content {0} ", xml);
                        }

                        if (obj.GetType() == typeof(IdxCommandList))
                        {
                            // Every command in a command list becomes at most one index item. A
                            // continue inside the switch skips the command without touching the
                            // pending request.
                            foreach (IdxCommand cmd in ((IdxCommandList)obj).commands)
                            {
                                CVCentralIndexItem ci = new CVCentralIndexItem();
                                bool isSendAfileInfoRequest = false;
                                switch (cmd.cmdType)
                                {
                                    case IdxCmdType.EIdxAddCommand:
                                        // Invalid add items are dropped before collectOp changes,
                                        // so they neither flush a batch nor join one.
                                        if (!IsValidItem(cmd.item)) continue; 
                                        collectOp = CollectOperation.InsertNewItems;
                                        SetAttributesForAddItem(cmd.item, ref ci);
                                        break;
                                    case IdxCmdType.EIdxDelCommand:
                                        SetAttributesForDelItem(cmd.item, ref ci);
                                        // This was marked as crawl earlier. To minimise the crawl frequency we should handle the delete without a crawl
                                        // DM wont be able to handle this till we impl DM inline event handler
                                        collectOp = CollectOperation.DeleteItems;
                                        break;
                                    case IdxCmdType.EIdxModifyPathCommand:
                                        this.SetAttributesForAddItem(cmd.item, ref ci);
                                        collectOp = CollectOperation.UpdatePath;
                                        break;
                                    case IdxCmdType.EIdxAddAfileCommand:
                                        // Ignore afile Id 0. Its Added in bulk 
                                        // mode during translog. We decided not to show them
                                        // to the user.
                                        if (cmd.afileInfo.afileNumber == 0)
                                        {
                                            continue;
                                        }
                                        collectOp = CollectOperation.InsertNewItems;
                                        SetAttributesForAddAfileInfo(cmd.afileInfo, ref ci);
                                        isSendAfileInfoRequest = true;
                                        break;
                                    case IdxCmdType.EIdxUpdateAfileCommand:
                                        // Ignore afile Id 0. Its Added in bulk 
                                        // mode during translog. We decided not to show them
                                        // to the user.
                                        if (cmd.afileInfo.afileNumber == 0)
                                        {
                                            continue;
                                        }
                                        collectOp = CollectOperation.InsertNewItems;
                                        SetAttributesForUpdateAfileInfo(cmd.afileInfo, ref ci);
                                        isSendAfileInfoRequest = true;
                                        break;
                                    // System state updates have no afile 0 check, unlike the other
                                    // afile commands.
                                    case IdxCmdType.EIdxUpdateSystemStateAfileCommand:
                                        collectOp = CollectOperation.InsertNewItems;
                                        SetAttributesForUpdateSysStateAfileInfo(cmd.afileInfo, ref ci);
                                        isSendAfileInfoRequest = true;
                                        break;
                                    default:
                                        continue;
                                }
                                // The pending request is sent first when it is full, when this
                                // command's operation differs from the previous one, or when this
                                // command is afile info, which always goes in a request of its
                                // own. For example, with IndexBatchSize 3, adds A1 and A2 followed
                                // by delete D1 send [A1,A2], then start a new request for D1.
                                if (req != null && req.indexItems != null && req.indexItems.Count != 0 
                                    && (req.indexItems.Count == IndexBatchSize || collectOpold != collectOp || isSendAfileInfoRequest))
                                {
                                    // we need to adjust the flag for commiting part of the CA is deleting and adding files in the same request
                                    if(collectOpold != collectOp)
                                    {
                                        // Only an operation change sets noCommit from the hook;
                                        // flushes for a full batch or for afile info keep noCommit
                                        // true.
                                        req.noCommit = NoCommitOnOperationChange;
                                    }

                                    // The flushed request is tagged with the operation of the
                                    // items it holds, not the new command's.
                                    AddRequest(req, collectOpold);
                                    req = null;
                                }

                                // A new request starts uncommitted. Item requests get
                                // DM_IDX_CREATE for inserts and DM_IDX_UPDATE for deletes and path
                                // updates, and may run in parallel; afile info requests keep the
                                // default options.
                                if (req == null)
                                {
                                    req = new CVCentralIndexItemReq();
                                    req.jobId = (UInt64)jobid;
                                    req.appId = new GenericEntity();
                                    req.appId.subclientId = subclientId;

                                    req.indexItems = new List<CVCentralIndexItem>();
                                    req.indexingOptions = SearchUtils.GetDefaultIndexingOption();
                                    req.noCommit = true;

                                    if (!isSendAfileInfoRequest)
                                    {
                                        if (collectOp == CollectOperation.InsertNewItems)
                                        {
                                            req.indexingOptions.versionFlag = VersionFlags.DM_IDX_CREATE;
                                        }
                                        else
                                        {
                                            req.indexingOptions.versionFlag = VersionFlags.DM_IDX_UPDATE;
                                        }
                                        req.indexingOptions.allowParallelProcessing = true;
                                    }

                                    // This routes the request with routing
                                    this.SetRequestRoutingKey(cmd, ref req);
                                }

                                // collectOpold records this item's operation so the next command
                                // can tell whether it changed.
                                req.indexItems.Add(ci);
                                // Store alreq so that we can send it out later.
                                collectOpold = collectOp;
                                // This add the req when a insert file system afile info is sent
                                if (isSendAfileInfoRequest)
                                {
                                    // An afile info request holds only this item and is sent at
                                    // once. It is discarded in either case, so the next command
                                    // starts a fresh request.
                                    if (this.ProcessAfileInfoCmd)
                                    {
                                        this.SetCoreTypeForAFileInfoCommand(ref req);
                                        AddRequest(req, collectOpold);
                                    }
                                    req = null;
                                } 
                            }
                            continue;
                        }
                        else if (obj.GetType() == typeof(LogFooter))
                        {
                            // A LogFooter ends reading even if bytes follow. A second LogHeader is
                            // ignored, and any other type fails the file.
                            break;
                        }
                        else if (obj.GetType() != typeof(LogHeader))
                        {
                            // Encountered an unknown object in the middle. Can not handle it.
                            throw new Exception("Encountered unknown xml tag");
                        }
                    }
                    // Items left after the last record are sent with the last operation seen.
                    if (req != null && req.indexItems != null && req.indexItems.Count > 0)
                    {
                        AddRequest(req, collectOp);
                    }
                }
            }
            catch(Exception e)
            {
                IndexBatchLogger.Logger.DebugLvl(fName, (int)EVERBOSELEVEL.DEFAULT_LEVEL, "Failed to parse Action log:{0}", filePath);
                // customException, when set by the base, replaces the caught exception; otherwise
                // the original is rethrown with its stack.
                if (customException != null)
                {
                    IndexBatchLogger.Logger.logException(fName, customException);
                    throw customException;
                }
                else
                {
                    IndexBatchLogger.Logger.logException(fName, e);
                    throw;
                }
            }

            PostProcess();
            return 0;
        }

        /// <summary>
        /// Looks up the job's valid afile offsets and finds the entry named by the item's afile
        /// number. The item is valid only when its offset is below that entry's value: for afile 7
        /// with value 5000, offset 4096 is valid and 5000 is not. No list, no matching entry or a
        /// null item gives false, and a failing non-null item is logged with the offset found, or
        /// -1 when none was found.
        /// </summary>
        protected bool IsValidAFileOffset( FSItem fsItem)
        {
            bool retVal = false;

            
            if (fsItem != null)
            {
                // call AppCache module to get the validAfInfor from Wal log
                var nvArchInfoList = dmArchiveFile.GetValidArchInfoForJob(this.jobid, this.commcellId);

                long offset = -1;

                // get the valid offset for the item from AppCache
                if (nvArchInfoList?.nameValues?.Count > 0)
                {
                    // Names are compared as the decimal text of the afile number, and the first
                    // match is used.
                    int archInfoIndex = nvArchInfoList.nameValues.FindIndex(v => v.name == fsItem.afileNumber.ToString());
                    if (archInfoIndex != -1)
                    {
                        // Convert.ToInt64 throws on text that isn't an integer, which fails
                        // IsValidItem and so the whole file.
                        offset = System.Convert.ToInt64(nvArchInfoList.nameValues[archInfoIndex].value);
                        retVal = fsItem.offset < offset;
                    }
                }
                
                if (!retVal)
                {
                    IndexBatchLogger.Logger.DebugLvl("ActionLogParser:IsValidAFileOffset",  (int)EVERBOSELEVEL.DEFAULT_LEVEL, 
                    $"Item received with [afileId:{fsItem.afileNumber}];[afileOffset:{fsItem.offset}] is not valid. The valid offset for this job [{offset}] ");
                }
            }
           
            return retVal;
        }


    }
}
