// Stand-in for the management server's result-set item states (the restore states of dmResultSet.ERestoreStatus and the steps between).
namespace DM2WebDB
{
    public enum EDMResultSetItemStatus
    {
        eRESULTSET_ITEMSTATUS_RESTORED = 1,
        eRESULTSET_ITEMSTATUS_RESTORE_FAILED = 2,
        eRESULTSET_ITEMSTATUS_RESTORE_SCHEDULED = 3,
        eRESULTSET_ITEMSTATUS_RESTORE_STARTED = 4
    }
}
