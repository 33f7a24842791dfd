/*
 * Declares Start = 0, the default, and Delve = 1.
 */
namespace com.pelvevel.biz.search
{
    public enum CIStatus
    {
        Start,
        Delve
    }
}
