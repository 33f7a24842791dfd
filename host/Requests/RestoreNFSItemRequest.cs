namespace com.pelvevel.biz.host
{
    /// <summary>The item to read from the NFS object store: its subclient, application, document, file name and length.</summary>
    public class RestoreNFSItemRequest
    {
        public string subClientName;
        public int appId;
        public string documentId;
        public string fileName;
        public long length;
    }
}
