namespace com.pelvevel.biz.Ediscovery
{
    public enum LOPRFeature
    {
        FederatedUserSearch,
        ManageAccess,
        EDiscoveryTaskCreate,
        EDiscoveryTaskEdit,
        EDiscoveryTaskView,
        EDiscoveryTaskDelete
    }
}
