/*
 * A SharePoint item's paths: content, full, site collection and relative.
 */
namespace EVGuiMsg
{
    public class SharePointItem
    {
        public string contentPath, fullPath, siteCollectionPath, relativePath;
    }
}
