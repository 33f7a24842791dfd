namespace com.pelvevel.biz.host
{
    /// <summary>What a data-source engine call returns with the text it gives back by reference, or the status and text of an engine answer.</summary>
    public class DataSourcesEngineReply
    {
        public DM2ContentIndexingMsg.Error error;
        public int status;
        public string response;
    }
}
