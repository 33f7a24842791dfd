namespace TMMsgMsg
{
    public class IndexOperationOption
    {
        public string searchReqXml;
        public DM2ContentIndexingMsg.IndexOperationType indexOpType;
    }
}
