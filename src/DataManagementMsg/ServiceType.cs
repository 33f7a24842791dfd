namespace DataManagementMsg
{
    // Domain service types, the provider codes of DomainInfo.serviceType (com.pelvevel.biz.search.ProviderType).
    public static class ServiceType
    {
        public const int ActiveDirectory = 2;
        public const int LotusNotes = 3;
        public const int FILESYSTEM = 15;
    }
}
