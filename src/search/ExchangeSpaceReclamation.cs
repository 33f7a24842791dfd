/*
 * Exchange-specific space reclamation: the inherited populate-then-process flow runs unchanged,
 * while this class supplies its own logger name and builds an ExchangeIdxSearchCriteria for each
 * subclient it queries.
 */
using com.pelvevel.biz.search;
using DM2ContentIndexingMsg;
using DM2WebLib.Utils;
using System.Collections.Generic;
using IndexingMsg;

namespace com.pelvevel.biz.search
{
    public class ExchangeSpaceReclamation : BaseSpaceReclamation
    {
        protected override string LoggerAppName => "ExchangeIndexOps";

        public ExchangeSpaceReclamation()
        {

        }
        protected override CentralIndexSearchCriteria CreateCriteria(int subclientId, List<CIServer> servers)
        {
            return (new ExchangeIdxSearchCriteria(subclientId, servers, false));
        }
    }
}
