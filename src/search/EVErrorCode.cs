/*
 * Three codes valued 0 to 2; ERR_SUCCESS is 0, the default.
 */
namespace com.pelvevel.biz.search
{
    public enum EVErrorCode
    {
        ERR_SUCCESS = 0,
        ERR_DUPLICATE_ANALYTICS_ROLE = 1,
        ERR_IS_REVIEWSET_ADD_ITEMS_FAILED = 2
    }
}
