namespace DM2ContentIndexingDataContract
{
    public enum SiteMode
    {
        NONE,
        ADVANCED_SEARCH,
        Adv,
        CLASSIC,
        CLOUD,
        COMPLIANCE,
        CS,
        Compliance,
        ComplianceSearch,
        DM_ADMIN,
        EDISCOVERY,
        EndUser,
        HOME,
        INDEXER,
        Live,
        MAILBOXPAGE,
        SEARCH,
        UI,
        Viewonly,
        WS,
        eDiscovery,
        global
    }
}
