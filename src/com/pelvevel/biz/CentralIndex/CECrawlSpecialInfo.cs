/*
 * Special crawl flags; preview_only has value 1.
 */
namespace com.pelvevel.biz.com.pelvevel.biz.CentralIndex
{
    public enum CECrawlSpecialInfo
    {
        preview_only = 1
    }
}
