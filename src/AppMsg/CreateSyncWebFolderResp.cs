namespace AppMsg
{
    /// <summary>
    /// Response whose only field is one generic entity result.
    /// </summary>
    public class CreateSyncWebFolderResp
    {
        public GenericEntityResponse response;
    }
}
