using System;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Computes and stores the index statistics of the subclients a request names.
    /// </summary>
    public abstract class BasePopulateIdxStats
    {
        public abstract void populateIdxStats(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq);

        /// <summary>
        /// The statistics builder for the request; Teams requests are the only kind there is one for.
        /// </summary>
        public static BasePopulateIdxStats Create(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq)
        {
            if (idxDBStatsReq.teamsIdxStatsReq != null && idxDBStatsReq.teamsIdxStatsReq.Count > 0)
            {
                return new TeamsPopulateIdxStats();
            }
            throw new NotSupportedException(string.Format("Index statistics are not supported for app type [{0}]", idxDBStatsReq.appType));
        }
    }
}
