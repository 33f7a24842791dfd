/*
 * Base for Exchange index retention steps that are linked into a chain. Create reads the request
 * flags and builds an optional AIP tag step, an optional Exchange retention tag step and an
 * optional basic step based on received time or deletion time. It links each step to the next
 * through setSuccessor and returns the head. Each later step carries in skipRetentionTags the tag
 * kinds handled by the steps before it, and populateSkipRetentionQueries turns those into NOT
 * clauses that exclude such items from its queries. The other members run facet and atomic-update
 * queries through QueryLayer to count visible and hidden documents per mailbox, log retention
 * results, and hide folder and mailbox documents of inactive mailboxes whose emails are all aged.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.Retention
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::com.pelvevel.biz.search;
    using databrowseMsg;
    using DM2ContentIndexingMsg;
    using DM2WebLib;

    /// <summary>
    /// ApplyRetention is the one abstract step each concrete retention supplies; apid, used in
    /// every query here, comes from the ExchangeIdxSearchCriteria base.
    /// </summary>
    public abstract class BaseExchangeRetention : ExchangeIdxSearchCriteria
    {
        /// <summary>The retention types as the steps name them (BaseExchangeRetention.AdvacnedRetentionType): the namespace's values.</summary>
        public enum AdvacnedRetentionType
        {
            NONE = Retention.AdvacnedRetentionType.NONE,
            EXCHANGE_RETENTION_TAGS = Retention.AdvacnedRetentionType.EXCHANGE_RETENTION_TAGS,
            FOLDER_BASED_RETENTION = Retention.AdvacnedRetentionType.FOLDER_BASED_RETENTION,
            AIP_RETENTION_TAGS = Retention.AdvacnedRetentionType.AIP_RETENTION_TAGS
        }

        /// <summary>
        /// Next step in the chain, set only through setSuccessor; the last step built by Create
        /// keeps null.
        /// </summary>
        protected BaseExchangeRetention successor;

        public abstract void ApplyRetention(AppMsg.CVExchangeIndexItemReq req);
        /// <summary>
        /// Protected and not assigned in this class; getRetentionNameForLogging prefers
        /// advancedRetentionType whenever it is not NONE and otherwise names retentionType.
        /// </summary>
        protected IdaMsg.ExchangeRetentionType retentionType;
        protected AdvacnedRetentionType advancedRetentionType;

        /// <summary>
        /// Tag kinds already handled by earlier steps in the chain, combined with bitwise OR; NONE,
        /// set by the constructor, means nothing is excluded.
        /// </summary>
        public AdvacnedRetentionType skipRetentionTags { get; set; }
        public int recoveryPoint { get; set; }
        public DateTime recoveryTime { get; set; }

        /// <summary>
        /// Reference time for retention: recoveryTime when recoveryPoint is above 0, otherwise the
        /// current UTC time. recoveryTime is ignored while recoveryPoint is 0, so the two must be
        /// set together.
        /// </summary>
        protected DateTime retentionBaseTime
        {
            get
            {
                if(recoveryPoint > 0)
                {                    
                    return recoveryTime;
                }

                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Replaces any earlier successor; Create calls it at most once on each step.
        /// </summary>
        public void setSuccessor(BaseExchangeRetention inSuccessor)
        {
            successor = inSuccessor;
        }

        /// <summary>
        /// Every step starts with no excluded tags and no recovery point, so retentionBaseTime is
        /// the current UTC time until recoveryPoint is set.
        /// </summary>
        public BaseExchangeRetention(int apid, List<DM2ContentIndexingMsg.CIServer> listOfCIServer)
            :base(apid, listOfCIServer, false)
        {
            skipRetentionTags = AdvacnedRetentionType.NONE;
            recoveryPoint = 0;
        }

        /// <summary>
        /// Returns null when neither tag flag is set and the basic step is either skipped or the
        /// operation type is neither retention nor deletion; callers must handle that.
        /// </summary>
        public static BaseExchangeRetention Create(AppMsg.CVExchangeIndexItemReq req, List<DM2ContentIndexingMsg.CIServer> ciServers)

        {
            string functionName = "ExchIdxRetention::Create";

            // The client name only feeds the log line; a request without an Exchange client is
            // still served.
            if (req.isexchangeClientSet && req.exchangeClient.isclientNameSet && req.exchangeClient.clientName.Length > 0)
            {
                ExchangeIndexLogger.Logger.DebugLvl(functionName, 2, "Recevied Exchange Index retention operation request for client{0}"
                            , req.exchangeClient.clientName);
            }
            else
            {
                ExchangeIndexLogger.Logger.DebugLvl(functionName, 2, "Recevied Exchange Index retention operation request");
            }

            // Accumulates the tag kinds of the steps created so far; each new step copies the
            // value before its own kind is added.
            AdvacnedRetentionType inskipRetentionTags = AdvacnedRetentionType.NONE;
            BaseExchangeRetention createdRetention = null, retentionWithAIPTag = null, retentionWithExchTag = null;
            bool skipBasicRetention = false;
            
            if (req.isskipBasicRetentionSet && req.skipBasicRetention)
                skipBasicRetention = true;
            if (req.isisAIPTagBasedRetentionSet && req.isAIPTagBasedRetention)
            {
                retentionWithAIPTag = new ExchangeRetentionWithAIPTag(req.appId.subclientId, ciServers);
                inskipRetentionTags |= AdvacnedRetentionType.AIP_RETENTION_TAGS;
            }
                
            if (req.isisRetentionTagBasedRetentionSet && req.isRetentionTagBasedRetention)
            {
                retentionWithExchTag = new ExchangeRetentionWithRetentionTag(req.appId.subclientId, ciServers);
                // The Exchange tag step copies the flags before EXCHANGE_RETENTION_TAGS is added,
                // so it excludes AIP-tagged items only when the AIP step exists.
                retentionWithExchTag.skipRetentionTags = inskipRetentionTags;
                if (retentionWithAIPTag!= null)
                    retentionWithAIPTag.setSuccessor(retentionWithExchTag);
                inskipRetentionTags |= AdvacnedRetentionType.EXCHANGE_RETENTION_TAGS;
            }

            // When the AIP step exists it heads the chain; otherwise the head is the Exchange tag
            // step, or null.
            createdRetention = retentionWithAIPTag == null? retentionWithExchTag : retentionWithAIPTag;

            // Example with both tag flags and CV_EXCH_RETENTION: the AIP step (skips nothing)
            // leads to the Exchange tag step (skips AIP tags), which leads to the received-time
            // step (skips both).
            if (!skipBasicRetention)
            {
                // retentionOpType is cast to the IdaMsg retention type; any value other than the
                // two cases below adds no basic step.
                switch ((IdaMsg.ExchangeRetentionType)req.retentionOpType)
                {
                    case IdaMsg.ExchangeRetentionType.CV_EXCH_RETENTION:
                        
                        // When tag steps exist, the basic step goes behind them and receives all
                        // accumulated flags; when it is alone, it becomes the head and its
                        // skipRetentionTags stays NONE.
                        if (createdRetention != null)
                        {
                            ExchangeRetentionWithReceivedTime retention = new ExchangeRetentionWithReceivedTime(req.appId.subclientId, ciServers);
                            retention.skipRetentionTags = inskipRetentionTags;
                            // The basic step is attached to the tail of the chain, after the
                            // Exchange tag step when it exists.
                            (retentionWithExchTag ?? createdRetention).setSuccessor(retention);
                        }
                        else
                        {
                            createdRetention = new ExchangeRetentionWithReceivedTime(req.appId.subclientId, ciServers);
                        }
                        
                        break;
                    case IdaMsg.ExchangeRetentionType.CV_EXCH_DELETION:
                        // Same placement as the retention case, with a step based on message
                        // deletion time.
                        if (createdRetention != null)
                        {
                            ExchangeRetentionWithMsgDeletionTime retention = new ExchangeRetentionWithMsgDeletionTime(req.appId.subclientId, ciServers);
                            retention.skipRetentionTags = inskipRetentionTags;
                            (retentionWithExchTag ?? createdRetention).setSuccessor(retention);
                        }
                        else
                        {
                            createdRetention = new ExchangeRetentionWithMsgDeletionTime(req.appId.subclientId, ciServers);
                        }
                            break;
                    default:
                        break;
                }
            }
            return createdRetention;
        }

        /// <summary>
        /// Logs a line before or after a retention pass; at log level 3 or higher it also refreshes
        /// per-mailbox facet counts in mbxRetentionMap. The masked count logged after the pass is
        /// agedCountAfter minus agedCountBefore, so a before call with agedItems must run first for
        /// that number to hold; for example, 4 hidden before and 10 after logs 6 masked.
        /// </summary>
        public void LogRetentionInfo(List<string> mbxGUIDLst, Dictionary<string, MbxValidAndAgedCnt> mbxRetentionMap
                    , bool validItems, bool agedItems, bool before, long updatedCount, string tagName="")
        {             
            string functionName = "ExchIdxRetention::Retention Info";
            if (before)
            {
                ExchangeIndexLogger.Logger.DebugLvl(functionName, 2, "Applying retentionType:{0} for appId:{1}, mailboxes:{2}",
                        getRetentionNameForLogging(), apid, string.Join(",", mbxGUIDLst));
            }
            else
            {
                // Passes that updated items log at level 1, passes that updated none at level 2.
                ExchangeIndexLogger.Logger.DebugLvl(functionName, (updatedCount > 0 ? 1 : 2), "After applying retentionType:{0} for appId:{1}, mailboxes:{2}, count:{3}, {4}",
                    getRetentionNameForLogging(), apid, string.Join(",", mbxGUIDLst), updatedCount, (tagName == ""? "" : "TagName: " + tagName));
            }

            if (ExchangeIndexLogger.Logger.GetLogLevel() >= 3)
            {
                if (validItems)
                {
                    fetchMbxNames(mbxGUIDLst, mbxRetentionMap, true, before);
                }

                if (agedItems)
                {
                    fetchMbxNames(mbxGUIDLst, mbxRetentionMap, false, before);
                }

                if (!before)
                {
                    foreach (var map in mbxRetentionMap)
                    {
                        ExchangeIndexLogger.Logger.DebugLvl(functionName, 2, string.Format("AppId{0}, MailboxName:{1}, ValidCount:{2}, Total Messages Masked:{3}, Count Before:{4}, Count After:{5}"
                                , apid, map.Key, map.Value.validCount, (map.Value.agedCountAfter - map.Value.agedCountBefore), map.Value.agedCountBefore, map.Value.agedCountAfter));
                    }
                }
            }
        }

        /// <summary>
        /// Counts email documents per custodian for the given mailboxes, visible ones when
        /// validItems is true and hidden ones otherwise, and stores each count in mbxRetentionMap
        /// under the custodian facet value. Hidden counts go into agedCountBefore or agedCountAfter
        /// depending on before.
        /// </summary>
        private void fetchMbxNames(List<string> mbxGUIDLst, Dictionary<string, MbxValidAndAgedCnt> mbxRetentionMap
                    , bool validItems, bool before)
        {
            List<string> mbxGUIDOwnerQry = new List<string>();
            List<string> filterByVisibilityLst = new List<string>();
            List<string> finalQueryLst = new List<string>();


            foreach (var mbx in mbxGUIDLst)
            {
                filterByVisibilityLst.Clear();
                filterByVisibilityLst.Add(QueryLayer.BuildQuery("OWNER", mbx,
                    Pelvevel.InfoRetrieval.QueryOperator.OR, false, false));

                if (validItems)
                {
                    filterByVisibilityLst.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE",
                        Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                } else
                {
                    filterByVisibilityLst.Add(QueryLayer.BuildQuery("IS_VISIBLE", "FALSE",
                        Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
                }

                mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery(filterByVisibilityLst, Pelvevel.InfoRetrieval.QueryOperator.AND));
            }
            
            finalQueryLst.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(), Pelvevel.InfoRetrieval.QueryOperator.AND,
                    false, false));
            // Each mailbox adds one clause, OWNER equal to its guid AND the wanted IS_VISIBLE
            // value; these clauses are ORed together and then ANDed with the app id and the email
            // data type.
            finalQueryLst.Add(QueryLayer.BuildQuery(mbxGUIDOwnerQry, Pelvevel.InfoRetrieval.QueryOperator.OR));
            finalQueryLst.Add(QueryLayer.BuildQuery("DATA_TYPE", ((int)IdaMsg.ExchangeDataType.CV_EXCH_EMAIL).ToString(),
                        Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));

            StringParameter custodiansInfo = new StringParameter();
            custodiansInfo.name = string.Empty;
            custodiansInfo.count = 0;
            // The CUSTODIAN facet is added on QueryLayer so Execute returns document counts
            // grouped by custodian; it is removed at the end so later queries do not carry it.
            QueryLayer.AddFacet("CUSTODIAN", custodiansInfo);

            var temp = QueryLayer.Execute(SearchType.FACET, QueryLayer.BuildQuery(finalQueryLst, Pelvevel.InfoRetrieval.QueryOperator.AND));
            
            foreach (KeyValuePair<string, int> docCount in temp)
            {
                MbxValidAndAgedCnt output;
                // TryGetValue leaves output at its default for a custodian not yet in the map, and
                // the write-back below then adds that entry; for an existing entry only the one
                // count chosen here is replaced.
                mbxRetentionMap.TryGetValue(docCount.Key, out output);
                   
                if (validItems)
                {
                    output.validCount = docCount.Value; 
                }
                else
                {
                    if (before)
                    {
                        output.agedCountBefore = docCount.Value;
                    }
                    else
                    {
                        output.agedCountAfter = docCount.Value;
                    }
                }

                mbxRetentionMap[docCount.Key] = output;
            }
            
            QueryLayer.RemoveFacet("CUSTODIAN");
        }


        private string getRetentionNameForLogging()
        {
            if(this.advancedRetentionType != AdvacnedRetentionType.NONE)
            {
                return this.advancedRetentionType.ToString();
            }

            return this.retentionType.ToString();
        }

        /// <summary>
        /// Adds one NOT clause for each tag kind whose bits are set in skipRetentionTags, excluding
        /// items with any value in EXCH_RETENTION_TAGS or EXCH_AZURE_RETENTION_TAGS; with NONE the
        /// list is left as it is.
        /// </summary>
        public void populateSkipRetentionQueries (List<string> queries)
        {
            if (!(this.skipRetentionTags & AdvacnedRetentionType.EXCHANGE_RETENTION_TAGS).Equals(AdvacnedRetentionType.NONE))
            {
                queries.Add(QueryLayer.BuildQuery("EXCH_RETENTION_TAGS", "*",
                    Pelvevel.InfoRetrieval.QueryOperator.NOT, false, false));
            }
            if (!(this.skipRetentionTags & AdvacnedRetentionType.AIP_RETENTION_TAGS).Equals(AdvacnedRetentionType.NONE))
            {
                queries.Add(QueryLayer.BuildQuery("EXCH_AZURE_RETENTION_TAGS", "*",
                    Pelvevel.InfoRetrieval.QueryOperator.NOT, false, false));
            }
        }


        /// <summary>
        /// Counts one mailbox's documents of the given type for this app id by faceting on
        /// IS_VISIBLE: the TRUE bucket gives the valid count, FALSE the aged count, and totalCount
        /// is their sum. Only EMAIL and MAILBOX add a data type; for any other type the DATA_TYPE
        /// clause is built from an empty list.
        /// </summary>
        public MailboxCount fetchMailboxCount(string mbxGUID, DocumentType type)
        {
            string functionName = "ExchIdxRetention::fetchMailboxCount";

            MailboxCount mbxMail = new MailboxCount();
            mbxMail.totalCount = mbxMail.validCount = mbxMail.agedCount = 0;
            List<string> mbxGUIDOwnerQry = new List<string>();
            List<int> dataTypeList = new List<int>();
            List<string> filterByVisibilityLst = new List<string>();
            List<string> finalQueryLst = new List<string>();
                                                            
            if (type.Equals(DocumentType.EMAIL))
            {
                dataTypeList.Add((int)IdaMsg.ExchangeDataType.CV_EXCH_EMAIL);
            } else if(type.Equals(DocumentType.MAILBOX))
            {
                dataTypeList.Add((int)IdaMsg.ExchangeDataType.CV_EXCH_MAILBOX);
            }

            mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery("CVOWNER", mbxGUID,
                Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery("DATA_TYPE", 
                dataTypeList.Select((int dataType) => dataType.ToString()).ToList(), 
                Pelvevel.InfoRetrieval.QueryOperator.OR, false, false));
            mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(),
                Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));

            string finalmbxGUIDOwnerQry = QueryLayer.BuildQuery(mbxGUIDOwnerQry, Pelvevel.InfoRetrieval.QueryOperator.AND);

            StringParameter facetFilter = new StringParameter();
            facetFilter.name = string.Empty;
            facetFilter.count = -1;
            QueryLayer.AddFacet("IS_VISIBLE", facetFilter);

            // Facet keys are compared in lower case, so TRUE and true both count; any other key is
            // ignored.
            foreach (KeyValuePair<string, int> docCount in QueryLayer.Execute(SearchType.FACET, finalmbxGUIDOwnerQry))
            {
                if (docCount.Key.ToLower() == "true")
                {
                    mbxMail.validCount = docCount.Value;
                }
                else if (docCount.Key.ToLower() == "false")
                {
                    mbxMail.agedCount = docCount.Value;
                }
            }

            mbxMail.totalCount = mbxMail.validCount + mbxMail.agedCount;
            QueryLayer.RemoveFacet("IS_VISIBLE");
            ExchangeIndexLogger.Logger.DebugLvl(functionName, 2, string.Format("AppId{0}, MailboxGUID:{1}, Valid:{2}, Valid:{3}."
                                    , apid, mbxGUID, mbxMail.validCount, mbxMail.agedCount));
            return mbxMail;
        }

        /// <summary>
        /// True only when the mailbox has hidden emails and no visible ones; for example, 0 valid
        /// and 5 aged gives true, while 0 and 0 (no emails) gives false.
        /// </summary>
        public bool isMbxWithOnlyAgedEmails(string mbxGUID)
        {
            MailboxCount mbxMail = fetchMailboxCount(mbxGUID, DocumentType.EMAIL);

            if (mbxMail.validCount == 0 && mbxMail.agedCount > 0)
                return true;
            return false;     
        }

        /// <summary>
        /// Same test on the mailbox document itself, so a mailbox whose own document is hidden and
        /// not visible reads as aged.
        /// </summary>
        public bool isMbxAged(string mbxGUID)
        {
            MailboxCount mbxMail = fetchMailboxCount(mbxGUID, DocumentType.MAILBOX);

            if (mbxMail.validCount == 0 && mbxMail.agedCount > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Hides the still-visible folder and mailbox documents of one mailbox with an atomic
        /// update that sets IS_VISIBLE to FALSE and stamps EXCH_EXPIRED_TIME with DateTime.Now;
        /// email documents are not part of this update. The update is sent through
        /// SubmitUpdateQueryInBatches.
        /// </summary>
        public void ageFoldersAndMbxDocs(string mbxGUID)
        {
            List<string> mbxGUIDOwnerQry = new List<string>();
            List<int> dataTypeList = new List<int>();
            List<string> finalReplaceAtomicValue = new List<string>();
            List<string> aggregatedReplaceAtomicValue = new List<string>();
            
            dataTypeList.Add((int)IdaMsg.ExchangeDataType.CV_EXCH_FOLDER);
            dataTypeList.Add((int)IdaMsg.ExchangeDataType.CV_EXCH_MAILBOX);

            mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery("CVOWNER", mbxGUID,
                Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE",
                Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));
            mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery("DATA_TYPE",
                dataTypeList.Select((int dataType) => dataType.ToString()).ToList(),
                Pelvevel.InfoRetrieval.QueryOperator.OR, false, false));
            mbxGUIDOwnerQry.Add(QueryLayer.BuildQuery("APPID", this.apid.ToString(),
                Pelvevel.InfoRetrieval.QueryOperator.AND, false, false));

            string finalmbxGUIDOwnerQry = QueryLayer.BuildQuery(mbxGUIDOwnerQry, Pelvevel.InfoRetrieval.QueryOperator.AND);
            
            finalReplaceAtomicValue.Add(QueryLayer.BuildAtomicUpdateQuery("IS_VISIBLE", "FALSE", string.Empty,false));
            finalReplaceAtomicValue.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_EXPIRED_TIME", Pelvevel.Utils.Helpers.DateTimeToUnixTimeAsString(DateTime.Now), string.Empty, false));

            aggregatedReplaceAtomicValue.Add(QueryLayer.BuildAtomicUpdateQuery(finalReplaceAtomicValue, finalmbxGUIDOwnerQry, false, true));
            
            string aggregatedReplaceAtomicValueFinalQueryStr = QueryLayer.BuildFinalAtomicUpdateQuery(aggregatedReplaceAtomicValue);

            SubmitUpdateQueryInBatches(aggregatedReplaceAtomicValueFinalQueryStr, false);
        }

        /// <summary>
        /// For each inactive mailbox, the order of checks matters. An already aged mailbox document
        /// is only logged, so it is not hidden again. Otherwise folders and the mailbox document
        /// are hidden only when every email is already aged. Mailboxes with any visible email are
        /// left alone, and an empty list returns at once.
        /// </summary>
        public void handleRetentionForInActiveMailbox(List<string> inActiveMbxs)
        {
            string functionName = "ExchIdxRetention::handleRetentionForInActiveMailbox";
            
            if (inActiveMbxs.Count == 0) return;

            foreach (string mbxGUID in inActiveMbxs)
            {
                if (isMbxAged(mbxGUID))
                {
                    ExchangeIndexLogger.Logger.DebugLvl(functionName, 2, string.Format("AppId{0}, MailboxGUID:{1} is inActive mailbox and already aged.", apid, mbxGUID));
                } else if (isMbxWithOnlyAgedEmails(mbxGUID))
                {
                    ageFoldersAndMbxDocs(mbxGUID);
                }
            }
        }
    }
}
