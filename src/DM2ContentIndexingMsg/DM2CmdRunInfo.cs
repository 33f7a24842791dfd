/*
 * Pairs a run id with a 64-bit run time.
 */
namespace DM2ContentIndexingMsg
{
    public class DM2CmdRunInfo
    {
        public int runid;
        public long runtime;
    }
}
