/*
 * Crawl kinds; Crawl and CRAWL_JOB are two names for 1.
 */
namespace TMMsgMsg
{
    public enum CrawlType
    {
        FULL = 0,
        Crawl = 1,
        CRAWL_JOB = 1
    }
}
