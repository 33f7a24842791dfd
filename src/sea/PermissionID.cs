/*
 * Eight members valued 0 to 7 in declaration order; inserting one renumbers all later members.
 */
namespace com.pelvevel.biz.sea
{
    public enum PermissionID
    {
        viewActivityReport,
        runActivityReport,
        viewDataSource,
        viewDataSourceUsers,
        crArchive,
        deleteArchivedData,
        restoreRecalledData,
        PROTECT_ENTITY_PROTECT
    }
}
