/*
 * Clears PREVIEW_PATH on the index documents of one application id that match the subclass's extra
 * queries. ApplyRetention builds the filter list: APPID equal to apid, PREVIEW_PATH matching *,
 * then whatever AddRetentionQueries appends. It wraps that list in one atomic update setting
 * PREVIEW_PATH to null, submits the update in batches, logs the pruned count and reports done.
 */
using System.Collections.Generic;
using AppMsg;
using DM2ContentIndexingMsg;
using Pelvevel.InfoRetrieval;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Prunes the content-indexing previews of an Exchange subclient: the documents chosen by the
    /// subclass lose their PREVIEW_PATH, so their previews are no longer served.
    /// </summary>
    public abstract class CIPreviewRetention : ExchangeIdxSearchCriteria
    {
        protected CIPreviewRetention(int apid, List<CIServer> listOfCIServer) : base(apid, listOfCIServer, false)
        {
        }

        /// <summary>
        /// Appends further conditions to queryList; adding none leaves every previewed item of the
        /// application id selected.
        /// </summary>
        protected abstract void AddRetentionQueries(CVCentralIndexItemReq req, List<string> queryList);

        public GenericAsyncResp ApplyRetention(CVCentralIndexItemReq req)
        {
            List<string> queryList = new List<string>();
            queryList.Add(QueryLayer.BuildQuery("APPID", apid.ToString(), QueryOperator.EQ));
            queryList.Add(QueryLayer.BuildQuery("PREVIEW_PATH", "*", QueryOperator.AND, false, false));
            AddRetentionQueries(req, queryList);

            List<string> updateList = new List<string>();
            updateList.Add(QueryLayer.BuildAtomicUpdateQuery(new List<string>() { QueryLayer.BuildAtomicUpdateQuery("PREVIEW_PATH", null) }, QueryLayer.BuildQuery(queryList, QueryOperator.EQ), false, true));
            long pruned = SubmitUpdateQueryInBatches(QueryLayer.BuildFinalAtomicUpdateQuery(updateList), true);
            ExchangeIndexLogger.Logger.DebugLvl("CIPreviewRetention:ApplyRetention", 2, "AppId [{0}]: previews of [{1}] items pruned by [{2}]", apid, pruned, GetType().Name);

            // Always reports ProcessDone; the pruned count goes only to the log.
            return new GenericAsyncResp() { status = ProcessingStatus.ProcessDone };
        }
    }
}
