/*
 * Computes index statistics for Teams subclients and writes them to the database through
 * application-manager stored procedures. Each request in a batch picks a processor by its type:
 * one totals the whole subclient, and the other gathers per-team figures. Both run the same
 * template, where collectStats fills in the figures and updateDB runs only when it returns true.
 * The per-team processor reads team GUIDs in pages of 100, buffers their stats and writes them in
 * groups of 1000, leaving any remainder for updateDB to flush.
 */
using Pelvevel.Utils;
using DM2WebDB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace com.pelvevel.biz.search
{
    public class TeamsPopulateIdxStats : BasePopulateIdxStats
    {
        public override void populateIdxStats(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq)
        {
            string myName = "TeamsPopulateIdxStats::populateIdxStats";
            // Requests run one after another, so an exception from one, including an unsupported
            // type, stops the rest of the list from being processed.
            foreach (IndexingMsg.TeamsIdxStatsReq teamsStatsReq in idxDBStatsReq.teamsIdxStatsReq)
            {
                TeamsIndexLogger.debug(myName, "Got request to compute statistics for subclient [{0}] with request type [{1}]", teamsStatsReq.subclientId, teamsStatsReq.type);

                TeamsStatsProcessor processor;
                switch (teamsStatsReq.type)
                {
                    case IndexingMsg.PopulateIdxStatsType.POPULATE_NORMAL:
                        processor = new TeamsSubclientStatsProcessor(teamsStatsReq.subclientId);
                        break;
                    case IndexingMsg.PopulateIdxStatsType.POPULATE_O365TEAMS_SC:
                        processor = new TeamsSubclientMbxProcessor(teamsStatsReq.subclientId);
                        break;
                    // Any type other than the two handled above throws rather than skipping the
                    // request.
                    default:
                        throw new Exception(string.Format("Unsupported entity type [{0}] passed for Teams Index Stats requset.", teamsStatsReq.type.ToString()));
                }
                processor.process();
            }
        }
    }

    public abstract class TeamsStatsProcessor
    {
        protected abstract bool collectStats();

        protected abstract void updateDB();

        /// <summary>
        /// Subclasses return false from collectStats to skip the write, as both do for a subclient
        /// id of 0.
        /// </summary>
        public void process()
        {
            if (this.collectStats())
            {
                this.updateDB();
            }
        }

    }

    public class TeamsSubclientStatsProcessor : TeamsStatsProcessor
    {
        /// <summary>
        /// Created with only the subclient id set; updateDB later reads the counts and size from
        /// this same object after ProcessIdxSCStatsReq has been given it.
        /// </summary>
        IdxStats scIdxStats;

        public TeamsSubclientStatsProcessor(ulong subclientId)
        {
            scIdxStats = new IdxStats() { subclientId = subclientId };
        }

        protected override bool collectStats()
        {
            ulong subclientId = scIdxStats.subclientId;
            // A zero id runs no search, and the false result makes process skip updateDB.
            if (subclientId < 1UL)
            {
                return false;
            }
            TeamsIndexSearchCriteria teamsIndexSearchCriteria = new TeamsIndexSearchCriteria((int)subclientId, SearchImpl.GetCIServer((int)subclientId, 0, null, null));
            teamsIndexSearchCriteria.ProcessIdxSCStatsReq(scIdxStats);
            return true;
        }

        protected override void updateDB()
        {
            TeamsIndexLogger.info("TeamsSubclientStatsProcessor::updateDB", "Subclient : [{0}] , no of items : [{1}] , size of subclient : [{2}] and number of CI items : [{3}]", scIdxStats.subclientId, scIdxStats.noOfItemsIndexed, scIdxStats.applicationSize, scIdxStats.noOfItemsContentIndexed);
            IndexingMsg.SetExchangeIdxStats idxingParamFromUI = new IndexingMsg.SetExchangeIdxStats();
            idxingParamFromUI.clientId = 0UL;
            idxingParamFromUI.idxStats = new List<IndexingMsg.ExchangeIdxStats>();
            // The single entry carries the three figures gathered by collectStats, keyed by
            // subclient.
            IndexingMsg.ExchangeIdxStats stat = new IndexingMsg.ExchangeIdxStats
            {
                subclientId = scIdxStats.subclientId,
                stat = new IndexingMsg.Stats
                {
                    itemsIndexed = scIdxStats.noOfItemsIndexed,
                    itemsContentIndexed = scIdxStats.noOfItemsContentIndexed,
                    applicationSize = scIdxStats.applicationSize
                }
            };
            idxingParamFromUI.idxStats.Add(stat);
            AppMsg.GenericResp resp = new AppMsg.GenericResp();
            DbHelper.ExecuteAppMgrSP(818007943, idxingParamFromUI, resp);
        }
    }

    public class TeamsSubclientMbxProcessor : TeamsStatsProcessor
    {
        private ulong subclient;

        /// <summary>
        /// Buffer of per-team stats not yet written; collectStats adds to it and updateDB flushes
        /// what remains, so updateDB must run after collectStats.
        /// </summary>
        List<IdxStats> idxStatsList = new List<IdxStats>();

        public TeamsSubclientMbxProcessor(ulong subclient)
        {
            this.subclient = subclient;
        }

        protected override bool collectStats()
        {
            string myName = "TeamsSubclientMbxProcessor::collectStats";
            if (subclient < 1UL)
            {
                return false;
            }
            TeamsIndexSearchCriteria teamsIndexSearchCriteria = new TeamsIndexSearchCriteria((int)subclient, SearchImpl.GetCIServer((int)subclient, 0, null, null));
            List<string> TeamsGUIDs = teamsIndexSearchCriteria.getTeamsGUIDs();
            // skipCount advances by each batch size; for example, 250 GUIDs give batches of 100,
            // 100 and 50, then an empty batch at skip 250 ends the loop.
            int skipCount = 0;
            while (true)
            {
                // ToDictionary throws if a GUID is repeated within one batch of 100.
                Dictionary<string, IdxStats> dictionary = (from key in TeamsGUIDs.Skip(skipCount).Take(100)
                                                  select key).ToDictionary((string key) => key, (string key) => new IdxStats
                                                  {
                                                      subclientId = this.subclient,
                                                      mailboxGUID = key
                                                  });
                if (dictionary.Count == 0)
                {
                    break;
                }
                skipCount += dictionary.Count;
                // The loop below reads its logged and buffered figures from the same IdxStats
                // objects passed in here.
                teamsIndexSearchCriteria.ProcessIdxTeamsStatsReq(dictionary);
                foreach (KeyValuePair<string, IdxStats> item in dictionary)
                {
                    TeamsIndexLogger.info(myName, "TeamsGUID : [{0}] , Subclient : [{1}] , no of items : [{2}] and size of subclient : [{3}] ", item.Value.mailboxGUID, item.Value.subclientId, item.Value.noOfItemsIndexed, item.Value.applicationSize);
                    // Writes happen here only once the buffer reaches 1000 entries.
                    this.updateIndexStatsIntoDB(item.Value, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the entry to the buffer, then writes the whole buffer as one message when it holds
        /// 1000 or more entries, or when a flush is asked for and it is not empty. With 2500 teams,
        /// writes occur at 1000 and 2000 entries, and the last 500 wait for updateDB. A null entry
        /// only triggers the check.
        /// </summary>
        private void updateIndexStatsIntoDB(IdxStats indexStats, bool toFlush = false)
        {
            if (indexStats != null)
                this.idxStatsList.Add(indexStats);
            if (this.idxStatsList.Count >= 1000 || toFlush && this.idxStatsList.Count > 0)
            {
                // The message's subclient comes from the first buffered entry; in this class every
                // entry has this.subclient.
                IdxStats idxStats1 = this.idxStatsList[0];
                IndexingMsg.SetOffice365MailboxIdxStats arg = new IndexingMsg.SetOffice365MailboxIdxStats();
                arg.subclientId = idxStats1.subclientId;
                // Every entry in one write shares a single UTC collection time taken at flush.
                arg.collectionTime = (ulong)Helpers.DateTimeToUnixTime(DateTime.UtcNow);
                arg.stats = new List<IndexingMsg.MailboxStats>();
                foreach (var idxStats2 in this.idxStatsList)
                {
                    IndexingMsg.MailboxStats mailboxStats = new IndexingMsg.MailboxStats();
                    mailboxStats.mbxGUID = idxStats2.mailboxGUID;
                    mailboxStats.size = idxStats2.applicationSize;
                    mailboxStats.itemsIndexed = idxStats2.noOfItemsIndexed;
                    mailboxStats.itemsContentIndexed = idxStats2.noOfItemsContentIndexed;
                    arg.stats.Add(mailboxStats);
                }
                AppMsg.GenericResp resp = new AppMsg.GenericResp();
                DbHelper.ExecuteAppMgrSP(821376578, arg, resp);
                // Cleared only after the call returns, so if the call throws, the entries stay
                // buffered.
                this.idxStatsList.Clear();
            }
        }

        protected override void updateDB()
        {
            // Flushes the remainder below 1000; with no teams the buffer is empty and nothing is
            // written.
            updateIndexStatsIntoDB(null, true);
        }
        
    }

}
