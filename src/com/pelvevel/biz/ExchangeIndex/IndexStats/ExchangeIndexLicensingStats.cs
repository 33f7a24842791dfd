/*
 * Reconciles, per subclient, the sender addresses chosen from the index with the SMTP addresses
 * held in email policy associations, and writes the differences to the database. For each
 * subclient, ExchangeIdxStatsPerSubclient fills the index list and getLicensingStatsFromDB fills
 * the database list. updateLicensingStatsIntoDB then runs twice: once to insert addresses missing
 * from the database, once to delete addresses no longer found in the index. A request without a
 * client id is rejected before any subclient is processed.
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
using IdaMsg;
using CvEntitiesMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    public class ExchangeIndexLicensingStats : ExchangeIndexStats
    {
        public override void processIdxStats(ExchangeIdxStatsReq idxStatReq)
        {
            if( ! idxStatReq.isclientIdSet)
            {
                throw new ArgumentException("ClientId is missing.");
            }
            idxStatReq?.scInfo.ForEach(subclient => {
                int addedSmtpCount = 0;
                int deletedSmtpCount = 0;
                // Both lists start empty, so the set differences below still work when the index
                // yields no domain or the database has no associations.
                LicensingStats stats = new LicensingStats()
                {
                    subclientId = (ulong)subclient.subclientId,
                    fromSmtpListFromIndex = new List<string>(),
                    fromSmtpListFromDB = new List<string>()
                };

                var perScStats = new ExchangeIdxStatsPerSubclient(subclient.subclientId, ExchangeIdxSearchCriteria.getIndexServers(subclient.subclientId));
                perScStats.getFromSMTPForLicensing(stats);
                getLicensingStatsFromDB(idxStatReq.clientId, subclient.subclientId, stats);

                // Neither call changes the two lists, so insert and delete work from the same
                // snapshot, and their order does not change which addresses are sent.
                addedSmtpCount = updateLicensingStatsIntoDB(stats, ExchangeIdxLicensingStatsOp.INSERT);
                deletedSmtpCount = updateLicensingStatsIntoDB(stats, ExchangeIdxLicensingStatsOp.DELETE);

                if(addedSmtpCount > 0 && deletedSmtpCount > 0) {
                    ExchangeIndexLogger.Logger.DebugLvl("ExchangeIndexMailboxStats::processIdxStats",
                        1,
                        string.Format("Added count:{0}, Deleted count:{1}, Dbcount:{2}, IndexCount:{3}."
                            ,addedSmtpCount, deletedSmtpCount, stats.fromSmtpListFromDB.Count, stats.fromSmtpListFromIndex.Count));
                } else if (addedSmtpCount > 0) {
                    ExchangeIndexLogger.Logger.DebugLvl("ExchangeIndexMailboxStats::processIdxStats",
                        1,
                        string.Format("Added count:{0}, Dbcount:{1}, IndexCount:{2}."
                            ,addedSmtpCount, stats.fromSmtpListFromDB.Count, stats.fromSmtpListFromIndex.Count));
                } else if (deletedSmtpCount > 0) {
                    ExchangeIndexLogger.Logger.DebugLvl("ExchangeIndexMailboxStats::processIdxStats",
                        1,
                        string.Format("Deleted count:{0}, Dbcount:{1}, IndexCount:{2}."
                            , deletedSmtpCount, stats.fromSmtpListFromDB.Count, stats.fromSmtpListFromIndex.Count));
                } else {
                    ExchangeIndexLogger.Logger.DebugLvl("ExchangeIndexMailboxStats::processIdxStats",
                        1,
                        string.Format("Status:UptoDate, Dbcount:{0}, IndexCount:{1}."
                            , stats.fromSmtpListFromDB.Count, stats.fromSmtpListFromIndex.Count));
                }
            });
        }

        /// <summary>
        /// Sends the set difference for the operation. For INSERT, that is addresses in the index
        /// list but not the database list; for DELETE, the reverse. Except yields distinct values
        /// and compares the strings exactly. The return value is the number of differing addresses,
        /// whatever the stored procedure reports.
        /// </summary>
        private int updateLicensingStatsIntoDB(LicensingStats stats, ExchangeIdxLicensingStatsOp inOperation)
        {
            var resp = new GenericResp();
            List<string> difference;
            if( inOperation == ExchangeIdxLicensingStatsOp.INSERT)
            {
                difference = stats.fromSmtpListFromIndex.Except(stats.fromSmtpListFromDB).ToList();
            }
            else
            {
                difference = stats.fromSmtpListFromDB.Except(stats.fromSmtpListFromIndex).ToList();
            }

            int i = 0;
            while (true)
            {
                // Sends in batches of 1000: 2500 differences go out as 1000, 1000 and 500, and the
                // next, empty batch ends the loop. An empty difference sends nothing.
                List<string> list = difference.Skip(i).Take(1000).ToList();
                if(list.Count == 0)
                {
                    break;
                }
                i += list.Count;
                var statsReq = new SetExchangeIdxLicensingStats()
                {
                    operation = inOperation,
                    subclientId = stats.subclientId,
                    stats = list.Select( diffSmtp => {
                            return new ExchangeIdxLicensingStats()
                            {
                                smtpAddress = diffSmtp,
                            };
                          }).ToList()
                };
                DbHelper.ExecuteAppMgrSP(822034585, statsReq, resp);
            }

            return difference.Count;
        }

        /// <summary>
        /// Loads the user-mailbox email policy associations for one client and subclient. Each
        /// association that has an SMTP address set adds it to stats.fromSmtpListFromDB. The client
        /// id is narrowed from ulong to int for the request.
        /// </summary>
        private void getLicensingStatsFromDB(ulong inClientId, int inSubclientId, LicensingStats stats)
        {
            var emailPolicyAssocReq = new GetEmailPolicyAssociationReq()
            {
                level = ListPropertyLevels.LIST_MEDIUM,
                discoverType = EmailDiscoverByType.DiscoverUserMailBox,
                emailAssociation = new EmailPolicyAssociation()
                {
                    subclientEntity = new SubClientEntity()
                    {
                        clientId = (int)inClientId,
                        subclientId = inSubclientId
                    }
                }
            };
            var emailPolicyAssocResp = new GetEmailAssociationsResp();
            DbHelper.ExecuteAppMgrSP(382616917, emailPolicyAssocReq, emailPolicyAssocResp);
            emailPolicyAssocResp?.associations?.ForEach(assoc => {
                        if( assoc?.userMailBoxInfo?.issmtpAdrressSet == true)
                        {
                            stats.fromSmtpListFromDB.Add(assoc.userMailBoxInfo.smtpAdrress);
                        }
            });
        }
    }
}
