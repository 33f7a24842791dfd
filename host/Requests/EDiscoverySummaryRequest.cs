namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the dashboard calls: the kind of summary or request status, and the case managers' projects.</summary>
    public class EDiscoverySummaryRequest
    {
        public string summaryType;
        public string statusType;
        public AppMsg.GetEDiscoveryClientPropertiesResponse caseManagerList;
    }
}
