/*
 * Wraps a cloud apps policy as an index retention policy.
 */
namespace AppMsg
{
    public class IdxRetentionPolicy
    {
        public CloudAppsPolicy cloudAppPolicy;
    }
}
