using System.Collections.Generic;

namespace Pelvevel.InfoRetrieval
{
    /// <summary>
    /// Paging, sampling, timeout and extra parameters of a search.
    /// </summary>
    public class QueryProcessingInfo
    {
        public long PageSize;
        public ulong ResultOffset;
        public int SampleSize;
        public int TimeoutInMS;
        public List<IRParameter> QueryParameters;
    }
}
