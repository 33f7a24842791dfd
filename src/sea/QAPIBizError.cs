/*
 * Declares one member, UNKNOWN_ERROR, valued 0, the enum's default.
 */
namespace com.pelvevel.biz.sea
{
    public enum QAPIBizError
    {
        UNKNOWN_ERROR
    }
}
