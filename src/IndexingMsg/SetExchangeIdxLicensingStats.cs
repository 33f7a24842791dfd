using System.Collections.Generic;

namespace IndexingMsg
{
    public class SetExchangeIdxLicensingStats
    {
        public ExchangeIdxLicensingStatsOp operation;
        public int subclientId;
        public List<ExchangeIdxLicensingStats> stats;
    }
}
