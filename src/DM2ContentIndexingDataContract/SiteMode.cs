namespace DM2ContentIndexingDataContract
{
    public enum SiteMode
    {
        NONE,
        ADVANCED_SEARCH,
        Adv,
        CLASSIC,
        // Compliance is one mode with its cloud (admin) and e-discovery names: the zip program gets
        // "-compliance" for COMPLIANCE (RestoreUtilities.StartRestoreToZIP) and for EDISCOVERY
        // (utils.StartRestoreToZIP); CLOUD and DM_ADMIN set the same restore option (Restore.fillPowerRestoreData,
        // MultiItemDownload.getExtendedOption). The members after them keep their values.
        COMPLIANCE = CLASSIC + 2,
        CLOUD = COMPLIANCE,
        CS,
        Compliance = COMPLIANCE,
        ComplianceSearch = CS + 2,
        DM_ADMIN = COMPLIANCE,
        EDISCOVERY = COMPLIANCE,
        EndUser = ComplianceSearch + 3,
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
        eDiscovery = COMPLIANCE,
        global = Viewonly + 3,
        // The message's unset mode (Browse) converted into this one (utils.GenericConverter) is this one's unset mode.
        Browse = NONE
    }
}
