/*
 * Stats request holding a type, a client id with an is...Set bool, and a subclient list; the type
 * defaults to PER_SUBCLIENT.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class ExchangeIdxStatsReq
    {
        public ExchangeIdxStatsType type;
        public ulong clientId;
        public bool isclientIdSet;
        public List<CvEntitiesMsg.SubClientEntity> scInfo;
    }
}
