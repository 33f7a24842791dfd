/*
 * Restore return error codes with implicit values 0 to 8 in declared order, so moving a member
 * changes the value of every member after it.
 */
namespace com.pelvevel.biz.restore
{
    public enum ReturnErrorCode
    {
        NULL_VALUE,
        BULK_OPERATION_USER_QUIT,
        REVIEW_SET_OUT_OF_WHACK,
        ALL_ITEMS_ALREADY_RESTORED,
        ALREADY_RESTORED,
        DOWNLAOD_ID_NOT_AVAILABLE,
        CONTAINER_NO_VALID_COMMCELL,
        CURRENT_USER_NOT_CONTAINER_OWNER,
        BULK_OPERATION_COULD_NOT_START_JOB
    }
}
