/*
 * Options for analytics database collection; holds only a subclient entity.
 */
namespace TMMsgMsg
{
    public class AnalyticsDBCollectionOption
    {
        public CvEntitiesMsg.SubClientEntity subclient;
    }
}
