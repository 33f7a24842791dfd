/*
 * Returns an unsigned error code, its text and an integer job id.
 */
namespace DM2ContentIndexingMsg
{
    public class ComplianceDirectorResp
    {
        public uint errorCode;
        public string errorString;
        public int jobId;
    }
}
