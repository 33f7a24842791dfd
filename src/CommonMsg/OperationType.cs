/*
 * Numbers operation kinds, and several names share one value: CREATE, Add and CVOP_ADD all equal
 * ADD (1), REMOVE and Delete equal DELETE (2), and RECONFIGURE and CVOP_MODIFY equal UPDATE (3).
 */
namespace CommonMsg
{
    public enum OperationType
    {
        QUERY = 0,
        ADD = 1,
        DELETE = 2,
        UPDATE = 3,
        CREATE = ADD,
        REMOVE = DELETE,
        VIEW = 6,
        EDIT = 7,
        ALLOW = 8,
        RECONFIGURE = UPDATE,
        CHANGE_DEFAULT = 10,
        Add = ADD,
        Delete = DELETE,
        /// <summary>
        /// Update is 13, not the 3 of UPDATE, although the two names differ only in case.
        /// </summary>
        Update = 13,
        CVOP_ADD = ADD,
        CVOP_MODIFY = UPDATE,
        OPERATION_ADD = 16,
        OPERATION_MOD = 17,
        OPERATION_DELETE = 18,
        OPERATION_EXECUTE = 19,
        OP_CREATE = 20,
        OP_UPDATE = 21,
        eModifyProperties = 22
    }
}
