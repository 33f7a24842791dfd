using System;
using DM2WebLib;

namespace com.pelvevel.biz.search
{
    /// <summary>
    /// Computes the indexing statistics of subclients and stores them; one subclass per kind of
    /// application.
    /// </summary>
    public abstract class BasePopulateIdxStats
    {
        public abstract void populateIdxStats(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq);

        /// <summary>
        /// The statistics of cloud applications (the Teams requests of the request) are the ones
        /// computed here; any other application type is refused.
        /// </summary>
        public static BasePopulateIdxStats Create(IndexingMsg.PopulateIdxStatsReq idxDBStatsReq)
        {
            if (idxDBStatsReq.appType == APPTYPECONSTANTS.CV_APPTYPE_CLOUD_APPS && idxDBStatsReq.teamsIdxStatsReq != null)
            {
                return new TeamsPopulateIdxStats();
            }
            throw new ArgumentException(string.Format("Index statistics are not computed for app type [{0}]", idxDBStatsReq.appType));
        }
    }
}
