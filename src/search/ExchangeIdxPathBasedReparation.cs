/*
 * Folder repair strategy that works per custodian display name and uses EXCH_IMPORT_STATUS to
 * decide which folder document under a shared LINKS value is kept. Mailboxes are the CUSTODIAN
 * facet values among documents matching the correction condition, and each folder document is then
 * placed on the kept or duplicate side by its status.
 */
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
    public class ExchangeIdxPathBasedReparation : ExchangeIdxDuplicateFolderReparation
    {
        public ExchangeIdxPathBasedReparation(ExchSubclientInfo scInfo, List<DM2ContentIndexingMsg.CIServer> listOfCIServer, long inJobId)
            : base(scInfo, listOfCIServer, inJobId)
        {
        }

        /// <summary>
        /// Limits candidates to documents whose EXCH_IMPORT_STATUS is 1, 2, 4 or 32, OR-ed
        /// together. Because the condition is not empty, the base facet also returns every link,
        /// not only shared ones.
        /// </summary>
        public override string getCorrectionCondition()
        {
            List<int> exchStatus = new List<int> {
                1,
                2,
                4,
                32
            };
            return QueryLayer.BuildQuery("EXCH_IMPORT_STATUS", exchStatus.Select(v => v.ToString()).ToList(), Constants.QUERY_OPERATOR_OR);
        }

        public override List<CvOwner> fetchMailboxes(bool before = true)
        {
            string TAG = "ExchangeIdxPathBasedReparation::fetchMailboxes";
            List<CvOwner> lOwners = new List<CvOwner>();
            string strQuery = QueryLayer.BuildQuery(fetchMailboxQueries(), 0);
            databrowseMsg.StringParameter spCustodian = new databrowseMsg.StringParameter();
            spCustodian.name = string.Empty;
            spCustodian.count = -1;

            // Each custodian value is quoted so it is matched as a phrase in later CUSTODIAN
            // queries. The facet is removed afterwards from the shared QueryLayer.
            QueryLayer.AddFacet("CUSTODIAN", (object)spCustodian);
            var items = (Dictionary<string, int>)QueryLayer.Execute(SearchType.FACETS, strQuery, 0, 0);
            foreach (KeyValuePair<string, int> kv in items)
            {
                CvOwner owner = default(CvOwner);
                ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1, "{0} Mailbox DispName: {1}, NeedsCorrectionCount{2}", before ? "Before" : "After", kv.Key, kv.Value);
                owner.cvOwnerDisp = "\"" + kv.Key + "\"";
                owner.isCvOwnerDispName = true;
                lOwners.Add(owner);
            }

            QueryLayer.RemoveFacet("CUSTODIAN");
            return lOwners;
        }

        /// <summary>
        /// A status of 128, or a status of zero or below, makes the document the kept entry, and a
        /// later such document replaces an earlier one. Any other positive status adds the document
        /// to the duplicates.
        /// </summary>
        public override void populateLnksGUIDMap(GResultItem item, ref LnksGUID lnksGUID)
        {
            if(item.appSpecific.eMail.importStatus > 0)
            {
                if(item.appSpecific.eMail.importStatus == 128)
                {
                    lnksGUID.entryGUID = item.documentId;
                }
                else
                {
                    lnksGUID.duplicateGUID.Add(item.documentId);
                }
            }
            else
            {
                lnksGUID.entryGUID = item.documentId;
            }
        }
    }
}
