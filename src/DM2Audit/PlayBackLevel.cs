/*
 * Lists playback levels numbered implicitly from 0 to 3, with DEFAULT last at 3.
 */
namespace com.pelvevel.biz.DM2Audit
{
    public enum PlayBackLevel
    {
        EMAIL,
        EVENTLOG,
        SYSTEM,
        DEFAULT
    }
}
