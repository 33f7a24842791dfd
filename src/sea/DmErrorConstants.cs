/*
 * Single error constant for an invalid online crawl association, with implicit value zero.
 */
namespace com.pelvevel.biz.sea
{
    public enum DmErrorConstants
    {
        ERR_INVALID_ASSOCIATION_FOR_ONLINE_CRAWL
    }
}
