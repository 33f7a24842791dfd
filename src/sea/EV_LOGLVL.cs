/*
 * Log level enumeration whose only member, ENUM_LOGLVL_5, equals 5.
 */
namespace com.pelvevel.biz.sea
{
    public enum EV_LOGLVL
    {
        ENUM_LOGLVL_5 = 5
    }
}
