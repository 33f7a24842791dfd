namespace TMMsgMsg
{
    public enum CrawlType
    {
        FULL = 1,
        Crawl = 2,
        CRAWL_JOB = 2
    }
}
