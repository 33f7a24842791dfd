namespace TMMsgMsg
{
    public enum TagType
    {
        CREATE_TASK_REQ = 1,
        MODIFY_TASK_REQ = 2,
        GET_TASK_DETAIL_REQ = 3,
        TASK_OPERATION_REQ = 4
    }
}
