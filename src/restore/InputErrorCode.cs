/*
 * Input error codes for restore, with implicit values 0 to 3 in declared order.
 */
namespace com.pelvevel.biz.restore
{
    public enum InputErrorCode
    {
        NULL_VALUE,
        USER_DETAILS_NOT_FOUND,
        INVALID_INPUT,
        ALREADY_RESTORED
    }
}
