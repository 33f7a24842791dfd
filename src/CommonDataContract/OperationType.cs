/*
 * Lists operation kinds numbered implicitly from UNKNOWN = 0 to UPDATE = 10; these numbers do not
 * match CommonMsg.OperationType, where for example DELETE is 2 rather than 4.
 */
namespace CommonDataContract
{
    public enum OperationType
    {
        UNKNOWN,
        ADD,
        CREATE,
        CreateContainer,
        DELETE,
        DMOperationTagAdd,
        DMOperationTagRemove,
        Get,
        GetPaged,
        REMOVE,
        UPDATE
    }
}
