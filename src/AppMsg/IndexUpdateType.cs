/*
 * Update types numbered 0 to 2; All is 0 and the default.
 */
namespace AppMsg
{
    public enum IndexUpdateType
    {
        All,
        UPDATETYPE_ADD_OR_MODIFY,
        UPDATETYPE_OVERWRITE
    }
}
