/*
 * SUCCESS is 0, the default; PRIORITIZED is 1 and NOT_STARTED is 2.
 */
namespace com.pelvevel.biz.search
{
    public enum ERetrieveIndexStatus
    {
        PRIORITIZED = 1,
        NOT_STARTED = 2,
        SUCCESS = 0
    }
}
