/*
 * Task types; three names share 0, then scheduled 1 and automatic 2.
 */
namespace TMMsgMsg
{
    public enum TaskType
    {
        IMMEDIATE = 0,
        Tm_IMMEDIATE = 0,
        TASK_TYPE_ONE_TIME = 0,
        SCHEDULED = 1,
        TASK_TYPE_AUTOMATIC = 2
    }
}
