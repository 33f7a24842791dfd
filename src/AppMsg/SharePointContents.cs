/*
 * Pairs a SharePoint content path with its content type.
 */
namespace AppMsg
{
    public class SharePointContents
    {
        public string ContentPath;
        public SharePointContentType contentType;
    }
}
