/*
 * Pairs an int ccn with a long job id.
 */
namespace DM2ContentIndexingMsg
{
    public class ccnJob
    {
        public int ccn;
        public long jobId;
    }
}
