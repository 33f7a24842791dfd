// Stand-in for the management server's result-set item states.
namespace DM2WebDB
{
    public enum EDMResultSetItemStatus
    {
        eRESULTSET_ITEMSTATUS_RESTORE_SCHEDULED,
        eRESULTSET_ITEMSTATUS_RESTORED,
        eRESULTSET_ITEMSTATUS_RESTORE_FAILED,
        eRESULTSET_ITEMSTATUS_RESTORE_STARTED
    }
}
