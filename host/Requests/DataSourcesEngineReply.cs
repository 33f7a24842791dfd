namespace com.pelvevel.biz.host
{
    /// <summary>What a data-source engine call returns with the text it gives back by reference.</summary>
    public class DataSourcesEngineReply
    {
        public DM2ContentIndexingMsg.Error error;
        public string response;
    }
}
