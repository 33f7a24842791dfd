/*
 * List operation codes numbered 0 to 17 by position; similar names such as ADD (0), Add (2) and
 * OP_ADD (9) are distinct values.
 */
namespace AppMsg
{
    public enum ListOperationType
    {
        ADD,
        ASSOCIATIONS_ADD_NEW_ASSOCIATION,
        Add,
        LIST_ADD,
        LIST_MERGE,
        LIST_REMOVE,
        LOTYPE_ADD,
        LOTYPE_REMOVE,
        Merge,
        OP_ADD,
        OP_REMOVE,
        REMOVE,
        REMOVE_ALL,
        SET,
        eAssociationAdd,
        eAssociationNOOP,
        eAssociationReplace,
        Reset_All
    }
}
