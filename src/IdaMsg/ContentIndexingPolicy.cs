/*
 * Indexing policy bundling a policy type, an operation type and filters; both enum fields default
 * to 0.
 */
namespace IdaMsg
{
    public class ContentIndexingPolicy
    {
        public IDAConfigurationPolicyType ciPolicyType;
        public ContentIndexOpType opType;
        public ContentIndexingPolicyFilters filters;
    }
}
