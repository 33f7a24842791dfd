/*
 * Refreshes per-shard statistics for the index servers of one cloud, identified by an index server
 * client id. SyncIndexServerStats resolves the cloud id, loads its servers, drops entries that
 * share a URL and hands the rest to FetchStatsAndSave. FetchStatsAndSave queries each node's stats
 * endpoint, up to four at a time, tags every returned shard with the node's client id and base
 * port, and saves all shards together. Lookup and save failures become error codes on the returned
 * Error, while nodes that fail individually are only logged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using com.pelvevel.biz.common;
using DM2ContentIndexingMsg;
using DM2WebDB;
using DM2WebLib;
using DM2WebLib.Utils;
using XmlManagedMsg;

namespace com.pelvevel.biz.sea
{
    public class IndexServerStatsSync
    {
        private readonly dmCloud dmCloud = new dmCloud();

        public Error SyncIndexServerStats(int indexServerClientId)
        {
            // The TimerLog is disposed at the end of the using block, so the elapsed time is
            // logged on every path, including errors.
            using (new TimerLog(LogUtil.getLogger(), "IndexServerStatsSync:SyncIndexServerStats", 1, $"Syncing stats for index server with client id {indexServerClientId}", true))
            {
                Error err = new Error();

                try
                {
                    int cloudId = AnalyticsEngineImpl.GetCloudIdByIndexServerClientId(indexServerClientId);
                    // A cloud id of 0 means no cloud was found for the client id, and it is
                    // reported as invalid input.
                    if (cloudId == 0)
                    {
                        LogUtil.getLogger().DebugLvl("IndexServerStatsSync:SyncIndexServerStats", 1,
                            $"Could not retrieve cloudId for the given indexserver client id [{indexServerClientId}]");
                        err.errorCode = (int) ErrorCode.SM_ERROR_INVALID_INPUT;
                        err.errLogMessage =
                            $"Could not retrieve cloudId for the given indexserver client id [{indexServerClientId}]";
                    }
                    else
                    {
                        List<CIServer> ciServers = AnalyticsEngineImpl.GetServers(cloudId);
                        // The null-conditional makes a null server list take the same path as an
                        // empty one.
                        if (ciServers?.Count > 0)
                        {
                            // Keeps the first entry for each URL, so each node is queried once.
                            // For example, entries A(url1), B(url1) and C(url2) query only A and
                            // C, and A's client id and base port are stamped on url1's shards.
                            ciServers = ciServers.GroupBy(ciServer => ciServer.cIServerURL)
                                .Select(ciServerGroup => ciServerGroup.First()).ToList();

                            err = FetchStatsAndSave(ciServers);
                        }
                        else
                        {
                            LogUtil.getLogger().DebugLvl("IndexServerStatsSync:SyncIndexServerStats", 1,
                                $"Could not retrieve index servers for the cloud id [{cloudId}]");
                            err.errorCode = (int) ErrorCode.SM_ERROR_INVALID_INPUT;
                            err.errLogMessage =
                                $"Could not retrieve index servers for the cloud id [{cloudId}]";
                        }
                    }
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().logException("IndexServerStatsSync:SyncIndexServerStats", e);
                    err.errorCode = (int) ErrorCode.SM_ERROR_SYS_ERRORS;
                    err.errLogMessage =
                        $"Unknown error occurred while syncing index server stats with indexserver client id {indexServerClientId}";
                }

                return err;
            }

        }

        private Error FetchStatsAndSave(List<CIServer> ciServers)
        {
            Error err = new Error();

            ConcurrentBag<IndexServerNodeShardInfo> shardsInfo =
                new ConcurrentBag<IndexServerNodeShardInfo>();
            // Failed client ids are collected only for the log message below and do not change the
            // returned Error.
            ConcurrentBag<int> failedClients = new ConcurrentBag<int>();
            ParallelOptions options = new ParallelOptions
            {
                MaxDegreeOfParallelism = 4
            };

            Parallel.ForEach(ciServers, options, (ciServer) =>
            {
                try
                {
                    //Query JETTY for retrieving search server stats
                    string url = HttpUtil.CombineUrl(ciServer.cIServerURL, "/solr/rest/admin/stats");
                    HttpUtil.HttpResp httpResp = HttpUtil.HttpGet(new HttpUtil.HttpReq()
                    {
                        inputUrl = url
                    });
                    if (httpResp.statusCode == System.Net.HttpStatusCode.OK)
                    {
                        IndexServerNodeShards indexServerNodeShards = new IndexServerNodeShards();
                        // The XML response body is decoded into the shard list.
                        XMLDecoder.ReadXml(httpResp.responseString, (object) indexServerNodeShards);

                        indexServerNodeShards.shardInfo.ForEach(shard =>
                        {
                            // Every shard is stamped with the client id and base port of the node
                            // that returned it.
                            shard.clientId = ciServer.clientId;
                            shard.basePort = ciServer.basePort;
                            shardsInfo.Add(shard);
                        });
                    }
                    else
                    {
                        LogUtil.getLogger().DebugLvl("IndexServerStatsSync:FetchStatsAndSave", 1,
                            $"Failed to retrieve stats of index server with cloudId [{ciServer.cloudID}] and clientId [{ciServer.clientId}]");
                        failedClients.Add(ciServer.clientId);
                    }
                }
                catch (Exception e)
                {
                    LogUtil.getLogger().logException("IndexServerStatsSync:FetchStatsAndSave", e);
                    failedClients.Add(ciServer.clientId);
                }
            });

            // The save runs only if at least one node returned shards. Otherwise the default Error
            // is returned, even if every node failed.
            if (shardsInfo.Any())
            {
                err = dmCloud.SaveIndexServerStats(new IndexServerNodeShards {shardInfo = shardsInfo.ToList()});
                // Any positive error code from the save is replaced with
                // SM_ERROR_ContentIndexingInvalidInputParams, and its message is kept. A null
                // result is returned unchanged.
                if (err?.errorCode > 0)
                {
                    err.errorCode = (int) ErrorCode.SM_ERROR_ContentIndexingInvalidInputParams;
                }
            }

            if (failedClients.Any())
            {
                LogUtil.getLogger().DebugLvl("IndexServerStatsSync:FetchStatsAndSave", 1,
                    "Failed to retrieve stats from index server clients [" + string.Join(",", failedClients) + "]");
            }
            return err;
        }
    }
}
