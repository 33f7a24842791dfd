namespace DM2ContentIndexingDataContract
{
    public enum SiteMode
    {
        NONE,
        ADVANCED_SEARCH,
        Adv,
        CLASSIC,
        // CLOUD is COMPLIANCE: Restore.startRestoreProcess passes CLOUD for its zip to RestoreUtilities.StartRestoreToZIP, which
        // makes the zip program's arguments for COMPLIANCE. DM_ADMIN and EDISCOVERY are modes of their own (the download types
        // give DM_ADMIN its options; utils.StartRestoreToZIP adds -compliance for EDISCOVERY itself); the first commit gives no
        // numbers for them, so they take the unused 9 and 10. The members after them keep their values.
        COMPLIANCE = CLASSIC + 2,
        CLOUD = COMPLIANCE,
        CS,
        Compliance = COMPLIANCE,
        ComplianceSearch = CS + 2,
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
        // The online-data download passes WS (OnlineDataDownloadManager.Download) and the zip program's
        // arguments are made for INDEXER (RestoreUtilities.StartRestoreToZIP): one mode. global keeps its value.
        WS = INDEXER,
        // The e-discovery export (DM2DownloadManager.Download) passes eDiscovery, and its zip program's arguments are made
        // for COMPLIANCE (RestoreUtilities.StartRestoreToZIP, where every item of a crawled data source is already restored).
        eDiscovery = COMPLIANCE,
        global = Viewonly + 3,
        // The message's unset mode (Browse) converted into this one (utils.GenericConverter) is this one's unset mode.
        Browse = NONE
    }
}
