/*
 * Turns collected item listings into batches of index requests. A factory picks a parser for the
 * collect type, and each parser's Process fills CVCentralIndexItemReq batches and hands each one
 * to AddRequest. The base AddRequest writes a batch to a numbered XML file under destinationPath,
 * while the in-memory subclass pushes it onto a small bounded queue that a consumer drains, with
 * Close marking the end. The XML parser extracts an archive and reads parent and child elements
 * from every extracted file. It maps their attributes to index fields relative to the sync root
 * item looked up at construction, and deletes the extraction folder when it finishes.
 */
using System;
using System.Data.SqlClient;
using DM2WebDB;
using AppMsg;
using DM2WebLib;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.search
{
    public abstract class BaseCollectFileParser
    {
        /// <summary>
        /// Number of index items per request. It stays 500 unless InitBatchSize finds a positive
        /// registry value.
        /// </summary>
        protected int IndexBatchSize = 500;
        protected const string IndexBatchSizeKey = "IndexProcessorBatchSize";
        /// <summary>
        /// Subclasses fill these fields. pathImpl reads subclientId, so it must be set before the
        /// first path operation.
        /// </summary>
        protected string filePath;
        protected int subclientId;
        protected string destinationPath;
        protected int clientId;
        /// <summary>
        /// Used only by the base AddRequest, which writes each batch to disk as XML.
        /// </summary>
        private DefaultXMLSerializer serializer = new DefaultXMLSerializer();
        protected DM2WebLib.Utils.PathImpl pathImplObj;

        /// <summary>
        /// Builds the path helper lazily from the delimiter configured for subclientId, then caches
        /// it. A subclientId change after first use is not picked up.
        /// </summary>
        protected DM2WebLib.Utils.PathImpl pathImpl
        {
            get
            {
                if (pathImplObj == null)
                {
                    pathImplObj = new DM2WebLib.Utils.PathImpl(new  dmClient().GetDelimiter(subclientId));
                }
                return pathImplObj;
            }
        }

        public List<CollectOperation> BlacklistedOperations { get; set; }

        /// <summary>
        /// factory method to create CollectFileParser, CollectFileParser is selected based on CollectType
        /// </summary>
        public static BaseCollectFileParser Create(CollectType type, int apid, int clientId, string filepath, string destinationPath, bool inMemoryParser, IndexingOptions indexingOptions)
        {
            BaseCollectFileParser parserInstance = null;
            // Only Type1 honours inMemoryParser. Type2 is the only type that receives
            // indexingOptions.
            switch (type)
            {
                case CollectType.Type1:
                    if (inMemoryParser)
                    {
                        parserInstance = new InMemoryCollectFileParser(apid, clientId, filepath, destinationPath);
                    }
                    else
                    {
                        parserInstance = new CollectFileParser(apid, clientId, filepath, destinationPath);
                    }
                    break;
                case CollectType.Type3:
                    parserInstance = new XMLCollectFileParser(apid, clientId, filepath, destinationPath);
                    break;
                case CollectType.Type2:
                    parserInstance = new ActionLogFileParser(apid, clientId, filepath, destinationPath, indexingOptions);
                    break;
                case CollectType.CloudPaas:
                    parserInstance = new CloudPaaSActionLogFileParser(apid, clientId, filepath, destinationPath);
                    break;
                case CollectType.VM:
                    parserInstance = new VMActionLogFileParser(apid, clientId, filepath, destinationPath);
                    break;
                case CollectType.SharePoint:
                    parserInstance = new SharePointActionLogFileParser(apid, clientId, filepath, destinationPath);
                    break;
                case CollectType.AzureAd:
                    parserInstance = new AzureADActionLogParser(apid, clientId, filepath, destinationPath);
                    break;
                case CollectType.OneDrive:
                    parserInstance = new OneDriveActionLogFileParser(apid, clientId, filepath, destinationPath);
                    break;
                case CollectType.Dynamic365:
                    parserInstance = new Dynamic365ActionLogParser(apid, clientId, filepath, destinationPath);
                    break;
                case CollectType.Teams:
                    parserInstance = new TeamsActionLogParser(apid, clientId, filepath, destinationPath);
                    break;
            }

            // Null for any collect type without a case above, so callers must check the result.
            return parserInstance;
        }

        /// <summary>
        /// Builds a parser with no client, file or destination paths. For Type1 this yields the
        /// in-memory parser.
        /// </summary>
        public static BaseCollectFileParser Create(CollectType type, int apid) => Create(type, apid, 0, null, null, true, null);

        protected void InitBatchSize()
        {
            // Reads the registry batch size, defaulting to 500.
            int batchSize = (int)dmConf.GetWebSearchServerRegistrySettingAsNumber(IndexBatchSizeKey, 500);
            // Zero or negative settings are ignored, leaving the previous value in place.
            if (batchSize > 0)
            {
                this.IndexBatchSize = batchSize;
            }
        }

        public abstract long Process();

        /// <summary>
        /// The incoming path is replaced by the computed output file name, so the caller's value
        /// only matters for overrides.
        /// </summary>
        protected virtual void AddRequest(CVCentralIndexItemReq req, CollectOperation opName, String path, int requestID)
        {
            string methodName = "CollectFileParser:WriteCollectRequestToFile";
            try
            {
                // For example, requestID 7 with InsertNewItems gives 000007_InsertNewItems.xml.
                // The D6 padding keeps names sorted by request order up to 999999.
                string filename = requestID.ToString("D6") + "_" + opName.ToString() + ".xml";
                path = System.IO.Path.Combine(destinationPath, filename);
                serializer.Serialize<CVCentralIndexItemReq>(req, path);
            }
            catch (Exception ex)
            {
                IndexBatchLogger.Logger.logException("CollectFileParser:WriteCollectRequestToFile", ex);
                IndexBatchLogger.Logger.DebugLvl(methodName, 1, "Failed to write the request to file:{0}, error:{1}", path, ex.Message);
                // Rethrows after logging, so a single failed write aborts the caller's processing.
                throw;
            }
        }

        /// <summary>
        /// Nothing to release in the base class. The in-memory parser overrides this to end its
        /// queue.
        /// </summary>
        public virtual void Close()
        {

        }
    }

    /// <summary>
    ///  An implementation of the BaseCollectFileParser
    ///  It adds the processed request to an in-memory queue
    /// </summary>
    public class InMemoryCollectFileParser : CollectFileParser
    {
        /// <summary>
        /// Stored by setCustomException for later use.
        /// </summary>
        protected CustomException customException;
        /// <summary>
        /// Bounded to two pending batches. Add blocks the parsing thread while two are waiting, so
        /// memory stays small but a consumer must be taking items.
        /// </summary>
        public System.Collections.Concurrent.BlockingCollection<CollectReqParam> RequestQueue =
            new System.Collections.Concurrent.BlockingCollection<CollectReqParam>(2);
        /// <summary>
        /// Cancelling this token releases a producer blocked in Add and makes the next AddRequest
        /// throw OperationCanceledException.
        /// </summary>
        public System.Threading.CancellationTokenSource cancelProcessing = new System.Threading.CancellationTokenSource();

        // counter to logg the number of items parsed.
        private int parsedItemCount = 0;

        public InMemoryCollectFileParser(int apid, int clientId, string filepath, string destinationPath) : base(apid, clientId, filepath, destinationPath)
        {

        }

        public void setCustomException(CustomException ex)
        {
            this.customException = ex;
        }

        /// <summary>
        /// Queues the batch instead of writing a file. The path argument is ignored here.
        /// </summary>
        protected override void AddRequest(CVCentralIndexItemReq req, CollectOperation opName, String path, int requestID)
        {
            // Passing the token lets a cancellation interrupt a wait on a full queue.
            RequestQueue.Add(new CollectReqParam() { OperationName = opName, RequestObject = req, RequestID = requestID }, cancelProcessing.Token);
            // Checked after the add as well, so a cancellation that arrives once the batch is
            // queued still stops the parser.
            cancelProcessing.Token.ThrowIfCancellationRequested();
            // Running total across all batches of this parser, used only for the log line.
            if (req != null && req.indexItems != null)
            {
                this.parsedItemCount += req.indexItems.Count;
            }
            IndexBatchLogger.Logger.DebugLvl("InMemoryCollectFileParser:AddRequest", 3, "Parsed {0} items for {1}", this.parsedItemCount, this.filePath);
        }

        /// <summary>
        /// Shortcut that uses request ID 0 for every call.
        /// </summary>
        protected void AddRequest(CVCentralIndexItemReq req, CollectOperation opName) => AddRequest(req, opName, null, 0);

        /// <summary>
        /// Marks the queue as complete so consumers see that no more batches will arrive. Any later
        /// AddRequest fails because the collection no longer accepts items.
        /// </summary>
        public override void Close()
        {
            RequestQueue.CompleteAdding();
        }
    }

    public class XMLCollectFileParser : InMemoryCollectFileParser
    {
        /// <summary>
        /// Element and attribute names expected in the extracted XML files. ITEM_NAME and
        /// ATTRIBUTE_NAME are both "name" but apply to different elements.
        /// </summary>
        internal class XMLNodeNames
        {
            public const string ROOT_NODE = "App_FileResourceListRequest";
            public const string PARENT_NODE = "parent";
            public const string CHILD_NODE = "child";
            public const string CUSTOM_PROPERTY_NODE = "customProperties";
            public const string ITEM_PATH = "path";
            public const string PARENT_GUID = "parentGuid";
            public const string ITEM_NAME = "name";
            public const string ITEM_GUID = "GUID";
            public const string IS_DIRECTORY = "directory";
            public const string ATTRIBUTE_NAME = "name";
            public const string ATTRIBUTE_VALUE = "value";
        }
        /// <summary>
        /// The index's sync root item. Its fileName prefixes every CI_URL, and its documentId is
        /// the content and parent GUID for root-level entries.
        /// </summary>
        private DM2ContentIndexingMsg.GResultItem syncRoot;

        /// <summary>
        /// Throws when the sync root cannot be found or lacks a document ID or file name, so no
        /// parser exists without a usable root.
        /// </summary>
        public XMLCollectFileParser(int apid, int clientId, string filepath, string destinationPath) : base(apid, clientId, filepath, destinationPath)
        {
            this.subclientId = apid;
            this.filePath = filepath;
            this.destinationPath = destinationPath;
            this.clientId = clientId;

            // Looks up the sync root through the CI server of this subclient.
            CentralIndexSearchCriteria criteria = CentralIndexSearchCriteria.Create(this.subclientId, SearchImpl.GetCIServer(this.subclientId), 0, false, default(AnalyticsEngineType));
            this.syncRoot = criteria.GetRootItem();
            if (this.syncRoot == null || String.IsNullOrEmpty(this.syncRoot.documentId) || String.IsNullOrEmpty(this.syncRoot.fileName))
            {
                throw new Exception("Edge drive is not configured yet");
            }
        }

        /// <summary>
        /// Extract Attributes
        /// Sample XML
        /// <parent guid="{4e2c2bce-6037-4f94-a56b-6cbce039122b}" parentGuid="{1b1c2bce-6037-4f94-a56b-6cbce039122b}" path="\Sync\a\b\c\d.txt" name="d.txt" directory="1" parentDirectory="0">
        /// 
        /// Note: 
        /// CONTENTID is actually the document guid (when it is parent) or the parent's document guid (when it is child).
        /// ParentGUID is actually the document guid for the parent. When not parent, the document parent id
        /// </summary>
        private Dictionary<string, string> ExtractAttributes(List<System.Xml.Linq.XAttribute> attr)
        {
            // Translates one element's XML attributes into index field names. Unknown attributes
            // are dropped, and the result must contain CI_URL, FILE_NAME and DATA_TYPE.
            var attributes = new Dictionary<string, string>();
            foreach (var item in attr)
            {
                switch (item.Name.ToString())
                {
                    case XMLNodeNames.ITEM_GUID:
                        attributes["CONTENTID"] = item.Value.ToString();
                        break;
                    case XMLNodeNames.ITEM_PATH:
                        // Trailing path separators are removed first. For example, with separator
                        // \, "a\b\" becomes "a\b".
                        string path = item.Value.ToString().Trim().TrimEnd(this.pathImpl.PathSeparator.ToCharArray());
                        // Relative paths get a leading separator so that the join below gives root
                        // + \a\b and not root + a\b.
                        if (!String.IsNullOrWhiteSpace(path) && !path.StartsWith("\\") && !path.StartsWith("/"))
                        {
                            path = this.pathImpl.PathSeparator + path;
                        }
                        // An empty path gives exactly the sync root name, which Process treats as
                        // the root item itself.
                        attributes["CI_URL"] = this.syncRoot.fileName + path;
                        break;
                    case XMLNodeNames.PARENT_GUID:
                        // An empty parentGuid adds no PARENT_GUID, which lets Process fill it in
                        // later for top-level items.
                        if (String.IsNullOrEmpty(item.Value.ToString()))
                        {
                            break;
                        }
                        attributes["PARENT_GUID"] = item.Value.ToString();
                        break;
                    case XMLNodeNames.ITEM_NAME:
                        attributes["FILE_NAME"] = item.Value.ToString();
                        break;
                    case XMLNodeNames.IS_DIRECTORY:
                        // directory="1" maps to data type 4 (folder). Any other value, including
                        // "0", maps to 1.
                        attributes["DATA_TYPE"] = item.Value.ToString() == "1" ? 4.ToString() : 1.ToString();
                        break;
                }
            }

            // Rejects elements lacking a path, name or directory attribute. This exception aborts
            // the whole Process call.
            if (!attributes.ContainsKey("CI_URL") || !attributes.ContainsKey("FILE_NAME") || !attributes.ContainsKey("DATA_TYPE"))
            {
                throw new ArgumentException("Missing fields");
            }
            return attributes;
        }

        /// <summary>
        /// Returns true when an archive entry name resolves inside the folder. An empty name is
        /// treated as inside.
        /// </summary>
        private static bool IsWithinFolder(string folder, string entryName)
        {
            if (String.IsNullOrEmpty(entryName))
            {
                return true;
            }
            // Full paths resolve any .. segments before the prefix check.
            string root = System.IO.Path.GetFullPath(folder);
            // The trailing separator stops a sibling such as C:\dest2 from matching C:\dest.
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, entryName));
            // For example, folder C:\d with entry ..\x.xml gives target C:\x.xml, which does not
            // start with C:\d\, so the result is false.
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Extracts the archive and queues index requests for the items listed in its XML files
        /// </summary>
        /// <returns></returns>
        public override long Process()
        {
            string methodName = "XMLCollectFileParser:Process";
            // Extraction goes into a fixed subfolder of destinationPath, which the finally block
            // removes afterwards.
            string destinationFolder = System.IO.Path.Combine(this.destinationPath, "Extracated");
            if (!System.IO.Directory.Exists(destinationFolder))
            {
                System.IO.Directory.CreateDirectory(destinationFolder);
            }

            IndexBatchLogger.Logger.DebugLvl(methodName, 2, "Extracting file:{0}, destination:{1}", filePath, destinationFolder);
            try
            {
                // The SevenZip wrapper loads its native library from the Base folder of the
                // install directory.
                SevenZip.SevenZipBase.SetLibraryPath(System.IO.Path.Combine(System.IO.Path.Combine(dmConf.getGalaxyHomeDir(), "Base"), "7z.dll"));
                using (System.IO.FileStream zippedFile = System.IO.File.Open(filePath, System.IO.FileMode.Open))
                {
                    using (SevenZip.SevenZipExtractor extr = new SevenZip.SevenZipExtractor(zippedFile))
                    {
                        // Every entry is checked before anything is written, so one entry that
                        // escapes the folder stops the whole extraction.
                        foreach (var entry in extr.ArchiveFileData)
                        {
                            if (!IsWithinFolder(destinationFolder, entry.FileName))
                            {
                                throw new ArgumentException(String.Format("Archive entry outside of destination:{0}", entry.FileName));
                            }
                        }
                        extr.ExtractArchive(destinationFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                IndexBatchLogger.Logger.DebugLvl(methodName, 1, "Failed to extract file:{0}, Destination:{1}", this.filePath, this.destinationPath);
                IndexBatchLogger.Logger.logException(methodName, ex);
                // Any extraction failure, including the entry check above, surfaces as an invalid
                // zip error. The original exception is only logged.
                throw new ArgumentException(String.Format("Invalid zip file:{0}", this.filePath));
            }

            IndexBatchLogger.Logger.DebugLvl(methodName, 2, "Extracted files :{0} to destination:{1} completed", filePath, destinationFolder);
            // requestID numbers the batches and carries across all extracted files.
            int requestID = 0;
            string currentFile = String.Empty;
            try
            {
                AppMsg.CVCentralIndexItemReq req = null;
                int batchSize = 0;
                // Every extracted file in every subfolder is parsed as XML, whatever its
                // extension. An open batch also carries across files.
                foreach (var file in System.IO.Directory.EnumerateFiles(destinationFolder, "*.*", System.IO.SearchOption.AllDirectories))
                {
                    currentFile = file;
                    IndexBatchLogger.Logger.DebugLvl(methodName, 2, "Processing file:{0}", file);
                    // Each file must contain at least one parent element, which the check after
                    // the reader loop enforces.
                    bool isSetContentForParentNode = false;
                    // Open an XML file for reading.
                    using (var reader = System.Xml.XmlReader.Create(file))
                    {
                        bool parsing = true;
                        // Moves past the root element's start tag, so the loop sees only its
                        // children.
                        reader.ReadStartElement();
                        while (parsing)
                        {
                            // The loop ends on the root's closing tag or when Read reaches the end
                            // of the file. Other nodes, such as whitespace, are skipped one Read
                            // at a time.
                            switch (reader.NodeType)
                            {
                                case System.Xml.XmlNodeType.Element: // The node is an element.
                                    {
                                        AppMsg.CVCentralIndexItem subIndexItem = new AppMsg.CVCentralIndexItem
                                        {
                                            customProperties = new AppMsg.NameValueMaps() { nameValues = new List<AppMsg.NameValueMap>() },
                                        };

                                        // ReadFrom consumes the whole element, including its
                                        // children, and leaves the reader on the following node,
                                        // so the loop does not call Read here.
                                        var node = System.Xml.Linq.XNode.ReadFrom(reader) as System.Xml.Linq.XElement;
                                        var nodeName = node.Name.ToString();
                                        switch (nodeName)
                                        {
                                            case XMLNodeNames.PARENT_NODE:
                                                isSetContentForParentNode = true;
                                                break;
                                            case XMLNodeNames.CHILD_NODE:
                                                break;
                                            // Any other element is already consumed, so continue
                                            // restarts the loop at the next node and skips the
                                            // batch check.
                                            default:
                                                continue;
                                        }

                                        // Custom properties read below overwrite these fields when
                                        // names collide.
                                        var attributes = this.ExtractAttributes(node.Attributes().ToList());

                                        // Parsing the custom properties
                                        var childNodes = node.Elements();
                                        // Each customProperties child contributes a name/value
                                        // pair from its name and value attributes.
                                        foreach (var childNode in childNodes)
                                        {
                                            if (childNode.NodeType == System.Xml.XmlNodeType.Element && childNode.Name.ToString() == XMLNodeNames.CUSTOM_PROPERTY_NODE)
                                            {
                                                foreach (var childInnerNode in childNode.Elements())
                                                {
                                                    List<System.Xml.Linq.XAttribute> attrs = childInnerNode.Attributes().ToList();
                                                    string customPropertyName = null;
                                                    string customPropertyValue = null;
                                                    foreach (var item in attrs)
                                                    {
                                                        switch (item.Name.ToString())
                                                        {
                                                            case XMLNodeNames.ATTRIBUTE_NAME:
                                                                customPropertyName = item.Value.ToString();
                                                                break;
                                                            case XMLNodeNames.ATTRIBUTE_VALUE:
                                                                customPropertyValue = item.Value.ToString();
                                                                break;
                                                        }
                                                    }
                                                    // Without a name attribute the key is null, and the
                                                    // dictionary throws, which fails the run. A missing
                                                    // value attribute stores null.
                                                    attributes[customPropertyName] = customPropertyValue;
                                                }

                                            }
                                        }
                                        // The item whose path is the sync root itself is forced
                                        // into a folder entry that carries the root's own
                                        // identity.
                                        if (attributes["CI_URL"].Equals(this.syncRoot.fileName))
                                        {
                                            // CONTENTID is replaced only when the element supplied
                                            // a GUID.
                                            if (attributes.ContainsKey("CONTENTID"))
                                            {
                                                attributes["CONTENTID"] = this.syncRoot.documentId;
                                            }
                                            attributes["DATA_TYPE"] = 4.ToString();
                                            // The root's parent is a fixed GUID constant, not a
                                            // value from the XML.
                                            attributes["PARENT_GUID"] = Constants.SYNC_ROOT_GUID;
                                            attributes["FILE_FOLDER"] = attributes["CI_URL"];
                                            attributes["FILE_NAME"] = this.syncRoot.fileName;
                                        }
                                        else
                                        {
                                            // Defaults apply only where neither the XML attributes
                                            // nor the custom properties set the field. An "apid"
                                            // custom property also suppresses APPID.
                                            if (!attributes.ContainsKey("APPID") && !attributes.ContainsKey("apid"))
                                            {
                                                attributes["APPID"] = this.subclientId.ToString();
                                            }
                                            if (!attributes.ContainsKey("CISTATE"))
                                            {
                                                attributes["CISTATE"] = Constants.CI_STATE_SUCCESS_EDGE;
                                            }
                                            if (!attributes.ContainsKey("IS_VISIBLE"))
                                            {
                                                attributes["IS_VISIBLE"] = CentralIndexSearchCriteria.FALSE_STRING;
                                            }

                                            // Folders list themselves as their folder, while files
                                            // use their parent directory. For example,
                                            // root\a\b.txt gives root\a.
                                            attributes["FILE_FOLDER"] = attributes["DATA_TYPE"] == 4.ToString() ?
                                                                        attributes["CI_URL"] : pathImpl.GetDirectoryName(attributes["CI_URL"]);

                                            // CV_TURBO_GUID falls back to the item's own GUID when
                                            // no custom property supplies it.
                                            if (!attributes.ContainsKey("CV_TURBO_GUID") && attributes.ContainsKey("CONTENTID") && !string.IsNullOrEmpty(attributes["CONTENTID"]))
                                            {
                                                attributes["CV_TURBO_GUID"] = attributes["CONTENTID"];
                                            }
                                            // An item directly under the root, such as root\a.txt,
                                            // with no parent GUID is linked to the root's document
                                            // ID.
                                            if ((!attributes.ContainsKey("PARENT_GUID") || String.IsNullOrEmpty(attributes["PARENT_GUID"])) &&
                                                pathImpl.GetDirectoryName(attributes["CI_URL"]) == this.syncRoot.fileName)
                                            {
                                                // The root directory, reset the parent_guid back to SyncRootGuid
                                                attributes["PARENT_GUID"] = this.syncRoot.documentId;
                                            }
                                        }

                                        // Every collected field, including defaults and custom
                                        // properties, becomes one name/value pair on the index
                                        // item.
                                        foreach (KeyValuePair<string, string> entry in attributes)
                                        {
                                            AppMsg.NameValueMap nv = new AppMsg.NameValueMap { name = entry.Key, value = entry.Value };
                                            subIndexItem.customProperties.nameValues.Add(nv);
                                        }

                                        // A new request starts after each flush. noCommit is set
                                        // on every batch.
                                        if (req == null)
                                        {
                                            req = new AppMsg.CVCentralIndexItemReq
                                            {
                                                indexItems = new List<AppMsg.CVCentralIndexItem>(),
                                                opType = IndexOperationType.All,
                                                appId =
                                                new CvEntitiesMsg.GenericEntity
                                                {
                                                    subclientId = this.subclientId
                                                },
                                                tranClientId = this.clientId,
                                                noCommit = true
                                            };
                                        }
                                        // batchSize counts items in the open request only, and the
                                        // check after the switch resets it.
                                        req.indexItems.Add(subIndexItem);
                                        batchSize++;
                                        break;
                                    }
                                // Reached on the root's closing tag, because child elements are
                                // consumed whole by ReadFrom.
                                case System.Xml.XmlNodeType.EndElement:
                                    parsing = false;
                                    break;
                                // Read returns false at the end of the document, which ends the
                                // loop.
                                default:
                                    parsing = reader.Read();
                                    break;
                            }
                            // With a batch size of 500 and 1200 items, requests 0 and 1 go out
                            // here with 500 items each. Request 2 holds the last 200 and goes out
                            // after the loop.
                            if (batchSize == this.IndexBatchSize)
                            {
                                this.AddRequest(req, CollectOperation.InsertNewItems, this.filePath, requestID);
                                req = null;
                                requestID++;
                                batchSize = 0;
                            }
                        }
                    }
                    // Checked after the file is read, so batches already queued from this file
                    // stay queued when this throws.
                    if (!isSetContentForParentNode)
                    {
                        throw new Exception(String.Format("Missing parent:{0}", file));
                    }
                }

                // Sends the final partial batch. Nothing is sent when the item count was an exact
                // multiple of the batch size.
                if (req != null && req.indexItems != null && req.indexItems.Count > 0)
                {
                    this.AddRequest(req, CollectOperation.InsertNewItems, this.filePath, requestID);
                }
            }
            catch (Exception ex)
            {
                IndexBatchLogger.Logger.DebugLvl(methodName, 1, "Failed to parse file:{0}", this.filePath);
                IndexBatchLogger.Logger.DebugLvl(methodName, 1, "Failed to parse this specific file:{0}", currentFile);
                IndexBatchLogger.Logger.logException(methodName, ex);

                // Both the archive path and the file being parsed were logged above, before the
                // exception is rethrown.
                throw;
            }
            finally
            {
                try
                {
                    // Removes the extracted files whether parsing succeeded or failed. A deletion
                    // error is only logged so it cannot hide the outcome of parsing.
                    System.IO.Directory.Delete(destinationFolder, true);
                }
                catch (Exception ex)
                {
                    IndexBatchLogger.Logger.DebugLvl(methodName, 1, "Failed to delete directory:{0}, Error: {1}", destinationFolder, ex.Message);
                }
            }
            // Always returns 0 on success. Item totals are not reported through this value.
            return 0;
        }
    }
}
