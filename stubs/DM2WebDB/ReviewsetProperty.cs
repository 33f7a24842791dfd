// Stand-in for the management server's review-set property names.
namespace DM2WebDB
{
    public enum ReviewsetProperty
    {
        DataSourceId,
        HandlerId,
        ConversationDataSourceId,
        EmailNetworkDataSourceId
    }
}
