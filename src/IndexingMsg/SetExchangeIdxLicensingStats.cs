/*
 * Licensing update: one operation, insert by default, applied to a subclient's list of entries.
 */
using System.Collections.Generic;

namespace IndexingMsg
{
    public class SetExchangeIdxLicensingStats
    {
        public ExchangeIdxLicensingStatsOp operation;
        public ulong subclientId;
        public List<ExchangeIdxLicensingStats> stats;
    }
}
