/*
 * Builds per-client listings of e-discovery data sources, and a list of archiving clients, from
 * database results enriched with index, search and plan lookups. ProcessNodes reads one row per
 * data source, groups the rows by client name, then fills each group in nested parallel loops:
 * optional subclient details, document counts and plan names. Plan names come through
 * GetPlanDetails, which raises the GetPlanDetail event and is cached per call. After the parallel
 * pass, the prepared children are copied into the result in row order. GetArchivingClients decodes
 * an XML client list and adds index server, document count and jobs for entries that have a data
 * source.
 */
using System;
using com.pelvevel.biz.legacy;
using DM2WebDB;
using AppMsg;
using CvEntitiesMsg;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using com.pelvevel.biz.sea;
using ApiMsg;
using com.pelvevel.biz.sea.DCubeDataContract;
using com.pelvevel.biz.common;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Data;
using NameValueMap = DM2ContentIndexingMsg.NameValueMap;
using NameValueMaps = DM2ContentIndexingMsg.NameValueMaps;

namespace com.pelvevel.biz.Ediscovery
{
    /// <summary>
    /// Per-user helper whose user and locale IDs, fixed at construction, feed the database query,
    /// the plan event, the federated search and the job list.
    /// </summary>
    public class EDiscoveryArchiveClients
    {
        #region Constants
        /// <summary>
        /// These names serve two roles: some are column names read from the query's DataTable, and
        /// all are used as keys in the name-value lists or subclient JSON sent back to callers.
        /// </summary>
        public const String SUBCLIENTID = "subclientid";
        public const String SUBCLIENTNAME = "subclientName";
        public const String CLIENTNAME = "clientName";
        public const String NETHOSTNAME = "nethostName";
        public const String PLANID = "planId";
        public const String DOCUMENTCOUNT = "documentCount";
        public const String PLANNAME = "planName";
        public const String DATASOURCENAME = "datasourceName";
        public const String DATASOURCEDISPLAYNAME = "datasourceDisplayName";
        public const String SUBCLIENTPATH = "subclientPath";
        public const String SUBCLIENTDETAILS = "subclientDetails";
        public const String CRAWLTYPE = "crawltype";
        public const string DATASOURCETYPE = "datasourceType";
        #endregion

        /// <summary>
        /// Handlers are expected to fill PlanResponse or PlanError on the args. GetPlanDetails
        /// reads nothing else, so plan names appear in ProcessNodes output only when a subscriber
        /// supplies them.
        /// </summary>
        public event GetPlanDetailEventHandler GetPlanDetail;
        public int UserId { get; private set; }
        public int LocaleId { get; private set; }

        /// <summary>
        /// Created in the constructor with the same user and locale. It answers the facet and
        /// document-count queries and data source lookups.
        /// </summary>
        private Ediscovery.EdiscoveryHelper edisc;

        /// <summary>
        /// Limit applied separately to the outer per-client loop and the inner per-data-source loop
        /// in ProcessNodes. It is never below 4: a 2-core machine gets 4 and a 16-core machine gets
        /// 16.
        /// </summary>
        private static int _maxParallelism { get; } = Math.Max(4, Environment.ProcessorCount);
        public EDiscoveryArchiveClients(int userId, int localeId)
        {
            UserId = userId;
            LocaleId = localeId;
            this.edisc = new EdiscoveryHelper(userId, localeId);
        }


        /// <summary>
        /// Asks subscribers for a file-system plan with all property levels. It returns null when a
        /// handler reports a nonzero errorCode or when anything throws (the exception is logged).
        /// It is called from inside ProcessNodes' parallel loops, so handlers may run on several
        /// threads at once.
        /// </summary>
        public ApiMsg.PlanInfo GetPlanDetails(int planId)
        {
            string methodName = "EDiscoveryArchiveClients:GetPlanDetails";
            ApiMsg.GenericResp errResp = new ApiMsg.GenericResp();
            ApiMsg.PlanInfo planInfo = null;

            try
            {
                PlanEventArgs eventArgs = new PlanEventArgs(this.UserId, this.LocaleId, planId,
                                                              ApiMsg.PlanClass.File_System_Plan, ApiMsg.PlanType.NONE, ApiMsg.PlanSubtype.NONE, AppMsg.ListPropertyLevels.all);

                // With no subscriber, no handler runs and the result is read from the unfilled
                // args.
                if (GetPlanDetail != null)
                    GetPlanDetail(this, eventArgs);

                // A PlanError whose errorCode is 0 counts as success, so the response is still
                // used.
                if (eventArgs.PlanError != null && eventArgs.PlanError.errorCode != 0)
                {
                    LogUtil.getLogger().DebugLvl(methodName, 1, "Unable to get plan details: error: " + errResp.errorMessage);
                }
                else
                {
                    planInfo = eventArgs.PlanResponse;
                }
            }
            catch (Exception e)
            {
                LogUtil.getLogger().logException(methodName, e);
            }

            return planInfo;
        }

        /// <summary>
        /// Individual information about data sources in FSO Client.
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="details"></param>
        /// <param name="includeDocCount"></param>
        /// <param name="datasourceType"></param>
        /// <param name="clientGroup"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <param name="clientNameFilter"></param>
        /// <param name="clientGroupFilter"></param>
        /// <param name="dsDisplayNameFilter"></param>
        /// <param name="planNameFilter"></param>
        /// <param name="crawlType"></param>
        /// <param name="sortBy"></param>
        /// <param name="sortDir"></param>
        /// <returns></returns>
        public EDiscoveryNodeInfoList ProcessNodes(int clientId, bool details, int includeDocCount, string datasourceType = "", int clientGroup = 0, int offset = 0, int limit = 0,
            string clientNameFilter = "", int clientGroupFilter=0, string dsDisplayNameFilter = "", string planNameFilter = "", string crawlType = "", int sortBy = 0, int sortDir = 0)
        {
			// Flow: normalize the type filter, run one paged query, group rows per client, fill
			// every child in parallel, then assemble the groups sequentially.
			var logger = LogUtil.getLogger();
            EDiscoveryNodeInfoList nodeInfoList = new EDiscoveryNodeInfoList() { nodeList = new List<EDiscoveryNodeInfo>() };
            System.Data.DataTable ds = null;
            int cnt = 0, totalDsCount = 0;
            // Keeps only entries that parse as SEDSType and rewrites them as enum names. For
            // example, "abc,SEA_DATA_SOURCE" becomes "SEA_DATA_SOURCE". Matching is
            // case-sensitive. Numeric entries also parse, so they come out as a member name or as
            // the number itself. If every entry is dropped, an empty filter is passed on.
            if (!string.IsNullOrEmpty(datasourceType))
            {
                List<string> dType = datasourceType.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                dType = dType.Where(s => Enum.TryParse(s, out SEDSType sType)).Select(p => ((SEDSType)Enum.Parse(typeof(SEDSType), p)).ToString()).ToList<string>();
                datasourceType = string.Join(",", dType);
            }
            // The query also fills cnt and totalDsCount through ref parameters. These totals are
            // copied to the result even when it returns no rows.
            using (new TimerLog(logger, "EDiscoveryArchiveClients:ProcessNodes", 2, "Fetch FSO client info "))
                ds = (new dmQuery()).EDiscoveryGetNodes(clientId, clientGroup, this.UserId, ref cnt, ref totalDsCount, offset, limit, clientNameFilter, clientGroupFilter,
                    datasourceType, dsDisplayNameFilter, planNameFilter, crawlType, sortBy, sortDir);
            nodeInfoList.totalClientCount = cnt;
            nodeInfoList.totalDsCount = totalDsCount;
            // A null or empty table yields a list with only the two totals and an empty nodeList.
            if (ds?.Rows != null && ds.Rows.Count > 0)
            {
                // Groups rows by client name with the default case-sensitive comparer. A row whose
                // client name is null falls into the empty-string group. The output node and one
                // output child per row are allocated here, so the parallel bodies only fill
                // objects and never add to shared lists.
                Dictionary<string, SummaryInfo> resultFromDb = new Dictionary<string, SummaryInfo>();

                foreach (System.Data.DataRow r in ds.Rows)
                {
                    // Null column values become 0 or an empty string. Later ToString calls on
                    // subClientName and directoryPath therefore never see null, and crawlType
                    // defaults to 0.
                    var item = new EDiscoveryNode
                    {
                        clientId = r.Field<int?>("clientId").GetValueOrDefault(),
                        clientName = r.Field<string>(CLIENTNAME) ?? string.Empty,
                        clientDisplayName = r.Field<string>("clientDisplayName") ?? string.Empty,
                        nethostName = r.Field<string>(NETHOSTNAME) ?? string.Empty,
                        datasourceId = r.Field<int?>("datasourceId").GetValueOrDefault(),
                        subClientId = r.Field<int?>("subClientId").GetValueOrDefault(),
                        subClientName = r.Field<string>("subClientName") ?? string.Empty,
                        directoryPath = r.Field<string>("includeDirectoryPath") ?? string.Empty,
                        datasourceName = r.Field<string>(DATASOURCENAME) ?? string.Empty,
                        dsDisplayName = r.Field<string>("dsDisplayName") ?? string.Empty,
                        datasourceType = r.Field<string>(DATASOURCETYPE) ?? string.Empty,
                        crawlType = r.Field<int?>("crawlType").GetValueOrDefault()
                    };

                    // The first row seen for a client creates its group; later rows only append to
                    // it.
                    if (!resultFromDb.ContainsKey(item.clientName))
                    {
                        resultFromDb.Add(item.clientName,
                            new SummaryInfo()
                            {
                                FinalNode = new EDiscoveryNodeInfo()
                                {
                                    childs = new List<EDiscoveryChildInfo>(),
                                    customProperties = new NameValueMaps() { nameValues = new List<NameValueMap>() }
                                },
                                ProcessingNodes = new List<PairNode>()
                            });
                    }

                    resultFromDb[item.clientName].ProcessingNodes.Add(new PairNode()
                    {
                        FinalChild = new EDiscoveryChildInfo() { customProperties = new NameValueMaps() { nameValues = new List<NameValueMap>() } },
                        RawNode = item
                    });
                }



                logger.DebugLvl("EDiscoveryArchiveClients:ProcessNodes", 10, "Start processing each item");

                // Yields "DocumentType:1", the filter used for both the ApplicationId facet and
                // the document counts below.
                string query = string.Format("{0}:{1}", "DocumentType", 1);
                // Holds the plan fetched for each plan ID during this call and is shared by all
                // parallel bodies, so a plan used by many data sources is looked up from the cache
                // after its first fetch.
                ConcurrentDictionary<int, ApiMsg.PlanInfo> planDic = new ConcurrentDictionary<int, ApiMsg.PlanInfo>();
                // One body per client; each body writes only into its own group's objects.
                Parallel.ForEach(resultFromDb, new ParallelOptions { MaxDegreeOfParallelism = _maxParallelism }, item =>
                {
                    EDiscoveryNodeInfo nodeInfo = item.Value.FinalNode;

                    List<EDiscoveryNode> dataList = item.Value.ProcessingNodes.Select(p => p.RawNode).ToList();

                    // Display name and host come from the group's first row. The client ID and the
                    // host property are filled after the inner loop.
                    nodeInfo.clientEntity = new CvEntitiesMsg.ClientEntity() { clientName = item.Key, displayName = dataList[0].clientDisplayName, hostName = dataList[0].nethostName };

                    // Set inside the inner loop while still unset and written to the node after
                    // that loop returns. Parallel.ForEach blocks until all bodies finish.
                    int clientid = -1;
                    string hostName = string.Empty;
                    // One body per data-source row, each filling only its own preallocated child.
                    Parallel.ForEach(item.Value.ProcessingNodes, new ParallelOptions { MaxDegreeOfParallelism = _maxParallelism }, item2 =>
                    {
                        String subclientId = "";
                        String subclientName = "";
                        String subclientPath = "";
                        int subclientIdTemp = item2.RawNode.subClientId;

                        if (clientid == -1) clientid = item2.RawNode.clientId;
                        if (string.IsNullOrWhiteSpace(hostName)) hostName = item2.RawNode.nethostName;

                        EDiscoveryChildInfo childInfo = item2.FinalChild;
                        // Set for every row, whether or not details are requested.
                        childInfo.dsEntity = new CvEntitiesMsg.SEADataSourceEntity() { seaDataSourceId = item2.RawNode.datasourceId };

                        // Without details, a child gets only the four base properties added at the
                        // end of this body.
                        if (details)
                        {
                            // get sub client against dataSource Id
                            if (item2.RawNode.datasourceType == SEDSType.SEA_DATA_SOURCE.ToString())
                            {
                                // The stored crawl type is parsed back into DCubeCrawlType through
                                // its string form. A numeric string always parses, even when it
                                // matches no member. For folder crawls, the subclients are found
                                // from the ApplicationId values indexed in the data source.
                                if ((DCubeCrawlType)Enum.Parse(typeof(DCubeCrawlType), item2.RawNode.crawlType.ToString()) == DCubeCrawlType.FOLDERS)
                                {
                                    // List of out app client ids
                                    Dictionary<string, int> appIdList = null;
                                    // A null facet result becomes an empty map. The child then
                                    // gets no subclient details, and its ID, name and path strings
                                    // stay empty.
                                    using (new TimerLog(logger, "EDiscoveryArchiveClients:ProcessNodes", 2, "Get facet "))
                                        appIdList = this.edisc.GetFacetForField(item2.RawNode.datasourceId, "ApplicationId", query) ?? new Dictionary<string, int>();

                                    // Each facet key is a subclient ID. A key that is not an
                                    // integer makes Convert.ToInt32 throw, and nothing in
                                    // ProcessNodes catches it, so it reaches the caller through
                                    // the parallel loop.
                                    foreach (KeyValuePair<string, int> valuePair in appIdList)
                                    {
                                        JObject subclient = new JObject();
                                        string name = "";
                                        int id = Convert.ToInt32(valuePair.Key);
                                        if (subclientIdTemp == 0)
                                        {
                                            subclientIdTemp = id;
                                        }
                                        // Builds comma-joined lists with a trailing comma that is
                                        // trimmed later. Keys "12" and "15" give "12,15,", which
                                        // becomes "12,15". Each subclient also gets its own
                                        // SUBCLIENTDETAILS JSON entry, such as
                                        // {"subclientid":"12","subclientName":...,"subclientPath":[...]}.
                                        subclientId = subclientId + valuePair.Key + ',';
                                        subclient.Add(new JProperty(SUBCLIENTID, valuePair.Key));

                                        name = new dmClient().GetSubClientNameById(id);

                                        subclientName = subclientName + name + ',';
                                        subclient.Add(new JProperty(SUBCLIENTNAME, name));

                                        JArray path = new JArray();
                                        // Every content path of every subclient is appended to one
                                        // flat string, so the child's path mixes paths from all
                                        // its subclients.
                                        foreach (string s in new dmClient().GetSubClientContentById(id, 1))
                                        {
                                            path.Add(s);
                                            subclientPath = subclientPath + s + ',';
                                        }
                                        subclient.Add(new JProperty(SUBCLIENTPATH, path));
                                        childInfo.customProperties.nameValues.Add(new NameValueMap { name = SUBCLIENTDETAILS, value = subclient.ToString() });

                                    }

                                    // Only one trailing comma is removed from each list, and only
                                    // when the list is non-empty.
                                    if (!String.IsNullOrEmpty(subclientId) && subclientId[subclientId.Length - 1] == ',')
                                    {
                                        subclientId = subclientId.Substring(0, subclientId.Length - 1);
                                    }
                                    if (!String.IsNullOrEmpty(subclientName) && subclientName[subclientName.Length - 1] == ',')
                                    {
                                        subclientName = subclientName.Substring(0, subclientName.Length - 1);
                                    }
                                    if (!String.IsNullOrEmpty(subclientPath) && subclientPath[subclientPath.Length - 1] == ',')
                                    {
                                        subclientPath = subclientPath.Substring(0, subclientPath.Length - 1);
                                    }
                                }
                                else
                                {
                                    // Other crawl types take the single subclient and include path
                                    // straight from the row.
                                    subclientId = item2.RawNode.subClientId.ToString();
                                    subclientName = item2.RawNode.subClientName.ToString();
                                    subclientPath = item2.RawNode.directoryPath.ToString();
                                }
                            }
                            else
                            {
                                // Get the path info
                                subclientId = item2.RawNode.subClientId.ToString();
                                subclientName = item2.RawNode.subClientName.ToString();
                                subclientPath = item2.RawNode.directoryPath.ToString();
                            }

                            // Holds the joined path string: the flattened subclient paths for
                            // folder crawls, or the row's include path otherwise.
                            childInfo.path = subclientPath;
                            // Any nonzero includeDocCount adds exactly one DOCUMENTCOUNT entry to
                            // the child, whichever branch runs below.
                            if (includeDocCount != 0)
                            {
                                //Handling case for dynamic plan where we need to run search query to fetch document count
                                if (item2.RawNode.crawlType == (int)DCubeCrawlType.USERSGROUP_ORG)
                                {
                                    DynamicEntityInfo dynamicEntityInfo = new DynamicEntityInfo();
                                    string requestString = "wt=json";
                                    dynamicEntityInfo.handlerName = "default";
                                    dynamicEntityInfo.entityIds = clientId.ToString();
                                    if (clientGroup == 0)
                                    {
                                        dynamicEntityInfo.entityType = (int)SupportedDynamicEntityTypes.FSO_CLIENT;
                                        requestString += string.Format("&q=data_source:{0}", item2.RawNode.datasourceId);
                                    }
                                    else
                                    {
                                        dynamicEntityInfo.entityType = (int)SupportedDynamicEntityTypes.FSO_CLIENTGROUP;
                                    }
                                    // The search object must be initialized with the entity info
                                    // before PerformSearch is called.
                                    DCubeSearch.BaseSearch baseSearch = new DCubeSearch().getInstance(DCubeSearch.DCubeSearchType.DynamicFederated);
                                    string result = string.Empty;
									DM2ContentIndexingMsg.Error err = null;
                                    using (new TimerLog(logger, "EDiscoveryArchiveClients:ProcessNodes", 2, "Perform search"))
									{
										baseSearch.init(dynamicEntityInfo);
										err = baseSearch.PerformSearch(UserId, 0, null, requestString, null, ref result);
									}

                                    // A null error or errorCode 0 counts as success. An empty
                                    // reply or an error is logged, and the count is recorded as
                                    // "0".
                                    if (err == null || err.errorCode == 0)
                                    {
                                        if (!string.IsNullOrWhiteSpace(result))
                                        {
                                            long totalDocCount = 0;
                                            EdiscoveryQueryBuilder ediQueryBuilder = new EdiscoveryQueryBuilder();
                                            // Extracts the total hit count from the JSON reply;
                                            // that total becomes the child's document count.
                                            ediQueryBuilder.ParseResponse(result, out totalDocCount);
                                            childInfo.customProperties.nameValues.Add(new NameValueMap { name = DOCUMENTCOUNT, value = totalDocCount.ToString() });
                                        }
                                        else
                                        {
                                            LogUtil.getLogger().DebugLvl("EDiscoveryArchiveClients:ProcessNodes", 1, "Failed to get document count from federated handler.");
                                            childInfo.customProperties.nameValues.Add(new NameValueMap { name = DOCUMENTCOUNT, value = "0" });
                                        }
                                    }
                                    else
                                    {
                                        LogUtil.getLogger().DebugLvl("EDiscoveryArchiveClients:ProcessNodes", 1, "Failed to get document count from federated handler.");
                                        childInfo.customProperties.nameValues.Add(new NameValueMap { name = DOCUMENTCOUNT, value = "0" });
                                    }
                                }
                                else
                                {
                                    // Other crawl types count indexed documents in the data source
                                    // directly, using the DocumentType:1 filter.
                                    long totalDocCount = 0;
                                    // Get the document count in the data source
                                    using (new TimerLog(logger, "EDiscoveryArchiveClients:ProcessNodes", 2, "Get doc count"))
                                        totalDocCount = this.edisc.GetTotalDocumentCount(item2.RawNode.datasourceId, query);
                                    childInfo.customProperties.nameValues.Add(new NameValueMap { name = DOCUMENTCOUNT, value = totalDocCount.ToString() });
                                }
                            }
                            // Plan lookup runs only for positive data source IDs. The plan ID is
                            // read from the data source's dcplanid property. If that property is
                            // missing or non-numeric, planId stays 0 and no plan entries are
                            // added.
                            if (item2.RawNode.datasourceId > 0)
                            {
                                int planId = 0;
                                string dcPlanId = new DatasourceHandler().GetDataSourceProperty(item2.RawNode.datasourceId, "dcplanid");
                                if (!string.IsNullOrWhiteSpace(dcPlanId))
                                {
                                    int.TryParse(dcPlanId, out planId);
                                }

                                LogUtil.getLogger().DebugLvl("EDiscoveryArchiveClients:ProcessNodes", 10, string.Format("planId [{0}]for datasource id [{1}]", planId, item2.RawNode.datasourceId));

                                if (planId > 0)
                                {
                                    childInfo.customProperties.nameValues.Add(new NameValueMap { name = PLANID, value = planId.ToString() });
                                    // PLANID is added even when the plan fetch fails. A cached
                                    // null then makes the null-conditional chain yield no name,
                                    // and PLANNAME is skipped.
                                    if (!planDic.ContainsKey(planId))
                                        planDic.TryAdd(planId, GetPlanDetails(planId));
                                    string planName = planDic[planId]?.summary?.plan?.planName;
                                    if (!string.IsNullOrWhiteSpace(planName))
                                    {
                                        childInfo.customProperties.nameValues.Add(new NameValueMap { name = PLANNAME, value = planName });
                                    }
                                }
                            }
                            // Added only in details mode. For folder crawls with no facet values,
                            // both values are empty strings.
                            childInfo.customProperties.nameValues.Add(new NameValueMap { name = SUBCLIENTID, value = subclientId });
                            childInfo.customProperties.nameValues.Add(new NameValueMap { name = SUBCLIENTNAME, value = subclientName });
                        }

                        // These four properties are added for every child, with or without
                        // details.
                        childInfo.customProperties.nameValues.Add(new NameValueMap { name = DATASOURCENAME, value = item2.RawNode.datasourceName });
                        childInfo.customProperties.nameValues.Add(new NameValueMap { name = DATASOURCEDISPLAYNAME, value = item2.RawNode.dsDisplayName });
                        childInfo.customProperties.nameValues.Add(new NameValueMap { name = CRAWLTYPE, value = item2.RawNode.crawlType.ToString() });
                        childInfo.customProperties.nameValues.Add(new NameValueMap { name = DATASOURCETYPE, value = item2.RawNode.datasourceType });
                    });
                    // Runs after the inner loop has finished, so it sees the values the inner
                    // bodies set.
                    nodeInfo.clientEntity.clientId = clientid;
                    nodeInfo.customProperties.nameValues.Add(new NameValueMap() { name = NETHOSTNAME, value = hostName });
                });
                // Sequential assembly after all parallel work. Groups follow the dictionary's
                // enumeration order, and children follow row order, because each child was
                // allocated in row order before any parallel body ran.
                foreach (KeyValuePair<string, SummaryInfo> item in resultFromDb)
                {
                    foreach (PairNode pn in item.Value.ProcessingNodes)
                    {
                        item.Value.FinalNode.childs.Add(pn.FinalChild);
                    }
                    nodeInfoList.nodeList.Add(item.Value.FinalNode);
                }
                logger.DebugLvl("EDiscoveryArchiveClients:ProcessNodes", 10, "End processing each item");
            }

            return nodeInfoList;
        }

        /// <summary>
        /// Treats two nodes as equal when their directory paths match ignoring case under invariant
        /// culture; for example, "C:\Data" equals "c:\data". GetHashCode throws on a null path, but
        /// nodes built in ProcessNodes always carry at least an empty string.
        /// </summary>
        public class EDiscoveryNodeComparer : IEqualityComparer<EDiscoveryNode>
        {
            public bool Equals(EDiscoveryNode one, EDiscoveryNode two)
            {
                return StringComparer.InvariantCultureIgnoreCase.Equals(one.directoryPath, two.directoryPath);
            }

            public int GetHashCode(EDiscoveryNode item)
            {
                return StringComparer.InvariantCultureIgnoreCase.GetHashCode(item.directoryPath);
            }
        }

        /// <summary>
        /// Value type mirroring one query row. Reading PairNode.RawNode returns a copy, so changing
        /// the copy's fields leaves the stored node unchanged.
        /// </summary>
        public struct EDiscoveryNode
        {
            public int clientId;
            public string clientName;
            public string clientDisplayName;
            public string nethostName;
            public int datasourceId;
            public int subClientId;
            public string subClientName;
            public string directoryPath;
            public string datasourceName;
            public string dsDisplayName;
            public string datasourceType;
            public int crawlType;
        }

        /// <summary>
        /// Links a raw row to the output child that the parallel loop fills for it. Keeping both
        /// together preserves row order in the final children list.
        /// </summary>
        private class PairNode
        {
            public EDiscoveryChildInfo FinalChild { get; set; }
            public EDiscoveryNode RawNode { get; set; }
        }

        /// <summary>
        /// Per-client working set: the output node and all of the client's row pairs, built before
        /// the parallel pass.
        /// </summary>
        private class SummaryInfo
        {
            public EDiscoveryNodeInfo FinalNode { get; set; }
            public List<PairNode> ProcessingNodes { get; set; }
        }

        /// <summary>
        /// Gets the FSO clients with data sources configures for archiving
        /// </summary>
        /// <returns>EDiscoveryArchClientInfoResponse</returns>
        public JobManagerDataContract.EDiscoveryArchClientInfoResponse GetArchivingClients()
        {
            // The list is created up front, so a successful call returns an empty list rather than
            // null when no client qualifies.
            JobManagerDataContract.EDiscoveryArchClientInfoResponse archclientInfoResponse = new JobManagerDataContract.EDiscoveryArchClientInfoResponse();
            archclientInfoResponse.archClients = new System.Collections.Generic.List<JobManagerDataContract.EDiscoveryArchClientInfo>();

            try
            {
                dmArchiving archHnd = new dmArchiving();

                // The archiving layer returns the client list as an XML string, which is decoded
                // into the response message below.
                string dsList = archHnd.GetArchivingClients(UserId);

                GetArchivingClientsResponse archivingClients = new GetArchivingClientsResponse();
                archivingClients.errorResp = new AppMsg.GenericResp();

                XmlManagedMsg.XMLDecoder.ReadXml(dsList, archivingClients);

                // Entries without a positive DataSourceId are dropped from the response entirely.
                foreach (ArchiveClientInfo archClient in archivingClients.archiveclientInfo)
                {
                    if (archClient.DataSourceId > 0)
                    {
                        JobManagerDataContract.EDiscoveryArchClientInfo archClientInfoTemp = new JobManagerDataContract.EDiscoveryArchClientInfo
                        {
                            clientId = archClient.clientId,
                            clientName = archClient.clientName,
                            hostName = archClient.hostName,
                            description = archClient.description,
                            hasAnalyticsJobs = archClient.hasAnalyticsJobs,
                            hasAnalyticsSchedules = archClient.hasAnalyticsSchedules,
                            IsArchiveEnabled = archClient.IsArchiveEnabled,
                            DataSourceId = archClient.DataSourceId,
                            planName = archClient.planName,
                            DataSourceList = archClient.DataSourceList
                        };
                        // Enrichment failures are logged with their message only. The entry is
                        // still added with its base fields and whatever enrichment fields were set
                        // before the failure.
                        try
                        {
                            DataSourceInfo dsInfo = edisc.GetDatasourceInfo(archClient.DataSourceId);
                            if (dsInfo != null)
                            {
                                // Only the first server returned for the data source's cloud
                                // supplies the URL and engine name. Without servers, cloudId is
                                // also left unset.
                                List<DM2ContentIndexingMsg.CIServer> ciServerInfo = AnalyticsEngineImpl.GetServers(dsInfo.cloudID);
                                if (ciServerInfo != null && ciServerInfo.Count > 0)
                                {
                                    archClientInfoTemp.ciserver = ciServerInfo[0].cIServerURL;
                                    archClientInfoTemp.cloudId = dsInfo.cloudID;
                                    archClientInfoTemp.engineName = ciServerInfo[0].engineName;
                                }
                                string query = string.Format("{0}:{1}", "DocumentType", 1);
                                archClientInfoTemp.documentCount = edisc.GetTotalDocumentCount(archClient.DataSourceId, query);
                                // Fetches the client's jobs across all job list categories, using
                                // the helper's user ID.
                                archClientInfoTemp.jobs = DataSourceJobManager.GetJobsList(edisc.UserId, archClient.clientId, 0, null, JobManagerDataContract.JobListCategory.ALL, 10);
                            }
                        }
                        catch (Exception ex)
                        {
                            GlobalInitializer.getLogger().DebugLvl("GetArchivingClients", 1, ex.Message);
                        }
                        archclientInfoResponse.archClients.Add(archClientInfoTemp);
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-client enrichment, such as the archiving query or XML
                // decoding, are logged and rethrown, so the caller receives no partial response.
                GlobalInitializer.getLogger().logException("GetArchivingClients", ex);
                throw ex;
            }

            return archclientInfoResponse;
        }
    }
}
