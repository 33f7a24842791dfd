// Stand-in for the management server's review-set property names.
namespace DM2WebDB
{
    public static class ReviewsetProperty
    {
        public const string DataSourceId = "DataSourceId";
        public const string HandlerId = "HandlerId";
        public const string ConversationDataSourceId = "ConversationDataSourceId";
        public const string EmailNetworkDataSourceId = "EmailNetworkDataSourceId";
    }
}
