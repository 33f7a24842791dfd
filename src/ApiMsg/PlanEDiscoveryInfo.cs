namespace ApiMsg
{
    /// <summary>
    /// Two entity fields, each paired with a plain bool flag that is not derived from it.
    /// </summary>
    public class PlanEDiscoveryInfo
    {
        public bool isanalyticsIndexServerSet, iscontentAnalyzerCloudSet;
        public CvEntitiesMsg.ClientEntity analyticsIndexServer;
        public CvEntitiesMsg.SearchCloudEntity contentAnalyzerCloud;
    }
}
