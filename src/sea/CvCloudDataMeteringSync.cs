/*
 * Collects content-indexing metrics for CvCloud data sources on GCP and stores them as per-client,
 * per-data-source property stats. PerformSync loads the matching collection records and works on
 * up to two collections at a time: it resolves each one's search server, and
 * executeFacetAndFetchProp runs two Solr JSON facet queries against that collection's core, one
 * for documents without a data_source and one grouped by data_source. executeFacetQuery walks the
 * client and data-source buckets of each response, and getStatsFromFacets turns each bucket into
 * named stats. Collections that yield stats are gathered into one shard list and saved in a single
 * UpdateSearchServerDataStats call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using Newtonsoft.Json.Linq;

namespace com.pelvevel.biz.sea
{
    public class CvCloudDataMeteringSync
    {
        private readonly dmCloud dmCloud = new dmCloud();
        /// <summary>
        /// Returns the default Error when nothing is saved, for example when no collection is found
        /// or none yields stats. Failures inside a single collection are logged lower down and do
        /// not reach the result. Any exception that escapes, including one rethrown by
        /// Parallel.ForEach after the loop, sets SM_ERROR_SYS_ERRORS.
        /// </summary>
        public Error PerformSync()
        {
            Error err = new Error();
            try
            {
                // The sub-source type is fixed, so only GCP collections of the CvCloud source type
                // are matched; both are passed to the lookup by their enum names.
                const CloudSubSourceType subSourceType = CloudSubSourceType.eCloudGCP;
                //Check for active cvcloud data sources
                List<dmCloud.InternalCloudCollectionInfo> collectionInfos = dmCloud.GetCollectionInfoByProperties(0, CloudSourceType.eCVCloud.ToString(), subSourceType.ToString(), 0, null, null, null, null, 1, 1);
                // A null or empty lookup result only writes a debug log, and the default Error is
                // returned.
                if (collectionInfos != null && collectionInfos.Any())
                {
                    // A ConcurrentBag is used because the loop body adds from several threads at
                    // once; the order of shards in the saved list is therefore not fixed.
                    ConcurrentBag<IndexServerNodeShardInfo> shardInfo =
                        new ConcurrentBag<IndexServerNodeShardInfo>();
                    //Fire facet queries and fetch property values for the collections in parallel
                    ParallelOptions options = new ParallelOptions()
                    {
                        MaxDegreeOfParallelism = 2
                    };
                    // Each iteration builds its own stats list, so the bag is the only state the
                    // threads share.
                    Parallel.ForEach(collectionInfos, options, collectionInfo =>
                    {
                         CIServer seaServer = SEACommonUtils.getSEAServer(collectionInfo.CloudId, collectionInfo.ClientId);
                        List<SearchServerDataStat> stats = executeFacetAndFetchProp(seaServer, collectionInfo.CollectionName);
                        //If facet queries were successful, add the results to collection
                        if (stats.Any())
                        {
                            // The shard records the core name, the client id and the server's base
                            // port and type, which tie the saved stats to the node that answered.
                            shardInfo.Add(new IndexServerNodeShardInfo()
                            {
                                coreName = collectionInfo.CollectionName, clientId = collectionInfo.ClientId, basePort = seaServer.basePort, serverType = seaServer.serverType,
                                dataStats = stats,
                            });
                        }
                    });
                    //Save the facet query results
                    if (shardInfo.Any())
                    {
                        // All collections are saved in one call, and err takes that call's result.
                        SearchServerNodeShardProp nodeData = new SearchServerNodeShardProp() {shardInfo = shardInfo.ToList()};
                        err = dmCloud.UpdateSearchServerDataStats(nodeData);
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("CvCloudDataMeteringSync:PerformSync", 1, "No cvcloud data sources exists to fetch content indexed metrics");
                }

            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException("CvCloudDataMeteringSync:PerformSync", e);
                // Reached before anything is saved if the lookup, a server resolution or the loop
                // throws, so no partial results are stored.
                err.errorCode = (int) ErrorCode.SM_ERROR_SYS_ERRORS;
                err.errLogMessage = "Unknown error occurred while syncing content indexed data from cvcloud data sources";
            }

            return err;
        }

        /// <summary>
        /// Executes Facet and fetches the property names associated with a collection
        /// </summary>
        private List<SearchServerDataStat> executeFacetAndFetchProp(CIServer ciServer, string collectionName)
        {
            // Both queries append to this list. A failure in the first query is caught inside
            // executeFacetQuery, so the second one still runs. If both fail, an empty list makes
            // PerformSync skip the collection.
            List<SearchServerDataStat> statsInfo = new List<SearchServerDataStat>();
            try
            {
                string url = SEACommonUtils.getSolrCoreURL(ciServer.cloudID, collectionName, ciServer.clientId);

                // rows=0 returns only facets and no documents. A terms facet on ClientId with
                // limit -1 returns every client bucket over DocumentType:1 documents that have no
                // data_source. Each bucket carries its count, the sum of Size, a CIDocs query
                // (ContentIndexingStatus: 1) with max timestamp and summed Size, and an EEDocs
                // query (TotalEntityCount: *) with max timestamp.
                string solrNoDsQueryUrl =
                    HttpUtil.CombineUrl(url,
                        "/select?wt=json&rows=0&q=(DocumentType:1 AND -data_source:*)&json.facet={clients:{type:terms,field:ClientId,numBuckets:true,limit:-1,facet:{CIDocs:{type:query,q:\"ContentIndexingStatus: 1\",facet:{maxTime:\"max(timestamp)\",size:\"sum(Size)\"}},EEDocs:{type:query,q:\"TotalEntityCount: *\",facet:{maxTime:\"max(timestamp)\"}},size:\"sum(Size)\"}}}");
                executeFacetQuery(solrNoDsQueryUrl, collectionName, ref statsInfo);
                // This query computes the same metrics one level deeper, under a DataSources terms
                // facet on data_source. That extra key is what makes executeFacetQuery emit stats
                // per data source.
                string solrDsQueryUrl =
                    HttpUtil.CombineUrl(url,
                        "/select?wt=json&rows=0&q=(DocumentType:1 AND data_source:*)&json.facet={clients:{type:terms,field:ClientId,numBuckets:true,limit:-1,facet:{DataSources:{type:terms,field:data_source,limit:-1,facet:{CIDocs:{type:query,q:\"ContentIndexingStatus: 1\",facet:{maxTime:\"max(timestamp)\",size:\"sum(Size)\"}},EEDocs:{type:query,q:\"TotalEntityCount: *\",facet:{maxTime:\"max(timestamp)\"}},size:\"sum(Size)\"}}}}}");
                executeFacetQuery(solrDsQueryUrl, collectionName, ref statsInfo);
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("CvCloudDataMeteringSync:executeFacetAndFetchProp", 1, "Could not fetch stats for the core " + collectionName);
                LogUtil.getLogger().logException("CvCloudDataMeteringSync:executeFacetAndFetchProp", e);
            }

            return statsInfo;
        }

        private void executeFacetQuery(string url, string collectionName,
            ref List<SearchServerDataStat> stats)
        {
            // Any failure here is logged and swallowed: an HTTP error, a JSON parse error or a
            // missing nested array. Stats already appended to the list before the failure remain
            // in it.
            try
            {
                HttpUtil.HttpResp httpResp = HttpUtil.HttpGet(new HttpUtil.HttpReq()
                {
                    inputUrl = url
                });
                if (httpResp.statusCode == System.Net.HttpStatusCode.OK)
                {
                    JObject jsonObj = JObject.Parse(httpResp.responseString);
                    // If the response lacks facets or facets.clients, nothing is added to the
                    // list.
                    if (jsonObj != null && jsonObj[CvCloudDataMeteringSyncConstants.FACETS] != null &&
                        jsonObj[CvCloudDataMeteringSyncConstants.FACETS][CvCloudDataMeteringSyncConstants.CLIENTS] != null)
                    {
                        JToken client = jsonObj[CvCloudDataMeteringSyncConstants.FACETS][CvCloudDataMeteringSyncConstants.CLIENTS];
                        if (client[CvCloudDataMeteringSyncConstants.BUCKETS] != null)
                        {
                            foreach (JToken clientBucket in client.Value<JArray>(
                                CvCloudDataMeteringSyncConstants.BUCKETS))
                            {
                                // val is the ClientId term of the bucket; a missing value becomes
                                // 0.
                                int clientId = clientBucket.Value<int?>(CvCloudDataMeteringSyncConstants.VAL) ?? 0;
                                // Only the response of the data_source query has this key.
                                if (clientBucket[CvCloudDataMeteringSyncConstants.DATA_SOURCES] != null)
                                {
                                    foreach (JToken dsBucket in clientBucket[CvCloudDataMeteringSyncConstants.DATA_SOURCES]
                                        .Value<JArray>(CvCloudDataMeteringSyncConstants.BUCKETS))
                                    {
                                        int dsId = dsBucket.Value<int?>(CvCloudDataMeteringSyncConstants.VAL) ?? 0;
                                        getStatsFromFacets(clientId, dsId, dsBucket, ref stats);
                                    }
                                }
                                else
                                {
                                    // For the query without data sources, the client bucket itself
                                    // holds the metrics, and datasourceId 0 marks these documents.
                                    // For example, a bucket {val: 7, count: 12, size: 4096, ...}
                                    // yields stats with entityId 7 and datasourceId 0.
                                    getStatsFromFacets(clientId, 0, clientBucket, ref stats);
                                }
                            }
                        }
                    }
                }
                else
                {
                    LogUtil.getLogger().DebugLvl("CvCloudDataMeteringSync:executeFacetQuery", 1, "Could not fetch stats for the collection " + collectionName);
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().DebugLvl("CvCloudDataMeteringSync:executeFacetQuery", 1, "Could not fetch stats for the collection " + collectionName);
                LogUtil.getLogger().logException("CvCloudDataMeteringSync:executeFacetQuery", e);
            }

        }

        /// <summary>
        /// Appends five numeric stats in a fixed order, plus up to two date stats, all keyed by
        /// entityId = clientId and the given datasourceId. For example, a bucket with count 12 and
        /// size 4096, EEDocs count 3 without maxTime, and CIDocs count 10 with maxTime yields six
        /// stats.
        /// </summary>
        private void getStatsFromFacets(int clientId, int datasourceId, JToken bucket, ref List<SearchServerDataStat> stats)
        {
            // A missing count or size is recorded as 0.
            long count = bucket.Value<long?>(CvCloudDataMeteringSyncConstants.COUNT) ?? 0;
            long size = bucket.Value<long?>(CvCloudDataMeteringSyncConstants.SIZE) ?? 0;
            JToken eeDocs = bucket.Value<JObject>(CvCloudDataMeteringSyncConstants.EEDOCS);
            long eeCount = eeDocs.Value<long?>(CvCloudDataMeteringSyncConstants.COUNT) ?? 0;
            // An empty string here suppresses the "Last Entity Extracted Document Time" stat
            // below.
            string eeMaxTime = eeDocs.Value<string>(CvCloudDataMeteringSyncConstants.MAX_TIME) ?? "";
            
            JToken ciDocs = bucket.Value<JObject>(CvCloudDataMeteringSyncConstants.CIDOCS);
            long ciCount = ciDocs.Value<long?>(CvCloudDataMeteringSyncConstants.COUNT) ?? 0;
            string ciMaxTime = ciDocs.Value<string>(CvCloudDataMeteringSyncConstants.MAX_TIME) ?? "";
            // This size sums Size over content-indexed documents only, while size above covers
            // every document in the bucket.
            long ciSize = ciDocs.Value<long?>(CvCloudDataMeteringSyncConstants.SIZE) ?? 0;

            stats.Add(new SearchServerDataStat()
            {
                propertyName = "Total Documents",
                propertyValue = count.ToString(),
                entityType = EntityType.eNullEntity,
                entityId = clientId,
                valueType = PropertyType.NUMERIC_PROPERTY_TYPE,
                datasourceId = datasourceId
            });
            stats.Add(new SearchServerDataStat()
            {
                propertyName = "Total File Size",
                propertyValue = size.ToString(),
                entityType = EntityType.eNullEntity,
                entityId = clientId,
                valueType = PropertyType.NUMERIC_PROPERTY_TYPE,
                datasourceId = datasourceId
            });
            stats.Add(new SearchServerDataStat()
            {
                propertyName = "Documents with entities",
                propertyValue = eeCount.ToString(),
                entityType = EntityType.eNullEntity,
                entityId = clientId,
                valueType = PropertyType.NUMERIC_PROPERTY_TYPE,
                datasourceId = datasourceId
            });
            // The date stat is added only when the EEDocs facet returned a maxTime.
            if (!string.IsNullOrWhiteSpace(eeMaxTime))
            {
                // The parsed token keeps the UTC kind of an ISO string ending in Z, so the
                // DateTimeOffset keeps the right instant; for example, 1970-01-01T00:01:40Z
                // becomes "100".
                long eeMaxTimeSeconds = new DateTimeOffset(eeDocs.Value<DateTime>(CvCloudDataMeteringSyncConstants.MAX_TIME)).ToUnixTimeSeconds();
                eeMaxTime = eeMaxTimeSeconds.ToString();
                stats.Add(new SearchServerDataStat()
                {
                    propertyName = "Last Entity Extracted Document Time",
                    propertyValue = eeMaxTime,
                    entityType = EntityType.eNullEntity,
                    entityId = clientId,
                    valueType = PropertyType.DATE_PROPERTY_TYPE,
                    datasourceId = datasourceId
                });
            }

            stats.Add(new SearchServerDataStat()
            {
                propertyName = "Successfully Content Indexed Documents",
                propertyValue = ciCount.ToString(),
                entityType = EntityType.eNullEntity,
                entityId = clientId,
                valueType = PropertyType.NUMERIC_PROPERTY_TYPE,
                datasourceId = datasourceId
            });
            if (!string.IsNullOrWhiteSpace(ciMaxTime))
            {
                // This applies the same epoch-seconds conversion as the entity time above, and the
                // value is stored as a string.
                ciMaxTime = new DateTimeOffset(ciDocs.Value<DateTime>(CvCloudDataMeteringSyncConstants.MAX_TIME)).ToUnixTimeSeconds().ToString();
                stats.Add(new SearchServerDataStat()
                {
                    propertyName = "Last Content Indexed Document Time",
                    propertyValue = ciMaxTime,
                    entityType = EntityType.eNullEntity,
                    entityId = clientId,
                    valueType = PropertyType.DATE_PROPERTY_TYPE,
                    datasourceId = datasourceId
                });
            }
            stats.Add(new SearchServerDataStat()
            {
                propertyName = "Content Indexed File Size",
                propertyValue = ciSize.ToString(),
                entityType = EntityType.eNullEntity,
                entityId = clientId,
                valueType = PropertyType.NUMERIC_PROPERTY_TYPE,
                datasourceId = datasourceId
            });
        }

        /// <summary>
        /// The keys must match the facet names in the query strings of executeFacetAndFetchProp
        /// (CIDocs, EEDocs, DataSources, maxTime, size) and the structure of Solr's JSON facet
        /// response (facets, buckets, val, count). Renaming a facet on one side requires the same
        /// change on the other.
        /// </summary>
        private struct CvCloudDataMeteringSyncConstants
        {
            public const string FACETS = "facets";
            public const string CLIENTS = "clients";
            public const string BUCKETS = "buckets";
            public const string VAL = "val";
            public const string COUNT = "count";
            public const string EEDOCS = "EEDocs";
            public const string CIDOCS = "CIDocs";
            public const string MAX_TIME = "maxTime";
            public const string SIZE = "size";
            public const string DATA_SOURCES = "DataSources";
        }
    }
}
