/*
 * Tags for the four task request kinds, numbered 0 to 3.
 */
namespace TMMsgMsg
{
    public enum TagType
    {
        CREATE_TASK_REQ = 0,
        MODIFY_TASK_REQ = 1,
        GET_TASK_DETAIL_REQ = 2,
        TASK_OPERATION_REQ = 3
    }
}
