/*
 * Factory base for index statistics jobs. Create picks the subclass that matches the request type
 * and returns null for any other type. Callers then run processIdxStats, whose base version does
 * nothing.
 */
using com.pelvevel.biz.search;
using CvEntitiesMsg;
using IndexingMsg;

namespace com.pelvevel.biz.com.pelvevel.biz.ExchangeIndex.IndexStats
{
    public class ExchangeIndexStats
    {
        public static ExchangeIndexStats Create(ExchangeIdxStatsReq statsReq)
        {
            ExchangeIndexStats ret = null;
            switch(statsReq.type)
            {
                case ExchangeIdxStatsType.PER_SUBCLIENT:
                ret = new ExchangeIndexSubclientStats();
                break;

                case ExchangeIdxStatsType.LICENSING:
                ret = new ExchangeIndexLicensingStats();
                break;

                case ExchangeIdxStatsType.PER_MAILBOX:
                ret = new ExchangeIndexMailboxStats();
                break;
            }

            return ret;
        }

        public virtual void processIdxStats(ExchangeIdxStatsReq idxStatReq)
        {
        }
    }
}
