namespace CommonMsg
{
    public enum OperationType
    {
        QUERY = 0,
        ADD = 1,
        DELETE = 2,
        UPDATE = 3,
        CREATE = 4,
        REMOVE = 5,
        VIEW = 6,
        EDIT = 7,
        ALLOW = 8,
        RECONFIGURE = 9,
        CHANGE_DEFAULT = 10,
        Add = 11,
        Delete = 12,
        Update = 13,
        CVOP_ADD = 14,
        CVOP_MODIFY = 15,
        OPERATION_ADD = 16,
        OPERATION_MOD = 17,
        OPERATION_DELETE = 18,
        OPERATION_EXECUTE = 19,
        OP_CREATE = 20,
        OP_UPDATE = 21,
        eModifyProperties = 22
    }
}
