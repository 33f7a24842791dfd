/*
 * Operations on tasks: delete (0), disable (1) or enable (2).
 */
namespace TMMsgMsg
{
    public enum TaskOpType
    {
        OP_TYPE_DELETE = 0,
        OP_TYPE_DISABLE = 1,
        OP_TYPE_ENABLE = 2
    }
}
