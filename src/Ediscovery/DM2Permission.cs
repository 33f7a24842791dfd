/*
 * Permission names for browsing backed-up resources, numbered from zero.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum DM2Permission
    {
        Application_BrowseBackedupResource_Client,
        Client_BrowseBackedupResource_Subclient,
        Client_BrowseBackedupResource_Subclient_Admin
    }
}
