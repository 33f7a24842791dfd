namespace AppMsg
{
    /// <summary>
    /// Wrapper holding a retention policy from the IdaMsg types.
    /// </summary>
    public class CloudAppsPolicy
    {
        public IdaMsg.CloudAppsRetentionPolicy retentionPolicy;
    }
}
