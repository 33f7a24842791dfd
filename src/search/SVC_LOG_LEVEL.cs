/*
 * Declares LOGLEVEL_DEBUG = 5; the default value 0 names no member.
 */
namespace com.pelvevel.biz.search
{
    public enum SVC_LOG_LEVEL
    {
        LOGLEVEL_DEBUG = 5
    }
}
