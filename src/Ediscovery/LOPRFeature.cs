/*
 * Feature ids counted from zero; EDiscoveryTaskDelete follows View, taking 0xdf plus one.
 */
namespace com.pelvevel.biz.Ediscovery
{
    public enum LOPRFeature
    {
        FederatedUserSearch,
        ManageAccess,
        EDiscoveryTaskCreate,
        EDiscoveryTaskEdit,
        EDiscoveryTaskView = 0xdf,
        EDiscoveryTaskDelete
    }
}
