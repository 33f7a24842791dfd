namespace TMMsgMsg
{
    public class AnalyticsDBCollectionOption
    {

    }
}
