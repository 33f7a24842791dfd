/*
 * Refreshes the stored status of each search-engine datasource from live Solr statistics. Rows
 * read from the database become SyncObjects, and those in non-cloud mode are grouped by cloud and
 * client id. Each group's Solr server is asked once for the status of all its cores. A producer
 * task queues every item that has usable stats into a BlockingCollection, while a consumer takes
 * items from it up to ten at a time. For each item the consumer computes counts, sizes and
 * high-water marks, adds facet details for some datasource types, and writes the result back as an
 * XML external property. StatusSync runs this inline and then runs metering sync;
 * StatusSyncForUserDatasource starts it in the background and returns at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.CentralIndex;

namespace com.pelvevel.biz.sea
{
    public class DatasourceStatusSync
    {
        /// <summary>
        /// Used only to write the serialized status back. The public methods declare a local of the
        /// same name but a different type, which hides this field inside them.
        /// </summary>
        private readonly DatasourceHandler dsHandler = new DatasourceHandler();
        /// <summary>
        /// Read once per instance. When true, each sync overwrites the stored maxima with the
        /// current values even if the current values are lower, instead of only raising them.
        /// </summary>
        private readonly bool forceResetMaxValues = DM2WebLib.dmConf.GetGenericBoolVal("ForceResetMaxValue", false); 


        /// <summary>
        /// Holds one database row plus what the sync gathers for it. ConvertRow builds it,
        /// PerformCloudSync sets currentSolrStats, and SyncStatsInfoToDataBase fills statusInfo.
        /// Each item sits in exactly one group and is queued at most once, so only one consumer
        /// thread mutates it.
        /// </summary>
        public class SyncObject
        {
            public int dataSourceId;
            public string dataSourceName;
            public DM2ContentIndexingMsg.SEDSType dataSourceType;
            public int cloudID;
            public int clientID;
            public string actualCoreName;
            public StatusInfo statusInfo;
            public JObject currentSolrStats;
            public string appName;
            public int multinodeDSId;
        }

        /// <summary>
        /// ConvertRow uses the member names, through ToString(), as DataTable column names; the
        /// numeric values play no part there. Renaming a member changes the column that is read.
        /// </summary>
        public enum ESEGetStatsInfoDataSources
        {
            DataSourceId = 0,
            DataSourceName,
            DataSourceType,
            CloudID,
            ClientID,
            ActualCoreName,
            AppName,
            StatusInfo,
            MultinodeDSId
        }

        [XmlRoot("SourceInfos")]
        public class FileClientInfo
        {
            [XmlAttribute("Source")] public string sourceName;
            [XmlAttribute("Count")] public long count;
        }

        /// <summary>
        /// Inside this class this nested type hides System.IO.FileSystemInfo, even though System.IO
        /// is imported.
        /// </summary>
        [XmlRoot("FileStatusInfo")]
        public class FileSystemInfo
        {
            [XmlAttribute("SourceCount")] public int sourceCount;
            [XmlAttribute("UsersCount")] public int usersCount;
            [XmlAttribute("SizeAnalyzed")] public long sizeAnalyzed;

            [XmlArray("SourceInfos")] [XmlArrayItem("SourceInfo")]
            public List<FileClientInfo> fileClientInfo;

            [XmlAttribute("FilesCount")] public long filesCount;
        }

        [XmlRoot("TypeStatusInfo")]
        public class TypeStatusInfo
        {
            [XmlAttribute("EntitiesCount")] public long entitiesCount;
            [XmlElement("FileInfo")] public FileSystemInfo fsInfo;
        }

        /// <summary>
        /// Serialized as the "statusinfo" property. The time fields hold milliseconds from
        /// GetDateTimeInMilliSeconds. The Max* fields are high-water marks carried over from the
        /// previously stored XML.
        /// </summary>
        [XmlRoot("StatusInfo")]
        public class StatusInfo
        {
            [XmlAttribute("TotalDocs")] public long numDocs;
            [XmlAttribute("TotalSizeInBytes")] public long sizeInBytes;
            [XmlAttribute("LastModified")] public long lastModifiedUTC;
            [XmlAttribute("LastSyncTime")] public long syncTimeUTC;
            [XmlAttribute("MaxTotalDocs")] public long maxNumDocs;
            [XmlAttribute("MaxTotalSizeInBytes")] public long maxSizeInBytes;
            [XmlAttribute("MaxTotalSyncTime")] public long maxCountSyncTimeUTC;
            [XmlAttribute("MaxSizeSyncTime")] public long maxSizeSyncTimeUTC;
            [XmlElement("TypeStatusInfo")] public TypeStatusInfo typeStatusInfo;
        }

        /// <summary>
        /// JSON property names read from Solr core-admin and select/facet responses. ENT_COUNT and
        /// FLS_COUNT are both "count" because each query facet returns an object whose count sits
        /// under that key.
        /// </summary>
        private struct SolrConts
        {
            public const string STATUS = "status";
            public const string ISLOADED = "isLoaded";
            public const string INDEX = "index";
            public const string NUMDOCS = "numDocs";
            public const string SIZEINBYTES = "sizeInBytes";
            public const string LASTMODIFIED = "lastModified";
            public const string FACETS = "facets";
            public const string SOURCE = "Source";
            public const string SIZE = "Size";
            public const string USERS = "Users";
            public const string ENTITIES_COUNT = "EntitiesCount";
            public const string ENT_COUNT = "count";
            public const string FILES_COUNT = "FilesCount";
            public const string FLS_COUNT = "count";
            public const string RESPONSE = "response";
            public const string NUM_FOUND = "numFound";
        }

        /// <summary>
        /// The database read happens on the calling thread, but the sync runs in a task that is not
        /// awaited, so the "syncInitiated" response is returned before any Solr or database work is
        /// done.
        /// </summary>
        public DM2ContentIndexingMsg.GenericResp StatusSyncForUserDatasource(int userId)
        {
            var function = "DatasourceStatusSync:StatusSyncForUserDatasource";
            var resp = new DM2ContentIndexingMsg.GenericResp();
            var dsHandler = new DM2WebDB.sea.dbDatasourceHandler();
            var dt = dsHandler.GetStatusInfoForUserDataSources(userId);
            var tf = new TaskFactory();
            // PerformStatusSync catches its own exceptions, so this catch only sees failures that
            // escape it, such as a failing logger.
            var tf1 = tf.StartNew(() =>
            {
                try
                {
                    PerformStatusSync(dt);
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(function, 2, "Datasource sync initiated");
                }
                catch (Exception ex)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
                    var err = common.utils.AddMsgError(1013, ex.Message, function);
                    var errList = new List<DM2ContentIndexingMsg.Error> {err};
                    resp.errList = errList;
                }
            });
            resp.messageName = "syncInitiated";
            return resp;
        }

        /// <summary>
        /// Runs synchronously for the rows returned for user id 0, then always runs metering sync.
        /// A failing status sync does not stop it. A metering errorCode above 0 turns the result
        /// into 500 even when the status sync returned OK.
        /// </summary>
        public HttpStatusCode StatusSync()
        {
            var function = "DatasourceStatusSync:StatusSync";
            var statusCode = HttpStatusCode.OK;
            try
            {
                var dsHandler = new DM2WebDB.sea.dbDatasourceHandler();
                var dt = dsHandler.GetStatusInfoForUserDataSources(0);
                statusCode = PerformStatusSync(dt);
                var cvCloudDataMeteringSync = new CvCloudDataMeteringSync();
                var resp = cvCloudDataMeteringSync.PerformSync();
                if (resp?.errorCode > 0)
                {
                    statusCode = HttpStatusCode.InternalServerError;
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
                statusCode = HttpStatusCode.InternalServerError;
            }

            return statusCode;
        }

        /// <summary>
        /// Returns 500 only when an exception reaches the outer catch, for example a missing column
        /// in ConvertRow. Failures inside either task, or for single datasources, are logged and
        /// leave the result OK.
        /// </summary>
        public HttpStatusCode PerformStatusSync(DataTable dt)
        {
            var function = "DatasourceStatusSync:StatusSync";
            var statusCode = HttpStatusCode.OK;
            try
            {
                if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(function, 2,
                        "Total number of datasources retrieved [{0}]", dt.Rows.Count);
                    var listItems = dt.AsEnumerable().Select(ConvertRow).ToList();
                    // Cloud-mode clouds are left out. Grouping on (cloudID, clientID) means each
                    // Solr base URL is queried once. For example, rows for (3,7), (3,7) and (3,8)
                    // form two groups, so two core-admin calls are made.
                    var listGroup = listItems.Where(item => !biz.common.AnalyticsEngineImpl.IsCloudMode(item.cloudID))
                        .GroupBy(item => Tuple.Create(item.cloudID, item.clientID));
                    if (listGroup != null && listGroup.Any())
                    {
                        // No capacity is given, so the producer never blocks on Add; the queue
                        // only decouples Solr querying from database writes.
                        var syncObjQueue = new BlockingCollection<SyncObject>();

                        // Groups are processed in parallel with default parallelism.
                        // CompleteAdding sits in finally so that the consumer's enumeration ends
                        // even if the producer fails. Without it syncToDBQueueTask.Wait would
                        // never return.
                        var performCloudSyncTask = new TaskFactory().StartNew(() =>
                        {
                            try
                            {
                                Parallel.ForEach(listGroup, grp =>
                                {
                                    using (var sw = new common.TimerLog(DM2WebLib.Utils.LogUtil.getLogger(), function, 2,
                                        $" Processing cloud [{grp.Key}] with datasources [{grp.Count()}] ", true))
                                    {
                                        PerformCloudSync(grp, syncObjQueue);
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
                            }
                            finally
                            {
                                syncObjQueue.CompleteAdding();
                            }
                        });

                        // Caps concurrent per-datasource work at ten; each unit may make several
                        // HTTP calls and one database write.
                        const int parallelismDegree = 10;
                        // Starts alongside the producer, so database updates for one cloud begin
                        // while other clouds are still being queried.
                        var syncToDBQueueTask = new TaskFactory().StartNew(() =>
                        {
                            using (var sw = new common.TimerLog(DM2WebLib.Utils.LogUtil.getLogger(), function, 2, " Syncing to database ", true))
                            {
                                try
                                {
                                    var pOptions = new ParallelOptions {MaxDegreeOfParallelism = parallelismDegree};
                                    Parallel.ForEach(syncObjQueue.GetConsumingPartitioner(), pOptions,
                                        SyncStatsInfoToDataBase);
                                }
                                catch (Exception ex)
                                {
                                    DM2WebLib.Utils.LogUtil.getLogger().Error(function,
                                        "Failed to process error:{0}", ex.Message);
                                }
                            }
                        });

                        // The method stays synchronous: it returns only after every queued item
                        // has been processed.
                        performCloudSyncTask.Wait();
                        syncToDBQueueTask.Wait();
                    }
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(function, 1,
                        "No datasource exists to sync");
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
                statusCode = HttpStatusCode.InternalServerError;
            }

            return statusCode;
        }

        /// <summary>
        /// One core-admin request returns status for all cores on the server, keyed by core name,
        /// and each item picks its own core out of it. An unreachable server, a non-OK reply or an
        /// empty status skips the whole group, so none of its items are updated this run. An
        /// exception while looping stops queuing the remaining items of the group.
        /// </summary>
        private void PerformCloudSync(IGrouping<Tuple<int, int>, SyncObject> grp, BlockingCollection<SyncObject> syncObjQueue)
        {
            var function = "DatasourceStatusSync:PerformCloudSync";
            try
            {
                var baseUrl = SEACommonUtils.GetSolrBaseUrl(grp.Key.Item1, grp.Key.Item2);
                if (string.IsNullOrWhiteSpace(baseUrl))
                {
                    DM2WebLib.Utils.LogUtil.getLogger().Error(function,
                        "Couldn't fetch solr information for cloudId [{0}]", grp.Key);
                    return;
                }

                var getAllCoresUrl = DM2WebLib.HttpUtil.CombineUrl(baseUrl, "admin/cores?wt=json");

                var resp = DM2WebLib.HttpUtil.HttpGet(new DM2WebLib.HttpUtil.HttpReq {inputUrl = getAllCoresUrl});
                if (resp.statusCode != HttpStatusCode.OK)
                {
                    DM2WebLib.Utils.LogUtil.getLogger().Error(function,
                        "Response returned with status [{0}], error [{1}] for url [{2}]", resp.statusCode,
                        resp.responseString, getAllCoresUrl);
                    return;
                }

                var jObj = JObject.Parse(resp.responseString);
                if (jObj == null || jObj[SolrConts.STATUS] == null || !jObj[SolrConts.STATUS].Any())
                {
                    DM2WebLib.Utils.LogUtil.getLogger().Error(function,
                        "Response returned with [{0}] for url [{1}]", resp.responseString, getAllCoresUrl);
                    return;
                }

                var statObj = jObj[SolrConts.STATUS];
                foreach (var item in grp)
                {
                    // A core missing from the status normally drops the item. Multinode items are
                    // still queued, because their counts come later from a select filtered by
                    // data_source, not from core stats.
                    var solrStatObj = statObj[item.actualCoreName];
                    if (solrStatObj != null)
                    {
                        item.currentSolrStats = (JObject)solrStatObj;
                        syncObjQueue.Add(item);
                    }
                    else if (item.multinodeDSId > 0)
                    {
                        syncObjQueue.Add(item);
                    }
                    else
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(function, 5,
                            "Couldn't find stats information for collection [{0}] and cloud [{1}]",
                            item.actualCoreName, item.cloudID);
                    }
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }
        }

        /// <summary>
        /// Consumer callback. If this method does not reach UpdateDSExternalProperty, the
        /// previously stored statusinfo remains unchanged. All exceptions are logged here so that
        /// one bad item does not stop Parallel.ForEach.
        /// </summary>
        private void SyncStatsInfoToDataBase(SyncObject item)
        {
            var function = "SyncStatsInfoToDataBase";
            try
            {
                // Try fetching stats information for dead collections
                var tmpToken = item.currentSolrStats?[SolrConts.ISLOADED];
                // Only a core reporting isLoaded "false" that also answers a ping is queried
                // again, this time for that core alone. If the refetched status has no isLoaded
                // key and has an index block, it passes the check below.
                if (tmpToken != null && tmpToken.ToString().Equals("false") &&
                    DM2WebLib.HttpUtil.PingCheck($"{SEACommonUtils.getSolrCoreURL(item.cloudID, item.actualCoreName)}/admin/ping"))
                {
                    var statsUrl = DM2WebLib.HttpUtil.CombineUrl(SEACommonUtils.GetSolrBaseUrl(item.cloudID, item.clientID),
                        $"admin/cores?wt=json&core={item.actualCoreName}");
                    var resp = DM2WebLib.HttpUtil.HttpGet(new DM2WebLib.HttpUtil.HttpReq {inputUrl = statsUrl});
                    if (resp.statusCode != HttpStatusCode.OK)
                    {
                        DM2WebLib.Utils.LogUtil.getLogger().Error(function,
                            "Response returned with status [{0}], error [{1}] for url [{2}]", resp.statusCode,
                            resp.responseString, statsUrl);
                    }
                    else
                    {
                        var jObj = JObject.Parse(resp.responseString);
                        if (jObj != null && jObj[SolrConts.STATUS] != null &&
                            jObj[SolrConts.STATUS][item.actualCoreName] != null)
                        {
                            item.currentSolrStats = (JObject)jObj[SolrConts.STATUS][item.actualCoreName];
                        }
                    }
                }

                // && binds tighter than ||, so this reads (stats present AND no isLoaded key AND
                // index present) OR multinode. Multinode items always continue, even with null
                // currentSolrStats. A core still reporting isLoaded is skipped.
                if (item.currentSolrStats != null && item.currentSolrStats[SolrConts.ISLOADED] == null &&
                    item.currentSolrStats[SolrConts.INDEX] != null || item.multinodeDSId > 0)
                {
                    long numDocs = 0;
                    long sizeInBytes = 0;
                    long lastModifiedUTC = 0;
                    var syncTimeUTC = DM2WebLib.Utilities.GetDateTimeInMilliSeconds(DateTime.UtcNow);
                    // A multinode core holds several datasources, so the count comes from a rows=0
                    // query filtered on this dataSourceId. Core-level size and lastModified would
                    // cover every datasource, so they stay 0 here.
                    if (item.multinodeDSId > 0)
                    {
                        var countUrl = DM2WebLib.HttpUtil.CombineUrl(SEACommonUtils.getSolrCoreURL(item.cloudID, item.actualCoreName, item.clientID),
                            $"/select?q=*:*&wt=json&rows=0&fq=data_source:{item.dataSourceId}");
                        var resp = DM2WebLib.HttpUtil.HttpGet(new DM2WebLib.HttpUtil.HttpReq {inputUrl = countUrl});
                        if (resp.statusCode != HttpStatusCode.OK)
                        {
                            DM2WebLib.Utils.LogUtil.getLogger().Error(function,
                                "Response returned with status [{0}], error [{1}] for url [{2}]", resp.statusCode,
                                resp.responseString, countUrl);
                            // Returns before the write, so the stored status keeps its old values.
                            return;
                        }

                        var jObj = JObject.Parse(resp.responseString);
                        if (jObj != null && jObj[SolrConts.RESPONSE] != null &&
                            jObj[SolrConts.RESPONSE][SolrConts.NUM_FOUND] != null)
                        {
                            numDocs = Convert.ToInt64(jObj[SolrConts.RESPONSE][SolrConts.NUM_FOUND] ?? "0");
                        }
                    }
                    else
                    {
                        // Missing numDocs or sizeInBytes become 0. lastModified is used only when
                        // Json.NET parsed it as a Date token; otherwise it stays 0. It is
                        // converted to UTC milliseconds.
                        var indexToken = item.currentSolrStats[SolrConts.INDEX];
                        numDocs = Convert.ToInt64(indexToken[SolrConts.NUMDOCS] ?? "0");
                        sizeInBytes = Convert.ToInt64(indexToken[SolrConts.SIZEINBYTES] ?? "0");
                        var lastModToken = indexToken[SolrConts.LASTMODIFIED];
                        if (lastModToken != null && lastModToken.Type == JTokenType.Date)
                        {
                            lastModifiedUTC =
                                DM2WebLib.Utilities.GetDateTimeInMilliSeconds(((DateTime)lastModToken)
                                    .ToUniversalTime());
                        }
                    }

                    // statusInfo is null when the stored XML was blank or failed to deserialize.
                    // All maxima then start at 0, so this sync sets them.
                    if (item.statusInfo == null)
                    {
                        item.statusInfo = new StatusInfo();
                    }

                    item.statusInfo.numDocs = numDocs;
                    item.statusInfo.sizeInBytes = sizeInBytes;
                    item.statusInfo.lastModifiedUTC = lastModifiedUTC;
                    item.statusInfo.syncTimeUTC = syncTimeUTC;
                    // The maxima only rise unless forced, and a tie also refreshes the timestamp.
                    // With a stored max of 500: current 450 keeps 500 and its old time; 500 or 600
                    // sets the max to the current value with syncTimeUTC. For multinode items
                    // sizeInBytes is 0, so the size max changes only while it is also 0 or when
                    // forced.
                    if (item.statusInfo.maxNumDocs <= item.statusInfo.numDocs || forceResetMaxValues)
                    {
                        item.statusInfo.maxNumDocs = item.statusInfo.numDocs;
                        item.statusInfo.maxCountSyncTimeUTC = syncTimeUTC;
                    }

                    if (item.statusInfo.maxSizeInBytes <= item.statusInfo.sizeInBytes || forceResetMaxValues)
                    {
                        item.statusInfo.maxSizeInBytes = item.statusInfo.sizeInBytes;
                        item.statusInfo.maxSizeSyncTimeUTC = syncTimeUTC;
                    }

                    // Other types get no facet query. Any typeStatusInfo already deserialized from
                    // the stored XML is written back unchanged.
                    if (item.dataSourceType == DM2ContentIndexingMsg.SEDSType.fileSystem ||
                        item.dataSourceType == DM2ContentIndexingMsg.SEDSType.onedrive)
                    {
                        PopulateFSInfo(item);
                    }
                    else if (item.appName != null && item.appName.Equals("GDPR"))
                    {
                        PopulateEEInfo(item);
                    }

                    var statusInfoXml = SerializeStatusInfo(item.statusInfo);
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(function, 5,
                        "Response info [{0}:{1}] is [{2}]", item.dataSourceId, item.actualCoreName,
                        statusInfoXml);
                    // Stores the XML under the "statusinfo" external property of this datasource.
                    dsHandler.UpdateDSExternalProperty(0, item.dataSourceId, "statusinfo", statusInfoXml);
                }
                else
                {
                    DM2WebLib.Utils.LogUtil.getLogger().DebugLvl(function, 2,
                        "Solr stats info couldn't be fetched for [{0}:{1}]",
                        item.dataSourceId, item.actualCoreName);
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }
        }

        /// <summary>
        /// One rows=0 request computes several JSON facets together: unique OwnerSID values, sum of
        /// Size, unique Source values, and query facets counting docs with extracted entities and
        /// with DocumentType:1. The caller sets statusInfo before calling, so it is not null here.
        /// A non-OK reply or a missing facets block leaves typeStatusInfo as it was.
        /// </summary>
        private void PopulateFSInfo(SyncObject item)
        {
            var function = "DatasourceStatusSync:PopulateFSInfo";
            try
            {
                var countUrl = DM2WebLib.HttpUtil.CombineUrl(SEACommonUtils.getSolrCoreURL(item.cloudID, item.actualCoreName),
                    "/select?q=*:*&wt=json&rows=0&json.facet={\"Users\":\"unique(OwnerSID)\"," +
                    "\"Size\":\"sum(Size)\",\"Source\": \"unique(Source)\", " +
                    "\"EntitiesCount\": {query:\"entities_extracted:*\"}, " +
                    "\"FilesCount\": {query:\"DocumentType:1\"}}");
                // Multinode cores are shared, so the facets are limited to this datasource's
                // documents.
                if (item.multinodeDSId > 0)
                {
                    countUrl = $"{countUrl}&fq=data_source:{item.dataSourceId}";
                }
                
                var resp = DM2WebLib.HttpUtil.HttpGet(new DM2WebLib.HttpUtil.HttpReq {inputUrl = countUrl});
                if (resp.statusCode == HttpStatusCode.OK)
                {
                    var jObj = JObject.Parse(resp.responseString);
                    if (jObj != null && jObj[SolrConts.FACETS] != null)
                    {
                        // Facet keys can be absent from the response; a missing key counts as 0.
                        var sourceCount = jObj[SolrConts.FACETS].Value<int?>(SolrConts.SOURCE) ?? 0;
                        var usersCount = jObj[SolrConts.FACETS].Value<int?>(SolrConts.USERS) ?? 0;
                        var totalSizeAnalyzed = (long) (jObj[SolrConts.FACETS][SolrConts.SIZE] ?? 0);
                        var tempToken = jObj[SolrConts.FACETS][SolrConts.ENTITIES_COUNT];
                        var entityCount = 0L;
                        if (tempToken != null)
                        {
                            entityCount = (long) (tempToken[SolrConts.ENT_COUNT] ?? 0);
                        }
                        
                        tempToken = jObj[SolrConts.FACETS][SolrConts.FILES_COUNT];
                        var filesCount = 0L;
                        if (tempToken != null)
                        {
                            filesCount = (long) (tempToken[SolrConts.FLS_COUNT] ?? 0);
                        }

                        if (item.statusInfo.typeStatusInfo == null)
                        {
                            item.statusInfo.typeStatusInfo = new TypeStatusInfo();
                        }

                        item.statusInfo.typeStatusInfo.entitiesCount = entityCount;
                        // fsInfo is replaced as a whole, not merged, so any values it had from the
                        // stored XML, sourceInfos included, are not carried into what is written.
                        item.statusInfo.typeStatusInfo.fsInfo = new FileSystemInfo
                        {
                            sizeAnalyzed = totalSizeAnalyzed, sourceCount = sourceCount, usersCount = usersCount,
                            filesCount = filesCount
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }
        }

        /// <summary>
        /// Like PopulateFSInfo, but requests only the entity-count query facet. Existing fsInfo is
        /// left as it was.
        /// </summary>
        private void PopulateEEInfo(SyncObject item)
        {
            var function = "DatasourceStatusSync:PopulateFEInfo";
            try
            {
                var countUrl = DM2WebLib.HttpUtil.CombineUrl(
                    SEACommonUtils.getSolrCoreURL(item.cloudID, item.actualCoreName),
                    "/select?q=*:*&wt=json&rows=0&json.facet={\"EntitiesCount\": {query:\"entities_extracted:*\"}}");
                
                if (item.multinodeDSId > 0)
                {
                    countUrl = $"{countUrl}&fq=data_source:{item.dataSourceId}";
                }

                var resp = DM2WebLib.HttpUtil.HttpGet(new DM2WebLib.HttpUtil.HttpReq {inputUrl = countUrl});
                if (resp.statusCode == HttpStatusCode.OK)
                {
                    var jObj = JObject.Parse(resp.responseString);
                    if (jObj != null && jObj[SolrConts.FACETS] != null)
                    {
                        var tempToken = jObj[SolrConts.FACETS][SolrConts.ENTITIES_COUNT];
                        var entityCount = 0L;
                        if (tempToken != null)
                        {
                            entityCount = (long) (tempToken[SolrConts.ENT_COUNT] ?? 0);
                        }

                        if (item.statusInfo.typeStatusInfo == null)
                        {
                            item.statusInfo.typeStatusInfo = new TypeStatusInfo();
                        }

                        item.statusInfo.typeStatusInfo.entitiesCount = entityCount;
                    }
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException(function, ex);
            }
        }

        /// <summary>
        /// Returns null for null input or on any serialization error. The XmlTextWriter is disposed
        /// before the StringWriter is read, so all output is flushed into it.
        /// </summary>
        private string SerializeStatusInfo(StatusInfo info)
        {
            string rs = null;
            try
            {
                if (info != null)
                {
                    using (var dotXml = new StringWriter())
                    {
                        var serializer = new XmlSerializer(info.GetType());
                        using (var writer = new XmlTextWriter(dotXml))
                            serializer.Serialize(writer, info);

                        rs = dotXml.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("SerializeStatusInfo", ex);
            }

            return rs;
        }

        /// <summary>
        /// Returns null for blank input or malformed XML, with the error logged. The caller then
        /// starts from a fresh StatusInfo, which resets the stored maxima to the current values.
        /// </summary>
        private StatusInfo UnSerializeStatusInfo(string inputXml)
        {
            StatusInfo rs = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(inputXml))
                {
                    using (var dotXml = new StringReader(inputXml))
                    {
                        var serializer = new XmlSerializer(typeof(StatusInfo));
                        using (var reader = new XmlTextReader(dotXml))
                            rs = (StatusInfo) serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("UnSerializeStatusInfo", ex);
            }

            return rs;
        }

        /// <summary>
        /// Columns are read by enum member name. Null ids become 0, and multinodeDSId 0 marks an
        /// ordinary single-datasource core. A missing column makes DataRow.Field throw
        /// ArgumentException, which aborts the whole PerformStatusSync with a 500 result.
        /// </summary>
        private SyncObject ConvertRow(DataRow row)
        {
            SyncObject item = null;
            if (row != null)
            {
                var type = DatasourceHandler.ParseDataSourceType(
                    row.Field<string>(ESEGetStatsInfoDataSources.DataSourceType.ToString()));
                item = new SyncObject
                {
                    dataSourceId = row.Field<int?>(ESEGetStatsInfoDataSources.DataSourceId.ToString()) ?? 0,
                    dataSourceName = row.Field<string>(ESEGetStatsInfoDataSources.DataSourceName.ToString()),
                    cloudID = row.Field<int?>(ESEGetStatsInfoDataSources.CloudID.ToString()) ?? 0,
                    clientID = row.Field<int?>(ESEGetStatsInfoDataSources.ClientID.ToString()) ?? 0,
                    actualCoreName = row.Field<string>(ESEGetStatsInfoDataSources.ActualCoreName.ToString()),
                    dataSourceType = type,
                    appName = row.Field<string>(ESEGetStatsInfoDataSources.AppName.ToString()),
                    statusInfo = UnSerializeStatusInfo(
                        row.Field<string>(ESEGetStatsInfoDataSources.StatusInfo.ToString())),
                    multinodeDSId = row.Field<int?>(ESEGetStatsInfoDataSources.MultinodeDSId.ToString()) ?? 0
                };
            }

            return item;
        }
    }
}
