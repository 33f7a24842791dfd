/*
 * How a subtask is changed: none, add, modify or overwrite, 0 to 3.
 */
namespace TMMsgMsg
{
    public enum TModifyOperationType
    {
        NONE = 0,
        ADD = 1,
        MODIFY = 2,
        OVERWRITE = 3
    }
}
