/*
 * Finds indexed Exchange stub records for one subclient that have no usable archive file
 * reference, and fills in the archive file id and offset from the record that holds the message
 * data. reparate lists custodian mailboxes first. For each mailbox it clears state, loads the
 * stubs, and looks up matching records in this subclient's index. Those records are written back
 * as atomic updates. Stubs still unmatched may then be looked up on other mailbox subclients'
 * index servers, and one commit follows all mailboxes. The instance maps carry state between these
 * steps, so the methods only work in this order.
 */
using System;
using Pelvevel.InfoRetrieval;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Works on one subclient (apid) per instance; m_copiedStubsMap, m_dataGUIDMap and
    /// m_leftOverCopiedStubsMap are reused for every mailbox and cleared between them.
    /// </summary>
    public class ExchIdxStubCopyReparation : ExchangeIdxObjectReparation
    {
        public ExchIdxStubCopyReparation(AppMsg.ExchSubclientInfo scInfo, List<DM2ContentIndexingMsg.CIServer> listOfCIServer, long inJobId)
            : base(scInfo, listOfCIServer, inJobId)
        {
            // m_QueryBatchCnt is static, so only the first instance in the process reads the
            // registry (default 1000). Later instances keep that value.
            if (m_QueryBatchCnt == -1)
            {
                m_QueryBatchCnt = (int)DM2WebLib.dmConf.GetWebSearchServerRegistrySettingAsNumber("ExchangeAdminOpsBatchCnt", 1000L);
            }
        }

        /// <summary>
        /// Processes mailboxes one at a time so each mailbox's stub set stays within memory and
        /// batch limits. It commits once at the end rather than per mailbox.
        /// </summary>
        public override void reparate()
        {
            ExchangeIndexLogger.Logger.DebugLvl("ExchIdxstubCopyReparation::reparate", 2, "Fetching mailboxes for the copied stub correction.");
            List<string> mbxNames = fetchMbxNames();
            // With no mailboxes the method returns before commitChanges, so nothing is committed.
            if (mbxNames.Count() == 0)
            {
                ExchangeIndexLogger.Logger.DebugLvl("ExchIdxstubCopyReparation::reparate", 1, "No mailboxes found for the copied stub correction.");
                return;
            }
            ExchangeIndexLogger.Logger.DebugLvl("ExchIdxstubCopyReparation::reparate", 1, $"Successfully fetched mailbox names for the copied stub correction. MailboxCount:{mbxNames.Count()}");

            foreach (var mbxName in mbxNames)
            {
                // Without this clear, stubs and archive locations from the previous mailbox would
                // be updated again. m_mbxGUID would also keep the previous mailbox's owner.
                reinitialize();
                m_cvOwnerDispName = mbxName;
                ExchangeIndexLogger.Logger.DebugLvl("ExchIdxstubCopyReparation::reparate", 1, "Processing mailbox" + mbxName + " for the copied stub correction.");
                if (fetchCopiedStubs())
                {
                    fetchDataGUIDs(m_copiedStubsMap);
                    // First pass: stubs whose data GUID was found locally are updated. The rest
                    // land in m_leftOverCopiedStubsMap for the cross-subclient pass.
                    submitAtomicUpdateToReparate(m_copiedStubsMap);
                    try
                    {
                        // Failures in the cross-subclient pass are only logged. The loop moves on
                        // to the next mailbox, and updates already built still reach
                        // commitChanges.
                        reparateFromOtherSubclients();
                    }
                    catch (System.Exception e)
                    {
                        ExchangeIndexLogger.Logger.logException("ExchIdxstubCopyReparation::reparate", e);
                    }
                }
                // Entries are never removed from the leftover map in the second pass.
                // UncorrectedCount is therefore the number of stubs unmatched in this subclient's
                // own index.
                ExchangeIndexLogger.Logger.DebugLvl("ExchIdxstubCopyReparation::reparate", 1, $"Mailbox{mbxName}: Email Needs correction:{m_copiedStubsMap.Count()}, CorrectedCount:{m_copiedStubsMap.Count() - m_leftOverCopiedStubsMap.Count()}, UncorrectedCount:{m_leftOverCopiedStubsMap.Count()}.");
            }
            // One commit covers every mailbox's submitted updates; see atleastOneAtomicUpdate.
            commitChanges();
        }

        private void reinitialize()
        {
            // m_dataGUIDMap is cleared too, so a lookup for one mailbox cannot reuse another
            // mailbox's archive locations.
            m_dataGUIDMap.Clear();
            m_copiedStubsMap.Clear();
            m_leftOverCopiedStubsMap.Clear();
            m_mbxGUID = "";
        }

        /// <summary>
        /// Runs a faceted query on CUSTODIAN with zero rows requested (0, 0). Only the facet values
        /// and their counts come back.
        /// </summary>
        private List<string> fetchMbxNames()
        {
            const string METHOD = "ExchIdxStubCopyReparation::fetchMbxNames";

            var mbxNames = new List<string>();
            var queryChunks = new List<string>();
            // Same filter as fetchCopiedStubs except for IS_VISIBLE and CUSTODIAN, so every
            // mailbox that could own such a stub is listed.
            queryChunks.Add(getAfidCondition());
            queryChunks.Add(QueryLayer.BuildQuery("APPID", apid.ToString()));
            queryChunks.Add(QueryLayer.BuildQuery("CVSTUB", "1"));
            queryChunks.Add(QueryLayer.BuildQuery("DATA_TYPE", 2.ToString()));
            queryChunks.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE));
            var query = QueryLayer.BuildQuery(queryChunks);

            QueryLayer.AddFacet("CUSTODIAN", new databrowseMsg.StringParameter() { name = String.Empty, count = -1 });
            // The result is cast to Dictionary<string, int> of facet value to hit count. A
            // different return type would throw InvalidCastException here.
            var facets = (Dictionary<string, int>)QueryLayer.Execute(DM2ContentIndexingMsg.SearchType.DM_SEARCH_INDEX_V2_ACS, query, 0, 0);
            foreach (var facet in facets)
            {
                ExchangeIndexLogger.Logger.DebugLvl(METHOD, 2, $"SubclientId:{apid}, Mailbox DispName:{facet.Key}, count:{facet.Value}");
                // Names are wrapped in double quotes before being stored. They are reused verbatim
                // as the CUSTODIAN value in fetchCopiedStubs, so log lines show the quotes too.
                mbxNames.Add("\"" + facet.Key + "\"");
            }
            return mbxNames;
        }

        /// <summary>
        /// Pages through the stubs of m_cvOwnerDispName, filling m_copiedStubsMap with stub content
        /// id to data GUID. Returns true if at least one stub was found.
        /// </summary>
        private bool fetchCopiedStubs()
        {
            const string METHOD = "ExchIdxStubCopyReparation::fetchCopiedStubs";
            ExchangeIndexLogger.Logger.DebugLvl(METHOD, 5, $"fetchCopiedStubs for mailbox: {m_cvOwnerDispName}.");

            var queryChunks = new List<string>();
            queryChunks.Add(getAfidCondition());
            queryChunks.Add(QueryLayer.BuildQuery("APPID", apid.ToString()));
            queryChunks.Add(QueryLayer.BuildQuery("CVSTUB", "1"));
            queryChunks.Add(QueryLayer.BuildQuery("DATA_TYPE", 2.ToString()));
            queryChunks.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE));
            queryChunks.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE"));
            queryChunks.Add(QueryLayer.BuildQuery("CUSTODIAN", m_cvOwnerDispName));
            // These QueryLayer settings are shared state that stays in effect for later queries.
            // fetchDataGUIDsPerBatch sets them again with its own field list.
            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>() { "CONTENTID", "EXCH_DATA_GUID", "EXCH_MIGRATED", "OWNER" };
            var query = QueryLayer.BuildQuery(queryChunks);

            int fetchSize = m_QueryBatchCnt;
            int fetchIndex = 0;
            do
            {
                // Paging example with batch 1000 and totalHits 2500. The first call reads 1000
                // rows at offset 0, and the next size is min(1000, 2500−1000) = 1000. The second
                // call reads 1000 rows at offset 1000. The third call at offset 2000 returns 500
                // rows, below the batch size, so fetchSize becomes 0 and the loop stops.
                var searchResp = QueryLayer.Execute(query, (uint)fetchSize, (ulong)fetchIndex);
                fetchIndex += fetchSize;

                // A null or empty page ends paging even if totalHits promised more rows.
                if (searchResp == null || searchResp.searchResult == null || searchResp.searchResult.resultItem == null || searchResp.searchResult.resultItem.Count <= 0)
                {
                    break;
                }

                var searchCnt = (int)searchResp.proccessingInfo.totalHits;
                if (searchResp.searchResult.resultItem.Count < m_QueryBatchCnt)
                {
                    fetchSize = 0;
                }
                else
                {
                    // The size is computed from totalHits minus one batch, not from rows already
                    // read. With totalHits 1000 it gives 0, so a single full page ends the loop.
                    fetchSize = (searchCnt - m_QueryBatchCnt) > m_QueryBatchCnt ? m_QueryBatchCnt : (searchCnt - m_QueryBatchCnt);
                }

                foreach (var gri in searchResp.searchResult.resultItem)
                {
                    ExchangeIndexLogger.Logger.DebugLvl(METHOD, 2, $"ContentId: {gri.documentId}, dataGUID: {gri.appSpecific.eMail.dataGUID}, migrated: {gri.appSpecific.eMail.migrated.ToString()}, MbxGUID:{gri.appSpecific.eMail.owner}");
                    // The key is the stub's own content id and the value is the data GUID it
                    // refers to. A repeated content id overwrites the earlier entry.
                    m_copiedStubsMap[gri.documentId] = gri.appSpecific.eMail.dataGUID;

                    // The mailbox GUID comes from the first row that has a non-empty owner.
                    // reparateFromOtherSubclients uses it to pick index servers for this mailbox.
                    if (String.IsNullOrEmpty(m_mbxGUID))
                    {
                        m_mbxGUID = gri.appSpecific.eMail.owner;
                    }
                }
            } while (fetchSize > 0);

            // stub copies entries found
            if (m_copiedStubsMap.Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Splits the stubs into batches so no single query grows too large. For 2500 stubs and
        /// batch 1000 it sends 1000, 1000 and 500, then an empty chunk ends the loop. Skip and Take
        /// re-enumerate the dictionary, so it must not change between chunks.
        /// </summary>
        private bool fetchDataGUIDs(Dictionary<string, string> copiedStubs)
        {
            const string METHOD = "ExchIdxStubCopyReparation::fetchDataGUIDs";
            ExchangeIndexLogger.Logger.DebugLvl(METHOD, 5, $"fetch dataGUIDs for mailbox: {m_cvOwnerDispName}.");

            int chunkIndex = 0;
            Dictionary<string, string> stubsChunk;
            while (true)
            {
                stubsChunk = copiedStubs.Skip(chunkIndex).Take(m_QueryBatchCnt).ToDictionary(p => p.Key, p => p.Value);
                if (stubsChunk.Count() == 0)
                {
                    break;
                }
                if (!fetchDataGUIDsPerBatch(stubsChunk))
                {
                    return false;
                }
                chunkIndex += stubsChunk.Count();
            }
            return true;
        }

        /// <summary>
        /// Builds one query that ORs, for each stub's data GUID, a CONTENTID match and an
        /// EXCH_DATA_GUID match. Results go into m_dataGUIDMap.
        /// </summary>
        private bool fetchDataGUIDsPerBatch(Dictionary<string, string> copiedStubs)
        {
            if (copiedStubs.Count() == 0)
            {
                return true;
            }

            var dataGUIDQueryChunks = new List<string>();
            var queryChunks = new List<string>();
            foreach (var kv in copiedStubs)
            {
                dataGUIDQueryChunks.Add(QueryLayer.BuildQuery("CONTENTID", kv.Value, QueryOperator.OR, false, false));
                dataGUIDQueryChunks.Add(QueryLayer.BuildQuery("EXCH_DATA_GUID", kv.Value, QueryOperator.OR, false, false));
            }
            queryChunks.Add(QueryLayer.BuildQuery(dataGUIDQueryChunks, QueryOperator.OR));
            queryChunks.Add(QueryLayer.BuildQuery("APPID", apid.ToString()));
            queryChunks.Add(QueryLayer.BuildQuery("DATA_TYPE", 2.ToString()));
            queryChunks.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE));
            // AFILEID from 1 upward keeps out the stubs themselves, whose AFILEID is 0 or absent,
            // so only records with a real archive location match.
            queryChunks.Add(QueryLayer.BuildRangeQuery("AFILEID", "1", "*"));

            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>() { "CONTENTID", "AFILEID", "AFILEOFFSET", "EXCH_DATA_GUID" };
            var query = QueryLayer.BuildQuery(queryChunks);

            // Rows are read one batch at a time until a short page. Each data id can match more
            // than one record, so the matches may span several pages.
            int fetchIndex = 0;
            while (true)
            {
                var searchResp = QueryLayer.Execute(query, (uint)m_QueryBatchCnt, (ulong)fetchIndex);
                // Each page is recorded before the stop check, so the final short page is not
                // lost.
                populateDataGUIDMap(searchResp);
                if (searchResp == null || searchResp.searchResult == null || searchResp.searchResult.resultItem == null || searchResp.searchResult.resultItem.Count <= 0 || searchResp.searchResult.resultItem.Count < m_QueryBatchCnt)
                {
                    break;
                }
                fetchIndex += m_QueryBatchCnt;
            }
            return true;
        }

        /// <summary>
        /// Records each hit's archive file id and offset under its document id. It also records
        /// them under its EXCH_DATA_GUID when that differs. A stub's data GUID then resolves
        /// whether the hit matched by CONTENTID or by EXCH_DATA_GUID. A null response, as
        /// peformSearch returns for an empty chunk, is ignored.
        /// </summary>
        private void populateDataGUIDMap(DM2ContentIndexingMsg.CVSearchResp searchResp)
        {
            const string METHOD = "ExchIdxStubCopyReparation::populateDataGUIDMap";
            if (searchResp != null && searchResp.searchResult != null && searchResp.searchResult.resultItem != null && searchResp.searchResult.resultItem.Count > 0)
            {
                foreach (var gri in searchResp.searchResult.resultItem)
                {
                    ExchangeIndexLogger.Logger.DebugLvl(METHOD, 2, $"dataGUID: {gri.documentId}, afid:{gri.aFileId}, afof:{gri.aFileOffset}");

                    AFileInfo afileInfo;
                    afileInfo.afileId = gri.aFileId;
                    afileInfo.afileOffset = gri.aFileOffset;
                    // A later hit with the same key overwrites the earlier location.
                    m_dataGUIDMap[gri.documentId] = afileInfo;

                    if (gri.appSpecific.eMail.dataGUID != null && gri.documentId != gri.appSpecific.eMail.dataGUID)
                    {
                        m_dataGUIDMap[gri.appSpecific.eMail.dataGUID] = afileInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Batches the given stubs as fetchDataGUIDs does, but searches the given index servers
        /// instead of QueryLayer.
        /// </summary>
        private void performSearchAndPopulateDataGUID(List<DM2ContentIndexingMsg.CIServer> indexServers, Dictionary<string, string> leftOverStubs)
        {
            int chunkIndex = 0;
            Dictionary<string, string> stubsChunk;
            while (true)
            {
                stubsChunk = leftOverStubs.Skip(chunkIndex).Take(m_QueryBatchCnt).ToDictionary(p => p.Key, p => p.Value);
                if (stubsChunk.Count() == 0)
                {
                    break;
                }
                populateDataGUIDMap(peformSearch(indexServers, stubsChunk));
                chunkIndex += stubsChunk.Count();
            }
        }

        /// <summary>
        /// Filters CONTENTID against the chunk's data GUIDs, ANDed with an AFILEID filter on "1"
        /// and "*". Unlike the local query, EXCH_DATA_GUID is not matched. At most as many results
        /// as the chunk has stubs are requested.
        /// </summary>
        private DM2ContentIndexingMsg.CVSearchResp peformSearch(List<DM2ContentIndexingMsg.CIServer> indexServers, Dictionary<string, string> leftOverStubs)
        {
            if (leftOverStubs.Count() == 0)
            {
                return null;
            }

            var applicationAttributes = new List<string> { "CONTENTID", "AFILEID", "AFILEOFFSET", "EXCH_DATA_GUID" };
            var searchGroup = new DM2ContentIndexingMsg.CVSearchGroup();
            searchGroup.filter = new DM2ContentIndexingMsg.CVSearchFilter();
            searchGroup.filter.filters = new List<DM2ContentIndexingMsg.FieldValue>();
            searchGroup.filter.filters.Add(new DM2ContentIndexingMsg.FieldValue { field = "CONTENTID", fieldValues = new DM2ContentIndexingMsg.Value { values = leftOverStubs.Values.ToList() } });
            searchGroup.filter.filters.Add(new DM2ContentIndexingMsg.FieldValue { field = "AFILEID", groupType = 1, fieldValues = new DM2ContentIndexingMsg.Value { values = new List<string> { "1", "*" } } });
            searchGroup.filter.interFilterOP = DM2ContentIndexingMsg.IRBooleanOperator.AND;
            return CentralIndexSearchCriteria.Create(apid, indexServers.ToList(), 0, true).Search(searchGroup, applicationAttributes, 0, leftOverStubs.Count);
        }

        private void reparateFromOtherSubclients()
        {
            // Does nothing when the first pass matched every stub.
            if (m_leftOverCopiedStubsMap.Count() == 0)
            {
                return;
            }

            int mbxMoveFlag = 0;
            // The pass runs only if this global parameter is set and nonzero. A value
            // Convert.ToInt32 cannot parse throws, and reparate logs it.
            object mbxMoveFlagObj = new DM2WebDB.dmGlobalParam().GetGlobalParam("ExchangeMbxPerformCorrectionFromOtherClients");
            if (null != mbxMoveFlagObj)
            {
                mbxMoveFlag = Convert.ToInt32(mbxMoveFlagObj);
            }

            if (mbxMoveFlag == 0)
            {
                return;
            }

            string exchMbxSubclientsCacheKey = String.Format("ExchangeSubclientsMbxType_{0}", 1);
            // The subclient list for mbxType 1 is cached. On a miss it is read from the database
            // and cached with 3600 passed as the last argument. An empty list is not cached, so
            // the database is asked again next time.
            var exchSubclients = DM2WebLib.DM2Cache.CacheImpl.Get(exchMbxSubclientsCacheKey);
            List<int> exchSubclientList;
            if (exchSubclients != null)
            {
                exchSubclientList = (List<int>)exchSubclients;
            }
            else
            {
                AppMsg.AppGetExchangeMbxSubclientsReq req = new AppMsg.AppGetExchangeMbxSubclientsReq();
                req.mbxType = 1;
                AppMsg.AppGetExchangeMbxSubclientsResp resp = new AppMsg.AppGetExchangeMbxSubclientsResp();
                DM2WebDB.DbHelper.ExecuteAppMgrSP((int)AppMsg.DbReqTag.APP_GET_EXCHANGE_MBX_SUBCLIENTS, req, resp);
                exchSubclientList = resp.subclients.Select(s => s.subclientId).ToList();
                if (exchSubclientList.Count > 0)
                {
                    DM2WebLib.DM2Cache.CacheImpl.AddWithExpiry(exchMbxSubclientsCacheKey, exchSubclientList, DM2WebLib.DM2Cache.CacheImpl.CacheEntity.CACHE_ENTITY_REGISTRY, 0, 3600);
                }
            }

            // Works on a copy so removing apid does not change the list held in the cache.
            var otherExchMbxSubclients = exchSubclientList.ToList();
            otherExchMbxSubclients.Remove(apid);

            // Asks only for index servers serving this mailbox, identified by the GUID captured in
            // fetchCopiedStubs.
            var mailboxInfo = new DM2ContentIndexingMsg.CIServers();
            mailboxInfo.listOfCIServer = new List<DM2ContentIndexingMsg.CIServer>
            {
                new DM2ContentIndexingMsg.CIServer { entityType = CvEntitiesMsg.EntityType.ExchangeMailbox, entityGUID = m_mbxGUID }
            };
            List<DM2ContentIndexingMsg.CIServer> indexServers = new List<DM2ContentIndexingMsg.CIServer>();
            otherExchMbxSubclients.ForEach(subclient =>
            {
                if (subclient != apid)
                    indexServers.AddRange(SearchImpl.GetIndexServer(subclient, mailboxInfo));
            });
            // Servers of type ACTIVE_DIRECTORY or CAS are searched last. All other servers get
            // every leftover stub first, then the first group gets only the stubs still unmatched.
            var nativeIndexServers = indexServers.Where(server => server.serverType == AppMsg.CloudServerType.ACTIVE_DIRECTORY || server.serverType == AppMsg.CloudServerType.CAS);
            var cloudIndexServerRegs = indexServers.Except(nativeIndexServers);
            performSearchAndPopulateDataGUID(cloudIndexServerRegs.ToList(), m_leftOverCopiedStubsMap);

            var cloudStubs = new Dictionary<string, string>();
            foreach (var kv in m_leftOverCopiedStubsMap)
            {
                // A leftover stub stays in this set only if its data GUID did not resolve in the
                // first server search.
                if (!m_dataGUIDMap.ContainsKey(kv.Value))
                {
                  cloudStubs[kv.Key] = kv.Value;
                }
            }
            performSearchAndPopulateDataGUID(nativeIndexServers.ToList(), cloudStubs);
            // Resubmits every leftover stub with the MAILBOX_MOVE status. Stubs still unmatched
            // are written back to the leftover map under the same keys.
            submitAtomicUpdateToReparate(m_leftOverCopiedStubsMap, true);
        }

        /// <summary>
        /// For each stub whose data GUID resolved, builds an update scoped to the stub's CONTENTID.
        /// The update sets AFILEID, AFILEOFFSET, EXCH_IMPORT_STATUS and INDEXED_AT. Unresolved
        /// stubs are recorded as leftovers, and all updates in the batch go out in one
        /// SubmitUpdateQuery call.
        /// </summary>
        private bool submitAtomicUpdateToReparatePerBatch(Dictionary<string, string> copiedStubs, bool isCorrectionFromOtherClient)
        {
            const string METHOD = "ExchIdxStubCopyReparation::submitAtomicUpdateToReparate";
            ExchangeIndexLogger.Logger.DebugLvl(METHOD, 5, $"Submit atomic update for the copied stub reparation for subclientId:{apid} mailbox:{m_cvOwnerDispName}.");

            var atomicUpdateQueries = new List<string>();
            foreach (var kv in copiedStubs)
            {
                var atomicUpdateAttributes = new List<string>();
                var where = QueryLayer.BuildQuery("CONTENTID", kv.Key, QueryOperator.OR, false, false);
                if (m_dataGUIDMap.ContainsKey(kv.Value))
                {
                  // Marks that commitChanges has work. The flag is never reset, so it covers every
                  // mailbox in the run.
                  atleastOneAtomicUpdate = true;
                  // COPIED_STUB_CORRECTION marks a match in this subclient and MAILBOX_MOVE a
                  // match from another subclient's index.
                  IdxMetadataMsg.ExchMigrated exchImportStatus = (isCorrectionFromOtherClient == true) ? IdxMetadataMsg.ExchMigrated.MAILBOX_MOVE : IdxMetadataMsg.ExchMigrated.COPIED_STUB_CORRECTION;
                  atomicUpdateAttributes.Add(QueryLayer.BuildAtomicUpdateQuery("AFILEID", m_dataGUIDMap[kv.Value].afileId.ToString()));
                  atomicUpdateAttributes.Add(QueryLayer.BuildAtomicUpdateQuery("AFILEOFFSET", m_dataGUIDMap[kv.Value].afileOffset.ToString()));
                  atomicUpdateAttributes.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_IMPORT_STATUS", ((int)exchImportStatus).ToString()));
                  atomicUpdateAttributes.Add(QueryLayer.BuildAtomicUpdateQuery("INDEXED_AT", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")));
                  ExchangeIndexLogger.Logger.DebugLvl(METHOD, 2, $"Corrected docs contentId: {kv.Key}, afid:{m_dataGUIDMap[kv.Value].afileId}, afof:{m_dataGUIDMap[kv.Value].afileOffset}, importStatus:{exchImportStatus.ToString()}");
                }
                else
                {
                  // The leftover map is written here, not read, so updating it while iterating the
                  // copied chunk is allowed.
                  m_leftOverCopiedStubsMap[kv.Key] = kv.Value;
                  ExchangeIndexLogger.Logger.DebugLvl(METHOD, 2, $"UnCorrected docs contentId: {kv.Key}, dataGUID: {kv.Value}");
                  continue;
                }
                atomicUpdateQueries.Add(QueryLayer.BuildAtomicUpdateQuery(atomicUpdateAttributes, where, false, true));
            }

            var atomicUpdateQuery = QueryLayer.BuildFinalAtomicUpdateQuery(atomicUpdateQueries);
            SubmitUpdateQuery(atomicUpdateQuery, false);
            return true;
        }

        /// <summary>
        /// Splits the stubs into batches of m_QueryBatchCnt and submits each batch separately.
        /// Submitted updates stay uncommitted until commitChanges.
        /// </summary>
        private bool submitAtomicUpdateToReparate(Dictionary<string, string> inCopiedStub, bool isCorrectionFromOtherClient = false)
        {
            int chunkIndex = 0;
            Dictionary<string, string> stubsChunk;
            while (true)
            {
                stubsChunk = inCopiedStub.Skip(chunkIndex).Take(m_QueryBatchCnt).ToDictionary(p => p.Key, p => p.Value);
                if (stubsChunk.Count() == 0)
                {
                    break;
                }
                submitAtomicUpdateToReparatePerBatch(stubsChunk, isCorrectionFromOtherClient);
                chunkIndex += stubsChunk.Count();
            }
            return true;
        }

        private void commitChanges()
        {
            const string METHOD = "ExchIdxStubCopyReparation::commitChanges";
            // Skips the commit when no stub in any mailbox was resolved.
            if (atleastOneAtomicUpdate)
            {
                ExchangeIndexLogger.Logger.DebugLvl(METHOD, 5, "Submitting commit request");
                QueryLayer.Commit();
            }
        }

        /// <summary>
        /// Builds (IS_VISIBLE:TRUE AND NOT AFILEID present) OR AFILEID:0. This matches visible
        /// records without any AFILEID, or any record whose AFILEID is 0.
        /// </summary>
        private string getAfidCondition()
        {
            var queryChunks = new List<string>();
            var innerChildQueryChunks = new List<string>();
            innerChildQueryChunks.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE"));
            innerChildQueryChunks.Add(QueryLayer.BuildQuery(QueryLayer.BuildRangeQuery("AFILEID", "*", "*"), QueryOperator.NOT));

            queryChunks.Add(QueryLayer.BuildQuery(innerChildQueryChunks, QueryOperator.AND));
            queryChunks.Add(QueryLayer.BuildQuery("AFILEID", "0"));
            return QueryLayer.BuildQuery(queryChunks, QueryOperator.OR);
        }

        /// <summary>
        /// Current mailbox display name, quoted as built in fetchMbxNames.
        /// </summary>
        private string m_cvOwnerDispName;
        private string m_mbxGUID;
        /// <summary>
        /// Archive file id and offset copied onto a stub from the record that holds its data.
        /// </summary>
        internal struct AFileInfo
        {
            public long afileId;
            public long afileOffset;
        };
        /// <summary>
        /// Keyed by both content id and EXCH_DATA_GUID of matching records; see
        /// populateDataGUIDMap.
        /// </summary>
        private Dictionary<string, AFileInfo> m_dataGUIDMap = new Dictionary<string, AFileInfo>();
        private Dictionary<string, string> m_copiedStubsMap = new Dictionary<string, string>();
        /// <summary>
        /// Stubs whose data GUID had no match in m_dataGUIDMap when their batch was submitted.
        /// </summary>
        private Dictionary<string, string> m_leftOverCopiedStubsMap = new Dictionary<string, string>();
        private bool atleastOneAtomicUpdate = false;
        /// <summary>
        /// -1 means the registry has not been read yet; the constructor replaces it.
        /// </summary>
        private static int m_QueryBatchCnt = -1;
    }
}
