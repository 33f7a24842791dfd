namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the AnalyticsEngineImpl lookups: an index-server cloud id.</summary>
    public class CloudRequest
    {
        public int cloudId;
    }
}
