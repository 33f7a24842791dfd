/*
 * Writes per-mailbox index statistics for each subclient in a request. Mailbox GUIDs come from
 * getMailboxGUIDs and are queried 100 at a time through getMailboxStatsFromIndex. Each filled
 * record is buffered in idxStatsList. updateIndexStatsIntoDB sends the buffer as one database
 * request when it reaches BATCH_SIZE, and again for whatever remains at the end of each subclient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IndexingMsg;
using com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats;
using DM2WebDB;
using AppMsg;
using com.pelvevel.biz.auth;
using com.pelvevel.biz.search;
using Pelvevel.Utils;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    public class ExchangeIndexMailboxStats : ExchangeIndexStats
    {
        const int BATCH_SIZE = 1000;
        /// <summary>
        /// Shared across subclients and across calls on this object; records stay here until a send
        /// clears the list.
        /// </summary>
        List<IdxStats> idxStatsList = new List<IdxStats>();
        public override void processIdxStats(ExchangeIdxStatsReq idxStatReq)
        {
            if( ! idxStatReq.isclientIdSet)
            {
                throw new ArgumentException("ClientId is missing.");
            }
            idxStatReq?.scInfo.ForEach(subclient => {
                var perScStats = new ExchangeIdxStatsPerSubclient(subclient.subclientId, ExchangeIdxSearchCriteria.getIndexServers(subclient.subclientId));
                var mbxGUIDS = perScStats.getMailboxGUIDs();
                int i = 0;
                while (true)
                {
                    // Takes 100 GUIDs per query, so 250 GUIDs give chunks of 100, 100 and 50, and
                    // the next, empty chunk ends the loop. ToDictionary throws if one chunk holds
                    // the same GUID twice.
                    List<string> list = mbxGUIDS.Skip(i).Take(100).ToList();

                    Dictionary<string, IdxStats> subset =
                    list.ToDictionary(key => key,
                        key => new IdxStats()
                        {
                            clientId = (ulong)idxStatReq.clientId,
                            subclientId = (ulong)subclient.subclientId,
                            mailboxGUID = key
                        });
                    if(subset.Count == 0)
                    {
                        break;
                    }
                    i+= subset.Count;
                    perScStats.getMailboxStatsFromIndex(subset);
                    foreach(var mailboxStat in subset) {
                        ExchangeIndexLogger.Logger.DebugLvl("ExchangeIndexMailboxStats::ExchangeIndexMailboxStats",
                                1,
                                string.Format("MailboxGUID:{0}, SubclientId:{1}, ItemsIndexed:{2}, ApplicationSize:{3}",
                                mailboxStat.Value.mailboxGUID,
                                mailboxStat.Value.subclientId,
                                mailboxStat.Value.noOfItemsIndexed,
                                mailboxStat.Value.applicationSize));
                        updateIndexStatsIntoDB(mailboxStat.Value);
                    }
                }
                // A flush call with no record sends any records still buffered for this subclient
                // before the next subclient starts.
                updateIndexStatsIntoDB(null, true);
            });
        }
        /// <summary>
        /// Adds indexStats, when given, to the buffer. The whole buffer is sent when it holds
        /// BATCH_SIZE records, or when toFlush is set and it is not empty, and it is cleared after
        /// each send. With 1500 records, the first 1000 go out when the thousandth is added and the
        /// other 500 go out on the flush.
        /// </summary>
        private void updateIndexStatsIntoDB(IdxStats indexStats, bool toFlush = false)
        {
            if(indexStats != null)
            {
                idxStatsList.Add(indexStats);
            }
            if( idxStatsList.Count >= BATCH_SIZE
            || ((toFlush == true)
                && (idxStatsList.Count > 0)))
            {
                // Client and subclient are taken from the first record, which is valid only
                // because every subclient is flushed before the next one starts. The clientId
                // field is set from the request on these records.
                var firstRecord = idxStatsList[0];
                var statsReq = new SetExchangeMailboxIdxStats()
                {
                    clientId = firstRecord.clientId,
                    subclientId = firstRecord.subclientId,
                    collectionTime = (ulong)Helpers.DateTimeToUnixTime(DateTime.UtcNow),
                    stats = new List<MailboxStats>()
                };

                foreach(var stat in idxStatsList)
                {
                    statsReq.stats.Add(new MailboxStats()
                    {
                        mbxGUID = stat.mailboxGUID,
                        size= stat.applicationSize,
                        itemsIndexed= stat.noOfItemsIndexed,
                        itemsContentIndexed= stat.noOfItemsContentIndexed
                    });
                }

                var resp = new GenericResp();
                DbHelper.ExecuteAppMgrSP(808619377, statsReq, resp);
                idxStatsList.Clear();
            }
        }
    }
}
