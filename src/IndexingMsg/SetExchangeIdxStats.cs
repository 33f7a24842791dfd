/*
 * Client id with a list of per-subclient index statistics.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class SetExchangeIdxStats
    {
        public ulong clientId;
        public List<ExchangeIdxStats> idxStats;
    }
}
