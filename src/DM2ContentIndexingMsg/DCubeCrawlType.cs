namespace DM2ContentIndexingMsg
{
    public enum DCubeCrawlType
    {
        Agent,
        Backup,
        CONTENT_INDEXING,
        CONTENT_INDEXING_V2,
        CloudAccount,
        CrawlFull,
        CrawlFullBackup,
        CrawlLive,
        DC_BACKED_UP,
        DC_GENERAL_CRAWL,
        FILE_ANALYTICS,
        GDPR,
        IMPORT_CONTENT_INDEXING_RESULTS,
        ImportFromIndex,
        LIVE_CRAWL,
        LiveBrowse,
        LiveCrawl,
        Unknown
    }
}
