/*
 * Hides the index documents of older duplicate Exchange mailboxes. Mailbox details are grouped by
 * display name: the GUID with the newest modified time is kept, and an older, different GUID
 * becomes the duplicate. On-premises runs keep only the duplicates whose GUID hashes to this
 * server's core number. reparate then masks every visible document owned by each duplicate GUID.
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
    public class ExchangeIdxDuplicateMaiboxReparation : ExchangeIdxObjectReparation
    {
        /// <summary>
        /// Pairs the kept, newest mailbox with the older duplicate found under the same display
        /// name.
        /// </summary>
        private struct MailboxInfo
        {
            public ExchangeIdxSearchCriteria.MbxDocInfo newMbx;
            public ExchangeIdxSearchCriteria.MbxDocInfo duplicateMbx;
        }

        /// <summary>
        /// -1 turns the per-core filter off; otherwise it holds a digit 0–9 taken from the end of
        /// the first CI server URL.
        /// </summary>
        int m_coreNum;
        public ExchangeIdxDuplicateMaiboxReparation(ExchSubclientInfo scInfo, List<DM2ContentIndexingMsg.CIServer> listOfCIServer, long inJobId)
            : base(scInfo, listOfCIServer, inJobId)
        {
            m_coreNum = -1;
            if(IsCloudMode == true)
            {
                m_coreNum = -1; //No specifice usermbx collection to be processed.
            }
            else
            {
                // Only the last character of the URL is parsed. A URL ending in 3 gives core 3,
                // while one ending in a letter or slash leaves -1, and then every duplicate is
                // processed.
                string addr = listOfCIServer?[0]?.cIServerURL;
                int coreNum;
                if (string.IsNullOrEmpty(addr) || !int.TryParse(addr.Substring(addr.Length - 1), out coreNum))
                {
                    m_coreNum = -1; //No need to see per core reparation.
                    return;
                }
                m_coreNum = coreNum;
            }
        }

        /// <summary>
        /// Buckets a GUID by the sum of its UTF-16 character codes modulo 8 and compares the result
        /// with coreNum. For "AB", 65 + 66 = 131 and 131 % 8 = 3, so it falls in core 3. A core
        /// number of 8 or 9 never matches.
        /// </summary>
        private bool isMbxGUIDInCore(string mbxGUID, int coreNum)
        {
            var chSum = 0;
            foreach (var ch in mbxGUID)
            {
                chSum += ch;
            }
            chSum = chSum % 8;
            if (coreNum != chSum)
            {
                return false;
            }
            return true;
        }

        private Dictionary<string, MailboxInfo> performSearchGetDuplicateMailboxes()
        {
            Dictionary<string, MailboxInfo> rVal = new Dictionary<string, MailboxInfo>();
            List<ExchangeIdxSearchCriteria.MbxDocInfo> docInfos = new List<ExchangeIdxSearchCriteria.MbxDocInfo>();
            Dictionary<string, MailboxInfo> temporaryResult = new Dictionary<string, MailboxInfo>();

            //To handle mailbox collection case, one can not give this specific param.
            ExchangeIdxSearchCriteria searchCriteria = new ExchangeIdxSearchCriteria(apid, SearchImpl.GetCIServer(apid), false);
            searchCriteria.GetMailboxDetails(docInfos);

            // For each display name, newMbx holds the newest document seen. A newer or equal time
            // replaces it and, if the GUID differs, pushes the old GUID into duplicateMbx. An
            // older time with a different GUID goes straight to duplicateMbx. With G1 at 10, G2 at
            // 20 and G3 at 5, G2 is kept and duplicateMbx ends as G3, because only the last older
            // GUID is held.
            foreach(var docInfo in docInfos)
            {
                temporaryResult.TryGetValue(docInfo.mailboxDisplayName, out MailboxInfo mailboxInfo);
                // An empty display name in newMbx marks a name not seen yet.
                if(string.IsNullOrEmpty(mailboxInfo.newMbx.mailboxDisplayName))
                {
                    mailboxInfo.newMbx.mailboxGUID = docInfo.mailboxGUID;
                    mailboxInfo.newMbx.modifiedTime = docInfo.modifiedTime;
                    mailboxInfo.newMbx.mailboxDisplayName = docInfo.mailboxDisplayName;
                }
                else
                {
                    //Decide which needs to included and which needs to excluded.
                    if (mailboxInfo.newMbx.modifiedTime > docInfo.modifiedTime)
                    {
                        if (mailboxInfo.newMbx.mailboxGUID != docInfo.mailboxGUID)
                        {
                            mailboxInfo.duplicateMbx.mailboxGUID = docInfo.mailboxGUID;
                            mailboxInfo.duplicateMbx.modifiedTime = docInfo.modifiedTime;
                            mailboxInfo.duplicateMbx.mailboxDisplayName = docInfo.mailboxDisplayName;
                        }
                    }
                    else
                    {
                        if (mailboxInfo.newMbx.mailboxGUID != docInfo.mailboxGUID)
                        {
                            mailboxInfo.duplicateMbx.mailboxGUID = mailboxInfo.newMbx.mailboxGUID;
                            mailboxInfo.duplicateMbx.modifiedTime = mailboxInfo.newMbx.modifiedTime;
                            mailboxInfo.duplicateMbx.mailboxDisplayName = mailboxInfo.newMbx.mailboxDisplayName;
                        }
                        
                        mailboxInfo.newMbx.mailboxGUID = docInfo.mailboxGUID;
                        mailboxInfo.newMbx.modifiedTime = docInfo.modifiedTime;
                        mailboxInfo.newMbx.mailboxDisplayName = docInfo.mailboxDisplayName;
                    }
                }
                temporaryResult[docInfo.mailboxDisplayName] = mailboxInfo;
            }

            //Filter based on mbx guid.
            foreach (var docInfo in temporaryResult)
            {
                // Names that have a single GUID have no duplicate and are dropped here.
                if (!string.IsNullOrEmpty(docInfo.Value.duplicateMbx.mailboxGUID) && !string.IsNullOrEmpty(docInfo.Value.newMbx.mailboxGUID) &&
                    docInfo.Value.duplicateMbx.mailboxGUID != docInfo.Value.newMbx.mailboxGUID)
                {
                    // The GUID is upper-cased before hashing, so letter case does not change the
                    // core it falls in.
                    string mbxGUID = string.Copy(docInfo.Value.duplicateMbx.mailboxGUID).ToUpper();
                    if (m_coreNum == -1 || isMbxGUIDInCore(mbxGUID, m_coreNum))
                    {
                        // Keyed by the duplicate GUID, which reparate uses as the CVOWNER to mask.
                        rVal[docInfo.Value.duplicateMbx.mailboxGUID] = docInfo.Value;
                    }
                }
            }

            return rVal;
        }

        public override void reparate()
        {
            string TAG = "ExchangeIdxDuplicateMaiboxReparation::reparate";
                       
            Dictionary<string, MailboxInfo> duplicateMailboxes = performSearchGetDuplicateMailboxes();

            // With nothing to mask, the method logs and returns without submitting any update.
            if (duplicateMailboxes.Count == 0)
            {
                if (IsCloudMode)
                {
                    ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1, "No duplicate mailboxes exists for usermailbox collection.");
                }
                else
                {
                    ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1, string.Format("No duplicate mailboxes exists for usermbx{0}", m_coreNum));
                }
                return;
            }
            else
            {
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1, string.Format("Duplicate mailboxes:{0} exists for usermbx{1}", duplicateMailboxes.Count, m_coreNum));
            }

            foreach (var duplicateMailbox in duplicateMailboxes)
            {
                long corrected = 0;
                List<string> atomicUpdateQueryList = new List<string>();
                List<string> fields = new List<string>();
                List<string> queryList = new List<string>();

                // Targets the visible documents of this application whose CVOWNER is the duplicate
                // GUID. They are hidden and their EXCH_IMPORT_STATUS is set to 2048, and the count
                // returned by the batched submit is logged next to the kept GUID.
                queryList.Add(QueryLayer.BuildQuery("CVOWNER", duplicateMailbox.Key, 0));
                queryList.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), 0));
                queryList.Add(QueryLayer.BuildQuery("IS_VISIBLE", "TRUE", 0));

                fields.Add(QueryLayer.BuildAtomicUpdateQuery("IS_VISIBLE", "FALSE", string.Empty));
                fields.Add(QueryLayer.BuildAtomicUpdateQuery("EXCH_IMPORT_STATUS", 2048.ToString(), string.Empty));
                atomicUpdateQueryList.Add(QueryLayer.BuildAtomicUpdateQuery(fields, QueryLayer.BuildQuery(queryList, 0), false, true));
                corrected = SubmitUpdateQueryInBatches(QueryLayer.BuildFinalAtomicUpdateQuery(atomicUpdateQueryList));
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1, "MailboxName:" + duplicateMailbox.Value.newMbx.mailboxDisplayName+ "," +
                    string.Format("DuplicateMbxGUID:{0}, correctMbxGUID:{1}, correctedCount:{2}", duplicateMailbox.Key, duplicateMailbox.Value.newMbx.mailboxGUID, corrected));
            }
        }
    }
}
