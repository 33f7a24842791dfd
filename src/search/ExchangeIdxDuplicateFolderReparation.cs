/*
 * Repairs duplicate folder documents in the Exchange index, one mailbox at a time. reparate gets
 * the mailboxes from a subclass. For each mailbox, a facet search finds the LINKS values to
 * repair, and a batched search loads every folder document sharing those values into
 * m_lnksGUIDMap. A subclass hook then picks one kept GUID and the duplicates for each value.
 * Atomic updates re-point the children of each duplicate to the kept folder and hide the
 * duplicates, and one commit follows after the last mailbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CvTreeNodeAPI;
using com.pelvevel.biz.helper;
using com.pelvevel.biz.resource.appspecific;
using com.pelvevel.biz.search;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.archive.document;
using QaApiProxy;
using System.Security.Principal;
using com.pelvevel.biz.entities;
using System.Security.Permissions;
using databrowseMsg;
using CvEntitiesMsg;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Base for folder repair strategies. fetchMailboxes, getCorrectionCondition and
    /// populateLnksGUIDMap throw NotImplementedException here, so reparate works only through a
    /// subclass that overrides all three, as the path-based and modified-time classes do.
    /// </summary>
    public class ExchangeIdxDuplicateFolderReparation: ExchangeIdxObjectReparation
    {
        /// <summary>
        /// Identifies a mailbox either by custodian display name or by owner GUID.
        /// isCvOwnerDispName selects which field is filled and whether queries match on CUSTODIAN
        /// or OWNER.
        /// </summary>
        public struct CvOwner
        {
            public bool isCvOwnerDispName;
            public string cvOwnerDisp;
            public string cvOwnerGuid;
        }
        
        /// <summary>
        /// Result for one LINKS value. entryGUID is the folder document that is kept, duplicateGUID
        /// holds the documents to re-parent from and hide, and msgModifiedTime is the newest time
        /// seen, with -1 meaning no document yet. Because it is a struct, edits made to a copy must
        /// be written back to the map.
        /// </summary>
        public struct LnksGUID
        {
            public string entryGUID;
            public List<string> duplicateGUID;
            public int msgModifiedTime;
        }
        
        public string getOwner(CvOwner owner)
        {
            if(!owner.isCvOwnerDispName)
            {
                return owner.cvOwnerGuid;
            }
            else
            {
                return owner.cvOwnerDisp;
            }
        }

        /// <summary>
        /// Keyed by the LINKS field of each folder document returned for the current mailbox, and
        /// cleared per mailbox by reinitialize.
        /// </summary>
        private Dictionary<string, LnksGUID> m_lnksGUIDMap;
        /// <summary>
        /// Set when any parent-GUID update is submitted, and commitChanges commits only if it is
        /// true. It is never reset, so it spans all mailboxes of one reparate call.
        /// </summary>
        private bool atleastOneAtomicUpdate;

        public ExchangeIdxDuplicateFolderReparation(ExchSubclientInfo scInfo,  List<DM2ContentIndexingMsg.CIServer> listOfCIServer, long inJobId)
            : base(scInfo, listOfCIServer, inJobId)
        {
            m_lnksGUIDMap = new Dictionary<string,LnksGUID>();
        }
        
        /// <summary>
        /// Builds the AND-ed filter list that subclasses use to find mailboxes: the optional
        /// correction condition, then visible, successfully indexed DATA_TYPE 4 documents of this
        /// application. A positive job id narrows the search to that backup job, and a subclient
        /// with exactly one user narrows it to that user's lower-cased mailbox GUID.
        /// </summary>
        public List<string> fetchMailboxQueries()
        {
            string TAG = "ExchangeIdxObjectReparation::fetchMailboxHelper";
            List<string> queryList = new List<string>();
            if (getCorrectionCondition().Length > 0)
            {
                queryList.Add(getCorrectionCondition());
            }

            queryList.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), 0));
            queryList.Add(QueryLayer.BuildQuery("DATA_TYPE", 4.ToString(), 0));
            queryList.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE, 0));
            queryList.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE", 0));
            if(m_jobId > 0)
            {
                queryList.Add(QueryLayer.BuildQuery("BKPJOBID", m_jobId.ToString(), 0));
            }

            // Check for Correction Request.
            if(m_scInfo != null)
            {
                // With zero or several users no OWNER filter is added, so all mailboxes of the
                // application match.
                if(m_scInfo?.users?.Count == 1)
                {
                    string mbxGUID = m_scInfo?.users?.First().userGUID;
                    if (mbxGUID.Length > 0)
                    {
                        queryList.Add(QueryLayer.BuildQuery("OWNER", mbxGUID.ToLower(), 0));
                        ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1, "MbxGUID" + mbxGUID.ToLower() + " correction request only");
                    }
                }
            }

            return queryList;
        }
        
        public virtual List<CvOwner> fetchMailboxes(bool before = true)
        {
            throw new NotImplementedException();
        }

        public virtual string getCorrectionCondition()
        {
            throw new NotImplementedException();
        }

        public virtual void populateLnksGUIDMap(GResultItem item, ref LnksGUID lnksGUID)
        {
            throw new NotImplementedException();
        }

        private void reinitialize()
        {
            m_lnksGUIDMap.Clear();
        }

        /// <summary>
        /// The map is cleared for each owner, and updates are submitted only when at least one link
        /// came back and GUID collection returned true. The commit is done once, after the loop.
        /// </summary>
        public override void reparate()
        {
            string TAG = "ExchangeIdxObjectReparation::reparate";
            foreach (var owner in fetchMailboxes())
            {
                reinitialize();
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl2, "Processing mailbox" + getOwner(owner));
                List<string> dupLnks = fetchDuplicateFolderLnks(owner);
                if (dupLnks.Count > 0)
                {
                    if (fetchObjectGUIDforFolders(owner, dupLnks))
                    {
                        submitAtomicUpdateToReparate(owner);
                    }
                }
            }
            commitChanges();
        }

        /// <summary>
        /// Returns the owner's LINKS values, each wrapped in double quotes, read from facet counts
        /// rather than from fetched documents.
        /// </summary>
        public List<string> fetchDuplicateFolderLnks(CvOwner owner)
        {
            string TAG = "ExchangeIdxObjectReparation::fetchDuplicateFolderLnks";
            List<string> duplicateLnks = new List<string>();
            List<string> queryList = new List<string>();
            if (getCorrectionCondition().Length > 0)
            {
                queryList.Add(getCorrectionCondition());
            }

            queryList.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), 0));
            queryList.Add(QueryLayer.BuildQuery("DATA_TYPE", 4.ToString(), 0));
            queryList.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE, 0));
            queryList.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE", 0));
            if(owner.isCvOwnerDispName)
            {
                queryList.Add(QueryLayer.BuildQuery("CUSTODIAN", owner.cvOwnerDisp, 0));
            }
            else
            {
                queryList.Add(QueryLayer.BuildQuery("OWNER", owner.cvOwnerGuid, 0));
            }

            string query = QueryLayer.BuildQuery(queryList, 0);

            StringParameter lnksFacet = new StringParameter();
            lnksFacet.name = string.Empty;
            // A count of -1 asks for all facet values. Without a correction condition, minCount 2
            // keeps only links shared by two or more folders, so a link on three documents is kept
            // and one on a single document is dropped. With a condition, every link of a matching
            // document is returned.
            lnksFacet.count = -1;
            if (getCorrectionCondition().Length == 0)
            {
                lnksFacet.minCount = 2;
            }

            QueryLayer.AddFacet("LINKS", (object)lnksFacet);

            var items = (Dictionary<string, int>)QueryLayer.Execute(SearchType.FACETS, query, 0, 0);
            foreach (KeyValuePair<string, int> kv in items)
            {
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl2, "Lnks Name: {0}, count{1}", kv.Key, kv.Value);
                duplicateLnks.Add("\"" + kv.Key + "\"");
            }

            // The facet is registered on the shared QueryLayer, so it is removed to keep it out of
            // later queries.
            QueryLayer.RemoveFacet("LINKS");
            return duplicateLnks;
        }

        /// <summary>
        /// Feeds the links to the helper in slices of 100. For 250 links the slices are 100, 100
        /// and 50, and the fourth, empty slice ends the loop. A false from the helper stops at
        /// once, and reparate then skips the updates for this owner.
        /// </summary>
        public bool fetchObjectGUIDforFolders(CvOwner owner, List<string> duplicateLnks)
        {
            int lnkIdx = 0;
            while (true)
            {
                List<string> lnkSlice = duplicateLnks.Skip(lnkIdx).Take(100).ToList();
                if (lnkSlice.Count == 0)
                {
                    break;
                }
                if (fetchObjectGUIDforFoldersHelper(owner, lnkSlice) == false)
                {
                    return false;
                }
                lnkIdx += lnkSlice.Count;
            }
            return true;
        }

        /// <summary>
        /// Finds the owner's folder documents whose LINKS matches any link in the slice and folds
        /// each hit into m_lnksGUIDMap through populateLnksGUIDMap. The correction condition is not
        /// applied here, so any folder sharing a link is returned.
        /// </summary>
        public bool fetchObjectGUIDforFoldersHelper(CvOwner owner, List<string> duplicateLnks)
        {
            string TAG = "ExchangeIdxObjectReparation::fetchObjectGUIDforFolders";
            ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl5, "fetching the lnks for the duplicate folders for mailbox: " + getOwner(owner) + ".");
            List<string> queryList = new List<string>();
            List<string> escLinksList = new List<string>();
            foreach(string lnk in duplicateLnks)
            {
                escLinksList.Add(QueryLayer.ProcessStringParameterPhrase(lnk));
            }
            queryList.Add(QueryLayer.BuildQuery("LINKS", escLinksList, Constants.QUERY_OPERATOR_OR));
            queryList.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), 0));
            queryList.Add(QueryLayer.BuildQuery("DATA_TYPE", 4.ToString(), 0));
            queryList.Add(QueryLayer.BuildQuery("CISTATE", Constants.CI_STATE_SUCCESS_EXCHANGE, 0));
            queryList.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE", 0));
            if(owner.isCvOwnerDispName)
            {
                queryList.Add(QueryLayer.BuildQuery("CUSTODIAN", owner.cvOwnerDisp, 0));
            }
            else
            {
                queryList.Add(QueryLayer.BuildQuery("OWNER", owner.cvOwnerGuid, 0));
            }

            // These settings stay on the shared QueryLayer; only the fields read by the map and
            // the subclass hooks are requested.
            QueryLayer.EnableHighlighting = false;
            QueryLayer.EnableDefaultFacets = false;
            QueryLayer.Fields = new List<string>();
            QueryLayer.Fields.Add("CONTENTID");
            QueryLayer.Fields.Add("LINKS");
            QueryLayer.Fields.Add("EXCH_IMPORT_STATUS");
            QueryLayer.Fields.Add("EMAIL_MODIFIED_TIME");

            GResultItem item = null;
            BatchQuery batchSearch = new BatchQuery(QueryLayer, QueryLayer.BuildQuery(queryList, 0));
            while ((item = batchSearch.Next()) != null)
            {
                LnksGUID lnksGUID;
                // A missing key leaves the default struct, whose null list marks a first sighting.
                // The list is then created and the time set to the -1 sentinel.
                m_lnksGUIDMap.TryGetValue(item.appSpecific.eMail.links, out lnksGUID);
                if (lnksGUID.duplicateGUID == null)
                {
                    lnksGUID.duplicateGUID = new List<string>();
                    lnksGUID.msgModifiedTime = -1;
                }
                populateLnksGUIDMap(item, ref lnksGUID);
                // The struct was changed as a local copy, so it must be stored back.
                m_lnksGUIDMap[item.appSpecific.eMail.links] = lnksGUID;
            }
            return true;
        }

        /// <summary>
        /// Walks the map in slices of 100 entries and, for each slice, submits the parent-GUID
        /// update before the masking update. Skip and Take rely on the dictionary keeping its
        /// enumeration order, which holds because the map is not changed inside this loop.
        /// </summary>
        private bool submitAtomicUpdateToReparate(CvOwner owner)
        {
            int lnkIdx = 0;
            while (true)
            {
                Dictionary<string, LnksGUID> lnksGUIDMap = m_lnksGUIDMap.Skip(lnkIdx).Take(100).ToDictionary(
                    p => p.Key, p => p.Value
                    );
                if (lnksGUIDMap.Count == 0)
                {
                    break;
                }
                submitAtomicUpdateTOCorrectParentGUID(owner, lnksGUIDMap);
                submitAtomicUpdateTOMaskDuplicateFolders(owner, lnksGUIDMap);
                lnkIdx += lnksGUIDMap.Count;
            }
            return true;
        }

        /// <summary>
        /// For each duplicate GUID, sets PARENT_GUID to the kept entryGUID on DATA_TYPE 2 or 4
        /// documents whose PARENT_GUID is that duplicate. Entry A with duplicates B and C gives two
        /// clauses, B to A and C to A. A pair with an empty GUID on either side is skipped.
        /// </summary>
        private void submitAtomicUpdateTOCorrectParentGUID(CvOwner owner, Dictionary<string, LnksGUID>lnksGUIDMap)
        {
            string TAG = "ExchangeIdxObjectReparation::submitAtomicUpdateTOCorrectParentGUID";
            ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl5, "Submit atomic update to update the parentGUID for the messages with the entryId based objectGUID: " + getOwner(owner) + ".");
            List<int> docTypes = new List<int>(){2, 4};
            List<string> queryList = new List<string>();
            foreach (KeyValuePair<string, LnksGUID> record in lnksGUIDMap)
            {
                foreach (string duplicateGUID in record.Value.duplicateGUID)
                {
                    List<string> subList = new List<string>();
                    if (!string.IsNullOrEmpty(duplicateGUID) && !string.IsNullOrEmpty(record.Value.entryGUID))
                    {
                        List<string> whereClause = new List<string>();
                        whereClause.Add(QueryLayer.BuildQuery("PARENT_GUID", duplicateGUID, 0));
                        whereClause.Add(QueryLayer.BuildQuery("DATA_TYPE", docTypes.Select(dataType => dataType.ToString()).ToList(), Constants.QUERY_OPERATOR_OR));
                        string escWhereClause = QueryLayer.BuildQuery(whereClause, 0);

                        subList.Add(QueryLayer.BuildAtomicUpdateQuery("PARENT_GUID", record.Value.entryGUID, string.Empty));
                        queryList.Add(QueryLayer.BuildAtomicUpdateQuery(subList, escWhereClause, false, true));
                    }
                }
            }

            // All clauses are sent in one final atomic update request. An empty list submits
            // nothing and leaves the commit flag unset.
            if (queryList.Count > 0)
            {
                string faQuery = QueryLayer.BuildFinalAtomicUpdateQuery(queryList);
                SubmitUpdateQuery(faQuery);
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl5, "Atomic update query{0}.", faQuery);
                atleastOneAtomicUpdate = true;
            }
        }

        /// <summary>
        /// Hides each duplicate folder document, matched by CONTENTID, by setting IS_VISIBLE to
        /// FALSE and EXCH_IMPORT_STATUS to 256. It uses the same empty-GUID skip as the parent
        /// update, so a duplicate is hidden only when a kept entry exists.
        /// </summary>
        private void submitAtomicUpdateTOMaskDuplicateFolders(CvOwner owner, Dictionary<string, LnksGUID>lnksGUIDMap)
        {
            string TAG = "ExchangeIdxObjectReparation::submitAtomicUpdateTOMaskDuplicateFolders";
            ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl5, "Submit atomic update to mask the folders with the pathbased objectGUId: " + getOwner(owner) + ".");
            List<string> queryList = new List<string>();
            foreach (KeyValuePair<string, LnksGUID> record in lnksGUIDMap)
            {
                foreach (string duplicateGUID in record.Value.duplicateGUID)
                {
                    List<string> subList = new List<string>();
                    if (!string.IsNullOrEmpty(duplicateGUID) && !string.IsNullOrEmpty(record.Value.entryGUID))
                    {
                        string whereClause = QueryLayer.BuildQuery("CONTENTID", duplicateGUID, Constants.QUERY_OPERATOR_OR);

                        subList.Add(QueryLayer.BuildAtomicUpdateQuery("IS_VISIBLE", "FALSE", string.Empty));
                        subList.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_IMPORT_STATUS", 256.ToString(), string.Empty));
                        queryList.Add(QueryLayer.BuildAtomicUpdateQuery(subList, whereClause, false, true));
                    }
                }
            }

            if (queryList.Count > 0)
            {
                string faQuery = QueryLayer.BuildFinalAtomicUpdateQuery(queryList);
                SubmitUpdateQuery(faQuery);
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl5, "Atomic update query{0}.", faQuery);
            }
        }

        /// <summary>
        /// Commits only if a parent-GUID update was submitted. It then calls fetchMailboxes with
        /// before set to false, which in the shown subclasses reruns the mailbox search and logs
        /// each remaining mailbox under an After label.
        /// </summary>
        private void commitChanges()
        {
            string TAG = "ExchangeIdxObjectReparation::commitChanges";
            if(atleastOneAtomicUpdate)
            {
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1, "Submitting commit request.");
                QueryLayer.Commit();
            }
            //Fetch no of mailbox that requires correction.
            var owners = fetchMailboxes(false);
        }
    }
}
