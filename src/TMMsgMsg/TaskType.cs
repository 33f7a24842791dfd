namespace TMMsgMsg
{
    public enum TaskType
    {
        IMMEDIATE = 1,
        Tm_IMMEDIATE = 1,
        TASK_TYPE_ONE_TIME = 1,
        SCHEDULED = 2,
        TASK_TYPE_AUTOMATIC = 3
    }
}
