using System.Collections.Generic;

namespace AppMsg
{
    /// <summary>
    /// Wrapper holding a list of AnalyticsNodeInfo entries.
    /// </summary>
    public class AnalyticsNodesInfo
    {
        public List<AnalyticsNodeInfo> nodesInfo;
    }
}
