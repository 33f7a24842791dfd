/*
 * Supplies the search layer's helpers and the export side of the central index criteria.
 * BatchQuery pages through a query 500 hits at a time and hands out one result item per Next call.
 * PermissionHelper maps allow/deny and view/edit choices to index field names, and PathCompare
 * orders path pairs so a path sorts after its own prefix. The partial CentralIndexSearchCriteria
 * class builds Solr streams from its shared searchRequest and QueryLayer: point-in-time comparison
 * diffs two streams over two backup-time ranges, and hierarchy export merges a stream with one
 * built from a reversed graph filter. Both flows change searchRequest between their two GetStream
 * calls, so the order of steps matters.
 */
namespace com.pelvevel.biz.search
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::com.pelvevel.biz.legacy;
    using System.IO;
    using Pelvevel.InfoRetrieval;
    using DM2ContentIndexingMsg;
    using DM2WebLib;
    using static Pelvevel.InfoRetrieval.Constants;
    using DM2WebLib.Utils;
    using DM2WebLib.CustomGen;
    using AppMsg;
    using System.Diagnostics;

    public enum SortType
    {
        Asc,
        Desc
    }

    public class clause
    {
        public string field, value, op;
    }

    /// <summary>
    /// Forward-only reader over a query's hits. Next serves items from the current batch and calls
    /// GetResults for a new batch when index is 0 or has reached batchSize; a null from Next marks
    /// the end or a failed fetch.
    /// </summary>
    public class BatchQuery
    {
        private const uint batchSize = 500;
        private string query;
        /// <summary>
        /// Position of the next batch to request; it starts at the reading index and grows by
        /// batchSize after every fetch.
        /// </summary>
        private uint offset;
        /// <summary>
        /// Hits still lying beyond offset after the last fetch; zero or less stops further fetches.
        /// </summary>
        private int itemsToRead = 0; 
        private new CVSearchResp searchResp;
        private int index = 0;
        private IQueryLayer queryLayer;

        public int startIndex { get; private set; }

        public BatchQuery(IQueryLayer ql, string queryString) {
            queryLayer = ql;
            this.query = queryString;
            this.startIndex = 0;
        }

        /// <summary>
        /// Starts reading at a given hit position; because offset equals startIndex until the first
        /// fetch, the first GetResults call always runs.
        /// </summary>
        public BatchQuery(IQueryLayer ql, string queryString, int startReadingIndex)
        {
            queryLayer = ql;
            this.query = queryString;
            this.startIndex = startReadingIndex;

            this.offset = (uint)startReadingIndex;
        }

        CVSearchResp GetResults()
        {
            CVSearchResp results = null;

            // The first fetch is allowed because offset still equals startIndex; later ones need
            // itemsToRead above zero. Example with startIndex 0 and 1200 hits: fetches at offsets
            // 0, 500 and 1000 leave itemsToRead at 700, 200 and then -300, so no fourth fetch is
            // made.
            if (startIndex == offset || itemsToRead > 0)
            {
                results = queryLayer.Execute(query, batchSize, offset);
                offset = offset + batchSize;

                // A response without processing info is treated as no response, so Next returns
                // null.
                if (results != null && results.proccessingInfo != null)
                {
                    uint totalResultCount = (uint)results.proccessingInfo.totalHits;
                    // The subtraction is done in uint and then cast to int, which in the default
                    // unchecked context turns a shortfall such as 1200 - 1500 into -300 rather
                    // than a large positive count.
                    itemsToRead = (int)(totalResultCount - offset);
                }
                else
                    results = null;
            }
            
            return results;            
        }

        public DM2ContentIndexingMsg.GResultItem Next()
        {
           // index is 0 before the first item and reset to 0 after each fetch; reaching batchSize
           // means a full batch was read. A short final batch leaves index below batchSize, so
           // once it is used up Next returns null without fetching again.
           if (index == 0 || index >= batchSize)
            {
                searchResp = GetResults();
                index = 0;
            }
            
            if (searchResp != null &&
                searchResp.searchResult != null &&
                searchResp.searchResult.resultItem != null &&
                searchResp.searchResult.resultItem.Any() &&
                index >= 0 &&
                index < searchResp.searchResult.resultItem.Count)
            {
                GlobalInitializer.getLogger().DebugLvl("Next", 20, "Reading item {0}", index);
                // Post-increment returns the current item and moves on for the next call.
                return searchResp.searchResult.resultItem[index++];
            }
            else 
                return null;
        }
    }

    public class  PermissionHelper
    {
        /// <summary>
        /// Any failure in the lookup is logged and treated as permissions enabled, so callers
        /// never see the exception.
        /// </summary>
        public static bool IsPermissionsEnabled(int apid)
        {
            bool enablecheck = false;
            try
            {
                DM2WebDB.dmClient client = new DM2WebDB.dmClient();
                enablecheck = client.GetEnablePermissionCheck(apid);
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().logException("PermissionHelper::IsPermissionsEnabled", e);
                enablecheck = true;
            }
            return enablecheck;
        }

        /// <summary>
        /// Maps the two switches to one of four user permission field names, e.g. allow false and
        /// view true gives DENY_VIEW_USER_PERMISSIONS; view false selects the EDIT variants.
        /// </summary>
        public static string GetUserPermissionField(bool allow, bool view)
        {
            if (allow)
            {
                if (view)
                {
                    return "VIEW_USER_PERMISSIONS";
                }
                else
                {
                    return "EDIT_USER_PERMISSIONS";
                }
            }
            else
            {
                if (view)
                {
                    return "DENY_VIEW_USER_PERMISSIONS";
                }
                else
                {
                    return "DENY_EDIT_USER_PERMISSIONS";
                }
            }
        }

        /// <summary>
        /// Same mapping as GetUserPermissionField, but for the group permission fields.
        /// </summary>
        public static string GetGroupPermissionField(bool allow, bool view)
        {
            if (allow)
            {
                if (view)
                {
                    return "VIEW_GROUP_PERMISSIONS";
                }
                else
                {
                    return "EDIT_GROUP_PERMISSIONS";
                }
            }
            else
            {
                if (view)
                {
                    return "DENY_VIEW_GROUP_PERMISSIONS";
                }
                else
                {
                    return "DENY_EDIT_GROUP_PERMISSIONS";
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read, so a caller that changes it does not affect other
        /// callers. It holds the eight names the two mapping methods can return plus
        /// IS_PERMISSION_SET.
        /// </summary>
        public static List<string> PermissionFields
        {
            get
            {
                List<string> permList = new List<string>();
                permList.Add("VIEW_USER_PERMISSIONS");
                permList.Add("VIEW_GROUP_PERMISSIONS");
                permList.Add("EDIT_GROUP_PERMISSIONS");
                permList.Add("EDIT_USER_PERMISSIONS");
                permList.Add("DENY_VIEW_USER_PERMISSIONS");
                permList.Add("DENY_VIEW_GROUP_PERMISSIONS");
                permList.Add("DENY_EDIT_USER_PERMISSIONS");
                permList.Add("DENY_EDIT_GROUP_PERMISSIONS");
                permList.Add("IS_PERMISSION_SET");

                return permList;
            }
        }
    }

    public class PathCompare : IComparer<PathItem>
    {
        /// <summary>
        /// Returns 0 when the old paths match ignoring case, including two null old paths. Returns
        /// 1 when the first item's old path starts with the second's, or its new path starts with
        /// the second's new path, case-sensitively; e.g. "/a/b" against "/a" gives 1. Any other
        /// pair gives -1, so "/a" against "/a/b" and two unrelated paths in either order both give
        /// -1.
        /// </summary>
        public int Compare(PathItem firstItem, PathItem secondItem)
        {
            int result = -1;

            if (String.Compare(firstItem.OldPath, secondItem.OldPath, true) == 0)
                result = 0;
            else if ((!string.IsNullOrEmpty(firstItem.OldPath) && !string.IsNullOrEmpty(secondItem.OldPath) && firstItem.OldPath.IndexOf(secondItem.OldPath) == 0)
               || (!string.IsNullOrEmpty(firstItem.NewPath) && !string.IsNullOrEmpty(secondItem.NewPath) && firstItem.NewPath.IndexOf(secondItem.NewPath) == 0))
                result = 1;
            return result;
        }
    }

    public class PathItem
    {
        public string OldPath;
        public string NewPath;

        public PathItem(string oldPath, string newPath)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }
    };

    public class IndexItem
    {
        public string ParentGUID;
        public int Datatype;
        public string DocumentID;
        public bool IsExistingItem;
        public bool IsExcludedItem;
        public IndexItem(string parentGuid, int datatype, bool isExisting, bool isExcluded, string documentID = null)
        {
            ParentGUID = parentGuid;
            Datatype = datatype;
            DocumentID = documentID;
            IsExistingItem = isExisting;
            IsExcludedItem = isExcluded;
        }
    }

    public class ResponseItem
    {
        public string ItemPath;
        public string Parameter;
        public ResponseItem(string path, string parameter)
        {
            ItemPath = path;
            Parameter = parameter;
        }
    }
    public class CVFlags
    {
        public const string ExistingItem = "0";
        public const string NewItem = "1";
        public const string ExistingItemWithDifferentDataType = "2";
        public const string ReplacedItemWithRecreate = "3";
        public const string UserEmail = "4";
        public const string JournalEmail = "5";
        public const string EMLEmail = "6";
        public const string EMLJournalEmail = "7";
    }

    public partial class CentralIndexSearchCriteria : SolrBaseSearchCriteria
    {
        protected enum CommitOption
        {
            InMemory,
            Disk,
            None,
            /// <summary>
            /// QUICK and NO_COMMIT are aliases with the same underlying values as InMemory and
            /// None, so they compare equal to them.
            /// </summary>
            QUICK = InMemory,
            NO_COMMIT = None
        }

        [Flags]
        internal enum PermissionCheckType
        {
            /// <summary>
            /// Values are powers of two so they can be combined, e.g. Item | Parent is 3.
            /// </summary>
            None = 0,
            Item = 1,
            Parent = 2,
            Recursive = 4
        }

        protected internal struct PermissionInput
        {
            internal string itemguid;
            internal string parentguid;
            internal string folderpath;
            internal int dataType;
            internal string query;
            internal PermissionCheckType permType;
        }

        protected static EvDebugDM2Wrapper Logger = GlobalInitializer.getLogger();
        /// <summary>
        /// bool.ToString gives "False" and "True", so these hold the lowercase "false" and "true"
        /// used as parameter values such as GET_ALL_VERSIONS below.
        /// </summary>
        public static string FALSE_STRING = false.ToString().ToLower();
        public static string TRUE_STRING = true.ToString().ToLower();

        /// <summary>
        /// Applies the optional RESPONSE_FIELD_LIST request parameter. When it is set, the names
        /// are split on commas without trimming ("A, B" yields "A" and " B") and the input is
        /// wrapped in a FIELD_LIST stream; otherwise the input comes back unchanged and fieldList
        /// is null. Callers copy a non-empty fieldList into the export input's fields.
        /// </summary>
        protected virtual IStreamLayer GetTransformedStream(IStreamLayer inputStream, out List<string> fieldList)
        {
            IStreamLayer finalStream = inputStream;
            fieldList = null;
            string requestedFieldList = searchRequest?.GetQueryParam("RESPONSE_FIELD_LIST");
            if (!String.IsNullOrEmpty(requestedFieldList))
            {
                fieldList = requestedFieldList.Split(',').ToList();
                finalStream = QueryLayer.CreateStream(StreamDecoratorTypes.FIELD_LIST).BuildStream("FIELD_LIST", fieldList).AddStream(inputStream);
            }
            return finalStream;
        }

        protected virtual void InitCompareResults(PITCompareSearchReq compareReq, ExportResultsInput expInput)
        {
            exportInput = expInput;
            InitQueryLayerForComparison();
        }

        /// <summary>
        /// Point-in-time comparison: one stream for the first backup-time range and one for the
        /// second, diffed, sorted, optionally narrowed to the requested fields and then executed.
        /// </summary>
        public override Stream CompareResults(PITCompareSearchReq compareReq, ExportResultsInput expInput)
        {
            //Make sure we use cloud stream execution 
            cloudStreamMode = true;

            LogUtil.LogXMLObject("CentralIndexSearchCriteria:CompareResults", "CompareResults Request received", compareReq, 0, (int)SVC_LOG_LEVEL.LOGLEVEL_DEBUG);
            //Initialize all relevant variables

            InitCompareResults(compareReq, expInput);
            AddTimeRangeForComparison("BACKUPTIME", compareReq.timeRange1);

            // Built while BACKUPTIME still holds the first range; the lines below rewrite that
            // same field in place, so this call must stay before them.
            IStreamLayer leftStream = GetStream("pitcompare_left");

            var pitEndTimeField = searchRequest.GetFieldValue("BACKUPTIME");
            // Index 0 takes the second range's start and index 1 its end.
            pitEndTimeField.fieldValues.values[0] = compareReq.timeRange2.fromTime.ToString();
            pitEndTimeField.fieldValues.values[1] = compareReq.timeRange2.toTime.ToString();
            RepickServers(IndexCoreType.CiCoreServiceCloud);

            IStreamLayer rightStream = GetStream("pitcompare_right");

            IStreamLayer diffStream = GetDiffStream(leftStream, rightStream);

            IStreamLayer sortedStream = GetCompareSortedStream(diffStream);

            //Market places will ask for more fields depending upon the user request.
            List<string> fieldList = null;
            sortedStream = GetTransformedStream(sortedStream, out fieldList);

            if(fieldList?.Count > 0)
            {
                expInput.fields = fieldList.ToArray();
            }
            
            Stream rStream = ExecuteStream(sortedStream, expInput, "pitcompare");
            return rStream;
        }

        /// <summary>
        /// Raw mode runs the stream itself and returns it only if it is a CVStream (otherwise null,
        /// because of the as cast); other modes hand the stream and expInput to
        /// QueryLayer.ExportStream. A null stream throws with the context in the message.
        /// </summary>
        protected Stream ExecuteStream(IStreamLayer finalStream, ExportResultsInput expInput, string context)
        {           
            Stream rStream = null;

            if (finalStream == null)
            {
                throw new Exception("Solr Stream is null. Context : " + context);
            }

            if (expInput.rawMode)
            {
                rStream = finalStream?.ExecuteStream() as CVStream;
            }
            else
            {
                rStream = QueryLayer.ExportStream(finalStream, expInput);
            }
            return rStream;
        }

        /// <summary>
        /// Dumps a stream's text to a file. Any exception is logged at level 2 and swallowed, so
        /// callers get no signal of failure.
        /// </summary>
        protected void WriteStream(Stream s, string context)
        {
            try
            {
                // Without a download path, a fresh directory named by a new GUID is made under the
                // restore folder, so each such call writes to its own directory.
                var writePath = string.IsNullOrEmpty(exportInput.downloadPath) ? Path.Combine(dmConf.getRestoreFolderPath(), Guid.NewGuid().ToString()) : exportInput.downloadPath;
                if (!CVDirectory.Exists(writePath))
                {
                    CVDirectory.CreateDirectory(writePath);
                }

                // The managed thread id in the name keeps concurrent writers with the same context
                // apart; FileMode.Create overwrites an earlier file with the same name.
                var fileName = Path.Combine(writePath, $"{context}_stream_{Environment.CurrentManagedThreadId}.txt");
                if (s != null)
                {
                    using (var fileStream = new FileStream(fileName ?? "", FileMode.Create))
                    {
                        // The whole stream is read into memory, and disposing the reader also
                        // closes s.
                        using (var streamReader = new StreamReader(s))
                        using (var streamWriter = new StreamWriter(fileStream))
                        {
                            streamWriter.Write(streamReader.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalInitializer.getLogger().DebugLvl(nameof(WriteStream),
                                          GlobalVars.LOG_LEVEL_2,
                                          $"Exception in writing stream: [{e.Message}]");
            }
        }

        /// <summary>
        /// Both export entry points force cloud stream mode and send hierarchy exports to
        /// ExportCompleteHierarchy; everything else goes to the base implementation.
        /// </summary>
        protected override Stream ExportStream(ExportResultsInput exportInput)
        {
            cloudStreamMode = true;

            Stream response = null;

            if (exportCompleteHierarchy)
            {
                response = ExportCompleteHierarchy(exportInput);
            }
            else
            {
                response = base.ExportStream(exportInput);
            }

            return response;
        }

        public override CVStream ExecuteStream()
        {
            //Make sure we use cloud stream execution 
            cloudStreamMode = true;
            CVStream cVStream = null;

            if (exportCompleteHierarchy)
            {
                // Raw mode makes ExecuteStream(IStreamLayer, ...) run the stream rather than
                // export it, which the CVStream cast needs. The flag is set on the shared
                // exportInput field, so it stays set afterwards.
                exportInput = exportInput ?? new ExportResultsInput();
                exportInput.rawMode = true;
                cVStream = ExportCompleteHierarchy(exportInput) as CVStream;
            }
            else
            {
                cVStream = base.ExecuteStream();
            }

            return cVStream;
        }

        protected IStreamLayer GetMergeStream(IStreamLayer leftStream, IStreamLayer rightStream, Dictionary<string, int> mergeOn)
        {
            // The SORT map names the merge key; the left stream is added before the right one.
            return QueryLayer.CreateStream(StreamDecoratorTypes.MERGE_STREAM).BuildStream("SORT", mergeOn).AddStream(leftStream).AddStream(rightStream);
        }

        protected void ReverseGraphFilter()
        {
            // If we want to enable exporting of children, we need to switch the from/to fields of graph
            // filter and set the returned root accordingly. For example, if the user is requesting for the
            // children of an item guid (A), then originally the request graph filter is GFrom(CV_OBJECT_GUID),Gto(PARENT_GUID) with return as true,
            // so in this case, filter query will say CV_OBJECT_GUID (in item guid list) -> PARENT_GUID, this will pull all the children in the
            // solr stream but we won't be able to use the exact stream with the true flag as the request item guid will be included in the output
            // So the only way forward here is to hang the other streams and merge them (pull items from CORE A and use merge stream to pull all
            // the children from core B). Here we switch the from/to and save off the value into original request which would be used
            // to merge with another stream later (It is hard to pass variables along when we create streams back to back)
            if (searchRequest?.advSearchGrp?.graphFilter != null)
            {
                // Only the first graph filter is swapped. The swap is its own inverse, so a second
                // call restores the request.
                var originalGFrom = searchRequest.advSearchGrp.graphFilter[0].fromField;
                var originalGTo = searchRequest.advSearchGrp.graphFilter[0].toField;
                var originalGReturn = searchRequest.advSearchGrp.graphFilter[0].returnRoot;

                searchRequest.advSearchGrp.graphFilter[0].fromField = originalGTo;
                searchRequest.advSearchGrp.graphFilter[0].toField = originalGFrom;
                searchRequest.advSearchGrp.graphFilter[0].returnRoot = !originalGReturn;
            }
        }

        protected virtual Dictionary<string, int> GetExportHierarchyMergeFields()
        {
            // CV_OBJECT_GUID becomes both the sort field set on QueryLayer and the merge key, so
            // both streams arrive ordered on the field they are merged by.
            return new Dictionary<string, int>() { { "CV_OBJECT_GUID", 0 }, };
        }

        protected virtual void InitializeForExportHierarchy(ExportResultsInput expInput)
        {
            // ReverseGraphFilter and the second stream both depend on a graph filter, so a request
            // without one throws CustomException 1001 here.
            if ((searchRequest?.advSearchGrp?.graphFilter?.Count ?? 0) == 0)
            {
                // Mandatory to have a graphfilter to be run in 2 different cores
                throw new CustomException(1001, "Input searchReq is missing graphFilter. It is mandatory for exporting complete hierarchy");
            }
            exportInput = expInput;
            // Sort fields are replaced, not appended to, so earlier sort settings do not reach the
            // hierarchy streams.
            QueryLayer.SortFields.Clear();
            foreach (var mergeField in GetExportHierarchyMergeFields())
            {
                QueryLayer.SortFields.Add(mergeField.Key, mergeField.Value);
            }

            // Remove doc limit
            if (QueryLayer.ExtendedSearchParameters.ContainsKey(ExtendedParams.DOC_LIMIT.ToString()))
            {
                QueryLayer.ExtendedSearchParameters.Remove(ExtendedParams.DOC_LIMIT.ToString());
            }

            // GET_ALL_VERSIONS is forced to "false" whatever the request set.
            QueryLayer.ExtendedSearchParameters[ExtendedParams.GET_ALL_VERSIONS.ToString()] = new List<string>() { FALSE_STRING };
        }
        /// <summary>
        /// Exports items together with their hierarchy by merging two streams: the first uses the
        /// request's graph filter, the second uses it reversed with servers re-picked for the cloud
        /// core. searchRequest keeps the reversed filter after this returns.
        /// </summary>
        public virtual Stream ExportCompleteHierarchy(ExportResultsInput expInput)
        {
            //Make sure we use cloud stream execution        
            cloudStreamMode = true;
            LogUtil.LogXMLObject("CentralIndexSearchCriteria:ExportCompleteHierarchy", "ExportCompleteHierarchy Request received", searchRequest, 0, (int)SVC_LOG_LEVEL.LOGLEVEL_DEBUG);
            InitializeForExportHierarchy(expInput);
            // Must be built before ReverseGraphFilter, which changes the shared request.
            IStreamLayer leftStream = GetStream("ExportHierarchy_hierarchy1");
            ReverseGraphFilter();
            RepickServers(IndexCoreType.CiCoreServiceCloud);
            IStreamLayer rightStream = GetStream("ExportHierarchy_hierarchy2");
            IStreamLayer mergedStream = GetMergeStream(leftStream, rightStream, GetExportHierarchyMergeFields());
            IStreamLayer sortedStream = GetClientSortedStream(mergedStream);
            //Market places will ask for more fields depending upon the user request.
            List<string> fieldList = null;
            sortedStream = GetTransformedStream(sortedStream, out fieldList);

            if (fieldList?.Count > 0)
            {
                expInput.fields = fieldList.ToArray();
            }

            Stream rStream = ExecuteStream(sortedStream, expInput, "exporthierarchy");
            return rStream;
        }

        protected virtual int AtomicUpdateCount
        {
            get
            {
                // Read from the registry on every access, falling back to
                // DEFAULT_ATOMIC_UPDATE_COUNT.
                return (int)dmConf.GetWebSearchServerRegistrySettingAsNumber("AtomicUpdateCount", DEFAULT_ATOMIC_UPDATE_COUNT);
            }
        }


        /// <summary>
        /// Resubmits the same update query as long as a pass updates at least AtomicUpdateCount
        /// rows. E.g. with a count of 1000 and passes updating 1000, 1000 and 350, it makes three
        /// calls and returns 2350. A null response or missing processing info ends the loop.
        /// Returns the total updated rows and the elapsed milliseconds.
        /// </summary>
        protected Tuple<long, long> SubmitUpdateQueryInBatches(string updateString, bool commit, string context)
        {
            var _className = "CentralIndexSearchCriteria:SubmitUpdateQueryInBatches";
            long totalUpdatedRows = 0L;
            // AtomicUpdateCount is also sent as the COMMIT_WITHIN value.
            Dictionary<string, string> queryExtParams = new Dictionary<string, string> { { EdgeExtendedParams.COMMIT.ToString(), commit.ToString() }, { EdgeExtendedParams.COMMIT_WITHIN.ToString(), AtomicUpdateCount.ToString() } };
            int loopCount = 0;
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            CVSearchResp cvResp;
            do
            {
                ++loopCount;
                cvResp = QueryLayer.UpdateDocuments(updateString, queryExtParams);
                if (cvResp == null || cvResp.proccessingInfo == null)
                {
                    break;
                }

                AppLogger.DebugLvl(_className, GlobalVars.LOG_LEVEL_5, $"Subclient:[{apid}] Context:[{context}] Batch:[{loopCount}] Atomic update query {updateString}");
                AppLogger.DebugLvl(_className, GlobalVars.LOG_LEVEL_3, $"Subclient:[{apid}] Context:[{context}] Batch:[{loopCount}] Atomic update Total Hits: {cvResp.proccessingInfo.totalHits}, UpdatedRows: {cvResp.proccessingInfo.updatedRows}");
                // Zero or negative counts are not added to the total.
                if (cvResp.proccessingInfo.updatedRows > 0)
                {
                    totalUpdatedRows += cvResp.proccessingInfo.updatedRows;
                }
            } while (cvResp.proccessingInfo.updatedRows >= AtomicUpdateCount);
            stopWatch.Stop();
            return new Tuple<long, long>(totalUpdatedRows, stopWatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// When BuildDiscoveryCriteria does not set qDiscoveryCriteria, this returns whatever the
        /// field already held.
        /// </summary>
        public virtual string GetDiscoveryCriteriaQuery()
        {
            BuildDiscoveryCriteria();
            return qDiscoveryCriteria;
        }
        protected override void BuildDiscoveryCriteria(string discoveryOption = null)
        {
            // Discovery filters are built only in compliance mode, by a
            // CentralIdxComplianceSearchCriteria initialised with the same request and query layer
            // type; without filters, or in any other mode, qDiscoveryCriteria is left as it was.
            if (searchRequest?.advSearchGrp?.discoveryFilter?.Count > 0)
            {
                if (searchRequest?.mode == SiteMode.Compliance)
                {
                    LogUtil.getLogger().DebugLvl(nameof(CentralIndexSearchCriteria), GlobalVars.LOG_LEVEL_4, $"Using CentralIdxComplianceSearchCriteria to build the discovery filters");
                    var compSearchCriteria = new CentralIdxComplianceSearchCriteria(GetQueryLayerType());
                    compSearchCriteria.init(searchRequest);
                    qDiscoveryCriteria = compSearchCriteria.GetDiscoveryCriteriaQuery(discoveryOption);
                }
                else
                {
                    LogUtil.getLogger().DebugLvl(nameof(CentralIndexSearchCriteria), GlobalVars.LOG_LEVEL_2, $"Not building discovery filter as it is not supported for current mode [{searchRequest.mode}] ");
                }
            }
        }
    }
}
