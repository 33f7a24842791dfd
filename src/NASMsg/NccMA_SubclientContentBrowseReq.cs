/*
 * Asks to browse a given path on the client with the given id.
 */
namespace NASMsg
{
    public class NccMA_SubclientContentBrowseReq
    {
        public int clientId;
        public string browsePath;
    }
}
