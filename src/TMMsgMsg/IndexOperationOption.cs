/*
 * Index operation options: a search request as XML and the operation type.
 */
namespace TMMsgMsg
{
    public class IndexOperationOption
    {
        public string searchReqXml;
        public AppMsg.IndexOperationType indexOpType;
    }
}
