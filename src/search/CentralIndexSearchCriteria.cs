/*
 * Builds and runs index queries for one application id against a list of central index servers.
 * The two static Create methods pick the subclass for a client type or engine role, and the
 * constructor or init ties the object to its servers and apid. SearchGUIDs resolves paths to index
 * GUIDs: it first calls ValidateParentGUIDs, which hands soft-deleted parent folders to
 * RestoreDeletedParents to be restored up the parent chain. Resolved entries pile up in guidMap,
 * which both search and restore write. The shared QueryLayer keeps fields and flags from one query
 * to the next.
 */
using System;
using System.Collections.Generic;

using CVManagedLoggerStandard.Utilities;

using VelviVio.sd;
using VelviVio.search;
using DM2WebLib.Exports;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using static Pelvevel.InfoRetrieval.Constants;
using DM2WebLib;
using DM2WebDB;
using com.pelvevel.biz.models.search;
using com.pelvevel.biz.legacy;
using System.Linq;
using IRConstLib;
using DM2WebLib.Utils;
using DM2WebLib.CustomGen;
using AnalyticsEngineType = AppMsg.AnalyticsEngineType;

namespace com.pelvevel.biz.search
{
    using DataType = IndexingV2.DataType;
    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        /// <summary>
        /// Application id that every query here is scoped to; it is set by the constructor or by
        /// init, and while it is 0 no path helper is built and no total-size parameter is added.
        /// </summary>
        protected int apid;
        protected int dsid;
        /// <summary>
        /// Path helper built from the delimiter looked up for apid; it stays null until Initialize
        /// runs with a nonzero apid, and SearchGUIDs and RestoreDeletedParents need it.
        /// </summary>
        protected PathImpl pathImpl;
        /// <summary>
        /// Set from the RETURN_CURRENT_ITEM search parameter in HandleSearchParameter; it keeps its
        /// last value when a later request leaves the parameter out.
        /// </summary>
        protected bool returnCurrentItem;
        /// <summary>
        /// Job id for derived criteria; nothing in the methods here reads it.
        /// </summary>
        protected UInt64 jobId;
        /// <summary>
        /// Private copy of the server list passed to the constructor, so later changes to the
        /// caller's list do not reach this object.
        /// </summary>
        protected List<CIServer> servers;
        /// <summary>
        /// Set from the EXPORT_COMPLETE_HIERARCHY search parameter in HandleSearchParameter.
        /// </summary>
        protected bool exportCompleteHierarchy;
        protected string dsName;
        protected string dsType;
        protected ExportResultsInput exportInput;

        /// <summary>
        /// Base criteria report every index operation as unsupported; a subclass must override this
        /// to accept one.
        /// </summary>
        protected virtual bool IsIndexOperationSupported(CVIndexOperationReq indexOperationReq)
        {
            return false;
        }

        /// <summary>
        /// Null here, so AppLogger asks GlobalInitializer for the logger with a null app name
        /// unless a subclass supplies a name.
        /// </summary>
        protected virtual string LoggerAppName { get { return null; } }

        protected virtual EvDebugDM2Wrapper AppLogger
        {
            get
            {
                // Looked up again on every access rather than cached in a field.
                return GlobalInitializer.getLogger(this.LoggerAppName);
            }
        }
        public int DataSourceId
        {
            get { return dsid; }
            set { dsid = value; }
        }
        public string DataSourceName
        {
            get { return dsName; }
            set { dsName = value; }
        }
        public string DataSourceType
        {
            get { return dsType; }
            set { dsType = value; }
        }
        /// <summary>
        /// Chooses the criteria subclass for the apid's indexing client type and builds it with the
        /// given servers; any type without its own case gets a plain CentralIndexSearchCriteria.
        /// </summary>
        public static CentralIndexSearchCriteria Create(
                                int apid, 
                                List<CIServer> listOfCIServer, 
                                int appType = 0, 
                                bool isPartialResultsAllowed = false,
                                AnalyticsEngineType analyticsenginetype = AnalyticsEngineType.NONE)
        {
            CentralIndexSearchCriteria criteria = null;
            IndexingClientType indexingLevel;
            // The fixed appType 137 forces the Exchange criteria before any lookup; otherwise a
            // set analytics engine type decides, and only when that is NONE is the client type
            // fetched for the apid.
            if (appType == 137)
            {
                indexingLevel = IndexingClientType.EXCHANGE;
            }
            else if (analyticsenginetype != AnalyticsEngineType.NONE)
            {
                indexingLevel = SearchUtils.GetIndexingClientType(analyticsenginetype);
            }
            else
            {
                indexingLevel = (new dmClient()).GetIndexingClientType(apid);
            }

            switch (indexingLevel)
            {
                case IndexingClientType.NFS:
                    criteria = new NFSIndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.FILE_SYSTEM:
                    criteria = new FSIndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.VIRTUAL_MACHINE:
                    criteria = new VirtualMachineIndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.EXCHANGE:
                    // Only the Exchange criteria receive isPartialResultsAllowed; every other
                    // branch leaves the constructor default of false.
                    criteria = new ExchangeIdxSearchCriteria(apid, listOfCIServer, isPartialResultsAllowed);
                    break;
                case IndexingClientType.CLOUD_PAAS:
                    criteria = new CloudPaaSIndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.ACTIVE_DIRECTORY:
                    criteria = new AzureADIndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.SHAREPOINT:
                    criteria = new SharePointIndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.ONE_DRIVE:
                    criteria = new OneDriveIndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.DYNAMIC365:
                    criteria = new Dynamic365IndexSearchCriteria(apid, listOfCIServer);
                    break;
                case IndexingClientType.TEAMS:
                    criteria = new TeamsIndexSearchCriteria(apid, listOfCIServer);
                    break;
                default:
                    criteria = new CentralIndexSearchCriteria(apid, listOfCIServer);
                    break;
            }

            return criteria;
        }
        /// <summary>
        /// Maps an engine role name to a criteria subclass through its parameterless constructor,
        /// so the result has no apid, servers or path helper until init runs on it.
        /// </summary>
        public static CentralIndexSearchCriteria Create(string roleName)
        {
            CentralIndexSearchCriteria criteria = null;

            if (roleName == CIEngineRole.NFSRole)
            {
                criteria = new NFSIndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.FSRole)
            {
                criteria = new FSIndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.VirtualMachineRole)
            {
                criteria = new VirtualMachineIndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.ExchangeRole)
            {
                criteria = new ExchangeIdxSearchCriteria();
            }
            else if (roleName == CIEngineRole.CloudPaaSRole)
            {
                criteria = new CloudPaaSIndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.ActiveDirectoryRole)
            {
                criteria = new AzureADIndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.SharePointRole)
            {
                criteria = new SharePointIndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.OneDriveRole)
            {
                criteria = new OneDriveIndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.Dynamic365Role)
            {
                criteria = new Dynamic365IndexSearchCriteria();
            }
            else if (roleName == CIEngineRole.TeamsRole)
            {
                criteria = new TeamsIndexSearchCriteria();
            }
            else
            {
                criteria = new CentralIndexSearchCriteria();
            }

            return criteria;
        }

        /// <summary>
        /// Cache of path to resolved index item, with keys compared case-insensitively; SearchGUIDs
        /// and RestoreDeletedParents both write it and nothing here clears it, so it grows across
        /// calls.
        /// </summary>
        private Dictionary<string, IndexItem> guidMap = new Dictionary<string, IndexItem>(StringComparer.OrdinalIgnoreCase);
        protected bool needSafetyCheckForDataAging = true;
        protected int DEFAULT_ATOMIC_UPDATE_COUNT = 5000;
        protected CentralIndexSearchCriteria(
                                int apid, 
                                List<CIServer> listOfCIServer,
                                bool isPartialResultsAllowed = false)
        {
            this.apid = apid;
            // ToList copies the list, and a null list makes it throw before any other setup.
            this.servers = listOfCIServer.ToList();
            // Cloud, multi-node and schema settings come from the same server list and are applied
            // before Initialize and InitSearchEngine run.
            SetCloudMode(listOfCIServer);
            SetMultiNode(listOfCIServer);
            SetIsV2Schema(listOfCIServer);
            Initialize();
            QueryLayer.IsPartialResultsAllowd = isPartialResultsAllowed;
            InitSearchEngine(listOfCIServer);
            // Sets the query log level to 2 for objects built here; init lowers it to 1 for
            // request-driven searches.
            QueryLayer.QueryLogLevel = 2;
        }

        protected CentralIndexSearchCriteria()
        {

        }

        /// <summary>
        /// Asks the search to also return total size for this apid by writing a one-item list under
        /// the TotalSizeByAppId key, replacing any earlier value under that key.
        /// </summary>
        protected virtual void SetExtendedParamTotalSizeByKey()
        {
            string logTag = "CentralIndexSearchCriteria:SetExtendedParamTotalSizeByKey";
            try
            {
                // An apid of 0 throws here and is caught just below, so the failure is only logged
                // and no extended parameter is set.
                if (this.apid == 0)
                {
                    throw new Exception("apid is Invalid.");
                }

                Logger.DebugLvl(logTag, 5, "Setting extended search parameter [{0}], value [{1}]",
                                ExtendedParams.TotalSizeByAppId.ToString(), this.apid.ToString());

                QueryLayer.ExtendedSearchParameters[ExtendedParams.TotalSizeByAppId.ToString()] = new List<string> { this.apid.ToString() };
            }
            catch (Exception ex)
            {
                Logger.logException(logTag, ex);
            }
        }

        /// <summary>
        /// Handles the three parameters this class knows and ignores any other name; a false
        /// FETCH_TOTAL_SIZE does not remove a total-size parameter set earlier.
        /// </summary>
        protected override void HandleSearchParameter(SearchParameters eachParam)
        {
            switch (eachParam.param)
            {
                case "FETCH_TOTAL_SIZE":
                    if (SearchUtils.ConvertParamValueToBool(eachParam.value))
                    {
                        SetExtendedParamTotalSizeByKey();
                    }
                    break;

                case "RETURN_CURRENT_ITEM":
                    returnCurrentItem = SearchUtils.ConvertParamValueToBool(eachParam.value);
                    break;

                case "EXPORT_COMPLETE_HIERARCHY":
                    exportCompleteHierarchy = SearchUtils.ConvertParamValueToBool(eachParam.value);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Binds the criteria to the request's first galaxy filter, refuses servers whose
        /// collection does not exist yet, and then runs the base setup.
        /// </summary>
        internal override void init(CVSearchReq req)
        {

            if (req == null ||
                req.advSearchGrp == null ||
                req.advSearchGrp.galaxyFilter == null ||
                req.advSearchGrp.galaxyFilter.Count == 0 ||
                req.advSearchGrp.galaxyFilter[0].appIdList == null ||
                req.advSearchGrp.galaxyFilter[0].appIdList.Count == 0)
            {
                throw new ArgumentException("No Galaxy filter present in the request");
            }

            // Only the first app id of the first galaxy filter is used, cast to int; any further
            // filters or ids are ignored here.
            this.apid = (int)req.advSearchGrp.galaxyFilter[0].appIdList.FirstOrDefault();

            // A null server list gives null here, which is not false, so only a non-null list that
            // reports no collection name makes the request fail.
            if (req.listOfCIServer?.HasCollectionName() == false)
            {
                string serverDetails = string.Empty;

                if (req.listOfCIServer?.Count > 0)
                {
                    // Only the first server is encoded for the log message; an empty list logs an
                    // empty detail string.
                    serverDetails = XmlManagedMsg.XMLEncoder.encode(req.listOfCIServer[0]);
                }

                GlobalInitializer.getLogger().DebugLvl("CentralIndexSearchCriteria:init", 1,
                        string.Format("Collection is not yet created for subclient :[{0}]. Check if playback succeeded. " +
                            "Server Details: [{1}]", this.apid, serverDetails));

                throw new CustomException(3045, "Collection is not yet created for this subclient. Check if playback succeeded. ");
            }

            base.init(req);
            // Runs after base.init so it overrides any log level set there, and Initialize comes
            // last to rebuild the path helper for the apid just read from the request.
            QueryLayer.QueryLogLevel = 1;
            Initialize();
        }

        /// <summary>
        /// Turns on sync browse and turns off the Java GUID filter, end-user filter and query
        /// saving; it can run more than once, and each run with a nonzero apid replaces pathImpl.
        /// </summary>
        private void Initialize()
        {
            this.enableSyncBrowse = true;
            this.canBuildJavaGUIDDiscoveryFilter = false;
            this.canBuildEndUserFilter = false;

            this.canSaveQurey = false;

            if (this.apid != 0)
            {
                this.pathImpl = new PathImpl((new dmClient()).GetDelimiter(this.apid));
            }
        }
        /// <summary>
        /// Resolves index GUIDs for listItems, which are folder paths, and for the keys of
        /// parentGuids, which are full paths whose value carries the parent folder GUID, and
        /// returns the whole accumulated guidMap. Keys found in parentGuids are removed from
        /// listItems and the remaining entries are rewritten in place into formatted form, so the
        /// caller's list changes. Errors other than the two rethrown exception types are logged,
        /// and the map is returned as it stands.
        /// </summary>
        public Dictionary<string, IndexItem> SearchGUIDs(List<string> listItems, Dictionary<string, IndexItem> parentGuids)
        {
            string logTag = "CentralIndexSearchCriteria:SearchGUIDs";
            string guidLogString = string.Empty;
            try
            {
                List<string> childGuids = new List<string>();
                Dictionary<string, string> pGuids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (parentGuids != null &&
                    parentGuids.Keys.Count > 0)
                {
                    // Runs first so that soft-deleted parent folders are restored, and a
                    // non-folder parent aborts the call, before any child is searched for under
                    // those parents.
                    ValidateParentGUIDs(parentGuids);
                    foreach (KeyValuePair<string, IndexItem> eachParentGuid in parentGuids)
                    {
                        guidLogString = String.Format("Path:{0}, Parent GUID:{1}", eachParentGuid.Key, eachParentGuid.Value.ParentGUID);
                        List<string> filterQueries = new List<string>();
                        // Each child is matched by its parent GUID AND the formatted file name
                        // from its path; for example, a key of /a/b/c.txt with parent G matches
                        // PARENT_GUID G and FILE_NAME c.txt, assuming a / delimiter.
                        filterQueries.Add(QueryLayer.BuildQuery("PARENT_GUID", eachParentGuid.Value.ParentGUID, QueryOperator.OP_OR, false, false));
                        filterQueries.Add(QueryLayer.BuildQuery("FILE_NAME", pathImpl.FormatPath(pathImpl.GetFileName(eachParentGuid.Key)), QueryOperator.OP_OR, false, false));
                        childGuids.Add(QueryLayer.BuildQuery(filterQueries, QueryOperator.OP_AND));
                        // Remembers the caller's directory for each parent GUID, so result paths
                        // are built from the caller's path rather than the folder path stored in
                        // the index.
                        pGuids[eachParentGuid.Value.ParentGUID] = pathImpl.GetDirectoryName(eachParentGuid.Key);

                        // Seeds the parent directory as a folder entry with the caller's parent
                        // GUID unless an entry for that path already exists.
                        if (!this.guidMap.ContainsKey(pathImpl.GetDirectoryName(eachParentGuid.Key)))
                        {
                            this.guidMap[pathImpl.GetDirectoryName(eachParentGuid.Key)] = new IndexItem(null,
                                                                                                (int)DataType.Folder,
                                                                                                true, false,
                                                                                                eachParentGuid.Value.ParentGUID);
                        }
                        // A path given as a child under a parent is not also looked up as a folder
                        // by path.
                        if (listItems != null && listItems.Contains(eachParentGuid.Key))
                        {
                            listItems.Remove(eachParentGuid.Key);
                        }
                    }
                }

                List<string> collectiveQueries = new List<string>();
                if (listItems != null && listItems.Count > 0)
                {
                    for (int idx = 0; idx < listItems.Count; idx++)
                    {
                        listItems[idx] = pathImpl.FormatPath(listItems[idx]);
                    }

                    List<string> queries = new List<string>();
                    // Listed paths must match the folder sort field AND be folders, so files at
                    // those paths are not returned by this branch.
                    queries.Add(QueryLayer.BuildQuery("FILE_FOLDER_SORT", listItems, QueryOperator.OP_OR, false, false));
                    queries.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)DataType.Folder).ToString(), QueryOperator.OP_OR, false, false));
                    collectiveQueries.Add(QueryLayer.BuildQuery(queries, QueryOperator.OP_AND));
                }
                collectiveQueries.Add(QueryLayer.BuildQuery(childGuids, QueryOperator.OP_OR));

                List<string> finalQueries = new List<string>();
                finalQueries.Add(QueryLayer.BuildQuery(collectiveQueries, QueryOperator.OP_OR));
                // The final query is (path branch OR child branch) AND a successful index state
                // AND this apid.
                finalQueries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE, QueryOperator.OP_OR, false, false));
                finalQueries.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.OP_OR, false, false));

                string finalQuery = QueryLayer.BuildQuery(finalQueries, QueryOperator.OP_AND);

                // Fields is reset here because ValidateParentGUIDs leaves its own narrower field
                // list on the shared QueryLayer.
                QueryLayer.Fields = new List<string> { "CONTENTID", "FILE_FOLDER", "FILE_NAME", "CI_URL", "PARENT_GUID", "DATA_TYPE" };
                GResultItem item = null;
                // Results are read in batches until Next returns null, so there is no fixed row
                // limit.
                BatchQuery q = new BatchQuery(QueryLayer, finalQuery);
                while ((item = q.Next()) != null)
                {
                    bool needRefreshOldGuid = false;
                    guidLogString = String.Format("Datatype:{0} Path:{1} ParentGUID:{2} Filename:{3} DocumentID:{4}",
                                                item.dataType, item.folderPath, item.parentGuid,
                                                item.fileName, item.documentId);
                    // needRefreshOldGuid marks an item whose stored data type differs from the
                    // caller's parent entry for the same path, or a listed path that resolves to
                    // something other than a folder. Note that listItems now holds formatted
                    // paths, so the comparison is against those.
                    if ((parentGuids != null && parentGuids.ContainsKey(item.filePath) && parentGuids[item.filePath].Datatype != item.dataType) ||
                        (listItems != null && listItems.Contains(item.filePath) && item.dataType != (int)IndexingV2.DataType.Folder))
                    {
                        Logger.DebugLvl(logTag, 1, "Item already exists with different datatype:{0}", item.filePath);
                        needRefreshOldGuid = true;
                    }

                    string filePath = String.Empty;
                    // Folders are keyed by their own folder path; other items by the caller's
                    // directory for their parent GUID (or their stored folder path if unknown)
                    // joined with the file name, for example /a/b plus c.txt giving /a/b/c.txt.
                    if (item.dataType == (int)IndexingV2.DataType.Folder)
                    {
                        filePath = item.folderPath;
                    }
                    else
                    {
                        string parentPath = string.Empty;
                        if (pGuids != null && pGuids.ContainsKey(item.parentGuid))
                        {
                            parentPath = pGuids[item.parentGuid];
                        }
                        else
                        {
                            parentPath = item.folderPath;
                        }

                        filePath = pathImpl.CombinePath(new string[]
                                                                {
                                                                    parentPath,
                                                                    item.fileName
                                                                });
                    }

                    // The first entry for a path wins; a later result or call for the same path,
                    // compared without case, does not overwrite it.
                    if (!this.guidMap.ContainsKey(filePath))
                    {
                        this.guidMap[filePath] = new IndexItem(null,
                                                        item.dataType,
                                                        true, needRefreshOldGuid,
                                                        item.documentId);
                    }
                }
            }
            catch (ExistingFilePathException)
            {
                throw;
            }
            catch (ParentNotFolderException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(logTag, "Failed to to find the GUID for:{0}, error:{1}", guidLogString, ex);
            }
            return this.guidMap;
        }

        /// <summary>
        /// Looks up the given parent GUIDs among items that are soft-deleted or match the file data
        /// type query. Each hit must be a folder and is passed to RestoreDeletedParents; a hit that
        /// is not a folder ends the call with ParentNotFolderException.
        /// </summary>
        void ValidateParentGUIDs(Dictionary<string, IndexItem> parentItems)
        {
            string logTag = "CentralIndexSearchCriteria:ValidateParentGUIDs";
            try
            {
                List<string> parentGuids = new List<string>();
                foreach (KeyValuePair<string, IndexItem> item in parentItems)
                {
                    parentGuids.Add(item.Value.ParentGUID);
                }

                List<string> queries = new List<string>();
                queries.Add(QueryLayer.BuildQuery("CONTENTID", parentGuids, QueryOperator.OP_OR, false, false));

                List<string> orquery = new List<string>();
                orquery.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SOFT_DELETED, QueryOperator.OP_OR, false, false));
                orquery.Add(BuildFileDataTypeQuery());
                queries.Add(QueryLayer.BuildQuery(orquery, QueryOperator.OP_OR));

                // Highlighting and default facets stay off on the shared QueryLayer after this
                // call, as does this field list until the caller sets its own.
                QueryLayer.EnableHighlighting = false;
                QueryLayer.EnableDefaultFacets = false;
                QueryLayer.Fields = new List<string>() { "CONTENTID", "PARENT_GUID", "CISTATE", "DATA_TYPE" };
                string query = QueryLayer.BuildQuery(queries, QueryOperator.OP_AND);
                // The row limit equals the number of parent GUIDs, so each listed parent can
                // appear once.
                CVSearchResp resp = QueryLayer.Execute(query, (uint)parentGuids.Count, 0);
                if (resp != null &&
                    resp.searchResult != null &&
                    resp.searchResult.resultItem != null &&
                    resp.searchResult.resultItem.Count > 0)
                {
                    Logger.DebugLvl(logTag, 1, "Found invalid {0} items", resp.searchResult.resultItem.Count);
                    foreach (var deletedParent in resp.searchResult.resultItem)
                    {
                        // Checked before any restore, so a non-folder hit stops the loop, although
                        // folders earlier in the loop have already been restored.
                        if (deletedParent.dataType != (int)IndexingV2.DataType.Folder)
                        {
                            Logger.DebugLvl(logTag, 1, "Parent is not a folder:{0}!", deletedParent.documentId);
                            throw new InvalidOperationException();
                        }
                        Logger.DebugLvl(logTag, 1, "Found deleted parents!");
                        RestoreDeletedParents(deletedParent.documentId, null);
                    }
                }

            }
            catch (InvalidOperationException)
            {
                throw new ParentNotFolderException("Specified Parent GUID is not a folder");
            }
            catch (Exception ex)
            {
                Logger.logException(logTag, ex);
            }
        }

        /// <summary>
        /// Walks up from a deleted folder toward the root, restoring states or repointing a child.
        /// When parentId is empty it is taken from guid's parent. The walk stops at the sync root,
        /// at a parent outside the deletion query, or when a live folder already holds the same
        /// path.
        /// </summary>
        private void RestoreDeletedParents(string parentId, string guid)
        {
            string logTag = "CentralIndexSearchCriteria:RestoreDeletedParents";
            if (string.IsNullOrEmpty(parentId))
            {
                parentId = RetrieveParentGuid(guid);
            }

            // Both an unresolved parent and the sync root end the walk without any update.
            if (string.IsNullOrEmpty(parentId) || parentId == Constants.SYNC_ROOT_GUID)
            {
                return;
            }

            List<string> requiredFields = new List<string> { "CISTATE", "FILE_FOLDER", "PARENT_GUID", "DATA_TYPE" };
            // The deletion query limits the lookup to soft-deleted or recursively soft-deleted
            // items, so a live parent comes back null and ends the walk.
            GResultItem parentItem = GetItemProperties(parentId, requiredFields, BuildDeletionQuery());
            string newParent = null;
            if (parentItem != null)
            {

                Logger.DebugLvl(logTag, 2, "Parent is in deleted state!");
                if (parentItem.dataType != (int)IndexingV2.DataType.Folder)
                {
                    Logger.DebugLvl(logTag, 1, "Parent is not a folder:{0}!", parentItem.documentId);
                    throw new InvalidOperationException();
                }
                requiredFields.Clear();
                requiredFields.Add("CONTENTID");
                requiredFields.Add("FILE_FOLDER");
                List<string> queries = new List<string>();
                // Looks for a live folder at the same formatted path as the deleted one, which
                // would take its place.
                queries.Add(QueryLayer.BuildQuery("FILE_FOLDER_SORT", pathImpl.FormatPath(parentItem.folderPath), QueryOperator.OP_OR, false, false));
                queries.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)IndexingV2.DataType.Folder).ToString(), QueryOperator.OP_OR, false, false));
                queries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE, QueryOperator.OP_OR, false, false));

                GResultItem item = GetItemProperties(null, requiredFields, QueryLayer.BuildQuery(queries, QueryOperator.OP_AND));
                // The exact case-insensitive comparison of raw folder paths confirms that the hit
                // found through the formatted sort field is the same folder.
                if (item != null && parentItem.folderPath.Equals(item.folderPath, StringComparison.CurrentCultureIgnoreCase))
                {
                    Logger.DebugLvl(logTag, 1, "Found another non-deleted parent: {0}, {1}", item.folderPath, item.documentId);
                    newParent = item.documentId;
                    // Overwrites any cached entry for that path, so later lookups resolve to the
                    // live folder's GUID instead of the deleted one.
                    this.guidMap[parentItem.folderPath] = new IndexItem(null,
                                                                    (int)DataType.Folder,
                                                                    true, false,
                                                                    newParent);
                }

                //if we have a newparent guid, we dont need to manage its children. Just the guid that was passed in().
                if (!string.IsNullOrEmpty(newParent))
                {
                    // With a replacement folder, only the child passed in is repointed to it; the
                    // deleted folder and its other children are left as they are, and the walk
                    // ends here.
                    if (!string.IsNullOrEmpty(guid))
                    {
                        List<string> finalSubqueries = new List<string>();
                        List<string> subqueries = new List<string>();
                        string singleGuidQuery = QueryLayer.BuildQuery("CONTENTID", guid, QueryOperator.OP_OR, false, false);
                        subqueries.Add(QueryLayer.BuildAtomicUpdateQuery("PARENT_GUID", newParent, String.Empty, false));
                        //Update this for the cloud switch
                        if (IsCloudMode)
                        {
                            // In cloud mode the child's APPID is also rewritten to this apid in
                            // the same atomic update.
                            subqueries.Add(QueryLayer.BuildUpdateQuery("APPID", apid.ToString()));
                        }

                        finalSubqueries.Add(QueryLayer.BuildAtomicUpdateQuery(subqueries, singleGuidQuery, false, true));
                        string updateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(finalSubqueries.ToList());

                        SubmitUpdateQuery(updateQuery,
                                                    true,
                                                    AppMsg.VersionFlags.NONE,
                                                    EdgeOperationName.manage_index,
                                                    true);
                    }
                }
                else
                {
                    //Now, restore every item to its noraml state.
                    //Current item.
                    List<string> subqueries = new List<string>();
                    List<string> finalSubqueries = new List<string>();
                    // No replacement exists, so the deleted folder itself is marked successful
                    // again.
                    string id = QueryLayer.BuildQuery("CONTENTID", parentId, QueryOperator.OP_OR, false, false);
                    subqueries.Add(QueryLayer.BuildAtomicUpdateQuery("CISTATE", Constants.CI_STATE_SUCCESS_EDGE, String.Empty, false));
                    //Update this for the cloud switch
                    if (IsCloudMode)
                    {
                        subqueries.Add(QueryLayer.BuildUpdateQuery("APPID", apid.ToString()));
                    }

                    finalSubqueries.Add(QueryLayer.BuildAtomicUpdateQuery(subqueries, id, false, true));
                    string updateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(finalSubqueries.ToList());
                    SubmitUpdateQuery(updateQuery,
                                                true,
                                                AppMsg.VersionFlags.NONE,
                                                EdgeOperationName.manage_index,
                                                true);

                    //The items inside this folder.
                    subqueries.Clear();
                    finalSubqueries.Clear();
                    // Children of the folder that were recursively soft-deleted go back to plain
                    // soft-deleted, which keeps each of them deleted on its own terms while their
                    // parent becomes live again.
                    List<string> childQueries = new List<string>();
                    childQueries.Add(QueryLayer.BuildQuery("PARENT_GUID", parentId, QueryOperator.OP_OR, false, false));
                    childQueries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_RECURSIVE_SOFT_DELETED, QueryOperator.OP_OR, false, false));
                    string query = QueryLayer.BuildQuery(childQueries, QueryOperator.OP_AND);
                    subqueries.Add(QueryLayer.BuildAtomicUpdateQuery("CISTATE", Constants.CI_STATE_SOFT_DELETED, String.Empty, false));
                    //Update this for the cloud switch
                    if (IsCloudMode)
                    {
                        subqueries.Add(QueryLayer.BuildUpdateQuery("APPID", apid.ToString()));
                    }

                    finalSubqueries.Add(QueryLayer.BuildAtomicUpdateQuery(subqueries, query, false, true));
                    updateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(finalSubqueries.ToList());
                    SubmitUpdateQuery(updateQuery,
                                                true,
                                                AppMsg.VersionFlags.NONE,
                                                EdgeOperationName.manage_index,
                                                true);
                    // Recurses with the folder's own parent and passes this folder as the child,
                    // so the walk continues up until it stops or finds a replacement to repoint
                    // this folder to.
                    RestoreDeletedParents(parentItem.parentGuid, parentId);
                }
            }
        }

        /// <summary>
        /// Matches items in either deleted state: soft-deleted OR recursively soft-deleted.
        /// </summary>
        protected string BuildDeletionQuery()
        {
            List<string> queries = new List<string>();
            queries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SOFT_DELETED, QueryOperator.OP_OR, false, false));
            queries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_RECURSIVE_SOFT_DELETED, QueryOperator.OP_OR, false, false));
            return QueryLayer.BuildQuery(queries, QueryOperator.OP_OR);
        }

        /// <summary>
        /// Private to this class and thrown out of SearchGUIDs when a given parent GUID turns out
        /// not to be a folder.
        /// </summary>
        private class ParentNotFolderException : Exception
        {
            public ParentNotFolderException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Runs the edit-permission check for an item only once per guid within the given list; the
        /// guid is added only after CanUserEdit returns normally, so a check that ends in an
        /// exception leaves it unrecorded.
        /// </summary>
        void CanUserUpload(string guid, List<string> permissionsChecked)
        {
            if (!permissionsChecked.Contains(guid))
            {
                CanUserEdit(new PermissionInput
                {
                    itemguid = guid,
                    permType = PermissionCheckType.Item
                });
                permissionsChecked.Add(guid);
            }
        }
    }

}
