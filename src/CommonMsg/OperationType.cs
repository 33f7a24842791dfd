namespace CommonMsg
{
    public enum OperationType
    {
        ADD = 1,
        DELETE = 2,
        UPDATE = 3,
        CREATE = 4,
        REMOVE = 5,
        VIEW = 6,
        EDIT = 7,
        QUERY = 8,
        ALLOW = 9,
        RECONFIGURE = 10,
        CHANGE_DEFAULT = 11,
        Add = 21,
        Delete = 22,
        Update = 23,
        CVOP_ADD = 31,
        CVOP_MODIFY = 32,
        OPERATION_ADD = 41,
        OPERATION_MOD = 42,
        OPERATION_DELETE = 43,
        OPERATION_EXECUTE = 44,
        OP_CREATE = 51,
        OP_UPDATE = 52,
        eModifyProperties = 61
    }
}
