/*
 * Queries the search index for one application's Exchange items and writes the results into
 * statistics objects that callers supply. Each query method builds AND-joined filter clauses and
 * registers stats, facet or field settings on the inherited QueryLayer. It then executes the
 * query, copies values out of the response and removes the settings it added. getMailboxGUIDs
 * pages through mailbox records to produce owner GUIDs, which callers feed to
 * getMailboxStatsFromIndex in small groups. getFromSMTPForLicensing groups sender addresses by
 * domain through getFromSmtpFromIndex and keeps the busiest domain that is not excluded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using databrowseMsg;
using IndexingMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using com.pelvevel.biz.search;
using IdaMsg;
using DM2WebDB;
using com.pelvevel.biz.auth;
using AppMsg;
using LogSearchLib;
using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    using DataType = AppMsg.DataType;
    /// <summary>
    /// Callers in this namespace create one instance per subclient and pass the subclient id as
    /// appId. apid is then used as the APPID filter in every query here.
    /// </summary>
    public class ExchangeIdxStatsPerSubclient : ExchangeIdxSearchCriteria
    {
        /// <summary>
        /// Lowercase domain prefixes that getFromSMTPForLicensing never picks as the licensing
        /// domain. isDomainToExclude matches them only against the start of the domain part.
        /// </summary>
        static List<string> domainsToExclude = new List<string>{
            "gmail.",
            "hotmail.",
            "yahoo.",
            "icloud.",
            "outlook.",
            "aol.",
            "live."
        };

        /// <summary>
        /// Read from the global parameter table on every access, so a change takes effect on the
        /// next query, and a missing parameter gives 90 days. It sets the look-back window for the
        /// received-time range in getFromSmtpFromIndex.
        /// </summary>
        public int NoOfDaysToQueryForLicensingStats {
            get {
                var noOfDays = new dmGlobalParam().GetGlobalParam("NoOfDaysToQueryForLicensingStats");
                if( noOfDays == null) {
                    // Default to 90 days
                    return 90;
                }
                return Convert.ToInt32(noOfDays);
            }
        }

        public ExchangeIdxStatsPerSubclient(int appId, List<CIServer> ciServers): base( appId, ciServers, false)
        {
        }

        /// <summary>
        /// Fills scIdxStats in place for this application's visible object items: item count,
        /// summed size and content-indexed count, optionally narrowed to one owner. Both stats
        /// requests go into one COUNT query, and each stats result in the response is dispatched by
        /// its statsField.
        /// </summary>
        public void getStatsFromIndex(IdxStats scIdxStats)
        {
            var queries = new List< string>();
            queries.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)DataType.OBJECT_DATA).ToString(), QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.AND));
            // Get count only for visible items
            queries.Add(QueryLayer.BuildQuery("IS_VISIBLE", "true", QueryOperator.AND));
            // mailboxGUID to be optional input
            if(!string.IsNullOrWhiteSpace(scIdxStats.mailboxGUID))
            {
                queries.Add(QueryLayer.BuildQuery("OWNER", scIdxStats.mailboxGUID, QueryOperator.AND));
            }
            // Requests the sum and count of SIZEINKB over matching items. The count becomes
            // noOfItemsIndexed and the sum becomes applicationSize, so the size is in the field's
            // KB units.
            var sumStatsInfo = new StatsInfo()
            {
                statsField = "SIZEINKB",
                responseFields = new List<string>() { "sum", "count" }
            };

            // Groups matching items by CI_STATUS value with a count per group; only the group
            // whose value equals CMContentIndexState.FOUND is read below.
            var groupStatsInfo = new StatsInfo()
            {
                statsField = "CI_STATUS",
                responseFields = new List<string>() { "count" },
                statsGroup = new List<StatsGroup>() {
                                new StatsGroup{
                                    groupName = "CI_STATUS",
                                    sortField="count",
                                    sortStyle = "desc"
                                }
                            },
            };

            // Both requests stay registered on QueryLayer until RemoveStats, so they apply to the
            // Execute that follows. Removing them at the end keeps them out of later queries made
            // through the same object.
            QueryLayer.AddStats(sumStatsInfo);
            QueryLayer.AddStats(groupStatsInfo);
            var queryResult = (CVSearchResp)QueryLayer.Execute(SearchType.COUNT, QueryLayer.BuildQuery(queries, QueryOperator.AND));
            ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxStats::getStatsFromIndex", 1, queryResult);
            queryResult?.facetResults?.statsResult?.ForEach(statsResult => {

                switch(statsResult?.statsField)
                {
                    case "SIZEINKB":
                    {
                        scIdxStats.noOfItemsIndexed = (statsResult?.statistics?.count).Value;
                        scIdxStats.applicationSize = (long)(statsResult?.statistics?.sum.Value);
                        break;
                    }
                    case "CI_STATUS":
                    {
                        statsResult?.statsGroup?.ForEach(statsGroup => {
                            if(statsGroup.groupName == "CI_STATUS") {
                                statsGroup?.groupItem.ForEach(groupItem=> {
                                    // Group names arrive as numeric text and are converted with
                                    // Convert.ToInt32 before comparison. If no group matches
                                    // FOUND, noOfItemsContentIndexed keeps its prior value.
                                    if(Convert.ToInt32(groupItem.groupItemDisplayName) == (int)CMContentIndexState.FOUND) {
                                        scIdxStats.noOfItemsContentIndexed = (long)groupItem?.statistics?.count.Value;
                                    }
                                });
                            }
                        });
                        break;
                    }
                }
            });
            QueryLayer.RemoveStats(groupStatsInfo);
            QueryLayer.RemoveStats(sumStatsInfo);
        }

        /// <summary>
        /// Fills the entries of mbxGUIDs in place, keyed by mailbox GUID, with each mailbox's
        /// summed SIZEINKB and item count, using one query over all keys. An entry with no matching
        /// owner group in the response keeps its values, and noOfItemsContentIndexed is not set
        /// here.
        /// </summary>
        public void getMailboxStatsFromIndex(Dictionary<string, IdxStats>mbxGUIDs)
        {
            var queries = new List<string>();
            queries.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)DataType.OBJECT_DATA).ToString(), QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.AND));
            // Get count only for visible items
            queries.Add(QueryLayer.BuildQuery("IS_VISIBLE", "true", QueryOperator.AND));
            // One IN clause holds every dictionary key; ExchangeIndexMailboxStats limits each call
            // to 100 GUIDs.
            queries.Add(QueryLayer.BuildQuery("CVOWNER", mbxGUIDs.Keys.ToList(), QueryOperator.IN_CLAUSE));

            // Grouping by CVOWNER gives each owner its own sum and count. The group's display name
            // is the owner GUID used to look up the dictionary entry.
            var statsInfo = new StatsInfo()
            {
                statsField = "SIZEINKB",
                responseFields = new List<string>() { "sum", "count" },
                statsGroup = new List<StatsGroup>() {
                                new StatsGroup{
                                    groupName = "CVOWNER",
                                    sortField="sum",
                                    sortStyle = "desc"
                                }
                            },
            };
            QueryLayer.AddStats(statsInfo);
            var queryResult = (CVSearchResp)QueryLayer.Execute(SearchType.COUNT, QueryLayer.BuildQuery(queries, QueryOperator.AND));
            ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxStats::getStatsFromIndex", 1, queryResult);
            queryResult?.facetResults?.statsResult?.ForEach(statsResult => {
                if(statsResult?.statsField == "SIZEINKB") {
                    statsResult?.statsGroup?.ForEach(statsGroup => {
                        if(statsGroup.groupName == "CVOWNER") {
                            statsGroup?.groupItem.ForEach(groupItem=> {
                                IdxStats stat;
                                // A returned owner that is not among the keys is skipped.
                                if(!mbxGUIDs.TryGetValue(groupItem.groupItemDisplayName, out stat) || stat == null) {
                                    return;
                                }
                                stat.mailboxGUID = groupItem.groupItemDisplayName;
                                stat.applicationSize = (long)groupItem?.statistics?.sum.Value;
                                stat.noOfItemsIndexed = (long)groupItem?.statistics?.count.Value;
                            });
                        }
                    });
                }
            });
            QueryLayer.RemoveStats(statsInfo);
        }

        private string getDomainName(string fromSmtp)
        {
            return fromSmtp.Substring(fromSmtp.LastIndexOf("@")+1);
        }

        /// <summary>
        /// Groups the senders of visible, successfully content-indexed object items received within
        /// the look-back window by domain, merging them into domainNameFromSmtpDict. Each facet
        /// entry is a sender string with its item count. The address is lowercased and added to its
        /// domain's fromRecipients, and its positive count is added to emailCount.
        /// </summary>
        public void getFromSmtpFromIndex(Dictionary<string, FromRecipientsAndEmailCnt>domainNameFromSmtpDict)
        {
            string functionName = "ExchangeIdxStatsPerSubclient::getFromSMTP";

            var queries = new List < string>();
            queries.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)DataType.OBJECT_DATA).ToString(), QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE, QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE", QueryOperator.AND));
            // The range runs from now minus NoOfDaysToQueryForLicensingStats days up to now, so
            // the default covers the last 90 days; both bounds use local DateTime.Now.
            queries.Add(QueryLayer.BuildRangeQuery("EMAIL_RECEIVED_TIME", 
            GetFormattedTime(Pelvevel.Utils.Helpers.
                            DateTimeToUnixTimeAsString(DateTime.Now.AddDays(0-NoOfDaysToQueryForLicensingStats)), false, false),
            GetFormattedTime(Pelvevel.Utils.Helpers.
                            DateTimeToUnixTimeAsString(DateTime.Now), false, false)));

            var q1 = QueryLayer.BuildQuery( queries, QueryOperator.AND);
            var facet = new StringParameter()
            {
                name = string.Empty,
                count= -1
            };
            // This facet makes the FACET query return a map of sender string to count, which is
            // why the result is cast to Dictionary<string, int>. The facet is removed after the
            // loop.
            QueryLayer.AddFacet("EMAIL_SMTPFROM_STRING", facet);
            var queryResult = (Dictionary<string, int>) QueryLayer.Execute(SearchType.FACET, q1);
            foreach( var smtpFromAndCount in queryResult) {
                FromRecipientsAndEmailCnt valueH4FromRecipients = null;
                string fromSmtp = smtpFromAndCount.Key.ToLower();
                string domainName = getDomainName(fromSmtp);
                ExchangeIndexLogger.Logger.DebugLvl(functionName, 5, 
                string.Format("DomainName: {0}, FromSmpt: {1}, Value: {2}",domainName, fromSmtp, smtpFromAndCount.Value));
                if(!domainNameFromSmtpDict.TryGetValue(domainName, out valueH4FromRecipients))
                {
                    valueH4FromRecipients = new FromRecipientsAndEmailCnt();
                    domainNameFromSmtpDict[domainName] = valueH4FromRecipients;
                }
                valueH4FromRecipients.fromRecipients.Add(fromSmtp);
                // Only positive counts are added, so a zero or negative facet value never changes
                // the ulong total, but the address is still recorded.
                if( smtpFromAndCount.Value > 0) {
                    valueH4FromRecipients.emailCount +=(ulong) smtpFromAndCount.Value;
                }
            }
            QueryLayer.RemoveFacet("EMAIL_SMTPFROM_STRING");
        }

        /// <summary>
        /// Lowercases the domain and tests StartsWith against each prefix. So "gmail.com" is
        /// excluded, but "mail.gmail.com" is not, because it starts with "mail.".
        /// </summary>
        private bool isDomainToExclude(string domainName)
        {
            if(domainsToExclude.FindIndex(x => domainName.ToLower().StartsWith(x)) != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the single non-excluded domain with the highest email count and stores its sender
        /// addresses in stats.fromSmtpListFromIndex. The comparison is strict, so on a tie the
        /// domain met first in enumeration stays. For example, counts a.com 50, gmail.com 80 and
        /// b.com 50 pick a.com. If no domain has a positive count, or every leader is excluded, the
        /// list stays as the caller set it.
        /// </summary>
        public void getFromSMTPForLicensing(LicensingStats stats)
        {
            Dictionary<string, FromRecipientsAndEmailCnt> dicDomainNameAndEmailCnt = new Dictionary<string, FromRecipientsAndEmailCnt>();
            FromRecipientsAndEmailCnt bestFromRecipientsAndEmailCnt = null;
            ulong bestEmailCount = 0;
            string bestDomainName = "";
            getFromSmtpFromIndex(dicDomainNameAndEmailCnt);
            foreach(var smtpCountdict in dicDomainNameAndEmailCnt)
            {
                ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxStatsPerSubclient:getFromSMTPForLicensing",
                        2,
                        string.Format("DomainName:{0}, EmailCount:{1}, FromRecipientCount:{2}",smtpCountdict.Key,smtpCountdict.Value.emailCount, smtpCountdict.Value.fromRecipients.Count));
                // Exclusion is checked only for a domain that would beat the current best, so
                // excluded domains below it are not logged.
                if(smtpCountdict.Value.emailCount > bestEmailCount)
                {
                    if(isDomainToExclude(smtpCountdict.Key))
                    {
                        ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxStatsPerSubclient:getFromSMTPForLicensing",
                                1,
                                string.Format("Excluded DomainName:{0}, EmailCount:{1}, FromRecipientCount:{2}, SubclientId:{3}"
                                ,smtpCountdict.Key,smtpCountdict.Value.emailCount,smtpCountdict.Value.fromRecipients.Count, stats.subclientId));
                    }
                    else
                    {
                        bestDomainName = smtpCountdict.Key;
                        bestEmailCount = smtpCountdict.Value.emailCount;
                        bestFromRecipientsAndEmailCnt = smtpCountdict.Value;
                    }
                }
            }

            if( bestFromRecipientsAndEmailCnt != null) {
                ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxStatsPerSubclient:getFromSMTPForLicensing",
                        1,
                        string.Format("Picked DomainName:{0}, EmailCount:{1}, RecipientCount:{2}, SubclientId:{3}"
                            ,bestDomainName,bestEmailCount,bestFromRecipientsAndEmailCnt.fromRecipients.Count, stats.subclientId));
                // Assigns the dictionary's list object itself in place of the list the caller
                // created.
                stats.fromSmtpListFromIndex = bestFromRecipientsAndEmailCnt.fromRecipients;
            } else {
                ExchangeIndexLogger.Logger.DebugLvl("ExchangeIdxStatsPerSubclient:getFromSMTPForLicensing",
                        1,
                        string.Format("LicensingStats for SubclientId:{0} is empty.", stats.subclientId));
            }
        }

        /// <summary>
        /// Returns the CVOWNER value of every visible, successfully content-indexed mailbox record
        /// of this application, reading the index in pages of PAGE_SIZE by offset.
        /// QueryLayer.Fields is narrowed to CVOWNER for the loop and set to null afterwards.
        /// </summary>
        public List<string> getMailboxGUIDs()
        {
            var functionName = "ExchangeIdxStatsPerSubclient:getMailboxDispNames";
            var mbxGUIDs = new List<string>();

            var queries = new List< string>();
            const uint PAGE_SIZE = 1000;
            var maxResults = PAGE_SIZE;
            uint offSet = 0;
            queries.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(), QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)DataType.MAILBOX).ToString(), QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE, QueryOperator.AND));
            queries.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE", QueryOperator.AND));
            QueryLayer.Fields = new List<string>();
            // Only mailboxGUID
            QueryLayer.Fields.Add("CVOWNER");
            do
            {
                var queryResult = (CVSearchResp)QueryLayer.Execute(QueryLayer.BuildQuery(queries, QueryOperator.AND), maxResults, offSet);
                offSet += PAGE_SIZE;
                // Last page
                if(queryResult?.searchResult?.resultItem == null
                    || queryResult.searchResult.resultItem.Count < (long)maxResults)
                {
                    maxResults = 0;
                }

                if(queryResult != null
                    && queryResult.searchResult != null
                    && queryResult.searchResult.resultItem != null
                    && queryResult.searchResult.resultItem.Count > 0)
                {
                    foreach(var res in queryResult.searchResult.resultItem)
                    {
                        mbxGUIDs.Add(res.appSpecific.eMail.owner);
                        ExchangeIndexLogger.Logger.DebugLvl(functionName, 1, "Mailbox GUID: " + res.appSpecific.eMail.owner);
                    }
                }
            }while(maxResults > 0);
            QueryLayer.Fields = null;
            return mbxGUIDs;
        }
    }
}
