/*
 * Collects index totals per subclient and stores them in one database request. processIdxStats
 * runs getStatsFromIndex for each subclient in the request and keeps each result in
 * subclientIdxStatsMap. updateIndexStatsIntoDB then sends every entry under the request's client
 * id.
 */
using System;
using System.Collections.Generic;
using IndexingMsg;
using com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats;
using DM2WebDB;
using AppMsg;
using com.pelvevel.biz.auth;
using com.pelvevel.biz.search;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    public class ExchangeIndexSubclientStats : ExchangeIndexStats
    {
        /// <summary>
        /// Keyed by subclient id, so a subclient listed twice keeps only its last result. The map
        /// is never cleared, so entries from earlier calls on the same object are sent again.
        /// </summary>
        public Dictionary<ulong, IdxStats> subclientIdxStatsMap = new Dictionary<ulong, IdxStats>();
        public override void processIdxStats(ExchangeIdxStatsReq idxStatReq)
        {
            if( ! idxStatReq.isclientIdSet)
            {
                throw new ArgumentException("ClientId is missing.");
            }
            idxStatReq?.scInfo.ForEach(subclient => {
                // Only subclientId is set here. mailboxGUID stays empty, so getStatsFromIndex does
                // not narrow its query to one owner.
                IdxStats stat = new IdxStats()
                {
                    subclientId = (ulong)subclient.subclientId,
                };
                var perScStats = new ExchangeIdxStatsPerSubclient(subclient.subclientId, ExchangeIdxSearchCriteria.getIndexServers(subclient.subclientId));
                perScStats.getStatsFromIndex(stat);
                subclientIdxStatsMap[stat.subclientId] = stat;

                ExchangeIndexLogger.Logger.DebugLvl("ExchangeIndexSubclientStats::processIdxStats",
                        1,
                        string.Format("SubclientId:{0}, ItemsIndexed:{1}, ApplicationSize:{2}, Items ContentIndexed:{3}",
                        stat.subclientId,
                        stat.noOfItemsIndexed,
                        stat.applicationSize,
                        stat.noOfItemsContentIndexed));
            });

                updateIndexStatsIntoDB(idxStatReq);
        }

        /// <summary>
        /// Builds one request with an entry per map item and calls the stored procedure once; an
        /// empty map sends nothing.
        /// </summary>
        private void updateIndexStatsIntoDB(ExchangeIdxStatsReq idxStatReq)
        {
            if(subclientIdxStatsMap.Count == 0)
            {
                return;
            }
            var statsReq = new SetExchangeIdxStats()
            {
                clientId = idxStatReq.clientId,
                idxStats = new List<ExchangeIdxStats>()
            };
            var resp = new GenericResp();
            foreach(var subclientIdxStats in subclientIdxStatsMap)
            {
                var item = new ExchangeIdxStats()
                {
                    subclientId = subclientIdxStats.Key,
                    stat = new Stats()
                    {
                        itemsIndexed = subclientIdxStats.Value.noOfItemsIndexed,
                        itemsContentIndexed = subclientIdxStats.Value.noOfItemsContentIndexed,
                        applicationSize = subclientIdxStats.Value.applicationSize
                    }
                };
                statsReq.idxStats.Add(item);
            }
            DbHelper.ExecuteAppMgrSP(818007943, statsReq, resp);
        }
    }
}
