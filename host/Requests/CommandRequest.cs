namespace com.pelvevel.biz.host
{
    /// <summary>The arguments of the command calls: a command id (with the job and login token of a run), or the URL of a proxy registering.</summary>
    public class CommandRequest
    {
        public int commandId;
        public int jobId;
        public string loginToken;
        public string proxyURL;
    }
}
