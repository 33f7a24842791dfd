/*
 * Reads a pipe-delimited collect file one line at a time. Each line becomes one index item, and
 * runs of consecutive items are grouped into modify requests that are passed to AddRequest with
 * increasing batch ids. Tokens that start with a known angle-bracket tag set the line's operation,
 * path, guids, index options and named custom properties; tokens without a known tag are ignored.
 * Before an item is queued, CanProcessItem checks it against collectMap, a per-instance map keyed
 * by guid. That check drops repeated deletes, drops a replace that follows a rename, points a
 * later delete at a replaced item's temporary path, and counts distinct deletes against a
 * bulk-delete threshold read in the constructor. A batch is closed when the operation, depth or
 * index options change, or when it reaches IndexBatchSize.
 */
using System;
using System.IO;
using System.Timers;
using System.Linq;
using CvDotNetCoreStub;
using Newtonsoft.Json;
using DM2WebDB;
using DM2WebLib;
using StructuredSearchNS;
using System.Collections.Generic;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// collectMap, the delete counter and the blacklist are instance state and are never reset
    /// inside Process, so reusing an instance carries them into the next run.
    /// </summary>
    public class CollectFileParser : BaseCollectFileParser
    {
        /// <summary>
        /// A token is recognised when it starts with one of these strings. Everything up to and
        /// including its first '&gt;' is the key and the rest is the value, so "&lt;BAP&gt;g1"
        /// gives key "&lt;BAP&gt;" and value "g1".
        /// </summary>
        const string EDGE_REPLACE = "<REP>";
        const string EDGE_RENAME = "<REN>";
        const string EDGE_NEW = "<NEW>";
        const string EDGE_UNDERNEW = "<UNEW>";
        const string EDGE_DEPTH = "<DEPTH>";
        const string EDGE_PATH = "<ERP>";
        const string EDGE_GUID = "<BAP>";
        const string EDGE_PARENTGUID = "<EPG>";
        const string EDGE_DELETE = "<DEL>";
        const string EDGE_TURBO_GUID = "<VGID>";
        const string FILE_SIZE = "<FS>";
        const string EDGE_ADD = "<ADD>";
        const string EDGE_UPDATE_METADATA = "<UPD>";
        const string EDGE_EXTENT_PRESENT = "<EXTP>";
        const string ENTITY_MODE = "<MODE>"; //for machine InfoRetrieval or REGULAR
        const string EDGE_EXTENT = "<IEXT>";
        const string EDGE_OBJECT_TYPE = "<OTYP>";
        const string EDGE_ACCESS_TIME = "<ATIME>";
        const string EDGE_CHANGE_TIME = "<CTIME>";
        const string EDGE_MODIFIED_TIME = "<MTIME>";
        const string EDGE_CUSTOM_PROPERTY = "<CPRP>";
        const string EDGE_USER_ID = "<UID>";
        const string EDGE_GROUP_ID = "<GID>";
        const string EDGE_CACHE_STATUS = "<ICACH>";
        const string EDGE_CACHE_TIME = "<CACHT>";
        const string EDGE_SHOW_ITEM = "<SHOW>";
        const string EXTENT_NUMBER = "<EXTN>";
        const string CREATE_VERSION = "<ADDV>";
        const string UPDATE_ALL_VERSIONS = "<ALLV>";
        const string NEW_TRANSACTION = "<TRAN>";
        const string VERSION_TIME = "<VTIM>";
        const string UPDATE_SPECIFIC_VERSION = "<UPV>";
        const string UPDATE_SPECIFIC_VERSION_KEY = "<UKEY>";
        const string DELETION_TIME = "<DTIM>";
        const string LEAF_NAME = "<LFN>";
        const string EXTENT_SIZE = "<EXSZ>";
        const string LINK_TARGET = "<LNKT>";
        const string VTIME_SEC = "<VTMS>";
        const string EXTENDED_ATTR = "<XATTR>";

        /// <summary>
        /// The number of distinct guids that may be deleted before non-delete operations are
        /// ignored; a value of zero or below switches the check off in the constructor.
        /// </summary>
        int deleteThreshold = 0;
        /// <summary>
        /// Counts only delete lines whose guid had no earlier entry in collectMap, so repeated
        /// deletes and deletes of already replaced or renamed guids are not counted.
        /// </summary>
        int nrDeletedDocs = 0;
        /// <summary>
        /// Cleared by the constructor when the threshold is not positive, which stops
        /// CanProcessItem from counting deletes at all.
        /// </summary>
        bool validateBulkDelete = true;

        /// <summary>
        /// Keyed by item guid. Each entry keeps the first path recorded for that guid and every
        /// operation type recorded against it, in arrival order.
        /// </summary>
        Dictionary<string, CollectItemInfo> collectMap = new Dictionary<string, CollectItemInfo>();
        public CollectFileParser(int apid, int clientId, string filepath, string destinationPath)
        {
            subclientId = apid;
            filePath = filepath;
            this.destinationPath = destinationPath;
            this.clientId = clientId;
            // The threshold is fetched once per subclient when the parser is built, so it stays
            // fixed for the whole file.
            this.deleteThreshold = new dmClient().GetBulkDeleteThreshold(subclientId);
            if (deleteThreshold < 0 || deleteThreshold == 0)
            {
                IndexBatchLogger.Logger.DebugLvl("CollectFileParser", 2, 
                    "Edge Bulk Delete Threshold is less than or equal to 0. Skip validating collect file");
                validateBulkDelete = false;
            }
            InitBatchSize();
        }

        /// <summary>
        /// Everything from the first "||" onward is dropped before splitting, so
        /// "&lt;DEL&gt;|&lt;BAP&gt;g1||tail" yields the two tokens "&lt;DEL&gt;" and
        /// "&lt;BAP&gt;g1". A line without "||" is split as is, and an empty line yields a single
        /// empty token.
        /// </summary>
        private string[] GetTokens(string line)
        {
            string inputStr = line;
            // Some files are having record entry after "||" at the end of each record, this causing automated parsing to fail, there it is removed.
            if (inputStr.Contains("||"))
            {
                int index = inputStr.IndexOf("||");
                inputStr = inputStr.Substring(0, index);
            }
            return inputStr.Split('|');
        }

        /// <summary>
        /// This function parses collect file in append mode and performs basic deduplication
        /// Possible deduplications:
        /// */(delete + update path)* to (delete)
        /// (delete + replace)* to (update path operation) 
        /// GUID is used for deduplication
        /// </summary>
        /// <param name="item"></param>
        /// <param name="opType"></param>
        /// <returns>true, if item should be added in to indexitems</returns>
        private bool CanProcessItem(AppMsg.CVCentralIndexItem item, ref CollectOperation opType)
        {
            // includeItem decides whether Process queues the item. addToMap decides whether this
            // operation is recorded under the item's guid so that later lines can see it.
            bool includeItem = true;
            bool addToMap = false;
            
            // ignore all operations, specific to bulk delete threshold check (v11037)
            if (opType != CollectOperation.None && this.BlacklistedOperations != null && this.BlacklistedOperations.Count > 0 && this.BlacklistedOperations.Contains(opType) == false)
            {
                // Once the bulk delete threshold has been crossed, the blacklist holds only
                // DeleteItems, so every later operation other than delete and None ends here and
                // is dropped. opType is rewritten to DeleteItems before returning, and Process
                // logs that rewritten value.
                IndexBatchLogger.Logger.DebugLvl("CollectFileParser:CanProcessItem", 2, "Ignoring operation {0} since blacklist operation detected ", opType);
                opType = CollectOperation.DeleteItems; // set op type to delete since it's being updated in collect file
                return false;
            }

            // Only delete, replace, new and rename lines get special handling. Every other
            // operation, including None, passes through as included and is not recorded in the
            // map.
            switch (opType)
            {
                case CollectOperation.DeleteItems:
                    addToMap = true;
                    // The dictionary lookups need a non-null guid, so delete lines are expected to
                    // carry a <BAP> token.
                    if (collectMap.ContainsKey(item.guid))
                    {
                        var info = collectMap[item.guid];
                        if (info.opTypes != null) 
                        { 
                            // If the guid was replaced earlier, the delete is pointed at the
                            // temporary path stored by that replace. For example, a file replaced
                            // at \a\f.txt is deleted at \a\f.txt plus TEMP_FILE_SUFFIX.
                            if (info.opTypes.Contains(CollectOperation.ReplaceItems)) item.itemPath = collectMap[item.guid].itemPath;
                            if (info.opTypes.Contains(CollectOperation.DeleteItems))
                            {
                                IndexBatchLogger.Logger.DebugLvl("CollectFileParser:CanProcessItem", 2, "Ignoring this delete operation since delete request already received for same item guid {0}", item.guid);
                                // The duplicate delete is still recorded in the map below, but it
                                // is not sent a second time.
                                includeItem = false;
                            }
                        }
                    }
                    else if (validateBulkDelete)
                    {
                        // With a threshold of 100, the 101st such delete creates the blacklist.
                        // That delete itself is still included; from then on, non-delete
                        // operations are refused by the check at the top of this method.
                        nrDeletedDocs++;
                        if (nrDeletedDocs > deleteThreshold && this.BlacklistedOperations == null)
                        {
                            this.BlacklistedOperations = new List<CollectOperation>();
                            this.BlacklistedOperations.Add(CollectOperation.DeleteItems);
                        }
                    }
                    break;

                case CollectOperation.ReplaceItems:
                    // A mapped guid always has a non-null opTypes list, because entries are only
                    // created in the addToMap block below, which sets the list at once. A replace
                    // after a rename of the same guid is dropped, while a rename after a replace
                    // is still kept.
                    if (collectMap.ContainsKey(item.guid) && collectMap[item.guid].opTypes.Contains(CollectOperation.UpdatePath)) // rename found, break
                    {
                        IndexBatchLogger.Logger.DebugLvl("CollectFileParser:CanProcessItem", 2, 
                            "Ignoring this replace operation since rename request already received for same item guid {0}", item.guid);
                        includeItem = false;
                    }
                    else
                    {
                        addToMap = true;
                        // The suffix is appended before the map entry is made, so collectMap
                        // stores the temporary path. Folders (datatype 4) get the folder suffix
                        // and everything else gets the file suffix.
                        item.itemPath += (item.datatype == 4 ? Constants.TEMP_FOLDER_SUFFIX : Constants.TEMP_FILE_SUFFIX); // add temp suffix for further deduplication
                    }
                    break;

                // includes sub operations: create new item, update metadata, create subitem
                // all lines for specific guid are merged together to provide full context for delete operations
                case CollectOperation.FetchGUID:
                    // A new-item line always probes with the file suffix, even for a folder path,
                    // and looks for any map entry whose IsRecreatedItem accepts that temporary
                    // path.
                    string tempPath = item.itemPath + Constants.TEMP_FILE_SUFFIX;
                    if (collectMap.Values.Any(i => i != null && i.IsRecreatedItem(tempPath)))
                    {
                        // The create takes over the guid of the entry whose stored path equals the
                        // temporary path exactly, so later processing sees the earlier item's
                        // guid. FetchGUID lines are never added to the map themselves.
                        item.cvflags = "3"; // item with this name deleted earlier in same collect file, so change operation to create new item
                        item.guid = collectMap.FirstOrDefault(x => x.Value.itemPath == tempPath).Key; // set guid, so we can process new item along with extents, metadata etc
                    }
                    break;

                case CollectOperation.UpdatePath:
                    // Renames are recorded only so that a later replace of the same guid can be
                    // recognised and skipped.
                    addToMap = true;
                    break;
            }

            if (addToMap)
            {
                // An existing entry keeps its first path, and later operations only append their
                // type. Two deletes of g1 therefore leave one entry holding [DeleteItems,
                // DeleteItems].
                if (!collectMap.ContainsKey(item.guid))
                {
                    collectMap[item.guid] = new CollectItemInfo()
                    {
                        itemPath = item.itemPath
                    };
                }
                
                collectMap[item.guid].opTypes =
                    (collectMap[item.guid].opTypes == null ? new List<CollectOperation>() : collectMap[item.guid].opTypes);
                collectMap[item.guid].opTypes.Add(opType);
            }
            return includeItem;
        }

        /// Evedge encodes content type in datatype - 1 - file, 2- virtual server, 4 - folder
        public override long Process()
        {
            string methodName = "CollectFileParser:Process";
            long totalLines = 0;
            var fileLength = new FileInfo(filePath).Length;
            var client = new dmClient();
            // The client type is read once per file. It only matters for the Exchange-specific
            // extent handling that runs after each line's tokens are parsed.
            IndexingClientType indexingClientType = client.GetIndexingClientType(subclientId);
            try
            {
                using (StreamReader sr = CvStreamReader.Create(filePath))
                {
                    // out_req is the batch being filled and indexingOptions holds the options it
                    // will be sent with. Both survive across lines until the batch is flushed;
                    // currOp is the batch's operation, while opType belongs to the current line.
                    AppMsg.CVCentralIndexItemReq out_req = null;
                    AppMsg.IndexingOptions indexingOptions = null;
                    CollectOperation opType = CollectOperation.None;
                    CollectOperation currOp = CollectOperation.None;
                    int itemsInBatch = 0;
                    // depth carries over between lines, so a line without a <DEPTH> token keeps
                    // the previous line's depth. depthInBatch is the depth at which the open batch
                    // started.
                    int depth = 0;
                    int depthInBatch = 0;
                    // batch_id goes up by one for each request handed to AddRequest, starting at
                    // 0.
                    int batch_id = 0;
                    // Peek is negative only at the end of the stream; the flush below uses the
                    // same test to tell that the current line is the last one.
                    while (sr.Peek() >= 0)
                    {
                        // Per-line state is rebuilt here, so properties, item, options, operation,
                        // version key and the turbo guid marker never leak into the next line.
                        AppMsg.NameValueMaps customProperties = new AppMsg.NameValueMaps() { nameValues = new System.Collections.Generic.List<AppMsg.NameValueMap>() };
                        var line_in = sr.ReadLine();
                        var drs = GetTokens(line_in);
                        var curr_item = new AppMsg.CVCentralIndexItem();
                        // Items default to files (datatype 1). A trailing backslash in <ERP> or an
                        // <OTYP> token changes this, and whichever comes later in the line wins.
                        curr_item.datatype = 1;
                        // Set by <UNEW> so that a <REN> token later in the same line is skipped,
                        // which keeps the operation at UpdateUnderNew.
                        bool disableUnderNew = false;
                        // Token handlers modify this fresh option object. It becomes the batch's
                        // options only if this line opens a new batch, and otherwise it is only
                        // compared against the open batch's options.
                        var indexOutputOptions = SearchUtils.GetDefaultIndexingOption();
                        opType = CollectOperation.None;
                        string prevKey = null;
                        bool turboGuidAdded = false;
                        foreach (var dr in drs)
                        {
                            // Only spaces are trimmed, so a tag preceded by a tab or other
                            // whitespace is not recognised and the token is ignored.
                            string out_s = dr.Trim(' ');
                            if (out_s.StartsWith(EDGE_REPLACE)
                                || out_s.StartsWith(EDGE_RENAME)
                                || out_s.StartsWith(EDGE_NEW)
                                || out_s.StartsWith(EDGE_UNDERNEW)
                                || out_s.StartsWith(EDGE_DEPTH)
                                || out_s.StartsWith(EDGE_PATH)
                                || out_s.StartsWith(EDGE_GUID)
                                || out_s.StartsWith(EDGE_PARENTGUID)
                                || out_s.StartsWith(EDGE_DELETE)
                                || out_s.StartsWith(EDGE_TURBO_GUID)
                                || out_s.StartsWith(FILE_SIZE)
                                || out_s.StartsWith(EDGE_ADD)
                                || out_s.StartsWith(EDGE_UPDATE_METADATA)
                                || out_s.StartsWith(EDGE_EXTENT_PRESENT)
                                || out_s.StartsWith(ENTITY_MODE)
                                || out_s.StartsWith(EDGE_EXTENT)
                                || out_s.StartsWith(EDGE_OBJECT_TYPE)
                                || out_s.StartsWith(EDGE_ACCESS_TIME)
                                || out_s.StartsWith(EDGE_CHANGE_TIME)
                                || out_s.StartsWith(EDGE_MODIFIED_TIME)
                                || out_s.StartsWith(EDGE_CUSTOM_PROPERTY)
                                || out_s.StartsWith(EDGE_USER_ID)
                                || out_s.StartsWith(EDGE_GROUP_ID)
                                || out_s.StartsWith(EDGE_CACHE_STATUS)
                                || out_s.StartsWith(EDGE_CACHE_TIME)
                                || out_s.StartsWith(EDGE_SHOW_ITEM)
                                || out_s.StartsWith(UPDATE_SPECIFIC_VERSION_KEY)
                                || out_s.StartsWith(EXTENT_NUMBER)
                                || out_s.StartsWith(CREATE_VERSION)
                                || out_s.StartsWith(UPDATE_ALL_VERSIONS)
                                || out_s.StartsWith(NEW_TRANSACTION)
                                || out_s.StartsWith(VERSION_TIME)
                                || out_s.StartsWith(UPDATE_SPECIFIC_VERSION)
                                || out_s.StartsWith(DELETION_TIME)
                                || out_s.StartsWith(LEAF_NAME)
                                || out_s.StartsWith(EXTENT_SIZE)
                                || out_s.StartsWith(LINK_TARGET)
                                || out_s.StartsWith(VTIME_SEC)
                                || out_s.StartsWith(EXTENDED_ATTR)
                                ) //separate the content delimited by > and <
                            {
                                // The key runs through the first '>', so "<FS>12" gives key "<FS>"
                                // and value "12"; Replace then removes the tag text to leave the
                                // value.
                                int close_index = out_s.IndexOf(">");
                                string key = out_s.Substring(0, close_index + 1).Trim();
                                string value = out_s.Replace(key, string.Empty).Trim(' ');
                                // Several tags set opType, so the last operation tag in the line
                                // decides the line's operation.
                                switch (key)
                                {
                                    case EDGE_REPLACE:
                                        opType = CollectOperation.ReplaceItems;
                                        break;
                                    case EDGE_RENAME:
                                        // When disableUnderNew is set, continue moves on to the
                                        // next token and leaves opType at UpdateUnderNew.
                                        if (disableUnderNew)
                                            continue;
                                        opType = CollectOperation.UpdatePath;
                                        break;
                                    case EDGE_UNDERNEW:
                                        disableUnderNew = true;
                                        opType = CollectOperation.UpdateUnderNew;
                                        break;
                                    case EDGE_NEW:
                                        opType = CollectOperation.FetchGUID;
                                        // A new item is flagged through the INHERIT_FROM_PARENT
                                        // property to inherit from its parent.
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "INHERIT_FROM_PARENT", value = "true" });
                                        break;
                                    case EDGE_DELETE:
                                        opType = CollectOperation.DeleteItems;
                                        break;
                                    case UPDATE_SPECIFIC_VERSION:
                                        opType = CollectOperation.UpdateSpecificVersion;
                                        break;
                                    case EDGE_ADD:
                                        opType = CollectOperation.InsertNewItems;
                                        // Under a COI core the add creates a version. An <IEXT>1
                                        // token later in the same line replaces both the core type
                                        // and the version flag.
                                        if (indexOutputOptions.coreType == AppMsg.IndexCoreType.IndexCore_COI)
                                            indexOutputOptions.versionFlag = AppMsg.VersionFlags.VersionCreate;
                                        break;
                                    case EDGE_UPDATE_METADATA:
                                        opType = CollectOperation.UpdateMetadata;
                                        break;
                                    case EDGE_EXTENT:
                                        int extent = 0;
                                        int.TryParse(value, out extent);
                                        // Only a value of exactly 1 switches the line to the
                                        // extents core with version storage off; any other value
                                        // leaves the defaults.
                                        if (extent == 1)
                                        {
                                            indexOutputOptions.coreType = AppMsg.IndexCoreType.IndexCore_Extents;
                                            indexOutputOptions.versionFlag = AppMsg.VersionFlags.VersionStore_Off;
                                        }
                                        break;
                                    case EDGE_DEPTH:
                                        // A depth below the open batch's starting depth throws,
                                        // and both this and a non-numeric depth end the whole
                                        // parse through the catch below. For example, a batch
                                        // opened at depth 2 followed by a depth 1 line fails.
                                        depth = Convert.ToInt32(value);
                                        if (depthInBatch > depth)
                                        {
                                            throw new Exception("Invalid depth specified");
                                        }
                                        break;
                                    case EDGE_PATH:
                                        //Detect the directory not ending with \ currently   
                                        if ((value.LastIndexOf('\\') + 1) == value.Length)
                                        {
                                            curr_item.datatype = 4;
                                            value = value.TrimEnd(pathImpl.PathSeparator.ToCharArray());
                                        }
                                        curr_item.itemPath = value;
                                        break;
                                    case EDGE_GUID:
                                        curr_item.guid = value;
                                        break;
                                    case EDGE_PARENTGUID:
                                        curr_item.parentGuid = value;
                                        break;
                                    case EDGE_TURBO_GUID:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CV_TURBO_GUID", value = value });
                                        // turboGuidAdded is one of the conditions for turning an
                                        // Exchange metadata update into an insert after the token
                                        // loop.
                                        turboGuidAdded = true;
                                        break;
                                    case UPDATE_SPECIFIC_VERSION_KEY:
                                        // The <UKEY> value is held in prevKey until after the
                                        // token loop. There it becomes either the CV_TURBO_GUID of
                                        // an Exchange extent or an old property of the item.
                                        prevKey = value;
                                        break;
                                    case FILE_SIZE:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "SIZEINKB", value = value });
                                        break;
                                    case EDGE_CHANGE_TIME:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "FILE_CHANGE_TIME", value = value });
                                        break;
                                    case EDGE_ACCESS_TIME:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "FILE_ACCESSEDTIME", value = value });
                                        break;
                                    case EDGE_MODIFIED_TIME:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "MODIFIEDTIME", value = value });
                                        break;
                                    case EDGE_CACHE_TIME:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CACHING_TIME", value = value });
                                        break;
                                    case EDGE_SHOW_ITEM:
                                        // The <SHOW> value is ignored; the property is always set
                                        // to TRUE_STRING.
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "IS_VISIBLE", value = StructuredSearchNS.CentralIndexSearchCriteria.TRUE_STRING });
                                        break;
                                    case EDGE_CACHE_STATUS:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CACHE_STATUS", value = value });
                                        break;
                                    case EDGE_USER_ID:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "OWNER", value = value });
                                        break;
                                    case EDGE_GROUP_ID:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "FILE_READACLS", value = value });
                                        break;
                                    case EDGE_EXTENT_PRESENT:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "IS_EXTENT_PRESENT", value = value });
                                        break;
                                    case ENTITY_MODE:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "ENTITY_MODE", value = value });
                                        break;
                                    case EDGE_OBJECT_TYPE:
                                        int type = 1;
                                        int.TryParse(value, out type);
                                        // The parsed <OTYP> number replaces the datatype, so
                                        // "<OTYP>4" marks the item as a folder.
                                        curr_item.datatype = type;
                                        break;
                                    case EDGE_CUSTOM_PROPERTY:
                                        // The value is split at the first colon, so "Dept:HR:East"
                                        // gives name "Dept" and value "HR:East". A missing colon,
                                        // or one at position 0, skips the token.
                                        int colon_index = value.IndexOf(":");
                                        if (colon_index <= 0)
                                        {
                                            continue;
                                        }
                                        var customProperty = new AppMsg.NameValueMap() { name = value.Substring(0, colon_index), value = value.Substring(colon_index + 1) };
                                        customProperties.nameValues.Add(customProperty);
                                        break;
                                    case EXTENT_NUMBER:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "EXTENT_NUMBER", value = value });
                                        break;
                                    case CREATE_VERSION:
                                        int verFlag = 0;
                                        int.TryParse(value, out verFlag);
                                        if (verFlag == 1)
                                            indexOutputOptions.versionFlag = AppMsg.VersionFlags.VersionCreate;
                                        break;
                                    case UPDATE_ALL_VERSIONS:
                                        int verFlag2 = 0;
                                        int.TryParse(value, out verFlag2);
                                        if (verFlag2 == 1)
                                            indexOutputOptions.versionFlag = AppMsg.VersionFlags.VersionUpdate_All;
                                        break;
                                    case NEW_TRANSACTION:
                                        int tranFlag = 1;
                                        int.TryParse(value, out tranFlag);
                                        // A value of 0 turns off increaseTicks for this line's
                                        // options; a line with a different increaseTicks setting
                                        // cannot share a batch with the open one.
                                        if (tranFlag == 0)
                                            indexOutputOptions.increaseTicks = false;
                                        break;
                                    case VERSION_TIME:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "VERSION_TIME", value = value });
                                        break;
                                    case DELETION_TIME:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "DATE_DELETED", value = value });
                                        break;
                                    case LEAF_NAME:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "FILE_NAME", value = value });
                                        break;
                                    case EXTENT_SIZE:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "EXTENT_SIZE", value = value });
                                        break;
                                    case LINK_TARGET:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "LINK_TARGET", value = value });
                                        break;
                                    case VTIME_SEC:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "VTIME_SEC", value = value });
                                        break;
                                    case EXTENDED_ATTR:
                                        customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "EXTENDED_ATTR", value = value });
                                        break;
                                }
                            }
                        }
                        // if extent options presents, add extent operations along with metadata
                        bool processExtents = false;
                        // Exchange metadata updates become inserts when they carry enough
                        // identifiers. With a <UKEY> key and the extents core, they need a parent
                        // guid and their own guid. Without a key, the extents core also needs a
                        // <VGID> token, and other cores need their own guid plus <VGID> to become
                        // InsertNewItems.
                        if (indexingClientType == IndexingClientType.ExchangeSearch && opType == CollectOperation.UpdateMetadata)
                        {
                            if (!string.IsNullOrEmpty(prevKey))
                            {
                                if (indexOutputOptions.coreType == AppMsg.IndexCoreType.IndexCore_Extents
                                    && !string.IsNullOrEmpty(curr_item.parentGuid) && !string.IsNullOrEmpty(curr_item.guid))
                                {
                                    opType = CollectOperation.InsertExtents;
                                    processExtents = true;
                                }
                            }
                            else // extent records usually contain vguid
                            {
                                if (indexOutputOptions.coreType == AppMsg.IndexCoreType.IndexCore_Extents)
                                {
                                    if (!string.IsNullOrEmpty(curr_item.parentGuid) && !string.IsNullOrEmpty(curr_item.guid) && turboGuidAdded)
                                    {
                                        opType = CollectOperation.InsertExtents;
                                        processExtents = true;
                                    }
                                }
                                else if (!string.IsNullOrEmpty(curr_item.guid) && turboGuidAdded)
                                {
                                    opType = CollectOperation.InsertNewItems;
                                    processExtents = true;
                                }
                            }
                            if (processExtents)
                            {
                                // Converted lines get CONTENTID and, where present, PARENT_GUID
                                // here, because processExtents makes the default-property step
                                // further down skip them.
                                customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CONTENTID", value = curr_item.guid });
                                if (!string.IsNullOrEmpty(curr_item.parentGuid))
                                {
                                    customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "PARENT_GUID", value = curr_item.parentGuid });
                                }
                                if (!string.IsNullOrEmpty(prevKey)) // Key is required only for exchange mailbox extent update
                                {
                                    // The key becomes the extent's CV_TURBO_GUID and is cleared so
                                    // that it is not also stored as an old property below.
                                    customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CV_TURBO_GUID", value = prevKey });
                                    prevKey = null;
                                }
                            }
                        }
                        // if key is provided in the collect file specifically for Exchange Mailbox, store it in old properties
                        if (!string.IsNullOrEmpty(prevKey))
                        {
                            // Any key still unused at this point, from non-Exchange lines or from
                            // updates that were not converted, goes into oldProperties. The map
                            // and its list are created when absent.
                            curr_item.oldProperties = (curr_item.oldProperties == null ? new AppMsg.NameValueMaps() : curr_item.oldProperties);
                            curr_item.oldProperties.nameValues = (curr_item.oldProperties.nameValues == null ? new List<AppMsg.NameValueMap>() : curr_item.oldProperties.nameValues);
                            curr_item.oldProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CV_TURBO_GUID", value = prevKey });
                        }
                    
                        // CanProcessItem may rewrite opType, guid, path and cvflags, so all
                        // batching below uses the values it leaves behind.
                        bool canProcessItem = CanProcessItem(curr_item, ref opType);

                        if (!canProcessItem)
                        {
                            IndexBatchLogger.Logger.DebugLvl(methodName, 1, "Ignoring this operation {0} : {1} as canProcessItem returns false", opType, curr_item.guid ?? curr_item.itemPath);
                            continue;
                        }

                        // The first accepted item of a batch fixes the batch's operation and
                        // starting depth.
                        if (itemsInBatch == 0)
                        {
                            depthInBatch = depth;
                            currOp = opType;
                        }
                        // special operations - update metadata and update undernew should not be grouped together
                        if (opType == CollectOperation.UpdateSpecificVersion && curr_item != null)
                        {
                            // The guid is cleared only after CanProcessItem has run, so
                            // UpdateSpecificVersion items are sent without a guid.
                            curr_item.guid = null;
                        }
                        // A batch is sent when the line's operation differs, its depth is greater,
                        // the batch already holds IndexBatchSize items, or the line's core type,
                        // version flag or tick setting differ from the batch's. With a batch size
                        // of 500, for example, the 501st matching line opens a second request.
                        if (
                            (opType != currOp 
                            || depth > depthInBatch
                            || itemsInBatch == this.IndexBatchSize 
                            || (indexingOptions != null && 
                                (
                                    indexingOptions.coreType != indexOutputOptions.coreType
                                    || indexingOptions.versionFlag != indexOutputOptions.versionFlag
                                    || indexingOptions.increaseTicks != indexOutputOptions.increaseTicks
                                    
                                )
                            )
                            ))
                        {
                            // check if the next operation is update types
                            if (sr.Peek() < 0 || ((opType != currOp || indexingOptions.coreType != indexOutputOptions.coreType) 
                                && (currOp == CollectOperation.InsertNewItems
                                || currOp ==  CollectOperation.InsertExtents)))
                            {
                                // noCommit is cleared on the outgoing request when the current
                                // line is the last in the file, or when an insert or extent batch
                                // is followed by a different operation or core type.
                                out_req.noCommit = false;
                            }
                            // The options sent are the ones captured when this batch was opened,
                            // not the current line's.
                            out_req.indexingOptions = indexingOptions;
                            // AddRequest receives the finished batch with the operation and id it
                            // was built under; the current line then starts the next batch.
                            AddRequest(out_req, currOp, filePath, batch_id);

                            out_req = null;
                            batch_id++;
                            itemsInBatch = 0;
                            currOp = opType;
                            depthInBatch = depth;
                        }

                        if (out_req == null)
                        {
                            // A new request defaults to modify with noCommit set, is stamped with
                            // the subclient and client ids, and adopts this line's options.
                            // indexOutputOptions is nulled because the batch now holds that
                            // object.
                            out_req = new AppMsg.CVCentralIndexItemReq();
                            out_req.indexItems = new System.Collections.Generic.List<AppMsg.CVCentralIndexItem>();
                            out_req.opType = AppMsg.IndexOperationType.Operation_Modify;
                            out_req.appId = new CvEntitiesMsg.GenericEntity();
                            out_req.appId.subclientId = this.subclientId;
                            out_req.tranClientId = clientId;
                            out_req.noCommit = true;
                            indexingOptions = indexOutputOptions;
                            indexOutputOptions = null;
                        }

                        if (opType == CollectOperation.None)
                        {
                            // A line with no operation tag, including an empty line, passes
                            // CanProcessItem and throws here, which aborts the whole file through
                            // the catch below.
                            throw new Exception("Operation name missing");
                        }

                        curr_item.tranClientId = clientId ;
                        // The raw input line is kept on the item as processingInfo.
                        curr_item.processingInfo = line_in;
                        // Custom properties are attached only when the line produced at least one.
                        if (customProperties != null && customProperties.nameValues != null && customProperties.nameValues.Count > 0)
                            curr_item.customProperties = customProperties;

                        if (!processExtents) // process all operations other than insert extents
                        {
                            // Insert lines that were not converted from Exchange updates get the
                            // default properties from ConvertDefaultPropertiesToCustomProps. New
                            // items also get a CI_STATUS of Start for files or Delve for folders;
                            // other datatypes get no status.
                            if (opType == CollectOperation.InsertNewItems
                                || opType == CollectOperation.InsertExtents)
                            {
                                // if some default values are missing, add them from given input
                                if (curr_item.customProperties == null)
                                    curr_item.customProperties = new AppMsg.NameValueMaps() { nameValues = new List<AppMsg.NameValueMap>() };
                                curr_item.customProperties.nameValues.AddRange(ConvertDefaultPropertiesToCustomProps(curr_item));
                                
                                if (opType == CollectOperation.InsertNewItems)
                                {
                                    if (curr_item.datatype == 1)
                                        curr_item.customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CI_STATUS", value = ((int)CIStatus.Start).ToString() });
                                    else if (curr_item.datatype == 4)
                                        curr_item.customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "CI_STATUS", value = ((int)CIStatus.Delve).ToString() });
                                }
                            }
                            else if (opType == CollectOperation.UpdateMetadata
                                && !string.IsNullOrEmpty(curr_item.guid) && !string.IsNullOrEmpty(curr_item.parentGuid))
                            {
                                // Metadata updates that carry both guids record the parent as
                                // PARENT_GUID, creating the property map if the line produced
                                // none.
                                curr_item.customProperties = curr_item.customProperties == null ? new AppMsg.NameValueMaps() { nameValues = new List<AppMsg.NameValueMap>() } : curr_item.customProperties;
                                curr_item.customProperties.nameValues.Add(new AppMsg.NameValueMap() { name = "PARENT_GUID", value = curr_item.parentGuid });
                            }
                        }
                        out_req.indexItems.Add(curr_item);
                        itemsInBatch++;
                        // totalLines counts accepted items, not lines read, so skipped lines are
                        // not included in the returned value.
                        totalLines++;
                    }
                    if (this.BlacklistedOperations != null && this.BlacklistedOperations.Count > 0)
                    {
                        // The blacklist exists only when distinct deletes exceeded the threshold,
                        // so this log marks a file whose non-delete operations were dropped.
                        IndexBatchLogger.Logger.DebugLvl(methodName, 1, "Total delete command [{0}] in collect file exceeds threshold [{1}]", nrDeletedDocs, deleteThreshold);
                    }

                    // The last open batch is sent here. Its noCommit is cleared only for insert or
                    // extent batches, so any other final batch is sent with noCommit still set.
                    if (out_req != null && out_req.indexItems.Count > 0)
                    {
                        // disable nocommit if update operation is the last one
                        if (currOp == CollectOperation.InsertNewItems
                                || currOp == CollectOperation.InsertExtents)
                        {
                            out_req.noCommit = false;
                        }
                        out_req.indexingOptions = indexingOptions;
                        AddRequest(out_req, currOp, filePath, batch_id);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the count is reset and the exception is logged and rethrown.
                // Requests already handed to AddRequest before the failure are not withdrawn here.
                totalLines = 0;
                IndexBatchLogger.Logger.logException(methodName, ex);
                throw;
            }
            return totalLines;
        }

        /// <summary>
        /// Convert the default properties received in collect file into message attributes
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private List<AppMsg.NameValueMap> ConvertDefaultPropertiesToCustomProps(AppMsg.CVCentralIndexItem item)
        {
            // Builds the default properties for an insert item. These are CONTENTID from the guid
            // and DATA_TYPE, then name, folder and CI_URL from the path when one is set, then
            // fixed CISTATE, client id, parent guid and APPID values.
            var result = new List<AppMsg.NameValueMap>();
            result.Add(new AppMsg.NameValueMap() { name = "CONTENTID", value = item.guid });
            result.Add(new AppMsg.NameValueMap() { name = "DATA_TYPE", value = item.datatype.ToString() });
            if (!string.IsNullOrEmpty(item.itemPath))
            {
                result.Add(new AppMsg.NameValueMap() { name = "FILE_NAME", value = pathImpl.GetFileName(item.itemPath) });
                // FILE_FOLDER is the whole path for a folder (datatype 4) and the directory part
                // of the path for anything else.
                result.Add(new AppMsg.NameValueMap() { name = "FILE_FOLDER", value = item.datatype == 4 ? item.itemPath : pathImpl.GetDirectoryName(item.itemPath) });
                // because FILEPATH may contain mangled paths, removing the below are it may cause issues with search pages displaying results from both contents and items
                result.Add(new AppMsg.NameValueMap() { name = "CI_URL", value = item.itemPath });
            }
            result.Add(new AppMsg.NameValueMap() { name = "CISTATE", value = Constants.CI_STATE_SUCCESS_EDGE });
            result.Add(new AppMsg.NameValueMap() { name = "TRANS_CLIENT_ID", value = item.tranClientId.ToString() });
            result.Add(new AppMsg.NameValueMap() { name = "PARENT_GUID", value = item.parentGuid });
            result.Add(new AppMsg.NameValueMap() { name = "APPID", value = this.subclientId.ToString() });
            return result;
        }

        /// <summary>
        /// Produces a line that this parser can read back. For example, collectInfo "X", parent "P"
        /// and guid "G" give "X|&lt;EPG&gt;P|&lt;BAP&gt;G|", and the trailing empty token is
        /// ignored when parsed.
        /// </summary>
        public static string CreateOutputString(string guid, string parentGUID, string collectInfo)
        {
            return string.Format("{0}|{1}{2}|{3}{4}|", collectInfo, CollectFileParser.EDGE_PARENTGUID,
                parentGUID, CollectFileParser.EDGE_GUID, guid);
        }
    }
}
