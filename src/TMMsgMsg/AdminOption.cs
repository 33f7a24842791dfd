/*
 * Groups admin job options: content indexing, analytics request, indexing policy, index operation
 * and case manager.
 */
namespace TMMsgMsg
{
    public class AdminOption
    {
        public ContentIndexingOption contentIndexingOption;
        public AnalyticsRequestOption analyticsRequestOption;
        public ContentIndexingPolicyOption contentIndexingPolicyOption;
        public IndexOperationOption indexOpOptions;
        public CaseManagerOptions caseMgrOptions;
    }
}
