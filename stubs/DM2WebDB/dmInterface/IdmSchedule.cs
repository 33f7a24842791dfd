// Stand-in for the management server's scheduler interface (implemented by dmSchedule).
namespace DM2WebDB.dmInterface
{
    public interface IdmSchedule
    {
        DM2ContentIndexingMsg.ComplianceDirectorResp SubmitRestoreToScheduler(StartPowerRstSearchReq request, object restoreItems, bool isRemoteRestore, string userGuid, bool folderRestore, int restoreType = 0);

        int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq restoreItems, string userGuid, int batchLimit, int restoreType);

        int SubmitRestoreToScheduler(CVGuiMsg.InsertPowerRstSearchPathReq restoreItems);
    }
}
