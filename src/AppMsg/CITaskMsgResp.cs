namespace AppMsg
{
    /// <summary>
    /// Response with a status, a reference key and a restore path.
    /// </summary>
    public class CITaskMsgResp
    {
        public GenericResp status;
        public string referenceKey;
        public string restorePath;
    }
}
