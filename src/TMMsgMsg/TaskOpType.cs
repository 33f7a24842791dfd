namespace TMMsgMsg
{
    public enum TaskOpType
    {
        OP_TYPE_DELETE = 1,
        OP_TYPE_DISABLE = 2,
        OP_TYPE_ENABLE = 3
    }
}
