/*
 * Folder repair strategy that finds mailboxes through LINKS values shared by at least two folder
 * documents and, for each value, keeps the folder with the newest message modified time. The
 * mailbox GUID is read from between the braces in each link. With no correction condition, the
 * base class also considers only shared links.
 */
using System;
using System.Collections.Generic;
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
    public class ExchangeModifiedTimedBasedReparation : ExchangeIdxDuplicateFolderReparation
    {
        public ExchangeModifiedTimedBasedReparation(ExchSubclientInfo scInfo, List<DM2ContentIndexingMsg.CIServer> listOfCIServer, long inJobId)
            : base(scInfo, listOfCIServer, inJobId)
        {
        }

        /// <summary>
        /// Returns the text between the first '{' and the first '}', so "x{AB12}y" gives "AB12". A
        /// link without '}' makes Remove throw.
        /// </summary>
        public string getMailboxGUIDFromLnks(string lnks)
        {
            //String lnks should contain contentAnnotaionTag. 
            return lnks.Remove(lnks.IndexOf('}')).Substring(lnks.IndexOf('{') + 1);
        }

        public override List<CvOwner> fetchMailboxes(bool before = true)
        {
            string TAG = "ExchangeModifiedTimedBasedReparation::fetchMailboxes";
            List<CvOwner> lOwners = new List<CvOwner>();
            string strQuery = QueryLayer.BuildQuery(fetchMailboxQueries(), 0);
            databrowseMsg.StringParameter spCustodian = new databrowseMsg.StringParameter();
            spCustodian.name = string.Empty;
            spCustodian.count = -1;
            // minCount 2 keeps only links found on two or more folder documents.
            spCustodian.minCount = 2;

            QueryLayer.AddFacet("LINKS", (object)spCustodian);
            var items = (Dictionary<string, int>)QueryLayer.Execute(SearchType.FACETS, strQuery, 0, 0);
            foreach (KeyValuePair<string, int> kv in items)
            {
                CvOwner owner = default(CvOwner);
                owner.cvOwnerGuid = getMailboxGUIDFromLnks(kv.Key);
                owner.isCvOwnerDispName = false;
                // Several links can carry the same GUID, so each mailbox is added only once.
                if(!(lOwners.Exists(o => o.cvOwnerGuid == owner.cvOwnerGuid)))
                {
                    lOwners.Add(owner);
                    ExchangeIndexLogger.Logger.DebugLvl(TAG, ReaderProto.ExBS_TraceLvl.DebugLvl1,"{0} Mailbox DispName: {1}", before ? "Before" : "After", owner.cvOwnerGuid);
                }
            }

            QueryLayer.RemoveFacet("LINKS");
            return lOwners;
        }

        public override string getCorrectionCondition()
        {
            return string.Empty;
        }

        /// <summary>
        /// Keeps the document with the highest msgModifiedTime as entryGUID and moves the others to
        /// the duplicates. With times 5, 9 and 7 for A, B and C: A is kept first, B replaces it and
        /// A becomes a duplicate, then C joins the duplicates. The result is B kept and A and C as
        /// duplicates. With equal times, the earlier document stays.
        /// </summary>
        public override void populateLnksGUIDMap(GResultItem item, ref LnksGUID lnksGUID)
        {
            if (lnksGUID.msgModifiedTime >= 0)
            {
                if (item.appSpecific.eMail.msgModifiedTime > lnksGUID.msgModifiedTime)
                {
                    lnksGUID.duplicateGUID.Add(lnksGUID.entryGUID);
                    lnksGUID.entryGUID = item.documentId;
                    lnksGUID.msgModifiedTime = item.appSpecific.eMail.msgModifiedTime;
                }
                else
                {
                    lnksGUID.duplicateGUID.Add(item.documentId);
                }
            }
            else
            {
                lnksGUID.entryGUID = item.documentId;
                lnksGUID.msgModifiedTime = item.appSpecific.eMail.msgModifiedTime;
            }
        }
    }
} 
