namespace AppMsg
{
    /// <summary>
    /// Request with a generic entity, a reference key and a restore path.
    /// </summary>
    public class CITaskMsgReq
    {
        public CvEntitiesMsg.GenericEntity entity;
        public string referenceKey;
        public string restorePath;
    }
}
