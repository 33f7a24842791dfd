/*
 * Declares one backup data type, TEAM_ARCHIVER_DATA, valued 0.
 */
namespace com.pelvevel.biz.search
{
    public enum BackupDataType
    {
        TEAM_ARCHIVER_DATA
    }
}
