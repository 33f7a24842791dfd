/*
 * Declares one status, READY, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.search
{
    public enum CI_STATUS
    {
        READY
    }
}
