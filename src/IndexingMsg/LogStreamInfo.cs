/*
 * Stream identity: commcell numbers, job id, type and flags, GUIDs, stream id, app type and
 * database info.
 */
namespace IndexingMsg
{
    public class LogStreamInfo
    {
        public uint commCellNumber, commcellId;
        public long jobId, bkpType, jobFlags;
        public string backupSetGUID, appGUID, streamId;
        public int appType;
        public LogDbInfo dbInfo;
    }
}
