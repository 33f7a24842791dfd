using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// A federated search: its criteria, paging, refinement and the engines (contexts) it runs on.
    /// </summary>
    public class IRSearchContainer
    {
        public string ID;
        public IRSearchCriteria Criteria;
        public QueryProcessingInfo ProcessingInfo = new QueryProcessingInfo();
        public bool EnableCommonProcessingInfo;
        public IRQueryRefinement QueryModifications;
        public List<IRContextInfo> ContextSet = new List<IRContextInfo>();

        public void AddSearchContext(IRContextInfo context)
        {
            ContextSet.Add(context);
        }
    }
}
