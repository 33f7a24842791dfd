namespace AppMsg
{
    public enum EDiscoveryAppType
    {
        GDPR,
        INVENTORY
    }
}
